using System.IO;
using System.Linq;
using FiscalBatchProcessing;
using Xunit;
using static Tests.FiscalBatchProcessingTests;

namespace Tests
{
    /// <summary>
    /// The drivers on managed vendor libraries (Euro_eKasa, Nixdorf_eKasa, Kube) over their
    /// stand-ins (stubs/), run behind the expiry check as BatchHost runs them. Elcomm keeps its
    /// register in the CCommLib the driver holds; FiscalPrinterSK and CeFCom keep the printer beyond
    /// the object the driver makes on each connection, so their counters are read before and after.
    /// </summary>
    public class VendorLibraryDriverTests
    {
        private static Run Script(enm_FiskalModel model, params string[] records)
        {
            string[] config = model == enm_FiskalModel.Euro_eKasa ? new[] { "CommunicationPort = COM1", "CashRegisterType = 1" }
                : model == enm_FiskalModel.KUBE ? new[] { "CommunicationPort = 127.0.0.1:9100" }
                : new string[0];
            return RunScript(model, config, records);
        }

        private static Elcom.ElcommLib.CCommLib Register(Run run)
        {
            return TestSupport.Field<Elcom.ElcommLib.CCommLib>(TestSupport.Field<object>(run.Device, "m_fiscalPrinter"), "commLib");
        }

        /// <summary>The cash in the drawer, in currency units; a new register (no run yet) holds none.</summary>
        private static decimal Drawer(enm_FiskalModel model, Run run)
        {
            switch (model)
            {
                case enm_FiskalModel.Euro_eKasa: return run == null ? 0m : Register(run).CashInDrawer;
                case enm_FiskalModel.Nixdorf_eKasa: return FMSK.Device.CashInDrawer / 100m;
                default: return Custom.CeFCom.Device.CashInDrawer / 100m;
            }
        }

        private static int Closures(enm_FiskalModel model, Run run)
        {
            switch (model)
            {
                case enm_FiskalModel.Euro_eKasa: return run == null ? 0 : Register(run).Closures;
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
            decimal before = Drawer(model, null);
            Run run = Script(model, CashIn, Amount, End);
            Assert.Equal(0, run.Result);
            Assert.Equal(before + 12.5m, Drawer(model, run));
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
            int before = Closures(model, null);
            Run run = Script(model, "EOD\tZ");
            Assert.Equal(0, run.Result);
            Assert.Equal(before + 1, Closures(model, run));
            if (model == enm_FiskalModel.KUBE)
            {
                Assert.Contains("Prijatá odpoveď zo zariadenia. (" + (before + 1).ToString("0000") + ")", Log(run));
            }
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
