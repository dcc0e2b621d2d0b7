/*
 * Holds the unsent documents and locations and keeps their counts and oldest creation date in step
 * with them: each setter stores its list, records that list's count, then Refresh scans both lists
 * again.
 */
namespace PrireTiaAPI
{
    using System;

    /// <summary>
    /// The documents and locations not yet sent; their counts and the date of the oldest follow
    /// the lists.
    /// </summary>
    public class ReportNeodoslaneStatus : NeodoslaneStatus
    {
        private Doklad[] neodoslaneDoklady = new Doklad[0];
        private Poloha[] neodoslanePolohy = new Poloha[0];

        public Doklad[] NeodoslaneDokaldy
        {
            get
            {
                return this.neodoslaneDoklady;
            }
            set
            {
                // A null list becomes empty, so the count is 0 and Refresh loops without a null
                // check.
                this.neodoslaneDoklady = value ?? new Doklad[0];
                this.SetPocetDokladov(this.neodoslaneDoklady.Length);
                this.Refresh();
            }
        }

        public Poloha[] NeodoslanePolohy
        {
            get
            {
                return this.neodoslanePolohy;
            }
            set
            {
                this.neodoslanePolohy = value ?? new Poloha[0];
                this.SetPocetPoloh(this.neodoslanePolohy.Length);
                this.Refresh();
            }
        }

        private void Refresh()
        {
            // MinValue stands for no message seen yet, and is what gets stored when both lists are
            // empty.
            DateTime oldest = DateTime.MinValue;
            foreach (OdosielanaSprava sprava in this.neodoslaneDoklady)
            {
                // The first message replaces MinValue; after that only an earlier one does, so
                // times of 10:00 and 09:00 give 09:00.
                if (oldest == DateTime.MinValue || sprava.DatumVytvorenia < oldest) oldest = sprava.DatumVytvorenia;
            }
            foreach (OdosielanaSprava sprava in this.neodoslanePolohy)
            {
                if (oldest == DateTime.MinValue || sprava.DatumVytvorenia < oldest) oldest = sprava.DatumVytvorenia;
            }
            this.SetDatumNajstarsejSpravy(oldest);
        }
    }
}
