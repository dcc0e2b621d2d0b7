/*
 * Exercises the engine directly against a CHDU process that each test starts in a new temporary
 * folder, using the shipped templates. Each test builds its own Engine and initialises it through
 * Initialize with a port path in that folder. Most tests then write the identity data before
 * reading status, sending a receipt or printing. Engine.ChduDriver is static, so Dispose closes
 * and clears it before killing the device process; otherwise the next test would inherit a driver
 * bound to a dead port.
 */
using System;
using System.Diagnostics;
using System.IO;
using PrireTia;
using PrireTia.CHDU;
using PrireTia.WebClient;
using Xunit;
using Engine = PrireTia.PrireTia;

namespace Tests
{
    /// <summary>
    /// The engine (PrireTia.PrireTia) over the CHDU stand-in (stubs/Chdu) and the shipped templates,
    /// initialised as PrireTiaAPI initialises it.
    /// </summary>
    public class PrireTiaEngineTests : IDisposable
    {
        /// <summary>
        /// Reuses the API tests' identity XML, so the DIC checked below (2020123456) is the one
        /// inside that XML.
        /// </summary>
        private const string Identity = PrireTiaApiTests.Identity;

        private readonly string folder = TestSupport.NewFolder();
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own CHDU process and
        /// data file.
        /// </summary>
        private readonly Process device;
        private readonly Engine engine = new Engine();

        public PrireTiaEngineTests()
        {
            device = PrireTiaApiTests.StartChdu(folder);
        }

        public void Dispose()
        {
            // The driver is static, shared by every Engine in the process, so it is closed and
            // nulled here rather than left to the next test.
            Engine.ChduDriver?.Close();
            Engine.ChduDriver = null;
            if (!device.HasExited) device.Kill();
        }

        /// <summary>
        /// COM9 is the name StartChdu links in the folder; any other name, such as COM8, points at
        /// nothing there, which the connection-error test relies on.
        /// </summary>
        private PrireTiaInitResult Initialize(string port = "COM9")
        {
            return engine.Initialize(new Settings
            {
                DKP = "88812345678900001",
                PrintTemplatesPath = Path.Combine(TestSupport.OutputDir, "Templates"),
                ChduSettings = new ChduDriverSettings { PortName = Path.Combine(folder, port), PortReadTimeOut = 5000 },
            });
        }

        [Fact]
        public void IdentityDataIsKeptInTheChdu()
        {
            Assert.True(Initialize().OK);
            // Status and GetIdentityData only report identity data after this call has written it
            // to the CHDU.
            Assert.True(engine.SetIdentityData(Identity).OK);

            Assert.Equal("2020123456", engine.GetIdentityData(true).getDic());
            PrireTiaStatusResult status = engine.GetStatus();
            Assert.True(status.IsConnectedChdu);
            Assert.True(status.ExistsIU);
            // Nothing in these tests writes authentication data, so only the identity part exists;
            // the MissingAuthData test depends on the same state.
            Assert.False(status.ExistsAU);
            Assert.Equal("2020123456", status.DIC);
        }

        [Fact]
        public void InitializeWithoutTheChduGivesItsError()
        {
            PrireTiaInitResult result = Initialize("COM8");
            Assert.False(result.OK);
            Assert.Equal((int)PrireTiaErrorCode.Chdu.ConnectingError, result.ErrorCode);
        }

        /// <summary>The CHDU stand-in grants no licence and no key comes: the receipt is refused before anything is written.</summary>
        [Fact]
        public void ReceiptWithoutLicenceIsRefused()
        {
            Initialize();
            engine.SetIdentityData(Identity);
            // The block count is read before sending, so equality afterwards shows the refusal
            // wrote no block.
            long used = Engine.ChduDriver.GetUsedBlockCount();

            PrireTiaSendResult result = engine.SendReceipt(new PrireTiaSendRequest { DataXml = "<ReceiptData receiptType=\"PD\" amount=\"1.00\" />" });

            Assert.Equal((int)PrireTiaErrorCode.Chdu.UndefinedLicense, result.ErrorCode);
            Assert.Equal(used, Engine.ChduDriver.GetUsedBlockCount());
        }

        /// <summary>Behind the licence check: with no authentication data in the CHDU there is nothing to sign the receipt with.</summary>
        [Fact]
        public void ReceiptWithoutAuthenticationDataGivesItsError()
        {
            Initialize();
            engine.SetIdentityData(Identity);

            // Register is called directly rather than through SendReceipt, which reaches the
            // signing step and surfaces the missing authentication data.
            var error = Assert.Throws<PrireTiaException>(() => engine.Register(new DataMessage("<ReceiptData receiptType=\"PD\" amount=\"1.00\" />"), EMessageType._0A, EMessageType._0C, PrireTiaPrintOptions.ToHTML, null));
            Assert.Equal((int)PrireTiaErrorCode.Chdu.MissingAuthData, error.ErrorCode);
        }

        /// <summary>A text printed in the templates' frame is kept in the CHDU, printed to the named printer and copied from its block.</summary>
        [Fact]
        public void TemplatedTextIsKeptPrintedAndCopied()
        {
            Initialize();
            engine.SetIdentityData(Identity);
            string printer = Path.Combine(folder, "printer.prn");

            string html = engine.PrintTextTemplated("Dobrý deň", PrireTiaPrintOptions.All, EMessageType.NonFiscalPrint, printer);
            ChduMessage kept = engine.GetLastMessage(new[] { EMessageType.NonFiscalPrint });
            // The copy is taken by the start block of the message just kept, found as the last
            // NonFiscalPrint message.
            PrireTiaPrintResult copy = engine.PrintCopy(kept.StartBlockID, PrireTiaPrintOptions.ToHTML, null);

            Assert.Contains("Dobrý deň", html);
            // The printer file is read as windows-1250 so the accented characters compare equal.
            Assert.Contains("Dobrý deň", File.ReadAllText(printer, System.Text.Encoding.GetEncoding("windows-1250")));
            Assert.True(copy.OK, copy.Message);
            Assert.Contains("Dobrý deň", copy.HTML);
        }
    }
}
