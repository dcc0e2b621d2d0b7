namespace PrireTiaAPI
{
    using System;
    using Newtonsoft.Json;

    /// <summary>
    /// The copy of a shift closing: by its block identifier, else the last one up to DatumPo.
    /// </summary>
    public class TaxisKopiaZmenovejUzavierkyParams : IRestApiParams
    {
        public string UniqueBlockIdentifier { get; set; }

        public DateTime DatumPo { get; set; }

        public bool RekapitulaciaND { get; set; }

        public TlacVystup TlacVystup { get; set; }

        [JsonProperty("printer")]
        public string Printer { get; set; }

        public string GetRestAction()
        {
            return "KopiaZmenovejUzavierky";
        }

        public Type GetResponseType()
        {
            return typeof(TaxisZmenovaUzavierkaStatus);
        }
    }
}
