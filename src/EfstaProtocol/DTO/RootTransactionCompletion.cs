/*
 * Response wrapper whose TraC key holds the TransactionCompletion object.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO
{
    internal sealed class RootTransactionCompletion
    {
        [JsonProperty]
        internal TransactionCompletion TraC { get; set; }
    }
}
