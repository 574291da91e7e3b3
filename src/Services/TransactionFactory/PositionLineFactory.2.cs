/*
 * Turns an order into the fiscal position lines of a receipt. Each non-deleted item becomes one or
 * more lines through the item factory that matches its runtime type, and a per-device tax group
 * resolver from the tax manager is passed along. Lines are numbered, and each is followed by a
 * discount line where positive discounts fall on it. A service charge line and a tips line may
 * then be added at the end. Prepayment helpers split an advance amount across tax groups and later
 * reverse it, and a settings subscription keeps the service charge name current until Dispose is
 * called.
 */
namespace Brarovo.Front.Api.MivoZo.Services.TransactionFactory
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Data.Assortment;
    using Data.Orders;
    using Extensions;
    using CashRegister.RegisterFactory;
    using EfstaProtocol.DTO;
    using Resources;
    using ItemFactory;

    internal class PositionLineFactory : IPositionLineFactory
    {
        /// <summary>
        /// Tax group used for the tips line when the tax manager has no tips tax item.
        /// </summary>
        private const string DefaultTipsTaxGroup = "E";

        private readonly IItemFactory<IOrderCompoundItem> _compoundPositionFactory;
        private readonly IItemFactory<IOrderProductItem> _orderProductPositionFactory;
        private readonly IItemFactory<IOrderServiceItem> _servicePositionFactory;
        private readonly ITaxManager _taxManager;
        private readonly IEfstaFactory _efstaFactory;
        private readonly IDisposable _subscription;

        /// <summary>
        /// Compared trimmed against discount type names to recognise the service charge; replaced
        /// whenever the settings subscription fires.
        /// </summary>
        private string _serviceChargeName = FRSettings.DefaultServiceChargeName.Value;

        public PositionLineFactory(
            IEfstaFactory efstaFactory,
            ITaxManager taxManager,
            IItemFactory<IOrderCompoundItem> compoundPositionFactory,
            IItemFactory<IOrderProductItem> orderProductPositionFactory,
            IItemFactory<IOrderServiceItem> servicePositionFactory)
        {
            _efstaFactory = efstaFactory;
            _taxManager = taxManager;
            _compoundPositionFactory = compoundPositionFactory;
            _orderProductPositionFactory = orderProductPositionFactory;
            _servicePositionFactory = servicePositionFactory;

            // A settings change without a service charge name resets the name to the default
            // rather than keeping the previous one.
            _subscription = efstaFactory.SettingsChanged.Subscribe(settings =>
                _serviceChargeName = settings.ServiceChargeName?.Value ?? FRSettings.DefaultServiceChargeName.Value);
        }

        public void Dispose()
        {
            // Ends the settings subscription so later settings changes no longer reach this
            // instance.
            _subscription?.Dispose();
        }

        public IEnumerable<PositionLine> GetPositionLines(IOrder order)
        {
            // Negative discounts are surcharges and are rejected, except the configured service
            // charge and rounding entries; the name is compared trimmed here and further down.
            if (order.AppliedDiscounts.Where(d => d.DiscountSum < 0 && d.Discount.DiscountType.Name != _serviceChargeName.Trim() && !d.IsRounding).Any())
                throw new NotSupportedException(EfstaResources.SurchargesNotAllowed);

            // The resolver is created once per call, so all items of the order use the same
            // device's tax mapping.
            var getTaxGroup = _taxManager.CreateTaxGroupResolver(_efstaFactory.DeviceId);

            var positions = new List<PositionLine>();

            foreach (var item in order.Items.Where(item => !item.Deleted))
            {
                positions.AddRange(GetPositions(item, getTaxGroup));
            }

            var positionCounter = 0;
            var discounts = new List<PositionLine>();
            foreach (var position in positions)
            {
                // Numbers run 1, 2, 3 over item lines only; discount lines later reuse the number
                // of the line they reduce.
                position.PositionNumber = (++positionCounter).ToString();

                var discountOnPosition = 0m;
                // Adds up every positive, non-rounding discount share stored under this line's
                // item id, e.g. 5 and 3 from two discounts give 8.
                foreach (var discount in order.AppliedDiscounts.Where(d => d.DiscountSum > 0 && !d.IsRounding))
                    discountOnPosition +=
                        discount.DiscountSumByOrderItemId.Where(i => i.Key == position.ItemId).Select(d => d.Value).Sum();

                // Discount lines are collected first and inserted after the loop, because
                // inserting into positions while enumerating it would throw.
                if (discountOnPosition != 0)
                    discounts.Add(CreateDiscountLine(position.PositionNumber, discountOnPosition, position.Amount.FromMoneyStringToDecimal()));
            }

            foreach (var discount in discounts)
            {
                // The first line with this number is the item line itself, since each discount
                // line is placed after the line it shares a number with; the discount goes
                // directly below it.
                var discountLineIndex = positions.FindIndex(p => p.PositionNumber == discount.PositionNumber);
                positions.Insert(discountLineIndex + 1, discount);
            }

            // Only the first service charge entry is used; its line refers to "*" and takes its
            // percent from the order's full sum.
            var discountAccountInfo = order.AppliedDiscounts
                .Where(d => d.Discount.DiscountType.Name == _serviceChargeName.Trim()).FirstOrDefault();
            if (discountAccountInfo is not null)
            {
                positions
                    .Add(CreateDiscountLine("*", discountAccountInfo.DiscountSum, order.FullSum, _serviceChargeName));
            }

            // The tips line, if any, is always last.
            var tipsLine = AddTips(order);
            if (tipsLine != null)
            {
                positions.Add(tipsLine);
            }

            return positions;
        }

        public List<PositionLine> GetPrepaymentPositionLines(IOrder order, decimal prepaymentAmount)
        {
            // Only Pos lines count, so discount, service charge and tip lines do not affect the
            // split.
            var positions = GetPositionLines(order).Where(p => p.Type == PositionType.Pos).ToList();
            var fiscalTotal = positions.Sum(p => p.Amount.FromMoneyStringToDecimal());

            if (positions.Count == 0 || fiscalTotal == 0)
                throw new NotSupportedException(EfstaResources.PrepaymentRequiresItems);

            var positionsByTaxGroup = positions
                .GroupBy(p => p.TaxGroup)
                .Select(g => (TaxGroup: g.Key, Sum: g.Sum(p => p.Amount.FromMoneyStringToDecimal())))
                .ToList();

            var result = new List<PositionLine>();
            var allocated = 0m;
            for (int i = 0; i < positionsByTaxGroup.Count; i++)
            {
                // Each tax group gets its share rounded to 2 decimals, and the last takes the
                // remainder so the shares add up exactly. E.g. 100 over groups of 200 and 100
                // (total 300): 66.67, then 100 − 66.67 = 33.33.
                var value = i == positionsByTaxGroup.Count - 1
                    ? prepaymentAmount - allocated
                    : Math.Round(prepaymentAmount * positionsByTaxGroup[i].Sum / fiscalTotal, 2);

                allocated += value;
                result.Add(new()
                {
                    Type = PositionType.Pos,
                    PositionSubType = PositionType.Adv,
                    PositionNumber = (i + 1).ToString(),
                    Description = EfstaResources.Prepayment,
                    TaxGroup = positionsByTaxGroup[i].TaxGroup,
                    Amount = value.ToMoneyString()
                });
            }

            return result;
        }

        public List<PositionLine> CreatePrepaymentResolutionLines(IEnumerable<PositionLine> advanceLines, int startingPositionNumber)
        {
            var index = startingPositionNumber;
            // Makes one negative line per tax group, reversing the summed advance amounts. Numbers
            // continue after startingPositionNumber, e.g. 5 gives 6, 7; ToList runs the counting
            // side effect exactly once.
            return advanceLines
                .GroupBy(p => p.TaxGroup)
                .Select(g => new PositionLine
                {
                    Type = PositionType.Pos,
                    PositionSubType = PositionType.Adv,
                    PositionNumber = (++index).ToString(),
                    Description = EfstaResources.Prepayment,
                    TaxGroup = g.Key,
                    Amount = (-g.Sum(p => p.Amount.FromMoneyStringToDecimal())).ToMoneyString()
                })
                .ToList();
        }

        private PositionLine AddTips(IOrder order)
        {
            // A donation total of zero or less produces no line.
            var tipSum = order.Donations.Sum(d => d.Sum);
            if (tipSum <= 0)
                return null;
            
            return new PositionLine
            {
                Amount = tipSum.ToMoneyString(),
                Description = EfstaResources.Tips,
                TaxGroup = _taxManager.TipsTaxItem?.TaxId ?? DefaultTipsTaxGroup,
                Type = PositionType.Tip
            };
        }

        private PositionLine CreateDiscountLine(string refNum, decimal discountSum, decimal orderEntryCost, string discountName = null)
        {
            // An explicit name wins; otherwise a positive sum is labelled as a discount and a
            // negative one as an increase.
            var description = discountName ?? (discountSum > 0 ? EfstaResources.Discount : EfstaResources.Increase);
            return new PositionLine
            {
                Type = PositionType.Mod,
                PositionNumber = refNum,
                Description = description,
                Amount = Math.Round(-discountSum, 0, MidpointRounding.AwayFromZero).ToMoneyString(),
                Percent = ((-discountSum / orderEntryCost) * 100).ToMoneyString()
            };
        }


        private IEnumerable<PositionLine> GetPositions(IOrderRootItem item, Func<IProduct, string> getTaxGroup)
        {
            // Cases are tried in order, so an item matching several interfaces is handled as a
            // product item first; any other type throws.
            switch (item)
            {
                case IOrderProductItem productItem:
                    return _orderProductPositionFactory.FromOrderItem(productItem, getTaxGroup);
                case IOrderCompoundItem compoundItem:
                    return _compoundPositionFactory.FromOrderItem(compoundItem, getTaxGroup);
                case IOrderServiceItem serviceItem:
                    return _servicePositionFactory.FromOrderItem(serviceItem, getTaxGroup);
                default:
                    throw new NotSupportedException($"{item.GetType().Name} not supported.");
            }
        }
    }
}
