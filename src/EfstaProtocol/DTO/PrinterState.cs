/*
 * Printer status report read from the service. Almost every field is a plain string, including
 * ones that look numeric or boolean such as MaxSpace, FreeSpace, Registered and DocPrintPending,
 * so any parsing is left to the consumer. The typed flags are grouped in PrinterSimpleState.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO
{
    internal sealed class PrinterState
    {
        [JsonProperty]
        internal string ModuleName { get; set; }

        /// <summary>
        /// The ID key is mapped to PrinterSerial.
        /// </summary>
        [JsonProperty("ID")]
        internal string PrinterSerial { get; set; }

        /// <summary>
        /// The ZI key is mapped to an int; if the key is missing, the value stays 0.
        /// </summary>
        [JsonProperty("ZI")]
        internal int ZReportIndex { get; set; }

        [JsonProperty]
        internal PrinterSimpleState SimpleState { get; set; }

        [JsonProperty]
        internal string Registered { get; set; }

        [JsonProperty]
        internal string Assigned { get; set; }

        [JsonProperty]
        internal string CashRegisterCode { get; set; }

        [JsonProperty]
        internal string StorageOnline { get; set; }

        [JsonProperty]
        internal string PrinterWork { get; set; }

        [JsonProperty]
        internal string MaxSpace { get; set; }

        [JsonProperty]
        internal string FreeSpace { get; set; }

        [JsonProperty]
        internal string DocPrintPending { get; set; }

        [JsonProperty]
        internal string MiddlewareVersion { get; set; }

        /// <summary>
        /// VAT1 through VAT5 are five separate string slots rather than a list, so a sixth rate
        /// would need a new property.
        /// </summary>
        [JsonProperty]
        internal string VAT1 { get; set; }

        [JsonProperty]
        internal string VAT2 { get; set; }

        [JsonProperty]
        internal string VAT3 { get; set; }

        [JsonProperty]
        internal string VAT4 { get; set; }

        [JsonProperty]
        internal string VAT5 { get; set; }

        [JsonProperty]
        internal string EuroMode { get; set; }

        [JsonProperty]
        internal string Preparation { get; set; }

        [JsonProperty]
        internal string Switch { get; set; }

        [JsonProperty]
        internal string TransitionEnd { get; set; }

        [JsonProperty]
        internal string Rate { get; set; }

        [JsonProperty]
        internal string Drawer { get; set; }

        [JsonProperty]
        internal string NextDayClosingRequired { get; set; }
    }

    /// <summary>
    /// Typed state flags within PrinterState. A key that is absent from the JSON leaves its bool
    /// false, so a missing flag looks the same as a reported false. NextZRequired and CertExpires
    /// are strings.
    /// </summary>
    internal sealed class PrinterSimpleState
    {
        [JsonProperty]
        internal bool DayOpen { get; set; }

        [JsonProperty]
        internal bool ZRequired { get; set; }

        [JsonProperty]
        internal string NextZRequired { get; set; }

        [JsonProperty]
        internal bool DrawerOpen { get; set; }

        [JsonProperty]
        internal bool PaperNearEnd { get; set; }

        [JsonProperty]
        internal bool PaperEnd { get; set; }

        [JsonProperty]
        internal bool CoverOpen { get; set; }

        [JsonProperty]
        internal bool MemAlmostFull { get; set; }

        [JsonProperty]
        internal bool MemFull { get; set; }

        [JsonProperty]
        internal string CertExpires { get; set; }
    }
}
