#pragma warning disable 1591 // thanks, but we don't need documentation for this class
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace PrireTiaAPI
{
    /// <summary>
    /// Sums of movements by document type, each with a breakdown by payment type; the amount
    /// counterpart of DennaUzavierkaPocet.
    /// </summary>
    [Serializable()]
    public class DennaUzavierkaSuma
    {
        /// <summary>
        /// All breakdowns are created up front so the per-payment sums below never see null.
        /// </summary>
        public DennaUzavierkaSuma()
        {
            PlatidlaOprava = new DennaUzavierkaSumaPlatidiel();
            PlatidlaPokladnicnyDoklad = new DennaUzavierkaSumaPlatidiel();
            PlatidlaUhradaFaktury = new DennaUzavierkaSumaPlatidiel();
            PlatidlaVklad = new DennaUzavierkaSumaPlatidiel();
            PlatidlaVyber = new DennaUzavierkaSumaPlatidiel();
            PlatidlaZamena = new DennaUzavierkaSumaPlatidiel();
        }

        [XmlElement("PD"), DefaultValue(typeof(decimal), "0")]
        public decimal PokladnicnyDoklad { get; set; }
        [XmlElement("PPD")]
        public DennaUzavierkaSumaPlatidiel PlatidlaPokladnicnyDoklad { get; set; }
        [XmlElement("UF"), DefaultValue(typeof(decimal), "0")]
        public decimal UhradaFaktury { get; set; }
        [XmlElement("PUF")]
        public DennaUzavierkaSumaPlatidiel PlatidlaUhradaFaktury { get; set; }
        [XmlElement("VK"), DefaultValue(typeof(decimal), "0")]
        public decimal Vklad { get; set; }
        [XmlElement("PVK")]
        public DennaUzavierkaSumaPlatidiel PlatidlaVklad { get; set; }
        [XmlElement("VY"), DefaultValue(typeof(decimal), "0")]
        public decimal Vyber { get; set; }
        [XmlElement("PVY")]
        public DennaUzavierkaSumaPlatidiel PlatidlaVyber { get; set; }
        [XmlElement("O"), DefaultValue(typeof(decimal), "0")]
        public decimal Oprava { get; set; }
        [XmlElement("PO")]
        public DennaUzavierkaSumaPlatidiel PlatidlaOprava { get; set; }
        /// <summary>
        /// A replacement moves money between payment types: it has per-payment sums only.
        /// </summary>
        [XmlElement("PZ")]
        public DennaUzavierkaSumaPlatidiel PlatidlaZamena { get; set; }

        /// <summary>
        /// Total of the movements over all document types.
        /// </summary>
        public decimal GetSumaPohybov()
        {
            return PokladnicnyDoklad + UhradaFaktury + Vklad + Vyber + Oprava;
        }

        /// <summary>
        /// Movements in one payment type, summed over all document types; an unknown type gives 0.
        /// </summary>
        public decimal GetSumaPohybov(TypPlatidla platidlo)
        {
            DennaUzavierkaSumaPlatidiel[] all = { PlatidlaPokladnicnyDoklad, PlatidlaUhradaFaktury, PlatidlaVklad, PlatidlaVyber, PlatidlaOprava, PlatidlaZamena };
            decimal sum = 0m;
            foreach (DennaUzavierkaSumaPlatidiel platidla in all)
            {
                sum += platidla.GetCelkom(platidlo);
            }
            return sum;
        }
    }

    /// <summary>
    /// Sums of movements per payment type 1 to 5.
    /// </summary>
    [Serializable()]
    public class DennaUzavierkaSumaPlatidiel
    {
        [XmlElement("P1"), DefaultValue(typeof(decimal), "0")]
        public decimal Celkom_P1 { get; set; }
        [XmlElement("P2"), DefaultValue(typeof(decimal), "0")]
        public decimal Celkom_P2 { get; set; }
        [XmlElement("P3"), DefaultValue(typeof(decimal), "0")]
        public decimal Celkom_P3 { get; set; }
        [XmlElement("P4"), DefaultValue(typeof(decimal), "0")]
        public decimal Celkom_P4 { get; set; }
        [XmlElement("P5"), DefaultValue(typeof(decimal), "0")]
        public decimal Celkom_P5 { get; set; }

        internal decimal GetCelkom(TypPlatidla platidlo)
        {
            switch (platidlo)
            {
                case TypPlatidla.P1: return Celkom_P1;
                case TypPlatidla.P2: return Celkom_P2;
                case TypPlatidla.P3: return Celkom_P3;
                case TypPlatidla.P4: return Celkom_P4;
                case TypPlatidla.P5: return Celkom_P5;
                default: return 0m;
            }
        }

        /// <summary>
        /// Adds the message's amount in each payment type; payment 1 less the change given back,
        /// as the stamp's balance moves. A null message changes nothing.
        /// </summary>
        internal void AddPayment(PrireTia.CHDU.MessageStamp ms)
        {
            if (ms != null)
            {
                this.Celkom_P1 += ms.Amount_P1 - ms.Vydavok;
                this.Celkom_P2 += ms.Amount_P2;
                this.Celkom_P3 += ms.Amount_P3;
                this.Celkom_P4 += ms.Amount_P4;
                this.Celkom_P5 += ms.Amount_P5;
            }
        }

        internal void addAmount(PrireTia.CHDU.MessageStamp ms)
        {
            AddPayment(ms);
        }

        internal void prAddAmount(PrireTia.CHDU.MessageStamp ms)
        {
            AddPayment(ms);
        }
    }
}
