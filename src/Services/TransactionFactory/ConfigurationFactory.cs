/*
 * Builds a fresh EFSTA Configuration from the current restaurant data, field by field. Any field
 * whose restaurant value is null or empty falls back to the matching value in
 * currentConfiguration. Labels, Info, the store name, Hardware and Serial are always copied
 * unchanged. Software is fixed, and SoftwareVersion always comes from LastAppVersion with no
 * fallback.
 */
using System;
using Brarovo.Front.Api.MivoZo.EfstaProtocol;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;
using Brarovo.Front.Api.MivoZo.Services.Cfg;

namespace Brarovo.Front.Api.MivoZo.Services.TransactionFactory;
internal sealed class ConfigurationFactory : IConfigurationFactory
{
    /// <summary>
    /// currentConfiguration and its Company, Store and Terminal parts are dereferenced for every
    /// field, so none of them may be null. When LegalAddressDetailed is null, the ?. yields null
    /// and Country, City and Postcode fall back to the old values. For example, an empty TaxId with
    /// an old value "X" keeps "X".
    /// </summary>
    public Configuration CreateConfiguration(Configuration currentConfiguration) =>
        new Configuration
        {
            Company = new Company
            {
                Name = ConfigurationValue(RestaurantInfoManager.GetCompanyName(), currentConfiguration.Company.Name),
                Country = ConfigurationValue(RestaurantInfoManager.CurrentRestaurant.LegalAddressDetailed?.Country, currentConfiguration.Company.Country),
                TaxId = ConfigurationValue(RestaurantInfoManager.CurrentRestaurant.TaxId, currentConfiguration.Company.TaxId),
                Label = currentConfiguration.Company.Label,
                Address= ConfigurationValue(RestaurantInfoManager.CurrentRestaurant.LegalAddress, currentConfiguration.Company.Address),
                City = ConfigurationValue(RestaurantInfoManager.CurrentRestaurant.LegalAddressDetailed?.City, currentConfiguration.Company.City),
                Postcode = ConfigurationValue(RestaurantInfoManager.CurrentRestaurant.LegalAddressDetailed?.ZipCode, currentConfiguration.Company.Postcode),
                Info = currentConfiguration.Company.Info,
            },
            Store = new Location
            {
                TransactionLocation = ConfigurationValue(RestaurantInfoManager.TransactionLocation, currentConfiguration.Store.TransactionLocation),
                Name = currentConfiguration.Store.Name,
                Address = ConfigurationValue(RestaurantInfoManager.CurrentRestaurant.LegalAddress, currentConfiguration.Store.Address),
                Postcode = ConfigurationValue(RestaurantInfoManager.CurrentRestaurant.LegalAddressDetailed?.ZipCode, currentConfiguration.Store.Postcode),
                City = ConfigurationValue(RestaurantInfoManager.CurrentRestaurant.LegalAddressDetailed?.City, currentConfiguration.Store.City),               
                Label = currentConfiguration.Store.Label,               
            },
            Terminal= new Terminal
            {
                TransactionTerminal = ConfigurationValue(RestaurantInfoManager.TransactionTerminal, currentConfiguration.Terminal.TransactionTerminal),
                Software = "TalrodexPOS",
                SoftwareVersion = RestaurantInfoManager.LastAppVersion,
                Hardware = currentConfiguration.Terminal.Hardware,
                Serial = currentConfiguration.Terminal.Serial,
            },                
        };
    /// <summary>
    /// Null and empty both count as missing, but whitespace does not. A new value of " " replaces
    /// an old value of "ABC", while "" or null keeps "ABC".
    /// </summary>
    private static string ConfigurationValue(string newValue, string oldValue)
    {
        if (!String.IsNullOrEmpty(newValue))
            return newValue;
        return oldValue;
    }
}
