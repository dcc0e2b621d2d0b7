/*
 * Plain parameter holder of five decimal amounts, Cena and Cena_P2 through Cena_P5, plus a Dovod
 * string. The setters store values unchecked, so negative amounts are accepted.
 */
namespace PrireTiaAPI
{
    public class OpravaSumyPars
    {
        private decimal cena;
        /// <summary>
        /// Unset amounts are 0m, the same as an explicit zero, so a consumer of this class cannot
        /// tell whether a given amount was supplied.
        /// </summary>
        private decimal cenaP2;
        private decimal cenaP3;
        private decimal cenaP4;
        private decimal cenaP5;
        /// <summary>
        /// Null until assigned; no length or content rule is applied.
        /// </summary>
        private string dovod;

        public decimal Cena
        {
            get
            {
                return this.cena;
            }
            set
            {
                this.cena = value;
            }
        }

        public decimal Cena_P2
        {
            get
            {
                return this.cenaP2;
            }
            set
            {
                this.cenaP2 = value;
            }
        }

        public decimal Cena_P3
        {
            get
            {
                return this.cenaP3;
            }
            set
            {
                this.cenaP3 = value;
            }
        }

        public decimal Cena_P4
        {
            get
            {
                return this.cenaP4;
            }
            set
            {
                this.cenaP4 = value;
            }
        }

        public decimal Cena_P5
        {
            get
            {
                return this.cenaP5;
            }
            set
            {
                this.cenaP5 = value;
            }
        }

        public string Dovod
        {
            get
            {
                return this.dovod;
            }
            set
            {
                this.dovod = value;
            }
        }
    }
}
