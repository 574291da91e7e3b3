/*
 * Registers an advance payment for an order with the fiscal service and keeps a record of it for
 * the final invoice. A receipt matching the service's newest one ends the call with a null result.
 * A completion carrying an error code throws before anything is stored. Otherwise the request and
 * response are saved as a prepayment and checked for errors, the customer's NIF is attached to the
 * order, and the result is built from the completion.
 */
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.MivoZo.CashRegister.RegisterFactory;
using Brarovo.Front.Api.MivoZo.DAL.Entities;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;
using Brarovo.Front.Api.MivoZo.Extensions;
using Brarovo.Front.Api.MivoZo.Resources;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.MivoZo.CashRegister
{
    public partial class MivoZoCashRegister
    {
        private CashRegisterResult DoAdvancePayment(ChequeTask chequeTask, IOrder order, IOperationService operationService)
        {
            var trDto = TransactionFactory.CreatePrepayment(chequeTask, order);
            if (IsDuplicateOfLastTransaction(trDto))
            {
                return null;
            }

            PluginContext.Log.DebugInfo($"Start of advance payment for order #{chequeTask.OrderNumber} ({chequeTask.OrderId}).");

            var trDtoCompletion = APIService.Register(trDto);
            if (trDtoCompletion.TraC.Result.ErrorCode != null)
            {
                throw new DeviceException(
                    EfstaResources.AdvancePaymentErrorFormat,
                    chequeTask.OrderNumber, trDtoCompletion.TraC.Result.ErrorCode);
            }
            // Storing ahead of CheckError keeps the prepayment record even when that check throws.
            DbStorage.CreatePrepaymentTransaction(chequeTask.OrderId, new TransactionInfo(trDto, trDtoCompletion).SerializeToJson(true));

            APIService.CheckError(trDtoCompletion.TraC.Result);

            SaveNIF(chequeTask.CustomerDetailsInfo, order, operationService);

            return GetCashRegisterData(trDtoCompletion.TraC, trDto);
        }
    }
}
