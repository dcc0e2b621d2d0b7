/*
 * Reply type for the IntervalovaUzavierka request: TaxisStatus plus an IntervalovaUzavierka and an
 * HTML string. Both constructors, including the one that passes an exception to the base class,
 * store a fresh IntervalovaUzavierka, so Uzavierka is never null after construction. HTML stays
 * null until assigned.
 */
namespace PrireTiaAPI
{
    using System;

    public class IntervalovaUzavierkaStatus : TaxisStatus
    {
        private IntervalovaUzavierka uzavierka;
        private string html;

        public IntervalovaUzavierkaStatus()
        {
            this.Uzavierka = new IntervalovaUzavierka();
        }

        internal IntervalovaUzavierkaStatus(Exception ex) : base(ex)
        {
            this.Uzavierka = new IntervalovaUzavierka();
        }

        public IntervalovaUzavierka Uzavierka
        {
            get
            {
                return this.uzavierka;
            }
            set
            {
                this.uzavierka = value;
            }
        }

        public string HTML
        {
            get
            {
                return this.html;
            }
            set
            {
                this.html = value;
            }
        }
    }
}
