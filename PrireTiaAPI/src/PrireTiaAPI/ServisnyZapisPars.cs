namespace PrireTiaAPI
{
    /// <summary>
    /// A service record written to the CHDU: its user code and text.
    /// </summary>
    public class ServisnyZapisPars
    {
        public int Kod { get; set; }

        public string Sprava { get; set; }
    }
}
