// Stand-in for the print server that PrireTiaAPI asks before it prints (POST <Url>/checkprinter
// with JSON {"id": printer}), which can't be had. Usage: PrintServer <port> <printer>...
// Listens on http://127.0.0.1:<port>/ and prints "ready <port>". The printers named on the command
// line are attached; each answer is JSON {"code","isReady","message"}: ready for an attached
// printer, code 404 for one the server doesn't have. "POST /detach" with {"id"} takes a printer
// off (as when it is switched off). After each request it prints "<id> <code>".
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace PrintServer
{
    internal class PrinterPars
    {
        public string id { get; set; }
    }

    internal static class Program
    {
        private static int Main(string[] args)
        {
            var printers = new HashSet<string>(args, StringComparer.Ordinal);
            printers.Remove(args[0]);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("ready " + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                string id = JsonConvert.DeserializeObject<PrinterPars>(body)?.id ?? string.Empty;
                if (context.Request.Url.AbsolutePath.EndsWith("/detach"))
                    printers.Remove(id);
                bool ready = printers.Contains(id);
                int code = ready ? 0 : 404;
                string answer = JsonConvert.SerializeObject(new { code, isReady = ready, message = ready ? "Printer " + id + " is ready." : "No printer " + id + "." });
                byte[] data = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
                Console.WriteLine(id + " " + code);
            }
        }
    }
}
