/*
 * Retrieves a copy of a stored closure from the CHDU storage, mails documents through the BOS
 * site, and decodes, checks and uploads authentication data (AU) and identity data (IU). It also
 * builds payment definitions and an info status, and declares nested parameter, trace, version and
 * license types. The AU and IU decode helpers feed both CreateAuIuStatus, which only checks the
 * data, and the upload helpers. UploadAuIu runs the AU upload before the IU upload, and the IU
 * upload requires that an AU already exists. Most of these methods return failures as status
 * objects carrying OK, ErrorCode and Message rather than throwing them.
 */
using static Talterix.BosConnector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PrireTia;
using PrireTia.CHDU;
using PrireTia.Print;
using static PrireTia.Print.PrintSettings;
using static PrireTiaAPI.PrireTiaAPI;
using PrireTia.WebClient;
using System.IO.Compression;
using System.Timers;
using System.Diagnostics;
using System.Web.Services.Protocols;
using Newtonsoft.Json;
using PrireTia.Common;

namespace PrireTiaAPI
{
    public partial class PrireTiaAPI
    {
        /// <summary>
        /// Locates the closure message by its unique block identifier if one is given, and
        /// otherwise by a date search. It deserializes the closure, then prints it and adds the
        /// unregistered-document recap when the parameters ask for them. If no message is found, it
        /// returns OK false with ErrorCode -1.
        /// </summary>
        private TaxisZmenovaUzavierkaStatus BuildClosureCopy(TaxisKopiaZmenovejUzavierkyParams par)
        {
            TaxisZmenovaUzavierkaStatus res;
            // Stays null when neither lookup path reaches a message, which selects the "not found"
            // branch below.
            ChduMessage msg = null;
            if (!string.IsNullOrEmpty(par.UniqueBlockIdentifier))
            {
                msg = GetChduDriver().ReadMessage(par.UniqueBlockIdentifier);
            }
            else
            {
                // Searches from DateTime.MinValue up to par.DatumPo. A result of -1 means no block
                // matched, so msg stays null.
                long blockIndex = FindBlockByDate(GetChduDriver(), DateTime.MinValue, par.DatumPo);
                if (blockIndex != -1)
                {
                    msg = GetChduDriver().ReadMessage(blockIndex);
                    if (msg != null)
                    {
                        // The block found by date may not hold the closure itself. Unless it is a
                        // closure block, the stamp's LastTurnsFinancialStatement link is followed
                        // to reach the closure block.
                        if (msg.StartBlockIndex.MessageType != EMessageType.PeriodClose)
                        {
                            // A value of -1 in LastTurnsFinancialStatement means there is no link
                            // to follow. In that case msg is cleared and the closure is reported
                            // as not found instead of returning a non-closure block.
                            if (msg.Stamp != null && msg.Stamp.LastTurnsFinancialStatement != -1)
                            {
                                msg = GetChduDriver().ReadMessage(msg.Stamp.LastTurnsFinancialStatement);
                            }
                            else
                            {
                                msg = null;
                            }
                        }
                    }
                }
            }
            // Whichever path found the message, from here on it is expected to be a closure block
            // whose RequestData holds an IntervalovaUzavierka.
            if (msg != null)
            {
                res = new TaxisZmenovaUzavierkaStatus();
                try
                {

                    // Fills the result step by step, so whatever is already set when a later step
                    // throws can be copied into the error status in the catch block.
                    res.Uzavierka = BConvert.GetObject<IntervalovaUzavierka>(msg.RequestData);
                    res.UniqueBlockIdentifier = msg.GetUniqueBlockIdentifier(GetChduDriver(), true);
                    // Printing is skipped only for NiestlacitDoklad. Any other output mode prints
                    // the report and keeps its HTML even when printing fails.
                    if (par.TlacVystup != TlacVystup.NiestlacitDoklad)
                    {
                        var printStatus = PrintUzavierkaReport(res.Uzavierka, par.TlacVystup, StringResources.GetString(797352845), null, par.Printer);
                        res.HTML = printStatus.HTML;
                        // A print failure marks the result as failed but does not stop the method.
                        // The recap below still runs, and res is returned with the print's error
                        // code and message.
                        if (!printStatus.OK)
                        {
                            res.OK = false;
                            res.ErrorCode = printStatus.ErrorCode;
                            res.Message = printStatus.Message;
                        }
                    }
                    // The recap covers exactly the closure's own period: DatumUzavierkyOd to
                    // DatumUzavierkyDo, taken from the deserialized closure.
                    if (par.RekapitulaciaND)
                    {
                        TaxisStavOfflineDoklParams param = new TaxisStavOfflineDoklParams();
                        param.DatumOd = res.Uzavierka.DatumUzavierkyOd;
                        param.DatumDo = res.Uzavierka.DatumUzavierkyDo;
                        param.TlacVystup = par.TlacVystup;
                        var statOff = this.RekapitulaciaNeprihlDokladov(param);
                        res.HTML_Rekapitulacie = statOff.HTML;
                        res.NeprihlaseneDoklady = statOff.NeprihlaseneDoklady;
                    }
                    // A result returned from this point may still carry OK false from a failed
                    // print.
                    return res;
                }
                catch (Exception ex)
                {
                    // Builds the status from the exception and then copies over everything
                    // gathered before the failure. A deserialized closure or a printed HTML is
                    // therefore kept even though the call failed.
                    var tmp = new TaxisZmenovaUzavierkaStatus(ex);
                    tmp.HTML = res.HTML;
                    tmp.HTML_Rekapitulacie = res.HTML_Rekapitulacie;
                    tmp.Uzavierka = res.Uzavierka;
                    tmp.UniqueBlockIdentifier = res.UniqueBlockIdentifier;
                    tmp.NeprihlaseneDoklady = res.NeprihlaseneDoklady;
                    return tmp;
                }
            }
            else
            {
                // Reached when the identifier lookup returned null, the date search found no
                // block, or the found block had no closure link. The message asks for the ItemID
                // of the last closure block or for the closure period.
                var tmp = new TaxisZmenovaUzavierkaStatus();
                tmp.OK = false;
                tmp.ErrorCode = -1;
                tmp.Message = "Nebola nájdená uzávierka. Zadajte ItemID posledného bloku uzávierky alebo obdobie uzávierky.";
                return tmp;
            }

        }

