using System;
using System.Collections.Generic;

namespace FiscalPrinter
{
    /// <summary>
    /// The software printer (model Printer): no device, each document it is asked to print is
    /// written into the receipt store, which the response then returns. The operations follow the
    /// drivers' mapping: ReadItemByCode/ReadText begin a cash-in/cash-out, OpenOnlineSession(2)
    /// a sale/return, SendPluRecord, SendPluNumber and SendDepartmentPrice add items, adjustments
    /// and payments, SellItem the cash amount, ReadVersionInfo ends the document, PrintDailyReport
    /// and PrintDateRangeReport print the closures. Amounts in int arrive in thousandths.
    /// </summary>
    internal class ReceiptPrinter : FiscalDeviceAdapter.IFiscalDevice
    {
        private const int ResultOk = 0;
        private const int ResultBadParameter = -1;
        private const int ResultNotSupported = -2;
        private const int ResultNoDocument = -3;

        private const string LogSource = "Printer";

        private readonly Logger logger;
        private readonly ReceiptBuilder store;
        private int deviceNumber;
        private bool documentOpen;

        public ReceiptPrinter(Logger logger, ReceiptBuilder store)
        {
            this.logger = logger;
            this.store = store;
        }

        public int GetDeviceNumber() { return deviceNumber; }
        public void SetDeviceNumber(int j) { deviceNumber = j; }
        public int GetStatus() { return ResultOk; }
        public bool GetIsOpen() { return documentOpen; }
        public DateTime GetDeviceTime() { return DateTime.Now; }
        public int GetVersion() { return ResultOk; }

        public void ReadErrorText(int Code, out string Message)
        {
            switch (Code)
            {
                case ResultOk: Message = "OK"; break;
                case ResultBadParameter: Message = "Nesprávny vstupný parameter !"; break;
                case ResultNotSupported: Message = "Funkcia nie je podporovaná !"; break;
                case ResultNoDocument: Message = "Doklad nie je otvorený !"; break;
                default: Message = Code.ToString() + ": Unknown error !"; break;
            }
        }

        public int ReadDateTime(byte secondType, out DateTime aDateTime)
        {
            aDateTime = DateTime.Now;
            return ResultOk;
        }

        public int Connect2(List<string> Message) { return ResultOk; }
        public int Disconnect2() { return ResultOk; }

        public int GetDeviceFlag(out bool AvailabilityPresent)
        {
            AvailabilityPresent = false;
            return ResultOk;
        }

        public int OpenOnlineSession(string Code) { return Begin("Pokladničný doklad", Code); }
        public int OpenOnlineSession2(string Code) { return Begin("Vrátenie", Code); }
        public int ReadItemByCode(string Code) { return Begin("Vklad", Code); }
        public int ReadText(string Code) { return Begin("Výber", Code); }
        public int CloseOnlineSession(string Code) { return Begin("Úhrada faktúry", Code); }
        public int EndReceipt() { return Begin("Nefiškálny doklad", string.Empty); }

        public int SendPluRecord(int PaymentMethod, string Quantity, int DepartmentNumber, int VatCode, int PriceCalcMethod, int PriceType, string Name, string Price, string Typed, string ProdCode = "", string Barcode = "")
        {
            if (!documentOpen) return ResultNoDocument;
            store.AddItem(PaymentMethod, Quantity, DepartmentNumber, VatCode, PriceCalcMethod, PriceType, Name, Price, Typed, ProdCode, Barcode);
            return ResultOk;
        }

        public int SendPluNumber(int DepartmentNumber, string Quantity, int PriceType, int PriceCalcMethod, string Name, string Code)
        {
            if (!documentOpen) return ResultNoDocument;
            store.AddAdjustmentItem(DepartmentNumber, Quantity, PriceType, PriceCalcMethod, Name, Code);
            return ResultOk;
        }

        public int SendDepartmentPrice(int decimalDelimitersInQuantity, int qty, int batchNumber, string producer, string productName, string KTLZ)
        {
            if (!documentOpen) return ResultNoDocument;
            store.AddPayment(decimalDelimitersInQuantity, qty, batchNumber, producer, productName, KTLZ);
            return ResultOk;
        }

