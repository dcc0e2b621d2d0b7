/*
 * Sends the lines and totals of a fiscal receipt to the device as short text commands. Each
 * command is framed in a binary packet, written, and checked against the device's reply. SaleItem
 * sends one sale line as seven or eight commands. AdjustItem and AdjustDocument send an adjustment
 * amount and its text, and AdjustItem also sends a tax code. PrintText sends one text line and
 * SaleTotal sends the total. Every command passes through the same loop: it is recorded in
 * sentCommands, framed with a four-byte header and a checksum, written with WriteBytes and
 * answered through ReadResponse, where a 0xB0 status leads to StopSend and a resend.
 */
using System;

namespace FiscalPrinter
{
    internal partial class FiscalPrinterDriver : FiscalDeviceAdapter.IFiscalDevice
    {   // FiskalPRO - fiskálna pokladnica.

        /// <summary>
        /// Sends one sale line as commands prefixed with "FITEM", in this order: A (price), T
        /// (taxId), H (adjustment), O (itemText, only when adjustment is "V"), Q (quantity), P
        /// (percent), U (name) and V (vatType). Each command sits in its own try block, so the
        /// first failure returns at once and the later commands are never sent. Returns 0 only when
        /// every command was accepted. Otherwise it returns the transport or device code, or -1 for
        /// a caught exception.
        /// </summary>
        private Int32 SaleItem(String taxId, Double price, char vatType, Double quantity, Double percent, String name, String adjustment, String itemText = "")
        {
            // Holds the WriteBytes or ReadResponse code, then the device status byte, or the
            // StopSend result. Whatever it holds at an early return is what the caller receives.
            Int32 result;
            // This starting value is never sent, because every step assigns its own command before
            // framing it.
            String command = "FITEM";

            try
            {
                // The format "0.00" rounds the price to two decimals, and Replace turns a culture
                // decimal comma into a dot. For example, 12.5 becomes "FITEMA12.50" under any
                // culture that uses a comma or a dot, and -3 becomes "FITEMA-3.00".
                command = "FITEMA" + price.ToString("0.00").Replace(',', '.');  // FiskalPRO DLL: Pokladničný doklad sa začína vždy princípom predpisu. 
                // The command is recorded before the loop, so a resend after a 0xB0 status does
                // not record it twice.
                this.sentCommands.Add(command);
                // The loop repeats only after a 0xB0 status. Every other path either breaks, which
                // means the command was accepted, or returns.
                while (true)
                {
                    // The header is the bytes 1 and 1, followed by the command length as a
                    // big-endian 16-bit value. "FITEMA12.50" has 11 characters, which gives 1, 1,
                    // 0, 11, and a 300-character command gives 1, 1, 1, 44. At 65536 characters or
                    // more, Convert.ToByte throws OverflowException, and the catch below turns
                    // that into -1.
                    Byte[] header = { 1, 1, Convert.ToByte(command.Length / 256), Convert.ToByte(command.Length % 256) };
                    // The packet is the header, then the command bytes, then a checksum computed
                    // over those same bytes with the character count passed as the length. The
                    // packet is rebuilt on each pass, so a resend carries the same bytes.
                    Byte[] packet = this.JoinBytes(header, this.JoinBytes(this.GetBytes(command), this.ComputeChecksum(this.GetBytes(command), command.Length)));
                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + this.ToHex(packet) + ")");

                    // Any nonzero write result goes straight back to the caller, and no read is
                    // attempted for this command.
                    result = this.WriteBytes(packet);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + result.ToString() + ")");
                    if (result != 0) { return result; }

                    Byte[] response;
                    // The read result and the raw reply are both logged before the result is
                    // tested, so a failed read still leaves a trace in the log.
                    result = this.ReadResponse(out response, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). ("
                                               + result.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(response) + ")");
                    if (result != 0) { return result; }

                    // The first two reply bytes form a big-endian length. Only a length of exactly
                    // 1 (bytes 0 and 1) makes the code read a status byte. Any other length, for
                    // example bytes 0 and 2, ends the loop as if the command had been accepted,
                    // without looking at a status.
                    if (256 * Convert.ToInt32(response[0]) + Convert.ToInt32(response[1]) != 1) { break; }

                    // The status is the third byte, which follows the two length bytes.
                    result = Convert.ToInt32(response[2]);
                    // 0x06 is the only status treated as acceptance.
                    if (result == 0x06) { break; }

                    // For 0xB0 the method calls StopSend and does not return. The loop then sends
                    // the same packet again, and the next WriteBytes result overwrites whatever
                    // StopSend returned.
                    if (result == 0xB0)
                    {
                        result = this.StopSend();
                    }
                    else
                    {
                        // Any other status is looked up with ReadErrorText for the log and then
                        // returned as it is, so the caller sees the raw device status byte.
                        String errorText = String.Empty;
                        this.ReadErrorText(result, out errorText);
                        this.logger.Log("_FisPRO", "-!- Error: (" + result.ToString() + ") - " + errorText);
                        return result;
                    }
                }
            }
            catch (Exception exc)
            {
                // An exception anywhere in this step, whether in formatting, framing, writing or
                // reading, is logged and reported as -1.
                this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_ReturnItem(): " + exc.Message);
                return -1;
            }

