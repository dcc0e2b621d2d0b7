/*
 * Parameters for the RestActionOdosliNeododslane action. They carry only a timeout, and the reply
 * type is an array of PrireTiaAPISendStatus.
 */
using System;

namespace PrireTiaAPI
{
    public class PrireTiaAPIOdosliNeodoslaneParams: IRestApiParams
    {
        private Int32 _timeout;

        /// <summary>
        /// Timeout starts at 2000 and can be overwritten with any value, including zero or a
        /// negative number.
        /// </summary>
        public PrireTiaAPIOdosliNeodoslaneParams()
        {
            this.Timeout = 2000;
        }

        public Int32 Timeout
        {
            get
            {
                return _timeout;
            }

            set
            {
                _timeout = value;
            }
        }

        public string GetRestAction()
        {
            return PrireTiaAPIGlobals.RestActionOdosliNeododslane;
        }

        public Type GetResponseType()
        {
            return typeof(PrireTiaAPISendStatus[]);
        }
    }
}
