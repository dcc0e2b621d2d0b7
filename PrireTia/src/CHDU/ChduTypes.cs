using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace PrireTia.CHDU
{
    public enum EFilterMode
    {
        And,
        Or
    }

    public enum EServiceMessage
    {
        _0_NONE = 0,
        _09_OTHER_IMPORTANT_STATEMENT = 9
    }

    public enum EReadMessageMode
    {
        /// <summary>The last message of the types, whatever its stamp.</summary>
        AllMessage,
        /// <summary>The last message of the types whose stamp is there and holds its hash.</summary>
        FiscalMessage
    }

    public enum EAutoConnectChduMode
    {
        Disable
    }

    public enum ERepairChduMode
    {
        AllMessage
    }

    /// <summary>The index the CHDU keeps for each block: the message type, the block's number in its message (1..n), and whether it holds the message's stamp (the last block) and was printed.</summary>
    public class ChduBlockIndex
    {
        public ChduBlockIndex(EMessageType messageType, int blockNumber, bool isStampMessage, bool isPrinted)
        {
            MessageType = messageType;
            BlockNumber = blockNumber;
            IsStampMessage = isStampMessage;
            IsPrinted = isPrinted;
        }

        public EMessageType MessageType { get; set; }

        public int BlockNumber { get; private set; }

        public bool IsStampMessage { get; private set; }

        public bool IsPrinted { get; private set; }

        /// <summary>The index as one number: type, block number, then the flags (1 stamp, 2 printed).</summary>
        public long Value
        {
            get { return ((long)MessageType << 24) | ((long)BlockNumber << 8) | (IsStampMessage ? 1L : 0L) | (IsPrinted ? 2L : 0L); }
        }
    }

    public class ChduBlockData
    {
        public ChduBlockData(long id, ChduBlockIndex blockIndex, byte[] data)
        {
            ID = id;
            BlockIndex = blockIndex;
            Data = data;
        }

        public long ID { get; private set; }

        public ChduBlockIndex BlockIndex { get; private set; }

        public byte[] Data { get; private set; }
    }

    /// <summary>The CHDU's record of its state: the stamp it took last (an empty record before the first).</summary>
    public class StampRecord
    {
        private readonly MessageStamp last;

        internal StampRecord(MessageStamp last)
        {
            this.last = last;
        }

        public long GetLastFailBlockID() { return last == null ? -1 : last.LastFailBlock; }
        public int GetFailCounts() { return last == null ? 0 : last.FailCounts; }
        public DateTime GetOldestFailBlock() { return last == null ? DateTime.MinValue : last.OldestFailBlock; }
        public int GetLastReceiptNumber() { return last == null ? 0 : last.LastReceiptNumber; }
        public DateTime GetLastReceiptDate() { return last == null ? DateTime.MinValue : last.LastReceiptDate; }
        public long GetIdentificationID() { return last == null ? -1 : last.IdentificationID; }
        public long GetAutentificationID() { return last == null ? -1 : last.AutentificationID; }
        public long GetStartChduID() { return last == null ? -1 : last.StartChduID; }
        public decimal GetTotal() { return last == null ? 0 : last.Total_P1; }
        public decimal GetTotal_P2() { return last == null ? 0 : last.Total_P2; }
        public decimal GetTotal_P3() { return last == null ? 0 : last.Total_P3; }
        public decimal GetTotal_P4() { return last == null ? 0 : last.Total_P4; }
        public decimal GetTotal_P5() { return last == null ? 0 : last.Total_P5; }
        public long GetLastFinancialStatement() { return last == null ? -1 : last.LastFinancialStatement; }
        public long GetLastTurnsFinancialStatement() { return last == null ? -1 : last.LastTurnsFinancialStatement; }
        public bool IsVynimka48() { return last != null && last.Vynimka48 != 0; }
        public long GetLogo() { return last == null ? -1 : last.Logo; }
        public DateTime GetDate() { return last == null ? DateTime.MinValue : last.Date; }
        public string GetVersion() { return last == null ? null : last.Verzia; }

        /// <summary>The licence date a stamp holds as dd.MM.yyyy (MessageStamp.SetLicense), else MinValue.</summary>
        public DateTime GetLicense()
        {
            return (last == null || last.License.StartsWith("#")) ? DateTime.MinValue : last.License.StringToDateTime("dd.MM.yyyy", DateTime.MinValue);
        }

        /// <summary>The licence changes left, which a stamp holds as #n, else -1.</summary>
        public long GetLicenseChangeRemaining()
        {
            return (last != null && last.License.StartsWith("#")) ? last.License.Substring(1).StringToLong(-1) : -1;
        }
    }

    public class ChduStoredInfo
    {
        public string SerialNumber { get; set; }
        public string ExternalSerialNumber { get; set; }
        public string Version { get; set; }
        public string RegisterKey { get; set; }
        public long LastWriteBlock { get; set; }
        public DateTime LastWriteDate { get; set; }
        public int FailCounts { get; set; }
        public DateTime OldestFailBlock { get; set; }
        public int LastReceiptNumber { get; set; }
        public DateTime LastReceiptDate { get; set; }
        public long StartChduID { get; set; }
        public DateTime LastFinancialStatementDT { get; set; }
        public decimal Total { get; set; }
        public decimal Total_P2 { get; set; }
        public decimal Total_P3 { get; set; }
        public decimal Total_P4 { get; set; }
        public decimal Total_P5 { get; set; }
        public ushort LastErrorCode { get; set; }
        public ushort LastWarningCode { get; set; }
        public string LastMessage { get; set; }
        internal string LastMessageVersion { get; set; }

        /// <summary>The library version that wrote the last stamp ("##" and the version), null before the first.</summary>
        public Version GetLastMessageVersion()
        {
            if (string.IsNullOrEmpty(LastMessageVersion))
                return null;
            return BConvert.StringToVersion(LastMessageVersion.TrimStart(MessageStamp.GetPrefixVersion()[0]));
        }
    }

    /// <summary>A message as the CHDU holds it: its parts (request, response, print text, service text) in blocks, and its stamp in the last block.</summary>
    public class ChduMessage
    {
        public ChduMessage() : this(EMessageType.Undefined)
        {
        }

        public ChduMessage(EMessageType messageType)
        {
            StartBlockID = -1;
            StartBlockIndex = new ChduBlockIndex(messageType, 1, false, false);
        }

        internal ChduMessage(long startBlockId, int blockCount, ChduBlockIndex startBlockIndex)
        {
            StartBlockID = startBlockId;
            BlockCount = blockCount;
            StartBlockIndex = startBlockIndex;
        }

        public long StartBlockID { get; private set; }

        public int BlockCount { get; private set; }

        public ChduBlockIndex StartBlockIndex { get; private set; }

        public byte[] RequestData { get; set; }

        public string Request
        {
            get { return RequestData == null ? null : RequestData.BytesToString(new UTF8Encoding(false)); }
            set { RequestData = value == null ? null : Encoding.UTF8.GetBytes(value); }
        }

        public string Response { get; set; }

        public string PrintMessage { get; set; }

        public string ServiceMessage { get; set; }

        public byte[] StampData { get; internal set; }

        private MessageStamp stamp;
        public MessageStamp Stamp
        {
            get { return stamp; }
            set
            {
                stamp = value;
                StampData = value == null ? null : value.ToBytes();
            }
        }

        public string GetUniqueBlockIdentifier(ChduDriver driver, bool quick)
        {
            if (driver != null)
            {
                if (quick)
                    return driver.GetOnlyFiscalID() + MessageStamp.TOKEN_SEPARATOR.ToString() + StartBlockID;

                return driver.GetSerialNumber() + MessageStamp.TOKEN_SEPARATOR.ToString() + StartBlockID;
            }
            return string.Empty;
        }
    }

    public class ChduResultWriteBlock
    {
        public ChduResultWriteBlock(long startBlockId, int count, string uniqueBlockIdentifier)
        {
            StartBlockID = startBlockId;
            Count = count;
            UniqueBlockIdentifier = uniqueBlockIdentifier;
        }

        public long StartBlockID { get; private set; }

        public int Count { get; private set; }

        public string UniqueBlockIdentifier { get; private set; }
    }

    /// <summary>Which messages to take: block range, stamp date range and types; a bound left unset (0 or less, MinValue, no types) takes all.</summary>
    public class ChduFilterMessages
    {
        public long StartBlockId { get; set; }
        public long EndBlockId { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public EMessageType[] MessageTypes { get; set; }
        public int MessageGroup { get; set; }

        /// <summary>With And a message meets every bound that is set, with Or one of them.</summary>
        public bool Matches(ChduMessage message, EFilterMode mode)
        {
            var tests = new System.Collections.Generic.List<bool>();
            long endBlock = message.StartBlockID + message.BlockCount - 1;
            if (StartBlockId > 0) tests.Add(endBlock >= StartBlockId);
            if (EndBlockId > 0) tests.Add(message.StartBlockID <= EndBlockId);
            DateTime date = message.Stamp == null ? DateTime.MinValue : message.Stamp.Date;
            if (StartDate != DateTime.MinValue) tests.Add(date >= StartDate);
            if (EndDate != DateTime.MinValue) tests.Add(date <= EndDate);
            if (MessageTypes != null && MessageTypes.Length > 0) tests.Add(MessageTypes.Contains(message.StartBlockIndex.MessageType));
            if (tests.Count == 0) return true;
            return mode == EFilterMode.Or ? tests.Any(t => t) : tests.All(t => t);
        }
    }

    public class ChduExportSettings
    {
        /// <summary>The file the blocks are written to.</summary>
        public string FileName { get; set; }
        public ChduFilterMessages Filter { get; set; }
        public EFilterMode ExportMode { get; set; }
        /// <summary>Also the CHDU's start (its StartCHDU messages), whatever the filter says.</summary>
        public bool StartChdu { get; set; }
        /// <summary>Fewer blocks than this to export is an error (MissingMessage).</summary>
        public long MinimalExportBlockCount { get; set; }
        /// <summary>Told the exported and the used block count after each message.</summary>
        public Action<long, long> ChangeExporting { get; set; }
    }

    public class ChduDriverSettings
    {
        public string PortName { get; set; }
        /// <summary>Milliseconds to wait for an answer of the CHDU.</summary>
        public int PortReadTimeOut { get; set; }
        /// <summary>The line settings (SerialPortSettings as XML); SetBaudRateRS232 saves them there.</summary>
        public string ConfigFile { get; set; }
        public string BackupPath { get; set; }
        public bool CreateBackupFiles { get; set; }
        public bool CreateRestoreFile { get; set; }
        public int BlockWarning { get; set; }
        public EAutoConnectChduMode AutoConnect { get; set; }
        public bool WriteInvalidHashStamp { get; set; }
        public ERepairChduMode RestoreFileMode { get; set; }
        public bool CheckExecutingCommand { get; set; }
        public int PortReadMode { get; set; }
        public int CheckConnectionMode { get; set; }
        /// <summary>A command line run when the line does not open (it may reset the device); the open is tried once more after it.</summary>
        public string ReconnectConnectionCommand { get; set; }
        /// <summary>Milliseconds the reconnect command may run.</summary>
        public int ReconnectConnectionCommandTimeout { get; set; }
        /// <summary>Milliseconds to wait after the reconnect command before opening again.</summary>
        public int ReconnectConnectionCommandSleep { get; set; }
    }

    [Serializable, XmlRoot("SM")]
    public class ServiceMessage
    {
        public ServiceMessage()
        {
            Message = string.Empty;
            UserCode = -1;
        }

        public ServiceMessage(EServiceMessage type, int userCode, string message)
        {
            Type = (int)type;
            UserCode = userCode;
            Message = message;
        }

        [XmlElement("MSG"), DefaultValue("")]
        public string Message { get; set; }

        [XmlElement("T")]
        public int Type { get; set; }

        [XmlElement("UC"), DefaultValue(-1)]
        public int UserCode { get; set; }
    }

    /// <summary>A correction of the CHDU's record: it changes the stamp taken from the record, and its bytes are the message written with it.</summary>
    public abstract class CorrectMessage
    {
        public string Message { get; set; }

        public abstract void CorrectStamp(ref MessageStamp stamp);

        public abstract EMessageType GetMessageType();

        public abstract byte[] GetBytes();
    }

    /// <summary>Sets or clears exception 48 (the register may work without the eKasa server) in the record.</summary>
    public class Vynimka48Message : CorrectMessage
    {
        private readonly bool vynimka48;

        public Vynimka48Message(bool vynimka48, string reason)
        {
            this.vynimka48 = vynimka48;
            Message = reason;
        }

        public override void CorrectStamp(ref MessageStamp stamp)
        {
            stamp.Vynimka48 = vynimka48 ? 1 : 0;
        }

        public override EMessageType GetMessageType()
        {
            return EMessageType.CorrectedMessage;
        }

        public override byte[] GetBytes()
        {
            return BConvert.GetObjectBytes(new ServiceMessage { Type = (int)EMessageType.CorrectedMessage, Message = Message });
        }
    }

    public class CheckPrinterStatusEventArgs : EventArgs
    {
        public CheckPrinterStatusEventArgs(string printer)
        {
            Printer = printer;
        }

        public string Printer { get; private set; }
        public bool IsReady { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }
    }

    public class CheckConnectionEventArgs : EventArgs
    {
    }
}
