namespace PrireTiaAPI
{
    using System.Xml.Serialization;

    /// <summary>
    /// Cash out: a document of its own type whose amount and payments are negative.
    /// </summary>
    [XmlRoot("Vyber")]
    public class VyberParams : RegisterReceiptRequest
    {
        public VyberParams() : base(StringResources.GetString(797375279))
        {
        }

        public double Suma
        {
            get { return this.GetAmount(); }
            set { this.SetAmount(value); }
        }

        public override string GetRestAction()
        {
            return "Vyber";
        }
    }
}
