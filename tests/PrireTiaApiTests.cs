using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using PrireTiaAPI;
using PrireTiaAPI.Common;
using Xunit;
using Engine = PrireTia.PrireTia;

namespace Tests
{
    /// <summary>
    /// PrireTiaAPI as the driver PrireTia_eKasa and the REST module create it, over the stand-ins
    /// of the CHDU (stubs/Chdu), the time server and the portal.
    /// </summary>
    public class PrireTiaApiTests : IDisposable
    {
        internal const string Identity = "<identity><dic>2020123456</dic><icDph>SK2020123456</icDph>" +
            "<corporateBodyFullName>Obchod s.r.o.</corporateBodyFullName><cashRegisterCode>88812345678900001</cashRegisterCode></identity>";

        internal readonly string folder = TestSupport.NewFolder();
        private readonly Process[] standIns;
        private readonly global::PrireTiaAPI.PrireTiaAPI api = new global::PrireTiaAPI.PrireTiaAPI();
        internal global::PrireTiaAPI.PrireTiaAPI Api => api;

        public PrireTiaApiTests()
        {
            standIns = new[]
            {
                StartChdu(folder),
                Start(Path.Combine(TestSupport.OutputDir, "timeserver"), ConfigurationManager.AppSettings[NetworkTime.TIME_SERVER_PORT_SETTING]),
                Start("mono", "\"" + Path.Combine(TestSupport.OutputDir, "BosPortal.exe") + "\" " + new Uri(ConfigurationManager.AppSettings[DefsAPI.PORTAL_URL_SETTING]).Port),
            };
        }

        /// <summary>The CHDU stand-in on a pty linked as COM9 in the folder, with its data file beside it.</summary>
        internal static Process StartChdu(string folder)
        {
            string data = Path.Combine(folder, "chdu.dat");
            File.WriteAllText(data, "serial CHDU-0042\nfiscal 88812345\nversion 2.13\n");
            return Start(Path.Combine(TestSupport.OutputDir, "chdu"), "\"" + Path.Combine(folder, "COM9") + "\" \"" + data + "\"");
        }

        internal static Process Start(string file, string arguments)
        {
            Process process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.StartsWith("ready ", process.StandardOutput.ReadLine());
            return process;
        }

        public void Dispose()
        {
            api.Close();
            Engine.ChduDriver?.Close();
            Engine.ChduDriver = null;
            foreach (Process process in standIns)
                if (!process.HasExited) process.Kill();
        }

        /// <summary>The device as registration left it: the identity data in the CHDU.</summary>
        private void Register()
        {
            var engine = new Engine();
            Assert.True(engine.Initialize(new PrireTia.Settings
            {
                PrintTemplatesPath = Path.Combine(TestSupport.OutputDir, "Templates"),
                ChduSettings = new PrireTia.CHDU.ChduDriverSettings { PortName = Path.Combine(folder, "COM9"), PortReadTimeOut = 5000 },
            }).OK);
            Assert.True(engine.SetIdentityData(Identity).OK);
        }

        internal PrireTiaAPIInitResult Init(Action<PrireTiaAPISettings> adjust = null)
        {
            Register();
            var settings = new PrireTiaAPISettings
            {
                DKP = "88812345678900001",
                Heslo = "heslo",
                PrintTemplatesPath = Path.Combine(TestSupport.OutputDir, "Templates"),
                ChduSettings = new PrireTiaApiChduSettings { PortName = Path.Combine(folder, "COM9"), PortReadTimeout = 5000 },
            };
            adjust?.Invoke(settings);
            return api.Init(settings);
        }

        private static PokladnicnyDokladParams Receipt(params Platidlo[] payments)
        {
            var receipt = new PokladnicnyDokladParams { Suma = 12.5, Zaklad2 = 10.42, DPH2 = 2.08, TlacVystup = TlacVystup.Tlacit };
            receipt.PridajPolozku(new PokladnicnyDokladPolozka(PokladnicnyDokladTypPolozky.K) { Nazov = "Chlieb", Cena = 2.5, Pocet = 1, SadzbaDPH = 20 });
            receipt.PridajPolozku(new PokladnicnyDokladPolozka(PokladnicnyDokladTypPolozky.K) { Nazov = "Mlieko", Cena = 5, Pocet = 2, SadzbaDPH = 20 });
            receipt.Platidla = new Platidla { PouzitePlatidla = payments };
            return receipt;
        }

        /// <summary>
        /// A script on the model PrireTia_eKasa, behind the expiry check (FiscalBatchProcessingTests.RunScript).
        /// The driver passes only DKP and Heslo; the CHDU's line is the application setting Port, COM9,
        /// which Mono resolves in the working folder: this test's folder holds the CHDU stand-in's link.
        /// </summary>
        private static FiscalBatchProcessingTests.Run OnPrireTiaEKasa(string workingFolder, params string[] records)
        {
            string current = Environment.CurrentDirectory;
            Environment.CurrentDirectory = workingFolder;
            try { return FiscalBatchProcessingTests.RunScript(FiscalBatchProcessing.enm_FiskalModel.PrireTia_eKasa, new[] { "DKP = 88812345678900001", "Heslo = heslo" }, records); }
            finally { Environment.CurrentDirectory = current; }
        }

