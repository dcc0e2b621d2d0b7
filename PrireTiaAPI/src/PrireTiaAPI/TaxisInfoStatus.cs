/*
 * Gathers the cash register's state into TaxisInfoStatus: the result fields, DIC, DKP and AU
 * expiry come from a PrireTiaStatusResult, and the version, last receipt, last closure and total
 * are read from the CHDU driver when a CHDU is connected. The fields from PocetNeprihlasenych on
 * are left at their defaults by that constructor. InfoTaxisStatus groups this state with the
 * network and identity data and holds its dates as text.
 */
using System;
using PrireTia;
using PrireTia.CHDU;

namespace PrireTiaAPI
{
    /// <summary>
    /// The state of the cash register (TaxisInfo): the CHDU and its status, and what the CHDU
    /// holds of the last receipt and closure.
    /// </summary>
    public class TaxisInfoStatus : TaxisStatus
    {
        public TaxisInfoStatus()
        {
        }

        internal TaxisInfoStatus(PrireTiaStatusResult status)
        {
            OK = status.OK;
            ErrorCode = status.ErrorCode;
            // A null message is stored as empty, so Message is never null after this constructor.
            Message = status.Message ?? string.Empty;
            Chdu = new ChduInfo(status);
            Dic = status.DIC;
            Dkp = status.DKP;
            ExpiraciaAU = status.ExpirationDate;
            // The driver is asked only when the result reports a connected CHDU and a driver
            // exists; otherwise info is null and Verzia, the receipt number, both dates and Total
            // keep their defaults (null, 0, DateTime.MinValue, 0).
            ChduStoredInfo info = status.IsConnectedChdu && PrireTia.PrireTia.ChduDriver != null ? PrireTia.PrireTia.ChduDriver.GetChduStoredInfo() : null;
            if (info != null)
            {
                Version version = info.GetLastMessageVersion();
                // A message without a version gives an empty Verzia rather than null.
                Verzia = version != null ? version.ToString() : string.Empty;
                PosledneCisloDokladu = info.LastReceiptNumber;
                DatumPoslednehoDokladu = info.LastReceiptDate;
                DatumPoslednejUzavierky = info.LastFinancialStatementDT;
                Total = info.Total;
            }
        }

        public ChduInfo Chdu { get; set; }
        public string Dic { get; set; }
        public string Dkp { get; set; }
        public DateTime ExpiraciaAU { get; set; }
        public string Verzia { get; set; }
        public int PosledneCisloDokladu { get; set; }
        public DateTime DatumPoslednehoDokladu { get; set; }
        public DateTime DatumPoslednejUzavierky { get; set; }
        public decimal Total { get; set; }
        public int PocetNeprihlasenych { get; set; }
        public DateTime DatumNajstarsejSpravy { get; set; }
        public bool JeVynimka48 { get; set; }
        public bool AutoLoginOfflineDocuments { get; set; }
        public DateTime DatumServera { get; set; }
        public string IdEKasy { get; set; }
        public string NazovEKasy { get; set; }
        public string WatchDog { get; set; }
        public string Trace { get; set; }
    }

    /// <summary>
    /// The state, network and identity data together, with the dates as text (empty when there is
    /// none).
    /// </summary>
    public class InfoTaxisStatus
    {
        public TaxisInfoStatus status { get; set; }
        public TaxisNetworkState network { get; set; }
        public TaxisIdentityData iu { get; set; }
        public string dkp { get; set; }
        public string datumPoslednehoDokladu { get; set; }
        public string datumNajstarsejSpravy { get; set; }
        public string expiraciaAU { get; set; }

        public void SetDatumPoslednehoDokladu(DateTime date)
        {
            datumPoslednehoDokladu = FormatDate(date);
        }

        public void SetDatumNajstarsejSpravy(DateTime date)
        {
            datumNajstarsejSpravy = FormatDate(date);
        }

        public void SetExpiraciaAU(DateTime date)
        {
            expiraciaAU = FormatDate(date);
        }

        private static string FormatDate(DateTime date)
        {
            // A date not after DateTime.MinValue, such as one never set, gives an empty string;
            // otherwise the ':' in the pattern is the current culture's time separator, as no
            // format provider is passed.
            return date > DateTime.MinValue ? date.ToString("dd.MM.yyyy HH:mm") : string.Empty;
        }
    }
}
