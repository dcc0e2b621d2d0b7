/*
 * Static gateway to a remote BOS web service over the Talterix BosConnector. Public methods
 * forward to private workers, while those workers and the internal senders each build a new
 * connector, add HMAC credentials when a CHDU key is given, set a BID from a cleaned machine name,
 * the app name and the assembly version, then send one command. Results come back as the raw
 * BosSetDataResponse or wrapped in PrireTiaLicencia, PrireTiaAPIVerzia or TaxisStatus. Non-zero
 * state codes generally become PrireTiaSvcException, and most workers map -401 and -403 to a fixed
 * message. The only shared state is the static watchdog settings, which SendWatchDogReport reads
 * in CustomUrl mode.
 */
using System;
using System.Text;
using PrireTia;
using PrireTia.CHDU;
using System.Windows;
using System.Web.UI;
using Newtonsoft.Json;
using Talterix;
using System.Text.RegularExpressions;
using System.Data;
using BosSetDataResponse = Talterix.BosConnector.BosSetDataResponse;
using BosSetDataRequest = Talterix.BosConnector.BosSetDataRequest;
using BosDataRequest = Talterix.BosConnector.BosDataRequest;
using BosBinaryResponse = Talterix.BosConnector.BosBinaryResponse;

namespace PrireTiaAPI
{
    /// <summary>
    ///  Comunikacia s externymi portalmi je implementovana v tejto triede
    /// </summary>
    public class TaxisSite
    {
        #region Internal

        /// <summary>
        /// Process-wide value shared by every caller and thread. SendWatchDogReport reads its URL
        /// and optional credentials only in CustomUrl mode.
        /// </summary>
        private static PrireTiaAPIWatchDogSvcSettings _watchDogSvcSettings;

        #endregion

        /// <summary>
        /// Dodatočné nastavenia pre watchdog servisu
        /// </summary>
        public static PrireTiaAPIWatchDogSvcSettings WatchDogSvcSettings
        {
            get { return _watchDogSvcSettings; }
            set { _watchDogSvcSettings = value; }
        }

        /// <summary>
        /// The pattern matches each character outside A-Z, a-z and 0-9. Replacing the matches with
        /// an empty string keeps only ASCII letters and digits.
        /// </summary>
        private static readonly Regex OnlyLettersAndDigits = new Regex(@"[^A-Za-z0-9]", RegexOptions.Compiled);

        /// <summary>
        /// Example: "Kasa-Č 2" is decomposed so that Č becomes C plus a combining caron. The regex
        /// then drops the caron, the hyphen and the space, giving "KasaC2". A character with no
        /// ASCII base letter, such as ß, is removed entirely.
        /// </summary>
        private static string RemoveDiacritics(string stIn)
        {
            // Null and empty input are returned as they are, without being normalized.
            if (string.IsNullOrEmpty(stIn))
                return stIn;

            // FormD splits each accented letter into its base letter and combining marks. The next
            // step can then drop the marks and keep the letter.
            string stFormD = stIn.Normalize(NormalizationForm.FormD);

            return OnlyLettersAndDigits.Replace(stFormD, string.Empty);
        }

        private static String GetDeviceName()
        {
            // The cleaned name is the device part of the BID that every request builder in this
            // class passes to SetBID.
            return RemoveDiacritics(Environment.MachineName);
        }

        /// <summary>
        /// Overí PrireTia licenciu pre daný CHDU
        /// </summary>
        /// <param name="chduKey">Prihlasovacie meno</param>
        /// <param name="chduId">Prihlasovacie heslo</param>
        /// <param name="dic">DIČ</param>
        /// <param name="dkp">DKP</param>
        /// <param name="iudata">CHDU data</param>
        /// <param name="drvVer">Verzia apliacie</param>
        /// <returns></returns>
        
        public static PrireTiaLicencia DajLicencnyKluc(String chduKey, String chduId, String dic, String dkp, string iudata, string drvVer)
        {
            // Goes to DajLicencnyKluc_v2, which returns a license object for state codes 5000 to
            // 5499 instead of throwing.
            return DajLicencnyKluc_v2(chduKey, chduId, dic, dkp, iudata, drvVer);
        }

