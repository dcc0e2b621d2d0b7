using System;
using System.Diagnostics;
using System.IO;
using FiscalBatchProcessing;
using Xunit;
using Run = Tests.FiscalBatchProcessingTests.Run;

namespace Tests
{
    /// <summary>
    /// The models that talk to their device directly, each job run behind the expiry check
    /// (FiscalBatchProcessingTests.RunScript) against its stand-in from stubs/, which the test
    /// starts and stops: FiskalPRO_eKasa over TCP on loopback, FT4000 and Posnet over a
    /// pseudo-terminal. The device's address reaches the driver in its CommunicationPort line.
    /// </summary>
    public class DirectDeviceDriverTests
    {
        /// <summary>A stand-in process; its first line names where it listens, later lines its state.</summary>
        private sealed class StandIn : IDisposable
        {
            private readonly Process process;
            public readonly string Address;

            public StandIn(string program, string argument)
            {
                var info = new ProcessStartInfo(Path.Combine(TestSupport.OutputDir, program), argument)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                };
                process = Process.Start(info);
                Address = process.StandardOutput.ReadLine().Substring("ready ".Length);
            }

            /// <summary>Stops the device and returns the state it printed last.</summary>
            public string State()
            {
                Dispose();
                string[] lines = process.StandardOutput.ReadToEnd().Trim().Split('\n');
                return lines[lines.Length - 1];
            }

            /// <summary>The next state line the device prints (it prints one after each command), or null after 10 s.</summary>
            public string Next()
            {
                var line = process.StandardOutput.ReadLineAsync();
                return line.Wait(10000) ? line.Result : null;
            }

            public void Dispose()
            {
                if (!process.HasExited) process.Kill();
                process.WaitForExit();
            }
        }

        private static Run OnFiskalPro(StandIn device, params string[] records)
        {
            return FiscalBatchProcessingTests.RunScript(enm_FiskalModel.FiskalPRO_eKasa, new[] { "CommunicationPort = 127.0.0.1:" + device.Address }, records);
        }

        [Fact]
        public void FiskalProCashInLandsInTheDrawer()
        {
            using (var device = new StandIn("fiskalpro", "0"))
            {
                Run run = OnFiskalPro(device, FiscalBatchProcessingTests.CashIn, FiscalBatchProcessingTests.Amount, FiscalBatchProcessingTests.End);
                Assert.Equal(0, run.Result);
                Assert.Equal("OKP-00000001", run.Okp);
                Assert.Matches("^[0-9a-f]{8}-([0-9a-f]{4}-){3}[0-9a-f]{12}$", run.Uid);
                Assert.EndsWith("open=-1 documents=1 closures=0 x=0 in=1/12.50 out=0/0.00", device.State());
            }
        }

        [Theory]
        [InlineData("Z", "closures=1 x=0")]
        [InlineData("X", "closures=0 x=1")]
        public void FiskalProClosureIsCounted(string type, string counters)
        {
            using (var device = new StandIn("fiskalpro", "0"))
            {
                Assert.Equal(0, OnFiskalPro(device, "EOD\t" + type).Result);
                Assert.Contains(counters, device.State());
            }
        }

        [Fact]
        public void FiskalProSecondDailyClosureComesBackWithItsError()
        {
            using (var device = new StandIn("fiskalpro", "0"))
            {
                Assert.Equal(0, OnFiskalPro(device, "EOD\tZ").Result);
                Run run = OnFiskalPro(device, "EOD\tZ");
                Assert.Equal(14, run.Result);
                Assert.Equal("Iba jeden Z report za deň.", run.Message);
                Assert.Contains("closures=1", device.State());
            }
        }

        /// <summary>The device takes the total only as the lines less the discount, and closes the receipt only once it is paid.</summary>
        [Fact]
        public void FiskalProSaleIsBookedWithItsDiscountAndPayments()
        {
            using (var device = new StandIn("fiskalpro", "0"))
            {
                Run run = OnFiskalPro(device, FiscalBatchProcessingTests.SaleScript);
                Assert.Equal(0, run.Result);
                Assert.Equal("OKP-00000001", run.Okp);
                Assert.Contains("lines=2 total=2.00 paid=6.00 sales=1/2.00 returns=0/0.00 open=-1 documents=1", device.State());
            }
        }

