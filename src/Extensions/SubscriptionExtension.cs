using System;
using System.Reactive.Disposables;
using System.Globalization;
using Brarovo.Front.Api.Data.Organization;

namespace Brarovo.Front.Api.MivoZo.Extensions
{
    /// <summary>
    /// Provides extensions for subscription
    /// </summary>
    internal static class SubscriptionExtension
    {
        #region Private Read-Only Fields
        /// <summary>
        /// Read once, when the class is first used.
        /// </summary>
        private static readonly IOperationService operationService = PluginContext.Operations;
        #endregion

        #region Private Methods
        /// <summary>
        /// Subscribes to current culture changes and reinitialize culture when it changes.
        /// Неинициализированая культура приводит к падениям плагинов в рестке, например, на деньгах.
        /// </summary>
        /// <param name="culture"></param>
        /// <param name="uiCulture"></param>
        private static void ReinitializeCultureSubscribe(CultureInfo culture = null, CultureInfo uiCulture = null)
        {
            // With both arguments null, the host terminal's cultures are applied instead.
            if (culture == null && uiCulture == null)
            {
                var hostSettings = operationService.GetHostTerminalSettings();
                culture = hostSettings.Culture;
                uiCulture = hostSettings.UICulture;
            }

            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = uiCulture;
            // The default thread cultures also cover threads and pool work that do not set a
            // culture of their own.
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = uiCulture;
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Subscribe
        /// </summary>
        /// <param name="subscriptions"></param>
        internal static void Subscribe(this CompositeDisposable subscriptions)
        {
            // The container is added so that disposing the subscriptions also disposes it.
            subscriptions.Add(DIContainer.Instance);

            subscriptions.Add(
                PluginContext.Notifications.CurrentCultureChanged.Subscribe(cultures => ReinitializeCultureSubscribe(cultures.Item1, cultures.Item2)));
        }
        
        /// <summary>
        /// Unsubscribe
        /// </summary>
        /// <param name="subscriptions"></param>
        internal static void Unsubscribe(this CompositeDisposable subscriptions)
        {
            // Disposes the container and every subscription; anything added to the set afterwards
            // is disposed at once.
            subscriptions.Dispose();
        }
        #endregion
    }
}
