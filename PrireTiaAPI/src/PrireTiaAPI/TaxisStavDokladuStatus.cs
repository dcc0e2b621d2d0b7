namespace PrireTiaAPI
{
    using System;

    /// <summary>
    /// State of one document: registered or not, how many times it was sent, when it was
    /// registered, its number, external number, amount, type, block and QR code.
    /// </summary>
    public class TaxisStavDokladuStatus : TaxisStatus
    {
        public TaxisStavDokladuStatus()
        {
        }

        internal TaxisStavDokladuStatus(Exception ex) : base(ex)
        {
        }

        public TaxisStavDokladu AktualnyStavDokladu { get; set; }

        public int PocetPrihlaseni { get; set; }

        public DateTime DatumPrihlasenia { get; set; }

        public int CisloDokladu { get; set; }

        public string ExterneCislo { get; set; }

        public decimal HodnotaDokladu { get; set; }

        public string TypDokladu { get; set; }

        public string UniqueBlockIdentifier { get; set; }

        public string QRCode { get; set; }
    }
}
