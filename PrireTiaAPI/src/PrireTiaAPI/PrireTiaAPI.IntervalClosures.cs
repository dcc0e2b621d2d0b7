/*
 * Builds cash-register closures and related reports from blocks stored by the CHDU driver, and
 * also sets communication parameters, reports driver status and records a payment replacement. The
 * closure methods walk blocks backward from newest to oldest, decode the stamp of each relevant
 * message, add counts and amounts into an IntervalovaUzavierka, and then print it through
 * PrintUzavierkaReport or PrintDennaUzavierka with a named text template. CreateZmenovaUzavierka
 * chains the steps: it finds the last period-close block, runs CreateIntervalovaUzavierka with
 * printing off, writes the result back as a new PeriodClose block, prints, optionally adds the
 * offline-document recap, and mails the output. GetOfflineDocumentStatus uses the same backward
 * walk to pair offline documents with later registrations. All of them share GetChduDriver(),
 * prireTia, culture and the payment definitions. Most methods catch exceptions and return them
 * inside a status object instead of throwing.
 */
using System.IO;
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.IO.Ports;
using PrireTia;
using PrireTia.CHDU;
using PrireTia.Print;
using static PrireTia.Print.PrintSettings;
using System.Linq;
using PrireTia.WebClient;
using System.Reflection;

namespace PrireTiaAPI
{
    public partial class PrireTiaAPI
    {
        #region Uzavierky

