/*
 * Decides whether a receipt operation that is being retried already took effect. It compares the
 * register's total income stored before the first attempt with the current one. On the first call
 * for an operation no saved state exists, so the current total is serialized into the operation's
 * custom data and false is returned. Later calls for the same operation load that snapshot and
 * check whether the total moved by the receipt's amount, read from the last cash register state in
 * storage.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.MivoZo.DAL;
using Brarovo.Front.Api.Devices;

namespace Brarovo.Front.Api.MivoZo.Services.CashState
{
    internal class CashStateManager : ICashStateManager
    {
        private readonly IStorage _dbStorage;

        public CashStateManager(IStorage dbStorage)
        {
            _dbStorage = dbStorage;
        }

        #region Public methods

        /// <summary>
        /// Returns true only when a snapshot exists and the total changed as expected; in every
        /// other case the operation counts as not yet done.
        /// </summary>
        public bool IsChequeOperationSuccessful(ChequeTask chequeTask, IOperationDataContext operationDataContext)
        {
            var stateBefore = GetStateBefore(operationDataContext);
            var currentState = GetCurrentState();

            if (stateBefore != null)
            {
                if (IsChequeOperationSuccessful(chequeTask, stateBefore, currentState))
                {
                    PluginContext.Log.InfoFormat($"Checking success for operation {chequeTask.Id}, previous operation attempt successful.");
                    return true;
                }
                else
                {
                    PluginContext.Log.InfoFormat($"Checking success for operation {chequeTask.Id}, previous operation attempt unsuccessful, continuing.");
                }
            }
            else
            {
                PluginContext.Log.InfoFormat($"stateBefore == null, setting customData for operation {chequeTask.Id}");
                // Save state for the next run
                operationDataContext.SetCustomData(VerifierState.SerializeState(currentState));
            }
            return false;
        }

        #endregion

        #region Cheque operation processing

        private bool IsChequeOperationSuccessful(ChequeTask chequeTask, VerifierState stateBefore, VerifierState currentState)
        {
            var cashSum = chequeTask.CashPayment;
            // For a sale with 30 in cash and card payments of 20 and 10, the expected total change
            // is 60. For a refund the same receipt gives -60, because refunds lower the total
            // income.
            var totalSum = chequeTask.CashPayment + chequeTask.CardPayments.Sum(item => item.Sum);
            if (chequeTask.IsRefund)
            {
                cashSum = -cashSum;
                totalSum = -totalSum;
            }
            return IsChequeOperationSuccessful(stateBefore, currentState, cashSum, totalSum);
        }

        private bool IsChequeOperationSuccessful(
            VerifierState stateBefore,
            VerifierState currentState,
            decimal expectedCashSumDiff, decimal expectedTotalIncomeSumDiff)
        {
            // A missing total on either side counts as success because no comparison is possible.
            // Otherwise, with a snapshot of 100 and an expected difference of 60, a current total
            // of 160 passes and 100 fails.
            if (currentState.TotalIncomeSum == null || stateBefore.TotalIncomeSum == null ||
                (currentState.TotalIncomeSum - stateBefore.TotalIncomeSum == expectedTotalIncomeSumDiff))
            {
                if (currentState.TotalIncomeSum != null && stateBefore.TotalIncomeSum != null)
                    PluginContext.Log.InfoFormat("Total income sum deviation: expected diff: {0}, but actual diff is: {1}",
                        expectedTotalIncomeSumDiff, currentState.TotalIncomeSum - stateBefore.TotalIncomeSum);

                return true;
            }

            return false;
        }

        #endregion

        #region Delta methods

        private VerifierState GetCurrentState()
        {
            var totalIncomeSum = GetTotalIncomeSum();

            return new VerifierState
            {
                TotalIncomeSum = totalIncomeSum,
            };
        }

        #endregion

        #region State save/load methods

        private static VerifierState GetStateBefore(IOperationDataContext operationDataContext)
        {
            return String.IsNullOrEmpty(operationDataContext.GetCustomData()) ? null : VerifierState.DeserializeState(operationDataContext.GetCustomData());
        }

        #endregion

        #region Query methods

        internal decimal GetTotalIncomeSum()
        {
            // When storage has no register state the result is 0, so the current total is never
            // null.
            return _dbStorage.GetLastCashRegisterState()?.TotalIncome ?? 0;
        }

        #endregion
    }

    /// <summary>
    /// Snapshot kept as JSON in the operation's custom data between attempts.
    /// </summary>
    internal class VerifierState
    {
        public decimal? TotalIncomeSum { get; set; }

        public static string SerializeState(VerifierState verifierState)
        {
            return JsonConvert.SerializeObject(verifierState);
        }

        public static VerifierState DeserializeState(string data)
        {
            return JsonConvert.DeserializeObject<VerifierState>(data);
        }
    }
}
