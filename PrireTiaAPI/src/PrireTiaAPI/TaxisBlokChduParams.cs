namespace PrireTiaAPI
{
    using System;

    /// <summary>
    /// One CHDU block by its number; a negative number counts back from the last used block.
    /// </summary>
    public class TaxisBlokChduParams : IRestApiParams
    {
        public long CisloBloku { get; set; }

        public string GetRestAction()
        {
            return "ChduBlok";
        }

        public Type GetResponseType()
        {
            return typeof(TaxisBlokChduStatus);
        }
    }
}
