/*
 * An exception that carries a numeric error code beside its message, and optionally the exception
 * that caused it, so callers can branch on the code.
 */
using System;

namespace PrireTia
{
    /// <summary>An error of the library with its code (PrireTiaErrorCode).</summary>
    public class PrireTiaException : Exception
    {
        public PrireTiaException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public PrireTiaException(int errorCode, string message, Exception innerException) : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }
}
