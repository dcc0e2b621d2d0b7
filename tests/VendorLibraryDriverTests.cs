using System.IO;
using System.Linq;
using FiscalBatchProcessing;
using Xunit;
using static Tests.FiscalBatchProcessingTests;

namespace Tests
{
    /// <summary>
    /// The drivers on managed vendor libraries (Euro_eKasa, Nixdorf_eKasa, Kube) over their
    /// stand-ins (stubs/), run behind the expiry check as BatchHost runs them. Each stand-in keeps
    /// its device in a file in the working folder, new for each test.
    /// </summary>
    public class VendorLibraryDriverTests : InNewWorkingFolder
    {
        private static Run Script(enm_FiskalModel model, params string[] records)
        {
            string[] config = model == enm_FiskalModel.Euro_eKasa ? new[] { "CommunicationPort = COM1", "CashRegisterType = 1" }
                : model == enm_FiskalModel.KUBE ? new[] { "CommunicationPort = 127.0.0.1:9100" }
                : new string[0];
            return RunScript(model, config, records);
        }

        /// <summary>The cash in the drawer, in currency units.</summary>
        private static decimal Drawer(enm_FiskalModel model)
        {
            switch (model)
            {
                case enm_FiskalModel.Euro_eKasa: return Elcom.ElcommLib.Register.CashInDrawer;
                case enm_FiskalModel.Nixdorf_eKasa: return FMSK.Device.CashInDrawer / 100m;
                default: return Custom.CeFCom.Device.CashInDrawer / 100m;
            }
        }

        /// <summary>The day's sales, in currency units.</summary>
        private static decimal DaySales(enm_FiskalModel model)
        {
            switch (model)
            {
                case enm_FiskalModel.Euro_eKasa: return Elcom.ElcommLib.Register.DaySales;
                case enm_FiskalModel.Nixdorf_eKasa: return FMSK.Device.DaySales / 100m;
                default: return Custom.CeFCom.Device.DaySales / 100m;
            }
        }

        private static int Closures(enm_FiskalModel model)
        {
            switch (model)
            {
                case enm_FiskalModel.Euro_eKasa: return Elcom.ElcommLib.Register.Closures;
                case enm_FiskalModel.Nixdorf_eKasa: return FMSK.Device.Closures;
                default: return Custom.CeFCom.Device.Closures;
            }
        }

        private static string Log(Run run)
        {
            string folder = TestSupport.Field<string>(run.Device.Connection, "gs_logFolderPath");
            return string.Concat(Directory.GetFiles(folder, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));
        }

        [Theory]
        [InlineData(enm_FiskalModel.Euro_eKasa)]
        [InlineData(enm_FiskalModel.Nixdorf_eKasa)]
        [InlineData(enm_FiskalModel.KUBE)]
        public void CashInReachesTheDeviceAndComesBack(enm_FiskalModel model)
        {
            Run run = Script(model, CashIn, Amount, End);
            Assert.Equal(0, run.Result);
            Assert.Equal(12.5m, Drawer(model));
            if (model == enm_FiskalModel.Nixdorf_eKasa)
            {
                // The closed receipt as the printer gives it back: its number and amount.
                Assert.Equal(FMSK.Device.Documents.ToString("0000") + "|12.50", run.Uid);
            }
            if (model == enm_FiskalModel.KUBE)
            {
                // The printer answers the cash-in with the drawer's cash, which the driver logs.
                Assert.Contains("Prijatá odpoveď zo zariadenia. (" + Custom.CeFCom.Device.CashInDrawer.ToString("000000000") + ")", Log(run));
            }
        }

        [Theory]
        [InlineData(enm_FiskalModel.Euro_eKasa)]
        [InlineData(enm_FiskalModel.Nixdorf_eKasa)]
        [InlineData(enm_FiskalModel.KUBE)]
        public void DailyClosureIsCountedByTheDevice(enm_FiskalModel model)
        {
            Run run = Script(model, "EOD\tZ");
            Assert.Equal(0, run.Result);
            Assert.Equal(1, Closures(model));
            if (model == enm_FiskalModel.KUBE)
            {
                Assert.Contains("Prijatá odpoveď zo zariadenia. (0001)", Log(run));
            }
        }

