/*
 * Stores a transaction-info string against an order id in the BillOperations set. The upsert finds
 * the row with the same query that reads use, adds a new row only when that query finds none, and
 * saves at once. Deleting an order that has no row does nothing.
 */
using System;
using System.Linq;
using Brarovo.Front.Api.MivoZo.DAL.Entities;
using Brarovo.Front.Api.MivoZo.DAL.Operations.Interfaces;

namespace Brarovo.Front.Api.MivoZo.DAL.Operations
{
    internal class BillTransactionsOperator : StorageOperator, IBillTransactionsOperator
    {
        public void CreateOrUpdateBillTransaction(Guid orderId, string transactionInfo)
        {
            var entity = GetBillTransaction(orderId);
            if (entity == null)
            {
                entity = new BillTransactionEntitiyItem
                         {
                             OrderId = orderId
                         };
                // The entity is added before TransactionInfo is set. The context already tracks
                // it, so the assignment below is still saved by the single SaveChanges call.
                Context.BillOperations.Add(entity);
            }

            entity.TransactionInfo = transactionInfo;
            Context.SaveChanges();
        }

        public BillTransactionEntitiyItem GetBillTransaction(Guid orderId)
        {
            return Context.BillOperations.FirstOrDefault(x => x.OrderId == orderId);
        }

        public void DeleteBillTransaction(Guid orderId)
        {
            var transactionItem = GetBillTransaction(orderId);
            if (transactionItem == null)
                return;

            Context.BillOperations.Remove(transactionItem);
            Context.SaveChanges();
        }
    }
}
