/*
 * Plain request body of three strings, with no checks and no defaults, so unset values are null.
 * Under Newtonsoft.Json, AuthorityCode is written as au, while pass and passOld keep their
 * lower-case property names.
 */
namespace PrireTiaAPI
{
    using Newtonsoft.Json;

    public class NahrajAuParams
    {
        private string authorityCode;
        private string password;
        private string passwordOld;

        [JsonProperty("au")]
        public string AuthorityCode
        {
            get
            {
                return this.authorityCode;
            }
            set
            {
                this.authorityCode = value;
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

        public string passOld
        {
            get
            {
                return this.passwordOld;
            }
            set
            {
                this.passwordOld = value;
            }
        }
    }
}
