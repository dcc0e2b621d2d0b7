/*
 * Five terminal modes, numbered zero to four by declaration order.
 */
namespace FiscalPrinter
{
    internal enum TerminalMode
    {
        Standard,
        Extended,
        Legacy,
        LegacyExtended,
        Custom
    }
}
