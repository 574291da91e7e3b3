using System;
using System.IO;
using System.Net;
using System.Reactive.Disposables;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Extensions.Hosting;
using Microsoft.Win32;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;
using Brarovo.Front.Api.MivoZo.Extensions;
using Brarovo.Front.Api.MivoZo.Resources;
using Brarovo.Front.Api.MivoZo.Services.Cfg;
using Brarovo.Front.Api.MivoZo.Services.EFRServices;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.MivoZo.Services;

internal class SAFTReportService : IHostedService
{
    private const string FileDateFormat = "yyyyMMdd";
    private IEfstaAPIService _apiService;
    private CompositeDisposable _subscriptions = new CompositeDisposable();
    public SAFTReportService(IEfstaAPIService apiService)
    {
        _apiService = apiService;
    }

    #region IHostedService
    public Task StartAsync(CancellationToken cancellationToken)
    {
        _subscriptions.Add(
            PluginContext.Operations.AddButtonToPluginsMenu(
            "SAFT REPORT",
            GetSAFTReport));
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        _subscriptions?.Dispose();
        return Task.CompletedTask;
    }
    #endregion
    /// <summary>
    /// Gets SAFT report from EFSTA server
    /// </summary>
    internal void GetSAFTReport((IViewManager vm, IReceiptPrinter printer) callbackArgs)
    {
        // All dialogs and windows here have to be created on the UI thread.
        Application.Current.Dispatcher.Invoke(() =>
        {
            DateTime? dateFrom = callbackArgs.vm.ShowCalendarPopup(GetDateFromForReport(), "From date");
            if (dateFrom is null) return;
            // The till date is limited to on or after the from date, and its default depends on
            // how far back the from date is.
            DateTime? dateTill = callbackArgs.vm.ShowCalendarPopup(GetDateTillForReport(dateFrom.Value), "Till date", dateFrom.Value);
            if (dateTill is null) return;
            try
            {
                // The state's RN is passed into the report request.
                EfrState state = _apiService.GetEfrState(logFullInfo: false);
                byte[] reportData = _apiService.GetSAFTReport(dateFrom.Value, dateTill.Value, state.RN);
                string taxId = RestaurantInfoManager.CurrentRestaurant.TaxId;

                // A tax id such as two capital letters followed by digits is rewritten with a
                // hyphen, for example "HU12345678" becomes "HU-12345678". Any other form is used
                // as it is.
                Regex checkCountryInTaxId = new Regex(@"^([A-Z]{2})(\d+)$");
                Match match = checkCountryInTaxId.Match(taxId);
                //We supposed the correct TaxId. But in some configurations it's wrong. 
                //If the TaxId contains the traditional country code:
                //  we suppose it is as correct or more possible correct in reality
                //ELSE
                //  we get the incorrect TaxId combines from some letters and numbers (traditional country prefix, but without country code) - 
                //  and probably we want to add TaxId supposed separator (-) after the traditional country prefix.
                if (match.Success)
                {
                    taxId = match.Groups[1].Value + "-" + match.Groups[2].Value;
                }

                string reportName = callbackArgs.vm.ShowKeyboard(
                                EfstaResources.EnterSAFTReportName, 
                                "SAFT-" +
                                taxId + "-" +
                                RestaurantInfoManager.CurrentRestaurant.DepartmentCode + "-" +
                                dateFrom.Value.ToString(FileDateFormat) + "-" +
                                dateTill.Value.ToString(FileDateFormat));
                // A null name means the user cancelled, and the report that was already fetched is
                // then discarded.
                if (reportName is null) return;
                /// SaveFileDialog class requires valid windows message queue handle. We don't have it when the plugin is enabled.
                /// The WindowsFormsHost also requires the handle.
                /// The native dialog will result in aggressive app focus swtiching.
                /// So we create a hidden window before showing the SaveFileDialog.
                Window window = OpenFileDialogWindow();
                try
                {
                    var saveFileDialog = new SaveFileDialog
                    {
                        Filter = "ZIP-file (*.zip)|*.zip",
                        FileName = reportName
                    };
                    if (saveFileDialog.ShowDialog() == true)
                    {
                        using (Stream stream = saveFileDialog.OpenFile())
                        {
                            if (stream != null)
                            {
                                stream.Write(reportData, 0, reportData.Length);
                                stream.Close();
                            }
                        }
                    }
                }
                finally
                {
                    // The hidden window is closed also when the dialog or the file write throws.
                    window.Close();
                }
            }
            catch (WebException ex)
            {
                // Network errors are shown to the user, while all other errors are only written to
                // the log.
                callbackArgs.vm.ShowErrorPopup(ex.Message);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.ToString());
            }
        });
    }
    /// <summary>
    /// Creates and shows hidden wpf window to get native message queue handle for native calls to avoid OOM
    /// </summary>
    private static Window OpenFileDialogWindow()
    {
        /// Since we don't have normal window class message queue (like other plugins): 
        /// we use Application (no need in creation of the Application). We can create only one Window per thread at runtime.
        /// We create the window and set up window properties to avoid WPF restrictions for hidden windows
        Window window = new Window
        {
            Width = 0.0,
            Height = 0.0,
            WindowStyle = WindowStyle.None,
            ResizeMode = ResizeMode.NoResize,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
        };
        // Activating the window, making it topmost and focusing it gives the following dialog a
        // foreground owner.
        window.Activate();
        window.Topmost = true;
        window.Focus();
        window.Show();
        return window;
    }
    /// <summary>
    /// Returns local date of the 1st day of previous month
    /// </summary>
    private static DateTime GetDateFromForReport()
    {
        // For example, run on 15 March, this returns 1 February at 00:00.
        DateTime previousMonth = DateTime.Now.AddMonths(-1);
        return new DateTime(previousMonth.Year, previousMonth.Month, 1);
    }
    /// <summary>
    /// Returns 23:59:59 of last date of the month
    /// </summary>
    /// <param name="dateFrom">Report start date</param>
    private static DateTime GetDateTillForReport(DateTime dateFrom)
    {
        ///We can provide only a month-long report given the limit of data transfer at server side (more then 190 MBs of data => server cut it till 190 MBs) 
        ///  or an hour-long report (for today only)
        if (DateTime.Now.Subtract(dateFrom).TotalDays > 1)
        {
            return dateFrom.Date.AddMonths(1).AddSeconds(-1);
        }
        else
        {
            return dateFrom.AddDays(1).AddSeconds(-1);
        }
    }
}
