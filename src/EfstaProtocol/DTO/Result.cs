using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO
{
    /// <summary>
    /// Outcome block shared by the service replies.
    /// </summary>
    internal sealed class Result
    {
        [JsonProperty("RC")]
        internal ResultCode ResultCode { get; set; }

        /// <summary>
        /// Held as a JToken, because the service may send either a single value or a list.
        /// </summary>
        [JsonProperty("ErrorCode")]
        internal JToken ErrorCode { get; set; }

        /// <summary>
        /// Gives null when there is no error code; a list is joined with ", ", e.g. ["A","B"]
        /// becomes "A, B".
        /// </summary>
        internal string ErrorCodeStr
        {
            get
            {
                if (ErrorCode == null) return null;
                return ErrorCode.HasValues ? string.Join(", ", ErrorCode.ToObject<List<string>>()) : ErrorCode.ToObject<string>();

            }
        }

        [JsonProperty]
        internal string UserMessage { get; set; }

        /// <summary>
        /// The JSON key is "Warning", not the property name.
        /// </summary>
        [JsonProperty("Warning")]
        internal List<string> DebugMessage { get; set; }
    }
}
