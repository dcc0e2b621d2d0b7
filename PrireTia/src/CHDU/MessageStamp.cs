/*
 * Holds the stamp carried with a CHDU message block and converts it between three forms: a
 * '~'-separated text line, an XML document with root STAMP, and the UTF-8 bytes of either.
 * CreateMessageStamp picks a parser from the first character ('<' for XML, '~' for text) and
 * records which form it read in a private stamp type. That type later chooses the layout
 * CalculateHash signs, so it decides whether CheckHash passes. GetMessageString writes the text
 * form in the same field order the parser reads. SerializeAs switches the type, signs again and
 * writes. The static SHA-1 instance is shared by every stamp.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace PrireTia.CHDU
{
    /// <summary>
    /// Under XmlSerializer, an element whose value equals its DefaultValue is left out of the XML,
    /// and on reading the property keeps what the constructor set. The defaults here and the
    /// parameterless constructor's values must therefore stay in step. XmlIgnore members
    /// (Total_P2..P5, Amount_P1..P5, Vydavok, LastTurnsFinancialStatement, FirstLoginMessageBlock,
    /// Logo) exist only in the text form.
    /// </summary>
    [Serializable, XmlRoot("STAMP")]
    public sealed class MessageStamp
    {
        /// <summary>
        /// One SHA-1 instance, used by GetSHAHash for every stamp's hash.
        /// </summary>
        private static readonly SHA1Managed _s_SHA1Provider = new SHA1Managed();

        /// <summary>
        /// Marker written before the version number in Verzia; GetStampVersion strips it by its
        /// first character.
        /// </summary>
        public static string GetPrefixVersion()
        {
            return "##";
        }

        /// <summary>
        /// Parses a stamp from text and chooses the format by the first character. Null, empty text
        /// or any other leading character gives null, and so does XML that fails to deserialize.
        /// </summary>
        public static MessageStamp CreateMessageStamp(string stampData)
        {
            if (!string.IsNullOrEmpty(stampData) && (stampData[0] == '<'))
            {
                try
                {
                    var ser = new XmlSerializer(typeof(MessageStamp));
                    // DTDs are refused and no resolver is set, so the reader fetches no external
                    // entities. Any failure ends in the catch below and yields null, including a
                    // date text that neither ParseExact nor Parse in the *Str setters accepts.
                    var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    var res = ser.Deserialize(XmlReader.Create(new StringReader(stampData), settings)) as MessageStamp;
                    // Marks the stamp as read from XML, so CalculateHash later uses the XML hash
                    // layout for it.
                    if (res != null)
                        res.SetStampType(EMessageStampType.Xml);
                    return res;
                }
                catch (Exception)
                {
                    return null;
                }
            }

            // Text form: a leading '~', then the fields separated by '~', in the order
            // GetMessageString writes them.
            if (!string.IsNullOrEmpty(stampData) && (stampData[0] == TOKEN_SEPARATOR))
            {
                // The leading separator is dropped before splitting, so token 0 is LastFailBlock.
                // A line written by GetMessageString also ends with '~', which adds one empty
                // token at the end: 38 fields give 39 tokens.
                var splited = stampData.Substring(1).Split(new[] { TOKEN_SEPARATOR });
                // At least 34 tokens are needed, which covers every field up to HashCode at index
                // 33. A shorter line falls through and returns null.
                if (splited.Length > 33)
                {
                    // Starts from the parameterless constructor. Each conversion below receives
                    // that constructor's value as its second argument, and fields the line does
                    // not reach keep that value.
                    var res = new MessageStamp();
                    res.SetStampType(EMessageStampType.TokenizeText);

                    res.LastFailBlock       = splited[0].StringToLong(res.LastFailBlock);
                    res.BeforeFailBlock     = splited[1].StringToLong(res.BeforeFailBlock);
                    res.FailCounts          = splited[2].StringToInt(res.FailCounts);
                    // Dates use the same fixed day.month.year hour:minute:second pattern that
                    // GetMessageString writes.
                    res.OldestFailBlock     = splited[3].StringToDateTime("dd.MM.yyyy HH:mm:ss", res.OldestFailBlock);
                    res.LastReceiptNumber   = splited[4].StringToInt(res.LastReceiptNumber);
                    res.LastReceiptDate     = splited[5].StringToDateTime("dd.MM.yyyy HH:mm:ss", res.LastReceiptDate);
                    res.Date                = splited[6].StringToDateTime("dd.MM.yyyy HH:mm:ss", res.Date);
                    res.IdentificationID    = splited[7].StringToLong(res.IdentificationID);
                    res.AutentificationID   = splited[8].StringToLong(res.AutentificationID);
                    res.StartChduID         = splited[9].StringToLong(res.StartChduID);
                    res.Total_P1            = splited[10].StringToDecimal(res.Total_P1);
                    res.Total_P2            = splited[11].StringToDecimal(res.Total_P2);
                    res.Total_P3            = splited[12].StringToDecimal(res.Total_P3);
                    res.Total_P4            = splited[13].StringToDecimal(res.Total_P4);
                    res.Total_P5            = splited[14].StringToDecimal(res.Total_P5);
                    res.Amount              = splited[15].StringToDecimal(res.Amount);
                    res.Amount_P1           = splited[16].StringToDecimal(res.Amount_P1);
                    res.Amount_P2           = splited[17].StringToDecimal(res.Amount_P2);
                    res.Amount_P3           = splited[18].StringToDecimal(res.Amount_P3);
                    res.Amount_P4           = splited[19].StringToDecimal(res.Amount_P4);
                    res.Amount_P5           = splited[20].StringToDecimal(res.Amount_P5);
                    res.Vydavok             = splited[21].StringToDecimal(res.Vydavok);
                    res.ReceiptNumber       = splited[22].StringToInt(res.ReceiptNumber);
                    // ReceiptType, ExternalId, Verzia, License and HashCode are taken as raw text.
                    // ExternalId still passes through its setter, which replaces '~'.
                    res.ReceiptType         = splited[23];
                    res.ExternalId          = splited[24];
                    res.BeforeFinancialStatement = splited[25].StringToLong(res.BeforeFinancialStatement);
                    res.LastFinancialStatement   = splited[26].StringToLong(res.LastFinancialStatement);
                    res.Verzia              = splited[27];
                    res.ErrorCode           = splited[28].StringToInt(res.ErrorCode);
                    res.RepairBlock         = splited[29].StringToLong(res.RepairBlock);
                    res.Vynimka48           = splited[30].StringToInt(res.Vynimka48);
                    res.ServiceMessageType  = splited[31].StringToInt(res.ServiceMessageType);
                    res.License             = splited[32];
                    // The hash is only stored here and not verified; a caller must call CheckHash
                    // to test it.
                    res.HashCode            = splited[33];
                    // Indexes 34 and 35 are read only together and only when there are more than
                    // 35 tokens. Indexes 36 and 37 each need one more token, so older, shorter
                    // lines leave these fields at their defaults.
                    if (splited.Length > 35)
                    {
                        res.LastTurnsFinancialStatement = splited[34].StringToLong(res.LastTurnsFinancialStatement);
                        res.PrintMode                   = splited[35].StringToInt(res.PrintMode);
                    }

                    if (splited.Length > 36)
                        res.FirstLoginMessageBlock      = splited[36].StringToLong(res.FirstLoginMessageBlock);

                    if (splited.Length > 37)
                        res.Logo                        = splited[37].StringToLong(res.Logo);

                    return res;
                }
                
            }

            // Reached for empty input, an unknown leading character, or a text line with fewer
            // than 34 tokens.
            return null;
        }

        public static MessageStamp CreateMessageStamp(byte[] stampData)
        {
            // The bytes are turned into text as UTF-8 through the BytesToString extension and then
            // go to the string overload. A first byte of '<' or '~' therefore still selects the
            // format.
            return CreateMessageStamp(stampData.BytesToString(new System.Text.UTF8Encoding(false)));
        }

        public static MessageStamp CreateMessageStamp(List<byte> stampData)
        {
            // Copies the list into an array and passes it to the byte overload.
            return CreateMessageStamp(stampData.ToArray());
        }

        /// <summary>
        /// Separator of the text form. ExternalId values have it replaced by the alternative
        /// character, so that field never splits into two tokens.
        /// </summary>
        public const char TOKEN_SEPARATOR = '~';
        public const char ALTERNATIVE_FOR_SEPARATOR = '?';
            
        /// <summary>
        /// Initial values are the unset markers: -1 for block ids, 0 for counts and sums, and
        /// DateTime.MinValue for OldestFailBlock and LastReceiptDate, which are left unassigned.
        /// GetMessageString in short mode writes each of these as an empty token.
        /// </summary>
        internal MessageStamp()
        {
            LastFailBlock = -1;
            BeforeFailBlock = -1;
            FailCounts = 0;
            LastReceiptNumber = 0;
            ReceiptNumber = 0;
            // GetMessageString writes this to the second only, so sub-second parts never reach the
            // text form or the hash.
            Date = DateTime.Now;
            IdentificationID = -1;
            AutentificationID = -1;
            StartChduID = -1;
            Total_P1 = 0;
            Total_P2 = 0;
            Total_P3 = 0;
            Total_P4 = 0;
            Total_P5 = 0;
            Amount = 0;
            Amount_P1 = 0;
            Amount_P2 = 0;
            Amount_P3 = 0;
            Amount_P4 = 0;
            Amount_P5 = 0;
            Vydavok = 0;
            ReceiptType = string.Empty;
            ExternalId = string.Empty;
            BeforeFinancialStatement = -1;
            LastFinancialStatement = -1;
            Verzia = GetPrefixVersion() + VersionProvider.GetVersion();
            ErrorCode = 0;
            RepairBlock = -1;
            Vynimka48 = 0;
            License = string.Empty;
            HashCode = string.Empty;
            ServiceMessageType = -1;
            SetStampType(EMessageStampType.TokenizeText);
            LastTurnsFinancialStatement = -1;
            PrintMode = 0;
            FirstLoginMessageBlock = -1;
            Logo = -1;
        }

        /// <summary>
        /// Builds a stamp from a stored record: block ids, fail data, totals and license come from
        /// the record. BeforeFailBlock, BeforeFinancialStatement, RepairBlock,
        /// FirstLoginMessageBlock and ServiceMessageType start unset. Members not assigned here,
        /// such as Amount_P1..P5, Vydavok, ReceiptNumber and PrintMode, keep their type default of
        /// zero.
        /// </summary>
        internal MessageStamp(StampRecord record)
        {
            LastFailBlock               = record.GetLastFailBlockID();
            BeforeFailBlock             = -1;
            FailCounts                  = record.GetFailCounts();
            OldestFailBlock             = record.GetOldestFailBlock();
            LastReceiptNumber           = record.GetLastReceiptNumber();
            LastReceiptDate             = record.GetLastReceiptDate();
            Date                        = DateTime.Now;
            IdentificationID            = record.GetIdentificationID();
            AutentificationID           = record.GetAutentificationID();
            StartChduID                 = record.GetStartChduID();
            // The record's single total becomes Total_P1, the value that XML element T carries.
            Total_P1                    = record.GetTotal();
            Total_P2                    = record.GetTotal_P2();
            Total_P3                    = record.GetTotal_P3();
            Total_P4                    = record.GetTotal_P4();
            Total_P5                    = record.GetTotal_P5();
            Amount                      = 0;
            ReceiptType                 = string.Empty;
            ExternalId                  = string.Empty;
            BeforeFinancialStatement    = -1;
            LastFinancialStatement      = record.GetLastFinancialStatement();
            Verzia                      = GetPrefixVersion() + VersionProvider.GetVersion();
            ErrorCode                   = 0;
            RepairBlock                 = -1;
            // Stored as 1 or 0 so it fits the integer token and XML element Y.
            Vynimka48                   = record.IsVynimka48() ? 1 : 0;
            SetLicense(record.GetLicense(), record.GetLicenseChangeRemaining());
            HashCode                    = string.Empty;
            ServiceMessageType          = -1;
            SetStampType(EMessageStampType.TokenizeText);
            LastTurnsFinancialStatement = record.GetLastTurnsFinancialStatement();
            FirstLoginMessageBlock      = -1;
            Logo                        = record.GetLogo();
        }

        [XmlElement("LFB"), DefaultValue(-1)]
        public long LastFailBlock { get; set; }

        [XmlElement("BFB"), DefaultValue(-1)]
        public long BeforeFailBlock { get; set; }

        [XmlElement("FC"), DefaultValue(0)]
        public int FailCounts { get; set; }

        /// <summary>
        /// XML carrier for OldestFailBlock. DateTime.MinValue is written as empty text, and empty
        /// text reads back as MinValue. Any other text is tried against the fixed pattern first and
        /// then by general parsing. An exception from the second parse is not caught here.
        /// </summary>
        [XmlElement("OFDT"), DefaultValue("")]
        public string OldestFailBlockStr
        {
            get
            {
                return (OldestFailBlock == DateTime.MinValue) ? string.Empty : OldestFailBlock.ToString("dd.MM.yyyy HH:mm:ss");
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    OldestFailBlock = DateTime.MinValue;
                }
                else
                {
                    try
                    {
                        OldestFailBlock = DateTime.ParseExact(value, "dd.MM.yyyy HH:mm:ss", null);
                    }
                    catch (FormatException)
                    {
                        OldestFailBlock = DateTime.Parse(value);
                    }
                }
            }
        }

        [XmlIgnore]
        public DateTime OldestFailBlock { get; set; }

        [XmlElement("LRN"), DefaultValue(0)]
        public int LastReceiptNumber { get; set; }

        /// <summary>
        /// Same conversion as OldestFailBlockStr, applied to LastReceiptDate.
        /// </summary>
        [XmlElement("LRNDT"), DefaultValue("")]
        public string LastReceiptDateStr
        {
            get
            {
                return (LastReceiptDate == DateTime.MinValue) ? string.Empty : LastReceiptDate.ToString("dd.MM.yyyy HH:mm:ss");
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    LastReceiptDate = DateTime.MinValue;
                }
                else
                {
                    try
                    {
                        LastReceiptDate = DateTime.ParseExact(value, "dd.MM.yyyy HH:mm:ss", null);
                    }
                    catch (FormatException)
                    {
                        LastReceiptDate = DateTime.Parse(value);
                    }
                }
            }
        }

        [XmlIgnore]
        public DateTime LastReceiptDate { get; set; }

        [XmlElement("RN"), DefaultValue(0)]
        public int ReceiptNumber { get; set; }

        /// <summary>
        /// Parses the receipt number text. On success ReceiptNumber takes it, and with isNext the
        /// last-receipt number and date follow: "125" with isNext sets both numbers to 125. On
        /// failure only LastReceiptNumber is reset to 0, and ReceiptNumber keeps its old value.
        /// </summary>
        public void SetReceiptNumber(string receiptNumber, DateTime receiptDate, bool isNext)
        {
            int num;
            if (int.TryParse(receiptNumber, out num))
            {
                ReceiptNumber = num;
                if (isNext)
                {
                    LastReceiptDate = receiptDate;
                    LastReceiptNumber = num;
                }
            }
            else
            {
                LastReceiptNumber = 0;
            }
        }

        [XmlIgnore]
        public DateTime Date { get; set; }

        /// <summary>
        /// Same conversion as OldestFailBlockStr, applied to Date.
        /// </summary>
        [XmlElement("DT"), DefaultValue("")]
        public string DateString
        {
            get
            {
                return (Date == DateTime.MinValue) ? string.Empty : Date.ToString("dd.MM.yyyy HH:mm:ss");
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    Date = DateTime.MinValue;
                }
                else
                {
                    try
                    {
                        Date = DateTime.ParseExact(value, "dd.MM.yyyy HH:mm:ss", null);
                    }
                    catch (FormatException)
                    {
                        Date = DateTime.Parse(value);
                    }
                }
            }
        }

        [XmlElement("IU"), DefaultValue(-1)]
        public long IdentificationID { get; set; }

        [XmlElement("AU"), DefaultValue(-1)]
        public long AutentificationID { get; set; }

        [XmlElement("SU"), DefaultValue(-1)]
        public long StartChduID { get; set; }

        /// <summary>
        /// XML element T is an alias of Total_P1; the other four totals have no XML element.
        /// </summary>
        [XmlElement("T"), DefaultValue(0)]
        public decimal Total
        {
            get { return Total_P1; }
            set { Total_P1 = value; }
        }

        [XmlIgnore]
        public decimal Total_P1 { get; set; }

        [XmlIgnore]
        public decimal Total_P2 { get; set; }

        [XmlIgnore]
        public decimal Total_P3 { get; set; }

        [XmlIgnore]
        public decimal Total_P4 { get; set; }

        [XmlIgnore]
        public decimal Total_P5 { get; set; }

        [XmlIgnore]
        public decimal Amount_P1 { get; set; }

        [XmlIgnore]
        public decimal Amount_P2 { get; set; }

        [XmlIgnore]
        public decimal Amount_P3 { get; set; }

        [XmlIgnore]
        public decimal Amount_P4 { get; set; }

        [XmlIgnore]
        public decimal Amount_P5 { get; set; }

        [XmlIgnore]
        public decimal Vydavok { get; set; }

        [XmlElement("A"), DefaultValue(0)]
        public decimal Amount { get; set; }

        [XmlElement("RT"), DefaultValue("")]
        public string ReceiptType { get; set; }

        /// <summary>
        /// Maps the two-character code in ReceiptType to the enum. Any other text, including empty,
        /// gives Nedefinovany.
        /// </summary>
        public EReceiptType GetReceiptType()
        {
            switch (ReceiptType)
            {
                case "01":
                    return EReceiptType.Vklad;
                case "02":
                    return EReceiptType.Vyber;
                case "03":
                    return EReceiptType.PokladnicnyDoklad;
                case "FF":
                    return EReceiptType.NeplatnyDoklad;
                case "11":
                    return EReceiptType.UhradaFaktury;
                case "50":
                    return EReceiptType.Poloha;
                case "55":
                    return EReceiptType.OpravaCelkovejSumy;
                case "66":
                    return EReceiptType.ZamenaPlatidla;
                default:
                    return EReceiptType.Nedefinovany;
            }
        }

        /// <summary>
        /// Inverse of GetReceiptType: each named type gets its code, and Nedefinovany or an
        /// unlisted value gives empty text. For every listed type, reading back with GetReceiptType
        /// returns the same type, for example UhradaFaktury to "11" and back.
        /// </summary>
        public void SetReceiptType(EReceiptType type)
        {
            switch (type)
            {
                case EReceiptType.Nedefinovany:
                    ReceiptType = string.Empty;
                    break;
                case EReceiptType.Vklad:
                    ReceiptType = "01";
                    break;
                case EReceiptType.Vyber:
                    ReceiptType = "02";
                    break;
                case EReceiptType.PokladnicnyDoklad:
                    ReceiptType = "03";
                    break;
                case EReceiptType.UhradaFaktury:
                    ReceiptType = "11";
                    break;
                case EReceiptType.Poloha:
                    ReceiptType = "50";
                    break;
                case EReceiptType.NeplatnyDoklad:
                    ReceiptType = "FF";
                    break;
                case EReceiptType.OpravaCelkovejSumy:
                    ReceiptType = "55";
                    break;
                case EReceiptType.ZamenaPlatidla:
                    ReceiptType = "66";
                    break;
                default:
                    ReceiptType = string.Empty;
                    break;
            }
        }

        private string _externalId;
        [XmlElement("EI"), DefaultValue("")]
        public string ExternalId
        {
            get
            {
                return _externalId;
            }
            // Any '~' in the assigned value becomes '?', so the stored id always fits in one
            // token. Null and empty values are stored unchanged.
            set
            {
                _externalId = value;
                if (!string.IsNullOrEmpty(_externalId))
                    _externalId = _externalId.Replace(TOKEN_SEPARATOR, ALTERNATIVE_FOR_SEPARATOR);
            }
        }

        /// <summary>
        /// For a text-form stamp, a non-empty candidate gets the same replacement before comparing,
        /// so "A~1" matches a stored "A?1". For an XML stamp, or a null or empty candidate, the raw
        /// strings are compared.
        /// </summary>
        public bool CompareExternalId(string externalId)
        {
            if ((MessageStampType == EMessageStampType.TokenizeText) && !string.IsNullOrEmpty(externalId))
                return ExternalId == externalId.Replace(TOKEN_SEPARATOR, ALTERNATIVE_FOR_SEPARATOR);

            return ExternalId == externalId;
        }

        [XmlElement("PU"), DefaultValue(-1)]
        public long BeforeFinancialStatement { get; set; }

        [XmlElement("U"), DefaultValue(-1)]
        public long LastFinancialStatement { get; set; }

        [XmlIgnore]
        public long LastTurnsFinancialStatement { get; set; }

        [XmlElement("V"), DefaultValue("")]
        public string Verzia { get; set; }

        [XmlElement("E"), DefaultValue(0)]
        public int ErrorCode { get; set; }

        [XmlElement("R"), DefaultValue(-1)]
        public long RepairBlock { get; set; }

        [XmlIgnore]
        public long FirstLoginMessageBlock { get; set; }

        [XmlIgnore]
        public long Logo { get; set; }

        [XmlElement("Y"), DefaultValue(0)]
        public int Vynimka48 { get; set; }

        [XmlElement("L"), DefaultValue("")]
        public string License { get; set; }

        [XmlElement("H"), DefaultValue("")]
        public string HashCode { get; set; }

        [XmlElement("ST"), DefaultValue(-1)]
        public int ServiceMessageType { get; set; }

        [XmlElement("P"), DefaultValue(0)]
        public int PrintMode { get; set; }

        /// <summary>
        /// The form the stamp was read in or last serialized as. It changes only through
        /// SetStampType and selects the layout in GetStampDefaultString.
        /// </summary>
        [XmlIgnore]
        public EMessageStampType MessageStampType { get { return _messageStampType; } }
        private EMessageStampType _messageStampType;
        private void SetStampType(EMessageStampType msgSt)
        {
            _messageStampType = msgSt;
        }

        /// <summary>
        /// Builds the license text. A remaining count other than -1 wins and is written as '#' plus
        /// the number, so 5 gives "#5". Otherwise DateTime.MinValue or MaxValue gives empty text,
        /// and any other date is written as day.month.year.
        /// </summary>
        internal void SetLicense(DateTime licenceEdition, long licenseRemaining)
        {
            if (licenseRemaining != -1)
            {
                License = "#" + licenseRemaining;
            }
            else if ((licenceEdition == DateTime.MaxValue) || (licenceEdition == DateTime.MinValue))
            {
                License = string.Empty;
            }
            else
            {
                License = string.Format("{0:dd.MM.yyyy}", licenceEdition);
            }
        }

        /// <summary>
        /// Reads the version number from Verzia. Empty text falls back to the running version. A
        /// non-digit first character has all leading '#' characters trimmed, so "##1.2.3" gives
        /// 1.2.3. Text that Version cannot parse also falls back.
        /// </summary>
        private Version GetStampVersion()
        {
            if (string.IsNullOrEmpty(Verzia))
            {
                return new Version(VersionProvider.GetVersion());
            }

            try
            {
                if (!Char.IsDigit(Verzia[0]))
                {
                    return new Version(Verzia.TrimStart(GetPrefixVersion()[0]));
                }

                return new Version(Verzia);
            }
            catch (Exception)
            {
                return new Version(VersionProvider.GetVersion());
            }
        }

        /// <summary>
        /// A stamp without a hash passes. Otherwise the stored hash must equal one recomputed from
        /// the current fields under the current stamp type, so changing any hashed field after
        /// reading makes the check fail.
        /// </summary>
        public bool CheckHash()
        {
            if (string.IsNullOrEmpty(HashCode))
                return true;

            return HashCode == CalculateHash();
        }

        /// <summary>
        /// Base64 of the SHA-1 digest of the text's UTF-8 bytes.
        /// </summary>
        private static string GetSHAHash(string value)
        {
            return Convert.ToBase64String(_s_SHA1Provider.ComputeHash(System.Text.Encoding.UTF8.GetBytes(value)));
        }

        /// <summary>
        /// Text the hash is computed over. An XML stamp uses a fixed layout of 21 fields, each
        /// followed by '~', with no leading separator. That layout has no License, PrintMode or
        /// per-part sums. Its OldestFailBlock uses DateTime's default ToString, which follows the
        /// current culture, not the fixed pattern.
        /// </summary>
        private string GetStampDefaultString()
        {
            // The empty string after LastFailBlock turns the chain into string concatenation from
            // the start. Without it, long plus char would be added as numbers.
            if (MessageStampType == EMessageStampType.Xml)
                return LastFailBlock + "" + TOKEN_SEPARATOR + BeforeFailBlock + TOKEN_SEPARATOR + FailCounts + TOKEN_SEPARATOR + OldestFailBlock + TOKEN_SEPARATOR + LastReceiptNumber + TOKEN_SEPARATOR + LastReceiptDate.ToString("dd.MM.yyyy HH:mm:ss") + TOKEN_SEPARATOR + Date.ToString("dd.MM.yyyy HH:mm:ss") + TOKEN_SEPARATOR + IdentificationID + TOKEN_SEPARATOR + AutentificationID + TOKEN_SEPARATOR + StartChduID + TOKEN_SEPARATOR + Total.ToString().Replace(',', '.') + TOKEN_SEPARATOR + Amount.ToString().Replace(',', '.') + TOKEN_SEPARATOR + ReceiptType + TOKEN_SEPARATOR + ExternalId + TOKEN_SEPARATOR + BeforeFinancialStatement + TOKEN_SEPARATOR + LastFinancialStatement + TOKEN_SEPARATOR + Verzia + TOKEN_SEPARATOR + ErrorCode + TOKEN_SEPARATOR + RepairBlock + TOKEN_SEPARATOR + Vynimka48 + TOKEN_SEPARATOR + ServiceMessageType + TOKEN_SEPARATOR;

            // A text stamp hashes the long form without the hash token. Fields that ToBytes writes
            // as empty tokens still enter the hash with their values, such as -1 or 0.
            return GetMessageString(false, true);
        }

        /// <summary>
        /// Text form: a leading '~', then 38 fields each followed by '~'. In short mode a field at
        /// its unset value (-1, 0 or DateTime.MinValue) becomes an empty token, so a stamp with
        /// LastFailBlock 7 and the rest unset starts "~7~~~". Long mode writes every value.
        /// Decimals are formatted in the current culture with ',' turned into '.'. The hash token
        /// is filled only when withHashCode is set.
        /// </summary>
        public string GetMessageString(bool withHashCode, bool longMode)
        {
            return
                TOKEN_SEPARATOR + (((LastFailBlock == -1) && !longMode) ? string.Empty : LastFailBlock.ToString())
                + TOKEN_SEPARATOR + (((BeforeFailBlock == -1) && !longMode) ? string.Empty : BeforeFailBlock.ToString()) // 2 BeforeFailBlock
                + TOKEN_SEPARATOR + ((FailCounts == 0 && !longMode) ? string.Empty : FailCounts.ToString())
                + TOKEN_SEPARATOR + ((OldestFailBlock == DateTime.MinValue && !longMode) ? string.Empty : OldestFailBlock.ToString("dd.MM.yyyy HH:mm:ss"))
                + TOKEN_SEPARATOR + ((LastReceiptNumber == 0 && !longMode) ? string.Empty : LastReceiptNumber.ToString())
                + TOKEN_SEPARATOR + ((LastReceiptDate == DateTime.MinValue && !longMode) ? string.Empty : LastReceiptDate.ToString("dd.MM.yyyy HH:mm:ss"))
                + TOKEN_SEPARATOR + ((Date == DateTime.MinValue && !longMode) ? string.Empty : Date.ToString("dd.MM.yyyy HH:mm:ss"))
                + TOKEN_SEPARATOR + ((IdentificationID == -1 && !longMode) ? string.Empty : IdentificationID.ToString())
                + TOKEN_SEPARATOR + ((AutentificationID == -1 && !longMode) ? string.Empty : AutentificationID.ToString())
                + TOKEN_SEPARATOR + ((StartChduID == -1 && !longMode) ? string.Empty : StartChduID.ToString())
                + TOKEN_SEPARATOR + ((Total_P1 == 0 && !longMode) ? string.Empty : Total_P1.ToString().Replace(',', '.'))
                + TOKEN_SEPARATOR + ((Total_P2 == 0 && !longMode) ? string.Empty : Total_P2.ToString().Replace(',', '.'))
                + TOKEN_SEPARATOR + ((Total_P3 == 0 && !longMode) ? string.Empty : Total_P3.ToString().Replace(',', '.'))
                + TOKEN_SEPARATOR + ((Total_P4 == 0 && !longMode) ? string.Empty : Total_P4.ToString().Replace(',', '.'))
                + TOKEN_SEPARATOR + ((Total_P5 == 0 && !longMode) ? string.Empty : Total_P5.ToString().Replace(',', '.'))
                + TOKEN_SEPARATOR + ((Amount == 0 && !longMode) ? string.Empty : Amount.ToString().Replace(',', '.'))
                + TOKEN_SEPARATOR + ((Amount_P1 == 0 && !longMode) ? string.Empty : Amount_P1.ToString().Replace(',', '.'))
                + TOKEN_SEPARATOR + ((Amount_P2 == 0 && !longMode) ? string.Empty : Amount_P2.ToString().Replace(',', '.'))
                + TOKEN_SEPARATOR + ((Amount_P3 == 0 && !longMode) ? string.Empty : Amount_P3.ToString().Replace(',', '.'))
                + TOKEN_SEPARATOR + ((Amount_P4 == 0 && !longMode) ? string.Empty : Amount_P4.ToString().Replace(',', '.'))
                + TOKEN_SEPARATOR + ((Amount_P5 == 0 && !longMode) ? string.Empty : Amount_P5.ToString().Replace(',', '.'))
                + TOKEN_SEPARATOR + ((Vydavok == 0 && !longMode) ? string.Empty : Vydavok.ToString().Replace(',', '.'))
                + TOKEN_SEPARATOR + ((ReceiptNumber == 0 && !longMode) ? string.Empty : ReceiptNumber.ToString())
                + TOKEN_SEPARATOR + ReceiptType
                + TOKEN_SEPARATOR + ExternalId
                + TOKEN_SEPARATOR + ((BeforeFinancialStatement == -1 && !longMode) ? string.Empty : BeforeFinancialStatement.ToString())
                + TOKEN_SEPARATOR + ((LastFinancialStatement == -1 && !longMode) ? string.Empty : LastFinancialStatement.ToString())
                + TOKEN_SEPARATOR + Verzia
                + TOKEN_SEPARATOR + ((ErrorCode == 0 && !longMode) ? string.Empty : ErrorCode.ToString())
                + TOKEN_SEPARATOR + ((RepairBlock == -1 && !longMode) ? string.Empty : RepairBlock.ToString())
                + TOKEN_SEPARATOR + ((Vynimka48 == 0 && !longMode) ? string.Empty : Vynimka48.ToString())
                + TOKEN_SEPARATOR + ((ServiceMessageType == -1 && !longMode) ? string.Empty : ServiceMessageType.ToString())
                + TOKEN_SEPARATOR + License
                + TOKEN_SEPARATOR + (withHashCode ? HashCode : string.Empty)
                + TOKEN_SEPARATOR + ((LastTurnsFinancialStatement == -1 && !longMode) ? string.Empty : LastTurnsFinancialStatement.ToString())
                + TOKEN_SEPARATOR + ((PrintMode == 0 && !longMode) ? string.Empty : PrintMode.ToString())
                + TOKEN_SEPARATOR + ((FirstLoginMessageBlock == -1 && !longMode) ? string.Empty : FirstLoginMessageBlock.ToString())
                + TOKEN_SEPARATOR + ((Logo == -1 && !longMode) ? string.Empty : Logo.ToString())
                + TOKEN_SEPARATOR;            
        }

        /// <summary>
        /// Signs the layout chosen by the stamp type. The HashCode field itself is never part of
        /// the hashed text.
        /// </summary>
        internal string CalculateHash()
        {
            return GetSHAHash(GetStampDefaultString());
        }

        /// <summary>
        /// Returns the stored block id for the given message type. Types with no stored id give -1,
        /// the same value used for unset.
        /// </summary>
        public long GetMessageBlockId(EMessageType messageType)
        {
            switch (messageType)
            {
                case EMessageType.StartCHDU:
                    return StartChduID;
                case EMessageType.AuthData:
                    return AutentificationID;
                case EMessageType.IdentityData:
                    return IdentificationID;
                case EMessageType.FinancialStatement:
                    return LastFinancialStatement;
                case EMessageType.TurnsFinancialStatement:
                    return LastTurnsFinancialStatement;
                case EMessageType.SendLogo:
                    return Logo;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Copies field by field. Every field is a value type, an enum or a string, so the copy and
        /// the original share nothing that can change.
        /// </summary>
        internal MessageStamp CloneStamp()
        {
            return (this.MemberwiseClone() as MessageStamp);
        }

        /// <summary>
        /// Short text form with the stored hash as it is; nothing is signed again here.
        /// </summary>
        public byte[] ToBytes()
        {
            return System.Text.Encoding.UTF8.GetBytes(GetMessageString(true, false));
        }

        /// <summary>
        /// Null writes the short text form and leaves the type and hash alone. Otherwise this stamp
        /// is switched to the requested type before hashing, because GetStampDefaultString picks
        /// its layout by that type. The new hash and type stay on this instance. XML goes through
        /// the GetObjectBytes extension; any other type is written as short text.
        /// </summary>
        internal byte[] SerializeAs(EMessageStampType? stampType)
        {
            if (!stampType.HasValue)
                return ToBytes();

            SetStampType(stampType.Value);
            HashCode = CalculateHash();

            switch (stampType.Value)
            {
                case EMessageStampType.Xml:
                    return this.GetObjectBytes();
                default:
                    return System.Text.Encoding.UTF8.GetBytes(GetMessageString(true, false));
            }
        }
    }
}
