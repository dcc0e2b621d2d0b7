namespace PrireTiaAPI
{
    using System;
    using Newtonsoft.Json;

    /// <summary>
    /// The documents of a period not registered at the eKasa server, and where their summary is
    /// printed.
    /// </summary>
    public class TaxisStavOfflineDoklParams : IRestApiParams
    {
        public TaxisStavOfflineDoklParams()
        {
            this.DatumDo = DateTime.Now;
        }

        public DateTime DatumOd { get; set; }

        public DateTime DatumDo { get; set; }

        public TlacVystup TlacVystup { get; set; }

        [JsonProperty("printer")]
        public string Printer { get; set; }

        public string GetRestAction()
        {
            return "RekapitulaciaNeprihlDokladov";
        }

        public Type GetResponseType()
        {
            return typeof(TaxisStavOfflineDoklStatus);
        }
    }
}
