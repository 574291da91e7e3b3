/*
 * Newtonsoft.Json shapes for a transaction-completion message with a sequence number, result,
 * simple receipt, fiscal data and Z-report info, plus customer data and info text. The properties
 * are internal, and only those marked with JsonProperty are serialized and deserialized. The
 * attribute arguments are the short wire names. Most amounts and totals in ZInfo and ZTax are held
 * as strings, so they pass through as text without being parsed.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO
{
    internal class TransactionCompletion
    {
        [JsonProperty("SQ")]
        internal int SequenceNumber { get; set; }

        /// <summary>
        /// With no name given, the wire name is the property name, Result.
        /// </summary>
        [JsonProperty]
        internal Result Result { get; set; }

        [JsonProperty("ESR")]
        internal SimpleReceipt SimpleReceipt { get; set; }

        [JsonProperty("Fis")]
        internal FiscalData FiscalData { get; set; }

        [JsonProperty("Z")]
        internal ZInfo ZInfo { get; set; }
    }
    
    /// <summary>
    /// Copies the source's references one by one, so nested objects such as FiscalData and ZInfo
    /// are shared with the source, not duplicated. Changing one changes both.
    /// </summary>
    internal class VoidingTransaction : TransactionCompletion
    {
        /// <summary>
        /// Adds a "_" field with the value "Tra" to the serialized output, on top of every
        /// inherited field. The initializer runs before the constructor body.
        /// </summary>
        [JsonProperty("_")]
        internal string Tra { get; set; } = "Tra";

        public VoidingTransaction(TransactionCompletion source)
        {
            SequenceNumber = source.SequenceNumber;
            Result = source.Result;
            SimpleReceipt = source.SimpleReceipt;
            FiscalData = source.FiscalData;
            ZInfo = source.ZInfo;
        }
    }

    internal sealed class FiscalData
    {
        [JsonProperty]
        internal string Payload { get; set; }
        
        [JsonProperty]
        internal string Signature { get; set; }
        
        [JsonProperty("D")]
        internal System.DateTime DateTime { get; set; }
        
        [JsonProperty("DN")]
        internal int DocumentNumber { get; set; }
        
        [JsonProperty("FN")]
        internal string FiscalNumber { get; set; }
        
        [JsonProperty("OKP")]
        internal string VerificationCode { get; set; }
        
        [JsonProperty("Code")]
        internal string QrCode { get; set; }
        
        [JsonProperty("ID")]
        internal string ID { get; set; }
        
        /// <summary>
        /// Holds null when the JSON has no Tag array.
        /// </summary>
        [JsonProperty("Tag")]
        internal System.Collections.Generic.List<FiscalTag> FiscalTag { get; set; }
    }

    internal sealed class FiscalTag
    {
        [JsonProperty]
        internal string Name { get; set; }
        
        [JsonProperty]
        internal string Value { get; set; }
        
        [JsonProperty]
        internal string Label { get; set; }
    }

    internal sealed class ZInfo
    {
        /// <summary>
        /// The Z index is text, while LastSequenceNumber below is an int.
        /// </summary>
        [JsonProperty("ZI")]
        internal string ZReportIndex { get; set; }
        
        [JsonProperty("T")]
        internal string Total { get; set; }
        
        [JsonProperty("CAmt")]
        internal string ReturnsTotal { get; set; }
        
        [JsonProperty("LastD")]
        internal string LastClosureDateTime { get; set; }
        
        [JsonProperty("LastSQ")]
        internal int LastSequenceNumber { get; set; }
        
        [JsonProperty("ZTaxA")]
        internal System.Collections.Generic.List<ZTax> ZTaxArray { get; set; }
    }

    internal sealed class ZTax
    {
        [JsonProperty("TaxG")]
        internal string TaxGroup { get; set; }
        
        [JsonProperty("TaxI")]
        internal int TaxIndex { get; set; }
        
        [JsonProperty("Prc")]
        internal string Percent { get; set; }
        
        [JsonProperty("TAmt")]
        internal string TaxAmount { get; set; }
        
        [JsonProperty("Amt")]
        internal string Amount { get; set; }
    }

    internal sealed class InfoText
    {
        [JsonProperty("Txt")]
        internal string Text { get; set; }
    }

    /// <summary>
    /// UpdatePaymentTransactionCustomerData writes this object into a payment record's stored
    /// transaction-info JSON.
    /// </summary>
    internal sealed class CustomerData
    {
        [JsonProperty("Nam")]
        internal string Name { get; set; }
        
        [JsonProperty("Nam2")]
        internal string Name2 { get; set; }
        
        [JsonProperty("Adr")]
        internal string Address { get; set; }
        
        [JsonProperty("Adr2")]
        internal string Address2 { get; set; }
        
        [JsonProperty("Zip")]
        internal string Postal { get; set; }
        
        [JsonProperty("City")]
        internal string City { get; set; }
        
        [JsonProperty("Ctry")]
        internal string Country { get; set; }
        
        /// <summary>
        /// The VAT value travels under the wire name TaxId.
        /// </summary>
        [JsonProperty("TaxId")]
        internal string VAT { get; set; }
        
        [JsonProperty("CN")]
        internal string CustomerNumber { get; set; }
        
        [JsonProperty("Cat")]
        internal string Category { get; set; }
    }
}
