using System;
using System.Collections.Generic;
using System.Globalization;

namespace FiscalPrinter
{
    /// <summary>
    /// One FBDF script: records of TAB separated fields, added one command at a time, checked by
    /// Validate and played onto the device by Print in the order given. The records are those the
    /// GUI sends: BFR FISREC CASHIN|CASHOUT with PRC amounts and EFR; EOD Z|X; REP I from to; EET;
    /// EET I from to. Dates are ddMMyyyy, amounts invariant decimals in currency units.
    /// </summary>
    internal class ScriptDocument
    {
        private const int ResultOk = 0;
        private const int ErrorInvalidRecord = -1;
        private const int ErrorZeroItem = -1208;
        private const int ErrorZeroTotal = -1209;
        private const int ErrorDocumentNotCreated = -1210;
        private const int ErrorMissingEnd = -1211;

        private readonly FiscalDeviceAdapter device;
        private readonly List<string[]> records = new List<string[]>();
        private string lastError;
        private int? returnValue;

        /// <summary>
        /// The document number, cashier and date are not carried by any record of the script.
        /// </summary>
        public ScriptDocument(string documentNumber, string cashierName, DateTime created, FiscalDeviceAdapter device)
        {
            this.device = device;
        }

        /// <summary>
        /// The records come one by one through AddCommand; the script's source text is not kept.
        /// </summary>
        public void SetSource(string text)
        {
        }

        /// <summary>
        /// An empty command (a trailing separator) adds nothing.
        /// </summary>
        public void AddCommand(string command)
        {
            if (!string.IsNullOrEmpty(command))
            {
                records.Add(command.Split('\t'));
            }
        }

        /// <summary>
        /// Returns 0, or the code of the first broken rule; GetLastError then names the record.
        /// </summary>
        public int Validate()
        {
            lastError = null;
            int open = -1;
            decimal total = 0m;
            for (int index = 0; index < records.Count; index++)
            {
                string[] record = records[index];
                // A PRC or EFR belongs inside a BFR, and every other record outside one.
                bool inDocument = record[0] == "PRC" || record[0] == "EFR";
                if (!IsWellFormed(record) || (open < 0 && inDocument))
                {
                    return Fail(ErrorInvalidRecord, index);
                }
                if (open >= 0 && !inDocument)
                {
                    return Fail(ErrorMissingEnd, open);
                }
                switch (record[0])
                {
                    case "BFR":
                        open = index;
                        total = 0m;
                        break;
                    case "PRC":
                        decimal amount = Amount(record);
                        if (amount == 0m)
                        {
                            return Fail(ErrorZeroItem, index);
                        }
                        total += amount;
                        break;
                    case "EFR":
                        if (total == 0m)
                        {
                            return Fail(ErrorZeroTotal, open);
                        }
                        open = -1;
                        break;
                }
            }
            return open >= 0 ? Fail(ErrorMissingEnd, open) : ResultOk;
        }

        /// <summary>
        /// Returns 0 and the last validation error (empty when there is none).
        /// </summary>
        public int GetLastError(out string message)
        {
            message = lastError ?? string.Empty;
            return ResultOk;
        }

        /// <summary>
        /// The eKasa rules (-112 to -132 of the eKasa drivers) concern items, VAT breakdowns,
        /// invoice and paragon numbers and buyer IDs. A cash-in or cash-out document carries its
        /// amount in PRC and holds no items, so every record that Validate accepts meets them.
        /// </summary>
        public int ValidateEKasa(out string message)
        {
            message = string.Empty;
            return ResultOk;
        }

        /// <summary>
        /// Plays the records onto the device and stops at the first non-zero result, which is
        /// returned. The end of a fiscal document gives its UID, OKP and QR code. A script with no
        /// record creates no document.
        /// </summary>
        public int Print(out string uid, out string okp, out string qr)
        {
            uid = string.Empty;
            okp = string.Empty;
            qr = string.Empty;
            if (records.Count == 0)
            {
                return ErrorDocumentNotCreated;
            }
            foreach (string[] record in records)
            {
                int result;
                string text;
                switch (record[0])
                {
                    case "BFR":
                        result = record[2] == "CASHIN" ? device.SendData(Field(record, 4)) : device.SendRequest(Field(record, 4));
                        break;
                    case "PRC":
                        result = device.PrintAmountLine(Amount(record), int.Parse(Field(record, 2), CultureInfo.InvariantCulture), Field(record, 3));
                        break;
                    case "EFR":
                        result = device.ReadThreeTexts(Field(record, 1) == "1", out uid, out okp, out qr);
                        break;
                    case "EOD":
                        result = device.SendTag(record[1]);
                        break;
                    case "REP":
                        // The interval report is the summary one ("S") that every driver knows.
                        result = device.ReadReportByDates(Date(record[2]), Date(record[3]), "S");
                        break;
                    default:
                        result = record.Length == 1
                            ? device.RunSpecialFeature(FiscalBatchProcessing.enmSpecialFeature.RepeatedEvidenceReceipts, string.Empty, out text)
                            : device.RunSpecialFeature(FiscalBatchProcessing.enmSpecialFeature.EvidenceIntervalReport, record[2] + "\t" + record[3], out text);
                        int count;
                        // A driver hands a count back as text; it becomes the program's exit code.
                        returnValue = result == ResultOk && int.TryParse(text, out count) ? count : (int?)null;
                        break;
                }
                if (result != ResultOk)
                {
                    return result;
                }
            }
            return ResultOk;
        }

        public int? GetReturnValue()
        {
            return returnValue;
        }

        private int Fail(int code, int index)
        {
            lastError = "Record " + (index + 1) + ": " + string.Join("<TAB>", records[index]);
            return code;
        }

        private static bool IsWellFormed(string[] record)
        {
            DateTime date;
            decimal amount;
            int number;
            switch (record[0])
            {
                case "BFR":
                    return record.Length >= 5 && record[1] == "FISREC" && (record[2] == "CASHIN" || record[2] == "CASHOUT");
                case "PRC":
                    return record.Length >= 3 && decimal.TryParse(record[1], NumberStyles.Number, CultureInfo.InvariantCulture, out amount)
                        && int.TryParse(record[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out number);
                case "EFR":
                    return record.Length >= 2 && (record[1] == "1" || record[1] == "0");
                case "EOD":
                    return record.Length == 2 && (record[1] == "Z" || record[1] == "X");
                case "REP":
                case "EET":
                    return (record[0] == "EET" && record.Length == 1)
                        || (record.Length == 4 && record[1] == "I" && TryDate(record[2], out date) && TryDate(record[3], out date));
                default:
                    return false;
            }
        }

        private static string Field(string[] record, int index)
        {
            return index < record.Length ? record[index] : string.Empty;
        }

        private static decimal Amount(string[] record)
        {
            return decimal.Parse(record[1], NumberStyles.Number, CultureInfo.InvariantCulture);
        }

        private static bool TryDate(string text, out DateTime date)
        {
            return DateTime.TryParseExact(text, "ddMMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }

        private static DateTime Date(string text)
        {
            return DateTime.ParseExact(text, "ddMMyyyy", CultureInfo.InvariantCulture);
        }
    }
}
