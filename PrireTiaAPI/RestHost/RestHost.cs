// The host of the REST web application (PrireTiaAPI/web) where no web server runs it (Debian's
// xsp4 fails here): ASP.NET from Mono's System.Web behind an HttpListener on a loopback port.
// Start: mono RestHost.exe [port] (from the web folder's bin/; default port 8080).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace PrireTiaAPI.RestHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The port comes from the first argument. A non-numeric argument makes int.Parse throw
            // before anything listens.
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            // BaseDirectory is the bin folder. Trimming its trailing separator first makes
            // GetDirectoryName return the parent, e.g. /srv/web/bin/ gives /srv/web, which becomes
            // the application's physical root.
            string site = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            // CreateApplicationHost builds a new application domain for that folder and returns a
            // proxy to an Application created there. The Application type must therefore be
            // loadable from the site's bin folder.
            var application = (Application)ApplicationHost.CreateApplicationHost(typeof(Application), "/", site);

            var listener = new HttpListener();
            // Only the loopback address is bound, so the service answers requests from this
            // machine alone.
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("ready " + port);

            // Requests are handled one at a time on this thread, and the loop never ends. The next
            // GetContext waits until the previous response is closed.
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                var headers = new List<string>();
                foreach (string name in context.Request.Headers)
                {
                    headers.Add(name);
                    headers.Add(context.Request.Headers[name]);
                }
                var body = new MemoryStream();
                // The whole body is read here so the worker request can hand it to ASP.NET as
                // already preloaded.
                context.Request.InputStream.CopyTo(body);

                int status;
                string contentType;
                // The query loses its leading question mark, because SimpleWorkerRequest takes the
                // query without it.
                byte[] answer = application.Process(context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.Url.Query.TrimStart('?'),
                    headers.ToArray(), body.ToArray(), out status, out contentType);
                context.Response.StatusCode = status;
                // When the page sets no content type, the listener's default is kept.
                if (contentType != null) context.Response.ContentType = contentType;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }
    }

    /// <summary>The application's side, in the domain ASP.NET makes for the web folder.</summary>
    public class Application : MarshalByRefObject
    {
        /// <summary>
        /// ProcessRequest may finish the request on another thread. This call therefore blocks on
        /// Done, which EndOfRequest sets, before it reads the status, type and answer.
        /// </summary>
        public byte[] Process(string method, string path, string query, string[] headers, byte[] body, out int status, out string contentType)
        {
            var request = new Request(path.TrimStart('/'), query, method, headers, body);
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne();
            status = request.Status;
            contentType = request.ContentType;
            return request.Answer.ToArray();
        }

        /// <summary>
        /// A null lease makes the remoting object live as long as its domain, so the proxy used by
        /// the loop in Main stays valid.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>One request as ASP.NET reads it: method, headers and the whole body; the answer kept.</summary>
    internal class Request : SimpleWorkerRequest
    {
        private readonly string method;
        private readonly byte[] body;
        /// <summary>
        /// Header names match without regard to case, and a repeated name keeps its last value.
        /// </summary>
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly ManualResetEvent Done = new ManualResetEvent(false);
        public readonly MemoryStream Answer = new MemoryStream();
        public int Status = 200;
        public string ContentType;

        public Request(string page, string query, string method, string[] headers, byte[] body)
            : base(page, query, TextWriter.Null)
        {
            this.method = method;
            this.body = body;
            // Pairs are read two at a time, so a trailing name with no value is skipped.
            for (int i = 0; i + 1 < headers.Length; i += 2)
                this.headers[headers[i]] = headers[i + 1];
        }

        public override string GetHttpVerbName() { return method; }

        /// <summary>
        /// ASP.NET asks for common headers by index, and the index is turned back into its name for
        /// the lookup.
        /// </summary>
        public override string GetKnownRequestHeader(int index)
        {
            string value;
            return headers.TryGetValue(GetKnownRequestHeaderName(index), out value) ? value : null;
        }

        public override string GetUnknownRequestHeader(string name)
        {
            string value;
            return headers.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// Only headers without a known index are listed here, so known headers are not reported
        /// twice.
        /// </summary>
        public override string[][] GetUnknownRequestHeaders()
        {
            var unknown = new List<string[]>();
            foreach (KeyValuePair<string, string> header in headers)
                if (GetKnownRequestHeaderIndex(header.Key) < 0) unknown.Add(new[] { header.Key, header.Value });
            return unknown.ToArray();
        }

        public override byte[] GetPreloadedEntityBody() { return body; }

        public override int GetPreloadedEntityBodyLength() { return body.Length; }

        /// <summary>
        /// The body is declared fully preloaded, so ASP.NET reads it from GetPreloadedEntityBody
        /// and ReadEntityBody has nothing further to return.
        /// </summary>
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }

        public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

        /// <summary>
        /// Only the status code is kept; the description is dropped.
        /// </summary>
        public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }

        /// <summary>
        /// Content-Type is the only response header kept; every other header the page sends is
        /// dropped.
        /// </summary>
        public override void SendKnownResponseHeader(int index, string value)
        {
            if (index == HeaderContentType) ContentType = value;
        }

        /// <summary>
        /// Chunks are appended in order, so a response that is flushed several times arrives whole.
        /// </summary>
        public override void SendResponseFromMemory(byte[] data, int length) { Answer.Write(data, 0, length); }

        /// <summary>
        /// This releases the thread waiting in Process.
        /// </summary>
        public override void EndOfRequest() { Done.Set(); }
    }
}