        /// <summary>
        /// Overí TaxisAU licenciu pre daný CHDU
        /// </summary>
        /// <param name="chduKey">Prihlasovacie meno</param>
        /// <param name="chduId">Prihlasovacie heslo</param>
        /// <param name="auexpiration">datum expiracie</param>
        /// <returns></returns>
        public static PrireTiaLicencia PoznacAU(String chduKey, String chduId, DateTime auexpiration)
        {
            // Goes to PoznacAU_v2, which throws on any non-zero state code and has no special text
            // for -401 or -403.
            return PoznacAU_v2(chduKey, chduId, auexpiration);
        }

        /// <summary>
        /// Statické volanie InfoOVerzii
        /// </summary>
        /// <param name="chduKey"></param>
        /// <param name="chduId"></param>
        /// <param name="customerVer"></param>
        /// <returns></returns>
        
        public static BosSetDataResponse InfoOVerzii(String chduKey, String chduId, String customerVer)
        {
            // Goes to InfoOVerzii_v2, which sends customerVer as its single value and returns the
            // raw response.
            return InfoOVerzii_v2(chduKey, chduId, customerVer);
        }

        /// <summary>
        /// Statické volanie DownloadAU
        /// </summary>
        /// <param name="chduKey"></param>
        /// <param name="chduId"></param>
        /// <param name="customerVer"></param>
        /// <returns></returns>
        
        public static BosSetDataResponse DownloadAU(String chduKey, String chduId, String customerVer)
        {
            return DownloadAU_v2(chduKey, chduId, customerVer);
        }

        /// <summary>
        /// Statické volanie InfoOLicencii
        /// </summary>
        /// <param name="chduKey"></param>
        /// <param name="chduId"></param>
        /// <param name="dkp"></param>
        /// <returns></returns>
        
        public static BosSetDataResponse InfoOLicencii(String chduKey, String chduId, String dkp)
        {
            // An empty version string is passed, so the request still carries the version key,
            // with an empty value.
            return InfoOLicencii(chduKey, chduId, dkp, String.Empty);
        }

        /// <summary>
        /// Statické volanie InfoOLicencii
        /// </summary>
        /// <param name="chduKey"></param>
        /// <param name="chduId"></param>
        /// <param name="dkp"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        
        public static BosSetDataResponse InfoOLicencii(String chduKey, String chduId, String dkp, String version)
        {
            // This path uses InfoOLicencii_v1, which treats every non-zero state code as an error.
            return InfoOLicencii_v1(chduKey, chduId, dkp, version);
        }

        /// <summary>
        /// Statické volanie InfoOLicencii_v2
        /// </summary>
        /// <param name="chduKey"></param>
        /// <param name="chduId"></param>
        /// <param name="dkp"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        
        public static BosSetDataResponse InfoOLicencii_v2(String chduKey, String chduId, String dkp, String version)
        {
            // InfoOLicencii_v3 differs from InfoOLicencii_v1 in its command name. It also returns
            // the response for state code 101 instead of throwing.
            return InfoOLicencii_v3(chduKey, chduId, dkp, version);
        }
            

