using System;
using System.Globalization;

namespace FiscalPrinter
{
    partial class FiscalPrinterDriver : FiscalDeviceAdapter.IFiscalDevice
    {
        /// <summary>
        /// Asks the device for one numbered header line and returns its text in text. On any
        /// failure text stays empty, and the return value is the write, read or device status code,
        /// or -1 if an exception was raised.
        /// </summary>
        int ReadHeader(int line, out string text)
        {
            // Set before the try so the out parameter holds a defined value on every early exit.
            text = string.Empty;

            int result;
            string command = "FRBON" + line.ToString() + "T";

            byte[] prefix;
            byte[] message;
            byte[] response;

            int length;
            int returnCode;

            try
            {
                // The loop repeats only when the device answers with the single status 0xB0. Every
                // other path leaves it with break, so returnCode is always assigned before the
                // return.
                while (true)
                {
                    // The first two bytes are fixed at 1, 1. The last two give the command length
                    // big-endian from its character count, so FRBON3T gives 0, 7 and a
                    // 300-character command would give 1, 44.
                    prefix = new byte[4] { 1, 1, (byte)(command.Length / 256), (byte)(command.Length % 256) };

                    // The frame is the prefix, then the command bytes from GetBytes, then whatever
                    // ComputeChecksum returns for those bytes and the length. It is rebuilt on
                    // every pass of the loop.
                    message = JoinBytes(prefix, JoinBytes(GetBytes(command), ComputeChecksum(GetBytes(command), command.Length)));
                    logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + ToHex(message) + ")");

                    // A nonzero result from WriteBytes ends the call at once and is handed back
                    // unchanged, without reading a reply.
                    result = WriteBytes(message);

                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + result.ToString() + ")");

                    if (result != 0)
                    {
                        returnCode = result;

                        break;
                    }

                    // The reply is read into response; its first two bytes are a big-endian
                    // payload length, and the payload starts at index 2.
                    result = ReadResponse(out response, 2);

                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + result.ToString() + ")");

                    logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + ToHex(response) + ")");

                    if (result != 0)
                    {
                        returnCode = result;

                        break;
                    }

                    // For example, response bytes 0, 1 give length 1, a lone status byte; bytes 0,
                    // 40 give a 40-byte text payload.
                    length = 256 * (Convert.ToInt32(response[0])) + Convert.ToInt32(response[1]);

                    // A one-byte payload is treated as a status reply rather than as text.
                    if (length == 1)
                    {
                        result = Convert.ToInt32(response[2]);

                        // For 0xB0 the device is told to stop with StopSend and the same command
                        // is sent again. The StopSend result is not checked, so resending
                        // continues for as long as 0xB0 comes back.
                        if (result == 0xB0)
                        {
                            result = StopSend();

                            continue;
                        }

                        // Any status other than 6 is an error: its description from ReadErrorText
                        // is used only for the log, and the raw status is returned.
                        if (result != 6)
                        {
                            string errorText = string.Empty;

                            ReadErrorText(result, out errorText);

                            logger.Log("_FisPRO", "-!- Error: (" + result.ToString() + ") - " + errorText);

                            returnCode = result;

                            break;
                        }
                    }

                    // The payload bytes from offset 2, length bytes long, are turned into the
                    // header text by GetText.
                    text = GetText(SubArray(response, 2, length));

                    returnCode = 0;

