/*
 * Builds receipt transactions: session open and close markers, cash payments, custom documents,
 * sales, prepayments and refunds. Sales, prepayments and refunds share one shape. Their lines come
 * from the position-line factory or from a stored transaction, and the total is the sum of the
 * line amounts. Payments are then built from the cheque task, with a change line when more was
 * paid than owed. Refunds also call InvertTransaction and then recompute the total and tax array
 * through the tax manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.MivoZo.DAL.Entities;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;
using Brarovo.Front.Api.MivoZo.Extensions;
using Brarovo.Front.Api.MivoZo.Resources;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.MivoZo.Services.TransactionFactory
{
    internal sealed class TransactionFactory : ITransactionFactory
    {
        private readonly IPositionLineFactory _positionLineFactory;
        private readonly ITaxManager _taxManager;

        public TransactionFactory(IPositionLineFactory positionLineFactory, ITaxManager taxManager)
        {
            _positionLineFactory = positionLineFactory;
            _taxManager = taxManager;
        }

        /// <summary>
        /// A null cashier leaves the operator fields null instead of failing.
        /// </summary>
        public Transaction CreateCafeSessionOpened(IUser cashier)
        {
            return new Transaction
            {
                SimpleReceipt = new SimpleReceipt
                {
                    NonFiscalSigned = "INI",
                    DateTime = DateTime.Now.ToSortableString(),
                    OperatorId = cashier?.Code,
                    OperatorName = cashier?.Name
                }
            };
        }

        /// <summary>
        /// Only the marker is set; this receipt has no date, operator or payments.
        /// </summary>
        public Transaction CreateCafeSessionClosed()
        {
            return new Transaction
            {
                SimpleReceipt = new SimpleReceipt
                {
                    NonFiscalSigned = "Z"
                }
            };
        }

        /// <summary>
        /// Produces one payment with the fixed description Cash and the given amount.
        /// </summary>
        public Transaction CreatePayment(decimal paymentAmount)
        {
            return new Transaction
            {
                SimpleReceipt = new SimpleReceipt
                {
                    NonFiscalSigned = "Pay",
                    Payments = new List<Payment>
                    {
                        new Payment
                        {
                            Description = "Cash",
                            Amount = paymentAmount.ToMoneyString()
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Positions and total come from the order's own lines. Payments and customer data are then
        /// added from the cheque task, and FillCustomerData may throw on an invalid tax number.
        /// </summary>
        public Transaction CreateOrder(ChequeTask chequeTask, IOrder order)
        {
            Transaction result = GetTransactionPrototype(order);

            result.SimpleReceipt.Payments = GetPayments(chequeTask, order);
            result.SimpleReceipt.CustomerData = FillCustomerData(chequeTask?.CustomerDetailsInfo);

            return result;
        }

        public Transaction CreatePrepayment(ChequeTask chequeTask, IOrder order)
        {
            // Unlike CreateOrder, the lines are built for the cheque's ResultSum, not from the
            // order's items.
            List<PositionLine> positions = _positionLineFactory.GetPrepaymentPositionLines(order, chequeTask.ResultSum);
            Transaction result = GetTransactionPrototype(
                positions,
                $"{order.GetFriendlyName()} {order.Number}");

            result.SimpleReceipt.Payments = GetPayments(chequeTask, order);
            result.SimpleReceipt.CustomerData = FillCustomerData(chequeTask?.CustomerDetailsInfo);

            return result;
        }

        public Transaction CreateRefund(ChequeTask chequeTask, TransactionInfo transactionInfo)
        {
            // If the order still exists, its current lines are rebuilt. Otherwise the lines come
            // from the stored transaction, cut down to the refunded sales.
            IOrder originalOrder = PluginContext.Operations.TryGetOrderById(chequeTask.OrderId);

            Transaction result;

            if (originalOrder != null)
            {
                result = GetTransactionPrototype(originalOrder);
            }
            else
            {
                result = GetRefundTransactionFromOriginal(chequeTask, transactionInfo);
            }

            result.SimpleReceipt.Payments = GetPayments(chequeTask, originalOrder);
            // Customer data comes from the stored transaction info, not from the cheque task as in
            // sales.
            result.SimpleReceipt.CustomerData = transactionInfo.CustomerData;

            result.InvertTransaction(transactionInfo);

            // The total and taxes are recomputed after InvertTransaction, so they follow the
            // positions as it leaves them and replace the total the prototype set.
            decimal sum = result.SimpleReceipt.Positions.Sum(p => p.Amount.FromMoneyStringToDecimal());
            result.SimpleReceipt.Total = sum.ToMoneyString();
            result.SimpleReceipt.TaxArray = _taxManager.GetTaxes(result.SimpleReceipt.Positions, sum);

            return result;
        }

        /// <summary>
        /// Sets NonFiscal rather than NonFiscalSigned, with date and operator as on the
        /// session-open receipt.
        /// </summary>
        public Transaction PrintCustomDocument(IUser cashier)
        {
            return new Transaction
            {
                SimpleReceipt = new SimpleReceipt
                {
                    NonFiscal = "X",
                    DateTime = DateTime.Now.ToSortableString(),
                    OperatorId = cashier?.Code,
                    OperatorName = cashier?.Name
                }
            };
        }

        private Transaction GetTransactionPrototype(IOrder order)
        {
            IEnumerable<PositionLine> positions = _positionLineFactory.GetPositionLines(order);

            return GetTransactionPrototype(positions, $"{order.GetFriendlyName()} {order.Number}");
        }

        /// <summary>
        /// Total sums the Amount of every line, so a product at 20.00 with a 2.00 modifier gives
        /// 22.00. PositionsCount counts only lines whose Type is Pos.
        /// </summary>
        private Transaction GetTransactionPrototype(IEnumerable<PositionLine> positions, string transactionPoint)
        {
            return new Transaction
            {
                SimpleReceipt = new SimpleReceipt
                {
                    DateTime = DateTime.Now.ToSortableString(),
                    Total = positions.Sum(p => p.Amount.FromMoneyStringToDecimal()).ToMoneyString(),
                    TransactionPoint = transactionPoint,
                    Positions = positions.ToList(),
                    PositionsCount = positions.Count(p => p.Type == PositionType.Pos)
                }
            };
        }

        /// <summary>
        /// Payments are listed cash first, then card, then any change line. The card callback
        /// throws PaymentActionFailedException naming the payment, so any card payment for which
        /// GetPaymentsList calls it stops the whole receipt.
        /// </summary>
        private List<Payment> GetPayments(ChequeTask chequeTask, IOrder order)
        {
            List<Payment> payments = new List<Payment>();

            payments.AddRange(chequeTask.CashPayments.GetPaymentsList(
                paymentName => "cash",
                true));
            payments.AddRange(chequeTask.CardPayments.GetPaymentsList(
                paymentName => throw new PaymentActionFailedException(string.Format(EfstaResources.PaymentRegisterIdRequired, paymentName)),
                false));
            AddChange(chequeTask, payments, order);

            return payments;
        }

        private void AddChange(ChequeTask chequeTask, List<Payment> payments, IOrder order)
        {
            // Change is everything paid, minus the cheque total, minus the order's donations. For
            // example, cash 50, card 0, ResultSum 42 and donations 3 give 5, which is added as a
            // cash payment of -5. A null order or donation list counts as no donations.
            decimal change = chequeTask.CashPayments.Sum(
                                 p => p.Sum) + chequeTask.CardPayments.Sum(
                                 p => p.Sum) - chequeTask.ResultSum - (order?.Donations?.Sum(
                                 d => d.Sum) ?? 0);

            if (change <= 0)
                return;
            payments.Add(new Payment
            {
                Amount = (-change).ToMoneyString(),
                Description = EfstaResources.Change,
                IsCash = true,
                PaymentGroup = "change"
            });
        }

        private CustomerData FillCustomerData(OrganizationDetailsInfo customerDetailsInfo)
        {
            if (customerDetailsInfo == null)
                return null;

            // Only a null code skips the check; a code that trims to empty is still passed to
            // CheckTaxPayerNum.
            string tin = customerDetailsInfo.Code?.Trim();
            if (tin != null)
            {
                bool isValidSpanishNif = OrderManager.CheckTaxPayerNum(tin);

                // A failing tax number throws PaymentActionFailedException and stops the receipt
                // build.
                if (!isValidSpanishNif)
                    throw new PaymentActionFailedException(EfstaResources.InvalidNIF);
            }

            return new()
            {
                Address = customerDetailsInfo.Address,
                Postal = customerDetailsInfo.FullAddressIndex,
                City = customerDetailsInfo.FullAddressCity,
                Name = customerDetailsInfo.Name,
                VAT = tin,
                Country = customerDetailsInfo.FullAddressCountry
            };
        }

        private static Transaction GetRefundTransactionFromOriginal(ChequeTask chequeTask, TransactionInfo transactionInfo)
        {
            // The stored transaction is round-tripped through JSON to get a fresh Transaction to
            // edit. A missing TransactionData throws InvalidOperationException.
            Transaction transaction = (transactionInfo.TransactionData ?? throw new InvalidOperationException()).SerializeToJson().TryDeserialize<Transaction>();
            List<PositionLine> refundPositions = new List<PositionLine>();

            // Each sale is matched to the first original line with exactly the same description. A
            // sale with no match throws, so a renamed product cannot be refunded this way.
            foreach (ChequeSale sale in chequeTask.Sales)
            {
                // When names repeat, each sale takes its own copy of the first matching line, and
                // the grouping below merges the entries.
                PositionLine position = (transaction.SimpleReceipt.Positions.FirstOrDefault(x => x.Description.Equals(sale.Name))
                                        ?? throw new InvalidOperationException($"Position '{sale.Name}' not found in original transaction."))
                                        .SerializeToJson(logJson: false).TryDeserialize<PositionLine>(logJson: false);

                // The line's amount, quantity and ResultSum are replaced by the sale's values; a
                // null Sum or Amount throws at .Value.
                position.Amount = sale.Sum.Value.ToMoneyString();
                position.Quantity = sale.Amount.Value.ToQuantityString();

                position.ResultSum = sale.Sum.Value;

                refundPositions.Add(position);
            }

            IEnumerable<IGrouping<string, PositionLine>> positionsByDescription = refundPositions.GroupBy(p => p.Description);

            // Lines with the same description are merged by summing Amount, Quantity and
            // ResultSum, and Price and TaxGroup are taken from the first. For example, sales of
            // 2.00 and 3.00 with quantities 1 and 1.5 become one line of 5.00 and 2.5.
            transaction.SimpleReceipt.Positions = positionsByDescription.Select(
                p => new PositionLine
                {
                    Description = p.Key,
                    Amount = p.Sum(f => f.Amount.FromMoneyStringToDecimal()).ToMoneyString(),
                    Quantity = p.Sum(f => f.Quantity.FromQuantityStringToDecimal()).ToQuantityString(),
                    ResultSum = p.Sum(f => f.ResultSum),
                    Price = p.First().Price,
                    TaxGroup = p.First().TaxGroup
                }).ToList();
            transaction.SimpleReceipt.PositionsCount = refundPositions.Count;
            // The date is reset to now, so the refund carries its own time.
            transaction.SimpleReceipt.DateTime = DateTime.Now.ToSortableString();

            return transaction;
        }
    }
}
