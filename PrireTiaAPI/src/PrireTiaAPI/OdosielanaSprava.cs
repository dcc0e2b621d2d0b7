/*
 * Plain holder for two timestamps, DatumVytvorenia and DatumVyhotovenia, with no logic. Each stays
 * DateTime.MinValue until assigned, and nothing ties one to the other.
 */
namespace PrireTiaAPI
{
    using System;

    public class OdosielanaSprava
    {
        private DateTime datumVytvorenia;
        private DateTime datumVyhotovenia;

        public DateTime DatumVytvorenia
        {
            get
            {
                return this.datumVytvorenia;
            }
            set
            {
                this.datumVytvorenia = value;
            }
        }

        public DateTime DatumVyhotovenia
        {
            get
            {
                return this.datumVyhotovenia;
            }
            set
            {
                this.datumVyhotovenia = value;
            }
        }
    }
}
