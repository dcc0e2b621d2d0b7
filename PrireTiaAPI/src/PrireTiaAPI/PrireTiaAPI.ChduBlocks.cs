/*
 * Serves licence, template, block, message, receipt-status, unsent-report, export and
 * daily-closure requests against the CHDU block store, reached through GetChduDriver() and the
 * shared prireTia, restSettings and financialStatementType fields. Block and message readers take
 * a block number where a negative value counts back from GetUsedBlockCount(). Receipt status
 * follows a chain of stamped messages forward with FindStampedMessage. The daily closure walks
 * blocks backwards from the newest one down to the message returned by GetLastOpeningMessage.
 * Several methods catch exceptions and return them inside a failure status object instead of
 * throwing.
 */
using System;

using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using System.Linq;
using PrireTia.CHDU;



// ReSharper disable CheckNamespace
namespace PrireTiaAPI
// ReSharper restore CheckNamespace
{
    public partial class PrireTiaAPI
    {
        #region SamostatneApi
        /// <summary>
        /// Checks the caller's Dkp and Dic against the stored identity before activating anything.
        /// The Dkp check runs first, so when both differ the caller sees error 102, not 101. The
        /// licence key reaches AktivaciaLicencie only when both values match.
        /// </summary>
        private AktivaciaLicencieStatus ActivateLicence(AktivaciaLicenciePars p)
        {
            try
            {
                var identity = prireTia.GetIdentityData(true);

                // Any mismatch returns at once, so prireTia.AktivaciaLicencie is never reached and
                // no licence state changes.
                if (identity.getCashRegisterCode() != p.Dkp)
                    return new AktivaciaLicencieStatus()
                    {
                        OK = false,
                        ErrorCode = 102,
                        Message = "Invalid Dkp"
                    };

                if (identity.getDic() != p.Dic)
                    return new AktivaciaLicencieStatus()
                    {
                        OK = false,
                        ErrorCode = 101,
                        Message = "Invalid Dic"
                    };


                // The block result of the activation is handed to the status constructor, which
                // builds the reply from it.
                ChduResultWriteBlock r = prireTia.AktivaciaLicencie(p.LicencnyKluc);
                return new AktivaciaLicencieStatus(r);

                
            }
            catch (Exception ex)
            {

                // Failures from reading the identity or from activation both end here as a failure
                // status, so callers get no exception from this method.
                return new AktivaciaLicencieStatus(ex);
            }

        }

        /// <summary>
        /// Both flags from the request go straight to ReloadPrintDefinitions. A default TaxisStatus
        /// is returned only when that call completes without throwing.
        /// </summary>
        private TaxisStatus ReloadPrintTemplates(InicializaciaSablonParams p)
        {
            try
            {
                prireTia.ReloadPrintDefinitions(p.InicializovatSablony, p.PrepocitatKontrolySucet);
                return new TaxisStatus();

            }
            catch (Exception ex)
            {

                return new TaxisStatus(ex);
            }

        }

        /// <summary>
        /// Returns one raw block with its printed flag, message type and index. Negative numbers
        /// count back from the used block count: with 100 used blocks, -1 resolves to 99 (the
        /// newest block) and -100 resolves to 0.
        /// </summary>
        private TaxisBlokChduStatus ReadChduBlock(TaxisBlokChduParams p)
        {
            try
            {
                long bloklIndex = p.CisloBloku;
                if(bloklIndex < 0)
                {
                    // The used block count is read at request time, so the same negative number
                    // can point at a different block once new blocks are written.
                    bloklIndex = GetChduDriver().GetUsedBlockCount() + bloklIndex;
                }
                ChduBlockData b = GetChduDriver().ReadBlock(bloklIndex);
                TaxisBlokChduStatus r = new TaxisBlokChduStatus();
                r.OK = true;
                r.JeTlaceny = b.BlockIndex.IsPrinted;
                // The driver's message type is cast to TypSpravy by numeric value, so the two
                // enums must keep matching values for this mapping to hold.
                r.TypSpravy = (TypSpravy)b.BlockIndex.MessageType;
                r.Data = b.Data;
                r.IndexBloku = b.BlockIndex.Value;

                return r;
            }
            catch (Exception ex)
            {
                return new TaxisBlokChduStatus(ex);
            }
        }

        /// <summary>
        /// A null filter, or a filter with a null or empty type list, accepts every message type.
        /// Otherwise a type passes only when Array.IndexOf finds it in TypySprav.
        /// </summary>
        private bool IsMessageTypeAllowed(PrireTia.CHDU.EMessageType s, TaxisFilterSpravy f)
        {
            if (f == null) return true;
            if (f.TypySprav == null || f.TypySprav.Length == 0) return true;
            if (System.Array.IndexOf(f.TypySprav, s) >= 0) return true;
            return false;
        }

        /// <summary>
        /// Resolves a starting block and then, when CisloSpravy is nonzero, skips over
        /// |CisloSpravy| messages that pass the filter before reading the message at the block it
        /// ends on. The direction comes from the sign of CisloBloku, not of CisloSpravy: a negative
        /// block number searches backwards, and a zero or positive one searches forwards.
        /// </summary>
        private TaxisSpravaChduStatus ReadChduMessage(TaxisSpravaChduParams p)
        {
            try
            {
                long startBlock = p.CisloBloku;

                // The count is taken once. It resolves a negative start and also serves as the
                // upper bound of the forward search, so blocks written during the search are not
                // visited.
                long allBlock = GetChduDriver().GetUsedBlockCount();
                if (startBlock < 0)
                {
                    startBlock = allBlock + startBlock;
                }

                if (p.CisloSpravy != 0)
                {
                    // Only the size of CisloSpravy matters: 3 and -3 both step over three matching
                    // messages.
                    for (int i = 0; i < Math.Abs(p.CisloSpravy); i++)
                    { 
                        // This tests the request's original CisloBloku, not the resolved
                        // startBlock, so a negative input keeps the backward direction even after
                        // it has been resolved to a positive index.
                        if (p.CisloBloku < 0)
                        {
                            PrireTia.CHDU.MessageStampBlock last = null;
                            // Backward step: reads a stamp block at startBlock. When one is found,
                            // startBlock moves to BlockId minus MessageBlockNumber, so a stamp at
                            // block 50 with MessageBlockNumber 3 moves it to 47. When none is
                            // found, startBlock moves back one block. The loop ends once a stamp
                            // of an allowed type has been read.
                            while (last == null || !IsMessageTypeAllowed(last.MessageType, p.Filter))
                            {
                                // Running below block 0 before enough matching messages are found
                                // ends the request with this error, which the outer catch turns
                                // into a failure status.
                                if (startBlock < 0)
                                {
                                    throw new Exception("Nedostatok správ v CHDU");
                                }

                                last = GetChduDriver().ReadStampBlock(startBlock);
                                if (last != null)
                                {
                                    startBlock = last.BlockId - last.MessageBlockNumber;
                                }
                                else
                                {
                                    startBlock--;
                                }
                            }

                        }
                        else
                        {
                            ChduBlockIndex lastIndex = null;
                            // Forward step: walks blocks upward until a block index marks a stamp
                            // message of an allowed type. Example with CisloSpravy 2 and matches
                            // at 10 and 14, starting at 8: the first pass stops on 10 but has
                            // already moved to 11. The second pass breaks on 14 without
                            // incrementing, so the message is read at 14.
                            while (lastIndex == null || !lastIndex.IsStampMessage || !IsMessageTypeAllowed(lastIndex.MessageType, p.Filter))
                            {
                                // The search may not pass the used block count taken at the start.
                                // Asking for more matches than exist ends with the same error as
                                // the backward case.
                                if (allBlock <= startBlock)
                                {
                                    throw new Exception("Nedostatok správ v CHDU");
                                }

                                lastIndex = GetChduDriver().ReadBlockIndex(startBlock);
                                // The early break happens only on the final pass, so the resulting
                                // block sits on the match itself. On earlier passes the increment
                                // that follows moves past the match, and the next pass starts
                                // after it.
                                if (i == Math.Abs(p.CisloSpravy) - 1 && lastIndex != null && lastIndex.IsStampMessage && IsMessageTypeAllowed(lastIndex.MessageType, p.Filter)) break;
                                startBlock++;
                            }
                        }
                    }
                }


                // With CisloSpravy equal to 0 no search runs, and the message is read directly at
                // the resolved CisloBloku.
                ChduMessage mess = GetChduDriver().ReadMessage(startBlock);
                TaxisSpravaChduStatus r = new TaxisSpravaChduStatus();
                r.ZaciatokSpravy = mess.StartBlockID;
                r.PocetBlokov = mess.BlockCount;
                r.JeTlacena = mess.StartBlockIndex.IsPrinted;
                r.TypSpravy = (TypSpravy)mess.StartBlockIndex.MessageType;
                r.Request = mess.Request;
                r.Response = mess.Response;
                r.PrintParams = mess.PrintMessage;
                r.ServiceMessage = mess.ServiceMessage;
                // The raw stamp bytes are decoded as UTF-8 text for the response.
                r.Stamp = System.Text.Encoding.UTF8.GetString(mess.StampData.ToArray());
                r.IndexBloku = mess.StartBlockIndex.Value;
                return r;


            }
            catch (Exception ex)
            {

                return new TaxisSpravaChduStatus(ex);
            }
        }

        /// <summary>
        /// Scans forward from start up to the current used block count. It looks for a block whose
        /// index is an EET2_ZiadostOZrusenie or EET2_Prihlaseny stamp message whose stamp has the
        /// given receipt number and external id. It returns the full message read at that block, or
        /// null when the scan reaches the end without a match.
        /// </summary>
        PrireTia.CHDU.ChduMessage FindStampedMessage(long start, int recNumber, DateTime date, String id)
        {
            long max = GetChduDriver().GetUsedBlockCount();
            for (long blockIndex = start; blockIndex < max; blockIndex++)
            {
                ChduBlockIndex lastIndex = GetChduDriver().ReadBlockIndex(blockIndex);
                // Only these two EET2 types are considered, so older-format stamped messages are
                // never returned from this search.
                if (lastIndex.MessageType == PrireTia.CHDU.EMessageType.EET2_ZiadostOZrusenie || lastIndex.MessageType == PrireTia.CHDU.EMessageType.EET2_Prihlaseny)
                {
                    if (lastIndex.IsStampMessage)
                    {
                        PrireTia.CHDU.MessageStampBlock last = GetChduDriver().ReadStampBlock(blockIndex);
                        if (last != null && last.Stamp != null)
                        {
                            // A match needs both the receipt number and the external id, compared
                            // through CompareExternalId, to agree with the stamp.
                            if (last.Stamp.ReceiptNumber ==recNumber && last.Stamp.CompareExternalId(id))
                            {
                                return GetChduDriver().ReadMessage(blockIndex);
                            }
                        }

                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Reports whether the receipt stored at CisloBloku was eventually registered. It follows
        /// later stamped messages for the same receipt until one of the Prihlaseny types is found
        /// or no further message exists. Only block numbers of zero or more are looked up.
        /// </summary>
        private TaxisStavDokladuStatus GetReceiptStatus(TaxisStavDokladuParams p)
        {
            try
            {
                if (p.CisloBloku >= 0)
                {
                    PrireTia.CHDU.ChduMessage mess = this.FindMessage(new PrireTiaAPIDokladInfoPars
                    {
                        BlockId = p.CisloBloku,
                        ChduIdentifikator = p.ChduIdentifikator
                    });
                    // Only these four message types carry a receipt. Any other type at the given
                    // block falls through to the 5001 error below.
                    if (mess.StartBlockIndex.MessageType == PrireTia.CHDU.EMessageType.ZiadostOZrusenie || 
                        mess.StartBlockIndex.MessageType == PrireTia.CHDU.EMessageType.Prihlaseny || 
                        mess.StartBlockIndex.MessageType == PrireTia.CHDU.EMessageType.EET2_ZiadostOZrusenie || 
                        mess.StartBlockIndex.MessageType == PrireTia.CHDU.EMessageType.EET2_Prihlaseny
                        
                        )
                    {
                        if (mess != null && mess.Stamp != null)
                        {
                            // The chain starts with the requested message counted as one, not
                            // registered and with no registration date. These values stay as they
                            // are when the chain never reaches a Prihlaseny message.
                            int pocet = 1;
                            TaxisStavDokladu aktualny = TaxisStavDokladu.Neprihlaseny;
                            DateTime datum = DateTime.MinValue;
                            
                            //hladam dalsi blok za dajboze prihlaseny alebo zruseny
                            ChduMessage dalsiPrihlaseny = null;
                            long blockIndex = mess.StartBlockID + mess.BlockCount;
                            
                            dalsiPrihlaseny = mess;

                            // Example: a ZiadostOZrusenie at block 100 spanning 2 blocks makes the
                            // search start at 102. A matching EET2_ZiadostOZrusenie found at 110
                            // raises pocet to 2, and an EET2_Prihlaseny found after that raises it
                            // to 3 and ends the loop. If the starting message is already
                            // registered, the loop does not run and pocet stays 1.
                            while (dalsiPrihlaseny != null && 
                                dalsiPrihlaseny.StartBlockIndex.MessageType != PrireTia.CHDU.EMessageType.Prihlaseny && 
                                dalsiPrihlaseny.StartBlockIndex.MessageType != PrireTia.CHDU.EMessageType.EET2_Prihlaseny)
                            {
                                blockIndex = dalsiPrihlaseny.StartBlockID + dalsiPrihlaseny.BlockCount;
                                // Because mess is replaced on each hit, each later search uses the
                                // receipt number and external id of the newest message in the
                                // chain and starts just past its last block.
                                dalsiPrihlaseny = FindStampedMessage(blockIndex, mess.Stamp.ReceiptNumber, mess.Stamp.Date, mess.Stamp.ExternalId);
                                // A null result ends the loop while keeping the last message
                                // found, so the status comes from the furthest point the chain
                                // reached.
                                if (dalsiPrihlaseny != null)
                                {
                                    mess = dalsiPrihlaseny;
                                    pocet++;
                                }
                            }
                            string qrCode = string.Empty;
                            if (mess.StartBlockIndex.MessageType == PrireTia.CHDU.EMessageType.Prihlaseny ||
                                mess.StartBlockIndex.MessageType == PrireTia.CHDU.EMessageType.EET2_Prihlaseny)
                            {
                                aktualny = TaxisStavDokladu.Prihlaseny;
                                datum = mess.Stamp.Date;
                                // A QR code is built only for registered receipts. Any failure
                                // while building the data message or the code is ignored and
                                // leaves qrCode empty, so the status still returns.
                                try
                                {
                                    PrireTia.WebClient.DataMessage dm=PrireTia.WebClient.DataMessage.GetDataMessage(mess.Request, mess.Response, mess.PrintMessage,  mess.Stamp);
                                    if(dm!=null)
                                    {
                                        qrCode = dm.createQrCode();
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            } 
                            else
                            {
                                aktualny = TaxisStavDokladu.Neprihlaseny;
                            }

                            // Receipt number, external id, amount and type come from the final
                            // message in the chain, which may not be the message at the requested
                            // block.
                            return new TaxisStavDokladuStatus()
                            {
                                OK = true,
                                ErrorCode = 0,
                                Message = String.Empty,
                                AktualnyStavDokladu = aktualny,
                                PocetPrihlaseni = pocet,
                                DatumPrihlasenia = datum,
                                CisloDokladu = mess.Stamp.ReceiptNumber,
                                ExterneCislo = mess.Stamp.ExternalId,
                                HodnotaDokladu = mess.Stamp.Amount,
                                TypDokladu = mess.Stamp.ReceiptType,
                                UniqueBlockIdentifier = mess.GetUniqueBlockIdentifier(GetChduDriver(), true),
                                QRCode = qrCode
                            };
                        }
                    }
                }

                // Reached for negative block numbers, for message types that carry no receipt, and
                // for messages without a stamp. The catch below turns it into a failure status
                // with code 5001.
                throw new PrireTiaAPIException(5001, string.Format("Na zadanom bloku ({0}) sa nenachádza žiadny doklad!", p.CisloBloku));
            }
            catch (Exception ex)
            {
                return new TaxisStavDokladuStatus(ex);
            }

        }

        /// <summary>
        /// Lists messages not yet sent, split into receipts and position reports. It then asks for
        /// the sending time to be refreshed, whether or not anything was pending. Unlike most
        /// methods here it has no catch, so failures reach the caller.
        /// </summary>
        private ReportNeodoslaneStatus GetUnsentReport()
        {
            // With REST settings present, the request is forwarded through PostRestRequest and its
            // result is cast to this status type. The text passed along is the error shown when
            // the REST service runs in read-only mode.
            if (restSettings != null)
            {
                return (ReportNeodoslaneStatus)PostRestRequest(null, "Nebolo možné vykonať požadovanú operáciu, pretože služba REST API je spustená v režime čítania dát!", typeof(ReportNeodoslaneStatus));
            }
            // An empty array leads to the else branch, which returns a status with no receipt or
            // position arrays set.
            PrireTia.WebClient.DataMessage[] messages = prireTia.GetUnsentMessages();
            if (messages.Length > 0)
            {
                DateTime lastSendingTime = messages[0].createDateDT;
                List<Doklad> doklady = new List<Doklad>();
                List<Poloha> polohy = new List<Poloha>();

                foreach (PrireTia.WebClient.DataMessage msg in messages)
                {
                    // Each message goes to exactly one list, depending on its SpravaHlaseniaPolohy
                    // flag.
                    if (msg.SpravaHlaseniaPolohy)
                    {
                        polohy.Add(new Poloha()
                        {
                            Lon = string.IsNullOrEmpty(msg.axisX) ? 0 : PrireTia.WebClient.MessageUtils.getFloatFromString(msg.axisX),
                            Lat = string.IsNullOrEmpty(msg.axisY) ? 0 : PrireTia.WebClient.MessageUtils.getFloatFromString(msg.axisY),
                            InaAdresa = msg.locationOther,
                            Mesto = msg.municipality,
                            Ulica = msg.streetName,
                            Psc = msg.postalCode,
                            SupisneCislo = msg.propertyRegistrationNumber,
                            OrientacneCislo = msg.buildingNumber,
                            DatumVyhotovenia = msg.issueDateDT,
                            DatumVytvorenia = msg.createDateDT
                        });
                    }
                    else
                    {
                        doklady.Add(new Doklad()
                        {
                            Typ = msg.receiptType,
                            Suma = PrireTia.WebClient.MessageUtils.getFloatFromString(msg.amount),
                            CisloDokladu = msg.receiptNumber,
                            CisloParagonu = msg.paragonNumber,
                            DatumVyhotovenia = msg.issueDateDT,
                            DatumVytvorenia = msg.createDateDT
                        });
                    }
                }

                // The refresh is requested only after every message has been converted, so a
                // conversion failure skips it.
                SendBosRequest(ReportMode.RefreshSendingTime);
                return new ReportNeodoslaneStatus()
                {
                    NeodoslaneDokaldy = doklady.ToArray(),
                    NeodoslanePolohy = polohy.ToArray()
                };
            }
            else
            {
                // An empty unsent list still triggers the refresh, which keeps both branches
                // consistent.
                SendBosRequest(ReportMode.RefreshSendingTime);
                return new ReportNeodoslaneStatus();
            }

        }

        /// <summary>
        /// Builds a CHDU filter from the request and writes the matching blocks to the file named
        /// in Subor. Block range, date range, message types and message group are all passed to the
        /// driver unchanged.
        /// </summary>
        private ExportChduStatus ExportChduToFile(ExportChduPars p)
        {
            List<PrireTia.CHDU.EMessageType> data = new List<PrireTia.CHDU.EMessageType>();
            // A null or empty type list leaves MessageTypes as an empty array, and the driver's
            // filter decides what that means.
            if (p.TypSpravy != null && p.TypSpravy.Length > 0)
            {
                foreach (var typSpravy in p.TypSpravy)
                {
                    data.Add(typSpravy);
                }
            }

            ChduFilterMessages filter = new PrireTia.CHDU.ChduFilterMessages();
            filter.StartBlockId = p.BlockIdOd;
            filter.EndBlockId = p.BlockIdDo;
            filter.StartDate = p.DatumOd;
            filter.EndDate = p.DatumDo;
            filter.MessageTypes = data.ToArray();
            filter.MessageGroup = p.SkupinaSprav;

            try
            {
                // And is the default for every export type, including any value other than the two
                // tested below.
                PrireTia.CHDU.EFilterMode mode = PrireTia.CHDU.EFilterMode.And;
                bool isCHDU_Start = false;
                if (p.TypExportu == TypExportuChdu.BinarneChdu)
                {
                    mode = PrireTia.CHDU.EFilterMode.And;
                }
                else if (p.TypExportu == TypExportuChdu.BinarneChdu_So_StartomChDU)
                {
                    // The export that includes the CHDU start switches the filter to Or and sets
                    // StartChdu, so the conditions combine differently from the plain binary
                    // export.
                    isCHDU_Start = true;
                    mode = PrireTia.CHDU.EFilterMode.Or;
                }
                var export = GetChduDriver().ExportCHDU(new ChduExportSettings()
                {
                    FileName = p.Subor,
                    Filter = filter,
                    ExportMode = mode,
                    StartChdu = isCHDU_Start,
                    MinimalExportBlockCount = 0,
                    ChangeExporting = null
                });
                return new ExportChduStatus(export);
            }
            catch (PrireTia.PrireTiaException ex)
            {
                return new ExportChduStatus()
                {
                    OK = false,
                    ErrorCode = ex.ErrorCode,
                    Message = ex.Message
                };
            }
            catch (Exception ex)
            {

                return new ExportChduStatus()
                {
                    OK = false,
                    ErrorCode = -1,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Builds the daily closure by scanning blocks backwards from the newest one, stopping
        /// before the last opening message (a DennaUzavierka or Obnovenie). The newest counted
        /// stamp fixes the closure date, the closing balances and the last block. Older stamps from
        /// that same date add to the counts and sums. Depending on financialStatementType, the scan
        /// may stop at the first stamp from an earlier day, and that stamp's totals become the
        /// opening balances.
        /// </summary>
        DennaUzavierka BuildDailyClosure(DateTime now)
        {
            DennaUzavierka uzavierka = new DennaUzavierka();
            // The creation time comes from the clock, while the now argument is used only as a
            // fallback closure date at the end.
            uzavierka.DatumVytvorenia = DateTime.Now;
            MessageStamp stamp = GetChduDriver().CreateMessageStamp();
            long limit = 0;
            // With no opening message, limit stays 0, the type stays Obnovenie and all balances
            // keep their defaults, so the scan covers the whole store down to block 1.
            ChduMessage lastFinMessage = GetLastOpeningMessage();
            EMessageType eMesType = EMessageType.Obnovenie;
            if (lastFinMessage != null)
            {
                eMesType = lastFinMessage.StartBlockIndex.MessageType;
                limit = lastFinMessage.StartBlockID;
                if (lastFinMessage.StartBlockIndex.MessageType == EMessageType.DennaUzavierka)
                {
                    // After a previous closure, the new one begins on the block following that
                    // closure message, and the previous closure's start block is recorded.
                    uzavierka.PredchadzajucaUzavierka = lastFinMessage.StartBlockID;
                    uzavierka.PrvyBlok = lastFinMessage.StartBlockID + lastFinMessage.BlockCount;
                    // The previous closure is rebuilt from its stored request data. If that does
                    // not yield a DennaUzavierka, the balances keep their defaults.
                    DennaUzavierka du = PrireTia.CHDU.BConvert.GetObject(lastFinMessage.RequestData, typeof(DennaUzavierka)) as DennaUzavierka;
                    if (du != null)
                    {
                        // Opening and closing balances both start from the previous closing
                        // balances, so a day with no counted stamps carries them over unchanged.
                        uzavierka.PociatocnyZostatok = du.KonecnyZostatok;
                        uzavierka.PociatocnyZostatok_P2 = du.KonecnyZostatok_P2;
                        uzavierka.PociatocnyZostatok_P3 = du.KonecnyZostatok_P3;
                        uzavierka.PociatocnyZostatok_P4 = du.KonecnyZostatok_P4;
                        uzavierka.PociatocnyZostatok_P5 = du.KonecnyZostatok_P5;

                        uzavierka.KonecnyZostatok = du.KonecnyZostatok;
                        uzavierka.KonecnyZostatok_P2 = du.KonecnyZostatok_P2;
                        uzavierka.KonecnyZostatok_P3 = du.KonecnyZostatok_P3;
                        uzavierka.KonecnyZostatok_P4 = du.KonecnyZostatok_P4;
                        uzavierka.KonecnyZostatok_P5 = du.KonecnyZostatok_P5;

                    }

                    // The stamp records the start block of the previous closure.
                    stamp.BeforeFinancialStatement = limit;
                }
                else if (lastFinMessage.StartBlockIndex.MessageType == EMessageType.Obnovenie)
                {
                    // After an Obnovenie there is no previous closure, recorded as -1, and every
                    // balance starts at zero.
                    uzavierka.PredchadzajucaUzavierka = -1;
                    uzavierka.PrvyBlok = lastFinMessage.StartBlockID + lastFinMessage.BlockCount;
                    uzavierka.PociatocnyZostatok = 0;
                    uzavierka.PociatocnyZostatok_P2 = 0;
                    uzavierka.PociatocnyZostatok_P3 = 0;
                    uzavierka.PociatocnyZostatok_P4 = 0;
                    uzavierka.PociatocnyZostatok_P5 = 0;
                    uzavierka.KonecnyZostatok = 0;
                    uzavierka.KonecnyZostatok_P2 = 0;
                    uzavierka.KonecnyZostatok_P3 = 0;
                    uzavierka.KonecnyZostatok_P4 = 0;
                    uzavierka.KonecnyZostatok_P5 = 0;
                }
            }
            long blockIndex = GetChduDriver().GetUsedBlockCount() - 1;
            long notCompletedFrom = long.MaxValue;

            // The comparison is strict, so the block at limit, the start of the opening message,
            // is never read.
            while (blockIndex > limit)
            {
                ChduBlockIndex lastIndex = GetChduDriver().ReadBlockIndex(blockIndex);
                if (lastIndex != null)
                {
                    // Only these six message types are read as stamps and counted. Every other
                    // block is skipped using its own BlockNumber.
                    if (lastIndex.IsStampMessage
                        && (lastIndex.MessageType == PrireTia.CHDU.EMessageType.Prihlaseny
                            || lastIndex.MessageType == PrireTia.CHDU.EMessageType.ZiadostOZrusenie
                            || lastIndex.MessageType == PrireTia.CHDU.EMessageType.Poloha
                            || lastIndex.MessageType == PrireTia.CHDU.EMessageType.PolohaNepohoda
                            || lastIndex.MessageType == PrireTia.CHDU.EMessageType.Oprava
                            || lastIndex.MessageType == PrireTia.CHDU.EMessageType.EET2_Zamena
                            ))
                    {
                        MessageStampBlock stampBlock = GetChduDriver().ReadStampBlock(blockIndex);
                        if (stampBlock != null)
                        {
                            if (blockIndex == long.MaxValue)
                            {
                                blockIndex = stampBlock.BlockId;
                            }

                            // For LastOrLastDay the day cut applies only when the opening message
                            // is not a DennaUzavierka. After a previous closure, the closure
                            // covers every stamp since that closure whatever its date.
                            if (financialStatementType == ETypeFinantialStatement.LastOrLastDay && eMesType != EMessageType.DennaUzavierka)
                            {
                                DateTime last = uzavierka.DatumUzavierky;
                                // DatumUzavierky is still MinValue until a stamp has been counted,
                                // so the cut can only trigger after the closure date is fixed.
                                // Example: with the date fixed at the 5th, the first stamp dated
                                // the 4th sets PrvyBlok to its index + 1 and supplies the opening
                                // totals.
                                if (stampBlock.Stamp != null && last.Date > stampBlock.Stamp.Date.Date)
                                {
                                    uzavierka.PrvyBlok = blockIndex + 1;
                                    uzavierka.PociatocnyZostatok = stampBlock.Stamp.Total_P1;
                                    uzavierka.PociatocnyZostatok_P2 = stampBlock.Stamp.Total_P2;
                                    uzavierka.PociatocnyZostatok_P3 = stampBlock.Stamp.Total_P3;
                                    uzavierka.PociatocnyZostatok_P4 = stampBlock.Stamp.Total_P4;
                                    uzavierka.PociatocnyZostatok_P5 = stampBlock.Stamp.Total_P5;
                                    break;
                                }
                            }
                            else if (financialStatementType == ETypeFinantialStatement.LastDay || financialStatementType == ETypeFinantialStatement.Off)
                            {
                                // LastDay and Off apply the same earlier-day cut regardless of the
                                // opening message type. Other settings never cut by date.
                                DateTime last = uzavierka.DatumUzavierky;
                                if (stampBlock.Stamp != null && last.Date > stampBlock.Stamp.Date.Date)
                                {
                                    uzavierka.PrvyBlok = blockIndex + 1;
                                    uzavierka.PociatocnyZostatok = stampBlock.Stamp.Total_P1;
                                    uzavierka.PociatocnyZostatok_P2 = stampBlock.Stamp.Total_P2;
                                    uzavierka.PociatocnyZostatok_P3 = stampBlock.Stamp.Total_P3;
                                    uzavierka.PociatocnyZostatok_P4 = stampBlock.Stamp.Total_P4;
                                    uzavierka.PociatocnyZostatok_P5 = stampBlock.Stamp.Total_P5;
                                    break;
                                }
                            }

                            if (stampBlock.Stamp != null )
                            {
                                // Stamps dated differently from the fixed closure date are left
                                // out of the counts, but the scan still moves past them.
                                if (uzavierka.DatumUzavierky == DateTime.MinValue ||
                                    stampBlock.Stamp.Date.Date == uzavierka.DatumUzavierky.Date)
                                {
                                    if (notCompletedFrom == long.MaxValue)
                                    {
                                        notCompletedFrom = stampBlock.Stamp.LastFailBlock;
                                    }

                                    bool moznoSpracovat = false;
                                    switch (stampBlock.Stamp.GetReceiptType())
                                    {
                                        case PrireTia.CHDU.EReceiptType.Vloženie:
                                            if (stampBlock.MessageType == PrireTia.CHDU.EMessageType.Prihlaseny)
                                            {
                                                // Registered deposits add to the count, to the
                                                // per-payment breakdown and to the sums.
                                                uzavierka.PocetPrihlasene.Vklad++;
                                                uzavierka.PocetPrihlasene.PlatidlaVklad.addStamp(stampBlock.Stamp);

                                                uzavierka.SumaPrihlasene.Vklad += stampBlock.Stamp.Amount;
                                                uzavierka.SumaPrihlasene.PlatidlaVklad.addAmount(stampBlock.Stamp);

                                                moznoSpracovat = true;
                                            }
                                            else if (stampBlock.MessageType == PrireTia.CHDU.EMessageType.ZiadostOZrusenie)
                                            {
                                                uzavierka.PocetNeprihlasene.Vklad++;
                                                uzavierka.PocetNeprihlasene.PlatidlaVklad.addStamp(stampBlock.Stamp);
                                                uzavierka.SumaNeprihlasene.Vklad += stampBlock.Stamp.Amount;
                                                uzavierka.SumaNeprihlasene.PlatidlaVklad.addAmount(stampBlock.Stamp);
                                                // The scan runs backwards, so the last write leaves
                                                // the date of the oldest unregistered receipt in the
                                                // range. The same holds in each branch below that
                                                // sets this date.
                                                uzavierka.DatumPrvehoNeprihlDokladu = stampBlock.Stamp.Date;

                                                moznoSpracovat = true;

                                            }
                                            break;
                                        case PrireTia.CHDU.EReceiptType.Výber:
                                            if (stampBlock.MessageType == PrireTia.CHDU.EMessageType.Prihlaseny)
                                            {
                                                // Withdrawals follow the same split as deposits:
                                                // Prihlaseny counts as registered, and
                                                // ZiadostOZrusenie counts as not registered.
                                                uzavierka.PocetPrihlasene.Vyber++;
                                                uzavierka.PocetPrihlasene.PlatidlaVyber.addStamp(stampBlock.Stamp);
                                                uzavierka.SumaPrihlasene.Vyber += stampBlock.Stamp.Amount;
                                                uzavierka.SumaPrihlasene.PlatidlaVyber.addAmount(stampBlock.Stamp);
                                                moznoSpracovat = true;
                                            }
                                            else if (stampBlock.MessageType == PrireTia.CHDU.EMessageType.ZiadostOZrusenie)
                                            {
                                                uzavierka.PocetNeprihlasene.Vyber++;
                                                uzavierka.PocetNeprihlasene.PlatidlaVyber.addStamp(stampBlock.Stamp);
                                                uzavierka.SumaNeprihlasene.Vyber += stampBlock.Stamp.Amount;
                                                uzavierka.SumaNeprihlasene.PlatidlaVyber.addAmount(stampBlock.Stamp);
                                                uzavierka.DatumPrvehoNeprihlDokladu = stampBlock.Stamp.Date;

                                                moznoSpracovat = true;

                                            }
                                            break;
                                        case PrireTia.CHDU.EReceiptType.PokladnicnyDoklad:
                                            if (stampBlock.MessageType == PrireTia.CHDU.EMessageType.Prihlaseny)
                                            {
                                                // Cash receipts follow the same split between
                                                // registered and unregistered totals.
                                                uzavierka.PocetPrihlasene.PokladnicnyDoklad++;
                                                uzavierka.PocetPrihlasene.PlatidlaPokladnicnyDoklad.addStamp(stampBlock.Stamp);

                                                uzavierka.SumaPrihlasene.PokladnicnyDoklad += stampBlock.Stamp.Amount;
                                                uzavierka.SumaPrihlasene.PlatidlaPokladnicnyDoklad.addAmount(stampBlock.Stamp);

                                                moznoSpracovat = true;

                                            }
                                            else if (stampBlock.MessageType == PrireTia.CHDU.EMessageType.ZiadostOZrusenie)
                                            {
                                                uzavierka.PocetNeprihlasene.PokladnicnyDoklad++;
                                                uzavierka.PocetNeprihlasene.PlatidlaPokladnicnyDoklad.addStamp(stampBlock.Stamp);

                                                uzavierka.SumaNeprihlasene.PokladnicnyDoklad += stampBlock.Stamp.Amount;
                                                uzavierka.SumaNeprihlasene.PlatidlaPokladnicnyDoklad.addAmount(stampBlock.Stamp);

                                                uzavierka.DatumPrvehoNeprihlDokladu = stampBlock.Stamp.Date;

                                                moznoSpracovat = true;

                                            }

                                            break;
                                        case PrireTia.CHDU.EReceiptType.Faktúra:
                                            if (stampBlock.MessageType == PrireTia.CHDU.EMessageType.Prihlaseny)
                                            {
                                                // Invoice payments follow the same split between
                                                // registered and unregistered totals.
                                                uzavierka.PocetPrihlasene.UhradaFaktury++;
                                                uzavierka.PocetPrihlasene.PlatidlaUhradaFaktury.addStamp(stampBlock.Stamp);

                                                uzavierka.SumaPrihlasene.UhradaFaktury += stampBlock.Stamp.Amount;
                                                uzavierka.SumaPrihlasene.PlatidlaUhradaFaktury.addAmount(stampBlock.Stamp);

                                                moznoSpracovat = true;
                                            }
                                            else if (stampBlock.MessageType == PrireTia.CHDU.EMessageType.ZiadostOZrusenie)
                                            {
                                                uzavierka.PocetNeprihlasene.UhradaFaktury++;
                                                uzavierka.PocetNeprihlasene.PlatidlaUhradaFaktury.addStamp(stampBlock.Stamp);

                                                uzavierka.SumaNeprihlasene.UhradaFaktury += stampBlock.Stamp.Amount;
                                                uzavierka.SumaNeprihlasene.PlatidlaUhradaFaktury.addAmount(stampBlock.Stamp);

                                                uzavierka.DatumPrvehoNeprihlDokladu = stampBlock.Stamp.Date;

                                                moznoSpracovat = true;
                                            }

                                            break;
                                        case PrireTia.CHDU.EReceiptType.Oprava:
                                            // Corrections are counted only when the message type
                                            // is Oprava, and only under registered totals.
                                            if (stampBlock.MessageType == PrireTia.CHDU.EMessageType.Oprava)
                                            {
                                                uzavierka.PocetPrihlasene.Oprava++;
                                                uzavierka.PocetPrihlasene.PlatidlaOprava.addStamp(stampBlock.Stamp);

                                                uzavierka.SumaPrihlasene.Oprava += stampBlock.Stamp.Amount;
                                                uzavierka.SumaPrihlasene.PlatidlaOprava.addAmount(stampBlock.Stamp);

                                                moznoSpracovat = true;

                                            }

                                            break;
                                        case PrireTia.CHDU.EReceiptType.Zmena:
                                            // A Zmena receipt is counted only with the EET2_Zamena
                                            // message type, adding to the count and both payment
                                            // breakdowns.
                                            if (stampBlock.MessageType == PrireTia.CHDU.EMessageType.EET2_Zamena)
                                            {
                                                uzavierka.PocetPrihlasene.Zamena++;
                                                uzavierka.PocetPrihlasene.PlatidlaZamena.addStamp(stampBlock.Stamp);

                                                uzavierka.SumaPrihlasene.PlatidlaZamena.addAmount(stampBlock.Stamp);

                                                moznoSpracovat = true;

                                            }                                            
                                            break;
                                        case PrireTia.CHDU.EReceiptType.Poloha:
                                            // Position reports change only the counts, never sums
                                            // or payment breakdowns.
                                            if (stampBlock.MessageType == PrireTia.CHDU.EMessageType.Poloha)
                                            {
                                                uzavierka.PocetPrihlasene.Poloha++;
                                                moznoSpracovat = true;
                                            }
                                            else if (stampBlock.MessageType == PrireTia.CHDU.EMessageType.PolohaNepohoda)
                                            {
                                                uzavierka.PocetNeprihlasene.Poloha++;
                                                uzavierka.DatumPrvehoNeprihlDokladu = stampBlock.Stamp.Date;
                                                moznoSpracovat = true;
                                            }

                                            break;

                                    }
                                    // Only a stamp that matched a case above can fix the closure
                                    // date. The first such stamp is the newest, so its running
                                    // totals become the closing balances and its block becomes
                                    // PoslednyBlok.
                                    if (moznoSpracovat && uzavierka.DatumUzavierky == DateTime.MinValue)
                                    {
                                        uzavierka.DatumUzavierky = stampBlock.Stamp.Date.Date;
                                        uzavierka.KonecnyZostatok = stampBlock.Stamp.Total_P1;
                                        uzavierka.KonecnyZostatok_P2 = stampBlock.Stamp.Total_P2;
                                        uzavierka.KonecnyZostatok_P3 = stampBlock.Stamp.Total_P3;
                                        uzavierka.KonecnyZostatok_P4 = stampBlock.Stamp.Total_P4;
                                        uzavierka.KonecnyZostatok_P5 = stampBlock.Stamp.Total_P5;

                                        uzavierka.PoslednyBlok = stampBlock.BlockId;


                                    }
                                    if (notCompletedFrom != -1
                                        && (stampBlock.MessageType == PrireTia.CHDU.EMessageType.ZiadostOZrusenie
                                        || stampBlock.MessageType == PrireTia.CHDU.EMessageType.EET2_ZiadostOZrusenie
                                        || stampBlock.MessageType == PrireTia.CHDU.EMessageType.ZiadostOZrusenieUzlaEET
                                        || stampBlock.MessageType == PrireTia.CHDU.EMessageType.EET2_ZiadostOZrusenieUzlaEET
                                        || stampBlock.MessageType == PrireTia.CHDU.EMessageType.PolohaNepohoda
                                        || stampBlock.MessageType == PrireTia.CHDU.EMessageType.EET2_PolohaNepohoda
                                        || stampBlock.MessageType == PrireTia.CHDU.EMessageType.PolohaNepohodaUzlaEET
                                        || stampBlock.MessageType == PrireTia.CHDU.EMessageType.EET2_PolohaNepohodaUzlaEET))
                                    {

                                        notCompletedFrom = stampBlock.Stamp.BeforeFailBlock;

                                    }

                                }

                            }

                            //prvy blok bloku
                            blockIndex = blockIndex - (stampBlock.MessageBlockNumber == 0 ? 1 : stampBlock.MessageBlockNumber);
                        }
                        else
                        {
                            // With no stamp block readable here, the scan moves back one block.
                            blockIndex = blockIndex - 1;
                        }
                    }
                    else
                    {
                        // Non-counted blocks are skipped by their BlockNumber, with zero again
                        // treated as 1.
                        blockIndex = blockIndex - (lastIndex.BlockNumber == 0 ? 1 : lastIndex.BlockNumber);
                    }
                }
                else
                {
                    blockIndex = blockIndex - 1;
                }

            }

            // When nothing was counted, the closure date becomes the given now, including its time
            // of day, unlike the date-only values taken from stamps.
            if (uzavierka != null && uzavierka.DatumUzavierky == DateTime.MinValue)
            {
                uzavierka.DatumUzavierky = now;
            }

            return uzavierka;
        }

        /// <summary>
        /// Finds the most recent DennaUzavierka or Obnovenie message in fiscal-message mode. When
        /// the library reports MissingMessage, it retries with Obnovenie alone. Any other library
        /// error, or a failure of the retry, propagates to the caller.
        /// </summary>
        private ChduMessage GetLastOpeningMessage()
        {
            ChduMessage ret = null;

            try
            {
                ret = prireTia.GetLastMessage(new EMessageType[] { EMessageType.Obnovenie, EMessageType.DennaUzavierka }, EReadMessageMode.FiscalMessage);
            }
            catch (PrireTia.PrireTiaException ex)
            {
                if (ex.ErrorCode == (int)PrireTia.PrireTiaErrorCode.Chdu.MissingMessage)
                {
                    ret = prireTia.GetLastMessage(new EMessageType[] { EMessageType.Obnovenie }, EReadMessageMode.FiscalMessage);

                }
                else
                {
                    throw ex;
                }
            }

            return ret;
        }
        #endregion
    }
}
