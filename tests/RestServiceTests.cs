/*
 * Checks that calls made through the REST host give the same results as the same calls made
 * locally. The constructor starts the CHDU, time server and portal processes and registers
 * identity data in one CHDU. It then copies that CHDU's data file into a second folder, starts a
 * second CHDU there, and starts RestHost with that folder as its working directory. A local API is
 * initialised over the first CHDU, and a remote API is initialised against the host's URL. Each
 * test makes one call on both and compares the results field by field. Dispose closes the local
 * API, clears the static driver and kills every started process.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using PrireTiaAPI;
using PrireTiaAPI.Common;
using Xunit;
using Engine = PrireTia.PrireTia;

namespace Tests
{
    /// <summary>
    /// The REST service: an API in remote mode calls the API that the host (PrireTiaAPI/RestHost)
    /// serves through the module and the processor page, over a CHDU of its own in the host's working
    /// folder; the same call made locally over a copy of that CHDU gives the same result.
    /// </summary>
    public class RestServiceTests : IDisposable
    {
        /// <summary>
        /// The remote URL and the 404 test both build their addresses from this port.
        /// </summary>
        private const int Port = 18190;
        /// <summary>
        /// Matches a timestamp down to the second (four-digit year, then two-digit fields separated
        /// by '-', 'T' and ':'), so that times can be removed before two texts are compared.
        /// </summary>
        private const string Time = @"\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d";
        private readonly string folder = TestSupport.NewFolder();
        /// <summary>
        /// This folder is the host's working folder; it holds the copied data file and the COM9
        /// link the host opens.
        /// </summary>
        private readonly string site = TestSupport.NewFolder();
        private readonly List<Process> processes = new List<Process>();
        private readonly global::PrireTiaAPI.PrireTiaAPI local = new global::PrireTiaAPI.PrireTiaAPI();
        private readonly global::PrireTiaAPI.PrireTiaAPI remote = new global::PrireTiaAPI.PrireTiaAPI();

        public RestServiceTests()
        {
            string data = Path.Combine(folder, "chdu.dat");
            // The file is written here rather than through StartChdu, and it has only the serial
            // and fiscal lines.
            File.WriteAllText(data, "serial CHDU-0042\nfiscal 88812345\n");
            processes.Add(PrireTiaApiTests.Start(Path.Combine(TestSupport.OutputDir, "chdu"), "\"" + Path.Combine(folder, "COM9") + "\" \"" + data + "\""));
            processes.Add(PrireTiaApiTests.Start(Path.Combine(TestSupport.OutputDir, "timeserver"), ConfigurationManager.AppSettings[NetworkTime.TIME_SERVER_PORT_SETTING]));
            processes.Add(PrireTiaApiTests.Start("mono", "\"" + Path.Combine(TestSupport.OutputDir, "BosPortal.exe") + "\" " + new Uri(ConfigurationManager.AppSettings[DefsAPI.PORTAL_URL_SETTING]).Port));

            // The register as registration left it (identity data in the CHDU), twice: the host's
            // CHDU (COM9 in its working folder, as its web.config names it) is a copy.
            var engine = new Engine();
            Assert.True(engine.Initialize(new PrireTia.Settings
            {
                PrintTemplatesPath = Path.Combine(TestSupport.OutputDir, "Templates"),
                ChduSettings = new PrireTia.CHDU.ChduDriverSettings { PortName = Path.Combine(folder, "COM9"), PortReadTimeOut = 5000 },
            }).OK);
            Assert.True(engine.SetIdentityData(PrireTiaApiTests.Identity).OK);
            // The copy is made after SetIdentityData, so the host's CHDU starts with the same
            // identity data as the local one.
            File.Copy(data, Path.Combine(site, "chdu.dat"));
            processes.Add(PrireTiaApiTests.Start(Path.Combine(TestSupport.OutputDir, "chdu"), "\"" + Path.Combine(site, "COM9") + "\" \"" + Path.Combine(site, "chdu.dat") + "\""));

            // The host executable is located four folders above the test output directory.
            string host = Path.GetFullPath(Path.Combine(TestSupport.OutputDir, "../../../../PrireTiaAPI/web/bin/RestHost.exe"));
            // The working directory matters because the host resolves its COM9 port name relative
            // to it.
            Process process = Process.Start(new ProcessStartInfo("mono", "\"" + host + "\" " + Port) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = site });
            processes.Add(process);
            // This waits for the host's ready line, so the remote Init below does not run before
            // anything is listening.
            Assert.StartsWith("ready ", process.StandardOutput.ReadLine());

            // As the host's settings give it (web.config, PrireTiaAPICore).
            Assert.True(local.Init(new PrireTiaAPISettings
            {
                DKP = "88812345678900001",
                DIC = "2020123456",
                Heslo = "heslo",
                PrintTemplatesPath = Path.Combine(TestSupport.OutputDir, "Templates"),
                ChduSettings = new PrireTiaApiChduSettings { PortName = Path.Combine(folder, "COM9"), RepairChduMode = PrireTia.CHDU.ERepairChduMode.AllMessage, CheckExecutingCommand = true },
                KontrolovatHodnotyPlatidiel = true,
                AutoLoginOfflineDocuments = true,
            }).OK);
            // The remote API gets no CHDU or template settings; the host's own settings supply
            // them.
            Assert.True(remote.Init(new PrireTiaAPISettings
            {
                DKP = "88812345678900001",
                Heslo = "heslo",
                ServiceSettings = new PrireTiaAPIRestSvcSettings { Url = "http://127.0.0.1:" + Port + "/rest/api/" },
            }).OK);
        }

        public void Dispose()
        {
            // The static driver belongs to the local API's engine in this process, so it is
            // cleared after the local session closes.
            local.Close();
            Engine.ChduDriver?.Close();
            Engine.ChduDriver = null;
            foreach (Process process in processes)
                if (!process.HasExited) process.Kill();
        }

        private static PokladnicnyDokladParams Receipt()
        {
            var receipt = new PokladnicnyDokladParams { Suma = 5, Zaklad2 = 4.17, DPH2 = 0.83, TlacVystup = TlacVystup.Tlacit };
            receipt.PridajPolozku(new PokladnicnyDokladPolozka(PokladnicnyDokladTypPolozky.K) { Nazov = "Chlieb", Cena = 2.5, Pocet = 2, SadzbaDPH = 20 });
            receipt.Platidla = new Platidla { PouzitePlatidla = new[] { new Platidlo { Typ = TypPlatidla.P1, HodnotaM = 5m } } };
            return receipt;
        }

        /// <summary>The served engine's licence check refuses the receipt, and the refusal comes back as the local one.</summary>
        [Fact]
        public void ReceiptSentRemotelyComesBackAsTheLocalCall()
        {
            PrireTiaAPISendStatus here = local.PokladnicnyDoklad(Receipt());
            // Each side writes to its own CHDU, so the local call leaves the remote CHDU in the
            // state that was copied.
            PrireTiaAPISendStatus there = remote.PokladnicnyDoklad(Receipt());

            Assert.Equal((int)PrireTia.PrireTiaErrorCode.Chdu.UndefinedLicense, there.ErrorCode);
            // The fields are packed into arrays so that a mismatch in any of the four shows up in
            // one assertion.
            Assert.Equal(new object[] { here.OK, here.ErrorCode, here.Message, here.UniqueBlockIdentifier }, new object[] { there.OK, there.ErrorCode, there.Message, there.UniqueBlockIdentifier });
        }

        [Fact]
        public void DailyClosureMadeRemotelyComesBackAsTheLocalOne()
        {
            VytvorDennuUzavierkuStatus here = local.VytvorDennuUzavierku(new VytvorDennuUzavierkuPars());
            VytvorDennuUzavierkuStatus there = remote.VytvorDennuUzavierku(new VytvorDennuUzavierkuPars());
            Assert.Equal(new object[] { here.OK, here.ErrorCode, here.Message, here.StavVytvorenia }, new object[] { there.OK, there.ErrorCode, there.Message, there.StavVytvorenia });

            var today = new DennaUzavierkaPars { DatumOd = DateTime.Today, DatumDo = DateTime.Today };
            // Only the number of today's closures is compared, not their contents.
            DennaUzavierkaStatus madeHere = local.DennaUzavierka(today), madeThere = remote.DennaUzavierka(today);
            Assert.Equal(madeHere.DenneUzavierky.Length, madeThere.DenneUzavierky.Length);
        }

        /// <summary>The templated text comes back as the local one, but for the time it was made (to the second).</summary>
        [Fact]
        public void TemplatedTextPrintedRemotelyComesBackAsTheLocalOne()
        {
            var text = new PrireTiaAPITlacTextParams { Text = "Dobrý deň", TlacVystup = TlacVystup.Preview };
            // The same parameter object goes both ways, so any difference comes from the
            // transport.
            string here = local.TlacTextuSablona(text), there = remote.TlacTextuSablona(text);
            Assert.Contains("Dobrý deň", here);
            // Timestamps are blanked on both sides because the two texts are made at different
            // moments.
            Assert.Equal(Regex.Replace(here, Time, ""), Regex.Replace(there, Time, ""));
        }

        [Fact]
        public void AddressWithThreeSegmentsIsNotFound()
        {
            var request = WebRequest.Create("http://127.0.0.1:" + Port + "/rest/api/x/Vklad");
            // GetResponse throws on a 404 and keeps the HttpWebResponse in the exception, which is
            // where the status code is read from.
            var error = Assert.Throws<WebException>(() => request.GetResponse());
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)error.Response).StatusCode);
        }
    }
}
