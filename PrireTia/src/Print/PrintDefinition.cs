using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace PrireTia.Print
{
    /// <summary>
    /// One template file (sys.TYPE.xml): a root element whose optional width and system attributes
    /// apply to the document, holding its sections: header, footer, the ones before and after
    /// them, one item section per item type, and free sections.
    /// </summary>
    public class PrintDefinition
    {
        public PrintDefinition(PrintDefinitions definitions, string fileName, string text)
        {
            Definitions = definitions;
            FileName = fileName;
            // sys.PD_platca.xml is the definition PD_platca.
            string name = Path.GetFileNameWithoutExtension(fileName);
            Type = name.Substring(name.IndexOf('.') + 1);
            Items = new Dictionary<string, PrintSection>();
            FreeSections = new List<PrintSection>();

            try
            {
                using (XmlTextReader xr = new XmlTextReader(new StringReader(text)))
                {
                    xr.XmlResolver = null;
                    xr.MoveToContent();
                    Width = xr.GetAttribute(PrintDefinitions.WidthAttributeName);
                    SystemDefinition = Convert.ToBoolean(xr.GetAttribute(PrintDefinitions.SystemAttributeName) ?? "false");
                    xr.Read();
                    while (!xr.EOF)
                    {
                        if (xr.NodeType != XmlNodeType.Element)
                        {
                            xr.Read();
                            continue;
                        }
                        string element = xr.LocalName;
                        PrintSection section = PrintSection.ReadFromXml(xr, definitions);
                        switch (element)
                        {
                            case PrintDefinitions.HeaderElementName: Header = section; break;
                            case PrintDefinitions.FooterElementName: Footer = section; break;
                            case PrintDefinitions.BeforeHeaderElementName: BeforeHeader = section; break;
                            case PrintDefinitions.AfterHeaderElementName: AfterHeader = section; break;
                            case PrintDefinitions.BeforeFooterElementName: BeforeFooter = section; break;
                            case PrintDefinitions.AfterFooterElementName: AfterFooter = section; break;
                            case PrintDefinitions.ItemElementName: Items[section.Type] = section; break;
                            case PrintDefinitions.SectionElementName: FreeSections.Add(section); break;
                        }
                    }
                }
            }
            catch (XmlException ex)
            {
                throw new PrireTiaException((int)PrireTiaErrorCode.PrintEngine.DefinitionFileParseError, "Chyba v šablóne '" + fileName + "': " + ex.Message);
            }
        }

        /// <summary>The set the definition was loaded with; its settings render it.</summary>
        public PrintDefinitions Definitions { get; private set; }
        public string Type { get; private set; }
        public string FileName { get; private set; }
        /// <summary>Empty when the print settings' width applies.</summary>
        public string Width { get; private set; }
        public bool IgnoreCRLF { get; set; }
        /// <summary>A document of the program itself (not a registered one): its footer has no OKP or PKP.</summary>
        public bool SystemDefinition { get; private set; }

        public PrintSection Header { get; private set; }
        public PrintSection Footer { get; private set; }
        public PrintSection BeforeHeader { get; private set; }
        public PrintSection AfterHeader { get; private set; }
        public PrintSection BeforeFooter { get; private set; }
        public PrintSection AfterFooter { get; private set; }
        /// <summary>Item sections by item type.</summary>
        public Dictionary<string, PrintSection> Items { get; private set; }
        public List<PrintSection> FreeSections { get; private set; }

        /// <summary>Throws DefinitionParamsRequired when a part lacks a placeholder the validation asks for.</summary>
        public void Validate(PrintSettings.ValidationDef validation)
        {
            Require(Header, validation.Header, PrintDefinitions.HeaderElementName);
            Require(Footer, validation.Footer, PrintDefinitions.FooterElementName);
            foreach (var item in Items)
                Require(item.Value, validation.Item, item.Key);
            foreach (var itemType in validation.ItemTypes)
                if (Items.ContainsKey(itemType.Key))
                    Require(Items[itemType.Key], itemType.Value, itemType.Key);
        }

        private void Require(PrintSection section, string[] names, string part)
        {
            if (names == null)
                return;
            foreach (string name in names)
                if (section == null || !section.Uses(name))
                    throw new PrireTiaException((int)PrireTiaErrorCode.PrintEngine.DefinitionParamsRequired,
                        "Šablóna '" + Type + "' (" + part + ") neobsahuje povinný údaj {" + name + "}");
        }
    }
}