        /// <summary>The return's line (item type VO) is booked negative, as the total the driver sends with its payment.</summary>
        [Fact]
        public void FiskalProReturnIsBookedNegative()
        {
            using (var device = new StandIn("fiskalpro", "0"))
            {
                Assert.Equal(0, OnFiskalPro(device, FiscalBatchProcessingTests.ReturnScript).Result);
                Assert.Contains("lines=1 total=-1.20 paid=1.20 sales=0/0.00 returns=1/-1.20 open=-1 documents=1", device.State());
            }
        }

        /// <summary>
        /// The driver opens "COM" + the configured number, which Mono resolves in the working
        /// folder: the stand-in links its line there under that name.
        /// </summary>
        private static Run OnSerialLine(enm_FiskalModel model, string folder, params string[] records)
        {
            string current = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try { return FiscalBatchProcessingTests.RunScript(model, new[] { "CommunicationPort = COM7:9600" }, records); }
            finally { Environment.CurrentDirectory = current; }
        }

        /// <summary>
        /// The closure's bytes go down the line: ESC d for Z, ESC x for X. The modem lines that the
        /// pseudo-terminal lacks come from stubs/FT4000/modemlines.c, preloaded into the test host.
        /// </summary>
        [Theory]
        [InlineData("Z", "x=0 z=1")]
        [InlineData("X", "x=1 z=0")]
        public void Ft4000ClosureReachesTheLine(string type, string counters)
        {
            string folder = TestSupport.NewFolder();
            using (var device = new StandIn("ft4000", Path.Combine(folder, "COM7")))
            {
                Assert.Equal(0, OnSerialLine(enm_FiskalModel.FT4000, folder, "EOD\t" + type).Result);
                Assert.Equal(counters, device.Next());
            }
        }

        [Fact]
        public void Ft4000WithoutItsLineComesBackWithItsError()
        {
            Run run = OnSerialLine(enm_FiskalModel.FT4000, TestSupport.NewFolder(), "EOD\tZ");
            Assert.Equal(-2, run.Result);
            Assert.Equal("Chyba komunikácie s fiškálnou tlačiarňou.", run.Message);
        }

        [Fact]
        public void PosnetCashInLandsInTheDrawer()
        {
            string folder = TestSupport.NewFolder();
            using (var device = new StandIn("posnet", Path.Combine(folder, "COM7")))
            {
                Run run = OnSerialLine(enm_FiskalModel.Posnet, folder, FiscalBatchProcessingTests.CashIn, FiscalBatchProcessingTests.Amount, FiscalBatchProcessingTests.End);
                Assert.Equal(0, run.Result);
                Assert.Equal("drawer=12.50 documents=1 closures=0 shift=0 period=0 sales=0/0.00 open=0 lines=0 value=0.00 paid=0.00", device.State());
            }
        }

        /// <summary>
        /// The sale is a transaction whose end the printer takes only with the lines' value less the
        /// discount as its total, paid; the cash less the change stays in the drawer.
        /// </summary>
        [Fact]
        public void PosnetSaleIsBookedWithItsDiscountAndPayments()
        {
            string folder = TestSupport.NewFolder();
            using (var device = new StandIn("posnet", Path.Combine(folder, "COM7")))
            {
                Assert.Equal(0, OnSerialLine(enm_FiskalModel.Posnet, folder, FiscalBatchProcessingTests.SaleScript).Result);
                Assert.Equal("drawer=1.00 documents=1 closures=0 shift=0 period=0 sales=1/2.00 open=0 lines=2 value=2.00 paid=6.00", device.State());
            }
        }

        /// <summary>The daily report closes a day that holds a document; the printer refuses it on the day it closed.</summary>
        [Fact]
        public void PosnetDailyClosureClosesTheDayAndIsRefusedOnAnEmptyOne()
        {
            string folder = TestSupport.NewFolder();
            using (var device = new StandIn("posnet", Path.Combine(folder, "COM7")))
            {
                Assert.Equal(0, OnSerialLine(enm_FiskalModel.Posnet, folder, FiscalBatchProcessingTests.CashIn, FiscalBatchProcessingTests.Amount, FiscalBatchProcessingTests.End, "EOD\tZ").Result);
                Run run = OnSerialLine(enm_FiskalModel.Posnet, folder, "EOD\tZ");
                Assert.Equal(382, run.Result);
                Assert.Equal("Pokus o nulovú dennú uzávierku.", run.Message);
                Assert.Equal("drawer=12.50 documents=0 closures=1 shift=0 period=0 sales=0/0.00 open=0 lines=0 value=0.00 paid=0.00", device.State());
            }
        }
    }
}
