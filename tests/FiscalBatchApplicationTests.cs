using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using FiscalBatchApplication;
using FiscalProcessing;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The GUI's form and CommandRunner. A stand-in program named FiscalBatchProcessing in the working
    /// folder records the one argument it gets and exits with the code written in the file "code".
    /// </summary>
    public class FiscalBatchApplicationTests : IDisposable
    {
        private readonly string folder = TestSupport.NewFolder();
        private readonly string previous = Environment.CurrentDirectory;

        public FiscalBatchApplicationTests()
        {
            // The script writes its argument with printf '%s', so args.txt holds it with no
            // trailing newline and Sent can be compared exactly. The file is put beside the script
            // through dirname "$0", so the process's working directory does not matter. The exit
            // code is read from "code" on every run, so a test can change it after the form is
            // loaded.
            File.WriteAllText(Path.Combine(folder, "FiscalBatchProcessing"),
                "#!/bin/sh\nprintf '%s' \"$1\" > \"$(dirname \"$0\")/args.txt\"\nexit $(cat \"$(dirname \"$0\")/code\")\n");
            TestSupport.Run("chmod", "+x FiscalBatchProcessing", folder, out _);
            File.WriteAllText(Path.Combine(folder, "code"), "0");
            Environment.CurrentDirectory = folder;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previous;
        }

        /// <summary>
        /// Read only after a run. If the program was never started the file is missing and the read
        /// throws, which is why the parse test checks File.Exists instead.
        /// </summary>
        private string Sent => File.ReadAllText(Path.Combine(folder, "args.txt"));

        private frmApplication LoadForm(string config)
        {
            File.WriteAllText(Path.Combine(folder, "FiscalBatchProcessing.cfg"), config);
            var form = new frmApplication();
            // The form is never shown, so its Load handler is invoked directly. Only then is the
            // configuration read and the list and tabs filled.
            TestSupport.Call(form, "frmApplication_Load", null, EventArgs.Empty);
            return form;
        }

        [Fact]
        public void ConfigurationTabListsLinesAndEetTabFollowsComponentLine()
        {
            // Comment lines and blank lines are left out of the list. The EET tab stays only when
            // a Component line names EET.
            frmApplication form = LoadForm("# comment\n\nFiscalDeviceType = Printer\nComponent = EET\n");
            ListBox list = TestSupport.Field<ListBox>(form, "lsbConfiguration");
            Assert.Equal(new[] { "FiscalDeviceType = Printer", "Component = EET" }, list.Items.Cast<string>());
            TabControl tabs = TestSupport.Field<TabControl>(form, "tabControl");
            Assert.Equal(new[] { "tbpConfig", "tbpFunction", "tbpEET" }, tabs.TabPages.Cast<TabPage>().Select(p => p.Name));

            // Neither Component = EXT nor a separate line called EET brings the EET tab back.
            form = LoadForm("Component = EXT\nEET = on\n");
            tabs = TestSupport.Field<TabControl>(form, "tabControl");
            Assert.Equal(new[] { "tbpConfig", "tbpFunction" }, tabs.TabPages.Cast<TabPage>().Select(p => p.Name));
        }

        [Theory]
        [InlineData("rdbCashIn", "CASHIN")]
        [InlineData("rdbCashOut", "CASHOUT")]
        public void CashButtonSendsCashRecords(string radio, string kind)
        {
            frmApplication form = LoadForm("FiscalDeviceType = Printer\n");
            TestSupport.Field<RadioButton>(form, radio).Checked = true;
            // Formatted in the current culture so the text matches however the form parses it. The
            // program then receives it with three decimals, as 12.500.
            TestSupport.Field<TextBox>(form, "txbCashAmount").Text = (12.5).ToString();
            var shown = TestSupport.CloseMessageBoxes(() => TestSupport.Call(form, "btnMakeCashInOut_Click", null, EventArgs.Empty));
            // The records are joined with '|'. The transaction id is a timestamp of 8 digits, an
            // underscore and 6 digits. The PRC record ends in a tab before the separator.
            Assert.Matches(new Regex("^BFR\tFISREC\t" + kind + "\t1\t\\d{8}_\\d{6}\\|PRC\t12\\.500\t1\t\\|EFR\t1$"), Sent);
            Assert.Equal(new[] { "Príkaz prebehol úspešne." }, shown);
        }

        [Fact]
        public void AmountThatDoesNotParseRunsNothing()
        {
            frmApplication form = LoadForm("FiscalDeviceType = Printer\n");
            TestSupport.Field<TextBox>(form, "txbCashAmount").Text = "12x";
            var shown = TestSupport.CloseMessageBoxes(() => TestSupport.Call(form, "btnMakeCashInOut_Click", null, EventArgs.Empty));
            Assert.Equal(new[] { "Nesprávne zadaná suma hotovostnej operácie !" }, shown);
            // No args.txt means the form refused the amount before starting the program.
            Assert.False(File.Exists(Path.Combine(folder, "args.txt")));
        }

        [Theory]
        [InlineData("rdbBalanceZ", "EOD\tZ")]
        [InlineData("rdbBalanceX", "EOD\tX")]
        public void ClosureButtonSendsEod(string radio, string expected)
        {
            frmApplication form = LoadForm("FiscalDeviceType = Printer\n");
            TestSupport.Field<RadioButton>(form, radio).Checked = true;
            TestSupport.CloseMessageBoxes(() => TestSupport.Call(form, "btnMakeReport_Click", null, EventArgs.Empty));
            Assert.Equal(expected, Sent);
        }

        [Theory]
        [InlineData("btnPrintIntervalReport_Click", "dtpDátumOd", "dtpDátumDo", "REP\tI\t02032024\t31032024")]
        [InlineData("btnPrintIntervalReport_EET_Click", "dtpDátumOd_EET", "dtpDátumDo_EET", "EET\tI\t02032024\t31032024")]
        public void PeriodButtonsSendDates(string handler, string from, string to, string expected)
        {
            frmApplication form = LoadForm("Component = EET\n");
            // The time of day is dropped: 2 March 2024 10:11:12 is sent as 02032024 (ddMMyyyy).
            TestSupport.Field<DateTimePicker>(form, from).Value = new DateTime(2024, 3, 2, 10, 11, 12);
            TestSupport.Field<DateTimePicker>(form, to).Value = new DateTime(2024, 3, 31);
            var shown = TestSupport.CloseMessageBoxes(() => TestSupport.Call(form, handler, null, EventArgs.Empty));
            Assert.Equal(expected, Sent);
            Assert.Equal(new[] { "Příkaz proběhl úspěšně." }, shown);
        }

        [Fact]
        public void RepeatedEvidenceButtonSendsEetAndReportsExitCode()
        {
            frmApplication form = LoadForm("Component = EET\n");
            File.WriteAllText(Path.Combine(folder, "code"), "7");
            var shown = TestSupport.CloseMessageBoxes(() => TestSupport.Call(form, "btnRepeatedEvidenceReceipts_EET_Click", null, EventArgs.Empty));
            Assert.Equal("EET", Sent);
            Assert.Equal(new[] { "Vykonávanie príkazu skončilo chybou: 7" }, shown);
        }
    }
}
