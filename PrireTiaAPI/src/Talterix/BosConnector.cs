using System;
using System.Net;
using System.Collections.Generic;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using System.Text;
using System.IO;
using System.Web;
using System.Globalization;
using System.Diagnostics;


namespace Talterix
{
    /// <summary>
    /// Klasa pre komunikaciu pomocou web connectora.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class BosConnector
    {
        /// <summary>
        /// Typ autorizacie pre web connector.
        /// \ingroup nactechdo
        /// </summary>
        public enum BosAuthMethod { Basic, Hmac, Key, Pin };

        /// <summary>
        /// Format volania pre get
        /// \ingroup nactechdo
        /// </summary>
        public enum BosGetDataFormat { Json, Xml };

        /// <summary>
        /// URL pre web connector.
        /// </summary>
        private string url;

        /// <summary>
        /// Timeout pre web connector.
        /// </summary>
        private int timeout;

        /// <summary>
        /// Typ autorizacie pre web connector.
        /// \ingroup nactechdo
        /// </summary>
        private BosAuthMethod authMethod;

        /// <summary>
        /// Pouzivatelske meno pre web connector.
        /// </summary>
        private string userName;

        /// <summary>
        /// Heslo pre web connector.
        /// </summary>
        private string password;

        /// <summary>
        /// BID identifikator pre web connector.
        /// </summary>
        private string bid;

        /// <summary>
        /// Konstruktor pre class.
        /// </summary>
        public BosConnector()
            : base()
        {
            // Sixty seconds in milliseconds; the two-argument constructor keeps this default when
            // given zero or a negative timeout.
            Timeout = 60000;
            // Only the AuthMethod header carries this value; every request still sends a Basic
            // Authorization header whatever the method.
            AuthMethod = BosAuthMethod.Basic;
        }

        /// <summary>
        /// Konstruktor pre class.
        /// \ingroup nactechdo
        /// </summary>
        /// <param name="url">URL web connectora</param>
        public BosConnector(string url)
            : this()
        {
            Url = url;
        }

        /// <summary>
        /// Konstruktor pre class.
        /// \ingroup nactechdo
        /// </summary>
        /// <param name="url">URL web connectora</param>
        /// <param name="timeout">Timeout web connectora</param>
        public BosConnector(string url, int timeout)
            : this()
        {
            Url = url;

            // Zero or negative values are ignored so the request is never created with a
            // non-positive timeout from here.
            if (timeout > 0)
            {
                Timeout = timeout;
            }
        }

        /// <summary>
        /// URL web connectora.
        /// \ingroup nactechdo
        /// </summary>
        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        /// <summary>
        /// Timeout web connectora.
        /// \ingroup nactechdo
        /// </summary>
        public int Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }

        /// <summary>
        /// Typ autorizacie web connectora.
        /// \ingroup nactechdo
        /// </summary>
        public BosAuthMethod AuthMethod
        {
            get { return authMethod; }
            set { authMethod = value; }
        }

        /// <summary>
        /// Meno pouzivatela web connectora.
        /// \ingroup nactechdo
        /// </summary>
        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        /// <summary>
        /// Heslo pouzivatela web connectora.
        /// \ingroup nactechdo
        /// </summary>
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        /// <summary>
        /// BID identifikator web connectora.
        /// \ingroup nactechdo
        /// </summary>
        public string BID
        {
            get { return bid; }
            set { bid = value; }
        }

        /// <summary>
        /// Nastavi bid pre pripojenie k wc
        /// \ingroup nactechdo
        /// </summary>
        /// <param name="deviceId">Identifikator zariadenia</param>
        /// <param name="appId">Identifikator aplikacie</param>
        /// <param name="appVer">Verzia aplikacie</param>
        public void SetBID(string deviceId, string appId, string appVer)
        {
            // Fields are joined with '#' and not escaped, so a '#' inside any part shifts the
            // split on the receiving side; null parts become empty text, e.g. "PC1##2.0".
            BID = deviceId + "#" + appId + "#" + appVer;
        }

