/*
 * Models one eKasa document as public string fields that mirror its XML attributes, plus lists of
 * items and payments and a set of print parameters. The XML constructor fills the fields by
 * reflection, matching each root attribute name to a public string field, and collects the Item
 * and Payment elements. ToXml walks the same fields back out, so a field's name is its attribute
 * name in both directions. The four-argument constructor adds the receipt id from a response and
 * the receipt number from a stamp. createQrCode and getPkpData join fields into fixed texts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using PrireTia.CHDU;

namespace PrireTia.WebClient
{
    /// <summary>
    /// One document of the eKasa: a receipt (ReceiptData with its Items) or a location
    /// (LocationData), read from the request XML that the API prepares and that the CHDU keeps.
    /// The values are the XML's attributes as they stand; the UID, PKP and OKP are set on the
    /// way through the registration.
    /// </summary>
    public class DataMessage
    {
        public const string RECEIPT_ELEMENT = "ReceiptData";
        public const string LOCATION_ELEMENT = "LocationData";
        public const string ITEM_ELEMENT = "Item";
        public const string PAYMENT_ELEMENT = "Payment";
        public const string PRINT_PARAMS_ELEMENT = "PrintParams";

        /// <summary>
        /// Each field name doubles as its XML attribute name, so renaming a field changes the XML
        /// that is read and written.
        /// </summary>
        public string receiptType, receiptId, receiptNumber, paragonNumber, invoiceNumber, customerId;
        public string dic, icDph, ico, cashRegisterCode, amount;
        public string taxFreeAmount, taxBaseBasic, taxBaseReduced, basicVatAmount, reducedVatAmount;
        public string issueDate, createDate;
        /// <summary>The change given back, from the payments' element.</summary>
        public string change;
        /// <summary>The payments: type (1 to 5) and amount.</summary>
        public List<KeyValuePair<int, decimal>> payments = new List<KeyValuePair<int, decimal>>();
        public string okp, pkp;
        public string streetName, buildingNumber, propertyRegistrationNumber, municipality, postalCode, axisX, axisY, locationOther;
        /// <summary>
        /// blank is a bool, so the reflection loops neither fill it from XML nor write it out.
        /// </summary>
        public bool blank;
        public List<ReceiptItem> items = new List<ReceiptItem>();
        public PrintParams PrintParams = new PrintParams();

        public DataMessage()
        {
        }

        public DataMessage(string xml)
        {
            var document = new XmlDocument { XmlResolver = null };
            document.LoadXml(xml);
            XmlElement root = document.DocumentElement;
            // Decides which root element ToXml writes back: LocationData or ReceiptData.
            SpravaHlaseniaPolohy = root.LocalName == LOCATION_ELEMENT;
            foreach (XmlAttribute attribute in root.Attributes)
            {
                // GetField matches public fields by exact, case-sensitive name. Unknown or
                // differently cased attributes are dropped silently, and non-string fields are
                // never filled.
                var field = typeof(DataMessage).GetField(attribute.LocalName);
                if (field != null && field.FieldType == typeof(string))
                    field.SetValue(this, attribute.Value);
            }
            // GetElementsByTagName searches all descendants, so Item elements are found with or
            // without the Items wrapper that ToXml writes.
            foreach (XmlElement element in root.GetElementsByTagName(ITEM_ELEMENT))
                items.Add(new ReceiptItem(element));
            foreach (XmlElement element in root.GetElementsByTagName(PAYMENT_ELEMENT))
            {
                // Taken from each payment's parent, so the value from the last Payments element
                // read wins.
                change = ((XmlElement)element.ParentNode).GetAttribute("change");
                // A missing or non-numeric type attribute makes int.Parse throw. The amount goes
                // through MessageUtils.
                payments.Add(new KeyValuePair<int, decimal>(int.Parse(element.GetAttribute("type")), MessageUtils.getDecimalFromString(element.GetAttribute("amount"))));
            }
            // Keeps the empty default when the root has no PrintParams child, so the property is
            // never left null after parsing.
            PrintParams = ReadPrintParams(root) ?? PrintParams;
        }

        /// <summary>The print parameters an element holds in its PrintParams child, or null.</summary>
        internal static PrintParams ReadPrintParams(XmlElement element)
        {
            // Only direct children are searched, so an Item's own PrintParams is never taken for
            // the document's.
            foreach (XmlNode child in element.ChildNodes)
                if (child.LocalName == PRINT_PARAMS_ELEMENT)
                    return (PrintParams)new System.Xml.Serialization.XmlSerializer(typeof(PrintParams), new System.Xml.Serialization.XmlRootAttribute(PRINT_PARAMS_ELEMENT)).Deserialize(new XmlNodeReader(child));
            return null;
        }

        internal static void WritePrintParams(XmlElement element, PrintParams printParams)
        {
            // Writes nothing for null or empty parameters. ReadPrintParams then finds no element
            // and the reader keeps its empty default.
            if (printParams == null || printParams.Count == 0)
                return;
            var text = new StringWriter();
            var namespaces = new System.Xml.Serialization.XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);
            new System.Xml.Serialization.XmlSerializer(typeof(PrintParams), new System.Xml.Serialization.XmlRootAttribute(PRINT_PARAMS_ELEMENT)).Serialize(text, printParams, namespaces);
            var document = new XmlDocument();
            document.LoadXml(text.ToString());
            // The serialized element belongs to a separate XmlDocument. AppendChild rejects a node
            // from another document, so ImportNode copies it into the target's document first.
            element.AppendChild(element.OwnerDocument.ImportNode(document.DocumentElement, true));
        }

        /// <summary>The document a CHDU message keeps: its request, and the UID and OKP of its stamp and response.</summary>
        public DataMessage(string request, string response, string printMessage, MessageStamp stamp) : this(request)
        {
            // The response's receipt id replaces the request's only when the response carries one.
            // An empty response leaves the request's value.
            if (!string.IsNullOrEmpty(response))
            {
                var answer = new ResponseMessage(response);
                if (!string.IsNullOrEmpty(answer.getReceiptId()))
                    receiptId = answer.getReceiptId();
            }
            // The stamp fills receiptNumber only when the request had none and the stamp's number
            // is nonzero; for example, 42 becomes "42".
            if (stamp != null && string.IsNullOrEmpty(receiptNumber) && stamp.ReceiptNumber != 0)
                receiptNumber = stamp.ReceiptNumber.ToString();
        }

        public static DataMessage GetDataMessage(string request, string response, string printMessage, MessageStamp stamp)
        {
            // An empty request yields null instead of letting LoadXml throw on empty text.
            if (string.IsNullOrEmpty(request))
                return null;
            return new DataMessage(request, response, printMessage, stamp);
        }

        public bool SpravaHlaseniaPolohy { get; private set; }

        /// <summary>A receipt written on paper first (paragon) and registered afterwards.</summary>
        public bool JeParagon
        {
            get { return !string.IsNullOrEmpty(paragonNumber); }
        }

        public DateTime createDateDT
        {
            get { return MessageUtils.getDatetimeFromString(createDate); }
        }

        public DateTime issueDateDT
        {
            get { return MessageUtils.getDatetimeFromString(issueDate); }
        }

        public string getAmount() { return amount; }
        public string getOkp() { return okp; }
        public string getReceiptId() { return receiptId; }
        public string getTaxFreeAmount() { return taxFreeAmount; }
        public string getTaxBaseBasic() { return taxBaseBasic; }
        public string getTaxBaseReduced() { return taxBaseReduced; }
        public string getBasicVatAmount() { return basicVatAmount; }
        public string getReducedVatAmount() { return reducedVatAmount; }

        /// <summary>
        /// The text of the document's QR code: its UID when it was registered, else the OKP with
        /// the cash register code, time, number and amount.
        /// </summary>
        public string createQrCode()
        {
            // A stored receipt id alone forms the QR text. Otherwise five fields are joined by
            // colons: okp "O", code "C", createDate "T", number "7" and amount "9.90" give
            // "O:C:T:7:9.90". Null fields become empty between the colons.
            if (!string.IsNullOrEmpty(receiptId))
                return receiptId;
            return string.Join(":", okp, cashRegisterCode, createDate, receiptNumber, amount);
        }

        /// <summary>The text the PKP signs: DIČ, cash register, number, type, time and amount.</summary>
        public string getPkpData()
        {
            // The field order and separator are fixed. For example, dic "D", code "C", number "7",
            // type "PD", createDate "T" and amount "9.90" give "D|C|7|PD|T|9.90". A null field
            // leaves an empty slot, but all five separators stay.
            return string.Join("|", dic, cashRegisterCode, receiptNumber, receiptType, createDate, amount);
        }

        /// <summary>The document as XML, with what the registration added (PKP, OKP).</summary>
        public string ToXml()
        {
            var document = new XmlDocument();
            XmlElement root = document.CreateElement(SpravaHlaseniaPolohy ? LOCATION_ELEMENT : RECEIPT_ELEMENT);
            document.AppendChild(root);
            foreach (var field in typeof(DataMessage).GetFields())
            {
                // IsLiteral skips the public const element names, which GetFields also returns as
                // string fields. Without this check, RECEIPT_ELEMENT and its siblings would be
                // written as attributes.
                string value = field.FieldType == typeof(string) && !field.IsLiteral ? (string)field.GetValue(this) : null;
                // Null and empty values are left out, so an empty attribute in the source XML does
                // not survive a round trip.
                if (!string.IsNullOrEmpty(value))
                    root.SetAttribute(field.Name, value);
            }
            if (items.Count > 0)
            {
                XmlElement list = document.CreateElement("Items");
                root.AppendChild(list);
                foreach (ReceiptItem item in items)
                    list.AppendChild(item.ToXml(document));
            }
            if (payments.Count > 0)
            {
                XmlElement list = document.CreateElement("Payments");
                root.AppendChild(list);
                // A null change is written as "0".
                list.SetAttribute("change", change ?? "0");
                foreach (var payment in payments)
                {
                    XmlElement element = document.CreateElement(PAYMENT_ELEMENT);
                    element.SetAttribute("type", payment.Key.ToString());
                    // Invariant culture keeps a dot as the decimal separator whatever the
                    // machine's locale, e.g. 12.50 becomes "12.50".
                    element.SetAttribute("amount", payment.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    list.AppendChild(element);
                }
            }
            // Written after Items and Payments. ReadPrintParams finds it by name among the root's
            // direct children, so its position does not matter when reading back.
            WritePrintParams(root, PrintParams);
            return document.OuterXml;
        }
    }

    /// <summary>One line of a receipt.</summary>
    public class ReceiptItem
    {
        public string itemType, printItemType, name, price, quantity, vatRate, referenceReceiptId, specialRegulation;
        /// <summary>
        /// Starts empty, so ToXml writes no PrintParams element for this item unless entries are
        /// added.
        /// </summary>
        public PrintParams PrintParams = new PrintParams();

        public ReceiptItem()
        {
        }

        internal ReceiptItem(XmlElement element)
        {
            // Uses the same name-to-field reflection mapping as DataMessage. Attributes without a
            // matching public string field are ignored.
            foreach (XmlAttribute attribute in element.Attributes)
            {
                var field = typeof(ReceiptItem).GetField(attribute.LocalName);
                if (field != null && field.FieldType == typeof(string))
                    field.SetValue(this, attribute.Value);
            }
            PrintParams = DataMessage.ReadPrintParams(element) ?? PrintParams;
        }

        internal XmlElement ToXml(XmlDocument document)
        {
            XmlElement element = document.CreateElement(DataMessage.ITEM_ELEMENT);
            foreach (var field in typeof(ReceiptItem).GetFields())
            {
                // As in DataMessage.ToXml, null and empty fields are left out. ReceiptItem
                // declares no constants, so no IsLiteral check is made here.
                string value = field.FieldType == typeof(string) ? (string)field.GetValue(this) : null;
                if (!string.IsNullOrEmpty(value))
                    element.SetAttribute(field.Name, value);
            }
            DataMessage.WritePrintParams(element, PrintParams);
            return element;
        }
    }
}
