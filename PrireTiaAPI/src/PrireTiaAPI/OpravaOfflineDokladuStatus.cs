/*
 * TaxisStatus extended with a block identifier and an Odoslane flag. The internal constructor
 * passes an existing TaxisStatus to the base constructor but sets neither added field, so they
 * stay null and false until assigned.
 */
namespace PrireTiaAPI
{
    public class OpravaOfflineDokladuStatus : TaxisStatus
    {
        private string uniqueBlockIdentifier;
        private bool odoslane;

        public OpravaOfflineDokladuStatus()
        {
        }

        internal OpravaOfflineDokladuStatus(TaxisStatus status) : base(status)
        {
        }

        public string UniqueBlockIdentifier
        {
            get
            {
                return this.uniqueBlockIdentifier;
            }
            set
            {
                this.uniqueBlockIdentifier = value;
            }
        }

        public bool Odoslane
        {
            get
            {
                return this.odoslane;
            }
            set
            {
                this.odoslane = value;
            }
        }
    }
}
