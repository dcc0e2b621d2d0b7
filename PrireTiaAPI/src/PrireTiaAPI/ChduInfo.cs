using PrireTia;

namespace PrireTiaAPI
{
    /// <summary>
    /// Informácie o čipovej karte
    /// </summary>
	public class ChduInfo
	{
        /// <summary>
        /// Verzia čipovej karty
        /// </summary>
        private string mVerzia;
        /// <summary>
        /// Sériove číslo čipovej karty
        /// </summary>
        private string mSerioveCislo;
        /// <summary>
        /// Externe sériove číslo čipovej karty
        /// </summary>
        private string mExterneSerioveCislo;
        /// <summary>
        /// Počet blokov na čipovej karte
        /// </summary>
        private long mPocetBlokov;
        /// <summary>
        /// Indikuje či je na CHDU nahrate SU
        /// </summary>
        private bool mJeRegistrovane;
        /// <summary>
        /// Informuje o tom či je CHDU pripojene
        /// </summary>
        private bool mJePripojene;
        /// <summary>
        /// Informuje o tom či je na CHDU nahrate AU
        /// </summary>
        private bool mJeNahrateAU;
        /// <summary>
        /// Informuje o tom či je na CHDU nahrate IU
        /// </summary>
        private bool mJeNahrateIU;
        /// <summary>
        /// Indikuje či je CHDU používane
        /// </summary>
        private bool mJePouzivane;
        /// <summary>
        /// Indikuje či je CHDU zablokované
        /// </summary>
        private bool mJeZamknute;
        /// <summary>
        /// Port CHDU konektoru
        /// </summary>
        private string mPortName;

        public ChduInfo() {}

        /// <summary>
        /// Maps the driver status one to one; JePouzivane comes from ExistsTaxisMessage and
        /// JeRegistrovane from WriteSU.
        /// </summary>
        internal ChduInfo(PrireTiaStatusResult status)
        {
            this.Verzia = status.ChduVersion;
            this.SerioveCislo = status.ChduId;
			this.ExterneSerioveCislo = status.ChduExtSN;
			this.PocetBlokov = status.ChduBlocks;
			this.JeRegistrovane = status.WriteSU;
			this.JePripojene = status.IsConnectedChdu;
			this.JeNahrateAU = status.WriteAU;
			this.JeNahrateIU = status.WriteIU;
			this.JePouzivane = status.ExistsTaxisMessage;
			this.JeZamknute = status.IsLockedChdu;
            this.PortName = status.ChduPortName;
        }


        /// <summary>
        /// Verzia čipovej karty
        /// </summary>
        public string Verzia {
            get {
                return(this.mVerzia);
            }
            set  {
                this.mVerzia = value;
            }
        }

        /// <summary>
        /// Sériove číslo čipovej karty
        /// </summary>
        public string SerioveCislo {
            get {
                return(this.mSerioveCislo);
            }
            set  {
                this.mSerioveCislo = value;
            }
        }
        /// <summary>
        /// Externé sériove číslo čipovej karty
        /// </summary>
        public string ExterneSerioveCislo {
            get {
                return(this.mExterneSerioveCislo);
            }
            set  {
                this.mExterneSerioveCislo = value;
            }
        }

        /// <summary>
        /// Počet blokov v čipovej karte
        /// </summary>
        public long PocetBlokov {
            get {
                return(this.mPocetBlokov);
            }
            set  {
                this.mPocetBlokov = value;
            }
        }

        /// <summary>
        /// Informuje o tom či je čipova karta registrovaná
        /// </summary>
        public bool JeRegistrovane {
            get {
                return(this.mJeRegistrovane);
            }
            set  {
                this.mJeRegistrovane = value;
            }
        }
        /// <summary>
        /// Informuje o tom či je cipova karta pripojena
        /// </summary>
        public bool JePripojene {
            get {
                return(this.mJePripojene);
            }
            set  {
                this.mJePripojene = value;
            }
        }


        /// <summary>
        /// Informuje o tom či je na CHDU nahrate AU
        /// </summary>
        public bool JeNahrateAU {
            get {
                return(this.mJeNahrateAU);
            }
            set  {
                this.mJeNahrateAU = value;
            }
        }

        /// <summary>
        /// Informuje o tom či je na CHDU nahrate IU
        /// </summary>
        public bool JeNahrateIU {
            get {
                return(this.mJeNahrateIU);
            }
            set  {
                this.mJeNahrateIU = value;
            }
        }

        /// <summary>
        /// Informuje o tom či sa používa CHDU v TaxIS
        /// </summary>
        public bool JePouzivane {
            get {
                return(this.mJePouzivane);
            }
            set  {
                this.mJePouzivane = value;
            }
        }

        /// <summary>
        /// Informuje o tom či je CHDU zablokované v TaxIS
        /// </summary>
        public bool JeZamknute {
            get {
                return(this.mJeZamknute);
            }
            set  {
                this.mJeZamknute = value;
            }
        }

        public string PortName
        {
            get
            {
                return(this.mPortName);
            }
            set
            {
                this.mPortName = value;
            }
        }

        /// <summary>
        /// The order of checks matters: the first missing step wins, so an unregistered card
        /// reports Neregistrovane even when it is locked. JeZamknute is checked only once the card
        /// is in use, and JePripojene never affects the result.
        /// </summary>
        public ChduStatus ChduStatus
        {
            get
            {
                if (!this.JeRegistrovane)
                {
                    return(ChduStatus.Neregistrovane);
                }
                if (!this.JeNahrateAU)
                {
                    return(ChduStatus.NenahrateAU);
                }
                if (!this.JeNahrateIU)
                {
                    return(ChduStatus.NenahrateIU);
                }
                if (!this.JePouzivane)
                {
                    return(ChduStatus.Inicializovane);
                }
                if (this.JeZamknute)
                {
                    return(ChduStatus.ZablokovaneTaxIS);
                }
                return(ChduStatus.PouzivaneTaxIS);
            }
        }
	}
}