        /// <summary>
        /// Returns null without contacting the service when no stored CHDU info is given. Throws
        /// PrireTiaSvcException on any non-zero state code.
        /// </summary>
        internal static BosSetDataResponse SendWatchDogReport(PrireTiaAPIWatchDogMode mode, PrireTiaAPI  api, PrireTia.CHDU.ChduStoredInfo info, ChduAction zdroj, double ElapsedMilliseconds, String blockName)
        {
            if (info == null)
            {
                return null;
            }

            // Both the connector and the command are chosen by mode below, and each branch assigns
            // both before use.
            Talterix.BosConnector bos = null;
            String command = String.Empty;

            // CustomUrl mode dereferences WatchDogSvcSettings, so the settings must be assigned
            // before this call. Any other mode uses the fixed tax service URL and the tax variant
            // of the watchdog command.
            if (mode == PrireTiaAPIWatchDogMode.CustomUrl)
            {
                command = DefsAPI.BOS_COMMAND_WATCH_DOG;
                bos = new BosConnector(TaxisSite.WatchDogSvcSettings.Url);
                // Credentials are added only when a password is configured. Otherwise the
                // connector keeps whatever authentication it defaults to.
                if (!string.IsNullOrEmpty(TaxisSite.WatchDogSvcSettings.Password))
                {
                    bos.AuthMethod = BosConnector.BosAuthMethod.Key;
                    bos.UserName = TaxisSite.WatchDogSvcSettings.Login;
                    bos.Password = TaxisSite.WatchDogSvcSettings.Password;
                }
            }
            else
            {
                command = DefsAPI.BOS_COMMAND_WATCH_DOG_TAX;
                bos = new BosConnector(DefsAPI.CHDU_TAX_WEBSERVICE_URL);
                // This mode signs with the register key and external serial number stored for the
                // CHDU, not with credentials from the caller.
                bos.AuthMethod = BosConnector.BosAuthMethod.Hmac;
                bos.UserName = info.RegisterKey;
                bos.Password = info.ExternalSerialNumber;
            }


            // The BID must be set before SetData, as in every sender in this class.
            bos.SetBID(TaxisSite.GetDeviceName(), DefsAPI.OBSAH_BID_APP_NAME, PrireTiaAPI.GetAssemblyVersion());

            BosSetDataRequest request = new BosSetDataRequest(command);

            // Only one code is reported: the last error if it is non-zero, otherwise the last
            // warning. Example: LastErrorCode 0 with LastWarningCode 7 sends 7, and LastErrorCode
            // 3 sends 3 whatever the warning is.
            ushort failCodeSent = info.LastErrorCode;
            failCodeSent = (failCodeSent > 0) ? info.LastErrorCode : info.LastWarningCode;

            // Null strings among the external serial, message and API names are replaced by empty
            // strings. The device name here is the raw machine name, not the cleaned one used in
            // the BID, and zdroj is sent as its integer value.
            request
                .SetValue(BOSResponseNames.VERZIA_API, PrireTiaAPI.GetAssemblyVersion())
                .SetValue(BOSResponseNames.KONFIGURACIA, DefsAPI.APP_VERSION)
                .SetValue(BOSResponseNames.SERIAL_NUMBER, info.SerialNumber)
                .SetValue(BOSResponseNames.EXTERNY_SERIAL, info.ExternalSerialNumber ?? string.Empty)
                .SetValue(BOSResponseNames.FAIL_CODE, failCodeSent)
                .SetValue(BOSResponseNames.MESSAGE, info.LastMessage ?? String.Empty)
                .SetValue(BOSResponseNames.CISLO_BLOKU, info.LastWriteBlock)
                .SetValue(BOSResponseNames.POCET_CHYBNYCH_BLOKOV, info.FailCounts)
                .SetValue(BOSResponseNames.START_FAIL_BLOK, info.OldestFailBlock)
                .SetValue(BOSResponseNames.TOTAL_P1, info.Total)
                .SetValue(BOSResponseNames.TOTAL_P2, info.Total_P2)
                .SetValue(BOSResponseNames.TOTAL_P3, info.Total_P3)
                .SetValue(BOSResponseNames.TOTAL_P4, info.Total_P4)
                .SetValue(BOSResponseNames.TOTAL_P5, info.Total_P5)
                .SetValue(BOSResponseNames.DATUM_POSLEDNEHO_DOKLADU, info.LastReceiptDate)
                .SetValue(BOSResponseNames.CISLO_POSLEDNEHO_DOKLADU, info.LastReceiptNumber)
                .SetValue(BOSResponseNames.DATUM_CHDU, info.LastWriteDate)
                .SetValue(BOSResponseNames.NAZOV_MP, api.NazovEKasy ?? string.Empty)
                .SetValue(BOSResponseNames.VRATNE_MP, api.IdEKasy ?? string.Empty)
                .SetValue(BOSResponseNames.NAZOV_ZARIADENIA, Environment.MachineName)

                .SetValue(BOSResponseNames.OPERACIA_V_UCTENKE, (int)zdroj)

                .SetValue(BOSResponseNames.DATUM_EXPIRACIE, api.DatumExpiracieAU);
            // The IMEI value is sent empty rather than left out when there is no BOS client, so
            // the field is always present.
            if (PrireTiaAPI.bosClient  != null)
            {
                request.SetValue(BOSResponseNames.AU_IMEI, PrireTiaAPI.bosClient.DajSerioveCislo());
            }
            else
            {
                request.SetValue(BOSResponseNames.AU_IMEI, string.Empty);
            }
            // A duration of 0 means no measurement, so the speed and block name keys are left out
            // entirely.
            if (ElapsedMilliseconds != 0)
            {
                request.SetValue(BOSResponseNames.COMMUNICATION_SPEED, ElapsedMilliseconds);
                request.SetValue(BOSResponseNames.COMMUNICATION_BLOCK, blockName);
            }
            // The connector is used for this single request and is not kept.
            BosSetDataResponse response = bos.SetData(request);

            if (response.StateCode != 0)
            {
                // For these two codes the service's own message is replaced by a fixed text from
                // StringResources.
                if (response.StateCode == -401 ||
                    response.StateCode == -403)
                {
                    throw new PrireTiaSvcException(StringResources.GetString(797359640));
                }
                // Any other code is reported as the code and message joined by a space. Example:
                // state -5 with message "X" gives "-5 X".
                throw new PrireTiaSvcException(response.StateCode + " " + response.Message);
            }
            return response;
        }

