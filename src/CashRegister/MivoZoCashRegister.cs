/*
 * Builds the register from its device ID, its settings and services taken from the dependency
 * container, and holds them for every partial file. The settings are later replaced by Setup.
 * Setup and Start both raise OnSettingsChanged with an FRSettings built from the current settings.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.MivoZo.CashRegister.RegisterFactory;
using Brarovo.Front.Api.MivoZo.DAL;
using Brarovo.Front.Api.MivoZo.EfstaProtocol;
using Brarovo.Front.Api.MivoZo.Extensions;
using Brarovo.Front.Api.MivoZo.Resources;
using Brarovo.Front.Api.MivoZo.Services.CashState;
using Brarovo.Front.Api.MivoZo.Services.EFRServices;
using Brarovo.Front.Api.MivoZo.Services.TransactionFactory;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.MivoZo.CashRegister
{
    public sealed partial class MivoZoCashRegister : ICashRegister
    {
        private CashRegisterSettings _settings;
        internal event Action<FRSettings> OnSettingsChanged;

        private IStorage DbStorage { get; }

        private ITransactionFactory TransactionFactory { get; }

        private IPositionLineFactory PositionLineFactory { get; }

        private IEfstaAPIService APIService { get; }

        private ICachedAPIRequestService CachedAPIRequestService { get; }

        private ICashStateManager CashStateManager { get; }

        private ICustomerDisplayManager CustomerDisplayManager { get; }

        internal MivoZoCashRegister(Guid deviceId, CashRegisterSettings settings, IServiceProvider serviceProvider)
        {
            // Null settings throw before any service is resolved.
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            DeviceId = deviceId;
            DbStorage = serviceProvider.GetRequiredService<IStorage>();
            TransactionFactory = serviceProvider.GetRequiredService<ITransactionFactory>();
            PositionLineFactory = serviceProvider.GetRequiredService<IPositionLineFactory>();
            APIService = serviceProvider.GetRequiredService<IEfstaAPIService>();
            // Resolved with GetService, which gives null when the service is not registered; the
            // other services here use GetRequiredService, which throws instead.
            CachedAPIRequestService = serviceProvider.GetService<ICachedAPIRequestService>();
            CashStateManager = serviceProvider.GetRequiredService<ICashStateManager>();
            CustomerDisplayManager = serviceProvider.GetRequiredService<ICustomerDisplayManager>();
            PluginContext.Log.DebugInfo($"Current settings:{_settings.DumpToString()}");
        }
    }
}
