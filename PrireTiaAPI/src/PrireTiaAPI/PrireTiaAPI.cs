/*
 * Provides the public entry points of a fiscal cash-register layer. Most public methods take one
 * of two routes. When restSettings is set, they post the parameter object to a REST service.
 * Otherwise they call a helper that drives the local PrireTia driver object created by the
 * constructors. InitializeSession must run first, through Init or the settings constructor. It
 * fills the shared fields, initializes the driver and validates the key store, DKP and version
 * data. It also checks the clock and starts optional watchdog reporting. The watchdog reports then
 * update LastActivityTime and UserMessage after later operations.
 */
using static Talterix.BosConnector;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.Timers;
using PrireTiaAPI.Common;

using PrireTia;
using PrireTia.CHDU;
using PrireTia.Common;
using PrireTia.WebClient;

namespace PrireTiaAPI
{
    /// <summary>
    /// PrireTia API Vrstvy
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public partial class PrireTiaAPI
    {
        /// <summary>
        /// Holds the DKP passed in settings; the DKP property returns it, and ResetSettings empties
        /// it again.
        /// </summary>
        private String authorizedUser = String.Empty;
        private String dic = String.Empty;
        /// <summary>
        /// Takes the Heslo setting and is used as the password both for reading the key store and,
        /// as old and new password alike, when a downloaded AU is imported.
        /// </summary>
        private String KeyStoreId = String.Empty;
        /// <summary>
        /// Starts true, and ResetSettings restores it to true; otherwise it mirrors
        /// AutoLoginOfflineDocuments from the last settings applied.
        /// </summary>
        private Boolean autoLoginOfflineDocuments = true;
        /// <summary>
        /// In REST mode this is set true without any driver call; otherwise it copies the OK flag
        /// of the driver initialization, and ResetSettings clears it.
        /// </summary>
        private Boolean isInitialized = false;
        /// <summary>
        /// Set from the identity data's JePlatca during initialization; it keeps its previous value
        /// when no identity data is returned or the tolerated missing-identity error occurs.
        /// </summary>
        private Boolean isVatPayer;
        /// <summary>
        /// Backing delegate for the Trace event; OnTrace invokes it.
        /// </summary>
        private PrireTiaAPITraceHandler traceHandler;
        private PrireTia.PrireTia prireTia;
        private Boolean checkPaymentValues = true;
        /// <summary>
        /// True only when the DKP equals the exact literal tested in InitializeSession. It then
        /// skips the status and DKP comparison and the server AU download. It also leaves status
        /// null, which disables the watchdog setup, and it tolerates missing identity data.
        /// </summary>
        private Boolean skipOnlineChecks = false;
        /// <summary>
        /// Copied from MaxTimeDifference during initialization and reset to 0 by ResetSettings.
        /// </summary>
        int TimeToleranceSeconds = 0;
        /// <summary>
        /// Static, so every instance shares it; each initialization that qualifies for timer-based
        /// watchdog reporting assigns a new timer to this field.
        /// </summary>
        private static System.Timers.Timer connectionTimer;
        /// <summary>
        /// Remains DateTime.MinValue until a key store is read, and MinValue disables the
        /// server-side AU check in InitializeSession.
        /// </summary>
        private DateTime expirationDateAU;

        private ETypeFinantialStatement financialStatementType;

        /// <summary>
        /// Stays null unless the settings supply a trace file or a trace level above zero.
        /// </summary>
        internal ReceiptBatch traceWriter = null;
        /// <summary>
        /// A non-null value switches many public methods to forwarding their parameters through
        /// PostRestAction or PostRestRequest instead of using the local driver.
        /// </summary>
        private PrireTiaAPIRestSvcSettings restSettings;
        /// <summary>
        /// Set only when the printer settings carry a non-empty URL; in that case the driver also
        /// receives the CheckPrinterStatus callback.
        /// </summary>
        private PrireTiaPrintServerSettings printServerSettings;
        /// <summary>
        /// Read through GetWatchDogMode; the value None makes SendBosRequestWithValue return null
        /// without sending anything.
        /// </summary>
        private PrireTiaAPIWatchDogMode watchDogMode;
        private string cashRegisterName;
        private string cashRegisterId;
        private string userMessage;
        /// <summary>
        /// Null until the first InitializeSession call; afterwards exposed through
        /// CurrentInitState.
        /// </summary>
        private PrireTiaAPIInitResult currentInitState;
        private static Comparison<TaxisDokladInfo> documentInfoComparer;
        #region Constructors

        /// <summary>
        /// simpele autoinciling PrireTiaAPI
        /// </summary>
        public PrireTiaAPI()
        {
            // Only creates the driver object; the instance stays uninitialized, with Ready false,
            // until Init is called.
            CreatePrireTia();
        }

        /// <summary>
        /// simpele autoinciling PrireTiaAPI
        /// </summary>
        public PrireTiaAPI(PrireTiaAPISettings settings)
        {
            // The result of InitializeSession is discarded here, so callers read the outcome
            // through CurrentInitState and Ready; exceptions thrown during initialization
            // propagate out of the constructor.
            CreatePrireTia();
            this.InitializeSession(settings);
        }

        #endregion

        #region TRACE

        internal static BosClient bosClient = null;
        /// <summary>
        /// A fixed en-US culture shared by all instances as a static field.
        /// </summary>
        internal static CultureInfo culture = new CultureInfo("en-US");
        /// <summary>
        /// Stays DateTime.MinValue until the first successful watchdog report through
        /// SendBosRequestWithValue; WatchDogLastSend exposes it.
        /// </summary>
        internal DateTime LastActivityTime = DateTime.MinValue;
        /// <summary>
        /// The accessors are marked Synchronized, so adding and removing handlers on one instance
        /// lock on that instance and cannot interleave.
        /// </summary>
        public event PrireTiaAPITraceHandler Trace
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { traceHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { traceHandler -= value; }
        }

        /// <summary>
        /// Does nothing when no handler is subscribed; subscribed handlers run synchronously on the
        /// calling thread.
        /// </summary>
        public void OnTrace(PrireTiaAPITraceArgs args)
        {
            if (traceHandler != null)
            {
                traceHandler(args);
            }
        }

        #endregion

        #region Public funkcie

        /// <summary>
        /// Test ci uz bolo priretia uspesne incializovane, ak nie je ani na jednu operaciu mozne pouzit PrireTiaAPI hodnota sa nastavi pri uspesnej inicializacii
        /// </summary>
        public Boolean Ready
        {
            // Reports only whether initialization succeeded; the public operations themselves do
            // not consult this flag.
            get { return isInitialized; }
        }

        /// <summary>
        /// Vrati DKP ak ready a DKP
        /// </summary>
        public string DKP
        {
            get
            {
                // Returns whatever was last stored, even when the instance is not ready; an empty
                // string on a fresh object.
                return authorizedUser;
            }
        }

        public string Heslo
        {
            get
            {
                // Exposes the password string exactly as it was supplied in settings.
                return KeyStoreId;
            }
        }

        /// <summary>
        /// Vrati DIC ak ready a DIC
        /// </summary>
        public string DIC
        {
            get
            {
                return dic;
            }
        }

        /// <summary>
        /// Nastavenie autmoaticého prihlásenia
        /// </summary>
        public Boolean AutoLoginOfflineDocuments
        {
            get
            {
                return autoLoginOfflineDocuments;
            }
        }

        /// <summary>
        /// Initialization of PrireTia
        /// </summary>
        /// <param name="settings">PrireTia API settings</param>
        /// <returns>Result of PrireTia initialization</returns>
        public PrireTiaAPIInitResult Init(PrireTiaAPISettings settings)
        {
            return InitializeSession(settings);
        }

        /// <summary>
        /// Uvolnenie zdroju
        /// </summary>
        public void Close()
        {
            // Only stops the CHDU device; fields, the trace subscription and the static watchdog
            // timer are left unchanged.
            StopChduDevice();
        }

        /// <summary>
        /// Nahratie aktualizacie programu
        /// </summary>
        /// <param name="xml">XML obsahujuci aktualizaciu</param>
        /// <param name="heslo">Heslo</param>
        /// <returns>Result of an action</returns>
        public PrireTiaAPIInitResult NahrajAU(String xml, String heslo)
        {
            // Any exception from loading the AU becomes a failed PrireTiaAPIInitResult, so callers
            // never see a throw from this method.
            try
            {
                return SetAuthData(xml, heslo);
            }
            catch (Exception e)
            {
                return new PrireTiaAPIInitResult(e);
            }
        }

        /// <summary>
        /// Odobranie aktualizacie programu
        /// </summary>
        /// <param name="prms">Parametre</param>
        public PrireTiaAPIInitResult ResetAU(ResetAuParams prms)
        {
            // Unlike NahrajAU, no exception handling is applied here.
            return resetAU(prms);
        }

        /// <summary>
        /// Nahratie IU - prenos licencie medzi zariadeniami
        /// </summary>
        /// <param name="xml">XML obsahujuci IU</param>
        public PrireTiaAPIInitResult NahrajIU(String xml)
        {
            return ActivateLicense(xml);
        }

        /// <summary>
        /// Test dostupnosti sluzieb
        /// </summary>
        public PrireTiaAPITestPripojeniaResult TestPripojenia()
        {
            // Tests two service endpoints first, then measures the time-server lookup separately.
            PrireTiaAPITestPripojeniaResult res = new PrireTiaAPITestPripojeniaResult();
            res.FinancnaSprava = CheckConnect.Test(StringResources.GetString(797364043));
            res.PrireTia = CheckConnect.Test(StringResources.GetString(797363856));
            res.TimeServer = new CheckConnectResult();
            // The stopwatch measures only the duration of GetNetworkTime.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            res.DatumACas = NetworkTime.GetNetworkTime();
            sw.Stop();
            // GetNetworkTime signals failure with DateTime.MinValue, so Ok is derived from that.
            // For example, a call that takes 350 ms and returns a real time gives Ok true with
            // ElapsedMilliseconds 350.
            res.TimeServer = new CheckConnectResult() { Ok = res.DatumACas != DateTime.MinValue, ElapsedMilliseconds = sw.ElapsedMilliseconds, Message = string.Empty };
            return res;
        }

        /// <summary>
        /// 1. Uhrada faktury
        /// </summary>
        /// <param name="ufParams">Parametre pre metodu uhrada faktury, </param>
        /// <returns>vracia objekt TaxisSendStatus reprezentujuci stav o odoslani / neodoslani dokladu</returns>
        public PrireTiaAPISendStatus UhradaFaktury(UhradaFakturyParams ufParams)
        {
            return SendPaymentReceipt(ufParams);
        }

        /// <summary>
        /// 2. Vklad financii
        /// </summary>
        /// <param name="vkParams">Parametre pre metodu vklad</param>
        /// <returns>vracia objekt TaxisSendStatus reprezentujuci stav o odoslani / neodoslani dokladu</returns>
        public PrireTiaAPISendStatus Vklad(VkladParams vkParams)
        {
            return SendDepositReceipt(vkParams);
        }

        /// <summary>
        /// 3. Vyber financii
        /// </summary>
        /// <param name="vyParams">Parametre pre metodu vyber</param>
        /// <returns>vracia objekt TaxisSendStatus reprezentujuci stav o odoslani / neodoslani dokladu</returns>
        public PrireTiaAPISendStatus Vyber(VyberParams vyParams)
        {
            return SendWithdrawalReceipt(vyParams);
        }

        /// <summary>
        /// Importuje doklad z okalejsieho systemu
        /// </summary>
        /// <param name="impDoklad">Parametre pre import dokladu</param>
        /// <returns>Vracia PrireTiaAPISendStatus reprezentujuci stav o odoslani / neodoslani dokladu</returns>
        public PrireTiaAPISendStatus ImportujDoklad(ImportujDokladParams impDoklad)
        {
            // Passes this instance to the processor, so an import goes through the same
            // initialized driver and settings.
            return ReceiptFileProcessor.ProcessImportFile(this, impDoklad);
        }

        /// <summary>
        /// 4. Pokladnicny doklad
        /// </summary>
        /// <param name="pdParams">Parametre pre metodu pokladny doklad</param>
        /// <returns>vracia objekt TaxisSendStatus reprezentujuci stav o odoslani / neodoslani dokladu</returns>
        public PrireTiaAPISendStatus PokladnicnyDoklad(PokladnicnyDokladParams pdParams)
        {
            return SendCashReceipt(pdParams);
        }

        /// <summary>
        /// 5. Neplatny doklad
        /// </summary>
        /// <param name="ndParams">Parametre pre metodu neplatny doklad</param>
        /// <returns>vracia objekt TaxisSendStatus reprezentujuci stav o odoslani / neodoslani dokladu</returns>
        public PrireTiaAPISendStatus NeplatnyDoklad(NeplatnyDokladParams ndParams)
        {
            return SendInvalidReceipt(ndParams);
        }

        /// <summary>
        /// Vytlacenie xmlDokumentu kto je parsnuty
        /// </summary>
        /// <param name="xmlDoklad">Obsah XML dokladu</param>
        /// <param name="tlacVystup">Typ tlace na aky vystup</param>
        /// <returns>vracia objekt TaxisSendStatus reprezentujuci stav o odoslani / neodoslani dokladu</returns>
        public PrireTiaAPISendStatus XmlDoklad(String xmlDoklad, TlacVystup tlacVystup)
        {
            return SendReceiptXml(xmlDoklad, tlacVystup);
        }

        /// <summary>
        /// 7, Tlac textu - jednoducha metoda ktora tlaci text na tlaciaren
        /// </summary>
        /// <param name="pars">Parametre pre metodu tlacTextu</param>
        /// <returns>Vracia vysledok tlace</returns>
        public Boolean TlacTextu(PrireTiaAPITlacTextParams pars)
        {
            return PrintPlainText(pars);
        }

        /// <summary>
        /// 7, Tlac textu so sablonou - jednoducha metoda ktora tlaci text na tlaciaren.
        /// </summary>
        /// <param name="pars">Parametre pre metodu tlacTextu</param>
        /// <returns>Vracia vysledok tlace</returns>
        public string TlacTextuSablona(PrireTiaAPITlacTextParams pars)
        {
            return PrintTemplatedText(pars);
        }

        /// <summary>
        /// 7, Tlac dokladu so sablonou - jednoducha metoda ktora tlaci doklad na tlaciaren.
        /// </summary>
        public string TlacDokladuSablona(PrireTiaAPITlacDokladParams pars)
        {
            // The drawer is opened before printing when requested; the drawer result is ignored,
            // so printing proceeds even if opening fails.
            if (pars.OtvorZasuvku)
            {
                OtvorZasuvkuPars otvorZasuvkuPars = new OtvorZasuvkuPars();
                otvorZasuvkuPars.Typ = TypZasuvky.X;
                this.OtvorZasuvku(otvorZasuvkuPars);
            }

            // The template id must be added as a print parameter before AsString serializes the
            // document, or the printed output would not carry it.
            pars.Doklad.AddPrintParam(StringResources.GetString(797363876), pars.SablonaId);
            // Calls the driver directly, with no REST branch, so this method needs a locally
            // initialized driver.
            return prireTia.PrintPlainTextTemplated(pars.Doklad.AsString(), pars.TlacVystup, pars.Printer);
        }

        /// <summary>
        /// 8, Odoslanie opatovne neodoslanych dokladov
        /// </summary>
        /// <param name="pars">Parametre</param>
        /// <returns>Vrati info o odoslanych dokladoch</returns>
        public PrireTiaAPISendStatus[] OdosliNeodoslane(PrireTiaAPIOdosliNeodoslaneParams pars)
        {
            // Differs from OdosliPoslNeodoslany only in the first flag passed to
            // SendUnsentReceipts; both pass true as the second.
            return SendUnsentReceipts(pars, false, true);
        }

        /// <summary>
        /// Nasatvenie rychlosti tlaciarne
        /// </summary>
        public TaxisStatus NastavRychlostTlaciarne(TaxisNastavTlaciarentParams pars)
        {
            return SetPrinterParams(pars);
        }

        /// <summary>
        /// Nastavenie rychlosti RS232 vstupu
        /// </summary>
        public TaxisStatus NastavRychlostVstupuRS232(TaxisNastavRS232Params pars)
        {
            return SetRS232Params(pars);
        }

        /// <summary>
        /// Test stavu CHDU
        /// </summary>
        /// <returns>Objekt reprezentujuci stav CHDU</returns>
        public PrireTiaAPIStatus GetStatus()
        {
            if (this.restSettings != null)
            {
                // The status query sends no payload; the response is deserialized as
                // PrireTiaAPIStatus.
                return (PrireTiaAPIStatus)PostRestRequest(null, StringResources.GetString(797363923), typeof(PrireTiaAPIStatus));
            }
            return GetDriverStatus();
        }

        /// <summary>
        /// Vrati datovy string obsahujuci stav zariadenia
        /// </summary>
        /// <param name="tlac">Tlac stavu zariadenia</param>
        public String ZobrazStatus(Boolean tlac)
        {
            if (this.restSettings != null)
            {
                // The tlac value is sent either way; only the REST endpoint is chosen by it.
                if (tlac)
                {
                    return (string)PostRestRequest(tlac, StringResources.GetString(797363906), typeof(string));
                }
                return (string)PostRestRequest(tlac, StringResources.GetString(797363952), typeof(string));
            }
            return PrintTaxisInfo(tlac);
        }

        /// <summary>
        /// Vrati informacie o licencii, info o maximalnom pocte a o aktualnom obsadeni dannech typov dokladoch v DB, info o zostavajucom pocte dni licencie
        /// </summary>
        /// <returns>Objekt reprezentujuci informacie o licencii</returns>
        public PrireTiaAPILicInfo InfoOLicencii()
        {
            return GetLicenseInfo();
        }

        /// <summary>
        /// Vrati informacie o licencii
        /// </summary>
        internal PrireTiaAPILicInfo GetLicenseInfo2()
        {
            return GetLicenseInfoV2();
        }

        /// <summary>
        /// Vrati informacie o aktualizaciach
        /// </summary>
        /// <returns>Objekt reprezentujuci informacie o aktualizaciach</returns>
        public PrireTiaAPIAktInfo InfoOAktualizaciach()
        {
            return GetVersionInfo();
        }

        /// <summary>
        /// Vytlaci kopiu bloku
        /// </summary>
        /// <param name="kopiaPars">Parametre kopie</param>
        /// <returns>Vrati informacie o vytlacenej kopii</returns>
        public PrireTiaAPIKopiaStatus KopiaDokladu(PrireTiaAPIKopiaPars kopiaPars)
        {
            // In REST mode PostRestAction receives the parameter object itself, and the result is
            // cast to the expected status type.
            if (this.restSettings != null)
            {
                return (PrireTiaAPIKopiaStatus)PostRestAction(kopiaPars);
            }
            // Only PrireTiaException is converted into a failed status; any other exception
            // propagates to the caller.
            try
            {
                PrireTiaPrintResult result = null;
                // The copy is chosen by the first matching key: CHDU identifier, then BlockId
                // above zero, then external id, then the last block when number, month and year
                // are all zero, and otherwise number plus year and month. For example, BlockId 15
                // with ExterneId "A1" prints block 15. A non-zero Rok with CisloDokladu 0 falls to
                // the final branch.
                if (!string.IsNullOrEmpty(kopiaPars.ChduIdentifikator))
                {
                    result = prireTia.PrintCopy(kopiaPars.ChduIdentifikator, kopiaPars.TlacVystup, kopiaPars.Printer);
                }
                else if (kopiaPars.BlockId > 0)
                {
                    result = prireTia.PrintCopy(kopiaPars.BlockId, kopiaPars.TlacVystup, kopiaPars.Printer);
                }
                else if (!string.IsNullOrEmpty(kopiaPars.ExterneId))
                {
                    result = prireTia.PrintCopyExternalId(kopiaPars.ExterneId, kopiaPars.TlacVystup, kopiaPars.Printer);
                }
                else if (kopiaPars.CisloDokladu == 0 && kopiaPars.Mesiac == 0 && kopiaPars.Rok == 0)
                {
                    result = PrintLastBlockCopy(kopiaPars.TlacVystup, kopiaPars.Printer);
                }
                else
                {
                    result = prireTia.PrintCopy(kopiaPars.CisloDokladu, kopiaPars.Rok, kopiaPars.Mesiac, kopiaPars.TlacVystup, kopiaPars.Printer);
                }
                return new PrireTiaAPIKopiaStatus(result);
            }
            catch (PrireTiaException e)
            {
                // The failure status carries the exception's error code and message, with OK
                // false.
                PrireTiaAPIKopiaStatus res = new PrireTiaAPIKopiaStatus();
                res.OK = false;
                res.ErrorCode = e.ErrorCode;
                res.Message = e.Message;
                return res;
            }
        }

        /// <summary>
        /// Zisti informácie o doklade
        /// </summary>
        /// <param name="doklPars">Parametre pre info o doklade</param>
        /// <returns>Vrati informacie o doklade</returns>
        public PrireTiaAPIDokladInfoStatus GetDokladInfo(PrireTiaAPIDokladInfoPars doklPars)
        {
            if (this.restSettings != null)
            {
                return (PrireTiaAPIDokladInfoStatus)PostRestAction(doklPars);
            }
            return GetReceiptInfo(doklPars);
        }

        /// <summary>
        /// Vrati a odosle posledny neodoslany doklad
        /// </summary>
        /// <param name="pars">Parametre</param>
        /// <returns>Vrati informacie o odoslanom doklade, ak by nebol co odoslat vrati null</returns>
        public PrireTiaAPISendStatus OdosliPoslNeodoslany(PrireTiaAPIOdosliNeodoslaneParams pars)
        {
            // Passes true as the first flag and returns only the first status; a null or empty
            // array gives null.
            PrireTiaAPISendStatus[] statuses = SendUnsentReceipts(pars, true, true);
            if (statuses != null && statuses.Length > 0)
            {
                return statuses[0];
            }
            return null;
        }

        /// <summary>
        /// Zaznamenanie polohy servisneho technika
        /// </summary>
        /// <param name="polohaPars">Parametre reprezentujuce polohu servisneho technika</param>
        /// <returns>Vracia informacie o tom ci sa hlasenie polohy podarilo ulozit</returns>
        public PrireTiaAPISendStatus HlaseniePolohy(HlaseniePolohyParams polohaPars)
        {
            // Runs the following steps in order: REST forwarding, clock check, daily closure,
            // mobility check, parameter validation, sending, and a watchdog report.
            if (this.restSettings != null)
            {
                return (PrireTiaAPISendStatus)PostRestAction(polohaPars);
            }
            // A failed clock check stops the report before anything is written; its status is
            // wrapped and returned.
            TaxisStatus clockStatus = CheckClock(true);
            if (!clockStatus.OK)
            {
                return new PrireTiaAPISendStatus(clockStatus);
            }

            // The closure is created, and its result ignored, before validation, so it happens
            // even when the location is rejected below.
            CreateDailyClosure();
            // The mobility check is skipped when PovolUNemobilnej is set or when no identity data
            // is returned.
            if (!polohaPars.PovolUNemobilnej)
            {
                IdentityData data = prireTia.GetIdentityData(true);
                if (data != null)
                {
                    if (!data.JeMobilna)
                    {
                        WriteTrace();

                        // Error code 5001 is shared with validation failures below, so callers can
                        // tell them apart only by Message.
                        return new PrireTiaAPISendStatus() { Message = StringResources.GetString(797363740), ErrorCode = 5001 };
                    }
                }
            }
            try
            {
                // Any validation exception becomes a 5001 status carrying the exception message.
                polohaPars.ValidateParams();
            }
            catch (Exception e)
            {
                WriteTrace();
                return new PrireTiaAPISendStatus() { Message = e.Message, ErrorCode = 5001 };
            }

            PrireTiaSendRequest sendReq = new PrireTiaSendRequest();
            sendReq.DataXml = polohaPars.GetLocationString();
            PrireTiaSendResult result = prireTia.SendLocation(sendReq);
            PrireTiaAPISendStatus res = new PrireTiaAPISendStatus(result);
            // A result with no error code but an assigned block is treated as success. For
            // example, OK false with ErrorCode 0 and BlockId 42 becomes OK true. With ErrorCode 3
            // it stays false.
            if (!res.OK && res.ErrorCode == 0 && result.BlockId > 0)
            {
                res.OK = true;
            }

            // The return value is ignored; with watchdog mode None nothing is sent, and a failed
            // report does not change the result.
            SendBosRequest(ChduAction.Jeden);
            WriteTrace();
            // UserMessage is refreshed only by a successful watchdog report, so it may still hold
            // the text from an earlier call.
            res.UserMessage = UserMessage;

            return res;
        }

        /// <summary>
        /// Vrati zoznam vsetkych neodoslanych dokladoch ktore sa neodoslali z dovodu vypadku komunikacie s danovym uradom, tato metoda obsahuje aj podrobneho info o stave komunikacieho modulu
        /// </summary>
        /// <returns>Vrati zoznam neodoslanych</returns>
        public ReportNeodoslaneStatus ReportNeodoslanych()
        {
            return GetUnsentReport();
        }

        /// <summary>
        /// 9, vytlacenie neodoslanych dokladov
        /// </summary>
        public void TlacNeodoslane()
        {
            // Passing null asks PrintUnsentMessages to use its default behaviour for the
            // parameters.
            PrintUnsentMessages(null);
        }

        /// <summary>
        /// 9, vytlacenie neodoslanych dokladov cez parametricku metodu
        /// </summary>
        /// <param name="pars">Parametre</param>
        public void TlacNeodoslaneSpravy(TlacNeodoslaneSpravyPars pars)
        {
            PrintUnsentMessages(pars);
        }

        /// <summary>
        /// Info o poplatnikovi
        /// </summary>
        /// <returns>Info o poplatnikovi</returns>
        public IdentifikacneUdaje IdentifikacneUdaje()
        {
            // In REST mode the endpoint name is the literal "IdentifikacneUdaje", with no payload.
            return this.restSettings != null ? (IdentifikacneUdaje)PostRestRequest(null, "IdentifikacneUdaje", typeof(IdentifikacneUdaje)) : GetIdentityData();
        }

        /// <summary>
        /// Vrati aktualny stav taxisu
        /// </summary>
        /// <returns>Vrati stav taxisu</returns>
        public TaxisInfoStatus TaxisInfo()
        {
            return GetTaxisInfo();
        }

        /// <summary>
        /// Vrati aktualny stav chdu
        /// </summary>
        public ChduInfoStatus ChduInfo()
        {
            return GetChduInfo();
        }

        /// <summary>
        /// Otvorí zasuvku
        /// </summary>
        public OtvorZasuvkuStatus OtvorZasuvku(OtvorZasuvkuPars zasuvkaPars)
        {
            return OpenCashDrawer(zasuvkaPars);
        }

        /// <summary>
        /// Denna uzavierka
        /// </summary>
        public DennaUzavierkaStatus DennaUzavierka(DennaUzavierkaPars uzavierkaPars)
        {
            return GetDailyClosures(uzavierkaPars);
        }

        /// <summary>
        /// Volanie typu prebezna uzavierka
        /// </summary>
        public PredbeznaUzavierkaStatus PredbeznaUzavierka(PredbeznaUzavierkaPars pars)
        {
            return CreatePredbeznaUzavierka(pars);
        }

        /// <summary>
        /// Volanie typu intervalova uzavierka
        /// </summary>
        /// <param name="pars">dátum od kedy do kedy</param>
        public IntervalovaUzavierkaStatus IntervalovaUzavierka(IntervalovaUzavierkaPars pars)
        {
            if (this.restSettings != null)
            {
                return (IntervalovaUzavierkaStatus)PostRestAction(pars);
            }
            return CreateIntervalovaUzavierka(pars);
        }

        /// <summary>
        /// Vytvorenie dennej uzavierky.
        /// </summary>
        public VytvorDennuUzavierkuStatus VytvorDennuUzavierku(VytvorDennuUzavierkuPars pars)
        {
            if (this.restSettings != null)
            {
                return (VytvorDennuUzavierkuStatus)PostRestAction(pars);
            }

            try
            {
                EStavVytvoreniaUzavierky result = CreateDailyClosure();
                VytvorDennuUzavierkuStatus resTlac = new VytvorDennuUzavierkuStatus();
                resTlac.OK = true;
                resTlac.ErrorCode = 0;
                resTlac.WarningCode = 0;
                resTlac.Message = string.Empty;
                resTlac.StavVytvorenia = result;

                return resTlac;
            }
            catch (Exception e)
            {
                return new VytvorDennuUzavierkuStatus(e);
            }
        }

        /// <summary>
        /// Vytlacenie denej uzavierky
        /// </summary>
        public TlacUzavierkyStatus VytlacDennuUzavierku(TlacUzavierkyPars tlacPars)
        {
            return PrintClosureReport(tlacPars);
        }

        /// <summary>
        /// Export informacii z CHDU
        /// </summary>
        public ExportChduStatus ExportChdu(ExportChduPars exportPars)
        {
            return ExportChduToFile(exportPars);
        }

        /// <summary>
        /// Servisny zapis
        /// </summary>
        public ServisnyZapisStatus ServisnyZapis(ServisnyZapisPars servisPars)
        {
            return WriteServiceMessage(servisPars);
        }
        /// <summary>
        /// Oprava offline dokladu
        /// </summary>
        public OpravaOfflineDokladuStatus OpravaOfflineDokladu(OpravaOfflineDokladuPars opravaPars)
        {
            return RepairOfflineReceipt(opravaPars);
        }
        /// <summary>
        /// Oprava datumu offline dokladu
        /// </summary>
        public OpravaOfflineDokladuStatus OpravaOfflineDokladuDatum(OpravaOfflineDokladuDatumPars opravaPars)
        {
            return RepairOfflineReceiptDate(opravaPars);
        }
        /// <summary>
        /// Odoslanie zabudnuteho dokladu
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public OdoslanieZabudnutehoDokladuStatus OdoslanieZabudnutehoDokladu(OdoslanieZabudnutehoDokladuParams pars)
        {
            return this.odoslanieZabudnutehoDokladu(pars);
        }
        /// <summary>
        /// Vymena CHDU
        /// </summary>
        public VymenaChduStatus VymenaChdu(VymenaChduParams pars)
        {
            return ReplaceChdu(pars);
        }

        /// <summary>
        /// Vrati offline doklad ktory nebol odoslany z dovodu poskodenia
        /// </summary>
        public PoskodenyOfflineDokladStatus GetPoskodenyOfflineDoklad()
        {
            return GetDamagedOfflineReceipt();
        }

        /// <summary>
        /// Oprava celkovej sumy
        /// </summary>
        public OpravaSumyStatus OpravaCelkovejSumy(OpravaSumyPars pars)
        {
            return CorrectTotals(pars);
        }

        /// <summary>
        /// Nastavenie cisla dokladu
        /// </summary>
        public NastavenieDokladuStatus NastavenieCislaDokladu(NastavenieDokladuPars pars)
        {
            return SetReceiptSettings(pars);
        }
        /// <summary>
        /// Nastvenie vynimky
        /// </summary>
        public NastavenieVynimkyStatus NastavenieVynimky48(NastavenieVynimkyPars pars)
        {
            return this.SetException48(pars);
        }
        /// <summary>
        /// Aktivacia licencie
        /// </summary>
        public AktivaciaLicencieStatus AktivaciaLicencie(AktivaciaLicenciePars pars)
        {
            return ActivateLicence(pars);
        }

        /// <summary>
        /// Metoda na zistenie poslednej polohy servisaka
        /// </summary>
        public HlaseniePolohyParams DajPoslednuPolohu()
        {
            // Locally, the last stored request of either location-report message type is decoded
            // with LegacyDecode.
            return this.restSettings != null ? (HlaseniePolohyParams)PostRestRequest(null, "DajPoslednuPolohu", typeof(HlaseniePolohyParams)) : HlaseniePolohyParams.LegacyDecode(prireTia.GetLastMessageRequest(new EMessageType[] { EMessageType.HlaseniePolohyVodicaRequest, EMessageType.HlaseniePolohySofCSLoggRequest }));
        }

        /// <summary>
        /// Inicializacia sablon
        /// </summary>
        public TaxisStatus InicializaciaSablon(InicializaciaSablonParams prms)
        {
            return ReloadPrintTemplates(prms);
        }

        /// <summary>
        /// Vrati blok z chdu
        /// </summary>
        public TaxisBlokChduStatus DajBlokChdu(TaxisBlokChduParams prms)
        {
            // The same pattern continues through the following methods: REST forwarding of the
            // parameter object when configured, otherwise the local helper.
            return this.restSettings != null ? (TaxisBlokChduStatus)PostRestAction(prms) : this.ReadChduBlock(prms);
        }

        /// <summary>
        /// Metoda na odovzdanie spravy z chdu
        /// </summary>
        public TaxisSpravaChduStatus DajSpravuChdu(TaxisSpravaChduParams prms)
        {
            return this.restSettings != null ? (TaxisSpravaChduStatus)PostRestAction(prms) : ReadChduMessage(prms);
        }

        /// <summary>
        /// Vrati stav dokladu
        /// </summary>
        public TaxisStavDokladuStatus GetStavDokladu(TaxisStavDokladuParams prms)
        {
            return this.restSettings != null ? (TaxisStavDokladuStatus)PostRestAction(prms) : GetReceiptStatus(prms);
        }



        /// <summary>
        /// Zamena platidla
        /// </summary>
        public TaxisZamenaPlatidlaStatus ZamenaPlatidla(TaxisZamenaPlatidlaParams prms)
        {
            return this.restSettings != null ? (TaxisZamenaPlatidlaStatus)PostRestAction(prms) : ReplacePayment(prms);
        }


        /// <summary>
        /// Metodan vracia rekapitulaciu
        /// </summary>
        public TaxisStavOfflineDoklStatus RekapitulaciaNeprihlDokladov(TaxisStavOfflineDoklParams prms)
        {
            return this.restSettings != null ? (TaxisStavOfflineDoklStatus)PostRestAction(prms) : this.GetOfflineDocumentStatus(prms);
        }
        /// <summary>
        /// Zmenova uzavierka
        /// </summary>
        public TaxisZmenovaUzavierkaStatus ZmenovaUzavierka(TaxisZmenovaUzavierkaParams prms)
        {
            return this.restSettings != null ? (TaxisZmenovaUzavierkaStatus)PostRestAction(prms) : CreateZmenovaUzavierka(prms);
        }

        /// <summary>
        /// Kopia zmenovej uzavierky
        /// </summary>
        public TaxisZmenovaUzavierkaStatus KopiaZmenovejUzavierky(TaxisKopiaZmenovejUzavierkyParams prms)
        {
            return this.restSettings != null ? (TaxisZmenovaUzavierkaStatus)PostRestAction(prms) : this.BuildClosureCopy(prms);
        }

        /// <summary>
        /// Vrati definicie platidiel
        /// </summary>
        public DefiniciaPlatidielStatus DefiniciaPlatidiel()
        {
            return GetPaymentDefinitions();
        }

        /// <summary>
        /// Any exception from the display port becomes OK false with the exception message;
        /// ErrorCode is left at its default.
        /// </summary>
        internal TaxisStatus SendToDisplayPort(DisplayPortPrintParams settings)
        {
            TaxisStatus res = new TaxisStatus();
            try
            {
                DisplayPort.SendData(settings);
                res.OK = true;
            }
            catch (Exception e)
            {
                res.OK = false;
                res.Message = e.Message;
            }
            return res;
        }

        /// <summary>
        /// Vrati informacie o verzii
        /// </summary>
        /// <param name="dparams">downloadparams</param>
        public PrireTiaAPIVerzia DownloadVerzie(PrireTiaAPIVerziaParams dparams)
        {
            return this.GetVersion(dparams);
        }

        internal InfoTaxisStatus GetInfoTaxisStatus()
        {
            return GetInfoStatus();
        }

        internal AuIuStatus ProcessAuIu(AuIuParams prms)
        {
            return this.CreateAuIuStatus(prms);
        }

        internal AuStatus DecodeAu(DecodeAuParams prms)
        {
            return this.DecodeAuthenticationData(prms);
        }

        internal IuStatus DecodeIu(DecodeIuParams prms)
        {
            return this.DecodeIdentityData(prms);
        }

        internal AuIuStatus ProcessAuIuRequest(AuIuParams prms)
        {
            return this.UploadAuIu(prms);
        }

        /// <summary>
        /// InitializeSession uses this to import an AU downloaded from the server.
        /// </summary>
        internal AuStatus ImportAuRequest(NahrajAuParams prms)
        {
            return this.UploadAu(prms);
        }

        internal IuStatus ImportIuRequest(NahrajIuParams prms)
        {
            return this.UploadIu(prms);
        }
        #endregion

        #region Privatne funkcie
        private PrireTiaAPIWatchDogMode GetWatchDogMode()
        {
            return this.watchDogMode;
        }
        private void SetWatchDogMode(PrireTiaAPIWatchDogMode mode)
        {
            this.watchDogMode = mode;
        }


        /// <summary>
        /// inicializacia
        /// </summary>
        private void CreatePrireTia()
        {
            // Replaces any existing driver object; only the constructors call it.
            prireTia = new PrireTia.PrireTia();
        }

        /// <summary>
        /// Static and independent of initialization; reads the file version from the executing
        /// assembly's file on disk.
        /// </summary>
        public static string VerziaAPI
        {
            get
            {
                Assembly sourceAssembly = Assembly.GetExecutingAssembly();
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(sourceAssembly.Location);
                return info.FileVersion;
            }
        }

        /// <summary>
        /// DateTime.MinValue means no key store expiration has been read yet.
        /// </summary>
        public DateTime DatumExpiracieAU
        {
            get
            {
                return this.expirationDateAU;
            }
        }

        /// <summary>
        /// Set by InitializeSession and emptied by ResetSettings; callers may also overwrite it
        /// directly.
        /// </summary>
        public String NazovEKasy
        {
            get
            {
                return this.cashRegisterName;
            }
            set
            {
                this.cashRegisterName = value;
            }
        }

        public String IdEKasy
        {
            get
            {
                return this.cashRegisterId;
            }
            set
            {
                this.cashRegisterId = value;
            }
        }

        /// <summary>
        /// Exposes the time of the last successful watchdog report, in local time.
        /// </summary>
        public DateTime WatchDogLastSend
        {
            get
            {
                return this.LastActivityTime;
            }
        }

        /// <summary>
        /// Overwritten by every successful watchdog report with the value read from the response.
        /// </summary>
        public string UserMessage
        {
            get
            {
                return this.userMessage;
            }
            set
            {
                this.userMessage = value;
            }
        }

        /// <summary>
        /// Sends the action with a zero amount and an empty identifier.
        /// </summary>
        private BosSetDataResponse SendBosRequest(ChduAction action)
        {
            return this.SendBosRequestWithValue(action, 0, string.Empty);
        }

        /// <summary>A report of the unsent documents' state: refreshing the sending time is an activity, saving the state a heartbeat.</summary>
        private BosSetDataResponse SendBosRequest(ReportMode mode)
        {
            return this.SendBosRequest(mode == ReportMode.SaveState ? ChduAction.Heartbeat : ChduAction.Activity);
        }

        /// <summary>
        /// Returns null in watchdog mode None. Any exception, including one thrown while reading
        /// the response, becomes a response with StateCode 999 and the exception message.
        /// LastActivityTime and UserMessage change only on success.
        /// </summary>
        private Talterix.BosConnector.BosSetDataResponse SendBosRequestWithValue(ChduAction action, double sumaSended, string KonIntIdentifikator)
        {
            if (this.GetWatchDogMode() == PrireTiaAPIWatchDogMode.None)
            {
                return null;
            }
            TraceVerbose(StringResources.GetString(797363637));
            Talterix.BosConnector.BosSetDataResponse bosVal;
            try
            {
                bosVal = TaxisSite.SendWatchDogReport(GetWatchDogMode(), this, prireTia.GetChduStoredInfo(), action, sumaSended, KonIntIdentifikator);
                this.LastActivityTime = System.DateTime.Now;
                UserMessage = bosVal.GetValue(StringResources.GetString(797363673));
                return bosVal;
            }
            catch (Exception e)
            {
                Talterix.BosConnector.BosSetDataResponse res = new Talterix.BosConnector.BosSetDataResponse();
                res.StateCode = 999;
                res.Message = e.Message;
                return res;
            }
        }

        /// <summary>
        /// Null before the first initialization; InitializeSession replaces it at each stage, so it
        /// holds the latest known outcome.
        /// </summary>
        public PrireTiaAPIInitResult CurrentInitState
        {
            get
            {
                return currentInitState;
            }
        }

        /// <summary>
        /// InitializeSession calls this at several stages, so a partially completed initialization
        /// still leaves a state behind.
        /// </summary>
        internal void SetCurrentInitState(PrireTiaAPIInitResult initResult)
        {
            currentInitState = initResult;
        }

        /// <summary>
        /// Runs on the finalizer thread when the object is collected and reports the end action; in
        /// watchdog mode None nothing is sent.
        /// </summary>
        ~PrireTiaAPI()
        {
            SendBosRequest(ChduAction.Koniec);
        }

        /// <summary>
        /// A thrown exception aborts initialization after the earlier fields are already set. The
        /// successful local path ends with the watchdog setup and an optional daily closure.
        /// </summary>
        private PrireTiaAPIInitResult InitializeSession(PrireTiaAPISettings settings)
        {
            //--TRACE--
            if (!string.IsNullOrEmpty(settings.TraceFile) || settings.TraceLevel > 0)
            {
                // A bare file name yields an empty directory, so no directory is created for it.
                if (!string.IsNullOrEmpty(settings.TraceFile))
                {
                    string directory = Path.GetDirectoryName(settings.TraceFile);
                    if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }
                }
                // The trace writer is created even when only a level is given; the file name may
                // then be empty.
                this.traceWriter = new ReceiptBatch(settings.TraceFile, settings.TraceLevel);
            }
            //--END-TRACE--
            TraceVerbose("Init API");

            //--INIT--

            this.authorizedUser = settings.DKP;
            this.dic = settings.DIC;
            this.NazovEKasy = settings.NazovEKasy;
            this.IdEKasy = settings.IdEKasy;
            this.autoLoginOfflineDocuments = settings.AutoLoginOfflineDocuments;
            this.TimeToleranceSeconds = settings.MaxTimeDifference;
            // Online checks are skipped only when the DKP is this exact literal.
            this.skipOnlineChecks = settings.DKP == "9999999999";
            this.KeyStoreId = settings.Heslo;
            // The setting KontrolovatHodnotyPlatidiel is stored in checkPaymentValues as given,
            // with no inversion.
            this.checkPaymentValues = settings.KontrolovatHodnotyPlatidiel;
            this.financialStatementType = settings.TypDennejUzavierky;

            //REST {
            if (settings.ServiceSettings != null)
            {
                // REST mode marks the instance initialized and returns success without touching
                // the driver, the trace event, key store, clock check, watchdog or timer.
                this.restSettings = settings.ServiceSettings;
                this.isInitialized = true;
                PrireTiaAPIInitResult initResult = new PrireTiaAPIInitResult(new PrireTia.PrireTiaInitResult() { OK = true });
                SetCurrentInitState(initResult);
                TraceVerbose("Inicializacia externa");
                return initResult;
            }
            //--END-REST--

            PrireTia.PrireTia.TraceEvent += new PrireTia.PrireTia.TraceEventHandler(DispatchTrace);

            // Holds the stored key store first; it is reused later for the copy downloaded from
            // the server.
            PrireTia.WebClient.PrireTiaKeyStore keyStore;
            //--PrireTia.Init--
            CheckPrinterStatusEventHandler checkPrinterStatusHnd = null;
            // The printer-status callback is handed to the driver only when a print server URL is
            // configured; otherwise null is passed.
            if (settings.PrinterSettings != null && !string.IsNullOrEmpty(settings.PrinterSettings.Url))
            {
                this.printServerSettings = settings.PrinterSettings;
                checkPrinterStatusHnd = new CheckPrinterStatusEventHandler(CheckPrinterStatus);
            }
            // The driver result is not checked here; later steps still run on failure, and only
            // isInitialized reflects it.
            PrireTiaInitResult initResult1 = prireTia.Initialize(settings.BuildDriverSettings(prireTia.ToString(), skipOnlineChecks, GetLicenseKeyValue, checkPrinterStatusHnd));
            //--END-PrireTia.Init--
            WriteTrace();
            TraceVerbose("Znovaotvorenie CHDU");
            // A state is recorded immediately so it is available even if a later step throws.
            SetCurrentInitState(new PrireTiaAPIInitResult(initResult1));

            // The key store is read unless online checks are skipped and no password was given.
            if (!this.skipOnlineChecks || !string.IsNullOrEmpty(KeyStoreId))
            {
                keyStore = prireTia.GetKeyStore(KeyStoreId, true);
                if (keyStore != null)
                {
                    // The expiration is updated only when a key store is found; otherwise the
                    // previous value, MinValue on a fresh object, remains.
                    this.expirationDateAU = keyStore.ExpirationDate;
                }
            }

            // Readiness depends only on the driver initialization, not on the checks that follow.
            this.isInitialized = initResult1.OK;
            //--END-INIT--
            //--Zistenie platcovstva--
            try
            {
                IdentityData idData = prireTia.GetIdentityData(true);
                if (idData != null)
                {
                    this.isVatPayer = idData.JePlatca;
                }
            }
            catch (PrireTiaException e)
            {
                // The exception is rethrown unless online checks are skipped and the code is
                // MissingIdentityData; other exception types are not caught at all.
                if (!skipOnlineChecks || e.ErrorCode != (int)PrireTiaErrorCode.Chdu.MissingIdentityData)
                {
                    throw e;
                }
            }
            // The quantity precision is set on RegisterReceiptRequest statically, so it applies to
            // all instances.
            RegisterReceiptRequest.SetQuantityPrecision(prireTia.GetPrintSettings().QuantityPrecision);

            //--Kontrola Data a platnosti AU--
            PrireTiaStatusResult status = null;
            if (!skipOnlineChecks)
            {
                // Status is read only in online mode, and a non-null status later enables the
                // watchdog setup.
                status = prireTia.GetStatus();
                // A mismatch throws only when the driver reports a non-empty DKP; Init does not
                // catch this exception.
                if (!String.IsNullOrEmpty(status.DKP) && status.DKP != settings.DKP)
                {
                    throw new PrireTiaAPIException("Zadané DKP sa nezhduje s DKP v registračnom kľúči: " + settings.DKP + "!");
                }
            }

            //-----aktualiza
            ChduStoredInfo chduInfo = prireTia.GetChduStoredInfo();
            if (chduInfo != null)
            {
                // The license check runs only when the CHDU's last message version is lower than
                // the driver version. For example, 1.2 against 1.3 triggers it, and equal versions
                // skip it. A version that cannot be read also skips it.
                Version chduVersion = chduInfo.GetLastMessageVersion();
                if (chduVersion != null)
                {
                    Version drvVersion = BConvert.StringToVersion(prireTia.GetPrireTiaVersion());
                    if (drvVersion != null && chduVersion < drvVersion)
                    {
                        PrireTiaAPILicInfo au = GetLicenseInfo2();
                        if (au != null)
                        {
                            if (au.StateCode == 101)
                            {
                                // State 101 stops the device, clears the settings and returns
                                // failure code 101 with the license message.
                                this.ResetSettings();
                                PrireTiaAPIInitResult res = new PrireTiaAPIInitResult();
                                res.Message = au.Message;
                                res.OK = false;
                                res.ErrorCode = 101;
                                return res;
                            }
                            if (au.StateCode == 102)
                            {
                                // State 102 only adds a warning, and initialization continues.
                                initResult1.AddWarning(PrireTiaWarningCode.RupWarningWrongCHDUVersionWarning, au.Message);
                            }
                        }
                    }
                }
            }
            //--END-Kontrola Data a platnosti AU--
            //-----nacitanie servera

            if (!skipOnlineChecks && DatumExpiracieAU != DateTime.MinValue)
            {
                // Runs for Always, or for Expirating when fewer than 30 whole days remain. For
                // example, 29.5 days gives Days 29 and the check runs; 30.2 gives 30 and it is
                // skipped. An already-expired key gives a negative value and is checked.
                if (settings.KontrolaAu == ETypeCheckAU.Always || (settings.KontrolaAu == ETypeCheckAU.Expirating && (DatumExpiracieAU - DateTime.Now).Days < 30))
                {
                    try
                    {
                        // Status is read again here; a missing CHDU throws, and the catch blocks
                        // below turn that into a warning.
                        PrireTiaStatusResult chduStatus = prireTia.GetStatus();
                        if (!chduStatus.IsConnectedChdu)
                        {
                            throw new PrireTiaAPIException("Nie je možné získať sériové číslo CHDU! Nebol nahratý registračný kľúč?");
                        }
                        Talterix.BosConnector.BosSetDataResponse licenceVal = TaxisSite.DownloadAU(chduStatus.RegisterKey, chduStatus.ChduId, GetAssemblyVersion());
                        if (licenceVal != null)
                        {
                            PrireTiaAPIServerAU AU = new PrireTiaAPIServerAU(licenceVal);
                            if (AU != null)
                            {
                                // A DKP mismatch with the server copy adds a warning, and nothing
                                // is imported.
                                if (AU.DKP != this.DKP)
                                {
                                    initResult1.AddWarning(PrireTiaWarningCode.TaidAuCheckError, "DKP zadané do prevádzkového systému nesúhlasí s DKP registračného kľuča na serveri!");
                                }
                                else
                                {
                                    keyStore = PrireTia.WebClient.PrireTiaKeyStore.LoadFromXml(AU.AU, KeyStoreId);
                                    // The downloaded AU is imported only if its expiration is
                                    // strictly later than the one already stored.
                                    if (keyStore.ExpirationDate > DatumExpiracieAU)
                                    {
                                        NahrajAuParams prms = new NahrajAuParams();
                                        prms.AuthorityCode = AU.AU;
                                        prms.pass = this.KeyStoreId;
                                        prms.passOld = this.KeyStoreId;
                                        AuStatus resLoadAU = ImportAuRequest(prms);
                                        if (resLoadAU != null && resLoadAU.OK)
                                        {
                                            // After a successful import the whole initialization
                                            // runs again with the same settings, and its result is
                                            // returned; this run's warnings are dropped.
                                            PrireTiaAPIInitResult initNAU = this.InitializeSession(settings);
                                            return initNAU;
                                        }
                                    }
                                    else
                                    {
                                        initResult1.AddWarning(PrireTiaWarningCode.TaidAuCheckError, "Aktualizačný súbor je rovnaký alebo zastaralý na súbore v CHDU a nebol preto uložený!");
                                    }
                                }
                            }
                        }
                    }
                    catch (PrireTiaSvcException e)
                    {
                        // Service errors whose message starts with "Neobchodnik" are ignored;
                        // others become warnings prefixed with " << ".
                        if (!e.Message.StartsWith("Neobchodnik"))
                        {
                            initResult1.AddWarning(PrireTiaWarningCode.TaidAuCheckError, " << " + e.Message);
                        }
                    }
                    catch (Exception e)
                    {
                        initResult1.AddWarning(PrireTiaWarningCode.TaidAuCheckError, " << " + e.Message);
                    }
                }
            }

            //--kontrola casu servera

            DateTime networktime = NetworkTime.GetNetworkTime();
            // DateTime.MinValue means no network time was obtained, so the comparison is skipped.
            if (networktime > DateTime.MinValue)
            {
                double sec = Math.Abs((networktime - DateTime.Now).TotalSeconds);
                // The difference counts in either direction. For example, network 12:00:00 against
                // local 12:02:00 gives 120 s and a warning, while 90 s gives none. The message
                // shows the local time.
                if (sec > 100)
                {
                    initResult1.AddWarning(PrireTiaWarningCode.CasovaOdchylkaSystemu, "Rozdiel času nastaveného na počítači a reálneho času je viac ako 100 sec! Reálny čas: " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));
                }
            }

