/*
 * Declares the CHDU error codes, 4000 to 4034 with no 4019; ChduDriver casts them to int for
 * PrireTiaException and keeps the value as ushort.
 */
namespace PrireTia
{
    public static partial class PrireTiaErrorCode
    {
        public enum Chdu
        {
            None = 0,
            ConnectingError = 4000,
            NotConnected = 4001,
            MissingMessage = 4002,
            TimeoutCommand = 4003,
            TimeoutDataBlock = 4004,
            /// <summary>
            /// Also what a CHDU refusal reports when it gives no readable code.
            /// </summary>
            BadCommand = 4005,
            ParameterOutOfRange = 4006,
            InvalidParameter = 4007,
            CTS = 4008,
            NoResponseData = 4009,
            InvalidStoredMessage = 4010,
            InvalidExecutionCommand = 4011,
            /// <summary>
            /// Raised when a message identifier names another fiscal id or serial number.
            /// </summary>
            ChangedCHDU = 4012,
            LockCHDU = 4013,
            InvalidChduFile = 4014,
            OtherChduFile = 4015,
            UndefinedExportMode = 4016,
            UnableToWriteRepairFile = 4017,
            UnknownBlock = 4018,

            InvalidMessageForPrintCopy = 4020,
            InvalidMessageGroup = 4021,
            MissingFinancialStatement = 4022,
            MissingStartBlock = 4023,
            BadStartBlock = 4024,
            MissingIdentityData = 4025,
            MissingAuthData = 4026,
            TimeoutChdu = 4027,
            NoPrinterReady = 4028,
            LicenseExpired = 4029,
            UndefinedLicense = 4030,
            UnknownApplication = 4031,
            ChduIsUsed = 4032,
            /// <summary>
            /// Reported when an answer's checksum does not match its text.
            /// </summary>
            CRC = 4033,
            ChduIsUsedAnotherDIC = 4034
        }
    }
}
