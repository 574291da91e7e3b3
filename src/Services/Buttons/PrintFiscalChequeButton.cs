/*
 * While the service runs, a button on the closed-order screen reprints the order's fiscal receipt.
 * Pressing it reads the order's stored payment transaction, takes the fiscal number from its JSON
 * and passes that number to the fiscal API service. StartAsync adds the button, and StopAsync
 * removes it by disposing the shared subscription set. Missing data shows an error popup. Any
 * exception from storage, JSON parsing or the reprint call is logged and its message is shown.
 */
using System;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.MivoZo.DAL;
using Brarovo.Front.Api.MivoZo.DAL.Entities;
using Brarovo.Front.Api.MivoZo.Extensions;
using Brarovo.Front.Api.MivoZo.Resources;
using Brarovo.Front.Api.MivoZo.Services.EFRServices;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.MivoZo.Services.Buttons
{
    /// <summary>
    /// Closed-order button that has the fiscal service print the order's stored fiscal receipt.
    /// </summary>
    internal class PrintFiscalChequeButton : IHostedService
    {
        private readonly IEfstaAPIService _efstaApiService;
        private readonly IStorage _storage;
        /// <summary>
        /// Collects the button registration so that StopAsync can remove it with a single Dispose
        /// call.
        /// </summary>
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public PrintFiscalChequeButton(IEfstaAPIService efstaApiService, IStorage storage)
        {
            _efstaApiService = efstaApiService;
            _storage = storage;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            _subscriptions.Add(
                PluginContext.Operations.AddButtonToClosedOrderScreen(
                    EfstaResources.PrintFiscalChequeUpper,
                    OnButtonClick,
                    null));

            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _subscriptions.Dispose();
            return Task.CompletedTask;
        }

        private void OnButtonClick((IViewManager vm, IOrder order, ICashRegisterInfo info) callbackArgs)
        {
            var (vm, order, _) = callbackArgs;
            try
            {
                var transaction = _storage.GetPaymentTransaction(order.Id);
                // A missing row and a row with no transaction info both count as having no fiscal
                // transaction.
                if (transaction?.TransactionInfo == null)
                {
                    vm.ShowErrorPopup(EfstaResources.NoFiscalTransactionFoundError, null);
                    return;
                }

                // JSON text of null deserializes to null, which leaves the number null. The check
                // below rejects that and an empty number in the same way.
                var fiscalNumber = JsonConvert.DeserializeObject<TransactionInfo>(transaction.TransactionInfo)?.FiscalNumber;
                if (string.IsNullOrEmpty(fiscalNumber))
                {
                    vm.ShowErrorPopup(EfstaResources.FiscalNumberNotFoundError, null);
                    return;
                }

                // The success popup shows only if Reprint returns without throwing. A thrown error
                // skips it and goes to the catch below.
                _efstaApiService.Reprint(fiscalNumber);
                vm.ShowOkPopup(EfstaResources.PrintFiscalCheque, EfstaResources.ReceiptPrintedSuccessfully);
            }
            catch (Exception ex)
            {
                PluginContext.Log.DebugError("PrintFiscalChequeButton.OnButtonClick", ex);
                vm.ShowErrorPopup(ex.Message, null);
            }
        }
    }
}
