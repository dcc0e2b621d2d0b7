/*
 * Reply to a receipt info request. On top of TaxisStatus it carries the receipt's external number,
 * total, type, value, number, date, QR code and identifiers.
 */
using System;

namespace PrireTiaAPI
{
    public class PrireTiaAPIDokladInfoStatus : TaxisStatus
    {
        /// <summary>
        /// The public parameterless constructor leaves every value at its default, for code that
        /// fills the properties one by one, as deserialisation does.
        /// </summary>
        public PrireTiaAPIDokladInfoStatus()
        {
        }

        /// <summary>
        /// Internal, so only this assembly builds an error reply from an exception; the TaxisStatus
        /// base constructor decides what it takes from the exception.
        /// </summary>
        internal PrireTiaAPIDokladInfoStatus(Exception e) : base(e)
        {
        }



        /// <summary>
        /// The field names differ from the public property names. Serialisation uses the property
        /// names, for example ExterneCislo rather than _externalId.
        /// </summary>
        private String _externalId;
        /// <summary>
        /// Total and HodnotaDokladu are separate decimal values, and both stay 0 until set.
        /// </summary>
        private Decimal _total;
        private String _docType;
        private Decimal _docAmount;
        private Int32 _docNumber;
        private DateTime _datum;
        private String _qrcode;
        private String _uid;
        private String _receiptId;
        private String _okp;

        public String ExterneCislo { get { return _externalId; } set { _externalId = value; } }
        public Decimal Total { get { return _total; } set { _total = value; } }
        public String TypDokladu { get { return _docType; } set { _docType = value; } }
        public Decimal HodnotaDokladu { get { return _docAmount; } set { _docAmount = value; } }
        public Int32 CisloDokladu { get { return _docNumber; } set { _docNumber = value; } }
        public DateTime Datum { get { return _datum; } set { _datum = value; } }
        public String QRCode { get { return _qrcode; } set { _qrcode = value; } }
        public String UniqueBlockIdentifier { get { return _uid; } set { _uid = value; } }
        public String ReceiptId { get { return _receiptId; } set { _receiptId = value; } }
        public String Okp { get { return _okp; } set { _okp = value; } }

        
    }
}
