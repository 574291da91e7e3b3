/*
 * One entry in a receipt's TaxA list: a tax group and rate with the amounts excluding tax, the tax
 * itself and the amount including tax, all as strings. TypeName defaults to "Tax" and has no
 * Ignore option, so it is always written.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO
{
    internal sealed class Tax
    {
        // mandatory
        [JsonProperty("_")]
        internal string TypeName { get; set; } = "Tax";

        [JsonProperty("TaxG", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string TaxGroup { get; set; }

        [JsonProperty("Prc", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string Percent { get; set; }

        /// <summary>
        /// Net is the amount excluding tax, TAmt is the tax amount and Amt is the amount including
        /// tax.
        /// </summary>
        [JsonProperty("Net", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string ExcludingTaxAmount { get; set; }

        [JsonProperty("TAmt", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string TaxAmount { get; set; }

        [JsonProperty("Amt", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string IncludingTaxAmount { get; set; }
    }
}
