namespace PrireTiaAPI
{
    using Newtonsoft.Json;

    /// <summary>
    /// Printing of the documents not yet sent: the printer they go to.
    /// </summary>
    public class TlacNeodoslaneSpravyPars
    {
        [JsonProperty("printer")]
        public string Printer { get; set; }
    }
}
