namespace PrireTiaAPI
{
    /// <summary>
    /// Stav pripojenia dostupnosti TCP/IP sluzieb v milisekundach.
    /// -1 znaci ze neda pouzit a je pritomna polozka XXX_err
    /// </summary>
    public class TaxisNetworkState
    {
        private long _tcpip;
        private long _taxis;
        private long _fs;

        private string _taxis_err;
        private string _tcpip_err;
        private string _fs_err;

        /// <summary>
        /// Zostrojuje novu instanciu a vynuluje polozky
        /// </summary>
        public TaxisNetworkState()
        {
            // -1 means the service was not measured or could not be reached, so a fresh instance
            // reports all three as unavailable.
            this.tcpip = -1;
            this.taxis = -1;
            this.fs = -1;
            this.taxis_err = null;
            this.tcpip_err = null;
            this.fs_err = null;
        }
        /// <summary>
        /// Zostrojuje novu instanciu z vysledku testu pripojenia
        /// </summary>
        public TaxisNetworkState(PrireTiaAPI.PrireTiaAPITestPripojeniaResult testPripojenia)
            : this()
        {
            // A null test result leaves all fields at their defaults: times -1 and errors null, as
            // in the parameterless constructor.
            if (testPripojenia != null)
            {
                if (testPripojenia.TimeServer != null)
                {
                    // The elapsed time is copied, but a failed check reports -1 together with its
                    // error text.
                    this.tcpip = testPripojenia.TimeServer.ElapsedMilliseconds;
                    if (!testPripojenia.TimeServer.Ok)
                    {
                        this.tcpip = -1;
                        this.tcpip_err = testPripojenia.TimeServer.Message;
                    }
                }

                // Each service is handled independently; a missing sub-result leaves that time at
                // -1 and its error null.
                if (testPripojenia.PrireTia != null)
                {
                    this.taxis = testPripojenia.PrireTia.ElapsedMilliseconds;
                    if (!testPripojenia.PrireTia.Ok)
                    {
                        this.taxis = -1;
                        this.taxis_err = testPripojenia.PrireTia.Message;
                    }
                }

                if (testPripojenia.FinancnaSprava != null)
                {
                    this.fs = testPripojenia.FinancnaSprava.ElapsedMilliseconds;
                    if (!testPripojenia.FinancnaSprava.Ok)
                    {
                        this.fs = -1;
                        this.fs_err = testPripojenia.FinancnaSprava.Message;
                    }
                }
            }
        }

        /// <summary>
        /// Časový čas spojenia do siete, -1 - nie je schopny sa spojiť
        /// </summary>
        public long tcpip
        {
            get { return _tcpip; }
            set { _tcpip = value; }
        }

        /// <summary>
        /// Čas spojenia do TAXIS servera, -1 - nie je dostupny TAXIS server
        /// </summary>
        public long taxis
        {
            get { return _taxis; }
            set { _taxis = value; }
        }

        /// <summary>
        /// Čas spojenia do služby FS, -1 - nie je dostupny server
        /// </summary>
        public long fs
        {
            get { return _fs; }
            set { _fs = value; }
        }

        /// <summary>
        /// Popis pripadnej chyby pri zisteni stavu pripojenia k PrireTia
        /// </summary>
        public string taxis_err
        {
            get { return _taxis_err; }
            set { _taxis_err = value; }
        }

        /// <summary>
        /// Popis pripadnej chyby pri zisteni stavu pripojenia do WAN
        /// </summary>
        public string tcpip_err
        {
            get { return _tcpip_err; }
            set { _tcpip_err = value; }
        }

        /// <summary>
        /// Popis pripadnej chyby pri zisteni stavu pripojenia k FS
        /// </summary>
        public string fs_err
        {
            get { return _fs_err; }
            set { _fs_err = value; }
        }
    }
}
