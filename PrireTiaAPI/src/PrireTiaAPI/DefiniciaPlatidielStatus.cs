using System.Xml.Serialization;

namespace PrireTiaAPI
{
    /// <summary>
    /// Status response carrying the payment-type definitions of the register.
    /// </summary>
    public class DefiniciaPlatidielStatus : TaxisStatus
    {
        public DefiniciaPlatidielStatus() { }
        /// <summary>
        /// May hold more entries than the five active payment types.
        /// </summary>
        private DefiniciaPlatidla[] platidla;
        /// <summary>
        /// Definícia platidiel pokladnice. Pole obsahuje pole s definíciou všetkých platidiel použitých na pokladnici.
        /// Aktívnych platidiel je maximálne 5.
        /// </summary>
        public DefiniciaPlatidla[] Platidla
        {
            get { return platidla; }
            set { platidla = value; }
        }
    }
}
