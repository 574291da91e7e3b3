using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO
{
    /// <summary>
    /// Serialized as the text "OK", "NO" or "BAD" rather than as numbers, so the wire values come
    /// from EnumMember, not the member names.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    internal enum ResultCode
    {
        /// <summary>
        /// Успешный результат операции
        /// </summary>
        [EnumMember(Value = "OK")] OK = 0,

        /// <summary>
        /// Операция завершилась ошибкой
        /// </summary>
        [EnumMember(Value = "NO")] NO = 1,

        /// <summary>
        /// Неподдерживаемая операция
        /// </summary>
        [EnumMember(Value = "BAD")] BAD = 2
    }
}
