/*
 * Record serialized under the Uzavierka root. It holds two dates, the PrvyBlok, PoslednyBlok and
 * PredchadzajucaUzavierka numbers, opening and closing balances for five payment slots, and count
 * and sum objects in Prihlasene and Neprihlasene variants. WritePrintParams turns these values
 * into named print parameters in three steps. First come per-slot and overall balances. Then, when
 * a payment configuration is given, the balances are regrouped by currency. Last, the count and
 * sum summaries are handed to IntervalovaUzavierka.
 */
#pragma warning disable 1591 // thanks, but we don't need documentation for this class
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Globalization;
using PrireTia;
using PrireTia.Print;

namespace PrireTiaAPI
{
    [Serializable(), XmlRoot("Uzavierka")]
    public class DennaUzavierka
    {
        /// <summary>
        /// All four count and sum objects are created up front, and XmlSerializer keeps these
        /// instances when the matching element is missing, so the print summaries get objects
        /// rather than null.
        /// </summary>
        public DennaUzavierka()
        {
            PocetPrihlasene = new DennaUzavierkaPocet();
            PocetNeprihlasene = new DennaUzavierkaPocet();

            SumaPrihlasene = new DennaUzavierkaSuma();
            SumaNeprihlasene = new DennaUzavierkaSuma();
        }

        [XmlElement("DatumU")]
        public DateTime DatumUzavierky { get; set; }
        [XmlElement("DatumV")]
        public DateTime DatumVytvorenia { get; set; }
        [XmlElement("BlokZ")]
        public Int64 PrvyBlok { get; set; }
        [XmlElement("BlokK")]
        public Int64 PoslednyBlok { get; set; }
        [XmlElement("PU")]
        public Int64 PredchadzajucaUzavierka { get; set; }
        [XmlElement("ZostP")]
        public decimal PociatocnyZostatok { get; set; }
        [XmlElement("ZostP2")]
        public decimal PociatocnyZostatok_P2 { get; set; }
        [XmlElement("ZostP3")]
        public decimal PociatocnyZostatok_P3 { get; set; }
        [XmlElement("ZostP4")]
        public decimal PociatocnyZostatok_P4 { get; set; }
        [XmlElement("ZostP5")]
        public decimal PociatocnyZostatok_P5 { get; set; }

        [XmlElement("ZostK")]
        public decimal KonecnyZostatok { get; set; }
        [XmlElement("ZostK2")]
        public decimal KonecnyZostatok_P2 { get; set; }
        [XmlElement("ZostK3")]
        public decimal KonecnyZostatok_P3 { get; set; }
        [XmlElement("ZostK4")]
        public decimal KonecnyZostatok_P4 { get; set; }
        [XmlElement("ZostK5")]
        public decimal KonecnyZostatok_P5 { get; set; }
        [XmlElement("DatumNeprD")]
        public DateTime DatumPrvehoNeprihlDokladu { get; set; }
        [XmlElement("PocetP")]
        public DennaUzavierkaPocet PocetPrihlasene { get; set; }
        [XmlElement("PocetN")]
        public DennaUzavierkaPocet PocetNeprihlasene { get; set; }
        [XmlElement("SumaP")]
        public DennaUzavierkaSuma SumaPrihlasene { get; set; }
        [XmlElement("SumaN")]
        public DennaUzavierkaSuma SumaNeprihlasene { get; set; }

