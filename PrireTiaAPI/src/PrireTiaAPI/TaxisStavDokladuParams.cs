/*
 * Parameters for a REST request on a receipt's state, holding a block number and a CHDU
 * identifier. As an IRestApiParams it names the action and TaxisStavDokladuStatus as the response
 * type.
 */
using System;
namespace PrireTiaAPI
{
    /// <summary>
    /// Parametre pre metodu StavDokladu: úsek číslo bloku a ID Čhdu - nepovinne
    /// </summary>
    public class TaxisStavDokladuParams : IRestApiParams
    {
        Int64 cisloBloku;
        string chduIdentifikator;
        
        public TaxisStavDokladuParams()
        {

        }
        public long CisloBloku
        {
            get { return this.cisloBloku; }
            set { this.cisloBloku = value; }
        }
        public string ChduIdentifikator
        {
            get { return chduIdentifikator; }
            set { chduIdentifikator = value; }
        }

        /// <summary>
        /// The action name is constant, and neither field affects it.
        /// </summary>
        public string GetRestAction()
        {
            return "ChduStavDokladu";
        }

        public Type GetResponseType()
        {
            return typeof(TaxisStavDokladuStatus);
        }
    }
}