        /// <summary>
        /// Statické volanie DajVerziu
        /// </summary>
        /// <param name="chduKey"></param>
        /// <param name="chduId"></param>
        /// <param name="verzia"></param>
        /// <returns></returns>
        public static PrireTiaAPI.PrireTiaAPIVerzia DajVerziu(String chduKey, String chduId, String verzia)
        {
            // Goes to DajVerziu_v2, which reports failure through the returned object instead of
            // throwing on the state code.
            return DajVerziu_v2(chduKey, chduId, verzia);
        }

        /// <summary>
        /// Nahraj data CHDU do internetovej služby, operacia je zdokumentovana v poznamke
        /// </summary>
        /// <param name="chduKey"></param>
        /// <param name="chduId"></param>
        /// <param name="chduData"></param>
        /// <param name="pozn"></param>
        /// <returns></returns>
        public static TaxisStatus NahrajChduData(String chduKey, String chduId, byte[] chduData, String pozn)
        {
            return NahrajChduData_v2(chduKey, chduId, chduData, pozn);
        }
        private static TaxisStatus NahrajChduData_v2(String chduKey, String chduId, byte[] chduData, String pozn)
        {

            Talterix.BosConnector bos = new BosConnector(DefsAPI.CHDU_TAX_WEBSERVICE_URL);

            // Without a chduKey no HMAC credentials are set, and the request goes out with the
            // connector's default authentication. Every worker below follows the same rule.
            if (!String.IsNullOrEmpty(chduKey))
            {
                bos.AuthMethod = BosConnector.BosAuthMethod.Hmac;
                bos.UserName = chduKey;
                bos.Password = chduId;
            }

            bos.SetBID(TaxisSite.GetDeviceName(), DefsAPI.OBSAH_BID_APP_NAME, PrireTiaAPI.GetAssemblyVersion());

            // pozn is appended to NAHRAJ_DOKLADY_FORMAT with no separator, so any separator has to
            // be in the format text or in pozn.
            bos.BinaryUpload(DefsAPI.BOS_COMMAND_NAHRAJ_DOKLADY, DefsAPI.NAHRAJ_DOKLADY_FORMAT + pozn, chduData);

            // The status is built fresh with OK true once BinaryUpload returns, and nothing from
            // the upload is read back into it.
            TaxisStatus status = new TaxisStatus();
            status.OK = true;

            return status;
        }

