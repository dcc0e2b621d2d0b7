using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;

using PrireTia.WebClient;

namespace PrireTia.Print
{
    /// <summary>
    /// One part of a template: its text (the element's inner markup) with placeholders.
    /// {name} takes the value of the item, the document, their print parameters or the identity
    /// data of that name; {@flag} the text PrintSettings.ResolvePlaceholder gives the flag
    /// ({@kod}, the copy label, only on a copy).
    /// </summary>
    public class PrintSection
    {
        private static readonly Regex Placeholder = new Regex(@"\{(@?)([\w.]+)\}");
        private readonly string text;

        public PrintSection(XmlTextReader xr, PrintDefinitions definitions)
        {
            xr.MoveToContent();
            Type = xr.GetAttribute(PrintDefinitions.TypeAttributeName) ?? xr.LocalName;
            text = xr.ReadInnerXml();
        }

        /// <summary>Reads the element the reader stands on (or the next one) as a header, footer or plain section.</summary>
        public static PrintSection ReadFromXml(XmlTextReader xr, PrintDefinitions definitions)
        {
            xr.MoveToContent();
            switch (xr.LocalName)
            {
                case PrintDefinitions.HeaderElementName:
                    return new PrintHeader(xr, definitions);
                case PrintDefinitions.FooterElementName:
                    return new PrintFooter(xr, definitions);
                default:
                    return new PrintSection(xr, definitions);
            }
        }

        /// <summary>The section's type attribute (an item type for items), else its element name.</summary>
        public string Type { get; private set; }

        public virtual string GetContent(PrintDefinition pd, DataMessage dataMessage, ReceiptItem receiptItem, IdentityData identityData, PrintSettings printSettings, bool kopia, bool neplatnyDoklad)
        {
            return Fill(name => Value(receiptItem, name) ?? Param(receiptItem?.PrintParams, name) ?? Value(dataMessage, name)
                ?? Param(dataMessage?.PrintParams, name) ?? identityData?.GetParam(name), printSettings, kopia);
        }

        public string GetContentSimple(PrintDefinition pd, PrintParams printParams, IdentityData identityData, PrintSettings printSettings, object data, bool kopia, bool neplatnyDoklad)
        {
            return Fill(name => Param(printParams, name) ?? Value(data, name) ?? identityData?.GetParam(name), printSettings, kopia);
        }

        internal bool Uses(string name)
        {
            return text.Contains("{" + name + "}");
        }

        private string Fill(Func<string, string> value, PrintSettings printSettings, bool kopia)
        {
            return Placeholder.Replace(text, m =>
            {
                string name = m.Groups[2].Value;
                if (m.Groups[1].Length == 0)
                    return value(name) ?? string.Empty;
                return name == "kod" && !kopia ? string.Empty : printSettings.ResolvePlaceholder(name);
            });
        }

        private static string Param(PrintParams printParams, string name)
        {
            string value = null;
            if (printParams != null)
                printParams.TryGetValue(name, out value);
            return value;
        }

        /// <summary>The public field or property of that name, as text.</summary>
        private static string Value(object data, string name)
        {
            if (data == null)
                return null;
            FieldInfo field = data.GetType().GetField(name);
            if (field != null)
                return field.GetValue(data)?.ToString();
            PropertyInfo property = data.GetType().GetProperty(name);
            if (property != null && property.GetIndexParameters().Length == 0)
                return property.GetValue(data, null)?.ToString();
            return null;
        }
    }
}
