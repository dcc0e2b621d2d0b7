/*
 * Stands in for a fiscal printer behind the FiscalDeviceAdapter.IFiscalDevice interface without
 * talking to any device. Most calls return status 0 at once. Item, discount, total-adjustment,
 * payment, rounding and daily-report calls also show a blocking Windows Forms message box with a
 * label and one of their arguments. The only state is the daily report count, which the setter
 * stores and the getter returns. Clock reads give the local system time, and no call depends on
 * Open having run first.
 */
using FiscalPrinter;

namespace Receipts {
    class FiscalPrinterDriver : FiscalDeviceAdapter.IFiscalDevice
    {
        private const int addStatusOk = 0x00;             // nastavit, ak nie je chyba
        private const int addStatusErrUnknown = -0x01;
        /// <summary>
        /// Returned only by MapPaymentType; this is 20 in decimal.
        /// </summary>
        private const int addStatusErrOK = 0x14;

        /// <summary>
        /// Holds whatever was last passed to SetCountDailyReport; it starts at 0 and is never
        /// validated.
        /// </summary>
        private int anStatus;

        public int GetCountDailyReport()
        {
            return anStatus;
        }

        public void SetCountDailyReport(int value)
        {
            anStatus = value;
        }

        public int Close()
        {
            return addStatusOk;
        }

        /// <summary>
        /// The configuration list is never read, so its contents, and even null, have no effect.
        /// </summary>
        public int Open(System.Collections.Generic.List<string> configuration)
        {
            return addStatusOk;
        }

        /// <summary>
        /// Always reports that no daily balance is needed, so callers that check this flag never
        /// get told to run one.
        /// </summary>
        public int GetDailyBalanceRequired(out bool required)
        {
            required = false;
            return addStatusOk;
        }

        public int BeginSaleReceipt(string psDocumentId)
        {
            return addStatusOk;
        }

        public int BeginReturn(string psDocumentId)
        {
            // Shares the behaviour of BeginSaleReceipt, so both open calls always succeed
            // whatever document id is given.
            return BeginSaleReceipt(psDocumentId);
        }

        public int PrintRecMessage(int nMessageType, string psMessage)
        {
            return addStatusOk;
        }

        /// <summary>
        /// MessageBox.Show is modal, so each item halts the calling thread until the box is closed;
        /// price, quantity, VAT and the other arguments are ignored.
        /// </summary>
        public int SaleItem(int nItemType, string psName, int nPrice, int nQuantity, int nVatId, int nUnitPrice, string psUnitName, string psText1, string psText2, string psEKasaItemType, string psReference)
        {
            System.Windows.Forms.MessageBox.Show("Položka: " + psName);
            return addStatusOk;
        }

        public int AdjustItem(int nAdjustmentType, string psName, int nAmount, int nVatId, string psText1, string psText2)
        {
            System.Windows.Forms.MessageBox.Show("Zľava: " + psName);
            return addStatusOk;
        }

        /// <summary>
        /// Only the description is shown; the adjustment value and the optional per-rate totals,
        /// null by default, are never read.
        /// </summary>
        public int AdjustTotal(FiscalBatchProcessing.enmAdjustmentType AdjustType, decimal AdjustValue, string AdjustDescription, decimal? amTotalPosAmount = null, decimal? amTotalZeroAmount = null, decimal? amTotalFirstAmount = null, decimal? amTotalSecondAmount = null, decimal? amTotalThirdAmount = null)
        {
            System.Windows.Forms.MessageBox.Show("AdjustTotal: " + AdjustDescription);
            return addStatusOk;
        }

        /// <summary>
        /// Only the payment name is shown; total, amount and payment type play no part in the
        /// result.
        /// </summary>
        public int Payment(int nTotal, int nAmount, int nPaymentType, string psName, string psText1, string psText2)
        {
            System.Windows.Forms.MessageBox.Show("Platidlo: " + psName);
            return addStatusOk;
        }

