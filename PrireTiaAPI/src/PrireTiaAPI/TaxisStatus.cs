using System;
using PrireTia;
using Newtonsoft.Json;

namespace PrireTiaAPI
{
    /// <summary>
    /// Chybové hlásenia a indikácie sú vystupom z tejto metódy
    /// </summary>
    public class TaxisStatus
    {
        private Boolean _OK;
        private String _Message;
        private Int32 _ErrorCode = 0;
        private Int32 _WarningCode;

        /// <summary>
        /// Zostrojuje a vynuluje polozky
        /// </summary>
        public TaxisStatus()
        {
            // A new status starts as successful with an empty message, so AddWarning can append
            // without a leading newline.
            this.OK = true;
            this.Message = string.Empty;
            this.ErrorCode = 0;
        }

        internal TaxisStatus(TaxisStatus status)
        {
            // Copy constructor that copies only OK, Message and ErrorCode, not WarningCode. A null
            // source gives a failed status with code 9998.
            if (status != null)
            {
                this.OK = status.OK;
                this.Message = status.Message;
                this.ErrorCode = status.ErrorCode;
            }
            else
            {
                this.Message = DefsAPI.SETTUP_NULL;
                this.OK = false;
                this.ErrorCode = 9998;
            }
        }

        /// <summary>
        /// ex must not be null. The driver's own exception keeps its error code; any other
        /// exception maps to -1.
        /// </summary>
        internal TaxisStatus(Exception ex)
        {
            this.OK = false;
            this.Message = ex.Message;

            PrireTia.PrireTiaException tex = ex as PrireTia.PrireTiaException;
            if (tex != null)
            {
                this.ErrorCode = tex.ErrorCode;
            }
            else
            {
                this.ErrorCode = -1;
            }
        }

        /// <summary>
        ///  Operacia bol uspesna 
        /// </summary>
        public Boolean OK
        {
            get { return _OK; }
            set { _OK = value; }
        }

        /// <summary>
        /// Ak je nastavena na false , prislusny text k chybe , resp napadu v Message
        /// </summary>
        public String Message
        {
            get { return _Message; }
            set { _Message = value; }
        }

        /// <summary>
        /// Je ak NOK true, konkretny kod chyby, ak je warning , tak je konkretny kod -1
        /// </summary>
        public Int32 ErrorCode
        {
            get { return _ErrorCode; }
            set { _ErrorCode = value; }
        }
        /// <summary>
        /// Nositel informacie o zastanutostvi CHDU
        /// </summary>
        public Int32 WarningCode
        {
            get { return _WarningCode; }
            set { _WarningCode = value; }
        }

        /// <summary>
        /// Pridaj informaciu o stave CHDU - hodnota chyby 
        /// </summary>
        /// <param name="code"></param>
        /// <param name="message"></param>
        public void AddWarning(int code, String message)
        {
            // Warnings are bit flags and are OR-ed together, so adding the same code twice leaves
            // the value unchanged. For example, adding 1 and then 4 gives 5.
            this.WarningCode |= code;
            // Messages pile up one per line, and duplicates are not filtered.
            if (string.IsNullOrEmpty(this.Message))
            {
                this.Message = message;
            }
            else
            {
                this.Message = this.Message + Environment.NewLine + message;
            }
        }
    }
}
