using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using FiscalBatchProcessing;

namespace FiscalPrinter
{
    /// <summary>
    /// The software printer (model Printer): no device, each document it is asked to print is
    /// written into the receipt store, which the response then returns. The operations follow the
    /// drivers' mapping: BeginCashIn/BeginCashOut begin a cash-in/cash-out, BeginSaleReceipt(2)
    /// a sale/return, SaleItem, AdjustItem and Payment add items, adjustments
    /// and payments, PrintRecCash the cash amount, EndFiscalReceipt ends the document, PrintDailyReport
    /// and PrintDateRangeReport print the closures. Amounts in int arrive in thousandths.
    /// With the EET component (a "Component = EET" line) each sale or return it ends is registered
    /// through SalesRegistrationClient, set up from the EET_ lines at Open. Every registered or
    /// failed sale is written to FiscalBatchProcessing.eet beside the program, one line a sale:
    /// number, date, total, BKP, PKP, FIK (empty while it waits), error code and text.
    /// </summary>
    internal class ReceiptPrinter : FiscalDeviceAdapter.IFiscalDevice
    {
        private const int ResultOk = 0;
        private const int ResultBadParameter = -1;
        private const int ResultNotSupported = -2;
        private const int ResultNoDocument = -3;
        private const int ResultEetError = -4;

        private const string LogSource = "Printer";

        private readonly Logger logger;
        private readonly ReceiptBuilder store;
        private int deviceNumber;
        private bool documentOpen;
        private bool saleOpen;
        private SalesRegistrationClient eet;
        private string eetError = string.Empty;
        private readonly string eetFile = Path.ChangeExtension(typeof(ReceiptPrinter).Assembly.Location, ".eet");

        public ReceiptPrinter(Logger logger, ReceiptBuilder store)
        {
            this.logger = logger;
            this.store = store;
        }

        public int GetCountDailyReport() { return deviceNumber; }
        public void SetCountDailyReport(int j) { deviceNumber = j; }
        public int GetStatus() { return ResultOk; }
        public bool GetIsOpen() { return documentOpen; }
        public DateTime GetDeviceTime() { return DateTime.Now; }
        public int ReadStatus() { return ResultOk; }

        public void ReadErrorText(int Code, out string Message)
        {
            switch (Code)
            {
                case ResultOk: Message = "OK"; break;
                case ResultBadParameter: Message = "Nesprávny vstupný parameter !"; break;
                case ResultNotSupported: Message = "Funkcia nie je podporovaná !"; break;
                case ResultNoDocument: Message = "Doklad nie je otvorený !"; break;
                case ResultEetError: Message = eetError; break;
                default: Message = Code.ToString() + ": Unknown error !"; break;
            }
        }

        public int ReadDateTime(byte dateType, out DateTime aDateTime)
        {
            aDateTime = DateTime.Now;
            return ResultOk;
        }

        /// <summary>
        /// Without the EET component nothing is set up. With it, the EET_ lines give the
        /// parameters of Inicializovať (EET_DIC, EET_Prevadzka, EET_Pokladna, EET_Certifikat:
        /// the serial number; EET_RezimBezny and EET_Produkcny "on" by default, EET_Overenie
        /// "off"; EET_Timeout in ms) and EET_Server the address the requests go to instead of the
        /// EET's own.
        /// </summary>
        public int Open(List<string> configuration)
        {
            eet = null;
            if (!configuration.Any(line => line.IndexOf("Component = ", StringComparison.Ordinal) != -1 && line.IndexOf("EET", StringComparison.Ordinal) != -1))
            {
                return ResultOk;
            }
            EetRegisterRequest.ServerAddress = Setting(configuration, "EET_Server", string.Empty);
            int timeout;
            int.TryParse(Setting(configuration, "EET_Timeout", "5000"), out timeout);
            eet = new SalesRegistrationClient();
            if (!eet.Inicializovať(Setting(configuration, "EET_RezimBezny", "on") == "on", Setting(configuration, "EET_Produkcny", "on") == "on", Setting(configuration, "EET_Overenie", "off") == "on",
                Setting(configuration, "EET_DIC", string.Empty), Setting(configuration, "EET_Prevadzka", string.Empty), Setting(configuration, "EET_Pokladna", string.Empty), Setting(configuration, "EET_Certifikat", string.Empty), timeout))
            {
                eetError = eet.Vrátiť_ChybaPopis();
                logger.Log("EET: " + eet.Vrátiť_ChybaKód() + " " + eetError, TerminalMode.Standard, LogSource);
                eet = null;
                return ResultEetError;
            }
            return ResultOk;
        }

        public int Close() { return ResultOk; }

        public int GetDailyBalanceRequired(out bool required)
        {
            required = false;
            return ResultOk;
        }

        public int BeginSaleReceipt(string Code) { return Begin("Pokladničný doklad", Code, true); }
        public int BeginReturn(string Code) { return Begin("Vrátenie", Code, true); }
        public int BeginCashIn(string Code) { return Begin("Vklad", Code); }
        public int BeginCashOut(string Code) { return Begin("Výber", Code); }
        public int BeginSimpleInvoice(string Code) { return Begin("Úhrada faktúry", Code); }
        public int BeginNonFiscal() { return Begin("Nefiškálny doklad", string.Empty); }

