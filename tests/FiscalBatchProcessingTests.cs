/*
 * Runs fiscal batch scripts the way the host program does, except for its expiry check, and checks
 * what each run validates, prints and reports. RunScript builds a ReceiptBuilder-backed
 * FiscalDeviceAdapter for a model and feeds it a ScriptDocument, one record at a time. It then
 * validates the script, opens the device with configuration lines, prints, reads the error text
 * and closes the device. It returns a Run holding every intermediate code. The other classes reuse
 * RunScript, the record constants and the Run type through a static import. Only
 * ProgramAnswersWithExitCodeResponseAndLog starts the real executable, and it expects it to stop
 * at the expiry check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FiscalBatchProcessing;
using FiscalPrinter;
using Xunit;

namespace Tests
{
    /// <summary>
    /// FiscalBatchProcessing. Every run of the program today ends at its expiry check (-9), so the
    /// script jobs are run behind it, the way BatchHost runs them: a FiscalDeviceAdapter for a
    /// model over a ReceiptBuilder, a ScriptDocument over the adapter, each record added, the
    /// script validated, the device opened with the configuration lines and the script printed.
    /// </summary>
    public class FiscalBatchProcessingTests
    {
        /// <summary>
        /// Records are tab-separated: a record kind, then its fields; every document shares the
        /// transaction id 20240302_101112, which the receipt and XML tests look for.
        /// </summary>
        internal const string CashIn = "BFR\tFISREC\tCASHIN\t1\t20240302_101112";
        internal const string CashOut = "BFR\tFISREC\tCASHOUT\t1\t20240302_101112";
        internal const string Amount = "PRC\t12.500\t1\t";
        internal const string End = "EFR\t1";
        internal const string Sale = "BFR\tFISREC\tSALE\t1\t20240302_101112";
        internal const string Rolls = "ITM\tRozok\t2\t0.15\t0.30\t1";
        /// <summary>
        /// Line total 1.5 × 1.20 = 1.80; ITM's last field is the payment-type or VAT-group number
        /// the tests pair with DSC's and PAY's.
        /// </summary>
        internal const string Milk = "ITM\tMlieko\t1.5\t1.20\t1.80\t2";
        internal const string Discount = "DSC\tZlava\t0.10\t2";
        internal const string Card = "PAY\t2\t1.00\tKarta";
        internal const string Cash = "PAY\t1\t5.00\tHotovost";

        /// <summary>A sale of two lines, a discount on the second, paid by card and cash: its total is 2.00.</summary>
        internal static readonly string[] SaleScript = { Sale, Rolls, Milk, Discount, Card, Cash, End };
        /// <summary>
        /// A return and an invoice have one line each, paid in cash to the exact amount; their
        /// transaction ids differ from the sale's by their last digit.
        /// </summary>
        internal static readonly string[] ReturnScript = { "BFR\tFISREC\tRETURN\t1\t20240302_101113", "ITM\tMlieko\t1\t1.20\t1.20\t2", "PAY\t1\t1.20\tHotovost", End };
        internal static readonly string[] InvoiceScript = { "BFR\tFISREC\tINVOICE\t1\t20240302_101114", "ITM\tF2024001\t1\t50.00\t50.00\t1", "PAY\t1\t50.00\tHotovost", End };

        internal class Run
        {
            /// <summary>
            /// Zero when validation passed; otherwise it holds the negative code from Validate or
            /// ValidateEKasa.
            /// </summary>
            public int Validation;
            public string Error;
            /// <summary>
            /// This stays 0 when validation fails, because RunScript returns before opening the
            /// device, so callers must check Validation first.
            /// </summary>
            public int Result;
            public string Uid, Okp, Qr, Message;
            /// <summary>
            /// This stays null unless Open succeeded and Print ran.
            /// </summary>
            public int? ReturnValue;
            public ReceiptBuilder Store;
            public FiscalDeviceAdapter Device;
        }

        internal static Run RunScript(enm_FiskalModel model, IEnumerable<string> config, params string[] records)
        {
            string folder = TestSupport.NewFolder();
            var logger = new Logger(folder, "test.log", enmLogLevels.All);
            var run = new Run { Store = new ReceiptBuilder(logger) };
            run.Device = new FiscalDeviceAdapter(logger, run.Store, model, string.Empty);
            var document = new ScriptDocument(string.Empty, string.Empty, DateTime.Now, run.Device);
            foreach (string record in records)
            {
                document.AddCommand(record);
            }
            run.Validation = document.Validate();
            // The error text is read even after a successful validation; an eKasa failure below
            // overwrites it.
            document.GetLastError(out run.Error);
            // BatchHost checks the eKasa rules on these models only.
            if (run.Validation == 0 && (model == enm_FiskalModel.Euro_eKasa || model == enm_FiskalModel.EFox_eKasa || model == enm_FiskalModel.FiskalPRO_eKasa))
            {
                run.Validation = document.ValidateEKasa(out run.Error);
            }
            // A script that fails validation never reaches the device, so Result, Message and
            // ReturnValue keep their defaults and the device is never closed.
            if (run.Validation != 0) return run;
            run.Result = run.Device.Open(new List<string>(config));
            if (run.Result == 0)
            {
                run.Result = document.Print(out run.Uid, out run.Okp, out run.Qr);
                run.ReturnValue = document.GetReturnValue();
            }
            // The text is looked up for whichever step set Result last, so a failing Open gives
            // Open's message.
            run.Device.ReadErrorText(run.Result, out run.Message);
            // Close runs whether or not Open succeeded.
            run.Device.Close();
            return run;
        }

        private static Run OnPrinter(params string[] records)
        {
            // The plain Printer model needs no configuration lines and skips the eKasa rules.
            return RunScript(enm_FiskalModel.Printer, new string[0], records);
        }

        [Fact]
        public void ProgramAnswersWithExitCodeResponseAndLog()
        {
            string folder = TestSupport.NewFolder();
            foreach (string file in new[] { "FiscalBatchProcessing.exe", "System.Management.dll" })
                File.Copy(Path.Combine(TestSupport.OutputDir, file), Path.Combine(folder, file));
            // The configuration uses bare \n line ends and turns on full logging, which the log
            // assertion below relies on.
            File.WriteAllText(Path.Combine(folder, "FiscalBatchProcessing.cfg"), "FiscalDeviceType = Printer\nLevelLogging = all\n");
            string response = Path.Combine(folder, "FiscalBatchProcessing.response");

            // The exit code is the response code's low byte: -4 & 0xFF = 252 when no script is
            // given.
            Assert.Equal(252, TestSupport.Run("mono", "FiscalBatchProcessing.exe", folder, out _));
            Assert.Contains("\"code\":-4", File.ReadAllText(response));
            // The key file holds four groups of eight uppercase hex digits joined by hyphens.
            Assert.Matches("^[0-9A-F]{8}(-[0-9A-F]{8}){3}$", File.ReadAllText(Path.Combine(folder, "FiscalBatchProcessing.key")));

            // With a script the run stops at the expiry check: -9 & 0xFF = 247.
            Assert.Equal(247, TestSupport.Run("mono", "FiscalBatchProcessing.exe \"EOD\tZ\"", folder, out _));
            Assert.Contains("\"code\":-9,\"message\":\"Invalid license !\"", File.ReadAllText(response));
            // Log files sit in subfolders, so the search is recursive and the first match is
            // taken.
            string log = Directory.GetFiles(Path.Combine(folder, "FiscalBatchProcessing.Logs"), "FiscalBatchProcessing_(*).log", SearchOption.AllDirectories)[0];
            Assert.Contains("Spustenie logovania [Configuration Printer", File.ReadAllText(log));
        }

        [Theory]
        [InlineData(CashIn, "Vklad")]
        [InlineData(CashOut, "Výber")]
        public void CashScriptPrintsItsDocument(string begin, string title)
        {
            Run run = OnPrinter(begin, Amount, End);
            Assert.Equal(0, run.Validation);
            Assert.Equal(0, run.Result);
            string[] receipt = run.Store.GetReceipt().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal(title, receipt[0]);
            Assert.Equal("20240302_101112", receipt[1]);
            // The amount 12.500 from the PRC record prints with two decimals.
            Assert.Equal(title + " 12.50", receipt[3]);
        }

        [Theory]
        [InlineData("Z", "Denná uzávierka")]
        [InlineData("X", "Prehľadová uzávierka")]
        public void ClosureScriptPrintsTheClosure(string type, string title)
        {
            Run run = OnPrinter("EOD\t" + type);
            Assert.Equal(0, run.Result);
            Assert.StartsWith(title + Environment.NewLine, run.Store.GetReceipt());
        }

        [Fact]
        public void PeriodReportScriptPrintsTheInterval()
        {
            Run run = OnPrinter("REP\tI\t02032024\t31032024");
            Assert.Equal(0, run.Result);
            Assert.StartsWith("Intervalová uzávierka" + Environment.NewLine + "02.03.2024 - 31.03.2024", run.Store.GetReceipt());
        }

        [Theory]
        [InlineData("EET")]
        [InlineData("EET\tI\t02032024\t31032024")]
        public void EetScriptsReachTheDeviceWhichRefusesThem(string script)
        {
            Run run = OnPrinter(script);
            Assert.Equal(0, run.Validation);
            // Validation accepts EET records; the refusal (-2) comes from the device when
            // printing.
            Assert.Equal(-2, run.Result);
            Assert.Equal("Funkcia nie je podporovaná !", run.Message);
        }

        /// <summary>
        /// Each case gives the expected code, the start of the error text with tabs shown as
        /// &lt;TAB&gt;, and the records.
        /// </summary>
        [Theory]
        [InlineData(-1211, "Record 1: BFR", CashIn, Amount)]
        [InlineData(-1211, "Record 1: BFR", CashIn, Amount, "EOD\tZ")]
        [InlineData(-1208, "Record 2: PRC<TAB>0.000", CashIn, "PRC\t0.000\t1\t", End)]
        [InlineData(-1209, "Record 1: BFR", CashIn, End)]
        [InlineData(-1, "Record 1: PRC", Amount)]
        [InlineData(-1, "Record 1: EOD<TAB>Y", "EOD\tY")]
        [InlineData(-1, "Record 1: REP<TAB>I<TAB>32032024", "REP\tI\t32032024\t31032024")]
        [InlineData(-1212, "Record 2: ITM", Sale, "ITM\tRozok\t2\t0.15\t0.31\t1", Cash, End)]
        [InlineData(-1213, "Record 2: ITM", Sale, "ITM\tRozok\t1\t0.155\t0.155\t1", Cash, End)]
        [InlineData(-1200, "Record 1: BFR", Sale, Rolls, Milk, Card, End)]
        [InlineData(-1201, "Record 5: PAY", Sale, Rolls, Milk, Cash, Card, End)]
        [InlineData(-1, "Record 2: DSC", Sale, Discount, Rolls, Cash, End)]
        public void ValidationNamesTheBrokenRecord(int code, string error, params string[] records)
        {
            Run run = OnPrinter(records);
            Assert.Equal(code, run.Validation);
            Assert.StartsWith(error, run.Error);
        }

        [Fact]
        public void SaleScriptPrintsItsLinesDiscountAndPayments()
        {
            Run run = OnPrinter(SaleScript);
            Assert.Equal(0, run.Validation);
            Assert.Equal(0, run.Result);
            Assert.Equal(new[] { "Pokladničný doklad", "20240302_101112" }, run.Store.GetReceipt().Split(new[] { Environment.NewLine }, StringSplitOptions.None).Take(2));
            // The discount prints as a positive 0.10 here, and the receipt ends at the last
            // payment with no change line.
            Assert.EndsWith(string.Join(Environment.NewLine, "Rozok 2 x 0.15 = 0.30", "Mlieko 1.5 x 1.20 = 1.80", "Zlava 0.10", "Karta 1.00", "Hotovost 5.00"), run.Store.GetReceipt());
        }

        [Fact]
        public void EKasaModelRefusesAnItemOnACashIn()
        {
            // The same cash-in script is valid on the Printer model; only the eKasa check rejects
            // record 3, the ITM line.
            Run run = RunScript(enm_FiskalModel.Euro_eKasa, new string[0], CashIn, Amount, Rolls, End);
            Assert.Equal(-114, run.Validation);
            Assert.Equal("Typ dokladu: Úhrada faktúry, Vklad, Výber nesmie obsahovať položky ! Record 3: ITM<TAB>Rozok<TAB>2<TAB>0.15<TAB>0.30<TAB>1", run.Error);
        }

        [Fact]
        public void EmptyScriptCreatesNoDocument()
        {
            // The empty record passes validation (Result is only set after it), so -1210 comes
            // from opening or printing.
            Assert.Equal(-1210, OnPrinter("").Result);
        }

        [Fact]
        public void ResponseWriterWritesTheReceiptAsJsonOrXml()
        {
            Run run = OnPrinter(CashIn, Amount, End);
            string folder = TestSupport.NewFolder();
            var writer = new ReceiptFileWriter(folder, "FiscalBatchProcessing.response");
            var response = new jResponse("1.0") { result = new jResult("ok"), receipt = run.Store.GetReceipt() };

            // The flag picks the format: false writes JSON and true writes XML, both to the same
            // file, which the second call overwrites.
            Assert.True(writer.SaveResponse(response, false, run.Store));
            string json = File.ReadAllText(Path.Combine(folder, "FiscalBatchProcessing.response"));
            Assert.Contains("\"receipt\":\"Vklad", json);
            Assert.Contains("20240302_101112", json);

            Assert.True(writer.SaveResponse(response, true, run.Store));
            string xml = File.ReadAllText(Path.Combine(folder, "FiscalBatchProcessing.response"));
            Assert.Contains("<header>Vklad</header>", xml);
            Assert.Contains("<transactionId>20240302_101112</transactionId>", xml);
            // XML keeps the amount's three decimals, unlike the printed receipt.
            Assert.Contains("<totalValue>12.500</totalValue>", xml);
            Assert.Contains("<paymentTyp>1</paymentTyp>", xml);
            var document = new System.Xml.XmlDocument();
            // Loading the whole file proves the XML is well-formed, not only that it contains the
            // substrings.
            document.Load(Path.Combine(folder, "FiscalBatchProcessing.response"));
            Assert.Equal("Vklad", document.SelectSingleNode("//header").InnerText);
        }

        [Fact]
        public void TestModelShowsEndOfDay()
        {
            Run run = null;
            // The Test model reports through message boxes; CloseMessageBoxes closes them and
            // returns what they showed, while the lambda sets run as a side effect.
            var shown = TestSupport.CloseMessageBoxes(() => run = RunScript(enm_FiskalModel.Test, new string[0], "EOD\tZ"));
            Assert.Equal(0, run.Result);
            Assert.Equal(new[] { "EndOfDay" }, shown);
        }
    }
}