        internal void WritePrintParams(PrintParams p, CultureInfo cultureInfo, PrintSettings.PaymentDefs PaymentConfig)
        {
            // The prvy_blok pair is formatted from DatumUzavierky and the posledny_blok pair from
            // DatumVytvorenia, as yyyyMMdd and HH:mm:ss; a time of 2:05:09 PM prints as 14:05:09.
            p.AddPrintParam("prvy_blok", string.Format("{0:yyyyMMdd}", this.DatumUzavierky));
            p.AddPrintParam("prvy_blok_cas", string.Format("{0:HH:mm:ss}", this.DatumUzavierky));
            p.AddPrintParam("posledny_blok", string.Format("{0:yyyyMMdd}", this.DatumVytvorenia));
            p.AddPrintParam("posledny_blok_cas", string.Format("{0:HH:mm:ss}", this.DatumVytvorenia));
            p.AddPrintParam("pociatocny_zostatok1", PociatocnyZostatok.ToString("0.00", cultureInfo));
            p.AddPrintParam("pociatocny_zostatok2", PociatocnyZostatok_P2.ToString("0.00", cultureInfo));
            p.AddPrintParam("pociatocny_zostatok3", PociatocnyZostatok_P3.ToString("0.00", cultureInfo));
            p.AddPrintParam("pociatocny_zostatok4", PociatocnyZostatok_P4.ToString("0.00", cultureInfo));
            p.AddPrintParam("pociatocny_zostatok5", PociatocnyZostatok_P5.ToString("0.00", cultureInfo));
            // The unsuffixed key holds the sum over all five slots whatever their currency; 10.00
            // + 5.50 + 0 + 0 + 0 prints 15.50, with the decimal separator taken from cultureInfo.
            p.AddPrintParam("pociatocny_zostatok", (PociatocnyZostatok + PociatocnyZostatok_P2 + PociatocnyZostatok_P3 + PociatocnyZostatok_P4 + PociatocnyZostatok_P5).ToString("0.00", cultureInfo));
            p.AddPrintParam("konecny_zostatok1", KonecnyZostatok.ToString("0.00", cultureInfo));
            p.AddPrintParam("konecny_zostatok2", KonecnyZostatok_P2.ToString("0.00", cultureInfo));
            p.AddPrintParam("konecny_zostatok3", KonecnyZostatok_P3.ToString("0.00", cultureInfo));
            p.AddPrintParam("konecny_zostatok4", KonecnyZostatok_P4.ToString("0.00", cultureInfo));
            p.AddPrintParam("konecny_zostatok5", KonecnyZostatok_P5.ToString("0.00", cultureInfo));
            p.AddPrintParam("konecny_zostatok", (KonecnyZostatok + KonecnyZostatok_P2 + KonecnyZostatok_P3 + KonecnyZostatok_P4 + KonecnyZostatok_P5).ToString("0.00", cultureInfo));
            // When PaymentConfig is null, the per-currency keys are skipped and only the per-slot
            // and overall balances above are printed.
            if (PaymentConfig != null)
            {
                // platidla1 collects opening and platidla2 closing balances keyed by currency
                // code; keys are always added to both together.
                var platidla1 = new Dictionary<string, decimal>();
                var platidla2 = new Dictionary<string, decimal>();
                for (int i = 1; i <= 5; i++)
                {
                    // Slots for which GetPayment returns null are skipped, so their balances enter
                    // no currency group.
                    var pd = PaymentConfig.GetPayment(i);
                    if (pd != null)
                    {
                        // Slots that share a currency are merged: slots 1 and 3 both in EUR with
                        // opening balances 10 and 4 give one EUR entry of 14.
                        if (!platidla1.ContainsKey(pd.Currency))
                        {
                            platidla1.Add(pd.Currency, 0m);
                            platidla2.Add(pd.Currency, 0m);
                        }
                        switch (i)
                        {
                            case 1:
                                platidla1[pd.Currency] += this.PociatocnyZostatok;
                                platidla2[pd.Currency] += this.KonecnyZostatok;
                                break;
                            case 2:
                                platidla1[pd.Currency] += this.PociatocnyZostatok_P2;
                                platidla2[pd.Currency] += this.KonecnyZostatok_P2;
                                break;
                            case 3:
                                platidla1[pd.Currency] += this.PociatocnyZostatok_P3;
                                platidla2[pd.Currency] += this.KonecnyZostatok_P3;
                                break;
                            case 4:
                                platidla1[pd.Currency] += this.PociatocnyZostatok_P4;
                                platidla2[pd.Currency] += this.KonecnyZostatok_P4;
                                break;
                            case 5:
                                platidla1[pd.Currency] += this.PociatocnyZostatok_P5;
                                platidla2[pd.Currency] += this.KonecnyZostatok_P5;
                                break;
                        }
                    }
                }
                // Currency groups are numbered from 1 in the dictionary's enumeration order. With
                // two currencies this gives pociatocny_zostatok_1 and _2, konecny_zostatok_1 and
                // _2, and zostatok_Mena1 and 2. Group numbers need not match slot numbers.
                var i2 = 1;
                foreach (var Currency in platidla1.Keys)
                {
                    p.AddPrintParam(String.Format("pociatocny_zostatok_{0}", i2), platidla1[Currency].ToString("0.00", cultureInfo));
                    p.AddPrintParam(String.Format("konecny_zostatok_{0}", i2), platidla2[Currency].ToString("0.00", cultureInfo));
                    p.AddPrintParam(String.Format("zostatok_Mena{0}", i2), Currency);
                    i2++;
                }
            }
            // The count and sum summaries come after the balances and are written by shared
            // IntervalovaUzavierka helpers.
            IntervalovaUzavierka.PrintCountSummary(p, PocetPrihlasene, PocetNeprihlasene, cultureInfo);
            IntervalovaUzavierka.PrintSumSummary(p, SumaPrihlasene, SumaNeprihlasene, cultureInfo);
        }
    }
}
