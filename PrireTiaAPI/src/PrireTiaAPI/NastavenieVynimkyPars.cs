/*
 * Plain parameter holder: a Vynimka48 flag that defaults to false and a Dovod string that defaults
 * to null, with no validation in either setter.
 */
namespace PrireTiaAPI
{
    public class NastavenieVynimkyPars
    {
        private bool vynimka48;
        private string dovod;

        public bool Vynimka48
        {
            get
            {
                return this.vynimka48;
            }
            set
            {
                this.vynimka48 = value;
            }
        }

        public string Dovod
        {
            get
            {
                return this.dovod;
            }
            set
            {
                this.dovod = value;
            }
        }
    }
}
