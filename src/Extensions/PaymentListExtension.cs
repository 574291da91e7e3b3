/*
 * Turns each cheque payment into a protocol Payment DTO. Amounts go through ToMoneyString, so they
 * always have two decimals in invariant culture, and every entry from one call gets the same cash
 * flag.
 */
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
        /// <param name="chequePayments">ChequePayments</param>
        /// <param name="onEmptyPaymentRegisterId">method</param>
        /// <param name="isCash">bool</param>
        /// <returns>List<Payment></returns>
        public static List<Payment> GetPaymentsList(this List<ChequePayment> chequePayments, Func<string, string> onEmptyPaymentRegisterId, bool isCash = false)
        {
            // When PaymentRegisterId is null or empty, the group comes from the caller's callback,
            // given the payment name. For example, Sum 12.5 becomes Amount "12.50".
            return chequePayments.Select(cp => new Payment
            {
                PaymentGroup = string.IsNullOrEmpty(cp.PaymentRegisterId) ? onEmptyPaymentRegisterId(cp.Name) : cp.PaymentRegisterId,
                Description = cp.Name,
                Amount = cp.Sum.ToMoneyString(),
                IsCash = isCash
            }).ToList();
        }
    }
}
