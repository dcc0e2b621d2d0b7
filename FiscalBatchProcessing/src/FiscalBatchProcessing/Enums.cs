/*
 * Enumerations shared across the fiscal batch code: flags for verification and first submission,
 * the processing regime, message severities, price adjustment kinds, log levels, special feature
 * codes, and fiscal device and payment terminal models.
 */
namespace FiscalBatchProcessing
{
    public enum Overeni
    {
        OVEROVACI = 1,
        OSTRY = 0
    }

    public enum PrvniZaslani
    {
        PRVNI = 1,
        OPAKOVANE = 0
    }

    public enum Rezim
    {
        BEZNY,
        ZJEDNODUSENY
    }

    /// <summary>
    /// Values above zero are success or progress kinds, zero is a question, and values below zero
    /// grow more severe down to Exception at -3.
    /// </summary>
    public enum eErrorTypes
    {
        Debug = 3,
        Start = 2,
        Ok = 1,
        Question = 0,
        Warning = -1,
        Error = -2,
        Exception = -3
    }

    public enum enmAdjustmentType
    {
        None = 0,
        Discount = 1,
        Surcharge = 2,
        Rounding = 5
    }

    // Type of log level
    public enum enmLogLevels
    {
        Off = 0, /// No log.
        Fine = 1, /// Only Exceptions.
        Finer = 2, /// Exceptions and major errors.
        Finest = 3, /// Exceptions, errors and others.
        All = 4 /// All debug messages.
    }

    public enum enmSpecialFeature
    {
        /// <summary>
        /// Codes fall into groups by their leading digits: 1000xx, 1010xx and 1020xx.
        /// </summary>
        RepeatedEvidenceReceipts = 100001,
        EvidenceIntervalReport = 100002,
        GetCountDailyReport = 101001,
        GetCountReceipt = 101002,
        GetUnsentStatus = 102001,
        SendAllUnsent = 102002,
        PrintAllUnsent = 102003,
    }

    public enum enm_FiskalModel
    {
        None = 0,
        EFox = 1,
        Pegas = 2,
        KUBE = 3,
        FiskalPRO = 4,
        Posnet = 5,
        FT4000 = 6,
        /// <summary>
        /// For EFox and FiskalPRO the eKasa value is the base model value plus ten.
        /// </summary>
        EFox_eKasa = 11,
        FiskalPRO_eKasa = 14,
        Nixdorf_eKasa = 17,
        Taxis_eKasa = 18,
        PrireTia_eKasa = 19,
        Euro = 21,
        Euro_eKasa = 22,
        Printer = 50,
        Test = 99,
    }

    public enum enm_TerminalModel
    {
        None = 0,
        A3Soft = 1,
        VeriFone_VX_520_GIBASK = 2,
        Test = 99,

    }
}
