/*
 * Receipt lookup, status reporting and maintenance operations of the API over the PrireTia driver
 * and its CHDU store. Lookups walk the CHDU backwards from the newest used block, stepping over
 * multi-block messages by the block count in each block index, and FindMessage picks the search by
 * which request fields are set. Offline repairs are gated in order: CheckClock must pass,
 * GetDamagedOfflineReceipt must return the latest stored message of a fixed set of types, and its
 * block id must equal the caller's, before a rewritten copy is stored under a remapped message
 * type and optionally sent. Other methods read status, write service or correction messages, and
 * swap the CHDU after checking the supplied IU and AU data. State shared across methods includes
 * prireTia, restSettings, TimeToleranceSeconds and the driver from GetChduDriver.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using PrireTia;
using PrireTia.CHDU;
using PrireTia.WebClient;

using PrireTiaAPI.Common;

namespace PrireTiaAPI
{
    public partial class PrireTiaAPI
    {
        /// <summary>
        /// Searches newest to oldest for a stamped message with the given external id, reading full
        /// block data only for index entries that are stamp messages of an allowed type. It returns
        /// the message read from the matching block, or null when the scan passes the lower date
        /// bound or reaches StartChduID. Example: with 100 used blocks the scan starts at block 99,
        /// and if that index has BlockNumber 3 the next block examined is 96.
        /// </summary>
        private ChduMessage FindMessageByExternalId(ChduDriver cd, string externalId, EMessageType[] messageTypes, DateTime europeanDateTimeFrom, DateTime europeanDateTimeTo)
        {
            // The last used block is the newest, so counting down visits messages from latest to
            // earliest.
            long blockIndex = cd.GetUsedBlockCount() - 1;
            ChduStoredInfo dataInfo = cd.GetChduStoredInfo();
            // DateTime.MaxValue means no upper bound; any other value lets FindBlockByDate choose
            // the starting block from both bounds.
            if (europeanDateTimeTo != DateTime.MaxValue)
                blockIndex = FindBlockByDate(cd, europeanDateTimeFrom, europeanDateTimeTo);
            // The comparison is strict, so the block at StartChduID itself is never examined.
            while (blockIndex > dataInfo.StartChduID)
            {
                ChduBlockIndex index = cd.ReadBlockIndex(blockIndex);
                // A null messageTypes array accepts every message type.
                if (index != null && index.IsStampMessage && (messageTypes == null || messageTypes.Contains(index.MessageType)))
                {
                    ChduBlockData data = cd.ReadBlock(blockIndex);
                    if (data != null)
                    {
                        MessageStamp stamp = MessageStamp.CreateMessageStamp(data.Data);
                        if (stamp != null)
                        {
                            // The scan treats stamps as getting older as it goes down, so the
                            // first stamp dated before the lower bound ends the search with null
                            // instead of reading further.
                            if (stamp.Date < europeanDateTimeFrom)
                                return null;
                            if (stamp.CompareExternalId(externalId))
                                return cd.ReadMessage(blockIndex);
                            else
                            {
                                // A BlockNumber of 0 is treated as 1 so the index always moves
                                // down and the loop cannot stall on one block.
                                blockIndex -= (index.BlockNumber == 0 ? 1 : index.BlockNumber);
                                continue;
                            }
                        }
                    }
                }
                // Same stepping rule for blocks that were skipped: jump over the whole message
                // when its block count is known, else move by one.
                if (index != null && index.BlockNumber != 0)
                    blockIndex -= index.BlockNumber;
                else
                    blockIndex--;
            }
            return null;
        }

        /// <summary>
        /// Scans backwards from the newest block, reading each block's data (no index-only
        /// prefilter), and returns the newest _0A or _0B_INVOICE message whose stamp has the given
        /// receipt number and whose LastReceiptDate falls in the given month and year. Returns null
        /// when the scan reaches StartChduID without a match.
        /// </summary>
        private ChduMessage FindMessageByReceiptNumber(ChduDriver cd, int receiptNumber, int year, int month)
        {
            long blockIndex = cd.GetUsedBlockCount() - 1;
            ChduStoredInfo dataInfo = cd.GetChduStoredInfo();
            while (blockIndex > dataInfo.StartChduID)
            {
                ChduBlockData data = cd.ReadBlock(blockIndex);
                if (data.BlockIndex.MessageType == EMessageType._0A || data.BlockIndex.MessageType == EMessageType._0B_INVOICE)
                {
                    MessageStamp stamp = MessageStamp.CreateMessageStamp(data.Data);
                    // The receipt number alone is not enough; year and month of LastReceiptDate
                    // must also match.
                    if (stamp != null && stamp.ReceiptNumber == receiptNumber && stamp.LastReceiptDate.Month == month && stamp.LastReceiptDate.Year == year)
                        return cd.ReadMessage(data.ID);
                }
                // Steps over the whole message using its block count, with 0 treated as 1 so the
                // loop always advances.
                blockIndex -= (data.BlockIndex.BlockNumber == 0 ? 1 : data.BlockIndex.BlockNumber);
            }
            return null;
        }

        /// <summary>
        /// Chooses a lookup by priority: CHDU identifier, then positive BlockId, then external id
        /// within DatumOd..DatumDo for four receipt and invoice types, else receipt number with
        /// year and month. For example, when both ChduIdentifikator and BlockId are set, BlockId is
        /// ignored.
        /// </summary>
        private ChduMessage FindMessage(PrireTiaAPIDokladInfoPars p)
        {
            if (!string.IsNullOrEmpty(p.ChduIdentifikator))
                return GetChduDriver().ReadMessage(p.ChduIdentifikator);
            if (p.BlockId > 0)
                return GetChduDriver().ReadMessage(p.BlockId);
            if (!string.IsNullOrEmpty(p.ExterneId))
                return FindMessageByExternalId(GetChduDriver(), p.ExterneId, new EMessageType[] {  EMessageType._0A,
                                                                                EMessageType._0C,
                                                                                EMessageType._0B_INVOICE,
                                                                                EMessageType._0D_CREDIT_NOTE},
                                                                                p.DatumOd, p.DatumDo);

            // Reached whenever none of the earlier keys is set, so the receipt-number scan runs
            // with whatever CisloDokladu, Rok and Mesiac hold.
            return FindMessageByReceiptNumber(GetChduDriver(), p.CisloDokladu, p.Rok, p.Mesiac);
        }

        /// <summary>
        /// Turns a lookup into a status with three outcomes: found with stamp (OK), found without
        /// stamp (InvalidStoredMessage) or not found (MissingMessage); any exception from the
        /// lookup becomes an error status through the exception constructor.
        /// </summary>
        private PrireTiaAPIDokladInfoStatus GetReceiptInfo(PrireTiaAPIDokladInfoPars data)
        {
            try
            {
                ChduMessage message = FindMessage(data);
                if (message != null)
                {
                    if (message.Stamp != null)
                    {
                        // These stay empty unless the derived DataMessage can be built and
                        // queried.
                        string QRCode = string.Empty;
                        string OKP = string.Empty;
                        string ReceiptId = string.Empty;
                        try
                        {
                            // Failures while deriving the QR code, OKP or receipt id are
                            // swallowed, so the lookup still reports OK with empty values for
                            // them.
                            DataMessage dataMessage = DataMessage.GetDataMessage(message.Request, message.Response, message.PrintMessage, message.Stamp);
                            if (dataMessage != null)
                            {
                                QRCode = dataMessage.createQrCode();
                                OKP = dataMessage.getOkp();
                                ReceiptId = dataMessage.getReceiptId();
                            }
                        }
                        catch (Exception)
                        {
                            //ignored
                        }                        

                        // Header fields come from the stored stamp; UniqueBlockIdentifier is
                        // computed by the message through the driver.
                        return new PrireTiaAPIDokladInfoStatus()
                        {
                            OK = true,
                            ErrorCode = 0,
                            Message = string.Empty,
                            CisloDokladu = message.Stamp.ReceiptNumber,
                            Datum = message.Stamp.Date,
                            ExterneCislo = message.Stamp.ExternalId,
                            HodnotaDokladu = message.Stamp.Amount,
                            Total = message.Stamp.Total,
                            TypDokladu = message.Stamp.ReceiptType,
                            UniqueBlockIdentifier = message.GetUniqueBlockIdentifier(GetChduDriver(), true),
                            QRCode = QRCode,
                            Okp = OKP,
                            ReceiptId = ReceiptId
                        };
                    }
                    else
                    {
                        return new PrireTiaAPIDokladInfoStatus()
                        {
                            OK = false,
                            ErrorCode = (int)PrireTiaErrorCode.Chdu.InvalidStoredMessage,
                            Message = "Doklad nemá hlavičku"
                        };
                    }
                }
                else
                {
                    return new PrireTiaAPIDokladInfoStatus()
                    {
                        OK = false,
                        ErrorCode = (int)PrireTiaErrorCode.Chdu.MissingMessage,
                        Message = "Doklad sa nenašiel"
                    };
                }
            }
            catch (Exception ex)
            {
                return new PrireTiaAPIDokladInfoStatus(ex);
            }
        }

        /// <summary>
        /// In REST mode the request is forwarded unchanged; otherwise drawer type A maps to
        /// _01_SELECT_1, B to _02_SELECT_2 and any other value to the default mode before the
        /// driver opens the drawer.
        /// </summary>
        private OtvorZasuvkuStatus OpenCashDrawer(OtvorZasuvkuPars data)
        {
            if (restSettings != null)
                return (OtvorZasuvkuStatus)PostRestAction(data);

            ECashDrawerMode mode = ECashDrawerMode._00_DEFAULT;
            if (data.Typ == TypZasuvky.A)
                mode = ECashDrawerMode._01_SELECT_1;
            else if (data.Typ == TypZasuvky.B)
                mode = ECashDrawerMode._02_SELECT_2;

            PrireTiaOpenCashDrawerResult openCashResult = prireTia.OpenCashDrawer(mode);
            return new OtvorZasuvkuStatus(openCashResult);
        }

        /// <summary>
        /// In REST mode the status comes from the remote TaxisInfo request; otherwise it is built
        /// from the driver status and extended with the watchdog mode, trace settings, server time
        /// and the cash register id and name.
        /// </summary>
        private TaxisInfoStatus GetTaxisInfo()
        {
            if (restSettings != null)
                return (TaxisInfoStatus)PostRestRequest(null, "TaxisInfo", typeof(TaxisInfoStatus));

            PrireTiaStatusResult status = prireTia.GetStatus();
            TaxisInfoStatus taxisInfoStatus = new TaxisInfoStatus(status);
            taxisInfoStatus.AutoLoginOfflineDocuments = AutoLoginOfflineDocuments;
            // CustomUrl only reports its URL when settings and a non-empty URL exist; any other
            // case falls through to the failed-initialisation text.
            if (GetWatchDogMode() == PrireTiaAPIWatchDogMode.None)
                taxisInfoStatus.WatchDog = "Vypnutý";
            else if (GetWatchDogMode() == PrireTiaAPIWatchDogMode.TaxisUrl)
                taxisInfoStatus.WatchDog = "Systémový";
            else if (GetWatchDogMode() == PrireTiaAPIWatchDogMode.CustomUrl && TaxisSite.WatchDogSvcSettings != null && !string.IsNullOrEmpty(TaxisSite.WatchDogSvcSettings.Url))
                taxisInfoStatus.WatchDog = TaxisSite.WatchDogSvcSettings.Url;
            else
                taxisInfoStatus.WatchDog = "Vypnutý (Zlyhala inicializácia)";

            if (traceWriter == null)
                taxisInfoStatus.Trace = "Vypnutý";
            else
                taxisInfoStatus.Trace = traceWriter.GetFilePath() + " - " + traceWriter.GetTraceLevel();
            // When the last receipt date is within TimeToleranceSeconds of the local clock, local
            // time is reported without a network query. Example: tolerance 60 and a last receipt
            // 30 seconds ago gives DateTime.Now; 2 minutes ago triggers
            // NetworkTime.GetNetworkTime.
            if (Math.Abs((DateTime.Now - status.LastReceiptDate).TotalSeconds) <= TimeToleranceSeconds)
                taxisInfoStatus.DatumServera = DateTime.Now;
            else
                taxisInfoStatus.DatumServera = NetworkTime.GetNetworkTime();
            taxisInfoStatus.IdEKasy = IdEKasy;
            taxisInfoStatus.NazovEKasy = NazovEKasy;
            return taxisInfoStatus;
        }

        /// <summary>
        /// Reads CHDU details from the driver status; unlike GetTaxisInfo it has no REST branch.
        /// </summary>
        private ChduInfoStatus GetChduInfo()
        {
            PrireTiaStatusResult status = prireTia.GetStatus();
            return new ChduInfoStatus(new ChduInfo(status));
        }

        /// <summary>
        /// Any driver failure is rethrown as PrireTiaAPIException, keeping only the message text.
        /// </summary>
        private IdentifikacneUdaje GetIdentityData()
        {
            try
            {
                return new IdentifikacneUdaje(prireTia.GetIdentityData(false));
            }
            catch (PrireTiaException ex)
            {
                throw new PrireTiaAPIException(ex.Message);
            }
            catch (Exception ex)
            {
                throw new PrireTiaAPIException(ex.Message);
            }
        }

        /// <summary>
        /// Wraps the caller's code and text in a service message of type _0_NONE, writes it through
        /// the CHDU driver and reports the first block id, block count and unique identifier of the
        /// write; driver exceptions reach the caller.
        /// </summary>
        private ServisnyZapisStatus WriteServiceMessage(ServisnyZapisPars data)
        {
            PrireTia.CHDU.ServiceMessage serviceMsg = new PrireTia.CHDU.ServiceMessage(PrireTia.CHDU.EServiceMessage._0_NONE, data.Kod, data.Sprava);
            PrireTia.CHDU.ChduResultWriteBlock writeResult = null;
            writeResult = GetChduDriver().WriteServiceMessage(serviceMsg);

            ServisnyZapisStatus response = new ServisnyZapisStatus();
            response.BlockId = writeResult.StartBlockID;
            response.Pocet = writeResult.Count;
            response.Identifikator = writeResult.UniqueBlockIdentifier;
            return response;
        }

        /// <summary>
        /// Returns the latest stored message of the listed types with its request XML and server
        /// response. It works only when the CHDU is locked; otherwise it returns OK false without
        /// reading. A PrireTiaException becomes an error status, while other exceptions reach the
        /// caller.
        /// </summary>
        private PoskodenyOfflineDokladStatus GetDamagedOfflineReceipt()
        {
            PrireTiaStatusResult result = prireTia.GetStatus();
            // Precondition for every repair path, since both repair methods call this first.
            if (!result.IsLockedChdu)
                return new PoskodenyOfflineDokladStatus() { OK = false, Message = "Unabled to read last report, because data carrier is not blocked (not fiscal status)." };

            PoskodenyOfflineDokladStatus output = null;
            try
            {
                ChduMessage chduMessage = prireTia.GetLastMessage(new EMessageType[] { EMessageType._0F, EMessageType._11, EMessageType._0B_INVOICE, EMessageType._0D_CREDIT_NOTE,
                                                                                EMessageType._20_REPAIR_COPY_OFFLINE, EMessageType._21, EMessageType._1E, EMessageType._1F, EMessageType._22, EMessageType._23});
                output = new PoskodenyOfflineDokladStatus();
                output.BlockId = chduMessage.StartBlockID;
                output.XML = chduMessage.Request;
                output.OdpovedFS = chduMessage.Response;
                output.OK = true;
                output.ErrorCode = 0;
                output.Message = string.Empty;
            }
            catch (PrireTiaException ex)
            {
                string message = ex.Message;
                // Only the MissingMessage code gets its own text; other codes keep the driver's
                // message.
                if (ex.ErrorCode == (int)PrireTiaErrorCode.Chdu.MissingMessage)
                    message = "Nedodaná správa sa nenašla";
                output = new PoskodenyOfflineDokladStatus();
                output.OK = false;
                output.ErrorCode = ex.ErrorCode;
                output.Message = message;
            }
            return output;
        }

        /// <summary>
        /// Checks that the local clock is within TimeToleranceSeconds of the reference time; a
        /// tolerance of 0 or less disables the check. The CHDU's last receipt date is tried first,
        /// and only when that is not close enough is network time fetched. Unreachable network time
        /// fails with 5002 unless ignoreErrors is set; a larger offset fails with 5003; any other
        /// exception is swallowed and the check passes.
        /// </summary>
        private TaxisStatus CheckClock(bool ignoreErrors)
        {
            if (TimeToleranceSeconds > 0)
            {
                try
                {
                    // Errors reading the driver only skip this shortcut; the network check still
                    // runs.
                    try
                    {
                        ChduDriver cd = GetChduDriver();
                        if (cd != null)
                        {
                            ChduStoredInfo dataInfo = cd.GetChduStoredInfo();
                            if (dataInfo != null)
                            {
                                TimeSpan time = DateTime.Now - dataInfo.LastReceiptDate;
                                if (Math.Abs(time.TotalSeconds) <= TimeToleranceSeconds)
                                    return new TaxisStatus();
                            }
                        }
                    }
                    catch (Exception) { }

                    DateTime networkTime = NetworkTime.GetNetworkTime();
                    // DateTime.MinValue from GetNetworkTime is taken as a failed query.
                    if (networkTime == DateTime.MinValue)
                    {
                        if (ignoreErrors)
                            return new TaxisStatus();
                        else
                            return new TaxisStatus() { OK = false, ErrorCode = 5002, Message = "Nepodarilo sa kontaktovať NTP (Network Time Protocol) server." };
                    }
                    // Positive when network time is ahead; Math.Abs below makes either direction
                    // count.
                    TimeSpan result = networkTime - DateTime.Now;
                    if (Math.Abs(result.TotalSeconds) > TimeToleranceSeconds)
                    {
                        string message = "Rozdiel medzi systémovým časom je väčší ako dovolený limit.";
                        // Reports only the largest whole unit, truncated by the int casts.
                        // Example: a 90-minute offset gives TotalDays 0 and TotalHours 1.5, so the
                        // message says 1 hour.
                        if (Math.Abs((int)result.TotalDays) > 0)
                            message += string.Format(" Časový rozdiel je: {0} dní.", Math.Abs((int)result.TotalDays));
                        else if (Math.Abs((int)result.TotalHours) > 0)
                            message += string.Format(" Časový rozdiel je: {0} hodín.", Math.Abs((int)result.TotalHours));
                        else if (Math.Abs((int)result.TotalMinutes) > 0)
                            message += string.Format(" Časový rozdiel je: {0} minút.", Math.Abs((int)result.TotalMinutes));
                        else if (Math.Abs((int)result.TotalSeconds) > 0)
                            message += string.Format(" Časový rozdiel je: {0} sekúnd.", Math.Abs((int)result.TotalSeconds));
                        return new TaxisStatus() { OK = false, ErrorCode = 5003, Message = message };
                    }
                }
                catch (Exception) { }
            }
            // Reached when the check is disabled, the offset is within tolerance, or an exception
            // was swallowed.
            return new TaxisStatus();
        }

        /// <summary>
        /// Replaces the request XML of the damaged offline message with the caller's XML, but only
        /// after the clock check, the lookup of the damaged message and a block id match pass, and
        /// only if six amounts in the new XML equal those derived from the stored message. The copy
        /// is written with a repair message type and a stamp pointing at the original block, then
        /// the send routine can be run; a failed send does not fail the repair.
        /// </summary>
        private OpravaOfflineDokladuStatus RepairOfflineReceipt(OpravaOfflineDokladuPars data)
        {
            TaxisStatus status = CheckClock(false);
            if (!status.OK)
                return new OpravaOfflineDokladuStatus(status);

            PoskodenyOfflineDokladStatus shortInfo = GetDamagedOfflineReceipt();
            if (!shortInfo.OK)
                return new OpravaOfflineDokladuStatus() { OK = shortInfo.OK, ErrorCode = shortInfo.ErrorCode, Message = shortInfo.Message };

            // Ensures the caller repairs the same message GetDamagedOfflineReceipt found, not one
            // stored earlier.
            if (shortInfo.BlockId != data.BlockId)
                return new OpravaOfflineDokladuStatus() { OK = false, ErrorCode = 0, Message = "Blok id sa nezhoduje" };

            ChduMessage chduMessage = prireTia.GetMessage(shortInfo.BlockId);
            DataMessage message = new DataMessage(chduMessage.Request, chduMessage.Response, chduMessage.PrintMessage, chduMessage.Stamp);
            DataMessage repairMessage = new DataMessage(data.Xml);
            string errorMessage = string.Empty;
            int errorCode = 0;
            // Amounts are compared in a fixed order and only the first mismatch is reported, all
            // with code 5004.
            if (message.getAmount() != repairMessage.getAmount())
            {
                errorMessage = "Rozdiel medzi pôvodnou sumou (reporty + účtenky) a sumou ktorá bola zadaná v originálnom doklade";
                errorCode = 5004;
            }
            else if (message.getBasicVatAmount() != repairMessage.getBasicVatAmount())
            {
                errorMessage = "Rozdiel medzi pôvodnou sumou základnej sadzby DPH a sumou ktorá bola zadaná v originálnom doklade";
                errorCode = 5004;
            }
            else if (message.getReducedVatAmount() != repairMessage.getReducedVatAmount())
            {
                errorMessage = "Rozdiel medzi pôvodnou sumou zníženej sadzby DPH a sumou ktorá bola zadaná v originálnom doklade";
                errorCode = 5004;
            }
            else if (message.getTaxFreeAmount() != repairMessage.getTaxFreeAmount())
            {
                errorMessage = "Rozdiel medzi pôvodnou sumou oslobodenej od DPH a sumou ktorá bola zadaná v originálnom doklade";
                errorCode = 5004;
            }
            else if (message.getTaxBaseBasic() != repairMessage.getTaxBaseBasic())
            {
                errorMessage = "Rozdiel medzi pôvodnou sumou základu dane zo základnej sadzby DPH a sumou ktorá bola zadaná v originálnom doklade";
                errorCode = 5004;
            }
            else if (message.getTaxBaseReduced() != repairMessage.getTaxBaseReduced())
            {
                errorMessage = "Rozdiel medzi pôvodnou sumou základu dane zo zníženej sadzby DPH a sumou ktorá bola zadaná v originálnom doklade";
                errorCode = 5004;
            }
            if (errorCode != 0)
                return new OpravaOfflineDokladuStatus() { OK = false, ErrorCode = errorCode, Message = errorMessage };

            chduMessage.Request = data.Xml;
            // Invoice, credit note, _1E and _22 become _20_REPAIR_COPY_OFFLINE; _0F, _11, _1F and
            // _23 become _21; any other type, including _20 and _21 themselves, is left as stored.
            if (chduMessage.StartBlockIndex.MessageType == EMessageType._0B_INVOICE || chduMessage.StartBlockIndex.MessageType == EMessageType._0D_CREDIT_NOTE || chduMessage.StartBlockIndex.MessageType == EMessageType._1E || chduMessage.StartBlockIndex.MessageType == EMessageType._22)
                chduMessage.StartBlockIndex.MessageType = EMessageType._20_REPAIR_COPY_OFFLINE;
            else if (chduMessage.StartBlockIndex.MessageType == EMessageType._0F || chduMessage.StartBlockIndex.MessageType == EMessageType._11 || chduMessage.StartBlockIndex.MessageType == EMessageType._1F || chduMessage.StartBlockIndex.MessageType == EMessageType._23)
                chduMessage.StartBlockIndex.MessageType = EMessageType._21;
            MessageStamp stamp = chduMessage.Stamp;
            if (stamp != null)
            {
                // RepairBlock links the new record to the original block id, and the stamp's error
                // code is cleared.
                stamp.RepairBlock = shortInfo.BlockId;
                stamp.ErrorCode = 0;
            }
            chduMessage.Stamp = stamp;
            try
            {
                PrireTia.CHDU.ChduResultWriteBlock writeResult = GetChduDriver().WriteMessage(chduMessage, false);

                PrireTiaAPISendStatus send = null;
                // The send uses a fixed 2000 timeout, and Odoslane is true only when it returned
                // ErrorCode 0.
                if (data.Odoslat)
                    send = OdosliPoslNeodoslany(new PrireTiaAPIOdosliNeodoslaneParams() { Timeout = 2000 });

                OpravaOfflineDokladuStatus response = new OpravaOfflineDokladuStatus();
                response.OK = true;
                response.ErrorCode = 0;
                response.Message = string.Empty;
                response.UniqueBlockIdentifier = writeResult.UniqueBlockIdentifier;
                response.Odoslane = send != null && send.ErrorCode == 0;
                return response;
            }
            catch (PrireTiaException ex)
            {
                // Only driver exceptions become an error status; others reach the caller.
                return new OpravaOfflineDokladuStatus() { OK = false, ErrorCode = ex.ErrorCode, Message = ex.Message };
            }
        }

        /// <summary>
        /// Rebuilds the damaged offline message with a new creation date and, when needed, a new
        /// receipt number, then writes it like RepairOfflineReceipt. The new date may not be
        /// earlier than the stamp of the latest _0A or _0C message. The XML is regenerated through
        /// MessageCreator with the key store for KeyStoreId, and the stamp's dates and numbers are
        /// overwritten to match.
        /// </summary>
        private OpravaOfflineDokladuStatus RepairOfflineReceiptDate(OpravaOfflineDokladuDatumPars data)
        {
            TaxisStatus status = CheckClock(false);
            if (!status.OK)
                return new OpravaOfflineDokladuStatus(status);

            PoskodenyOfflineDokladStatus shortInfo = GetDamagedOfflineReceipt();
            if (!shortInfo.OK)
                return new OpravaOfflineDokladuStatus() { OK = shortInfo.OK, ErrorCode = shortInfo.ErrorCode, Message = shortInfo.Message };

            if (shortInfo.BlockId != data.BlockId)
                return new OpravaOfflineDokladuStatus() { OK = false, ErrorCode = -1, Message = "Blok id sa nezhoduje" };

            ChduMessage chduMessage = prireTia.GetMessage(shortInfo.BlockId);
            // Stays 0 when no earlier _0A or _0C stamp exists, which leaves the receipt number
            // unchanged.
            int receiptId = 0;
            ChduMessage lastSaleOrReceipt = prireTia.GetLastMessage(new EMessageType[] { EMessageType._0A, EMessageType._0C });
            if (lastSaleOrReceipt != null && lastSaleOrReceipt.Stamp != null)
            {
                if (lastSaleOrReceipt.Stamp.Date > data.DatumVytvorenia)
                    return new OpravaOfflineDokladuStatus() { OK = false, ErrorCode = -1, Message = string.Format("Dátum originálneho dokladu je: {0}", lastSaleOrReceipt.Stamp.Date) };
                // Numbering restarts at 1 in a new month. Example: last stamp 15 March with
                // LastReceiptNumber 42; a new date of 20 March gives 43, a new date of 2 April
                // gives 1.
                if (data.DatumVytvorenia.Year != lastSaleOrReceipt.Stamp.Date.Year || data.DatumVytvorenia.Month != lastSaleOrReceipt.Stamp.Date.Month)
                    receiptId = 1;
                else
                    receiptId = lastSaleOrReceipt.Stamp.LastReceiptNumber + 1;
            }


            DataMessage message = new DataMessage(chduMessage.Request, chduMessage.Response, chduMessage.PrintMessage, chduMessage.Stamp);
            // For a non-paragon the issue date always follows the new creation date; for a paragon
            // it is only pulled back when it would fall after the creation date.
            message.createDate = MessageUtils.getDatetimeAsNormalizedString(data.DatumVytvorenia);
            if (!message.JeParagon)
                message.issueDate = message.createDate;
            else if (message.issueDateDT > message.createDateDT)
                message.issueDate = message.createDate;

            if (receiptId != 0)
                message.receiptId = receiptId.ToString();

            PrireTia.WebClient.MessageCreator messageCreator = new MessageCreator();
            messageCreator.setKeyStore(prireTia.GetKeyStore(KeyStoreId, false));
            // The regenerated body, not the stored request, becomes the request written below.
            messageCreator.createXml(message);

            chduMessage.Request = messageCreator.body;
            if (chduMessage.StartBlockIndex.MessageType == EMessageType._0B_INVOICE || chduMessage.StartBlockIndex.MessageType == EMessageType._0D_CREDIT_NOTE || chduMessage.StartBlockIndex.MessageType == EMessageType._1E || chduMessage.StartBlockIndex.MessageType == EMessageType._22)
                chduMessage.StartBlockIndex.MessageType = EMessageType._20_REPAIR_COPY_OFFLINE;
            else if (chduMessage.StartBlockIndex.MessageType == EMessageType._0F || chduMessage.StartBlockIndex.MessageType == EMessageType._11 || chduMessage.StartBlockIndex.MessageType == EMessageType._1F || chduMessage.StartBlockIndex.MessageType == EMessageType._23)
                chduMessage.StartBlockIndex.MessageType = EMessageType._21;
            // Stamp dates and numbers are rewritten so the stored header agrees with the
            // regenerated XML.
            MessageStamp stamp = chduMessage.Stamp;
            if (stamp != null)
            {
                stamp.RepairBlock = shortInfo.BlockId;
                stamp.ErrorCode = 0;
                stamp.Date = data.DatumVytvorenia;
                stamp.LastReceiptDate = data.DatumVytvorenia;
                if (receiptId != 0)
                {
                    stamp.LastReceiptNumber = receiptId;
                    stamp.ReceiptNumber = receiptId;
                }
            }
            chduMessage.Stamp = stamp;
            try
            {
                PrireTia.CHDU.ChduResultWriteBlock writeResult = GetChduDriver().WriteMessage(chduMessage, false);

                PrireTiaAPISendStatus send = null;
                // Same send step as RepairOfflineReceipt, with a fixed 2000 timeout; a failed send
                // leaves the repair OK but Odoslane false.
                if (data.Odoslat)
                    send = OdosliPoslNeodoslany(new PrireTiaAPIOdosliNeodoslaneParams() { Timeout = 2000 });

                OpravaOfflineDokladuStatus response = new OpravaOfflineDokladuStatus();
                response.OK = true;
                response.ErrorCode = 0;
                response.Message = string.Empty;
                response.UniqueBlockIdentifier = writeResult.UniqueBlockIdentifier;
                response.Odoslane = send != null && send.ErrorCode == 0;
                return response;
            }
            catch (PrireTiaException ex)
            {
                return new OpravaOfflineDokladuStatus() { OK = false, ErrorCode = ex.ErrorCode, Message = ex.Message };
            }
        }

        /// <summary>
        /// Resends a stored message only if it is an invoice, credit note, _0F or _11 and the
        /// caller's StartBlock and EndBlock match its block range, where EndBlock is exclusive.
        /// Example: a message starting at block 200 with 3 blocks needs StartBlock 200 and EndBlock
        /// 203. When no message is stored at the block, the status has OK true with ErrorCode -1;
        /// every exception becomes an error status.
        /// </summary>
        public OdoslanieZabudnutehoDokladuStatus odoslanieZabudnutehoDokladu(OdoslanieZabudnutehoDokladuParams pars)
        {
            try
            {
                ChduMessage chduMessage = GetChduDriver().ReadMessage(pars.Block);
                if (chduMessage != null)
                {
                    if (chduMessage.StartBlockIndex.MessageType != EMessageType._0B_INVOICE && chduMessage.StartBlockIndex.MessageType != EMessageType._0D_CREDIT_NOTE &&
                        chduMessage.StartBlockIndex.MessageType != EMessageType._0F && chduMessage.StartBlockIndex.MessageType != EMessageType._11)
                        return new OdoslanieZabudnutehoDokladuStatus() { OK = false, ErrorCode = -1, Message = string.Format("Na zadanom bloku {0} sa nenachádza definovaný dofiškálny doklad.", pars.Block) };
                    if (chduMessage.StartBlockID != pars.StartBlock || (chduMessage.StartBlockID + chduMessage.BlockCount) != pars.EndBlock)
                        return new OdoslanieZabudnutehoDokladuStatus() { OK = false, ErrorCode = -1, Message = string.Format("Počiatočný a konečný blok nesúhlasí s pôvodnou správou v bloku {0}", pars.Block) };
                    PrireTiaSendResult sendResult = prireTia.SendForgottenMessage(chduMessage, prireTia.ToString());
                    return new OdoslanieZabudnutehoDokladuStatus(sendResult);
                }
                return new OdoslanieZabudnutehoDokladuStatus() { OK = true, ErrorCode = -1, Message = string.Format("Na zadanom bloku {0} sa nenachádza žiadna fiškálna správa.", pars.Block) };
            }
            catch (Exception ex)
            {
                return new OdoslanieZabudnutehoDokladuStatus(ex);
            }
        }

        /// <summary>
        /// Uses reflection on the runtime type of the passed object to set its first static field
        /// of type IdentityData to null; GetFields here returns static fields declared on that
        /// type, public or not. If no such field exists nothing changes.
        /// </summary>
        private void ClearIdentityData(PrireTia.PrireTia prireTia)
        {
            FieldInfo[] fieldinfos = prireTia.GetType().GetFields(BindingFlags.Static |
                                BindingFlags.NonPublic | BindingFlags.Public);
            foreach (FieldInfo fieldinfo in fieldinfos)
            {
                if (fieldinfo.FieldType == typeof(PrireTia.WebClient.IdentityData))
                {
                    fieldinfo.SetValue(null, null);
                    break;
                }
            }
        }

        /// <summary>
        /// Swaps the CHDU after validation: the driver's serial must differ from SerialNumber, the
        /// ...N values must equal those stored in the present CHDU, the IU must match the AU key
        /// store in DIC and cash register code, the CHDU must be registered, and with AU and IU
        /// loaded the IU's DIC must equal the current one. It then sends a license update, writes
        /// the service and initialisation messages, reloads AU and IU, optionally sets exception 48
        /// and records the exchange. Every exception, including the validation ones, becomes an
        /// error status.
        /// </summary>
        private VymenaChduStatus ReplaceChdu(VymenaChduParams data)
        {
            try
            {
                if (GetChduDriver().GetSerialNumber() == data.SerialNumber)
                    throw new PrireTiaAPIException("Aktuálne CHDU je registrované s rovnakým seriovým číslom ako sa pokúšate vymeniť");

                ChduDriver chduDriver = GetChduDriver();
                ChduStoredInfo dataInfo = chduDriver.GetChduStoredInfo();
                if (data.SerialNumberN != dataInfo.SerialNumber || data.ExternalSerialNumberN != dataInfo.ExternalSerialNumber || data.ChduKeyN != dataInfo.RegisterKey)
                    throw new PrireTiaAPIException("Nezmysel obsahuje iné parametre prenosu CHDU ako sú uložené v aktuálnom CHDU");

                IdentityData iuData = new IdentityData(data.IU);
                PrireTia.WebClient.PrireTiaKeyStore ka = PrireTia.WebClient.PrireTiaKeyStore.LoadFromXml(data.AU, data.PasswordAu);
                if (iuData.getDic() != ka.DIC)
                    throw new PrireTiaAPIException("DIČ v IU sa nezhoduje s DIČ v AU");
                if (iuData.getCashRegisterCode() != ka.CashRegisterCode)
                    throw new PrireTiaAPIException("IČ DPH v IU sa nezhoduje s IČ DPH v AU");
                // The status read through TaxisInfo drives the registration check and whether AU
                // and IU are already loaded.
                TaxisInfoStatus ti = TaxisInfo();

                if ((ChduStatusEnum)ti.Chdu.ChduStatus == ChduStatusEnum.NotRegistered)
                    throw new PrireTiaAPIException("Nemôžeme vymeniť CHDU, ktoré nieje registrované, použite file IU a AU v inicializácii CHDU");
                if (ti.Chdu.JeNahrateAU && ti.Chdu.JeNahrateIU)
                {
                    if (iuData.getDic() != ti.Dic)
                        throw new PrireTiaAPIException("DIČ načítané v aktuálnom CHDU sa nezhoduje s DIČ načítaným z aktuálnych file IU a AU");
                }

                // Sent before anything is written to the CHDU, so if it throws no CHDU write
                // happens.
                TaxisSite.SendLicenseUpdate(data.ChduKey, data.SerialNumber, "Dohliadacie zariadenie vymenene", string.Format("Serial: {0}/{1} -> {2}/{3} ({4}/{5})", data.SerialNumber, data.ExternalSerialNumber, data.SerialNumberN, data.ExternalSerialNumberN, data.BlockCount, data.BlockCountN), data.SerialNumberN);

                chduDriver.WriteServiceMessage(new ServiceMessage() { Message = "Vymena CHDU/Sn: " + data.SerialNumber, Type = (int)EServiceMessage._09_OTHER_IMPORTANT_STATEMENT, UserCode = -1 });

                // Short-circuits: the initialisation message is written only when AU and IU are
                // loaded, and the device is stopped and reset only when that write returns true.
                if (ti.Chdu.JeNahrateAU && ti.Chdu.JeNahrateIU && InitializationDriverDataExt.WriteInitializationMessage(chduDriver, "Zmenene CHDU/Sn: " + data.SerialNumber, iuData.getDic()))
                {
                    chduDriver.StopDevice();
                    chduDriver.ResetDevice();
                }

                PrireTiaAPIInitResult resultAU = NahrajAU(data.AU, data.PasswordAu);
                // A result counts as failed only when OK is false and ErrorCode is non-zero; OK
                // false with code 0 lets the swap continue.
                if (!resultAU.OK && resultAU.ErrorCode != 0)
                    return new VymenaChduStatus(resultAU);

                PrireTiaAPIInitResult resultIU = NahrajIU(data.IU);
                if (!resultIU.OK && resultIU.ErrorCode != 0)
                    return new VymenaChduStatus(resultIU);

                // The result of setting exception 48 is not checked.
                if (data.Exception48)
                    NastavenieVynimky48(new NastavenieVynimkyPars() { Vynimka48 = true, Dovod = "Vymena CHDU/Sn: " + data.SerialNumber });

                // The exchange record is written last, after AU and IU have been reloaded.
                chduDriver.WriteCorrectMessage(new ChduExchangeMessage(data), false);

                return new VymenaChduStatus() { OK = true, ErrorCode = 0, WarningCode = 0, Message = string.Empty };
            }
            catch (Exception ex)
            {
                return new VymenaChduStatus(ex);
            }
        }

        /// <summary>
        /// Creates a daily closure before writing the total correction message; exceptions from
        /// either step reach the caller.
        /// </summary>
        private OpravaSumyStatus CorrectTotals(OpravaSumyPars data)
        {
            CreateDailyClosure();
            PrireTia.CHDU.ChduResultWriteBlock writeResult = GetChduDriver().WriteCorrectMessage(new TotalCorrectionMessage(data), false);
            return new OpravaSumyStatus(writeResult);
        }

        /// <summary>
        /// Writes a receipt number correction message built from the request and reports the write
        /// result; exceptions reach the caller.
        /// </summary>
        private NastavenieDokladuStatus SetReceiptSettings(NastavenieDokladuPars data)
        {
            PrireTia.CHDU.ChduResultWriteBlock writeResult = GetChduDriver().WriteCorrectMessage(new ReceiptNumberCorrection(data), false);
            return new NastavenieDokladuStatus(writeResult);
        }

        /// <summary>
        /// Writes the exception-48 message through prireTia rather than the CHDU driver; any
        /// exception becomes an error status.
        /// </summary>
        private NastavenieVynimkyStatus SetException48(NastavenieVynimkyPars data)
        {
            try
            {
                PrireTia.CHDU.ChduResultWriteBlock writeResult = prireTia.NastavVynimku48(new PrireTia.CHDU.Vynimka48Message(data.Vynimka48, data.Dovod));
                return new NastavenieVynimkyStatus(writeResult);
            }
            catch (Exception ex)
            {
                return new NastavenieVynimkyStatus(ex);
            }
        }
    }
}
