/*
 * Base for factories that turn one order item into receipt position lines. It stores the modifier
 * factory so each subclass can add modifier lines after its own, and each subclass passes the
 * caller's tax-group callback on to it.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;

namespace Brarovo.Front.Api.MivoZo.Services.TransactionFactory.ItemFactory
{
    internal abstract class BaseItemFactory<T> : IItemFactory<T> where T: class
    {
        protected readonly IItemFactory<IEnumerable<IOrderModifierItem>> _modifierPositionFactory;

        protected BaseItemFactory(IItemFactory<IEnumerable<IOrderModifierItem>> modifierPositionFactory)
        {
            _modifierPositionFactory = modifierPositionFactory;
        }

        public abstract IEnumerable<PositionLine> FromOrderItem(T item,
            Func<Data.Assortment.IProduct, string> getTaxGroup);
    }
}
