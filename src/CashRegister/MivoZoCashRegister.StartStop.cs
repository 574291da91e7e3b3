/*
 * Moves the device between states and records an audit on each start and stop. Start passes
 * through Starting to Running, and only Running lets operations pass CheckState.
 */
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.MivoZo.CashRegister.RegisterFactory;
using Brarovo.Front.Api.MivoZo.EfstaProtocol;
using Brarovo.Front.Api.MivoZo.Extensions;

namespace Brarovo.Front.Api.MivoZo.CashRegister
{
    sealed partial class MivoZoCashRegister
    {
        public void Start()
        {
            PluginContext.Log.StartMethod();
            state = State.Starting;

            try
            {
                PluginContext.Log.DebugInfo("PosInfo:" + DeviceId.GetPosInfoStr());
            }
            catch (System.Exception)
            {
                // A failure while logging the POS info stops the device, leaving it Stopped,
                // before the error propagates.
                Stop();
                throw;
            }
            OnSettingsChanged?.Invoke(new FRSettings(_settings));

            CachedAPIRequestService.RegisterAudit(AuditEvent.CashRegisterStarted, null);
            state = State.Running;
        }

        public void Stop()
        {
            PluginContext.Log.StartMethod();
            state = State.Stopping;

            CachedAPIRequestService.RegisterAudit(AuditEvent.CashRegisterStopped, null);
            state = State.Stopped;
        }
    }
}
