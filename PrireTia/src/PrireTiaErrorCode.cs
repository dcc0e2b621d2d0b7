/*
 * Declares receipt sending error codes, numbered 3000 to 3002, in the shared PrireTiaErrorCode
 * class.
 */
using System.Security.Cryptography.X509Certificates;

namespace PrireTia
{
    public static partial class PrireTiaErrorCode
    {
        public enum SendReceipt
        {
            IssueDateMismatch = 3000,
            UndefinedException = 3001,
            ExternalNumberIsTooLong = 3002
        }
    }


}
