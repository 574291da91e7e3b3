/*
 * Holds the device state, which is Stopped until Start runs.
 */
using Brarovo.Front.Api.Data.Device;

namespace Brarovo.Front.Api.MivoZo.CashRegister
{
    public sealed partial class MivoZoCashRegister
    {
        private State state = State.Stopped;
    }
}
