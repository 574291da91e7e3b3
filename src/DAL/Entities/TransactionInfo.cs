/*
 * Serializes a fiscal transaction record to JSON with short property names. The constructor copies
 * header fields from the request's receipt and numbers from the response's completion data. It
 * then keeps both objects whole, so the flat fields duplicate nested data.
 */
using Newtonsoft.Json;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;

namespace Brarovo.Front.Api.MivoZo.DAL.Entities
{
    internal sealed class TransactionInfo
    {
        /// <summary>
        /// Ignore leaves these string fields out of the JSON while they are null.
        /// </summary>
        [JsonProperty("D", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string DateTime { get; set; }

        [JsonProperty("TL", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TransactionLocation { get; set; }

        [JsonProperty("TT", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TransactionTerminal { get; set; }

        [JsonProperty("TN", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TransactionNumber { get; set; }

        [JsonProperty("FN", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string FiscalNumber { get; set; }

        /// <summary>
        /// The constructor never sets DocumentType, so records built through it omit this key.
        /// </summary>
        [JsonProperty("DT", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string DocumentType { get; set; }

        [JsonProperty("DN", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string DocumentNumber { get; set; }

        /// <summary>
        /// Newtonsoft includes this internal property because it carries JsonProperty.
        /// </summary>
        [JsonProperty("Ctm", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal CustomerData CustomerData { get; set; }

        [JsonProperty("Result")] 
        public Result Result { get; set; }

        [JsonProperty("Transaction")] 
        public Transaction TransactionData { get; set; }

        [JsonProperty("TransactionResponse")] 
        public RootTransactionCompletion TransactionResponseData { get; set; }

        public TransactionInfo()
        {
        }

        /// <summary>
        /// Needs tra.SimpleReceipt, trac.TraC and its SimpleReceipt and FiscalData to be non-null;
        /// otherwise a NullReferenceException is thrown.
        /// </summary>
        public TransactionInfo(Transaction tra, RootTransactionCompletion trac)
        {
            DateTime = tra.SimpleReceipt.DateTime;
            TransactionLocation = tra.SimpleReceipt.TransactionLocation;
            TransactionTerminal = tra.SimpleReceipt.TransactionTerminal;
            TransactionNumber = trac.TraC.SimpleReceipt.TransactionNumber;
            FiscalNumber = trac.TraC.SimpleReceipt.FiscalNumber;
            DocumentNumber = trac.TraC.FiscalData.DocumentNumber.ToString();
            CustomerData = tra.SimpleReceipt.CustomerData;
            Result = trac.TraC.Result;
            TransactionData = tra;
            TransactionResponseData = trac;
        }
    }
}
