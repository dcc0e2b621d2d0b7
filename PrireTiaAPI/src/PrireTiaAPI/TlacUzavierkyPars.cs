namespace PrireTiaAPI
{
    using System;
    using Newtonsoft.Json;

    /// <summary>
    /// Printing of a daily closing: the last one, or the one of a day.
    /// </summary>
    public class TlacUzavierkyPars : IRestApiParams
    {
        public bool VytlacPoslednu { get; set; }

        public DateTime Datum { get; set; }

        public TlacVystup TlacVystup { get; set; }

        [JsonProperty("printer")]
        public string Printer { get; set; }

        public string GetRestAction()
        {
            return "VytlacDennuUzavierku";
        }

        public Type GetResponseType()
        {
            return typeof(TlacUzavierkyStatus);
        }
    }
}
