/*
 * Wraps a fiscal receipt printer object (FiscalPrinterSK) behind the IFiscalDevice interface. Most
 * methods turn one call into one or a few device calls and return an integer: 0 for success, -1
 * for a rejected argument or a failed device call, and -2 for a caught exception. Open creates and
 * claims the printer and resets it when its state is in the reset range. Close runs the same state
 * check, then releases and drops the printer, so the other device methods work only after a
 * successful Open. A receipt runs as a Begin method, then SaleItem, AdjustItem and Payment, then
 * EndFiscalReceipt; the totalPrinted and receiptState fields carry state between these calls.
 * Integer amounts and quantities are taken as thousandths and rescaled to the printer's own
 * decimal places before sending.
 */
using System;
using System.Collections.Generic;
using FMSK;
using System.Globalization;

namespace FiscalPrinter
{
    /// <summary>
    /// Holds one printer object at a time plus a few cached values. These are the last read printer
    /// state, the current receipt kind, and whether a closing total is still owed. Calls are
    /// expected in sequence (Open, receipt calls, Close), because each method reads or changes
    /// these fields without any locking.
    /// </summary>
    class FiscalPrinterDriver4 : FiscalDeviceAdapter.IFiscalDevice
    {

        #region Ancestors Properties

        /// <summary>
        /// Unlike most members, this does not return an error code. It throws NotSupportedException
        /// straight to the caller, so callers must catch it themselves.
        /// </summary>
        public int GetCountDailyReport()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws NotSupportedException for every value of deviceNumber; nothing is stored.
        /// </summary>
        public void SetCountDailyReport(int deviceNumber)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This returns the value cached by the last ReadStatus call and does not query the
        /// printer.
        /// </summary>
        public int GetStatus()
        {
             // ReadStatus sets the cached value to 0 before it queries the printer, so this
             // returns 0 after a ReadStatus call whose device query threw.
             return printerState;
        }

        /// <summary>
        /// Returns the stored field without a device call. ReadDateTime hands its parsed value back
        /// through its out parameter and does not write it into this field.
        /// </summary>
        public DateTime GetDeviceTime()
        {
            return deviceTime;
        }

        /// <summary>
        /// Throws NotSupportedException rather than reporting whether Open has run.
        /// </summary>
        public bool GetIsOpen()
        {
            throw new NotSupportedException();
        }

        #endregion Ancestors Properties

        /*==  constructor / destructor =================================*/

        public FiscalPrinterDriver4(Logger log)
        {
            // Only the logger is stored here. The printer object is created in Open, so before
            // Open any method that touches printer throws a NullReferenceException inside its try
            // block. That method then returns ResultException.
            logger = log;
        }

        /// <summary>
        /// The finalizer is empty, so the printer is released only through Close.
        /// </summary>
        ~FiscalPrinterDriver4()
        {
        }
        
        /*== constants ====================*/

        #region Constants

        // Receipt return codes
        private const int ResultOk = 0;             // Success
        /// <summary>
        /// CheckResult also returns this value whenever a device call reports failure. A -1 from a
        /// public method can therefore mean either a rejected argument or a device error;
        /// GetLastError gives the device's own codes.
        /// </summary>
        private const int ResultBadParameter = -1;  // Method call WITH bad or incorrect parameters.
        /// <summary>
        /// Every catch block returns this. CheckResult returns it too when reading the printer's
        /// error details throws.
        /// </summary>
        private const int ResultException = -2;     // Exception occured

        // Fiscal receipt types
        private const int ReceiptTypeCashIn = 1;
        /// <summary>
        /// Passed to SetFiscalReceiptType_ by BeginCashOut.
        /// </summary>
        private const int ReceiptTypeCashOut = 2;
        /// <summary>
        /// BeginSaleReceipt and BeginReturn both send this type. The two are told apart only by
        /// receiptState and by which SaleItem path the caller takes.
        /// </summary>
        private const int ReceiptTypeSale = 4;
        /// <summary>
        /// Sent by BeginSimpleInvoice; that method also sets receiptState to StateInvoice.
        /// </summary>
        private const int ReceiptTypeInvoice = 6;

        // Receipt states
        private const int StateUnknown = 0;
        /// <summary>
        /// Of these states, only StateInvoice is read back, by SaleItem. The others just record
        /// which Begin method ran last.
        /// </summary>
        private const int StateSale = 1;
        private const int StateReturn = 2;
        private const int StateInvoice = 3;
        /// <summary>
        /// Set together with totalPrinted = true by BeginCashIn.
        /// </summary>
        private const int StateCashIn = 4;
        private const int StateCashOut = 5;

        // DirectIO commands
        private const int DirectIoPaymentType = 135;
        /// <summary>
        /// Each DirectIO command below is passed as the first argument to DirectIO_, together with
        /// an int and a string by ref. The printer can overwrite both with its reply.
        /// </summary>
        private const int DirectIoPrintBarcode = 146;
        private const int DirectIoPrintBitmap = 147;
        /// <summary>
        /// EndFiscalReceipt reads the closing receipt's data with this command into a 64-character
        /// buffer.
        /// </summary>
        private const int DirectIoLastReceiptData = 157;
        private const int DirectIoRefundReference = 158;
        /// <summary>
        /// RunSpecialFeature uses this one command for both sending (data int 0) and printing (data
        /// int 1) the unsent documents.
        /// </summary>
        private const int DirectIoUnsentDocuments = 164;

        // Data types
        private const int DataUnsentStatus = 66;
        /// <summary>
        /// Passed by MapPaymentType as the data int of each payment type query.
        /// </summary>
        private const int DataTypePaymentType = 75;

        #endregion Constants


        /*== class variables ========================================*/

        // logger reference
        private Logger logger;
        // printer reference
        private FiscalPrinterSK printer;
        // set when no closing total is needed at receipt end
        private bool totalPrinted;
        // current receipt state
        private int receiptState;
        // actual fiscal printer state
        private int printerState;
        // device time
        private DateTime deviceTime;

        /*== class public methods ========================================*/
        

        public int BeginCashIn(string Nationality)							// begincashin
        {
            // Every exception inside the block, including a null printer before Open, is logged
            // and turned into ResultException.
            try
            {
                totalPrinted = true;
                logger.Log("Nixdorf eKasa", "BeginCashIn()");
                // receiptState is assigned before any device call. It keeps the new value even if
                // setting the receipt type or opening the receipt fails.
                receiptState = StateCashIn;
                // The receipt type is set before BeginFiscalReceipt_ is called. If setting it
                // fails, the method returns -1 and the receipt is never opened.
                int intRet = CheckResult(printer.SetFiscalReceiptType_(ReceiptTypeCashIn), ref printer);
                if (intRet != ResultOk)
                {
                    return intRet;
                }
                // Every Begin method opens the fiscal receipt with the same argument, true.
                intRet = CheckResult(printer.BeginFiscalReceipt_(true), ref printer);
                if (intRet != ResultOk)
                {
                    return intRet;
                }
                return ResultOk;
            }
            catch (Exception Exc)
            {
                logger.Log("Nixdorf eKasa", "Exception BeginCashIn(): " + Exc.Message);
                return ResultException;
            }
        }

        /// <summary>
        /// Follows the same steps as BeginCashIn, with ReceiptTypeCashOut and StateCashOut.
        /// </summary>
        public int BeginCashOut(string Nationality)							// begincashout
        {
            try
            {
                // Cash-out receipts are marked as already totalled, so EndFiscalReceipt sends no
                // zero-amount total for them.
                totalPrinted = true;
                logger.Log("Nixdorf eKasa", "BeginCashOut()");
                receiptState = StateCashOut;
                int intRet = CheckResult(printer.SetFiscalReceiptType_(ReceiptTypeCashOut), ref printer);
                if (intRet != ResultOk)
                {
                    return intRet;
                }
                intRet = CheckResult(printer.BeginFiscalReceipt_(true), ref printer);
                if (intRet != ResultOk)
                {
                    return intRet;
                }
                return ResultOk;
            }
            catch (Exception Exc)
            {
                logger.Log("Nixdorf eKasa", "Exception BeginCashOut(): " + Exc.Message);
                return ResultException;
            }
        }

