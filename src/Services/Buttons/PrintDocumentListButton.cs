/*
 * Adds a plugins-menu entry that asks the cashier for a number and passes it as a document id to
 * the API service's document-list print. The registration lives in a disposable group from
 * StartAsync until StopAsync disposes it.
 */
using System;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.MivoZo.Extensions;
using Brarovo.Front.Api.MivoZo.Resources;
using Brarovo.Front.Api.MivoZo.Services.EFRServices;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.MivoZo.Services.Buttons
{
    internal class PrintDocumentListButton : IHostedService
    {
        private readonly IEfstaAPIService _efstaApiService;
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public PrintDocumentListButton(IEfstaAPIService efstaApiService)
        {
            _efstaApiService = efstaApiService;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            _subscriptions.Add(PluginContext.Operations.AddButtonToPluginsMenu(
                EfstaResources.PrintDocumentList,
                OnButtonClick));

            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _subscriptions.Dispose();

            return Task.CompletedTask;
        }

        private void OnButtonClick((IViewManager vm, IReceiptPrinter printer) callbackArgs)
        {
            var (vm, _) = callbackArgs;
            var dialogResult = vm.ShowInputDialog(
                EfstaResources.PrintDocumentList,
                InputDialogTypes.Number);

            // A null result means the dialog was dismissed, so nothing is printed.
            if (dialogResult == null)
            {
                return;
            }

            // The cast relies on the Number dialog type requested above. The number is passed on
            // without range checks, so zero or negative values reach the service unchanged.
            var documentId = ((NumberInputDialogResult)dialogResult).Number;

            // Only the print call is guarded; a service exception is logged and its message shown
            // as an error popup.
            try
            {
                _efstaApiService.PrintDocumentList(documentId);
            }
            catch (Exception ex)
            {
                PluginContext.Log.DebugError("PrintDocumentListButton.OnButtonClick", ex);
                vm.ShowErrorPopup(ex.Message, null);
            }
        }
    }
}
