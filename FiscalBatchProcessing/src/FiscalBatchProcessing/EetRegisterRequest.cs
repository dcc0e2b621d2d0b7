using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using FiscalPrinter;

namespace FiscalBatchProcessing
{
    /// <summary>
    /// One sale's EET message (schema v3): its data, its control codes and the signed SOAP request.
    /// PKP is the RSA-SHA256 signature of "dic_popl|id_provoz|id_pokl|porad_cis|dat_trzby|celk_trzba"
    /// made with the taxpayer's certificate, which is looked up by its serial number in the user's
    /// personal store; BKP is the SHA-1 of the PKP bytes. The SOAP request is filled from the
    /// SignatureResources templates: the body is digested, the SignedInfo signed.
    /// </summary>
    public class EetRegisterRequest
    {
        /// <summary>
        /// When set (for example "http://127.0.0.1:8080"), requests go to this scheme, host and port
        /// with the path of the URL sendRequest gets; when empty, to that URL itself.
        /// </summary>
        internal static string ServerAddress = string.Empty;

        private Overeni m_overeni;
        private Rezim m_rezim;
        private PrvniZaslani m_prvni_zaslani;
        private string m_dic_popl;
        private string m_id_provoz;
        private string m_id_pokl;
        private string m_serial_number;
        private string m_porad_cis;
        private DateTime m_dat_trzby;
        private double m_celk_trzba;
        private double? m_zakl_nepodl_dph;
        private double? m_zakl_dan1;
        private double? m_dan1;
        private double? m_zakl_dan2;
        private double? m_dan2;
        private double? m_zakl_dan3;
        private double? m_dan3;
        private double? m_urceno_cerp_zuct;
        private double? m_cerp_zuct;

        private X509Certificate2 m_certificate;
        private byte[] m_pkp;

        private EetRegisterRequest()
        {
        }

        public static Builder builder()
        {
            return new Builder();
        }

        /// <summary>
        /// Sets the fields one by one; build() finds the certificate and computes the PKP.
        /// </summary>
        public class Builder
        {
            private readonly EetRegisterRequest r = new EetRegisterRequest();

            public Builder overeni(Overeni value) { r.m_overeni = value; return this; }
            public Builder rezim(Rezim value) { r.m_rezim = value; return this; }
            public Builder prvni_zaslani(PrvniZaslani value) { r.m_prvni_zaslani = value; return this; }
            public Builder dic_popl(string value) { r.m_dic_popl = value; return this; }
            public Builder id_provoz(string value) { r.m_id_provoz = value; return this; }
            public Builder id_pokl(string value) { r.m_id_pokl = value; return this; }
            public Builder serial_number(string value) { r.m_serial_number = value; return this; }
            public Builder porad_cis(string value) { r.m_porad_cis = value; return this; }
            public Builder dat_trzby(DateTime value) { r.m_dat_trzby = value; return this; }
            public Builder celk_trzba(double value) { r.m_celk_trzba = value; return this; }
            public Builder zakl_nepodl_dph(double value) { r.m_zakl_nepodl_dph = value; return this; }
            public Builder zakl_dan1(double value) { r.m_zakl_dan1 = value; return this; }
            public Builder dan1(double value) { r.m_dan1 = value; return this; }
            public Builder zakl_dan2(double value) { r.m_zakl_dan2 = value; return this; }
            public Builder dan2(double value) { r.m_dan2 = value; return this; }
            public Builder zakl_dan3(double value) { r.m_zakl_dan3 = value; return this; }
            public Builder dan3(double value) { r.m_dan3 = value; return this; }
            public Builder urceno_cerp_zuct(double value) { r.m_urceno_cerp_zuct = value; return this; }
            public Builder cerp_zuct(double value) { r.m_cerp_zuct = value; return this; }

            /// <summary>
            /// Throws when the store holds no certificate with the serial number, or one without
            /// its private key.
            /// </summary>
            public EetRegisterRequest build()
            {
                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                try
                {
                    X509Certificate2Collection found = store.Certificates.Find(X509FindType.FindBySerialNumber, r.m_serial_number, false);
                    if (found.Count == 0)
                    {
                        throw new ApplicationException("Certificate with serial number '" + r.m_serial_number + "' not found");
                    }
                    r.m_certificate = found[0];
                }
                finally
                {
                    store.Close();
                }
                r.m_pkp = r.Sign(Encoding.UTF8.GetBytes(r.PkpPlainText()));
                return r;
            }
        }

        /// <summary>
        /// The BKP: SHA-1 of the PKP bytes, 40 upper-case hex digits in 5 groups of 8.
        /// </summary>
        public string formatBkp()
        {
            if (m_pkp == null)
            {
                return null;
            }
            string hex;
            using (SHA1 sha1 = SHA1.Create())
            {
                hex = string.Concat(sha1.ComputeHash(m_pkp).Select(b => b.ToString("X2")));
            }
            return string.Join("-", Enumerable.Range(0, 5).Select(i => hex.Substring(i * 8, 8)));
        }

