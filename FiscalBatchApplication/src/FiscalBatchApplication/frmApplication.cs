/*
 * Windows Forms front end that shows the configuration file and turns button clicks into commands
 * for a separate processing program. On load it hides the licence and EET tabs, then lists the
 * configuration lines and brings the EET tab back only if a line enables it. Each click handler
 * creates a new CommandRunner, passes it values read from the controls, and shows a success box
 * only when the call returns true. On failure the runner shows its own error box, so the handlers
 * show nothing in that case.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FiscalProcessing;

namespace FiscalBatchApplication
{
  /// <summary>
  /// Hlavný formulár Fiscal Batch Application
  /// </summary>
  public class frmApplication : Form
  {
    private System.ComponentModel.IContainer components;
    private TabControl tabControl;
    private TabPage tbpLicence;
    private TabPage tbpConfig;
    private MenuStrip menuStrip1;
    private ToolStripMenuItem oAplikáciiToolStripMenuItem;
    private TabPage tbpFunction;
    private ListBox lsbConfiguration;
    private Button btnGenerate;
    private TextBox textBox1;
    private Label label1;
    private TextBox textBox3;
    private Label label3;
    private Button btnActivate;
    private TextBox textBox2;
    private Label label2;
    private Button btnMakeCashInOut;
    private GroupBox groupBox1;
    private TextBox txbCashAmount;
    private RadioButton rdbCashOut;
    private RadioButton rdbCashIn;
    private GroupBox groupBox2;
    private RadioButton rdbBalanceX;
    private RadioButton rdbBalanceZ;
    private Button btnMakeReport;
    private TabPage tbpEET;
    private GroupBox groupBox3;
    private Button btnRepeatedEvidenceReceipts_EET;
    private GroupBox groupBox4;
    private DateTimePicker dtpDátumDo_EET;
    private DateTimePicker dtpDátumOd_EET;
    private Button btnPrintIntervalReport_EET;
    private Label label5;
    private Label label4;
    private GroupBox groupBox5;
    private Label label6;
    private Label label7;
    private DateTimePicker dtpDátumDo;
    private DateTimePicker dtpDátumOd;
    private Button btnPrintIntervalReport;

    /// <summary>
    /// Konstruktor formulára
    /// </summary>
    public frmApplication()
    {
      // This call must run first, because it creates every control and wires the Load and Click
      // handlers that the rest of the form relies on.
      this.InitializeComponent();
    }

    /// <summary>
    /// Načítanie aktuálneho obsahu konfiguračného súboru a kontrola zobrazenia EET
    /// </summary>
    /// <param name="sender">Objekt, ktorý vygeneroval udalosť</param>
    /// <param name="e">Argumenty udalosti, ktoré obsahuje procedúra</param>
    private void frmApplication_Load(object sender, EventArgs e)
    {
      // Licencia a EET tab
      this.tabControl.TabPages.Remove(this.tbpLicence);
      // InitializeComponent added all four pages. Removing them here, before the configuration is
      // read, means the EET tab returns only when the file enables it. No code in this form adds
      // the licence tab back.
      this.tabControl.TabPages.Remove(tbpEET);

      // Načítanie obsahu konfiguračného súboru
      this.LoadConfigFile();
    }

    /// <summary>
    /// Načítanie obsahu konfiguračného súboru
    /// </summary>
    private bool LoadConfigFile()
    {
      // Any exception, such as a missing or locked file, shows its message and returns false.
      // Lines that were already listed stay in the list, and the Load handler ignores the return
      // value.
      try
      {
        // The file name is relative, so it resolves against the current working directory and not
        // the folder of the executable. Encoding.Default is the system's default code page.
        string[] lines = System.IO.File.ReadAllLines("FiscalBatchProcessing.cfg", System.Text.Encoding.Default);
        foreach (string line in lines)
        {
          // The Length test runs first so that Substring(0,1) never runs on an empty line. A line
          // holding only spaces is not skipped.
          if (line.Length == 0 || line.Substring(0,1) == "#")
            continue;
          
          // The raw line is listed. Afterwards, a line containing both "Component" and "EET"
          // anywhere, matched case-sensitively, adds the EET tab at the end of the tab row.
          this.lsbConfiguration.Items.Add(line);

          // EET tab
          if (line.Contains("Component") && line.Contains("EET"))
            this.tabControl.TabPages.Add(this.tbpEET);
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Vyvolanie vkladu/vyberu v hotovostnom bufri
    /// </summary>
    /// <param name="sender">Objekt, ktorý vygeneroval udalosť</param>
    /// <param name="e">Argumenty udalosti, ktoré obsahuje procedúra</param>
    private void btnMakeCashInOut_Click(object sender, EventArgs e)
    {
      // Vytvorenie objektu pre volanie FiscalBatchProcessing
      CommandRunner runner = new CommandRunner();
      // rdbCashIn starts checked and shares groupBox1 with rdbCashOut, so one of 'I' or 'O' is
      // normally set. If ' ' were passed, CashOperation would report an undefined operation and
      // return false.
      char cashOperation = ' ';
      double amount = 0;

      // Zistí sa požadovaný typ vykonaného príkazu
      if (this.rdbCashIn.Checked) cashOperation = 'I'; // Operácia CashIn
      if (this.rdbCashOut.Checked) cashOperation = 'O'; // Operácia CashOut
      // The text is parsed with the current culture, so on a comma-decimal culture "12,50" gives
      // 12.5, which the runner sends as "12.500". Zero and negative amounts pass this check.
      if (!double.TryParse(this.txbCashAmount.Text, out amount))
      {
        MessageBox.Show("Nesprávne zadaná suma hotovostnej operácie !");
        return;
      }

      if (runner.CashOperation(cashOperation, amount))
        MessageBox.Show("Príkaz prebehol úspešne.", "Fiscal Batch Application", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>
    /// Opakovaná evidencia čakajúcich (nezaevidovaných) tržieb
    /// </summary>
    /// <param name="sender">Objekt, ktorý vygeneroval udalosť</param>
    /// <param name="e">Argumenty udalosti, ktoré obsahuje procedúra</param>
    private void btnRepeatedEvidenceReceipts_EET_Click(object sender, EventArgs e)
    {
      // Vytvorenie objektu pre volanie FiscalBatchProcessing
      CommandRunner runner = new CommandRunner();

      // The runner sends the bare command "EET" with no arguments.
      if (runner.RepeatUnregisteredReceipts())
        MessageBox.Show("Příkaz proběhl úspěšně.", "Fiscal Batch Application", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>
    /// Intervalová uzávierka EET
    /// </summary>
    /// <param name="sender">Objekt, ktorý vygeneroval udalosť</param>
    /// <param name="e">Argumenty udalosti, ktoré obsahuje procedúra</param>
    private void btnPrintIntervalReport_EET_Click(object sender, EventArgs e)
    {
      // Vytvorenie objektu pre volanie FiscalBatchProcessing
      CommandRunner runner = new CommandRunner();

      // Only the day, month and year reach the command, as ddMMyyyy, so the time part of each
      // picker is dropped. Nothing checks that the start date comes before the end date.
      if (runner.SendEetInterval(this.dtpDátumOd_EET.Value, this.dtpDátumDo_EET.Value))
        MessageBox.Show("Příkaz proběhl úspěšně.", "Fiscal Batch Application", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>
    /// Denná alebo prehľadová uzávierka
    /// </summary>
    /// <param name="sender">Objekt, ktorý vygeneroval udalosť</param>
    /// <param name="e">Argumenty udalosti, ktoré obsahuje procedúra</param>
    private void btnMakeReport_Click(object sender, EventArgs e)
    {
      // Vytvorenie objektu pre volanie FiscalBatchProcessing
      CommandRunner runner = new CommandRunner();
      // rdbBalanceX starts checked, so the default is 'X', which sends "EOD" followed by a tab and
      // "X". Choosing the other option sends 'Z'.
      char typeOfReport = ' ';

      // Pozrie sa aký report je požadovaný
      if (this.rdbBalanceZ.Checked) typeOfReport = 'Z'; // Daný typ výstupu
      if (this.rdbBalanceX.Checked) typeOfReport = 'X'; // Daný typ výstupu

      if (runner.RunClosure(typeOfReport))
        MessageBox.Show("Príkaz prebehol úspešne.", "Fiscal Batch Application", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>
    /// Sumárna intervalová uzávierka
    /// </summary>
    /// <param name="sender">Objekt, ktorý vygeneroval udalosť</param>
    /// <param name="e">Argumenty udalosti, ktoré obsahuje procedúra</param>
    private void btnPrintIntervalReport_Click(object sender, EventArgs e)
    {
      // Vytvorenie objektu pre volanie FiscalBatchProcessing
      CommandRunner runner = new CommandRunner();

      // This works like the EET interval handler, but sends the "REP" command instead of "EET".
      if (runner.PrintPeriodReport(this.dtpDátumOd.Value, this.dtpDátumDo.Value))
        MessageBox.Show("Příkaz proběhl úspěšně.", "Fiscal Batch Application", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>
    /// O aplikácii
    /// </summary>
    /// <param name="sender">Objekt, ktorý vygeneroval udalosť</param>
    /// <param name="e">Argumenty udalosti, ktoré obsahuje procedúra</param>
    private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
    {
      // exePath
      string exePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Application.ExecutablePath), "FiscalBatchApplication.exe");
      // processingPath
      string processingPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Application.ExecutablePath), "FiscalBatchProcessing.exe");

      // Both paths are built from the executable's folder, so the processing program is expected
      // to sit beside this one.
      string infoString = string.Empty;
      // GetVersionInfo throws for a missing file. The empty catch then swallows the error, so no
      // box appears at all, even if the first version was read.
      try
      {
        // Info o FiscalBatchApplication
        System.Diagnostics.FileVersionInfo versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(exePath);
        // FileVersion is null when the file has no version resource, and in that case its line is
        // left out.
        if (versionInfo.FileVersion != null)
          infoString = "FiscalBatchApplication ver." + versionInfo.FileVersion;

        // The newline is added only after a first line, so the second version never starts with a
        // blank line.
        if (!string.IsNullOrEmpty(infoString))
          infoString += Environment.NewLine;

        // Info FiscalBatchProcessing
        versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(processingPath);
        if (versionInfo.FileVersion != null)
          infoString += "FiscalBatchProcessing ver." + versionInfo.FileVersion;

        MessageBox.Show(infoString, "O aplikácii");
      }
      catch
      {
      }
    }

    protected override void Dispose(bool disposing)
    {
      // components is disposed only when Dispose is called explicitly and the container exists.
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// SuspendLayout and ResumeLayout bracket the setup, so layout runs once at the end. The tab
    /// pages are added in the order Config, Function, EET, Licence, which gives the order the Load
    /// handler later changes.
    /// </summary>
    private void InitializeComponent()
    {
      this.tabControl = new TabControl();
      this.tbpConfig = new TabPage();
      this.lsbConfiguration = new ListBox();
      this.tbpFunction = new TabPage();
      this.groupBox2 = new GroupBox();
      this.rdbBalanceX = new RadioButton();
      this.rdbBalanceZ = new RadioButton();
      this.btnMakeReport = new Button();
      this.groupBox1 = new GroupBox();
      this.txbCashAmount = new TextBox();
      this.btnMakeCashInOut = new Button();
      this.rdbCashOut = new RadioButton();
      this.rdbCashIn = new RadioButton();
      this.tbpEET = new TabPage();
      this.groupBox4 = new GroupBox();
      this.label5 = new Label();
      this.label4 = new Label();
      this.dtpDátumDo_EET = new DateTimePicker();
      this.dtpDátumOd_EET = new DateTimePicker();
      this.btnPrintIntervalReport_EET = new Button();
      this.groupBox3 = new GroupBox();
      this.btnRepeatedEvidenceReceipts_EET = new Button();
      this.tbpLicence = new TabPage();
      this.textBox3 = new TextBox();
      this.label3 = new Label();
      this.btnActivate = new Button();
      this.textBox2 = new TextBox();
      this.label2 = new Label();
      this.btnGenerate = new Button();
      this.textBox1 = new TextBox();
      this.label1 = new Label();
      this.menuStrip1 = new MenuStrip();
      this.oAplikáciiToolStripMenuItem = new ToolStripMenuItem();
      this.groupBox5 = new GroupBox();
      this.label6 = new Label();
      this.label7 = new Label();
      this.dtpDátumDo = new DateTimePicker();
      this.dtpDátumOd = new DateTimePicker();
      this.btnPrintIntervalReport = new Button();
      this.tabControl.SuspendLayout();
      this.tbpConfig.SuspendLayout();
      this.tbpFunction.SuspendLayout();
      this.groupBox2.SuspendLayout();
      this.groupBox1.SuspendLayout();
      this.tbpEET.SuspendLayout();
      this.groupBox4.SuspendLayout();
      this.groupBox3.SuspendLayout();
      this.tbpLicence.SuspendLayout();
      this.menuStrip1.SuspendLayout();
      this.groupBox5.SuspendLayout();
      this.SuspendLayout();
      // 
      // tabControl
      // 
      this.tabControl.Controls.Add(this.tbpConfig);
      this.tabControl.Controls.Add(this.tbpFunction);
      this.tabControl.Controls.Add(this.tbpEET);
      this.tabControl.Controls.Add(this.tbpLicence);
      this.tabControl.Location = new Point(12, 27);
      this.tabControl.Name = "tabControl";
      this.tabControl.SelectedIndex = 0;
      this.tabControl.Size = new Size(360, 260);
      this.tabControl.TabIndex = 0;
      // 
      // tbpConfig
      // 
      this.tbpConfig.Controls.Add(this.lsbConfiguration);
      this.tbpConfig.Location = new Point(4, 22);
      this.tbpConfig.Name = "tbpConfig";
      this.tbpConfig.Padding = new Padding(3);
      this.tbpConfig.Size = new Size(352, 234);
      this.tbpConfig.TabIndex = 1;
      this.tbpConfig.Text = "Konfigurácia";
      this.tbpConfig.UseVisualStyleBackColor = true;
      // 
      // lsbConfiguration
      // 
      this.lsbConfiguration.FormattingEnabled = true;
      this.lsbConfiguration.Location = new Point(3, 7);
      this.lsbConfiguration.Name = "lsbConfiguration";
      this.lsbConfiguration.Size = new Size(346, 225);
      this.lsbConfiguration.TabIndex = 0;
      // 
      // tbpFunction
      // 
      this.tbpFunction.Controls.Add(this.groupBox5);
      this.tbpFunction.Controls.Add(this.groupBox2);
      this.tbpFunction.Controls.Add(this.groupBox1);
      this.tbpFunction.Location = new Point(4, 22);
      this.tbpFunction.Name = "tbpFunction";
      this.tbpFunction.Size = new Size(352, 234);
      this.tbpFunction.TabIndex = 2;
      this.tbpFunction.Text = "Funkcie";
      this.tbpFunction.UseVisualStyleBackColor = true;
      // 
      // groupBox2
      // 
      this.groupBox2.Controls.Add(this.rdbBalanceX);
      this.groupBox2.Controls.Add(this.rdbBalanceZ);
      this.groupBox2.Controls.Add(this.btnMakeReport);
      this.groupBox2.Location = new Point(3, 80);
      this.groupBox2.Name = "groupBox2";
      this.groupBox2.Size = new Size(346, 71);
      this.groupBox2.TabIndex = 17;
      this.groupBox2.TabStop = false;
      this.groupBox2.Text = "Uzávierky";
      // 
      // rdbBalanceX
      // 
      this.rdbBalanceX.AutoSize = true;
      this.rdbBalanceX.Checked = true;
      this.rdbBalanceX.Location = new Point(6, 42);
      this.rdbBalanceX.Name = "rdbBalanceX";
      this.rdbBalanceX.Size = new Size(129, 17);
      this.rdbBalanceX.TabIndex = 15;
      this.rdbBalanceX.TabStop = true;
      this.rdbBalanceX.Text = "prehľadová uzávierka";
      this.rdbBalanceX.UseVisualStyleBackColor = true;
      // 
      // rdbBalanceZ
      // 
      this.rdbBalanceZ.AutoSize = true;
      this.rdbBalanceZ.Location = new Point(6, 19);
      this.rdbBalanceZ.Name = "rdbBalanceZ";
      this.rdbBalanceZ.Size = new Size(104, 17);
      this.rdbBalanceZ.TabIndex = 14;
      this.rdbBalanceZ.TabStop = true;
      this.rdbBalanceZ.Text = "denná uzávierka";
      this.rdbBalanceZ.UseVisualStyleBackColor = true;
      // 
      // btnMakeReport
      // 
      this.btnMakeReport.Location = new Point(190, 39);
      this.btnMakeReport.Name = "btnMakeReport";
      this.btnMakeReport.Size = new Size(150, 23);
      this.btnMakeReport.TabIndex = 13;
      this.btnMakeReport.Text = "Vykonať";
      this.btnMakeReport.UseVisualStyleBackColor = true;
      this.btnMakeReport.Click += new EventHandler(this.btnMakeReport_Click);
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.txbCashAmount);
      this.groupBox1.Controls.Add(this.btnMakeCashInOut);
      this.groupBox1.Controls.Add(this.rdbCashOut);
      this.groupBox1.Controls.Add(this.rdbCashIn);
      this.groupBox1.Location = new Point(3, 3);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new Size(346, 71);
      this.groupBox1.TabIndex = 16;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "Hotovostné operácie";
      // 
      // txbCashAmount
      // 
      this.txbCashAmount.Location = new Point(6, 42);
      this.txbCashAmount.Name = "txbCashAmount";
      this.txbCashAmount.Size = new Size(150, 20);
      this.txbCashAmount.TabIndex = 17;
      // 
      // btnMakeCashInOut
      // 
      this.btnMakeCashInOut.Location = new Point(190, 39);
      this.btnMakeCashInOut.Name = "btnMakeCashInOut";
      this.btnMakeCashInOut.Size = new Size(150, 23);
      this.btnMakeCashInOut.TabIndex = 15;
      this.btnMakeCashInOut.Text = "Vykonať";
      this.btnMakeCashInOut.UseVisualStyleBackColor = true;
      this.btnMakeCashInOut.Click += new EventHandler(this.btnMakeCashInOut_Click);
      // 
      // rdbCashOut
      // 
      this.rdbCashOut.AutoSize = true;
      this.rdbCashOut.Location = new Point(63, 19);
      this.rdbCashOut.Name = "rdbCashOut";
      this.rdbCashOut.Size = new Size(51, 17);
      this.rdbCashOut.TabIndex = 16;
      this.rdbCashOut.TabStop = true;
      this.rdbCashOut.Text = "výber";
      this.rdbCashOut.UseVisualStyleBackColor = true;
      // 
      // rdbCashIn
      // 
      this.rdbCashIn.AutoSize = true;
      this.rdbCashIn.Checked = true;
      this.rdbCashIn.Location = new Point(6, 19);
      this.rdbCashIn.Name = "rdbCashIn";
      this.rdbCashIn.Size = new Size(51, 17);
      this.rdbCashIn.TabIndex = 15;
      this.rdbCashIn.TabStop = true;
      this.rdbCashIn.Text = "vklad";
      this.rdbCashIn.UseVisualStyleBackColor = true;
      // 
      // tbpEET
      // 
      this.tbpEET.Controls.Add(this.groupBox4);
      this.tbpEET.Controls.Add(this.groupBox3);
      this.tbpEET.Location = new Point(4, 22);
      this.tbpEET.Name = "tbpEET";
      this.tbpEET.Size = new Size(352, 234);
      this.tbpEET.TabIndex = 3;
      this.tbpEET.Text = "EET";
      this.tbpEET.UseVisualStyleBackColor = true;
      // 
      // groupBox4
      // 
      this.groupBox4.Controls.Add(this.label5);
      this.groupBox4.Controls.Add(this.label4);
      this.groupBox4.Controls.Add(this.dtpDátumDo_EET);
      this.groupBox4.Controls.Add(this.dtpDátumOd_EET);
      this.groupBox4.Controls.Add(this.btnPrintIntervalReport_EET);
      this.groupBox4.Location = new Point(3, 157);
      this.groupBox4.Name = "groupBox4";
      this.groupBox4.Size = new Size(346, 74);
      this.groupBox4.TabIndex = 18;
      this.groupBox4.TabStop = false;
      this.groupBox4.Text = "Intervalová uzávierka";
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new Point(6, 47);
      this.label5.Name = "label5";
      this.label5.Size = new Size(21, 13);
      this.label5.TabIndex = 19;
      this.label5.Text = "Do";
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new Point(6, 22);
      this.label4.Name = "label4";
      this.label4.Size = new Size(21, 13);
      this.label4.TabIndex = 18;
      this.label4.Text = "Od";
      // 
      // dtpDátumDo_EET
      // 
      this.dtpDátumDo_EET.CustomFormat = "d.M.yyyy";
      this.dtpDátumDo_EET.Format = DateTimePickerFormat.Custom;
      this.dtpDátumDo_EET.Location = new Point(33, 45);
      this.dtpDátumDo_EET.Name = "dtpDátumDo_EET";
      this.dtpDátumDo_EET.Size = new Size(100, 20);
      this.dtpDátumDo_EET.TabIndex = 17;
      // 
      // dtpDátumOd_EET
      // 
      this.dtpDátumOd_EET.CustomFormat = "d.M.yyyy";
      this.dtpDátumOd_EET.Format = DateTimePickerFormat.Custom;
      this.dtpDátumOd_EET.Location = new Point(33, 19);
      this.dtpDátumOd_EET.Name = "dtpDátumOd_EET";
      this.dtpDátumOd_EET.Size = new Size(100, 20);
      this.dtpDátumOd_EET.TabIndex = 16;
      // 
      // btnPrintIntervalReport_EET
      // 
      this.btnPrintIntervalReport_EET.Location = new Point(190, 42);
      this.btnPrintIntervalReport_EET.Name = "btnPrintIntervalReport_EET";
      this.btnPrintIntervalReport_EET.Size = new Size(150, 23);
      this.btnPrintIntervalReport_EET.TabIndex = 15;
      this.btnPrintIntervalReport_EET.Text = "Vykonať";
      this.btnPrintIntervalReport_EET.UseVisualStyleBackColor = true;
      this.btnPrintIntervalReport_EET.Click += new EventHandler(this.btnPrintIntervalReport_EET_Click);
      // 
      // groupBox3
      // 
      this.groupBox3.Controls.Add(this.btnRepeatedEvidenceReceipts_EET);
      this.groupBox3.Location = new Point(3, 3);
      this.groupBox3.Name = "groupBox3";
      this.groupBox3.Size = new Size(346, 51);
      this.groupBox3.TabIndex = 17;
      this.groupBox3.TabStop = false;
      this.groupBox3.Text = "Opakovaná evidence nezaevidované tržby";
      // 
      // btnRepeatedEvidenceReceipts_EET
      // 
      this.btnRepeatedEvidenceReceipts_EET.Location = new Point(190, 19);
      this.btnRepeatedEvidenceReceipts_EET.Name = "btnRepeatedEvidenceReceipts_EET";
      this.btnRepeatedEvidenceReceipts_EET.Size = new Size(150, 23);
      this.btnRepeatedEvidenceReceipts_EET.TabIndex = 15;
      this.btnRepeatedEvidenceReceipts_EET.Text = "Vykonať";
      this.btnRepeatedEvidenceReceipts_EET.UseVisualStyleBackColor = true;
      this.btnRepeatedEvidenceReceipts_EET.Click += new EventHandler(this.btnRepeatedEvidenceReceipts_EET_Click);
      // 
      // tbpLicence
      // 
      this.tbpLicence.Controls.Add(this.textBox3);
      this.tbpLicence.Controls.Add(this.label3);
      this.tbpLicence.Controls.Add(this.btnActivate);
      this.tbpLicence.Controls.Add(this.textBox2);
      this.tbpLicence.Controls.Add(this.label2);
      this.tbpLicence.Controls.Add(this.btnGenerate);
      this.tbpLicence.Controls.Add(this.textBox1);
      this.tbpLicence.Controls.Add(this.label1);
      this.tbpLicence.Location = new Point(4, 22);
      this.tbpLicence.Name = "tbpLicence";
      this.tbpLicence.Padding = new Padding(3);
      this.tbpLicence.Size = new Size(352, 234);
      this.tbpLicence.TabIndex = 0;
      this.tbpLicence.Text = "Licencia";
      this.tbpLicence.UseVisualStyleBackColor = true;
      // 
      // textBox3
      // 
      this.textBox3.Location = new Point(6, 155);
      this.textBox3.Multiline = true;
      this.textBox3.Name = "textBox3";
      this.textBox3.ScrollBars = ScrollBars.Vertical;
      this.textBox3.Size = new Size(340, 73);
      this.textBox3.TabIndex = 7;
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new Point(6, 139);
      this.label3.Name = "label3";
      this.label3.Size = new Size(84, 13);
      this.label3.TabIndex = 6;
      this.label3.Text = "Aktívna licencia";
      // 
      // btnActivate
      // 
      this.btnActivate.Location = new Point(196, 113);
      this.btnActivate.Name = "btnActivate";
      this.btnActivate.Size = new Size(150, 23);
      this.btnActivate.TabIndex = 5;
      this.btnActivate.Text = "Aktivovať licenciu";
      this.btnActivate.UseVisualStyleBackColor = true;
      // 
      // textBox2
      // 
      this.textBox2.Location = new Point(6, 87);
      this.textBox2.Name = "textBox2";
      this.textBox2.Size = new Size(340, 20);
      this.textBox2.TabIndex = 4;
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new Point(6, 71);
      this.label2.Name = "label2";
      this.label2.Size = new Size(75, 13);
      this.label2.TabIndex = 3;
      this.label2.Text = "Aktivačný kód";
      // 
      // btnGenerate
      // 
      this.btnGenerate.Location = new Point(196, 45);
      this.btnGenerate.Name = "btnGenerate";
      this.btnGenerate.Size = new Size(150, 23);
      this.btnGenerate.TabIndex = 2;
      this.btnGenerate.Text = "Generovať kód";
      this.btnGenerate.UseVisualStyleBackColor = true;
      // 
      // textBox1
      // 
      this.textBox1.Location = new Point(6, 19);
      this.textBox1.Name = "textBox1";
      this.textBox1.Size = new Size(340, 20);
      this.textBox1.TabIndex = 1;
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new Point(6, 3);
      this.label1.Name = "label1";
      this.label1.Size = new Size(90, 13);
      this.label1.TabIndex = 0;
      this.label1.Text = "Objednávací kód";
      // 
      // menuStrip1
      // 
      this.menuStrip1.Items.AddRange(new ToolStripItem[] { this.oAplikáciiToolStripMenuItem });
      this.menuStrip1.Location = new Point(0, 0);
      this.menuStrip1.Name = "menuStrip1";
      this.menuStrip1.Size = new Size(384, 24);
      this.menuStrip1.TabIndex = 1;
      this.menuStrip1.Text = "menuStrip1";
      // 
      // oAplikáciiToolStripMenuItem
      // 
      this.oAplikáciiToolStripMenuItem.Alignment = ToolStripItemAlignment.Right;
      this.oAplikáciiToolStripMenuItem.Name = "oAplikáciiToolStripMenuItem";
      this.oAplikáciiToolStripMenuItem.Size = new Size(74, 20);
      this.oAplikáciiToolStripMenuItem.Text = "O aplikácii";
      this.oAplikáciiToolStripMenuItem.Click += new EventHandler(this.aboutToolStripMenuItem_Click);
      // 
      // groupBox5
      // 
      this.groupBox5.Controls.Add(this.label6);
      this.groupBox5.Controls.Add(this.label7);
      this.groupBox5.Controls.Add(this.dtpDátumDo);
      this.groupBox5.Controls.Add(this.dtpDátumOd);
      this.groupBox5.Controls.Add(this.btnPrintIntervalReport);
      this.groupBox5.Location = new Point(3, 157);
      this.groupBox5.Name = "groupBox5";
      this.groupBox5.Size = new Size(346, 74);
      this.groupBox5.TabIndex = 19;
      this.groupBox5.TabStop = false;
      this.groupBox5.Text = "Intervalová uzávierka";
      // 
      // label6
      // 
      this.label6.AutoSize = true;
      this.label6.Location = new Point(6, 47);
      this.label6.Name = "label6";
      this.label6.Size = new Size(21, 13);
      this.label6.TabIndex = 19;
      this.label6.Text = "Do";
      // 
      // label7
      // 
      this.label7.AutoSize = true;
      this.label7.Location = new Point(6, 22);
      this.label7.Name = "label7";
      this.label7.Size = new Size(21, 13);
      this.label7.TabIndex = 18;
      this.label7.Text = "Od";
      // 
      // dtpDátumDo
      // 
      this.dtpDátumDo.CustomFormat = "d.M.yyyy";
      this.dtpDátumDo.Format = DateTimePickerFormat.Custom;
      this.dtpDátumDo.Location = new Point(33, 45);
      this.dtpDátumDo.Name = "dtpDátumDo";
      this.dtpDátumDo.Size = new Size(100, 20);
      this.dtpDátumDo.TabIndex = 17;
      // 
      // dtpDátumOd
      // 
      this.dtpDátumOd.CustomFormat = "d.M.yyyy";
      this.dtpDátumOd.Format = DateTimePickerFormat.Custom;
      this.dtpDátumOd.Location = new Point(33, 19);
      this.dtpDátumOd.Name = "dtpDátumOd";
      this.dtpDátumOd.Size = new Size(100, 20);
      this.dtpDátumOd.TabIndex = 16;
      // 
      // btnPrintIntervalReport
      // 
      this.btnPrintIntervalReport.Location = new Point(190, 42);
      this.btnPrintIntervalReport.Name = "btnPrintIntervalReport";
      this.btnPrintIntervalReport.Size = new Size(150, 23);
      this.btnPrintIntervalReport.TabIndex = 15;
      this.btnPrintIntervalReport.Text = "Vykonať";
      this.btnPrintIntervalReport.UseVisualStyleBackColor = true;
      this.btnPrintIntervalReport.Click += new EventHandler(this.btnPrintIntervalReport_Click);
      // 
      // frmApplication
      // 
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(384, 299);
      this.Controls.Add(this.tabControl);
      this.Controls.Add(this.menuStrip1);
      this.MainMenuStrip = this.menuStrip1;
      this.Name = "frmApplication";
      this.StartPosition = FormStartPosition.CenterScreen;
      this.Text = "Fiscal Batch Application";
      this.Load += new EventHandler(this.frmApplication_Load);
      this.tabControl.ResumeLayout(false);
      this.tbpConfig.ResumeLayout(false);
      this.tbpFunction.ResumeLayout(false);
      this.groupBox2.ResumeLayout(false);
      this.groupBox2.PerformLayout();
      this.groupBox1.ResumeLayout(false);
      this.groupBox1.PerformLayout();
      this.tbpEET.ResumeLayout(false);
      this.groupBox4.ResumeLayout(false);
      this.groupBox4.PerformLayout();
      this.groupBox3.ResumeLayout(false);
      this.tbpLicence.ResumeLayout(false);
      this.tbpLicence.PerformLayout();
      this.menuStrip1.ResumeLayout(false);
      this.menuStrip1.PerformLayout();
      this.groupBox5.ResumeLayout(false);
      this.groupBox5.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
