/*
 * Facade over the operators. Each call creates a new operator and disposes it as soon as the call
 * returns. Every call runs through ExecuteDatabaseOperation, which writes any exception to the
 * plugin log and rethrows it, so callers still see the failure.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.MivoZo.DAL.Entities;
using Brarovo.Front.Api.MivoZo.DAL.Operations;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;

namespace Brarovo.Front.Api.MivoZo.DAL
{
    internal sealed class Storage : IStorage
    {

        public Storage()
        {
        }

        /// <summary>
        /// The value-returning overload. It is used with lambdas and with method groups alike.
        /// </summary>
        private static T ExecuteDatabaseOperation<T>(Func<T> func)
        {
            try
            {
                return func();
            }
            catch (Exception exception)
            {
                PluginContext.Log.ErrorFormat("Database operation failed. {0}", exception);
                // A bare throw rethrows the original exception with its stack trace intact, after
                // it has been logged.
                throw;
            }
        }

        /// <summary>
        /// The overload for operations that return nothing, with the same log-and-rethrow
        /// behaviour.
        /// </summary>
        private static void ExecuteDatabaseOperation(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                PluginContext.Log.ErrorFormat("Database operation failed. {0}", exception);
                throw;
            }
        }

        public CashRegisterState CreateOrUpdateCashRegisterState(int sessionNumber, decimal deltaCash, decimal deltaTotalIncome)
        {
            // The return sits inside the using block, so the lambda runs and its result is taken
            // before the operator is disposed.
            using (var dbOperator = new CashRegisterStateOperator())
                return ExecuteDatabaseOperation(() => dbOperator.CreateOrUpdateCashRegisterState(sessionNumber, deltaCash, deltaTotalIncome));
        }
        
        public CashRegisterState GetCashRegisterState(int sessionNumber)
        {
            using (var dbOperator = new CashRegisterStateOperator())
                return ExecuteDatabaseOperation(() => dbOperator.GetCashRegisterState(sessionNumber));
        }
        
        public CashRegisterState GetLastCashRegisterState()
        {
            // The result may be the unsaved zero-valued fallback when no state is stored.
            using (var dbOperator = new CashRegisterStateOperator())
                return ExecuteDatabaseOperation(dbOperator.GetLastCashRegisterState);
        }

        public void CreateOrUpdateBillTransaction(Guid orderId, string data)
        {
            // Calls into the void overload. A missing row is created by the operator, not here.
            using (var dbOperator = new BillTransactionsOperator())
                ExecuteDatabaseOperation(() => dbOperator.CreateOrUpdateBillTransaction(orderId, data));
        }

        public BillTransactionEntitiyItem GetBillTransaction(Guid orderId)
        {
            // Returns null when no bill transaction exists for the order.
            using (var dbOperator = new BillTransactionsOperator())
                return ExecuteDatabaseOperation(() => dbOperator.GetBillTransaction(orderId));
        }
        public void DeleteBillTransaction(Guid orderId)
        {
            using (var dbOperator = new BillTransactionsOperator())
                ExecuteDatabaseOperation(() => dbOperator.DeleteBillTransaction(orderId));
        }

        public PaymentTransactionEntityItem GetPaymentTransaction(Guid orderId)
        {
            using (var dbOperator = new PaymentTransactionsOperator())
                return ExecuteDatabaseOperation(() => dbOperator.GetPaymentTransaction(orderId));
        }

        public void CreatePaymentTransaction(Guid orderId, string transactionInfo, string receipt)
        {
            using (var dbOperator = new PaymentTransactionsOperator())
                ExecuteDatabaseOperation(() => dbOperator.CreatePaymentTransaction(orderId, transactionInfo, receipt));
        }

        public void RemovePaymentTransaction(Guid orderId)
        {
            using (var dbOperator = new PaymentTransactionsOperator())
                ExecuteDatabaseOperation(() => dbOperator.RemovePaymentTransaction(orderId));
        }

        public void IncreasePaymentTransactionCopyCounter(Guid orderId)
        {
            using (var dbOperator = new PaymentTransactionsOperator())
                ExecuteDatabaseOperation(() => dbOperator.IncreasePaymentTransactionCopyCounter(orderId));
        }

        public void UpdatePaymentTransaction(Guid orderId, string receipt)
        {
            using (var dbOperator = new PaymentTransactionsOperator())
                ExecuteDatabaseOperation(() => dbOperator.UpdatePaymentTransaction(orderId, receipt));
        }

        public bool UpdatePaymentTransactionCustomerData(Guid orderId, CustomerData customerData)
        {
            using (var dbOperator = new PaymentTransactionsOperator())
                return ExecuteDatabaseOperation(() => dbOperator.UpdatePaymentTransactionCustomerData(orderId, customerData));
        }

        public void CreatePrepaymentTransaction(Guid orderId, string transactionInfo)
        {
            using (var dbOperator = new PrepaymentTransactionsOperator())
                ExecuteDatabaseOperation(() => dbOperator.CreatePrepaymentTransaction(orderId, transactionInfo));
        }

        public List<PrepaymentTransactionEntityItem> GetPrepaymentTransactions(Guid orderId)
        {
            using (var dbOperator = new PrepaymentTransactionsOperator())
                return ExecuteDatabaseOperation(() => dbOperator.GetPrepaymentTransactions(orderId));
        }

        public void RemovePrepaymentTransactions(Guid orderId)
        {
            using (var dbOperator = new PrepaymentTransactionsOperator())
                ExecuteDatabaseOperation(() => dbOperator.RemovePrepaymentTransactions(orderId));
        }

        /// <summary>
        /// For an unsupported T, the operator's NotSupportedException is logged here as a database
        /// failure before it propagates.
        /// </summary>
        public void CacheOperation<T>(T operation) where T : class
        {
            using (var dbOperator = new DBCacheOperator())
                ExecuteDatabaseOperation(() => dbOperator.CacheOperation(operation));
        }

        public bool ContainsCachedOperations()
        {
            using (var dbOperator = new DBCacheOperator())
                return ExecuteDatabaseOperation(dbOperator.ContainsCachedOperations);
        }

        /// <summary>
        /// Returns null when nothing is queued, the same case in which ContainsCachedOperations
        /// returns false.
        /// </summary>
        public CachedOperationEntityItem GetFirstCachedOperation()
        {
            using (var dbOperator = new DBCacheOperator())
                return ExecuteDatabaseOperation(dbOperator.GetFirstCachedOperation);
        }

        /// <summary>
        /// Removing an index that does not exist does nothing and logs nothing.
        /// </summary>
        public void RemoveCachedOperation(int index)
        {
            using (var dbOperator = new DBCacheOperator())
                ExecuteDatabaseOperation(() => dbOperator.RemoveCachedOperation(index));
        }
    }
}
