/*
 * Two-string request body: IdentityNumber is serialized as iu and pass under its own name. Neither
 * setter validates, and both values start null.
 */
namespace PrireTiaAPI
{
    using Newtonsoft.Json;

    public class NahrajIuParams
    {
        private string identityNumber;
        private string password;

        [JsonProperty("iu")]
        public string IdentityNumber
        {
            get
            {
                return this.identityNumber;
            }
            set
            {
                this.identityNumber = value;
            }
        }

        public string pass
        {
            get
            {
                return this.password;
            }
            set
            {
                this.password = value;
            }
        }
    }
}
