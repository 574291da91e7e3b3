/*
 * Returns a new, default register status; the task is not read.
 */
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.MivoZo.Extensions;
using Brarovo.Front.Api.Data.Device.Results;

namespace Brarovo.Front.Api.MivoZo.CashRegister
{
    sealed partial class MivoZoCashRegister
    {
        public CashRegisterStatus GetCashRegisterStatus(GetCashRegisterStatusTask task)
        {
            PluginContext.Log.StartMethod();
            return new CashRegisterStatus();
        }
    }
}
