using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;

namespace PrireTiaAPI.Common
{
    /// <summary>
    /// Reads the current time from an NTP server over UDP.
    /// </summary>
    public static class NetworkTime
    {
        /// <summary>Application settings naming another time server and its UDP port (a run points them at 127.0.0.1).</summary>
        public const string TIME_SERVER_SETTING = "PrireTiaAPI.TimeServer";
        public const string TIME_SERVER_PORT_SETTING = "PrireTiaAPI.TimeServerPort";

        public static DateTime GetNetworkTime()
        {
            return GetNetworkTime(ConfigurationSettings.AppSettings[TIME_SERVER_SETTING] ?? "pool.ntp.org");
        }

        public static DateTime GetNetworkTime(string ntpServer)
        {
            try
            {
                // NTP message size (RFC 2030)
                var ntpData = new byte[48];

                //Setting the Leap Indicator, Version Number and Mode values
                ntpData[0] = 0x1B; //LI = 0 (no warning), VN = 3 (IPv4 only), Mode = 3 (Client Mode)

                // Only the first resolved address is tried; the socket is IPv4, so an IPv6-only
                // first address fails.
                var addresses = Dns.GetHostEntry(ntpServer).AddressList;

                //The UDP port number assigned to NTP is 123
                var ipEndPoint = new IPEndPoint(addresses[0], Convert.ToInt32(ConfigurationSettings.AppSettings[TIME_SERVER_PORT_SETTING] ?? "123"));

                //NTP uses UDP
                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.Connect(ipEndPoint);

                    //Stops code hang if NTP is blocked
                    socket.ReceiveTimeout = 3000;

                    socket.Send(ntpData);
                    socket.Receive(ntpData);
                    socket.Close();
                }

                //Offset to get to the "Transmit Timestamp" field (time at which the reply
                //departed the server for the client, in 64-bit timestamp format."
                const byte serverReplyTime = 40;

                //Get the seconds part
                ulong intPart = BitConverter.ToUInt32(ntpData, serverReplyTime);

                //Get the seconds fraction
                ulong fractPart = BitConverter.ToUInt32(ntpData, serverReplyTime + 4);

                //Convert From big-endian to little-endian
                intPart = SwapEndianness(intPart);
                // Both halves are stored big-endian in the packet and must be swapped before use.
                fractPart = SwapEndianness(fractPart);

                // Fraction is scaled from 2^32 units to milliseconds, e.g. 0x80000000 gives 500.
                var milliseconds = (intPart * 1000) + (fractPart * 1000) / 0x100000000L;

                //**UTC** time
                var networkDateTime = (new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddMilliseconds((long)milliseconds);

                // Returned in local time; callers comparing against UTC must convert back.
                return networkDateTime.ToLocalTime();
            }
            catch (Exception)
            {
                // Any failure, including a receive timeout, yields DateTime.MinValue rather than
                // an exception.
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Reverses the byte order of the low 32 bits, e.g. 0x11223344 becomes 0x44332211.
        /// </summary>
        private static uint SwapEndianness(ulong x)
        {
            return (uint)(((x & 0x000000ff) << 24) +
                           ((x & 0x0000ff00) << 8) +
                           ((x & 0x00ff0000) >> 8) +
                           ((x & 0xff000000) >> 24));
        }
    }
}