        /// <summary>The GUI's cash-in and a sale reach the engine, whose licence check refuses them: the driver returns that code with its text.</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CashInOrSaleScriptOnPrireTiaEKasaComesBackWithTheLicenceRefusal(bool cashIn)
        {
            Register();

            FiscalBatchProcessingTests.Run run = OnPrireTiaEKasa(folder, cashIn ? new[] { FiscalBatchProcessingTests.CashIn, FiscalBatchProcessingTests.Amount, FiscalBatchProcessingTests.End } : FiscalBatchProcessingTests.SaleScript);

            Assert.Equal((int)PrireTia.PrireTiaErrorCode.Chdu.UndefinedLicense, run.Result);
            Assert.Equal("4030: Unknown error !", run.Message);
            Assert.Equal(string.Empty, run.Uid);
        }

        /// <summary>
        /// The daily closure is made from the CHDU's documents of a past day; a CHDU that holds none
        /// (no document passes the licence check) has no closure to print.
        /// </summary>
        [Fact]
        public void DailyClosureScriptOnPrireTiaEKasaFindsNoDocumentsToClose()
        {
            Register();
            long used = Engine.ChduDriver.GetUsedBlockCount();

            FiscalBatchProcessingTests.Run run = OnPrireTiaEKasa(folder, "EOD\tZ");

            Assert.Equal(4022, run.Result);
            Assert.Equal("4022: Unknown error !", run.Message);
            Assert.Equal(used, Engine.ChduDriver.GetUsedBlockCount());
        }

        /// <summary>Without the CHDU on its line the API's Init throws, which the driver reports as its exception code.</summary>
        [Fact]
        public void ScriptOnPrireTiaEKasaWithoutTheChduComesBackWithTheDriversError()
        {
            FiscalBatchProcessingTests.Run run = OnPrireTiaEKasa(TestSupport.NewFolder(), "EOD\tZ");

            Assert.Equal(-2, run.Result);
            Assert.Equal("Zlé vstupné hodnoty !", run.Message);
        }

        /// <summary>
        /// The session starts over the stand-ins; a receipt with two items and two payments reaches
        /// the engine, whose licence check refuses it (the CHDU holds no licence and none is granted),
        /// so nothing is written to the CHDU.
        /// </summary>
        [Fact]
        public void ReceiptIsRefusedWithoutLicence()
        {
            Assert.True(Init().OK);
            long used = Engine.ChduDriver.GetUsedBlockCount();

            PrireTiaAPISendStatus sent = api.PokladnicnyDoklad(Receipt(new Platidlo { Typ = TypPlatidla.P1, HodnotaM = 10m }, new Platidlo { Typ = TypPlatidla.P2, HodnotaM = 2.5m }));

            Assert.False(sent.OK);
            Assert.Equal((int)PrireTia.PrireTiaErrorCode.Chdu.UndefinedLicense, sent.ErrorCode);
            Assert.Equal(used, Engine.ChduDriver.GetUsedBlockCount());
        }

        [Fact]
        public void ReceiptWhosePaymentsDoNotCoverItIsRefusedBeforeTheEngine()
        {
            Init();
            PrireTiaAPISendStatus sent = api.PokladnicnyDoklad(Receipt(new Platidlo { Typ = TypPlatidla.P1, HodnotaM = 10m }));
            Assert.Equal(5001, sent.ErrorCode);
        }

        /// <summary>The session refuses a DKP other than the cash register code of the device's identity data.</summary>
        [Fact]
        public void SessionWithAnotherDkpIsRefused()
        {
            Assert.Throws<PrireTiaAPIException>(() => Init(settings => settings.DKP = "88812345678900002"));
        }

        [Theory]
        [InlineData("trace")]
        [InlineData("")]
        public void SessionWritesItsTraceFile(string directory)
        {
            string previous = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                Init(settings => { settings.TraceFile = Path.Combine(directory, "api.log"); settings.TraceLevel = 4; });
                api.Close();
            }
            finally
            {
                Environment.CurrentDirectory = previous;
            }

            Assert.Contains("Init API", File.ReadAllText(Directory.GetFiles(Path.Combine(folder, directory), "api*")[0]));
        }

        [Fact]
        public void ImportOfAFileThatIsNotThereGivesItsError()
        {
            Init();
            PrireTiaAPISendStatus status = api.ImportujDoklad(new global::PrireTiaAPI.PrireTiaAPI.ImportujDokladParams { VstupnySubor = Path.Combine(folder, "none.xml") });
            Assert.Equal(8013, status.ErrorCode);
        }
    }
}
