using System;

namespace PrireTiaAPI
{
    /// <summary>
    /// Status operacie pre AU IU wrapperu.
    /// </summary>
    public class AuIuStatus : TaxisStatus
    {
        /// <summary>
        /// Any of these results may be null, for example when the status comes from the exception
        /// constructor.
        /// </summary>
        private AuData mAuDataResult;
        private TaxisAuthKeystore mKeystore;
        private TaxisIdentityData mIdentityData;

        /// <summary>
        /// Konstruktor pre AuIuStatus
        /// </summary>
        public AuIuStatus()
            : base()
        {

        }

        /// <summary>
        /// Konstruktor pre AuIuStatus
        /// \ingroup CHDUClass
        /// </summary>
        public AuIuStatus(Exception ex)
            : base(ex)
        {
        }

        /// <summary>
        /// AuData pre webClienta.
        /// </summary>
        public AuData AuDataResult
        {
            get { return mAuDataResult; }
            set
            {
                mAuDataResult = value;
            }
        }

        /// <summary>
        /// keystore pre webClienta.
        /// </summary>
        public TaxisAuthKeystore keystore
        {
            get { return mKeystore; }
            set
            {
                mKeystore = value;
            }
        }

        /// <summary>
        /// identity data pre webClienta.
        /// </summary>
        public TaxisIdentityData IdentityData
        {
            get { return mIdentityData; }
            set
            {
                mIdentityData = value;
            }
        }
    }
}
