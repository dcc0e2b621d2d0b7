namespace PrireTiaAPI
{
    using System;
    using Newtonsoft.Json;
    using PrireTia;

    /// <summary>
    /// A text to print: plain (Text, its control characters replaced on request), or by a
    /// template (SablonaId) filled with PrintParams.
    /// </summary>
    public class PrireTiaAPITlacTextParams : IRestApiParams
    {
        public string Text { get; set; }

        public bool NahraditRiadiaceZnaky { get; set; }

        public bool OtvorZasuvku { get; set; }

        [JsonProperty("printer")]
        public string Printer { get; set; }

        public string SablonaId { get; set; }

        public PrintParams PrintParams { get; set; }

        public TlacVystup TlacVystup { get; set; }

        /// <summary>
        /// The template's text for the engine: the print parameters with the template id among
        /// them, under the same key as a document printed by its template.
        /// </summary>
        public string BuildText()
        {
            PrintParams values = this.PrintParams ?? new PrintParams();
            values.AddPrintParam(StringResources.GetString(797363876), this.SablonaId);
            return values.AsString();
        }

        /// <summary>
        /// The text to print: the template's text when a template is named, else Text with each
        /// %name% of the print parameters replaced by its value.
        /// </summary>
        public string Parse()
        {
            if (!string.IsNullOrEmpty(this.SablonaId))
            {
                return this.BuildText();
            }
            string text = this.Text ?? string.Empty;
            if (this.PrintParams != null)
            {
                foreach (var pair in this.PrintParams)
                {
                    text = text.Replace("%" + pair.Key + "%", pair.Value);
                }
            }
            return text;
        }

        public string GetRestAction()
        {
            return "TlacTextu";
        }

        public Type GetResponseType()
        {
            return typeof(bool);
        }
    }
}
