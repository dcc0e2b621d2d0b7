/*
 * Gives int constants for the template loader's errors, each taken from a
 * PrireTiaErrorCode.PrintEngine value.
 */
namespace PrireTia.Print
{
    /// <summary>The print engine's error codes under the names the template loading uses.</summary>
    public static class ErrorCodes
    {
        /// <summary>
        /// As const, each value is copied into the calling code when it is compiled.
        /// </summary>
        public const int InvalidDirectoryHash = (int)PrireTiaErrorCode.PrintEngine.TemplatesModified;
        public const int DirectoryNotFound = (int)PrireTiaErrorCode.PrintEngine.DefinitionsDirectoryNotExists;
        public const int FileNotFound = (int)PrireTiaErrorCode.PrintEngine.MissingSettingsFile;
        public const int DuplicitFileDefinition = (int)PrireTiaErrorCode.PrintEngine.DuplicateDefinitionFile;
        public const int TemplateNotFound = (int)PrireTiaErrorCode.PrintEngine.DefinitionNotExist;
    }
}
