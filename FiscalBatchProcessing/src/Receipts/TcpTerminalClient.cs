/*
 * Talks to a payment terminal over one TCP connection using ASCII text. Connect resolves the host
 * once and caches its first IPv4 address, then opens a stream with three-second send and receive
 * timeouts. Send writes a string, Receive collects a reply by polling, and Disconnect closes and
 * clears the stream and client. These steps share the connection fields, so Send and Receive need
 * a prior successful Connect, and after Disconnect a new Connect creates a fresh TcpClient.
 * CalculateChecksum gives the XOR of a string's bytes as a char.
 */
using FiscalBatchProcessing;
using FiscalPrinter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.IO.Ports;
using System.Threading;

namespace Receipts
{
    internal partial class TcpTerminalClient : TerminalAdapter.ITerminalOperations
    {
        private const string VendorName = "A3Soft";
        private const int StatusOk = 0;
        private const int StatusError = -1;
        private const int StatusTimeout = -2;
        private Logger logger;
        private TcpClient client = null;
        private NetworkStream stream = null;
        /// <summary>
        /// Kept across Disconnect, so later Connect calls reuse it without resolving the host
        /// argument again.
        /// </summary>
        private IPAddress address = null;
        private int port = 0;
        /// <summary>
        /// True only after the stream has been obtained; cleared by Disconnect and at the start of
        /// Connect.
        /// </summary>
        private bool isConnected = false;

        public TcpTerminalClient(Logger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Failures while connecting report the HResult and message; failures while resolving the
        /// host fall to the outer catch and its Slovak message.
        /// </summary>
        private TerminalResult Connect(string host)
        {
            isConnected = false;
            try
            {
                if (address == null)
                {
                    IPHostEntry hostEntry = Dns.GetHostEntry(host);
                    // Takes the first IPv4 entry; if the host has none, address stays null and the
                    // connect below fails into the inner catch.
                    foreach (IPAddress candidate in hostEntry.AddressList)
                    {
                        if (candidate.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            address = candidate;
                            break;
                        }
                    }
                }

                try
                {
                    // Reused if still present; Disconnect sets it to null so the next Connect
                    // builds a new one.
                    if (client == null)
                    {
                        client = new TcpClient();
                    }
                    
                    client.Connect(address, port);
                    // Three-second limits apply to blocking reads and writes on the stream.
                    client.ReceiveTimeout = 3000;
                    client.SendTimeout = 3000;
                    stream = client.GetStream();
                    
                    isConnected = true;
                }
                catch (Exception ex)
                {
                    return new TerminalResult(eErrorTypes.Exception, ex.HResult.ToString() + " - " + ex.Message);
                }

                return new TerminalResult(eErrorTypes.Ok, "");
            }
            catch (Exception ex)
            {
                return new TerminalResult(eErrorTypes.Exception,  "Zlyhalo otváranie komunikácie s platobným terminálom ! " + ex.Message);
            }
        }

        private TerminalResult Send(string data)
        {
            try {
                // Encoding.ASCII writes one byte per character, turning non-ASCII characters into
                // '?', so data.Length equals the byte count.
                stream.Write(Encoding.ASCII.GetBytes(data), 0, data.Length);
                stream.Flush();
                return new TerminalResult(eErrorTypes.Ok, "");
            } catch (Exception ex) {
                return new TerminalResult(eErrorTypes.Exception,  "Zlyhalo posielanie dát na platobný terminál ! " + ex.Message);
            }
        }

        /// <summary>
        /// Waits up to about 1000 polls of at least 1 ms each for the first byte, then reads
        /// until the line has stayed silent for as long again.
        /// </summary>
        private TerminalResult Receive(out string data)
        {
            data = string.Empty;
            try
            {
                int maxWaits = 1000;
                bool timedOut = false;
                List<byte> buffer = new List<byte>();
                int waits = 0;
                while (!(stream.DataAvailable))
                {
                    Thread.Sleep(1);
                    waits++;
                    if (waits > maxWaits)
                    {
                        timedOut = true;
                        break;
                    }
                }
                if (timedOut)
                {
                    // A silent line is reported as Error, while thrown failures become Exception.
                    return new TerminalResult(eErrorTypes.Error, "Time out.");
                }
                // Reading stops only after the buffer has stayed empty for the same wait period, so
                // a reply arriving in several TCP segments is collected whole.
                while (true)
                {
                    while ((stream.DataAvailable))
                    {
                        // Reads byte by byte only while data is already buffered, so this loop
                        // does not block.
                        buffer.Add((byte)(stream.ReadByte()));
                    }
                    waits = 0;
                    while (!(stream.DataAvailable) && waits <= maxWaits)
                    {
                        Thread.Sleep(1);
                        waits++;
                    }
                    if (!(stream.DataAvailable))
                    {
                        break;
                    }
                }
                // Bytes above 127 decode as '?'.
                data = Encoding.ASCII.GetString(buffer.ToArray());
                return new TerminalResult(eErrorTypes.Ok, "");
            }
            catch (Exception ex)
            {
                return new TerminalResult(eErrorTypes.Exception, "Zlyhalo otváranie komunikácie s platobným terminálom ! " + ex.Message);
            }
        }

        
        /// <summary>
        /// Closes the stream before its client and clears both, leaving the cached address for the
        /// next Connect.
        /// </summary>
        private TerminalResult Disconnect()
        {
            try
            {
                if (stream != null)
                {
                    stream.Close();
                    stream = null;
                }

                if (client != null)
                {
                    client.Close();
                    client = null;
                }

                isConnected = false;
                return new TerminalResult(eErrorTypes.Ok, "");
            }
            catch (Exception ex)
            {
                return new TerminalResult(eErrorTypes.Exception,  "Zlyhalo zatváranie komunikácie s platobným terminálom ! " + ex.Message);
            }
        }

        /// <summary>
        /// XORs every ASCII byte of data; for "AB" that is 0x41 ^ 0x42 = 0x03, returned as char 3,
        /// and an empty string gives char 0.
        /// </summary>
        public char CalculateChecksum(string data)
        {
            byte[] array = Encoding.ASCII.GetBytes(data);
            byte checksum = 0;
            for (int index = 0; index < array.Length; index++)
            {
                checksum ^= array[index];
            }
            return Convert.ToChar(checksum);
        }
    }
}
