namespace PrireTiaAPI
{
    /// <summary>
    /// The portal's answer to a licence query: its state and the licence key it grants.
    /// </summary>
    public class PrireTiaLicencia : Talterix.BosSiteResponse
    {
        internal PrireTiaLicencia(Talterix.BosConnector.BosSetDataResponse response) : base(response)
        {
        }

        public string LicenciaId
        {
            get { return bosResponse.GetValue("licenciaId"); }
        }
    }
}