                    break;
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as an index past the end of a short reply, is logged and
                // mapped to -1, and text stays empty.
                logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_Header(): " + ex.Message);
                returnCode = -1;
            }

            return returnCode;
        }
        /// <summary>
        /// Reads device information with FRDEVINFO and parses the ';'-separated reply: field 2
        /// gives number, field 9 startDate, field 10 lastDate and field 12 isActive. All outputs
        /// are reset first, and fields parsed before a failure keep their values.
        /// </summary>
        private int GetDeviceInfo(out DateTime lastDate, out DateTime startDate, out bool isActive, out int number)
        {
            lastDate = DateTime.MinValue;
            startDate = DateTime.MinValue;
            isActive = false;
            number = 0;

            int result;
            string command = "FRDEVINFO";

            byte[] prefix;
            byte[] message;
            byte[] response;

            int length;
            int returnCode;
            string text;

            try
            {
                while (true)
                {
                    // Framing is the same as in ReadHeader; FRDEVINFO is 9 characters, so the
                    // prefix is 1, 1, 0, 9.
                    prefix = new byte[4] { 1, 1, (byte)(command.Length / 256), (byte)(command.Length % 256) };

                    message = JoinBytes(prefix, JoinBytes(GetBytes(command), ComputeChecksum(GetBytes(command), command.Length)));
                    logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + ToHex(message) + ")");

                    result = WriteBytes(message);

                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + result.ToString() + ")");

                    if (result != 0)
                    {
                        returnCode = result;

                        break;
                    }

                    result = ReadResponse(out response, 2);

                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + result.ToString() + ")");

                    logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + ToHex(response) + ")");

                    if (result != 0)
                    {
                        returnCode = result;

                        break;
                    }

                    // The same status handling as ReadHeader follows: 0xB0 resends, statuses other
                    // than 6 are returned, and longer replies are parsed.
                    length = 256 * (Convert.ToInt32(response[0])) + Convert.ToInt32(response[1]);

                    if (length == 1)
                    {
                        result = Convert.ToInt32(response[2]);

                        if (result == 0xB0)
                        {
                            result = StopSend();

                            continue;
                        }

                        if (result != 6)
                        {
                            string errorText = string.Empty;

                            ReadErrorText(result, out errorText);

                            logger.Log("_FisPRO", "-!- Error: (" + result.ToString() + ") - " + errorText);

                            returnCode = result;

                            break;
                        }
                    }

                    text = GetText(SubArray(response, 2, length));

                    // Field index 2, the third field, must be an integer; a missing or non-numeric
                    // field throws, and the method returns -1 with the dates still at MinValue.
                    number = int.Parse(text.Split(';')[2]);

                    // lastDate is parsed as yyyyMMdd. A missing or malformed field does not fail
                    // the call but falls back to the current local time.
                    try { lastDate = DateTime.ParseExact(text.Split(';')[10], "yyyyMMdd", CultureInfo.InvariantCulture); } catch { lastDate = DateTime.Now; }
                    // startDate uses the same format but falls back to DateTime.MinValue instead,
                    // unlike lastDate.
                    try { startDate = DateTime.ParseExact(text.Split(';')[9], "yyyyMMdd", CultureInfo.InvariantCulture); } catch { startDate = DateTime.MinValue; }

                    // isActive becomes true only when field 12 parses to exactly 0; any other
                    // integer leaves it false, and a missing or non-numeric field throws and
                    // yields -1.
                    if ((int.Parse(text.Split(';')[12])) == 0)
                        isActive = true;

                    returnCode = 0;

                    break;
                }
            }
            catch (Exception ex)
            {
                logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_DeviceInfo(): " + ex.Message);
                returnCode = -1;
            }

            return returnCode;
        }
        /// <summary>
        /// Queries FRSTAT and maps four newline-separated integer flags to a single state code from
        /// 1 to 5, while also setting the shared isFiscalized field.
        /// </summary>
        private int GetFiscalState(out int state)
        {
            int result;
            string command = "FRSTAT";

            state = 0;
            // Reset before sending, so any failure leaves isFiscalized false for the rest of the
            // driver rather than keeping the value from an earlier call.
            isFiscalized = false;

            byte[] prefix, message, response;

            int length;
            int returnCode;
            string text;
            int mode, documentFlag, fiscalFlag, blockFlag;

            try
            {
                while (true)
                {
                    // FRSTAT is 6 characters, so the prefix is 1, 1, 0, 6.
                    prefix = new byte[4] { 1, 1, (byte)(command.Length / 256), (byte)(command.Length % 256) };

                    message = JoinBytes(prefix, JoinBytes(GetBytes(command), ComputeChecksum(GetBytes(command), command.Length)));
                    logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + ToHex(message) + ")");

                    result = WriteBytes(message);

                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + result.ToString() + ")");

                    if (result != 0)
                    {
                        returnCode = result;

                        break;
                    }

                    result = ReadResponse(out response, 2);

                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + result.ToString() + ")");

                    logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + ToHex(response) + ")");

                    if (result != 0)
                    {
                        returnCode = result;

                        break;
                    }

                    length = 256 * (Convert.ToInt32(response[0])) + Convert.ToInt32(response[1]);

                    if (length == 1)
                    {
                        result = Convert.ToInt32(response[2]);

                        if (result == 0xB0)
                        {
                            result = StopSend();

                            continue;
                        }

                        if (result != 6)
                        {
                            string errorText = string.Empty;

                            ReadErrorText(result, out errorText);

                            logger.Log("_FisPRO", "-!- Error: (" + result.ToString() + ") - " + errorText);

                            returnCode = result;

                            break;
                        }
                    }

                    text = GetText(SubArray(response, 2, length));

                    // The first four newline-separated parts are mode, document flag, fiscal flag
                    // and block flag. Fewer than four parts, or a part that is not an integer,
                    // throws and returns -1 with state left at 0.
                    mode = int.Parse(text.Split('\n')[0]);
                    documentFlag = int.Parse(text.Split('\n')[1]);
                    fiscalFlag = int.Parse(text.Split('\n')[2]);
                    blockFlag = int.Parse(text.Split('\n')[3]);

                    // Only the value 1 counts; the fiscal flag has no effect on the state code
                    // below.
                    if (fiscalFlag == 1)
                        isFiscalized = true;

                    // Flags are checked in priority order: block flag 1 gives 5 regardless of the
                    // rest, then document flag 1 gives 4, and only then does mode decide. For
                    // example, mode 2 with both flags 0 gives 3, while the same mode with block
                    // flag 1 gives 5.
                    if (blockFlag == 1)
                        state = 5;
                    else
                        if (documentFlag == 1)
                            state = 4;
                        else
                            switch (mode)
                            {
                                case 1: state = 2; break;
                                case 2: state = 3; break;
                                // Mode values other than 1 and 2, including 0 and negatives, map
                                // to state 1.
                                default: state = 1; break;
                            }

                    returnCode = 0;

                    break;
                }
            }
            catch (Exception ex)
            {
                logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_FiscalState(): " + ex.Message);
                returnCode = -1;
            }

            return returnCode;
        }
        /// <summary>
        /// Sends FRDPK and returns the whole reply payload as dkp, unparsed; dkp stays empty on any
        /// failure.
        /// </summary>
        private int GetDkp(out string dkp)
        {
            int result;
            string command = "FRDPK";

            dkp = string.Empty;

            byte[] prefix, message, response;

            int length;
            int returnCode;

            try
            {
                while (true)
                {
                    // FRDPK is 5 characters, so the prefix is 1, 1, 0, 5.
                    prefix = new byte[4] { 1, 1, (byte)(command.Length / 256), (byte)(command.Length % 256) };

                    message = JoinBytes(prefix, JoinBytes(GetBytes(command), ComputeChecksum(GetBytes(command), command.Length)));
                    logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + ToHex(message) + ")");

                    result = WriteBytes(message);

                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + result.ToString() + ")");

                    if (result != 0)
                    {
                        returnCode = result;

                        break;
                    }

                    result = ReadResponse(out response, 2);

                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + result.ToString() + ")");

                    logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + ToHex(response) + ")");

                    if (result != 0)
                    {
                        returnCode = result;

                        break;
                    }

                    length = 256 * (Convert.ToInt32(response[0])) + Convert.ToInt32(response[1]);

                    if (length == 1)
                    {
                        result = Convert.ToInt32(response[2]);

                        if (result == 0xB0)
                        {
                            result = StopSend();

                            continue;
                        }

                        if (result != 6)
                        {
                            string errorText = string.Empty;

                            ReadErrorText(result, out errorText);

                            logger.Log("_FisPRO", "-!- Error: (" + result.ToString() + ") - " + errorText);

                            returnCode = result;

                            break;
                        }
                    }

                    // No splitting or trimming is done, so any separators or line endings in the
                    // payload are kept.
                    dkp = GetText(SubArray(response, 2, length));

                    returnCode = 0;

                    break;
                }
            }
            catch (Exception ex)
            {
                logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_GetDKP(): " + ex.Message);

                returnCode = -1;
            }

            return returnCode;
        }
        /// <summary>
        /// Asks for the data of the Z-report with the given number and returns its date. The number
        /// is appended in decimal, so 15 gives FRZDATA15, whose prefix is 1, 1, 0, 9.
        /// </summary>
        private int GetDataZ(int number, out DateTime date)
        {
            int result;
            string command = "FRZDATA" + number.ToString();

            date = DateTime.MinValue;

            byte[] prefix, message, response;

            int length;
            int returnCode;
            string text;

            try
            {
                while (true)
                {
                    prefix = new byte[4] { 1, 1, (byte)(command.Length / 256), (byte)(command.Length % 256) };

                    message = JoinBytes(prefix, JoinBytes(GetBytes(command), ComputeChecksum(GetBytes(command), command.Length)));
                    logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + ToHex(message) + ")");

                    result = WriteBytes(message);

                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + result.ToString() + ")");
                    
                    if (result != 0)
                    {
                        returnCode = result;

                        break;
                    }
                    
                    result = ReadResponse(out response, 2);
                    
                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + result.ToString() + ")");
                    
                    logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + ToHex(response) + ")");

                    if (result != 0)
                    {
                        returnCode = result;

                        break;
                    }

                    // Status replies are handled as in the other queries; only a payload longer
                    // than one byte reaches the date parsing.
                    length = 256 * (Convert.ToInt32(response[0])) + Convert.ToInt32(response[1]);
                    
                    if (length == 1)
                    {
                        result = Convert.ToInt32(response[2]);

                        if (result == 0xB0)
                        {
                            result = StopSend();

                            continue;
                        }

                        if (result != 6)
                        {
                            string errorText = string.Empty;

                            ReadErrorText(result, out errorText);

                            logger.Log("_FisPRO", "-!- Error: (" + result.ToString() + ") - " + errorText);
                            
                            returnCode = result;

                            break;
                        }
                    }

                    text = GetText(SubArray(response, 2, length));

                    // Only the first ';' field is used, and it must be exactly yyyyMMdd. Unlike
                    // GetDeviceInfo there is no fallback, so a bad date throws, date stays
                    // MinValue and the method returns -1.
                    date = DateTime.ParseExact(text.Split(';')[0], "yyyyMMdd", CultureInfo.InvariantCulture);
                    
                    returnCode = 0;

                    break;
                }
            }
            catch (Exception ex)
            {
                logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_GetDataZ(): " + ex.Message);

                returnCode = -1;
            }

            return returnCode;
        }
        /// <summary>
        /// Queries FRPAYINFO followed by the payment type number and returns the first line of the
        /// reply text.
        /// </summary>
        private int GetPaymentInfo(int paymentType, out string info)
        {
            info = string.Empty;

            int result;
            // For example, type 2 gives FRPAYINFO2, ten characters, so the prefix is 1, 1, 0, 10.
            string command = "FRPAYINFO" + paymentType.ToString();

            byte[] prefix, message, response;

            int length;
            int returnCode;
            string text;

            try
            {
                while (true)
                {
                    prefix = new byte[4] { 1, 1, (byte)(command.Length / 256), (byte)(command.Length % 256) };

                    message = JoinBytes(prefix, JoinBytes(GetBytes(command), ComputeChecksum(GetBytes(command), command.Length)));
                    logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + ToHex(message) + ")");

                    result = WriteBytes(message);

                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + result.ToString() + ")");

                    if (result != 0)
                    {
                        returnCode = result;

                        break;
                    }

                    result = ReadResponse(out response, 2);

                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + result.ToString() + ")");

                    logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + ToHex(response) + ")");

                    if (result != 0)
                    {
                        returnCode = result;

                        break;
                    }

                    length = 256 * (Convert.ToInt32(response[0])) + Convert.ToInt32(response[1]);

                    if (length == 1)
                    {
                        result = Convert.ToInt32(response[2]);

                        if (result == 0xB0)
                        {
                            result = StopSend();

                            continue;
                        }

                        if (result != 6)
                        {
                            string errorText = string.Empty;

                            ReadErrorText(result, out errorText);

                            logger.Log("_FisPRO", "-!- Error: (" + result.ToString() + ") - " + errorText);

                            returnCode = result;

                            break;
                        }
                    }

                    text = GetText(SubArray(response, 2, length));

                    // Splitting on '\n' keeps only the text before the first newline. A reply with
                    // no newline is returned whole, and a '\r' just before the newline would
                    // remain at the end.
                    info = text.Split('\n')[0];

                    returnCode = 0;

                    break;
                }
            }
            catch (Exception ex)
            {
                logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_GetPaymentInfo(): " + ex.Message);

                returnCode = -1;
            }

            return returnCode;
        }
        /// <summary>
        /// Sends FRDRAWER and parses the first ten ';'-separated fields of the reply into value1 to
        /// value10 in order; any fields after the tenth are ignored.
        /// </summary>
        private int GetDrawerInfo(out decimal value1, out decimal value2, out decimal value3, out decimal value4, out decimal value5, out decimal value6, out decimal value7, out decimal value8, out decimal value9, out decimal value10)
        {
            value1 = 0;
            value2 = 0;
            value3 = 0;
            value4 = 0;
            value5 = 0;
            value6 = 0;
            value7 = 0;
            value8 = 0;
            value9 = 0;
            value10 = 0;

            int result;
            string command = "FRDRAWER";

            byte[] prefix, message, response;

            int length;
            int returnCode;
            string text;

            try
            {
                while (true)
                {
                    // FRDRAWER is 8 characters, so the prefix is 1, 1, 0, 8.
                    prefix = new byte[4] { 1, 1, (byte)(command.Length / 256), (byte)(command.Length % 256) };

                    message = JoinBytes(prefix, JoinBytes(GetBytes(command), ComputeChecksum(GetBytes(command), command.Length)));
                    logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + ToHex(message) + ")");

                    result = WriteBytes(message);

                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + result.ToString() + ")");

                    if (result != 0)
                    {
                        returnCode = result;

                        break;
                    }

                    result = ReadResponse(out response, 2);

                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + result.ToString() + ")");

                    logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + ToHex(response) + ")");

                    if (result != 0)
                    {
                        returnCode = result;

                        break;
                    }

                    length = 256 * (Convert.ToInt32(response[0])) + Convert.ToInt32(response[1]);

                    if (length == 1)
                    {
                        result = Convert.ToInt32(response[2]);

                        if (result == 0xB0)
                        {
                            result = StopSend();

                            continue;
                        }

                        if (result != 6)
                        {
                            string errorText = string.Empty;

                            ReadErrorText(result, out errorText);

                            logger.Log("_FisPRO", "-!- Error: (" + result.ToString() + ") - " + errorText);

                            returnCode = result;

                            break;
                        }
                    }

                    text = GetText(SubArray(response, 2, length));
                        
                    // Each field is parsed with the invariant culture, so a decimal point is
                    // required: 12.50 gives 12.50, while 12,50 is not read as twelve and a half.
                    // The values are assigned one by one, so if a later field is missing or
                    // malformed the method returns -1 but the earlier outputs keep their parsed
                    // values.
                    value1 = Convert.ToDecimal(text.Split(';')[0], CultureInfo.InvariantCulture);
                    value2 = Convert.ToDecimal(text.Split(';')[1], CultureInfo.InvariantCulture);
                    value3 = Convert.ToDecimal(text.Split(';')[2], CultureInfo.InvariantCulture);
                    value4 = Convert.ToDecimal(text.Split(';')[3], CultureInfo.InvariantCulture);
                    value5 = Convert.ToDecimal(text.Split(';')[4], CultureInfo.InvariantCulture);
                    value6 = Convert.ToDecimal(text.Split(';')[5], CultureInfo.InvariantCulture);
                    value7 = Convert.ToDecimal(text.Split(';')[6], CultureInfo.InvariantCulture);
                    value8 = Convert.ToDecimal(text.Split(';')[7], CultureInfo.InvariantCulture);
                    value9 = Convert.ToDecimal(text.Split(';')[8], CultureInfo.InvariantCulture);
                    value10 = Convert.ToDecimal(text.Split(';')[9], CultureInfo.InvariantCulture);

                    returnCode = 0;

                    break;
                }
            }
            catch (Exception ex)
            {
                logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_GetDrawerInfo(): " + ex.Message);

                returnCode = -1;
            }

            return returnCode;
        }
        /// <summary>
        /// Starts a sales document in two steps: it first sends FTUID with the unique id, then
        /// FTOPEN with the document type. The second command is sent only if the first succeeds,
        /// and 0 is returned only when both do.
        /// </summary>
        private int BeginSale(int documentType, string uniqueId)
        {
            int result;
            string command = string.Empty;

            byte[] prefix, message, response;

            int length;
            int returnCode;

            try
            {
                command = "FTUID" + uniqueId;
                
                // Recorded in sentCommands once, before the first send attempt, so it is listed
                // even if the write fails; resends after 0xB0 do not add it again.
                sentCommands.Add(command);

                while (true)
                {
                    prefix = new byte[4] { 1, 1, (byte)(command.Length / 256), (byte)(command.Length % 256) };

                    message = JoinBytes(prefix, JoinBytes(GetBytes(command), ComputeChecksum(GetBytes(command), command.Length)));
                    logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + ToHex(message) + ")");

                    result = WriteBytes(message);

                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + result.ToString() + ")");

                    // Unlike in the queries, errors return from inside the loop, because a second
                    // try block follows and must not run.
                    if (result != 0)
                    {
                        returnCode = result;

                        return returnCode;
                    }

                    result = ReadResponse(out response, 2);

                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + result.ToString() + ")");

                    logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + ToHex(response) + ")");

                    if (result != 0)
                    {
                        returnCode = result;

                        return returnCode;
                    }

                    length = 256 * (Convert.ToInt32(response[0])) + Convert.ToInt32(response[1]);

                    // Here status 6 leaves the loop, 0xB0 resends after StopSend, and any other
                    // status is returned. A reply longer than one byte also counts as success and
                    // ends the loop without its content being read.
                    if (length == 1)
                    {
                        result = Convert.ToInt32(response[2]);

                        if (result == 6)
                            break;

                        if (result == 0xB0)
                            result = StopSend();

                        else
                        {
                            string errorText = string.Empty;

                            ReadErrorText(result, out errorText);

                            logger.Log("_FisPRO", "-!- Error: (" + result.ToString() + ") - " + errorText);

                            returnCode = result;

                            return returnCode;
                        }
                    }
                    else
                        break;
                }
            }
            catch (Exception ex)
            {
                logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_SaleBegin(): " + ex.Message);

                returnCode = -1;

                return returnCode;
            }

            try
            {
                // The document type is appended in decimal, so 1 gives FTOPEN1.
                command = "FTOPEN" + documentType.ToString();

                // Logged to sentCommands like FTUID, so after a successful call the list ends with
                // both commands in send order.
                sentCommands.Add(command);

                while (true)
                {
                    prefix = new byte[4] { 1, 1, (byte)(command.Length / 256), (byte)(command.Length % 256) };

                    message = JoinBytes(prefix, JoinBytes(GetBytes(command), ComputeChecksum(GetBytes(command), command.Length)));
                    logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + ToHex(message) + ")");

                    result = WriteBytes(message);

                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + result.ToString() + ")");

                    if (result != 0)
                    {
                        returnCode = result;

                        return returnCode;
                    }

                    result = ReadResponse(out response, 2);

                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + result.ToString() + ")");

                    logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + ToHex(response) + ")");

                    if (result != 0)
                    {
                        returnCode = result;

                        return returnCode;
                    }

                    length = 256 * (Convert.ToInt32(response[0])) + Convert.ToInt32(response[1]);

                    if (length == 1)
                    {
                        result = Convert.ToInt32(response[2]);

                        if (result == 6)
                            break;

                        if (result == 0xB0)
                            result = StopSend();

                        else
                        {
                            string errorText = string.Empty;

                            ReadErrorText(result, out errorText);

                            logger.Log("_FisPRO", "-!- Error: (" + result.ToString() + ") - " + errorText);

                            returnCode = result;

                            return returnCode;
                        }
                    }
                    else
                        break;
                }
            }
            catch (Exception ex)
            {
                logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_SaleBegin(): " + ex.Message);

                returnCode = -1;

                return returnCode;
            }

            // Reached only when both loops have ended through break.
            return 0;
        }
        /// <summary>
        /// Builds one FITEMZ item command from the item data, records it in sentCommands and sends
        /// it with the same status handling as BeginSale. The reference is used only for item type
        /// V.
        /// </summary>
        private int AddSaleItem(string name, double price, char vatCode, double quantity, double unitPrice, string unit, string itemType, string reference = "")
        {
            int result;
            string command;

            byte[] prefix, message, response;

            int length;
            int returnCode;

            try
            {
                // Fields are joined with backslashes in a fixed order: price, unit price, name,
                // two empty fields, reference, item type, an empty field, unit, four empty fields,
                // quantity and VAT code, 15 fields in all. For example, Bread, price 2.4, unit
                // price 1.2, unit pcs, quantity 2, type V, reference R1 and VAT code A give
                // FITEMZ2.40\1.20\Bread\\\R1\V\\pcs\\\\\2.000\A.
                command = "FITEMZ";
                // ToString uses the current culture, so a decimal comma is replaced by a point:
                // 12.5 formats as 12,50 under such a culture and is sent as 12.50. Rounding to two
                // places happens here.
                command += price.ToString("0.00").Replace(',', '.') + "\\";
                command += unitPrice.ToString("0.00").Replace(',', '.') + "\\";
                command += name + "\\";
                command += "\\";
                command += "\\";
                // For any item type other than V the reference field is left empty, even when a
                // reference is passed.
                command += (itemType == "V" ? reference : "") + "\\";
                command += itemType + "\\";
                command += "\\";
                command += unit + "\\";
                command += "\\";
                command += "\\";
                command += "\\";
                command += "\\";
                // Quantity keeps three decimals, so 2 is sent as 2.000 and 0.1234 as 0.123, with
                // the same comma-to-point replacement as the prices.
                command += quantity.ToString("0.000").Replace(',', '.') + "\\";
                // The VAT code is the last field and has no trailing backslash.
                command += vatCode.ToString();

                // Added once before sending, as in BeginSale, so a failed send still leaves it in
                // the list.
                sentCommands.Add(command);

                while (true)
                {
                    prefix = new byte[4] { 1, 1, (byte)(command.Length / 256), (byte)(command.Length % 256) };

                    message = JoinBytes(prefix, JoinBytes(GetBytes(command), ComputeChecksum(GetBytes(command), command.Length)));
                    logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + command + "]. (" + ToHex(message) + ")");

                    result = WriteBytes(message);

                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + result.ToString() + ")");

                    if (result != 0)
                    {
                        returnCode = result;

                        return returnCode;
                    }

                    result = ReadResponse(out response, 2);

                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + result.ToString() + ")");

                    logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + ToHex(response) + ")");

                    if (result != 0)
                    {
                        returnCode = result;

                        return returnCode;
                    }

                    // Status handling matches BeginSale: 6 or any multi-byte reply is success,
                    // 0xB0 resends, and other statuses are returned after logging.
                    length = 256 * (Convert.ToInt32(response[0])) + Convert.ToInt32(response[1]);

                    if (length == 1)
                    {
                        result = Convert.ToInt32(response[2]);

                        if (result == 6)
                            break;

                        if (result == 0xB0)
                            result = StopSend();
                        else
                        {
                            string errorText = string.Empty;

                            ReadErrorText(result, out errorText);

                            logger.Log("_FisPRO", "-!- Error: (" + result.ToString() + ") - " + errorText);

                            returnCode = result;

                            return returnCode;
                        }
                    }
                    else
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions while building or sending are logged and turned into -1; if the throw
                // came after sentCommands.Add, the command is already recorded.
                logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_SaleItem(): " + ex.Message);

                returnCode = -1;

                return returnCode;
            }

            return 0;
        }
    }
}
