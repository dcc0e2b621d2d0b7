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
        /// <summary>A receipt registered online (with its UID).</summary>
        _0A = 0x0A,
        /// <summary>An invoice payment.</summary>
        _0B_INVOICE = 0x0B,
        /// <summary>A receipt registered offline (with its OKP only).</summary>
        _0C = 0x0C,
        _0D_CREDIT_NOTE = 0x0D,
        /// <summary>A text printed in the templates' frame.</summary>
        NonFiscalPrint = 0x0E,
        /// <summary>A location registered online.</summary>
        _0F = 0x0F,
        /// <summary>A location registered offline.</summary>
        _11 = 0x11,
        PeriodCloseTry = 0x13,
        ClosurePrint = 0x14,
        KRJLogin = 0x15,
        KRJLogout = 0x16,
        MsgOfflineRegistered = 0x17,
        CorrectTotal = 0x18,
        CorrectPayment = 0x19,
        CorrectReceiptId = 0x1A,
        ExchangeChdu = 0x1B,
        AddSerialNumber = 0x1C,
        Initialization = 0x1D,
        /// <summary>A request to cancel a document.</summary>
        _1E = 0x1E,
        _1F = 0x1F,
        _20_REPAIR_COPY_OFFLINE = 0x20,
        _21 = 0x21,
        _22 = 0x22,
        _23 = 0x23,
        Pohyb = 0x24,
        Negacia = 0x25,
        PotvrdenieOSpracovani = 0x26,
        HlaseniePolohyVodicaRequest = 0x27,
        HlaseniePolohySofCSLoggRequest = 0x28,
        Zlava2 = 0x29,

        // The same types under the API's names.
        /// <summary>The CHDU's start: the opening of its first day.</summary>
        Obnovenie = StartCHDU,
        DennaUzavierka = FinancialStatement,
        PeriodClose = TurnsFinancialStatement,
        MsgCorrection = CorrectedMessage,
        PrihlaseniaDokladu = _0A,
        PrihlaseniaDokladuEKasa = _0A,
        Prihlaseny = _0A,
        EET2_Prihlaseny = _0A,
        MsgPrint = _0A,
        NeprihlaseniaDokladu = _0C,
        NeprihlaseniaDokladuEKasa = _0C,
        MsgNoPrint = _0C,
        Poloha = _0F,
        PolohaNepohoda = _11,
        EET2_PolohaNepohoda = _11,
        ZiadostOZrusenie = _1E,
        EET2_ZiadostOZrusenie = _1E,
        ZiadostOZrusenieUzlaEET = _1F,
        EET2_ZiadostOZrusenieUzlaEET = _1F,
        Oprava = _20_REPAIR_COPY_OFFLINE,
        PolohaNepohodaUzlaEET = _22,
        EET2_PolohaNepohodaUzlaEET = _22,
        Zamena = CorrectPayment,
        EET2_Zamena = CorrectPayment,
        PohybEKasa = Pohyb,
        NegaciaEKasa = Negacia,
        PotvrdenieOSpracovaniEKasa = PotvrdenieOSpracovani,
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

        // The same types under the API's names.
        PD = PokladnicnyDoklad,
        Vloženie = Vklad,
        Výber = Vyber,
        Faktura = UhradaFaktury,
        Faktúra = UhradaFaktury,
        Vratenie = NeplatnyDoklad,
        Oprava = OpravaCelkovejSumy,
        Korekcia = OpravaCelkovejSumy,
        TotalCorrection = OpravaCelkovejSumy,
        Zamena = ZamenaPlatidla,
        Zmena = ZamenaPlatidla,
        TotalMoneyChange = ZamenaPlatidla,
    }

    /// <summary>How a stamp is written in its block: as XML (STAMP) or as '~' tokens.</summary>
    public enum EMessageStampType
    {
        Xml,
        TokenizeText,
    }
}
