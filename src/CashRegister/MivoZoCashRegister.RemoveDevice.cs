/*
 * Removing the device stops it, which records the stop audit and leaves the device Stopped.
 */
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.MivoZo.Extensions;

namespace Brarovo.Front.Api.MivoZo.CashRegister
{
    public sealed partial class MivoZoCashRegister
    {
        public void RemoveDevice()
        {
            PluginContext.Log.StartMethod();
            Stop();
        }
    }
}
