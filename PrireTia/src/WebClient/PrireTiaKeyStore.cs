/*
 * Holds a signing certificate and RSA private key for the web client, loaded from an XML AuthData
 * element whose Data is a base64 certificate blob opened with a password. LoadFromXml deserializes
 * the element, then decodeKeyStore picks the chain certificate holding a private key, copies that
 * key into a new RSA provider, and reads the DIC, cash register code and expiry from the
 * certificate. ComputePKP signs text with SHA-256 and RSA, ComputeOKP hashes such a signature with
 * SHA-1 into hex, and CreateSecToken exports the certificate. The signing methods need key, which
 * only the certificate constructor and decodeKeyStore set.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace PrireTia.WebClient

{

    /// <summary>
    /// XML deserialization fills only the public read-write properties KeyStoreType, Data and
    /// CertificateAlias; everything else comes from decodeKeyStore.
    /// </summary>
    [XmlRoot(ElementName = "AuthData", Namespace = "http://financnasprava.sk/ekasa/udaje/schema/v2")]
    public class PrireTiaKeyStore
    {
        /// <summary>
        /// The private key copied into a provider named by a resource string; SHA256withRSA signs
        /// with it.
        /// </summary>
        private RSA key;
        private X509Certificate2 cert;
        private string _KeyStoreType;
        private string _Data;
        private string _Certificate;
        private string _DIC = string.Empty;
        private string _CashRegisterCode = string.Empty;
        private DateTime _ExpirationDate = DateTime.MinValue;

        public PrireTiaKeyStore()
        {

        }



        /// <summary>
        /// The certificate's private key is exported with its private parameters and imported into
        /// a fresh provider, so the certificate must hold an exportable RSA key; DIC, cash register
        /// code and expiry keep their defaults on this path.
        /// </summary>
        public PrireTiaKeyStore(X509Certificate2 cert)
        {
            this.cert = cert;
            RSACryptoServiceProvider privateKey = (RSACryptoServiceProvider)this.cert.PrivateKey;
            RSAParameters parameters = privateKey.ExportParameters(true);
            CspParameters par = new CspParameters();
            par.ProviderName = ResourceStrings.Get(-332974162);
            this.key = new RSACryptoServiceProvider(par);
            this.key.ImportParameters(parameters);
        }

        public string KeyStoreType
        {
            get
            {
                return this._KeyStoreType;
            }
            set
            {
                this._KeyStoreType = value;
            }
        }

        public string Data
        {
            get
            {
                return this._Data;
            }
            set
            {
                this._Data = value;
            }
        }

        public string CertificateAlias
        {
            get
            {
                return this._Certificate;
            }
            set
            {
                this._Certificate = value;
            }
        }

        public string DIC
        {
            get
            {
                return this._DIC;
            }
        }

        public string CashRegisterCode
        {
            get
            {
                return this._CashRegisterCode;
            }
        }

        public DateTime ExpirationDate
        {
            get
            {
                return this._ExpirationDate;
            }
        }

        private string getAttribute(string subject, string attribute)
        {
            // The index is found in the certificate's subject name but applied to subject, so both
            // must be the same text, as every caller passes.
            int idx = this.cert.SubjectName.Name.IndexOf(attribute);
            if (idx == -1)
            {
                return string.Empty;
            }
            // The value runs to the first comma, then to the first space: for subject "A=12 3,B=4"
            // and attribute "A=", the text after is "12 3,B=4", cut to "12 3", then to "12". A
            // missing attribute gives an empty string.
            string value = subject.Substring(idx + attribute.Length);
            if (!string.IsNullOrEmpty(value))
            {
                int end = value.IndexOf(',');
                if (end != -1)
                {
                    value = value.Substring(0, end);
                }
                end = value.IndexOf(' ');
                if (end != -1)
                {
                    value = value.Substring(0, end);
                }
            }
            return value;
        }

        //Base 64 string representation: Data
        private void decodeKeyStore(string password)
        {
            // Exportable is needed for ExportParameters(true) below.
            this.cert = new X509Certificate2(Convert.FromBase64String(this.Data), password, X509KeyStorageFlags.Exportable);
            X509Chain chain = new X509Chain();
            // Time validity is ignored so an expired certificate still yields its chain; the first
            // listed element with a private key replaces the loaded certificate, and when none has
            // one the loaded certificate stays.
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid;
            chain.Build(this.cert);
            foreach (X509ChainElement element in chain.ChainElements)
            {
                if (element.Certificate.HasPrivateKey)
                {
                    this.cert = element.Certificate;
                    break;
                }
            }
            RSACryptoServiceProvider privateKey = (RSACryptoServiceProvider)this.cert.PrivateKey;
            RSAParameters parameters = privateKey.ExportParameters(true);
            CspParameters par = new CspParameters();
            par.ProviderName = ResourceStrings.Get(-332974162);
            this.key = new RSACryptoServiceProvider(par);
            this.key.ImportParameters(parameters);
            // The DIC comes from one subject attribute, or from a second one when the first is
            // missing.
            this._DIC = this.getAttribute(this.cert.SubjectName.Name, ResourceStrings.Get(-332974102));
            if (string.IsNullOrEmpty(this._DIC))
            {
                this._DIC = this.getAttribute(this.cert.SubjectName.Name, ResourceStrings.Get(-332974086));
            }
            try
            {
                // The cash register code tries two subject attributes, then the certificate's
                // friendly name, which is also used when reading them throws.
                this._CashRegisterCode = this.getAttribute(this.cert.SubjectName.Name, ResourceStrings.Get(-332974316));
                if (string.IsNullOrEmpty(this._CashRegisterCode))
                {
                    this._CashRegisterCode = this.getAttribute(this.cert.SubjectName.Name, ResourceStrings.Get(-332974306));
                    if (string.IsNullOrEmpty(this._CashRegisterCode))
                    {
                        this._CashRegisterCode = this.cert.FriendlyName;
                    }
                }
            }
            catch (Exception)
            {
                this._CashRegisterCode = this.cert.FriendlyName;
            }
            // The expiration string is local time formatted in the current culture and is parsed
            // back with the same culture.
            this._ExpirationDate = DateTime.Parse(this.cert.GetExpirationDateString());
        }

        public static PrireTiaKeyStore LoadFromXmlFile(string path, string password)
        {
            return LoadFromXml(File.ReadAllText(path), password);
        }

        public static PrireTiaKeyStore LoadFromXml(string xmlData, string password)
        {
            PrireTiaKeyStore res = null;
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof (PrireTiaKeyStore));
            using (StringReader reader = new StringReader(xmlData))
            {
                try
                {
                    res = (PrireTiaKeyStore) serializer.Deserialize(reader);
                    // decodeKeyStore runs inside the try, so a wrong password or bad data also
                    // goes through the error mapping below.
                    res.decodeKeyStore(password);
                    reader.Close();
                }
                catch (Exception e)
                {
                    // XML errors become InputParseError; any exception with an inner exception
                    // reports the inner message, also as InputParseError; a CryptographicException
                    // without one reports its own message; anything else is rethrown unchanged.
                    if (e is XmlException)
                    {
                        throw new PrireTiaException((int)PrireTiaErrorCode.WebClient.InputParseError,
                            ResourceStrings.Get(-332974285) + e.Message +ResourceStrings.Get(-332958129));

                    }
                    else if (e.InnerException != null || e.InnerException is XmlException)
                    {

                        throw new PrireTiaException((int)PrireTiaErrorCode.WebClient.InputParseError,
                            ResourceStrings.Get(-332974285) + e.InnerException.Message +ResourceStrings.Get(-332958129));


                    }
                    else if (e is CryptographicException)
                    {
                        throw new PrireTiaException((int)PrireTiaErrorCode.WebClient.InputParseError,
                            ResourceStrings.Get(-332975964) + e.Message +ResourceStrings.Get(-332976125));

                    }
                    throw;
                }
            }

            return res;
        }

        public X509Certificate2 Certificate
        {
            get
            {
                return this.cert;
            }
        }

        public string ComputePKP(string dataToBeSigned)
        {
            // With null or empty data sign stays null, and Convert.ToBase64String then throws
            // ArgumentNullException.
            byte[] sign = null;
            if (!string.IsNullOrEmpty(dataToBeSigned))
            {
                sign = this.SHA256withRSA(dataToBeSigned);
            }
            return Convert.ToBase64String(sign);
        }

        public string ComputeOKP(string base64pkpstring)
        {
            return ComputeOKP(Convert.FromBase64String(base64pkpstring));
        }

        public string ComputeOKP(byte[] pkpdata)
        {
            // SHA-1 gives 20 bytes, so 40 hex digits before byte2hexf applies its replacement.
            HashAlgorithm halgo = new SHA1Managed();
            byte[] hash = halgo.ComputeHash(pkpdata);
            return byte2hexf(hash);
        }

        public string CreateSecToken()
        {
            // The certificate's DER bytes in base64, without its private key.
            return Convert.ToBase64String(Certificate.RawData);
        }

        public byte[] SHA256withRSA(string data)
        {
            // The UTF-8 bytes are hashed first; the formatter then makes a PKCS#1 v1.5 signature
            // over that hash with key.
            SHA256 sha256 = SHA256.Create();
            byte[] hashData = sha256.ComputeHash(Encoding.UTF8.GetBytes(data));
            RSAPKCS1SignatureFormatter RSAFormatter = new RSAPKCS1SignatureFormatter(this.key);
            RSAFormatter.SetHashAlgorithm(ResourceStrings.Get(-332984945));
            return RSAFormatter.CreateSignature(hashData);
        }

        public string SHA256withRSAbase64(string data)
        {

            return Convert.ToBase64String(SHA256withRSA(data));

        }

        /// <summary>
        /// Same result as SHA256withRSAbase64; CreateDigestValue below hashes without any key.
        /// </summary>
        public string CreateSignatureValue(string signatureData)
        {
            return SHA256withRSAbase64(signatureData);
        }
        public static string CreateDigestValue(string str)
        {
            // Base64 of the SHA-256 of the UTF-8 text, 44 characters for any input.
            SHA256Managed sha256 = new SHA256Managed();
            byte[] tmpHash = sha256.ComputeHash(Encoding.UTF8.GetBytes(str));
            return Convert.ToBase64String(tmpHash);
        }

        public static string ComputeSWID(string data)
        {
            // SHA-1 of the UTF-8 text, formatted byte by byte by byte2hex.
            HashAlgorithm halgo = new SHA1Managed();
            byte[] hash = halgo.ComputeHash(System.Text.Encoding.UTF8.GetBytes(data));
            return byte2hex(hash);
        }

        private static string byte2hexf(byte[] hash)
        {
            // Lowercases the hex, then rewrites it with a pattern and replacement taken from
            // resources.
            Regex br4 = new Regex(ResourceStrings.Get(-332976118));
            return br4.Replace(byte2hex(hash).ToLower(), ResourceStrings.Get(-332976044));
        }

        public static string byte2hex(byte[] data)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                // Each byte is formatted with a format string from resources, so the output length
                // depends on that format.
                sb.Append(String.Format(ResourceStrings.Get(-332976021), data[i]));
            }
            return sb.ToString();
        }



    }
}
