/*
 * Wraps a SimpleReceipt under the ESR key and can turn it into its own reversal in place.
 */
using Newtonsoft.Json;
using Brarovo.Front.Api.MivoZo.DAL.Entities;
using Brarovo.Front.Api.MivoZo.Extensions;

namespace Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO
{
    internal sealed class Transaction
    {
        private const string ReturnReason = "V2";

        [JsonProperty("ESR")]
        internal SimpleReceipt SimpleReceipt { get; set; }

        /// <summary>
        /// Mutates the wrapped receipt: it links the receipt to the original through RFN and RD,
        /// sets Void and reason "V2", and passes Total, each payment Amount and each position
        /// Amount through InverseMoneyString. Each position Quantity goes through
        /// InverseQuantityString, and ResultSum is multiplied by -1. Without transactionInfo, the
        /// reference fields become null and are dropped from JSON. Payments and Positions must be
        /// non-null, because List.ForEach is called on them directly.
        /// </summary>
        internal void InvertTransaction(TransactionInfo transactionInfo = null, bool isVoid = false)
        {
            SimpleReceipt.RefFiscalNumber = transactionInfo?.FiscalNumber;
            SimpleReceipt.RefDateTime = transactionInfo?.DateTime;
            SimpleReceipt.VoidTransaction = isVoid;
            SimpleReceipt.Reason = ReturnReason;
            SimpleReceipt.Total = SimpleReceipt.Total.InverseMoneyString();

            SimpleReceipt.Payments
              .ForEach(p => p.Amount = p.Amount.InverseMoneyString());

            SimpleReceipt.Positions
              .ForEach(position =>
              {
                  position.Amount = position.Amount.InverseMoneyString();
                  position.RefFiscalNumber = transactionInfo?.FiscalNumber;
                  position.Quantity = position.Quantity.InverseQuantityString();
                  // ResultSum is a decimal, so it is negated directly, for example 12.50 becomes
                  // -12.50, in step with the string fields above.
                  position.ResultSum *= -1;
              });
        }
    }
}
