/*
 * Builds the fiscal position lines for an order. It rejects surcharges it does not allow, turns
 * each non-deleted item into lines through the item factory for that item's kind, and appends
 * service-charge lines. It then numbers every line, inserts each item's discount line right after
 * the line it changes, and adds one tip line at the end. A tax-group resolver is built once per
 * call from the tax manager for the current device id and shared by all these steps. The
 * prepayment methods reuse these lines to split an advance amount across tax groups and later to
 * reverse it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.MivoZo.CashRegister.RegisterFactory;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;
using Brarovo.Front.Api.MivoZo.Extensions;
using Brarovo.Front.Api.MivoZo.Resources;
using Brarovo.Front.Api.MivoZo.Services.TransactionFactory.ItemFactory;

namespace Brarovo.Front.Api.MivoZo.Services.TransactionFactory
{
    internal class PositionLineFactory : IPositionLineFactory, IDisposable
    {
        private const string DefaultTipsTaxGroup = "E";
        private const string ServiceNTAKCode = "4002";
        private const string ServiceChargeName = "Felszolgálási díj";

        private readonly IItemFactory<IOrderCompoundItem> _compoundPositionFactory;
        private readonly IItemFactory<IOrderProductItem> _orderProductPositionFactory;
        private readonly IItemFactory<IOrderServiceItem> _servicePositionFactory;
        private readonly IEfstaFactory _efstaFactory;
        private readonly ITaxManager _taxManager;
        private readonly IDisposable _subscription;
        /// <summary>
        /// Name prefix that marks a discount type as a service charge; starts from the default
        /// setting and is replaced whenever the settings change.
        /// </summary>
        private string _serviceChargeName = FRSettings.DefaultServiceChargeName.Value;

        public PositionLineFactory(IEfstaFactory efstaFactory, ITaxManager taxManager, IItemFactory<IOrderCompoundItem> compoundPositionFactory, IItemFactory<IOrderProductItem> orderProductPositionFactory, IItemFactory<IOrderServiceItem> servicePositionFactory)
        {
            _efstaFactory = efstaFactory;
            _taxManager = taxManager;
            _compoundPositionFactory = compoundPositionFactory;
            _orderProductPositionFactory = orderProductPositionFactory;
            _servicePositionFactory = servicePositionFactory;
            // The handler only swaps the prefix, falling back to the default when the new settings
            // carry none, so lines built after a change match by the new name.
            _subscription = _efstaFactory.SettingsChanged.Subscribe(settings => { _serviceChargeName = settings.ServiceChargeName?.Value ?? FRSettings.DefaultServiceChargeName.Value; });
        }

        public void Dispose()
        {
            // Ends the settings subscription so the handler stops updating this instance.
            _subscription?.Dispose();
        }

        public IEnumerable<PositionLine> GetPositionLines(IOrder order)
        {
            // A negative DiscountSum is a surcharge; any that is neither a rounding adjustment nor
            // a discount type whose name starts with the trimmed service-charge prefix aborts the
            // whole order.
            if (order.AppliedDiscounts.Where(d => d.DiscountSum < 0 && !d.Discount.DiscountType.Name.StartsWith(_serviceChargeName.Trim()) && !d.IsRounding).Any())
                throw new NotSupportedException(EfstaResources.SurchargesNotAllowed);
            // Resolved once and passed to every item factory and to the service-charge lines, so
            // the device's tax mapping is read once per order.
            var getTaxGroup = _taxManager.CreateTaxGroupResolver(_efstaFactory.DeviceId);
            var positionLines = new List<PositionLine>();
            foreach (var item in order.Items.Where(item => !item.Deleted))
            {
                positionLines.AddRange(GetPositions(item, getTaxGroup));
            }

            // Service charges follow all item lines, so they are numbered after the items.
            positionLines.AddRange(AddServiceCharge(order, getTaxGroup));
            var index = 0;

            var discountList = new List<PositionLine>();
            foreach (var position in positionLines)
            {
                // Numbers are 1-based strings given in list order; this overwrites the empty
                // number that service-charge lines are created with.
                position.PositionNumber = (++index).ToString();
                decimal itemDiscountSum = 0;
                // Only positive, non-rounding discounts count, and their shares for this line's
                // ItemId are summed across all applied discounts; for example, shares of 100 and
                // 50 on one item give a single discount line of 150.
                foreach (var appliedDiscount in order.AppliedDiscounts.Where(d => d.DiscountSum > 0 && !d.IsRounding))
                {
                    itemDiscountSum += appliedDiscount.DiscountSumByOrderItemId.Where(i => i.Key == position.ItemId).Sum(d => d.Value);
                }

                if (itemDiscountSum != 0)
                {
                    // The discount line copies its position's number so it can be placed after it
                    // below, and the position's own amount is the base for its percent.
                    discountList.Add(CreateDiscountLine(position.PositionNumber, itemDiscountSum, position.Amount.FromMoneyStringToDecimal()));
                }
            }

            foreach (var discount in discountList)
            {
                // FindIndex finds the first line with this number, which is the position itself
                // because its discount goes in after it, so each discount ends up directly behind
                // its position.
                var index2 = positionLines.FindIndex(p => p.PositionNumber == discount.PositionNumber);
                positionLines.Insert(index2 + 1, discount);
            }

            // The tip line is added after numbering and so carries no position number.
            var tipsLine = AddTips(order);
            if (tipsLine != null)
            {
                positionLines.Add(tipsLine);
            }

            return positionLines;
        }

        private IEnumerable<PositionLine> AddServiceCharge(IOrder order, Func<IProduct, string> getTaxGroup)
        {
            // Uses the same prefix rule as the surcharge check, so these are the negative sums
            // that check lets through.
            var serviceCharge = order.AppliedDiscounts.Where(d => d.DiscountSum < 0 && d.Discount.DiscountType.Name.StartsWith(_serviceChargeName.Trim()));
            if (serviceCharge == null)
                yield break;
            foreach (var charge in serviceCharge)
            {
                // The tax group comes from the product of the first item the charge is spread
                // over; a charge whose item is not in the order yields no line.
                var item = order.Items.FirstOrDefault(p => p.Id == charge.DiscountSumByOrderItemId.First().Key);
                if (item == null)
                    continue;
                var product = item.GetProduct();
                var taxGroup = getTaxGroup(product);
                // The description is always the fixed constant, not the configured prefix, and the
                // amount is made positive because the charge is stored as a negative discount.
                yield return CreateServiceSurchargeLine(ServiceChargeName, Math.Abs(charge.DiscountSum), taxGroup);
            }
        }

        public List<PositionLine> GetPrepaymentPositionLines(IOrder order, decimal prepaymentAmount)
        {
            // Only Pos lines are split, so discount and tip lines are left out while
            // service-charge lines, typed Pos, are included; the surcharge check in
            // GetPositionLines also applies here.
            var positionsToAdjust = GetPositionLines(order).Where(p => p.Type == PositionType.Pos).ToList();
            var totalAmount = positionsToAdjust.Sum(p => p.Amount.FromMoneyStringToDecimal());

            if (positionsToAdjust.Count == 0 || totalAmount == 0)
                throw new NotSupportedException(EfstaResources.PrepaymentRequiresItems);

            // Gross amount per tax group, which sets each group's share of the prepayment.
            var taxGroups = positionsToAdjust.GroupBy(p => p.TaxGroup)
                .Select(g => (taxGroup: g.Key, sum: g.Sum(p => p.Amount.FromMoneyStringToDecimal()))).ToList();

            var result = new List<PositionLine>();
            decimal remaining = 0;
            for (var i = 0; i < taxGroups.Count; ++i)
            {
                // Every group but the last gets its rounded share and the last takes the
                // remainder, so the lines add up exactly to prepaymentAmount; for example, 100
                // over A=300 and B=700 gives A=30 and B=70.
                var amount = i == taxGroups.Count - 1
                    ? prepaymentAmount - remaining
                    : Math.Round(prepaymentAmount * taxGroups[i].sum / totalAmount, 2);
                remaining += amount;

                result.Add(new PositionLine
                {
                    Type = PositionType.Pos,
                    PositionSubType = PositionType.Adv,
                    PositionNumber = (i + 1).ToString(),
                    Description = EfstaResources.Prepayment,
                    TaxGroup = taxGroups[i].taxGroup,
                    Amount = amount.ToMoneyString()
                });
            }

            return result;
        }

        /// <summary>
        /// Reverses advance lines: one negative line per tax group, numbered on from
        /// startingPositionNumber; for example, A 30 and B 70 with a start of 3 give position 4 at
        /// -30 and position 5 at -70.
        /// </summary>
        public List<PositionLine> CreatePrepaymentResolutionLines(IEnumerable<PositionLine> advanceLines, int startingPositionNumber)
        {
            var index = startingPositionNumber;

            return advanceLines.GroupBy(p => p.TaxGroup).Select(g => new PositionLine
            {
                Type = PositionType.Pos,
                PositionSubType = PositionType.Adv,
                PositionNumber = (++index).ToString(),
                Description = EfstaResources.Prepayment,
                TaxGroup = g.Key,
                Amount = (-g.Sum(p => p.Amount.FromMoneyStringToDecimal())).ToMoneyString()
            }).ToList();
        }

        private PositionLine AddTips(IOrder order)
        {
            // All donations are summed, and a zero or negative total produces no tip line.
            var tipsAmount = order.Donations.Sum(d => d.Sum);

            if (tipsAmount <= 0)
                return null;

            // The tax group is the tax manager's tips item, or the constant when it has none.
            return new PositionLine
            {
                Amount = tipsAmount.ToMoneyString(),
                Description = EfstaResources.Tips,
                TaxGroup = _taxManager.TipsTaxItem?.TaxId ?? DefaultTipsTaxGroup,
                Type = PositionType.Tip
            };
        }

        private PositionLine CreateDiscountLine(string refNum, Decimal discountSum, Decimal orderEntryCost, string discountName = null)
        {
            // With no name given, the sign picks the label: a positive sum is a discount,
            // otherwise an increase.
            var discName = discountName ?? (discountSum > 0 ? EfstaResources.Discount : EfstaResources.Increase);
            // The amount is negated and rounded to whole units, and the percent is taken against
            // the position cost; a discount of 150 on 1000 gives amount -150 and percent -15.
            return new PositionLine
            {
                Type = PositionType.Mod,
                PositionNumber = refNum,
                Description = discName,
                Amount = Math.Round(-discountSum, 0, MidpointRounding.AwayFromZero).ToMoneyString(),
                Percent = ((-discountSum / orderEntryCost) * 100).ToMoneyString()
            };
        }

        private PositionLine CreateServiceSurchargeLine(string surchargeName, Decimal serviceChargeSum, string taxGroup)
        {
            // The empty number is replaced when GetPositionLines numbers the lines.
            return new PositionLine()
            {
                Type = PositionType.Pos,
                PositionSubType = PositionType.Svc,
                PositionNumber = string.Empty,
                Description = surchargeName,
                Amount = Math.Round(serviceChargeSum, 0, MidpointRounding.AwayFromZero).ToMoneyString(),
                TaxGroup = taxGroup,
                NtakCode = ServiceNTAKCode
            };
        }

        private IEnumerable<PositionLine> GetPositions(IOrderRootItem item, Func<IProduct, string> getTaxGroup)
        {
            // Dispatches on the item's runtime kind; any other kind throws and aborts building the
            // whole order.
            switch (item)
            {
                case IOrderProductItem orderProductItem:
                    return _orderProductPositionFactory.FromOrderItem(orderProductItem, getTaxGroup);
                case IOrderCompoundItem compoundProductItem:
                    return _compoundPositionFactory.FromOrderItem(compoundProductItem, getTaxGroup);
                case IOrderServiceItem serviceProductItem:
                    return _servicePositionFactory.FromOrderItem(serviceProductItem, getTaxGroup);
                default:
                    throw new NotSupportedException($"{item.GetType().Name} not supported.");
            }
        }
    }
}
