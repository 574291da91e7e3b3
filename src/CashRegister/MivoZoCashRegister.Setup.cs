/*
 * Applies new device settings: the device is stopped, the settings are replaced and announced to
 * listeners, and the device is restarted if Autorun is set.
 */
using System;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.MivoZo.CashRegister.RegisterFactory;
using Brarovo.Front.Api.MivoZo.Extensions;

namespace Brarovo.Front.Api.MivoZo.CashRegister
{
    sealed partial class MivoZoCashRegister
    {
        public void Setup(DeviceSettings newSettings)
        {
            // Checked before Stop, so a null argument leaves a running device untouched.
            if (newSettings is null)
            {
                throw new ArgumentNullException(nameof(newSettings));
            }
            PluginContext.Log.StartMethod();
            Stop();
            _settings = (CashRegisterSettings)newSettings;
            OnSettingsChanged?.Invoke(new FRSettings(_settings));
            PluginContext.Log.DebugInfo("New settings:" + _settings.DumpToString());

            if (newSettings.Autorun)
            {
                Start();
            }
        }
    }
}
