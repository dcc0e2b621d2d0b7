/*
 * Serializable breakdown of three base amounts and two tax amounts with derived totals, which
 * FillPrintParams writes out as formatted print parameters.
 */
using System;
using PrireTia;
using PrireTia.Print;
using System.Globalization;

namespace PrireTiaAPI
{
    [Serializable()]
    public class DennaUzavierkaRozpis
    {
        public DennaUzavierkaRozpis()
        {
        }
        public decimal Zaklad0 { get; set; }
        public decimal Zaklad1 { get; set; }
        public decimal Zaklad2 { get; set; }
        public decimal Dph1 { get;  set; }
        public decimal Dph2 { get; set; }
        /// <summary>
        /// The derived totals are computed on each read, so they always match the current parts;
        /// bases 1, 10, 20 and taxes 1, 4 give CelkomZaklad 31, CelkomDph 5 and Celkom 36.
        /// </summary>
        public decimal CelkomZaklad { get { return Zaklad0 + Zaklad1 + Zaklad2; } }
        public decimal CelkomDph { get { return Dph1 + Dph2; } }
        public decimal Celkom { get { return CelkomDph + CelkomZaklad; } }

        internal void FillPrintParams(PrintParams params1, CultureInfo cult)
        {
            // The rate 1 and 2 base and tax values go under two keys each (zaklad1 and zaklad_1,
            // and so on). zaklad3 is always 0.00. Every value has two decimals, with the separator
            // taken from cult.
            params1.AddPrintParam("zaklad0", Zaklad0.ToString("0.00", cult))
                .AddPrintParam("zaklad1", Zaklad1.ToString("0.00", cult))
                .AddPrintParam("zaklad_1", Zaklad1.ToString("0.00", cult))
                .AddPrintParam("zaklad2", Zaklad2.ToString("0.00", cult))
                .AddPrintParam("zaklad_2", Zaklad2.ToString("0.00", cult))
                .AddPrintParam("zaklad3", 0.ToString("0.00", cult))
                .AddPrintParam("dph1", Dph1.ToString("0.00", cult))
                .AddPrintParam("dph_1", Dph1.ToString("0.00", cult))
                .AddPrintParam("dph2", Dph2.ToString("0.00", cult))
                .AddPrintParam("dph_2", Dph2.ToString("0.00", cult))
                .AddPrintParam("celkom_zaklad", CelkomZaklad.ToString("0.00", cult))
                .AddPrintParam("celkom_dph", CelkomDph.ToString("0.00", cult))
                .AddPrintParam("celkom", Celkom.ToString("0.00", cult));
        }
    }
}
