/*
 * Carries a web client error code as an int and, optionally, the content involved, beside the
 * message and inner exception.
 */
using System;

namespace PrireTia.WebClient

{
    public class PrireTiaWebClientException : Exception
    {
        string _Content;
        int _ErrorType;

        public PrireTiaWebClientException(PrireTiaErrorCode.WebClient errorType, string message, Exception innerException) :
            base(message, innerException)
        {
            // The enum is stored as its number, so ErrorType can be copied straight into response
            // error fields.
            ErrorType = (int) errorType;
        }

        public PrireTiaWebClientException(PrireTiaErrorCode.WebClient errorType, string message, Exception innerException,string content) :
            base(message, innerException)
        {
            ErrorType = (int) errorType;
            // The three-argument constructor leaves Content null.
            Content = content;
        }

        public string Content
        {
            get
            {
                return this._Content;
            }
            set
            {
                this._Content = value;
            }
        }

        public int ErrorType
        {
            get
            {
                return this._ErrorType;
            }
            set
            {
                this._ErrorType = value;
            }
        }
    }
}
