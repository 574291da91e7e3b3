// Host example: a console program that does the POS host's part for the plug-in. It sets
// PluginContext to the in-memory host, creates MivoZoPlugin, then performs typed commands (one per
// line, from standard input or a script file) as a cashier or the POS would, and prints what each
// returns. The commands are listed in the README.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Brarovo.Front.Api;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Print;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.MivoZo;
using Brarovo.Front.Api.UI;

namespace HostExample
{
    /// <summary>
    /// A console driver that installs PosHost as the plug-in's operation, notification and
    /// integration services, sets the host synchronization context and then creates the plug-in.
    /// Each input line is split into a command, positional words and name=value arguments, where
    /// every answer= argument feeds a scripted dialog reply. Most commands change the current
    /// order, the session or the device through the cash register created by "device create", and
    /// each result is printed as JSON. Posted callbacks run after every command, including one that
    /// failed, and "wait" keeps running them until its seconds are up.
    /// </summary>
    public sealed class HostProgram : IDisposable
    {
        private const string FactoryCode = "EFSTA [HU]";
        private static readonly Regex Token = new Regex("(?:[^\\s\"]+|\"[^\"]*\")+");
        private static readonly Regex NamedArgument = new Regex("^[A-Za-z]+=");
        private readonly Dictionary<decimal, string> _taxGroups = new Dictionary<decimal, string> { [27m] = "A", [18m] = "B", [5m] = "C", [0m] = "E" };
        private (ChequeTask Task, OperationData Context) _lastCheque;

        public HostProgram(TextWriter output, string dataDirectory, TextWriter log)
        {
            Host = new PosHost(output, dataDirectory);
            PluginContext.Operations = Host;
            PluginContext.Notifications = Host;
            PluginContext.Integration = Host;
            PluginContext.Log = new FileLog(log);
            SynchronizationContext.SetSynchronizationContext(Context);
            Plugin = new MivoZoPlugin();
        }

        public PosHost Host { get; }
        public HostSynchronizationContext Context { get; } = new HostSynchronizationContext();
        public MivoZoPlugin Plugin { get; private set; }
        public ICashRegister Device { get; private set; }
        public CashRegisterSettings Settings { get; private set; }
        public Order Order { get; private set; }
        private TextWriter Output => Host.Output;

