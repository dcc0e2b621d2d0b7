namespace PrireTiaAPI
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Payment of an invoice: its number, and for a payment first written on paper the paragon
    /// number and date.
    /// </summary>
    [XmlRoot("UhradaFaktury")]
    public class UhradaFakturyParams : RegisterReceiptRequest
    {
        public UhradaFakturyParams() : base(StringResources.GetString(797360274))
        {
        }

        public double Suma
        {
            get { return this.GetAmount(); }
            set { this.SetAmount(value); }
        }

        public string CisloFaktury
        {
            get { return this.InvoiceNumber; }
            set { this.InvoiceNumber = value; }
        }

        public string CisloParagonu
        {
            get { return this.ParagonNumber; }
            set { this.ParagonNumber = value; }
        }

        public DateTime Datum
        {
            get { return this.IssueDate; }
            set { this.IssueDate = value; }
        }

        public override string GetRestAction()
        {
            return "UhradaFaktury";
        }
    }
}
