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
            File.WriteAllText(data, "serial CHDU-0042\nfiscal 88812345\n");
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
                PrintTemplatesPath = Path.Combine(TestSupport.OutputDir, "templates"),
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
                PrintTemplatesPath = Path.Combine(TestSupport.OutputDir, "templates"),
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

        [Fact]
        public void SessionWritesItsTraceFile()
        {
            string trace = Path.Combine(folder, "trace", "api.log");
            Init(settings => { settings.TraceFile = trace; settings.TraceLevel = 4; });
            api.Close();

            Assert.Contains("Init API", File.ReadAllText(Directory.GetFiles(Path.GetDirectoryName(trace))[0]));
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