        /// <summary>
        /// The amount of a cash-in or cash-out, in currency units, kept as its payment.
        /// </summary>
        public int SellItem(decimal sum, int multipleDecimalDelimiters, string cashboxLogDocNumber)
        {
            if (!documentOpen) return ResultNoDocument;
            store.AddPayment(sum, 0m, multipleDecimalDelimiters, store.Details.StoreName, cashboxLogDocNumber, string.Empty);
            return ResultOk;
        }

        public int ClearSale(int PaymentType, string PaymentTypeSum)
        {
            if (!documentOpen) return ResultNoDocument;
            store.Details.Memo = string.IsNullOrEmpty(store.Details.Memo) ? PaymentTypeSum : store.Details.Memo + Environment.NewLine + PaymentTypeSum;
            return ResultOk;
        }

        public int OpenDrawer3(string X_J_Data) { return ClearSale(0, X_J_Data); }

        /// <summary>
        /// Ends the open document. A software printer gives no UID, OKP or QR code.
        /// </summary>
        public int ReadVersionInfo(bool NeedToClose, out string NumZReport, out string DateTime, out string Version)
        {
            NumZReport = string.Empty;
            DateTime = string.Empty;
            Version = string.Empty;
            if (!documentOpen) return ResultNoDocument;
            documentOpen = false;
            logger.Log("EndFiscalReceipt()", TerminalMode.Extended, LogSource);
            return ResultOk;
        }

        public int SetPrintMode(bool x) { return ReadVersionInfo(x, out _, out _, out _); }

        public int CancelReceipt()
        {
            if (!documentOpen) return ResultNoDocument;
            store.Details = new ReceiptBuilder.ReceiptData();
            documentOpen = false;
            return ResultOk;
        }

        /// <summary>
        /// "Z" prints the daily closure and "X" the overview closure.
        /// </summary>
        public int PrintDailyReport(string QR)
        {
            if (QR != "Z" && QR != "X") return ResultBadParameter;
            Begin(QR == "Z" ? "Denná uzávierka" : "Prehľadová uzávierka", string.Empty);
            documentOpen = false;
            return ResultOk;
        }

        /// <summary>
        /// "S" prints the summary interval closure and "P" the one with its breakdown.
        /// </summary>
        public int PrintDateRangeReport(DateTime date1, DateTime date2, string cashboxLogDocNumber)
        {
            if (cashboxLogDocNumber != "S" && cashboxLogDocNumber != "P") return ResultBadParameter;
            Begin("Intervalová uzávierka", date1.ToString("dd.MM.yyyy") + " - " + date2.ToString("dd.MM.yyyy"));
            documentOpen = false;
            return ResultOk;
        }

        public int ReadSpecialFeature(FiscalBatchProcessing.enmSpecialFeature Feature, string Parameter, out string Result)
        {
            Result = string.Empty;
            return ResultNotSupported;
        }

        public int AdjustTotal2(FiscalBatchProcessing.enmAdjustmentType type, decimal sum, string name, decimal? m3Sum = null, decimal? m2Sum = null, decimal? m1Sum = null, decimal? f1Sum = null, decimal? f2Sum = null) { return ResultNotSupported; }
        public int VoidItem(int DepartmentNumber, int FinDocNumber, string cashboxLogDocNumber) { return ResultNotSupported; }
        public int PayAmount(string QR, int VatCode1, int VatCode2) { return ResultNotSupported; }
        public int ResetDevice() { return ResultOk; }
        public int PrintReceipt() { return ResultOk; }
        public int SetMode(int PrintSeparator) { return ResultOk; }
        public int ReportSales(int VatCode1, int VatCode2, string Lines) { return ResultOk; }
        public int MapPaymentType(string Lines) { return ResultOk; }
        public int ReadItem(int x) { return ResultOk; }

        /// <summary>
        /// Starts a new document in the store: its title, its id and the time it was printed.
        /// </summary>
        private int Begin(string title, string id)
        {
            logger.Log("Begin(\"" + title + "\", \"" + id + "\")", TerminalMode.Extended, LogSource);
            store.Details = new ReceiptBuilder.ReceiptData { StoreName = title, StoreAddress = id, IssuedAt = DateTime.Now };
            documentOpen = true;
            return ResultOk;
        }
    }
}
