/*
 * Parameter object for the IntervalovaUzavierka REST request. It implements IRestApiParams, so a
 * caller reads the action name from GetRestAction and the type to deserialize the reply into from
 * GetResponseType. The constructor fills in defaults before any property is set.
 */
namespace PrireTiaAPI
{
    using Newtonsoft.Json;
    using System;

    public class IntervalovaUzavierkaPars : IRestApiParams
    {
        /// <summary>
        /// The constructor does not set this field, so DatumOd stays at default(DateTime), which is
        /// DateTime.MinValue, until it is assigned.
        /// </summary>
        private DateTime datumOd;
        private TlacVystup tlacVystup;
        private DateTime datumDo;
        private bool rozpisDph;
        private string printer;
        /// <summary>
        /// The block bounds are reached only through internal Get/Set methods, not properties, so
        /// Newtonsoft.Json's default contract leaves them out of the serialized payload.
        /// </summary>
        private long blockFrom;
        private long blockTo;
        
        public IntervalovaUzavierkaPars()
        {
            // long.MinValue through 0x7fffffffffffffffL, which is long.MaxValue, leaves the block
            // range open on both sides until internal code narrows it.
            this.SetBlockFrom(long.MinValue);
            this.SetBlockTo(0x7fffffffffffffffL);
            this.TlacVystup = TlacVystup.Nie;
            this.RozpisDph = false;
            // DateTime.Now is local time taken when the object is built, not when the request is
            // sent.
            this.DatumDo = DateTime.Now;
        }

        public DateTime DatumOd
        {
            get
            {
                return this.datumOd;
            }
            set
            {
                this.datumOd = value;
            }
        }

        public DateTime DatumDo
        {
            get
            {
                return this.datumDo;
            }
            set
            {
                this.datumDo = value;
            }
        }

        internal long GetBlockFrom()
        {
            return this.blockFrom;
        }

        internal void SetBlockFrom(long value)
        {
            this.blockFrom = value;
        }

        internal long GetBlockTo()
        {
            return this.blockTo;
        }

        internal void SetBlockTo(long value)
        {
            this.blockTo = value;
        }

        public bool RozpisDph
        {
            get
            {
                return this.rozpisDph;
            }
            set
            {
                this.rozpisDph = value;
            }
        }

        public TlacVystup TlacVystup
        {
            get
            {
                return this.tlacVystup;
            }
            set
            {
                this.tlacVystup = value;
            }
        }

        /// <summary>
        /// Serialized under the lower-case name printer, while the other public properties keep
        /// their own names under the default contract.
        /// </summary>
        [JsonProperty("printer")]
        public string Printer
        {
            get
            {
                return this.printer;
            }
            set
            {
                this.printer = value;
            }
        }
        public string GetRestAction()
        {
            return StringResources.GetString(797375449);
        }

        public System.Type GetResponseType()
        {
            return typeof(IntervalovaUzavierkaStatus);
        }
    }
}
