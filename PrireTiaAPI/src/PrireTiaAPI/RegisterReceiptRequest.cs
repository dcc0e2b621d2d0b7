namespace PrireTiaAPI
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;
    using Newtonsoft.Json;
    using PrireTia;
    using PrireTia.Print;
    using PrireTia.WebClient;

    /// <summary>
    /// A document to register (receipt, invalid receipt, invoice payment, cash in, cash out): its
    /// type, amounts, items and payments. PrepareReceipt gives the document XML that the engine
    /// reads (PrireTia.WebClient.DataMessage): root ReceiptData with the amounts as attributes, the
    /// items under Items, the payments under Payments.
    /// </summary>
    public abstract class RegisterReceiptRequest : IRestApiParams
    {
        /// <summary>Decimal places of an item price.</summary>
        internal static int PriceDecimals = 2;

        private static int quantityPrecision = 3;

        protected PokladnicnyDokladPolozky items;

        private string receiptType;
        private double amount;
        private bool platca = true;
        private PrintParams printParams = new PrintParams();

        protected RegisterReceiptRequest(string receiptType)
        {
            this.receiptType = receiptType;
            this.TotalCashType = receiptType;
        }

        public abstract string GetRestAction();

        public virtual Type GetResponseType()
        {
            return typeof(PrireTiaAPISendStatus);
        }

        /// <summary>The document's amount.</summary>
        internal double GetAmount()
        {
            return this.amount;
        }

        internal void SetAmount(double value)
        {
            this.amount = Round(value, 2);
        }

        /// <summary>Sets the document type code.</summary>
        internal void SetReceiptType(string type)
        {
            this.receiptType = type;
            this.TotalCashType = type;
        }

        /// <summary>A value rounded to the given decimal places, halves away from zero.</summary>
        internal static double Round(double value, int decimals)
        {
            return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        }

        /// <summary>Decimal places of an item quantity.</summary>
        internal static int GetQuantityPrecision()
        {
            return quantityPrecision;
        }

        public static void SetQuantityPrecision(int precision)
        {
            quantityPrecision = precision;
        }

        public static string FormatQuantity(double quantity)
        {
            return quantity.ToString("F" + GetQuantityPrecision(), CultureInfo.InvariantCulture);
        }

        public double TaxFreeAmount { get; set; }

        public double TaxBaseReduced { get; set; }

        public double TaxBaseBasic { get; set; }

        public double ReducedVatAmount { get; set; }

        public double BasicVatAmount { get; set; }

        public DateTime IssueDate { get; set; }

        public string ParagonNumber { get; set; }

        /// <summary>Invoice number of an invoice payment.</summary>
        protected string InvoiceNumber { get; set; }

        /// <summary>The caller's own identifier of the document (the stamp's external id).</summary>
        public string ExtId { get; set; }

        public string DKP { get; set; }

        public Platidla Platidla { get; set; }

        [JsonProperty("printer")]
        public string Printer { get; set; }

        public TlacVystup TlacVystup { get; set; }

        public bool OtvorZasuvku { get; set; }

        /// <summary>The document type the total is reported under.</summary>
        [XmlIgnore]
        public string TotalCashType { get; private set; }

        /// <summary>The document's total, as sent (cash in and out carry no VAT).</summary>
        [XmlIgnore]
        public double TotalWithoutVat
        {
            get { return this.GetAmount(); }
            set { this.SetAmount(value); }
        }

        public PrintParams AddPrintParam(string key, string value)
        {
            return this.printParams.AddPrintParam(key, value);
        }

        /// <summary>The amount, the tax-free amount, the two tax bases and the two VAT amounts.</summary>
        public void SetAmounts(double amount, double taxFreeAmount, double taxBaseBasic, double taxBaseReduced, double basicVatAmount, double reducedVatAmount)
        {
            this.SetAmount(amount);
            this.TaxFreeAmount = taxFreeAmount;
            this.TaxBaseBasic = taxBaseBasic;
            this.TaxBaseReduced = taxBaseReduced;
            this.BasicVatAmount = basicVatAmount;
            this.ReducedVatAmount = reducedVatAmount;
        }

        /// <summary>
        /// Fits the document to the seller: a VAT payer's document carries its tax bases and VAT,
        /// another's does not. Without payments the whole amount is paid by P1; the payments are
        /// then checked against the amount (when checkPayments is set) and the change worked out.
        /// </summary>
        public void UpravDataProdavajuceho(bool isPayer, bool checkPayments, PrintSettings.PaymentDefs paymentDefs)
        {
            this.platca = isPayer;
            if (this.Platidla == null || this.Platidla.PouzitePlatidla == null || this.Platidla.PouzitePlatidla.Length == 0)
            {
                this.Platidla = new Platidla(Convert.ToDecimal(this.GetAmount()));
            }
            this.Platidla.ApplyPayments(checkPayments, Convert.ToDecimal(this.GetAmount()), this.receiptType, paymentDefs);
        }

        /// <summary>The document XML the engine registers.</summary>
        public string PrepareReceipt()
        {
            CultureInfo culture = CultureInfo.InvariantCulture;
            StringWriter text = new StringWriter(culture);
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement(DataMessage.RECEIPT_ELEMENT);
                writer.WriteAttributeString("receiptType", this.receiptType);
                writer.WriteAttributeString("amount", this.GetAmount().ToString("0.00", culture));
                if (this.platca)
                {
                    writer.WriteAttributeString("taxFreeAmount", this.TaxFreeAmount.ToString("0.00", culture));
                    writer.WriteAttributeString("taxBaseBasic", this.TaxBaseBasic.ToString("0.00", culture));
                    writer.WriteAttributeString("taxBaseReduced", this.TaxBaseReduced.ToString("0.00", culture));
                    writer.WriteAttributeString("basicVatAmount", this.BasicVatAmount.ToString("0.00", culture));
                    writer.WriteAttributeString("reducedVatAmount", this.ReducedVatAmount.ToString("0.00", culture));
                }
                if (this.IssueDate != DateTime.MinValue)
                {
                    writer.WriteAttributeString("issueDate", MessageUtils.getDatetimeAsNormalizedString(this.IssueDate));
                }
                WriteOptional(writer, "paragonNumber", this.ParagonNumber);
                WriteOptional(writer, "invoiceNumber", this.InvoiceNumber);
                WriteOptional(writer, "customerId", this.ExtId);
                WriteOptional(writer, "cashRegisterCode", this.DKP);

                if (this.items != null && this.items.Count > 0)
                {
                    writer.WriteStartElement("Items");
                    foreach (PokladnicnyDokladPolozka item in this.items)
                    {
                        WriteItem(writer, item, culture);
                    }
                    writer.WriteEndElement();
                }

                if (this.Platidla != null && this.Platidla.PouzitePlatidla != null)
                {
                    writer.WriteStartElement("Payments");
                    writer.WriteAttributeString("change", this.Platidla.GetVydavok().ToString("0.00", culture));
                    foreach (Platidlo platidlo in this.Platidla.PouzitePlatidla)
                    {
                        writer.WriteStartElement("Payment");
                        writer.WriteAttributeString("type", ((int)platidlo.Typ).ToString(culture));
                        writer.WriteAttributeString("amount", (platidlo.Hodnota ?? 0m).ToString(culture));
                        writer.WriteAttributeString("currencyAmount", (platidlo.HodnotaM ?? 0m).ToString(culture));
                        writer.WriteAttributeString("rate", platidlo.GetKurz().ToString(culture));
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }

                this.printParams.ToXml(writer, "PrintParams");
                writer.WriteEndElement();
            }
            return text.ToString();
        }

        private static void WriteOptional(XmlWriter writer, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                writer.WriteAttributeString(name, value);
            }
        }

        /// <summary>
        /// One item under the engine's names (ReceiptItem), by the rules of the item's own
        /// writing: the name cut to 80 characters, seller id and type only together, a special
        /// regulation only at a zero VAT rate.
        /// </summary>
        private static void WriteItem(XmlWriter writer, PokladnicnyDokladPolozka item, CultureInfo culture)
        {
            writer.WriteStartElement(DataMessage.ITEM_ELEMENT);
            writer.WriteAttributeString("itemType", item.TypPolozky.ToString());
            if (!string.IsNullOrEmpty(item.Nazov))
            {
                writer.WriteAttributeString("name", item.Nazov.Length > 80 ? item.Nazov.Substring(0, 80) : item.Nazov);
            }
            writer.WriteAttributeString("price", item.Cena.ToString("F" + PriceDecimals, culture));
            writer.WriteAttributeString("quantity", FormatQuantity(item.Pocet));
            writer.WriteAttributeString("vatRate", item.SadzbaDPH.ToString("0.##", culture));
            WriteOptional(writer, "referenceReceiptId", item.RefId);
            WriteOptional(writer, "voucherNumber", item.CisloPoukazu);
            if (item.PredavajuciTypId != 0 && !string.IsNullOrEmpty(item.PredavajuciId))
            {
                writer.WriteAttributeString("sellerId", item.PredavajuciId);
                writer.WriteAttributeString("sellerIdType", item.PredavajuciTypId.ToString());
            }
            else if (!string.IsNullOrEmpty(item.PredavajuciId) || item.PredavajuciTypId != 0)
            {
                throw new PrireTiaAPIException(StringResources.GetString(797361299));
            }
            if (!string.IsNullOrEmpty(item.SlovnaInformacia))
            {
                if (item.SadzbaDPH != 0d)
                {
                    throw new PrireTiaAPIException(StringResources.GetString(797361196));
                }
                writer.WriteAttributeString("specialRegulation", item.SlovnaInformacia);
            }
            if (item.PrintParams != null)
            {
                item.PrintParams.ToXml(writer, "PrintParams");
            }
            writer.WriteEndElement();
        }
    }
}
