/*
 * Prepayment transactions per order id: each call adds one, and they are read back as a list and
 * removed together.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.MivoZo.DAL.Entities;

namespace Brarovo.Front.Api.MivoZo.DAL.Operations.Interfaces
{
    internal interface IPrepaymentTransactionsOperator
    {
        void CreatePrepaymentTransaction(Guid orderId, string transactionInfo);

        List<PrepaymentTransactionEntityItem> GetPrepaymentTransactions(Guid orderId);

        void RemovePrepaymentTransactions(Guid orderId);
    }
}
