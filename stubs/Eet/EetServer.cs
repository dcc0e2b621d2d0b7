// Stand-in for the EET server, the SOAP service of the Czech sales registration (EETServiceSOAP v3),
// which can't be had here: a small HTTP process on loopback, `mono EetServer.exe <port>`, that the
// tests start and the program reaches through its EET_Server setting. It takes the registrations
// that SalesRegistrationClient sends: checks the message's structure (code 3), the DIČ (code 6) and
// that the BKP is the SHA-1 of the PKP (code 5), answers a message in verification mode with code
// 0, and any other with a FIK built from the PKP. It keeps the FIK of each BKP it registered, so a
// repeated sending of one sale gets its first FIK back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace EetServer
{
    internal static class Program
    {
        private const string Schema = "http://fs.mfcr.cz/eet/schema/v3";

        private static readonly Dictionary<string, string> registered = new Dictionary<string, string>();

        private static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("listening " + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string request;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    request = reader.ReadToEnd();
                }
                byte[] answer = Encoding.UTF8.GetBytes(Answer(request));
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = answer.Length;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        private static string Answer(string request)
        {
            string uuid = string.Empty;
            try
            {
                var xml = new XmlDocument();
                xml.LoadXml(request);
                var ns = new XmlNamespaceManager(xml.NameTable);
                ns.AddNamespace("eet", Schema);
                XmlElement header = (XmlElement)xml.SelectSingleNode("//eet:Trzba/eet:Hlavicka", ns);
                XmlElement data = (XmlElement)xml.SelectSingleNode("//eet:Trzba/eet:Data", ns);
                XmlNode pkp = xml.SelectSingleNode("//eet:Trzba/eet:KontrolniKody/eet:pkp", ns);
                XmlNode bkp = xml.SelectSingleNode("//eet:Trzba/eet:KontrolniKody/eet:bkp", ns);
                if (header == null || data == null || pkp == null || bkp == null)
                {
                    return Error(uuid, 3, "XML zprava nevyhovela kontrole XML schematu");
                }
                uuid = header.GetAttribute("uuid_zpravy");
                if (!Regex.IsMatch(data.GetAttribute("dic_popl"), "^CZ[0-9]{8,10}$"))
                {
                    return Error(uuid, 6, "DIC poplatnika ma chybnou strukturu");
                }
                byte[] pkpBytes = Convert.FromBase64String(pkp.InnerText);
                string hex;
                using (SHA1 sha1 = SHA1.Create())
                {
                    hex = string.Concat(sha1.ComputeHash(pkpBytes).Select(b => b.ToString("X2")));
                }
                if (bkp.InnerText != string.Join("-", Enumerable.Range(0, 5).Select(i => hex.Substring(i * 8, 8))))
                {
                    return Error(uuid, 5, "Neplatny kontrolni bezpecnostni kod poplatnika (BKP)");
                }
                if (header.GetAttribute("overeni") == "true")
                {
                    return Error(uuid, 0, "Datova zprava evidovane trzby v overovacim modu byla zpracovana");
                }
                string fik;
                if (!registered.TryGetValue(bkp.InnerText, out fik))
                {
                    using (SHA256 sha256 = SHA256.Create())
                    {
                        string h = string.Concat(sha256.ComputeHash(pkpBytes).Select(b => b.ToString("x2")));
                        fik = h.Substring(0, 8) + "-" + h.Substring(8, 4) + "-" + h.Substring(12, 4) + "-" + h.Substring(16, 4) + "-" + h.Substring(20, 12) + "-" + h.Substring(32, 2);
                    }
                    registered[bkp.InnerText] = fik;
                }
                Console.WriteLine("registered " + data.GetAttribute("porad_cis") + " " + fik);
                return Envelope("<eet:Hlavicka uuid_zpravy=\"" + uuid + "\" bkp=\"" + bkp.InnerText + "\" dat_prij=\"" + Now() + "\"/><eet:Potvrzeni fik=\"" + fik + "\"/>");
            }
            catch (Exception ex) when (ex is XmlException || ex is FormatException)
            {
                return Error(uuid, 3, "XML zprava nevyhovela kontrole XML schematu");
            }
        }

        private static string Error(string uuid, int code, string text)
        {
            Console.WriteLine("refused " + code);
            return Envelope("<eet:Hlavicka uuid_zpravy=\"" + uuid + "\" dat_odmit=\"" + Now() + "\"/><eet:Chyba kod=\"" + code + "\">" + text + "</eet:Chyba>");
        }

        private static string Envelope(string answer)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body><eet:Odpoved xmlns:eet=\"" + Schema + "\">" + answer + "</eet:Odpoved></soapenv:Body></soapenv:Envelope>";
        }

        private static string Now()
        {
            return DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz");
        }
    }
}
