using System.Configuration;
using PrireTia.CHDU;

namespace PrireTiaAPI
{
    /// <summary>
    /// The CHDU's settings as the API takes them; PrireTiaAPISettings.BuildDriverSettings copies
    /// them into the engine's ChduDriverSettings. The port defaults to the application setting
    /// that the REST module reads it from (Port), for a caller that passes only DKP and Heslo.
    /// </summary>
    public class PrireTiaApiChduSettings
    {
        public string ConfigFile { get; set; }
        public string PortName { get; set; } = ConfigurationManager.AppSettings[PrireTiaAPIGlobals.ConstPort];
        public int PortReadTimeout { get; set; }
        public int PortReadMode { get; set; }
        public string BackupPath { get; set; }
        public bool CreateBackupFiles { get; set; }
        public bool CreateRestoreFile { get; set; }
        public int BlockWarning { get; set; }
        public EAutoConnectChduMode AutoConnect { get; set; }
        public ERepairChduMode RepairChduMode { get; set; }
        public bool CheckExecutingCommand { get; set; }
        public int CheckConnectionMode { get; set; }
        public string ReconnectConnectionCommand { get; set; }
        public int ReconnectConnectionCommandTimeout { get; set; }
        public int ReconnectConnectionCommandSleep { get; set; }
    }

    /// <summary>The print server that answers whether a printer is ready (POST {Url}/checkprinter).</summary>
    public class PrireTiaPrintServerSettings
    {
        public string Url { get; set; }
        public int Timeout { get; set; }
    }

    /// <summary>The request of the print server's check.</summary>
    public class PrinterPars
    {
        public string id { get; set; }
    }

    /// <summary>The print server's answer.</summary>
    public class PrinterStatus
    {
        public int code { get; set; }
        public bool isReady { get; set; }
        public string message { get; set; }
    }
}
