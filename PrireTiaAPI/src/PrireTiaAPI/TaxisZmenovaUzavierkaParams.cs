namespace PrireTiaAPI
{
    using System;
    using Newtonsoft.Json;

    /// <summary>
    /// A shift closing since the last one: final (written to the CHDU) or preliminary, with the
    /// VAT breakdown and the summary of unregistered documents on request.
    /// </summary>
    public class TaxisZmenovaUzavierkaParams : IRestApiParams
    {
        public bool Predbezna { get; set; }

        public bool RozpisDph { get; set; }

        public bool RekapitulaciaND { get; set; }

        public TlacVystup TlacVystup { get; set; }

        [JsonProperty("printer")]
        public string Printer { get; set; }

        public string GetRestAction()
        {
            return "ZmenovaUzavierka";
        }

        public Type GetResponseType()
        {
            return typeof(TaxisZmenovaUzavierkaStatus);
        }
    }
}
