/*
 * Turns one order service item into a single receipt position line, with the tax group chosen by
 * the caller's getTaxGroup delegate.
 */
using Brarovo.Front.Api.Data.Orders;
using System.Collections.Generic;

namespace Brarovo.Front.Api.MivoZo.Services.TransactionFactory.ItemFactory
{
    using EfstaProtocol.DTO;
    using Extensions;
    using Data.Assortment;

    /// <summary>
    /// Фабрика <see cref="IOrderServiceItem"/>
    /// </summary>
    internal class ServicePositionFactory : IItemFactory<IOrderServiceItem>
    {
        #region IItemFactory

        /// <inheritdoc />
        public IEnumerable<PositionLine> FromOrderItem(IOrderServiceItem orderService, System.Func<IProduct, string> getTaxGroup)
        {
            return new[] { GetPositionLine(orderService, getTaxGroup) };
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Quantity is the result sum divided by the price; for example, a sum of 30 at a price of
        /// 10 gives 3. A zero price gives quantity 1 instead of dividing by zero. Amount and Price
        /// both carry the item price as a money string. NtakCode is null when the product has no
        /// outer nomenclature code.
        /// </summary>
        private static PositionLine GetPositionLine(IOrderServiceItem item, System.Func<IProduct, string> getTaxGroup)
        {
            return new PositionLine
            {
                Type = PositionType.Pos,
                Description = item.Service.Name,
                Amount = item.Price.ToMoneyString(),
                Quantity = (item.Price != decimal.Zero ? item.ResultSum / item.Price : decimal.One).ToQuantityString(),
                QuantityUnit = item.Service.MeasuringUnit?.Name,
                Price = item.Price.ToMoneyString(),
                TaxGroup = getTaxGroup(item.Service),
                ResultSum = item.ResultSum,
                ItemId = item.Id,
                NtakCode = item.GetProduct().OuterEconomicActivityNomenclatureCode?.OuterEanCode
            };
        }

        #endregion
    }
}
