using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO
{
    /// <summary>
    /// Тип позиции в чеке.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    internal enum PositionType
    {
        /// <summary>
        /// Пункт.
        /// </summary>
        [EnumMember(Value = "Pos")] Pos = 0,

        /// <summary>
        /// Модификатор.
        /// </summary>
        [EnumMember(Value = "Mod")] Mod = 1,

        /// <summary>
        /// Скидка.
        /// </summary>
        [EnumMember(Value = "Lin")] Lin = 2,

        /// <summary>
        /// Чаевые.
        /// </summary>
        [EnumMember(Value = "Tip")] Tip = 3,

        /// <summary>
        /// Аванс.
        /// </summary>
        [EnumMember(Value = "Adv")] Adv = 4,

        /// <summary>
        /// Сервисный сбор.
        /// </summary>
        [EnumMember(Value = "Svc")] Svc = 5
    }
}
