/*
 * Reports the device state together with a localized status text for starting, running or stopped,
 * and the current settings.
 */
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.MivoZo.Extensions;
using Brarovo.Front.Api.MivoZo.Resources;

namespace Brarovo.Front.Api.MivoZo.CashRegister
{
    sealed partial class MivoZoCashRegister
    {
        public DeviceInfo GetDeviceInfo()
        {
            PluginContext.Log.StartMethod();
            // Any other state, such as Stopping, gets an empty comment.
            var comment = state switch
            {
                Data.Device.State.Starting => EfstaResources.StatusStarting,
                Data.Device.State.Running => EfstaResources.StatusRunning,
                Data.Device.State.Stopped => EfstaResources.StatusStopped,
                _ => string.Empty
            };
            return new DeviceInfo()
            {
                State = state,
                Comment = comment,
                Settings = _settings,
            };
        }
    }
}
