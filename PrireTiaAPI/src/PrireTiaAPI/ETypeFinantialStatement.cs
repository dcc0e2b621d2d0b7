namespace PrireTiaAPI
{
    /// <summary>
    /// How the daily closing is made: Off never, Full over every day since the last one, LastDay
    /// only for the last day with documents, LastOrLastDay for the last day unless a closing
    /// opened the period.
    /// </summary>
    public enum ETypeFinantialStatement
    {
        Off,
        Full,
        LastDay,
        LastOrLastDay,
    }
}
