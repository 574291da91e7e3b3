/*
 * Entry point for fiscal cheques. DoCheque refuses to run on a negative stored pay-in total, a
 * device that is not running, or a cafe session that is missing or older than a day. It then lets
 * the cash state manager short-circuit an operation it reports as done. Otherwise it routes the
 * task to the refund, invoice or advance-payment path, turns tax-check failures into payment
 * failures, and applies the cheque to the stored drawer data. The helpers here save the customer's
 * NIF and detect a repeat of the service's newest receipt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.MivoZo.CashRegister.RegisterFactory;
using Brarovo.Front.Api.MivoZo.EfstaProtocol;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.Exceptions;
using Brarovo.Front.Api.MivoZo.Extensions;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.MivoZo.Resources;
using Brarovo.Front.Api.Data.Security;

namespace Brarovo.Front.Api.MivoZo.CashRegister
{
    public sealed partial class MivoZoCashRegister
    {
        /// <summary>
        /// Compared against the age of the open cafe session; its length in hours, 24, appears in
        /// the error text.
        /// </summary>
        private static readonly TimeSpan MaxCafeSessionDuration = TimeSpan.FromDays(1);

        public CashRegisterResult DoCheque(ChequeTask chequeTask, IViewManager viewManager, IOperationDataContext context, IOperationService operationService)
        {
            PluginContext.Log.StartMethod();

            if (GetSessionPayInAmount() < decimal.Zero)
            {
                throw new DeviceException(EfstaResources.PayInAfterSessionOpeningError);
            }
            CheckState();
            CheckDayShiftTimeout();

            // A cheque that the cash state manager reports as done returns the current data
            // without touching the service or the stored drawer data.
            if (CashStateManager.IsChequeOperationSuccessful(chequeTask, context))
            {
                return GetCashRegisterData();
            }

            CashRegisterResult doChequeResult = null;

            var order = PluginContext.Operations.TryGetOrderById(chequeTask.OrderId);
            try
            {
                // A refund wins over any prepayments. A sale with no prepayment IDs is a full
                // invoice, and one with any, for example a single ID, goes down the
                // advance-payment path.
                switch (chequeTask.IsRefund, PrepaymentCount: chequeTask.PrepaymentIds.Count)
                {
                    case (true, _): doChequeResult = DoRefund(chequeTask, viewManager, operationService); break;
                    case (false, 0): doChequeResult = DoFiscalInvoice(chequeTask, order, operationService); break;
                    case (false, _): doChequeResult = DoAdvancePayment(chequeTask, order, operationService); break;
                }
            }
            catch (CheckTaxException exception)
            {
                // Only tax-check failures are translated; other exceptions leave DoCheque as they
                // are and skip the drawer update.
                throw new PaymentActionFailedException(exception.Message, false);
            }

            // Reached only when the chosen path did not throw, so a failed registration leaves the
            // stored drawer data untouched.
            UpdateDBRegisterData(chequeTask);
            return doChequeResult;
        }

        private void CheckDayShiftTimeout()
        {
            var cashRegisterInfo = PluginContext.Operations.GetCashRegisterInfoById(DeviceId);
            var cafeSession = PluginContext.Operations.TryGetCafeSessionByCashRegister(cashRegisterInfo)
                ?? throw new DeviceException(EfstaResources.CafeSessionIsClosedError);
            // Local time is compared with the session's open time; a session opened 25 hours ago
            // exceeds the one-day limit and throws.
            var duration = DateTime.Now - cafeSession.OpenTime;
            if (duration > MaxCafeSessionDuration)
            {
                throw new DeviceException(
                    EfstaResources.TooLongCafeSessionErrorFormat, MaxCafeSessionDuration.TotalHours);
            }
        }

        private static void SaveNIF(OrganizationDetailsInfo customerDetailsInfo, IOrder order, IOperationService operationService)
        {
            if (customerDetailsInfo == null)
            {
                return;
            }

            var credentials = PluginContext.Operations.GetDefaultCredentials();
            // A null code stores "No NIF"; otherwise the trimmed code is stored under the NIF key
            // with the default credentials.
            var externalInformation = new ExternalDataItem(customerDetailsInfo?.Code?.Trim() ?? "No NIF", true);

            operationService.AddOrderExternalData("NIF", externalInformation, order, credentials);
        }

        /// <summary>
        /// Compares the transaction point and the total of the newest receipt held by the service,
        /// so an advance and the final invoice of one order are told apart. A match counts as a
        /// duplicate only when that receipt has at least one payment.
        /// </summary>
        private bool IsDuplicateOfLastTransaction(Transaction transaction)
        {
            var rawLastTransactions = APIService.LastTransactions();
            var lastTransactions = rawLastTransactions.TryDeserialize<IEnumerable<Transaction>>(logJson: true);
            // Only the first entry of the returned list is compared. With no receipt, the count
            // comparison is on null and yields false, so nothing counts as a duplicate.
            var lastSimpleReceipt = lastTransactions?.FirstOrDefault()?.SimpleReceipt;
            return lastSimpleReceipt?.TransactionPoint == transaction.SimpleReceipt.TransactionPoint
                && lastSimpleReceipt?.Total == transaction.SimpleReceipt.Total
                && lastSimpleReceipt?.Payments?.Count > 0;
        }
    }
}
