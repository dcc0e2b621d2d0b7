/*
 * Turns any object into XML text and back with XmlSerializer. The text has no XML declaration and
 * no namespace declarations, and reading it refuses DTDs.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace PrireTia.Tools
{
    /// <summary>Objects to XML text and back, through the XmlSerializer.</summary>
    public static class StringSerializer
    {
        public static string Serialize(object value, bool indent)
        {
            var settings = new XmlWriterSettings { Indent = indent, OmitXmlDeclaration = true, Encoding = new UTF8Encoding(false) };
            var namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops the serializer from adding its
            // xsi and xsd declarations to the root.
            namespaces.Add(string.Empty, string.Empty);
            using (var text = new StringWriter())
            {
                // The writer is disposed before ToString, so its buffered output has been flushed
                // into the text.
                using (XmlWriter writer = XmlWriter.Create(text, settings))
                    new XmlSerializer(value.GetType()).Serialize(writer, value, namespaces);
                return text.ToString();
            }
        }

        public static object Deserialize(string text, Type type)
        {
            // DTDs are refused and nothing external is resolved, so the input cannot pull in other
            // files.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (XmlReader reader = XmlReader.Create(new StringReader(text), settings))
                return new XmlSerializer(type).Deserialize(reader);
        }
    }
}