        /// <summary>
        /// Nastavi bid pre pripojenie k wc
        /// \ingroup nactechdo
        /// </summary>
        /// <param name="appId">Identifikator aplikacie</param>
        /// <param name="appVer">Verzia aplikacie</param>
        public void SetBID(string appId, string appVer)
        {
            // The machine name stands in for the device id, so two installs on hosts with the same
            // name send the same BID.
            this.SetBID(Environment.MachineName, appId, appVer);
        }

        /// <summary>
        /// Vykona Post.
        /// \ingroup nactechdo
        /// </summary>
        /// <param name="req">Request "query" objekt</param>
        /// <returns></returns>
        public BosSetDataResponse SetData(BosDataRequest req)
        {
            // The action header comes from the request object, so a BosDataRequest built directly
            // and never given an action sends a null BOS-Action.
            return setdataPost(req);
        }

        /// <summary>
        /// Vykona get na binarne data.
        /// \ingroup nactechdo
        /// </summary>
        /// <param name="action">Zadany akcia (get,getData,setData)</param>
        /// <param name="req">Request "query" objekt otestovany na null</param>
        /// <returns></returns>
        public BosBinaryResponse BinaryDownload(string action, string getParams, object req)
        {
            // A null req means no body and a GET; any other object is serialized to JSON and sent
            // as POST.
            return TransferBinary(action, getParams, req);
        }

        /// <summary>
        /// Vykona upload binarnych dat.
        /// \ingroup nactechdo
        /// </summary>
        /// <param name="action">Zadany akcia (get,getData,setData)</param>
        /// <param name="data">upload data</param>
        /// <returns></returns>
        public BosBinaryResponse BinaryUpload(string action, string getParams, System.Byte[] data)
        {
            // The returned response is always empty: UploadData's reply is discarded and its
            // failures are thrown, not turned into StateCode.
            return TransferBinary(action, getParams, data);
        }

