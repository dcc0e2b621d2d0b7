namespace PrireTiaAPI
{
    using PrireTia.CHDU;

    /// <summary>
    /// Which CHDU messages are taken: their types; none given takes every type.
    /// </summary>
    public class TaxisFilterSpravy
    {
        public EMessageType[] TypySprav { get; set; }
    }
}