        /// <summary>
        /// Stiahne subor pozadovanej verzie
        /// </summary>
        /// <param name="chduKey"></param>
        /// <param name="chduId"></param>
        /// <param name="verzia"></param>
        /// <returns></returns>
        private static PrireTiaAPI.PrireTiaAPIVerzia DajVerziu_v2(String chduKey, String chduId, String verzia)
        {
            // In this method, Data, Filename and OK are set only after a usable file arrives.
            PrireTiaAPI.PrireTiaAPIVerzia resultVer = new PrireTiaAPI.PrireTiaAPIVerzia();

            Talterix.BosConnector bos = new BosConnector(DefsAPI.CHDU_TAX_WEBSERVICE_URL);

            if (!String.IsNullOrEmpty(chduKey))
            {
                bos.AuthMethod = BosConnector.BosAuthMethod.Hmac;
                bos.UserName = chduKey;
                bos.Password = chduId;
            }

            bos.SetBID(TaxisSite.GetDeviceName(), DefsAPI.OBSAH_BID_APP_NAME, PrireTiaAPI.GetAssemblyVersion());

            // The requested version is appended directly to DOWNLOAD_WS_DLL_FORMAT to form the
            // download descriptor.
            BosBinaryResponse response = bos.BinaryDownload(DefsAPI.BOS_COMMAND_DOWNLOAD_WS_DLL, DefsAPI.DOWNLOAD_WS_DLL_FORMAT + verzia, null);
            // State code and message are copied whatever their values, and no exception is raised
            // here for a non-zero code. Callers must check ErrorCode or OK themselves.
            resultVer.ErrorCode = response.StateCode;
            resultVer.Message = response.Message;

            // A download counts only when it has a non-null, non-empty Data array and a non-empty
            // file name. Example: a zero-length array leaves OK unset even when StateCode is 0.
            if (response.Data != null && !String.IsNullOrEmpty(response.FileName) && response.Data.Length > 0)
            {
                resultVer.Data = response.Data;
                resultVer.Filename = response.FileName;
                resultVer.OK = true;
            }
            return resultVer;
        }

        private static BosSetDataResponse InfoOVerzii_v2(String chduKey, String chduId, String customerVer)
        {
            Talterix.BosConnector bos = new BosConnector(DefsAPI.CHDU_TAX_WEBSERVICE_URL);

            if (!String.IsNullOrEmpty(chduKey))
            {
                bos.AuthMethod = BosConnector.BosAuthMethod.Hmac;
                bos.UserName = chduKey;
                bos.Password = chduId;
            }

            bos.SetBID(TaxisSite.GetDeviceName(), DefsAPI.OBSAH_BID_APP_NAME, PrireTiaAPI.GetAssemblyVersion());

            BosSetDataRequest request = new BosSetDataRequest(DefsAPI.BOS_COMMAND_CHECK_WS_DLL);

            // The caller's version is the only value sent with this command.
            request.Values.Add(DefsAPI.OBSAH_VERZIA_WS_DLL, customerVer);

            BosSetDataResponse response = bos.SetData(request);

            // Same pattern as the other senders: -401 and -403 become DefsAPI.MSG_DOSLA_LICENCIA,
            // and any other non-zero code becomes code plus message.
            if (response.StateCode != 0)
            {
                if (response.StateCode == -401 ||
                    response.StateCode == -403)
                {
                    throw new PrireTiaSvcException(DefsAPI.MSG_DOSLA_LICENCIA);
                }
                throw new PrireTiaSvcException(response.StateCode + " " + response.Message);
            }
            return response;
        }

