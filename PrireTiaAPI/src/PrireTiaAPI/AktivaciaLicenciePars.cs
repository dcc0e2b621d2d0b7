namespace PrireTiaAPI
{
    /// <summary>
    /// Prametre pre aktivaciu licencie
    /// </summary>
	public class AktivaciaLicenciePars
	{
        /// <summary>
        /// DKP klienta
        /// </summary>
        private string mDkp;
        /// <summary>
        /// DIC klienta
        /// </summary>
        private string mDic;
        /// <summary>
        /// Licencny kluc pre aktivaciu licencie
        /// </summary>
        private string mLicencnyKluc;

        /// <summary>
        /// Properties start null; nothing here checks that all three are filled in before
        /// activation.
        /// </summary>
        public AktivaciaLicenciePars() {}
        /// <summary>
        /// DKP klienta
        /// </summary>
        public string Dkp {
            get {
                return(this.mDkp);
            }
            set  {
                this.mDkp = value;
            }
        }
        /// <summary>
        /// DIC klienta
        /// </summary>
        public string Dic {
            get {
                return(this.mDic);
            }
            set  {
                this.mDic = value;
            }
        }

        /// <summary>
        /// Licencny kluc pre aktivaciu licencie
        /// </summary>
        public string LicencnyKluc {
            get {
                return(this.mLicencnyKluc);
            }
            set  {
                this.mLicencnyKluc = value;
            }
        }
	}
}