        /// <summary>
        /// Funkcia vytvori intervalovu uzavierku za definovane obdobie.
        /// </summary>
        /// <param name="pPars">Parametre uzavierky</param>
        /// <returns>Stav uzavierky</returns>
        private IntervalovaUzavierkaStatus CreateIntervalovaUzavierka(IntervalovaUzavierkaPars pPars)
        {
            // PoslednyBlok = -1 is a sentinel meaning "no matching stamp seen yet". The loop uses
            // it to take the ending balances from the first match only, and the fallback after the
            // loop uses it to detect an empty interval.
            IntervalovaUzavierka vUzavierka = new IntervalovaUzavierka()
            {
                DatumUzavierkyOd = pPars.DatumOd,
                DatumUzavierkyDo = pPars.DatumDo,
                PoslednyBlok = -1,
                DatumVytvorenia = DateTime.Now
            };

            // The PD branch below adds into RozpisPD only under the same flag, so the breakdown is
            // created and filled together.
            if (pPars.RozpisDph)
                vUzavierka.RozpisPD = new DennaUzavierkaRozpis();

            long vKoniecBlok, vStartBlok;
            ChduMessage vChduMessage;

            try
            {
                GetChduDriver().CreateMessageStamp();
                // vKoniecBlok is the cursor that moves backward. It starts at the block
                // FindBlockByDate returns and is lowered to GetBlockTo when that limit is smaller,
                // e.g. a date search result of 5000 with GetBlockTo 4200 starts the walk at 4200.
                vKoniecBlok = FindBlockByDate(GetChduDriver(), pPars.DatumOd, pPars.DatumDo);
                if (pPars.GetBlockTo() < vKoniecBlok)
                    vKoniecBlok = pPars.GetBlockTo();
                // The lower bound is the larger of the device's StartChduID and GetBlockFrom. The
                // loop stops at it even when no stamp date ever triggers the break.
                ChduStoredInfo ci = GetChduDriver().GetChduStoredInfo(); // Prevencia nekonecnej slucky
                vStartBlok = ci.StartChduID;
                if (vStartBlok < pPars.GetBlockFrom())
                    vStartBlok = pPars.GetBlockFrom();
                // vPoslBlok records the block handled in the current iteration for the start-date
                // lookup at the bottom of the loop. vLastBlok keeps the initial end block for the
                // fallback after the loop.
                long vPoslBlok = Int64.MaxValue;
                long vLastBlok = vKoniecBlok;

                // The comparison is strict, so the block at vStartBlok itself is never read.
                while (vKoniecBlok > vStartBlok)
                {
                    vPoslBlok = vKoniecBlok;
                    ChduBlockIndex blockIndex = GetChduDriver().ReadBlockIndex(vKoniecBlok);

                    // Only stamp blocks of the six listed message types are decoded. Every other
                    // block is skipped by its own BlockNumber length.
                    if (blockIndex.IsStampMessage)
                    {
                        if (blockIndex.MessageType == EMessageType.MsgPrint || blockIndex.MessageType == EMessageType.MsgNoPrint ||
                               blockIndex.MessageType == EMessageType.KRJLogin || blockIndex.MessageType == EMessageType.KRJLogout ||
                               blockIndex.MessageType == EMessageType.MsgCorrection || blockIndex.MessageType == EMessageType.CorrectedMessage)
                        {
                            MessageStampBlock vStamp = GetChduDriver().ReadStampBlock(vKoniecBlok);

                            if (vStamp != null)
                            {
                                if (vStamp.Stamp != null)
                                {
                                    // The walk runs backward, so the first stamp older than
                                    // DatumOd ends the scan. Stamps newer than DatumDo are skipped
                                    // by their message length, and the continue also bypasses the
                                    // start-date lookup at the bottom of the loop.
                                    if (vStamp.Stamp.Date < pPars.DatumOd)
                                        break;
                                    else if (vStamp.Stamp.Date > pPars.DatumDo)
                                    {
                                        vKoniecBlok = vKoniecBlok - vStamp.MessageBlockNumber;
                                        continue;
                                    }

                                    // For Vklad, Vyber, PD and Faktura, a MsgPrint stamp goes to
                                    // the Prihlasene counters and a MsgNoPrint stamp goes to
                                    // Neprihlasene. Each match increments the count, adds the
                                    // stamp's payment split to the count breakdown, adds Amount to
                                    // the sum and adds the payment split to the sum breakdown.
                                    switch (vStamp.Stamp.GetReceiptType())
                                    {
                                        case EReceiptType.Vklad:
                                            if (vStamp.MessageType == EMessageType.MsgPrint)
                                            {
                                                vUzavierka.PocetPrihlasene.Vklad++;
                                                vUzavierka.PocetPrihlasene.PlatidlaVklad.AddPayment(vStamp.Stamp);

                                                vUzavierka.SumaPrihlasene.Vklad += vStamp.Stamp.Amount;
                                                vUzavierka.SumaPrihlasene.PlatidlaVklad.AddPayment(vStamp.Stamp);
                                            }
                                            else if (vStamp.MessageType == EMessageType.MsgNoPrint)
                                            {
                                                vUzavierka.PocetNeprihlasene.Vklad++;
                                                vUzavierka.PocetNeprihlasene.PlatidlaVklad.AddPayment(vStamp.Stamp);

                                                vUzavierka.SumaNeprihlasene.Vklad += vStamp.Stamp.Amount;
                                                vUzavierka.SumaNeprihlasene.PlatidlaVklad.AddPayment(vStamp.Stamp);
                                            }

                                            break;
                                        case EReceiptType.Vyber:
                                            if (vStamp.MessageType == EMessageType.MsgPrint)
                                            {
                                                vUzavierka.PocetPrihlasene.Vyber++;
                                                vUzavierka.PocetPrihlasene.PlatidlaVyber.AddPayment(vStamp.Stamp);

                                                vUzavierka.SumaPrihlasene.Vyber += vStamp.Stamp.Amount;
                                                vUzavierka.SumaPrihlasene.PlatidlaVyber.AddPayment(vStamp.Stamp);
                                            }
                                            else if (vStamp.MessageType == EMessageType.MsgNoPrint)
                                            {
                                                vUzavierka.PocetNeprihlasene.Vyber++;
                                                vUzavierka.PocetNeprihlasene.PlatidlaVyber.AddPayment(vStamp.Stamp);

                                                vUzavierka.SumaNeprihlasene.Vyber += vStamp.Stamp.Amount;
                                                vUzavierka.SumaNeprihlasene.PlatidlaVyber.AddPayment(vStamp.Stamp);
                                            }
                                            break;
                                        case EReceiptType.PD:
                                            if (vStamp.MessageType == EMessageType.MsgPrint)
                                            {
                                                vUzavierka.PocetPrihlasene.PokladnicnyDoklad++;
                                                vUzavierka.PocetPrihlasene.PlatidlaPokladnicnyDoklad.AddPayment(vStamp.Stamp);

                                                vUzavierka.SumaPrihlasene.PokladnicnyDoklad += vStamp.Stamp.Amount;
                                                vUzavierka.SumaPrihlasene.PlatidlaPokladnicnyDoklad.AddPayment(vStamp.Stamp);
                                            }
                                            else if (vStamp.MessageType == EMessageType.MsgNoPrint)
                                            {
                                                vUzavierka.PocetNeprihlasene.PokladnicnyDoklad++;
                                                vUzavierka.PocetNeprihlasene.PlatidlaPokladnicnyDoklad.AddPayment(vStamp.Stamp);

                                                vUzavierka.SumaNeprihlasene.PokladnicnyDoklad += vStamp.Stamp.Amount;
                                                vUzavierka.SumaNeprihlasene.PlatidlaPokladnicnyDoklad.AddPayment(vStamp.Stamp);
                                            }

                                            // For any PD stamp, whatever its message type, the
                                            // full message is read and five tax fields are parsed.
                                            // A null or empty field counts as 0, so a receipt with
                                            // only a basic-rate base adds to Zaklad2 and Dph2
                                            // alone.
                                            if (pPars.RozpisDph)
                                            {
                                                vChduMessage = GetChduDriver().ReadMessage(vKoniecBlok);
                                                DataMessage vMsg = new DataMessage(vChduMessage.Request, vChduMessage.Response, vChduMessage.PrintMessage, vChduMessage.Stamp);

                                                if (vMsg != null)
                                                {
                                                    vUzavierka.RozpisPD.Zaklad0 += String.IsNullOrEmpty(vMsg.getTaxFreeAmount()) ? 0.0M : MessageUtils.getDecimalFromString(vMsg.getTaxFreeAmount());
                                                    vUzavierka.RozpisPD.Zaklad1 += String.IsNullOrEmpty(vMsg.getTaxBaseReduced()) ? 0.0M : MessageUtils.getDecimalFromString(vMsg.getTaxBaseReduced());
                                                    vUzavierka.RozpisPD.Zaklad2 += String.IsNullOrEmpty(vMsg.getTaxBaseBasic()) ? 0.0M : MessageUtils.getDecimalFromString(vMsg.getTaxBaseBasic());
                                                    vUzavierka.RozpisPD.Dph1 += String.IsNullOrEmpty(vMsg.getReducedVatAmount()) ? 0.0M : MessageUtils.getDecimalFromString(vMsg.getReducedVatAmount());
                                                    vUzavierka.RozpisPD.Dph2 += String.IsNullOrEmpty(vMsg.getBasicVatAmount()) ? 0.0M : MessageUtils.getDecimalFromString(vMsg.getBasicVatAmount());
                                                }
                                            }
                                            break;
                                        case EReceiptType.Faktura:
                                            if (vStamp.MessageType == EMessageType.MsgPrint)
                                            {
                                                vUzavierka.PocetPrihlasene.UhradaFaktury++;
                                                vUzavierka.PocetPrihlasene.PlatidlaUhradaFaktury.AddPayment(vStamp.Stamp);

                                                vUzavierka.SumaPrihlasene.UhradaFaktury += vStamp.Stamp.Amount;
                                                vUzavierka.SumaPrihlasene.PlatidlaUhradaFaktury.AddPayment(vStamp.Stamp);
                                            }
                                            else if (vStamp.MessageType == EMessageType.MsgNoPrint)
                                            {
                                                vUzavierka.PocetNeprihlasene.UhradaFaktury++;
                                                vUzavierka.PocetNeprihlasene.PlatidlaUhradaFaktury.AddPayment(vStamp.Stamp);

                                                vUzavierka.SumaNeprihlasene.UhradaFaktury += vStamp.Stamp.Amount;
                                                vUzavierka.SumaNeprihlasene.PlatidlaUhradaFaktury.AddPayment(vStamp.Stamp);
                                            }
                                            break;
                                        // Korekcia is counted only for MsgCorrection messages and
                                        // always under Prihlasene.
                                        case EReceiptType.Korekcia:
                                            if (vStamp.MessageType == EMessageType.MsgCorrection)
                                            {
                                                vUzavierka.PocetPrihlasene.Oprava++;
                                                vUzavierka.PocetPrihlasene.PlatidlaOprava.AddPayment(vStamp.Stamp);

                                                vUzavierka.SumaPrihlasene.Oprava += vStamp.Stamp.Amount;
                                                vUzavierka.SumaPrihlasene.PlatidlaOprava.AddPayment(vStamp.Stamp);
                                            }
                                            break;
                                        // Zamena is counted only for CorrectedMessage. It adds to
                                        // the count and to the sum's payment breakdown but adds no
                                        // Amount to the sum total.
                                        case EReceiptType.Zamena:
                                            if (vStamp.MessageType == EMessageType.CorrectedMessage)
                                            {
                                                vUzavierka.PocetPrihlasene.Zamena++;
                                                vUzavierka.PocetPrihlasene.PlatidlaZamena.AddPayment(vStamp.Stamp);

                                                vUzavierka.SumaPrihlasene.PlatidlaZamena.AddPayment(vStamp.Stamp);
                                            }
                                            break;
                                        // Poloha carries no amounts: a login message increments
                                        // Prihlasene.Poloha and a logout message increments
                                        // Neprihlasene.Poloha.
                                        case EReceiptType.Poloha:
                                            if (vStamp.MessageType == EMessageType.KRJLogin)
                                                vUzavierka.PocetPrihlasene.Poloha++;
                                            else if (vStamp.MessageType == EMessageType.KRJLogout)
                                                vUzavierka.PocetNeprihlasene.Poloha++;
                                            break;
                                    }

                                    // In a backward walk the first matching stamp is the newest,
                                    // so its running totals P1–P5 become the ending balances. When
                                    // DatumDo is open (MaxValue), that stamp's date becomes the
                                    // closure end date.
                                    if (vUzavierka.PoslednyBlok == -1)
                                    {
                                        vUzavierka.PoslednyBlok = vKoniecBlok;
                                        vUzavierka.KonecnyZostatok = vStamp.Stamp.Total_P1;
                                        vUzavierka.KonecnyZostatok_P2 = vStamp.Stamp.Total_P2;
                                        vUzavierka.KonecnyZostatok_P3 = vStamp.Stamp.Total_P3;
                                        vUzavierka.KonecnyZostatok_P4 = vStamp.Stamp.Total_P4;
                                        vUzavierka.KonecnyZostatok_P5 = vStamp.Stamp.Total_P5;

                                        if (pPars.DatumDo == DateTime.MaxValue)
                                            vUzavierka.DatumUzavierkyDo = vStamp.Stamp.Date;
                                    }

                                    // These assignments run on every match, so after the loop
                                    // PrvyBlok and the opening balances belong to the oldest
                                    // matching stamp.
                                    vUzavierka.PrvyBlok = vKoniecBlok;

                                    // The opening balance is the running total before this
                                    // receipt. For P1 the stamp's Vydavok is added back as well:
                                    // Total_P1 100, Amount_P1 30 and Vydavok 5 give 75. P2–P5 have
                                    // no Vydavok term.
                                    vUzavierka.PociatocnyZostatok = vStamp.Stamp.Total_P1 - vStamp.Stamp.Amount_P1 + vStamp.Stamp.Vydavok;
                                    vUzavierka.PociatocnyZostatok_P2 = vStamp.Stamp.Total_P2 - vStamp.Stamp.Amount_P2;
                                    vUzavierka.PociatocnyZostatok_P3 = vStamp.Stamp.Total_P3 - vStamp.Stamp.Amount_P3;
                                    vUzavierka.PociatocnyZostatok_P4 = vStamp.Stamp.Total_P4 - vStamp.Stamp.Amount_P4;
                                    vUzavierka.PociatocnyZostatok_P5 = vStamp.Stamp.Total_P5 - vStamp.Stamp.Amount_P5;

                                    // With an open start date, each match overwrites
                                    // DatumUzavierkyOd, so it ends at the oldest stamp's date.
                                    if (pPars.DatumOd == DateTime.MinValue)
                                        vUzavierka.DatumUzavierkyOd = vStamp.Stamp.Date;
                                }

                                // The cursor steps back by the message length in blocks, with a
                                // minimum of 1 so that a zero length still makes progress. The
                                // same rule applies in the branches below.
                                vKoniecBlok -= vStamp.MessageBlockNumber == 0 ? 1 : vStamp.MessageBlockNumber;
                            }
                            else
                                vKoniecBlok -= blockIndex.BlockNumber == 0 ? 1 : blockIndex.BlockNumber;
                        }
                        else
                            vKoniecBlok -= blockIndex.BlockNumber == 0 ? 1 : blockIndex.BlockNumber;
                    }
                    else
                        if (blockIndex != null)
                        vKoniecBlok -= blockIndex.BlockNumber == 0 ? 1 : blockIndex.BlockNumber;
                    else
                        vKoniecBlok--;

                    // When no start date is given but a start block is, each processed iteration
                    // reads the message at the block just handled and takes its stamp date as the
                    // start date. The last successful read wins, and read errors on non-data
                    // blocks are ignored.
                    if (pPars.DatumOd == DateTime.MinValue && pPars.GetBlockFrom() != Int64.MinValue &&
                              vPoslBlok != Int64.MaxValue && vPoslBlok != -1)
                    {
                        try
                        {
                            ChduMessage cm1 = GetChduDriver().ReadMessage(vPoslBlok);
                            if ((cm1 != null) && (cm1.Stamp != null))
                                vUzavierka.DatumUzavierkyOd = cm1.Stamp.Date;
                        }
                        catch (Exception e)
                        {
                            // ak som v prvom bloku ktory je datovy, a nejaki blok na z neho nadvazujuci je NEDATOVY 
                            // a pokusam sa ho precitat, tak vzniklu situaciu ignorujem;
                        }
                    }
                }

                // When no stamp matched, the stamp at the original end block supplies both the
                // ending and the opening balances, so the closure shows no movement. PrvyBlok
                // takes the cursor's final position.
                if (vUzavierka.PoslednyBlok == -1)
                {
                    MessageStampBlock vStamp = GetChduDriver().ReadStampBlock(vLastBlok);

                    if (vStamp != null)
                    {
                        vUzavierka.PoslednyBlok = vLastBlok;
                        vUzavierka.KonecnyZostatok = vStamp.Stamp.Total_P1;
                        vUzavierka.KonecnyZostatok_P2 = vStamp.Stamp.Total_P2;
                        vUzavierka.KonecnyZostatok_P3 = vStamp.Stamp.Total_P3;
                        vUzavierka.KonecnyZostatok_P4 = vStamp.Stamp.Total_P4;
                        vUzavierka.KonecnyZostatok_P5 = vStamp.Stamp.Total_P5;

                        if (pPars.DatumDo == DateTime.MaxValue)
                            vUzavierka.DatumUzavierkyDo = vStamp.Stamp.Date;

                        vUzavierka.PrvyBlok = vKoniecBlok;
                        vUzavierka.PociatocnyZostatok = vStamp.Stamp.Total_P1;
                        vUzavierka.PociatocnyZostatok_P2 = vStamp.Stamp.Total_P2;
                        vUzavierka.PociatocnyZostatok_P3 = vStamp.Stamp.Total_P3;
                        vUzavierka.PociatocnyZostatok_P4 = vStamp.Stamp.Total_P4;
                        vUzavierka.PociatocnyZostatok_P5 = vStamp.Stamp.Total_P5;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure during the walk returns an error status that carries no closure.
                return new IntervalovaUzavierkaStatus(e);
            }
            // Printing depends on pPars.TlacVystup. With Nie the result is only the closure
            // wrapped in a status.
            return PrintUzavierkaReport(vUzavierka, pPars.TlacVystup, "DNU", null, pPars.Printer);

        }
       
        /// <summary>
        /// Funkcia vytlaci uzavierku podla zadanej sablony
        /// </summary>
        /// <param name="pUzavierka"></param>
        /// <param name="pTlacVystup"></param>
        /// <param name="pTypSablony"></param>
        /// <param name="pPars"></param>
        /// <param name="pPrinter"></param>
        /// <returns></returns>
        private IntervalovaUzavierkaStatus PrintUzavierkaReport(IntervalovaUzavierka pUzavierka, TlacVystup pTlacVystup, String pTypSablony, PrintParams pPars, String pPrinter)
        {
            // The status carries the closure from the start, so it is returned even when printing
            // is disabled.
            IntervalovaUzavierkaStatus vUzavierkaStatus = new IntervalovaUzavierkaStatus();
            vUzavierkaStatus.Uzavierka = pUzavierka;

            // Print failures return an error status that still carries the closure, with HTML
            // left empty.
            if(pTlacVystup != TlacVystup.Nie)
            {
                PrintParams localPars = new PrintParams();
                // The closure's balances are written first, using the current culture and payment
                // definitions. The caller's extra parameters, such as a title, are added
                // afterward.
                pUzavierka.PrintBalances(localPars, culture, prireTia.GetPayments());
                if (pPars != null)
                    localPars.Add(pPars);
                string vText = "";
                PrireTiaAPITlacTextParams tl = new PrireTiaAPITlacTextParams() 
                {
                    SablonaId = pTypSablony,
                    PrintParams = localPars,
                    TlacVystup = pTlacVystup
                };
                try
                {
                    // The template text is built from the parameters and then passed to
                    // PrintTextTemplated as a ClosurePrint. The rendered HTML returned by that
                    // call is stored in the status.
                    vText = tl.BuildText();
                    vUzavierkaStatus.HTML = prireTia.PrintTextTemplated(vText, pTlacVystup, EMessageType.ClosurePrint, pPrinter);
                }
                catch (Exception e)
                {
                    IntervalovaUzavierkaStatus vErrStatus = new IntervalovaUzavierkaStatus(e);
                    vErrStatus.Uzavierka = pUzavierka;
                    return vErrStatus;
                }
            }

            return vUzavierkaStatus;
        }

        /// <summary>
        /// Funkcia vykona predbeznu dennu uzavierku.
        /// </summary>
        /// <param name="Pars">Parametre uzavierky</param>
        /// <returns>Stav predbeznej uzavierky</returns>
        private PredbeznaUzavierkaStatus CreatePredbeznaUzavierka(PredbeznaUzavierkaPars Pars)
        {
            // When REST settings are present, the whole request goes to PostRestAction and its
            // result is cast. The local driver is not touched in that case.
            if (restSettings != null)
                return (PredbeznaUzavierkaStatus) PostRestAction(Pars);
            
            // CreateDailyClosure runs before the status is read, and a failing status is returned
            // unchanged.
            CreateDailyClosure();
            PredbeznaUzavierkaStatus vStatus = GetPreliminaryClosureStatus();
            if (!vStatus.OK)
                return vStatus;

            // A status that is OK but has no daily closure is turned into a
            // MissingFinancialStatement error.
            if( vStatus.DennaUzavierka == null)
            {
                return new PredbeznaUzavierkaStatus() 
                {
                    OK = false,
                    ErrorCode = (int)PrireTiaErrorCode.Chdu.MissingFinancialStatement,
                    Message = "Chyba uzavierkového záznamu! Uzavierka aktuálneho dňa nebola doteraz vykonaná!"
                };
            }

            if (Pars.TlacVystup != TlacVystup.Nie)
            {
                // Passing true selects the "DNU" template. A print failure marks the status as not
                // OK but keeps the closure and any HTML.
                TlacUzavierkyStatus us = PrintDennaUzavierka(vStatus.DennaUzavierka, Pars.TlacVystup, true, Pars.Printer);
                vStatus.HTML = us.HTML;
                if (!us.OK)
                {
                    vStatus.OK = false;
                    vStatus.ErrorCode = us.ErrorCode;
                    vStatus.Message = us.Message;
                }
            }

            return vStatus;
        }

        /// <summary>
        /// Funkcia vypise prehlad dennej uzavierky
        /// </summary>
        /// <param name="pUzavierka"></param>
        /// <param name="pTlacVystup"></param>
        /// <param name="pZapisovat"></param>
        /// <param name="pPrinter"></param>
        /// <returns></returns>
        private TlacUzavierkyStatus PrintDennaUzavierka(DennaUzavierka pUzavierka, TlacVystup pTlacVystup, bool pZapisovat, String pPrinter)
        {
            PrintParams localPars = new PrintParams();
            // The print parameters come from the daily closure itself, formatted with the current
            // culture and payment definitions.
            pUzavierka.WritePrintParams(localPars, culture, prireTia.GetPayments());
            
            PrireTiaAPITlacTextParams tl = new PrireTiaAPITlacTextParams() 
            {
                SablonaId = pZapisovat ? "DNU" : "DNUP",      // na vypis nezapisanych dennych uzavierok
                PrintParams = localPars,
                TlacVystup = pTlacVystup
            };

            try
            {
                String vText = tl.BuildText();
                String vHTML = prireTia.PrintTextTemplated(vText, tl.TlacVystup, EMessageType.ClosurePrint, pPrinter);
                return new TlacUzavierkyStatus() 
                {
                    HTML = vHTML
                };
            }
            catch (Exception e)
            {
                // Build or print errors return an error status with no HTML.
                return new TlacUzavierkyStatus(e);
            }
        }

        #endregion

        /// <summary>
        /// Funkcia vrati aktualny status modulu.
        /// 
        /// </summary>
        /// <returns></returns>
        private PrireTiaAPIStatus GetDriverStatus()
        {
            try
            {
                PrireTiaAPIStatus vDrvAPIStatus = null;
                // The clock check runs first. If it fails, the status is built from that result
                // and the device status is not queried.
                TaxisStatus vStatus = CheckClock(true);
                if (!vStatus.OK)
                    vDrvAPIStatus = new PrireTiaAPIStatus(vStatus);
                else
                    vDrvAPIStatus = new PrireTiaAPIStatus(prireTia.GetStatus());

                // UserMessage is attached in both branches before returning.
                vDrvAPIStatus.UserMessage = UserMessage;
                return vDrvAPIStatus;
            }
            catch (Exception e)
            {
                return new PrireTiaAPIStatus(e);
            }
        }      


        /// <summary>
        /// Funkcia nastavi rychlost komunikacie s tlaciarnou a kontrolu jej pripojenia.
        /// </summary>
        /// <param name="Parametre"></param>
        /// <returns></returns>
        private TaxisStatus SetPrinterParams(TaxisNastavTlaciarentParams Parametre)
        {
            try
            {
                // The baud rate is set before the check-ready flag, so if the first call throws,
                // the second setting is not applied.
                GetChduDriver().SetPrinterBaudRate(Parametre.Rychlost);
                GetChduDriver().SetPrinterCheckReady(Parametre.KontrolovatPripojenie);
                TaxisStatus vStatus = new TaxisStatus();
                vStatus.OK = true;
                vStatus.ErrorCode = 0;
                vStatus.Message = string.Empty;
                return vStatus;
            }
            catch (PrireTia.PrireTiaException te)
            {
                TaxisStatus vStatus = new TaxisStatus();
                vStatus.OK = false;
                vStatus.ErrorCode = te.ErrorCode;
                vStatus.Message = te.Message;
                return vStatus;
            }
            catch (Exception e)
            {
                TaxisStatus vStatus = new TaxisStatus();
                vStatus.OK = false;
                vStatus.ErrorCode = -1;
                vStatus.Message = e.Message;
                return vStatus;
            }
        }

        /// <summary>
        /// Sets the serial baud rate through the driver. Success returns code 0 with an empty
        /// message, and any exception is wrapped by the TaxisStatus(Exception) constructor.
        /// </summary>
        private TaxisStatus SetRS232Params(TaxisNastavRS232Params Parametre)
        {
            try
            {
                GetChduDriver().SetBaudRateRS232(Parametre.Rychlost);
                TaxisStatus vStatus = new TaxisStatus();
                vStatus.OK = true;
                vStatus.ErrorCode = 0;
                vStatus.Message = string.Empty;
                return vStatus;
            }
            catch (Exception e)
            {
                return new TaxisStatus(e);
            }
        }

        /// <summary>
        /// Funkcia vrati verziu DLL
        /// </summary>
        /// <returns></returns>
        public static string GetAssemblyVersion()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            // The version is read from the file version resource of the executing assembly's file,
            // not from the assembly's own version attribute.
            System.Diagnostics.FileVersionInfo vi = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location);

            return vi.FileVersion;
        }

