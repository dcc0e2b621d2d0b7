using System.IO;

namespace PrireTia.WebClient
{
    /// <summary>
    /// Builds the SOAP request of a document for the eKasa server: signs it (PKP, OKP) with the
    /// key store and writes the envelope through the library's XmlSerializer.
    /// </summary>
    public class MessageCreator
    {
        private PrireTiaKeyStore keyStore;

        /// <summary>The request's body: the document with its codes, as the CHDU keeps it.</summary>
        public string body;

        public void setKeyStore(PrireTiaKeyStore keyStore)
        {
            this.keyStore = keyStore;
        }

        public string createXml(DataMessage message)
        {
            message.pkp = keyStore.ComputePKP(message.getPkpData());
            message.okp = keyStore.ComputeOKP(message.pkp);
            body = message.ToXml();

            var text = new StringWriter();
            var writer = new XmlSerializer();
            writer.setOutput(text);
            writer.startTag("soapenv:Envelope");
            writer.attribute("xmlns:soapenv", "http://schemas.xmlsoap.org/soap/envelope/");
            writer.startTag("soapenv:Header");
            writer.startTag("SecurityToken");
            writer.text(keyStore.CreateSecToken());
            writer.endTag("SecurityToken");
            writer.endTag("soapenv:Header");
            writer.startTag("soapenv:Body");
            writer.xml(body);
            writer.endTag("soapenv:Body");
            writer.endTag("soapenv:Envelope");
            writer.flush();
            return text.ToString();
        }
    }
}
