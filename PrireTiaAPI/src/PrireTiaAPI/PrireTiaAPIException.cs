/*
 * Exception that adds a numeric error code to the message. Constructors without a code use 5000,
 * and InitAPI in PrireTiaAPICore throws it with 5005 when no password is configured.
 */
using System;

namespace PrireTiaAPI
{
    public class PrireTiaAPIException : Exception
    {
        private Int32 _errorCode;

        public PrireTiaAPIException(String message) : base(message) 
        {
            SetErrorCode(5000);
        }
        public PrireTiaAPIException(String message, Exception innerException) : base(message, innerException) 
        {
            SetErrorCode(5000);
        }
        public PrireTiaAPIException(Int32 errorCode, String message, Exception innerException) : base(message, innerException) 
        {
            SetErrorCode(errorCode);
        }
        public PrireTiaAPIException(Int32 errorCode, String message) : base(message)
        {
            SetErrorCode(errorCode);
        }

        /// <summary>
        /// Read-only from outside: the code can only be set through a constructor.
        /// </summary>
        public Int32 ErrorCode
        {
            get
            {
                return _errorCode;
            }
        }

        private void SetErrorCode(Int32 errorCode)
        {
            _errorCode = errorCode;
        }
    }
}
