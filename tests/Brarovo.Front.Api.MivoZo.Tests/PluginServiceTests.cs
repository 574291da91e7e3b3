/*
 * Tests the fiscal plug-in by driving the host example through its text commands, both against a
 * running fixture host and, for unloading, a separate host process. Every test shares one
 * PluginFixture through the "plugin" collection, so host, storage and EFR service state carry over
 * between tests. Tests that change device setup, restaurant or terminal put the defaults back
 * before returning. The EFR service is checked through what it records: audits, configuration,
 * printed lines and journal.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.Exceptions;
using Brarovo.Front.Api.MivoZo.Resources;
using Brarovo.Front.Api.MivoZo.Services;
using Brarovo.Front.Api.MivoZo.Services.EFRServices;
using HostExample;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Brarovo.Front.Api.MivoZo.Tests
{
    /// <summary>
    /// The hosted services that DIContainer starts, as the host example reaches them.
    /// </summary>
    [Collection("plugin")]
    public class PluginServiceTests
    {
        /// <summary>
        /// Shared fixture exposing the host, storage, the EFR service (Efr), the last completion
        /// and the command runner; one instance serves the whole collection.
        /// </summary>
        private readonly PluginFixture _f;

        public PluginServiceTests(PluginFixture fixture)
        {
            _f = fixture;
            // xUnit builds a new class instance for every test, so Ready runs before each test
            // against the shared fixture.
            _f.Ready();
        }

        /// <summary>
        /// Runs the order, product and pay commands in that order, then returns the host program's
        /// current order, now paid and holding a stored fiscal transaction.
        /// </summary>
        private Order PaidOrder(string product = "Tea 500")
        {
            _f.Run("order", "product " + product, "pay");
            return _f.Program.Order;
        }

        [Fact]
        public void StartRegistersTheFactoryButtonsAndHandlersAndFollowsTheHostCulture()
        {
            // Exactly one factory must be registered, and its code is the one the host looks up.
            Assert.Equal("EFSTA [HU]", Assert.Single(_f.Host.Factories).FactoryCode);
            // Buttons are sorted ordinally as "screen: caption" pairs, so the check does not
            // depend on the order in which the plug-in registered them.
            Assert.Equal(
                new[] { "order: GUEST DATA", "order: PRINT FISCAL RECEIPT", "order: RECEIPT COPY", "past: RECEIPT COPY", "plugins: DOCUMENT LIST", "plugins: PRINTER ACTIONS", "plugins: RECEIPT COPY", "plugins: SAFT REPORT" },
                _f.Host.Buttons.Select(b => $"{b.Screen}: {b.Caption}").OrderBy(b => b, StringComparer.Ordinal));
            Assert.Single(_f.Host.RoundingHandlers);
            Assert.Single(_f.Host.FormatHandlers);

            // An explicit culture command sets culture and UI culture separately, and the UI
            // culture becomes the thread default.
            Assert.Contains("=> culture hu-HU, UI culture de-DE", _f.Run("culture hu-HU de-DE"));
            Assert.Equal("de-DE", CultureInfo.DefaultThreadCurrentUICulture.Name);
            // "host" makes the plug-in take the host's culture again, en-GB for both, which also
            // puts the shared fixture back in its starting state.
            Assert.Contains("=> culture en-GB, UI culture en-GB", _f.Run("culture host"));
            Assert.Equal("en-GB", CultureInfo.DefaultThreadCurrentCulture.Name);
        }

        [Fact]
        public void UnloadingThePluginRemovesWhatItRegistered()
        {
            // A temp script file feeds the commands "buttons" then "unload" to a host run in its
            // own process, so the unload never touches the shared fixture's host.
            var script = Path.GetTempFileName();
            File.WriteAllText(script, "buttons\nunload\n");
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostExample.exe")}\" \"{script}\"") { RedirectStandardOutput = true, UseShellExecute = false };
            using (var host = Process.Start(start))
            {
                // All output is read before WaitForExit so a full output pipe cannot block the
                // child process; the wait is capped at 60 seconds.
                var output = host.StandardOutput.ReadToEnd();
                Assert.True(host.WaitForExit(60000));
                Assert.Contains("=> plugins: PRINTER ACTIONS", output);
                // After unload the host must report zero factories, buttons, rounding and format
                // handlers.
                Assert.Contains("=> plug-in unloaded; registered now: 0 factories, 0 buttons, 0 rounding and 0 format handlers", output);
            }
        }

        /// <summary>
        /// Card rounds to whole units and cash to the nearest five, e.g. 993.40 card gives -0.40
        /// (993), 1234.40 cash gives +0.60 (1235), 991 cash gives -1.00 (990) and 998 cash gives
        /// +2.00 (1000).
        /// </summary>
        [Theory]
        [InlineData("993.40", "card", "-0.40")]
        [InlineData("1234.40", "cash", "0.60")]
        [InlineData("991", "cash", "-1.00")]
        [InlineData("998", "cash", "2.00")]
        public void RoundingGivesWholeUnitsForCardAndNearestFiveForCash(string sum, string payment, string delta)
        {
            // The delta appears in the round command's output after "): ".
            Assert.Contains($"): {delta}", _f.Run("order", $"product Bun {sum}", $"round {payment}"));
        }

        [Fact]
        public void RoundingRefusesANegativeOrderSum()
        {
            // A discount of 200 on a sum of 100 leaves -100; rounding must fail with
            // NotSupportedException and the resource message.
            Assert.Contains("!! NotSupportedException: " + EfstaResources.NegativeOrderSumNotSupported, _f.Run("order", "product Bun 100", "discount 200", "round"));
        }

        [Fact]
        public void BeforeFormatHandlerShowsCashAtStartAndPutsLogosOnReceipts()
        {
            // The closed_session_cash_sum section is replaced by the stored cash state formatted
            // with two decimals in the current culture.
            var cash = _f.Storage.GetLastCashRegisterState().Cache;
            Assert.Contains($"<doc><f0>Cash at start : {cash.ToString("f2", CultureInfo.CurrentCulture)}</f0></doc>", _f.Run("print <doc><section name=\"closed_session_cash_sum\"/></doc>"));

            var header = Path.GetTempFileName();
            var footer = Path.GetTempFileName();
            File.WriteAllBytes(header, new byte[] { 1, 2, 3 });
            File.WriteAllBytes(footer, new byte[] { 4, 5 });
            // Setting logo paths and the Receipt template makes the format handler wrap receipt
            // documents with the encoded bytes of the header file before the content and of the
            // footer file after it.
            _f.Run($"device setup HeaderLogoPath={header} FooterLogoPath={footer} PrintReceiptTemplate=Receipt");
            Assert.Contains("[document] <doc><image>AQID</image><section name=\"receipt\" /><f0>Total</f0><image>BAU=</image></doc>", _f.Run("print <doc><section name=\"receipt\"/><f0>Total</f0></doc>"));
            // A document without a receipt section, such as a pulse or a report, is passed through
            // with no logos.
            Assert.Contains("[document] <pulse />", _f.Run("print <pulse/>"));
            Assert.Contains("[document] <doc><section name=\"report\" /></doc>", _f.Run("print <doc><section name=\"report\"/></doc>"));
            // Clears the logo paths and restores the Print template so later tests print unchanged
            // documents.
            _f.Run("device setup HeaderLogoPath= FooterLogoPath= PrintReceiptTemplate=Print");
        }

        [Fact]
        public void UserRestaurantAndTerminalChangesReachTheService()
        {
            Thread.Sleep(1000);
            // The current time is cut to whole seconds, so the later check still holds if the
            // audit time carries no fractions.
            var now = DateTime.Parse(DateTime.Now.ToString("s"));
            _f.Run("user 5 Eva", "user 6 Ferenc");
            // Logging in the second user first logs out the first, so the last three audits are a
            // login, a logout and a login in that order.
            Assert.Equal(new[] { "5 User Eva Logged In", "5 User Eva Logged Out", "6 User Ferenc Logged In" }, _f.Efr.Audits.Skip(_f.Efr.Audits.Count - 3).Select(a => $"{a["Opr"]} {a["Dsc"]}"));
            Assert.True((DateTime)_f.Efr.Audits.Last()["D"] >= now);

            // A restaurant change updates the company and location parts of the configuration,
            // keeps the configuration RN and writes audit 410.
            _f.Run("restaurant TaxId=HU11112222 City=Debrecen");
            Assert.Equal("HU11112222", (string)_f.Efr.Configuration["Cmp"]["TaxId"]);
            Assert.Equal("Debrecen", (string)_f.Efr.Configuration["Loc"]["City"]);
            Assert.Equal("BB01_POS1", _f.Efr.ConfigurationRn);
            Assert.Equal("410 Store properties changed", $"{_f.Efr.Audits.Last()["Code"]} {_f.Efr.Audits.Last()["Dsc"]}");

            var audits = _f.Efr.Audits.Count;
            // A terminal change rewrites the terminal type and the RN suffix ("Bar 2" becomes
            // "Bar2" and "BB01_Bar2") and adds exactly one audit.
            _f.Run("terminal Bar 2");
            Assert.Equal("Bar2", (string)_f.Efr.Configuration["Trm"]["TT"]);
            Assert.Equal("BB01_Bar2", _f.Efr.ConfigurationRn);
            Assert.Equal(audits + 1, _f.Efr.Audits.Count);
            // Restores the restaurant and terminal defaults for the tests that follow.
            _f.Run("restaurant TaxId=HU12345678 City=Budapest", "terminal POS 1");
        }

        [Fact]
        public void WhileTheServiceIsUnreachableAuditsAndConfigurationsQueueAndAreResentInOrder()
        {
            var paid = PaidOrder();
            _f.Run("user 8 Gabor");
            _f.Efr.Stop();
            // While the service is stopped, only the drawer command fails outright; both receipt
            // buttons answer with error popups, and the user and restaurant changes are queued in
            // storage.
            var offline = _f.Run("user 9 Hanna", "restaurant LegalName=\"Offline Kft.\"", "drawer", $"click \"PRINT FISCAL RECEIPT\" order={paid.Number}", $"click \"RECEIPT COPY\" order={paid.Number}");
            Assert.Equal(1, offline.Split('\n').Count(l => l.StartsWith("!! ")));
            Assert.Contains("!! DeviceException: Error occurred while opening drawer.", offline);
            Assert.Equal(2, offline.Split('\n').Count(l => l.StartsWith("[Error popup]")));
            Assert.True(_f.Storage.ContainsCachedOperations());

            _f.Efr.Start();
            var printed = _f.Efr.Printed.Count;
            // Once the service runs again, the next restaurant change starts the resend; the loop
            // polls once a second for up to 40 seconds until audit 125 arrives.
            _f.Run("restaurant RegistrationNumber=01-09-999999");
            for (var waited = 0; waited < 40 && !_f.Efr.Printed.Skip(printed).Any(p => p.StartsWith("audit 125")); waited++)
                Thread.Sleep(1000);
            // Expected order: reconnect notices, the queued connection-lost audit, the queued user
            // changes, the queued store change with its configuration, the store change just made,
            // then the sync-finished audit.
            Assert.Equal(
                new[]
                {
                    "audit 120: Connection to EFR service restored", "audit 123: Start sending data queue to EFR after reconnection",
                    "audit 70: Connection to EFR service lost", "audit 40: User Gabor Logged Out", "audit 80: User Hanna Logged In",
                    "audit 410: Store properties changed", "configuration BB01_POS1 stored", "audit 410: Store properties changed", "audit 125: All data synced with EFR after reconnection",
                },
                _f.Efr.Printed.Skip(printed));
            Assert.False(_f.Storage.ContainsCachedOperations());
            // The company name set offline reaches the service configuration through the queue.
            Assert.Equal("Offline Kft.", (string)_f.Efr.Configuration["Cmp"]["Nam"]);
        }

        [Fact]
        public void ReceiptCopyButtonReprintsTheStoredReceiptAndCountsCopies()
        {
            var paid = PaidOrder();
            var fiscalNumber = (string)_f.LastCompletion["Fis"]["FN"];
            var copies = _f.Storage.GetPaymentTransaction(paid.Id).CopyCounter;
            // A copy from the order screen reprints the receipt that carries the stored fiscal
            // number.
            _f.Run($"click \"RECEIPT COPY\" order={paid.Number}");
            Assert.EndsWith("FN " + fiscalNumber, _f.Efr.Printed.Last());
            // After the session closes and reopens, the same order is reached from the past
            // screen, and both copies raise the copy counter by two.
            _f.Run("session close", "session open", $"click \"RECEIPT COPY\" past={paid.Number}");
            Assert.EndsWith("FN " + fiscalNumber, _f.Efr.Printed.Last());
            Assert.Equal(copies + 2, _f.Storage.GetPaymentTransaction(paid.Id).CopyCounter);

            // The answer is the number after the last '/' of the fiscal number, which finds the
            // same receipt.
            _f.Run($"click \"RECEIPT COPY\" answer={int.Parse(fiscalNumber.Split('/').Last())}");
            Assert.EndsWith("FN " + fiscalNumber, _f.Efr.Printed.Last());
            var printed = _f.Efr.Printed.Count;
            // Cancelling the prompt must print nothing.
            _f.Run("click \"RECEIPT COPY\" answer=cancel");
            Assert.Equal(printed, _f.Efr.Printed.Count);

            // An order that is not paid has no fiscal transaction, so the copy fails with the
            // not-found popup.
            _f.Run("order", "product Tea 500");
            Assert.Contains("[Error popup] " + EfstaResources.NoFiscalTransactionFoundError, _f.Run($"click \"RECEIPT COPY\" order={_f.Program.Order.Number}"));
            // Replacing the stored transaction info with an empty JSON object leaves the
            // transaction in place but without a fiscal number.
            _f.Host.AddOrUpdateCustomData($"transactionInfo_{paid.Id}", "{}");
            Assert.Contains("[Error popup] " + EfstaResources.FiscalNumberNotFoundError, _f.Run($"click \"RECEIPT COPY\" past={paid.Number}"));
        }

        [Fact]
        public void DocumentListButtonPrintsTheListOfTheGivenZ()
        {
            var paid = PaidOrder();
            // The Z index one above the service's current ZIndex is the one that holds the receipt
            // just paid, which ends the printed list.
            _f.Run($"click \"DOCUMENT LIST\" answer={_f.Efr.ZIndex + 1}");
            Assert.StartsWith($"document list of Z {_f.Efr.ZIndex + 1}: ", _f.Efr.Printed.Last());
            Assert.EndsWith((string)_f.LastCompletion["Fis"]["FN"], _f.Efr.Printed.Last());
            var printed = _f.Efr.Printed.Count;
            // With no answer given, nothing is printed.
            _f.Run("click \"DOCUMENT LIST\"");
            Assert.Equal(printed, _f.Efr.Printed.Count);
        }

        [Fact]
        public void PrinterActionsCallTheServiceAndShowTheirPopups()
        {
            // Answers 0 to 3 pick status, enable USB mode, disable USB mode and NAV ping; each
            // shows its own popup and changes the service state to match.
            var status = _f.Run("click \"PRINTER ACTIONS\" answer=0");
            Assert.Contains($"[OK popup] {EfstaResources.PrinterStatusTitle}: Module: EFR stand-in printer", status);
            Assert.Contains("Day open: True", status);
            Assert.Contains($"[OK popup] {EfstaResources.UsbModeTitle}: {EfstaResources.UsbModeEnabledMessage}", _f.Run("click \"PRINTER ACTIONS\" answer=1"));
            Assert.True(_f.Efr.UsbMode);
            Assert.Contains(EfstaResources.UsbModeDisabledMessage, _f.Run("click \"PRINTER ACTIONS\" answer=2"));
            Assert.False(_f.Efr.UsbMode);
            Assert.Contains($"[OK popup] {EfstaResources.NavPingTitle}: {EfstaResources.NavConnectionOkMessage}", _f.Run("click \"PRINTER ACTIONS\" answer=3"));
            Assert.Equal("NAV ping answered", _f.Efr.Printed.Last());
            // With no answer, no action runs and no popup appears.
            Assert.DoesNotContain("popup", _f.Run("click \"PRINTER ACTIONS\""));
        }

        [Fact]
        public void PrintFiscalChequeButtonPrintsTheStoredReceipt()
        {
            var paid = PaidOrder();
            // The button prints the stored receipt, shows a success popup, and the printed line
            // ends with the completion's fiscal number.
            Assert.Contains($"[OK popup] {EfstaResources.PrintFiscalCheque}: {EfstaResources.ReceiptPrintedSuccessfully}", _f.Run($"click \"PRINT FISCAL RECEIPT\" order={paid.Number}"));
            Assert.EndsWith("FN " + _f.LastCompletion["Fis"]["FN"], _f.Efr.Printed.Last());

            _f.Run("order", "product Tea 500");
            Assert.Contains("[Error popup] " + EfstaResources.NoFiscalTransactionFoundError, _f.Run($"click \"PRINT FISCAL RECEIPT\" order={_f.Program.Order.Number}"));
            // As with the copy button, an empty transaction info yields the
            // fiscal-number-not-found popup.
            _f.Host.AddOrUpdateCustomData($"transactionInfo_{paid.Id}", "{}");
            Assert.Contains("[Error popup] " + EfstaResources.FiscalNumberNotFoundError, _f.Run($"click \"PRINT FISCAL RECEIPT\" order={paid.Number}"));
        }

        [Fact]
        public void GuestDataIsSavedOntoTheStoredTransaction()
        {
            var paid = PaidOrder();
            // Customer data is written into the stored transaction's JSON under Ctm, with the VAT
            // value stored as TaxId.
            Assert.True(_f.Storage.UpdatePaymentTransactionCustomerData(paid.Id, new CustomerData { Name = "Guest Kft.", VAT = "HU99887766" }));
            Assert.Contains("\"Ctm\":{\"Nam\":\"Guest Kft.\"", _f.Storage.GetPaymentTransaction(paid.Id).TransactionInfo);
            Assert.Contains("\"TaxId\":\"HU99887766\"", _f.Storage.GetPaymentTransaction(paid.Id).TransactionInfo);
            // An id with no stored transaction makes the update return false.
            Assert.False(_f.Storage.UpdatePaymentTransactionCustomerData(Guid.NewGuid(), new CustomerData { Name = "Nobody" }));
        }

        [Fact]
        public void SaftReportReadsTheServiceStateAndExportsTheJournal()
        {
            PaidOrder();
            // Resolves the API service from the container's service host to call the service
            // directly, bypassing the host commands.
            var api = DIContainer.Instance.ServiceHost.Services.GetRequiredService<IEfstaAPIService>();
            var state = api.GetEfrState(logFullInfo: false);
            Assert.Equal(_f.Efr.ConfigurationRn, state.RN);
            // The SAF-T export for yesterday through today is a zip with one entry per entry in
            // the service journal.
            using (var zip = new ZipArchive(new MemoryStream(api.GetSAFTReport(DateTime.Today.AddDays(-1), DateTime.Today, state.RN))))
                Assert.Equal(_f.Efr.Journal.Count, zip.Entries.Count);
        }

        /// <summary>
        /// Expected results of the control character check for personal, foreign and company forms.
        /// </summary>
        [Theory]
        [InlineData("12345678Z", true)]
        [InlineData("12345678a", false)]
        [InlineData("X1234567L", true)]
        [InlineData("B5837843A", false)]
        [InlineData("P2812345C", true)]
        [InlineData("G5837843A", true)]
        public void NifControlCharacterIsChecked(string nif, bool valid)
        {
            Assert.Equal(valid, OrderManager.CheckTaxPayerNum(nif));
        }

        [Fact]
        public void NifOfNoKnownFormIsRefused()
        {
            // An eight-character value fits no known form and throws CheckTaxException instead of
            // returning false.
            Assert.Throws<CheckTaxException>(() => OrderManager.CheckTaxPayerNum("1234567Z"));
        }
    }
}
