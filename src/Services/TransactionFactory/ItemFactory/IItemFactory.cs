/*
 * Contravariant converter from one order item type to position lines, given a function that
 * returns the tax group for a product; one item may yield several lines.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;

namespace Brarovo.Front.Api.MivoZo.Services.TransactionFactory.ItemFactory
{
    internal interface IItemFactory<in T> where T : class
    {
        IEnumerable<PositionLine> FromOrderItem(T item, Func<IProduct, string> getTaxGroup);
    }
}
