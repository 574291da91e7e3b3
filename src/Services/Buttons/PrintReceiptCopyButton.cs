/*
 * Reprints a fiscal receipt copy from three entry points: the closed-order screen, the past-order
 * screen and the plugins menu. The two order screens find the fiscal number in the stored payment
 * transaction of the order. The menu entry instead takes the fiscal number directly as a number
 * typed by the cashier. All three registrations share one disposable group that StartAsync fills
 * and StopAsync disposes.
 */
using System;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.MivoZo.DAL;
using Brarovo.Front.Api.MivoZo.DAL.Entities;
using Brarovo.Front.Api.MivoZo.Extensions;
using Brarovo.Front.Api.MivoZo.Resources;
using Brarovo.Front.Api.MivoZo.Services.EFRServices;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.MivoZo.Services.Buttons
{
    internal class PrintReceiptCopyButton : IHostedService
    {
        private readonly IEfstaAPIService _efstaApiService;
        private readonly IStorage _storage;
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public PrintReceiptCopyButton(IEfstaAPIService efstaApiService, IStorage storage)
        {
            _efstaApiService = efstaApiService;
            _storage = storage;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            _subscriptions.Add(
                PluginContext.Operations.AddButtonToClosedOrderScreen(
                    EfstaResources.CopiesCount,
                    OnClosedOrderButton,
                    null));

            _subscriptions.Add(
                PluginContext.Operations.AddButtonToPastOrderScreen(
                    EfstaResources.CopiesCount,
                    OnPastOrderButton,
                    null));

            _subscriptions.Add(PluginContext.Operations.AddButtonToPluginsMenu(
                EfstaResources.CopiesCount,
                OnPluginMenuClick));

            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _subscriptions.Dispose();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Both order-screen handlers reduce their callback data to an order id and share
        /// ReprintByOrderId.
        /// </summary>
        private void OnClosedOrderButton(
            (IViewManager vm, Data.Orders.IOrder order, Data.Device.ICashRegisterInfo info) callbackArgs)
        {
            var (vm, order, _) = callbackArgs;
            ReprintByOrderId(vm, order.Id);
        }

        private void OnPastOrderButton(
            (IViewManager vm, Data.Orders.PastOrder pastOrder, Data.Payments.OrganizationDetailsInfo orgInfo) callbackArgs)
        {
            var (vm, pastOrder, _) = callbackArgs;
            ReprintByOrderId(vm, pastOrder.OrderId);
        }

        private void OnPluginMenuClick((IViewManager vm, IReceiptPrinter printer) callbackArgs)
        {
            var vm = callbackArgs.vm;
            var dialogResult = vm.ShowInputDialog(
                EfstaResources.CopiesCount,
                InputDialogTypes.Number);

            if (dialogResult == null)
            {
                return;
            }

            // The typed number is converted to its string form and used as the fiscal number;
            // unlike the order-screen path, no copy counter is increased here.
            var fiscalNumber = ((NumberInputDialogResult)dialogResult).Number.ToString();

            try
            {
                _efstaApiService.Reprint(fiscalNumber);
            }
            catch (Exception ex)
            {
                PluginContext.Log.DebugError("PrintReceiptCopyButton.OnPluginMenuClick", ex);
                vm.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Looks up the order's stored transaction, reads the fiscal number from its JSON
        /// transaction info and asks the service to reprint it. A missing transaction, missing info
        /// or empty fiscal number each end with a specific error popup and no reprint.
        /// </summary>
        private void ReprintByOrderId(IViewManager vm, Guid orderId)
        {
            try
            {
                var transaction = _storage.GetPaymentTransaction(orderId);
                if (transaction?.TransactionInfo == null)
                {
                    vm.ShowErrorPopup(EfstaResources.NoFiscalTransactionFoundError, null);
                    return;
                }

                var info = JsonConvert.DeserializeObject<TransactionInfo>(transaction.TransactionInfo);
                var fiscalNumber = info?.FiscalNumber;
                if (string.IsNullOrEmpty(fiscalNumber))
                {
                    vm.ShowErrorPopup(EfstaResources.FiscalNumberNotFoundError, null);
                    return;
                }

                // The copy counter is increased only after Reprint returns, so a failed reprint
                // leaves the counter unchanged. If the counter update itself throws, the reprint
                // has already happened but the error is still shown.
                _efstaApiService.Reprint(fiscalNumber);
                _storage.IncreasePaymentTransactionCopyCounter(orderId);
            }
            catch (Exception ex)
            {
                PluginContext.Log.DebugError("PrintReceiptCopyButton.ReprintByOrderId", ex);
                vm.ShowErrorPopup(ex.Message, null);
            }
        }
    }
}
