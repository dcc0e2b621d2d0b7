using System;

namespace PrireTiaAPI
{
    /// <summary>
    /// Status operacie pre AU wrapperu.
    /// </summary>
    public class AuStatus : TaxisStatus
    {
        /// <summary>
        /// Both results stay null unless the caller assigns them, even after the exception
        /// constructor.
        /// </summary>
        private AuData mAuDataResult;
        private TaxisAuthKeystore mKeystore;

        // Konstruktor bez parametrov
        public AuStatus()
            : base()
        {

        }

        // parametricky konstruktor (spracuje vynimku)
        public AuStatus(Exception ex)
            : base(ex)
        {
        }

        /// <summary>
        /// AuData.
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
        /// TaxisAuthKeystore z webClienta pre vypocty vo webclientovi.
        /// </summary>
        public TaxisAuthKeystore keystore
        {
            get { return mKeystore; }
            set
            {
                mKeystore = value;
            }
        }
    }
}
