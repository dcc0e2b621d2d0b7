/*
 * Declares web client error codes from 1000; SendSoap reports HTTP 400 as FSReturnedError and
 * server or connection failures as NetworkError.
 */
namespace PrireTia
{
    public static partial class PrireTiaErrorCode
    {
        public enum WebClient
        {
            None = 0,
            InputParseError = 1000,
            InputValidationError = 1001,
            NetworkError = 1002,
            OutputParseError = 1003,
            OtherBySendingSoap = 1004,
            Other = 1005,
            FSReturnedError = 1006,
            OutputValidationError = 1007,
            FSReturnedUnspecifyError = 1008
        }
    }
}
