/*
 * Turns a sequence of interface calls into documents for the PrireTiaAPI cash register API. A
 * fiscal Begin method fixes the transaction type and resets the shared document state. SaleItem,
 * AdjustItem, Payment, PrintRecCash and ReceiptRoundingCash then change that state in memory only.
 * EndFiscalReceipt then picks one API call by the type: items and the VAT breakdown go only with
 * sales and returns, while every fiscal type sends a total and tenders. Open must run before
 * anything that reaches the driver, since it reads the cash register code and password from
 * configuration lines and initializes the driver. Device and document methods report outcomes as
 * int codes (ResultOk, ResultError, ResultException, or a failing API status's ErrorCode passed
 * through), which ReadErrorText turns into text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using PrireTiaAPI;

namespace FiscalPrinter
{
    /// <summary>
    /// Adapter between IFiscalDevice and PrireTiaAPI. Expected flow: Open, then one begin
    /// method (sale, return, invoice payment, cash-in, cash-out), then lines and payments, then
    /// EndFiscalReceipt to send the document. Non-fiscal text uses BeginNonFiscal, PrintNormal and
    /// EndNonFiscal. Integer amounts and quantities arrive in thousandths.
    /// </summary>
    internal class FiscalPrinterDriver5 : FiscalDeviceAdapter.IFiscalDevice
    {
        /// <summary>
        /// Values of transactionType, set by the Begin methods and switched on by EndFiscalReceipt
        /// and SaleItem. The field defaults to TransactionNonFiscal, so ending a document on a
        /// fresh instance, before any fiscal Begin, falls to the illegal-type branch and returns
        /// ResultError.
        /// </summary>
        private const int TransactionNonFiscal = 0;
        private const int TransactionSale = 1;
        private const int TransactionReturn = 2;
        private const int TransactionSimpleInvoice = 3;
        private const int TransactionCashIn = 4;
        private const int TransactionCashOut = 5;
        private const int TransactionReserved6 = 6;
        private const int TransactionReserved7 = 7;

        /// <summary>
        /// Local result codes. Several methods also pass a failing API status's ErrorCode through
        /// unchanged, so callers see these three values mixed with device codes; ReadErrorText maps
        /// both kinds.
        /// </summary>
        private const int ResultOk = 0;
        private const int ResultError = -1;
        private const int ResultException = -2;

        private const string LogSource = "PrireTia eKasa";

        /// <summary>
        /// The reduced and basic rates are handed to VatCalculator together with the matching
        /// per-rate sums in EndFiscalReceipt. SaleItem and AdjustItem set each line's SadzbaDPH
        /// from literals of the same values, chosen by vatId 1 (20), 2 (10) and 3 (0).
        /// </summary>
        private static readonly decimal VatRateZero = 0.0m;
        private static readonly decimal VatRateReduced = 10.0m;
        private static readonly decimal VatRateBasic = 20.0m;

        private Logger logger;

        /// <summary>
        /// Open assigns a new instance on every call, even when its Init then fails; GetIsOpen
        /// tells a usable one by its Ready flag.
        /// </summary>
        private PrireTiaAPI.PrireTiaAPI driver;

        /// <summary>
        /// Each Begin sets this before its status check, so a Begin whose check fails has still
        /// switched the type, while the lists and totals of the previous document stay in place.
        /// </summary>
        private int transactionType;
        private String externalId;
        /// <summary>
        /// Reset to zero by the fiscal Begin methods and raised by every Payment call, including
        /// calls with zero or negative amounts that add no tender.
        /// </summary>
        private int paymentCount;
        private Decimal paidTotal;
        /// <summary>
        /// Each SaleItem call in an invoice stores its itemName here, so with several lines the
        /// last name is the one sent as CisloFaktury; BeginSimpleInvoice empties it.
        /// </summary>
        private String invoiceNumber;
        /// <summary>
        /// Created by BeginNonFiscal, filled by PrintNormal and read by EndNonFiscal. Nothing
        /// clears it after printing, so a second EndNonFiscal without a new BeginNonFiscal prints
        /// the same lines again.
        /// </summary>
        private StringBuilder nonFiscalText;

        /// <summary>
        /// Both lists are null until the first fiscal Begin, which replaces them with new empty
        /// ones. Items are forwarded only for sale and return documents, while tenders go with
        /// every fiscal document type.
        /// </summary>
        private PokladnicnyDokladPolozky receiptItems;
        private List<Platidlo> payments;

        /// <summary>
        /// Filled by ReadConfiguration from the DKP and Heslo lines. Both go to Init, and
        /// cashRegisterCode is also sent as DKP on every sale or return document.
        /// </summary>
        private String cashRegisterCode;
        private String password;

        /// <summary>
        /// Running total in currency units. SaleItem and AdjustItem add each line's price, given in
        /// thousandths and divided by 1000, while PrintRecCash overwrites it. It becomes Suma, with
        /// roundingCash added for invoice, sale and return documents.
        /// </summary>
        private Decimal receiptTotal;
        /// <summary>
        /// Null means no rounding was given for the current document. EndFiscalReceipt turns null
        /// into zero and leaves it so; the sale, return and invoice Begins set it back to null.
        /// </summary>
        private Decimal? roundingCash;

        /// <summary>
        /// Signed sums of line prices at 0, 10 and 20 percent, built by SaleItem and AdjustItem;
        /// negative lines (returns, discounts) lower them. EndFiscalReceipt derives the Zaklad and
        /// DPH fields from them. Only BeginSaleReceipt and BeginReturn reset them.
        /// </summary>
        private Decimal baseVatZero;
        private Decimal baseVatReduced;
        private Decimal baseVatBasic;

        /// <summary>
        /// Kept in memory only: the setter stores the value and the getter returns it, with no
        /// device call; it starts at zero.
        /// </summary>
        private int deviceNumber;
        public int GetCountDailyReport()
        {
            return this.deviceNumber;
        }
        public void SetCountDailyReport(int value)
        {
            this.deviceNumber = value;
        }

        /// <summary>
        /// Stores only the logger. The driver stays null and the document fields keep their
        /// defaults until Open and a Begin call set them.
        /// </summary>
        public FiscalPrinterDriver5(Logger logger)
        {
            this.logger = logger;
        }
        ~FiscalPrinterDriver5()
        {
        }

        /// <summary>
        /// Begins a cash-in (deposit). Only the total, the payment counters, the item list and the
        /// tender list are reset. The amount comes from PrintRecCash, and EndFiscalReceipt sends the
        /// document through Vklad.
        /// </summary>
        public int BeginCashIn(String extId)
        {
            try
            {
                logger.Log("BeginCashIn(\"" + extId + "\")", TerminalMode.Extended, LogSource);

                transactionType = TransactionCashIn;
                externalId = extId;

                // Warnings pass as ResultOk. An API error code, or ResultException when the driver
                // is missing, is returned unchanged, and none of the resets below run.
                int status = this.GetErrorStatus();
                if (status != ResultOk)
                {
                    return status;
                }

                // The per-rate sums and roundingCash are not reset here: the Vklad call built for
                // cash-in carries only Suma, ExtId, TlacVystup and tenders, so neither value is
                // sent.
                receiptTotal = decimal.Zero;

                paymentCount = 0;

                paidTotal = decimal.Zero;

                receiptItems = new PokladnicnyDokladPolozky();
                receiptItems.Clear();

                payments = new List<Platidlo>();
                payments.Clear();

                return ResultOk;
            }
            catch (Exception ex)
            {
                logger.Log("Exception BeginCashIn(): " + ex.Message, TerminalMode.Custom, LogSource);

                return ResultException;
            }
        }

        /// <summary>
        /// Begins a cash-out (withdrawal), with the same reset as cash-in. EndFiscalReceipt sends
        /// the document through Vyber.
        /// </summary>
        public int BeginCashOut(String extId)
        {
            try
            {
                logger.Log("BeginCashOut(\"" + extId + "\")", TerminalMode.Extended, LogSource);

                transactionType = TransactionCashOut;
                externalId = extId;

                int status = this.GetErrorStatus();
                if (status != ResultOk)
                {
                    return status;
                }

                // receiptTotal stays zero unless PrintRecCash supplies the amount, because
                // SaleItem rejects lines in this transaction type; AdjustItem makes no such check
                // and would lower it.
                receiptTotal = decimal.Zero;

                paymentCount = 0;

                paidTotal = decimal.Zero;

                receiptItems = new PokladnicnyDokladPolozky();
                receiptItems.Clear();

                payments = new List<Platidlo>();
                payments.Clear();

                return ResultOk;
            }
            catch (Exception ex)
            {
                logger.Log("Exception BeginCashOut(): " + ex.Message, TerminalMode.Custom, LogSource);

                return ResultException;
            }
        }

        /// <summary>
        /// Makes no status check and never reaches the driver, so it succeeds even before Open.
        /// Items, tenders and totals of the last fiscal document are left as they were; only the
        /// type and externalId change.
        /// </summary>
        public int BeginNonFiscal()
        {
            try
            {
                logger.Log("BeginNonFiscal()", TerminalMode.Extended, LogSource);

                transactionType = TransactionNonFiscal;
                externalId = string.Empty;

                // A new buffer per document, so text left over from an earlier non-fiscal print is
                // dropped here and not in EndNonFiscal.
                nonFiscalText = new StringBuilder();
                nonFiscalText.Clear();

                return ResultOk;
            }
            catch (Exception ex)
            {
                logger.Log("Exception BeginNonFiscal(): " + ex.Message, TerminalMode.Custom, LogSource);

                return ResultException;
            }
        }

        /// <summary>
        /// Starts a return. Lines must come through SaleItem with type 3, because type 1 answers a
        /// return with ResultError; EndFiscalReceipt sends it through the same PokladnicnyDoklad
        /// call as a sale, with the negated prices in its items and sums.
        /// </summary>
        public int BeginReturn(String extId)
        {
            try
            {
                logger.Log("BeginReturn(\"" + extId + "\")", TerminalMode.Extended, LogSource);

                transactionType = TransactionReturn;
                externalId = extId;

                int status = this.GetErrorStatus();
                if (status != ResultOk)
                {
                    return status;
                }

                receiptTotal = decimal.Zero;

                paymentCount = 0;

                paidTotal = decimal.Zero;

                receiptItems = new PokladnicnyDokladPolozky();
                receiptItems.Clear();

                payments = new List<Platidlo>();
                payments.Clear();

                // Unlike the cash openers, a return clears the rounding and all three per-rate
                // sums, since EndFiscalReceipt builds this document's VAT breakdown from them.
                roundingCash = null;
                baseVatZero = decimal.Zero;
                baseVatReduced = decimal.Zero;
                baseVatBasic = decimal.Zero;

                return ResultOk;
            }
            catch (Exception ex)
            {
                logger.Log("Exception BeginReturn(): " + ex.Message, TerminalMode.Custom, LogSource);

                return ResultException;
            }
        }

        /// <summary>
        /// Starts a sale: positive lines through SaleItem type 1, negative V or VO lines through
        /// type 3, discounts through AdjustItem, then tenders, an optional rounding and
        /// EndFiscalReceipt.
        /// </summary>
        public int BeginSaleReceipt(String extId)
        {
            try
            {
                logger.Log("BeginSaleReceipt(\"" + extId + "\")", TerminalMode.Extended, LogSource);

                transactionType = TransactionSale;
                externalId = extId;

                int status = this.GetErrorStatus();
                if (status != ResultOk)
                {
                    return status;
                }

                // Once the status check has passed, everything a sale sends is reset below, so
                // totals, items, tenders, rounding and per-rate sums of the previous document do
                // not reach this one.
                receiptTotal = decimal.Zero;

                paymentCount = 0;

                paidTotal = decimal.Zero;

                receiptItems = new PokladnicnyDokladPolozky();
                receiptItems.Clear();

                payments = new List<Platidlo>();
                payments.Clear();

                roundingCash = null;
                baseVatZero = decimal.Zero;
                baseVatReduced = decimal.Zero;
                baseVatBasic = decimal.Zero;

                return ResultOk;
            }
            catch (Exception ex)
            {
                logger.Log("Exception BeginSaleReceipt(): " + ex.Message, TerminalMode.Custom, LogSource);

                return ResultException;
            }
        }

        /// <summary>
        /// Starts an invoice payment. SaleItem calls for it add only their price to the total and
        /// set the invoice number from itemName; no items are collected and no VAT breakdown is
        /// sent.
        /// </summary>
        public int BeginSimpleInvoice(String extId)
        {
            try
            {
                logger.Log("BeginSimpleInvoice(\"" + extId + "\")", TerminalMode.Extended, LogSource);

                transactionType = TransactionSimpleInvoice;
                externalId = extId;

                int status = this.GetErrorStatus();
                if (status != ResultOk)
                {
                    return status;
                }

                // Unlike the sale and return openers, this leaves the per-rate sums untouched.
                // The invoice end step adds roundingCash to Suma, so it is cleared here and only
                // a ReceiptRoundingCash call for this document sets a new one.
                receiptTotal = decimal.Zero;

                roundingCash = null;

                paymentCount = 0;

                paidTotal = decimal.Zero;

                // Stays empty until a SaleItem call names the invoice, so an invoice ended without
                // one sends an empty CisloFaktury.
                invoiceNumber = String.Empty;

                receiptItems = new PokladnicnyDokladPolozky();
                receiptItems.Clear();

                payments = new List<Platidlo>();
                payments.Clear();

                return ResultOk;
            }
            catch (Exception ex)
            {
                logger.Log("Exception BeginSimpleInvoice(): " + ex.Message, TerminalMode.Custom, LogSource);

                return ResultException;
            }
        }

        public int ClearDisplay(int display)
        {
            logger.Log("ClearDisplay(" + display.ToString() + ")", TerminalMode.Extended, LogSource);

            logger.Log("Error ClearDisplay(" + display.ToString() + "): NotImplemented !", TerminalMode.Extended, LogSource);

            return ResultOk;
        }

        /// <summary>
        /// Only drops the reference; no driver call is made. Until Open runs again, every
        /// method that reaches the driver throws on the null reference and reports ResultException.
        /// </summary>
        public int Close()
        {
            try
            {
                logger.Log("Close()", TerminalMode.Extended, LogSource);

                if (driver != null)
                {
                    driver = null;
                }

                return ResultOk;
            }
            catch (Exception ex)
            {
                logger.Log("Exception Close(): " + ex.Message, TerminalMode.Custom, LogSource);

                return ResultError;
            }
        }

        public int DisplayTextAt(int row, int column, String text)
        {
            logger.Log("DisplayTextAt(" + row.ToString() + ", " + column.ToString() + ", \"" + text + "\")", TerminalMode.Extended, LogSource);

            logger.Log("Error DisplayTextAt(" + row.ToString() + ", " + column.ToString() + ", \"" + text + "\"): NotImplemented !", TerminalMode.Extended, LogSource);

            return ResultOk;
        }

        /// <summary>
        /// Records the rounding for the current document after checking the caller's total against
        /// the running total, both in thousandths. Decimal equality ignores trailing zeros, so a
        /// totalValue of 10030 matches a receiptTotal of 10.03. On a mismatch ResultError is
        /// returned and roundingCash keeps its earlier value.
        /// </summary>
        public int ReceiptRoundingCash(int totalValue, int roundingValue, String text)
        {
            try
            {
                logger.Log("ReceiptRoundingCash(" + totalValue.ToString() + ", " + roundingValue.ToString() + ", \"" + text + "\")", TerminalMode.Extended, LogSource);

                decimal total = (decimal)totalValue / 1000.0m;
                decimal rounding = (decimal)roundingValue / 1000.0m;

                if (receiptTotal != total)
                {
                    logger.Log("ReceiptRoundingCash() - Error: Incorrect input parameter (p_totalValue) !", TerminalMode.LegacyExtended, LogSource);
                    return ResultError;
                }

                // Kept with its sign as given and added, not subtracted, when the document is
                // sent: receiptTotal 10.03 with roundingValue -30 gives Suma 10.03 + (-0.03) =
                // 10.00. A later call replaces the value; cash-in and cash-out never use it.
                roundingCash = rounding;

                return ResultOk;
            }
            catch (Exception ex)
            {
                logger.Log("Exception ReceiptRoundingCash()): " + ex.Message, TerminalMode.Custom, LogSource);

                return ResultException;
            }
        }

        /// <summary>
        /// Sends the collected document in one API call chosen by transactionType. Returns
        /// ResultOk, the API's ErrorCode when the status is not OK, ResultError for a non-fiscal or
        /// unset type, or ResultException. receiptId and qrCode are filled only on success;
        /// reserved stays empty and option is only logged. No state is cleared afterwards, so a
        /// second call without a new Begin sends the same data again.
        /// </summary>
        public int EndFiscalReceipt(bool option, out String receiptId, out String reserved, out String qrCode)
        {
            receiptId = string.Empty;
            reserved = string.Empty;
            qrCode = string.Empty;

            try
            {
                logger.Log("EndFiscalReceipt(" + (option ? "true" : "false") + ", \"" + receiptId + "\", \"" + qrCode + "\")", TerminalMode.Extended, LogSource);

                // From here on roundingCash always holds a value, which the Suma expressions and
                // the RoundingCash print parameter below depend on.
                if (roundingCash == null)
                {
                    roundingCash = decimal.Zero;
                }

                switch (transactionType)
                {
                    case TransactionCashIn:
                        // Suma is receiptTotal as PrintRecCash left it, with no rounding added.
                        VkladParams cashInParams = new VkladParams()
                        {
                            Suma = (double)receiptTotal,
                            ExtId = externalId,
                            TlacVystup = TlacVystup.Tlacit
                        };
                        // Tenders go out exactly as Payment collected them, positive
                        // amounts only.
                        cashInParams.Platidla = new Platidla();
                        cashInParams.Platidla.PouzitePlatidla = payments.ToArray();

                        PrireTiaAPISendStatus cashInStatus = driver.Vklad(cashInParams);
                        logger.Log(string.Format("Result EndFiscalReceipt(): ErrorCode = {0}, Message = \"{1}\", WarningCode = {2}", cashInStatus.ErrorCode, cashInStatus.Message, cashInStatus.WarningCode), TerminalMode.Extended, LogSource);

                        // A status that is not OK returns its ErrorCode before receiptId and
                        // qrCode are set. A warning only adds a log entry, and the document counts
                        // as sent.
                        if (!cashInStatus.OK)
                        {
                            logger.Log("Error EndFiscalReceipt(): ErrorCode: " + cashInStatus.ErrorCode.ToString(), TerminalMode.LegacyExtended, LogSource);
                            return cashInStatus.ErrorCode;
                        }

                        if (cashInStatus.WarningCode != 0)
                        {
                            logger.Log("Warning EndFiscalReceipt(): WarningCode: " + cashInStatus.WarningCode.ToString(), TerminalMode.Legacy, LogSource);
                        }

                        // Only the id and QR code reach the caller; ReceiptNumber and
                        // UniqueBlockIdentifier are written to the log and nowhere else.
                        receiptId = cashInStatus.ReceiptId;
                        qrCode = cashInStatus.QRCode;

                        logger.Log(string.Format("EndFiscalReceipt(): UID: {0}", cashInStatus.ReceiptId), TerminalMode.Extended, LogSource);
                        logger.Log(string.Format("EndFiscalReceipt(): QR: {0}", cashInStatus.QRCode), TerminalMode.Extended, LogSource);
                        logger.Log(string.Format("EndFiscalReceipt(): ReceiptNumber: {0}", cashInStatus.ReceiptNumber), TerminalMode.Extended, LogSource);
                        logger.Log(string.Format("EndFiscalReceipt(): UniqueBlockIdentifier: {0}", cashInStatus.UniqueBlockIdentifier), TerminalMode.Extended, LogSource);

                        break;

                    case TransactionCashOut:
                        // Built like the cash-in document but sent through Vyber; the amount is
                        // likewise receiptTotal without rounding.
                        VyberParams cashOutParams = new VyberParams()
                        {
                            Suma = (double)receiptTotal,
                            ExtId = externalId,
                            TlacVystup = TlacVystup.Tlacit
                        };
                        cashOutParams.Platidla = new Platidla();
                        cashOutParams.Platidla.PouzitePlatidla = payments.ToArray();

                        PrireTiaAPISendStatus cashOutStatus = driver.Vyber(cashOutParams);
                        logger.Log(string.Format("Result EndFiscalReceipt(): ErrorCode = {0}, Message = \"{1}\", WarningCode = {2}", cashOutStatus.ErrorCode, cashOutStatus.Message, cashOutStatus.WarningCode), TerminalMode.Extended, LogSource);

                        if (!cashOutStatus.OK)
                        {
                            logger.Log("Error EndFiscalReceipt(): ErrorCode: " + cashOutStatus.ErrorCode.ToString(), TerminalMode.LegacyExtended, LogSource);
                            return cashOutStatus.ErrorCode;
                        }

                        if (cashOutStatus.WarningCode != 0)
                        {
                            logger.Log("Warning EndFiscalReceipt(): WarningCode: " + cashOutStatus.WarningCode.ToString(), TerminalMode.Legacy, LogSource);
                        }

                        receiptId = cashOutStatus.ReceiptId;
                        qrCode = cashOutStatus.QRCode;

                        logger.Log(string.Format("EndFiscalReceipt(): UID: {0}", cashOutStatus.ReceiptId), TerminalMode.Extended, LogSource);
                        logger.Log(string.Format("EndFiscalReceipt(): QR: {0}", cashOutStatus.QRCode), TerminalMode.Extended, LogSource);
                        logger.Log(string.Format("EndFiscalReceipt(): ReceiptNumber: {0}", cashOutStatus.ReceiptNumber), TerminalMode.Extended, LogSource);
                        logger.Log(string.Format("EndFiscalReceipt(): UniqueBlockIdentifier: {0}", cashOutStatus.UniqueBlockIdentifier), TerminalMode.Extended, LogSource);

                        break;

                    case TransactionSimpleInvoice:
                        // Suma is (receiptTotal + roundingCash) ?? 0: the ?? binds more loosely
                        // than +, so it applies to the lifted sum, which is never null here. A
                        // SaleItem price of 49990 with a roundingValue of 10 gives 49.99 + 0.01 =
                        // 50.00. No items or VAT fields go with an invoice.
                        UhradaFakturyParams invoiceParams = new UhradaFakturyParams()
                        {
                            Suma = (double)(receiptTotal + roundingCash ?? 0),
                            ExtId = externalId,
                            CisloFaktury = invoiceNumber,
                            TlacVystup = TlacVystup.Tlacit
                        };
                        invoiceParams.Platidla = new Platidla();
                        invoiceParams.Platidla.PouzitePlatidla = payments.ToArray();

                        PrireTiaAPISendStatus invoiceStatus = driver.UhradaFaktury(invoiceParams);
                        logger.Log(string.Format("Result EndFiscalReceipt(): ErrorCode = {0}, Message = \"{1}\", WarningCode = {2}", invoiceStatus.ErrorCode, invoiceStatus.Message, invoiceStatus.WarningCode), TerminalMode.Extended, LogSource);

                        if (!invoiceStatus.OK)
                        {
                            logger.Log("Error EndFiscalReceipt(): ErrorCode: " + invoiceStatus.ErrorCode.ToString(), TerminalMode.LegacyExtended, LogSource);
                            return invoiceStatus.ErrorCode;
                        }

                        if (invoiceStatus.WarningCode != 0)
                        {
                            logger.Log("Warning EndFiscalReceipt(): WarningCode: " + invoiceStatus.WarningCode.ToString(), TerminalMode.Legacy, LogSource);
                        }

                        receiptId = invoiceStatus.ReceiptId;
                        qrCode = invoiceStatus.QRCode;

                        logger.Log(string.Format("EndFiscalReceipt(): UID: {0}", invoiceStatus.ReceiptId), TerminalMode.Extended, LogSource);
                        logger.Log(string.Format("EndFiscalReceipt(): QR: {0}", invoiceStatus.QRCode), TerminalMode.Extended, LogSource);
                        logger.Log(string.Format("EndFiscalReceipt(): ReceiptNumber: {0}", invoiceStatus.ReceiptNumber), TerminalMode.Extended, LogSource);
                        logger.Log(string.Format("EndFiscalReceipt(): UniqueBlockIdentifier: {0}", invoiceStatus.UniqueBlockIdentifier), TerminalMode.Extended, LogSource);

                        break;

                    // Sale and return share this branch; a return differs only in the negated
                    // prices and sums that SaleItem type 3 collected.
                    case TransactionReturn:
                    case TransactionSale:

                        // Each signed per-rate sum goes to VatCalculator with its rate, giving a
                        // base (Zaklad) and a VAT amount (DPH). The zero rate gets a base only,
                        // since the document has no DPH field for it. A return's negative sums
                        // give negative fields.
                        VatCalculator calculator = new VatCalculator();
                        decimal baseZero = calculator.ExtractNetDecimal(baseVatZero, decimal.Zero, 2, 2);
                        decimal baseReduced = calculator.ExtractNetDecimal(baseVatReduced, VatRateReduced, 2, 2);
                        decimal baseBasic = calculator.ExtractNetDecimal(baseVatBasic, VatRateBasic, 2, 2);
                        decimal vatReduced = calculator.GetVatAmountDecimal(baseVatReduced, VatRateReduced, 2);
                        decimal vatBasic = calculator.GetVatAmountDecimal(baseVatBasic, VatRateBasic, 2);

                        logger.Log(string.Format("Info DPH EndFiscalReceipt(): {0} + {1}, {2} + {3}, {4}", baseBasic, vatBasic, baseReduced, vatReduced, baseZero), TerminalMode.Extended, LogSource);

                        // Zaklad1 and DPH1 carry the reduced rate, and Zaklad2 and DPH2 the basic
                        // rate. Datum is the PC clock at send time, and DKP is the configured cash
                        // register code.
                        PokladnicnyDokladParams receiptParams = new PokladnicnyDokladParams()
                        {
                            Suma = (double)(receiptTotal + roundingCash ?? 0),
                            ExtId = externalId,
                            Zaklad0 = (double)baseZero,
                            Zaklad1 = (double)baseReduced,
                            Zaklad2 = (double)baseBasic,
                            DPH1 = (double)vatReduced,
                            DPH2 = (double)vatBasic,
                            Datum = DateTime.Now,
                            DKP = cashRegisterCode,
                            TlacVystup = TlacVystup.Tlacit
                        };

                        logger.Log(string.Format("Info DPH EndFiscalReceipt(): {0} + {1}, {2} + {3}, {4}", receiptParams.Zaklad2, receiptParams.DPH2, receiptParams.Zaklad1, receiptParams.DPH1, receiptParams.Zaklad0), TerminalMode.Extended, LogSource);

                        // Always true after the defaulting above, so every sale and return carries
                        // this parameter, as 0.00 when no rounding was given. The invariant
                        // culture keeps a dot as separator on any locale, so -0.03 prints as
                        // -0.03.
                        if (roundingCash != null)
                        {
                            receiptParams.AddPrintParam("RoundingCash", roundingCash.Value.ToString("0.00", CultureInfo.InvariantCulture));
                        }

                        // Items go out in the order SaleItem and AdjustItem collected them.
                        foreach (PokladnicnyDokladPolozka item in receiptItems)
                        {
                            receiptParams.PridajPolozku(item);
                        }

                        receiptParams.Platidla = new Platidla();
                        receiptParams.Platidla.PouzitePlatidla = payments.ToArray();

                        PrireTiaAPISendStatus receiptStatus = driver.PokladnicnyDoklad(receiptParams);
                        logger.Log(string.Format("Result EndFiscalReceipt(): ErrorCode = {0}, Message = \"{1}\", WarningCode = {2}", receiptStatus.ErrorCode, receiptStatus.Message, receiptStatus.WarningCode), TerminalMode.Extended, LogSource);

                        if (!receiptStatus.OK)
                        {
                            logger.Log("Error EndFiscalReceipt(): ErrorCode: " + receiptStatus.ErrorCode.ToString(), TerminalMode.LegacyExtended, LogSource);
                            return receiptStatus.ErrorCode;
                        }

                        if (receiptStatus.WarningCode != 0)
                        {
                            logger.Log("Warning EndFiscalReceipt(): WarningCode: " + receiptStatus.WarningCode.ToString(), TerminalMode.Legacy, LogSource);
                        }

                        receiptId = receiptStatus.ReceiptId;
                        qrCode = receiptStatus.QRCode;

                        logger.Log(string.Format("EndFiscalReceipt(): UID: {0}", receiptStatus.ReceiptId), TerminalMode.Extended, LogSource);
                        logger.Log(string.Format("EndFiscalReceipt(): QR: {0}", receiptStatus.QRCode), TerminalMode.Extended, LogSource);
                        logger.Log(string.Format("EndFiscalReceipt(): ReceiptNumber: {0}", receiptStatus.ReceiptNumber), TerminalMode.Extended, LogSource);
                        logger.Log(string.Format("EndFiscalReceipt(): UniqueBlockIdentifier: {0}", receiptStatus.UniqueBlockIdentifier), TerminalMode.Extended, LogSource);

                        break;

                    // Reached for TransactionNonFiscal, including a fresh instance with no Begin,
                    // and for any other value; nothing is sent.
                    default:
                        logger.Log("Error EndFiscalReceipt(): Illegal transaction type !", TerminalMode.LegacyExtended, LogSource);
                        return ResultError;
                }

                return ResultOk;
            }
            catch (Exception ex)
            {
                logger.Log("Exception EndFiscalReceipt(): " + ex.Message, TerminalMode.Custom, LogSource);

                return ResultException;
            }
        }

        public int EndNonFiscal(bool cutPaper)
        {
            try
            {
                logger.Log("EndNonFiscal(" + (cutPaper ? "true" : "false") + ")", TerminalMode.Extended, LogSource);

                // Appended only when cutPaper is true: a newline followed by four control
                // characters placed after the buffered text.
                String cutCommand = Environment.NewLine + Convert.ToChar(29).ToString() +
                           Convert.ToChar(86).ToString() +
                           Convert.ToChar(66).ToString() +
                           Convert.ToChar(0).ToString();

                // Requires BeginNonFiscal to have created the buffer; otherwise the null buffer throws
                // and ResultException is returned. OtvorZasuvku false keeps the drawer closed. A
                // false result from TlacTextu returns ResultError with no log entry.
                PrireTiaAPITlacTextParams textParams = new PrireTiaAPITlacTextParams()
                {
                    Text = nonFiscalText.ToString() + (cutPaper ? cutCommand : ""),
                    OtvorZasuvku = false
                };

                if (!driver.TlacTextu(textParams))
                {
                    return ResultError;
                }

                return ResultOk;
            }
            catch (Exception ex)
            {
                logger.Log("Exception EndNonFiscal(): " + ex.Message, TerminalMode.Custom, LogSource);

                return ResultException;
            }
        }
        /// <summary>
        /// "Z" prints the daily closing with VytlacPoslednu set, and "X" a preliminary closing. The
        /// match is exact and case-sensitive; any other value, null included, logs and returns
        /// ResultError without calling the driver. A failing status returns its ErrorCode, and a
        /// warning is logged but still gives ResultOk.
        /// </summary>
        public int PrintDailyReport(String type)
        {
            try
            {
                logger.Log("EndOfDay(\"" + type + "\")", TerminalMode.Extended, LogSource);

                switch (type)
                {
                    case "Z":
                        // Datum is DateTime.Today, the PC's current date at midnight, so the date
                        // sent is always today's.
                        TlacUzavierkyPars closingParams = new TlacUzavierkyPars()
                        {
                            TlacVystup = TlacVystup.Tlacit,
                            VytlacPoslednu = true,
                            Datum = DateTime.Today
                        };

                        TlacUzavierkyStatus closingStatus = driver.VytlacDennuUzavierku(closingParams);
                        logger.Log(string.Format("Result VytlacDennuUzavierku(): ErrorCode = {0}, Message = {1}, WarningCode = {2}", closingStatus.ErrorCode, closingStatus.Message, closingStatus.WarningCode), TerminalMode.Extended, LogSource);

                        if (!closingStatus.OK)
                        {
                            logger.Log("Error EndOfDay(): ErrorCode: " + closingStatus.ErrorCode.ToString(), TerminalMode.LegacyExtended, LogSource);
                            return closingStatus.ErrorCode;
                        }

                        if (closingStatus.WarningCode != 0)
                        {
                            logger.Log("Warning EndOfDay(): WarningCode: " + closingStatus.WarningCode.ToString(), TerminalMode.Legacy, LogSource);
                        }

                        break;

                    case "X":
                        PredbeznaUzavierkaPars previewParams = new PredbeznaUzavierkaPars()
                        {
                            TlacVystup = TlacVystup.Tlacit
                        };

                        PredbeznaUzavierkaStatus previewStatus = driver.PredbeznaUzavierka(previewParams);
                        logger.Log(string.Format("Result PredbeznaUzavierka(): ErrorCode = {0}, Message = {1}, WarningCode = {2}", previewStatus.ErrorCode, previewStatus.Message, previewStatus.WarningCode), TerminalMode.Extended, LogSource);

                        if (!previewStatus.OK)
                        {
                            logger.Log("Error EndOfDay(): ErrorCode: " + previewStatus.ErrorCode.ToString(), TerminalMode.LegacyExtended, LogSource);
                            return previewStatus.ErrorCode;
                        }

                        if (previewStatus.WarningCode != 0)
                        {
                            logger.Log("Warning EndOfDay(): WarningCode: " + previewStatus.WarningCode.ToString(), TerminalMode.Legacy, LogSource);
                        }

                        break;

                    default:
                        logger.Log("Error EndOfDay(): Incorrect input parameter (p_type) !", TerminalMode.LegacyExtended, LogSource);
                        return ResultError;
                }

                return ResultOk;
            }
            catch (Exception ex)
            {
                logger.Log("Exception EndOfDay(): " + ex.Message, TerminalMode.Custom, LogSource);

                return ResultException;
            }
        }

        /// <summary>
        /// Always answers false with ResultOk and never asks the device.
        /// </summary>
        public int GetDailyBalanceRequired(out Boolean required)
        {
            logger.Log("GetDailyBalanceRequired()", TerminalMode.Extended, LogSource);

            required = false;
            return ResultOk;
        }

        /// <summary>
        /// Only dateType 4 is served, from the PC clock. Any other value throws
        /// NotSupportedException into the catch, which returns ResultError rather than
        /// ResultException and leaves dateTime at DateTime.MinValue.
        /// </summary>
        public int ReadDateTime(Byte dateType, out DateTime dateTime)
        {
            dateTime = DateTime.MinValue;

            try
            {
                logger.Log("GetDateTime(" + dateType.ToString() + ")", TerminalMode.Extended, LogSource);

                if (dateType == 4)
                {
                    dateTime = DateTime.Now;
                }

                if (dateType != 4)
                {
                    throw new NotSupportedException();
                }

                return ResultOk;
            }
            catch (Exception ex)
            {
                logger.Log("Exception GetDateTime(" + dateType.ToString() + "): " + ex.Message, TerminalMode.Custom, LogSource);

                return ResultError;
            }
        }

        /// <summary>
        /// The state is the API's status, read as GetErrorStatus reads it, and the device time is
        /// the PC clock, as ReadDateTime serves it. The driver is open once Init has made the API
        /// ready.
        /// </summary>
        public int GetStatus()
        {
            return this.GetErrorStatus();
        }

        /// <summary>
        /// Gives the same result as GetStatus; the only difference is the extra log entry.
        /// </summary>
        public int ReadStatus()
        {
            logger.Log("GetFiscalPrinterState()", TerminalMode.Extended, LogSource);

            return this.GetErrorStatus();
        }

        /// <summary>
        /// The Ready flag decides once a driver exists, because an Open whose Init failed still
        /// leaves its driver assigned.
        /// </summary>
        public bool GetIsOpen()
        {
            return driver != null && driver.Ready;
        }

        public DateTime GetDeviceTime()
        {
            return DateTime.Now;
        }

        public int ResetDevice()
        {
            logger.Log("ResetPrinter()", TerminalMode.Extended, LogSource);

            logger.Log("Error ResetPrinter(): NotImplemented !", TerminalMode.Extended, LogSource);

            return ResultOk;
        }

        /// <summary>
        /// The payment type is the number a payment call passes (TypPlatidla 1 to 5); no name maps
        /// to one, so the result is 0, no payment number.
        /// </summary>
        public int MapPaymentType(String paymentName)
        {
            logger.Log("GetPaymentNum(\"" + paymentName + "\")", TerminalMode.Extended, LogSource);

            logger.Log("Error GetPaymentNum(): NotImplemented !", TerminalMode.Extended, LogSource);

            return ResultOk;
        }

        /// <summary>
        /// Maps a code to display text without touching the device, so it works even before
        /// Open. errorText is never null; unknown codes get the number followed by ": Unknown
        /// error !".
        /// </summary>
        public void ReadErrorText(int errorCode, out String errorText)
        {
            logger.Log("GetFiscalPrinterError(" + errorCode.ToString() + ")", TerminalMode.Extended, LogSource);

            errorText = string.Empty;

            // Negative codes are validation answers in Slovak. 100 to 103 and 999 come from
            // initialization, the 1000s from the web layer, the 2000s from print definitions, 3000
            // from sending and the 4000s from the CHDU unit, as the text prefixes show.
            switch (errorCode)
            {
                // ResultOk and the API's success code share 0. ResultError (-1) has no case and
                // falls to the default text.
                case ResultOk:
                    errorText = "OK";
                    return;
                // ResultException from this class is also -2, so an exception reported by any
                // method gets this text.
                case -2:
                    errorText = "Zlé vstupné hodnoty !";
                    return;
                case -8:
                    errorText = "Táto verzia integr. rozhrania už nie je naďalej podporovaná !";
                    return;
                case -10:
                    errorText = "Chyba v podpise dátovej správy !";
                    return;
                case -12:
                    errorText = "Nesprávny formát certifikátu !";
                    return;
                case -13:
                    errorText = "Použitý certifikát nie je platný !";
                    return;
                case -100:
                    errorText = "Nesprávna hodnota PKP !";
                    return;
                case -101:
                    errorText = "DIČ v dátovej správe sa nezhoduje s DIČ z certifikátu !";
                    return;
                case -102:
                    errorText = "Kód ORP v dátovej správe sa nezhoduje s kódom ORP z certifikátu !";
                    return;
                case -103:
                    errorText = "Dátum a čas vyhotovenia dokladu je neskorší ako dátum a čas spracovania !";
                    return;
                case -104:
                    errorText = "Dátum a čas vytvorenia dokladu je neskorší ako dátum a čas spracovania !";
                    return;
                case -105:
                    errorText = "Dátum a čas vytvorenia dokladu je skorší ako dátum a čas spracovania !";
                    return;
                case -106:
                    errorText = "Dátum a čas vyhotovenia dokladu je skorší ako dátum a čas spustenia systému !";
                    return;
                case -107:
                    errorText = "Dátum a čas vytvorenia dokladu je skorší ako dátum a čas spustenia systému !";
                    return;
                case -108:
                    errorText = "Dátum a čas vytvorenia údajov o polohe je neskorší ako dátum a čas spracovania !";
                    return;
                case -109:
                    errorText = "Dátum a čas vytvorenia údajov o polohe je skorší ako dátum a čas spracovania !";
                    return;
                case -110:
                    errorText = "Dátum a čas vytvorenia údajov o polohe je skorší ako dátum a čas spustenia systému !";
                    return;
                case -111:
                    errorText = "Nesprávna hodnota OKP !";
                    return;
                case -112:
                    errorText = "Číslo faktúry musí byť vyplnené pre typ dokladu: Úhrada faktúry !";
                    return;
                case -113:
                    errorText = "Rozpis DPH nesmie byt vyplnené pre typ dokladu: Úhrada faktúry, Vklad, Výber !";
                    return;
                case -114:
                    errorText = "Typ dokladu: Úhrada faktúry, Vklad, Výber nesmie obsahovať položky !";
                    return;
                case -115:
                    errorText = "Číslo faktúry nesmie byť vyplnené pre typ dokladu: Pokladničný doklad, Neplatný doklad, Vklad, Výber !";
                    return;
                case -116:
                    errorText = "Typ dokladu: Pokladničný doklad, Neplatný doklad musí obsahovať položky !";
                    return;
                case -117:
                    errorText = "Pre typ položky: Vrátená, Opravná musí byť vyplnené Referenčné číslo dokladu, ku ktorému sa vrátenie, oprava vzťahuje !";
                    return;
                case -118:
                    errorText = "Pre typ položky: Kladná, Vrátené obaly, Zľava, Odpočítaná záloha, Výmena poukazu nesmie byť vyplnené Referenčné číslo dokladu !";
                    return;
                case -119:
                    errorText = "Rozpis DPH musí byť vyplnené pre typ dokladu: Pokladničný doklad, Neplatný doklad !";
                    return;
                case -120:
                    errorText = "Suma dane základnej sadzby a Základ základnej sadzby dane musia byť vyplnené obe, alebo ani jedno !";
                    return;
                case -121:
                    errorText = "Suma dane zníženej sadzby a Základ zníženej sadzby dane musia byť vyplnené obe, alebo ani jedno !";
                    return;
                case -122:
                    errorText = "ID kupujúceho a Typ ID kupujúceho musia byť vyplnené obe, alebo ani jedno !";
                    return;
                case -123:
                    errorText = "ID kupujúceho a Typ ID kupujúceho nesmú byť vyplnené pre typ dokladu: Neplatný doklad, Vklad, Výber !";
                    return;
                case -124:
                    errorText = "Číslo paragónu je povinné v prípade evidovania paragónu !";
                    return;
                case -125:
                    errorText = "Číslo paragónu môže byť vyplnené iba v prípade evidovania paragónu !";
                    return;
                case -126:
                    errorText = "Paragón nie je možné zaevidovať pre typ dokladu: Neplatný doklad, Vklad, Výber !";
                    return;
                case -127:
                    errorText = "Typ položky: Kladná nesmie mať zápornú cenu !";
                    return;
                case -128:
                    errorText = "Typ položky: Vrátené obaly, Vrátená, Zľava, Odpočítaná záloha, Výmena poukazu nesmie mať kladnú cenu !";
                    return;
                case -129:
                    errorText = "ID predávajúceho a Typ ID predávajúceho musia byť vyplnené obe, alebo ani jedno !";
                    return;
                case -130:
                    errorText = "Pre priradenie dane: 20, 10 nesmie byť vyplnená Slovná informácia !";
                    return;
                case -131:
                    errorText = "Pre typ položky: Kladná, Vrátené obaly, Vrátená, Zľava, Odpočítaná záloha nesmie byť vyplnené Číslo jednoúčelového poukazu !";
                    return;
                case -132:
                    errorText = "Nesprávna časová zóna !";
                    return;
                case 100:
                    errorText = "INIT: NotInitialized (CHDU ni ej einicializované, nema AU ani IU !)";
                    return;
                case 101:
                    errorText = "INIT: DicMismatch(Nesedí DIC na nových nahrávaných údajoch s už nahratými !)";
                    return;
                case 102:
                    errorText = "INIT: DkpMismatch(Nesedí kód pokladnice s kódom v IU !)";
                    return;
                case 103:
                    errorText = "INIT: CertExpired (Expiroval certifikát na AU, nahrjte nové AU !)";
                    return;
                case 999:
                    errorText = "INIT: CriticalError (Iná chyba !)";
                    return;
                case 1000:
                    errorText = "WEB: InputParseError";
                    return;
                case 1001:
                    errorText = "WEB: InputValidationError";
                    return;
                case 1002:
                    errorText = "WEB: Network";
                    return;
                case 1003:
                    errorText = "WEB: OutputParseError";
                    return;
                case 1004:
                    errorText = "WEB: OtherBySendingSoap";
                    return;
                case 1005:
                    errorText = "WEB: Other";
                    return;
                case 1006:
                    errorText = "WEB: FSReturnedError";
                    return;
                case 1007:
                    errorText = "WEB: OutputValidationError";
                    return;
                case 2001:
                    errorText = "PRINT: DefinitionsDirectoryNotExists";
                    return;
                case 2002:
                    errorText = "PRINT: DefinitionNotExist";
                    return;
                case 2003:
                    errorText = "PRINT: ItemDefinitionNotExists";
                    return;
                case 2004:
                    errorText = "PRINT: DefinitionParamsRequired";
                    return;
                case 2005:
                    errorText = "PRINT: DefinitionFileParseError";
                    return;
                case 2006:
                    errorText = "PRINT: DuplicateDefinitionFile";
                    return;
                case 2007:
                    errorText = "PRINT: MissingSettingsFile";
                    return;
                case 2008:
                    errorText = "PRINT: SettingsFileParseError";
                    return;
                case 3000:
                    errorText = "SEND: IssueDateMismatch (Nesprávny dátum odosielaneho dokladu !)";
                    return;
                case 4000:
                    errorText = "CHDU: ConnectingError";
                    return;
                case 4001:
                    errorText = "CHDU: NotConnected";
                    return;
                case 4002:
                    errorText = "CHDU: MissingMessage";
                    return;
                case 4003:
                    errorText = "CHDU: TimeoutCommand";
                    return;
                case 4004:
                    errorText = "CHDU: TimeoutDataBlock";
                    return;
                case 4005:
                    errorText = "CHDU: BadCommand";
                    return;
                case 4006:
                    errorText = "CHDU: ParameterOutOfRange";
                    return;
                case 4007:
                    errorText = "CHDU: InvalidParameter";
                    return;
                case 4008:
                    errorText = "CHDU: CTS";
                    return;
                case 4009:
                    errorText = "CHDU: NoResponseData";
                    return;
                case 4010:
                    errorText = "CHDU: InvalidStoredMessage";
                    return;
                case 4011:
                    errorText = "CHDU: InvalidExecutionCommand";
                    return;
                case 4012:
                    errorText = "CHDU: ChangedCHDU (Bolo vymenené CHDÚ počas práce !)";
                    return;
                case 4013:
                    errorText = "CHDU: LockCHDU (CHDÚ jednotka je read only !)";
                    return;
                case 4014:
                    errorText = "CHDU: InvalidChduFile";
                    return;
                case 4015:
                    errorText = "CHDU: OtherChduFile";
                    return;
                default:
                    errorText = errorCode.ToString() + ": Unknown error !";
                    return;
            }
        }

        /// <summary>
        /// Reads the live device status. Failures, including a null driver before Open, come
        /// back as ResultException with the exception message instead of an exception.
        /// </summary>
        public void GetPrinterStatus(out int errorCode, out String errorMessage)
        {
            errorCode = 0;
            errorMessage = string.Empty;

            try
            {
                logger.Log("GetFiscalPrinterError()", TerminalMode.Extended, LogSource);

                PrireTiaAPIStatus status = driver.GetStatus();
                logger.Log(string.Format("GetFiscalPrinterError(): WarningCode = {0}, ErrorCode = {1}, ErrorMessage = {2}", status.WarningCode, status.ErrorCode, status.Message), TerminalMode.Extended, LogSource);

                // The code is the status's ErrorCode whatever its OK flag says; the warning code
                // is logged but not returned.
                errorCode = status.ErrorCode;
                errorMessage = status.Message;
            }
            catch (Exception ex)
            {
                logger.Log("Exception GetFiscalPrinterError(): " + ex.Message, TerminalMode.Custom, LogSource);

                errorCode = ResultException;
                errorMessage = ex.Message;
            }
        }
        /// <summary>
        /// Prints an interval closing: "S" without and "P" with the VAT breakdown (RozpisDph). Any
        /// other value, matched case-sensitively, returns ResultError before the driver is called.
        /// </summary>
        public int PrintDateRangeReport(DateTime dateFrom, DateTime dateTo, String reportType)
        {
            try
            {
                logger.Log("IntervalReport(" + dateFrom.ToString() + ", " + dateTo.ToString() + ", \"" + reportType + "\")", TerminalMode.Extended, LogSource);

                IntervalovaUzavierkaPars reportParams = new IntervalovaUzavierkaPars()
                {
                    TlacVystup = TlacVystup.Tlacit
                };

                switch (reportType)
                {
                    case "S":
                        reportParams.RozpisDph = false;
                        break;

                    case "P":
                        reportParams.RozpisDph = true;
                        break;

                    default:
                        logger.Log("Error IntervalReport(): Incorrect input parameter !", TerminalMode.Extended, LogSource);
                        return ResultError;
                }

                reportParams.DatumOd = dateFrom;
                // A midnight dateTo plus one day minus one second becomes 23:59:59 of the same
                // day, so that whole day is included. A dateTo that already carries a time is
                // shifted by the same amount, past midnight into the next day.
                reportParams.DatumDo = dateTo.AddDays(1.0).AddSeconds(-1.0);

                // Unlike the daily report, a successful status is not logged here; only errors and
                // warnings reach the log.
                IntervalovaUzavierkaStatus reportStatus = driver.IntervalovaUzavierka(reportParams);

                if (!reportStatus.OK)
                {
                    logger.Log("Error IntervalReport(): ErrorCode: " + reportStatus.ErrorCode.ToString(), TerminalMode.LegacyExtended, LogSource);
                    return reportStatus.ErrorCode;
                }

                if (reportStatus.WarningCode != 0)
                {
                    logger.Log("Warning IntervalReport(): WarningCode: " + reportStatus.WarningCode.ToString(), TerminalMode.Legacy, LogSource);
                }

                return ResultOk;
            }
            catch (Exception ex)
            {
                logger.Log("Exception IntervalReport(): " + ex.Message, TerminalMode.Custom, LogSource);

                return ResultException;
            }
        }

        /// <summary>
        /// Adds a discount line for adjustmentType 1 only; any other type returns ResultError. The
        /// amount in thousandths is negated and sent as a type Z item of quantity 1: amount 2500
        /// with vatId 2 gives Cena -2.5 at 10 percent, and lowers baseVatReduced and receiptTotal
        /// by 2.5 each.
        /// </summary>
        public int AdjustItem(int adjustmentType, String itemName, int amount, int vatId, String text1, String text2)
        {
            try
            {
                logger.Log("AdjustItem(" + adjustmentType.ToString() + ", \"" + itemName + "\", " + amount.ToString() + ", " + vatId.ToString() + ", \"" + text1 + "\", \"" + text2 + "\")", TerminalMode.Extended, LogSource);

                decimal price = (decimal)amount / 1000.0m;
                decimal quantity = decimal.One;

                PokladnicnyDokladPolozka item = new PokladnicnyDokladPolozka();

                if (adjustmentType == 1)
                {
                    price = decimal.MinusOne * price;

                    item.TypPolozky = PokladnicnyDokladTypPolozky.Z;
                    item.Nazov = itemName;
                    item.Cena = (double)price;
                    item.Pocet = (double)quantity;

                    // An unknown vatId returns before any sum, list or total changes.
                    switch (vatId)
                    {
                        case 1:
                            decimal basicRate = 20.0m;
                            item.SadzbaDPH = (double)basicRate;
                            baseVatBasic = baseVatBasic + price;
                            break;

                        case 2:
                            decimal reducedRate = 10.0m;
                            item.SadzbaDPH = (double)reducedRate;
                            baseVatReduced = baseVatReduced + price;
                            break;

                        case 3:
                            decimal zeroRate = 0.0m;
                            item.SadzbaDPH = (double)zeroRate;
                            baseVatZero = baseVatZero + price;
                            break;

                        default:
                            logger.Log("Error SaleItem(): Incorrect input parameter (p_vatId) !", TerminalMode.LegacyExtended, LogSource);
                            return ResultError;
                    }

                    // Nothing checks transactionType. In an invoice or cash document the item is
                    // kept but never sent, while the lowered receiptTotal still reaches Suma (for
                    // cash documents, until PrintRecCash overwrites it). Before the first fiscal
                    // Begin the list is null, so Add throws after the per-rate sum has already
                    // changed, and ResultException is returned.
                    receiptItems.Add(item);
                    receiptTotal = receiptTotal + price;
                }
                else
                {
                    logger.Log("Error SaleItem(): Incorrect input parameter (p_adjustmentType) !", TerminalMode.LegacyExtended, LogSource);
                    return ResultError;
                }

                return ResultOk;
            }
            catch (Exception ex)
            {
                logger.Log("Exception AdjustItem(): " + ex.Message, TerminalMode.Custom, LogSource);

                return ResultException;
            }
        }
        /// <summary>
        /// Handles no adjustment: after logging its arguments it always throws
        /// NotSupportedException, which the catch turns into ResultException.
        /// </summary>
        public int AdjustTotal(FiscalBatchProcessing.enmAdjustmentType adjustmentType, decimal amount, String text, decimal? value1 = null, decimal? value2 = null, decimal? value3 = null, decimal? value4 = null, decimal? value5 = null)
        {
            try
            {
                logger.Log(string.Format("AdjustTotal(" + adjustmentType.ToString() + ", " + amount.ToString() + ", " + text + ", " + value1.ToString() + ", " + value2.ToString() + ", " + value3.ToString() + ", " + value4.ToString() + ", " + value5.ToString() + ")"), TerminalMode.Extended, LogSource);

                throw new NotSupportedException();
            }
            catch (Exception ex)
            {
                logger.Log(string.Format("AdjustItem() Exception: {0} - {1} !", ex.HResult.ToString(), ex.Message), TerminalMode.Custom, LogSource);

                return ResultException;
            }
        }
        /// <summary>
        /// Reads the configuration, creates a driver and runs Init with the cash register code and
        /// password. A failing Init returns its ErrorCode but leaves the new driver assigned; an
        /// Init with only a warning returns ResultOk. A null configuration list or a null line
        /// throws inside ReadConfiguration, and ResultException is returned before any driver is
        /// created.
        /// </summary>
        public int Open(List<String> configuration)
        {
            try
            {
                logger.Log("Open()", TerminalMode.Extended, LogSource);

                if (!this.ReadConfiguration(configuration))
                {
                    logger.Log(string.Format("Open() - Chyba pri vykonávaní funkcie ConfigurationRead() !"), TerminalMode.LegacyExtended, LogSource);
                }

                // Any driver from an earlier Open is replaced here without any call on the old
                // one.
                driver = new PrireTiaAPI.PrireTiaAPI();

                // The code and password go in exactly as read, or empty when the configuration had
                // no line for them.
                PrireTiaAPIInitResult initResult = driver.Init(new PrireTiaAPISettings()
                {
                    DKP = cashRegisterCode,
                    Heslo = password
                });
                logger.Log(string.Format("Result Init(): ErrorCode = {0}, Message = {1}, WarningCode = {2}", initResult.ErrorCode, initResult.Message, initResult.WarningCode), TerminalMode.Extended, LogSource);

                if (!initResult.OK)
                {
                    logger.Log("Error Init(): ErrorCode: " + initResult.ErrorCode.ToString(), TerminalMode.LegacyExtended, LogSource);
                    return initResult.ErrorCode;
                }

                if (initResult.WarningCode != 0)
                {
                    {
                        logger.Log("Warning Init(): WarningCode: " + initResult.WarningCode.ToString(), TerminalMode.Legacy, LogSource);
                        return ResultOk;
                    }
                }

                return ResultOk;
            }
            catch (Exception ex)
            {
                logger.Log("Exception Open(): " + ex.Message, TerminalMode.Custom, LogSource);

                return ResultException;
            }
        }

        /// <summary>
        /// drawerType is cast straight to TypZasuvky without a range check, so the caller must use
        /// the API's numbering. A failing status returns its ErrorCode; a warning is logged and
        /// still gives ResultOk.
        /// </summary>
        public int OpenDrawer(int drawerType)
        {
            try
            {
                logger.Log("OpenDrawer(" + drawerType.ToString() + ")", TerminalMode.Extended, LogSource);

                OtvorZasuvkuPars drawerParams = new OtvorZasuvkuPars()
                {
                    Typ = (TypZasuvky)drawerType
                };

                OtvorZasuvkuStatus drawerStatus = driver.OtvorZasuvku(drawerParams);
                logger.Log(string.Format("Result OtvorZasuvku(): ErrorCode = {0}, Message = {1}, WarningCode = {2}", drawerStatus.ErrorCode, drawerStatus.Message, drawerStatus.WarningCode), TerminalMode.Extended, LogSource);

                if (!drawerStatus.OK)
                {
                    logger.Log("Error OpenDrawer(): ErrorCode: " + drawerStatus.ErrorCode.ToString(), TerminalMode.LegacyExtended, LogSource);
                    return drawerStatus.ErrorCode;
                }

                if (drawerStatus.WarningCode != 0)
                {
                    {
                        logger.Log("Warning OpenDrawer(): WarningCode: " + drawerStatus.WarningCode.ToString(), TerminalMode.Legacy, LogSource);
                        return ResultOk;
                    }
                }

                return ResultOk;
            }
            catch (Exception ex)
            {
                logger.Log("Exception OpenDrawer(): " + ex.Message, TerminalMode.Custom, LogSource);

                return ResultException;
            }
        }

        /// <summary>
        /// Records one tender. paymentValue is in thousandths and paymentType is cast straight to
        /// TypPlatidla, so 5000 with type 1 gives a tender of 5.0 of that type at rate 1. Only
        /// amounts above zero become tenders. Nothing here compares the payments with receiptTotal;
        /// the API receives them as collected.
        /// </summary>
        public int Payment(int totalValue, int paymentValue, int paymentType, String paymentText, String extra1, String extra2)
        {
            try
            {
                logger.Log("PaymentNum(" + totalValue.ToString() + ", " + paymentValue.ToString() + ", " + paymentType.ToString() + ", \"" + paymentText + "\", \"" + extra1 + "\", \"" + extra2 + "\")", TerminalMode.Extended, LogSource);

                decimal payment = (decimal)paymentValue / 1000.0m;
                Int32 exchangeRate = 1;

                paymentCount++;
                paidTotal = paidTotal + payment;

                if (payment > 0)
                {
                    Platidlo tender = new Platidlo()
                    {
                        Typ = (TypPlatidla)paymentType,
                        HodnotaM = payment,
                        Kurz = exchangeRate
                    };
                    // Before the first fiscal Begin the list is null, so Add throws after
                    // paymentCount and paidTotal have already changed.
                    payments.Add(tender);
                }

                return ResultOk;
            }
            catch (Exception ex)
            {
                logger.Log("Exception PaymentNum(): " + ex.Message, TerminalMode.Custom, LogSource);

                return ResultException;
            }
        }

        /// <summary>
        /// Neither "LAST" nor "OTHER" is served: both log and throw NotSupportedException, giving
        /// ResultException. Any other value, null included, returns ResultError. No driver call is
        /// made.
        /// </summary>
        public int PrintCopy(String typeCopy, int copyFrom, int copyTo)
        {
            try
            {
                logger.Log("PrintCopyFiscalReceipt(\"" + typeCopy + "\", " + copyFrom.ToString() + ", " + copyTo.ToString() + ")", TerminalMode.Extended, LogSource);

                switch (typeCopy)
                {
                    case "LAST":
                        logger.Log("Error PrintCopyFiscalReceipt(): Not implemented !", TerminalMode.LegacyExtended, LogSource);
                        throw new NotSupportedException();

                    case "OTHER":
                        logger.Log("Error PrintCopyFiscalReceipt(): Not implemented !", TerminalMode.LegacyExtended, LogSource);
                        throw new NotSupportedException();

                    default:
                        logger.Log("Error PrintCopyFiscalReceipt(): Incorrect input parameter (p_typeCopy) !", TerminalMode.LegacyExtended, LogSource);
                        return ResultError;
                }
            }
            catch (Exception ex)
            {
                logger.Log("Exception PrintCopyFiscalReceipt(): " + ex.Message, TerminalMode.Custom, LogSource);

                return ResultException;
            }
        }
        public int PrintFooterLines()
        {
            logger.Log("PrintFooter()", TerminalMode.Extended, LogSource);

            logger.Log("Error PrintFooter(): NotImplemented !", TerminalMode.Extended, LogSource);

            return ResultOk;
        }
        public int PrintHeaderLines()
        {
            logger.Log("PrintHeader()", TerminalMode.Extended, LogSource);

            logger.Log("Error PrintHeader(): NotImplemented !", TerminalMode.Extended, LogSource);

            return ResultOk;
        }
        /// <summary>
        /// Buffers one line for EndNonFiscal. Requires BeginNonFiscal first; otherwise the null buffer
        /// throws and ResultException is returned.
        /// </summary>
        public int PrintNormal(String text)
        {
            try
            {
                logger.Log("PrintNormal(\"" + text + "\")", TerminalMode.Extended, LogSource);

                // AppendLine ends each text with Environment.NewLine, so each call adds one line;
                // a null text adds an empty line.
                nonFiscalText.AppendLine(text);

                return ResultOk;
            }
            catch (Exception ex)
            {
                logger.Log("Exception PrintNormal(): " + ex.Message, TerminalMode.Custom, LogSource);

                return ResultException;
            }
        }
        /// <summary>
        /// Sets the amount of a cash-in or cash-out: a total of 150.5 is sent as Suma 150.5 by
        /// Vklad or Vyber. In a sale, return or invoice the same call would replace the sum of the
        /// lines added so far.
        /// </summary>
        public int PrintRecCash(Decimal total, int paymentType, String text)
        {
            try
            {
                logger.Log("PrintRecCash(" + total.ToString() + ", " + paymentType.ToString() + "\"" + text + "\")", TerminalMode.Extended, LogSource);

                // This replaces the running total instead of adding to it, and takes the amount in
                // units, not thousandths. SaleItem rejects lines for cash-in and cash-out, so
                // this call supplies the Suma for those documents.
                receiptTotal = total;

                return ResultOk;
            }
            catch (Exception ex)
            {
                logger.Log("Exception PrintRecCash(): " + ex.Message, TerminalMode.Custom, LogSource);

                return ResultException;
            }
        }

        public int PrintRecMessage(int messageType, String message)
        {
            try
            {
                logger.Log("PrintRecMessage(" + messageType.ToString() + ", \"" + message + "\")", TerminalMode.Extended, LogSource);

                logger.Log("Error PrintRecMessage(): NotImplemented !", TerminalMode.Extended, LogSource);

                return ResultOk;
            }
            catch (Exception ex)
            {
                logger.Log("Exception PrintRecMessage(): " + ex.Message, TerminalMode.Custom, LogSource);

                return ResultException;
            }
        }
        /// <summary>
        /// Adds one line, with values in thousandths: priceValue 12500 and quantityValue 2000 give
        /// Cena 12.5 and Pocet 2.0. receiptTotal and the per-rate sum grow by the price alone, not
        /// by price times quantity, so priceValue is the line amount. unitPriceValue and unitName
        /// only reach the print parameters JEDN_CENA and MJ. Type 1 is a positive line and type 3 a
        /// negative one; other types return ResultError.
        /// </summary>
        public int SaleItem(int type, String itemName, int priceValue, int quantityValue, int vatId, int unitPriceValue, String unitName, String text1, String text2, String itemType = "", String uid = "")
        {
            try
            {
                logger.Log("SaleItem(" + type.ToString() + ", \"" + itemName + "\", " + priceValue.ToString() + ", " + quantityValue.ToString() + ", " + vatId.ToString() + ", " + unitPriceValue.ToString() + ", \"" + unitName + "\", \"" + text1 + "\", \"" + text2 + "\", \"" + itemType + "\", \"" + uid + "\")", TerminalMode.Extended, LogSource);

                decimal price = (decimal)priceValue / 1000.0m;
                decimal quantity = (decimal)quantityValue / 1000.0m;
                decimal unitPrice = (decimal)unitPriceValue / 1000.0m;

                PokladnicnyDokladPolozka item = new PokladnicnyDokladPolozka();

                switch (type)
                {
                    // Positive lines are accepted only in a sale, as K items, and in an invoice; a
                    // return or cash document gets ResultError.
                    case 1:
                        switch (transactionType)
                        {
                            case TransactionSale:

                                item.TypPolozky = PokladnicnyDokladTypPolozky.K;
                                item.Nazov = itemName;
                                item.Cena = (double)price;
                                item.Pocet = (double)quantity;
                                // Three decimals in the invariant culture: 1250 thousandths prints
                                // as 1.250, with a dot on any locale.
                                item.AddPrintParam("JEDN_CENA", unitPrice.ToString("0.000", CultureInfo.InvariantCulture));
                                item.AddPrintParam("MJ", unitName);

                                // vatId picks both SadzbaDPH and the sum that EndFiscalReceipt
                                // turns into that rate's base and VAT: a 12.5 line with vatId 1
                                // adds 12.5 to baseVatBasic. An unknown id leaves everything
                                // unchanged.
                                switch (vatId)
                                {
                                    case 1:
                                        decimal basicRate = 20.0m;
                                        item.SadzbaDPH = (double)basicRate;
                                        baseVatBasic = baseVatBasic + price;
                                        break;

                                    case 2:
                                        decimal reducedRate = 10.0m;
                                        item.SadzbaDPH = (double)reducedRate;
                                        baseVatReduced = baseVatReduced + price;
                                        break;

                                    case 3:
                                        decimal zeroRate = 0.0m;
                                        item.SadzbaDPH = (double)zeroRate;
                                        baseVatZero = baseVatZero + price;
                                        break;

                                    default:
                                        logger.Log("Error SaleItem(): Incorrect input parameter (p_vatId) !", TerminalMode.LegacyExtended, LogSource);
                                        return ResultError;
                                }

                                receiptItems.Add(item);
                                receiptTotal = receiptTotal + price;

                                break;

                            // An invoice keeps no item: the price only raises receiptTotal and
                            // itemName overwrites invoiceNumber. vatId, quantity and the unit
                            // values are not checked on this path.
                            case TransactionSimpleInvoice:

                                invoiceNumber = itemName;
                                receiptTotal = receiptTotal + price;

                                break;

                            default:
                                logger.Log("Error SaleItem(): Illegal transaction type !", TerminalMode.LegacyExtended, LogSource);
                                return ResultError;
                        }
                        break;

                    // Price and unit price are negated before any other check, so priceValue 1500
                    // becomes Cena -1.5 and lowers receiptTotal and the chosen rate's sum by 1.5.
                    case 3:
                        price = decimal.MinusOne * price;
                        unitPrice = decimal.MinusOne * unitPrice;

                        switch (transactionType)
                        {
                            case TransactionSale:
                            case TransactionReturn:

                                // itemType is matched exactly: "V" needs a non-empty uid, stored
                                // as RefId, and "VO" takes none. Any other value returns
                                // ResultError before anything is recorded.
                                switch (itemType)
                                {
                                    case "V":
                                        item.TypPolozky = PokladnicnyDokladTypPolozky.V;

                                        if (string.IsNullOrEmpty(uid))
                                        {
                                            logger.Log("Error SaleItem(): Incorrect input parameter (p_uid) !", TerminalMode.LegacyExtended, LogSource);
                                            return ResultError;
                                        }

                                        item.RefId = uid;
                                        break;

                                    case "VO":
                                        item.TypPolozky = PokladnicnyDokladTypPolozky.VO;

                                        break;

                                    default:
                                        logger.Log("Error SaleItem(): Incorrect input parameter (p_itemType) !", TerminalMode.LegacyExtended, LogSource);
                                        return ResultError;
                                }

                                item.Nazov = itemName;
                                item.Cena = (double)price;
                                item.Pocet = (double)quantity;
                                item.AddPrintParam("JEDN_CENA", unitPrice.ToString("0.000", CultureInfo.InvariantCulture));
                                item.AddPrintParam("MJ", unitName);

                                switch (vatId)
                                {
                                    case 1:
                                        decimal basicRate = 20.0m;
                                        item.SadzbaDPH = (double)basicRate;
                                        baseVatBasic = baseVatBasic + price;
                                        break;

                                    case 2:
                                        decimal reducedRate = 10.0m;
                                        item.SadzbaDPH = (double)reducedRate;
                                        baseVatReduced = baseVatReduced + price;
                                        break;

                                    case 3:
                                        decimal zeroRate = 0.0m;
                                        item.SadzbaDPH = (double)zeroRate;
                                        baseVatZero = baseVatZero + price;
                                        break;

                                    default:
                                        logger.Log("Error SaleItem(): Incorrect input parameter (p_vatId) !", TerminalMode.LegacyExtended, LogSource);
                                        return ResultError;
                                }

                                receiptItems.Add(item);
                                receiptTotal = receiptTotal + price;

                                break;

                            // Here the negated price lowers the invoice total, and itemName again
                            // replaces the invoice number.
                            case TransactionSimpleInvoice:

                                invoiceNumber = itemName;
                                receiptTotal = receiptTotal + price;

                                break;

                            default:
                                logger.Log("Error SaleItem(): Illegal transaction type !", TerminalMode.LegacyExtended, LogSource);
                                return ResultError;
                        }
                        break;

                    default:
                        logger.Log("Error SaleItem(): Incorrect input parameter (p_type) !", TerminalMode.LegacyExtended, LogSource);
                        return ResultError;
                }

                return ResultOk;
            }
            catch (Exception ex)
            {
                logger.Log("Exception SaleItem(): " + ex.Message, TerminalMode.Custom, LogSource);

                return ResultException;
            }
        }
        /// <summary>
        /// Runs one of three unsent-document features and returns ResultOk, ResultError or
        /// ResultException; result carries either the feature's summary or the API message. Each
        /// case has its own try and returns from there, so only an unsupported feature reaches the
        /// outer catch, through NotSupportedException.
        /// </summary>
        public int RunSpecialFeature(FiscalBatchProcessing.enmSpecialFeature feature, String parameter, out String result)
        {
            result = string.Empty;

            try
            {
                logger.Log(string.Format("SpecialFeature({0}, {1})", feature, parameter), TerminalMode.Extended, LogSource);

                switch (feature)
                {
                    case FiscalBatchProcessing.enmSpecialFeature.GetUnsentStatus:

                        Int32 unsentCount = 0;
                        String oldestDate = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");

                        try
                        {
                            logger.Log("GetUnsentStatus ...", TerminalMode.Extended, LogSource);

                            TaxisInfoStatus infoStatus = driver.TaxisInfo();

                            // Success needs both codes to be zero; result is then the unsent
                            // count, " | " and the oldest message time as dd.MM.yyyy HH:mm:ss, so
                            // 3 unsent gives "3 | " followed by that time. A warning alone puts
                            // the API message in result and still returns ResultOk, while an error
                            // code returns ResultError.
                            if (infoStatus.WarningCode == 0 && infoStatus.ErrorCode == 0)
                            {
                                unsentCount = infoStatus.PocetNeprihlasenych;
                                oldestDate = infoStatus.DatumNajstarsejSpravy.ToString("dd.MM.yyyy HH:mm:ss");
                                result = unsentCount.ToString() + " | " + oldestDate;

                                logger.Log("TaxisInfo() ... " + result, TerminalMode.Extended, LogSource);
                            }
                            else
                            {
                                logger.Log(string.Format("Error TaxisInfo(): WarningCode = {0}, ErrorCode = {1}, ErrorMessage = {2}", infoStatus.WarningCode, infoStatus.ErrorCode, infoStatus.Message), TerminalMode.Extended, LogSource);

                                result = infoStatus.Message;

                                if (infoStatus.ErrorCode != 0)
                                {
                                    return ResultError;
                                }
                            }

                            return ResultOk;
                        }
                        catch (Exception ex)
                        {
                            logger.Log("Exception GetUnsentStatus(): " + ex.Message, TerminalMode.Custom, LogSource);

                            return ResultException;
                        }

                    case FiscalBatchProcessing.enmSpecialFeature.SendAllUnsent:

                        try
                        {
                            logger.Log("SendAllUnsent ...", TerminalMode.Extended, LogSource);

                            PrireTiaAPIOdosliNeodoslaneParams sendParams = new PrireTiaAPIOdosliNeodoslaneParams();
                            sendParams.Timeout = 3000;
                            PrireTiaAPISendStatus[] sendStatuses = driver.OdosliNeodoslane(sendParams);

                            // Only the last status of the returned array decides the outcome;
                            // earlier entries are not read. A null or empty array returns ResultOk
                            // with result left empty.
                            if (sendStatuses != null && sendStatuses.Length > 0)
                            {
                                PrireTiaAPISendStatus lastStatus = sendStatuses[sendStatuses.Length - 1];

                                if (lastStatus.WarningCode == 0 && lastStatus.ErrorCode == 0)
                                {
                                    result = "Odoslanie OFF-LINE dokladov prebehlo úspešne.";

                                    logger.Log("OdosliNeodoslane() ... " + result, TerminalMode.Extended, LogSource);
                                }
                                else
                                {
                                    logger.Log(string.Format("Error OdosliNeodoslane(): WarningCode = {0}, ErrorCode = {1}, ErrorMessage = {2}", lastStatus.WarningCode, lastStatus.ErrorCode, lastStatus.Message), TerminalMode.Extended, LogSource);

                                    result = lastStatus.Message;

                                    if (lastStatus.ErrorCode != 0)
                                    {
                                        return ResultError;
                                    }
                                }
                            }

                            return ResultOk;
                        }
                        catch (Exception ex)
                        {
                            logger.Log("Exception OdosliNeodoslane(): " + ex.Message, TerminalMode.Custom, LogSource);

                            return ResultException;
                        }

                    case FiscalBatchProcessing.enmSpecialFeature.PrintAllUnsent:

                        try
                        {
                            logger.Log("PrintAllUnsent ...", TerminalMode.Extended, LogSource);

                            // Any return value is ignored, so ResultOk here means only that no
                            // exception was thrown.
                            driver.TlacNeodoslane();

                            logger.Log("TlacNeodoslane() ... ok", TerminalMode.Extended, LogSource);

                            return ResultOk;
                        }
                        catch (Exception ex)
                        {
                            logger.Log("Exception TlacNeodoslane(): " + ex.Message, TerminalMode.Custom, LogSource);

                            return ResultException;
                        }

                    default:
                        throw new NotSupportedException();
                }
            }
            catch (Exception ex)
            {
                logger.Log(string.Format("SpecialFeature({0}, {1}, {2}) - Exception: {3}", feature, parameter, result, ex.Message), TerminalMode.Custom, LogSource);

                return ResultException;
            }
        }

        /// <summary>
        /// The value is cut at the key's length from the start of the line, not from where the key
        /// was found: "DKP = ABC" yields ABC, but with two leading spaces the result is "= ABC".
        /// Values are not trimmed, a later matching line overrides an earlier one, and a key that
        /// never appears leaves an empty string.
        /// </summary>
        private bool ReadConfiguration(List<String> configuration)
        {
            cashRegisterCode = string.Empty;
            password = string.Empty;

            for (int index = 0; index < configuration.Count; index++)
            {
                string line = configuration[index];
                string key;

                key = "DKP = ";
                if (line.Contains(key))
                {
                    cashRegisterCode = line.Substring(key.Length);
                }

                key = "Heslo = ";
                if (line.Contains(key))
                {
                    password = line.Substring(key.Length);
                }
            }

            return true;
        }

        /// <summary>
        /// Warnings count as ResultOk. A non-OK status returns the driver's code unchanged. Before
        /// Open the driver is null and the result is ResultException.
        /// </summary>
        private int GetErrorStatus()
        {
            try
            {
                logger.Log("GetErrorStatus()", TerminalMode.Extended, LogSource);

                PrireTiaAPIStatus status = driver.GetStatus();

                logger.Log(string.Format("Result GetStatus(): ErrorCode = {0}, Message = {1}, WarningCode = {2}", status.ErrorCode, status.Message, status.WarningCode), TerminalMode.Extended, LogSource);

                // Callers treat any non-zero result as failure; the Begin methods return it before
                // resetting their document state.
                if (!status.OK)
                {
                    logger.Log("Error GetStatus(): ErrorCode: " + status.ErrorCode.ToString(), TerminalMode.LegacyExtended, LogSource);
                    return status.ErrorCode;
                }

                if (status.WarningCode != 0)
                {
                    {
                        logger.Log("Warning GetStatus(): WarningCode: " + status.WarningCode.ToString(), TerminalMode.Legacy, LogSource);
                        return ResultOk;
                    }
                }

                return ResultOk;
            }
            catch (Exception ex)
            {
                logger.Log("Exception GetErrorStatus(): " + ex.Message, TerminalMode.Custom, LogSource);

                return ResultException;
            }
        }
    }
}
