namespace PrireTiaAPI
{
    using System;

    /// <summary>
    /// Creation of the daily closings due.
    /// </summary>
    public class VytvorDennuUzavierkuPars : IRestApiParams
    {
        public string GetRestAction()
        {
            return "VytvorDennuUzavierku";
        }

        public Type GetResponseType()
        {
            return typeof(VytvorDennuUzavierkuStatus);
        }
    }
}
