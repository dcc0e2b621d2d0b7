using FiscalBatchProcessing;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
namespace FiscalPrinter
{
    class FiskalPrinter : FiscalDeviceAdapter.IFiscalDevice
    {
		/// <summary>
		/// Own error codes are 0 or negative, so they never clash with the positive codes from the
		/// device.
		/// </summary>
		const int const_intErr_OK = 0;
		const int const_intErr_Uninit_Param = -1;
		const int const_intErr_EFiskalException = -2;
		/// <summary>
		/// Modes 6 and 7 are not used by any method in this class.
		/// </summary>
		const int const_enmMode_StartUp = 0;
		const int const_enmMode_SaleReceipt = 1;
		const int const_enmMode_StornoReceipt = 2;
		const int const_enmMode_Invoice = 3;
		const int const_enmMode_CashDeposit = 4;
		const int const_enmMode_CashWithdrawal = 5;
		const int const_enmMode_Reserved6 = 6;
		const int const_enmMode_Reserved7 = 7;

		#region Definície premenných.
		private Logger m_objLogData;
		private int m_intSaleDocNum;
		private DateTime m_objStartOfDay;
		private bool m_blnUseCOM;
		private int m_intComPortNum;
		private int m_intBaudRate;
		private bool m_blnUseLanSocket;
		private string m_strLanIPAddress;
		private int m_intLanPortNum;
		private int m_intFiscalMode;
		private bool m_blnSaleTotalPrinted;
		#endregion

