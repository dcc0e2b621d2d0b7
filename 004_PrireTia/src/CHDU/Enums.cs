namespace PrireTia.CHDU
{
    /// <summary>
    /// The type of a message kept in the CHDU, as each of its blocks records it. The codes from
    /// 0x0A on are the eKasa documents (receipts, invoices, locations) and their repairs.
    /// </summary>
    public enum EMessageType
    {
        Undefined = 0x00,
        StartCHDU = 0x01,
        AuthData = 0x02,
        IdentityData = 0x03,
        FinancialStatement = 0x04,
        TurnsFinancialStatement = 0x05,
        SendLogo = 0x06,
        BeforeLoginMessage = 0x07,
        ServiceMessage = 0x08,
        CorrectedMessage = 0x09,
        /// <summary>A text printed in the templates' frame.</summary>
        NonFiscalPrint = 0x0E,
        /// <summary>A receipt registered online (with its UID).</summary>
        _0A = 0x0A,
        /// <summary>An invoice payment.</summary>
        _0B_INVOICE = 0x0B,
        /// <summary>A receipt registered offline (with its OKP only).</summary>
        _0C = 0x0C,
        _0D_CREDIT_NOTE = 0x0D,
        /// <summary>A location registered online.</summary>
        _0F = 0x0F,
        /// <summary>A location registered offline.</summary>
        _11 = 0x11,
        _1E = 0x1E,
        _1F = 0x1F,
        _20_REPAIR_COPY_OFFLINE = 0x20,
        _21 = 0x21,
        _22 = 0x22,
        _23 = 0x23,
    }

    /// <summary>The document types of a stamp (MessageStamp.ReceiptType codes).</summary>
    public enum EReceiptType
    {
        Nedefinovany,
        Vklad,
        Vyber,
        PokladnicnyDoklad,
        NeplatnyDoklad,
        UhradaFaktury,
        Poloha,
        OpravaCelkovejSumy,
        ZamenaPlatidla,
    }

    /// <summary>How a stamp is written in its block: as XML (STAMP) or as '~' tokens.</summary>
    public enum EMessageStampType
    {
        Xml,
        TokenizeText,
    }
}
