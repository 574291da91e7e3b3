/*
 * One entry in a receipt's PayA list. Amounts and rates are carried as preformatted strings, so
 * any number formatting has to be done before they are set. TypeName defaults to "Pay" and has no
 * Ignore option, so it is always written. Transaction.InvertTransaction rewrites Amount when a
 * receipt is reversed.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO
{
    internal sealed class Payment
    {
        [JsonProperty("Dsc", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string Description { get; set; }

        [JsonProperty("Amt", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string Amount { get; set; }

        // Mandatory
        [JsonProperty("_")]
        internal string TypeName { get; set; } = "Pay";

        // "CARD"/"CASH"/...
        [JsonProperty("PayG", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string PaymentGroup { get; set; }

        // "HUF"/"EUR"/"RUB"

        [JsonProperty("CC", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string CurrencyCode { get; set; }

        /// <summary>
        /// The foreign amount and rate are strings like Amount, and each is dropped from JSON when
        /// null.
        /// </summary>
        [JsonProperty("FAmt", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string ForeignAmount { get; set; }

        [JsonProperty("FRate", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string ForeignRate { get; set; }

        /// <summary>
        /// JsonIgnore keeps IsCash out of the payload; it exists only for local processing.
        /// </summary>
        [JsonIgnore]
        internal bool IsCash { get; set; }
    }
}
