/*
 * Defines the fixed set of audit event kinds, each pairing a numeric code with a general category
 * title and a description text. Because the constructor is private and the class is sealed, the
 * static readonly instances declared here are the only values that can exist. Several descriptions
 * contain composite-format placeholders such as {0}, {1} and {2}, which callers must fill in
 * before sending. DateTime is not stored: each read takes the current local clock through
 * ToSortableString, so two reads of the same instance can return different values.
 */
using System;
using Brarovo.Front.Api.MivoZo.Extensions;

namespace Brarovo.Front.Api.MivoZo.EfstaProtocol
{
    internal sealed class AuditEvent
    {
        internal int Code { get; }

        internal string Title { get; }

        internal string Description { get; }

        /// <summary>
        /// The local time at which the entry is read, i.e. when its audit is created.
        /// </summary>
        internal string DateTime => System.DateTime.Now.ToSortableString();

        /// <summary>
        /// Codes are not unique: 80 is shared by plugin start, register start and user logon, and
        /// 40 by the matching stop and logout events, so only Description tells them apart.
        /// </summary>
        internal static readonly AuditEvent PluginStarted = new AuditEvent(80, "Starting up the terminal, connecting, logging in", "MELTARO Plugin Started");
        internal static readonly AuditEvent PluginStopped = new AuditEvent(40, "Stopping the terminal, disconnecting, logging off", "MELTARO Plugin Stopped");
        internal static readonly AuditEvent CashRegisterStarted = new AuditEvent(80, "Starting up the terminal, connecting, logging in", "MELTARO Fiscal Register Started");
        internal static readonly AuditEvent CashRegisterStopped = new AuditEvent(40, "Stopping the terminal, disconnecting, logging off", "MELTARO Fiscal Register Stopped");
        /// <summary>
        /// The {0} placeholder in this description must be filled in, for example "User Anna Logged
        /// In" from format argument "Anna".
        /// </summary>
        internal static readonly AuditEvent UserLogon = new AuditEvent(80, "Starting up the terminal, connecting, logging in", "User {0} Logged In");
        internal static readonly AuditEvent UserLogout = new AuditEvent(40, "Stopping the terminal, disconnecting, logging off", "User {0} Logged Out");
        internal static readonly AuditEvent PrinterUnavailable = new AuditEvent(150, "Printer unavailable", "Printer is unavailable");
        /// <summary>
        /// Two placeholders: {0} is the duplicate number and {1} is the order number, in that
        /// order.
        /// </summary>
        internal static readonly AuditEvent BillChequeDuplicate = new AuditEvent(155, "Duplicate of a note (bill)", "Bill duplicate #{0} printed for order #{1}");
        internal static readonly AuditEvent BillChequeCanceled = new AuditEvent(324, "Abandonment of a validated note (bill)", "Guest bill cancellation on order #{0} created on {1}");
        internal static readonly AuditEvent OrderDeleted = new AuditEvent(320, "Abandonment of a commercial sale (transaction) not yet recorded", "Order #{0} created on {1} deleted");
        /// <summary>
        /// Three placeholders: {0} and {1} describe the item, and {2} is the order number.
        /// </summary>
        internal static readonly AuditEvent OrderItemDeleted = new AuditEvent(323, "Cancellation of an article line", "Item {0} {1} deleted from the order #{2}");
        internal static readonly AuditEvent CafeSessionClosed = new AuditEvent(170, "Treatment of cash register closure and balance", "Cash shift closure #{0} opened at {1}");
        /// <summary>
        /// The major and minor variants share the description text and differ only by code (250
        /// versus 255), so the caller's choice of instance decides which code is audited.
        /// </summary>
        internal static readonly AuditEvent AppMajorVersionChanged = new AuditEvent(250, "Installation of a new major version of the software", "New app version installed {0}");
        internal static readonly AuditEvent AppMinorVersionChanged = new AuditEvent(255, "Installation of a new minor version of the software", "New app version installed {0}");
        internal static readonly AuditEvent PluginMajorVersionChanged = new AuditEvent(250, "Installation of a new major version of the software", "New plugin version installed {0}");
        internal static readonly AuditEvent PluginMinorVersionChanged = new AuditEvent(255, "Installation of a new minor version of the software", "New plugin version installed {0}");
        internal static readonly AuditEvent RestaurantPropertiesChanged = new AuditEvent(410, "Change of data regarding the identification of the taxable company or agent", "Store properties changed");
        /// <summary>
        /// The ConnectionLost and ConnectionRestored codes (70 and 120) bracket an offline period;
        /// SyncStarted and SyncEnded describe the resend that follows it.
        /// </summary>
        internal static readonly AuditEvent ConnectionLost = new AuditEvent(70, "Start of degraded mode (offline, ...)", "Connection to EFR service lost");
        internal static readonly AuditEvent ConnectionRestored = new AuditEvent(120, "End of degraded mode", "Connection to EFR service restored");
        internal static readonly AuditEvent SyncStarted = new AuditEvent(123, "Forced data forwarding to the central system", "Start sending data queue to EFR after reconnection");
        internal static readonly AuditEvent SyncEnded = new AuditEvent(125, "Centralization of data after the end of the downgraded mode", "All data synced with EFR after reconnection");

        /// <summary>
        /// A null title or description throws ArgumentNullException at type initialization; code is
        /// not checked, so any int is accepted.
        /// </summary>
        private AuditEvent(int code, string title, string description)
        {
            Code = code;
            Title = title ?? throw new ArgumentNullException(nameof(title));
            Description = description ?? throw new ArgumentNullException(nameof(description));
        }
    }
}