        /// <summary>
        /// The sale script (two lines, a discount on the second, 1.00 by card and 5.00 in cash): the
        /// device books a sale of 2.00 and keeps the cash less the 4.00 change.
        /// </summary>
        [Theory]
        [InlineData(enm_FiskalModel.Euro_eKasa)]
        [InlineData(enm_FiskalModel.Nixdorf_eKasa)]
        [InlineData(enm_FiskalModel.KUBE)]
        public void SaleIsBookedByTheDevice(enm_FiskalModel model)
        {
            Run run = Script(model, SaleScript);
            Assert.Equal(0, run.Result);
            Assert.Equal(2.00m, DaySales(model));
            Assert.Equal(1.00m, Drawer(model));
        }

        /// <summary>
        /// An invoice payment of 50.00 and a return of 1.20, both in cash, on Euro_eKasa: the register
        /// books each as what it is, no sale, and the drawer keeps the difference.
        /// </summary>
        [Fact]
        public void InvoicePaymentAndReturnAreBookedByTheRegister()
        {
            Assert.Equal(0, Script(enm_FiskalModel.Euro_eKasa, InvoiceScript).Result);
            Assert.Equal(0, Script(enm_FiskalModel.Euro_eKasa, ReturnScript).Result);
            Assert.Equal(50.00m, Elcom.ElcommLib.Register.DayInvoices);
            Assert.Equal(1.20m, Elcom.ElcommLib.Register.DayRefunds);
            Assert.Equal(0m, Elcom.ElcommLib.Register.DaySales);
            Assert.Equal(48.80m, Elcom.ElcommLib.Register.CashInDrawer);
        }

        /// <summary>
        /// Two runs as BatchHost makes them, each with its own CCommLib and, in between, another
        /// register in memory: the cash-out finds the cash the cash-in left in the register, and the
        /// closure closes the day of both receipts.
        /// </summary>
        [Fact]
        public void CashOutInTheNextRunFindsTheCashIn()
        {
            Assert.Equal(0, Script(enm_FiskalModel.Euro_eKasa, CashIn, Amount, End).Result);
            InAnotherFolder(() => Script(enm_FiskalModel.Euro_eKasa, "EOD\tX"));
            Assert.Equal(0, Script(enm_FiskalModel.Euro_eKasa, CashOut, Amount, End).Result);
            Assert.Equal(2, Elcom.ElcommLib.Register.Receipts);
            Assert.Equal(0m, Elcom.ElcommLib.Register.CashInDrawer);
            Assert.Equal(0, Script(enm_FiskalModel.Euro_eKasa, "EOD\tZ").Result);
            Assert.Equal(0, Elcom.ElcommLib.Register.Receipts);
            Assert.Equal(1, Elcom.ElcommLib.Register.Closures);
        }

        /// <summary>A cash-out of more than the drawer holds: the device refuses it, the driver logs its code and text.</summary>
        [Theory]
        [InlineData(enm_FiskalModel.Euro_eKasa, "ReceiptCommand() Error: NotEnoughCash - Not enough cash in the drawer !")]
        [InlineData(enm_FiskalModel.Nixdorf_eKasa, "Error: ResultCode: 111 ResultCodeExtended: 0 ErrorString: 'Not enough cash in the drawer'")]
        [InlineData(enm_FiskalModel.KUBE, "(ERR136) ... The available cash is not enough for the requested operation.")]
        public void DeviceErrorComesBackWithCodeAndText(enm_FiskalModel model, string logged)
        {
            Run run = Script(model, CashOut, "PRC\t9999999.000\t1\t", End);
            Assert.Equal(-1, run.Result);
            Assert.Contains(logged, Log(run));
        }
    }
}
