namespace PrireTiaAPI
{
    using PrireTia.CHDU;

    /// <summary>
    /// A written payment replacement: its block in the CHDU and its HTML.
    /// </summary>
    public class TaxisZamenaPlatidlaStatus : TaxisStatus
    {
        public TaxisZamenaPlatidlaStatus()
        {
        }

        internal TaxisZamenaPlatidlaStatus(ChduResultWriteBlock result)
        {
            this.BlockId = result.StartBlockID;
            this.UniqueBlockIdentifier = result.UniqueBlockIdentifier;
        }

        public long BlockId { get; set; }

        public string UniqueBlockIdentifier { get; set; }

        public string HTML { get; set; }
    }
}
