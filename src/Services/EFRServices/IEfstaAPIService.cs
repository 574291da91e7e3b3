using System;
using Microsoft.Extensions.Hosting;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;

namespace Brarovo.Front.Api.MivoZo.Services.EFRServices
{
    /// <summary>
    /// Client for the fiscal service, run as a hosted service alongside the plugin.
    /// </summary>
    internal interface IEfstaAPIService : IHostedService
    {
        /// <summary>
        /// Throws when the result reports failure, so callers need no separate status check.
        /// </summary>
        void CheckError(Result result);

        Configuration GetCurrentConfiguration();

        /// <summary>
        /// With false, less detail is written to the log for frequent polling.
        /// </summary>
        EfrState GetEfrState(bool logFullInfo = true);

        PrinterState GetPrinterState();

        /// <summary>
        /// When rn is null, no register number is passed with the report request.
        /// </summary>
        byte[] GetSAFTReport(DateTime dateFrom, DateTime dateTill, string rn = null);

        string LastTransactions();

        ConfigurationCompletion Reconfigure(Configuration cfg);

        /// <summary>
        /// Registers a sale transaction and returns the fiscal completion.
        /// </summary>
        RootTransactionCompletion Register(Transaction tra);

        /// <summary>
        /// Voids an earlier completed transaction.
        /// </summary>
        RootTransactionCompletion RegisterVoid(TransactionCompletion tra);

        string Render();

        RootAuditCompletion SendAudit(Audit audit);

        /// <summary>
        /// Reprint Ekasa receipt.
        /// </summary>
        /// <param name="fn">Receipt number. If null, the last receipt will be printed.</param>
        void Reprint(string fn = null);

        /// <summary>
        /// Print all fiscal documents since last print.
        /// </summary>
        /// <param name="zi">Z report number.</param>
        void PrintDocumentList(int zi);

        /// <summary>
        /// Manage communication port with peripherals.
        /// </summary>
        /// <param name="enable">Port usage server (false) / peripherals (true).</param>
        void SetUsbMode(bool enable);

        void PingNav();

        void OpenDrawer();

        void LineDisplay(string text);
    }
}
