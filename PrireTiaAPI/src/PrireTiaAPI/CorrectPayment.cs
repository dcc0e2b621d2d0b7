/*
 * XML-serializable copy of a PaymentReplacementMessage: the internal constructor copies the source
 * and target types (cast to int), the amount and the message text, while the public constructor is
 * there for XmlSerializer.
 */
using System.Xml.Serialization;
using System;
using System.ComponentModel;

namespace PrireTiaAPI
{
    [Serializable()]
    public class CorrectPayment
    {
        public CorrectPayment()
        {
        }
        internal CorrectPayment(PaymentReplacementMessage cp)
        {
            this.From = (int)cp.GetSourceType();
            this.To = (int)cp.GetTargetType();
            this.Amount = cp.GetAmount();
            this.Message = cp.Message;
        }
        /// <summary>
        /// DefaultValue("") makes XmlSerializer leave out MSG when the message is empty.
        /// </summary>
        [XmlElement("MSG"), DefaultValue("")]
        public string Message { get; set; }

        [XmlElement("Amount")]
        public decimal Amount { get; set; }

        [XmlElement("From")]
        public int From { get; set; }

        [XmlElement("To")]
        public int To { get; set; }
    }
}
