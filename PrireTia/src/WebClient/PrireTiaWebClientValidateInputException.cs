/*
 * Reports invalid input as InputValidationError, with no inner exception.
 */
namespace PrireTia.WebClient

{
    public class PrireTiaWebClientValidateInputException : PrireTiaWebClientException
    {
        public PrireTiaWebClientValidateInputException(string message) : base(PrireTiaErrorCode.WebClient.InputValidationError, message, null)
        {
        }
    }
}
