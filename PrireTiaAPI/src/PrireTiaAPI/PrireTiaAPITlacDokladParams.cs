namespace PrireTiaAPI
{
    using Newtonsoft.Json;
    using PrireTia;

    /// <summary>
    /// A document printed by a template: its values (Doklad) and the template's id.
    /// </summary>
    public class PrireTiaAPITlacDokladParams
    {
        public PrireTiaAPITlacDokladParams()
        {
            this.Doklad = new PrintParams();
        }

        public PrintParams Doklad { get; set; }

        public string SablonaId { get; set; }

        public bool OtvorZasuvku { get; set; }

        [JsonProperty("printer")]
        public string Printer { get; set; }

        public TlacVystup TlacVystup { get; set; }
    }
}
