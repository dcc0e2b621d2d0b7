using FiscalBatchProcessing;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace FiscalPrinter
{
    /// <summary>
    /// Adapter for the EFox fiscal printer. Every device call returns 0 on success and otherwise a
    /// device, library or local negative error code, which ReadErrorText turns into operator text.
    /// Replies are tab-separated fields parsed by position.
    /// </summary>
    internal class EFoxFiscalPrinter : FiscalDeviceAdapter.IFiscalDevice
    {
        private const int ResultOk = 0;
        private const int ResultError = -1;
        private const int ResultException = -2;
        private const int PaymentSlotLimit = 20;
        private const int DriverErrorBase = -20000;
        private const int ErrorGeneral = 9000;
        private const int ErrorNotConnected = 9001;
        private const int ErrorInvalidParameter = 9002;
        private const int ErrorInvalidState = 9003;
        private const int ErrorInvalidScope = 9004;
        private const int ErrorNoData = 9005;
        private const int ErrorTimeout = 9006;
        private const int DefaultOption = 1;
        private const char FieldSeparator = '\t';
        private const char LineSeparator = '\n';
        private const int StatusCleared = 1;
        private const int StatusSale = 2;
        private const int StatusPayment = 3;
        private const int StatusSubtotal = 4;
        private const int StatusNonFiscal = 5;
        private const int StatusReport = 6;
        private const int StatusHardwareFailure = 7;
        private const int StatusBusy = 8;
        private const int StatusCoverOpen = -1;
        private const int StatusPaperOut = -2;
        private const int StatusPaperLow = -3;
        private const int StatusDayEndRequired = -4;
        private const int VatTypeNormal = 1;
        private const int VatTypeNonTaxable = 2;
        private const int VatTypeReturnable = 3;
        private const int VatTypeUnused = 4;
        private const int VatTypeInvoice = 5;
        private const int JournalScopeText = 1;
        private const int JournalScopeBinary = 2;
        private const int JournalScopeAll = 3;
        private const string DeviceName = "EFox eKasa";

        private Logger logger;
        private bool traceEnabled;
        private string traceDirectory;
        private string traceFileName;
        private string paymentCashDescription;
        private string paymentCardDescription;
        private bool mailSendingEnabled;
        private string mailRecipientFirst;
        private string mailRecipientSecond;
        private bool printDuplicateReceipt;
        private int connectionHandle;
        private bool connected;
        private string deviceStatusText;
        private bool rs232Enabled;
        private int comPort;
        private int baudRate;
        private bool tcpEnabled;
        private string ipAddress;
        private int portNumber;
        private string printerName;
        private string protocolVersion;
        private bool licenceActive;
        private string bonCountText;
        private int deviceStatus;
        private bool roundingEnabled;
        private int paymentCount;
        private int receiptState;
        private string cashierName;
        private bool printFiscalReceipt;
        private bool printPaymentsReport;
        private int dotIndex;
        private int dotIndex2;
        private int quantityDotIndex;
        private int quantityDotIndex2;
        private bool businessDayOpen;
        private DateTime businessDayStart;
        private bool dailyClosureDue;
        private int dailyClosureCount;
        private int receiptCount;
        private int depositCount;
        private int returnCount;
        private int withdrawalCount;
        private bool logoFlag;
        private bool journalBackupAvailable;
        private bool printFooter;
        private bool printFooterNegativeTotal;
        private string footerRewritingSymbol;
        private bool printNegativeCopy;
        private bool printOriginalCopy;
        private bool checkBoundItem;
        private string separatorLine;
        private int journalLineCount;
        private bool printDeliveryNote;
        private int headerBitmap;
        private int trailerBitmap;
        private bool taxPayer;
        private int zeroTaxLevelIndex;
        private int cashPaymentIndex;

        /// <summary>
        /// Index 0 is never filled. Payment slots use 1..20, matching MaxPaymentSlots.
        /// </summary>
        private string[] paymentNames = new string[21];
        private List<string> nontaxPaymentTypes = new List<string>();
        /// <summary>
        /// Index 0 is never filled. VAT levels use 1..7, shown as letters A..G.
        /// </summary>
        private string[] vatRateNames = new string[8];
        private List<string> trailerLines = new List<string>();
        private List<string> boundItems = new List<string>();
        private List<string> headerLines = new List<string>();

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "ConnectUSB")]
        private static extern int ConnectUSB([MarshalAs(UnmanagedType.LPStr)] string portName);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "ConnectRS232")]
        private static extern int ConnectRS232([MarshalAs(UnmanagedType.LPStr)] string portName, int baudRate, byte address);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "ConnectTCP")]
        private static extern int ConnectTCP([MarshalAs(UnmanagedType.LPStr)] string address);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "Disconnect")]
        private static extern int Disconnect(int handle);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "GetLastComError")]
        private static extern int GetLastComError(int handle);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "SetConfigValue")]
        private static extern int SetConfigValue(int handle, [MarshalAs(UnmanagedType.LPStr)] string name, [MarshalAs(UnmanagedType.LPStr)] string value);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "GetConfigValue")]
        private static extern int GetConfigValue(int handle, [MarshalAs(UnmanagedType.LPStr)] string name, [MarshalAs(UnmanagedType.LPStr)] StringBuilder value, int size);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "SendCommand")]
        private static extern int SendCommand(int handle, [MarshalAs(UnmanagedType.LPStr)] string command, [MarshalAs(UnmanagedType.LPStr)] string data);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "GetLastCommandResponse")]
        private static extern int GetLastCommandResponse(int handle, [MarshalAs(UnmanagedType.LPStr)] StringBuilder response, int size);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "GetLastCommandName")]
        private static extern int GetLastCommandName(int handle, [MarshalAs(UnmanagedType.LPStr)] string name, int size);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "GetCommandReqestHead")]
        private static extern int GetCommandReqestHead([MarshalAs(UnmanagedType.LPStr)] string command, [MarshalAs(UnmanagedType.LPStr)] string head, int size);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "GetCommandResponseHead")]
        private static extern int GetCommandResponseHead([MarshalAs(UnmanagedType.LPStr)] string command, [MarshalAs(UnmanagedType.LPStr)] string head, int size);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "GetErrorText")]
        private static extern int GetErrorText(int error, LanguageId language, int flags, [MarshalAs(UnmanagedType.LPStr)] string text, int size);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "GetErrorName")]
        private static extern int GetErrorName(int error, [MarshalAs(UnmanagedType.LPStr)] string name, int size);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "Abort")]
        private static extern int Abort(int handle);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "SendTextLogo")]
        private static extern int SendTextLogo(int handle, LogoType logoType, [MarshalAs(UnmanagedType.LPStr)] string line1, [MarshalAs(UnmanagedType.LPStr)] string line2, [MarshalAs(UnmanagedType.LPStr)] string line3, [MarshalAs(UnmanagedType.LPStr)] string line4, [MarshalAs(UnmanagedType.LPStr)] string line5, [MarshalAs(UnmanagedType.LPStr)] string line6, [MarshalAs(UnmanagedType.LPStr)] string line7, [MarshalAs(UnmanagedType.LPStr)] string line8, [MarshalAs(UnmanagedType.LPStr)] string line9);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "BeginReceipt")]
        private static extern int BeginReceipt(int handle, ItemOperation operation, ReceiptKind kind, [MarshalAs(UnmanagedType.LPStr)] string text);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "EndFiscalReceipt")]
        private static extern int EndFiscalReceipt(int handle, [MarshalAs(UnmanagedType.U1)] bool print);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "SaleItemTxt")]
        private static extern int SaleItemTxt(int handle, SaleKind kind, [MarshalAs(UnmanagedType.LPStr)] string description, [MarshalAs(UnmanagedType.LPStr)] string quantity, [MarshalAs(UnmanagedType.LPStr)] string unitPrice, int vatRate, PaymentType vatAdjust, [MarshalAs(UnmanagedType.LPStr)] string adjustment, [MarshalAs(UnmanagedType.LPStr)] string text1, [MarshalAs(UnmanagedType.LPStr)] string text2, [MarshalAs(UnmanagedType.LPStr)] string text3, [MarshalAs(UnmanagedType.LPStr)] string text4);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "SaleItemNum")]
        private static extern int SaleItemNum(int handle, SaleKind kind, [MarshalAs(UnmanagedType.LPStr)] string description, int quantity, int unitPrice, int vatRate, PaymentType vatAdjust, int adjustment, [MarshalAs(UnmanagedType.LPStr)] string text1, [MarshalAs(UnmanagedType.LPStr)] string text2, [MarshalAs(UnmanagedType.LPStr)] string text3, [MarshalAs(UnmanagedType.LPStr)] string text4);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "ItemAdjustTxt")]
        private static extern int ItemAdjustTxt(int handle, AdjustmentKind kind, [MarshalAs(UnmanagedType.LPStr)] string description, [MarshalAs(UnmanagedType.LPStr)] string value, int vatRate, PaymentType vatAdjust, [MarshalAs(UnmanagedType.LPStr)] string text1, [MarshalAs(UnmanagedType.LPStr)] string text2);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "ItemAdjustNum")]
        private static extern int ItemAdjustNum(int handle, AdjustmentKind kind, [MarshalAs(UnmanagedType.LPStr)] string description, int value, int vatRate, PaymentType vatAdjust, [MarshalAs(UnmanagedType.LPStr)] string text1, [MarshalAs(UnmanagedType.LPStr)] string text2);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "PackAdjustTxt")]
        private static extern int PackAdjustTxt(int handle, AdjustmentKind kind, [MarshalAs(UnmanagedType.LPStr)] string description, [MarshalAs(UnmanagedType.LPStr)] string value1, [MarshalAs(UnmanagedType.LPStr)] string value2, [MarshalAs(UnmanagedType.LPStr)] string value3, [MarshalAs(UnmanagedType.LPStr)] string value4, [MarshalAs(UnmanagedType.LPStr)] string value5, [MarshalAs(UnmanagedType.LPStr)] string value6, [MarshalAs(UnmanagedType.LPStr)] string value7, [MarshalAs(UnmanagedType.LPStr)] string text1, [MarshalAs(UnmanagedType.LPStr)] string text2);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "PackAdjustNum")]
        private static extern int PackAdjustNum(int handle, AdjustmentKind kind, [MarshalAs(UnmanagedType.LPStr)] string description, int value1, int value2, int value3, int value4, int value5, int value6, int value7, [MarshalAs(UnmanagedType.LPStr)] string text1, [MarshalAs(UnmanagedType.LPStr)] string text2);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "PrintSubtotalTxt")]
        private static extern int PrintSubtotalTxt(int handle, [MarshalAs(UnmanagedType.LPStr)] string value, [MarshalAs(UnmanagedType.LPStr)] string text);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "PrintSubtotalNum")]
        private static extern int PrintSubtotalNum(int handle, int value, [MarshalAs(UnmanagedType.LPStr)] string text);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "PaymentTxt")]
        private static extern int PaymentTxt(int handle, [MarshalAs(UnmanagedType.LPStr)] string type, [MarshalAs(UnmanagedType.LPStr)] string value, [MarshalAs(UnmanagedType.LPStr)] string description, [MarshalAs(UnmanagedType.LPStr)] string total, [MarshalAs(UnmanagedType.LPStr)] string rest);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "PaymentNum")]
        private static extern int PaymentNum(int handle, int type, int value, [MarshalAs(UnmanagedType.LPStr)] string description, [MarshalAs(UnmanagedType.LPStr)] string total, [MarshalAs(UnmanagedType.LPStr)] string rest);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "PrintRecMessage")]
        private static extern int PrintRecMessage(int handle, MessageKind kind, [MarshalAs(UnmanagedType.LPStr)] string text);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "BeginNonFiscal")]
        private static extern int BeginNonFiscal(int handle);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "EndNonFiscal")]
        private static extern int EndNonFiscal(int handle, [MarshalAs(UnmanagedType.Bool)] bool print);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "BeginTraining")]
        private static extern int BeginTraining(int handle);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "EndTraining")]
        private static extern int EndTraining(int handle);

        [DllImport("eKasaEFoxComm.dll", EntryPoint = "PrintNormal")]
        private static extern int PrintNormal(int handle, [MarshalAs(UnmanagedType.LPStr)] string text);

        public int MaxPaymentSlots()
        {
            return 20;
        }

        public bool isTraceLoggingEnabled()
        {
            return traceEnabled;
        }

        public string getTraceDirectory()
        {
            return traceDirectory;
        }

        public string getTraceFileName()
        {
            return traceFileName;
        }

        public string getPaymentCashDescription()
        {
            return paymentCashDescription;
        }

        public string getPaymentCardDescription()
        {
            return paymentCardDescription;
        }

        public bool isMailSendingEnabled()
        {
            return mailSendingEnabled;
        }

        public string getMailRecipientFirst()
        {
            return mailRecipientFirst;
        }

        public string getMailRecipientSecond()
        {
            return mailRecipientSecond;
        }

        public bool isPrintDuplicateReceipt()
        {
            return printDuplicateReceipt;
        }

        public int getConnectionHandle()
        {
            return connectionHandle;
        }

        public bool isConnected()
        {
            return connected;
        }

        public string getDeviceStatusText()
        {
            return deviceStatusText;
        }

        public string getPrinterName()
        {
            return printerName;
        }

        public string getProtocolVersion()
        {
            return protocolVersion;
        }

        public bool isLicenceActive()
        {
            return licenceActive;
        }

        public string getFooterText()
        {
            return bonCountText;
        }

        public int GetStatus()
        {
            return deviceStatus;
        }

        public bool isRoundingEnabled()
        {
            return roundingEnabled;
        }

        public int getPaymentCount()
        {
            return paymentCount;
        }

        public string GetPaymentName(int index)
        {
            return paymentNames[index];
        }

        public void SetPaymentName(int index, string val)
        {
            paymentNames[index] = val;
        }

        public int getPaymentNamesLength()
        {
            return paymentNames.Length;
        }

        public List<string> getNontaxPaymentTypes()
        {
            return nontaxPaymentTypes;
        }

        public void setNontaxPaymentTypes(List<string> value)
        {
            nontaxPaymentTypes = value;
        }

        public string GetVatRateName(int index)
        {
            return vatRateNames[index];
        }

        public void SetVatRateName(int index, string val)
        {
            vatRateNames[index] = val;
        }

        public int getVatRateNamesLength()
        {
            return vatRateNames.Length;
        }

        public string getCashierName()
        {
            return cashierName;
        }

        public void setCashierName(string value)
        {
            cashierName = value;
        }

        public bool isPrintFiscalReceipt()
        {
            return printFiscalReceipt;
        }

        public bool isPrintPaymentsReport()
        {
            return printPaymentsReport;
        }

        public int getDailyClosureOrder()
        {
            return dotIndex;
        }

        public int getReceiptCountValue()
        {
            return dotIndex2;
        }

        public int getPrinterStatusCode()
        {
            return quantityDotIndex;
        }

        public int getStatusBitmap()
        {
            return quantityDotIndex2;
        }

        public bool GetIsOpen()
        {
            return businessDayOpen;
        }

        public DateTime GetDeviceTime()
        {
            return businessDayStart;
        }

        public bool isDailyClosureDue()
        {
            return dailyClosureDue;
        }

        public int GetCountDailyReport()
        {
            return dailyClosureCount;
        }

        public void SetCountDailyReport(int value)
        {
            dailyClosureCount = value;
        }

        public int getCounterReceiptValue()
        {
            return receiptCount;
        }

        public void setCounterReceiptValue(int value)
        {
            receiptCount = value;
        }

        public int getDepositCount()
        {
            return depositCount;
        }

        public void setDepositCount(int value)
        {
            depositCount = value;
        }

        public int getCounterTotal()
        {
            return returnCount;
        }

        public void setCounterTotal(int value)
        {
            returnCount = value;
        }

        public int getWithdrawalCount()
        {
            return withdrawalCount;
        }

        public void setWithdrawalCount(int value)
        {
            withdrawalCount = value;
        }

        public bool isLogoFlag()
        {
            return logoFlag;
        }

        public bool isJournalBackupAvailable()
        {
            return journalBackupAvailable;
        }

        public bool isPaperLow()
        {
            return deviceStatus == StatusPaperLow;
        }

        public bool isPaperOut()
        {
            return deviceStatus == StatusPaperOut;
        }

        public string getFooterRewritingSymbol()
        {
            return footerRewritingSymbol;
        }

        public void setFooterRewritingSymbol(string value)
        {
            footerRewritingSymbol = value;
        }

        public List<string> getTrailerLines()
        {
            return trailerLines;
        }

        public void setTrailerLines(List<string> value)
        {
            trailerLines = value;
        }

        public bool isPrintFooter()
        {
            return printFooter;
        }

        public bool isPrintFooterNegativeTotal()
        {
            return printFooterNegativeTotal;
        }

        public bool isCheckBoundItem()
        {
            return checkBoundItem;
        }

        public void setCheckBoundItem(bool value)
        {
            checkBoundItem = value;
        }

        public List<string> getBoundItems()
        {
            return boundItems;
        }

        public void setBoundItems(List<string> value)
        {
            boundItems = value;
        }

        public string getSeparatorLine()
        {
            return separatorLine;
        }

        public void setSeparatorLine(string value)
        {
            // The value is framed as " value -" and filled with '-' on the left up to 42
            // characters. "X" becomes 38 dashes followed by " X -". An empty value gives 39 dashes
            // and "  -". Longer text is not cut.
            separatorLine = (" " + value + " -").PadLeft(42, '-');
        }

        public int getJournalLineCount()
        {
            return journalLineCount;
        }

        public List<string> getHeaderLines()
        {
            return headerLines;
        }

        public void setHeaderLines(List<string> value)
        {
            headerLines = value;
        }

        public bool isPrintDeliveryNote()
        {
            return printDeliveryNote;
        }

        public void setPrintDeliveryNote(bool value)
        {
            printDeliveryNote = value;
        }

        /// <summary>
        /// Only the defaults set here apply before GetSettings runs. Fiscal receipt printing starts
        /// enabled.
        /// </summary>
        public EFoxFiscalPrinter(Logger eg)
        {
            logger = eg;
            traceEnabled = false;
            traceDirectory = string.Empty;
            traceFileName = string.Empty;
            mailSendingEnabled = false;
            mailRecipientFirst = string.Empty;
            mailRecipientSecond = string.Empty;
            connectionHandle = 0;
            connected = false;
            deviceStatusText = "Stav zariadenia nezistený.";
            printDuplicateReceipt = false;
            comPort = 0;
            bonCountText = string.Empty;
            cashierName = string.Empty;
            printFiscalReceipt = true;
            businessDayOpen = false;
            dailyClosureDue = false;
            logoFlag = false;
            journalBackupAvailable = false;
            separatorLine = string.Empty;
            printDeliveryNote = false;
            paymentCashDescription = string.Empty;
            paymentCardDescription = string.Empty;
            printPaymentsReport = false;
        }

        ~EFoxFiscalPrinter()
        {
        }

        public int InitFiscalPrinter(List<string> config)
        {
            setSeparatorLine(string.Empty);
            GetSettings(config);

            int err;
            bool outFlag;
            int journalDays;

            if (tcpEnabled)
            {
                int hFP = ConnectTCP(ipAddress + ":" + portNumber.ToString());
                if (hFP == 0) { return GetLastComError(0); }
                connectionHandle = hFP;

                logger.Log(DeviceName, "Komunikácia s fiškálom cez LAN otvorená na adrese a porte '" + ipAddress + ":" + portNumber + "'.");
                connected = true;
            }
            else if (rs232Enabled)
            {
                // The link address is fixed at 2. Error -204 states addresses below 2 are not
                // supported.
                int hFP = ConnectRS232("COM" + comPort.ToString(), baudRate, (byte)2);
                // A zero handle means no link, so the global last error is read with handle 0.
                if (hFP == 0) { return GetLastComError(0); }
                connectionHandle = hFP;

                logger.Log(DeviceName, "Komunikácia s fiškálom cez RS232 otvorená na porte 'COM" + comPort + ":" + baudRate + "'.");
                connected = true;
            }
            else
            {
                // The USB link is also addressed as a "COMn" virtual serial port.
                int hFP = ConnectUSB("COM" + comPort.ToString());
                if (hFP == 0) { return GetLastComError(0); }
                connectionHandle = hFP;

                logger.Log(DeviceName, "Komunikácia s fiškálom cez USB otvorená na porte 'COM" + comPort + "'.");
                connected = true;
            }

            err = ReadStatus();
            if (err != 0) { return err; }

            int status = deviceStatus;
            // Statuses 2..8 trigger a reset. The negative statuses (cover open, paper out or low,
            // closure needed) are only logged and start-up continues.
            if (status != StatusCleared)
            {
                if (status >= StatusSale && status <= StatusBusy)
                {
                    logger.Log(DeviceName, "   Reset fiškálnej tlačiarne.");
                    err = PerformResetPrinter();
                    if (err != 0) { return err; }

                    err = ReadStatus();
                    if (err != 0) { return err; }

                    if (deviceStatus == StatusCleared)
                        logger.Log(DeviceName, "Obsluhe bola zobrazená informácia, že fiškálna tlačiareň je po resete v základnom stave.");
                    else
                        logger.Log(DeviceName, "Obsluhe bola zobrazená informácia, že fiškálna tlačiareň je po resete v stave : " + deviceStatus + " - " + InterpretElectronicVatError(deviceStatus) + ".");
                }
                else
                {
                    logger.Log(DeviceName, "Fiškálna tlačiareň je v nedefinovanom stave : " + deviceStatus + " - " + InterpretElectronicVatError(deviceStatus) + ".");
                }
            }

            err = LoadDailyClosureCount();
            if (err != 0) { return err; }

            if (dailyClosureCount < 0)
            {
                logger.Log(DeviceName, "   Nesprávne vyčítaný počet denných uzávierok z fiškálnej tlačiarne !");
                return ResultError;
            }

            logger.Log(DeviceName, "   Počet denných uzávierok vo fiškálnej tlačiarni je : " + dailyClosureCount + ".");

            dailyClosureDue = false;
            err = GetDailyBalanceRequired(out outFlag);
            if (err != 0) { return err; }

            if (outFlag == true)
            {
                dailyClosureDue = true;
                logger.Log(DeviceName, "Obsluhe bol zobrazený oznam, že je potrebné vykonať dennú fiškálnu uzávierku.");
            }

            err = ReadProtocolVersion();
            if (err != 0) { return err; }

            err = LoadPaymentSettings();
            if (err != 0) { return err; }

            err = GetDPHlevels();
            if (err != 0) { return err; }

            // The font, logo, journal and header steps below are not fatal. Their results are
            // overwritten without a check.
            err = SetFP_FonAtrib();

            err = GetFlags_PrinterLLO();
            if (err != 0) { return err; }

            err = GetFlags_PrinterLLI();
            if (err != 0) { return err; }

            err = GetProp_PrtLogoFlags(out logoFlag);
            err = ReadJournalBackupInfo(out journalBackupAvailable);

            // The POS id is sent only when a cashier name was configured. SetPosId sends it after
            // an empty leading field.
            if (cashierName.Length > 0)
            {
                err = SetPosId(cashierName);
                if (err != 0) { return err; }
            }

            err = LoadHeaderLines();

            // A failed journal size read is logged and leaves journalLineCount at -1 instead of
            // failing start-up.
            err = GetJournalStorageInfo(1, out journalDays, out journalLineCount);
            if (err != 0)
            {
                string str_err = string.Empty;
                ReadErrorText(err, out str_err);
                logger.Log(DeviceName, "   Pri vyčítaní počtu riadkov, ktoré obsahuje žurnál pred tlačením dokumentu nastala chyba : "
                    + err + " - " + str_err + ".");
                journalLineCount = -1;
            }
            else
            {
                logger.Log(DeviceName, "   Vyčítanie počtu riadkov, ktoré obsahuje žurnál pred tlačením dokumentu : " + journalLineCount + ".");
            }

            return 0;
        }

        public int Open(List<string> config)
        {
            // These defaults are set before parsing, so the configuration can override them on
            // every connect.
            taxPayer = true;
            zeroTaxLevelIndex = -1;
            setSeparatorLine(string.Empty);
            GetSettings(config);

            int err, hFP;

            if (tcpEnabled)
            {
                hFP = ConnectTCP(ipAddress + ":" + portNumber.ToString());
                if (hFP == 0) { return GetLastComError(0); }
                connectionHandle = hFP;
                logger.Log(DeviceName, "Komunikácia s fiškálom cez LAN otvorená na adrese a porte '" + ipAddress + ":" + portNumber + "'.");
                connected = true;
            }
            else if (rs232Enabled)
            {
                hFP = ConnectRS232("COM" + comPort.ToString(), baudRate, (byte)2);
                if (hFP == 0) { return GetLastComError(0); }
                connectionHandle = hFP;
                logger.Log(DeviceName, "Komunikácia s fiškálom cez RS232 otvorená na porte 'COM" + comPort + ":" + baudRate + "'.");
                connected = true;
            }
            else
            {
                hFP = ConnectUSB("COM" + comPort.ToString());
                if (hFP == 0) { return GetLastComError(0); }
                connectionHandle = hFP;
                logger.Log(DeviceName, "Komunikácia s fiškálom cez USB otvorená na porte 'COM" + comPort + "'.");
                connected = true;
            }

            err = ReadStatus();
            if (err != 0) { return err; }

            int status = deviceStatus;
            if (status != StatusCleared)
            {
                if (status >= StatusSale && status <= StatusBusy)
                {
                    logger.Log(DeviceName, "   Reset fiškálnej tlačiarne.");
                    err = PerformResetPrinter();
                    if (err != 0)
                    {
                        // Error 226's own text says endFiscalReceipt must be called again. So the
                        // pending receipt is finished through EndFiscalReceipt, and start-up
                        // continues only if that succeeds. Any other reset error ends start-up.
                        if (err == 226)
                        {
                            string uid, okp, other;
                            if (EndFiscalReceipt(true, out uid, out okp, out other) != 0) { return err; }
                        }
                        else
                        {
                            return err;
                        }
                    }

                    err = ReadStatus();
                    if (err != 0) { return err; }

                    if (deviceStatus == StatusCleared)
                        logger.Log(DeviceName, "Fiškálna tlačiareň je po resete v základnom stave.");
                    else
                        logger.Log(DeviceName, "Fiškálna tlačiareň je po resete v stave : " + deviceStatus + " - " + InterpretElectronicVatError(deviceStatus) + ".");
                }
                else
                {
                    logger.Log(DeviceName, "Fiškálna tlačiareň je v nedefinovanom stave : " + deviceStatus + " - " + InterpretElectronicVatError(deviceStatus) + ".");
                }
            }

            err = ReadProtocolVersion();
            if (err != 0) { return err; }

            err = LoadPaymentSettings();
            if (err != 0) { return err; }

            try
            {
                // VAT level names are read only for non-tax payers. Only the zero-level check in
                // SaleItem and AdjustItem needs them.
                if (!taxPayer)
                {
                    logger.Log("Daňové hladiny:", TerminalMode.Extended, DeviceName);
                    err = GetDPHlevels();
                    if (err != 0) { return err; }

                    for (int i = 1; i <= 7; i++)
                    {
                        logger.Log("   " + GetVatRateName(i) + ".", TerminalMode.Extended, DeviceName);
                    }
                }
            }
            catch (Exception ex) { logger.Log(ex.Message, TerminalMode.Custom, DeviceName); }

            if (cashierName.Length > 0)
            {
                err = SetPosId(cashierName);
                if (err != 0) { return err; }
            }

            err = SetFP_FonAtrib();
            // Bitmap property writes use the configured values and their errors are ignored.
            err = SetProperty28(headerBitmap);
            err = SetProperty29(trailerBitmap);

            err = LoadHeaderLines();

            if (err != 0)
            {
                string strErr = string.Empty;
                ReadErrorText(err, out strErr);
                logger.Log(DeviceName, "   Pri načítaní hlavičky z fiškálnej tlačiarne nastala chyba : " + err + " - " + strErr + ".");
            }

            err = LoadTrailerLines();

            if (err != 0)
            {
                string strErr = string.Empty;
                ReadErrorText(err, out strErr);
                logger.Log(DeviceName, "   Pri načítaní pätičky z fiškálnej tlačiarne nastala chyba : " + err + " - " + strErr + ".");
            }

            return 0;
        }

        public int Close()
        {
            // The closure-due flag is refreshed while the link is still open. A failure here keeps
            // the old value and does not stop the disconnect.
            bool b_x;
            int err;

            err = GetDailyBalanceRequired(out b_x);
            if (err == 0)
            {
                dailyClosureDue = b_x;
            }

            setSeparatorLine(string.Empty);

            if (connected == true && connectionHandle != 0)
            {
                // connected is cleared even when Disconnect fails. The handle is then kept and the
                // error returned.
                err = Disconnect(connectionHandle);
                connected = false;
                if (err != 0) { return err; }
            }

            logger.Log(DeviceName, "Komunikácia s fiškálom zatvorená.");

            connected = false;
            connectionHandle = 0;
            return 0;
        }

        public int ErrorCashText(string documentDescription, decimal cashSum, string cardSum)
        {
            int err;
            string strRes;

            err = SendCommand("beginFiscalReceipt", "3\t" + documentDescription, out strRes);
            if (err != 0)
            {
                return err;
            }

            err = SendCommand("printRecCash", FormatDecimal(cashSum), out strRes);
            if (err != 0)
            {
                return err;
            }

            if (!string.IsNullOrEmpty(cardSum))
                err = PrintRecMessage(2, cardSum);

            err = SendCommand("endFiscalReceipt", "1", out strRes);
            if (err != 0)
            {
                return err;
            }

            return 0;
        }

        public int PrintCardReceipt(string documentDescription, decimal cashSum, string cardSum)
        {
            int err;
            string strRes;

            err = SendCommand("beginFiscalReceipt", "4\t" + documentDescription, out strRes);
            if (err != 0)
            {
                return err;
            }

            err = SendCommand("printRecCash", FormatDecimal(cashSum), out strRes);
            if (err != 0)
            {
                return err;
            }

            if (!string.IsNullOrEmpty(cardSum))
                err = PrintRecMessage(2, cardSum);

            err = SendCommand("endFiscalReceipt", "1", out strRes);
            if (err != 0)
            {
                return err;
            }

            return 0;
        }

        public int BeginSaleReceipt(string str)
        {
            // receiptState becomes 1 here and 3 in BeginSimpleInvoice. Neither value is read
            // elsewhere.
            int err = BeginReceipt(connectionHandle, ItemOperation.Sale, ReceiptKind.Standard, str);
            if (err != 0) { return err; }
            receiptState = 1;
            return 0;
        }

        public int BeginReturn(string str)
        {
            return BeginSaleReceipt(str);
        }

        public int BeginSimpleInvoice(string documentDescription)
        {
            int err = BeginReceipt(connectionHandle, ItemOperation.Discount, ReceiptKind.Standard, documentDescription);
            if (err != 0) { return err; }
            receiptState = 3;
            return 0;
        }

        public int BeginCashIn(string documentDescription)
        {
            int err;
            string strRes;

            err = SendCommand("beginFiscalReceipt", "3\t1\t" + documentDescription, out strRes);
            if (err != 0)
            {
                return err;
            }

            return 0;
        }

        public int BeginCashOut(string documentDescription)
        {
            int err;
            string strRes;

            err = SendCommand("beginFiscalReceipt", "4\t1\t" + documentDescription, out strRes);
            if (err != 0)
            {
                return err;
            }

            return 0;
        }

        public int SaleItem(int entityType, string itemDescription, int quantity, int intUnitPrice, int intVATRate, int adjustment,
            string department, string goodsCode, string additionalInformation, string reserved, string referenceNumber)
        {
            int err;
            PaymentType ttAdjust = PaymentType.Unspecified;
            try
            {
                // A non-tax payer with a configured zero level has every item moved to that level
                // with vatAdjust Check. The level's display name, built by GetDPHlevels from type
                // 2, must contain "nezdaniteľná", or the item is refused with -1.
                if (!taxPayer && zeroTaxLevelIndex != -1)
                {
                    // If the name was never loaded (null) or the index lies outside 0..7, the
                    // exception is caught and only logged. The item is then sent with the caller's
                    // rate.
                    if (!GetVatRateName(zeroTaxLevelIndex).Contains("nezdaniteľná"))
                    {
                        logger.Log("Nulová daňová hladina (ZeroTaxLevelIndex = " + zeroTaxLevelIndex + ") pre neplatiteľa dane (TaxPayer = false) nie je v eKasa " +
                            "EFox typu nezdaniteľná (2 = FP_VF_NONTAXABLE) !!!", TerminalMode.Extended, DeviceName);
                        return -1;
                    }

                    intVATRate = zeroTaxLevelIndex;
                    ttAdjust = PaymentType.Check;
                }
            }
            catch (Exception ex) { logger.Log(ex.Message, TerminalMode.Custom, DeviceName); }

            // The description is cut to 80 characters before sending.
            if (itemDescription.Length > 80) { itemDescription = itemDescription.Substring(0, 80); }

            err = SaleItemNum(connectionHandle, (SaleKind)entityType, itemDescription, quantity, intUnitPrice, intVATRate, ttAdjust, adjustment, department, referenceNumber, goodsCode, additionalInformation);
            if (err != 0) { return err; }
            // receiptState 2 is read only by Payment, to decide whether property 37 is
            // sent.
            if (entityType == 3) { receiptState = 2; }

            return 0;
        }

        public int AdjustItem(int entityType, string itemDescription, int adjustmentValue, int intVATRate, string department, string goodsCode)
        {
            int err;
            PaymentType ttAdjust = PaymentType.Unspecified;
            try
            {
                if (!taxPayer && zeroTaxLevelIndex != -1)
                {
                    if (!GetVatRateName(zeroTaxLevelIndex).Contains("nezdaniteľná"))
                    {
                        logger.Log("Nulová daňová hladina (ZeroTaxLevelIndex = " + zeroTaxLevelIndex + ") pre neplatiteľa dane (TaxPayer = false) nie je v eKasa " +
                            "EFox typu nezdaniteľná (2 = FP_VF_NONTAXABLE) !!!", TerminalMode.Extended, DeviceName);
                        return -1;
                    }

                    intVATRate = zeroTaxLevelIndex;
                    ttAdjust = PaymentType.Check;
                }
            }
            catch (Exception ex) { logger.Log(ex.Message, TerminalMode.Custom, DeviceName); }

            err = ItemAdjustNum(connectionHandle, (AdjustmentKind)entityType, itemDescription, adjustmentValue, intVATRate, ttAdjust, department, goodsCode);
            if (err != 0) { return err; }

            return 0;
        }

        public int AdjustTotal(FiscalBatchProcessing.enmAdjustmentType adjustmentType, decimal adjustmentValue, string adjustDescription, decimal? percentageDiscount = null,
            decimal? adjustAmount = null, decimal? taxBase = null, decimal? vatRate = null, decimal? calculatedTax = null)
        {
            try
            {
                logger.Log("AdjustTotal(" + adjustmentType + ", " + adjustmentValue + ", " + adjustDescription + ", " + percentageDiscount + ", " + adjustAmount + ", " + taxBase + ", " + vatRate + ", " + calculatedTax + ")", TerminalMode.Extended, DeviceName);
                return -2;
            }
            catch (Exception ex)
            {
                logger.Log(string.Format("AdjustItem() Exception: {0} - {1} !", ex.HResult, ex.Message), TerminalMode.Custom, DeviceName);
                return -2;
            }
        }

        public int Payment(int entityType, int paymentValue, int paymentTypeIndex, string paymentDescription, string total, string rest)
        {
            // Index 4 is folded into 3 before anything else. This happens ahead of the
            // cash-rounding comparison and ahead of the value sent as property 37 and as the
            // description.
            if (paymentTypeIndex == 4) { paymentTypeIndex = 3; }

            int err;
            string strDescr;
            if (roundingEnabled == true)
            {
                // cashPaymentIndex is set only by LoadPaymentEntries, which runs for protocol 3
                // and above. Otherwise it stays 0 and no index from 1 up matches it.
                if (cashPaymentIndex == paymentTypeIndex)
                {
                    if (licenceActive == true)
                    {
                        // The payment value arrives in thousandths, so 12345 becomes 12.345. After
                        // rounding, ToCents(…, 3) turns it back into thousandths.
                        decimal cashValue = ((decimal)paymentValue / 1000);
                        decimal adjValue;
                        // A cash amount of 0.01 or 0.02 would round down to 0.00 under the general
                        // rule (0.01 / 0.05 = 0.2, which rounds to 0). These two cases push it up
                        // to 0.05 instead, so a small cash payment never becomes zero.
                        if (cashValue == 0.01M)
                        {
                            adjValue = 0.04M;
                        }
                        else if (cashValue == 0.02M)
                        {
                            adjValue = 0.03M;
                        }
                        else
                        {
                            // This rounds to the nearest 0.05. Example: 12.345 / 0.05 = 246.9,
                            // which rounds to 247, giving 12.35 and an adjustment of +0.005.
                            // Math.Round on decimal uses banker's rounding, so exact midpoints go
                            // to the even multiple: 0.125 gives 2.5, then 2, then 0.10. 0.175
                            // gives 3.5, then 4, then 0.20.
                            adjValue = Math.Round(cashValue / 0.05M) * 0.05M - cashValue;
                        }

                        if (adjValue != 0)
                        {
                            cashValue += adjValue;
                            paymentValue = ToCents(cashValue, 3);
                            logger.Log(DeviceName, "   Varovanie : Poslaná hodnota hotovosti bola zaokrúhlená (" + adjValue + ") na " + cashValue + " !");
                        }
                        else
                        {
                            logger.Log(DeviceName, "   Zaokrúhlenie = " + adjValue + " ... paymentValue = " + cashValue + " !");
                        }
                    }
                    else
                    {
                        logger.Log(DeviceName, "   Varovanie : Licencia na zaokrúhľovanie nie je aktívna !");
                    }
                }
                // When rounding is enabled, the device gets the payment slot number as text, not
                // the caller's description.
                strDescr = paymentTypeIndex.ToString();
            }
            else
            {
                strDescr = paymentDescription;
            }

            // Property 37 is sent only while receiptState is 2. SaleItem sets that state
            // after an item with entityType 3.
            if ((receiptState == 2) && (roundingEnabled == true))
            {
                err = SetProperty37(paymentTypeIndex);
                if (err != 0) { return err; }
            }

            err = PaymentNum(connectionHandle, entityType, paymentValue, strDescr, total, rest);
            if (err != 0) { return err; }
            return 0;
        }

        public int PrintRecMessage(int arg1, string str)
        {
            int err = PrintRecMessage(connectionHandle, (MessageKind)arg1, str);
            if (err != 0) { return err; }
            return 0;
        }

        public int PrintRecCash(decimal cashValue, int whichTotalSum, string str)
        {
            int err;
            string strRes;
            err = SendCommand("printRecCash", FormatDecimal(cashValue) + "\t" + whichTotalSum.ToString(), out strRes);
            if (err != 0) { return err; }
            return 0;
        }

        public int PrintDuplicateReceipt4()
        {
            string str;
            int err = SendCommand("printDuplicateReceipt", "", out str);
            if (err != 0) { return err; }
            return 0;
        }

        public int PrintRecVoid()
        {
            string str;
            int err = SendCommand("printRecVoid", "", out str);
            if (err != 0) { return err; }
            return 0;
        }

        public int ReceiptRoundingCash(int payCode, int paymentValue, string paymentName)
        {
            try
            {
                logger.Log("ReceiptRoundingCash(" + payCode + ", " + paymentValue + ", \"" + paymentName + "\")", TerminalMode.Extended, DeviceName);

                int err;
                decimal cashCancel;
                // Without an active rounding licence this fails with the local code -29006 before
                // the device is queried. ReadErrorText knows both -29006 and -29005.
                if (licenceActive == false)
                {
                    err = -29006;
                    string strErr = string.Empty;
                    ReadErrorText(err, out strErr);
                    logger.Log("Nastala chyba : " + err + " - " + strErr + ".", TerminalMode.LegacyExtended, DeviceName);
                    return err;
                }

                err = GetRecRoundingTotal(out cashCancel);
                if (err != 0)
                {
                    string strErr = string.Empty;
                    ReadErrorText(err, out strErr);
                    logger.Log("Nastala chyba : " + err + " - " + strErr + ".", TerminalMode.LegacyExtended, DeviceName);
                    return err;
                }

                logger.Log("RecRoundingTotal (eKasa) = " + cashCancel, TerminalMode.Extended, DeviceName);

                // The caller's value must equal the device's rounding total in thousandths. A
                // device total of 0.03 must arrive as 30. Any other value returns the local code
                // -29005.
                if (paymentValue != ToCents(cashCancel, 3))
                {
                    err = -29005;
                    string strErr = string.Empty;
                    ReadErrorText(err, out strErr);
                    logger.Log("Nastala chyba : " + err + " - " + strErr + ".", TerminalMode.LegacyExtended, DeviceName);
                    return err;
                }

                return 0;
            }
            catch (Exception ex)
            {
                logger.Log("Exception ReceiptRoundingCash()): " + ex.Message, TerminalMode.Custom, DeviceName);
                return -2;
            }
        }

        private int GetRecRoundingTotal(out decimal dayTotal)
        {
            dayTotal = default(decimal);
            int err;
            string str;

            // Device numbers use '.' as the decimal separator regardless of the current culture.
            NumberFormatInfo numForm = new NumberFormatInfo();
            numForm.NumberDecimalSeparator = ".";
            err = SendCommand("getData", "16\t0", out str);
            if (err != 0) { return err; }

            // Only the first tab-separated field is read. It is parsed with '.' as the decimal
            // separator, so the result does not depend on the machine culture.
            dayTotal = decimal.Parse(str.Split('\t')[0], numForm);
            return 0;
        }

        public int EndFiscalReceipt(bool isRepeatReq, out string cu_value, out string cuo_value, out string cur_value)
        {
            cu_value = string.Empty;
            cuo_value = string.Empty;
            cur_value = string.Empty;

            // On 601 this waits 8 seconds and retries once. A second failure of any kind is
            // returned as is.
            int err = EndFiscalReceipt(connectionHandle, isRepeatReq);
            if (err == 601)
            {
                logger.Log("Error: 601 - Nastala chyba komunikácie s ChDÚ.", TerminalMode.LegacyExtended, DeviceName);
                Thread.Sleep(8000);
                logger.Log("Pokus o opätovné ukončenie fiškálneho dokladu.", TerminalMode.LegacyExtended, DeviceName);
                err = EndFiscalReceipt(connectionHandle, isRepeatReq);
                if (err != 0) { return err; }
            }

            // Only after a successful end are fields 3 and 4 of the last registered receipt
            // returned; the log calls them UID and OKP. cur_value always stays empty. A response
            // with fewer than five fields throws IndexOutOfRangeException.
            if (err == 0)
            {
                string str;
                err = SendCommand("getLastRegisteredReceiptInfo", "", out str);
                if (err != 0) { return err; }

                cu_value = str.Split('\t')[3];
                logger.Log("UID: " + cu_value, TerminalMode.Extended, DeviceName);

                cuo_value = str.Split('\t')[4];
                logger.Log("OKP: " + cuo_value, TerminalMode.Extended, DeviceName);

                return 0;
            }

            return err;
        }

        public int BeginNonFiscal()
        {
            int err = BeginNonFiscal(connectionHandle);
            if (err != 0) { return err; }
            return 0;
        }

        public int PrintHeaderLines()
        {
            // Header lines are printed padded to 42 characters and followed by one blank line.
            // That blank line is printed only when the list is not empty.
            foreach (string headerLine in headerLines)
            {
                if (!string.IsNullOrEmpty(headerLine))
                {
                    int err = PrintNormal(headerLine.PadRight(42));
                    if (err != 0)
                    {
                        return err;
                    }
                }
            }
            if (headerLines.Count > 0)
            {
                int err = PrintNormal("".PadRight(42));
                if (err != 0)
                {
                    return err;
                }
            }
            return 0;
        }

        public int PrintNormal(string valuePrint)
        {
            string val = valuePrint;
            // An empty text is replaced by one space, so PrintNormal never receives an empty
            // string.
            if (string.IsNullOrEmpty(val))
            {
                val = " ";
            }
            int err = PrintNormal(connectionHandle, val);
            if (err != 0)
            {
                return err;
            }
            return 0;
        }

        public int PrintFooterLines()
        {
            // This mirrors PrintHeaderLines: a blank line first, then the non-empty footer lines
            // padded to 42.
            if (trailerLines.Count > 0)
            {
                int err = PrintNormal("".PadRight(42));
                if (err != 0)
                {
                    return err;
                }
            }
            foreach (string footerLine in trailerLines)
            {
                if (!string.IsNullOrEmpty(footerLine))
                {
                    int err = PrintNormal(footerLine.PadRight(42));
                    if (err != 0)
                    {
                        return err;
                    }
                }
            }
            return 0;
        }

        public int EndNonFiscal(bool print)
        {
            int err = EndNonFiscal(connectionHandle, print);
            if (err != 0) { return err; }
            return 0;
        }

        public int GetProp_Header(out int result)
        {
            result = 0;
            int err;
            string str;

            err = SendCommand("getProperty", "18", out str);
            if (err != 0) { return err; }
            // Property replies carry the value in field 1. A reply with fewer fields throws
            // IndexOutOfRangeException to the caller, as in every parser here.
            result = int.Parse(str.Split('\t')[1]);

            return 0;
        }

        public int LoadHeaderLines()
        {
            // The list is cleared first, so a failure part way leaves only the lines read so far.
            // Empty lines from the device are dropped.
            headerLines.Clear();
            int err;
            int result = 0;
            err = GetProp_Header(out result);
            if (err != 0) { return err; }

            if (result > 0)
            {
                for (int i = 1; i <= result; i++)
                {
                    string str;
                    err = SendCommand("getHeaderLine", i.ToString(), out str);
                    if (err != 0) { return err; }

                    string strLine = str.Split('\t')[1];
                    if (!string.IsNullOrEmpty(strLine))
                    {
                        strLine = strLine.Trim();
                        // This centres the line in 42 columns. "SHOP" (4 characters) is padded
                        // left to 23, leaving 19 spaces on each side after PadRight(42). An odd
                        // length puts the extra space on the right.
                        strLine = strLine.PadLeft(21 + (strLine.Length / 2));
                        headerLines.Add(strLine);
                    }
                }
            }

            return 0;
        }

        public int GetProp_Trailer(out int result)
        {
            result = 0;
            int err;
            string str;

            err = SendCommand("getProperty", "19", out str);
            if (err != 0) { return err; }
            result = int.Parse(str.Split('\t')[1]);

            return 0;
        }

        public int LoadTrailerLines()
        {
            trailerLines.Clear();
            int err;
            int result = 0;
            err = GetProp_Trailer(out result);
            if (err != 0) { return err; }

            if (result > 0)
            {
                for (int i = 1; i <= result; i++)
                {
                    string str;
                    err = SendCommand("getTrailerLine", i.ToString(), out str);
                    if (err != 0) { return err; }

                    string strLine = str.Split('\t')[1];
                    if (!string.IsNullOrEmpty(strLine))
                    {
                        strLine = strLine.Trim();
                        strLine = strLine.PadLeft(21 + (strLine.Length / 2));
                        trailerLines.Add(strLine);
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Every device command goes through here. A non-zero send result is returned unchanged. A
        /// negative read result is also an error, but any non-negative read result counts as
        /// success. The reply is read into a 2048-character buffer.
        /// </summary>
        public int SendCommand(string command, string data, out string str)
        {
            str = "";
            int err = SendCommand(connectionHandle, command, data);
            if (err != 0) { return err; }
            StringBuilder response = new StringBuilder(2048);
            err = GetLastCommandResponse(connectionHandle, response, response.Capacity);
            if (err < 0)
            {
                return err;
            }
            str = response.ToString();
            return 0;
        }

        public int ClearDisplay(int zone)
        {
            int err;
            string str;

            err = SendCommand("clearDisplay", zone.ToString(), out str);
            if (err != 0) { return err; }

            return 0;
        }

        public int DisplayTextAt(int row, int column, string str)
        {
            int err;
            string strRes;

            err = SendCommand("displayTextAt", row + "\t" + column + "\t" + str, out strRes);
            if (err != 0) { return err; }

            return 0;
        }

        public int OpenDrawer(int drawer)
        {
            int err;
            string str;

            err = SendCommand("openDrawer", drawer.ToString(), out str);
            if (err != 0) { return err; }

            return 0;
        }

        public int SetPosId(string pOS_ID)
        {
            int err;
            string str;

            err = SendCommand("setPOSID", "\t" + pOS_ID, out str);
            if (err != 0) { return err; }

            return 0;
        }

        public int SetProperty37(int value)
        {
            int err;
            string str;

            err = SendCommand("setProperty", "37\t" + value, out str);
            if (err != 0) { return err; }

            return 0;
        }

        public int SetProperty28(int value)
        {
            int err;
            string str;

            err = SendCommand("setProperty", "28\t" + value, out str);
            if (err != 0) { return err; }

            return 0;
        }

        public int SetProperty29(int value)
        {
            int err;
            string str;

            err = SendCommand("setProperty", "29\t" + value, out str);
            if (err != 0) { return err; }

            return 0;
        }

        public int PrintCopy(string receiptType, int par, int par2)
        {
            try
            {
                // Only "LAST" and "OTHER" are accepted. Any other text returns -1 without
                // contacting the device.
                if (receiptType == "LAST")
                {
                    int err = PrintDuplicateReceipt4();
                    if (err != 0)
                    {
                        string strErr = string.Empty;
                        ReadErrorText(err, out strErr);
                        logger.Log(DeviceName, string.Format("PrintDuplicateReceipt(...) - Error: {0} - {1}", err, strErr));
                        return err;
                    }
                }
                else if (receiptType == "OTHER")
                {
                    int err = PrintDocumentCopy(par, par2);
                    if (err != 0)
                    {
                        string strErr = string.Empty;
                        ReadErrorText(err, out strErr);
                        logger.Log(DeviceName, string.Format("Print_Document_Copy(...) - Error: {0} - {1}", err, strErr));
                        return err;
                    }
                }
                else
                {
                    return -1;
                }
            }
            catch (Exception ex)
            {
                logger.Log(DeviceName, string.Format("PrintCopy({0}, ...) - Exception: {1} - {2}",
                    receiptType, ex.HResult, ex.Message));
                return -2;
            }
            return 0;
        }

        public int PrintDailyReport(string reportType)
        {
            int err;
            string command = string.Empty;
            switch (reportType)
            {
                case "Z":
                    command = "printZReport";
                    break;
                case "X":
                    command = "printXReport";
                    break;
                // -29001 is the local code ReadErrorText describes as an unknown closure type.
                default:
                    return -29001;
            }
            string str;
            err = SendCommand(command, "", out str);
            if (err != 0) { return err; }
            return 0;
        }

        public int PrintDateRangeReport(DateTime from, DateTime to, string printingNonfinancial)
        {
            switch (printingNonfinancial)
            {
                case "S":
                    int err = PrintReportTimePeriod(from, to);
                    if (err != 0) { return err; }
                    break;

                default:
                    return -29001;
            }
            return 0;
        }

        /// <summary>
        /// This builds a 42-column closure summary from device counters and gives it back in report.
        /// Each failed read is logged through ReadErrorText and leaves that part at its zero or empty
        /// default. The method returns 0 in every case.
        /// </summary>
        public int BuildDailyClosureReport(out string report)
        {
            string str = string.Empty;
            int err;
            DateTime dtActualTime = DateTime.Now;
            err = ReadDateTime((byte)4, out dtActualTime);
            if (err != 0)
            {
                string strErr = string.Empty;
                ReadErrorText(err, out strErr);
            }

            string strState = "zatvorený";
            if (businessDayOpen == true)
            {
                DateTime dtCashier = DateTime.Now;
                err = ReadDateTime((byte)6, out dtCashier);
                if (err != 0)
                {
                    string strErr = string.Empty;
                    ReadErrorText(err, out strErr);
                }
                strState = dtCashier.ToString("dd-MM-yyyy");
            }

            decimal decDayTotal = default(decimal);
            err = GetCumulativeTotal(out decDayTotal);
            if (err != 0)
            {
                string strErr = string.Empty;
                ReadErrorText(err, out strErr);
            }

            string strOrder = string.Empty;
            err = GetFP_Order(out strOrder);
            if (err != 0)
            {
                string strErr = string.Empty;
                ReadErrorText(err, out strErr);
            }

            string strOrderReceipt = string.Empty;
            err = GetFP_OrderReceipt(out strOrderReceipt);
            if (err != 0)
            {
                string strErr = string.Empty;
                ReadErrorText(err, out strErr);
            }

            str += string.Empty.PadRight(42) + Environment.NewLine;
            foreach (string strHeadLine in headerLines)
            {
                if (!string.IsNullOrEmpty(strHeadLine))
                {
                    str += strHeadLine.PadRight(42) + Environment.NewLine;
                }
            }

            str += strOrder.PadLeft(26).PadRight(42) + Environment.NewLine;
            str += "******************* X ********************" + Environment.NewLine;
            str += "            Finančná uzávierka            " + Environment.NewLine;
            str += "                Prehľadová                " + Environment.NewLine;
            str += "******************************************" + Environment.NewLine;
            // The pattern label.PadRight(42 - value length) + value right-aligns the value at
            // column 42. A closure count of 157 gives a 39-character label followed by "157".
            str += "Počet denných uzávierok".PadRight(42 - dailyClosureCount.ToString().Length) + dailyClosureCount + Environment.NewLine;
            str += "Obchodný deň".PadRight(42 - strState.Length) + strState + Environment.NewLine;
            str += "Kumulovaný obrat".PadRight(42 - decDayTotal.ToString("0.00").Length) + decDayTotal.ToString("0.00") + Environment.NewLine;
            str += "******************************************" + Environment.NewLine;
            str += "Sadzba                DPH            Obrat" + Environment.NewLine;

            string strTotalLine = string.Empty;
            // Index 0 is the all-rates total. It is held back and printed after the seven rate
            // lines.
            for (int i = 0; i <= 7; i++)
            {
                string strLine = string.Empty;
                err = GetVatLine(i, out strLine);
                if (err != 0)
                {
                    string strErr = string.Empty;
                    ReadErrorText(err, out strErr);
                }
                if (i == 0)
                {
                    strTotalLine = strLine;
                }
                else
                {
                    str += strLine + Environment.NewLine;
                }
            }
            str += strTotalLine + Environment.NewLine;

            str += "******************************************" + Environment.NewLine;

            int iCountDocuments = 0;
            err = ReadReceiptCount(out iCountDocuments);
            if (err != 0)
            {
                string strErr = string.Empty;
                ReadErrorText(err, out strErr);
            }

            int iCountReturn = 0;
            decimal decReturn = default(decimal);
            err = GetOutMoneyPaymentCode(out iCountReturn, out decReturn);
            if (err != 0)
            {
                string strErr = string.Empty;
                ReadErrorText(err, out strErr);
            }

            int iCountInvoice = 0;
            decimal decInvoice = default(decimal);
            err = GetReceiptCounter(out iCountInvoice, out decInvoice);
            if (err != 0)
            {
                string strErr = string.Empty;
                ReadErrorText(err, out strErr);
            }

            int iCountInvoiceReturn = 0;
            decimal decInvoiceReturn = default(decimal);
            err = GetTrainingReceiptCounter(out iCountInvoiceReturn, out decInvoiceReturn);
            if (err != 0)
            {
                string strErr = string.Empty;
                ReadErrorText(err, out strErr);
            }

            int iReturnTotalCount = iCountReturn + iCountInvoiceReturn;
            // Returns are shown negative. Returns of 10.00 and invoice returns of 5.00 print as
            // -15.00 in both the Vrátenie and Záporný obrat lines.
            decimal decReturnTotal = decimal.MinusOne * (decReturn + decInvoiceReturn);
            decimal decNegativeTurnover = decimal.MinusOne * (decReturn + decInvoiceReturn);
            // Invoice counts add the returned invoices, but amounts subtract them. 2 invoices of
            // 100.00 with 1 return of 5.00 print as 3x and 95.00.
            int iInvoiceTotalCount = iCountInvoice + iCountInvoiceReturn;
            decimal decInvoiceTotal = decInvoice - decInvoiceReturn;

            // These rows always print a fixed zero entry after a 23-character label, filling the
            // line to 42.
            string strIncomesPayment = "0x             0,00";
            // The count plus "x" ends at column 25: "Počet dokladov" is padded to 22, then "12"
            // and "x" follow. The amount is then right-aligned at column 42.
            str += ("Počet dokladov".PadRight(24 - iCountDocuments.ToString().Length) + iCountDocuments.ToString() + "x").PadRight(42) + Environment.NewLine;
            str += "Neplatné doklady".PadRight(23) + strIncomesPayment + Environment.NewLine;
            str += ("Vrátenie".PadRight(24 - iReturnTotalCount.ToString().Length) + iReturnTotalCount.ToString() + "x").PadRight(42 - decReturnTotal.ToString("0.00").Length) + decReturnTotal.ToString("0.00") + Environment.NewLine;
            str += "Záporné položky".PadRight(23) + strIncomesPayment + Environment.NewLine;
            str += "Zľava".PadRight(23) + strIncomesPayment + Environment.NewLine;
            str += "Záporný obrat".PadRight(42 - decNegativeTurnover.ToString("0.00").Length) + decNegativeTurnover.ToString("0.00") + Environment.NewLine;
            str += "Storno".PadRight(23) + strIncomesPayment + Environment.NewLine;
            str += ("Faktúry".PadRight(24 - iInvoiceTotalCount.ToString().Length) + iInvoiceTotalCount.ToString() + "x").PadRight(42 - decInvoiceTotal.ToString("0.00").Length) + decInvoiceTotal.ToString("0.00") + Environment.NewLine;
            str += "******************************************" + Environment.NewLine;

            // Per-payment sections are added only when rounding, and with it the payment list, is
            // enabled.
            if (roundingEnabled == true)
            {
                string strHeaderPayment = string.Empty;
                err = GetNonCashPaymentsReport(out strHeaderPayment);
                if (err != 0)
                {
                    string strErr = string.Empty;
                    ReadErrorText(err, out strErr);
                }

                if (!string.IsNullOrEmpty(strHeaderPayment))
                {
                    str += strHeaderPayment;
                }
            }

            str += "******************************************" + Environment.NewLine;
            str += dtActualTime.ToString("dd-MM-yyyy                           HH:mm") + Environment.NewLine;
            str += strOrderReceipt.PadLeft(26).PadRight(42) + Environment.NewLine;

            for (int i = 1; i < 5; i++)
            {
                str += string.Empty.PadRight(42) + Environment.NewLine;
            }

            report = str;
            return 0;
        }

        private int GetNonCashPaymentsReport(out string header)
        {
            header = string.Empty;
            int err;
            string str;

            err = SendCommand("getProperty", "36", out str);
            if (err != 0) { return err; }

            // This also overwrites the paymentCount field with the device's current value.
            paymentCount = int.Parse(str.Split('\t')[1]);

            for (int i = 1; i <= paymentCount; i++)
            {
                err = SendCommand("getData", "26\t" + i, out str);
                if (err != 0) { return err; }
                string paymentName = str.Split('\t')[0];
                string strPayment = string.Empty;
                err = GetNonCashPayment(i, paymentName, out strPayment);
                if (err != 0) { return err; }
                if (!string.IsNullOrEmpty(strPayment))
                {
                    header += strPayment;
                }
            }

            return 0;
        }

        /// <summary>
        /// For one payment slot, each of the four counters (62, 64, 41, 42) is read. Its amount
        /// (11, 13, 8, 9) is read only when the count is above zero. The 42/9 amounts are printed
        /// negative and subtracted in the total.
        /// </summary>
        private int GetNonCashPayment(int extKindCount, string name, out string header)
        {
            header = string.Empty;
            int err;
            string str;
            string strLine = string.Empty;
            int usedCount = 0;

            NumberFormatInfo numForm = new NumberFormatInfo();
            numForm.NumberDecimalSeparator = ".";

            err = SendCommand("getData", "62\t" + extKindCount, out str);
            if (err != 0) { return err; }
            int cashierInCountPayment = int.Parse(str.Split('\t')[0]);
            decimal cashierInPayment = default(decimal);
            if (cashierInCountPayment > 0)
            {
                usedCount++;
                err = SendCommand("getData", "11\t" + extKindCount, out str);
                if (err != 0) { return err; }
                cashierInPayment = decimal.Parse(str.Split('\t')[0], numForm);
                // Same layout as the summary rows. "   Platba" padded to 23, then "3x", ends at
                // column 25; "30.00" then ends at column 42.
                strLine += ("   Platba".PadRight(24 - cashierInCountPayment.ToString().Length) + cashierInCountPayment + "x").PadRight(42 - cashierInPayment.ToString("0.00").Length) + cashierInPayment.ToString("0.00") + Environment.NewLine;
            }

            err = SendCommand("getData", "64\t" + extKindCount, out str);
            if (err != 0) { return err; }
            int cashierOutCountPayment = int.Parse(str.Split('\t')[0]);
            decimal cashierOutPayment = default(decimal);
            if (cashierOutCountPayment > 0)
            {
                usedCount++;
                err = SendCommand("getData", "13\t" + extKindCount, out str);
                if (err != 0) { return err; }
                cashierOutPayment = decimal.Parse(str.Split('\t')[0], numForm);
                strLine += ("   Výdavok".PadRight(24 - cashierOutCountPayment.ToString().Length) + cashierOutCountPayment + "x").PadRight(42 - cashierOutPayment.ToString("0.00").Length) + cashierOutPayment.ToString("0.00") + Environment.NewLine;
            }

            err = SendCommand("getData", "41\t" + extKindCount, out str);
            if (err != 0) { return err; }
            int cashierCountentryPayment = int.Parse(str.Split('\t')[0]);
            decimal cashierEntrytPayment = default(decimal);
            if (cashierCountentryPayment > 0)
            {
                usedCount++;
                err = SendCommand("getData", "8\t" + extKindCount, out str);
                if (err != 0) { return err; }
                cashierEntrytPayment = decimal.Parse(str.Split('\t')[0], numForm);
                strLine += ("   Vklad".PadRight(24 - cashierCountentryPayment.ToString().Length) + cashierCountentryPayment + "x").PadRight(42 - cashierEntrytPayment.ToString("0.00").Length) + cashierEntrytPayment.ToString("0.00") + Environment.NewLine;
            }

            err = SendCommand("getData", "42\t" + extKindCount, out str);
            if (err != 0) { return err; }
            int cashierCountPayment = int.Parse(str.Split('\t')[0]);
            decimal cashierPayment = default(decimal);
            if (cashierCountPayment > 0)
            {
                usedCount++;
                err = SendCommand("getData", "9\t" + extKindCount, out str);
                if (err != 0) { return err; }
                cashierPayment = decimal.MinusOne * decimal.Parse(str.Split('\t')[0], numForm);
                strLine += ("   Výber".PadRight(24 - cashierCountPayment.ToString().Length) + cashierCountPayment + "x").PadRight(42 - cashierPayment.ToString("0.00").Length) + cashierPayment.ToString("0.00") + Environment.NewLine;
            }

            // The payment name heads the block only if some counter was non-zero. A slot with no
            // activity yields an empty string.
            if (usedCount > 0)
            {
                strLine = name.PadRight(42) + Environment.NewLine + strLine;
            }

            // "Celkom" appears only when two or more rows exist. 3 payments totalling 30.00 and 1
            // deposit of 50.00 add "Celkom 4x 80.00"; a withdrawal of 20.00 would bring it to
            // 60.00.
            if (usedCount > 1)
            {
                int cashierCount = cashierInCountPayment + cashierOutCountPayment + cashierCountentryPayment + cashierCountPayment;
                decimal cashierSum = cashierInPayment + cashierOutPayment + cashierEntrytPayment + cashierPayment;
                strLine += ("   Celkom".PadRight(24 - cashierCount.ToString().Length) + cashierCount + "x").PadRight(42 - cashierSum.ToString("0.00").Length) + cashierSum.ToString("0.00") + Environment.NewLine;
            }

            header = strLine;
            return 0;
        }

        public int GetTaxAndCardTotals(int rateIndex, out string name, out int countPayment, out decimal paymentSum)
        {
            name = string.Empty;
            countPayment = 0;
            paymentSum = default(decimal);

            int err;
            string str;
            err = SendCommand("getData", "26\t" + rateIndex, out str);
            if (err != 0) { return err; }
            name = str.Split('\t')[0];

            NumberFormatInfo numForm = new NumberFormatInfo();
            numForm.NumberDecimalSeparator = ".";

            err = SendCommand("getData", "62\t" + rateIndex, out str);
            if (err != 0) { return err; }
            int countIn = int.Parse(str.Split('\t')[0]);
            decimal sumIn = default(decimal);
            if (countIn > 0)
            {
                err = SendCommand("getData", "11\t" + rateIndex, out str);
                if (err != 0) { return err; }
                sumIn = decimal.Parse(str.Split('\t')[0], numForm);
            }

            err = SendCommand("getData", "64\t" + rateIndex, out str);
            if (err != 0) { return err; }
            int countOut = int.Parse(str.Split('\t')[0]);
            decimal sumOut = default(decimal);
            if (countOut > 0)
            {
                err = SendCommand("getData", "13\t" + rateIndex, out str);
                if (err != 0) { return err; }
                sumOut = decimal.Parse(str.Split('\t')[0], numForm);
            }

            // The count and amount combine both counters read for this slot. An amount is read
            // only when its count is above zero.
            countPayment = countIn + countOut;
            paymentSum = sumIn + sumOut;
            return 0;
        }

        private int GetOutMoneyPaymentCode(out int counter, out decimal dayTotal)
        {
            counter = 0;
            dayTotal = default(decimal);
            int err;
            string str;

            err = SendCommand("getCounter", "1\t0\t5", out str);
            if (err != 0) { return err; }

            counter = int.Parse(str.Split('\t')[0]);

            err = SendCommand("getTotalizer", "1\t0\t7", out str);
            if (err != 0) { return err; }

            NumberFormatInfo numForm = new NumberFormatInfo();
            numForm.NumberDecimalSeparator = ".";
            dayTotal = decimal.Parse(str.Split('\t')[0], numForm);
            return 0;
        }

        private int GetReceiptCounter(out int counter, out decimal total)
        {
            counter = 0;
            total = default(decimal);
            int err;
            string str;

            err = SendCommand("getCounter", "1\t0\t16", out str);
            if (err != 0) { return err; }

            counter = int.Parse(str.Split('\t')[0]);

            err = SendCommand("getTotalizer", "1\t0\t16", out str);
            if (err != 0) { return err; }

            NumberFormatInfo numForm = new NumberFormatInfo();
            numForm.NumberDecimalSeparator = ".";
            total = decimal.Parse(str.Split('\t')[0], numForm);

            return 0;
        }

        private int GetTrainingReceiptCounter(out int counter, out decimal total)
        {
            counter = 0;
            total = default(decimal);
            int err;
            string str;

            err = SendCommand("getCounter", "1\t0\t18", out str);
            if (err != 0) { return err; }

            counter = int.Parse(str.Split('\t')[0]);

            err = SendCommand("getTotalizer", "1\t0\t18", out str);
            if (err != 0) { return err; }

            NumberFormatInfo numForm = new NumberFormatInfo();
            numForm.NumberDecimalSeparator = ".";
            total = decimal.Parse(str.Split('\t')[0], numForm);

            return 0;
        }

        private int PrintReportTimePeriod(DateTime dateFrom, DateTime dateTo)
        {
            int err;
            string str;
            // Both days are taken whole: 0000 on the first day to 2359 on the last.
            string strDateFrom = dateFrom.ToString("ddMMyyyy") + "0000";
            string strDateTo = dateTo.ToString("ddMMyyyy") + "2359";
            err = SendCommand("printReport", "2\t2\t" + strDateFrom + "\t" + strDateTo, out str);
            if (err != 0) { return err; }
            return 0;
        }

        /// <summary>
        /// Only uppercase A..G are recognised. Any other text, including null, gives 0.
        /// </summary>
        public int GetVatGroupIndex(string vatGroup)
        {
            switch (vatGroup)
            {
                case "A":
                    return 1;
                case "B":
                    return 2;
                case "C":
                    return 3;
                case "D":
                    return 4;
                case "E":
                    return 5;
                case "F":
                    return 6;
                case "G":
                    return 7;
                default:
                    return 0;
            }
        }

        private int GetCumulativeTotal(out decimal total)
        {
            total = default(decimal);
            int err;
            string str;
            err = SendCommand("getData", "3\t0", out str);
            if (err != 0) { return err; }

            NumberFormatInfo numForm = new NumberFormatInfo();
            numForm.NumberDecimalSeparator = ".";
            total = decimal.Parse(str.Split('\t')[0], numForm);

            return 0;
        }

        public int GetFP_Order(out string strNum)
        {
            strNum = string.Empty;
            int err;
            string str;
            err = SendCommand("getData", "33\t0", out str);
            if (err != 0) { return err; }

            strNum = str.Split('\t')[0];

            return 0;
        }

        public int GetFP_OrderReceipt(out string strNum)
        {
            strNum = string.Empty;
            int err;
            string str;
            err = SendCommand("getData", "32\t0", out str);
            if (err != 0) { return err; }

            strNum = str.Split('\t')[0];

            return 0;
        }

        public int ReadReceiptCount(out int count)
        {
            count = 0;
            int err;
            string str;
            err = SendCommand("getData", "46\t0", out str);
            if (err != 0) { return err; }

            count = int.Parse(str.Split('\t')[0]);
            return 0;
        }

        public int LoadDailyClosureCount()
        {
            int err;
            string str;
            err = SendCommand("getData", "75\t0", out str);
            if (err != 0) { return err; }

            // The count is parsed from field 0 of the reply. A non-numeric reply throws
            // FormatException to the caller.
            dailyClosureCount = int.Parse(str.Split('\t')[0]);
            return 0;
        }

        public int LoadReceiptCount()
        {
            receiptCount = 0;
            int err;
            string str;
            err = SendCommand("getData", "46\t0", out str);
            if (err != 0) { return err; }

            receiptCount = int.Parse(str.Split('\t')[0]);
            return 0;
        }

        public int LoadDepositCount()
        {
            depositCount = 0;
            int err;
            string str;
            err = SendCommand("getData", "41\t0", out str);
            if (err != 0) { return err; }

            depositCount = int.Parse(str.Split('\t')[0]);
            return 0;
        }

        public int LoadWithdrawalCount()
        {
            withdrawalCount = 0;
            int err;
            string str;
            err = SendCommand("getData", "42\t0", out str);
            if (err != 0) { return err; }

            withdrawalCount = int.Parse(str.Split('\t')[0]);
            return 0;
        }

        public int LoadCounterTotalizer()
        {
            returnCount = 0;
            int err;
            string str;
            err = SendCommand("getData", "50\t0", out str);
            if (err != 0) { return err; }

            returnCount = int.Parse(str.Split('\t')[0]);
            return 0;
        }

        /// <summary>
        /// Translates the device status values listed by the Status constants into operator text.
        /// Unknown values give an empty string.
        /// </summary>
        public string InterpretElectronicVatError(int intError)
        {
            switch (intError)
            {
                case -1:
                    return "Fiškálna tlačiareň signalizuje, že tlačiareň účteniek má otvorený kryt.";
                case -2:
                    return "Fiškálna tlačiareň signalizuje, že v tlačiarni účteniek chýba papier.";
                case -3:
                    return "Fiškálna tlačiareň signalizuje, že tlačiareň účteniek sa blíži do stavu, keď nebude obsahovať žiaden papier.";
                case -4:
                    return "Je potrebné vykonať dennú finančnú uzávierku.";
                case 1:
                    return "Fiškálna tlačiareň sa nachádza v základnom stave.";
                case 2:
                    return "Fiškálna tlačiareň práve spracováva položky fiškálnej účtenky ";
                case 3:
                    return "Fiškálna tlačiareň už akceptovala najmenej jednu platbu, ale celý totál nákupu ešte nebol úplne splatený.";
                case 4:
                    return "Fiškálna tlačiareň už skompletizovala fiškálnu účtenku a akceptuje už len nefiškálny text alebo ukončenie fiškálnej účtenky.";
                case 5:
                    return "Fiškálna tlačiareň práve spracováva nefiškálnu účtenku.";
                case 6:
                    return "Fiškálna tlačiareň práve spracováva jednu z možných uzávierok.";
                case 7:
                    return "Fiškálna tlačiareň narazila na nenávratný hardvérový problém a pre opustenie tohto stavu musí byť kontaktovaný autorizovaný servisný technik.";
                case 8:
                    return "Bol odštartovaný nejaký asynchrónny proces, ktorý beží na pozadí.";
                default:
                    return "";
            }
        }

        public int ResetDevice()
        {
            return PerformResetPrinter();
        }

        public int SetDateTime(DateTime dateString)
        {
            int err;
            string str;
            // The date is sent as ddMMyyyyHHmm, so seconds are dropped.
            string strDate = dateString.Day.ToString("00") + dateString.Month.ToString("00") + dateString.Year.ToString() + dateString.Hour.ToString("00") + dateString.Minute.ToString("00");
            err = SendCommand("setDate", strDate, out str);
            if (err != 0) { return err; }
            return 0;
        }

        public int ReadDateTime(byte index_time, out DateTime dt)
        {
            dt = DateTime.Now;
            string strDate;
            int err = SendCommand("getDate", index_time.ToString(), out strDate);
            if (err != 0) { return err; }

            // Only the first 12 characters of field 1 are used, as ddMMyyyyHHmm. If parsing fails,
            // dt becomes DateTime.MinValue but the method still returns 0.
            DateTime.TryParseExact(strDate.Split('\t')[1].Substring(0, 12), "ddMMyyyyHHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);

            return 0;
        }

        public int LoadCounterStatus()
        {
            int err;
            string str;

            err = SendCommand("getProperty", "46", out str);
            if (err != 0) { return err; }
            dotIndex = int.Parse(str.Split('\t')[1]);

            err = SendCommand("getProperty", "47", out str);
            if (err != 0) { return err; }
            dotIndex2 = int.Parse(str.Split('\t')[1]);

            return 0;
        }

        public int LoadCounterBusinessDay()
        {
            int err;
            string str;

            err = SendCommand("getProperty", "48", out str);
            if (err != 0) { return err; }
            quantityDotIndex = int.Parse(str.Split('\t')[1]);

            err = SendCommand("getProperty", "49", out str);
            if (err != 0) { return err; }
            quantityDotIndex2 = int.Parse(str.Split('\t')[1]);

            return 0;
        }

        public int ExportJournalBinary()
        {
            int err;
            string strRes;
            err = SendCommand("exportJournal", "2", out strRes);
            if (err != 0) { return err; }
            return 0;
        }

        public int ClearJournalBinary()
        {
            int err;
            string strRes;
            err = SendCommand("clearJournal", "2", out strRes);
            if (err != 0) { return err; }
            return 0;
        }

        public int ExportJournalText()
        {
            int err;
            string strRes;
            err = SendCommand("exportJournal", "1", out strRes);
            if (err != 0) { return err; }
            return 0;
        }

        public int ClearJournalText()
        {
            int err;
            string strRes;
            err = SendCommand("clearJournal", "1", out strRes);
            if (err != 0) { return err; }
            return 0;
        }

        private int ReadJournalLine(int scope_storage, int lineIndex, out string content)
        {
            content = string.Empty;
            int err;
            string strTxt;
            err = SendCommand("getJournalLine", scope_storage + "\t" + lineIndex, out strTxt);
            if (err != 0) { return err; }

            // Every journal line gets a trailing "\n", which callers rely on as the line break.
            content = strTxt + "\n";
            return 0;
        }

        private int GetJournalStorageInfo(int scope_storage, out int days, out int lines)
        {
            days = 0;
            lines = 0;
            int err;
            string str;

            err = SendCommand("getJournalStorageInfo", scope_storage.ToString(), out str);
            if (err != 0) { return err; }

            days = int.Parse(str.Split('\t')[0]);
            lines = int.Parse(str.Split('\t')[1]);

            return 0;
        }

        private int GetBusinessDayJournalInfo(int scope_storage, int businessDayIndex, out int totalLines, out int firstLine, out int lastLine, out string beginOfDay, out int receiptsCount)
        {
            totalLines = 0;
            firstLine = 0;
            lastLine = 0;
            beginOfDay = String.Empty;
            receiptsCount = 0;
            int err;
            string str;

            err = SendCommand("getBusinessDayJournalInfo", scope_storage.ToString() + "\t" + businessDayIndex.ToString(), out str);
            if (err != 0) { return err; }

            totalLines = int.Parse(str.Split('\t')[0]);
            firstLine = int.Parse(str.Split('\t')[1]);
            lastLine = int.Parse(str.Split('\t')[2]);
            beginOfDay = str.Split('\t')[3];
            receiptsCount = int.Parse(str.Split('\t')[4]);

            return 0;
        }

        private int BuildJournalContent(int scope_storage, int businessDayIndex, out string dotNetFileName, out StringBuilder strB)
        {
            dotNetFileName = string.Empty;
            strB = new StringBuilder();

            int err;
            int totalLines = 0, firstLine = 0, lastLine = 0, receiptsCount = 0;
            string beginOfDay = string.Empty;

            err = GetBusinessDayJournalInfo(scope_storage, businessDayIndex, out totalLines, out firstLine, out lastLine, out beginOfDay, out receiptsCount);
            if (err != 0) { return err; }
            if (scope_storage == 1)
            {
                // beginOfDay starts with DDMMYYYY, which is reordered so the name reads
                // "txt-YYYYMMDD-(00042)" for 42 receipts. The file gets no extension.
                dotNetFileName = "txt-" + beginOfDay.Substring(4, 4) + beginOfDay.Substring(2, 2) + beginOfDay.Substring(0, 2) + "-(" + receiptsCount.ToString("00000") + ")";
            }
            else if (scope_storage == 2)
            {
                dotNetFileName = "bin-" + beginOfDay.Substring(4, 4) + beginOfDay.Substring(2, 2) + beginOfDay.Substring(0, 2) + "-(" + receiptsCount.ToString("00000") + ")";
            }
            else
            {
                // Only scopes 1 and 2 produce files. Any other scope returns ErrorInvalidScope
                // before any line is read.
                return ErrorInvalidScope;
            }

            // Both ends of the line range are included.
            for (int rn = firstLine; rn <= lastLine; rn++)
            {
                string line = string.Empty;
                err = ReadJournalLine(scope_storage, rn, out line);
                if (err != 0)
                {
                    return err;
                }

                strB.Append(line);
            }
            return 0;
        }

        public int ExportFinancialReport(int scope_storage, string toDir)
        {
            int err;
            int days = 0;
            int lines = 0;
            err = GetJournalStorageInfo(scope_storage, out days, out lines);
            if (err != 0) { return err; }

            // Business days are numbered from 1 to days. The first device error stops the export,
            // and files already written stay on disk.
            if (days > 0)
            {
                for (int i = 1; i <= days; i++)
                {
                    string dotNetFileName = string.Empty;
                    StringBuilder strB;

                    err = BuildJournalContent(scope_storage, i, out dotNetFileName, out strB);
                    if (err != 0) { return err; }

                    StreamWriter TextToParse;
                    string filePath = Path.Combine(toDir, dotNetFileName);
                    if (!Directory.Exists(toDir))
                    {
                        try
                        {
                            Directory.CreateDirectory(toDir);
                        }
                        catch { }
                    }
                    int index = 1;
                    // An existing file is never overwritten. "_1", "_2" and so on are appended
                    // until a free name is found.
                    while (File.Exists(filePath))
                    {
                        filePath = Path.Combine(toDir, dotNetFileName + "_" + index);
                        index++;
                    }
                    // Directory and write failures are swallowed: that day is skipped and the
                    // export still returns 0. Encoding.Default is the system ANSI code page on
                    // .NET Framework.
                    try
                    {
                        TextToParse = new StreamWriter(filePath, false, Encoding.Default);
                        TextToParse.Write(strB);
                        if (TextToParse != null) { TextToParse.Close(); TextToParse.Dispose(); TextToParse = null; }
                    }
                    catch { }
                }
            }
            return 0;
        }

        public int ReadJournalRange(int firstLine, int lastLine, out string text)
        {
            int err;
            string content = string.Empty;
            text = string.Empty;

            for (int i = firstLine; i <= lastLine; i++)
            {
                string line = string.Empty;
                err = ReadJournalLine(1, i, out line);
                if (err != 0) { return err; }
                // The first two characters of each journal line are dropped, and the "\n" is
                // turned into the platform line break.
                content += line.Substring(2).Replace("\n", Environment.NewLine);
            }

            text = content;
            return 0;
        }

        public int GetProgress(out int progress)
        {
            progress = -1;
            int err;
            string str;

            err = SendCommand("obtainProgress", "", out str);
            if (err != 0) { return err; }

            try
            {
                // A reply that isn't an integer returns -1, with progress also left at -1.
                progress = Convert.ToInt32(str.Split('\t')[0]);
            }
            catch
            {
                return -1;
            }

            return 0;
        }

        public int ToCents(decimal value, int decimals)
        {
            // The cast truncates toward zero. 1.2345 with 3 decimals gives 1234.5, which becomes
            // 1234. Casting decimal to int throws OverflowException above int.MaxValue, so with 3
            // decimals any value from 2147483.648 up throws.
            return (int)(value * (decimal)Math.Pow(10d, (double)decimals));
        }

        public string FormatDecimal(decimal value)
        {
            // The value always has four decimals and a '.' separator, whatever the current
            // culture: 12.5 becomes "12.5000" and 1.23456 becomes "1.2346".
            return value.ToString("0.0000", CultureInfo.InvariantCulture);
        }

        public int GetLinkTransferTime(out string value)
        {
            value = string.Empty;
            int err;
            StringBuilder buffer = new StringBuilder(2048);
            // Handle 0 addresses the library's global setting rather than a connection. Negative
            // results are errors.
            err = GetConfigValue(0, "link_transfer_time", buffer, buffer.Capacity);
            if (err < 0) { return err; }
            value = buffer.ToString();
            return 0;
        }

        public int SetLinkTransferTime(string value)
        {
            int err = SetConfigValue(0, "link_transfer_time", value);
            if (err < 0) { return err; }
            return 0;
        }

        public int GetExtendResponseTime(out string value)
        {
            value = string.Empty;
            int err;
            StringBuilder buffer = new StringBuilder(2048);
            err = GetConfigValue(0, "extend_response_time", buffer, buffer.Capacity);
            if (err < 0) { return err; }
            value = buffer.ToString();
            return 0;
        }

        public int SetExtendResponseTime(string value)
        {
            int err = SetConfigValue(0, "extend_response_time", value);
            if (err < 0) { return err; }
            return 0;
        }

        private int LoadPaymentSettings()
        {
            try
            {
                // Licence read errors are swallowed. ReadLicence first sets licenceActive to
                // false, so any failure leaves rounding without a licence.
                ReadLicence();
            }
            catch { }

            try
            {
                logger.Log("CashRoundPlace = " + GetCashRoundPlace() + ", CashRoundType = " + GetCashRoundType(), TerminalMode.Extended, DeviceName);
            }
            catch { }

            int err;
            NumberFormatInfo numForm = new NumberFormatInfo();
            numForm.NumberDecimalSeparator = ".";
            // The comma is replaced so that both "3,0" and "3.0" parse. A version text that is not
            // a number throws FormatException out of this method. Version 3 and above always
            // enables rounding and reads full payment entries. Older versions decide through
            // property 35.
            if (decimal.Parse(protocolVersion.Replace(",", "."), numForm) >= 3M)
            {
                roundingEnabled = true;
                err = LoadPaymentEntries();
                if (err != 0) { return err; }
            }
            else
            {
                string str;
                err = SendCommand("getProperty", "35", out str);
                if (err != 0) { return err; }

                string strProp = str.Split('\t')[1];
                if (strProp == "0")
                {
                    roundingEnabled = false;
                }
                else if (strProp == "1")
                {
                    roundingEnabled = true;
                    err = LoadPaymentNames();
                    if (err != 0) { return err; }
                }
                else
                {
                    // A property 35 value other than "0" or "1" fails start-up with -1.
                    return -1;
                }
            }

            return 0;
        }

        private int ReadLicence()
        {
            licenceActive = false;
            string str;
            int err = SendCommand("getLicenceData", "10", out str);
            if (err != 0) { return err; }

            // Field 5 of the licence data decides activity. Only the exact text "1" counts as
            // active.
            if (str.Split('\t')[5] == "1")
            {
                licenceActive = true;
            }

            logger.Log("Licence: isActive = " + str.Split('\t')[5] + " (" + licenceActive + "), licenceID = " + str.Split('\t')[0] + ", licenceName = " + str.Split('\t')[1] +
                ", startDate = " + str.Split('\t')[2] + ", endDate = " + str.Split('\t')[3] + ", stateOnCloud = " + str.Split('\t')[4], TerminalMode.Extended, DeviceName);
            return 0;
        }

        private string GetCashRoundPlace()
        {
            string str;
            string result = "???";
            try
            {
                if (SendCommand("getProperty", "85", out str) == 0)
                {
                    result = str.Split('\t')[1];
                }
            }
            catch { }
            return result;
        }

        private string GetCashRoundType()
        {
            string str;
            string result = "???";
            try
            {
                if (SendCommand("getProperty", "86", out str) == 0)
                {
                    result = str.Split('\t')[1];
                }
            }
            catch { }
            return result;
        }

        public string Identity(string value)
        {
            return value;
        }

        public int MapPaymentType(string paymentName)
        {
            if (roundingEnabled)
            {
                for (int i = 1; i <= paymentCount; i++)
                {
                    // The search is 1-based, case-sensitive and culture-aware. An unknown name
                    // maps to 20, the last slot. Without rounding every name maps to 0.
                    if (string.Compare(paymentNames[i], paymentName) == 0)
                    {
                        return i;
                    }
                }
                return 20;
            }
            return 0;
        }

        private int LoadPaymentNames()
        {
            int err;
            string str;

            err = SendCommand("getProperty", "36", out str);
            if (err != 0) { return err; }
            paymentCount = int.Parse(str.Split('\t')[1]);

            for (int i = 1; i <= paymentCount; i++)
            {
                err = SendCommand("getData", "26\t" + i, out str);
                if (err != 0) { return err; }
                paymentNames[i] = str.Split('\t')[0];
                logger.Log("paymentsName[" + i + "] = " + paymentNames[i], TerminalMode.Extended, DeviceName);
            }

            return 0;
        }

        private int LoadPaymentEntries()
        {
            int err;
            string str;

            err = SendCommand("getProperty", "36", out str);
            if (err != 0) { return err; }
            // Slots are numbered from 1 into a 21-element array. A device count above 20 makes
            // this loop throw IndexOutOfRangeException.
            paymentCount = int.Parse(str.Split('\t')[1]);

            for (int i = 1; i <= paymentCount; i++)
            {
                err = SendCommand("getPaymentEntry", i.ToString(), out str);
                if (err != 0) { return err; }

                string typeText = "platba nie je použitá";
                int paymentType = Convert.ToInt32(str.Split('\t')[2]);
                // Type 1 marks an unused slot and is not logged, but its name is still stored.
                // When several entries have type 3, the last one becomes cashPaymentIndex.
                if (paymentType != 1)
                {
                    switch (paymentType)
                    {
                        case 2:
                            typeText = "iné";
                            break;
                        case 3:
                            typeText = "hotovosť";
                            cashPaymentIndex = i;
                            break;
                        case 4:
                            typeText = "platobná karta";
                            break;
                        case 5:
                            typeText = "šek";
                            break;
                        default:
                            typeText = "typ platby nie je definovaný";
                            break;
                    }
                    logger.Log("paymentID = " + i + ", paymentsName = " + str.Split('\t')[1] + ", paymentType = " + str.Split('\t')[2] + " (" + typeText + ")", TerminalMode.Extended, DeviceName);
                }
                paymentNames[i] = str.Split('\t')[1];
            }

            return 0;
        }

        public int FindStandardVatEntry(out int vatId)
        {
            vatId = 0;
            int err;
            string str;
            for (int i = 1; i <= 7; i++)
            {
                err = SendCommand("getVatEntry", i.ToString(), out str);
                if (err != 0) { return err; }

                // The rate must match the device text "20.0000" exactly. When no type 1 entry
                // matches, the method returns 0 with vatId 0.
                if (str.Split('\t')[1] == "1" && str.Split('\t')[2] == "20.0000")
                {
                    vatId = int.Parse(str.Split('\t')[0]);
                    return 0;
                }
            }
            return 0;
        }

        public int FindReducedVatEntry(out int vatId)
        {
            vatId = 0;
            int err;
            string str;
            for (int i = 1; i <= 7; i++)
            {
                err = SendCommand("getVatEntry", i.ToString(), out str);
                if (err != 0) { return err; }

                if (str.Split('\t')[1] == "1" && str.Split('\t')[2] == "10.0000")
                {
                    vatId = int.Parse(str.Split('\t')[0]);
                    return 0;
                }
            }
            return 0;
        }

        public int FindZeroVatEntry(out int vatId)
        {
            vatId = 0;
            int err;
            string str;
            for (int i = 1; i <= 7; i++)
            {
                err = SendCommand("getVatEntry", i.ToString(), out str);
                if (err != 0) { return err; }

                if (str.Split('\t')[1] == "1" && str.Split('\t')[2] == "0.0000")
                {
                    vatId = int.Parse(str.Split('\t')[0]);
                    return 0;
                }
            }
            return 0;
        }

        public int FindInvoiceVatEntry(out int vatId)
        {
            vatId = 0;
            int err;
            string str;
            for (int i = 1; i <= 7; i++)
            {
                err = SendCommand("getVatEntry", i.ToString(), out str);
                if (err != 0) { return err; }

                // The first entry of type 5 wins. When none exists, vatId stays 0 and the result
                // is still 0.
                if (str.Split('\t')[1] == "5")
                {
                    vatId = int.Parse(str.Split('\t')[0]);
                    return 0;
                }
            }
            return 0;
        }

        public int ReadTotalizerOne(int rateIndex, out decimal total)
        {
            total = default(decimal);
            int err;
            string str;

            err = SendCommand("getTotalizer", "1\t" + rateIndex + "\t1", out str);
            if (err != 0) { return err; }

            NumberFormatInfo numForm = new NumberFormatInfo();
            numForm.NumberDecimalSeparator = ".";
            total = decimal.Parse(str.Split('\t')[0], numForm);
            return 0;
        }

        public int ReadTotalizer15(int rateIndex, out decimal total)
        {
            total = default(decimal);
            int err;
            string str;

            err = SendCommand("getTotalizer", "1\t" + rateIndex + "\t15", out str);
            if (err != 0) { return err; }

            NumberFormatInfo numForm = new NumberFormatInfo();
            numForm.NumberDecimalSeparator = ".";
            total = decimal.Parse(str.Split('\t')[0], numForm);
            return 0;
        }

        public int ReadPaymentSum(int paymentIndex, out decimal paymentSum)
        {
            paymentSum = default(decimal);
            int err;
            string str;

            err = SendCommand("getData", "11\t" + paymentIndex, out str);
            if (err != 0) { return err; }

            NumberFormatInfo numForm = new NumberFormatInfo();
            numForm.NumberDecimalSeparator = ".";
            paymentSum = decimal.Parse(str.Split('\t')[0], numForm);

            err = SendCommand("getData", "13\t" + paymentIndex, out str);
            if (err != 0) { return err; }

            // Both amounts are always read and summed, even when a count is zero.
            paymentSum = paymentSum + decimal.Parse(str.Split('\t')[0], numForm);
            return 0;
        }

        private int GetDPHlevels()
        {
            int err;
            string str;
            for (int i = 1; i <= 7; i++)
            {
                err = SendCommand("getVatEntry", i.ToString(), out str);
                if (err != 0) { return err; }

                string vatType = str.Split('\t')[1];
                // 64 + i gives 'A' for 1 through 'G' for 7. These are the same letters
                // GetVatGroupIndex maps back.
                string letter = ((char)(64 + i)).ToString();
                if (vatType == "1")
                {
                    string rate = str.Split('\t')[2];
                    try
                    {
                        // The last five characters are dropped and the rest converted to an
                        // integer, so "20.0000" shows as "20%". If that fails, the raw rate text
                        // is shown.
                        vatRateNames[i] = "[" + letter + "] " + Convert.ToInt32(rate.Substring(0, rate.Length - 5)) + "% (normálna)";
                    }
                    catch
                    {
                        vatRateNames[i] = "[" + letter + "] " + rate + "% (normálna)";
                    }
                }
                else if (vatType == "2")
                {
                    vatRateNames[i] = "[" + letter + "] (nezdaniteľná)";
                }
                else if (vatType == "3")
                {
                    vatRateNames[i] = "[" + letter + "] (vratné obaly)";
                }
                else if (vatType == "4")
                {
                    vatRateNames[i] = "[" + letter + "] (nepoužitá)";
                }
                else if (vatType == "5")
                {
                    vatRateNames[i] = "[" + letter + "] (faktúra)";
                }
            }
            // A VAT type outside 1..5 leaves the earlier name for that slot unchanged.
            return 0;
        }

        private int GetVatLine(int rateIndex, out string line)
        {
            int err;
            string str;
            string text = string.Empty;
            line = text;

            decimal vatSum = default(decimal);
            err = ReadTotalizer15(rateIndex, out vatSum);
            if (err != 0) { return err; }

            decimal turnover = default(decimal);
            err = ReadTotalizerOne(rateIndex, out turnover);
            if (err != 0) { return err; }

            if (rateIndex > 0)
            {
                err = SendCommand("getVatEntry", rateIndex.ToString(), out str);
                if (err != 0) { return err; }

                string vatType = str.Split('\t')[1];
                string letter = ((char)(64 + rateIndex)).ToString();
                // Only types 1 and 3 show a rate and type 5 shows "Faktúry". Other types get an
                // empty label, and only their numbers are printed.
                if (vatType == "1" || vatType == "3")
                {
                    string rate = str.Split('\t')[2];
                    try
                    {
                        text = text + letter + " " + Convert.ToInt32(rate.Substring(0, rate.Length - 5)).ToString("0.00") + "%";
                    }
                    catch
                    {
                        text = text + letter + " " + rate + "%";
                    }
                }
                else if (vatType == "5")
                {
                    text = text + letter + " Faktúry";
                }
            }
            else
            {
                text += "Celkom";
            }

            // The VAT sum ends at column 25 and turnover at column 42. "A 20.00%" with 3.50 and
            // 21.00 is padded to 21, adds "3.50", is padded to 37 and adds "21.00". Labels longer
            // than the pad width shift the columns.
            text = text.PadRight(25 - vatSum.ToString("0.00").Length) + vatSum.ToString("0.00");
            text = text.PadRight(42 - turnover.ToString("0.00").Length) + turnover.ToString("0.00");
            line = text;
            return 0;
        }

        private int GetFlags_PrinterLLO()
        {
            string str;
            int err = SendCommand("getProperty", "11", out str);
            if (err != 0) { return err; }
            // Field 1 of property 11 is kept as the text getFooterText returns.
            bonCountText = str.Split('\t')[1];
            return 0;
        }

        private int GetFlags_PrinterLLI()
        {
            string str;
            int err = SendCommand("getData", "31\t0", out str);
            if (err != 0) { return err; }
            printerName = str.Split('\t')[0];
            return 0;
        }

        private int ReadProtocolVersion()
        {
            string str;
            int err = SendCommand("getProperty", "8", out str);
            if (err != 0) { return err; }
            protocolVersion = str.Split('\t')[1];
            logger.Log("ProtocolVersion = " + protocolVersion, TerminalMode.Extended, DeviceName);
            return 0;
        }

        /// <summary>
        /// Result is true after success and after any error other than 502. Only 502 leaves it
        /// false.
        /// </summary>
        private int ReadJournalBackupInfo(out bool result)
        {
            result = false;
            string str;
            int err = SendCommand("getJournalBackupInfo", "1\t1\t1", out str);
            if (err != 0)
            {
                if (err == 502)
                {
                    return err;
                }
                result = true;
                return err;
            }
            result = true;

            return 0;
        }

        private int GetProp_PrtFlags(out bool result)
        {
            result = false;
            int err;
            string str;

            err = SendCommand("getProperty", "12", out str);
            if (err != 0) { return err; }
            string strProp = str.Split('\t')[1];
            if (strProp == "0")
            {
                result = false;
            }
            else if (strProp == "1")
            {
                result = true;
            }
            else
            {
                return -1;
            }

            return 0;
        }

        private int GetProp_PrtLogoFlags(out bool result)
        {
            result = false;
            int err;
            string str;

            err = SendCommand("getProperty", "50", out str);
            if (err != 0) { return err; }
            string strProp = str.Split('\t')[1];
            if (strProp == "0")
            {
                result = false;
            }
            else if (strProp == "1")
            {
                result = true;
            }
            else
            {
                return -1;
            }

            return 0;
        }

        private int GetProp_PrtHlavPatka(out bool result)
        {
            result = false;
            int err;
            string str;

            err = SendCommand("getProperty", "13", out str);
            if (err != 0) { return err; }
            string strProp = str.Split('\t')[1];
            if (strProp == "0")
            {
                result = false;
            }
            else if (strProp == "1")
            {
                result = true;
            }
            else
            {
                return -1;
            }

            return 0;
        }

        private int GetProp_PrinterCmdLIO(out bool result)
        {
            result = false;
            int err;
            string str;

            err = SendCommand("getProperty", "14", out str);
            if (err != 0) { return err; }
            string strProp = str.Split('\t')[1];
            if (strProp == "0")
            {
                result = false;
            }
            else if (strProp == "1")
            {
                result = true;
            }
            else
            {
                return -1;
            }

            return 0;
        }

        public int GetDailyBalanceRequired(out bool result)
        {
            result = false;
            // The start is reset first, so a closed business day reports DateTime.MinValue.
            businessDayStart = DateTime.MinValue;
            int err;
            string str;

            err = SendCommand("getProperty", "3", out str);
            if (err != 0) { return err; }

            DateTime dt;
            string strProp = str.Split('\t')[1];
            if (strProp == "0")
            {
                businessDayOpen = false;
                result = false;
                return 0;
            }

            if (strProp == "1")
            {
                businessDayOpen = true;

                err = SendCommand("getDate", "6", out str);
                if (err != 0) { return err; }
                strProp = str.Split('\t')[1];
                // Only the ddMMyyyy part of each date is compared. A business day opened on an
                // earlier calendar day than the device's current date therefore reports a closure
                // as due.
                dt = DateTime.ParseExact(strProp.Substring(0, 2) + "." + strProp.Substring(2, 2) + "." + strProp.Substring(4, 4), "dd.MM.yyyy", CultureInfo.InvariantCulture);
                businessDayStart = dt;

                err = SendCommand("getDate", "4", out str);
                if (err != 0) { return err; }
                strProp = str.Split('\t')[1];
                DateTime dCurrTime = DateTime.ParseExact(strProp.Substring(0, 2) + "." + strProp.Substring(2, 2) + "." + strProp.Substring(4, 4), "dd.MM.yyyy", CultureInfo.InvariantCulture);
                if (dCurrTime > dt)
                {
                    result = true;
                    return 0;
                }

                result = false;
                return 0;
            }

            // A property value other than "0" or "1" returns -1 with result false.
            return -1;
        }

        /// <summary>
        /// The font attribute is reapplied after every reset. Its error is ignored, so only the
        /// reset result decides success.
        /// </summary>
        private int PerformResetPrinter()
        {
            string str;
            int err = SendCommand("resetPrinter", "", out str);
            if (err != 0) { return err; }

            err = SetFP_FonAtrib();

            return 0;
        }

        private int SetFP_FonAtrib()
        {
            string str;
            int err = SendCommand("setFontAttribute", "16\t0\t8", out str);
            if (err != 0) { return err; }

            return 0;
        }

        public int ReadStatus()
        {
            string str;
            int err = SendCommand("getProperty", "1", out str);
            if (err != 0) { return err; }

            // Property 1 holds the device status. Start-up compares it with StatusCleared and the
            // StatusSale..StatusBusy range.
            deviceStatus = int.Parse(str.Split('\t')[1]);

            return 0;
        }

        public int ReadInspectionRequest(out int result)
        {
            result = 0;
            string str;
            int err = SendCommand("getInspectionRequest", "0", out str);
            if (err != 0) { return err; }
            result = int.Parse(str.Split('\t')[0]);

            return 0;
        }

        public int AffirmInspectionRequest(int result)
        {
            string str;
            int err = SendCommand("affirmInspectionRequest", result.ToString(), out str);
            if (err != 0) { return err; }

            return 0;
        }

        public int ReadSerialNumber(out string result)
        {
            result = string.Empty;
            int err;
            string str;
            err = SendCommand("getProperty", "27", out str);
            if (err != 0) { return err; }
            result = str.Split('\t')[1];

            return 0;
        }

        public int ReadDeviceVersion(out string result)
        {
            result = string.Empty;
            int err;
            string str;
            err = SendCommand("getProperty", "17", out str);
            if (err != 0) { return err; }
            result = str.Split('\t')[1];

            return 0;
        }

        /// <summary>
        /// Maps device, link and local (-29xxx) error codes to Slovak operator text. Code 0 gives
        /// an empty string and is not logged. Every other code is logged.
        /// </summary>
        public void ReadErrorText(int iError, out string result)
        {
            string strErrText = string.Empty;

            switch (iError)
            {
                case 0:
                    break;
                case -29006:
                    strErrText = "Licencia na podporu zaokrúhľovania nie je aktívna !";
                    break;
                case -29005:
                    strErrText = "Nesprávna hodnota zaokrúhlenia hotovosti !";
                    break;
                case -29003:
                    strErrText = "Operáciu nie je možné vykonať pokiaľ nebola vytvorená komunikácia s fiškálnou tlačiarňou.";
                    break;
                case -29002:
                    strErrText = "Zadaný typ platby nie je zadefinovaný vo fiškálnej tlačiarni !";
                    break;
                case -29001:
                    strErrText = "Neznámy typ finančnej uzávierky. (Nesprávne zadaný parameter metódy 'EndOfDay').";
                    break;
                case -29000:
                    strErrText = "Neautorizované použitie ovládača !";
                    break;
                case -20001:
                    strErrText = "Nesprávne nakonfigurovaný komunikačný kanál. Komunikačný kanál musí byť zadaný vo formáte 'COMx', kde 'x' je číslo virtuálneho sériového portu, cez ktorý fiškálna tlačiareň EFox komunikuje.";
                    break;
                case -660:
                    strErrText = "Pri vyhľadávaní zariadenia pomocou symbolického názvu bolo nájdených viac zariadení. Zariadenie je potrebné identiﬁkovať jednoznačne (unikátna adresa).";
                    break;
                case -659:
                    strErrText = "Dočasná chyba pri vyhľadávaní zariadenia.";
                    break;
                case -658:
                    strErrText = "TCP spojenie bolo resetnuté.";
                    break;
                case -657:
                    strErrText = "Nepodarilo sa doručiť TCP paket, cieľové zariadenie je nedosiahnuteľné.";
                    break;
                case -656:
                    strErrText = "Vypršal čas na vytvorenie TCP spojenia.";
                    break;
                case -655:
                    strErrText = "TCP spojenie bolo odmietnuté.";
                    break;
                case -654:
                    strErrText = "TCP spojenie bolo zatvorené.";
                    break;
                case -653:
                    strErrText = "TCP spojenie sa rozpadlo.";
                    break;
                case -652:
                    strErrText = "Nastala chyba pri vytváraní TCP spojenia. Nedefinovaná chyba pri vytváraní spojenia.";
                    break;
                case -651:
                    strErrText = "Požadované zariadenie sa nepodarilo nájsť.";
                    break;
                case -641:
                    strErrText = "Nastalo pretečenie zásobníka prijímaných dát.";
                    break;
                case -632:
                    strErrText = "Operaˇcný systém nepodporuje požadovanú verziu soketov. ";
                    break;
                case -631:
                    strErrText = "Nastala chyba pri inicializácii soketov.";
                    break;
                case -626:
                    strErrText = "Nastala chyba pri čítaní dát z komunikačného portu.";
                    break;
                case -625:
                    strErrText = "Nastala chyba pri posielaní dát na komunikačný port.";
                    break;
                case -624:
                    strErrText = "Komunikačný port neexistuje.";
                    break;
                case -623:
                    strErrText = "Komunikačný port je využívaný inou aplikáciou.";
                    break;
                case -622:
                    strErrText = "Nastala chyba pri nastavení parametrov komunikačného portu. Pri otváraní komunikačného portu operačný systém vrátil chybu pri nastavovaní parametrov spojenia.";
                    break;
                case -621:
                    strErrText = "Komunikačný port nie je možné otvoriť. Komunikačný port neexistuje, alebo je obsadený iným zariadením.";
                    break;
                case -601:
                    strErrText = "Nastala chyba pri vytváraní komunikačného vlákna. Malo by sa vyskytnúť iba v prípade ak v operačnom systéme zlyhalo vytvorenie vlákna pre komunikáciu.";
                    break;
                case -502:
                    strErrText = "Chybná veľkosť výstupného zásobníka. Veľkosť zásobníka pre uloženie dát nie je kladné číslo.";
                    break;
                case -501:
                    strErrText = "Nebol zadaný výstupný zásobník. Namiesto ukazovateľa na zásobník, kam má byť uložená návratová hodnota je neplatný parameter (napríklad 0).";
                    break;
                case -406:
                    strErrText = "Nebola prijatá žiadna dátová odpoveď od fiškálnej tlačiarne.";
                    break;
                case -405:
                    strErrText = "Prekročená maximálna dĺžka jedného z parametrov príkazu. Táto chyba by sa mala objaviť len pre rozšírené príkazy.";
                    break;
                case -404:
                    strErrText = "Prekročená maximálna dĺžka dát príkazu.";
                    break;
                case -403:
                    strErrText = "Prekročená maximálna dĺžka názvu príkazu.";
                    break;
                case -402:
                    strErrText = "Prekročená maximálna dĺžka príkazu (názov + dáta). Celková dĺžka príkazu (názov príkazu + dáta pre príkaz) prekročila maximálnu podporovanú dĺžku.";
                    break;
                case -401:
                    strErrText = "Neznámy príkaz. Požadovaný príkaz nie je podporovaný aktuálnou verziou komunikačného protokolu.";
                    break;
                case -312:
                    strErrText = "Spojenie na sieťovej vrstve komunikácie sa rozpadlo.";
                    break;
                case -311:
                    strErrText = "Bol prijatý neznámy paket na linkovej vrstve.";
                    break;
                case -310:
                    strErrText = "Bol prijatý poškodený paket na linkovej vrstve.";
                    break;
                case -309:
                    strErrText = "Bol prijatý nesprávny paket na linkovej vrstve.";
                    break;
                case -308:
                    strErrText = "Bol prijatý neúplný paket na linkovej vrstve.";
                    break;
                case -307:
                    strErrText = "Vypršal čas pri prijímaní paketu na sieťovej vrstve.";
                    break;
                case -306:
                    strErrText = "Vyskytla sa neopraviteľná chyba pri odosielaní paketu na sieťovej vrstve.";
                    break;
                case -305:
                    strErrText = "Vyskytla sa neopraviteľná chyba pri prijímaní paketu na sieťovej vrstve.";
                    break;
                case -304:
                    strErrText = "Nebolo vytvorené spojenie na linkovej vrstve komunikácie. Chyba pri nastavení komunikačného rozhrania. Nepodporované rozhranie.";
                    break;
                case -303:
                    strErrText = "Prijaté dáta v odpovedí sú chybné. Bola prijatá nesprávna odpoveď od fiškálnej tlačiarne. Prišla odpoveď na iný príkaz ako bol zaslaný do fiškálnej tlačiarne, alebo prijaté dáta nie sú správna odpoveď na zaslaný príkaz.";
                    break;
                case -302:
                    strErrText = "Vyskytla sa neznáma chyba pri prijímaní dát. Namiesto očakávanej odpovede od fiškálnej tlačiarne došli dáta, ktoré nebolo možné spracovať.";
                    break;
                case -301:
                    strErrText = "Vypršal čas pri prijímaní odpovede. Odpoveď od fiškálnej tlačiarne nedošla v určenom čase.";
                    break;
                case -207:
                    strErrText = "Spojenie s fiškálnou tlačiarňou bolo prerušené. Spojenie už bolo prerušené, ale ukazovateľ spojenia ešte nebol vymazaný.";
                    break;
                case -206:
                    strErrText = "Nesprávny komunikačný port. Reťazec identiﬁkujúci komunikačný port nie je v správnom formáte.";
                    break;
                case -205:
                    strErrText = "Nesprávna IP adresa, alebo zadaný formát nie je podporovaný.";
                    break;
                case -204:
                    strErrText = "Zadaná linková adresa zariadenia nie je podporovaná. Táto chyba je hlásená ak je zadaná linková adresa menej ako 2.";
                    break;
                case -203:
                    strErrText = "Zadaná komunikačná rýchlosť je chybná. Táto chyba je hlásená pri príliš nízkych komunikačných rýchlostiach.";
                    break;
                case -202:
                    strErrText = "Parameter f_hFPhandleje neplatný. Nie je vytvorené aktívne spojenie s fiškálnou tlačiarňou, ktoré by malo tento HANDLE identifikátor.";
                    break;
                case -201:
                    strErrText = "Bol prekročený maximálny počet súčasne aktívnych spojení. Nie je možné vytvoriť ďalšie spojenie s fiškálnou tlačiarňou.";
                    break;
                case -113:
                    strErrText = "Hodnota konfiguračnej premennej je mimo povoleného rozsahu. Zadaná hodnota nie je v dovolenom rozsahu určenom pre dané nastavenie.";
                    break;
                case -112:
                    strErrText = "Konfiguračná premenná nemôže byť použitá len ako globálna (nepripojený EFox). Nastavenie je len globálne, alebo ho nie je možné meniť pre už vytvorené spojenie.";
                    break;
                case -111:
                    strErrText = "Konfiguračná premenná môže byť použitá len pre aktívne spojenie s EFox-om. Napríklad nastavenie času trvania pre ďalší príkaz.";
                    break;
                case -110:
                    strErrText = "Konfiguračná premenná nemôže byť zmenená. Táto hodnota je len na čítanie.";
                    break;
                case -109:
                    strErrText = "Nesprávna hodnota pre konfiguračnú premennú (nesprávny typ, alebo obsah dát). Napríklad ak je zadaný text namiesto čísla, alebo ak je zadaná hodnota mimo povoleného rozsahu hodnôt.";
                    break;
                case -108:
                    strErrText = "Neplatná hodnota reťazca konfiguračnej premennej (nulový reťazec). Namiesto hodnoty premennej bol zadaný neplatný parameter (napríklad 0).";
                    break;
                case -107:
                    strErrText = "Neplatný názov konfiguračnej premennej (nulový reťazec). Namiesto názvu konfiguračnej premennej bol zadaný neplatný parameter (napríklad 0).";
                    break;
                case -106:
                    strErrText = "Komunikácia bola prerušená užívateľom. Táto chyba sa objaví po zavolaní funkcie Abort().";
                    break;
                case -105:
                    strErrText = "Aplikácia bola zrušená, alebo došlo ku chybe komunikačného vlákna. Táto chyba by sa mala objaviť len ak dôjde k chybe v operačnom systéme.";
                    break;
                case -104:
                    strErrText = "Popis chyby nebol nájdený. Len pre čítanie zo zoznamu chýb ak popis pre danú chybu nebol nájdený.";
                    break;
                case -103:
                    strErrText = "Konfiguračná premenná nie je podporovaná.";
                    break;
                case -102:
                    strErrText = "Vyskytla sa neznáma/neočakávaná chyba pri vytváraní spojenia.";
                    break;
                case 106:
                    strErrText = "Bola poslaná nesprávna hodnota jedného z parametrov.";
                    break;
                case 108:
                    strErrText = "Fiškálna tlačiareň je v režime OffLine.";
                    break;
                case 109:
                    strErrText = "Špecifikovaný objekt alebo údaj neexistuje.";
                    break;
                case 111:
                    strErrText = "Nastala chyba vnútorného zariadenia, ktorá neumožňuje, aby bol tlačený doklad riadne dokončený. Pre ďalšie zmysluplné pokračovanie v činnosti musí aplikácia zavolať príkaz resetPrintera potom môže tlač prerušeného dokladu zopakovať.";
                    break;
                case 201:
                    strErrText = "Kryt tlačiarne je otvorený.";
                    break;
                case 203:
                    strErrText = "V tlačiarni chýba papier.";
                    break;
                case 207:
                    strErrText = "Aktuálny stav fiškálnej tlačiarne nedovoľuje vykonanie tohto príkazu.";
                    break;
                case 209:
                    strErrText = "Fiškálna tlačiareň detekovala chybu obvodu reálneho času.";
                    break;
                case 213:
                    strErrText = "Parameter množstva bol poslaný nesprávne.";
                    break;
                case 214:
                    strErrText = "Jeden z finančných parametrov bol poslaný nesprávne.";
                    break;
                case 215:
                    strErrText = "Popisný parameter bol poslaný nesprávne.";
                    break;
                case 216:
                    strErrText = "Príkaz by spôsobil prekročenie maximálnej hodnoty jedného nákupu.";
                    break;
                case 217:
                    strErrText = "Parameter označenia daňovej skupiny bol poslaný nesprávne (napr. je mimo rozsah 1 až NumVatRates).";
                    break;
                case 218:
                    strErrText = "Parameter jednotkovej ceny bol poslaný nesprávne.";
                    break;
                case 219:
                    strErrText = "Parameter dátumu bol poslaný nesprávne.";
                    break;
                case 220:
                    strErrText = "Parameter ref. číslo dokladu nebol poslaný.";
                    break;
                case 221:
                    strErrText = "Parameter ref. číslo dokladu nie je povolený pre tento príkaz.";
                    break;
                case 222:
                    strErrText = "Parameter špeciálnej regulácie nebol poslaný alebo bol poslaný nesprávne.";
                    break;
                case 223:
                    strErrText = "Parameter špeciálnej regulácie nie je povolený v tomto stave (nie je povolený v režime faktúry a pre inú ako nezdaniteľnú daňovú hladinu).";
                    break;
                case 224:
                    strErrText = "Pred vykonaním príkazu je potrebné vykonať dennú uzávierku.";
                    break;
                case 225:
                    strErrText = "Je potrebné potvrdiť aktivovanú požiadavku na servisný zásah alebo servisný zásah priamo vykonať.";
                    break;
                case 226:
                    strErrText = "Začala registrácia dokladu na serveri eKasa alebo tlač údajov z tejto registrácie, požadovaný príkaz sa teraz nedá vykonať. Je potrebné opäť zavolať príkaz endFiscalReceipt.";
                    break;
                case 227:
                    strErrText = "Začala registrácia polohy na serveri eKasa, požadovaný príkaz sa teraz nedá vykonať. Je potrebné opäť zavolať príkaz registerLocation.";
                    break;
                case 228:
                    strErrText = "Pre prenosnú pokladnicu nebola na serveri eKasa zaregistrovaná poloha predaja.";
                    break;
                case 229:
                    strErrText = "Parameter označenia typu platby bol poslaný nesprávne (napr. je mimo rozsah 1 až NumPayments).";
                    break;
                case 230:
                    strErrText = "Zvolený typ výdavku ChangeType nie je povolený.";
                    break;
                case 231:
                    strErrText = "Bola aktivovaná požiadavka na aktualizáciu firmvéru.";
                    break;
                case 232:
                    strErrText = "Neplatný podpis firmvéru.";
                    break;
                case 233:
                    strErrText = "Nesprávna verzia firmvéru.";
                    break;
                case 234:
                    strErrText = "Nie je zadané sériové číslo.";
                    break;
                case 235:
                    strErrText = "Žiadny podpisový certifikát.";
                    break;
                case 236:
                    strErrText = "Platnosť certifikátu vypršala, alebo certifikát ešte nezačal platiť.";
                    break;
                case 237:
                    strErrText = "Chýbajúce identifikačné údaje podnikateľa.";
                    break;
                case 239:
                    strErrText = "Prebieha sťahovanie aktualizácie softvéru, je potrebné počkať cca 1 minútu a príkaz znovu zopakovať.";
                    break;
                case 240:
                    strErrText = "ChDÚ je zablokované, operáciu teraz nie je možné vykonať.";
                    break;
                case 241:
                    strErrText = "ChDÚ je zaplnené na viac ako 80 %, je potrebné opakovať volanie príkazu. Aktuálnu hodnotu zaplnenia ChDÚ v % je možné zistiť prečítaním vlastnosti ProtectedStorageUsage pomocou príkazu getProperty.";
                    break;
                case 242:
                    strErrText = "ChDÚ je takmer plné (zaplnené na viac ako 95 %). Zanedlho dôjde k zaplneniu ChDÚ a bude nutná jeho výmena. Zvážte preto výmenu ChDÚ čo najskôr. Je potrebné opakovať volanie príkazu. Aktuálnu hodnotu zaplnenia ChDÚ v % je možné zistiť prečítaním vlastnosti ProtectedStorageUsage pomocou príkazu getProperty.";
                    break;
                case 266:
                    strErrText = "Bol prekročený maximálny počet položiek v dátovej správe dokladu definovaný hodnotou property NumDataMsgItems. Doklad už nie je možné riadne dokončiť.";
                    break;
                case 267:
                    strErrText = "Bol prekrocený maximálny počet platieb alebo výdavkov na doklade. Maximálny počet platieb vrátane výdavkov na jednom doklade je 256. Doklad už nie je možné riadne dokonciť.";
                    break;
                case 268:
                    strErrText = "Nevyplatiteľná suma platby, alebo výdavku v hotovosti, suma nie je zaokrúhlená.";
                    break;
                case 291:
                    strErrText = "Displej je odpojený.";
                    break;
                case 292:
                    strErrText = "Tlačiareň je odpojená.";
                    break;
                case 294:
                    strErrText = "Pri práci s displejom vznikla interná chyba.";
                    break;
                case 295:
                    strErrText = "Pri práci s tlačiarňou vznikla interná chyba.";
                    break;
                case 297:
                    strErrText = "Interná chyba. Pri vykonávaní príkazu nastala nešpecifikovaná chyba.";
                    break;
                case 298:
                    strErrText = "ChDÚ je vymenené.";
                    break;
                case 299:
                    strErrText = "ChDÚ je plné a je nutná jeho výmena, kontaktujte servis.";
                    break;
                case 301:
                    strErrText = "Nie sú splnené požadované podmienky pre vykonanie tohto príkazu.";
                    break;
                case 303:
                    strErrText = "Fiškálna tlačiareň je fiskalizovaná, operáciu nemožno vykonať po fiskalizácii.";
                    break;
                case 304:
                    strErrText = "V pamäti bitmáp nie je dostatok priestoru na uloženie bitmapy.";
                    break;
                case 305:
                    strErrText = "Fiškálna tlačiareň nie je uvedená do prevádzky, operáciu nemožno vykonať pred uvedením do prevádzky.";
                    break;
                case 321:
                    strErrText = "Strihač papiera je v zlom stave.";
                    break;
                case 401:
                    strErrText = "Aspoň jeden z poslaných parametrov nespĺňa formálne požiadavky definované pre jeho dátový typ.";
                    break;
                case 403:
                    strErrText = "V správe bolo poslané niektoré pole príkazu navyše.";
                    break;
                case 404:
                    strErrText = "V správe nebolo poslané niektoré pole príkazu.";
                    break;
                case 405:
                    strErrText = "V správe nebol poslaný niektorý z povinných parametrov.";
                    break;
                case 406:
                    strErrText = "Neznámy príkaz.";
                    break;
                case 407:
                    strErrText = "FP nemá prístup na internet alebo server neodpovedá.";
                    break;
                case 408:
                    strErrText = "Je nutné vykonať aktualizáciu SW.";
                    break;
                case 409:
                    strErrText = "Aktualizácia firmvéru z internetu vyžaduje uvedenie do prevádzky.";
                    break;
                case 601:
                    strErrText = "Nastala chyba komunikácie s ChDÚ.";
                    break;
                case 602:
                    strErrText = "ChDÚ je zaneprázdnené, operáciu teraz nie je možné vykonať.";
                    break;
                case 603:
                    strErrText = "Pri práci s ChDÚ vznikla interná chyba.";
                    break;
                case 604:
                    strErrText = "Doklad bol zamietnutý serverom eKASA.";
                    break;
                case 605:
                    strErrText = "Nedostatok miesta pre uloženie kópie dokladu. Bol dosiahnutý maximálny možný počet vytlačených riadkov na jeden doklad. Doklad už nie je možné riadne dokončiť.";
                    break;
                case 606:
                    strErrText = "Interná chyba ChDÚ - dokument žurnálu nie je uzavretý.";
                    break;
                case 901:
                    strErrText = "Fiskálna účtenka je platná a započítaná do dennej uzávierky, ale vplyvom otvorenia krytu tlačiarne mohlo dôjsť k nedotlačeniu niektorých riadkov za povinnými údajmi.";
                    break;
                case 902:
                    strErrText = "Strihač papiera je v zlom stave, ale účtenka bola kompletne vytlačená.";
                    break;
                case 903:
                    strErrText = "Fiskálna účtenka je platná a započítaná do dennej uzávierky, ale vplyvom vonkajšieho zásahu alebo minutia sa papierovej pásky mohlo dôjsť k nedotlačeniu niektorých riadkov za povinnými údajmi.";
                    break;
                default:
                    {
                        // An unknown code adds whatever ReadSerialNumber and ReadDeviceVersion
                        // return. Both need the open link, and without one they stay empty.
                        string strCode = string.Empty;
                        string strDescription = string.Empty;

                        ReadSerialNumber(out strCode);
                        ReadDeviceVersion(out strDescription);

                        strErrText = "Pre kód chyby '" + iError + "' nie je známy popis.";
                        strErrText += " Interný kód aktuálnej chyby vyčítaný z fiškálnej tlačiarne '" + strCode + "' a textový popis aktuálnej " +
                            "chyby vyčítaný z fiškálnej tlačiarne '" + strDescription + "'.";
                        break;
                    }
            }

            if (iError != 0)
            {
                try
                {
                    logger.Log("Error: " + iError + " - " + strErrText, TerminalMode.LegacyExtended, DeviceName);
                }
                catch (Exception ex)
                {
                    logger.Log("Exception: " + ex.HResult + " - " + ex.Message, TerminalMode.Custom, DeviceName);
                }
            }

            result = strErrText;
        }

        /// <summary>
        /// key2 is read in groups of three digits. The first group v gives v / 2 - 1 (integer
        /// division). Each later group gives ((v - 3 * previous) + 1) / 2 - 1. The characters built
        /// this way must equal key1 exactly.
        /// </summary>
        public bool VerifyLicense(string key1, string key2)
        {
            string returnValue = string.Empty;
            byte compValue = 0;

            // An empty or null key1 is rejected before key2 is looked at.
            if (string.IsNullOrEmpty(key1)) { return false; }
            try
            {
                // Leftover digits beyond a multiple of three are ignored. A non-numeric group, a
                // result outside 0..255 or a null key2 throws inside the try and yields false.
                for (int ing = 0; ing < (key2.Length / 3); ing++)
                {
                    if (ing == 0)
                    {
                        compValue = Convert.ToByte((short.Parse(key2.Substring(ing * 3, 3)) / 2) - 1);
                        returnValue = returnValue + Convert.ToChar(compValue).ToString();
                    }
                    else
                    {
                        compValue = Convert.ToByte(((short.Parse(key2.Substring(ing * 3, 3)) - (3 * compValue)) + 1) / 2 - 1);
                        returnValue = returnValue + Convert.ToChar(compValue).ToString();
                    }
                }
                if (key1 == returnValue) { return true; } else { return false; }
            }
            catch { return false; }
        }

        /// <summary>
        /// Each configuration line is matched with Contains, but its value is cut at a fixed offset
        /// equal to the key length. A line must therefore start with the key spelled exactly, with
        /// " = " around the equals sign. "CashierName = " is 14 characters, so Substring(14) is the
        /// value.
        /// </summary>
        private bool GetSettings(List<string> config)
        {
            // Only the connection fields are reset on each call. All other settings keep their
            // previous value when a line is missing or its true/false text isn't recognised.
            rs232Enabled = false;
            comPort = 0;
            baudRate = 0;
            tcpEnabled = false;
            ipAddress = string.Empty;
            portNumber = 0;

            // A malformed port, IP address, port number or ZeroTaxLevelIndex returns false at
            // once, and every later line is left unread. Both callers ignore the return value and
            // go on with what was parsed so far.
            foreach (string text in config)
            {
                if (text.Contains("PrintDuplicateReceipt = "))
                {
                    if (text.Contains("PrintDuplicateReceipt = true"))
                    {
                        printDuplicateReceipt = true;
                    }
                    else if (text.Contains("PrintDuplicateReceipt = false"))
                    {
                        printDuplicateReceipt = false;
                    }
                }

                if (text.Contains("CommunicationPort = "))
                {
                    // "CommunicationPort = " is 20 characters. The value can take three forms.
                    // "COMn" selects USB on port n. "COMn:baud" selects RS232. "a.b.c.d:port"
                    // selects TCP. For the IP form, only the four parts being integers is checked.
                    string[] ports = text.Substring(20).Split(':');
                    if (ports.Length < 1 || ports.Length > 2)
                    {
                        break;
                    }
                    if (ports.Length == 1)
                    {
                        int Index = ports[0].LastIndexOf("COM");
                        // With a single part, "COM" must start the value. Anything else, or a
                        // missing port number, rejects the configuration.
                        if (Index != 0)
                        {
                            return false;
                        }
                        int port;
                        if (!int.TryParse(ports[0].Substring(Index + 3), out port))
                        {
                            return false;
                        }
                        comPort = port;
                        rs232Enabled = false;
                    }
                    if (ports.Length == 2)
                    {
                        int Index = ports[0].LastIndexOf("COM");
                        if (Index > 0)
                        {
                            return false;
                        }
                        if (Index == 0)
                        {
                            int port;
                            if (!int.TryParse(ports[0].Substring(Index + 3), out port))
                            {
                                return false;
                            }
                            comPort = port;
                            int rate;
                            if (!int.TryParse(ports[1], out rate))
                            {
                                return false;
                            }
                            baudRate = rate;
                            rs232Enabled = true;
                        }
                        if (Index == -1)
                        {
                            string[] ip = ports[0].Split('.');
                            if (ip.Length != 4)
                            {
                                return false;
                            }
                            int r;
                            for (int i = 0; i < 4; i++)
                            {
                                if (!int.TryParse(ip[i], out r))
                                {
                                    return false;
                                }
                            }
                            ipAddress = ports[0];
                            int port;
                            if (!int.TryParse(ports[1], out port))
                            {
                                return false;
                            }
                            portNumber = port;
                            tcpEnabled = true;
                        }
                    }
                }
                string key = "TaxPayer = ";
                // This can only clear taxPayer. Open sets it to true before parsing, so a
                // missing line means a tax payer. InitFiscalPrinter does not reset it.
                if (text.Contains(key) && text.Substring(key.Length).ToUpper().Contains("FALSE"))
                {
                    taxPayer = false;
                }
                key = "ZeroTaxLevelIndex = ";
                if (text.Contains(key))
                {
                    int ZeroTaxLevelIndex;
                    if (!int.TryParse(text.Substring(key.Length), out ZeroTaxLevelIndex))
                    {
                        return false;
                    }
                    zeroTaxLevelIndex = ZeroTaxLevelIndex;
                }

                if (text.Contains("PrintFiscalReceipt = "))
                {
                    if (text.Contains("PrintFiscalReceipt = false"))
                    {
                        printFiscalReceipt = false;
                    }
                    else if (text.Contains("PrintFiscalReceipt = true"))
                    {
                        printFiscalReceipt = true;
                    }
                }
                if (text.Contains("CashierName = "))
                {
                    cashierName = text.Substring(14);
                }
                if (text.Contains("Trace_ZapnutLogovanie = "))
                {
                    if (text.Contains("Trace_ZapnutLogovanie = true"))
                    {
                        traceEnabled = true;
                    }
                    else if (text.Contains("Trace_ZapnutLogovanie = false"))
                    {
                        traceEnabled = false;
                    }
                }
                if (text.Contains("Trace_AdresarLogovanie = "))
                {
                    traceDirectory = text.Substring(25);
                }
                if (text.Contains("Trace_MenoLogovaciehoSuboru = "))
                {
                    traceFileName = text.Substring(30);
                }
                if (text.Contains("Mail_ZapnutPosielanie = "))
                {
                    if (text.Contains("Mail_ZapnutPosielanie = true"))
                    {
                        mailSendingEnabled = true;
                    }
                    else if (text.Contains("Mail_ZapnutPosielanie = false"))
                    {
                        mailSendingEnabled = false;
                    }
                }
                if (text.Contains("Mail_AdresatPrvy = "))
                {
                    mailRecipientFirst = text.Substring(19);
                }
                if (text.Contains("Mail_AdresatDruhy = "))
                {
                    mailRecipientSecond = text.Substring(20);
                }
                if (text.Contains("PaymentCashDescription = "))
                {
                    paymentCashDescription = text.Substring(25);
                }
                if (text.Contains("PaymentCardDescription = "))
                {
                    paymentCardDescription = text.Substring(25);
                }
                if (text.Contains("FooterTextLine_"))
                {
                    try
                    {
                        // A footer line is taken only if its single-digit number is the next one
                        // expected. Lines must come in order 1, 2, 3 and so on, at most 9. An
                        // out-of-order number is skipped, and so are all numbers after it.
                        if (int.Parse(text.Substring(text.IndexOf('_') + 1, 1)) == trailerLines.Count + 1)
                        {
                            // "FooterTextLine_N = " is 19 characters for a one-digit N.
                            trailerLines.Add(text.Substring(19));
                        }
                    }
                    catch { }
                }
                if (text.Contains("FooterRewritingSymbol = "))
                {
                    footerRewritingSymbol = text.Substring(24);
                }
                if (text.Contains("PrintFooter = "))
                {
                    if (text.Contains("PrintFooter = true"))
                    {
                        printFooter = true;
                    }
                    else if (text.Contains("PrintFooter = false"))
                    {
                        printFooter = false;
                    }
                }
                if (text.Contains("PrintFooter_NegativeTotal = "))
                {
                    if (text.Contains("PrintFooter_NegativeTotal = true"))
                    {
                        printFooterNegativeTotal = true;
                    }
                    else if (text.Contains("PrintFooter_NegativeTotal = false"))
                    {
                        printFooterNegativeTotal = false;
                    }
                }
                if (text.Contains("Print_NC = "))
                {
                    if (text.Contains("Print_NC = true"))
                    {
                        printNegativeCopy = true;
                    }
                    else if (text.Contains("Print_NC = false"))
                    {
                        printNegativeCopy = false;
                    }
                }
                if (text.Contains("Print_OC = "))
                {
                    if (text.Contains("Print_OC = true"))
                    {
                        printOriginalCopy = true;
                    }
                    else if (text.Contains("Print_OC = false"))
                    {
                        printOriginalCopy = false;
                    }
                }
                if (text.Contains("CheckBoundItem = "))
                {
                    if (text.Contains("CheckBoundItem = true"))
                    {
                        checkBoundItem = true;
                    }
                    else if (text.Contains("CheckBoundItem = false"))
                    {
                        checkBoundItem = false;
                    }
                }
                if (text.Contains("BoundItem_"))
                {
                    try
                    {
                        // "BoundItem_N = " is 14 characters for a one-digit N. This list and the
                        // footer and non-tax lists are never cleared here, so a second parse
                        // appends to them.
                        boundItems.Add(text.Substring(14));
                    }
                    catch { }
                }
                if (text.Contains("PrintDeliveryNote = "))
                {
                    if (text.Contains("PrintDeliveryNote = true"))
                    {
                        printDeliveryNote = true;
                    }
                    else if (text.Contains("PrintDeliveryNote = false"))
                    {
                        printDeliveryNote = false;
                    }
                }
                if (text.Contains("NontaxPaymentType"))
                {
                    try
                    {
                        // Whatever follows the first 20 characters is stored. A value already in
                        // the list is not added twice.
                        string str = text.Substring(20);
                        if (!nontaxPaymentTypes.Contains(str))
                        {
                            nontaxPaymentTypes.Add(str);
                        }
                    }
                    catch { }
                }
                if (text.Contains("HeaderBitmap = "))
                {
                    // A non-numeric bitmap value falls back to 0 rather than rejecting the
                    // configuration.
                    if (!int.TryParse(text.Substring(15), out headerBitmap))
                    {
                        headerBitmap = 0;
                    }
                }
                if (text.Contains("TrailerBitmap = "))
                {
                    if (!int.TryParse(text.Substring(16), out trailerBitmap))
                    {
                        trailerBitmap = 0;
                    }
                }
                if (text.Contains("PrintPaymentsReport = "))
                {
                    if (text.Contains("PrintPaymentsReport = true"))
                    {
                        printPaymentsReport = true;
                    }
                    else if (text.Contains("PrintPaymentsReport = false"))
                    {
                        printPaymentsReport = false;
                    }
                }
            }
            return true;
        }

        public int PrintDocumentCopy(int fromIndex, int toIndex)
        {
            int err;
            int firstRecDocId = -1;
            int lastRecDocId = -1;

            err = RetrieveRecBoundary(fromIndex, toIndex, out firstRecDocId, out lastRecDocId);
            if (err != 0)
            {
                return err;
            }
            err = PrintJournalRange(firstRecDocId, lastRecDocId);
            if (err != 0)
            {
                return err;
            }
            return 0;
        }

        private int RetrieveRecBoundary(int fromIndex, int toIndex, out int firstRecDocId, out int lastRecDocId)
        {
            firstRecDocId = -1;
            lastRecDocId = -1;

            int err;
            string str;

            err = SendCommand("retrieveRecBoundary", "1\t1\t1\t" + fromIndex + "\t" + fromIndex + "\t" + toIndex, out str);
            if (err != 0) { return err; }

            try
            {
                // The reply must carry two integer document ids. Anything else returns -1.
                firstRecDocId = Convert.ToInt32(str.Split('\t')[0]);
                lastRecDocId = Convert.ToInt32(str.Split('\t')[1]);
            }
            catch
            {
                return -1;
            }

            return 0;
        }

        private int PrintJournalRange(int firstRecDocId, int lastRecDocId)
        {
            int err;
            string str;

            err = SendCommand("printJournalContent", "1\t" + firstRecDocId + "\t" + lastRecDocId, out str);
            if (err != 0) { return err; }
            return 0;
        }

        public int RunSpecialFeature(FiscalBatchProcessing.enmSpecialFeature eCmd, string toDir, out string fName)
        {
            fName = string.Empty;

            try
            {
                int result;
                switch (eCmd)
                {
                    case FiscalBatchProcessing.enmSpecialFeature.GetCountDailyReport:
                        result = LoadDailyClosureCount();
                        if (result != 0) { return result; }
                        // A negative count from the device is treated as a failure. On success the
                        // count is returned as text in fName. Other commands return -2.
                        if (dailyClosureCount < 0) { return -1; }
                        fName = dailyClosureCount.ToString();
                        break;

                    case FiscalBatchProcessing.enmSpecialFeature.GetCountReceipt:
                        result = LoadReceiptCount();
                        if (result != 0) { return result; }
                        if (receiptCount < 0) { return -1; }
                        fName = receiptCount.ToString();
                        break;

                    default:
                        return -2;
                }
                return 0;
            }
            catch (Exception ex)
            {
                logger.Log(DeviceName, string.Format("SpecialFeature({0}, {1}, {2}) - Exception: {3}", eCmd, toDir, fName, ex.Message));
                return -2;
            }
        }

        private enum LanguageId : int
        {
            Default = 0,
            Slovak = 1051,
            EnglishUk = 2057,
        }

        private enum MessageKind : int
        {
            Header = 1,
            Footer = 2,
            Notice = 3,
            Barcode = 4,
            Logo = 5,
        }

        private enum PaymentType : int
        {
            Unspecified = -1,
            Cash = 0,
            Card = 1,
            Check = 2,
            Other = 3,
            Voucher = 4,
            Coupon = 5,
            Credit = 6,
        }

        private enum ItemOperation : int
        {
            Sale = 1,
            Void = 2,
            Refund = 3,
            Correction = 4,
            Discount = 5,
        }

        private enum LogoType : int
        {
            Primary = 1,
            Secondary = 2,
        }

        private enum AdjustmentKind : int
        {
            Percent = 1,
            Amount = 2,
        }

        private enum SaleKind : int
        {
            Standard = 1,
            Weighed = 3,
            Excise = 5,
            Deposit = 7,
        }

        private enum ReceiptKind : int
        {
            Standard = 1,
        }
    }
}
