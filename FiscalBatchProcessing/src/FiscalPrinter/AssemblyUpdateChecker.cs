/*
 * Decides whether a .dll or .exe on disk is older than a required version, and can replace the
 * file with bytes held in DriverResources.ElcommBinary. IsUpdateRequired reads the file's version
 * through GetFileVersion and compares it with the required one through CompareVersions. A caller
 * would then use WriteDefaultFile to rewrite the file. Each public method reports failures in a
 * TerminalResult instead of throwing.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace FiscalPrinter
{
    class AssemblyUpdateChecker
    {
        public AssemblyUpdateChecker()
        {
        }
        ~AssemblyUpdateChecker()
        { }

        /// <summary>
        /// Returns Ok with the parsed FileVersion, or an Error or Exception result. On any failure,
        /// fileVersion stays 0.0.0.
        /// </summary>
        TerminalResult GetFileVersion(string filePath, out Version fileVersion)
        {
            fileVersion = new Version(0, 0, 0);
            try
            {

                if (!File.Exists(filePath))
                {
                    return new TerminalResult(FiscalBatchProcessing.eErrorTypes.Error, "Súbor [" + Path.GetFileName(filePath) + "] neexistuje.");
                }

                // The extension check is case-sensitive, so a name ending in ".DLL" is rejected
                // here.
                if (Path.GetExtension(filePath) != ".dll" && Path.GetExtension(filePath) != ".exe")
                {
                    return new TerminalResult(FiscalBatchProcessing.eErrorTypes.Error, "Nemožné zisiť z takéhoto súboru verziu z assembly !");
                }

                string versionText = FileVersionInfo.GetVersionInfo(filePath).FileVersion;
                if (String.IsNullOrEmpty(versionText))
                {
                    return new TerminalResult(FiscalBatchProcessing.eErrorTypes.Error, "Nepodarilo sa získať verziu súboru [" + Path.GetFileName(filePath) + "] (nepodporovaný typ).");
                }
                // A version text that Version cannot parse throws, and the catch below returns it
                // as an Exception result.
                fileVersion = new Version(versionText);
            }
            catch (Exception ex)
            {
                return new TerminalResult(FiscalBatchProcessing.eErrorTypes.Exception, "Zlyhalo získavanie verzie súboru [" + Path.GetFileName(filePath) + "]. " + ex.Message);
            }
            return new TerminalResult(FiscalBatchProcessing.eErrorTypes.Ok, "");
        }

        /// <summary>
        /// Returns 1, -1 or 0, comparing only the first depth parts. A depth of 0 or less always
        /// gives 0. A null other counts as lower, but a null version throws.
        /// </summary>
        int CompareVersions(Version version, Version other, int depth)
        {

            if (version == null)
            {
                throw new ArgumentNullException("version");
            }
            if (other == null)
            {
                return 1;
            }

            // For example, 1.2.3 against 1.2.4 gives 0 at depth 2 but -1 at depth 3. A part
            // missing from the version string is -1, so 1.2 is lower than 1.2.0 at depth 3.
            if (version.Major != other.Major && depth >= 1)
            {
                if (version.Major > other.Major)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }

            if (version.Minor != other.Minor && depth >= 2)
            {
                if (version.Minor > other.Minor)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }

            if (version.Build != other.Build && depth >= 3)
            {
                if (version.Build > other.Build)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }

            if (version.Revision != other.Revision && depth >= 4)
            {
                if (version.Revision > other.Revision)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }

            return 0;
        }

        public TerminalResult IsUpdateRequired(string filePath, string requiredVersion, out bool updateRequired, out string currentVersion)
        {
            updateRequired = false;
            currentVersion = String.Empty;
            try
            {
                Version required = new Version(requiredVersion);

                Version current;
                // The returned result is not checked. A missing or unreadable file leaves current
                // at 0.0.0, so a required "1.0" reports an update.
                GetFileVersion(filePath, out current);

                currentVersion = current.ToString();

                // Depth 4 compares all four parts. Only a lower current version sets the flag, so
                // an equal or newer file leaves it false.
                if (CompareVersions(current, required, 4) < 0)
                {
                    updateRequired = true;
                }
                return new TerminalResult(FiscalBatchProcessing.eErrorTypes.Ok, "");
            }
            catch (Exception ex)
            {
                return new TerminalResult(FiscalBatchProcessing.eErrorTypes.Exception, "Zlyhala kontrola potreby aktualizácie súboru '" + filePath + "' ! " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes any existing file first and returns at once if that fails, so nothing is written
        /// in that case.
        /// </summary>
        public TerminalResult WriteDefaultFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                return new TerminalResult(FiscalBatchProcessing.eErrorTypes.Exception, "Zlyhalo zmazanie súboru '" + filePath + "' ! " + ex.Message);
            }

            try
            {
                // FileMode.Create would also truncate an existing file, so the deletion above
                // fails separately with its own message.
                FileStream stream = new FileStream(filePath, FileMode.Create);
                stream.Write(DriverResources.ElcommBinary, 0, DriverResources.ElcommBinary.Length);
                stream.Close();
            }
            catch (Exception ex)
            {
                return new TerminalResult(FiscalBatchProcessing.eErrorTypes.Exception, "Zlyhalo vytvorenie súboru '" + filePath + "' ! " + ex.Message);
            }
            return new TerminalResult(FiscalBatchProcessing.eErrorTypes.Ok, "");
        }
    }
}
