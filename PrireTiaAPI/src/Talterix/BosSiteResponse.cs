namespace Talterix
{
    /// <summary>
    /// Trieda pre vyhodnotenie kodu z web connectora.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class BosSiteResponse
    {
        /// <summary>
        /// BOSER odpoved na POST
        /// \ingroup nactechdo
        /// </summary>
        protected Talterix.BosConnector.BosSetDataResponse bosResponse;


        /// <summary>
        /// The wrapped response is used as given; a null response makes Message and StateCode
        /// throw.
        /// </summary>
        public BosSiteResponse(Talterix.BosConnector.BosSetDataResponse response)
        {
            bosResponse = response;
        }


        /// <summary>
        /// Vrati text spravy z odpovede web connectora.
        /// \ingroup nactechdo
        /// </summary>
        public string Message
        {
            get { return this.bosResponse.Message; }
        }


        /// <summary>
        /// Vrati stavovy kod z odpovede web connectora.
        /// \ingroup nactechdo
        /// </summary>
        public int StateCode
        {
            // Zero means success; other values follow the codes set by the connector.
            get { return this.bosResponse.StateCode; }
        }
    }
}
