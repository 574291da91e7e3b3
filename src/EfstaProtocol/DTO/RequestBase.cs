/*
 * Base for outgoing request bodies such as Audit and SimpleReceipt. TransactionLocation and
 * TransactionTerminal have private setters and are copied from RestaurantInfoManager once, in the
 * constructor, so each request keeps the values that were current when it was created. OperatorId
 * and OperatorName are set by the caller, and all four are dropped from JSON when null.
 */
using Newtonsoft.Json;
using Brarovo.Front.Api.MivoZo.Services.Cfg;

namespace Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO
{
    internal abstract class RequestBase
    {
        [JsonProperty("TL", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string TransactionLocation { get; private set; }

        [JsonProperty("TT", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string TransactionTerminal { get; private set; }


        [JsonProperty("Opr", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string OperatorId { get; set; }

        [JsonProperty("OprN", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string OperatorName { get; set; }

        protected RequestBase()
        {
            // The values are read at construction, so a later change in RestaurantInfoManager does
            // not affect requests that already exist.
            TransactionLocation = RestaurantInfoManager.TransactionLocation;
            TransactionTerminal = RestaurantInfoManager.TransactionTerminal;
        }
    }
}
