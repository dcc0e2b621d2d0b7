using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using FiscalBatchProcessing;
using Xunit;
using static Tests.FiscalBatchProcessingTests;

namespace Tests
{
    /// <summary>
    /// FiskalPRO (FisProDrv.dll) and Euro (ECR.dll) over their stand-ins, run behind the expiry
    /// check as BatchHost runs them. Each stand-in keeps its device in a file in the working
    /// folder, new for each test.
    /// </summary>
    public class FiskalProAndEuroDriverTests : InNewWorkingFolder
    {
        private static readonly string[] FiskalProConfig = { "CommunicationPort = 127.0.0.1:9100" };
        private static readonly string[] EuroConfig = { "CommunicationPort = COM1:38400", "CashRegisterType = 0" };

        [DllImport("FisProDrv.dll")]
        private static extern int fa_getJournal(char mode, int number, string file, int fileLen);

        [DllImport("ECR.dll")]
        private static extern int ECR_Action(string sAction, int iMode);

        [DllImport("ECR.dll")]
        private static extern void ECR_HeadAdd(string sHeadName);

        [DllImport("ECR.dll")]
        private static extern void ECR_HeadRemoveAll();

        [DllImport("ECR.dll")]
        private static extern int ECR_Receive();

        [DllImport("ECR.dll")]
        private static extern void ECR_DataGet(int iDataIndex, StringBuilder sData, int iLenData);

        private static string[] Journal()
        {
            string file = Path.Combine(TestSupport.NewFolder(), "journal.txt");
            Assert.Equal(0, fa_getJournal('J', 0, file, file.Length));
            return File.ReadAllLines(file);
        }

