/*
 * Bill transaction storage per order id: create or overwrite the transaction text, read it back,
 * or delete it.
 */
using System;
using Brarovo.Front.Api.MivoZo.DAL.Entities;

namespace Brarovo.Front.Api.MivoZo.DAL.Operations.Interfaces
{
    internal interface IBillTransactionsOperator
    {
        void CreateOrUpdateBillTransaction(Guid orderId, string transactionInfo);
        void DeleteBillTransaction(Guid orderId);
        BillTransactionEntitiyItem GetBillTransaction(Guid orderId);
    }
}
