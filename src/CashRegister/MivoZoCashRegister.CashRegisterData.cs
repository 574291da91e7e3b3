/*
 * Keeps the drawer cash and session income in the plugin's storage, and builds the
 * CashRegisterResult returned by the register operations. A cheque is turned into a cash delta and
 * a total delta, both signed by refund, and applied to the open session's stored state. Results
 * read the state of the open session. With no session open, they project the next session from the
 * last stored state with zero income. Fiscal completions add the document number, sale number,
 * bill number and signature.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.MivoZo.DAL;
using Brarovo.Front.Api.MivoZo.DAL.Entities;
using Brarovo.Front.Api.MivoZo.EfstaProtocol;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;
using Brarovo.Front.Api.MivoZo.Extensions;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.MivoZo.Resources;

namespace Brarovo.Front.Api.MivoZo.CashRegister
{
    public sealed partial class MivoZoCashRegister
    {
        /// <summary>
        /// For example, a result sum of 100 paid with 20 in cash and 50 by card gives a diff of 20
        /// - (100 - 50) = -30, so no change, and a drawer change of 20. Only a positive diff is
        /// change given back from the cash. Refunds reverse the sign of both deltas.
        /// </summary>
        private CashRegisterState UpdateDBRegisterData(ChequeTask chequeTask)
        {
            // Refunds make both deltas negative, taking cash and income back out of the session.
            var multiplier = chequeTask.IsRefund ? -1 : 1;

            var tipsLog = string.Empty;

            // The tip sums feed only the log line below and do not change either delta.
            if (!chequeTask.IsRefund)
            {
                var orderInfo = PluginContext.Operations.GetOrderById(chequeTask.OrderId);
                var tips = orderInfo.Donations.Sum(d => d.Sum);
                var tipsCard = orderInfo.Donations.Where(d => d.Type.Kind == PaymentTypeKind.Card).Sum(d => d.Sum);
                var tipsCash = tips - tipsCard;

                tipsLog = $"Tips: {tips} ({tipsCard}, {tipsCash}";
            }

            var cashPayment = chequeTask.CashPayment;
            var cardPayment = chequeTask.CardPayments.Sum(p => p.Sum);

            var sum = chequeTask.ResultSum;

            // Example with change: sum 100, card 50 and cash 70 give a diff of 20 and a payment of
            // 50, the part of the cash that stays in the drawer.
            var diff = cashPayment - (sum - cardPayment);

            var payment = Math.Max(0, chequeTask.CashPayment - Math.Max(0, diff));

            PluginContext.Log.DebugInfo($"DB update:\nResult sum : {chequeTask.ResultSum}\nCash: {cashPayment}\nCard: {cardPayment}\nDiff: {diff}\n{tipsLog})");
            return UpdateDBRegisterData(multiplier * payment, multiplier * chequeTask.ResultSum);
        }
        
        private CashRegisterState UpdateDBRegisterData(decimal deltaCash, decimal deltaTotal)
        {
            // With no open session nothing is written and an empty state is returned.
            if (!SessionNumber.HasValue)
            {
                return new CashRegisterState();
            }
            return DbStorage.CreateOrUpdateCashRegisterState(SessionNumber.Value, deltaCash, deltaTotal);
        }
       
        private CashRegisterResult GetCashRegisterData(TransactionCompletion transactionCompletion, Transaction transaction)
        {
            var result = GetCashRegisterData();

            // The document number is the text after the last '-' in the value of the tag labelled
            // ATCUD:, and any missing link in the chain gives null.
            var documentNumber = transactionCompletion?.FiscalData?.FiscalTag?.Where(x => x.Label.Equals("ATCUD:"))?
                .FirstOrDefault()?.Value?.Split('-')?.LastOrDefault();
            var refFiscalNumberTail = transaction?.SimpleReceipt?.RefFiscalNumber?.Split('/')?.LastOrDefault();

            // A missing or non-numeric tail leaves billNumber at 0; a reference ending in /12
            // gives 12.
            int.TryParse(refFiscalNumberTail, out var billNumber);

            result.DocumentNumber = documentNumber;
            result.SaleNumber = transactionCompletion.SequenceNumber;
            result.BillNumber = billNumber;
            result.DocumentSign = transactionCompletion.FiscalData.Signature;

            PluginContext.Log.DebugInfo(JsonConvert.SerializeObject(result, Formatting.Indented));

            return result;
        }

        public CashRegisterResult GetCashRegisterData()
        {
            PluginContext.Log.StartMethod();
            CashRegisterState lastSession;
            // No open session means the result describes the session that would open next.
            var isNextSession = !SessionNumber.HasValue;
            if (!isNextSession)
            {
                lastSession = DbStorage.GetCashRegisterState(SessionNumber.Value);
            }
            else
            {
                lastSession = DbStorage.GetLastCashRegisterState();
            }
            var cashSum = lastSession?.Cache;
            // With no state ever stored, the storage gives an empty one, so the next session is 1.
            var sessionNumber = isNextSession ? lastSession.Session + 1 : SessionNumber;
            var totalSum = isNextSession ? (decimal?)0 : lastSession?.TotalIncome;
            return new CashRegisterResult(cashSum, totalSum, sessionNumber);
        }

        /// <summary>
        /// Looked up afresh on each read: the register info for the configured device, then its
        /// open cafe session's number, or null when none is open.
        /// </summary>
        private int? SessionNumber
        {
            get
            {
                var cashRegisterInfo = PluginContext.Operations.GetCashRegisterInfoById(_settings.DeviceId.Value);
                return PluginContext.Operations.TryGetCafeSessionByCashRegister(cashRegisterInfo)?.Number;
            }
        }
    }
}
