/*
 * Request to print a copy of a receipt. It has the same receipt identifiers as the info request
 * plus a TlacVystup value and a printer name, and it maps to the print-copy REST action with
 * PrireTiaAPIKopiaStatus as the reply.
 */
using System;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace PrireTiaAPI
{
    /// <summary>
    /// XmlRoot only renames the root element to KopiaDokladu when the object is XML-serialised;
    /// JSON output is not affected.
    /// </summary>
    [XmlRootAttribute("KopiaDokladu")]
    public class PrireTiaAPIKopiaPars: IRestApiParams
    {
        private Int64 _blockId;
        private Int32 _cisloDokladu;
        private Int32 _rok;
        private Int32 _mesiac;
        private String _chduIdentifikator;
        private String _externeId;
        private TlacVystup _tlacVystup;
        private String _printer;

        public Int64 BlockId { get { return _blockId; } set { _blockId = value; } }
        public Int32 CisloDokladu { get { return _cisloDokladu; } set { _cisloDokladu = value; } }
        public Int32 Rok { get { return _rok; } set { _rok = value; } }
        public Int32 Mesiac { get { return _mesiac; } set { _mesiac = value; } }
        public String ChduIdentifikator { get { return _chduIdentifikator; } set { _chduIdentifikator = value; } }
        public String ExterneId { get { return _externeId; } set { _externeId = value; } }
        public TlacVystup TlacVystup { get { return _tlacVystup; } set { _tlacVystup = value; } }
        /// <summary>
        /// Only this property has a JSON name override: Newtonsoft writes it as "printer", and the
        /// others keep their property names.
        /// </summary>
        [JsonProperty("printer")]
        public String Printer { get { return _printer; } set { _printer = value; } }

        public string GetRestAction()
        {
            return PrireTiaAPIGlobals.RestActionPrintCopy;
        }

        public Type GetResponseType()
        {
            return typeof(PrireTiaAPIKopiaStatus);
        }
    }
}
