/*
 * Refunds an order's stored payment through the fiscal service. The stored payment is looked up
 * under the task's order. For an order of a closed shift, it is looked up under the order recorded
 * for the task, and otherwise under the order named by StornedOrderId. With none found the refund
 * fails. The refund receipt is built from that stored transaction, registered and checked, then
 * the stored payment is removed and the customer's NIF is saved.
 */
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.MivoZo.CashRegister.RegisterFactory;
using Brarovo.Front.Api.MivoZo.DAL.Entities;
using Brarovo.Front.Api.MivoZo.Extensions;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.MivoZo.Resources;
using Brarovo.Front.Api.Data.Security;
using System;

namespace Brarovo.Front.Api.MivoZo.CashRegister
{
    partial class MivoZoCashRegister
    {
        private CashRegisterResult DoRefund(ChequeTask chequeTask, IViewManager viewManager, IOperationService operationService)
        {
            PluginContext.Log.DebugInfo($"Start of payment return for order #{chequeTask.OrderNumber} ({chequeTask.OrderId}).");

            var orderId = chequeTask.OrderId;
            var order = PluginContext.Operations.TryGetOrderById(orderId);
            // An order that is no longer found is looked up through the custom data saved under
            // PastOrderId_ plus the task ID; if that is empty, the task's order ID is kept.
            if (order is null)
            {
                var pastOrderId = PluginContext.Operations.TryGetCustomData($"PastOrderId_{chequeTask.Id}");

                if (!string.IsNullOrEmpty(pastOrderId))
                {
                    PluginContext.Log.DebugInfo("Order from closed shift #" + pastOrderId + ".");
                    orderId = new Guid(pastOrderId);
                }
            }

            PaymentTransactionEntityItem paymentTransactionEntity = DbStorage.GetPaymentTransaction(orderId);
            if (paymentTransactionEntity is null)
            {
                // The storno fallback applies only when the order is still found and nothing is
                // stored under the resolved ID.
                if(order is not null)
                {
                    if(order.StornedOrderId != null)
                    {
                        paymentTransactionEntity = DbStorage.GetPaymentTransaction((Guid)order.StornedOrderId);
                    }
                }
            }
            if (paymentTransactionEntity is null)
            {
                PluginContext.Log.DebugError($"There is no stored transaction to return payment of order #{chequeTask.OrderNumber} ({chequeTask.OrderId}).");
                throw new DeviceException($"There is no stored transaction to return payment of order #{chequeTask.OrderNumber} ({chequeTask.OrderId}).");
            }
            var transactionInfo = paymentTransactionEntity.TransactionInfo.TryDeserialize<TransactionInfo>(logJson: true);
            // The refund is built from the stored request and response, not from the current
            // order, which may be null here.
            var trDto = TransactionFactory.CreateRefund(chequeTask, transactionInfo);
            var trDtoCompletion = APIService.Register(trDto);
            APIService.CheckError(trDtoCompletion.TraC.Result);
            // Removes the transaction under the id it was found under, which for an order of a
            // closed shift or a storno differs from the task's order id.
            DbStorage.RemovePaymentTransaction(paymentTransactionEntity.OrderId);
            
            // The order passed on may be null for an order of a closed shift.
            SaveNIF(chequeTask?.CustomerDetailsInfo, order, operationService);

            return GetCashRegisterData(trDtoCompletion.TraC, trDto);
        }
    }
}
