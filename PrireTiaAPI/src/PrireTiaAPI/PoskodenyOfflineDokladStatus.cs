namespace PrireTiaAPI
{
    /// <summary>
    /// The last offline or repair document kept in the CHDU: its block, its request XML and the
    /// answer of the eKasa server.
    /// </summary>
    public class PoskodenyOfflineDokladStatus : TaxisStatus
    {
        public long BlockId { get; set; }

        public string XML { get; set; }

        public string OdpovedFS { get; set; }
    }
}