        public int SaleItem(int itemType, string name, int price, int quantity, int vatId, int unitPrice, string unitName, string text1, string text2, string eKasaItemType = "", string reference = "")
        {
            if (!documentOpen) return ResultNoDocument;
            store.AddItem(itemType, name, price, quantity, vatId, unitPrice, unitName, text1, text2, eKasaItemType, reference);
            return ResultOk;
        }

        public int AdjustItem(int adjustmentType, string name, int amount, int vatId, string text1, string text2)
        {
            if (!documentOpen) return ResultNoDocument;
            store.AddAdjustmentItem(adjustmentType, name, amount, vatId, text1, text2);
            return ResultOk;
        }

        public int Payment(int total, int amount, int paymentType, string name, string text1, string text2)
        {
            if (!documentOpen) return ResultNoDocument;
            store.AddPayment(total, amount, paymentType, name, text1, text2);
            return ResultOk;
        }

        /// <summary>
        /// The amount of a cash-in or cash-out, in currency units, kept as its payment and total.
        /// </summary>
        public int PrintRecCash(decimal amount, int paymentType, string text)
        {
            if (!documentOpen) return ResultNoDocument;
            store.AddPayment(amount, amount, paymentType, store.Details.StoreName, text, string.Empty);
            return ResultOk;
        }

        public int PrintRecMessage(int messageType, string message)
        {
            if (!documentOpen) return ResultNoDocument;
            store.Details.Memo = string.IsNullOrEmpty(store.Details.Memo) ? message : store.Details.Memo + Environment.NewLine + message;
            return ResultOk;
        }

        public int PrintNormal(string text) { return PrintRecMessage(0, text); }

        /// <summary>
        /// Ends the open document. A software printer gives no UID, OKP or QR code. With EET a sale
        /// is registered and gets its FIK, PKP and BKP; one that fails keeps its PKP and BKP and
        /// waits in the file for the EET script.
        /// </summary>
        public int EndFiscalReceipt(bool print, out string uid, out string okp, out string qr)
        {
            uid = string.Empty;
            okp = string.Empty;
            qr = string.Empty;
            if (!documentOpen) return ResultNoDocument;
            documentOpen = false;
            logger.Log("EndFiscalReceipt()", TerminalMode.Extended, LogSource);
            if (saleOpen && eet != null)
            {
                // The lines as the drivers book them: a return's (type 3) negative, each less its
                // discounts (adjustment type 1) and plus its surcharges.
                decimal total = store.Details.Items.Sum(item => (item.ItemId == 3 ? -1 : 1)
                    * (item.UnitPrice - item.Adjustments.Sum(adjustment => adjustment.ItemId == 1 ? adjustment.Amount : -adjustment.Amount)));
                string[] sale = Register(true, new[] { store.Details.StoreAddress, FormatDate(store.Details.IssuedAt), total.ToString("0.00", CultureInfo.InvariantCulture) });
                store.Details.Footer.Phone = sale[5];
                store.Details.Footer.Website = sale[4];
                store.Details.Footer.Header = sale[3];
                File.AppendAllText(eetFile, string.Join("\t", sale) + Environment.NewLine);
            }
            return ResultOk;
        }

        public int EndNonFiscal(bool print) { return EndFiscalReceipt(print, out _, out _, out _); }

        public int PrintFooterLines()
        {
            if (!documentOpen) return ResultNoDocument;
            store.Details = new ReceiptBuilder.ReceiptData();
            documentOpen = false;
            return ResultOk;
        }

        /// <summary>
        /// "Z" prints the daily closure and "X" the overview closure.
        /// </summary>
        public int PrintDailyReport(string reportType)
        {
            if (reportType != "Z" && reportType != "X") return ResultBadParameter;
            Begin(reportType == "Z" ? "Denná uzávierka" : "Prehľadová uzávierka", string.Empty);
            documentOpen = false;
            return ResultOk;
        }

        /// <summary>
        /// "S" prints the summary interval closure and "P" the one with its breakdown.
        /// </summary>
        public int PrintDateRangeReport(DateTime date1, DateTime date2, string reportType)
        {
            if (reportType != "S" && reportType != "P") return ResultBadParameter;
            Begin("Intervalová uzávierka", date1.ToString("dd.MM.yyyy") + " - " + date2.ToString("dd.MM.yyyy"));
            documentOpen = false;
            return ResultOk;
        }

