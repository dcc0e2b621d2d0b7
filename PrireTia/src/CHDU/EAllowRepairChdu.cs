/*
 * Lists how far CHDU repair is allowed: never, only for a partial message, or always.
 */
namespace PrireTia.CHDU

{
    public enum EAllowRepairChdu
    {
        None = 0,
        OnlyPartMessage = 1,
        Always = 2
    }

}
