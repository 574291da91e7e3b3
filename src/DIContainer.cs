/*
 * Builds one application-wide generic host, registers the module's services on it and starts it
 * the first time Instance is read, so every hosted service is running before the container is
 * handed out. Other code then reaches services in two ways: GetHostedService looks up an already
 * running hosted service by type, and CreateService builds a fresh object whose constructor
 * dependencies come from the host's provider. Dispose stops the hosted services and disposes the
 * host together with its singletons.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Brarovo.Front.Api.MivoZo.CashRegister.RegisterFactory;
using Brarovo.Front.Api.MivoZo.DAL;
using Brarovo.Front.Api.MivoZo.Services;
using Brarovo.Front.Api.MivoZo.Services.Buttons;
using Brarovo.Front.Api.MivoZo.Services.Cfg;
using Brarovo.Front.Api.MivoZo.Services.CashState;
using Brarovo.Front.Api.MivoZo.Services.EFRServices;
using Brarovo.Front.Api.MivoZo.Services.FormatDocument;
using Brarovo.Front.Api.MivoZo.Services.LogoManager;
using Brarovo.Front.Api.MivoZo.Services.TransactionFactory;
using Brarovo.Front.Api.MivoZo.Services.TransactionFactory.ItemFactory;
using Brarovo.Front.Api.Data.Orders;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Brarovo.Front.Api.MivoZo
{
    internal class DIContainer : IDisposable
    {
        private bool disposedValue;
        private DIContainer()
        {
            var hostBuilder = Host.CreateDefaultBuilder();
            hostBuilder.ConfigureServices(RegisterServices);

            ServiceHost = hostBuilder.Build();
            // Start blocks until each hosted service's StartAsync has returned, in registration
            // order. A failure there propagates out of the constructor, so _instance stays null
            // and the next read of Instance tries again.
            ServiceHost.Start();
        }

        private static DIContainer _instance;

        /// <summary>
        /// The container is only created while _instance is null; later reads return the stored
        /// container.
        /// </summary>
        internal static DIContainer Instance => _instance ?? (_instance = new DIContainer());

        internal IHost ServiceHost { get; private set; }

        private static void RegisterServices(HostBuilderContext context, IServiceCollection services)
        {
            // --- Singleton szolgáltatások ---
            // Ide új szolgáltatásokat csak itt szabad regisztrálni
            services.AddSingleton<SettingsService>();
            services.AddSingleton<IStorage, Storage>();

            services.AddHostedService<BeforeFormatDocumentHandler>();
            services.AddSingleton<IItemFactory<IEnumerable<IOrderModifierItem>>, ModifierPositionFactory>();
            services.AddSingleton<IItemFactory<IOrderProductItem>, OrderProductPositionFactory>();
            services.AddSingleton<IItemFactory<IOrderCompoundItem>, CompoundPositionFactory>();
            services.AddSingleton<IItemFactory<IOrderServiceItem>, ServicePositionFactory>();
            services.AddSingleton<IPositionLineFactory, PositionLineFactory>();
            services.AddSingleton<ITransactionFactory, Services.TransactionFactory.TransactionFactory>();
            services.AddSingleton<IAuditFactory, AuditFactory>();
            services.AddSingleton<IConfigurationFactory, ConfigurationFactory>();
            services.AddSingleton<IDocumentLogoManager, DocumentLogoManager>();
            services.AddSingleton<ICacheService,  CacheService>();
            services.AddSingleton<IEfstaAPIService, EfstaAPIService>();
            // Hands the IEfstaAPIService singleton to the host as a hosted service, so the host
            // starts and stops that same instance instead of creating a second one.
            services.AddHostedService(sp => sp.GetRequiredService<IEfstaAPIService>());
            services.AddSingleton<ICachedAPIRequestService, CachedAPIRequestService>();
            services.AddSingleton<ICashStateManager, CashStateManager>();
            services.AddSingleton<ITaxManager, TaxManager>();
            services.AddSingleton<ICustomerDisplayManager, CustomerDisplayManager>();
            services.AddSingleton<IEfstaFactory, FRFactory>();
            // Same pattern as above: the IEfstaFactory singleton is also the instance the host
            // runs.
            services.AddHostedService(sp => sp.GetRequiredService<IEfstaFactory>());
            
            // --- Hosted App szolgáltatások ---
            // Ide csak hosztolt, háttérben futó, eseményekre feliratkozó szolgáltatásokat szabad regisztrálni

            services.AddHostedService<RestaurantEventsService>();
            // Hosted services start in the order they are registered here, so services listed
            // earlier are already started when later ones start.
            services.AddHostedService<SAFTReportService>();
            services.AddHostedService<PrintReceiptCopyButton>();
            services.AddHostedService<OrderManager>();
            services.AddHostedService<PrintFiscalChequeButton>();
            services.AddHostedService<PrinterActionsButton>();
            services.AddHostedService<PrintDocumentListButton>();
            services.AddHostedService<RoundingService>();
            services.AddHostedService<GuestDataButton>();
        }

        public T GetHostedService<T>()
        {
            // Scans the hosted services in registration order and returns the first that is a T.
            // Hosted services are singletons, so this is the instance the host started. With no
            // match the cast gives null for a reference T and throws for a value type.
            return (T)ServiceHost.Services.GetServices<IHostedService>().FirstOrDefault(s => s is T);
        }

        public T CreateService<T>()
        {
            // Each call constructs a new T that the container does not keep; constructor
            // parameters are resolved from the host's provider, and creation throws if one cannot
            // be resolved. It goes through Instance, so it also creates and starts the host if
            // that has not happened yet.
            return ActivatorUtilities.CreateInstance<T>(Instance.ServiceHost.Services);
        }

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue turns a second Dispose into a no-op, so the host is not stopped or
            // disposed twice.
            if (!disposedValue)
            {
                // When disposing is false, only the flag is set.
                if (disposing)
                {
                    // Stops every hosted service, which removes what each registered with the
                    // host, then disposes the host, its service provider and its singletons.
                    ServiceHost.StopAsync().GetAwaiter().GetResult();
                    ServiceHost.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Ne módosítsa ezt a kódot! Helyezze a tisztítási kódot a Dispose(bool disposing) függvénybe
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
