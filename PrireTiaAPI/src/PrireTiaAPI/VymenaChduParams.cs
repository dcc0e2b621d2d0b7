using System;

namespace PrireTiaAPI
{
    /// <summary>
    /// The exchange of the CHDU: the old unit (serial numbers, register key, blocks, last receipt
    /// and totals), the new one (the N fields) and the AU and IU loaded into it.
    /// </summary>
    public class VymenaChduParams
    {
        public string SerialNumber { get; set; }
        public string ExternalSerialNumber { get; set; }
        public string ChduKey { get; set; }
        public long BlockCount { get; set; }
        public string SerialNumberN { get; set; }
        public string ExternalSerialNumberN { get; set; }
        public string ChduKeyN { get; set; }
        public long BlockCountN { get; set; }
        public int LastReceiptNumber { get; set; }
        public DateTime LastreceiptDate { get; set; }
        public decimal Total_P1 { get; set; }
        public decimal Total_P2 { get; set; }
        public decimal Total_P3 { get; set; }
        public decimal Total_P4 { get; set; }
        public decimal Total_P5 { get; set; }
        public string AU { get; set; }
        public string PasswordAu { get; set; }
        public string IU { get; set; }
        public bool Exception48 { get; set; }
    }

    /// <summary>The result of the exchange of the CHDU.</summary>
    public class VymenaChduStatus : TaxisStatus
    {
        public VymenaChduStatus()
        {
        }

        internal VymenaChduStatus(TaxisStatus status) : base(status)
        {
        }

        internal VymenaChduStatus(Exception ex) : base(ex)
        {
        }
    }

    /// <summary>New authentication data (AU) and their password, loaded in place of the current ones.</summary>
    public class ResetAuParams
    {
        public string Xml { get; set; }
        public string Heslo { get; set; }
    }
}
