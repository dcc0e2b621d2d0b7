/*
 * Drives a fiscal printer through the CeFCom library object held in printer, and exposes the
 * host-facing IFiscalDevice calls on top of a set of internal helpers that each send one command.
 * Open parses a CommunicationPort parameter and fills a ConnectionSettings for either serial or
 * Ethernet. It then opens the link, finishes any receipt the device reports as open and switches
 * on buffered printing; the device helpers need the printer and settings objects that this
 * sequence creates. Each helper builds a command string from a four-digit code plus fixed-width
 * fields, writes it with CEFWrite and reads the reply with CEFRead. It maps the outcome to 0, to
 * -1 for a library or device failure or a rejected argument, and to -2 for an exception. The Begin
 * methods mostly just record documentMode, which later decides whether SaleItem and Payment use
 * invoice or department commands and whether EndFiscalReceipt sends anything.
 */
using FiscalBatchProcessing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;

namespace FiscalPrinter
{
    /// <summary>
    /// This class implements the fiscal module: 'KUBE'.
    /// </summary>
    internal class FiscalPrinterDriver2 : FiscalDeviceAdapter.IFiscalDevice
    {
        /// <summary>
        /// Receives every command, library return code and device reply. The device helpers log in
        /// the Extended mode, while the report and adjustment calls log their own errors in the
        /// LegacyExtended and Custom modes.
        /// </summary>
        private Logger logger;

        /// <summary>
        /// Holds the count given to SetCountDailyReport and hands it back from GetCountDailyReport;
        /// no device command reads or writes it.
        /// </summary>
        private int deviceNumber;

        private DateTime deviceTime;

        /// <summary>
        /// Set by ParseInitialParameters from the CommunicationPort entry. Open requires exactly
        /// one of useSerialPort and useEthernet to be true after parsing.
        /// </summary>
        private bool useSerialPort;

        /// <summary>
        /// COM port number taken from the digits after COM, for example 3 from COM3;
        /// ConfigureSerialPort turns it back into the port name.
        /// </summary>
        private int comPortNumber;

        /// <summary>
        /// Baud rate from the part after the colon in an entry such as COM3:19200. It stays at the
        /// 0 set during parsing when the entry has no colon.
        /// </summary>
        private int baudRate;

        private bool useEthernet;

        /// <summary>
        /// Address text from an entry of the form address:port. It is kept exactly as written once
        /// its four dot-separated parts each parse as an integer.
        /// </summary>
        private string ipAddress;

        /// <summary>
        /// TCP port from the part after the colon of an Ethernet entry; ConfigureEthernetPort
        /// copies it into settings.
        /// </summary>
        private int tcpPort;

        /// <summary>
        /// Tracks which kind of document the host has started, and steers later calls. 1 means an
        /// online session was opened, 3 an invoice was opened, 4 means BeginCashIn ran, 5 means
        /// BeginCashOut ran, and 2 is set after a voided line in department mode.
        /// </summary>
        private int documentMode;

        /// <summary>
        /// Changed only by RefreshBlockedState. It is false from construction, false after a
        /// successful closure-type query whose reply is not 01, and true when the reply is 01.
        /// </summary>
        private bool isBlocked;

        /// <summary>
        /// Created anew by each Configure call with the library's DLL protocol, logging switched
        /// off and the EstEurope code page. Every command write, reply read, open and close goes
        /// through this object.
        /// </summary>
        private Custom.CeFCom.CeFCom printer;

        /// <summary>
        /// Connection parameters chosen by the last Configure call. OpenCommunication reads Enabled
        /// and IsEthernet to decide whether to open the serial port, the TCP link or both.
        /// </summary>
        internal ConnectionSettings settings;

        private const string ModuleName = "Custom KUBE";

        /// <summary>
        /// 0 = All OK
        /// </summary>
        private const int ResultOk = 0;

        /// <summary>
        /// -1 = a write or read returned nonzero, the device replied with ERR and a code, or an
        /// argument failed a check that rejects instead of replacing.
        /// </summary>
        private const int ResultFailed = -1;

        /// <summary>
        /// -2 = There was an unexpected error.
        /// </summary>
        private const int ResultException = -2;

        /// <summary>
        /// Receipt step numbers as reported by command 1012; ReadFiscalReceiptStep gives the same
        /// numbers 0 to 7 their display names.
        /// </summary>
        private const int StepIdle = 0;

        private const int StepSelling = 1;

        private const int StepPayment = 2;

        private const int StepChangePrinting = 3;

        private const int StepFixedLines = 4;

        private const int StepClosure = 5;

        private const int StepCourtesyLine = 6;

        private const int StepEject = 7;

        /// <summary>
        /// Date/Timer
        /// </summary>
        private const int CmdDateTime = 1001;

        /// <summary>
        /// Daily total
        /// </summary>
        private const int CmdDailyTotal = 1004;

        /// <summary>
        /// Fiscal register no.
        /// </summary>
        private const int CmdFiscalRegisterNumber = 1008;

        /// <summary>
        /// Fiscal receipt step
        /// </summary>
        private const int CmdFiscalReceiptStep = 1012;

        /// <summary>
        /// Printer model and version release
        /// </summary>
        private const int CmdPrinterModel = 1013;

        /// <summary>
        /// Receipt and invoice status
        /// </summary>
        private const int CmdReceiptStatus = 1016;

        /// <summary>
        /// Detect if 'fiscal' or 'no fiscal' firmware is running
        /// </summary>
        private const int CmdFirmwareType = 1020;

        /// <summary>
        /// Detect Fiscal Closure Type
        /// </summary>
        private const int CmdFiscalClosureType = 1022;

        /// <summary>
        /// Last fiscal closing data and number of electronic journal
        /// </summary>
        private const int CmdLastClosingData = 1104;

        /// <summary>
        /// Printer status
        /// </summary>
        private const int CmdPrinterStatus = 1209;

        /// <summary>
        /// Daily (Z) closing execution
        /// </summary>
        private const int CmdDailyZClosing = 2002;

        /// <summary>
        /// Daily (X) closing execution
        /// </summary>
        private const int CmdDailyXClosing = 2003;

        /// <summary>
        /// Departments read out
        /// </summary>
        private const int CmdDepartmentsReadOut = 2103;

        /// <summary>
        /// Report execution with zero setting
        /// </summary>
        private const int CmdReportWithZeroSetting = 2202;

        /// <summary>
        /// Report execution
        /// </summary>
        private const int CmdReportExecution = 2203;

        /// <summary>
        /// Fiscal operation
        /// </summary>
        private const int CmdFiscalOperation = 3001;

        /// <summary>
        /// Additional line
        /// </summary>
        private const int CmdAdditionalLine = 3002;

        /// <summary>
        /// Payment with corresponding paid
        /// </summary>
        private const int CmdPaymentWithPaid = 3004;

        /// <summary>
        /// Prefixed payment
        /// </summary>
        private const int CmdPrefixedPayment = 3007;

        /// <summary>
        /// Additional line for payments
        /// </summary>
        private const int CmdPaymentAdditionalLine = 3008;

        /// <summary>
        /// Receipt closing
        /// </summary>
        private const int CmdReceiptClosing = 3011;

        /// <summary>
        /// Courtesy lines
        /// </summary>
        private const int CmdCourtesyLines = 3012;

        /// <summary>
        /// Receipt ejection with partial cut and feed
        /// </summary>
        private const int CmdReceiptEjection = 3014;

        /// <summary>
        /// Buffered print out
        /// </summary>
        private const int CmdBufferedPrint = 3016;

        /// <summary>
        /// Force buffered print out
        /// </summary>
        private const int CmdForceBufferedPrint = 3020;

        /// <summary>
        /// Fiscal operation with selected department
        /// </summary>
        private const int CmdFiscalOperationWithDepartment = 3101;

        /// <summary>
        /// Buzzer activation
        /// </summary>
        private const int CmdBuzzer = 3116;

        /// <summary>
        /// Other documents opening
        /// </summary>
        private const int CmdOtherDocumentsOpening = 4001;

        /// <summary>
        /// Print out description line (not fiscal line or line of the invoice main part)
        /// </summary>
        private const int CmdDescriptionLine = 4003;

        /// <summary>
        /// Not fiscal document closure
        /// </summary>
        private const int CmdNotFiscalDocumentClosure = 4004;

        /// <summary>
        /// Daily closing print out by order number
        /// </summary>
        private const int CmdClosingByOrderNumber = 5001;

        /// <summary>
        /// Daily closing print out by date
        /// </summary>
        private const int CmdClosingByDate = 5002;

        /// <summary>
        /// Daily closing print out by date
        /// </summary>
        private const int CmdClosingByDateRange = 5003;

        /// <summary>
        /// Electronic journal print out by date
        /// </summary>
        private const int CmdJournalByDate = 5006;

        /// <summary>
        /// Visualization on display
        /// </summary>
        private const int CmdDisplay = 7007;

        /// <summary>
        /// Open drawer
        /// </summary>
        private const int CmdOpenDrawer = 7008;

        /// <summary>
        /// Departments configuration
        /// </summary>
        private const int CmdDepartmentsConfiguration = 7009;

        /// <summary>
        /// Invoice document opening
        /// </summary>
        private const int CmdInvoiceOpening = 7102;

        /// <summary>
        /// Print a copy of the last invoice
        /// </summary>
        private const int CmdLastInvoiceCopy = 7105;

        /// <summary>
        /// Receive in account / Paid out
        /// </summary>
        private const int CmdReceiveInAccount = 7106;

        /// <summary>
        /// Electronic journal print out by date and receipt number
        /// </summary>
        private const int CmdJournalByDateAndReceipt = 8002;

        /// <summary>
        /// Returns the value stored by SetCountDailyReport, or 0 before any call, without asking
        /// the device.
        /// </summary>
        public int GetCountDailyReport()
        {
            return deviceNumber;
        }

        public void SetCountDailyReport(int number)
        {
            deviceNumber = number;
        }

        /// <summary>
        /// Not supported by this driver. Callers of the interface must expect NotSupportedException
        /// here and in the other members whose only statement is a throw.
        /// </summary>
        public int GetStatus()
        {
            throw new NotSupportedException();
        }

        public bool GetIsOpen()
        {
            throw new NotSupportedException();
        }

        public DateTime GetDeviceTime()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reports the cached flag only; RefreshBlockedState must run first for it to reflect the
        /// device.
        /// </summary>
        public bool IsBlocked()
        {
            return isBlocked;
        }

        /// <summary>
        /// Only stores the logger. printer and settings stay null until ConfigureSerialPort or
        /// ConfigureEthernetPort runs, which Open does before any device command.
        /// </summary>
        public FiscalPrinterDriver2(Logger logger)
        {
            this.logger = logger;
            isBlocked = false;
        }

