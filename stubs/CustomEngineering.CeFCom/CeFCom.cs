// Stand-in for the vendor's managed library Custom.CeFCom (CustomEngineering.CeFCom.dll), which
// can't be had: only what FiscalPrinterDriver2 calls. It plays the printer: CEFWrite takes a
// command (four digits, then its fields), CEFRead gives the printer's reply to it, "ERRnnn" for a
// refused one (the codes FiscalPrinterDriver2 describes). The printer (Device) keeps the open
// document, its lines, discounts, payments and total, the day's documents, sales and closures and
// the cash in the drawer beyond the CeFCom object, which the driver makes anew on each connection:
// it lives in CustomEngineering.CeFCom.state in the working folder. The library's own results are
// 0 or the codes FiscalPrinterDriver2.GetErrorDescription names.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Reflection;

namespace Custom.CeFCom
{
    public static class Enums
    {
        public enum ProtocolTypeEnum { CustomDLL }

        public enum LogLevelEnum { None }
    }

    public static class PrinterCodePages
    {
        public enum EncodingTypeEnum { EstEurope }
    }

    internal static class Device
    {
        // 0 none, 1 receipt, 2 invoice, 3 other (non-fiscal) document.
        internal static int Document;
        // In hundredths: the open document's total, payments and the cash it takes, the day's sales,
        // the drawer.
        internal static long Total, Paid, Cash, DaySales, CashInDrawer;
        // The open document's lines (department, text, amount; a void negative), discounts (text,
        // amount) and payments (payment, text, amount).
        internal static List<string> Lines = new List<string>(), Discounts = new List<string>(), Payments = new List<string>();
        internal static int Documents, Closures;
        internal static bool Buffered;

