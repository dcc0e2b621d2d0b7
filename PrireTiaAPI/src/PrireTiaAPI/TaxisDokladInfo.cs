namespace PrireTiaAPI
{
    using System;
    using System.Globalization;

    /// <summary>
    /// One document as the summary of unregistered documents lists it. A document and its later
    /// registration are matched by the block of its first message, by its external number, or by
    /// its number.
    /// </summary>
    public class TaxisDokladInfo
    {
        private long firstMessageBlock = -1;

        public DateTime DatumVystavenia { get; set; }

        public DateTime? DatumPrihlasenia { get; set; }

        public string ExterneCislo { get; set; }

        public decimal HodnotaDokladu { get; set; }

        public string TypDokladu { get; set; }

        public int PoradoveCislo { get; set; }

        public string IdentifikatorBlokuChdu { get; set; }

        internal void SetFirstMessageBlock(long block)
        {
            this.firstMessageBlock = block;
        }

        /// <summary>The key of the document's first message in the CHDU.</summary>
        internal string GetChduId()
        {
            return this.firstMessageBlock.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>The key of the document's number.</summary>
        internal string GetPoid()
        {
            return "#" + this.PoradoveCislo.ToString(CultureInfo.InvariantCulture);
        }
    }
}