        /// <summary>
        /// Replaces printer with a fresh library object and builds serial settings: 8 data bits,
        /// one stop bit, no parity and XOn/XOff flow control with DTR and RTS raised. Nothing is
        /// opened here; OpenCommunication uses these values later. Returns 0 in every case.
        /// </summary>
        public int ConfigureSerialPort(int portNumber, int portBaudRate)
        {
            printer = new Custom.CeFCom.CeFCom();
            printer.CurrentProtocol = Custom.CeFCom.Enums.ProtocolTypeEnum.CustomDLL;
            printer.LogLevel = Custom.CeFCom.Enums.LogLevelEnum.None;
            printer.EncodingType = Custom.CeFCom.PrinterCodePages.EncodingTypeEnum.EstEurope;
            settings = new ConnectionSettings();
            // Upload configuration setting:
            // Serial port
            settings.Enabled = true;
            // The int rate is cast to uint unchanged. An entry without a baud rate therefore
            // reaches the library as 0, since ParseInitialParameters leaves baudRate at 0 in that
            // case.
            settings.BaudRate = (uint)portBaudRate;
            settings.DataBits = 8;
            settings.StopBits = StopBits.One;
            settings.Parity = Parity.None;
            // Port number 3 becomes the name COM3.
            settings.PortName = "COM" + portNumber;
            settings.Handshake = Handshake.XOnXOff;
            settings.DtrEnabled = true;
            settings.RtsEnabled = true;
            // IsEthernet false together with Enabled true makes OpenCommunication take only the
            // serial branch. The Ethernet fields below are filled but not used for this transport.
            settings.IsEthernet = false;
            // Ethernet
            settings.IpAddress = string.Empty;
            settings.TcpPort = 9100;
            return 0;
        }

        /// <summary>
        /// Sets up the library object as ConfigureSerialPort does. It then marks Enabled false and
        /// IsEthernet true, so OpenCommunication skips the serial fields filled here and opens only
        /// the TCP link to address and port. Returns 0 in every case.
        /// </summary>
        public int ConfigureEthernetPort(string address, int port)
        {
            printer = new Custom.CeFCom.CeFCom();
            printer.CurrentProtocol = Custom.CeFCom.Enums.ProtocolTypeEnum.CustomDLL;
            printer.LogLevel = Custom.CeFCom.Enums.LogLevelEnum.None;
            printer.EncodingType = Custom.CeFCom.PrinterCodePages.EncodingTypeEnum.EstEurope;
            settings = new ConnectionSettings();
            // Upload configuration setting:
            // Serial port
            settings.Enabled = false;
            settings.BaudRate = 19200u;
            settings.DataBits = 8;
            settings.StopBits = StopBits.One;
            settings.Parity = Parity.None;
            settings.PortName = "COM0";
            settings.Handshake = Handshake.XOnXOff;
            settings.DtrEnabled = true;
            settings.RtsEnabled = true;
            settings.IsEthernet = true;
            settings.IpAddress = address;
            settings.TcpPort = port;
            return 0;
        }

