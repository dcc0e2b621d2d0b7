/*
 * Initialisation result returned by PrireTiaAPICore. It is built from an exception, from another
 * TaxisStatus, or from the library's PrireTiaInitResult.
 */
using System;

using PrireTia;

namespace PrireTiaAPI
{
    public class PrireTiaAPIInitResult : TaxisStatus
    {
        private String _userMessage;

        public PrireTiaAPIInitResult() { }

        internal PrireTiaAPIInitResult(Exception e):base(e){}
        internal PrireTiaAPIInitResult(TaxisStatus status) : base(status) { }

        /// <summary>
        /// Copies the error code, warning code, message and OK flag. No constructor sets
        /// UserMessage, so it stays null until assigned.
        /// </summary>
        internal PrireTiaAPIInitResult(PrireTia.PrireTiaInitResult initRes) 
        {
            this.ErrorCode = initRes.ErrorCode;
            this.WarningCode = initRes.WarningCode;
            this.Message = initRes.Message;
            this.OK = initRes.OK;
        }

        public String UserMessage
        {
            get
            {
                return _userMessage;
            }

            set
            {
                _userMessage = value;
            }
        }
    }
}
