/*
 * Declares setting parameter names and initialization error codes, numbered 100 to 104 with 999
 * for a critical error.
 */
namespace PrireTia
{
    public enum SettingParamNames
    {
        LicenseKey = 0
    }

    public static partial class PrireTiaErrorCode
    {
        public enum Init
        {
            NotInitialized = 100,
            DicMismatch = 101,
            DkpMismatch = 102,
            CertExpired = 103,
            MissingOrInvalidAPIKey = 104,
            CriticalError = 999
        }




    }
}
