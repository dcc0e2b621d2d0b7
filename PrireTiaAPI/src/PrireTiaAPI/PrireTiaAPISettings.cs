using System;

namespace PrireTiaAPI {
    /// <summary>
    /// Nastavení konfigurace API
    /// </summary>
    public class PrireTiaAPISettings  {
        /// <summary>
        /// Vlastní časový interval Watch Dog timeru v ms
        /// </summary>
        internal int watchDogTimeout;
        /// <summary>
        /// Proměnná určující spouštění akcí na základě WatchDog modu
        /// </summary>
        internal PrireTiaAPIWatchDogEvent watchDogEvent = PrireTiaAPIWatchDogEvent.OnSendReceipt;

        /// <summary>
        /// Service call timeout in ms; the property setter refuses anything under 2000.
        /// </summary>
        private int fsServiceTimeout = 2000;

        /// <summary>
        /// DIC poplatníka
        /// </summary>
        private string dic;

        /// <summary>
        /// DKP poplatníka
        /// </summary>
        private string dkp;

        /// <summary>
        /// Heslo ku kľuč úložisku
        /// </summary>
        private string heslo;

        /// <summary>
        /// Cesta k šablonám
        /// </summary>
        private string printTemplatesPath;

        /// <summary>
        /// Identifikácia pokladnice pri zápise údajov
        /// </summary>		
        private string nazovEKasy;

        /// <summary>
        /// Identifikácia pokladnice pri zápise údajov
        /// </summary>		
        private string idEKasy;

        private string traceFile;

        private int traceLevel;

        /// <summary>
        /// Nastavenia služby
        /// </summary>
        private PrireTiaAPIRestSvcSettings serviceSettings;

        /// <summary>
        /// Nastavenie printserveru
        /// </summary>
        private PrireTiaPrintServerSettings printerSettings;

        /// <summary>
        /// Nastavenie pre ekasovú jednotku
        /// </summary>
        private PrireTiaApiChduSettings chduSettings;

        /// <summary>
        /// Nastavenie WatchDoga
        /// </summary>
        private PrireTiaAPIWatchDogMode watchDogMode;

        /// <summary>
        /// Nastavenie WatchDoga na cis služby
        /// </summary>
        private PrireTiaAPIWatchDogSvcSettings watchDogSvcSettings;

        /// <summary>
        /// Alias na povolenie, zakázanie autmatického odosielania dát offline pokladnice.
        /// </summary>
        private bool autoLoginOfflineDocuments;

        /// <summary>
        /// Max time dif from local CIS time
        /// </summary>
        private int maxTimeDifference;

        /// <summary>
        /// Flag určuje, či sa má kontrolovať horná a dolná hranica výšky platidla.
        /// </summary>
        private bool kontrolovatHodnotyPlatidiel;

        /// <summary>
        /// Typ dennej uzávierky
        /// </summary>
        private ETypeFinantialStatement typDennejUzavierky;

        /// <summary>
        /// No default is set in the constructor, so daily closing file creation is off unless
        /// enabled.
        /// </summary>
        private bool vytvoritDennuUzavierku;

        /// <summary>
        /// Rozsah kontroly Autorizačných údajov
        /// </summary>
        private ETypeCheckAU kontrolaAu;

        /// <summary>
        /// ChduSettings and PrinterSettings are created here so they are non-null by default;
        /// ServiceSettings and WatchDogSvcSettings stay null until set.
        /// </summary>
        public PrireTiaAPISettings() {
            ChduSettings = new PrireTiaApiChduSettings();
            PrinterSettings = new PrireTiaPrintServerSettings();

            AutoLoginOfflineDocuments = true;
            // MaxTimeDifference is in seconds, so 4200 means 70 minutes.
            MaxTimeDifference = 4200;
            // Goes through the validating setter; 2000 is the lowest value it accepts, so this
            // cannot throw.
            FsServiceTimeout = 2000;
            KontrolovatHodnotyPlatidiel = true;
            TypDennejUzavierky = ETypeFinantialStatement.Full;
            KontrolaAu = ETypeCheckAU.Expirating;
        }

