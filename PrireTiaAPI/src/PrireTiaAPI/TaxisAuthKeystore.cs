using PrireTia.WebClient;

namespace PrireTiaAPI
{
    /// <summary>
    /// What the authentication data (AU) hold, read by opening the keystore with its password.
    /// </summary>
    public class TaxisAuthKeystore
    {
        public TaxisAuthKeystore()
        {
        }

        public TaxisAuthKeystore(string xml, string password)
        {
            PrireTiaKeyStore ks = PrireTiaKeyStore.LoadFromXml(xml, password);
            dic = ks.DIC;
            cashRegisterCode = ks.CashRegisterCode;
            expirationDate = ks.ExpirationDate;
        }

        public string dic { get; set; }
        public string cashRegisterCode { get; set; }
        public System.DateTime expirationDate { get; set; }
    }
}
