namespace PrireTiaAPI
{
    /// <summary>
    /// The CHDU export: its blocks as they are stored, or the same with the start of the memory.
    /// </summary>
    public enum TypExportuChdu
    {
        BinarneChdu,
        BinarneChdu_So_StartomChDU,
    }
}