        /// <summary>
        /// The printer lives in CustomEngineering.CeFCom.state in the working folder, one field a
        /// line (name=value; a list, one line an entry), read when a port opens and written after
        /// each command; without the file it is new.
        /// </summary>
        internal static void Load()
        {
            Open(0);
            DaySales = CashInDrawer = 0;
            Documents = Closures = 0;
            Buffered = false;
            if (!File.Exists("CustomEngineering.CeFCom.state"))
            {
                return;
            }
            foreach (string line in File.ReadAllLines("CustomEngineering.CeFCom.state"))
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
                    continue;
                }
                lines.Add(field.Name + "=" + Convert.ToString(field.GetValue(null), CultureInfo.InvariantCulture));
            }
            File.WriteAllLines("CustomEngineering.CeFCom.state", lines);
        }

        // A new document of the kind given (0: none) with nothing on it yet.
        private static void Open(int document)
        {
            Document = document;
            Total = Paid = Cash = 0;
            Lines.Clear();
            Discounts.Clear();
            Payments.Clear();
        }

        /// <summary>The reply to one command.</summary>
        internal static string Answer(string command)
        {
            string code = command.Substring(0, 4);
            bool open = Document != 0;
            switch (code)
            {
                case "1001":
                    return DateTime.Now.ToString("ddMMyyHHmm", CultureInfo.InvariantCulture);
                case "1004":
                    return Documents.ToString("0000");
                case "1012":
                    return !open ? "0" : Paid > 0 ? "2" : "1";
                case "1013":
                    return "KUBE";
                case "1016":
                    return (Document == 1 ? "1" : "0") + (Document == 2 ? "1" : "0") + (Document == 3 ? "1" : "0");
                case "1104":
                    return Closures.ToString("0000") + "0001";
                case "3016":
                    Buffered = command.Substring(4, 1) == "1";
                    return string.Empty;
                case "3014":
                case "3020":
                    return string.Empty;
                case "2002":
                case "2003":
                case "2202":
                case "2203":
                case "5002":
                case "5003":
                    if (open)
                    {
                        return "ERR005";
                    }
                    if (code == "2002")
                    {
                        Closures++;
                        Documents = 0;
                        DaySales = 0;
                        return Closures.ToString("0000");
                    }
                    return string.Empty;
                case "3001":
                case "3101":
                    {
                        // Type, (3101: the department,) the text and the amount: '1' sells (and opens
                        // a receipt), '9' voids, '3' discounts, none of them after a payment; '8' is
                        // the subtotal.
                        char type = command[4];
                        string department = code == "3101" ? command.Substring(5, 2) : string.Empty;
                        string text = Text(command, code == "3101" ? 7 : 5);
                        long amount = Amount(command);
                        if (type != '1' && type != '9' && type != '3' && type != '8')
                        {
                            return "ERR011";
                        }
                        if ((type != '1' && !open) || (type != '8' && Paid > 0))
                        {
                            return "ERR005";
                        }
                        if (!open)
                        {
                            Open(1);
                        }
                        if (type == '1' || type == '9')
                        {
                            long line = type == '1' ? amount : -amount;
                            Total += line;
                            Lines.Add(department + "\t" + text + "\t" + line);
                        }
                        if (type == '3')
                        {
                            Total -= amount;
                            Discounts.Add(text + "\t" + -amount);
                        }
                        return string.Empty;
                    }
                case "3004":
                case "3007":
                    {
                        // 3004: the text and the amount paid, in cash; 3007: the payment (01 cash)
                        // and its index, the text and the amount. A payment of 0 pays the rest; a
                        // paid document takes no more.
                        if (Document != 1 && Document != 2)
                        {
                            return "ERR005";
                        }
                        if (Paid > 0 && Paid >= Total)
                        {
                            return "ERR005";
                        }
                        string payment = code == "3004" ? "01" : command.Substring(4, 2);
                        long amount = Amount(command) == 0 ? Total - Paid : Amount(command);
                        Paid += amount;
                        Cash += payment == "01" ? amount : 0;
                        Payments.Add(payment + "\t" + Text(command, code == "3004" ? 4 : 8) + "\t" + amount);
                        return string.Empty;
                    }
                case "3011":
                    if (Document != 1 && Document != 2)
                    {
                        return "ERR005";
                    }
                    if (Paid < Total)
                    {
                        return "ERR025";
                    }
                    // What is paid beyond the total goes back in cash: the change.
                    CashInDrawer += Cash - (Paid - Total);
                    Documents++;
                    DaySales += Total;
                    Document = 0;
                    return string.Empty;
                case "7102":
                case "4001":
                    if (open)
                    {
                        return "ERR005";
                    }
                    Open(code == "7102" ? 2 : 3);
                    return string.Empty;
                case "4003":
                case "4004":
                    if (Document != 3)
                    {
                        return "ERR005";
                    }
                    Document = code == "4004" ? 0 : 3;
                    return string.Empty;
                case "7106":
                    {
                        // Receive in account (D) or pay out (P); the reply is the cash in the drawer.
                        char type = command[4];
                        long amount = Amount(command);
                        if (open)
                        {
                            return "ERR005";
                        }
                        if (type != 'D' && type != 'P')
                        {
                            return "ERR011";
                        }
                        if (type == 'P' && amount > CashInDrawer)
                        {
                            return "ERR136";
                        }
                        CashInDrawer += type == 'D' ? amount : -amount;
                        return CashInDrawer.ToString("000000000");
                    }
                default:
                    return "ERR003";
            }
        }

        // The amount ends a command as nine digits of hundredths.
        private static long Amount(string command)
        {
            return long.Parse(command.Substring(command.Length - 9), CultureInfo.InvariantCulture);
        }

        // A text field: two digits of length at the index given, then the text.
        private static string Text(string command, int index)
        {
            return command.Substring(index + 2, int.Parse(command.Substring(index, 2), CultureInfo.InvariantCulture));
        }
    }

    public class CeFCom
    {
        private const int Ok = 0;
        private const int SerialPortAlreadyOpened = 101;
        private const int EthPortAlreadyOpened = 102;
        private const int NoAnswerFromDevice = 105;
        private const int PortNotOpened = 106;
        private const int WrongParameterValue = 204;

        private bool serialOpen;
        private bool ethernetOpen;
        private string pendingCode;
        private string pendingReply;

        public Enums.ProtocolTypeEnum CurrentProtocol { get; set; }

        public Enums.LogLevelEnum LogLevel { get; set; }

        public PrinterCodePages.EncodingTypeEnum EncodingType { get; set; }

        public string CEFGetVersion()
        {
            return typeof(CeFCom).Assembly.GetName().Version.ToString();
        }

        public int CEFOpen(int baudRate, int dataBits, StopBits stopBits, Parity parity, string portName, Handshake handshake, bool dtr, bool rts)
        {
            if (serialOpen || ethernetOpen)
            {
                return serialOpen ? SerialPortAlreadyOpened : EthPortAlreadyOpened;
            }
            if (baudRate <= 0 || dataBits <= 0 || string.IsNullOrEmpty(portName))
            {
                return WrongParameterValue;
            }
            serialOpen = true;
            Device.Load();
            return Ok;
        }

        public int CEFOpenEth(string ipAddress, int port)
        {
            if (serialOpen || ethernetOpen)
            {
                return serialOpen ? SerialPortAlreadyOpened : EthPortAlreadyOpened;
            }
            IPAddress address;
            if (!IPAddress.TryParse(ipAddress, out address) || port <= 0 || port > 65535)
            {
                return WrongParameterValue;
            }
            ethernetOpen = true;
            Device.Load();
            return Ok;
        }

        public int CEFClose()
        {
            if (!serialOpen && !ethernetOpen)
            {
                return PortNotOpened;
            }
            serialOpen = ethernetOpen = false;
            pendingCode = null;
            return Ok;
        }

        public int CEFWrite(string command)
        {
            if (!serialOpen && !ethernetOpen)
            {
                return PortNotOpened;
            }
            if (command == null || command.Length < 4)
            {
                return WrongParameterValue;
            }
            pendingCode = command.Substring(0, 4);
            try
            {
                pendingReply = Device.Answer(command);
            }
            catch (Exception)
            {
                // A command cut short or with a field that doesn't parse.
                pendingReply = "ERR024";
            }
            Device.Save();
            return Ok;
        }

        /// <summary>The reply to the command last written, asked for by its code; read once.</summary>
        public int CEFRead(string code, out string reply)
        {
            reply = string.Empty;
            if (!serialOpen && !ethernetOpen)
            {
                return PortNotOpened;
            }
            if (pendingCode == null || pendingCode != code)
            {
                return NoAnswerFromDevice;
            }
            reply = pendingReply;
            pendingCode = null;
            return Ok;
        }
    }
}
