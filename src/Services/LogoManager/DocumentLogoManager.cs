/*
 * Holds header and footer logo bytes for printed documents and reloads both from the file paths in
 * each settings update from SettingsChanged. A blank, missing or unreadable path leaves that logo
 * null, which the document handler treats as no logo.
 */
using System;
using System.IO;
using Brarovo.Front.Api.MivoZo.CashRegister.RegisterFactory;
using Brarovo.Front.Api.MivoZo.Extensions;

namespace Brarovo.Front.Api.MivoZo.Services.LogoManager
{
    internal sealed class DocumentLogoManager : IDocumentLogoManager, IDisposable
    {
        private byte[] _headerLogo;
        private byte[] _footerLogo;
        private readonly IDisposable _subscription;

        public byte[] HeaderLogo => _headerLogo;
        public byte[] FooterLogo => _footerLogo;

        public DocumentLogoManager(IEfstaFactory efstaFactory)
        {
            _subscription = efstaFactory.SettingsChanged.Subscribe(ReloadLogos);
        }

        void ReloadLogos(FRSettings settings)
        {
            UpdateLogo(ref _headerLogo, settings.HeaderLogoPath?.Value, nameof(settings.HeaderLogoPath));
            UpdateLogo(ref _footerLogo, settings.FooterLogoPath?.Value, nameof(settings.FooterLogoPath));
        }

        private static void UpdateLogo(ref byte[] logo, string path, string settingName)
        {
            // Cleared first, so a previous image does not survive a changed or removed path.
            logo = null;
            var safePath = path?.Trim();
            // Surrounding spaces are trimmed off before the existence check.
            if (string.IsNullOrEmpty(safePath) || !File.Exists(safePath))
                return;
            try
            {
                // Read errors are logged, not thrown, so the footer logo still loads when the
                // header file fails.
                logo = File.ReadAllBytes(safePath);
            }
            catch (Exception exception)
            {
                PluginContext.Log.DebugError(settingName + " printing error. " + exception.Message, exception);
            }
        }

        public void Dispose()
        {
            _subscription?.Dispose();
        }
    }
}
