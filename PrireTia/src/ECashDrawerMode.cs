namespace PrireTia
{
    /// <summary>The printer's cash drawer command: A is the printer's default pulse.</summary>
    public enum ECashDrawerMode
    {
        A,
        _00_DEFAULT,
        _01_SELECT_1,
        _02_SELECT_2,
    }
}
