using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace FiscalPrinter
{
    internal partial class EcrDriver : FiscalDeviceAdapter.IFiscalDevice
    {
        /// <summary>
        /// Native call results are tested against this value. Whether zero means success or refusal
        /// depends on the call, as the summaries on the imports below state.
        /// </summary>
        const        int    ERR_OK       =      0;
        const        int    ERR_CANCEL   =     -1;
        const        int    ERR_EREPEAT  =     -2;
        const        int    ENM_NONE   =      0;
        const        int    ENM_FIRST  =      1;
        const        int    ENM_NEXT   =      2;
        const        int    ENM_FIRSTN =      3;
        /// <summary>
        /// Errors returned by this class are ERR_EINIT minus a code. For example, ERR_EINIT -
        /// ERR_ENOIMPLEMENTED gives -29104, so these results never collide with positive device
        /// error codes.
        /// </summary>
        const        int    ERR_EINIT          = -20000;
        const        int    ERR_CALLFUNC       =      9000;
        const        int    ERR_ESET           =      9101;
        const        int    ERR_ENOIMPLEMENTED =      9104;
        const        int    ERR_ENOSUPPORT     =      9105;
        
        const int PROTOCOL_SK = 20;

        private const string _ASPECS      = "Euro";

        // Pokladnica
        private Logger           m_oManager        = default(Logger);
        private int               m_iDeviceNumber      = 0;
        private DateTime          m_datDateTime        = default(DateTime);

        private string            m_sSerialNo;
        private string            m_sBuild;
        private string            m_sChecksum;
        private int         m_iConfigCashRegisterType;
        private string            m_sConfigCashRegisterType;
        private         int           CashRegisterSetting      = 0;
        private int           SubfunctionSetting    = 0;
        private int               m_iConfigPort        = 0;
        private int               m_iConfigBaud           = 0;
        private int               m_iOnlineMode           = 0;
        private int             m_iPrintedCount          = 0;
        /// <summary>
        /// Holds the TAX_Max value read in Open. TaxMax returns it, and TaxesRead uses it as
        /// the Id of the auxiliary-code tax row.
        /// </summary>
        private int       m_country_code;

        public int GetCountDailyReport()
        {
            return m_iDeviceNumber;
        }

        public void SetCountDailyReport(int iNumber)
        {
            m_iDeviceNumber = iNumber;
        }

        /// <summary>
        /// Returns zero until Open has read TAX_Max from the device.
        /// </summary>
        public int TaxMax()
        {
            return m_country_code;
        }

        public List<TaxRate> taxRates = new List<TaxRate>();

        /// <summary>
        /// Defaults are fiscal mode on and language 1051. ReadConfigurationValues may overwrite
        /// both when Open runs.
        /// </summary>
        public EcrDriver(Logger oManger, string sConfigCR)
        {
            m_oManager = oManger;
            m_sConfigCashRegisterType = sConfigCR;

            //nastavenie fiskálnej tlačiarne
            CashRegisterSetting = 1;

            //jazyk k. tlačiarne
            SubfunctionSetting = 1051;
        }    

        /// <summary>
        /// Reads the configuration, pushes it into the native library and opens the device. It then
        /// reads firmware, tax rates, the fiscal counters and the serial number, and closes the
        /// line again. Returns ERR_OK, ERR_EREPEAT when the device reports a cancel, a positive
        /// device error code, or ERR_EINIT minus a code.
        /// </summary>
        public int Open(List<string> sConfigText)
        {
            int iErr;
            StringBuilder vVariable = new StringBuilder(2048);

            // A failed configuration read is only logged. The ConfigSet calls below still run with
            // the defaults or with whatever values were parsed before the failing line.
            if (!ReadConfigurationValues(sConfigText))
            {
                m_oManager.Log(_ASPECS, string.Format("ConfigurationRead() Error: Chyba v konfiguračnom súbore !"));
            }
           
            #region nastav hodnoty
            // konfigurácia pokladnice
            m_oManager.Log(_ASPECS, string.Format("_ECR_ConfigSet(Fiscal, '" + CashRegisterSetting.ToString() + "')"));
            // All ConfigSet calls must come before Connect, because the native library opens the
            // line with the values set here.
            _ECR_ConfigSet("FISCAL", CashRegisterSetting.ToString());

            m_oManager.Log(_ASPECS, string.Format("_ECR_ConfigSet(Language, '" + SubfunctionSetting.ToString() + "')"));
            _ECR_ConfigSet("Language", SubfunctionSetting.ToString());

            m_oManager.Log(_ASPECS, string.Format("_ECR_ConfigSet(Protocol, '20')"));
            _ECR_ConfigSet("Protocol", "20");

            m_oManager.Log(_ASPECS, string.Format("_ECR_ConfigSet(Print_Report, '1')"));
            _ECR_ConfigSet("Print_Report", "1");

            m_oManager.Log(_ASPECS, string.Format("_ECR_ConfigSet(Separator, '.')"));
            _ECR_ConfigSet("Separator", ".");

            m_oManager.Log(_ASPECS, string.Format("_ECR_ConfigSet(Decimal, ',')"));
            _ECR_ConfigSet("Decimal", ",");

            m_oManager.Log(_ASPECS, string.Format("_ECR_ConfigSet(ECR_Number, '1')"));
            _ECR_ConfigSet("ECR_Number", "1");

            // Looks up the type name at the index given by CashRegisterType and sends that name as
            // ECR_Type. The same StringBuilder is reused for every later read.
            _ECR_TypeGet(m_iConfigCashRegisterType, vVariable, vVariable.Capacity);
            m_sConfigCashRegisterType = vVariable.ToString();
            m_oManager.Log(_ASPECS, string.Format("_ECR_ConfigSet(ECR_Type, '" + m_sConfigCashRegisterType + "')"));
            _ECR_ConfigSet("ECR_Type", m_sConfigCashRegisterType);

            // konfigurácia portu
            m_oManager.Log(_ASPECS, string.Format("_ECR_ConfigSet(COM_Port, 'COM" + m_iConfigPort.ToString() + "')"));
            _ECR_ConfigSet("COM_Port", "COM" + m_iConfigPort.ToString());
            m_oManager.Log(_ASPECS, string.Format("_ECR_ConfigSet(COM_Baud, '" + m_iConfigBaud.ToString() + "')"));
            _ECR_ConfigSet("COM_Baud", m_iConfigBaud.ToString());
            #endregion

            m_sBuild = string.Empty;
            m_sChecksum = string.Empty;

            // Connect returns ERR_OK even when the device reports a non-positive error code other
            // than ERR_CANCEL. Only ERR_EREPEAT or a positive code count as failure here.
            iErr = Connect(sConfigText);  
            
            if (iErr != ERR_OK)
            {
                // chyba komunikácie
                iErr = _ECR_ErrorCode();
                m_oManager.Log(_ASPECS, string.Format("_ECR_ErrorCode() = " + iErr));
                if (iErr == ERR_CANCEL)
                {
                    return ERR_EREPEAT;
                }

                // A zero or negative code other than ERR_CANCEL falls through to the final ERR_OK.
                if (iErr > ERR_OK)
                {
                    return iErr;
                }
            }
            else
            {
                // overenie stavu pokladnice (mala by vypisat listok)
                // -----------------------------------
                m_oManager.Log(_ASPECS, string.Format("_ECR_ActionCorrect(" + m_iConfigCashRegisterType.ToString() 
                                              + ", \"INFO\")"));
                // ActionCorrect returns 1 when the type supports the action and 0 when it does
                // not, so ERR_OK here means unsupported.
                iErr = _ECR_ActionCorrect(m_iConfigCashRegisterType.ToString(), "INFO");
                if (iErr == ERR_OK)
                {
                    m_oManager.Log(_ASPECS, string.Format("_ECR_ActionCorrect(" + m_iConfigCashRegisterType.ToString() 
                                                    + ", \"INFO\") chyba: Akcia v pokladnici nie je implementovaná !"));
                    return ERR_EINIT - ERR_ENOIMPLEMENTED;
                }

                // prikaz
                // -----------------------------------
                m_oManager.Log(_ASPECS, string.Format("_ECR_Action(\"INFO\")"));
                // Action returns 0 when the action was not carried out. The error code then
                // decides between retry, failure and continuing.
                iErr = _ECR_Action("INFO");
                if (iErr == ERR_OK)
                {
                    // chyba komunikácie
                    iErr = _ECR_ErrorCode();
                    m_oManager.Log(_ASPECS, string.Format("_ECR_ErrorCode() = " + iErr));
                    if (iErr == ERR_CANCEL)
                    {
                        return ERR_EREPEAT;
                    }

                    if (iErr > ERR_OK)
                    {
                        return iErr;
                    }
                }
                                
                // verzia softwéru a SK protokol
                // -----------------------------
                _ECR_HeadRemoveAll();

                // The header names fix the field order. DataGet indices 0, 1 and 2 below depend on
                // it.
                _ECR_HeadAdd("ECR_Firmware;Communication_Protocol;TAX_Max");
                m_oManager.Log(_ASPECS, string.Format("_ECR_Receive(\"ECR_Firmware\"; \"Communication_Protocol\"; \"TAX_Max\")"));
                iErr = _ECR_Receive();
                if (iErr == ERR_OK)
                {
                    iErr = _ECR_ErrorCode();
                    m_oManager.Log(_ASPECS, string.Format("_ECR_ErrorCode() = " + iErr));
                    if (iErr == ERR_CANCEL)
                    {
                        return ERR_EREPEAT;
                    }

                    if (iErr > ERR_OK)
                    {
                        return iErr;
                    }
                }

                _ECR_DataGet(0, vVariable, vVariable.Capacity);
                // Decimal commas are turned into dots so the stored build and checksum strings use
                // one separator.
                m_sBuild = vVariable.ToString().Replace(",",".");
                _ECR_DataGet(1, vVariable, vVariable.Capacity);
                m_sChecksum = vVariable.ToString().Replace(",", ".");
                _ECR_DataGet(2, vVariable, vVariable.Capacity);
                int value = 0;
                // An unparsable TAX_Max aborts with ERR_CANCEL. In that case TaxesRead,
                // FiscalInfoRead, FMHeaderRead and Close are not reached.
                if (!int.TryParse(vVariable.ToString().Replace(",", "."), out value))
                {
                    return ERR_CANCEL;
                }
                // This must be set before TaxesRead, whose fallback table uses it as a tax Id.
                m_country_code = value;

                // zdanenia
                iErr = TaxesRead();
                if (iErr == ERR_EREPEAT || iErr > ERR_OK)
                {
                    Close();
                    return iErr;
                }

                // čísla uzávierky a dokladu
                iErr = FiscalInfoRead();
                if (iErr == ERR_EREPEAT || iErr > ERR_OK)
                {
                    Close();
                    return iErr;
                }

                // výrobné číslo pokladnice
                iErr = FMHeaderRead();
                if (iErr == ERR_EREPEAT || iErr > ERR_OK)
                {
                    Close();
                    return iErr;
                }

                // Zatvorenie pokladnice
                iErr = Close();
            }
            return ERR_OK;
        }



        /// <summary>
        /// Opens communication using the type code from the configuration. The results of
        /// OpenCorrect and Open are resolved by ResolveResult.
        /// </summary>
        private int Connect(List<string> sConfigText)
        {
            int iErr;
         
            // overenie pripojeného typu pokladnice
            // -----------------------------------
            m_oManager.Log(_ASPECS, string.Format("_ECR_OpenCorrect(" + m_iConfigCashRegisterType.ToString()
                                          + ", \"COM\")"));
            iErr = ResolveResult(_ECR_OpenCorrect(m_iConfigCashRegisterType.ToString(), "COM"));
            if (iErr != ERR_OK) return iErr;

            // nutné z hľadiska zapojenia USB 
            m_oManager.Log(_ASPECS, string.Format("_ECR_Close()"));
            // The close before opening is needed for the USB connection. Its result is
            // deliberately left unchecked.
            iErr = _ECR_Close();

            // otvorenie komunikácie s pokladnicou
            // ----------------------------------
            m_oManager.Log(_ASPECS, string.Format("_ECR_Open()"));
            return ResolveResult(_ECR_Open());
        }

        /// <summary>
        /// Closes the line; its result is resolved by ResolveResult, as in Connect.
        /// </summary>
        public int Close()
        {
            // uzatvorenie komunikácie s pokladnicou
            // ------------------------------------
            m_oManager.Log(_ASPECS, string.Format("_ECR_Close()"));
            return ResolveResult(_ECR_Close());
        }

        /// <summary>
        /// This device reports no print flag, so bOkPrint is always false.
        /// </summary>
        public int GetDailyBalanceRequired(out bool bOkPrint)
        {
            bOkPrint = false;
            return ERR_OK;
        }

        /// <summary>
        /// Maps receipt payment names to device payment indices: cash 0, cheque 1, card 2. Any
        /// other name, including null, gives 20.
        /// </summary>
        public int MapPaymentType(string sPaymentName)
        {
            switch (sPaymentName)
            {
                case "V HOTOVOSTI":
                    return 0;
                case "ŠEK":
                    return 1;
                case "PL.KARTA":
                    return 2;
                default:
                    return 20;
            }
        }

        #region Online režim
        /// <summary>
        /// The mode is set before the support checks, so it stays 1 even when the session is
        /// refused. SaleItem reads this mode to choose the record layout.
        /// </summary>
        public int BeginSaleReceipt(string sParameter)
        {
            m_iOnlineMode = 1;
            m_oManager.Log(_ASPECS, string.Format("_ECR_ActionCorrect(" + m_iConfigCashRegisterType.ToString() + ", \"Online\")"));
            if (_ECR_ActionCorrect(m_iConfigCashRegisterType.ToString(), "Online") == ERR_OK)
            {
                m_oManager.Log(_ASPECS, string.Format("_ECR_ActionCorrect(" + m_iConfigCashRegisterType.ToString() + ", \"Online\") chyba: Akcia v pokladnici nie je implementovaná !"));
                // -20000 - 9104 = -29104 means the action is not implemented for this register
                // type. -29105 below means the device did not perform it.
                return ERR_EINIT - ERR_ENOIMPLEMENTED;
            }

            m_oManager.Log(_ASPECS, string.Format("_ECR_Action(\"Online\")"));
            if (_ECR_Action("Online") == ERR_OK)
            {
                m_oManager.Log(_ASPECS, string.Format("_ECR_Action(\"Online\") chyba: Akcia v pokladnici nie je podporovaná !"));
                return ERR_EINIT - ERR_ENOSUPPORT;
            }
            return ERR_OK;
        }

        public int BeginReturn(string sParameter)
        {
            return BeginSaleReceipt(sParameter);
        }

        /// <summary>
        /// Uses the same "Online" action as BeginSaleReceipt. Only m_iOnlineMode differs: 3
        /// switches SaleItem to its closing record layout.
        /// </summary>
        public int BeginSimpleInvoice(string sParameter)
        {
            m_iOnlineMode = 3;
            m_oManager.Log(_ASPECS, string.Format("_ECR_ActionCorrect(" + m_iConfigCashRegisterType.ToString() + ", \"Online\")"));
            if (_ECR_ActionCorrect(m_iConfigCashRegisterType.ToString(), "Online") == ERR_OK)
            {
                m_oManager.Log(_ASPECS, string.Format("_ECR_ActionCorrect(" + m_iConfigCashRegisterType.ToString() + ", \"Online\") chyba: Akcia v pokladnici nie je implementovaná !"));
                return ERR_EINIT - ERR_ENOIMPLEMENTED;
            }

            m_oManager.Log(_ASPECS, string.Format("_ECR_Action(\"Online\")"));
            if (_ECR_Action("Online") == ERR_OK)
            {
                m_oManager.Log(_ASPECS, string.Format("_ECR_Action(\"Online\") chyba: Akcia v pokladnici nie je podporovaná !"));
                return ERR_EINIT - ERR_ENOSUPPORT;
            }
            return ERR_OK;
        }

        /// <summary>
        /// Only iType 1 and 3 are sent; any other value returns ERR_CANCEL without contacting the
        /// device. Values must be added in the same order as the header names, because the library
        /// matches data to headers by position.
        /// </summary>
        public int SaleItem(int iType, string sName, int iPrice, int iQuantity, int iTaxId, int iTotalPrice,
                                 string sExtra1, string sExtra2, string sExtra3, string sExtra4, string sExtra5)
        {
            string sLog = string.Empty;

            switch (iType)
            {
                case 1:
                case 3:
                    // In mode 1 an item record is sent: type 1 maps to record type 1 and type 3 to
                    // record type 2. The price sent is iTotalPrice and the quantity is iQuantity.
                    if (m_iOnlineMode == 1)
                    {
                        _ECR_HeadRemoveAll();
                        _ECR_HeadAdd("Type;PLU_id;Name;Price;Number;TAX_id");
                        if (iType == 1)
                        {
                            _ECR_DataAdd("1");
                            sLog += "Type = 1; ";
                        }
                        if (iType == 3)
                        {
                            _ECR_DataAdd("2");
                            sLog += "Type = 2; ";
                        }
                        _ECR_DataAdd("0");
                        sLog += "PLU_id = 0; ";

                        _ECR_DataAdd(sName);
                        sLog = sLog + "Name = \"" + sName + "\"; ";

                        // Amounts arrive in thousandths, so 12345 becomes 12.345. The culture's
                        // decimal comma is replaced because the device expects a dot.
                        string sTotalPrice = (iTotalPrice / 1000d).ToString().Replace(',', '.');
                        _ECR_DataAdd(sTotalPrice);
                        sLog = sLog + "Price = " + sTotalPrice + "; ";

                        string sQuantity = (iQuantity / 1000d).ToString().Replace(',', '.');
                        _ECR_DataAdd(sQuantity);
                        sLog = sLog + "Number = " + sQuantity + "; ";

                        _ECR_DataAdd(iTaxId.ToString());
                        sLog = sLog + "TAX_id = " + iTaxId.ToString();
                    }
                    else if (m_iOnlineMode == 3)
                    {
                        _ECR_HeadRemoveAll();
                        _ECR_HeadAdd("Type;PLU_id;Price;Name");
                        _ECR_DataAdd("14");
                        sLog += "Type = 14; ";
                        if (iType == 1)
                        {
                            _ECR_DataAdd("0");
                            sLog += "PLU_id = 0; ";
                        }
                        if (iType == 3)
                        {
                            _ECR_DataAdd("1");
                            sLog += "PLU_id = 1; ";
                        }

                        string sPrice = (iPrice / 1000d).ToString().Replace(',', '.');
                        _ECR_DataAdd(sPrice);
                        sLog = sLog + "Price = " + sPrice + "; ";

                        _ECR_DataAdd(sName);
                        sLog = sLog + "Name = \"" + sName + "\"";
                    }

                    return SendRecord(sLog);
            }
            return ERR_CANCEL;
        }

        /// <summary>
        /// Sends record type 7 with quantity in thousandths. Only iType 1 or 2 adds a PLU_id; any
        /// other value leaves one value fewer than headers. Unit, tax and price are fixed at 0, 1
        /// and 0.
        /// </summary>
        public int AdjustItem(int iType, string sName, int iQuantity, int iValue, string sText1, string sText2)
        {
            string sLog = string.Empty;

            _ECR_HeadRemoveAll();
            _ECR_HeadAdd("Type;PLU_id;Unit_id;TAX_id;Price;Number");
            _ECR_DataAdd("7");
            sLog += "Type = 7; ";
            if (iType == 1)
            {
                _ECR_DataAdd("1");
                sLog += "PLU_id = 1; ";
            }
            if (iType == 2)
            {
                _ECR_DataAdd("0");
                sLog += "PLU_id = 0; ";
            }
            _ECR_DataAdd("0");
            sLog += "Unit_id = 0; ";
            _ECR_DataAdd("1");
            sLog += "TAX_id = 1; ";
            _ECR_DataAdd("0");
            sLog += "Price = 0; ";

            string sQuantity = (iQuantity / 1000d).ToString().Replace(',', '.');
            _ECR_DataAdd(sQuantity);
            sLog = sLog + "Number = " + sQuantity;

            return SendRecord(sLog);
        }

        /// <summary>
        /// Sends a department record (type 5) with tax Id 0. A negative price is sent as 0 rather
        /// than as a negative amount.
        /// </summary>
        public int Payment(int iIndex, int iPrice, int iDepartmentId, string sName, string sText1, string sText2)
        {
            string sLog = string.Empty;

            _ECR_HeadRemoveAll();
            _ECR_HeadAdd("Type;DPT_id;TAX_id;Price");
            _ECR_DataAdd("5");
            sLog += "Type = 5; ";
            _ECR_DataAdd(iDepartmentId.ToString());
            sLog = sLog + "DPT_id = " + iDepartmentId.ToString() + "; ";
            _ECR_DataAdd("0");
            sLog += "TAX_id = 0; ";
            if (iPrice < 0)
            {
                _ECR_DataAdd("0");
                sLog += "Price = 0";
            }
            else
            {
                // Thousandths to decimal: 2500 becomes 2.5 with a dot separator.
                string sPrice = (iPrice / 1000d).ToString().Replace(',', '.');
                _ECR_DataAdd(sPrice);
                sLog = sLog + "Price = " + sPrice;
            }

            return SendRecord(sLog);
        }

        /// <summary>
        /// Sends the record put together in the headers and values, logged as sLog; its result is
        /// resolved by ResolveResult.
        /// </summary>
        private int SendRecord(string sLog)
        {
            m_oManager.Log(_ASPECS, string.Format("_ECR_Send(" + sLog + ")"));
            return ResolveResult(_ECR_Send());
        }

        /// <summary>
        /// The result of Open, OpenCorrect, Close or Send. A zero or negative result is resolved
        /// through ErrorCode: a cancel asks for a repeat, a positive code is the error; a negative
        /// result with no error code is a failed call.
        /// </summary>
        private int ResolveResult(int iResult)
        {
            if (iResult <= ERR_OK)
            {
                // chyba komunikácie
                int iErr = _ECR_ErrorCode();
                m_oManager.Log(_ASPECS, string.Format("_ECR_ErrorCode() = " + iErr));
                if (iErr == ERR_CANCEL) return ERR_EREPEAT;

                if (iErr > ERR_OK) return iErr;
                if (iResult < ERR_OK) return ERR_EINIT - ERR_CALLFUNC;
            }
            return ERR_OK;
        }
        #endregion

        /// <summary>
        /// These operations have no device action here and always report success.
        /// </summary>
        public int PrintRecMessage(int iOpened, string sText)
        {
            return ERR_OK;
        }

        public int ReceiptRoundingCash(int iOpened, int iRecordType, string sPresenterUnit)
        {
            return ERR_OK;
        }

        public int EndFiscalReceipt(bool bFlag, out string sOut1, out string sOut2, out string sOut3)
        {
            sOut1 = string.Empty;
            sOut2 = string.Empty;
            sOut3 = string.Empty;
            return ERR_OK;
        }

        /// <summary>
        /// Only "Z" (mode 1) and "X" (mode 0) are accepted; anything else, including null, returns
        /// -29101 before the device is contacted.
        /// </summary>
        public int PrintDailyReport(string sTypeReport)
        {
            int iErr;
            int iMode;

            switch (sTypeReport)
            {
                case "Z":
                    iMode = 1;
                    break;
                case "X":
                    iMode = 0;
                    break;
                default:
                    return ERR_EINIT - ERR_ESET;
            }

            m_oManager.Log(_ASPECS, string.Format("_ECR_ActionCorrect(" + m_iConfigCashRegisterType.ToString() + ", \"DAILY\")"));
            iErr = _ECR_ActionCorrect(m_iConfigCashRegisterType.ToString(), "DAILY");
            if (iErr == ERR_OK)
            {
                m_oManager.Log(_ASPECS, string.Format("_ECR_ActionCorrect(" + m_iConfigCashRegisterType.ToString() + ", \"DAILY\") chyba: Akcia v pokladnici nie je implementovaná !"));
                return ERR_EINIT - ERR_ENOIMPLEMENTED;
            }

            m_oManager.Log(_ASPECS, string.Format("_ECR_Action(\"DAILY\", " + iMode + ")"));
            iErr = _ECR_Action("DAILY", iMode);
            if (iErr == ERR_OK)
            {
                m_oManager.Log(_ASPECS, string.Format("_ECR_Action(\"DAILY\", " + iMode + ") chyba: Akcia v pokladnici nie je podporovaná !"));
                return ERR_EINIT - ERR_ENOSUPPORT;
            }

            m_oManager.Log(_ASPECS, string.Format("_ECR_Receive()"));
            // The report is read in two receive passes. Each zero result is checked through
            // ErrorCode separately.
            iErr = _ECR_Receive();
            if (iErr == ERR_OK)
            {
                // chyba komunikácie
                iErr = _ECR_ErrorCode();
                m_oManager.Log(_ASPECS, string.Format("_ECR_ErrorCode() = " + iErr));
                if (iErr == ERR_CANCEL) return ERR_EREPEAT;

                if (iErr > ERR_OK) return iErr;
            }

            m_oManager.Log(_ASPECS, string.Format("_ECR_Receive()"));
            iErr = _ECR_Receive();
            if (iErr == ERR_OK)
            {
                // chyba komunikácie
                iErr = _ECR_ErrorCode();
                m_oManager.Log(_ASPECS, string.Format("_ECR_ErrorCode() = " + iErr));
                if (iErr == ERR_CANCEL) return ERR_EREPEAT;

                if (iErr > ERR_OK) return iErr;
            }
            return ERR_OK;
        }


        #region Získané údaje z pokladnice
        /// <summary>
        /// Reads the last Z report number into m_iDeviceNumber, which GetCountDailyReport returns, and
        /// the current receipt number into m_iPrintedCount. Unparsable values leave the previous
        /// values in place.
        /// </summary>
        private int FiscalInfoRead()
        {
            int iErr;
            
            // číslo poslednej uzávierky a aktuálneho dokladu
            // ---------------------------
            m_oManager.Log(_ASPECS, string.Format("_ECR_ActionCorrect(" + m_iConfigCashRegisterType.ToString()
                                          + ", \"FISCAL_INFO\")"));
            iErr = _ECR_ActionCorrect(m_iConfigCashRegisterType.ToString(), "FISCAL_INFO");
            if (iErr == ERR_OK)
            {
                m_oManager.Log(_ASPECS, string.Format("_ECR_ActionCorrect(" + m_iConfigCashRegisterType.ToString()
                                                + ", \"FISCAL_INFO\") chyba: Akcia v pokladnici nie je implementovaná !"));
                return ERR_EINIT - ERR_ENOIMPLEMENTED;
            }

            m_oManager.Log(_ASPECS, string.Format("_ECR_Action(\"FISCAL_INFO\")"));
            // Unlike the other reads, this error code is not written to the log.
            iErr = _ECR_Action("FISCAL_INFO");
            if (iErr == ERR_OK)
            {
                // chyba komunikácie
                iErr = _ECR_ErrorCode();
                if (iErr == ERR_CANCEL)
                {
                    return ERR_EREPEAT;
                }

                if (iErr > ERR_OK)
                {
                    return iErr;
                }
            }
                      
            _ECR_HeadRemoveAll();

            //položka receiptRecord
            _ECR_HeadAdd("last_z_rep_num;current_rcp_num");
            m_oManager.Log(_ASPECS, string.Format("_ECR_Receive(\"last_z_rep_num\"; \"current_rcp_num\")"));
            iErr = _ECR_Receive();
            if (iErr == ERR_OK)
            {
                // chyba komunikácie
                iErr = _ECR_ErrorCode();
                m_oManager.Log(_ASPECS, string.Format("_ECR_ErrorCode() = " + iErr));
                if (iErr == ERR_CANCEL) return ERR_EREPEAT;

                if (iErr > ERR_OK) return iErr;
            }
            StringBuilder vVariable = new StringBuilder(2048);
            _ECR_DataGet(0, vVariable, vVariable.Capacity);
            int value = 0;
            if (int.TryParse(vVariable.ToString(), out value)) m_iDeviceNumber = value;

            _ECR_DataGet(1, vVariable, vVariable.Capacity);
            if (int.TryParse(vVariable.ToString(), out value)) m_iPrintedCount = value;

            return ERR_OK;
        }

        /// <summary>
        /// Reads the fiscal memory header and keeps only the serial number.
        /// </summary>
        private int FMHeaderRead()
        {
            int iErr;

            // popis pokladnice z hlavicky
            // -------------------------
            m_oManager.Log(_ASPECS, string.Format("_ECR_ActionCorrect(" + m_iConfigCashRegisterType.ToString()
                                          + ", \"FM_HEADER\")"));
            iErr = _ECR_ActionCorrect(m_iConfigCashRegisterType.ToString(), "FM_HEADER");
            if (iErr == ERR_OK)
            {
                m_oManager.Log(_ASPECS, string.Format("_ECR_ActionCorrect(" + m_iConfigCashRegisterType.ToString()
                                                + ", \"FM_HEADER\") chyba: Akcia v pokladnici nie je implementovaná !"));
                return ERR_EINIT - ERR_ENOIMPLEMENTED;
            }

            m_oManager.Log(_ASPECS, string.Format("_ECR_Action(\"FM_HEADER\")"));
            iErr = _ECR_Action("FM_HEADER");
            if (iErr == ERR_OK)
            {
                // chyba komunikácie
                iErr = _ECR_ErrorCode();
                m_oManager.Log(_ASPECS, string.Format("_ECR_ErrorCode() = " + iErr));
                if (iErr == ERR_CANCEL) return ERR_EREPEAT;

                if (iErr > ERR_OK) return iErr;
            }

            _ECR_HeadRemoveAll();

            // položka SERNUM
            _ECR_HeadAdd("SERNUM");
            m_oManager.Log(_ASPECS, string.Format("_ECR_Receive(\"SERNUM\")"));
            iErr = _ECR_Receive();
            if (iErr == ERR_OK)
            {
                // chyba komunikácie
                iErr = _ECR_ErrorCode();
                m_oManager.Log(_ASPECS, string.Format("_ECR_ErrorCode() = " + iErr));
                if (iErr == ERR_CANCEL) return ERR_EREPEAT;

                if (iErr > ERR_OK) return iErr;
            }

            StringBuilder vVariable = new StringBuilder(2048);
            _ECR_DataGet(0, vVariable, vVariable.Capacity);
            m_sSerialNo = vVariable.ToString();
            return ERR_OK;
        }

        // Získanie zdanení
        // ------------------------------
        private int TaxesRead()
        {
            int iErr;
            StringBuilder resultVariable = new StringBuilder(2048);

            m_oManager.Log(_ASPECS, string.Format("_ECR_ActionCorrect(" + m_iConfigCashRegisterType.ToString() + ", \"TAX\")"));
            iErr = _ECR_ActionCorrect(m_iConfigCashRegisterType.ToString(), "TAX");
            if (iErr == ERR_OK)
            {
                m_oManager.Log(_ASPECS, string.Format("_ECR_ActionCorrect(" + m_iConfigCashRegisterType.ToString() + ", \"TAX\") chyba: Akcia v pokladnici nie je implementovaná !"));

                // The fallback table has rates 20 and 10 (type 0), 0 exempt (type 1), and an
                // auxiliary-code row whose Id is the TAX_Max value. Values use a decimal comma.
                var vrai = new TaxRate();
                vrai.Id = "1";
                vrai.Value = "20,00";
                vrai.Type = "0";
                taxRates.Add(vrai);

                vrai = new TaxRate();
                vrai.Id = "2";
                vrai.Value = "10,00";
                vrai.Type = "0";
                taxRates.Add(vrai);

                vrai = new TaxRate();
                vrai.Id = "3";
                vrai.Value = "0,00";
                vrai.Type = "1";
                taxRates.Add(vrai);

                vrai = new TaxRate();
                vrai.Id = m_country_code.ToString();
                vrai.Value = "0,00";
                vrai.Type = "2";
                taxRates.Add(vrai);

                foreach (TaxRate Taxe in taxRates)
                {
                    m_oManager.Log(_ASPECS, string.Format("Id:" + Taxe.Id + "/ Type:" + Taxe.Type + " Value:" + Taxe.Value));
                }

                return ERR_OK;
            }

            m_oManager.Log(_ASPECS, string.Format("_ECR_Action(\"TAX\")"));
            iErr = _ECR_Action("TAX");
            if (iErr == ERR_OK)
            {
                // chyba komunikácie
                iErr = _ECR_ErrorCode();
                m_oManager.Log(_ASPECS, string.Format("_ECR_ErrorCode() = " + iErr));
                if (iErr == ERR_CANCEL)
                {
                    return ERR_EREPEAT;
                }

                if (iErr > ERR_OK)
                {
                    return iErr;
                }
            }

            _ECR_HeadRemoveAll();

            // hlavičky šablóny
            _ECR_HeadAdd("TAX_id;Tvalue;Type");

            m_oManager.Log(_ASPECS, string.Format("_ECR_Receive(\"TAX_id\"; \"Tvalue\"; \"Type\")"));
            // Receive returns the row count while rows keep arriving and 0 when none arrive in the
            // requested format, so the loop reads one row per pass until it gets 0. Rows without
            // exactly three fields are skipped.
            while (_ECR_Receive() != ERR_OK)
            {
                if (_ECR_DataCount() == 3)
                {
                    TaxRate Taxe = new TaxRate();
                    _ECR_DataGet(0, resultVariable, resultVariable.Capacity);
                    Taxe.Id = resultVariable.ToString();
                    _ECR_DataGet(1, resultVariable, resultVariable.Capacity);
                    Taxe.Value = resultVariable.ToString();
                    _ECR_DataGet(2, resultVariable, resultVariable.Capacity);
                    Taxe.Type = resultVariable.ToString();
                    taxRates.Add(Taxe);
                }
            }

            foreach (TaxRate Taxe in taxRates)
            {
                m_oManager.Log(_ASPECS, string.Format("Id:" + Taxe.Id + "/ Type:" + Taxe.Type + " Value:" + Taxe.Value));
            }

            return ERR_OK;
        }

        /// <summary>
        /// Returns the Id of the first rate whose type matches and whose value equals strhodnota
        /// numerically, so "20" matches "20,00" when the culture parses the comma. Returns
        /// ERR_CANCEL (-1) when strhodnota does not parse, and 0 when nothing matches. A stored
        /// value or Id that does not parse stops the search and gives 0.
        /// </summary>
        private int GetTaxeId(string strhodnota, string strTyp)//Type: 0 – saleable, 1 – exempt, 2 – aux code
        {
            decimal doteste;
            if (!decimal.TryParse(strhodnota, out doteste))
            {
                return ERR_CANCEL;
            }
            decimal testeTaxe; int foundId;
            foreach (TaxRate Taxe in taxRates)
            {
                if(!decimal.TryParse(Taxe.Value, out testeTaxe))
                {
                    break;
                }
                if (Taxe.Type == strTyp && testeTaxe == doteste) 
                {
                    if (!int.TryParse(Taxe.Id, out foundId)) 
                        break;
                    return foundId;            
                }
            }
            return ERR_OK;
        }

        /// <summary>
        /// Each key is matched anywhere in the line, but the value is cut at the fixed length of
        /// "key = ", so a key must start its line. Later lines override earlier ones. A null list
        /// or a null line throws.
        /// </summary>
        private bool ReadConfigurationValues(List<string> sConfigText)
        {
            string sLine;
            for (int i = 0; i < sConfigText.Count; i++)
            {
                sLine = sConfigText[i];
                if (sLine.Contains("CommunicationPort = COM"))
                {
                    // The format is "CommunicationPort = COM<n>[:<baud>]". For "CommunicationPort
                    // = COM3:9600", pos is 20, the port is 3 and the baud is 9600. Without ":" the
                    // baud stays at 38400.
                    string COMPORT = sLine;
                    m_iConfigPort = 0;
                    m_iConfigBaud = 38400;
                    int pos = COMPORT.LastIndexOf("COM");
                    if (pos == -1) return false;
                    if (COMPORT.Contains(":"))
                    {
                        string[] subStrings = COMPORT.Split(':');
                        COMPORT = subStrings[0];
                        int valueBaud;
                        if (!int.TryParse(subStrings[1], out valueBaud))
                        {
                            return false;
                        }
                        m_iConfigBaud = valueBaud;
                    }
                    int value;
                    if (!int.TryParse(COMPORT.Substring(pos + 3), out value))
                    {
                        return false;
                    }
                    else
                    {
                        m_iConfigPort = value;
                    }
                }

                if (sLine.Contains("CashRegisterType = "))
                {
                    int value;
                    // 19 is the length of "CashRegisterType = ". The number is used as the type
                    // index for TypeGet and as the type code string for the native checks.
                    if (!int.TryParse(sLine.Substring(19), out value))
                    {
                        return false;
                    }
                    else
                    {
                        m_iConfigCashRegisterType = value;
                    }
                }

                if (sLine.Contains("CashRegisterFiscal = "))
                {
                    // Any value other than exactly "true" leaves fiscal mode off.
                    CashRegisterSetting = 0;
                    if (sLine.Substring(21) == "true") CashRegisterSetting = 1;
                    if (sLine.Substring(21) == "false") CashRegisterSetting = 0;
                }

                if (sLine.Contains("CashRegisterCountry = "))
                {
                    // SK gives 1051, CZ gives 1029. EN or any unknown value gives 0.
                    SubfunctionSetting = 0;
                    if (sLine.Substring(22) == "SK") SubfunctionSetting = 1051;
                    if (sLine.Substring(22) == "CZ") SubfunctionSetting = 1029;
                    if (sLine.Substring(22) == "EN") SubfunctionSetting = 0;
                }
            }

            return true;
        }

        /// <summary>
        /// Every field is text as read from the device. Value may use a decimal comma, and Type is
        /// 0 for saleable, 1 for exempt and 2 for an auxiliary code.
        /// </summary>
        public struct TaxRate
        {
            public string Id;
            public string Value;
            public string Type;
        }


        #endregion




        #region Implementacie v tlačiarňach 
        /// <summary>
        /// iWhatInfo is not used. The text is taken for error index -1.
        /// </summary>
        public void ReadErrorText(int iWhatInfo, out string sInfoString)
        {
            sInfoString = string.Empty;
            StringBuilder vVariable = new StringBuilder(2048);
            _ECR_ErrorText(vVariable, vVariable.Capacity, -1);
            sInfoString = vVariable.ToString();
        }

        /// <summary>
        /// Returns the index of the first type name equal to sLine, or -1. Indices run from 0 to
        /// TypeCount inclusive, and a name counts only when TypeGet returns 1.
        /// </summary>
        public int FindPluIndex(string sLine)
        {
            StringBuilder vVariable = new StringBuilder(2048);
            int findCode = -1;

            int iLine = _ECR_TypeCount();
            int getRes;

            for (int i = 0; i <= iLine; i++)
            {
                getRes = _ECR_TypeGet(i, vVariable, vVariable.Capacity);
                if (getRes ==1 && sLine == vVariable.ToString())
                {
                    findCode = i; 
                    break;
                }
            }
            return findCode;
        }

        /// <summary>
        /// Decodes outDec three digits at a time and compares the result with inText; trailing
        /// digits beyond a multiple of three are ignored. Each character depends on the one before
        /// it, so the triplets must stay in order. A null or empty inText gives false. A null
        /// outDec, non-digit triplets, or results outside 0 to 255 throw and are caught as false.
        /// </summary>
        public bool VerifyActivationCode(string inText, string outDec)
        {
            string txt = string.Empty;
            byte nb = 0;

            if (string.IsNullOrEmpty(inText)) return false;

            try
            {
                for (int i = 0; i < outDec.Length / 3; i++)
                {
                    if (i == 0)
                    {
                        // First character: 132 / 2 - 1 = 65.
                        nb = Convert.ToByte((short.Parse(outDec.Substring(i * 3, 3)) / 2) - 1);
                        txt += Convert.ToChar(nb).ToString();
                    }
                    else
                    {
                        // Later characters use the previous code: with previous 65 and triplet
                        // 329, (329 - 195 + 1) / 2 - 1 = 66, using integer division.
                        nb = Convert.ToByte(((short.Parse(outDec.Substring(i * 3, 3)) - (3 * nb)) + 1) / 2 - 1);
                        txt += Convert.ToChar(nb).ToString();
                    }
                }

                if (inText == txt) return true;
                   
                return false;
            }
            catch
            {
                return false;
            }

        }

        #endregion

        #region Commands of ECR.dll
        /// <summary>
        /// Native entry points of the vendor library. They are called in a fixed order: headers are
        /// set first and data is added or read by index.
        /// </summary>
        [DllImport("ECR.dll", EntryPoint = "ECR_TypeCount")]
        private static extern int _ECR_TypeCount();

        /// <summary>
        /// Fills vVariable with at most iLen characters. Callers pass the StringBuilder capacity of
        /// 2048.
        /// </summary>
        [DllImport("ECR.dll", EntryPoint = "ECR_TypeGet")]
        private static extern int _ECR_TypeGet(int iWhat, [MarshalAs(UnmanagedType.LPStr)] System.Text.StringBuilder vVariable, int iLen);
        /// <summary>
        /// Príkaz vykoná konfiguráciu dynamickej knižnice EcrDrvX a prípadne aj fiskálnej pokladnice.
        /// </summary>
        /// <param name="sName">Meno parametru.</param>
        /// <param name="sValue">Hodnota parametru.</param>
        /// <example>
        /// Napr. pri prvom uvedení pokladnice do prevádzky sa búdu konfigurovať parametre:
        /// sName = ECR_Number sValue = 1
        /// sName = ECR_Type   sValue = TP-2790
        /// sName = COM_Port   sValue = COM1
        /// sName = COM_Baud   sValue = 38400
        /// Podrobný popis konfigurovania pokladnice pomocou tohoto príkazu je v protokole pre danú pokladnicu.
        /// </example>
        [DllImport("ECR.dll", EntryPoint = "ECR_ConfigSet")]
        private static extern int _ECR_ConfigSet([MarshalAs(UnmanagedType.LPStr)] string sName, [MarshalAs(UnmanagedType.LPStr)] string sValue);
        /// <summary>
        /// Príkaz vracia hodnotu parametru pre sériový port.
        /// </summary>
        /// <param name="sName">Názov požadovaného parametra.</param>
        /// <param name="sValue">Hodnota parametra ukazovateln na miesto v pamäti, kde uložiť reťazec.</param>
        /// <example>
        /// sName = COM_Port
        /// Hodnota parametra = COM1
        /// Nastavený sériový port pre komunikáciu s pokladnicou</example>
        /// <example>
        /// sName = COM_Baud
        /// Hodnota parametra=38400
        /// Rýchlosť(baudy) na sériovom porte.
        /// </example>
        [DllImport("ECR.dll", EntryPoint = "ECR_ConfigGet")]
        private static extern void _ECR_ConfigGet([MarshalAs(UnmanagedType.LPStr)] string sName, [MarshalAs(UnmanagedType.LPStr)] System.Text.StringBuilder sValue, int iLenValue);
        /// <summary>
        /// Príkaz vymaže obsah celého požadavku v knižnici EcrDrvX.
        /// </summary>
        [DllImport("ECR.dll", EntryPoint = "ECR_Clear")]
        private static extern void _ECR_Clear();
        /// <summary>
        /// Príkaz skontroluje, či pokladnica požadovaného typu podporuje zadanú akciu.
        /// </summary>
        /// <param name="sEcrType">Požadovaný typ pokladnice.</param>
        /// <param name="sAction">Akcia, ktorá sa má na pokladnici vykonať.</param>
        /// <returns>1 - pokladnica podporuje zadanú akciu 0 - nie</returns>
        [DllImport("ECR.dll", EntryPoint = "ECR_ActionCorrect")]
        private static extern int _ECR_ActionCorrect([MarshalAs(UnmanagedType.LPStr)] string sEcrType, [MarshalAs(UnmanagedType.LPStr)] string sAction);
        /// <summary>
        /// Príkaz vykoná požadovanú akciu, bez preposielania definovaných informácií do fiškálnej pokladnice.
        /// </summary>
        /// <param name="sAction"> Akcia, ktorá sa má na pokladnici vykonať.</param>
        /// <param name="iMode">Modifikátor vykonávania.Je definovaný pre každú akciu zvlášť.</param>
        /// <returns>1 - akcia bola vykonaná 0 - pokladnica nepodporuje zadanú akciu</returns>
        [DllImport("ECR.dll", EntryPoint = "ECR_Action")]
        private static extern int _ECR_Action([MarshalAs(UnmanagedType.LPStr)] string sAction, int iMode = 0);
        /// <summary>
        /// Príkaz vykoná otvorenie komunikácie s pokladnicou, ktorá je definovaná vo vstupných konfiguračných údajoch.
        /// </summary>
        /// <returns>0 - komunikácia úspešná <0 - nastala chyba</returns>
        [DllImport("ECR.dll", EntryPoint = "ECR_Open")]
        private static extern int _ECR_Open();
        /// <summary>
        /// Vykoná otvorenie komunikácie s pokladnicou definovanou konfiguračnými parametrami.
        /// Príkaz sa líši od ECR_Open() tým, že pred otvorením komunikácie vypoýta správny identifikačný kód typu pokladnice.
        /// </summary>
        /// <param name="sEcrType">Identifikačný kód typu pokladnice</param>
        /// <param name="sMode">Určenie metódu vstupu do programu.Možné hodnoty sú: "SERIAL", "COM";</param>
        /// <returns>
        /// 0 - komunikácia úspešná
        /// <0 - nastala chyba</returns>
        [DllImport("ECR.dll", EntryPoint = "ECR_OpenCorrect")]
        private static extern int _ECR_OpenCorrect([MarshalAs(UnmanagedType.LPStr)] string sEcrType, [MarshalAs(UnmanagedType.LPStr)] string sMode);
        /// <summary>
        /// Príkaz vykoná uzatvorenie komunikácie s pokladnicou.
        /// </summary>
        /// <returns>0 - komunikácia úspešná <0 - nastala chyba</returns>
        [DllImport("ECR.dll", EntryPoint = "ECR_Close")]
        private static extern int _ECR_Close();
        /// <summary>
        /// Príkaz vykoná prerušenie predchádzajúcej akcie skrz pokladnicu.Napr. Ukončí stav "beep" pokladnice.
        /// </summary>
        [DllImport("ECR.dll", EntryPoint = "ECR_Abort")]
        private static extern void _ECR_Abort();
        /// <summary>
        /// Požiadavka na vykonanie definovaných zmien vo fiškálnej pokladnici.
        /// </summary>
        /// <returns>>0 - operácia prebehla korektne, <0 - nastala chyba</returns>
        [DllImport("ECR.dll", EntryPoint = "ECR_Send")]
        private static extern int _ECR_Send();
        /// <summary>
        /// Príkaz vykoná čítanie definovaných informácií vo fiškálnej pokladnici.
        /// </summary>
        /// <returns>0-dáta neprišli v definovanom formáte -1 - operácia prebehla korektne počet načítaných vriadkov</returns>
        [DllImport("ECR.dll", EntryPoint = "ECR_Update")]
        private static extern int _ECR_Update();
        /// <summary>
        /// Príkaz vykoná prečítanie informácií z fiškálnej pokladnice (podobne ako v ECR_Update).
        /// </summary>
        /// <returns>0-dáta neprišli v definovanom formáte,>0 - operácia prebehla korektne počet načítaných vriadkov</returns>
        [DllImport("ECR.dll", EntryPoint = "ECR_Receive")]
        private static extern int _ECR_Receive();
        /// <summary>
        /// Príkaz vymaže definície hlavičkových polí pre správu o pokladnici.
        /// </summary>
        [DllImport("ECR.dll", EntryPoint = "ECR_HeadRemoveAll")]
        private static extern void _ECR_HeadRemoveAll();
        /// <summary>
        /// Príkaz nastaví hlavičkové informácie o správe.
        /// </summary>
        /// <param name="sHeadName">Zoznam názvov políčok hlavičiek, oddělený sa znakom ";"</param>
        [DllImport("ECR.dll", EntryPoint = "ECR_HeadAdd")]
        private static extern void _ECR_HeadAdd([MarshalAs(UnmanagedType.LPStr)] string sHeadName);
        /// <summary>
        /// Príkaz vráti hlavičkové informácie o správe.
        /// </summary>
        /// <param name="iHeadPos">Poradové číslo nastavenej hlavičky správy (0 - ECR_HeadCount()-1)</param>
        /// <param name="sHeadValue">Ukazovateľ na miesto v pamäti, kam uložiť vrátanú hodnotu reťazca.</param>
        [DllImport("ECR.dll", EntryPoint = "ECR_HeadGet")]
        private static extern void _ECR_HeadGet(int iHeadPos, [MarshalAs(UnmanagedType.LPStr)] System.Text.StringBuilder sHeadValue, int iLenHeadValue);
        /// <summary>
        /// Príkaz vráti počet nastavených hlavičiek správy.
        /// </summary>
        [DllImport("ECR.dll", EntryPoint = "ECR_HeadCount")]
        private static extern int _ECR_HeadCount();
        /// <summary>
        /// Príkaz vymaže všetky definície dát správy.
        /// </summary>
        [DllImport("ECR.dll", EntryPoint = "ECR_DataRemoveAll")]
        private static extern void _ECR_DataRemoveAll();
        /// <summary>
        /// Príkaz nastaví hlavičkové informácie dát pre správu.
        /// </summary>
        /// <param name="sHeadName">Názov hlavičky dátovej správy</param>
        /// <param name="sHeadValue">Hodnota hlavičkovej dátovej správy</param>
        [DllImport("ECR.dll", EntryPoint = "ECR_DataHeadSet")]
        private static extern void _ECR_DataHeadSet([MarshalAs(UnmanagedType.LPStr)] string sHeadName, [MarshalAs(UnmanagedType.LPStr)] string sHeadValue);
        [DllImport("ECR.dll", EntryPoint = "ECR_DataHeadGet")]
        private static extern void _ECR_DataHeadGet([MarshalAs(UnmanagedType.LPStr)] string sHeadName, [MarshalAs(UnmanagedType.LPStr)] System.Text.StringBuilder sHeadValue, int iLenHeadValue);
        /// <summary>
        /// Príkaz pridá novú dát do dátoveho poľa. Všetky dáta, sú uložené dynamicky za sebou.
        /// Keď sa pridávajú nové hlavičky pre tento typ správy, prepíše to doteraz pridané dáta.
        /// Naopak,keď sa pridávajú dáta (pomocou ECR_DataAdd), tak sa zachovajú informácie o
        /// hlavičke, ale pridajú sa prvky do dátového poľa(podobne ako v ECR_HeadAdd). 
        /// </summary>
        /// <param name="sData">Dátová správa</param>
        [DllImport("ECR.dll", EntryPoint = "ECR_DataAdd")]
        private static extern void _ECR_DataAdd([MarshalAs(UnmanagedType.LPStr)] string sData);
        /// <summary>
        /// Príkaz vráti poradové číslo i-tého poľa dátovej správy. U všetkých dátových typov správ
        /// metoda vráti hodnotu daného poľa. U správ typu HASH a POINTED metoda vráti ukazovateľ
        /// na danú štruktúru v správe.
        /// </summary>
        /// <param name="iDataIndex">Poradové číslo i-tého dátového poľa. Hodnota je pohybujúca sa v rozmedzí: (0 - ECR_DataCount()-1.</param>
        /// <param name="sData">Metóda danú hodnotu uloží do tejto premennej</param>
        /// <param name="iLenData">Dĺžka premennej.</param>
        [DllImport("ECR.dll", EntryPoint = "ECR_DataGet")]
        private static extern void _ECR_DataGet(int iDataIndex, [MarshalAs(UnmanagedType.LPStr)] System.Text.StringBuilder sData, int iLenData);
        /// <summary>
        /// Príkaz vráti počet nastavených dátových polí.
        /// </summary>
        /// <returns>Počet nastavených dátových polí</returns>
        [DllImport("ECR.dll", EntryPoint = "ECR_DataCount")]
        private static extern int _ECR_DataCount();

        /// <summary>
        /// Poskytuje prístup k chybovému kódu. Chyba môže pochádzať z knižnice EcrDrvX alebo zariadenia pokladnice.
        /// Tri typy rôzne chybové kódy:
        /// <0 - chyby dynamickej knižnice EcrDrvX
        /// < -100 - chyby detekované fiškálnou pokladnicou
        /// ≥-100 - chyby detekované knižnicou FPrtDriverDll.Dll
        /// </summary>
        [DllImport("ECR.dll", EntryPoint = "ECR_ErrorCode")]
        private static extern int _ECR_ErrorCode();
        /// <summary>
        /// Poskytuje prístup k úrovni chyby (vážnosti). Taktiež uvádza závažnosť chybovej správy.
        /// <0 - knižnica FPrtDriverDll.Dll uvádza _ECR_ErrorCode(): ERR_NODATA(-2,s ktorou ešte možno pracovať) a ERR_EINIT(-20000, ktorá vyžaduje ukončenie práce).
        /// 0 - informatívne hlásenia, ktoré nevyžadujú potvrdenie.
        /// 1 - chybové hlásenia, ktoré je potrebné potvrdiť.
        /// 2 - chyby, ktoré vyžadujú výmenu pásky alebo doplnenie papiera.
        /// 3 - neopraviteľné chyby. pokladnica potrebuje servisný zákrok.
        /// 10 - presunúť chybový kód z vnútornej premennej ErrLevel do programu (Ak nastane chyba počas spustenia procesu... apod.).
        /// </summary>
        /// <returns>–2,0,1,2,3 - ERR_NODATA(-2) chyba sa uvažuje ako informatívna</returns>
        [DllImport("ECR.dll", EntryPoint = "ECR_ErrorLevel")]
        private static extern int _ECR_ErrorLevel();
        /// <summary>
        /// Poskytuje prístup k chybovému kódu. Chyba môže pochádzať z knižnice EcrDrvX alebo z pokladnice. 
        /// </summary>
        /// <param name="vVariable">Ukazovateľ na miesto v pamäti, kam uložiť reť azec.</param>
        /// <param name="iLenVariable">Dĺžka reťazca uloženého v premennej vVariable (Max 80 znakov).</param>
        /// <param name="iErrIndex">Hodnota chyby.</param>
        [DllImport("ECR.dll", EntryPoint = "ECR_ErrorText")]
        private static extern void _ECR_ErrorText([MarshalAs(UnmanagedType.LPStr)] System.Text.StringBuilder vVariable, int iLenVariable, int iErrIndex);
        /// <summary>
        /// Príkaz vypíše chybu, ktorá sa vyskytla počas vykonávania príkazov.
        /// </summary>
        /// <param name="error"> 0 - výpis detegovaných chýb
        /// 1 - vyprázdnenie zásobníka výpisov
        /// 2 - núti vypísať všetky chyby, ktoré sa vyskytli počas komunikácie,
        /// (axi tie, ktoré nie je možné vypísať v reálnom čase)</param>
        [DllImport("ECR.dll", EntryPoint = "ECR_ErrorWrite")]
        private static extern void _ECR_ErrorWrite(int error);
        /// <summary>
        /// Príkaz na vymazanie obsahu logovacích súborov na disku.
        /// </summary>
        [DllImport("ECR.dll", EntryPoint = "ECR_DeleteLog")]
        private static extern void _ECR_DeleteLog();

        [DllImport("ECR.dll", EntryPoint = "ECR_TypePluCorrect")]
        private static extern int _ECR_TypePluCorrect([MarshalAs(UnmanagedType.LPStr)] string sInConfig, [MarshalAs(UnmanagedType.LPStr)] string  sInType, [MarshalAs(UnmanagedType.LPStr)] string  sInPluID);

        [DllImport("ECR.dll", EntryPoint = "ECR_AutoDetect")]
        private static extern int _ECR_AutoDetect();

        [DllImport("ECR.dll", EntryPoint = "ECR_IndexFieldSet")]
        private static extern void _ECR_IndexFieldSet([MarshalAs(UnmanagedType.LPStr)] string sInConfig, [MarshalAs(UnmanagedType.LPStr)] string  sInFields);
        [DllImport("ECR.dll", EntryPoint = "ECR_IndexFieldRemoveAll")]
        private static extern void _ECR_IndexFieldRemoveAll();
        [DllImport("ECR.dll", EntryPoint = "ECR_GetIndex")]
        private static extern void _ECR_GetIndex([MarshalAs(UnmanagedType.LPStr)] System.Text.StringBuilder vVariable, int iLenVariable);
        #endregion
    }
}
