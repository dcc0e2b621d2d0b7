using System;
using System.Collections.Generic;
using System.Globalization;

namespace FiscalPrinter
{
    /// <summary>
    /// One FBDF script: records of TAB separated fields, added one command at a time, checked by
    /// Validate and played onto the device by Print in the order given. The records are those the
    /// GUI sends: BFR FISREC CASHIN|CASHOUT with PRC amounts and EFR; EOD Z|X; REP I from to; EET;
    /// EET I from to; and the fiscal receipts: BFR FISREC SALE|RETURN|INVOICE with ITM lines
    /// (name, quantity, unit price, price, VAT id), DSC discounts on the line before them (name,
    /// amount, VAT id), PAY tenders (type, amount, name) and EFR. Dates are ddMMyyyy, amounts and
    /// quantities invariant decimals in currency units; the drivers get them in thousandths.
    /// </summary>
    internal class ScriptDocument
    {
        private const int ResultOk = 0;
        private const int ErrorInvalidRecord = -1;
        private const int ErrorInsufficientPayments = -1200;
        private const int ErrorExcessPayments = -1201;
        private const int ErrorZeroItem = -1208;
        private const int ErrorZeroTotal = -1209;
        private const int ErrorDocumentNotCreated = -1210;
        private const int ErrorMissingEnd = -1211;
        private const int ErrorPriceMismatch = -1212;
        private const int ErrorRounding = -1213;
        private const int ErrorInvoiceNumber = -112;
        private const int ErrorItemsNotAllowed = -114;
        private const int ErrorItemsMissing = -116;
        private const int ErrorNegativePrice = -127;
        private const int ErrorPositivePrice = -128;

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
        /// A receipt's total is its lines less their discounts (a cash document's, its PRC
        /// amounts); its payments must reach it, and none may follow once it is covered.
        /// </summary>
        public int Validate()
        {
            lastError = null;
            int open = -1;
            decimal total = 0m;
            List<int> payments = new List<int>();
            for (int index = 0; index < records.Count; index++)
            {
                string[] record = records[index];
                // A line, discount, payment, PRC or EFR belongs inside a BFR, and every other
                // record outside one; a discount follows the line it is given on.
                bool inDocument = IsInDocument(record[0]);
                if (!IsWellFormed(record) || (open < 0 && inDocument) || (record[0] == "DSC" && records[index - 1][0] != "ITM"))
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
                        payments.Clear();
                        break;
                    case "PRC":
                        decimal amount = Number(record[1]);
                        if (amount == 0m)
                        {
                            return Fail(ErrorZeroItem, index);
                        }
                        total += amount;
                        break;
                    case "ITM":
                    case "DSC":
                        // A line's price or a discount's amount: not zero, and in cents.
                        decimal price = Number(record[record[0] == "ITM" ? 4 : 2]);
                        if (price == 0m)
                        {
                            return Fail(ErrorZeroItem, index);
                        }
                        if (!IsInCents(price))
                        {
                            return Fail(ErrorRounding, index);
                        }
                        if (record[0] == "DSC")
                        {
                            total -= price;
                        }
                        else if (Math.Round(Number(record[2]) * Number(record[3]), 2, MidpointRounding.AwayFromZero) != price)
                        {
                            return Fail(ErrorPriceMismatch, index);
                        }
                        else
                        {
                            total += price;
                        }
                        break;
                    case "PAY":
                        if (!IsInCents(Number(record[2])))
                        {
                            return Fail(ErrorRounding, index);
                        }
                        payments.Add(index);
                        break;
                    case "EFR":
                        if (total == 0m)
                        {
                            return Fail(ErrorZeroTotal, open);
                        }
                        if (IsReceipt(records[open]))
                        {
                            decimal paid = 0m;
                            foreach (int payment in payments)
                            {
                                if (paid >= total)
                                {
                                    return Fail(ErrorExcessPayments, payment);
                                }
                                paid += Number(records[payment][2]);
                            }
                            if (paid < total)
                            {
                                return Fail(ErrorInsufficientPayments, open);
                            }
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
        /// The eKasa rules (-112 to -132 of the eKasa drivers) that concern what the records carry:
        /// an invoice payment names its invoice in its line (-112); an invoice payment, cash-in or
        /// cash-out holds no items, discounts being items too (-114); a sale or return holds
        /// items (-116); a sale's line has no negative price (-127), and a return's line (booked
        /// negative) or a discount (booked negative) no positive one (-128). The message is the
        /// eKasa driver's text and the record. The rules on fields no record carries (VAT
        /// breakdowns, references, buyer and paragon numbers) are not checked.
        /// </summary>
        public int ValidateEKasa(out string message)
        {
            message = string.Empty;
            int open = -1;
            bool hasItems = false;
            for (int index = 0; index < records.Count; index++)
            {
                string[] record = records[index];
                string kind = open >= 0 ? records[open][2] : string.Empty;
                int code = ResultOk;
                int named = index;
                switch (record[0])
                {
                    case "BFR":
                        open = index;
                        hasItems = false;
                        break;
                    case "ITM":
                        hasItems = true;
                        decimal price = Number(record[4]);
                        code = kind == "INVOICE" ? (record[1].Length == 0 ? ErrorInvoiceNumber : ResultOk)
                            : kind == "CASHIN" || kind == "CASHOUT" ? ErrorItemsNotAllowed
                            : kind == "SALE" && price < 0m ? ErrorNegativePrice
                            : kind == "RETURN" && price < 0m ? ErrorPositivePrice
                            : ResultOk;
                        break;
                    case "DSC":
                        code = kind == "INVOICE" || kind == "CASHIN" || kind == "CASHOUT" ? ErrorItemsNotAllowed
                            : Number(record[2]) < 0m ? ErrorPositivePrice
                            : ResultOk;
                        break;
                    case "EFR":
                        code = kind == "INVOICE" && !hasItems ? ErrorInvoiceNumber
                            : (kind == "SALE" || kind == "RETURN") && !hasItems ? ErrorItemsMissing
                            : ResultOk;
                        named = open;
                        open = -1;
                        break;
                }
                if (code != ResultOk)
                {
                    new FiscalPrinterDriver5(device.Connection).ReadErrorText(code, out message);
                    message += " " + RecordText(named);
                    return code;
                }
            }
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
            string kind = string.Empty;
            decimal total = 0m;
            foreach (string[] record in records)
            {
                int result;
                string text;
                switch (record[0])
                {
                    case "BFR":
                        kind = record[2];
                        total = 0m;
                        string id = Field(record, 4);
                        result = kind == "CASHIN" ? device.BeginCashIn(id)
                            : kind == "CASHOUT" ? device.BeginCashOut(id)
                            : kind == "SALE" ? device.BeginSaleReceipt(id)
                            : kind == "RETURN" ? device.BeginReturn(id)
                            : device.BeginSimpleInvoice(id);
                        break;
                    case "PRC":
                        result = device.PrintRecCash(Number(record[1]), Integer(record[2]), Field(record, 3));
                        break;
                    case "ITM":
                        // A return's lines are the drivers' negative lines (type 3) of a return
                        // without a reference ("VO"); the others are positive lines (type 1).
                        bool isReturn = kind == "RETURN";
                        total += Number(record[4]);
                        result = device.SaleItem(isReturn ? 3 : 1, record[1], Thousandths(record[4]), Thousandths(record[2]), Integer(record[5]),
                            Thousandths(record[3]), string.Empty, string.Empty, string.Empty, isReturn ? "VO" : "K", string.Empty);
                        break;
                    case "DSC":
                        total -= Number(record[2]);
                        result = device.AdjustItem(1, record[1], Thousandths(record[2]), Integer(record[3]), string.Empty, string.Empty);
                        break;
                    case "PAY":
                        // The drivers take the document's total with each tender, negative for a
                        // return, as its lines are booked.
                        result = device.Payment(device.ToScaledInt(kind == "RETURN" ? -total : total, 3), Thousandths(record[2]), Integer(record[1]), Field(record, 3), string.Empty, string.Empty);
                        break;
                    case "EFR":
                        result = device.EndFiscalReceipt(Field(record, 1) == "1", out uid, out okp, out qr);
                        break;
                    case "EOD":
                        result = device.PrintDailyReport(record[1]);
                        break;
                    case "REP":
                        // The interval report is the summary one ("S") that every driver knows.
                        result = device.PrintDateRangeReport(Date(record[2]), Date(record[3]), "S");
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
            lastError = RecordText(index);
            return code;
        }

        private string RecordText(int index)
        {
            return "Record " + (index + 1) + ": " + string.Join("<TAB>", records[index]);
        }

        private static bool IsInDocument(string name)
        {
            return name == "PRC" || name == "ITM" || name == "DSC" || name == "PAY" || name == "EFR";
        }

        private static bool IsReceipt(string[] begin)
        {
            return begin[2] == "SALE" || begin[2] == "RETURN" || begin[2] == "INVOICE";
        }

        private static bool IsWellFormed(string[] record)
        {
            DateTime date;
            switch (record[0])
            {
                case "BFR":
                    return record.Length >= 5 && record[1] == "FISREC" && (record[2] == "CASHIN" || record[2] == "CASHOUT" || IsReceipt(record));
                case "PRC":
                    return record.Length >= 3 && IsNumber(record[1]) && IsInteger(record[2]);
                case "ITM":
                    return record.Length >= 6 && IsNumber(record[2]) && IsNumber(record[3]) && IsNumber(record[4]) && IsInteger(record[5]);
                case "DSC":
                    return record.Length >= 4 && IsNumber(record[2]) && IsInteger(record[3]);
                case "PAY":
                    return record.Length >= 3 && IsInteger(record[1]) && IsNumber(record[2]);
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

        private static bool IsNumber(string text)
        {
            decimal number;
            return decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out number);
        }

        private static bool IsInteger(string text)
        {
            int number;
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number);
        }

        private static decimal Number(string text)
        {
            return decimal.Parse(text, NumberStyles.Number, CultureInfo.InvariantCulture);
        }

        private static bool IsInCents(decimal amount)
        {
            return decimal.Round(amount, 2) == amount;
        }

        private int Thousandths(string text)
        {
            return device.ToScaledInt(Number(text), 3);
        }

        private static int Integer(string text)
        {
            return int.Parse(text, CultureInfo.InvariantCulture);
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
