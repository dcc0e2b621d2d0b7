/*
 * Wraps a fiscal device's lower-level calls behind the driver's device interface. Most members log
 * the call, run one or more device calls and return the first nonzero device code, after logging
 * its text from ReadErrorText; they return -1 for rejected input and -2 for a caught exception.
 * Open must run first: it reads the configuration, opens a LAN, serial or USB session, checks
 * status, closure count, daily closing and settings, and sets receiptType to 0. Shared fields
 * connect the calls: receiptType picks the sale or invoice path in EndFiscalReceipt and Payment,
 * isWaiting makes Payment send the total only once, and ReadStatus and GetDailyBalanceRequired
 * refresh fiscalState and dailyBalanceRequired. Integer amounts arrive in thousandths and are
 * divided by 1000 before they reach the device.
 */
using System;
using System.Collections.Generic;

namespace FiscalPrinter {
    internal partial class FiscalPrinterDriver : FiscalDeviceAdapter.IFiscalDevice {
        /// <summary>
        /// Ends the open document, then reads the new document's number and its two identifiers,
        /// then queries the device state. The three out strings are emptied first, so every return
        /// path leaves them defined. okp and uid get their values only from GetDocumentInfo. option
        /// is only logged and has no effect on the device calls.
        /// </summary>
        public int EndFiscalReceipt(bool option, out string uid, out string okp, out string extra) {
            okp = string.Empty;
            uid = string.Empty;
            extra = string.Empty;
            try {
                logger.Log("EndFiscalReceipt(" + (option ? "true" : "false") + ", \"" + uid + "\", \"" + extra + "\")", TerminalMode.Extended, AppName);
                int result;
                // Receipt types 1, 2, 4 and 5 end as a sale and type 3 ends as an invoice. Any
                // other value, including the 0 that Open sets, ends nothing and goes straight to
                // reading the document info.
                if (receiptType == 4 || receiptType == 5 || receiptType == 1 || receiptType == 2) {
                    logger.Log(string.Format("Start _FiskalPRO_SaleEnd().", new object[0]), TerminalMode.Extended, AppName);
                    result = EndSale();
                    // Returning here skips the document-info read, so okp and uid stay empty when
                    // the end call fails.
                    if (result != 0) {
                        string errorText = string.Empty;
                        this.ReadErrorText(result, out errorText);
                        logger.Log(string.Format("Error _FiskalPRO_SaleEnd(): " + result + " - " + errorText + ".", new object[0]), TerminalMode.LegacyExtended, AppName);
                        return result;
                    }
                }
                if (receiptType == 3) {
                    logger.Log(string.Format("Start _FiskalPRO_InvoiceEnd().", new object[0]), TerminalMode.Extended, AppName);
                    result = EndInvoice();
                    if (result != 0) {
                        string errorText = string.Empty;
                        this.ReadErrorText(result, out errorText);
                        logger.Log(string.Format("Error _FiskalPRO_InvoiceEnd(): " + result + " - " + errorText + ".", new object[0]), TerminalMode.LegacyExtended, AppName);
                        return result;
                    }
                }
                long receiptNumber;
                logger.Log(string.Format("Start _FiskalPRO_ReceiptInfo().", new object[0]), TerminalMode.Extended, AppName);
                // The out arguments come back in the order number, okp, uid; this order must match
                // GetDocumentInfo's parameter order.
                result = this.GetDocumentInfo(out receiptNumber, out okp, out uid);
                if (result != 0) {
                    string errorText = string.Empty;
                    this.ReadErrorText(result, out errorText);
                    logger.Log(string.Format("Error _FiskalPRO_ReceiptInfo(): " + result + " - " + errorText + ".", new object[0]), TerminalMode.LegacyExtended, AppName);
                    return result;
                }
                logger.Log(string.Format("_FiskalPRO_ReceiptInfo() pReceiptNo_eKasa: " + receiptNumber, new object[0]), TerminalMode.Extended, AppName);
                logger.Log(string.Format("_FiskalPRO_ReceiptInfo() pOKP_eKasa: \"" + okp + "\"", new object[0]), TerminalMode.Extended, AppName);
                logger.Log(string.Format("_FiskalPRO_ReceiptInfo() pUID_eKasa: \"" + uid + "\"", new object[0]), TerminalMode.Extended, AppName);
                int state;
                int subState;
                logger.Log(string.Format("Start _FiskalPRO_State().", new object[0]), TerminalMode.Extended, AppName);
                // This last query can still fail after the document is ended and okp and uid are
                // filled. The caller then gets a nonzero code together with valid identifiers.
                result = GetState(out state, out subState);
                if (result != 0) {
                    string errorText = string.Empty;
                    this.ReadErrorText(result, out errorText);
                    logger.Log(string.Format("Error _FiskalPRO_State(): " + result + " - " + errorText + ".", new object[0]), TerminalMode.LegacyExtended, AppName);
                    return result;
                }
                return 0;
            } catch (Exception ex) {
                logger.Log("Exception EndFiscalReceipt(): " + ex.Message, TerminalMode.Custom, AppName);
                return -2;
            }
        }
        /// <summary>
        /// Always ends through EndSale, whatever receiptType is. option is only logged.
        /// </summary>
        public int EndNonFiscal(bool option) {
            try {
                logger.Log("EndNonFiscal(" + (option ? "true" : "false") + ")", TerminalMode.Extended, AppName);
                logger.Log(string.Format("Start _FiskalPRO_SaleEnd().", new object[0]), TerminalMode.Extended, AppName);
                int result = EndSale();
                if (result != 0) {
                    string errorText = string.Empty;
                    this.ReadErrorText(result, out errorText);
                    logger.Log(string.Format("Error _FiskalPRO_SaleEnd(): " + result + " - " + errorText + ".", new object[0]), TerminalMode.LegacyExtended, AppName);
                    return result;
                }
                return 0;
            } catch (Exception ex) {
                logger.Log("Exception EndNonFiscal(): " + ex.Message, TerminalMode.Custom, AppName);
                return -2;
            }
        }
        /// <summary>
        /// Only the exact, case-sensitive strings "Z" and "X" reach the device, each with a second
        /// argument of 0. Any other string, including null, returns -1 before any device call.
        /// </summary>
        public int PrintDailyReport(string reportType) {
            try {
                logger.Log("EndOfDay(\"" + reportType + "\")", TerminalMode.Extended, AppName);
                if (reportType == "Z") {
                    logger.Log(string.Format("Start _FiskalPRO_PrintReport('Z', 0)", new object[0]), TerminalMode.Extended, AppName);
                    int result = this.PrintReport('Z', 0);
                    if (result != 0) {
                        string errorText = string.Empty;
                        this.ReadErrorText(result, out errorText);
                        logger.Log("Error _FiskalPRO_PrintReport('Z', 0): " + result + " - " + errorText + ".", TerminalMode.LegacyExtended, AppName);
                        return result;
                    }
                } else {
                    // A null reportType fails the "Z" test and this test too, so it gets -1 rather
                    // than an exception.
                    if (!(reportType == "X")) {
                        logger.Log("Error EndOfDay(): Incorrect input parameter (p_type) !", TerminalMode.LegacyExtended, AppName);
                        return -1;
                    }
                    logger.Log(string.Format("Start _FiskalPRO_PrintReport('X', 0)", new object[0]), TerminalMode.Extended, AppName);
                    int result = this.PrintReport('X', 0);
                    if (result != 0) {
                        string errorText = string.Empty;
                        this.ReadErrorText(result, out errorText);
                        logger.Log("Error _FiskalPRO_PrintReport('X', 0): " + result + " - " + errorText + ".", TerminalMode.LegacyExtended, AppName);
                        return result;
                    }
                }
                return 0;
            } catch (Exception ex) {
                logger.Log("Exception EndOfDay(): " + ex.Message, TerminalMode.Custom, AppName);
                return -2;
            }
        }
        /// <summary>
        /// Reads the device information and derives two flags. The dailyBalanceRequired field
        /// copies the device's closure-required flag. closureDue is true only when a closure is
        /// required and the device's current date is a later calendar day than the last closure
        /// date. If the device call fails, closureDue stays false and the field keeps its previous
        /// value. The date and count values are used only for this decision.
        /// </summary>
        public int GetDailyBalanceRequired(out bool closureDue) {
            closureDue = false;
            try {
                logger.Log("GetDailyBalanceRequired()", TerminalMode.Extended, AppName);
                logger.Log("Start _FiskalPRO_DeviceInfo()", TerminalMode.Extended, AppName);
                DateTime deviceDate;
                DateTime lastClosureDate;
                bool closureRequired;
                int closureCount;
                int result = this.GetDeviceInfo(out deviceDate, out lastClosureDate, out closureRequired, out closureCount);
                if (result != 0) {
                    string errorText = string.Empty;
                    this.ReadErrorText(result, out errorText);
                    logger.Log(string.Format("Error _FiskalPRO_DeviceInfo(): " + result + " - " + errorText + ".", new object[0]), TerminalMode.LegacyExtended, AppName);
                    return result;
                }
                if (!closureRequired) {
                    dailyBalanceRequired = false;
                    closureDue = false;
                } else {
                    dailyBalanceRequired = true;
                    // Only the date parts are compared, so times of day are ignored. A last
                    // closure on one day and a device date on the next day gives true. The same
                    // day gives false at any hour, and a device date earlier than the last closure
                    // also gives false.
                    if (deviceDate.Date > lastClosureDate.Date) {
                        closureDue = true;
                    } else {
                        closureDue = false;
                    }
                }
                return 0;
            } catch (Exception ex) {
                logger.Log("Exception GetDailyBalanceRequired(): " + ex.Message, TerminalMode.Custom, AppName);
                return -2;
            }
        }
        /// <summary>
        /// Turns a device result code into a fixed description through a lookup table. Code 0
        /// leaves description empty and logs only the call. Codes with no case, such as 9 or 19,
        /// get the default text with the code embedded. Several callers use this only for their
        /// error logs, so the text never changes a return value.
        /// </summary>
        public void ReadErrorText(int errorCode, out string description) {
            string text = string.Empty;
            description = string.Empty;
            logger.Log("GetFiscalPrinterError(" + errorCode.ToString() + ")", TerminalMode.Extended, AppName);
            // Returning early for 0 lets callers pass any result without first testing it for
            // success.
            if (errorCode != 0) {
                try {
                    switch (errorCode) {
                        case 1:
                            text = "Paper out.";
                            break;
                        case 2:
                            text = "Paper error.";
                            break;
                        case 3:
                            text = "FM error.";
                            break;
                        case 4:
                            text = "Chyba komunikácie.";
                            break;
                        case 5:
                            text = "Zrušený posledný doklad.";
                            break;
                        case 6:
                            text = "OK.";
                            break;
                        case 7:
                            text = "Je treba urobiť Z report.";
                            break;
                        case 8:
                            text = "Je treba otvoriť deň.";
                            break;
                        case 10:
                            text = "Chyba pri nastavení času.";
                            break;
                        case 11:
                            text = "Čas už bol nastavený.";
                            break;
                        case 12:
                            text = "Príkaz nie je povolený.";
                            break;
                        case 13:
                            text = "Chyba príkazu master reset.";
                            break;
                        case 14:
                            text = "Iba jeden Z report za deň.";
                            break;
                        case 15:
                            text = "Chyba platby - súčet položiek sa nerovná celkovej sume.";
                            break;
                        case 16:
                            text = "Prebieha platba kartou.";
                            break;
                        case 17:
                            text = "Platba kartou akceptovaná.";
                            break;
                        case 18:
                            text = "Platba kartou zamietnutá.";
                            break;
                        case 20:
                            text = "Chyba fiškalizácie.";
                            break;
                        case 27:
                            text = "Neplatný index DPH.";
                            break;
                        case 28:
                            text = "Neexistujú dáta pre zadaný interval alebo konflikt DPH za vybrané obdobie.";
                            break;
                        case 29:
                            text = "Nie je možné vykonať Z uzávierku v testovacom móde.";
                            break;
                        case 36:
                            text = "Neplatná alebo chýbajúca suma dokladu.";
                            break;
                        case 37:
                            text = "Ekasa je zablokovaná chybným dokladom.";
                            break;
                        case 42:
                            text = "Ekasa je zablokovaná iným chybným dokladom.";
                            break;
                        case 43:
                            text = "Ekasa: Neplatné číslo zákazníka.";
                            break;
                        case 44:
                            text = "Ekasa: Neplatné ID návratu.";
                            break;
                        case 45:
                            text = "Ekasa: Neplatný text artiklu.";
                            break;
                        case 46:
                            text = "Ekasa: Neplatné referenční číslo";
                            break;
                        case 47:
                            text = "Ekasa: Neplatný parametr paragonu";
                            break;
                        case 176:
                            text = "Ekasa: FiskalPro je zaneprázdněno, opakujte příkaz. Nejčastěji může nastat na příkazy po FTCLOSE po online dokladu, kdy FiskalPro posílá offline doklady.";
                            break;
                        case 177:
                            text = "Ekasa: neočekávaná chyba. Kontaktujte servis FiskalPro.";
                            break;
                        case 178:
                            text = "Ekasa: zastavuji posílání offline fronty. Pokud se posílá offline fronta dokladů, tak obsluha může toto posílání přerušit pomocí příkazu FTEKASASTOPSEND. Odpověď na tento příkaz je pak 0xB2. K přerušení nedojde okamžitě, ale po dokončení komunikace pro aktuálně posílaný doklad.";
                            break;
                        case 179:
                            text = "Ekasa: doklad má moc položek. Pokud velikost dokladu přesáhne nastavenou velikost zprávy, FiskalPro vrátí tuto chybu.";
                            break;
                        case 180:
                            text = "Ekasa: nelze uplatnit výměnný poukaz. Hodnota výměnného poukazu je vyšší než hodnota zboží. Počítá se samostatně pro každou hladinu DPH. Poukaz s 20% DPH nemůže být uplatněn pro zboží v 10% DPH. Hodnota poukazu musí mať zápornú hodnotu.";
                            break;
                        default:
                            // An unknown code, for example 99, yields the default message with 99
                            // inside it rather than an empty string.
                            text = "Pre kód chyby '" + errorCode + "' nie je známy popis.";
                            break;
                    }
                    logger.Log("Error description: " + errorCode.ToString() + " - " + text, TerminalMode.Extended, AppName);
                } catch (Exception ex) {
                    logger.Log("Exception GetFiscalPrinterError(): " + ex.Message, TerminalMode.Custom, AppName);
                }
                // This assignment is outside the try, so any text set before an exception is still
                // handed back.
                description = text;
            }
        }
        /// <summary>
        /// Refreshes fiscalState from two device queries. GetFiscalState sets it first. A known
        /// nonzero state from GetState then replaces that value with a mapped code, while state 0
        /// keeps the first value. A failure in either query returns that device code. An
        /// unrecognised state returns -1.
        /// </summary>
        public int ReadStatus() {
            try {
                logger.Log(string.Format("Start _FiskalPRO_FiscalState()", new object[0]), TerminalMode.Extended, AppName);
                int result;
                int fiscalStateValue;
                result = GetFiscalState(out fiscalStateValue);
                if (result != 0) {
                    string errorText = string.Empty;
                    this.ReadErrorText(result, out errorText);
                    logger.Log(string.Format("Error _FiskalPRO_FiscalState(): " + result + " - " + errorText + ".", new object[0]), TerminalMode.LegacyExtended, AppName);
                    return result;
                }
                // Storing the value before the second query means a later GetState failure still
                // leaves fiscalState updated from the first query.
                fiscalState = fiscalStateValue;
                logger.Log(string.Format("Start _FiskalPRO_State()", new object[0]), TerminalMode.Extended, AppName);
                int state;
                int subState;
                result = GetState(out state, out subState);
                if (result != 0) {
                    string errorText = string.Empty;
                    this.ReadErrorText(result, out errorText);
                    logger.Log(string.Format("Error _FiskalPRO_State(): " + result + " - " + errorText + ".", new object[0]), TerminalMode.LegacyExtended, AppName);
                    return result;
                }
                // Several states share one mapped code: 2, 5 and 8 become 7, and 3 and 4 become 6.
                // Example: state 6 sets fiscalState to 9 and the method returns 0. States 7 and 9
                // log under TerminalMode.Legacy instead of LegacyExtended and also return 0. State
                // -1 sets fiscalState to -1 but is still reported as success.
                switch (state) {
                    case -1:
                        fiscalState = -1;
                        logger.Log(string.Format("_FiskalPRO_State() state({0}): Nie je aktívny mód eKasy.", state), TerminalMode.LegacyExtended, AppName);
                        break;
                    case 0:
                        break;
                    case 2:
                        fiscalState = 7;
                        logger.Log(string.Format("_FiskalPRO_State() state({0}): Certifikát nenájdený !", state), TerminalMode.LegacyExtended, AppName);
                        break;
                    case 3:
                        fiscalState = 6;
                        logger.Log(string.Format("_FiskalPRO_State() state({0}): Identifikačné údaje nenájdené !", state), TerminalMode.LegacyExtended, AppName);
                        break;
                    case 4:
                        fiscalState = 6;
                        logger.Log(string.Format("_FiskalPRO_State() state({0}): Chyba inicializáce (worm pamäť je odpojená) !", state), TerminalMode.LegacyExtended, AppName);
                        break;
                    case 5:
                        fiscalState = 7;
                        logger.Log(string.Format("_FiskalPRO_State() state({0}): Neplatný certifikát !", state), TerminalMode.LegacyExtended, AppName);
                        break;
                    case 6:
                        fiscalState = 9;
                        logger.Log(string.Format("_FiskalPRO_State() state({0}): Zablokované z dôvodu chybného dokladu !", state), TerminalMode.LegacyExtended, AppName);
                        break;
                    case 7:
                        fiscalState = 11;
                        logger.Log(string.Format("_FiskalPRO_State() state({0}): OK, ale certifikátu bude končit platnosť.", state), TerminalMode.Legacy, AppName);
                        break;
                    case 8:
                        fiscalState = 7;
                        logger.Log(string.Format("_FiskalPRO_State() state({0}): Certifikátu vypršala platnosť !", state), TerminalMode.LegacyExtended, AppName);
                        break;
                    case 9:
                        fiscalState = 12;
                        logger.Log(string.Format("_FiskalPRO_State() state({0}): OK, ale na CHDÚ dochádza miesto.", state), TerminalMode.Legacy, AppName);
                        break;
                    case 10:
                        fiscalState = 8;
                        logger.Log(string.Format("_FiskalPRO_State() state({0}): CHDÚ je plné !", state), TerminalMode.LegacyExtended, AppName);
                        break;
                    // An unknown state, for example 1, returns -1, and fiscalState keeps the value
                    // from GetFiscalState.
                    default:
                        logger.Log(string.Format("Error _FiskalPRO_State(): Neznámy stav '{0}' !", state), TerminalMode.LegacyExtended, AppName);
                        return -1;
                }
                return 0;
            } catch (Exception ex) {
                logger.Log("Exception GetFiscalPrinterState(): " + ex.Message, TerminalMode.Custom, AppName);
                return -2;
            }
        }