        /// <summary>
        /// Service, ktora vrati sucasne data o aplikaniach engine  
        /// </summary>
        /// <param name="chduKey"></param>
        /// <param name="chduId"></param>
        /// <param name="customerVer"></param>
        /// <returns></returns>
        private static BosSetDataResponse DownloadAU_v2(String chduKey, String chduId, String customerVer)
        {
            Talterix.BosConnector bos = new BosConnector(DefsAPI.CHDU_TAX_WEBSERVICE_URL);

            if (!String.IsNullOrEmpty(chduKey))
            {
                bos.AuthMethod = BosConnector.BosAuthMethod.Hmac;
                bos.UserName = chduKey;
                bos.Password = chduId;
            }

            bos.SetBID(TaxisSite.GetDeviceName(), DefsAPI.OBSAH_BID_APP_NAME, PrireTiaAPI.GetAssemblyVersion());

            // The command is sent with no values at all.
            BosSetDataRequest request = new BosSetDataRequest(DefsAPI.BOS_COMMAND_FIND_NEW_WEB_APPF);            

            BosSetDataResponse response = bos.SetData(request);

            // Any non-zero code throws: -401 and -403 with the fixed DefsAPI text, the rest with
            // code and message.
            if (response.StateCode != 0)
            {
                if (response.StateCode == -401 ||
                    response.StateCode == -403)
                {
                    throw new PrireTiaSvcException(DefsAPI.MSG_DOSLA_LICENCIA);
                }
                throw new PrireTiaSvcException(response.StateCode + " " + response.Message);
            }
            return response;
        }

        /// <summary>
        /// Vola sa pri kontrole licencie
        /// </summary>
        /// <param name="chduKey"></param>
        /// <param name="chduId"></param>
        /// <param name="DKP"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        private static BosSetDataResponse InfoOLicencii_v1(String chduKey, String chduId, String DKP, String version)
        {
            Talterix.BosConnector bos = new BosConnector(DefsAPI.CHDU_TAX_WEBSERVICE_URL);

            if (!String.IsNullOrEmpty(chduKey))
            {
                bos.AuthMethod = BosConnector.BosAuthMethod.Hmac;
                bos.UserName = chduKey;
                bos.Password = chduId;
            }

            bos.SetBID(TaxisSite.GetDeviceName(), DefsAPI.OBSAH_BID_APP_NAME, PrireTiaAPI.GetAssemblyVersion());

            BosSetDataRequest request = new BosSetDataRequest(DefsAPI.BOS_COMMAND_REQUEST_INFO_LIC);

            // The DKP and version keys match those used by InfoOLicencii_v3, so only the command
            // name differs between the two requests.
            request.Values.Add(DefsAPI.OBSAH_DKP, DKP);
            // The key comes from StringResources. The empty version from the three-argument
            // overload is still added under it.
            request.Values.Add(StringResources.GetString(797359554), version);
            BosSetDataResponse response = bos.SetData(request);

            if (response.StateCode != 0)
            {
                if (response.StateCode == -401 ||
                    response.StateCode == -403)
                {
                    throw new PrireTiaSvcException(DefsAPI.MSG_DOSLA_LICENCIA);
                }
                throw new PrireTiaSvcException(response.StateCode + " " + response.Message);
            }
            return response;
        }

        private static BosSetDataResponse InfoOLicencii_v3(String chduKey, String chduId, String DKP, String version)
        {
            Talterix.BosConnector bos = new BosConnector(DefsAPI.CHDU_TAX_WEBSERVICE_URL);

            if (!String.IsNullOrEmpty(chduKey))
            {
                bos.AuthMethod = BosConnector.BosAuthMethod.Hmac;
                bos.UserName = chduKey;
                bos.Password = chduId;
            }

            bos.SetBID(TaxisSite.GetDeviceName(), DefsAPI.OBSAH_BID_APP_NAME, PrireTiaAPI.GetAssemblyVersion());
            // The command name is read from StringResources, not from DefsAPI.
            BosSetDataRequest request = new BosSetDataRequest(StringResources.GetString(797359435));

            request.Values.Add(DefsAPI.OBSAH_DKP, DKP);
            request.Values.Add(StringResources.GetString(797359554), version);
            BosSetDataResponse response = bos.SetData(request);

            if (response.StateCode != 0)
            {
                if (response.StateCode == -401 ||
                    response.StateCode == -403)
                {
                    throw new PrireTiaSvcException(DefsAPI.MSG_DOSLA_LICENCIA);
                }
                // State code 101 is returned just like 0. Callers of InfoOLicencii_v2 must inspect
                // StateCode to tell the two apart.
                if (response.StateCode != 101)
                {
                    throw new PrireTiaSvcException(response.StateCode + " " + response.Message);
                }
            }
            return response;
        }

