using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.MivoZo.Resources;
using Brarovo.Front.Api.MivoZo.Services.Cfg;
using System;
using System.Globalization;
using System.Linq;

namespace Brarovo.Front.Api.MivoZo.Extensions
{
    /// <summary>
    /// Provides extensions for Order and OrderItems 
    /// </summary>
    internal static class OrderExtensions
    {
        /// <summary>
        /// Returns RestaurantSection that contains the first table from <see cref="Data.Orders.Order.Tables"/>.
        /// </summary>
        /// <param name="order">order</param>
        /// <returns>RestaurantSection or null.</returns>
        public static Data.Organization.Sections.IRestaurantSection GetFirstSectionOrDefault(this IOrder order)
        {
            if (order == null)
                throw new ArgumentNullException(nameof(order));

            // The order must have at least one table. SingleOrDefault throws if two sections of
            // the current group contain that table, and returns null if none does.
            return PluginContext.Operations.GetTerminalsGroupRestaurantSections(RestaurantInfoManager.CurrentGroup)
                .SingleOrDefault(s => s.Tables.Contains(order.Tables[0]));
        }

        /// <summary>
        /// Returns friendly name for the given order.
        /// </summary>
        /// <param name="order">order</param>
        /// <returns>Friendly name for order.</returns>
        public static string GetFriendlyName(this IOrder order)
        {
            return order is IDeliveryOrder ? EfstaResources.Delivery : EfstaResources.Order;
        }
        
        /// <summary>
        /// Return product of itm item.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static Data.Assortment.IProduct GetProduct(this IOrderRootItem item)
        {
            // The first matching case wins, so compound items are resolved through their primary
            // component before the plain product check.
            switch (item)
            {
                case IOrderCompoundItem compoundItem:
                    return compoundItem.PrimaryComponent.Product;
                
                case IOrderProductItem product:
                    return product.Product;
                
                case IOrderServiceItem service:
                    return service.Service;
                
                default:
                    // Any other item type is rejected rather than mapped to a null product.
                    throw new ArgumentOutOfRangeException(nameof(item), item.GetType().FullName, "Order item type is not supported.");
            }
        }
        /// <summary>
        /// Returns inverted money string value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string InverseMoneyString(this string value)
        {
            // Parses, negates and reformats with two decimals. Example: "12.5" becomes "-12.50"
            // and "-3" becomes "3.00".
            return (FromMoneyStringToDecimal(value) * -1).ToMoneyString();
        }

        /// <summary>
        /// Returns money string value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToMoneyString(this decimal value)
        {
            // Always two decimals with a dot, whatever the current culture. Example: 7m gives
            // "7.00" and 1234.5m gives "1234.50"; extra decimals are rounded to two.
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns a decimal value representing a string.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static decimal FromMoneyStringToDecimal(this string value)
        {
            // NumberStyles.Number accepts a leading sign, a dot as decimal point, comma group
            // separators and surrounding whitespace; other text throws FormatException.
            return decimal.Parse(value, NumberStyles.Number, CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Returns quantity string value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToQuantityString(this decimal value)
        {
            // Up to three decimals, with trailing zeros dropped. Example: 1.5000m gives "1.5" and
            // 2m gives "2".
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }
        
        /// <summary>
        /// Returns a decimal value representing a quantity string.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static decimal FromQuantityStringToDecimal(this string value)
        {
            return decimal.Parse(value, NumberStyles.Number, CultureInfo.InvariantCulture);
        }
        
        /// <summary>
        /// Returns inverted quantity string value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string InverseQuantityString(this string value)
        {
            // A null quantity stays null; any other text must parse or it throws.
            return value != null ? (value.FromQuantityStringToDecimal() * -1).ToQuantityString() : null;
        }
    }
}
