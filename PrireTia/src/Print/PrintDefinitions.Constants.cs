/*
 * Holds the XML element and attribute names that the template readers look for, the default
 * values, and the texts that are shown to users. All of them are compile-time string constants. A
 * name changed here must still match the template files already in use. Defaults are kept as text,
 * in the same form the attributes carry, not as numbers or booleans.
 */
namespace PrireTia.Print
{
    /// <summary>
    /// The element and attribute names of the template files (the print settings file, the
    /// validations and the definitions), their defaults, and the texts the settings give.
    /// </summary>
    public partial class PrintDefinitions
    {
        // print settings file: <printSettings>
        public const string PrintSettingsElementName = "printSettings";
        /// <summary>
        /// DefaultEncoding is a Windows code-page name of the kind System.Text.Encoding.GetEncoding
        /// accepts. The engine encodes every printed text with the encoding from the print
        /// settings, so this setting decides which bytes the printer receives.
        /// </summary>
        public const string Encoding = "encoding";
        public const string DefaultEncoding = "windows-1250";
        public const string PrinterType = "printerType";
        public const string ECashDrawerMode = "cashDrawerMode";
        public const string QuantityPrecision = "quantityPrecision";
        public const string IgnoreCRLF = "ignoreCRLF";
        /// <summary>
        /// The default is the text "false", not a bool, so it is compared or parsed as text.
        /// </summary>
        public const string DefaultIgnoreCRLF = "false";
        public const string NewIgnoreLine = "\n";

        // <paperRoll>
        public const string PaperRollElementName = "paperRoll";
        public const string LineLengthAttributeName = "lineLength";
        public const string WidthAttributeName = "width";
        /// <summary>
        /// The default width keeps its unit in the text ("80mm"), unlike lineLength, which has no
        /// default here.
        /// </summary>
        public const string DefaultWidth = "80mm";

        // <qrCode>
        public const string QRCodeElementName = "qrCode";
        public const string DotSizeAttributeName = "dotSize";
        /// <summary>
        /// The default dot size is also kept as text, in the same form as the dotSize attribute.
        /// </summary>
        public const string QRCodeDefaultDotSize = "4";
        public const string QRCodePrintModeName = "printMode";
        public const string QRCodePrintDotSizeName = "printDotSize";
        public const string QRCodePrintDensityName = "printDensity";

        // <node>: an HTML tag and what the printer gets for it
        public const string NodeElementName = "node";
        /// <summary>
        /// The engine looks up node definitions by their name attribute. For example,
        /// OpenCashDrawer finds the node named after the cash drawer mode and prints the node's
        /// start tag as the drawer command.
        /// </summary>
        public const string NameAttributeName = "name";
        public const string PrintOnAttributeName = "printOn";
        public const string PrintOffAttributeName = "printOff";
        public const string ValueIsHexaAttributeName = "hexa";
        public const string HexaValueOfBoolAttributeName = "true";
        public const string HtmlStyleAttributeName = "htmlStyle";
        public const string NoHtmlAttributeName = "noHtml";
        public const string NoPrintAttributeName = "noPrint";

        // <payment>
        public const string TypesOfPayment = "payment";
        /// <summary>
        /// The texts below allow payment indexes 1 to 5. This matches the five payment slots
        /// (Amount_P1 to Amount_P5) that Store fills in the stamp.
        /// </summary>
        public const string PaymentIndex = "index";
        public const string Payment = "name";
        public const string Currency = "currency";
        public const string DecimalPlaces = "decimalPlaces";
        public const string ChangeMoney = "changeMoney";

        // <mailing>
        public const string MailingsElementName = "mailing";
        public const string MailingDocumentAttributeName = "document";
        public const string MailingAddress = "mailTo";
        public const string MailingSubject = "subject";

        // <validations>/<validation>: the placeholders a definition's parts must hold
        public const string ValidationsElementName = "validations";
        public const string Ids = "ids";
        public const string ValidationElementName = "validation";
        /// <summary>
        /// PrintSection reads this attribute as its Type. A section without it takes its element's
        /// local name instead.
        /// </summary>
        public const string TypeAttributeName = "type";
        public const string HeaderAttributeName = "header";
        public const string FooterAttributeName = "footer";
        public const string ItemAttributeName = "item";
        public const string ItemA1AttributeName = "itemA1";
        public const string ItemARAttributeName = "itemAR";
        public const string ItemA10AttributeName = "itemA10";
        public const string ItemA15AttributeName = "itemA15";
        public const string ItemA20AttributeName = "itemA20";
        public const string ItemHSAttributeName = "itemHS";
        public const string ItemSLAttributeName = "itemSL";

        // a definition (sys.*): its root element's attributes and its sections
        public const string SystemAttributeName = "system";
        /// <summary>
        /// PrintSection.ReadFromXml turns only the header and footer element names into PrintHeader
        /// and PrintFooter. The before and after names, item and section all become plain
        /// PrintSection objects.
        /// </summary>
        public const string HeaderElementName = "header";
        public const string FooterElementName = "footer";
        public const string BeforeHeaderElementName = "beforeHeader";
        public const string AfterHeaderElementName = "afterHeader";
        public const string BeforeFooterElementName = "beforeFooter";
        public const string AfterFooterElementName = "afterFooter";
        public const string ItemElementName = "item";
        public const string SectionElementName = "section";

        // texts
        public const string Exception = "Chyba v nastavení tlače: ";
        public const string MailingDefinitionExsits = "Mailová definícia dokladu '{0}' už existuje";
        public const string PaymentIndexWrong = "Nesprávny index platidla {0}, povolené sú 1 až 5";
        public const string PaymentIndexIncorrect = "Index platidla {0} je mimo rozsahu 1 až 5";
        public const string PaymentIndexEmpty = "Chýba index platidla";
        public const string InvoiceNumberOfPayments = "Počet platieb";
        public const string InvoicePaymentsTerm = "Súčet príjmov";
        public const string InvoiceExpenses = "Súčet výdavkov";
        public const string InformationalTicket = "Informatívny doklad";
        public const string StornoTicket = "Stornovaný doklad";
        public const string CopyOfTicket = "Kópia dokladu";
    }
}
