/*
 * Declares print output options and print engine error codes; the options take 0 to 3 implicitly,
 * so All is 3, and the codes run from 2001 with CriticalError at 2100.
 */
using System.Security.Cryptography.X509Certificates;

namespace PrireTia
{
    public enum PrireTiaPrintOptions
    {
        No,
        ToHTML,
        ToPrinter,
        All
    }

    public static partial class PrireTiaErrorCode
    {
        public enum PrintEngine
        {
            DefinitionsDirectoryNotExists = 2001,
            DefinitionNotExist = 2002,
            ItemDefinitionNotExists = 2003,
            DefinitionParamsRequired = 2004,
            DefinitionFileParseError = 2005,
            DuplicateDefinitionFile = 2006,
            MissingSettingsFile = 2007,
            SettingsFileParseError = 2008,
            TemplatesModified = 2009,
            CriticalError = 2100,
            InvalidPaymentIndex = 2011
        }
    }
}
