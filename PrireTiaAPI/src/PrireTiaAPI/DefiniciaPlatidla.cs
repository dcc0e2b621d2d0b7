using System;
using System.Xml.Serialization;

namespace PrireTiaAPI
{
    /// <summary>
    /// Definition of one payment type of the register.
    /// </summary>
    public class DefiniciaPlatidla
    {
        public DefiniciaPlatidla()
        { }

        /// <summary>
        /// Builds a default definition: name from the index, euro sign as currency, two decimals,
        /// given out on withdrawal.
        /// </summary>
        public DefiniciaPlatidla(int index)
        {
            Index = index;
            // Format "0" prints the index without decimals, e.g. 3 gives "Platidlo 3".
            Nazov = "Platidlo " + index.ToString("0");
            // This default is a symbol, not the three-letter code the Mena summary describes.
            Mena = "€";
            PocetDesatinnychMiest = 2;
            VydavaSa = true;
        }

        private int index;
        /// <summary>
        /// Index_-_poradové_číslo_platidla (1-5)
        /// </summary>
        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        private string nazov;
        /// <summary>
        /// Názov_platidla
        /// </summary>
        public string Nazov
        {
            get { return nazov; }
            set { nazov = value; }
        }

        private string mena;
        /// <summary>
        /// Mena v podobe ISO 4217 trojmiestny kód (EUR, USD, CZK, ...)
        /// </summary>
        public string Mena
        {
            get { return mena; }
            set { mena = value; }
        }

        private int pocetDesatinnychMiest;
        /// <summary>
        /// Počet desatinných miest (0, 2)
        /// </summary>
        public int PocetDesatinnychMiest
        {
            get { return pocetDesatinnychMiest; }
            set { pocetDesatinnychMiest = value; }
        }

        private bool vydavaSa;
        /// <summary>
        /// Platidlo sa vydáva pri operácii výber (VYB)
        /// </summary>
        public bool VydavaSa
        {
            get { return vydavaSa; }
            set { vydavaSa = value; }
        }
    }
}
