/*
 * Result of a CHDU message request. It extends TaxisStatus with the message's position and size,
 * its type and printed flag, and several text payloads such as request, response, print parameters
 * and stamp. Every added field is a plain get and set with no checks. TaxisSpravaChduParams names
 * this type as its response type.
 */
using System;
using PrireTia;
using PrireTia.CHDU;
using Newtonsoft.Json;

namespace PrireTiaAPI
{
    /// <summary>
    /// Vracia sa pri zistovani stavu ChDú v bezpecnosktom chipe, resp pri pozadavku o spravu
    /// </summary>
    public class TaxisSpravaChduStatus : TaxisStatus
    {
        private Int64 _zaciatokSpravy;
        private Int32 _pocetBlokov;
        private Boolean _jeTlacena;
        private TypSpravy _typSpravy;
        private String _request;
        private String _response;
        private String _printParams;
        private String _serviceMessage;
        private String _stamp;
        private Int64 _indexBloku;

        public TaxisSpravaChduStatus()
        {

        }
        /// <summary>
        /// The base constructor sets OK to false and copies the exception message. ErrorCode comes
        /// from a PrireTiaException, or is -1 for any other exception, and the fields added here
        /// keep their defaults.
        /// </summary>
        internal TaxisSpravaChduStatus(Exception ex)
            : base(ex)
        {

        }

        public long ZaciatokSpravy
        {
            get { return _zaciatokSpravy; }
            set { _zaciatokSpravy = value; }
        }

        public int PocetBlokov
        {
            get { return _pocetBlokov; }
            set { _pocetBlokov = value; }
        }

        public bool JeTlacena
        {
            get { return _jeTlacena; }
            set { _jeTlacena = value; }
        }

        public TypSpravy TypSpravy
        {
            get { return _typSpravy; }
            set { _typSpravy = value; }
        }
        public String Request
        {
            get { return _request; }
            set { _request = value; }
        }
        public String Response
        {
            get { return _response; }
            set { _response = value; }
        }
        public String PrintParams
        {
            get { return _printParams; }
            set { _printParams = value; }
        }
        public String ServiceMessage
        {
            get { return _serviceMessage; }
            set { _serviceMessage = value; }
        }
        public String Stamp
        {
            get { return _stamp; }
            set { _stamp = value; }
        }

        public long IndexBloku
        {
            get { return _indexBloku; }
            set { _indexBloku = value; }
        }
    }
}
