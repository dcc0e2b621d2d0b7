namespace PrireTiaAPI
{
    /// <summary>
    /// Which cash drawer opens: X the printer's default drawer, A the first, B the second.
    /// </summary>
    public enum TypZasuvky
    {
        X,
        A,
        B,
    }
}