        public int ReceiptRoundingCash(int nTotal, int nRounding, string psText)
        {
            // Integer division: the rounding is divided by 1000 and truncated, so 2500 shows
            // as 2 and values below 1000 show as 0.
            System.Windows.Forms.MessageBox.Show("Zaokrúhlenie: " + (nRounding/1000).ToString());
            return addStatusOk;
        }

        public int EndFiscalReceipt(bool bPrint, out string psUid, out string psOkp, out string psQr)
        {
            // All three outputs are empty strings, so code that needs a UID, OKP or QR code gets
            // nothing to check.
            psUid = string.Empty;
            psOkp = string.Empty;
            psQr = string.Empty;
            return addStatusOk;
        }

        /// <summary>
        /// Shows the same text for every report type and leaves the stored daily report count
        /// unchanged.
        /// </summary>
        public int PrintDailyReport(string psReportType)
        {
            System.Windows.Forms.MessageBox.Show("EndOfDay");
            return addStatusOk;
        }

        public int BeginNonFiscal()
        {
            return addStatusOk;
        }

        public int PrintHeaderLines()
        {
            return addStatusOk;
        }

        public int PrintNormal(string psText)
        {
            return addStatusOk;
        }

        public int PrintFooterLines()
        {
            return addStatusOk;
        }

        public int EndNonFiscal(bool bPrint)
        {
            return addStatusOk;
        }

        public int GetStatus()
        {
            return addStatusOk;
        }

        /// <summary>
        /// Returns true even before Open or after Close, since no open state is kept.
        /// </summary>
        public bool GetIsOpen()
        {
            return true;
        }

        /// <summary>
        /// Uses the local machine clock.
        /// </summary>
        public System.DateTime GetDeviceTime()
        {
            return System.DateTime.Now;
        }

        public void ReadErrorText(int nErrorCode, out string psErrorText)
        {
            // Maps 0 to "OK" and any other code to its decimal value plus a fixed suffix; for
            // example the 0x14 from MapPaymentType becomes "20: Unknown error !".
            psErrorText = (nErrorCode == addStatusOk) ? "OK" : nErrorCode.ToString() + ": Unknown error !";
        }

        public int ReadStatus()
        {
            return addStatusOk;
        }

        /// <summary>
        /// The date type is ignored; every kind of date read returns the current local time.
        /// </summary>
        public int ReadDateTime(byte nDateType, out System.DateTime dtResult)
        {
            dtResult = System.DateTime.Now;
            return addStatusOk;
        }

        public int BeginCashIn(string psDocumentId)
        {
            return addStatusOk;
        }

        public int BeginCashOut(string psDocumentId)
        {
            return addStatusOk;
        }

        public int BeginSimpleInvoice(string psDocumentId)
        {
            return addStatusOk;
        }

        public int PrintRecCash(decimal nCashValue, int nPayType, string psCommentary)
        {
            return addStatusOk;
        }

        public int PrintCopy(string psCopyType, int nCopyFrom, int nCopyTo)
        {
            return addStatusOk;
        }

        public int PrintDateRangeReport(System.DateTime dtFrom, System.DateTime dtTo, string psReportType)
        {
            return addStatusOk;
        }

        public int ResetDevice()
        {
            return addStatusOk;
        }

        public int ClearDisplay(int nDisplay)
        {
            return addStatusOk;
        }

        public int DisplayTextAt(int nRow, int nColumn, string psText)
        {
            return addStatusOk;
        }

        public int OpenDrawer(int nDrawer)
        {
            return addStatusOk;
        }

        /// <summary>
        /// Every feature gives an empty result string whatever the parameter.
        /// </summary>
        public int RunSpecialFeature(FiscalBatchProcessing.enmSpecialFeature eFeature, string psParameter, out string psResult)
        {
            psResult = string.Empty;
            return addStatusOk;
        }

        /// <summary>
        /// The payment name is ignored and the return is always 20, not 0, so a caller that treats
        /// only 0 as success will see every mapping as a non-zero status.
        /// </summary>
        public int MapPaymentType(string psPaymentName)
        {
            return addStatusErrOK;
        }
    }
}
