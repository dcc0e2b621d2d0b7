/*
 * Defines the settings the engine is initialised with and the request and result types its public
 * calls use. Most results derive from PrireTiaResult, which carries an OK flag, an error code and
 * a message. SetError fills these from a caught exception, and the init result can also collect
 * warnings. The send request and send result are separate classes. The send result reports its own
 * error and warning fields, where an ErrorCode of 0 means no error.
 */
using System;
using PrireTia.CHDU;

namespace PrireTia
{
    /// <summary>What the engine is initialised with.</summary>
    public class Settings
    {
        public string ApiKey { get; set; }
        public string DKP { get; set; }
        public string KeyStorePassword { get; set; }
        public string PrintTemplatesPath { get; set; }
        /// <summary>
        /// Register and SendForgottenMessage pass this timeout to the web client for each message.
        /// It is not read from the unsent request.
        /// </summary>
        public int FsServiceTimeout { get; set; }
        public bool IsSetupMode { get; set; }
        public ChduDriverSettings ChduSettings { get; set; }
        /// <summary>
        /// CheckLicense calls this with SettingParamNames.LicenseKey and a filled
        /// LicenseKeySettings, and reads the result as a string. If the delegate is null or returns
        /// anything other than a non-empty string, no key is written.
        /// </summary>
        public GetParamValueHandler GetParamValue { get; set; }
        /// <summary>
        /// Output calls this before any byte reaches the printer. If the handler sets IsReady to
        /// false, Output throws NoPrinterReady with the handler's message.
        /// </summary>
        public CheckPrinterStatusEventHandler CheckPrinterStatus { get; set; }
    }

    /// <summary>What the licence key is asked for with (Settings.GetParamValue, SettingParamNames.LicenseKey).</summary>
    public class LicenseKeySettings
    {
        public string RegisterKey { get; set; }
        public string ChduId { get; set; }
        public string Dic { get; set; }
        public string Dkp { get; set; }
    }

    public static class PrireTiaWarningCode
    {
        public const int CasovaOdchylkaSystemu = 5001;
        public const int RupWarningWrongCHDUVersionWarning = 5002;
        public const int TaidAuCheckError = 5003;
    }

    /// <summary>The outcome of a call: OK, or an error code and its message.</summary>
    public class PrireTiaResult
    {
        public bool OK { get; set; }
        public int ErrorCode { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// An exception that is not a PrireTiaException loses its own code and is reported as
        /// Init.CriticalError. Only its message is kept.
        /// </summary>
        internal void SetError(Exception e)
        {
            OK = false;
            ErrorCode = e is PrireTiaException ? ((PrireTiaException)e).ErrorCode : (int)PrireTiaErrorCode.Init.CriticalError;
            Message = e.Message;
        }
    }

    public class PrireTiaInitResult : PrireTiaResult
    {
        public int WarningCode { get; set; }

        /// <summary>
        /// Only the last warning code is kept. Messages pile up line by line: "A" and then "B" give
        /// "A" + NewLine + "B". Because Message is shared with errors, a warning added after
        /// SetError is appended to the error text.
        /// </summary>
        public void AddWarning(int code, string message)
        {
            WarningCode = code;
            Message = string.IsNullOrEmpty(Message) ? message : Message + Environment.NewLine + message;
        }
    }

    public class PrireTiaOpenCashDrawerResult : PrireTiaResult
    {
    }

    public class PrireTiaPrintResult : PrireTiaResult
    {
        /// <summary>
        /// Copy fills this whenever the copy renders, whichever print option is chosen.
        /// </summary>
        public string HTML { get; set; }
    }

    public class PrireTiaStatusResult : PrireTiaResult
    {
        public int WarningCode { get; set; }
        public bool IsConnectedChdu { get; set; }
        public bool IsLockedChdu { get; set; }
        public string ChduPortName { get; set; }
        public string ChduId { get; set; }
        public string ChduExtSN { get; set; }
        public string ChduVersion { get; set; }
        public long ChduBlocks { get; set; }
        public string RegisterKey { get; set; }
        public string DIC { get; set; }
        public string DKP { get; set; }
        public bool ExistsAU { get; set; }
        public bool ExistsIU { get; set; }
        public bool ExistsTaxisMessage { get; set; }
        public bool WriteAU { get; set; }
        public bool WriteIU { get; set; }
        public bool WriteSU { get; set; }
        /// <summary>
        /// This holds DateTime.MinValue when there is no authentication data or the session's
        /// password does not open the key store.
        /// </summary>
        public DateTime ExpirationDate { get; set; }
        public DateTime LastReceiptDate { get; set; }
    }

    /// <summary>A document to register: its XML (DataMessage) and where it is printed.</summary>
    public class PrireTiaSendRequest
    {
        /// <summary>
        /// Send parses this text with the DataMessage constructor after the licence check. A parse
        /// failure comes back as a failed send result.
        /// </summary>
        public string DataXml { get; set; }
        public PrireTiaPrintOptions Print { get; set; }
        /// <summary>
        /// Output opens this path as a file in append mode. A null or empty value means nothing is
        /// printed.
        /// </summary>
        public string Printer { get; set; }
    }

    public class PrireTiaSendUnsentRequest
    {
        public int FsServiceTimeout { get; set; }
        /// <summary>How many documents to send at most (0: all).</summary>
        public int PocetOdosl { get; set; }
    }

    /// <summary>A registered document: its UID (online) or OKP (offline), its block and its print.</summary>
    public class PrireTiaSendResult
    {
        /// <summary>
        /// A network error is reported here as 0, because the document is then stored offline.
        /// Other server errors keep their code.
        /// </summary>
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public int WarningCode { get; set; }
        public string WarningMessage { get; set; }
        /// <summary>
        /// This is null or empty when the server gave no UID. In that case the document is kept
        /// offline and is identified by its OKP.
        /// </summary>
        public string ReceiptId { get; set; }
        public string ReceiptNumber { get; set; }
        public string OKP { get; set; }
        public string QRCode { get; set; }
        public string HTML { get; set; }
        public long BlockId { get; set; }
        public string UniqueBlockIdentifier { get; set; }
        /// <summary>
        /// This is the number of offline documents not yet registered, counted again by scanning
        /// the CHDU after each write.
        /// </summary>
        public int OfflineCount { get; set; }
        public decimal Vydavok { get; set; }
    }

    public class PrireTiaSvcException : Exception
    {
        public PrireTiaSvcException(string message) : base(message)
        {
        }
    }
}
