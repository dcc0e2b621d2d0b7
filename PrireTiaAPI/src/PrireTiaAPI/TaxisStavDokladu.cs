namespace PrireTiaAPI
{
    /// <summary>
    /// State of a document at the eKasa server: registered (with its UID) or not yet.
    /// </summary>
    public enum TaxisStavDokladu
    {
        Neprihlaseny,
        Prihlaseny,
    }
}
