namespace PrireTiaAPI
{
    /// <summary>
    /// The outcome of a CHDU export: the number of blocks exported.
    /// </summary>
    public class ExportChduStatus : TaxisStatus
    {
        public ExportChduStatus()
        {
        }

        internal ExportChduStatus(long pocetBlokov)
        {
            this.PocetBlokov = pocetBlokov;
        }

        public long PocetBlokov { get; set; }
    }
}
