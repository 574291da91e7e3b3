/*
 * Exercises the "EFSTA [HU]" cash register end to end: each test feeds text commands to the host
 * example through the shared PluginFixture, then inspects the console output, the last receipt and
 * completion sent to the fiscal service, the service's Audits, Journal and Printed lists, order
 * storage and host custom data. Because xUnit gives every test in the "plugin" collection the same
 * fixture instance, device, session and service state carry over between tests. Tests therefore
 * capture counts and cash sums before acting and compare deltas rather than absolute values.
 */
using System;
using System.Linq;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;
using Brarovo.Front.Api.MivoZo.Extensions;
using Brarovo.Front.Api.MivoZo.Resources;
using HostExample;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Brarovo.Front.Api.MivoZo.Tests
{
    /// <summary>
    /// The "EFSTA [HU]" cash register as the host example drives it through the registered factory.
    /// </summary>
    [Collection("plugin")]
    public class CashRegisterTests
    {
        /// <summary>
        /// One fixture instance shared by every test class in the "plugin" collection, so changes
        /// made here stay visible to later tests.
        /// </summary>
        private readonly PluginFixture _f;

        public CashRegisterTests(PluginFixture fixture)
        {
            _f = fixture;
            // xUnit builds a new class instance for each test, so Ready runs before every test.
            _f.Ready();
        }

        /// <summary>
        /// Reads one string field from each element of a JSON array; an element without the key
        /// yields null, which the PN check on the tip line relies on.
        /// </summary>
        private static string[] Strings(JToken array, string key) => array.Select(t => (string)t[key]).ToArray();

        [Fact]
        public void DeviceGivesDefaultsStartsStopsAndRefusesWorkWhileStopped()
        {
            var defaults = _f.Run("device defaults");
            foreach (var setting in new[] { "BaseUrl", "ServiceChargeName", "HeaderLogoPath", "FooterLogoPath", "PrintReceiptTemplate" })
                Assert.Contains($"\"Name\":\"{setting}\"", defaults);
            // The default tax items carry the IDs A to E in that order.
            Assert.Equal(new[] { "A", "B", "C", "D", "E" }, Strings(PluginFixture.Result(defaults)["FiscalRegisterTaxItems"], "TaxId"));
            Assert.Contains("\"Id\":\"SZÉCHK\"", defaults);

            // Later audits are compared from this index on, so audits left by earlier tests do not
            // matter.
            var audits = _f.Efr.Audits.Count;
            Assert.Contains("Stopped: " + EfstaResources.StatusStopped, _f.Run("device stop", "device info"));
            var refused = _f.Run("order", "product Tea 500", "pay", "xreport", "session close");
            // Splitting on the error text gives one more piece than there are matches, so the
            // subtraction counts refusals: three of the five commands must fail with the
            // not-inited error while the device is stopped.
            Assert.Equal(3, refused.Split(new[] { "!! DeviceException: " + EfstaResources.DeviceNotInitedError }, StringSplitOptions.None).Length - 1);

            // Setup with Autorun=true restarts the device: the audit trail at the end shows a stop
            // followed by a start here, while Autorun=false adds only a stop.
            Assert.Contains("\"Running\"", _f.Run("device setup Autorun=true"));
            Assert.Contains("\"Stopped\"", _f.Run("device setup Autorun=false"));
            Assert.Contains("\"Stopped\"", _f.Run("device start", "device remove"));
            Assert.Contains("Running: " + EfstaResources.StatusRunning, _f.Run("device start", "device info"));
            // The trace is: stop, then setup true (Stopped, Started), setup false (Stopped), start
            // and remove (Started, Stopped), start (Started), seven audits in all.
            Assert.Equal(
                new[] { "Stopped", "Stopped", "Started", "Stopped", "Started", "Stopped", "Started" },
                _f.Efr.Audits.Skip(audits).Select(a => ((string)a["Dsc"]).Split(' ').Last()));
        }

        [Fact]
        public void OpeningAShiftSendsIniToleratesADayOpenAtTheServiceAndResetsPayIns()
        {
            // The shift is closed first so that "session open" starts a new one; the INI receipt
            // carries the current user's number and name.
            var opened = _f.Run("session close", "user 7 Vera", "session open");
            Assert.Equal("INI", (string)_f.LastReceipt["NFS"]);
            Assert.Equal("7", (string)_f.LastReceipt["Opr"]);
            Assert.Equal("Vera", (string)_f.LastReceipt["OprN"]);
            Assert.Equal(_f.Host.Session.Number, (int)PluginFixture.Result(opened)["SessionNumber"]);

            _f.Run("payin 300");
            Assert.Equal("300", _f.Host.TryGetCustomData("SessionPayInAmount"));
            var journal = _f.Efr.Journal.Count;
            // Calling DoOpenSession directly while a shift is already open must send nothing to
            // the service, return the same session number and reset the pay-in total to "0".
            var reopened = _f.Program.Device.DoOpenSession(new OpenSessionTask(), _f.Host.Cashier, null);
            Assert.Equal(journal, _f.Efr.Journal.Count);
            Assert.Equal(_f.Host.Session.Number, reopened.SessionNumber);
            Assert.Equal("0", _f.Host.TryGetCustomData("SessionPayInAmount"));

            var listed = "{\"TraC\":{\"Result\":{\"RC\":\"NO\",\"ErrorCode\":[\"#errA\",\"#errEkasaClosedDayRequired\"]}}}".TryDeserialize<RootTransactionCompletion>();
            // Error codes from a list-valued ErrorCode are joined with ", " into ErrorCodeStr.
            Assert.Equal("#errA, #errEkasaClosedDayRequired", listed.TraC.Result.ErrorCodeStr);
        }

        [Fact]
        public void SaleBecomesOneReceiptWithNumberedLinesPaymentsAndCustomer()
        {
            var cashBefore = _f.Program.Device.GetCashRegisterData().CashSum;
            _f.Run("order", "product Pizza 2500 2", "modifier Cheese 300", "compound Half 1200 Other 1000");
            ((Product)((CompoundItem)_f.Program.Order.RootItems.Last()).PrimaryComponent.Product).Price = 1500;
            var output = _f.Run("service Delivery 500",
                "discount 10%", "surcharge 600", "tip 400 card", "pay cash=7000 card=1500 customer=\"Juan Perez\" nif=B58378431 city=Madrid country=ES");
            var receipt = _f.LastReceipt;
            var lines = receipt["PosA"];

            // Resource texts are mapped to fixed words so the check does not depend on localized
            // strings; each priced line is followed by its own discount line.
            Assert.Equal(new[] { "Pizza", "Discount", "Cheese", "Discount", "Half", "Discount", "Other", "Discount", "Delivery", "Discount", "Felszolgálási díj", "Tips" },
                Strings(lines, "Dsc").Select(d => d == EfstaResources.Discount ? "Discount" : d == EfstaResources.Tips ? "Tips" : d));
            // A position and its discount share a number; the tip line has no PN.
            Assert.Equal(new[] { "1", "1", "2", "2", "3", "3", "4", "4", "5", "5", "6", null }, Strings(lines, "PN"));
            Assert.Equal(new[] { "Pos", "Mod", "Pos", "Mod", "Pos", "Mod", "Pos", "Mod", "Pos", "Mod", "Pos", "Tip" }, Strings(lines, "_"));
            // 10% of the first position, 2 × 2500 = 5000, gives -500.00.
            Assert.Equal("-500.00", (string)lines[1]["Amt"]);
            // The surcharge becomes a service-type line with HU_NTAK 4002 for the full 600.
            Assert.Equal(new[] { "Svc", "4002", "600.00" }, new[] { (string)lines[10]["PTY"], (string)lines[10]["HU_NTAK"], (string)lines[10]["Amt"] });
            Assert.Equal("8200.00", (string)receipt["T"]);
            Assert.Equal(new[] { "cash", "Bankcard", "change" }, Strings(receipt["PayA"], "PayG"));
            // Change is sent as a negative payment: 7000 + 1500 - 300 = 8200, which matches the
            // receipt total T.
            Assert.Equal(new[] { "7000.00", "1500.00", "-300.00" }, Strings(receipt["PayA"], "Amt"));
            // Giving a customer with a NIF turns the document into an INVOICE carrying that tax
            // ID.
            Assert.Equal("INVOICE", (string)receipt["DT"]);
            Assert.Equal("B58378431", (string)receipt["Ctm"]["TaxId"]);

            Assert.Equal("B58378431", _f.Program.Order.ExternalData["NIF"]);
            Assert.NotNull(_f.Storage.GetPaymentTransaction(_f.Program.Order.Id).TransactionInfo);
            Assert.Equal(cashBefore + 7800 - 1500, _f.Program.Device.GetCashRegisterData().CashSum);
            var result = PluginFixture.Result(output);
            var fiscal = _f.LastCompletion["Fis"];
            // The document number is the part after the last dash in the first fiscal tag value;
            // SaleNumber comes from the completion's SQ, and BillNumber stays 0 when there was no
            // advance.
            Assert.Equal(((string)fiscal["Tag"][0]["Value"]).Split('-').Last(), (string)result["DocumentNumber"]);
            Assert.Equal((int)_f.LastCompletion["SQ"], (int)result["SaleNumber"]);
            Assert.Equal(0, (int)result["BillNumber"]);
            Assert.Equal((string)fiscal["Signature"], (string)result["DocumentSign"]);

            // Cash short of what the card leaves: the rest was paid some other way.
            _f.Run("order", "product Tea 2000");
            var cash = _f.Program.Device.GetCashRegisterData().CashSum;
            // The task is built directly so that cash covers only 500 of 2000; the drawer must
            // grow by the cash part alone.
            var partly = new ChequeTask { Id = Guid.NewGuid(), OrderId = _f.Program.Order.Id, OrderNumber = _f.Program.Order.Number, ResultSum = 2000, CashPayment = 500 };
            partly.CashPayments.Add(new ChequePayment { Name = "Cash", Sum = 500 });
            _f.Program.Device.DoCheque(partly, null, new OperationData(), _f.Host);
            Assert.Equal(cash + 500, _f.Program.Device.GetCashRegisterData().CashSum);
        }

        [Fact]
        public void SaleIsRefusedWithoutAGoodShiftPayInTotalCustomerOrSurcharge()
        {
            _f.Run("order", "product Soup 1200");
            // A negative stored pay-in blocks payment; it is reset to "0" right after so the next
            // checks are reached.
            _f.Host.AddOrUpdateCustomData("SessionPayInAmount", "-1");
            Assert.Contains("!! DeviceException: " + EfstaResources.PayInAfterSessionOpeningError, _f.Run("pay"));
            _f.Host.AddOrUpdateCustomData("SessionPayInAmount", "0");

            var session = _f.Host.Session;
            _f.Host.Session = null;
            Assert.Contains("!! DeviceException: " + EfstaResources.CafeSessionIsClosedError, _f.Run("pay"));
            _f.Host.Session = session;
            // A shift open for 25 hours is over the 24-hour limit shown in the message; the open
            // time is restored afterwards.
            session.OpenTime = DateTime.Now.AddHours(-25);
            Assert.Contains("!! DeviceException: " + string.Format(EfstaResources.TooLongCafeSessionErrorFormat, 24), _f.Run("pay"));
            session.OpenTime = DateTime.Now;

            // None of the refusals below may reach the service, which the unchanged journal count
            // confirms.
            var journal = _f.Efr.Journal.Count;
            // A NIF with a valid-looking shape that fails the check gives InvalidNIF, while "123"
            // fails earlier on its format.
            Assert.Contains("!! PaymentActionFailedException: " + EfstaResources.InvalidNIF, _f.Run("pay customer=Bad nif=12345678A"));
            Assert.Contains("!! PaymentActionFailedException: NIF '123' is neither", _f.Run("pay customer=Bad nif=123"));
            // A surcharge whose name is not the ServiceChargeName setting is refused.
            Assert.Contains("!! NotSupportedException: " + EfstaResources.SurchargesNotAllowed, _f.Run("surcharge 100 name=Other", "pay"));
            Assert.Equal(journal, _f.Efr.Journal.Count);

            // The setting's name with a trailing space still takes a surcharge named without it.
            _f.Run("device setup ServiceChargeName=\"Szerviz \" Autorun=true", "order", "product Pizza 2500", "surcharge 250 name=Szerviz", "pay");
            // Putting the setting back does not replace LastReceipt, so the checks still see the
            // Pizza receipt: 2500 + 250 = 2750 with the surcharge as a Svc line.
            _f.Run("device setup ServiceChargeName=ServiceSurcharge Autorun=true");
            Assert.Equal("2750.00", (string)_f.LastReceipt["T"]);
            Assert.Equal("Svc", (string)_f.LastReceipt["PosA"][1]["PTY"]);
        }

        [Fact]
        public void ASaleIsNotRegisteredTwice()
        {
            _f.Run("order", "product Goulash 2100", "pay");
            var first = _f.Program.Order;
            // Journal size right after the first sale; the duplicate checks below measure against
            // it.
            var journal = _f.Efr.Journal.Count;

            // The cash state manager saw the first attempt of this task succeed.
            var retried = PluginFixture.Result(_f.Run("retry"));
            // A retry of a task already marked successful returns no document number, only the
            // current cash sum.
            Assert.Null((string)retried["DocumentNumber"]);
            Assert.Equal((double)_f.Program.Device.GetCashRegisterData().CashSum, (double)retried["CashSum"]);

            // A new task for the same order: the service's newest receipt is that order's.
            var duplicate = new ChequeTask { Id = Guid.NewGuid(), OrderId = first.Id, OrderNumber = first.Number, ResultSum = 2100, CashPayment = 2100 };
            duplicate.CashPayments.Add(new ChequePayment { Name = "Cash", Sum = 2100 });
            // No receipt is sent, and the call returns null.
            Assert.Null(_f.Program.Device.DoCheque(duplicate, null, new OperationData(), _f.Host));

            // After another sale, the order's stored payment answers instead.
            _f.Run("order", "product Lemonade 700", "pay");
            var stored = _f.Program.Device.DoCheque(duplicate, null, new OperationData(), _f.Host);
            // The stored payment returns the first sale's document number, taken from the journal
            // entry at index journal - 1; only the Lemonade sale has been added to the journal.
            Assert.Equal(_f.Efr.Journal[journal - 1]["TraC"]["Fis"]["DN"].ToString(), stored.DocumentNumber);
            Assert.Equal(journal + 1, _f.Efr.Journal.Count);
        }

        [Fact]
        public void AdvancesAreSplitByTaxGroupAndResolvedByTheFinalInvoice()
        {
            // The 1000 advance is split in proportion to each tax group's share of the 4000 order:
            // 3000 of A gives 750, and 1000 of C gives 250.
            _f.Run("order", "product Steak 3000", "product Juice 1000 vat=5", "prepay 1000");
            var order = _f.Program.Order;
            var advance = _f.LastReceipt["PosA"];
            Assert.Equal(new[] { "A", "C" }, Strings(advance, "TaxG"));
            Assert.Equal(new[] { "750.00", "250.00" }, Strings(advance, "Amt"));
            Assert.Equal(new[] { "Adv", "Adv" }, Strings(advance, "PTY"));
            // The second advance of 400 splits as 300 and 100 in the same way.
            _f.Run("prepay 400 card");
            var lastAdvance = (string)_f.LastCompletion["Fis"]["FN"];
            Assert.Equal(2, _f.Storage.GetPrepaymentTransactions(order.Id).Count);

            var result = PluginFixture.Result(_f.Run("pay"));
            var receipt = _f.LastReceipt;
            var resolution = receipt["PosA"].Skip(2).ToList();
            Assert.Equal(new[] { "A", "C" }, resolution.Select(l => (string)l["TaxG"]));
            // The final invoice subtracts both advances per group, 750 + 300 and 250 + 100,
            // numbered after the two product lines, leaving 4000 - 1400 = 2600.
            Assert.Equal(new[] { "-1050.00", "-350.00" }, resolution.Select(l => (string)l["Amt"]));
            Assert.Equal(new[] { "3", "4" }, resolution.Select(l => (string)l["PN"]));
            Assert.Equal("2600.00", (string)receipt["T"]);
            Assert.Equal(lastAdvance, (string)receipt["RFN"]);
            // BillNumber is the part after the last slash in the last advance's fiscal number,
            // which is also sent as RFN.
            Assert.Equal(int.Parse(lastAdvance.Split('/').Last()), (int)result["BillNumber"]);
            // Resolving the advances clears the stored prepayments.
            Assert.Empty(_f.Storage.GetPrepaymentTransactions(order.Id));
        }

        [Fact]
        public void RefundSendsTheInvertedReceiptWithTaxesAndRemovesTheStoredPayment()
        {
            // Pasta falls in group A and Water is at 5% VAT; the refund inverts both lines and
            // points each one at the original fiscal number.
            _f.Run("order", "product Pasta 2540", "product Water 525 vat=5", "pay");
            var order = _f.Program.Order;
            var original = (string)_f.LastCompletion["Fis"]["FN"];
            _f.Run("refund");
            var refund = _f.LastReceipt;
            Assert.Equal("-3065.00", (string)refund["T"]);
            Assert.Equal("V2", (string)refund["Rsn"]);
            Assert.Equal(original, (string)refund["RFN"]);
            Assert.Equal(new[] { "-2540.00", "-525.00" }, Strings(refund["PosA"], "Amt"));
            Assert.Equal(new[] { original, original }, Strings(refund["PosA"], "RFN"));
            // Tax is split from the gross amounts: 2540 = 2000 net + 540 tax, and 525 = 500 net +
            // 25 tax.
            Assert.Equal(new[] { "-540.00", "-25.00" }, Strings(refund["TaxA"], "TAmt"));
            Assert.Equal(new[] { "-2000.00", "-500.00" }, Strings(refund["TaxA"], "Net"));
            Assert.Equal("-3065.00", (string)refund["PayA"][0]["Amt"]);
            Assert.Null(_f.Storage.GetPaymentTransaction(order.Id));
            // The stored payment was removed by the first refund, so a second refund finds
            // nothing.
            Assert.Contains("!! DeviceException: There is no stored transaction", _f.Run("refund"));
        }

        [Fact]
        public void RefundFindsThePaymentOfAPastOrderOrOfTheStornedOrder()
        {
            _f.Run("order", "product Pancake 900", "product Coffee 450", "product Coffee 300", "pay");
            var past = _f.Program.Order;
            _f.Run("order", "product Salad 1300", "pay");
            var storned = _f.Program.Order;
            // Closing and reopening the shift makes both orders belong to an earlier session.
            _f.Run("session close", "session open");

            _f.Run($"refund {past.Number}");
            Assert.Equal(new[] { "Pancake", "Coffee" }, Strings(_f.LastReceipt["PosA"], "Dsc"));
            // The two Coffee lines of 450 and 300 come back as one -750 line.
            Assert.Equal(new[] { "-900.00", "-750.00" }, Strings(_f.LastReceipt["PosA"], "Amt"));
            Assert.Equal("-1650.00", (string)_f.LastReceipt["T"]);
            Assert.Null(_f.Storage.GetPaymentTransaction(past.Id));

            _f.Run("order", "product Salad 1300", "pay");
            storned = _f.Program.Order;
            // The refund names the order and marks it as a storno; its stored payment is removed
            // as well.
            _f.Run($"refund {storned.Number} storno");
            Assert.Equal("-1300.00", (string)_f.LastReceipt["T"]);
            Assert.Null(_f.Storage.GetPaymentTransaction(storned.Id));
        }

        [Fact]
        public void PayInsAndPayOutsMoveTheDrawerCash()
        {
            var cash = _f.Program.Device.GetCashRegisterData().CashSum;
            _f.Host.AddOrUpdateCustomData("SessionPayInAmount", "0");
            _f.Run("payin 1000");
            Assert.Equal(new[] { "02", "1000.00" }, new[] { (string)_f.LastReceipt["Rsn"], (string)_f.LastReceipt["PayA"][0]["Amt"] });
            _f.Run("payout 250");
            // Pay-ins are sent with reason 02 and a positive amount; pay-outs with reason 40 and a
            // negative one.
            Assert.Equal(new[] { "40", "-250.00" }, new[] { (string)_f.LastReceipt["Rsn"], (string)_f.LastReceipt["PayA"][0]["Amt"] });
            Assert.Equal(cash + 750, _f.Program.Device.GetCashRegisterData().CashSum);
            // The drawer moves by 1000 - 250 = 750, but the shift pay-in total records only the
            // pay-in.
            Assert.Equal("1000", _f.Host.TryGetCustomData("SessionPayInAmount"));
        }

        [Fact]
        public void XReportIsNonFiscalAndZReportClosesTheDayWithItsAudit()
        {
            _f.Run("user 3 Zoltan", "xreport");
            // An X report is sent as non-fiscal type X with the current operator.
            Assert.Equal(new[] { "X", "3" }, new[] { (string)_f.LastReceipt["NF"], (string)_f.LastReceipt["Opr"] });

            var session = _f.Host.Session;
            _f.Run("session close");
            Assert.Equal("Z", (string)_f.LastReceipt["NFS"]);
            Assert.NotNull(_f.LastCompletion["Z"]);
            // The Z report's audit describes the closed shift by number and open time in
            // dd-MM-yyyy HH:mm:ss format, with code 170.
            Assert.Equal($"Cash shift closure #{session.Number} opened at {session.OpenTime:dd-MM-yyyy HH:mm:ss}", (string)_f.Efr.Audits.Last()["Dsc"]);
            Assert.Equal(170, (int)_f.Efr.Audits.Last()["Code"]);

            // No session passed in and none open: the day is still closed, the audit left blank.
            Assert.NotNull(_f.Program.Device.DoZReport(null, new ZReportTask(), _f.Host.Cashier, null));
            Assert.Equal("Z", (string)_f.LastReceipt["NFS"]);
            Assert.Equal("Cash shift closure # opened at ", (string)_f.Efr.Audits.Last()["Dsc"]);
        }

        [Fact]
        public void DrawerOpensAtThePrinterAndTheService()
        {
            var output = _f.Run("drawer");
            // Opening the drawer sends a pulse to the receipt printer and also records an opening
            // at the service.
            Assert.Contains("[receipt printer] <pulse />", output);
            Assert.Equal("drawer opened", _f.Efr.Printed.Last());
        }

        [Fact]
        public void BillStatusQueryParametersAndDataReturnWhatTheRegisterBuilds()
        {
            _f.Run("order", "product Beer 990");
            var data = PluginFixture.Result(_f.Run("device data"));
            Assert.Equal(_f.Host.Session.Number, (int)data["SessionNumber"]);
            // The bill command returns the same data as the device data command.
            Assert.Equal(data.ToString(), PluginFixture.Result(_f.Run("bill")).ToString());
            Assert.Equal("{}", PluginFixture.Result(_f.Run("device status")).ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal("{\"SupportedCommands\":[],\"CanPrintQueries\":false}", PluginFixture.Result(_f.Run("device query")).ToString(Newtonsoft.Json.Formatting.None));
            var parameters = PluginFixture.Result(_f.Run("device params"));
            // The device reports custom duplicate checking, no text printing and a 48-character
            // Font0 width.
            Assert.True((bool)parameters["IsCustomDuplicateCheckSupported"]);
            Assert.False((bool)parameters["CanPrintText"]);
            Assert.Equal(48, (int)parameters["Font0Width"]);
        }
    }
}
