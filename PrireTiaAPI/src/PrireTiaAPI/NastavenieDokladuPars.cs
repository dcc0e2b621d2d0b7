/*
 * Plain parameter holder with a receipt number, a Dovod string and a reference date. The date has
 * only internal Get/Set methods and no property, so it is not part of the public surface or of
 * property-based serialization.
 */
namespace PrireTiaAPI
{
    using System;

    public class NastavenieDokladuPars
    {
        private DateTime referenceDate;
        private int cisloPoslednehoDokladu;
        private string dovod;

        public NastavenieDokladuPars()
        {
            // Sets DateTime.MinValue explicitly, which is the same value a never-assigned DateTime
            // field holds.
            this.SetReferenceDate(DateTime.MinValue);
        }

        public int CisloPoslednehoDokladu
        {
            get
            {
                return this.cisloPoslednehoDokladu;
            }
            set
            {
                this.cisloPoslednehoDokladu = value;
            }
        }

        internal DateTime GetReferenceDate()
        {
            return this.referenceDate;
        }

        internal void SetReferenceDate(DateTime value)
        {
            this.referenceDate = value;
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
