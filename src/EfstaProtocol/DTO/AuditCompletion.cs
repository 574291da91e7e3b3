/*
 * Response shapes for an audit submission: RootAuditCompletion wraps the object under the AuditC
 * key, which carries the sequence number (SQ), the Result and the fiscal data (Fis).
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO
{
    internal sealed class RootAuditCompletion
    {
        [JsonProperty]
        internal AuditCompletion AuditC { get; set; }
    }

    internal sealed class AuditCompletion
    {
        [JsonProperty("SQ")]
        internal int SequenceNumber { get; set; }

        [JsonProperty]
        internal Result Result { get; set; }

        [JsonProperty("Fis")]
        internal FiscalData FiscalData { get; set; }
    }
}
