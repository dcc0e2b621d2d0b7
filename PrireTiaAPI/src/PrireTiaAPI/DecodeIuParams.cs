using System.Xml.Serialization;

namespace PrireTiaAPI
{
    /// <summary>
    /// Parameters for decoding identification data from a QR code.
    /// </summary>
    public class DecodeIuParams
    {
        public DecodeIuParams()
        { }

        /// <summary>
        /// Ide údaje na kóde QR
        /// </summary>
        public string TokenValue { get; set; }
    }
}
