namespace PrireTiaAPI
{
    /// <summary>The kind of cash register the identity data name.</summary>
    public enum CashRegisterType
    {
        UNKNOWN,
        STANDARD,
        PORTABLE
    }
}
