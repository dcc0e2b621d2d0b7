/*
 * One receipt line item. The setters enforce single-field rules at assignment time: Cena and Pocet
 * are rounded, and RefId and CisloPoukazu reject over-long values with error 5001. WriteXml writes
 * the item as one XML element with attributes. It checks the rules that span several fields, such
 * as PredavajuciId and PredavajuciTypId being set together, and SlovnaInformacia requiring a zero
 * SadzbaDPH. It throws PrireTiaAPIException when one of them fails.
 */
namespace PrireTiaAPI
{
    using System;
    using System.Globalization;
    using System.Xml;
    using System.Xml.Serialization;
    using PrireTia;

    [XmlRoot("Polozka")]
    public class PokladnicnyDokladPolozka
    {
        private double cena;
        private double pocet;
        private PokladnicnyDokladTypPolozky typPolozky;
        private string nazov;
        private double sadzbaDph;
        private string predavajuciId;
        private TypIdentifikaciePredavajuci predavajuciTypId;
        private string slovnaInformacia;
        private PrintParams printParams;
        /// <summary>
        /// RefId and CisloPoukazu start empty rather than null, though their setters still accept
        /// null.
        /// </summary>
        private string refId = string.Empty;
        private string cisloPoukazu = string.Empty;

        /// <summary>
        /// The parameterless constructor leaves TypPolozky at the enum's default value; both
        /// constructors create a PrintParams, so AddPrintParam works without further setup.
        /// </summary>
        public PokladnicnyDokladPolozka()
        {
            this.PrintParams = new PrintParams();
        }

        public PokladnicnyDokladPolozka(PokladnicnyDokladTypPolozky typPolozky)
        {
            this.TypPolozky = typPolozky;
            this.PrintParams = new PrintParams();
        }

        public PokladnicnyDokladTypPolozky TypPolozky
        {
            get
            {
                return this.typPolozky;
            }
            set
            {
                this.typPolozky = value;
            }
        }

        public string Nazov
        {
            get
            {
                return this.nazov;
            }
            set
            {
                this.nazov = value;
            }
        }

        public double Cena
        {
            get
            {
                return this.cena;
            }
            set
            {
                // The price is normalized by the base helper with the PriceDecimals setting on every
                // assignment; the quantity below goes through its own setting.
                this.cena = RegisterReceiptRequest.Round(value, RegisterReceiptRequest.PriceDecimals);
            }
        }

        public double Pocet
        {
            get
            {
                return this.pocet;
            }
            set
            {
                // The precision is read at assignment time, so a later change to the quantity
                // precision does not re-round values already stored.
                this.pocet = RegisterReceiptRequest.Round(value, RegisterReceiptRequest.GetQuantityPrecision());
            }
        }

        public double SadzbaDPH
        {
            get
            {
                return this.sadzbaDph;
            }
            set
            {
                this.sadzbaDph = value;
            }
        }

        public string RefId
        {
            get
            {
                return this.refId;
            }
            set
            {
                // Null and empty values pass. Strings of 45 or more characters throw, so a
                // 44-character id is the longest that is stored.
                if (!string.IsNullOrEmpty(value) && value.Length > 44)
                {
                    throw new PrireTiaAPIException(5001, StringResources.GetString(797361720) + value + StringResources.GetString(797369915));
                }
                this.refId = value;
            }
        }

        public string CisloPoukazu
        {
            get
            {
                return this.cisloPoukazu;
            }
            set
            {
                // Same pattern as RefId, with a 50-character limit.
                if (!string.IsNullOrEmpty(value) && value.Length > 50)
                {
                    throw new PrireTiaAPIException(5001, StringResources.GetString(797361559) + value + StringResources.GetString(797369915));
                }
                this.cisloPoukazu = value;
            }
        }

        public string PredavajuciId
        {
            get
            {
                return this.predavajuciId;
            }
            set
            {
                this.predavajuciId = value;
            }
        }

        public TypIdentifikaciePredavajuci PredavajuciTypId
        {
            get
            {
                return this.predavajuciTypId;
            }
            set
            {
                this.predavajuciTypId = value;
            }
        }

