// Stand-in for the BOS portal (the server of PrireTiaAPI's TaxisSite / Talterix.BosConnector),
// which can't be had. Usage: BosPortal <port> [folder of versions]. Listens on
// http://127.0.0.1:<port>/ and prints "ready <port>"; after each request it prints one line:
// "<query or action> <register> <state>".
//
// A cash register is known by the user name of its Basic Authorization header (TaxisSite sends
// the register key). Requests:
//  - BOS-Action "setdata", POST of JSON {"Query","Values"}: answered with JSON
//    {"QID","StateCode","Message","Values"}; the query token is told by the table below.
//  - any other BOS-Action with a body (BinaryUpload): the body is kept as the file named by the
//    value of the URL parameter; GET (BinaryDownload): that file, its name in the header
//    "content: attachment; filename=...", 404 when the portal holds none.
// What it holds: the authentication-data record of each register (the values of its last PutAU
// and the count of its uploads), the files (uploaded ones, and the versions read from the folder
// at the start), and the watchdog reports of each register.
// Every licence query is refused with HTTP 401, which the client reads as state -401 (expired
// licence). The query names are the client's tokens as they come on the wire (DefsAPI's names,
// and the hidden string id that InfoOLicencii_v3 sends); they are matched as opaque names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace BosPortal
{
    internal enum PortalAction { Licence, PutAu, GetAu, VersionInfo, WatchDog }

    internal class SetDataRequest
    {
        public string Query { get; set; }
        public Dictionary<string, string> Values { get; set; }
    }

    internal class SetDataResponse
    {
        public int QID { get; set; }
        public int StateCode { get; set; }
        public string Message { get; set; }
        public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>();
    }

    internal static class Program
    {
        // Query token -> action, read from TaxisSite: which method sends which query.
        private static readonly Dictionary<string, PortalAction> Queries = new Dictionary<string, PortalAction>
        {
            { "797359435", PortalAction.Licence },     // InfoOLicencii_v3 (InfoOLicencii_v2)
            { "RequestInfoLic", PortalAction.Licence }, // InfoOLicencii_v1 (InfoOLicencii)
            { "Licencia", PortalAction.Licence },       // DajLicencnyKluc (licence key, activation)
            { "UpgradeDrv", PortalAction.Licence },     // SendLicenseValues
            { "HeadSend", PortalAction.Licence },       // SendLicenseUpdate (licence moved to a new CHDU)
            { "PutAU", PortalAction.PutAu },            // PoznacAU
            { "FindNewWebAppF", PortalAction.GetAu },   // DownloadAU
            { "CheckWsDll", PortalAction.VersionInfo }, // InfoOVerzii
            { "WatchDog", PortalAction.WatchDog },      // SendWatchDogReport, CustomUrl
            { "WatchDogTax", PortalAction.WatchDog },   // SendWatchDogReport, portal
        };

        private static readonly Dictionary<string, Dictionary<string, string>> authData = new Dictionary<string, Dictionary<string, string>>();
        private static readonly Dictionary<string, int> authUploads = new Dictionary<string, int>();
        private static readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        private static readonly Dictionary<string, List<Dictionary<string, string>>> reports = new Dictionary<string, List<Dictionary<string, string>>>();
        private static int qid;

        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: BosPortal <port> [folder of versions]");
                return 2;
            }
            if (args.Length > 1)
                foreach (string f in Directory.GetFiles(args[1]))
                    files[Path.GetFileName(f)] = File.ReadAllBytes(f);

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("ready " + args[0]);
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                string line;
                try
                {
                    line = Handle(ctx);
                }
                catch (Exception e)
                {
                    line = "error " + e.Message;
                    ctx.Response.StatusCode = 500;
                }
                ctx.Response.Close();
                Console.WriteLine(line);
            }
        }

        private static string Register(HttpListenerRequest req)
        {
            string auth = req.Headers["Authorization"];
            if (auth == null || !auth.StartsWith("Basic "))
                return string.Empty;
            string pair = Encoding.ASCII.GetString(Convert.FromBase64String(auth.Substring(6)));
            int colon = pair.IndexOf(':');
            return colon < 0 ? pair : pair.Substring(0, colon);
        }

        private static string Handle(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            string action = req.Headers["BOS-Action"] ?? string.Empty;
            string register = Register(req);
            byte[] body;
            using (var ms = new MemoryStream())
            {
                req.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }

            if (action == "setdata")
                return SetData(ctx, register, JsonConvert.DeserializeObject<SetDataRequest>(Encoding.UTF8.GetString(body)));

            // Binary transfers: the file is named by the value of the (single) URL parameter.
            string query = req.Url.Query.TrimStart('?');
            string name = Uri.UnescapeDataString(query.Substring(query.IndexOf('=') + 1));
            if (req.HttpMethod == "POST")
            {
                files[name] = body;
                return action + " " + register + " stored " + name + " " + body.Length;
            }
            byte[] data;
            if (!files.TryGetValue(name, out data))
            {
                ctx.Response.StatusCode = 404;
                return action + " " + register + " 404 " + name;
            }
            ctx.Response.Headers["content"] = "attachment; filename=\"" + name + "\"";
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            return action + " " + register + " sent " + name + " " + data.Length;
        }

        private static string SetData(HttpListenerContext ctx, string register, SetDataRequest req)
        {
            var res = new SetDataResponse { QID = ++qid };
            Dictionary<string, string> values = req.Values ?? new Dictionary<string, string>();
            PortalAction act;
            if (req.Query == null || !Queries.TryGetValue(req.Query, out act))
            {
                res.StateCode = 400;
                res.Message = "Neznámy dotaz.";
                return Answer(ctx, 400, res, req.Query, register);
            }
            switch (act)
            {
                case PortalAction.Licence:
                    res.StateCode = -401;
                    res.Message = "Licencia vypršala.";
                    return Answer(ctx, 401, res, req.Query, register);
                case PortalAction.PutAu:
                    if (register.Length == 0)
                        return Refuse(ctx, res, req.Query, register, "Pokladnica nie je prihlásená.");
                    authData[register] = new Dictionary<string, string>(values);
                    authUploads[register] = (authUploads.ContainsKey(register) ? authUploads[register] : 0) + 1;
                    res.Values["pocet"] = authUploads[register].ToString();
                    break;
                case PortalAction.GetAu:
                    Dictionary<string, string> au;
                    if (!authData.TryGetValue(register, out au))
                        return Refuse(ctx, res, req.Query, register, "Pre pokladnicu nie sú uložené autentifikačné údaje.");
                    res.Values = new Dictionary<string, string>(au);
                    res.Values["pocet"] = authUploads[register].ToString();
                    break;
                case PortalAction.VersionInfo:
                    List<string> versions = files.Keys.Where(k => TryVersion(k) != null).OrderBy(k => TryVersion(k)).ToList();
                    if (versions.Count == 0)
                        return Refuse(ctx, res, req.Query, register, "Portál nemá žiadne verzie.");
                    res.Values["minVerzia"] = versions.First();
                    res.Values["aktualnaVerzia"] = versions.Last();
                    break;
                case PortalAction.WatchDog:
                    if (!reports.ContainsKey(register))
                        reports[register] = new List<Dictionary<string, string>>();
                    reports[register].Add(values);
                    res.Values["pocet"] = reports[register].Count.ToString();
                    break;
            }
            return Answer(ctx, 200, res, req.Query, register);
        }

        private static Version TryVersion(string text)
        {
            Version v;
            return Version.TryParse(text, out v) ? v : null;
        }

        /// <summary>A request the portal can't serve from what it holds: state 404 with its reason.</summary>
        private static string Refuse(HttpListenerContext ctx, SetDataResponse res, string query, string register, string message)
        {
            res.StateCode = 404;
            res.Message = message;
            return Answer(ctx, 200, res, query, register);
        }

        private static string Answer(HttpListenerContext ctx, int httpStatus, SetDataResponse res, string query, string register)
        {
            byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(res));
            ctx.Response.StatusCode = httpStatus;
            ctx.Response.ContentType = "application/json";
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            return query + " " + register + " " + res.StateCode;
        }
    }
}
