/*
 * Parameter object for a REST request that fetches a message from a CHDU, carrying a block number,
 * a message number and a filter. As an IRestApiParams it supplies the action name and the type the
 * response is read into.
 */
using System;
using PrireTia;
using PrireTia.CHDU;

namespace PrireTiaAPI
{
    /// <summary>
    /// Popisuje parametre pre PrijmiSpravu z identifikovaneho chdu
    /// </summary>
    public class TaxisSpravaChduParams : IRestApiParams
    {
        long cisloBloku;
        long cisloSpravy;
        TaxisFilterSpravy filter;

        public TaxisSpravaChduParams()
        {

        }
        public long CisloBloku
        {
            get { return this.cisloBloku; }
            set { this.cisloBloku = value; }
        }
        public long CisloSpravy
        {
            get { return this.cisloSpravy; }
            set { this.cisloSpravy = value; }
        }
        public TaxisFilterSpravy Filter
        {
            get { return filter; }
            set { filter = value; }
        }

        /// <summary>
        /// The action name is constant and does not depend on the field values.
        /// </summary>
        public string GetRestAction()
        {
            return "ChduSprava";
        }

        public Type GetResponseType()
        {
            return typeof(TaxisSpravaChduStatus);
        }
    }
}
