/*
 * Stores one prepayment transaction text for an order; unlike the bill entity it has its own
 * integer key, so one order may have several rows.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Brarovo.Front.Api.MivoZo.DAL.Entities
{
    internal class PrepaymentTransactionEntityItem
    {
        [Key]
        public int Id { get; set; }
        public Guid OrderId { get; set; }

        public string TransactionInfo { get; set; }

        public PrepaymentTransactionEntityItem()
        {
        }

        public PrepaymentTransactionEntityItem(Guid orderId, string transactionInfo)
        {
            OrderId = orderId;
            TransactionInfo = transactionInfo;
        }
    }
}
