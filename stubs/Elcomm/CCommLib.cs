// Stand-in for the vendor's managed library Elcom.ElcommLib (Elcomm.dll), which can't be had: only
// what ElcomCashRegister calls. It plays one cash register (Register), whichever CCommLib reaches
// it: the open receipt (its lines, adjustments, payments and total), the day's receipts, sales,
// refunds, invoice payments and closures and the cash in the drawer, kept in Elcomm.state in the
// working folder; each CCommLib answers a call out of order with its error value.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Elcom.ElcommLib
{
    public enum eGRetVal
    {
        OK = 0,
        NotInitialized = 1,
        BadArgument = 2,
        NotConnected = 3,
        AlreadyConnected = 4,
        NoReceipt = 5,
        ReceiptOpen = 6,
        BadCommand = 7,
        NotEnoughCash = 8,
        NotPaid = 9,
        NoDocument = 10,
    }

    /// <summary>The register model chosen by number; None (0) chooses none.</summary>
    public enum eCashRegisterUID
    {
        None = 0,
    }

    /// <summary>
    /// The cash register. It lives in Elcomm.state in the working folder, one field a line
    /// (name=value; a list, one line an entry), read on Connect and written after each change;
    /// without the file it is new.
    /// </summary>
    internal static class Register
    {
        // The open receipt: its type (null when none is open), total (what is to be paid, or on a
        // refund paid back), payments and the cash it moves into or out of the drawer; its lines
        // (command, text, VAT, amount), adjustments (sign and amount) and payments (amount, kind).
        internal static string ReceiptType;
        internal static decimal Total, Paid, Cash;
        internal static List<string> Lines = new List<string>(), Adjustments = new List<string>(), Payments = new List<string>();
        // The day: receipts, sales, refunds and invoice payments since the last closure, closures,
        // cash in the drawer.
        internal static decimal CashInDrawer, DaySales, DayRefunds, DayInvoices;
        internal static int Receipts, Closures;
        internal static bool HasLastReceipt;

        // A new receipt of the type given (null: none) with nothing on it yet.
        internal static void Open(string type)
        {
            ReceiptType = type;
            Total = Paid = Cash = 0m;
            Lines.Clear();
            Adjustments.Clear();
            Payments.Clear();
        }

        internal static void Load()
        {
            Open(null);
            CashInDrawer = DaySales = DayRefunds = DayInvoices = 0m;
            Receipts = Closures = 0;
            HasLastReceipt = false;
            if (!File.Exists("Elcomm.state"))
            {
                return;
            }
            foreach (string line in File.ReadAllLines("Elcomm.state"))
            {
                int split = line.IndexOf('=');
                FieldInfo field = typeof(Register).GetField(line.Substring(0, split), BindingFlags.Static | BindingFlags.NonPublic);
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
            foreach (FieldInfo field in typeof(Register).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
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
            File.WriteAllLines("Elcomm.state", lines);
        }
    }

    public class CCommLib
    {
        private string country;
        private eCashRegisterUID register;
        private readonly Dictionary<string, string> config = new Dictionary<string, string>();
        private bool connected;

        public eGRetVal Initialize(string country)
        {
            if (country != "SK" && country != "CZ" && country != "EN")
            {
                return eGRetVal.BadArgument;
            }
            this.country = country;
            return eGRetVal.OK;
        }

        public eGRetVal SetActiveCashRegister(eCashRegisterUID register)
        {
            if (country == null)
            {
                return eGRetVal.NotInitialized;
            }
            if (register == eCashRegisterUID.None)
            {
                return eGRetVal.BadArgument;
            }
            this.register = register;
            return eGRetVal.OK;
        }

        public eGRetVal SetConfigValue(string name, string value)
        {
            if (country == null)
            {
                return eGRetVal.NotInitialized;
            }
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(value))
            {
                return eGRetVal.BadArgument;
            }
            config[name] = value;
            return eGRetVal.OK;
        }

        /// <summary>The driver passes nulls: the register and the "port" set before are used.</summary>
        public eGRetVal Connect(string port, string settings)
        {
            if (country == null || register == eCashRegisterUID.None || !config.ContainsKey("port"))
            {
                return eGRetVal.NotInitialized;
            }
            if (connected)
            {
                return eGRetVal.AlreadyConnected;
            }
            Register.Load();
            connected = true;
            return eGRetVal.OK;
        }

        public eGRetVal Disconnect()
        {
            if (!connected)
            {
                return eGRetVal.NotConnected;
            }
            connected = false;
            return eGRetVal.OK;
        }

        public eGRetVal OpenReceipt(string mode, string type)
        {
            if (!connected)
            {
                return eGRetVal.NotConnected;
            }
            if (Register.ReceiptType != null)
            {
                return eGRetVal.ReceiptOpen;
            }
            if (mode != "registration" || Array.IndexOf(new[] { "sale", "refund", "invoice", "inout" }, type) < 0)
            {
                return eGRetVal.BadArgument;
            }
            Register.Open(type);
            Register.Save();
            return eGRetVal.OK;
        }

        /// <summary>
        /// One receipt line: the command, then its TAB separated fields. RA (amount) and PO (payment,
        /// -, amount) move cash in and out on an "inout" receipt; BR begins a sale or refund; SI, RI
        /// and RC (text, quantity, VAT, -, price: the line is their product) and INV and RIN (text,
        /// amount) are items, RC and RIN negative ones (on a refund, RI and RC are what is paid
        /// back); PA (sign, kind, amount) adjusts; PV (amount, payment) pays, an empty amount paying
        /// the rest. No item or adjustment follows a payment, and no payment a paid receipt.
        /// </summary>
        public eGRetVal ReceiptCommand(string command, string arguments)
        {
            if (!connected)
            {
                return eGRetVal.NotConnected;
            }
            if (Register.ReceiptType == null)
            {
                return eGRetVal.NoReceipt;
            }
            string allowed;
            switch (command)
            {
                case "RA": case "PO": allowed = "inout"; break;
                case "BR": case "RC": allowed = "sale refund"; break;
                case "SI": allowed = "sale"; break;
                case "RI": allowed = "refund"; break;
                case "INV": case "RIN": allowed = "invoice"; break;
                case "PA": case "PV": allowed = "sale refund invoice"; break;
                default: return eGRetVal.BadCommand;
            }
            if (!allowed.Contains(Register.ReceiptType))
            {
                return eGRetVal.BadCommand;
            }
            if (Register.Paid != 0m && (command != "PV" || Register.Paid >= Register.Total))
            {
                return eGRetVal.BadCommand;
            }
            string[] fields = (arguments ?? string.Empty).Split('\t');
            decimal amount;
            try
            {
                switch (command)
                {
                    case "RA":
                        amount = Number(fields[0]);
                        Register.Cash += amount;
                        break;
                    case "PO":
                        amount = Number(fields[2]);
                        if (amount > Register.CashInDrawer + Register.Cash)
                        {
                            return eGRetVal.NotEnoughCash;
                        }
                        Register.Cash -= amount;
                        break;
                    case "SI":
                    case "RI":
                    case "RC":
                        amount = Number(fields[1]) * Number(fields[4]);
                        Register.Total += command == "RC" && Register.ReceiptType == "sale" ? -amount : amount;
                        Register.Lines.Add(command + "\t" + fields[0] + "\t" + fields[2] + "\t" + Text(amount));
                        break;
                    case "INV":
                    case "RIN":
                        amount = Number(fields[1]);
                        Register.Total += command == "RIN" ? -amount : amount;
                        Register.Lines.Add(command + "\t" + fields[0] + "\t\t" + Text(amount));
                        break;
                    case "PA":
                        amount = Number(fields[2]);
                        Register.Total += fields[0] == "-" ? -amount : amount;
                        Register.Adjustments.Add(fields[0] + Text(amount));
                        break;
                    case "PV":
                        amount = fields[0].Length == 0 ? Register.Total - Register.Paid : Number(fields[0]);
                        Register.Paid += amount;
                        if (fields[1] == "cash")
                        {
                            Register.Cash += Register.ReceiptType == "refund" ? -amount : amount;
                        }
                        Register.Payments.Add(Text(amount) + "\t" + fields[1]);
                        break;
                }
            }
            catch (Exception)
            {
                return eGRetVal.BadArgument;
            }
            Register.Save();
            return eGRetVal.OK;
        }

        public eGRetVal CloseReceipt()
        {
            if (!connected)
            {
                return eGRetVal.NotConnected;
            }
            if (Register.ReceiptType == null)
            {
                return eGRetVal.NoReceipt;
            }
            if (Register.ReceiptType != "inout" && Register.Paid < Register.Total)
            {
                return eGRetVal.NotPaid;
            }
            // What is paid beyond the total goes back in cash: the change.
            if (Register.ReceiptType != "inout")
            {
                Register.Cash -= (Register.ReceiptType == "refund" ? -1 : 1) * (Register.Paid - Register.Total);
            }
            Register.CashInDrawer += Register.Cash;
            switch (Register.ReceiptType)
            {
                case "sale": Register.DaySales += Register.Total; break;
                case "refund": Register.DayRefunds += Register.Total; break;
                case "invoice": Register.DayInvoices += Register.Total; break;
            }
            Register.Receipts++;
            Register.HasLastReceipt = true;
            Register.ReceiptType = null;
            Register.Save();
            return eGRetVal.OK;
        }

        /// <summary>
        /// "FINREPORT" with "day", then "Z_Report" (the closure: the day starts again) or "X_Report";
        /// "PD" prints the last receipt again.
        /// </summary>
        public eGRetVal MakeReport(string report, string parameters, string from, string to)
        {
            if (!connected)
            {
                return eGRetVal.NotConnected;
            }
            if (Register.ReceiptType != null)
            {
                return eGRetVal.ReceiptOpen;
            }
            string[] fields = (parameters ?? string.Empty).Split('\t');
            if (report == "PD")
            {
                return Register.HasLastReceipt ? eGRetVal.OK : eGRetVal.NoDocument;
            }
            if (report != "FINREPORT" || fields[0] != "day" || fields.Length < 2)
            {
                return eGRetVal.BadArgument;
            }
            if (fields[1] == "Z_Report")
            {
                Register.Closures++;
                Register.Receipts = 0;
                Register.DaySales = Register.DayRefunds = Register.DayInvoices = 0m;
                Register.Save();
                return eGRetVal.OK;
            }
            return fields[1] == "X_Report" ? eGRetVal.OK : eGRetVal.BadArgument;
        }

        /// <summary>The text of a result value; an unknown value gives BadArgument and no text.</summary>
        public eGRetVal GetErrorText(eGRetVal result, out string text)
        {
            switch (result)
            {
                case eGRetVal.OK: text = "OK"; break;
                case eGRetVal.NotInitialized: text = "Library not initialized, register or port not set"; break;
                case eGRetVal.BadArgument: text = "Bad argument"; break;
                case eGRetVal.NotConnected: text = "Not connected"; break;
                case eGRetVal.AlreadyConnected: text = "Already connected"; break;
                case eGRetVal.NoReceipt: text = "No receipt is open"; break;
                case eGRetVal.ReceiptOpen: text = "A receipt is open"; break;
                case eGRetVal.BadCommand: text = "Command not allowed on this receipt"; break;
                case eGRetVal.NotEnoughCash: text = "Not enough cash in the drawer"; break;
                case eGRetVal.NotPaid: text = "The receipt is not paid"; break;
                case eGRetVal.NoDocument: text = "No document to print"; break;
                default:
                    text = string.Empty;
                    return eGRetVal.BadArgument;
            }
            return eGRetVal.OK;
        }

        private static decimal Number(string text)
        {
            return decimal.Parse(text, NumberStyles.Number, CultureInfo.InvariantCulture);
        }

        private static string Text(decimal amount)
        {
            return amount.ToString(CultureInfo.InvariantCulture);
        }
    }
}
