/*
 * Converts between eKasa message text and .NET values with the invariant culture, so the system
 * culture never changes what is written or read. Dates use one fixed pattern in both directions,
 * and a string that does not match it exactly reads back as DateTime.MinValue. A malformed number
 * string makes decimal.Parse or double.Parse throw instead.
 */
using System;
using System.Globalization;

namespace PrireTia.WebClient
{
    /// <summary>The number and time formats of the eKasa messages.</summary>
    public static class MessageUtils
    {
        public const string DATETIME_FORMAT = "yyyy-MM-ddTHH:mm:ss";

        public static string getDatetimeAsNormalizedString(DateTime value)
        {
            return value.ToString(DATETIME_FORMAT, CultureInfo.InvariantCulture);
        }

        public static DateTime getDatetimeFromString(string value)
        {
            DateTime result;
            return DateTime.TryParseExact(value, DATETIME_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out result) ? result : DateTime.MinValue;
        }

        public static decimal getDecimalFromString(string value)
        {
            return decimal.Parse(value, NumberStyles.Number, CultureInfo.InvariantCulture);
        }

        public static double getFloatFromString(string value)
        {
            return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>The number of decimal places a value is written with (12.50 has 2).</summary>
        public static int getDecimalPlaces(decimal value)
        {
            // The fourth int from GetBits holds the scale in bits 16 to 23. For 12.50, stored as
            // 1250 with scale 2, the shift and mask give 2.
            return (decimal.GetBits(value)[3] >> 16) & 0xFF;
        }
    }
}
