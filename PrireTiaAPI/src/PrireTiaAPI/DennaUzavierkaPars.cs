/*
 * Request parameters for the DennaUzavierka REST action: a DatumOd/DatumDo range serialized under
 * the DennaUzavierka root, with GetResponseType naming DennaUzavierkaStatus as the type to read
 * the answer into.
 */
#pragma warning disable 1591 // thanks, but we don't need documentation for this class
using System;
using System.Web;
using System.Xml.Serialization;

namespace PrireTiaAPI
{
    [XmlRoot("DennaUzavierka")]
    public class DennaUzavierkaPars : IRestApiParams
    {
        /// <summary>
        /// Both ends stay at DateTime.MinValue unless set.
        /// </summary>
        private DateTime datumOd = default(DateTime);
        private DateTime datumDo = default(DateTime);

        public DennaUzavierkaPars()
        {
        }

        public DateTime DatumOd
        {
            get { return datumOd; }
            set { datumOd = value; }
        }
        public DateTime DatumDo
        {
            get { return datumDo; }
            set { datumDo = value; }
        }

        public string GetRestAction()
        {
            return "DennaUzavierka";
        }
        public Type GetResponseType()
        {
            return typeof(DennaUzavierkaStatus);
        }
    }
}
