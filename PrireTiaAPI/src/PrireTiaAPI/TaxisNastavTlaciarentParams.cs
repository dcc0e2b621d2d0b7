using System;
using PrireTia;
using PrireTia.CHDU;

namespace PrireTiaAPI
{
    /// <summary>
    /// Parametre definujúce universálnu tlačiareň RS232 
    /// </summary>
    public class TaxisNastavTlaciarentParams
    {
        /// <summary>
        /// Stored as given; values outside the listed rates are not rejected here.
        /// </summary>
        private int _Rychlost;
        private Boolean _KontrolovatPripojenie;

        /// <summary>
        /// Nastavi parmetre do universalnej tlaciarne
        /// </summary>
        public TaxisNastavTlaciarentParams()
        {
            // Unlike the port parameters, the speed here is a real baud rate, so the default is
            // the literal 19200.
            this.Rychlost = 19200;
            // Connection checking is on unless the caller turns it off.
            this.KontrolovatPripojenie = true;
        }
        /// <summary>
        /// Rychlost:   1200, 2400, 4800, 9600, 19200, 38400, 57600
        ///                                            Default 19200.  
        /// </summary>
        public int Rychlost
        {
            get { return _Rychlost; }
            set { _Rychlost = value; }
        }
        /// <summary>
        /// KontrolovatPripojenie: definuje ci ma byt pripojena tlaciaren spozorovana
        /// </summary>
        public Boolean KontrolovatPripojenie
        {
            get { return _KontrolovatPripojenie; }
            set { _KontrolovatPripojenie = value; }
        }

    }
}
