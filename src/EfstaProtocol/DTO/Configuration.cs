/*
 * Describes a register's identity in three sections sent under the short keys Cmp, Loc and Trm:
 * company, store location and terminal. Every string member uses DefaultValueHandling.Ignore, so a
 * null value is left out of the JSON entirely rather than written as null. An empty string is not
 * the default for a string, so it is still written. The three section properties have no such
 * option.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO
{
    internal sealed class Configuration
    {
        [JsonProperty("Cmp")]
        internal Company Company { get; set; }

        /// <summary>
        /// The property is named Store while its type is Location and its key is Loc; search by the
        /// key when matching it against the wire format.
        /// </summary>
        [JsonProperty("Loc")]
        internal Location Store { get; set; }

        [JsonProperty("Trm")]
        internal Terminal Terminal { get; set; }
    }

    internal sealed class Company
    {
        [JsonProperty("Nam", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string Name { get; set; }

        [JsonProperty("Ctry", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string Country { get; set; }

        [JsonProperty("TaxId", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string TaxId { get; set; }

        /// <summary>
        /// This key is the only lowercase one in the company section; the same "label" spelling is
        /// used in Location.
        /// </summary>
        [JsonProperty("label", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string Label { get; set; }

        [JsonProperty("Adr", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string Address { get; set; }

        [JsonProperty("AdrNr", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string AddressNumber { get; set; }

        [JsonProperty("City", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string City { get; set; }

        [JsonProperty("Zip", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string Postcode { get; set; }

        [JsonProperty("Info", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string Info { get; set; }
    }

    internal sealed class Location
    {
        /// <summary>
        /// Uses the same TL key as RequestBase.TransactionLocation, which every request fills from
        /// RestaurantInfoManager.
        /// </summary>
        [JsonProperty("TL", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string TransactionLocation { get; set; }

        [JsonProperty("Nam", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string Name { get; set; }

        [JsonProperty("Adr", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string Address { get; set; }

        [JsonProperty("AdrNr", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string AddressNumber { get; set; }

        [JsonProperty("Zip", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string Postcode { get; set; }

        [JsonProperty("City", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string City { get; set; }

        [JsonProperty("label", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string Label { get; set; }
    }

    internal sealed class Terminal
    {
        /// <summary>
        /// Uses the same TT key as RequestBase.TransactionTerminal.
        /// </summary>
        [JsonProperty("TT", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string TransactionTerminal { get; set; }

        [JsonProperty("SW", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string Software { get; set; }

        /// <summary>
        /// Unlike the other terminal keys, this one is spelled out in full as SWVersion.
        /// </summary>
        [JsonProperty("SWVersion", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string SoftwareVersion { get; set; }

        [JsonProperty("HW", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string Hardware { get; set; }

        [JsonProperty("Serial", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string Serial { get; set; }
    }
}
