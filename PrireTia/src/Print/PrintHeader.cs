/*
 * Header section that adds nothing to PrintSection and reads its content through the base
 * constructor.
 */
using System.Xml;

namespace PrireTia.Print
{
    public class PrintHeader : PrintSection
    {
        #region konštruktor
        public PrintHeader(XmlTextReader xr, PrintDefinitions definitions)
            : base(xr, definitions)
        {
        }
        #endregion
    }
}
