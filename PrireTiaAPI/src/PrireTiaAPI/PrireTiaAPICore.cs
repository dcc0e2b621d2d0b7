/*
 * Builds one process-wide PrireTiaAPI instance from the application's appSettings and hands it
 * out. Both GetCurrentAPI overloads go through InitAPI, which works under a lock. It reads every
 * setting, checks the required ones, fills PrireTiaAPISettings and calls Init on the shared
 * instance. It does this only when the instance is not Ready or a reinitialisation is requested.
 * The last Init result is kept in a static field and returned to later callers without reading the
 * configuration again. Default paths are resolved with HttpContext.Current.Server.MapPath, so
 * initialisation has to run while an ASP.NET request is being handled.
 */
using System;
using System.Configuration;
using PrireTia;
using PrireTia.CHDU;
using System.Web;


namespace PrireTiaAPI
{
    public class PrireTiaAPICore
    {
        /// <summary>
        /// The single instance shared by all callers, which is also the lock object for InitAPI;
        /// its Ready flag decides whether InitAPI runs Init again.
        /// </summary>
        private static PrireTiaAPI _API = new PrireTiaAPI();
        /// <summary>
        /// Result of the most recent Init; it stays null until Init has run once, and it is handed
        /// back unchanged while the instance stays Ready.
        /// </summary>
        private static PrireTiaAPIInitResult _res = null;
        /// <summary>
        /// Passes the appSettings password value as heslo, so the argument adds nothing here.
        /// Returns null when the stored result is null or not OK, and exceptions thrown by InitAPI
        /// reach the caller.
        /// </summary>
        public static PrireTiaAPI GetCurrentAPI(Boolean reinitialize) 
        {
            PrireTiaAPIInitResult res = InitAPI(reinitialize, ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstHeslo]);
            if (res == null || !res.OK)
            {
                return null;
            }

            return _API;
        }

        /// <summary>
        /// Works like the other overload, but heslo is only a fallback: InitAPI uses it when
        /// appSettings has no password value.
        /// </summary>
        public static PrireTiaAPI GetCurrentAPI(Boolean reinitialize, String heslo)
        {
            PrireTiaAPIInitResult res = InitAPI(reinitialize, heslo);
            if (res == null || !res.OK)
            {
                return null;
            }

            return _API;
        }

        /// <summary>
        /// Returns its argument unchanged; InitAPI passes the resolved password through it before
        /// building the settings.
        /// </summary>
        private static String ReadHeslo(String heslo)
        {
            return heslo;
        }
       
        /// <summary>
        /// Everything runs inside lock(_API), so concurrent first calls are serialised, and a
        /// thread that waited sees Ready and skips Init. A missing DKP, DIC or password throws
        /// before any optional setting is read. A malformed number, boolean or enum value throws
        /// FormatException or ArgumentException from Convert or Enum.Parse, so bad configuration
        /// stops initialisation instead of falling back to a default.
        /// </summary>
        private static PrireTiaAPIInitResult InitAPI(Boolean reinitialize, String heslo) 
        {
            lock (_API)
            {
                if (!_API.Ready || reinitialize)
                {
                    

                    String dkp = ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstDKP];
                    String dic = ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstDIC];

                    // The e-cash register name and id fall back to the DKP value. They are read
                    // before DKP is validated, so when DKP is missing both are empty, but the DKP
                    // check below throws anyway.
                    String nec = ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstNazovEKasy];
                    if (String.IsNullOrEmpty(nec))
                    {
                        nec = dkp;
                    }

