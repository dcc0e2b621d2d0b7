namespace PrireTiaAPI
{
    /// <summary>
    /// A document not yet sent: its type, amount, number and paragon number.
    /// </summary>
    public class Doklad : OdosielanaSprava
    {
        public string Typ { get; set; }

        public double Suma { get; set; }

        public string CisloDokladu { get; set; }

        public string CisloParagonu { get; set; }
    }
}
