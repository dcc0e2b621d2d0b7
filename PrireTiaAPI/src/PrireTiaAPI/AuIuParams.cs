namespace PrireTiaAPI
{
    /// <summary>
    /// Parametre pre AU IU wrapperu.
    /// </summary>
    public class AuIuParams
    {
        /// <summary>
        /// All four are plain pass-through fields with no checks; null values are passed on as they
        /// are.
        /// </summary>
        private string mAuCode;
        private string mIuCode;
        private string mPass;
        private string mPassOld;

        /// <summary>
        /// Default konstruktor pre class.
        /// </summary>
        public AuIuParams()
        {

        }

        /// <summary>
        /// Data pre AU.
        /// </summary>
        public string AuCode
        {
            get { return mAuCode; }
            set
            {
                mAuCode = value;
            }
        }

        /// <summary>
        /// Data pre IU.
        /// </summary>
        public string IuCode
        {
            get { return mIuCode; }
            set
            {
                mIuCode = value;
            }
        }

        /// <summary>
        /// Pristupove heslo pre keyStore.
        /// </summary>
        public string pass
        {
            get { return mPass; }
            set
            {
                mPass = value;
            }
        }

        /// <summary>
        /// Stare heslo pre keystore ak chcel uzivatel zmenit heslo na 
        /// sucasnom pristupovom kluci.
        /// </summary>
        public string passOld
        {
            // Only meaningful when the password of an existing key is changed; otherwise it may
            // stay null.
            get { return mPassOld; }
            set
            {
                mPassOld = value;
            }
        }
    }
}
