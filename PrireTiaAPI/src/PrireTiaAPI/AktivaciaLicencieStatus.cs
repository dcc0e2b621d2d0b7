/*
 * Carries the result of a licence activation on top of the shared TaxisStatus fields. A successful
 * call records the identifier of the CHDU block that was written. A failed call passes the
 * exception to the base class and leaves the identifier empty.
 */
using System;
using PrireTia;
using PrireTia.CHDU;
using PrireTia.WebClient;
using System.Xml.Serialization;

namespace PrireTiaAPI
{
    /// <summary>
    /// Vrati stav aktivacie licencii
    /// </summary>
	public class AktivaciaLicencieStatus : TaxisStatus
	{
        /// <summary>
        /// Identifikator bloku CHDU
        /// </summary>
        private string mIdentifikatorBlokuChdu;

        public AktivaciaLicencieStatus() : base() {}

        /// <summary>
        /// Success path: takes UniqueBlockIdentifier from the CHDU write result, so writeBlock must
        /// be non-null.
        /// </summary>
        internal AktivaciaLicencieStatus(ChduResultWriteBlock writeBlock) : base()
        {
            this.IdentifikatorBlokuChdu = writeBlock.UniqueBlockIdentifier;
        }

        internal AktivaciaLicencieStatus(Exception ex) : base(ex)
        {
            // Error path uses an empty string rather than null, so readers of
            // IdentifikatorBlokuChdu always get a string after a failure.
            this.IdentifikatorBlokuChdu = String.Empty;
        }
       
        /// <summary>
        /// Identifikator bloku chdu
        /// </summary>
        public string IdentifikatorBlokuChdu {
            get {
                return(this.mIdentifikatorBlokuChdu);
            }
            set  {
                this.mIdentifikatorBlokuChdu = value;
            }
        }
    }
}
