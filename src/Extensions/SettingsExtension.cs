/*
 * Builds plain-text diagnostic dumps, one of the cash register settings and one of the restaurant,
 * terminal and register behind a device id, and reads the base URL setting. Both dumps go through
 * FormatDiagnosticDump, which puts label/value rows between two lines of 60 stars. The base URL
 * lookup falls back to a default setting when the register has no stored setting under that name.
 */
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.MivoZo.CashRegister;
using Brarovo.Front.Api.MivoZo.Services.Cfg;
using System;
using System.Linq;
using System.Text;

namespace Brarovo.Front.Api.MivoZo.Extensions
{
    /// <summary>
    /// Provides extensions for cash register settings.
    /// </summary>
    internal static class SettingsExtension
    {
        #region Private Read-Only Fields
        /// <summary>
        /// Width of the label column in a dump. Continuation lines of the tax items are indented by
        /// the same width, so they line up under the first value.
        /// </summary>
        private const int DiagnosticDumpLabelWidth = 21;
        #endregion

        #region Internal Methods        
        /// <summary>
        /// Get BaseURL from CashRegisterSettings.
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        internal static string GetBaseUrl(this CashRegisterSettings settings)
        {
            // The stored setting is looked up by the default's name, so a register that never set
            // it returns the default value.
            var setting = settings.GetCustomSetting(CashRegister.RegisterFactory.FRSettings.DefaultBaseUrl);
            return setting.Value;
        }

        /// <summary>
        /// Returns POS info as string.
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        internal static string GetPosInfoStr(this Guid deviceId)
        {
            var terminal = RestaurantInfoManager.CurrentTerminal;
            // The null-conditional reads below let a missing register info show as an empty name
            // and number.
            var cashRegisterInfo = PluginContext.Operations.TryGetCashRegisterInfoById(deviceId);

            // Rows are printed in this order. A null value, such as a missing detailed address,
            // appends nothing, so only the padded label is left.
            return FormatDiagnosticDump(
                ("CompanyName", RestaurantInfoManager.GetCompanyName()),
                ("Country", RestaurantInfoManager.CurrentRestaurant.LegalAddressDetailed?.Country),
                ("TaxId", RestaurantInfoManager.CurrentRestaurant.TaxId),
                ("Code_NAF/APE", RestaurantInfoManager.CurrentRestaurant.AccountingReasonCode),
                ("TL", RestaurantInfoManager.TransactionLocation),

                ("Address", RestaurantInfoManager.CurrentRestaurant.LegalAddress),
                ("Postcode", RestaurantInfoManager.CurrentRestaurant.LegalAddressDetailed?.ZipCode),
                ("City", RestaurantInfoManager.CurrentRestaurant.LegalAddressDetailed?.City),
                ("Number_SIRET", RestaurantInfoManager.CurrentRestaurant.RegistrationNumber),
                ("TT", RestaurantInfoManager.TransactionTerminal),

                ("Version", RestaurantInfoManager.LastAppVersion),
                ("CashRegisterId", deviceId),
                ("CashRegisterName", cashRegisterInfo?.Name),
                ("CashRegisterNumber", cashRegisterInfo?.Number),
                ("TerminalId", terminal.Id),

                ("DepartmentCode", RestaurantInfoManager.CurrentRestaurant.DepartmentCode),
                ("TerminalName", terminal.Name)
             );
        }

        /// <summary>
        /// GetCustomSetting
        /// </summary>
        /// <typeparam name="TSetting"></typeparam>
        /// <param name="settings"></param>
        /// <param name="defaultSetting"></param>
        /// <returns></returns>
        private static TSetting GetCustomSetting<TSetting>(this CashRegisterSettings settings, TSetting defaultSetting) where TSetting : DeviceSetting
        {
            // SingleOrDefault throws if two stored settings share the name. A match of another
            // DeviceSetting type turns null through the as cast and falls back to the default.
            var setting = settings.Settings.SingleOrDefault(x => x.Name == defaultSetting.Name) as TSetting;
            return setting ?? defaultSetting;
        }

        /// <summary>
        /// Transform CashRegisterSettings to string.
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        internal static string DumpToString(this CashRegisterSettings settings)
        {
            // Each tax item becomes "TaxId: TaxName", and items are joined by a newline plus 21
            // spaces, so with two items the second sits in the value column under the first. With
            // no items the string is empty.
            var taxIdsJoined = string.Join(
                Environment.NewLine + new string(' ', DiagnosticDumpLabelWidth),
                from t in settings.FiscalRegisterTaxItems select t.TaxId + ": " + t.TaxName);

            // The base URL comes from GetBaseUrl, so the dump shows the default when none is
            // configured.
            return FormatDiagnosticDump(
                ("DeviceId", settings.DeviceId),
                ("Code", settings.FactoryCode),
                ("FriendlyName", settings.FriendlyName),
                ("Autorun", settings.Autorun),
                ("BaseUrl", settings.GetBaseUrl()),
                ("TaxItems", taxIdsJoined)
            );
        }

        /// <summary>
        /// FormatDiagnosticDump
        /// </summary>
        /// <param name="fields"></param>
        /// <returns></returns>
        private static string FormatDiagnosticDump(params (string Label, object Value)[]  fields)
        {
            const char decorator = '*';

            var sb = new StringBuilder();
            // Used for both the top and the bottom border.
            var stars = new string(decorator, 60);
            sb.Append(Environment.NewLine).Append(stars);
            foreach (var (Label, Value) in fields)
            {
                // PadRight fills "Country" out to 21 characters before the value. A label longer
                // than 21 is not cut, and its value follows with no gap.
                sb.Append(Environment.NewLine).Append(Label.PadRight(DiagnosticDumpLabelWidth)).Append(Value);
            }
            // The result starts with a newline, so the dump begins on its own line when it is
            // appended to a log message.
            return sb.Append(Environment.NewLine).Append(stars).ToString();
        }
        #endregion
    }
}
