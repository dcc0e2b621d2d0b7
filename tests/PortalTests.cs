using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using PrireTia;
using PrireTiaAPI;
using PrireTiaAPI.Common;
using Talterix;
using Xunit;

namespace Tests
{
    /// <summary>
    /// PrireTiaAPI's portal client (TaxisSite over Talterix.BosConnector) against the portal's
    /// stand-in (stubs/BosPortal), and NetworkTime against the time server's stand-in
    /// (stubs/TimeServer), both on loopback through the application settings.
    /// </summary>
    public class PortalTests : IDisposable
    {
        private readonly Process portal;
        private readonly Process timeServer;

        /// <summary>The stand-ins listen where the tests' configuration (App.config) points PrireTiaAPI.</summary>
        public PortalTests()
        {
            int portalPort = new Uri(ConfigurationSettings.AppSettings[DefsAPI.PORTAL_URL_SETTING]).Port;
            string timePort = ConfigurationSettings.AppSettings[NetworkTime.TIME_SERVER_PORT_SETTING];
            portal = Start("mono", "\"" + Path.Combine(TestSupport.OutputDir, "BosPortal.exe") + "\" " + portalPort);
            timeServer = Start(Path.Combine(TestSupport.OutputDir, "timeserver"), timePort);
        }

        public void Dispose()
        {
            foreach (Process p in new[] { portal, timeServer })
                if (!p.HasExited) p.Kill();
        }

        private static Process Start(string file, string arguments)
        {
            Process p = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.StartsWith("ready ", p.StandardOutput.ReadLine());
            return p;
        }

        /// <summary>The authentication data's expiry that SetAuthData notes on the portal (PoznacAU) comes back with DownloadAU, for that register only.</summary>
        [Fact]
        public void AuthDataNotedOnThePortalAreReadBack()
        {
            DateTime expiry = new DateTime(2027, 3, 31, 12, 0, 0);
            Assert.Equal(0, TaxisSite.PoznacAU("88812345678900001", "CHDU-0042", expiry).StateCode);

            BosConnector.BosSetDataResponse au = TaxisSite.DownloadAU("88812345678900001", "CHDU-0042", "1.0");
            var sent = new BosConnector.BosDataRequestValues();
            sent.Add(DefsAPI.OBSAH_AU_EXPIRATION, expiry);
            Assert.Equal(sent[DefsAPI.OBSAH_AU_EXPIRATION], au.GetValue(DefsAPI.OBSAH_AU_EXPIRATION));

            PrireTiaSvcException other = Assert.Throws<PrireTiaSvcException>(() => TaxisSite.DownloadAU("88812345678900002", "CHDU-0043", "1.0"));
            Assert.StartsWith("404 ", other.Message);
        }

        /// <summary>The portal refuses every licence query: Init's query reports the expired licence, the licence key query its -401.</summary>
        [Fact]
        public void LicenceQueriesAreRefusedAsExpired()
        {
            PrireTiaSvcException info = Assert.Throws<PrireTiaSvcException>(() => TaxisSite.InfoOLicencii_v2("88812345678900001", "CHDU-0042", "88812345678900001", "1.0"));
            Assert.Equal(DefsAPI.MSG_DOSLA_LICENCIA, info.Message);

            PrireTiaSvcException key = Assert.Throws<PrireTiaSvcException>(() => TaxisSite.DajLicencnyKluc("88812345678900001", "CHDU-0042", "2020123456", "88812345678900001", string.Empty, "1.0"));
            Assert.StartsWith("-401 ", key.Message);
        }

        [Fact]
        public void NetworkTimeComesFromTheTimeServer()
        {
            DateTime time = NetworkTime.GetNetworkTime();
            Assert.NotEqual(DateTime.MinValue, time);
            Assert.InRange((time - DateTime.Now).TotalSeconds, -5, 5);

            timeServer.Kill();
            timeServer.WaitForExit();
            Assert.Equal(DateTime.MinValue, NetworkTime.GetNetworkTime());
        }
    }
}
