// Stand-in for the vendor's managed library FMSK.FiscalPrinterSK (FiscalPrinterSK.dll), which can't
// be had: only what FiscalPrinterDriver4 calls. It plays the printer: the printer (Device) keeps its
// state, the open receipt (its lines, adjustments, payments and total), the day's sales, documents
// and closures and the cash in the drawer beyond the FiscalPrinterSK object, which the driver makes
// anew on each connection: it lives in FiscalPrinterSK.state in the working folder. Every call
// returns 0 or a result code (the codes FiscalPrinterDriver4 describes), which GetResultCode_ and
// GetErrorString_ then report.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace FMSK
{
    internal static class Device
    {
        // 1 idle, 2 fiscal receipt open, 3 non-fiscal document open.
        internal static int State = 1;
        internal static int ReceiptType = 4;
        // The open receipt, in hundredths: its total (negative when it pays back), what is paid and
        // the cash it moves; its lines (text, VAT, amount), adjustments (kind, text, amount) and
        // payments (amount, payment).
        internal static long Total, Paid, Cash;
        internal static List<string> Lines = new List<string>(), Adjustments = new List<string>(), Payments = new List<string>();
        internal static long CashInDrawer, DaySales;
        internal static int Documents, Closures;
        internal static string LastReceipt, RefundReference;

        /// <summary>
        /// The printer lives in FiscalPrinterSK.state in the working folder, one field a line
        /// (name=value; a list, one line an entry), read on each claim and written after each
        /// change; without the file it is new.
        /// </summary>
        // The open receipt with nothing on it yet.
        internal static void Open()
        {
            Total = Paid = Cash = 0;
            Lines.Clear();
            Adjustments.Clear();
            Payments.Clear();
        }

        internal static void Load()
        {
            State = 1;
            ReceiptType = 4;
            Open();
            CashInDrawer = DaySales = 0;
            Documents = Closures = 0;
            LastReceipt = RefundReference = null;
            if (!File.Exists("FiscalPrinterSK.state"))
            {
                return;
            }
            foreach (string line in File.ReadAllLines("FiscalPrinterSK.state"))
            {
                int split = line.IndexOf('=');
                FieldInfo field = typeof(Device).GetField(line.Substring(0, split), BindingFlags.Static | BindingFlags.NonPublic);
                if (field.FieldType == typeof(List<string>))
                {
                    ((List<string>)field.GetValue(null)).Add(line.Substring(split + 1));
                    continue;
                }
                field.SetValue(null, Convert.ChangeType(line.Substring(split + 1), field.FieldType, CultureInfo.InvariantCulture));
            }
        }

        internal static void Save()
        {
            var lines = new List<string>();
            foreach (FieldInfo field in typeof(Device).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            {
                if (field.GetValue(null) is List<string> entries)
                {
                    entries.ForEach(entry => lines.Add(field.Name + "=" + entry));
                }
                else if (field.GetValue(null) != null)
                {
                    lines.Add(field.Name + "=" + Convert.ToString(field.GetValue(null), CultureInfo.InvariantCulture));
                }
            }
            File.WriteAllLines("FiscalPrinterSK.state", lines);
        }
    }

    public class FiscalPrinterSK
    {
        private const int Ok = 0;
        private const int NotClaimed = 103;
        private const int Illegal = 106;
        private const int CannotPerform = 111;
        private const int WrongState = 207;
        private const int NotPaid = 212;
        private const int BadAmount = 214;

        private bool claimed;
        private int resultCode;

        public int Claim_()
        {
            if (claimed)
            {
                return Result(Illegal);
            }
            claimed = true;
            Device.Load();
            return Result(Ok);
        }

        public int Release_()
        {
            if (!claimed)
            {
                return Result(NotClaimed);
            }
            claimed = false;
            return Result(Ok);
        }

        public int ResetPrinter_()
        {
            if (!claimed)
            {
                return Result(NotClaimed);
            }
            Device.State = 1;
            Device.Save();
            return Result(Ok);
        }

        public int GetPrinterState_()
        {
            return Device.State;
        }

        public int GetAmountDecimalPlaces_()
        {
            return 2;
        }

        public int GetQuantityDecimalPlaces_()
        {
            return 3;
        }

        public int GetResultCode_()
        {
            return resultCode;
        }

        public int GetResultCodeExtended_()
        {
            return 0;
        }

        public string GetErrorString_()
        {
            switch (resultCode)
            {
                case Ok: return "OK";
                case NotClaimed: return "Printer not claimed";
                case Illegal: return "Illegal operation or parameter";
                case CannotPerform: return "Not enough cash in the drawer";
                case WrongState: return "Not allowed in this printer state";
                case NotPaid: return "Receipt total not paid";
                default: return "Invalid amount";
            }
        }

        public int GetDate_(ref string date)
        {
            if (!claimed)
            {
                return Result(NotClaimed);
            }
            date = DateTime.Now.ToString("ddMMyyyyHHmm", CultureInfo.InvariantCulture);
            return Result(Ok);
        }

        /// <summary>66: the first unsent document; none is kept, so it is empty.</summary>
        public int GetData_(int dataId, ref int type, ref string data)
        {
            if (!claimed)
            {
                return Result(NotClaimed);
            }
            if (dataId != 66)
            {
                return Result(Illegal);
            }
            data = string.Empty;
            return Result(Ok);
        }

        /// <summary>
        /// 157 gives the last receipt ("number|amount"), 158 takes the refund reference of the open
        /// receipt, 146 and 147 print a barcode and a bitmap, 164 sends or prints the unsent
        /// documents (none are kept). Any other command, the payment names 135 among them, is
        /// illegal.
        /// </summary>
        public int DirectIO_(int command, ref int data, ref string text)
        {
            if (!claimed)
            {
                return Result(NotClaimed);
            }
            switch (command)
            {
                case 157:
                    if (Device.LastReceipt == null)
                    {
                        return Result(WrongState);
                    }
                    text = Device.LastReceipt;
                    return Result(Ok);
                case 158:
                    if (Device.State != 2)
                    {
                        return Result(WrongState);
                    }
                    Device.RefundReference = text;
                    Device.Save();
                    return Result(Ok);
                case 146:
                case 147:
                case 164:
                    return Result(Ok);
                default:
                    return Result(Illegal);
            }
        }

        /// <summary>1 cash in, 2 cash out, 4 sale, 6 invoice.</summary>
        public int SetFiscalReceiptType_(int type)
        {
            if (!claimed)
            {
                return Result(NotClaimed);
            }
            if (Device.State != 1)
            {
                return Result(WrongState);
            }
            if (type != 1 && type != 2 && type != 4 && type != 6)
            {
                return Result(Illegal);
            }
            Device.ReceiptType = type;
            Device.Save();
            return Result(Ok);
        }

        public int BeginFiscalReceipt_(bool print)
        {
            int result = Check(1, false);
            if (result != Ok)
            {
                return result;
            }
            Device.State = 2;
            Device.Open();
            Device.RefundReference = null;
            Device.Save();
            return Result(Ok);
        }

        public int EndFiscalReceipt_(bool print)
        {
            int result = Check(2, false);
            if (result != Ok)
            {
                return result;
            }
            bool sale = Device.ReceiptType == 4 || Device.ReceiptType == 6;
            if (sale && Device.Paid < Math.Abs(Device.Total))
            {
                return Result(NotPaid);
            }
            // What is paid beyond the total goes back in cash: the change.
            if (sale)
            {
                Device.Cash -= Math.Sign(Device.Total) * (Device.Paid - Math.Abs(Device.Total));
            }
            Device.CashInDrawer += Device.ReceiptType == 1 ? Device.Total : Device.ReceiptType == 2 ? -Device.Total : Device.Cash;
            Device.DaySales += sale ? Device.Total : 0;
            Device.Documents++;
            Device.LastReceipt = Device.Documents.ToString("0000") + "|" + (Device.Total / 100m).ToString("0.00", CultureInfo.InvariantCulture);
            Device.State = 1;
            Device.Save();
            return Result(Ok);
        }

        public int BeginNonFiscal_()
        {
            int result = Check(1, false);
            if (result == Ok)
            {
                Device.State = 3;
                Device.Save();
            }
            return result;
        }

        public int EndNonFiscal_()
        {
            int result = Check(3, false);
            if (result == Ok)
            {
                Device.State = 1;
                Device.Save();
            }
            return result;
        }

        public int PrintNormal_(int station, string text)
        {
            return Check(3, false);
        }

        public int PrintRecMessage_(string text)
        {
            return Check(2, false);
        }

        /// <summary>
        /// A line: its price, quantity, VAT and unit price, amounts in hundredths, quantities in
        /// thousandths. The line counts its unit price times its quantity (the price when no unit
        /// price is given), so a negative unit price makes a negative line.
        /// </summary>
        public int PrintRecItem_(string text, long price, int quantity, int vat, long unitPrice, string unit)
        {
            int result = Check(2, true);
            if (result == Ok)
            {
                result = Add(Device.Lines, text + "\t" + vat, Line(price, quantity, unitPrice));
            }
            return result;
        }

        /// <summary>A line paid back (its reference comes first, DirectIO 158): it comes off the total.</summary>
        public int PrintRecItemRefund_(string text, long price, int quantity, int vat, long unitPrice, string unit)
        {
            int result = Check(2, true);
            if (result == Ok)
            {
                result = Add(Device.Lines, text + "\t" + vat, -Line(price, quantity, unitPrice));
            }
            return result;
        }

        /// <summary>Kind 1 takes the amount off the total, kind 2 adds it.</summary>
        public int PrintRecItemAdjustment_(int kind, string text, long amount, int vat)
        {
            int result = Check(2, true);
            if (result != Ok)
            {
                return result;
            }
            if (kind != 1 && kind != 2)
            {
                return Result(Illegal);
            }
            return Add(Device.Adjustments, kind + "\t" + text, kind == 1 ? -amount : amount);
        }

        /// <summary>
        /// A payment of 0 pays the rest; payment "1" is cash. On a receipt whose total is negative
        /// the payments are paid back. A paid receipt takes no more payments.
        /// </summary>
        public int PrintRecTotal_(long total, long payment, string description)
        {
            int result = Check(2, true);
            if (result != Ok)
            {
                return result;
            }
            long due = Math.Abs(Device.Total);
            if (Device.Paid != 0 && Device.Paid >= due)
            {
                return Result(WrongState);
            }
            if (payment == 0)
            {
                payment = due - Device.Paid;
            }
            Device.Paid += payment;
            Device.Cash += description == "1" ? Math.Sign(Device.Total) * payment : 0;
            Device.Payments.Add(payment + "\t" + description);
            Device.Save();
            return result;
        }

        /// <summary>The amount of a cash-in or cash-out receipt; a cash-out can't take more than the drawer holds.</summary>
        public int PrintRecCash_(long amount)
        {
            int result = Check(2, false);
            if (result != Ok)
            {
                return result;
            }
            if (Device.ReceiptType != 1 && Device.ReceiptType != 2)
            {
                return Result(WrongState);
            }
            if (amount <= 0)
            {
                return Result(BadAmount);
            }
            if (Device.ReceiptType == 2 && Device.Total + amount > Device.CashInDrawer)
            {
                return Result(CannotPerform);
            }
            Device.Total += amount;
            Device.Save();
            return result;
        }

        public int PrintXReport_()
        {
            return Check(1, false);
        }

        /// <summary>The daily closure: counted, and the day's sales start again.</summary>
        public int PrintZReport_()
        {
            int result = Check(1, false);
            if (result == Ok)
            {
                Device.Closures++;
                Device.DaySales = 0;
                Device.Save();
            }
            return result;
        }

        public int PrintDuplicateReceipt_()
        {
            int result = Check(1, false);
            return result == Ok && Device.LastReceipt == null ? Result(WrongState) : result;
        }

        public int OpenDrawer_()
        {
            return Check(Device.State, false);
        }

        public int DisplayTextAt_(int row, int column, string text, int attribute)
        {
            return Check(Device.State, false);
        }

        // Claimed, in the given state and, for items and payments, on a sale or invoice receipt.
        private int Check(int state, bool sale)
        {
            if (!claimed)
            {
                return Result(NotClaimed);
            }
            if (Device.State != state || (sale && Device.ReceiptType != 4 && Device.ReceiptType != 6))
            {
                return Result(WrongState);
            }
            return Result(Ok);
        }

        private static long Line(long price, int quantity, long unitPrice)
        {
            return unitPrice == 0 ? price : (long)Math.Round(unitPrice * quantity / 1000m, MidpointRounding.AwayFromZero);
        }

        // A line or an adjustment of the open receipt, with the amount it adds; none follows a payment.
        private int Add(List<string> entries, string entry, long amount)
        {
            if (Device.Paid != 0)
            {
                return Result(WrongState);
            }
            Device.Total += amount;
            entries.Add(entry + "\t" + amount);
            Device.Save();
            return Result(Ok);
        }

        private int Result(int code)
        {
            resultCode = code;
            return code;
        }
    }
}