        public string DIC {
            get {
                return this.dic;
            }
            set {
                this.dic = value;
            }
        }

        public string DKP {
            get {
                return this.dkp;
            }
            set {
                this.dkp = value;
            }
        }

        public string Heslo {
            get {
                return this.heslo;
            }
            set {
                this.heslo = value;
            }
        }

        public string PrintTemplatesPath {
            get {
                return this.printTemplatesPath;
            }
            set {
                this.printTemplatesPath = value;
            }
        }

        public string NazovEKasy {
            get {
                return this.nazovEKasy;
            }
            set {
                this.nazovEKasy = value;
            }
        }

        public string IdEKasy {
            get {
                return this.idEKasy;
            }
            set {
                this.idEKasy = value;
            }
        }

        public string TraceFile {
            get {
                return this.traceFile;
            }
            set {
                this.traceFile = value;
            }
        }

        public int TraceLevel {
            get {
                return this.traceLevel;
            }
            set {
                this.traceLevel = value;
            }
        }

        public PrireTiaAPIRestSvcSettings ServiceSettings {
            get {
                return this.serviceSettings;
            }
            set {
                this.serviceSettings = value;
            }
        }

        public PrireTiaPrintServerSettings PrinterSettings {
            get {
                return this.printerSettings;
            }
            set {
                this.printerSettings = value;
            }
        }

        public PrireTiaApiChduSettings ChduSettings {
            get {
                return this.chduSettings;
            }
            set {
                this.chduSettings = value;
            }
        }
        /// <summary>
        /// Režim činnosti modulu WatchDoga
        /// </summary>
        public PrireTiaAPIWatchDogMode WatchDogMode {
            set { watchDogMode = value; }
            get { return watchDogMode; }
        }

        /// <summary>
        /// Rozšírenie režimu WatchDoga - hodnota spúšťania akcií na základe WatchDogMode. Enum PrireTiaAPIWatchDogEvent
        /// </summary>
        public PrireTiaAPIWatchDogEvent WatchDogEvent {
            set { watchDogEvent = value; }
            get { return watchDogEvent; }
        }

        /// <summary>
        /// Interval Watchdoga v milisekundách
        /// </summary>
        public int WatchDogTimer {
            // Reads back 0 unless WatchDogEvent is OnTimer, so a stored interval only takes effect
            // in timer mode; the setter stores any value regardless of the current event.
            get { return watchDogEvent == PrireTiaAPIWatchDogEvent.OnTimer ? watchDogTimeout : 0; }
            set { watchDogTimeout = value; }
        }

        /// <summary>
        /// Nastavenia WatchDoga pre cis služby
        /// </summary>
        public PrireTiaAPIWatchDogSvcSettings WatchDogSvcSettings {
            get { return watchDogSvcSettings; }
            set { watchDogSvcSettings = value; }
        }

        /// <summary>
        /// Alias na povolenie, zakázanie autmatického odosielania dát offline pokladnice.
        /// </summary>
        public bool AutoLoginOfflineDocuments {
            get { return autoLoginOfflineDocuments; }
            set { autoLoginOfflineDocuments = value; }
        }
        /// <summary>
        /// Defaultné je: 4200 sekúnd
        /// </summary>
        public int MaxTimeDifference {
            get { return maxTimeDifference; }
            set { maxTimeDifference = value; }
        }
        /// <summary>
        /// Flag určuje, či sa má kontrolovať horná a dolná hranica výšky platidla.
        /// </summary>
        public bool KontrolovatHodnotyPlatidiel {
            get {
                return this.kontrolovatHodnotyPlatidiel;
            }
            set {
                this.kontrolovatHodnotyPlatidiel = value;
            }
        }
        /// <summary>
        /// Service call timeout
        /// </summary>
        public int FsServiceTimeout {
            get {
                return fsServiceTimeout;
            }
            set {
                // Values below 2000 ms throw error 8015, and the field is then left unchanged;
                // 2000 itself is accepted and is also the default.
                if (value < 2000)
                    throw new PrireTiaAPIException(8015, "Nedefinovaný čas FsServiceTimeout. Hodnota musí byť 24 hodín, teda 2400 sekúnd.");
                fsServiceTimeout = value;
            }
        }