        /// <summary>The register's total of the day by its field name (Sales, Cash_In).</summary>
        private static decimal EuroDayTotal(string field)
        {
            var value = new StringBuilder(256);
            Assert.Equal(1, ECR_Action("FISCAL_INFO", 0));
            ECR_HeadRemoveAll();
            ECR_HeadAdd(field);
            Assert.Equal(1, ECR_Receive());
            ECR_DataGet(0, value, value.Capacity);
            return decimal.Parse(value.ToString(), System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void FiskalProCashInReachesTheDrawer()
        {
            Run run = RunScript(enm_FiskalModel.FiskalPRO, FiskalProConfig, CashIn, Amount, End);
            Assert.Equal(0, run.Result);
            Assert.StartsWith("CASH IN 12.50,", Journal().Last());
        }

        [Fact]
        public void FiskalProDailyClosureIsCounted()
        {
            Run run = RunScript(enm_FiskalModel.FiskalPRO, FiskalProConfig, "EOD\tZ");
            Assert.Equal(0, run.Result);
            Assert.StartsWith("Z 1,", Journal().Last());
        }

        /// <summary>
        /// Two runs as BatchHost makes them, with another device in memory in between: the cash-out
        /// finds the cash the cash-in left in the drawer, and the closure after them holds both amounts.
        /// </summary>
        [Fact]
        public void FiskalProCashOutInTheNextRunFindsTheCashIn()
        {
            Assert.Equal(0, RunScript(enm_FiskalModel.FiskalPRO, FiskalProConfig, CashIn, Amount, End).Result);
            InAnotherFolder(() => RunScript(enm_FiskalModel.FiskalPRO, FiskalProConfig, "EOD\tX"));
            Assert.Equal(0, RunScript(enm_FiskalModel.FiskalPRO, FiskalProConfig, CashOut, Amount, End).Result);
            Assert.Equal(0, RunScript(enm_FiskalModel.FiskalPRO, FiskalProConfig, "EOD\tZ").Result);
            Assert.StartsWith("Z 1, SALES 0.00, CASH IN 12.50, CASH OUT 12.50", Journal().Last());
        }

        /// <summary>
        /// Two lines, a discount on the second, card and then cash: the printer closes the receipt
        /// with the lines less the discount and the change the payments leave.
        /// </summary>
        [Fact]
        public void FiskalProSaleIsJournaledWithItsLinesDiscountAndPayments()
        {
            Assert.Equal(0, RunScript(enm_FiskalModel.FiskalPRO, FiskalProConfig, SaleScript).Result);
            Assert.Equal("SALE 2.00: Rozok 0.30, Mlieko 1.80, Zlava -0.10; Karta 1.00, Hotovost 5.00; CHANGE 4.00", Journal().Last());
        }

        [Fact]
        public void FiskalProSaleAfterACashInInOneScriptIsJournaledWhole()
        {
            Assert.Equal(0, RunScript(enm_FiskalModel.FiskalPRO, FiskalProConfig, new[] { CashIn, Amount, End }.Concat(SaleScript).ToArray()).Result);
            Assert.Equal("SALE 2.00: Rozok 0.30, Mlieko 1.80, Zlava -0.10; Karta 1.00, Hotovost 5.00; CHANGE 4.00", Journal().Last());
        }

        /// <summary>
        /// A return (a refund receipt of negative lines) and an invoice payment, each in its run, and
        /// the day's closure after them: the day's sales are the invoice less the return.
        /// </summary>
        [Fact]
        public void FiskalProReturnAndInvoicePaymentCloseInTheDay()
        {
            Assert.Equal(0, RunScript(enm_FiskalModel.FiskalPRO, FiskalProConfig, ReturnScript).Result);
            Assert.Equal(0, RunScript(enm_FiskalModel.FiskalPRO, FiskalProConfig, InvoiceScript).Result);
            Assert.Equal(0, RunScript(enm_FiskalModel.FiskalPRO, FiskalProConfig, "EOD\tZ").Result);
            Assert.Equal(new[]
            {
                "REFUND -1.20: Mlieko -1.20; Hotovost 1.20; CHANGE 0.00",
                "INVOICE 50.00: F2024001 50.00; Hotovost 50.00; CHANGE 0.00",
                "Z 1, SALES 48.80, CASH IN 0.00, CASH OUT 0.00",
            }, Journal());
        }

        [Fact]
        public void EuroCashInReachesTheRegister()
        {
            Run run = RunScript(enm_FiskalModel.Euro, EuroConfig, CashIn, Amount, End);
            Assert.Equal(0, run.Result);
            Assert.Equal(12.5m, EuroDayTotal("Cash_In"));
        }

        [Fact]
        public void EuroDailyClosureIsCountedAndReadBack()
        {
            Run run = RunScript(enm_FiskalModel.Euro, EuroConfig, "EOD\tZ");
            Assert.Equal(0, run.Result);
            // CountDailyReport is the closure count the driver read on opening, before the closure.
            int before = run.Device.CountDailyReport;
            string count;
            Assert.Equal(0, run.Device.RunSpecialFeature(enmSpecialFeature.GetCountDailyReport, string.Empty, out count));
            Assert.Equal((before + 1).ToString(), count);
        }

        /// <summary>
        /// The sale script: the register closes the receipt at the payment that covers it and books
        /// its lines less the discount to the day.
        /// </summary>
        [Fact]
        public void EuroSaleIsBookedToTheDay()
        {
            Assert.Equal(0, RunScript(enm_FiskalModel.Euro, EuroConfig, SaleScript).Result);
            Assert.Equal(2.00m, EuroDayTotal("Sales"));
        }

        [Theory]
        [InlineData(enm_FiskalModel.FiskalPRO, 15, "Chyba platby.")]
        [InlineData(enm_FiskalModel.Euro, 8, "Not enough cash in the drawer.")]
        public void WithdrawalBeyondTheDrawerComesBackWithTheDeviceError(enm_FiskalModel model, int code, string text)
        {
            Run run = RunScript(model, model == enm_FiskalModel.Euro ? EuroConfig : FiskalProConfig, CashOut, "PRC\t1000000.000\t1\t", End);
            Assert.Equal(code, run.Result);
            Assert.Equal(text, run.Message);
        }
    }
}
