namespace PrireTiaAPI
{
    /// <summary>
    /// The five payment slots of the cash register; the values are the slot numbers 1 to 5 of
    /// the payment definitions and of the stamp's Amount_P1..Amount_P5.
    /// </summary>
    public enum TypPlatidla
    {
        P1 = 1,
        P2 = 2,
        P3 = 3,
        P4 = 4,
        P5 = 5,
    }
}
