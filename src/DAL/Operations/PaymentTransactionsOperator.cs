/*
 * Persists payment records per order, each holding a transaction-info JSON string, a receipt and a
 * copy counter. Lookups take the first row that matches the order id. Every method that changes
 * data returns silently when no row matches. A receipt is written only once, because an existing
 * non-empty receipt is kept. Customer data is changed by round-tripping the stored JSON through
 * the Entities.TransactionInfo type.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Brarovo.Front.Api.MivoZo.DAL.Entities;
using Brarovo.Front.Api.MivoZo.DAL.Operations.Interfaces;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;

namespace Brarovo.Front.Api.MivoZo.DAL.Operations
{
    internal class PaymentTransactionsOperator : StorageOperator, IPaymentTransactionsOperator
    {
        public void CreatePaymentTransaction(Guid orderId, string transactionInfo, string receipt)
        {
            // No lookup happens first. If an order id is stored twice, the other methods only ever
            // see the first match.
            var paymentItem = new PaymentTransactionEntityItem(orderId, transactionInfo, receipt);
            Context.PaymentTransactions.Add(paymentItem);
            Context.SaveChanges();
        }

        public PaymentTransactionEntityItem GetPaymentTransaction(Guid orderId)
        {
            return Context.PaymentTransactions.FirstOrDefault(item => item.OrderId == orderId);
        }

        public void RemovePaymentTransaction(Guid orderId)
        {
            var paymentItem = Context.PaymentTransactions.FirstOrDefault(item => item.OrderId == orderId);
            if (paymentItem == null)
                return;

            Context.PaymentTransactions.Remove(paymentItem);
            Context.SaveChanges();
        }

        public void IncreasePaymentTransactionCopyCounter(Guid orderId)
        {
            var paymentItem = GetPaymentTransaction(orderId);
            if (paymentItem == null)
                return;
            paymentItem.CopyCounter++;
            Context.SaveChanges();
        }

        public void UpdatePaymentTransaction(Guid orderId, string receipt)
        {
            var paymentItem = GetPaymentTransaction(orderId);
            if (paymentItem == null)
                return;
            // The receipt is set only when the stored one is null or empty. For example, a stored
            // "" is replaced, but a stored "R1" is kept and the new receipt is dropped.
            if (!string.IsNullOrEmpty(paymentItem.Receipt))
                return;
            paymentItem.Receipt = receipt;
            Context.SaveChanges();
        }

        public bool UpdatePaymentTransactionCustomerData(Guid orderId, CustomerData customerData) 
        {
            var paymentItem = GetPaymentTransaction(orderId);
            // Returns false when there is no record or it has no transaction info, so the caller
            // can tell whether anything was updated.
            if (paymentItem?.TransactionInfo == null)
                return false;

            var transactionInfo = JsonConvert.DeserializeObject<Entities.TransactionInfo>(paymentItem.TransactionInfo);
            // The given CustomerData replaces whatever customer data the stored JSON held. Null is
            // also stored as given.
            transactionInfo.CustomerData = customerData;
            paymentItem.TransactionInfo = JsonConvert.SerializeObject(transactionInfo);
            
            Context.SaveChanges();
            return true;
        }
    }
}
