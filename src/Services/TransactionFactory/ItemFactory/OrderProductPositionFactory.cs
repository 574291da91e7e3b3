/*
 * Turns a plain product order item into receipt lines: one line for the product, then a line for
 * each non-deleted assigned modifier from the shared modifier factory. The product line takes its
 * price and quantity from the item itself.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;
using Brarovo.Front.Api.MivoZo.Extensions;

namespace Brarovo.Front.Api.MivoZo.Services.TransactionFactory.ItemFactory
{
    internal sealed class OrderProductPositionFactory : BaseItemFactory<IOrderProductItem>
    {
        public OrderProductPositionFactory(IItemFactory<IEnumerable<IOrderModifierItem>> modifierPositionFactory) : base(modifierPositionFactory) { }

        public override IEnumerable<PositionLine> FromOrderItem(IOrderProductItem productItem,
            Func<IProduct, string> getTaxGroup)
        {
            // The product line always comes first, so its modifiers follow it on the receipt.
            List<PositionLine> result= new List<PositionLine>
            {
                GetPositionLine(productItem, getTaxGroup)
            };

            result.AddRange(_modifierPositionFactory.FromOrderItem(productItem.AssignedModifiers, getTaxGroup));

            return result;
        }

        private static PositionLine GetPositionLine(IOrderProductItem item,
            Func<IProduct, string> getTaxGroup)
        {
            return new PositionLine
            {
                Type = PositionType.Pos,
                Description = item.Product.Name,
                Amount = (item.Price * item.Amount).ToMoneyString(),
                Quantity = item.Amount.ToQuantityString(),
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
