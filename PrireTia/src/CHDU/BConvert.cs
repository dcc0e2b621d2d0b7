/*
 * Parses CHDU field texts into numbers, dates and versions, falling back to a caller's default or
 * 0.0 when parsing fails. GetObjectBytes and GetObject form a pair: objects are written as UTF-8
 * XML with no byte order mark, no declaration and no namespace attributes. Reading decodes with
 * the same encoding and first strips trailing NUL padding, so padded block data still parses.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace PrireTia.CHDU
{
    /// <summary>
    /// Conversions of CHDU record fields: texts to numbers and dates with a default, bytes to
    /// text, objects to XML bytes and back. Numbers are invariant and decimals keep their scale,
    /// so a stamp read back hashes as it was written.
    /// </summary>
    public static class BConvert
    {
        /// <summary>
        /// Null or malformed text, such as "12a", returns defaultValue, because TryParse fails.
        /// </summary>
        public static long StringToLong(this string value, long defaultValue)
        {
            long result;
            return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public static int StringToInt(this string value, int defaultValue)
        {
            int result;
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        /// <summary>
        /// NumberStyles.Number takes a sign, thousands separators and a decimal point but no
        /// exponent, so "1,234.50" gives 1234.50.
        /// </summary>
        public static decimal StringToDecimal(this string value, decimal defaultValue)
        {
            decimal result;
            return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        /// <summary>
        /// The text must match format exactly, or defaultValue comes back.
        /// </summary>
        public static DateTime StringToDateTime(this string value, string format, DateTime defaultValue)
        {
            DateTime result;
            return DateTime.TryParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out result) ? result : defaultValue;
        }

        /// <summary>
        /// An unparseable text gives 0.0 rather than null, so the result can always be compared.
        /// </summary>
        public static Version StringToVersion(string value)
        {
            Version result;
            return Version.TryParse(value, out result) ? result : new Version(0, 0);
        }

        /// <summary>
        /// NUL padding is cut, so "AB\0\0" decodes to "AB"; null data gives an empty string.
        /// </summary>
        public static string BytesToString(this byte[] data, Encoding encoding)
        {
            return data == null ? string.Empty : encoding.GetString(data).TrimEnd('\0');
        }

        public static byte[] GetObjectBytes(this object value)
        {
            var namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to no namespace stops the serializer from writing xmlns:xsi
            // and xmlns:xsd.
            namespaces.Add(string.Empty, string.Empty);
            using (var stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), OmitXmlDeclaration = true }))
                    new XmlSerializer(value.GetType()).Serialize(writer, value, namespaces);
                // The writer is disposed first, which flushes it, so ToArray sees the whole
                // document.
                return stream.ToArray();
            }
        }

        public static object GetObject(byte[] data, Type type)
        {
            // A DTD in the data makes reading throw, and external references are not resolved.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (XmlReader reader = XmlReader.Create(new StringReader(data.BytesToString(new UTF8Encoding(false))), settings))
                return new XmlSerializer(type).Deserialize(reader);
        }

        public static T GetObject<T>(byte[] data)
        {
            return (T)GetObject(data, typeof(T));
        }
    }
}
