/*
 * Plain settings holder for a REST service: URL, timeout and authorization type. Their only
 * defaults are null, 0 and the enum's zero value.
 */
using System;

namespace PrireTiaAPI
{
    public class PrireTiaAPIRestSvcSettings
    {
        private String _url;
        /// <summary>
        /// No unit or range is enforced on the timeout here; it is stored as given.
        /// </summary>
        private Int32 _timeout;
        private EAuthorizationType _authType;

        public String Url
        {
            get
            {
                return _url;
            }
            set
            {
                _url = value;
            }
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

        public EAuthorizationType AuthorizationType
        {
            get
            {
                return _authType;
            }
            set
            {
                _authType = value;
            }
        }

    }
}
