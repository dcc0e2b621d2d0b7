/*
 * Holds the three parts of a TaxIS AU keystore: its type, its data and its certificate alias. The
 * object can be built empty and filled through its properties. It can also be read from an XML
 * string, which XmlSerializer deserializes into PrireTiaKeyStore before the fields are copied
 * over. Malformed XML is reported as a PrireTiaException with the InputParseError code. The valid
 * property tells callers whether all three parts are present.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace PrireTiaAPI
{
    /// <summary>
    /// Keystore pre TaxIS AU.
    /// </summary>
    public class AuData
    {
        /// <summary>
        /// Typ keystora.
        /// </summary>
        private string mKeyStoreType;

        /// <summary>
        /// Data keystora.
        /// </summary>
        private string mData;

        /// <summary>
        /// Certifikatovy alias keystora.
        /// </summary>
        private string mCertificateAlias;

        /// <summary>
        /// Konstruktor pre AuData.
        /// </summary>
        public AuData()
        {
        }

        /// <summary>
        /// Konstruktor ktory naplni AuData z xml stringu AuData
        /// </summary>
        /// <param name="xml">xml string</param>
        public AuData(string xml)
        {
            PrireTia.WebClient.PrireTiaKeyStore keystore = null;
            // The serializer maps the input onto PrireTiaKeyStore, so the XML element layout must
            // match that type's serialization.
            XmlSerializer serilizer = new XmlSerializer(typeof(PrireTia.WebClient.PrireTiaKeyStore));
            using (StringReader stringReader = new StringReader(xml))
            {
                try
                {
                    keystore = (PrireTia.WebClient.PrireTiaKeyStore)serilizer.Deserialize(stringReader);
                    stringReader.Close();
                }
                catch (Exception ex)
                {
                    // Deserialize can report a parse failure either as an XmlException or as a
                    // wrapper whose InnerException is one. Both forms become the same
                    // InputParseError, and the parser's own message is kept in parentheses.
                    if (ex is XmlException)
                    {
                        throw new PrireTia.PrireTiaException((int)PrireTia.PrireTiaErrorCode.WebClient.InputParseError, "Chyba vo formáte XML (" + ex.Message + ")");
                    }
                    else if ((ex.InnerException != null) && (ex.InnerException is XmlException))
                    {
                        throw new PrireTia.PrireTiaException((int)PrireTia.PrireTiaErrorCode.WebClient.InputParseError, "Chyba vo formáte XML (" + ex.InnerException.Message + ")");
                    }
                }
            }
            // Transfers the deserialized keyStoreType, data and certificateAlias onto this
            // object's properties.
            this.keyStoreType = keystore.KeyStoreType;
            this.data = keystore.Data;
            this.certificateAlias = keystore.CertificateAlias;
        }

        /// <summary>
        /// Typ keystora.
        /// </summary>
        /// <returns></returns>
        public string keyStoreType
        {
            get { return mKeyStoreType; }
            set
            {
                mKeyStoreType = value;
            }
        }

        /// <summary>
        /// data keystora.
        /// </summary>
        /// <returns></returns>
        public string data
        {
            get { return mData; }
            set
            {
                mData = value;
            }
        }

        /// <summary>
        /// certifikatovy alias keystora.
        /// </summary>
        /// <returns></returns>
        public string certificateAlias
        {
            get { return mCertificateAlias; }
            set
            {
                mCertificateAlias = value;
            }
        }

        /// <summary>
        /// Skontroluje objekt.
        /// </summary>
        public bool valid
        {
            // True only when all three strings are non-null and non-empty. For example, a
            // certificate alias of "" makes the keystore invalid even when the type and data are
            // set.
            get { return !String.IsNullOrEmpty(keyStoreType) && !String.IsNullOrEmpty(data) && !String.IsNullOrEmpty(certificateAlias); }
            set
            {

            }
        }

    }
}
