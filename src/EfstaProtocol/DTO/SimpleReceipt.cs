/*
 * Receipt payload that Transaction sends under its ESR key, with the location, terminal and
 * operator fields inherited from RequestBase. Money values such as Total are preformatted strings,
 * and the positions, payments and taxes are nested lists. DocumentType is computed rather than
 * stored: it becomes "INVOICE" only when CustomerData is set. The Ref* members point at an earlier
 * receipt when this one reverses it. Apart from Header and Footer, every member uses
 * DefaultValueHandling.Ignore, so null strings, false flags and a zero PositionsCount are all left
 * out.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO
{
    internal sealed class SimpleReceipt : RequestBase
    {
        [JsonProperty("D", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string DateTime { get; set; }

        /// <summary>
        /// When CustomerData is null this returns null, so Ignore drops DT; when it is set,
        /// "INVOICE" is sent.
        /// </summary>
        [JsonProperty("DT", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string DocumentType => CustomerData == null ? null : "INVOICE";

        [JsonProperty("TN", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string TransactionNumber { get; set; }

        /// <summary>
        /// This key is written only when the value is true, because false is the default and Ignore
        /// drops it; the same applies to Test.
        /// </summary>
        [JsonProperty("Void", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal bool VoidTransaction { get; set; }

        /// <summary>
        /// InvertTransaction fills RD and RFN from the original transaction; RTL, RTT and RTN are
        /// not set there.
        /// </summary>
        [JsonProperty("RD", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string RefDateTime { get; set; }

        [JsonProperty("RTL", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string RefTransactionLocation { get; set; }

        [JsonProperty("RTT", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string RefTransactionTerminal { get; set; }

        [JsonProperty("RTN", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string RefTransactionNumber { get; set; }

        [JsonProperty("RFN", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string RefFiscalNumber { get; set; }


        [JsonProperty("DN", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string DocumentNumber { get; set; }

        [JsonProperty("NFS", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string NonFiscalSigned { get; set; }

        [JsonProperty("NF", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string NonFiscal { get; set; }

        [JsonProperty("FN", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string FiscalNumber { get; set; }

        [JsonProperty("TP", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string TransactionPoint { get; set; }

        [JsonProperty("T", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string Total { get; set; }

        /// <summary>
        /// PositionsCount (PosC) is set separately from this list and is not derived from its
        /// length; a count of 0 is omitted.
        /// </summary>
        [JsonProperty("PosA", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal List<PositionLine> Positions { get; set; }

        // Count of items

        [JsonProperty("PosC", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal int PositionsCount { get; set; }

        [JsonProperty("PayA", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal List<Payment> Payments { get; set; }

        [JsonProperty("TaxA", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal List<Tax> TaxArray { get; set; }

        [JsonProperty("Rsn", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string Reason { get; set; }

        [JsonProperty("Ctm", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal CustomerData CustomerData { get; set; }

        [JsonProperty("Test", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal bool Test { get; set; }

        [JsonProperty("DD", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string DocumentDelivery { get; set; }

        [JsonProperty("DDto", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string DocumentDeliveryRecipient { get; set; }

        /// <summary>
        /// Header and Footer have no DefaultValueHandling option, unlike the other members.
        /// </summary>
        [JsonProperty("Head")]
        internal InfoText Header { get; set; }

        [JsonProperty("Foot")]
        internal InfoText Footer { get; set; }
    }
}
