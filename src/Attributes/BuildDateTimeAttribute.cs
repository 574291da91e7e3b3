/*
 * Assembly-level attribute that keeps a build date string and parses it as day.month.year with the
 * Russian culture each time BuildDateTime is read.
 */
using System;
using System.Globalization;

namespace Brarovo.Front.Api.MivoZo.Attributes
{
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
    internal sealed class BuildDateTimeAttribute : Attribute
    {
        private readonly string _date;

        /// <summary>
        /// Parsing happens on every read, not in the constructor, so a malformed string throws
        /// FormatException only here; "05.03.2021" yields 5 March 2021.
        /// </summary>
        public DateTime BuildDateTime => DateTime.ParseExact(_date, "dd.MM.yyyy", new CultureInfo("ru-Ru"));

        public BuildDateTimeAttribute(string buildDateTime)
        {
            _date = buildDateTime;
        }
    }
}
