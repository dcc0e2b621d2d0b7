namespace PrireTiaAPI
{
    using System;

    /// <summary>
    /// Counts of unsent receipts and items, and the date of the oldest message; public read-only,
    /// set only through the private setters.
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

        private void SetPocetDokladov(int value)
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

        private void SetPocetPoloh(int value)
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

        private void SetDatumNajstarsejSpravy(DateTime value)
        {
            this.datumNajstarsejSpravy = value;
        }
    }
}
