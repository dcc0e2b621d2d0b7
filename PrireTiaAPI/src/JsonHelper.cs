/*
 * Static wrappers over Newtonsoft JsonConvert. The public constructor holds no state.
 */
using System;
using Newtonsoft.Json;

internal sealed class JsonHelper
{
    public JsonHelper()
    {
    }

    public static string Serialize(object value)
    {
        return JsonConvert.SerializeObject(value);
    }

    public static string SerializeFormatted(object value, bool indented)
    {
        return JsonConvert.SerializeObject(value, indented ? Formatting.Indented : Formatting.None);
    }

    public static object Deserialize(string json, Type type)
    {
        return JsonConvert.DeserializeObject(json, type);
    }

    /// <summary>
    /// Does not throw on a serialization error. It returns a string built from the exception
    /// message, so the caller gets a string in both cases.
    /// </summary>
    public static string SerializeOrError(object value)
    {
        try
        {
            return JsonConvert.SerializeObject(value);
        }
        catch (Exception ex)
        {
            return "" + ex.Message;
        }
    }
}