        /// <summary>
        /// Poznaci datum expiracie AU
        /// </summary>
        /// <param name="chduKey"></param>
        /// <param name="chduId"></param>
        /// <param name="auexpiration"></param>
        /// <returns></returns>
        private static PrireTiaLicencia PoznacAU_v2(String chduKey, String chduId, DateTime auexpiration)
        {
            Talterix.BosConnector bos = new BosConnector(DefsAPI.CHDU_TAX_WEBSERVICE_URL);

            if (!String.IsNullOrEmpty(chduKey))
            {
                bos.AuthMethod = BosConnector.BosAuthMethod.Hmac;
                bos.UserName = chduKey;
                bos.Password = chduId;
            }

            bos.SetBID(TaxisSite.GetDeviceName(), DefsAPI.OBSAH_BID_APP_NAME, PrireTiaAPI.GetAssemblyVersion());

            BosSetDataRequest request = new BosSetDataRequest(DefsAPI.BOS_COMMAND_PUT_AU);

            // The expiration is added as a DateTime, and its wire format is left to the request
            // object.
            request.Values.Add(DefsAPI.OBSAH_AU_EXPIRATION, auexpiration);
            BosSetDataResponse response = bos.SetData(request);

            // Any non-zero code throws, including -401 and -403, which here keep the service's own
            // message.
            if (response.StateCode != 0)
            {
                throw new PrireTiaSvcException(response.StateCode + " " + response.Message);
            }

            // The response is wrapped in a license object only after a zero state code.
            return new PrireTiaLicencia(response);
        }

        /// <summary>
        /// Ziska licenciu pre dany CHDU
        /// </summary>
        /// <param name="chduKey"></param>
        /// <param name="chduId"></param>
        /// <param name="DIC"></param>
        /// <param name="DKP"></param>
        /// <param name="iudata"></param>
        /// <param name="drvVer"></param>
        /// <returns></returns>
        private static PrireTiaLicencia DajLicencnyKluc_v2(String chduKey, String chduId, String DIC, String DKP, string iudata, string drvVer)
        {
            Talterix.BosConnector bos = new BosConnector(DefsAPI.CHDU_TAX_WEBSERVICE_URL);

            if (!String.IsNullOrEmpty(chduKey))
            {
                bos.AuthMethod = BosConnector.BosAuthMethod.Hmac;
                bos.UserName = chduKey;
                bos.Password = chduId;
            }

            bos.SetBID(TaxisSite.GetDeviceName(), DefsAPI.OBSAH_BID_APP_NAME, PrireTiaAPI.GetAssemblyVersion());

            BosSetDataRequest request = new BosSetDataRequest(DefsAPI.BOS_COMMAND_LICENCIA);

            request.Values.Add(DefsAPI.OBSAH_DIC, DIC);
            request.Values.Add(DefsAPI.OBSAH_DKP, DKP);
            request.Values.Add(DefsAPI.OBSAH_IU_DATA, iudata);
            request.Values.Add(DefsAPI.OBSAH_DRV_VERSION, drvVer);
            BosSetDataResponse response = bos.SetData(request);

            if (response.StateCode != 0)
            {
                // Codes 5000 through 5499 come back wrapped as a license instead of thrown.
                // Example: 5001 returns a PrireTiaLicencia, while 5500 or -401 throw with code and
                // message.
                if (response.StateCode >= 5000 && response.StateCode < 5500)
                {
                    return new PrireTiaLicencia(response);
                }

                throw new PrireTiaSvcException(response.StateCode + " " + response.Message);
            }

            return new PrireTiaLicencia(response);
        }

