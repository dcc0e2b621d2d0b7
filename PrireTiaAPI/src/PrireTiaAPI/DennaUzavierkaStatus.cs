/*
 * Response type extending TaxisStatus with an array of DennaUzavierka records; the constructor
 * starts it as an empty array rather than null.
 */
using System.Xml.Serialization;

namespace PrireTiaAPI
{
    public class DennaUzavierkaStatus : TaxisStatus
    {
        public DennaUzavierkaStatus()
        {
            DenneUzavierky = new DennaUzavierka[0];
        }

        private DennaUzavierka[] denneUzavierky;

        public DennaUzavierka[] DenneUzavierky
        {
            get { return denneUzavierky; }
            set { denneUzavierky = value; }
        }
    }
}
