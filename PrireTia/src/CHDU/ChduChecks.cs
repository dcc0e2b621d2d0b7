/*
 * Declares CHDU check options, where AllRuning (3) combines Hardware and ReceiptData and All (7)
 * adds Initialize, and two event handler delegates.
 */
namespace PrireTia.CHDU
{
    public enum CHDUCheckOptions
    {
        Hardware = 1,
        ReceiptData = 2,
        Initialize = 4,
        AllRuning = 3,
        All = 7
    }


    public delegate void CheckPrinterStatusEventHandler(object sender, CheckPrinterStatusEventArgs e);

    public delegate void CheckConnectionEventHandler(object sender, CheckConnectionEventArgs e);
}
