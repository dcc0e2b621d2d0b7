/*
 * Computes the 32-bit FNV-1a hash of a string, mixing in each full UTF-16 char; null returns 0 and
 * an empty string returns the offset basis.
 */
namespace FiscalPrinter
{
    internal sealed class Fnv1aHash
    {
        internal static uint ComputeHash(string key)
        {
            uint result = 0u;
            if (key != null)
            {
                result = 2166136261u;
                for (int i = 0; i < key.Length; i++)
                {
                    result = ((uint)key[i] ^ result) * 16777619u;
                }
            }
            return result;
        }
    }
}
