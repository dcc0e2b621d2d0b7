/*
 * Drives a fiscal printer over TCP using a framed text protocol. Each command string goes out as
 * two marker bytes, a two-byte big-endian length, the windows-1250 text and a one-byte sum
 * checksum. Each reply comes back as a two-byte length, the payload and one trailing byte.
 * OpenConnection, reached through InitSession, has to run before any exchange, because every
 * command method writes to and reads from the shared stream field; CloseConnection, reached
 * through EndSession, drops both the stream and the client. Most command methods read a one-byte
 * payload as a status code and, on code 176, call StopSend and send their command again. Reply
 * text is split on newlines or backslashes to fill the cached header, VAT lines, device id and
 * payment names behind the public properties, and results are int codes: 0 for success, -1 or -2
 * for local failures, otherwise the device's own code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace FiscalPrinter
{
    internal partial class FiscalPrinterDriver : FiscalDeviceAdapter.IFiscalDevice
    {
        //! PRIVATE CONSTANTS: !//
        private const int ResultSuccess = 0;
        private const int ResultFailure = -1;
        private const int ResultException = -2;
        private const int MaxRetries = 10;

        private const int StateIdle = 0;
        private const int StateActive = 1;
        private const int StateWaiting = 2;
        private const int StateDone = 3;
        private const int StateAborted = 4;
        private const int StateStopped = 5;
        private const int StateSent = 6;
        private const int StateClosed = 7;

        private const int CodeUnknown = -1;
        private const int CodeOk = 1;
        private const int CodeBusy = 2;
        private const int CodeRetry = 3;
        private const int CodeTimeout = 4;
        private const int CodeNoData = 5;
        private const int CodeAck = 6;
        private const int CodeNak = 7;
        private const int CodeReset = 8;
        private const int CodeInvalid = 9;
        private const int CodeFormat = 11;
        private const int CodeOverflow = 12;

        private const int NoneCode = -1;
        private const int CodeEmpty = 0;
        private const int LengthHeader = 2;
        private const int OffsetFirst = 3;
        private const int FieldCount = 4;
        private const int FieldIndex = 5;
        private const int DeviceInfoDateType = 6;
        private const int FieldTotal = 7;
        private const int MaxLength = 8;
        private const int MinLength = 9;
        private const int ChecksumSize = 10;

        /// <summary>
        /// Command texts that form the frame body. SetLocCommand is followed by a four-digit index
        /// and the value, GetLocCommand by the unpadded index, and EkasaSendCmdCommand by the
        /// caller's text. FrzDataCommand has the same text as ZDataCommand, DiscountTextPrefix the
        /// same as DistCommand, and DistAmountListCommand the same as DiscountAmountPrefix.
        /// </summary>
        private const string SetLocCommand = "FSLOC";
        private const string ResetCommand = "FSRST";
        private const string GetLocCommand = "FRLOC";
        private const string ModeInfoCommand = "FRMODEINFO";
        private const string InfoCommand = "FRINFO";
        private const string DeviceInfoCommand = "FRDEVINFO";
        private const string StatusCommand = "FRSTAT";
        private const string DocPackageCommand = "FRDPK";
        private const string EkasaStateCommand = "FTEKASASTATE";
        private const string EkasaSendCommand = "FSEKASASEND";
        private const string EkasaStopSendCommand = "FTEKASASTOPSEND";
        private const string EkasaSendCmdCommand = "FTEKASASENDCMD";
        private const string ReceiptOnCommand = "FRBON";
        private const string UidCommand = "FTUID";
        private const string RefNumberCommand = "FTREFNR";
        private const string GetRtcCommand = "FRRTC";
        private const string SetRtcCommand = "FSRTC";
        private const string OpenCommand = "FTOPEN";
        private const string ItemCommand = "FITEM";
        private const string TextCommand = "FTEXT";
        private const string TotalCommand = "FTOTA";
        private const string PayCommand = "FPAY";
        private const string CloseCommand = "FTCLOSE";
        private const string XReportCommand = "FXREPF";
        private const string ZReportCommand = "FZREP";
        private const string GetLastZDataCommand = "FTGETLASTZDATA";
        private const string ZDataCommand = "FRZDATA";
        private const string MoneyInCommand = "FRMONEYIX";
        private const string PayInfoCommand = "FRPAYINFO";
        private const string MoneyIoCommand = "FRMONEYIO";
        private const string DocFiscalInfoCommand = "FTDOCFISINFO";
        private const string DocInfoCommand = "FTDOCINFO";
        private const string CopyCommand = "FDCOPY";
        private const string GetPrinterCommand = "FTGETPRN";
        private const string SignalCommand = "FTSIGNAL";
        private const string DisplayCommand = "FDISP";
        private const string FrzDataCommand = "FRZDATA";
        private const string RepVatInfoCommand = "FTREPVATINFO";
        private const string JournalDocumentKey = "FSPRNJRNDOC";
        private const string DrawerCommand = "FRDRAWER";
        private const string DistCommand = "FIDIST";
        private const string DiscountAmountPrefix = "FIDISA";
        private const string DiscountTaxPrefix = "FIDISV";
        private const string DiscountTextPrefix = "FIDIST";
        private const string DistAmountListCommand = "FIDISA";
        private const string AppName = "FiskalPRO eKasa";

        //! PRIVATE CLASS VARIABLES: !//
        private Logger logger;
        /// <summary>
        /// Created by OpenConnection when null and set back to null by CloseConnection, so a reopen
        /// after a close always gets a new client. The stream below is taken from it, and every
        /// read and write goes through that stream.
        /// </summary>
        private System.Net.Sockets.TcpClient tcpClient;
        private System.Net.Sockets.NetworkStream stream;
        private bool isConnected;
        private bool isFiscalized;
        /// <summary>
        /// Replaced with a new, empty list each time InitSession runs.
        /// </summary>
        private List<string> sentCommands;
        private string lastReply;
        private string lastCommand;
        private string statusText;
        private int receiptType;
        private bool isWaiting;
        private bool useSerial;
        private int comPort;
        private int baudRate;
        private bool useLan;
        private string host;
        private int lanPort;
        private string deviceId;
        private string serialNumber;
        /// <summary>
        /// First line of the FRINFO reply, stored by GetInfo.
        /// </summary>
        private string infoHeader;
        private int fiscalState;
        private bool dailyBalanceRequired;
        /// <summary>
        /// Slots 1 to 5 hold the VAT lines that GetInfo builds, such as "[A] 20%". Slot 0 is never
        /// filled.
        /// </summary>
        private string[] lineBuffer = new string[6];
        /// <summary>
        /// ReadSettings fills indices 1 to paymentTypeCount, so paymentTypeCount can rise above 10
        /// only if this array grows with it; otherwise the loop throws IndexOutOfRangeException.
        /// Slot 0 is not filled.
        /// </summary>
        private string[] paymentNames = new string[11];
        private int paymentTypeCount = 10;
        private int deviceNumber;
        private string documentNumber;
        private string X;
        private string documentGuid;
        private bool yq;

        //! PUBLIC FUNCTIONS: !//
        public bool UseSerial
        {
            get
            {
                return this.useSerial;
            }
        }

        /// <summary>
        /// The digits after "COM" in the configured port, for example 3 for COM3.
        /// </summary>
        public int ComPort
        {
            get
            {
                return this.comPort;
            }
        }

        /// <summary>
        /// Keeps its earlier value when the serial setting has no ":baud" part.
        /// </summary>
        public int BaudRate
        {
            get
            {
                return this.baudRate;
            }
        }

        public bool UseLan
        {
            get
            {
                return this.useLan;
            }
        }

        /// <summary>
        /// ReadConfiguration stores this from the text before the colon, even when the port after
        /// it then fails to parse.
        /// </summary>
        public string Host
        {
            get
            {
                return this.host;
            }
        }

        /// <summary>
        /// The LAN port parsed by ReadConfiguration. OpenConnection refuses to connect while it is
        /// 0.
        /// </summary>
        public int Port
        {
            get
            {
                return this.lanPort;
            }
        }

        /// <summary>
        /// Returns deviceId, which GetInfo reads from the device, not a value from the
        /// configuration.
        /// </summary>
        public string ModeName
        {
            get
            {
                return this.deviceId;
            }
        }

        public string SerialNumber
        {
            get
            {
                return this.serialNumber;
            }
        }

        public string InfoHeader
        {
            get
            {
                return this.infoHeader;
            }
        }

        public int GetStatus()
        {
            return this.fiscalState;
        }

        /// <summary>
        /// Reports the dailyBalanceRequired flag, not the connection state held in isConnected.
        /// </summary>
        public bool GetIsOpen()
        {
            return this.dailyBalanceRequired;
        }

        #region Funkcie

        //! PRIVATE FUNCTIONS: !//
        /// <summary>
        ///     Funkcia sprostredkuje otvorenie TCP spojenia s fiškálnou tlačiarňou.
        /// </summary>
        /// <returns>
        ///     Funkcia vráti hodnotu typu Int, ktorá je informáciou o stave portu.
        /// </returns>
        private int OpenConnection()
        {
            // Cleared first, so a refused or failed open leaves the driver marked as not
            // connected.
            this.isConnected = false;
            // Without a host, or with port 0, the method returns -1 before any socket is created.
            if (this.host == null || this.lanPort == 0)
            {
                this.logger.Log("_FisPRO", "Komunikáciu s fiškálnou tlačiarňou sa nepodarilo otvoriť (nezadaná IP adresa alebo číslo portu).");
                return -1;
            }

            try
            {
                // Vytvorenie prípojky ak už nie je vytvorená.
                if (this.tcpClient == null)
                    this.tcpClient = new System.Net.Sockets.TcpClient();
                // Naplnenie timeout hodnotami.
                this.tcpClient.ReceiveTimeout = 3000;
                this.tcpClient.SendTimeout = 3000;
                // Connect blocks until the connection is made or throws. An exception goes to the
                // catch and returns -2, with isConnected still false and stream unchanged.
                this.tcpClient.Connect(this.host, this.lanPort);
                // Inicializácia objektu Stream, cez ktorý bude prebiehať komunikácia.
                this.stream = this.tcpClient.GetStream();
                // Port otvorený a jeho prevádzkový stav - OK.
                this.isConnected = true;
                this.logger.Log("_FisPRO", "Komunikácia s fiškálnou tlačiarňou otvorená.");

                // 0 means the stream is ready for WriteBytes and ReadResponse.
                return 0;
            }
            catch (System.Exception ex) { this.logger.Log("_FisPRO", "Nečakaná chyba pri otváraní komunikácie s fiškálnou tlačiarňou: " + ex.Message); return (-2); }
        }

        /// <summary>
        ///     Funkcia prerieši odoslanie dát na fiškálnu tlačiareň.
        /// </summary>
        /// <param name="SendBuffer">
        ///     Premenná typu Byte obsahuje dáta určené k odoslaniu.
        /// </param>
        /// <returns>
        ///     Funkcia vráti hodnotu typu Int, ktorá je informáciou o stave komunikácie.
        /// </returns>
        private int WriteBytes(byte[] SendBuffer)
        {
            try
            {
                // Writes the whole frame and flushes it. Any stream error is logged and returned
                // as -1, including a NullReferenceException when stream is still null because no
                // connection was opened.
                this.stream.Write(SendBuffer, 0, SendBuffer.Length);
                this.stream.Flush();
                return 0;
            }
            catch (System.Exception ex) { this.logger.Log("_FisPRO", "Nečakaná chyba zápisu dát pri komunikácii s fiškálnou tlačiarňou: " + ex.Message); return (-1); }
        }

        /// <summary>
        ///     Funkcia prečíta odpoveď fiškálnej tlačiarne, pri neúplnej odpovedi čítanie opakuje.
        /// </summary>
        /// <param name="portData">
        ///     Prijaté dáta.
        /// </param>
        /// <param name="errorCount">
        ///     Počet opakovaných čítaní.
        /// </param>
        /// <returns>
        ///     Funkcia vráti hodnotu typu Int, ktorá je informáciou o stave komunikácie.
        /// </returns>
        private int ReadResponse(out byte[] portData, byte errorCount = 2)
        {
            // Counts the reads made so far. With the default errorCount of 2, the loop makes at
            // most 3 reads.
            byte readLoop = 0;
            // Starts as an empty array, so even if nothing is read the caller gets a valid array
            // to log and index.
            portData = new byte[0];
            try
            {
                for (; readLoop < 1 + errorCount; readLoop++)
                {
                    // A new 4096-byte buffer for each read; only the nBuffer bytes actually
                    // received are appended.
                    byte[] buffer = new byte[0x1000];
                    // Nastavenie doby čítania.
                    this.stream.ReadTimeout = 10000;
                    if (readLoop > 0)
                        this.logger.Log("_FisPRO", readLoop.ToString() + ". opakované čítanie dát z portu.");
                    // Stays 0 when Read throws, for example on a timeout, because the inner catch
                    // swallows the error and the loop moves on to the next read.
                    int nBuffer = 0;
                    try
                    {
                        nBuffer = this.stream.Read(buffer, 0, buffer.Length);
                    }
                    catch
                    {
                    }

                    // Appends this read to the bytes from earlier reads, so a reply split across
                    // several TCP reads is put back together.
                    portData = this.JoinBytes(portData, this.SubArray(buffer, 0, nBuffer));
                    this.logger.Log("_FisPRO", "... StreamRead (" + this.ToHex(this.SubArray(buffer, 0, nBuffer)) + ")");
                    int length = 0;
                    // A frame needs more than two bytes before its length header can be compared
                    // with the data.
                    if (portData.Length > 2)
                    {
                        // Big-endian length from the first two bytes. The frame is complete when
                        // that many payload bytes plus one trailing byte follow the header.
                        // Example: 00 01 06 xx has length 1, and 4 - 2 - 1 = 1, so the loop stops.
                        length = (256 * Convert.ToInt32(portData[0])) + Convert.ToInt32(portData[1]); // dĺžka dát uvedená v hlavičke odpovede
                        if (length == ((portData.Length - 2) - 1))
                        {
                            break;
                        }
                        this.logger.Log("_FisPRO", "Dĺžka v hlavičke: " + length.ToString() + ", dĺžka dát: " + ((portData.Length - 2) - 1).ToString() + ".");
                        this.logger.Log("_FisPRO", "Chyba Communication_Read(): Prijatá nesprávna dĺžka dát v odpovedi !");
                    }
                    else
                    {
                        this.logger.Log("_FisPRO", "Chyba Communication_Read(): Prijaté nesprávne dáta odpovede !");
                    }
                }
                // Returns 0 once the loop ends, either on a complete frame or after its last read.
                // Callers then read the length header themselves.
                return 0;
            }
            catch (System.Exception ex) { this.logger.Log("_FisPRO", "Nečakaná chyba čitania dát pri komunikácii s fiškálnou tlačiarňou: " + ex.Message); return (-1); }
        }

        /// <summary>
        ///     Funkcia sprostredkuje ukončenie komunikácie s fiškálnym zariadením.
        /// </summary>
        /// <returns>
        ///     Funkcia vráti hodnotu typu Int, ktorá je informáciou o stave portu.
        /// </returns>
        private int CloseConnection()
        {
            try
            {
                // Stream and client are each disposed and set to null. A second call therefore
                // only logs, and the next OpenConnection creates a new TcpClient.
                if (this.stream != null)
                {
                    this.stream.Close();
                    this.stream.Dispose();
                    this.stream = null;
                }

                if (this.tcpClient != null)
                {
                    this.tcpClient.Close();
                    this.tcpClient = null;
                }
                // Set after both objects are gone. An exception before this line returns -1 with
                // isConnected left as it was.
                this.isConnected = false;
                this.logger.Log("_FisPRO", "Komunikácia s fiškálnou tlačiarňou zatvorená.");
                return 0;

            }
            catch (System.Exception ex) { this.logger.Log("_FisPRO", "Nečakaná chyba pri zatváraní komunikácie s fiškálnou tlačiarňou: " + ex.Message); return (-1); }
        }

        /// <summary>
        ///     Funkcia pripraví zoznam odoslaných príkazov a otvorí komunikáciu so zariadením.
        /// </summary>
        /// <returns>
        ///     Funkcia vráti hodnotu typu Int, ktorá je informáciou o stave komunikácie.
        /// </returns>
        private int InitSession(string settings)
        {
            try
            {
                // Each session starts with an empty list of sent commands.
                this.sentCommands = new List<string>();
                // Any nonzero result from OpenConnection (-1 without host or port, -2 on a socket
                // error) is passed straight back.
                int ret = this.OpenConnection();
                if (ret != 0)
                    return ret;
                return 0;
            }
            catch (System.Exception ex) { this.logger.Log("_FisPRO", "Nečakaná chyba pri otváraní komunikácie s fiškálnou tlačiarňou: " + ex.Message); return (-2); }
        }

        /// <summary>
        ///     Funkcia ukončí komunikáciu so zariadením.
        /// </summary>
        /// <returns>
        ///     Funkcia vráti hodnotu typu Int, ktorá je informáciou o stave komunikácie.
        /// </returns>
        private int EndSession()
        {
            try
            {
                // Passes on CloseConnection's code; 0 means both stream and client were released.
                int ret = this.CloseConnection();
                if (ret != 0)
                    return ret;
                return 0;
            }
            catch (System.Exception ex) { this.logger.Log("_FisPRO", "Nečakaná chyba pri zatváraní komunikácie s fiškálnou tlačiarňou: " + ex.Message); return (-2); }
        }

        /// <summary>
        ///     Funkcia načíta hodnotu konfiguračnej položky so zadaným indexom.
        /// </summary>
        /// <returns>
        ///     Funkcia vráti hodnotu typu Int, ktorá vyjadruje výsledný stav operácie.
        /// </returns>
        private int GetLocation(int index, out string value)
        {
            int ret;
            // The query is the command text followed by the index without padding; index 7 gives
            // FRLOC7, unlike the four-digit index in SetLocation.
            string strSendBuffer = GetLocCommand + index.ToString();
            value = string.Empty;
            try
            {
                byte[] receivedData;
                int length;
                while (true)
                {
                    // Frame header: the fixed bytes 1 and 1, then the text length as high and low
                    // byte. With one byte per character this equals the byte count, so FRLOC7 (6
                    // characters) gives 01 01 00 06.
                    byte[] header = new byte[] { 1, 1, (byte)(strSendBuffer.Length / 256), (byte)(strSendBuffer.Length % 256) };
                    // Frame = header + text bytes + one checksum byte over the text alone; the
                    // header is not part of the sum.
                    byte[] sendData = this.JoinBytes(header, this.JoinBytes(this.GetBytes(strSendBuffer), this.ComputeChecksum(this.GetBytes(strSendBuffer), strSendBuffer.Length)));
                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + strSendBuffer + "]. (" + this.ToHex(sendData) + ")");
                    ret = this.WriteBytes(sendData);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + ret.ToString() + ")");
                    if (ret != 0)
                        return ret;
                    // Allows two extra reads, three in all, for the reply to arrive complete.
                    ret = this.ReadResponse(out receivedData, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + ret.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(receivedData) + ")");
                    if (ret != 0)
                        return ret;
                    // A payload of exactly one byte is a status code. A longer payload is the data
                    // reply and ends the loop.
                    length = (256 * Convert.ToInt32(receivedData[0])) + Convert.ToInt32(receivedData[1]);
                    if (length != 1)
                        break;
                    ret = Convert.ToInt32(receivedData[2]);
                    // Code 12 is looked up as text, logged and returned as the result.
                    if (ret == 12)
                    {
                        string errorText = string.Empty;
                        this.ReadErrorText(ret, out errorText);
                        this.logger.Log("_FisPRO", "-!- Error: (" + ret.ToString() + ") - " + errorText);
                        return ret;
                    }
                    // 176 means the device is sending offline documents. StopSend halts that
                    // transfer and the loop sends the same query again; any other one-byte code
                    // ends the loop.
                    if (ret != 176)
                        break;
                    // Zariadenie práve odosiela offline doklady.
                    ret = this.StopSend();
                }

                // The payload starts after the two length bytes. Its length excludes the trailing
                // byte, so that byte never reaches the text.
                string strReceivedData = this.GetText(this.SubArray(receivedData, 2, length));
                // A reply such as Loc:'abc' becomes abc. The prefix is removed, then a leading
                // quote, and a trailing quote only when a leading one was removed first.
                if (strReceivedData.Substring(0, 4) == "Loc:")
                {
                    strReceivedData = strReceivedData.Substring(4);
                    if (strReceivedData.Substring(0, 1) == "'")
                    {
                        strReceivedData = strReceivedData.Substring(1);
                        if (strReceivedData.Substring(strReceivedData.Length - 1) == "'")
                            strReceivedData = strReceivedData.Substring(0, strReceivedData.Length - 1);
                    }
                }
                value = strReceivedData;
                return 0;
            }
            catch (System.Exception ex) { this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_GetLoc(): " + ex.Message); return (-1); }
        }

        /// <summary>
        ///     Funkcia nastaví hodnotu konfiguračnej položky so zadaným indexom.
        /// </summary>
        /// <returns>
        ///     Funkcia vráti hodnotu typu Int, ktorá vyjadruje výsledný stav operácie.
        /// </returns>
        private int SetLocation(int index, string value)
        {
            int ret;
            // ToString("0000") pads the index to four digits, so index 7 with value abc gives
            // FSLOC0007abc. An index above 9999 simply gets more digits.
            string strSendBuffer = SetLocCommand + index.ToString("0000") + value;
            try
            {
                while (true)
                {
                    byte[] receivedData;
                    byte[] header = new byte[] { 1, 1, (byte)(strSendBuffer.Length / 256), (byte)(strSendBuffer.Length % 256) };
                    byte[] sendData = this.JoinBytes(header, this.JoinBytes(this.GetBytes(strSendBuffer), this.ComputeChecksum(this.GetBytes(strSendBuffer), strSendBuffer.Length)));
                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + strSendBuffer + "]. (" + this.ToHex(sendData) + ")");
                    ret = this.WriteBytes(sendData);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + ret.ToString() + ")");
                    if (ret != 0)
                        return ret;
                    ret = this.ReadResponse(out receivedData, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + ret.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(receivedData) + ")");
                    if (ret != 0)
                        return ret;
                    // A reply longer than one byte counts as success and is not read further.
                    if ((256 * Convert.ToInt32(receivedData[0])) + Convert.ToInt32(receivedData[1]) != 1)
                        return 0;
                    ret = Convert.ToInt32(receivedData[2]);
                    // 6 confirms the setting. 176 stops the offline transfer and sends the setting
                    // again. Any other code leaves the loop for the error path below.
                    if (ret == 6)
                        return 0;
                    if (ret != 176)
                        break;
                    // Zariadenie práve odosiela offline doklady.
                    ret = this.StopSend();
                }

                string errorText = string.Empty;
                this.ReadErrorText(ret, out errorText);
                this.logger.Log("_FisPRO", "-!- Error: (" + ret.ToString() + ") - " + errorText);
                // Returns the device's code, so callers can tell it apart from the local -1.
                return ret;
            }
            catch (System.Exception ex) { this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_SetLoc(): " + ex.Message); return (-1); }
        }

        /// <summary>
        ///     Funkcia zistí stav eKasa a počet neodoslaných offline dokladov.
        /// </summary>
        /// <returns>
        ///     Funkcia vráti hodnotu typu Int, ktorá vyjadruje výsledný stav operácie.
        /// </returns>
        private int GetState(out int state, out int offlineReceiptCount)
        {
            int ret;
            string strSendBuffer = EkasaStateCommand;
            state = 0;
            offlineReceiptCount = 0;
            try
            {
                byte[] receivedData;
                int length;
                while (true)
                {
                    // Same frame layout as every other command. FTEKASASTATE has 12 characters, so
                    // the header is 01 01 00 0C.
                    byte[] header = new byte[] { 1, 1, (byte)(strSendBuffer.Length / 256), (byte)(strSendBuffer.Length % 256) };
                    byte[] sendData = this.JoinBytes(header, this.JoinBytes(this.GetBytes(strSendBuffer), this.ComputeChecksum(this.GetBytes(strSendBuffer), strSendBuffer.Length)));
                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + strSendBuffer + "]. (" + this.ToHex(sendData) + ")");
                    ret = this.WriteBytes(sendData);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + ret.ToString() + ")");
                    if (ret != 0)
                        return ret;
                    ret = this.ReadResponse(out receivedData, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + ret.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(receivedData) + ")");
                    if (ret != 0)
                        return ret;
                    // A one-byte payload is a status code; a longer one is the state record and
                    // ends the loop.
                    length = (256 * Convert.ToInt32(receivedData[0])) + Convert.ToInt32(receivedData[1]);
                    if (length != 1)
                        break;
                    ret = Convert.ToInt32(receivedData[2]);
                    // 6 ends the loop like a data reply, and 176 makes StopSend run before the
                    // query is resent. All other codes are logged with their text and returned.
                    if (ret == 6)
                        break;
                    if (ret != 176)
                    {
                        string errorText = string.Empty;
                        this.ReadErrorText(ret, out errorText);
                        this.logger.Log("_FisPRO", "-!- Error: (" + ret.ToString() + ") - " + errorText);
                        return ret;
                    }
                    // Zariadenie práve odosiela offline doklady.
                    ret = this.StopSend();
                }

                string strReceivedData = this.GetText(this.SubArray(receivedData, 2, length));
                // The record is backslash-separated: field 0 is the state and field 5 is the count
                // of offline documents not yet sent. For example, 2\a\b\c\d\14 gives state 2 and
                // count 14. Fewer than six fields, or non-numeric text, throws and yields -1.
                state = Int32.Parse(strReceivedData.Split(new char[] { '\\' })[0]);
                offlineReceiptCount = Int32.Parse(strReceivedData.Split(new char[] { '\\' })[5]);
                this.logger.Log("_FisPRO", "Funkcia _FiskalPRO_State() zistila: State=" + state.ToString() + ", OfflineReceiptCount=" + offlineReceiptCount.ToString());
                // A negative count is only logged; it is still returned with result 0.
                if (offlineReceiptCount < 0)
                    this.logger.Log("_FisPRO", "CHYBA – FiskalPRO zariadenie hlási počet neodoslaných dokladov na ekasu mínusové číslo: " + offlineReceiptCount.ToString() + " !");
                return 0;
            }
            catch (System.Exception ex) { this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_State(): " + ex.Message); return (-1); }
        }

        /// <summary>
        ///     Funkcia zistí, či zariadenie práve odosiela offline doklady, a ak nie, načíta stav eKasa.
        /// </summary>
        /// <returns>
        ///     Funkcia vráti hodnotu typu Int, ktorá vyjadruje výsledný stav operácie.
        /// </returns>
        private int GetSendState(out bool sending, out int state, out int offlineReceiptCount)
        {
            int ret;
            string strSendBuffer = EkasaStateCommand;
            sending = false;
            state = 0;
            offlineReceiptCount = 0;
            try
            {
                // Unlike GetState, this sends the query only once and never calls StopSend. Code
                // 176 is reported to the caller through sending = true.
                byte[] header = new byte[] { 1, 1, (byte)(strSendBuffer.Length / 256), (byte)(strSendBuffer.Length % 256) };
                byte[] sendData = this.JoinBytes(header, this.JoinBytes(this.GetBytes(strSendBuffer), this.ComputeChecksum(this.GetBytes(strSendBuffer), strSendBuffer.Length)));
                this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + strSendBuffer + "]. (" + this.ToHex(sendData) + ")");
                ret = this.WriteBytes(sendData);
                this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + ret.ToString() + ")");
                if (ret != 0)
                    return ret;
                byte[] receivedData;
                ret = this.ReadResponse(out receivedData, 2);
                this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + ret.ToString() + ")");
                this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(receivedData) + ")");
                if (ret != 0)
                    return ret;
                // A one-byte payload is a status. 6 falls through to parsing, 176 sets sending and
                // skips parsing, and any other code is returned as an error.
                int length = (256 * Convert.ToInt32(receivedData[0])) + Convert.ToInt32(receivedData[1]);
                if (length == 1)
                {
                    ret = Convert.ToInt32(receivedData[2]);
                    if (ret != 6)
                    {
                        if (ret == 176)
                        {
                            sending = true;
                            this.logger.Log("_FisPRO", "Funkcia _FiskalPRO_SendGetState() zistila, že práve prebieha odosielanie offline dokladu.");
                        }
                        else
                        {
                            string errorText = string.Empty;
                            this.ReadErrorText(ret, out errorText);
                            this.logger.Log("_FisPRO", "-!- Error: (" + ret.ToString() + ") - " + errorText);
                            return ret;
                        }
                    }
                }
                // Parsed only when the device is not sending; when sending is true, state and
                // count stay 0. The fields are laid out as in GetState: field 0 and field 5 of the
                // backslash-separated text.
                if (!sending)
                {
                    string strReceivedData = this.GetText(this.SubArray(receivedData, 2, length));
                    state = Int32.Parse(strReceivedData.Split(new char[] { '\\' })[0]);
                    offlineReceiptCount = Int32.Parse(strReceivedData.Split(new char[] { '\\' })[5]);
                    this.logger.Log("_FisPRO", "Funkcia _FiskalPRO_SendGetState() zistila, že neprebieha odosielanie offline dokladu. (State=" + state.ToString() + ", OfflineReceiptCount=" + offlineReceiptCount.ToString() + ")");
                }
                // 0 here covers both cases, busy and not busy. Callers must check sending to tell
                // them apart.
                return 0;
            }
            catch (System.Exception ex) { this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_SendGetState(): " + ex.Message); return (-1); }
        }

        /// <summary>
        ///     Funkcia odošle zariadeniu príkaz pre eKasa.
        /// </summary>
        /// <returns>
        ///     Funkcia vráti hodnotu typu Int, ktorá vyjadruje výsledný stav operácie.
        /// </returns>
        private int SendCommand(string command)
        {
            int ret;
            // The caller's text follows the command name directly with no separator, and its
            // length is counted in the header and the checksum.
            string strSendBuffer = EkasaSendCmdCommand + command;
            try
            {
                while (true)
                {
                    byte[] receivedData;
                    byte[] header = new byte[] { 1, 1, (byte)(strSendBuffer.Length / 256), (byte)(strSendBuffer.Length % 256) };
                    byte[] sendData = this.JoinBytes(header, this.JoinBytes(this.GetBytes(strSendBuffer), this.ComputeChecksum(this.GetBytes(strSendBuffer), strSendBuffer.Length)));
                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + strSendBuffer + "]. (" + this.ToHex(sendData) + ")");
                    ret = this.WriteBytes(sendData);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + ret.ToString() + ")");
                    if (ret != 0)
                        return ret;
                    ret = this.ReadResponse(out receivedData, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + ret.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(receivedData) + ")");
                    if (ret != 0)
                        return ret;
                    // Any reply longer than one byte counts as success and is discarded.
                    if ((256 * Convert.ToInt32(receivedData[0])) + Convert.ToInt32(receivedData[1]) != 1)
                        return 0;
                    ret = Convert.ToInt32(receivedData[2]);
                    // 6 is success. 176 stops the offline transfer before the command is resent.
                    // Any other code ends the loop and is reported below.
                    if (ret == 6)
                        return 0;
                    if (ret != 176)
                        break;
                    // Zariadenie práve odosiela offline doklady.
                    ret = this.StopSend();
                }

                string errorText = string.Empty;
                this.ReadErrorText(ret, out errorText);
                this.logger.Log("_FisPRO", "-!- Error: (" + ret.ToString() + ") - " + errorText);
                return ret;
            }
            catch (System.Exception ex) { this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_SendCmd(): " + ex.Message); return (-1); }
        }

        /// <summary>
        ///     Funkcia spustí odosielanie offline dokladov do eKasa.
        /// </summary>
        /// <returns>
        ///     Funkcia vráti hodnotu typu Int, ktorá vyjadruje výsledný stav operácie.
        /// </returns>
        private int SendData()
        {
            int ret;
            // Starts the device's transfer of offline documents. The reply is handled as in
            // SendCommand.
            string strSendBuffer = EkasaSendCommand;
            try
            {
                while (true)
                {
                    byte[] receivedData;
                    byte[] header = new byte[] { 1, 1, (byte)(strSendBuffer.Length / 256), (byte)(strSendBuffer.Length % 256) };
                    byte[] sendData = this.JoinBytes(header, this.JoinBytes(this.GetBytes(strSendBuffer), this.ComputeChecksum(this.GetBytes(strSendBuffer), strSendBuffer.Length)));
                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + strSendBuffer + "]. (" + this.ToHex(sendData) + ")");
                    ret = this.WriteBytes(sendData);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + ret.ToString() + ")");
                    if (ret != 0)
                        return ret;
                    ret = this.ReadResponse(out receivedData, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + ret.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(receivedData) + ")");
                    if (ret != 0)
                        return ret;
                    if ((256 * Convert.ToInt32(receivedData[0])) + Convert.ToInt32(receivedData[1]) != 1)
                        return 0;
                    ret = Convert.ToInt32(receivedData[2]);
                    if (ret == 6)
                        return 0;
                    // If a transfer is already running (176), it is stopped and the start command
                    // is sent again.
                    if (ret != 176)
                        break;
                    // Zariadenie práve odosiela offline doklady.
                    ret = this.StopSend();
                }

                string errorText = string.Empty;
                this.ReadErrorText(ret, out errorText);
                this.logger.Log("_FisPRO", "-!- Error: (" + ret.ToString() + ") - " + errorText);
                return ret;
            }
            catch (System.Exception ex) { this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_Send(): " + ex.Message); return (-1); }
        }

        /// <summary>
        ///     Funkcia zastaví odosielanie offline dokladov; kým zariadenie odosielanie ukončuje, čaká.
        /// </summary>
        /// <returns>
        ///     Funkcia vráti hodnotu typu Int, ktorá vyjadruje výsledný stav operácie.
        /// </returns>
        private int StopSend()
        {
            int ret;
            string strSendBuffer = EkasaStopSendCommand;
            try
            {
                while (true)
                {
                    byte[] receivedData;
                    byte[] header = new byte[] { 1, 1, (byte)(strSendBuffer.Length / 256), (byte)(strSendBuffer.Length % 256) };
                    byte[] sendData = this.JoinBytes(header, this.JoinBytes(this.GetBytes(strSendBuffer), this.ComputeChecksum(this.GetBytes(strSendBuffer), strSendBuffer.Length)));
                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + strSendBuffer + "]. (" + this.ToHex(sendData) + ")");
                    ret = this.WriteBytes(sendData);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + ret.ToString() + ")");
                    if (ret != 0)
                        return ret;
                    ret = this.ReadResponse(out receivedData, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + ret.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(receivedData) + ")");
                    if (ret != 0)
                        return ret;
                    // A multi-byte reply, or code 6, means the stop has taken effect.
                    if ((256 * Convert.ToInt32(receivedData[0])) + Convert.ToInt32(receivedData[1]) != 1)
                        return 0;
                    ret = Convert.ToInt32(receivedData[2]);
                    if (ret == 6)
                        return 0;
                    // 178 means the device is still finishing the transfer. The method waits one
                    // second and sends the stop again, for as long as the device keeps answering
                    // 178. Code 176 gets no special handling here and goes to the error path like
                    // any other code.
                    if (ret != 178)
                        break;
                    // Blocks the calling thread during each wait, so a long transfer holds up
                    // whichever command triggered StopSend.
                    Thread.Sleep(1000);
                }

                string errorText = string.Empty;
                this.ReadErrorText(ret, out errorText);
                this.logger.Log("_FisPRO", "-!- Error: (" + ret.ToString() + ") - " + errorText);
                return ret;
            }
            catch (System.Exception ex) { this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_Send(): " + ex.Message); return (-1); }
        }

        /// <summary>
        ///     Funkcia načíta informácie o režime zariadenia.
        /// </summary>
        /// <returns>
        ///     Funkcia vráti hodnotu typu Int, ktorá vyjadruje výsledný stav operácie.
        /// </returns>
        private int GetModeInfo(out string modeInfo)
        {
            int ret;
            string strSendBuffer = ModeInfoCommand;
            // Left empty unless a data reply is parsed.
            modeInfo = string.Empty;
            try
            {
                byte[] receivedData;
                int length;
                while (true)
                {
                    byte[] header = new byte[] { 1, 1, (byte)(strSendBuffer.Length / 256), (byte)(strSendBuffer.Length % 256) };
                    byte[] sendData = this.JoinBytes(header, this.JoinBytes(this.GetBytes(strSendBuffer), this.ComputeChecksum(this.GetBytes(strSendBuffer), strSendBuffer.Length)));
                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + strSendBuffer + "]. (" + this.ToHex(sendData) + ")");
                    ret = this.WriteBytes(sendData);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + ret.ToString() + ")");
                    if (ret != 0)
                        return ret;
                    ret = this.ReadResponse(out receivedData, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + ret.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(receivedData) + ")");
                    if (ret != 0)
                        return ret;
                    length = (256 * Convert.ToInt32(receivedData[0])) + Convert.ToInt32(receivedData[1]);
                    if (length != 1)
                        break;
                    ret = Convert.ToInt32(receivedData[2]);
                    if (ret == 6)
                        break;
                    if (ret != 176)
                    {
                        string errorText = string.Empty;
                        this.ReadErrorText(ret, out errorText);
                        this.logger.Log("_FisPRO", "-!- Error: (" + ret.ToString() + ") - " + errorText);
                        return ret;
                    }
                    // Zariadenie práve odosiela offline doklady.
                    ret = this.StopSend();
                }

                // The whole payload text is returned without splitting or trimming.
                modeInfo = this.GetText(this.SubArray(receivedData, 2, length));
                return 0;
            }
            catch (System.Exception ex) { this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_ModeInfo(): " + ex.Message); return (-1); }
        }

        /// <summary>
        ///     Funkcia načíta informácie zo zariadenia: hlavičku, sadzby DPH a identifikátor zariadenia.
        /// </summary>
        /// <returns>
        ///     Funkcia vráti hodnotu typu Int, ktorá vyjadruje výsledný stav operácie.
        /// </returns>
        private int GetInfo()
        {
            int ret;
            string strSendBuffer = InfoCommand;
            try
            {
                byte[] receivedData;
                int length;
                while (true)
                {
                    byte[] header = new byte[] { 1, 1, (byte)(strSendBuffer.Length / 256), (byte)(strSendBuffer.Length % 256) };
                    byte[] sendData = this.JoinBytes(header, this.JoinBytes(this.GetBytes(strSendBuffer), this.ComputeChecksum(this.GetBytes(strSendBuffer), strSendBuffer.Length)));
                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + strSendBuffer + "]. (" + this.ToHex(sendData) + ")");
                    ret = this.WriteBytes(sendData);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + ret.ToString() + ")");
                    if (ret != 0)
                        return ret;
                    ret = this.ReadResponse(out receivedData, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + ret.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(receivedData) + ")");
                    if (ret != 0)
                        return ret;
                    length = (256 * Convert.ToInt32(receivedData[0])) + Convert.ToInt32(receivedData[1]);
                    if (length != 1)
                        break;
                    ret = Convert.ToInt32(receivedData[2]);
                    if (ret == 6)
                        break;
                    if (ret != 176)
                    {
                        string errorText = string.Empty;
                        this.ReadErrorText(ret, out errorText);
                        this.logger.Log("_FisPRO", "-!- Error: (" + ret.ToString() + ") - " + errorText);
                        return ret;
                    }
                    // Zariadenie práve odosiela offline doklady.
                    ret = this.StopSend();
                }

                string strReceivedData = this.GetText(this.SubArray(receivedData, 2, length));
                this.infoHeader = strReceivedData.Split(new char[] { '\n' })[0];
                for (int inLoop = 1; inLoop <= 5; inLoop++)
                    this.lineBuffer[inLoop] = "[" + ((char)(64 + inLoop)).ToString() + "] " + strReceivedData.Split(new char[] { '\n' })[5 + inLoop] + "%";
                this.deviceId = strReceivedData.Split(new char[] { '\n' })[12];
                return 0;
            }
            catch (System.Exception ex) { this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_ModeInfo(): " + ex.Message); return (-1); }
        }

        /// <summary>
        ///     Funkcia sprostredkuje zistenie aktuálneho kódu DPH z fiškálnej tlačiarne.
        /// </summary>
        /// <param name="OutVatIdA">
        ///     Údaj typu Int v zabezbečení úrovne DPH A (sadzba 20 %).
        /// </param>
        /// <param name="OutVatIdB">
        ///     Údaj typu Int v zabezbečení úrovne DPH B (sadzba 10 %).
        /// </param>
        /// <param name="OutVatIdC">
        ///     Údaj typu Int v zabezbečení úrovne DPH C (sadzba 0 %).
        /// </param>
        /// <param name="OutVatIdD">
        ///     Údaj typu Int v zabezbečení úrovne DPH D (ďalšia sadzba 0 %).
        /// </param>
        /// <returns>
        ///     Funkcia vráti hodnotu typu Int, ktorá je informáciou o stave komunikačného procesu.
        /// </returns>
        private int FindVatId(out int OutVatIdA, out int OutVatIdB, out int OutVatIdC, out int OutVatIdD)
        {
            int ret = 0;
            // The rates searched for: 20 for A, 10 for B, and 0 for both C and D.
            const int vatA = 20;
            const int vatB = 10;
            const int vatC = 0;

            // Sends the same FRINFO query as GetInfo, but keeps only the rate slots and does not
            // touch the cached fields.
            string strSendBuffer = InfoCommand;
            OutVatIdA = 0;
            OutVatIdB = 0;
            OutVatIdC = 0;
            OutVatIdD = 0;
            try
            {
                byte[] receivedData;
                int length;
                while (true)
                {
                    byte[] header = new byte[] { 1, 1, (byte)(strSendBuffer.Length / 256), (byte)(strSendBuffer.Length % 256) };
                    byte[] sendData = this.JoinBytes(header, this.JoinBytes(this.GetBytes(strSendBuffer), this.ComputeChecksum(this.GetBytes(strSendBuffer), strSendBuffer.Length)));
                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + strSendBuffer + "]. (" + this.ToHex(sendData) + ")");
                    ret = this.WriteBytes(sendData);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + ret.ToString() + ")");
                    if (ret != 0)
                        return ret;
                    ret = this.ReadResponse(out receivedData, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + ret.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(receivedData) + ")");
                    if (ret != 0)
                        return ret;
                    length = (256 * Convert.ToInt32(receivedData[0])) + Convert.ToInt32(receivedData[1]);
                    if (length != 1)
                        break;
                    ret = Convert.ToInt32(receivedData[2]);
                    if (ret == 6)
                        break;
                    if (ret != 176)
                    {
                        string errorText = string.Empty;
                        this.ReadErrorText(ret, out errorText);
                        this.logger.Log("_FisPRO", "-!- Error: (" + ret.ToString() + ") - " + errorText);
                        return ret;
                    }
                    // Zariadenie práve odosiela offline doklady.
                    ret = this.StopSend();
                }

                string strReceivedData = this.GetText(this.SubArray(receivedData, 2, length));

                for (int inLoop = 1; inLoop <= 5; inLoop++)
                {
                    // Only the first slot holding 20 is kept, because of the OutVatIdA == 0 test;
                    // the test on the next line does the same for 10.
                    if (((Convert.ToDecimal(strReceivedData.Split(new char[]{'\n'})[5 + inLoop], CultureInfo.InvariantCulture) == vatA) && (OutVatIdA == 0)))
                        OutVatIdA = inLoop;
                    if (((Convert.ToDecimal(strReceivedData.Split(new char[]{'\n'})[5 + inLoop], CultureInfo.InvariantCulture) == vatB) && (OutVatIdB == 0)))
                        OutVatIdB = inLoop; 
                    // The first 0 % slot becomes C, and D is set only when slot 5 is a further 0 %
                    // slot. Rates 20, 10, 0, 5, 0 give A=1, B=2, C=3, D=5; rates 20, 10, 0, 0, 5
                    // leave D at 0.
                    if (Convert.ToDecimal(strReceivedData.Split(new char[]{'\n'})[5 + inLoop], CultureInfo.InvariantCulture) == vatC)
                    {
                        if (OutVatIdC == 0)
                            OutVatIdC = inLoop;                        
                        else if (inLoop == 5)
                            OutVatIdD = inLoop;
                    }
                }
                // An id left at 0 means no slot holds that rate; the method still returns 0.
                ret = 0;
            }
            catch (System.Exception ex) { this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_FindVatId(): " + ex.Message); ret = (-1); }
            return ret;
        }

        // Frame helpers: one function per job.
        private byte[] JoinBytes(byte[] first, byte[] second)
        {
            // The result holds first followed by second; both inputs stay unchanged.
            byte[] joined = new byte[first.Length + second.Length];
            Buffer.BlockCopy(first, 0, joined, 0, first.Length);
            Buffer.BlockCopy(second, 0, joined, first.Length, second.Length);
            return joined;
        }

        // One byte per character (windows-1250), so the header's character count is also the
        // byte count of the text.
        private byte[] GetBytes(string text) { return System.Text.Encoding.GetEncoding(1250).GetBytes(text); }

        /// <summary>
        /// The reverse of GetBytes, used to turn reply payloads into text.
        /// </summary>
        private string GetText(byte[] data) { return System.Text.Encoding.GetEncoding(1250).GetString(data); }

        // The checksum is the sum of the first count bytes, modulo 256, sent as one byte.
        private byte[] ComputeChecksum(byte[] data, int count)
        {
            // Byte addition wraps, so the sum is taken modulo 256. For FRSTAT: 70+82+83+84+65+84 =
            // 468, and 468 - 256 = 212, or hex D4.
            byte sum = 0;
            // count must not exceed data.Length. Callers pass the text length, which equals its
            // byte count.
            for (int index = 0; index < count; index++)
                sum += data[index];
            return new byte[] { sum };
        }

        /// <summary>
        /// Shows bytes as hex pairs separated by spaces, such as 01 01 00 06, for the log lines.
        /// </summary>
        private string ToHex(byte[] data) { return BitConverter.ToString(data).Replace('-', ' '); }
        // A reply text with control characters is logged as its bytes.
        private string FormatControlChars(string text) { return this.ToHex(this.GetBytes(text)); }

        private byte[] SubArray(byte[] data, int start, int count)
        {
            // Copies count bytes starting at start. A range that runs past data throws, and the
            // command methods' catch blocks turn that into -1.
            byte[] part = new byte[count];
            Array.Copy(data, start, part, 0, count);
            return part;
        }

        /// <summary>
        ///     The closure count is the number field of FRDEVINFO.
        /// </summary>
        private int GetClosureCount(out int closureCount)
        {
            // Only the count is kept. The dates and active flag from GetDeviceInfo are discarded,
            // and its return code is passed on.
            DateTime lastDate, startDate;
            bool isActive;
            return this.GetDeviceInfo(out lastDate, out startDate, out isActive, out closureCount);
        }

        /// <summary>
        ///     VAT index 1, 2, 3 and 4 are the rates 20 %, 10 %, 0 % and the further 0 %; the letter
        ///     is that of the device's slot holding the rate (A to E). An index outside 1 to 4
        ///     throws.
        /// </summary>
        private char GetVatLetter(int vatIndex)
        {
            int vatIdA, vatIdB, vatIdC, vatIdD;
            // Each call sends a new FRINFO query, so every letter lookup is a round trip to the
            // device.
            this.FindVatId(out vatIdA, out vatIdB, out vatIdC, out vatIdD);
            // 64 + slot gives the letter, so slot 2 gives 'B'. A rate that no slot holds has id 0
            // and gives '@' (char 64).
            return (char)(64 + new int[] { vatIdA, vatIdB, vatIdC, vatIdD }[vatIndex - 1]);
        }

        /// <summary>
        ///     Reads the header, VAT rates and device id (FRINFO), then the names of the payment
        ///     types 1 to paymentTypeCount.
        /// </summary>
        private int ReadSettings()
        {
            // Needs an open connection. GetInfo fills the header, VAT lines and device id before
            // any payment name is read.
            int ret = this.GetInfo();
            // Stops at the first nonzero result and returns it. With paymentTypeCount at 10, this
            // reads names 1 to 10 into paymentNames[1] to paymentNames[10].
            for (int index = 1; ret == 0 && index <= this.paymentTypeCount; index++)
                ret = this.GetPaymentInfo(index, out this.paymentNames[index]);
            return ret;
        }

        /// <summary>
        ///     CommunicationPort = host:port selects the LAN (useLan), COMn or COMn:baud the serial
        ///     port (useSerial). Returns false for a value it cannot read.
        /// </summary>
        private bool ReadConfiguration(List<string> parameters)
        {
            // Each line starting with the key is applied in turn, so a later line overrides fields
            // set by an earlier one. Lines without the key are skipped, and a list with no such
            // line returns true with nothing set.
            foreach (string line in parameters)
            {
                if (!line.StartsWith("CommunicationPort = "))
                    continue;
                // 20 is the length of "CommunicationPort = ". The rest is split on ':', so
                // COM3:9600 gives COM3 and 9600.
                string[] parts = line.Substring(20).Split(':');
                if (parts[0].StartsWith("COM"))
                {
                    // The port number comes from the digits after COM, and a baud rate is read
                    // only when a second part exists. COM3 sets comPort to 3 and keeps baudRate;
                    // COM3:fast makes useSerial false and the method returns false.
                    this.useSerial = int.TryParse(parts[0].Substring(3), out this.comPort) && (parts.Length == 1 || int.TryParse(parts[1], out this.baudRate));
                    if (!this.useSerial)
                        return false;
                }
                else
                {
                    // Any value not starting with COM is taken as a host. Exactly a host and a
                    // port are required: host:9100 sets useLan, while a bare host or a non-numeric
                    // port returns false after host has been stored.
                    this.host = parts[0];
                    this.useLan = parts.Length == 2 && int.TryParse(parts[1], out this.lanPort);
                    if (!this.useLan)
                        return false;
                }
            }
            // True once every matching line has parsed.
            return true;
        }
        #endregion
    }
}
