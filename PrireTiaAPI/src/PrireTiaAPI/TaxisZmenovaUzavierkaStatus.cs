namespace PrireTiaAPI
{
    using System;

    /// <summary>
    /// A shift closing, its block in the CHDU, its HTML, and the unregistered documents of its
    /// period with their summary's HTML.
    /// </summary>
    public class TaxisZmenovaUzavierkaStatus : TaxisStatus
    {
        public TaxisZmenovaUzavierkaStatus()
        {
        }

        internal TaxisZmenovaUzavierkaStatus(Exception ex) : base(ex)
        {
        }

        public IntervalovaUzavierka Uzavierka { get; set; }

        public string UniqueBlockIdentifier { get; set; }

        public string HTML { get; set; }

        public string HTML_Rekapitulacie { get; set; }

        public TaxisDokladInfo[] NeprihlaseneDoklady { get; set; }
    }
}
