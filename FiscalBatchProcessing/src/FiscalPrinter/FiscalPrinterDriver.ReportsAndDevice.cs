/*
 * Sends text commands to a fiscal printer and turns its replies into return codes and parsed
 * values, for invoice closing, cash and Z-closure queries, reports, journal copies, the display,
 * the clock and a reset. Every method frames its command the same way: two 0x01 bytes, a two-byte
 * big-endian character count, the encoded text and a checksum, joined with JoinBytes and written
 * with WriteBytes. All but the reset then read a reply with ReadResponse and take its first two
 * bytes as a big-endian length. When that length is 1, the third byte is a status: a success code
 * ends the attempt, 176 calls StopSend and resends the same frame, and any other code is looked up
 * with ReadErrorText, logged and returned. Longer replies carry data that the query methods decode
 * with GetText and parse. Methods return 0 on success, the nonzero code from the transport or the
 * device on failure, and -1 or -2 when an exception is caught, logging every frame, reply and
 * return value through the shared logger.
 */
using System;
using System.Globalization;

namespace FiscalPrinter
{
    partial class FiscalPrinterDriver : FiscalDeviceAdapter.IFiscalDevice
    {
        /// <summary>
        /// Closes the current invoice with FTCLOSE and returns 0 when the device answers with
        /// status 6 or 17, or with a reply whose length field isn't 1. Unlike the other commands
        /// here, it also resends after status 16 following a half-second pause. The loop has no
        /// attempt limit, so a device that keeps answering 16 or 176 keeps it running. Returns the
        /// nonzero write or read result, the device status for any other code, or -1 when an
        /// exception is caught.
        /// </summary>
        private int EndInvoice()
        {
            string command = "FTCLOSE";
            try
            {
                // Recorded once before the loop, so resends after status 16 or 176 don't add
                // FTCLOSE to sentCommands again.
                this.sentCommands.Add(command);

                // Each pass rebuilds and resends the whole frame; only status 16 or 176 leads to
                // another pass.
                while (true)
                {
                    // The length bytes split the character count big-endian: FTCLOSE has 7
                    // characters, giving 0x00 then 0x07; a 300-character command would give 0x01
                    // and 0x2C, since 300 = 1 × 256 + 44.
                    byte[] header = new byte[]
                    {
                        (byte)0x01,            // Header begin symbol SOH
                        (byte)0x01,            // Opening symbol
                        (byte)((int)command.Length / 256),  // Data length high byte
                        (byte)((int)command.Length % 256)   // Data length low byte         
                    };
                    // The frame is header + encoded command + checksum. The checksum is computed
                    // over the encoded bytes and given the character count, so GetBytes must
                    // produce one byte per character or the length bytes and checksum will
                    // disagree with the payload.
                    byte[] toSend = this.JoinBytes(header, this.JoinBytes(this.GetBytes(command), this.ComputeChecksum(this.GetBytes(command), command.Length)));

                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + this.ToHex(toSend) + ")");
                    // A nonzero result from WriteBytes is handed straight back and no reply is
                    // read for this attempt.
                    int ret = this.WriteBytes(toSend);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + ret.ToString() + ")");
                    if (ret != 0)
                        return ret;

                    byte[] received;
                    ret = this.ReadResponse(out received, 5);
                    // Both the read result and the received bytes are logged before ret is
                    // checked, so a failed read still leaves a trace in the log.
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + ret.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(received) + ")");
                    if (ret != 0)
                        return ret;
                    // The first two reply bytes form a big-endian length: 0x00 0x01 gives 256 × 0
                    // + 1 = 1, which means a single status byte follows at index 2. Any other
                    // length leaves the loop, and the method returns 0.
                    if (256 * Convert.ToInt32(received[0]) + Convert.ToInt32(received[1]) == 1)
                    {
                        ret = Convert.ToInt32(received[2]);
                        switch (ret)
                        {
                            // Status 6 and status 17 both count as success for closing the
                            // invoice; every other command in this file accepts only 6.
                            case 6:
                            case 17:
                                return 0;
                        }

                        if (ret == 16)
                        {
                            // Status 16 waits 500 milliseconds on the calling thread, then FTCLOSE
                            // is sent again unchanged.
                            System.Threading.Thread.Sleep(500);
                            continue;
                        }
                        if (ret == 176)
                        {
                            // Status 176: StopSend is called before the same command is framed and
                            // written again.
                            ret = this.StopSend();
                            continue;
                        }
                        else
                        {
                            string empty = string.Empty;
                            // The text from ReadErrorText appears only in the log line; the caller
                            // receives the raw status code.
                            this.ReadErrorText(ret, out empty);
                            this.logger.Log("_FisPRO", "-!- Error: (" + ret.ToString() + ") - " + empty);

                            return ret;
                        }
                    }
                    else
                        break;
                }
                return 0;
            }
            catch (Exception e)
            {
                // An exception thrown here, including an index error from a reply shorter than
                // three bytes, is logged with its message and becomes -1.
                this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_InvoiceEnd(): " + e.Message);
                return -1;
            }
        }


        /// <summary>
        /// Queries the device with FRMONEYIO and parses a semicolon-separated reply into two
        /// count/total pairs. All four outputs are zeroed first, so every return path leaves them
        /// assigned, as C# requires for out parameters.
        /// </summary>
        private int GetMoneyInOut(out int firstCount, out decimal firstTotal, out int secondCount, out decimal secondTotal)
        {
            int ret;

            string command = "FRMONEYIO";
            firstCount = 0;
            firstTotal = 0m;
            secondCount = 0;
            secondTotal = 0m;

            try
            {
                // Added once, before any retry, so StopSend resends don't duplicate the entry.
                this.sentCommands.Add(command);

                // Declared outside the loop because the reply and its decoded length are still
                // needed after the break to extract the payload.
                byte[] received;
                int returnedLenght;
                while (true)
                {
                    byte[] header = new byte[]
                    {
                        (byte)0x01,            // Header begin symbol SOH
                        (byte)0x01,            // Opening symbol
                        (byte)((int)command.Length / 256),  // Data length high byte
                        (byte)((int)command.Length % 256)   // Data length low byte         
                    };
                    // FRMONEYIO has 9 characters, so the header's length bytes are 0x00 0x09.
                    byte[] toSend = this.JoinBytes(header, this.JoinBytes(this.GetBytes(command), this.ComputeChecksum(this.GetBytes(command), command.Length)));

                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + this.ToHex(toSend) + ")");
                    ret = this.WriteBytes(toSend);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + ret.ToString() + ")");
                    if (ret != 0)
                        return ret;

                    // A nonzero read result returns at once with all outputs still zero.
                    ret = this.ReadResponse(out received, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + ret.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(received) + ")");
                    if (ret != 0)
                        return ret;

                    // returnedLenght is the big-endian payload length; any value other than 1 is
                    // taken as a data reply and ends the loop.
                    returnedLenght = 256 * Convert.ToInt32(received[0]) + Convert.ToInt32(received[1]);
                    if (returnedLenght == 1)
                    {
                        ret = Convert.ToInt32(received[2]);
                        // Status 6 ends the loop, and parsing continues below with the same
                        // received buffer.
                        if (ret == 6)
                            break;
                        if (ret == 176)
                        {
                            ret = this.StopSend();
                            continue;
                        }
                        else
                        {
                            string empty = string.Empty;
                            this.ReadErrorText(ret, out empty);
                            this.logger.Log("_FisPRO", "-!- Error: (" + ret.ToString() + ") - " + empty);
                            return ret;
                        }
                    }
                    else
                        break;
                }

                // The payload starts after the two length bytes, so SubArray is given index 2 and
                // the decoded length. A reply reading 3;120.50;1;20.00 yields firstCount 3,
                // firstTotal 120.50, secondCount 1 and secondTotal 20.00.
                string str = this.GetText(this.SubArray(received, 2, returnedLenght));
                // The string is split again for each field. With fewer than four fields an index
                // exception is thrown, the catch returns -1, and any outputs already parsed keep
                // their new values.
                firstCount = int.Parse(str.Split(new char[] { ';' })[0]);
                // Totals use the invariant culture, so a period is the decimal separator whatever
                // the machine's regional settings; the counts use int.Parse, which reads with the
                // current culture.
                firstTotal = decimal.Parse(str.Split(new char[] { ';' })[1], (IFormatProvider)CultureInfo.InvariantCulture);
                secondCount = int.Parse(str.Split(new char[] { ';' })[2]);
                secondTotal = decimal.Parse(str.Split(new char[] { ';' })[3], (IFormatProvider)CultureInfo.InvariantCulture);
                return 0;
            }
            catch (Exception e)
            {
                this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_MoneyInOutInfo(): " + e.Message);
                return -1;
            }
        }

        /// <summary>
        /// Reads the data of the last Z closure with FTGETLASTZDATA and picks fixed positions out
        /// of a semicolon-separated reply. These are integer fields 1 and 4, decimal fields 19 to
        /// 35 and 38, a sum of two counts and the difference of two amounts. Positions are
        /// zero-based indexes into the split reply, so it must have at least 39 fields or the catch
        /// returns -2. This command is not added to sentCommands.
        /// </summary>
        private int GetLastZData(out int field1, out int field4, out decimal total19, out decimal total20, out decimal total21, out decimal total22, out decimal total23, out decimal total24, out decimal total25,
            out decimal total26, out decimal total27, out decimal total28, out decimal total29, out decimal total30, out decimal total31, out decimal total32, out decimal total33, out decimal total34, out decimal total35, out decimal total38,
            out int countSum, out decimal amountDifference)
        {
            string command = "FTGETLASTZDATA";
            field1 = 0;
            field4 = 0;
            // The chained assignment zeroes all eighteen decimal totals, so the early returns
            // below leave every output assigned.
            total19 = total20 = total21 = total22 = total23 = total24 = total25 = total26 = total27 = total28 = total29 = total30 = total31 = total32 = total33 = total34 = total35 = total38 = 0m;
            countSum = 0;
            amountDifference = 0m;

            try
            {
                byte[] received;
                int returnedLenght;
                // Only status 176 repeats the request; any other outcome leaves the loop by break
                // or return.
                while (true)
                {
                    byte[] header = new byte[]
                    {
                        (byte)0x01,            // Header begin symbol SOH
                        (byte)0x01,            // Opening symbol
                        (byte)((int)command.Length / 256),  // Data length high byte
                        (byte)((int)command.Length % 256)   // Data length low byte         
                    };
                    byte[] toSend = this.JoinBytes(header, this.JoinBytes(this.GetBytes(command), this.ComputeChecksum(this.GetBytes(command), command.Length)));

                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + this.ToHex(toSend) + ")");
                    int ret = this.WriteBytes(toSend);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + ret.ToString() + ")");
                    if (ret != 0)
                        return ret;

                    // A transport failure is returned as is, with all outputs still zero.
                    ret = this.ReadResponse(out received, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + ret.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(received) + ")");
                    if (ret != 0)
                        return ret;

                    // The length is read big-endian from the first two bytes, for example 0x01
                    // 0x2C gives a 300-byte payload.
                    returnedLenght = 256 * Convert.ToInt32(received[0]) + Convert.ToInt32(received[1]);
                    if (returnedLenght == 1)
                    {
                        ret = Convert.ToInt32(received[2]);
                        if (ret == 6)
                            break;
                        if (ret == 176)
                        {
                            ret = this.StopSend();
                            continue;
                        }
                        else
                        {
                            string empty = string.Empty;
                            this.ReadErrorText(ret, out empty);
                            this.logger.Log("_FisPRO", "-!- Error: (" + ret.ToString() + ") - " + empty);
                            return ret;
                        }
                    }
                    else
                        break;
                }

                // The payload after the two length bytes is decoded to text before splitting;
                // fields 0, 2, 3, 5 to 7, 12 to 18, 36 and 37 are never read.
                string str = this.GetText(this.SubArray(received, 2, returnedLenght));
                // Convert.ToInt32 without a provider parses with the current culture, while the
                // decimal fields below use the invariant culture.
                field1 = Convert.ToInt32(str.Split(new char[] { ';' })[1]);
                field4 = Convert.ToInt32(str.Split(new char[] { ';' })[4]);
                // With the invariant culture, a field such as 1234.56 parses with a period
                // separator on any machine.
                total19 = Convert.ToDecimal(str.Split(new char[] { ';' })[19], (IFormatProvider)CultureInfo.InvariantCulture);
                total20 = Convert.ToDecimal(str.Split(new char[] { ';' })[20], (IFormatProvider)CultureInfo.InvariantCulture);
                total21 = Convert.ToDecimal(str.Split(new char[] { ';' })[21], (IFormatProvider)CultureInfo.InvariantCulture);
                total22 = Convert.ToDecimal(str.Split(new char[] { ';' })[22], (IFormatProvider)CultureInfo.InvariantCulture);
                total23 = Convert.ToDecimal(str.Split(new char[] { ';' })[23], (IFormatProvider)CultureInfo.InvariantCulture);
                total24 = Convert.ToDecimal(str.Split(new char[] { ';' })[24], (IFormatProvider)CultureInfo.InvariantCulture);
                total25 = Convert.ToDecimal(str.Split(new char[] { ';' })[25], (IFormatProvider)CultureInfo.InvariantCulture);
                total26 = Convert.ToDecimal(str.Split(new char[] { ';' })[26], (IFormatProvider)CultureInfo.InvariantCulture);
                total27 = Convert.ToDecimal(str.Split(new char[] { ';' })[27], (IFormatProvider)CultureInfo.InvariantCulture);
                total28 = Convert.ToDecimal(str.Split(new char[] { ';' })[28], (IFormatProvider)CultureInfo.InvariantCulture);
                total29 = Convert.ToDecimal(str.Split(new char[] { ';' })[29], (IFormatProvider)CultureInfo.InvariantCulture);
                total30 = Convert.ToDecimal(str.Split(new char[] { ';' })[30], (IFormatProvider)CultureInfo.InvariantCulture);
                total31 = Convert.ToDecimal(str.Split(new char[] { ';' })[31], (IFormatProvider)CultureInfo.InvariantCulture);
                total32 = Convert.ToDecimal(str.Split(new char[] { ';' })[32], (IFormatProvider)CultureInfo.InvariantCulture);
                total33 = Convert.ToDecimal(str.Split(new char[] { ';' })[33], (IFormatProvider)CultureInfo.InvariantCulture);
                total34 = Convert.ToDecimal(str.Split(new char[] { ';' })[34], (IFormatProvider)CultureInfo.InvariantCulture);
                total35 = Convert.ToDecimal(str.Split(new char[] { ';' })[35], (IFormatProvider)CultureInfo.InvariantCulture);
                total38 = Convert.ToDecimal(str.Split(new char[] { ';' })[38], (IFormatProvider)CultureInfo.InvariantCulture);
                // countSum adds fields 8 and 10: with field 8 reading 12 and field 10 reading 3,
                // the result is 15.
                countSum = Convert.ToInt32(str.Split(new char[] { ';' })[8]) + Convert.ToInt32(str.Split(new char[] { ';' })[10]);
                // amountDifference subtracts field 11 from field 9: 250.00 and 40.50 give 209.50.
                amountDifference = Convert.ToDecimal(str.Split(new char[] { ';' })[9], (IFormatProvider)CultureInfo.InvariantCulture) - Convert.ToDecimal(str.Split(new char[] { ';' })[11], (IFormatProvider)CultureInfo.InvariantCulture);
                return 0;
            }
            catch (Exception e)
            {
                // Exceptions here, such as too few fields or a non-numeric field, are reported as
                // -2 rather than the -1 used by the cash query.
                this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_GetDayLastData(): " + e.Message);
                return -2;
            }
        }

        /// <summary>
        /// Asks for the total of one payment type by appending its number to FRMONEYIX, and parses
        /// the whole payload as a single decimal. total starts at 0 and is only overwritten once
        /// the conversion succeeds. This command is not added to sentCommands.
        /// </summary>
        private int GetPaymentTypeTotal(int paymentType, out decimal total)
        {
            string command = "FRMONEYIX";
            total = 0m;

            try
            {
                byte[] received;
                int returnedLenght;
                while (true)
                {
                    // The command is rebuilt with the payment type on every pass, replacing the
                    // initial value before it is used. Payment type 3 gives FRMONEYIX3, 10
                    // characters, and -1 gives FRMONEYIX-1.
                    command = "FRMONEYIX" + paymentType.ToString();

                    byte[] header = new byte[]
                    {
                        (byte)0x01,             // Header begin symbol SOH
                        (byte)0x01,             // Opening symbol
                        (byte)((int)command.Length / 256),     // Data length high byte
                        (byte)((int)command.Length % 256)      // Data length low byte         
                    };
                    byte[] toSend = this.JoinBytes(header, this.JoinBytes(this.GetBytes(command), this.ComputeChecksum(this.GetBytes(command), command.Length)));

                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + this.ToHex(toSend) + ")");
                    int ret = this.WriteBytes(toSend);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + ret.ToString() + ")");
                    if (ret != 0)
                        return ret;

                    // A nonzero read result is returned with total still 0.
                    ret = this.ReadResponse(out received, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + ret.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(received) + ")");
                    if (ret != 0)
                        return ret;

                    // A length other than 1 is treated as the data reply that holds the total.
                    returnedLenght = 256 * Convert.ToInt32(received[0]) + Convert.ToInt32(received[1]);
                    if (returnedLenght == 1)
                    {
                        ret = Convert.ToInt32(received[2]);
                        if (ret == 6)
                            break;
                        if (ret == 176)
                        {
                            ret = this.StopSend();
                            continue;
                        }
                        else
                        {
                            string empty = string.Empty;
                            this.ReadErrorText(ret, out empty);
                            this.logger.Log("_FisPRO", "-!- Error: (" + ret.ToString() + ") - " + empty);
                            return ret;
                        }
                    }
                    else
                        break;
                }

                // The payload must be nothing but a number in invariant format, such as 85.40. Any
                // other text makes Convert.ToDecimal throw, so the method returns -2 and total
                // stays 0.
                var s = this.GetText(this.SubArray(received, 2, returnedLenght));
                total = Convert.ToDecimal(s, (IFormatProvider)CultureInfo.InvariantCulture);
                return 0;
            }
            catch (Exception e)
            {
                // The payment type is included in the log text so a failing query can be matched
                // to its argument.
                this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_GetPaymentTypeTotal(" + paymentType.ToString() + "): " + e.Message);
                return -2;
            }
        }

        /// <summary>
        /// Prints an X report with FXREPF or a Z report with FZREP, chosen by reportType. Any other
        /// character is logged and returns -1 without contacting the device. FXREPF is the same
        /// prefix that PrintIntervalReport extends with a start date.
        /// </summary>
        private int PrintReport(char reportType, int reportOption)
        {
            string command;

            try
            {
                command = String.Empty;
                // The comparison is case-sensitive, so 'x' or 'z' fall into the error branch.
                if (reportType == 'X')
                    command = "FXREPF";
                else if (reportType == 'Z')
                    command = "FZREP";
                else
                {
                    this.logger.Log("_FisPRO", "Chyba vstupného parametra reportType '" + reportType.ToString() + "' !");
                    return -1;
                }

                // Recorded only after reportType has been accepted, and only once, however many
                // StopSend resends follow.
                this.sentCommands.Add(command);

                while (true)
                {
                    byte[] header = new byte[]
                    {
                        (byte)0x01,            // Header begin symbol SOH
                        (byte)0x01,            // Opening symbol
                        (byte)((int)command.Length / 256),  // Data length high byte
                        (byte)((int)command.Length % 256)   // Data length low byte         
                    };
                    byte[] toSend = this.JoinBytes(header, this.JoinBytes(this.GetBytes(command), this.ComputeChecksum(this.GetBytes(command), command.Length)));

                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + this.ToHex(toSend) + ")");
                    int ret = this.WriteBytes(toSend);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + ret.ToString() + ")");
                    if (ret != 0)
                        return ret;

                    byte[] received;
                    // Any nonzero read result stops here; the report may or may not have started
                    // printing, since no status was received.
                    ret = this.ReadResponse(out received, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + ret.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(received) + ")");
                    if (ret != 0)
                        return ret;

                    if (256 * Convert.ToInt32(received[0]) + Convert.ToInt32(received[1]) == 1)
                    {
                        ret = Convert.ToInt32(received[2]);
                        // Status 6 returns 0 directly; a reply whose length isn't 1 also reaches 0
                        // through the break.
                        if (ret == 6)
                            return 0;
                        if (ret == 176)
                        {
                            ret = this.StopSend();
                            continue;
                        }
                        else
                        {
                            string empty = string.Empty;
                            this.ReadErrorText(ret, out empty);
                            this.logger.Log("_FisPRO", "-!- Error: (" + ret.ToString() + ") - " + empty);
                            return ret;
                        }
                    }
                    else
                        break;
                }

                return 0;
            }
            catch (Exception e)
            {
                // Exceptions become -2, while a bad reportType above returns -1, so the two
                // failures can be told apart.
                this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_PrintReport('" + reportType.ToString() + "'): " + e.Message);
                return -2;
            }
        }

        /// <summary>
        /// Requests an interval report with two commands in sequence: FXREPF followed by dateFrom,
        /// then FXREPT followed by dateTo. Each has its own send and retry loop and its own catch.
        /// FXREPT is sent only after the first command ends with status 6 or a non-status reply, so
        /// any failure on the first returns before the second is sent. Both dates are appended
        /// exactly as given, with no formatting or checks here.
        /// </summary>
        private int PrintIntervalReport(string dateFrom, string dateTo)
        {
            // These locals are shared by both phases, so the second phase simply overwrites
            // received and ret from the first.
            string command = string.Empty;
            byte[] header;
            byte[] toSend;
            byte[] received;
            int ret;

            try
            {
                //  Vyvolanie intervalovych reportov.
                command = "FXREPF" + dateFrom;

                // Each phase adds its own command once, so a complete run records two entries in
                // sentCommands.
                this.sentCommands.Add(command);

                while (true)
                {
                    header = new byte[]
                    {
                        (byte)0x01,            // Header begin symbol SOH
                        (byte)0x01,            // Opening symbol
                        (byte)((int)command.Length / 256),  // Data length high byte
                        (byte)((int)command.Length % 256)   // Data length low byte         
                    };
                    // With an eight-character dateFrom the command is 14 characters long, so the
                    // length bytes are 0x00 0x0E.
                    toSend = this.JoinBytes(header, this.JoinBytes(this.GetBytes(command), this.ComputeChecksum(this.GetBytes(command), command.Length)));

                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + this.ToHex(toSend) + ")");
                    ret = this.WriteBytes(toSend);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + ret.ToString() + ")");
                    if (ret != 0)
                        return ret;

                    ret = this.ReadResponse(out received, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + ret.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(received) + ")");
                    if (ret != 0)
                        return ret;
                    if (256 * Convert.ToInt32(received[0]) + Convert.ToInt32(received[1]) == 1)
                    {
                        ret = Convert.ToInt32(received[2]);
                        // Status 6 from the first command only ends this loop; the method then
                        // goes on to send FXREPT.
                        if (ret == 6)
                            break;
                        if (ret == 176)
                        {
                            ret = this.StopSend();
                            continue;
                        }
                        else
                        {
                            string empty = string.Empty;
                            this.ReadErrorText(ret, out empty);
                            this.logger.Log("_FisPRO", "-!- Error: (" + ret.ToString() + ") - " + empty);
                            return ret;
                        }
                    }
                    else
                        break;
                }
            }
            catch (Exception e)
            {
                // Both catch blocks write the same message with both dates and return -2, so the
                // log line itself doesn't show which phase failed.
                this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_PrintIntervalDate('" + dateFrom + "', '" + dateTo + "'): " + e.Message);
                return -2;
            }

            try
            {
                //  Vyvolanie intervalovych reportov.
                command = "FXREPT" + dateTo;

                // Recorded only after the first phase has finished without an error return.
                this.sentCommands.Add(command);

                while (true)
                {
                    header = new byte[]
                    {
                        (byte)0x01,            // Header begin symbol SOH
                        (byte)0x01,            // Opening symbol
                        (byte)((int)command.Length / 256),  // Data length high byte
                        (byte)((int)command.Length % 256)   // Data length low byte         
                    };
                    toSend = this.JoinBytes(header, this.JoinBytes(this.GetBytes(command), this.ComputeChecksum(this.GetBytes(command), command.Length)));

                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + this.ToHex(toSend) + ")");
                    ret = this.WriteBytes(toSend);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + ret.ToString() + ")");
                    if (ret != 0)
                        return ret;

                    // A failed read here returns after FXREPF has already been accepted by the
                    // device.
                    ret = this.ReadResponse(out received, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + ret.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(received) + ")");
                    if (ret != 0)
                        return ret;

                    if (256 * Convert.ToInt32(received[0]) + Convert.ToInt32(received[1]) == 1)
                    {
                        ret = Convert.ToInt32(received[2]);
                        if (ret == 6)
                            break;
                        if (ret == 176)
                        {
                            ret = this.StopSend();
                            continue;
                        }
                        else
                        {
                            string empty = string.Empty;
                            this.ReadErrorText(ret, out empty);
                            this.logger.Log("_FisPRO", "-!- Error: (" + ret.ToString() + ") - " + empty);
                            return ret;
                        }
                    }
                    else
                        break;
                }
            }
            catch (Exception e)
            {
                this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_PrintIntervalDate('" + dateFrom + "', '" + dateTo + "'): " + e.Message);
                return -2;
            }
            // Reached only when both phases have ended without an error return.
            return 0;
        }

        /// <summary>
        /// Reprints a journal document using FSPRNJRNDOC followed by documentKey, a backslash and
        /// the document number. It uses the shared retry handling, is not added to sentCommands,
        /// and maps exceptions to -2.
        /// </summary>
        private int PrintDocumentCopy(string documentKey, int documentNumber)
        {
            // The literal "\\" is one backslash character, so key A and number 42 give
            // FSPRNJRNDOCA\42, 15 characters. A null documentKey concatenates as an empty string.
            string command = "FSPRNJRNDOC" + documentKey + "\\" + documentNumber.ToString();
            try
            {
                while (true)
                {
                    byte[] header = new byte[]
                    {
                        (byte)0x01,            // Header begin symbol SOH
                        (byte)0x01,            // Opening symbol
                        (byte)((int)command.Length / 256),  // Data length high byte
                        (byte)((int)command.Length % 256)   // Data length low byte         
                    };
                    byte[] toSend = this.JoinBytes(header, this.JoinBytes(this.GetBytes(command), this.ComputeChecksum(this.GetBytes(command), command.Length)));

                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + this.ToHex(toSend) + ")");
                    int ret = this.WriteBytes(toSend);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + ret.ToString() + ")");
                    if (ret != 0)
                        return ret;

                    byte[] received;
                    ret = this.ReadResponse(out received, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + ret.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(received) + ")");
                    if (ret != 0)
                        return ret;
                    // A single-byte reply is a status; anything longer ends the loop and is
                    // treated as success.
                    if (256 * Convert.ToInt32(received[0]) + Convert.ToInt32(received[1]) == 1)
                    {
                        ret = Convert.ToInt32(received[2]);
                        if (ret == 6)
                            break;
                        if (ret == 176)
                        {
                            ret = this.StopSend();
                            continue;
                        }
                        else
                        {
                            string empty = string.Empty;
                            this.ReadErrorText(ret, out empty);
                            this.logger.Log("_FisPRO", "-!- Error: (" + ret.ToString() + ") - " + empty);
                            return ret;
                        }
                    }
                    else
                        break;
                }
                // Returns 0 after status 6 or after a reply whose length isn't 1.
                return 0;
            }
            catch (Exception e)
            {
                this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_PrintDocumentCopy('" + documentKey + "', " + documentNumber.ToString() + "): " + e.Message);
                return -2;
            }
        }

        private int PrintDisplay(int line, string text)
        {
            string command = "FDISP" + line.ToString() + text;
            try
            {
                while (true)
                {
                    byte[] header = new byte[]
                    {
                        (byte)0x01,            // Header begin symbol SOH
                        (byte)0x01,            // Opening symbol
                        (byte)((int)command.Length / 256),  // Data length high byte
                        (byte)((int)command.Length % 256)   // Data length low byte         
                    };
                    // The header counts characters, so it matches the payload only while each
                    // character of text encodes to one byte.
                    byte[] toSend = this.JoinBytes(header, this.JoinBytes(this.GetBytes(command), this.ComputeChecksum(this.GetBytes(command), command.Length)));

                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + this.ToHex(toSend) + ")");
                    int ret = this.WriteBytes(toSend);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + ret.ToString() + ")");
                    if (ret != 0)
                        return ret;

                    byte[] received;
                    ret = this.ReadResponse(out received, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + ret.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(received) + ")");
                    if (ret != 0)
                        return ret;
                    if (256 * Convert.ToInt32(received[0]) + Convert.ToInt32(received[1]) == 1)
                    {
                        ret = Convert.ToInt32(received[2]);
                        if (ret == 6)
                            break;
                        if (ret == 176)
                        {
                            ret = this.StopSend();
                            continue;
                        }
                        else
                        {
                            string empty = string.Empty;
                            this.ReadErrorText(ret, out empty);
                            this.logger.Log("_FisPRO", "-!- Error: (" + ret.ToString() + ") - " + empty);
                            return ret;
                        }
                    }
                    else
                        break;
                }
                return 0;
            }
            catch (Exception e)
            {
                this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_PrintDisplay(): " + e.Message);
                return -1;
            }
        }

        /// <summary>
        /// Sends FTSIGNAL followed by value; for example, 1 gives FTSIGNAL1, 9 characters. It waits
        /// for status 6 using the same 176 retry handling as the other commands, is not added to
        /// sentCommands, and maps exceptions to -1.
        /// </summary>
        private int OpenDrawer2(int value)
        {
            string command = "FTSIGNAL" + value.ToString();
            try
            {
                while (true)
                {
                    byte[] header = new byte[]
                    {
                        (byte)0x01,            // Header begin symbol SOH
                        (byte)0x01,            // Opening symbol
                        (byte)((int)command.Length / 256),  // Data length high byte
                        (byte)((int)command.Length % 256)   // Data length low byte         
                    };
                    byte[] toSend = this.JoinBytes(header, this.JoinBytes(this.GetBytes(command), this.ComputeChecksum(this.GetBytes(command), command.Length)));

                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + this.ToHex(toSend) + ")");
                    int ret = this.WriteBytes(toSend);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + ret.ToString() + ")");
                    if (ret != 0)
                        return ret;

                    byte[] received;
                    ret = this.ReadResponse(out received, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + ret.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(received) + ")");
                    if (ret != 0)
                        return ret;
                    // Any reply length other than 1 ends the loop and the method returns 0.
                    if (256 * Convert.ToInt32(received[0]) + Convert.ToInt32(received[1]) == 1)
                    {
                        ret = Convert.ToInt32(received[2]);
                        if (ret == 6)
                            break;
                        if (ret == 176)
                        {
                            ret = this.StopSend();
                            continue;
                        }
                        else
                        {
                            string empty = string.Empty;
                            this.ReadErrorText(ret, out empty);
                            this.logger.Log("_FisPRO", "-!- Error: (" + ret.ToString() + ") - " + empty);
                            return ret;
                        }

                    }
                    else
                        break;
                }
                return 0;
            }
            catch (Exception e)
            {
                this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_OpenDrawer(): " + e.Message);
                return -1;
            }
        }

        /// <summary>
        /// Sends FSRST and returns as soon as the write completes. No reply is read, so there is no
        /// status check, no retry and no sentCommands entry.
        /// </summary>
        private int ResetPrinter()
        {
            string command = "FSRST";
            try
            {
                byte[] header = new byte[]
                {
                    (byte)0x01,            // Header begin symbol SOH
                    (byte)0x01,            // Opening symbol
                    (byte)((int)command.Length / 256),  // Data length high byte
                    (byte)((int)command.Length % 256)   // Data length low byte         
                };
                // FSRST has 5 characters, so the length bytes are 0x00 0x05.
                byte[] toSend = this.JoinBytes(header, this.JoinBytes(this.GetBytes(command), this.ComputeChecksum(this.GetBytes(command), command.Length)));

                this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + this.ToHex(toSend) + ")");
                int ret = this.WriteBytes(toSend);
                this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + ret.ToString() + ")");
                // The write result is the only outcome checked: nonzero is returned as is,
                // otherwise 0.
                if (ret != 0)
                    return ret;
                return 0;
            }
            catch (Exception e)
            {
                this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_ResetPrinter(): " + e.Message);
                return -1;
            }
        }

        /// <summary>
        /// Reads the device clock with FRRTC. The data reply must be exactly 15 characters: 14
        /// digits in yyyyMMddHHmmss order, followed by the character with code 6. Any other shape
        /// is logged with FormatControlChars and returns -1, with dateTime left at
        /// DateTime.MinValue.
        /// </summary>
        private int GetDateTime2(out DateTime dateTime)
        {
            string command = "FRRTC";
            dateTime = DateTime.MinValue;
            try
            {
                byte[] received;
                int returnedLenght;
                while (true)
                {
                    byte[] header = new byte[]
                    {
                        (byte)0x01,            // Header begin symbol SOH
                        (byte)0x01,            // Opening symbol
                        (byte)((int)command.Length / 256),  // Data length high byte
                        (byte)((int)command.Length % 256)   // Data length low byte         
                    };
                    byte[] toSend = this.JoinBytes(header, this.JoinBytes(this.GetBytes(command), this.ComputeChecksum(this.GetBytes(command), command.Length)));

                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + this.ToHex(toSend) + ")");
                    int ret = this.WriteBytes(toSend);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + ret.ToString() + ")");
                    if (ret != 0)
                        return ret;

                    // A nonzero read result returns with dateTime still DateTime.MinValue.
                    ret = this.ReadResponse(out received, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + ret.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(received) + ")");
                    if (ret != 0)
                        return ret;
                    // A length other than 1 means the reply carries the timestamp text.
                    returnedLenght = 256 * Convert.ToInt32(received[0]) + Convert.ToInt32(received[1]);
                    if (returnedLenght == 1)
                    {
                        ret = Convert.ToInt32(received[2]);
                        if (ret == 6)
                            break;
                        if (ret == 176)
                        {
                            ret = this.StopSend();
                            continue;
                        }
                        else
                        {
                            string empty = string.Empty;
                            this.ReadErrorText(ret, out empty);
                            this.logger.Log("_FisPRO", "-!- Error: (" + ret.ToString() + ") - " + empty);
                            return ret;
                        }
                    }
                    else
                        break;
                }

                // The text after the two length bytes holds the timestamp and its trailing code-6
                // character.
                string s = this.GetText(this.SubArray(received, 2, returnedLenght));
                // The 15 characters are the 14 timestamp digits plus one trailing character; any
                // other length is rejected before parsing.
                if (s.Length != 15)
                {
                    this.logger.Log("_FisPRO", "Chyba štruktúry odpovede: '" + this.FormatControlChars(s) + "'");
                    return -1;
                }
                // Position 14 is the last of the 15 characters; Convert.ToString((char)6) builds
                // the one-character string it must equal.
                if (s.Substring(14, 1) != Convert.ToString((char)6))
                {
                    this.logger.Log("_FisPRO", "Chyba štruktúry odpovede: '" + this.FormatControlChars(s) + "'");
                    return -1;
                }
                // If the 14 characters don't form a valid time, TryParseExact sets dateTime to
                // DateTime.MinValue and the method still returns 0. The exact format and invariant
                // culture keep parsing independent of regional settings.
                DateTime.TryParseExact(s.Substring(0, 14), "yyyyMMddHHmmss", (IFormatProvider)CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime);
                return 0;
            }
            catch (Exception e)
            {
                // Exceptions, such as from indexing a reply shorter than three bytes, are logged
                // and become -1.
                this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_GetDateTime(): " + e.Message);
                return -1;
            }
        }
    }
}
