/*
 * Returns the MD5 digest of a file's contents as 32 lowercase hexadecimal characters, reading the
 * file as a stream. A missing or unreadable file makes File.OpenRead throw to the caller.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SharedSources
{
    public class Md5Checker
    {
        public static string GetHash(string pathSrc)
        {
            StringBuilder sb = new StringBuilder();

            using (MD5 md5 = MD5.Create())
            {
                using (FileStream stream = File.OpenRead(pathSrc))
                {
                    foreach (byte b in md5.ComputeHash(stream))
                        sb.Append(b.ToString("x2").ToLower());
                }
            }

            return sb.ToString();
        }
    }
}
