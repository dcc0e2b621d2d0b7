namespace PrireTiaAPI
{
    /// <summary>
    /// What creating the daily closing did: made it, found no documents, had nothing due, or
    /// closings are switched off.
    /// </summary>
    public enum EStavVytvoreniaUzavierky
    {
        Nevytvorena,
        Vytvorena,
        NieSuDoklady,
        Vypnuta,
    }
}
