using System;
using PrireTia.CHDU;
using PrireTia.WebClient;
using PrireTiaAPI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The API's document model: the document XML a receipt request prepares, as the engine reads
    /// it, and the per-payment figures a closure takes from the stamps.
    /// </summary>
    public class DocumentModelTests
    {
        [Fact]
        public void PreparedReceiptIsReadByTheEngineWithItsItemsAndAmounts()
        {
            var receipt = new PokladnicnyDokladParams { Suma = 12.5, Zaklad2 = 10.42, DPH2 = 2.08, ExtId = "X1", Datum = new DateTime(2026, 12, 13, 10, 0, 0) };
            receipt.PridajPolozku(new PokladnicnyDokladPolozka(PokladnicnyDokladTypPolozky.K) { Nazov = "Chlieb", Cena = 2.5, Pocet = 1, SadzbaDPH = 20 });
            receipt.PridajPolozku(new PokladnicnyDokladPolozka(PokladnicnyDokladTypPolozky.V) { Nazov = "Mlieko", Cena = 5, Pocet = 2, SadzbaDPH = 20 });
            receipt.Platidla = new Platidla { PouzitePlatidla = new[] { new Platidlo { Typ = TypPlatidla.P1, HodnotaM = 10m }, new Platidlo { Typ = TypPlatidla.P2, HodnotaM = 2.5m } } };
            receipt.UpravDataProdavajuceho(true, true, null);

            var message = new DataMessage(receipt.PrepareReceipt());

            Assert.Equal(StringResources.GetString(797361690), message.receiptType);
            Assert.Equal("12.50", message.amount);
            Assert.Equal("10.42", message.taxBaseBasic);
            Assert.Equal("2.08", message.basicVatAmount);
            Assert.Equal(new DateTime(2026, 12, 13, 10, 0, 0), message.issueDateDT);
            Assert.Equal("X1", message.customerId);
            Assert.Equal(2, message.items.Count);
            Assert.Equal(new[] { "V", "Mlieko", "5.00", "20" }, new[] { message.items[1].itemType, message.items[1].name, message.items[1].price, message.items[1].vatRate });
            Assert.Equal(2m, decimal.Parse(message.items[1].quantity, System.Globalization.CultureInfo.InvariantCulture));
        }

        [Fact]
        public void PaymentsThatDoNotCoverTheReceiptAreRefused()
        {
            var receipt = new PokladnicnyDokladParams { Suma = 12.5 };
            receipt.Platidla = new Platidla { PouzitePlatidla = new[] { new Platidlo { Typ = TypPlatidla.P1, HodnotaM = 10m } } };

            Assert.Throws<PrireTia.PrireTiaException>(() => receipt.UpravDataProdavajuceho(true, true, null));
        }

        [Fact]
        public void ClosureTakesEachPaymentOfAStampUnderEveryNameItsCallersUse()
        {
            var stamp = new MessageStamp { Amount = 22.5m, Amount_P1 = 20m, Amount_P2 = 5m, Vydavok = 2.5m };
            var sumy = new DennaUzavierkaSuma();
            var pocty = new DennaUzavierkaPocet();

            sumy.PlatidlaPokladnicnyDoklad.addAmount(stamp);
            sumy.PlatidlaVklad.prAddAmount(stamp);
            pocty.PlatidlaPokladnicnyDoklad.addStamp(stamp);
            pocty.PlatidlaVklad.prAddCount(stamp);

            Assert.Equal(17.5m, sumy.PlatidlaPokladnicnyDoklad.Celkom_P1);
            Assert.Equal(35m, sumy.GetSumaPohybov(TypPlatidla.P1));
            Assert.Equal(10m, sumy.GetSumaPohybov(TypPlatidla.P2));
            Assert.Equal(2, pocty.GetPocetPohybov(TypPlatidla.P2));
            Assert.Equal(0, pocty.GetPocetPohybov(TypPlatidla.P3));
        }
    }
}
