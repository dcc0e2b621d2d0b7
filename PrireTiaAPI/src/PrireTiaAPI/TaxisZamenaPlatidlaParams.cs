namespace PrireTiaAPI
{
    using System;
    using Newtonsoft.Json;

    /// <summary>
    /// A payment replacement: an amount taken from one payment type and put into another, and
    /// why.
    /// </summary>
    public class TaxisZamenaPlatidlaParams : IRestApiParams
    {
        public TypPlatidla ZobratZ { get; set; }

        public TypPlatidla VlozitDo { get; set; }

        public decimal Hodnota { get; set; }

        public string Dovod { get; set; }

        public TlacVystup TlacVystup { get; set; }

        [JsonProperty("printer")]
        public string Printer { get; set; }

        public string GetRestAction()
        {
            return "ZamenaPlatidla";
        }

        public Type GetResponseType()
        {
            return typeof(TaxisZamenaPlatidlaStatus);
        }
    }
}