        /// <summary>
        /// Leaves totalPrinted and receiptState unchanged; only the printer's non-fiscal mode is
        /// opened. EndNonFiscal closes it.
        /// </summary>
        public int BeginNonFiscal()												// beginnonfiscal
        {
            try
            {
                logger.Log("Nixdorf eKasa", "BeginNonFiscal()");
                int iresult = CheckResult(printer.BeginNonFiscal_(), ref printer);
                if (iresult != ResultOk)
                {
                    return iresult;
                }
                return ResultOk;
            }
            catch (Exception Exc)
            {
                logger.Log("Nixdorf eKasa", "Exception BeginNonFiscal(): " + Exc.Message);
                return ResultException;
            }
        }

        /// <summary>
        /// A return opens an ordinary sale-type receipt. Refund lines are then produced by SaleItem
        /// with itemType 3 and receiptType "V".
        /// </summary>
        public int BeginReturn(string Nationality)							// beginreturn
        {
            try
            {
                // With totalPrinted false, EndFiscalReceipt closes the return with a zero total
                // unless Payment ran first.
                totalPrinted = false;
                logger.Log("Nixdorf eKasa", "BeginReturn()");
                receiptState = StateReturn;
                int intRet = CheckResult(printer.SetFiscalReceiptType_(ReceiptTypeSale), ref printer);
                if (intRet != ResultOk)
                {
                    return intRet;
                }
                intRet = CheckResult(printer.BeginFiscalReceipt_(true), ref printer);
                if (intRet != ResultOk)
                {
                    return intRet;
                }
                return ResultOk;
            }
            catch (Exception Exc)
            {
                logger.Log("Nixdorf eKasa", "Exception BeginReturn(): " + Exc.Message);
                return ResultException;
            }
        }

        /// <summary>
        /// Follows the same steps as BeginReturn; only receiptState differs (StateSale instead of
        /// StateReturn).
        /// </summary>
        public int BeginSaleReceipt(string Nationality)							// beginsalereceipt
        {
            try
            {
                totalPrinted = false;
                logger.Log("Nixdorf eKasa", "BeginSaleReceipt()");
                receiptState = StateSale;
                int intRet = CheckResult(printer.SetFiscalReceiptType_(ReceiptTypeSale), ref printer);
                if (intRet != ResultOk)
                {
                    return intRet;
                }
                intRet = CheckResult(printer.BeginFiscalReceipt_(true), ref printer);
                if (intRet != ResultOk)
                {
                    return intRet;
                }
                return ResultOk;
            }
            catch (Exception Exc)
            {
                logger.Log("Nixdorf eKasa", "Exception BeginSaleReceipt(): " + Exc.Message);
                return ResultException;
            }
        }
        
        /// <summary>
        /// Setting StateInvoice changes SaleItem: with itemType 3, it negates both the unit price
        /// and the discount before printing the line.
        /// </summary>
        public int BeginSimpleInvoice(string Nationality)							// beginsimpleinvoice;
        {
            try
            {
                // Invoices start as already totalled, so EndFiscalReceipt goes straight to closing
                // them.
                totalPrinted = true;
                logger.Log("Nixdorf eKasa", "BeginSimpleInvoice()");
                receiptState = StateInvoice;
                int intRet = CheckResult(printer.SetFiscalReceiptType_(ReceiptTypeInvoice), ref printer);
                if (intRet != ResultOk)
                {
                    return intRet;
                }
                intRet = CheckResult(printer.BeginFiscalReceipt_(true), ref printer);
                if (intRet != ResultOk)
                {
                    return intRet;
                }
                return ResultOk;
            }
            catch (Exception Exc)
            {
                logger.Log("Nixdorf eKasa", "Exception BeginSimpleInvoice(): " + Exc.Message);
                return ResultException;
            }
        }
        
        /// <summary>
        /// Clears a display line by writing a row of spaces at position 0 of line lineType. It uses
        /// the same DisplayTextAt_ call as DisplayTextAt.
        /// </summary>
        public int ClearDisplay(int lineType)									// cleardisplay
        {
            try
            {
                logger.Log("Nixdorf eKasa", "ClearDisplay(" + lineType.ToString() + ")");
                int intRet = CheckResult(printer.DisplayTextAt_(lineType, 0, "                    ", 0), ref printer);
                if (intRet != ResultOk)
                {
                    return intRet;
                }
                return ResultOk;
            }
            catch (Exception Exc)
            {
                logger.Log("Nixdorf eKasa", "Exception ClearDisplay(): " + Exc.Message);
                return ResultException;
            }
        }
        
        /// <summary>
        /// Release_ is reached only after the status read succeeds and, for states in the reset
        /// range, after the reset and second read also succeed.
        /// </summary>
        public int Close()												// close
        {
            try
            {
                int flag = this.ReadStatus();
                if (flag != ResultOk)
                {
                    return flag;
                }
                // The same state handling as in Open runs before release. A failed state read
                // or reset returns early, and the printer is not released.
                switch (this.printerState)
                {
                    // State 1 needs no reset before release.
                    case 1:
                        {
                            break;
                        }
                    // States 2 to 10 are reset and then read again. The new state is only cached,
                    // not tested, before release goes ahead.
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case 8:
                    case 9:
                    case 10:
                        {
                            flag = this.ResetDevice();
                            if (flag != ResultOk)
                            {
                                return flag;
                            }
                            flag = this.ReadStatus();
                            if (flag != ResultOk)
                            {
                                return flag;
                            }
                            break;
                        }
                    // Any other state value is only logged, and release still proceeds.
                    default:
                        {
                            logger.Log("Nixdorf eKasa", String.Concat("Error Open(): Undefined FiscalPrinterState: ", this.printerState, "."));
                            break;
                        }
                }
                logger.Log("Nixdorf eKasa", "Close()");
                // If Release_ fails, the method returns -1 and printer keeps its reference, so the
                // object is still set for a later call.
                flag = this.CheckResult(this.printer.Release_(), ref this.printer);
                if (flag != ResultOk)
                {
                    return flag;
                }
                if (this.printer != null)
                {
                    // Once printer is null, any method that uses it fails inside its try block and
                    // returns ResultException until Open runs again.
                    this.printer = null;
                }
                return ResultOk;
            }
            catch (Exception Exc)
            {
                logger.Log("Nixdorf eKasa", "Exception Close(): " + Exc.Message);
                return ResultException;
            }
        }
        
        /// <summary>
        /// Passes littleendian, id and date to DisplayTextAt_ unchanged, followed by 0. This is the
        /// same argument order ClearDisplay uses for line type, position 0 and its blank text.
        /// </summary>
        public int DisplayTextAt(int littleendian, int id, string date)			// displaytext
        {
            try
            {
                logger.Log("Nixdorf eKasa", "DisplayTextAt(" + littleendian.ToString() + ", " + id.ToString() + ", " + date + ")");
                int error = this.CheckResult(this.printer.DisplayTextAt_(littleendian, id, date, 0), ref printer);
                if (error != ResultOk)
                {
                    return error;
                }
                return ResultOk;
            }
            catch (Exception Exc)
            {
                logger.Log("Nixdorf eKasa", "Exception DisplayTextAt(): " + Exc.Message);
                return ResultException;
            }
        }
        
