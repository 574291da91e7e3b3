/*
 * Moves cash into or out of the drawer through the fiscal service, opens the drawer, and keeps a
 * running total of the session's pay-ins in the host's custom data. A pay-in or pay-out is
 * registered with its reason code and checked for errors. It is then added to the stored drawer
 * cash without touching income. The pay-in total is reset when a session opens and is read by
 * DoCheque before each cheque.
 */
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.MivoZo.EfstaProtocol;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;
using Brarovo.Front.Api.MivoZo.Extensions;
using Brarovo.Front.Api.MivoZo.Resources;
using Brarovo.Front.Api.MivoZo.Services.TransactionFactory;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;
using System;
using System.Xml.Linq;

namespace Brarovo.Front.Api.MivoZo.CashRegister
{
    public sealed partial class MivoZoCashRegister
    {
        /// <summary>
        /// Written into the receipt's reason for pay-ins; the pay-out value below does the same for
        /// pay-outs.
        /// </summary>
        private const string PayInReason = "02";
        private const string PayOutReason = "40";
        /// <summary>
        /// Custom-data key that holds the session's pay-in total as text.
        /// </summary>
        private const string SessionPayInAmountKey = "SessionPayInAmount";

        public CashRegisterResult DoPayIn(PayInTask task, IUser cashier, IViewManager viewManager)
        {
            return DoPayInOut(task.Sum, PayInReason);
        }

        public CashRegisterResult DoPayOut(PayOutTask task, IUser cashier, IViewManager viewManager)
        {
            // The sum is negated, so a pay-out of 20 lowers the drawer cash by 20.
            return DoPayInOut(-task.Sum, PayOutReason);
        }

        private CashRegisterResult DoPayInOut(decimal sum, string reason)
        {
            PluginContext.Log.StartMethod();
            Transaction trDto = TransactionFactory.CreatePayment(sum);
            trDto.SimpleReceipt.Reason = reason;
            RootTransactionCompletion trDtoCompletion = APIService.Register(trDto);

            APIService.CheckError(trDtoCompletion.TraC.Result);
            UpdateDBRegisterData(sum, 0);
            // Negative sums are ignored there, so only pay-ins grow the total. Pay-ins of 50 and
            // 30 store 80, and a later pay-out leaves it at 80.
            SetSessionPayInAmount(sum);
            return GetCashRegisterData();
        }

        public void OpenDrawer(IUser cashier, IViewManager viewManager)
        {
            PluginContext.Log.StartMethod();
            var defaultPrinter = PluginContext.Operations.TryGetReceiptChequePrinter(useCustomerIfUndefined: true);
            // The pulse document is sent only when a receipt printer is found; the service's
            // drawer call follows either way.
            if (defaultPrinter is not null)
            {
                var document = new Data.Print.Document()
                {
                    Markup = new XElement("pulse")
                };

                PluginContext.Operations.Print(defaultPrinter, document, false);
                PluginContext.Log.InfoFormat($"{cashier.Name} open drawer.");
            }
            try
            {
                APIService.OpenDrawer();
            }
            catch (Exception e)
            {
                const string message = "Error occurred while opening drawer.";
                PluginContext.Log.DebugError(message, e);
                throw new DeviceException(message, e);
            }
            PluginContext.Log.FinishMethod();
        }

        private void SetSessionPayInAmount(decimal amount)
        {
            if (amount < 0)
            {
                return;
            }
            var totalAmount = GetSessionPayInAmount();
            PluginContext.Operations.AddOrUpdateCustomData(SessionPayInAmountKey, (totalAmount + amount).ToString());
        }

        private void ResetSessionPayInAmount()
        {
            PluginContext.Operations.AddOrUpdateCustomData(SessionPayInAmountKey, "0");
        }

        private decimal GetSessionPayInAmount()
        {
            var amount = PluginContext.Operations.TryGetCustomData(SessionPayInAmountKey);
            // Missing or unparseable text counts as 0.
            if (!decimal.TryParse(amount, out var sum))
            {
                return 0;
            }
            return sum;
        }

        private void CheckState()
        {
            // Operations that call this need Start to have finished; Starting, Stopping and
            // Stopped all throw.
            if (state != Data.Device.State.Running)
            {
                throw new DeviceException(EfstaResources.DeviceNotInitedError);
            }
        }
    }
}
