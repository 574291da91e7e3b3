/*
 * Turns a compound order item into receipt lines. Each component gets a line followed by its own
 * modifiers, and the modifiers shared by the whole compound come last. Each component is priced
 * from its own Price but takes the compound's Amount as its quantity. Every line gets its tax
 * group from the caller's callback.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;
using Brarovo.Front.Api.MivoZo.Extensions;

namespace Brarovo.Front.Api.MivoZo.Services.TransactionFactory.ItemFactory
{
    internal sealed class CompoundPositionFactory : BaseItemFactory<IOrderCompoundItem>
    {
        public CompoundPositionFactory(IItemFactory<IEnumerable<IOrderModifierItem>> modifierPositionFactory) : base(modifierPositionFactory) { }

        public override IEnumerable<PositionLine> FromOrderItem(IOrderCompoundItem compoundItem,
            Func<IProduct, string> getTaxGroup)
        {
            List<PositionLine> result = new List<PositionLine> ();

            // Lines come out in this order: primary, its modifiers, secondary, its modifiers, then
            // the common modifiers.
            result.AddRange(GetItems(compoundItem.PrimaryComponent, compoundItem.Amount, getTaxGroup));
            if (compoundItem.SecondaryComponent != null)
            {
                result.AddRange(GetItems(compoundItem.SecondaryComponent, compoundItem.Amount, getTaxGroup));
            }
            // A null CommonModifiers makes the comparison false, so a null list and an empty list
            // both add nothing.
            if (compoundItem.CommonModifiers?.Count > 0)
            {
                result.AddRange(_modifierPositionFactory.FromOrderItem(compoundItem.CommonModifiers, getTaxGroup));
            }
            return result;
        }

        private IEnumerable<PositionLine> GetItems(IOrderCompoundItemComponent component,
            decimal amount,
            Func<IProduct, string> getTaxGroup)
        {
            var productLine = GetPositionLine(component, getTaxGroup);

            // The amount uses the component price, as the Price field does. For example, with price
            // 1000 and amount 2, the amount is 2000.
            productLine.Amount = (component.Price * amount).ToMoneyString();
            // Quantity is the compound's amount, not a value on the component, so both components
            // report the same count.
            productLine.Quantity = amount.ToQuantityString();

            List<PositionLine> result = new List<PositionLine> { productLine };
            result.AddRange(_modifierPositionFactory.FromOrderItem(component.Modifiers, getTaxGroup));

            return result;
        }

        /// <summary>
        /// Amount and Quantity are left unset here because they depend on the compound's amount;
        /// GetItems fills them in.
        /// </summary>
        private static PositionLine GetPositionLine(IOrderCompoundItemComponent item,
            Func<IProduct, string> getTaxGroup)
        {
            return new PositionLine
            {
                Type = PositionType.Pos,
                Description = item.Product.Name,
                QuantityUnit = item.Product.MeasuringUnit?.Name,
                Price = item.Price.ToMoneyString(),
                TaxGroup = getTaxGroup(item.Product),
                ResultSum = item.ResultSum,
                ItemId = item.Id,
                NtakCode = item.Product.OuterEconomicActivityNomenclatureCode?.OuterEanCode
            };
        }
    }
}
