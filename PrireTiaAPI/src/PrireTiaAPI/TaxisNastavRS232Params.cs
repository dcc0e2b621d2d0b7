using PrireTia;
using PrireTia.CHDU;

namespace PrireTiaAPI
{
    /// <summary>
    /// Parametre pre nastavenie port FO:
    /// </summary>
    public class TaxisNastavRS232Params
    {
        /// <summary>
        /// Holds the speed index, not a baud rate.
        /// </summary>
        private int _Rychlost;

        /// <summary>
        /// Nastavi portu FO parmetre: 
        /// </summary>
        public TaxisNastavRS232Params()
        {
            // Only the stored index is kept; 0 selects 9600 and 1 selects 19200, and no other
            // value is rejected here.
            this.Rychlost = 0;
        }
        /// <summary>
        /// Rychlost:   0 - 9600, 1 - 19200.  Default 0  
        /// </summary>
        public int Rychlost
        {
            get { return _Rychlost; }
            set { _Rychlost = value; }
        }
    }
}
