/*
 * ValidateParams checks that at least one form of location is present. GetLocationString then
 * writes the location as a single XML element with all of its data in attributes, and LegacyDecode
 * reads such an element back through DataMessage. Zero in both coordinates means no GPS position,
 * so a point at exactly 0,0 cannot be reported. As REST parameters, the object is posted to the
 * HlaseniePolohy action and its answer is read as PrireTiaAPISendStatus.
 */
namespace PrireTiaAPI
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Xml;
    using PrireTia.WebClient;

    /// <summary>
    /// The location of a portable cash register, reported to the eKasa server: GPS coordinates,
    /// an address, or another description. GetLocationString gives the document XML the engine
    /// reads (DataMessage's LocationData); LegacyDecode reads such a document back.
    /// </summary>
    public class HlaseniePolohyParams : IRestApiParams
    {
        public double Lat { get; set; }

        public double Lon { get; set; }

        public string Ulica { get; set; }

        public string OrientacneCislo { get; set; }

        public string SupisneCislo { get; set; }

        public string Mesto { get; set; }

        public string Psc { get; set; }

        public string InaAdresa { get; set; }

        /// <summary>Lets a register that is not portable report its location.</summary>
        public bool PovolUNemobilnej { get; set; }

        /// <summary>
        /// A location is given by both coordinates, by an address with the town and a number, or
        /// by another description.
        /// </summary>
        public void ValidateParams()
        {
            // Either coordinate being non-zero counts as a GPS position, and the next check then
            // demands both. For example, Lat 48.1 with Lon 0 throws.
            bool gps = this.Lat != 0 || this.Lon != 0;
            // An address needs the town plus either a building number or a property registration
            // number. The street and postal code are optional.
            bool address = !string.IsNullOrEmpty(this.Mesto) && (!string.IsNullOrEmpty(this.OrientacneCislo) || !string.IsNullOrEmpty(this.SupisneCislo));
            if (gps && (this.Lat == 0 || this.Lon == 0))
            {
                throw new PrireTiaAPIException(5001, "Poloha GPS vyžaduje obe súradnice.");
            }
            // The three forms are alternatives, but they do not exclude each other: several may be
            // given, and all of them are written.
            if (!gps && !address && string.IsNullOrEmpty(this.InaAdresa))
            {
                throw new PrireTiaAPIException(5001, "Poloha nie je zadaná: chýbajú súradnice GPS, adresa (obec a číslo) aj iný popis.");
            }
        }

        public string GetLocationString()
        {
            // The invariant culture keeps a decimal point in the coordinates, e.g. 17.1077 rather
            // than 17,1077.
            CultureInfo culture = CultureInfo.InvariantCulture;
            StringWriter text = new StringWriter(culture);
            // Omitting the XML declaration leaves just the element, so the string can be placed
            // inside a larger document.
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement(DataMessage.LOCATION_ELEMENT);
                if (this.Lat != 0 || this.Lon != 0)
                {
                    // axisX holds the longitude and axisY the latitude, and LegacyDecode maps them
                    // back the same way.
                    writer.WriteAttributeString("axisX", this.Lon.ToString(culture));
                    writer.WriteAttributeString("axisY", this.Lat.ToString(culture));
                }
                WriteOptional(writer, "streetName", this.Ulica);
                WriteOptional(writer, "buildingNumber", this.OrientacneCislo);
                WriteOptional(writer, "propertyRegistrationNumber", this.SupisneCislo);
                WriteOptional(writer, "municipality", this.Mesto);
                WriteOptional(writer, "postalCode", this.Psc);
                WriteOptional(writer, "locationOther", this.InaAdresa);
                writer.WriteEndElement();
            }
            return text.ToString();
        }

        /// <summary>
        /// A null or empty value writes no attribute, so LegacyDecode later reads that field as
        /// missing.
        /// </summary>
        private static void WriteOptional(XmlWriter writer, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                writer.WriteAttributeString(name, value);
            }
        }

        /// <summary>The location a kept document holds; null for no document.</summary>
        public static HlaseniePolohyParams LegacyDecode(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }
            // DataMessage parses the element. A missing coordinate becomes 0, which
            // GetLocationString treats as no GPS position, and a malformed one makes
            // getFloatFromString throw.
            DataMessage message = new DataMessage(xml);
            return new HlaseniePolohyParams
            {
                Lon = string.IsNullOrEmpty(message.axisX) ? 0 : MessageUtils.getFloatFromString(message.axisX),
                Lat = string.IsNullOrEmpty(message.axisY) ? 0 : MessageUtils.getFloatFromString(message.axisY),
                Ulica = message.streetName,
                OrientacneCislo = message.buildingNumber,
                SupisneCislo = message.propertyRegistrationNumber,
                Mesto = message.municipality,
                Psc = message.postalCode,
                InaAdresa = message.locationOther,
            };
        }

        public string GetRestAction()
        {
            return "HlaseniePolohy";
        }

        public Type GetResponseType()
        {
            return typeof(PrireTiaAPISendStatus);
        }
    }
}
