/*
 * Drives the eKasa cash-register flow over state shared by all instances: static settings, one
 * CHDU driver and a cached copy of the identity data. Initialize must run first, because the other
 * calls use the driver without checking it. A document goes from Send through the licence check to
 * Register, which numbers, signs and sends it. Store then fills the stamp totals, renders the
 * HTML, writes the CHDU message and prints. A document without a UID is stored under an offline
 * type. SendUnsent later resends it and writes an online message whose RepairBlock points back to
 * it, which is how UnsentMessages tells the two apart.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using PrireTia.CHDU;
using PrireTia.Print;
using PrireTia.WebClient;

namespace PrireTia
{
    /// <summary>
    /// The eKasa engine: the CHDU, the key store and identity data kept in it, the registration
    /// of documents with the eKasa server and their printing through the templates.
    /// </summary>
    public class PrireTia
    {
        public const string CHECKSUMS_SETTINGS = "sys.checksums.xml";
        public const string PRINT_SETTINGS = "sys.settings.xml";
        public const string VALIDATE_XML = "sys.validate.xml";
        /// <summary>The application setting that names the eKasa server's address.</summary>
        public const string SERVICE_URL_SETTING = "PrireTia.ServiceUrl";

        /// <summary>
        /// This is replaced by each Initialize call, even one that later fails. Every instance
        /// reads the same static object.
        /// </summary>
        public static Settings Settings = new Settings();
        /// <summary>
        /// Initialize closes and replaces this driver. Before the first Initialize it is null, and
        /// calls that use it fail. Methods that catch exceptions turn that failure into an error
        /// result.
        /// </summary>
        public static ChduDriver ChduDriver;
        /// <summary>
        /// This is a cache. GetIdentityData fills it on first use, and Initialize and
        /// SetIdentityData clear it so that the next read comes from the CHDU.
        /// </summary>
        public static IdentityData IdentityData;
        public static bool DisableSecureTemplates;
        public static bool HasSecretWriten;

        public delegate void TraceEventHandler(TraceEventPars pars);
        /// <summary>
        /// Tracing uses ?.Invoke, so with no subscriber the trace calls do nothing.
        /// </summary>
        public static event TraceEventHandler TraceEvent;

        public enum TraceEventType { Error = 1, Warning, Info, Verbose }

        public class TraceEventPars
        {
            public string Message { get; set; }
            public TraceEventType EventType { get; set; }
            public Exception Exception { get; set; }
        }

        /// <summary>
        /// A new GUID, 32 hex digits in "N" format, is made for each instance. ToString returns it,
        /// and SendUnsent passes it to SendForgottenMessage.
        /// </summary>
        private readonly string apiKey = Guid.NewGuid().ToString("N");
        private PrireTiaPrint print = new PrireTiaPrint();
        /// <summary>The printer last printed to, which the cash drawer hangs on.</summary>
        private string lastPrinter;

        public PrireTia()
        {
        }

        public override string ToString()
        {
            return apiKey;
        }

        public static void TraceInfo(string message)
        {
            TraceEvent?.Invoke(new TraceEventPars { Message = message, EventType = TraceEventType.Info });
        }

        public static void TraceError(string message, Exception e)
        {
            TraceEvent?.Invoke(new TraceEventPars { Message = message, EventType = TraceEventType.Error, Exception = e });
        }

        /// <summary>The eKasa server: the application's setting where there is one, else the server's own address.</summary>
        public static string GetServiceUrl()
        {
            // The AppSettings indexer returns null for a missing key, so the built-in server
            // address applies whenever the setting is absent.
            return ConfigurationManager.AppSettings[SERVICE_URL_SETTING] ?? MessageConstants.EKASA_URL;
        }

        #region session
        /// <summary>
        /// The old driver is closed before the new one opens, so two drivers never hold the CHDU at
        /// the same time. Templates load after the driver opens. Clearing IdentityData last makes
        /// the next GetIdentityData read from the newly opened CHDU. Any failure is traced and
        /// returned in the result, not thrown.
        /// </summary>
        public PrireTiaInitResult Initialize(Settings settings)
        {
            var result = new PrireTiaInitResult { OK = true };
            Settings = settings;
            try
            {
                if (ChduDriver != null)
                    ChduDriver.Close();
                ChduDriver = new ChduDriver(settings.ChduSettings);
                ChduDriver.Open();
                print.LoadDefintions(settings.PrintTemplatesPath);
                IdentityData = null;
            }
            catch (Exception e)
            {
                TraceError(e.Message, e);
                result.SetError(e);
            }
            return result;
        }

        public string GetPrireTiaVersion()
        {
            return MessageConstants.PPEKK_VERSION;
        }

        public PrireTiaStatusResult GetStatus()
        {
            // Fields are filled in order, so on an exception the fields set so far stay and OK
            // becomes false. IsConnectedChdu becomes true only after the stored info has been
            // read. WriteAU and WriteIU simply mirror the Exists flags, and WriteSU depends on the
            // stored StartChduID not being -1.
            var status = new PrireTiaStatusResult { OK = true };
            try
            {
                status.ChduPortName = Settings.ChduSettings?.PortName;
                ChduStoredInfo info = GetChduStoredInfo();
                status.IsConnectedChdu = true;
                status.ChduId = ChduDriver.GetSerialNumber();
                status.ChduExtSN = info.ExternalSerialNumber;
                status.ChduVersion = info.Version;
                status.ChduBlocks = ChduDriver.GetUsedBlockCount();
                status.RegisterKey = info.RegisterKey;
                status.LastReceiptDate = info.LastReceiptDate;
                status.ExistsAU = LastMessage(EMessageType.AuthData) != null;
                status.ExistsIU = LastMessage(EMessageType.IdentityData) != null;
                status.WriteAU = status.ExistsAU;
                if (status.ExistsAU)
                    status.ExpirationDate = KeyStoreExpiration();
                status.WriteIU = status.ExistsIU;
                status.WriteSU = info.StartChduID != -1;
                // GetIdentityData(false) uses the cache when it is already filled, so identity
                // data stored since the cache was filled without clearing it does not show here.
                IdentityData id = status.ExistsIU ? GetIdentityData(false) : null;
                if (id != null)
                {
                    status.DIC = id.getDic();
                    status.DKP = id.getCashRegisterCode();
                }
            }
            catch (Exception e)
            {
                status.SetError(e);
            }
            return status;
        }
        #endregion

        #region authentication and identity data
        /// <summary>The key store (authentication data) kept in the CHDU, opened with its password.</summary>
        public PrireTiaKeyStore GetKeyStore(string password, bool quiet)
        {
            // With quiet set, missing authentication data gives null instead of MissingAuthData. A
            // wrong password can still make LoadFromXml fail.
            ChduMessage message = LastMessage(EMessageType.AuthData);
            if (message == null)
            {
                if (quiet)
                    return null;
                throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.MissingAuthData, "Missing authentication data.");
            }
            return PrireTiaKeyStore.LoadFromXml(message.Request, password);
        }

        /// <summary>When the stored key store expires, as the session's password opens it; MinValue where it doesn't.</summary>
        private DateTime KeyStoreExpiration()
        {
            try
            {
                // A null key store and any PrireTiaException both give MinValue. Other exceptions
                // go on to GetStatus, which turns them into an error result.
                return GetKeyStore(Settings.KeyStorePassword, true)?.ExpirationDate ?? DateTime.MinValue;
            }
            catch (PrireTiaException)
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>Stores the authentication data; the first that a CHDU gets starts it (its StartCHDU message, the opening of its first day).</summary>
        public PrireTiaInitResult SetAuthData(string xml, string password)
        {
            // StoreData parses the key store with the password before anything is written, so data
            // that does not parse is never stored. A StartCHDU message, holding only a stamp, is
            // written only while the CHDU has none. As a result, only the first successful
            // authentication data starts the CHDU.
            PrireTiaInitResult result = StoreData(EMessageType.AuthData, xml, () => PrireTiaKeyStore.LoadFromXml(xml, password));
            if (result.OK && LastMessage(EMessageType.StartCHDU) == null)
                ChduDriver.WriteMessage(new ChduMessage { Stamp = ChduDriver.CreateMessageStamp() }, EMessageType.StartCHDU);
            return result;
        }

        /// <summary>Replaces the authentication data: the new key store must open with its password.</summary>
        public PrireTiaInitResult ResetAuthData(string xml, string password)
        {
            // This runs exactly the same path as SetAuthData. Because a StartCHDU message already
            // exists, only the new authentication data is written.
            return SetAuthData(xml, password);
        }

        public PrireTiaInitResult SetIdentityData(string xml)
        {
            PrireTiaInitResult result = StoreData(EMessageType.IdentityData, xml, () => new IdentityData(xml));
            // The cache is cleared even when storing failed, so the next read comes from whatever
            // the CHDU now holds.
            IdentityData = null;
            return result;
        }

        /// <summary>
        /// The check runs before the write, so nothing reaches the CHDU unless it passes. A null
        /// result raises InputParseError with the message type's name as its text. Exceptions from
        /// the check itself, such as a wrong password, are caught as well and end in SetError.
        /// </summary>
        private PrireTiaInitResult StoreData(EMessageType type, string xml, Func<object> check)
        {
            var result = new PrireTiaInitResult { OK = true };
            try
            {
                if (check() == null)
                    throw new PrireTiaException((int)PrireTiaErrorCode.WebClient.InputParseError, type.ToString());
                ChduDriver.WriteMessage(new ChduMessage { Request = xml, Stamp = ChduDriver.CreateMessageStamp() }, type);
            }
            catch (Exception e)
            {
                result.SetError(e);
            }
            return result;
        }

        public IdentityData GetIdentityData(bool reload)
        {
            // With reload set to false, a filled cache is returned without reading the CHDU. With
            // no stored identity data this throws MissingIdentityData, which callers like Render
            // pass on.
            if (IdentityData == null || reload)
            {
                ChduMessage message = LastMessage(EMessageType.IdentityData);
                if (message == null)
                    throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.MissingIdentityData, "Missing identity data.");
                IdentityData = new IdentityData(message.Request);
            }
            return IdentityData;
        }
        #endregion

        #region licence
        /// <summary>
        /// The licence the CHDU's stamp record carries: a date it runs to, or "#n" documents left.
        /// With none, the key is asked for through the settings and written to the CHDU, whose
        /// record then carries the licence it grants.
        /// </summary>
        internal void CheckLicense(MessageStamp stamp)
        {
            // With no licence in the stamp, the host is asked for a key. A returned key is written
            // as a service message, and a fresh stamp is read to see the licence it grants; if
            // that is still empty, UndefinedLicense is thrown. The licence is either "#n" or a
            // date. "#12" passes, while "#0" or "#x" fail because StringToLong falls back to 0.
            // "31.12.2030" is still valid on that day, since only a date before today counts as
            // expired. A date that does not parse counts as expired.
            string license = stamp.License;
            if (string.IsNullOrEmpty(license))
            {
                string key = Settings.GetParamValue?.Invoke(SettingParamNames.LicenseKey, new LicenseKeySettings
                {
                    ChduId = ChduDriver.GetSerialNumber(),
                    Dkp = Settings.DKP,
                    Dic = IdentityData?.getDic(),
                    RegisterKey = GetChduStoredInfo().RegisterKey,
                }) as string;
                if (!string.IsNullOrEmpty(key))
                    AktivaciaLicencie(key);
                license = ChduDriver.CreateMessageStamp().License;
                if (string.IsNullOrEmpty(license))
                    throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.UndefinedLicense, "Undefined licence.");
            }
            DateTime until;
            bool expired = license.StartsWith("#")
                ? license.Substring(1).StringToLong(0) <= 0
                : !DateTime.TryParseExact(license, "dd.MM.yyyy", null, System.Globalization.DateTimeStyles.None, out until) || until < DateTime.Today;
            if (expired)
                throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.LicenseExpired, "Licence expired: " + license);
        }

        public ChduResultWriteBlock AktivaciaLicencie(string licenseKey)
        {
            // The licence key is sent as the text of a service message with the type and user code
            // given here.
            return ChduDriver.WriteServiceMessage(new ServiceMessage { Message = licenseKey, Type = (int)EServiceMessage._0_NONE, UserCode = -1 });
        }

        public ChduResultWriteBlock NastavVynimku48(Vynimka48Message message)
        {
            return ChduDriver.WriteCorrectMessage(message, false);
        }
        #endregion

        #region registration
        public PrireTiaSendResult SendReceipt(PrireTiaSendRequest request)
        {
            return Send(request, EMessageType._0A, EMessageType._0C);
        }

        public PrireTiaSendResult SendLocation(PrireTiaSendRequest request)
        {
            return Send(request, EMessageType._0F, EMessageType._11);
        }

        /// <summary>
        /// The licence is checked with a fresh stamp before the XML is parsed or anything is sent.
        /// Every exception, including a failed licence check, becomes a send result through Failed,
        /// so callers never see a throw.
        /// </summary>
        private PrireTiaSendResult Send(PrireTiaSendRequest request, EMessageType online, EMessageType offline)
        {
            try
            {
                CheckLicense(ChduDriver.CreateMessageStamp());
                return Register(new DataMessage(request.DataXml), online, offline, request.Print, request.Printer);
            }
            catch (Exception e)
            {
                return Failed(e);
            }
        }

        private static PrireTiaSendResult Failed(Exception e)
        {
            TraceError(e.Message, e);
            return new PrireTiaSendResult
            {
                ErrorCode = e is PrireTiaException ? ((PrireTiaException)e).ErrorCode : (int)PrireTiaErrorCode.SendReceipt.UndefinedException,
                ErrorMessage = e.Message,
            };
        }

        /// <summary>
        /// A document's way through: its number and time, PKP and OKP from the key store, the
        /// eKasa server (UID, or offline), the stamp and the CHDU write, the print.
        /// </summary>
        internal PrireTiaSendResult Register(DataMessage message, EMessageType online, EMessageType offline, PrireTiaPrintOptions print, string printer)
        {
            // Location messages (SpravaHlaseniaPolohy) get no receipt number. Other documents take
            // the stamp's last number plus one, for example 41 gives 42. That number is set before
            // sending, so a document that ends up offline keeps it. A createDate that was supplied
            // is kept, and an empty one is set to the current time. createXml runs on the filled
            // message before it is sent.
            MessageStamp stamp = ChduDriver.CreateMessageStamp();
            IdentityData id = GetIdentityData(false);
            PrireTiaKeyStore keyStore = GetKeyStore(Settings.KeyStorePassword, false);
            if (!message.SpravaHlaseniaPolohy)
            {
                int number = stamp.LastReceiptNumber + 1;
                message.receiptNumber = number.ToString();
                stamp.SetReceiptNumber(message.receiptNumber, DateTime.Now, true);
            }
            message.dic = id.getDic();
            message.cashRegisterCode = id.getCashRegisterCode();
            if (string.IsNullOrEmpty(message.createDate))
                message.createDate = MessageUtils.getDatetimeAsNormalizedString(DateTime.Now);

            var creator = new MessageCreator();
            creator.setKeyStore(keyStore);
            creator.createXml(message);
            // The answer is used without a null check. When the server returns no message, the
            // receipt id is null and the document is stored under the offline type.
            PrireTiaWebClientResponse answer = new PrireTiaWebClient(keyStore).SendMessage(message, Settings.FsServiceTimeout, ChduDriver);
            message.receiptId = answer.ResponseMessage?.getReceiptId();
            return Store(message, stamp, string.IsNullOrEmpty(message.receiptId) ? offline : online, answer, print, printer);
        }

        private PrireTiaSendResult Store(DataMessage message, MessageStamp stamp, EMessageType type, PrireTiaWebClientResponse answer, PrireTiaPrintOptions print, string printer)
        {
            // An empty amount counts as 0. Without any payments, the whole amount goes to slot 1.
            // Each payment adds to slot Key - 1, so repeated indexes add up, and an index outside
            // 1 to 5 throws and ends in Failed. For example, amount 10 with payments 1:5 and 3:5
            // gives P1 = 5 and P3 = 5.
            decimal amount = string.IsNullOrEmpty(message.amount) ? 0 : MessageUtils.getDecimalFromString(message.amount);
            stamp.SetReceiptType(ReceiptType(message));
            stamp.Amount = amount;
            var paid = new decimal[5];
            if (message.payments.Count == 0)
                paid[0] = amount;
            foreach (var payment in message.payments)
                paid[payment.Key - 1] += payment.Value;
            stamp.Vydavok = string.IsNullOrEmpty(message.change) ? 0 : MessageUtils.getDecimalFromString(message.change);
            stamp.Amount_P1 = paid[0]; stamp.Amount_P2 = paid[1]; stamp.Amount_P3 = paid[2]; stamp.Amount_P4 = paid[3]; stamp.Amount_P5 = paid[4];
            // Only slot 1's running total has the change taken off. For example, 20 paid with
            // change 5 adds 15 to Total_P1. The other slots add their full payment.
            stamp.Total_P1 += paid[0] - stamp.Vydavok;
            stamp.Total_P2 += paid[1];
            stamp.Total_P3 += paid[2];
            stamp.Total_P4 += paid[3];
            stamp.Total_P5 += paid[4];
            stamp.ExternalId = message.customerId ?? string.Empty;
            stamp.ErrorCode = answer == null ? 0 : answer.ErrorType;
            // The rendered HTML is stored with the message as PrintMessage. The write happens
            // before printing, so a printer error, which goes to Failed, still leaves the document
            // in the CHDU.
            string html = Render(message, false);
            ChduResultWriteBlock written = ChduDriver.WriteMessage(new ChduMessage
            {
                Request = message.ToXml(),
                Response = answer?.ResponseMessage?.getBody(),
                PrintMessage = html,
                Stamp = stamp,
            }, type);
            Output(html, print, printer);
            // HTML is returned only for ToHTML or All. A network error is reported as error 0,
            // because the document is then simply offline. OfflineCount scans the whole CHDU
            // again.
            return new PrireTiaSendResult
            {
                ReceiptId = message.receiptId,
                ReceiptNumber = message.receiptNumber,
                OKP = message.okp,
                QRCode = message.createQrCode(),
                HTML = print == PrireTiaPrintOptions.ToHTML || print == PrireTiaPrintOptions.All ? html : null,
                BlockId = written.StartBlockID,
                UniqueBlockIdentifier = written.UniqueBlockIdentifier,
                OfflineCount = GetUnsentMessages().Length,
                ErrorCode = answer != null && answer.ErrorType != 0 && answer.ErrorType != (int)PrireTiaErrorCode.WebClient.NetworkError ? answer.ErrorType : 0,
                ErrorMessage = answer?.Message,
            };
        }

        /// <summary>The stamp's document type, from the eKasa code of the document (PD, ND, VK, VY, UF) or its kind.</summary>
        private static EReceiptType ReceiptType(DataMessage message)
        {
            if (message.SpravaHlaseniaPolohy)
                return EReceiptType.Poloha;
            switch (message.receiptType)
            {
                case "PD": return EReceiptType.PokladnicnyDoklad;
                case "ND": return EReceiptType.NeplatnyDoklad;
                case "VK": return EReceiptType.Vklad;
                case "VY": return EReceiptType.Vyber;
                case "UF": return EReceiptType.UhradaFaktury;
                default: return EReceiptType.Nedefinovany;
            }
        }

        /// <summary>The documents kept offline (with their OKP only) that no later message registered.</summary>
        public DataMessage[] GetUnsentMessages()
        {
            // Each stored offline message is rebuilt into a DataMessage from its request,
            // response, print and stamp.
            return UnsentMessages().Select(m => DataMessage.GetDataMessage(m.Request, m.Response, m.PrintMessage, m.Stamp)).ToArray();
        }

        /// <summary>
        /// One pass splits the messages into online and offline ones. Each online message marks its
        /// stamp's RepairBlock as sent, and only offline messages whose start block no online
        /// message names are kept. For example, offline block 120 is dropped once an online message
        /// with RepairBlock 120 exists.
        /// </summary>
        private List<ChduMessage> UnsentMessages()
        {
            var sent = new HashSet<long>();
            var unsent = new List<ChduMessage>();
            foreach (ChduMessage message in GetChduMessages(new ChduFilterMessages { MessageTypes = new[] { EMessageType._0C, EMessageType._11, EMessageType._0A, EMessageType._0F } }))
            {
                EMessageType type = message.StartBlockIndex.MessageType;
                if (type == EMessageType._0A || type == EMessageType._0F)
                    sent.Add(message.Stamp.RepairBlock);
                else
                    unsent.Add(message);
            }
            return unsent.Where(m => !sent.Contains(m.StartBlockID)).ToList();
        }

        /// <summary>
        /// A PocetOdosl of 0 or less sends all unsent documents. Otherwise sending stops once that
        /// many results exist, and failed sends count toward the limit too.
        /// </summary>
        public PrireTiaSendResult[] SendUnsent(PrireTiaSendUnsentRequest request)
        {
            var results = new List<PrireTiaSendResult>();
            foreach (ChduMessage message in UnsentMessages())
            {
                if (request.PocetOdosl > 0 && results.Count >= request.PocetOdosl)
                    break;
                results.Add(SendForgottenMessage(message, apiKey));
            }
            return results.ToArray();
        }

        /// <summary>Sends a document kept offline again; registered, it is written anew with its UID and the block it repairs.</summary>
        public PrireTiaSendResult SendForgottenMessage(ChduMessage chduMessage, string key)
        {
            try
            {
                // The stored message is sent again exactly as it was stored. A receipt number or
                // OKP is not made anew here.
                DataMessage message = DataMessage.GetDataMessage(chduMessage.Request, chduMessage.Response, chduMessage.PrintMessage, chduMessage.Stamp);
                PrireTiaKeyStore keyStore = GetKeyStore(Settings.KeyStorePassword, false);
                PrireTiaWebClientResponse answer = new PrireTiaWebClient(keyStore).SendMessage(message, Settings.FsServiceTimeout, ChduDriver);
                message.receiptId = answer.ResponseMessage?.getReceiptId();
                // With no UID nothing is written, so the document stays unsent and is tried again
                // on the next run.
                if (string.IsNullOrEmpty(message.receiptId))
                    return new PrireTiaSendResult { ErrorCode = answer.ErrorType, ErrorMessage = answer.Message, OKP = message.okp, BlockId = chduMessage.StartBlockID };
                // The new online message takes a fresh stamp whose RepairBlock is the offline
                // block. It is written without a print, and nothing is printed.
                MessageStamp stamp = ChduDriver.CreateMessageStamp();
                stamp.RepairBlock = chduMessage.StartBlockID;
                EMessageType online = message.SpravaHlaseniaPolohy ? EMessageType._0F : EMessageType._0A;
                ChduResultWriteBlock written = ChduDriver.WriteMessage(new ChduMessage { Request = message.ToXml(), Response = answer.ResponseMessage.getBody(), Stamp = stamp }, online);
                return new PrireTiaSendResult { ReceiptId = message.receiptId, ReceiptNumber = message.receiptNumber, OKP = message.okp, BlockId = written.StartBlockID, UniqueBlockIdentifier = written.UniqueBlockIdentifier };
            }
            catch (Exception e)
            {
                return Failed(e);
            }
        }
        #endregion

        #region CHDU queries
        /// <summary>The last message of the types, or null where the CHDU holds none.</summary>
        private static ChduMessage LastMessage(params EMessageType[] types)
        {
            try
            {
                return ChduDriver.ReadLastMessage(types);
            }
            catch (PrireTiaException e) when (e.ErrorCode == (int)PrireTiaErrorCode.Chdu.MissingMessage)
            {
                return null;
            }
        }

        public ChduStoredInfo GetChduStoredInfo()
        {
            return ChduDriver.GetChduStoredInfo();
        }

        /// <summary>
        /// Unlike the private LastMessage, this throws when the CHDU holds no such message.
        /// </summary>
        public ChduMessage GetLastMessage(EMessageType[] types)
        {
            return ChduDriver.ReadLastMessage(types);
        }

        public ChduMessage GetLastMessage(EMessageType[] types, EReadMessageMode mode)
        {
            return ChduDriver.ReadLastMessage(types, mode);
        }

        public string GetLastMessageRequest(EMessageType[] types)
        {
            return LastMessage(types)?.Request;
        }

        public ChduMessage GetMessage(long blockId)
        {
            return ChduDriver.ReadMessage(blockId);
        }

        /// <summary>The messages in the CHDU that the filter takes: their types, block range and dates.</summary>
        public List<ChduMessage> GetChduMessages(ChduFilterMessages filter)
        {
            var messages = new List<ChduMessage>();
            long used = ChduDriver.GetUsedBlockCount();
            for (long id = Math.Max(filter.StartBlockId, 0); id < used && (filter.EndBlockId <= 0 || id <= filter.EndBlockId); id++)
            {
                ChduBlockIndex index = ChduDriver.ReadBlockIndex(id);
                if (index.BlockNumber != 1 || (filter.MessageTypes != null && !filter.MessageTypes.Contains(index.MessageType)))
                    continue;
                ChduMessage message = ChduDriver.ReadMessage(id);
                DateTime date = message.Stamp == null ? DateTime.MinValue : message.Stamp.Date;
                if ((filter.StartDate != DateTime.MinValue && date < filter.StartDate) || (filter.EndDate != DateTime.MinValue && date > filter.EndDate))
                    continue;
                messages.Add(message);
                id += message.BlockCount - 1;
            }
            return messages;
        }
        #endregion

        #region printing
        public PrintSettings GetPrintSettings() { return print.Definitions.Settings; }
        public PrintSettings.PaymentDefs GetPayments() { return print.Definitions.Settings.Payments; }
        public PrintSettings.MailingDefs GetMailingDefinitions() { return print.Definitions.Settings.Mailings; }

        /// <summary>
        /// With initialize set, the templates are loaded again from the session's path. Otherwise
        /// the loaded definitions reload themselves, with or without checksums.
        /// </summary>
        public void ReloadPrintDefinitions(bool initialize, bool calculateChecksum)
        {
            if (initialize)
                print.LoadDefintions(Settings.PrintTemplatesPath);
            else
                print.Definitions.Reload(calculateChecksum);
        }

        /// <summary>
        /// Identity data must exist, because GetIdentityData throws MissingIdentityData otherwise.
        /// The fifth argument is always true here.
        /// </summary>
        private string Render(DataMessage message, bool copy)
        {
            IdentityData id = GetIdentityData(false);
            return print.GenerateHTML(message, print.Definitions.Settings, id, copy, true);
        }

        /// <summary>Sends a rendered document to the printer. With no printer device here, the printer's name is a file that gets what it would print.</summary>
        private void Output(string html, PrireTiaPrintOptions options, string printer)
        {
            // Output returns without error when the options exclude the printer, no printer is
            // named, or there is no HTML. The status callback runs before lastPrinter changes or
            // any byte is written. FileMode.Append creates the file when it does not exist.
            if ((options != PrireTiaPrintOptions.ToPrinter && options != PrireTiaPrintOptions.All) || string.IsNullOrEmpty(printer) || html == null)
                return;
            if (Settings.CheckPrinterStatus != null)
            {
                var status = new CheckPrinterStatusEventArgs(printer);
                Settings.CheckPrinterStatus(this, status);
                if (!status.IsReady)
                    throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.NoPrinterReady, status.Message);
            }
            lastPrinter = printer;
            // The HTML is first fixed and then its controls are replaced. The text is encoded with
            // the encoding from the print settings, so it must be representable in that code page.
            string text = print.ReplaceControls(print.FixHTML(html));
            using (var file = new FileStream(printer, FileMode.Append))
            {
                byte[] data = print.Definitions.Settings.Encoding.GetBytes(text);
                file.Write(data, 0, data.Length);
            }
        }

        private PrireTiaPrintResult Copy(ChduMessage chduMessage, PrireTiaPrintOptions options, string printer)
        {
            var result = new PrireTiaPrintResult { OK = true };
            try
            {
                if (chduMessage == null || string.IsNullOrEmpty(chduMessage.Request))
                    throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.InvalidMessageForPrintCopy, "No document to copy.");
                string html = Render(DataMessage.GetDataMessage(chduMessage.Request, chduMessage.Response, chduMessage.PrintMessage, chduMessage.Stamp), true);
                Output(html, options, printer);
                result.HTML = html;
            }
            catch (Exception e)
            {
                result.SetError(e);
            }
            return result;
        }

        public PrireTiaPrintResult PrintCopy(long blockId, PrireTiaPrintOptions options, string printer)
        {
            // A negative block id gives no message, which Copy reports as
            // InvalidMessageForPrintCopy.
            return Copy(blockId < 0 ? null : ChduDriver.ReadMessage(blockId), options, printer);
        }

        /// <summary>The copy of the document a unique block identifier (serial number~block) names.</summary>
        public PrireTiaPrintResult PrintCopy(string uniqueBlockIdentifier, PrireTiaPrintOptions options, string printer)
        {
            // Only an identifier with exactly two parts is used. Its second part becomes the block
            // id, and a non-numeric part falls back to -1.
            string[] parts = (uniqueBlockIdentifier ?? string.Empty).Split(MessageStamp.TOKEN_SEPARATOR);
            return PrintCopy(parts.Length == 2 ? parts[1].StringToLong(-1) : -1, options, printer);
        }

        /// <summary>The copy of the receipt with that number in that month.</summary>
        public PrireTiaPrintResult PrintCopy(int receiptNumber, int year, int month, PrireTiaPrintOptions options, string printer)
        {
            // The month is matched by the stamp's date. When several documents match, the last one
            // in the CHDU wins.
            return Copy(FindDocument(m => m.Stamp.ReceiptNumber == receiptNumber && m.Stamp.Date.Year == year && m.Stamp.Date.Month == month), options, printer);
        }

        public PrireTiaPrintResult PrintCopyExternalId(string externalId, PrireTiaPrintOptions options, string printer)
        {
            return Copy(FindDocument(m => m.Stamp.CompareExternalId(externalId)), options, printer);
        }

        /// <summary>
        /// The whole CHDU is read, and messages without a stamp are skipped before the match is
        /// tried.
        /// </summary>
        private ChduMessage FindDocument(Func<ChduMessage, bool> match)
        {
            return GetChduMessages(new ChduFilterMessages { MessageTypes = new[] { EMessageType._0A, EMessageType._0C, EMessageType._0B_INVOICE, EMessageType._0D_CREDIT_NOTE } })
                .LastOrDefault(m => m.Stamp != null && match(m));
        }

        /// <summary>
        /// This only prints. Nothing is stored in the CHDU.
        /// </summary>
        public void PrintPlainText(string text, bool replaceControls, string printer)
        {
            Output(replaceControls ? print.ReplaceControls(text) : text, PrireTiaPrintOptions.ToPrinter, printer);
        }

        public string PrintPlainTextTemplated(string text, PrireTiaPrintOptions options, string printer)
        {
            return PrintTextTemplated(text, options, EMessageType.NonFiscalPrint, printer);
        }

        /// <summary>A text printed in the document frame of the templates (header and footer), kept in the CHDU as a message of its type.</summary>
        public string PrintTextTemplated(string text, PrireTiaPrintOptions options, EMessageType type, string printer)
        {
            // The text becomes a single inline-text item in the header and footer frame. The
            // message is stored under the given type before it is printed, and the HTML is
            // returned whatever the options are.
            var message = new DataMessage { receiptType = EETReceiptType.ReceiptFormatedText, createDate = MessageUtils.getDatetimeAsNormalizedString(DateTime.Now) };
            message.items.Add(new ReceiptItem { itemType = EETReceiptType.InlineText, name = text });
            string html = Render(message, false);
            ChduDriver.WriteMessage(new ChduMessage { Request = message.ToXml(), PrintMessage = html, Stamp = ChduDriver.CreateMessageStamp() }, type);
            Output(html, options, printer);
            return html;
        }

        public string PrintTextSpecial(string definition, PrintParams printParams, object headerData, object footerData, object[] items, PrireTiaPrintOptions options, EMessageType type, string printer)
        {
            // An unknown definition throws DefinitionNotExist to the caller. The result is printed
            // but not stored in the CHDU.
            if (!print.Definitions.ContainsKey(definition))
                throw new PrireTiaException((int)PrireTiaErrorCode.PrintEngine.DefinitionNotExist, definition);
            string html = print.GenerateHTML(print.Definitions[definition], print.Definitions.Settings, GetIdentityData(false), printParams, headerData, items, footerData, true);
            Output(html, options, printer);
            return html;
        }

        /// <summary>
        /// Each copy's result is ignored, so a failure on one document does not stop the others.
        /// </summary>
        public void PrintUnsent(string printer)
        {
            foreach (ChduMessage message in UnsentMessages())
                Copy(message, PrireTiaPrintOptions.ToPrinter, printer);
        }

        /// <summary>Fills %name% variables of a text from the print parameters and the document.</summary>
        public string ReplaceVariables(string text, string defaultValue, PrintParams values, DataMessage message)
        {
            // Print parameters are applied first, so they take precedence over document fields
            // with the same name. After them come every non-constant string field of DataMessage.
            // For example, %dic% becomes message.dic.
            if (string.IsNullOrEmpty(text))
                return defaultValue;
            if (values != null)
                foreach (var pair in values)
                    text = text.Replace("%" + pair.Key + "%", pair.Value);
            if (message != null)
                foreach (var field in typeof(DataMessage).GetFields().Where(f => f.FieldType == typeof(string) && !f.IsLiteral))
                    text = text.Replace("%" + field.Name + "%", (string)field.GetValue(message));
            return text;
        }

        /// <summary>Opens the cash drawer: its command, as the print settings define it, goes to the printer.</summary>
        public PrireTiaOpenCashDrawerResult OpenCashDrawer(ECashDrawerMode mode)
        {
            var result = new PrireTiaOpenCashDrawerResult { OK = true };
            try
            {
                PrintSettings settings = print.Definitions.Settings;
                // Mode A means the drawer mode from the print settings. The chosen mode's name
                // then selects the node whose start tag, with its controls replaced, is sent to
                // lastPrinter. If nothing has been printed yet, lastPrinter is null, Output
                // returns without printing, and the result stays OK.
                string name = mode == ECashDrawerMode.A ? settings.ECashDrawerMode.ToString() : mode.ToString();
                PrintSettings.NodeDef node;
                if (!settings.NodeDefs.TryGetValue(name, out node))
                    throw new PrireTiaException((int)PrireTiaErrorCode.PrintEngine.ItemDefinitionNotExists, name);
                PrintPlainText(node.StartTagName, true, lastPrinter);
            }
            catch (Exception e)
            {
                result.SetError(e);
            }
            return result;
        }
        #endregion
    }
}
