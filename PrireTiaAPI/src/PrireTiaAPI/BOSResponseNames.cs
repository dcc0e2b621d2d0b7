/*
 * Holds the value names used in the watchdog report sent to the portal as string constants, so
 * each key of the report is spelled in one place. The names are camelCase strings and are compared
 * exactly as written.
 */
namespace PrireTiaAPI
{
    /// <summary>
    /// Value names of the watchdog report sent to the portal.
    /// </summary>
    internal static class BOSResponseNames
    {
        public const string AU_IMEI = "auImei";
        public const string CISLO_BLOKU = "cisloBloku";
        public const string CISLO_POSLEDNEHO_DOKLADU = "cisloPoslednehoDokladu";
        public const string COMMUNICATION_BLOCK = "communicationBlock";
        public const string COMMUNICATION_SPEED = "communicationSpeed";
        public const string DATUM_CHDU = "datumChdu";
        public const string DATUM_EXPIRACIE = "datumExpiracie";
        public const string DATUM_POSLEDNEHO_DOKLADU = "datumPoslednehoDokladu";
        public const string EXTERNY_SERIAL = "externySerial";
        public const string FAIL_CODE = "failCode";
        public const string KONFIGURACIA = "konfiguracia";
        public const string MESSAGE = "message";
        public const string NAZOV_MP = "nazovMP";
        public const string NAZOV_ZARIADENIA = "nazovZariadenia";
        public const string OPERACIA_V_UCTENKE = "operaciaVUctenke";
        public const string POCET_CHYBNYCH_BLOKOV = "pocetChybnychBlokov";
        public const string SERIAL_NUMBER = "serialNumber";
        public const string START_FAIL_BLOK = "startFailBlok";
        /// <summary>
        /// TOTAL_P1 to TOTAL_P5 follow the same P1 to P5 numbering as the payment types that
        /// DennaUzavierkaSumaPlatidiel sums.
        /// </summary>
        public const string TOTAL_P1 = "totalP1";
        public const string TOTAL_P2 = "totalP2";
        public const string TOTAL_P3 = "totalP3";
        public const string TOTAL_P4 = "totalP4";
        public const string TOTAL_P5 = "totalP5";
        public const string VERZIA_API = "verziaApi";
        public const string VRATNE_MP = "vratneMP";
    }
}
