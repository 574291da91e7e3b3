/*
 * Registers nothing with the service for a bill cheque and returns the current drawer and session
 * data.
 */
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.MivoZo.CashRegister
{
    public sealed partial class MivoZoCashRegister
    {
        public CashRegisterResult DoBillCheque(BillTask billTask, IViewManager viewManager)
        {
            return GetCashRegisterData();
        }
    }
}
