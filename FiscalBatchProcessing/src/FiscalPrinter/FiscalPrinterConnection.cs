/*
 * Drives a fiscal printer over a serial port behind the IFiscalDevice interface, where only
 * opening, closing, X and Z daily reports, the balance check and error texts do any work and most
 * other members throw NotImplementedException. Open parses configuration lines for the port name
 * and speed, Initialize turns them into a PortSettings value, and OpenPort builds and opens the
 * SerialPort that WritePort and ClosePort later use. Open must therefore run before
 * PrintDailyReport or Close. Methods report 0 for success, -1 for a command that was not sent and
 * -2 for an exception, and ReadErrorText turns these codes into text.
 */
using FiscalBatchProcessing;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace FiscalPrinter
{
  internal class FiscalPrinterConnection : FiscalDeviceAdapter.IFiscalDevice
  {
    private const string ModelName = "FT4000";
    private const int ResultOk = 0;
    private const int ResultError = -1;
    private const int ResultException = -2;
    private const byte Stx = 2;
    private const byte Tab = 9;
    private const byte Etx = 3;
    private const byte LineFeed = 10;
    private const int DefaultBaudRate = 9600;
    private Logger logger;
    private FiscalPrinterConnection.PortSettings portSettings;
    private SerialPort serialPort;
    /// <summary>
    /// Only GetCountDailyReport and SetCountDailyReport read or write this value; nothing sent to
    /// the device uses it.
    /// </summary>
    private int deviceNumber;
    /// <summary>
    /// Filled by ParsePortSettings from the configuration and passed to Initialize by Open.
    /// </summary>
    private int portNumber;
    private int portSpeed;

    public int GetCountDailyReport() => this.deviceNumber;

    public void SetCountDailyReport(int j) => this.deviceNumber = j;

    public bool GetIsOpen() => throw new NotImplementedException();

    public DateTime GetDeviceTime() => throw new NotImplementedException();

    public int GetStatus() => throw new NotImplementedException();

    public FiscalPrinterConnection(Logger j) => this.logger = j;

    public int Initialize(int j, int k)
    {
      // A speed of zero or below falls back to 9600, so a configuration line with no speed part
      // still gives a usable rate.
      int num = k > 0 ? k : 9600;
      this.logger.Log(string.Concat("Initialize [comPortNumber = ", j.ToString(), ", comPortSpeed = ", (object) num, "]"), TerminalMode.Extended, "FT4000");
      // A fresh PortSettings value replaces the whole previous one, so no setting from an earlier
      // call carries over.
      this.portSettings = new FiscalPrinterConnection.PortSettings();
      this.portSettings.BaudRate = (uint) num;
      this.portSettings.DataBits = (byte) 8;
      this.portSettings.StopBits = StopBits.One;
      this.portSettings.Parity = Parity.None;
      // Port 3, for example, gives "COM3".
      this.portSettings.PortName = "COM" + (object) j;
      this.portSettings.Handshake = Handshake.XOnXOff;
      this.portSettings.DtrEnable = true;
      this.portSettings.RtsEnable = true;
      return 0;
    }

    private int OpenPort()
    {
      this.logger.Log("--> Otvorenie komunikácie [Communication_Open()].", TerminalMode.Extended, "FT4000");
      try
      {
        // Builds the port from the settings made by Initialize, so Initialize must run first.
        this.serialPort = new SerialPort(this.portSettings.PortName, (int) this.portSettings.BaudRate, this.portSettings.Parity, (int) this.portSettings.DataBits, this.portSettings.StopBits);
        // Reads and writes give up after 500 ms, so a printer that does not respond surfaces as a
        // timeout exception.
        this.serialPort.ReadTimeout = 500;
        this.serialPort.WriteTimeout = 500;
        this.serialPort.Handshake = this.portSettings.Handshake;
        this.serialPort.Open();
      }
      catch (Exception ex)
      {
        this.logger.Log("<-- Exception: " + ex.Message, TerminalMode.Extended, "FT4000");
        // Failures such as a missing or busy port become -2, and serialPort keeps whatever the
        // constructor assigned.
        return -2;
      }
      return 0;
    }

    private int ClosePort()
    {
      this.logger.Log("--> Odoslaný príkaz do zariadenia [Communication_Close()].", TerminalMode.Extended, "FT4000");
      try
      {
        // If Open never reached OpenPort, serialPort is null here. The resulting exception is
        // caught and returned as -2.
        this.serialPort.Close();
        this.serialPort.Dispose();
      }
      catch (Exception ex)
      {
        this.logger.Log("<-- Exception: " + ex.Message, TerminalMode.Extended, "FT4000");
        return -2;
      }
      return 0;
    }

    private int WritePort(string j, out string k)
    {
      k = string.Empty;
      this.logger.Log("--> Odoslanie príkazu [Communication_Write()].", TerminalMode.Extended, "FT4000");
      // An empty or null command is rejected before the port is touched, with a message in k and
      // -1.
      if (string.IsNullOrEmpty(j))
      {
        k = "Nie je zadaný príkaz na odoslanie.";
        return -1;
      }
      try
      {
        this.serialPort.Write(j);
      }
      catch (Exception ex)
      {
        // The exception text goes back to the caller in k so it can be logged.
        k = ex.Message;
        this.logger.Log("<-- Exception: " + ex.Message, TerminalMode.Extended, "FT4000");
        return -2;
      }
      return 0;
    }

    private int PrintZReport()
    {
      try
      {
        // The command is two characters: ESC (0x1B) followed by 'd'.
        string text = Convert.ToString('\u001B') + Convert.ToString('d');
        this.logger.Log("--> Odoslaný príkaz do zariadenia [ESC d]. (" + text + ")", TerminalMode.Extended, "FT4000");
        string k;
        // Both -1 and -2 from WritePort come back from here as -1; -2 is left for exceptions
        // thrown outside WritePort.
        if (this.WritePort(text, out k) != 0)
        {
          this.logger.Log("<-- Chyba vo funkcii SendCommand: " + k, TerminalMode.Extended, "FT4000");
          return -1;
        }
      }
      catch
      {
        return -2;
      }
      return 0;
    }

    private int PrintXReport()
    {
      try
      {
        // Same path as PrintZReport, but the second character is 'x'.
        string text = Convert.ToString('\u001B') + Convert.ToString('x');
        this.logger.Log("--> Odoslaný príkaz do zariadenia [ESC x]. (" + text + ")", TerminalMode.Extended, "FT4000");
        string k;
        if (this.WritePort(text, out k) != 0)
        {
          this.logger.Log("<-- Chyba vo funkcii SendCommand: " + k, TerminalMode.Extended, "FT4000");
          return -1;
        }
      }
      catch
      {
        return -2;
      }
      return 0;
    }

    public int BeginCashIn(string j) => throw new NotImplementedException();

    public int BeginCashOut(string j) => throw new NotImplementedException();

    public int BeginNonFiscal() => throw new NotImplementedException();

    public int PrintHeaderLines() => throw new NotImplementedException();

    public int BeginSaleReceipt(string j) => throw new NotImplementedException();

    public int BeginReturn(string j) => throw new NotImplementedException();

    public int BeginSimpleInvoice(string j) => throw new NotImplementedException();

    public int ClearDisplay(int j) => throw new NotImplementedException();

    public int Close()
    {
      this.logger.Log("Ukončenie komunikácie s fiškálnou tlačiarňou.", TerminalMode.Extended, "FT4000");
      int num = this.ClosePort();
      // Passes through the ClosePort result: 0, or -2 when closing threw.
      return num != 0 ? num : 0;
    }

    public int DisplayTextAt(int j, int k, string l) => throw new NotImplementedException();

    /// <summary>
    /// Returns success without sending anything to the printer.
    /// </summary>
    public int ReceiptRoundingCash(int j, int k, string l) => 0;

    public int EndFiscalReceipt(
      bool j,
      out string k,
      out string l,
      out string m)
    {
      k = string.Empty;
      l = string.Empty;
      m = string.Empty;
      throw new NotImplementedException();
    }

    public int PrintFooterLines() => throw new NotImplementedException();

    public int EndNonFiscal(bool j) => throw new NotImplementedException();

    public int PrintCopy(string j, int k, int l) => throw new NotImplementedException();

    public int PrintDailyReport(string j)
    {
      try
      {
        string s = j;
        int num;
        // The comparison is exact and case-sensitive: "Z" prints the Z report, "X" the X report,
        // and anything else, including "z" or null, is logged and gives -1.
        if (!(s == "Z"))
        {
          if (!(s == "X"))
          {
            this.logger.Log(string.Format("EndOfDay('{0}') - Error: {1}", (object) j, (object) "Neznámy typ finančnej uzávierky. (Nesprávne zadaný parameter metódy 'EndOfDay')."), TerminalMode.Extended, "FT4000");
            return -1;
          }
          // A nonzero code from the report method is passed straight back to the caller.
          num = this.PrintXReport();
          if (num != 0)
            return num;
        }
        else
        {
          num = this.PrintZReport();
          if (num != 0)
            return num;
        }
      }
      catch (Exception ex)
      {
        this.logger.Log(string.Format("EndOfDay('{0}') - Exception: {1}", (object) j, (object) ex.Message), TerminalMode.Extended, "FT4000");
        return -2;
      }
      return 0;
    }

    public int PrintDateRangeReport(DateTime j, DateTime k, string l) => throw new NotImplementedException();

    /// <summary>
    /// The printer sends nothing back, so no closure is reported as due.
    /// </summary>
    public int GetDailyBalanceRequired(out bool j)
    {
      j = false;
      return 0;
    }

    public int ReadDateTime(byte j, out DateTime k) => throw new NotImplementedException();

    /// <summary>
    /// The texts of the three results every method returns.
    /// </summary>
    public void ReadErrorText(int j, out string k)
    {
      switch (j)
      {
        case ResultOk:
          k = string.Empty;
          break;
        case ResultError:
          k = "Príkaz nebol odoslaný do zariadenia.";
          break;
        case ResultException:
          k = "Chyba komunikácie s fiškálnou tlačiarňou.";
          break;
        // Any other code, for example 5, yields a text naming that code.
        default:
          k = "Pre kód chyby '" + j + "' nie je známy popis.";
          break;
      }
    }

    public int ReadStatus() => throw new NotImplementedException();

    public int MapPaymentType(string j) => throw new NotImplementedException();

    public int AdjustItem(int j, string k, int l, int m, string n, string o) => throw new NotImplementedException();

    public int AdjustTotal(
      FiscalBatchProcessing.enmAdjustmentType j,
      Decimal k,
      string l,
      Decimal? m = null,
      Decimal? n = null,
      Decimal? o = null,
      Decimal? p = null,
      Decimal? q = null)
    {
      try
      {
        // For a null nullable argument the log shows an empty slot between the commas.
        this.logger.Log(string.Format("AdjustTotal(" + j.ToString() + ", " + k.ToString() + ", " + l + ", " + m.ToString() + ", " + n.ToString() + ", " + (object) o + ", " + (object) p + ", " + q.ToString() + ")"), TerminalMode.Extended, "FT4000");
        // The catch below turns this into -2, so the method logs its arguments and then returns -2
        // on every call.
        throw new NotImplementedException();
      }
      catch (Exception ex)
      {
        this.logger.Log(string.Format("AdjustItem() Exception: {0} - {1} !", (object) ex.HResult.ToString(), (object) ex.Message), TerminalMode.Custom, "FT4000");
        return -2;
      }
    }

    public int Open(List<string> j)
    {
      // Its boolean result is ignored; whatever it stored in portNumber and portSpeed is used
      // either way.
      this.ParsePortSettings(j);
      // Initialize as shown only fills PortSettings, so any failure comes from OpenPort.
      int num1 = this.Initialize(this.portNumber, this.portSpeed);
      if (num1 != 0)
        return num1;
      this.logger.Log("Vytváranie komunikácie s fiškálnym modulom.", TerminalMode.Extended, "FT4000");
      int num2 = this.OpenPort();
      return num2 != 0 ? num2 : 0;
    }

    public int OpenDrawer(int j) => throw new NotImplementedException();

    public int Payment(int j, int k, int l, string m, string n, string o) => throw new NotImplementedException();

    public int PrintNormal(string j) => throw new NotImplementedException();

    public int PrintRecCash(Decimal j, int k, string l) => throw new NotImplementedException();

    public int PrintRecMessage(int j, string k) => throw new NotImplementedException();

    public int ResetDevice() => throw new NotImplementedException();

    public int SaleItem(
      int j,
      string k,
      int l,
      int m,
      int n,
      int o,
      string p,
      string q,
      string r,
      string s,
      string t)
    {
      throw new NotImplementedException();
    }

    private bool ParsePortSettings(List<string> j)
    {
      // Both values are reset so a missing or rejected line leaves 0. Initialize then turns a
      // speed of 0 into 9600, and port 0 becomes "COM0". Open ignores the false return, so a
      // parse failure still goes on to open a port.
      this.portNumber = 0;
      this.portSpeed = 0;
      for (int index = 0; index < j.Count; ++index)
      {
        string str = j[index];
        if (str.Contains("CommunicationPort = "))
        {
          // Characters from index 20 onward are taken; that is exactly the text after
          // "CommunicationPort = " when the key begins the line. "CommunicationPort = COM3:19200"
          // gives "COM3:19200", which splits into "COM3" and "19200".
          string[] strArray = str.Substring(20).Split(':');
          // Three or more parts stop the scan with true, keeping the values found so far.
          if (strArray.Length >= 1 && strArray.Length <= 2)
          {
            if (strArray.Length == 1)
            {
              // With one part, "COM" must open the value: "COM5" sets port 5 and leaves speed 0,
              // and a value without "COM" returns false.
              int num = strArray[0].LastIndexOf("COM");
              if (num != 0)
                return false;
              int result;
              // The digits after "COM" must parse as an integer, so "COMX" returns false.
              if (!int.TryParse(strArray[0].Substring(num + 3), out result))
                return false;
              this.portNumber = result;
            }
            if (strArray.Length == 2)
            {
              int num = strArray[0].LastIndexOf("COM");
              // With two parts, "COM" placed later in the value returns false, while a value
              // lacking "COM" entirely sets neither field and the scan goes on.
              if (num > 0)
                return false;
              if (num == 0)
              {
                int result1;
                if (!int.TryParse(strArray[0].Substring(num + 3), out result1))
                  return false;
                this.portNumber = result1;
                int result2;
                // For "COM3:19200" this gives port 3 and speed 19200; a non-numeric speed returns
                // false after the port has already been stored.
                if (!int.TryParse(strArray[1], out result2))
                  return false;
                this.portSpeed = result2;
              }
            }
          }
          else
            break;
        }
      }
      // Every matching line is processed, so a later "CommunicationPort = " line overwrites values
      // taken from an earlier one.
      return true;
    }

    public int RunSpecialFeature(
      FiscalBatchProcessing.enmSpecialFeature j,
      string k,
      out string l)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Held by value in the portSettings field; Initialize fills it and OpenPort reads the name,
    /// speed, parity, data bits, stop bits and handshake from it.
    /// </summary>
    private struct PortSettings
    {
      public uint BaudRate;
      public byte DataBits;
      public StopBits StopBits;
      public Parity Parity;
      public string PortName;
      public Handshake Handshake;
      public bool DtrEnable;
      public bool RtsEnable;
    }
  }
}
