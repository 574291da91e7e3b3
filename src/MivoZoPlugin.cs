using System.Reactive.Disposables;
using System.Threading;
using Brarovo.Front.Api.MivoZo.Extensions;

namespace Brarovo.Front.Api.MivoZo
{
    /// <summary>
    /// Start class the host creates; building it starts every service of the plugin and disposing it
    /// stops them.
    /// </summary>
    public sealed class MivoZoPlugin : IFrontPlugin
    {
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        /// <summary>
        /// The host's context at creation, where faults of background tasks are rethrown.
        /// </summary>
        internal static SynchronizationContext MainSynchronizationContext { get; private set; }

        public MivoZoPlugin()
        {
            MainSynchronizationContext = SynchronizationContext.Current ?? new SynchronizationContext();
            _subscriptions.Subscribe();
        }

        public void Dispose()
        {
            _subscriptions.Unsubscribe();
        }
    }
}
