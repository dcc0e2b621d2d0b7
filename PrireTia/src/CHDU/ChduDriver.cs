/*
 * Drives the CHDU over a serial line with a text protocol: each command is one ASCII line with a
 * checksum, and each answer is split into fields after its checksum and OK/ERR status are checked.
 * Open connects and caches the serial number and fiscal id from INFO, and every later call goes
 * through Command, which fails when the line is not open. Writing turns a message's parts into a
 * length-prefixed payload, sends it as hex in BlockSize pieces and ends with a stamp block.
 * Reading walks back from any block to the message's first block and then forward to its stamp.
 * Every failure passes through Fail, which keeps the last code and text for GetChduStoredInfo.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace PrireTia.CHDU
{
    /// <summary>
    /// The CHDU (the fiscal memory) on its serial line. One text line per command and per answer,
    /// each ending with a space and the sum of its bytes modulo 256 in two hex digits:
    /// INFO -> OK serial fiscalId usedBlocks version; READ id -> OK type number flags hex;
    /// WRITE type number flags hex -> OK id; RECORD -> OK hex (the last stamp the CHDU took);
    /// BAUD rate, PBAUD rate, PCHECK 0|1 -> OK; a refusal is ERR code (PrireTiaErrorCode.Chdu).
    /// Flags: 1 the block holds the message's stamp, 2 the message was printed; "-" is no data.
    /// A message is its parts (request, response, print text, service text) cut into blocks of
    /// BlockSize bytes, numbered from 1, and its stamp in the last block.
    /// </summary>
    public class ChduDriver
    {
        /// <summary>
        /// Bytes of payload per block; the serialized stamp must also fit in one block, which
        /// WriteBlocks checks before writing.
        /// </summary>
        public const int BlockSize = 512;

        /// <summary>
        /// Kind bytes that head each part in a message payload; ToMessage matches them and skips a
        /// part of any other kind by its length.
        /// </summary>
        private const byte PartRequest = 1;
        private const byte PartResponse = 2;
        private const byte PartPrint = 3;
        private const byte PartService = 4;

        private readonly ChduDriverSettings settings;
        /// <summary>
        /// Non-null exactly while the line is open; IsConnected, RequireConnected and Open all test
        /// it, and Close sets it back to null.
        /// </summary>
        private ISerialPort port;
        /// <summary>
        /// serialNumber and fiscalId are cached from INFO fields 1 and 2 when the line opens and
        /// are not refreshed until the next open.
        /// </summary>
        private string serialNumber;
        private string fiscalId;
        /// <summary>
        /// Set by every Fail call, so they hold the most recent error even after later commands
        /// succeed.
        /// </summary>
        private ushort lastErrorCode;
        private string lastMessage;

        public ChduDriver(ChduDriverSettings settings)
        {
            this.settings = settings;
        }

        public bool IsConnected
        {
            get { return port != null; }
        }

        /// <summary>Opens the line and reads the CHDU's identity; when that fails, runs the reconnect command (if set) and tries once more.</summary>
        public void Open()
        {
            // Already open: a second Open does nothing, so the cached identity stays.
            if (port != null)
                return;
            try
            {
                OpenLine();
            }
            catch (PrireTiaException) when (!string.IsNullOrEmpty(settings.ReconnectConnectionCommand))
            {
                // The retry runs only for a PrireTiaException and only when a reconnect command is
                // set; a second failure of OpenLine propagates to the caller.
                RunReconnectCommand();
                OpenLine();
            }
        }

        public void Close()
        {
            if (port == null)
                return;
            try
            {
                // Dispose and the reset of port run even when Close throws, so the driver always
                // ends disconnected.
                port.Close();
            }
            finally
            {
                port.Dispose();
                port = null;
            }
        }

        public void StopDevice()
        {
            Close();
        }

        public void ResetDevice()
        {
            Close();
            // Close then Open, so the identity is read again from INFO on the new line.
            Open();
        }

        public string GetSerialNumber()
        {
            // Throws NotConnected after Close rather than returning the value cached by the last
            // open.
            RequireConnected();
            return serialNumber;
        }

        public string GetOnlyFiscalID()
        {
            RequireConnected();
            return fiscalId;
        }

        public long GetUsedBlockCount()
        {
            // INFO answers OK serial fiscalId usedBlocks version, so field 3 is the count of
            // written blocks; a field that does not parse gives 0.
            return Command("INFO")[3].StringToLong(0);
        }

        public bool IsUsed()
        {
            return GetUsedBlockCount() > 0;
        }

        public ChduBlockData ReadBlock(long id)
        {
            // The READ answer's fields are OK, type, number, flags and hex; flag bit 1 marks the
            // stamp block and bit 2 a printed message.
            string[] answer = Command("READ " + id);
            int flags = answer[3].StringToInt(0);
            var index = new ChduBlockIndex((EMessageType)answer[1].StringToInt(0), answer[2].StringToInt(0), (flags & 1) != 0, (flags & 2) != 0);
            return new ChduBlockData(id, index, FromHex(answer[4]));
        }

        public ChduBlockIndex ReadBlockIndex(long id)
        {
            return ReadBlock(id).BlockIndex;
        }

        /// <summary>The block's stamp, or null when the block does not hold one.</summary>
        public MessageStampBlock ReadStampBlock(long id)
        {
            ChduBlockData block = ReadBlock(id);
            return block.BlockIndex.IsStampMessage ? new MessageStampBlock(block) : null;
        }

        public MessageStamp ReadMessageStamp(long id)
        {
            // Any block id of the message works, as ReadMessage finds the message's first block
            // and its stamp block.
            return ReadMessage(id).Stamp;
        }

        /// <summary>The message that holds the block (any of its blocks).</summary>
        public ChduMessage ReadMessage(long blockId)
        {
            return ToMessage(ReadMessageBlocks(blockId));
        }

        /// <summary>The message by its identifier (GetUniqueBlockIdentifier: serial or fiscal id, '~', start block).</summary>
        public ChduMessage ReadMessage(string uniqueBlockIdentifier)
        {
            // The block id is the text after the last separator; a missing separator or a part
            // that is not a number yields -1 and InvalidParameter.
            int cut = uniqueBlockIdentifier == null ? -1 : uniqueBlockIdentifier.LastIndexOf(MessageStamp.TOKEN_SEPARATOR);
            long blockId = cut < 0 ? -1 : uniqueBlockIdentifier.Substring(cut + 1).StringToLong(-1);
            if (blockId < 0)
                throw Fail(PrireTiaErrorCode.Chdu.InvalidParameter, "CHDU: no block identifier in " + uniqueBlockIdentifier);
            // The text before the separator must equal this CHDU's fiscal id or serial number;
            // WriteBlocks builds such identifiers from the fiscal id and the start block.
            string device = uniqueBlockIdentifier.Substring(0, cut);
            if (device != GetOnlyFiscalID() && device != GetSerialNumber())
                throw Fail(PrireTiaErrorCode.Chdu.ChangedCHDU, "CHDU: the identifier " + uniqueBlockIdentifier + " is of another CHDU");
            return ReadMessage(blockId);
        }

        public ChduMessage ReadLastMessage(params EMessageType[] types)
        {
            return ReadLastMessage(types, EReadMessageMode.AllMessage);
        }

        public ChduMessage ReadLastMessage(EMessageType[] types, EReadMessageMode mode)
        {
            // In FiscalMessage mode, a message with no stamp or whose stamp fails CheckHash is
            // skipped and the search goes on before its first block; a skipped message starting at
            // block 0 ends the search, and MissingMessage is thrown.
            for (long id = FindLastBlock(types, -1); id >= 0; )
            {
                ChduMessage message = ReadMessage(id);
                if (mode != EReadMessageMode.FiscalMessage || (message.Stamp != null && message.Stamp.CheckHash()))
                    return message;
                id = message.StartBlockID > 0 ? FindLastBlock(types, message.StartBlockID - 1) : -1;
            }
            throw Fail(PrireTiaErrorCode.Chdu.MissingMessage, "CHDU: no message of the types " + string.Join(",", types ?? new EMessageType[0]));
        }

        /// <summary>The stamp block of the last message of the types (any type when none given) at or before fromBlock (-1: the last block), or -1.</summary>
        public long FindLastBlock(EMessageType[] types, long fromBlock)
        {
            // -1 starts at the last written block, the used count minus 1; with nothing written
            // this is -1 and the loop does not run.
            long id = fromBlock < 0 ? GetUsedBlockCount() - 1 : fromBlock;
            while (id >= 0)
            {
                ChduBlockIndex index = ReadBlockIndex(id);
                if (index.IsStampMessage && (types == null || types.Length == 0 || types.Contains(index.MessageType)))
                    return id;
                // On a stamp block BlockNumber is the message's block count, so the step lands on
                // the previous message's stamp: a non-matching stamp at block 12 with number 3
                // (blocks 10 to 12) moves the search to block 9. Math.Max keeps a zero number from
                // looping forever.
                id -= Math.Max(1, index.BlockNumber);
            }
            return -1;
        }

        /// <summary>A new stamp from the CHDU's record (the totals, the last receipt, the links to its messages).</summary>
        public MessageStamp CreateMessageStamp()
        {
            // RECORD holds the CHDU's last stamp (null before the first), and StampRecord derives
            // the new stamp's totals and links from it.
            return new MessageStamp(new StampRecord(ReadRecord()));
        }

        /// <summary>The message as a message of the type.</summary>
        public ChduResultWriteBlock WriteMessage(ChduMessage message, EMessageType type)
        {
            // This changes the caller's message object, not a copy.
            message.StartBlockIndex.MessageType = type;
            return WriteMessage(message, false);
        }

        public ChduResultWriteBlock WriteMessage(ChduMessage message, bool printed)
        {
            // Null or empty parts are left out of the payload.
            byte[] payload = Parts(message.RequestData, message.Response, message.PrintMessage, message.ServiceMessage);
            return WriteBlocks(message.StartBlockIndex.MessageType, payload, message.Stamp, printed);
        }

        /// <summary>The data as a message's request; without a stamp, one from the record.</summary>
        public ChduResultWriteBlock WriteBytes(EMessageType type, byte[] data, MessageStamp stamp, bool printed)
        {
            return WriteBlocks(type, Parts(data, null, null, null), stamp, printed);
        }

        public ChduResultWriteBlock WriteServiceMessage(ServiceMessage message)
        {
            // The stamp comes from the record and carries the service message's type; the
            // serialized service message goes in as UTF-8 text in the service part only.
            MessageStamp stamp = CreateMessageStamp();
            stamp.ServiceMessageType = message.Type;
            return WriteBlocks(EMessageType.ServiceMessage, Parts(null, null, null, Encoding.UTF8.GetString(BConvert.GetObjectBytes(message))), stamp, false);
        }

        public ChduResultWriteBlock WriteCorrectMessage(CorrectMessage message, bool printed)
        {
            MessageStamp stamp = CreateMessageStamp();
            // CorrectStamp may replace or change the stamp taken from the record before it is
            // written.
            message.CorrectStamp(ref stamp);
            return WriteBlocks(message.GetMessageType(), Parts(message.GetBytes(), null, null, null), stamp, printed);
        }

        /// <summary>Logs a command (the request sent, its response, its print text) as a message of the type.</summary>
        public ChduResultWriteBlock writeCmdLogsToCHDU(EMessageType type, string request, string response, string printMessage, MessageStamp stamp, bool printed)
        {
            // Empty strings, like null, add no part, so a log with only a request holds a single
            // request part.
            return WriteBlocks(type, Parts(request == null ? null : Encoding.UTF8.GetBytes(request), response, printMessage, null), stamp, printed);
        }

        public ChduStoredInfo GetChduStoredInfo()
        {
            // INFO fields are 1 serial, 2 fiscal id, 3 used blocks and 4 version;
            // ExternalSerialNumber and RegisterKey both take field 2.
            string[] info = Command("INFO");
            var record = new StampRecord(ReadRecord());
            // A negative link means no financial statement was written; otherwise its date is read
            // from that message's stamp, which costs further READ commands.
            long lastFinancialStatement = record.GetLastFinancialStatement();
            return new ChduStoredInfo
            {
                SerialNumber = info[1],
                ExternalSerialNumber = info[2],
                Version = info[4],
                RegisterKey = info[2],
                LastWriteBlock = info[3].StringToLong(0) - 1,
                LastWriteDate = record.GetDate(),
                FailCounts = record.GetFailCounts(),
                OldestFailBlock = record.GetOldestFailBlock(),
                LastReceiptNumber = record.GetLastReceiptNumber(),
                LastReceiptDate = record.GetLastReceiptDate(),
                StartChduID = record.GetStartChduID(),
                LastFinancialStatementDT = lastFinancialStatement < 0 ? DateTime.MinValue : ReadMessageStamp(lastFinancialStatement).Date,
                Total = record.GetTotal(),
                Total_P2 = record.GetTotal_P2(),
                Total_P3 = record.GetTotal_P3(),
                Total_P4 = record.GetTotal_P4(),
                Total_P5 = record.GetTotal_P5(),
                LastErrorCode = lastErrorCode,
                LastMessage = lastMessage,
                LastMessageVersion = record.GetVersion()
            };
        }

        /// <summary>
        /// Writes the messages the filter takes (and with StartChdu the CHDU's start) to the file:
        /// the serial number and fiscal id, then per block its id, type, number, flags, length and
        /// data (BinaryWriter). Returns the count of blocks written.
        /// </summary>
        public long ExportCHDU(ChduExportSettings export)
        {
            // Checked before any block is read, so a missing file name costs no traffic on the
            // line.
            if (string.IsNullOrEmpty(export.FileName))
                throw Fail(PrireTiaErrorCode.Chdu.InvalidParameter, "CHDU: no export file");
            ChduFilterMessages filter = export.Filter ?? new ChduFilterMessages();
            long used = GetUsedBlockCount();
            var blocks = new List<ChduBlockData>();
            // Walks the messages from block 0; each pass reads one whole message and jumps to the
            // block after its stamp, so each used block is read once.
            for (long id = 0; id < used; )
            {
                List<ChduBlockData> messageBlocks = ReadMessageBlocks(id);
                ChduMessage message = ToMessage(messageBlocks);
                // The start message is kept when StartChdu is set even when the filter does not
                // take it.
                if (filter.Matches(message, export.ExportMode) || (export.StartChdu && message.StartBlockIndex.MessageType == EMessageType.StartCHDU))
                    blocks.AddRange(messageBlocks);
                id = message.StartBlockID + message.BlockCount;
                // The callback gets the count of blocks taken so far and the used block count, not
                // the blocks read.
                if (export.ChangeExporting != null)
                    export.ChangeExporting(blocks.Count, used);
            }
            // Nothing is written when fewer blocks than MinimalExportBlockCount were taken, so no
            // partial file is created.
            if (blocks.Count < export.MinimalExportBlockCount)
                throw Fail(PrireTiaErrorCode.Chdu.MissingMessage, "CHDU: " + blocks.Count + " blocks to export, fewer than " + export.MinimalExportBlockCount);
            // File.Create overwrites an existing file; BinaryWriter writes strings length-prefixed
            // and numbers little-endian.
            using (var file = new BinaryWriter(File.Create(export.FileName)))
            {
                file.Write(serialNumber);
                file.Write(fiscalId);
                foreach (ChduBlockData block in blocks)
                {
                    file.Write(block.ID);
                    file.Write((int)block.BlockIndex.MessageType);
                    file.Write(block.BlockIndex.BlockNumber);
                    // Only the stamp (1) and printed (2) flag bits are written.
                    file.Write((byte)(block.BlockIndex.Value & 3));
                    file.Write(block.Data.Length);
                    file.Write(block.Data);
                }
            }
            return blocks.Count;
        }

        /// <summary>The speed of the line to the CHDU: the CHDU is told, then the line follows and the config file keeps it.</summary>
        public void SetBaudRateRS232(int baudRate)
        {
            // The CHDU is told at the old speed first; the line switches only after its OK, so a
            // refusal leaves the line unchanged.
            Command("BAUD " + baudRate);
            SerialPortSettings line = port.GetSettings();
            line.BaudRate = (uint)baudRate;
            port.ApplySettings(line, false);
            // The stored settings are what LoadPortSettings applies on the next open.
            if (!string.IsNullOrEmpty(settings.ConfigFile))
                File.WriteAllBytes(settings.ConfigFile, BConvert.GetObjectBytes(line));
        }

        public void SetPrinterBaudRate(int baudRate)
        {
            Command("PBAUD " + baudRate);
        }

        public void SetPrinterCheckReady(bool checkReady)
        {
            Command("PCHECK " + (checkReady ? "1" : "0"));
        }

        private void OpenLine()
        {
            // The new line stays in a local until it opens, so port remains null on failure and
            // the adapter is disposed.
            ISerialPort line = new SerialPortAdapter(settings.PortName);
            try
            {
                line.ApplySettings(LoadPortSettings(), true);
                // A timeout of zero or less falls back to 3000 ms, used for both reading and
                // writing.
                line.ReadTimeout = settings.PortReadTimeOut > 0 ? settings.PortReadTimeOut : 3000;
                line.WriteTimeout = line.ReadTimeout;
                line.Open();
            }
            catch (Exception e)
            {
                line.Dispose();
                throw Fail(PrireTiaErrorCode.Chdu.ConnectingError, "CHDU: the line " + settings.PortName + " does not open: " + e.Message, e);
            }
            // port must be set before Command, which calls RequireConnected.
            port = line;
            try
            {
                string[] info = Command("INFO");
                serialNumber = info[1];
                fiscalId = info[2];
            }
            catch (Exception)
            {
                // A failed INFO closes the line again, so Open never leaves a line open without a
                // cached identity.
                Close();
                throw;
            }
        }

        private SerialPortSettings LoadPortSettings()
        {
            // Settings saved by SetBaudRateRS232 take precedence; otherwise 115200 baud, 8 data
            // bits, no parity, one stop bit, no handshake, DTR and RTS on.
            if (!string.IsNullOrEmpty(settings.ConfigFile) && File.Exists(settings.ConfigFile))
                return BConvert.GetObject<SerialPortSettings>(File.ReadAllBytes(settings.ConfigFile));
            return new SerialPortSettings { BaudRate = 115200, DataBits = 8, StopBits = StopBits.One, Parity = Parity.None, Handshake = Handshake.None, DtrEnable = true, RtsEnable = true };
        }

        private void RunReconnectCommand()
        {
            // The text up to the first space is the program and the rest its arguments; no shell
            // is used, so shell syntax in the command is not interpreted.
            string command = settings.ReconnectConnectionCommand.Trim();
            int cut = command.IndexOf(' ');
            var info = new ProcessStartInfo(cut < 0 ? command : command.Substring(0, cut), cut < 0 ? string.Empty : command.Substring(cut + 1)) { UseShellExecute = false };
            using (Process process = Process.Start(info))
            {
                // Waits at most the set timeout, 10000 ms by default, and kills the process when
                // it runs longer.
                if (!process.WaitForExit(settings.ReconnectConnectionCommandTimeout > 0 ? settings.ReconnectConnectionCommandTimeout : 10000))
                    process.Kill();
            }
            // A negative sleep counts as zero; the pause comes before OpenLine is tried again.
            Thread.Sleep(Math.Max(0, settings.ReconnectConnectionCommandSleep));
        }

        private void RequireConnected()
        {
            if (port == null)
                throw Fail(PrireTiaErrorCode.Chdu.NotConnected, "CHDU is not connected");
        }

        private PrireTiaException Fail(PrireTiaErrorCode.Chdu code, string message, Exception inner = null)
        {
            return Fail((int)code, message, inner);
        }

        private PrireTiaException Fail(int code, string message, Exception inner = null)
        {
            // The code is cast to ushort, so the stored value is its low 16 bits.
            lastErrorCode = (ushort)code;
            lastMessage = message;
            // Returned, not thrown, so callers write throw Fail(...) and the compiler sees that
            // path end.
            return new PrireTiaException(code, message, inner);
        }

        /// <summary>Sends a command line and returns the fields of its OK answer (the first is "OK").</summary>
        private string[] Command(string command)
        {
            RequireConnected();
            string answer;
            try
            {
                // The checksum covers the command text alone: for INFO the bytes sum to 300, which
                // modulo 256 is 44, so the line sent is "INFO 2c" and a newline.
                byte[] line = Encoding.ASCII.GetBytes(command + " " + Checksum(command) + "\n");
                port.Write(line, 0, line.Length);
                answer = ReadLine();
            }
            catch (TimeoutException e)
            {
                // A timeout leaves the line open; only IO errors and InvalidOperationException
                // close it.
                throw Fail(PrireTiaErrorCode.Chdu.TimeoutCommand, "CHDU: no answer to " + command.Split(' ')[0], e);
            }
            catch (Exception e) when (e is IOException || e is InvalidOperationException)
            {
                Close();
                throw Fail(PrireTiaErrorCode.Chdu.NotConnected, "CHDU: the line is lost: " + e.Message, e);
            }
            int cut = answer.LastIndexOf(' ');
            // The answer's checksum is the text after its last space, computed over everything
            // before it the same way as for commands.
            if (cut < 0 || answer.Substring(cut + 1) != Checksum(answer.Substring(0, cut)))
                throw Fail(PrireTiaErrorCode.Chdu.CRC, "CHDU: bad checksum in the answer to " + command.Split(' ')[0]);
            string[] fields = answer.Substring(0, cut).Split(' ');
            // ERR gives the CHDU's code when field 1 parses, else BadCommand; the command shown is
            // cut to 40 characters, since WRITE lines carry long hex.
            if (fields[0] == "ERR")
                throw Fail(fields.Length > 1 ? fields[1].StringToInt((int)PrireTiaErrorCode.Chdu.BadCommand) : (int)PrireTiaErrorCode.Chdu.BadCommand, "CHDU refused " + command.Substring(0, Math.Min(command.Length, 40)));
            if (fields[0] != "OK")
                throw Fail(PrireTiaErrorCode.Chdu.NoResponseData, "CHDU: no answer data to " + command.Split(' ')[0]);
            // fields[0] is always "OK", so the data starts at index 1.
            return fields;
        }

        private string ReadLine()
        {
            var line = new List<byte>();
            var buffer = new byte[4096];
            while (true)
            {
                // Read blocks until data arrives or the read timeout passes, and the
                // TimeoutException reaches Command.
                int count = port.Read(buffer, 0, buffer.Length);
                int end = Array.IndexOf(buffer, (byte)'\n', 0, count);
                line.AddRange(buffer.Take(end < 0 ? count : end));
                if (end >= 0)
                    return Encoding.ASCII.GetString(line.ToArray()).TrimEnd('\r');
            }
        }

        private static string Checksum(string text)
        {
            // Sum of the ASCII bytes modulo 256 as two lowercase hex digits; ASCII encoding turns
            // any non-ASCII character into '?'.
            return (Encoding.ASCII.GetBytes(text).Sum(b => b) & 0xFF).ToString("x2");
        }

        private static string ToHex(byte[] data, int offset, int count)
        {
            // An empty piece is sent as "-", the protocol's no-data marker, which FromHex turns
            // back into an empty array.
            if (count == 0)
                return "-";
            var text = new StringBuilder(count * 2);
            for (int i = offset; i < offset + count; i++)
                text.Append(data[i].ToString("x2"));
            return text.ToString();
        }

        private static byte[] FromHex(string hex)
        {
            if (hex == "-")
                return new byte[0];
            // Two hex digits per byte; an odd trailing digit is ignored.
            var data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++)
                data[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber);
            return data;
        }

        /// <summary>The last stamp the CHDU took, null before the first.</summary>
        private MessageStamp ReadRecord()
        {
            // Field 1 of the RECORD answer is the stamp's hex; "-" gives an empty array.
            return MessageStamp.CreateMessageStamp(FromHex(Command("RECORD")[1]));
        }

        /// <summary>The parts of a message: per part its kind, its length (4 bytes, big-endian) and its bytes; empty parts are left out.</summary>
        private static byte[] Parts(byte[] request, string response, string printMessage, string serviceMessage)
        {
            var payload = new MemoryStream();
            AddPart(payload, PartRequest, request);
            AddPart(payload, PartResponse, response == null ? null : Encoding.UTF8.GetBytes(response));
            AddPart(payload, PartPrint, printMessage == null ? null : Encoding.UTF8.GetBytes(printMessage));
            AddPart(payload, PartService, serviceMessage == null ? null : Encoding.UTF8.GetBytes(serviceMessage));
            return payload.ToArray();
        }

        private static void AddPart(MemoryStream payload, byte kind, byte[] data)
        {
            if (data == null || data.Length == 0)
                return;
            payload.WriteByte(kind);
            // The length goes high byte first, so a 300-byte part is written as its kind, 00 00 01
            // 2C, then its 300 bytes.
            payload.Write(new[] { (byte)(data.Length >> 24), (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length }, 0, 4);
            payload.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Writes the payload in blocks and the stamp (from the record when none is given) in the
        /// last one. A stamp of a message the record links to (start, AU, IU, closures, logo)
        /// links this message. The stamp gets its hash; the CHDU keeps it as its record.
        /// </summary>
        private ChduResultWriteBlock WriteBlocks(EMessageType type, byte[] payload, MessageStamp stamp, bool printed)
        {
            if (stamp == null)
                stamp = CreateMessageStamp();
            // New blocks are appended, so the used count is the id of the first one, and the links
            // below point at it.
            long start = GetUsedBlockCount();
            // Rounds up: 1100 bytes give 3 data blocks (512, 512, 76) and the stamp goes in block
            // number 4; an empty payload gives no data blocks and a one-block message.
            int dataBlocks = (payload.Length + BlockSize - 1) / BlockSize;
            // The stamp records this message's first block in the link matching its type before it
            // is serialized, so the stored stamp refers to its own message.
            switch (type)
            {
                case EMessageType.StartCHDU: stamp.StartChduID = start; break;
                case EMessageType.AuthData: stamp.AutentificationID = start; break;
                case EMessageType.IdentityData: stamp.IdentificationID = start; break;
                case EMessageType.FinancialStatement: stamp.LastFinancialStatement = start; break;
                case EMessageType.TurnsFinancialStatement: stamp.LastTurnsFinancialStatement = start; break;
                case EMessageType.SendLogo: stamp.Logo = start; break;
            }
            byte[] stampData = stamp.SerializeAs(EMessageStampType.TokenizeText);
            // Checked before any WRITE, so an oversize stamp leaves nothing written.
            if (stampData.Length > BlockSize)
                throw Fail(PrireTiaErrorCode.Chdu.ParameterOutOfRange, "CHDU: the stamp is longer than a block");
            // Every block carries the printed flag; only the last also carries the stamp flag 1.
            int flags = printed ? 2 : 0;
            for (int n = 0; n < dataBlocks; n++)
            {
                int offset = n * BlockSize;
                WriteBlock(start + n, type, n + 1, flags, ToHex(payload, offset, Math.Min(BlockSize, payload.Length - offset)));
            }
            WriteBlock(start + dataBlocks, type, dataBlocks + 1, flags | 1, ToHex(stampData, 0, stampData.Length));
            // Returns the first block, the block count and the identifier that ReadMessage(string)
            // accepts.
            return new ChduResultWriteBlock(start, dataBlocks + 1, fiscalId + MessageStamp.TOKEN_SEPARATOR + start);
        }

        private void WriteBlock(long expectedId, EMessageType type, int number, int flags, string hex)
        {
            // WRITE answers with the id the CHDU gave the block; any id other than the next
            // expected one stops the write with InvalidExecutionCommand.
            long id = Command("WRITE " + (int)type + " " + number + " " + flags + " " + hex)[1].StringToLong(-1);
            if (id != expectedId)
                throw Fail(PrireTiaErrorCode.Chdu.InvalidExecutionCommand, "CHDU wrote block " + id + " where " + expectedId + " was next");
        }

        /// <summary>The blocks of the message that holds the block, from its first to its stamp.</summary>
        private List<ChduBlockData> ReadMessageBlocks(long blockId)
        {
            ChduBlockData block = ReadBlock(blockId);
            // BlockNumber counts from 1 within the message, so block 57 with number 3 means the
            // message starts at block 55.
            long start = blockId - block.BlockIndex.BlockNumber + 1;
            var blocks = new List<ChduBlockData>();
            for (long id = start; ; id++)
            {
                ChduBlockData next = id == blockId ? block : ReadBlock(id);
                // Each block must have the next number and the same type as the block asked for;
                // the loop ends at the first stamp block.
                if (next.BlockIndex.BlockNumber != id - start + 1 || next.BlockIndex.MessageType != block.BlockIndex.MessageType)
                    throw Fail(PrireTiaErrorCode.Chdu.InvalidStoredMessage, "CHDU: block " + id + " does not continue the message from block " + start);
                blocks.Add(next);
                if (next.BlockIndex.IsStampMessage)
                    return blocks;
            }
        }

        private static ChduMessage ToMessage(List<ChduBlockData> blocks)
        {
            var message = new ChduMessage(blocks[0].ID, blocks.Count, blocks[0].BlockIndex);
            // Every block but the last is payload; the last holds only the stamp.
            byte[] payload = blocks.Take(blocks.Count - 1).SelectMany(b => b.Data).ToArray();
            // Stops when fewer than 5 bytes (kind plus length) remain; a part of an unknown kind
            // is skipped by its length, and a repeated kind keeps the last one.
            for (int at = 0; at + 5 <= payload.Length; )
            {
                int length = (payload[at + 1] << 24) | (payload[at + 2] << 16) | (payload[at + 3] << 8) | payload[at + 4];
                byte[] data = payload.Skip(at + 5).Take(length).ToArray();
                switch (payload[at])
                {
                    case PartRequest: message.RequestData = data; break;
                    case PartResponse: message.Response = Encoding.UTF8.GetString(data); break;
                    case PartPrint: message.PrintMessage = Encoding.UTF8.GetString(data); break;
                    case PartService: message.ServiceMessage = Encoding.UTF8.GetString(data); break;
                }
                at += 5 + length;
            }
            byte[] stampData = blocks[blocks.Count - 1].Data;
            // The raw stamp bytes are kept next to the parsed stamp.
            message.Stamp = MessageStamp.CreateMessageStamp(stampData);
            message.StampData = stampData;
            return message;
        }
    }
}
