// Stand-in for the POS host's plugin API (Brarovo.Front.Api.Data.Device.*, .Devices, .UI,
// .Exceptions): only the types and members the plug-in uses, written from how the plug-in calls
// them.
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.Data.Device
{
    public enum State
    {
        Stopped,
        Starting,
        Running,
        Stopping
    }

    public interface ICashRegisterInfo
    {
        Guid Id { get; }
        string Name { get; }
        int Number { get; }
        IReadOnlyList<TaxCategoryToFiscalRegisterTaxItem> TaxCategoryToFiscalRegisterTaxItems { get; }
    }

    public sealed class TaxCategoryToFiscalRegisterTaxItem
    {
        public Guid TaxCategoryId { get; set; }
        public string TaxId { get; set; }
    }

    public interface ICafeSession
    {
        int Number { get; }
        DateTime OpenTime { get; }
    }
}

namespace Brarovo.Front.Api.Data.Device.Settings
{
    public class DeviceSetting
    {
        public string Name { get; set; }
        public string Label { get; set; }
    }

    public class DeviceStringSetting : DeviceSetting
    {
        public string Value { get; set; }
    }

    public class DeviceSettings
    {
        public Guid? DeviceId { get; set; }
        public string FactoryCode { get; set; }
        public string Description { get; set; }
        public string FriendlyName { get; set; }
        public bool Autorun { get; set; }
        public List<DeviceSetting> Settings { get; set; } = new List<DeviceSetting>();
    }

    public class CashRegisterSettings : DeviceSettings
    {
        public List<FiscalRegisterTaxItem> FiscalRegisterTaxItems { get; set; } = new List<FiscalRegisterTaxItem>();
        public List<FiscalRegisterPaymentType> FiscalRegisterPaymentTypes { get; set; } = new List<FiscalRegisterPaymentType>();
    }

