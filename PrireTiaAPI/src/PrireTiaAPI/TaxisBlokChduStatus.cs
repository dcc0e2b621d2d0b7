namespace PrireTiaAPI
{
    using System;

    /// <summary>
    /// One CHDU block: its data, index value, message type and whether it was printed.
    /// </summary>
    public class TaxisBlokChduStatus : TaxisStatus
    {
        public TaxisBlokChduStatus()
        {
        }

        internal TaxisBlokChduStatus(Exception ex) : base(ex)
        {
        }

        public byte[] Data { get; set; }

        public long IndexBloku { get; set; }

        public bool JeTlaceny { get; set; }

        public TypSpravy TypSpravy { get; set; }
    }
}
