/*
 * Registers a cash register factory with the plugin host when the hosted service starts, and
 * creates the MivoZoCashRegister device when the host asks for one. The constructor builds the
 * default settings once, from the public static fields of FRSettings plus the tax items and
 * payment types. Settings changes raised by the created register are forwarded into a Reactive
 * subject exposed as SettingsChanged. StopAsync completes that subject and disposes the host
 * registration. FRSettings reads single settings out of a CashRegisterSettings by their Name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.MivoZo.Resources;
using Brarovo.Front.Api.MivoZo.Services.TransactionFactory;

namespace Brarovo.Front.Api.MivoZo.CashRegister.RegisterFactory
{
    /// <summary>
    /// Adds hosted-service start and stop to the host factory contract, and exposes the current
    /// device, its tax and payment lists and the settings stream.
    /// </summary>
    internal interface IEfstaFactory : ICashRegisterFactory, IHostedService
    {
        IObservable<FRSettings> SettingsChanged { get; }
        Guid DeviceId { get; }
        IEnumerable<FiscalRegisterTaxItem> TaxItems { get; }
        IEnumerable<FiscalRegisterPaymentType> PaymentTypes { get; }

        /// <summary>
        /// Null until Create has run; after that, the register created most recently.
        /// </summary>
        MivoZoCashRegister CashRegisterInstance { get; }
    }

    internal sealed class FRFactory : IEfstaFactory
    {
        private readonly ITaxManager _taxManager;
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Serves as both FactoryCode and Description, and is copied into the default settings.
        /// </summary>
        internal const string CodeName = "EFSTA [HU]";
        /// <summary>
        /// Completed in StopAsync, so subscribers see the stream end when the service stops.
        /// </summary>
        private readonly Subject<FRSettings> _settingsSubject = new Subject<FRSettings>();
        /// <summary>
        /// Holds the host registration handle taken in StartAsync until StopAsync disposes it.
        /// </summary>
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private Guid _deviceId;

        public FRFactory(ITaxManager taxManager, IServiceProvider serviceProvider)
        {
            _taxManager = taxManager;
            _serviceProvider = serviceProvider;
            // CreateDefault reads _taxManager and PaymentTypes, so it must run after _taxManager
            // is assigned; the result stays fixed for the factory's lifetime.
            DefaultDeviceSettings = CreateDefault();
        }

        public DeviceSettings DefaultDeviceSettings { get; }

        public Guid DeviceId => _deviceId;

        /// <summary>
        /// Reads through to the tax manager on each access, whereas the default settings keep a
        /// list copied at construction.
        /// </summary>
        public IEnumerable<FiscalRegisterTaxItem> TaxItems => _taxManager.TaxItems;

        /// <summary>
        /// Each read builds a new list of eleven entries, so a caller that changes it does not
        /// affect later reads or the copy in the default settings.
        /// </summary>
        public IEnumerable<FiscalRegisterPaymentType> PaymentTypes => new List<FiscalRegisterPaymentType>
        {
            new FiscalRegisterPaymentType { Id = "Cash",                Name = "Cash payment" },
            new FiscalRegisterPaymentType { Id = "Bankcard",            Name = "Card payment" },
            new FiscalRegisterPaymentType { Id = "ForeignCurrency",     Name = "Foreign currency payment, e.g. Euro" },
            new FiscalRegisterPaymentType { Id = "HealthCardPayment",   Name = "Health card payment" },
            new FiscalRegisterPaymentType { Id = "ERZSU",               Name = "Elizabeth voucher" },
            new FiscalRegisterPaymentType { Id = "SZÉCHK",              Name = "Széchenyi card" },
            new FiscalRegisterPaymentType { Id = "AJÁND",               Name = "Gift card" },
            new FiscalRegisterPaymentType { Id = "HŰSÉG",               Name = "Loyalty card" },
            new FiscalRegisterPaymentType { Id = "SMART",               Name = "Smart card" },
            new FiscalRegisterPaymentType { Id = "GÖNGY",               Name = "Empties ref." },
            new FiscalRegisterPaymentType { Id = "KUPON",               Name = "Coupon" }
        };

        /// <summary>
        /// Код фабрики.
        /// </summary>
        public string FactoryCode => CodeName;

        /// <summary>
        /// Имя фиск. регистратора.
        /// </summary>
        public string Description => CodeName;

        /// <summary>
        /// Событие измения настроек.
        /// </summary>
        public IObservable<FRSettings> SettingsChanged => _settingsSubject;

        public MivoZoCashRegister CashRegisterInstance { get; private set; }

        /// <summary>
        /// Создание устройств.
        /// </summary>
        public ICashRegister Create(Guid deviceId, CashRegisterSettings settings)
        {
            // Rejects null before a register is built, so no instance or event subscription is
            // created for invalid input.
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            CashRegisterInstance = new MivoZoCashRegister(deviceId, settings, _serviceProvider);
            // This subscription routes a register's settings change through FRSettingsChanged into
            // SettingsChanged.
            CashRegisterInstance.OnSettingsChanged += FRSettingsChanged;
            // Set after the register exists, so DeviceId and CashRegisterInstance change together
            // on each call.
            _deviceId = deviceId;
            return CashRegisterInstance;
        }

        /// <summary>
        /// Создание настроек фабрики по умолчанию.
        /// </summary>
        private CashRegisterSettings CreateDefault()
        {
            // Settings takes every public static field of FRSettings and casts its value to
            // DeviceSetting, which gives the five Default* settings; the internal const ints are
            // skipped because they are not public, but a new public static field of another type
            // would make the cast throw.
            return new CashRegisterSettings
            {
                FactoryCode = FactoryCode,
                Description = Description,
                Settings = typeof(FRSettings).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public)
                    .Select(info => (DeviceSetting)info.GetValue(null)).ToList(),
                FiscalRegisterTaxItems = _taxManager.TaxItems.ToList(),
                FiscalRegisterPaymentTypes = PaymentTypes.ToList()
            };
        }

        /// <summary>
        /// Обработка события изменения настроек.
        /// </summary>
        private void FRSettingsChanged(FRSettings newSettings)
        {
            _settingsSubject.OnNext(newSettings);
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            // The handle returned by the host is kept so that StopAsync can undo the registration
            // by disposing the composite.
            _subscriptions.Add(PluginContext.Operations.RegisterCashRegisterFactory(this));
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _settingsSubject.OnCompleted();
            _subscriptions.Dispose();
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Настройки фабрики.
    /// </summary>
    public sealed class FRSettings
    {
        /// <summary>
        /// Used as the port of the default Base Url value.
        /// </summary>
        internal const int DefaultPortNumber = 5618;
        internal const int DefaultGuestBillPrintTimeoutSecond = 5;

        private readonly CashRegisterSettings _deviceSettings;

        public FRSettings(CashRegisterSettings settings)
        {
            _deviceSettings = settings;
        }

        /// <summary>
        /// Base Url.
        /// </summary>
        public DeviceStringSetting BaseUrl => GetSetting<DeviceStringSetting>("BaseUrl");

        /// <summary>
        /// Like the other setting properties, this looks the setting up by name on every read and
        /// yields null when the list has no entry with that name.
        /// </summary>
        public DeviceStringSetting ServiceChargeName => GetSetting<DeviceStringSetting>("ServiceChargeName");

        public DeviceStringSetting HeaderLogoPath => GetSetting<DeviceStringSetting>("HeaderLogoPath");

        public DeviceStringSetting FooterLogoPath => GetSetting<DeviceStringSetting>("FooterLogoPath");

        public DeviceStringSetting PrintReceiptTemplate => GetSetting<DeviceStringSetting>("PrintReceiptTemplate");

        /// <summary>
        /// Настройки по умолчанию: Base Url.
        /// </summary>
        public static readonly DeviceStringSetting DefaultBaseUrl = new DeviceStringSetting {
            Label = "Base Url",
            Name = "BaseUrl",
            Value = $"http://localhost:{DefaultPortNumber}",
        };

        /// <summary>
        /// Настройки по умолчанию: ServiceChargeName.
        /// </summary>
        public static readonly DeviceStringSetting DefaultServiceChargeName = new DeviceStringSetting
        {
            Label = "Service Charge Name",
            Name = "ServiceChargeName",
            Value = "ServiceSurcharge"
        };

        /// <summary>
        /// Настройки по умолчанию: Header Logo Path.
        /// </summary>
        public static readonly DeviceStringSetting DefaultHeaderLogoPath = new DeviceStringSetting
        {
            Name = "HeaderLogoPath",
            Label = "Header Logo Path",
            Value = ""
        };

        /// <summary>
        /// Настройки по умолчанию: Footer Logo Path.
        /// </summary>
        public static readonly DeviceStringSetting DefaultFooterLogoPath = new DeviceStringSetting
        {
            Name = "FooterLogoPath",
            Label = "Footer Logo Path",
            Value = ""
        };

        /// <summary>
        /// Настройки по умолчанию: Print Receipt Template.
        /// </summary>
        public static readonly DeviceStringSetting DefaultPrintReceiptTemplateSettings = new DeviceStringSetting
        {
            Name = "PrintReceiptTemplate",
            Value = "Print",
            Label = EfstaResources.PrintReceiptTemplateLabel ?? ""
        };

        /// <summary>
        /// Получить настройку.
        /// </summary>
        private T GetSetting<T>(string name) where T : DeviceSetting
        {
            // FirstOrDefault takes the first match, so later duplicates are ignored, and returns
            // null when nothing matches; a match of a different setting type makes the cast throw
            // InvalidCastException.
            return (T)_deviceSettings.Settings.FirstOrDefault(setting => setting.Name == name);
        }
    }
}
