/*
 * Maps a list of modifier items to receipt lines, one for each modifier not marked deleted. Each
 * line carries its own price, quantity and tax group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;
using Brarovo.Front.Api.MivoZo.Extensions;

namespace Brarovo.Front.Api.MivoZo.Services.TransactionFactory.ItemFactory
{
    internal class ModifierPositionFactory : IItemFactory<IEnumerable<IOrderModifierItem>>
    {
        public IEnumerable<PositionLine> FromOrderItem(IEnumerable<IOrderModifierItem> items,
            Func<IProduct, string> getTaxGroup)
        {
            // Deleted modifiers are dropped. The result is a deferred query, so getTaxGroup runs
            // only when the caller enumerates it, as AddRange does in the item factories.
            return items.Where(i => !i.Deleted).Select(i => GetPositionLine(i, getTaxGroup));
        }

        private static PositionLine GetPositionLine(IOrderModifierItem item,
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