        /// <summary>
        /// Only logs its arguments, through the logger overload that takes a terminal mode. Nothing
        /// is sent to the printer, and it returns ResultOk unless logging throws.
        /// </summary>
        public int ReceiptRoundingCash(int intType, int intAmount, string Date)			// receiptroundingcash
        {
            try
            {
                logger.Log("ReceiptRoundingCash(" + intType.ToString() + ", " + intAmount.ToString() + ", \"" + Date + "\")", TerminalMode.Extended, "Nixdorf eKasa");
                return ResultOk;
            }
            catch (Exception Exc)
            {
                logger.Log("Exception ReceiptRoundingCash()): " + Exc.Message, TerminalMode.Custom, "Nixdorf eKasa");
                return ResultException;
            }
        }
        
        public int EndFiscalReceipt(bool WithPrint, out string FiscalCode, out string FiscalSeqNo, out string FiscalDocNo)		// endfiscalreceipt
        {
            // The out values are assigned before the try block, so callers get empty strings even
            // when an early step fails or throws.
            FiscalCode = string.Empty;
            FiscalSeqNo = string.Empty;
            FiscalDocNo = string.Empty;
            try
            {
                logger.Log("Nixdorf eKasa", "EndFiscalReceipt()");
                // Sale and return receipts start with totalPrinted false. If no payment was
                // printed through Payment, the receipt is closed with a zero total
                // against payment "1" first. Cash in, cash out and invoice receipts start with it
                // true, so they skip this step.
                if (!totalPrinted)
                {
                    int flag = this.CheckResult(this.printer.PrintRecTotal_(0L, 0L, "1"), ref this.printer);
                    if (flag != ResultOk)
                    {
                        return flag;
                    }
                }
                // The receipt is ended before its data is read back. A failure here returns -1,
                // and the data query is skipped.
                int flag1 = this.CheckResult(this.printer.EndFiscalReceipt_(false), ref this.printer);
                if (flag1 != ResultOk)
                {
                    return flag1;
                }
                // The 64-space string serves as the reply buffer for the last-receipt query.
                // DirectIO_ takes it and num by ref.
                int num = 0;
                string receiptData = new string(' ', 64);
                flag1 = this.CheckResult(this.printer.DirectIO_(DirectIoLastReceiptData, ref num, ref receiptData), ref this.printer);
                if (flag1 != ResultOk)
                {
                    return flag1;
                }
                // The whole reply string goes into FiscalCode. FiscalSeqNo and FiscalDocNo stay
                // empty on every path.
                FiscalCode = receiptData;
                return ResultOk;
            }
            catch (Exception Exc)
            {
                logger.Log("Nixdorf eKasa", "Exception EndFiscalReceipt(): " + Exc.Message);
                return ResultException;
            }
        }
        
        /// <summary>
        /// Closes the non-fiscal mode opened by BeginNonFiscal. WithPrint does not change what is
        /// sent.
        /// </summary>
        public int EndNonFiscal(bool WithPrint)								// endnonfiscal
        {
            try
            {
                logger.Log("Nixdorf eKasa", "EndNonFiscal()");
                int iResult = this.CheckResult(this.printer.EndNonFiscal_(), ref this.printer);
                if (iResult != ResultOk)
                {
                    return iResult;
                }
                return ResultOk;
            }
            catch (Exception Exc)
            {
                logger.Log("Nixdorf eKasa", "Exception EndNonFiscal(): " + Exc.Message);
                return ResultException;
            }
        }
        
        public int PrintDailyReport(string Date)									// endofday
        {
            int num;
            try
            {
                logger.Log("Nixdorf eKasa", "EndOfDay(\"" + Date + "\")");
                // The match is exact and case-sensitive: "X" prints an X report and "Z" a Z
                // report.
                if (Date == "X")
                {
                    num = this.CheckResult(this.printer.PrintXReport_(), ref this.printer);
                    if (num != ResultOk)
                    {
                        return num;
                    }
                    return ResultOk;
                }
                else
                {
                    // Every other value, including "x", an empty string or null, is logged and
                    // rejected with ResultBadParameter before any device call.
                    if (Date != "Z")
                    {
                        logger.Log("Nixdorf eKasa", "Error EndOfDay(): Incorrect input parameter !");
                        return ResultBadParameter;
                    }
                    else
                    {
                        num = this.CheckResult(this.printer.PrintZReport_(), ref this.printer);
                        if (num != ResultOk)
                        {
                            return num;
                        }
                        return ResultOk;
                    }
                }
            }
            catch (Exception Exc)
            {
                logger.Log("Nixdorf eKasa", "Exception EndOfDay(): " + Exc.Message);
                return ResultException;
            }
        }
        
        /// <summary>
        /// Makes no device call. ReallyCleared is always false, and the result is always ResultOk.
        /// </summary>
        public int GetDailyBalanceRequired(out bool ReallyCleared)						// getdailybalancerequired
        {
            logger.Log("Nixdorf eKasa", "GetDailyBalanceRequired()");
            ReallyCleared = false;
            return ResultOk;
        }
        
