/*
 * Send reply that wraps a PrireTiaSendResult and exposes its HTML, QR code, OKP, receipt
 * identifiers and Vydavok. It maps the wrapped result's codes and messages onto TaxisStatus, and
 * it treats a missing result as a timeout. Instances made without a wrapped result keep their own
 * settable values instead.
 */
using System;
using System.Threading;
using PrireTia;

namespace PrireTiaAPI
{
    public class PrireTiaAPISendStatus : TaxisStatus
    {
        /// <summary>
        /// The wrapped library result; when it is set, every result getter reads from it and the
        /// local values below are ignored.
        /// </summary>
        private PrireTiaSendResult _status;
        /// <summary>
        /// Local values default to empty strings, so an instance without a wrapped result returns
        /// "" instead of null. UserMessage has no default and stays null.
        /// </summary>
        private String _HTML = String.Empty;
        private String _QRCode = String.Empty;
        private String _okp = String.Empty;
        private String _receiptId = String.Empty;
        private String _receiptNumber = String.Empty;
        private String _UniqueBlockIdentifier  = String.Empty;
        private Decimal _vydavok;

        private String _userMessage;


        public PrireTiaAPISendStatus()
        {
            
        }

        internal PrireTiaAPISendStatus(TaxisStatus status)
            : base(status)
        {

        }

        internal PrireTiaAPISendStatus(Exception e) : base(e)
        {}

        /// <summary>
        /// A null result is treated as a timeout: ErrorCode 9999, message "Timeout" and OK false,
        /// and the getters fall back to the local empty values.
        /// </summary>
        internal PrireTiaAPISendStatus(PrireTiaSendResult status)
        {
            if (status != null)
            {
                _status = status;
                this.WarningCode = status.WarningCode;
                this.ErrorCode = status.ErrorCode;
                // The error message wins when it is non-empty; otherwise the warning message is
                // used, even if it is null too.
                if (!String.IsNullOrEmpty(status.ErrorMessage))
                {
                    this.Message = status.ErrorMessage;
                }
                else
                {
                    this.Message = status.WarningMessage;
                }
                // OK depends only on whether an OKP came back, not on ErrorCode: a result with an
                // OKP and a non-zero error code still counts as OK.
                this.OK = !String.IsNullOrEmpty(status.OKP) ? true : false;
            }else
            {
                this.Message = "Timeout";
                this.OK = false;
                this.ErrorCode = 9999;
            }
        }

        /// <summary>
        /// Setters always store locally, but the stored value is returned only while no result is
        /// wrapped. Setting HTML on a wrapped instance therefore has no visible effect, and the
        /// other result properties behave the same way.
        /// </summary>
        public String HTML
        {
            get { return _status != null ? _status.HTML : _HTML; }
            set { _HTML = value; }
        }

        public String QRCode
        {
            get { return _status != null ? _status.QRCode : _QRCode; }
            set { _QRCode = value; }
        }

        public String OKP
        {
            get { return _status != null ? _status.OKP : _okp; }
            set { _okp = value; }
        }

        public String ReceiptId
        {
            get { return _status != null ? _status.ReceiptId : _receiptId; }
            set { _receiptId = value; }
        }

        public String ReceiptNumber
        {
            get { return _status != null ? _status.ReceiptNumber : _receiptNumber; }
            set { _receiptNumber = value; }
        }

        public String UniqueBlockIdentifier
        {
            get { return _status != null ? _status.UniqueBlockIdentifier : _UniqueBlockIdentifier; }
            set { _UniqueBlockIdentifier = value; }

        }

        /// <summary>
        /// Vydavok follows the same rule and is 0 for an unwrapped instance until it is set.
        /// </summary>
        public Decimal Vydavok
        {
            get
            {
                return _status != null ? _status.Vydavok : _vydavok;
            }
            set
            {
                _vydavok = value;
            }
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