        /// <summary>
        /// Finds a payment number by scanning paymentNames from index 1 up to and including
        /// paymentTypeCount. Index 0 is never examined, and the array needs at least
        /// paymentTypeCount + 1 entries, or the scan throws and -2 is returned. string.Compare is
        /// case-sensitive, so "Cash" does not match "cash". The first matching index wins.
        /// </summary>
        public int MapPaymentType(string paymentName) {
            try {
                logger.Log("GetPaymentNum(\"" + paymentName + "\")", TerminalMode.Extended, AppName);
                int num = 1;
                while (num <= paymentTypeCount) {
                    if (string.Compare(paymentNames[num], paymentName) == 0) {
                        logger.Log("Return GetPaymentNum(\"" + paymentName + "\"): " + num.ToString(), TerminalMode.Extended, AppName);
                        return num;
                    }
                    num++;
                }
                logger.Log("Error GetPaymentNum(\"" + paymentName + "\"): Číslo typu platby podľa názvu typu platby nenájdené.", TerminalMode.Extended, AppName);
                // A name that is not found yields 10, a positive value, not a negative error code.
                return 10;
            } catch (Exception ex) {
                logger.Log("Exception GetPaymentNum(): " + ex.Message, TerminalMode.Custom, AppName);
                return -2;
            }
        }
        /// <summary>
        /// Accepts only "S" or "P", but both lead to the same interval call. Only the dates are
        /// used, and their time-of-day parts are dropped.
        /// </summary>
        public int PrintDateRangeReport(DateTime dateFrom, DateTime dateTo, string reportType) {

            try {
                logger.Log("IntervalReport(" + dateFrom.ToString() + ", " + dateTo.ToString() + ", \"" + reportType + "\")", TerminalMode.Extended, AppName);
                if (!(reportType == "S") && !(reportType == "P")) {
                    logger.Log("Error IntervalReport(): Incorrect input parameter !", TerminalMode.Extended, AppName);
                    return -1;
                }
                int result;

                // Each date becomes eight digits, a four-digit year followed by a two-digit month
                // and day. The device therefore receives whole days only.
                string fromText = dateFrom.ToString("yyyyMMdd");
                string toText = dateTo.ToString("yyyyMMdd");
                logger.Log(string.Format("Start _FiskalPRO_PrintIntervalDate({0}, {1}).", fromText, toText), TerminalMode.Extended, AppName);
                result = PrintIntervalReport(fromText, toText);
                if (result != 0) {
                    string errorText = string.Empty;
                    this.ReadErrorText(result, out errorText);
                    logger.Log(string.Format("Error _FiskalPRO_PrintIntervalDate({0}, {1}): " + result + " - " + errorText + ".", fromText, toText), TerminalMode.LegacyExtended, AppName);
                    return result;
                }
                return 0;
            } catch (Exception ex) {
                logger.Log("Exception IntervalReport(): " + ex.Message, TerminalMode.Custom, AppName);
                return -2;
            }
        }
        /// <summary>
        /// Sends an adjustment to the current item. amount is in thousandths and becomes a currency
        /// value; type 1 sends it as given and type 2 sends it negated. Any other type returns -1
        /// before the device is called. The VAT index becomes a letter through GetVatLetter and is
        /// passed to the three-argument AdjustItem overload.
        /// </summary>
        public int AdjustItem(int adjustmentType, string text, int amount, int vatIndex, string note, string reference) {
            try {
                logger.Log("AdjustItem(" + adjustmentType.ToString() + ", \"" + text + "\", " + amount.ToString() + ", " + vatIndex.ToString() + ", \"" + note + "\", \"" + reference + "\")", TerminalMode.Extended, AppName);

                int result;

                // Multiplying by 1.0 first makes the division floating-point, so 1500 becomes 1.5
                // instead of 1.
                double value = (1.0 * amount) / 1000;
                char vatLetter = this.GetVatLetter(vatIndex);
                switch (adjustmentType) {
                    case 1:
                        logger.Log(string.Format("Start _FiskalPRO_AdjustItem({0}, {1}, {2})", value, text, vatLetter), TerminalMode.Extended, AppName);
                        result = this.AdjustItem(value, text, vatLetter);
                        if (result != 0) {
                            string errorText = string.Empty;
                            this.ReadErrorText(result, out errorText);
                            logger.Log(string.Format("Error _FiskalPRO_AdjustItem({0}, {1}, {2}): " + result + " - " + errorText + ".", value, text, vatLetter), TerminalMode.LegacyExtended, AppName);
                            return result;
                        }
                        break;
                    case 2:
                        // Only the sign is flipped, with no check on the input sign. Example: 1500
                        // with type 2 sends -1.5, while -1500 with type 2 sends 1.5.
                        value = -1.0 * value;
                        logger.Log(string.Format("Start _FiskalPRO_AdjustItem({0}, {1}, {2})", value, text, vatLetter), TerminalMode.Extended, AppName);
                        result = this.AdjustItem(value, text, vatLetter);
                        if (result != 0) {
                            string errorText = string.Empty;
                            this.ReadErrorText(result, out errorText);
                            logger.Log(string.Format("Error _FiskalPRO_AdjustItem({0}, {1}, {2}): " + result + " - " + errorText + ".", value, text, vatLetter), TerminalMode.LegacyExtended, AppName);
                            return result;
                        }
                        break;
                    default:
                        logger.Log("Error AdjustItem(): Incorrect input parameter (p_adjustmentType) !", TerminalMode.LegacyExtended, AppName);
                        return -1;
                }
                return 0;
            } catch (Exception ex) {
                logger.Log("Exception AdjustItem(): " + ex.Message, TerminalMode.Custom, AppName);
                return -2;
            }
        }
        /// <summary>
        /// Connects to the device and checks it is ready for use. After the session opens, each
        /// failed check calls EndSession before returning, so a failed Open leaves no session open.
        /// Success requires status, closure count, daily-closing check and settings all to return
        /// 0.
        /// </summary>
        public int Open(List<string> parameters) {
            try {
                logger.Log("Open()", TerminalMode.Extended, AppName);

                // A failed configuration read is only logged. The connection is still attempted
                // with whatever connection fields are set.
                if (!this.ReadConfiguration(parameters)) {
                    logger.Log(string.Format("Error ConfigurationRead() !", new object[0]), TerminalMode.LegacyExtended, AppName);
                }
                // useLan selects the LAN host. useSerial selects the serial COM port. Otherwise the
                // COM port number is passed for a USB connection. The serial and USB branches make
                // the same call and differ only in the log text.
                if (useLan) {
                    logger.Log(string.Format("Start _FiskalPRO_Open({0}).", host), TerminalMode.Extended, AppName);
                    int openResult;

                    // Only host is passed for LAN; lanPort appears only in the log text.
                    openResult = InitSession(host);
                    if (openResult != 0) {
                        logger.Log(string.Format("Error _FiskalPRO_Open() !", new object[0]), TerminalMode.LegacyExtended, AppName);
                        return openResult;
                    }
                    logger.Log("Komunikácia s fiškálnou tlačiarňou cez LAN otvorená na adrese a porte '" + host + ":" + lanPort + "'.", TerminalMode.Extended, AppName);
                } else if (useSerial) {
                    logger.Log(string.Format("Start _FiskalPRO_Open({0}).", comPort), TerminalMode.Extended, AppName);
                    int openResult;
                    openResult = InitSession(comPort.ToString());
                    if (openResult != 0) {
                        logger.Log(string.Format("Error _FiskalPRO_Open() !", new object[0]), TerminalMode.LegacyExtended, AppName);
                        return openResult;
                    }
                    logger.Log(string.Concat("Komunikácia s fiškálnou tlačiarňou cez RS232 otvorená na porte 'COM", comPort, ":", baudRate, "'."), TerminalMode.Extended, AppName);
                } else {
                    logger.Log(string.Format("Start _FiskalPRO_Open({0}).", comPort), TerminalMode.Extended, AppName);
                    int openResult;
                    openResult = InitSession(comPort.ToString());
                    if (openResult != 0) {
                        logger.Log(string.Format("Error _FiskalPRO_Open() !", new object[0]), TerminalMode.LegacyExtended, AppName);
                        return openResult;
                    }
                    logger.Log(string.Concat(new object[] { "Komunikácia s fiškálnou tlačiarňou cez USB otvorená na porte 'COM", comPort, "'." }), TerminalMode.Extended, AppName);
                }
                string modeText = string.Empty;
                int result;

                // The mode query only feeds the log below. Its result code is replaced by
                // ReadStatus's result before anything checks it.
                result = GetModeInfo(out modeText);
                // The match is exact and case-sensitive. The label is appended to the raw mode
                // text, so the log shows both.
                switch (modeText) {
                    case "ECR":
                        modeText += " - ECR mód.";
                        break;
                    case "FP":
                        modeText += " - mód fiškálnej tlačiarne.";
                        break;
                    case "PT":
                        modeText += " - mód platobného terminálu.";
                        break;
                    default:
                        modeText += " - neznámy mód terminálu !";
                        break;
                }
                logger.Log("Mód terminálu : " + modeText, TerminalMode.Extended, AppName);

                // ReadStatus also refreshes fiscalState, and any nonzero result, including -1 for
                // an unknown state, aborts the connection.
                result = this.ReadStatus();
                if (result != 0) {
                    logger.Log("Start _FiskalPRO_Close()", TerminalMode.Extended, AppName);
                    EndSession();
                    return result;
                }
                logger.Log("Mód terminálu : " + (isFiscalized ? "" : "nie ") + "je v tréningovom móde.", TerminalMode.Extended, AppName);
                int closureCount;

                result = this.GetClosureCount(out closureCount);
                if (result != 0) {
                    logger.Log("Start _FiskalPRO_Close()", TerminalMode.Extended, AppName);
                    EndSession();
                    return result;
                }
                // A negative count counts as a bad read even though the call returned 0, and it
                // aborts with -1.
                if (closureCount < 0) {
                    logger.Log("Error: Nesprávne vyčítaný počet denných uzávierok z fiškálnej tlačiarne !", TerminalMode.LegacyExtended, AppName);
                    logger.Log("Start _FiskalPRO_Close()", TerminalMode.Extended, AppName);
                    EndSession();
                    return -1;
                }
                logger.Log(string.Concat(new object[] { "Počet denných uzávierok vo fiškálnej tlačiarni je : ", closureCount, "." }), TerminalMode.Extended, AppName);
                bool closureDue;

                // This call also sets the dailyBalanceRequired field from the device's closure
                // flag.
                result = this.GetDailyBalanceRequired(out closureDue);
                if (result != 0) {
                    logger.Log("Start _FiskalPRO_Close()", TerminalMode.Extended, AppName);
                    EndSession();
                    return result;
                }
                // A due closing only produces a warning. The connection still succeeds, so callers
                // that must block sales have to check GetDailyBalanceRequired or dailyBalanceRequired.
                if (closureDue) {
                    logger.Log("Upozornenie: Je potrebné vykonať dennú fiškálnu uzávierku.", TerminalMode.Legacy, AppName);
                }
                result = this.ReadSettings();
                if (result != 0) {
                    logger.Log("Start _FiskalPRO_Close()", TerminalMode.Extended, AppName);
                    EndSession();
                    return result;
                }
                // With receiptType at 0, EndFiscalReceipt and Payment make no document-ending or
                // payment calls until a document type is set.
                receiptType = 0;
                return 0;
            } catch (Exception ex) {
                logger.Log("Exception Open(): " + ex.Message, TerminalMode.Custom, AppName);
                return -2;
            }
        }
        /// <summary>
        /// The drawer number goes unchanged to OpenDrawer2, and a nonzero result is logged with its
        /// description and returned.
        /// </summary>
        public int OpenDrawer(int drawerNumber) {
            try {
                logger.Log("OpenDrawer(" + drawerNumber.ToString() + ")", TerminalMode.Extended, AppName);
                logger.Log(string.Format("Start _FiskalPRO_OpenDrawer({0}).", drawerNumber), TerminalMode.Extended, AppName);
                int result;

                result = this.OpenDrawer2(drawerNumber);
                if (result != 0) {
                    string errorText = string.Empty;
                    this.ReadErrorText(result, out errorText);
                    logger.Log(string.Format("Error _FiskalPRO_OpenDrawer({0}): " + result + " - " + errorText + ".", drawerNumber), TerminalMode.LegacyExtended, AppName);
                    return result;
                }
                return 0;
            } catch (Exception ex) {
                logger.Log("Exception OpenDrawer(): " + ex.Message, TerminalMode.Custom, AppName);
                return -2;
            }
        }
        /// <summary>
        /// Sends the document total once and then each payment. For receipt types 1 and 2 it uses
        /// SaleTotal and SalePayment; for type 3 it uses InvoiceTotal and InvoicePayment; any other
        /// type does nothing and returns 0. Example: a total of 12500 paid as 10000 then 2500 sends
        /// total 12.5 with payment 10.0 on the first call and only payment 2.5 on the second. rate
        /// stays 1.0, and extra1 and extra2 are only logged.
        /// </summary>
        public int Payment(int totalAmount, int paymentAmount, int paymentNumber, string paymentName, string extra1, string extra2) {
            double rate = 1.0;
            try {
                logger.Log("PaymentNum(" + totalAmount.ToString() + ", " + paymentAmount.ToString() + ", " + paymentNumber.ToString() + ", \"" + paymentName + "\", \"" + extra1 + "\", \"" + extra2 + "\")", TerminalMode.Extended, AppName);
                if (receiptType == 1 || receiptType == 2) {
                    // isWaiting stays true after the first payment. Later payments on the same
                    // document skip the total, and this method never resets the flag.
                    if (!isWaiting) {
                        logger.Log(string.Format("Start _FiskalPRO_SaleTotal({0}).", totalAmount / 1000.0), TerminalMode.Extended, AppName);
                        int totalResult;

                        totalResult = this.SaleTotal(totalAmount / 1000.0);
                        if (totalResult != 0) {
                            string errorText = string.Empty;
                            this.ReadErrorText(totalResult, out errorText);
                            logger.Log(string.Format("Error _FiskalPRO_SaleTotal({0}): " + totalResult + " - " + errorText + ".", totalAmount / 1000.0), TerminalMode.LegacyExtended, AppName);
                            return totalResult;
                        }
                    }
                    // The flag is set before the payment call, so a failed payment keeps it. A
                    // retry then skips the total and sends only the payment.
                    isWaiting = true;
                    logger.Log(string.Format("Start _FiskalPRO_SalePayment({0}, {1}, {2}, {3}, {4}).", new object[]
                    {
                        paymentNumber,
                        totalAmount / 1000.0,
                        (double)paymentAmount / 1000.0,
                        rate,
                        paymentName
                    }), TerminalMode.Extended, AppName);
                    int result;

                    result = this.SalePayment(paymentNumber, totalAmount / 1000.0, (double)paymentAmount / 1000.0, rate, paymentName);
                    if (result != 0) {
                        string errorText = string.Empty;
                        this.ReadErrorText(result, out errorText);
                        logger.Log(string.Format("Error _FiskalPRO_SalePayment({0}, {1}, {2}, {3}, {4}): " + result + " - " + errorText + ".", new object[]
                        {
                            paymentNumber,
                            totalAmount / 1000.0,
                            (double)paymentAmount / 1000.0,
                            rate,
                            paymentName
                        }), TerminalMode.LegacyExtended, AppName);
                        return result;
                    }
                }
                // receiptType cannot be both 1 or 2 and 3, so at most one of the two blocks runs
                // per call.
                if (receiptType == 3) {
                    if (!isWaiting) {
                        logger.Log(string.Format("Start _FiskalPRO_InvoiceTotal({0}).", totalAmount / 1000.0), TerminalMode.Extended, AppName);
                        int totalResult;

                        totalResult = InvoiceTotal(totalAmount / 1000.0);
                        if (totalResult != 0) {
                            string errorText = string.Empty;
                            this.ReadErrorText(totalResult, out errorText);
                            logger.Log(string.Format("Error _FiskalPRO_InvoiceTotal({0}): " + totalResult + " - " + errorText + ".", totalAmount / 1000.0), TerminalMode.LegacyExtended, AppName);
                            return totalResult;
                        }
                    }
                    isWaiting = true;
                    logger.Log(string.Format("Start _FiskalPRO_InvoicePayment({0}, {1}, {2}, {3}).", new object[]
                    {
                        paymentName,
                        (double)paymentAmount / 1000.0,
                        paymentNumber,
                        (totalAmount < 0) ? 1 : 0
                    }), TerminalMode.Extended, AppName);
                    int result;

                    // The last argument is 1 when the total is negative and 0 otherwise; the
                    // payment amount is passed with the sign it arrived with.
                    result = this.InvoicePayment(paymentName, (double)paymentAmount / 1000.0, paymentNumber, (totalAmount < 0) ? 1 : 0);
                    if (result != 0) {
                        string errorText = string.Empty;
                        this.ReadErrorText(result, out errorText);
                        logger.Log(string.Format("Error _FiskalPRO_InvoicePayment({0}, {1}, {2}, {3}): " + result + " - " + errorText + ".", new object[]
                        {
                            paymentName,
                            (double)paymentAmount / 1000.0,
                            paymentNumber,
                            (totalAmount < 0) ? 1 : 0
                        }), TerminalMode.LegacyExtended, AppName);
                        return result;
                    }
                }
                return 0;
            } catch (Exception ex) {
                logger.Log("Exception PaymentNum(): " + ex.Message, TerminalMode.Custom, AppName);
                return -2;
            }
        }
        /// <summary>
        /// "LAST" reprints the latest document and ignores documentNumber and documentKind. "OTHER"
        /// passes the number as a decimal string together with documentKind. Matching is exact and
        /// case-sensitive, and any other value returns -1 without a device call.
        /// </summary>
        public int PrintCopy(string copyType, int documentNumber, int documentKind) {
            try {
                logger.Log("PrintCopyFiscalReceipt(\"" + copyType + "\", " + documentNumber.ToString() + ", " + documentKind.ToString() + ")", TerminalMode.Extended, AppName);
                switch (copyType) {
                    case "LAST":
                        logger.Log(string.Format("Start _FiskalPRO_PrintCopy().", new object[0]), TerminalMode.Extended, AppName);
                        int copyResult;

                        copyResult = _FiskalPRO_PrintCopy();
                        if (copyResult != 0) {
                            string errorText = string.Empty;
                            this.ReadErrorText(copyResult, out errorText);
                            logger.Log(string.Format("Error _FiskalPRO_PrintCopy(): " + copyResult + " - " + errorText + ".", new object[0]), TerminalMode.LegacyExtended, AppName);
                            return copyResult;
                        }
                        break;
                    case "OTHER":
                        logger.Log(string.Format("Start _FiskalPRO_PrintDocumentCopy({0}, {1}).", documentNumber.ToString(), documentKind.ToString()), TerminalMode.Extended, AppName);
                        int documentResult;
                        documentResult = this.PrintDocumentCopy(documentNumber.ToString(), documentKind);
                        if (documentResult != 0) {
                            string errorText = string.Empty;
                            this.ReadErrorText(documentResult, out errorText);
                            logger.Log(string.Format("Error _FiskalPRO_PrintDocumentCopy({0}, {1}): " + documentResult + " - " + errorText + ".", documentNumber.ToString(), documentKind.ToString()), TerminalMode.LegacyExtended, AppName);
                            return documentResult;
                        }
                        break;
                    default:
                        logger.Log("Error PrintCopyFiscalReceipt(): Incorrect input parameter (p_typeCopy) !", TerminalMode.LegacyExtended, AppName);
                        return -1;
                }
                return 0;
            } catch (Exception ex) {
                logger.Log("Exception PrintCopyFiscalReceipt(): " + ex.Message, TerminalMode.Custom, AppName);
                return -2;
            }
        }
        /// <summary>
        /// Returns the stored deviceNumber without asking the device. RunSpecialFeature's
        /// GetCountDailyReport queries the device instead.
        /// </summary>
        public int GetCountDailyReport() {
            return deviceNumber;
        }
        /// <summary>
        /// Only stores the number; the device is not told.
        /// </summary>
        public void SetCountDailyReport(int number) {
            deviceNumber = number;
        }
        /// <summary>
        /// The device clock; DateTime.MinValue when it cannot be read.
        /// </summary>
        public DateTime GetDeviceTime() {
            DateTime dateTime;
            GetDateTime2(out dateTime);
            return dateTime;
        }
        /// <summary>
        /// dateType is only logged; the same GetDateTime2 call runs for every value, and its result
        /// code is returned.
        /// </summary>
        public int ReadDateTime(byte dateType, out DateTime dateTime) {
            logger.Log("GetDateTime(" + dateType.ToString() + ")", TerminalMode.Extended, AppName);
            return GetDateTime2(out dateTime);
        }
        /// <summary>
        /// Unlike most members here, this one has no try/catch, so an exception from ResetPrinter
        /// reaches the caller.
        /// </summary>
        public int ResetDevice() {
            logger.Log("ResetPrinter()", TerminalMode.Extended, AppName);
            return ResetPrinter();
        }
        /// <summary>
        /// The device prints its own header and footer lines.
        /// </summary>
        public int PrintHeaderLines() {
            logger.Log("PrintHeader()", TerminalMode.Extended, AppName);
            return 0;
        }
        /// <summary>
        /// No device call is made; the call is logged and success is returned.
        /// </summary>
        public int PrintFooterLines() {
            logger.Log("PrintFooter()", TerminalMode.Extended, AppName);
            return 0;
        }
        /// <summary>
        /// The message type is not sent; every message is one text line.
        /// </summary>
        public int PrintRecMessage(int messageType, string message) {
            logger.Log("PrintRecMessage(" + messageType.ToString() + ", \"" + message + "\")", TerminalMode.Extended, AppName);
            return PrintText(message);
        }
        /// <summary>
        /// Sends the text through the same PrintText call as PrintRecMessage and returns its code.
        /// </summary>
        public int PrintNormal(string text) {
            logger.Log("PrintNormal(\"" + text + "\")", TerminalMode.Extended, AppName);
            return PrintText(text);
        }
        /// <summary>
        /// The amount of a cash-in or cash-out, in currency units, is the document's total.
        /// </summary>
        public int PrintRecCash(decimal amount, int paymentType, string text) {
            logger.Log("PrintRecCash(" + amount.ToString() + ", " + paymentType.ToString() + ", \"" + text + "\")", TerminalMode.Extended, AppName);
            // paymentType and text are only logged. Unlike the int-based members, amount is not
            // divided by 1000 here.
            return SaleTotal((double)amount);
        }
        /// <summary>
        /// Only amount and text reach the device, as a document-level adjustment. adjustmentType
        /// and the five optional values are only logged or ignored, and amount keeps its sign.
        /// </summary>
        public int AdjustTotal(FiscalBatchProcessing.enmAdjustmentType adjustmentType, decimal amount, string text, decimal? value1 = null, decimal? value2 = null, decimal? value3 = null, decimal? value4 = null, decimal? value5 = null) {
            logger.Log("AdjustTotal(" + adjustmentType.ToString() + ", " + amount.ToString() + ", " + text + ")", TerminalMode.Extended, AppName);
            return AdjustDocument((double)amount, text);
        }
        /// <summary>
        /// One receipt line. Price, quantity and unit price arrive in thousandths.
        /// </summary>
        public int SaleItem(int type, string itemName, int priceValue, int quantityValue, int vatIndex, int unitPriceValue, string unitName, string text1, string text2, string itemType = "", string reference = "") {
            try {
                logger.Log("SaleItem(" + type.ToString() + ", \"" + itemName + "\", " + priceValue.ToString() + ", " + quantityValue.ToString() + ", " + vatIndex.ToString() + ", " + unitPriceValue.ToString() + ", \"" + unitName + "\", \"" + itemType + "\", \"" + reference + "\")", TerminalMode.Extended, AppName);
                // Each thousandths value is divided by 1000.0 on its own: 2500, 2000 and 1250
                // become 2.5, 2.0 and 1.25. Nothing here checks that price equals quantity times
                // unit price. type, text1 and text2 are not sent.
                return AddSaleItem(itemName, priceValue / 1000.0, GetVatLetter(vatIndex), quantityValue / 1000.0, unitPriceValue / 1000.0, unitName, itemType, reference);
            } catch (Exception ex) {
                logger.Log("Exception SaleItem(): " + ex.Message, TerminalMode.Custom, AppName);
                return -2;
            }
        }
        /// <summary>
        /// The closure and receipt counts, the count of unsent receipts and the sending of them.
        /// Other features return -2.
        /// </summary>
        public int RunSpecialFeature(FiscalBatchProcessing.enmSpecialFeature feature, string parameter, out string result) {
            result = string.Empty;
            logger.Log("SpecialFeature(" + feature.ToString() + ", \"" + parameter + "\")", TerminalMode.Extended, AppName);
            int count = 0, state, ret;
            long number;
            string id, time;
            switch (feature) {
                case FiscalBatchProcessing.enmSpecialFeature.GetCountDailyReport:
                    ret = GetClosureCount(out count);
                    break;
                case FiscalBatchProcessing.enmSpecialFeature.GetCountReceipt:
                    // The two string out values are not used here; only the document number feeds
                    // count.
                    ret = GetDocumentInfo(out number, out id, out time);
                    // The long document number is narrowed to int for the text result.
                    count = (int)number;
                    break;
                case FiscalBatchProcessing.enmSpecialFeature.GetUnsentStatus:
                    // count receives GetState's second out value, and the first one is discarded.
                    ret = GetState(out state, out count);
                    break;
                case FiscalBatchProcessing.enmSpecialFeature.SendAllUnsent:
                    // The SendData code is returned directly, and result stays empty even on
                    // success.
                    return SendData();
                default:
                    return -2;
            }
            if (ret == 0)
                result = count.ToString();
            return ret;
        }
    }
}
