namespace PrireTiaAPI
{
    using System;

    /// <summary>
    /// What creating the daily closing did.
    /// </summary>
    public class VytvorDennuUzavierkuStatus : TaxisStatus
    {
        public VytvorDennuUzavierkuStatus()
        {
        }

        internal VytvorDennuUzavierkuStatus(Exception ex) : base(ex)
        {
        }

        public EStavVytvoreniaUzavierky StavVytvorenia { get; set; }
    }
}
