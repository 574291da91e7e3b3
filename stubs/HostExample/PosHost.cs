// Host example: the POS host's side of the plugin API, in memory. It keeps what the plug-in
// registers (cash register factories, handlers, buttons), answers its queries from the host's own
// data and prints what a real POS would show or print.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Threading;
using Brarovo.Front.Api;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Print;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;

namespace HostExample
{
    /// <summary>
    /// Keeps the plug-in's registrations in plain lists that each returned IDisposable removes from
    /// again, answers its queries from the in-memory data above, and writes to a TextWriter what a
    /// POS would print or show.
    /// </summary>
    public sealed class PosHost : IOperationService, INotificationService, IIntegrationService
    {
        public PosHost(TextWriter output, string dataDirectory)
        {
            Output = output;
            DataDirectory = dataDirectory;
        }

        public TextWriter Output { get; }
        public string DataDirectory { get; }
        public Restaurant Restaurant { get; } = new Restaurant();
        public Terminal Terminal { get; } = new Terminal();
        public Table Table { get; } = new Table();
        public User Cashier { get; set; } = new User { Code = "1", Name = "Anna" };
        public CultureInfo Culture { get; set; } = new CultureInfo("en-GB");
        public Dictionary<decimal, TaxCategory> TaxCategories { get; } = new[] { 27m, 18m, 5m, 0m }.ToDictionary(vat => vat, vat => new TaxCategory { Id = Guid.NewGuid(), VatPercent = vat });
        public CashRegisterInfo CashRegister { get; } = new CashRegisterInfo();
        public CafeSession Session { get; set; }
        public int LastSessionNumber { get; set; }
        public List<Order> Orders { get; } = new List<Order>();
        public Dictionary<string, string> CustomData { get; } = new Dictionary<string, string>();
        public IReceiptPrinter Printer { get; } = new ReceiptPrinter();

        public List<ICashRegisterFactory> Factories { get; } = new List<ICashRegisterFactory>();
        public List<Func<IOrder, decimal>> RoundingHandlers { get; } = new List<Func<IOrder, decimal>>();
        public List<Func<(Guid OrderId, Document Document), Document>> FormatHandlers { get; } = new List<Func<(Guid, Document), Document>>();
        public List<(string Screen, string Caption, Delegate Callback)> Buttons { get; } = new List<(string, string, Delegate)>();

        public Subject<(CultureInfo Culture, CultureInfo UICulture)> CultureChanges { get; } = new Subject<(CultureInfo, CultureInfo)>();
        public Subject<IUser> UserChanges { get; } = new Subject<IUser>();
        public Subject<IRestaurant> RestaurantChanges { get; } = new Subject<IRestaurant>();
        public Subject<EntityChangedEventArgs<ITerminal>> TerminalChanges { get; } = new Subject<EntityChangedEventArgs<ITerminal>>();

        public IObservable<(CultureInfo Culture, CultureInfo UICulture)> CurrentCultureChanged => CultureChanges;
        public IObservable<IUser> CurrentUserChanged => UserChanges;
        public IObservable<IRestaurant> RestaurantChanged => RestaurantChanges;
        public IObservable<EntityChangedEventArgs<ITerminal>> TerminalChanged => TerminalChanges;

        /// <summary>
        /// Always returns a fixed string here, whereas a running host reports its own version.
        /// </summary>
        public string GetApplicationVersion() => "8.4.0";
        public string GetDataStorageDirectoryPath() => DataDirectory;

        public Order CurrentOrder(Guid id) => Orders.FirstOrDefault(o => o.Id == id && Session != null && o.SessionNumber == Session.Number);

        private static IDisposable Registration<T>(List<T> list, T item)
        {
            list.Add(item);
            return Disposable.Create(() => list.Remove(item));
        }

        public IDisposable RegisterCashRegisterFactory(ICashRegisterFactory factory) => Registration(Factories, factory);
        public IDisposable RegisterCustomRoundingHandler(Func<IOrder, decimal> handler) => Registration(RoundingHandlers, handler);
        public IDisposable RegisterBeforeFormatDocumentHandler(Func<(Guid OrderId, Document Document), Document> handler) => Registration(FormatHandlers, handler);
        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback) => Registration(Buttons, ("plugins", caption, (Delegate)callback));
        public IDisposable AddButtonToClosedOrderScreen(string caption, Action<(IViewManager vm, IOrder order, ICashRegisterInfo cashRegister)> callback, string iconGeometry) => Registration(Buttons, ("order", caption, (Delegate)callback));
        public IDisposable AddButtonToPastOrderScreen(string caption, Action<(IViewManager vm, PastOrder pastOrder, OrganizationDetailsInfo customer)> callback, string iconGeometry) => Registration(Buttons, ("past", caption, (Delegate)callback));

        public ICashRegisterInfo GetCashRegisterInfoById(Guid id) => TryGetCashRegisterInfoById(id) ?? throw new InvalidOperationException($"No cash register {id}.");
        public ICashRegisterInfo TryGetCashRegisterInfoById(Guid id) => CashRegister.Id == id ? CashRegister : null;
        public ICafeSession TryGetCafeSessionByCashRegister(ICashRegisterInfo cashRegister) => Session?.CashRegisterId == cashRegister.Id ? Session : null;
        public IOrder GetOrderById(Guid id) => TryGetOrderById(id) ?? throw new InvalidOperationException($"No order {id} in the open cafe session.");
        public IOrder TryGetOrderById(Guid id) => CurrentOrder(id);

