/*
 * Exception that carries only an order Guid, set once in the constructor; no message is passed to
 * the base Exception.
 */
using System;

namespace Brarovo.Front.Api.MivoZo.EfstaProtocol.Exceptions
{
    internal class TransactionNotFoundException : Exception
    {
        public Guid OrderId { get; private set; }

        public TransactionNotFoundException(Guid orderId)
        {
            OrderId = orderId;
        }
    }
}
