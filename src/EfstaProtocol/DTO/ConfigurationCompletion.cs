/*
 * Responses from the configuration exchange: ConfigurationCompletion returns an RN_TT flag
 * together with a Result, and EfrState reports a Version string and an RN value that is dropped
 * from JSON when null.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO
{
    internal sealed class ConfigurationCompletion
    {
        [JsonProperty("RN_TT")]
        internal bool RN_TT { get; set; }

        [JsonProperty]
        internal Result Result { get; set; }
    }

    internal sealed class EfrState
    {
        [JsonProperty]
        internal string Version { get; set; }

        [JsonProperty("RN", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string RN { get; set; }
    }
}
