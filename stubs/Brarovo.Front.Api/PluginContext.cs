// Stand-in for the POS host's plugin API (Brarovo.Front.Api): only the types and members the
// plug-in uses, written from how the plug-in calls them. The host program fills PluginContext.
using System;
using System.Collections.Generic;
using System.Globalization;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Print;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api
{
    /// <summary>
    /// A plug-in is created by the host and disposed when the host unloads it.
    /// </summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }
        public static INotificationService Notifications { get; set; }
        public static ILog Log { get; set; }
        public static IIntegrationService Integration { get; set; }
    }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void InfoFormat(string format, params object[] args);
        void ErrorFormat(string format, params object[] args);
    }

    public interface IIntegrationService
    {
        string GetApplicationVersion();
        string GetDataStorageDirectoryPath();
    }

    public interface IReceiptPrinter
    {
        string Name { get; }
    }

    public interface INotificationService
    {
        IObservable<(CultureInfo Culture, CultureInfo UICulture)> CurrentCultureChanged { get; }
        IObservable<IUser> CurrentUserChanged { get; }
        IObservable<IRestaurant> RestaurantChanged { get; }
        IObservable<EntityChangedEventArgs<ITerminal>> TerminalChanged { get; }
    }

    public interface IOperationService
    {
        IDisposable RegisterCashRegisterFactory(ICashRegisterFactory factory);
        IDisposable RegisterCustomRoundingHandler(Func<IOrder, decimal> handler);
        IDisposable RegisterBeforeFormatDocumentHandler(Func<(Guid OrderId, Document Document), Document> handler);
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback);
        IDisposable AddButtonToClosedOrderScreen(string caption, Action<(IViewManager vm, IOrder order, ICashRegisterInfo cashRegister)> callback, string iconGeometry);
        IDisposable AddButtonToPastOrderScreen(string caption, Action<(IViewManager vm, PastOrder pastOrder, OrganizationDetailsInfo customer)> callback, string iconGeometry);

        ICashRegisterInfo GetCashRegisterInfoById(Guid id);
        ICashRegisterInfo TryGetCashRegisterInfoById(Guid id);
        ICafeSession TryGetCafeSessionByCashRegister(ICashRegisterInfo cashRegister);
        IOrder GetOrderById(Guid id);
        IOrder TryGetOrderById(Guid id);
        void AddOrderExternalData(string key, ExternalDataItem data, IOrder order, ICredentials credentials);

        string TryGetCustomData(string key);
        void AddOrUpdateCustomData(string key, string value);

        IRestaurant GetCurrentRestaurant();
        ITerminal GetCurrentTerminal();
        ITerminalsGroup GetCurrentTerminalsGroup();
        IEnumerable<IRestaurantSection> GetTerminalsGroupRestaurantSections(ITerminalsGroup group);
        HostTerminalSettings GetHostTerminalSettings();
        ICredentials GetDefaultCredentials();

        IReceiptPrinter TryGetReceiptChequePrinter(bool useCustomerIfUndefined);
        void Print(IReceiptPrinter printer, Document document, bool throwOnError);
    }
}
