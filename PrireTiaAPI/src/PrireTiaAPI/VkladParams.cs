namespace PrireTiaAPI
{
    using System.Xml.Serialization;

    /// <summary>
    /// Cash in: a document of its own type whose amount and payments are positive.
    /// </summary>
    [XmlRoot("Vklad")]
    public class VkladParams : RegisterReceiptRequest
    {
        public VkladParams() : base(StringResources.GetString(797375288))
        {
        }

        public double Suma
        {
            get { return this.GetAmount(); }
            set { this.SetAmount(value); }
        }

        public override string GetRestAction()
        {
            return "Vklad";
        }
    }
}