        /// <summary>
        /// Returns the directory that contains the executing assembly's file.
        /// </summary>
        public static string GetAssemblyPath()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            return Path.GetDirectoryName(assembly.Location);
        }

        /// <summary>
        /// Funkcia vykona zamenu platidla.
        /// </summary>
        /// <param name="Parametre">Parametre funkcie</param>
        /// <returns>Navratove hodnoty korekcie</returns>
        private TaxisZamenaPlatidlaStatus ReplacePayment(TaxisZamenaPlatidlaParams Parametre)
        {
            // The daily closure step runs before the replacement is validated or written.
            CreateDailyClosure();
            PrireTia.Print.PrintSettings.PaymentDefs vPlatidla = prireTia.GetPayments();
            // Both payment definitions are looked up by casting the requested enum values to int.
            PrireTia.Print.PrintSettings.PaymentDef vZoPay = vPlatidla.GetPayment((int)Parametre.ZobratZ);
            PrireTia.Print.PrintSettings.PaymentDef vDoPay = vPlatidla.GetPayment((int)Parametre.VlozitDo);
            
            // Both payments must use the same currency. Otherwise error 8014 is returned and
            // nothing is written.
            if(vZoPay.Currency != vDoPay.Currency)
            {
                return new TaxisZamenaPlatidlaStatus() 
                {
                    OK = false,
                    ErrorCode = 8014,
                    Message = String.Format("Doklad nie je možné vykonať, nemajú totožnú menu ({0} vs. {1})!", vZoPay.Currency, vDoPay.Currency)
                };
            }
            
            PaymentReplacementMessage vKorZamena = new PaymentReplacementMessage(Parametre);
            // The correction is written to the device before printing, so a later print failure
            // does not undo the write.
            ChduResultWriteBlock vResult = GetChduDriver().WriteCorrectMessage(vKorZamena, false);

            PrintParams pars = new PrintParams();
            // The date and the time come from two separate reads of DateTime.Now.
            pars.AddPrintParam("Datum", DateTime.Now.ToString("yyyy-MM-dd"));
            pars.AddPrintParam("Cas", DateTime.Now.ToString("HH:mm:ss"));

            pars.AddPrintParam("Z_Platidlo", vZoPay.Payment);
            // The source side is printed as the negated amount and the destination as the amount
            // itself. With culture "N" formatting, an amount of 20 prints as -20.00 and 20.00 in a
            // culture with two decimals.
            pars.AddPrintParam("Z_Suma", (-1 * vKorZamena.GetAmount()).ToString("N"));
            pars.AddPrintParam("Z_Mena", vZoPay.Currency);
            pars.AddPrintParam("DO_Platidlo", vDoPay.Payment);
            pars.AddPrintParam("DO_Suma", vKorZamena.GetAmount().ToString("N"));
            pars.AddPrintParam("DO_Mena", vDoPay.Currency);
            pars.AddPrintParam("DovodSkutocnosti", Parametre.Dovod);

            PrireTiaAPITlacTextParams tl = new PrireTiaAPITlacTextParams()
            {
                SablonaId = "ZAMENA",
                PrintParams = pars,
                TlacVystup = Parametre.TlacVystup
            };

            String vResultHTML = String.Empty;
            try
            {
                // The receipt is printed as a NonFiscalPrint with the "ZAMENA" template, and the
                // status is built from the write result with the HTML attached.
                vResultHTML = prireTia.PrintTextTemplated(tl.BuildText(), tl.TlacVystup, EMessageType.NonFiscalPrint, tl.Printer);
                TaxisZamenaPlatidlaStatus vtzs = new TaxisZamenaPlatidlaStatus(vResult);
                vtzs.HTML = vResultHTML;
                return vtzs;
            }
            catch (Exception e) 
            {
      
            }
            // If printing throws, the status built from the write result is returned without HTML.
            return new TaxisZamenaPlatidlaStatus(vResult);
        }

