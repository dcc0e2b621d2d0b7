/*
 * Probes a URL with one HTTP GET and reports whether it succeeded, how long it took and, on an
 * HTTP error, the status code. Test first sets process-wide ServicePointManager options (TLS 1.2,
 * Expect100Continue). Only when no certificate callback is registered yet, it also installs
 * validateCertificate and the system proxy, so these settings affect every later request in the
 * process. It then times request creation, the response and the reading of the whole body, and
 * packs the outcome into a CheckConnectResult.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics;
using System.IO;

namespace PrireTiaAPI.Common
{
    public static class CheckConnect
    {
        public static CheckConnectResult Test(string url)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.Expect100Continue = true;

            // The null check keeps repeated calls from stacking the same handler; if another
            // callback is already installed, neither this handler nor the system proxy is set.
            if (ServicePointManager.ServerCertificateValidationCallback == null)
            {
                ServicePointManager.ServerCertificateValidationCallback += validateCertificate;
                WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
            }

            Stopwatch stopWatch = new Stopwatch();
            try
            {
                stopWatch.Start();
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                
                var response = (HttpWebResponse)request.GetResponse();
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    // The body is read to the end so the elapsed time includes the full download,
                    // not only the headers.
                    reader.ReadToEnd();
                }

                stopWatch.Stop();
            }
            catch (Exception ex)
            {
                stopWatch.Stop();
                // Starts at the default value 0 and stays there unless the server answered with an
                // HTTP error status; DNS, timeout or TLS failures leave it at 0.
                HttpStatusCode HttpCode = new HttpStatusCode();
                if (ex is WebException)
                {
                    WebException webException = (WebException)ex;
                    // ProtocolError means a response arrived with an error status such as 404;
                    // only in that case is the response's StatusCode copied.
                    if (webException.Status == WebExceptionStatus.ProtocolError)
                    {
                        var errorResponse = webException.Response as HttpWebResponse;
                        if (errorResponse != null)
                            HttpCode = errorResponse.StatusCode; //HTTP error code
                    }
                }
                CheckConnectResult checkConnectResult = new CheckConnectResult();
                checkConnectResult.ElapsedMilliseconds = stopWatch.ElapsedMilliseconds;
                checkConnectResult.Ok = false;
                checkConnectResult.StateCode = HttpCode;
                checkConnectResult.Message = ex.Message;
                return checkConnectResult;
            }

            // On success StateCode is not set and keeps its default 0.
            CheckConnectResult checkConnectResult2 = new CheckConnectResult();
            checkConnectResult2.ElapsedMilliseconds = stopWatch.ElapsedMilliseconds;
            checkConnectResult2.Ok = true;
            checkConnectResult2.Message = "Connect OK";
            return checkConnectResult2;
        }

        private static bool validateCertificate(object sender, X509Certificate certification, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Accepts the certificate only when no SSL policy errors were reported for its chain
            // or name.
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }

    /// <summary>
    /// Result holder filled by Test; when Ok is false, Message holds the exception text.
    /// </summary>
    public class CheckConnectResult
    {
        public CheckConnectResult()
        {

        }
        private bool ok;
        public bool Ok
        {
            get { return ok; }
            set { ok = value; }
        }
        private long elapsedMilliseconds;
        public long ElapsedMilliseconds
        {
            get { return elapsedMilliseconds; }
            set { elapsedMilliseconds = value; }
        }
        private string message;
        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        private HttpStatusCode httpCode;
        public HttpStatusCode StateCode
        {
            get { return httpCode; }
            set { httpCode = value; }
        }
    }
}
