namespace PrireTia.WebClient
{
    /// <summary>A picture for the printer (the identity data's logo).</summary>
    public class PrireTiaPicture
    {
    }
}
