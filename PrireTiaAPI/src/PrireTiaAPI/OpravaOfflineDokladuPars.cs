/*
 * Counterpart of OpravaOfflineDokladuDatumPars that carries an Xml string instead of a date,
 * alongside the same BlockId and Odoslat values. Values are stored unchecked, and Xml defaults to
 * null.
 */
namespace PrireTiaAPI
{
    public class OpravaOfflineDokladuPars
    {
        private string xml;
        private long blockId;
        private bool odoslat;

        public string Xml
        {
            get
            {
                return this.xml;
            }
            set
            {
                this.xml = value;
            }
        }

        public long BlockId
        {
            get
            {
                return this.blockId;
            }
            set
            {
                this.blockId = value;
            }
        }

        public bool Odoslat
        {
            get
            {
                return this.odoslat;
            }
            set
            {
                this.odoslat = value;
            }
        }
    }
}
