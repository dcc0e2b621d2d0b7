using System;
using System.Configuration;

namespace PrireTiaAPI
{
    /// <summary>
    /// Constants of the portal (BOS) client: its address, query names and value names.
    /// </summary>
    internal static class DefsAPI
    {
        /// <summary>Application setting that points the portal client at another address (a run points it at 127.0.0.1).</summary>
        public const string PORTAL_URL_SETTING = "PrireTiaAPI.PortalUrl";

        /// <summary>The portal's address, unless the application setting names another.</summary>
        public static string CHDU_TAX_WEBSERVICE_URL
        {
            get { return ConfigurationSettings.AppSettings[PORTAL_URL_SETTING] ?? "https://bos.example.sk/BosRequest.aspx"; }
        }

        public const string APP_VERSION = PrireTia.WebClient.MessageConstants.PPEKK_VERSION;
        public const string OBSAH_BID_APP_NAME = "PRIRETIAAPI";
        public const string SETTUP_NULL = "Nebol zadaný stav.";
        public const string MSG_DOSLA_LICENCIA = "Platnosť licencie vypršala.";

        // Query names (BosSetDataRequest.Query, BOS-Action of binary transfers).
        public const string BOS_COMMAND_CHECK_WS_DLL = "CheckWsDll";
        public const string BOS_COMMAND_DOWNLOAD_WS_DLL = "DownloadWsDll";
        public const string BOS_COMMAND_FIND_NEW_WEB_APPF = "FindNewWebAppF";
        public const string BOS_COMMAND_HEAD_SEND = "HeadSend";
        public const string BOS_COMMAND_LICENCIA = "Licencia";
        public const string BOS_COMMAND_NAHRAJ_DOKLADY = "NahrajDoklady";
        public const string BOS_COMMAND_PUT_AU = "PutAU";
        public const string BOS_COMMAND_REQUEST_INFO_LIC = "RequestInfoLic";
        public const string BOS_COMMAND_UPGRADE_DRV = "UpgradeDrv";
        public const string BOS_COMMAND_WATCH_DOG = "WatchDog";
        public const string BOS_COMMAND_WATCH_DOG_TAX = "WatchDogTax";

        // URL parameters of binary transfers (the value follows, URL-encoded by the caller).
        public const string DOWNLOAD_WS_DLL_FORMAT = "verzia=";
        public const string NAHRAJ_DOKLADY_FORMAT = "pozn=";

        // Value names of requests.
        public const string OBSAH_AU_EXPIRATION = "auExpiracia";
        public const string OBSAH_BRID = "brid";
        public const string OBSAH_DIC = "dic";
        public const string OBSAH_DKP = "dkp";
        public const string OBSAH_DRV_VERSION = "drvVerzia";
        public const string OBSAH_IDDEV = "iddev";
        public const string OBSAH_IU_DATA = "iuData";
        public const string OBSAH_PASOK = "pasok";
        public const string OBSAH_VERZIA_WS_DLL = "verziaWsDll";
    }
}
