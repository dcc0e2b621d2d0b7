/*
 * Status that carries the identifier of a ChduResultWriteBlock. The block constructor copies
 * UniqueBlockIdentifier. The exception constructor hands the exception to TaxisStatus and sets the
 * identifier to an empty string, so it is never null on that path.
 */
namespace PrireTiaAPI
{
    using System;
    using PrireTia.CHDU;

    public class NastavenieVynimkyStatus : TaxisStatus
    {
        private string identifikatorBlokuChdu;

        internal NastavenieVynimkyStatus(ChduResultWriteBlock block)
        {
            this.IdentifikatorBlokuChdu = block.UniqueBlockIdentifier;
        }

        internal NastavenieVynimkyStatus(Exception ex) : base(ex)
        {
            this.IdentifikatorBlokuChdu = string.Empty;
        }

        public string IdentifikatorBlokuChdu
        {
            get
            {
                return this.identifikatorBlokuChdu;
            }
            set
            {
                this.identifikatorBlokuChdu = value;
            }
        }
    }
}