        /// <summary>
        /// Queries the library version string and only logs it. Open calls it after configuring and
        /// before the link is opened, so it checks that the library object responds, not the
        /// device. Any exception, including one from a null printer or a null version string,
        /// yields -2.
        /// </summary>
        public int GetVersion2()
        {
            logger.Log("--> Odoslaný príkaz do zariadenia [Get_Version()].", TerminalMode.Extended, "Custom KUBE");
            try
            {
                string text = printer.CEFGetVersion();
                logger.Log("<-- Návratová hodnota po odoslaní príkazu. (" + text.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Opens whichever transport settings enables. Each library open returns 0 on success, and
        /// any other value becomes -1. If settings or printer is still null, the property access
        /// throws and the catch turns it into -2.
        /// </summary>
        public int OpenCommunication()
        {
            logger.Log("--> Odoslaný príkaz do zariadenia [Communication_Open()].", TerminalMode.Extended, "Custom KUBE");
            try
            {
                if (settings.Enabled)
                {
                    // The library's serial open takes the baud rate and data bits as int, so the
                    // uint and byte settings are cast here. The result code is logged before it is
                    // checked.
                    int result = printer.CEFOpen((int)settings.BaudRate, (int)settings.DataBits, settings.StopBits, settings.Parity, settings.PortName, settings.Handshake, settings.DtrEnabled, settings.RtsEnabled);
                    logger.Log("<-- Návratová hodnota po odoslaní príkazu. (" + result.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                    if (result != 0)
                    {
                        return -1;
                    }
                }
                // Checked independently of the serial branch. After either Configure method only
                // one of the two flags is true, so exactly one open call runs.
                if (settings.IsEthernet)
                {
                    int result2 = printer.CEFOpenEth(settings.IpAddress, settings.TcpPort);
                    logger.Log("<-- Návratová hodnota po odoslaní príkazu. (" + result2.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                    if (result2 != 0)
                    {
                        return -1;
                    }
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Closes the link through the library. A nonzero close result becomes -1, and an
        /// exception, such as a null printer when no Configure method ever ran, becomes -2.
        /// </summary>
        internal int CloseCommunication()
        {
            logger.Log("--> Odoslaný príkaz do zariadenia [Communication_Close()].", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int result = printer.CEFClose();
                logger.Log("<-- Návratová hodnota po odoslaní príkazu. (" + result.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (result != 0)
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Shows the pattern every device helper follows: check and encode the arguments, log the
        /// command, write it, read the reply under the same four-digit code, and log the reply with
        /// any ERR explanation. It then fails with -1 on a nonzero library result or an ERR reply
        /// and with -2 on any exception. dateTime is first set to the local clock, so callers still
        /// get a value when the device call fails.
        /// </summary>
        internal int ReadDateTime(ref DateTime dateTime)
        {
            dateTime = DateTime.Now;
            string command = CmdDateTime.ToString();
            string responseCode = CmdDateTime.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [1001: Date/timer]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                // The command here is just the code 1001 with no fields; PrepareCommand hands it
                // to CEFWrite unchanged.
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                // A nonzero write result means the command did not go out, so the method returns
                // before trying to read a reply.
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                // The reply is requested under the same number as the command. The library's read
                // result and the reply text are both logged before either is checked, so a failed
                // read still leaves a trace.
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                // Only replies longer than three characters that start with ERR count as device
                // errors. GetSignallingDescription has already turned the code after ERR into
                // readable text for the log line above.
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
                // The reply is read as ddMMyyHHmm: characters 0-1 are the day, 2-3 the month, 4-5
                // a two-digit year prefixed with 20, 6-7 the hour and 8-9 the minute. They are
                // rebuilt as yyyy/MM/dd HH:mm for DateTime.Parse. A reply shorter than ten
                // characters makes Substring throw, and text that does not parse makes Parse
                // throw; both end in -2.
                dateTime = DateTime.Parse(string.Concat("20", response.Substring(4, 2), "/", response.Substring(2, 2), "/", response.Substring(0, 2), " ", response.Substring(6, 2), ":", response.Substring(8, 2)));
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends 1004 and takes the first four characters of the reply as the total. If they are
        /// not numeric, TryParse leaves total at 0 and the method still returns 0. A reply shorter
        /// than four characters throws in Substring and returns -2.
        /// </summary>
        internal int ReadDailyTotal(ref int total)
        {
            total = 0;
            string command = CmdDailyTotal.ToString();
            string responseCode = CmdDailyTotal.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [1004: Daily total]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
                // Only the first four characters are read, so any further digits or fields in the
                // reply are not included in total.
                int.TryParse(response.Substring(0, 4), out total);
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends 1008 and returns the whole reply text as the register number, with no trimming or
        /// parsing; registerNumber stays empty on any failure.
        /// </summary>
        internal int ReadFiscalRegisterNumber(ref string registerNumber)
        {
            registerNumber = "";
            string command = CmdFiscalRegisterNumber.ToString();
            string responseCode = CmdFiscalRegisterNumber.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [1008: Fiscal register number]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
                registerNumber = response;
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends 1012, parses the entire reply as the step number and then gives it a name. Both
        /// outputs are reset first, so a failure leaves step 0 with an empty name.
        /// </summary>
        internal int ReadFiscalReceiptStep(ref int step, ref string stepName)
        {
            step = 0;
            stepName = string.Empty;
            string command = CmdFiscalReceiptStep.ToString();
            string responseCode = CmdFiscalReceiptStep.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [1012: Fiscal receipt step]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
                // A reply that is not a plain integer leaves step at 0, so it is named Idle rather
                // than Undefined. Numbers outside 0 to 7 are named Undefined.
                int.TryParse(response, out step);
                switch (step)
                {
                    case 0:
                        stepName = "Idle";
                        break;
                    case 1:
                        stepName = "Selling";
                        break;
                    case 2:
                        stepName = "Payment";
                        break;
                    case 3:
                        stepName = "Change printing";
                        break;
                    case 4:
                        stepName = "Fixed lines";
                        break;
                    case 5:
                        stepName = "Closure";
                        break;
                    case 6:
                        stepName = "Courtesy line";
                        break;
                    case 7:
                        stepName = "Eject";
                        break;
                    default:
                        stepName = "Undefined";
                        break;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends 1013 and stores the raw reply as the model text. Open calls it right after the
        /// link opens, so a failed or ERR reply here aborts Open before any receipt is touched.
        /// </summary>
        internal int ReadPrinterModel(ref string model)
        {
            model = "";
            string command = CmdPrinterModel.ToString();
            string responseCode = CmdPrinterModel.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [1013: Printer model and release]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
                model = response;
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends 1016 and treats the first three reply characters as flags, each true only when it
        /// is the character 1. All three start false, so a failure leaves them false.
        /// </summary>
        internal int ReadReceiptsStatus(ref bool first, ref bool second, ref bool third)
        {
            first = false;
            second = false;
            third = false;
            string command = CmdReceiptStatus.ToString();
            string responseCode = CmdReceiptStatus.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [1016: Receipts and invoice status]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
                // The length checks let a short reply leave the remaining flags false. For
                // example, 01 sets only second and 1 sets only first; an empty reply sets none.
                if (response.Length > 0 && response[0] == '1')
                {
                    first = true;
                }
                if (response.Length > 1 && response[1] == '1')
                {
                    second = true;
                }
                if (response.Length > 2 && response[2] == '1')
                {
                    third = true;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends 1020. isFiscal becomes true only when the whole reply is exactly 01, so a reply
        /// with any extra character gives false.
        /// </summary>
        internal int IsFiscalFirmware(ref bool isFiscal)
        {
            isFiscal = false;
            string command = CmdFirmwareType.ToString();
            string responseCode = CmdFirmwareType.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [1020: Detect if 'fiscal' or 'no fiscal' firmware is running]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
                if (response == "01")
                {
                    isFiscal = true;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends 1022 and compares the whole reply with 01. Both outputs are true exactly when the
        /// reply is 01 and false otherwise. RefreshBlockedState acts on the second one.
        /// </summary>
        internal int ReadFiscalClosureType(ref bool first, ref bool second)
        {
            first = false;
            second = false;
            string command = CmdFiscalClosureType.ToString();
            string responseCode = CmdFiscalClosureType.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [1022: Fiscal Closure Type]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
                if (response == "01")
                {
                    first = true;
                }
                if (response == "01")
                {
                    second = true;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends 1104 and splits the reply into two four-digit fields: characters 0-3 give the
        /// closing number and 4-7 the journal number. A reply of 00120003 gives 12 and 3. Fewer
        /// than eight characters throws and returns -2, possibly after closingNumber has already
        /// been set.
        /// </summary>
        internal int ReadLastClosingData(ref int closingNumber, ref int journalNumber)
        {
            closingNumber = 0;
            journalNumber = 0;
            string command = CmdLastClosingData.ToString();
            string responseCode = CmdLastClosingData.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [1104: Last fiscal closing data and number of electronic journal]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
                int.TryParse(response.Substring(0, 4), out closingNumber);
                int.TryParse(response.Substring(4, 4), out journalNumber);
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends 1209 and maps the first six reply characters to flag1 to flag6, each true only for
        /// 1. A reply shorter than six characters throws in Substring after the earlier flags were
        /// set, so the method returns -2 with those partial values left in place.
        /// </summary>
        internal int ReadPrinterStatus(ref bool flag1, ref bool flag2, ref bool flag3, ref bool flag4, ref bool flag5, ref bool flag6)
        {
            flag1 = false;
            flag2 = false;
            flag3 = false;
            flag4 = false;
            flag5 = false;
            flag6 = false;
            string command = CmdPrinterStatus.ToString();
            string responseCode = CmdPrinterStatus.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [1209: Printer status]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
                flag1 = response.Substring(0, 1) == "1";
                flag2 = response.Substring(1, 1) == "1";
                flag3 = response.Substring(2, 1) == "1";
                flag4 = response.Substring(3, 1) == "1";
                flag5 = response.Substring(4, 1) == "1";
                flag6 = response.Substring(5, 1) == "1";
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends 3016 followed by one digit, 1 to enable and 0 to disable, giving 30161 or 30160.
        /// Open enables it as its last step, so a failure here fails Open even though the link is
        /// already up.
        /// </summary>
        internal int SetBufferedPrint(bool enabled)
        {
            byte value = 0;
            if (enabled)
            {
                value = 1;
            }
            else
            {
                value = 0;
            }
            string command = CmdBufferedPrint.ToString();
            // The byte is formatted with the pattern 0, which always yields the single character 0
            // or 1 here.
            command += value.ToString("0");
            string responseCode = CmdBufferedPrint.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [3016: Buffered print out]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends the bare code 3020 with no fields. The reply content is ignored, and only write,
        /// read and ERR failures are reported.
        /// </summary>
        internal int ForceBufferedPrint()
        {
            string command = CmdForceBufferedPrint.ToString();
            string responseCode = CmdForceBufferedPrint.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [3020: Force buffered print out]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Updates isBlocked from the closure-type query and returns -1 when the device reports 01.
        /// A failed query returns the query's own code and leaves isBlocked as it was, because the
        /// reset to false comes after the check.
        /// </summary>
        internal int RefreshBlockedState()
        {
            bool flag = false;
            bool flag2 = false;
            try
            {
                int result = ReadFiscalClosureType(ref flag, ref flag2);
                if (result != 0)
                {
                    return result;
                }
                // The flag is reset before the test, so a device that read as blocked earlier
                // reads as unblocked once the reply is no longer 01.
                isBlocked = false;
                if (flag2)
                {
                    isBlocked = true;
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends 3001 with one operation character, a two-digit description length, the description
        /// and the amount in hundredths as nine digits. Out-of-range inputs are replaced rather
        /// than rejected, so the command still goes out with the substitute values.
        /// </summary>
        internal int FiscalOperation(char operationType, string description, decimal amount)
        {
            // Operation characters outside 1 to 9 and A fall back to 1.
            if (!new char[10] { '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A' }.Contains(operationType))
            {
                operationType = Convert.ToChar("1");
            }
            // A null or empty description becomes empty, and a longer one is cut to 22 characters,
            // which keeps the length field at two digits.
            description = ((!string.IsNullOrEmpty(description)) ? ((description.Length <= 22) ? description : description.Substring(0, 22)) : "");
            // Negative amounts and amounts above 9999999.99 are sent as zero. The upper limit
            // times 100 is 999999999, the largest value the nine-digit field can hold, and it
            // still fits in an int.
            if (amount > 9999999.99m || amount < 0.00m)
            {
                amount = 0.00m;
            }
            string command = CmdFiscalOperation.ToString();
            command += operationType.ToString();
            command += Convert.ToUInt16(description.Length).ToString("00");
            command += description;
            // Multiplying by 100 and casting to int drops any fraction of a cent: 12.345 becomes
            // 1234 and is sent as 000001234. With operation 1 and description Milk, the full
            // string is 3001104Milk000001234.
            command += ((int)(amount * 100m)).ToString("000000000");
            string responseCode = CmdFiscalOperation.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [3001: Fiscal operation]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <param name="department">departmán (1 až 20)</param>
        internal int FiscalOperationWithDepartment(char operationType, byte department, string description, decimal amount)
        {
            // Builds 3101 like FiscalOperation, with a two-digit department inserted after the
            // operation character. Operation 1, department 5, description Milk and amount 12.5
            // give 310110504Milk000001250.
            if (!new char[10] { '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A' }.Contains(operationType))
            {
                operationType = Convert.ToChar("1");
            }
            // Values outside 1 to 20 become 1. SaleItem casts its int department to byte before
            // calling, so 260 arrives here as 4 and is kept.
            if (department < 1 || department > 20)
            {
                department = 1;
            }
            description = ((!string.IsNullOrEmpty(description)) ? ((description.Length <= 22) ? description : description.Substring(0, 22)) : "");
            if (amount > 9999999.99m || amount < 0.00m)
            {
                amount = 0.00m;
            }
            string command = CmdFiscalOperationWithDepartment.ToString();
            command += operationType.ToString();
            command += department.ToString("00");
            command += Convert.ToUInt16(description.Length).ToString("00");
            command += description;
            // The amount follows the same clamp and truncation as FiscalOperation, so both
            // commands always end in exactly nine digits.
            command += ((int)(amount * 100m)).ToString("000000000");
            string responseCode = CmdFiscalOperationWithDepartment.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [3101: Fiscal operation with selected department]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends 3002 with a line type character 1 to 9 (otherwise 1), a two-digit length and up to
        /// 32 characters of text, with no amount field. Text Thanks with type 2 gives
        /// 3002206Thanks.
        /// </summary>
        internal int AddLine(char lineType, string text)
        {
            if (!new char[9] { '1', '2', '3', '4', '5', '6', '7', '8', '9' }.Contains(lineType))
            {
                lineType = Convert.ToChar("1");
            }
            text = ((!string.IsNullOrEmpty(text)) ? ((text.Length <= 32) ? text : text.Substring(0, 32)) : "");
            string command = CmdAdditionalLine.ToString();
            command += lineType.ToString();
            command += Convert.ToUInt16(text.Length).ToString("00");
            command += text;
            string responseCode = CmdAdditionalLine.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [3002: Additional line]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends a department fiscal operation of type 3 in department 1 with the given description
        /// and amount, and passes any nonzero result through. AdjustItem calls it after converting
        /// its int amount from thousandths.
        /// </summary>
        internal int AddPayment(string description, decimal amount)
        {
            try
            {
                int result = FiscalOperationWithDepartment(Convert.ToChar("3"), 1, description, amount);
                if (result != 0)
                {
                    return result;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Runs three commands in order and stops at the first nonzero result, which is returned as
        /// is. First comes a type 8 fiscal operation with no text and zero amount, which is the
        /// string 3001800000000000. Then come receipt closing 3011 and ejection 30140. Open uses it
        /// when the receipt status reports any flag set.
        /// </summary>
        internal int CloseReceiptAndEject()
        {
            try
            {
                int result = FiscalOperation(Convert.ToChar("8"), "", 0.00m);
                if (result != 0)
                {
                    return result;
                }
                result = ReceiptClosing();
                if (result != 0)
                {
                    return result;
                }
                result = ReceiptEjection(0);
                if (result != 0)
                {
                    return result;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends 3004 with a two-digit description length, a description of up to 22 characters and
        /// the amount in hundredths as nine digits, using the same clamping as FiscalOperation.
        /// Payment uses it only when documentMode is 3.
        /// </summary>
        internal int PaymentWithPaid(string description, decimal amount)
        {
            description = ((!string.IsNullOrEmpty(description)) ? ((description.Length <= 22) ? description : description.Substring(0, 22)) : "");
            if (amount > 9999999.99m || amount < 0.00m)
            {
                amount = 0.00m;
            }
            string command = CmdPaymentWithPaid.ToString();
            command += Convert.ToUInt16(description.Length).ToString("00");
            command += description;
            // There is no payment type field in this command, so the paymentType argument of
            // Payment is not used in invoice mode.
            command += ((int)(amount * 100m)).ToString("000000000");
            string responseCode = CmdPaymentWithPaid.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [3004: Payment with corresponding paid]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends 3007 with a two-digit payment type, a two-digit payment index, a two-digit
        /// description length, the description and a nine-digit amount in hundredths. Type 2, index
        /// 1, description Cash and 20.00 become 3007020104Cash000002000.
        /// </summary>
        internal int PrefixedPayment(byte paymentType, byte paymentIndex, string description, decimal amount)
        {
            // Payment type outside 1..30 and index outside 1..99 are replaced by 1. Index 0, which
            // Payment passes, therefore goes out as "01".
            if (paymentType < 1 || paymentType > 30)
            {
                paymentType = 1;
            }
            if (paymentIndex < 1 || paymentIndex > 99)
            {
                paymentIndex = 1;
            }
            // The description is cut to 22 characters and the amount is clamped to 0 to
            // 9999999.99, as in the other amount commands.
            description = ((!string.IsNullOrEmpty(description)) ? ((description.Length <= 22) ? description : description.Substring(0, 22)) : "");
            if (amount > 9999999.99m || amount < 0.00m)
            {
                amount = 0.00m;
            }
            string command = CmdPrefixedPayment.ToString();
            command += Convert.ToUInt16(paymentType).ToString("00");
            command += Convert.ToUInt16(paymentIndex).ToString("00");
            command += Convert.ToUInt16(description.Length).ToString("00");
            command += description;
            command += ((int)(amount * 100m)).ToString("000000000");
            string responseCode = CmdPrefixedPayment.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [3007: Prefixed payment]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Works like AddLine but under 3008, the additional-line command for payments. It uses the
        /// same type range 1 to 9, the same 32-character limit and the same two-digit length
        /// prefix.
        /// </summary>
        internal int AddPaymentLine(char lineType, string text)
        {
            if (!new char[9] { '1', '2', '3', '4', '5', '6', '7', '8', '9' }.Contains(lineType))
            {
                lineType = Convert.ToChar("1");
            }
            text = ((!string.IsNullOrEmpty(text)) ? ((text.Length <= 32) ? text : text.Substring(0, 32)) : "");
            string command = CmdPaymentAdditionalLine.ToString();
            command += lineType.ToString();
            command += Convert.ToUInt16(text.Length).ToString("00");
            command += text;
            string responseCode = CmdPaymentAdditionalLine.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [3008: Additional line for payments]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends the bare code 3011. EndFiscalReceipt and CloseReceiptAndEject both follow it with
        /// ReceiptEjection(0) only when it returns 0.
        /// </summary>
        internal int ReceiptClosing()
        {
            string command = CmdReceiptClosing.ToString();
            string responseCode = CmdReceiptClosing.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [3011: Receipt closing]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends 3012 with type 1 to 9 (otherwise 1), a two-digit length and text cut to 42
        /// characters, ten more than AddLine allows.
        /// </summary>
        internal int CourtesyLine(char lineType, string text)
        {
            if (!new char[9] { '1', '2', '3', '4', '5', '6', '7', '8', '9' }.Contains(lineType))
            {
                lineType = Convert.ToChar("1");
            }
            text = ((!string.IsNullOrEmpty(text)) ? ((text.Length <= 42) ? text : text.Substring(0, 42)) : "");
            string command = CmdCourtesyLines.ToString();
            command += lineType.ToString();
            command += Convert.ToUInt16(text.Length).ToString("00");
            command += text;
            string responseCode = CmdCourtesyLines.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [3012: Courtesy lines]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Appends one feed-count digit to 3014, so 0 sends 30140 and 5 sends 30145. Counts above 9
        /// are sent as 0, which keeps the field one character wide.
        /// </summary>
        internal int ReceiptEjection(byte feedLines = 0)
        {
            if (feedLines < 0 || feedLines > 9)
            {
                feedLines = 0;
            }
            string command = CmdReceiptEjection.ToString();
            command += feedLines.ToString("0");
            string responseCode = CmdReceiptEjection.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [3014: Receipt ejection with partial cut and feed]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends 7102 followed by the fixed field 3 and twelve zeros, the same thirteen characters
        /// on every call. BeginSimpleInvoice sets invoice mode only after this returns 0.
        /// </summary>
        internal int OpenInvoiceDocument()
        {
            string command = CmdInvoiceOpening.ToString();
            command += "3";
            command += "000000000000";
            string responseCode = CmdInvoiceOpening.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [7102: Invoice document opening]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends the bare code 7105 and checks only for a write, read or ERR failure; the reply
        /// content is not used.
        /// </summary>
        internal int PrintLastInvoiceCopy()
        {
            string command = CmdLastInvoiceCopy.ToString();
            string responseCode = CmdLastInvoiceCopy.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [7105: Print a copy of the last invoice]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Keeps only the characters 0 to 6 from sequence, in order, limits the result to ten tones
        /// and sends one 3116 command per tone with its zero-based position in front. For 1x23 the
        /// tones are 123 and the commands are 311601, 311612 and 311623. The first failing tone
        /// ends the loop after the earlier tones have already sounded; sequence itself is left
        /// unchanged.
        /// </summary>
        internal int SetBuzzer(ref string sequence)
        {
            string tones = string.Empty;
            char[] allowed = new char[7] { '0', '1', '2', '3', '4', '5', '6' };
            // This filtering runs outside the try block, so a null sequence throws to the caller
            // instead of returning -2. An empty sequence sends nothing and returns 0.
            for (int i = 0; i <= sequence.Length - 1; i++)
            {
                // Each character is tested on its own, so 7, 8, 9, letters and spaces are dropped
                // without shifting the remaining tones' order.
                if (allowed.Contains(Convert.ToChar(sequence.Substring(i, 1))))
                {
                    tones += sequence.Substring(i, 1);
                }
            }
            // The cap of ten keeps each position a single digit, 0 to 9, which the command's fixed
            // layout relies on.
            if (tones.Length > 10)
            {
                tones = tones.Substring(0, 10);
            }
            for (int position = 0; position <= tones.Length - 1; position++)
            {
                string command = CmdBuzzer.ToString();
                command += position.ToString();
                command += tones.Substring(position, 1);
                string responseCode = CmdBuzzer.ToString();
                logger.Log("--> Odoslaný príkaz do zariadenia [3116: Buzzer activation]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
                try
                {
                    int writeResult = printer.CEFWrite(PrepareCommand(command));
                    logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                    if (writeResult != 0)
                    {
                        return -1;
                    }
                    string response = string.Empty;
                    int readResult = printer.CEFRead(responseCode, out response);
                    logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                    logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                    if (readResult != 0)
                    {
                        return -1;
                    }
                    if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                    {
                        return -1;
                    }
                }
                catch
                {
                    return -2;
                }
            }
            return 0;
        }

        /// <summary>
        /// Sends 4001 with document type 1 or 2, and anything else becomes 1; the default argument
        /// gives 40011.
        /// </summary>
        internal int OpenOtherDocuments(char documentType = '1')
        {
            if (!new char[2] { '1', '2' }.Contains(documentType))
            {
                documentType = Convert.ToChar("1");
            }
            string command = CmdOtherDocumentsOpening.ToString();
            command += documentType.ToString();
            string responseCode = CmdOtherDocumentsOpening.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [4001: Other documents opening]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends 4003 with a line type from 1 to 6, B, C, D or F (otherwise 1), a two-digit length,
        /// text up to 42 characters and a nine-digit amount in hundredths. The amount defaults to
        /// zero and uses the same clamp and truncation as FiscalOperation.
        /// </summary>
        internal int PrintDescriptionLine(char lineType, string text, decimal u_IMP = 0.00m)
        {
            if (!new char[10] { '1', '2', '3', '4', '5', '6', 'B', 'C', 'D', 'F' }.Contains(lineType))
            {
                lineType = Convert.ToChar("1");
            }
            text = ((!string.IsNullOrEmpty(text)) ? ((text.Length <= 42) ? text : text.Substring(0, 42)) : "");
            if (u_IMP > 9999999.99m || u_IMP < 0.00m)
            {
                u_IMP = 0.00m;
            }
            string command = CmdDescriptionLine.ToString();
            command += lineType.ToString();
            command += Convert.ToUInt16(text.Length).ToString("00");
            command += text;
            // Even a zero amount is sent, as nine zeros, so the command always ends with the
            // amount field.
            command += ((int)(u_IMP * 100m)).ToString("000000000");
            string responseCode = CmdDescriptionLine.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [4003: Print out description line (not fiscal line or line of the invoice main part)]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends the bare code 4004 with no fields; the reply is only checked for write, read or
        /// ERR failure.
        /// </summary>
        internal int CloseNotFiscalDocument()
        {
            string command = CmdNotFiscalDocumentClosure.ToString();
            string responseCode = CmdNotFiscalDocumentClosure.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [4004: Not fiscal document closure]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends 7009 with the department as two digits, the description cut to 16 characters with
        /// its two-digit length, a five-digit price and a two-digit tax index. Department 3, Food,
        /// price 150 and tax index 2 give 70090304Food0015002.
        /// </summary>
        internal int ConfigureDepartments(byte department, string description, int price, byte taxIndex)
        {
            description = ((!string.IsNullOrEmpty(description)) ? ((description.Length <= 16) ? description : description.Substring(0, 16)) : "");
            // The price is a plain int written as five digits, so 150 is sent as 00150 with no
            // scaling, unlike the decimal amounts of the receipt commands. Values outside 0 to
            // 99999 become 0.
            if (price > 99999 || price < 0)
            {
                price = 0;
            }
            // A tax index above 99 becomes 0, which keeps the field at two digits; 0 itself
            // passes.
            if (taxIndex > 99)
            {
                taxIndex = 0;
            }
            string command = CmdDepartmentsConfiguration.ToString();
            command += department.ToString("00");
            command += Convert.ToUInt16(description.Length).ToString("00");
            command += description;
            command += price.ToString("00000");
            command += taxIndex.ToString("00");
            string responseCode = CmdDepartmentsConfiguration.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [7009: Departments configuration]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends 2103 and discards the reply contents; the return value only says whether the
        /// read-out command succeeded.
        /// </summary>
        internal int ReadDepartments()
        {
            string command = CmdDepartmentsReadOut.ToString();
            string responseCode = CmdDepartmentsReadOut.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [2103: Departments read out]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends 7007 followed directly by up to 40 characters of text, with no length field, so
        /// Hello goes out as 7007Hello and empty text sends just 7007.
        /// </summary>
        internal int ShowOnDisplay(string text)
        {
            text = ((!string.IsNullOrEmpty(text)) ? ((text.Length <= 40) ? text : text.Substring(0, 40)) : "");
            string command = CmdDisplay.ToString();
            command += text.ToString();
            string responseCode = CmdDisplay.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [7007: Visualization on display]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends 7008 with drawer 1 or 2. Other values, including 0, open drawer 1, and the single
        /// digit is appended without padding.
        /// </summary>
        internal int OpenDrawer(byte drawer)
        {
            if (drawer < 1 || drawer > 2)
            {
                drawer = 1;
            }
            string command = CmdOpenDrawer.ToString();
            command += drawer.ToString();
            string responseCode = CmdOpenDrawer.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [7008: Open drawer]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends 7106 with an operation character and the amount in hundredths as nine digits.
        /// PrintRecCash supplies D in cash-in mode and P in cash-out mode; characters other than D,
        /// P and R are replaced by 1. D with 50.00 gives 7106D000005000.
        /// </summary>
        internal int ReceiveInAccount(char operationType, decimal amount)
        {
            if (!new char[3] { 'D', 'P', 'R' }.Contains(operationType))
            {
                operationType = Convert.ToChar("1");
            }
            // The same range rule as the receipt amounts applies: negative values and values above
            // 9999999.99 are sent as zero.
            if (amount > 9999999.99m || amount < 0.00m)
            {
                amount = 0.00m;
            }
            string command = CmdReceiveInAccount.ToString();
            command += operationType.ToString();
            command += ((int)(amount * 100m)).ToString("000000000");
            string responseCode = CmdReceiveInAccount.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [7106: Receive in account / Paid out]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends the bare code 2003. PrintDailyReport follows it with ReportExecution for an X
        /// report, and only when this returns 0.
        /// </summary>
        internal int DailyXClosing()
        {
            string command = CmdDailyXClosing.ToString();
            string responseCode = CmdDailyXClosing.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [2003: Daily (X) closing execution]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends the bare code 2002. PrintDailyReport follows it with ReportWithZeroSetting for a Z
        /// report, and stops before that step if this one fails.
        /// </summary>
        internal int DailyZClosing()
        {
            string command = CmdDailyZClosing.ToString();
            string responseCode = CmdDailyZClosing.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [2002: Daily (Z) closing execution]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends 2202 with the fixed field 02, giving 220202.
        /// </summary>
        internal int ReportWithZeroSetting()
        {
            string command = CmdReportWithZeroSetting.ToString();
            command += "02";
            string responseCode = CmdReportWithZeroSetting.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [2202: Report execution with zero setting]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends 2203 with the fixed field 02, giving 220302; it has the same shape as
        /// ReportWithZeroSetting but uses the report code without zero setting.
        /// </summary>
        internal int ReportExecution()
        {
            string command = CmdReportExecution.ToString();
            command += "02";
            string responseCode = CmdReportExecution.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [2203: Report execution]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Rejects numbers outside 1 to 9999 with -1 before anything is sent, since each number is
        /// written as four digits. Closings 5 to 12 give 500100050012.
        /// </summary>
        internal int PrintDailyClosingByOrder(int fromNumber, int toNumber)
        {
            if (fromNumber > 9999 || fromNumber < 1)
            {
                return -1;
            }
            if (toNumber > 9999 || toNumber < 1)
            {
                return -1;
            }
            string command = CmdClosingByOrderNumber.ToString();
            command += fromNumber.ToString("0000");
            command += toNumber.ToString("0000");
            string responseCode = CmdClosingByOrderNumber.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [5001: Daily closing print out by order number]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends 5002 with the from and to dates each written as ddMMyy, twelve digits in all; the
        /// time of day is dropped. PrintDateRangeReport calls it for report type P.
        /// </summary>
        internal int PrintDailyClosingByDate(DateTime fromDate, DateTime toDate)
        {
            string command = CmdClosingByDate.ToString();
            command += fromDate.ToString("dd");
            command += fromDate.ToString("MM");
            command += fromDate.ToString("yy");
            command += toDate.ToString("dd");
            command += toDate.ToString("MM");
            command += toDate.ToString("yy");
            string responseCode = CmdClosingByDate.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [5002: Daily closing print out by date]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Encodes the two dates exactly as PrintDailyClosingByDate but under command 5003.
        /// PrintDateRangeReport uses it for report type S.
        /// </summary>
        internal int PrintDailyClosingByDateRange(DateTime fromDate, DateTime toDate)
        {
            string command = CmdClosingByDateRange.ToString();
            command += fromDate.ToString("dd");
            command += fromDate.ToString("MM");
            command += fromDate.ToString("yy");
            command += toDate.ToString("dd");
            command += toDate.ToString("MM");
            command += toDate.ToString("yy");
            string responseCode = CmdClosingByDateRange.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [5002: Daily closing print out by date]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Applies the same 1 to 9999 checks and builds the same 5001 command as
        /// PrintDailyClosingByOrder, with from and to written as four digits each.
        /// </summary>
        internal int PrintDailyClosingByOrderRange(int fromNumber, int toNumber)
        {
            if (fromNumber > 9999 || fromNumber < 1)
            {
                return -1;
            }
            if (toNumber > 9999 || toNumber < 1)
            {
                return -1;
            }
            string command = CmdClosingByOrderNumber.ToString();
            command += fromNumber.ToString("0000");
            command += toNumber.ToString("0000");
            string responseCode = CmdClosingByOrderNumber.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [5001: Daily closing print out by order number]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Sends 8002 with the date as ddMMyy, the receipt number twice as four digits each, and a
        /// trailing 0. Receipt numbers below 1 return -1 without sending. Receipt 42 gives the
        /// fields 00420042 followed by 0.
        /// </summary>
        internal int PrintElectronicJournalByDate(DateTime date, int receiptNumber)
        {
            if (receiptNumber < 1)
            {
                return -1;
            }
            string command = CmdJournalByDateAndReceipt.ToString();
            command += date.ToString("dd");
            command += date.ToString("MM");
            command += date.ToString("yy");
            command += receiptNumber.ToString("0000");
            command += receiptNumber.ToString("0000");
            command += "0";
            string responseCode = CmdJournalByDateAndReceipt.ToString();
            logger.Log("--> Odoslaný príkaz do zariadenia [8002: Electronic journal print out by date and receipt number]. (" + command + ")", TerminalMode.Extended, "Custom KUBE");
            try
            {
                int writeResult = printer.CEFWrite(PrepareCommand(command));
                logger.Log("<-- Návratová hodnota príkazu CEFWrite(). (" + writeResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                if (writeResult != 0)
                {
                    return -1;
                }
                string response = string.Empty;
                int readResult = printer.CEFRead(responseCode, out response);
                logger.Log("<-- Návratová hodnota príkazu CEFRead(). (" + readResult.ToString() + ")", TerminalMode.Extended, "Custom KUBE");
                logger.Log("<<< Prijatá odpoveď zo zariadenia. (" + response + ") ... " + GetSignallingDescription(response), TerminalMode.Extended, "Custom KUBE");
                if (readResult != 0)
                {
                    return -1;
                }
                if (response.Length > 3 && response.Substring(0, 3) == "ERR")
                {
                    return -1;
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Maps the library's numeric result codes to their constant names: 0, then 101 to 106 and
        /// 201 to 206. Any other code, including the -1 and -2 this class returns, gets the Slovak
        /// fallback sentence with the code embedded.
        /// </summary>
        internal string GetErrorDescription(int errorCode)
        {
            string text = string.Empty;
            switch (errorCode)
            {
                case 0:
                    text = "OPERATION_OK";
                    break;
                case 101:
                    text = "SERIAL_PORT_ALREADY_OPENED";
                    break;
                case 102:
                    text = "ETH_PORT_ALREADY_OPENED";
                    break;
                case 103:
                    text = "USB_PORT_ALREADY_OPENED";
                    break;
                case 104:
                    text = "UNABLE_TO_SEND_LOG_STRING";
                    break;
                case 105:
                    text = "NO_ANSWER_FROM_DEVICE";
                    break;
                case 106:
                    text = "PORT_NOT_OPENED";
                    break;
                case 201:
                    text = "OPERATION_NOT_OK";
                    break;
                case 202:
                    text = "DEVICE_NOT_PLUGGED";
                    break;
                case 203:
                    text = "TIMEOUT";
                    break;
                case 204:
                    text = "WRONG_PARAMETER_VALUE";
                    break;
                case 205:
                    text = "OBJECT_NULL";
                    break;
                case 206:
                    text = "DEVICE_CLOSE";
                    break;
                default:
                    text = string.Empty;
                    break;
            }
            if (text == string.Empty)
            {
                text = "Pre kód chyby '" + errorCode + "' nebol zistený popis chyby.";
            }
            return text;
        }

        /// <summary>
        /// Builds a Win32Exception only to read the system message text for the code; nothing is
        /// thrown.
        /// </summary>
        internal string GetWin32ErrorMessage(int errorCode)
        {
            return new Win32Exception(errorCode).Message;
        }

        /// <summary>
        /// Explains a device reply of the form ERR followed by a number, for example ERR16 as the
        /// paper-end message. Replies that are null, shorter than three characters or not starting
        /// with ERR give an empty string, which lets every helper append the result to its reply
        /// log line for all replies.
        /// </summary>
        internal string GetSignallingDescription(string response)
        {
            try
            {
                string text = string.Empty;
                if (string.IsNullOrEmpty(response))
                {
                    return "";
                }
                if (response.Length < 3)
                {
                    return "";
                }
                if (response.Substring(0, 3) != "ERR")
                {
                    return "";
                }
                // Everything after ERR must parse as an integer; otherwise the whole reply is
                // echoed in a fallback sentence and returned at once. A bare ERR has nothing to
                // parse and takes this path.
                if (!int.TryParse(response.Substring(3), out int result))
                {
                    text = "Pre kód chyby '" + response + "' nebol zistený popis chyby !";
                    return text;
                }
                // Codes without an entry, and the listed codes 97, 198, 199, 200 and 207, leave
                // text empty, so they all reach the fallback sentence below.
                switch (result)
                {
                    case 0:
                        text = "Unknown error as been generated. Please contact the customer service.";
                        break;
                    case 1:
                        text = "File or archive not present.";
                        break;
                    case 2:
                        text = "An error occur during the data reading on the fiscal memory. Please contact the technical for a printer maintenance.";
                        break;
                    case 3:
                        text = "The data input is not correct, delete and retry.";
                        break;
                    case 4:
                        text = "If the requested operation is not executed, retry. If the problem persist, contact the technical service. In the case of device with battery, can occur when the battery is low. Connect the device to the network and recharge.";
                        break;
                    case 5:
                        text = "The operation executed is not correct, close the documents in progress a retry.";
                        break;
                    case 6:
                        text = "Impossible to write the fiscal logotype on fiscal memory.";
                        break;
                    case 7:
                        text = "Has been sent the wording TOTAL in a sale.";
                        break;
                    case 9:
                        text = "The amount exceed the maximum value on receipt total (€ 9999999,99).";
                        break;
                    case 10:
                        text = "The amount exceed the maximum value on daily total (€ 9999999,99).";
                        break;
                    case 11:
                        text = "A not suitable value has been sent.";
                        break;
                    case 12:
                        text = "Has been inserted a data earlier at the one stored in the fiscal memory, correct and re-insert.";
                        break;
                    case 13:
                        text = "Has been inserted a not valid date/time, correct and re-set.";
                        break;
                    case 14:
                        text = "Has been inserted a data different from at the one stored, correct and re-set.";
                        break;
                    case 15:
                        text = "Control box damaged.";
                        break;
                    case 16:
                        text = "Error because of paper end. Replace paper.";
                        break;
                    case 18:
                        text = "Document heading is missing.";
                        break;
                    case 19:
                        text = "Closure failed on fiscal memory.";
                        break;
                    case 21:
                        text = "A remote terminal is sending a document. With for the end of operation in progress.";
                        break;
                    case 22:
                        text = "In the request has been inserted a not suitable date.";
                        break;
                    case 23:
                        text = "The receipt total is negative, add amounts or delete.";
                        break;
                    case 24:
                        text = "Has been sent a message with wrong length.";
                        break;
                    case 25:
                        text = "A not complete payment has been sent.";
                        break;
                    case 26:
                        text = "The procedure has been aborted from the user.";
                        break;
                    case 27:
                        text = "Database generic error. Is generated an internal sub code that define the SQlite error type. Contact the technical service.";
                        break;
                    case 28:
                        text = "Set the VAT rates.";
                        break;
                    case 29:
                        text = "Has been set a negative VAT rate.";
                        text = "Has been set a negative TAX rate.";
                        break;
                    case 30:
                        text = "The electronic journal is full, replace.";
                        break;
                    case 31:
                        text = "The electronic journal is nearly full, replace as soon as possible.";
                        break;
                    case 32:
                        text = "Impossible to initialize a new electronic journal, replace it and contact the  technical service.";
                        break;
                    case 33:
                        text = "Electronic journal not found. Insert it.";
                        break;
                    case 34:
                        text = "Writing on electronic journal failed";
                        break;
                    case 35:
                        text = "The fiscal memory ha been disconnected. Contact the technical service.";
                        break;
                    case 36:
                        text = "Data on electronic journal are missing, replace and contact the technical service.";
                        break;
                    case 37:
                        text = "The cover has been opened during the printing of a fiscal report.";
                        break;
                    case 38:
                        text = "Not approved electronic journal. Contact the dealer.";
                        break;
                    case 40:
                        text = "The data searched on the electronic journal has not been found.";
                        break;
                    case 41:
                        text = "Has been inserted an electronic journal not associated with the device. Insert the correct electronic journal.";
                        break;
                    case 42:
                        text = "Reset the device. If the problem persist, replace the EFJD with a new one.";
                        break;
                    case 48:
                        text = "Busy error from the control box. Restart the control box.";
                        break;
                    case 49:
                        text = "Invalid serial number for control box.";
                        break;
                    case 50:
                        text = "Detected the fiscal memory disconnection, contact the technical service.";
                        break;
                    case 51:
                        text = "The fiscal memory is full. Contact the technical service.";
                        break;
                    case 52:
                        text = "Hardware Init. jumper inserted, contact the technical service.";
                        break;
                    case 53:
                        text = "Attempt to serializing a fiscal memory already serialized.";
                        break;
                    case 54:
                        text = "Fiscal closure is needed.";
                        break;
                    case 55:
                        text = "Training mode is enabled.";
                        break;
                    case 56:
                        text = "The customer display is disconnected.";
                        break;
                    case 57:
                        text = "Date/time has not been inserted.";
                        break;
                    case 59:
                        text = "Device not made fiscal because already made fiscal or having problems on the fiscal memory.";
                        break;
                    case 60:
                        text = "The device has not been serialized. Contact the technical service.";
                        break;
                    case 61:
                        text = "Are elapsed 24 hours since the last fiscal closure. Perform a z report.";
                        break;
                    case 62:
                        text = "Remote data receiving with receipt open; close the receipt from keyboard. The receipt stored in memory will be printed at the end of the current transaction from keyboard.";
                        break;
                    case 63:
                        text = "Transaction failed on EFT-POS.";
                        break;
                    case 64:
                        text = "Check the cover is close.";
                        break;
                    case 65:
                        text = "High voltage on print head. Contact the technical service.";
                        break;
                    case 66:
                        text = "High temperature on print head. Contact the technical service.";
                        break;
                    case 67:
                        text = "Cutter error. Contact the technical service.";
                        break;
                    case 68:
                        text = "Contact the technical service.";
                        break;
                    case 69:
                        text = "Capacity card (SD/MMC) not supported. Replace a card (SD/MMC) of adequate capacity.";
                        break;
                    case 70:
                        text = "Je potrebné vykonať dennú uzávierku.";
                        break;
                    case 71:
                        text = "Nie je potrebné vykonať dennú uzávierku, denná uzávierka už bola vykonaná.";
                        break;
                    case 72:
                        text = "After upgrade procedure, you must perform Hardware Init  procedure.";
                        break;
                    case 73:
                        text = "Periodical check necessary, device is blocked.";
                        break;
                    case 75:
                        text = "FISCAL EJ present on NO FISCAL device.";
                        break;
                    case 76:
                        text = "NOT FISCAL EJ present on FISCAL device.";
                        break;
                    case 96:
                        text = "The attachment to the email was not found. Remove the attachment, or select a different attachment.";
                        break;
                    case 98:
                        text = "Error available as echo only from CUSTOM protocol. The printer is busy processing an operation performed by a keyboard. Complete the operation and return to the standby state.";
                        break;
                    case 99:
                        text = "Error available as echo only from CUSTOM protocol. (refer to the command 1015, see manual for Custom protocoll).";
                        break;
                    case 100:
                        text = "Has been generated an unknown error. Contact the technical service.";
                        break;
                    case 101:
                        text = "Memory full for the storing of receipt with credit of a pre-set client (deferred billing enabled). It is necessary to print a deferred billing.";
                        break;
                    case 102:
                        text = "The input price on the go is higher then the max. value set for the department.";
                        break;
                    case 103:
                        text = "No function related at the key pressed.";
                        break;
                    case 105:
                        text = "Check the parameters of the network configuration.";
                        break;
                    case 106:
                        text = "Leave the device on for 24 hours. If the problem persist, contact the technical service.";
                        break;
                    case 107:
                        text = "Upgrade is failed. Check the used files are correct.";
                        break;
                    case 108:
                        text = "The input price 'on the go' is lower then the min. value set for the department.";
                        break;
                    case 109:
                        text = "It is not possible zero setting the corresponding counter. The reset is incomplete.";
                        break;
                    case 110:
                        text = "Control box not configured. Configure the control box.";
                        break;
                    case 111:
                        text = "Memory full. Restart the control box.";
                        break;
                    case 112:
                        text = "Communication problems with the fiscal portal. Check the connection parameters to the fiscal portal.";
                        break;
                    case 113:
                        text = "Communication problems with the fiscal portal. Check the connection parameters to the fiscal portal.";
                        break;
                    case 114:
                        text = "The file searched on the fiscal portal does not exist.";
                        break;
                    case 115:
                        text = "Error communicating with the fiscal portal due to incorrect syntax of the XML file.";
                        break;
                    case 117:
                        text = "The requested function is not allowed at this moment.";
                        break;
                    case 118:
                        text = "The input quantity exceed the 65535,99 units.";
                        break;
                    case 121:
                        text = "The input discount is higher then 100%.";
                        break;
                    case 122:
                        text = "The input value is not comprised between the max. and min. value available for that parameter.";
                        break;
                    case 123:
                        text = "Password inserted not correctly (or wrong or changed).";
                        break;
                    case 125:
                        text = "Modem transmission error.";
                        break;
                    case 126:
                        text = "Error in the file size used to update the modem.";
                        break;
                    case 127:
                        text = "Modem communication error.";
                        break;
                    case 128:
                        text = "Modem communication error.";
                        break;
                    case 129:
                        text = "Modem communication error.";
                        break;
                    case 130:
                        text = "Modem communication error.";
                        break;
                    case 131:
                        text = "Modem communication error.";
                        break;
                    case 135:
                        text = "Credit present for the client to delete. It is not possible to delete the client until the credit has been collected.";
                        break;
                    case 136:
                        text = "The available cash is not enough for the requested operation.";
                        break;
                    case 137:
                        text = "The selected payment type is not allowed to close the operation in progress.";
                        break;
                    case 138:
                        text = "Attempt to insert a Department/PLU without quantity. Do it coherently with the programmed department or for the department related with the PLU.";
                        break;
                    case 140:
                        text = "In single ticket mode is not allowed to set the operator for more than one time in a document. In shift mode is not allowed to set the operator for more than one time in a shift.";
                        break;
                    case 141:
                        text = "The input value exceed the maximum value programmed for that payment.";
                        break;
                    case 142:
                        text = "The change calculated exceed the maximum value programmed for that payment.";
                        break;
                    case 143:
                        text = "The credit inserted is higher than the maximum value programmed for that client.";
                        break;
                    case 144:
                        text = "The specified payment is not present.";
                        break;
                    case 146:
                        text = "The specified modifier is not present.";
                        break;
                    case 148:
                        text = "The department has been deleted or not exist.";
                        break;
                    case 150:
                        text = "The requested PLU has been deleted or not exist.";
                        break;
                    case 152:
                        text = "The requested operator has been deleted or not exist.";
                        break;
                    case 154:
                        text = "The requested client has been deleted or not exist.";
                        break;
                    case 156:
                        text = "No agreement related at the company selected.";
                        break;
                    case 161:
                        text = "The requested pre-bill is not related with any pre-bill stored.";
                        break;
                    case 164:
                        text = "The number of strokes input for the table has reach the max. value of strokes for each document (150). Close the table.";
                        break;
                    case 165:
                        text = "No strokes has been inserted for the requested table.";
                        break;
                    case 166:
                        text = "Before executing the requested operation close the table.";
                        break;
                    case 170:
                        text = "Error in GPRS connection: check access point parameters.";
                        break;
                    case 171:
                        text = "Error in FTP connection to server: check FTP parameters.";
                        break;
                    case 172:
                        text = "Error in writing file on the FTP server: check FTP connection to server and server status.";
                        break;
                    case 173:
                        text = "Simcard error: check if simcard is present and correctly inserted.";
                        break;
                    case 174:
                        text = "Error in FTP connection to specific directory on server: check the correspondence between such directory and printer serial number.";
                        break;
                    case 175:
                        text = "Wrong dimension of Z file: check Z XML file on flash-disk.";
                        break;
                    case 176:
                        text = "The simcard requires a PIN code.";
                        break;
                    case 177:
                        text = "Wrong dimension of JAD file: check it on flash-disk.";
                        break;
                    case 178:
                        text = "Error in the simcard operator selection.";
                        break;
                    case 179:
                        text = "Error in FTP connection: the connection has been already opened.";
                        break;
                    case 180:
                        text = "The ticket is not assigned to any valid event.";
                        break;
                    case 181:
                        text = "The sector is full for this event.";
                        break;
                    case 182:
                        text = "Error in transferring file from FTP server to printer.";
                        break;
                    case 183:
                        text = "Modem is busy in serial communication with printer using another command.";
                        break;
                    case 184:
                        text = "Error in the received ACK file.";
                        break;
                    case 185:
                        text = "Error in sending Z report.";
                        break;
                    case 186:
                        text = "<Serial number parameter not correcly set on modem database.>";
                        break;
                    case 187:
                        text = "FTP connection is not open.";
                        break;
                    case 188:
                        text = "Error deleting files on FTP server.";
                        break;
                    case 189:
                        text = "Declare the customer before closing the document.";
                        break;
                    case 191:
                        text = "The function you are trying to use must be enabled from the menu item.";
                        break;
                    case 192:
                        text = "The memory battery has reached maximum capacity. Perform a financial zero report.";
                        break;
                    case 193:
                        text = "Error saving the last Z report on flash disk.";
                        break;
                    case 194:
                        text = "Repeat sync operation.";
                        break;
                    case 195:
                        text = "Check FTP connection parameters.";
                        break;
                    case 196:
                        text = "Check the general configuration.";
                        break;
                    case 197:
                        text = "Enter client code in the registration parameters.";
                        break;
                    case 201:
                        text = "Verify client code in the registration parameters.";
                        break;
                    case 202:
                        text = "Verify serial number.";
                        break;
                    case 203:
                        text = "Check if the machine has already been registered previously.";
                        break;
                    case 204:
                        text = "Out of the number of licenses available for new cash registers.";
                        break;
                    case 205:
                        text = "Contact Technical Support.";
                        break;
                    case 206:
                        text = "Connect to the network and recharge.";
                        break;
                    case 208:
                        text = "It was not possible to send the revenue authority the counters of the day.";
                        break;
                    case 209:
                        text = "Check the Ethernet configuration parameters or the configuration parameters of the service 'Secure Ticket'";
                        break;
                    case 213:
                        text = "The price entered must be rounded to 0 or 5 cents.";
                        break;
                    case 97:
                    case 198:
                    case 199:
                    case 200:
                    case 207:
                        break;
                    default:
                        text = string.Empty;
                        break;
                }
                if (text == string.Empty)
                {
                    text = "Pre kód chyby '" + result + "' nebol zistený popis chyby.";
                }
                return text;
            }
            catch (Exception ex)
            {
                // Any exception in the checks above becomes a message that includes the reply, so
                // the caller receives text instead of an exception.
                return "Neočakávaná chyba vo funkcii: Get_Description_SignallingMessage(" + response + "): " + ex.Message;
            }
        }

        /// <summary>
        /// Returns the ERR explanation for an error reply and ??? for anything else. Unlike
        /// GetSignallingDescription it has no try block, so a null response throws.
        /// </summary>
        internal string GetErrorText(string response)
        {
            if (response.Length > 3 && response.Substring(0, 3) == "ERR")
            {
                return GetSignallingDescription(response);
            }
            return "???";
        }

        /// <summary>
        /// Every CEFWrite call passes its command through here. The string is returned unchanged,
        /// so what is logged is exactly what is written.
        /// </summary>
        private string PrepareCommand(string command)
        {
            return command;
        }

        /// <summary>
        /// Sends nothing; it only switches documentMode to 4, so that PrintRecCash uses operation D
        /// and EndFiscalReceipt returns without sending any command.
        /// </summary>
        public int BeginCashIn(string code)
        {
            documentMode = 4;
            return 0;
        }

        /// <summary>
        /// Sends nothing; it only switches documentMode to 5, so that PrintRecCash uses operation P
        /// and EndFiscalReceipt returns without sending any command.
        /// </summary>
        public int BeginCashOut(string text)
        {
            documentMode = 5;
            return 0;
        }

        public int BeginNonFiscal()
        {
            throw new NotSupportedException();
        }

        public int PrintHeaderLines()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sends nothing to the device. Mode 1 makes SaleItem use department operations and Payment
        /// use prefixed payments; the text argument is not used.
        /// </summary>
        public int BeginSaleReceipt(string text)
        {
            documentMode = 1;
            return 0;
        }

        /// <summary>
        /// Handled exactly as a sale receipt: mode 1 and nothing sent.
        /// </summary>
        public int BeginReturn(string text)
        {
            return BeginSaleReceipt(text);
        }

        /// <summary>
        /// Opens an invoice on the device and only then sets mode 3. If the open fails,
        /// documentMode keeps its previous value and the error code is returned.
        /// </summary>
        public int BeginSimpleInvoice(string text)
        {
            int result = OpenInvoiceDocument();
            if (result != 0)
            {
                return result;
            }
            documentMode = 3;
            return 0;
        }

        public int ClearDisplay(int mode)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Logs and closes the link; the result of CloseCommunication, 0, -1 or -2, is returned
        /// unchanged.
        /// </summary>
        public int Close()
        {
            logger.Log("Ukončenie komunikácie s fiškálnym modulom.", TerminalMode.Extended, "Custom KUBE");
            int result = CloseCommunication();
            if (result != 0)
            {
                return result;
            }
            return 0;
        }

        public int DisplayTextAt(int first, int second, string text)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Accepts the rounding request and returns 0 without sending anything; all three arguments
        /// are unused.
        /// </summary>
        public int ReceiptRoundingCash(int first, int second, string text)
        {
            return 0;
        }

        /// <summary>
        /// Always hands back three empty strings and does not use the flag argument. In cash-in and
        /// cash-out modes it returns 0 without sending anything. In every other mode it closes the
        /// receipt with 3011 and ejects it with 30140, returning the first failure. documentMode is
        /// not reset, so it carries over until the next Begin call.
        /// </summary>
        public int EndFiscalReceipt(bool flag, out string first, out string second, out string third)
        {
            first = string.Empty;
            second = string.Empty;
            third = string.Empty;
            if (documentMode == 4)
            {
                return 0;
            }
            if (documentMode == 5)
            {
                return 0;
            }
            // Mode 1, mode 2, mode 3 and a mode never set all take this path, including invoices
            // opened by BeginSimpleInvoice.
            int result = ReceiptClosing();
            if (result != 0)
            {
                return result;
            }
            result = ReceiptEjection(0);
            if (result != 0)
            {
                return result;
            }
            return 0;
        }

        public int PrintFooterLines()
        {
            throw new NotSupportedException();
        }

        public int EndNonFiscal(bool enabled)
        {
            throw new NotSupportedException();
        }

        public int PrintCopy(string text, int amount, int paymentType)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Z runs the Z closing and then the report with zero setting; X runs the X closing and
        /// then the plain report execution. Each pair stops at the first failure and returns its
        /// code. Any other type is logged as an unknown closing type and returns -1; the match is
        /// case-sensitive, so z is rejected.
        /// </summary>
        public int PrintDailyReport(string reportType)
        {
            try
            {
                switch (reportType)
                {
                    case "Z":
                        {
                            int result = DailyZClosing();
                            if (result != 0)
                            {
                                return result;
                            }
                            result = ReportWithZeroSetting();
                            if (result != 0)
                            {
                                return result;
                            }
                            break;
                        }
                    case "X":
                        {
                            int result = DailyXClosing();
                            if (result != 0)
                            {
                                return result;
                            }
                            result = ReportExecution();
                            if (result != 0)
                            {
                                return result;
                            }
                            break;
                        }
                    default:
                        logger.Log(string.Format("EndOfDay('{0}') - Error: {1}", (object)reportType, (object)"Neznámy typ finančnej uzávierky. (Nesprávne zadaný parameter metódy 'EndOfDay')."), TerminalMode.LegacyExtended, "Custom KUBE");
                        return -1;
                }
            }
            catch (Exception ex)
            {
                // The helpers catch their own exceptions and return -2, so an exception reaching
                // this catch has come from code outside them; it is logged and also mapped to -2.
                logger.Log(string.Format("EndOfDay({0}) - Exception: {1}", (object)reportType, (object)ex.Message), TerminalMode.Custom, "Custom KUBE");
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// S prints closings by date range with 5003 and P prints by date with 5002. Other types,
        /// including lowercase letters, are logged and return -1 without sending anything.
        /// </summary>
        public int PrintDateRangeReport(DateTime fromDate, DateTime toDate, string reportType)
        {
            try
            {
                switch (reportType)
                {
                    case "S":
                        {
                            int result = PrintDailyClosingByDateRange(fromDate, toDate);
                            if (result != 0)
                            {
                                return result;
                            }
                            break;
                        }
                    case "P":
                        {
                            int result = PrintDailyClosingByDate(fromDate, toDate);
                            if (result != 0)
                            {
                                return result;
                            }
                            break;
                        }
                    default:
                        logger.Log(string.Format("IntervalReport({0}, {1}, {2}) - Error: {3}", (object)fromDate.ToString(), (object)toDate.ToString(), (object)reportType, (object)"Neznámy typ finančnej uzávierky. (Nesprávne zadaný parameter metódy 'EndOfDay')."), TerminalMode.LegacyExtended, "Custom KUBE");
                        return -1;
                }
            }
            catch (Exception ex)
            {
                logger.Log(string.Format("IntervalReport({0}, {1}, {2}) - Exception: {3}", (object)fromDate.ToString(), (object)toDate.ToString(), (object)reportType, (object)ex.Message), TerminalMode.Custom, "Custom KUBE");
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Never asks the device; it reports that no daily balance is required and returns 0 on
        /// every call.
        /// </summary>
        public int GetDailyBalanceRequired(out bool flag)
        {
            flag = false;
            return 0;
        }

        public int ReadDateTime(byte code, out DateTime dateTime)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Looks the code up in GetErrorDescription, the library result table, not in the device
        /// ERR table of GetSignallingDescription.
        /// </summary>
        public void ReadErrorText(int errorCode, out string text)
        {
            text = GetErrorDescription(errorCode);
        }

        public int ReadStatus()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Every payment name maps to type 1, and the name is not examined.
        /// </summary>
        public int MapPaymentType(string paymentName)
        {
            return 1;
        }

        /// <summary>
        /// Divides the int amount by 1000, so 2500 becomes 2.5, and sends it through AddPayment as
        /// a type 3 operation in department 1. number, quantity and the two texts are not used.
        /// </summary>
        public int AdjustItem(int number, string description, int amount, int quantity, string text1, string text2)
        {
            int result = AddPayment(description, amount / 1000m);
            if (result != 0)
            {
                return result;
            }
            return 0;
        }

        /// <summary>
        /// Logs the call with all its arguments and then throws NotSupportedException inside its
        /// own try. Every call therefore ends in the catch, is logged with the exception's HResult
        /// and returns -2.
        /// </summary>
        public int AdjustTotal(enmAdjustmentType adjustmentType, decimal amount, string description, decimal? value1 = null, decimal? value2 = null, decimal? value3 = null, decimal? value4 = null, decimal? value5 = null)
        {
            try
            {
                logger.Log(string.Format("AdjustTotal(" + adjustmentType.ToString() + ", " + amount.ToString() + ", " + description + ", " + value1.ToString() + ", " + value2.ToString() + ", " + value3.ToString() + ", " + value4.ToString() + ", " + value5.ToString() + ")"), TerminalMode.Extended, "Custom KUBE");
                throw new NotSupportedException();
            }
            catch (Exception ex)
            {
                Logger log = logger;
                string text = "AdjustItem() Exception: {0} - {1} !";
                int hResult = ex.HResult;
                log.Log(string.Format(text, (object)hResult.ToString(), (object)ex.Message), TerminalMode.Custom, "Custom KUBE");
                return -2;
            }
        }

        /// <summary>
        /// Connects and prepares the device in a fixed order: parse the parameters, configure
        /// exactly one transport, query the library version, open the link, read the printer model,
        /// close any receipt the status reports as open, then enable buffered printing. Each step
        /// returns its error code at once, and a failure after OpenCommunication leaves the link
        /// open.
        /// </summary>
        public int Open(List<string> parameters)
        {
            // The bool result is ignored, and the flags decide instead. Parsing that stopped
            // before setting a flag, or several entries that set both flags, end in -1 here.
            ParseInitialParameters(parameters);
            if ((useSerialPort && useEthernet) || (!useSerialPort && !useEthernet))
            {
                return -1;
            }
            int result;
            if (useSerialPort)
            {
                result = ConfigureSerialPort(comPortNumber, baudRate);
                if (result != 0)
                {
                    return result;
                }
            }
            if (useEthernet)
            {
                result = ConfigureEthernetPort(ipAddress, tcpPort);
                if (result != 0)
                {
                    return result;
                }
            }
            // Called before OpenCommunication, so a library object that does not respond stops
            // Open before any port is touched.
            result = GetVersion2();
            if (result != 0)
            {
                return result;
            }
            logger.Log("Vytváranie komunikácie s fiškálnym modulom.", TerminalMode.Extended, "Custom KUBE");
            result = OpenCommunication();
            if (result != 0)
            {
                return result;
            }
            string model = string.Empty;
            // The model text is not used further; this call serves as the first command that
            // proves the device answers.
            result = ReadPrinterModel(ref model);
            if (result != 0)
            {
                return result;
            }
            bool flag = false;
            bool flag2 = false;
            bool flag3 = false;
            result = ReadReceiptsStatus(ref flag, ref flag2, ref flag3);
            if (result != 0)
            {
                return result;
            }
            // If any of the three status characters is 1, CloseReceiptAndEject runs before
            // buffered printing is enabled. Its failure aborts Open with the same code.
            if (flag || flag2 || flag3)
            {
                result = CloseReceiptAndEject();
                if (result != 0)
                {
                    return result;
                }
            }
            result = SetBufferedPrint(true);
            if (result != 0)
            {
                return result;
            }
            return 0;
        }

        public int OpenDrawer(int index)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Amounts arrive as int thousandths and are divided by 1000, so 12500 becomes 12.5 and is
        /// sent as 000001250; negative amounts become 0. In invoice mode the payment goes out as
        /// 3004 without a payment type. Otherwise it goes out as a prefixed payment. number and the
        /// two texts are not used.
        /// </summary>
        public int Payment(int number, int amount, int paymentType, string description, string text1, string text2)
        {
            if (amount < 0)
            {
                amount = 0;
            }
            int result;
            if (documentMode == 3)
            {
                result = PaymentWithPaid(description, amount / 1000m);
                if (result != 0)
                {
                    return result;
                }
            }
            else
            {
                // The cast keeps only the low byte, so 257 becomes 1. PrefixedPayment then
                // replaces any type outside 1 to 30 with 1.
                result = PrefixedPayment((byte)paymentType, 0, description, amount / 1000m);
                if (result != 0)
                {
                    return result;
                }
            }
            return 0;
        }

        public int PrintNormal(string text)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Unlike Payment and SaleItem, amount here is already a decimal in currency units and is
        /// passed on without dividing by 1000; quantity and description are not used. The operation
        /// character comes from documentMode: D after BeginCashIn and P after BeginCashOut.
        /// </summary>
        public int PrintRecCash(decimal amount, int quantity, string description)
        {
            int result = 0;
            // In any other mode the blank character stays, and ReceiveInAccount replaces it with 1
            // before sending.
            char operationType = ' ';
            if (documentMode == 4)
            {
                operationType = 'D';
            }
            if (documentMode == 5)
            {
                operationType = 'P';
            }
            result = ReceiveInAccount(operationType, amount);
            if (result != 0)
            {
                return result;
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 and sends nothing, so message lines are dropped.
        /// </summary>
        public int PrintRecMessage(int number, string text)
        {
            return 0;
        }

        public int ResetDevice()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Record type 1 sends operation 1 and type 3 sends operation 9, each as a plain fiscal
        /// operation in invoice mode and as a department operation otherwise. Record type 4 and
        /// every other type return 0 without sending. Amounts are int thousandths, so 1999 becomes
        /// 1.999 and, after truncation to hundredths, 000000199. Quantity, tax index and the five
        /// texts are not used.
        /// </summary>
        public int SaleItem(int recordType, string description, int amount, int quantity, int department, int taxIndex, string text1, string text2, string text3, string text4, string text5)
        {
            switch (recordType)
            {
                case 1:
                    {
                        if (documentMode == 3)
                        {
                            int result = FiscalOperation('1', description, amount / 1000m);
                            if (result != 0)
                            {
                                return result;
                            }
                        }
                        else
                        {
                            int result = FiscalOperationWithDepartment('1', (byte)department, description, amount / 1000m);
                            if (result != 0)
                            {
                                return result;
                            }
                        }
                        break;
                    }
                case 3:
                    {
                        if (documentMode == 3)
                        {
                            int result = FiscalOperation('9', description, amount / 1000m);
                            if (result != 0)
                            {
                                return result;
                            }
                        }
                        else
                        {
                            int result = FiscalOperationWithDepartment('9', (byte)department, description, amount / 1000m);
                            if (result != 0)
                            {
                                return result;
                            }
                            // Only the department branch of type 3 moves documentMode to 2. That
                            // mode is none of 3, 4 or 5, so later lines still use department
                            // commands, Payment still uses prefixed payments and EndFiscalReceipt
                            // still closes the receipt.
                            documentMode = 2;
                        }
                        break;
                    }
                case 4:
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Parsing the DeviceInitialParameters.
        /// </summary>
        private bool ParseInitialParameters(List<string> parameters)
        {
            // Reads the CommunicationPort entry into the connection fields after resetting them
            // all, so values from an earlier Open never carry over. COM3 selects serial port 3
            // with baud rate 0, COM3:19200 adds the rate, and four dot-separated integers followed
            // by a colon and a number select Ethernet. It returns false at the first malformed
            // part, but fields set before that point stay set.
            useSerialPort = false;
            comPortNumber = 0;
            baudRate = 0;
            useEthernet = false;
            ipAddress = string.Empty;
            tcpPort = 0;
            foreach (string item in parameters)
            {
                // Items without the key are skipped. A matching item is cut after its first 20
                // characters, the length of the key, so the key has to open the item for the cut
                // to land on the value.
                if (item.Contains("CommunicationPort = "))
                {
                    string[] parts = item.Substring(20).Split(new char[1] { ':' });
                    if (parts.Length < 1 || parts.Length > 2)
                    {
                        // More than one colon stops the whole loop rather than skipping the item,
                        // and the method then returns true with whatever flags were already set.
                        break;
                    }
                    if (parts.Length == 1)
                    {
                        int index = parts[0].LastIndexOf("COM");
                        // A single part must start with COM. An index other than 0, including -1
                        // for no COM at all, rejects the entry.
                        if (index != 0)
                        {
                            return false;
                        }
                        // Everything after COM must be an integer, so COM3 gives 3, while COM or
                        // COMx returns false.
                        if (!int.TryParse(parts[0].Substring(index + 3), out var port))
                        {
                            return false;
                        }
                        comPortNumber = port;
                        useSerialPort = true;
                    }
                    if (parts.Length == 2)
                    {
                        int index = parts[0].LastIndexOf("COM");
                        // With two parts, COM anywhere but the start rejects the entry, COM at the
                        // start means port and baud rate, and no COM means an address and a TCP
                        // port.
                        if (index > 0)
                        {
                            return false;
                        }
                        if (index == 0)
                        {
                            if (!int.TryParse(parts[0].Substring(index + 3), out var port))
                            {
                                return false;
                            }
                            comPortNumber = port;
                            // The port number is stored before the rate is checked, so a bad rate
                            // returns false with comPortNumber already set but useSerialPort still
                            // false.
                            if (!int.TryParse(parts[1], out var rate))
                            {
                                return false;
                            }
                            baudRate = rate;
                            useSerialPort = true;
                        }
                        if (index == -1)
                        {
                            string[] octets = parts[0].Split(new char[1] { '.' });
                            if (octets.Length != 4)
                            {
                                return false;
                            }
                            // Each of the four parts only has to parse as an integer; the address
                            // text is then kept as given.
                            for (int i = 0; i < 4; i++)
                            {
                                if (!int.TryParse(octets[i], out var _))
                                {
                                    return false;
                                }
                            }
                            ipAddress = parts[0];
                            // The part after the colon becomes the TCP port only if it parses as
                            // an integer; otherwise false is returned with ipAddress already set
                            // and useEthernet still false.
                            if (!int.TryParse(parts[1], out var port))
                            {
                                return false;
                            }
                            tcpPort = port;
                            useEthernet = true;
                        }
                    }
                }
            }
            return true;
        }

        public int RunSpecialFeature(enmSpecialFeature feature, string text, out string result)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Holds the values the Configure methods choose and OpenCommunication passes to the
        /// library. Enabled marks the serial transport and IsEthernet marks the TCP one.
        /// </summary>
        internal class ConnectionSettings
        {
            public bool Enabled { get; set; }

            public uint BaudRate { get; set; }

            public byte DataBits { get; set; }

            public StopBits StopBits { get; set; }

            public Parity Parity { get; set; }

            public string PortName { get; set; }

            public Handshake Handshake { get; set; }

            public bool DtrEnabled { get; set; }

            public bool RtsEnabled { get; set; }

            public bool IsEthernet { get; set; }

            public string IpAddress { get; set; }

            public int TcpPort { get; set; }
        }
    }
}
