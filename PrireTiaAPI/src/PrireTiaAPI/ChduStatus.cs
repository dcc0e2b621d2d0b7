namespace PrireTiaAPI
{
    /// <summary>The state of the CHDU as ChduInfo reads it from the engine's status.</summary>
    public enum ChduStatus
    {
        Neregistrovane,
        NenahrateAU,
        NenahrateIU,
        Inicializovane,
        ZablokovaneTaxIS,
        PouzivaneTaxIS
    }

    /// <summary>The same states under the names the exchange of the CHDU uses.</summary>
    public enum ChduStatusEnum
    {
        NotRegistered = ChduStatus.Neregistrovane
    }
}
