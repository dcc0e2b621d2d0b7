namespace PrireTiaAPI
{
    /// <summary>
    /// Where a service record was written: its first block, block count and unique identifier.
    /// </summary>
    public class ServisnyZapisStatus : TaxisStatus
    {
        public long BlockId { get; set; }

        public int Pocet { get; set; }

        public string Identifikator { get; set; }
    }
}
