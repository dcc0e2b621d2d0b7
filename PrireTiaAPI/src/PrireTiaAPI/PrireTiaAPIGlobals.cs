namespace PrireTiaAPI
{
    /// <summary>
    /// Names of the application settings read by PrireTiaAPICore, and the paths of the REST pages.
    /// </summary>
    public static class PrireTiaAPIGlobals
    {
        public const string ConstDKP = "DKP";
        public const string ConstDIC = "DIC";
        public const string ConstHeslo = "Heslo";
        public const string ConstNazovEKasy = "NazovEKasy";
        public const string ConstIdEKasy = "IdEKasy";
        public const string ConstPrintTemplatesPath = "PrintTemplatesPath";
        public const string ConstPort = "Port";
        public const string ConstZalohaPath = "ZalohaPath";
        public const string ConstTraceFile = "TraceFile";
        public const string ConsTraceLevel = "TraceLevel";
        public const string ConstAutoLoginOfflineDocuments = "AutoLoginOfflineDocuments";
        public const string ConstKontrolovatHodnotyPlatidiel = "KontrolovatHodnotyPlatidiel";
        public const string ConstWatchDogMode = "WatchDogMode";
        public const string ConstWatchDogEvent = "WatchDogEvent";
        public const string ConstWatchDogTimer = "WatchDogTimer";
        public const string ConstWatchDogSvcUrl = "WatchDogSvcUrl";
        public const string ConstWatchDogSvcLogin = "WatchDogSvcLogin";
        public const string ConstWatchDogSvcPassword = "WatchDogSvcPassword";
        public const string ConstDisplaypPortDefaultUrl = "DisplayPortDefaultUrl";
        public const string ConstAutoConnectChduMode = "AutoConnectChduMode";
        public const string ConstRepairChduMode = "RepairChduMode";
        public const string ConstCheckExecutingCommand = "CheckExecutingCommand";
        public const string ConstFsServiceTimeout = "FsServiceTimeout";
        public const string ConstCheckAU = "CheckAU";

        public const string DefaultPrintTemplatesPath = "~/bin/Templates";
        public const string DefaultChduConfigFile = "~/App_Data/Chdu.config";

        // The module compares these with the lower-cased request path; the pages' own paths must
        // not hold RestUrl, or the module would route (or refuse) them as REST addresses.
        public const string RestUrl = "/rest";
        public const string ResetActionUrlHelp = "help";
        public const string SiteHelp = "~/Help.aspx";
        public const string SiteProcessorRestApi = "~/Processor.aspx?action=";
        public const string SiteRestConfiguration = "~/Configuration.aspx";

        // REST actions of the parameter classes (the API's method names, as PostRestRequest sends them).
        public const string RestActionInfo = "GetDokladInfo";
        public const string RestActionPrintCopy = "KopiaDokladu";
        public const string RestActionOdosliNeododslane = "OdosliNeodoslane";
    }
}
