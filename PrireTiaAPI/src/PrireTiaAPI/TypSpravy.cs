namespace PrireTiaAPI
{
    /// <summary>
    /// The type of a message kept in the CHDU as the API reports it: the same codes as the
    /// engine's PrireTia.CHDU.EMessageType, which is cast to it value for value.
    /// </summary>
    public enum TypSpravy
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
        _0A = 0x0A,
        _0B_INVOICE = 0x0B,
        _0C = 0x0C,
        _0D_CREDIT_NOTE = 0x0D,
        NonFiscalPrint = 0x0E,
        _0F = 0x0F,
        _11 = 0x11,
        _1E = 0x1E,
        _1F = 0x1F,
        _20_REPAIR_COPY_OFFLINE = 0x20,
        _21 = 0x21,
        _22 = 0x22,
        _23 = 0x23,
    }
}