            try
            {
                // taxId is appended without formatting or checks. A null taxId concatenates as
                // empty text, which gives "FITEMT".
                command = "FITEMT" + taxId;
                this.sentCommands.Add(command);
                // Same send-and-check loop as the price step; only the command text differs.
                while (true)
                {
                    Byte[] header = { 1, 1, Convert.ToByte(command.Length / 256), Convert.ToByte(command.Length % 256) };
                    Byte[] packet = this.JoinBytes(header, this.JoinBytes(this.GetBytes(command), this.ComputeChecksum(this.GetBytes(command), command.Length)));
                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + this.ToHex(packet) + ")");

                    result = this.WriteBytes(packet);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + result.ToString() + ")");
                    if (result != 0) { return result; }

                    Byte[] response;
                    result = this.ReadResponse(out response, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). ("
                                                                   + result.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(response) + ")");
                    if (result != 0) { return result; }

                    // Same rule as for the price: a reply whose length is not exactly 1 counts as
                    // acceptance.
                    if (256 * Convert.ToInt32(response[0]) + Convert.ToInt32(response[1]) != 1) { break; }

                    result = Convert.ToInt32(response[2]);
                    if (result == 0x06) { break; }

                    if (result == 0xB0)
                    {
                        result = this.StopSend();
                    }
                    else
                    {
                        String errorText = String.Empty;
                        this.ReadErrorText(result, out errorText);
                        this.logger.Log("_FisPRO", "-!- Error: (" + result.ToString() + ") - " + errorText);
                        return result;
                    }
                }
            }
            catch (Exception exc)
            {
                this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_ReturnItem(): " + exc.Message);
                // Returning here leaves the price command already accepted by the device, because
                // no step undoes an earlier one.
                return -1;
            }

            try
            {
                // adjustment is sent verbatim, and its value also decides whether the O command
                // below is sent.
                command = "FITEMH" + adjustment;
                this.sentCommands.Add(command);
                // Same framing, write, read and status handling as the previous steps.
                while (true)
                {
                    Byte[] header = { 1, 1, Convert.ToByte(command.Length / 256), Convert.ToByte(command.Length % 256) };
                    Byte[] packet = this.JoinBytes(header, this.JoinBytes(this.GetBytes(command), this.ComputeChecksum(this.GetBytes(command), command.Length)));
                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + this.ToHex(packet) + ")");

                    result = this.WriteBytes(packet);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + result.ToString() + ")");
                    if (result != 0) { return result; }

                    Byte[] response;
                    result = this.ReadResponse(out response, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + result.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(response) + ")");
                    if (result != 0) { return result; }

                    // A reply of any length other than 1 ends this step as accepted.
                    if (256 * Convert.ToInt32(response[0]) + Convert.ToInt32(response[1]) != 1) { break; }

                    result = Convert.ToInt32(response[2]);
                    if (result == 0x06) { break; }

                    if (result == 0xB0)
                    {
                        result = this.StopSend();
                    }
                    else
                    {
                        String errorText = String.Empty;
                        this.ReadErrorText(result, out errorText);
                        this.logger.Log("_FisPRO", "-!- Error: (" + result.ToString() + ") - " + errorText);
                        return result;
                    }
                }
            }
            catch (Exception exc)
            {
                this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_ReturnItem(): " + exc.Message);
                return -1;
            }

            try
            {
                // The O command is sent only when adjustment equals "V" exactly, because string ==
                // compares ordinally and is case-sensitive. For any other value, including null or
                // "v", this block sends nothing and execution moves on to the quantity.
                if (adjustment == "V")
                {
                    // itemText defaults to "", and in that case the bare "FITEMO" is sent.
                    command = "FITEMO" + itemText;
                    this.sentCommands.Add(command);
                    // The loop is nested inside the if, so it never runs when adjustment is not
                    // "V".
                    while (true)
                    {
                        Byte[] header = { 1, 1, Convert.ToByte(command.Length / 256), Convert.ToByte(command.Length % 256) };
                        Byte[] packet = this.JoinBytes(header, this.JoinBytes(this.GetBytes(command), this.ComputeChecksum(this.GetBytes(command), command.Length)));
                        this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + this.ToHex(packet) + ")");

                        result = this.WriteBytes(packet);
                        this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + result.ToString() + ")");
                        if (result != 0) { return result; }

                        Byte[] response;
                        result = this.ReadResponse(out response, 2);
                        this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + result.ToString() + ")");
                        this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(response) + ")");
                        if (result != 0) { return result; }

                        if (256 * Convert.ToInt32(response[0]) + Convert.ToInt32(response[1]) != 1) { break; }

                        result = Convert.ToInt32(response[2]);
                        if (result == 0x06) { break; }

                        if (result == 0xB0)
                        {
                            result = this.StopSend();
                        }
                        else
                        {
                            String errorText = String.Empty;
                            this.ReadErrorText(result, out errorText);
                            this.logger.Log("_FisPRO", "-!- Error: (" + result.ToString() + ") - " + errorText);
                            return result;
                        }
                    }
                }
            }

            catch (Exception exc)
            {
                // This catch also covers the branch where nothing was sent. Only an exception
                // reaches it, never a skipped O command.
                this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_ReturnItem(): " + exc.Message);
                return -1;
            }

            try
            {
                // The quantity gets three decimals, so 2 becomes "FITEMQ2.000" and 0.5 becomes
                // "FITEMQ0.500". A culture decimal comma is again replaced by a dot.
                command = "FITEMQ" + quantity.ToString("0.000").Replace(',', '.');
                this.sentCommands.Add(command);
                // Same loop; a 0xB0 status resends the quantity command as it is.
                while (true)
                {
                    Byte[] header = { 1, 1, Convert.ToByte(command.Length / 256), Convert.ToByte(command.Length % 256) };
                    Byte[] packet = this.JoinBytes(header, this.JoinBytes(this.GetBytes(command), this.ComputeChecksum(this.GetBytes(command), command.Length)));
                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + this.ToHex(packet) + ")");

                    result = this.WriteBytes(packet);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + result.ToString() + ")");
                    if (result != 0) { return result; }

                    Byte[] response;
                    result = this.ReadResponse(out response, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). ("
                                               + result.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(response) + ")");
                    if (result != 0) { return result; }

                    if (256 * Convert.ToInt32(response[0]) + Convert.ToInt32(response[1]) != 1) { break; }

                    result = Convert.ToInt32(response[2]);
                    if (result == 0x06) { break; }

                    if (result == 0xB0)
                    {
                        result = this.StopSend();
                    }
                    else
                    {
                        String errorText = String.Empty;
                        this.ReadErrorText(result, out errorText);
                        this.logger.Log("_FisPRO", "-!- Error: (" + result.ToString() + ") - " + errorText);
                        return result;
                    }
                }
            }
            catch (Exception exc)
            {
                this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_ReturnItem(): " + exc.Message);
                return -1;
            }

            try
            {
                // The percent is formatted like the price, to two decimals, so 20 becomes
                // "FITEMP20.00" and 7.125 rounds to two places.
                command = "FITEMP" + percent.ToString("0.00").Replace(',', '.');
                this.sentCommands.Add(command);
                // Same send-and-check loop for the percent command.
                while (true)
                {
                    Byte[] header = { 1, 1, Convert.ToByte(command.Length / 256), Convert.ToByte(command.Length % 256) };
                    Byte[] packet = this.JoinBytes(header, this.JoinBytes(this.GetBytes(command), this.ComputeChecksum(this.GetBytes(command), command.Length)));
                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + this.ToHex(packet) + ")");

                    result = this.WriteBytes(packet);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + result.ToString() + ")");
                    if (result != 0) { return result; }

                    Byte[] response;
                    result = this.ReadResponse(out response, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). ("
                                                              + result.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(response) + ")");
                    if (result != 0) { return result; }

                    if (256 * Convert.ToInt32(response[0]) + Convert.ToInt32(response[1]) != 1) { break; }

                    result = Convert.ToInt32(response[2]);
                    if (result == 0x06) { break; }

                    if (result == 0xB0)
                    {
                        result = this.StopSend();
                    }
                    else
                    {
                        String errorText = String.Empty;
                        this.ReadErrorText(result, out errorText);
                        this.logger.Log("_FisPRO", "-!- Error: (" + result.ToString() + ") - " + errorText);
                        return result;
                    }
                }
            }
            catch (Exception exc)
            {
                this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_ReturnItem(): " + exc.Message);
                return -1;
            }

            try
            {
                // name is appended unchanged. Its characters go through GetBytes into both the
                // packet and the checksum, and its length counts toward the header's length bytes.
                command = "FITEMU" + name;
                this.sentCommands.Add(command);
                // Same loop; the name command is recorded once, however many times it is resent.
                while (true)
                {
                    Byte[] header = { 1, 1, Convert.ToByte(command.Length / 256), Convert.ToByte(command.Length % 256) };
                    Byte[] packet = this.JoinBytes(header, this.JoinBytes(this.GetBytes(command), this.ComputeChecksum(this.GetBytes(command), command.Length)));
                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + this.ToHex(packet) + ")");

                    result = this.WriteBytes(packet);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + result.ToString() + ")");
                    if (result != 0) { return result; }

                    Byte[] response;
                    result = this.ReadResponse(out response, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). ("
                                                                   + result.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(response) + ")");
                    if (result != 0) { return result; }

                    if (256 * Convert.ToInt32(response[0]) + Convert.ToInt32(response[1]) != 1) { break; }

                    result = Convert.ToInt32(response[2]);
                    if (result == 0x06) { break; }

                    if (result == 0xB0)
                    {
                        result = this.StopSend();
                    }
                    else
                    {
                        String errorText = String.Empty;
                        this.ReadErrorText(result, out errorText);
                        this.logger.Log("_FisPRO", "-!- Error: (" + result.ToString() + ") - " + errorText);
                        return result;
                    }
                }
            }
            catch (Exception exc)
            {
                this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_ReturnItem(): " + exc.Message);
                return -1;
            }

            try
            {
                // A char concatenated to a string adds the character itself, so 'A' gives
                // "FITEMVA", a command of seven characters.
                command = "FITEMV" + vatType;
                this.sentCommands.Add(command);
                // This is the last command of the sale line, with the same loop and status
                // handling.
                while (true)
                {
                    Byte[] header = { 1, 1, Convert.ToByte(command.Length / 256), Convert.ToByte(command.Length % 256) };
                    Byte[] packet = this.JoinBytes(header, this.JoinBytes(this.GetBytes(command), this.ComputeChecksum(this.GetBytes(command), command.Length)));
                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + this.ToHex(packet) + ")");

                    result = this.WriteBytes(packet);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + result.ToString() + ")");
                    if (result != 0) { return result; }

                    Byte[] response;
                    result = this.ReadResponse(out response, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). ("
                                                                   + result.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(response) + ")");
                    if (result != 0) { return result; }

                    if (256 * Convert.ToInt32(response[0]) + Convert.ToInt32(response[1]) != 1) { break; }

                    result = Convert.ToInt32(response[2]);
                    if (result == 0x06) { break; }

                    if (result == 0xB0)
                    {
                        result = this.StopSend();
                    }
                    else
                    {
                        String errorText = String.Empty;
                        this.ReadErrorText(result, out errorText);
                        this.logger.Log("_FisPRO", "-!- Error: (" + result.ToString() + ") - " + errorText);
                        return result;
                    }
                }
            }
            catch (Exception exc)
            {
                this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_ReturnItem(): " + exc.Message);
                return -1;
            }

            // Reached only after the V command is accepted, so every earlier step succeeded as
            // well.
            return 0;
        }


        /// <summary>
        /// Sends an item adjustment as three commands built from class constants: the amount after
        /// DiscountAmountPrefix, the text after DiscountTextPrefix, and the tax code after
        /// DiscountTaxPrefix. Each command is framed and checked like the sale-line commands. The
        /// first failing step returns its code and the remaining steps are skipped, and 0 means all
        /// three were accepted.
        /// </summary>
        private Int32 AdjustItem(Double amount, String name, char vatCode)
        {
            Int32 result;
            String command;
            try
            {
                // The amount is formatted to two decimals with a dot, so 1.5 gives the prefix
                // followed by "1.50". A negative amount keeps its minus sign.
                command = FiscalPrinterDriver.DiscountAmountPrefix + amount.ToString("0.00").Replace(',', '.');
                this.sentCommands.Add(command);
                // Same send-and-check loop as in SaleItem; 0xB0 triggers StopSend and a resend.
                while (true)
                {
                    Byte[] header = { 1, 1, Convert.ToByte(command.Length / 256), Convert.ToByte(command.Length % 256) };
                    Byte[] packet = this.JoinBytes(header, this.JoinBytes(this.GetBytes(command), this.ComputeChecksum(this.GetBytes(command), command.Length)));
                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + this.ToHex(packet) + ")");

                    result = this.WriteBytes(packet);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + result.ToString() + ")");
                    if (result != 0) { return result; }

                    Byte[] response;
                    result = this.ReadResponse(out response, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). ("
                                                                     + result.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(response) + ")");
                    if (result != 0) { return result; }

                    // A reply length other than 1 is taken as acceptance without reading a status.
                    if (256 * Convert.ToInt32(response[0]) + Convert.ToInt32(response[1]) != 1) { break; }

                    result = Convert.ToInt32(response[2]);
                    if (result == 0x06) { break; }

                    if (result == 0xB0)
                    {
                        result = this.StopSend();
                    }
                    else
                    {
                        String errorText = String.Empty;
                        this.ReadErrorText(result, out errorText);
                        this.logger.Log("_FisPRO", "-!- Error: (" + result.ToString() + ") - " + errorText);
                        return result;
                    }
                }
            }
            catch (Exception exc)
            {
                // An exception in the amount step returns -1 before the text or the tax code is
                // sent.
                this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_AdjustItem(): " + exc.Message);
                return -1;
            }

            try
            {
                // name is appended unchanged after the text prefix.
                command = FiscalPrinterDriver.DiscountTextPrefix + name;
                this.sentCommands.Add(command);
                // Same loop for the text command.
                while (true)
                {
                    Byte[] header = { 1, 1, Convert.ToByte(command.Length / 256), Convert.ToByte(command.Length % 256) };
                    Byte[] packet = this.JoinBytes(header, this.JoinBytes(this.GetBytes(command), this.ComputeChecksum(this.GetBytes(command), command.Length)));
                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + this.ToHex(packet) + ")");

                    result = this.WriteBytes(packet);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + result.ToString() + ")");
                    if (result != 0) { return result; }

                    Byte[] response;
                    result = this.ReadResponse(out response, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). ("
                                                                     + result.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(response) + ")");
                    if (result != 0) { return result; }

                    // Same reply-length rule as the amount step.
                    if (256 * Convert.ToInt32(response[0]) + Convert.ToInt32(response[1]) != 1) { break; }

                    result = Convert.ToInt32(response[2]);
                    if (result == 0x06) { break; }

                    if (result == 0xB0)
                    {
                        result = this.StopSend();
                    }
                    else
                    {
                        String errorText = String.Empty;
                        this.ReadErrorText(result, out errorText);
                        this.logger.Log("_FisPRO", "-!- Error: (" + result.ToString() + ") - " + errorText);
                        return result;
                    }
                }
            }
            catch (Exception exc)
            {
                this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_AdjustItem(): " + exc.Message);
                return -1;
            }

            try
            {
                // vatCode is a char, so exactly one character follows the prefix.
                command = FiscalPrinterDriver.DiscountTaxPrefix + vatCode;
                this.sentCommands.Add(command);
                // Same loop for the tax-code command.
                while (true)
                {
                    Byte[] header = { 1, 1, Convert.ToByte(command.Length / 256), Convert.ToByte(command.Length % 256) };
                    Byte[] packet = this.JoinBytes(header, this.JoinBytes(this.GetBytes(command), this.ComputeChecksum(this.GetBytes(command), command.Length)));
                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + this.ToHex(packet) + ")");

                    result = this.WriteBytes(packet);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + result.ToString() + ")");
                    if (result != 0) { return result; }

                    Byte[] response;
                    result = this.ReadResponse(out response, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). ("
                                                                   + result.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(response) + ")");
                    if (result != 0) { return result; }

                    if (256 * Convert.ToInt32(response[0]) + Convert.ToInt32(response[1]) != 1) { break; }

                    result = Convert.ToInt32(response[2]);
                    if (result == 0x06) { break; }

                    if (result == 0xB0)
                    {
                        result = this.StopSend();
                    }
                    else
                    {
                        String errorText = String.Empty;
                        this.ReadErrorText(result, out errorText);
                        this.logger.Log("_FisPRO", "-!- Error: (" + result.ToString() + ") - " + errorText);
                        return result;
                    }
                }
            }
            catch (Exception exc)
            {
                this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_ReturnItem(): " + exc.Message);
                return -1;
            }

            // Reached only when the amount, text and tax-code commands were all accepted.
            return 0;
        }


        /// <summary>
        /// Sends an adjustment for the whole document as two commands: the amount and then the
        /// text, using the same prefixes as AdjustItem. No tax-code command is sent. Returns 0 when
        /// both commands are accepted, the transport or device code on the first failure, or -1 for
        /// an exception.
        /// </summary>
        private Int32 AdjustDocument(Double amount, String discount)
        {
            Int32 result;
            String command;
            try
            {
                // The amount command is built exactly as in AdjustItem, so 5 gives the prefix
                // followed by "5.00".
                command = FiscalPrinterDriver.DiscountAmountPrefix + amount.ToString("0.00").Replace(',', '.');
                this.sentCommands.Add(command);
                // Same framing and retry loop as the other commands.
                while (true)
                {
                    Byte[] header = { 1, 1, Convert.ToByte(command.Length / 256), Convert.ToByte(command.Length % 256) };
                    Byte[] packet = this.JoinBytes(header, this.JoinBytes(this.GetBytes(command), this.ComputeChecksum(this.GetBytes(command), command.Length)));
                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + this.ToHex(packet) + ")");

                    result = this.WriteBytes(packet);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + result.ToString() + ")");
                    if (result != 0) { return result; }

                    Byte[] response;
                    result = this.ReadResponse(out response, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). ("
                                                                     + result.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(response) + ")");
                    if (result != 0) { return result; }

                    // A reply length other than 1 ends the step as accepted.
                    if (256 * Convert.ToInt32(response[0]) + Convert.ToInt32(response[1]) != 1) { break; }

                    result = Convert.ToInt32(response[2]);
                    if (result == 0x06) { break; }

                    if (result == 0xB0)
                    {
                        result = this.StopSend();
                    }
                    else
                    {
                        String errorText = String.Empty;
                        this.ReadErrorText(result, out errorText);
                        this.logger.Log("_FisPRO", "-!- Error: (" + result.ToString() + ") - " + errorText);
                        return result;
                    }
                }
            }
            catch (Exception exc)
            {
                this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_AdjustDocument(): " + exc.Message);
                return -1;
            }

            try
            {
                // discount is sent here as text, not as a number.
                command = FiscalPrinterDriver.DiscountTextPrefix + discount;
                this.sentCommands.Add(command);
                // Same loop for the text command.
                while (true)
                {
                    Byte[] header = { 1, 1, Convert.ToByte(command.Length / 256), Convert.ToByte(command.Length % 256) };
                    Byte[] packet = this.JoinBytes(header, this.JoinBytes(this.GetBytes(command), this.ComputeChecksum(this.GetBytes(command), command.Length)));
                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + this.ToHex(packet) + ")");

                    result = this.WriteBytes(packet);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + result.ToString() + ")");
                    if (result != 0) { return result; }

                    Byte[] response;
                    result = this.ReadResponse(out response, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). ("
                                                                              + result.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(response) + ")");
                    if (result != 0) { return result; }

                    if (256 * Convert.ToInt32(response[0]) + Convert.ToInt32(response[1]) != 1) { break; }

                    result = Convert.ToInt32(response[2]);
                    if (result == 0x06) { break; }

                    if (result == 0xB0)
                    {
                        result = this.StopSend();
                    }
                    else
                    {
                        String errorText = String.Empty;
                        this.ReadErrorText(result, out errorText);
                        this.logger.Log("_FisPRO", "-!- Error: (" + result.ToString() + ") - " + errorText);
                        return result;
                    }
                }
            }
            catch (Exception exc)
            {
                this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_AdjustDocument(): " + exc.Message);
                return -1;
            }

            // Reached only after both commands were accepted.
            return 0;
        }

        /// <summary>
        /// Sends one text command, "FTEXT%N" followed by text, through the same framed
        /// send-and-check loop. Returns 0 when it is accepted, the transport or device code on
        /// failure, or -1 for a caught exception.
        /// </summary>
        private Int32 PrintText(String text)
        {
            Int32 result;
            // The command is built before the try. For example, text "Hello" gives "FTEXT%NHello",
            // which has 12 characters, so the header's length bytes are 0 and 12.
            String command = "FTEXT%N" + text;
            try
            {
                this.sentCommands.Add(command);
                // Same loop; the text command is recorded once before any resend.
                while (true)
                {
                    Byte[] header = { 1, 1, Convert.ToByte(command.Length / 256), Convert.ToByte(command.Length % 256) };
                    Byte[] packet = this.JoinBytes(header, this.JoinBytes(this.GetBytes(command), this.ComputeChecksum(this.GetBytes(command), command.Length)));
                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + this.ToHex(packet) + ")");

                    result = this.WriteBytes(packet);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + result.ToString() + ")");
                    if (result != 0) { return result; }

                    Byte[] response;
                    result = this.ReadResponse(out response, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + result.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(response) + ")");
                    if (result != 0) { return result; }

                    // A reply length other than 1 counts as acceptance.
                    if (256 * Convert.ToInt32(response[0]) + Convert.ToInt32(response[1]) != 1) { break; }

                    result = Convert.ToInt32(response[2]);
                    if (result == 0x06) { break; }

                    if (result == 0xB0)
                    {
                        result = this.StopSend();
                    }
                    else
                    {
                        String errorText = String.Empty;
                        this.ReadErrorText(result, out errorText);
                        this.logger.Log("_FisPRO", "-!- Error: (" + result.ToString() + ") - " + errorText);
                        return result;
                    }
                }
            }

            catch (Exception exc)
            {
                this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_PrintText(): " + exc.Message);
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Sends the receipt total as one command through the same send-and-check loop. Returns 0
        /// when it is accepted, the first nonzero code otherwise, or -1 for an exception.
        /// </summary>
        private Int32 SaleTotal(Double amount)
        {
            Int32 result;
            // The total is rounded to two decimals and any comma becomes a dot. For example, 25
            // gives "FTOTA25.00" and 99.999 rounds up to "FTOTA100.00".
            String command = "FTOTA" + amount.ToString("0.00").Replace(',', '.');
            try
            {
                this.sentCommands.Add(command);
                // Same loop; a 0xB0 status resends the identical total command.
                while (true)
                {
                    Byte[] header = { 1, 1, Convert.ToByte(command.Length / 256), Convert.ToByte(command.Length % 256) };
                    Byte[] packet = this.JoinBytes(header, this.JoinBytes(this.GetBytes(command), this.ComputeChecksum(this.GetBytes(command), command.Length)));
                    this.logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + this.ToHex(packet) + ")");

                    result = this.WriteBytes(packet);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + result.ToString() + ")");
                    if (result != 0) { return result; }

                    Byte[] response;
                    result = this.ReadResponse(out response, 2);
                    this.logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). ("
                                                               + result.ToString() + ")");
                    this.logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + this.ToHex(response) + ")");
                    if (result != 0) { return result; }

                    // A reply length other than 1 ends the loop as accepted.
                    if (256 * Convert.ToInt32(response[0]) + Convert.ToInt32(response[1]) != 1) { break; }

                    result = Convert.ToInt32(response[2]);
                    if (result == 0x06) { break; }

                    if (result == 0xB0)
                    {
                        result = this.StopSend();
                    }
                    else
                    {
                        String errorText = String.Empty;
                        this.ReadErrorText(result, out errorText);
                        this.logger.Log("_FisPRO", "-!- Error: (" + result.ToString() + ") - " + errorText);
                        return result;
                    }
                }
            }
            catch (Exception exc)
            {
                this.logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_SaleTotal(): " + exc.Message);
                return -1;
            }

            // Reached only when the total command was accepted.
            return 0;
        }
    }
}
