/*
 * Connects the API layer to the local fiscal library (prireTia), the CHDU driver, an optional REST
 * back end and the TaxisSite/BOS services. Most receipt and print operations check restSettings
 * first: when it is set, the parameters are posted as JSON through PostRestAction/PostRestRequest,
 * and otherwise they run locally through prireTia and then report activity to BOS. Authorization
 * and license flows follow a fixed order: clock check, then prireTia.GetStatus, then DIC/DKP
 * comparison, then the local change, then a TaxisSite notification. TraceInfo, TraceWarning,
 * TraceError and TraceVerbose all feed DispatchTrace, and WriteTrace flushes the shared
 * traceWriter after HTTP calls and receipts. FindBlockByDate, FindBlockIndex and ReadMessageStamp
 * work together to locate messages in the driver's block storage by date.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Services;
using System.Xml;
using System.IO;
using System.Threading;
using System.Net;
using static Talterix.BosConnector;
using PrireTia;
using System.Timers;

namespace PrireTiaAPI
{
    public partial class PrireTiaAPI
    {
        #region Metody


        #region HLAVNE

        /// <summary>
        /// Handles the driver's printer-status query by asking the print server over HTTP and
        /// copying its answer into the event args. If printServerSettings is null, the handler
        /// returns without touching e, and the driver keeps whatever defaults the args already
        /// carry.
        /// </summary>
        private void CheckPrinterStatus(object sender, PrireTia.CHDU.CheckPrinterStatusEventArgs e)
        {
            if (printServerSettings != null)
            {
                // The request body is a JSON PrinterPars whose id is the printer name taken from
                // the event, for example {"id":"P1"}, sent as UTF-8 with an explicit
                // ContentLength.
                string sUrl = printServerSettings.Url + "/checkprinter";

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(sUrl);
                if (printServerSettings.Timeout > 0) request.Timeout = printServerSettings.Timeout;

                PrinterPars prms = new PrinterPars();
                prms.id = e.Printer;

                string putData = JsonHelper.Serialize(prms);
                byte[] reqData;
                string rspData = string.Empty;
                PrinterStatus spRsp = null;
                request.Method = "POST";
                System.Net.HttpWebResponse response = null;
                try
                {
                    reqData = System.Text.Encoding.UTF8.GetBytes(putData);
                    request.ContentType = "application/json";
                    request.ContentLength = reqData.Length;
                    using (var stream = request.GetRequestStream())
                        stream.Write(reqData, 0, reqData.Length);
                    response = (System.Net.HttpWebResponse)request.GetResponse();
                    using (var reader = new StreamReader(response.GetResponseStream()))
                        rspData = reader.ReadToEnd();
                    // The `as` cast turns a response that does not deserialize into a
                    // PrinterStatus into null, and the null check further down then leaves e
                    // unchanged.
                    spRsp = JsonHelper.Deserialize(rspData, typeof(PrinterStatus)) as PrinterStatus;
                }
                catch (Exception exc)
                {
                    // Any failure (connection, timeout, HTTP error status, bad JSON) is reported
                    // as not ready with code -1, and the stack trace is included in the message so
                    // the caller sees where the failure came from.
                    spRsp = new PrinterStatus()
                    {
                        code = -1,
                        isReady = false,
                        message = exc.Message + Environment.NewLine + exc.StackTrace
                    };
                }
                finally
                {
                    // Flushes the trace on every path, whether or not the request succeeded.
                    WriteTrace();
                }

                // Only a non-null status is copied, so a successful call that returned an
                // unparsable body leaves the args as they were.
                if (spRsp != null)
                {
                    e.IsReady = spRsp.isReady;
                    e.Message = spRsp.message;
                    e.StatusCode = spRsp.code;
                }
            }
        }

        /// <summary>
        /// Heartbeat
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnConnectionTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Sends a heartbeat only when nothing has updated LastActivityTime for longer than one
            // timer interval. For example, with a 60000 ms interval and the last activity 90 s
            // ago, the idle time is 90000 > 60000 and a Heartbeat is sent; at 30 s idle nothing is
            // sent.
            if ((DateTime.Now - this.LastActivityTime).TotalMilliseconds > connectionTimer.Interval)
            {
                SendBosRequest(ChduAction.Heartbeat);
            }
        }

        private PrireTia.CHDU.ChduDriver GetChduDriver()
        {
            return PrireTia.PrireTia.ChduDriver;
        }

        /// <summary>
        /// Resolves a setting value for internet activation, and only the LicenseKey parameter is
        /// handled. The value must be a LicenseKeySettings; any other object, including null,
        /// yields an empty string.
        /// </summary>
        private object GetLicenseKeyValue(SettingParamNames param, object value)
        {
            object retVal = null;

            if (param == SettingParamNames.LicenseKey)
            {
                PrireTia.LicenseKeySettings lks = value as PrireTia.LicenseKeySettings;

                if (lks != null)
                {
                    try
                    {
                        // Requests the license key from TaxisSite with an empty license envelope
                        // and the current assembly version, and returns only its LicenciaId.
                        PrireTiaLicencia tdl = TaxisSite.DajLicencnyKluc(lks.RegisterKey, lks.ChduId, lks.Dic, lks.Dkp, string.Empty, GetAssemblyVersion());
                        retVal = tdl.LicenciaId;
                    }
                    catch (Exception)
                    {
                        // Any service failure is swallowed here and turned into an empty string,
                        // so callers cannot tell a failed lookup from a missing key.
                        retVal = string.Empty;
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                // Every parameter other than LicenseKey throws, so a caller that loads or saves
                // other settings through this path must handle NotImplementedException.
                throw new NotImplementedException(string.Format("Ukladanie/Nacitanie parametra '{0}' nie je podporovane v aktivacii cez Internet.", param));
            }

            return retVal;
        }

        /// <summary>
        /// Posle udalost TraceInfo a ulozi ju aj do suboru
        /// </summary>
        /// <param name="traceInfo"></param>
        internal void TraceInfo(string traceInfo)
        {
            // Each Trace* wrapper builds a fresh TraceEventPars with only Message and EventType
            // set, so in DispatchTrace the Exception field stays null for these calls.
            PrireTia.PrireTia.TraceEventPars pars = new PrireTia.PrireTia.TraceEventPars();
            pars.Message = traceInfo;
            pars.EventType = PrireTia.PrireTia.TraceEventType.Info;
            DispatchTrace(pars);
        }

        /// <summary>
        /// Posle udalost TraceError a ulozi ju aj do suboru
        /// </summary>
        /// <param name="traceError"></param>
        internal void TraceError(string traceError)
        {
            PrireTia.PrireTia.TraceEventPars pars = new PrireTia.PrireTia.TraceEventPars();
            pars.Message = traceError;
            pars.EventType = PrireTia.PrireTia.TraceEventType.Error;
            DispatchTrace(pars);
        }

        /// <summary>
        /// Logs a TaxisStatus in one line, and a null status is ignored. A positive ErrorCode takes
        /// precedence over WarningCode; both cases produce "text\terr=E\tW\tmessage". For example,
        /// ErrorCode 0, WarningCode 8 and Message "x" with text "SendReceipt:" become the warning
        /// "SendReceipt:\terr=0\t8\tx".
        /// </summary>
        internal void TraceStatus(string traceInfo, TaxisStatus status, bool showOk)
        {
            if (status == null)
            {
                return;
            }

            if (status.ErrorCode > 0)
            {
                TraceInfo(traceInfo + "\terr=" + status.ErrorCode + "\t" + status.WarningCode + "\t" + status.Message);
            }
            else if (status.WarningCode > 0)
            {
                TraceWarning(traceInfo + "\terr=" + status.ErrorCode + "\t" + status.WarningCode + "\t" + status.Message);
            }
            else 
            {
                // A clean status is logged only when showOk is true, and then at Verbose level as
                // "text OK: message". RegisterReceipt passes false, so successful receipts add
                // nothing here.
                if (showOk)
                {
                    TraceVerbose(traceInfo + " OK: " + status.Message);
                }
            }
        }

        /// <summary>
        /// Posle udalost TraceWarning a ulozi ju aj do suboru
        /// </summary>
        /// <param name="traceWarning"></param>
        internal void TraceWarning(string traceWarning)
        {
            PrireTia.PrireTia.TraceEventPars pars = new PrireTia.PrireTia.TraceEventPars();
            pars.Message = traceWarning;
            pars.EventType = PrireTia.PrireTia.TraceEventType.Warning;
            DispatchTrace(pars);
        }

        /// <summary>
        /// Posle udalost TraceVerbose a ulozi ju aj do suboru
        /// </summary>
        /// <param name="traceVerbose"></param>
        internal void TraceVerbose(string traceVerbose)
        {
            PrireTia.PrireTia.TraceEventPars pars = new PrireTia.PrireTia.TraceEventPars();
            pars.Message = traceVerbose;
            pars.EventType = PrireTia.PrireTia.TraceEventType.Verbose;
            DispatchTrace(pars);
        }



        /// <summary>
        /// Central sink for all trace levels: it writes to the trace file when a writer exists and
        /// then always raises the OnTrace event.
        /// </summary>
        private void DispatchTrace(PrireTia.PrireTia.TraceEventPars pars)
        {
            if (this.traceWriter != null)
            {
                // Empty messages are not written to the file, but they still reach OnTrace below.
                if (!string.IsNullOrEmpty(pars.Message))
                {
                    if (pars.Exception != null)
                    {
                        // When an exception is attached, its message is appended after a tab so
                        // the file line keeps both texts.
                        this.traceWriter.Write(pars.EventType, pars.Message + "\t" + pars.Exception.Message);
                    }
                    else
                    {
                        this.traceWriter.Write(pars.EventType, pars.Message);
                    }
                }
            }
            // Raised even when traceWriter is null, so event subscribers receive traces whether or
            // not file logging is configured.
            OnTrace(new PrireTiaAPITraceArgs(pars));
        }

        /// <summary>
        /// Zastavenie kontrolovania vlozeneho fiskalneho modulu
        /// </summary>
        private void StopChduDevice()
        {
            // Does nothing when the library has no driver instance.
            PrireTia.CHDU.ChduDriver chduDrv = GetChduDriver();

            if (chduDrv != null)
            {
                chduDrv.StopDevice();
            }
        }

        /// <summary>
        /// Prihlasenie klucom taxis
        /// </summary>
        /// <param name="xml">taxis key</param>
        /// <param name="pin">heslo</param>
        /// <returns></returns>
        private PrireTiaAPIInitResult SetAuthData(string xml, string pin)
        {
            //overim, ci som registrovany
            TaxisStatus tst = CheckClock(true);
            // If the clock check fails, its status is returned as the result and authorization is
            // not attempted; clock problems come back as a result, while a missing registration
            // comes back as an exception.
            if (!tst.OK)
            {
                return new PrireTiaAPIInitResult(tst);
            }
            PrireTia.PrireTiaStatusResult st = prireTia.GetStatus();
            if (string.IsNullOrEmpty(st.RegisterKey))
            {
                throw new PrireTiaAPIException("Pokladnica nie je registrovana!");
            }
            // Over kluc ostatne kontrolujem az v PrireTia.SetAuthData
            string drvDic = InitializationDriverDataExt.ReadDicFromLastMessage(GetChduDriver());
            // A DIC recorded in the driver's last initialization message binds the module to one
            // company. The key store decoded from xml and pin must carry the same DIC before
            // prireTia.SetAuthData is called.
            if (!string.IsNullOrEmpty(drvDic))
            {
                PrireTia.WebClient.PrireTiaKeyStore ks = PrireTia.WebClient.PrireTiaKeyStore.LoadFromXml(xml, pin);
                if (ks.DIC != drvDic)
                {
                    throw new PrireTiaAPIException("Cinnost modulu bola inicializovana pre DIC inej firmy. DIC=" + drvDic);
                }
            }
            // Only after prireTia accepts the key does the status get re-read, so that the
            // register key, CHDU id and expiration date reported to TaxisSite.PoznacAU are the
            // updated ones.
            PrireTiaAPIInitResult res = new PrireTiaAPIInitResult(prireTia.SetAuthData(xml, pin));
            if (res.OK)
            {
                // dokazal som autorizovat, zapisem hlasku o tom, ze sme dorucili taxis kluc v danej verzii
                try
                {
                    st = prireTia.GetStatus();
                    TaxisSite.PoznacAU(st.RegisterKey, st.ChduId, st.ExpirationDate);
                }
                catch (PrireTiaSvcException ex)
                {
                    // The local authorization has already been stored when this notification
                    // fails, so the exception does not mean the key was rejected.
                    throw new PrireTiaAPIException(ex.Message);
                }
            }

            return res;
        }

        /// <summary>
        /// Znovu prihlasenie klucom taxis a hesolm
        /// </summary>
        /// <param name="prms">taxis kluc a heslo</param>
        /// <returns></returns>
        public PrireTiaAPIInitResult resetAU(ResetAuParams prms)
        {
            //overim, ci som registrovany
            TaxisStatus tst = CheckClock(true);
            // Same preconditions as SetAuthData: the clock check is returned as a result, and a
            // missing register key throws.
            if (!tst.OK)
            {
                return new PrireTiaAPIInitResult(tst);
            }
            PrireTia.PrireTiaStatusResult st = prireTia.GetStatus();
            if (string.IsNullOrEmpty(st.RegisterKey))
            {
                throw new PrireTiaAPIException("Pokladnica nie je registrovana!");
            }
            PrireTiaAPIInitResult res = null;
            PrireTia.CHDU.ChduDriver drv = GetChduDriver();
            // specialny pripad ak este neposlalo ani jednu spravu
            if (drv != null && st.WriteAU && st.ExistsIU && drv.IsUsed())
            {
                PrireTia.WebClient.PrireTiaKeyStore ks = PrireTia.WebClient.PrireTiaKeyStore.LoadFromXml(prms.Xml, prms.Heslo);
                if (ks.DIC != st.DIC)
                {
                    throw new PrireTiaAPIException("Cinnost modulu bola inicializovana pre DIC inej firmy.");
                }
                // The block-check message must be written first. Only if that write returns true
                // are the device stopped and reset, the identity data cleared, and a full
                // SetAuthData run, which repeats the clock and registration checks. If the write
                // returns false, res stays null and the normal reset path below runs.
                if (InitializationDriverDataExt.WriteInitializationMessage(drv, "BLOCK_CHECK_IU", ks.DIC))
                {
                    drv.StopDevice();
                    drv.ResetDevice();
                    ClearIdentityData(prireTia);
                    res = SetAuthData(prms.Xml, prms.Heslo);
                }
            }
            if (res == null)
            {
                // Normal path: the same DIC guard as in SetAuthData, followed by
                // prireTia.ResetAuthData instead of SetAuthData.
                string drvDic = InitializationDriverDataExt.ReadDicFromLastMessage(drv);
                if (!string.IsNullOrEmpty(drvDic))
                {
                    PrireTia.WebClient.PrireTiaKeyStore ks = PrireTia.WebClient.PrireTiaKeyStore.LoadFromXml(prms.Xml, prms.Heslo);
                    if (ks.DIC != drvDic)
                    {
                        throw new PrireTiaAPIException("Cinnost modulu bola inicializovana pre DIC inej firmy. DIC=" + drvDic);
                    }
                }
                res = new PrireTiaAPIInitResult(prireTia.ResetAuthData(prms.Xml, prms.Heslo));
            }
            // On success, TaxisSite is notified with freshly read status values, and a
            // PrireTiaSvcException from that notification is rethrown as PrireTiaAPIException.
            if (res.OK)
            {
                // dokazal som autorizovat, zapisem hlasku o tom, ze sme dorucili taxis kluc v danej verzii
                try
                {
                    st = prireTia.GetStatus();
                    TaxisSite.PoznacAU(st.RegisterKey, st.ChduId, st.ExpirationDate);
                }
                catch (PrireTiaSvcException ex)
                {
                    throw new PrireTiaAPIException(ex.Message);
                }
            }
            return res;
        }

        /// <summary>
        /// priprava a vytlacenie reportu o pokladnici
        /// </summary>
        /// <returns></returns>
        private string PrintTaxisInfo(bool finalPrint)
        {
            // Collects the TaxisInfo report values as named template parameters for the DPISPOKL
            // template. Dates equal to DateTime.MinValue print as empty text; other dates use the
            // dd.MM.yyyy HH:mm format.
            PrintParams dt = new PrintParams();
            TaxisInfoStatus tis = TaxisInfo();
            // The PocetDokladov parameter is filled from PosledneCisloDokladu, so the printed
            // count is the last receipt number.
            dt.AddPrintParam("PocetNeprihlasenych", tis.PocetNeprihlasenych.ToString())
              .AddPrintParam("DatumNajstarsejSpravy", tis.DatumNajstarsejSpravy > DateTime.MinValue ? tis.DatumNajstarsejSpravy.ToString("dd.MM.yyyy HH:mm") : string.Empty)
              .AddPrintParam("JeVynimka48", tis.JeVynimka48 ? "Ano" : "Nie")
              .AddPrintParam("Verzia", tis.Chdu.Verzia)
              .AddPrintParam("SerioveCislo", tis.Chdu.SerioveCislo)
              .AddPrintParam("ExterneSerioveCislo", tis.Chdu.ExterneSerioveCislo)
              .AddPrintParam("PocetBlokov", tis.Chdu.PocetBlokov.ToString())
              .AddPrintParam("Message", tis.Message)
              .AddPrintParam("VerziaCHDU", tis.Verzia)
              .AddPrintParam("DatumPoslednehoDokladu", tis.DatumPoslednehoDokladu > DateTime.MinValue ? tis.DatumPoslednehoDokladu.ToString("dd.MM.yyyy HH:mm") : string.Empty)
              .AddPrintParam("PocetDokladov", tis.PosledneCisloDokladu.ToString())
              .AddPrintParam("Total", tis.Total.ToString())
              .AddPrintParam("DatumPoslednejUzavierky", tis.DatumPoslednejUzavierky > DateTime.MinValue ? tis.DatumPoslednejUzavierky.ToString("dd.MM.yyyy HH:mm") : string.Empty);
            PrireTiaAPITlacTextParams TlacDokladuPars = new PrireTiaAPITlacTextParams();
            TlacDokladuPars.SablonaId = "DPISPOKL";
            TlacDokladuPars.PrintParams = dt;
            // finalPrint chooses between a Final print and a Preview. Either way the text produced
            // by PrintTemplatedText is returned to the caller.
            TlacDokladuPars.TlacVystup = (finalPrint) ? TlacVystup.Final : TlacVystup.Preview;
            return PrintTemplatedText(TlacDokladuPars);
        }

        /// <summary>
        /// Zisti a strasi vyberove udaje o pokladnici
        /// </summary>
        /// <returns></returns>
        private PrireTiaAPIAktInfo GetVersionInfo()
        {
            // Needs an online CHDU, because the register key and CHDU id sent to
            // TaxisSite.InfoOVerzii come from the live status.
            PrireTia.PrireTiaStatusResult st = prireTia.GetStatus();
            if (!st.IsConnectedChdu)
            {
                throw new PrireTiaAPIException("Pokladnica nie je online.");
            }

            BosSetDataResponse dr = TaxisSite.InfoOVerzii(st.RegisterKey, st.ChduId, GetAssemblyVersion());

            return new PrireTiaAPIAktInfo(dr);
        }

        /// <summary>
        /// Zisti stav pokladnice a licencie
        /// </summary>
        /// <returns></returns>
        private PrireTiaAPILicInfo GetLicenseInfo()
        {
            // Zisti vyberove udaje
            PrireTia.PrireTiaStatusResult st = prireTia.GetStatus();
            // Requires an online CHDU and a non-empty authorizedUser; either missing throws before
            // any service call.
            if (!st.IsConnectedChdu)
            {
                throw new PrireTiaAPIException("Pokladnica nie je online.");
            }

            string dkp = this.authorizedUser;
            if (string.IsNullOrEmpty(this.authorizedUser))
            {
                throw new PrireTiaAPIException("Chyba DKP podnikatela.");
            }

            // With skipOnlineChecks set, an authorizedUser containing "***" is replaced by the DKP
            // from the CHDU status before it is sent.
            if (skipOnlineChecks)
            {
                // DKP zo statusu
                if (dkp == null || dkp.Contains("***")) dkp = st.DKP;
            }

            // The version sent is the library's own GetPrireTiaVersion, not the assembly version
            // that the other TaxisSite calls use; it stays empty if prireTia is null.
            string apiVersion = string.Empty;
            if (prireTia != null)
                apiVersion = prireTia.GetPrireTiaVersion();

            // Posli udaje
            BosSetDataResponse dr = TaxisSite.InfoOLicencii(st.RegisterKey, st.ChduId, dkp ?? string.Empty, apiVersion);

            return new PrireTiaAPILicInfo(dr);
        }

        /// <summary>
        /// Zisti stav pokladnice a licencii, vola funkciu s novymi parametrami
        /// </summary>
        /// <returns></returns>
        private PrireTiaAPILicInfo GetLicenseInfoV2()
        {
            // Zisti vyberove udaje
            PrireTia.PrireTiaStatusResult st = prireTia.GetStatus();
            // Same checks and DKP substitution as GetLicenseInfo; the only difference is that the
            // data go to TaxisSite.InfoOLicencii_v2.
            if (!st.IsConnectedChdu)
            {
                throw new PrireTiaAPIException("Pokladnica nie je online.");
            }

            string dkp = this.authorizedUser;
            if (string.IsNullOrEmpty(this.authorizedUser))
            {
                throw new PrireTiaAPIException("Chyba DKP podnikatela.");
            }

            if (skipOnlineChecks)
            {
                // DKP zo statusu
                if (dkp == null || dkp.Contains("***"))
                    dkp = st.DKP;
            }

            string apiVersion = string.Empty;
            if (prireTia != null)
                apiVersion = prireTia.GetPrireTiaVersion();

            // Posli udaje
            
            BosSetDataResponse dr = TaxisSite.InfoOLicencii_v2(st.RegisterKey, st.ChduId, dkp ?? string.Empty, apiVersion);

            return new PrireTiaAPILicInfo(dr);
        }

        /// <summary>
        /// Akktivuje zakupenu licenciu
        /// </summary>
        /// <returns></returns>
        private PrireTiaAPIInitResult ActivateLicense(string licObalka)
        {
            // Activation needs an existing user (AU) key on the register. This check runs before
            // the clock check, so a missing key throws even when the clock is also wrong.
            PrireTiaStatusResult st = prireTia.GetStatus();
            if (!st.ExistsAU)
            {
                throw new PrireTiaAPIException("Na pokladnici nebola vykonana inicializacia pouzivatelskym kluc. taxis. Nie je mozne vykonat inicializaciu licencneho kluca pokym na pokladnici nebude inicializacny kluc.");
            }

            TaxisStatus tst = CheckClock(true);
            if (!tst.OK)
            {
                return new PrireTiaAPIInitResult(tst);
            }

            // Spracujem inicializacny XML
            string dic = string.Empty;
            string dkp = string.Empty;
            try
            {
                XmlDocument xd = new XmlDocument();
                // With XmlResolver set to null, external DTDs and entities referenced by the
                // envelope are not fetched while it is loaded.
                xd.XmlResolver = null;
                xd.LoadXml(licObalka);
                XmlNamespaceManager nsm = new XmlNamespaceManager(xd.NameTable);
                nsm.AddNamespace("nsInitialisation", "http://schemas.datacontract.org/2004/07/Talterix.BosConnector");
                // Both values are read from the TaxNumerator root in the namespace registered
                // above. The CompanyTIN text becomes dic and the RegistrationKey text becomes dkp,
                // and both must be present and non-empty.
                XmlNode xnDic = xd.SelectSingleNode(@"/nsInitialisation:TaxNumerator/nsInitialisation:CompanyTIN", nsm);
                XmlNode xnDkp = xd.SelectSingleNode(@"/nsInitialisation:TaxNumerator/nsInitialisation:RegistrationKey", nsm);
                if (xnDic == null || xnDkp == null || string.IsNullOrEmpty(xnDic.InnerText) || string.IsNullOrEmpty(xnDkp.InnerText))
                {
                    throw new PrireTiaSvcException("Neplatny format licencneho kluca");
                }
                dic = xnDic.InnerText;
                dkp = xnDkp.InnerText;
            }
            catch (Exception ex)
            {
                // The catch also receives the format exception thrown just above, so every parse
                // failure leaves here as a PrireTiaSvcException prefixed with "Chyba pri aktivacii
                // licencie: ".
                throw new PrireTiaSvcException("Chyba pri aktivacii licencie: " + ex.Message);
            }
            // The envelope is compared only against values already stored on the register; an
            // empty DIC or DKP in the status accepts any value.
            if (!string.IsNullOrEmpty(st.DIC) && st.DIC != dic)
            {
                throw new PrireTiaAPIException("Zadali ste iny DIC nez je na pokladnici.");
            }
            if (!string.IsNullOrEmpty(st.DKP) && st.DKP != dkp)
            {
                throw new PrireTiaAPIException("Zadali ste iny DIC nez je na pokladnici.");
            }

            PrireTiaLicencia tdl = null;
            try
            {
                // The full envelope is sent to TaxisSite together with the parsed DIC and DKP;
                // service errors are rethrown as PrireTiaAPIException before anything is stored
                // locally.
                tdl = TaxisSite.DajLicencnyKluc(st.RegisterKey, st.ChduId, dic, dkp, licObalka, GetAssemblyVersion());
            }
            catch (PrireTiaSvcException ex)
            {
                throw new PrireTiaAPIException(ex.Message);
            }

            // The envelope is stored as identity data whatever state the service returned. The
            // service state then only adds a warning or triggers activation.
            PrireTiaAPIInitResult res = new PrireTiaAPIInitResult(prireTia.SetIdentityData(licObalka));

            // A non-zero StateCode with a message becomes warning 8 on the result. A zero
            // StateCode with a LicenciaId activates the license. Any other combination adds
            // nothing.
            if (tdl.StateCode != 0 && !string.IsNullOrEmpty(tdl.Message))
            {
                res.AddWarning(8, tdl.Message);
            }
            else if (tdl.StateCode == 0 && !string.IsNullOrEmpty(tdl.LicenciaId))
            {
                AktivaciaLicenciePars asd = new AktivaciaLicenciePars();
                asd.Dic = dic;
                asd.Dkp = dkp;
                asd.LicencnyKluc = tdl.LicenciaId;

                AktivaciaLicencie(asd);
            }
            return res;
        }

        /// <summary>
        /// Rest API - odsiela
        /// </summary>
        /// <param name="prms"></param>
        /// <returns></returns>
        private object PostRestAction(object prms)
        {
            // prms must implement IRestApiParams, which supplies both the resource path and the
            // response type; any other object fails at this cast with InvalidCastException.
            string sResourceUrl = ((IRestApiParams)prms).GetRestAction();
            Type respType = ((IRestApiParams)prms).GetResponseType();

            return PostRestRequest(prms, sResourceUrl, respType);
        }

        /// <summary>
        /// Rest API - odosiela, dopyt na web caast
        /// </summary>
        /// <param name="prms"></param>
        /// <param name="sResourceUrl"></param>
        /// <param name="respType"></param>
        /// <returns></returns>
        private object PostRestRequest(object prms, string sResourceUrl, Type respType)
        {
            string sUrl = restSettings.Url + sResourceUrl;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(sUrl);
            if (restSettings.Timeout > 0) request.Timeout = restSettings.Timeout;

            string putData = JsonHelper.Serialize(prms);
            string rspData = string.Empty;

            TraceVerbose("Rest Api Send Data: " + putData);

            // Builds an HTTP Basic header from Base64 of "user:password". In DKP mode the pair is
            // DKP and Heslo; otherwise it is a fixed user name with DKP as the password.
            if (restSettings.AuthorizationType == EAuthorizationType.DKP)
            {
                request.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(this.DKP + ":" + this.Heslo)));
            }
            else
            {
                request.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("gina:" + this.DKP)));
            }

            request.Method = "POST";
            
            HttpWebResponse response = null;
            
            object retVal = null;
                
            try
            {
                byte[] reqData = System.Text.Encoding.UTF8.GetBytes(putData);
                request.ContentType = "application/json";
                request.ContentLength = reqData.Length;
                using (var stream = request.GetRequestStream())
                    stream.Write(reqData, 0, reqData.Length);
                response = (HttpWebResponse)request.GetResponse();
                using (var reader = new StreamReader(response.GetResponseStream()))
                    rspData = reader.ReadToEnd();

                TraceVerbose("Rest Api Response: " + rspData);

                // typeof(void) means no response body is expected, so null is returned without
                // parsing. Otherwise the JSON is deserialized into respType, and the caller casts
                // it.
                retVal = respType == typeof(void) ? null : JsonHelper.Deserialize(rspData, respType);
            }
            catch (Exception ex)
            {
                // Every failure is traced with its stack and rethrown as PrireTiaAPIException that
                // keeps the original as inner exception; the finally block still flushes the
                // trace.
                TraceVerbose("Rest Api ERR: " + ex.Message + "\t" + ex.StackTrace);
                throw new PrireTiaAPIException(ex.Message, ex);
            }
            finally
            {
                WriteTrace();
            }

            return retVal;
        }

        /// <summary>
        /// podporuje platby openrowpayment - dobierka
        /// </summary>
        /// <param name="paramsForPLatby"></param>
        /// <returns></returns>
        private PrireTiaAPISendStatus SendPaymentReceipt(UhradaFakturyParams paramsForPLatby)
        {
            // Chooses the back end: with restSettings the payment goes to the REST service;
            // without it the payment is registered locally through RegisterReceipt.
            if (restSettings != null)
            {
                return (PrireTiaAPISendStatus)PostRestAction(paramsForPLatby);
            }
            else
            {
                return RegisterReceipt(paramsForPLatby);
            }
        }

        /// <summary>
        /// Forces the deposit amount positive before either back end sees it, so -150 and 150 are
        /// both sent as 150.
        /// </summary>
        private PrireTiaAPISendStatus SendDepositReceipt(VkladParams paramsForPLatby)
        {
            paramsForPLatby.TotalWithoutVat = Math.Abs(paramsForPLatby.TotalWithoutVat);
            
            if (restSettings != null)
            {
                return (PrireTiaAPISendStatus)PostRestAction(paramsForPLatby);
            }
            else
            {
                return RegisterReceipt(paramsForPLatby);
            }
        }

        /// <summary>
        /// Forces the withdrawal amount negative, so 150 becomes -150 and -150 stays -150,
        /// whichever back end is used.
        /// </summary>
        private PrireTiaAPISendStatus SendWithdrawalReceipt(VyberParams paramsForPLatby)
        {
            paramsForPLatby.TotalWithoutVat = -1 * Math.Abs(paramsForPLatby.TotalWithoutVat);

            if (restSettings != null)
            {
                return (PrireTiaAPISendStatus)PostRestAction(paramsForPLatby);
            }
            else
            {
                return RegisterReceipt(paramsForPLatby);
            }
        }

        /// <summary>
        /// Nahratie dat na server
        /// </summary>
        /// <param name="data"></param>
        /// <param name="verzia"></param>
        /// <returns></returns>
        private TaxisStatus UploadChduData(byte[] data, string verzia)
        {
            // Requires an online CHDU; the data and version string are passed unchanged to
            // TaxisSite.NahrajChduData with the current register key and CHDU id.
            PrireTia.PrireTiaStatusResult st = prireTia.GetStatus();
            if (!st.IsConnectedChdu)
            {
                throw new PrireTiaAPIException("Pokladnica nie je online.");
            }

            return TaxisSite.NahrajChduData(st.RegisterKey, st.ChduId, data, verzia);
        }

        /// <summary>
        /// Zisti, ci pre verziu existuju upgrady
        /// </summary>
        /// <returns></returns>
        private PrireTiaAPIVerzia GetVersion(PrireTiaAPIVerziaParams prms)
        {
            // Requires an online CHDU and asks TaxisSite for version information about
            // prms.Verzia.
            PrireTia.PrireTiaStatusResult st = prireTia.GetStatus();
            if (!st.IsConnectedChdu)
            {
                throw new PrireTiaAPIException("Pokladnica nie je online.");
            }

            return TaxisSite.DajVerziu(st.RegisterKey, st.ChduId, prms.Verzia);
        }


        /// <summary>
        /// Podporuje pokladnicny doklad
        /// </summary>
        /// <param name="paramsForPLatby"></param>
        /// <returns></returns>
        private PrireTiaAPISendStatus SendCashReceipt(PokladnicnyDokladParams paramsForPLatby)
        {
            // Same REST or local choice as the payment receipts, with no change to the amounts.
            if (restSettings != null)
            {
                return (PrireTiaAPISendStatus)PostRestAction(paramsForPLatby);
            }
            else
            {
                return RegisterReceipt(paramsForPLatby);
            }
        }

        /// <summary>
        /// Same REST or local choice; the parameters are passed through unchanged.
        /// </summary>
        private PrireTiaAPISendStatus SendInvalidReceipt(NeplatnyDokladParams paramsForPLatby)
        {
            if (restSettings != null)
            {
                return (PrireTiaAPISendStatus)PostRestAction(paramsForPLatby);
            }
            else
            {
                return RegisterReceipt(paramsForPLatby);
            }
        }

        /// <summary>
        /// Sends already prepared receipt XML straight to prireTia, without RegisterReceipt's
        /// initialization check, daily closure, clock check or BOS activity report.
        /// </summary>
        private PrireTiaAPISendStatus SendReceiptXml(string data, TlacVystup vystup)
        {
            PrireTia.PrireTiaSendRequest req = new PrireTia.PrireTiaSendRequest();
            req.DataXml = data;
            req.Print = vystup;
            return new PrireTiaAPISendStatus(prireTia.SendReceipt(req));
        }

        /// <summary>
        /// Vytlacenie textu
        /// </summary>
        /// <param name="TlacParams"></param>
        private bool PrintPlainText(PrireTiaAPITlacTextParams TlacParams)
        {
            // With REST, the service's JSON answer is cast to bool. Locally, the drawer is opened
            // first when requested, the text is printed, Activity is reported to BOS, and true is
            // returned.
            if (restSettings != null)
            {
                return (bool)PostRestAction(TlacParams);
            }
            else
            {
                if (TlacParams.OtvorZasuvku)
                {
                    OtvorZasuvkuPars ozp = new OtvorZasuvkuPars();
                    ozp.Typ = TypZasuvky.X;
                    OtvorZasuvku(ozp);
                }

                prireTia.PrintPlainText(TlacParams.Text, TlacParams.NahraditRiadiaceZnaky, TlacParams.Printer);

                SendBosRequest(ChduAction.Activity);
                return true;
            }
        }

        /// <summary>
        /// Zapisuje log.
        /// </summary>
        public void WriteTrace()
        {
            // Flushes buffered trace lines; it does nothing when no trace writer is configured.
            if (this.traceWriter != null)
            {
                this.traceWriter.Flush();
            }
        }

        /// <summary>
        /// Tlaci report definovany TlacTextuParams
        /// </summary>
        /// <param name="TlacParams"></param>
        /// <returns>Report ostavajuci na bezny tlac alebo tlac poslednej kopie</returns>
        private string PrintTemplatedText(PrireTiaAPITlacTextParams TlacParams)
        {

            // The REST path posts to the fixed "/PrintPlainTextTemplated" resource and expects a
            // string back, instead of using the IRestApiParams routing.
            if (restSettings != null)
            {
                return (string)PostRestRequest(TlacParams, "/PrintPlainTextTemplated", typeof(string));
            }
            else
            {
                // Locally, the template is filled before the drawer opens, so a template error
                // throws before the drawer moves or anything is printed.
                string textPrintu = TlacParams.Parse();


                if (TlacParams.OtvorZasuvku)
                {
                    OtvorZasuvkuPars ozp = new OtvorZasuvkuPars();
                    ozp.Typ = TypZasuvky.X;
                    OtvorZasuvku(ozp);
                }
                
                return prireTia.PrintPlainTextTemplated(textPrintu, TlacParams.TlacVystup, TlacParams.Printer);
            }
        }


        /// <summary>
        /// Registracia dokladu
        /// </summary>
        /// <param name="Request">data</param>
        /// <returns></returns>
        private PrireTiaAPISendStatus RegisterReceipt(RegisterReceiptRequest Request)
        {
            // An uninitialized API returns the stored initialization error as a status instead of
            // throwing.
            if (!isInitialized)
            {
                PrireTiaAPISendStatus resError = new PrireTiaAPISendStatus();
                resError.Message = CurrentInitState.Message;
                resError.ErrorCode = CurrentInitState.ErrorCode;
                return resError;
            }

            try
            {
                // Any daily closure that is due is created before the receipt; a failure there is
                // returned as a status and the receipt is not sent.
                CreateDailyClosure();
            }
            catch (Exception ex)
            {
                return new PrireTiaAPISendStatus(ex);
            }

            PrireTia.PrireTiaSendRequest req = new PrireTia.PrireTiaSendRequest();
            req.Printer = Request.Printer;
            req.Print = Request.TlacVystup;

            try
            {
                // Adjusts seller data using the VAT-payer flag, the payment-value check setting
                // and the library's payment list, then builds the receipt XML. Any failure in
                // either step is returned with error code 5001 after the trace is flushed.
                Request.UpravDataProdavajuceho(isVatPayer, checkPaymentValues, prireTia.GetPayments());

                TraceVerbose("Send Receipt Total Payment=" + Request.TotalCashType + "  Total=" + Request.TotalWithoutVat + "  ExtId=" + Request.ExtId);
                req.DataXml = Request.PrepareReceipt();
                
            }
            catch (Exception ex)
            {
                WriteTrace();
                PrireTiaAPISendStatus sstat = new PrireTiaAPISendStatus();
                sstat.OK = false;
                sstat.Message = ex.Message;
                sstat.ErrorCode = 5001;
                return sstat;
            }
            
            // The drawer opens before the clock check and the send, so it can open for a receipt
            // that is then refused.
            if (Request.OtvorZasuvku)
            {
                OtvorZasuvkuPars ozp = new OtvorZasuvkuPars();
                ozp.Typ = TypZasuvky.X;
                OtvorZasuvku(ozp);
            }
            
            object response = null;
            PrireTiaSendResult res = null;
            try
            {
                TaxisStatus tstat = CheckClock(true);
                if (!tstat.OK)
                {
                    return new PrireTiaAPISendStatus(tstat);
                }

                // A clock failure is returned as a status; an exception from SendReceipt leaves
                // the method, skipping the BOS report and trace file below.
                res = prireTia.SendReceipt(req);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Reports the receipt amounts to BOS. A positive BOS StateCode marks the result with
            // warning bit 256 and the text "code:message"; for example, WarningCode 8 becomes 264.
            BosSetDataResponse bo = SendBosRequestWithValue(ChduAction.Activity, Request.TotalWithoutVat, Request.TotalCashType);
            if (bo != null && bo.StateCode > 0 && res != null)
            {
                res.WarningMessage = bo.StateCode + ":" + bo.Message;
                res.WarningCode = res.WarningCode | 256;
            }
            PrireTiaAPISendStatus sendStatus = new PrireTiaAPISendStatus(res);
            sendStatus.UserMessage = this.UserMessage;

            // At trace levels above 90, the request, its XML and the response are saved as a
            // report file in the trace directory.
            if (traceWriter != null && traceWriter.GetTraceLevel() > 90)
            {
                if (sendStatus != null)
                {
                    response = sendStatus;
                }
                string report = " >>> Request: " + PrireTia.Tools.StringSerializer.Serialize(Request, true) +
                    "\r\n >>> XML Request: " + req.DataXml + "\r\n >>> Response:" +
                    PrireTia.Tools.StringSerializer.Serialize(response, true) + "\r\n";
                string reportPathPrefix = Path.Combine(traceWriter.GetDirectory(), "zpravaOChybe");
                // ExtId names the report file only when it is non-empty and contains no invalid
                // file-name characters; otherwise a second-resolution timestamp is used, so two
                // receipts in the same second share one file name.
                if (!string.IsNullOrEmpty(Request.ExtId) && Request.ExtId.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
                {
                    File.WriteAllText(reportPathPrefix + Request.ExtId + ".xml", report);
                }
                else
                {
                    string tmpFile = reportPathPrefix + DateTime.Now.ToString("yyyyMMdd_HH_mm_ss") + ".xml";
                    File.WriteAllText(tmpFile, report);
                }
                if (response is Exception)
                {
                    throw (Exception)response;
                }
            }
            TraceVerbose("SendReceipt " + sendStatus.ReceiptNumber + " -> " + sendStatus.ReceiptId + " -> " + sendStatus.OKP + " -> " + sendStatus.QRCode + " -> " + sendStatus.UniqueBlockIdentifier);
            TraceStatus("SendReceipt:", sendStatus, false);

            WriteTrace();

            try
            {
                // Queued offline receipts are sent only after an error-free receipt when
                // auto-login is enabled, OfflineCount is positive and warning bit 32 is clear.
                if (res.ErrorCode == 0 && AutoLoginOfflineDocuments && res.OfflineCount > 0 && (res.WarningCode & 32) == 0)
                {  // ak je doklad odoslany a je zapnute automaticke odoslanie offline dokladov
                    SendUnsentReceipts(new PrireTiaAPIOdosliNeodoslaneParams(), false, false);
                }
            }
            catch (Exception)
            {
                // chyby pri odosielani neodoslanych dokladov sa vedome ignoruju
            }
            return sendStatus;
        }


        /// <summary>
        /// Odosiela neodoslane spravy
        /// </summary>
        /// <param name="Request"></param>
        /// <returns></returns>
        private PrireTiaAPISendStatus[] SendUnsentReceipts(PrireTiaAPIOdosliNeodoslaneParams Request, bool sendOneOnly, bool focusPrireTiaOnly)
        {
            // With REST, the service returns the whole array. Locally, any due daily closure is
            // created first so that queued receipts are sent after it.
            if (restSettings != null)
            {
                return (PrireTiaAPISendStatus[])PostRestAction(Request);
            }
            else
            {
                CreateDailyClosure();

                PrireTia.PrireTiaSendUnsentRequest sendRequest = new PrireTia.PrireTiaSendUnsentRequest();
                sendRequest.FsServiceTimeout = Request.Timeout;
                // PocetOdosl is 1 when sendOneOnly is set and 0 otherwise; RegisterReceipt passes
                // false.
                sendRequest.PocetOdosl = sendOneOnly ? 1 : 0;

                PrireTia.PrireTiaSendResult[] sdr = prireTia.SendUnsent(sendRequest);

                // A null result from the library is returned as null and no BOS activity is
                // reported. Otherwise each library result maps one-to-one to an API status.
                if (sdr != null)
                {
                    PrireTiaAPISendStatus[] ret = new PrireTiaAPISendStatus[sdr.Length];
                    for (int i = 0; i != ret.Length; ++i)
                    {
                        ret[i] = new PrireTiaAPISendStatus(sdr[i]);
                    }
                    SendBosRequest(ChduAction.Activity);
                    return ret;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// With REST, an empty body is posted to "/PrintUnsent" whether or not TlacPars was given.
        /// Locally, a null TlacPars prints to an empty printer name, and Activity is reported
        /// afterwards.
        /// </summary>
        private void PrintUnsentMessages(TlacNeodoslaneSpravyPars TlacPars)
        {
            if (restSettings != null)
            {
                if (TlacPars != null)
                {
                    PostRestRequest(null, "/PrintUnsent", typeof(void));    
                }
                else
                {
                    PostRestRequest(null, "/PrintUnsent", typeof(void));
                }
            }
            else
            {
                string printer = string.Empty;
                if (TlacPars != null) printer = TlacPars.Printer;

                prireTia.PrintUnsent(printer);
                SendBosRequest(ChduAction.Activity);
            }
        }

        /// <summary>
        /// Precita peciatku spravy zo zadaneho bloku
        /// </summary>
        /// <param name="chdu"></param>
        /// <param name="blockIdx"></param>
        /// <returns></returns>
        private PrireTia.CHDU.MessageStamp ReadMessageStamp(PrireTia.CHDU.ChduDriver chdu, long blockIdx)
        {
            // Reads the block and parses its stamp. If parsing returns null, the bytes are decoded
            // as UTF-8, an encoding declaration of "ISO 8859-2" (either attribute spelling) is
            // replaced with "windows-1250", and parsing is retried once. The result can still be
            // null.
            PrireTia.CHDU.ChduBlockData bd = chdu.ReadBlock(blockIdx);
            PrireTia.CHDU.MessageStamp ms = PrireTia.CHDU.MessageStamp.CreateMessageStamp(bd.Data);
            if (ms == null)
            {
                // je to tu kvoli archivnym datam, kedy sa chybne v cp1250 zapisovali ako ISO
                string orginal = PrireTia.CHDU.BConvert.BytesToString(bd.Data, new UTF8Encoding(false));
                orginal = orginal.Replace("název=\"ISO 8859-2\"", "název=\"windows-1250\"").Replace("nazev=\"ISO 8859-2\"", "nazev=\"windows-1250\"");
                ms = PrireTia.CHDU.MessageStamp.CreateMessageStamp(Encoding.UTF8.GetBytes(orginal));
            }
            return ms;
        }

        /// <summary>
        /// Precita index bloku, ak neukazuje na zaciatok spravy, hlada spravu pred nim
        /// </summary>
        /// <param name="chdu"></param>
        /// <param name="idx"></param>
        /// <returns></returns>
        private PrireTia.CHDU.ChduBlockIndex FindBlockIndex(PrireTia.CHDU.ChduDriver chdu, long idx, out long correctIdx)
        {
            // Maps any block index to the first block of its message and reports that index
            // through correctIdx. It returns null with correctIdx -1 when no message start is
            // found.
            PrireTia.CHDU.ChduBlockIndex bdx = chdu.ReadBlockIndex(idx);
            if (!bdx.IsStampMessage)
            {   // ak index neukazuje na zaciatok spravy, posuniem sa dozadu o pocet blokov
                // Steps back by the block's BlockNumber, or by 1 when it is 0. For example, idx 10
                // with BlockNumber 3 checks block 7; if 7 starts a message, correctIdx is 7.
                long i = idx - (bdx.BlockNumber == 0 ? 1 : bdx.BlockNumber);
                if (i < 0)
                {
                    bdx = null;
                    correctIdx = -1;
                }
                else
                {
                    bdx = chdu.ReadBlockIndex(i);
                    if (!bdx.IsStampMessage)
                    {
                        // A second backward step is tried the same way; a negative index ends the
                        // search with null and -1.
                        i -= bdx.BlockNumber == 0 ? 1 : bdx.BlockNumber;
                        if (i < 0)
                        {
                            bdx = null;
                            correctIdx = -1;
                        }
                        else
                        {
                            bdx = chdu.ReadBlockIndex(i);
                            if (!bdx.IsStampMessage)
                            {
                                bdx = null;
                                // prejdem bloky smerom dozadu
                                correctIdx = -1;
                                // After two failed steps, a linear scan runs from idx-1 down to
                                // index 1 and takes the first message start it meets.
                                for (long j = idx - 1; j > 0; --j)
                                {
                                    PrireTia.CHDU.ChduBlockIndex bdx2 = chdu.ReadBlockIndex(j);
                                    if (bdx2.IsStampMessage)
                                    {
                                        bdx = bdx2;
                                        correctIdx = j;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                correctIdx = i;
                            }
                        }
                    }
                    else
                    {
                        correctIdx = i;
                    }
                }
            }
            else
            {
                correctIdx = idx;
            }
            return bdx;
        }

        /// <summary>
        /// Hlada index bloku poslednej spravy s datumom mensim alebo rovnym toDate.
        /// </summary>
        /// <param name="chdu"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <returns></returns>
        private long FindBlockByDate(PrireTia.CHDU.ChduDriver chdu, DateTime fromDate, DateTime toDate)
        {
            // Returns -1 when the range is reversed; fromDate is used for nothing else, and the
            // search looks only for the last message dated at or before toDate.
            if (toDate < fromDate)
            {
                return -1;
            }
            // high is the last used block. result starts at high-1 and is what gets returned if
            // the loop never runs because no blocks are used.
            long mid = 0, high = chdu.GetUsedBlockCount() - 1, result = (high - 1);
            // najprv skontrolujem posledny blok
            if (high >= 0)
            {
                long idLine = 0;
                // Fast path: if the message containing the last used block is dated at or before
                // toDate, its start index is returned without searching.
                PrireTia.CHDU.ChduBlockIndex idL = FindBlockIndex(chdu, high, out idLine);
                if (idL != null)
                {
                    PrireTia.CHDU.MessageStamp msg = ReadMessageStamp(chdu, idLine);
                    if (msg != null && msg.Date <= toDate)
                    {
                        result = idLine;
                        return result;      // vyhovuje posledna sprava
                    }
                }
            }
            // standardne binarne vyhladanie indexu prvku, kde prvok je mensi alebo rovny zadanemu datumu
            long foundLine = 0;
            while (mid <= high)
            {
                // Midpoint of the remaining range. For example, mid 0 and high 9 give 4, and the
                // message containing block 4 is then tested.
                result = mid + (high - mid) / 2;

                PrireTia.CHDU.ChduBlockIndex bdx = FindBlockIndex(chdu, result, out foundLine);
                if (bdx == null)
                {       // chybny blok, hladam pod nim
                    // A block with no findable message start is treated as too late, so the search
                    // continues below it; the range emptying here yields -1.
                    high = result - 1;
                    if (mid > high)   // nenaslo sa nic
                    {
                        result = -1;
                    }
                }
                else
                {
                    PrireTia.CHDU.MessageStamp mst = ReadMessageStamp(chdu, foundLine);
                    if (mst == null)
                    {
                        high = result - 1;  // hladam v dolnej polovici
                    }
                    else
                    {
                        // porovnam datum a zuzim interval na prislusnu polovicu
                        if (mst.Date <= toDate)
                        {
                            // A message at or before toDate moves the lower bound past the probe,
                            // and a later one moves the upper bound below it. This keeps the last
                            // matching message to the left of the bounds.
                            mid = result + 1;   // hladam v hornej polovici
                        }
                        else
                        {
                            high = result - 1;  // hladam v dolnej polovici
                        }
                        // When the range empties, a matching probe returns its message start. A
                        // non-matching probe returns its index minus that block's BlockNumber,
                        // which is a block that belongs to an earlier message.
                        if (mid > high)
                        {
                            if (mst.Date <= toDate)
                            {
                                result = foundLine;     // nasiel som blok, vratim index
                            }
                            else
                            {
                                result -= bdx.BlockNumber;
                            }
                        }
                    }
                }
            }
            return result;
        }

        #endregion

        #endregion


    }
}
