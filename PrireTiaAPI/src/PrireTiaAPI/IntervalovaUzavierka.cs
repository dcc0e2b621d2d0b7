/*
 * Holds an interval's opening and closing balances for five payment slots, plus movement counts
 * and amounts split into a Prih group and a Neprih group, and turns them into named text values
 * for printing. The object is filled through its setters or by XmlSerializer, which reads and
 * writes it under the short element names given by the attributes. PrintBalances is the entry
 * point: it writes the period bounds and the per-slot balances with their totals, groups the
 * balances by each slot's currency, and then calls the two static summary writers. Last, it lets
 * the optional breakdown add its own values. Every value goes into the one PrintParams passed in,
 * under keys that start with Prefix.IU.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using PrireTia;
using static PrireTia.Print.PrintSettings;

namespace PrireTiaAPI
{
    /// <summary>
    /// Intervalova uzavierka, alebo-li uzavierka ku konkretnemu datumu.
    /// </summary>
    [Serializable, XmlRoot("IntervalovaUzavierka")]
    public class IntervalovaUzavierka
    {
        /// <summary>
        /// Od kedy (vratane zadaneho momentu) - ked zacina IntervalovaUzavierka
        /// </summary>
        [XmlElement("DatumOd")]
        public DateTime DatumUzavierkyOd { get; set; }

        /// <summary>
        /// Do kedy (vratane zadaneho momentu) - ked konci IntervalovaUzavierka
        /// </summary>
        [XmlElement("DatumDo")]
        public DateTime DatumUzavierkyDo { get; set; }
        
        /// <summary>
        /// Moment vzniku intervalovej uzavierky.
        /// </summary>
        [XmlElement("DatumV")]
        public DateTime DatumVytvorenia { get; set; }

        /// <summary>
        /// Od ktoreho bloku sa pocita uzavierka
        /// </summary>
        [XmlElement("BlokZ")]
        public Int64 PrvyBlok { get; set; }

        /// <summary>
        /// Do ktoreho bloku sa pocita uzavierka
        /// </summary>
        [XmlElement("BlokK")]
        public Int64 PoslednyBlok { get; set; }

        /// <summary>
        /// Pociatocny zostatok jednotlivych platidiel.
        /// </summary>
        [XmlElement("ZostP")]
        public decimal PociatocnyZostatok { get; set; }
        /// <summary>
        /// Opening balance of payment slot 2, stored as element ZostP2; the unnumbered
        /// PociatocnyZostatok is slot 1. XmlSerializer matches stored XML by these element names,
        /// so if one is renamed, that value stays at 0 when older XML is read back.
        /// </summary>
        [XmlElement("ZostP2")]
        public decimal PociatocnyZostatok_P2 { get; set; }
        /// <summary>
        /// Slot 3. When PrintBalances groups balances by currency, it pairs each slot n with
        /// paymentDefs.GetPayment(n).
        /// </summary>
        [XmlElement("ZostP3")]
        public decimal PociatocnyZostatok_P3 { get; set; }
        [XmlElement("ZostP4")]
        public decimal PociatocnyZostatok_P4 { get; set; }
        /// <summary>
        /// Slot 5 is the last one. PrintBalances handles slots 1 to 5 only, so another slot would
        /// need its own property here, a case in the currency switch and a term in each printed
        /// total.
        /// </summary>
        [XmlElement("ZostP5")]
        public decimal PociatocnyZostatok_P5 { get; set; }

        /// <summary>
        /// Konecny zostatok jednotlivych platidiel.
        /// </summary>
        [XmlElement("ZostK")]
        public decimal KonecnyZostatok { get; set; }
        /// <summary>
        /// Closing balance of slot 2 and the counterpart of PociatocnyZostatok_P2. Each opening and
        /// closing pair is printed and grouped together, opening values under ZostP names and
        /// closing values under ZostK names.
        /// </summary>
        [XmlElement("ZostK2")]
        public decimal KonecnyZostatok_P2 { get; set; }
        [XmlElement("ZostK3")]
        public decimal KonecnyZostatok_P3 { get; set; }
        [XmlElement("ZostK4")]
        public decimal KonecnyZostatok_P4 { get; set; }
        /// <summary>
        /// The five closing balances are summed into ZostKSuma in the same way as the opening ones,
        /// with no regard to currency.
        /// </summary>
        [XmlElement("ZostK5")]
        public decimal KonecnyZostatok_P5 { get; set; }

        /// <summary>
        /// Pocet v jednotlivych druhoch prijmov
        /// </summary>
        [XmlElement("PocetP")]
        public DennaUzavierkaPocet PocetPrihlasene { get; set; }

        /// <summary>
        /// Pocet NEprihlaseny
        /// </summary>
        [XmlElement("PocetN")]
        public DennaUzavierkaPocet PocetNeprihlasene { get; set; }

        /// <summary>
        /// Suma v jednotlivych druhoch prijmov
        /// </summary>
        [XmlElement("SumaP")]
        public DennaUzavierkaSuma SumaPrihlasene { get; set; }

        /// <summary>
        /// Suma NEprihlaseny
        /// </summary>
        [XmlElement("SumaN")]
        public DennaUzavierkaSuma SumaNeprihlasene { get; set; }

        /// <summary>
        /// Rozpis platidiel pokladnicnych dokladov
        /// </summary>
        [XmlElement("RozpisPD")]
        public DennaUzavierkaRozpis RozpisPD { get; set; }






        /// <summary>
        /// Creates the two count holders and the two sum holders, so the summary writers have
        /// objects to read even when nothing was recorded. XmlSerializer also runs this constructor
        /// before it applies elements, so XML that lacks PocetP, PocetN, SumaP or SumaN still
        /// yields empty holders. RozpisPD is not created here and stays null until it is set, which
        /// is why PrintBalances checks it.
        /// </summary>
        public IntervalovaUzavierka()
        {
            PocetPrihlasene = new DennaUzavierkaPocet();
            PocetNeprihlasene = new DennaUzavierkaPocet();
            SumaPrihlasene = new DennaUzavierkaSuma();
            SumaNeprihlasene = new DennaUzavierkaSuma();
        }






        /// <summary>
        /// Writes the period, the balances and the per-currency totals, then the counts, amounts
        /// and breakdown, so one call puts every Prefix.IU value of this object into apiTags. cult
        /// sets the decimal separator of the two-decimal amounts. paymentDefs may be null; in that
        /// case only the per-currency values are left out. apiTags must not be null, because it is
        /// used on the first line.
        /// </summary>
        internal void PrintBalances(PrintParams apiTags, CultureInfo cult, PaymentDefs paymentDefs)
        {
            // These string.Format calls get no culture, so they use the current thread culture
            // rather than cult. In a custom format, ':' is that culture's time separator, while
            // '.' is copied as is. Seconds are dropped rather than rounded, so a value at 14:05:59
            // prints 14:05.
            apiTags.AddPrintParam("Prefix.IU.Od.DateTime", string.Format("{0:HH:mm}", DatumUzavierkyOd));
            apiTags.AddPrintParam("Prefix.IU.Do.DateTime", string.Format("{0:HH:mm}", DatumUzavierkyDo));
            // Each bound produces two values, its time under .DateTime and its day under .Date, so
            // a template can show either one. Day and month are padded to two digits and the year
            // has four.
            apiTags.AddPrintParam("Prefix.IU.Od.Date", string.Format("{0:dd.MM.yyyy}", DatumUzavierkyOd));
            apiTags.AddPrintParam("Prefix.IU.Do.Date", string.Format("{0:dd.MM.yyyy}", DatumUzavierkyDo));


            // The "0.00" format rounds each balance to two decimals and uses cult's decimal
            // separator. Under a culture whose separator is a comma, 12.5 prints as 12,50. There
            // is no thousands grouping, because the format contains no group separator.
            apiTags.AddPrintParam("Prefix.IU.ZostP", PociatocnyZostatok.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.ZostP2", PociatocnyZostatok_P2.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.ZostP3", PociatocnyZostatok_P3.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.ZostP4", PociatocnyZostatok_P4.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.ZostP5", PociatocnyZostatok_P5.ToString("0.00", cult));
            // The total adds the five unrounded balances and formats the result once, whatever
            // currency each slot has. For example, 10.004 + 5.004 + 0 + 0 + 0 = 15.008, which
            // prints 15.01, although the parts print 10.00 and 5.00.
            apiTags.AddPrintParam("Prefix.IU.ZostPSuma", (PociatocnyZostatok
                                                         + PociatocnyZostatok_P2
                                                         + PociatocnyZostatok_P3
                                                         + PociatocnyZostatok_P4
                                                         + PociatocnyZostatok_P5).ToString("0.00", cult));

            // Closing balances follow the same rules as the opening ones, including the single
            // rounding of their total.
            apiTags.AddPrintParam("Prefix.IU.ZostK", KonecnyZostatok.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.ZostK2", KonecnyZostatok_P2.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.ZostK3", KonecnyZostatok_P3.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.ZostK4", KonecnyZostatok_P4.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.ZostK5", KonecnyZostatok_P5.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.ZostKSuma", (KonecnyZostatok
                                                          + KonecnyZostatok_P2
                                                          + KonecnyZostatok_P3
                                                          + KonecnyZostatok_P4
                                                          + KonecnyZostatok_P5).ToString("0.00", cult));

            // Per-currency totals keyed by the payment's Currency string: zostatky holds opening
            // balances and zostatky2 holds closing ones. A key is only ever added to both
            // dictionaries together, so the later loop over zostatky.Keys can index zostatky2
            // without a missing key.
            var zostatky = new Dictionary<string, decimal>();
            var zostatky2 = new Dictionary<string, decimal>();
            // Without payment definitions no slot has a currency, so no Symbol values are written
            // at all, and the templates see those keys absent.
            if (paymentDefs != null)
            {
                // i is the slot number passed to GetPayment, and the switch below uses the same
                // number to pick that slot's opening and closing properties.
                for (var i = 1; i <= 5; i++)
                {

                    var pd = paymentDefs.GetPayment(i);
                    // A slot with no definition is skipped. Its balances then belong to no
                    // currency total, although they still count in ZostPSuma and ZostKSuma.
                    if (pd != null)
                    {

                        // Keys use the dictionary's default string equality, which is ordinal and
                        // case-sensitive, so "EUR" and "eur" become two entries. A null Currency
                        // makes ContainsKey throw ArgumentNullException.
                        if (!zostatky.ContainsKey(pd.Currency))
                        {
                            zostatky.Add(pd.Currency, 0);
                            zostatky2.Add(pd.Currency, 0);
                        }

                        // Example: slots 1 and 3 share one currency with opening balances 100 and
                        // 20, and slot 2 has another currency with 50. The first key ends at 120
                        // and the second at 50. Closing balances are added into zostatky2 in the
                        // same way.
                        switch (i)
                        {
                            case 1:
                                zostatky[pd.Currency] = zostatky[pd.Currency] + PociatocnyZostatok;
                                zostatky2[pd.Currency] = zostatky2[pd.Currency] + KonecnyZostatok;
                                break;
                            case 2:
                                zostatky[pd.Currency] = zostatky[pd.Currency] + PociatocnyZostatok_P2;
                                zostatky2[pd.Currency] = zostatky2[pd.Currency] + KonecnyZostatok_P2;
                                break;
                            case 3:
                                zostatky[pd.Currency] = zostatky[pd.Currency] + PociatocnyZostatok_P3;
                                zostatky2[pd.Currency] = zostatky2[pd.Currency] + KonecnyZostatok_P3;
                                break;
                            case 4:
                                zostatky[pd.Currency] = zostatky[pd.Currency] + PociatocnyZostatok_P4;
                                zostatky2[pd.Currency] = zostatky2[pd.Currency] + KonecnyZostatok_P4;
                                break;
                            case 5:
                                zostatky[pd.Currency] = zostatky[pd.Currency] + PociatocnyZostatok_P5;
                                zostatky2[pd.Currency] = zostatky2[pd.Currency] + KonecnyZostatok_P5;
                                break;
                        }
                    }

                }

                // i1 numbers the currencies from 1 in the order the dictionary returns its keys.
                // With two currencies, only index 1 and index 2 are written and higher indexes are
                // absent. At most five are possible, one per slot.
                var i1 = 1;
                foreach (var key in zostatky.Keys)
                {
                    // Each per-currency amount is a sum of unrounded balances formatted once, so,
                    // like ZostPSuma, it can differ by a cent from adding its printed slot values.
                    apiTags.AddPrintParam(string.Format("Prefix.IU.ZostP_Symbol_{0}", i1), zostatky[key].ToString("0.00", cult));
                    apiTags.AddPrintParam(string.Format("Prefix.IU.ZostK_Symbol_{0}", i1), zostatky2[key].ToString("0.00", cult));
                    // The currency text is written as it is, which lets the template label the
                    // amounts that share its index.
                    apiTags.AddPrintParam(string.Format("Prefix.IU.Symbol_{0}", i1), key);
                    i1++;
                }
            }

            // The counts keep the plain names, for example "Prefix.IU.PokDok.Spolu"; the sums put
            // Suma into theirs, "Prefix.IU.PokDok.Suma.Spolu".
            PrintCountSummary(apiTags, PocetPrihlasene, PocetNeprihlasene, cult);
            // The two writers use disjoint key names, because every sum key contains Suma, so
            // neither call overwrites a value from the other.
            PrintSumSummary(apiTags, SumaPrihlasene, SumaNeprihlasene, cult);

            // IntervalovaUzavierkaRozpis
            if (RozpisPD != null)
            {
                // The breakdown adds its own values into the same apiTags with the same culture.
                // While RozpisPD is null, as it is after construction unless it was set or read
                // from XML, this part is skipped.
                RozpisPD.FillPrintParams(apiTags, cult);
            }
        }






        /// <summary>
        /// For each movement kind, writes a Prih count from prihlaseny, a Neprih count from
        /// neprihlaseny and their Spolu sum, each followed by per-slot P1 to P5 counts where the
        /// kind has them. Oprava and Zamena get Prih values only, and Poloha has no per-slot split.
        /// Both holders and all their Platidla sub-objects are read without null checks, so each
        /// must be set. Counts are formatted with a plain ToString() call.
        /// </summary>
        internal static void PrintCountSummary(PrintParams apiTags, DennaUzavierkaPocet prihlaseny, DennaUzavierkaPocet neprihlaseny, CultureInfo cult)
        {
            // PokDok block: the kind's count for the Prih group, then the same count split by
            // payment slot from PlatidlaPokladnicnyDoklad.
            apiTags.AddPrintParam("Prefix.IU.PokDok.Prih", prihlaseny.PokladnicnyDoklad.ToString());

            apiTags.AddPrintParam("Prefix.IU.PlatPD.Pocet.P1.Prih", prihlaseny.PlatidlaPokladnicnyDoklad.Pocet_P1.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatPD.Pocet.P2.Prih", prihlaseny.PlatidlaPokladnicnyDoklad.Pocet_P2.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatPD.Pocet.P3.Prih", prihlaseny.PlatidlaPokladnicnyDoklad.Pocet_P3.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatPD.Pocet.P4.Prih", prihlaseny.PlatidlaPokladnicnyDoklad.Pocet_P4.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatPD.Pocet.P5.Prih", prihlaseny.PlatidlaPokladnicnyDoklad.Pocet_P5.ToString());

            // The Neprih block mirrors the Prih block key for key, with Neprih in place of Prih.
            apiTags.AddPrintParam("Prefix.IU.PokDok.Neprih", neprihlaseny.PokladnicnyDoklad.ToString());

            apiTags.AddPrintParam("Prefix.IU.PlatPD.Pocet.P1.Neprih", neprihlaseny.PlatidlaPokladnicnyDoklad.Pocet_P1.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatPD.Pocet.P2.Neprih", neprihlaseny.PlatidlaPokladnicnyDoklad.Pocet_P2.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatPD.Pocet.P3.Neprih", neprihlaseny.PlatidlaPokladnicnyDoklad.Pocet_P3.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatPD.Pocet.P4.Neprih", neprihlaseny.PlatidlaPokladnicnyDoklad.Pocet_P4.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatPD.Pocet.P5.Neprih", neprihlaseny.PlatidlaPokladnicnyDoklad.Pocet_P5.ToString());

            // Spolu adds the two groups before formatting; for example, 7 Prih and 2 Neprih give
            // PokDok.Spolu = 9.
            apiTags.AddPrintParam("Prefix.IU.PokDok.Spolu", (prihlaseny.PokladnicnyDoklad + neprihlaseny.PokladnicnyDoklad).ToString());

            // The per-slot Spolu values add the matching slot of both groups, so P1.Spolu is Prih
            // P1 plus Neprih P1.
            apiTags.AddPrintParam("Prefix.IU.PlatPD.Pocet.P1.Spolu", (prihlaseny.PlatidlaPokladnicnyDoklad.Pocet_P1 + neprihlaseny.PlatidlaPokladnicnyDoklad.Pocet_P1).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatPD.Pocet.P2.Spolu", (prihlaseny.PlatidlaPokladnicnyDoklad.Pocet_P2 + neprihlaseny.PlatidlaPokladnicnyDoklad.Pocet_P2).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatPD.Pocet.P3.Spolu", (prihlaseny.PlatidlaPokladnicnyDoklad.Pocet_P3 + neprihlaseny.PlatidlaPokladnicnyDoklad.Pocet_P3).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatPD.Pocet.P4.Spolu", (prihlaseny.PlatidlaPokladnicnyDoklad.Pocet_P4 + neprihlaseny.PlatidlaPokladnicnyDoklad.Pocet_P4).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatPD.Pocet.P5.Spolu", (prihlaseny.PlatidlaPokladnicnyDoklad.Pocet_P5 + neprihlaseny.PlatidlaPokladnicnyDoklad.Pocet_P5).ToString());

            // UhradaFaktury counts use the same Prih, Neprih and Spolu layout, named UhradaFa for
            // the kind total and PlatUF for the slots.
            apiTags.AddPrintParam("Prefix.IU.UhradaFa.Prih", prihlaseny.UhradaFaktury.ToString());

            apiTags.AddPrintParam("Prefix.IU.PlatUF.Pocet.P1.Prih", prihlaseny.PlatidlaUhradaFaktury.Pocet_P1.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatUF.Pocet.P2.Prih", prihlaseny.PlatidlaUhradaFaktury.Pocet_P2.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatUF.Pocet.P3.Prih", prihlaseny.PlatidlaUhradaFaktury.Pocet_P3.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatUF.Pocet.P4.Prih", prihlaseny.PlatidlaUhradaFaktury.Pocet_P4.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatUF.Pocet.P5.Prih", prihlaseny.PlatidlaUhradaFaktury.Pocet_P5.ToString());

            apiTags.AddPrintParam("Prefix.IU.UhradaFa.Neprih", neprihlaseny.UhradaFaktury.ToString());

            apiTags.AddPrintParam("Prefix.IU.PlatUF.Pocet.P1.Neprih", neprihlaseny.PlatidlaUhradaFaktury.Pocet_P1.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatUF.Pocet.P2.Neprih", neprihlaseny.PlatidlaUhradaFaktury.Pocet_P2.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatUF.Pocet.P3.Neprih", neprihlaseny.PlatidlaUhradaFaktury.Pocet_P3.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatUF.Pocet.P4.Neprih", neprihlaseny.PlatidlaUhradaFaktury.Pocet_P4.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatUF.Pocet.P5.Neprih", neprihlaseny.PlatidlaUhradaFaktury.Pocet_P5.ToString());

            apiTags.AddPrintParam("Prefix.IU.UhradaFa.Spolu", (prihlaseny.UhradaFaktury + neprihlaseny.UhradaFaktury).ToString());

            apiTags.AddPrintParam("Prefix.IU.PlatUF.Pocet.P1.Spolu", (prihlaseny.PlatidlaUhradaFaktury.Pocet_P1 + neprihlaseny.PlatidlaUhradaFaktury.Pocet_P1).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatUF.Pocet.P2.Spolu", (prihlaseny.PlatidlaUhradaFaktury.Pocet_P2 + neprihlaseny.PlatidlaUhradaFaktury.Pocet_P2).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatUF.Pocet.P3.Spolu", (prihlaseny.PlatidlaUhradaFaktury.Pocet_P3 + neprihlaseny.PlatidlaUhradaFaktury.Pocet_P3).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatUF.Pocet.P4.Spolu", (prihlaseny.PlatidlaUhradaFaktury.Pocet_P4 + neprihlaseny.PlatidlaUhradaFaktury.Pocet_P4).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatUF.Pocet.P5.Spolu", (prihlaseny.PlatidlaUhradaFaktury.Pocet_P5 + neprihlaseny.PlatidlaUhradaFaktury.Pocet_P5).ToString());

            // Vklad counts repeat the layout under Vklad and PlatVklad.
            apiTags.AddPrintParam("Prefix.IU.Vklad.Prih", prihlaseny.Vklad.ToString());

            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Pocet.P1.Prih", prihlaseny.PlatidlaVklad.Pocet_P1.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Pocet.P2.Prih", prihlaseny.PlatidlaVklad.Pocet_P2.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Pocet.P3.Prih", prihlaseny.PlatidlaVklad.Pocet_P3.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Pocet.P4.Prih", prihlaseny.PlatidlaVklad.Pocet_P4.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Pocet.P5.Prih", prihlaseny.PlatidlaVklad.Pocet_P5.ToString());

            apiTags.AddPrintParam("Prefix.IU.Vklad.Neprih", neprihlaseny.Vklad.ToString());

            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Pocet.P1.Neprih", neprihlaseny.PlatidlaVklad.Pocet_P1.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Pocet.P2.Neprih", neprihlaseny.PlatidlaVklad.Pocet_P2.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Pocet.P3.Neprih", neprihlaseny.PlatidlaVklad.Pocet_P3.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Pocet.P4.Neprih", neprihlaseny.PlatidlaVklad.Pocet_P4.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Pocet.P5.Neprih", neprihlaseny.PlatidlaVklad.Pocet_P5.ToString());

            apiTags.AddPrintParam("Prefix.IU.Vklad.Spolu", (prihlaseny.Vklad + neprihlaseny.Vklad).ToString());

            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Pocet.P1.Spolu", (prihlaseny.PlatidlaVklad.Pocet_P1 + neprihlaseny.PlatidlaVklad.Pocet_P1).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Pocet.P2.Spolu", (prihlaseny.PlatidlaVklad.Pocet_P2 + neprihlaseny.PlatidlaVklad.Pocet_P2).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Pocet.P3.Spolu", (prihlaseny.PlatidlaVklad.Pocet_P3 + neprihlaseny.PlatidlaVklad.Pocet_P3).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Pocet.P4.Spolu", (prihlaseny.PlatidlaVklad.Pocet_P4 + neprihlaseny.PlatidlaVklad.Pocet_P4).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Pocet.P5.Spolu", (prihlaseny.PlatidlaVklad.Pocet_P5 + neprihlaseny.PlatidlaVklad.Pocet_P5).ToString());

            // Vyber counts repeat the layout under Vyber and PlatVyber.
            apiTags.AddPrintParam("Prefix.IU.Vyber.Prih", prihlaseny.Vyber.ToString());

            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Pocet.P1.Prih", prihlaseny.PlatidlaVyber.Pocet_P1.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Pocet.P2.Prih", prihlaseny.PlatidlaVyber.Pocet_P2.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Pocet.P3.Prih", prihlaseny.PlatidlaVyber.Pocet_P3.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Pocet.P4.Prih", prihlaseny.PlatidlaVyber.Pocet_P4.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Pocet.P5.Prih", prihlaseny.PlatidlaVyber.Pocet_P5.ToString());

            apiTags.AddPrintParam("Prefix.IU.Vyber.Neprih", neprihlaseny.Vyber.ToString());

            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Pocet.P1.Neprih", neprihlaseny.PlatidlaVyber.Pocet_P1.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Pocet.P2.Neprih", neprihlaseny.PlatidlaVyber.Pocet_P2.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Pocet.P3.Neprih", neprihlaseny.PlatidlaVyber.Pocet_P3.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Pocet.P4.Neprih", neprihlaseny.PlatidlaVyber.Pocet_P4.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Pocet.P5.Neprih", neprihlaseny.PlatidlaVyber.Pocet_P5.ToString());

            apiTags.AddPrintParam("Prefix.IU.Vyber.Spolu", (prihlaseny.Vyber + neprihlaseny.Vyber).ToString());

            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Pocet.P1.Spolu", (prihlaseny.PlatidlaVyber.Pocet_P1 + neprihlaseny.PlatidlaVyber.Pocet_P1).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Pocet.P2.Spolu", (prihlaseny.PlatidlaVyber.Pocet_P2 + neprihlaseny.PlatidlaVyber.Pocet_P2).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Pocet.P3.Spolu", (prihlaseny.PlatidlaVyber.Pocet_P3 + neprihlaseny.PlatidlaVyber.Pocet_P3).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Pocet.P4.Spolu", (prihlaseny.PlatidlaVyber.Pocet_P4 + neprihlaseny.PlatidlaVyber.Pocet_P4).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Pocet.P5.Spolu", (prihlaseny.PlatidlaVyber.Pocet_P5 + neprihlaseny.PlatidlaVyber.Pocet_P5).ToString());

            // Poloha gets only a total per group and a Spolu; no P1 to P5 values are written for
            // it.
            apiTags.AddPrintParam("Prefix.IU.Poloha.Prih", prihlaseny.Poloha.ToString());
            apiTags.AddPrintParam("Prefix.IU.Poloha.Neprih", neprihlaseny.Poloha.ToString());
            apiTags.AddPrintParam("Prefix.IU.Poloha.Spolu", (prihlaseny.Poloha + neprihlaseny.Poloha).ToString());

            // For Oprava and Zamena only the Prih group is written, so no Neprih or Spolu keys
            // exist under these names.
            apiTags.AddPrintParam("Prefix.IU.Oprava.Prih", prihlaseny.Oprava.ToString());

            apiTags.AddPrintParam("Prefix.IU.PlatOprava.Pocet.P1.Prih", prihlaseny.PlatidlaOprava.Pocet_P1.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatOprava.Pocet.P2.Prih", prihlaseny.PlatidlaOprava.Pocet_P2.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatOprava.Pocet.P3.Prih", prihlaseny.PlatidlaOprava.Pocet_P3.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatOprava.Pocet.P4.Prih", prihlaseny.PlatidlaOprava.Pocet_P4.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatOprava.Pocet.P5.Prih", prihlaseny.PlatidlaOprava.Pocet_P5.ToString());

            // Zamena, like Oprava, has a Prih total followed by the Prih counts of each slot.
            apiTags.AddPrintParam("Prefix.IU.Zamena.Prih", prihlaseny.Zamena.ToString());

            apiTags.AddPrintParam("Prefix.IU.PlatZamena.Pocet.P1.Prih", prihlaseny.PlatidlaZamena.Pocet_P1.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatZamena.Pocet.P2.Prih", prihlaseny.PlatidlaZamena.Pocet_P2.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatZamena.Pocet.P3.Prih", prihlaseny.PlatidlaZamena.Pocet_P3.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatZamena.Pocet.P4.Prih", prihlaseny.PlatidlaZamena.Pocet_P4.ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatZamena.Pocet.P5.Prih", prihlaseny.PlatidlaZamena.Pocet_P5.ToString());

            // PlatAll values are computed by each holder's GetPocetPohybov, not by adding up the
            // kinds here. Called with no argument it gives the group total, and with a TypPlatidla
            // member it gives that slot's count.
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Prih", prihlaseny.GetPocetPohybov().ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Pocet.P1.Prih", prihlaseny.GetPocetPohybov(TypPlatidla.P1).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Pocet.P2.Prih", prihlaseny.GetPocetPohybov(TypPlatidla.P2).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Pocet.P3.Prih", prihlaseny.GetPocetPohybov(TypPlatidla.P3).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Pocet.P4.Prih", prihlaseny.GetPocetPohybov(TypPlatidla.P4).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Pocet.P5.Prih", prihlaseny.GetPocetPohybov(TypPlatidla.P5).ToString());

            // The Neprih group is read through the same method on neprihlaseny.
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Neprih", neprihlaseny.GetPocetPohybov().ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Pocet.P1.Neprih", neprihlaseny.GetPocetPohybov(TypPlatidla.P1).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Pocet.P2.Neprih", neprihlaseny.GetPocetPohybov(TypPlatidla.P2).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Pocet.P3.Neprih", neprihlaseny.GetPocetPohybov(TypPlatidla.P3).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Pocet.P4.Neprih", neprihlaseny.GetPocetPohybov(TypPlatidla.P4).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Pocet.P5.Neprih", neprihlaseny.GetPocetPohybov(TypPlatidla.P5).ToString());

            // Each Spolu calls GetPocetPohybov again on both holders instead of reusing the values
            // written above, and adds the two results before formatting.
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Spolu", (prihlaseny.GetPocetPohybov() + neprihlaseny.GetPocetPohybov()).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Pocet.P1.Spolu", (prihlaseny.GetPocetPohybov(TypPlatidla.P1) + neprihlaseny.GetPocetPohybov(TypPlatidla.P1)).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Pocet.P2.Spolu", (prihlaseny.GetPocetPohybov(TypPlatidla.P2) + neprihlaseny.GetPocetPohybov(TypPlatidla.P2)).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Pocet.P3.Spolu", (prihlaseny.GetPocetPohybov(TypPlatidla.P3) + neprihlaseny.GetPocetPohybov(TypPlatidla.P3)).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Pocet.P4.Spolu", (prihlaseny.GetPocetPohybov(TypPlatidla.P4) + neprihlaseny.GetPocetPohybov(TypPlatidla.P4)).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Pocet.P5.Spolu", (prihlaseny.GetPocetPohybov(TypPlatidla.P5) + neprihlaseny.GetPocetPohybov(TypPlatidla.P5)).ToString());
        }





        /// <summary>
        /// Writes the amounts that match the counts above, with the same Prih, Neprih and Spolu
        /// split, under the counts' names with Suma before the split. Each Spolu is computed from
        /// the unrounded decimals and formatted once, so it can differ by a cent from adding the
        /// two printed halves. For example, 1.005 + 1.005 prints 1.01 + 1.01 but its total is
        /// 2.01. The same non-null requirements as in PrintCountSummary apply.
        /// </summary>
        internal static void PrintSumSummary(PrintParams apiTags, DennaUzavierkaSuma prihlaseny, DennaUzavierkaSuma neprihlaseny, CultureInfo cult)
        {
            // Amounts use "0.00" with cult. With a comma-separator culture, 1234.5 prints as
            // 1234,50, and no group separator is added. For each kind, Spolu is written before the
            // Prih and Neprih values.
            apiTags.AddPrintParam("Prefix.IU.PokDok.Suma.Spolu", (prihlaseny.PokladnicnyDoklad + neprihlaseny.PokladnicnyDoklad).ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PokDok.Suma.Prih", prihlaseny.PokladnicnyDoklad.ToString("0.00", cult));

            apiTags.AddPrintParam("Prefix.IU.PlatPD.Suma.P1.Prih", prihlaseny.PlatidlaPokladnicnyDoklad.Celkom_P1.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatPD.Suma.P2.Prih", prihlaseny.PlatidlaPokladnicnyDoklad.Celkom_P2.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatPD.Suma.P3.Prih", prihlaseny.PlatidlaPokladnicnyDoklad.Celkom_P3.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatPD.Suma.P4.Prih", prihlaseny.PlatidlaPokladnicnyDoklad.Celkom_P4.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatPD.Suma.P5.Prih", prihlaseny.PlatidlaPokladnicnyDoklad.Celkom_P5.ToString("0.00", cult));

            // The Neprih amounts mirror the Prih ones, with Neprih in place of Prih in each key.
            apiTags.AddPrintParam("Prefix.IU.PokDok.Suma.Neprih", neprihlaseny.PokladnicnyDoklad.ToString("0.00", cult));

            apiTags.AddPrintParam("Prefix.IU.PlatPD.Suma.P1.Neprih", neprihlaseny.PlatidlaPokladnicnyDoklad.Celkom_P1.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatPD.Suma.P2.Neprih", neprihlaseny.PlatidlaPokladnicnyDoklad.Celkom_P2.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatPD.Suma.P3.Neprih", neprihlaseny.PlatidlaPokladnicnyDoklad.Celkom_P3.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatPD.Suma.P4.Neprih", neprihlaseny.PlatidlaPokladnicnyDoklad.Celkom_P4.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatPD.Suma.P5.Neprih", neprihlaseny.PlatidlaPokladnicnyDoklad.Celkom_P5.ToString("0.00", cult));

            // Per-slot Spolu adds the two groups' unrounded slot amounts and formats the result
            // once; which group is added first does not change the sum.
            apiTags.AddPrintParam("Prefix.IU.PlatPD.Suma.P1.Spolu", (neprihlaseny.PlatidlaPokladnicnyDoklad.Celkom_P1 + prihlaseny.PlatidlaPokladnicnyDoklad.Celkom_P1).ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatPD.Suma.P2.Spolu", (neprihlaseny.PlatidlaPokladnicnyDoklad.Celkom_P2 + prihlaseny.PlatidlaPokladnicnyDoklad.Celkom_P2).ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatPD.Suma.P3.Spolu", (neprihlaseny.PlatidlaPokladnicnyDoklad.Celkom_P3 + prihlaseny.PlatidlaPokladnicnyDoklad.Celkom_P3).ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatPD.Suma.P4.Spolu", (neprihlaseny.PlatidlaPokladnicnyDoklad.Celkom_P4 + prihlaseny.PlatidlaPokladnicnyDoklad.Celkom_P4).ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatPD.Suma.P5.Spolu", (neprihlaseny.PlatidlaPokladnicnyDoklad.Celkom_P5 + prihlaseny.PlatidlaPokladnicnyDoklad.Celkom_P5).ToString("0.00", cult));

            // UhradaFaktury amounts follow in the same order: Spolu, Prih, per-slot Prih, Neprih,
            // per-slot Neprih, then per-slot Spolu.
            apiTags.AddPrintParam("Prefix.IU.UhradaFa.Suma.Spolu", (prihlaseny.UhradaFaktury + neprihlaseny.UhradaFaktury).ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.UhradaFa.Suma.Prih", prihlaseny.UhradaFaktury.ToString("0.00", cult));

            apiTags.AddPrintParam("Prefix.IU.PlatUF.Suma.P1.Prih", prihlaseny.PlatidlaUhradaFaktury.Celkom_P1.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatUF.Suma.P2.Prih", prihlaseny.PlatidlaUhradaFaktury.Celkom_P2.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatUF.Suma.P3.Prih", prihlaseny.PlatidlaUhradaFaktury.Celkom_P3.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatUF.Suma.P4.Prih", prihlaseny.PlatidlaUhradaFaktury.Celkom_P4.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatUF.Suma.P5.Prih", prihlaseny.PlatidlaUhradaFaktury.Celkom_P5.ToString("0.00", cult));

            apiTags.AddPrintParam("Prefix.IU.UhradaFa.Suma.Neprih", neprihlaseny.UhradaFaktury.ToString("0.00", cult));

            apiTags.AddPrintParam("Prefix.IU.PlatUF.Suma.P1.Neprih", neprihlaseny.PlatidlaUhradaFaktury.Celkom_P1.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatUF.Suma.P2.Neprih", neprihlaseny.PlatidlaUhradaFaktury.Celkom_P2.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatUF.Suma.P3.Neprih", neprihlaseny.PlatidlaUhradaFaktury.Celkom_P3.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatUF.Suma.P4.Neprih", neprihlaseny.PlatidlaUhradaFaktury.Celkom_P4.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatUF.Suma.P5.Neprih", neprihlaseny.PlatidlaUhradaFaktury.Celkom_P5.ToString("0.00", cult));


            // Per-slot Spolu for PlatUF, formed the same way as for PlatPD.
            apiTags.AddPrintParam("Prefix.IU.PlatUF.Suma.P1.Spolu", (neprihlaseny.PlatidlaUhradaFaktury.Celkom_P1 + prihlaseny.PlatidlaUhradaFaktury.Celkom_P1).ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatUF.Suma.P2.Spolu", (neprihlaseny.PlatidlaUhradaFaktury.Celkom_P2 + prihlaseny.PlatidlaUhradaFaktury.Celkom_P2).ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatUF.Suma.P3.Spolu", (neprihlaseny.PlatidlaUhradaFaktury.Celkom_P3 + prihlaseny.PlatidlaUhradaFaktury.Celkom_P3).ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatUF.Suma.P4.Spolu", (neprihlaseny.PlatidlaUhradaFaktury.Celkom_P4 + prihlaseny.PlatidlaUhradaFaktury.Celkom_P4).ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatUF.Suma.P5.Spolu", (neprihlaseny.PlatidlaUhradaFaktury.Celkom_P5 + prihlaseny.PlatidlaUhradaFaktury.Celkom_P5).ToString("0.00", cult));

            // Vklad amounts follow the same order, under Vklad and PlatVklad.
            apiTags.AddPrintParam("Prefix.IU.Vklad.Suma.Spolu", (prihlaseny.Vklad + neprihlaseny.Vklad).ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.Vklad.Suma.Prih", prihlaseny.Vklad.ToString("0.00", cult));

            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Suma.P1.Prih", prihlaseny.PlatidlaVklad.Celkom_P1.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Suma.P2.Prih", prihlaseny.PlatidlaVklad.Celkom_P2.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Suma.P3.Prih", prihlaseny.PlatidlaVklad.Celkom_P3.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Suma.P4.Prih", prihlaseny.PlatidlaVklad.Celkom_P4.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Suma.P5.Prih", prihlaseny.PlatidlaVklad.Celkom_P5.ToString("0.00", cult));

            apiTags.AddPrintParam("Prefix.IU.Vklad.Suma.Neprih", neprihlaseny.Vklad.ToString("0.00", cult));

            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Suma.P1.Neprih", neprihlaseny.PlatidlaVklad.Celkom_P1.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Suma.P2.Neprih", neprihlaseny.PlatidlaVklad.Celkom_P2.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Suma.P3.Neprih", neprihlaseny.PlatidlaVklad.Celkom_P3.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Suma.P4.Neprih", neprihlaseny.PlatidlaVklad.Celkom_P4.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Suma.P5.Neprih", neprihlaseny.PlatidlaVklad.Celkom_P5.ToString("0.00", cult));

            // Here Prih is added first; as with the other Spolu values, the order does not change
            // the result.
            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Suma.P1.Spolu", (prihlaseny.PlatidlaVklad.Celkom_P1 + neprihlaseny.PlatidlaVklad.Celkom_P1).ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Suma.P2.Spolu", (prihlaseny.PlatidlaVklad.Celkom_P2 + neprihlaseny.PlatidlaVklad.Celkom_P2).ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Suma.P3.Spolu", (prihlaseny.PlatidlaVklad.Celkom_P3 + neprihlaseny.PlatidlaVklad.Celkom_P3).ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Suma.P4.Spolu", (prihlaseny.PlatidlaVklad.Celkom_P4 + neprihlaseny.PlatidlaVklad.Celkom_P4).ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatVklad.Suma.P5.Spolu", (prihlaseny.PlatidlaVklad.Celkom_P5 + neprihlaseny.PlatidlaVklad.Celkom_P5).ToString("0.00", cult));

            // Vyber amounts follow the same order, under Vyber and PlatVyber.
            apiTags.AddPrintParam("Prefix.IU.Vyber.Suma.Spolu", (prihlaseny.Vyber + neprihlaseny.Vyber).ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.Vyber.Suma.Prih", prihlaseny.Vyber.ToString("0.00", cult));

            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Suma.P1.Prih", prihlaseny.PlatidlaVyber.Celkom_P1.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Suma.P2.Prih", prihlaseny.PlatidlaVyber.Celkom_P2.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Suma.P3.Prih", prihlaseny.PlatidlaVyber.Celkom_P3.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Suma.P4.Prih", prihlaseny.PlatidlaVyber.Celkom_P4.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Suma.P5.Prih", prihlaseny.PlatidlaVyber.Celkom_P5.ToString("0.00", cult));

            apiTags.AddPrintParam("Prefix.IU.Vyber.Suma.Neprih", neprihlaseny.Vyber.ToString("0.00", cult));

            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Suma.P1.Neprih", neprihlaseny.PlatidlaVyber.Celkom_P1.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Suma.P2.Neprih", neprihlaseny.PlatidlaVyber.Celkom_P2.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Suma.P3.Neprih", neprihlaseny.PlatidlaVyber.Celkom_P3.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Suma.P4.Neprih", neprihlaseny.PlatidlaVyber.Celkom_P4.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Suma.P5.Neprih", neprihlaseny.PlatidlaVyber.Celkom_P5.ToString("0.00", cult));

            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Suma.P1.Spolu", (neprihlaseny.PlatidlaVyber.Celkom_P1 + prihlaseny.PlatidlaVyber.Celkom_P1).ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Suma.P2.Spolu", (neprihlaseny.PlatidlaVyber.Celkom_P2 + prihlaseny.PlatidlaVyber.Celkom_P2).ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Suma.P3.Spolu", (neprihlaseny.PlatidlaVyber.Celkom_P3 + prihlaseny.PlatidlaVyber.Celkom_P3).ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Suma.P4.Spolu", (neprihlaseny.PlatidlaVyber.Celkom_P4 + prihlaseny.PlatidlaVyber.Celkom_P4).ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatVyber.Suma.P5.Spolu", (neprihlaseny.PlatidlaVyber.Celkom_P5 + prihlaseny.PlatidlaVyber.Celkom_P5).ToString("0.00", cult));

            // As with the counts, Oprava amounts exist for the Prih group only, followed by their
            // per-slot Prih amounts.
            apiTags.AddPrintParam("Prefix.IU.Oprava.Suma.Prih", prihlaseny.Oprava.ToString("0.00", cult));

            apiTags.AddPrintParam("Prefix.IU.PlatOprava.Suma.P1.Prih", prihlaseny.PlatidlaOprava.Celkom_P1.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatOprava.Suma.P2.Prih", prihlaseny.PlatidlaOprava.Celkom_P2.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatOprava.Suma.P3.Prih", prihlaseny.PlatidlaOprava.Celkom_P3.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatOprava.Suma.P4.Prih", prihlaseny.PlatidlaOprava.Celkom_P4.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatOprava.Suma.P5.Prih", prihlaseny.PlatidlaOprava.Celkom_P5.ToString("0.00", cult));

            // Zamena has per-slot Prih amounts but, unlike the counts, no kind total under a
            // Prefix.IU.Zamena name.
            apiTags.AddPrintParam("Prefix.IU.PlatZamena.Suma.P1.Prih", prihlaseny.PlatidlaZamena.Celkom_P1.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatZamena.Suma.P2.Prih", prihlaseny.PlatidlaZamena.Celkom_P2.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatZamena.Suma.P3.Prih", prihlaseny.PlatidlaZamena.Celkom_P3.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatZamena.Suma.P4.Prih", prihlaseny.PlatidlaZamena.Celkom_P4.ToString("0.00", cult));
            apiTags.AddPrintParam("Prefix.IU.PlatZamena.Suma.P5.Prih", prihlaseny.PlatidlaZamena.Celkom_P5.ToString("0.00", cult));

            // PlatAll amounts are formatted by a plain ToString() call with no format string and
            // no culture. Unlike the other amounts in this method, they are not rounded to two
            // decimals and do not use cult's separator. Their text follows the default formatting
            // of the type GetSumaPohybov returns, under the current thread culture.
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Suma.Prih", prihlaseny.GetSumaPohybov().ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Suma.P1.Prih", prihlaseny.GetSumaPohybov(TypPlatidla.P1).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Suma.P2.Prih", prihlaseny.GetSumaPohybov(TypPlatidla.P2).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Suma.P3.Prih", prihlaseny.GetSumaPohybov(TypPlatidla.P3).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Suma.P4.Prih", prihlaseny.GetSumaPohybov(TypPlatidla.P4).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Suma.P5.Prih", prihlaseny.GetSumaPohybov(TypPlatidla.P5).ToString());

            // The Neprih group is read through the same method on neprihlaseny and formatted the
            // same way.
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Suma.Neprih", neprihlaseny.GetSumaPohybov().ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Suma.P1.Neprih", neprihlaseny.GetSumaPohybov(TypPlatidla.P1).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Suma.P2.Neprih", neprihlaseny.GetSumaPohybov(TypPlatidla.P2).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Suma.P3.Neprih", neprihlaseny.GetSumaPohybov(TypPlatidla.P3).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Suma.P4.Neprih", neprihlaseny.GetSumaPohybov(TypPlatidla.P4).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Suma.P5.Neprih", neprihlaseny.GetSumaPohybov(TypPlatidla.P5).ToString());

            // Spolu adds the two groups' results first and then uses the same plain ToString()
            // call, so the total has no two-decimal rounding either.
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Suma.Spolu", (prihlaseny.GetSumaPohybov() + neprihlaseny.GetSumaPohybov()).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Suma.P1.Spolu", (prihlaseny.GetSumaPohybov(TypPlatidla.P1) + neprihlaseny.GetSumaPohybov(TypPlatidla.P1)).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Suma.P2.Spolu", (prihlaseny.GetSumaPohybov(TypPlatidla.P2) + neprihlaseny.GetSumaPohybov(TypPlatidla.P2)).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Suma.P3.Spolu", (prihlaseny.GetSumaPohybov(TypPlatidla.P3) + neprihlaseny.GetSumaPohybov(TypPlatidla.P3)).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Suma.P4.Spolu", (prihlaseny.GetSumaPohybov(TypPlatidla.P4) + neprihlaseny.GetSumaPohybov(TypPlatidla.P4)).ToString());
            apiTags.AddPrintParam("Prefix.IU.PlatAll.Suma.P5.Spolu", (prihlaseny.GetSumaPohybov(TypPlatidla.P5) + neprihlaseny.GetSumaPohybov(TypPlatidla.P5)).ToString());
        }
    }
}
