// Stand-in for the vendor's managed library Elcom.ElcommLib (Elcomm.dll), which can't be had: only
// what ElcomCashRegister calls. One CCommLib plays one cash register: it keeps the open receipt
// (its lines and payments), the day's receipts, sales and closures and the cash in the drawer,
// and answers a call out of order with its error value.
using System;
using System.Collections.Generic;
using System.Globalization;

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

    public class CCommLib
    {
        private string country;
        private eCashRegisterUID register;
        private readonly Dictionary<string, string> config = new Dictionary<string, string>();
        private bool connected;
        // The open receipt: its type (null when none is open), lines, total, payments and the cash
        // it moves into or out of the drawer.
        private string receiptType;
        internal readonly List<string> Lines = new List<string>();
        private decimal total, paid, cash;
        // The day: receipts and sales since the last closure, closures, cash in the drawer.
        internal decimal CashInDrawer, DaySales;
        internal int Receipts, Closures;
        private bool hasLastReceipt;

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
            if (receiptType != null)
            {
                return eGRetVal.ReceiptOpen;
            }
            if (mode != "registration" || Array.IndexOf(new[] { "sale", "refund", "invoice", "inout" }, type) < 0)
            {
                return eGRetVal.BadArgument;
            }
            receiptType = type;
            Lines.Clear();
            total = paid = cash = 0m;
            return eGRetVal.OK;
        }

        /// <summary>
        /// One receipt line: the command, then its TAB separated fields. RA (amount) and PO (payment,
        /// -, amount) move cash in and out on an "inout" receipt; BR begins a sale or refund; SI, RI
        /// and RC (text, quantity, VAT, -, price) and INV and RIN (text, amount) are items; PA (sign,
        /// kind, amount) adjusts; PV (amount, payment) pays, an empty amount paying the rest.
        /// </summary>
        public eGRetVal ReceiptCommand(string command, string arguments)
        {
            if (!connected)
            {
                return eGRetVal.NotConnected;
            }
            if (receiptType == null)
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
            if (!allowed.Contains(receiptType))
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
                        cash += amount;
                        break;
                    case "PO":
                        amount = Number(fields[2]);
                        if (amount > CashInDrawer + cash)
                        {
                            return eGRetVal.NotEnoughCash;
                        }
                        cash -= amount;
                        break;
                    case "SI":
                    case "RI":
                    case "RC":
                        amount = Number(fields[1]) * Number(fields[4]);
                        total += command == "RC" ? -amount : amount;
                        break;
                    case "INV":
                    case "RIN":
                        amount = Number(fields[1]);
                        total += command == "RIN" ? -amount : amount;
                        break;
                    case "PA":
                        amount = Number(fields[2]);
                        total += fields[0] == "-" ? -amount : amount;
                        break;
                    case "PV":
                        amount = fields[0].Length == 0 ? total - paid : Number(fields[0]);
                        paid += amount;
                        if (fields[1] == "cash")
                        {
                            cash += receiptType == "refund" ? -amount : amount;
                        }
                        break;
                }
            }
            catch (Exception)
            {
                return eGRetVal.BadArgument;
            }
            Lines.Add(command + "\t" + arguments);
            return eGRetVal.OK;
        }

        public eGRetVal CloseReceipt()
        {
            if (!connected)
            {
                return eGRetVal.NotConnected;
            }
            if (receiptType == null)
            {
                return eGRetVal.NoReceipt;
            }
            if (receiptType != "inout" && paid < total)
            {
                return eGRetVal.NotPaid;
            }
            CashInDrawer += cash;
            DaySales += receiptType == "refund" ? -total : total;
            Receipts++;
            hasLastReceipt = true;
            receiptType = null;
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
            if (receiptType != null)
            {
                return eGRetVal.ReceiptOpen;
            }
            string[] fields = (parameters ?? string.Empty).Split('\t');
            if (report == "PD")
            {
                return hasLastReceipt ? eGRetVal.OK : eGRetVal.NoDocument;
            }
            if (report != "FINREPORT" || fields[0] != "day" || fields.Length < 2)
            {
                return eGRetVal.BadArgument;
            }
            if (fields[1] == "Z_Report")
            {
                Closures++;
                Receipts = 0;
                DaySales = 0m;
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
    }
}
