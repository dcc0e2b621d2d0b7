namespace PrireTiaAPI
{
    /// <summary>
    /// The preliminary closing of today and its HTML.
    /// </summary>
    public class PredbeznaUzavierkaStatus : TaxisStatus
    {
        public DennaUzavierka DennaUzavierka { get; set; }

        public string HTML { get; set; }
    }
}
