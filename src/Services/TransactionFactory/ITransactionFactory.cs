/*
 * Builds the Transaction objects for each register event: a session opened by a cashier or closed,
 * an order or prepayment from a cheque task, a payment of a given amount, a refund from stored
 * transaction info, and a custom document printed by a cashier.
 */
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.MivoZo.DAL.Entities;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;

namespace Brarovo.Front.Api.MivoZo.Services.TransactionFactory
{
    internal interface ITransactionFactory
    {
        Transaction CreateCafeSessionClosed();

        Transaction CreateCafeSessionOpened(IUser cashier);

        Transaction CreateOrder(ChequeTask chequeTask, IOrder order);

        Transaction CreatePayment(decimal paymentAmount);

        Transaction CreatePrepayment(ChequeTask chequeTask, IOrder order);

        Transaction CreateRefund(ChequeTask chequeTask, TransactionInfo transactionInfo);

        Transaction PrintCustomDocument(IUser cashier);
    }
}
