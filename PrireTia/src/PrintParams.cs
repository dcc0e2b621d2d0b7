/*
 * Gives a named type to a serializable dictionary of string keys and string values.
 */
using System;

namespace PrireTia
{
    public class PrintParams : global::PrireTia.Tools.SerializableDictionary<System.String, System.String>
    {

    }
}
