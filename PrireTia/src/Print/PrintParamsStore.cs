/*
 * Stores a data message's header and per-item print parameters so they can be saved as XML and put
 * back later. One constructor copies them out of a DataMessage, and ToXml and FromXml convert to
 * and from the short element names. SetParams writes them back onto a message, matching items by
 * position.
 */
using System;

using PrireTia.Tools;
using PrireTia.WebClient;

namespace PrireTia.Print
{
    [System.Xml.Serialization.XmlRootAttribute("PP")]
    public class PrintParamsStore
    {
        private PrintParams headerParams;
        /// <summary>
        /// Indexed like the message's items; null when the source message had no items.
        /// </summary>
        private PrintParams[] itemParams;

        public PrintParamsStore()
        {
        }

        public PrintParamsStore(DataMessage dm)
        {
            this.HeaderParams = dm.PrintParams;

            if(dm.items != null && dm.items.Count > 0)
            {
                this.ItemParams = new PrintParams[dm.items.Count];

                for(int i = 0; i != dm.items.Count; i++)
                {
                    this.ItemParams[i] = dm.items[i].PrintParams;
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("HP")]
        public PrintParams HeaderParams
        {
            get
            {
                return this.headerParams;
            }
            set
            {
                this.headerParams = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("IP")]
        public PrintParams[] ItemParams
        {
            get
            {
                return this.itemParams;
            }
            set
            {
                this.itemParams = value;
            }
        }


        /// <summary>
        /// Any deserialization error yields a store with both parts null, so SetParams then changes
        /// nothing.
        /// </summary>
        public static PrintParamsStore FromXml(string xml)
        {
            try
            {
                return (PrintParamsStore)StringSerializer.Deserialize(xml, typeof(PrintParamsStore));
            }
            catch(Exception)
            {
                PrintParamsStore ps = new PrintParamsStore();
                ps.HeaderParams = null;
                ps.ItemParams = null;

                return ps;
            }
        }

        public string ToXml()
        {
            return StringSerializer.Serialize(this, true);
        }

        /// <summary>
        /// A null header leaves the message header unchanged. Items are matched by position: three
        /// stored entries need exactly three items, and a message with two items throws.
        /// </summary>
        public void SetParams(DataMessage dm)
        {
            if(this.HeaderParams != null)
                dm.PrintParams = this.HeaderParams;

            if(this.ItemParams != null && this.ItemParams.Length > 0)
            {
                if(dm.items != null && dm.items.Count != this.ItemParams.Length)
                    throw new Exception("PrintParamsStore.SetParams() - Počet položiek v dátovej správe '" + dm.items.Count + "' a v ukladanom objekte '" + this.ItemParams.Length);

                for(int i = 0; i != dm.items.Count; i++)
                {
                    dm.items[i].PrintParams = this.ItemParams[i];
                }
            }
        }
    }
}
