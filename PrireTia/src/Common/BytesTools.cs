using System;

namespace PrireTia.Common
{
    /// <summary>Searching and cutting byte arrays.</summary>
    public static class BytesTools
    {
        /// <summary>The first index of pattern in data, or -1.</summary>
        public static int IndexOf(byte[] data, byte[] pattern)
        {
            if (data == null || pattern == null || pattern.Length == 0)
                return -1;

            for (int i = 0; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }

        /// <summary>data without count bytes from start (fewer where the data ends first).</summary>
        public static byte[] RemoveBytes(byte[] data, int start, int count)
        {
            count = Math.Min(count, data.Length - start);
            byte[] result = new byte[data.Length - count];
            Array.Copy(data, 0, result, 0, start);
            Array.Copy(data, start + count, result, start, data.Length - start - count);
            return result;
        }
    }
}
