/*
 * Fingerprints a directory's JSON files with SHA-1 so a later check can tell whether any changed:
 * WriteDirectoryHash stores the fingerprint as dir.checksum in that directory, and
 * CompareDirectoryHash recomputes it and compares the two strings.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace PrireTia
{
    public static class SecureDir
    {
        const string ChecksumFileName = "dir.checksum";

        static SHA1Managed SecHashAlgoritm = new SHA1Managed();
        /// <summary>
        /// Matched against lowercased file names, so the checksum file never feeds its own hash.
        /// </summary>
        public static readonly string[] ExcludeList = new string[]{ ChecksumFileName };

        static string ComputeHash(string input)
        {
            return Convert.ToBase64String(SecHashAlgoritm.ComputeHash(Encoding.UTF8.GetBytes(input)));
        }

        public static void WriteDirectoryHash(string path)
        {
            File.WriteAllText(Path.Combine(path, ChecksumFileName), ComputeDirectoryHash(path));
        }

        public static bool CompareDirectoryHash(string path, bool noErrorOnMissing)
        {
            string fileWithOldHash = Path.Combine(path, ChecksumFileName);
            if (!File.Exists(fileWithOldHash))
            {
                // With no stored checksum the caller's flag decides the result instead of a
                // mismatch.
                return noErrorOnMissing;
            }

            string oldHash = File.ReadAllText(fileWithOldHash);
            string newHash = ComputeDirectoryHash(path);

            return oldHash == newHash;
        }

        public static string ComputeDirectoryHash(string path)
        {
            return ComputeDirectoryHash(path, "*.json", ExcludeList);
        }

        public static string ComputeDirectoryHash(string path, string mask, string[] exludeList)
        {
            StringBuilder sb = new StringBuilder();
            string[] files = Directory.GetFiles(path, mask);

            // Sorting by full path makes the result independent of enumeration order; each kept
            // file adds its lowercased name and the Base64 SHA-1 of its UTF-8 text, and that
            // concatenation is hashed once more.
            var orderedFiles = files.OrderBy(delegate (string name) { return name; });
            string lowFn = string.Empty;
            foreach (var fileName in orderedFiles)
            {
                lowFn = Path.GetFileName(fileName).ToLower();
                if (exludeList == null || !exludeList.Contains(lowFn))
                {
                    sb.Append(lowFn);
                    string contents = File.ReadAllText(fileName);
                    sb.Append(ComputeHash(contents));
                }
            }

            return ComputeHash(sb.ToString());
        }
    }
}
