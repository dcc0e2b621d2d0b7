/*
 * XML-serializable carrier for a ReceiptNumberCorrection: the internal constructor copies its last
 * receipt number and message, and the empty constructor is for XmlSerializer.
 */
using System.Xml.Serialization;
using System;
using System.ComponentModel;

namespace PrireTiaAPI
{
    [Serializable()]
    public class CorrectReceiptId
    {
        public CorrectReceiptId()
        { 
        }
        internal CorrectReceiptId(ReceiptNumberCorrection c)
        {
            this.ReceiptId = c.GetLastReceiptNumber();
            this.Message = c.Message;
        }
        [XmlElement("MSG"), DefaultValue("")]
        public string Message { get; set; }
        [XmlElement("ID")]
        public int ReceiptId { get; set; }
    }
}
