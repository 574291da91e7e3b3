/*
 * Supplies the tax items reported to the fiscal register and the tax item for tips, builds a
 * per-device function that maps a product to its tax group string, and computes taxes for
 * positions against a total.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;

namespace Brarovo.Front.Api.MivoZo.Services.TransactionFactory
{
    internal interface ITaxManager
    {
        IEnumerable<FiscalRegisterTaxItem> TaxItems { get; }

        FiscalRegisterTaxItem TipsTaxItem { get; }

        Func<IProduct, string> CreateTaxGroupResolver(Guid deviceId);

        List<Tax> GetTaxes(List<PositionLine> positions, decimal total);
    }
}
