using System.Xml.Serialization;

namespace PrireTiaAPI
{
    /// <summary>
    /// Parameters for decoding authorized data from a QR code.
    /// </summary>
    public class DecodeAuParams
    {
        public DecodeAuParams()
        { }

        /// <summary>
        /// Autorizované údaje na kóde QR
        /// </summary>
        public string AuthCode { get; set; }
        /// <summary>
        /// Heslo musí byť rovnaké ako pri vytváraní kódu QR
        /// </summary>
        public string pass { get; set; }
    }
}