        /// <summary>
        ///  Informuj o upgrade DRV
        /// </summary>
        /// <param name="chduKey"></param>
        /// <param name="chduId"></param>
        /// <param name="DKP"></param>
        /// <param name="iudata"></param>
        /// <param name="drvVer"></param>
        /// <returns></returns>
        internal static BosSetDataResponse SendLicenseValues(String chduKey, String chduId, String DKP, string iudata, string drvVer)
        {
            Talterix.BosConnector bos = new BosConnector(DefsAPI.CHDU_TAX_WEBSERVICE_URL);

            if (!String.IsNullOrEmpty(chduKey))
            {
                bos.AuthMethod = BosConnector.BosAuthMethod.Hmac;
                bos.UserName = chduKey;
                bos.Password = chduId;
            }

            bos.SetBID(TaxisSite.GetDeviceName(), DefsAPI.OBSAH_BID_APP_NAME, PrireTiaAPI.GetAssemblyVersion());

            BosDataRequest request = new BosSetDataRequest(DefsAPI.BOS_COMMAND_UPGRADE_DRV);

            // All keys here come from StringResources rather than DefsAPI. The fourth entry sends
            // a fixed resource string as its value, whatever the caller passes.
            request.Values.Add(StringResources.GetString(797359104), DKP);
            request.Values.Add(StringResources.GetString(797359159), iudata);
            request.Values.Add(StringResources.GetString(797359145), drvVer);
            request.Values.Add(StringResources.GetString(797359198), StringResources.GetString(797359187));

            BosSetDataResponse response = bos.SetData(request);

            if (response.StateCode != 0)
            {
                // -401 and -403 map to DefsAPI.MSG_DOSLA_LICENCIA, and every other non-zero code
                // throws with code and message.
                if (response.StateCode == -401 ||
                    response.StateCode == -403)
                {
                    throw new PrireTiaSvcException(DefsAPI.MSG_DOSLA_LICENCIA);
                }
                throw new PrireTiaSvcException(response.StateCode + " " + response.Message);
            }

            return response;
        }


        /// <summary>
        /// Zasielaj data papierovej pasky na web sluzbu 
        /// </summary>
        /// <param name="chduKey"></param>
        /// <param name="chduId"></param>
        /// <param name="DICorICO"></param>
        /// <param name="iddev"></param>
        /// <param name="pasok"></param>
        /// <returns></returns>
        internal static BosSetDataResponse SendLicenseUpdate(String chduKey, String chduId, String DICorICO, String iddev, String pasok)
        {
            Talterix.BosConnector bos = new BosConnector(DefsAPI.CHDU_TAX_WEBSERVICE_URL);

            if (!String.IsNullOrEmpty(chduKey))
            {
                bos.AuthMethod = BosConnector.BosAuthMethod.Hmac;
                bos.UserName = chduKey;
                bos.Password = chduId;
            }

            bos.SetBID(TaxisSite.GetDeviceName(), DefsAPI.OBSAH_BID_APP_NAME, PrireTiaAPI.GetAssemblyVersion());

            BosSetDataRequest request = new BosSetDataRequest(DefsAPI.BOS_COMMAND_HEAD_SEND);

            // DICorICO is sent under the OBSAH_BRID key, next to iddev and pasok under their own
            // DefsAPI keys.
            request.Values.Add(DefsAPI.OBSAH_BRID, DICorICO);
            request.Values.Add(DefsAPI.OBSAH_IDDEV, iddev);
            request.Values.Add(DefsAPI.OBSAH_PASOK, pasok);

            BosSetDataResponse response = bos.SetData(request);

            // Same mapping as the other senders, and the raw response is returned only for state
            // code 0.
            if (response.StateCode != 0)
            {
                if (response.StateCode == -401 ||
                    response.StateCode == -403)
                {
                    throw new PrireTiaSvcException(DefsAPI.MSG_DOSLA_LICENCIA);
                }
                throw new PrireTiaSvcException(response.StateCode + " " + response.Message);
            }

            return response;
        }
    }
}