        /// <summary>
        /// Funkcia vratí zoznam neprihlásených dokladov. 
        /// </summary>
        /// <param name="pPars">Obdobie a sposob tlace</param>
        /// <returns>Zoznam neprihlasenych dokladov</returns>
        private TaxisStavOfflineDoklStatus GetOfflineDocumentStatus(TaxisStavOfflineDoklParams pPars)
        {
            ChduMessage vMessage;
            try
            {
                // Slovnik neprihlasenych dokladov
                Dictionary<String, TaxisDokladInfo> vNeprihlaseneDoklady = new Dictionary<String, TaxisDokladInfo>();
                // Slovnik prihlasenych dokladov
                Dictionary<String, TaxisDokladInfo> vPrihlaseneDoklady = new Dictionary<String, TaxisDokladInfo>();
                // Zisti blok, od ktoreho sa zacne prehladavanie
                long vStartBlock = FindBlockByDate(GetChduDriver(), pPars.DatumOd, pPars.DatumDo);
                ChduStoredInfo ci = GetChduDriver().GetChduStoredInfo(); // Prevencia nekonecnej slucky
                // vLastStamp ends up as the oldest stamp read, including the one that triggered
                // the break. Its fail-block link starts the chain walk after the loop.
                MessageStampBlock vLastStamp = null;
                // Counts only offline documents for which no registration was found.
                int vPocetAktualneNeprihlaseny = 0;
                // The loop bound is strict, as in the interval closure walk.
                while (vStartBlock > ci.StartChduID)
                {
                    ChduBlockIndex vBlockIndex = GetChduDriver().ReadBlockIndex(vStartBlock);

                    // Zoznam prihlasenych a neprihlasenych dokladov sa ziska zo sprav typu 11 a 12
                    if (vBlockIndex.IsStampMessage && (vBlockIndex.MessageType == EMessageType.MsgNoPrint ||
                                                        vBlockIndex.MessageType == EMessageType.MsgOfflineRegistered))
                    {
                        MessageStampBlock vStamp = GetChduDriver().ReadStampBlock(vStartBlock);
                        if (vStamp != null)
                        {
                            if (vStamp.Stamp != null)
                            {
                                vLastStamp = vStamp;
                                // The date handling matches the interval closure: an older stamp
                                // ends the walk and a newer one is skipped.
                                if (vStamp.Stamp.Date < pPars.DatumOd)
                                    break;
                                else if (vStamp.Stamp.Date > pPars.DatumDo)
                                {
                                    vStartBlock = vStartBlock - vStamp.MessageBlockNumber;
                                    continue;
                                }

                                // Skenuje doklady na pozadani OD a DO
                                TaxisDokladInfo vDoklad = new TaxisDokladInfo()
                                                                {
                                                                    DatumVystavenia = vStamp.Stamp.Date,
                                                                    ExterneCislo = vStamp.Stamp.ExternalId,
                                                                    HodnotaDokladu = vStamp.Stamp.Amount,
                                                                    TypDokladu = vStamp.Stamp.ReceiptType,
                                                                    PoradoveCislo = vStamp.Stamp.ReceiptNumber,
                                                                    IdentifikatorBlokuChdu = vStamp.GetUniqueBlockIdentifier(GetChduDriver(), true)
                                                                };
                                // The first message block comes from the stamp's
                                // FirstLoginMessageBlock. For no-print documents it is then
                                // replaced with StartBlockId, which changes the document's
                                // GetChduId key.
                                vDoklad.SetFirstMessageBlock(vStamp.Stamp.FirstLoginMessageBlock);

                                // Rozhodovanie o tom, do ktorj kategorie sa doklad priradi
                                if (vBlockIndex.MessageType == EMessageType.MsgNoPrint)
                                {
                                    // Typ 11 - NEPRIHLASENE DOKLADY
                                    vDoklad.SetFirstMessageBlock(vStamp.StartBlockId);

                                    // Zistovanie datumu prihlasenia v prihlasenych dokladoch (podla CHDU bloku, podla EID a podla PID)

                                    if (vPrihlaseneDoklady.ContainsKey(vDoklad.GetChduId()))
                                    {
                                        // Hladanie podla CHDU bloku
                                        TaxisDokladInfo vPrihlDoklad = vPrihlaseneDoklady[vDoklad.GetChduId()];
                                        vDoklad.DatumPrihlasenia = vPrihlDoklad.DatumVystavenia;
                                    }
                                    else if (vPrihlaseneDoklady.ContainsKey(vDoklad.ExterneCislo))
                                    {
                                        // Hladanie podla EID
                                        TaxisDokladInfo vPrihlDoklad = vPrihlaseneDoklady[vDoklad.ExterneCislo];
                                        vDoklad.DatumPrihlasenia = vPrihlDoklad.DatumVystavenia;
                                    }
                                    else if (vPrihlaseneDoklady.ContainsKey(vDoklad.GetPoid()))
                                    {
                                        // Hladanie podla PID
                                        TaxisDokladInfo vPrihlDoklad = vPrihlaseneDoklady[vDoklad.GetPoid()];
                                        vDoklad.DatumPrihlasenia = vPrihlDoklad.DatumVystavenia;
                                    }

                                    // A null registration date means none of the three lookups
                                    // matched.
                                    if (vDoklad.DatumPrihlasenia == null)
                                        vPocetAktualneNeprihlaseny++;
                                    // Pridavanie dokladu do slovnika
                                    vNeprihlaseneDoklady.Add(vDoklad.GetChduId(), vDoklad);
                                }
                                else if (vBlockIndex.MessageType == EMessageType.MsgOfflineRegistered)
                                {
                                    // Typ 12 - PRIHLASENE DOKLADY
                                    vPrihlaseneDoklady.Add(vDoklad.GetChduId(), vDoklad);
                                }
                            }
                            vStartBlock = vStartBlock - vStamp.MessageBlockNumber;
                        }
                        else
                            vStartBlock = vStartBlock - (vBlockIndex.BlockNumber == 0 ? 1 : vBlockIndex.BlockNumber);
                    }
                    else
                        if (vBlockIndex != null)
                        vStartBlock = vStartBlock - (vBlockIndex.BlockNumber == 0 ? 1 : vBlockIndex.BlockNumber);
                    else
                        vStartBlock--;
                }

                // Doplnenie dokladov z retazca chybnych blokov
                if (vLastStamp != null)
                {
                    // Starting from the oldest stamp's LastFailBlock, each step follows
                    // BeforeFailBlock until -1, an unreadable message or a missing stamp is
                    // reached. Entries on this chain are not checked against DatumOd or DatumDo.
                    long vStampStart = vLastStamp.Stamp.LastFailBlock;
                    while (vStampStart != -1)
                    {
                        vMessage = GetChduDriver().ReadMessage(vStampStart);
                        if ((vMessage == null) || (vMessage.Stamp == null))
                            break;
                        TaxisDokladInfo vDoklad = new TaxisDokladInfo()
                        {
                            DatumVystavenia = vMessage.Stamp.Date,
                            ExterneCislo = vMessage.Stamp.ExternalId,
                            HodnotaDokladu = vMessage.Stamp.Amount,
                            TypDokladu = vMessage.Stamp.ReceiptType,
                            PoradoveCislo = vMessage.Stamp.ReceiptNumber,
                            IdentifikatorBlokuChdu = vMessage.GetUniqueBlockIdentifier(GetChduDriver(), true)
                        };
                        // A FirstLoginMessageBlock of -1 falls back to the message's own start
                        // block.
                        vDoklad.SetFirstMessageBlock(vMessage.Stamp.FirstLoginMessageBlock == -1 ? vMessage.StartBlockID :
                                                    vMessage.Stamp.FirstLoginMessageBlock);

                        // Documents already found in the main walk are skipped, but the chain walk
                        // still continues past them.
                        if (!vNeprihlaseneDoklady.ContainsKey(vDoklad.GetChduId()))
                        {
                            // Hladanie podla CHDU bloku
                            if (vPrihlaseneDoklady.ContainsKey(vDoklad.GetChduId()))
                            {
                                TaxisDokladInfo vPrihlDoklad = vPrihlaseneDoklady[vDoklad.GetChduId()];
                                vDoklad.DatumPrihlasenia = vPrihlDoklad.DatumVystavenia;
                            }
                            // Hladanie podla EID
                            else if (vPrihlaseneDoklady.ContainsKey(vDoklad.ExterneCislo))
                            {
                                TaxisDokladInfo vPrihlDoklad = vPrihlaseneDoklady[vDoklad.ExterneCislo];
                                vDoklad.DatumPrihlasenia = vPrihlDoklad.DatumVystavenia;
                            }
                            // Hladanie podla PID
                            else if (vPrihlaseneDoklady.ContainsKey(vDoklad.GetPoid()))
                            {
                                TaxisDokladInfo vPrihlDoklad = vPrihlaseneDoklady[vDoklad.GetPoid()];
                                vDoklad.DatumPrihlasenia = vPrihlDoklad.DatumVystavenia;
                            }
                            if (vDoklad.DatumPrihlasenia == null)
                                vPocetAktualneNeprihlaseny++;
                            vNeprihlaseneDoklady.Add(vDoklad.GetChduId(), vDoklad);
                        }

                        vStampStart = vMessage.Stamp.BeforeFailBlock;
                    }
                }

                // Zadefinovanie zoznamu neprihlasenych dokladov
                List<TaxisDokladInfo> vZoznamNeprihlDokladov = vNeprihlaseneDoklady.Values.ToList<TaxisDokladInfo>();
                // The list is sorted by issue date in ascending order. List.Sort is not stable, so
                // documents with equal dates may come in any order.
                vZoznamNeprihlDokladov.Sort(delegate(TaxisDokladInfo Doklad1, TaxisDokladInfo Doklad2)
                {
                    return Doklad1.DatumVystavenia.CompareTo(Doklad2.DatumVystavenia);
                });

                // Tlac rekapitulacie
                PrireTia.PrintParams pars = new PrintParams();
                // The date and time parts of each bound are passed as separate template fields.
                pars.Add("DatumOd", String.Format("{0:yyyy-MM-dd}", pPars.DatumOd));
                pars.Add("DatumDo", String.Format("{0:yyyy-MM-dd}", pPars.DatumDo));
                pars.Add("CasOd", String.Format("{0:HH:mm:ss}", pPars.DatumOd));
                pars.Add("CasDo", String.Format("{0:HH:mm:ss}", pPars.DatumDo));
                // PocetNeprihlasenych is the unmatched count, while the printed list contains
                // every offline document, whether or not it was matched.
                pars.Add("PocetNeprihlasenych", vPocetAktualneNeprihlaseny.ToString());

                String vText = string.Empty;
                // With no documents nothing is printed and HTML stays an empty string.
                if (vZoznamNeprihlDokladov.Count > 0) 
                {
                    vText = prireTia.PrintTextSpecial("RNU", pars, null, null, vZoznamNeprihlDokladov.ToArray(), pPars.TlacVystup, 
                        EMessageType.NonFiscalPrint, pPars.Printer);
                }

                TaxisStavOfflineDoklStatus vStatus = new TaxisStavOfflineDoklStatus();
                vStatus.NeprihlaseneDoklady = vZoznamNeprihlDokladov.ToArray();
                vStatus.PocetAktualneNeprihlasenych = vPocetAktualneNeprihlaseny;
                vStatus.HTML = vText;
                return vStatus;
            }
            catch (Exception e)
            {
                return new TaxisStavOfflineDoklStatus(e);
            }
        }

