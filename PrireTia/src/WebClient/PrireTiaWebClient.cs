/*
 * Sends request XML to the service URL and returns the outcome as a PrireTiaWebClientResponse.
 * SendMessage builds the XML with MessageCreator and the key store, logs the request in the CHDU
 * when one is given, posts it through SendSoap and parses the answer into a ResponseMessage.
 * SendSoap reports network and HTTP failures in an EKasaSoapResponse instead of throwing, and
 * wraps only unexpected errors in PrireTiaWebClientException. SendMessage then turns any exception
 * into ErrorType and Message, so callers read every error from the response.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using PrireTia.CHDU;

namespace PrireTia.WebClient

{
    public class PrireTiaWebClient
    {
        PrireTiaKeyStore _KeyStore;

        public PrireTiaWebClient(PrireTiaKeyStore keyStore)
        {
            _KeyStore = keyStore;
        }

        /// <summary>
        /// Carries one call's result: StateCode 0 on success, the negated HTTP status on a protocol
        /// error, -555 on cancellation; ErrorType holds a WebClient error code, 0 when none is set.
        /// </summary>
        public class EKasaSoapResponse
        {

            int _ErrorType;
            int _StateCode;
            string _Message;
            string _ResponseData;

            public EKasaSoapResponse()
            {

            }

            public int ErrorType
            {
                get { return _ErrorType; }
                set { _ErrorType = value; }
            }

            public int StateCode
            {
                get { return _StateCode; }
                set { _StateCode = value; }
            }

            public string Message
            {
                get { return _Message; }
                set { _Message = value; }
            }

            public string ResponseData
            {
                get { return _ResponseData; }
                set { _ResponseData = value; }
            }
        }

        public static void SetProfile(Object o)
        {
        }

        static bool ValidateServerCertificate(
            object sender, X509Certificate certificate, X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            // Accepts the server certificate only when the platform found no SSL policy error.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        static EKasaSoapResponse SendSoap(string url, string content, int timeOut, bool onlyTls2)
        {
            var ekr = new EKasaSoapResponse();
            PrireTia.TraceInfo(ResourceStrings.Get(-332976010));
            // These settings are process-wide on ServicePointManager and apply to every later
            // request in the process.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            System.Net.ServicePointManager.Expect100Continue = true;

            // The callback and the system proxy are installed only when no validation callback
            // exists yet, so a callback set elsewhere is left in place.
            if (System.Net.ServicePointManager.ServerCertificateValidationCallback == null)
            {
                System.Net.ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;
                WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
            }

            PrireTia.TraceInfo(ResourceStrings.Get(-332975717) + url);
            var httpWebRequest = (HttpWebRequest) WebRequest.Create(url);
            // A positive argument wins, then a positive FsServiceTimeout; otherwise the request
            // keeps the HttpWebRequest default of 100 seconds.
            if (timeOut > 0)
            {
                httpWebRequest.Timeout = timeOut;
            }
            else if (PrireTia.Settings.FsServiceTimeout > 0)
            {
                httpWebRequest.Timeout = PrireTia.Settings.FsServiceTimeout;
            }

            Stopwatch stats = new Stopwatch();
            httpWebRequest.ContentType = ResourceStrings.Get(-332975690);
            httpWebRequest.Accept = ResourceStrings.Get(-332975648);
            httpWebRequest.Headers.Add(ResourceStrings.Get(-332981795), ResourceStrings.Get(-332981775));
            httpWebRequest.Method = ResourceStrings.Get(-332981762);

            HttpWebResponse httpWebResponse = null;
            try
            {
                PrireTia.TraceInfo(ResourceStrings.Get(-332975619) + httpWebRequest.Timeout + ResourceStrings.Get(-332958129));
                byte[] data = Encoding.UTF8.GetBytes(content);
                using (Stream stream = httpWebRequest.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                // The stopwatch covers only the wait for the response, after the body is written.
                stats.Start();
                PrireTia.TraceInfo(ResourceStrings.Get(-332975832));
                httpWebResponse = (HttpWebResponse) httpWebRequest.GetResponse();
                stats.Stop();
                ekr.ResponseData = new StreamReader(httpWebResponse.GetResponseStream()).ReadToEnd();
                // Success: StateCode 0 with the body read as text.
                ekr.StateCode = 0;
                ekr.Message = ResourceStrings.Get(-332975798);
                PrireTia.TraceInfo(ResourceStrings.Get(-332975787));
                httpWebResponse.Close();
            }
            catch (Exception e)
            {

                PrireTia.TraceError(ResourceStrings.Get(-332975763), e);
                if (e is WebException)
                {
                    // One retry: when the message holds a resource-defined text, SendSoap calls
                    // itself with onlyTls2 true, which blocks any further retry; the protocol
                    // setting is TLS 1.2 on both tries.
                    if (!onlyTls2)
                    {
                        if (e.Message.Contains(ResourceStrings.Get(-332975471)))
                        {
                            PrireTia.TraceError(ResourceStrings.Get(-332975425), null);

                            return SendSoap(url, content, timeOut, true);
                        }
                    }
                    // Every WebException starts as NetworkError with its message; only protocol
                    // errors refine it below.
                    ekr.ErrorType = (int) PrireTiaErrorCode.WebClient.NetworkError;
                    ekr.Message = e.Message;
                    var webException = ((WebException)e);
                    if (webException.Status == WebExceptionStatus.ProtocolError)
                    {
                        HttpWebResponse response = webException.Response as HttpWebResponse;
                        if (response != null)
                        {
                            PrireTia.TraceError(ResourceStrings.Get(-332975399) + response.StatusCode, null);
                            // HTTP 400 becomes FSReturnedError, 503 and other 5xx NetworkError,
                            // and other statuses FSReturnedUnspecifyError; StateCode is the
                            // negated status, so 400 gives -400, while a 202 keeps NetworkError
                            // and StateCode 0.
                            if (response.StatusCode != HttpStatusCode.Accepted)
                            {
                                if (response.StatusCode == HttpStatusCode.BadRequest)
                                {
                                    ekr.ErrorType = (int)PrireTiaErrorCode.WebClient.FSReturnedError;
                                }else if (response.StatusCode == HttpStatusCode.ServiceUnavailable) {
                                    ekr.ErrorType = (int)PrireTiaErrorCode.WebClient.NetworkError;
                                } else if ((int)response.StatusCode >= 500) {
                                    ekr.ErrorType = (int)PrireTiaErrorCode.WebClient.NetworkError;
                                }
                                else {
                                    ekr.ErrorType = (int)PrireTiaErrorCode.WebClient.FSReturnedUnspecifyError;
                                }
                                ekr.StateCode = -(int) response.StatusCode;
                            }
                        }

                        // The error body is kept for parsing; a body that cannot be read, or no
                        // response at all, leaves ResponseData empty.
                        if (string.IsNullOrEmpty(ekr.ResponseData))
                        {
                            try
                            {
                                ekr.ResponseData = new StreamReader(response.GetResponseStream()).ReadToEnd();
                            }
                            catch (Exception)
                            {
                                // ignore if it is not possible to read
                            }
                        }
                    }
                }
                else if (e is OperationCanceledException || e is System.Threading.ThreadAbortException){
                    // Cancellation and thread abort count as network errors with the marker state
                    // -555.
                    ekr.ErrorType = (int) PrireTiaErrorCode.WebClient.NetworkError;
                    ekr.Message = e.Message;
                    ekr.StateCode = -555;
                }
                else
                {
                    // Any other error is thrown as OtherBySendingSoap, which SendMessage catches.
                    throw new PrireTiaWebClientException(PrireTiaErrorCode.WebClient.OtherBySendingSoap, e.Message, e);
                }
            }
            return ekr;
        }


        internal PrireTiaWebClientResponse SendMessage(DataMessage input, int timeOut, ChduDriver chdu)
        {

            var response = new PrireTiaWebClientResponse();
            try
            {
                MessageCreator mc = new MessageCreator();


                PrireTia.TraceInfo(ResourceStrings.Get(-332975364));
                // The key store is set before createXml builds the request.
                mc.setKeyStore(_KeyStore);
                var messageRequest = mc.createXml(input);
                // The request kept for the response and the CHDU log is mc.body, read after
                // createXml, while messageRequest is what gets posted.
                response.RequestMessage = mc.body;

                PrireTia.TraceInfo(ResourceStrings.Get(-332975583));
                if(chdu != null) {
                    // Logged as BeforeLoginMessage before sending, with empty response and print
                    // text that add no parts; the stamp comes from the CHDU record, and a CHDU
                    // failure here stops the send and lands in the catch below as Other.
                    chdu.writeCmdLogsToCHDU(EMessageType.BeforeLoginMessage, response.RequestMessage, string.Empty, string.Empty, null, false);
                }
                string url = PrireTia.GetServiceUrl();


                PrireTia.TraceInfo(ResourceStrings.Get(-332975552) + timeOut);
                var ekr = SendSoap(url, messageRequest, timeOut, false);

                PrireTia.TraceInfo(ResourceStrings.Get(-332975514));
                // With no response body ResponseMessage stays null, and only Message and ErrorType
                // report the outcome.
                if (!string.IsNullOrEmpty(ekr.ResponseData))
                {
                    // StateCode -499, an HTTP 499 from SendSoap's protocol-error branch, is read
                    // as a firewall HTML page instead of XML.
                    if (ekr.StateCode == -499)
                    {
                        response.ResponseMessage = ResponseMessage.FromFirewallHTML(ekr.ResponseData);
                    }
                    else
                    {
                        response.ResponseMessage = new ResponseMessage(ekr.ResponseData);
                        if (!response.ResponseMessage.ValidResponse)
                        {
                            // When the XML fails to parse, the state code as text, such as "-400"
                            // or "0", becomes the error code.
                            response.ResponseMessage.setekasaErrorCode(ekr.StateCode.ToString());
                        }
                    }
                }
                response.Message = ekr.Message;
                response.ErrorType = ekr.ErrorType;


            }
            catch (Exception e)
            {

                // Web client exceptions keep their error type; any other exception becomes Other,
                // with the stack trace in the message.
                if (e is PrireTiaWebClientException)
                {
                    var ex = (PrireTiaWebClientException) e;
                    response.ErrorType = ex.ErrorType;
                    response.Message = ex.Message;
                }
                else
                {
                    response.ErrorType = (int)PrireTiaErrorCode.WebClient.Other;
                    response.Message = e.Message + ResourceStrings.Get(-332959716) + e.StackTrace +ResourceStrings.Get(-332958129);
                }
                return response;

            }
            return response;
        }

    }
}
