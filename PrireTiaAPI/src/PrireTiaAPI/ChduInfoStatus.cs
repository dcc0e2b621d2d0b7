using PrireTia;

namespace PrireTiaAPI
{
    /// <summary>
    /// Status o CHDU
    /// </summary>
    public class ChduInfoStatus : TaxisStatus
    {
        /// <summary>
        /// ChduInfo
        /// </summary>
        private ChduInfo mChduInfo;
        /// <summary>
        /// A null info makes every property throw on access; ExterneSerioveCislo, JeZamknute,
        /// PortName and ChduStatus are not forwarded here.
        /// </summary>
        public ChduInfoStatus(ChduInfo info) : base() {
            this.mChduInfo = info;
        }


        /// <summary>
        /// Verzia čipovej karty
        /// </summary>
        public string Verzia {
            get {
                return(this.mChduInfo.Verzia);
            }
        }

        /// <summary>
        /// Sériove číslo čipovej karty
        /// </summary>
        public string SerioveCislo {
            get {
                return this.mChduInfo.SerioveCislo;
            }
        }

        /// <summary>
        /// Počet blokov v čipovej karte
        /// </summary>
        public long PocetBlokov {
            get {
                return(this.mChduInfo.PocetBlokov);
            }
        }

        /// <summary>
        /// Informuje o tom či je čipova karta registrovaná
        /// </summary>
        public bool JeRegistrovane {
            get {
                return(this.mChduInfo.JeRegistrovane);
            }
        }

        /// <summary>
        /// Informuje o tom či je čipova karta pripojena
        /// </summary>
        public bool JePripojene {
            get {
                return(this.mChduInfo.JePripojene);
            }
        }

        /// <summary>
        /// Informuje o tom či je na CHDU nahrate AU
        /// </summary>
        public bool JeNahrateAU {
            get {
                return(this.mChduInfo.JeNahrateAU);
            }
        }

        /// <summary>
        /// Informuje o tom či je na CHDU nahrate IU
        /// </summary>
        public bool JeNahrateIU {
            get {
                return(this.mChduInfo.JeNahrateIU);
            }
        }

        /// <summary>
        /// Informuje o tom či sa používa CHDU v TaxIS
        /// </summary>
        public bool JePouzivane {
            get {
                return(this.mChduInfo.JePouzivane);
            }
        }
    }
}
