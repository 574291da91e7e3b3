/*
 * Adds, lists and deletes an order's prepayment transaction rows through the context inherited
 * from StorageOperator, saving at once after each change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.MivoZo.DAL.Entities;
using Brarovo.Front.Api.MivoZo.DAL.Operations.Interfaces;

namespace Brarovo.Front.Api.MivoZo.DAL.Operations
{
    internal class PrepaymentTransactionsOperator : StorageOperator, IPrepaymentTransactionsOperator
    {
        public void CreatePrepaymentTransaction(Guid orderId, string transactionInfo)
        {
            Context.PrepaymentTransactions.Add(new PrepaymentTransactionEntityItem(orderId, transactionInfo));
            Context.SaveChanges();
        }

        public List<PrepaymentTransactionEntityItem> GetPrepaymentTransactions(Guid orderId)
        {
            // Ascending Id gives a stable order; an order with no rows yields an empty list.
            return Context.PrepaymentTransactions.Where(x => x.OrderId == orderId).OrderBy(x => x.Id).ToList();
        }

        public void RemovePrepaymentTransactions(Guid orderId)
        {
            // When nothing matches, the removal is empty and SaveChanges writes nothing.
            var items = Context.PrepaymentTransactions.Where(x => x.OrderId == orderId);
            Context.PrepaymentTransactions.RemoveRange(items);
            Context.SaveChanges();
        }
    }
}