            //--TIMER--
            string watchDogUserMessage = string.Empty;
            // The watchdog is configured only when a status was read, that is, only in online
            // mode.
            if (status != null)
            {
                this.SetWatchDogMode(settings.WatchDogMode);
                // A custom URL equal to the literal "TAXIS" switches the mode to TaxisUrl and
                // clears the service settings on the caller's settings object.
                if (this.GetWatchDogMode() == PrireTiaAPIWatchDogMode.CustomUrl && settings.WatchDogSvcSettings != null && settings.WatchDogSvcSettings.Url == "TAXIS")
                {
                    this.SetWatchDogMode(PrireTiaAPIWatchDogMode.TaxisUrl);
                    settings.WatchDogSvcSettings = null;
                }
                // The timer runs only for the OnTimer event with a positive interval in seconds,
                // converted to milliseconds; 60 becomes 60000 ms. AutoReset makes it fire
                // repeatedly.
                if (settings.WatchDogEvent == PrireTiaAPIWatchDogEvent.OnTimer && settings.WatchDogTimer > 0)
                {
                    connectionTimer = new System.Timers.Timer(settings.WatchDogTimer * 1000);
                    connectionTimer.AutoReset = true;
                    connectionTimer.Enabled = true;
                    connectionTimer.Elapsed += new ElapsedEventHandler(OnConnectionTimerElapsed);
                }
                // A static assignment, so the watchdog service settings are shared by all
                // instances.
                TaxisSite.WatchDogSvcSettings = settings.WatchDogSvcSettings;
                try
                {
                    if (this.GetWatchDogMode() != PrireTiaAPIWatchDogMode.None)
                    {
                        // The initial report bypasses SendBosRequestWithValue, so LastActivityTime
                        // and UserMessage stay unchanged. A positive StateCode becomes a warning,
                        // and the message text is kept for CurrentInitState.
                        Talterix.BosConnector.BosSetDataResponse statusVal = TaxisSite.SendWatchDogReport(GetWatchDogMode(), this, prireTia.GetChduStoredInfo(), ChduAction.Ziaden, 0, string.Empty);
                        if (statusVal != null && statusVal.StateCode > 0)
                        {
                            initResult1.AddWarning(PrireTiaWarningCode.CasovaOdchylkaSystemu, "WatchDog: " + statusVal.StateCode + " -> " + statusVal.Message);
                        }
                        watchDogUserMessage = statusVal.GetValue(StringResources.GetString(797363673));
                    }
                }
                catch (Exception e)
                {
                    initResult1.AddWarning(PrireTiaWarningCode.CasovaOdchylkaSystemu, "WatchDog: " + e.Message);
                }
            }
            // Replaces the earlier state with one built from all the warnings gathered so far.
            SetCurrentInitState(new PrireTiaAPIInitResult(initResult1));
            CurrentInitState.UserMessage = watchDogUserMessage;
            //--END-TIMER--
            //--VYTVORENIE-DENNEJ-UZAVIERKY--
            if (settings.VytvoritDennuUzavierku)
            {
                // The closure result is ignored.
                this.CreateDailyClosure();
            }
            TraceStatus("Zavolanie Monitu pri otvoreni", CurrentInitState, true);
            WriteTrace();
            return CurrentInitState;
        }

        /// <summary>
        /// Restores the field defaults and sets financialStatementType to Full. The removal works
        /// on a new delegate because delegate equality compares target and method. restSettings,
        /// the watchdog mode, the static timer, expirationDateAU and currentInitState are left
        /// unchanged.
        /// </summary>
        private void ResetSettings()
        {
            authorizedUser = String.Empty;
            dic = String.Empty;
            this.NazovEKasy = String.Empty;
            this.IdEKasy = String.Empty;
            this.autoLoginOfflineDocuments = true;
            this.TimeToleranceSeconds = 0;
            this.skipOnlineChecks = false;
            this.KeyStoreId = string.Empty;
            this.checkPaymentValues = true;
            this.financialStatementType = ETypeFinantialStatement.Full;
            PrireTia.PrireTia.TraceEvent -= new PrireTia.PrireTia.TraceEventHandler(DispatchTrace);
            printServerSettings = null;
            isInitialized = false;
            if (prireTia != null)
            {
                // Stopping the device is skipped when no driver object exists.
                StopChduDevice();
            }
        }
        #endregion
    }
}