        /// <summary>
        /// The PKP in base64.
        /// </summary>
        public string formatPkp()
        {
            return m_pkp == null ? null : Convert.ToBase64String(m_pkp);
        }

        public string generateSoapRequest()
        {
            var fields = new Dictionary<string, string>
            {
                { "uuid_zpravy", Guid.NewGuid().ToString() },
                { "dat_odesl", FormatDate(DateTime.Now) },
                { "prvni_zaslani", m_prvni_zaslani == PrvniZaslani.PRVNI ? "true" : "false" },
                { "overeni", m_overeni == Overeni.OVEROVACI ? "true" : "false" },
                { "data", DataAttributes() },
                { "pkp", formatPkp() },
                { "bkp", formatBkp() }
            };
            string body = Fill(SignatureResources.DigestTemplateBinary, fields);
            using (SHA256 sha256 = SHA256.Create())
            {
                fields["digest"] = Convert.ToBase64String(sha256.ComputeHash(Encoding.UTF8.GetBytes(body)));
            }
            string signedInfo = Fill(SignatureResources.SignatureTemplateBinary, fields);
            fields["signed_info"] = signedInfo;
            fields["signature"] = Convert.ToBase64String(Sign(Encoding.UTF8.GetBytes(signedInfo)));
            fields["certificate"] = Convert.ToBase64String(m_certificate.RawData);
            fields["body"] = body;
            return Fill(SignatureResources.TemplateBinary, fields);
        }

        /// <summary>
        /// Posts the request over TLS 1.2 and returns the answer, or null when it is empty. A
        /// connection that fails or times out throws.
        /// </summary>
        public string sendRequest(string request, string url, int timeout, out string securityProtocol)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            securityProtocol = ServicePointManager.SecurityProtocol.ToString();

            Uri uri = new Uri(url);
            if (!string.IsNullOrEmpty(ServerAddress))
            {
                uri = new Uri(new Uri(ServerAddress), uri.PathAndQuery);
            }
            HttpWebRequest web = (HttpWebRequest)WebRequest.Create(uri);
            web.Method = "POST";
            web.ContentType = "text/xml; charset=utf-8";
            web.Headers.Add("SOAPAction", "http://fs.mfcr.cz/eet/OdeslaniTrzby");
            web.Timeout = timeout;
            web.ReadWriteTimeout = timeout;
            byte[] data = Encoding.UTF8.GetBytes(request);
            web.ContentLength = data.Length;
            using (Stream stream = web.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            using (WebResponse response = web.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                string text = reader.ReadToEnd();
                return text.Length == 0 ? null : text;
            }
        }

        private string PkpPlainText()
        {
            return string.Join("|", m_dic_popl, m_id_provoz, m_id_pokl, m_porad_cis, FormatDate(m_dat_trzby), FormatAmount(m_celk_trzba));
        }

        private byte[] Sign(byte[] data)
        {
            RSA key = m_certificate.GetRSAPrivateKey();
            if (key == null)
            {
                throw new ApplicationException("Certificate with serial number '" + m_serial_number + "' has no private key");
            }
            return key.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }

        /// <summary>
        /// The Data element's attributes in the order canonical XML sorts them; the amounts not
        /// set are left out.
        /// </summary>
        private string DataAttributes()
        {
            var data = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "dic_popl", m_dic_popl },
                { "id_provoz", m_id_provoz },
                { "id_pokl", m_id_pokl },
                { "porad_cis", m_porad_cis },
                { "dat_trzby", FormatDate(m_dat_trzby) },
                { "celk_trzba", FormatAmount(m_celk_trzba) },
                { "rezim", m_rezim == Rezim.BEZNY ? "0" : "1" }
            };
            var amounts = new Dictionary<string, double?>
            {
                { "zakl_nepodl_dph", m_zakl_nepodl_dph }, { "zakl_dan1", m_zakl_dan1 }, { "dan1", m_dan1 },
                { "zakl_dan2", m_zakl_dan2 }, { "dan2", m_dan2 }, { "zakl_dan3", m_zakl_dan3 }, { "dan3", m_dan3 },
                { "urceno_cerp_zuct", m_urceno_cerp_zuct }, { "cerp_zuct", m_cerp_zuct }
            };
            foreach (var amount in amounts.Where(a => a.Value.HasValue))
            {
                data[amount.Key] = FormatAmount(amount.Value.Value);
            }
            return string.Join(" ", data.Select(d => d.Key + "=\"" + (d.Value ?? string.Empty).Replace("&", "&amp;").Replace("<", "&lt;").Replace("\"", "&quot;") + "\""));
        }

        private static string Fill(byte[] template, Dictionary<string, string> fields)
        {
            string text = Encoding.UTF8.GetString(template);
            foreach (var field in fields)
            {
                text = text.Replace("${" + field.Key + "}", field.Value);
            }
            return text;
        }

        /// <summary>
        /// ISO 8601 to the second with the local offset, e.g. 2016-08-05T00:30:12+02:00.
        /// </summary>
        private static string FormatDate(DateTime date)
        {
            return date.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
        }

        private static string FormatAmount(double amount)
        {
            return amount.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