    public sealed class CashRegisterDriverParameters
    {
        public bool CanPrintText { get; set; }
        public bool CanPrintBarcode { get; set; }
        public bool CanPrintLogo { get; set; }
        public bool CanPrintQRCode { get; set; }
        public bool CanUseFontSizes { get; set; }
        public int Font0Width { get; set; }
        public int Font1Width { get; set; }
        public int Font2Width { get; set; }
        public bool IsCancellationSupported { get; set; }
        public bool ZeroCashOnClose { get; set; }
        public bool IsBillTaskSupported { get; set; }
        public bool PrintNonFiscalPrepayCheque { get; set; }
        public bool IsCustomDuplicateCheckSupported { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Device.Results
{
    public sealed class FiscalRegisterTaxItem
    {
        public FiscalRegisterTaxItem(string taxId, bool isEnabled, bool isDefault, decimal taxPercent, string taxName)
        {
            TaxId = taxId;
            IsEnabled = isEnabled;
            IsDefault = isDefault;
            TaxPercent = taxPercent;
            TaxName = taxName;
        }

        public string TaxId { get; }
        public bool IsEnabled { get; }
        public bool IsDefault { get; }
        public decimal TaxPercent { get; }
        public string TaxName { get; }
    }

    public sealed class FiscalRegisterPaymentType
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public sealed class DeviceInfo
    {
        public State State { get; set; }
        public string Comment { get; set; }
        public DeviceSettings Settings { get; set; }
    }

    public class CashRegisterResult
    {
        public CashRegisterResult(decimal? cashSum, decimal? totalIncomeSum, int? sessionNumber)
        {
            CashSum = cashSum;
            TotalIncomeSum = totalIncomeSum;
            SessionNumber = sessionNumber;
        }

        public decimal? CashSum { get; }
        public decimal? TotalIncomeSum { get; }
        public int? SessionNumber { get; }
        public string DocumentNumber { get; set; }
        public int? SaleNumber { get; set; }
        public int? BillNumber { get; set; }
        public string DocumentSign { get; set; }
    }

    public sealed class CashRegisterStatus
    {
    }

    public sealed class QueryInfoResult
    {
        public QueryInfoResult(List<SupportedCommand> supportedCommands, bool canPrintQueries)
        {
            SupportedCommands = supportedCommands;
            CanPrintQueries = canPrintQueries;
        }

        public List<SupportedCommand> SupportedCommands { get; }
        public bool CanPrintQueries { get; }
    }
}

namespace Brarovo.Front.Api.Data.Device.Tasks
{
    public sealed class SupportedCommand
    {
    }

    public sealed class ChequePayment
    {
        public string Name { get; set; }
        public decimal Sum { get; set; }
        public string PaymentRegisterId { get; set; }
    }

    public sealed class ChequeSale
    {
        public string Name { get; set; }
        public decimal? Amount { get; set; }
        public decimal? Sum { get; set; }
    }

    public sealed class ChequeTask
    {
        public Guid Id { get; set; }
        public Guid OrderId { get; set; }
        public int OrderNumber { get; set; }
        public bool IsRefund { get; set; }
        public decimal ResultSum { get; set; }
        public decimal CashPayment { get; set; }
        public List<ChequePayment> CashPayments { get; set; } = new List<ChequePayment>();
        public List<ChequePayment> CardPayments { get; set; } = new List<ChequePayment>();
        public List<ChequeSale> Sales { get; set; } = new List<ChequeSale>();
        public List<Guid> PrepaymentIds { get; set; } = new List<Guid>();
        public OrganizationDetailsInfo CustomerDetailsInfo { get; set; }
    }

    public sealed class OpenSessionTask
    {
    }

    public sealed class ZReportTask
    {
    }

    public sealed class XReportTask
    {
    }

    public sealed class BillTask
    {
    }

    public sealed class GetCashRegisterStatusTask
    {
    }

    public sealed class PayInTask
    {
        public decimal Sum { get; set; }
    }

    public sealed class PayOutTask
    {
        public decimal Sum { get; set; }
    }
}

namespace Brarovo.Front.Api.Devices
{
    /// <summary>
    /// Per-operation storage the host keeps between attempts of the same operation.
    /// </summary>
    public interface IOperationDataContext
    {
        string GetCustomData();
        void SetCustomData(string data);
    }

    public interface ICashRegisterFactory
    {
        string FactoryCode { get; }
        string Description { get; }
        DeviceSettings DefaultDeviceSettings { get; }
        ICashRegister Create(Guid deviceId, CashRegisterSettings settings);
    }

    public interface ICashRegister
    {
        Guid DeviceId { get; }
        string DeviceName { get; }
        void Setup(DeviceSettings newSettings);
        void Start();
        void Stop();
        void RemoveDevice();
        DeviceInfo GetDeviceInfo();
        CashRegisterResult DoCheque(ChequeTask chequeTask, IViewManager viewManager, IOperationDataContext context, IOperationService operationService);
        CashRegisterResult DoOpenSession(OpenSessionTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult DoZReport(ICafeSession cafeSession, ZReportTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult DoXReport(XReportTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult DoPayIn(PayInTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult DoPayOut(PayOutTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult DoBillCheque(BillTask billTask, IViewManager viewManager);
        void OpenDrawer(IUser cashier, IViewManager viewManager);
        CashRegisterStatus GetCashRegisterStatus(GetCashRegisterStatusTask task);
        QueryInfoResult GetQueryInfo();
        CashRegisterDriverParameters GetCashRegisterDriverParameters();
        CashRegisterResult GetCashRegisterData();
    }
}

namespace Brarovo.Front.Api.UI
{
    public interface IViewManager
    {
        void ShowOkPopup(string title, string message);
        void ShowErrorPopup(string message, string title = null);
        int ShowChooserPopup(string title, List<string> options);
        IInputDialogResult ShowInputDialog(string title, InputDialogTypes type);
        DateTime? ShowCalendarPopup(DateTime initialDate, string title, DateTime? minDate = null);
        string ShowKeyboard(string title, string initialText);
    }
}

namespace Brarovo.Front.Api.Exceptions
{
    public class DeviceException : Exception
    {
        public DeviceException(string message) : base(message)
        {
        }

        public DeviceException(string format, params object[] args) : base(string.Format(format, args))
        {
        }

        public DeviceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message, bool canRetry = true) : base(message)
        {
            CanRetry = canRetry;
        }

        public bool CanRetry { get; }
    }

    public class PluginSettingsException : Exception
    {
        public PluginSettingsException(string message) : base(message)
        {
        }
    }
}