        public string SlovnaInformacia
        {
            get
            {
                return this.slovnaInformacia;
            }
            set
            {
                this.slovnaInformacia = value;
            }
        }

        public PrintParams PrintParams
        {
            get
            {
                return this.printParams;
            }
            set
            {
                this.printParams = value;
            }
        }

        public PrintParams AddPrintParam(string key, string value)
        {
            // Delegates to PrintParams, so once PrintParams has been set to null this throws
            // NullReferenceException.
            return this.PrintParams.AddPrintParam(key, value);
        }

        /// <summary>
        /// Attributes are written in a fixed order and the checks run mid-write, so a failing check
        /// throws after the start element and earlier attributes are already in the writer.
        /// </summary>
        internal void WriteXml(XmlWriter writer, CultureInfo culture)
        {
            writer.WriteStartElement(StringResources.GetString(797361658));
            // The type is written with the enum's ToString, which gives the member name, or the
            // number when the value is not a defined member.
            writer.WriteAttributeString(StringResources.GetString(797361647), this.TypPolozky.ToString());

            if (!string.IsNullOrEmpty(this.Nazov))
            {
                // Truncation to 80 characters happens before the three Replace calls, so removed
                // text can leave the written name shorter than 80, or even empty.
                string nazovText = this.Nazov.Length > 80 ? this.Nazov.Substring(0, 80) : this.Nazov;
                writer.WriteAttributeString(StringResources.GetString(797361632), nazovText
                    .Replace(StringResources.GetString(797361429), string.Empty)
                    .Replace(StringResources.GetString(797361421), string.Empty)
                    .Replace(StringResources.GetString(797361413), string.Empty));
            }

            // Cena is formatted with the given culture and a resource format string, while Pocet
            // goes through RegisterReceiptRequest.FormatQuantity, which is not given the culture.
            writer.WriteAttributeString(StringResources.GetString(797361469), this.Cena.ToString(StringResources.GetString(797369662), culture));
            writer.WriteAttributeString(StringResources.GetString(797361457), RegisterReceiptRequest.FormatQuantity(this.Pocet));

            if (!string.IsNullOrEmpty(this.RefId))
            {
                writer.WriteAttributeString(StringResources.GetString(797361442), this.RefId);
            }

            if (!string.IsNullOrEmpty(this.CisloPoukazu))
            {
                writer.WriteAttributeString(StringResources.GetString(797361481), this.CisloPoukazu);
            }

            // A non-zero PredavajuciTypId together with a non-empty PredavajuciId writes both
            // attributes. Exactly one of the two being set throws, and neither being set writes
            // nothing.
            if (this.PredavajuciTypId != 0 && !string.IsNullOrEmpty(this.PredavajuciId))
            {
                writer.WriteAttributeString(StringResources.GetString(797361525), this.PredavajuciId);
                writer.WriteAttributeString(StringResources.GetString(797361510), this.PredavajuciTypId.ToString());
            }
            else if (!string.IsNullOrEmpty(this.PredavajuciId) || this.PredavajuciTypId != 0)
            {
                throw new PrireTiaAPIException(StringResources.GetString(797361299));
            }

            if (!string.IsNullOrEmpty(this.SlovnaInformacia))
            {
                // SlovnaInformacia is allowed only on a zero-rate item; a non-zero SadzbaDPH
                // throws before the attribute is written.
                if (this.SadzbaDPH != 0d)
                {
                    throw new PrireTiaAPIException(StringResources.GetString(797361196));
                }
                writer.WriteAttributeString(StringResources.GetString(797361085), this.SlovnaInformacia);
            }

            // SadzbaDPH is always written, even when it is 0.
            writer.WriteAttributeString(StringResources.GetString(797361061), this.SadzbaDPH.ToString(StringResources.GetString(797369662), culture));

            if (this.PrintParams != null)
            {
                // Print parameters are nested inside the item element, so they must be written
                // before WriteEndElement.
                this.PrintParams.ToXml(writer, StringResources.GetString(797361111));
            }

            writer.WriteEndElement();
        }
    }
}
