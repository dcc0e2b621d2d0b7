/*
 * Status built only from a ChduResultWriteBlock, whose UniqueBlockIdentifier it copies into
 * IdentifikatorBlokuChdu; the block must not be null, because it is dereferenced directly.
 */
namespace PrireTiaAPI
{
    using PrireTia.CHDU;

    public class OpravaSumyStatus : TaxisStatus
    {
        private string identifikatorBlokuChdu;

        internal OpravaSumyStatus(ChduResultWriteBlock block)
        {
            this.IdentifikatorBlokuChdu = block.UniqueBlockIdentifier;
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
