/*
 * Tells the host what this cash register can do, as a fixed set of flags. Every call builds a new
 * object with the same values, so no device or setting changes the answer.
 */
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.MivoZo.Extensions;

namespace Brarovo.Front.Api.MivoZo.CashRegister
{
    sealed partial class MivoZoCashRegister
    {
        /// <summary>
        /// Fixed capabilities: no text printing, no cancellation, and the plugin does its own
        /// duplicate check.
        /// </summary>
        public CashRegisterDriverParameters GetCashRegisterDriverParameters()
        {
            PluginContext.Log.StartMethod();
            // All three font widths are 48 characters, and font sizes are switched off, so every
            // font the host picks lays out to the same line width.
            return new CashRegisterDriverParameters()
            {
                CanPrintText = false,

                CanPrintBarcode = true,
                CanPrintLogo = true,
                CanPrintQRCode = false,

                CanUseFontSizes = false,
                Font0Width = 48,
                Font1Width = 48,
                Font2Width = 48,

                IsCancellationSupported = false,
                ZeroCashOnClose = false,
                IsBillTaskSupported = true,
                PrintNonFiscalPrepayCheque = true,
                IsCustomDuplicateCheckSupported = true,
            };
        }
    }
}
