/*
 * Adds receipt identity lines to the footer text built by PrintSection. After the base content it
 * appends the receipt ID unless printing a copy. Then, for non-system definitions, it appends the
 * OKP and, when there is no receipt ID, the PKP wrapped to the line length. Long values are split
 * onto an indented following line.
 */
using System.Xml;

using PrireTia.WebClient;

namespace PrireTia.Print
{
    public class PrintFooter : PrintSection
    {
        #region konštruktor
        public PrintFooter(XmlTextReader xr, PrintDefinitions definitions)
            : base(xr, definitions)
        {
        }
        #endregion

        #region metódy
        public override string GetContent(PrintDefinition pd, DataMessage dataMessage, ReceiptItem receiptItem, IdentityData identityData, PrintSettings printSettings, bool kopia, bool neplatnyDoklad)
        {
            string res = base.GetContent(pd, dataMessage, receiptItem, identityData, printSettings, kopia, neplatnyDoklad);
            // Copies skip the ID line. For example, on a 32-character line an ID of 40 characters
            // prints its first 28 characters on one line and the last 12 on the next, indented 30
            // spaces.
            if(!kopia && !string.IsNullOrEmpty(dataMessage.receiptId))
            {
                res += "Identifikačné číslo účtenky: ";

                if(printSettings.LineLength >= 42 || dataMessage.receiptId.Length <= 28)
                {
                    res += dataMessage.receiptId + "\r\n";
                }
                else
                {
                    res += dataMessage.receiptId.Substring(0, 28) + "\r\n" + PrintDefinitions.NewLine +
                    "                              " + dataMessage.receiptId.Substring(28) + "\r\n";
                }
            }

            // A copy without a receipt ID ends here; a copy with one still goes through the OKP
            // and PKP checks below.
            if(kopia && string.IsNullOrEmpty(dataMessage.receiptId))
                return res;

            if(!pd.SystemDefinition)
            {
                if(!string.IsNullOrEmpty(dataMessage.okp))
                {
                    // On lines of 42 or less the OKP is split after 27 characters; an OKP
                    // of 27 or fewer characters is printed whole.
                    if(printSettings.LineLength > 42 || dataMessage.okp.Length <= 27)
                    {
                        res += PrintDefinitions.NewLine + "Organizácia pre kódy: " + dataMessage.okp + "\r\n";
                    }
                    else
                    {
                        res += PrintDefinitions.NewLine + "Organizácia pre kódy: " + dataMessage.okp.Substring(0, 27) + "\r\n" + PrintDefinitions.NewLine + 
                        "                         " + dataMessage.okp.Substring(27) + "\r\n" + PrintDefinitions.NewLine;
                    }
                }

                // PKP is printed only when there is no receipt ID.
                if(string.IsNullOrEmpty(dataMessage.receiptId) && !string.IsNullOrEmpty(dataMessage.pkp))
                {
                    res += DivideString("PKP: " + dataMessage.pkp, printSettings.LineLength) + PrintDefinitions.NewLine;
                }
            }
            return res;
        }
        #endregion

        #region private metódy
        /// <summary>
        /// Cuts str into pieces of length characters, each starting with 17 spaces. For example, 95
        /// characters with length 40 give pieces of 40, 40 and 15; the first two are followed by
        /// CR-LF and NewLine, and the last by CR-LF.
        /// </summary>
        private string DivideString(string str, int length)
        {
            string res = string.Empty;
            string src = str;

            res = "                 ";

            while(src.Length > length)
            {
                res += src.Substring(0, length) + "\r\n" + PrintDefinitions.NewLine + "                 ";
                src = src.Substring(length);
            }

            res += src;
            res += "\r\n";

            return res;
        }
        #endregion
    }
}
