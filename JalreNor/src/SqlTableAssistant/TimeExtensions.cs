using System;
using System.Globalization;

namespace SqlTableAssistant
{
    public static class TimeExtensions
    {
        //SQL与之一致
        const string FORMAT_DATABASE = "yyyy-MM-dd HH:mm:ss.fff";

        /// <summary>
        /// No offset is written, so the value's Kind is lost. The invariant culture keeps the
        /// Gregorian year and the separators whatever the current culture is.
        /// </summary>
        public static string ToStringDatabase(this DateTime dateTime)
        {
            return dateTime.ToString(FORMAT_DATABASE, CultureInfo.InvariantCulture);
        }
    }
}
