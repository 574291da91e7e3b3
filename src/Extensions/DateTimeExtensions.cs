using System;
using System.Globalization;

namespace Brarovo.Front.Api.MivoZo.Extensions
{
    /// <summary>
    /// Provides extensions for DateTime
    /// </summary>
    internal static class DateTimeExtensions
    {
        /// <summary>
        /// Converts a DateTime to string using format - yyyy'-'MM'-'dd'T'HH':'mm':'ss
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        internal static string ToSortableString(this DateTime dateTime)
        {
            // The "s" pattern is culture independent, has no fractional seconds and no offset, so
            // two strings sort in the same order as their values.
            return dateTime.ToString("s", CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Converts a DateTime to string using format - dd-MM-yyyy HH:mm:ss
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        internal static string ToCustomString(this DateTime dateTime)
        {
            // Day comes first, so these strings do not sort chronologically; use ToSortableString
            // where order matters.
            return dateTime.ToString("dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
