using System;
using System.Globalization;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;

namespace FiscalProcessing
{
  /// <summary>
  /// Starts FiscalBatchProcessing with one command text per call and waits for it to end. One
  /// Process instance is reused, so ExitCode always refers to the latest run. The form creates a
  /// new runner for each button click.
  /// </summary>
  class CommandRunner
  {
    private System.Diagnostics.Process process = new System.Diagnostics.Process(); // Pre vykonanie príkazu

    // Konštanty pre definovanie interného formátu FBDF
    private const byte LineFeed = 0x0A;       // 10d
    private const byte CarriageReturn = 0x0D; // 13d
    private const char Tabulator = '\t';
    private const char VerticalBar = '|';

    private int iDelayTime; // pre počítanie času po exec.operácie
    private bool exited;    // či skončil proces

    /// <summary>
    /// Zadanie hotovostnej operácie v Hotovostném buffri - PayIn/PayOut vklady/výbery.
    /// </summary>
    public bool CashOperation(char cashOperation, double Amount)
    {
      try
      {
        string commandText = string.Empty; // Reťazec, ktorý sa použije ako parameter príkazu
        string receiptKind = string.Empty; // Parameter pre hotovostné vklady/výbery

        // Only 'I' and 'O' are accepted. Anything else, including the blank the form starts with,
        // shows a message and runs nothing.
        switch (cashOperation)
        {
          case 'I':
            receiptKind = "CASHIN";
            break;
          case 'O':
            receiptKind = "CASHOUT";
            break;
          default:
            MessageBox.Show("Nedefinovaný typ operácie !");
            return false;
        }

        // Records are joined by '|' and their fields by tabs, and are sent in this order: BFR with
        // the CASHIN or CASHOUT kind and a 15-character yyyyMMdd_HHmmss stamp, then PRC with the
        // amount, then EFR.
        commandText = "BFR" + Tabulator + "FISREC" + Tabulator + receiptKind + Tabulator + "1" + Tabulator + System.DateTime.Now.ToString("yyyyMMdd_HHmmss") + VerticalBar; // Pred CashOut alebo CashIn vždy záznam FISREC o vkladoch či výberoch hotovosti
        // InvariantCulture keeps a dot as the decimal separator whatever the Windows locale, and
        // three decimals are always written: 12.5 becomes "12.500" and 1234 becomes "1234.000".
        commandText += "PRC" + Tabulator + Amount.ToString("0.000", CultureInfo.InvariantCulture) + Tabulator + "1" + Tabulator + VerticalBar;
        commandText += "EFR" + Tabulator + "1";

        // Spustenie FiscalBatchProcessing v samostatnom procese
        RunProcess("FiscalBatchProcessing", commandText);

        // Zobrazenie informácie ak je chyba
        if (this.process.ExitCode != 0)
        {
          MessageBox.Show(string.Format("Vykonávanie príkazu skončilo chybou: {0}", this.process.ExitCode), "Fiscal Batch Application", MessageBoxButtons.OK, MessageBoxIcon.Hand);
          return false;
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
    /// Vykonanie prehľadovej alebo dennej fiskálnej uzávierky
    /// </summary>
    public bool RunClosure(char ReportType)
    {
      try
      {
        string pReportText = string.Empty;  // Text príkazu pre FiscalBatchProcessing

        // ReportType is sent unchanged; the form passes 'Z' for the daily and 'X' for the overview
        // closure.
        pReportText = "EOD" + Tabulator + ReportType.ToString(); // Typ fiskálnej uzávierky je paramtrom príkazu, ktorý sa odošle do spustenej FiscalBatchProcessing

        // Spustenie FiscalBatchProcessing v samostatnom procese
        RunProcess("FiscalBatchProcessing", pReportText);
        
        // Zobrazenie informácie ak je chyba
        if (this.process.ExitCode != 0) // Zobrazenie informácie ak je chyba
        {
          MessageBox.Show(string.Format("Vykonávanie príkazu skončilo chybou: {0}", this.process.ExitCode), "Fiscal Batch Application", MessageBoxButtons.OK, MessageBoxIcon.Hand);
          return false;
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
    /// Tlač sumáre tržieb za obdobie
    /// </summary>
    /// <param name="dateFrom">Počiatočný dátum</param>
    /// <param name="dateTo">Koncový dátum</param>
    public bool PrintPeriodReport(DateTime dateFrom, DateTime dateTo)
    {
      try
      {
        string pReportText = string.Empty;  // Text príkazu pre FiscalBatchProcessing
        // Dates go as ddMMyyyy, eight digits with no separators. Only the date part of the picker
        // value is sent, and the time is dropped.
        pReportText = "REP" + Tabulator + "I" + Tabulator + dateFrom.ToString("ddMMyyyy") + Tabulator + dateTo.ToString("ddMMyyyy");

        // Spustenie FiscalBatchProcessing v samostatnom procese
        RunProcess("FiscalBatchProcessing", pReportText);
        
        if (this.process.ExitCode != 0) // Zobrazenie informácie ak je chyba
        {
          MessageBox.Show(string.Format("Vykonávanie príkazu skončilo chybou: {0}", this.process.ExitCode), "Fiscal Batch Application", MessageBoxButtons.OK, MessageBoxIcon.Hand);
          return false;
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
    /// Opakovaná evidencia čiakajúcich (nezaevidovaných) tržieb
    /// </summary>
    public bool RepeatUnregisteredReceipts()
    {
      try
      {
        string commandText = string.Empty;  // Text príkazu pre FiscalBatchProcessing
        commandText = "EET";

        // Spustenie FiscalBatchProcessing v samostatnom procese
        RunProcess("FiscalBatchProcessing", commandText);

        if (this.process.ExitCode != 0) // Zobrazenie informácie ak je chyba
        {
          MessageBox.Show(string.Format("Vykonávanie príkazu skončilo chybou: {0}", this.process.ExitCode), "Fiscal Batch Application", MessageBoxButtons.OK, MessageBoxIcon.Hand);
          return false;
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
    /// Interval uzávierka EET
    /// </summary>
    /// <param name="dateFrom">Počiatočný dátum</param>
    /// <param name="dateTo">Koncový dátum</param>
    public bool SendEetInterval(DateTime dateFrom, DateTime dateTo)
    {
      try
      {
        string pReportText = string.Empty;  // Text príkazu pre FiscalBatchProcessing
        pReportText = "EET" + Tabulator + "I" + Tabulator + dateFrom.ToString("ddMMyyyy") + Tabulator + dateTo.ToString("ddMMyyyy");

        // Spustenie FiscalBatchProcessing v samostatnom procese
        RunProcess("FiscalBatchProcessing", pReportText);

        if (this.process.ExitCode != 0) // Zobrazenie informácie ak je chyba
        {
          MessageBox.Show(string.Format("Vykonávanie príkazu skončilo chybou: {0}", this.process.ExitCode), "Fiscal Batch Application", MessageBoxButtons.OK, MessageBoxIcon.Hand);
          return false;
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
    /// Vykonanie jednoznačno definovaného príkazu.
    /// </summary>
    /// <param name="pProgramName">Názov programu, ktorý bude použitý pre vykonanie príkazu</param>
    /// <param name="pParameters">Definičný text príkazu v FBDF</param>
    public void RunProcess(string pProgramName, string pParameters)
    {
      // Reset on each call so a reused runner does not see the previous run's flag or elapsed
      // time.
      this.iDelayTime = 0;
      this.exited = false;
      try
      {
        process.StartInfo.FileName = pProgramName;
        // The whole command is wrapped in double quotes so its tabs stay inside one argument. The
        // command text therefore must not contain a double quote of its own.
        process.StartInfo.Arguments = "\"" + pParameters + "\"";
        process.StartInfo.CreateNoWindow = true;
        process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

        // POTREBNE aktivovat eventy procesu
        process.EnableRaisingEvents = true;
        // Zachytenie konca procesu
        process.Exited += new System.EventHandler(process_Exited);

        process.Start();        
      }
      catch (Exception ex)
      {
        MessageBox.Show("An error occurred trying to start process \"{0}\":\n" + ex.Message, pProgramName);
        // When Start fails nothing waits, so the caller's read of ExitCode throws and ends in its
        // own catch.
        return;
      }
      // Polls every 100 ms and gives up after about 30 seconds: iDelayTime first exceeds 30000 on
      // the 301st pass, after 300 sleeps. It then returns whether or not the program has ended,
      // and callers read ExitCode right after.
      while (!exited)
      {
        this.iDelayTime += 100;
        if (this.iDelayTime > 30000)
          break;
        Thread.Sleep(100);
      }
    }

    /// <summary>
    /// Udalosť vygenerovaná procesom pri skončení
    /// </summary>
    /// <param name="sender">Zdroj, ktorý predáva informáciu</param>
    /// <param name="e">Parameter, ktorý v sebe nenesie informáciu</param>
    private void process_Exited(object sender, EventArgs e)
    {
      this.exited = true;
    }
 }
}
