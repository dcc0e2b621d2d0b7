/*
 * Drives a fiscal printer over a byte protocol. Private routines set the device clock, request a
 * copy and fetch the text of the last receipt, and public methods open the different document
 * kinds and close the session. Each private routine builds a frame from four header bytes
 * {1,1,0,length}, the command name's bytes and a checksum from ComputeChecksum. It writes the
 * frame with WriteBytes and reads the reply with ReadResponse. A reply starts with a two-byte
 * big-endian length, and a one-byte body is a status: 6 counts as success, 176 leads to StopSend
 * and a resend, and any other value is returned as an error. The begin methods record
 * documentNumber, receiptType, isWaiting and documentGuid before any device call, then mostly open
 * a document through BeginSale and print lines through PrintRecMessage. Results are int codes: 0
 * on success, the failing step's code, or -1/-2 when an exception is caught.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace FiscalPrinter
{
    partial class FiscalPrinterDriver : FiscalDeviceAdapter.IFiscalDevice
    {
        /// <summary>
        /// An array of eight string slots, each null until something assigns it.
        /// </summary>
        private string[] FXInst = new string[8];

        /// <summary>
        /// Every new instance starts with 10 here, and the constructor leaves it unchanged.
        /// </summary>
        private int FXKamPos = 10;

        /// <summary>
        /// Sized for 21 entries, indexes 0 to 20, all null at construction.
        /// </summary>
        private string[] FXR1_Num = new string[21];

        #region Konstruktor a Destruktor tried

        /// <summary>
        /// Every method logs through logger, even inside its catch blocks, so log must not be null.
        /// </summary>
        public FiscalPrinterDriver(Logger log) : base()
        {
            // A null logger makes the first logging call throw. When that call sits inside a catch
            // block, the exception leaves the method instead of being turned into -1 or -2.
            logger = log;
            yq = false;
        }

        /// <summary>
        /// The body is empty, but declaring a finalizer still makes the runtime queue every
        /// instance for finalization before its memory is reclaimed.
        /// </summary>
        ~FiscalPrinterDriver() { }

        #endregion Konstruktor a Destruktor tried

        #region Prace s Faxtra

        //-------------------_FiskalPRO_SetDateTime----------------------------------
        private int _FiskalPRO_SetDateTime(DateTime dT)
        {
            // Shared by all six blocks below. The method reaches its final return 0 only after
            // every block has left its loop through break.
            int retVal;

            // Den
            try
            {
                while (true)
                {
                    // Day of month as two digits, so the 7th sends FSRTCD07. All six prefixes are
                    // six characters and all six values two digits, so every block sends an
                    // eight-character name and cmd_pre[3] is 8 each time.
                    string macroname = "FSRTCD" + dT.ToString("dd");
                    // The header is rebuilt on each pass of the loop. Bytes 0 to 2 stay fixed, and
                    // byte 3 receives the name length, which has to fit in one byte.
                    byte[] cmd_pre = { 0x01, 0x01, 0x00, 0x00 };

                    cmd_pre[3] = (byte)macroname.Length;

                    // Frame layout is header, then the name's bytes, then the checksum that
                    // ComputeChecksum derives from those same bytes and the name's character
                    // count.
                    byte[] writeOut = JoinBytes(cmd_pre, JoinBytes(GetBytes(macroname), ComputeChecksum(GetBytes(macroname), macroname.Length)));

                    logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + macroname + "]. (" + ToHex(writeOut) + ")");
                    // A nonzero write result is returned at once, so no read is attempted for a
                    // command that was not sent.
                    retVal = WriteBytes(writeOut);
                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + retVal.ToString() + ")");

                    // Dead-End !
                    if (retVal != 0) { return retVal; }

                    byte[] readIn;
                    // The second argument is 2 here and in the copy request; only the last-receipt
                    // request passes 3.
                    retVal = ReadResponse(out readIn, 2);

                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + retVal.ToString() + ")");
                    logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + ToHex(readIn) + ")");

                    // Dead-End !
                    if (retVal != 0) { return retVal; }

                    // Uspesne
                    if ((Convert.ToInt32(readIn[0]) * 256 + Convert.ToInt32(readIn[1])) == 1)
                    {
                        // A length of 1 means the body is one status byte at index 2. A reply
                        // claiming length 1 but holding fewer than three bytes throws here, and
                        // the block returns -1. Any other length skips the status check entirely,
                        // and the loop ends as if the command had succeeded.
                        retVal = Convert.ToInt32(readIn[2]);
                        // Status 6 is the only value treated as success; every other status either
                        // triggers a resend or ends the method.
                        if (retVal != 6)
                        {
                            // Busy
                            if (retVal == 176)
                            {
                                // On 176 the pending send is stopped and the same frame is rebuilt
                                // and sent again. StopSend's result is not checked because the
                                // next pass overwrites retVal, and the loop repeats for as long as
                                // the device keeps answering 176.
                                retVal = StopSend();
                                continue;
                            }

                            // Iny kod Erroru
                            string msg = string.Empty;
                            // The text is looked up only for the log line. The caller receives the
                            // numeric status.
                            ReadErrorText(retVal, out msg);
                            logger.Log("_FisPRO", "-!- Error: (" + retVal.ToString() + ") - " + msg);

                            return retVal;
                        }
                    }

                    // Leaving the loop moves on to the month block. The day is not resent later,
                    // even if a following block fails.
                    break;
                }
            }
            catch (Exception Ex)
            {
                // An exception here ends the whole method with -1 before any other field is sent.
                // In the later blocks the same -1 leaves the already acknowledged fields as they
                // were set.
                logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_SetDateTime(): " + Ex.Message);
                // Neocakavana chyba
                return -1;
            }

            // Mesiac
            try
            {
                while (true)
                {
                    // Uppercase MM is the two-digit month, so March sends FSRTCM03. Lowercase mm,
                    // used in the minute block, would send minutes instead.
                    string macroname = "FSRTCM" + dT.ToString("MM");
                    byte[] cmd_pre = { 0x01, 0x01, 0x00, 0x00 };

                    cmd_pre[3] = (byte)macroname.Length;

                    byte[] writeOut = JoinBytes(cmd_pre, JoinBytes(GetBytes(macroname), ComputeChecksum(GetBytes(macroname), macroname.Length)));

                    logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + macroname + "]. (" + ToHex(writeOut) + ")");
                    // Same write-then-read order as the day block; a nonzero write code returns
                    // before the month is read back.
                    retVal = WriteBytes(writeOut);
                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + retVal.ToString() + ")");

                    // Dead-End !
                    if (retVal != 0) { return retVal; }

                    byte[] readIn;
                    retVal = ReadResponse(out readIn, 2);

                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + retVal.ToString() + ")");
                    logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + ToHex(readIn) + ")");

                    // Dead-End !
                    if (retVal != 0) { return retVal; }

                    // Uspesne
                    if ((Convert.ToInt32(readIn[0]) * 256 + Convert.ToInt32(readIn[1])) == 1)
                    {
                        retVal = Convert.ToInt32(readIn[2]);
                        if (retVal != 6)
                        {
                            // Busy
                            if (retVal == 176)
                            {
                                retVal = StopSend();
                                continue;
                            }

                            // Iny kod Erroru
                            string msg = string.Empty;
                            ReadErrorText(retVal, out msg);
                            logger.Log("_FisPRO", "-!- Error: (" + retVal.ToString() + ") - " + msg);

                            return retVal;
                        }
                    }

                    break;
                }
            }
            catch (Exception Ex)
            {
                // A failure here leaves the day already acknowledged by the device, while month,
                // year and time are never sent.
                logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_SetDateTime(): " + Ex.Message);
                // Neocakavana chyba
                return -1;
            }

            // Rok
            try
            {
                while (true)
                {
                    // yy keeps only the last two digits of the year, so years a century apart
                    // produce the same command.
                    string macroname = "FSRTCY" + dT.ToString("yy");
                    byte[] cmd_pre = { 0x01, 0x01, 0x00, 0x00 };

                    cmd_pre[3] = (byte)macroname.Length;

                    byte[] writeOut = JoinBytes(cmd_pre, JoinBytes(GetBytes(macroname), ComputeChecksum(GetBytes(macroname), macroname.Length)));

                    logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + macroname + "]. (" + ToHex(writeOut) + ")");
                    retVal = WriteBytes(writeOut);
                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + retVal.ToString() + ")");

                    // Dead-End !
                    if (retVal != 0) { return retVal; }

                    byte[] readIn;
                    retVal = ReadResponse(out readIn, 2);

                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + retVal.ToString() + ")");
                    logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + ToHex(readIn) + ")");

                    // Dead-End !
                    if (retVal != 0) { return retVal; }

                    // Uspesne
                    if ((Convert.ToInt32(readIn[0]) * 256 + Convert.ToInt32(readIn[1])) == 1)
                    {
                        retVal = Convert.ToInt32(readIn[2]);
                        if (retVal != 6)
                        {
                            // Busy
                            if (retVal == 176)
                            {
                                retVal = StopSend();
                                continue;
                            }

                            // Iny kod Erroru
                            string msg = string.Empty;
                            ReadErrorText(retVal, out msg);
                            logger.Log("_FisPRO", "-!- Error: (" + retVal.ToString() + ") - " + msg);

                            return retVal;
                        }
                    }

                    break;
                }
            }
            catch (Exception Ex)
            {
                // Reached with day and month already acknowledged; the method returns -1 without
                // sending the year again.
                logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_SetDateTime(): " + Ex.Message);
                // Neocakavana chyba
                return -1;
            }

            // Hour
            try
            {
                while (true)
                {
                    // HH is the 24-hour clock, 00 to 23. Hour 14 sends FSRTCH14, whereas hh would
                    // give FSRTCH02.
                    string macroname = "FSRTCH" + dT.ToString("HH");
                    byte[] cmd_pre = { 0x01, 0x01, 0x00, 0x00 };

                    cmd_pre[3] = (byte)macroname.Length;

                    byte[] writeOut = JoinBytes(cmd_pre, JoinBytes(GetBytes(macroname), ComputeChecksum(GetBytes(macroname), macroname.Length)));

                    logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + macroname + "]. (" + ToHex(writeOut) + ")");
                    retVal = WriteBytes(writeOut);
                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + retVal.ToString() + ")");

                    // Dead-End !
                    if (retVal != 0) { return retVal; }

                    byte[] readIn;
                    retVal = ReadResponse(out readIn, 2);

                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + retVal.ToString() + ")");
                    logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + ToHex(readIn) + ")");

                    // Dead-End !
                    if (retVal != 0) { return retVal; }

                    // Uspesne
                    if ((Convert.ToInt32(readIn[0]) * 256 + Convert.ToInt32(readIn[1])) == 1)
                    {
                        retVal = Convert.ToInt32(readIn[2]);
                        if (retVal != 6)
                        {
                            // Busy
                            if (retVal == 176)
                            {
                                retVal = StopSend();
                                continue;
                            }

                            // Iny kod Erroru
                            string msg = string.Empty;
                            ReadErrorText(retVal, out msg);
                            logger.Log("_FisPRO", "-!- Error: (" + retVal.ToString() + ") - " + msg);

                            return retVal;
                        }
                    }

                    break;
                }
            }
            catch (Exception Ex)
            {
                // Day, month and year are already acknowledged when this block fails.
                logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_SetDateTime(): " + Ex.Message);
                // Neocakavana chyba
                return -1;
            }


            // Minute
            try
            {
                while (true)
                {
                    // The minute command ends in I, distinct from FSRTCM, which sets the month.
                    // Lowercase mm gives minutes 00 to 59.
                    string macroname = "FSRTCI" + dT.ToString("mm");
                    byte[] cmd_pre = { 0x01, 0x01, 0x00, 0x00 };

                    cmd_pre[3] = (byte)macroname.Length;

                    byte[] writeOut = JoinBytes(cmd_pre, JoinBytes(GetBytes(macroname), ComputeChecksum(GetBytes(macroname), macroname.Length)));

                    logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + macroname + "]. (" + ToHex(writeOut) + ")");
                    retVal = WriteBytes(writeOut);
                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + retVal.ToString() + ")");

                    // Dead-End !
                    if (retVal != 0) { return retVal; }

                    byte[] readIn;
                    retVal = ReadResponse(out readIn, 2);

                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + retVal.ToString() + ")");
                    logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + ToHex(readIn) + ")");

                    // Dead-End !
                    if (retVal != 0) { return retVal; }

                    // Uspesne
                    if ((Convert.ToInt32(readIn[0]) * 256 + Convert.ToInt32(readIn[1])) == 1)
                    {
                        retVal = Convert.ToInt32(readIn[2]);
                        if (retVal != 6)
                        {
                            // Busy
                            if (retVal == 176)
                            {
                                retVal = StopSend();
                                continue;
                            }

                            // Iny kod Erroru
                            string msg = string.Empty;
                            ReadErrorText(retVal, out msg);
                            logger.Log("_FisPRO", "-!- Error: (" + retVal.ToString() + ") - " + msg);

                            return retVal;
                        }
                    }

                    break;
                }
            }
            catch (Exception Ex)
            {
                logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_SetDateTime(): " + Ex.Message);
                // Neocakavana chyba
                return -1;
            }


            // Second
            try
            {
                while (true)
                {
                    // Seconds come from the same dT as the earlier fields; nothing is re-read from
                    // the system clock between the six commands.
                    string macroname = "FSRTCS" + dT.ToString("ss");
                    byte[] cmd_pre = { 0x01, 0x01, 0x00, 0x00 };

                    cmd_pre[3] = (byte)macroname.Length;

                    byte[] writeOut = JoinBytes(cmd_pre, JoinBytes(GetBytes(macroname), ComputeChecksum(GetBytes(macroname), macroname.Length)));

                    logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + macroname + "]. (" + ToHex(writeOut) + ")");
                    retVal = WriteBytes(writeOut);
                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + retVal.ToString() + ")");

                    // Dead-End !
                    if (retVal != 0) { return retVal; }

                    byte[] readIn;
                    retVal = ReadResponse(out readIn, 2);

                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + retVal.ToString() + ")");
                    logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + ToHex(readIn) + ")");

                    // Dead-End !
                    if (retVal != 0) { return retVal; }

                    // Uspesne
                    if ((Convert.ToInt32(readIn[0]) * 256 + Convert.ToInt32(readIn[1])) == 1)
                    {
                        retVal = Convert.ToInt32(readIn[2]);
                        if (retVal != 6)
                        {
                            // Busy
                            if (retVal == 176)
                            {
                                retVal = StopSend();
                                continue;
                            }

                            // Iny kod Erroru
                            string msg = string.Empty;
                            ReadErrorText(retVal, out msg);
                            logger.Log("_FisPRO", "-!- Error: (" + retVal.ToString() + ") - " + msg);

                            return retVal;
                        }
                    }

                    break;
                }
            }
            catch (Exception Ex)
            {
                // A failure in this last block still returns -1, even though the first five fields
                // were acknowledged.
                logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_SetDateTime(): " + Ex.Message);
                // Neocakavana chyba
                return -1;
            }


            // Every block ended either on status 6 or on a reply whose length was not 1.
            return 0;
        }


        //-------------------_FiskalPRO_PrintCopy----------------------------------
        private int _FiskalPRO_PrintCopy()
        {
            // Sends FDCOPY and passes the reply payload to ToHex. Returns 0 on success,
            // the device or transport code on failure, and -1 on an exception.
            int retVal;

            // Six characters, so cmd_pre[3] becomes 6.
            string macroname = "FDCOPY";

            try
            {
                // Declared outside the loop so that the reply from the final pass is still
                // available after break for the GetText call.
                byte[] readIn;
                int dataLength;

                while (true)
                {
                    byte[] cmd_pre = { 0x01, 0x01, 0x00, 0x00 };

                    cmd_pre[3] = (byte)macroname.Length;

                    byte[] writeOut = JoinBytes(cmd_pre, JoinBytes(GetBytes(macroname), ComputeChecksum(GetBytes(macroname), macroname.Length)));

                    // Command to execute Copia - Daily Report
                    logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + macroname + "]. (" + ToHex(writeOut) + ")");
                    retVal = WriteBytes(writeOut);
                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + retVal.ToString() + ")");

                    // Dead-End !
                    if (retVal != 0) { return retVal; }

                    // ReadResponse receives 2 here, the same value the clock commands use.
                    retVal = ReadResponse(out readIn, 2);

                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + retVal.ToString() + ")");
                    logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + ToHex(readIn) + ")");

                    // Dead-End !
                    if (retVal != 0) { return retVal; }


                    // Big-endian body length. Bytes 0x00 0x01 give 1, a status reply, and bytes
                    // 0x01 0x2C give 300, a data reply.
                    dataLength = Convert.ToInt32(readIn[0]) * 256 + Convert.ToInt32(readIn[1]);

                    // Uspesne
                    if (dataLength == 1)
                    {
                        // Status byte read only for one-byte bodies; 6 lets the loop end normally.
                        retVal = Convert.ToInt32(readIn[2]);
                        if (retVal != 6)
                        {
                            // Busy
                            if (retVal == 176)
                            {
                                // Busy answer: the send is stopped and FDCOPY is framed and sent
                                // again, with no limit on the number of passes.
                                retVal = StopSend();
                                continue;
                            }

                            // Iny kod Erroru
                            string msg = string.Empty;
                            ReadErrorText(retVal, out msg);
                            logger.Log("_FisPRO", "-!- Error: (" + retVal.ToString() + ") - " + msg);

                            return retVal;
                        }
                    }

                    // Any length other than 1 leaves the loop without a status check and is taken
                    // as the copy data.
                    break;
                }

                // Print Copia
                GetText(SubArray(readIn, 2, dataLength));

                // Before this return, GetText receives dataLength bytes starting after the two
                // length bytes; with a status reply of 6 that is just the status byte. Its return
                // value does not affect the result, which is 0 whenever the loop broke.
                return 0;
            }
            catch (Exception Ex)
            {
                // -1 also covers a reply too short for readIn[0], readIn[1] or readIn[2].
                logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_PrintCopy(): " + Ex.Message);
                // Neocakavana chyba
                return -1;
            }
        }


        //-------------------_FiskalPRO_GetLastReceipt----------------------------------
        private int _FiskalPRO_GetLastReceipt(out string outTxt)
        {
            // Set first, so the out parameter holds an empty string on every early return,
            // including device codes and -1.
            outTxt = string.Empty;

            int retVal;

            // Eight characters, so cmd_pre[3] becomes 8.
            string macroname = "FTGETPRN";

            try
            {
                byte[] readIn;
                int dataLenght;

                while (true)
                {
                    byte[] cmd_pre = { 0x01, 0x01, 0x00, 0x00 };

                    cmd_pre[3] = (byte)macroname.Length;

                    byte[] writeOut = JoinBytes(cmd_pre, JoinBytes(GetBytes(macroname), ComputeChecksum(GetBytes(macroname), macroname.Length)));

                    // Odosli prikaz
                    logger.Log("_FisPRO", "--> Odoslaný príkaz do zariadenia [" + macroname + "]. (" + ToHex(writeOut) + ")");
                    retVal = WriteBytes(writeOut);
                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Write(). (" + retVal.ToString() + ")");

                    // Dead-End !
                    if (retVal != 0) { return retVal; }

                    // Waits 200 ms between the write and the read. This is the only routine here
                    // that pauses before reading.
                    Thread.Sleep(200);

                    // Passes 3 where the clock and copy commands pass 2.
                    retVal = ReadResponse(out readIn, 3);

                    logger.Log("_FisPRO", "<-- Návratová hodnota príkazu Communication_Read(). (" + retVal.ToString() + ")");
                    logger.Log("_FisPRO", "<<< Prijatá odpoveď zo zariadenia. (" + ToHex(readIn) + ")");

                    // Dead-End !
                    if (retVal != 0) { return retVal; }

                    // Big-endian body length: 0x01 0x2C gives 300, and 0x00 0x01 marks a one-byte
                    // status reply.
                    dataLenght = Convert.ToInt32(readIn[0]) * 256 + Convert.ToInt32(readIn[1]);

                    // Uspesne
                    if (dataLenght == 1)
                    {
                        retVal = Convert.ToInt32(readIn[2]);
                        if (retVal != 6)
                        {
                            // Busy
                            if (retVal == 176)
                            {
                                // Busy: the request is stopped and resent, including the 200 ms
                                // pause, until a non-176 answer arrives.
                                retVal = StopSend();
                                continue;
                            }

                            // Iny kod Erroru
                            string msg = string.Empty;
                            ReadErrorText(retVal, out msg);
                            logger.Log("_FisPRO", "-!- Error: (" + retVal.ToString() + ") - " + msg);

                            return retVal;
                        }
                    }

                    break;
                }

                // Compares the header length with the reply size minus the two length bytes and
                // one further byte. A 300-byte body is therefore expected in a 303-byte reply.
                logger.Log("_FisPRO", "Dĺžka v hlavičke: " + dataLenght.ToString() + ", dĺžka dát: " + (readIn.Length - 2 - 1).ToString() + ".");

                // Kontrola dlzky prijatych dat
                if (dataLenght != (readIn.Length - 2 - 1))
                {
                    // The mismatch is only logged. The method still extracts dataLenght bytes and
                    // returns 0.
                    logger.Log("_FisPRO", "Chyba _FiskalPRO_GetLastReceipt(): Prijatá nesprávna dĺžka dát v odpovedi !");
                }

                // Takes dataLenght bytes starting at index 2, right after the length bytes, and
                // decodes them with GetText.
                outTxt = GetText(SubArray(readIn, 2, dataLenght));

                // Upraveni textu
                outTxt = outTxt.Replace("#\n", "\n");
                // Runs after the '#' step, so a '#' directly before a line break is already gone.
                // Every remaining LF then becomes the platform newline.
                outTxt = outTxt.Replace("\n", Environment.NewLine);
                outTxt = outTxt.Replace("%H", "");        // Tucny text
                // Has to run before the plain %W replacement. Swapped, that replacement would
                // strip the marker and leave only its following space, losing the indent.
                outTxt = outTxt.Replace("%W ", "           ");     // Zacatok modreho textu
                outTxt = outTxt.Replace("%W", "");        // Riadok modreho textu
                // %H, %W, %N and %G markers are removed without leaving any character in their
                // place.
                outTxt = outTxt.Replace("%N", "");        // Koniec Textu
                outTxt = outTxt.Replace("%G", "");        // Doplnujuca vetva
                // Runs after the LF conversion, so the line break it inserts is already in
                // platform form and is not converted a second time.
                outTxt = outTxt.Replace("\x1B" + "b5;", Environment.NewLine);


                // Returned even when the length check above logged a mismatch.
                return 0;
            }
            catch (Exception Ex)
            {
                logger.Log("_FisPRO", "Neočakávaná chyba _FiskalPRO_GetLastReceipt(): " + Ex.Message);
                // Neocakavana chyba
                return -1;
            }
        }

        #endregion Prace s Faxtra

        #region IFiscalPrinterMethods

        //-------------------BeginCashIn----------------------------------
        // Vklad
        public int BeginCashIn(string cislo_dokladu)
        {
            try
            {
                // The caller's number is logged in full, ahead of any device call.
                logger.Log("BeginCashIn(\"" + cislo_dokladu + "\")", TerminalMode.Extended, AppName);
                // documentNumber, isWaiting and receiptType are set before the device is contacted, so they keep these values
                // even when BeginSale fails. Across the begin methods receiptType gets 0 for non-fiscal, 1
                // sale, 2 return, 3 invoice, 4 cash-in and 5 cash-out.
                documentNumber = cislo_dokladu;
                isWaiting = false;

                // Restart Vkladu/Vyberu
                receiptType = 4;

                #region Priprava GUID
                // A new GUID for every document, stored as its 36-character hyphenated string and
                // passed to BeginSale together with type 20.
                Guid guid = Guid.NewGuid();
                documentGuid = guid.ToString();
                #endregion Priprava GUID

                // Otvor fiskalny doklad Vkladny
                logger.Log(string.Format("Start _FiskalPRO_SaleBegin({0}, {1}).", 20, documentGuid), TerminalMode.Extended, AppName);
                // If BeginSale returns nonzero, its code goes back unchanged after the text is
                // logged, and no message lines are printed.
                int retVal = BeginSale(20, documentGuid);
                if (retVal != 0)
                {
                    string msg = string.Empty;
                    ReadErrorText(retVal, out msg);
                    logger.Log(string.Format("Error _FiskalPRO_SaleBegin({0}, {1}): " + retVal + " - " + msg + ".", 20, documentGuid), TerminalMode.LegacyExtended, AppName);

                    return retVal;
                }

                // Zatlac interne cislo dokladu
                int _type = 2;
                string _text = "Interné číslo dokladu: " + cislo_dokladu;
                // Runs only after BeginSale returned 0, so the line goes into the document just
                // opened. Type 2 carries the caller's number appended to a fixed label.
                retVal = PrintRecMessage(_type, _text);
                if (retVal != 0)
                {
                    string msg = string.Empty;
                    ReadErrorText(retVal, out msg);
                    logger.Log(string.Format("Error PrintRecMessage({0}, {1}): " + retVal + " - " + msg + ".", _type, _text), TerminalMode.LegacyExtended, AppName);

                    return retVal;
                }

                _type = 1;
                _text = string.Empty;
                // A type 1 message with empty text follows the number line. A failure here returns
                // its code with the document already open and the number line sent.
                retVal = PrintRecMessage(_type, _text);
                if (retVal != 0)
                {
                    string msg = string.Empty;
                    ReadErrorText(retVal, out msg);
                    logger.Log(string.Format("Error PrintRecMessage({0}, {1}): " + retVal + " - " + msg + ".", _type, _text), TerminalMode.LegacyExtended, AppName);

                    return retVal;
                }


                // The document is open with both message lines sent.
                return 0;
            }
            catch (Exception Ex)
            {
                logger.Log("Exception BeginCashIn(): " + Ex.Message, TerminalMode.Custom, AppName);
                // Exceptions in the public begin and display methods give -2, while the private
                // routines and Close give -1.
                return -2;
            }
        }

        //-------------------BeginCashOut----------------------------------
        // Vyber
        public int BeginCashOut(string cislo_dokladu)
        {
            // Cash-out follows the same steps as cash-in, with document type 21 and receiptType 5.
            try
            {
                logger.Log("BeginCashOut(\"" + cislo_dokladu + "\")", TerminalMode.Extended, AppName);
                documentNumber = cislo_dokladu;
                isWaiting = false;

                // Restart Vkladu/Vyberu
                receiptType = 5;

                #region Priprava GUID
                Guid guid = Guid.NewGuid();
                // The previous documentGuid is replaced even when BeginSale then fails.
                documentGuid = guid.ToString();
                #endregion Priprava GUID

                // Otvor fiskalny doklad Vyberovy
                logger.Log(string.Format("Start _FiskalPRO_SaleBegin({0}, {1}).", 21, documentGuid), TerminalMode.Extended, AppName);
                // A nonzero result stops the method before either message line is sent.
                int retVal = BeginSale(21, documentGuid);
                if (retVal != 0)
                {
                    string msg = string.Empty;
                    ReadErrorText(retVal, out msg);
                    logger.Log(string.Format("Error _FiskalPRO_SaleBegin({0}, {1}): " + retVal + " - " + msg + ".", 21, documentGuid), TerminalMode.LegacyExtended, AppName);

                    return retVal;
                }


                // Zatlac interne cislo dokladu
                int _type = 2;
                string _text = "Interné číslo dokladu: " + cislo_dokladu;
                // Same fixed label and caller number as in cash-in, sent as type 2.
                retVal = PrintRecMessage(_type, _text);
                if (retVal != 0)
                {
                    string msg = string.Empty;
                    ReadErrorText(retVal, out msg);
                    logger.Log(string.Format("Error PrintRecMessage({0}, {1}): " + retVal + " - " + msg + ".", _type, _text), TerminalMode.LegacyExtended, AppName);

                    return retVal;
                }

                _type = 1;
                _text = string.Empty;
                // Empty type 1 line; its failure code is returned with the cash-out document
                // already open.
                retVal = PrintRecMessage(_type, _text);
                if (retVal != 0)
                {
                    string msg = string.Empty;
                    ReadErrorText(retVal, out msg);
                    logger.Log(string.Format("Error PrintRecMessage({0}, {1}): " + retVal + " - " + msg + ".", _type, _text), TerminalMode.LegacyExtended, AppName);

                    return retVal;
                }


                // Both lines were accepted.
                return 0;
            }
            catch (Exception Ex)
            {
                logger.Log("Exception BeginCashOut(): " + Ex.Message, TerminalMode.Custom, AppName);
                // -2 on any exception, the same as cash-in.
                return -2;
            }
        }

        //-------------------BeginNonFiscal----------------------------------
        // Nefiskalny
        public int BeginNonFiscal()
        {
            // Non-fiscal opens type 30 under a new GUID and prints no document number. documentNumber and isWaiting
            // are left as they were.
            try
            {
                logger.Log("BeginNonFiscal()", TerminalMode.Extended, AppName);
                // Set before BeginSale, so receiptType stays 0 even if opening fails.
                receiptType = 0;
                #region Priprava GUID
                Guid guid = Guid.NewGuid();
                documentGuid = guid.ToString();
                #endregion Priprava GUID

                // Otvor fiskalny doklad Nefiskalny
                logger.Log(string.Format("Start _FiskalPRO_SaleBegin({0}, {1}).", 30, documentGuid), TerminalMode.Extended, AppName);

                // Type 30. On success the method returns 0 at once, with no message lines sent.
                int retVal = BeginSale(30, documentGuid);
                if (retVal != 0)
                {
                    string msg = string.Empty;
                    ReadErrorText(retVal, out msg);
                    logger.Log(string.Format("Error _FiskalPRO_SaleBegin({0}, {1}): " + retVal + " - " + msg + ".", 30, documentGuid), TerminalMode.LegacyExtended, AppName);

                    return retVal;
                }

                return 0;
            }
            catch (Exception Ex)
            {
                logger.Log("Exception BeginNonFiscal(): " + Ex.Message, TerminalMode.Custom, AppName);
                // -2 on exception, as in the other begin methods.
                return -2;
            }
        }

        //-------------------BeginReturn----------------------------------
        // Vratka
        public int BeginReturn(string receiptId)
        {
            try
            {
                logger.Log("BeginReturn(\"" + receiptId + "\")", TerminalMode.Extended, AppName);
                // The receipt id becomes documentNumber and is also the number printed below.
                documentNumber = receiptId;
                receiptType = 2;
                isWaiting = false;

                #region Priprava GUID
                Guid guid = Guid.NewGuid();
                // A new GUID for the return document, replacing the previous one before BeginSale
                // is called.
                documentGuid = guid.ToString();
                #endregion Priprava GUID

                #region Dvojnasobny doklad

                // Otvor dvojnasobny fiskalny doklad
                if (receiptType == 2)
                {
                    // receiptType was set to 2 just above, so this block always runs.
                    logger.Log(string.Format("Start _FiskalPRO_SaleBegin({0}, {1}).", 2, documentGuid), TerminalMode.Extended, AppName);

                    // Here BeginSale gets type 2 and receiptType is also 2. For cash-in, cash-out
                    // and non-fiscal the two codes differ: 20 against 4, 21 against 5 and 30
                    // against 0.
                    int retVal = BeginSale(2, documentGuid);
                    if (retVal != 0)
                    {
                        string msg = string.Empty;
                        ReadErrorText(retVal, out msg);
                        logger.Log(string.Format("Error _FiskalPRO_SaleBegin({0}, {1}): " + retVal + " - " + msg + ".", 2, documentGuid), TerminalMode.LegacyExtended, AppName);

                        return retVal;
                    }

                    // Zatlac interne cislo dokladu
                    int _type = 2;
                    string _text = "Interné číslo dokladu: " + receiptId;
                    // Sent only after the return document opened successfully.
                    retVal = PrintRecMessage(_type, _text);
                    if (retVal != 0)
                    {
                        string msg = string.Empty;
                        ReadErrorText(retVal, out msg);
                        logger.Log(string.Format("Error PrintRecMessage({0}, {1}): " + retVal + " - " + msg + ".", _type, _text), TerminalMode.LegacyExtended, AppName);

                        return retVal;
                    }

                    _type = 1;
                    _text = string.Empty;
                    // Empty type 1 line, the last step before success.
                    retVal = PrintRecMessage(_type, _text);
                    if (retVal != 0)
                    {
                        string msg = string.Empty;
                        ReadErrorText(retVal, out msg);
                        logger.Log(string.Format("Error PrintRecMessage({0}, {1}): " + retVal + " - " + msg + ".", _type, _text), TerminalMode.LegacyExtended, AppName);

                        return retVal;
                    }
                }
                #endregion Dvojnasobny doklad


                // The return document is open with both lines sent.
                return 0;
            }
            catch (Exception Ex)
            {
                logger.Log("Exception BeginReturn(): " + Ex.Message, TerminalMode.Custom, AppName);
                // -2 on exception.
                return -2;
            }
        }

        //-------------------BeginSaleReceipt----------------------------------
        // Doklad
        public int BeginSaleReceipt(string receiptId)
        {
            try
            {
                logger.Log("BeginSaleReceipt(\"" + receiptId + "\")", TerminalMode.Extended, AppName);
                // documentNumber is written before the device call, so it keeps the new id even if
                // opening fails.
                documentNumber = receiptId;
                receiptType = 1;     // 1-Jednoduchy, 2-Dvojnasobny, 3-Proforma
                isWaiting = false;

                #region Priprava GUID
                Guid guid = Guid.NewGuid();
                // A fresh GUID for each sale receipt.
                documentGuid = guid.ToString();
                #endregion Priprava GUID

                #region Jednoduchy doklad

                // Otvor jednoduchy fiskalny doklad
                if (receiptType == 1)
                {
                    // receiptType was set to 1 just above, so this block always runs.
                    logger.Log(string.Format("Start _FiskalPRO_SaleBegin({0}, {1}).", 0, documentGuid), TerminalMode.Extended, AppName);

                    // Opens with BeginSale type 0, while receiptType is set to 1.
                    int retVal = BeginSale(0, documentGuid);
                    if (retVal != 0)
                    {
                        string msg = string.Empty;
                        ReadErrorText(retVal, out msg);
                        logger.Log(string.Format("Error _FiskalPRO_SaleBegin({0}, {1}): " + retVal + " - " + msg + ".", 0, documentGuid), TerminalMode.LegacyExtended, AppName);

                        return retVal;
                    }

                    // Zatlac interne cislo dokladu
                    int _type = 2;
                    string _text = "Interné číslo dokladu: " + receiptId;
                    // The number line is sent only after the sale document opened.
                    retVal = PrintRecMessage(_type, _text);
                    if (retVal != 0)
                    {
                        string msg = string.Empty;
                        ReadErrorText(retVal, out msg);
                        logger.Log(string.Format("Error PrintRecMessage({0}, {1}): " + retVal + " - " + msg + ".", _type, _text), TerminalMode.LegacyExtended, AppName);

                        return retVal;
                    }

                    _type = 1;
                    _text = string.Empty;
                    // The trailing empty line; its failure code is returned with the number line
                    // already printed.
                    retVal = PrintRecMessage(_type, _text);
                    if (retVal != 0)
                    {
                        string msg = string.Empty;
                        ReadErrorText(retVal, out msg);
                        logger.Log(string.Format("Error PrintRecMessage({0}, {1}): " + retVal + " - " + msg + ".", _type, _text), TerminalMode.LegacyExtended, AppName);

                        return retVal;
                    }
                }
                #endregion Jednoduchy doklad


                // The sale document is open with both lines sent.
                return 0;
            }
            catch (Exception Ex)
            {
                logger.Log("Exception BeginSaleReceipt(): " + Ex.Message, TerminalMode.Custom, AppName);
                // -2 on exception.
                return -2;
            }
        }

        //-------------------BeginSimpleInvoice----------------------------------
        // Proforma faktura
        public int BeginSimpleInvoice(string receiptId)
        {
            // Unlike the other begin methods, this one calls no BeginSale and makes no new GUID,
            // so documentGuid keeps the value from the previous document. Only the two message lines are
            // sent.
            try
            {
                logger.Log("BeginSimpleInvoice(\"" + receiptId + "\")", TerminalMode.Extended, AppName);
                // Updated before any device call, as in the other begin methods.
                documentNumber = receiptId;
                isWaiting = false;
                receiptType = 3;
                int retVal;

                // Zatlac interne cislo dokladu
                int _type = 2;
                string _text = "Interné číslo dokladu: " + receiptId;
                // This number line is the first device call here; a nonzero code is returned with
                // receiptType already 3.
                retVal = PrintRecMessage(_type, _text);
                if (retVal != 0)
                {
                    string msg = string.Empty;
                    ReadErrorText(retVal, out msg);
                    logger.Log(string.Format("Error PrintRecMessage({0}, {1}): " + retVal + " - " + msg + ".", _type, _text), TerminalMode.LegacyExtended, AppName);

                    return retVal;
                }

                _type = 1;
                _text = string.Empty;
                // Empty type 1 line after the number line.
                retVal = PrintRecMessage(_type, _text);
                if (retVal != 0)
                {
                    string msg = string.Empty;
                    ReadErrorText(retVal, out msg);
                    logger.Log(string.Format("Error PrintRecMessage({0}, {1}): " + retVal + " - " + msg + ".", _type, _text), TerminalMode.LegacyExtended, AppName);

                    return retVal;
                }


                // Both lines were accepted.
                return 0;
            }
            catch (Exception Ex)
            {
                logger.Log("Exception BeginSimpleInvoice(): " + Ex.Message, TerminalMode.Custom, AppName);
                // -2 on exception.
                return -2;
            }
        }

        //-------------------ClearDisplay----------------------------------
        // Cisti Display
        public int ClearDisplay(int displayId)
        {
            try
            {
                // No device command is sent. After two log lines the method reports 0 for any
                // displayId.
                logger.Log("ClearDisplay(" + displayId.ToString() + ")", TerminalMode.Extended, AppName);
                logger.Log("Error ClearDisplay(" + displayId.ToString() + "): NotImplemented !", TerminalMode.Extended, AppName);
                return 0;
            }
            catch (Exception Ex)
            {
                // Only logging can throw here, and that exception would arise inside this catch as
                // well.
                logger.Log("Exception ClearDisplay(): " + Ex.Message, TerminalMode.Custom, AppName);
                return -2;
            }
        }

        //-------------------Close----------------------------------
        public int Close()
        {
            try
            {
                logger.Log("Close()", TerminalMode.Extended, AppName);

                X = string.Empty;

                logger.Log("Start _FiskalPRO_Close()", TerminalMode.Extended, AppName);
                // EndSession's nonzero code goes back to the caller after its text is logged.
                int retVal = EndSession();
                if (retVal != 0)
                {
                    string msg = string.Empty;
                    ReadErrorText(retVal, out msg);
                    logger.Log("Error _FiskalPRO_Close(): " + retVal + " - " + msg + ".", TerminalMode.LegacyExtended, AppName);

                    return retVal;
                }

                // The session ended without error.
                return 0;
            }
            catch (Exception Ex)
            {
                logger.Log("Exception Close(): " + Ex.Message, TerminalMode.Custom, AppName);
                // -1 on exception, unlike the -2 of the begin and display methods.
                return -1;
            }
        }

        //-------------------DisplayTextAt----------------------------------
        public int DisplayTextAt(int displayId, int row, string text)
        {
            try
            {
                // Logs the display, row and text but sends none of them to the device, and returns
                // 0 for any input.
                logger.Log("DisplayTextAt(" + displayId.ToString() + ", " + row.ToString() + ", \"" + text + "\")", TerminalMode.Extended, AppName);
                logger.Log("Error DisplayTextAt(" + displayId.ToString() + "): NotImplemented !", TerminalMode.Extended, AppName);

                return 0;
            }
            catch (Exception Ex)
            {
                logger.Log("Exception DisplayTextAt(): " + Ex.Message, TerminalMode.Custom, AppName);
                return -2;
            }
        }

        //-------------------ReceiptRoundingCash----------------------------------
        // Zaokruhlenie dokladu
        public int ReceiptRoundingCash(int cashReveived, int other, string text)
        {
            try
            {
                // Only logs its three arguments and returns 0; nothing is sent to the device.
                logger.Log("ReceiptRoundingCash(" + cashReveived.ToString() + ", " + other.ToString() + ", \"" + text + "\")", TerminalMode.Extended, AppName);

                return 0;
            }
            catch (Exception Ex)
            {
                logger.Log("Exception ReceiptRoundingCash()): " + Ex.Message, TerminalMode.Custom, AppName);
                // -2 on exception, like the other public methods here except Close.
                return -2;
            }
        }
        #endregion IFiscalPrinterMethods
    }
}
