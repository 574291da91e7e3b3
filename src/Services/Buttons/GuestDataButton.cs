/*
 * Registers a button on the closed-order screen while the host runs. On click, the button collects
 * guest data through a window and stores it against the order's payment transaction. StartAsync
 * adds the registration to a disposable group and StopAsync disposes that group, so the button
 * exists only between the two calls. Any exception in the click path is logged and shown to the
 * cashier as an error popup instead of propagating to the caller.
 */
using System;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.MivoZo.DAL;
using Brarovo.Front.Api.MivoZo.Extensions;
using Brarovo.Front.Api.MivoZo.Resources;
using Brarovo.Front.Api.MivoZo.UI;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.MivoZo.Services.Buttons
{
    internal class GuestDataButton : IHostedService
    {
        #region Constants

        private const string ButtonGeometry = null;

        #endregion

        #region Private fields
        
        private readonly IStorage _storage;
        /// <summary>
        /// Holds the button registration; disposing it in StopAsync removes the button from the
        /// screen.
        /// </summary>
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        #endregion

        #region .ctors

        public GuestDataButton(IStorage storage)
        {
            _storage = storage;
        }

        #endregion

        #region IHostedService methods

        public Task StartAsync(CancellationToken cancellationToken)
        {
            _subscriptions.Add(
                PluginContext.Operations.AddButtonToClosedOrderScreen(
                    EfstaResources.GuestData,
                    OnButtonClick,
                    null));

            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _subscriptions.Dispose();

            return Task.CompletedTask;
        }

        #endregion

        #region Private methods

        private void OnButtonClick((IViewManager vm, IOrder order, ICashRegisterInfo info) callbackArgs)
        {
            var (vm, order, _) = callbackArgs;
            try
            {
                // If the window is cancelled or does not return data, the click ends without
                // touching storage or showing anything.
                if (!GuestDataWindow.TryCollectCustomerData(out var customerData))
                {
                    return;
                }

                // Returns false when no stored payment transaction matches the order id, and that
                // case is reported as a missing fiscal transaction.
                var customerDataWasUpdated = _storage.UpdatePaymentTransactionCustomerData(order.Id, customerData);

                if (!customerDataWasUpdated)
                {
                    vm.ShowErrorPopup(EfstaResources.NoFiscalTransactionFoundError, null);
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.DebugError("GuestDataButton.OnButtonClick", ex);
                vm.ShowErrorPopup(ex.Message, null);
            }
        }

        #endregion
    }
}
