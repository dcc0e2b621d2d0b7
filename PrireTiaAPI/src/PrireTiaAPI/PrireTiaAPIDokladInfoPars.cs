/*
 * Holds the values of a receipt info request: block id, receipt number, year, month, CHDU
 * identifier, external id and a date range. Through IRestApiParams it tells the REST layer which
 * action these values belong to.
 */
using System;

namespace PrireTiaAPI
{
    /// <summary>
    /// Request parameters for the receipt info REST action. The response is deserialised as
    /// PrireTiaAPIDokladInfoStatus.
    /// </summary>
    public class PrireTiaAPIDokladInfoPars: IRestApiParams
    {
        private Int64 _blockId;
        private Int32 _cisloDokladu;
        private Int32 _rok;
        private Int32 _mesiac;
        private String _chduIdentifikator;
        private String _externeId;
        private DateTime _from;
        private DateTime _to;

        /// <summary>
        /// Sets the range from DateTime.MinValue to DateTime.MaxValue, so a request that sets no
        /// dates spans every representable date. Numeric values default to 0 and strings to null.
        /// </summary>
        public PrireTiaAPIDokladInfoPars()
        {
            DatumOd = DateTime.MinValue;
            DatumDo = DateTime.MaxValue;
        }

        public Int64 BlockId { get { return _blockId; } set { _blockId = value; } }
        public Int32 CisloDokladu { get { return _cisloDokladu; } set { _cisloDokladu = value; } }
        public Int32 Rok { get { return _rok; } set { _rok = value; } }
        public Int32 Mesiac { get { return _mesiac; } set { _mesiac = value; } }
        public String ChduIdentifikator { get { return _chduIdentifikator; } set { _chduIdentifikator = value; } }       
        public String ExterneId { get { return _externeId; } set { _externeId = value; } }
        public DateTime DatumOd { get { return _from; } set { _from = value; } }
        public DateTime DatumDo { get { return _to; } set { _to = value; } }

        /// <summary>
        /// Both methods return constants, so every instance maps to the same action and response
        /// type whatever values it holds.
        /// </summary>
        public string GetRestAction()
        {
            return PrireTiaAPIGlobals.RestActionInfo;
        }

        public Type GetResponseType()
        {
            return typeof(PrireTiaAPIDokladInfoStatus);
        }
    }
}
