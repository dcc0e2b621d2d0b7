/*
 * Adds nothing to PrireTiaAPISendStatus: its three constructors pass nothing, an exception, or a
 * PrireTiaSendResult to the matching base constructor.
 */
namespace PrireTiaAPI
{
    using System;
    using PrireTia;

    public class OdoslanieZabudnutehoDokladuStatus : PrireTiaAPISendStatus
    {
        public OdoslanieZabudnutehoDokladuStatus()
        {
        }

        internal OdoslanieZabudnutehoDokladuStatus(Exception ex) : base(ex)
        {
        }

        internal OdoslanieZabudnutehoDokladuStatus(PrireTiaSendResult result) : base(result)
        {
        }
    }
}
