/*
 * Records a payment transaction per order where only the order Guid and a copy counter go to the
 * database. The transaction text and receipt live in the plugin's custom data store, under keys
 * built from the order Guid. Each read or write of those two properties goes straight to that
 * store.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brarovo.Front.Api.MivoZo.DAL.Entities
{
    internal sealed class PaymentTransactionEntityItem
    {
        private const Int32 DefaultCopyCounter = 2;

        [Key]
        public Guid OrderId { get; set; }

        public Int32 CopyCounter { get; set; }

        [NotMapped]
        public String TransactionInfo
        {
            get
            {
                return PluginContext.Operations.TryGetCustomData(TransactionKey);
            }
            set
            {
                PluginContext.Operations.AddOrUpdateCustomData(TransactionKey, value);
            }
        }
		
		[NotMapped]
        public String Receipt
        {
            get
            {
                return PluginContext.Operations.TryGetCustomData(ReceiptKey);
            }
            set
            {
                PluginContext.Operations.AddOrUpdateCustomData(ReceiptKey, value);
            }
        }

        public PaymentTransactionEntityItem()
        {
        }

        public PaymentTransactionEntityItem(Guid orderId, String transactionInfo, String receipt)
        {
            // OrderId is assigned first because TransactionKey and ReceiptKey are built from it;
            // setting the other two earlier would file them under Guid.Empty.
            OrderId = orderId;
            TransactionInfo = transactionInfo;
            Receipt = receipt;
            CopyCounter = DefaultCopyCounter;
        }
        [NotMapped]
        private string TransactionKey => string.Format("transactionInfo_{0}", OrderId);
        [NotMapped]
        private string ReceiptKey => string.Format("documentJsn_{0}", OrderId);
    }
}
