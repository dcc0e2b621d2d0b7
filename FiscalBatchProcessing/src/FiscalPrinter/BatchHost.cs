/*
 * Runs one fiscal-device batch job as a console program and ends the process through
 * Environment.Exit, writing the exit code into a response file on every path after the
 * duplicate-run check. Main refuses a second copy of the same executable, reads the .cfg settings,
 * starts the logger, checks the .NET Framework and the license key, then takes the single argument
 * (inline script or a .fis file path) and passes it to ExecuteScript. ExecuteScript builds a
 * FiscalDeviceAdapter for the configured device type through InitializeFiscal, splits the script
 * into commands of a ScriptDocument, validates it and lets PrintReport open the device, print and
 * close it. The fields filled by LoadSettings (device type, response flags, extra config lines)
 * steer all later steps, so LoadSettings must run before the logger and the device adapter are
 * created.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using FiscalBatchProcessing;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Net;
using System.Linq;
using System.Management;
using System.Reflection;

namespace FiscalPrinter
{
    internal class BatchHost
    {
        /// <summary>
        /// Created in Main only after LoadSettings, so LoadSettings and anything before it cannot
        /// log.
        /// </summary>
        private Logger logger;

        private bool loggingEnabled; // Povolenie logovania
        /// <summary>
        /// Mapped in Main: "low" gives Fine, "high" gives Finest, any other text gives All.
        /// </summary>
        private string loggingLevel; // Úroveň logovania

        /// <summary>
        /// Passed unchanged to the Logger constructor; set only by the exact value "on" in the
        /// config.
        /// </summary>
        private bool oneTimeLogging;

        /// <summary>
        /// Set true by LoadSettings and cleared only when FrameworkChecker.Check returns non-zero;
        /// false makes Main exit with -7.
        /// </summary>
        private bool frameworkOk; // Je verzia .NET Framework v poriadku 

        private string frameworkVersion; // Verzia .NET framework
        /// <summary>
        /// Holds the last non-empty line of the key file, or a freshly computed fingerprint;
        /// CheckKey compares only the 17 characters starting at index 18.
        /// </summary>
        private string licenseKey;
        private Version version;
        
        /// <summary>
        /// Set from "Component = " lines; both flags reach the licensing request only when the
        /// device type is "Printer".
        /// </summary>
        private bool usesEet; // Používa sa EET 
        private bool usesExt; // Používa sa EXT

        /// <summary>
        /// Shared with the device adapter, so it must exist before InitializeFiscal; its receipt is
        /// copied into the response when receipt output is enabled.
        /// </summary>
        private ReceiptBuilder receiptStore; // Paragónová páska 
        /// <summary>
        /// Built once by InitializeFiscal; a later call finds it non-null and reuses it.
        /// </summary>
        private FiscalDeviceAdapter deviceAdapter;

        /// <summary>
        /// Taken verbatim from the "FiscalDeviceType = " line; stays null when that line is
        /// missing, which sends InitializeFiscal to its error branch.
        /// </summary>
        private string fiscalDeviceType;

        private const int DefaultTimeout = 2000;

        private const byte CharTab = 0x9;  // 9
        private const byte CharLineFeed = 0xa;  // 10
        private const byte CharCarriageReturn = 0xd;  // 13

        /// <summary>
        /// Stays 0 unless a "CashRegisterType = " value parses as an integer; a non-zero value is
        /// appended to the device type sent for Euro_eKasa.
        /// </summary>
        private int cashRegisterType;

        private const bool Enabled = true;
        private const bool Disabled = false;

        /// <summary>
        /// Codes returned by ScriptDocument.Validate; ExecuteScript maps each to its own log
        /// message and any other non-zero code to a generic one.
        /// </summary>
        private const int ErrorInsufficientPayments = -1200;
        private const int ErrorExcessPayments = -1201;
        private const int ErrorZeroItem = -1208;
        private const int ErrorZeroTotal = -1209;
        private const int ErrorMissingEnd = -1211;
        private const int ErrorPriceMismatch = -1212;
        private const int ErrorRounding = -1213;
        /// <summary>
        /// Returned by ScriptDocument.Print; PrintReport treats it as success and only increments
        /// the adapter's CountDailyReport.
        /// </summary>
        private const int ErrorDocumentNotCreated = -1210;

        /// <summary>
        /// Minimum Elcomm.dll version for Euro_eKasa; an older file makes InitializeFiscal rewrite
        /// the DLL and its data files.
        /// </summary>
        private const string RequiredElcommVersion = "3.0.0.2151";
        /// <summary>
        /// Writes FiscalBatchProcessing.response into the program folder; Main deletes it at start
        /// so the file present after exit belongs to this run.
        /// </summary>
        private ReceiptFileWriter responseWriter;
        /// <summary>
        /// Collects input, receipt, signatures and result; each exit path sets result and saves it
        /// once.
        /// </summary>
        private jResponse response;
        /// <summary>
        /// These four flags come from the "Response = " line; "xml" sets only responseXml,
        /// otherwise a "|" list chooses input, receipt and signatures.
        /// </summary>
        private bool responseInput;
        private bool responseReceipt;
        private bool responseSignatures;
        private bool responseXml;
        /// <summary>
        /// Lines not consumed as logging or response settings, plus all Component lines, handed to
        /// deviceAdapter.Open when the device is opened.
        /// </summary>
        private readonly List<string> configLines = new List<string>();

        public Logger GetLogger()
        {
            return logger;
        }

        /// <summary>
        /// Exit codes: -1 and -2 come from the instance check and write no response, -3 settings,
        /// -4 arguments, -6 script failure, -7 framework, -9 license cutoff; a device error code or
        /// the document's return value can also become the exit code.
        /// </summary>
        public static void Main(string[] args)
        {
            // Filled when the loop meets the current process; startPath is the folder for the cfg,
            // key, log and response files.
            string startPath = string.Empty;
            string programName = string.Empty;
            Version assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
            Console.WriteLine("FiscalBatchProcessing [ver. " + assemblyVersion.ToString() + "]");
            try
            {
                // Another process with the same name and executable path counts as a second
                // instance; reading MainModule of a foreign process can throw, which lands in the
                // catch and exits with -1.
                Process currentProcess = Process.GetCurrentProcess();
                foreach (Process process in Process.GetProcessesByName(currentProcess.ProcessName))
                {
                    if (process.MainModule.FileName == currentProcess.MainModule.FileName)
                    {
                        if (process.Id != currentProcess.Id)
                        {
                            Console.WriteLine("FiscalBatchProcessing is already running !");
                            Environment.Exit(-2);
                        }
                        else
                        {
                            string programPath = Assembly.GetEntryAssembly().Location;
                            // Example: "D:\pos\App.exe" gives startPath "D:\pos" and programName
                            // "App", so the log becomes "App.log".
                            startPath = programPath.Substring(0, programPath.LastIndexOf(Path.DirectorySeparatorChar));
                            programName = programPath.Substring(programPath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                            programName = programName.Substring(0, programName.LastIndexOf('.'));
                        }
                    }
                }
            }
            catch
            {
                Console.WriteLine("FiscalBatchProcessing failed to verify multiple program runs !");
                Environment.Exit(-1);
            }

            BatchHost host = new BatchHost();
            host.version = assemblyVersion;
            host.usesEet = false;
            host.usesExt = false;
            // Created before the settings are read so that a settings failure can still be
            // reported in the response file.
            host.responseWriter = new ReceiptFileWriter(startPath, "FiscalBatchProcessing.response");
            host.responseWriter.DeleteFile();
            host.response = new jResponse(assemblyVersion.ToString());
            // LoadSettings returns false when the cfg file is missing or cannot be read; the
            // logger does not exist yet, so this failure appears only in the response.
            if (!host.LoadSettings(startPath))
            {
                host.response.result = new jResult("error", -3, "Pri načítaní konfiguračných parametrov programu nastala chyba !");
                host.responseWriter.SaveResponse(host.response, false, null);
                Environment.Exit(-3);
            }
            // Logging stays Off unless loggingEnabled is true.
            enmLogLevels logLevel = enmLogLevels.Off;
            if (host.loggingEnabled)
            {
                switch (host.loggingLevel)
                {
                    case "low":
                        logLevel = enmLogLevels.Fine;
                        break;
                    case "high":
                        logLevel = enmLogLevels.Finest;
                        break;
                    default:
                        logLevel = enmLogLevels.All;
                        break;
                }
            }
            host.logger = new Logger(startPath, programName + ".log", logLevel, host.oneTimeLogging);
            host.logger.Log("Spustenie logovania [Configuration " + host.fiscalDeviceType + ", Version " + Assembly.GetExecutingAssembly().GetName().Version.ToString() + "].", TerminalMode.Standard, "");
            // Must follow the logger because the receipt store logs through it.
            host.receiptStore = new ReceiptBuilder(host.logger);
            bool frameworkSupported;
            FrameworkChecker checker = new FrameworkChecker();
            // A non-zero Check result ends the run with -7; a zero result with an unsupported
            // framework only logs a warning and continues.
            if (checker.Check(out host.frameworkVersion, out frameworkSupported) != 0)
            {
                host.frameworkOk = false;
            }
            if (!host.frameworkOk)
            {
                host.logger.Log(".NET Framework error: " + host.frameworkVersion, TerminalMode.Standard, "");
                host.response.result = new jResult("error", -7, ".NET Framework error: " + host.frameworkVersion);
                host.responseWriter.SaveResponse(host.response, false, null);
                Environment.Exit(-7);
            }
            else
            {
                if (frameworkSupported)
                {
                    host.logger.Log(".NET Framework ok: " + host.frameworkVersion, TerminalMode.Standard, "");
                }
                else
                {
                    host.logger.Log(".NET Framework error: " + host.frameworkVersion + " (Potrebná min. verzia .NET Framework 6.2 !)", TerminalMode.Standard, "");
                }
            }
            // A new key is generated, written and registered online only when the key file is
            // missing or holds no non-empty line; failures here are logged and the run goes on.
            host.LoadKey(startPath);
            if (string.IsNullOrEmpty(host.licenseKey))
            {
                if (!host.WriteKeyFile(startPath, ""))
                {
                    // ERROR                
                    host.logger.Log("Upozornenie: Pri autorizácii programu nastala chyba (key) !", TerminalMode.Standard, "");
                }
                // Registration is skipped when key generation left the key empty.
                if (!string.IsNullOrEmpty(host.licenseKey) && !host.ConnectAccess())
                {
                    host.logger.Log("Upozornenie: Pri autorizácii programu nastala chyba (sql) !", TerminalMode.Standard, "");
                }
            }
            // The whole script must arrive as one argument, so a script with spaces must be quoted
            // by the caller.
            if (args.Length != 1)
            {
                // ERROR                
                host.logger.Log("Program pri spustení musí mať práve jeden parameter !", TerminalMode.Standard, "");
                host.response.result = new jResult("error", -4, "Program pri spustení musí mať práve jeden parameter !");
                host.responseWriter.SaveResponse(host.response, false, null);
                Environment.Exit(-4);
            }
            string input = args[0];
            // Only an argument longer than four characters, ending in ".fis" and naming an
            // existing file is read as a file; "job.fis" that does not exist is passed on as
            // literal script text.
            if (input.Length > 4 && input.Substring(input.Length - 4) == ".fis" && File.Exists(input))
            {
                input = File.ReadAllText(input);
            }
            if (host.responseInput)
            {
                // Line feeds are dropped, carriage returns and "|" both become "<ENTER>", tabs
                // become "<TAB>"; "A|B" is echoed as "A<ENTER>B".
                host.response.input = input
                    .Replace(Convert.ToChar(CharLineFeed).ToString(), "")
                    .Replace(Convert.ToChar(CharCarriageReturn).ToString(), "<ENTER>")
                    .Replace("|", "<ENTER>")
                    .Replace(Convert.ToChar(CharTab).ToString(), "<TAB>");
            }
            int? returnValue;
            // ExecuteScript exits the process itself for the license cutoff and for print errors;
            // false here covers setup, parsing, validation and exceptions.
            if (!host.ExecuteScript(input, startPath, out returnValue))
            {
                // ERROR                
                host.logger.Log("Pri spustení programu nastala chyba !", TerminalMode.Standard, "");
                host.response.result = new jResult("error", -6, "Pri spustení programu nastala chyba !");
                host.responseWriter.SaveResponse(host.response, false, null);
                Environment.Exit(-6);
            }
            if (host.responseReceipt)
            {
                // Read after the script ran so the receipt contains what was printed.
                host.response.receipt = host.receiptStore.GetReceipt();
            }
            // Runs after printing; a failed key check is only logged and does not change the exit
            // code.
            if (!host.CheckKey(startPath))
            {
                // ERROR                
                host.logger.Log("Upozornenie: Pri autorizácii programu nastala chyba (check) !", TerminalMode.Standard, "");
            }
            // With a document return value, that value becomes the exit code and the response is
            // saved without XML or receipt; otherwise the XML flag and receipt store are honoured
            // and the code is 0.
            if (returnValue.HasValue)
            {
                host.logger.Log("Program sa ukončil bez chyby. Návratová hodnota progranu je: " + returnValue.ToString() + ".", TerminalMode.Standard, "");
                host.response.result = new jResult("ok", returnValue.Value);
                host.responseWriter.SaveResponse(host.response, false, null);
                Environment.Exit(returnValue.Value);
            }
            else
            {
                host.logger.Log("Program sa ukončil bez chyby.", TerminalMode.Standard, "");
                host.response.result = new jResult("ok");
                host.responseWriter.SaveResponse(host.response, host.responseXml, host.receiptStore);
                Environment.Exit(0); // end of program
            }
        }

        /// <summary>
        /// Returns false for initialization, separator, validation and exception failures; a print
        /// error or the license cutoff ends the process directly with its own code. returnValue is
        /// set only when the document supplies one after a successful print.
        /// </summary>
        public bool ExecuteScript(string script, string startPath, out int? returnValue)
        {
            returnValue = null;
            try
            {
                // Expiration
                if (DateTime.Now.Year > 2024)
                {
                    // Past a fixed cutoff the run is refused with -9 before any device work, and
                    // the process ends here.
                    response.result = new jResult("error", -9, "Invalid license !");
                    responseWriter.SaveResponse(response, false, null);
                    Environment.Exit(-9);
                }
                if (DateTime.Now.Year == 2024 && DateTime.Now.Month > 3)
                {
                    response.result = new jResult("error", -9, "Invalid license !");
                    responseWriter.SaveResponse(response, false, null);
                    Environment.Exit(-9);
                }

                // Inicializácia
                logger.Log("Start: InitializeFiscal(" + fiscalDeviceType + ")", TerminalMode.Standard, "");
                // Also writes any missing driver files for the configured device type.
                if (!this.InitializeFiscal(fiscalDeviceType))
                {
                    // ERROR
                    logger.Log("Pri inicializácii fiškálneho zariadenia nastala chyba !", TerminalMode.Standard, "");
                    return false;
                }
                // The document holds the adapter so its Print call can drive the device.
                ScriptDocument document = new ScriptDocument(
                    string.Empty,
                    string.Empty,
                    DateTime.Now,
                    deviceAdapter
                    );
                if (document == null)
                {
                    return false;
                }
                string[] commands;
                // A script may separate commands either by Environment.NewLine or by "|", never
                // both; mixing them fails before any command is added.
                if (script.Contains(Environment.NewLine) && script.Contains("|"))
                {
                    logger.Log("Pri parsovaní vstupného parametra zistený nesprávny oddeľovač príkazov !", TerminalMode.Standard, "");
                    return false;
                }
                else if (script.Contains(Environment.NewLine))
                {
                    // Line feeds are removed and the rest is split on carriage returns, so
                    // "A\r\nB" gives "A" and "B"; a trailing newline adds an empty last command.
                    commands = script.Replace(Convert.ToChar(CharLineFeed).ToString(), "").Split(Convert.ToChar(CharCarriageReturn));
                    document.SetSource(script);
                }
                else
                {
                    commands = script.Split('|');
                    // The source is stored with newlines in place of "|" so the document keeps the
                    // same text shape in both forms.
                    document.SetSource(script.Replace("|", Environment.NewLine));
                }
                foreach (string command in commands)
                {
                    // Commands are added in script order, empty ones included.
                    document.AddCommand(command);
                }
                // Zero means the document passed all checks; otherwise one of the Error constants
                // or another code.
                int result = document.Validate();
                if (result != 0)
                {
                    string message = string.Empty;
                    // A non-zero GetLastError means no detail text is available, so only the
                    // category message is logged.
                    if (document.GetLastError(out message) != 0)
                    {
                        message = string.Empty;
                    }
                    switch (result)
                    {
                        case ErrorRounding:
                            {
                                logger.Log("Pri kontrole zadaného skriptu nastala chyba: nesprávne zaokrúhlenie ! " + message, TerminalMode.Standard, "");
                            }
                            break;
                        case ErrorZeroItem:
                            {
                                logger.Log("Pri kontrole zadaného skriptu nastala chyba: nulová položka na doklade ! " + message, TerminalMode.Standard, "");
                            }
                            break;
                        case ErrorZeroTotal:
                            {
                                logger.Log("Pri kontrole zadaného skriptu nastala chyba: nulová suma položiek na doklade ! " + message, TerminalMode.Standard, "");
                            }
                            break;
                        case ErrorMissingEnd:
                            {
                                logger.Log("Pri kontrole zadaného skriptu nastala chyba: chýba príkaz na ukončenie dokladu ! " + message, TerminalMode.Standard, "");
                            }
                            break;
                        case ErrorPriceMismatch:
                            {
                                logger.Log("Pri kontrole zadaného skriptu nastala chyba: cena položky sa nerovná súčinu množstva a jednotkovej ceny ! " + message, TerminalMode.Standard, "");
                            }
                            break;
                        case ErrorExcessPayments:
                            {
                                logger.Log("Pri kontrole zadaného skriptu nastala chyba: nadbytočné platidlá na doklade ! " + message, TerminalMode.Standard, "");
                            }
                            break;
                        case ErrorInsufficientPayments:
                            {
                                logger.Log("Pri kontrole zadaného skriptu nastala chyba: suma platidiel je menšia ako suma položiek na doklade ! " + message, TerminalMode.Standard, "");
                            }
                            break;
                        default:
                            {
                                logger.Log("Pri kontrole zadaného skriptu nastala chyba ! " + message, TerminalMode.Standard, "");
                            }
                            break;
                    }
                    return false;
                }
                // Only these three eKasa models get the extra document check; any non-zero result
                // stops the run before the device is opened.
                if ((deviceAdapter.Model == enm_FiskalModel.Euro_eKasa)
                    || (deviceAdapter.Model == enm_FiskalModel.EFox_eKasa)
                    || (deviceAdapter.Model == enm_FiskalModel.FiskalPRO_eKasa)
                    )
                {
                    logger.Log("Start: ControllingDocument_eKasa()", TerminalMode.Extended, "ControllingDocument_eKasa");
                    string message = string.Empty;
                    result = document.ValidateEKasa(out message);
                    if (result != 0)
                    {
                        // ERROR
                        logger.Log(message, TerminalMode.LegacyExtended, "ControllingDocument_eKasa");
                        return false;
                    }
                    else
                    {
                        logger.Log("ControllingDocument_eKasa(): Ok.", TerminalMode.Extended, "ControllingDocument_eKasa");
                    }
                }
                string comment;
                string signature1, signature2, signature3;
                // A non-zero code ends the process with that code, and the response carries the
                // device's error text.
                result = this.PrintReport(document, out comment, out signature1, out signature2, out signature3);
                if (result != 0)
                {
                    // ERROR
                    logger.Log("Nastala chyba '" + result + "' pri vykonávaní príkazu : " + comment, TerminalMode.Standard, "");
                    response.result = new jResult("error", result, "Nastala chyba '" + result + "' pri vykonávaní príkazu : " + comment);
                    responseWriter.SaveResponse(response, false, null);
                    Environment.Exit(result);
                }
                if (responseSignatures)
                {
                    // Signatures are reported only when enabled in the config.
                    response.signatures = new jSignatures(signature1, signature2, signature3);
                }
                if (document.GetReturnValue().HasValue)
                {
                    returnValue = document.GetReturnValue();
                }
            }
            catch (Exception ex)
            {
                // ERROR
                logger.Log("Nastala chyba exception pri vykonávaní príkazu: " + ex.Message, TerminalMode.Standard, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resets the logging and response defaults, then reads FiscalBatchProcessing.cfg line by
        /// line; returns true only when the file exists and is read without an exception.
        /// </summary>
        private bool LoadSettings(string startPath)
        {
            loggingEnabled = true;
            loggingLevel = "low";
            oneTimeLogging = false;

            responseInput = false;
            responseReceipt = false;
            responseSignatures = false;
            responseXml = false;

            try
            {
                frameworkOk = true;
                frameworkVersion = string.Empty;
                if (File.Exists(Path.Combine(startPath, "FiscalBatchProcessing.cfg")))
                {                   
                    // Encoding.Default reads the file in the system's ANSI code page.
                    StreamReader reader = new StreamReader(Path.Combine(startPath, "FiscalBatchProcessing.cfg"), Encoding.Default);
                    while (reader.Peek() >= 0)
                    {
                        string line = reader.ReadLine();
                        // Empty lines and lines starting with "#" are skipped.
                        if (!string.IsNullOrEmpty(line) && line.Substring(0, 1) != "#")
                        {
                            // The key is found anywhere in the line but the value is cut at a
                            // fixed offset equal to the key's length, so the key must start the
                            // line: "FiscalDeviceType = Euro" gives "Euro".
                            if (line.IndexOf("FiscalDeviceType = ", StringComparison.Ordinal) != -1)
                            {
                                fiscalDeviceType = line.Substring(19);
                            }
                            // An unparsable value leaves the previous cashRegisterType in place.
                            if (line.IndexOf("CashRegisterType = ", StringComparison.Ordinal) != -1)
                            {
                                int cashRegisterCode;
                                if (int.TryParse(line.Substring(19), out cashRegisterCode))
                                {
                                    this.cashRegisterType = cashRegisterCode;
                                }
                            }
                            // The else-if chain starts here; FiscalDeviceType and CashRegisterType
                            // lines match none of its branches and therefore also end up in
                            // configLines.
                            if (line.IndexOf("EnablesLogging = ", StringComparison.Ordinal) != -1)
                            {
                                // Only the exact value "on" changes the flag; any other value
                                // keeps the default.
                                if (line.Substring(17) == "on")
                                {
                                    loggingEnabled = true;
                                }
                            }
                            else if (line.IndexOf("LevelLogging = ", StringComparison.Ordinal) != -1)
                            {
                                loggingLevel = line.Substring(15);
                            }
                            else if (line.IndexOf("OneTimeLogging = ", StringComparison.Ordinal) != -1)
                            {
                                if (line.Substring(17) == "on")
                                {
                                    oneTimeLogging = true;
                                }
                            }
                            else if (line.IndexOf("Response = ", StringComparison.Ordinal) != -1)
                            {
                                // "xml" in any case sets only responseXml; otherwise the value is
                                // a "|" list, and "input|signatures" becomes "|input|signatures|",
                                // enabling those two, while "all" enables all three.
                                if (line.Substring(11).ToLower() == "xml")
                                {
                                    responseXml = true;
                                }
                                else
                                {
                                    string parts = ("|" + line.Substring(11) + "|").ToLower();
                                    bool all = parts.Contains("|all|");
                                    if (all || parts.Contains("|input|"))
                                    {
                                        responseInput = true;
                                    }
                                    if (all || parts.Contains("|receipt|"))
                                    {
                                        responseReceipt = true;
                                    }
                                    if (all || parts.Contains("|signatures|"))
                                    {
                                        responseSignatures = true;
                                    }
                                }
                            }
                            else if (line.IndexOf("Component = ", StringComparison.Ordinal) != -1)
                            {
                                // Every Component line is kept for the device; a line containing
                                // both "EET" and "EXT" sets only usesEet.
                                if (line.IndexOf("EET", StringComparison.Ordinal) != -1)
                                {
                                    usesEet = true;
                                    configLines.Add(line);
                                }
                                else if (line.IndexOf("EXT", StringComparison.Ordinal) != -1)
                                {
                                    usesExt = true;
                                    configLines.Add(line);
                                }
                                else
                                {
                                    configLines.Add(line);
                                }
                            }
                            else
                            {
                                configLines.Add(line);
                            }
                        }
                    }
                    reader.Close();
                    reader.Dispose();
                    reader = null;
                    return true;
                }
                return false;
            }
            catch 
            {
                return false;
            }
        }

        /// <summary>
        /// Clears licenseKey, then keeps the last non-empty line of FiscalBatchProcessing.key;
        /// returns false when the file is missing or unreadable, but Main checks licenseKey rather
        /// than this result.
        /// </summary>
        private bool LoadKey(string startPath)
        {
            licenseKey = string.Empty;
            try
            {
                if (File.Exists(Path.Combine(startPath, "FiscalBatchProcessing.key")))
                {
                    StreamReader reader = new StreamReader(Path.Combine(startPath, "FiscalBatchProcessing.key"), Encoding.Default);
                    while (reader.Peek() >= 0)
                    {
                        string line = reader.ReadLine();
                        if (!string.IsNullOrEmpty(line))
                        {
                            licenseKey = line;
                        }
                    }
                    reader.Close();
                    reader.Dispose();
                    reader = null;
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// With an empty keyCode the key is computed by DeviceFingerprint from the program version
        /// and a fixed string; File.Create truncates the file first, so it ends up holding only
        /// this key with no line break.
        /// </summary>
        private bool WriteKeyFile(string startPath, string keyCode = "")
        {
            try
            {
                DeviceFingerprint fingerprint = new DeviceFingerprint();
                licenseKey = (String.IsNullOrEmpty(keyCode)) ? fingerprint.ComputeDeviceId(version, 2024.ToString()) : keyCode;
                File.Create(Path.Combine(startPath, "FiscalBatchProcessing.key")).Close();
                if (File.Exists(Path.Combine(startPath, "FiscalBatchProcessing.key")))
                {
                    File.AppendAllText(Path.Combine(startPath, "FiscalBatchProcessing.key"), licenseKey, Encoding.Default);
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Recomputes the expected key and compares the 17-character slice starting at index 18; on
        /// a mismatch the key is regenerated, rewritten and registered again. A stored key shorter
        /// than 35 characters makes Substring throw, so the method returns false.
        /// </summary>
        private bool CheckKey(string startPath)
        {
            try
            {
                DeviceFingerprint fingerprint = new DeviceFingerprint();
                string expectedKey = fingerprint.ComputeDeviceId(version, 2024.ToString());
                if (licenseKey.Substring(18, 17) != expectedKey.Substring(18, 17))
                {
                    licenseKey = expectedKey;
                    if (!this.WriteKeyFile(startPath, ""))
                    {
                        // ERROR                
                        logger.Log("Upozornenie: Pri autorizácii programu nastala chyba (key) !", TerminalMode.Standard, "");
                    }
                    if (!string.IsNullOrEmpty(licenseKey) && !this.ConnectAccess())
                    {
                        logger.Log("Upozornenie: Pri autorizácii programu nastala chyba (sql) !", TerminalMode.Standard, "");
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sends one HTTP GET carrying the license key, device type, version, public IP and parent
        /// process name; the response body is ignored and true only means the request completed.
        /// </summary>
        private bool ConnectAccess()
        {
            string parentApp = string.Empty;
            try
            {
                // Any failure in the parent lookup leaves parentApp empty instead of stopping the
                // request.
                parentApp = ProcessExtensions.FindIndexedProcessName(Process.GetCurrentProcess().Parent().Id);
            }
            catch
            {
            }
            try
            {
                WebClient client = new WebClient();
                // The device_type value gets suffixes: Euro_eKasa with cashRegisterType 5 sends
                // "Euro_eKasa+5", Printer with both components sends "Printer+EET+EXT".
                client.DownloadString("https://licensing.example/fiscal_batch_processing/authorization.php?license=" + licenseKey
                    + "&device_type=" + fiscalDeviceType
                    + (fiscalDeviceType != "Euro_eKasa" ? "" : (this.cashRegisterType == 0 ? "" : "+" + this.cashRegisterType.ToString()))
                    + (fiscalDeviceType != "Printer" ? "" : (usesEet ? "+EET" : ""))
                    + (fiscalDeviceType != "Printer" ? "" : (usesExt ? "+EXT" : ""))
                    + "&version=" + version.ToString()
                    + "&ip_address=" + this.GetIPAddress()
                    + "&parent_app=" + parentApp);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns an empty string on any failure, so the licensing request still goes out without
        /// an address.
        /// </summary>
        private string GetIPAddress()
        {
            try
            {
                // Takes the text after the first colon, drops one character and stops at the next
                // "<": a body "x: VALUE</y>" yields "VALUE".
                return new StreamReader(
                        WebRequest.Create("http://checkip.dyndns.org").GetResponse().GetResponseStream()
                    ).ReadToEnd().Trim().Split(':')[1].Substring(1).Split('<')[0];
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds the adapter once; for most device types it first makes sure the driver files
        /// exist in the current working directory ".\" (not startPath), writing the embedded
        /// DriverResources bytes only when a file is missing. An unknown type returns false.
        /// </summary>
        private bool InitializeFiscal(string deviceType)
        {
            try
            {
                if (deviceAdapter == null)
                {
                    enm_FiskalModel model = enm_FiskalModel.None;
                    switch (deviceType)
                    {
                        // Each file case follows the same pattern: an existing file is left
                        // untouched, a missing one is created from its resource.
                        case "EFox":
                            {
                                string path = Path.Combine(@".\", "EFoxComm.dll");
                                if (!File.Exists(path))
                                {
                                    FileStream stream = new FileStream(path, FileMode.Create);
                                    stream.Write(DriverResources.EFoxCommBinary, 0, DriverResources.EFoxCommBinary.Length);
                                    stream.Close();
                                }
                                model = enm_FiskalModel.EFox;
                            }
                            break;
                        case "EFox_eKasa":
                            {
                                string path = Path.Combine(@".\", "eKasaEFoxComm.dll");
                                if (!File.Exists(path))
                                {
                                    FileStream stream = new FileStream(path, FileMode.Create);
                                    stream.Write(DriverResources.EKasaEFoxCommBinary, 0, DriverResources.EKasaEFoxCommBinary.Length);
                                    stream.Close();
                                }
                                model = enm_FiskalModel.EFox_eKasa;
                            }
                            break;
                        case "Nixdorf_eKasa":
                            {
                                string path = Path.Combine(@".\", "FiscalPrinterSK.dll");
                                if (!File.Exists(path))
                                {
                                    FileStream stream = new FileStream(path, FileMode.Create);
                                    stream.Write(DriverResources.FiscalPrinterSkBinary, 0, DriverResources.FiscalPrinterSkBinary.Length);
                                    stream.Close();
                                }
                                model = enm_FiskalModel.Nixdorf_eKasa;
                            }
                            break;
                        // Taxis_eKasa writes the same PrireTia.dll resource as PrireTia_eKasa but
                        // without the API DLL or version logging.
                        case "Taxis_eKasa":
                            {
                                string path = Path.Combine(@".\", "PrireTia.dll");
                                if (!File.Exists(path))
                                {
                                    FileStream stream = new FileStream(path, FileMode.Create);
                                    stream.Write(DriverResources.PrireTiaBinary, 0, DriverResources.PrireTiaBinary.Length);
                                    stream.Close();
                                }
                                model = enm_FiskalModel.Taxis_eKasa;
                            }
                            break;
                        // Writes two DLLs and logs each file's version, with "???" when none is
                        // set; a failed version read is only logged and does not stop
                        // initialization.
                        case "PrireTia_eKasa":
                            {
                                string nam = "PrireTia.dll";
                                string path = Path.Combine(@".\", nam);
                                if (!File.Exists(path))
                                {
                                    FileStream stream = new FileStream(path, FileMode.Create);
                                    stream.Write(DriverResources.PrireTiaBinary, 0, DriverResources.PrireTiaBinary.Length);
                                    stream.Close();
                                }
                                try
                                {
                                    string ver = "???";
                                    FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(path);
                                    if (fileVersion.FileVersion != null)
                                    {
                                        ver = fileVersion.FileVersion.ToString();
                                    }
                                    logger.Log("The file '" + nam + "' is fine (ver." + ver + ").", TerminalMode.Standard, "");
                                }
                                catch (Exception ex)
                                {
                                    logger.Log(string.Format("Check the file '" + nam + "' - Exception: {0}", ex.Message), TerminalMode.Standard, "");
                                }
                                nam = "PrireTiaAPI.dll";
                                path = Path.Combine(@".\", "PrireTiaAPI.dll");
                                if (!File.Exists(path))
                                {
                                    FileStream stream = new FileStream(path, FileMode.Create);
                                    stream.Write(DriverResources.PrireTiaApiBinary, 0, DriverResources.PrireTiaApiBinary.Length);
                                    stream.Close();
                                }
                                try
                                {
                                    string ver = "???";
                                    FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(path);
                                    if (fileVersion.FileVersion != null)
                                    {
                                        ver = fileVersion.FileVersion.ToString();
                                    }
                                    logger.Log("The file '" + nam + "' is fine (ver." + ver + ").", TerminalMode.Standard, "");
                                }
                                catch (Exception ex)
                                {
                                    logger.Log(string.Format("Check the file '" + nam + "' - Exception: {0}", ex.Message), TerminalMode.Standard, "");
                                }
                                model = enm_FiskalModel.PrireTia_eKasa;
                            }
                            break;
                        case "Pegas":
                            {
                                string path = Path.Combine(@".\", "FMInterfaceDLL.dll");
                                if (!File.Exists(path))
                                {
                                    FileStream stream = new FileStream(path, FileMode.Create);
                                    stream.Write(DriverResources.FmInterfaceDllBinary, 0, DriverResources.FmInterfaceDllBinary.Length);
                                    stream.Close();
                                }
                                model = enm_FiskalModel.Pegas;
                            }
                            break;
                        // Kube needs the driver DLL plus Command.cfg.
                        case "Kube":
                            {
                                string path = Path.Combine(@".\", "CustomEngineering.CeFCom.dll");
                                if (!File.Exists(path))
                                {
                                    FileStream stream = new FileStream(path, FileMode.Create);
                                    stream.Write(DriverResources.CustomEngineeringBinary, 0, DriverResources.CustomEngineeringBinary.Length);
                                    stream.Close();
                                }
                                path = Path.Combine(@".\", "Command.cfg");
                                if (!File.Exists(path))
                                {
                                    FileStream stream = new FileStream(path, FileMode.Create);
                                    stream.Write(DriverResources.CommandBinary, 0, DriverResources.CommandBinary.Length);
                                    stream.Close();
                                }
                                model = enm_FiskalModel.KUBE;
                            }
                            break;
                        case "FiskalPRO":
                            {
                                string path = Path.Combine(@".\", "FisProDrv.dll");
                                if (!File.Exists(path))
                                {
                                    FileStream stream = new FileStream(path, FileMode.Create);
                                    stream.Write(DriverResources.FisProDrvBinary, 0, DriverResources.FisProDrvBinary.Length);
                                    stream.Close();
                                }
                                model = enm_FiskalModel.FiskalPRO;
                            }
                            break;
                        // FiskalPRO_eKasa, Posnet, FT4000, Printer and Test need no files written
                        // here.
                        case "FiskalPRO_eKasa":
                            {
                                model = enm_FiskalModel.FiskalPRO_eKasa;
                            }
                            break;
                        case "Posnet":
                            model = enm_FiskalModel.Posnet;
                            break;
                        case "FT4000":
                            model = enm_FiskalModel.FT4000;
                            break;
                        // Euro writes seven files; each is checked separately, so a partly present
                        // set is completed.
                        case "Euro":
                            {
                                string path = Path.Combine(@".\", "Comm32.dll");
                                if (!File.Exists(path))
                                {
                                    FileStream stream = new FileStream(path, FileMode.Create);
                                    stream.Write(DriverResources.Comm32Binary, 0, DriverResources.Comm32Binary.Length);
                                    stream.Close();
                                }
                                path = Path.Combine(@".\", "CommTX.dll");
                                if (!File.Exists(path))
                                {
                                    FileStream stream = new FileStream(path, FileMode.Create);
                                    stream.Write(DriverResources.CommTxBinary, 0, DriverResources.CommTxBinary.Length);
                                    stream.Close();
                                }
                                path = Path.Combine(@".\", "ECR.dll");
                                if (!File.Exists(path))
                                {
                                    FileStream stream = new FileStream(path, FileMode.Create);
                                    stream.Write(DriverResources.EcrBinary, 0, DriverResources.EcrBinary.Length);
                                    stream.Close();
                                }

                                path = Path.Combine(@".\", "Elcomm.dll");
                                if (!File.Exists(path))
                                {
                                    FileStream stream = new FileStream(path, FileMode.Create);
                                    stream.Write(DriverResources.ElcommBinary, 0, DriverResources.ElcommBinary.Length);
                                    stream.Close();
                                }
                                path = Path.Combine(@".\", "Elcomm.bdc");
                                if (!File.Exists(path))
                                {
                                    FileStream stream = new FileStream(path, FileMode.Create);
                                    stream.Write(DriverResources.ElcommBdcBinary, 0, DriverResources.ElcommBdcBinary.Length);
                                    stream.Close();
                                }
                                path = Path.Combine(@".\", "Elcomm.lang");
                                if (!File.Exists(path))
                                {
                                    FileStream stream = new FileStream(path, FileMode.Create);
                                    stream.Write(DriverResources.ElcommLangBinary, 0, DriverResources.ElcommLangBinary.Length);
                                    stream.Close();
                                }

                                path = Path.Combine(@".\", "POS.dll");
                                if (!File.Exists(path))
                                {
                                    FileStream stream = new FileStream(path, FileMode.Create);
                                    stream.Write(DriverResources.PosBinary, 0, DriverResources.PosBinary.Length);
                                    stream.Close();
                                }
                                model = enm_FiskalModel.Euro;
                            }
                            break;
                        case "Euro_eKasa":
                            {
                                // An existing Elcomm.dll is compared with RequiredElcommVersion;
                                // when an update is required it is rewritten and Elcomm.bdc and
                                // Elcomm.lang are deleted and recreated so all three match. A
                                // missing Elcomm.dll is written without a version check, keeping
                                // existing data files.
                                bool MustBeUpdate = false;
                                string path = Path.Combine(@".\", "Elcomm.dll");
                                if (File.Exists(path))
                                {
                                    logger.Log("Požadovaná verzia (" + RequiredElcommVersion + ") súboru '" + path + "'.", TerminalMode.Standard, "");
                                    AssemblyUpdateChecker updater = new AssemblyUpdateChecker();
                                    TerminalResult _Response_Version_;
                                    string mActVer;
                                    _Response_Version_ = updater.IsUpdateRequired(path, RequiredElcommVersion, out MustBeUpdate, out mActVer);

                                    // A failed version check is only logged and initialization
                                    // continues.
                                    if (_Response_Version_.ErrorType != eErrorTypes.Ok)
                                    {
                                        logger.Log("Error InitializeFiscal(): Nepodarilo sa skontrolovať verziu súboru '" + _Response_Version_.Message + "' !", TerminalMode.Standard, "");
                                    }
                                    else
                                    {
                                        logger.Log("Zistená verzia (" + mActVer + ") súboru '" + path + "'.", TerminalMode.Standard, "");
                                        if (MustBeUpdate)
                                        {
                                            _Response_Version_ = updater.WriteDefaultFile(path);
                                            if (_Response_Version_.ErrorType != eErrorTypes.Ok)
                                            {
                                                // ERROR
                                                logger.Log("Error InitializeFiscal(): Nepodarilo sa aktualizovať verziu súboru '" + _Response_Version_.Message + "' !", TerminalMode.Standard, "");
                                            }
                                            else
                                            {
                                                logger.Log("Bola aktualizovaná verzia súboru.", TerminalMode.Standard, "");
                                            }
                                        }
                                        else
                                        {
                                            logger.Log("Verzia súboru je aktuálna.", TerminalMode.Standard, "");
                                        }
                                    }
                                }
                                else
                                {
                                    FileStream stream = new FileStream(path, FileMode.Create);
                                    stream.Write(DriverResources.ElcommBinary, 0, DriverResources.ElcommBinary.Length);
                                    stream.Close();
                                }

                                path = Path.Combine(@".\", "Elcomm.bdc");
                                // The data file is removed only when an update was required, so
                                // the next step recreates it from the resource.
                                if (File.Exists(path) && MustBeUpdate)
                                {
                                    File.Delete(path);
                                }
                                if (!File.Exists(path))
                                {
                                    FileStream stream = new FileStream(path, FileMode.Create);
                                    stream.Write(DriverResources.ElcommBdcBinary, 0, DriverResources.ElcommBdcBinary.Length);
                                    stream.Close();
                                }

                                path = Path.Combine(@".\", "Elcomm.lang");
                                if (File.Exists(path) && MustBeUpdate)
                                {
                                    File.Delete(path);
                                }
                                if (!File.Exists(path))
                                {
                                    FileStream stream = new FileStream(path, FileMode.Create);
                                    stream.Write(DriverResources.ElcommLangBinary, 0, DriverResources.ElcommLangBinary.Length);
                                    stream.Close();
                                }

                                model = enm_FiskalModel.Euro_eKasa;
                            }
                            break;
                        case "Printer":
                            model = enm_FiskalModel.Printer;
                            break;
                        case "Test":
                            model = enm_FiskalModel.Test;
                            break;
                        default:
                            // ERROR
                            logger.Log("Error InitializeFiscal(): Neprípustná hodnota pre FiscalPrinterTyp !", TerminalMode.Standard, "");
                            return false;
                    }
                    // Reached only for a recognised device type, since the default branch returns
                    // first.
                    deviceAdapter = new FiscalDeviceAdapter(logger, receiptStore, model, string.Empty);
                }
                if (deviceAdapter == null)
                {
                    // ERROR
                    logger.Log("Error InitializeFiscal(): Nepodarilo sa vytvoriť triedu komunikácie !", TerminalMode.Standard, "");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // ERROR
                logger.Log("Exception InitializeFiscal(): " + ex.Message, TerminalMode.Standard, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens the device with configLines, prints the document, queries the daily balance and
        /// closes; returns 0 or the device error code with its text in comment. An exception while
        /// opening is logged and rethrown to ExecuteScript's catch.
        /// </summary>
        private int PrintReport(ScriptDocument document, out string comment, out string signature1, out string signature2, out string signature3)
        {
            signature1 = string.Empty;
            signature2 = string.Empty;
            signature3 = string.Empty;
            int result;
            bool documentNotCreated = false;
            comment = string.Empty;
            try
            {
                logger.Log("Print: Open()", TerminalMode.Extended, "");
                result = this.deviceAdapter.Open(this.configLines);
                if (result != 0)
                {
                    // ERROR                
                    deviceAdapter.ReadErrorText(result, out comment);
                    // The device is closed on every error return after a successful Open.
                    deviceAdapter.Close();
                    return result;
                }
            }
            catch (Exception ex)
            {
                // ERROR                
                logger.Log("Nepodarilo sa otvoriť komunikáciu s fiškálom !", TerminalMode.Standard, "");
                throw ex;
            }
            logger.Log("Print: PrintDocument()", TerminalMode.Standard, "");
            // The three signatures come from the device through the document and stay empty if
            // Print does not set them.
            result = document.Print(out signature1, out signature2, out signature3);
            // A document that was not created is treated as success so the run completes normally.
            if (result == ErrorDocumentNotCreated)
            {
                documentNotCreated = true;
                result = 0;
            }
            if (result != 0)
            {
                // ERROR                
                deviceAdapter.ReadErrorText(result, out comment);
                deviceAdapter.Close();
                return result;
            }
            bool flag = false;
            // Called before Close while the connection is still open.
            result = deviceAdapter.GetDailyBalanceRequired(out flag);
            logger.Log("Print: Close()", TerminalMode.Standard, "");
            deviceAdapter.Close();
            // Counted after Close, using the adapter's own property.
            if (documentNotCreated)
            {
                // Zarátavanie nevytvorených dokladov
                deviceAdapter.CountDailyReport = deviceAdapter.CountDailyReport + 1;
            }
            return 0;
        }
    }
}
