/*
 * Counts movements per document kind (PD, UF, VK, VY, O, Z, plus P), and pairs each of the first
 * six with a DennaUzavierkaPocetPlatidiel that counts per payment slot P1–P5. GetPocetPohybov sums
 * the six kind counts or, given a slot, that slot's counter across the six paired objects; Poloha
 * enters neither sum. DennaUzavierkaPocetPlatidiel raises its slot counters from a MessageStamp,
 * counting each non-zero amount once.
 */
#pragma warning disable 1591 // thanks, but we don't need documentation for this class
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace PrireTiaAPI
{
    [Serializable()]
    public class DennaUzavierkaPocet
    {
        /// <summary>
        /// The six per-slot counters are created here because GetPocetPohybov(TypPlatidla)
        /// dereferences all of them; XmlSerializer keeps these instances when an element is
        /// missing.
        /// </summary>
        public DennaUzavierkaPocet()
        {
            PlatidlaOprava = new DennaUzavierkaPocetPlatidiel();
            PlatidlaPokladnicnyDoklad = new DennaUzavierkaPocetPlatidiel();
            PlatidlaUhradaFaktury = new DennaUzavierkaPocetPlatidiel();
            PlatidlaVklad = new DennaUzavierkaPocetPlatidiel();
            PlatidlaVyber = new DennaUzavierkaPocetPlatidiel();
            PlatidlaZamena = new DennaUzavierkaPocetPlatidiel();
        }

        [XmlElement("PD"), DefaultValue(0)]
        public int PokladnicnyDoklad { get; set; }
        [XmlElement("PPD")]
        public DennaUzavierkaPocetPlatidiel PlatidlaPokladnicnyDoklad { get; set; }
        [XmlElement("UF"), DefaultValue(0)]
        public int UhradaFaktury { get; set; }
        [XmlElement("PUF")]
        public DennaUzavierkaPocetPlatidiel PlatidlaUhradaFaktury { get; set; }
        [XmlElement("VK"), DefaultValue(0)]
        public int Vklad { get; set; }
        [XmlElement("PVK")]
        public DennaUzavierkaPocetPlatidiel PlatidlaVklad { get; set; }
        [XmlElement("VY"), DefaultValue(0)]
        public int Vyber { get; set; }
        [XmlElement("PVY")]
        public DennaUzavierkaPocetPlatidiel PlatidlaVyber { get; set; }
        [XmlElement("O"), DefaultValue(0)]
        public int Oprava { get; set; }
        [XmlElement("PO")]
        public DennaUzavierkaPocetPlatidiel PlatidlaOprava { get; set; }
        [XmlElement("Z"), DefaultValue(0)]
        public int Zamena { get; set; }
        [XmlElement("PZ")]
        public DennaUzavierkaPocetPlatidiel PlatidlaZamena { get; set; }
        [XmlElement("P"), DefaultValue(0)]
        public int Poloha { get; set; }

        /// <summary>
        /// Total of the six kind counters, without Poloha; PD 3, VK 1 and O 2 give 6.
        /// </summary>
        public int GetPocetPohybov()
        {
            return PokladnicnyDoklad + UhradaFaktury + Vklad + Vyber + Oprava + Zamena;
        }
        /// <summary>
        /// Sums one slot across the six kinds: for P2, PPD.Pocet_P2 of 4 and PVY.Pocet_P2 of 1
        /// return 5. Any value other than P1–P5 returns 0.
        /// </summary>
        public int GetPocetPohybov(TypPlatidla platidlo)
        {
            switch (platidlo)
            {
                case TypPlatidla.P1:
                    return PlatidlaPokladnicnyDoklad.Pocet_P1 + PlatidlaUhradaFaktury.Pocet_P1 + PlatidlaVklad.Pocet_P1 + PlatidlaVyber.Pocet_P1 + PlatidlaOprava.Pocet_P1 + PlatidlaZamena.Pocet_P1;
                case TypPlatidla.P2:
                    return PlatidlaPokladnicnyDoklad.Pocet_P2 + PlatidlaUhradaFaktury.Pocet_P2 + PlatidlaVklad.Pocet_P2 + PlatidlaVyber.Pocet_P2 + PlatidlaOprava.Pocet_P2 + PlatidlaZamena.Pocet_P2;
                case TypPlatidla.P3:
                    return PlatidlaPokladnicnyDoklad.Pocet_P3 + PlatidlaUhradaFaktury.Pocet_P3 + PlatidlaVklad.Pocet_P3 + PlatidlaVyber.Pocet_P3 + PlatidlaOprava.Pocet_P3 + PlatidlaZamena.Pocet_P3;
                case TypPlatidla.P4:
                    return PlatidlaPokladnicnyDoklad.Pocet_P4 + PlatidlaUhradaFaktury.Pocet_P4 + PlatidlaVklad.Pocet_P4 + PlatidlaVyber.Pocet_P4 + PlatidlaOprava.Pocet_P4 + PlatidlaZamena.Pocet_P4;
                case TypPlatidla.P5:
                    return PlatidlaPokladnicnyDoklad.Pocet_P5 + PlatidlaUhradaFaktury.Pocet_P5 + PlatidlaVklad.Pocet_P5 + PlatidlaVyber.Pocet_P5 + PlatidlaOprava.Pocet_P5 + PlatidlaZamena.Pocet_P5;
                default:
                    return 0;
            }
        }
    }

    /// <summary>
    /// One counter per payment slot; each element is left out of the XML while its count is 0.
    /// </summary>
    [Serializable()]
    public class DennaUzavierkaPocetPlatidiel
    {
        [XmlElement("P1"), DefaultValue(0)]
        public int Pocet_P1 { get; set; }
        [XmlElement("P2"), DefaultValue(0)]
        public int Pocet_P2 { get; set; }
        [XmlElement("P3"), DefaultValue(0)]
        public int Pocet_P3 { get; set; }
        [XmlElement("P4"), DefaultValue(0)]
        public int Pocet_P4 { get; set; }
        [XmlElement("P5"), DefaultValue(0)]
        public int Pocet_P5 { get; set; }
        
        /// <summary>
        /// A null stamp changes nothing. Otherwise each slot whose amount is non-zero, negatives
        /// included, gains exactly one, whatever the size. Amounts 12.50, 0, -3, 0, 0 add 1 to P1
        /// and 1 to P3.
        /// </summary>
        internal void CountNonZeroAmounts(PrireTia.CHDU.MessageStamp ms)
        {
            if (ms != null)
            {
                this.Pocet_P1 += (ms.Amount_P1 != 0) ? 1 : 0;
                this.Pocet_P2 += (ms.Amount_P2 != 0) ? 1 : 0;
                this.Pocet_P3 += (ms.Amount_P3 != 0) ? 1 : 0;
                this.Pocet_P4 += (ms.Amount_P4 != 0) ? 1 : 0;
                this.Pocet_P5 += (ms.Amount_P5 != 0) ? 1 : 0;
            }
        }

        /// <summary>
        /// AddPayment, addStamp and prAddCount all end in CountNonZeroAmounts, so each of them
        /// counts a stamp the same way; calling two of them for one stamp counts it twice.
        /// </summary>
        internal void AddPayment(PrireTia.CHDU.MessageStamp ms)
        {
            CountNonZeroAmounts(ms);
        }

        internal void addStamp(PrireTia.CHDU.MessageStamp ms)
        {
            AddPayment(ms);
        }

        internal void prAddCount(PrireTia.CHDU.MessageStamp ms)
        {
            AddPayment(ms);
        }
    }
}
