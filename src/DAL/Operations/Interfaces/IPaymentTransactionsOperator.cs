/*
 * Payment transaction storage per order id: create with transaction info and receipt text, read,
 * replace the receipt, count printed copies, attach customer data, remove.
 */
using System;
using Brarovo.Front.Api.MivoZo.DAL.Entities;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;

namespace Brarovo.Front.Api.MivoZo.DAL.Operations.Interfaces
{
    internal interface IPaymentTransactionsOperator
    {
        void CreatePaymentTransaction(Guid orderId, string transactionInfo, string receipt);
        PaymentTransactionEntityItem GetPaymentTransaction(Guid orderId);
        void IncreasePaymentTransactionCopyCounter(Guid orderId);
        void RemovePaymentTransaction(Guid orderId);
        void UpdatePaymentTransaction(Guid orderId, string receipt);
        /// <summary>
        /// Unlike the other updates this returns a bool, so the caller learns whether the customer
        /// data was stored.
        /// </summary>
        bool UpdatePaymentTransactionCustomerData(Guid orderId, CustomerData customerData);
    }
}
