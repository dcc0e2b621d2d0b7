/*
 * Checks the print engine against the templates in the output folder. The tests render a receipt
 * to HTML, parse settings and identity XML with empty elements, read hex node bytes, and cover the
 * error codes for an unknown receipt type and for a folder whose checksum file was changed. Every
 * test that loads templates builds a fresh PrireTiaPrint through Load.
 */
using System.IO;
using PrireTia;
using PrireTia.Print;
using PrireTia.WebClient;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The shipped print templates (templates/ beside PrireTia.dll), loaded and rendered as the
	/// engine does: PrireTiaPrint.LoadDefintions over the folder, then GenerateHTML of a document.
	/// </summary>
	public class PrintTemplateTests
	{
		private static readonly string Templates = Path.Combine(TestSupport.OutputDir, "Templates");

		private static readonly IdentityData Payer = new IdentityData(
			"<identity><dic>2020123456</dic><icDph>SK2020123456</icDph><corporateBodyFullName>Obchod s.r.o.</corporateBodyFullName>" +
			"<cashRegisterCode>88812345678900001</cashRegisterCode></identity>");

		public PrintTemplateTests()
		{
			// These PrireTia flags are static and so are shared across tests. xUnit builds a new
			// instance per test, so the constructor resets them before each one.
			global::PrireTia.PrireTia.DisableSecureTemplates = false;
			global::PrireTia.PrireTia.HasSecretWriten = false;
		}

		private static PrireTiaPrint Load(string folder)
		{
			var print = new PrireTiaPrint();
			print.LoadDefintions(folder);
			return print;
		}

		[Fact]
		public void ReceiptGivesItsItemsAndAmount()
		{
			PrireTiaPrint print = Load(Templates);
			// The item lines and the total must appear in the HTML; 2 x 0.40 plus 1 x 3.30 gives
			// the 3.70 set in amount.
			var receipt = new DataMessage { receiptType = "PD", receiptId = "O-7DBCDA8A56EE4B1A9F8E2C3D4B5A6978", receiptNumber = "12", amount = "3.70", createDate = "2026-12-13T10:15:00" };
			receipt.items.Add(new ReceiptItem { itemType = "K", name = "Rožok", quantity = "2", price = "0.40", vatRate = "19.00" });
			receipt.items.Add(new ReceiptItem { itemType = "K", name = "Mlieko", quantity = "1", price = "3.30", vatRate = "5.00" });

			string html = print.GenerateHTML(receipt, print.Definitions.Settings, Payer, false, true);

			Assert.Contains("Rožok", html);
			Assert.Contains("2 x  0.40 EUR  DPH 19.00 %", html);
			Assert.Contains("Mlieko", html);
			Assert.Contains("1 x  3.30 EUR  DPH 5.00 %", html);
			Assert.Contains("Spolu: 3.70 EUR", html);
		}

		[Fact]
		public void EmptyElementsLeaveTheNextOnesRead()
		{
			// An empty icDph element comes before the name, and the name after it must still be
			// read. In the same way, the empty validations element must not stop paperRoll from
			// being read.
			var payer = new IdentityData("<identity><dic>2020123456</dic><icDph/><corporateBodyFullName>Obchod s.r.o.</corporateBodyFullName>" +
				"<cashRegisterCode>88812345678900001</cashRegisterCode></identity>");
			var settings = new PrintSettings("<printSettings><validations ids=\"PD\"/><paperRoll lineLength=\"32\"/></printSettings>");

			Assert.Equal("Obchod s.r.o.", payer.getCorporateBodyFullName());
			Assert.Equal(32, settings.LineLength);
		}

		[Fact]
		public void HexNodeGivesTheBytesItsDigitsName()
		{
			// With hexa true, the value after the x is read as pairs of hex digits, one byte per
			// pair, as the asserts show.
			var settings = new PrintSettings("<printSettings><node name=\"b\" printOn=\"x1B45\" printOff=\"x1B46\" hexa=\"true\"/></printSettings>");

			Assert.Equal(new byte[] { 0x1B, 0x45 }, settings.NodeDefs["b"].PrintOn);
			Assert.Equal(new byte[] { 0x1B, 0x46 }, settings.NodeDefs["b"].PrintOff);
		}

		[Fact]
		public void MissingDefinitionGives2002()
		{
			PrireTiaPrint print = Load(Templates);
			var e = Assert.Throws<PrireTiaException>(() => print.GenerateHTML(new DataMessage { receiptType = "XX" }, print.Definitions.Settings, Payer, false, true));
			Assert.Equal((int)PrireTiaErrorCode.PrintEngine.DefinitionNotExist, e.ErrorCode);
		}

		[Fact]
		public void FolderWithOtherChecksumGives2009()
		{
			string folder = TestSupport.NewFolder();
			foreach (string file in Directory.GetFiles(Templates))
				File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
			// Overwriting dir.checksum in a copy of the folder must make loading throw
			// TemplatesModified.
			File.WriteAllText(Path.Combine(folder, "dir.checksum"), "other");

			var e = Assert.Throws<PrireTiaException>(() => Load(folder));
			Assert.Equal((int)PrireTiaErrorCode.PrintEngine.TemplatesModified, e.ErrorCode);
		}
	}
}
