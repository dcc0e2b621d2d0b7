/*
 * Print-copy reply that wraps a PrireTiaPrintResult and exposes its HTML alongside the TaxisStatus
 * values.
 */
using System;
using PrireTia;

namespace PrireTiaAPI
{
    public class PrireTiaAPIKopiaStatus : TaxisStatus
    {
        private PrireTiaPrintResult _status;
        private String _status_htmlCopy = String.Empty;

        /// <summary>
        /// The status argument must not be null, because its members are read without a check. OK
        /// is derived only from ErrorCode being 0.
        /// </summary>
        internal PrireTiaAPIKopiaStatus(PrireTiaPrintResult status) 
        {
            _status = status;
            this.OK = status.ErrorCode == 0;
            this.ErrorCode = status.ErrorCode;
            this.Message = status.Message;
        }

        public PrireTiaAPIKopiaStatus() { }

        public String HTML
        {
            // With a wrapped result, the getter returns that result's HTML and the setter's value
            // is never read. The stored copy, empty by default, is used only by instances made
            // with the public constructor.
            get { return _status != null ? _status.HTML : _status_htmlCopy; }
            set { _status_htmlCopy = value; }
        }


    }
}
