namespace PrireTiaAPI
{
    /// <summary>
    /// How the seller of an item sold on another's behalf is identified; the name is written to
    /// the document, and zero means no seller is given.
    /// </summary>
    public enum TypIdentifikaciePredavajuci
    {
        Ziadny = 0,
        ICO,
        DIC,
        IC_DPH,
    }
}
