/*
 * Holds a fixed table of five fiscal tax groups with their rates. It maps a product's tax category
 * to a group through the mapping of a cash register device, and builds the tax summary of a
 * receipt. Group amounts are rounded to whole units, and the last group absorbs any rounding
 * difference so the groups add up to the given total.
 */
namespace Brarovo.Front.Api.MivoZo.Services.TransactionFactory
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Data.Assortment;
    using Data.Device;
    using Data.Device.Results;
    using EfstaProtocol.DTO;
    using Extensions;
    using Resources;

    internal class TaxManager : ITaxManager
    {
        public IEnumerable<FiscalRegisterTaxItem> TaxItems => taxItems;

        /// <summary>
        /// Fixed tax groups A–E; GetTaxes and TipsTaxItem look groups up here by id.
        /// </summary>
        private readonly IEnumerable<FiscalRegisterTaxItem> taxItems = new FiscalRegisterTaxItem[]
        {
            new FiscalRegisterTaxItem("A", true, false, 27, "Normal"),
            new FiscalRegisterTaxItem("B", true, false, 18, "Reduced 1"),
            new FiscalRegisterTaxItem("C", true, false, 5, "Reduced 2"),
            new FiscalRegisterTaxItem("D", true, false, 0, "AJT Adójegyes"),
            new FiscalRegisterTaxItem("E", true, false, 0, "TAM Tárgyi adómentes")
        };

        public FiscalRegisterTaxItem TipsTaxItem =>
            taxItems.FirstOrDefault(t => t.TaxId == "E");
        
        public Func<IProduct, string> CreateTaxGroupResolver(Guid deviceId)
        {
            // Device info is read once, when the resolver is created; the returned function reuses
            // that mapping for every product.
            var cashRegisterInfo = PluginContext.Operations.GetCashRegisterInfoById(deviceId);
            var taxMapping = cashRegisterInfo.TaxCategoryToFiscalRegisterTaxItems;

            return product =>
            {
                // No mapping for the product's category throws the unknown-rate error; more than
                // one matching mapping makes SingleOrDefault throw.
                var taxInfo = taxMapping
                    .Where(t => t.TaxCategoryId == product.TaxCategory?.Id)
                    .SingleOrDefault();

                if (taxInfo is null)
                {
                    throw new InvalidOperationException(string.Format(EfstaResources.UnknownTaxRateFormat,
                        product.TaxCategory?.VatPercent));
                }

                return taxInfo.TaxId;
            };
        }

        public List<Tax> GetTaxes(List<PositionLine> positions, decimal total)
        {
            var groups = positions
                .Where(p => p.Type == PositionType.Pos)
                .GroupBy(p => p.TaxGroup)
                .ToList();
            
            var taxes = new List<Tax>();
            var taxedValue = 0m;
            for (var i = 0; i < groups.Count(); i++)
            {
                var group = groups[i];                
                var taxItem = taxItems.FirstOrDefault(t => t.TaxId == group.Key) ?? throw new Exception(EfstaResources.TaxNotSpecified);
                
                // Every group but the last is rounded to whole units, and the last gets total
                // minus the rest. E.g. total 1500 with groups summing 1000.4 and 499.6: 1000, then
                // 500.
                var groupValue = i == groups.Count() - 1
                    ? total - taxedValue
                    : Math.Round(group.Sum(pos => pos.ResultSum), 0, MidpointRounding.AwayFromZero);
                taxedValue += groupValue;
                
                // Tax is extracted from the gross amount, e.g. 27% of 1270 gives 27 × 1270 / 127 =
                // 270 tax and 1000 net.
                var taxValueBrutto = Math.Round(taxItem.TaxPercent * groupValue / (100 + taxItem.TaxPercent), 0, MidpointRounding.AwayFromZero);
                taxes.Add(new Tax()
                {
                    Percent = taxItem.TaxPercent.ToString(),
                    TaxAmount = taxValueBrutto.ToMoneyString(),
                    ExcludingTaxAmount = (groupValue - taxValueBrutto).ToMoneyString(),
                    IncludingTaxAmount = groupValue.ToMoneyString(),
                    TaxGroup = group.Key
                });
            }

            return taxes;
        }
    }
}
