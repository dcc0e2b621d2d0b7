/*
 * Status built only from a ChduResultWriteBlock, whose UniqueBlockIdentifier it copies; a null
 * block throws NullReferenceException, and there is no exception constructor.
 */
namespace PrireTiaAPI
{
    using PrireTia.CHDU;

    public class NastavenieDokladuStatus : TaxisStatus
    {
        private string identifikatorBlokuChdu;

        internal NastavenieDokladuStatus(ChduResultWriteBlock block)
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
