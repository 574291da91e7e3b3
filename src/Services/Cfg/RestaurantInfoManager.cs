/*
 * Holds the current restaurant, terminal and terminals group as static state and turns platform
 * change notifications into observable streams. Restaurant and terminal sit in behavior subjects
 * seeded from the platform when the class is first touched. The two Subscribe methods feed
 * filtered notifications into those subjects, and the PropertiesChanged streams pass them on to
 * listeners.
 */
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Organization;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Brarovo.Front.Api.MivoZo.Services.Cfg
{
    internal static class RestaurantInfoManager
    {
        private static readonly char[] Separators;

        /// <summary>
        /// Read from the platform once, on first access, and never refreshed afterwards.
        /// </summary>
        private static readonly Lazy<ITerminalsGroup> CurrentGroupInternal =
            new Lazy<ITerminalsGroup>(() => PluginContext.Operations.GetCurrentTerminalsGroup());

        /// <summary>
        /// Seeded during type initialization, so the platform context must be ready before any
        /// member of this class is used.
        /// </summary>
        private static readonly BehaviorSubject<IRestaurant> CurrentRestaurantInternal =
            new BehaviorSubject<IRestaurant>(PluginContext.Operations.GetCurrentRestaurant());

        private static readonly BehaviorSubject<ITerminal> CurrentTerminalInternal =
            new BehaviorSubject<ITerminal>(PluginContext.Operations.GetCurrentTerminal());

        internal static ITerminalsGroup CurrentGroup => CurrentGroupInternal.Value;
        internal static IRestaurant CurrentRestaurant => CurrentRestaurantInternal.Value;

        /// <summary>
        /// Skip(1) drops the value a behavior subject replays on subscribe, so listeners see only
        /// later changes.
        /// </summary>
        internal static IObservable<IRestaurant> RestaurantPropertiesChanged =>
            CurrentRestaurantInternal.Skip(1);

        /// <summary>
        /// StartWith seeds the comparison with the current restaurant, and Skip(1) then drops that
        /// seed. A notification reaches the subject only when the anonymous key differs from the
        /// previous one. Anonymous types, including the nested one, compare by value, so changes to
        /// fields outside the key are ignored. The caller owns the returned subscription.
        /// </summary>
        internal static IDisposable SubscribeRestaurantChanges() =>
            PluginContext
            .Notifications
            .RestaurantChanged
            .StartWith(CurrentRestaurantInternal.Value)
            .DistinctUntilChanged(r => new
            {
                r.LegalName,
                r.LegalAddress,
                r.TaxId,
                r.AccountingReasonCode,
                r.DepartmentCode,
                r.RegistrationNumber,
                country = r.LegalAddressDetailed?.Country,
                legalAddress = new
                {
                    city = r.LegalAddressDetailed?.City,
                    zipCode = r.LegalAddressDetailed?.ZipCode,
                },
            }).Skip(1)
            .Subscribe(CurrentRestaurantInternal);

        internal static string GetCurrencySymbol() => CurrentRestaurant.Currency.FormatInfo.CurrencySymbol;

        internal static string GetCompanyName() => CurrentRestaurant.LegalName;

        /// <summary>
        /// Splits the department code and joins the pieces with nothing between them, which strips
        /// separator characters. A missing restaurant, a missing code, or a code made only of
        /// separators yields null rather than an empty string.
        /// </summary>
        internal static string TransactionLocation =>
            CurrentRestaurant?.DepartmentCode?.Split(Separators, StringSplitOptions.RemoveEmptyEntries) is {} locationArray
            ? string.Join(string.Empty, locationArray) is {} location && location != string.Empty
                ? location
                : null
            : null;

        internal static ITerminal CurrentTerminal => CurrentTerminalInternal.Value;

        internal static IObservable<ITerminal> TerminalPropertiesChanged =>
            CurrentTerminalInternal.Skip(1);

        /// <summary>
        /// Only notifications for the terminal equal to the current one pass, and only a change of
        /// Name is forwarded.
        /// </summary>
        internal static IDisposable SubscribeTerminalChanges() =>
            PluginContext
            .Notifications
            .TerminalChanged
            .Select(args => args.Entity)
            .Where(t => t.Equals(CurrentTerminal))
            .StartWith(CurrentTerminalInternal.Value)
            .DistinctUntilChanged(t => t.Name)
            .Skip(1)
            .Subscribe(CurrentTerminalInternal);

        /// <summary>
        /// Requires a terminal with a non-null name, and returns an empty string when the name is
        /// made only of separators.
        /// </summary>
        internal static string TransactionTerminal => string.Join(string.Empty, CurrentTerminal.Name.Split(Separators, StringSplitOptions.RemoveEmptyEntries));

        internal static string LastAppVersion => PluginContext.Integration.GetApplicationVersion();
    }
}
