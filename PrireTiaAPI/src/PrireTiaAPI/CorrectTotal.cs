/*
 * XML-serializable copy of a TotalCorrectionMessage, holding one amount per payment slot P1–P5
 * plus the message text, filled by the internal constructor.
 */
using System.Xml.Serialization;
using System;
using System.ComponentModel;

namespace PrireTiaAPI
{
    [Serializable()]
    public class CorrectTotal
    {
        public CorrectTotal()
        {
        }
        
        internal CorrectTotal(TotalCorrectionMessage ct)
        {
            this.Amount_P1 = ct.GetPriceP1();
            this.Amount_P2 = ct.GetPriceP2();
            this.Amount_P3 = ct.GetPriceP3();
            this.Amount_P4 = ct.GetPriceP4();
            this.Amount_P5 = ct.GetPriceP5();
            this.Message = ct.Message;
        }
        [XmlElement("MSG"), DefaultValue("")]
        public string Message { get; set; }

        /// <summary>
        /// The first amount is written as Amount with no number, while P2–P5 use Amount2 to
        /// Amount5.
        /// </summary>
        [XmlElement("Amount")]
        public decimal Amount_P1 { get; set; }

        [XmlElement("Amount2")]
        public decimal Amount_P2 { get; set; }

        [XmlElement("Amount3")]
        public decimal Amount_P3 { get; set; }

        [XmlElement("Amount4")]
        public decimal Amount_P4 { get; set; }

        [XmlElement("Amount5")]
        public decimal Amount_P5 { get; set; }
    }
}
