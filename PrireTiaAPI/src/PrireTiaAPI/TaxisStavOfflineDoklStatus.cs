namespace PrireTiaAPI
{
    using System;

    /// <summary>
    /// The unregistered documents of a period, how many of them are still unregistered, and the
    /// summary's HTML.
    /// </summary>
    public class TaxisStavOfflineDoklStatus : TaxisStatus
    {
        public TaxisStavOfflineDoklStatus()
        {
        }

        internal TaxisStavOfflineDoklStatus(Exception ex) : base(ex)
        {
        }

        public TaxisDokladInfo[] NeprihlaseneDoklady { get; set; }

        public int PocetAktualneNeprihlasenych { get; set; }

        public string HTML { get; set; }
    }
}