        /// <summary>
        /// Vykona GET/POST.
        /// \ingroup nactechdo
        /// </summary>
        /// <param name="action">Zadany akcia</param>
        /// <param name="getParams">Parametre na URL</param>
        /// <param name="req">Request "query" objekt otestovany na null</param>
        /// <returns></returns>
        private BosBinaryResponse TransferBinary(string action, string getParams, object req)
        {
            // This is a process-wide setting, so it is only installed when nothing else has set
            // one; an existing callback from the host is kept as is.
            if (ServicePointManager.ServerCertificateValidationCallback == null)
            {
                ServicePointManager.ServerCertificateValidationCallback += (object sender, X509Certificate certificate,
                    X509Chain chain, SslPolicyErrors sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };
            }

            // SecurityProtocol and Expect100Continue are global to the AppDomain and are reset on
            // every call, overriding anything the host set.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.Expect100Continue = true;

            HttpWebRequest request;
            BosBinaryResponse response = new BosBinaryResponse();
            int read;
            string fileName;

            string requestData = string.Empty;
            if (req != null)
            {
                requestData = JsonConvert.SerializeObject(req);
            }

            Stopwatch stopwatch;
            HttpWebResponse webResponse = null;
            MemoryStream memoryStream;

            string currentUrl = Url;
            // getParams is appended as given, so it must already be URL-encoded and must not start
            // with '?'.
            if (!string.IsNullOrEmpty(getParams))
            {
                currentUrl += "?" + getParams;
            }

            request = (HttpWebRequest)HttpWebRequest.Create(currentUrl);
            request.Timeout = Timeout;
            stopwatch = new Stopwatch();
            request.Headers.Add("CSTA", "1");
            request.Headers.Add("BOS-Action", action);
            request.Headers.Add("AuthMethod", AuthMethod.ToString());
            // Credentials are encoded as ASCII, so non-ASCII characters in the name or password
            // become '?' before Base64; e.g. "a:b" becomes "YTpi".
            request.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(UserName + ":" + Password)));
            request.Headers.Add("BID", BID);

            // A request with no body keeps the default GET method; a body on a GET would make
            // GetRequestStream throw.
            if (!string.IsNullOrEmpty(requestData))
            {
                request.ContentType = "application/json";
                request.Method = "POST";
            }

            webResponse = null;
            try
            {
                if (!string.IsNullOrEmpty(requestData))
                {
                    byte[] buffer = Encoding.UTF8.GetBytes(requestData);
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(buffer, 0, buffer.Length);
                    }
                }

                // send request
                stopwatch.Start();

                webResponse = (HttpWebResponse)request.GetResponse();
                stopwatch.Stop();

                // The body is copied in 512-byte chunks into memory, so the whole download is held
                // at once in Data.
                byte[] buff = new byte[512];
                read = 0;

                using (Stream rd = webResponse.GetResponseStream())
                using (memoryStream = new MemoryStream())
                {
                    while ((read = rd.Read(buff, 0, buff.Length)) > 0)
                    {
                        memoryStream.Write(buff, 0, read);
                    }

                    response.Data = memoryStream.ToArray();
                }

                // FileName stays null for an empty body or a missing "content" header.
                if (response.Data != null && response.Data.Length > 0)
                {
                    fileName = webResponse.Headers["content"];
                    if (fileName != null)
                    {
                        // read is reused here as the offset of "filename="; 9 is that marker's
                        // length, so "attachment; filename=\"a.txt\"" yields a.txt.
                        read = fileName.IndexOf("filename=");
                        if (read > -1)
                        {
                            fileName = fileName.Substring(read + 9).Trim('\"');
                        }

                        response.FileName = fileName;
                    }
                }

                // When reading throws, the response is closed in the catch block below.
                webResponse.Close();
            }
            catch (Exception ex)
            {
                stopwatch.Stop();
                response.Message = ex.Message;

                if (webResponse != null)
                {
                    webResponse.Close();
                }

                // StateCode 0 means success, 1 a non-web exception, 2 a web failure without an
                // HTTP status, and the negated HTTP code for protocol errors, e.g. -404.
                if (ex is WebException)
                {
                    WebException wex = (WebException)ex;

                    response.StateCode = 2; // general error
                    if (wex.Status == WebExceptionStatus.ProtocolError)
                    {
                        HttpWebResponse wr = wex.Response as HttpWebResponse;
                        if (wr != null)
                        {
                            response.StateCode = -(int)wr.StatusCode; // -http-code numeric
                        }
                    }

                    if (wex.Response != null)
                    {
                        wex.Response.Close();
                    }
                }
                else
                {
                    response.StateCode = 1; // ina chyba
                }
            }

            return response;
        }

        /// <summary>
        /// Vrati vysledok z url poziadavky.
        /// </summary>
        /// <param name="action">akcia pre web connector</param>
        /// <param name="getParams">Parametre pre URL v tvare id=1&amp;var=3.14&amp;varVal=Ahoj</param>
        /// <param name="data">Upload data</param>
        /// <returns></returns>
        private BosBinaryResponse TransferBinary(string action, string getParams, System.Byte[] data)
        {
            // Same process-wide certificate and protocol setup as the request overload; this path
            // uses WebClient and so has no Timeout.
            if (ServicePointManager.ServerCertificateValidationCallback == null)
            {
                ServicePointManager.ServerCertificateValidationCallback += (object sender, X509Certificate certificate,
                    X509Chain chain, SslPolicyErrors sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };
            }

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.Expect100Continue = true;

            BosBinaryResponse response = new BosBinaryResponse();

            string currentUrl = Url;
            if (!string.IsNullOrEmpty(getParams))
            {
                currentUrl += "?" + getParams;
            }

            using (WebClient client = new WebClient())
            {
                client.Headers.Add("CSTA", "1");
                client.Headers.Add("BOS-Action", action);
                client.Headers.Add("AuthMethod", AuthMethod.ToString());
                client.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(UserName + ":" + Password)));
                client.Headers.Add("BID", BID);
                // An empty upload still sends a POST; a null data array makes UploadData throw out
                // of this method.
                client.UploadData(currentUrl, data);
            }

            return response;
        }
        /// <summary>
        /// Vykona POST.
        /// </summary>
        /// <param name="req">Request "query" objekt</param>
        /// <returns></returns>
        private BosSetDataResponse setdataPost(BosDataRequest req)
        {
            if (ServicePointManager.ServerCertificateValidationCallback == null)
            {
                ServicePointManager.ServerCertificateValidationCallback += (object sender, X509Certificate certificate,
                    X509Chain chain, SslPolicyErrors sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };
            }

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.Expect100Continue = true;

            // A fresh response has StateCode 0 and null Values; only a parsed JSON body replaces
            // it and fills Values.
            BosSetDataResponse response = new BosSetDataResponse();
            // Serialized before any network work, so a null req fails here with an exception, not
            // with a StateCode.
            string postData = JsonConvert.SerializeObject(req);
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(Url);
            request.Timeout = Timeout;
            Stopwatch stopwatch = new Stopwatch();

            request.Headers.Add("CSTA", "1");
            request.Headers.Add("BOS-Action", req.GetAction());
            request.Headers.Add("AuthMethod", AuthMethod.ToString());
            request.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(UserName + ":" + Password)));
            request.Headers.Add("BID", BID);
            request.ContentType = "application/json";
            request.Method = "POST";
            HttpWebResponse webResponse = null;
            try
            {
                byte[] buffer = Encoding.UTF8.GetBytes(postData);
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(buffer, 0, buffer.Length);
                }
                // send request
                stopwatch.Start();
                webResponse = (HttpWebResponse)request.GetResponse();
                stopwatch.Stop();

                // Read as text with the stream reader's default UTF-8 detection; the raw text is
                // kept even when JSON parsing fails.
                response.ResponseData = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
                webResponse.Close();

                response.Duration = stopwatch.ElapsedMilliseconds;

                if (!string.IsNullOrEmpty(response.ResponseData))
                {
                    try
                    {
                        // On success the parsed object replaces the local response, so Duration
                        // and ResponseData must be copied in before the swap or they are lost.
                        BosSetDataResponse o = (BosSetDataResponse)JsonConvert.DeserializeObject(response.ResponseData, typeof(BosSetDataResponse));
                        o.Duration = response.Duration;
                        o.ResponseData = response.ResponseData;

                        // Callers may index Values without a null check after a successful parse.
                        if (o.Values == null)
                        {
                            o.Values = new Dictionary<string, string>();
                        }

                        response = o;
                    }
                    catch (Exception ex)
                    {
                        // A body that is not valid JSON leaves StateCode at 0 with the error in
                        // Message, so callers must check Message as well.
                        response.Message = ex.Message;
                    }
                }
            }
            catch (Exception ex)
            {
                stopwatch.Stop();
                response.Message = ex.Message;

                if (webResponse != null)
                {
                    webResponse.Close();
                }

                if (ex is WebException)
                {
                    WebException wex = (WebException)ex;

                    response.StateCode = 2; // general error
                    if (wex.Status == WebExceptionStatus.ProtocolError)
                    {
                        HttpWebResponse wr = wex.Response as HttpWebResponse;
                        if (wr != null)
                        {
                            response.StateCode = -(int)wr.StatusCode; // -http-code numeric
                        }

                        // On HTTP errors the server body is still read so ResponseData carries the
                        // server's error text; a failed read is ignored.
                        if (string.IsNullOrEmpty(response.ResponseData))
                        {
                            try
                            {
                                response.ResponseData = new StreamReader(wr.GetResponseStream()).ReadToEnd();
                            }
                            catch (Exception) {}
                        }
                    }

                    if (wex.Response != null)
                    {
                        wex.Response.Close();
                    }
                }
                else
                {
                    response.StateCode = 1; // ina chyba
                }
            }

            return response;
        }

        /// <summary>
        /// HTTP odpoved na pouzitie binarnych dat.
        /// \ingroup nactechdo
        /// </summary>
        public class BosBinaryResponse
        {
            /// <summary>
            /// Nazov suboru.
            /// </summary>
            private string fileName;

            /// <summary>
            /// Buffer obsahujuci data.
            /// </summary>
            private System.Byte[] data;

            /// <summary>
            /// Sprava pre pouzivatela.
            /// </summary>
            private string message;

            /// <summary>
            /// Cislo stavu response.
            /// </summary>
            private int stateCode;

            /// <summary>
            /// Zakladny konstruktor.
            /// </summary>
            public BosBinaryResponse()
                : base()
            {

            }

            /// <summary>
            /// Nazov suboru.
            /// \ingroup nactechdo
            /// </summary>
            public string FileName
            {
                get { return fileName; }
                set { fileName = value; }
            }

            /// <summary>
            /// Data suboru.
            /// \ingroup nactechdo
            /// </summary>
            public byte[] Data
            {
                get { return data; }
                set { data = value; }
            }

            /// <summary>
            /// Sprava pre pouzivatela.
            /// \ingroup nactechdo
            /// </summary>
            public string Message
            {
                get { return message; }
                set { message = value; }
            }

            /// <summary>
            /// Stav response.
            /// \ingroup nactechdo
            /// </summary>
            public int StateCode
            {
                get { return stateCode; }
                set { stateCode = value; }
            }
        }

        /// <summary>
        /// Trieda pre spravny get a post request.
        /// \ingroup nactechdo
        /// </summary>
        public class BosDataRequest
        {
            /// <summary>
            /// BOS action for web request
            /// </summary>
            private string action;

            /// <summary>
            /// Query pre web request.
            /// </summary>
            private string query;

            /// <summary>
            /// Hodnoty pre request.
            /// </summary>
            private BosDataRequestValues values;

            /// <summary>
            /// Zakladny konstruktor.
            /// </summary>
            public BosDataRequest()
                : base()
            {
            }

            /// <summary>
            /// Pretazeny konstruktor pre "query".
            /// </summary>
            public BosDataRequest(string query)
                : base()
            {
                // Only this constructor creates Values; after the parameterless one, SetValue
                // throws until Values is assigned.
                this.Query = query;
                this.Values = new BosDataRequestValues();
            }
            internal string GetAction()
            {
                return this.action;
            }
            internal void SetAction(string action)
            {
                this.action = action;
            }

            /// <summary>
            /// Query pre web request.
            /// \ingroup nactechdo
            /// </summary>
            public string Query
            {
                get { return query; }
                set { query = value; }
            }

            /// <summary>
            /// Hodnoty pre request.
            /// \ingroup nactechdo
            /// </summary>
            public BosDataRequestValues Values
            {
                get { return values; }
                set { values = value; }
            }

            /// <summary>
            /// Vlozi hodnotu do riadka v BOSDataRequestValues.
            /// \ingroup nactechdo
            /// </summary>
            /// <param name="key">Klucovy parameter</param>
            /// <param name="val">Hodnota parametra</param>
            /// <returns>Vracia inicializovany request objekt.</returns>
            public BosDataRequest SetValue(string key, string val)
            {
                // Dictionary.Add throws on a duplicate key, so each key can be set only once per
                // request.
                Values.Add(key, val);
                return this;
            }

            /// <summary>
            /// Vlozi hodnotu do riadka v BOSDataRequestValues.
            /// \ingroup nactechdo
            /// </summary>
            /// <param name="key">Klucovy parameter</param>
            /// <param name="val">Hodnota parametra</param>
            /// <returns>Vracia inicializovany request objekt.</returns>
            public BosDataRequest SetValue(string key, DateTime val)
            {
                // The date format comes from a resource string and must match the one GetValueDT
                // parses with.
                Values.Add(key, val.ToString(StringResources.GetString(797370267)));
                return this;
            }

            /// <summary>
            /// Vlozi hodnotu do riadka v BOSDataRequestValues.
            /// \ingroup nactechdo
            /// </summary>
            /// <param name="key">Klucovy parameter</param>
            /// <param name="val">Hodnota parametra</param>
            /// <returns>Vracia inicializovany request objekt.</returns>
            public BosDataRequest SetValue(string key, double val)
            {
                // The current culture is used, then a decimal comma becomes a dot, e.g. 3,14
                // becomes "3.14"; group separators from the culture are not removed.
                Values.Add(key, val.ToString().Replace(',', '.'));
                return this;
            }

            /// <summary>
            /// Vlozi hodnotu do riadka v BOSDataRequestValues.
            /// \ingroup nactechdo
            /// </summary>
            /// <param name="key">Klucovy parameter</param>
            /// <param name="val">Hodnota parametra</param>
            /// <returns>Vracia inicializovany request objekt.</returns>
            public BosDataRequest SetValue(string key, decimal val)
            {
                Values.Add(key, val.ToString().Replace(',', '.'));
                return this;
            }

            /// <summary>
            /// Vlozi hodnotu do riadka v BOSDataRequestValues.
            /// \ingroup nactechdo
            /// </summary>
            /// <param name="key">Klucovy parameter</param>
            /// <param name="val">Hodnota parametra</param>
            /// <returns>Vracia inicializovany request objekt.</returns>
            public BosDataRequest SetValue(string key, int val)
            {
                Values.Add(key, val.ToString());
                return this;
            }

            /// <summary>
            /// Vlozi hodnotu do riadka v BOSDataRequestValues.
            /// \ingroup nactechdo
            /// </summary>
            /// <param name="key">Klucovy parameter</param>
            /// <param name="val">Hodnota parametra</param>
            /// <returns>Vracia inicializovany request objekt.</returns>
            public BosDataRequest SetValue(string key, long val)
            {
                Values.Add(key, val.ToString());
                return this;
            }
        }

        /// <summary>
        /// Trieda pre spravny get request.
        /// \ingroup nactechdo
        /// </summary>
        public class BosGetDataRequest : BosDataRequest
        {
            /// <summary>
            /// Mozne formaty odpovede z web connectora.
            /// \ingroup nactechdo
            /// </summary>
            private BosGetDataFormat format;

            /// <summary>
            /// Zakladny konstruktor.
            /// </summary>
            public BosGetDataRequest()
                : base()
            {
                // The action is fixed by the type; it goes into the BOS-Action header, not into
                // the JSON body.
                this.SetAction("get");
            }
            /// <summary>
            /// Format odpovede z web connectora.
            /// \ingroup nactechdo
            /// </summary>
            public BosGetDataFormat Format
            {
                get { return format; }
                set { format = value; }
            }
        }

        /// <summary>
        /// Trieda pre spravny post request.
        /// \ingroup nactechdo
        /// </summary>
        public class BosSetDataRequest : BosDataRequest
        {
            /// <summary>
            /// Zakladny konstruktor.
            /// </summary>
            public BosSetDataRequest()
                : base()
            {
                this.SetAction("setdata");
            }

            /// <summary>
            /// Pretazeny konstruktor pre query.
            /// \ingroup nactechdo
            /// </summary>
            /// <param name="query">Query pre web request</param>
            public BosSetDataRequest(string query)
                : base(query)
            {
                this.SetAction("setdata");
            }
        }

        /// <summary>
        /// Trieda pre spravne zostavenie hodnot v post a get requeste.
        /// \ingroup nactechdo
        /// </summary>
        public class BosDataRequestValues : Dictionary<string, string>
        {
            /// <summary>
            /// Zakladny concstruktor.
            /// </summary>
            public BosDataRequestValues()
                : base()
            {
            }

            /// <summary>
            /// Pridava hodnoty do zoznamu.
            /// \ingroup nactechdo
            /// </summary>
            /// <param name="key">Klucovy parameter</param>
            /// <param name="value">Datum</param>
            public void Add(string key, DateTime value)
            {
                // This overload uses its own resource format, which can differ from the one
                // SetValue(string, DateTime) uses.
                base.Add(key, value.ToString(StringResources.GetString(797370246)));
            }
        }

        /// <summary>
        /// Trieda reprezentujuca odpoved post requestu.
        /// \ingroup nactechdo
        /// </summary>
        public class BosSetDataResponse
        {
            /// <summary>
            /// Kultura pre citanie datumu z odpovede.
            /// </summary>
            private static CultureInfo culture = CultureInfo.GetCultureInfo(1033);

            /// <summary>
            /// Trvanie spracovania poziadavky.
            /// </summary>
            private long duration;

            /// <summary>
            /// ID Dotazu.
            /// </summary>
            private int qid;
            /// <summary>
            /// Stavovy kod z web connectora.
            /// </summary>
            private int stateCode;

            /// <summary>
            /// Sprava pre pouzivatela.
            /// </summary>
            private string message;

            /// <summary>
            /// Povodne data odpovede.
            /// </summary>
            private string responseData;

            /// <summary>
            /// Navratove hodnoty z web connectora.
            /// </summary>
            private Dictionary<string, string> values;

            /// <summary>
            /// Zakladny konstruktor.
            /// </summary>
            public BosSetDataResponse()
                : base()
            {
            }

            /// <summary>
            /// Trvanie spracovania poziadavky v milisekundach.
            /// \ingroup nactechdo
            /// </summary>
            public long Duration
            {
                get { return duration; }
                set { duration = value; }
            }

            /// <summary>
            /// Identifikator query.
            /// \ingroup nactechdo
            /// </summary>
            public int QID
            {
                get { return qid; }
                set { qid = value; }
            }

            /// <summary>
            /// Stavovy kod zo spracovania web connectora.
            /// \ingroup nactechdo
            /// </summary>
            public int StateCode
            {
                get { return stateCode; }
                set { stateCode = value; }
            }

            /// <summary>
            /// Sprava pre pouzivatela.
            /// \ingroup nactechdo
            /// </summary>
            public string Message
            {
                get { return message; }
                set { message = value; }
            }

            /// <summary>
            /// Odpoved handlera
            /// \ingroup nactechdo
            /// </summary>
            public string ResponseData
            {
                get { return responseData; }
                set { responseData = value; }
            }

            /// <summary>
            /// Hodnoty z web connectora.
            /// \ingroup nactechdo
            /// </summary>
            public Dictionary<string, string> Values
            {
                get { return values; }
                set { values = value; }
            }

            /// <summary>
            /// Funkcia vrati hodnotu v Values.
            /// \ingroup nactechdo
            /// </summary>
            /// <param name="key">Klucovy parameter</param>
            /// <returns>Vracia string hodnotu</returns>
            public string GetValue(string key)
            {
                // A missing key and a null Values both give null and never throw.
                if (Values != null && Values.ContainsKey(key))
                {
                    return Values[key];
                }

                return null;
            }

            /// <summary>
            /// Funkcia vrati hodnotu v Values.
            /// </summary>
            /// <param name="key">Klucovy parameter</param>
            /// <returns>Vracia datum.</returns>
            public DateTime GetValueDT(string key)
            {
                string value = GetValue(key);
                // Null or empty text gives DateTime.MinValue; text not in the expected format
                // makes ParseExact throw FormatException.
                return string.IsNullOrEmpty(value) ? DateTime.MinValue : DateTime.ParseExact(value, StringResources.GetString(797370267), culture);
            }
        }
    }
}