        /// <summary>
        /// With EET: RepeatedEvidenceReceipts sends the waiting sales again (not as first sending)
        /// and fails with the last EET error while any still waits; EvidenceIntervalReport
        /// ("ddMMyyyy\tddMMyyyy") prints the registered sales of each day in the interval.
        /// </summary>
        public int RunSpecialFeature(FiscalBatchProcessing.enmSpecialFeature Feature, string Parameter, out string Result)
        {
            Result = string.Empty;
            if (eet == null) return ResultNotSupported;
            List<string[]> sales = File.Exists(eetFile) ? File.ReadAllLines(eetFile).Select(line => line.Split('\t')).ToList() : new List<string[]>();
            switch (Feature)
            {
                case enmSpecialFeature.RepeatedEvidenceReceipts:
                    sales = sales.Select(sale => sale[5].Length == 0 ? Register(false, sale) : sale).ToList();
                    File.WriteAllLines(eetFile, sales.Select(sale => string.Join("\t", sale)));
                    string[] waiting = sales.LastOrDefault(sale => sale[5].Length == 0);
                    eetError = waiting == null ? string.Empty : waiting[7];
                    return waiting == null ? ResultOk : ResultEetError;
                case enmSpecialFeature.EvidenceIntervalReport:
                    string[] dates = Parameter.Split('\t');
                    DateTime from, to;
                    if (dates.Length != 2
                        || !System.DateTime.TryParseExact(dates[0], "ddMMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out from)
                        || !System.DateTime.TryParseExact(dates[1], "ddMMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out to))
                    {
                        return ResultBadParameter;
                    }
                    var days = new SortedDictionary<DateTime, clsDay>();
                    foreach (string[] sale in sales.Where(sale => sale[5].Length != 0))
                    {
                        DateTime date = ParseDate(sale[1]).Date;
                        if (date < from || date > to) continue;
                        clsDay day;
                        if (!days.TryGetValue(date, out day))
                        {
                            days[date] = day = new clsDay { eet_DátumPrijatiaTržby = date };
                        }
                        day.eet_CelkováČiastkaTržby += decimal.Parse(sale[2], CultureInfo.InvariantCulture);
                        day.eet_CelkovýPočetÚčteniek++;
                    }
                    Begin("Intervalová uzávierka EET", from.ToString("dd.MM.yyyy") + " - " + to.ToString("dd.MM.yyyy"));
                    documentOpen = false;
                    store.Details.Memo = string.Join(Environment.NewLine, days.Values.Select(day => string.Format(CultureInfo.InvariantCulture, "{0:dd.MM.yyyy} {1} {2:0.00}", day.eet_DátumPrijatiaTržby, day.eet_CelkovýPočetÚčteniek, day.eet_CelkováČiastkaTržby)));
                    return ResultOk;
            }
            return ResultNotSupported;
        }

        public int AdjustTotal(FiscalBatchProcessing.enmAdjustmentType type, decimal sum, string name, decimal? m3Sum = null, decimal? m2Sum = null, decimal? m1Sum = null, decimal? f1Sum = null, decimal? f2Sum = null) { return ResultNotSupported; }
        public int ReceiptRoundingCash(int total, int rounding, string text) { return ResultNotSupported; }
        public int PrintCopy(string copyType, int copyFrom, int copyTo) { return ResultNotSupported; }
        public int ResetDevice() { return ResultOk; }
        public int PrintHeaderLines() { return ResultOk; }
        public int ClearDisplay(int display) { return ResultOk; }
        public int DisplayTextAt(int row, int column, string text) { return ResultOk; }
        public int MapPaymentType(string paymentName) { return ResultOk; }
        public int OpenDrawer(int drawer) { return ResultOk; }

        /// <summary>
        /// Starts a new document in the store: its title, its id and the time it was printed.
        /// </summary>
        private int Begin(string title, string id, bool sale = false)
        {
            logger.Log("Begin(\"" + title + "\", \"" + id + "\")", TerminalMode.Extended, LogSource);
            store.Details = new ReceiptBuilder.ReceiptData { StoreName = title, StoreAddress = id, IssuedAt = DateTime.Now };
            documentOpen = true;
            saleOpen = sale;
            return ResultOk;
        }

        /// <summary>
        /// Registers a sale (number, date, total) with EET and returns its line of the file: the
        /// three, then BKP, PKP, FIK, error code and text.
        /// </summary>
        private string[] Register(bool first, string[] sale)
        {
            string protocol;
            eet.EvidovaťTržbu_Neplátca(first, sale[0], ParseDate(sale[1]), double.Parse(sale[2], CultureInfo.InvariantCulture), out protocol);
            eetError = eet.Vrátiť_ChybaPopis();
            logger.Log("EET " + sale[0] + ": " + eet.Vrátiť_ChybaKód() + " " + eetError + " FIK " + eet.Vrátiť_FIK(), TerminalMode.Standard, LogSource);
            return new[] { sale[0], sale[1], sale[2], eet.Vrátiť_BKP(), eet.Vrátiť_PKP(), eet.Vrátiť_FIK(), eet.Vrátiť_ChybaKód().ToString(CultureInfo.InvariantCulture), eetError.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ') };
        }

        private static string Setting(List<string> lines, string name, string value)
        {
            string line = lines.LastOrDefault(l => l.StartsWith(name + " = ", StringComparison.Ordinal));
            return line == null ? value : line.Substring(name.Length + 3);
        }

        private static string FormatDate(DateTime date)
        {
            return date.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
        }

        private static DateTime ParseDate(string text)
        {
            return System.DateTime.ParseExact(text, "yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
        }
    }
}
