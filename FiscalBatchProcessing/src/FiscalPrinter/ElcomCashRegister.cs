/*
 * Drives a fiscal cash register through the CCommLib library for the batch processor's fiscal
 * device interface, turning each receipt step into a library call. Open parses configuration lines
 * into port, speed, register type and country, then initializes the library, selects the register,
 * sets the serial port and connects. A Begin call opens a receipt and sets transactionType, and it
 * also clears returnReceiptUid for refunds. SaleItem, AdjustItem, PrintRecCash and Payment read
 * that state to pick the ReceiptCommand code and to refuse items that do not fit the open receipt,
 * and EndFiscalReceipt closes the receipt. Money and quantities arrive as integers in thousandths
 * and are sent as invariant-culture decimals. Most members return 0 on success, -1 when the device
 * or a check rejects the call, and -2 on an exception or an unsupported call.
 */
using Elcom.ElcommLib;
using FiscalBatchProcessing;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace FiscalPrinter
{
	internal partial class ElcomCashRegister : FiscalDeviceAdapter.IFiscalDevice
	{
		/// <summary>
		/// MapPaymentType returns this for any name that matches none of its three cases.
		/// </summary>
		private const int UnknownPaymentType = 20;

		/// <summary>
		/// Created in the constructor and prepared by Open, which initializes and connects it;
		/// every device call in this class goes through it.
		/// </summary>
		private CCommLib commLib;

		private Logger logger;

		/// <summary>
		/// Read and written only through GetCountDailyReport and SetCountDailyReport.
		/// </summary>
		private int deviceNumber;

		/// <summary>
		/// Set from the CashRegisterType configuration line, otherwise 0, and cast to
		/// eCashRegisterUID when Open selects the active register.
		/// </summary>
		private int cashRegisterType;

		private string source;

		/// <summary>
		/// Starts at 1; a CashRegisterFiscal line sets it to 1 only for the exact text "true" and
		/// to 0 for anything else.
		/// </summary>
		private int fiscal;

		/// <summary>
		/// Passed to Initialize in Open. Starts as "SK"; a CashRegisterCountry line replaces it
		/// with SK, CZ or EN, or with an empty string for any other value.
		/// </summary>
		private string country;

		/// <summary>
		/// Together with baudRate this builds the port setting in Open, e.g. port 3 and speed
		/// 115200 give "COM3:115200,n,8,1".
		/// </summary>
		private int comPort;

		private int baudRate;

		/// <summary>
		/// Kind of receipt now open: 0 after Open, 1 sale, 2 refund, 3 invoice, 4 cash-in, 5
		/// cash-out. SaleItem and PrintRecCash pick their command or reject the call from this
		/// value.
		/// </summary>
		private int transactionType;

		/// <summary>
		/// During a refund this stays empty until the first negative item. It then holds the
		/// original receipt UID taken from the first "V" item, or the "°" marker once BR has gone
		/// out without a UID.
		/// </summary>
		private string returnReceiptUid;

		private bool receiptFlag;

		private int statusFlags;

		public int GetCountDailyReport()
		{
			return deviceNumber;
		}

		public void SetCountDailyReport(int value)
		{
			deviceNumber = value;
		}

		public int GetStatus()
		{
			return statusFlags;
		}

		public List<ReceiptEntry> Entries = new List<ReceiptEntry>();

		/// <summary>
		/// Defaults fiscal to 1 and country to "SK", so Open has a country even when the
		/// configuration has no CashRegisterCountry line.
		/// </summary>
		public ElcomCashRegister(Logger logger, string source)
		{
			commLib = new CCommLib();
			this.logger = logger;
			this.source = source;
			fiscal = 1;
			country = "SK";
		}

		public int Open(List<string> configuration)
		{
			try
			{
				// A configuration error is only logged. Open then carries on with the values read
				// before the bad line and with the defaults for everything after it.
				if (!ReadConfiguration(configuration))
				{
					logger.Log(string.Format("ConfigurationRead() Error: Chyba v konfiguračnom súbore !"), TerminalMode.LegacyExtended, "Euro_eKasa");
				}
				logger.Log(string.Format("Initialize(" + country + ")"), TerminalMode.Extended, "Euro_eKasa");
				// The four setup calls run in a fixed order: initialize with the country, select
				// the register model, set the port, connect. The first non-zero result is looked
				// up as text, logged, and ends Open with -1.
				eGRetVal result = commLib.Initialize(country);
				if (result != 0)
				{
					string errorText;
					commLib.GetErrorText(result, out errorText);
					logger.Log(string.Format("Initialize() error: {0} - {1} !", result, errorText), TerminalMode.LegacyExtended, "Euro_eKasa");
					return -1;
				}
				logger.Log(string.Format("SetActiveCashRegister(" + cashRegisterType + ")"), TerminalMode.Extended, "Euro_eKasa");
				result = commLib.SetActiveCashRegister((eCashRegisterUID)cashRegisterType);
				if (result != 0)
				{
					string errorText;
					commLib.GetErrorText(result, out errorText);
					logger.Log(string.Format("SetActiveCashRegister() error: {0} - {1} !", result, errorText), TerminalMode.LegacyExtended, "Euro_eKasa");
					return -1;
				}
				logger.Log(string.Format("SetConfigValue(\"port\", COM" + comPort + ":" + baudRate + ",n,8,1)"), TerminalMode.Extended, "Euro_eKasa");
				result = commLib.SetConfigValue("port", "COM" + comPort + ":" + baudRate + ",n,8,1");
				if (result != 0)
				{
					string errorText;
					commLib.GetErrorText(result, out errorText);
					logger.Log(string.Format("SetConfigValue() error: {0} - {1} !", result, errorText), TerminalMode.LegacyExtended, "Euro_eKasa");
					return -1;
				}
				logger.Log(string.Format("Connect(null, null)"), TerminalMode.Extended, "Euro_eKasa");
				result = commLib.Connect(null, null);
				if (result != 0)
				{
					string errorText;
					commLib.GetErrorText(result, out errorText);
					logger.Log(string.Format("Connect() Error: {0} - {1} !", result, errorText), TerminalMode.LegacyExtended, "Euro_eKasa");
					return -1;
				}
				// With 0, PrintRecCash refuses until BeginCashIn or BeginCashOut runs, and
				// SaleItem rejects positive items until a sale or invoice receipt is begun.
				transactionType = 0;
				return 0;
			}
			catch (Exception ex)
			{
				// Any exception, including one thrown inside the library, returns -2, which
				// callers can tell apart from a device error (-1).
				logger.Log(string.Format("Open() Exception: {0} - {1} !", ex.HResult.ToString(), ex.Message), TerminalMode.Custom, "Euro_eKasa");
				return -2;
			}
		}

		/// <summary>
		/// Counterpart of Open's connect step: -1 when Disconnect reports an error, -2 on an
		/// exception.
		/// </summary>
		public int Close()
		{
			try
			{
				logger.Log(string.Format("Disconnect()"), TerminalMode.Extended, "Euro_eKasa");
				eGRetVal result = commLib.Disconnect();
				if (result != 0)
				{
					string errorText;
					commLib.GetErrorText(result, out errorText);
					logger.Log(string.Format("Disconnect() Error: {0} - {1} !", result, errorText), TerminalMode.LegacyExtended, "Euro_eKasa");
					return -1;
				}
				return 0;
			}
			catch (Exception ex)
			{
				logger.Log(string.Format("Disconnect() Exception: {0} - {1} !", ex.HResult.ToString(), ex.Message), TerminalMode.Custom, "Euro_eKasa");
				return -2;
			}
		}

		/// <summary>
		/// Reports that no daily balance is required without asking the device, and returns 0.
		/// </summary>
		public int GetDailyBalanceRequired(out bool flag)
		{
			flag = false;
			return 0;
		}

		/// <summary>
		/// Exact, case-sensitive match on the register's payment names; "PL.KARTA" gives 2, while
		/// "pl.karta" gives UnknownPaymentType.
		/// </summary>
		public int MapPaymentType(string paymentName)
		{
			switch (paymentName)
			{
			case "V HOTOVOSTI":
				return 0;
			case "ŠEK":
				return 1;
			case "PL.KARTA":
				return 2;
			default:
				return UnknownPaymentType;
			}
		}

		/// <summary>
		/// Opens an "inout" registration receipt; the amount follows later through PrintRecCash,
		/// which needs the transactionType of 4 set here. The text is only logged.
		/// </summary>
		public int BeginCashIn(string text)
		{
			try
			{
				logger.Log(string.Format("BeginCashIn(" + text + ")"), TerminalMode.Extended, "Euro_eKasa");
				receiptFlag = false;
				// Set before OpenReceipt, so the value is 4 even when the open call then fails.
				transactionType = 4;
				eGRetVal result = commLib.OpenReceipt("registration", "inout");
				if (result != 0)
				{
					string errorText;
					commLib.GetErrorText(result, out errorText);
					logger.Log(string.Format("BeginCashIn() Error: {0} - {1} !", result, errorText), TerminalMode.LegacyExtended, "Euro_eKasa");
					return -1;
				}
				return 0;
			}
			catch (Exception ex)
			{
				logger.Log(string.Format("BeginCashIn() Exception: {0} - {1} !", ex.HResult.ToString(), ex.Message), TerminalMode.Custom, "Euro_eKasa");
				return -2;
			}
		}

		/// <summary>
		/// Works like BeginCashIn, but with transactionType 5, which makes PrintRecCash send PO
		/// with a payment name instead of RA.
		/// </summary>
		public int BeginCashOut(string text)
		{
			try
			{
				logger.Log(string.Format("BeginCashOut(" + text + ")"), TerminalMode.Extended, "Euro_eKasa");
				receiptFlag = false;
				transactionType = 5;
				eGRetVal result = commLib.OpenReceipt("registration", "inout");
				if (result != 0)
				{
					string errorText;
					commLib.GetErrorText(result, out errorText);
					logger.Log(string.Format("BeginCashOut() Error: {0} - {1} !", result, errorText), TerminalMode.LegacyExtended, "Euro_eKasa");
					return -1;
				}
				return 0;
			}
			catch (Exception ex)
			{
				logger.Log(string.Format("BeginCashOut() Exception: {0} - {1} !", ex.HResult.ToString(), ex.Message), TerminalMode.Custom, "Euro_eKasa");
				return -2;
			}
		}

		public int PrintRecCash(decimal amount, int paymentType, string description)
		{
			try
			{
				logger.Log(string.Format("PrintRecCash(" + amount + ", " + paymentType + ", " + description + ")"), TerminalMode.Extended, "Euro_eKasa");
				string paymentName = string.Empty;
				switch (paymentType)
				{
				case 1:
					paymentName = "cash";
					break;
				case 2:
					paymentName = "card";
					break;
				case 3:
					paymentName = "check";
					break;
				}
				// transactionType is set by whichever open call ran last: 4 for cash-in
				// (BeginCashIn) and 5 for cash-out (BeginCashOut). Cash-in sends only the amount
				// with RA. Cash-out needs the payment name with PO, and that name is empty when
				// paymentType is not 1, 2 or 3.
				switch (transactionType)
				{
				case 4:
				{
					logger.Log(string.Format("ReceiptCommand(\"RA\", " + amount.ToString(CultureInfo.InvariantCulture) + "\t\t)"), TerminalMode.Extended, "Euro_eKasa");
					// Invariant culture keeps a decimal point on any machine locale; an amount of
					// 25.50m is sent as "25.50\t\t".
					eGRetVal result = commLib.ReceiptCommand("RA", amount.ToString(CultureInfo.InvariantCulture) + "\t\t");
					if (result != 0)
					{
						string errorText;
						commLib.GetErrorText(result, out errorText);
						logger.Log(string.Format("ReceiptCommand() Error: {0} - {1} !", result, errorText), TerminalMode.LegacyExtended, "Euro_eKasa");
						return -1;
					}
					break;
				}
				case 5:
				{
					logger.Log(string.Format("ReceiptCommand(\"PO\", " + paymentName + "\t\t" + amount.ToString(CultureInfo.InvariantCulture) + "\t\t)"), TerminalMode.Extended, "Euro_eKasa");
					// For example, paymentType 2 with an amount of 10m sends "card\t\t10\t\t".
					eGRetVal result = commLib.ReceiptCommand("PO", paymentName + "\t\t" + amount.ToString(CultureInfo.InvariantCulture) + "\t\t");
					if (result != 0)
					{
						string errorText;
						commLib.GetErrorText(result, out errorText);
						logger.Log(string.Format("ReceiptCommand() Error: {0} - {1} !", result, errorText), TerminalMode.LegacyExtended, "Euro_eKasa");
						return -1;
					}
					break;
				}
				default:
					// Reached after Open and on sale, refund or invoice receipts, where no cash-in
					// or cash-out is open.
					logger.Log(string.Format("PrintRecCash() Error: Funkcia volaná pre nesprávny typ transakcie !"), TerminalMode.LegacyExtended, "Euro_eKasa");
					return -1;
				}
				return 0;
			}
			catch (Exception ex)
			{
				logger.Log(string.Format("PrintRecCash() Exception: {0} - {1} !", ex.HResult.ToString(), ex.Message), TerminalMode.Custom, "Euro_eKasa");
				return -2;
			}
		}

		/// <summary>
		/// Opens a sale receipt and sends BR with an empty argument at once. BeginReturn instead
		/// leaves BR to SaleItem, so that BR can carry the original receipt UID.
		/// </summary>
		public int BeginSaleReceipt(string text)
		{
			try
			{
				logger.Log(string.Format("BeginSaleReceipt(" + text + ")"), TerminalMode.Extended, "Euro_eKasa");
				receiptFlag = false;
				eGRetVal result = commLib.OpenReceipt("registration", "sale");
				if (result != 0)
				{
					string errorText;
					commLib.GetErrorText(result, out errorText);
					logger.Log(string.Format("BeginSaleReceipt() Error: {0} - {1} !", result, errorText), TerminalMode.LegacyExtended, "Euro_eKasa");
					return -1;
				}
				logger.Log(string.Format("ReceiptCommand(\"BR\", \"\")"), TerminalMode.Extended, "Euro_eKasa");
				result = commLib.ReceiptCommand("BR", "");
				if (result != 0)
				{
					string errorText;
					commLib.GetErrorText(result, out errorText);
					logger.Log(string.Format("ReceiptCommand() Error: {0} - {1} !", result, errorText), TerminalMode.LegacyExtended, "Euro_eKasa");
					return -1;
				}
				// Set only after both calls succeed, so a failure leaves the previous transaction
				// type in place.
				transactionType = 1;
				return 0;
			}
			catch (Exception ex)
			{
				logger.Log(string.Format("BeginSaleReceipt() Exception: {0} - {1} !", ex.HResult.ToString(), ex.Message), TerminalMode.Custom, "Euro_eKasa");
				return -2;
			}
		}

		public int BeginReturn(string text)
		{
			try
			{
				logger.Log(string.Format("BeginReturn(" + text + ")"), TerminalMode.Extended, "Euro_eKasa");
				receiptFlag = false;
				// Clearing the UID here starts the once-per-receipt BR logic in SaleItem over
				// for this new refund.
				returnReceiptUid = string.Empty;
				eGRetVal result = commLib.OpenReceipt("registration", "refund");
				if (result != 0)
				{
					string errorText;
					commLib.GetErrorText(result, out errorText);
					logger.Log(string.Format("BeginReturn() Error: {0} - {1} !", result, errorText), TerminalMode.LegacyExtended, "Euro_eKasa");
					return -1;
				}
				// SaleItem accepts "V" return items only while the value is 2.
				transactionType = 2;
				return 0;
			}
			catch (Exception ex)
			{
				logger.Log(string.Format("BeginReturn() Exception: {0} - {1} !", ex.HResult.ToString(), ex.Message), TerminalMode.Custom, "Euro_eKasa");
				return -2;
			}
		}

		/// <summary>
		/// On an invoice, SaleItem sends amounts instead of quantity and price: INV for positive
		/// items and RIN for negative items, while transactionType is 3.
		/// </summary>
		public int BeginSimpleInvoice(string text)
		{
			try
			{
				logger.Log(string.Format("BeginSimpleInvoice(" + text + ")"), TerminalMode.Extended, "Euro_eKasa");
				receiptFlag = false;
				transactionType = 3;
				eGRetVal result = commLib.OpenReceipt("registration", "invoice");
				if (result != 0)
				{
					string errorText;
					commLib.GetErrorText(result, out errorText);
					logger.Log(string.Format("BeginSimpleInvoice() Error: {0} - {1} !", result, errorText), TerminalMode.LegacyExtended, "Euro_eKasa");
					return -1;
				}
				return 0;
			}
			catch (Exception ex)
			{
				logger.Log(string.Format("BeginSimpleInvoice() Exception: {0} - {1} !", ex.HResult.ToString(), ex.Message), TerminalMode.Custom, "Euro_eKasa");
				return -2;
			}
		}

		/// <summary>
		/// itemType 1 is a positive item and 3 a negative item. Any other type throws
		/// NotSupportedException, which the catch below turns into -2. amount, unitPrice and
		/// quantity arrive in thousandths.
		/// </summary>
		public int SaleItem(int itemType, string description, int amount, int unitPrice, int vatRate, int quantity, string unit, string text1, string text2, string returnFlag, string originalReceiptUid)
		{
			try
			{
				logger.Log(string.Format("SaleItem(" + itemType + ", " + description + ", " + amount + ", " + unitPrice + ", " + vatRate + ", " + quantity + ", " + unit + ", " + text1 + ", " + text2 + ", " + returnFlag + ", " + originalReceiptUid + ")"), TerminalMode.Extended, "Euro_eKasa");
				// Example: quantity 2000 gives 2 and unitPrice 12500 gives 12.5. amountValue is
				// used only by the invoice commands.
				double amountValue = (double)amount / 1000.0;
				double priceValue = (double)unitPrice / 1000.0;
				double quantityValue = (double)quantity / 1000.0;
				switch (itemType)
				{
				case 1:
					if (transactionType == 3)
					{
						logger.Log(string.Format("ReceiptCommand(\"INV\", " + description + "\t" + amountValue.ToString(CultureInfo.InvariantCulture) + ")"), TerminalMode.Extended, "Euro_eKasa");
						// INV carries only the description and the amount, e.g. "Rent\t150" for
						// amount 150000.
						eGRetVal invoiceResult = commLib.ReceiptCommand("INV", description + "\t" + amountValue.ToString(CultureInfo.InvariantCulture));
						if (invoiceResult != 0)
						{
							string errorText;
							commLib.GetErrorText(invoiceResult, out errorText);
							logger.Log(string.Format("ReceiptCommand() Error: {0} - {1} !", invoiceResult, errorText), TerminalMode.LegacyExtended, "Euro_eKasa");
							return -1;
						}
					}
					else
					{
						// Outside an invoice, positive items are allowed only on a sale receipt.
						// Refunds, cash-in or cash-out, and a device just opened all get -1.
						if (transactionType != 1)
						{
							logger.Log(string.Format("SaleItem() Error: Neprípustná položka na doklade !"), TerminalMode.LegacyExtended, "Euro_eKasa");
							return -1;
						}
						logger.Log(string.Format("ReceiptCommand(\"SI\", " + description + "\t" + quantityValue.ToString(CultureInfo.InvariantCulture) + "\t" + vatRate.ToString(CultureInfo.InvariantCulture) + "\t\t" + priceValue.ToString(CultureInfo.InvariantCulture) + "\t\t\t" + unit + ")"), TerminalMode.Extended, "Euro_eKasa");
						// Fields are tab-separated and empty fields are kept: description,
						// quantity, VAT rate, an empty field, unit price, two empty fields, unit.
						// For example "Milk\t2\t20\t\t12.5\t\t\tks".
						eGRetVal result = commLib.ReceiptCommand("SI", description + "\t" + quantityValue.ToString(CultureInfo.InvariantCulture) + "\t" + vatRate.ToString(CultureInfo.InvariantCulture) + "\t\t" + priceValue.ToString(CultureInfo.InvariantCulture) + "\t\t\t" + unit);
						if (result != 0)
						{
							string errorText;
							commLib.GetErrorText(result, out errorText);
							logger.Log(string.Format("ReceiptCommand() Error: {0} - {1} !", result, errorText), TerminalMode.LegacyExtended, "Euro_eKasa");
							return -1;
						}
					}
					break;
				case 3:
					if (transactionType == 3)
					{
						logger.Log(string.Format("ReceiptCommand(\"RIN\", " + description + "\t" + amountValue.ToString(CultureInfo.InvariantCulture) + ")"), TerminalMode.Extended, "Euro_eKasa");
						eGRetVal invoiceResult = commLib.ReceiptCommand("RIN", description + "\t" + amountValue.ToString(CultureInfo.InvariantCulture));
						if (invoiceResult != 0)
						{
							string errorText;
							commLib.GetErrorText(invoiceResult, out errorText);
							logger.Log(string.Format("ReceiptCommand() Error: {0} - {1} !", invoiceResult, errorText), TerminalMode.LegacyExtended, "Euro_eKasa");
							return -1;
						}
						break;
					}
					// A "V" flag marks an item returned against an earlier sale and is allowed
					// only on a refund receipt opened by BeginReturn. Other negative items
					// go out as RC, which any open receipt accepts.
					if (returnFlag == "V")
					{
						if (transactionType != 2)
						{
							logger.Log(string.Format("SaleItem() Error: Neprípustná položka na doklade !"), TerminalMode.LegacyExtended, "Euro_eKasa");
							return -1;
						}
						// The first "V" item of a refund sends BR with its original receipt UID
						// and remembers that UID; later "V" items must carry the same one.
						if (string.IsNullOrEmpty(returnReceiptUid))
						{
							returnReceiptUid = originalReceiptUid;
							logger.Log(string.Format("ReceiptCommand(\"BR\", \"" + returnReceiptUid + "\")"), TerminalMode.Extended, "Euro_eKasa");
							eGRetVal beginResult = commLib.ReceiptCommand("BR", returnReceiptUid);
							if (beginResult != 0)
							{
								string errorText;
								commLib.GetErrorText(beginResult, out errorText);
								logger.Log(string.Format("ReceiptCommand() Error: {0} - {1} !", beginResult, errorText), TerminalMode.LegacyExtended, "Euro_eKasa");
								return -1;
							}
						}
						else if (returnReceiptUid != originalReceiptUid)
						{
							// A different UID gives -1, so one refund holds items from a single
							// original receipt. This check also stops a "V" item after a plain
							// negative item has stored the "°" marker, unless its UID equals that
							// marker.
							logger.Log(string.Format("SaleItem() Error: Neprípustný UID identifikátor pôvodného predajného dokladu zápornej položky '" + description + "' pre vrátenie tovaru ! !"), TerminalMode.LegacyExtended, "Euro_eKasa");
							return -1;
						}
						logger.Log(string.Format("ReceiptCommand(\"RI\", " + description + "\t" + quantityValue.ToString(CultureInfo.InvariantCulture) + "\t" + vatRate.ToString(CultureInfo.InvariantCulture) + "\t\t" + priceValue.ToString(CultureInfo.InvariantCulture) + "\t\t\t" + unit + ")"), TerminalMode.Extended, "Euro_eKasa");
						eGRetVal returnResult = commLib.ReceiptCommand("RI", description + "\t" + quantityValue.ToString(CultureInfo.InvariantCulture) + "\t" + vatRate.ToString(CultureInfo.InvariantCulture) + "\t\t" + priceValue.ToString(CultureInfo.InvariantCulture) + "\t\t\t" + unit);
						if (returnResult != 0)
						{
							string errorText;
							commLib.GetErrorText(returnResult, out errorText);
							logger.Log(string.Format("ReceiptCommand() Error: {0} - {1} !", returnResult, errorText), TerminalMode.LegacyExtended, "Euro_eKasa");
							return -1;
						}
					}
					else
					{
						// On a refund whose BR has not been sent yet, the first plain negative
						// item sends BR without a UID. It stores "°" so that BR is not sent a
						// second time.
						if (transactionType == 2 && string.IsNullOrEmpty(returnReceiptUid))
						{
							returnReceiptUid = "°";
							logger.Log(string.Format("ReceiptCommand(\"BR\", \"\")"), TerminalMode.Extended, "Euro_eKasa");
							eGRetVal beginResult = commLib.ReceiptCommand("BR", "");
							if (beginResult != 0)
							{
								string errorText;
								commLib.GetErrorText(beginResult, out errorText);
								logger.Log(string.Format("ReceiptCommand() Error: {0} - {1} !", beginResult, errorText), TerminalMode.LegacyExtended, "Euro_eKasa");
								return -1;
							}
						}
						logger.Log(string.Format("ReceiptCommand(\"RC\", " + description + "\t" + quantityValue.ToString(CultureInfo.InvariantCulture) + "\t" + vatRate.ToString(CultureInfo.InvariantCulture) + "\t\t" + priceValue.ToString(CultureInfo.InvariantCulture) + "\t\t\t" + unit + ")"), TerminalMode.Extended, "Euro_eKasa");
						// Same field layout as SI. On a sale receipt no BR is sent here, because
						// BeginSaleReceipt already sent it.
						eGRetVal result = commLib.ReceiptCommand("RC", description + "\t" + quantityValue.ToString(CultureInfo.InvariantCulture) + "\t" + vatRate.ToString(CultureInfo.InvariantCulture) + "\t\t" + priceValue.ToString(CultureInfo.InvariantCulture) + "\t\t\t" + unit);
						if (result != 0)
						{
							string errorText;
							commLib.GetErrorText(result, out errorText);
							logger.Log(string.Format("ReceiptCommand() Error: {0} - {1} !", result, errorText), TerminalMode.LegacyExtended, "Euro_eKasa");
							return -1;
						}
					}
					break;
				default:
					throw new NotSupportedException();
				}
				return 0;
			}
			catch (Exception ex)
			{
				logger.Log(string.Format("SaleItem() Exception: {0} - {1} !", ex.HResult.ToString(), ex.Message), TerminalMode.Custom, "Euro_eKasa");
				return -2;
			}
		}

		/// <summary>
		/// Sends a PA adjustment, with "-" for kind 1 and "+" for kind 2. The amount is in
		/// thousandths, so kind 1 with 1500 sends "-\tv\t1.5". Any other kind throws and returns
		/// -2.
		/// </summary>
		public int AdjustItem(int adjustmentKind, string description, int amount, int percent, string text1, string text2)
		{
			try
			{
				logger.Log(string.Format("AdjustItem(" + adjustmentKind + ", " + description + ", " + amount + ", " + percent + ", " + text1 + ", " + text2 + ")"), TerminalMode.Extended, "Euro_eKasa");
				// A zero amount returns success without sending anything, so the device never
				// receives a PA of 0.
				if (amount == 0)
				{
					return 0;
				}
				double amountValue = (double)amount / 1000.0;
				switch (adjustmentKind)
				{
				case 1:
				{
					logger.Log(string.Format("ReceiptCommand(\"PA\", -\tv\t" + amountValue.ToString(CultureInfo.InvariantCulture) + ")"), TerminalMode.Extended, "Euro_eKasa");
					eGRetVal result = commLib.ReceiptCommand("PA", "-\tv\t" + amountValue.ToString(CultureInfo.InvariantCulture));
					if (result != 0)
					{
						string errorText;
						commLib.GetErrorText(result, out errorText);
						logger.Log(string.Format("ReceiptCommand() Error: {0} - {1} !", result, errorText), TerminalMode.LegacyExtended, "Euro_eKasa");
						return -1;
					}
					break;
				}
				case 2:
				{
					logger.Log(string.Format("ReceiptCommand(\"PA\", +\tv\t" + amountValue.ToString(CultureInfo.InvariantCulture) + ")"), TerminalMode.Extended, "Euro_eKasa");
					eGRetVal result = commLib.ReceiptCommand("PA", "+\tv\t" + amountValue.ToString(CultureInfo.InvariantCulture));
					if (result != 0)
					{
						string errorText;
						commLib.GetErrorText(result, out errorText);
						logger.Log(string.Format("ReceiptCommand() Error: {0} - {1} !", result, errorText), TerminalMode.LegacyExtended, "Euro_eKasa");
						return -1;
					}
					break;
				}
				default:
					throw new NotSupportedException();
				}
				return 0;
			}
			catch (Exception ex)
			{
				logger.Log(string.Format("AdjustItem() Exception: {0} - {1} !", ex.HResult.ToString(), ex.Message), TerminalMode.Custom, "Euro_eKasa");
				return -2;
			}
		}

		/// <summary>
		/// Logs the call and then returns -2 through the NotSupportedException it throws; no device
		/// command is sent.
		/// </summary>
		public int AdjustTotal(enmAdjustmentType adjustmentType, decimal amount, string description, decimal? value1 = null, decimal? value2 = null, decimal? value3 = null, decimal? value4 = null, decimal? value5 = null)
		{
			try
			{
				logger.Log(string.Format("AdjustTotal(" + adjustmentType + ", " + amount + ", " + description + ", " + value1 + ", " + value2 + ", " + value3 + ", " + value4 + ", " + value5 + ")"), TerminalMode.Extended, "Euro_eKasa");
				throw new NotSupportedException();
			}
			catch (Exception ex)
			{
				Logger log = logger;
				string text = "AdjustItem() Exception: {0} - {1} !";
				int hResult = ex.HResult;
				log.Log(string.Format(text, hResult.ToString(), ex.Message), TerminalMode.Custom, "Euro_eKasa");
				return -2;
			}
		}

		/// <summary>
		/// Sends one PV payment line. paid is in thousandths; total and the three texts appear only
		/// in the log.
		/// </summary>
		public int Payment(int total, int paid, int paymentType, string text1, string text2, string text3)
		{
			try
			{
				logger.Log(string.Format("PaymentNum(" + total + ", " + paid + ", " + paymentType + ", " + text1 + ", " + text2 + ", " + text3 + ")"), TerminalMode.Extended, "Euro_eKasa");
				double paidValue = (double)paid / 1000.0;
				string paymentName = string.Empty;
				// Unlike PrintRecCash, an unknown payment type here throws and returns -2 instead of
				// sending an empty payment name.
				switch (paymentType)
				{
				case 1:
					paymentName = "cash";
					break;
				case 2:
					paymentName = "card";
					break;
				case 3:
					paymentName = "check";
					break;
				default:
					throw new NotSupportedException();
				}
				logger.Log(string.Format("ReceiptCommand(\"PV\", " + ((!(paidValue <= 0.0)) ? paidValue.ToString(CultureInfo.InvariantCulture) : "") + "\t" + paymentName + ")"), TerminalMode.Extended, "Euro_eKasa");
				// A paid value of zero or less sends an empty amount field. For example, paid 0
				// with cash sends "\tcash", while paid 15000 sends "15\tcash".
				eGRetVal result = commLib.ReceiptCommand("PV", ((!(paidValue <= 0.0)) ? paidValue.ToString(CultureInfo.InvariantCulture) : "") + "\t" + paymentName);
				if (result != 0)
				{
					string errorText;
					commLib.GetErrorText(result, out errorText);
					logger.Log(string.Format("PaymentNum() Error: {0} - {1} !", result, errorText), TerminalMode.LegacyExtended, "Euro_eKasa");
					return -1;
				}
				return 0;
			}
			catch (Exception ex)
			{
				logger.Log(string.Format("PaymentNum() Exception: {0} - {1} !", ex.HResult.ToString(), ex.Message), TerminalMode.Custom, "Euro_eKasa");
				return -2;
			}
		}

		/// <summary>
		/// Returns 0 without reaching the device, so the caller's sequence carries on;
		/// ReceiptRoundingCash below does the same.
		/// </summary>
		public int PrintRecMessage(int value, string text)
		{
			return 0;
		}

		public int ReceiptRoundingCash(int value1, int value2, string text)
		{
			return 0;
		}

		/// <summary>
		/// The out strings are set empty before the try, so they are assigned on every path,
		/// including the exception path. CloseReceipt ends the receipt the last Begin call opened.
		/// </summary>
		public int EndFiscalReceipt(bool option, out string info1, out string info2, out string info3)
		{
			info1 = string.Empty;
			info2 = string.Empty;
			info3 = string.Empty;
			try
			{
				logger.Log(string.Format("CloseReceipt()"), TerminalMode.Extended, "Euro_eKasa");
				eGRetVal result = commLib.CloseReceipt();
				if (result != 0)
				{
					string errorText;
					commLib.GetErrorText(result, out errorText);
					logger.Log(string.Format("CloseReceipt() Error: {0} - {1} !", result, errorText), TerminalMode.LegacyExtended, "Euro_eKasa");
					return -1;
				}
				return 0;
			}
			catch (Exception ex)
			{
				logger.Log(string.Format("CloseReceipt() Exception: {0} - {1} !", ex.HResult.ToString(), ex.Message), TerminalMode.Custom, "Euro_eKasa");
				return -2;
			}
		}

		/// <summary>
		/// Only "LAST" reaches the device, through PrintDuplicateReceipt2. "OTHER" throws and
		/// returns -2, and any other type returns -1 at once.
		/// </summary>
		public int PrintCopy(string copyType, int value1, int value2)
		{
			try
			{
				if (copyType == "LAST")
				{
					int result = PrintDuplicateReceipt2();
					if (result != 0)
					{
						string errorText = string.Empty;
						// The result is looked up through ReadErrorText for the log and then
						// returned to the caller unchanged.
						ReadErrorText(result, out errorText);
						// This Log overload takes the source first, unlike the other log calls in
						// this class.
						logger.Log("Euro_eKasa", string.Format("PrintDuplicateReceipt(...) - Error: {0} - {1}", result, errorText));
						return result;
					}
				}
				else
				{
					if (copyType == "OTHER")
					{
						throw new NotSupportedException();
					}
					return -1;
				}
			}
			catch (Exception ex)
			{
				logger.Log("Euro_eKasa", string.Format("PrintCopy({0}, ...) - Exception: {1} - {2}", copyType, ex.HResult, ex.Message));
				return -2;
			}
			return 0;
		}

		/// <summary>
		/// Sends MakeReport "PD" with three empty arguments. PrintCopy calls it for copy type
		/// "LAST".
		/// </summary>
		public int PrintDuplicateReceipt2()
		{
			try
			{
				logger.Log(string.Format("PrintDuplicateReceipt()"), TerminalMode.Extended, "Euro_eKasa");
				logger.Log(string.Format("MakeReport(\"PD\", \"\")"), TerminalMode.Extended, "Euro_eKasa");
				eGRetVal result = commLib.MakeReport("PD", "", "", "");
				if (result != 0)
				{
					string errorText;
					commLib.GetErrorText(result, out errorText);
					logger.Log(string.Format("MakeReport() Error: {0} - {1} !", result, errorText), TerminalMode.LegacyExtended, "Euro_eKasa");
					return -1;
				}
				return 0;
			}
			catch (Exception ex)
			{
				logger.Log(string.Format("PrintDuplicateReceipt() Exception: {0} - {1} !", ex.HResult.ToString(), ex.Message), TerminalMode.Custom, "Euro_eKasa");
				return -2;
			}
		}

		/// <summary>
		/// Only "Z" reaches the device, as the argument "day\tZ_Report\tMode_R\tprint". "X" and
		/// every other type return their own negative codes without a device call.
		/// </summary>
		public int PrintDailyReport(string reportType)
		{
			try
			{
				logger.Log(string.Format("EndOfDay(" + reportType + ")"), TerminalMode.Extended, "Euro_eKasa");
				string reportName = string.Empty;
				switch (reportType)
				{
				case "Z":
					reportName = "Z_Report";
					break;
				case "X":
					return -29102;
				default:
					return -29101;
				}
				logger.Log(string.Format("MakeReport(\"FINREPORT\", \"day\t" + reportName + "\tMode_R\tprint\", \"\", \"\")"), TerminalMode.Extended, "Euro_eKasa");
				eGRetVal result = commLib.MakeReport("FINREPORT", "day\t" + reportName + "\tMode_R\tprint", "", "");
				if (result != 0)
				{
					string errorText;
					commLib.GetErrorText(result, out errorText);
					logger.Log(string.Format("MakeReport() Error: {0} - {1} !", result, errorText), TerminalMode.LegacyExtended, "Euro_eKasa");
					return -1;
				}
				return 0;
			}
			catch (Exception ex)
			{
				logger.Log(string.Format("EndOfDay() Exception: {0} - {1} !", ex.HResult.ToString(), ex.Message), TerminalMode.Custom, "Euro_eKasa");
				return -2;
			}
		}

		/// <summary>
		/// Throws straight to the caller: unlike the NotSupported members below, nothing here
		/// catches the exception.
		/// </summary>
		public bool GetIsOpen()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Also throws to the caller without being caught.
		/// </summary>
		public DateTime GetDeviceTime()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Each member from here through RunSpecialFeature only logs its call through NotSupported
		/// and returns -2. Out parameters are first given neutral values: DateTime.MinValue or an
		/// empty string.
		/// </summary>
		public int ReadStatus()
		{
			return NotSupported("GetFiscalPrinterState()");
		}

		public int ReadDateTime(byte type, out DateTime dateTime)
		{
			dateTime = DateTime.MinValue;
			return NotSupported("GetDateTime(" + type + ")");
		}

		public int PrintDateRangeReport(DateTime from, DateTime to, string reportType)
		{
			return NotSupported("IntervalReport(" + from + ", " + to + ", " + reportType + ")");
		}

		public int ResetDevice()
		{
			return NotSupported("ResetPrinter()");
		}

		public int BeginNonFiscal()
		{
			return NotSupported("BeginNonFiscal()");
		}

		public int PrintHeaderLines()
		{
			return NotSupported("PrintHeader()");
		}

		public int PrintNormal(string text)
		{
			return NotSupported("PrintNormal(" + text + ")");
		}

		public int PrintFooterLines()
		{
			return NotSupported("PrintFooter()");
		}

		public int EndNonFiscal(bool print)
		{
			return NotSupported("EndNonFiscal(" + print + ")");
		}

		public int ClearDisplay(int row)
		{
			return NotSupported("ClearDisplay(" + row + ")");
		}

		public int DisplayTextAt(int row, int column, string text)
		{
			return NotSupported("DisplayText(" + row + ", " + column + ", " + text + ")");
		}

		public int OpenDrawer(int drawer)
		{
			return NotSupported("OpenDrawer(" + drawer + ")");
		}

		public int RunSpecialFeature(enmSpecialFeature feature, string text, out string result)
		{
			result = string.Empty;
			return NotSupported("SpecialFeature(" + feature + ", " + text + ")");
		}

		/// <summary>
		/// The members the library has no call for: the call is logged and -2 returned, as
		/// AdjustTotal does.
		/// </summary>
		private int NotSupported(string call)
		{
			logger.Log(call, TerminalMode.Extended, "Euro_eKasa");
			logger.Log(call + " Error: Funkcia nie je podporovaná !", TerminalMode.LegacyExtended, "Euro_eKasa");
			return -2;
		}

		/// <summary>
		/// Reads the lines in order and sets fields from four keys. The first value that fails to
		/// parse stops the scan with false and keeps what earlier lines set. Values are cut at
		/// fixed offsets, so each key is expected at the start of its line.
		/// </summary>
		private bool ReadConfiguration(List<string> lines)
		{
			int index = 0;
			while (true)
			{
				if (index >= lines.Count)
				{
					return true;
				}
				string line = lines[index];
				int value = default(int);
				if (line.Contains("CommunicationPort = COM"))
				{
					string portText = line;
					// Reset before parsing; a port line without ":" keeps the default speed of
					// 38400.
					comPort = 0;
					baudRate = 38400;
					int position = portText.LastIndexOf("COM");
					if (position == -1)
					{
						break;
					}
					if (portText.Contains(":"))
					{
						// Example: "CommunicationPort = COM3:115200" splits into
						// "CommunicationPort = COM3" and "115200". position was found before the
						// split but still points at "COM" in the first part, so the port text is
						// "3".
						string[] parts = portText.Split(':');
						portText = parts[0];
						if (!int.TryParse(parts[1], out int speed))
						{
							break;
						}
						baudRate = speed;
					}
					if (!int.TryParse(portText.Substring(position + 3), out value))
					{
						break;
					}
					comPort = value;
				}
				if (line.Contains("CashRegisterType = "))
				{
					// 19 is the length of "CashRegisterType = ", so "CashRegisterType = 5" parses
					// as 5; a non-number ends the scan.
					if (!int.TryParse(line.Substring(19), out value))
					{
						break;
					}
					cashRegisterType = value;
				}
				if (line.Contains("CashRegisterFiscal = "))
				{
					// Only the exact text "true" gives 1; "True", "false" and anything else give
					// 0.
					fiscal = 0;
					if (line.Substring(21) == "true")
					{
						fiscal = 1;
					}
					if (line.Substring(21) == "false")
					{
						fiscal = 0;
					}
				}
				if (line.Contains("CashRegisterCountry = "))
				{
					// An unrecognized value such as "sk" leaves an empty string, and Open passes
					// that to Initialize.
					country = string.Empty;
					if (line.Substring(22) == "SK")
					{
						country = "SK";
					}
					if (line.Substring(22) == "CZ")
					{
						country = "CZ";
					}
					if (line.Substring(22) == "EN")
					{
						country = "EN";
					}
				}
				index++;
				continue;
			}
			// Reached only through a break, which means a value failed to parse.
			return false;
		}

		/// <summary>
		/// Asks the library for the text of a code. If the lookup fails or throws, text stays empty
		/// and only the log records the cause.
		/// </summary>
		public void ReadErrorText(int errorCode, out string text)
		{
			text = string.Empty;
			try
			{
				logger.Log(string.Format("GetFiscalPrinterError(" + errorCode + ")"), TerminalMode.Extended, "Euro_eKasa");
				string deviceText;
				eGRetVal result = commLib.GetErrorText((eGRetVal)errorCode, out deviceText);
				if (result != 0)
				{
					string errorText;
					commLib.GetErrorText(result, out errorText);
					logger.Log(string.Format("GetFiscalPrinterError() Error: {0} - {1} !", result, errorText), TerminalMode.LegacyExtended, "Euro_eKasa");
				}
				else
				{
					text = deviceText;
				}
			}
			catch (Exception ex)
			{
				logger.Log(string.Format("GetFiscalPrinterError() Exception: {0} - {1} !", ex.HResult.ToString(), ex.Message), TerminalMode.Custom, "Euro_eKasa");
			}
		}

		/// <summary>
		/// Decodes encoded in groups of three digits with integer arithmetic and compares the
		/// result with key by exact string equality.
		/// </summary>
		public bool VerifyKey(string key, string encoded)
		{
			string decoded = string.Empty;
			byte previous = 0;
			// A null or empty key is rejected before any decoding.
			if (string.IsNullOrEmpty(key))
			{
				return false;
			}
			try
			{
				// Digits after the last full group of three are ignored. An empty encoded string
				// decodes to an empty string, which cannot equal the non-empty key.
				for (int index = 0; index < encoded.Length / 3; index++)
				{
					if (index == 0)
					{
						// First group: value / 2 - 1, so "130" gives 64.
						previous = Convert.ToByte(short.Parse(encoded.Substring(index * 3, 3)) / 2 - 1);
						decoded += Convert.ToChar(previous).ToString();
					}
					else
					{
						// Each later group first subtracts three times the previous decoded value,
						// so every character depends on the one before it. For example, "300"
						// after 64 gives (300 - 192 + 1) / 2 - 1 = 53.
						previous = Convert.ToByte((short.Parse(encoded.Substring(index * 3, 3)) - 3 * previous + 1) / 2 - 1);
						decoded += Convert.ToChar(previous).ToString();
					}
				}
				if (key == decoded)
				{
					return true;
				}
				return false;
			}
			catch
			{
				// A null encoded string, a group that is not a number, or a result outside 0 to
				// 255 rejected by Convert.ToByte all end here as false.
				return false;
			}
		}

		/// <summary>
		/// Holds three strings per entry for the public Entries list.
		/// </summary>
		public struct ReceiptEntry
		{
			public string Code;

			public string Amount;

			public string Kind;
		}
	}
}
