using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FiscalPrinter {

  /// <summary>
  /// Implements FiscalDeviceAdapter.IFiscalDevice. The instance keeps only cached device values,
  /// parsed options and the logger eParent. Every device action is a static extern call that takes
  /// no handle, so Close only calls closeFM and clears a flag. Public methods report failure
  /// through their return codes and write details through eParent, so eParent has to be a usable
  /// logger before any other call.
  /// </summary>
  internal class FiscalPrinterDriver3 : FiscalDeviceAdapter.IFiscalDevice
  {
    /// <summary>
    /// Success code. The result of every native call is compared with it, and any other native
    /// result is normally passed up unchanged, so the caller can look it up with ReadErrorText.
    /// </summary>
    private const Int32 DEVICE_OK = 0;
    /// <summary>
    /// Returned when the driver itself gives up: GetVariable got no reply, a reply has the wrong
    /// field count, an argument is out of range, or the module state refuses the operation. It is
    /// negative, apart from the positive device codes that GetErrorDescription lists.
    /// </summary>
    private const Int32 DEVICE_ERROR = -1;
    /// <summary>
    /// Returned from the catch blocks, for example when Convert.ToInt32 or decimal.Parse meets a
    /// non-numeric field, when an array index runs past the reply, or when the native library
    /// cannot be loaded or called.
    /// </summary>
    private const Int32 DEVICE_EXCEPTION = -2;

    /// <summary>
    /// Length of roTax and the value VatSlotCount reports. readTaxesInfo writes slots 1 to 7, so 7
    /// is the highest index it fills and slot 0 is left null.
    /// </summary>
    private const Int32 BUFFER_SIZE = 8;
    /// <summary>
    /// Field positions inside the eight-field F11 reply. The methods here read the module state
    /// from POS_F_STATE, field 5, after checking that exactly eight fields came back.
    /// </summary>
    private const Int32 POS_A_SERIAL_NUMBER = 0;
    private const Int32 POS_B_DKP = 1;
    private const Int32 POS_C_CASH_DRAWER_OPEN = 2;
    private const Int32 POS_D_SERIAL_NUMBER_FISCAL_MODULE = 3;
    private const Int32 POS_E_RECEIPT = 4;
    private const Int32 POS_F_STATE = 5;
    private const Int32 POS_G_VAT = 6;
    private const Int32 POS_H_FISCAL_MEMORY_SERIAL_NUMBER = 7;

    /// <summary>
    /// Source tag passed to eParent.Log with each log entry this class writes.
    /// </summary>
    private const string PRODUCT_NAME = "Pegas";

    /// <summary>
    /// Document kinds stored in roTypeTransaction. The Begin methods and PrintDailyReport set them;
    /// SaleItem, PrintRecCash and ReprintLastReceipt branch on them. TT_NONE is also the value
    /// before any document is begun, because the field starts at 0.
    /// </summary>
    private const Int32 TT_NONE = 0;
    private const Int32 TT_SALES_RECEIPT = 1;
    private const Int32 TT_SIMPLE_INVOICE = 3;
    private const Int32 TT_CASH_IN = 4;
    private const Int32 TT_CASH_OUT = 5;
    private const Int32 TT_DAY_REPORT = 6;
    private const Int32 TT_REPORT = 7;

    #region VARIABLES

    /// <summary>
    /// Logger for every message in this class. The constructor stores it, and no method checks it
    /// for null before use.
    /// </summary>
    private Logger eParent;
    /// <summary>
    /// Device index passed as the first argument of the native calls, in the slot the declarations
    /// name aPortType. PrintCopy and PrintJournalRange pass the literal 1 instead, which is the
    /// same value.
    /// </summary>
    private Byte roIndex;
    /// <summary>
    /// Passed as the second argument of clearDisplay and printDisplay. The constructor sets it to
    /// 0, and no method in this class changes it.
    /// </summary>
    private Byte roItemArea;
    /// <summary>
    /// Reported by LastStatus. The constructor sets it to 0 and no method in this class assigns it
    /// afterwards.
    /// </summary>
    private Int32 roPortNumber;
    /// <summary>
    /// Set true once openFMBaud succeeds in Open and false in Close. A failed state read after the
    /// port opens does not reset it, so IsOpen can be true after Open returned an error.
    /// </summary>
    private Boolean roCommunicationPortConnected;
    /// <summary>
    /// Port number and baud rate come from the CommunicationPort option in ReadOptions. Open builds
    /// the port name from the number, and the speed defaults to 57600 when the option gives none.
    /// </summary>
    private Int32 roCommunicationPort;
    private Int32 roCommunicationSpeed;
    /// <summary>
    /// Initialised true and reported by IsPrinterReady.
    /// </summary>
    private Boolean roPrinterReady = true;
    /// <summary>
    /// Text built by readEJCardSerialNumber from the F71 reply as the value, ' rev.' and the
    /// revision. PrinterModel returns it, and it is null until that method succeeds.
    /// </summary>
    private String roFiscalMemorySerialNumber;
    /// <summary>
    /// Field 1 of the E31 reply, stored by readSerialNumber and returned by SerialNumber; empty
    /// from the constructor until then.
    /// </summary>
    private String roSerialNumber;
    /// <summary>
    /// Last module state read from F11 by ReadStatus. Open and PrintDailyReport refresh it before
    /// deciding anything. A failed read keeps the previous value, so GetStatus can report an older
    /// state.
    /// </summary>
    private Int32 roFiscalPrinterState;
    /// <summary>
    /// Set by GetDailyBalanceRequired: false when F11 reports state '0', true for any other state.
    /// GenerateReportX2 reads it to decide whether to print the device date or the PC date.
    /// </summary>
    private Boolean roFiscalDayOpen;
    /// <summary>
    /// Date of the open selling day taken from E81 by GetDailyBalanceRequired. Its time is midnight
    /// because only the date is parsed, and it is DateTime.MinValue after a failed read there.
    /// </summary>
    private DateTime roFiscalPrinterOpenDateTime;
    private Boolean roDailyReportNeeded;
    /// <summary>
    /// E11 value minus one, filled by ReadDailyClosureCount. -1 marks a failed read.
    /// ReprintLastReceipt adds the one back to print the journal of that closure.
    /// </summary>
    private Int32 roCountDailyReport = 0;
    /// <summary>
    /// Counters refreshed by the Read*Count methods. Each reader zeroes its counter before it
    /// queries, so a failed read leaves 0 rather than the old value. The property setters change
    /// only these caches.
    /// </summary>
    private Int32 roCountReceipt = 0;
    private Int32 roCountCashIn = 0;
    private Int32 roCountCashOut = 0;
    private Int32 roCountCashInOut = 0;
    /// <summary>
    /// Kind of the last document begun, one of the TT_ values. The Begin methods write it only
    /// after paragonBegin succeeds, PrintDailyReport writes it before the state check, and closing
    /// a document does not reset it.
    /// </summary>
    private Int32 roTypeTransaction;
    /// <summary>
    /// Printed as a 'Pokladník:' line by EndFiscalReceipt when it is non-empty. The CashierName
    /// option and the CashierName property both set it.
    /// </summary>
    private String roCashierName;
    /// <summary>
    /// Description handed to BeginSaleReceipt, BeginSimpleInvoice, BeginCashIn and BeginCashOut.
    /// EndFiscalReceipt prints it as a 'Transakcia:' line.
    /// </summary>
    private String roReceiptTypeDescription;
    /// <summary>
    /// VAT labels such as '[A] 20%', filled by readTaxesInfo. A slot whose level has no rate holds
    /// an empty string, and slot 0 stays null.
    /// </summary>
    private String[] roTax = new String[BUFFER_SIZE];
    /// <summary>
    /// Stored in the padded form the HeaderLine setter produces. Only the constructor puts a plain
    /// empty string here.
    /// </summary>
    private String roHeaderLine = "";

    /// <summary>
    /// Option flags parsed by ReadOptions from 'Key = true' and 'Key = false' lines. Any other
    /// value on such a line leaves the flag as it was.
    /// </summary>
    private Boolean roPrintFiscalReceipt = true;
    private Boolean roPrintDuplicateReceipt;
    private Boolean roPrintDeliveryNote = false;
    private Boolean roPrintPaymentsReport = false;
    private Boolean roPrintPositiveReport;
    private Boolean roPrintOCReport;
    private Boolean roJournalBackupCard;
    /// <summary>
    /// Switch for MapPaymentType. While it is true, payment names are looked up in
    /// roTaxPaymentType. It starts true and no method in this class sets it to false.
    /// </summary>
    private Boolean roValidTaxPaymentType = true;
    /// <summary>
    /// Number of payment slots MapPaymentType searches, from 1 up to and including this count.
    /// </summary>
    private Int32 roTaxPaymentTypeCount = 16;
    /// <summary>
    /// Payment names by device index. readFiscalPayTypeOrder fills slots 1 to 16, so slot 0 and
    /// slots 17 to 20 stay null.
    /// </summary>
    private String[] roTaxPaymentType = new String[21];
    /// <summary>
    /// Names from NontaxPaymentType option lines. ReadOptions adds each name only once.
    /// </summary>
    private List<string> roNonTaxPayments = new List<string>();
    private String roPaymentCashDescription;
    private String roPaymentCardDescription;
    private Boolean roCheckBoundItem;
    /// <summary>
    /// Values from BoundItem_ option lines. They are appended in option order with no duplicate
    /// check.
    /// </summary>
    private List<string> roBoundItems = new List<string>();
    /// <summary>
    /// Parsed from the HeaderBitmap option, with 0 when the text is not a number. It is passed as
    /// the last argument of every paragonBegin call.
    /// </summary>
    private Int32 roHeaderBitmap;
    /// <summary>
    /// Header texts read from F31 to F36 by ReadHeaderLines; blank lines are not stored.
    /// </summary>
    private List<string> roHeaderLines = new List<string>();
    /// <summary>
    /// Parsed from the TrailerBitmap option and passed as the third argument of paragonEnd when
    /// EndFiscalReceipt or EndNonFiscal closes a document. PrepareForBeginFiscalReceipt passes 0
    /// there instead.
    /// </summary>
    private Int32 roTrailerBitmap;
    private Boolean roPrintFooter;
    private Boolean roPrintNegativeReport;
    /// <summary>
    /// FooterRewritingSymbol option text, stored as it follows the 'Key = ' prefix, without
    /// trimming.
    /// </summary>
    private String roFooterRewritingSymbol;
    /// <summary>
    /// Footer lines from FooterTextLine_1, FooterTextLine_2 and so on, kept in order.
    /// PrintFooterLines prints them.
    /// </summary>
    private List<string> roFooter = new List<string>();

    private double roJournalOccupiedBytes;      // Size of the occupied space on the paper in bytes
    private Int32 roJournalPaperSize;           // Size of the paper in bytes
    /// <summary>
    /// The native declarations share one pattern: cdecl calls, strings marshalled as single-byte
    /// ANSI text (LPStr), and an Int32 result that the callers here compare with DEVICE_OK.
    /// </summary>
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 openFM([MarshalAs(UnmanagedType.LPStr), In()] String aPortName);
    /// <summary>
    /// Opens the port at an explicit baud rate. Open uses this one, with the port name it builds
    /// and roCommunicationSpeed.
    /// </summary>
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 openFMBaud([MarshalAs(UnmanagedType.LPStr), In()] String aPortName, Int32 aBaudRate);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 openFMStopBit([MarshalAs(UnmanagedType.LPStr), In()] String aPortName, Int32 aBaudRate);
    /// <summary>
    /// Takes no port argument and returns nothing. Close calls it and then clears the connected
    /// flag.
    /// </summary>
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern void closeFM();
    /// <summary>
    /// Starts a document. The callers here pass, in order, roIndex, 0, a document-kind number, 1,
    /// 0, 0 and roHeaderBitmap.
    /// </summary>
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 paragonBegin(Int32 aBitmap, Int32 aBarcode, Int32 aContentType, Int32 aFeedStatus, Int32 aReserved, Int32 aType, Int32 aOverprintCount);
    /// <summary>
    /// Closes the open document. A normal close passes roTrailerBitmap as the third argument, and
    /// the state clean-up before a new document passes 0.
    /// </summary>
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 paragonEnd(Int32 aBitmap, Int32 aReserved, Int32 aType);
    /// <summary>
    /// Opens the selling day. PrepareForBeginFiscalReceipt calls it with 1 as the second argument
    /// when F11 reports state 0.
    /// </summary>
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 sellingDayBegin(Int32 aBitmap, Int32 aReserved);
    /// <summary>
    /// Used by Payment. Its amounts are doubles, so callers divide the thousandths they receive by
    /// 1000 before the call.
    /// </summary>
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 payment(Int32 aType, Int32 aAmount, Int32 aOrdinalNumber, Double aExchangeRate, Double aAmountInCurrency, Double aAmountPayed, [MarshalAs(UnmanagedType.LPStr), In()]  String aPaymentText);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 payment_int(Int32 aType, Int32 aOrdinalNumber, Int32 aKurz, Int32 aExchangeRate, Int32 aAmount, Int32 aAmountPayed, [MarshalAs(UnmanagedType.LPStr), In()]  String aPaymentText);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 payment_str(Int32 aType, Int32 aOrdinalNumber, Int32 aAmountCurrency, [MarshalAs(UnmanagedType.LPStr), In()]  String aCurrencyShortcutName, [MarshalAs(UnmanagedType.LPStr), In()]  String aExchangeRateStr, [MarshalAs(UnmanagedType.LPStr), In()]  String aAmountPayedStr, [MarshalAs(UnmanagedType.LPStr), In()]  String aPaymentText);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 payment2(Int32 aType, Int32 aAmount, Int32 aOrdinalNumber, Double aAmountInCurrency,
      Double aExchangeRate, Double aAmountPayed, [MarshalAs(UnmanagedType.LPStr), In()] String aPaymentText, Double aExchangeRateDay
    );
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 payment2_int(Int32 aOrdinalNumber, Int32 aType, Int32 aAmount, Int32 aAmountCurrency, 
      Int32 aKurz, Int32 aAmountPayed, [MarshalAs(UnmanagedType.LPStr), In()] String aPaymentText, Int32 aExchangeRateDay
    );
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 payment1(Int32 aType, Int32 aOrdinalNumber, Int32 aAmount, Double aAmountInCurrency,
      Double aExchangeRate, Double aAmountPayed, [MarshalAs(UnmanagedType.LPStr), In()] String aPaymentText
    );
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 payment1_int(Int32 aOrdinalNumber, Int32 aType, Int32 aAmount, Int32 aAmountCurrency,
      Int32 aKurz, Int32 aAmountPayed, [MarshalAs(UnmanagedType.LPStr), In()] String aPaymentText
    );
    /// <summary>
    /// Sale line with the VAT rate as one letter, 'A' to 'E' from ConvertIndexTaxLevel, and
    /// quantity and prices as doubles.
    /// </summary>
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 itemSale(Int32 aItemArea, Int32 aItemFlags, [MarshalAs(UnmanagedType.LPStr), In()] String aCaption,
      Double aAmount, Char aVatRate, Double aPriceForUnit, Double aTotalPrice, [MarshalAs(UnmanagedType.LPStr), In()] String aPluCode
    );
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 itemSale_int(Int32 aItemArea, Int32 aItemFlags, [MarshalAs(UnmanagedType.LPStr), In()]  String aCaption,
      Int32 aAmount, [MarshalAs(UnmanagedType.LPStr), In()]  String aVatRate, Int32 aPriceForUnit, Int32 aTotalPrice, [MarshalAs(UnmanagedType.LPStr), In()]  String aPluCode
    );
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 itemSale_str(Int32 aItemArea, Int32 aItemFlags, [MarshalAs(UnmanagedType.LPStr), In()]  String aCaption,
      [MarshalAs(UnmanagedType.LPStr), In()]  String aQuantityStr, [MarshalAs(UnmanagedType.LPStr), In()]  String aVatRate, [MarshalAs(UnmanagedType.LPStr), In()]  String aUnitPriceStr, [MarshalAs(UnmanagedType.LPStr), In()]  String aTotalPriceStr, Double aReserved
    );
    /// <summary>
    /// Binds the same exported itemSale function under a second managed name through EntryPoint,
    /// with an identical signature.
    /// </summary>
    [DllImport("FMInterfaceDLL.dll", EntryPoint = "itemSale", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 itemSale2(Int32 aItemArea, Int32 aItemFlags, [MarshalAs(UnmanagedType.LPStr), In()] String aCaption,
      Double aAmount, Char aVatRate, Double aPriceForUnit, Double aTotalPrice, [MarshalAs(UnmanagedType.LPStr), In()] String aPluCode
    );
    /// <summary>
    /// Binds the exported itemSale_int function under a second managed name through EntryPoint.
    /// </summary>
    [DllImport("FMInterfaceDLL.dll", EntryPoint = "itemSale_int", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 itemSale2_int(Int32 aItemArea, Int32 aItemFlags, [MarshalAs(UnmanagedType.LPStr), In()]  String aCaption,
      Int32 aAmount, [MarshalAs(UnmanagedType.LPStr), In()]  String aVatRate, Int32 aPriceForUnit, Int32 aTotalPrice, [MarshalAs(UnmanagedType.LPStr), In()]  String aPluCode
    );
    /// <summary>
    /// Second managed overload of itemSale_str. Both declarations bind to the export of that name
    /// and differ only in the type of the last parameter, and overload resolution picks between
    /// them by argument type.
    /// </summary>
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 itemSale_str(Int32 aItemArea, Int32 aItemFlags, [MarshalAs(UnmanagedType.LPStr), In()]  String aCaption,
      [MarshalAs(UnmanagedType.LPStr), In()]  String aQuantityStr, [MarshalAs(UnmanagedType.LPStr), In()]  String aVatRate, [MarshalAs(UnmanagedType.LPStr), In()]  String aUnitPriceStr, [MarshalAs(UnmanagedType.LPStr), In()]  String aTotalPriceStr, [MarshalAs(UnmanagedType.LPStr), In()]  String aPluCode
    );
    /// <summary>
    /// Return line. SaleItem calls it for item type 3 with the same scaling and VAT letter as
    /// itemSale.
    /// </summary>
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 itemReturn(Int32 aItemArea, Int32 aItemFlags, [MarshalAs(UnmanagedType.LPStr), In()] String aCaption,
      Double aAmount, Char aVatRate, Double aPriceForUnit, Double aTotalPrice, [MarshalAs(UnmanagedType.LPStr), In()] String aPluCode
    );
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 itemReturn_int(Int32 aItemArea, Int32 aItemFlags, [MarshalAs(UnmanagedType.LPStr), In()]  String aCaption,
      Int32 aAmount, [MarshalAs(UnmanagedType.LPStr), In()]  String aVatRate, Int32 aPriceForUnit, Int32 aTotalPrice, [MarshalAs(UnmanagedType.LPStr), In()]  String aPluCode
    );
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 itemReturn_str(Int32 aItemArea, Int32 aItemFlags, [MarshalAs(UnmanagedType.LPStr), In()]  String aCaption,
      [MarshalAs(UnmanagedType.LPStr), In()]  String aQuantityStr, [MarshalAs(UnmanagedType.LPStr), In()]  String aVatRate, [MarshalAs(UnmanagedType.LPStr), In()]  String aUnitPriceStr, [MarshalAs(UnmanagedType.LPStr), In()]  String aTotalPriceStr, [MarshalAs(UnmanagedType.LPStr), In()]  String aPluCode
    );
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 itemNegative(Int32 aItemArea, Int32 aItemFlags, [MarshalAs(UnmanagedType.LPStr), In()] String aCaption,
      Double aAmount, Char aVatRate, Double aPriceForUnit, Double aTotalPrice, [MarshalAs(UnmanagedType.LPStr), In()] String aPluCode
    );
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 itemNegative_int(Int32 aItemArea, Int32 aItemFlags, [MarshalAs(UnmanagedType.LPStr), In()]  String aCaption,
      Int32 aAmount, [MarshalAs(UnmanagedType.LPStr), In()]  String aVatRate, Int32 aPriceForUnit, Int32 aTotalPrice, [MarshalAs(UnmanagedType.LPStr), In()]  String aPluCode
    );
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 itemNegative_str(Int32 aItemArea, Int32 aItemFlags, [MarshalAs(UnmanagedType.LPStr), In()]  String aCaption,
      [MarshalAs(UnmanagedType.LPStr), In()]  String aQuantityStr, [MarshalAs(UnmanagedType.LPStr), In()]  String aVatRate, [MarshalAs(UnmanagedType.LPStr), In()]  String aUnitPriceStr, [MarshalAs(UnmanagedType.LPStr), In()]  String aTotalPriceStr, [MarshalAs(UnmanagedType.LPStr), In()]  String aPluCode
    );
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 itemDiscount(Int32 aItemArea, Int32 aItemFlags,
      [MarshalAs(UnmanagedType.LPStr), In()] String aCaption, Int32 aAmount, Double aDiscountValue, Char aVatRate
    );
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 itemDiscount_int(Int32 aItemArea, Int32 aItemFlags, [MarshalAs(UnmanagedType.LPStr), In()]  String aCaption,
      Int32 aAmount, Int32 aDiscountValue, [MarshalAs(UnmanagedType.LPStr), In()]  String aDiscountPercent
    );
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 itemDiscount_str(Int32 aItemArea, Int32 aItemFlags, [MarshalAs(UnmanagedType.LPStr), In()]  String aCaption,
      Int32 aAmount, [MarshalAs(UnmanagedType.LPStr), In()]  String aDiscountStr, [MarshalAs(UnmanagedType.LPStr), In()]  String aFlag
    );
    /// <summary>
    /// Discount line used by AdjustItem: caption, amount, total discount value, VAT letter and base
    /// price.
    /// </summary>
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 itemDiscount2(Int32 aItemArea, Int32 aItemFlags, [MarshalAs(UnmanagedType.LPStr), In()]  String aCaption,
      Int32 aAmount, Double aTotalDiscountValue, Char aVatRate, Double aBasePrice
    );
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 itemDiscount2_int(Int32 aItemArea, Int32 aItemFlags, [MarshalAs(UnmanagedType.LPStr), In()]  String aCaption,
      Int32 aAmount, Int32 aTotalDiscountValue, [MarshalAs(UnmanagedType.LPStr), In()]  String aDiscountPercent, Int32 aBasePrice
    );
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 itemDiscount2_str(Int32 aItemArea, Int32 aItemFlags, [MarshalAs(UnmanagedType.LPStr), In()]  String aCaption,
      Int32 aAmount, [MarshalAs(UnmanagedType.LPStr), In()]  String aTotalDiscountValueStr, [MarshalAs(UnmanagedType.LPStr), In()]  String aFlag, [MarshalAs(UnmanagedType.LPStr), In()]  String aBasePriceStr
    );
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 subTotal(Int32 aItemArea, Int32 aItemFlags, [MarshalAs(UnmanagedType.LPStr), In()]  String aCaption, Int32 aKind);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 subTotalDiscount(Int32 aItemArea, Int32 aItemFlags, [MarshalAs(UnmanagedType.LPStr), In()]  String aCaption, Int32 aKind,
      Double aDiscountValue
    );
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 subTotalDiscount_int(Int32 aItemArea, Int32 aItemFlags, [MarshalAs(UnmanagedType.LPStr), In()]  String aCaption, Int32 aKind,
      Int32 aDiscountValue
    );
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 subTotalDiscount_str(Int32 aItemArea, Int32 aItemFlags, [MarshalAs(UnmanagedType.LPStr), In()]  String aCaption, Int32 aKind,
      [MarshalAs(UnmanagedType.LPStr), In()]  String aDiscountPercent
    );
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 subTotalDiscount2(Int32 aItemArea, Int32 aItemFlags, [MarshalAs(UnmanagedType.LPStr), In()]  String aCaption, Int32 aKind,
      Double aDiscountValue, Double aBasePrice
    );
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 subTotalDiscount2_int(Int32 aItemArea, Int32 aItemFlags, [MarshalAs(UnmanagedType.LPStr), In()]  String aCaption, Int32 aKind,
      Int32 aDiscountValue, Int32 aBasePrice
    );
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 subTotalDiscount2_str(Int32 aItemArea, Int32 aItemFlags, [MarshalAs(UnmanagedType.LPStr), In()]  String aCaption, Int32 aKind,
      [MarshalAs(UnmanagedType.LPStr), In()]  String aDiscountValueStr, [MarshalAs(UnmanagedType.LPStr), In()]  String aBasePriceStr
    );
    /// <summary>
    /// Used by PrintRecCash for cash deposits and withdrawals, with the amount passed as a double.
    /// </summary>
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 depositeInDrawer(Int32 aType, Int32 aPaymentType, [MarshalAs(UnmanagedType.LPStr), In()]  String aCurrencyShortcutName, Int32 aAmount,
      Double aExchangeRate, Int32 aOrdinalNumber
    );
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 depositeInDrawer_int(Int32 aType, Int32 aPaymentType, [MarshalAs(UnmanagedType.LPStr), In()]  String aCurrencyShortcutName, Int32 aAmount,
      Int32 aExchangeRate, Int32 aOrdinalNumber
    );
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 depositeInDrawer_str(Int32 aType, Int32 aPaymentType, [MarshalAs(UnmanagedType.LPStr), In()]  String aCurrencyShortcutName, Int32 aAmount,
      [MarshalAs(UnmanagedType.LPStr), In()]  String aExchangeRateStr, Int32 aOrdinalNumber
    );
    /// <summary>
    /// Sends a raw escape string to the device. OpenDrawer builds the string.
    /// </summary>
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 setEscapeSequence(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aCommand);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 setPaymentType(Int32 aPaymentType, Int32 aOrdinalNumber, double aExchagneRate, [MarshalAs(UnmanagedType.U1), In()] Boolean aCalculate);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 setPaymentType_int(Int32 aPaymentType, Int32 aOrdinalNumber, Int32 aExchagneRate, Int32 aCalculate);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 setPaymentType2(Int32 aOrdinalNumber, [MarshalAs(UnmanagedType.LPStr), In()]  String aPaymentType, Int32 aNone, double aAmount, [MarshalAs(UnmanagedType.U1), In()] Boolean aCalculate);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 setPaymentType2_int(Int32 aOrdinalNumber, [MarshalAs(UnmanagedType.LPStr), In()]  String aPaymentType, Int32 aNone, Int32 aAmount, Int32 aCalculate);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 setPassword(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aPasswordOld, [MarshalAs(UnmanagedType.LPStr), In()]  String aPasswordNew);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 setPrinterType(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aPrinterTypeName, Int32 aChangePrinterRecovery, Int32 aChangeNullField);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 initFP(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aPassword);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 initFM(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aPassword);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 initELJ(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aPassword);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 inspectionEnabled(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aPassword);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 defiscalizationFM(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aPassword);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 printIntervalFPD(Int32 aPortType, Int32 aType, [MarshalAs(UnmanagedType.LPStr), In()]  String aDateFrom, [MarshalAs(UnmanagedType.LPStr), In()]  String aDateTo);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 printIntervalFPC(Int32 aPortType, Int32 aType, Int32 aFpcIdFrom, Int32 aFpcIdTo);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 printJobCancel(Int32 aPortType);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 confirmNote(Int32 aPortType);
    /// <summary>
    /// Cancels the open document. PrepareForBeginFiscalReceipt passes timeout 0 and a fixed
    /// message.
    /// </summary>
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 destroyParagon(Int32 aPortType, Int32 aTimeout, [MarshalAs(UnmanagedType.LPStr), In()]  String aDisplayMessage);
    /// <summary>
    /// Repeats the last document. PrintCopy uses it for 'LAST', and ReprintLastReceipt uses it for
    /// receipt-type transactions.
    /// </summary>
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 repeatParagon(Int32 aPortType);
    /// <summary>
    /// Prints a text line. PrintNormal passes 0 in the bitmap slot.
    /// </summary>
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 printAnnouncement(Int32 aPortType, Int32 aBitmap, [MarshalAs(UnmanagedType.LPStr), In()]  String aAnnouncement);
    /// <summary>
    /// Non-fiscal text line inside an open document. Used for the cashier and transaction lines,
    /// invoice card lines and receipt messages.
    /// </summary>
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 printAnnouncementNF(Int32 aPortType, Int32 aFiscalPrinterdEnums, [MarshalAs(UnmanagedType.LPStr), In()]  String aAnnouncement);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 printDisplay(Int32 aPortType, Int32 aBitmap, [MarshalAs(UnmanagedType.LPStr), In()]  String aDisplayRowFirst, [MarshalAs(UnmanagedType.LPStr), In()]  String aDisplayRowSecond);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 clearDisplay(Int32 aPortType, Int32 aClearType, [MarshalAs(UnmanagedType.LPStr), In()]  String aClearText);
    /// <summary>
    /// Pre-line text for the next item. SaleItem sets it from the card serial outside invoices.
    /// </summary>
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 setPreline(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aText);
    /// <summary>
    /// Post-line text for the item. SaleItem sets it from the card code outside invoices.
    /// </summary>
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 setPostline(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aText);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 fiscalization(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aPassword, [MarshalAs(UnmanagedType.LPStr), In()]  String aDIC);
    /// <summary>
    /// Sets the module clock from a 14-digit ddMMyyyyHHmmss string.
    /// </summary>
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 setDateTime(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aDateTime);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 setVAT(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aBasicRate, char aAdditionalRateCode, double aAdditionalRate, double aReducedRate);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 setVAT_int(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aBasicRate, [MarshalAs(UnmanagedType.LPStr), In()]  String aAdditionalRateCode, Int32 aAdditionalRate, Int32 aReducedRate);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 setParameter(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aTypeParameter, Int32 aValue, Int32 aGpControl);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 setICO(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aICO, [MarshalAs(UnmanagedType.LPStr), In()]  String aDIC);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 setDIC(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aDIC, [MarshalAs(UnmanagedType.LPStr), In()]  String aICDPH);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 setHeader(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()] String aHeader, Int32 aBitmap, [MarshalAs(UnmanagedType.LPStr), In()] String aType);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 setAdditionalHeader(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aAdditionalHeader);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 setAdditionalFooter(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aAdditionalHeader);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 setEuroExchangeRate(Int32 aPortType, double aExchangeRate);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 setEuroExchangeRate_int(Int32 aPortType, Int32 aExchangeRate);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 loadGHMMC(Int32 aPortType, int aStart, int aStop);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 loadGHMMC1(Int32 aPortType, Int32 aStart, Int32 aStop);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 loadGHNV(Int32 aPortType, Int32 aOption, Int32 aBadDay, Int32 aBadElj, Int32 aBadMemoryStore, Int32 aWithoutComplaint, Int32 aStart, Int32 aStop);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 printReport(Int32 aPortType, char aType, int aResetCounter);
    /// <summary>
    /// Report by type string. PrintDailyReport calls this three-argument form with 'Z' or 'X' and
    /// 1.
    /// </summary>
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 printReport_str(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aType, Int32 aResetCounter);
    /// <summary>
    /// Two-argument overload bound to the same export name as the declaration above.
    /// </summary>
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 printReport_str(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String ayear);

    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 getLastParagon(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), Out()]  System.Text.StringBuilder aDoc, Int32 aBufferlenght);
    /// <summary>
    /// The only read path used here. The module writes the reply for the named variable into aData,
    /// up to aBufferlenght characters. GetVariable wraps it and splits the result.
    /// </summary>
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 getVariable(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aDoc, [MarshalAs(UnmanagedType.LPStr), Out()]  System.Text.StringBuilder aData, Int32 aBufferlenght);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 getIntervalFPC(Int32 aPortType, Int32 aId, Int32 aFrom, Int32 aTo, [MarshalAs(UnmanagedType.LPStr), Out()]  System.Text.StringBuilder aData, Int32 aBufferlenght);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 printJournal(Int32 aPortType, char aPrintType, Int32 aDocumentNumber);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 printJournal_str(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aPrintType, Int32 aDocumentNumber);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 printJournalStructD(Int32 aPortType, char aType, [MarshalAs(UnmanagedType.LPStr), In()]  String aStart, [MarshalAs(UnmanagedType.LPStr), In()]  String aStop);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 printJournalStructD_str(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aType, [MarshalAs(UnmanagedType.LPStr), In()]  String aStart, [MarshalAs(UnmanagedType.LPStr), In()]  String aStop);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 printJournalStructD1(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aType, [MarshalAs(UnmanagedType.LPStr), In()]  String aStart, [MarshalAs(UnmanagedType.LPStr), In()]  String aStop);
    /// <summary>
    /// Prints the journal for the closures aStart to aStop. ReprintLastReceipt passes the same
    /// number twice to print one closure.
    /// </summary>
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 printJournalStructZ(Int32 aPortType, int aStart, int aStop);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 printJournalStructZ1(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aType, Int32 aStart, Int32 aStop);
    /// <summary>
    /// Prints one journal entry chosen by a number string. PrintCopy and PrintJournalRange build
    /// the string from two five-digit fields.
    /// </summary>
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 printJournalStructU(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aNumber);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 getJournal(Int32 aPortType, char aType, Int32 aNumber, [MarshalAs(UnmanagedType.LPStr), Out()]  System.Text.StringBuilder aData, Int32 aBufferlenght);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 getJournal_str(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aType, Int32 aNumber, [MarshalAs(UnmanagedType.LPStr), Out()]  System.Text.StringBuilder aData, Int32 aBufferlenght);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 getJournal_str_tofile(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aType, Int32 aNumber, [MarshalAs(UnmanagedType.LPStr), Out()]   String aFileName);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 getJournalStructZ(Int32 aPortType, Int32 start, Int32 stop, [MarshalAs(UnmanagedType.LPStr), Out()]  System.Text.StringBuilder aData, Int32 aBufferlenght);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 getJournalStructZ_tofile(Int32 aPortType, int start, int stop, [MarshalAs(UnmanagedType.LPStr), Out()] String aFileName);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 getJournalStructZ1(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aType, Int32 aStart, Int32 aStop, [MarshalAs(UnmanagedType.LPStr), Out()]  System.Text.StringBuilder aData, Int32 aBufferlenght);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 getJournalStructZ1_tofile(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aType, Int32 aStart, Int32 aStop, [MarshalAs(UnmanagedType.LPStr), Out()]  String aFileName);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 getJournalStructU(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  System.Text.StringBuilder aType, [MarshalAs(UnmanagedType.LPStr), In()]  System.Text.StringBuilder aNumber, Int32 aBufferlenght);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 saveJournalToFile(Int32 aPortType, char aType, Int32 aNumber, [MarshalAs(UnmanagedType.LPStr), In()]  String aFileName);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 saveJournalToFile_str(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aType, Int32 aNumber, [MarshalAs(UnmanagedType.LPStr), In()]  String aFileName);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 printBC(Int32 aPortType, Int32 aBitmap, [MarshalAs(UnmanagedType.LPStr), In()]  String aText);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 setDKP(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aDisplayRowFirst, [MarshalAs(UnmanagedType.LPStr), In()]  String aDisplayRowSecond);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 setBCparm(Int32 aPortType, Int32 aHeight, Int32 aWidth, Int32 aHriFont, Int32 aHriPosition);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 setPRNcolumns(Int32 aPortType, Int32 aColumns);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 setPParameter(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aStrParameter, Int32 aPositionLine, Int32 aPositionChar);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 setProfile(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aProfileName, Int32 aForce);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 closeELJcard(Int32 aPortType);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 setPRNBd(Int32 aPortType, Int32 aBaudRate);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 setDeltaSI(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aDelta, Int32 aReserved);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 setDispF(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aDataString, Int32 aDataType);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 inspectionE1(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aPassword, Int32 aDataType);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 verifyCRCELJ(Int32 aPortType, Int32 aStatus);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 freeID(Int32 aPortType, [MarshalAs(UnmanagedType.U1), In()] Boolean aOverPrint, [MarshalAs(UnmanagedType.LPStr), Out()]  String aReceiptNumber);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 swReset(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aPassword);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 restoreBCKP(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aPassword);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 testPegasFM(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), In()]  String aData, Int32 aResultType);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 getBCKP(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), Out()]  String aFilePath, Int32 aDocument, [MarshalAs(UnmanagedType.LPStr), Out()]  System.Text.StringBuilder aData, Int32 aBufferLenght);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 saveBCKP(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), Out()]  String aFilePath, Int32 aDocument, [MarshalAs(UnmanagedType.LPStr), In()]  String aData);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 getRAMMP(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), Out()]  String aFilePath, [MarshalAs(UnmanagedType.LPStr), Out()]  System.Text.StringBuilder aData, Int32 aBufferLenght);
    [DllImport("FMInterfaceDLL.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 saveRAMMP(Int32 aPortType, [MarshalAs(UnmanagedType.LPStr), Out()]  String aFilePath, [MarshalAs(UnmanagedType.LPStr), In()]  String aData);
    #endregion
    #region PROPERTIES
    //---------------------------------------------------------
    public Int32 VatSlotCount
    {
      get
      {
        // Always 8, the same value VatRateLabelCount returns as roTax.Length.
        return BUFFER_SIZE;
      }
    }

    public Int32 LastStatus
    {
      get
      {
        // Returns roPortNumber, which the constructor sets to 0.
        return roPortNumber;
      }
    }

    public Boolean IsOpen
    {
      get
      {
        // True from a successful port open in Open until the next Close.
        return roCommunicationPortConnected;
      }
    }

    public Int32 ComPortNumber
    {
      get
      {
        return roCommunicationPort;
      }
    }

    public Int32 BaudRate
    {
      get
      {
        return roCommunicationSpeed;
      }
    }

    public Boolean IsPrinterReady
    {
      get
      {
        return roPrinterReady;
      }
    }
    //---------------------------------------------------------
    public String PrinterModel
    {
      get
      {
        // Returns the F71 text built by readEJCardSerialNumber; null until that has run.
        return roFiscalMemorySerialNumber;
      }
    }

    public String SerialNumber
    {
      get
      {
        return roSerialNumber;
      }
    }
    //---------------------------------------------------------
    public Int32 GetStatus()
    {
      // Last F11 state cached by ReadStatus, not a fresh query. Call ReadStatus first for a
      // current value.
      return roFiscalPrinterState;
    }

    public Boolean GetIsOpen()
    {
      // Cached result of the last GetDailyBalanceRequired call; false before any call.
      return roFiscalDayOpen;
    }

    public DateTime GetDeviceTime()
    {
      // Open-day date cached by GetDailyBalanceRequired. It is the default DateTime before that
      // call and DateTime.MinValue if its date read failed.
      return roFiscalPrinterOpenDateTime;
    }

    public Boolean IsLocked
    {
      get
      {
        // Reports roDailyReportNeeded, which the constructor sets to false.
        return roDailyReportNeeded;
      }
    }
    //---------------------------------------------------------
    public Int32 GetCountDailyReport()
    {
      // One less than the E11 value, or -1 after a failed ReadDailyClosureCount.
      return roCountDailyReport;
    }

    /// <summary>
    /// Overwrites the cached count only; nothing is sent to the device. ReprintLastReceipt takes
    /// the closure number from this value.
    /// </summary>
    public void SetCountDailyReport(Int32 value)
    {
      roCountDailyReport = value;
    }

    public Int32 ReceiptCount
    {
      get
      {
        // Cached E21 value from ReadReceiptCount. GenerateReportX2 prints it as the document
        // count.
        return roCountReceipt;
      }
      set
      {
        roCountReceipt = value;
      }
    }

    public Int32 CashInCount
    {
      get
      {
        // Cached value from ReadCashInCount. GenerateReportX2 also prints it as the cash in/out
        // total line.
        return roCountCashIn;
      }
      set
      {
        roCountCashIn = value;
      }
    }

    public Int32 CashOutCount
    {
      get
      {
        return roCountCashOut;
      }
      set
      {
        roCountCashOut = value;
      }
    }

    public Int32 InvoiceCount
    {
      get
      {
        // Cached value filled by ReadInvoiceCount.
        return roCountCashInOut;
      }
      set
      {
        roCountCashInOut = value;
      }
    }
    //---------------------------------------------------------
    public String CashierName
    {
      get
      {
        return roCashierName;
      }
      set
      {
        roCashierName = value;
      }
    }

    public String GetVatRateLabel(Int32 index)
    {
      // Valid indexes are 0 to 7. Slot 0 is null, and any index outside that range throws
      // IndexOutOfRangeException.
      return roTax[index];
    }

    public void SetVatRateLabel(Int32 index, String value)
    {
      // Changes the cache only. The next readTaxesInfo run overwrites slots 1 to 7.
      roTax[index] = value;
    }

    public Int32 VatRateLabelCount()
    {
      return roTax.Length;
    }

    public String HeaderLine
    {
      get
      {
        return roHeaderLine;
      }
      set
      {
        // Wraps the value as " value -" and left-pads it with '-' to 42 characters. For "ABC" this
        // gives 36 dashes followed by " ABC -". A value longer than 38 characters is not padded.
        roHeaderLine = (" " + value + " -").PadLeft(42, '-');
      }
    }

    public Boolean PrintFiscalReceipt
    {
      get
      {
        // Set from the PrintFiscalReceipt option; true by default.
        return roPrintFiscalReceipt;
      }
    }

    public Boolean PrintDuplicateReceipt3
    {
      get
      {
        // Set from the PrintDuplicateReceipt option; false from the constructor.
        return roPrintDuplicateReceipt;
      }
    }

    public Boolean PrintDeliveryNote
    {
      get
      {
        return roPrintDeliveryNote;
      }
      set
      {
        roPrintDeliveryNote = value;
      }
    }

    public Boolean PrintPaymentsReport
    {
      get
      {
        return roPrintPaymentsReport;
      }
    }

    public Boolean PrintNcDocument
    {
      get
      {
        // Backed by roPrintPositiveReport, which the Print_NC option sets.
        return roPrintPositiveReport;
      }
    }

    public Boolean PrintOcDocument
    {
      get
      {
        // Backed by roPrintOCReport, which the Print_OC option sets.
        return roPrintOCReport;
      }
    }

    public Boolean HasJournalBackupCard
    {
      get
      {
        // Set by ReadJournalBackupCard from field 1 of F11; false until then.
        return roJournalBackupCard;
      }
    }

    public Boolean UsePaymentTypeTable
    {
      get
      {
        // While this is false, MapPaymentType returns 0 for every name.
        return roValidTaxPaymentType;
      }
    }

    public Int32 PaymentTypeCount
    {
      get
      {
        // 16 from the field initializer. MapPaymentType searches slots 1 up to this count.
        return roTaxPaymentTypeCount;
      }
    }

    public String GetPaymentTypeName(Int32 index)
    {
      // Slots 1 to 16 hold names from readFiscalPayTypeOrder, slot 0 and slots 17 to 20 are null,
      // and an index of 21 or more throws.
      return roTaxPaymentType[index];
    }

    public void SetPaymentTypeName(Int32 index, String value)
    {
      roTaxPaymentType[index] = value;
    }

    public Int32 PaymentTypeNameCount()
    {
      // Returns 21, the array length, which is larger than PaymentTypeCount.
      return roTaxPaymentType.Length;
    }

    public List<string> NontaxPaymentTypes
    {
      get
      {
        // Returns the live list, so items a caller adds are seen by the duplicate check in
        // ReadOptions.
        return roNonTaxPayments;
      }
      set
      {
        // Replacing the list drops names read earlier. Later ReadOptions calls append to the new
        // list.
        roNonTaxPayments = value;
      }
    }

    public String PaymentCashDescription
    {
      get
      {
        // Text after 'PaymentCashDescription = ' in the options; empty from the constructor.
        return roPaymentCashDescription;
      }
    }

    public String PaymentCardDescription
    {
      get
      {
        // Text after 'PaymentCardDescription = ' in the options; empty from the constructor.
        return roPaymentCardDescription;
      }
    }

    public Boolean CheckBoundItem
    {
      get
      {
        return roCheckBoundItem;
      }
      set
      {
        roCheckBoundItem = value;
      }
    }

    public List<string> BoundItems
    {
      get
      {
        // Returns the live list that ReadOptions appends BoundItem_ values to.
        return roBoundItems;
      }
      set
      {
        // Swaps in a new list. Later BoundItem_ option lines are appended to it.
        roBoundItems = value;
      }
    }

    public List<string> HeaderLines
    {
      get
      {
        // Filled by ReadHeaderLines from F31 to F36. PrintHeaderLines and GenerateReportX2 read
        // it.
        return roHeaderLines;
      }
      set
      {
        // ReadHeaderLines clears and refills whichever list is assigned here.
        roHeaderLines = value;
      }
    }

    public Boolean PrintFooter
    {
      get
      {
        // Set by the PrintFooter option; false until that option is read.
        return roPrintFooter;
      }
    }

    public Boolean PrintFooterNegativeTotal
    {
      get
      {
        // Backed by roPrintNegativeReport, which the PrintFooter_NegativeTotal option sets.
        return roPrintNegativeReport;
      }
    }

    public String FooterRewritingSymbol
    {
      get
      {
        return roFooterRewritingSymbol;
      }
      set
      {
        roFooterRewritingSymbol = value;
      }
    }

    public List<string> FooterLines
    {
      get
      {
        // The same list ReadOptions appends footer lines to and PrintFooterLines prints.
        return roFooter;
      }
      set
      {
        roFooter = value;
      }
    }

    public Int32 BinJournalLimit
    {
      get
      {
        // Journal size in bytes set by ReadBinJournalLimit; 0 until that runs.
        return roJournalPaperSize;
      }
    }

    #endregion
    //-------------------------------------------------------------------------------
    #region METODY

    public FiscalPrinterDriver3(Logger aParent)
    {
      // roIndex (1) is passed as the first argument of every device call.
      eParent = aParent;
      roIndex = 1;
      roItemArea = 0;
      roPortNumber = 0;
      roCommunicationPortConnected = false;
      roPrintDuplicateReceipt = false;
      roCommunicationPort = 0;
      roSerialNumber = "";
      roCashierName = "";
      roReceiptTypeDescription = "";
      roPrintFiscalReceipt = true;
      roFiscalDayOpen = false;
      roDailyReportNeeded = false;
      roJournalBackupCard = false;
      roHeaderLine = "";
      roPrintDeliveryNote = false;
      roPaymentCashDescription = "";
      roPaymentCardDescription = "";
      // Fields not assigned here keep their initializers or type defaults: roTypeTransaction 0
      // (TT_NONE), roTaxPaymentTypeCount 16, roValidTaxPaymentType true, roFiscalPrinterState 0
      // and roCommunicationSpeed 0.
      roPrintPaymentsReport = false;
    }

    //-------------------------------------------------------------------------------
    public Int32 Open(List<string> aOptions)
    {
      // Goes through the HeaderLine setter, so the stored value is not empty. ' ' + '' + ' -'
      // gives the three characters '  -', which are left-padded with '-' to 42, so the result is
      // 39 dashes, two spaces and a dash.
      this.HeaderLine = String.Empty;

      // Fills port, speed, flags, footer lines and the other options. Open goes on whatever
      // ReadOptions returns, with the port and speed as they stand after the parse.
      this.ReadOptions(aOptions);

      Int32 loRet;
      try
      {
        // Ports COM10 and above must be opened through the \\.\ device namespace on Windows. Lower
        // ports use the plain name.
        if (roCommunicationPort < 10)
        {
          loRet = openFMBaud("COM" + roCommunicationPort, roCommunicationSpeed);
        }
        else
        {
          loRet = openFMBaud(@"\\.\COM" + roCommunicationPort, roCommunicationSpeed);
        }

        // A non-zero result is logged with its description and returned. The connected flag stays
        // false and no state is read.
        if (loRet != DEVICE_OK)
        {
          eParent.Log(PRODUCT_NAME, "_Pegas_OpenBaudRate('COM" + roCommunicationPort + "', " + roCommunicationSpeed + ") - Error: " + this.GetErrorDescription(loRet));
          return loRet;
        }
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "_Pegas_OpenBaudRate('COM" + roCommunicationPort + "', " + roCommunicationSpeed + ") - Exception: " + ex.Message);
        // Failures such as a native library that cannot be loaded arrive here and are returned as
        // DEVICE_EXCEPTION.
        return DEVICE_EXCEPTION;
      }
      eParent.Log(PRODUCT_NAME, "Komunikácia s fiškálom otvorená na porte 'COM" + roCommunicationPort + "'.");
      // Marked connected as soon as the port opens, even if the state checks below fail.
      roCommunicationPortConnected = true;

      // 1. Zistenie stavu fiškálnej tlačiarne
      loRet = this.ReadStatus();
      // ReadStatus stores the F11 state in roFiscalPrinterState, which the S70 test and the log
      // line below use.
      if (loRet != DEVICE_OK)
      {
        // Returning here leaves the port open and IsOpen true. This path does not call Close.
        return loRet;
      }

      // Ak je plánovaný posun dátumu, tak nastav aktuálny dátum a čas do fiškálky
      if (roFiscalPrinterState == 70)
      {
        // GetFiscalStateDescription describes S70 as needing the date and time set. The PC clock
        // is written in ddMMyyyyHHmmss form, and if that fails Open stops with the device code.
        loRet = this.executeSetDateTime(DateTime.Now.ToString("ddMMyyyyHHmmss"));
        if (loRet != DEVICE_OK)
        {
          eParent.Log(PRODUCT_NAME, "Fiškálna tlačiareň je v stave S70 ! Nepodarilo sa nastavenie dátumu a času do fiškálnej tlačiarne.");
          return loRet;
        }
      }

      eParent.Log(PRODUCT_NAME, "Fiškálna tlačiareň je v stave 'S" + roFiscalPrinterState + "' - " + GetFiscalStateDescription(roFiscalPrinterState) + ".");

      // 2. Zistenie poctu dennych uzaverok
      loRet = this.ReadDailyClosureCount();
      // Refreshes roCountDailyReport. A read failure returns its code here, so the negative test
      // below only sees successfully parsed values.
      if (loRet != DEVICE_OK)
      {
        return loRet;
      }

      // Only a failed E11 read leaves the count negative.
      if (roCountDailyReport < 0)
      {
        // Reached after a successful read when E11 reported 0 or less, because one is subtracted;
        // for example a reply of '0' stores -1.
        eParent.Log(PRODUCT_NAME, "   Nesprávne vyčítaný počet denných uzávierok z fiškálnej tlačiarne !");
        return DEVICE_ERROR;
      }
      else
      {
        eParent.Log(PRODUCT_NAME, "   Počet denných uzávierok vo fiškálnej tlačiarni je : " + roCountDailyReport + ".");
      }

      // Reads F51 into roJournalOccupiedBytes. Unlike the header and footer reads below, a failure
      // here fails Open.
      loRet = this.ReadBinJournalUsage();
      if (loRet != DEVICE_OK)
      {
        return loRet;
      }

      // Header and footer read failures are only logged and do not fail the connection.
      loRet = this.ReadHeaderLines();
      if (loRet != DEVICE_OK)
      {
        string ls = String.Empty;
        this.ReadErrorText(loRet, out ls);
        eParent.Log(PRODUCT_NAME, "   Pri načítaní hlavičky z fiškálnej tlačiarne nastala chyba : " + loRet + " - " + ls + ".");
      }
      
      loRet = this.ReadFooterLines();
      if (loRet != DEVICE_OK)
      {
        string ls = String.Empty;
        this.ReadErrorText(loRet, out ls);
        eParent.Log(PRODUCT_NAME, "   Pri načítaní pätičky z fiškálnej tlačiarne nastala chyba : " + loRet + " - " + ls + ".");
      }
     
      // Success is returned even when reading the header failed. The header cache then holds
      // whatever lines were read before the error.
      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    
    public Int32 Close()
    {
      // closeFM gives no result to check, so Close always reports DEVICE_OK, even when no port was
      // opened.
      closeFM();
      roCommunicationPortConnected = false;
      return DEVICE_OK;
    }

    public Int32 ReadHeaderLines()
    {
      // Cleared before reading. A failure part-way keeps only the lines read before it, and a
      // failure on F31 leaves the list empty.
      roHeaderLines.Clear();

      // Reads header variables F31 to F36. Blank or whitespace-only lines are dropped, so
      // HeaderLines can hold fewer than six entries.
      for (Int32 i = 6, liIndex = 1; liIndex <= i; liIndex++)
      {
        try
        {
          // liIndex runs 1 to 6, so the names queried are F31 to F36 in order.
          string fcallName = "F3" + liIndex;
          String[] pole = this.GetVariable(fcallName);
          if (pole == null)
          {
            eParent.Log(PRODUCT_NAME, "GetVariable('" + fcallName + "') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Zariadenie neodpovedá.");
            return DEVICE_ERROR;
          }
          // Each header variable must come back as exactly two fields, with the text in field 1.
          // Any other count aborts the whole read.
          if (pole.Length != 2)
          {
            eParent.Log(PRODUCT_NAME, "GetVariable('" + fcallName + "') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 2, prijatá dĺžka: " + pole.Length + ").");
            return DEVICE_ERROR;
          }
          String value = pole[1];
          // The second test drops lines that are only spaces. Kept lines are stored as GetVariable
          // returned them, without trimming.
          if (!String.IsNullOrEmpty(value) && !String.IsNullOrEmpty(value.Trim()))
          {
            roHeaderLines.Add(value);
          }
        }
        catch (Exception ex)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable(...) - Exception: " + ex.Message);
          return DEVICE_EXCEPTION;
        }
      }

      return DEVICE_OK;
    }

    public Int32 ReadFooterLines()
    {
      // Returns DEVICE_OK without querying the device. Footer lines come only from FooterTextLine_
      // options in ReadOptions.
      return DEVICE_OK;
    }

    public Int32 RecordPayment(String aName, Decimal aAmount, String aText)
    {
      return DEVICE_OK;
    }

    public Int32 RecordPaymentDetail(String aName, Decimal aAmount, String aText)
    {
      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 BeginNonFiscal()
    {
      Int32 loRet = 0;

      // liUT 0 fills the second argument of paragonBegin, as in every Begin method. liTU is the
      // document-kind number sent as the third argument.
      Int32 liUT = 0;
      Int32 liTU = 3;

      //Inicializacia fiskalnej tlaciarne
      loRet = this.PrepareForBeginFiscalReceipt();
      if (loRet != DEVICE_OK)
      {
        eParent.Log(PRODUCT_NAME, "PrepareForParagonBegin() - Error: " + this.GetErrorDescription(loRet));
        eParent.Log(PRODUCT_NAME, "BeginNonFiscal() - Error: " + "Fiškálna tlačiareň nie je pripravená na tlačenie dokladov.");
        return loRet;
      }

      // The receipt kind is passed as the third argument: 3 here, 0 for a sale, 5 for cash in/out,
      // 9 for an invoice. The first argument is the port index roIndex.
      loRet = paragonBegin(roIndex, liUT, liTU, 1, 0, 0, roHeaderBitmap);
      if (loRet != DEVICE_OK)
      {
        eParent.Log(PRODUCT_NAME, "_Pegas_ParagonBegin(...) - Error: " + this.GetErrorDescription(loRet));
        return loRet;
      }
      // Unlike the other Begin methods, this leaves roTypeTransaction and roReceiptTypeDescription
      // unchanged. A later ReprintLastReceipt or EndFiscalReceipt therefore acts on the kind and
      // description of the previous document.
      return DEVICE_OK;
    }
    //-------------------------------------------------------------------------------

    public Int32 PrintHeaderLines()
    {
      // Each header line is printed padded to 42 characters, followed by one blank 42-character
      // line whenever the list is not empty.
      foreach (string footetLine in roHeaderLines)
      {
        // Null or empty entries are skipped. ReadHeaderLines never stores them, but the
        // HeaderLines setter can. Printing stops at the first failing line and returns its code,
        // so later lines and the blank line are not printed.
        if (!string.IsNullOrEmpty(footetLine))
        {
          // 'SHOP' is sent as 'SHOP' followed by 38 spaces. A line of 42 or more characters is
          // sent unchanged, because PadRight never cuts.
          Int32 liRetVal = this.PrintNormal(footetLine.PadRight(42));
          if (liRetVal != DEVICE_OK)
          {
            return liRetVal;
          }
        }
      }
      if (roHeaderLines.Count > 0)
      {
        Int32 liRetVal = this.PrintNormal("".PadRight(42));
        if (liRetVal != DEVICE_OK)
        {
          return liRetVal;
        }
      }
      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 PrintNormal(String aText)
    {
      // The text is sent as given, with no padding or cutting. The callers in this class pad to 42
      // characters first.
      Int32 lResult = 0;
      Int32 liUT = 0;

      // Empty or null text is skipped without error.
      if (!String.IsNullOrEmpty(aText))
      {
        //Tlac Textu
        lResult = printAnnouncement(roIndex, liUT, aText);
        if (lResult != DEVICE_OK)
        {
          eParent.Log(PRODUCT_NAME, "_Pegas_PrintAnnouncement(...) - Error: " + this.GetErrorDescription(lResult));
          return lResult;
        }
      }
      return DEVICE_OK;
    }

    /// <summary>
    /// Prints roFooter without looking at the PrintFooter flag. It stops at the first failing line
    /// and returns that line's code.
    /// </summary>
    public Int32 PrintFooterLines()
    {
      // The footer starts with a blank 42-character line, but only when there are footer lines.
      if (roFooter.Count > 0)
      {
        Int32 lResult = this.PrintNormal("".PadRight(42));
        if (lResult != DEVICE_OK)
        {
          return lResult;
        }
      }
      foreach (string footerLine in roFooter)
      {
        if (!string.IsNullOrEmpty(footerLine))
        {
          Int32 liRetVal = this.PrintNormal(footerLine.PadRight(42));
          if (liRetVal != DEVICE_OK)
          {
            return liRetVal;
          }
        }
      }

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 EndNonFiscal(Boolean aInsertFooter)
    {
      Int32 lResult = 0;
      Int32 liUT = 0;

      // Closes with roTrailerBitmap, the same call EndFiscalReceipt ends with, but no cashier or
      // transaction lines are printed first.
      lResult = paragonEnd(roIndex, liUT, roTrailerBitmap);
      if (lResult != DEVICE_OK)
      {
        eParent.Log(PRODUCT_NAME, "_Pegas_ParagonEnd(...) - Error: " + this.GetErrorDescription(lResult));
        return lResult;
      }
      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------

    public Int32 BeginSimpleInvoice(String aDescription)
    {
      Int32 lResult = 0;
      Int32 liUT = 0;
      Int32 liTU = 9;//TU -  9 – faktúra

      // Stored before the state check, so it is kept even if the invoice fails to open, and the
      // next EndFiscalReceipt prints it.
      roReceiptTypeDescription = aDescription;
      lResult = this.PrepareForBeginFiscalReceipt();
      if (lResult != DEVICE_OK)
      {
        eParent.Log(PRODUCT_NAME, "PrepareForParagonBegin() - Error: " + this.GetErrorDescription(lResult));
        eParent.Log(PRODUCT_NAME, "BeginSimpleInvoice() - Error: " + "Fiškálna tlačiareň nie je pripravená na tlačenie dokladov.");
        return lResult;
      }
      // Document kind 9 opens the invoice. SaleItem's invoice branch depends on TT_SIMPLE_INVOICE,
      // which is set below.
      lResult = paragonBegin(roIndex, liUT, liTU, 1, 0, 0, roHeaderBitmap);
      if (lResult != DEVICE_OK)
      {
        eParent.Log(PRODUCT_NAME, "_Pegas_ParagonBegin(...) - Error: " + this.GetErrorDescription(lResult));
        return lResult;
      }

      // Set only after paragonBegin succeeds. On any earlier failure roTypeTransaction keeps the
      // kind of the previous document.
      roTypeTransaction = TT_SIMPLE_INVOICE;

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    private Int32 PrepareForBeginFiscalReceipt()
    {
      Int32 lResult = 0;
      // Polls F11 every 500 ms for up to about 5 s (TickCount in ms). If there is still no answer,
      // the method returns DEVICE_ERROR without logging.
      Int32 liT = System.Environment.TickCount;
      // -1 is only a start value. The loop either replaces it with the parsed state or leaves the
      // method.
      Int32 fiscalPrinterState = -1;
      try
      {
        while (true)
        {
          // A null reply counts as no answer and is retried. A reply with the wrong field count
          // fails at once, without a retry.
          String[] pole = this.GetVariable("F11");
          if (pole != null)
          {
            if (pole.Length != 8)
            {
              eParent.Log(PRODUCT_NAME, "GetVariable('F11') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 8, prijatá dĺžka: " + pole.Length + ").");
              return DEVICE_ERROR;
            }
            // A non-numeric state field throws FormatException, which the catch below returns as
            // DEVICE_EXCEPTION.
            fiscalPrinterState = Convert.ToInt32(pole[POS_F_STATE]);
            break;
          }
          // From a start tick T, polls run about every 500 ms, and the test becomes true at T +
          // 5000. That allows roughly eleven polls before DEVICE_ERROR.
          if (liT + 5000 <= System.Environment.TickCount)
          {
            return DEVICE_ERROR;
          }
          System.Threading.Thread.Sleep(500);
        }

        //Preskumanie a pripadana inicializacia tlaciarne
        switch (fiscalPrinterState)
        {
          // GetFiscalStateDescription describes S0 as system settings. sellingDayBegin opens the
          // selling day, and the method then returns success without reading the state again.
          case 0:
            lResult = sellingDayBegin(roIndex, 1);//Pokus o otvorenie predajneho dna
            if (lResult != DEVICE_OK)
            {
              eParent.Log(PRODUCT_NAME, "_Pegas_SellingDayBegin(...) - Error: " + this.GetErrorDescription(lResult));
              return lResult;
            }
            break;
          case 10:
          case 20:
            // States 10 and 20 are described as an unfinished internal document and an unfinished
            // cash deposit or withdrawal. paragonEnd closes it with 0 in the trailer-bitmap slot.
            lResult = paragonEnd(roIndex, 0, 0);
            if (lResult != DEVICE_OK)
            {
              eParent.Log(PRODUCT_NAME, "_Pegas_ParagonEnd(...) - Error: " + this.GetErrorDescription(lResult));
              return lResult;
            }
            break;
          case 2:
          case 3:
          case 4:
          case 32:
          case 33:
          case 34:
            // In any of these states the open document is cancelled with destroyParagon, timeout 0
            // and the fixed message text.
            lResult = destroyParagon(roIndex, 0, "Doklad zrušený ...");//Storno dokladu
            if (lResult != DEVICE_OK)
            {
              eParent.Log(PRODUCT_NAME, "_Pegas_DestroyParagon(...) - Error: " + this.GetErrorDescription(lResult));
              return lResult;
            }
            break;
          //Ak je plánovaný posun dátumu, tak nastav aktuálny dátum a čas do fiškálky
          case 70:
            // The clock string has the form ddMMyyyyHHmmss, e.g. 5 Mar 2024 14:07:09 gives
            // "05032024140709".
            string context = DateTime.Now.ToString("ddMMyyyyHHmmss");
            // Only the clock is set. The state is not read again before the caller opens its
            // document.
            lResult = setDateTime(roIndex, context);
            if (lResult != DEVICE_OK)
            {
              eParent.Log(PRODUCT_NAME, "_Pegas_SetDateTime(...) - Error: " + this.GetErrorDescription(lResult));
              return lResult;
            }
            break;
          //Chybové
          case 113:
          case 114:
            // S113 (service inspection due) and S114 (fewer than 50 closure records left) refuse
            // the document without a log entry here. ReadInspectionStatus reports these two
            // states.
            return DEVICE_ERROR;
          case 1:
            // S1, an open selling day with nothing pending, needs no action.
            break;
          default:
            // This exception is caught below and logged there, so it never leaves the method.
            throw new InvalidOperationException("Chybný stav fiškálneho modulu (" + GetFiscalPrinterState(fiscalPrinterState) + ").");
        }
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "PrepareForParagonBegin() - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 BeginSaleReceipt(String aDescription)
    {
      Int32 lResult = 0;
      Int32 liUT = 0;
      // Kind 0 opens a sale receipt. BeginReturn goes through this same path.
      Int32 liTU = 0;

      roReceiptTypeDescription = aDescription;
      lResult = this.PrepareForBeginFiscalReceipt();
      if (lResult != DEVICE_OK)
      {
        eParent.Log(PRODUCT_NAME, "PrepareForParagonBegin() - Error: " + this.GetErrorDescription(lResult));
        eParent.Log(PRODUCT_NAME, "BeginSaleReceipt() - Error: " + "Fiškálna tlačiareň nie je pripravená na tlačenie dokladov.");
        return lResult;
      }
      lResult = paragonBegin(roIndex, liUT, liTU, 1, 0, 0, roHeaderBitmap);
      if (lResult != DEVICE_OK)
      {
        eParent.Log(PRODUCT_NAME, "_Pegas_ParagonBegin(...) - Error: " + this.GetErrorDescription(lResult));
        return lResult;
      }

      // With TT_SALES_RECEIPT, SaleItem puts the card serial and card code into the pre-line and
      // post-line instead of separate text lines.
      roTypeTransaction = TT_SALES_RECEIPT;

      return DEVICE_OK;
    }

    public Int32 BeginReturn(String aDescription)
    {
      // A return opens as an ordinary sale receipt with TT_SALES_RECEIPT. Returned goods are
      // entered through SaleItem with item type 3.
      return this.BeginSaleReceipt(aDescription);
    }

    //-------------------------------------------------------------------------------

    public Int32 BeginCashIn(String aDescription)
    {
      Int32 lResult = 0;
      Int32 liUT = 0;
      // Cash-in and cash-out both open kind 5. Only roTypeTransaction, set below, tells
      // PrintRecCash which direction to send.
      Int32 liTU = 5;

      roReceiptTypeDescription = aDescription;
      lResult = this.PrepareForBeginFiscalReceipt();
      if (lResult != DEVICE_OK)
      {
        eParent.Log(PRODUCT_NAME, "PrepareForParagonBegin() - Error: " + this.GetErrorDescription(lResult));
        eParent.Log(PRODUCT_NAME, "BeginCashIn() - Error: " + "Fiškálna tlačiareň nie je pripravená na tlačenie dokladov.");
        return lResult;
      }

      lResult = paragonBegin(roIndex, liUT, liTU, 1, 0, 0, roHeaderBitmap);
      if (lResult != DEVICE_OK)
      {
        eParent.Log(PRODUCT_NAME, "_Pegas_ParagonBegin(...) - Error: " + this.GetErrorDescription(lResult));
        return lResult;
      }

      roTypeTransaction = TT_CASH_IN;

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------

    public Int32 BeginCashOut(String aDescription)
    {
      Int32 lResult = 0;
      Int32 liUT = 0;
      // Same document kind as BeginCashIn. The direction is carried only by TT_CASH_OUT in
      // roTypeTransaction.
      Int32 liTU = 5;

      roReceiptTypeDescription = aDescription;
      lResult = this.PrepareForBeginFiscalReceipt();
      if (lResult != DEVICE_OK)
      {
        eParent.Log(PRODUCT_NAME, "PrepareForParagonBegin() - Error: " + this.GetErrorDescription(lResult));
        eParent.Log(PRODUCT_NAME, "BeginCashOut() - Error: " + "Fiškálna tlačiareň nie je pripravená na tlačenie dokladov.");
        return lResult;
      }

      lResult = paragonBegin(roIndex, liUT, liTU, 1, 0, 0, roHeaderBitmap);
      if (lResult != DEVICE_OK)
      {
        eParent.Log(PRODUCT_NAME, "_Pegas_ParagonBegin(...) - Error: " + this.GetErrorDescription(lResult));
        return lResult;
      }

      roTypeTransaction = TT_CASH_OUT;

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 SaleItem(Int32 aItemType, String aName, Int32 aAmount, Int32 aUnitPrice, Int32 aVAT, Int32 aSaleTotalPrice, String aPLU, String aCardserial, String aCardcode, String aDiscription, String aBarCodeEAN128)
    {
      Int32 loRet = 0;
      Int32 liUT = 0;

      // The caption is cut to 40 characters before it is sent.
      if (aName.Length > 40)
      {
        // A 45-character name is sent as its first 40 characters, and shorter names are sent
        // unchanged.
        aName = aName.Substring(0, 40);
      }
      char csDPH;
      // The VAT level must be 1 to 5; for example 2 gives 'B'. Any other level returns
      // DEVICE_ERROR before anything is sent for this item.
      loRet = this.ConvertIndexTaxLevel(aVAT, out csDPH);
      if (loRet != DEVICE_OK)
      {
        return loRet;
      }

      // On an invoice, the card serial and code are printed as non-fiscal text before and after
      // the item. On other documents they go into the device's pre-line and post-line.
      if (roTypeTransaction == TT_SIMPLE_INVOICE)
      {
        if (!string.IsNullOrEmpty(aCardserial))
        {
          // On an invoice, the card serial is printed as its own non-fiscal line before the item
          // line.
          loRet = printAnnouncementNF(roIndex, liUT, aCardserial);
          if (loRet != DEVICE_OK)
          {
            eParent.Log(PRODUCT_NAME, "_Pegas_PrintAnnouncementNF(...) - Error: " + this.GetErrorDescription(loRet));
            return loRet;
          }
        }
      }
      else
      {
        if (!string.IsNullOrEmpty(aCardserial))
        {
          // The pre-line and post-line are set before the item is sent, so they apply to the item
          // that follows.
          loRet = setPreline(roIndex, aCardserial);
          if (loRet != DEVICE_OK)
          {
            eParent.Log(PRODUCT_NAME, "_Pegas_SetPreline(...) - Error: " + this.GetErrorDescription(loRet));
            return loRet;
          }
        }
        if (!string.IsNullOrEmpty(aCardcode))
        {
          loRet = setPostline(roIndex, aCardcode);
          if (loRet != DEVICE_OK)
          {
            eParent.Log(PRODUCT_NAME, "_Pegas_SetPreline(...) - Error: " + this.GetErrorDescription(loRet));
            return loRet;
          }
        }
      }

      switch (aItemType)
      {
        case 1://Predaj polozky
          // Quantities and prices arrive in thousandths. For example, an amount of 1500 becomes
          // 1.5 and a unit price of 2490 becomes 2.49. Item types other than 1 and 3 send no item
          // but still return DEVICE_OK.
          loRet = itemSale(roIndex, liUT, aName, (aAmount / 1000d), csDPH, (aUnitPrice / 1000d), (aSaleTotalPrice / 1000d), aPLU);
          if (loRet != DEVICE_OK)
          {
            eParent.Log(PRODUCT_NAME, "_Pegas_ItemSale(...) - Error: " + this.GetErrorDescription(loRet));
            return loRet;
          }
          break;
        case 3://Vratenie tovaru
          // Returns use the same thousandths scaling and VAT letter as sales.
          loRet = itemReturn(roIndex, liUT, aName, (aAmount / 1000d), csDPH, (aUnitPrice / 1000d), (aSaleTotalPrice / 1000d), aPLU);
          if (loRet != DEVICE_OK)
          {
            eParent.Log(PRODUCT_NAME, "_Pegas_ItemReturn(...) - Error: " + this.GetErrorDescription(loRet));
            return loRet;
          }
          break;
      }

      // The card code line follows the item only on invoices. Other documents received it as the
      // post-line above.
      if (roTypeTransaction == TT_SIMPLE_INVOICE && !string.IsNullOrEmpty(aCardcode))
      {
        loRet = printAnnouncementNF(roIndex, liUT, aCardcode);
        if (loRet != DEVICE_OK)
        {
          eParent.Log(PRODUCT_NAME, "_Pegas_PrintAnnouncementNF(...) - Error: " + this.GetErrorDescription(loRet));
          return loRet;
        }
      }
      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 AdjustItem(Int32 aItemType, String aName, Int32 aSum, Int32 aVAT, String aDiscription, String aCardserial)
    {
      Int32 loRet = 0;
      Int32 liUT = 0;

      char csDPH;
      // Levels outside 1 to 5 return DEVICE_ERROR and nothing is sent.
      loRet = this.ConvertIndexTaxLevel(aVAT, out csDPH);
      if (loRet != DEVICE_OK)
      {
        return loRet;
      }

      // The discount is sent with amount 0, and the same value is used as both the discount and
      // the base price.
      loRet = itemDiscount2(roIndex, liUT, aName, 0, (aSum / 1000d), csDPH, (aSum / 1000d));
      // An aSum of 1250 is sent as 1.25, both as the total discount value and as the base price.
      if (loRet != DEVICE_OK)
      {
        eParent.Log(PRODUCT_NAME, "_Pegas_ItemDiscount2(...) - Error: " + this.GetErrorDescription(loRet));
        return loRet;
      }

      return DEVICE_OK;
    }
    
    // Adjust tender
    public Int32 AdjustTotal(FiscalBatchProcessing.enmAdjustmentType aAdjustmentType, decimal aPercent, string aText,
      decimal? aEurAmount = null, decimal? aEurExchangeRate = null, decimal? aAmount = null, decimal? aEurRate = null, decimal? aDayRate = null)
    {
      try
      {
        // Logs the arguments through the Log overload that takes a TerminalMode, then returns
        // DEVICE_EXCEPTION. No adjustment is sent to the device.
        eParent.Log(String.Format("AdjustTotal(" + aAdjustmentType + ", " + aPercent + ", " + aText + ", " +
          aEurAmount + ", " + aEurExchangeRate + ", " + aAmount + ", " + aEurRate + ", " + aDayRate + ")"), TerminalMode.Extended, PRODUCT_NAME);
        return DEVICE_EXCEPTION;
      }
      catch (Exception ex)
      {
        eParent.Log(String.Format("AdjustItem() Exception: {0} - {1} !", ex.HResult.ToString(), ex.Message), TerminalMode.Custom, PRODUCT_NAME);
        return DEVICE_EXCEPTION;
      }
    }

    //-------------------------------------------------------------------------------
    public Int32 Payment(Int32 aUhrada, Int32 aExchangeRate, Int32 aPlatidlo, String aCurrencyShortcutName, String aText, String aDescription)
    {
      Int32 loRet = 0;
      Int32 liUT = 0;

      // Amounts are in thousandths, e.g. 12500 becomes 12.5. The currency name is normalised
      // first, so "V HOTOVOSTI" is sent as "HOTOVOSŤ".
      loRet = payment(roIndex, liUT, aPlatidlo, (aUhrada / 1000d), (aExchangeRate / 1000d), 0d, this.NormalizePaymentName(aCurrencyShortcutName));

      // The paid value is always sent as 0, and the normalised name goes in the text slot. A
      // non-zero result is logged and returned unchanged.
      if (loRet != DEVICE_OK)
      {
        eParent.Log(PRODUCT_NAME, "_Pegas_Payment(...) - Error: " + this.GetErrorDescription(loRet));
        return loRet;
      }
      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 PrintRecMessage(Int32 aPlatidlo, String aText)
    {
      Int32 loRet = 0;
      Int32 liUT = 0;

      // Null or empty text is skipped and reported as success. Other text is sent unpadded as a
      // non-fiscal line.
      if (!string.IsNullOrEmpty(aText))
      {
        loRet = printAnnouncementNF(roIndex, liUT, aText);
        if (loRet != DEVICE_OK)
        {
          eParent.Log(PRODUCT_NAME, "_Pegas_PrintAnnouncementNF(...) - Error: " + this.GetErrorDescription(loRet));
          return loRet;
        }
      }

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 PrintRecCash(Decimal aSuma, Int32 aInformacia, String aText)
    {
      Int32 loRet = 0;
      Int32 liUT = 0;

      String loOpys;
      Int32 liTypeTransaction;
      // Only cash-in and cash-out sessions may deposit. In any other state the method logs and
      // returns DEVICE_ERROR.
      switch (roTypeTransaction)
      {
        case TT_CASH_IN:
          loOpys = "Vklad hotovosti";
          // 0 selects a deposit and 1 a withdrawal in the depositeInDrawer call.
          liTypeTransaction = 0;
          break;
        case TT_CASH_OUT:
          loOpys = "Výber hotovosti";
          liTypeTransaction = 1;
          break;
        default:
          eParent.Log(PRODUCT_NAME, "PrintRecCash(...) - Error: " + "Nesprávny typ transakcie !");
          return DEVICE_ERROR;
      }

      // aSuma is converted to double as it is, without the division by 1000 that Payment and
      // SaleItem apply. aInformacia goes into the last slot unchanged, and loOpys is the fixed
      // text for the chosen direction.
      loRet = depositeInDrawer(roIndex, liUT, loOpys, liTypeTransaction, Convert.ToDouble(aSuma), aInformacia);
      if (loRet != DEVICE_OK)
      {
        eParent.Log(PRODUCT_NAME, "_Pegas_DepositeInDrawer(...) - Error: " + this.GetErrorDescription(loRet));
        return loRet;
      }

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 ReceiptRoundingCash(Int32 aTypCislaRiadka, Int32 aCisloRiadka, String aText)
    {
      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 EndFiscalReceipt(Boolean aValue, out String aHeader, out String aFooter, out String aEmail)
    {
      // All three out values are empty strings for this device, on success and on failure.
      aHeader = String.Empty;
      aFooter = String.Empty;
      aEmail = String.Empty;
      Int32 loRet = 0;
      Int32 liUT = 0;

      // Cashier and transaction lines are printed as non-fiscal text just before the receipt is
      // closed.
      if (!string.IsNullOrEmpty(roCashierName))
      {
        // The cashier line is printed only when a cashier name is set, and always before the
        // transaction line.
        loRet = printAnnouncementNF(roIndex, liUT, "Pokladník: " + roCashierName);
        if (loRet != DEVICE_OK)
        {
          eParent.Log(PRODUCT_NAME, "_Pegas_PrintAnnouncement(...) - Error: " + this.GetErrorDescription(loRet));
          return loRet;
        }
      }
      if (!string.IsNullOrEmpty(roReceiptTypeDescription))
      {
        loRet = printAnnouncementNF(roIndex, liUT, "Transakcia: " + roReceiptTypeDescription);
        if (loRet != DEVICE_OK)
        {
          eParent.Log(PRODUCT_NAME, "_Pegas_PrintAnnouncement(...) - Error: " + this.GetErrorDescription(loRet));
          return loRet;
        }
      }

      // If closing fails, the document stays open on the device. The next Begin call's
      // PrepareForBeginFiscalReceipt then closes or cancels it, depending on the state F11
      // reports.
      loRet = paragonEnd(roIndex, liUT, roTrailerBitmap);
      if (loRet != DEVICE_OK)
      {
        eParent.Log(PRODUCT_NAME, "_Pegas_ParagonEnd(...) - Error: " + this.GetErrorDescription(loRet));
        return loRet;
      }
      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 PrintCopy(String aDocument, int aReceiptID, int aType)
    {
      Int32 loRet;
      try
      {
        // The selector is compared exactly and case-sensitively. 'LAST' repeats the last document,
        // 'OTHER' prints a journal entry, and anything else returns DEVICE_ERROR without a log
        // entry.
        if (aDocument == "LAST")
        {
          loRet = repeatParagon(roIndex);
          if (loRet != DEVICE_OK)
          {
            eParent.Log(PRODUCT_NAME, "_Pegas_RepeatParagon(...) - Error: " + loRet + " - " + this.GetErrorDescription(loRet));
            return loRet;
          }
        }
        else if (aDocument == "OTHER")
        {
          // The document key is the two numbers as five-digit fields, e.g. 12 and 345 give
          // "0001200345". Values above 99999 make the field wider.
          string loLideDocNo = aReceiptID.ToString("00000");
          string loDocNo = aType.ToString("00000");
          String query = loLideDocNo + loDocNo;
          // The literal 1 is passed as the device index, the same value roIndex holds.
          loRet = printJournalStructU(1, query);
          if (loRet != DEVICE_OK)
          {
            eParent.Log(PRODUCT_NAME, "_Pegas_printJournalStructU(...) - Error: " + loRet + " - " + this.GetErrorDescription(loRet));
            return loRet;
          }
        }
        else
        {
          return DEVICE_ERROR;
        }
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "PrintCopy(" + aDocument + ", ...) - Exception: " + ex.HResult + " - " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 ReprintLastReceipt()
    {
      Int32 loRet = 0;
      // The last fiscal document of any kind is repeated with repeatParagon. After a Z-report, the
      // closure journal is printed instead. After an X-report, nothing is printed and loRet (0) is
      // returned.
      switch (roTypeTransaction)
      {
        // TT_NONE is included, so a reprint before any Begin call repeats the device's last
        // document.
        case TT_NONE:
        case TT_SALES_RECEIPT:
        case TT_SIMPLE_INVOICE:
        case TT_CASH_IN:
        case TT_CASH_OUT:
          {
            loRet = repeatParagon(roIndex);
            if (loRet != DEVICE_OK)
            {
              eParent.Log(PRODUCT_NAME, "_Pegas_RepeatParagon(...) - Error: " + this.GetErrorDescription(loRet));
              return loRet;
            }
            break;
          }
        case TT_DAY_REPORT:
          {
            // Reprints the journal of the closure numbered one above the stored count. The stored
            // count is already the device value minus one, so this is the value E11 returned.
            loRet = printJournalStructZ(roIndex, roCountDailyReport + 1, roCountDailyReport + 1);
            if (loRet != DEVICE_OK)
            {
              eParent.Log(PRODUCT_NAME, "_Pegas_printJournalStructZ(...) - Error: " + this.GetErrorDescription(loRet));
              return loRet;
            }
            break;
          }
        default:
          {
            eParent.Log(PRODUCT_NAME, "PrintDuplicateReceipt() - Error: " + "Nesprávny typ transakcie !");
            return loRet;
          }
      }

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 PrintJournalRange(Int32 receiptnumber, Int32 documentnumber)
    {
      // receiptnumber 7 and documentnumber 42 give '00007' + '00042' = '0000700042', the same key
      // PrintCopy builds for 'OTHER'.
      string loLineDocNo = receiptnumber.ToString("00000");
      string loDocNo = documentnumber.ToString("00000");
      String query = loLineDocNo + loDocNo;
      Int32 loRet = printJournalStructU(1, query);
      if (loRet != DEVICE_OK)
      {
        eParent.Log(PRODUCT_NAME, "_Pegas_printJournalStructU(...) - Error: " + this.GetErrorDescription(loRet));
        return loRet;
      }
      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 PrintDailyReport(String aType)
    {
      // Only an exact 'Z' or 'X' is accepted. Lowercase or other strings are logged and refused
      // before any device call.
      switch (aType)
      {
        case "Z":
          // The transaction type is recorded before the state check. A later reprint therefore
          // follows this report type even if printing fails.
          roTypeTransaction = TT_DAY_REPORT;
          break;
        case "X":
          roTypeTransaction = TT_REPORT;
          break;
        default:
          {
            eParent.Log(PRODUCT_NAME, "EndOfDay('" + aType + "') - Error: " + "Neznámy typ finančnej uzávierky. (Nesprávne zadaný parameter metódy 'EndOfDay').");
            return DEVICE_ERROR;
          }
      }

      // The state is read fresh from F11 just before the test, not taken from the cache.
      Int32 loRet = this.ReadStatus();
      if (loRet != DEVICE_OK)
      {
        return loRet;
      }
      // Closures are printed only in S1, an open selling day with no document in progress.
      if (roFiscalPrinterState != 1)
      {
        eParent.Log(PRODUCT_NAME, "EndOfDay(" + aType + ") - Error: " + "Dennú uzávierku nie je možné vytlačiť, pretože fiškálny modul nie je v stave S1.");
        return DEVICE_ERROR;
      }
      try
      {
        // The third argument 1 is passed to the device as the reset-counter flag.
        loRet = printReport_str(roIndex, aType, 1);
        if (loRet != DEVICE_OK)
        {
          eParent.Log(PRODUCT_NAME, "EndOfDay(" + aType + ") - Error: " + this.GetErrorDescription(loRet));
          // The device code is logged and then replaced by DEVICE_ERROR, so the caller cannot get
          // it from the return value.
          return DEVICE_ERROR;
        }
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "EndOfDay(" + aType + ") - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }

    #region REPORTS

    //-------------------------------------------------------------------------------
    public Int32 PrintDateRangeReport(DateTime aFrom, DateTime aTo, String aType)
    {
      switch (aType)
      {
        // Only "S" is handled. Every other type, "P" included, is refused.
        case "S":
          {
            Int32 loRet = this.PrintIntervalFPDReport(aFrom, aTo);
            if (loRet != DEVICE_OK)
            {
              return loRet;
            }
            break;
          }
        case "P":
          {
            return DEVICE_ERROR;
          }
        default:
          {
            return DEVICE_ERROR;
          }
      }

      return DEVICE_OK;
    }


    /// <summary>
    /// Builds the overview X-report text and gives it back in aReport. Every failed read is logged
    /// and the report carries on with the zeroed out-values.
    /// </summary>
    public Int32 GenerateReportX2(out String aReport)
    {
      String ls = String.Empty;
      int liRetVal;
      // Always false here, so each '|| aCorrectionChange' test below reduces to its non-zero test.
      // The correction passes call ReadVatRateTotals(true) and ReadDiscount(true) directly.
      bool aCorrectionChange = false;
      DateTime loFpcDate = DateTime.Now;

      // Defaults to today's date. When a fiscal day is open, it is replaced by the date read from
      // E81.
      string loStartDateTime = loFpcDate.ToString("dd/MM/yyyy");

      if (roFiscalDayOpen)
      {
        // ReadDateTime sets its output to DateTime.Now before reading, so a failed E81 read still
        // leaves today's date here.
        liRetVal = this.ReadDateTime(6, out loFpcDate);
        if (liRetVal != DEVICE_OK)
        {
          eParent.Log(PRODUCT_NAME, String.Format("GenerateReportX() - Error: {0} {1}", "Nepodarilo sa vyčítať dátum a čas z fiškálnej tlačiarne, nastala chyba : ", this.GetErrorDescription(liRetVal)));
        }
        loStartDateTime = loFpcDate.ToString("dd/MM/yyyy");
      }

      decimal loGrandTotal = 0;
      // Grand total from field 1 of '011'; it stays 0 if the read failed.
      liRetVal = this.ReadGrandTotal(out loGrandTotal);
      if (liRetVal != DEVICE_OK)
      {
        eParent.Log(PRODUCT_NAME, String.Format("GenerateReportX() - Error: {0} {1}", "Nepodarilo sa vyčítať grand total z fiškálnej tlačiarne, nastala chyba : ", this.GetErrorDescription(liRetVal)));
      }

      String loICO = String.Empty;
      String loDIC = String.Empty;
      // ICO and DIC come from fields 2 and 3 of E31. After a failure both stay empty, so the IČO
      // label below is padded to the full 19 characters.
      liRetVal = this.ReadIdentificationNumber(out loICO, out loDIC);
      if (liRetVal != DEVICE_OK)
      {
        eParent.Log(PRODUCT_NAME, String.Format("GenerateReportX() - Error: {0} {1}", "Nepodarilo sa vyčítať identifikačné čísla z fiškálnej tlačiarne, nastala chyba : ", this.GetErrorDescription(liRetVal)));
      }

      int loSalesCashRcptCnt = 0;
      decimal loSalesCashRcptSum = 0;
      // Count and sum of invoice payments in cash, read from '171'. They are added to the first
      // turnover block below.
      liRetVal = this.readSalesCashRcptData(out loSalesCashRcptCnt, out loSalesCashRcptSum);
      if (liRetVal != DEVICE_OK)
      {
        eParent.Log(PRODUCT_NAME, String.Format("GenerateReportX() - Error: {0} {1}", "Nepodarilo sa vyčítať údaje o úhradách faktúr v hotovosti z fiškálnej tlačiarne, nastala chyba : ", this.GetErrorDescription(liRetVal)));
      }

      // Refreshes roCountCashIn, which is printed near the end as the cash in/out total.
      liRetVal = this.ReadCashInCount();
      if (liRetVal != DEVICE_OK)
      {
        eParent.Log(PRODUCT_NAME, String.Format("GenerateReportX() - Error: {0} {1}", "Nepodarilo sa vyčítať počet vkladov a výberov hotovosti z fiškálnej tlačiarne, nastala chyba : ", this.GetErrorDescription(liRetVal)));
      }

      // Refreshes roCountReceipt for the document count line at the end.
      liRetVal = this.ReadReceiptCount();
      if (liRetVal != DEVICE_OK)
      {
        eParent.Log(PRODUCT_NAME, String.Format("GenerateReportX() - Error: {0} {1}", "Nepodarilo sa vyčítať počet fiškálnych dokladov z fiškálnej tlačiarne, nastala chyba : ", this.GetErrorDescription(liRetVal)));
      }
      //
      ls = ls + string.Empty.PadRight(42) + System.Environment.NewLine;
      // Header lines come from the cache filled at Open, not from a fresh read, and each is padded
      // to 42 characters.
      foreach (string headerLine in this.roHeaderLines)
      {
        if (!string.IsNullOrEmpty(headerLine))
        {
          ls = ls + headerLine.PadRight(42) + System.Environment.NewLine;
        }
      }
      ls = ls + System.Environment.NewLine;
      ls = ls + "****************************************" + System.Environment.NewLine;
      ls = ls + "        Prehľadová uzávierka *X1*       " + System.Environment.NewLine;
      ls = ls + "                   Denná                " + System.Environment.NewLine;
      ls = ls + "****************************************" + System.Environment.NewLine;
      ls = ls + "ÚDAJE ZA DEŇ:" + loStartDateTime + System.Environment.NewLine;
      // "IČO:" is padded to 19 minus the ICO length, so the ICO ends at a fixed column whenever it
      // is shorter than 15 characters.
      ls = ls + "IČ DPH: " + loDIC + " " + "IČO:".PadRight(19 - loICO.Length) + loICO + System.Environment.NewLine;
      // PadRight only widens, so the label is padded until label plus amount fill 32 characters.
      // For a total of 1234.50 ("1234.50", 7 chars), the label is padded to 25. If the amount is
      // long enough that the width falls below the label length, no padding is added and the line
      // grows.
      ls = ls + "KUMULOVANÝ OBRAT:".PadRight(32 - loGrandTotal.ToString("0.00").Length) + loGrandTotal.ToString("0.00") + System.Environment.NewLine;
      ls = ls + System.Environment.NewLine;
      //DANE
      //Normalny predaj
      string lsObrat = string.Empty;
      Decimal loTotalObrat = 0;
      string lsZdan = string.Empty;
      Decimal loTotalZdan = 0;
      string lsDan = string.Empty;
      Decimal loTotalDan = 0;
      // First pass: normal totals for levels 1 to 5, read from variables 131 to 135.
      for (Int32 i = 1; i <= 5; i++)
      {
        double loVatRate;
        char loIndex;
        decimal loSalesTotal, loTaxTotal, loVatTotal;
        liRetVal = this.ReadVatRateTotals(aCorrectionChange, i, out loVatRate, out loSalesTotal, out loTaxTotal, out loVatTotal);
        if (liRetVal != DEVICE_OK)
        {
          eParent.Log(PRODUCT_NAME, String.Format("GenerateReportX() - Error: {0} {1}", "Nepodarilo sa vyčítať info o totáloch daňovej hladiny č." + i.ToString() + " z fiškálnej tlačiarne, nastala chyba : ", this.GetErrorDescription(liRetVal)));
        }
        // A rate of -1 means ReadVatRateTotals got no rate for this level (or failed), so the
        // level is left out.
        if (loVatRate != -1)
        {
          // Always succeeds for i from 1 to 5 and gives 'A' to 'E'.
          liRetVal = this.ConvertIndexTaxLevel(i, out loIndex);
          if (liRetVal != DEVICE_OK)
          {
            eParent.Log(PRODUCT_NAME, String.Format("GenerateReportX() - Error: {0} {1}", "Nepodarila sa konverzia indexu daňovej hladiny č." + i.ToString() + "  z čísla na písmeno, nastala chyba : ", this.GetErrorDescription(liRetVal)));
          }
          // Level A at 20% with sales 1234.50 gives 'OBRAT ' + 'A' + three spaces + '20' + '%'
          // padded to 21 + '1234.50', which is 40 characters. The ZDAŇ and DAŇ rows pad by 6 and 7
          // minus the rate length, so all three rows are 40 wide while the amount fits.
          if ((loSalesTotal != (decimal)0) || aCorrectionChange)
          {
            // Three numeric columns. The rate is right-aligned after the letter, and the amount
            // ends at a fixed column: "%" is padded to 28 minus the amount length.
            lsObrat = lsObrat + "OBRAT " + loIndex.ToString() + " ".PadRight(5 - loVatRate.ToString().Length) + loVatRate.ToString() + "%".PadRight(28 - loSalesTotal.ToString("0.00").Length) + loSalesTotal.ToString("0.00") + System.Environment.NewLine;
            loTotalObrat = loTotalObrat + loSalesTotal;
          }
          // ZDAŇ rows take VatTotal, field 4 of the reply, and DAŇ rows take TaxTotal, field 3.
          // Each row is added only when its own amount is non-zero.
          if ((loVatTotal != (decimal)0) || aCorrectionChange)
          {
            lsZdan = lsZdan + "ZDAŇ " + loIndex.ToString() + " ".PadRight(6 - loVatRate.ToString().Length) + loVatRate.ToString() + "%".PadRight(28 - loVatTotal.ToString("0.00").Length) + loVatTotal.ToString("0.00") + System.Environment.NewLine;
            loTotalZdan = loTotalZdan + loVatTotal;
          }
          if ((loTaxTotal != (decimal)0) || aCorrectionChange)
          {
            lsDan = lsDan + "DAŇ " + loIndex.ToString() + " ".PadRight(7 - loVatRate.ToString().Length) + loVatRate.ToString() + "%".PadRight(28 - loTaxTotal.ToString("0.00").Length) + loTaxTotal.ToString("0.00") + System.Environment.NewLine;
            loTotalDan = loTotalDan + loTaxTotal;
          }
        }
      }
      // Invoice payments in cash (variable 171) count toward the normal-sale turnover total.
      if ((loSalesCashRcptCnt != 0) || aCorrectionChange)
      {
        // A 20-character label, the count as five digits, and the sum padded so that it ends at
        // column 40.
        lsObrat = lsObrat + "ÚHRADA POHL.   :POČ:" + loSalesCashRcptCnt.ToString("00000") + " ".PadRight(15 - loSalesCashRcptSum.ToString("0.00").Length) + loSalesCashRcptSum.ToString("0.00") + System.Environment.NewLine;
        loTotalObrat = loTotalObrat + loSalesCashRcptSum;
      }
      // The CELKOM lines are always appended, so in this first block the three strings are never
      // empty and their sections always print.
      lsObrat = lsObrat + "OBRAT CELKOM".PadRight(40 - loTotalObrat.ToString("0.00").Length) + loTotalObrat.ToString("0.00");
      lsZdan = lsZdan + "ZDAŇ CELKOM".PadRight(40 - loTotalZdan.ToString("0.00").Length) + loTotalZdan.ToString("0.00");
      lsDan = lsDan + "DAŇ CELKOM".PadRight(40 - loTotalDan.ToString("0.00").Length) + loTotalDan.ToString("0.00");
      if (!string.IsNullOrEmpty(lsObrat))
      {
        ls = ls + lsObrat + System.Environment.NewLine;
        ls = ls + System.Environment.NewLine;
      }
      if (!string.IsNullOrEmpty(lsZdan))
      {
        ls = ls + lsZdan + System.Environment.NewLine;
        ls = ls + System.Environment.NewLine;
      }
      if (!string.IsNullOrEmpty(lsDan))
      {
        ls = ls + lsDan + System.Environment.NewLine;
        ls = ls + System.Environment.NewLine;
      }
      //Specialne predaje
      lsObrat = string.Empty;
      loTotalObrat = 0;
      lsZdan = string.Empty;
      loTotalZdan = 0;
      lsDan = string.Empty;
      loTotalDan = 0;
      // Second pass over the same five levels, using the correction variables (ReadVatRateTotals
      // with true). Unlike the first pass, levels without a rate are not skipped here.
      for (Int32 i = 1; i <= 5; i++)
      {
        double loVatRate;
        char loIndex;
        decimal loSalesTotal, loTaxTotal, loVatTotal;

        // Second pass: correction totals from variables 136 to 139 and 13A.
        liRetVal = this.ReadVatRateTotals(true, i, out loVatRate, out loSalesTotal, out loTaxTotal, out loVatTotal);
        if (liRetVal != DEVICE_OK)
        {
          eParent.Log(PRODUCT_NAME, String.Format("GenerateReportX() - Error: {0} {1}", "Nepodarilo sa vyčítať info o totáloch daňovej hladiny č." + i.ToString() + " z fiškálnej tlačiarne, nastala chyba : ", this.GetErrorDescription(liRetVal)));
        }
        liRetVal = this.ConvertIndexTaxLevel(i, out loIndex);
        if (liRetVal != DEVICE_OK)
        {
          eParent.Log(PRODUCT_NAME, String.Format("GenerateReportX() - Error: {0} {1}", "Nepodarila sa konverzia indexu daňovej hladiny č." + i.ToString() + "  z čísla na písmeno, nastala chyba : ", this.GetErrorDescription(liRetVal)));
        }
        // A failed read leaves all amounts 0, so that level adds no rows in this pass.
        if ((loSalesTotal != (decimal)0) || aCorrectionChange)
        {
          lsObrat = lsObrat + "OBRAT " + loIndex.ToString() + " ".PadRight(5 - loVatRate.ToString().Length) + loVatRate.ToString() + "%".PadRight(28 - loSalesTotal.ToString("0.00").Length) + loSalesTotal.ToString("0.00") + System.Environment.NewLine;
          loTotalObrat = loTotalObrat + loSalesTotal;
        }
        if ((loVatTotal != (decimal)0) || aCorrectionChange)
        {
          lsZdan = lsZdan + "ZDAŇ " + loIndex.ToString() + " ".PadRight(6 - loVatRate.ToString().Length) + loVatRate.ToString() + "%".PadRight(28 - loVatTotal.ToString("0.00").Length) + loVatTotal.ToString("0.00") + System.Environment.NewLine;
          loTotalZdan = loTotalZdan + loVatTotal;
        }
        if ((loTaxTotal != (decimal)0) || aCorrectionChange)
        {
          lsDan = lsDan + "DAŇ " + loIndex.ToString() + " ".PadRight(7 - loVatRate.ToString().Length) + loVatRate.ToString() + "%".PadRight(28 - loTaxTotal.ToString("0.00").Length) + loTaxTotal.ToString("0.00") + System.Environment.NewLine;
          loTotalDan = loTotalDan + loTaxTotal;
        }
      }
      //OBRAT
      if ((loTotalObrat != (decimal)0) || aCorrectionChange)
      {
        lsObrat = lsObrat + "OBRAT CELKOM".PadRight(40 - loTotalObrat.ToString("0.00").Length) + loTotalObrat.ToString("0.00");
      }
      if ((loTotalZdan != (decimal)0) || aCorrectionChange)
      {
        lsZdan = lsZdan + "ZDAŇ CELKOM".PadRight(40 - loTotalZdan.ToString("0.00").Length) + loTotalZdan.ToString("0.00");
      }
      if ((loTotalDan != (decimal)0) || aCorrectionChange)
      {
        lsDan = lsDan + "DAŇ CELKOM".PadRight(40 - loTotalDan.ToString("0.00").Length) + loTotalDan.ToString("0.00");
      }
      //
      if ((!string.IsNullOrEmpty(lsObrat)) || (!string.IsNullOrEmpty(lsZdan)) || (!string.IsNullOrEmpty(lsDan)))
      {
        // The heading is printed only when at least one correction row or total exists.
        ls = ls + "ŠPECIÁLNY PREDAJ:" + System.Environment.NewLine;
      }
      if (!string.IsNullOrEmpty(lsObrat))
      {
        ls = ls + lsObrat + System.Environment.NewLine;
        ls = ls + System.Environment.NewLine;
      }
      if (!string.IsNullOrEmpty(lsZdan))
      {
        ls = ls + lsZdan + System.Environment.NewLine;
        ls = ls + System.Environment.NewLine;
      }
      if (!string.IsNullOrEmpty(lsDan))
      {
        ls = ls + lsDan + System.Environment.NewLine;
        ls = ls + System.Environment.NewLine;
      }

      int loNegRcptCnt = 0;
      // Count of special sales from field 3 of 13F. Only the count is printed, with no amount.
      liRetVal = this.ReadSpecialSales(out loNegRcptCnt);
      if (liRetVal != DEVICE_OK)
      {
        eParent.Log(PRODUCT_NAME, String.Format("GenerateReportX() - Error: {0} {1}", "Nepodarilo sa vyčítať info o špeciálnych predajoch z fiškálnej tlačiarne, nastala chyba : ", this.GetErrorDescription(liRetVal)));
      }
      if ((loNegRcptCnt != 0) || aCorrectionChange)
      {
        ls = ls + "ŠPEC. PREDAJ   : POČ:" + loNegRcptCnt.ToString("00000") + System.Environment.NewLine;
        ls = ls + System.Environment.NewLine;
      }

      //Negative Report
      Int32 negativeCashCorecRcptCnt = 0;
      decimal negativeCashCorecRcptSum = 0;
      Int32 negativeOtherCorecRcptCnt = 0;
      Decimal negativeOtherCorecRcptSum = 0;
      Int32 negativeCntCorecRcptCnt = 0;
      decimal negativeCntCorecRcptSum = 0;
      // Six-value overload, read from 1D2. The first pair feeds ZÁPORNÉ POLOŽKY, the second
      // ZÁPORNÝ OBRAT and the third NEPLATNÝ DOKLAD.
      liRetVal = this.ReadNegativeOperations(out negativeCashCorecRcptCnt, out negativeCashCorecRcptSum, out negativeOtherCorecRcptCnt, out negativeOtherCorecRcptSum, out negativeCntCorecRcptCnt, out negativeCntCorecRcptSum);
      if (liRetVal != DEVICE_OK)
      {
        eParent.Log(PRODUCT_NAME, String.Format("GenerateReportX() - Error: {0} {1}", "Nepodarilo sa vyčítať info o záporných operáciách a neplatných dokladoch z fiškálnej tlačiarne, nastala chyba : ", this.GetErrorDescription(liRetVal)));
      }
      if ((negativeCntCorecRcptCnt != 0) || aCorrectionChange)
      {
        // A 21-character label, a five-digit count and the sum padded so that it ends at column
        // 40. The same layout is used by the storno, return, discount and surcharge rows below.
        ls = ls + "NEPLATNÝ DOKLAD: POČ:" + negativeCntCorecRcptCnt.ToString("00000") + " ".PadRight(14 - negativeCntCorecRcptSum.ToString("0.00").Length) + negativeCntCorecRcptSum.ToString("0.00") + System.Environment.NewLine;
        ls = ls + System.Environment.NewLine;
      }

      Int32 loStornoItmsCnt = 0;
      decimal loStornoItmsSum = 0;
      Int32 loRtrnItmsCnt = 0;
      decimal loRtrnItmsSum = 0;
      Int32 loVoidCnt = 0;
      decimal loVoidSum = 0;
      Int32 liRoundingCnt = 0;
      decimal loRoundingSum = 0;
      // This overload (eight outs) reads 1B2. The six-out overload above reads 1D2. The compiler
      // picks by argument count.
      liRetVal = this.ReadNegativeOperations(out loStornoItmsCnt, out loStornoItmsSum, out loRtrnItmsCnt, out loRtrnItmsSum, out loVoidCnt, out loVoidSum, out liRoundingCnt, out loRoundingSum);
      if (liRetVal != DEVICE_OK)
      {
        eParent.Log(PRODUCT_NAME, String.Format("GenerateReportX() - Error: {0} {1}", "Nepodarilo sa vyčítať info o záporných operáciách z fiškálnej tlačiarne, nastala chyba : ", this.GetErrorDescription(liRetVal)));
      }
      if ((loStornoItmsCnt != 0) || aCorrectionChange)
      {
        ls = ls + "STORNO POLOŽKY : POČ:" + loStornoItmsCnt.ToString("00000") + " ".PadRight(14 - loStornoItmsSum.ToString("0.00").Length) + loStornoItmsSum.ToString("0.00") + System.Environment.NewLine;
      }
      if ((loRtrnItmsCnt != 0) || aCorrectionChange)
      {
        ls = ls + "VRÁT. POLOŽKY  : POČ:" + loRtrnItmsCnt.ToString("00000") + " ".PadRight(14 - loRtrnItmsSum.ToString("0.00").Length) + loRtrnItmsSum.ToString("0.00") + System.Environment.NewLine;
      }

      //percentualne zlavy a prirazky
      Int32 loPosPerDocCnt = 0;
      decimal loPosPerDocSum = 0;
      Int32 loNegPerDocCnt = 0;
      decimal loNegPerDocSum = 0;
      Int32 loPosPerMerCnt = 0;
      decimal loPosPerMerSum = 0;
      Int32 loNegPerMerCnt = 0;
      decimal loNegPerMerSum = 0;
      // true selects variable 192 and false selects 1A2, in ReadDiscount.
      liRetVal = this.ReadDiscount(true, out loPosPerDocCnt, out loPosPerDocSum, out loNegPerDocCnt, out loNegPerDocSum, out loPosPerMerCnt, out loPosPerMerSum, out loNegPerMerCnt, out loNegPerMerSum);
      if (liRetVal != DEVICE_OK)
      {
        eParent.Log(PRODUCT_NAME, String.Format("GenerateReportX() - Error: {0} {1}", "Nepodarilo sa vyčítať info o percentuálnych zľavách z fiškálnej tlačiarne, nastala chyba : ", this.GetErrorDescription(liRetVal)));
      }

      //hodnotove zlavy a prirazky
      Int32 loPosValDocCnt = 0;
      decimal loPosValDocSum = 0;
      Int32 loNegValDocCnt = 0;
      decimal loNegValDocSum = 0;
      Int32 loPosValMerCnt = 0;
      decimal loPosValMerSum = 0;
      Int32 loNegValMerCnt = 0;
      decimal loNegValMerSum = 0;
      liRetVal = this.ReadDiscount(false, out loPosValDocCnt, out loPosValDocSum, out loNegValDocCnt, out loNegValDocSum, out loPosValMerCnt, out loPosValMerSum, out loNegValMerCnt, out loNegValMerSum);
      if (liRetVal != DEVICE_OK)
      {
        eParent.Log(PRODUCT_NAME, String.Format("GenerateReportX() - Error: {0} {1}", "Nepodarilo sa vyčítať info o hodnotových zľavách z fiškálnej tlačiarne, nastala chyba : ", this.GetErrorDescription(liRetVal)));
      }

      // The discount total adds only the groups that printed. For example, 2 percent discounts
      // summing 3.00 and 1 value discount of 1.50 give ZĽAVA CEĽKOM with count 00003 and sum 4.50.
      Int32 loDscntAllCnt = 0;
      decimal loDscntAllSum = 0;
      if ((loNegPerDocCnt != 0) || aCorrectionChange)
      {
        loDscntAllCnt = loDscntAllCnt + loNegPerDocCnt;
        loDscntAllSum = loDscntAllSum + loNegPerDocSum;
        ls = ls + "ZĽAVA %        : POČ:" + loNegPerDocCnt.ToString("00000") + " ".PadRight(14 - loNegPerDocSum.ToString("0.00").Length) + loNegPerDocSum.ToString("0.00") + System.Environment.NewLine;
      }
      if ((loNegValDocCnt != 0) || aCorrectionChange)
      {
        loDscntAllCnt = loDscntAllCnt + loNegValDocCnt;
        loDscntAllSum = loDscntAllSum + loNegValDocSum;
        ls = ls + "ZĽAVA (-)      : POČ:" + loNegValDocCnt.ToString("00000") + " ".PadRight(14 - loNegValDocSum.ToString("0.00").Length) + loNegValDocSum.ToString("0.00") + System.Environment.NewLine;
      }
      if ((loNegPerMerCnt != 0) || aCorrectionChange)
      {
        loDscntAllCnt = loDscntAllCnt + loNegPerMerCnt;
        loDscntAllSum = loDscntAllSum + loNegPerMerSum;
        ls = ls + "ZĽAVA % MSÚČ   : POČ:" + loNegPerMerCnt.ToString("00000") + " ".PadRight(14 - loNegPerMerSum.ToString("0.00").Length) + loNegPerMerSum.ToString("0.00") + System.Environment.NewLine;
      }
      if ((loNegValMerCnt != 0) || aCorrectionChange)
      {
        loDscntAllCnt = loDscntAllCnt + loNegValMerCnt;
        loDscntAllSum = loDscntAllSum + loNegValMerSum;
        ls = ls + "ZĽAVA (-) MSÚČ : POČ:" + loNegValMerCnt.ToString("00000") + " ".PadRight(14 - loNegValMerSum.ToString("0.00").Length) + loNegValMerSum.ToString("0.00") + System.Environment.NewLine;
      }
      if ((loDscntAllCnt != 0) || aCorrectionChange)
      {
        ls = ls + "ZĽAVA CEĽKOM   : POČ:" + loDscntAllCnt.ToString("00000") + " ".PadRight(14 - loDscntAllSum.ToString("0.00").Length) + loDscntAllSum.ToString("0.00") + System.Environment.NewLine;
      }
      // These two rows come from the 1D2 read above. Only ZÁPORNÝ OBRAT ends its group with a
      // blank line.
      if ((negativeCashCorecRcptCnt != 0) || aCorrectionChange)
      {
        ls = ls + "ZÁPORNÉ POLOŽKY: POČ:" + negativeCashCorecRcptCnt.ToString("00000") + " ".PadRight(14 - negativeCashCorecRcptSum.ToString("0.00").Length) + negativeCashCorecRcptSum.ToString("0.00") + System.Environment.NewLine;
      }
      if ((negativeOtherCorecRcptCnt != 0) || aCorrectionChange)
      {
        ls = ls + "ZÁPORNÝ OBRAT  : POČ:" + negativeOtherCorecRcptCnt.ToString("00000") + " ".PadRight(14 - negativeOtherCorecRcptSum.ToString("0.00").Length) + negativeOtherCorecRcptSum.ToString("0.00") + System.Environment.NewLine;
        ls = ls + System.Environment.NewLine;
      }

      // Sums the four surcharge groups that printed. The KLADNÉ line shows only this sum, with no
      // count.
      Decimal loPosSum = 0;
      if ((loPosPerDocCnt != 0) || aCorrectionChange)
      {
        loPosSum = loPosSum + loPosPerDocSum;
        ls = ls + "PRIRÁŽKA %     : POČ:" + loPosPerDocCnt.ToString("00000") + " ".PadRight(14 - loPosPerDocSum.ToString("0.00").Length) + loPosPerDocSum.ToString("0.00") + System.Environment.NewLine;
      }
      if ((loPosValDocCnt != 0) || aCorrectionChange)
      {
        loPosSum = loPosSum + loPosValDocSum;
        ls = ls + "PRIRÁŽKA (+)   : POČ:" + loPosValDocCnt.ToString("00000") + " ".PadRight(14 - loPosValDocSum.ToString("0.00").Length) + loPosValDocSum.ToString("0.00") + System.Environment.NewLine;
      }
      if ((loPosPerMerCnt != 0) || aCorrectionChange)
      {
        loPosSum = loPosSum + loPosPerMerSum;
        ls = ls + "PRIRÁŽKA % MSÚČ: POČ:" + loPosPerMerCnt.ToString("00000") + " ".PadRight(14 - loPosPerMerSum.ToString("0.00").Length) + loPosPerMerSum.ToString("0.00") + System.Environment.NewLine;
      }
      if ((loPosValMerCnt != 0) || aCorrectionChange)
      {
        loPosSum = loPosSum + loPosValMerSum;
        ls = ls + "PRIRÁŽKA(+)MSÚČ: POČ:" + loPosValMerCnt.ToString("00000") + " ".PadRight(14 - loPosValMerSum.ToString("0.00").Length) + loPosValMerSum.ToString("0.00") + System.Environment.NewLine;
      }
      // The 27-character label plus the sum padded to 13 ends at column 40.
      if ((loPosSum != 0) || aCorrectionChange)
      {
        ls = ls + "KLADNÉ POLOŽKY CELKOM     :" + " ".PadRight(13 - loPosSum.ToString("0.00").Length) + loPosSum.ToString("0.00") + System.Environment.NewLine;
        ls = ls + System.Environment.NewLine;
      }
      // Voided sales and rounding come from the 1B2 read. One blank line follows if either of them
      // printed.
      if ((loVoidCnt != 0) || aCorrectionChange)
      {
        ls = ls + "ZRUŠENÉ PREDAJE: POČ:" + loVoidCnt.ToString("00000") + " ".PadRight(14 - loVoidSum.ToString("0.00").Length) + loVoidSum.ToString("0.00") + System.Environment.NewLine;
      }
      if ((liRoundingCnt != 0) || aCorrectionChange)
      {
        ls = ls + "ZAOKRÚHLENIE   : POČ:" + liRoundingCnt.ToString("00000") + " ".PadRight(14 - loRoundingSum.ToString("0.00").Length) + loRoundingSum.ToString("0.00") + System.Environment.NewLine;
      }
      if ((loVoidCnt != 0) || (liRoundingCnt != 0) || aCorrectionChange)
      {
        ls = ls + System.Environment.NewLine;
      }

      //Vklad vyber
      ls = ls + "SÚPIS PLATIDIEL:" + System.Environment.NewLine;
      // Deposit and withdrawal counts summed over the 16 payment types for the two total lines
      // after the loop.
      Int32 loCountCashIn = 0;
      Int32 loCountCashOut = 0;
      // Payment types 1–16 map to variable suffixes 1–9 then A–G in ReadTaxPaymentTypeValue.
      for (Int32 i = 1; i <= 16; i++)
      {
        string loName;
        Int32 loTransactionCnt;
        decimal loSales;
        Int32 loCashInCnt;
        decimal loCashInSum;
        Int32 loCashOutCnt;
        decimal loCashOutTtlSum;

        string loStrRetVal = String.Empty;

        // A failed read leaves the name empty and all values 0, so that payment type prints
        // nothing.
        liRetVal = this.ReadTaxPaymentTypeValue(i, out loName, out loTransactionCnt, out loSales, out loCashInCnt, out loCashInSum, out loCashOutCnt, out loCashOutTtlSum);
        if (liRetVal != DEVICE_OK)
        {
          eParent.Log(PRODUCT_NAME, String.Format("GenerateReportX() - Error: {0} {1}", "Nepodarilo sa vyčítať info o totáloch daňovej hladiny č." + i.ToString() + " z fiškálnej tlačiarne, nastala chyba : ", this.GetErrorDescription(liRetVal)));
        }
        // Cash-out totals are negated here so that the balance below can be a plain sum.
        loCashOutTtlSum = loCashOutTtlSum * -1;
        if ((loCashInCnt != 0) || aCorrectionChange)
        {
          loCountCashIn = loCountCashIn + loCashInCnt;
          // Type 1 with 3 deposits totalling 20.00 prints '01 VKLAD      :0003' followed by the
          // sum, padded so that the line ends at column 30.
          loStrRetVal = loStrRetVal + i.ToString("00") + " VKLAD      :" + loCashInCnt.ToString("0000") + " ".PadRight(11 - loCashInSum.ToString("0.00").Length) + loCashInSum.ToString("0.00") + System.Environment.NewLine;
        }
        if ((loCashOutCnt != 0) || aCorrectionChange)
        {
          loCountCashOut = loCountCashOut + loCashOutCnt;
          loStrRetVal = loStrRetVal + i.ToString("00") + " VÝBER      :" + loCashOutCnt.ToString("0000") + " ".PadRight(11 - loCashOutTtlSum.ToString("0.00").Length) + loCashOutTtlSum.ToString("0.00") + System.Environment.NewLine;
        }
        if ((loTransactionCnt != 0) || (loCashInCnt != 0) || (loCashOutCnt != 0) || aCorrectionChange)
        {
          // Balance = sales + cash-in + cash-out, where cash-out is already negated. For example,
          // 100.00 + 20.00 + (−30.00) = 90.00.
          loStrRetVal = loStrRetVal + i.ToString("00") + " ZOSTATOK        " + " ".PadRight(11 - (loSales + loCashInSum + loCashOutTtlSum).ToString("0.00").Length) + (loSales + loCashInSum + loCashOutTtlSum).ToString("0.00") + System.Environment.NewLine;
        }
        // A payment type with no deposit, withdrawal or balance line prints a single summary line,
        // and only if it has sales. Otherwise the name line is followed by its detail lines.
        if (string.IsNullOrEmpty(loStrRetVal))
        {
          if (loSales != (decimal)0)
          {
            // Summary line: two-digit type, name padded to 11, count as four digits, then the
            // sales amount twice, ending at columns 30 and 40. A name longer than 11 characters is
            // not cut and makes the line wider.
            ls = ls + i.ToString("00") + " " + loName.PadRight(11) + ":" + loTransactionCnt.ToString("0000") + " ".PadRight(11 - loSales.ToString("0.00").Length) + loSales.ToString("0.00") + " ".PadRight(10 - loSales.ToString("0.00").Length) + loSales.ToString("0.00") + System.Environment.NewLine;
          }
        }
        else
        {
          // With detail lines present, the name line shows the count and sales only when there
          // were transactions. Otherwise it ends at the colon and the detail lines follow.
          ls = ls + i.ToString("00") + " " + loName.PadRight(11) + ":";
          if ((loTransactionCnt != 0) || aCorrectionChange)
          {
            ls = ls + loTransactionCnt.ToString("0000") + " ".PadRight(11 - loSales.ToString("0.00").Length) + loSales.ToString("0.00") + " ".PadRight(10 - loSales.ToString("0.00").Length) + loSales.ToString("0.00");
          }
          ls = ls + System.Environment.NewLine + loStrRetVal;
        }
      }
      ls = ls + System.Environment.NewLine;
      // These totals add up the per-type counts printed above.
      ls = ls + "VKLAD CELKOM    :POČ:" + loCountCashIn.ToString("0000") + System.Environment.NewLine;
      ls = ls + "VÝBER CELKOM    :POČ:" + loCountCashOut.ToString("0000") + System.Environment.NewLine;
      // Uses the cached field filled by ReadCashInCount earlier in this method, not the per-type
      // sums above.
      ls = ls + "VKLAD/VÝBER CLK.:POČ:" + roCountCashIn.ToString("0000") + System.Environment.NewLine;
      // Receipt count from E21, five digits after a 21-character label and 14 spaces, ending at
      // column 40.
      ls = ls + "POČET POKL. DOKLADOV:" + " ".PadRight(14) + roCountReceipt.ToString("00000") + System.Environment.NewLine;
      ls = ls + System.Environment.NewLine;

      // The print time is taken from the PC clock, not from the device.
      ls = ls + System.DateTime.Now.ToString("dd/MM/yyyy HH:mm") + System.Environment.NewLine;
      ls = ls + System.Environment.NewLine;

      aReport = ls;
      // Success is returned even when some reads failed. Those failures appear only in the log.
      return DEVICE_OK;
    }

    #endregion

    //-------------------------------------------------------------------------------
    public Int32 GetDailyBalanceRequired(out Boolean aReturn)
    {
      // Starts false, so every early return reports that no balance is required.
      aReturn = false;
      // Reset first, so that a failed read leaves the open time as MinValue.
      roFiscalPrinterOpenDateTime = DateTime.MinValue;

      String lsVal;
      try
      {
        String[] pole = this.GetVariable("F11");
        if (pole == null)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('F11') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Zariadenie neodpovedá.");
          return DEVICE_ERROR;
        }
        if (pole.Length != 8)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('F11') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 8, prijatá dĺžka: " + pole.Length + ").");
          return DEVICE_ERROR;
        }
        // The state is compared as text below, so only an exact '0' counts as no open day.
        lsVal = pole[POS_F_STATE];
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "GetVariable('F11') - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      // State "0" (S0) is taken to mean that no selling day is open.
      if (lsVal == "0")
      {
        roFiscalDayOpen = false;
        aReturn = false;
        return DEVICE_OK;
      }

      // Set before the date reads, so it stays true even if they fail.
      roFiscalDayOpen = true;

      DateTime loFpcDate;
      // E81 gives the date of the open day. On failure the method returns, and
      // roFiscalPrinterOpenDateTime stays MinValue.
      Int32 liResult = this.ReadDateTime(6, out loFpcDate);
      if (liResult != DEVICE_OK)
      {
        return liResult;
      }
      roFiscalPrinterOpenDateTime = loFpcDate;

      DateTime eOpenDate;
      // E51 gives a date and time, and only the date parts are compared below. An E51 date one day
      // after the E81 date gives true; the same day gives false.
      liResult = this.ReadDateTime(4, out eOpenDate);
      if (liResult != DEVICE_OK)
      {
        return liResult;
      }
      // The value is true when the E51 date is later than the date from E81.
      if (eOpenDate.Date > loFpcDate.Date)
      {
        aReturn = true;
        return DEVICE_OK;
      }
      aReturn = false;
      return DEVICE_OK;
    }

    public Int32 ReadDailyClosureCount()
    {
      roCountDailyReport = -1;

      try
      {
        // E11 must come back as three fields, and the count is read from field 1.
        String[] loData = this.GetVariable("E11");
        if (loData == null)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('E11') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Zariadenie neodpovedá.");
          return DEVICE_ERROR;
        }
        if (loData.Length != 3)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('E11') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 3, prijatá dĺžka: " + loData.Length + ").");
          return DEVICE_ERROR;
        }
        // The device value is decremented by one before it is stored, e.g. a reply of "124" stores
        // 123. A failed read leaves -1, which Open and RunSpecialFeature test for.
        roCountDailyReport = Convert.ToInt32(loData[1]) - 1;
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "GetCountDailyReport(...) - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 ReadReceiptCount()
    {
      // Zeroed first, so any failure below leaves 0 in the cache.
      roCountReceipt = 0;

      try
      {
        String[] loData = this.GetVariable("E21");
        if (loData == null)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('E21') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Zariadenie neodpovedá.");
          return DEVICE_ERROR;
        }
        if (loData.Length != 2)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('E21') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 2, prijatá dĺžka: " + loData.Length + ").");
          return DEVICE_ERROR;
        }
        // Field 1 of the two-field E21 reply. A non-numeric value throws and returns
        // DEVICE_EXCEPTION with the count still 0.
        roCountReceipt = Convert.ToInt32(loData[1]);
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "GetCountReceipt(...) - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 ReadCashInCount()
    {
      // Zeroed first. The count is field 1 of the two-field 1CH reply.
      roCountCashIn = 0;

      try
      {
        String[] loData = this.GetVariable("1CH");
        if (loData == null)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('1CH') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Zariadenie neodpovedá.");
          return DEVICE_ERROR;
        }
        if (loData.Length != 2)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('1CH') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 2, prijatá dĺžka: " + loData.Length + ").");
          return DEVICE_ERROR;
        }
        roCountCashIn = Convert.ToInt32(loData[1]);
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "GetCountCashIn(...) - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 ReadCashOutCount()
    {
      // Zeroed first, as in the other counter readers, so a failure leaves 0.
      roCountCashOut = 0;

      try
      {
        String[] loData = this.GetVariable("1CH");
        if (loData == null)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('1CH') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Zariadenie neodpovedá.");
          return DEVICE_ERROR;
        }
        if (loData.Length != 2)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('1CH') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 2, prijatá dĺžka: " + loData.Length + ").");
          return DEVICE_ERROR;
        }
        roCountCashOut = Convert.ToInt32(loData[1]);
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "GetCountCashOut(...) - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 ReadInvoiceCount()
    {
      // Fills roCountCashInOut, which InvoiceCount reports. It is zeroed first, so a failure
      // leaves 0.
      roCountCashInOut = 0;

      try
      {
        String[] loData = this.GetVariable("E21");
        if (loData == null)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('E21') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Zariadenie neodpovedá.");
          return DEVICE_ERROR;
        }
        if (loData.Length != 2)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('E21') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 2, prijatá dĺžka: " + loData.Length + ").");
          return DEVICE_ERROR;
        }
        roCountCashInOut = Convert.ToInt32(loData[1]);
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "GetCountReceipt(...) - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    private Int32 readSalesCashRcptData(out Int32 aRcptCnt, out decimal aRcptSum)
    {
      aRcptCnt = 0;
      aRcptSum = 0;

      try
      {
        String[] loData = this.GetVariable("171");
        if (loData == null)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('171') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Zariadenie neodpovedá.");
          return DEVICE_ERROR;
        }
        if (loData.Length != 3)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('171') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 3, prijatá dĺžka: " + loData.Length + ").");
          return DEVICE_ERROR;
        }
        // The count is parsed first. If it is non-numeric the sum is never parsed, and both outs
        // stay 0.
        aRcptCnt = Convert.ToInt32(loData[2]);
        // A new NumberFormatInfo with '.' as the separator makes '1234.50' parse as 1234.50
        // whatever the PC culture.
        System.Globalization.NumberFormatInfo popInfo = new System.Globalization.NumberFormatInfo();
        popInfo.NumberDecimalSeparator = ".";
        // The sum sits in field 1 and the count in field 2.
        aRcptSum = decimal.Parse(loData[1], popInfo);
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "GetCountInvoice(...) - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }

    #region Fiscal storage reports
    private Int32 PrintIntervalFPDReport(DateTime aFrom, DateTime aTo)
    {
      Int32 loRet = 0;
      Int32 liUT = 0;

      // Dates are sent as eight digits (day, month, four-digit year), so the time of day is
      // dropped.
      String lsFrom = aFrom.ToString("ddMMyyyy");
      String lsTo = aTo.ToString("ddMMyyyy");

      try
      {
        loRet = printIntervalFPD(roIndex, liUT, lsFrom, lsTo);
        if (loRet != DEVICE_OK)
        {
          eParent.Log(PRODUCT_NAME, "_Pegas_PrintIntervalFPD(" + liUT + ", " + lsFrom + ", " + lsTo + ") - Error: " + this.GetErrorDescription(loRet));
          // The device code is logged and replaced by DEVICE_ERROR.
          return DEVICE_ERROR;
        }
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "PrintReport(" + aFrom.ToString("ddMMyyyy") + ", " + aTo.ToString("ddMMyyyy") + ") - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }
    #endregion
    //-------------------------------------------------------------------------------

    //zaznam denného čítača
    private Int32 ReadSpecialSales(out Int32 aRcptCnt)
    {
      aRcptCnt = 0;

      try
      {
        String[] loData = this.GetVariable("13F");
        if (loData == null)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('13F') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Zariadenie neodpovedá.");
          return DEVICE_ERROR;
        }
        if (loData.Length != 4)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('13F') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 4, prijatá dĺžka: " + loData.Length + ").");
          return DEVICE_ERROR;
        }
        // Only field 3, the count, is read.
        aRcptCnt = Convert.ToInt32(loData[3]);
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "ReadSpecialSales(...) - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }
    //zaznam denného čítača
    private Int32 ReadNegativeOperations(out Int32 aNegativeCashCnt, out decimal aNegativeCashSum,
      out Int32 aNegativeOtherCnt, out decimal aNegativeOtherSum,
      out Int32 aInvalidDocCnt, out decimal aInvalidDocSum)
    {
      aNegativeCashCnt = 0;
      aNegativeCashSum = 0;
      aNegativeOtherCnt = 0;
      aNegativeOtherSum = 0;
      aInvalidDocCnt = 0;
      aInvalidDocSum = 0;

      try
      {
        String[] loData = this.GetVariable("1D2");
        if (loData == null)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('1D2') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Zariadenie neodpovedá.");
          return DEVICE_ERROR;
        }
        // The 1D2 reply must have seven fields: three (sum, count) pairs in fields 1 and 2, 3 and
        // 4, and 5 and 6.
        if (loData.Length != 7)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('1D2') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 7, prijatá dĺžka: " + loData.Length + ").");
          return DEVICE_ERROR;
        }
        System.Globalization.NumberFormatInfo popInfo = new System.Globalization.NumberFormatInfo();
        popInfo.NumberDecimalSeparator = ".";
        // The outs are assigned in order, so a parse failure keeps the values already set and
        // leaves the rest at 0.
        aNegativeCashCnt = Convert.ToInt32(loData[2]);
        aNegativeCashSum = decimal.Parse(loData[1], popInfo);
        aNegativeOtherCnt = Convert.ToInt32(loData[4]);
        aNegativeOtherSum = decimal.Parse(loData[3], popInfo);
        aInvalidDocCnt = Convert.ToInt32(loData[6]);
        aInvalidDocSum = decimal.Parse(loData[5], popInfo);
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "ReadNegativeOperations(...) - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }
    //-------------------------------------------------------------------------------
    //zaznam denného čítača
    private Int32 ReadNegativeOperations(out Int32 aStornoItemCnt, out decimal aStornoItemSum,
      out Int32 aReturnItemCnt, out decimal aReturnItemSum,
      out Int32 aVoidTransactionCnt, out decimal aVoidTransactionSum,
      out Int32 aRoundingCnt, out decimal aRoundingSum)
    {
      aStornoItemCnt = 0;
      aStornoItemSum = 0;
      aReturnItemCnt = 0;
      aReturnItemSum = 0;
      aVoidTransactionCnt = 0;
      aVoidTransactionSum = 0;
      aRoundingCnt = 0;
      aRoundingSum = 0;

      try
      {
        String[] loData = this.GetVariable("1B2");
        if (loData == null)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('1B2') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Zariadenie neodpovedá.");
          return DEVICE_ERROR;
        }
        // The 1B2 reply must have nine fields: four (sum, count) pairs in fields 1 and 2, 3 and 4,
        // 5 and 6, and 7 and 8.
        if (loData.Length != 9)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('1B2') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 9, prijatá dĺžka: " + loData.Length + ").");
          return DEVICE_ERROR;
        }
        System.Globalization.NumberFormatInfo popInfo = new System.Globalization.NumberFormatInfo();
        popInfo.NumberDecimalSeparator = ".";
        aStornoItemCnt = Convert.ToInt32(loData[2]);
        aStornoItemSum = decimal.Parse(loData[1], popInfo);
        aReturnItemCnt = Convert.ToInt32(loData[4]);
        aReturnItemSum = decimal.Parse(loData[3], popInfo);
        aVoidTransactionCnt = Convert.ToInt32(loData[6]);
        aVoidTransactionSum = decimal.Parse(loData[5], popInfo);
        aRoundingCnt = Convert.ToInt32(loData[8]);
        aRoundingSum = decimal.Parse(loData[7], popInfo);
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "ReadNegativeOperations(...) - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }
    //zaznam denného čítača
    private Int32 ReadDiscount(Boolean aCorrectionChange, out Int32 aPosPerDocCnt, out decimal aPosPerDocSum,
      out Int32 aNegPerDocCnt, out decimal aNegPerDocSum,
      out Int32 aPosMerCnt, out decimal aPosMerSum,
      out Int32 aNegMerCnt, out decimal aNegMerSum)
    {
      string liSpValue = string.Empty;
      // The two tests are complementary, so liSpValue always ends up as one of the two names.
      if (aCorrectionChange)
      {
        liSpValue = "192";
      }
      if (!aCorrectionChange)
      {
        liSpValue = "1A2";
      }
      aPosPerDocCnt = 0;
      aPosPerDocSum = 0;
      aNegPerDocCnt = 0;
      aNegPerDocSum = 0;
      aPosMerCnt = 0;
      aPosMerSum = 0;
      aNegMerCnt = 0;
      aNegMerSum = 0;

      try
      {
        String[] loData = this.GetVariable(liSpValue);
        if (loData == null)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('" + liSpValue + "') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Zariadenie neodpovedá.");
          return DEVICE_ERROR;
        }
        if (loData.Length != 9)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('" + liSpValue + "') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 9, prijatá dĺžka: " + loData.Length + ").");
          return DEVICE_ERROR;
        }
        System.Globalization.NumberFormatInfo popInfo = new System.Globalization.NumberFormatInfo();
        popInfo.NumberDecimalSeparator = ".";
        // The layout differs from the other readers: sums in fields 1 and 2 with their counts in 3
        // and 4, then sums in 5 and 6 with their counts in 7 and 8.
        aPosPerDocCnt = Convert.ToInt32(loData[3]);
        aPosPerDocSum = decimal.Parse(loData[1], popInfo);
        aNegPerDocCnt = Convert.ToInt32(loData[4]);
        aNegPerDocSum = decimal.Parse(loData[2], popInfo);
        aPosMerCnt = Convert.ToInt32(loData[7]);
        aPosMerSum = decimal.Parse(loData[5], popInfo);
        aNegMerCnt = Convert.ToInt32(loData[8]);
        aNegMerSum = decimal.Parse(loData[6], popInfo);
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "ReadDiscount(...) - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }

    /// <summary>
    /// Reads one of three device dates chosen by typeOfReport: 1 reads field 9 of F21, 4 joins
    /// fields 1 and 2 of E51, and 6 reads field 4 of E81. Any other value returns DEVICE_ERROR
    /// without a log entry.
    /// </summary>
    public Int32 ReadDateTime(Byte typeOfReport, out DateTime aDateTime)
    {
      // Preset to the PC time, so every early return hands back the current time instead of a
      // device value.
      aDateTime = DateTime.Now;

      try
      {
        String[] pole;
        switch (typeOfReport)
        {
          case 1:
            pole = this.GetVariable("F21");
            if (pole == null)
            {
              eParent.Log(PRODUCT_NAME, "GetVariable('F21') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Zariadenie neodpovedá.");
              return DEVICE_ERROR;
            }
            // F21 must have twelve fields. Field 9 holds 12 digits: day, month, four-digit year,
            // hour and minute.
            if (pole.Length != 12)
            {
              eParent.Log(PRODUCT_NAME, "GetVariable('F21') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 12, prijatá dĺžka: " + pole.Length + ").");
              return DEVICE_ERROR;
            }
            // If the text does not parse, TryParseExact sets aDateTime to DateTime.MinValue, and
            // the method still returns DEVICE_OK.
            DateTime.TryParseExact(pole[9], "ddMMyyyyHHmm", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out aDateTime);
            break;
          case 4:
            pole = this.GetVariable("E51");
            if (pole == null)
            {
              eParent.Log(PRODUCT_NAME, "GetVariable('E51') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Zariadenie neodpovedá.");
              return DEVICE_ERROR;
            }
            // E51 must have three fields, and fields 1 and 2 together must form the same 12-digit
            // ddMMyyyyHHmm text.
            if (pole.Length != 3)
            {
              eParent.Log(PRODUCT_NAME, "GetVariable('E51') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 3, prijatá dĺžka: " + pole.Length + ").");
              return DEVICE_ERROR;
            }
            // The device sends date and time as two fields, which are joined before parsing.
            DateTime.TryParseExact(pole[1] + pole[2], "ddMMyyyyHHmm", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out aDateTime);
            break;
          case 6:
            pole = this.GetVariable("E81");
            if (pole == null)
            {
              eParent.Log(PRODUCT_NAME, "GetVariable('E81') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Zariadenie neodpovedá.");
              return DEVICE_ERROR;
            }
            // E81 must have five fields, and field 4 holds eight digits: day, month and four-digit
            // year.
            if (pole.Length != 5)
            {
              eParent.Log(PRODUCT_NAME, "GetVariable('F81') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 5, prijatá dĺžka: " + pole.Length + ").");
              return DEVICE_ERROR;
            }
            // Only the date is parsed for type 6, so the time part is midnight.
            DateTime.TryParseExact(pole[4], "ddMMyyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out aDateTime);
            break;
          default:
            return DEVICE_ERROR;
        }
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "GetDateTime('" + typeOfReport + "') - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    // SetDateTime
    //-------------------------------------------------------------------------------
    private Int32 executeSetDateTime(String aDateTime)
    {
      try
      {
        // The string is passed on unchanged. SetDateTime2 and Open format it as 14 digits,
        // ddMMyyyyHHmmss.
        Int32 loRet = setDateTime(roIndex, aDateTime);
        if (loRet != DEVICE_OK)
        {
          eParent.Log(PRODUCT_NAME, "_Pegas_SetDateTime(...) - Error: " + this.GetErrorDescription(loRet));
          return loRet;
        }
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "SetDateTime('" + aDateTime + "') - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }

    public Int32 SetDateTime2(DateTime aDateTime)
    {
      // The DateTime is formatted to 14 digits: day, month, four-digit year, hour, minute and
      // second.
      Int32 liRetVal = this.executeSetDateTime(aDateTime.ToString("ddMMyyyyHHmmss"));
      if (liRetVal != DEVICE_OK)
      {
        // A device error is logged twice: once by executeSetDateTime and once here.
        eParent.Log(PRODUCT_NAME, "SetDateTime(" + aDateTime.ToString("ddMMyyyyHHmmss") + ") - Error: " + this.GetErrorDescription(liRetVal));
        return liRetVal;
      }

      return DEVICE_OK;
    }

    #region DISPLAY

    //-------------------------------------------------------------------------------
    public Int32 ClearDisplay(Int32 row)
    {
      // The device clears the whole display, so the row argument is ignored.
      eParent.Log(PRODUCT_NAME, "ClearDisplay() - Príkaz pre túto fiškálnu tlačiareň nepodporuje mazanie jednotlivých riadkov ! Zmaže vždy celý diplej !");

      try
      {
        // roItemArea (0) goes in the clear-type slot, and the clear text is empty.
        Int32 loRet = clearDisplay(roIndex, roItemArea, "");
        if (loRet != DEVICE_OK)
        {
          eParent.Log(PRODUCT_NAME, "_Pegas_ClearDisplay(...) - Error: " + this.GetErrorDescription(loRet));
          return loRet;
        }
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "ClearDisplay() - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 DisplayTextAt(Int32 row, Int32 col, string text)
    {
      // Only logs and returns DEVICE_OK. Nothing is shown on the display.
      eParent.Log(PRODUCT_NAME, "ClearDisplay() - Príkaz pre túto fiškálnu tlačiareň nie je podporovaný !");
      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    private Int32 DisplayText(String text1, String text2)
    {
      try
      {
        // The first display row is sent empty, and both texts are joined into the second row.
        Int32 loRet = printDisplay(roIndex, roItemArea, "", text1 + text2);
        if (loRet != DEVICE_OK)
        {
          eParent.Log(PRODUCT_NAME, "_Pegas_PrintDisplay(...) - Error: " + this.GetErrorDescription(loRet));
          return loRet;
        }
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "DisplayText() - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }
    #endregion

    #region DRAWER

    //-------------------------------------------------------------------------------
    public Int32 OpenDrawer(Int32 type)
    {
      try
      {
        String escapeSeqv = "~1B~70";
        // Type 1 or 2 selects the bytes appended to the escape sequence. Other values are refused.
        switch (type)
        {
          case 1:
            escapeSeqv += "~00~20~80";
            break;
          case 2:
            escapeSeqv += "~01~20~80";
            break;
          default:
            eParent.Log(PRODUCT_NAME, "OpenDrawer(" + type + ") - Error: " + "Parameter is out of range.");
            return DEVICE_ERROR;
        }
        // The string is sent with its '~' markers as written; no conversion is done here.
        Int32 loRet = setEscapeSequence(roIndex, escapeSeqv);
        if (loRet != DEVICE_OK)
        {
          eParent.Log(PRODUCT_NAME, "_Pegas_SetEscapeSequence(...) - Error: " + this.GetErrorDescription(loRet));
          return loRet;
        }
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "OpenDrawer(" + type + ") - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }

    #endregion
    public Int32 ReadBinJournalUsage()
    {
      try
      {
        // A null reply returns DEVICE_ERROR without a log entry, unlike most readers in this
        // class.
        String[] loData = this.GetVariable("F51");
        if (loData != null)
        {
          if (loData.Length != 4)
          {
            eParent.Log(PRODUCT_NAME, "GetVariable('F51') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 4, prijatá dĺžka: " + loData.Length + ").");
            return DEVICE_ERROR;
          }

          roJournalOccupiedBytes = Convert.ToDouble(loData[2]);
        }
        else
        {
          return DEVICE_ERROR;
        }
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "GetBinJournalInfo() - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 ReadBinJournalLimit()
    {
      try
      {
        // Reads the same F21 record that ReadDateTime(1) uses, but only field 11 matters here. A
        // null reply returns DEVICE_ERROR without a log entry.
        String[] loData = this.GetVariable("F21");
        if (loData != null)
        {
          if (loData.Length != 12)
          {
            eParent.Log(PRODUCT_NAME, "GetVariable('F21') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 12, prijatá dĺžka: " + loData.Length + ").");
            return DEVICE_ERROR;
          }

          // The flag in field 11 selects the journal size. A value of 1 gives 5 MiB (5 × 1024 ×
          // 1024 = 5242880 bytes); anything else gives 1 GiB (1024³ = 1073741824 bytes).
          roJournalPaperSize = (Convert.ToInt32(loData[11]) == 1) ? 5242880 : 1073741824;
        }
        else
        {
          return DEVICE_ERROR;
        }
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "GetBinJournalInfo() - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }

    public Int32 ClearInspectionFlag()
    {
      return DEVICE_OK;
    }
    //-------------------------------------------------------------------------------
    private Int32 ReadVatRateByTaxLevel(Int32 rate, out double VATRate)
    {
      // Levels 1–5 map to variables "131"–"135".
      Int32 index = 130 + rate;

      // Preset to -1, so a level out of range or a failed read reports no rate.
      VATRate = -1;
      // Level 3 reads '133'. Level 0 or 6 is refused here, before any query, although the name was
      // already computed.
      if (rate < 1 || rate > 5)
      {
        eParent.Log(PRODUCT_NAME, "ReadVatRate('" + rate + "', ...) - Error: " + "Vstupný parameter mimo rozsah (1 ~ 5) !");
        return DEVICE_ERROR;
      }

      try
      {
        String[] pole = this.GetVariable(index.ToString());
        if (pole == null)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('" + index + "') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Zariadenie neodpovedá.");
          return DEVICE_ERROR;
        }
        if (pole.Length != 5)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('" + index + "') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 5, prijatá dĺžka: " + pole.Length + ").");
          return DEVICE_ERROR;
        }

        // Parsed with double.TryParse and the current culture. An unparsable field gives -1, which
        // readTaxesInfo turns into an empty label and the Find*RateIndex methods never match.
        if (!double.TryParse(pole[1], out VATRate))
        {
          VATRate = -1;
        }
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "ReadVatRate('" + rate + "', ...) - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }
    //-------------------------------------------------------------------------------
    private Int32 ReadVatRateTotals(Boolean aCorrectionChange, Int32 rate, out double aVATRate, out decimal SalesTotal, out decimal TaxTotal, out decimal VatTotal)
    {
      aVATRate = -1;
      SalesTotal = 0;
      TaxTotal = 0;
      VatTotal = 0;

      string liIndex;
      // Correction totals live at "136"–"139" for levels 1–4 and "13A" for level 5. Normal totals
      // live at "131"–"135".
      if (aCorrectionChange)
      {
        if (rate == 5)
        {
          liIndex = "13A";
        }
        else
        {
          // Level 2 reads '137' and level 4 reads '139'.
          liIndex = "13" + (5 + rate).ToString();
        }
      }
      else
      {
        // Level 3 reads '133', the same variable ReadVatRateByTaxLevel uses for that level.
        liIndex = "13" + rate.ToString();
      }

      // The range check comes after the name is built, but an out-of-range level is still refused
      // before any query.
      if (rate < 1 || rate > 5)
      {
        eParent.Log(PRODUCT_NAME, "ReadVatRateTotals('" + rate + "', ...) - Error: " + "Vstupný parameter mimo rozsah (1 ~ 5) !");
        return DEVICE_ERROR;
      }

      try
      {
        String[] aData = this.GetVariable(liIndex);
        if (aData == null)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('" + liIndex + "') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Zariadenie neodpovedá.");
          return DEVICE_ERROR;
        }
        // Five fields: rate in field 1, then sales total, tax total and VAT total in fields 2 to
        // 4.
        if (aData.Length != 5)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('" + liIndex + "') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 5, prijatá dĺžka: " + aData.Length + ").");
          return DEVICE_ERROR;
        }

        // When the rate field is empty, the level is treated as unset: the rate stays -1 and the
        // totals stay 0.
        if (!string.IsNullOrEmpty(aData[1]))
        {
          // The rate and the amounts use '.' as the decimal separator.
          System.Globalization.NumberFormatInfo popInfo = new System.Globalization.NumberFormatInfo();
          popInfo.NumberDecimalSeparator = ".";
          aVATRate = Double.Parse(aData[1], popInfo);
          SalesTotal = decimal.Parse(aData[2], popInfo);
          TaxTotal = decimal.Parse(aData[3], popInfo);
          VatTotal = decimal.Parse(aData[4], popInfo);
        }
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "ReadVatRateTotals('" + rate + "', ...) - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    private Int32 readTaxesInfo()
    {
      Int32 loRet = 0;
      // Fills roTax[1..7]. Slots 1–5 come from the device, as "[A] 20%", where 64 + 1 is 'A'.
      // Slots 6–7 are always empty and slot 0 is never written.
      for (Byte i = 1; i <= 7; i++)
      {
        if (i < 6)
        {
          double loTaxVal;
          // A read failure stops the loop and returns the code. Earlier slots are already updated,
          // and later slots keep their old labels.
          loRet = this.ReadVatRateByTaxLevel(i, out loTaxVal);
          if (loRet != DEVICE_OK)
          {
            return loRet;
          }
          if (loTaxVal > -1)
          {
            // Level 2 at 10 gives '[B] 10%'.
            roTax[i] = "[" + ((Char)(64 + i)).ToString() + "] " + loTaxVal.ToString() + "%";
          }
          else
          {
            roTax[i] = string.Empty;
          }
        }
        else
        {
          roTax[i] = string.Empty;
        }
      }
      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 MapTaxLetterToIndex(String bypass)
    {
      // Letters F and G map to 6 and 7, although ConvertIndexTaxLevel only accepts 1–5. Any other
      // input maps to 0.
      switch (bypass)
      {
        case "A":
          return 1;
        case "B":
          return 2;
        case "C":
          return 3;
        case "D":
          return 4;
        case "E":
          return 5;
        case "F":
          return 6;
        case "G":
          return 7;
        default:
          return 0;
      }
    }
    //-------------------------------------------------------------------------------
    private Int32 ConvertIndexTaxLevel(Int32 index, out Char bypass)
    {
      bypass = ' ';
      // Only levels 1–5 are valid. They map to letters 'A'–'E' and the char is ' ' otherwise.
      if (index < 1 || index > 5)
      {
        eParent.Log(PRODUCT_NAME, "ConvertIndexTaxLevel('" + index + "', ...) - Error: " + "Vstupný parameter mimo rozsah (1 ~ 5) !");
        return DEVICE_ERROR;
      }
      switch (index)
      {
        case 1:
          bypass = 'A';
          break;
        case 2:
          bypass = 'B';
          break;
        case 3:
          bypass = 'C';
          break;
        case 4:
          bypass = 'D';
          break;
        case 5:
          bypass = 'E';
          break;
        default:
          eParent.Log(PRODUCT_NAME, "ConvertIndexTaxLevel('" + index + "', ...) - Error: " + "Vstupný parameter mimo rozsah (1 ~ 5) !");
          return DEVICE_ERROR;
      }

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 FindStandardRateIndex(out Int32 index)
    {
      index = 0;
      {
        Int32 loRet;
        double loTaxVal;
        Int32 loIndex = 1;
        for (; loIndex <= 5; loIndex++)
        {
          // Levels are queried in order 1 to 5, one device read each, and the loop stops at the
          // first match or the first failure. On failure index stays 0 and the code is returned.
          loRet = this.ReadVatRateByTaxLevel(loIndex, out loTaxVal);
          if (loRet != DEVICE_OK)
          {
            return loRet;
          }
          // The rate must be exactly 20 for a match. When no level matches, index stays 0 and the
          // method still returns DEVICE_OK.
          if (loTaxVal == 20)
          {
            index = loIndex;
            return DEVICE_OK;
          }
        }
      }
      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 FindReducedRateIndex(out Int32 index)
    {
      index = 0;
      {
        Int32 loRet;
        double loTaxVal;
        Int32 loIndex = 1;
        for (; loIndex <= 5; loIndex++)
        {
          // Same search as FindStandardRateIndex, with 10 as the target rate.
          loRet = this.ReadVatRateByTaxLevel(loIndex, out loTaxVal);
          if (loRet != DEVICE_OK)
          {
            return loRet;
          }
          // The rate must be exactly 10. With no match, index stays 0.
          if (loTaxVal == 10)
          {
            index = loIndex;
            return DEVICE_OK;
          }
        }
      }
      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 FindZeroRateIndex(out Int32 index)
    {
      index = 0;
      {
        Int32 loRet;
        double loTaxVal;
        Int32 loIndex = 1;
        for (; loIndex <= 5; loIndex++)
        {
          // Same search as FindStandardRateIndex, with 0 as the target rate.
          loRet = this.ReadVatRateByTaxLevel(loIndex, out loTaxVal);
          if (loRet != DEVICE_OK)
          {
            return loRet;
          }
          // Returns the first level whose rate is exactly 0, and 0 if none is found.
          if (loTaxVal == 0)
          {
            index = loIndex;
            return DEVICE_OK;
          }
        }
      }
      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 FindExemptRateIndex(out Int32 index)
    {
      index = 0;
      {
        Int32 loRet;
        double loTaxVal;
        Int32 loIndex = 1;
        for (; loIndex <= 5; loIndex++)
        {
          loRet = this.ReadVatRateByTaxLevel(loIndex, out loTaxVal);
          if (loRet != DEVICE_OK)
          {
            return loRet;
          }
          // The first level at 0% is returned, the same test as FindZeroRateIndex.
          if (loTaxVal == 0)
          {
            index = loIndex;
            return DEVICE_OK;
          }
        }
      }
      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 GetTaxLevelTotalStub(Int32 index, out decimal amount)
    {
      amount = 0;
      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 GetTaxLevelAmountStub(Int32 index, out decimal amount)
    {
      amount = 0;
      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 ReadInspectionStatus(out Int32 aInspectionStatus)
    {
      Int32 liState = 0;
      // A status of 0 means neither condition below was found.
      aInspectionStatus = 0;

      try
      {
        String[] data = this.GetVariable("F11");
        if (data == null)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('F11') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Zariadenie neodpovedá.");
          return DEVICE_ERROR;
        }
        if (data.Length != 8)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('F11') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 8, prijatá dĺžka: " + data.Length + ").");
          return DEVICE_ERROR;
        }

        liState = Convert.ToInt32(data[POS_F_STATE]);
        // States 113 and 114 give status 2 and 3. A value below 14 in field 3 of F51 then sets
        // status 2, overriding a 3.
        if ((liState == 113) || (liState == 114))
        {
          String loError = String.Empty;
          if (liState == 113)
          {
            loError = "Je nutné vykonať servisnú prehliadku !";
            aInspectionStatus = 2;
          }
          if (liState == 114)
          {
            loError = "Do zaplnenia fiskálnej pamäte zostáva 50 alebo menej denných uzávierok !";
            aInspectionStatus = 3;
          }
          eParent.Log(PRODUCT_NAME, "Fiškálna tlačiareň hlási potrebu servisného zásahu : " + loError);
        }
        // F51 is read whatever the state, so status 2 can come from F51 alone. A field 3 of '10'
        // gives 2 even in S1.
        String[] loData = this.GetVariable("F51");
        if (loData == null)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('F51') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Zariadenie neodpovedá.");
          return DEVICE_ERROR;
        }
        if (loData.Length != 4)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('F51') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 4, prijatá dĺžka: " + loData.Length + ").");
          return DEVICE_ERROR;
        }
        if (Convert.ToInt32(loData[3]) < 14)
        {
          aInspectionStatus = 2;
        }
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "GetInspectionRequest(...) - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }
    //-------------------------------------------------------------------------------
    public Int32 AffirmInspectionRequest2(Int32 timeout)
    {
      Int32 lResult = 0;

      // confirmNote is sent without checking the current state. A device error is logged and
      // returned as DEVICE_ERROR.
      lResult = confirmNote(roIndex);
      if (lResult != DEVICE_OK)
      {
        eParent.Log(PRODUCT_NAME, "AffirmInspectionRequest(...) - Error: " + this.GetErrorDescription(lResult));
        return DEVICE_ERROR;
      }

      eParent.Log(PRODUCT_NAME, "AffirmInspectionRequest(...) - Požiadavka potvrdená obsluhou !");

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 ValidatePaymentText(String aText)
    {
      return DEVICE_OK;
    }

    public String NormalizePaymentName(String name)
    {
      // The two host names are translated to the names the device uses. Other names pass through
      // unchanged.
      if (string.Compare(name, "V HOTOVOSTI") == 0)
      {
        // string.Compare is case-sensitive here, so 'v hotovosti' passes through unchanged. A null
        // name compares unequal and comes back null.
        name = "HOTOVOSŤ";
      }
      if (string.Compare(name, "PL.KARTA") == 0)
      {
        name = "KARTA";
      }

      return name;
    }

    //-------------------------------------------------------------------------------
    public Int32 MapPaymentType(String name)
    {
      name = this.NormalizePaymentName(name);

      if (roValidTaxPaymentType)
      {
        // Names are compared exactly and case-sensitively against slots 1..count. An unknown name
        // yields 8, and when the table is not used the result is 0.
        for (Int32 index = 1; index <= roTaxPaymentTypeCount; index++)
        {
          // Slots that readFiscalPayTypeOrder never filled are null and never match, so with an
          // empty table every name maps to 8.
          if (String.Compare(roTaxPaymentType[index], name) == 0)
          {
            return index;
          }
        }
        return 8;
      }

      return 0;
    }

    private Int32 readFiscalPayTypeOrder()
    {
      // Payment types are numbered 1–16, and their variable suffixes run 1–9 then A–G.
      char[] payOrder = new char[] { '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F', 'G' };

      Byte i = 0;
      foreach (Char pay in payOrder)
      {
        try
        {
          // i is incremented before use, so suffix '1' fills slot 1 and 'G' fills slot 16. The
          // tenth pass reads 'E7A' into slot 10.
          ++i;
          String idx = "E7" + pay.ToString();
          String[] aData = this.GetVariable(idx);
          if (aData == null)
          {
            eParent.Log(PRODUCT_NAME, "GetVariable('" + idx + "') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Zariadenie neodpovedá.");
            // A failure stops the loop. Slots already filled keep their new names, and later slots
            // keep their old ones.
            return DEVICE_ERROR;
          }
          if (aData.Length != 6)
          {
            eParent.Log(PRODUCT_NAME, "GetVariable('" + idx + "') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 6, prijatá dĺžka: " + aData.Length + ").");
            return DEVICE_ERROR;
          }

          // Names are stored at slots 1–16, and slot 0 stays unused.
          roTaxPaymentType[i] = aData[1];
        }
        catch (Exception ex)
        {
          eParent.Log(PRODUCT_NAME, "GetFiscalPrinterState(...) - Exception: " + ex.Message);
          return DEVICE_EXCEPTION;
        }
      }

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 ReadTaxPaymentType(Int32 aIndex, out String TaxPaymentType, out Int32 TransactionCnt, out Decimal Sales)
    {
      char[] payOrder = new char[] { '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F', 'G' };

      TaxPaymentType = String.Empty;
      TransactionCnt = 0;
      Sales = 0;

      String idx;
      System.Globalization.NumberFormatInfo popInfo = new System.Globalization.NumberFormatInfo();
      popInfo.NumberDecimalSeparator = ".";
      try
      {
        // aIndex must be 1–16. Any other value throws, and the catch returns DEVICE_EXCEPTION.
        idx = "E7" + payOrder[aIndex - 1].ToString();
        // aIndex 12 selects 'C', so 'E7C' is read.
        String[] aData = this.GetVariable(idx);
        if (aData == null)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('" + idx + "') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Zariadenie neodpovedá.");
          return DEVICE_ERROR;
        }
        if (aData.Length != 6)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('" + idx + "') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 6, prijatá dĺžka: " + aData.Length + ").");
          return DEVICE_ERROR;
        }

        // Name in field 1, sales in field 4 and transaction count in field 5 of the six-field
        // reply.
        TaxPaymentType = aData[1];
        TransactionCnt = Int32.Parse(aData[5]);
        Sales = decimal.Parse(aData[4], popInfo);
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "GetTaxPaymentTypeValue(...) - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    private Int32 ReadTaxPaymentTypeValue(Int32 aIndex, out String TaxPaymentType, out Int32 TransactionCnt, out Decimal Sales, out Int32 aCashInCnt, out Decimal aCashInSum, out Int32 aCashOutCnt, out Decimal aCashOutSum)
    {
      char[] payOrder = new char[] { '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F', 'G' };

      TaxPaymentType = String.Empty;
      TransactionCnt = 0;
      Sales = 0;
      aCashInCnt = 0;
      aCashInSum = 0;
      aCashOutCnt = 0;
      aCashOutSum = 0;
      String idx;
      System.Globalization.NumberFormatInfo popInfo = new System.Globalization.NumberFormatInfo();
      popInfo.NumberDecimalSeparator = ".";
      try
      {
        idx = "E7" + payOrder[aIndex - 1].ToString();
        String[] aData = this.GetVariable(idx);
        if (aData == null)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('" + idx + "') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Zariadenie neodpovedá.");
          return DEVICE_ERROR;
        }
        if (aData.Length != 6)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('" + idx + "') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 6, prijatá dĺžka: " + aData.Length + ").");
          return DEVICE_ERROR;
        }

        TaxPaymentType = aData[1];
        TransactionCnt = Int32.Parse(aData[5]);
        Sales = decimal.Parse(aData[4], popInfo);

        //vklad/vyber
        idx = "1C" + payOrder[aIndex - 1].ToString();
        // Second read for the same suffix; for example, aIndex 1 reads 'E71' and then '1C1'. The
        // reply has five fields: deposit sum and count in fields 1 and 2, withdrawal sum and count
        // in 3 and 4.
        String[] lgEA = this.GetVariable(idx);
        if (lgEA == null)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('" + idx + "') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Zariadenie neodpovedá.");
          return DEVICE_ERROR;
        }
        if (lgEA.Length != 5)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('" + idx + "') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 5, prijatá dĺžka: " + lgEA.Length + ").");
          return DEVICE_ERROR;
        }

        // If this second read fails, the name, count and sales from E7 are already set and are
        // returned along with the error code.
        aCashInCnt = Int32.Parse(lgEA[2]);
        aCashInSum = decimal.Parse(lgEA[1], popInfo);
        aCashOutCnt = Int32.Parse(lgEA[4]);
        aCashOutSum = decimal.Parse(lgEA[3], popInfo);
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "GetTaxPaymentTypeValue(...) - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 GetLinkTransferTime2(out String aLinkTransferTime)
    {
      aLinkTransferTime = String.Empty;
      // Only logs. The out value is empty and DEVICE_OK is returned.
      eParent.Log(PRODUCT_NAME, "GetLinkTransferTime(...) - Funkcia nie je podporovaná touto fiškálnou tlačiarňou.");

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 SetLinkTransferTime2(String aLinkTransferTime)
    {
      eParent.Log(PRODUCT_NAME, "SetLinkTransferTime(...) - Funkcia nie je podporovaná touto fiškálnou tlačiarňou.");

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 GetExtendResponseTime2(out String aExtendResponseTime)
    {
      aExtendResponseTime = String.Empty;
      eParent.Log(PRODUCT_NAME, "GetExtendResponseTime(...) - Funkcia nie je podporovaná touto fiškálnou tlačiarňou.");

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 SetExtendResponseTime2(String aExtendResponseTime)
    {
      eParent.Log(PRODUCT_NAME, "SetExtendResponseTime(...) - Funkcia nie je podporovaná touto fiškálnou tlačiarňou.");

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 GetCompleteJournal(Int32 aReceiptID, String aFilePath)
    {
      eParent.Log(PRODUCT_NAME, "GetCompletJournal() - Funkcia nie je implementovaná pre túto fiškálnu tlačiareň.");

      return DEVICE_OK;
    }

    public Int32 ExportBinJournal2()
    {
      eParent.Log(PRODUCT_NAME, "ExportBinJournal() - Funkcia nie je podporovaná touto fiškálnou tlačiarňou.");

      return DEVICE_OK;
    }
    public Int32 ClearBinJournal2()
    {
      eParent.Log(PRODUCT_NAME, "ClearBinJournal() - Funkcia nie je podporovaná touto fiškálnou tlačiarňou.");

      return DEVICE_OK;
    }
    public Int32 ExportTxtJournal2()
    {
      eParent.Log(PRODUCT_NAME, "ExportTxtJournal() - Funkcia nie je podporovaná touto fiškálnou tlačiarňou.");

      return DEVICE_OK;
    }
    public Int32 ClearTxtJournal2()
    {
      eParent.Log(PRODUCT_NAME, "ClearTxtJournal() - Funkcia nie je podporovaná touto fiškálnou tlačiarňou.");

      return DEVICE_OK;
    }

    public Int32 GetProgress2(out Int32 aProgress)
    {
      // -1 is the only progress value this driver returns.
      aProgress = -1;
      eParent.Log(PRODUCT_NAME, "GetProgress(...) - Funkcia nie je podporovaná touto fiškálnou tlačiarňou.");

      return DEVICE_OK;
    }

    /// <summary>
    /// Matches each line by substring, so one line can set several fields. For single-value keys, a
    /// later line overrides an earlier one. Parsing stops early only on a bad port or speed value.
    /// </summary>
    private Boolean ReadOptions(List<String> lstConfig)
    {
      foreach (string optionLine in lstConfig)
      {
        // The option is written as "CommunicationPort = COM<n>" with an optional ":<baud>", e.g.
        // "COM3:115200". Without a baud value the speed defaults to 57600.
        if (optionLine.Contains("CommunicationPort = COM"))
        {
          string payLaterDate = optionLine;
          // 'CommunicationPort = COM12:9600' gives lnKC 20. The split keeps 'CommunicationPort =
          // COM12' and sets speed 9600, and the text after index 23 gives port 12.
          Int32 lnKC = payLaterDate.LastIndexOf("COM");

          if (lnKC == -1)
          {
            return false;
          }

          Int32 num;
          if (payLaterDate.Contains(":"))
          {
            string[] lsa = payLaterDate.Split(':');
            payLaterDate = lsa[0];

            Int32 numTemp;
            // A non-numeric speed returns false at once, before the port is set and before any
            // later line is read.
            if (!Int32.TryParse(lsa[1], out numTemp))
            {
              return false;
            }
            roCommunicationSpeed = numTemp;
          }
          else
          {
            roCommunicationSpeed = 57600;
          }

          // The port number is parsed from after the last "COM". A non-numeric port or baud value
          // stops option parsing and skips all later lines.
          if (!Int32.TryParse(payLaterDate.Substring(lnKC + 3), out num))
          {
            return false;
          }
          roCommunicationPort = num;
        }

        if (optionLine.Contains("PrintDuplicateReceipt = "))
        {
          // Values other than exactly true or false leave the flag unchanged.
          if (optionLine.Contains("PrintDuplicateReceipt = true"))
          {
            roPrintDuplicateReceipt = true;
          }
          else if (optionLine.Contains("PrintDuplicateReceipt = false"))
          {
            roPrintDuplicateReceipt = false;
          }
        }

        if (optionLine.Contains("PrintFiscalReceipt = "))
        {
          if (optionLine.Contains("PrintFiscalReceipt = false"))
          {
            roPrintFiscalReceipt = false;
          }
          else if (optionLine.Contains("PrintFiscalReceipt = true"))
          {
            roPrintFiscalReceipt = true;
          }
        }

        if (optionLine.Contains("PrintDeliveryNote = "))
        {
          if (optionLine.Contains("PrintDeliveryNote = true"))
          {
            roPrintDeliveryNote = true;
          }
          else if (optionLine.Contains("PrintDeliveryNote = false"))
          {
            roPrintDeliveryNote = false;
          }
        }

        if (optionLine.Contains("CashierName = "))
        {
          // Each Substring offset equals the length of its "Key = " prefix, e.g. "CashierName = "
          // is 14 characters. The option must therefore start at column 0.
          roCashierName = optionLine.Substring(14);
        }

        if (optionLine.Contains("PaymentCashDescription = "))
        {
          // 25 is the length of 'PaymentCashDescription = '. The text after it is kept untrimmed,
          // and a shorter line would throw here, outside any catch.
          roPaymentCashDescription = optionLine.Substring(25);
        }

        if (optionLine.Contains("PaymentCardDescription = "))
        {
          roPaymentCardDescription = optionLine.Substring(25);
        }

        if (optionLine.Contains("FooterTextLine_"))
        {
          try
          {
            // A footer line is taken only when its single-digit number is the next in sequence, so
            // lines must appear in order from 1, and lines after 9 are not read. Malformed lines
            // are ignored.
            if (Int32.Parse(optionLine.Substring(optionLine.IndexOf('_') + 1, 1)) == (roFooter.Count + 1))
            {
              // 19 is the length of "FooterTextLine_N = ".
              roFooter.Add(optionLine.Substring(19));
            }
          }
          catch
          { }
        }

        if (optionLine.Contains("FooterRewritingSymbol = "))
        {
          // 24 is the length of 'FooterRewritingSymbol = '. The rest of the line is kept as it is.
          roFooterRewritingSymbol = optionLine.Substring(24);
        }

        if (optionLine.Contains("PrintFooter = "))
        {
          if (optionLine.Contains("PrintFooter = true"))
          {
            roPrintFooter = true;
          }
          else if (optionLine.Contains("PrintFooter = false"))
          {
            roPrintFooter = false;
          }
        }

        if (optionLine.Contains("PrintFooter_NegativeTotal = "))
        {
          if (optionLine.Contains("PrintFooter_NegativeTotal = true"))
          {
            roPrintNegativeReport = true;
          }
          else if (optionLine.Contains("PrintFooter_NegativeTotal = false"))
          {
            roPrintNegativeReport = false;
          }
        }

        if (optionLine.Contains("Print_NC = "))
        {
          if (optionLine.Contains("Print_NC = true"))
          {
            roPrintPositiveReport = true;
          }
          else if (optionLine.Contains("Print_NC = false"))
          {
            roPrintPositiveReport = false;
          }
        }


        if (optionLine.Contains("Print_OC = "))
        {
          if (optionLine.Contains("Print_OC = true"))
          {
            roPrintOCReport = true;
          }
          else if (optionLine.Contains("Print_OC = false"))
          {
            roPrintOCReport = false;
          }
        }

        if (optionLine.Contains("CheckBoundItem = "))
        {
          if (optionLine.Contains("CheckBoundItem = true"))
          {
            roCheckBoundItem = true;
          }
          else if (optionLine.Contains("CheckBoundItem = false"))
          {
            roCheckBoundItem = false;
          }
        }

        if (optionLine.Contains("BoundItem_"))
        {
          try
          {
            // 14 fits a 'BoundItem_N = ' prefix with a one-digit N. Shorter lines throw and are
            // ignored, and values are appended even if already present.
            roBoundItems.Add(optionLine.Substring(14));
          }
          catch
          { }
        }

        if (optionLine.Contains("NontaxPaymentType"))
        {
          try
          {
            // Everything after the first 20 characters is taken as the name. A shorter line throws
            // and is skipped, and a line of exactly 20 characters gives an empty name.
            string err = optionLine.Substring(20);
            // Duplicate names are added only once.
            if (!roNonTaxPayments.Contains(err))
            {
              roNonTaxPayments.Add(err);
            }
          }
          catch
          { }
        }

        if (optionLine.Contains("HeaderBitmap = "))
        {
          // A value that does not parse sets the bitmap to 0.
          if (!Int32.TryParse(optionLine.Substring(15), out roHeaderBitmap))
          {
            roHeaderBitmap = 0;
          }
        }

        if (optionLine.Contains("TrailerBitmap = "))
        {
          if (!Int32.TryParse(optionLine.Substring(16), out roTrailerBitmap))
          {
            roTrailerBitmap = 0;
          }
        }

        if (optionLine.Contains("PrintPaymentsReport = "))
        {
          if (optionLine.Contains("PrintPaymentsReport = true"))
          {
            roPrintPaymentsReport = true;
          }
          else if (optionLine.Contains("PrintPaymentsReport = false"))
          {
            roPrintPaymentsReport = false;
          }

        }

      }//Foreach

      // Returns true also when no line matched. False comes only from a bad port or speed value.
      return true;
    }

    //-------------------------------------------------------------------------------
    // GetVariable
    //-------------------------------------------------------------------------------
    private String[] GetVariable(String query)
    {
      // The capacity is also passed as the buffer length, so the device never writes more than
      // 2048 characters.
      System.Text.StringBuilder loBuffer = new System.Text.StringBuilder(2048);
      // Returns null both when the call fails and when the buffer comes back blank. Callers treat
      // null as "device does not respond".
      if (getVariable(roIndex, query, loBuffer, loBuffer.Capacity) == DEVICE_OK && !String.IsNullOrEmpty(loBuffer.ToString().Trim()))
      {
        try
        {
          // Each successful reply is logged. The try block keeps a logging failure from losing the
          // reply.
          eParent.Log(PRODUCT_NAME, "GetVariable(" + query + ") - Return: " + loBuffer.ToString().Trim());
        }
        catch
        { }

        // The device answers with one ';'-separated record. Field 0 is not read by any caller
        // here, so data fields start at index 1, and each caller checks the field count before
        // indexing.
        String[] pole = loBuffer.ToString().Split(';');
        // A reply of X;12.50;3 followed by two NUL characters splits into three fields, and the
        // last is cut at the NUL to '3'. Callers then check that exactly three fields came back.
        for (Int32 i = 0; i <= (pole.Length - 1); i++)
        {
          // Parsing stops at the first empty field, so fields after an empty one keep any trailing
          // NUL and are not trimmed.
          if (String.IsNullOrEmpty(pole[i]))
          {
            break;
          }
          // Fields are cut at the first NUL character and trimmed. A NUL at position 0 leaves the
          // field unchanged, because only p > 0 is handled.
          Int32 p = pole[i].IndexOf(Convert.ToChar(0));
          if (p > 0)
          {
            String s = pole[i].Substring(0, p);
            pole[i] = s.Trim();
          }
        }

        return pole;
      }
      return null;
    }

    //-------------------------------------------------------------------------------
    // GetErrorDescription
    //-------------------------------------------------------------------------------
    private String GetErrorDescription(Int32 error)
    {
      // Maps device result codes 32 to 101 to Slovak text that includes the code. Any code not
      // listed, including -1 and -2, gets the generic text with the number.
      String ls = String.Empty;

      switch (error)
      {
        case 32:
          ls = "Nesprávny počet položiek v príkaze (kód chyby: " + error + ").";
          break;
        case 33:
          ls = "Nesprávny počet znakov v niektorej položke príkazu (kód chyby: " + error + ").";
          break;
        case 34:
          ls = "Neznáme platidlo (kód chyby: " + error + ").";
          break;
        case 35:
          ls = "Cena 'Celkom' je nesprávna, ak je zapnutý GP kontroly tejto hodnoty (kód chyby: " + error + ").";
          break;
        case 36:
          ls = "Cena 'Celkom' nie je v minimálnom platidle (kód chyby: " + error + ").";
          break;
        case 37:
          ls = "V položkách platby nie sú žiadne znaky (kód chyby: " + error + ").";
          break;
        case 38:
          ls = "V položke 'Ponúknutá suma', alebo 'Cena celkom' je chyba (kód chyby: " + error + ").";
          break;
        case 39:
          ls = "V položke 'Kurz' je chyba (kód chyby: " + error + ").";
          break;
        case 40:
          ls = "V položke 'Popis' sú nepovolené znaky (kód chyby: " + error + ").";
          break;
        case 42:
          ls = "Preplatenie platidlom nie je povolené (kód chyby: " + error + ").";
          break;
        case 48:
          ls = "Odpojená tlačiareň (prerušený loop na doske FM) (kód chyby: " + error + ").";
          break;
        case 49:
          ls = "Nesprávne heslo v príkaze vyžadujúce heslo (kód chyby: " + error + ").";
          break;
        case 50:
          ls = "Odmietnutie opätovnej fiškalizácie (FM už je zfiškalizovaný) (kód chyby: " + error + ").";
          break;
        case 51:
          ls = "Odmietnutie ďalšieho otvorenia dňa do 24:00h po vykonanej závierke (kód chyby: " + error + ").";
          break;
        case 52:
          ls = "Neznámy, alebo nepovolený príkaz v danom stave FM (kód chyby: " + error + ").";
          break;
        case 53:
          ls = "Neúspešná fiškalizácia, lebo FP je buď nevložená, alebo nie je čistá (kód chyby: " + error + ").";
          break;
        case 64:
          ls = "Znak EOT v príkaze neprišiel do 3 sek. od začiatku prenosu (time over pri príjme príkazu z PC), resp. chyba časového rámca, time over čakania na príkaz z PC pri blokových prenosoch (kód chyby: " + error + ").";
          break;
        case 65:
          ls = "Chybné BCC v príkaze od PC (kód chyby: " + error + ").";
          break;
        case 66:
          ls = "Nesprávny formát dátumu, času (kód chyby: " + error + ").";
          break;
        case 67:
          ls = "Chyba číslovania riadkov v príkazoch (kód chyby: " + error + ").";
          break;
        case 69:
          ls = "Chyba pretečenia buffera. PC posiela príkaz, ktorý obsahuje viac ako 320 bytov (kód chyby: " + error + ").";
          break;
        case 70:
          ls = "Nastavovaný dátum do RTC je menší ako dátum poslednej DU z FP ak DU existuje a ak FM je zfiškalizovaný (kód chyby: " + error + ").";
          break;
        case 80:
          ls = "Nevložená FP (kód chyby: " + error + ").";
          break;
        case 81:
          ls = "Cudzia FP (iné SN a DKP) (kód chyby: " + error + ").";
          break;
        case 82:
          ls = "FP s dosiahnutými limitami (kód chyby: " + error + ").";
          break;
        case 83:
          ls = "Čistá FP (FP bez zápisov) (kód chyby: " + error + ").";
          break;
        case 84:
          ls = "Nezasunutá uSD karta (kód chyby: " + error + ").";
          break;
        case 85:
          ls = "Cudzia uSD karta (iné SN a DKP) (kód chyby: " + error + ").";
          break;
        case 86:
          ls = "Odpojený displej (kód chyby: " + error + ").";
          break;
        case 87:
          ls = "Chybný zápis do uSD karty (kód chyby: " + error + ").";
          break;
        case 88:
          ls = "Chybný zápis do FP (kód chyby: " + error + ").";
          break;
        case 89:
          ls = "SD karta je zapísaná do max. kapacity (kód chyby: " + error + ").";
          break;
        case 96:
          ls = "Chyba parametra v príkaze (kód chyby: " + error + ").";
          break;
        case 97:
          ls = "Odmietnutie príkazu otvorenia účtenky z dôvodu prechodu 24:00h bez závierky (kód chyby: " + error + ").";
          break;
        case 98:
          ls = "Odmietnutie iného príkazu ako potvrdenie o servisnej prehliadke a get variable (kód chyby: " + error + ").";
          break;
        case 99:
          ls = "Odmietnutie iného príkazu ako potvrdenie o zostatkoch DU vo FP a get variable (kód chyby: " + error + ").";
          break;
        case 100:
          ls = "Odmietnutie príkazu zmeň heslo z dôvodu, že HW prepínač je v polohe nedovoľujúcej meniť heslo tzn. v tejto polohe platí default heslo (kód chyby: " + error + ").";
          break;
        case 101:
          ls = "Nepovolené použitie Z závierky. V danom dni je otvorená druhá zmena (kód chyby: " + error + ").";
          break;
      }

      if (ls == String.Empty)
      {
        ls = "Pre kód chyby '" + error + "' nebol zistený popis chyby.";
      }

      return ls;
    }

    public void ReadErrorText(Int32 aErrorCode, out String aErrorDescription)
    {
      aErrorDescription = this.GetErrorDescription(aErrorCode);
    }

    public Int32 ReadStatus()
    {
      try
      {
        // Fresh F11 read. On failure roFiscalPrinterState keeps its previous value.
        String[] data = this.GetVariable("F11");
        if (data == null)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('F11') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Zariadenie neodpovedá.");
          return DEVICE_ERROR;
        }
        if (data.Length != 8)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('F11') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 8, prijatá dĺžka: " + data.Length + ").");
          return DEVICE_ERROR;
        }

        roFiscalPrinterState = Convert.ToInt32(data[POS_F_STATE]);
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "GetFiscalPrinterState(...) - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public String GetFiscalStateDescription(Int32 state)
    {
      // Public twin of GetFiscalPrinterState with the same table. States not listed, such as 32 or
      // 102, get the 'S<n> - Stav nie je známy !' text.
      switch (state)
      {
        case 0:
          return "S0 (Systémové nastavenia) - Umožňuje nastavenie zariadenia a všetky systémové operácie.";
        case 1:
          return "S1 (Otvorenie predajného dňa) - Pripravený pre úpravu formátu účtenky a tlačenie správ.";
        case 2:
          return "S2 (Predaj/telo účtenky)- Určený na vykonávanie predajných operácii.";
        case 3:
          return "S3 (vykonanie platby) - Určený pre zaplatenie účtenky, je povolené iba viacnásobné použitie príkazov.";
        case 4:
          return "S4 (Ukončenie účtenky) - Určený na prípadné doplnenie textov pre personalizáciu účtenky.";
        case 10:
          return "S10 (Interný doklad) - Nedokončená tlač interného dokladu.";
        case 20:
          return "S20 (Vklad/výber) - Nedokončený vklad alebo výber hotovosti.";
        case 70:
          return "S70 - Nie je nastavený napr. je potrebné nastaviť dátum a čas.";
        case 100:
          return "S100 - Hárdverová závada.";
        case 101:
          return "S101 - Neznáma fiškálna pamäť.";
        case 103:
          return "S103 - Fiškálna pamäť je zaplnená.";
        case 104:
          return "S104 - Fiškálna pamäť nevložená.";
        case 105:
          return "S105 - Čistá fiškálna pamäť.";
        case 106:
          return "S106 - Odpojená tlačiareň.";
        case 107:
          return "S107 - Odpojený displej.";
        case 108:
          return "S108 - Nezapojená 'Micro SD' karta.";
        case 109:
          return "S109 - 'Micro SD' karta zaplnená.";
        case 113:
          return "S113 - Potreba vykonania servisnej kontroly.";
        case 114:
          return "S114 - Počet DÚ pod 50 zápisov.";
        default:
          return "S" + state + " - Stav nie je známy !";
      }
    }

    //-------------------------------------------------------------------------------
    private String GetFiscalPrinterState(Int32 state)
    {
      // Used in the exception message PrepareForBeginFiscalReceipt builds for a state it has no
      // case for.
      switch (state)
      {
        case 0:
          return "S0 (Systémové nastavenia) - Umožňuje nastavenie zariadenia a všetky systémové operácie.";
        case 1:
          return "S1 (Otvorenie predajného dňa) - Pripravený pre úpravu formátu účtenky a tlačenie správ.";
        case 2:
          return "S2 (Predaj/telo účtenky)- Určený na vykonávanie predajných operácii.";
        case 3:
          return "S3 (vykonanie platby) - Určený pre zaplatenie účtenky, je povolené iba viacnásobné použitie príkazov.";
        case 4:
          return "S4 (Ukončenie účtenky) - Určený na prípadné doplnenie textov pre personalizáciu účtenky.";
        case 10:
          return "S10 (Interný doklad) - Nedokončená tlač interného dokladu.";
        case 20:
          return "S20 (Vklad/výber) - Nedokončený vklad alebo výber hotovosti.";
        case 70:
          return "S70 - Nie je nastavený napr. je potrebné nastaviť dátum a čas.";
        case 100:
          return "S100 - Hárdverová závada.";
        case 101:
          return "S101 - Neznáma fiškálna pamäť.";
        case 103:
          return "S103 - Fiškálna pamäť je zaplnená.";
        case 104:
          return "S104 - Fiškálna pamäť nevložená.";
        case 105:
          return "S105 - Čistá fiškálna pamäť.";
        case 106:
          return "S106 - Odpojená tlačiareň.";
        case 107:
          return "S107 - Odpojený displej.";
        case 108:
          return "S108 - Nezapojená 'Micro SD' karta.";
        case 109:
          return "S109 - 'Micro SD' karta zaplnená.";
        case 113:
          return "S113 - Potreba vykonania servisnej kontroly.";
        case 114:
          return "S114 - Počet DÚ pod 50 zápisov.";
        default:
          return "S" + state + " - Stav nie je známy !";
      }
    }

    //-------------------------------------------------------------------------------
    private Int32 readSerialNumber()
    {
      try
      {
        String[] data = this.GetVariable("E31");
        if (data == null)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('E31') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Zariadenie neodpovedá.");
          return DEVICE_ERROR;
        }
        if (data.Length != 5)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('E31') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 5, prijatá dĺžka: " + data.Length + ").");
          return DEVICE_ERROR;
        }

        // Field 1 of the five-field E31 reply. ReadIdentificationNumber and ReadFiscalMemoryNumber
        // read fields 2 to 4 of the same record.
        roSerialNumber = data[1];
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "GetSerialNumber(...) - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    private Int32 ReadIdentificationNumber(out string aICO, out string aDIC)
    {
      aICO = string.Empty;
      aDIC = string.Empty;

      try
      {
        String[] data = this.GetVariable("E31");
        if (data == null)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('E31') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Zariadenie neodpovedá.");
          return DEVICE_ERROR;
        }
        if (data.Length != 5)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('E31') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 5, prijatá dĺžka: " + data.Length + ").");
          return DEVICE_ERROR;
        }
        // ICO from field 2 and DIC from field 3. GenerateReportX2 prints both on one line.
        aICO = data[2];
        aDIC = data[3];
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "GetIdentifikacneCisla(...) - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    private Int32 readEJCardSerialNumber()
    {
      try
      {
        String[] data = this.GetVariable("F71");
        if (data == null)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('F71') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Zariadenie neodpovedá.");
          return DEVICE_ERROR;
        }
        if (data.Length != 3)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('F71') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 3, prijatá dĺžka: " + data.Length + ").");
          return DEVICE_ERROR;
        }

        // The model text is the F71 value plus " rev." plus the revision field.
        roFiscalMemorySerialNumber = data[1] + " rev." + data[2];
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "GetSerialNumber(...) - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 ReadFiscalMemoryNumber(out string aRegistrationNumber)
    {
      aRegistrationNumber = string.Empty;

      try
      {
        String[] data = this.GetVariable("E31");
        if (data == null)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('E31') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Zariadenie neodpovedá.");
          return DEVICE_ERROR;
        }
        if (data.Length != 5)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('E31') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 5, prijatá dĺžka: " + data.Length + ").");
          return DEVICE_ERROR;
        }

        // Field 4 of E31 is returned. Fields 1–3 of the same record hold the serial number, ICO
        // and DIC.
        aRegistrationNumber = data[4];
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "GetSerialNumber(...) - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 ResetDevice()
    {
      // Reset means bringing the module back to S1 in the same way as before a receipt, which may
      // cancel an open document.
      Int32 loRet = this.PrepareForBeginFiscalReceipt();
      if (loRet != DEVICE_OK)
      {
        eParent.Log(PRODUCT_NAME, "PrepareForParagonBegin() - Error: " + this.GetErrorDescription(loRet));
        eParent.Log(PRODUCT_NAME, "ResetPrinter() - Error: " + "Fiškálna tlačiareň nie je pripravená na tlačenie dokladov.");
        return loRet;
      }

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public bool VerifyLicenseKey(String value, String query)
    {
      String xs = String.Empty;
      Byte xor = 0;
      // A null or empty value fails before the query is looked at.
      if (string.IsNullOrEmpty(value))
      {
        return false;
      }
      try
      {
        // Each 3-digit group of query yields one character. Every character after the first
        // depends on the one before it, so the groups must be processed in order. A query length
        // that is not a multiple of 3 ignores the trailing digits, and any parse or range error
        // returns false.
        for (Int32 a = 0; a < (query.Length / 3); a++)
        {
          if (a == 0)
          {
            // Integer arithmetic: the three digits are parsed as Int16, halved rounding down and
            // reduced by one to give a character code. A null query, a non-digit group or a result
            // outside 0 to 255 throws, and the catch returns false.
            xor = Convert.ToByte((Int16.Parse(query.Substring(a * 3, 3)) / 2) - 1);
            xs = xs + Convert.ToChar(xor);
          }
          else
          {
            // Each later group first subtracts three times the previous code and adds one before
            // halving. A change to one group therefore changes every character after it.
            xor = Convert.ToByte(((Int16.Parse(query.Substring(a * 3, 3)) - (3 * xor) + 1) / 2) - 1);
            xs = xs + Convert.ToChar(xor);
          }
        }
        // Ordinal comparison of the whole string, so a value that differs in case or length fails.
        if (value == xs)
        {
          return true;
        }
        return false;
      }
      catch
      { return false; }
    }

    //-------------------------------------------------------------------------------
    private Int32 ReadJournalBackupCard(out Boolean aReturn)
    {
      aReturn = false;

      try
      {
        String[] data = this.GetVariable("F11");
        // A null reply returns DEVICE_ERROR without a log entry, and the field keeps its old
        // value.
        if (data != null)
        {
          if (data.Length != 8)
          {
            eParent.Log(PRODUCT_NAME, "GetVariable('F11') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 8, prijatá dĺžka: " + data.Length + ").");
            return DEVICE_ERROR;
          }

          // Field 1 of F11 equal to 0 is stored as "backup card present".
          this.roJournalBackupCard = (Convert.ToInt32(data[1]) == 0);
        }
        else
        {
          return DEVICE_ERROR;
        }
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "GetJournalBackupCard(...) - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    private Int32 ReadGrandTotal(out decimal aGrandTotal)
    {
      aGrandTotal = default(decimal);

      try
      {
        // '011' must have four fields, and the total is field 1.
        String[] loData = this.GetVariable("011");
        if (loData == null)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('011') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Zariadenie neodpovedá.");
          return DEVICE_ERROR;
        }
        if (loData.Length != 4)
        {
          eParent.Log(PRODUCT_NAME, "GetVariable('011') - Error: " + "Chyba pri vyčítaní údajov z fiškálneho modulu metódou GetVariable. Chybná dĺžka paketu (očakávaná dĺžka: 4, prijatá dĺžka: " + loData.Length + ").");
          return DEVICE_ERROR;
        }

        System.Globalization.NumberFormatInfo popInfo = new System.Globalization.NumberFormatInfo();
        popInfo.NumberDecimalSeparator = ".";
        // Amounts from the device use '.' as the decimal separator whatever the PC culture.
        aGrandTotal = decimal.Parse(loData[1], popInfo);
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "GetSerialNumber(...) - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }

      return DEVICE_OK;
    }

    //-------------------------------------------------------------------------------
    public Int32 RunSpecialFeature(FiscalBatchProcessing.enmSpecialFeature aFeature, String aOperationNumber, out String aFeatureValue)
    {
      aFeatureValue = String.Empty;

      try
      {
        Int32 loRet;
        // Only the two count features are handled; any other value returns DEVICE_ERROR without a
        // log entry. aOperationNumber is used only in the exception log.
        switch (aFeature)
        {
          case FiscalBatchProcessing.enmSpecialFeature.GetCountDailyReport:
            loRet = ReadDailyClosureCount();
            if (loRet != DEVICE_OK)
            {
              return loRet;
            }
            // A negative count means the E11 read failed.
            if (roCountDailyReport < 0)
            {
              return DEVICE_ERROR;
            }
            aFeatureValue = roCountDailyReport.ToString();
            break;
          case FiscalBatchProcessing.enmSpecialFeature.GetCountReceipt:
            loRet = ReadReceiptCount();
            if (loRet != DEVICE_OK)
            {
              return loRet;
            }
            // ReadReceiptCount stores 0 on failure, so this test catches only a negative number
            // from the device.
            if (roCountReceipt < 0)
            {
              return DEVICE_ERROR;
            }
            aFeatureValue = roCountReceipt.ToString();
            break;
          default:
            return DEVICE_ERROR;
        }

        return DEVICE_OK;
      }
      catch (Exception ex)
      {
        eParent.Log(PRODUCT_NAME, "SpecialFeature(" + aFeature + ", " + aOperationNumber + ", " + aFeatureValue + ") - Exception: " + ex.Message);
        return DEVICE_EXCEPTION;
      }
    }
    #endregion
  }
}
