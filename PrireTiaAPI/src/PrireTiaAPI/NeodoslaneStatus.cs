namespace PrireTiaAPI
{
    using System;

    /// <summary>
    /// Counts of unsent receipts and items, and the date of the oldest message; public read-only,
    /// set only through the protected setters.
    /// </summary>
    public class NeodoslaneStatus : TaxisStatus
    {
        private int pocetDokladov;
        private int pocetPoloh;
        private DateTime datumNajstarsejSpravy;

        public int PocetDokladov
        {
            get
            {
                return this.pocetDokladov;
            }
        }

        protected void SetPocetDokladov(int value)
        {
            this.pocetDokladov = value;
        }

        public int PocetPoloh
        {
            get
            {
                return this.pocetPoloh;
            }
        }

        protected void SetPocetPoloh(int value)
        {
            this.pocetPoloh = value;
        }

        public DateTime DatumNajstarsejSpravy
        {
            get
            {
                return this.datumNajstarsejSpravy;
            }
        }

        protected void SetDatumNajstarsejSpravy(DateTime value)
        {
            this.datumNajstarsejSpravy = value;
        }
    }
}