        /// <summary>
        /// Typ dennej uzávierky
        /// </summary>
        public ETypeFinantialStatement TypDennejUzavierky {
            get {
                return typDennejUzavierky;
            }

            set {
                typDennejUzavierky = value;
            }
        }

        /// <summary>
        /// Vytvárať súbor s finančnou dennou uzávierkou
        /// </summary>
        public bool VytvoritDennuUzavierku {
            get {
                return vytvoritDennuUzavierku;
            }

            set {
                vytvoritDennuUzavierku = value;
            }
        }
        /// <summary>
        /// Rozsah kontroly Autorizačných údajov
        /// </summary>
        public ETypeCheckAU KontrolaAu {
            get {
                return kontrolaAu;
            }

            set {
                kontrolaAu = value;
            }
        }

        /// <summary>
        /// Vytvorí nastavenia pre ovládač
        /// </summary>
        internal PrireTia.Settings BuildDriverSettings(string apiKey, bool isSetupMode, PrireTia.GetParamValueHandler paramValue, PrireTia.CHDU.CheckPrinterStatusEventHandler statusEvent) {

            //zistíme cestu ku šablónam pre tlač
            string printTemplatesPath = this.PrintTemplatesPath;
            // Both null and empty fall back to a Templates folder beside the assembly, e.g. an
            // assembly in C:\App gives C:\App\Templates; a non-empty path is passed on as given,
            // without any existence check.
            if (String.IsNullOrEmpty(printTemplatesPath))
                printTemplatesPath = System.IO.Path.Combine(PrireTiaAPI.GetAssemblyPath(), "Templates");

            // ChduSettings is dereferenced for every field below, so a null assigned through the
            // public setter makes this throw NullReferenceException. DIC, NazovEKasy, IdEKasy,
            // trace, service and watchdog settings are not copied into the driver settings.
            PrireTia.Settings fsSettings = new PrireTia.Settings {
                DKP = this.DKP,
                KeyStorePassword = this.Heslo,
                PrintTemplatesPath = printTemplatesPath,
                FsServiceTimeout = this.FsServiceTimeout,
                ChduSettings = new PrireTia.CHDU.ChduDriverSettings {
                    ConfigFile = this.ChduSettings.ConfigFile,
                    PortName = this.ChduSettings.PortName,
                    PortReadTimeOut = this.ChduSettings.PortReadTimeout,
                    BackupPath = this.ChduSettings.BackupPath,
                    CreateBackupFiles = this.ChduSettings.CreateBackupFiles,
                    CreateRestoreFile = this.ChduSettings.CreateRestoreFile,
                    BlockWarning = this.ChduSettings.BlockWarning,
                    AutoConnect = this.ChduSettings.AutoConnect,
                    WriteInvalidHashStamp = false,
                    RestoreFileMode = this.ChduSettings.RepairChduMode,
                    CheckExecutingCommand = this.ChduSettings.CheckExecutingCommand,
                    PortReadMode = this.ChduSettings.PortReadMode,
                    CheckConnectionMode = this.ChduSettings.CheckConnectionMode,
                    ReconnectConnectionCommand = this.ChduSettings.ReconnectConnectionCommand,
                    ReconnectConnectionCommandTimeout = this.ChduSettings.ReconnectConnectionCommandTimeout,
                    ReconnectConnectionCommandSleep = this.ChduSettings.ReconnectConnectionCommandSleep
                },
                ApiKey = apiKey,
                IsSetupMode = isSetupMode,
                GetParamValue = paramValue,
                CheckPrinterStatus = statusEvent
            };

            return fsSettings;
        }
    }
}
