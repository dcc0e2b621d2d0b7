/*
 * Drives a fiscal printer by sending framed text commands and turning sale and invoice steps into
 * short command sequences. Each step method builds its command strings, sends them one at a time
 * through SendFiscalCommand and returns the first nonzero status it gets. Any exception inside a
 * step is logged and becomes -1. SendFiscalCommand records the command in sentCommands, frames it
 * with a header and checksum, writes it, reads the reply and reads its one-byte status, resending
 * on some codes.
 */
using System;
using System.Threading;

namespace FiscalPrinter
{
    internal partial class FiscalPrinterDriver : FiscalDeviceAdapter.IFiscalDevice
    {
        /// <summary>
        /// Uses a 2-unit read timeout, does not wait for printing, and discards the reply bytes.
        /// </summary>
        private int SendFiscalCommand(string command)
        {
            byte[] response;
            int length;
            return SendFiscalCommand(command, 2, false, out response, out length);
        }

        /// <summary>
        /// Returns 0 on success, including any reply longer than one byte, which is passed back in
        /// response with its two-byte length prefix still in front.
        /// </summary>
        private int SendFiscalCommand(string command, byte readTimeout, bool waitForPrint, out byte[] response, out int length)
        {
            int result;
            response = null;
            length = 0;
            // Recorded once per call, even when the loop resends the packet.
            sentCommands.Add(command);
            while (true)
            {
                // Two 1 bytes, then the command length high byte first; a 300-character command
                // gives 1, 1, 1, 44. Convert.ToByte throws for commands of 65536 characters or
                // more.
                byte[] header = new byte[4] { 1, 1, Convert.ToByte(command.Length / 256), Convert.ToByte(command.Length % 256) };
                // The checksum covers only the command bytes, not the header.
                byte[] packet = JoinBytes(header, JoinBytes(GetBytes(command), ComputeChecksum(GetBytes(command), command.Length)));
                logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + ToHex(packet) + ")");
                result = WriteBytes(packet);
                logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + result + ")");
                if (result != 0)
                {
                    return result;
                }
                result = ReadResponse(out response, readTimeout);
                logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + result + ")");
                logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + ToHex(response) + ")");
                if (result != 0)
                {
                    return result;
                }
                // The first two reply bytes give the payload length, high byte first; bytes 0 and
                // 1 give 1.
                length = 256 * Convert.ToInt32(response[0]) + Convert.ToInt32(response[1]);
                // A longer payload is treated as data and counts as success without checking a
                // status.
                if (length != 1)
                {
                    return 0;
                }
                // A one-byte payload is a status code.
                result = Convert.ToInt32(response[2]);
                if (result == 6)
                {
                    return 0;
                }
                // With waitForPrint, status 17 also counts as success.
                if (waitForPrint && result == 17)
                {
                    return 0;
                }
                // With waitForPrint, status 16 resends the same packet after 500 ms, for as long
                // as 16 keeps coming back.
                if (waitForPrint && result == 16)
                {
                    Thread.Sleep(500);
                    continue;
                }
                // Status 176 calls StopSend and then resends the command; StopSend's result is
                // overwritten by the next write.
                if (result != 176) break;
                result = StopSend();
            }
            // Any other status is looked up as text, logged and returned unchanged.
            string status = string.Empty;
            ReadErrorText(result, out status);
            logger.Log("_FisPRO", "-!- Error: (" + result + ") - " + status);
            return result;
        }

        private int SalePayment(int paymentIndex, double price, double amount, double change, string paymentName)
        {
            int result;
            try
            {
                // A null or empty name falls back to paymentNames[paymentIndex]; an index outside
                // that collection throws and the method returns -1.
                if (string.IsNullOrEmpty(paymentName))
                {
                    paymentName = paymentNames[paymentIndex];
                }
                result = SendFiscalCommand("FPAYR" + paymentName);
                if (result != 0) return result;
                result = SendFiscalCommand("FPAYI" + paymentIndex);
                if (result != 0) return result;
                // The amount is fixed to two decimals and any comma becomes a dot, so 12.5 is sent
                // as "12.50" under either decimal-separator culture.
                result = SendFiscalCommand("FPAYA" + amount.ToString("0.00").Replace(',', '.'));
                if (result != 0) return result;
            }
            catch (Exception ex)
            {
                logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_SalePayment(): " + ex.Message);
                return -1;
            }
            return 0;
        }

        private int GetLastDocumentNumber(out int documentNumber)
        {
            int result;
            documentNumber = 0;
            byte[] response;
            int length;
            string info;
            try
            {
                result = SendFiscalCommand("FTDOCFISINFO", 2, false, out response, out length);
                if (result != 0) return result;
                // Skips the two length bytes and decodes the payload as newline-separated lines.
                info = GetText(SubArray(response, 2, length));
                // The first line is the document number. The second line is parsed only as a
                // check, so a non-numeric second line makes the method return -1.
                documentNumber = int.Parse(info.Split('\n')[0]);
                int.Parse(info.Split('\n')[1]);
                result = 0;
            }
            catch (Exception ex)
            {
                logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_FisInfo(): " + ex.Message);
                result = -1;
            }
            return result;
        }

        private int GetDocumentInfo(out long documentNumber, out string documentId, out string documentTime)
        {
            int result;
            documentNumber = 0;
            documentId = string.Empty;
            documentTime = string.Empty;
            byte[] response;
            int length;
            string info;
            try
            {
                result = SendFiscalCommand("FTDOCINFO", 2, false, out response, out length);
                if (result != 0) return result;
                info = GetText(SubArray(response, 2, length));
                documentNumber = Convert.ToInt64(info.Split('\n')[3]);
                documentId = Convert.ToString(info.Split('\n')[4]);
                documentTime = Convert.ToString(info.Split('\n')[5]);
                result = 0;
            }
            catch (Exception ex)
            {
                logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_FisInfo(): " + ex.Message);
                result = -1;
            }
            return result;
        }

        private int EndSale()
        {
            int result;
            byte[] response;
            int length;
            try
            {
                // The longer timeout and waitForPrint mean status 16 keeps the loop waiting and
                // status 17 counts as closed.
                result = SendFiscalCommand("FTCLOSE", 5, true, out response, out length);
            }
            catch (Exception ex)
            {
                logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_SaleEnd(): " + ex.Message);
                result = -1;
            }
            return result;
        }

        private int BeginInvoice(string uid, string referenceNumber)
        {
            int result;
            try
            {
                // UID, reference number and open are sent in that order, and the sequence stops at
                // the first failure, so a failed FTUID never opens a document.
                result = SendFiscalCommand("FTUID" + uid);
                if (result != 0) return result;
                result = SendFiscalCommand("FTREFNR" + referenceNumber);
                if (result != 0) return result;
                // Sends the literal command "FTOPEN10".
                result = SendFiscalCommand("FTOPEN" + 10.ToString());
                if (result != 0) return result;
            }
            catch (Exception ex)
            {
                logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_InvoiceBegin(): " + ex.Message);
                return -1;
            }
            return 0;
        }

        private int InvoiceItem(double amount, string text, char vatCode)
        {
            int result;
            try
            {
                // Amount, text and VAT code go out as three separate commands; if a later one
                // fails, the earlier ones have already reached the device.
                result = SendFiscalCommand("FITEMA" + amount.ToString("0.00").Replace(',', '.'));
                if (result != 0) return result;
                result = SendFiscalCommand("FITEMT" + text);
                if (result != 0) return result;
                result = SendFiscalCommand("FITEMV" + vatCode.ToString());
                if (result != 0) return result;
            }
            catch (Exception ex)
            {
                logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_InvoiceItem(): " + ex.Message);
                return -1;
            }
            return 0;
        }

        private int InvoiceTotal(double total)
        {
            int result;
            // The total uses the same two-decimal, dot-separated format as item and payment
            // amounts.
            string command = "FTOTA" + total.ToString("0.00").Replace(',', '.');
            try
            {
                result = SendFiscalCommand(command);
            }
            catch (Exception ex)
            {
                logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_InvoiceTotal(): " + ex.Message);
                result = -1;
            }
            return result;
        }

        /// <summary>
        /// Sends the same three payment commands as SalePayment, but uses paymentName exactly as
        /// given with no fallback to the stored names.
        /// </summary>
        private int InvoicePayment(string paymentName, double amount, int paymentIndex, int reserved)
        {
            int result;
            try
            {
                result = SendFiscalCommand("FPAYR" + paymentName);
                if (result != 0) return result;
                result = SendFiscalCommand("FPAYI" + paymentIndex.ToString());
                if (result != 0) return result;
                result = SendFiscalCommand("FPAYA" + amount.ToString("0.00").Replace(',', '.'));
                if (result != 0) return result;
            }
            catch (Exception ex)
            {
                logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_InvoicePayment(): " + ex.Message);
                return -1;
            }
            return 0;
        }
    }
}