        public void AddOrderExternalData(string key, ExternalDataItem data, IOrder order, ICredentials credentials)
        {
            ((Order)order).ExternalData[key] = data.Value;
            Output.WriteLine($"[order #{order.Number}] external data {key} = {data.Value}");
        }

        public string TryGetCustomData(string key) => CustomData.TryGetValue(key, out var value) ? value : null;
        public void AddOrUpdateCustomData(string key, string value) => CustomData[key] = value;

        public IRestaurant GetCurrentRestaurant() => Restaurant;
        public ITerminal GetCurrentTerminal() => Terminal;
        public ITerminalsGroup GetCurrentTerminalsGroup() => Terminal;
        public IEnumerable<IRestaurantSection> GetTerminalsGroupRestaurantSections(ITerminalsGroup group) => new[] { Table };
        public HostTerminalSettings GetHostTerminalSettings() => new HostTerminalSettings { Culture = Culture, UICulture = Culture };
        public ICredentials GetDefaultCredentials() => Cashier;

        /// <summary>
        /// Ignores useCustomerIfUndefined and always gives the same in-memory printer.
        /// </summary>
        public IReceiptPrinter TryGetReceiptChequePrinter(bool useCustomerIfUndefined) => Printer;

        /// <summary>
        /// Writes the formatted markup to the output instead of sending it to a device, and ignores
        /// throwOnError.
        /// </summary>
        public void Print(IReceiptPrinter printer, Document document, bool throwOnError)
            => Output.WriteLine($"[{printer.Name}] {Format(Guid.Empty, document).Markup}");

        /// <summary>
        /// Every document passes the registered before-format handlers before it is printed.
        /// </summary>
        public Document Format(Guid orderId, Document document)
            => FormatHandlers.ToList().Aggregate(document, (doc, handler) => handler((orderId, doc)));

        private sealed class ReceiptPrinter : IReceiptPrinter
        {
            public string Name => "receipt printer";
        }
    }

    /// <summary>
    /// Answers the plug-in's dialogs from the answers given with the command, in order; a missing
    /// answer or "cancel" closes the dialog. Popups are printed.
    /// </summary>
    public sealed class ScriptedViewManager : IViewManager
    {
        private readonly Queue<string> _answers;
        private readonly TextWriter _output;

        public ScriptedViewManager(TextWriter output, IEnumerable<string> answers)
        {
            _output = output;
            _answers = new Queue<string>(answers);
        }

        private string Next(string dialog)
        {
            var answer = _answers.Count > 0 ? _answers.Dequeue() : "cancel";
            _output.WriteLine($"[{dialog}] answered {answer}");
            return answer == "cancel" ? null : answer;
        }

        public void ShowOkPopup(string title, string message) => _output.WriteLine($"[OK popup] {title}: {message}");
        public void ShowErrorPopup(string message, string title = null) => _output.WriteLine($"[Error popup] {message}");
        public int ShowChooserPopup(string title, List<string> options) => int.Parse(Next($"{title}: {string.Join(" / ", options)}") ?? "-1");
        /// <summary>
        /// Ignores the dialog type and parses the next scripted answer as a whole number.
        /// </summary>
        public IInputDialogResult ShowInputDialog(string title, InputDialogTypes type) => Next(title) is string number ? new NumberInputDialogResult(int.Parse(number)) : null;
        public DateTime? ShowCalendarPopup(DateTime initialDate, string title, DateTime? minDate = null) => Next(title) is string date ? DateTime.Parse(date, CultureInfo.InvariantCulture) : (DateTime?)null;
        public string ShowKeyboard(string title, string initialText) => Next($"{title} [{initialText}]");
    }

    public sealed class FileLog : ILog
    {
        private readonly TextWriter _writer;

        public FileLog(TextWriter writer) => _writer = writer;

        private void Write(string level, string message)
        {
            lock (_writer)
                _writer.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} {message}");
        }

        public void Info(string message) => Write("INFO", message);
        public void Warn(string message) => Write("WARN", message);
        public void Error(string message) => Write("ERROR", message);
        public void InfoFormat(string format, params object[] args) => Write("INFO", args.Length == 0 ? format : string.Format(format, args));
        public void ErrorFormat(string format, params object[] args) => Write("ERROR", format + " " + string.Join(" ", args));
    }

    /// <summary>
    /// The host's main thread context: what the plug-in posts runs between two commands.
    /// </summary>
    public sealed class HostSynchronizationContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback Callback, object State)> _posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

        /// <summary>
        /// Post only queues the callback, which runs when RunPosted is called, instead of going to
        /// the thread pool as in the base SynchronizationContext; Send is not overridden, so it
        /// still runs the callback inline.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) => _posted.Enqueue((d, state));

        public void RunPosted(TextWriter output)
        {
            while (_posted.TryDequeue(out var item))
            {
                try { item.Callback(item.State); }
                catch (Exception e) { output.WriteLine($"!! background {e.GetType().Name}: {e.Message}"); }
            }
        }
    }
}
