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

        private static decimal EuroCashIn()
        {
            var value = new StringBuilder(256);
            Assert.Equal(1, ECR_Action("FISCAL_INFO", 0));
            ECR_HeadRemoveAll();
            ECR_HeadAdd("Cash_In");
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

        [Fact]
        public void EuroCashInReachesTheRegister()
        {
            Run run = RunScript(enm_FiskalModel.Euro, EuroConfig, CashIn, Amount, End);
            Assert.Equal(0, run.Result);
            Assert.Equal(12.5m, EuroCashIn());
        }

        [Fact]
        public void EuroDailyClosureIsCountedAndReadBack()
        {
            Run run = RunScript(enm_FiskalModel.Euro, EuroConfig, "EOD\tZ");
            Assert.Equal(0, run.Result);
            // Port is the closure count the driver read on opening, before the closure.
            int before = run.Device.Port;
            string count;
            Assert.Equal(0, run.Device.RunSpecialFeature(enmSpecialFeature.GetCountDailyReport, string.Empty, out count));
            Assert.Equal((before + 1).ToString(), count);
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
