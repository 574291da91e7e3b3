/*
 * Holds one order's transaction text as a database row, keyed by the order's Guid, so each order
 * has at most one such row.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Brarovo.Front.Api.MivoZo.DAL.Entities
{
    internal class BillTransactionEntitiyItem
    {
        [Key]
        public Guid OrderId { get; set; }
        public string TransactionInfo { get; set; }

        public BillTransactionEntitiyItem()
        {
        }

        public BillTransactionEntitiyItem(Guid orderId, string transactionInfo)
        {
            OrderId = orderId;
            TransactionInfo = transactionInfo;
        }
    }
}