		#region Inšcializácia DLL pre externé objekty
		[DllImport("FisProDrv.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int fa_open ([MarshalAs (UnmanagedType.LPStr)]string CommunicationPort);
		[DllImport("FisProDrv.dll")]
		static extern int fa_close ();
		[DllImport("FisProDrv.dll")]
		static extern int fa_saleBegin (int type);
		[DllImport("FisProDrv.dll")]
		static extern int fa_saleEnd ();
		[DllImport("FisProDrv.dll")]
		static extern int fa_saleItem ([MarshalAs (UnmanagedType.LPStr)]string name, double price, char vatIndex, double quantity, double discount, [MarshalAs (UnmanagedType.LPStr)]string barcode);
		[DllImport("FisProDrv.dll")]
		static extern int fa_saleItemReturn ([MarshalAs (UnmanagedType.LPStr)]string name, double price, char index, double count, double discount, [MarshalAs (UnmanagedType.LPStr)]string par);
		[DllImport("FisProDrv.dll")]
		static extern int fa_saleItemNegative ([MarshalAs (UnmanagedType.LPStr)]string name, double price, char vatIndex, double quantity, double discount, [MarshalAs (UnmanagedType.LPStr)]string barcode);
		[DllImport("FisProDrv.dll")]
		static extern int fa_saleItemDiscount ([MarshalAs (UnmanagedType.LPStr)]string name, int num, double discount, char sign);
		[DllImport("FisProDrv.dll")]
		static extern int fa_saleSubTotal ([MarshalAs (UnmanagedType.LPStr)]string mod);
		[DllImport("FisProDrv.dll")]
		static extern int fa_saleTotalDiscount ([MarshalAs (UnmanagedType.LPStr)]string name, int num, double discount);
		[DllImport("FisProDrv.dll")]
		static extern int fa_saleTotal (double price);
		[DllImport("FisProDrv.dll")]
		static extern int fa_salePayment (int typ, double price, double valuta, double rate, [MarshalAs (UnmanagedType.LPStr)]string cislo);
		[DllImport("FisProDrv.dll")]
		static extern int fa_invoiceBegin (int type, [MarshalAs (UnmanagedType.LPStr)]string clientName, double price, [MarshalAs (UnmanagedType.LPStr)]string itemName, [MarshalAs (UnmanagedType.LPStr)]string itemParam, int itemDiscountType, int itemDiscountValue, int itemDiscountSign);
		[DllImport("FisProDrv.dll")]
		static extern int fa_invoiceEnd ();
		[DllImport("FisProDrv.dll")]
		static extern int fa_invoiceTotal (double price);
		[DllImport("FisProDrv.dll")]
		static extern int fa_invoicePayment ([MarshalAs(UnmanagedType.LPStr)]string paymentName, double price, int rate, int sign);
		[DllImport("FisProDrv.dll")]
		static extern int fa_moneyInOut ([MarshalAs (UnmanagedType.LPStr)]string name, int sType, double price, int flags);
		[DllImport("FisProDrv.dll")]
		static extern int fa_printReport (char mode, int flags);
		[DllImport("FisProDrv.dll")]
		static extern int fa_printIntervalDate ([MarshalAs (UnmanagedType.LPStr)]string start, [MarshalAs (UnmanagedType.LPStr)]string end);
		[DllImport("FisProDrv.dll")]
		static extern int fa_printIntervalNumber (int begin, int end);
		[DllImport("FisProDrv.dll")]
		static extern int fa_printIntervalDetailDate ([MarshalAs (UnmanagedType.LPStr)]string start, [MarshalAs (UnmanagedType.LPStr)]string end);
		[DllImport("FisProDrv.dll")]
		static extern int fa_printIntervalDetailNumber (int begin, int end);
		[DllImport("FisProDrv.dll")]
		static extern int fa_printDisplay ([MarshalAs (UnmanagedType.LPStr)]string first, [MarshalAs (UnmanagedType.LPStr)]string second);
		[DllImport("FisProDrv.dll")]
		static extern int fa_setDKP ([MarshalAs (UnmanagedType.LPStr)]string DKPIdentification);
		[DllImport("FisProDrv.dll")]
		static extern int fa_serviceInterval (int option);
		[DllImport("FisProDrv.dll")]
		static extern int fa_serviceIntervalEnabled ();
		[DllImport("FisProDrv.dll")]
		static extern int fa_setDateTime ([MarshalAs (UnmanagedType.LPStr)]string dateTime);
		[DllImport("FisProDrv.dll")]
		static extern int fa_setVAT (char indx, double vat);
		[DllImport("FisProDrv.dll")]
		static extern int fa_setHeader (int row, [MarshalAs (UnmanagedType.LPStr)]string header);
		[DllImport("FisProDrv.dll")]
		static extern int fa_setPaymentType (int type, bool negSum, double sum, [MarshalAs (UnmanagedType.LPStr)]string currency, int valSum, [MarshalAs (UnmanagedType.LPStr)]string cashDrawer);
		[DllImport("FisProDrv.dll")]
		static extern int fa_setTestMode (int mode);
		[DllImport("FisProDrv.dll")]
		static extern int fa_getDateTime ([MarshalAs (UnmanagedType.LPStr)]string dateTime);
		[DllImport("FisProDrv.dll")]
		static extern int fa_masterReset (int resetFlag);
		[DllImport("FisProDrv.dll")]
		static extern int fa_printCopy ();
		[DllImport("FisProDrv.dll")]
		static extern int fa_getJournal (char mode, int number, [MarshalAs(UnmanagedType.LPStr)]string file, int fileLen);
		#endregion

		public int GetCountDailyReport()
		{
			return m_intSaleDocNum;
		}

		public void SetCountDailyReport(int value)
		{
			m_intSaleDocNum = value;
		}

		/// <summary>
		/// Konštruktor triedy.
		/// </summary>
		/// <param name="objLogData">Inštancia objektu triedy Logger.</param>
		public FiskalPrinter(Logger objLogData)
		{
			m_objLogData = objLogData;
			m_intFiscalMode = const_enmMode_StartUp;
		}

		#region IFiscalDevice members

		/// <summary>
		/// Metóda pre začatie vkladu hotovosti.
		/// </summary>
		/// <returns>Návratová hodnota typu int.</returns>
		public int BeginCashIn(string strOpCode)
		{
			// The mode flag drives what PrintRecCash and EndFiscalReceipt do later, and resetting
			// m_blnSaleTotalPrinted makes the next payment print a fresh total.
			m_blnSaleTotalPrinted = false;
			m_intFiscalMode = const_enmMode_CashDeposit;

			return 0;
		}

		/// <summary>
		/// Metóda pre začatie výberu hotovosti.
		/// </summary>
		/// <returns>Návratová hodnota typu int.</returns>
		public int BeginCashOut(string strOpCode)
		{
			m_blnSaleTotalPrinted = false;
			m_intFiscalMode = const_enmMode_CashWithdrawal;

			return 0;
		}

		/// <summary>
		/// Metóda pre otvorenie predajnej alebo stornovacej účtenky na fiškálnej tlačiarni.
		/// </summary>
		/// <returns>Návratová hodnota typu int.</returns>
		public int BeginSaleReceipt(string strOpCode)
		{
			m_blnSaleTotalPrinted = false;

			// Only sale and refund modes open a receipt on the device; in any other mode this
			// returns 0 without a device call, and invoices are opened instead by the first item
			// in SaleItem.
			if (m_intFiscalMode == const_enmMode_SaleReceipt)
			{
				m_objLogData.Log(const_strLogDataTopic, "_FiskalPRO_SaleBegin(0).");
				// Receipt type 0 opens a sale and type 2 a refund; each matches the mode set by
				// SaleItem.
				int intSaleFormatCodeResult = fa_saleBegin(0);
				if (intSaleFormatCodeResult != 0)
				{
					string strExternalFiskalMsg;
					ReadErrorText(intSaleFormatCodeResult, out strExternalFiskalMsg);
					m_objLogData.Log(const_strLogDataTopic, "_FiskalPRO_SaleBegin(0) chyba: " + intSaleFormatCodeResult.ToString() + " - " + strExternalFiskalMsg + ".");
					return intSaleFormatCodeResult;
				}
			}

			if (m_intFiscalMode == const_enmMode_StornoReceipt)
			{
				m_objLogData.Log(const_strLogDataTopic, "_FiskalPRO_SaleBegin(2).");
				int intSaleFormatCodeResult = fa_saleBegin(2);
				if (intSaleFormatCodeResult != 0)
				{
					string strExternalFiskalMsg;
					ReadErrorText(intSaleFormatCodeResult, out strExternalFiskalMsg);
					m_objLogData.Log(const_strLogDataTopic, "_FiskalPRO_SaleBegin(2) chyba: " + intSaleFormatCodeResult.ToString() + " - " + strExternalFiskalMsg + ".");
					return intSaleFormatCodeResult;
				}
			}

			return 0;
		}

		/// <summary>
		/// Metóda pre otvorenie predajnej účtenky.
		/// </summary>
		/// <returns>Návratová hodnota typu int.</returns>
		public int BeginReturn(string strOpCode)
		{
			return BeginSaleReceipt(strOpCode);
		}

		/// <summary>
		/// Metóda pre otvorenie faktúry.
		/// </summary>
		/// <returns>Návratová hodnota typu int.</returns>
		public int BeginSimpleInvoice(string strOpCode)
		{
			// Setting invoice mode here makes the following SaleItem call start an invoice
			// through fa_invoiceBegin instead of a sale item.
			m_blnSaleTotalPrinted = false;
			m_intFiscalMode = const_enmMode_Invoice;

			return 0;
		}

		/// <summary>
		/// Metóda pre ukončenie komunikácie s fiškálnou tlačiarňou.
		/// </summary>
		/// <returns>Návratová hodnota typu int.</returns>
		public int Close()
		{
			m_objLogData.Log("Ukončenie komunikácie s fiškálnou tlačiarňou.", TerminalMode.Extended, const_strLogDataTopic);
			// Any non-zero result from fa_close is returned without being translated or logged.
			int intCloseResult = fa_close();
			if (intCloseResult != 0)
			{
				return intCloseResult;
			}

			return 0;
		}

		/// <summary>
		/// Metóda pre rušenie položky.
		/// </summary>
		/// <returns>Návratová hodnota typu int.</returns>
		public int ReceiptRoundingCash(int intItemIdx, int intItemQnt, string strOpCode)
		{
			return 0;
		}

		/// <summary>
		/// Metóda pre uzavretie predajnej účtenky alebo faktúry.
		/// </summary>
		/// <param name="blnSubTotalPrinted">Logická premenná, ktorá priznáva, či sa SubTotal predtým vytlačil.</param>
		/// <param name="strVatSummary">Reťazec, ktorý obsahuje textovú informáciu o daňoch.</param>
		/// <param name="strInvoiceNum">Reťazec s číslom faktúry. (OUTPUT)</param>
		/// <param name="strCurrSummary">Reťazec so súhrnom mien. (OUTPUT)</param>
		/// <returns>Návratová hodnota typu int.</returns>
		public int EndFiscalReceipt(bool blnSubTotalPrinted, out string strVatSummary, out string strInvoiceNum, out string strCurrSummary)
		{
			strVatSummary = string.Empty;
			strInvoiceNum = string.Empty;
			strCurrSummary = string.Empty;

			// Cash deposits and withdrawals are finished by the single fa_moneyInOut call in
			// PrintRecCash, so there is no document left to close.
			if (m_intFiscalMode == const_enmMode_CashDeposit)
			{
				m_intFiscalMode = const_enmMode_StartUp;
				return 0;
			}

			if (m_intFiscalMode == const_enmMode_CashWithdrawal)
			{
				m_intFiscalMode = const_enmMode_StartUp;
				return 0;
			}

			// The mode is not set back to StartUp here after closing, so the next SaleItem
			// keeps using the current mode instead of opening a new document.
			int resultEndRecord;

			// Spustenie fiškálnej správy pre ukončenie predajnej účtenky.
			if (m_intFiscalMode == const_enmMode_SaleReceipt || m_intFiscalMode == const_enmMode_StornoReceipt)
			{
				resultEndRecord = fa_saleEnd();
				if (resultEndRecord != 0)
				{
					string strExternalFiskalMsg;
					ReadErrorText(resultEndRecord, out strExternalFiskalMsg);
					m_objLogData.Log(const_strLogDataTopic, "_FiskalPRO_SaleEnd() chyba: " + resultEndRecord.ToString() + " - " + strExternalFiskalMsg + ".");
					return resultEndRecord;
				}
			}

			// Spustenie fiškálnej správy pre ukončenie faktúry.
			if (m_intFiscalMode == const_enmMode_Invoice)
			{
				resultEndRecord = fa_invoiceEnd();
				if (resultEndRecord != 0)
				{
					string strExternalFiskalMsg;
					ReadErrorText(resultEndRecord, out strExternalFiskalMsg);
					m_objLogData.Log(const_strLogDataTopic, "_FiskalPRO_InvoiceEnd() chyba: " + resultEndRecord.ToString() + " - " + strExternalFiskalMsg + ".");
					return resultEndRecord;
				}
			}

			return 0;
		}

		/// <summary>
		/// Metóda pre uzavretie pokladničného dňa (výpis X, Z).
		/// </summary>
		/// <param name="strMode">Typ výpisu. Musí byť X, alebo Z.</param>
		/// <returns>Návratová hodnota typu int.</returns>
		public int PrintDailyReport(string strMode)
		{
			// The catch turns exceptions from the device call into const_intErr_EFiskalException
			// (-2), so a caller can tell them apart from device error codes.
			try
			{
				switch (strMode)
				{
					case "Z":
						int intReportResult = fa_printReport ('Z', 0);
						if (intReportResult != 0)
						{
							string strExternalFiskalMsg;
							ReadErrorText (intReportResult, out strExternalFiskalMsg);
							m_objLogData.Log (const_strLogDataTopic, string.Format ("_FiskalPRO_PrintReport({0}, {1}) chyba: " + intReportResult.ToString () + " - " + strExternalFiskalMsg + ".", 'Z', 0));
							return intReportResult;
						}
						break;
					case "X":
						int intReportResult2 = fa_printReport ('X', 0);
						if (intReportResult2 != 0)
						{
							string strExternalFiskalMsg;
							ReadErrorText (intReportResult2, out strExternalFiskalMsg);
							m_objLogData.Log (const_strLogDataTopic, string.Format ("_FiskalPRO_PrintReport({0}, {1}) chyba: " + intReportResult2.ToString () + " - " + strExternalFiskalMsg + ".", 'X', 0));
							return intReportResult2;
						}
						break;
					// Only "X" and "Z" are accepted, case-sensitively; anything else, null
					// included, is logged and returns const_intErr_Uninit_Param (-1).
					default:
						// ReSharper disable LocalizableElement
						m_objLogData.Log (const_strLogDataTopic, string.Format ("EndOfDay('{0}') - Error: {1}", strMode, "Neznámy typ finančnej uzávierky. (Nesprávne zadaný parameter metódy 'EndOfDay')."));
						// ReSharper restore LocalizableElement
						return const_intErr_Uninit_Param;
				}
			}
			catch (Exception ex)
			{
				m_objLogData.Log (const_strLogDataTopic, string.Format ("EndOfDay({0}) - Exception: {1}", strMode, ex.Message));
				return const_intErr_EFiskalException;
			}

			return 0;
		}

		/// <summary>
		/// Metóda pre rušenie predaja.
		/// </summary>
		/// <param name="blnCashOnDrawer">Logická premenná, ktorá informuje o tom, či je v pokladnici aspoň jedna bankovka na poskytnutie platby v hotovosti.</param>
		/// <returns>Návratová hodnota typu int.</returns>
		public int GetDailyBalanceRequired(out bool blnCashOnDrawer)
		{
			blnCashOnDrawer = false;

			return 0;
		}

		/// <summary>
		/// Metóda pre dekódovanie chybové hlášky fiškála.
		/// </summary>
		/// <param name="intError">Kód chyby.</param>
		/// <param name="strErrorDescr">Reťazec pre textovú informáciu.</param>
		public void ReadErrorText(int intError, out string strErrorDescr)
		{
			string trReply = string.Empty;

			// Codes without a text, including 9 and 16 to 19, get a generic message that contains
			// the number; 0 is success and is never looked up by this class.
			switch (intError)
			{
				case 1:
					trReply = "Paper out.";
					break;
				case 2:
					trReply = "Paper error.";
					break;
				case 3:
					trReply = "FM error.";
					break;
				case 4:
					trReply = "Chyba komunikácie.";
					break;
				case 5:
					trReply = "Zrušený posledný doklad.";
					break;
				case 6:
					trReply = "OK.";
					break;
				case 7:
					trReply = "Je treba urobiť Z report.";
					break;
				case 8:
					trReply = "Je treba otvoriť deň.";
					break;
				case 10:
					trReply = "Chyba pri nastavení času.";
					break;
				case 11:
					trReply = "Čas už bol nastavený.";
					break;
				case 12:
					trReply = "Príkaz nie je povolený.";
					break;
				case 13:
					trReply = "Chyba príkazu master reset.";
					break;
				case 14:
					trReply = "Iba jeden Z report za deň.";
					break;
				case 15:
					trReply = "Chyba platby.";
					break;
				case 20:
					trReply = "Chyba fikalizácie.";
					break;
				case 26:
					trReply = "Document discount error.";
					break;
				case 27:
					trReply = "Vat item error.";
					break;
				case 28:
					trReply = "Invalid parameters X-report.";
					break;
				case 29:
					trReply = "Disable treining.";
					break;
				default:
					trReply = "Pre kód chyby '" + intError + "' nie je známy popis.";
					break;
			}
			strErrorDescr = trReply;
		}

		/// <summary>
		/// Metóda pre prevod typu platby.
		/// </summary>
		/// <returns>Návratová hodnota typu int.</returns>
		public int MapPaymentType(string strPaymentType)
		{
			return 1;
		}

		/// <summary>
		/// _FiskalPRO_SaleItemDiscount(string name, int num, double discount, char sign).
		/// </summary>
		/// <param name="intDiscount">Číslo zľavy.</param>
		/// <param name="strSoldItemName">Reťazec obsahujúci názov tovaru alebo služby.</param>
		/// <param name="intDiscountAmount">Hodnota zľavy.</param>
		/// <param name="intVatIndex">Index DPH.</param>
		/// <param name="strDiscountSign">Znamienko zľavy.</param>
		/// <returns>Návratová hodnota typu int.</returns>
		public int AdjustItem(int intDiscount, string strSoldItemName, int intDiscountAmount, int intVatIndex, string strDiscountSign, string strOpCode)
		{
			// The incoming discount number is always replaced by 0 before it reaches the device.
			intDiscount = 0;

			// A zero discount amount sends nothing, so no empty discount line is printed.
			if (intDiscountAmount == 0)
			{
				return 0;
			}

			m_objLogData.Log(const_strLogDataTopic, string.Format("_FiskalPRO_SaleItemDiscount({0}, {1}, {2}, {3}).", strSoldItemName, intDiscount, intDiscountAmount / 1000d, GetVatIndex(intVatIndex)));
			// Amounts arrive in thousandths: 1500 is sent as 1.5. The VAT index goes in the sign
			// parameter of fa_saleItemDiscount.
			int intResult = fa_saleItemDiscount(strSoldItemName, intDiscount, intDiscountAmount / 1000d, GetVatIndex(intVatIndex));
			if (intResult != 0)
			{
				string strExternalFiskalMsg;
				ReadErrorText(intResult, out strExternalFiskalMsg);
				m_objLogData.Log(const_strLogDataTopic, string.Format("_FiskalPRO_SaleItemDiscount({0}, {1}, {2}, {3}) chyba: " + intResult.ToString() + " - " + strExternalFiskalMsg + ".", strSoldItemName, intDiscount, intDiscountAmount / 1000d, GetVatIndex(intVatIndex)));
				return intResult;
			}

			return 0;
		}

		/// <summary>
		/// Metóda pre nastavenie komunikačného portu.
		/// </summary>
		/// <param name="objSettings">Inicializačné riadky s parametrami pre fiškálnu pokladnicu.</param>
		/// <returns>Návratová hodnota typu int.</returns>
		public int Open(List<string> objSettings)
		{
			// The bool result of ParseInitString is ignored, so a rejected setting still opens the
			// port with whatever values were reset or parsed before the failure.
			ParseInitString(objSettings);

			int intSetPortResult;
			if (m_blnUseLanSocket)
			{
				// fa_open gets the bare IP address for LAN, or the port number alone (e.g. "3" for
				// COM3) for RS232 and USB; the baud rate is never passed.
				intSetPortResult = fa_open(m_strLanIPAddress);
				if (intSetPortResult != 0)
				{
					return intSetPortResult;
				}
				m_objLogData.Log(const_strLogDataTopic, "Komunikácia s fiškálom cez LAN otvorená na adrese a porte '" + m_strLanIPAddress + ":" + m_intLanPortNum + "'.");
			}
			else
			{
				if (m_blnUseCOM)
				{
					intSetPortResult = fa_open(m_intComPortNum.ToString());
					if (intSetPortResult != 0)
					{
						return intSetPortResult;
					}

					m_objLogData.Log(const_strLogDataTopic, "Komunikácia s fiškálom cez RS232 otvorená na porte 'COM" + m_intComPortNum + ":" + m_intBaudRate + "'.");
				}
				else
				{
					intSetPortResult = fa_open(m_intComPortNum.ToString());
					if (intSetPortResult != 0)
					{
						return intSetPortResult;
					}

					m_objLogData.Log(const_strLogDataTopic, "Komunikácia s fiškálom cez USB otvorená na porte 'COM" + m_intComPortNum + "'.");
				}
			}

			return 0;
		}

		/// <summary>
		/// Metóda pre zaplatenie účtenky alebo faktúry.
		/// </summary>
		/// <param name="intSaleTotal">Celková hodnota dokladu (v tisícinách).</param>
		/// <param name="intPayment">Hodnota platby (v tisícinách).</param>
		/// <param name="intPayType">Typ platby.</param>
		/// <param name="strPayName">Názov platby.</param>
		/// <returns>Návratová hodnota typu int.</returns>
		public int Payment(int intSaleTotal, int intPayment, int intPayType, string strPayName, string strParam, string strOpCode)
		{
			int fa_result;
			double dblRate = 1d;

			try
			{
				// A zero payment returns before the total is printed, so a document with only zero
				// payments never receives its total.
				if (intPayment == 0)
				{
					return 0;
				}

				if (m_intFiscalMode == const_enmMode_SaleReceipt || m_intFiscalMode == const_enmMode_StornoReceipt)
				{
					// The total is printed once per document, before the first payment; later
					// split payments skip it because of the flag set just after.
					if (!m_blnSaleTotalPrinted)
					{
						m_objLogData.Log(const_strLogDataTopic, string.Format("_FiskalPRO_SaleTotal({0}).", intSaleTotal / 1000d));
						fa_result = fa_saleTotal(intSaleTotal / 1000d);
						if (fa_result != 0)
						{
							string strExternalFiskalMsg;
							ReadErrorText(fa_result, out strExternalFiskalMsg);
							m_objLogData.Log(const_strLogDataTopic, string.Format("_FiskalPRO_SaleTotal({0}) chyba: " + fa_result.ToString() + " - " + strExternalFiskalMsg + ".", intSaleTotal / 1000d));
							return fa_result;
						}
					}

					// The flag is set even when the total was already printed, and it is cleared
					// again only by the mode-setting methods or BeginSaleReceipt.
					m_blnSaleTotalPrinted = true;

					// For a negative total (a refund) the payment becomes its absolute value and
					// the type becomes 0: total -12000 gives payment 12000, sent as 12.0 with
					// price -12.0.
					if (intSaleTotal < 0)
					{
						intPayment = -1 * intSaleTotal;
					}

					if (intSaleTotal < 0)
					{
						intPayType = 0;
					}

					m_objLogData.Log(const_strLogDataTopic, string.Format("_FiskalPRO_SalePayment({0}, {1}, {2}, {3}, {4}).", intPayType, intSaleTotal / 1000d, intPayment / 1000d, dblRate, strPayName));
					fa_result = fa_salePayment(intPayType, intSaleTotal / 1000d, intPayment / 1000d, dblRate, strPayName);
					if (fa_result != 0)
					{
						string strExternalFiskalMsg;
						ReadErrorText(fa_result, out strExternalFiskalMsg);
						m_objLogData.Log(const_strLogDataTopic, string.Format("_FiskalPRO_SalePayment({0}, {1}, {2}, {3}, {4}) chyba: " + fa_result.ToString() + " - " + strExternalFiskalMsg + ".", intPayType, intSaleTotal / 1000d, intPayment / 1000d, dblRate, strPayName));
						return fa_result;
					}
				}

				if (m_intFiscalMode == const_enmMode_Invoice)
				{
					if (!m_blnSaleTotalPrinted)
					{
						m_objLogData.Log(const_strLogDataTopic, string.Format("_FiskalPRO_InvoiceTotal({0}).", intSaleTotal / 1000d));
						fa_result = fa_invoiceTotal(intSaleTotal / 1000d);
						if (fa_result != 0)
						{
							string strExternalFiskalMsg;
							ReadErrorText(fa_result, out strExternalFiskalMsg);
							m_objLogData.Log(const_strLogDataTopic, string.Format("_FiskalPRO_InvoiceTotal({0}) chyba: " + fa_result.ToString() + " - " + strExternalFiskalMsg + ".", intSaleTotal / 1000d));
							return fa_result;
						}
					}

					m_blnSaleTotalPrinted = true;

					// In an invoice the sign argument is 1 for a negative total and 0 otherwise,
					// and the payment type is passed as the rate argument.
					m_objLogData.Log(const_strLogDataTopic, string.Format("_FiskalPRO_InvoicePayment({0}, {1}, {2}, {3}).", strPayName, intPayment / 1000d, intPayType, (intSaleTotal < 0 ? 1 : 0)));
					fa_result = fa_invoicePayment(strPayName, intPayment / 1000d, intPayType, (intSaleTotal < 0 ? 1 : 0));
					if (fa_result != 0)
					{
						string strExternalFiskalMsg;
						ReadErrorText(fa_result, out strExternalFiskalMsg);
						m_objLogData.Log(const_strLogDataTopic, string.Format("_FiskalPRO_InvoicePayment({0}, {1}, {2}, {3}) chyba: " + fa_result.ToString() + " - " + strExternalFiskalMsg + ".", strPayName, intPayment / 1000d, intPayType, (intSaleTotal < 0 ? 1 : 0)));
						return fa_result;
					}
				}
			}
			catch (Exception ex)
			{
				m_objLogData.Log(string.Format("PaymentNum({0}, {1}, {2}, {3}, {4}, {5}) - Exception: {6}", intSaleTotal, intPayment, intPayType, strPayName, strParam, strOpCode, ex.Message), TerminalMode.Extended, const_strLogDataTopic);
				return const_intErr_EFiskalException;
			}

			return 0;
		}

		/// <summary>
		/// Metóda pre vklad alebo výber hotovosti.
		/// </summary>
		/// <param name="decAmount">Hodnota vkladu alebo výberu.</param>
		/// <returns>Návratová hodnota typu int.</returns>
		public int PrintRecCash(decimal decAmount, int intParam, string strOpCode)
		{
			int intResultAmount;
			// 0xFF stays when the mode is neither deposit nor withdrawal, with an empty name; the
			// call is still made with those values.
			byte _IN_ = 0xFF;
			string strIN_OUT = string.Empty;
			byte paymentCode = 1;

			if (m_intFiscalMode == const_enmMode_CashDeposit)
			{
				_IN_ = 0;
				strIN_OUT = "Vklad hotovosti";
			}

			if (m_intFiscalMode == const_enmMode_CashWithdrawal)
			{
				_IN_ = 1;
				strIN_OUT = "Výber hotovosti";
			}

			m_objLogData.Log(const_strLogDataTopic, string.Format("_FiskalPRO_MoneyInOut({0}, {1}, {2}, {3}).", strIN_OUT, _IN_, (double)decAmount, paymentCode));
			// Unlike other amounts here, decAmount is passed as is and not divided by 1000.
			intResultAmount = fa_moneyInOut(strIN_OUT, _IN_, (double)decAmount, paymentCode);
			if (intResultAmount != 0)
			{
				string strExternalFiskalMsg;
				ReadErrorText(intResultAmount, out strExternalFiskalMsg);
				m_objLogData.Log(const_strLogDataTopic, string.Format("_FiskalPRO_MoneyInOut({0}, {1}, {2}, {3}) chyba: " + intResultAmount.ToString() + " - " + strExternalFiskalMsg + ".", strIN_OUT, _IN_, (double)decAmount, paymentCode));
				return intResultAmount;
			}

			return 0;
		}

		/// <summary>
		/// Metóda pre reset predaja.
		/// </summary>
		/// <returns>Návratová hodnota typu int.</returns>
		public int PrintRecMessage(int intDrawerType, string strOpCode)
		{
			return 0;
		}

		/// <summary>
		/// Metóda pre tlač položky predaja, storna alebo faktúry.
		/// </summary>
		/// <param name="intItemType">Typ položky (1 - predaj, 3 - storno).</param>
		/// <param name="strItemName">Názov tovaru alebo služby.</param>
		/// <param name="intItemQnt">Množstvo (v tisícinách).</param>
		/// <param name="intVatIndex">Index DPH.</param>
		/// <param name="intItemUnitPrice">Jednotková cena (v tisícinách).</param>
		/// <param name="strBarcode">Čiarový kód.</param>
		/// <returns>Návratová hodnota typu int.</returns>
		public int SaleItem(int intItemType, string strItemName, int intItemCode, int intItemQnt, int intVatIndex, int intItemUnitPrice, string strBarcode, string strParam1, string strParam2, string strParam3, string strParam4)
		{
			int intResult;
			double dblPrc;

			switch (intItemType)
			{
				case 1:		// Predaj
					// The first sale item opens the receipt itself when no document is open yet; a
					// failure to open returns here and leaves the mode as SaleReceipt.
					if (m_intFiscalMode == const_enmMode_StartUp)
					{
						m_intFiscalMode = const_enmMode_SaleReceipt;
						intResult = BeginSaleReceipt("");
						if (intResult != 0)
						{
							return intResult;
						}
					}

					if (m_intFiscalMode == const_enmMode_SaleReceipt)
					{
						// Line price is quantity times unit price, both in thousandths: 2000 ×
						// 1500 gives 2.0 × 1.5 = 3.0.
						dblPrc = intItemQnt / 1000d * (intItemUnitPrice / 1000d);
						m_objLogData.Log(const_strLogDataTopic, string.Format("_FiskalPRO_SaleItem({0}, {1}, {2}, {3}, {4}, {5}).", strItemName, dblPrc, GetVatIndex(intVatIndex), intItemQnt / 1000d, intItemUnitPrice / 1000d, strBarcode));
						intResult = fa_saleItem(strItemName, dblPrc, GetVatIndex(intVatIndex), intItemQnt / 1000d, intItemUnitPrice / 1000d, strBarcode);
						if (intResult != 0)
						{
							string strExternalFiskalMsg;
							ReadErrorText(intResult, out strExternalFiskalMsg);
							m_objLogData.Log(const_strLogDataTopic, string.Format("_FiskalPRO_SaleItem({0}, {1}, {2}, {3}, {4}, {5}) chyba: " + intResult.ToString() + " - " + strExternalFiskalMsg + ".", strItemName, dblPrc, GetVatIndex(intVatIndex), intItemQnt / 1000d, intItemUnitPrice / 1000d, strBarcode));
							return intResult;
						}
					}

					// Each item in invoice mode calls fa_invoiceBegin with its own price and name,
					// with no client name and no discount.
					if (m_intFiscalMode == const_enmMode_Invoice)
					{
						dblPrc = intItemQnt / 1000d * (intItemUnitPrice / 1000d);
						m_objLogData.Log(const_strLogDataTopic, string.Format("_FiskalPRO_InvoiceBegin({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}).", 0, "", dblPrc, strItemName, "", 0, 0, 0));
						intResult = fa_invoiceBegin(0, "", dblPrc, strItemName, "", 0, 0, 0);
						if (intResult != 0)
						{
							string strExternalFiskalMsg;
							ReadErrorText(intResult, out strExternalFiskalMsg);
							m_objLogData.Log(const_strLogDataTopic, string.Format("_FiskalPRO_InvoiceBegin({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}) chyba: " + intResult.ToString() + " - " + strExternalFiskalMsg + ".", 0, "", dblPrc, strItemName, "", 0, 0, 0));
							return intResult;
						}
					}

					return 0;

				case 3:		// Storno
					// A refund item as the first item opens a refund receipt, type 2 in
					// BeginSaleReceipt.
					if (m_intFiscalMode == const_enmMode_StartUp)
					{
						m_intFiscalMode = const_enmMode_StornoReceipt;
						intResult = BeginSaleReceipt("");
						if (intResult != 0)
						{
							return intResult;
						}
					}

					if (m_intFiscalMode == const_enmMode_SaleReceipt || m_intFiscalMode == const_enmMode_StornoReceipt)
					{
						dblPrc = intItemQnt / 1000d * (intItemUnitPrice / 1000d);
						// Refund lines always go to the device with a negative price; a price
						// already negative is left unchanged.
						if (dblPrc > 0d)
						{
							dblPrc = -1d * dblPrc;
						}

						m_objLogData.Log(const_strLogDataTopic, string.Format("_FiskalPRO_SaleItem({0}, {1}, {2}, {3}, {4}, {5}).", strItemName, dblPrc, GetVatIndex(intVatIndex), intItemQnt / 1000d, intItemUnitPrice / 1000d, strBarcode));
						intResult = fa_saleItem(strItemName, dblPrc, GetVatIndex(intVatIndex), intItemQnt / 1000d, intItemUnitPrice / 1000d, strBarcode);
						if (intResult != 0)
						{
							string strExternalFiskalMsg;
							ReadErrorText(intResult, out strExternalFiskalMsg);
							m_objLogData.Log(const_strLogDataTopic, string.Format("_FiskalPRO_SaleItem({0}, {1}, {2}, {3}, {4}, {5}) chyba: " + intResult.ToString() + " - " + strExternalFiskalMsg + ".", strItemName, dblPrc, GetVatIndex(intVatIndex), intItemQnt / 1000d, intItemUnitPrice / 1000d, strBarcode));
							return intResult;
						}
					}

					if (m_intFiscalMode == const_enmMode_Invoice)
					{
						dblPrc = intItemQnt / 1000d * (intItemUnitPrice / 1000d);
						m_objLogData.Log(const_strLogDataTopic, string.Format("_FiskalPRO_InvoiceBegin({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}).", 1, "", dblPrc, strItemName, "", 0, 0, 0));
						// Refund items in an invoice use invoice type 1 and a positive price,
						// unlike refund receipt lines.
						intResult = fa_invoiceBegin(1, "", dblPrc, strItemName, "", 0, 0, 0);
						if (intResult != 0)
						{
							string strExternalFiskalMsg;
							ReadErrorText(intResult, out strExternalFiskalMsg);
							m_objLogData.Log(const_strLogDataTopic, string.Format("_FiskalPRO_InvoiceBegin({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}) chyba: " + intResult.ToString() + " - " + strExternalFiskalMsg + ".", 1, "", dblPrc, strItemName, "", 0, 0, 0));
							return intResult;
						}
					}

					return 0;

				// Item types other than 1 and 3 are ignored and count as success.
				default:
					return 0;
			}
		}

		/// <summary>
		/// Metóda pre tlač intervalovej uzávierky.
		/// </summary>
		/// <param name="objDateFrom">Dátum začiatku intervalu.</param>
		/// <param name="objDateTo">Dátum konca intervalu.</param>
		/// <param name="strReportType">Typ výpisu: S - súhrnný, P - podrobný.</param>
		/// <returns>Návratová hodnota typu int.</returns>
		public int PrintDateRangeReport(DateTime objDateFrom, DateTime objDateTo, string strReportType)
		{
			// The device takes the dates as yyyyMMdd, so any time of day is dropped.
			string strDateFrom = objDateFrom.ToString("yyyyMMdd");
			string strDateTo = objDateTo.ToString("yyyyMMdd");

			try
			{
				switch (strReportType)
				{
					case "S":
						int intReportResult = fa_printIntervalDate(strDateFrom, strDateTo);
						if (intReportResult != 0)
						{
							string strExternalFiskalMsg;
							ReadErrorText(intReportResult, out strExternalFiskalMsg);
							m_objLogData.Log(const_strLogDataTopic, string.Format("_FiskalPRO_PrintIntervalDate({0}, {1}) chyba: " + intReportResult.ToString() + " - " + strExternalFiskalMsg + ".", strDateFrom, strDateTo));
							return intReportResult;
						}
						break;
					case "P":
						int intReportResult2 = fa_printIntervalDetailDate(strDateFrom, strDateTo);
						if (intReportResult2 != 0)
						{
							string strExternalFiskalMsg;
							ReadErrorText(intReportResult2, out strExternalFiskalMsg);
							m_objLogData.Log(const_strLogDataTopic, string.Format("_FiskalPRO_PrintIntervalDetailDate({0}, {1}) chyba: " + intReportResult2.ToString() + " - " + strExternalFiskalMsg + ".", strDateFrom, strDateTo));
							return intReportResult2;
						}
						break;
					default:
						m_objLogData.Log(const_strLogDataTopic, string.Format("IntervalReport('{0}') - Error: {1}", strReportType, "Neznámy typ intervalovej uzávierky."));
						return const_intErr_Uninit_Param;
				}
			}
			catch (Exception ex)
			{
				m_objLogData.Log(const_strLogDataTopic, string.Format("IntervalReport({0}) - Exception: {1}", strReportType, ex.Message));
				return const_intErr_EFiskalException;
			}

			return 0;
		}

		/// <summary>
		/// Metóda pre tlač kópie dokladu. Tlačiareň vie vytlačiť iba kópiu posledného dokladu.
		/// </summary>
		/// <param name="strCopyType">Typ kópie. Musí byť LAST.</param>
		/// <returns>Návratová hodnota typu int.</returns>
		public int PrintCopy(string strCopyType, int intDocFrom, int intDocTo)
		{
			if (strCopyType != "LAST")
			{
				return const_intErr_Uninit_Param;
			}

			m_objLogData.Log(const_strLogDataTopic, "_FiskalPRO_PrintCopy().");
			int intCopyResult = fa_printCopy();
			if (intCopyResult != 0)
			{
				string strExternalFiskalMsg;
				ReadErrorText(intCopyResult, out strExternalFiskalMsg);
				m_objLogData.Log(const_strLogDataTopic, "_FiskalPRO_PrintCopy() chyba: " + intCopyResult.ToString() + " - " + strExternalFiskalMsg + ".");
				return intCopyResult;
			}

			return 0;
		}

		/// <summary>
		/// Metódy, pre ktoré tlačiareň nemá príkaz; vracajú úspech.
		/// </summary>
		/// <returns>Návratová hodnota typu int.</returns>
		public int GetStatus()
		{
			return 0;
		}

		public bool GetIsOpen()
		{
			return false;
		}

		public DateTime GetDeviceTime()
		{
			return DateTime.Now;
		}

		public int ReadStatus()
		{
			return 0;
		}

		public int ReadDateTime(byte bytDateType, out DateTime objDateTime)
		{
			objDateTime = DateTime.Now;

			return 0;
		}

		public int BeginNonFiscal()
		{
			return 0;
		}

		public int EndNonFiscal(bool blnPrint)
		{
			return 0;
		}

		public int PrintHeaderLines()
		{
			return 0;
		}

		public int PrintFooterLines()
		{
			return 0;
		}

		public int PrintNormal(string strText)
		{
			return 0;
		}

		public int ClearDisplay(int intDisplay)
		{
			return 0;
		}

		public int DisplayTextAt(int intRow, int intColumn, string strText)
		{
			return 0;
		}

		public int OpenDrawer(int intDrawer)
		{
			return 0;
		}

		public int ResetDevice()
		{
			return 0;
		}

		public int AdjustTotal(enmAdjustmentType enmType, decimal decAmount, string strName, decimal? decValue1 = null, decimal? decValue2 = null, decimal? decValue3 = null, decimal? decValue4 = null, decimal? decValue5 = null)
		{
			return 0;
		}

		public int RunSpecialFeature(enmSpecialFeature enmFeature, string strParameter, out string strResult)
		{
			strResult = string.Empty;

			return 0;
		}

		#endregion

		#region Private Methods & Functions

		/// <summary>
		/// Metóda pre inšcializáciu startovacej zostavy.
		/// </summary>
		/// <returns>False ak sa pri inicializácií objaví chyba.</returns>
		private bool ParseInitString(List<string> objSettings)
		{
			// All connection fields are reset first, so settings without a CommunicationPort line
			// leave COM port 0, no baud rate and USB mode.
			m_blnUseCOM = false;
			m_intComPortNum = 0;
			m_intBaudRate = 0;
			m_blnUseLanSocket = false;
			m_strLanIPAddress = string.Empty;
			m_intLanPortNum = -1;

            for (int intLinesIdx = 0; intLinesIdx < objSettings.Count; intLinesIdx++)
            {
                string objIniLine = objSettings[intLinesIdx];

				if (objIniLine.Contains("CommunicationPort = "))
				{
					// The settings line must start with the key: 20 is the length of
					// "CommunicationPort = ", so e.g. "CommunicationPort = COM3:9600" leaves
					// "COM3:9600", which splits into port and baud rate. A line holding the key
					// later on is cut at the wrong place.
					string[] str_IP_or_COM = objIniLine.Substring(const_intCharPos_After_CommPort_Param).Split(':');
					// Split never returns an empty array, so only more than one ':' trips this
					// check; it stops reading all further lines but still returns true with the
					// defaults set above.
					if (str_IP_or_COM.Length < 1 || str_IP_or_COM.Length > 2)		// Ochrana proti neplatnej hodnote štartovacieho reťazca.
					{
						break;
					}

					if (str_IP_or_COM.Length == 1)
					{
						// The value must begin with "COM"; a missing "COM" or one found later in
						// the text rejects the whole setting.
						int strIndexOfCom = str_IP_or_COM[0].LastIndexOf("COM");
						if (strIndexOfCom != 0)		// Overenie správnosti naparsovaného COM portu.
						{
							return false;
						}

						int intComPortNum;
						if (!int.TryParse(str_IP_or_COM[0].Substring(strIndexOfCom + 3), out intComPortNum))	// Overenie správnosti naparsovaného COM portu.
						{
							return false;
						}
						m_intComPortNum = intComPortNum;
                        
                        // A bare "COMn" with no baud rate leaves m_blnUseCOM false, so Open
                        // takes the USB branch for it; only "COMn:baud" selects RS232.
                        m_blnUseCOM = false;
					}

					else		// (str_IP_or_COM.Length == 2)
					{
						int intStrIndexOfCom;
						
						// With two parts the first may be "COMn" (serial with baud rate) or an
						// IPv4 address (LAN); a "COM" found later than position zero is rejected.
						intStrIndexOfCom = str_IP_or_COM[0].LastIndexOf("COM");
						if (intStrIndexOfCom > 0)
						{
							return false;
						}
						if (intStrIndexOfCom == 0)
						{
							int intComPortNum;
							if (!int.TryParse(str_IP_or_COM[0].Substring(intStrIndexOfCom + 3), out intComPortNum))		// Overenie správnosti naparsovaného COM portu.
							{
								return false;
							}
							m_intComPortNum = intComPortNum;

							int intBaudRate;
							if (!int.TryParse(str_IP_or_COM[1], out intBaudRate))		// Overenie správnosti naparsovaného BaudRate.
							{
								return false;
							}
							m_intBaudRate = intBaudRate;

                            m_blnUseCOM = true;
						}
						
						if (intStrIndexOfCom == -1)
						{
							string[] str_IP_Nums = str_IP_or_COM[0].Split('.');
							if (str_IP_Nums.Length != 4)
							{
								return false;
							}

							for (int intCheckIdx = 0; intCheckIdx < 4; intCheckIdx++)
							{
								int intChekipNum;
								if (!int.TryParse(str_IP_Nums[intCheckIdx], out intChekipNum))
								{
									return false;
								}
							}
							// Only the address is handed to fa_open in Open; the port kept in
							// m_intLanPortNum appears in the log message alone.
							m_strLanIPAddress = str_IP_or_COM[0];

							int intLanPortNum;
							if (!int.TryParse(str_IP_or_COM[1], out intLanPortNum))		// Overenie správnosti naparsovaného LAN portu.
							{
								return false;
							}
							m_intLanPortNum = intLanPortNum;

							m_blnUseLanSocket = true;
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Metóda, ktorá nám pre zapamätaný index DPH vráti index DPH požadovaný fiškálom.
		/// </summary>
		/// <param name="intVatIndex">int intVatIndex.</param>
		private char GetVatIndex(int intVatIndex)
		{
			// Indexes 1 to 5 map to device characters 1 to 5; anything else is logged and sent as
			// character 0, and the device call still goes ahead.
			switch (intVatIndex)
			{
				case 1:
					return '\x01';
				case 2:
					return '\x02';
				case 3:
					return '\x03';
				case 4:
					return '\x04';
				case 5:
					return '\x05';
			}

			// Chyba: Chybne zadaný index DPH.
			m_objLogData.Log(const_strLogDataTopic, string.Format("GetVatIndex('{0}') - Error: {1}", intVatIndex, "Neznámy index DPH. (Nesprávne zadaná hodnota parametra 'Index DPH')."));
			return (char)0;
		}
		#endregion

		#region Constant definition
		private const string const_strLogDataTopic = "FiskalPRO";
		private const int const_intCharPos_After_CommPort_Param = 20;
		#endregion
    }
}
