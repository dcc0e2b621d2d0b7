using System.Globalization;

/// <summary>
/// The module's hidden texts. Their table is not part of this tree: a text is returned as its id,
/// in invariant decimal form.
/// </summary>
internal static class StringResources
{
    public static string GetString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
