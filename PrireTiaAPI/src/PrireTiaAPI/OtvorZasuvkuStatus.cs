/*
 * Status whose internal constructor copies OK, ErrorCode and Message from a PrireTiaResult; the
 * public constructor leaves the base defaults in place.
 */
namespace PrireTiaAPI
{
    using PrireTia;

    public class OtvorZasuvkuStatus : TaxisStatus
    {
        public OtvorZasuvkuStatus()
        {
        }

        internal OtvorZasuvkuStatus(PrireTiaResult result)
        {
            this.OK = result.OK;
            this.ErrorCode = result.ErrorCode;
            this.Message = result.Message;
        }
    }
}
