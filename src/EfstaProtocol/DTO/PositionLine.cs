/*
 * One line in a receipt's PosA list, sent under short keys. Type is written under "_" on every
 * line, while every other wire member is dropped when null. Amount, quantity, price and percent
 * all travel as preformatted strings. ResultSum and ItemId are JsonIgnore and stay local;
 * ResultSum is a decimal kept alongside the string Amount. When a receipt is reversed,
 * Transaction.InvertTransaction rewrites Amount, Quantity, RefFiscalNumber and ResultSum on every
 * line.
 */
using System;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO
{
    internal sealed class PositionLine
    {
        [JsonProperty("_")]
        internal PositionType Type { get; set; }

        /// <summary>
        /// The subtype is nullable, so Ignore omits it when it is not set; a set value is written
        /// even if it equals Type.
        /// </summary>
        [JsonProperty("PTY", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal PositionType? PositionSubType { get; set; }

        [JsonProperty("PN", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string PositionNumber { get; set; }

        [JsonProperty("Dsc", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string Description { get; set; }

        [JsonProperty("Amt", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string Amount { get; set; }

        [JsonProperty("Qty", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string Quantity { get; set; }

        [JsonProperty("QtyU", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string QuantityUnit { get; set; }

        [JsonProperty("Pri", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string Price { get; set; }

        [JsonProperty("Prc", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string Percent { get; set; }

        [JsonProperty("TaxG", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string TaxGroup { get; set; }

        /// <summary>
        /// For a reversal, InvertTransaction sets this to the original receipt's fiscal number, or
        /// to null when no TransactionInfo is given, which then omits it.
        /// </summary>
        [JsonProperty("RFN", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string RefFiscalNumber { get; set; }

        [JsonProperty("IN", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string ItemNumber { get; set; }

        [JsonProperty("Note", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string Note { get; set; }

        [JsonProperty("Rsn", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string Reason { get; set; }

        [JsonProperty("HU_NTAK", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string NtakCode { get; set; }

        /// <summary>
        /// ResultSum is negated by InvertTransaction together with the Amount and Quantity strings,
        /// so it keeps the same sign as the outgoing line.
        /// </summary>
        [JsonIgnore]
        public decimal ResultSum { get; set; }

        [JsonIgnore]
        public Guid ItemId { get; set; }
    }
}
