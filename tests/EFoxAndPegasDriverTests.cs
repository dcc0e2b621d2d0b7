/*
 * Checks three fiscal device drivers end to end against the native libraries' device, which is
 * kept in the working folder. Each script test reads the device's counters through Query, runs a
 * batch script through FiscalBatchProcessingTests.RunScript, then reads the counters again and
 * expects exactly the change the script should make. Query opens and closes its own connection for
 * every read, so these reads stay apart from the driver's session. The last two tests drive the
 * classes directly: one builds each model's overview report, and the other ends a receipt that was
 * never begun and checks the device's error code and text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using FiscalBatchProcessing;
using FiscalPrinter;
using Xunit;

namespace Tests
{
	/// <summary>
	/// EFox, EFox_eKasa and Pegas: drivers over the vendors' native libraries, here the stand-ins of
	/// stubs/ beside the program. The scripts run behind the expiry check through RunScript. A
	/// stand-in keeps its device in a file in the working folder, new for each test; a test reads
	/// the device's counters before and after its script, with the same queries the drivers send.
	/// </summary>
	public class EFoxAndPegasDriverTests : InNewWorkingFolder
	{
		/// <summary>
		/// EFoxComm.dll and eKasaEFoxComm.dll are bound to the same four entry points, so each pair
		/// of imports differs only in its library; Query picks one set by model.
		/// </summary>
		[DllImport("EFoxComm.dll", EntryPoint = "ConnectTCP")]
		private static extern int EFoxConnect(string address);
		[DllImport("EFoxComm.dll", EntryPoint = "SendCommand")]
		private static extern int EFoxSend(int handle, string command, string data);
		[DllImport("EFoxComm.dll", EntryPoint = "GetLastCommandResponse")]
		private static extern int EFoxResponse(int handle, StringBuilder response, int size);
		[DllImport("EFoxComm.dll", EntryPoint = "Disconnect")]
		private static extern int EFoxDisconnect(int handle);
		[DllImport("eKasaEFoxComm.dll", EntryPoint = "ConnectTCP")]
		private static extern int EKasaConnect(string address);
		[DllImport("eKasaEFoxComm.dll", EntryPoint = "SendCommand")]
		private static extern int EKasaSend(int handle, string command, string data);
		[DllImport("eKasaEFoxComm.dll", EntryPoint = "GetLastCommandResponse")]
		private static extern int EKasaResponse(int handle, StringBuilder response, int size);
		[DllImport("eKasaEFoxComm.dll", EntryPoint = "Disconnect")]
		private static extern int EKasaDisconnect(int handle);
		/// <summary>
		/// The Pegas imports use Cdecl, while the EFox ones keep the default calling convention.
		/// </summary>
		[DllImport("FMInterfaceDLL.dll", EntryPoint = "openFMBaud", CallingConvention = CallingConvention.Cdecl)]
		private static extern int PegasOpen(string port, int baudRate);
		[DllImport("FMInterfaceDLL.dll", EntryPoint = "getVariable", CallingConvention = CallingConvention.Cdecl)]
		private static extern int PegasVariable(int port, string name, StringBuilder data, int size);

		/// <summary>
		/// This is the same address Config hands the EFox drivers, so the queries reach the device
		/// the drivers write to.
		/// </summary>
		private const string Address = "127.0.0.1:9100";

		/// <summary>
		/// Each driver gets a single config line: Pegas gets a serial port name and both EFox
		/// models get the TCP address.
		/// </summary>
		private static string[] Config(enm_FiskalModel model)
		{
			return new[] { "CommunicationPort = " + (model == enm_FiskalModel.Pegas ? "COM1" : Address) };
		}

		/// <summary>
		/// One EFox text command on a line of its own, or one Pegas variable on the port; the reply's fields.
		/// </summary>
		private static string[] Query(enm_FiskalModel model, string command, string data)
		{
			var reply = new StringBuilder(2048);
			if (model == enm_FiskalModel.Pegas)
			{
				// openFMBaud's result is only checked for 0, and getVariable is then addressed
				// with the number 1. Pegas replies are split on semicolons.
				Assert.Equal(0, PegasOpen("COM1", 57600));
				Assert.Equal(0, PegasVariable(1, command, reply, reply.Capacity));
				return reply.ToString().Split(';');
			}
			bool eKasa = model == enm_FiskalModel.EFox_eKasa;
			// An EFox query connects, sends, reads the last response and disconnects each time.
			// The response call only has to return a non-negative value, and the reply text is
			// split on tabs.
			int handle = eKasa ? EKasaConnect(Address) : EFoxConnect(Address);
			Assert.Equal(0, eKasa ? EKasaSend(handle, command, data) : EFoxSend(handle, command, data));
			Assert.True((eKasa ? EKasaResponse(handle, reply, reply.Capacity) : EFoxResponse(handle, reply, reply.Capacity)) >= 0);
			Assert.Equal(0, eKasa ? EKasaDisconnect(handle) : EFoxDisconnect(handle));
			return reply.ToString().Split('\t');
		}

		/// <summary>
		/// The deposits of payment 1 in the day: their count and their sum.
		/// </summary>
		private static decimal[] Deposits(enm_FiskalModel model)
		{
			// Pegas gives the sum in field 1 and the count in field 2, so they are swapped here to
			// put the count first, as the assertions expect.
			if (model == enm_FiskalModel.Pegas)
			{
				string[] fields = Query(model, "1C1", null);
				return new[] { decimal.Parse(fields[2], CultureInfo.InvariantCulture), decimal.Parse(fields[1], CultureInfo.InvariantCulture) };
			}
			// The EFox models answer one value per getData request, and the first tab field is
			// taken. Values are parsed with the invariant culture, so a reply such as 12.50 reads
			// the same under any locale.
			return new[]
			{
				decimal.Parse(Query(model, "getData", "41\t1")[0], CultureInfo.InvariantCulture),
				decimal.Parse(Query(model, "getData", "8\t1")[0], CultureInfo.InvariantCulture),
			};
		}

		/// <summary>
		/// The day's receipts: their count and their turnover.
		/// </summary>
		private static decimal[] Sales(enm_FiskalModel model)
		{
			if (model == enm_FiskalModel.Pegas)
			{
				// Here Pegas puts the count in field 1 and the turnover in field 2, the reverse of
				// its deposit reply.
				string[] fields = Query(model, "E81", null);
				return new[] { decimal.Parse(fields[1], CultureInfo.InvariantCulture), decimal.Parse(fields[2], CultureInfo.InvariantCulture) };
			}
			return new[]
			{
				decimal.Parse(Query(model, "getData", "46\t0")[0], CultureInfo.InvariantCulture),
				decimal.Parse(Query(model, "getData", "3\t0")[0], CultureInfo.InvariantCulture),
			};
		}

		/// <summary>
		/// Callers compare only the value before and after a closure, so any constant offset, such
		/// as the Pegas minus one, drops out of the +1 check.
		/// </summary>
		private static int Closures(enm_FiskalModel model)
		{
			return model == enm_FiskalModel.Pegas
				? int.Parse(Query(model, "E11", null)[1]) - 1
				: int.Parse(Query(model, "getData", "75\t0")[0]);
		}

		[Theory]
		[InlineData(enm_FiskalModel.EFox)]
		[InlineData(enm_FiskalModel.EFox_eKasa)]
		[InlineData(enm_FiskalModel.Pegas)]
		public void CashInScriptDepositsTheAmount(enm_FiskalModel model)
		{
			// For example, a device that starts at 3 deposits summing 40.00 must read 4 and 52.50
			// afterwards, because the assertion adds one deposit and 12.5.
			decimal[] before = Deposits(model);

			var run = FiscalBatchProcessingTests.RunScript(model, Config(model), FiscalBatchProcessingTests.CashIn, FiscalBatchProcessingTests.Amount, FiscalBatchProcessingTests.End);

			Assert.Equal(0, run.Result);
			Assert.Equal(new[] { before[0] + 1, before[1] + 12.5m }, Deposits(model));
		}

		[Theory]
		[InlineData(enm_FiskalModel.EFox)]
		[InlineData(enm_FiskalModel.EFox_eKasa)]
		[InlineData(enm_FiskalModel.Pegas)]
		public void SaleScriptBooksItsTotal(enm_FiskalModel model)
		{
			decimal[] before = Sales(model);

			// Validation is checked as well as the result, so a script that is rejected before it
			// runs fails here rather than only through the counters.
			var run = FiscalBatchProcessingTests.RunScript(model, Config(model), FiscalBatchProcessingTests.SaleScript);

			Assert.Equal(0, run.Validation);
			Assert.Equal(0, run.Result);
			Assert.Equal(new[] { before[0] + 1, before[1] + 2.00m }, Sales(model));
		}

		[Fact]
		public void PegasRefusesAnAmountRecordInASale()
		{
			decimal[] before = Deposits(enm_FiskalModel.Pegas);

			// An Amount record inside a sale must make the run return -1 and leave the deposit
			// counters exactly as they were.
			var run = FiscalBatchProcessingTests.RunScript(enm_FiskalModel.Pegas, Config(enm_FiskalModel.Pegas), FiscalBatchProcessingTests.Sale, FiscalBatchProcessingTests.Amount, "PAY\t1\t12.50\tHotovost", FiscalBatchProcessingTests.End);

			Assert.Equal(-1, run.Result);
			Assert.Equal(before, Deposits(enm_FiskalModel.Pegas));
		}

		[Theory]
		[InlineData(enm_FiskalModel.EFox)]
		[InlineData(enm_FiskalModel.EFox_eKasa)]
		[InlineData(enm_FiskalModel.Pegas)]
		public void ClosureScriptCountsTheClosure(enm_FiskalModel model)
		{
			int before = Closures(model);

			// A single EOD line with Z must raise the closure count by exactly one.
			var run = FiscalBatchProcessingTests.RunScript(model, Config(model), "EOD\tZ");

			Assert.Equal(0, run.Result);
			Assert.Equal(before + 1, Closures(model));
		}

		/// <summary>The drivers' overview reports, built from the device's counters, come back as text.</summary>
		[Theory]
		[InlineData(enm_FiskalModel.EFox, "Počet dokladov")]
		[InlineData(enm_FiskalModel.EFox_eKasa, "Počet dokladov")]
		[InlineData(enm_FiskalModel.Pegas, "POČET POKL. DOKLADOV")]
		public void OverviewReportComesBackAsText(enm_FiskalModel model, string line)
		{
			var logger = new Logger(TestSupport.NewFolder(), "test.log", enmLogLevels.All);
			// The eKasa model maps to EFoxFiscalPrinter and plain EFox maps to EFoxFiscalPrinter2,
			// so the report call below is chosen by each device's runtime type.
			FiscalDeviceAdapter.IFiscalDevice device = model == enm_FiskalModel.EFox ? new EFoxFiscalPrinter2(logger)
				: model == enm_FiskalModel.EFox_eKasa ? (FiscalDeviceAdapter.IFiscalDevice)new EFoxFiscalPrinter(logger) : new FiscalPrinterDriver3(logger);
			Assert.Equal(0, device.Open(new List<string>(Config(model))));

			string report;
			// Each class names its report method differently. The test only asserts a result of 0
			// and that the report text contains a heading line.
			int result = device is EFoxFiscalPrinter2 eFox ? eFox.BuildFinancialSummary(out report)
				: device is EFoxFiscalPrinter eKasa ? eKasa.BuildDailyClosureReport(out report) : ((FiscalPrinterDriver3)device).GenerateReportX2(out report);
			// The device is closed before anything is asserted, so a failing assertion does not
			// leave it open.
			device.Close();

			Assert.Equal(0, result);
			Assert.Contains(line, report);
		}

		[Theory]
		[InlineData(enm_FiskalModel.EFox, 207, "Aktuálny stav fiškálnej tlačiarne nedovoľuje vykonanie tohto príkazu.")]
		[InlineData(enm_FiskalModel.EFox_eKasa, 207, "Aktuálny stav fiškálnej tlačiarne nedovoľuje vykonanie tohto príkazu.")]
		[InlineData(enm_FiskalModel.Pegas, 52, "Neznámy, alebo nepovolený príkaz v danom stave FM (kód chyby: 52).")]
		public void DocumentEndWithoutDocumentComesBackAsDeviceError(enm_FiskalModel model, int code, string text)
		{
			var logger = new Logger(TestSupport.NewFolder(), "test.log", enmLogLevels.All);
			// Unlike the report test, this goes through FiscalDeviceAdapter for the model, so it
			// covers how the adapter passes the device's error on.
			var device = new FiscalDeviceAdapter(logger, new ReceiptBuilder(logger), model, string.Empty);
			Assert.Equal(0, device.Open(new List<string>(Config(model))));

			string message;
			// No receipt was opened, so ending one must return the model's device code instead of
			// 0: 207 for both EFox models and 52 for Pegas. ReadErrorText then turns that code
			// into the expected sentence.
			Assert.Equal(code, device.EndFiscalReceipt(true, out _, out _, out _));
			device.ReadErrorText(code, out message);
			device.Close();

			Assert.Equal(text, message);
		}
	}
}
