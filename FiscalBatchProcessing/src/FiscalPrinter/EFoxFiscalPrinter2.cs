/*
 * Wraps one printer connection around the native EFoxComm.dll library. The library's entry points
 * are declared as P/Invoke imports. Most device work goes through SendAndReadResponse, which sends
 * a command name with tab-separated parameters and hands back the tab-separated reply text.
 * OpenFromConfig and Open first run ParseSettings over configuration lines and connect by LAN,
 * RS232 or USB, keeping the returned handle. They then read the printer state, reset any open
 * document and cache values such as payment names, VAT labels, header lines and footer lines in
 * fields that the properties and report builders read later. Because every later call reuses that
 * handle, an open method must succeed before receipts, reports or journal exports are sent, and
 * Close disconnects and zeroes it. Readers take a fixed field from the split reply, and the text
 * builders pad each row to 42 characters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace FiscalPrinter
{
	/// <summary>
	/// Adapter over EFoxComm.dll for one printer connection per instance. Methods return CE_OK (0)
	/// on success; any other int is a library or device code that ReadErrorText can describe. Most
	/// state is filled by OpenFromConfig or Open and read back through the properties.
	/// </summary>
	internal class EFoxFiscalPrinter2 : FiscalDeviceAdapter.IFiscalDevice
	{
		/// <summary>
		/// Result codes of the wrapper methods. CE_OK (0) is success. CE_NOT_OK (-1) comes from
		/// local checks and failed parsing, for example in GetProgress, RetrieveRecBoundary and the
		/// property readers. CE_OSTATNA (-2) comes from AdjustTotal, from unknown RunSpecialFeature
		/// values and from the exception handlers in PrintCopy and RunSpecialFeature. Any other
		/// value is passed through unchanged from the library or the device.
		/// </summary>
		private const int CE_OK = 0;
		private const int CE_NOT_OK = -1;
		private const int CE_OSTATNA = -2;
		/// <summary>
		/// ReceiptLimit exposes this 20. MapPaymentType returns it when lookup is on and no loaded
		/// payment name matches. gasPaymentsTexty_10 has 21 slots, so indexes 0 to 20 are valid
		/// there.
		/// </summary>
		private const int MAX_PAYMENT_INDEX = 20;
		/// <summary>
		/// RetrieveJournalContent returns 9004 for a journal type other than JOURNAL_TXT or
		/// JOURNAL_BINARY. 502 is the one error that ReadJournalBackupInfo treats differently: it
		/// leaves the backup flag false.
		/// </summary>
		private const int X24_ERROR_INVALID_PARAMETER = 9004;
		private const int X24_ERROR_CODE_MEDIA_NOT_INSERTED = 502;

		/// <summary>
		/// Printer states as ReadStatus parses them into rnDEVICE_STATUS. OpenFromConfig and Open
		/// accept 1 as ready and reset the printer for 2 to 8, and GetStatusDescription supplies
		/// the text for each state.
		/// </summary>
		private const int PS_READY = 1;
		private const int PS_SALE = 2;
		private const int PS_SALE_PARI_SOLVED = 3;
		private const int PS_SALE_SUBTOTAL = 4;
		private const int PS_NON_FISCAL = 5;
		private const int PS_REPORT = 6;
		private const int UNKNOWN_1 = 7;
		private const int UNKNOWN_2 = 8;

		/// <summary>
		/// Negative codes that GetStatusDescription maps to text in the same switch as the positive
		/// printer states, so they must stay distinct from 1 to 8.
		/// </summary>
		private const int ENUM_PAPER_COVER_IS_OPEN = -1;
		private const int ENUM_OUT_OF_PAPER = -2;
		private const int ENUM_EJ_LOW_MARGIN = -3;
		private const int ENUM_NEED_FISCAL_CLOSURE_DAILY = -4;

		/// <summary>
		/// Journal type codes, sent as the first parameter of getJournalStorageInfo,
		/// getBusinessDayJournalInfo and getJournalLine. RetrieveJournalContent also uses them to
		/// choose the "txt-" or "bin-" file name prefix. The export and clear commands send the
		/// same values as the literal texts "1" and "2".
		/// </summary>
		private const int JOURNAL_TXT = 1;
		private const int JOURNAL_BINARY = 2;

		/// <summary>
		/// Row width for every padded line: header and footer lines, blank separator rows, the
		/// separator line and each row of BuildFinancialSummary are padded or right-aligned to 42
		/// characters.
		/// </summary>
		private const int NUMBER_OF_CHARACTERS_PER_ROW = 42;
		/// <summary>
		/// One below the character code of 'A', so A_ASCII plus a VAT index gives that group's
		/// letter: index 1 gives 'A' and index 7 gives 'G'. VatLetterToIndex maps the other way.
		/// </summary>
		private const int A_ASCII = 64;

		/// <summary>
		/// Logger passed to the constructor. Every log call in this class goes through it, in
		/// either the (source, text) form or the (text, mode, source) form.
		/// </summary>
		private Logger roDialog;
		private bool rbENABLED_to_log;
		private string rsTRACE_LOGDIR;
		private string rsTRACE_LOGFILE;
		private string rsCASH_DESCRIPTION;
		private string rsCARD_DESCRIPTION;
		private bool rbSEND_LOG_BY_EMAIL;
		private string rsSEND_EMAIL_1;
		private string rsSEND_EMAIL_2;
		private bool rbPrintDuplicate;
		/// <summary>
		/// Handle returned by ConnectTCP, ConnectRS232 or ConnectUSB. It is the first argument of
		/// every per-connection native call, including SendCommand. It is 0 until a connect
		/// succeeds and goes back to 0 in Close, so calls made before opening reach the library
		/// with handle 0.
		/// </summary>
		private int rlEFOXHandle_Of_Connection;
		private bool rbCONNECTION_OF_EFOX_OPENED;
		/// <summary>
		/// Returned by DeviceStatusText. Only the constructor assigns it.
		/// </summary>
		private string rsDEVICE_STATUS_TEXT;
		/// <summary>
		/// Connection settings that ParseSettings fills from the CommunicationPort line. The open
		/// methods try LAN first, then RS232, and otherwise USB; the USB path also uses
		/// rnTYPE_RS232_PORT as its port number.
		/// </summary>
		private bool rbTYPE_RS232;
		private int rnTYPE_RS232_PORT;
		private int rnTYPE_RS232_SPEED;
		private bool rbTYPE_LAN;
		private string rsTYPE_LAN_IP;
		private int rnTYPE_LAN_PORT;
		/// <summary>
		/// Filled by LoadRegistrationName from field 0 of getData 31 0, and exposed as
		/// DeviceSerial.
		/// </summary>
		private string gsNameOfRegistration;
		/// <summary>
		/// Filled by LoadLanguage from field 1 of getProperty 8, and exposed as CompanyIdentifier.
		/// </summary>
		private string rsLanguageNumber;
		/// <summary>
		/// Filled by LoadCashierName from field 1 of getProperty 11, and exposed as DeviceCode. It
		/// is separate from rsCashierName, which comes from the configuration lines.
		/// </summary>
		private string rsOsobaNaPokladnici;
		/// <summary>
		/// Last state parsed by ReadStatus. GetStatus returns it without asking the device again.
		/// </summary>
		private int rnDEVICE_STATUS;
		/// <summary>
		/// Set by LoadPaymentLookupSetting from getProperty 35. When true, Payment sends the
		/// payment number instead of its text, MapPaymentType searches the loaded payment names,
		/// and BuildFinancialSummary adds the per-payment totalizers.
		/// </summary>
		private bool rbPayment3WithNegativeValue;
		/// <summary>
		/// Payment type count from field 1 of getProperty 36, rewritten by both
		/// LoadPaymentTypeNames and BuildPaymentTotalizers. LoadPaymentTypeNames writes slots 1 up
		/// to this count of the 21-slot name array, so a count above 20 throws
		/// IndexOutOfRangeException there.
		/// </summary>
		private int rnNUMBER_OF_PAYMENTS;
		/// <summary>
		/// Receipt progress value: 1 after BeginSaleReceipt or BeginReturn, 3 after
		/// BeginSimpleInvoice, and 2 after selling an item of operation type 3. Only Payment reads
		/// it. No method here sets it back to 0, so it keeps its last value from one receipt to the
		/// next.
		/// </summary>
		private int rnReceiptState;
		private string rsCashierName;
		/// <summary>
		/// The constructor sets this to true. It changes only when a PrintFiscalReceipt line
		/// contains exactly "true" or "false".
		/// </summary>
		private bool rbPrintFiscal;
		private bool rbPAYMENT_TOTALIZERS_AVAILABLE;
		/// <summary>
		/// Counters filled by LoadReceiptCounts (getProperty 46 and 47) and LoadSalesCounts
		/// (getProperty 48 and 49). They stay 0 until one of those methods is called.
		/// </summary>
		private int rnSalesReceiptCount;
		private int rnRefundReceiptCount;
		private int rnTotalSalesCount;
		private int rnTotalRefundsCount;
		/// <summary>
		/// Both fields are written by GetDailyBalanceRequired: the flag from getProperty 3 and the
		/// date from getDate 6. The date is DateTime.MinValue when the printer reports "0", and
		/// also before the first call.
		/// </summary>
		private bool rbPrinterRegistrated;
		private DateTime gdtRegistrationDate;
		/// <summary>
		/// Pending daily closure flag. OpenFromConfig clears it and then sets it from the check;
		/// Close refreshes it when its own check succeeds.
		/// </summary>
		private bool rbNEED_FISCAL_CLOSURE;
		/// <summary>
		/// Daily closure count from getData 75 0. OpenFromConfig refuses a negative value, and
		/// BuildFinancialSummary prints it.
		/// </summary>
		private int rnStatusDailyHistoryCount;
		/// <summary>
		/// Counts that LoadReceiptCount, LoadDepositCount, LoadInvoiceCount and LoadWithdrawalCount
		/// fill from getData 46, 41, 50 and 42. Each loader zeroes its field first, so a failed
		/// read leaves 0.
		/// </summary>
		private int rnDoneReceiptsInDay;
		private int rnDepositCount;
		private int rnInvoiceCount;
		private int rnWithdrawalCount;
		/// <summary>
		/// OpenFromConfig fills both fields through the out parameters of ReadLargeBoldFont and
		/// ReadJournalBackupInfo. Failures of those reads do not stop opening.
		/// </summary>
		private bool rbLargeBoldFont;
		private bool rbJournalBackupDone;
		/// <summary>
		/// Output options from the PrintFooter, PrintFooter_NegativeTotal, Print_NC and Print_OC
		/// lines. Each changes only on an exact "true" or "false" value and otherwise keeps its
		/// previous state.
		/// </summary>
		private bool rbPRINT_FOOTER;
		private bool rbPRINT_NEGATIVE_TOTAL;
		private string rsFooterRewritingSymbol;
		private bool rbPRINT_NC;
		private bool rbPRINT_OC;
		private bool rbNASLEDUJUCA_POLOZKA_NA_ucet;
		/// <summary>
		/// Written only through the SeparatorLine setter, so it holds the padded dashed form rather
		/// than the raw text. The one exception is the empty string the constructor assigns
		/// directly.
		/// </summary>
		private string rsSeparatorLine;
		/// <summary>
		/// Second field of getJournalStorageInfo for the text journal, read by OpenFromConfig. It
		/// is -1 when that read failed.
		/// </summary>
		private int rnLinesCount;
		private bool rbPRINT_DELIVERY_NOTE_LABEL;
		/// <summary>
		/// Bitmap numbers from the HeaderBitmap and TrailerBitmap lines. Open sends them as
		/// properties 28 and 29. They are 0 when the line is missing or not numeric.
		/// </summary>
		private int gnHeaderBitmapNumber;
		private int gnTrailerBitmapNumber;

		/// <summary>
		/// Payment names by index. LoadPaymentTypeNames fills slots 1 to rnNUMBER_OF_PAYMENTS from
		/// getData 26 and never fills slot 0. MapPaymentType searches the same range.
		/// </summary>
		private string[] gasPaymentsTexty_10 = new string[21];
		/// <summary>
		/// Filled from NontaxPaymentType lines. ParseSettings skips a value that is already
		/// present, so each text appears once.
		/// </summary>
		private List<string> rasNonTaxPayments = new List<string>();
		/// <summary>
		/// VAT group labels by index. LoadVatRateLabels fills indexes 1 to 7 and leaves slot 0
		/// alone.
		/// </summary>
		private string[] gasDailyHistoryCountForVatType_15 = new string[8];
		/// <summary>
		/// Starts with the FooterTextLine_ values from the configuration. LoadFooterLines clears it
		/// and replaces it with the trailer lines read from the device.
		/// </summary>
		private List<string> rasFooterTextLines = new List<string>();
		private List<string> rasBoundItems = new List<string>();
		/// <summary>
		/// Header lines loaded and centred by LoadHeaderLines. PrintHeaderLines and
		/// BuildFinancialSummary print them.
		/// </summary>
		private List<string> rasHeaderTextLines = new List<string>();

		/// <summary>
		/// Native entry points of EFoxComm.dll. Strings marked LPStr are marshalled as
		/// null-terminated ANSI strings, and each import returns an int result. Per-connection
		/// calls take rlEFOXHandle_Of_Connection as their first argument.
		/// </summary>
		[DllImport("EFoxComm.dll", EntryPoint = "ConnectUSB")]
		private static extern int ConnectUSB(int p0);

		[DllImport("EFoxComm.dll", EntryPoint = "ConnectRS232")]
		private static extern int ConnectRS232(int p0, int p1, byte p2);

		[DllImport("EFoxComm.dll", EntryPoint = "ConnectTCP")]
		private static extern int ConnectTCP([MarshalAs(UnmanagedType.LPStr)] string p0);

		[DllImport("EFoxComm.dll", EntryPoint = "Disconnect")]
		private static extern int Disconnect(int p0);

		[DllImport("EFoxComm.dll", EntryPoint = "GetLastComError")]
		private static extern int GetLastComError(int p0);

		[DllImport("EFoxComm.dll", EntryPoint = "SetConfigValue")]
		private static extern int SetConfigValue(int p0, [MarshalAs(UnmanagedType.LPStr)] string p1, [MarshalAs(UnmanagedType.LPStr)] string p2);

		/// <summary>
		/// GetConfigValue and GetLastCommandResponse write into the StringBuilder, and the buffer
		/// capacity goes as the last argument. The wrappers here allocate 2048 characters and treat
		/// only negative results as errors.
		/// </summary>
		[DllImport("EFoxComm.dll", EntryPoint = "GetConfigValue")]
		private static extern int GetConfigValue(int p0, [MarshalAs(UnmanagedType.LPStr)] string p1, [MarshalAs(UnmanagedType.LPStr)] StringBuilder p2, int p3);

		[DllImport("EFoxComm.dll", EntryPoint = "SendCommand")]
		private static extern int SendCommand(int p0, [MarshalAs(UnmanagedType.LPStr)] string p1, [MarshalAs(UnmanagedType.LPStr)] string p2);

		[DllImport("EFoxComm.dll", EntryPoint = "GetLastCommandResponse")]
		private static extern int GetLastCommandResponse(int p0, [MarshalAs(UnmanagedType.LPStr)] StringBuilder p1, int p2);

		[DllImport("EFoxComm.dll", EntryPoint = "GetLastCommandName")]
		private static extern int GetLastCommandName(int p0, [MarshalAs(UnmanagedType.LPStr)] string p1, int p2);

		[DllImport("EFoxComm.dll", EntryPoint = "GetCommandReqHead")]
		private static extern int GetCommandReqHead([MarshalAs(UnmanagedType.LPStr)] string p0, [MarshalAs(UnmanagedType.LPStr)] string p1, int p2);

		[DllImport("EFoxComm.dll", EntryPoint = "GetCommandRspHead")]
		private static extern int GetCommandRspHead([MarshalAs(UnmanagedType.LPStr)] string p0, [MarshalAs(UnmanagedType.LPStr)] string p1, int p2);

		[DllImport("EFoxComm.dll", EntryPoint = "GetErrorText")]
		private static extern int GetErrorText(int p0, [MarshalAs(UnmanagedType.LPStr)] string p1, int p2);

		[DllImport("EFoxComm.dll", EntryPoint = "GetErrorName")]
		private static extern int GetErrorName(int p0, [MarshalAs(UnmanagedType.LPStr)] string p1, int p2);

		[DllImport("EFoxComm.dll", EntryPoint = "Abort")]
		private static extern int Abort(int p0);

		[DllImport("EFoxComm.dll", EntryPoint = "SendTextLogo")]
		private static extern int SendTextLogo(int p0, int p1, [MarshalAs(UnmanagedType.LPStr)] string p2, [MarshalAs(UnmanagedType.LPStr)] string p3, [MarshalAs(UnmanagedType.LPStr)] string p4, [MarshalAs(UnmanagedType.LPStr)] string p5, [MarshalAs(UnmanagedType.LPStr)] string p6, [MarshalAs(UnmanagedType.LPStr)] string p7, [MarshalAs(UnmanagedType.LPStr)] string p8, [MarshalAs(UnmanagedType.LPStr)] string p9, [MarshalAs(UnmanagedType.LPStr)] string p10);

		[DllImport("EFoxComm.dll", EntryPoint = "SetVatTable")]
		private static extern int SetVatTable(int p0, int p1, int p2, int p3, int p4, int p5, int p6, int p7);

		[DllImport("EFoxComm.dll", EntryPoint = "BeginSaleReceipt")]
		private static extern int BeginSaleReceipt(int p0, [MarshalAs(UnmanagedType.LPStr)] string p1);

		[DllImport("EFoxComm.dll", EntryPoint = "BeginRefundReceipt")]
		private static extern int BeginRefundReceipt(int p0, [MarshalAs(UnmanagedType.LPStr)] string p1);

		[DllImport("EFoxComm.dll", EntryPoint = "BeginCashInReceipt")]
		private static extern int BeginCashInReceipt(int p0, [MarshalAs(UnmanagedType.LPStr)] string p1);

		[DllImport("EFoxComm.dll", EntryPoint = "BeginSimpleInvoice")]
		private static extern int BeginSimpleInvoice(int p0, [MarshalAs(UnmanagedType.LPStr)] string p1);

		/// <summary>
		/// EndFiscalReceipt marshals its flag as a single byte (U1). EndNonFiscal below uses the
		/// four-byte Win32 BOOL, so the two flags have different native sizes.
		/// </summary>
		[DllImport("EFoxComm.dll", EntryPoint = "EndFiscalReceipt")]
		private static extern int EndFiscalReceipt(int p0, [MarshalAs(UnmanagedType.U1)] bool p1);

		[DllImport("EFoxComm.dll", EntryPoint = "SaleItemTxt")]
		private static extern int SaleItemTxt(int p0, int p1, [MarshalAs(UnmanagedType.LPStr)] string p2, [MarshalAs(UnmanagedType.LPStr)] string p3, [MarshalAs(UnmanagedType.LPStr)] string p4, int p5, [MarshalAs(UnmanagedType.LPStr)] string p6, [MarshalAs(UnmanagedType.LPStr)] string p7, [MarshalAs(UnmanagedType.LPStr)] string p8, [MarshalAs(UnmanagedType.LPStr)] string p9);

		[DllImport("EFoxComm.dll", EntryPoint = "SaleItemNum")]
		private static extern int SaleItemNum(int p0, int p1, [MarshalAs(UnmanagedType.LPStr)] string p2, int p3, int p4, int p5, int p6, [MarshalAs(UnmanagedType.LPStr)] string p7, [MarshalAs(UnmanagedType.LPStr)] string p8, [MarshalAs(UnmanagedType.LPStr)] string p9);

		[DllImport("EFoxComm.dll", EntryPoint = "ItemAdjustTxt")]
		private static extern int ItemAdjustTxt(int p0, int p1, [MarshalAs(UnmanagedType.LPStr)] string p2, [MarshalAs(UnmanagedType.LPStr)] string p3, int p4, [MarshalAs(UnmanagedType.LPStr)] string p5, [MarshalAs(UnmanagedType.LPStr)] string p6);

		[DllImport("EFoxComm.dll", EntryPoint = "ItemAdjustNum")]
		private static extern int ItemAdjustNum(int p0, int p1, [MarshalAs(UnmanagedType.LPStr)] string p2, int p3, int p4, [MarshalAs(UnmanagedType.LPStr)] string p5, [MarshalAs(UnmanagedType.LPStr)] string p6);

		[DllImport("EFoxComm.dll", EntryPoint = "PackAdjustTxt")]
		private static extern int PackAdjustTxt(int p0, int p1, [MarshalAs(UnmanagedType.LPStr)] string p2, [MarshalAs(UnmanagedType.LPStr)] string p3, [MarshalAs(UnmanagedType.LPStr)] string p4, [MarshalAs(UnmanagedType.LPStr)] string p5, [MarshalAs(UnmanagedType.LPStr)] string p6, [MarshalAs(UnmanagedType.LPStr)] string p7, [MarshalAs(UnmanagedType.LPStr)] string p8, [MarshalAs(UnmanagedType.LPStr)] string p9, [MarshalAs(UnmanagedType.LPStr)] string p10, [MarshalAs(UnmanagedType.LPStr)] string p11);

		[DllImport("EFoxComm.dll", EntryPoint = "PackAdjustNum")]
		private static extern int PackAdjustNum(int p0, int p1, [MarshalAs(UnmanagedType.LPStr)] string p2, int p3, int p4, int p5, int p6, int p7, int p8, int p9, [MarshalAs(UnmanagedType.LPStr)] string p10, [MarshalAs(UnmanagedType.LPStr)] string p11);

		[DllImport("EFoxComm.dll", EntryPoint = "PrintSubtotalTxt")]
		private static extern int PrintSubtotalTxt(int p0, [MarshalAs(UnmanagedType.LPStr)] string p1, [MarshalAs(UnmanagedType.LPStr)] string p2);

		[DllImport("EFoxComm.dll", EntryPoint = "PrintSubtotalNum")]
		private static extern int PrintSubtotalNum(int p0, int p1, [MarshalAs(UnmanagedType.LPStr)] string p2);

		[DllImport("EFoxComm.dll", EntryPoint = "PaymentTxt")]
		private static extern int PaymentTxt(int p0, [MarshalAs(UnmanagedType.LPStr)] string p1, [MarshalAs(UnmanagedType.LPStr)] string p2, [MarshalAs(UnmanagedType.LPStr)] string p3, [MarshalAs(UnmanagedType.LPStr)] string p4, [MarshalAs(UnmanagedType.LPStr)] string p5);

		[DllImport("EFoxComm.dll", EntryPoint = "PaymentNum")]
		private static extern int PaymentNum(int p0, int p1, int p2, [MarshalAs(UnmanagedType.LPStr)] string p3, [MarshalAs(UnmanagedType.LPStr)] string p4, [MarshalAs(UnmanagedType.LPStr)] string p5);

		[DllImport("EFoxComm.dll", EntryPoint = "PrintRecMessage")]
		private static extern int PrintRecMessage(int p0, int p1, [MarshalAs(UnmanagedType.LPStr)] string p2);

		[DllImport("EFoxComm.dll", EntryPoint = "BeginNonFiscal")]
		private static extern int BeginNonFiscal(int p0);

		[DllImport("EFoxComm.dll", EntryPoint = "EndNonFiscal")]
		private static extern int EndNonFiscal(int p0, [MarshalAs(UnmanagedType.Bool)] bool p1);

		[DllImport("EFoxComm.dll", EntryPoint = "BeginTraining")]
		private static extern int BeginTraining(int p0);

		[DllImport("EFoxComm.dll", EntryPoint = "EndTraining")]
		private static extern int EndTraining(int p0);

		[DllImport("EFoxComm.dll", EntryPoint = "PrintNormal")]
		private static extern int PrintNormal(int p0, [MarshalAs(UnmanagedType.LPStr)] string p1);

		public int ReceiptLimit
		{
			get { return MAX_PAYMENT_INDEX; }
		}

		public bool TraceLoggingEnabled
		{
			get { return rbENABLED_to_log; }
		}

		public string TraceDirectory
		{
			get { return rsTRACE_LOGDIR; }
		}

		public string TraceFileName
		{
			get { return rsTRACE_LOGFILE; }
		}

		public string PaymentCashDescription
		{
			get { return rsCASH_DESCRIPTION; }
		}

		public string PaymentCardDescription
		{
			get { return rsCARD_DESCRIPTION; }
		}

		public bool MailSendingEnabled
		{
			get { return rbSEND_LOG_BY_EMAIL; }
		}

		public string MailFirstRecipient
		{
			get { return rsSEND_EMAIL_1; }
		}

		public string MailSecondRecipient
		{
			get { return rsSEND_EMAIL_2; }
		}

		public bool PrintDuplicateReceipt5
		{
			get { return rbPrintDuplicate; }
		}

		/// <summary>
		/// Zero until OpenFromConfig or Open connects, and zero again after Close.
		/// </summary>
		public int DeviceHandle
		{
			get { return rlEFOXHandle_Of_Connection; }
		}

		/// <summary>
		/// True from a successful connect until Close. It tracks the connection, unlike GetIsOpen,
		/// which reports printer registration.
		/// </summary>
		public bool IsConnected
		{
			get { return rbCONNECTION_OF_EFOX_OPENED; }
		}

		public string DeviceStatusText
		{
			get { return rsDEVICE_STATUS_TEXT; }
		}

		public string DeviceSerial
		{
			get { return gsNameOfRegistration; }
		}

		public string CompanyIdentifier
		{
			get { return rsLanguageNumber; }
		}

		public string DeviceCode
		{
			get { return rsOsobaNaPokladnici; }
		}

		/// <summary>
		/// Returns the value cached by the last ReadStatus call; it does not query the device.
		/// </summary>
		public int GetStatus()
		{
			return rnDEVICE_STATUS;
		}

		public bool PaymentTypeLookupEnabled
		{
			get { return rbPayment3WithNegativeValue; }
		}

		public int PaymentTypeCount
		{
			get { return rnNUMBER_OF_PAYMENTS; }
		}

		/// <summary>
		/// No bounds check: valid indexes are 0 to 20. A slot the loader did not fill returns null.
		/// </summary>
		public string GetPaymentTypeName(int lnIndex)
		{
			return gasPaymentsTexty_10[lnIndex];
		}

		public void SetPaymentTypeName(int lnIndex, string lsValue)
		{
			gasPaymentsTexty_10[lnIndex] = lsValue;
		}

		public int PaymentTypeSlotCount()
		{
			return gasPaymentsTexty_10.Length;
		}

		/// <summary>
		/// The setter replaces the list object, and ParseSettings later appends to whichever list
		/// is current.
		/// </summary>
		public List<string> NontaxPaymentTypes
		{
			get { return rasNonTaxPayments; }
			set { rasNonTaxPayments = value; }
		}

		/// <summary>
		/// Index 0 to 7. Slot 0 holds null, and so does any group whose type LoadVatRateLabels does
		/// not handle. Types 2 to 4 hold an empty string.
		/// </summary>
		public string GetVatRateLabel(int lnIndex)
		{
			return gasDailyHistoryCountForVatType_15[lnIndex];
		}

		public void SetVatRateLabel(int lnIndex, string lsValue)
		{
			gasDailyHistoryCountForVatType_15[lnIndex] = lsValue;
		}

		public int VatRateSlotCount()
		{
			return gasDailyHistoryCountForVatType_15.Length;
		}

		public string CashierName
		{
			get { return rsCashierName; }
			set { rsCashierName = value; }
		}

		public bool PrintFiscalReceipt
		{
			get { return rbPrintFiscal; }
		}

		public bool PrintPaymentsReport
		{
			get { return rbPAYMENT_TOTALIZERS_AVAILABLE; }
		}

		public int SalesReceiptCount
		{
			get { return rnSalesReceiptCount; }
		}

		public int RefundReceiptCount
		{
			get { return rnRefundReceiptCount; }
		}

		public int TotalSalesCount
		{
			get { return rnTotalSalesCount; }
		}

		public int TotalRefundsCount
		{
			get { return rnTotalRefundsCount; }
		}

		/// <summary>
		/// Returns the registration flag that GetDailyBalanceRequired sets when getProperty 3
		/// equals "1". It does not say whether a connection is open.
		/// </summary>
		public bool GetIsOpen()
		{
			return rbPrinterRegistrated;
		}

		/// <summary>
		/// Returns the date read with getDate 6 in GetDailyBalanceRequired, at midnight because
		/// only its date part is parsed. It is DateTime.MinValue when no date was read.
		/// </summary>
		public DateTime GetDeviceTime()
		{
			return gdtRegistrationDate;
		}

		public bool DailyClosureRequired
		{
			get { return rbNEED_FISCAL_CLOSURE; }
		}

		public int GetCountDailyReport()
		{
			return rnStatusDailyHistoryCount;
		}

		/// <summary>
		/// Overwrites the cached daily closure count that BuildFinancialSummary prints. The next
		/// LoadDailyClosureCount replaces it.
		/// </summary>
		public void SetCountDailyReport(int lnValue)
		{
			rnStatusDailyHistoryCount = lnValue;
		}

		public int ReceiptCount
		{
			get { return rnDoneReceiptsInDay; }
			set { rnDoneReceiptsInDay = value; }
		}

		public int DepositCount
		{
			get { return rnDepositCount; }
			set { rnDepositCount = value; }
		}

		public int InvoiceCount
		{
			get { return rnInvoiceCount; }
			set { rnInvoiceCount = value; }
		}

		public int WithdrawalCount
		{
			get { return rnWithdrawalCount; }
			set { rnWithdrawalCount = value; }
		}

		public bool LargeBoldFont
		{
			get { return rbLargeBoldFont; }
		}

		public bool JournalBackupDone
		{
			get { return rbJournalBackupDone; }
		}

		public bool PrintFooter
		{
			get { return rbPRINT_FOOTER; }
		}

		public bool PrintFooterNegativeTotal
		{
			get { return rbPRINT_NEGATIVE_TOTAL; }
		}

		public string FooterRewritingSymbol
		{
			get { return rsFooterRewritingSymbol; }
			set { rsFooterRewritingSymbol = value; }
		}

		public List<string> FooterLines
		{
			get { return rasFooterTextLines; }
			set { rasFooterTextLines = value; }
		}

		public bool PrintNonStandardCopy
		{
			get { return rbPRINT_NC; }
		}

		public bool PrintOriginalCopy
		{
			get { return rbPRINT_OC; }
		}

		public bool CheckBoundItems
		{
			get { return rbNASLEDUJUCA_POLOZKA_NA_ucet; }
			set { rbNASLEDUJUCA_POLOZKA_NA_ucet = value; }
		}

		public List<string> BoundItems
		{
			get { return rasBoundItems; }
			set { rasBoundItems = value; }
		}

		/// <summary>
		/// The setter puts a space before the text and " -" after it, then pads on the left with
		/// dashes to 42 characters. For "ABC" the core is " ABC -", six characters, so 36 dashes
		/// come first. The empty string used by the open methods and Close, or null, gives 39
		/// dashes followed by "  -". Text of 39 characters or more gets no dashes.
		/// </summary>
		public string SeparatorLine
		{
			get { return rsSeparatorLine; }
			set { rsSeparatorLine = (" " + value + " -").PadLeft(NUMBER_OF_CHARACTERS_PER_ROW, '-'); }
		}

		public int ReceiptLineCount
		{
			get { return rnLinesCount; }
		}

		public List<string> HeaderLines
		{
			get { return rasHeaderTextLines; }
			set { rasHeaderTextLines = value; }
		}

		public bool PrintDeliveryNote
		{
			get { return rbPRINT_DELIVERY_NOTE_LABEL; }
			set { rbPRINT_DELIVERY_NOTE_LABEL = value; }
		}

		/// <summary>
		/// C'tor.
		/// </summary>
		public EFoxFiscalPrinter2(Logger laDialog)
		{
			// Only sets fields; nothing reaches the device until OpenFromConfig or Open. Fields
			// not assigned here keep their C# defaults, so strings such as gsNameOfRegistration
			// and rsFooterRewritingSymbol start as null, not empty.
			roDialog = laDialog;

			rbENABLED_to_log = false; // !!
			rsTRACE_LOGDIR = string.Empty;
			rsTRACE_LOGFILE = string.Empty;

			rbSEND_LOG_BY_EMAIL = false; // !!
			rsSEND_EMAIL_1 = string.Empty;
			rsSEND_EMAIL_2 = string.Empty;

			rlEFOXHandle_Of_Connection = 0;
			rbCONNECTION_OF_EFOX_OPENED = false;
			rsDEVICE_STATUS_TEXT = "Stav zariadenia nezistený.";
			rbPrintDuplicate = false;
			rnTYPE_RS232_PORT = 0;
			rsOsobaNaPokladnici = string.Empty;
			rsCashierName = string.Empty;
			rbPrintFiscal = true;
			rbPrinterRegistrated = false;
			rbNEED_FISCAL_CLOSURE = false;
			rbLargeBoldFont = false;
			rbJournalBackupDone = false;
			rsSeparatorLine = string.Empty;
			rbPRINT_DELIVERY_NOTE_LABEL = false;

			rsCASH_DESCRIPTION = string.Empty;
			rsCARD_DESCRIPTION = string.Empty;

			rbPAYMENT_TOTALIZERS_AVAILABLE = false;
		}



		/// <summary>
		/// D'tor.
		/// </summary>
		~EFoxFiscalPrinter2()
		{
		}



		// 	<summary>
		//  vole_CreateConnection !
		// /summary>

		public int OpenFromConfig(List<string> lasWorkVariables)
		{
			// SeparatorLine goes through its setter, so it becomes the dashed line rather than
			// empty. The bool from ParseSettings is ignored. A CommunicationPort value that
			// ParseSettings rejects ends its scan, so later lines are not read. With neither
			// rbTYPE_LAN nor rbTYPE_RS232 set, the USB branch below is taken.
			SeparatorLine = string.Empty;
			ParseSettings(lasWorkVariables);

			int lnRetVal;
			bool lbRetVal;
			int lnJournalBlocks;

			int lnRes;

			// Each connect call returns the new handle, and 0 means it failed. In that case the
			// method returns GetLastComError(0) as its error code and sets neither the handle nor
			// the opened flag.
			if (rbTYPE_LAN)
			{
				// The LAN target is one string, the IP text, a colon and the port number, both as
				// ParseSettings stored them.
				lnRes = ConnectTCP(rsTYPE_LAN_IP + ":" + rnTYPE_LAN_PORT.ToString());
				if (lnRes == CE_OK)
				{
					return GetLastComError(CE_OK);
				}
				rlEFOXHandle_Of_Connection = lnRes; // !!

				roDialog.Log("EFox", "Komunikácia s fiškálom cez LAN otvorená na adrese a porte '" + rsTYPE_LAN_IP + ":" + rnTYPE_LAN_PORT + "'.");
				rbCONNECTION_OF_EFOX_OPENED = true; // !!
			}
			else if (rbTYPE_RS232 == true)
			{
				lnRes = ConnectRS232(rnTYPE_RS232_PORT, rnTYPE_RS232_SPEED, 2);
				if (lnRes == CE_OK)
				{
					return GetLastComError(CE_OK);
				}
				rlEFOXHandle_Of_Connection = lnRes; // !!

				roDialog.Log("EFox", "Komunikácia s fiškálom cez RS232 otvorená na porte 'COM" + rnTYPE_RS232_PORT + ":" + rnTYPE_RS232_SPEED + "'.");
				rbCONNECTION_OF_EFOX_OPENED = true; // !!
			}
			else
			{
				// USB path. It is taken when ParseSettings set neither rbTYPE_LAN nor
				// rbTYPE_RS232, which a single-part value such as "COM3" does. The 3 from such a
				// value is passed to ConnectUSB, and 0 is passed when no port was parsed.
				int lnEFox = ConnectUSB(rnTYPE_RS232_PORT);
				if (lnEFox == CE_OK)
				{
					return GetLastComError(CE_OK);
				}
				rlEFOXHandle_Of_Connection = lnEFox; // !!

				roDialog.Log("EFox", "Komunikácia s fiškálom cez RS232 otvorená na porte 'COM" + rnTYPE_RS232_PORT + ".");
				rbCONNECTION_OF_EFOX_OPENED = true; // !!
			}

			// 1. Nacitame status fiskalu !!
			lnRes = ReadStatus();
			if (lnRes != CE_OK)
				return lnRes;
			//
			int lnStatusOfPrinter = rnDEVICE_STATUS;
			// The status comes from ReadStatus. Every known state other than PS_READY (an open
			// receipt, a non-fiscal document, a report, or states 7 and 8) is cleared with
			// ResetPrinter, and the status is read again. After the reset the new state is only
			// logged, and opening goes on whatever it is. Values outside 1 to 8 are logged and not
			// reset.
			switch(lnStatusOfPrinter)
			{
				case PS_READY:
				{
					break;
				} // endcase !!

				case PS_SALE:
				case PS_SALE_PARI_SOLVED:
				case PS_SALE_SUBTOTAL:
				case PS_NON_FISCAL:
				case PS_REPORT:
				case UNKNOWN_1:
				case UNKNOWN_2:
				{
					roDialog.Log("EFox", "   Reset fiškálnej tlačiarne.");
					lnRes = ResetPrinter(); // Urobime reset zariadenia !
					if (lnRes != CE_OK)
						return lnRes;
				
					lnRes = this.ReadStatus(); // Nacitame status fiskalu
					if (lnRes != CE_OK)
						return lnRes;
					
					if (rnDEVICE_STATUS == PS_READY)
					{
						roDialog.Log("EFox", "Obsluhe bola zobrazená informácia, že fiškálna tlačiareň je po resete v základnom stave.");
					} 
					else
					{
						roDialog.Log("EFox", "Obsluhe bola zobrazená informácia, že fiškálna tlačiareň je po resete v stave : " + rnDEVICE_STATUS + " - " + GetStatusDescription(rnDEVICE_STATUS) + ".");
					}
					break;
				} // endcase !!
			
				default :
				{
					roDialog.Log("EFox", "Fiškálna tlačiareň je v nedefinovanom stave : " + rnDEVICE_STATUS + " - " + GetStatusDescription(rnDEVICE_STATUS) + ".");
					break;
				} // enddefault !!
			} // endswitch !!

			// The count from getData 75 must be zero or more. A negative reading stops opening
			// with CE_NOT_OK before the closure check runs.
			lnRes = LoadDailyClosureCount();
			if (lnRes != CE_OK)
				return lnRes;
			
			if (rnStatusDailyHistoryCount < 0)
			{
				roDialog.Log("EFox", "   Nesprávne vyčítaný počet denných uzávierok z fiškálnej tlačiarne !");
				return CE_NOT_OK;
			}
			roDialog.Log("EFox", "   Počet denných uzávierok vo fiškálnej tlačiarni je : " + rnStatusDailyHistoryCount + ".");

			rbNEED_FISCAL_CLOSURE = false;
			// GetDailyBalanceRequired also sets rbPrinterRegistrated and gdtRegistrationDate, which
			// GetIsOpen, GetDeviceTime and BuildFinancialSummary read. The flag is cleared first,
			// so an unregistered printer never reports a pending closure.
			lnRetVal = this.GetDailyBalanceRequired(out lbRetVal);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			if (lbRetVal)
			{
				rbNEED_FISCAL_CLOSURE = true;
				roDialog.Log("EFox", "Obsluhe bol zobrazený oznam, že je potrebné vykonať dennú fiškálnu uzávierku.");
			} 

			// From here each loader failure ends opening with its code. The connection stays open
			// with its handle set, so the caller must still call Close.
			lnRes = LoadPaymentLookupSetting();
			if (lnRes != CE_OK)
				return lnRes;
			
			lnRes = LoadVatRateLabels();
			if (lnRes != CE_OK)
				return lnRes;

			// The SetDefaultFont result is overwritten at once, so a font failure does not stop
			// opening. ReadLargeBoldFont, ReadJournalBackupInfo and LoadHeaderLines further down
			// are handled the same way.
			lnRes = SetDefaultFont();
			lnRes = LoadCashierName();
			if (lnRes != CE_OK)
				return lnRes;
			
			lnRes = LoadRegistrationName();
			if (lnRes != CE_OK)
				return lnRes;

			lnRes = LoadLanguage();
			if (lnRes != CE_OK)
				return lnRes;

			// The out parameters write rbLargeBoldFont and rbJournalBackupDone directly. Each
			// reader sets its flag to false on entry, so a failed read leaves false, except that
			// ReadJournalBackupInfo sets true for errors other than 502.
			lnRes = this.ReadLargeBoldFont(out rbLargeBoldFont);

			lnRes = this.ReadJournalBackupInfo(out rbJournalBackupDone);

			if (rsCashierName.Length > 0)
			{
				lnRes = SetPosId(rsCashierName);
				if (lnRes != CE_OK)
					return lnRes;
			}
			
			lnRes = LoadHeaderLines();

			// Reads storage information for the text journal; its second field becomes
			// rnLinesCount. A failure is logged with its text, rnLinesCount is set to -1, and
			// opening still returns CE_OK.
			lnRes = GetJournalStorageInfo(JOURNAL_TXT, out lnJournalBlocks, out rnLinesCount);
			if (lnRes != CE_OK)
			{
				string lsText = string.Empty;
				ReadErrorText(lnRes, out lsText);
				roDialog.Log("EFox", "   Pri vyčítaní počtu riadkov, ktoré obsahuje žurnál pred tlačením dokumentu nastala chyba : " + lnRes + " - " + lsText + ".");
				rnLinesCount = -1;
			}
			else
			{
				roDialog.Log("EFox", "   Vyčítanie počtu riadkov, ktoré obsahuje žurnál pred tlačením dokumentu : " + rnLinesCount + ".");
			}

			return CE_OK;
		}



		// 	<summary>
		//  vole_CreateConnectionForCommunication !
		// /summary>

		public int Open(List<string> lasWorkVariables)
		{
			// Parsing, connecting and resetting follow the same steps as OpenFromConfig. After
			// that Open does less: it skips the daily closure count, the registration check, the
			// VAT labels, the cashier, registration and language reads and the journal
			// information. Instead it sends the header and trailer bitmap numbers and reloads the
			// footer lines from the device.
			SeparatorLine = string.Empty;
			ParseSettings(lasWorkVariables);

			int lnRes;

			if (rbTYPE_LAN)
			{
				lnRes = ConnectTCP(rsTYPE_LAN_IP + ":" + rnTYPE_LAN_PORT.ToString());
				if (lnRes == CE_OK)
				{
					return GetLastComError(CE_OK);
				}
				rlEFOXHandle_Of_Connection = lnRes; // !!

				roDialog.Log("EFox", "Komunikácia s fiškálom cez LAN otvorená na adrese a porte '" + rsTYPE_LAN_IP + ":" + rnTYPE_LAN_PORT + "'.");
				rbCONNECTION_OF_EFOX_OPENED = true; // !!
			}
			else if (rbTYPE_RS232 == true)
			{
				lnRes = ConnectRS232(rnTYPE_RS232_PORT, rnTYPE_RS232_SPEED, 2);
				if (lnRes == CE_OK)
				{
					return GetLastComError(CE_OK);
				}
				rlEFOXHandle_Of_Connection = lnRes; // !!

				roDialog.Log("EFox", "Komunikácia s fiškálom cez RS232 otvorená na porte 'COM" + rnTYPE_RS232_PORT + ":" + rnTYPE_RS232_SPEED + "'.");
				rbCONNECTION_OF_EFOX_OPENED = true; // !!
			}
			else
			{
				int lnEFox = ConnectUSB(rnTYPE_RS232_PORT);
				if (lnEFox == CE_OK)
				{
					return GetLastComError(CE_OK);
				}
				rlEFOXHandle_Of_Connection = lnEFox; // !!

				roDialog.Log("EFox", "Komunikácia s fiškálom cez USB otvorená na porte 'COM" + rnTYPE_RS232_PORT + "'.");
				rbCONNECTION_OF_EFOX_OPENED = true; // !!
			}

			// 1. Nacitame status fiskalu !!
			lnRes = ReadStatus();
			if (lnRes != CE_OK)
				return lnRes;
			//
			int lnStatusOfPrinter = rnDEVICE_STATUS;
			switch(lnStatusOfPrinter)
			{
				case PS_READY:
				{
					break;
				} // endcase !!

				case PS_SALE:
				case PS_SALE_PARI_SOLVED:
				case PS_SALE_SUBTOTAL:
				case PS_NON_FISCAL:
				case PS_REPORT:
				case UNKNOWN_1:
				case UNKNOWN_2:
				{
					roDialog.Log("EFox", "   Reset fiškálnej tlačiarne.");
					lnRes = ResetPrinter(); // Urobime reset zariadenia !
					if (lnRes != CE_OK)
						return lnRes;
				
					lnRes = this.ReadStatus(); // Nacitame status fiskalu
					if (lnRes != CE_OK)
						return lnRes;
					
					if (rnDEVICE_STATUS == PS_READY)
					{
						roDialog.Log("EFox", "Obsluhe bola zobrazená informácia, že fiškálna tlačiareň je po resete v základnom stave.");
					} 
					else
					{
						roDialog.Log("EFox", "Obsluhe bola zobrazená informácia, že fiškálna tlačiareň je po resete v stave : " + rnDEVICE_STATUS + " - " + GetStatusDescription(rnDEVICE_STATUS) + ".");
					}
					break;
				} // endcase !!
			
				default :
				{
					roDialog.Log("EFox", "Fiškálna tlačiareň je v nedefinovanom stave : " + rnDEVICE_STATUS + " - " + GetStatusDescription(rnDEVICE_STATUS) + ".");
					break;
				} // enddefault !!
			} // endswitch !!

			// Payment lookup is the only load after the reset whose failure stops Open. The
			// setPOSID call below can also stop it.
			lnRes = LoadPaymentLookupSetting();
			if (lnRes != CE_OK)
				return lnRes;

			if ((rsCashierName.Length > 0))
			{
				lnRes = SetPosId(rsCashierName);
				if (lnRes != CE_OK)
					return lnRes;
			}
			
			// The font and bitmap results are overwritten without being checked. The bitmap
			// numbers are the ones ParseSettings read, 0 when their lines are missing.
			lnRes = SetDefaultFont();
			lnRes = SetHeaderBitmap(gnHeaderBitmapNumber);
			lnRes = SetTrailerBitmap(gnTrailerBitmapNumber);

			// Header and footer failures are only logged, and Open still returns CE_OK. Each
			// loader clears its list first, so a failure part-way leaves only the lines read
			// before it.
			lnRes = LoadHeaderLines();
			if (lnRes != CE_OK)
			{
				string lsText = string.Empty;
				ReadErrorText(lnRes, out lsText);
				roDialog.Log("EFox", "   Pri načítaní hlavičky z fiškálnej tlačiarne nastala chyba : " + lnRes + " - " + lsText + ".");
			}
			
			// LoadFooterLines replaces the footer lines that ParseSettings took from
			// FooterTextLine_ entries.
			lnRes = LoadFooterLines();
			if (lnRes != CE_OK)
			{
				string lsText = string.Empty;
				ReadErrorText(lnRes, out lsText);
				roDialog.Log("EFox", "   Pri načítaní pätičky z fiškálnej tlačiarne nastala chyba : " + lnRes + " - " + lsText + ".");
			}
			
			return CE_OK;
		}



		// 	<summary>
		//  vole_DestroyConnection !
		// /summary>

		public int Close()
		{
			// Refreshes rbNEED_FISCAL_CLOSURE from the device before disconnecting; if that check
			// fails, the previous value stays. The check also resets gdtRegistrationDate to
			// DateTime.MinValue before it reads anything.
			bool lbRetVal;
			int lnRetVal = this.GetDailyBalanceRequired(out lbRetVal);
			if (lnRetVal == CE_OK)
			{
				rbNEED_FISCAL_CLOSURE = lbRetVal;
			}

			SeparatorLine = string.Empty;

			// Disconnect runs only when the flag is set and the handle is non-zero. The flag is
			// cleared before the result is checked, so a failed Disconnect returns its code with
			// the flag false and the handle still set.
			if (rbCONNECTION_OF_EFOX_OPENED == true && rlEFOXHandle_Of_Connection != 0)
			{
				lnRetVal = Disconnect(rlEFOXHandle_Of_Connection);
				rbCONNECTION_OF_EFOX_OPENED = false;
				if (lnRetVal != CE_OK)
					return lnRetVal;
			}
			// Reached when Disconnect succeeds or when there was nothing to disconnect. Both the
			// flag and the handle end up cleared.
			roDialog.Log("EFox", "Komunikácia s fiškálom zatvorená.");
			
			rbCONNECTION_OF_EFOX_OPENED = false;
			rlEFOXHandle_Of_Connection = 0;

			return CE_OK;
		}



		// 	<summary>
		//  vole_WriteSalePayment !
		// /summary>

		public int PrintSaleReceipt(string lsText, decimal lnPaymentValue, string lsCurrencySymbol)
		{
			int lnRetVal;
			string lsData;
			
			// "3" is what the sale path sends to beginFiscalReceipt, and "4" is what the refund
			// path sends. A failure after the receipt has begun returns without endFiscalReceipt,
			// leaving the printer in a receipt state. The next OpenFromConfig or Open resets
			// such a state.
			lnRetVal = this.SendAndReadResponse("beginFiscalReceipt", "3" + "\t" + lsText, out lsData);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			
			// The amount comes from FormatRate as invariant text with four decimals; 12.5m becomes
			// "12.5000". Unlike PrintRecCash, no payment mode field follows it.
			lnRetVal = this.SendAndReadResponse("printRecCash", this.FormatRate(lnPaymentValue), out lsData);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			
			// The currency symbol is printed as a type 2 message between the cash line and the end
			// of the receipt. Its result is not checked.
			if (String.IsNullOrEmpty(lsCurrencySymbol) == false)
			{
				lnRetVal = this.PrintRecMessage(2, lsCurrencySymbol);
			}

			lnRetVal = this.SendAndReadResponse("endFiscalReceipt", "1", out lsData);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			return CE_OK;
		}



		// 	<summary>
		//  vole_TakeOutSalePayment !
		// /summary>

		public int PrintRefundReceipt(string lsText, decimal lnPaymentValue, string lsCurrencySymbol)
		{
			int lnRetVal;
			string lsData;
			
			// Same steps as PrintSaleReceipt; only the first field of beginFiscalReceipt differs,
			// "4" instead of "3".
			lnRetVal = this.SendAndReadResponse("beginFiscalReceipt", "4" + "\t" + lsText, out lsData);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			
			lnRetVal = this.SendAndReadResponse("printRecCash", this.FormatRate(lnPaymentValue), out lsData);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			
			if (String.IsNullOrEmpty(lsCurrencySymbol) == false)
			{
				lnRetVal = this.PrintRecMessage(2, lsCurrencySymbol);
			}

			lnRetVal = this.SendAndReadResponse("endFiscalReceipt", "1", out lsData);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			return CE_OK;
		}



		// 	<summary>
		//  vole_OpenFiscalReceiptSale_feature !
		// /summary>

		public int BeginSaleReceipt(string lsText)
		{
			// The (int, string) arguments select the static native import, not this method.
			// rnReceiptState becomes 1 only when the native call returns CE_OK.
			int lnRetVal = BeginSaleReceipt(rlEFOXHandle_Of_Connection, lsText);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			rnReceiptState = 1;

			return CE_OK;
		}

		public int BeginReturn(string lsText)
		{
			// Delegates to BeginSaleReceipt, so a return opens the same native sale receipt and
			// also sets rnReceiptState to 1.
			return this.BeginSaleReceipt(lsText);
		}



		public int BeginSimpleInvoice(string lsText)
		{
			// Resolves to the native import. rnReceiptState becomes 3 only on success.
			int lnRetVal = BeginSimpleInvoice(rlEFOXHandle_Of_Connection, lsText);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			rnReceiptState = 3;

			return CE_OK;
		}



		public int BeginCashIn(string lsText)
		{
			int lnRetVal;
			string lsData;

			// Goes through the text command interface with the same "3" first field that
			// PrintSaleReceipt uses, not through BeginCashInReceipt, and leaves rnReceiptState
			// unchanged.
			lnRetVal = this.SendAndReadResponse("beginFiscalReceipt", "3" + "\t" + lsText, out lsData);

			if (lnRetVal != CE_OK)
				return lnRetVal;

			return CE_OK;
		}



		public int BeginCashOut(string lsText)
		{
			int lnRetVal;
			string lsData;

			// Same as BeginCashIn but with "4" as the first field.
			lnRetVal = this.SendAndReadResponse("beginFiscalReceipt", "4" + "\t" + lsText, out lsData);

			if (lnRetVal != CE_OK)
				return lnRetVal;

			return CE_OK;
		}



		public int SaleItem(int lnOperationType, string lsText, int lnAdjustmentValue, int lnVatId, int lnDepartment, int lnQuantity, string lsDumpInfo1, string lsDumpInfo2, string lsDumpInfo3, string lsDumpInfo4, string lsDumpInfo5)
		{
			// Texts longer than 80 characters are cut to their first 80. A null text throws
			// NullReferenceException here.
			if (lsText.Length > 80)
				lsText = lsText.Substring(0, 80);

			// Resolves to the native SaleItemNum import. The amount, VAT id, department and
			// quantity are sent as plain integers; ToScaledInt can produce such scaled values from
			// decimals.
			int lnRetVal = SaleItemNum(rlEFOXHandle_Of_Connection, lnOperationType, lsText, lnAdjustmentValue, lnVatId, lnDepartment, lnQuantity, lsDumpInfo1, lsDumpInfo2, lsDumpInfo3);

			if (lnRetVal != CE_OK)
				return lnRetVal;

			// Only operation type 3 moves rnReceiptState to 2, which Payment checks
			// before a payment. rnReceiptState is 1 after BeginSaleReceipt and 3 after
			// BeginSimpleInvoice.
			if (lnOperationType == 3)
			{
			  rnReceiptState = 2;
			}

			return CE_OK;
		}



		public int AdjustItem(int lnOperationType, string lsText, int lnAdjustmentValue, int lnVatId, string lsDumpInfo4, string lsDumpInfo5)
		{
			// Passes straight to ItemAdjustNum. Unlike SaleItem, it neither truncates the text nor
			// changes rnReceiptState.
			int lnRetVal = ItemAdjustNum(rlEFOXHandle_Of_Connection, lnOperationType, lsText, lnAdjustmentValue, lnVatId, lsDumpInfo4, lsDumpInfo5);

			if (lnRetVal != CE_OK)
				return lnRetVal;

			return CE_OK;
		}



		public int AdjustTotal(FiscalBatchProcessing.enmAdjustmentType aiType, decimal aiValue, string txtItem, decimal? val0 = null, decimal? val1 = null, decimal? val2 = null, decimal? val3 = null, decimal? val4 = null)
		{
			// Sends nothing to the device. It logs the call with its arguments in Extended mode
			// and returns CE_OSTATNA for any input. A null decimal? argument appears as empty text
			// in the log line.
			try
			{
				roDialog.Log(String.Format("AdjustTotal(" + aiType.ToString() + ", " + aiValue.ToString() + ", " + txtItem + ", " + val0.ToString() + ", " + val1.ToString() + ", " + val2.ToString() + ", " + val3.ToString( ) + ", " + val4.ToString() + ")"), TerminalMode.Extended, "EFox");
			}
			catch (Exception ex)
			{
				roDialog.Log(String.Format("AdjustItem() Exception: {0} - {1} !", ex.HResult.ToString(), ex.Message), TerminalMode.Custom, "EFox");
			}
			return CE_OSTATNA;
		}



		public int Payment(int lnOperationType, int lnTaxId, int lnNumber, string str_0, string str_3, string str_5)
		{
			int lnRetVal;
			string lsValue;
			// With lookup on, the value field is the payment number as text, so 3 becomes "3";
			// otherwise str_0 is sent as given.
			if (rbPayment3WithNegativeValue == true)
			{
				lsValue = lnNumber.ToString();
			} else
			{
				lsValue = str_0;
			}

			// Only when rnReceiptState is 2 and lookup is on, property 37 is first set to lnNumber
			// through SetCopyCount. A failure there returns before PaymentNum is called.
			if (rnReceiptState == 2 && rbPayment3WithNegativeValue == true)
			{
				lnRetVal = SetCopyCount(lnNumber);
				if (lnRetVal != CE_OK)
					return lnRetVal;
			}
			
			lnRetVal = PaymentNum(rlEFOXHandle_Of_Connection, lnOperationType, lnTaxId, lsValue, str_3, str_5);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			
			return CE_OK;
		}



		public int PrintRecMessage(int lnOperationType, string str_0)
		{
			int lnRetVal;
			// The (int, int, string) arguments resolve to the native import, with the connection
			// handle in front.
			lnRetVal = PrintRecMessage(rlEFOXHandle_Of_Connection, lnOperationType, str_0);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			
			return CE_OK;
		}



		public int PrintRecCash(decimal lnPaymentValue, int lnPaymentMode, string str_3)
		{
			int lnRetVal;
			string lsData;

			// Sends the amount and the mode separated by a tab. A value of 10m with mode 1 becomes
			// "10.0000\t1".
			lnRetVal = this.SendAndReadResponse("printRecCash", this.FormatRate(lnPaymentValue) + "\t" + lnPaymentMode.ToString(), out lsData);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			return CE_OK;
		}



		// 	<summary>
		//  vole_printRecDuplicateReceipt !
		// /summary>

		public int PrintDuplicateCopy()
		{
			string lsData;
			// Sends printDuplicateReceipt with no parameters. PrintCopy calls it for "LAST".
			int lnRetVal = this.SendAndReadResponse("printDuplicateReceipt", "", out lsData);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			return CE_OK;
		}



		// 	<summary>
		//  vole_printRecVoid !
		// /summary>

		public int PrintVoidReceipt()
		{
			string lsData;
			// Sends printRecVoid with no parameters.
			int lnRetVal = this.SendAndReadResponse("printRecVoid", "", out lsData);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			return CE_OK;
		}



		public int ReceiptRoundingCash(int lnOperationType, int lnNumber, string str_2)
		{
			return CE_OK;
		}



		public int EndFiscalReceipt(bool lbTraining, out string lsText_0, out string lsText_1, out string lsText_2)
		{
			// The three out texts are always empty here; only the native result code carries
			// information.
			lsText_0 = string.Empty;
			lsText_1 = string.Empty;
			lsText_2 = string.Empty;

			// Resolves to the native import. lbTraining is passed as the one-byte flag.
			int lnRetVal = EndFiscalReceipt(rlEFOXHandle_Of_Connection, lbTraining);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			return CE_OK;
		}



		public int BeginNonFiscal()
		{
			// Resolves to the native BeginNonFiscal. PrintNormal, PrintHeaderLines and
			// PrintFooterLines print through the same handle.
			int lnRetVal = BeginNonFiscal(rlEFOXHandle_Of_Connection);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			return CE_OK;
		}



		public int PrintHeaderLines()
		{
			// Null or empty entries are skipped. Each other entry is padded to 42 characters and
			// printed through PrintNormal. The first failure returns its code, and the lines
			// before it stay printed.
			foreach (string lsText in rasHeaderTextLines)
			{
				if (String.IsNullOrEmpty(lsText) == false)
				{
					int lnRes = this.PrintNormal(lsText.PadRight(NUMBER_OF_CHARACTERS_PER_ROW));
					if (lnRes != CE_OK)
						return lnRes;
				}
			}
			// The blank row depends on the list count, not on how many lines were printed, so a
			// list of only empty entries still prints one blank row.
			if ((rasHeaderTextLines.Count > 0))
			{
				int lnRes = this.PrintNormal("".PadRight(NUMBER_OF_CHARACTERS_PER_ROW));
				if (lnRes != CE_OK)
					return lnRes;
			}
			//
			return CE_OK;
		}



		public int PrintNormal(string lsText)
		{
			// Null or empty text becomes a single space, so the native call always receives at
			// least one character.
			string lsTextToPrint = lsText;
			if (String.IsNullOrEmpty(lsTextToPrint) == true)
			{
				lsTextToPrint = " ";
			}

			// Resolves to the native PrintNormal with the connection handle.
			int lnRetVal = PrintNormal(rlEFOXHandle_Of_Connection, lsTextToPrint);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			return CE_OK;
		}



		public int PrintFooterLines()
		{
			// The blank separator row comes before the footer, mirroring PrintHeaderLines, where it
			// follows the header.
			if (rasFooterTextLines.Count > 0)
			{
				int lnRes = this.PrintNormal("".PadRight(NUMBER_OF_CHARACTERS_PER_ROW));
				if (lnRes != CE_OK)
					return lnRes;
			}

			// Empty entries are skipped. The first failed print returns its code, with the
			// separator and earlier lines already printed.
			foreach (string lsText in rasFooterTextLines)
			{
				if (String.IsNullOrEmpty(lsText) == false)
				{
					int lnRes = this.PrintNormal(lsText.PadRight(NUMBER_OF_CHARACTERS_PER_ROW));
					if (lnRes != CE_OK)
						return lnRes;
				}
			}

			return CE_OK;
		}



		public int EndNonFiscal(bool lbIsPossitive)
		{
			int lnRetVal;
			// Resolves to the native EndNonFiscal. The flag is marshalled as a four-byte BOOL.
			lnRetVal = EndNonFiscal(rlEFOXHandle_Of_Connection, lbIsPossitive);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			return CE_OK;
		}



		/// <summary>
		/// Reads getProperty 18 and parses field 1 of the reply as an int; field 0 is not used.
		/// LoadHeaderLines takes the result as its header line count. A short or non-numeric reply
		/// throws.
		/// </summary>
		public int ReadProperty18(out int lnCount)
		{
			lnCount = 0;

			string lsRetBuffer;
			int lnRetVal = SendAndReadResponse("getProperty", "18", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			lnCount = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[1]);
			return CE_OK;
		}



		// 	<summary>
		//  vole_ObtainPrinterDataReceiptHeaderTxt !!!
		// /summary>

		public int LoadHeaderLines()
		{
			// Cleared before the reads, so a failure part-way leaves only the lines fetched before
			// it.
			rasHeaderTextLines.Clear();
			string lsRetBuffer;
			int lnRetVal;
			int lnCount = 0;

			lnRetVal = this.ReadProperty18(out lnCount);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			if (lnCount > 0)
			{
				// Lines are requested by number from 1 up to the count, inclusive.
				for(int li = 1; li <= lnCount; li++)
				{
					lnRetVal = this.SendAndReadResponse("getHeaderLine", li.ToString(), out lsRetBuffer);
					if (lnRetVal != CE_OK)
						return lnRetVal;

					// Field 1 of getHeaderLine holds the text. Empty lines are not added, so the
					// list can end up shorter than the count.
					String lsRetBufferToFormat = lsRetBuffer.Split(new char[]{'\t'})[1];
					if (String.IsNullOrEmpty(lsRetBufferToFormat) == false)
					{
						lsRetBufferToFormat = lsRetBufferToFormat.Trim();
						// Centres the trimmed text on a 42-character row. A 10-character line is
						// padded to 26, giving 16 spaces on the left; PrintHeaderLines later pads the
						// right side to 42, adding 16 more. A line of 43 or more characters gets
						// no left padding.
						lsRetBufferToFormat = lsRetBufferToFormat.PadLeft(21 + lsRetBufferToFormat.Length / 2); // !!
						rasHeaderTextLines.Add(lsRetBufferToFormat); // !!
					}
				}
			}
			return CE_OK;
		}



		/// <summary>
		/// Same reply layout as ReadProperty18. LoadFooterLines takes field 1 as its trailer line
		/// count.
		/// </summary>
		public int ReadProperty19(out int lnCount)
		{
			lnCount = 0;

			string lsRetBuffer;
			int lnRetVal = SendAndReadResponse("getProperty", "19", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			lnCount = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[1]);
			return CE_OK;
		}



		// 	<summary>
		//  vole_ObtainPrinterDataReceiptTrailerTxt !!!
		// /summary>

		public int LoadFooterLines()
		{
			// Cleared before the reads, in the same way as in LoadHeaderLines.
			rasFooterTextLines.Clear();
			string lsRetBuffer;
			int lnRetVal;
			int lnCount = 0;
			
			lnRetVal = this.ReadProperty19(out lnCount);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			
			if (lnCount > 0)
			{
				for(int li = 1; li <= lnCount; li++)
				{
					lnRetVal = this.SendAndReadResponse("getTrailerLine", li.ToString(), out lsRetBuffer);
					if (lnRetVal != CE_OK)
						return lnRetVal;
					
					// Field 1 of getTrailerLine holds the text. Empty lines are skipped.
					String lsRetBufferToFormat = lsRetBuffer.Split(new char[]{'\t'})[1];
					if (String.IsNullOrEmpty(lsRetBufferToFormat) == false)
					{
						lsRetBufferToFormat = lsRetBufferToFormat.Trim();
						// Centred with the same formula as the header lines.
						lsRetBufferToFormat = lsRetBufferToFormat.PadLeft(21 + lsRetBufferToFormat.Length / 2); // !!
						rasFooterTextLines.Add(lsRetBufferToFormat); // !!
					}
				}
			}
			return CE_OK;
		}



		/// <summary>
		/// Sends the command and its parameters on the current handle, then copies the reply into a
		/// 2048-character buffer. A non-zero result from SendCommand is returned as it is. From
		/// GetLastCommandResponse only a negative result counts as an error, so zero and positive
		/// results give CE_OK. On any failure lsRetBuffer stays empty.
		/// </summary>
		public int SendAndReadResponse(string lsRecAttributes, string lsParameters, out string lsRetBuffer)
		{
			lsRetBuffer = "";
			int lnRetVal = SendCommand(rlEFOXHandle_Of_Connection, lsRecAttributes, lsParameters);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			
			StringBuilder szStr = new StringBuilder(2048);
			lnRetVal = GetLastCommandResponse(rlEFOXHandle_Of_Connection, szStr, szStr.Capacity);

			// negat.hodnota definuje chybu ocakava sa parsovanie chyby !!
			if (lnRetVal < 0)
				return lnRetVal;
			
			// The reply is raw tab-separated text. Each caller splits it on '\t' and takes its own
			// fixed field.
			lsRetBuffer = szStr.ToString();
			return CE_OK;
		}



		// 	<summary>
		//  vole_clearDisplay !
		// /summary>

		public int ClearDisplay(int lnLineNumber)
		{
			string lsRetBuffer;
			int lnRetVal = SendAndReadResponse("clearDisplay", lnLineNumber.ToString(), out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			
			return CE_OK;
		}



		// 	<summary>
		//  vole_displayTextAt !
		// /summary>

		public int DisplayTextAt(int lnRow, int lnColumn, string lsText)
		{
			string lsRetBuffer;
			// Row, column and text are joined with tabs, so row 2, column 5 and "Hi" become
			// "2\t5\tHi".
			int lnRetVal = SendAndReadResponse("displayTextAt", lnRow.ToString() + "\t" + lnColumn.ToString() + "\t" + lsText, out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			
			return CE_OK;
		}



		// 	<summary>
		//  vole_openDrawer !
		// /summary>

		public int OpenDrawer(int lnDrawerNumber)
		{
			string lsRetBuffer;
			// Sends the drawer number as the only parameter.
			int lnRetVal = SendAndReadResponse("openDrawer", lnDrawerNumber.ToString(), out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			
			return CE_OK;
		}



		// 	<summary>
		//  vole_setPOSID !
		// /summary>

		public int SetPosId(string lsText)
		{
			string lsRetBuffer;
			// The parameter starts with a tab, so the name goes as the second field with an empty
			// first field; "X1" is sent as "\tX1".
			int lnRetVal = SendAndReadResponse("setPOSID", "\t" + lsText, out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			
			return CE_OK;
		}



		public int SetCopyCount(int lnValue)
		{
			string lsRetBuffer;
			// Sets property 37 to the value. Payment calls this before a payment when
			// rnReceiptState is 2 and lookup is on.
			int lnRetVal = SendAndReadResponse("setProperty", "37" + "\t" + lnValue, out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			
			return CE_OK;
		}



		public int SetHeaderBitmap(int lnBitmapNumber)
		{
			string lsRetBuffer;
			// Sets property 28 to the header bitmap number. Open sends gnHeaderBitmapNumber here
			// without checking it.
			int lnRetVal = SendAndReadResponse("setProperty", "28" + "\t" + lnBitmapNumber, out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			
			return CE_OK;
		}



		public int SetTrailerBitmap(int lnBitmapNumber)
		{
			string lsRetBuffer;
			// Sets property 29 to the trailer bitmap number, in the same way as SetHeaderBitmap.
			int lnRetVal = SendAndReadResponse("setProperty", "29" + "\t" + lnBitmapNumber, out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			
			return CE_OK;
		}



		// 	<summary>
		//  vole_printCopy !
		// /summary>

		public int PrintCopy(string lsCopyType, int lnFirst, int lnLast)
		{
			// "LAST" prints a duplicate of the last receipt and ignores the numbers. "OTHER"
			// prints the journal from lnFirst to lnLast through PrintJournalRange. Both
			// comparisons are case-sensitive. Failures are logged with their ReadErrorText
			// description, and the code is returned.
			try
			{
				if(lsCopyType == "LAST")
				{
					int lnRetVal = PrintDuplicateCopy();
					
					if(lnRetVal != CE_OK)
					{
						string lsErrorText = string.Empty;

						ReadErrorText(lnRetVal, out lsErrorText);

						roDialog.Log("EFox", string.Format("PrintDuplicateReceipt(...) - Error: {0} - {1}", lnRetVal.ToString(), lsErrorText));

						return lnRetVal;
					}
				}
				else if(lsCopyType == "OTHER")
				{
					int lnRetVal = PrintJournalRange(lnFirst, lnLast);
					
					if(lnRetVal != CE_OK)
					{
						string lsErrorText = string.Empty;

						ReadErrorText(lnRetVal, out lsErrorText);

						roDialog.Log("EFox", string.Format("Print_Document_Copy(...) - Error: {0} - {1}", lnRetVal.ToString(), lsErrorText));

						return lnRetVal;
					}
				}
				else
				{
					// Any other copy type returns -1 without logging.
					return -1;
				}
			}
			catch (Exception ex)
			{
				// Exceptions are logged with their HResult and message and turned into CE_OSTATNA.
				roDialog.Log("EFox", string.Format("PrintCopy({0}, ...) - Exception: {1} - {2}", lsCopyType, ex.HResult.ToString(), ex.Message));

				return CE_OSTATNA;
			}
			
			return CE_OK;
		}



		// 	<summary>
		//  vole_PrintReportZ / vole_PrintReportX !
		// /summary>

		public int PrintDailyReport(string lsReportType)
		{
			int lnRetVal;
			string lsRetBuffer;
			
			string lsCommand = string.Empty;
			
			// "Z" maps to printZReport and "X" to printXReport, case-sensitive. Any other value
			// returns -29001, which ReadErrorText describes.
			switch(lsReportType)
			{
				case "Z": 
					{
						lsCommand = "printZReport";
						break;
					}
				case "X": 
					{
						lsCommand = "printXReport";
						break;
					}
				default:
				{
					return -29001;
				} // enddefault !!
			}

			lnRetVal = this.SendAndReadResponse(lsCommand, "", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			
			// Only after a Z report: the text journal is exported and, only if that worked,
			// cleared; then the binary journal goes through the same two steps. Failures at these
			// steps are only logged, and the method returns CE_OK once the report itself was
			// printed.
			if (lsReportType == "Z")
			{
				lnRetVal = this.ExportTextJournal();
				if (lnRetVal != CE_OK)
				{
					roDialog.Log("Nastala chyba " + lnRetVal.ToString() + " pri exporte textového žurnála na SD kartu !", TerminalMode.LegacyExtended, "EFox");
				}
				else
				{
					lnRetVal = this.ClearTextJournal();
					if (lnRetVal != CE_OK)
					{
						roDialog.Log("Nastala chyba " + lnRetVal.ToString() + " pri zmazaní textového žurnála !", TerminalMode.LegacyExtended, "EFox");
					}
					else
					{
						roDialog.Log("Export a zmazanie textového žurnála prebehlo úspešne.", TerminalMode.Extended, "EFox");
					}
				}
				lnRetVal = this.ExportBinaryJournal();
				if (lnRetVal != CE_OK)
				{
					roDialog.Log("Nastala chyba " + lnRetVal.ToString() + " pri exporte binárneho žurnála na SD kartu !", TerminalMode.LegacyExtended, "EFox");
				}
				else
				{
					lnRetVal = this.ClearBinaryJournal();
					if (lnRetVal != CE_OK)
					{
						roDialog.Log("Nastala chyba " + lnRetVal.ToString() + " pri zmazaní binárneho žurnála !", TerminalMode.LegacyExtended, "EFox");
					}
					else
					{
						roDialog.Log("Export a zmazanie binárneho žurnála prebehlo úspešne.", TerminalMode.Extended, "EFox");
					}
				}
			}
			
			return CE_OK;
		}



		public int PrintDateRangeReport(DateTime adtFrom, DateTime adtTo, string lsPrintType)
		{
			// Only "S" is accepted and prints printReport for the given dates. Any other type
			// returns -29001, as in PrintDailyReport.
			int lnRetVal;
			
			//
			switch(lsPrintType)
			{
				case "S": 
					{
						lnRetVal = this.PrintReportByDate(adtFrom, adtTo);
						if (lnRetVal != CE_OK)
							return lnRetVal;
						
						break;
					}
				default:
				{
					return -29001;
				} // enddefault !!
			}
			return CE_OK;
		}



		public int BuildFinancialSummary(out string lsReport)
		{
			string lsRetBuffer = string.Empty;
			// getDate 4 gives the timestamp printed near the end. ReadDateTime leaves DateTime.Now
			// when the command fails and gives DateTime.MinValue when the reply does not parse.
			DateTime ldtZDateTime = DateTime.Now;
			int lnRetVal = this.ReadDateTime(4, out ldtZDateTime);

			// Each read failure in this method is only looked up with ReadErrorText, and building
			// goes on with the default values. For codes it has no text for, that lookup sends
			// getProperty 27 and 17 to the device.
			if (lnRetVal != CE_OK)
			{
				string lsText = string.Empty;
				ReadErrorText(lnRetVal, out lsText);
			}
			// "zatvorený" stays the business-day text unless GetDailyBalanceRequired has found the printer
			// registered. The date comes from getDate 6.
			String lsZ_Date_Text = "zatvorený";
			if (rbPrinterRegistrated == true)
			{
				DateTime ldtDate = DateTime.Now;
				lnRetVal = this.ReadDateTime(6, out ldtDate);
				if (lnRetVal != CE_OK)
				{
					string lsText = string.Empty;
					ReadErrorText(lnRetVal, out lsText);
				}
				lsZ_Date_Text = ldtDate.ToString("dd-MM-yyyy");
			}
	
			// Daily total from getData 3 0; it stays 0 if the read fails.
			decimal lnDailyPrice = 0;
			lnRetVal = this.ReadDailyTotal(out lnDailyPrice);
			if (lnRetVal != CE_OK)
			{
				string lsText = string.Empty;
				ReadErrorText(lnRetVal, out lsText);
			}
			
			// lsCashierName is filled by ReadSerialNumber from getData 33 0 and printed on the row
			// after the header lines.
			String lsCashierName = string.Empty;
			lnRetVal = this.ReadSerialNumber(out lsCashierName);
			if (lnRetVal != CE_OK)
			{
				string lsText = string.Empty;
				ReadErrorText(lnRetVal, out lsText);
			}
			
			// lsRegCode comes from ReadDeviceCode (getData 32 0) and is printed under the
			// timestamp.
			String lsRegCode = string.Empty;
			lnRetVal = this.ReadDeviceCode(out lsRegCode);
			if (lnRetVal != CE_OK)
			{
				string lsText = string.Empty;
				ReadErrorText(lnRetVal, out lsText);
			}

			// The report starts with a blank row of 42 spaces.
			lsRetBuffer = lsRetBuffer
				+ string.Empty.PadRight(NUMBER_OF_CHARACTERS_PER_ROW) + Environment.NewLine;

			foreach(string lsStr in rasHeaderTextLines)
			{
				if (String.IsNullOrEmpty(lsStr) == false)
				{
					lsRetBuffer = lsRetBuffer
						+ lsStr.PadRight(NUMBER_OF_CHARACTERS_PER_ROW) + Environment.NewLine;
				}
			}

			// PadLeft(26) followed by PadRight(42) centres short values. A 10-character value gets
			// 16 spaces on each side; a value longer than 26 characters gets no left padding.
			lsRetBuffer = lsRetBuffer
				+ lsCashierName.PadLeft(26).PadRight(NUMBER_OF_CHARACTERS_PER_ROW) + Environment.NewLine;
			lsRetBuffer = lsRetBuffer
				+ "******************* X ********************" + Environment.NewLine;
			lsRetBuffer = lsRetBuffer
				+ "            Finančná uzávierka            " + Environment.NewLine;
			lsRetBuffer = lsRetBuffer
				+ "                Prehľadová                " + Environment.NewLine;
			lsRetBuffer = lsRetBuffer
				+ "******************************************" + Environment.NewLine;
			// Right-aligned rows pad the label to 42 minus the value's length, so the value ends
			// at column 42. A count of 125 pads the label to 39, giving 42 in all.
			lsRetBuffer = lsRetBuffer
				+ "Počet denných uzávierok".PadRight(NUMBER_OF_CHARACTERS_PER_ROW - rnStatusDailyHistoryCount.ToString().Length) + rnStatusDailyHistoryCount + Environment.NewLine;
			lsRetBuffer = lsRetBuffer
				+ "Obchodný deň".PadRight(NUMBER_OF_CHARACTERS_PER_ROW - lsZ_Date_Text.Length) + lsZ_Date_Text + Environment.NewLine;
			lsRetBuffer = lsRetBuffer
				+ "Kumulovaný obrat".PadRight(NUMBER_OF_CHARACTERS_PER_ROW - lnDailyPrice.ToString("0.00").Length) + lnDailyPrice.ToString("0.00") + Environment.NewLine;
			
			lsRetBuffer = lsRetBuffer
				+ "******************************************" + Environment.NewLine;
			
			lsRetBuffer = lsRetBuffer
				+ "Sadzba                DPH            Obrat" + Environment.NewLine;

			// Index 0 is the total row ("Celkom"). It is held back and appended after the rows for
			// groups 1 to 7.
			String lsXSaleTypeA_Scale = String.Empty;
			for (int li = 0; li <= 7; li++)
			{
				string lsTxt = string.Empty;
				// BuildVatSummaryLine clears lsTxt on entry, so a group whose reads fail adds an
				// empty row.
				lnRetVal = this.BuildVatSummaryLine(li, out lsTxt);
				if (lnRetVal != CE_OK)
				{
					string lsText = string.Empty;
					ReadErrorText(lnRetVal, out lsText);
				}

				if (li == 0)
				{
					lsXSaleTypeA_Scale = lsTxt;
				}
				else
				{
					lsRetBuffer = lsRetBuffer
						+ lsTxt + Environment.NewLine;
				}
			}

			lsRetBuffer = lsRetBuffer
				+ lsXSaleTypeA_Scale + Environment.NewLine;
			lsRetBuffer = lsRetBuffer
				+ "******************************************" + Environment.NewLine;

			// Receipt count from getData 46 0. It stays 0 on failure.
			int lnReceiptsCount = 0;
			lnRetVal = this.ReadReceiptCount(out lnReceiptsCount);
			if (lnRetVal != CE_OK)
			{
				string lsText = string.Empty;
				ReadErrorText(lnRetVal, out lsText);
			}

			// Three counter and totalizer pairs (5 with 7, 16, and 18) feed the return and invoice
			// rows below.
			int lnCounter5 = 0;
			decimal lnTotalizer7 = 0;
			lnRetVal = this.ReadDrawerCounter5(out lnCounter5, out lnTotalizer7);
			if (lnRetVal != CE_OK)
			{
				string lsText = string.Empty;
				ReadErrorText(lnRetVal, out lsText);
			}

			int lnCounter16 = 0;
			decimal lnTotalizer16 = 0;
			lnRetVal = this.ReadDrawerCounter16(out lnCounter16, out lnTotalizer16);
			if (lnRetVal != CE_OK)
			{
				string lsText = string.Empty;
				ReadErrorText(lnRetVal, out lsText);
			}

			int lnCounter18 = 0;
			decimal lnTotalizer18 = 0;
			lnRetVal = this.ReadDrawerCounter18(out lnCounter18, out lnTotalizer18);
			if (lnRetVal != CE_OK)
			{
				string lsText = string.Empty;
				ReadErrorText(lnRetVal, out lsText);
			}

			// With counter 5 at 2 and counter 18 at 1, the return count is 3. If totalizers 7 and
			// 18 read -12.50 and -3.00, both the return amount and the negative turnover are
			// 15.50. With counter 16 at 4 and totalizer 16 at 100.00, the invoices show 5 and
			// 103.00.
			int lnReturnsCount = lnCounter5 + lnCounter18;
			decimal lnReturnsAmount = -1 * (lnTotalizer7 + lnTotalizer18);
			decimal lnNegativeTurnover = -1 * (lnTotalizer7 + lnTotalizer18);
			int lnInvoicesCount = lnCounter16 + lnCounter18;
			decimal lnInvoicesAmount = lnTotalizer16 - lnTotalizer18;
			// Fixed text for rows with no device reading. The label is padded to 23 characters and
			// this text is 19, so the row is 42 wide.
			string lsEmptyCounter = "0x             0,00";

			// Count rows pad the label to 24 minus the digits, so the "x" always lands in column
			// 25; 37 receipts give a label of 22 characters followed by "37x". The amount, where
			// there is one, is then right-aligned at 42.
			lsRetBuffer = lsRetBuffer + ("Počet dokladov".PadRight(24 - lnReceiptsCount.ToString().Length) + lnReceiptsCount.ToString() + "x").PadRight(NUMBER_OF_CHARACTERS_PER_ROW) + Environment.NewLine;
			lsRetBuffer = lsRetBuffer + "Neplatné doklady".PadRight(23) + lsEmptyCounter + Environment.NewLine;
			lsRetBuffer = lsRetBuffer + ("Vrátenie".PadRight(24 - lnReturnsCount.ToString().Length) + lnReturnsCount.ToString() + "x").PadRight(NUMBER_OF_CHARACTERS_PER_ROW - lnReturnsAmount.ToString("0.00").Length) + lnReturnsAmount.ToString("0.00") + Environment.NewLine;
			lsRetBuffer = lsRetBuffer + "Záporné položky".PadRight(23) + lsEmptyCounter + Environment.NewLine;
			lsRetBuffer = lsRetBuffer + "Zľava".PadRight(23) + lsEmptyCounter + Environment.NewLine;
			lsRetBuffer = lsRetBuffer + "Záporný obrat".PadRight(NUMBER_OF_CHARACTERS_PER_ROW - lnNegativeTurnover.ToString("0.00").Length) + lnNegativeTurnover.ToString("0.00") + Environment.NewLine;
			lsRetBuffer = lsRetBuffer + "Storno".PadRight(23) + lsEmptyCounter + Environment.NewLine;
			lsRetBuffer = lsRetBuffer + ("Faktúry".PadRight(24 - lnInvoicesCount.ToString().Length) + lnInvoicesCount.ToString() + "x").PadRight(NUMBER_OF_CHARACTERS_PER_ROW - lnInvoicesAmount.ToString("0.00").Length) + lnInvoicesAmount.ToString("0.00") + Environment.NewLine;
			
			//
			lsRetBuffer = lsRetBuffer
				+ "******************************************" + Environment.NewLine;
			
			// The per-payment block depends on rbPayment3WithNegativeValue, not on the
			// PrintPaymentsReport setting. Text built before a failure is still appended.
			if (rbPayment3WithNegativeValue == true)
			{
				string lsPaymentsTotallizers = string.Empty;
				lnRetVal = BuildPaymentTotalizers(out lsPaymentsTotallizers);
				if (lnRetVal != CE_OK)
				{
					string lsText = string.Empty;
					ReadErrorText(lnRetVal, out lsText);
				}
				if (String.IsNullOrEmpty(lsPaymentsTotallizers) == false)
				{
					lsRetBuffer += lsPaymentsTotallizers;
				}
			}

			lsRetBuffer = lsRetBuffer
				+ "******************************************" + Environment.NewLine;
			// The spaces inside the format string put the date at the left edge and the time at
			// the right edge of a 42-character row.
			lsRetBuffer = lsRetBuffer
				+ ldtZDateTime.ToString("dd-MM-yyyy                           HH:mm") + Environment.NewLine;

			lsRetBuffer = lsRetBuffer
				+ lsRegCode.PadLeft(26).PadRight(NUMBER_OF_CHARACTERS_PER_ROW) + Environment.NewLine;

			// Ends with four blank rows (1 to 4).
			for (int li = 1; li < 5; li++)
			{
				lsRetBuffer = lsRetBuffer
					+ string.Empty.PadRight(NUMBER_OF_CHARACTERS_PER_ROW) + Environment.NewLine;
			}

			lsReport = lsRetBuffer;
			return CE_OK;
		}



		/// <summary>
		/// Reads the payment count from getProperty 36, which also rewrites rnNUMBER_OF_PAYMENTS.
		/// It then joins the text block of each payment from 1 to that count. On a failure the text
		/// built so far stays in lsText and the error code is returned.
		/// </summary>
		private int BuildPaymentTotalizers(out string lsText)
		{
			lsText = string.Empty;
			int lnRetVal;
			string lsRetBuffer;

			lnRetVal = this.SendAndReadResponse("getProperty", "36", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			rnNUMBER_OF_PAYMENTS = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[1]);

			for (int lnCislicka = 1; lnCislicka <= rnNUMBER_OF_PAYMENTS; lnCislicka++)
			{
				lnRetVal = this.SendAndReadResponse("getData", "26" + "\t" + lnCislicka.ToString(), out lsRetBuffer);
				if (lnRetVal != CE_OK)
					return lnRetVal;

				// The payment name is field 0 of getData 26, and it becomes the heading of the
				// block.
				String lsNameOfPayment = lsRetBuffer.Split(new char[]{'\t'})[0];
				String lsNameOfPayment_Text = string.Empty;
				lnRetVal = this.BuildPaymentTotalizerText(lnCislicka, lsNameOfPayment, out lsNameOfPayment_Text);
				if (lnRetVal != CE_OK)
					return lnRetVal;

				if (String.IsNullOrEmpty(lsNameOfPayment_Text) == false)
				{
					lsText = lsText + lsNameOfPayment_Text;
				}
			}

			return CE_OK;
		}

		/// <summary>
		/// Reads four kinds of movement for one payment: payments (getData 62 count, 11 amount),
		/// expenses (64, 13), deposits (41, 8) and withdrawals (42, 9). An amount is read only when
		/// its count is above 0. lnUpaidType counts the kinds that have activity.
		/// </summary>
		private int BuildPaymentTotalizerText(int lnNumberOfPayment, string lsNameOfPayment, out string lsTextOfPayment)
		{
			lsTextOfPayment = string.Empty;
			int lnRetVal;
			string lsRetBuffer;
			string lsLine = string.Empty;
			int lnUpaidType = 0;

			// A new NumberFormatInfo has culture-independent settings. Setting "." as the
			// separator makes the amounts parse the same way whatever the thread culture is.
			System.Globalization.NumberFormatInfo info1 = new System.Globalization.NumberFormatInfo();
			info1.NumberDecimalSeparator = ".";

			lnRetVal = this.SendAndReadResponse("getData", "62" + "\t" + lnNumberOfPayment.ToString(), out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			// Counts are field 0 of the reply. Non-numeric text throws FormatException out of the
			// report.
			int lnPaymentCount = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[0]);
			decimal lnPaymentAmount = 0;
			if (lnPaymentCount > 0)
			{
				lnUpaidType++;
				lnRetVal = this.SendAndReadResponse("getData", "11" + "\t" + lnNumberOfPayment.ToString(), out lsRetBuffer);
				if (lnRetVal != CE_OK)
					return lnRetVal;
				lnPaymentAmount = decimal.Parse(lsRetBuffer.Split(new char[]{'\t'})[0], info1);
				lsLine = lsLine + ("   Platba".PadRight(24 - lnPaymentCount.ToString().Length) + lnPaymentCount.ToString() + "x").PadRight(NUMBER_OF_CHARACTERS_PER_ROW - lnPaymentAmount.ToString("0.00").Length) + lnPaymentAmount.ToString("0.00") + Environment.NewLine;
			}

			lnRetVal = this.SendAndReadResponse("getData", "64" + "\t" + lnNumberOfPayment.ToString(), out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			int lnExpenseCount = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[0]);
			decimal lnExpenseAmount = 0;
			if (lnExpenseCount > 0)
			{
				lnUpaidType++;
				lnRetVal = this.SendAndReadResponse("getData", "13" + "\t" + lnNumberOfPayment.ToString(), out lsRetBuffer);
				if (lnRetVal != CE_OK)
					return lnRetVal;
				lnExpenseAmount = decimal.Parse(lsRetBuffer.Split(new char[]{'\t'})[0], info1);
				lsLine = lsLine + ("   Výdavok".PadRight(24 - lnExpenseCount.ToString().Length) + lnExpenseCount.ToString() + "x").PadRight(NUMBER_OF_CHARACTERS_PER_ROW - lnExpenseAmount.ToString("0.00").Length) + lnExpenseAmount.ToString("0.00") + Environment.NewLine;
			}

			lnRetVal = this.SendAndReadResponse("getData", "41" + "\t" + lnNumberOfPayment.ToString(), out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			int lnDepositCount = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[0]);
			decimal lnDepositAmount = 0;
			if (lnDepositCount > 0)
			{
				lnUpaidType++;
				lnRetVal = this.SendAndReadResponse("getData", "8" + "\t" + lnNumberOfPayment.ToString(), out lsRetBuffer);
				if (lnRetVal != CE_OK)
					return lnRetVal;
				lnDepositAmount = decimal.Parse(lsRetBuffer.Split(new char[]{'\t'})[0], info1);
				lsLine = lsLine + ("   Vklad".PadRight(24 - lnDepositCount.ToString().Length) + lnDepositCount.ToString() + "x").PadRight(NUMBER_OF_CHARACTERS_PER_ROW - lnDepositAmount.ToString("0.00").Length) + lnDepositAmount.ToString("0.00") + Environment.NewLine;
			}

			lnRetVal = this.SendAndReadResponse("getData", "42" + "\t" + lnNumberOfPayment.ToString(), out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			int lnWithdrawalCount = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[0]);
			decimal lnWithdrawalAmount = 0;
			if (lnWithdrawalCount > 0)
			{
				lnUpaidType++;
				lnRetVal = this.SendAndReadResponse("getData", "9" + "\t" + lnNumberOfPayment.ToString(), out lsRetBuffer);
				if (lnRetVal != CE_OK)
					return lnRetVal;
				// Withdrawals are negated, so they lower the total.
				lnWithdrawalAmount = -1 * decimal.Parse(lsRetBuffer.Split(new char[]{'\t'})[0], info1);
				lsLine = lsLine + ("   Výber".PadRight(24 - lnWithdrawalCount.ToString().Length) + lnWithdrawalCount.ToString() + "x").PadRight(NUMBER_OF_CHARACTERS_PER_ROW - lnWithdrawalAmount.ToString("0.00").Length) + lnWithdrawalAmount.ToString("0.00") + Environment.NewLine;
			}

			// The name heading is added only when at least one kind had activity; otherwise the
			// block is empty.
			if (lnUpaidType > 0)
			{
				lsLine = lsNameOfPayment.PadRight(NUMBER_OF_CHARACTERS_PER_ROW) + Environment.NewLine + lsLine;
			}
			// The total row appears only when two or more kinds had activity. For example, 3
			// payments of 45.00 and 1 withdrawal of 10.00 give rows of 3x 45.00 and 1x -10.00,
			// then a total of 4x 35.00.
			if (lnUpaidType > 1)
			{
				int lnCelkom = lnPaymentCount + lnExpenseCount + lnDepositCount + lnWithdrawalCount;
				decimal lnCelkomAmount = lnPaymentAmount + lnExpenseAmount + lnDepositAmount + lnWithdrawalAmount;
				lsLine = lsLine + ("   Celkom".PadRight(24 - lnCelkom.ToString().Length) + lnCelkom.ToString() + "x").PadRight(NUMBER_OF_CHARACTERS_PER_ROW - lnCelkomAmount.ToString("0.00").Length) + lnCelkomAmount.ToString("0.00") + Environment.NewLine;
			}
			lsTextOfPayment = lsLine;
			return CE_OK;
		}



		/// <summary>
		/// Returns the payment name from getData 26 together with the summed payment and expense
		/// counts and amounts for one index. Deposits and withdrawals are not included. As in
		/// BuildPaymentTotalizerText, an amount is read only when its count is positive.
		/// </summary>
		public int ReadPaymentTypeInfo(int lnVatNumber, out string lsText, out int lnCounters, out decimal lnSale)
		{
			lsText = string.Empty;
			lnCounters = 0;
			lnSale = 0;

			int lnRetVal;
			string lsRetBuffer;

			lnRetVal = this.SendAndReadResponse("getData", "26" + "\t" + lnVatNumber.ToString(), out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			lsText = lsRetBuffer.Split(new char[]{'\t'})[0];

			System.Globalization.NumberFormatInfo info1 = new System.Globalization.NumberFormatInfo();
			info1.NumberDecimalSeparator = ".";

			lnRetVal = this.SendAndReadResponse("getData", "62" + "\t" + lnVatNumber.ToString(), out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			int lnPaymentCount = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[0]);
			decimal lnPaymentAmount = 0;
			if (lnPaymentCount > 0)
			{
				lnRetVal = this.SendAndReadResponse("getData", "11" + "\t" + lnVatNumber.ToString(), out lsRetBuffer);
				if (lnRetVal != CE_OK)
					return lnRetVal;
				lnPaymentAmount = decimal.Parse(lsRetBuffer.Split(new char[]{'\t'})[0], info1);
			}

			lnRetVal = this.SendAndReadResponse("getData", "64" + "\t" + lnVatNumber.ToString(), out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			int lnExpenseCount = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[0]);
			decimal lnExpenseAmount = 0;
			if (lnExpenseCount > 0)
			{
				lnRetVal = this.SendAndReadResponse("getData", "13" + "\t" + lnVatNumber.ToString(), out lsRetBuffer);
				if (lnRetVal != CE_OK)
					return lnRetVal;
				lnExpenseAmount = decimal.Parse(lsRetBuffer.Split(new char[]{'\t'})[0], info1);
			}

			lnCounters = lnPaymentCount + lnExpenseCount;
			lnSale = lnPaymentAmount + lnExpenseAmount;
			return CE_OK;
		}



		/// <summary>
		/// The counter and the totalizer are read with different ids, 5 and 7. The methods for 16
		/// and 18 use one id for both reads.
		/// </summary>
		private int ReadDrawerCounter5(out int lnCounters, out decimal lnSale)
		{
			lnCounters = 0;
			lnSale = 0;

			int lnRetVal;
			string lsRetBuffer;

			lnRetVal = this.SendAndReadResponse("getCounter", "1\t0\t5", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			lnCounters = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[0]);
			
			lnRetVal = this.SendAndReadResponse("getTotalizer", "1\t0\t7", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			System.Globalization.NumberFormatInfo info1 = new System.Globalization.NumberFormatInfo();
			info1.NumberDecimalSeparator = ".";
			lnSale = decimal.Parse(lsRetBuffer.Split(new char[]{'\t'})[0], info1);
			
			return CE_OK;
		}



		private int ReadDrawerCounter16(out int lnCounters, out decimal lnSale)
		{
			lnCounters = 0;
			lnSale = 0;

			int lnRetVal;
			string lsRetBuffer;

			lnRetVal = this.SendAndReadResponse("getCounter", "1\t0\t16", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			lnCounters = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[0]);
			
			lnRetVal = this.SendAndReadResponse("getTotalizer", "1\t0\t16", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			System.Globalization.NumberFormatInfo info1 = new System.Globalization.NumberFormatInfo();
			info1.NumberDecimalSeparator = ".";
			lnSale = decimal.Parse(lsRetBuffer.Split(new char[]{'\t'})[0], info1);

			return CE_OK;
		}



		private int ReadDrawerCounter18(out int lnCounters, out decimal lnSale)
		{
			lnCounters = 0;
			lnSale = 0;

			int lnRetVal;
			string lsRetBuffer;

			lnRetVal = this.SendAndReadResponse("getCounter", "1\t0\t18", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			lnCounters = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[0]);
			
			lnRetVal = this.SendAndReadResponse("getTotalizer", "1\t0\t18", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			System.Globalization.NumberFormatInfo info1 = new System.Globalization.NumberFormatInfo();
			info1.NumberDecimalSeparator = ".";
			lnSale = decimal.Parse(lsRetBuffer.Split(new char[]{'\t'})[0], info1);
			
			return CE_OK;
		}



		/// <summary>
		/// Dates are sent as ddMMyyyy with "0000" added for the start and "2359" for the end, so
		/// whole days are covered and the time parts of the inputs are ignored.
		/// </summary>
		private int PrintReportByDate(DateTime ldtDateFrom, DateTime ldtDateTo)
		{
			int lnRetVal;
			string lsRetBuffer;

			//
			string lsDateFrom = ldtDateFrom.ToString("ddMMyyyy") + "0000";
			string lsDateTo = ldtDateTo.ToString("ddMMyyyy") + "2359";

			lnRetVal = this.SendAndReadResponse("printReport", "2\t2\t" + lsDateFrom + "\t" + lsDateTo, out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			return CE_OK;
		}



		/// <summary>
		/// Maps "A" to "G" onto 1 to 7, the inverse of A_ASCII plus an index. Lowercase, other text
		/// and null all fall to the default case and give 0.
		/// </summary>
		public int VatLetterToIndex(string lsVatIndex)
		{
			switch (lsVatIndex)
			{
				case "A":
				{
					return 1;
				}
				case "B" :
				{
					return 2;
				}
				case "C" :
				{
					return 3;
				}
				case "D" :
				{
					return 4;
				}
				case "E" :
				{
					return 5;
				}
				case "F" :
				{
					return 6;
				}
				case "G" :
				{
					return 7;
				}
				default : return 0;
			} // endswitch !!
		}



		// 	<summary>
		//  vole_ObtainPrinterDataDailySalesPaymentValue !
		// /summary>

		private int ReadDailyTotal(out decimal lnDailyPrice)
		{
			// getData 3 0, field 0, parsed with "." as the decimal separator. The value stays 0
			// when the command fails.
			lnDailyPrice = 0;

			int lnRetVal;
			string lsRetBuffer;

			lnRetVal = this.SendAndReadResponse("getData", "3\t0", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			System.Globalization.NumberFormatInfo info1 = new System.Globalization.NumberFormatInfo();
			info1.NumberDecimalSeparator = ".";

			lnDailyPrice = decimal.Parse(lsRetBuffer.Split(new char[]{'\t'})[0], info1);
			
			//
			return CE_OK;
		}



		/// <summary>
		/// Field 0 of getData 33 0. BuildFinancialSummary prints it under the header lines.
		/// </summary>
		public int ReadSerialNumber(out string lsCashierName)
		{
			lsCashierName = string.Empty;

			int lnRetVal;
			string lsRetBuffer;

			//
			lnRetVal = this.SendAndReadResponse("getData", "33\t0", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			lsCashierName = lsRetBuffer.Split(new char[]{'\t'})[0];

			return CE_OK;
		}



		/// <summary>
		/// Field 0 of getData 32 0. BuildFinancialSummary prints it under the timestamp.
		/// </summary>
		public int ReadDeviceCode(out string lsSerialNumber)
		{
			lsSerialNumber = string.Empty;

			int lnRetVal;
			string lsRetBuffer;

			//
			lnRetVal = this.SendAndReadResponse("getData", "32\t0", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			lsSerialNumber = lsRetBuffer.Split(new char[]{'\t'})[0];

			return CE_OK;
		}



		/// <summary>
		/// Sends the same getData 46 0 as LoadReceiptCount, but returns the value through the out
		/// parameter instead of storing it in rnDoneReceiptsInDay.
		/// </summary>
		public int ReadReceiptCount(out int lnNumberOfClosuresDone)
		{
			lnNumberOfClosuresDone = 0;

			int lnRetVal;
			string lsRetBuffer;

			//
			lnRetVal = this.SendAndReadResponse("getData", "46\t0", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			lnNumberOfClosuresDone = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[0]);

			return CE_OK;
		}



		/// <summary>
		/// Overwrites rnStatusDailyHistoryCount only when the command succeeds. Non-numeric text
		/// throws FormatException. Callers check separately for a negative count.
		/// </summary>
		public int LoadDailyClosureCount()
		{
			int lnRetVal;
			string lsRetBuffer;

			//
			lnRetVal = this.SendAndReadResponse("getData", "75\t0", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			rnStatusDailyHistoryCount = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[0]);
			
			//
			return CE_OK;
		}



		public int LoadReceiptCount()
		{
			// Zeroed first, so a failed command leaves 0; RunSpecialFeature then rejects only
			// negative values.
			rnDoneReceiptsInDay = 0;

			int lnRetVal;
			string lsRetBuffer;

			//
			lnRetVal = this.SendAndReadResponse("getData", "46\t0", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			rnDoneReceiptsInDay = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[0]);
			
			//
			return CE_OK;
		}



		public int LoadDepositCount()
		{
			rnDepositCount = 0;

			int lnRetVal;
			string lsRetBuffer;

			//
			lnRetVal = this.SendAndReadResponse("getData", "41\t0", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			rnDepositCount = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[0]);
			
			//
			return CE_OK;
		}



		public int LoadWithdrawalCount()
		{
			rnWithdrawalCount = 0;

			int lnRetVal;
			string lsRetBuffer;

			//
			lnRetVal = this.SendAndReadResponse("getData", "42\t0", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			rnWithdrawalCount = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[0]);
			
			//
			return CE_OK;
		}



		public int LoadInvoiceCount()
		{
			rnInvoiceCount = 0;

			int lnRetVal;
			string lsRetBuffer;

			//
			lnRetVal = this.SendAndReadResponse("getData", "50\t0", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			rnInvoiceCount = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[0]);
			
			//
			return CE_OK;
		}



		// 	<summary>
		//  vole_EFoxStatus2String !
		// /summary>

		public string GetStatusDescription(int p)
		{
			// Maps the four negative codes and states 1 to 8 to text. Any other value gives an
			// empty string, which the open methods then log as an empty description.
			switch(p) 
			{
				case ENUM_PAPER_COVER_IS_OPEN : return "Fiškálna tlačiareň signalizuje, že tlačiareň účteniek má otvorený kryt.";
				case ENUM_EJ_LOW_MARGIN : return "Fiškálna tlačiareň signalizuje, že tlačiareň účteniek sa blíži do stavu, keď nebude obsahovať žiaden papier.";
				case ENUM_OUT_OF_PAPER : return "Fiškálna tlačiareň signalizuje, že v tlačiarni účteniek chýba papier.";
				case ENUM_NEED_FISCAL_CLOSURE_DAILY : return "Je potrebné vykonať dennú finančnú uzávierku.";
				case PS_READY : return "Fiškálna tlačiareň sa nachádza v základnom stave."; // OK !!
				case PS_SALE :
					return "Fiškálna tlačiareň práve spracováva položky fiškálnej účtenky ";
				case PS_SALE_PARI_SOLVED : return "Fiškálna tlačiareň už akceptovala najmenej jednu platbu, ale celý totál nákupu ešte nebol úplne splatený.";
				case PS_SALE_SUBTOTAL : return "Fiškálna tlačiareň už skompletizovala fiškálnu účtenku a akceptuje už len nefiškálny text alebo ukončenie fiškálnej účtenky.";
				case PS_NON_FISCAL : 
					return "Fiškálna tlačiareň práve spracováva nefiškálnu účtenku.";
				case PS_REPORT :
					return "Fiškálna tlačiareň práve spracováva jednu z možných uzávierok.";
				case UNKNOWN_1 : return "Fiškálna tlačiareň narazila na nenávratný hardvérový problém a pre opustenie tohto stavu musí byť kontaktovaný autorizovaný servisný technik.";
				case UNKNOWN_2 : return "Bol odštartovaný nejaký asynchrónny proces, ktorý beží na pozadí.";
				default : return "";
			}
		}



		// 	<summary>
		//  vole_ResetDevice !
		// /summary>

		public int ResetDevice()
		{
			// Public entry to ResetPrinter, which sends resetPrinter and then sets the default
			// font.
			return ResetPrinter();
		}



		// 	<summary>
		//  vole_setDate !!
		// /summary>

		public int SetPrinterDate(DateTime ldtDate)
		{
			string lsRetBuffer;
			// Builds ddMMyyyyHHmm, 12 characters for four-digit years. Day, month, hour and minute
			// are zero-padded; the year is not padded.
			String lsDateTime = ldtDate.Day.ToString("00") + ldtDate.Month.ToString("00") + ldtDate.Year.ToString() + ldtDate.Hour.ToString("00") + ldtDate.Minute.ToString("00");
			int lnRetVal = this.SendAndReadResponse("setDate", lsDateTime, out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			return CE_OK;
		}



		public int ReadDateTime(byte lnDateType, out DateTime ldtDateResult)
		{
			ldtDateResult = DateTime.Now;
			string lsRetBuffer;
			// The byte selects which date getDate returns. This class uses 4 and 6.
			int lnRetVal = this.SendAndReadResponse("getDate", lnDateType.ToString(), out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			// Only the first 12 characters of field 1 are parsed as ddMMyyyyHHmm. A parse failure
			// sets DateTime.MinValue and still returns CE_OK. A field shorter than 12 characters
			// throws ArgumentOutOfRangeException.
			DateTime.TryParseExact(lsRetBuffer.Split(new char[]{'\t'})[1].Substring(0, 12), "ddMMyyyyHHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out ldtDateResult);

			return CE_OK;
		}



		/// <summary>
		/// Reads getProperty 46 and 47 in turn, taking field 1 of each. If the second read fails,
		/// the first count is already stored.
		/// </summary>
		public int LoadReceiptCounts()
		{
			string lsRetBuffer;
			int lnRetVal = this.SendAndReadResponse("getProperty", "46", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			rnSalesReceiptCount = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[1]);

			lnRetVal = this.SendAndReadResponse("getProperty", "47", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			rnRefundReceiptCount = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[1]);
			
			return CE_OK;
		}



		/// <summary>
		/// Same pattern with getProperty 48 and 49, for the total sales and total refund counts.
		/// </summary>
		public int LoadSalesCounts()
		{
			string lsRetBuffer;
			int lnRetVal = this.SendAndReadResponse("getProperty", "48", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			rnTotalSalesCount = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[1]);

			lnRetVal = this.SendAndReadResponse("getProperty", "49", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			rnTotalRefundsCount = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[1]);
			
			return CE_OK;
		}



		// 	<summary>
		//  vole_exportJournalB !!!
		// /summary>

		public int ExportBinaryJournal()
		{
			// Type "2" matches JOURNAL_BINARY. PrintDailyReport calls this after a Z report and
			// clears the binary journal only when this succeeds.
			string szBuffer;
			int lnRetVal = SendAndReadResponse("exportJournal", "2", out szBuffer); // binary file "2"
			if (lnRetVal != CE_OK)
				return lnRetVal;
			
			return CE_OK;
		}



		// 	<summary>
		//  vole_clearJournalB !!!
		// /summary>

		public int ClearBinaryJournal()
		{
			// Clears the binary journal. PrintDailyReport calls it only after ExportBinaryJournal
			// succeeded.
			string szBuffer;
			int lnRetVal = SendAndReadResponse("clearJournal", "2", out szBuffer); // binary file "2"
			if (lnRetVal != CE_OK)
				return lnRetVal;
			
			return CE_OK;
		}



		// 	<summary>
		//  vole_exportJournalX !!!
		// /summary>

		public int ExportTextJournal()
		{
			// Type "1" matches JOURNAL_TXT. PrintDailyReport exports this journal before the
			// binary one.
			string szBuffer;
			int lnRetVal = SendAndReadResponse("exportJournal", "1", out szBuffer); // text file "1"
			if (lnRetVal != CE_OK)
				return lnRetVal;
			
			return CE_OK;
		}



		// 	<summary>
		//  vole_clearJournalX !!!
		// /summary>

		public int ClearTextJournal()
		{
			string szBuffer;
			int lnRetVal = SendAndReadResponse("clearJournal", "1", out szBuffer); // text file "1"
			if (lnRetVal != CE_OK)
				return lnRetVal;
			
			return CE_OK;
		}



		/// <summary>
		/// Appends "\n" to each reply. RetrieveJournalContent joins the lines as they are;
		/// ReadJournalRange drops the first two characters and turns "\n" into Environment.NewLine.
		/// </summary>
		private int RetrieveJournalLine(int lnBlocNumber, int lnIndex, out string sBuffer)
		{
			sBuffer = string.Empty;
			int lnRetVal;
			string lsRetBuffer;
			
			lnRetVal = this.SendAndReadResponse("getJournalLine", lnBlocNumber.ToString() + "\t" + lnIndex.ToString(), out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			
			sBuffer = lsRetBuffer + "\n";
			return CE_OK;
		}



		private int GetJournalStorageInfo(int lnType, out int lnNumOfBlocs, out int lnSizeOfEachBlock)
		{
			lnNumOfBlocs = 0;
			lnSizeOfEachBlock = 0;
			
			int lnRetVal;
			string lsRetBuffer;
			
			// The reply gives the block count in field 0 and a second number in field 1.
			// OpenFromConfig stores that second number as rnLinesCount.
			lnRetVal = this.SendAndReadResponse("getJournalStorageInfo", lnType.ToString(), out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			
			lnNumOfBlocs = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[0]);
			lnSizeOfEachBlock = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[1]);

			return CE_OK;
		}



		private int GetBusinessDayJournalInfo(int lnType, int lnFrom, out int lnNumberOfBlocs, out int lnFirstBlocIndex, out int lnLastBlocIndex, out string lsTime, out int lnLastBusinessDayNumber)
		{
			lnNumberOfBlocs = 0;
			lnFirstBlocIndex = 0;
			lnLastBlocIndex = 0;
			lsTime = string.Empty;
			lnLastBusinessDayNumber = 0;

			int lnRetVal;
			string lsRetBuffer;
			
			lnRetVal = this.SendAndReadResponse("getBusinessDayJournalInfo", lnType.ToString() + "\t" + lnFrom.ToString(), out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			
			// The reply fields are: block count, first line index, last line index, a time text,
			// and a last business day number.
			lnNumberOfBlocs = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[0]);
			lnFirstBlocIndex = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[1]);
			lnLastBlocIndex = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[2]);
			lsTime = lsRetBuffer.Split(new char[]{'\t'})[3];
			lnLastBusinessDayNumber = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[4]);
			
			return CE_OK;
		}



		private int RetrieveJournalContent(int nType, int nFrom, out string sFileName, out StringBuilder sBuffer, int nBlckSize)
		{
			sFileName = string.Empty;
			sBuffer = new StringBuilder();
			
			int lnRetVal;
			int lnNumberOfBlocs = 0;
			int lnFirstBlocIndex = 0;
			int lastBloc = 0;
			string lsTime = string.Empty;
			int lnLastBusinessDayNumber = 0;

			lnRetVal = GetBusinessDayJournalInfo(nType, nFrom, out lnNumberOfBlocs, out lnFirstBlocIndex, out lastBloc, out lsTime, out lnLastBusinessDayNumber);

			if (lnRetVal != CE_OK)
				return lnRetVal;
				
			//File name
			if (nType == JOURNAL_TXT)
			{
				// The name reorders lsTime's first eight characters from ddMMyyyy to yyyyMMdd and
				// adds the day number padded to five digits, so day 42 becomes "-(00042)". A time
				// text shorter than eight characters throws ArgumentOutOfRangeException.
				sFileName = "txt-" + lsTime.Substring(4, 4) + lsTime.Substring(2, 2) + lsTime.Substring(0, 2) + "-(" + lnLastBusinessDayNumber.ToString("00000") + ")";
			}
			else if (nType == JOURNAL_BINARY)
			{
				sFileName = "bin-" + lsTime.Substring(4, 4) + lsTime.Substring(2, 2) + lsTime.Substring(0, 2) + "-(" + lnLastBusinessDayNumber.ToString("00000") + ")";
			}
			else 
				return X24_ERROR_INVALID_PARAMETER;
			
			// Fetches journal lines from the first index to the last, inclusive. The first failure
			// returns its code, and ExportJournalToFolder then writes nothing for that block.
			for (int index = lnFirstBlocIndex; index <= lastBloc; ++index)
			{
				string sJournalLine = string.Empty;
				lnRetVal = RetrieveJournalLine(nType, index, out sJournalLine);
				if (lnRetVal != CE_OK)
					return lnRetVal;

				sBuffer.Append(sJournalLine);
			}
			return CE_OK;
		}



		public int ExportJournalToFolder(int lnType, string lsPathWhereToSave)
		{
			int lnRetVal;
			int lnNumberOfBlocs = 0;
			int lnSizeOfEachBlock = 0;

			// Each block number from 1 to the stored count is passed to RetrieveJournalContent as
			// its nFrom and gives one file.
			lnRetVal = this.GetJournalStorageInfo(lnType, out lnNumberOfBlocs, out lnSizeOfEachBlock);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			// With no blocks, nothing is written and CE_OK is returned.
			if (lnNumberOfBlocs > 0)
			{
				for (int lnIndex = 1; lnIndex <= lnNumberOfBlocs; ++lnIndex)
				{
					string lsFileName = string.Empty;
					StringBuilder sbJournalContent;
					
					lnRetVal = this.RetrieveJournalContent(lnType, lnIndex, out lsFileName, out sbJournalContent, lnSizeOfEachBlock);
					if (lnRetVal != CE_OK)
						return lnRetVal;
					
					StreamWriter sw;
					string path = System.IO.Path.Combine(lsPathWhereToSave, lsFileName);

					// ak adresar neexistuje tak ho vytvor !
					if (!Directory.Exists(lsPathWhereToSave))
					{
						// If the folder cannot be created, the error is swallowed, and the write
						// below then fails silently too.
						try 
						{ 
							Directory.CreateDirectory(lsPathWhereToSave); 
						} 
						catch 
						{ 
						} 
					}
						
					// Existing files are never overwritten: if the name is taken, "_1", "_2" and
					// so on are appended until a free name is found. The names have no extension.
					int nArc = 1;
					while ((File.Exists(path)))
					{
						path = System.IO.Path.Combine(lsPathWhereToSave, lsFileName+ "_" + nArc);
						nArc++;
					}
					
					try
					{
						// Written with Encoding.Default, the system's default encoding. Exceptions
						// while writing are swallowed, so the method still returns CE_OK.
						sw = new System.IO.StreamWriter(path, false, Encoding.Default);
						
						sw.Write(sbJournalContent);

						if (sw != null)
						{
							sw.Close();
							sw.Dispose();
							sw = null;
						}
					}
					catch 
					{ 
					}
				}
			}
			return CE_OK;
		}



		public int ReadJournalRange(int lnFrom, int lnTo, out string lasLines)
		{
			int lnRetVal;
			
			string lsAllDataFromBuffers = string.Empty;

			lasLines = string.Empty;

			// Reads text journal lines from lnFrom to lnTo inclusive. If lnFrom is greater than
			// lnTo, the result is empty and CE_OK is returned.
			for (int li = lnFrom; li <= lnTo; li++)
			{
				string lsBuffer = string.Empty;
				lnRetVal = this.RetrieveJournalLine(JOURNAL_TXT, li, out lsBuffer);
				if (lnRetVal != CE_OK)
					return lnRetVal;
				// The first two characters of each line are dropped, so a reply shorter than two
				// characters throws ArgumentOutOfRangeException.
				lsAllDataFromBuffers += lsBuffer.Substring(2).Replace("\n", Environment.NewLine);
			}

			lasLines = lsAllDataFromBuffers;
			
			return CE_OK;
		}



		public int GetProgress(out int lnValue)
		{
			lnValue = -1;
			int lnRetVal;
			string lsRetBuffer;

			lnRetVal = this.SendAndReadResponse("obtainProgress", "", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			try
			{
				// Field 0 is converted with Convert.ToInt32. Non-numeric text returns CE_NOT_OK
				// and leaves lnValue at -1.
				lnValue = Convert.ToInt32(lsRetBuffer.Split(new char[]{'\t'})[0]);
			}
			catch
			{
				return CE_NOT_OK;
			}
			
			return CE_OK;
		}



		public int ToScaledInt(decimal lnValue, int lnDecimalNumber)
		{
			// Multiplies by 10 to the given power and truncates toward zero: 12.345m with 2 gives
			// 1234, and -1.239m with 2 gives -123. A result outside the int range throws
			// OverflowException.
			return (int)(lnValue * (decimal)Math.Pow(10, lnDecimalNumber));
		}



		public string FormatRate(decimal lnValue)
		{
			// Always four decimals with "." as the separator, whatever the thread culture: 12.5m
			// gives "12.5000" and -3m gives "-3.0000".
			return lnValue.ToString("0.0000", CultureInfo.InvariantCulture);
		}



		public int ReadLinkTransferTime(out string lsValue)
		{
			lsValue = string.Empty;
			
			int lnRetVal;
			StringBuilder szStr = new StringBuilder(2048);
			// Passes 0 instead of the connection handle. Only a negative result is an error; the
			// value text is whatever the library wrote into the buffer.
			lnRetVal = GetConfigValue(0, "link_transfer_time", szStr, szStr.Capacity);
			if (lnRetVal < 0)
				return lnRetVal;
			
			lsValue = szStr.ToString();
			return CE_OK;
		}



		public int SetLinkTransferTime(string lsValue)
		{
			// Also passes 0 instead of the connection handle, and only a negative result counts as
			// an error. The extend_response_time pair below follows the same pattern.
			int lnRetVal = SetConfigValue(0, "link_transfer_time", lsValue);
			if (lnRetVal < 0)
				return lnRetVal;
			
			return CE_OK;
		}



		public int ReadExtendResponseTime(out string lsValue)
		{
			lsValue = string.Empty;
			
			int lnRetVal;
			StringBuilder szStr = new StringBuilder(2048);
			lnRetVal = GetConfigValue(0, "extend_response_time", szStr, szStr.Capacity);
			if (lnRetVal < 0)
				return lnRetVal;
			
			lsValue = szStr.ToString();
			return CE_OK;
		}



		public int SetExtendResponseTime(string lsValue)
		{
			int lnRetVal = SetConfigValue(0, "extend_response_time", lsValue);
			if (lnRetVal < 0)
				return lnRetVal;

			return CE_OK;
		}



		private int LoadPaymentLookupSetting()
		{
			int lnRetVal;
			string lsRetBuffer;
			lnRetVal = this.SendAndReadResponse("getProperty", "35", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			// "0" turns the lookup off, and "1" turns it on and reloads the names. Any other value
			// returns CE_NOT_OK and leaves the previous setting, which stops OpenFromConfig and
			// Open.
			string lsValue = lsRetBuffer.Split(new char[]{'\t'})[1];
			if (lsValue == "0")
			{
				rbPayment3WithNegativeValue = false;
			}
			else
			{
				if (lsValue == "1")
				{
					rbPayment3WithNegativeValue = true;
					lnRetVal = LoadPaymentTypeNames();

					if (lnRetVal != CE_OK)
						return lnRetVal;
				}
				else
				{
					return CE_NOT_OK;
				} // end
			}

			return CE_OK;
		}



		public string PassThrough(string lsString)
		{
			return lsString;
		}


		public int MapPaymentType(string str_0)
		{
			int cislicka;

			if (rbPayment3WithNegativeValue == true)
			{
				// Returns the first index from 1 to the payment count whose name matches str_0 in
				// a culture-sensitive, case-sensitive comparison; if "Card" is stored at index 2,
				// "Card" gives 2. With no match it returns MAX_PAYMENT_INDEX. With lookup off it
				// always returns 0.
				for (cislicka=1; cislicka<=rnNUMBER_OF_PAYMENTS; cislicka++)
				{
					if (string.Compare(gasPaymentsTexty_10[cislicka], str_0) == 0)
					{
						return cislicka;
					}
				}
				
				return MAX_PAYMENT_INDEX;
			}
			else
			{
				return 0;
			}
		}



		private int LoadPaymentTypeNames()
		{
			//
			int lnRetVal;
			string lsRetBuffer;
			lnRetVal = this.SendAndReadResponse("getProperty", "36", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			// Sets the count before the loop, so after a failure part-way the count can exceed the
			// number of names actually reloaded.
			rnNUMBER_OF_PAYMENTS = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[1]);

			for (int lnCislicka=1; lnCislicka<=rnNUMBER_OF_PAYMENTS; lnCislicka++)
			{
				lnRetVal = this.SendAndReadResponse("getData", "26" + "\t" + lnCislicka.ToString(), out lsRetBuffer);
				if (lnRetVal != CE_OK)
					return lnRetVal;

				// The name is field 0 of getData 26. Slots above the new count keep whatever names
				// they had before.
				gasPaymentsTexty_10[lnCislicka] = lsRetBuffer.Split(new char[]{'\t'})[0];
			}

			return CE_OK;
		}



		public int FindStandardVatEntry(out int lnConfiguration)
		{
			lnConfiguration = 0;

			string lsRetBuffer;
			for (int lnVatIndex = 1; lnVatIndex <= 7; lnVatIndex++)
			{
				int lnRetVal = this.SendAndReadResponse("getVatEntry", lnVatIndex.ToString(), out lsRetBuffer);
				if (lnRetVal != CE_OK)
					return lnRetVal;

				// Scans VAT entries 1 to 7 and takes the first one with type "1" whose rate text
				// is exactly "20.0000". Its field 0 is returned as the configuration number. If
				// none matches, the result is 0 with CE_OK.
				if (lsRetBuffer.Split(new char[]{'\t'})[1] == "1" && lsRetBuffer.Split(new char[]{'\t'})[2] == "20.0000")
				{
					lnConfiguration = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[0]);
					return CE_OK;
				}
			}
			return CE_OK;
		}



		public int FindReducedVatEntry(out int lnConfiguration)
		{
			lnConfiguration = 0;

			string lsRetBuffer;
			for (int lnVatIndex = 1; lnVatIndex <= 7; lnVatIndex++)
			{
				int lnRetVal = this.SendAndReadResponse("getVatEntry", lnVatIndex.ToString(), out lsRetBuffer);
				if (lnRetVal != CE_OK)
					return lnRetVal;

				// Same scan as FindStandardVatEntry, for the rate text "10.0000".
				if (lsRetBuffer.Split(new char[]{'\t'})[1] == "1" && lsRetBuffer.Split(new char[]{'\t'})[2] == "10.0000")
				{
					lnConfiguration = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[0]);
					return CE_OK;
				}
			}
			return CE_OK;
		}



		public int FindZeroVatEntry(out int lnConfiguration)
		{
			lnConfiguration = 0;
		
			string lsRetBuffer;
			for (int lnVatIndex = 1; lnVatIndex <= 7; lnVatIndex++)
			{
				int lnRetVal = this.SendAndReadResponse("getVatEntry", lnVatIndex.ToString(), out lsRetBuffer);
				if (lnRetVal != CE_OK)
					return lnRetVal;

				// Same scan, for the rate text "0.0000".
				if (lsRetBuffer.Split(new char[]{'\t'})[1] == "1" && lsRetBuffer.Split(new char[]{'\t'})[2] == "0.0000")
				{
					lnConfiguration = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[0]);
					return CE_OK;
				}
			}
		
			return CE_OK;
		}



		public int FindInvoiceVatEntry(out int lnConfiguration)
		{
			lnConfiguration = 0;
		
			string lsRetBuffer;
			for (int lnVatIndex = 1; lnVatIndex <= 7; lnVatIndex++)
			{
				int lnRetVal = this.SendAndReadResponse("getVatEntry", lnVatIndex.ToString(), out lsRetBuffer);
				if (lnRetVal != CE_OK)
					return lnRetVal;

				// Matches the first entry of type "5", whatever its rate.
				if (lsRetBuffer.Split(new char[]{'\t'})[1] == "5")
				{
					lnConfiguration = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[0]);
					return CE_OK;
				}
			}
		
			return CE_OK;
		}



		public int ReadTotalizerOne(int lnVatIndexForOperations, out decimal lnValue)
		{
			lnValue = 0;
			
			int lnRetVal;
			string lsRetBuffer;
			// Totalizer 1 for one VAT index; index 0 is used for the total row.
			// BuildVatSummaryLine right-aligns this value at column 42.
			lnRetVal = this.SendAndReadResponse("getTotalizer", "1" + "\t" + lnVatIndexForOperations.ToString() + "\t" + "1", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			System.Globalization.NumberFormatInfo info1 = new System.Globalization.NumberFormatInfo();
			info1.NumberDecimalSeparator = ".";

			lnValue = decimal.Parse(lsRetBuffer.Split(new char[]{'\t'})[0], info1);
			
			//
			return CE_OK;
		}



		public int ReadTotalizer15(int lnVatIndexForOperations, out decimal lnValue)
		{
			lnValue = 0;
			
			int lnRetVal;
			string lsRetBuffer;
			// Totalizer 15 for one VAT index. BuildVatSummaryLine right-aligns this value at
			// column 25.
			lnRetVal = this.SendAndReadResponse("getTotalizer", "1" + "\t" + lnVatIndexForOperations.ToString() + "\t" + "15", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			System.Globalization.NumberFormatInfo info1 = new System.Globalization.NumberFormatInfo();
			info1.NumberDecimalSeparator = ".";

			lnValue = decimal.Parse(lsRetBuffer.Split(new char[]{'\t'})[0], info1);
			
			//
			return CE_OK;
		}



		public int ReadPaymentSum(int lnVatIndexForOperations, out decimal lnValue)
		{
			lnValue = 0;
			
			int lnRetVal;
			string lsRetBuffer;
			// Adds the getData 11 and 13 amounts without first reading their counts, unlike
			// ReadPaymentTypeInfo.
			lnRetVal = this.SendAndReadResponse("getData", "11" + "\t" + lnVatIndexForOperations.ToString(), out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			System.Globalization.NumberFormatInfo info1 = new System.Globalization.NumberFormatInfo();
			info1.NumberDecimalSeparator = ".";

			lnValue = decimal.Parse(lsRetBuffer.Split(new char[]{'\t'})[0], info1);
			
			lnRetVal = this.SendAndReadResponse("getData", "13" + "\t" + lnVatIndexForOperations.ToString(), out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			lnValue = lnValue + decimal.Parse(lsRetBuffer.Split(new char[]{'\t'})[0], info1);
			
			//
			return CE_OK;
		}



		private int LoadVatRateLabels()
		{
			for (int lnVatIndex = 1; lnVatIndex <= 7; lnVatIndex++)
			{
				//
				int lnRetVal;
				string lsRetBuffer;
				lnRetVal = this.SendAndReadResponse("getVatEntry", lnVatIndex.ToString(), out lsRetBuffer);
				if (lnRetVal != CE_OK)
					return lnRetVal;

				// Field 1 is the entry type: "1" builds a rate label, "2" to "4" give an empty
				// label, "5" gives an invoice label, and any other type leaves the slot unchanged.
				String lsValues = lsRetBuffer.Split(new char[]{'\t'})[1];

				if (lsValues == "1")
				{
					//
					try
					{
						// The last five characters of the rate text are cut off before converting,
						// so "20.0000" becomes 20 and the label reads "[A] 20% (normálna)" for
						// index 1. If the cut text is not an integer, or the text is shorter than
						// five characters, the catch uses the full rate text instead.
						gasDailyHistoryCountForVatType_15[lnVatIndex] = "[" + ((char)(A_ASCII + lnVatIndex)) + "] " + Convert.ToInt32(lsRetBuffer.Split(new char[]{'\t'})[2].Substring(0, lsRetBuffer.Split(new char[]{'\t'})[2].Length - 5)) + "% (normálna)";
					}
					catch
					{
						gasDailyHistoryCountForVatType_15[lnVatIndex] = "[" + ((char)(A_ASCII + lnVatIndex)) + "] " + lsRetBuffer.Split(new char[]{'\t'})[2] + "% (normálna)";
					}
				} 
				else if (lsValues == "2")
				{
					gasDailyHistoryCountForVatType_15[lnVatIndex] = "";
				}
				else if (lsValues == "3")
				{
					gasDailyHistoryCountForVatType_15[lnVatIndex] = "";
				}
				else if (lsValues == "4")
				{
					gasDailyHistoryCountForVatType_15[lnVatIndex] = "";
				}
				else if (lsValues == "5")
				{
					// Invoice groups get only the letter, for example "[E] (faktúra)" for index 5.
					gasDailyHistoryCountForVatType_15[lnVatIndex] = "[" + ((char)(A_ASCII + lnVatIndex)) + "] (faktúra)";
				}
			}

			return CE_OK;
		}



		private int BuildVatSummaryLine(int lnVatIndex, out string lsText)
		{
			int lnRetVal;

			string lsRetBuffer;
			String lsZ_Number_Obrat = String.Empty;
			lsText = lsZ_Number_Obrat;

			// a) vycitame 'Obrat'
			decimal lnZ_Number_Obrat = 0;
			lnRetVal = this.ReadTotalizer15(lnVatIndex, out lnZ_Number_Obrat);
			if (lnRetVal != CE_OK)
				return lnRetVal;
			
			// b) vycitame 'DPH'
			decimal lnZ_Number_DPH = 0;
			lnRetVal = this.ReadTotalizerOne(lnVatIndex, out lnZ_Number_DPH);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			// Index 0 is labelled "Celkom". Groups of type "1" or "3" get their letter and rate
			// with two decimals, "B 10.00%" for index 2 and "10.0000". Type "5" gets "Faktúry".
			// Any other type gets no label before the numbers.
			if (lnVatIndex > 0)
			{
				lnRetVal = this.SendAndReadResponse("getVatEntry", lnVatIndex.ToString(), out lsRetBuffer);
				if (lnRetVal != CE_OK)
					return lnRetVal;
	
				String lsValuesForNazovSadzby = lsRetBuffer.Split(new char[]{'\t'})[1];
				
				if (lsValuesForNazovSadzby == "1" || lsValuesForNazovSadzby == "3")
				{
					try
					{
						// A rate text that does not convert falls back to the full text followed
						// by "%".
						lsZ_Number_Obrat = lsZ_Number_Obrat + ((char)(A_ASCII + lnVatIndex)) + " " + Convert.ToInt32(lsRetBuffer.Split(new char[]{'\t'})[2].Substring(0, lsRetBuffer.Split(new char[]{'\t'})[2].Length - 5)).ToString("0.00") + "%";
					}
					catch
					{
						lsZ_Number_Obrat = lsZ_Number_Obrat + ((char)(A_ASCII + lnVatIndex)) + " " + lsRetBuffer.Split(new char[]{'\t'})[2] + "%";
					}
				}
				else if (lsValuesForNazovSadzby == "5")
				{
					lsZ_Number_Obrat = lsZ_Number_Obrat + ((char)(A_ASCII + lnVatIndex)) + " Faktúry";
				}
			}
			else
			{
				lsZ_Number_Obrat += "Celkom";
			}
			
			//
			lsZ_Number_Obrat = lsZ_Number_Obrat.PadRight(25 - lnZ_Number_Obrat.ToString("0.00").Length) + lnZ_Number_Obrat.ToString("0.00");
			// The first padding ends the totalizer 15 value at column 25, and this one ends the
			// totalizer 1 value at column 42. For "B 10.00%" with 150.00 and 13.64, the label is
			// padded to 19 and the row to 37 before "13.64".
			lsZ_Number_Obrat = lsZ_Number_Obrat.PadRight(NUMBER_OF_CHARACTERS_PER_ROW - lnZ_Number_DPH.ToString("0.00").Length) + lnZ_Number_DPH.ToString("0.00");
			
			// v) uzavrieme to !
			lsText = lsZ_Number_Obrat;
			
			return CE_OK;
		}



		// vole_obtainPropertyCashierName !
		private int LoadCashierName()
		{
			//
			int lnRetVal;
			string lsRetBuffer;
			// Field 1 of getProperty 11 goes to rsOsobaNaPokladnici, which DeviceCode exposes.
			// rsCashierName is not touched.
			lnRetVal = this.SendAndReadResponse("getProperty", "11", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			rsOsobaNaPokladnici = lsRetBuffer.Split(new char[]{'\t'})[1];
			
			//
			return CE_OK;
		}



		// 	<summary>
		//  vole_obtainPropertyRegName !!!
		// /summary>

		private int LoadRegistrationName()
		{
			//
			int lnRetVal;
			string lsRetBuffer;
			// Field 0 of getData 31 0 goes to gsNameOfRegistration, which DeviceSerial exposes.
			lnRetVal = this.SendAndReadResponse("getData", "31" + "\t" + "0", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			gsNameOfRegistration = lsRetBuffer.Split(new char[]{'\t'})[0];
			
			//
			return CE_OK;
		}



		// 	<summary>
		//  vole_obtainPropertyLanguage !!!
		// /summary>

		private int LoadLanguage()
		{
			//
			int lnRetVal;
			string lsRetBuffer;
			// Field 1 of getProperty 8 goes to rsLanguageNumber, which CompanyIdentifier exposes.
			lnRetVal = this.SendAndReadResponse("getProperty", "8", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			rsLanguageNumber = lsRetBuffer.Split(new char[]{'\t'})[1];

			//
			return CE_OK;
		}



		// 	<summary>
		//  vole_obtainPropertyJournalBackup !!!
		// /summary>

		private int ReadJournalBackupInfo(out bool lbJournalBackupDone)
		{
			lbJournalBackupDone = false;

			//
			int lnRetVal;
			string lsRetBuffer;
			// The flag becomes true on success and on any error except 502, which leaves it false.
			// The error code is returned either way; OpenFromConfig does not check it.
			lnRetVal = this.SendAndReadResponse("getJournalBackupInfo", "1" + "\t" + "1" + "\t" + "1", out lsRetBuffer);
			if (lnRetVal != CE_OK)
			{
				if (lnRetVal == X24_ERROR_CODE_MEDIA_NOT_INSERTED)
				{
					return lnRetVal;
				} // endif
				
				lbJournalBackupDone = true;
				return lnRetVal;
			} // endif
			
			lbJournalBackupDone = true;
			
			return CE_OK;
		}



		// 	<summary>
		//  vole_obtainPropertySignBoldUnderline !!
		// /summary>

		private int ReadSignBoldUnderline(out bool lbSignBoldUnderline)
		{
			lbSignBoldUnderline = false;

			//
			int lnRetVal;
			string lsRetBuffer;
			// The property readers from here on share one rule: "0" gives false, "1" gives true,
			// and any other value returns CE_NOT_OK with false. They differ only in the property
			// number, here 12, then 50, 13 and 14.
			lnRetVal = this.SendAndReadResponse("getProperty", "12", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			string lsValue = lsRetBuffer.Split(new char[]{'\t'})[1];
			if (lsValue == "0")
			{
				lbSignBoldUnderline = false;
			}
			else
			{
				if (lsValue == "1")
				{
					lbSignBoldUnderline = true;
				} // end
				else
				{
					return CE_NOT_OK;
				}
			}

			return CE_OK;
		}



		// 	<summary>
		//  vole_obtainPropertyLargeBoldFont !
		// /summary>

		private int ReadLargeBoldFont(out bool lbLargeBoldFont)
		{
			lbLargeBoldFont = false;

			//
			int lnRetVal;
			string lsRetBuffer;
			lnRetVal = this.SendAndReadResponse("getProperty", "50", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			string lsValue = lsRetBuffer.Split(new char[]{'\t'})[1];
			if (lsValue == "0")
			{
				lbLargeBoldFont = false;
			}
			else
			{
				if (lsValue == "1")
				{
					lbLargeBoldFont = true;
				} // end
				else
				{
					return CE_NOT_OK;
				}
			}

			return CE_OK;
		}



		// 	<summary>
		//  vole_obtainPropertyPrintLogo !!!
		// /summary>

		private int ReadPrintLogo(out bool lbLogo)
		{
			lbLogo = false;

			//
			int lnRetVal;
			string lsRetBuffer;
			lnRetVal = this.SendAndReadResponse("getProperty", "13", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			string lsValue = lsRetBuffer.Split(new char[]{'\t'})[1];
			if (lsValue == "0")
			{
				lbLogo = false;
			}
			else
			{
				if (lsValue == "1")
				{
					lbLogo = true;
				} // end
				else
				{
					return CE_NOT_OK;
				}
			}
			return CE_OK;
		}



		// 	<summary>
		//  vole_obtainPropertyPrintLogotypValues !!!
		// /summary>

		private int ReadPrintLogotypValues(out bool lbLogotypValues)
		{
			lbLogotypValues = false;

			//
			int lnRetVal;
			string lsRetBuffer;
			lnRetVal = this.SendAndReadResponse("getProperty", "14", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			string lsValue = lsRetBuffer.Split(new char[]{'\t'})[1];
			if (lsValue == "0")
			{
				lbLogotypValues = false;
			}
			else
			{
				if (lsValue == "1")
				{
					lbLogotypValues = true;
				} // end
				else
				{
					return CE_NOT_OK;
				}
			}
			return CE_OK;
		}



		// 	<summary>
		//  vole_obtainPropertyRegDate !
		// /summary>

		public int GetDailyBalanceRequired(out bool lbRetVal)
		{
			lbRetVal = false;
			gdtRegistrationDate = DateTime.MinValue;

			//
			int lnRetVal;
			string lsRetBuffer;
			// Field 1 of getProperty 3: "0" means not registered and no closure is needed, "1"
			// leads to the date comparison below, and anything else returns CE_NOT_OK.
			lnRetVal = this.SendAndReadResponse("getProperty", "3", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			string lsValue = lsRetBuffer.Split(new char[]{'\t'})[1];
			if (lsValue == "0")
			{
				rbPrinterRegistrated = false;
				lbRetVal = false;
				return CE_OK; // NIE JE REGISTROVANA !!
			}
			else
			{
				if (lsValue == "1")
				{
					// The flag is set before the date reads, so a failing getDate leaves it true
					// while gdtRegistrationDate stays DateTime.MinValue.
					rbPrinterRegistrated = true;

					lnRetVal = this.SendAndReadResponse("getDate", "6", out lsRetBuffer);
					if (lnRetVal != CE_OK)
						return lnRetVal;

					DateTime ldtDate;
					lsValue = lsRetBuffer.Split(new char[]{'\t'})[1];
					// Only the first eight characters, ddMMyyyy, are parsed, so the time part is
					// ignored. Text that is too short or not a date throws out of the caller.
					ldtDate = DateTime.ParseExact(lsValue.Substring(0, 2) + "." + lsValue.Substring(2, 2) + "." + lsValue.Substring(4, 4), "dd.MM.yyyy", CultureInfo.InvariantCulture);
					gdtRegistrationDate = ldtDate; // reg. Date v formate dd.mm.yyyy !!

					lnRetVal = this.SendAndReadResponse("getDate", "4", out lsRetBuffer);
					if (lnRetVal != CE_OK)
						return lnRetVal;

					lsValue = lsRetBuffer.Split(new char[]{'\t'})[1];
					// A closure is needed when the getDate 4 date is later than the getDate 6
					// date. The same day gives false, and a later day gives true.
					if (DateTime.ParseExact(lsValue.Substring(0, 2) + "." + lsValue.Substring(2, 2) + "." + lsValue.Substring(4, 4), "dd.MM.yyyy", CultureInfo.InvariantCulture) > ldtDate)
					{
						lbRetVal = true;
						return CE_OK;
					} // endif
				} 
				else
				{
					return CE_NOT_OK;
				} // endelse

				lbRetVal = false;
				return CE_OK;
			} // endelse
		}



		// vole_ResetDevice
		private int ResetPrinter()
		{
			//
			string lsRetBuffer;
			int lnRetVal;
			
			// The reset must succeed; the font command that follows is sent, but its result is not
			// checked.
			lnRetVal = this.SendAndReadResponse("resetPrinter", "", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			lnRetVal = this.SetDefaultFont();

			return CE_OK;
		}



		private int SetDefaultFont()
		{
			string lsRetBuffer;
			// Sends fixed font attribute values. ResetPrinter, OpenFromConfig and Open all ignore
			// the result.
			int lnRetVal = this.SendAndReadResponse("setFontAttribute", "16\t0\t8", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			return CE_OK;
		}



		// 	<summary>
		//  vole_obtainPropertyStatus !!!
		// /summary>

		public int ReadStatus()
		{
			int lnRetVal;

			string lsRetBuffer;

			lnRetVal = this.SendAndReadResponse("getProperty", "1", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			// Like most readers here, this one indexes the Split result and parses it directly. A
			// reply that is too short or not numeric throws IndexOutOfRangeException or
			// FormatException out of the caller. Only PrintCopy, AdjustTotal and
			// RunSpecialFeature catch exceptions.
			rnDEVICE_STATUS = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[1]);

			return CE_OK;
		}



		// 	<summary>
		//  vole_inspectionRequest !!!
		// /summary>

		public int ReadServiceRequest(out int lnValue)
		{
			lnValue = 0;

			int lnRetVal;
			string lsRetBuffer;

			// Field 0 of getInspectionRequest 0, parsed as an int. Non-numeric text throws
			// FormatException.
			lnRetVal = this.SendAndReadResponse("getInspectionRequest", "0", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			lnValue = Int32.Parse(lsRetBuffer.Split(new char[]{'\t'})[0]);
			
			//
			return CE_OK;
		}



		// 	<summary>
		//  vole_affirmInspectionRequest !
		// /summary>

		public int AcknowledgeServiceRequest(int lnValue)
		{
			string lsRetBuffer;
			// Sends the given value back with affirmInspectionRequest.
			int lnRetVal = this.SendAndReadResponse("affirmInspectionRequest", lnValue.ToString(), out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			return CE_OK;
		}



		public int ReadFiscalIdentifier(out string lsValue)
		{
			lsValue = string.Empty;

			string lsRetBuffer;
			// Field 1 of getProperty 27. ReadErrorText's default case calls this.
			int lnRetVal = this.SendAndReadResponse("getProperty", "27", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			lsValue = lsRetBuffer.Split(new char[]{'\t'})[1];

			return CE_OK;
		}



		public int ReadDeviceVersion(out string lsValue)
		{
			lsValue = string.Empty;

			string lsRetBuffer;
			// Field 1 of getProperty 17. ReadErrorText's default case calls this too.
			int lnRetVal = this.SendAndReadResponse("getProperty", "17", out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			lsValue = lsRetBuffer.Split(new char[]{'\t'})[1];

			return CE_OK;
		}



		// 	<summary>
		//  vole_EFoxCode2Error !!!
		// /summary>

		public void ReadErrorText(int p, out string sErrorText)
		{
			string sText = string.Empty;
			
			// Positive codes come from the device, codes from -101 to -641 from the library, and
			// -20001 and -29000 to -29003 from this adapter. Zero gives empty text.
			switch(p)
			{
				case 0:
					break;
				case 106:
					sText = "Bola poslaná nesprávna hodnota jedného z parametrov.";
					break;
				case 108:
					sText = "Fiškálna tlačiareň je v režime OffLine.";
					break;
				case 109:
					sText = "Špecifikovaný objekt alebo údaj neexistuje.";
					break;
				case 111:
					sText = "Nastala chyba vnútorného zariadenia, ktorá neumožňuje, aby bol tlačený doklad riadne dokončený. Pre ďalšie zmysluplné pokračovanie v činnosti musí aplikácia zavolať príkaz resetPrintera potom môže tlač prerušeného dokladu zopakovať.";
					break;
				case 201:
					sText = "Kryt tlačiarne je otvorený.";
					break;
				case 203:
					sText = "V tlačiarni chýba papier.";
					break;
				case 207:
					sText = "Aktuálny stav fiškálnej tlačiarne nedovoľuje vykonanie tohto príkazu.";
					break;
				case 209:
					sText = "Fiškálna tlačiareň detekovala chybu obvodu reálneho času.";
					break;
				case 210:
					sText = "Kapacita záznamov daného typu vo fiškálnej tlačiareni zaplnená.";
					break;
				case 211:
					sText = "Fiškálna pamäť je odpojená.";
					break;
				case 213:
					sText = "Parameter množstva bol poslaný nesprávne.";
					break;
				case 214:
					sText = "Jeden z finančných parametrov bol poslaný nesprávne.";
					break;
				case 215:
					sText = "Popisný parameter bol poslaný nesprávne.";
					break;
				case 216:
					sText = "Príkaz by spôsobil prekročenie maximálnej hodnoty jedného nákupu.";
					break;
				case 217:
					sText = "Parameter označenia daňovej skupiny bol poslaný nesprávne (napr. je mimo rozsah 1 až NumVatRates).";
					break;
				case 218:
					sText = "Parameter jednotkovej ceny bol poslaný nesprávne.";
					break;
				case 219:
					sText = "Parameter dátumu bol poslaný nesprávne.";
					break;
				case 224:
					sText = "Pred vykonaním príkazu je potrebné vykonať dennú uzávierku.";
					break;
				case 225:
					sText = "Je potrebné potvrdiť aktivovanú požiadavku na servisný zásah alebo servisný zásah priamo vykonať.";
					break;
				case 291:
					sText = "Displej je odpojený.";
					break;
				case 292:
					sText = "Tlačiareň je odpojená.";
					break;
				case 293:
					sText = "Pri práci s fiškálnou pamäťou vznikla interná chyba.";
					break;
				case 294:
					sText = "Pri práci s displejom vznikla interná chyba.";
					break;
				case 295:
					sText = "Pri práci s tlačiarňou vznikla interná chyba.";
					break;
				case 296:
					sText = "Pri práci so žurnálmi vznikla interná chyba.";
					break;
				case 297:
					sText = "Interná chyba. Pri vykonávaní príkazu nastala nešpecifikovaná chyba.";
					break;
				case 301:
					sText = "Nie sú splnené požadované podmienky pre vykonanie tohto príkazu.";
					break;
				case 302:
					sText = "Fiškálna tlačiareň je v režime READ_ONLY, je potrebné vymeniť fiškálnu pamäť.";
					break;
				case 303:
					sText = "Fiškálna tlačiareň je fiskalizovaná, operáciu nemožno vykonať po fiskalizácii.";
					break;
				case 304:
					sText = "V pamäti bitmáp nie je dostatok priestoru na uloženie bitmapy.";
					break;
				case 321:
					sText = "Strihač papiera je v zlom stave.";
					break;
				case 401:
					sText = "Aspoň jeden z poslaných parametrov nespĺňa formálne požiadavky definované pre jeho dátový typ.";
					break;
				case 403:
					sText = "V správe bolo poslané niektoré pole príkazu navyše.";
					break;
				case 404:
					sText = "V správe nebolo poslané niektoré pole príkazu.";
					break;
				case 405:
					sText = "V správe nebol poslaný niektorý z povinných parametrov.";
					break;
				case 406:
					sText = "Neznámy príkaz.";
					break;
				case 501:
					sText = "Žurnál ešte nebol prečítaný.";
					break;
				case 502:
					sText = "Záložné médium (JBM) je z fiškálnej tlačiarne vybraté, alebo je poškodené prípadne je naformátované nekompatibilným formátom.";
					break;
				case 503:
					sText = "Kryt záložného média (JBM) je otvorený.";
					break;
				case 504:
					sText = "Nedostatok miesta pre uloženie žurnálu.";
					break;
				case 505:
					sText = "Export dát na záložné médium sa nepodaril.";
					break;
				case 901:
					sText = "Fiskálna účtenka je platná a započítaná do dennej uzávierky, ale vplyvom otvorenia krytu tlačiarne mohlo dôjsť k nedotlačeniu niektorých riadkov za fiskálnym logom.";
					break;
				case 902:
					sText = "Strihač papiera je v zlom stave, ale účtenka bola kompletne vytlačená.";
					break;
				case 903:
					sText = "Fiskálna účtenka je platná a započítaná do dennej uzávierky, ale vplyvom vonkajšieho zásahu alebo minutia sa papierovej pásky mohlo dôjsť k nedotlačeniu niektorých riadkov za fiskálnym logom.";
					break;
				case -101:
					sText = "Funkcia nie je podporovaná. Momentálne využité len pre ConnectTCP().";
					break;
				case -102:
					sText = "Vyskytla sa neznáma/neočakávaná chyba pri vytváraní spojenia.";
					break;
				case -103:
					sText = "Konfiguračná premenná nie je podporovaná.";
					break;
				case -104:
					sText = "Popis chyby nebol nájdený. Len pre čítanie zo zoznamu chýb ak popis pre danú chybu nebol nájdený.";
					break;
				case -105:
					sText = "Aplikácia bola zrušená, alebo došlo ku chybe komunikačného vlákna. Táto chyba by sa mala objaviť len ak dôjde k chybe v operačnom systéme.";
					break;
				case -106:
					sText = "Komunikácia bola prerušená užívateľom. Táto chyba sa objaví po zavolaní funkcie Abort().";
					break;
				case -107:
					sText = "Neplatný názov konfiguračnej premennej (nulový reťazec). Namiesto názvu konfiguračnej premennej bol zadaný neplatný parameter (napríklad 0).";
					break;
				case -108:
					sText = "Neplatná hodnota reťazca konfiguračnej premennej (nulový reťazec). Namiesto hodnoty premennej bol zadaný neplatný parameter (napríklad 0).";
					break;
				case -109:
					sText = "Nesprávna hodnota pre konfiguračnú premennú (nesprávny typ, alebo obsah dát). Napríklad ak je zadaný text namiesto čísla, alebo ak je zadaná hodnota mimo povoleného rozsahu hodnôt.";
					break;
				case -110:
					sText = "Konfiguračná premenná nemôže byť zmenená. Táto hodnota je len na čítanie.";
					break;
				case -111:
					sText = "Konfiguračná premenná môže byť použitá len pre aktívne spojenie s EFox-om. Napríklad nastavenie času trvania pre ďalší príkaz.";
					break;
				case -112:
					sText = "Konfiguračná premenná nemôže byť použitá len ako globálna (nepripojený EFox). Nastavenie je len globálne, alebo ho nie je možné meniť pre už vytvorené spojenie.";
					break;
				case -113:
					sText = "Hodnota konfiguračnej premennej je mimo povoleného rozsahu. Zadaná hodnota nie je v dovolenom rozsahu určenom pre dané nastavenie.";
					break;
				case -201:
					sText = "Bol prekročený maximálny počet súčasne aktívnych spojení. Nie je možné vytvoriť ďalšie spojenie s fiškálnou tlačiarňou.";
					break;
				case -202:
					sText = "Parameter f_hFPhandleje neplatný. Nie je vytvorené aktívne spojenie s fiškálnou tlačiarňou, ktoré by malo tento HANDLE identifikátor.";
					break;
				case -203:
					sText = "Zadaná komunikačná rýchlosť je chybná. Táto chyba je hlásená pri príliš nízkych komunikačných rýchlostiach.";
					break;
				case -204:
					sText = "Zadaná linková adresa zariadenia nie je podporovaná. Táto chyba je hlásená ak je zadaná linková adresa menej ako 2.";
					break;
				case -205:
					sText = "Nesprávna IP adresa, alebo zadaný formát nie je podporovaný. Momentálne nepoužívaná chyba, keďže TCP spojenie nie je podporované.";
					break;
				case -301:
					sText = "Vypršal čas pri prijímaní odpovede. Odpoveď od fiškálnej tlačiarne nedošla v určenom čase.";
					break;
				case -302:
					sText = "Vyskytla sa neznáma chyba pri prijímaní dát. Namiesto očakávanej odpovede od fiškálnej tlačiarne došli dáta, ktoré nebolo možné spracovať.";
					break;
				case -303:
					sText = "Prijaté dáta v odpovedí sú chybné. Bola prijatá nesprávna odpoveď od fiškálnej tlačiarne. Prišla odpoveď na iný príkaz ako bol zaslaný do fiškálnej tlačiarne, alebo prijaté dáta nie sú správna odpoveď na zaslaný príkaz.";
					break;
				case -304:
					sText = "Nebolo vytvorené spojenie na linkovej vrstve komunikácie. Chyba pri nastavení komunikačného rozhrania. Nepodporované rozhranie.";
					break;
				case -305:
					sText = "Vyskytla sa neopraviteľná chyba pri prijímaní paketu na sieťovej vrstve.";
					break;
				case -306:
					sText = "Vyskytla sa neopraviteľná chyba pri odosielaní paketu na sieťovej vrstve.";
					break;
				case -307:
					sText = "Vypršal čas pri prijímaní paketu na sieťovej vrstve.";
					break;
				case -308:
					sText = "Bol prijatý neúplný paket na linkovej vrstve.";
					break;
				case -309:
					sText = "Bol prijatý nesprávny paket na linkovej vrstve.";
					break;
				case -310:
					sText = "Bol prijatý poškodený paket na linkovej vrstve.";
					break;
				case -311:
					sText = "Bol prijatý neznámy paket na linkovej vrstve.";
					break;
				case -401:
					sText = "Neznámy príkaz. Požadovaný príkaz nie je podporovaný aktuálnou verziou komunikačného protokolu.";
					break;
				case -402:
					sText = "Prekročená maximálna dĺžka príkazu (názov + dáta). Celková dĺžka príkazu (názov príkazu + dáta pre príkaz) prekročila maximálnu podporovanú dĺžku.";
					break;
				case -403:
					sText = "Prekročená maximálna dĺžka názvu príkazu.";
					break;
				case -404:
					sText = "Prekročená maximálna dĺžka dát príkazu.";
					break;
				case -405:
					sText = "Prekročená maximálna dĺžka jedného z parametrov príkazu. Táto chyba by sa mala objaviť len pre rozšírené príkazy.";
					break;
				case -406:
					sText = "Nebola prijatá žiadna dátová odpoveď od fiškálnej tlačiarne.";
					break;
				case -501:
					sText = "Nebol zadaný výstupný zásobník. Namiesto ukazovateľa na zásobník, kam má byť uložená návratová hodnota je neplatný parameter (napríklad 0).";
					break;
				case -502:
					sText = "Chybná veľkosť výstupného zásobníka. Veľkosť zásobníka pre uloženie dát nie je kladné číslo.";
					break;
				case -601:
					sText = "Nastala chyba pri vytváraní komunikačného vlákna. Malo by sa vyskytnúť iba v prípade ak v operačnom systéme zlyhalo vytvorenie vlákna pre komunikáciu.";
					break;
				case -621:
					sText = "Komunikačný port nie je možné otvoriť. Komunikačný port neexistuje, alebo je obsadený iným zariadením.";
					break;
				case -622:
					sText = "Nastala chyba pri nastavení parametrov komunikačného portu. Pri otváraní komunikačného portu operačný systém vrátil chybu pri nastavovaní parametrov spojenia.";
					break;
				case -623:
					sText = "Komunikačný port je využívaný inou aplikáciou.";
					break;
				case -624:
					sText = "Komunikačný port neexistuje.";
					break;
				case -625:
					sText = "Nastala chyba pri posielaní dát na komunikačný port.";
					break;
				case -626:
					sText = "Nastala chyba pri čítaní dát z komunikačného portu.";
					break;
				case -641:
					sText = "Nastalo pretečenie zásobníka prijímaných dát.";
					break;
				case -20001:
					sText = "Nesprávne nakonfigurovaný komunikačný kanál. Komunikačný kanál musí byť zadaný vo formáte 'COMx', kde 'x' je číslo virtuálneho sériového portu, cez ktorý fiškálna tlačiareň EFox komunikuje.";
					break;
				case -29000:
					sText = "Neautorizované použitie ovládača 'TorvoZo.FiscalDevices.EFoxFiscalDevice.dll' !";
					break;
				case -29001:
					sText = "Neznámy typ finančnej uzávierky. (Nesprávne zadaný parameter metódy 'EndOfDay').";
					break;
				case -29002:
					sText = "Zadaný typ platby nie je zadefinovaný vo fiškálnej tlačiarni !";
					break;
				case -29003:
					sText = "Operáciu nie je možné vykonať pokiaľ nebola vytvorená komunikácia s fiškálnou tlačiarňou.";
					break;
				// Every code not listed ends here, including CE_NOT_OK, CE_OSTATNA and 9004. This
				// case sends two device commands on the current handle and puts their fields into
				// the message; if those reads fail, the quoted values stay empty.
				default : 
					{
						String lsInternalCodeFromPrinter = string.Empty;
						String lsTextFromPrinter = string.Empty;
						this.ReadFiscalIdentifier(out lsInternalCodeFromPrinter);
						this.ReadDeviceVersion(out lsTextFromPrinter);

						sText = "Pre kód chyby '" + p + "' nie je známy popis.";
						sText = sText + " Interný kód aktuálnej chyby vyčítaný z fiškálnej tlačiarne '" + lsInternalCodeFromPrinter + "' a textový popis aktuálnej chyby vyčítaný z fiškálnej tlačiarne '" + lsTextFromPrinter + "'.";
						break;
					} // endcase !!

			} // endswitch
	
			sErrorText = sText;
		}



		public bool VerifyLicense(string akceptor, string bufferIn)
		{
			string str_0 = string.Empty;
			byte ch = 0;
	
			// A null or empty acceptor string fails at once, before bufferIn is read.
			if (string.IsNullOrEmpty(akceptor))
			{
				return false;
			}

			try
			{
				// bufferIn is read in groups of three digits; trailing characters that do not fill
				// a group are ignored. Each group yields one character.
				for ( short PomInt3 = 0; PomInt3 < (bufferIn.Length / 3); PomInt3++ ) 
				{
					if (PomInt3 == 0)
					{
						// The first character is the group value halved with integer division,
						// minus 1.
						ch = Convert.ToByte(short.Parse(bufferIn.Substring((int)PomInt3 * 3, 3)) / 2 - 1);
						str_0 = str_0 + Convert.ToChar(ch);
					}
					else
					{
						// Each later character also depends on the one before: the group minus
						// three times the previous value, plus 1, halved, minus 1.
						ch = Convert.ToByte((short.Parse(bufferIn.Substring((int)PomInt3 * 3, 3)) - 3 * ch + 1) / 2 - 1);
						str_0 = str_0 + Convert.ToChar(ch);
					} // endelse
				} // endfor

				// The decoded text must equal the acceptor string exactly (ordinal,
				// case-sensitive). Non-digit groups, values outside the byte range and a null
				// bufferIn raise exceptions that the catch turns into false.
				if (akceptor == str_0)
				{
					return true; // EQUAL
				} // endif

				return false;
			}
			catch
			{
				return false;
			} // end
		}



		private bool ParseSettings(List<string> ltLogLines)
		{
			// Only the connection settings are reset on each call. Every other field keeps its
			// previous value when its key is missing, and the lists keep their earlier entries.
			rbTYPE_RS232 = false;
			rnTYPE_RS232_PORT = 0;
			rnTYPE_RS232_SPEED = 0;

			rbTYPE_LAN = false;
			rsTYPE_LAN_IP = string.Empty;
			rnTYPE_LAN_PORT = 0;

			// Keys are found with Contains, so a key anywhere in a line matches, and one line can
			// match several keys. Values are cut at fixed offsets equal to each key's length, so
			// they are correct only when the key starts the line.
			for(int li = 0; li < ltLogLines.Count; li++)
			{
				string lsLogLine = ltLogLines[li];

				if (lsLogLine.Contains("PrintDuplicateReceipt = "))
				{
					if (lsLogLine.Contains("PrintDuplicateReceipt = true"))
					{
						rbPrintDuplicate = true;
					} 
					else if (lsLogLine.Contains("PrintDuplicateReceipt = false"))
					{
						rbPrintDuplicate = false;
					} 
				}

				if (lsLogLine.Contains("CommunicationPort = "))
				{
					// 20 is the length of "CommunicationPort = ". "COM3:9600" splits into "COM3"
					// and "9600"; a value containing more than one colon stops the whole scan with
					// break, and the method still returns true.
					string[] lasSplitted = lsLogLine.Substring(20).Split(new char[]{':'});
					//
					if ( (lasSplitted.Length < 1) || (lasSplitted.Length > 2) )
						break;

					if (lasSplitted.Length == 1)
					{
						// A single part must start with "COM", because "COM" found anywhere else
						// returns false. "COM3" gives port 3 and leaves rbTYPE_RS232 false, so the
						// open methods take the USB path.
						int lindex = lasSplitted[0].LastIndexOf("COM");
						if (lindex != 0) // tu nema mat prefix nic !!
							return false;
						
						//
						int lnTmp;
						if (int.TryParse( lasSplitted[0].Substring(lindex+3), out lnTmp) == false)
							return false;
							
						rnTYPE_RS232_PORT = lnTmp;
						rbTYPE_RS232 = false;
					}

					// With two parts, "COM" at the start means RS232 with the second part as
					// speed, no "COM" means LAN with the second part as port, and "COM" elsewhere
					// returns false.
					if (lasSplitted.Length == 2)
					{
						int lindex = lasSplitted[0].LastIndexOf("COM");
						if (lindex > 0)
							return false;

						
						// je to RS232
						if (lindex == 0)
						{
							//
							int lnTmp;
							// "COM3:9600" gives port 3 and speed 9600. Non-numeric text in either
							// part returns false before rbTYPE_RS232 is set.
							if (int.TryParse( lasSplitted[0].Substring(lindex+3), out lnTmp) == false)
								return false;
							
							rnTYPE_RS232_PORT = lnTmp;
							
							//
							int lnTmp2;
							if (int.TryParse(lasSplitted[1], out lnTmp2) == false)
								return false;
							
							rnTYPE_RS232_SPEED = lnTmp2;
							
							//
							rbTYPE_RS232 = true;
						} // endif


						// je to LAN TCP/IP
						if (lindex == -1) // tu nema mat prefix nic !!
						{
							// skontroluj format IP adresy !!
							string[] lasIPAdress = lasSplitted[0].Split(new char[]{'.'});
							//
							if (lasIPAdress.Length != 4) // kontrola na format !!
								return false;

							//
							for (int li2 = 0; li2 < 4; li2++)
							{
								// The IP text must have exactly four dot-separated parts, each
								// accepted by int.TryParse. Values are not range-checked, and the
								// IP is stored exactly as written.
								int lnResults;
								if (int.TryParse(lasIPAdress[li2], out lnResults) == false)
									return false;
							}
							
							// je to IP pre TCP/IP
							//
							rsTYPE_LAN_IP = lasSplitted[0];

							// je to PORT pre TCP/IP
							int lnTmp;
							if (int.TryParse(lasSplitted[1], out lnTmp) == false)
								return false;
							
							rnTYPE_LAN_PORT = lnTmp;
							
							//
							rbTYPE_LAN = true;
						} // endif
					} // endif
				} // end

				// Flag keys change their field only on the exact texts "true" or "false"; any
				// other value leaves the field as it was.
				if (lsLogLine.Contains("PrintFiscalReceipt = "))
				{
					if (lsLogLine.Contains("PrintFiscalReceipt = false"))
					{
						rbPrintFiscal = false;
					} 
					else if (lsLogLine.Contains("PrintFiscalReceipt = true"))
					{
						rbPrintFiscal = true;
					} 
				}

				if (lsLogLine.Contains("CashierName = "))
				{
					// 14 is the length of "CashierName = ". The rest of the line, spaces included,
					// becomes the name. OpenFromConfig and Open send it with setPOSID only
					// when it is not empty.
					rsCashierName = lsLogLine.Substring(14);
				}

				// LOGGING
				if (lsLogLine.Contains("Trace_ZapnutLogovanie = "))
				{
					if (lsLogLine.Contains("Trace_ZapnutLogovanie = true"))
					{
						rbENABLED_to_log = true;
					} 
					else if (lsLogLine.Contains("Trace_ZapnutLogovanie = false"))
					{
						rbENABLED_to_log = false;
					} 
				}
				if (lsLogLine.Contains("Trace_AdresarLogovanie = "))
				{
					// Each cut offset is the key's length with " = ": 25 for
					// "Trace_AdresarLogovanie = ", 30 for the file name key, 19 and 20 for the two
					// mail keys, 25 for both payment description keys.
					rsTRACE_LOGDIR = lsLogLine.Substring(25);
				}
				if (lsLogLine.Contains("Trace_MenoLogovaciehoSuboru = "))
				{
					rsTRACE_LOGFILE = lsLogLine.Substring(30);
				}


				// MAIL
				if (lsLogLine.Contains("Mail_ZapnutPosielanie = "))
				{
					if (lsLogLine.Contains("Mail_ZapnutPosielanie = true"))
					{
						rbSEND_LOG_BY_EMAIL = true;
					} 
					else if (lsLogLine.Contains("Mail_ZapnutPosielanie = false"))
					{
						rbSEND_LOG_BY_EMAIL = false;
					} 
				}
				if (lsLogLine.Contains("Mail_AdresatPrvy = "))
				{
					rsSEND_EMAIL_1 = lsLogLine.Substring(19);
				}
				if (lsLogLine.Contains("Mail_AdresatDruhy = "))
				{
					rsSEND_EMAIL_2 = lsLogLine.Substring(20);
				}


				if (lsLogLine.Contains("PaymentCashDescription = "))
				{
					rsCASH_DESCRIPTION = lsLogLine.Substring(25);
				}
				if (lsLogLine.Contains("PaymentCardDescription = "))
				{
					rsCARD_DESCRIPTION = lsLogLine.Substring(25);
				}


				if (lsLogLine.Contains("FooterTextLine_"))
				{
					try
					{
						// The single character after the first '_' must equal the current footer
						// count plus 1. So lines must come in order, numbering continues from
						// whatever the list already holds, and at most nine are accepted. The text
						// starts at 19, after "FooterTextLine_n = ".
						if (Int32.Parse(lsLogLine.Substring(lsLogLine.IndexOf('_') + 1, 1)) == rasFooterTextLines.Count + 1)
						{
							rasFooterTextLines.Add(lsLogLine.Substring(19));
						}
					}
					catch
					{
					}
				}

				if (lsLogLine.Contains("FooterRewritingSymbol = "))
				{
					//
					rsFooterRewritingSymbol = lsLogLine.Substring(24);
				}

				if (lsLogLine.Contains("PrintFooter = "))
				{
					if (lsLogLine.Contains("PrintFooter = true"))
					{
						rbPRINT_FOOTER = true;
					} 
					else if (lsLogLine.Contains("PrintFooter = false"))
					{
						rbPRINT_FOOTER = false;
					} 
				}

				if (lsLogLine.Contains("PrintFooter_NegativeTotal = "))
				{
					if (lsLogLine.Contains("PrintFooter_NegativeTotal = true"))
					{
						rbPRINT_NEGATIVE_TOTAL = true;
					} 
					else if (lsLogLine.Contains("PrintFooter_NegativeTotal = false"))
					{
						rbPRINT_NEGATIVE_TOTAL = false;
					} 
				}

				if (lsLogLine.Contains("Print_NC = "))
				{
					if (lsLogLine.Contains("Print_NC = true"))
					{
						rbPRINT_NC = true;
					} 
					else if (lsLogLine.Contains("Print_NC = false"))
					{
						rbPRINT_NC = false;
					} 
				}

				if (lsLogLine.Contains("Print_OC = "))
				{
					if (lsLogLine.Contains("Print_OC = true"))
					{
						rbPRINT_OC = true;
					} 
					else if (lsLogLine.Contains("Print_OC = false"))
					{
						rbPRINT_OC = false;
					} 
				}

				if (lsLogLine.Contains("CheckBoundItem = "))
				{
					if (lsLogLine.Contains("CheckBoundItem = true"))
					{
						rbNASLEDUJUCA_POLOZKA_NA_ucet = true;
					} 
					else if (lsLogLine.Contains("CheckBoundItem = false"))
					{
						rbNASLEDUJUCA_POLOZKA_NA_ucet = false;
					} 
				}
				if (lsLogLine.Contains("BoundItem_"))
				{
					try
					{
						// 14 is the length of "BoundItem_n = ". Lines too short for that throw,
						// and the catch skips them.
						rasBoundItems.Add(lsLogLine.Substring(14));
					}
					catch
					{
					}
				}

				if (lsLogLine.Contains("PrintDeliveryNote = "))
				{
					if (lsLogLine.Contains("PrintDeliveryNote = true"))
					{
						rbPRINT_DELIVERY_NOTE_LABEL = true;
					} 
					else if (lsLogLine.Contains("PrintDeliveryNote = false"))
					{
						rbPRINT_DELIVERY_NOTE_LABEL = false;
					} 
				}

				if (lsLogLine.Contains("NontaxPaymentType"))
				{
					try
					{
						// 20 is the length of "NontaxPaymentType = ". Lines too short for that are
						// skipped by the catch.
						string lsPayment = lsLogLine.Substring(20);
						if (!rasNonTaxPayments.Contains(lsPayment))
						{
							rasNonTaxPayments.Add(lsPayment);
						}
					}
					catch
					{
					}
				}
				
				if (lsLogLine.Contains("HeaderBitmap = "))
				{
					// 15 and 16 are the lengths of "HeaderBitmap = " and "TrailerBitmap = ". Text
					// that does not parse gives 0, and Open sends these numbers unchecked.
					if (Int32.TryParse(lsLogLine.Substring(15), out gnHeaderBitmapNumber) == false)
						gnHeaderBitmapNumber = 0;
				}
				if (lsLogLine.Contains("TrailerBitmap = "))
				{
					if (Int32.TryParse(lsLogLine.Substring(16), out gnTrailerBitmapNumber) == false)
						gnTrailerBitmapNumber = 0;
				}

				if (lsLogLine.Contains("PrintPaymentsReport = "))
				{
					if (lsLogLine.Contains("PrintPaymentsReport = true"))
					{
						rbPAYMENT_TOTALIZERS_AVAILABLE = true;
					} 
					else if (lsLogLine.Contains("PrintPaymentsReport = false"))
					{
						rbPAYMENT_TOTALIZERS_AVAILABLE = false;
					} 
				}

			} // endfor !!

			// Returns true even when a CommunicationPort line ended the scan early; only the port
			// checks above return false.
			return true; // OK
		}



		public int PrintJournalRange(int lnFrom, int lnTo)
		{
			int lnRetVal;
			int lnFirstLine = -1;
			int lnLastLine = -1;

			// Two steps: the device first reports the journal line range for the given numbers,
			// and that range is then printed. The first failure returns its code.
			lnRetVal = this.RetrieveRecBoundary(lnFrom, lnTo, out lnFirstLine, out lnLastLine);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			lnRetVal = this.PrintJournalContent(lnFirstLine, lnLastLine);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			return CE_OK;
		}



		private int RetrieveRecBoundary(int lnFrom, int lnTo, out int lnFirstLine, out int lnLastLine)
		{
			lnFirstLine = -1;
			lnLastLine = -1;

			int lnRetVal;
			string lsRetBuffer;

			// lnFrom is sent twice, in the fourth and fifth fields, followed by lnTo.
			lnRetVal = this.SendAndReadResponse("retrieveRecBoundary", "1\t1\t1\t" + lnFrom.ToString() + "\t" + lnFrom.ToString() + "\t" + lnTo.ToString(), out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			try
			{
				// Fields 0 and 1 give the first and last journal lines. Non-numeric text returns
				// CE_NOT_OK, with both values still -1.
				lnFirstLine = Convert.ToInt32(lsRetBuffer.Split(new char[]{'\t'})[0]);
				lnLastLine = Convert.ToInt32(lsRetBuffer.Split(new char[]{'\t'})[1]);
			}
			catch
			{
				return CE_NOT_OK;
			}

			return CE_OK;
		}



		private int PrintJournalContent(int lnFirstLine, int lnLastLine)
		{
			int lnRetVal;
			string lsRetBuffer;

			// Prints lines first to last of journal type 1, the text journal.
			lnRetVal = this.SendAndReadResponse("printJournalContent", "1\t" + lnFirstLine.ToString() + "\t" + lnLastLine.ToString(), out lsRetBuffer);
			if (lnRetVal != CE_OK)
				return lnRetVal;

			return CE_OK;
		}



		public int RunSpecialFeature(FiscalBatchProcessing.enmSpecialFeature aeFeature, string lsParameter, out string lsResult)
		{
			lsResult = string.Empty;

			try
			{
				int lnRetVal;

				// Only the daily closure count and the receipt count are supported. Each reloads
				// its field from the device and returns it as text. A negative value gives
				// CE_NOT_OK, and any other feature gives CE_OSTATNA.
				switch (aeFeature)
				{
					case FiscalBatchProcessing.enmSpecialFeature.GetCountDailyReport:
						lnRetVal = LoadDailyClosureCount();
						if (lnRetVal != CE_OK)
							return lnRetVal;

						if (rnStatusDailyHistoryCount < 0)
							return CE_NOT_OK;

						lsResult = rnStatusDailyHistoryCount.ToString();
						break;

					case FiscalBatchProcessing.enmSpecialFeature.GetCountReceipt:
						lnRetVal = LoadReceiptCount();
						if (lnRetVal != CE_OK)
							return lnRetVal;

						if (rnDoneReceiptsInDay < 0)
							return CE_NOT_OK;

						lsResult = rnDoneReceiptsInDay.ToString();
						break;

					default:
						return CE_OSTATNA;
				}

				return CE_OK;
			}
			catch (Exception ex)
			{
				// Parse exceptions from the loaders end here. They are logged with the feature and
				// parameter, and CE_OSTATNA is returned with lsResult still empty.
				roDialog.Log("EFox", string.Format("SpecialFeature({0}, {1}, {2}) - Exception: {3}", aeFeature, lsParameter, lsResult, ex.Message));
				return CE_OSTATNA;
			}
		}
	}
}
