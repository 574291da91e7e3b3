/*
 * Holds a fixed table of fiscal tax groups with their percentages, builds per-device resolvers
 * that map a product's tax category to a group id, and splits a total into per-group tax records.
 * Ids returned by a resolver are looked up again in the table by GetTaxes, so a mapping to an id
 * outside the table fails there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;
using Brarovo.Front.Api.MivoZo.Extensions;
using Brarovo.Front.Api.MivoZo.Resources;

namespace Brarovo.Front.Api.MivoZo.Services.TransactionFactory
{
    internal class TaxManager : ITaxManager
    {
        public IEnumerable<FiscalRegisterTaxItem> TaxItems => taxItems;

        /// <summary>
        /// Tips use group E, which the table defines at 0 percent.
        /// </summary>
        public FiscalRegisterTaxItem TipsTaxItem => taxItems.FirstOrDefault(t => t.TaxId == "E");

        private readonly IEnumerable<FiscalRegisterTaxItem> taxItems = new[]
        {
            new FiscalRegisterTaxItem("A", true, false, 27, "Normal"),
            new FiscalRegisterTaxItem("B", true,false, 18, "Reduced 1"),
            new FiscalRegisterTaxItem("C", true, false, 5, "Reduced 2"),
            new FiscalRegisterTaxItem("D", true, false, 0, "AJT Adójegyes"),
            new FiscalRegisterTaxItem("E", true, false, 0, "TAM Tárgyi adómentes")
        };

        public TaxManager()
        {
            
        }

        public Func<IProduct, string> CreateTaxGroupResolver(Guid deviceId)
        {
            // The mapping is read here once and captured by the returned resolver.
            var cashRegisterInfo = PluginContext.Operations.GetCashRegisterInfoById(deviceId);
            var taxMapping = cashRegisterInfo.TaxCategoryToFiscalRegisterTaxItems;

            return (product) =>
            {
                // SingleOrDefault throws when more than one entry has this category; when none
                // matches, the error message carries the product's VAT percent.
                var taxCategoryItem = taxMapping.Where(t => t.TaxCategoryId == product.TaxCategory?.Id).SingleOrDefault();
                if (taxCategoryItem == null)
                    throw new InvalidOperationException(string.Format(EfstaResources.UnknownTaxRateFormat, product.TaxCategory?.VatPercent));
                return taxCategoryItem.TaxId;
            };
        }

        public List<Tax> GetTaxes(List<PositionLine> positions, decimal total)
        {
            // Only Pos lines are taxed, grouped by tax group in order of first appearance.
            var taxGroups = positions.Where(p => p.Type == PositionType.Pos).GroupBy(p => p.TaxGroup).ToList();
            var result = new List<Tax>();
            decimal totalPaid = 0;

            for (int i = 0; i < taxGroups.Count; i++)
            {
                var group = taxGroups[i];
                var fiscalItem = taxItems.FirstOrDefault(t => t.TaxId == group.Key) ?? throw new Exception(EfstaResources.TaxNotSpecified);
                // Groups before the last get their ResultSum rounded to whole units, and the last
                // gets the rest of total, so the paid amounts add up exactly to total.
                var paid = (i == taxGroups.Count - 1 ? total - totalPaid : Math.Round(group.Sum(pos => pos.ResultSum), 0, MidpointRounding.AwayFromZero));
                totalPaid += paid;
                // Tax is taken out of the gross amount; at 27 percent, 1270 paid gives tax 270 and
                // 1000 excluding tax.
                var taxSum = Math.Round((fiscalItem.TaxPercent * paid)
                                 / (100 + fiscalItem.TaxPercent), 0, MidpointRounding.AwayFromZero);

                result.Add(new Tax
                {
                    Percent = fiscalItem.TaxPercent.ToString(),
                    TaxAmount = taxSum.ToMoneyString(),
                    ExcludingTaxAmount = (paid - taxSum).ToMoneyString(),
                    IncludingTaxAmount = paid.ToMoneyString(),
                    TaxGroup = group.Key
                });
            }
            
            return result;
        }
    }
}
