/*
 * Request body for one audit entry; it also carries the TL, TT and operator fields inherited from
 * RequestBase, and sends its description and timestamp under the short keys Dsc and D.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO
{
    internal sealed class Audit : RequestBase
    {
        [JsonProperty]
        internal int Code { get; set; }

        [JsonProperty]
        internal string Title { get; set; }

        [JsonProperty("Dsc")]
        internal string Dsc { get; set; }

        [JsonProperty("D")]
        internal string DateTime { get; set; }
    }
}
