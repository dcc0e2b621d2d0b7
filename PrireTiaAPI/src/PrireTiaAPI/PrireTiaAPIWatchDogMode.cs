namespace PrireTiaAPI
{
    /// <summary>Where the watchdog reports go: nowhere, the portal, or the service of WatchDogSvcSettings.</summary>
    public enum PrireTiaAPIWatchDogMode
    {
        None,
        TaxisUrl,
        CustomUrl
    }

    /// <summary>When the watchdog reports: never, with each sent receipt, or on the timer.</summary>
    public enum PrireTiaAPIWatchDogEvent
    {
        Off,
        OnSendReceipt,
        OnTimer
    }

    /// <summary>The watchdog service of the CustomUrl mode.</summary>
    public class PrireTiaAPIWatchDogSvcSettings
    {
        public string Url { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
    }

    /// <summary>What caused a watchdog report (sent as its number).</summary>
    public enum ChduAction
    {
        Ziaden,
        Jeden,
        Activity,
        Heartbeat,
        Koniec
    }

    /// <summary>How SendBosRequest reports the unsent documents.</summary>
    public enum ReportMode
    {
        RefreshSendingTime,
        SaveState
    }
}
