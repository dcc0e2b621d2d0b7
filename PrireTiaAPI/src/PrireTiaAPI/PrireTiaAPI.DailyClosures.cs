/*
 * Builds a daily closure by walking CHDU blocks backwards from the newest block, summing the
 * receipt stamps of one past day into a DennaUzavierka, and writes it as a DennaUzavierka message.
 * Each closure's stamp links to the previous closure through BeforeFinancialStatement, and
 * ReadClosureMessages follows that chain back to list closures in a date range. PrintClosureReport
 * runs CreateDailyClosure first, so a pending closure is written before it is looked up and
 * printed. The public-facing readers and the printer forward to PostRestAction instead when
 * restSettings is set.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using PrireTia;
using PrireTia.CHDU;


namespace PrireTiaAPI
{
	public partial class PrireTiaAPI
	{
		/// <summary>
		/// Returns Vypnuta when closures are off. Returns Nevytvorena when the last statement or
		/// last receipt is dated today or later, or both fall on the same day. Otherwise it counts
		/// only the newest past day that has receipts: the first non-empty stamp dated before today
		/// fixes DatumUzavierky, and later (older) stamps count only if they share that date.
		/// </summary>
		private EStavVytvoreniaUzavierky CreateDailyClosure()
		{
			ChduStoredInfo chduinfo = prireTia.GetChduStoredInfo();

			if (chduinfo.LastFinancialStatementDT.Date >= DateTime.Today ||
				chduinfo.LastReceiptDate.Date >= DateTime.Today ||
				chduinfo.LastReceiptDate.Date == chduinfo.LastFinancialStatementDT.Date ||
				financialStatementType == ETypeFinantialStatement.Off)
			{
				// Off is tested again here because the combined test above lets it through
				// alongside the date checks.
				if (financialStatementType == ETypeFinantialStatement.Off)
					return EStavVytvoreniaUzavierky.Vypnuta;

				return EStavVytvoreniaUzavierky.Nevytvorena;
			}

			DennaUzavierka uzavierka = new DennaUzavierka();
			MessageStamp stamp = GetChduDriver().CreateMessageStamp();
			// Stays 0 when there is no opening message, so the scan below runs down to block 1 and
			// never reads block 0.
			long previousLatestFinStatementBlockId = 0;
			EMessageType msgTypeStart = EMessageType.AddSerialNumber;
			// For an opening message of any type other than DennaUzavierka or AddSerialNumber,
			// only msgTypeStart and the lower scan bound are taken from it.
			ChduMessage msgStart = GetLastOpeningMessage();

			if (msgStart != null)
			{
				msgTypeStart = msgStart.StartBlockIndex.MessageType;
				previousLatestFinStatementBlockId = msgStart.StartBlockID;

				if (msgStart.StartBlockIndex.MessageType == EMessageType.DennaUzavierka)
				{
					uzavierka.PredchadzajucaUzavierka = msgStart.StartBlockID;
					// The closure starts right after the previous closure's blocks, e.g. a closure
					// at block 120 spanning 2 blocks gives 122.
					uzavierka.PrvyBlok = msgStart.StartBlockID + msgStart.BlockCount;

					// Opening balances carry over from the previous closure's ending balances; if
					// deserialization yields null they keep their defaults.
					DennaUzavierka prev = BConvert.GetObject(msgStart.RequestData, typeof(DennaUzavierka)) as DennaUzavierka;

					if (prev != null)
					{
						uzavierka.PociatocnyZostatok = prev.KonecnyZostatok;
						uzavierka.PociatocnyZostatok_P2 = prev.KonecnyZostatok_P2;
						uzavierka.PociatocnyZostatok_P3 = prev.KonecnyZostatok_P3;
						uzavierka.PociatocnyZostatok_P4 = prev.KonecnyZostatok_P4;
						uzavierka.PociatocnyZostatok_P5 = prev.KonecnyZostatok_P5;
					}

					// Links the new closure to the previous one; ReadClosureMessages walks this
					// link backwards.
					stamp.BeforeFinancialStatement = previousLatestFinStatementBlockId;
				}
				else if (msgStart.StartBlockIndex.MessageType == EMessageType.AddSerialNumber)
				{
					// -1 marks that there is no earlier closure.
					uzavierka.PredchadzajucaUzavierka = -1;
					uzavierka.PrvyBlok = msgStart.StartBlockID + msgStart.BlockCount;
					uzavierka.PociatocnyZostatok = 0;
					uzavierka.PociatocnyZostatok_P2 = 0;
					uzavierka.PociatocnyZostatok_P3 = 0;
					uzavierka.PociatocnyZostatok_P4 = 0;
					uzavierka.PociatocnyZostatok_P5 = 0;
				}
			}

			long blockIndex = GetChduDriver().GetUsedBlockCount() - 1;
			long failBlockIndex = long.MaxValue;
			long firstblockID = previousLatestFinStatementBlockId;

			// The previous start block itself is the lower bound and is never read.
			while (blockIndex > firstblockID)
			{
				ChduBlockIndex index = GetChduDriver().ReadBlockIndex(blockIndex);

				// Only stamp messages of these six receipt-related types are read as stamp blocks;
				// every other block is skipped using its index's block count below.
				if (index.IsStampMessage)
					if (index.MessageType == EMessageType.PrihlaseniaDokladu ||
						index.MessageType == EMessageType.NeprihlaseniaDokladu ||
						index.MessageType == EMessageType.PrihlaseniaDokladuEKasa ||
						index.MessageType == EMessageType.NeprihlaseniaDokladuEKasa ||
						index.MessageType == EMessageType.Oprava ||
						index.MessageType == EMessageType.Zamena)
					{
						MessageStampBlock block = GetChduDriver().ReadStampBlock(blockIndex);

						if (block != null)
						{
							if (blockIndex == long.MaxValue)
								blockIndex = block.BlockId;

							// Day-boundary checks apply only once the closure day is fixed by a
							// counted block.
							if (uzavierka.DatumUzavierky != DateTime.MinValue)
								if (block.Stamp != null)
									if (financialStatementType != ETypeFinantialStatement.Off)
									{
										// Reaching a stamp from an earlier day ends the scan:
										// always under LastDay, and under LastOrLastDay only when
										// the scan did not start from a previous closure. With a
										// previous closure under LastOrLastDay, older-day stamps
										// are skipped and the opening balance stays the
										// carried-over one.
										bool isCondition1 = financialStatementType == ETypeFinantialStatement.LastOrLastDay && msgTypeStart != EMessageType.DennaUzavierka && uzavierka.DatumUzavierky.Date > block.Stamp.Date.Date;
										bool isCondition2 = financialStatementType == ETypeFinantialStatement.LastDay && uzavierka.DatumUzavierky.Date > block.Stamp.Date.Date;

										if (isCondition1 || isCondition2)
										{
											// The closure starts right after this older-day stamp,
											// and that stamp's running totals become the opening
											// balances, e.g. older stamp at block 500 gives
											// PrvyBlok 501.
											uzavierka.PrvyBlok = blockIndex + 1;
											uzavierka.PociatocnyZostatok = block.Stamp.Total_P1;
											uzavierka.PociatocnyZostatok_P2 = block.Stamp.Total_P2;
											uzavierka.PociatocnyZostatok_P3 = block.Stamp.Total_P3;
											uzavierka.PociatocnyZostatok_P4 = block.Stamp.Total_P4;
											uzavierka.PociatocnyZostatok_P5 = block.Stamp.Total_P5;
											break;
										}
									}

							if (block.Stamp != null)
								if (uzavierka.DatumUzavierky == DateTime.MinValue || block.Stamp.Date.Date == uzavierka.DatumUzavierky.Date)
									if (block.Stamp.Date.Date < DateTime.Today)
									{
										if (failBlockIndex == long.MaxValue)
											failBlockIndex = block.Stamp.LastFailBlock;

										bool isnotEmptyBlock = false;

										// Registered receipts (PrihlaseniaDokladu) and
										// unregistered ones (NeprihlaseniaDokladu) go to separate
										// count and sum groups. DatumPrvehoNeprihlDokladu is
										// overwritten on each unregistered receipt; since the scan
										// runs from new to old, the value left is the oldest
										// unregistered receipt of the day.
										switch (block.Stamp.GetReceiptType())
										{
											case EReceiptType.Vklad:
												if (block.MessageType == EMessageType.PrihlaseniaDokladu)
												{
													uzavierka.PocetPrihlasene.Vklad++;
													uzavierka.PocetPrihlasene.PlatidlaVklad.prAddCount(block.Stamp);

													uzavierka.SumaPrihlasene.Vklad += block.Stamp.Amount;
													uzavierka.SumaPrihlasene.PlatidlaVklad.prAddAmount(block.Stamp);

													isnotEmptyBlock = true;
												}
												else if (block.MessageType == EMessageType.NeprihlaseniaDokladu)
												{
													uzavierka.PocetNeprihlasene.Vklad++;
													uzavierka.PocetNeprihlasene.PlatidlaVklad.prAddCount(block.Stamp);

													uzavierka.SumaNeprihlasene.Vklad += block.Stamp.Amount;
													uzavierka.SumaNeprihlasene.PlatidlaVklad.prAddAmount(block.Stamp);

													uzavierka.DatumPrvehoNeprihlDokladu = block.Stamp.Date;

													isnotEmptyBlock = true;
												}
												break;

											case EReceiptType.Vyber:
												if (block.MessageType == EMessageType.PrihlaseniaDokladu)
												{
													uzavierka.PocetPrihlasene.Vyber++;
													uzavierka.PocetPrihlasene.PlatidlaVyber.prAddCount(block.Stamp);

													uzavierka.SumaPrihlasene.Vyber += block.Stamp.Amount;
													uzavierka.SumaPrihlasene.PlatidlaVyber.prAddAmount(block.Stamp);

													isnotEmptyBlock = true;
												}
												else if (block.MessageType == EMessageType.NeprihlaseniaDokladu)
												{
													uzavierka.PocetNeprihlasene.Vyber++;
													uzavierka.PocetNeprihlasene.PlatidlaVyber.prAddCount(block.Stamp);

													uzavierka.SumaNeprihlasene.Vyber += block.Stamp.Amount;
													uzavierka.SumaNeprihlasene.PlatidlaVyber.prAddAmount(block.Stamp);

													uzavierka.DatumPrvehoNeprihlDokladu = block.Stamp.Date;

													isnotEmptyBlock = true;
												}
												break;

											case EReceiptType.PokladnicnyDoklad:
												if (block.MessageType == EMessageType.PrihlaseniaDokladu)
												{
													uzavierka.PocetPrihlasene.PokladnicnyDoklad++;
													uzavierka.PocetPrihlasene.PlatidlaPokladnicnyDoklad.prAddCount(block.Stamp);

													uzavierka.SumaPrihlasene.PokladnicnyDoklad += block.Stamp.Amount;
													uzavierka.SumaPrihlasene.PlatidlaPokladnicnyDoklad.prAddAmount(block.Stamp);

													isnotEmptyBlock = true;
												}
												else if (block.MessageType == EMessageType.NeprihlaseniaDokladu)
												{
													uzavierka.PocetNeprihlasene.PokladnicnyDoklad++;
													uzavierka.PocetNeprihlasene.PlatidlaPokladnicnyDoklad.prAddCount(block.Stamp);

													uzavierka.SumaNeprihlasene.PokladnicnyDoklad += block.Stamp.Amount;
													uzavierka.SumaNeprihlasene.PlatidlaPokladnicnyDoklad.prAddAmount(block.Stamp);

													uzavierka.DatumPrvehoNeprihlDokladu = block.Stamp.Date;

													isnotEmptyBlock = true;
												}
												break;

											case EReceiptType.UhradaFaktury:
												if (block.MessageType == EMessageType.PrihlaseniaDokladu)
												{
													uzavierka.PocetPrihlasene.UhradaFaktury++;
													uzavierka.PocetPrihlasene.PlatidlaUhradaFaktury.prAddCount(block.Stamp);

													uzavierka.SumaPrihlasene.UhradaFaktury += block.Stamp.Amount;
													uzavierka.SumaPrihlasene.PlatidlaUhradaFaktury.prAddAmount(block.Stamp);

													isnotEmptyBlock = true;
												}
												else if (block.MessageType == EMessageType.NeprihlaseniaDokladu)
												{
													uzavierka.PocetNeprihlasene.UhradaFaktury++;
													uzavierka.PocetNeprihlasene.PlatidlaUhradaFaktury.prAddCount(block.Stamp);

													uzavierka.SumaNeprihlasene.UhradaFaktury += block.Stamp.Amount;
													uzavierka.SumaNeprihlasene.PlatidlaUhradaFaktury.prAddAmount(block.Stamp);

													uzavierka.DatumPrvehoNeprihlDokladu = block.Stamp.Date;

													isnotEmptyBlock = true;
												}
												break;

											// Oprava is counted only in the registered groups, and
											// only when the block type is Oprava as well.
											case EReceiptType.Oprava:
												if (block.MessageType == EMessageType.Oprava)
												{
													uzavierka.PocetPrihlasene.Oprava++;
													uzavierka.PocetPrihlasene.PlatidlaOprava.prAddCount(block.Stamp);

													uzavierka.SumaPrihlasene.Oprava += block.Stamp.Amount;
													uzavierka.SumaPrihlasene.PlatidlaOprava.prAddAmount(block.Stamp);

													isnotEmptyBlock = true;
												}
												break;

											// Zamena adds to the count and the per-tender amounts
											// but not to a Zamena sum.
											case EReceiptType.Zamena:
												if (block.MessageType == EMessageType.Zamena)
												{
													uzavierka.PocetPrihlasene.Zamena++;
													uzavierka.PocetPrihlasene.PlatidlaZamena.prAddCount(block.Stamp);

													uzavierka.SumaPrihlasene.PlatidlaZamena.prAddAmount(block.Stamp);

													isnotEmptyBlock = true;
												}
												break;

											// Vratenie is counted under Poloha only for the eKasa
											// block types, and no amounts are added.
											case EReceiptType.Vratenie:
												if (block.MessageType == EMessageType.PrihlaseniaDokladuEKasa)
												{
													uzavierka.PocetPrihlasene.Poloha++;

													isnotEmptyBlock = true;
												}
												else if (block.MessageType == EMessageType.NeprihlaseniaDokladuEKasa)
												{
													uzavierka.PocetNeprihlasene.Poloha++;
													uzavierka.DatumPrvehoNeprihlDokladu = block.Stamp.Date;

													isnotEmptyBlock = true;
												}
												break;
										}

										// The first counted block met is the newest of the day, so
										// its running totals are the ending balances and its id is
										// the last block.
										if (isnotEmptyBlock && uzavierka.DatumUzavierky == DateTime.MinValue)
										{
											uzavierka.DatumUzavierky = block.Stamp.Date.Date;
											uzavierka.KonecnyZostatok = block.Stamp.Total_P1;
											uzavierka.KonecnyZostatok_P2 = block.Stamp.Total_P2;
											uzavierka.KonecnyZostatok_P3 = block.Stamp.Total_P3;
											uzavierka.KonecnyZostatok_P4 = block.Stamp.Total_P4;
											uzavierka.KonecnyZostatok_P5 = block.Stamp.Total_P5;

											uzavierka.PoslednyBlok = block.BlockId;
										}

										if (failBlockIndex != -1)
											if (block.MessageType == EMessageType.NeprihlaseniaDokladu ||
												block.MessageType == EMessageType.NeprihlaseniaDokladuEKasa ||
												block.MessageType == EMessageType.PotvrdenieOSpracovani ||
												block.MessageType == EMessageType.PotvrdenieOSpracovaniEKasa ||
												block.MessageType == EMessageType.Pohyb ||
												block.MessageType == EMessageType.PohybEKasa ||
												block.MessageType == EMessageType.Negacia ||
												block.MessageType == EMessageType.NegaciaEKasa)
											{
												failBlockIndex = block.Stamp.BeforeFailBlock;
											}
									}
							// Steps over the whole message, at least one block, so a multi-block
							// message is not read again from its middle.
							blockIndex -= block.MessageBlockNumber == 0 ? 1 : block.MessageBlockNumber;
						}
						else
						{
							// An unreadable stamp block is skipped one block at a time.
							blockIndex--;
						}
						continue;
					}

				// Non-stamp blocks and stamp blocks of other types are skipped by their index's
				// block count, or by one block if that count is zero.
				if (index != null)
					blockIndex -= index.BlockNumber == 0 ? 1 : index.BlockNumber;
				else
					blockIndex--;
			}

			// Adds every registered and unregistered count; zero means no receipts were found and
			// nothing is written.
			if (uzavierka.PocetNeprihlasene.Oprava + uzavierka.PocetNeprihlasene.PokladnicnyDoklad + uzavierka.PocetNeprihlasene.Poloha +
				uzavierka.PocetNeprihlasene.UhradaFaktury + uzavierka.PocetNeprihlasene.Vklad + uzavierka.PocetNeprihlasene.Vyber + uzavierka.PocetNeprihlasene.Zamena +
				uzavierka.PocetPrihlasene.Oprava + uzavierka.PocetPrihlasene.PokladnicnyDoklad + uzavierka.PocetPrihlasene.Poloha +
				uzavierka.PocetPrihlasene.UhradaFaktury + uzavierka.PocetPrihlasene.Vklad + uzavierka.PocetPrihlasene.Vyber + uzavierka.PocetPrihlasene.Zamena > 0)
			{
				uzavierka.DatumVytvorenia = DateTime.Now;
				// The stamp time is the last millisecond of the closure day, so a whole-day query
				// such as the one PrintClosureReport builds finds it.
				stamp.Date = new DateTime(uzavierka.DatumUzavierky.Year, uzavierka.DatumUzavierky.Month, uzavierka.DatumUzavierky.Day, 23, 59, 59, 999);

				GetChduDriver().WriteBytes(EMessageType.DennaUzavierka, BConvert.GetObjectBytes(uzavierka), stamp, false);

				return EStavVytvoreniaUzavierky.Vytvorena;
			}

			return EStavVytvoreniaUzavierky.NieSuDoklady;
		}
		/// <summary>
		/// Starts at the newest closure and follows each stamp's BeforeFinancialStatement back,
		/// keeping those dated within start and end. It stops at the first closure older than
		/// start, at a missing stamp, or at the -1 link. The result is reversed, so it runs oldest
		/// first.
		/// </summary>
		private List<ChduMessage> ReadClosureMessages(DateTime start, DateTime end)
		{
			ChduMessage msg = null;
			List<ChduMessage> msgs = new List<ChduMessage>();

			try
			{
				msg = GetChduDriver().ReadLastMessage(new EMessageType[] { EMessageType.DennaUzavierka });
			}
			catch (PrireTiaException e)
			{
				// No closure written yet gives an empty list, returned before the SaveState
				// request below; any other CHDU error propagates.
				if (e.ErrorCode == (int)PrireTiaErrorCode.Chdu.MissingMessage)
					return msgs;

				throw e;
			}

			while (msg != null)
			{
				if (msg.Stamp == null)
					break;

				if (msg.Stamp.Date >= start && msg.Stamp.Date <= end)
				{
					msgs.Add(msg);
				}
				else if (msg.Stamp.Date < start)
				{
					break;
				}

				if (msg.Stamp.BeforeFinancialStatement == -1)
					break;

				msg = GetChduDriver().ReadMessage(msg.Stamp.BeforeFinancialStatement);
			}

			if (msgs.Count > 0)
				msgs.Reverse();

			// Sent on every path that read at least the newest closure, even when none fell in the
			// range.
			SendBosRequest(ReportMode.SaveState);

			return msgs;
		}
		/// <summary>
		/// Gets closures in the date range from prireTia's own message filter instead of walking
		/// the closure chain.
		/// </summary>
		private List<ChduMessage> FilterClosureMessages(DateTime start, DateTime end)
		{
			return prireTia.GetChduMessages(new ChduFilterMessages { StartDate = start, EndDate = end, MessageTypes = new EMessageType[] { EMessageType.DennaUzavierka } });
		}
		/// <summary>
		/// Reports OK with zero or one closure: empty when none exists yet or the stored data does
		/// not deserialize, otherwise just the newest closure.
		/// </summary>
		private DennaUzavierkaStatus GetLastDailyClosureStatus()
		{
			DennaUzavierka uzavierka = null;

			try
			{
				ChduMessage msg = GetChduDriver().ReadLastMessage(new EMessageType[] { EMessageType.DennaUzavierka });

				uzavierka = BConvert.GetObject(msg.RequestData, typeof(DennaUzavierka)) as DennaUzavierka;
			}
			catch (PrireTiaException e)
			{
				if (e.ErrorCode == (int)PrireTiaErrorCode.Chdu.MissingMessage)
					return new DennaUzavierkaStatus { OK = true, DenneUzavierky = new DennaUzavierka[0] };

				throw e;
			}

			return new DennaUzavierkaStatus { OK = true, DenneUzavierky = uzavierka == null ? new DennaUzavierka[0] : new DennaUzavierka[] { uzavierka } };
		}
		/// <summary>
		/// Closures whose data does not deserialize are dropped; the rest keep ReadClosureMessages'
		/// oldest-first order.
		/// </summary>
		private DennaUzavierkaStatus GetDailyClosures(DennaUzavierkaPars pars)
		{
			if (restSettings != null)
				return (DennaUzavierkaStatus)PostRestAction(pars);

			List<DennaUzavierka> uzavierky = new List<DennaUzavierka>();

			foreach (ChduMessage msg in ReadClosureMessages(pars.DatumOd, pars.DatumDo))
			{
				DennaUzavierka uzavierka = BConvert.GetObject(msg.RequestData, typeof(DennaUzavierka)) as DennaUzavierka;

				if (uzavierka != null)
					uzavierky.Add(uzavierka);
			}

			return new DennaUzavierkaStatus { OK = true, DenneUzavierky = uzavierky.ToArray() };
		}
		/// <summary>
		/// Always reports OK; the closure content comes from BuildDailyClosure for today.
		/// </summary>
		private PredbeznaUzavierkaStatus GetPreliminaryClosureStatus()
		{
			return new PredbeznaUzavierkaStatus { OK = true, DennaUzavierka = BuildDailyClosure(DateTime.Today) };
		}
		/// <summary>
		/// Tries to create a pending closure first and ignores its result, then prints either the
		/// newest closure or one from the given day.
		/// </summary>
		private TlacUzavierkyStatus PrintClosureReport(TlacUzavierkyPars pars)
		{
			if (restSettings != null)
				return (TlacUzavierkyStatus)PostRestAction(pars);

			CreateDailyClosure();
			DennaUzavierkaStatus stat = null;

			if (pars.VytlacPoslednu)
			{
				stat = GetLastDailyClosureStatus();
			}
			else
			{
				DennaUzavierkaPars upars = new DennaUzavierkaPars();
				// Covers the whole day up to the same 23:59:59.999 time that CreateDailyClosure
				// stamps on a closure.
				upars.DatumOd = new DateTime(pars.Datum.Year, pars.Datum.Month, pars.Datum.Day, 0, 0, 0, 0);
				upars.DatumDo = new DateTime(pars.Datum.Year, pars.Datum.Month, pars.Datum.Day, 23, 59, 59, 999);

				stat = GetDailyClosures(upars);
			}

			if (!stat.OK)
				return new TlacUzavierkyStatus(stat);

			// An empty result becomes a MissingFinancialStatement error naming the requested date,
			// even when the newest closure was asked for.
			if (stat.DenneUzavierky.Length == 0)
			{
				return new TlacUzavierkyStatus { OK = false, ErrorCode = (int)PrireTiaErrorCode.Chdu.MissingFinancialStatement, Message = string.Format("Pre dátum {0} neexistuje Denná uzávierka.", pars.Datum) };
			}

			// For a day with several closures, the first element is the oldest one because the
			// list is ordered oldest first.
			return PrintDennaUzavierka(stat.DenneUzavierky[0], pars.TlacVystup, false, pars.Printer);
		}
	}
}
