/*
 * Single storage contract covering the module's persisted data: bill, payment and prepayment
 * transactions keyed by order id, cash register state per session number, and pending cached
 * operations read from the first and removed by index. Its nineteen members have the same
 * signatures as the five operator interfaces taken together.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.MivoZo.DAL.Entities;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;

namespace Brarovo.Front.Api.MivoZo.DAL
{
    internal interface IStorage
    {
        void CacheOperation<T>(T operation) where T : class;
        bool ContainsCachedOperations();
        void CreateOrUpdateBillTransaction(Guid orderId, string data);
        CashRegisterState CreateOrUpdateCashRegisterState(int sessionNumber, decimal deltaCash, decimal deltaTotalIncome);
        void CreatePaymentTransaction(Guid orderId, string transactionInfo, string receipt);
        void DeleteBillTransaction(Guid orderId);
        BillTransactionEntitiyItem GetBillTransaction(Guid orderId);
        CashRegisterState GetCashRegisterState(int sessionNumber);
        CachedOperationEntityItem GetFirstCachedOperation();
        CashRegisterState GetLastCashRegisterState();
        PaymentTransactionEntityItem GetPaymentTransaction(Guid orderId);
        void IncreasePaymentTransactionCopyCounter(Guid orderId);
        void RemoveCachedOperation(int index);
        void RemovePaymentTransaction(Guid orderId);
        void UpdatePaymentTransaction(Guid orderId, string receipt);
        bool UpdatePaymentTransactionCustomerData(Guid orderId, CustomerData customerData);

        void CreatePrepaymentTransaction(Guid orderId, string transactionInfo);

        /// <summary>
        /// Returns a list, since prepayments are read as a group per order id, while bill and
        /// payment transactions are fetched one per order.
        /// </summary>
        List<PrepaymentTransactionEntityItem> GetPrepaymentTransactions(Guid orderId);
        void RemovePrepaymentTransactions(Guid orderId);
    }
}