        /// <summary>
        /// Funkcia vykona zmenovu uzavierku.
        /// </summary>
        /// <returns></returns>
        private TaxisZmenovaUzavierkaStatus CreateZmenovaUzavierka(TaxisZmenovaUzavierkaParams pPars)
        {
            // The status is created outside the try so the catch can return any closure and HTML
            // produced before the failure.
            TaxisZmenovaUzavierkaStatus vStatus = new TaxisZmenovaUzavierkaStatus();
            try
            {
                // MinValue leaves the start open, so CreateIntervalovaUzavierka takes the start
                // date from the stamps it finds.
                DateTime vDatumOd = DateTime.MinValue;
                // Hladanie posledneho bloku uzavierky
                long vLastCloseBlock = GetChduDriver().FindLastBlock(new PrireTia.CHDU.EMessageType[] { EMessageType.PeriodClose }, -1);
                
                // Ak nenajde Mesacny uzavierkovy blok hlada preventivny uzavierkovy blok
                if (vLastCloseBlock == -1)
                {
                    // When no PeriodClose block exists, the last PeriodCloseTry block is used. If
                    // that is also missing, -1 is passed on as the block limit.
                    vLastCloseBlock = GetChduDriver().FindLastBlock(new PrireTia.CHDU.EMessageType[] { EMessageType.PeriodCloseTry }, -1);
                }
                else
                {
                    MessageStamp vLastCloseStamp = GetChduDriver().ReadMessageStamp(vLastCloseBlock);
                    // A last close more than 31 days before today moves the start to the first day
                    // of the current month at midnight. For example, 40 days gives 40 > 31, while
                    // exactly 31 days keeps the open start.
                    if ((vLastCloseStamp != null) && ((DateTime.Today.Date - vLastCloseStamp.Date.Date).TotalDays > 31))
                        vDatumOd = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
                }

                // The interval runs from the last close block up to now with printing disabled, so
                // the call only builds the data.
                IntervalovaUzavierkaPars vUzavierkaPars = new IntervalovaUzavierkaPars();
                vUzavierkaPars.DatumOd = vDatumOd;
                vUzavierkaPars.DatumDo = DateTime.Now;
                vUzavierkaPars.SetBlockFrom(vLastCloseBlock);
                vUzavierkaPars.RozpisDph = pPars.RozpisDph;
                vUzavierkaPars.TlacVystup = TlacVystup.Nie;

                IntervalovaUzavierkaStatus ius = CreateIntervalovaUzavierka(vUzavierkaPars);
                if (!ius.OK)
                {
                    vStatus.OK = false;
                    vStatus.ErrorCode = ius.ErrorCode;
                    vStatus.Message = ius.Message;
                    return vStatus;
                }
                // The closure is stored in the status before any write or print, so later failures
                // still return it.
                vStatus.Uzavierka = ius.Uzavierka;

                if (!pPars.Predbezna)
                {
                    // A final run serializes the closure into a new PeriodClose block, and that
                    // block becomes the lower bound of the next run. A preliminary run writes
                    // nothing, so the next run starts from the same block.
                    ChduResultWriteBlock vResultWrite = GetChduDriver().WriteBytes(EMessageType.PeriodClose,
                        BConvert.GetObjectBytes(ius.Uzavierka), null, false);
                    vStatus.UniqueBlockIdentifier = vResultWrite.UniqueBlockIdentifier;
                }

                // Ak je nastavena tlac alebo odoslanie mailom
                if ((pPars.TlacVystup != TlacVystup.Nie) || HasMailRecipient(pPars.GetRestAction()))
                {
                    PrintParams localParams = null;
                    if (pPars.Predbezna)
                    {
                        localParams = new PrintParams();
                        localParams.AddPrintParam("Titul", "PREDBEZNÁ");
                    }

                    // A preliminary run adds the "Titul" parameter to the "ZMU" template. Only the
                    // HTML is copied, so a print error does not change vStatus.OK.
                    ius = PrintUzavierkaReport(ius.Uzavierka, pPars.TlacVystup, "ZMU", localParams, pPars.Printer);
                    vStatus.HTML = ius.HTML;
                }

                if (pPars.RekapitulaciaND)
                {
                    TaxisStavOfflineDoklParams vStavOfParams = new TaxisStavOfflineDoklParams();
                    // The recap uses the closure's resolved date range, which may come from stamps
                    // when the start was open.
                    vStavOfParams.DatumOd = vStatus.Uzavierka.DatumUzavierkyOd;
                    vStavOfParams.DatumDo = vStatus.Uzavierka.DatumUzavierkyDo;
                    vStavOfParams.TlacVystup = pPars.TlacVystup;
                    TaxisStavOfflineDoklStatus vRekapitulacieStatus = RekapitulaciaNeprihlDokladov(vStavOfParams);

                    vStatus.HTML_Rekapitulacie = vRekapitulacieStatus.HTML;
                    vStatus.NeprihlaseneDoklady = vRekapitulacieStatus.NeprihlaseneDoklady;
                }

                if (!pPars.Predbezna)
                    SendDocumentByMail(pPars.GetRestAction(), "VYCTENIE_ZU", vStatus.HTML + Environment.NewLine + Environment.NewLine + vStatus.HTML_Rekapitulacie, null);
            }
            catch (Exception e)
            {
                // The error status keeps the closure and HTML produced before the exception.
                return new TaxisZmenovaUzavierkaStatus(e) 
                {
                    Uzavierka = vStatus.Uzavierka,
                    HTML = vStatus.HTML,
                };
            }
            return vStatus;
        }
    }
}
