/*
 * Wraps whichever fiscal-printer driver matches a model value behind one fixed set of methods. The
 * constructor builds the driver once and keeps it as a plain object. Every property and method
 * then casts that object to the nested IFiscalDevice interface and forwards its arguments, out
 * values and integer return code unchanged, with no checks or conversion of its own. Release
 * disposes the driver and clears the field, so any forwarding call made afterwards, or after
 * construction with an unmatched model, dereferences null and throws NullReferenceException.
 * ToScaledInt and FormatAmount are standalone decimal helpers that do not touch the driver.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Receipts;

namespace FiscalPrinter
{
	internal class FiscalDeviceAdapter : IDisposable
	{
		/// <summary>
		/// Contract that every forwarding member casts the stored driver to; a driver that does not
		/// implement it makes each call throw InvalidCastException at the cast. The int results are
		/// driver status codes, passed up as they are, and the out parameters are filled by the
		/// driver alone.
		/// </summary>
		public interface IFiscalDevice
		{
			int GetCountDailyReport();
			void SetCountDailyReport(int count);

			int GetStatus();
			bool GetIsOpen();
			DateTime GetDeviceTime();

			void ReadErrorText(int Code, out string Message);
			int ReadStatus();
			int ReadDateTime(byte dateType, out DateTime aDateTime);
			int Close();

			int Open(List<string> configuration);
			int GetDailyBalanceRequired(out bool required);
			int BeginSaleReceipt(string Code);
			int BeginReturn(string Code);

			int BeginCashIn(string Code);

			int BeginCashOut(string Code);

			int BeginSimpleInvoice(string Code);

			int PrintRecMessage(int messageType, string message);

			int SaleItem(
			  int itemType,
			  string name,
			  int price,
			  int quantity,
			  int vatId,
			  int unitPrice,
			  string unitName,
			  string text1,
			  string text2,
			  string eKasaItemType = "",
			  string reference = "");

			int AdjustItem(
			  int adjustmentType,
			  string name,
			  int amount,
			  int vatId,
			  string text1,
			  string text2);

			int AdjustTotal(
			  FiscalBatchProcessing.enmAdjustmentType type,
			  decimal sum,
			  string name,
			  decimal? m3Sum = null,
			  decimal? m2Sum = null,
			  decimal? m1Sum = null,
			  decimal? f1Sum = null,
			  decimal? f2Sum = null);

			int Payment(
			  int total,
			  int amount,
			  int paymentType,
			  string name,
			  string text1,
			  string text2);

			int PrintRecCash(decimal amount, int paymentType, string text);

			int ReceiptRoundingCash(int total, int rounding, string text);

			int EndFiscalReceipt(
			  bool print,
			  out string uid,
			  out string okp,
			  out string qr);

			int PrintDailyReport(string reportType);

			int PrintCopy(string copyType, int copyFrom, int copyTo);

			int PrintDateRangeReport(DateTime date1, DateTime date2, string reportType);

			int ResetDevice();
			int BeginNonFiscal();
			int PrintHeaderLines();
			int PrintNormal(string text);

			int PrintFooterLines();

			int EndNonFiscal(bool print);

			int ClearDisplay(int display);

			int DisplayTextAt(int row, int column, string text);

			int MapPaymentType(string paymentName);

			int OpenDrawer(int drawer);

			int RunSpecialFeature(
			  FiscalBatchProcessing.enmSpecialFeature Feature,
			  string Parameter,
			  out string Result);
		}

		/// <summary>
		/// Typed as object rather than IFiscalDevice, so the driver type is only checked when a
		/// member casts it, not when the constructor assigns it.
		/// </summary>
		private object m_fiscalPrinter = null;
		/// <summary>
		/// Stays None when the constructor's switch reaches its default branch, which lets callers
		/// detect an unsupported model through Model before calling into the null driver.
		/// </summary>
		private FiscalBatchProcessing.enm_FiskalModel m_FiscalModel= FiscalBatchProcessing.enm_FiskalModel.None;
		private Logger m_logger;

		/// <summary>
		/// Handed only to the ReceiptPrinter driver in the constructor; the other drivers never
		/// receive it, but DataStore returns it for every model.
		/// </summary>
		private ReceiptBuilder m_receiptStore;

		#region IDisposable Support
		private bool disposedValue = false; // Для определения избыточных вызовов

		public ReceiptBuilder DataStore
		{
			get { return m_receiptStore; }
		}

		/// <summary>
		/// Despite its name, this returns the logger given to the constructor, not a device
		/// connection object.
		/// </summary>
		public Logger Connection
		{
			get { return this.m_logger; }
		}

		/// <summary>
		/// Only the Euro and Euro_eKasa branches pass arguments to their driver, and only the
		/// Printer branch passes the receipt store. Each other branch takes just the logger, and
		/// Test takes nothing, so for those models both values are ignored.
		/// </summary>
		public FiscalDeviceAdapter(
		  Logger logger,
		  ReceiptBuilder receiptStore,
		  FiscalBatchProcessing.enm_FiskalModel model,
		  string arguments = "")
		{
			this.m_logger = logger;
			this.m_receiptStore = receiptStore;

			// Each case sets m_FiscalModel to the same value it matched, so Model always echoes
			// the requested model except when the default branch turns it into None.
			switch (model)
			{
				case FiscalBatchProcessing.enm_FiskalModel.EFox:
					this.m_fiscalPrinter = new EFoxFiscalPrinter2(this.m_logger);
					this.m_FiscalModel = FiscalBatchProcessing.enm_FiskalModel.EFox;
					break;
				case FiscalBatchProcessing.enm_FiskalModel.EFox_eKasa:
					this.m_fiscalPrinter = new EFoxFiscalPrinter(this.m_logger);
					this.m_FiscalModel = FiscalBatchProcessing.enm_FiskalModel.EFox_eKasa;
					break;
				case FiscalBatchProcessing.enm_FiskalModel.Nixdorf_eKasa:
					this.m_fiscalPrinter = new FiscalPrinterDriver4(this.m_logger);
					this.m_FiscalModel = FiscalBatchProcessing.enm_FiskalModel.Nixdorf_eKasa;
					break;
				case FiscalBatchProcessing.enm_FiskalModel.PrireTia_eKasa:
					this.m_fiscalPrinter = new FiscalPrinterDriver5(this.m_logger);
					this.m_FiscalModel = FiscalBatchProcessing.enm_FiskalModel.PrireTia_eKasa;
					break;
				case FiscalBatchProcessing.enm_FiskalModel.Pegas:
					this.m_fiscalPrinter = new FiscalPrinterDriver3(this.m_logger);
					this.m_FiscalModel = FiscalBatchProcessing.enm_FiskalModel.Pegas;
					break;
				case FiscalBatchProcessing.enm_FiskalModel.KUBE:
					this.m_fiscalPrinter = new FiscalPrinterDriver2(this.m_logger);
					this.m_FiscalModel = FiscalBatchProcessing.enm_FiskalModel.KUBE;
					break;
				case FiscalBatchProcessing.enm_FiskalModel.FiskalPRO:
					this.m_fiscalPrinter = new FiskalPrinter(this.m_logger);
					this.m_FiscalModel = FiscalBatchProcessing.enm_FiskalModel.FiskalPRO;
					break;
				case FiscalBatchProcessing.enm_FiskalModel.FiskalPRO_eKasa:
					this.m_fiscalPrinter = new FiscalPrinterDriver(this.m_logger);
					this.m_FiscalModel = FiscalBatchProcessing.enm_FiskalModel.FiskalPRO_eKasa;
					break;
				case FiscalBatchProcessing.enm_FiskalModel.Posnet:
					this.m_fiscalPrinter = new PosnetPrinter(this.m_logger);
					this.m_FiscalModel = FiscalBatchProcessing.enm_FiskalModel.Posnet;
					break;
				case FiscalBatchProcessing.enm_FiskalModel.FT4000:
					this.m_fiscalPrinter = new FiscalPrinterConnection(this.m_logger);
					this.m_FiscalModel = FiscalBatchProcessing.enm_FiskalModel.FT4000;
					break;
				case FiscalBatchProcessing.enm_FiskalModel.Euro:
					this.m_fiscalPrinter = new EcrDriver(this.m_logger, arguments);
					this.m_FiscalModel = FiscalBatchProcessing.enm_FiskalModel.Euro;
					break;
				case FiscalBatchProcessing.enm_FiskalModel.Euro_eKasa:
					this.m_fiscalPrinter = new ElcomCashRegister(this.m_logger, arguments);
					this.m_FiscalModel = FiscalBatchProcessing.enm_FiskalModel.Euro_eKasa;
					break;
				case FiscalBatchProcessing.enm_FiskalModel.Printer:
					this.m_fiscalPrinter = new ReceiptPrinter(this.m_logger, this.m_receiptStore);
					this.m_FiscalModel = FiscalBatchProcessing.enm_FiskalModel.Printer;
					break;
				case FiscalBatchProcessing.enm_FiskalModel.Test:
					// The global:: qualifier pins this to the Receipts type, so the name is not
					// resolved against a same-named type in the enclosing FiscalPrinter namespace,
					// which the unqualified FiscalPrinterDriver in the FiskalPRO_eKasa branch
					// would prefer if one exists.
					this.m_fiscalPrinter = new global::Receipts.FiscalPrinterDriver();
					this.m_FiscalModel = FiscalBatchProcessing.enm_FiskalModel.Test;
					break;
				// The field stays null here, so every later forwarding member throws
				// NullReferenceException instead of returning a status code.
				default:
					this.m_fiscalPrinter = null;
					this.m_FiscalModel = FiscalBatchProcessing.enm_FiskalModel.None;

                break;
			}
		}

		public FiscalBatchProcessing.enm_FiskalModel Model
		{
			get { return this.m_FiscalModel; }
		}

		/// <summary>
		/// Both accessors go straight to the driver, so the count lives in the driver and not in
		/// this adapter; a value set here is only seen again if the driver keeps it.
		/// </summary>
		public int CountDailyReport
		{
			get { return ((IFiscalDevice)this.m_fiscalPrinter).GetCountDailyReport(); }
			set { ((IFiscalDevice)this.m_fiscalPrinter).SetCountDailyReport(value); }
		}

		public int Status
		{
			get { return ((IFiscalDevice)this.m_fiscalPrinter).GetStatus(); }
		}

		public bool IsOpen
		{
			get { return ((IFiscalDevice)this.m_fiscalPrinter).GetIsOpen(); }
		}

		public DateTime DeviceTime
		{
			get { return ((IFiscalDevice)this.m_fiscalPrinter).GetDeviceTime(); }
		}

		/// <summary>
		/// Message comes only from the driver. The Code value is presumably one returned by the
		/// other methods, but nothing here checks that.
		/// </summary>
		public void ReadErrorText(int Code, out string Message)
		{
			((IFiscalDevice)this.m_fiscalPrinter).ReadErrorText(Code, out Message);
		}

		public int ReadStatus()
		{
			return ((IFiscalDevice)this.m_fiscalPrinter).ReadStatus();
		}

		public int ReadDateTime(byte dateType, out DateTime aDateTime)
		{
			return ((IFiscalDevice)this.m_fiscalPrinter).ReadDateTime(dateType, out aDateTime);
		}

		public int Close()
		{
			return ((IFiscalDevice)this.m_fiscalPrinter).Close();
		}

		/// <summary>
		/// The configuration list is passed through as it is. Whether it may be null or empty, and
		/// what its entries mean, is decided by the driver.
		/// </summary>
		public int Open(List<string> configuration)
		{
			return ((IFiscalDevice)this.m_fiscalPrinter).Open(configuration);
		}

		public int GetDailyBalanceRequired(out bool required)
		{
			return ((IFiscalDevice)this.m_fiscalPrinter).GetDailyBalanceRequired(out required);
		}

		public int BeginSaleReceipt(string Code)
		{
			return ((IFiscalDevice)this.m_fiscalPrinter).BeginSaleReceipt(Code);
		}

		public int BeginReturn(string Code)
		{
			return ((IFiscalDevice)this.m_fiscalPrinter).BeginReturn(Code);
		}

		public int BeginCashIn(string Code)
		{
			return ((IFiscalDevice)this.m_fiscalPrinter).BeginCashIn(Code);
		}

		public int BeginCashOut(string Code)
		{
			return ((IFiscalDevice)this.m_fiscalPrinter).BeginCashOut(Code);
		}

		public int BeginSimpleInvoice(string Code)
		{
			return ((IFiscalDevice)this.m_fiscalPrinter).BeginSimpleInvoice(Code);
		}

		public int PrintRecMessage(int messageType, string message)
		{
			return ((IFiscalDevice)this.m_fiscalPrinter).PrintRecMessage(messageType, message);
		}

		/// <summary>
		/// The default eKasaItemType here is "K". It overrides the interface's "" default whenever a
		/// caller leaves the argument out, because the adapter always passes an explicit value.
		/// </summary>
		public int SaleItem(
		  int itemType,
		  string name,
		  int price,
		  int quantity,
		  int vatId,
		  int unitPrice,
		  string unitName,
		  string text1,
		  string text2,
		  string eKasaItemType = "K",
		  string reference = "")
		{
			// All eleven arguments are passed positionally, so the interface's own defaults are
			// never used from this call path.
			return ((IFiscalDevice)this.m_fiscalPrinter).SaleItem(itemType, name, price, quantity, vatId, unitPrice, unitName, text1, text2, eKasaItemType, reference);
		}

		public int AdjustItem(
		  int adjustmentType,
		  string name,
		  int amount,
		  int vatId,
		  string text1,
		  string text2)
		{
			return ((IFiscalDevice)this.m_fiscalPrinter).AdjustItem(adjustmentType, name, amount, vatId, text1, text2);
		}

		public int AdjustTotal(
		  FiscalBatchProcessing.enmAdjustmentType type,
		  decimal sum,
		  string name,
		  decimal? m3Sum = null,
		  decimal? m2Sum = null,
		  decimal? m1Sum = null,
		  decimal? f1Sum = null,
		  decimal? f2Sum = null)
		{
			// Null partial sums stay null when they reach the driver, so the driver decides how to
			// treat an omitted sum.
			return ((IFiscalDevice)this.m_fiscalPrinter).AdjustTotal(type, sum, name, m3Sum, m2Sum, m1Sum, f1Sum, f2Sum);
		}

		public int Payment(
		  int total,
		  int amount,
		  int paymentType,
		  string name,
		  string text1,
		  string text2)
		{
			return ((IFiscalDevice)this.m_fiscalPrinter).Payment(total, amount, paymentType, name, text1, text2);
		}

		public int PrintRecCash(decimal amount, int paymentType, string text)
		{
			return ((IFiscalDevice)this.m_fiscalPrinter).PrintRecCash(amount, paymentType, text);
		}

		/// <summary>
		/// An omitted text is passed to the driver as an empty string.
		/// </summary>
		public int ReceiptRoundingCash(int total, int rounding, string text = "" )
		{
			return ((IFiscalDevice)this.m_fiscalPrinter).ReceiptRoundingCash( total, rounding, text);
		}

		public int EndFiscalReceipt(
		  bool print,
		  out string uid,
		  out string okp,
		  out string qr)
		{
			// All three out strings are whatever the driver assigns; the adapter adds no default
			// when the call fails.
			return ((IFiscalDevice)this.m_fiscalPrinter).EndFiscalReceipt(print, out uid, out okp, out qr);
		}

		public int PrintDailyReport(string reportType)
		{
			return ((IFiscalDevice)this.m_fiscalPrinter).PrintDailyReport(reportType);
		}

		public int PrintCopy(string copyType, int copyFrom, int copyTo)
		{
			return ((IFiscalDevice)this.m_fiscalPrinter).PrintCopy(copyType, copyFrom, copyTo);
		}

		public int PrintDateRangeReport(DateTime date1, DateTime date2, string reportType)
		{
			// The two dates go through in the order given; the adapter does not check that date1
			// comes before date2.
			return ((IFiscalDevice)this.m_fiscalPrinter).PrintDateRangeReport(date1, date2,reportType);
		}

		public int ResetDevice()
		{
			return ((IFiscalDevice)this.m_fiscalPrinter).ResetDevice();
		}

		public int BeginNonFiscal()
		{
			return ((IFiscalDevice)this.m_fiscalPrinter).BeginNonFiscal();
		}

		public int PrintHeaderLines()
		{
			return ((IFiscalDevice)this.m_fiscalPrinter).PrintHeaderLines();
		}

		public int PrintNormal(string text)
		{
			return ((IFiscalDevice)this.m_fiscalPrinter).PrintNormal(text);
		}

		public int PrintFooterLines()
		{
			return ((IFiscalDevice)this.m_fiscalPrinter).PrintFooterLines();
		}

		public int EndNonFiscal(bool print)
		{
			return ((IFiscalDevice)this.m_fiscalPrinter).EndNonFiscal(print);
		}

		public int ClearDisplay(int display)
		{
			return ((IFiscalDevice)this.m_fiscalPrinter).ClearDisplay(display);
		}

		public int DisplayTextAt(int row, int column, string text)
		{
			return ((IFiscalDevice)this.m_fiscalPrinter).DisplayTextAt(row, column, text);
		}

		public int MapPaymentType(string paymentName)
		{
			return ((IFiscalDevice)this.m_fiscalPrinter).MapPaymentType(paymentName);
		}

		public int OpenDrawer(int drawer)
		{
			return ((IFiscalDevice)this.m_fiscalPrinter).OpenDrawer(drawer);
		}

		public int RunSpecialFeature(
		  FiscalBatchProcessing.enmSpecialFeature Feature,
		  string Parameter,
		  out string Result)
		{
			return ((IFiscalDevice)this.m_fiscalPrinter).RunSpecialFeature(Feature, Parameter, out Result);
		}


	
		/// <summary>
		/// Multiplies by 10 to the power k and casts to int, which truncates toward zero. For
		/// example, 12.345 with k 2 gives 1234.5, then 1234, and -1.239 with k 2 gives -123. A
		/// product beyond the int range throws OverflowException, because an explicit
		/// decimal-to-int conversion checks the range in any context.
		/// </summary>
		public int ToScaledInt(decimal j, int k)
		{
			return (int)(j * (decimal)Math.Pow(10.0, k));
		}

		/// <summary>
		/// The invariant culture always gives a dot as the separator and exactly four decimals, so
		/// 2.5 gives "2.5000" and 1.23456 gives "1.2346" whatever the machine's regional settings.
		/// </summary>
		public string FormatAmount(decimal j)
		{
			return j.ToString("0.0000", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The disposing flag is not read, so calling Dispose or calling Release directly with
		/// either value does the same work.
		/// </summary>
		protected virtual void Release(bool disposing)
		{
			
			// After the first run this guard makes every repeated call a no-op, so the driver is
			// disposed at most once.
			if (this.disposedValue)
				return;

			if (this.m_fiscalPrinter != null)
			{
				// A driver that does not implement IDisposable is simply dropped when the field is
				// nulled, with no cleanup call.
				if (this.m_fiscalPrinter is IDisposable)
					((IDisposable)this.m_fiscalPrinter).Dispose();
				// Clearing the reference releases the driver even when it is not disposable, and
				// it is the reason any use after disposal fails with NullReferenceException.
				this.m_fiscalPrinter = null;
			}

			this.disposedValue = true;
		}

		public void Dispose() //Код добавлен для правильного реализования шаблона высвобожденного класса.
		{
			// Не изменяйте этот код. Разместите код очистки выше в методе Dispose(bool disposing).
			this.Release(true);
			// Runs only after Release has finished, so the garbage collector skips finalization
			// for an object whose driver is already released.
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
