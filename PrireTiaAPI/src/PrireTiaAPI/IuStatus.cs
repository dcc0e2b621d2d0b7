/*
 * TaxisStatus extended with a TaxisIdentityData that is serialized under the JSON name iu; neither
 * constructor sets it, so Identity is null until assigned, including on the exception path.
 */
using System;

namespace PrireTiaAPI
{
    using Newtonsoft.Json;
    using PrireTia;

    public class IuStatus : TaxisStatus
    {
        private TaxisIdentityData identity;

        public IuStatus()
        {
        }

        public IuStatus(Exception ex) : base(ex)
        {
        }

        [JsonProperty("iu")]
        public TaxisIdentityData Identity
        {
            get
            {
                return this.identity;
            }
            set
            {
                this.identity = value;
            }
        }
    }
}