        /// <summary>
        /// Returns true only when mailing definitions exist, the named document has a definition,
        /// and that definition has a non-empty MailTo. It uses the same lookup as
        /// SendDocumentByMail, so it can be checked before producing an attachment.
        /// </summary>
        private bool HasMailRecipient(string docName)
        {
            var props = this.prireTia.GetMailingDefinitions();
            if (props != null)
            {
                var mDef = props.GetMailDefForDocument(docName);
                if (mDef != null && !string.IsNullOrEmpty(mDef.MailTo))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false without sending when the attachment name is empty, when there are no
        /// mailing definitions, or when the document has no recipient. Otherwise the result is
        /// whatever SendToBos reports.
        /// </summary>
        private bool SendDocumentByMail(string docName, string defaultSubject, string attName, PrintParams prParams)
        {
            if (!string.IsNullOrEmpty(attName))
            {
                var props = this.prireTia.GetMailingDefinitions();
                if (props != null)
                {
                    var mDef = props.GetMailDefForDocument(docName);
                    if (mDef != null && !string.IsNullOrEmpty(mDef.MailTo))
                    {
                        // A non-empty subject in the mail definition replaces the caller's default
                        // subject.
                        string subject = defaultSubject;
                        if (!string.IsNullOrEmpty(mDef.Subject))
                        {
                            subject = mDef.Subject;
                        }
                        // Variables in the chosen subject are replaced using the print parameters
                        // of the document being mailed.
                        subject = prireTia.ReplaceVariables(subject, string.Empty, prParams, null);
                        return SendToBos(mDef.MailTo, subject, attName);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sends the recipient, subject and attachment together with the register key and serial
        /// number stored in the CHDU. Success means the response StateCode is 0.
        /// </summary>
        private bool SendToBos(string emailTo, string emailSubject, string attachmentFile)
        {
            try
            {
                if (!string.IsNullOrEmpty(emailTo))
                {
                    // Reads the stored CHDU info on each call, so the identifiers sent always
                    // match the currently attached storage.
                    ChduStoredInfo chduInfo = GetChduDriver().GetChduStoredInfo();
                    var ws = TaxisSite.SendLicenseValues(chduInfo.RegisterKey, chduInfo.SerialNumber, emailTo, emailSubject, attachmentFile);
                    return ws.StateCode == 0;
                }
            }
            catch (Exception)
            {
                // Any exception, whether from reading the CHDU or from the remote call, is
                // reported only as false, so the caller never sees the cause.
                return false;
            }
            // Reached when the recipient is empty, so nothing is sent.
            return false;
        }

        /// <summary>
        /// Prints a copy of the most recent block whose type is Zlava2 or FinancialStatement,
        /// passing the given print options and printer through to PrintCopy.
        /// </summary>
        private PrireTia.PrireTiaPrintResult PrintLastBlockCopy(PrireTia.PrireTiaPrintOptions options, string printer)
        {
            PrireTia.CHDU.ChduDriver ch = GetChduDriver();

            // The search is limited to these two message types; blocks of any other type are not
            // considered when choosing the "last" block.
            long blockIndex = ch.FindLastBlock(new PrireTia.CHDU.EMessageType[] {
                PrireTia.CHDU.EMessageType.Zlava2,
                PrireTia.CHDU.EMessageType.FinancialStatement}, -1);

            return this.prireTia.PrintCopy(blockIndex, options, printer);
        }

        /// <summary>
        /// Plain holder for the file paths and the format used when importing a document: the
        /// input, output, faulty and processed files. It has no validation.
        /// </summary>
        public class ImportujDokladParams
        {
            private string inputFile;
            private string outputFile;
            private string faultyFile;
            private string processedFile;
            private string documentFormat;

            public ImportujDokladParams()
            {

            }

            public string VstupnySubor { get => inputFile; set => inputFile = value; }
            public string VystupnySubor { get => outputFile; set => outputFile = value; }
            public string ChybnySubor { get => faultyFile; set => faultyFile = value; }
            public string SpracovanySubor { get => processedFile; set => processedFile = value; }
            public string Format { get => documentFormat; set => documentFormat = value; }
        }

        /// <summary>
        /// Always reads exactly five payment slots, indices 1 to 5 inclusive, and maps each one
        /// into a DefiniciaPlatidla. The result is marked OK with ErrorCode 0.
        /// </summary>
        private DefiniciaPlatidielStatus GetPaymentDefinitions()
        {
            List<DefiniciaPlatidla> res = new List<DefiniciaPlatidla>();
            var payDefs = this.prireTia.GetPayments();
            // The loop is 1-based to match the payment indices passed to GetPayment. Changing the
            // bounds changes which slots are exported.
            for (int i = 1; i <= 5; i++)
            {
                var p = payDefs.GetPayment(i);
                res.Add(new DefiniciaPlatidla() { Index = p.Index, Mena = p.Currency, Nazov = p.Payment, PocetDesatinnychMiest = p.DecimalPlaces, VydavaSa = p.ChangeMoney });
            }

            return new DefiniciaPlatidielStatus()
            {
                OK = true,
                ErrorCode = 0,
                Platidla = res.ToArray()
            };
        }

        /// <summary>
        /// Gathers the register status, a live connection test and the identity data into one
        /// object. The connection test runs on every call, so this method waits on the network
        /// checks.
        /// </summary>
        internal InfoTaxisStatus GetInfoStatus()
        {
            var res = new InfoTaxisStatus();
            res.status = this.TaxisInfo();
            // TestPripojenia is run here and its result is wrapped into the network state.
            res.network = new TaxisNetworkState(this.TestPripojenia());
            res.iu = new TaxisIdentityData(this.prireTia.GetIdentityData(false));
            // The DKP number and the dates are copied only when TaxisInfo returned a status;
            // otherwise they keep their defaults.
            if (res.status != null)
            {
                res.dkp = res.status.Dkp;
                res.SetDatumPoslednehoDokladu(res.status.DatumPoslednehoDokladu);
                res.SetDatumNajstarsejSpravy(res.status.DatumNajstarsejSpravy);
                res.SetExpiraciaAU(res.status.ExpiraciaAU);
            }
            return res;
        }

        /// <summary>
        /// Checks AU and IU codes without storing them. Each part is decoded only when its code is
        /// non-empty, and the first failure found, in the order below, decides the returned error.
        /// When AU and IU both decode, they must agree on the cash register code and on the DIC; an
        /// empty pair returns a plain OK status.
        /// </summary>
        private AuIuStatus CreateAuIuStatus(AuIuParams par)
        {
            AuIuStatus res = new AuIuStatus();
            string errorText = string.Empty;
            // These flags decide which parts are checked at all. A request with only an IU skips
            // every AU check, and one with only an AU skips every IU check.
            bool hasAU = !string.IsNullOrEmpty(par.AuCode);
            bool hasIU = !string.IsNullOrEmpty(par.IuCode);
            if (hasAU)
            {
                try
                {
                    res.AuDataResult = new AuData(par.AuCode);
                }
                catch (Exception e)
                {
                    res.AuDataResult = null;
                    errorText = e.Message;
                }
                // The keystore is attempted even when AU decoding failed. That failure is already
                // recorded, and the error branches below report it first.
                try
                {
                    res.keystore = new TaxisAuthKeystore(par.AuCode, par.pass);
                }
                catch (Exception e)
                {
                    res.keystore = null;
                    // errorText is overwritten only if the earlier AU decode succeeded. This keeps
                    // the message tied to the first failure rather than the last.
                    if (res.AuDataResult != null)
                    {
                        errorText = e.Message;
                    }
                }
            }
            if (hasIU)
            {
                try
                {
                    var intIu = new PrireTia.WebClient.IdentityData(par.IuCode);
                    res.IdentityData = new TaxisIdentityData(intIu);
                }
                catch (Exception e)
                {
                    res.IdentityData = null;
                    // The IU error text is kept only when both AU steps succeeded. For example, a
                    // failed AU decode followed by a failed IU decode reports the AU text.
                    if (res.AuDataResult != null && res.keystore != null)
                    {
                        errorText = e.Message;
                    }
                }
            }
            // The branches run in priority order: AU decode, keystore, IU decode, then
            // consistency. Only the first failing condition is reported, each with error code 400.
            if (hasAU && res.AuDataResult == null)
            {
                res.OK = false;
                res.ErrorCode = 400;
                if (par != null && !string.IsNullOrEmpty(par.AuCode))
                {
                    res.Message = "Nepodarilo dekódovať AU." + Environment.NewLine + errorText;
                }
                else
                {
                    res.Message = "Nezadaný AU";
                }
                return res;
            }
            else
            if (hasAU && res.keystore == null)
            {
                // A keystore failure with no password is reported as a missing "pass" parameter. A
                // failure with a password is reported as an undecodable AU.
                if (par != null && !string.IsNullOrEmpty(par.AuCode))
                {
                    if (string.IsNullOrEmpty(par.pass))
                    {
                        res.Message = "AU je chránený heslom. Zadajte parameter \"pass\".";
                    }
                    else
                    {
                        res.Message = "Nepodarilo dekódovať AU.";
                    }
                    res.OK = false;
                    res.ErrorCode = 400;
                }
                return res;
            }
            else
            if (hasIU && res.IdentityData == null)
            {
                // The message says the IU could not be decoded when an IU code was given, and says
                // it could not be loaded from the server otherwise.
                if (par != null && !string.IsNullOrEmpty(par.IuCode))
                {
                    res.OK = false;
                    res.ErrorCode = 400;
                    res.Message = "Nepodarilo dekódovať IU." + Environment.NewLine + errorText;
                    return res;
                }
                else
                {
                    res.OK = false;
                    res.ErrorCode = 400;
                    res.Message = "Nepodarilo načítať IU zo servera." + Environment.NewLine + errorText;
                    return res;
                }
            }
            else
            if (res.keystore != null && res.AuDataResult != null && res.IdentityData != null)
            {
                // The consistency check runs only when all three parts decoded. The cash register
                // code is compared before the DIC, so a pair that differs in both reports only the
                // cash register code.
                if (res.keystore.cashRegisterCode != res.IdentityData.organizationUnit.cashRegisterCode)
                {
                    res.OK = false;
                    res.Message = "AU a IU nezodpovedajú sebe. Chyba v Kód pokladnice.";
                    res.ErrorCode = 400;
                }
                else
                if (res.keystore.dic != res.IdentityData.dic)
                {
                    res.OK = false;
                    res.Message = "AU a IU nezodpovedajú sebe. Chyba v DIC.";
                    res.ErrorCode = 400;
                }
            }
            return res;
        }

        /// <summary>
        /// Decodes an AU code into AuData and opens its keystore with the given password, reporting
        /// failures as error code 400. It is used directly and as the first step of UploadAu, and
        /// follows the same message rules as the AU part of CreateAuIuStatus.
        /// </summary>
        private AuStatus DecodeAuthenticationData(DecodeAuParams par)
        {
            AuStatus res = new AuStatus();
            string errorText = string.Empty;
            try
            {
                res.AuDataResult = new AuData(par.AuthCode);
            }
            catch (Exception e)
            {
                res.AuDataResult = null;
                errorText = e.Message;
            }
            // The keystore is still attempted when decoding failed. The AuDataResult check below
            // takes priority over it in the reported error.
            try
            {
                res.keystore = new TaxisAuthKeystore(par.AuthCode, par.pass);
            }
            catch (Exception e)
            {
                res.keystore = null;
                // errorText is replaced only when AU decoding succeeded, so a decode failure keeps
                // its own message.
                if (res.AuDataResult != null)
                {
                    errorText = e.Message;
                }
            }
            // An empty or missing AuthCode ends here with the "Nezadaný AU" message; a code that
            // fails to decode gets the exception text appended.
            if (res.AuDataResult == null)
            {
                res.OK = false;
                res.ErrorCode = 400;
                if (par != null && !string.IsNullOrEmpty(par.AuthCode))
                {
                    res.Message = "Nepodarilo dekódovať AU." + Environment.NewLine + errorText;
                }
                else
                {
                    res.Message = "Nezadaný AU";
                }
                return res;
            }
            else
            if (res.keystore == null)
            {
                // Reached only when the AU decoded but the keystore could not be opened. The
                // message depends on whether a password was supplied.
                if (par != null && !string.IsNullOrEmpty(par.AuthCode))
                {
                    if (string.IsNullOrEmpty(par.pass))
                    {
                        res.Message = "AU je chránený heslom. Zadajte parameter \"pass\".";
                    }
                    else
                    {
                        res.Message = "Nepodarilo dekódovať AU.";
                    }
                    res.OK = false;
                    res.ErrorCode = 400;
                }
                return res;
            }
            return res;
        }

        /// <summary>
        /// Wraps the decoded identity into a TaxisIdentityData. A decoding exception becomes error
        /// code 400, and its message depends on whether a token value was supplied.
        /// </summary>
        private IuStatus DecodeIdentityData(DecodeIuParams par)
        {
            IuStatus res = new IuStatus();
            try
            {
                var intIu = new PrireTia.WebClient.IdentityData(par.TokenValue);
                res.Identity = new TaxisIdentityData(intIu);
            }
            catch (Exception e)
            {
                // With a non-empty token the failure is reported as undecodable IU data; with an
                // empty one it is reported as a failure to load the IU from the server.
                if (par != null && !string.IsNullOrEmpty(par.TokenValue))
                {
                    res.OK = false;
                    res.ErrorCode = 400;
                    res.Message = "Nepodarilo dekódovať IU." + Environment.NewLine + e.Message;
                    return res;
                }
                else
                {
                    res.OK = false;
                    res.ErrorCode = 400;
                    res.Message = "Nepodarilo načítať IU zo servera." + Environment.NewLine + e.Message;
                    return res;
                }
            }
            return res;
        }

        /// <summary>
        /// Uploads AU and then IU, each only when its code is non-empty, and stops at the first
        /// failure. AU must go first because UploadIu refuses to proceed when no AU exists yet.
        /// </summary>
        private AuIuStatus UploadAuIu(AuIuParams par)
        {
            try
            {
                AuIuStatus res = new AuIuStatus();

                // The AU upload also receives passOld, which UploadAu needs when an AU is already
                // stored.
                if (!string.IsNullOrEmpty(par.AuCode))
                {
                    var nAuPar = new NahrajAuParams();
                    nAuPar.AuthorityCode = par.AuCode;
                    nAuPar.pass = par.pass;
                    nAuPar.passOld = par.passOld;
                    var statAU = UploadAu(nAuPar);
                    res.AuDataResult = statAU.AuDataResult;
                    // On AU failure the IU is not uploaded. The returned status still carries the
                    // decoded AuDataResult together with the AU error fields.
                    if (!statAU.OK)
                    {
                        res.OK = statAU.OK;
                        res.ErrorCode = statAU.ErrorCode;
                        res.WarningCode = statAU.WarningCode;
                        res.Message = statAU.Message;
                        return res;
                    }
                }
                // The same password is passed to the IU upload, where it must open the keystore
                // that the AU upload has just stored.
                if (!string.IsNullOrEmpty(par.IuCode))
                {
                    var nIuPar = new NahrajIuParams();
                    nIuPar.IdentityNumber = par.IuCode;
                    nIuPar.pass = par.pass;
                    var statIU = UploadIu(nIuPar);
                    res.IdentityData = statIU.Identity;
                    if (!statIU.OK)
                    {
                        res.OK = statIU.OK;
                        res.ErrorCode = statIU.ErrorCode;
                        res.WarningCode = statIU.WarningCode;
                        res.Message = statIU.Message;
                        return res;
                    }
                }
                return res;
            }
            catch (Exception e)
            {
                // Exceptions thrown outside the two upload helpers become an error status instead
                // of leaving this method.
                return new AuIuStatus(e);
            }
        }

        /// <summary>
        /// Decodes the AU first and returns that decode status, overwritten by the upload's error
        /// fields if NahrajAU fails. Problems reported as exceptions, including a wrong old
        /// password, come back as an AuStatus built from the exception.
        /// </summary>
        private AuStatus UploadAu(NahrajAuParams par)
        {
            AuStatus res;
            try
            {
                DecodeAuParams decodeParams = new DecodeAuParams();
                decodeParams.AuthCode = par.AuthorityCode;
                decodeParams.pass = par.pass;
                // The decode result is not checked before uploading. Its OK and message fields are
                // what the caller sees unless the upload itself fails.
                res = this.DecodeAuthenticationData(decodeParams);
                var status = prireTia.GetStatus();
                // Replacing an existing AU first requires the old password to open the current
                // keystore. This check runs before NahrajAU, so a wrong old password stops the
                // upload.
                if (status.ExistsAU)
                {
                    try
                    {
                        prireTia.GetKeyStore(par.passOld, false);
                    }
                    catch (Exception e)
                    {
                        // The thrown exception carries the inner message and stack trace. It is
                        // caught below and returned as an AuStatus.
                        throw new PrireTiaAPIException("Chybné staré heslo" + Environment.NewLine + e.Message + e.StackTrace);
                    }
                }
                // The new AU is stored with the new password, the same one used for decoding
                // above.
                var status2 = this.NahrajAU(par.AuthorityCode, par.pass);
                if (!status2.OK)
                {
                    res.OK = status2.OK;
                    res.ErrorCode = status2.ErrorCode;
                    res.WarningCode = status2.WarningCode;
                    res.Message = status2.Message;
                }
                return res;
            }
            catch(Exception e)
            {
                return new AuStatus(e);
            }
        }
        /// <summary>
        /// Decodes the IU and uploads it only when decoding succeeded and an AU is already stored.
        /// The password must also open the existing keystore. A failed decode is returned as is,
        /// without any upload attempt.
        /// </summary>
        private IuStatus UploadIu(NahrajIuParams par)
        {
            IuStatus res;
            try
            {
                DecodeIuParams decodeParams = new DecodeIuParams();
                decodeParams.TokenValue = par.IdentityNumber;
                res = this.DecodeIdentityData(decodeParams);
                // Both conditions are needed: a failed decode returns an error status with
                // Identity unset.
                if (res.Identity != null && res.OK)
                {
                    var status = prireTia.GetStatus();
                    // An IU cannot be stored before an AU. The exception tells the user to fill in
                    // the AU data with DekodujAU first.
                    if (!status.ExistsAU)
                    {
                        throw new PrireTiaAPIException("Najskôr vyplňte údaje o AU (IČ DPH, DIČ, Kód pokladnice, adresa) funkciou DekodujAU.");
                    }
                    else
                    {
                        try
                        {
                            // Opening the keystore here only checks the password; the returned
                            // keystore is not used.
                            prireTia.GetKeyStore(par.pass, false);
                        }
                        catch (Exception e)
                        {
                            throw new PrireTiaAPIException("Chybné alebo nesprávne heslo." + Environment.NewLine + e.Message + e.StackTrace);
                        }
                    }
                    // Upload errors overwrite the status fields but keep the decoded Identity in
                    // the result.
                    var status2 = this.NahrajIU(par.IdentityNumber);
                    if (!status2.OK)
                    {
                        res.OK = status2.OK;
                        res.ErrorCode = status2.ErrorCode;
                        res.WarningCode = status2.WarningCode;
                        res.Message = status2.Message;
                    }
                }
                return res;
            }
            catch (Exception e)
            {
                return new IuStatus(e);
            }
        }

        /// <summary>
        /// Comparison for sorting documents by issue date, oldest first, as List.Sort expects: a
        /// negative value when the first was issued earlier.
        /// </summary>
        private static int CompareByIssueDate(TaxisDokladInfo first, TaxisDokladInfo second)
        {
            return first.DatumVystavenia.CompareTo(second.DatumVystavenia);
        }

        /// <summary>
        /// Holds one connection check result each for the financial administration, the PrireTia
        /// server and the time server, plus a date and time.
        /// </summary>
        public class PrireTiaAPITestPripojeniaResult
        {
            private global::PrireTiaAPI.Common.CheckConnectResult financnaSpravaResult;
            private global::PrireTiaAPI.Common.CheckConnectResult prireTiaResult;
            private global::PrireTiaAPI.Common.CheckConnectResult timeServerResult;
            private DateTime dateAndTime;

            public PrireTiaAPITestPripojeniaResult()
            {

            }

            public global::PrireTiaAPI.Common.CheckConnectResult FinancnaSprava { get => financnaSpravaResult; set => financnaSpravaResult = value; }
            public global::PrireTiaAPI.Common.CheckConnectResult PrireTia { get => prireTiaResult; set => prireTiaResult = value; }
            public global::PrireTiaAPI.Common.CheckConnectResult TimeServer { get => timeServerResult; set => timeServerResult = value; }
            public DateTime DatumACas { get => dateAndTime; set => dateAndTime = value; }
        }

        /// <summary>
        /// Callback signature through which trace events are delivered as PrireTiaAPITraceArgs.
        /// </summary>
        public delegate void PrireTiaAPITraceHandler(PrireTiaAPITraceArgs args);

        /// <summary>
        /// Error is 1, so Warning is 2 and Info is 3. The Type getter casts the wrapped event's
        /// EventType straight to this enum, so the numbers must stay aligned with it.
        /// </summary>
        public enum PrireTiaAPITraceEventType { Error = 1, Warning, Info }

        /// <summary>
        /// Wraps either a library trace event or values set directly. When an event is wrapped, its
        /// values take precedence and the setters have no visible effect.
        /// </summary>
        public class PrireTiaAPITraceArgs
        {
            PrireTia.PrireTia.TraceEventPars traceEvent;
            PrireTiaAPITraceEventType eventType;
            string messageText;

            /// <summary>
            /// Only this constructor exists, so instances are created within this assembly. The
            /// wrapped event is never null unless null is passed in.
            /// </summary>
            internal PrireTiaAPITraceArgs(PrireTia.PrireTia.TraceEventPars pars)
            {
                this.traceEvent = pars;
            }
            public PrireTiaAPITraceEventType Type
            {
                get
                {
                    // The stored eventType is returned only when no event is wrapped. Setting Type
                    // on a wrapped instance changes nothing that the getter returns.
                    if (traceEvent != null)
                    {
                        return (PrireTiaAPITraceEventType)traceEvent.EventType;
                    }
                    else
                    {
                        return this.eventType;
                    }
                }
                set { eventType = value; }
            }
            public string Message
            {
                get
                {
                    // Like Type, the message set through the setter is visible only when no trace
                    // event is wrapped.
                    if (traceEvent != null)
                    {
                        return traceEvent.Message;
                    }
                    else
                    {
                        return this.messageText;
                    }
                }
                set { this.messageText = value; }
            }
        }

        /// <summary>
        /// A TaxisStatus result that also carries file bytes, a file name and a version text.
        /// </summary>
        public class PrireTiaAPIVerzia : TaxisStatus
        {
            private byte[] fileData;
            private string fileName;
            private string versionText;

            public byte[] Data { get => fileData; set => fileData = value; }
            public string Filename { get => fileName; set => fileName = value; }
            public string Version { get => versionText; set => versionText = value; }
        }

        /// <summary>
        /// Parameter holding the requested version text.
        /// </summary>
        public class PrireTiaAPIVerziaParams
        {
            private string versionNumber;

            public string Verzia { get => versionNumber; set => versionNumber = value; }
        }

        /// <summary>
        /// Version information read by key from the BOS site response. Each getter looks up its
        /// value when read instead of caching it.
        /// </summary>
        public class PrireTiaAPIAktInfo : Talterix.BosSiteResponse
        {
            internal PrireTiaAPIAktInfo(Talterix.BosConnector.BosSetDataResponse bosResp) : base(bosResp) { }
            /// <summary>
            /// minimálna verzia pre používanie služby prireTiaAPI
            /// </summary>
            public string MinVerzia
            {
                get
                {
                    // Each property reads one named key; for the date properties GetValueDT
                    // converts the value to a DateTime.
                    return base.bosResponse.GetValue("minVerzia");
                }
            }
            /// <summary>
            /// aktuálna verzia prireTiaAPI služby
            /// </summary>
            public string AktVerzia
            {
                get
                {
                    return base.bosResponse.GetValue("aktualnaVerzia");
                }
            }
            /// <summary>
            /// dátum MinVerzie služby
            /// </summary>            
            public DateTime DatumMinVerzie
            {
                get
                {
                    return base.bosResponse.GetValueDT("datumMinVerzie");
                }
            }
            /// <summary>
            /// dátum AktVerzie služby
            /// </summary>            
            public DateTime DatumAktVerzie
            {
                get
                {
                    return base.bosResponse.GetValueDT("datumAktualnaVerzie");
                }
            }
            /// <summary>
            /// dátum k ktorému je nová povinná verzia (a nesmiete používať starú verziu prireTia služby)
            /// </summary>
            public DateTime VerziaPovinnaOd
            {
                get
                {
                    return base.bosResponse.GetValueDT("verziaPovinnaOd");
                }
            }
            /// <summary>
            /// nová povinná verzia pre používanie služby prireTiaAPI
            /// </summary>
            public string NovaPovinnaVerzia
            {
                get
                {
                    return base.bosResponse.GetValue("novaPovinnaVerzia");
                }
            }
        }

        /// <summary>
        /// License response read by key from the BOS site: the software, the license and the
        /// activation date.
        /// </summary>
        public class PrireTiaAPILicInfo : Talterix.BosSiteResponse
        {
            /// <summary>
            /// Passes null as the response, giving the type the parameterless constructor that
            /// XmlSerializer requires. The value getters are meant for instances built from a
            /// response.
            /// </summary>
            public PrireTiaAPILicInfo() : base(null) { }
            internal PrireTiaAPILicInfo(Talterix.BosConnector.BosSetDataResponse bosResp) : base(bosResp) { }

            public string Software
            {
                get { return base.bosResponse.GetValue("software"); }
            }
            public string Licencia
            {
                get { return base.bosResponse.GetValue("licencia"); }
            }
            public DateTime DatumAktivacie
            {
                get { return base.bosResponse.GetValueDT("datumAktivacie"); }
            }

            /// <summary>
            /// Exposes the base StateCode under the name ErrorCode, matching the status types
            /// elsewhere in this API. The empty setter lets serializers assign it without changing
            /// anything.
            /// </summary>
            public int ErrorCode
            {
                get
                {
                    return this.StateCode;
                }
                // Assignments are ignored; the value always comes from the underlying response.
                set { }
            }
            /// <summary>
            /// Hides the inherited StateCode from XML and JSON output, so the code is serialized
            /// only once, as ErrorCode.
            /// </summary>
            [System.Xml.Serialization.XmlIgnore, JsonIgnore]
            public new int StateCode
            {
                get { return base.StateCode; }
                // Ignored on purpose, like the ErrorCode setter, so deserialized values never
                // override the response.
                set { }
            }
        }

        /// <summary>
        /// Response from the BOS site about a stored AU, exposing the DKP, the AU and its upload
        /// date. Its ErrorCode and StateCode follow the same pattern as PrireTiaAPILicInfo.
        /// </summary>
        public class PrireTiaAPIServerAU : Talterix.BosSiteResponse
        {
            public PrireTiaAPIServerAU() : base(null) { }
            internal PrireTiaAPIServerAU(Talterix.BosConnector.BosSetDataResponse bosResp) : base(bosResp) { }

            public string DKP
            {
                get { return base.bosResponse.GetValue("dkp"); }
            }
            public string AU
            {
                get { return base.bosResponse.GetValue("au"); }
            }
            public DateTime DatumUpload
            {
                get { return base.bosResponse.GetValueDT("datumUpload"); }
            }

            /// <summary>
            /// Same mirroring as in PrireTiaAPILicInfo: the value reads from StateCode, and the
            /// setter ignores writes.
            /// </summary>
            public int ErrorCode
            {
                get
                {
                    return this.StateCode;
                }
                set { }
            }

            /// <summary>
            /// Hidden from serialization so that only ErrorCode appears in the XML or JSON output.
            /// </summary>
            [System.Xml.Serialization.XmlIgnore, JsonIgnore]
            public new int StateCode
            {
                get { return base.StateCode; }
                set { }
            }
        }
    }
}
