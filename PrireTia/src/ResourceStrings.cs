using System.Globalization;

namespace PrireTia
{
    /// <summary>
    /// The library's hidden texts. Their table is not part of this tree: a text is returned as
    /// its id, in invariant decimal form.
    /// </summary>
    internal static class ResourceStrings
    {
        public static string Get(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
