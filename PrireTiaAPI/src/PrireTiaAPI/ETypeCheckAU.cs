namespace PrireTiaAPI
{
    /// <summary>When Init asks the portal for newer authentication data: always, or when the current ones expire within 30 days.</summary>
    public enum ETypeCheckAU
    {
        Expirating,
        Always
    }

    /// <summary>The credentials a REST call sends: the DKP and password.</summary>
    public enum EAuthorizationType
    {
        DKP
    }
}
