// Host example: the POS host's own data (restaurant, terminal, users, cash register, cafe
// sessions, orders) as the plug-in sees it through the stand-in plugin API.
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;

namespace HostExample
{
    /// <summary>
    /// In-memory host data that hands the plug-in fixed sample values for the restaurant, terminal,
    /// users, cash register, session and orders, and an Order whose sums come from its own
    /// Recalculate rather than from any host calculation.
    /// </summary>
    public sealed class Restaurant : IRestaurant
    {
        public string LegalName { get; set; } = "Brarovo Bistro Kft.";
        public string LegalAddress { get; set; } = "Fő utca 1.";
        public AddressDetails LegalAddressDetailed { get; set; } = new AddressDetails { Country = "HU", City = "Budapest", ZipCode = "1011" };
        public string TaxId { get; set; } = "HU12345678";
        public string AccountingReasonCode { get; set; } = "5610";
        public string DepartmentCode { get; set; } = "BB 01";
        public string RegistrationNumber { get; set; } = "01-09-123456";
        public Currency Currency { get; set; } = new Currency { FormatInfo = new System.Globalization.CultureInfo("hu-HU").NumberFormat };
    }

    public sealed class Terminal : ITerminal, ITerminalsGroup
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; } = "POS 1";
    }

    public sealed class Table : ITable, IRestaurantSection
    {
        public IEnumerable<ITable> Tables => new[] { this };
    }

    public sealed class User : IUser, ICredentials
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public sealed class CashRegisterInfo : ICashRegisterInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = "Front cash register";
        public int Number { get; set; } = 1;
        public IReadOnlyList<TaxCategoryToFiscalRegisterTaxItem> TaxCategoryToFiscalRegisterTaxItems { get; set; }
    }

    public sealed class CafeSession : ICafeSession
    {
        public int Number { get; set; }
        public DateTime OpenTime { get; set; }
        public Guid CashRegisterId { get; set; }
    }

    public sealed class OperationData : IOperationDataContext
    {
        private string _data;
        public string GetCustomData() => _data;
        public void SetCustomData(string data) => _data = data;
    }

    public sealed class Product : IProduct
    {
        public string Name { get; set; }
        public decimal Price { get; set; }
        public MeasuringUnit MeasuringUnit { get; set; } = new MeasuringUnit { Name = "pcs" };
        public TaxCategory TaxCategory { get; set; }
        public OuterEconomicActivityNomenclatureCode OuterEconomicActivityNomenclatureCode { get; set; }
    }

    /// <summary>
    /// One priced part of an order (a product, a modifier, a compound component or a service),
    /// which is what discounts are spread over.
    /// </summary>
    public abstract class PricedEntry
    {
        public Guid Id { get; } = Guid.NewGuid();
        public bool Deleted { get; set; }
        public IProduct Product { get; set; }
        public decimal Price { get; set; }
        public decimal Amount { get; set; } = 1;
        public decimal ResultSum { get; set; }
        public virtual decimal Cost => Price * Amount;
    }

    public sealed class ModifierItem : PricedEntry, IOrderModifierItem
    {
    }

    public sealed class ProductItem : PricedEntry, IOrderProductItem
    {
        public List<ModifierItem> Modifiers { get; } = new List<ModifierItem>();
        public IReadOnlyList<IOrderModifierItem> AssignedModifiers => Modifiers;
    }

    public sealed class CompoundComponent : PricedEntry, IOrderCompoundItemComponent
    {
        public CompoundItem Owner { get; set; }
        public override decimal Cost => Price * Owner.Amount;
        public IReadOnlyList<IOrderModifierItem> Modifiers { get; } = new List<IOrderModifierItem>();
    }

    public sealed class CompoundItem : IOrderCompoundItem
    {
        public Guid Id { get; } = Guid.NewGuid();
        public bool Deleted { get; set; }
        public decimal Amount { get; set; } = 1;
        public IOrderCompoundItemComponent PrimaryComponent { get; set; }
        public IOrderCompoundItemComponent SecondaryComponent { get; set; }
        public List<ModifierItem> Modifiers { get; } = new List<ModifierItem>();
        public IReadOnlyList<IOrderModifierItem> CommonModifiers => Modifiers;
    }

    public sealed class ServiceItem : PricedEntry, IOrderServiceItem
    {
        public IProduct Service => Product;
    }

    public sealed class PaymentItem : IPaymentItem
    {
        public PaymentType Type { get; set; }
        public decimal Sum { get; set; }
    }

    public sealed class DiscountItem : IDiscountItem
    {
        public Discount Discount { get; set; }
        public decimal DiscountSum { get; set; }
        public decimal? Percent { get; set; }
        public bool IsRounding { get; set; }
        public IReadOnlyDictionary<Guid, decimal> DiscountSumByOrderItemId { get; set; } = new Dictionary<Guid, decimal>();
    }

    public sealed class Order : IOrder
    {
        public Guid Id { get; } = Guid.NewGuid();
        public int Number { get; set; }
        public int SessionNumber { get; set; }
        public bool Closed { get; set; }
        public decimal Prepaid { get; set; }
        public Guid? GroupOrderId { get; set; }
        public Guid? StornedOrderId { get; set; }
        public List<IOrderRootItem> RootItems { get; } = new List<IOrderRootItem>();
        public List<DiscountItem> Discounts { get; } = new List<DiscountItem>();
        public List<PaymentItem> PaymentItems { get; } = new List<PaymentItem>();
        public List<PaymentItem> Tips { get; } = new List<PaymentItem>();
        public Dictionary<string, string> ExternalData { get; } = new Dictionary<string, string>();
        public ITable Table { get; set; }

        public IReadOnlyList<IOrderRootItem> Items => RootItems;
        public IReadOnlyList<IDiscountItem> AppliedDiscounts => Discounts;
        public IReadOnlyList<IPaymentItem> Payments => PaymentItems;
        public IReadOnlyList<IPaymentItem> Donations => Tips;
        public IReadOnlyList<ITable> Tables => new[] { Table };
        public decimal FullSum => Entries.Sum(e => e.Cost);
        public decimal ResultSum => FullSum - Discounts.Sum(d => d.DiscountSum);

        public IEnumerable<PricedEntry> Entries => RootItems.Where(i => !i.Deleted).SelectMany(EntriesOf).Where(e => !e.Deleted);

        private static IEnumerable<PricedEntry> EntriesOf(IOrderRootItem item)
        {
            switch (item)
            {
                case ProductItem product: return new PricedEntry[] { product }.Concat(product.Modifiers);
                case CompoundItem compound: return new[] { compound.PrimaryComponent, compound.SecondaryComponent }.OfType<PricedEntry>().Concat(compound.Modifiers);
                default: return new[] { (PricedEntry)item };
            }
        }

        /// <summary>
        /// Spreads each discount and surcharge over the priced entries by their cost (the last entry
        /// takes what rounding leaves) and sets every entry's sum after discounts.
        /// </summary>
        public void Recalculate()
        {
            var entries = Entries.ToList();
            var fullSum = FullSum;
            foreach (var discount in Discounts.Where(d => d.Percent.HasValue))
                discount.DiscountSum = Math.Round(fullSum * discount.Percent.Value / 100, 2);
            foreach (var discount in Discounts)
            {
                var shares = new Dictionary<Guid, decimal>();
                var spread = 0m;
                for (var i = 0; i < entries.Count; i++)
                {
                    var share = i == entries.Count - 1 ? discount.DiscountSum - spread : Math.Round(discount.DiscountSum * entries[i].Cost / fullSum, 2);
                    shares[entries[i].Id] = share;
                    spread += share;
                }
                discount.DiscountSumByOrderItemId = shares;
            }
            foreach (var entry in entries)
                entry.ResultSum = entry.Cost - Discounts.Where(d => d.DiscountSum > 0).Sum(d => d.DiscountSumByOrderItemId[entry.Id]);
        }
    }
}
