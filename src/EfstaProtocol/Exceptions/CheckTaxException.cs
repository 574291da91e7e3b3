/*
 * Exception type that carries only a caller-supplied message and adds no fields of its own.
 */
using System;

namespace Brarovo.Front.Api.MivoZo.EfstaProtocol.Exceptions
{
    internal class CheckTaxException : Exception
    {
        public CheckTaxException(string message) : base(message)
        {
        }
    }
}
