namespace PrireTiaAPI
{
    using System;
    using PrireTia.CHDU;

    /// <summary>
    /// An export of the CHDU to a file: the kind of export and the messages taken (by block
    /// range, dates, group and types).
    /// </summary>
    public class ExportChduPars
    {
        public string Subor { get; set; }

        public TypExportuChdu TypExportu { get; set; }

        public long BlockIdOd { get; set; }

        public long BlockIdDo { get; set; }

        public DateTime DatumOd { get; set; }

        public DateTime DatumDo { get; set; }

        public int SkupinaSprav { get; set; }

        public EMessageType[] TypSpravy { get; set; }
    }
}