        public int ReadDateTime(byte id, out DateTime Date)					// getdatetime
        {
            int iResult;
            string stringDate = string.Empty;
            // Date starts at DateTime.MinValue, so a rejected id or an exception leaves it there.
            Date = DateTime.MinValue;
            try
            {
                logger.Log("Nixdorf eKasa", "GetDateTime(" + id.ToString() + ")");
                // Only id 4 is accepted; it reads the printer's date string. Any other id returns
                // ResultBadParameter without touching the printer.
                if (id == 4)
                {
                    iResult = CheckResult(printer.GetDate_(ref stringDate), ref printer);
                    // The raw device string also goes to standard output, besides the log.
                    Console.WriteLine(stringDate);
                }
                else
                {
                    logger.Log("Nixdorf eKasa", "Error GetDateTime(): Incorrect input parameter !");
                    return ResultBadParameter;
                }
                if (iResult != ResultOk)
                {
                    return iResult;
                }
                // The string is read as twelve digits: day, month, four-digit year, hour and
                // minute. If the reply doesn't match, TryParseExact leaves Date at
                // DateTime.MinValue and the method still returns ResultOk, so callers can test
                // Date for MinValue.
                DateTime.TryParseExact(stringDate, "ddMMyyyyHHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out Date);
                return ResultOk;
            }
            catch (Exception Exc)
            {
                logger.Log("Nixdorf eKasa", "Exception GetDateTime(): " + Exc.Message);
                return ResultException;
            }
        }
        
        /// <summary>
        /// A pure lookup from a result code to a fixed English message; the printer is never
        /// queried. lineTypes carries the code, for example one that GetLastError returned.
        /// </summary>
        public void ReadErrorText(int lineTypes, out string var)				// getfiscalprintererror
        {
            logger.Log("Nixdorf eKasa", "GetFiscalPrinterError(" + lineTypes.ToString() + ")");
            var = string.Empty;
            switch (lineTypes)
            {
                case 0:
                    {
                        var = "Successful operation.";
                        break;
                    }
                // Codes 101 to 115 carry the general device messages listed below.
                case 101:
                    {
                        var = "Attempt was made to access a closed device.";
                        break;
                    }
                case 102:
                    {
                        var = "Attempt was made to access a device that is claimed by another process.";
                        break;
                    }
                case 103:
                    {
                        var = "Attempt was made to access an exclusive-use device that must be claimed before the method or property set action can be used.";
                        break;
                    }
                case 104:
                    {
                        var = "The Control cannot communicate with the Service Object.Most likely, a setup or configuration error must be corrected.";
                        break;
                    }
                case 105:
                    {
                        var = "Cannot perform operation while device is disabled.";
                        break;
                    }
                case 106:
                    {
                        var = "Attempt was made to perform an illegal or unsupported operation with the device, or an invalid parameter value was used.";
                        break;
                    }
                case 107:
                    {
                        var = "The device is not connected to the system or is not powered on.";
                        break;
                    }
                case 108:
                    {
                        var = "The device is off-line.";
                        break;
                    }
                case 109:
                    {
                        var = "The file name (or other specified value) does not exist.";
                        break;
                    }
                case 110:
                    {
                        var = "The file name (or other specified value) already exists.";
                        break;
                    }
                case 111:
                    {
                        var = "The device cannot perform the requested procedure, even though the device is connected to the system, powered on, and on-line.";
                        break;
                    }
                case 112:
                    {
                        var = "The Service Object timed out waiting for a response from the device, or the Control timed out waiting for a response from the Service Object.";
                        break;
                    }
                case 113:
                    {
                        var = "The current Service Object state does not allow this request.For example, if asynchronous output is in progress, certain methods may not be allowed.";
                        break;
                    }
                case 114:
                    {
                        var = "A class-specific error condition occurred. The error condition code is available in the ResultCodeExtended property.";
                        break;
                    }
                case 115:
                    {
                        var = "The requested operation can not be performed since it has been deprecated.See “Deprecation Handling” on page 69 for additional information";
                        break;
                    }
                // Codes from 201 up to 224 carry the fiscal-printer messages.
                case 201:
                    {
                        var = "The printer cover is open. If fiscal ticket was printed, it is voided automatically. If was printed Z-Report is required download journal and print Z-Report again.";
                        break;
                    }
                case 202:
                    {
                        var = "Journal is empty !";
                        break;
                    }
                case 203:
                    {
                        var = "The Fiscal Printer cover is open or out of paper. If fiscal ticket was printed, it is voided automatically. If was printed Z-Report is required download journal and print Z-Report again.";
                        break;
                    }
                case 204:
                    {
                        var = "The slip station was specified, but a form is not inserted.";
                        break;
                    }
                case 205:
                    {
                        var = "The device was taken out of removal mode while a form was still present.";
                        break;
                    }
                case 206:
                    {
                        var = "Some of the other devices that according to the local fiscal legislation are to be connected are missing.In some countries in order to use a Fiscal Printer a full set of peripheral devices are to be connected to the POS(such as cash drawer and customer display). In case one of these devices is not present, sales are not allowed.";
                        break;
                    }
                case 207:
                    {
                        var = "The current PrinterState does not allow this operation. Or you are trying to print X/ZReport when no fiscal transactions were made since last ZReport. Or you are trying to make more than 1 ZReport per day.";
                        break;
                    }
                case 208:
                    {
                        var = "The Fiscal Printer has encountered a severe error condition. These is are such kind of errors, when the problem is caused by wrong implementation of Device Service, by technical problems in Fiscal Printer or by some bug in Device Service. Try to repeat the operation, restart fiscal printer, if no success, the Service Organization should be called to fix this.";
                        break;
                    }
                case 209:
                    {
                        var = "The Fiscal Printer’s internal clock has failed.";
                        break;
                    }
                case 210:
                    {
                        var = "The Fiscal Printer’s fiscal memory has been exhausted. The Fiscal Printer is not usable, it is required to call service organisation.";
                        break;
                    }
                case 211:
                    {
                        var = "The Fiscal Printer’s fiscal memory has been disconnected.";
                        break;
                    }
                case 212:
                    {
                        var = "The receipt can not be closed because the total isn’t fulfilled by payments. Add some payment to fulfil the total.";
                        break;
                    }
                case 213:
                    {
                        var = "The quantity parameter is invalid.";
                        break;
                    }
                case 214:
                    {
                        var = "The amount parameter is invalid.";
                        break;
                    }
                case 215:
                    {
                        var = "The description parameter is either too long, contains illegal characters or contains a reserved word.";
                        break;
                    }
                case 216:
                    {
                        var = "The receipt total has overflowed.";
                        break;
                    }
                case 217:
                    {
                        var = "You are calling SetVatTable without setting VAT values through SetVatValue.";
                        break;
                    }
                case 218:
                    {
                        var = "The price parameter is invalid.";
                        break;
                    }
                case 219:
                    {
                        var = "The datetime on pos was shifted before time of last ZReport. The datetime in fiscal printer is automatically synchronized with pos system with each ticket and x / zreport.So when the pos system time changes into the past, fiscal printer will return this error when calling BeginFiscalReceipt or PrintX/ ZReport.Correct the date on pos system.In case that the date is valid(the time of last zreport was not correct), you cannot start new transaction until the time is later then time of last zreport.";
                        break;
                    }
                case 220:
                    {
                        var = "The Fiscal Printer’s computed total or subtotal is less than zero.";
                        break;
                    }
                case 221:
                    {
                        var = "The description contains the reserved word.";
                        break;
                    }
                case 222:
                    {
                        var = "The length of the string to be printed as post or pre line is too long.";
                        break;
                    }
                case 223:
                    {
                        var = "The Fiscal Printer is expecting the activation of a new currency.";
                        break;
                    }
                case 224:
                    {
                        var = "It is required to do Z-Report.";
                        break;
                    }
                case 280:
                    {
                        var = "At least one of the specified statistics could not be updated or reset.";
                        break;
                    }
                case 282:
                    {
                        var = "At least one other statistic is required to be updated or reset in addition to a requested statistic.";
                        break;
                    }
                // 281 is listed after 282. Case order in a switch does not affect which text is
                // chosen.
                case 281:
                    {
                        var = "The specified firmware file or files exist, but one or more are either not in the correct format or are corrupt.";
                        break;
                    }
                // Codes 301 to 307 and 401 to 403 carry the messages about opening and configuring
                // the device.
                case 301:
                    {
                        var = "Control Object already open.";
                        break;
                    }
                case 302:
                    {
                        var = "The registry does not contain a key for the specified device name.";
                        break;
                    }
                case 303:
                    {
                        var = "Could not read the device name key's default value, or could not convert this Prog ID to a valid Class ID.";
                        break;
                    }
                case 304:
                    {
                        var = "Could not create a service object instance, or could not get its IDispatch interface.";
                        break;
                    }
                case 305:
                    {
                        var = "The service object does not support one or more of the method required by its release.";
                        break;
                    }
                case 306:
                    {
                        var = "The service object returned a failure status from its open call, but doesn't have a more specific failure code.";
                        break;
                    }
                case 307:
                    {
                        var = "The service object major version number is not 1.";
                        break;
                    }
                case 401:
                    {
                        var = "Port access required at open, but configured port is invalid or inaccessible.";
                        break;
                    }
                case 402:
                    {
                        var = "Service Object does not support the specified device.";
                        break;
                    }
                case 403:
                    {
                        var = "Configuration information error.";
                        break;
                    }
                case 450:
                    {
                        var = "Errors greater than this value are SO-specific.";
                        break;
                    }
                // Any code not listed falls here. For example, 999 gives the text "999: Unknown
                // error !".
                default:
                    {
                        var = String.Concat(lineTypes, ": Unknown error !");
                        break;
                    }
            }
        }

        /// <summary>
        /// Reads the printer's last result code, extended code and error string. It logs all three
        /// and returns the code and string.
        /// </summary>
        public void GetLastError(out int intTest, out string stringTest)		// getfiscalprintererror
        {
            // These defaults survive only as far as the try block gets. If GetErrorString_ throws,
            // intTest already holds the device code while stringTest keeps the default text.
            intTest = -1;
            stringTest = "Error getting return value !";
            try
            {
                logger.Log("Nixdorf eKasa", "GetFiscalPrinterError()");
                intTest = printer.GetResultCode_();
                int intExtendedTest = printer.GetResultCodeExtended_();
                stringTest = printer.GetErrorString_();
                logger.Log("Nixdorf eKasa", "GetFiscalPrinterError(): ResultCode: " + intTest + " ResultCodeExtended: " + intExtendedTest + " ErrorString: '" + stringTest + "'");
            }
            catch (Exception Exc)
            {
                logger.Log("Nixdorf eKasa", "Exception GetFiscalPrinterError(): " + Exc.Message);
            }
        }

        /// <summary>
        /// Queries the printer state and caches it for GetStatus, Open and Close. Returns ResultOk,
        /// or ResultException when the query throws.
        /// </summary>
        public int ReadStatus()												// GetFiscalPrinterState
        {
            try
            {
                logger.Log("Nixdorf eKasa", "GetFiscalPrinterState()");
                // Clearing the cache first means a query that throws leaves 0, not the previous
                // state.
                printerState = 0;
                printerState = printer.GetPrinterState_();
                logger.Log("Nixdorf eKasa", "FiscalPrinterState: " + printerState.ToString());
                return ResultOk;
            }
            catch (Exception Exc)
            {
                logger.Log("Nixdorf eKasa", "Exception GetFiscalPrinterState(): " + Exc.Message);
                return ResultException;
            }
        }
        
        /// <summary>
        /// Returns a payment number for a payment name rather than a status code. The four fixed
        /// names map to 1 to 4; other names are looked up on the printer. A result of 0 means no
        /// match, a failed query or an exception.
        /// </summary>
        public int MapPaymentType(string Currency)								// getpaymentnum
        {
            int iresult;
            int ipaymenttype;
            try
            {
                logger.Log("Nixdorf eKasa", "GetPaymentNum(\"" + Currency + "\")");
                int dataType = DataTypePaymentType;
                // The printer lookup starts at number 5, just above the fixed names.
                ipaymenttype = 5;
                switch (Currency)
                {
                    // Both the long and the short form of a name give the same number. Matching is
                    // exact and case-sensitive.
                    case "HOTOVOSŤ EUR":
                    case "EUR":
                        {
                            iresult = 1;
                            break;
                        }
                    case "HOTOVOSŤ SKK":
                    case "SKK":
                        {
                            iresult = 2;
                            break;
                        }
                    case "POUKÁŽKA":
                        {
                            iresult = 3;
                            break;
                        }
                    case "KARTA":
                        {
                            iresult = 4;
                            break;
                        }
                    default:
                        {
                            // Starting from ResultOk means the method returns 0 if the loop ends
                            // without a match.
                            iresult = ResultOk;
                            // Numbers 5 through 16 inclusive are tried, so at most twelve device
                            // queries are made.
                            while (ipaymenttype <= 16)
                            {
                                // The candidate number is sent as text. DirectIO_ may replace
                                // ssendText with the printer's reply, which is then read below.
                                string ssendText = string.Format("{0}", ipaymenttype);
                                int iret = CheckResult(printer.DirectIO_(DirectIoPaymentType, ref dataType, ref ssendText), ref printer);
                                // The first failed query stops the search, and the method returns
                                // 0.
                                if (iret != ResultOk)
                                {
                                    break;
                                }
                                // The reply is split on '|', and its third field is compared
                                // exactly with Currency. If the reply has fewer than three fields,
                                // the index throws; the catch below then returns 0.
                                if (ssendText.Split('|')[2] == Currency)
                                {
                                    iresult = ipaymenttype;
                                    break;
                                }
                                ipaymenttype++;
                            }
                            break;
                        }
                }
            }
            catch (Exception Exc)
            {
                logger.Log("Nixdorf eKasa", "Exception GetPaymentNum(): " + Exc.Message);
                // On an exception the result is 0, the same as a name that was not found.
                iresult = ResultOk;
            }
            return iresult;
        }
        
        /// <summary>
        /// Prints an adjustment or a void on the current receipt. The amount count is in
        /// thousandths, converted like other amounts, and always sent as a positive value.
        /// </summary>
        public int AdjustItem(int itemType, string itemText, int count, int dep, string tax, string special)	// adjustitem
        {
            try
            {
                logger.Log("Nixdorf eKasa", "AdjustItem(" + itemType.ToString() + ", " + itemText + ", " + count.ToString() + ")");
                // For example, count 12345 becomes 12.345; a negative count such as -12345 becomes
                // -12.345.
                decimal suma = (decimal)count / 1000;

                int iresult;
                
                string itemTextTrim;
                // Item text is cut to its first 40 characters; shorter text is sent as is. A null
                // itemText throws and ends in ResultException.
                if (itemText.Length > 40)
                {
                    itemTextTrim = itemText.Substring(0, 40);
                }
                else
                {
                    itemTextTrim = itemText;
                }
                // The factor is 10 raised to the printer's amount decimal places. With 2 places,
                // 12.345 × 100 gives 1234.5, and the cast to long drops the fraction, giving 1234.
                long unitPrice = (long)(suma * (decimal)Convert.ToInt32(Math.Pow(10, printer.GetAmountDecimalPlaces_())));
                // A negative amount is flipped, so -1234 is sent as 1234. The adjustment kind
                // alone decides its effect.
                if (unitPrice < 0)
                {
                    unitPrice = -1 * unitPrice;
                }

                switch (itemType)
                {
                    // itemType 1 sends adjustment kind 1 and itemType 3 sends kind 2. Every other
                    // itemType is rejected before any device call.
                    case 1:     // RECEIPT_ADJUSTMENT_ITEM_ADJUSTMENT
                        iresult = CheckResult(printer.PrintRecItemAdjustment_(1, itemTextTrim, unitPrice, dep), ref printer);
                        if (iresult != ResultOk)
                        {
                            return iresult;
                        }
                        break;
                    case 3:      // RECEIPT_ADJUSTMENT_ITEM_VOID
                        iresult = CheckResult(printer.PrintRecItemAdjustment_(2, itemTextTrim, unitPrice, dep), ref printer);
                        if (iresult != ResultOk)
                        {
                            return iresult;
                        }
                        break;
                    default:
                        logger.Log("Nixdorf eKasa", "Error AdjustItem(): Incorrect input parameter !");
                        return ResultBadParameter;
                }
                return ResultOk;
            }
            catch (Exception Exc)
            {
                logger.Log("Nixdorf eKasa", "Exception AdjustItem(): " + Exc.Message);
                return ResultException;
            }
        }

        /// <summary>
        /// Does not print anything. The NotSupportedException thrown inside the try is caught and
        /// logged, so every call returns ResultException.
        /// </summary>
        public int AdjustTotal(FiscalBatchProcessing.enmAdjustmentType AdjustmentType, 
            decimal Percent, 
            string strDescription,
            decimal? Total = null, 
            decimal? TaxBase = null, 
            decimal? VATAmount = null, 
            decimal? VATRate = null, 
            decimal? displayedTotal = null)
        {
            try
            {
                // Logs all arguments, null optional values included, which appear as empty text.
                logger.Log(string.Format("AdjustTotal(" + AdjustmentType + ", " + Percent + ", " + strDescription + ", " + Total + ", " + TaxBase + ", " + VATAmount + ", " + VATRate + ", " + displayedTotal + ")"), TerminalMode.Extended, "Nixdorf eKasa");
                throw new NotSupportedException();
            }
            catch (Exception Exc)
            {
                this.logger.Log(string.Format("AdjustItem() Exception: {0} - {1} !", Exc.HResult.ToString(), Exc.Message), TerminalMode.Custom, "Nixdorf eKasa");
            }
            return ResultException;
        }
        
        /// <summary>
        /// Creates and claims a new printer object, clears the receipt state and reads the printer
        /// state. States 2 to 10 are then reset. listVariant plays no part in these steps.
        /// </summary>
        public int Open(List<string> listVariant)						// open
        {
            int flag;

            try
            {
                logger.Log("Nixdorf eKasa", "Open()");
                // Each call replaces any earlier printer reference with a new object.
                printer = new FiscalPrinterSK();
                
                // A failed claim returns -1 and leaves the new object in printer.
                flag = CheckResult(printer.Claim_(), ref printer);
                if (flag != ResultOk)
                {
                    return flag;
                }
                // The receipt state is cleared only after a successful claim, so a failed Open
                // keeps the previous value.
                receiptState = StateUnknown;
                flag = this.ReadStatus();
                if (flag != ResultOk)
                {
                    return flag;
                }
                // The same table as in Close: 1 is left alone, 2 to 10 are reset and read again,
                // and other values are only logged. Open then returns ResultOk.
                switch (this.printerState)
                {
                    case 1:
                        {
                            break;
                        }
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case 8:
                    case 9:
                    case 10:
                        {
                            flag = this.ResetDevice();
                            if (flag != ResultOk)
                            {
                                return flag;
                            }
                            flag = this.ReadStatus();
                            if (flag != ResultOk)
                            {
                                return flag;
                            }
                            break;
                        }
                    default:
                        {
                            logger.Log("Nixdorf eKasa", String.Concat("Error Open(): Undefined FiscalPrinterState: ", this.printerState, "."));
                            break;
                        }
                }
                return ResultOk;
            }
            catch (Exception Exc)
            {
                logger.Log("Nixdorf eKasa", "Exception Open(): " + Exc.Message);
                return ResultException;
            }
        }

        /// <summary>
        /// Opens the drawer with a call that takes no arguments; drawer only appears in the log.
        /// </summary>
        public int OpenDrawer(int drawer)											// openDrawer
        {
            try
            {
                logger.Log("Nixdorf eKasa", "OpenDrawer(" + drawer.ToString() + ")");
                int iresult = CheckResult(printer.OpenDrawer_(), ref printer);
                if (iresult != ResultOk)
                {
                    return iresult;
                }
                return ResultOk;
            }
            catch (Exception Exc)
            {
                logger.Log("Nixdorf eKasa", "Exception OpenDrawer(): " + Exc.Message);
                return ResultException;
            }
        }
        
        public int Payment(int bool_WithPrint, int money_AmountLocal, int RecPayNo, string string_CurrencyBuffer, string string_AmountBuffer, string SlipLine)	// paymentnum
        {
            int flag;
            try
            {
                logger.Log("Nixdorf eKasa", "PaymentNum(" + money_AmountLocal.ToString() + ")");
                // money_AmountLocal is in thousandths. For example, 20000 becomes 20.000 and, with
                // 2 amount decimal places, is sent as 2000.
                decimal suma1 = (decimal)money_AmountLocal / 1000;
                // This is set before the total is printed, so it stays true even when
                // PrintRecTotal_ fails. EndFiscalReceipt will then not add its own closing total.
                totalPrinted = true;
                // The amount is scaled with the printer's amount decimal places, the same way as
                // in AdjustItem.
                long unitPrice = (long)(suma1 * (decimal)Convert.ToInt32(Math.Pow(10, this.printer.GetAmountDecimalPlaces_())));
                
                // A negative payment amount is sent as zero, not as its absolute value as in
                // AdjustItem.
                if (unitPrice < 0)
                {
                    unitPrice = 0;
                }
                // The first argument, the receipt total, is always 0. The payment number is sent
                // as its decimal text, so RecPayNo 3 goes out as "3".
                flag = CheckResult(printer.PrintRecTotal_(0, unitPrice, RecPayNo.ToString()), ref printer);
                if (flag != ResultOk)
                {
                    return flag;
                }
                return ResultOk;
            }
            catch (Exception Exc)
            {
                logger.Log("Nixdorf eKasa", "Exception PaymentNum(): " + Exc.Message);
                return ResultException;
            }
        }
        
        /// <summary>
        /// Prints a barcode through a DirectIO command. Only barcodeType 2 is accepted, and it is
        /// sent with data type 0.
        /// </summary>
        public int PrintBarCode2(string barcode, int barcodeType)				// printbarcode
        {
            try
            {
                logger.Log("Nixdorf eKasa", "PrintBarCode(" + barcode + ")");
                int iresult;
                int dataType;
                // Every other barcodeType is logged and rejected before the printer is used.
                if (barcodeType == 2)                   
                {
                    dataType = 0;
                }
                else
                {
                    logger.Log("Nixdorf eKasa", "Error PrintBarCode(): Incorrect input parameter !");
                    return ResultBadParameter;
                }
                // barcode is passed by ref, so the printer's reply can replace the local copy. The
                // caller's string variable is unaffected.
                iresult = CheckResult(printer.DirectIO_(DirectIoPrintBarcode, ref dataType, ref barcode), ref printer);
                if (iresult != ResultOk)
                {
                    return iresult;
                }
                return ResultOk;
            }
            catch (Exception Exc)
            {
                logger.Log("Nixdorf eKasa", "Exception PrintBarCode(): " + Exc.Message);
                return ResultException;
            }
        }
        
        /// <summary>
        /// Only "LAST" prints anything: a duplicate of the last receipt. headerLine and
        /// duplicatesCount only appear in the log.
        /// </summary>
        public int PrintCopy(string ReceiptType, int headerLine, int duplicatesCount)			// printcopyfiscalreceipt
        {
            try
            {
                logger.Log("Nixdorf eKasa", "PrintCopyFiscalReceipt(\"" + ReceiptType + "\", " + headerLine.ToString() + ", " + duplicatesCount.ToString() + ")");
                switch (ReceiptType)
                {
                    case "LAST":
                        logger.Log("Nixdorf eKasa", "PrintDuplicateReceipt_()");
                        int iresult = CheckResult(printer.PrintDuplicateReceipt_(), ref printer);
                        if (iresult != ResultOk)
                        {
                            return iresult;
                        }
                        break;
                    // "OTHER" throws inside the try, so it returns ResultException (-2) rather
                    // than ResultBadParameter.
                    case "OTHER":
                        logger.Log("Nixdorf eKasa", "Error PrintCopyFiscalReceipt(): Not implemented !");
                        throw new NotSupportedException();
                    default:
                        logger.Log("Nixdorf eKasa", "Error PrintCopyFiscalReceipt(): Incorrect input parameter !");
                        return ResultBadParameter;
                }
                return ResultOk;
            }
            catch (Exception Exc)
            {
                logger.Log("Nixdorf eKasa", "Exception PrintCopyFiscalReceipt(): " + Exc.Message);
                return ResultException;
            }
        }
        
        public int PrintNormal(string text)										// printnormal
        {
            try
            {
                logger.Log("Nixdorf eKasa", "PrintNormal(" + text + ")");
                // Every line is sent with station argument 0.
                int iresult = CheckResult(printer.PrintNormal_(0, text), ref printer);
                if (iresult != ResultOk)
                {
                    return iresult;
                }
                return ResultOk;
            }
            catch (Exception Exc)
            {
                logger.Log("Nixdorf eKasa", "Exception PrintNormal(): " + Exc.Message);
                return ResultException;
            }
        }
        
        /// <summary>
        /// Unlike the integer methods, RecCashAmount is already a decimal in whole units and is not
        /// divided by 1000. For example, 12.5 with 2 amount decimal places is sent as 1250.
        /// </summary>
        public int PrintRecCash(decimal RecCashAmount, int recHeaderLines, string recPayNum)	// printreccash
        {
            try
            {
                logger.Log("Nixdorf eKasa", "PrintRecCash(" + RecCashAmount.ToString() + ")");
                int iresult;
                long unitPrice = (long)(RecCashAmount * (decimal)Convert.ToInt32(Math.Pow(10, printer.GetAmountDecimalPlaces_())));
                iresult = CheckResult(printer.PrintRecCash_(unitPrice), ref printer);
                if (iresult != ResultOk)
                {
                    return iresult;
                }
                return ResultOk;
            }
            catch (Exception Exc)
            {
                logger.Log("Nixdorf eKasa", "Exception PrintRecCash(): " + Exc.Message);
                return ResultException;
            }
        }
        
        /// <summary>
        /// subType picks the printed line: 0 to 2 print lineText as given, 3 an empty line, 4 a row
        /// of dashes and 5 a row of dots. Any other value is rejected before printing.
        /// </summary>
        public int PrintRecMessage(int subType, string lineText)					// printrecmessage
        {
            try
            {
                logger.Log("Nixdorf eKasa", "PrintRecMessage(" + subType.ToString() + ", " + lineText + ")");
                switch (subType)
                {
                    case 0:
                    case 1:
                    case 2:
                        {
                            break;
                        }
                    case 3:
                        {
                            // For subTypes 3 to 5, the caller's lineText is replaced, so its
                            // content is ignored.
                            lineText = "";
                            break;
                        }
                    case 4:
                        {
                            lineText = "----------------------------------------";
                            break;
                        }
                    case 5:
                        {
                            lineText = "........................................";
                            break;
                        }
                    default:
                        {
                            logger.Log("Nixdorf eKasa", "Error PrintRecMessage(): Incorrect input parameter !");
                            return ResultBadParameter;
                        }
                }
                int iResult = CheckResult(printer.PrintRecMessage_(lineText), ref this.printer);
                if (iResult != ResultOk)
                {
                    return iResult;
                }
                return ResultOk;
            }
            catch (Exception Exc)
            {
                logger.Log("Nixdorf eKasa", "Exception PrintRecMessage(): " + Exc.Message);
                return ResultException;
            }
        }
        
        /// <summary>
        /// Open and Close also call this for printer states 2 to 10, so a failure here stops those
        /// methods too.
        /// </summary>
        public int ResetDevice()												// resetprinter
        {
            try
            {
                logger.Log("Nixdorf eKasa", "ResetPrinter()");
                int iresult = CheckResult(printer.ResetPrinter_(), ref printer);
                if (iresult != ResultOk)
                {
                    return iresult;
                }
                return ResultOk;
            }
            catch (Exception Exc)
            {
                logger.Log("Nixdorf eKasa", "Exception ResetPrinter(): " + Exc.Message);
                return ResultException;
            }
        }
         
        /// <summary>
        /// Prints one receipt line. itemType 1 is a normal sale. itemType 3 is a negative line on
        /// invoices, a line with a flipped discount for receiptType "VO", or a refund tied to
        /// specialIndicator for "V". Price, quantity and discount arrive in thousandths.
        /// </summary>
        public int SaleItem(int itemType, string itemText, int itemPrice, int itemQuantity, int itemVat, int discountAmount, string tax, string specialTax, string additionalText, string receiptType, string specialIndicator)	// saleitem
        {
            try
            {
                logger.Log("Nixdorf eKasa", "SaleItem(" + itemType.ToString() + ", " + itemText + ", " + itemPrice.ToString() + ", ..., " + receiptType + ", " + specialIndicator + ")");
                // All three integers are divided by 1000, so 2500, 2000 and 500 become 2.5, 2 and
                // 0.5.
                decimal suma = (decimal)itemPrice / 1000;
                int iresult;
                decimal suma1 = (decimal)itemQuantity / 1000;
                decimal suma2 = (decimal)discountAmount / 1000;
                string itemTextTrim;
                if (itemText.Length > 40)
                {
                    itemTextTrim = itemText.Substring(0, 40);
                }
                else
                {
                    itemTextTrim = itemText;
                }
                // Price and discount use the amount decimal places and quantity uses the quantity
                // decimal places. With 2 and 3 places, 2.5 → 250, 2 → 2000 and 0.5 → 50; any
                // fraction left after scaling is dropped by the cast.
                long unitPrice = (long)(suma * (decimal)Convert.ToInt32(Math.Pow(10, this.printer.GetAmountDecimalPlaces_())));
                int quantity = (int)(suma1 * (decimal)Convert.ToInt32(Math.Pow(10, this.printer.GetQuantityDecimalPlaces_())));
                long itemDiscount = (long)(suma2 * (decimal)Convert.ToInt32(Math.Pow(10, this.printer.GetAmountDecimalPlaces_())));
                string additionalTextTrim;
                // The tax string is cut to its first 3 characters and sent as the last item
                // argument. A null tax throws and ends in ResultException.
                if (tax.Length > 3)
                {
                    additionalTextTrim = tax.Substring(0, 3);
                }
                else
                {
                    additionalTextTrim = tax;
                }
                switch (itemType)
                {
                    case 1:     // RECEIPT_ITEM_ITEM_SALE
                        iresult = CheckResult(printer.PrintRecItem_(itemTextTrim, unitPrice, quantity, itemVat, itemDiscount, additionalTextTrim), ref printer);
                        if (iresult != ResultOk)
                        {
                            return iresult;
                        }
                        break;
                    case 3:        // RECEIPT_ADJUSTMENT_
                        // On an invoice the receiptType is not checked. Both price and discount
                        // are negated, so 250 and 50 go out as -250 and -50.
                        if (receiptState == StateInvoice)
                        {
                            itemDiscount = -1 * itemDiscount;
                            unitPrice = -1 * unitPrice;
                            iresult = CheckResult(printer.PrintRecItem_(itemTextTrim, unitPrice, quantity, itemVat, itemDiscount, additionalTextTrim), ref printer);
                            if (iresult != ResultOk)
                            {
                                return iresult;
                            }
                            break;
                        }
                        switch (receiptType)
                        {
                            // A refund needs a non-empty specialIndicator; without one it returns
                            // ResultBadParameter silently, with nothing logged.
                            case "V":
                                if (String.IsNullOrEmpty(specialIndicator))
                                {
                                    return ResultBadParameter;
                                }
                                break;
                            case "VO":
                                // Only the discount changes sign, so 50 goes out as -50 while the
                                // price stays positive. The line is printed as an ordinary item.
                                itemDiscount = -1 * itemDiscount;
                                iresult = CheckResult(printer.PrintRecItem_(itemTextTrim, unitPrice, quantity, itemVat, itemDiscount, additionalTextTrim), ref printer);
                                if (iresult != ResultOk)
                                {
                                    return iresult;
                                }
                                return ResultOk;
                            default:
                                logger.Log("Nixdorf eKasa", "Error SaleItem(): Incorrect input parameter (p_itemType) !");
                                return ResultBadParameter;
                        }
                        // Refund order: specialIndicator is first sent to the printer with the
                        // refund reference command, then the refund line is printed. If the first
                        // call fails, no line is printed.
                        int iType = 0;
                        string stringTaxBufferCek = specialIndicator;
                        logger.Log("Nixdorf eKasa", "DirectIO_(" + stringTaxBufferCek + ")");

                        iresult = CheckResult(printer.DirectIO_(DirectIoRefundReference, ref iType, ref stringTaxBufferCek), ref printer);
                        if (iresult != ResultOk)
                        {
                            return iresult;
                        }
                        logger.Log("Nixdorf eKasa", "PrintRecItemRefund_(" + stringTaxBufferCek + ")");
                        // The refund line is sent with the positive price and discount computed
                        // above.
                        iresult = CheckResult(printer.PrintRecItemRefund_(itemTextTrim, unitPrice, quantity, itemVat, itemDiscount, additionalTextTrim), ref printer);
                        if (iresult != ResultOk)
                        {
                            return iresult;
                        }
                        break;
                    default:
                        logger.Log("Nixdorf eKasa", "Error SaleItem(): Incorrect input parameter (p_type) !");
                        return ResultBadParameter;
                }
                return ResultOk;
            }
            catch (Exception Exc)
            {
                this.logger.Log("Nixdorf eKasa", "Exception SaleItem(): " + Exc.Message);
                return ResultException;
            }
        }
        
        /// <summary>
        /// No interval report is printed. "S" and "P" throw inside the try and return
        /// ResultException; any other RestType returns ResultBadParameter.
        /// </summary>
        public int PrintDateRangeReport(DateTime Date1, DateTime Date2, string RestType)	// intervalreport
        {
            try
            {
                logger.Log("Nixdorf eKasa", "IntervalReport(" + Date1.ToString() + ", " + Date2.ToString() + ", \"" + RestType + "\")");
                switch (RestType)
                {
                    case "S":
                        throw new NotSupportedException();
                    case "P":
                        throw new NotSupportedException();
                    default:
                        logger.Log("Nixdorf eKasa", "Error IntervalReport(): Incorrect input parameter !");
                        return ResultBadParameter;
                }
            }
            catch (Exception Exc)
            {
                this.logger.Log("Nixdorf eKasa", "Exception IntervalReport(): " + Exc.Message);
                return ResultException;
            }
        }
        
        /// <summary>
        /// Sends the fixed string "0|" with data int 1 through the bitmap command. headerBits only
        /// appears in the log.
        /// </summary>
        public int SetHeaderBitmap2(int headerBits)								// setheaderbitmap
        {
            try
            {
                logger.Log("Nixdorf eKasa", "SetHeaderBitmap(" + headerBits.ToString() + ")");
                int iResult;
                int iType = 1;
                string ikszvstupny = "0|";
                iResult = this.CheckResult(this.printer.DirectIO_(DirectIoPrintBitmap, ref iType, ref ikszvstupny), ref this.printer);
                if (iResult != ResultOk)
                {
                    return iResult;
                }
                return ResultOk;
            }
            catch (Exception Exc)
            {
                logger.Log("Nixdorf eKasa", "Exception SetHeaderBitmap(): " + Exc.Message);
                return ResultException;
            }
        }
        
        /// <summary>
        /// Same as SetHeaderBitmap2 but sends "1|". trailerBits only appears in the log.
        /// </summary>
        public int SetTrailerBitmap2(int trailerBits)								// settrailerbitmap
        {
            try
            {
                logger.Log("Nixdorf eKasa", "SetTrailerBitmap(" + trailerBits.ToString() + ")");
                int iResult;
                int iType = 1;
                string ikszvstupny = "1|";
                iResult = this.CheckResult(this.printer.DirectIO_(DirectIoPrintBitmap, ref iType, ref ikszvstupny), ref this.printer);
                if (iResult != ResultOk)
                {
                    return iResult;
                }
                return ResultOk;
            }
            catch (Exception Exc)
            {
                logger.Log("Nixdorf eKasa", "Exception SetTrailerBitmap(): " + Exc.Message);
                return ResultException;
            }
        }

        /// <summary>
        /// Only logs and returns ResultOk; nothing is sent to the printer.
        /// </summary>
        public int PrintHeaderLines()												// printheader
        {
            logger.Log("Nixdorf eKasa", "PrintHeader()");
            return ResultOk;
        }
        
        /// <summary>
        /// Only logs and returns ResultOk; nothing is sent to the printer.
        /// </summary>
        public int PrintFooterLines()												// printfooter
        {
            logger.Log("Nixdorf eKasa", "PrintFooter()");
            return ResultOk;
        }

        /// <summary>
        /// Runs one of three unsent-document features, chosen by specialFeature; Input only appears
        /// in the log. Each feature has its own try block, so the outer catch handles only the
        /// default case and errors before the switch.
        /// </summary>
        public int RunSpecialFeature(FiscalBatchProcessing.enmSpecialFeature specialFeature, string Input, out string Result)
        {
            Result = string.Empty;
            try
            {
                logger.Log("Nixdorf eKasa", string.Format("SpecialFeature({0}, {1})", specialFeature, Input));
                switch (specialFeature)
                {
                    case FiscalBatchProcessing.enmSpecialFeature.GetUnsentStatus:
                        {
                            try
                            {
                                logger.Log("Nixdorf eKasa", "GetUnsentStatus ...");
                                int iType = 0;
                                String dataFirstUnsentFiscalDocument = String.Empty;
                                String dataFirstUnsentNonFiscalDocument = String.Empty;
                                // Only the first string is passed to GetData_. Result then joins
                                // it and the second, initial string with " | " between them.
                                int iResult = CheckResult(printer.GetData_(DataUnsentStatus, ref iType, ref dataFirstUnsentFiscalDocument), ref printer);
                                if (iResult != ResultOk)
                                {
                                    return iResult;
                                }
                                Result = dataFirstUnsentFiscalDocument + " | " + dataFirstUnsentNonFiscalDocument;
                                return ResultOk;
                            }
                            catch (Exception Exc)
                            {
                                logger.Log("Nixdorf eKasa", "Exception GetUnsentStatus(): " + Exc.Message);
                                return ResultException;
                            }
                        }
                    case FiscalBatchProcessing.enmSpecialFeature.SendAllUnsent:
                        {
                            try
                            {
                                logger.Log("Nixdorf eKasa", "SendAllUnsent ...");

                                int iType = 0;       // data type returned by device
                                string Data = String.Empty;

                                // Data type 0 on the unsent-documents command is the sending
                                // variant. Data starts empty and is not read afterwards.
                                int iResult = CheckResult(printer.DirectIO_(DirectIoUnsentDocuments, ref iType, ref Data), ref printer);
                                if (iResult != ResultOk)
                                {
                                    int intResultCode;
                                    // On failure, Result receives the printer's error string; the
                                    // result code read alongside it is discarded, and -1 is
                                    // returned.
                                    GetLastError(out intResultCode, out Result);
                                    return iResult;
                                }
                                // On success, Result holds a fixed status sentence instead of any
                                // device reply.
                                Result = "Odoslanie OFF-LINE dokladov prebehlo úspešne.";
                                return ResultOk;
                            }
                            catch (Exception Exc)
                            {
                                logger.Log("Nixdorf eKasa", "Exception SendAllUnsent(): " + Exc.Message);
                                return ResultException;
                            }
                        }
                    case FiscalBatchProcessing.enmSpecialFeature.PrintAllUnsent:
                        {
                            try
                            {
                                logger.Log("Nixdorf eKasa", "PrintAllUnsent ...");
                                // Data type 1 selects the printing variant of the same command.
                                // Result stays empty on every path of this case.
                                int iType = 1;
                                string Data =  String.Empty;
                                int iResult = CheckResult(printer.DirectIO_(DirectIoUnsentDocuments, ref iType, ref Data), ref printer);
                                if (iResult != ResultOk)
                                {
                                    return iResult;
                                }
                                return ResultOk;
                            }
                            catch (Exception Exc)
                            {
                                logger.Log("Nixdorf eKasa", "Exception PrintAllUnsent(): " + Exc.Message);
                                return ResultException;
                            }
                        }
                    default:
                        // The NotSupportedException is caught below, so an unknown feature returns
                        // ResultException.
                        throw new NotSupportedException();
                }
            }
            catch (Exception Exc)
            {
                // The log includes Result; on this path it is still the empty string set at entry.
                logger.Log("Nixdorf eKasa", string.Format("SpecialFeature({0}, {1}, {2}) - Exception: {3}", specialFeature, Input, Result, Exc.Message));
                return ResultException;
            }
        }

        #region Internal Methods

        // Checks a driver result; on failure logs the printer's result codes and error string and returns -1.
        private int CheckResult(int intResult, ref FiscalPrinterSK TaxisObject)
        {
            try
            {
                // A device result of 0 passes through unchanged. Any other value, positive or
                // negative, is reduced to ResultBadParameter after its details are logged.
                if (intResult != ResultOk)
                {
                    // Three more device calls fetch the details. If TaxisObject is null, or one of
                    // the calls throws, the catch returns ResultException instead.
                    logger.Log("Nixdorf eKasa", "Error: ResultCode: " + TaxisObject.GetResultCode_() + " ResultCodeExtended: " + TaxisObject.GetResultCodeExtended_() + " ErrorString: '" + TaxisObject.GetErrorString_() + "'");
                    return ResultBadParameter;
                }
                return ResultOk;
            }
            catch (Exception Exc)
            {
                // The log names the original device result, so a failed detail query still leaves
                // a trace of the code that started it.
                logger.Log("Nixdorf eKasa", "Exception CheckResult(" + intResult.ToString() + "): " + Exc.Message);
                return ResultException;
            }
        }

        #endregion Internal Methods

    }
}
