/*
 * Adds one plugins-menu entry that opens a chooser of printer maintenance actions: status query,
 * USB mode on or off, and a NAV connection check. The chooser shows the option titles, and the
 * picked index selects the action from the same list, so titles and actions stay matched by
 * position. Each action calls the API service and reports success in an OK popup. On an exception,
 * the action logs it and shows its message as an error popup. The menu registration is held in a
 * disposable group between StartAsync and StopAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;
using Brarovo.Front.Api.MivoZo.Extensions;
using Brarovo.Front.Api.MivoZo.Resources;
using Brarovo.Front.Api.MivoZo.Services.EFRServices;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.MivoZo.Services.Buttons
{
    internal class PrinterActionsButton : IHostedService
    {
        private readonly IEfstaAPIService _efstaApiService;
        /// <summary>
        /// The order of this list decides both the order shown in the chooser and which action an
        /// index maps to, so adding an option means adding one tuple here.
        /// </summary>
        private readonly List<(string title, Action<IViewManager> action)> _options;
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public PrinterActionsButton(IEfstaAPIService efstaApiService)
        {
            _efstaApiService = efstaApiService;
            _options = new List<(string title, Action<IViewManager> action)>
            {
                // Printer status
                (EfstaResources.CheckStatusOption, GetPrinterStatus),

                // USB control
                (EfstaResources.EnableUsbOption, EnableUSB),
                (EfstaResources.DisableUsbOption, DisableUSB),

                // NAV connection
                (EfstaResources.PingNavOption, PingNav)
            };
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            _subscriptions.Add(PluginContext.Operations.AddButtonToPluginsMenu(
                EfstaResources.PrinterActionsMenuTitle,
                OnActionsButton));

            return Task.CompletedTask;
        }

        private void OnActionsButton((IViewManager vm, IReceiptPrinter printer) callbackArgs)
        {
            var vm = callbackArgs.vm;

            var menuTitle = EfstaResources.PrinterActionsMenuTitle;
            // Only the titles are passed to the chooser.
            var titles = new List<string>();
            titles.AddRange(_options.Select(o => o.title));

            var selected = vm.ShowChooserPopup(menuTitle, titles);

            // A result of -1 means the chooser was closed without a choice.
            if (selected == -1) return;

            if (selected >= _options.Count)
                throw new NotImplementedException();

            // For example, picking the third title (index 2) runs DisableUSB with the same view
            // manager.
            _options[selected].action(vm);
        }

        private void GetPrinterStatus(IViewManager vm)
        {
            try
            {
                var status = _efstaApiService.GetPrinterState();
                // A null status still produces a popup, showing the fixed no-data text from
                // FormatPrinterState.
                vm.ShowOkPopup(EfstaResources.PrinterStatusTitle, FormatPrinterState(status));
            }
            catch (Exception ex)
            {
                PluginContext.Log.DebugError("PrinterActionsButton.GetPrinterStatus", ex);
                vm.ShowErrorPopup(ex.Message, null);
            }
        }

        private void EnableUSB(IViewManager vm)
        {
            try
            {
                // EnableUSB and DisableUSB differ only in the flag sent and the message shown.
                _efstaApiService.SetUsbMode(true);
                vm.ShowOkPopup(EfstaResources.UsbModeTitle, EfstaResources.UsbModeEnabledMessage);
            }
            catch (Exception ex)
            {
                PluginContext.Log.DebugError("PrinterActionsButton.EnableUSB", ex);
                vm.ShowErrorPopup(ex.Message, null);
            }
        }

        private void DisableUSB(IViewManager vm)
        {
            try
            {
                _efstaApiService.SetUsbMode(false);
                vm.ShowOkPopup(EfstaResources.UsbModeTitle, EfstaResources.UsbModeDisabledMessage);
            }
            catch (Exception ex)
            {
                PluginContext.Log.DebugError("PrinterActionsButton.DisableUSB", ex);
                vm.ShowErrorPopup(ex.Message, null);
            }
        }

        private void PingNav(IViewManager vm)
        {
            try
            {
                // Success is reported whenever the call returns; any failure arrives as an
                // exception and goes to the catch below.
                _efstaApiService.PingNav();
                vm.ShowOkPopup(EfstaResources.NavPingTitle, EfstaResources.NavConnectionOkMessage);
            }
            catch (Exception ex)
            {
                PluginContext.Log.DebugError("PrinterActionsButton.PingNav", ex);
                vm.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Turns the printer state into one "label: value" line per field, or returns a fixed text
        /// when the service returned null. The simple-state lines are included only when that part
        /// is present. The next Z close, next day closing and middleware lines appear only when
        /// their text is non-empty.
        /// </summary>
        private static string FormatPrinterState(PrinterState state)
        {
            if (state == null)
            {
                return "No data received";
            }

            var sb = new StringBuilder();
            sb.AppendLine($"Module: {state.ModuleName}");
            sb.AppendLine($"Cash register: {state.CashRegisterCode}");
            sb.AppendLine($"Printer work: {state.PrinterWork}");
            sb.AppendLine($"Storage online: {state.StorageOnline}");

            if (state.SimpleState != null)
            {
                sb.AppendLine($"Day open: {state.SimpleState.DayOpen}");
                sb.AppendLine($"Z required: {state.SimpleState.ZRequired}");
                if (!string.IsNullOrEmpty(state.SimpleState.NextZRequired))
                {
                    sb.AppendLine($"Next Z close: {state.SimpleState.NextZRequired}");
                }
                sb.AppendLine($"Drawer open: {state.SimpleState.DrawerOpen}");
                sb.AppendLine($"Paper near end: {state.SimpleState.PaperNearEnd}");
                sb.AppendLine($"Paper end: {state.SimpleState.PaperEnd}");
                sb.AppendLine($"Cover open: {state.SimpleState.CoverOpen}");
                sb.AppendLine($"Memory almost full: {state.SimpleState.MemAlmostFull}");
            }

            if (!string.IsNullOrEmpty(state.NextDayClosingRequired))
            {
                sb.AppendLine($"Next day closing: {state.NextDayClosingRequired}");
            }
            if (!string.IsNullOrEmpty(state.MiddlewareVersion))
            {
                sb.AppendLine($"Middleware: {state.MiddlewareVersion}");
            }

            // TrimEnd removes the newline left by the last AppendLine, so the popup ends without a
            // blank line.
            return sb.ToString().TrimEnd();
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _subscriptions.Dispose();
            return Task.CompletedTask;
        }
    }
}