                    String iec = ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstIdEKasy];
                    if (String.IsNullOrEmpty(iec))
                    {
                        iec = dkp;
                    }


                    // The configured password takes precedence over the heslo argument, which is
                    // used only when the config entry is empty or missing.
                    String h = ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstHeslo];
                    if (String.IsNullOrEmpty(h))
                    {
                        h = heslo;
                    }

                    String printTemplatesPath = ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstPrintTemplatesPath];
                    if (String.IsNullOrEmpty(printTemplatesPath))
                    {
                        // MapPath needs a current HTTP request: outside one, HttpContext.Current
                        // is null and this line throws. The CHDU config path below is always
                        // resolved the same way, even when the templates path is configured.
                        printTemplatesPath = HttpContext.Current.Server.MapPath(PrireTiaAPIGlobals.DefaultPrintTemplatesPath); 
                    }

                    String chduConfigFile = HttpContext.Current.Server.MapPath(PrireTiaAPIGlobals.DefaultChduConfigFile);

                    // Required values are checked in this order: DKP, DIC, password. Only the
                    // password failure carries a specific error code, 5005.
                    if (String.IsNullOrEmpty(dkp))
                    {
                        throw new Exception("Nebola nacitana hodnota DKP z konfigu PrireTiaAPI.exe.config.\n Pouzijte hodnotu \"800017840\" pre testovacie ucely");
                    }

                    if (String.IsNullOrEmpty(dic))
                    {
                        throw new Exception("Nebola nacitana hodnota DIC z konfigu PrireTiaAPI.exe.config");
                    }

                    if (String.IsNullOrEmpty(h))
                    {
                        throw new PrireTiaAPIException(5005, "Nebola nacitana hodnota Hesla z konfigu PrireTiaAPI.exe.config");
                    }

                    String portName = ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstPort];
                    String backupPath = ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstZalohaPath];
                    // The trace file defaults to an empty string rather than null, and the trace
                    // level defaults to 0 when unset.
                    String traceFile = ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstTraceFile] ?? String.Empty;
                    Int32 traceLevel = 0;
                    if (!String.IsNullOrEmpty(ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConsTraceLevel]))
                    {
                        traceLevel = Convert.ToInt32(ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConsTraceLevel]);
                    }



                    // This flag and the next one default to true. Only an explicit value that
                    // Convert.ToBoolean accepts, such as "False" in any letter case, switches them
                    // off.
                    Boolean AutoLoginOfflineDocuments = true;
                    if (!String.IsNullOrEmpty(ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstAutoLoginOfflineDocuments])) 
                    {
                        AutoLoginOfflineDocuments = Convert.ToBoolean(ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstAutoLoginOfflineDocuments]);
                    }

                    Boolean KontrolovatHodnotyPlatidiel = true;
                    if (!String.IsNullOrEmpty(ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstKontrolovatHodnotyPlatidiel]))
                    {
                        KontrolovatHodnotyPlatidiel = Convert.ToBoolean(ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstKontrolovatHodnotyPlatidiel]);
                    }

                    // Stays null unless a watchdog URL or password is configured below.
                    PrireTiaAPIWatchDogSvcSettings wdSvcSettings = null;

                    PrireTiaAPIWatchDogMode wdMode = PrireTiaAPIWatchDogMode.None;
                    if (!String.IsNullOrEmpty(ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstWatchDogMode]))
                    {
                        wdMode = (PrireTiaAPIWatchDogMode)Enum.Parse(typeof(PrireTiaAPIWatchDogMode), ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstWatchDogMode]);
                    }

                    PrireTiaAPIWatchDogEvent wdEvent = PrireTiaAPIWatchDogEvent.Off;
                    if (!String.IsNullOrEmpty(ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstWatchDogEvent]))
                    {
                        wdEvent = (PrireTiaAPIWatchDogEvent)Enum.Parse(typeof(PrireTiaAPIWatchDogEvent), ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstWatchDogEvent]);
                    }

                    Int32 wdTimer = 0;
                    if (!String.IsNullOrEmpty(ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstWatchDogTimer]))
                    {
                        wdTimer = Convert.ToInt32(ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstWatchDogTimer]);
                    }

                    String wdUrl = ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstWatchDogSvcUrl];
                    String wdPassword = ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstWatchDogSvcPassword];
                    String wdLogin = ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstWatchDogSvcLogin];
                    
                    // A URL or a password alone forces CustomUrl mode and overrides any configured
                    // WatchDogMode; a login without either is ignored. Null parts become empty
                    // strings in the settings object.
                    if (!String.IsNullOrEmpty(wdUrl) || !String.IsNullOrEmpty(wdPassword))
                    {
                        wdMode = PrireTiaAPIWatchDogMode.CustomUrl;
                        wdSvcSettings = new PrireTiaAPIWatchDogSvcSettings { Url = wdUrl ?? String.Empty, Login = wdLogin ?? String.Empty, Password = wdPassword ?? String.Empty };
                    } 

                    // DisplayPort: set default Url for lib
                    DisplayPort.SetDefaultPortUrl(ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstDisplaypPortDefaultUrl]);

                    // The enum settings default to Disable, AllMessage and Expirating. Enum.Parse
                    // with this overload is case-sensitive and also accepts numeric strings.
                    EAutoConnectChduMode autoConnect = EAutoConnectChduMode.Disable;
                    if (!String.IsNullOrEmpty(ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstAutoConnectChduMode]))
                    {
                        autoConnect = (EAutoConnectChduMode)Enum.Parse(typeof(EAutoConnectChduMode), ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstAutoConnectChduMode]);
                    }

                    ERepairChduMode repairChduMode = ERepairChduMode.AllMessage;
                    if (!String.IsNullOrEmpty(ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstRepairChduMode]))
                    {
                        repairChduMode = (ERepairChduMode)Enum.Parse(typeof(ERepairChduMode), ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstRepairChduMode]);
                    }

                    Boolean checkExecutingCommand = true;
                    if (!String.IsNullOrEmpty(ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstCheckExecutingCommand]))
                    {
                        checkExecutingCommand = Convert.ToBoolean(ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstCheckExecutingCommand]);
                    }

                    // The FS service timeout has a floor of 2000: a configured "500" becomes 2000,
                    // "5000" stays 5000, and an unset value keeps the 2000 default.
                    Int32 fsServiceTimeout = 2000;
                    if (!String.IsNullOrEmpty(ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstFsServiceTimeout]))
                    {
                        fsServiceTimeout = Convert.ToInt32(ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstFsServiceTimeout]);
                        if (fsServiceTimeout < 2000)
                            fsServiceTimeout = 2000;
                    }

                    ETypeCheckAU tcau = ETypeCheckAU.Expirating;
                    if (!String.IsNullOrEmpty(ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstCheckAU]))
                    {
                        tcau = (ETypeCheckAU)Enum.Parse(typeof(ETypeCheckAU), ConfigurationSettings.AppSettings[PrireTiaAPIGlobals.ConstCheckAU]);
                    }



                    heslo = ReadHeslo(h);

                    // Backup files and the restore file are switched on together, and only when a
                    // backup path is configured. Each Init call, including a reinitialisation,
                    // overwrites _res.
                    _res = _API.Init(new PrireTiaAPISettings { 
                        DKP = dkp, 
                        Heslo = heslo, 
                        DIC = dic, 
                        PrintTemplatesPath = printTemplatesPath,
                        ChduSettings = new PrireTiaApiChduSettings { 
                             ConfigFile = chduConfigFile, 
                             PortName = portName, 
                             BackupPath = backupPath, 
                             CreateBackupFiles = !String.IsNullOrEmpty(backupPath),
                             CreateRestoreFile = !String.IsNullOrEmpty(backupPath),
                             AutoConnect = autoConnect,
                             CheckExecutingCommand = checkExecutingCommand,
                             RepairChduMode = repairChduMode
                        },
                        WatchDogMode = wdMode,
                        WatchDogSvcSettings = wdSvcSettings,
                        WatchDogEvent = wdEvent,
                        WatchDogTimer = wdTimer,
                        TraceFile = traceFile,
                        TraceLevel = traceLevel,
                        AutoLoginOfflineDocuments = AutoLoginOfflineDocuments,
                        NazovEKasy = nec,
                        IdEKasy = iec,
                        KontrolovatHodnotyPlatidiel = KontrolovatHodnotyPlatidiel,
                        FsServiceTimeout = fsServiceTimeout,
                        KontrolaAu = tcau

                    });
                    // A failed Init surfaces as an exception carrying the result message.
                    // GetCurrentAPI therefore returns null only when the instance is Ready but the
                    // stored result is null or not OK.
                    if (!_API.Ready)
                    {
                        throw new Exception(_res.Message);
                    }

                }
            }

            // Returned outside the lock; when no Init was needed, this is the result stored by an
            // earlier call.
            return _res;
        }


        
    }
}
