using System;
using System.IO;
using System.Net;
using System.Text;

namespace PrireTiaAPI
{
    /// <summary>What is sent to the customer display.</summary>
    public class DisplayPortPrintParams
    {
    }

    /// <summary>
    /// The customer display, reached over HTTP: the data go as JSON in a POST to its address.
    /// </summary>
    public static class DisplayPort
    {
        private static string defaultPortUrl;

        public static void SetDefaultPortUrl(string url)
        {
            defaultPortUrl = url;
        }

        public static void SendData(DisplayPortPrintParams data)
        {
            if (string.IsNullOrEmpty(defaultPortUrl))
                throw new PrireTiaAPIException("Nie je nastavená adresa displeja.");
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(defaultPortUrl);
            byte[] body = Encoding.UTF8.GetBytes(JsonHelper.Serialize(data));
            request.Method = "POST";
            request.ContentType = "application/json";
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            using (WebResponse response = request.GetResponse())
            {
            }
        }
    }
}
