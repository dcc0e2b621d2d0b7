namespace PrireTiaAPI
{
    using System;
    using Newtonsoft.Json;

    /// <summary>
    /// The preliminary closing of today, and where it is printed.
    /// </summary>
    public class PredbeznaUzavierkaPars : IRestApiParams
    {
        public TlacVystup TlacVystup { get; set; }

        [JsonProperty("printer")]
        public string Printer { get; set; }

        public string GetRestAction()
        {
            return "PredbeznaUzavierka";
        }

        public Type GetResponseType()
        {
            return typeof(PredbeznaUzavierkaStatus);
        }
    }
}
