// Stand-in for the POS host's plugin API (Brarovo.Front.Api.Data.*): only the types and members
// the plug-in uses, written from how the plug-in calls them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Data.Payments;

namespace Brarovo.Front.Api.Data.Common
{
    public sealed class ExternalDataItem
    {
        public ExternalDataItem(string value, bool isPublic)
        {
            Value = value;
            IsPublic = isPublic;
        }

        public string Value { get; }
        public bool IsPublic { get; }
    }

    public sealed class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(T entity) => Entity = entity;
        public T Entity { get; }
    }
}

namespace Brarovo.Front.Api.Data.Security
{
    public interface IUser
    {
        string Code { get; }
        string Name { get; }
    }

    public interface ICredentials
    {
    }
}

namespace Brarovo.Front.Api.Data.Print
{
    public sealed class Document
    {
        public XElement Markup { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.View
{
    public enum InputDialogTypes
    {
        Number
    }

    public interface IInputDialogResult
    {
    }

    public sealed class NumberInputDialogResult : IInputDialogResult
    {
        public NumberInputDialogResult(int number) => Number = number;
        public int Number { get; }
    }
}

namespace Brarovo.Front.Api.Data.Organization
{
    public interface IRestaurant
    {
        string LegalName { get; }
        string LegalAddress { get; }
        AddressDetails LegalAddressDetailed { get; }
        string TaxId { get; }
        string AccountingReasonCode { get; }
        string DepartmentCode { get; }
        string RegistrationNumber { get; }
        Currency Currency { get; }
    }

    public sealed class AddressDetails
    {
        public string Country { get; set; }
        public string City { get; set; }
        public string ZipCode { get; set; }
    }

    public sealed class Currency
    {
        public NumberFormatInfo FormatInfo { get; set; }
    }

    public interface ITerminal
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface ITerminalsGroup
    {
    }

    public sealed class HostTerminalSettings
    {
        public CultureInfo Culture { get; set; }
        public CultureInfo UICulture { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Organization.Sections
{
    public interface ITable
    {
    }

    public interface IRestaurantSection
    {
        IEnumerable<ITable> Tables { get; }
    }
}

namespace Brarovo.Front.Api.Data.Assortment
{
    public interface IProduct
    {
        string Name { get; }
        decimal Price { get; }
        MeasuringUnit MeasuringUnit { get; }
        TaxCategory TaxCategory { get; }
        OuterEconomicActivityNomenclatureCode OuterEconomicActivityNomenclatureCode { get; }
    }

    public sealed class MeasuringUnit
    {
        public string Name { get; set; }
    }

    public sealed class TaxCategory
    {
        public Guid Id { get; set; }
        public decimal? VatPercent { get; set; }
    }

    public sealed class OuterEconomicActivityNomenclatureCode
    {
        public string OuterEanCode { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Payments
{
    public enum PaymentTypeKind
    {
        Cash,
        Card
    }

    public sealed class PaymentType
    {
        public PaymentTypeKind Kind { get; set; }
    }

    public sealed class OrganizationDetailsInfo
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public string Address { get; set; }
        public string FullAddressIndex { get; set; }
        public string FullAddressCity { get; set; }
        public string FullAddressCountry { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Orders
{
    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        decimal FullSum { get; }
        decimal ResultSum { get; }
        Guid? GroupOrderId { get; }
        Guid? StornedOrderId { get; }
        IReadOnlyList<IOrderRootItem> Items { get; }
        IReadOnlyList<IDiscountItem> AppliedDiscounts { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
        IReadOnlyList<IPaymentItem> Donations { get; }
        IReadOnlyList<ITable> Tables { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
    }

    public interface IOrderRootItem
    {
        Guid Id { get; }
        bool Deleted { get; }
    }

    public interface IOrderProductItem : IOrderRootItem
    {
        IProduct Product { get; }
        decimal Price { get; }
        decimal Amount { get; }
        decimal ResultSum { get; }
        IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
    }

    public interface IOrderModifierItem
    {
        Guid Id { get; }
        bool Deleted { get; }
        IProduct Product { get; }
        decimal Price { get; }
        decimal Amount { get; }
        decimal ResultSum { get; }
    }

    public interface IOrderCompoundItem : IOrderRootItem
    {
        decimal Amount { get; }
        IOrderCompoundItemComponent PrimaryComponent { get; }
        IOrderCompoundItemComponent SecondaryComponent { get; }
        IReadOnlyList<IOrderModifierItem> CommonModifiers { get; }
    }

    public interface IOrderCompoundItemComponent
    {
        Guid Id { get; }
        IProduct Product { get; }
        decimal Price { get; }
        decimal ResultSum { get; }
        IReadOnlyList<IOrderModifierItem> Modifiers { get; }
    }

    public interface IOrderServiceItem : IOrderRootItem
    {
        IProduct Service { get; }
        decimal Price { get; }
        decimal ResultSum { get; }
    }

    public interface IPaymentItem
    {
        PaymentType Type { get; }
        decimal Sum { get; }
    }

    public interface IDiscountItem
    {
        Discount Discount { get; }
        decimal DiscountSum { get; }
        bool IsRounding { get; }
        IReadOnlyDictionary<Guid, decimal> DiscountSumByOrderItemId { get; }
    }

    public sealed class Discount
    {
        public DiscountType DiscountType { get; set; }
    }

    public sealed class DiscountType
    {
        public string Name { get; set; }
    }

    public sealed class PastOrder
    {
        public Guid OrderId { get; set; }
    }
}
