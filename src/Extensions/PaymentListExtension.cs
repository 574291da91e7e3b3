using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Brarovo.Front.Api.MivoZo.Extensions
{
    /// <summary>
    /// Provides extensions for List<Payment>.
    /// </summary>
    internal static class PaymentListExtension
    {
        /// <summary>
        /// Get payment list.
        ///</summary>
        /// <param name="p">ChequePayments</param>
        /// <param name="OnEmptyPaymentRegisterId">method</param>
        /// <param name="IsCash">bool</param>
        /// <returns>List<Payment></returns>
        public static List<Payment> GetPaymentsList(this List<ChequePayment> p, Func<string, string> OnEmptyPaymentRegisterId, bool IsCash = false)
        {
            // One Payment per cheque payment, in the same order; an empty list gives an empty
            // list.
            return p.Select(cp => new Payment
            {
                PaymentGroup = string.IsNullOrEmpty(cp.PaymentRegisterId) ? OnEmptyPaymentRegisterId(cp.Name) : cp.PaymentRegisterId,
                Description = cp.Name,
                Amount = cp.Sum.ToMoneyString(),
                IsCash = IsCash
            }).ToList();
        }
    }
}
