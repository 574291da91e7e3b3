/*
 * Single check that decides whether a cheque task's operation succeeded, given that operation's
 * data context.
 */
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Devices;

namespace Brarovo.Front.Api.MivoZo.Services.CashState
{
    internal interface ICashStateManager
    {
        bool IsChequeOperationSuccessful(ChequeTask chequeTask, IOperationDataContext operationDataContext);
    }
}
