using PrireTia.WebClient;

namespace PrireTia
{
    /// <summary>The library's version, as its stamps record it.</summary>
    public static class VersionProvider
    {
        public static string GetVersion()
        {
            return MessageConstants.PPEKK_VERSION;
        }
    }
}
