using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PrireTia.Print
{
    /// <summary>
    /// The printer bytes of a node's printOn/printOff value: [n] is the byte n (decimal), e.g.
    /// [27][104]; any other text, such as the %QR% marker, stays as its windows-1250 bytes.
    /// </summary>
    public static class Html2Printer
    {
        private static readonly Regex ByteCode = new Regex(@"\[(\d{1,3})\]");

        public static byte[] Decode(string value)
        {
            var bytes = new List<byte>();
            int last = 0;
            foreach (Match m in ByteCode.Matches(value))
            {
                bytes.AddRange(PrireTiaPrint.GetDefaultEncoding().GetBytes(value.Substring(last, m.Index - last)));
                bytes.Add(Convert.ToByte(m.Groups[1].Value));
                last = m.Index + m.Length;
            }
            bytes.AddRange(PrireTiaPrint.GetDefaultEncoding().GetBytes(value.Substring(last)));
            return bytes.ToArray();
        }
    }
}