        public static void Main(string[] args)
        {
            // The plug-in's own hosting logs only warnings, as it does inside the POS.
            Environment.SetEnvironmentVariable("Logging__LogLevel__Default", "Warning");
            var dataDirectory = Path.Combine(Path.GetTempPath(), "mivozo-host-" + System.Diagnostics.Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(dataDirectory);
            var logPath = Path.Combine(dataDirectory, "plugin.log");
            using (var log = new StreamWriter(logPath) { AutoFlush = true })
            using (var program = new HostProgram(Console.Out, dataDirectory, log))
            {
                Console.WriteLine($"MivoZoPlugin loaded (plug-in log: {logPath}).");
                var lines = args.Length > 0 ? File.ReadLines(args[0]) : ReadConsole();
                foreach (var line in lines)
                {
                    if (args.Length > 0 && line.Trim().Length > 0)
                        Console.WriteLine("> " + line);
                    if (!program.Execute(line))
                        break;
                }
            }
        }

        private static IEnumerable<string> ReadConsole()
        {
            while (true)
            {
                Console.Write("> ");
                var line = Console.ReadLine();
                if (line == null)
                    yield break;
                yield return line;
            }
        }

        public void Dispose() => Plugin?.Dispose();

        /// <summary>
        /// Performs one command; false ends the program.
        /// </summary>
        public bool Execute(string line)
        {
            var tokens = Token.Matches(line.Trim()).Cast<Match>().Select(m => m.Value.Replace("\"", "")).ToList();
            if (tokens.Count == 0 || tokens[0].StartsWith("#"))
                return true;
            if (tokens[0] == "quit" || tokens[0] == "exit")
                return false;
            var arguments = tokens.Skip(1).ToLookup(t => NamedArgument.IsMatch(t));
            var positional = arguments[false].ToList();
            var named = arguments[true].Select(t => t.Split(new[] { '=' }, 2)).ToList();
            string Arg(string name) => named.LastOrDefault(n => n[0] == name)?[1];
            try
            {
                Perform(tokens[0], positional, named, Arg, line);
            }
            catch (Exception e)
            {
                var error = e is System.Reflection.TargetInvocationException ? e.InnerException : e;
                Output.WriteLine($"!! {error.GetType().Name}: {error.Message}");
            }
            Context.RunPosted(Output);
            return true;
        }

        private void Perform(string command, List<string> positional, List<string[]> named, Func<string, string> arg, string line)
        {
            var vm = new ScriptedViewManager(Output, named.Where(n => n[0] == "answer").Select(n => n[1]));
            decimal Number(int index, decimal fallback = 0) => positional.Count > index ? decimal.Parse(positional[index].TrimEnd('%'), CultureInfo.InvariantCulture) : fallback;
            switch (command)
            {
                case "device": DeviceCommand(positional.FirstOrDefault(), named, vm); break;
                case "user":
                    Host.Cashier = positional[0] == "off" ? null : new User { Code = positional[0], Name = string.Join(" ", positional.Skip(1)) };
                    Host.UserChanges.OnNext(Host.Cashier);
                    break;
                case "restaurant":
                    foreach (var pair in named)
                    {
                        var details = typeof(AddressDetails).GetProperty(pair[0]);
                        if (details != null)
                            details.SetValue(Host.Restaurant.LegalAddressDetailed, pair[1]);
                        else
                            (typeof(Restaurant).GetProperty(pair[0]) ?? throw new ArgumentException($"Unknown restaurant field {pair[0]}.")).SetValue(Host.Restaurant, pair[1]);
                    }
                    Host.RestaurantChanges.OnNext(Host.Restaurant);
                    break;
                case "terminal":
                    Host.Terminal.Name = string.Join(" ", positional);
                    Host.TerminalChanges.OnNext(new EntityChangedEventArgs<ITerminal>(Host.Terminal));
                    break;
                case "culture":
                    Host.CultureChanges.OnNext(positional[0] == "host" ? (null, null) : (new CultureInfo(positional[0]), new CultureInfo(positional.Count > 1 ? positional[1] : positional[0])));
                    Output.WriteLine($"=> culture {CultureInfo.CurrentCulture.Name}, UI culture {CultureInfo.CurrentUICulture.Name}");
                    break;
                case "session": SessionCommand(positional[0], arg, vm); break;
                case "order":
                    var number = positional.Count > 0 ? int.Parse(positional[0]) : Host.Orders.Select(o => o.Number).DefaultIfEmpty(0).Max() + 1;
                    Order = Host.Orders.LastOrDefault(o => o.Number == number) ?? NewOrder(number);
                    ShowOrder();
                    break;
                case "product":
                    Order.RootItems.Add(new ProductItem { Product = NewProduct(positional[0], Number(1), arg), Price = Number(1), Amount = Number(2, 1) });
                    ShowOrder();
                    break;
                case "modifier":
                    var modifier = new ModifierItem { Product = NewProduct(positional[0], Number(1), arg), Price = Number(1), Amount = Number(2, 1) };
                    var owner = Order.RootItems.Last();
                    (owner is CompoundItem compoundOwner ? compoundOwner.Modifiers : ((ProductItem)owner).Modifiers).Add(modifier);
                    ShowOrder();
                    break;
                case "compound":
                    var compound = new CompoundItem { Amount = decimal.Parse(arg("amount") ?? "1", CultureInfo.InvariantCulture) };
                    compound.PrimaryComponent = new CompoundComponent { Owner = compound, Product = NewProduct(positional[0], Number(1), arg), Price = Number(1) };
                    if (positional.Count > 3)
                        compound.SecondaryComponent = new CompoundComponent { Owner = compound, Product = NewProduct(positional[2], Number(3), arg), Price = Number(3) };
                    Order.RootItems.Add(compound);
                    ShowOrder();
                    break;
                case "service":
                    Order.RootItems.Add(new ServiceItem { Product = NewProduct(positional[0], Number(1), arg), Price = Number(1) });
                    ShowOrder();
                    break;
                case "discount":
                case "surcharge":
                    var isDiscount = command == "discount";
                    var name = arg("name") ?? (isDiscount ? "Discount" : ((DeviceStringSetting)Settings?.Settings.FirstOrDefault(s => s.Name == "ServiceChargeName"))?.Value ?? "ServiceSurcharge");
                    Order.Discounts.Add(new DiscountItem
                    {
                        Discount = new Discount { DiscountType = new DiscountType { Name = name } },
                        Percent = positional[0].EndsWith("%") ? Number(0) : (decimal?)null,
                        DiscountSum = isDiscount ? Number(0) : -Number(0),
                    });
                    ShowOrder();
                    break;
                case "tip":
                    Order.Tips.Add(new PaymentItem { Sum = Number(0), Type = new PaymentType { Kind = positional.Contains("card") ? PaymentTypeKind.Card : PaymentTypeKind.Cash } });
                    ShowOrder();
                    break;
                case "pay":
                    var due = Order.ResultSum - Order.Prepaid + Order.Tips.Sum(t => t.Sum);
                    var card = arg("card") == null ? 0 : decimal.Parse(arg("card"), CultureInfo.InvariantCulture);
                    var cash = arg("cash") == null ? (card == 0 ? due : 0) : decimal.Parse(arg("cash"), CultureInfo.InvariantCulture);
                    var customer = arg("customer") == null ? null : new OrganizationDetailsInfo { Name = arg("customer"), Code = arg("nif"), Address = arg("address"), FullAddressIndex = arg("zip"), FullAddressCity = arg("city"), FullAddressCountry = arg("country") };
                    Cheque(NewChequeTask(Order, Order.ResultSum - Order.Prepaid, cash, card, customer), vm);
                    Order.Closed = true;
                    Order.PaymentItems.Clear();
                    Order.PaymentItems.AddRange(new[] { (PaymentTypeKind.Cash, cash), (PaymentTypeKind.Card, card) }.Where(p => p.Item2 > 0).Select(p => new PaymentItem { Type = new PaymentType { Kind = p.Item1 }, Sum = p.Item2 }));
                    break;
                case "prepay":
                    var prepayByCard = positional.Contains("card");
                    var prepayment = NewChequeTask(Order, Number(0), prepayByCard ? 0 : Number(0), prepayByCard ? Number(0) : 0, null);
                    prepayment.PrepaymentIds.Add(Guid.NewGuid());
                    Cheque(prepayment, vm);
                    Order.Prepaid += Number(0);
                    break;
                case "retry": Show(Device.DoCheque(_lastCheque.Task, vm, _lastCheque.Context, Host)); break;
                case "refund": Refund(positional, vm); break;
                case "round":
                    Order.PaymentItems.Clear();
                    Order.PaymentItems.Add(new PaymentItem { Sum = Order.ResultSum, Type = new PaymentType { Kind = positional.Contains("card") ? PaymentTypeKind.Card : PaymentTypeKind.Cash } });
                    foreach (var handler in Host.RoundingHandlers)
                        Output.WriteLine($"=> rounding of order #{Order.Number} ({Order.ResultSum:0.00}): {handler(Order):0.00}");
                    break;
                case "payin": Show(Device.DoPayIn(new PayInTask { Sum = Number(0) }, Host.Cashier, vm)); break;
                case "payout": Show(Device.DoPayOut(new PayOutTask { Sum = Number(0) }, Host.Cashier, vm)); break;
                case "xreport": Show(Device.DoXReport(new XReportTask(), Host.Cashier, vm)); break;
                case "drawer": Device.OpenDrawer(Host.Cashier, vm); Output.WriteLine("=> drawer opened"); break;
                case "bill": Show(Device.DoBillCheque(new BillTask(), vm)); break;
                case "print":
                    var document = Host.Format(Order?.Id ?? Guid.Empty, new Document { Markup = XElement.Parse(line.Trim().Substring("print".Length)) });
                    Output.WriteLine($"[document] {document.Markup.ToString(SaveOptions.DisableFormatting)}");
                    break;
                case "buttons":
                    foreach (var button in Host.Buttons)
                        Output.WriteLine($"=> {button.Screen}: {button.Caption}");
                    break;
                case "click": Click(positional[0], arg, vm); break;
                case "wait":
                    var until = DateTime.Now.AddSeconds((double)Number(0));
                    while (DateTime.Now < until)
                    {
                        Thread.Sleep(100);
                        Context.RunPosted(Output);
                    }
                    break;
                case "unload":
                    Plugin.Dispose();
                    Plugin = null;
                    Output.WriteLine($"=> plug-in unloaded; registered now: {Host.Factories.Count} factories, {Host.Buttons.Count} buttons, {Host.RoundingHandlers.Count} rounding and {Host.FormatHandlers.Count} format handlers");
                    break;
                default: throw new ArgumentException($"Unknown command {command}.");
            }
        }

        private void DeviceCommand(string action, List<string[]> named, IViewManager vm)
        {
            var factory = Host.Factories.Single(f => f.FactoryCode == FactoryCode);
            switch (action)
            {
                case "defaults": Show(factory.DefaultDeviceSettings); break;
                case "create":
                    var defaults = (CashRegisterSettings)factory.DefaultDeviceSettings;
                    var id = Guid.NewGuid();
                    Settings = new CashRegisterSettings
                    {
                        DeviceId = id,
                        FactoryCode = defaults.FactoryCode,
                        Description = defaults.Description,
                        FriendlyName = "Fiscal register",
                        Autorun = true,
                        Settings = defaults.Settings.Select(s => (DeviceSetting)new DeviceStringSetting { Name = s.Name, Label = s.Label, Value = ((DeviceStringSetting)s).Value }).ToList(),
                        FiscalRegisterTaxItems = defaults.FiscalRegisterTaxItems.ToList(),
                        FiscalRegisterPaymentTypes = defaults.FiscalRegisterPaymentTypes.ToList(),
                    };
                    ApplySettings(named);
                    Host.CashRegister.Id = id;
                    Host.CashRegister.TaxCategoryToFiscalRegisterTaxItems = _taxGroups.Select(g => new TaxCategoryToFiscalRegisterTaxItem { TaxCategoryId = Host.TaxCategories[g.Key].Id, TaxId = g.Value }).ToList();
                    Device = factory.Create(id, Settings);
                    Output.WriteLine($"=> created {Device.DeviceName} {id}");
                    break;
                case "setup":
                    ApplySettings(named);
                    Device.Setup(Settings);
                    Show(Device.GetDeviceInfo().State);
                    break;
                case "start": Device.Start(); Show(Device.GetDeviceInfo().State); break;
                case "stop": Device.Stop(); Show(Device.GetDeviceInfo().State); break;
                case "remove": Device.RemoveDevice(); Show(Device.GetDeviceInfo().State); break;
                case "info":
                    var info = Device.GetDeviceInfo();
                    Output.WriteLine($"=> {info.State}: {info.Comment}; settings: " + string.Join(", ", info.Settings.Settings.Select(s => $"{s.Name}={((DeviceStringSetting)s).Value}")));
                    break;
                case "status": Show(Device.GetCashRegisterStatus(new GetCashRegisterStatusTask())); break;
                case "params": Show(Device.GetCashRegisterDriverParameters()); break;
                case "query": Show(Device.GetQueryInfo()); break;
                case "data": Show(Device.GetCashRegisterData()); break;
                default: throw new ArgumentException($"Unknown device action {action}.");
            }
        }

        private void ApplySettings(List<string[]> named)
        {
            foreach (var pair in named)
            {
                if (pair[0] == "Autorun")
                    Settings.Autorun = bool.Parse(pair[1]);
                else
                    ((DeviceStringSetting)Settings.Settings.FirstOrDefault(s => s.Name == pair[0]) ?? throw new ArgumentException($"Unknown setting {pair[0]}.")).Value = pair[1];
            }
        }

        private void SessionCommand(string action, Func<string, string> arg, IViewManager vm)
        {
            if (action == "open")
            {
                if (Host.Session != null)
                    throw new InvalidOperationException("The cafe session is already open.");
                var hoursAgo = double.Parse(arg("hours") ?? "0", CultureInfo.InvariantCulture);
                Host.Session = new CafeSession { Number = ++Host.LastSessionNumber, OpenTime = DateTime.Now.AddHours(-hoursAgo), CashRegisterId = Host.CashRegister.Id };
                try
                {
                    Show(Device.DoOpenSession(new OpenSessionTask(), Host.Cashier, vm));
                }
                catch
                {
                    Host.Session = null;
                    Host.LastSessionNumber--;
                    throw;
                }
            }
            else
            {
                Show(Device.DoZReport(Host.Session, new ZReportTask(), Host.Cashier, vm));
                Host.Session = null;
            }
        }

        private Order NewOrder(int number)
        {
            var order = new Order { Number = number, SessionNumber = Host.Session?.Number ?? 0, Table = Host.Table };
            Host.Orders.Add(order);
            return order;
        }

        private Product NewProduct(string name, decimal price, Func<string, string> arg)
        {
            var vat = decimal.Parse(arg("vat") ?? "27", CultureInfo.InvariantCulture);
            if (!Host.TaxCategories.ContainsKey(vat))
                Host.TaxCategories[vat] = new TaxCategory { Id = Guid.NewGuid(), VatPercent = vat };
            return new Product
            {
                Name = name,
                Price = price,
                TaxCategory = Host.TaxCategories[vat],
                OuterEconomicActivityNomenclatureCode = arg("ntak") == null ? null : new OuterEconomicActivityNomenclatureCode { OuterEanCode = arg("ntak") },
            };
        }

        /// <summary>
        /// CashPayments hold the cash tendered; CashPayment is the cash kept, without the change.
        /// </summary>
        private ChequeTask NewChequeTask(Order order, decimal resultSum, decimal cash, decimal card, OrganizationDetailsInfo customer)
        {
            var task = new ChequeTask
            {
                Id = Guid.NewGuid(),
                OrderId = order.Id,
                OrderNumber = order.Number,
                ResultSum = resultSum,
                CashPayment = cash - Math.Max(0, cash + card - resultSum - order.Tips.Sum(t => t.Sum)),
                CustomerDetailsInfo = customer,
                Sales = order.Entries.Select(e => new ChequeSale { Name = e.Product.Name, Amount = e.Amount, Sum = e.ResultSum }).ToList(),
            };
            if (cash > 0)
                task.CashPayments.Add(new ChequePayment { Name = "Cash", Sum = cash });
            if (card > 0)
                task.CardPayments.Add(new ChequePayment { Name = "Card", Sum = card, PaymentRegisterId = "Bankcard" });
            return task;
        }

        private void Cheque(ChequeTask task, IViewManager vm)
        {
            _lastCheque = (task, new OperationData());
            Show(Device.DoCheque(task, vm, _lastCheque.Context, Host));
        }

        /// <summary>
        /// Refunds an order: one of the open cafe session by its own id, one of a closed session
        /// under a new id with the original's id kept in custom data, or ("storno") through a storno
        /// order that names the original.
        /// </summary>
        private void Refund(List<string> positional, IViewManager vm)
        {
            var original = positional.Count > 0 && int.TryParse(positional[0], out var number) ? Host.Orders.Last(o => o.Number == number) : Order;
            var byCard = positional.Contains("card");
            var task = NewChequeTask(original, original.ResultSum, byCard ? 0 : original.ResultSum, byCard ? original.ResultSum : 0, null);
            task.IsRefund = true;
            if (Host.CurrentOrder(original.Id) == null)
            {
                task.OrderId = Guid.NewGuid();
                Host.AddOrUpdateCustomData($"PastOrderId_{task.Id}", original.Id.ToString());
            }
            else if (positional.Contains("storno"))
            {
                var storno = NewOrder(Host.Orders.Max(o => o.Number) + 1);
                storno.StornedOrderId = original.Id;
                storno.RootItems.AddRange(original.RootItems);
                task.OrderId = storno.Id;
                task.OrderNumber = storno.Number;
            }
            Cheque(task, vm);
        }

        private void Click(string caption, Func<string, string> arg, IViewManager vm)
        {
            var screen = arg("order") != null ? "order" : arg("past") != null ? "past" : "plugins";
            var button = Host.Buttons.FirstOrDefault(b => b.Screen == screen && b.Caption == caption);
            if (button.Callback == null)
                throw new ArgumentException($"No button {caption} on the {screen} screen.");
            var order = screen == "plugins" ? null : Host.Orders.Last(o => o.Number == int.Parse(arg(screen)));
            switch (button.Callback)
            {
                case Action<(IViewManager, IOrder, ICashRegisterInfo)> onOrder: onOrder((vm, order, Host.CashRegister)); break;
                case Action<(IViewManager, PastOrder, OrganizationDetailsInfo)> onPastOrder: onPastOrder((vm, new PastOrder { OrderId = order.Id }, null)); break;
                case Action<(IViewManager, IReceiptPrinter)> onMenu: onMenu((vm, Host.Printer)); break;
            }
        }

        private void ShowOrder()
        {
            Order.Recalculate();
            Output.WriteLine($"=> order #{Order.Number}: {Order.Items.Count} items, full sum {Order.FullSum:0.00}, result sum {Order.ResultSum:0.00}, tips {Order.Tips.Sum(t => t.Sum):0.00}");
        }

        private void Show(object result) => Output.WriteLine("=> " + JsonConvert.SerializeObject(result, new StringEnumConverter()));
    }
}
