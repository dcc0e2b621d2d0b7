namespace PrireTiaAPI
{
    using System.Xml;
    using PrireTia;
    using PrireTia.Tools;

    /// <summary>
    /// What the API does with the engine's print parameters: adds a value (chained), writes them
    /// into a document's XML and passes them as text.
    /// </summary>
    public static class PrintParamsExtensions
    {
        public static PrintParams AddPrintParam(this PrintParams printParams, string key, string value)
        {
            printParams[key] = value;
            return printParams;
        }

        /// <summary>Adds other parameters; a key given again takes the new value.</summary>
        public static void Add(this PrintParams printParams, PrintParams other)
        {
            foreach (var pair in other)
            {
                printParams[pair.Key] = pair.Value;
            }
        }

        /// <summary>Writes the parameters as one element of the given name.</summary>
        internal static void ToXml(this PrintParams printParams, XmlWriter writer, string elementName)
        {
            writer.WriteStartElement(elementName);
            printParams.WriteXml(writer);
            writer.WriteEndElement();
        }

        /// <summary>The parameters as the serialized text the engine's templated printing takes.</summary>
        public static string AsString(this PrintParams printParams)
        {
            return StringSerializer.Serialize(printParams, false);
        }
    }
}
