using System;
using System.IO;
using PrireTiaAPI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// PrireTiaAPI's other jobs over the stand-ins: printing and the drawer, information, CHDU
    /// maintenance, authentication data and the licence.
    /// </summary>
    public class PrireTiaApiJobsTests : IDisposable
    {
        private readonly PrireTiaApiTests session = new PrireTiaApiTests();
        private readonly string authData = File.ReadAllText(Path.Combine(TestSupport.OutputDir, "data", "authdata.xml"));

        private global::PrireTiaAPI.PrireTiaAPI Api => session.Api;

        public void Dispose()
        {
            session.Dispose();
        }

        /// <summary>A text printed in the templates goes to the printer and stays in the CHDU, where its copy is printed from; the drawer's pulse follows on the same printer.</summary>
        [Fact]
        public void TextIsPrintedCopiedAndTheDrawerOpened()
        {
            session.Init();
            string printer = Path.Combine(session.folder, "printer.prn");
            long block = Api.ChduInfo().PocetBlokov;

            string html = Api.TlacTextuSablona(new PrireTiaAPITlacTextParams { Text = "Dobrý deň", Printer = printer, TlacVystup = TlacVystup.Tlacit });
            PrireTiaAPIKopiaStatus copy = Api.KopiaDokladu(new PrireTiaAPIKopiaPars { BlockId = block, TlacVystup = TlacVystup.Preview });
            OtvorZasuvkuStatus drawer = Api.OtvorZasuvku(new OtvorZasuvkuPars { Typ = TypZasuvky.X });

            Assert.Contains("Dobrý deň", html);
            Assert.True(copy.OK, copy.Message);
            Assert.Contains("Dobrý deň", copy.HTML);
            Assert.True(drawer.OK, drawer.Message);
            byte[] printed = File.ReadAllBytes(printer);
            Assert.Equal(new byte[] { 27, 112, 0, 25, 250 }, new ArraySegment<byte>(printed, printed.Length - 5, 5));
        }

        [Theory]
        [InlineData("printer.prn", true)]
        [InlineData("missing/printer.prn", false)]
        public void IntervalClosureTellsWhetherItsPrintoutFailed(string printer, bool printed)
        {
            session.Init();
            IntervalovaUzavierkaStatus status = Api.IntervalovaUzavierka(new IntervalovaUzavierkaPars
            {
                DatumOd = DateTime.Today, DatumDo = DateTime.Now, TlacVystup = TlacVystup.Tlacit, Printer = Path.Combine(session.folder, printer),
            });
            Assert.Equal(printed, status.OK);
            Assert.NotNull(status.Uzavierka);
        }

        /// <summary>
        /// A shift closure is kept in the CHDU and copied by its date; before it the newest block is
        /// the identity data, which is no closure. The closure's counts and sums print side by side.
        /// </summary>
        [Fact]
        public void ShiftClosureIsCopiedByItsDate()
        {
            session.Init();
            var copyPars = new TaxisKopiaZmenovejUzavierkyParams { DatumPo = DateTime.Now.AddMinutes(1), TlacVystup = TlacVystup.NiestlacitDoklad };

            TaxisZmenovaUzavierkaStatus none = Api.KopiaZmenovejUzavierky(copyPars);
            TaxisZmenovaUzavierkaStatus closure = Api.ZmenovaUzavierka(new TaxisZmenovaUzavierkaParams { TlacVystup = TlacVystup.Nie });
            TaxisZmenovaUzavierkaStatus copy = Api.KopiaZmenovejUzavierky(copyPars);

            Assert.StartsWith("Nebola nájdená uzávierka.", none.Message);
            Assert.True(closure.OK, closure.Message);
            Assert.True(copy.OK, copy.Message);
            var printed = new PrireTia.PrintParams();
            copy.Uzavierka.PrintBalances(printed, System.Globalization.CultureInfo.InvariantCulture, null);
            Assert.Equal("0", printed["Prefix.IU.PokDok.Prih"]);
            Assert.Equal("0.00", printed["Prefix.IU.PokDok.Suma.Prih"]);
        }

        [Fact]
        public void CopyOfABlockThatHoldsNoDocumentIsRefused()
        {
            session.Init();
            PrireTiaAPIKopiaStatus copy = Api.KopiaDokladu(new PrireTiaAPIKopiaPars { BlockId = 1000, TlacVystup = TlacVystup.Preview });
            Assert.False(copy.OK);
            Assert.Equal((int)PrireTia.PrireTiaErrorCode.Chdu.UnknownBlock, copy.ErrorCode);
        }

        /// <summary>With a print server set, the engine prints only to a printer the server has ready.</summary>
        [Fact]
        public void PrintServerDecidesWhetherAPrinterPrints()
        {
            string kasa1 = Path.Combine(session.folder, "kasa1"), kasa2 = Path.Combine(session.folder, "kasa2");
            var server = PrireTiaApiTests.Start("mono", "\"" + Path.Combine(TestSupport.OutputDir, "PrintServer.exe") + "\" 18190 \"" + kasa1 + "\"");
            try
            {
                session.Init(settings => settings.PrinterSettings = new PrireTiaPrintServerSettings { Url = "http://127.0.0.1:18190" });

                Assert.True(Api.TlacTextu(new PrireTiaAPITlacTextParams { Text = "Ahoj", Printer = kasa1 }));
                Assert.Throws<PrireTia.PrireTiaException>(() => Api.TlacTextuSablona(new PrireTiaAPITlacTextParams { Text = "Ahoj", Printer = kasa2, TlacVystup = TlacVystup.Tlacit }));

                Assert.Contains("Ahoj", File.ReadAllText(kasa1));
                Assert.False(File.Exists(kasa2));
            }
            finally
            {
                server.Kill();
            }
        }

        /// <summary>The key store loaded into the CHDU starts it; the CHDU's information shows it registered with both data sets.</summary>
        [Fact]
        public void KeyStoreLoadedIntoTheChduRegistersIt()
        {
            session.Init();
            Assert.False(Api.ChduInfo().JeRegistrovane);

            Assert.True(Api.NahrajAU(authData, "heslo").OK);

            ChduInfoStatus info = Api.ChduInfo();
            Assert.True(info.JeRegistrovane);
            Assert.True(info.JeNahrateAU);
            Assert.True(info.JeNahrateIU);
        }

        /// <summary>The CHDU's version is the one its stand-in was given (PrireTiaApiTests.StartChdu).</summary>
        [Fact]
        public void ChduInfoGivesTheChdusVersion()
        {
            session.Init();
            Assert.Equal("2.13", Api.ChduInfo().Verzia);
        }

        [Fact]
        public void KeyStoreWithAnotherPasswordIsRefused()
        {
            session.Init();
            PrireTiaAPIInitResult result = Api.NahrajAU(authData, "ine heslo");
            Assert.False(result.OK);
            Assert.False(Api.ChduInfo().JeNahrateAU);
        }

        /// <summary>The licence envelope goes to the portal, which refuses every licence (-401, expired).</summary>
        [Fact]
        public void LicenceActivationIsRefusedByThePortal()
        {
            session.Init();
            Api.NahrajAU(authData, "heslo");
            string envelope = "<TaxNumerator xmlns=\"http://schemas.datacontract.org/2004/07/Talterix.BosConnector\">" +
                "<CompanyTIN>2020123456</CompanyTIN><RegistrationKey>88812345678900001</RegistrationKey></TaxNumerator>";

            var refused = Assert.Throws<PrireTiaAPIException>(() => Api.NahrajIU(envelope));
            Assert.StartsWith("-401 ", refused.Message);
        }

        /// <summary>The export holds the CHDU's blocks; a correction of the total is written and the CHDU's record carries it.</summary>
        [Fact]
        public void ExportAndTotalCorrectionReadBack()
        {
            session.Init();
            string file = Path.Combine(session.folder, "chdu.export");

            ExportChduStatus export = Api.ExportChdu(new ExportChduPars { Subor = file, TypExportu = TypExportuChdu.BinarneChdu });
            OpravaSumyStatus correction = Api.OpravaCelkovejSumy(new OpravaSumyPars { Cena = 12.5m, Dovod = "Oprava" });

            Assert.True(export.OK, export.Message);
            Assert.Equal(Api.ChduInfo().PocetBlokov - 2, export.PocetBlokov);
            Assert.Contains("<dic>2020123456</dic>", File.ReadAllText(file));
            Assert.True(correction.OK, correction.Message);
            Assert.Equal(12.5m, global::PrireTia.PrireTia.ChduDriver.GetChduStoredInfo().Total);
        }

        [Fact]
        public void LineSpeedTheChduRefusesGivesItsError()
        {
            session.Init();
            TaxisStatus status = Api.NastavRychlostVstupuRS232(new TaxisNastavRS232Params());
            Assert.False(status.OK);
            Assert.Equal((int)PrireTia.PrireTiaErrorCode.Chdu.BadCommand, status.ErrorCode);
        }
    }
}
