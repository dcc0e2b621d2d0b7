using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace PrireTiaAPI
{
    /// <summary>
    /// The data of an initialisation message of the CHDU (the request part the CHDU stores), in the
    /// layout InitializationDriverDataExt reads and writes.
    /// </summary>
    [Serializable]
    [XmlRoot("CHDU")]
    public class InitializationDriverData
    {
        [XmlIgnore]
        public long BlockID { get; set; }

        [XmlElement("KEY")]
        public string Key { get; set; }

        [XmlElement("DT")]
        public DateTime Date { get; set; }

        [XmlElement("ESN")]
        public string ExternalSerialNumber { get; set; }

        [XmlElement("MODE")]
        [DefaultValue(0)]
        public Int32 Mode { get; set; }

        [XmlElement("DIC")]
        [DefaultValue("")]
        public string DIC { get; set; }

        /// <summary>The register key for the CHDU of the given serial number: the key these data carry, else the serial number itself.</summary>
        public string GetRegisterKey(string serialNumber)
        {
            return string.IsNullOrEmpty(Key) ? serialNumber : Key;
        }
    }
}
