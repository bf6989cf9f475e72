using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SharedSources
{
    /// <summary>
    /// Класс проверки хэшей.
    /// </summary>
    public class Md5Checker
    {
        /// <summary>
        /// Вернуть md5 хэш файла.
        /// </summary>
        /// <param name="pathSrc">Путь до файла.</param>
        /// <returns>md5 хэш.</returns>
        public static string GetHash(string pathSrc)
        {
            // Returns 32 lowercase hex characters (16 MD5 bytes). A missing or locked file throws
            // to the caller.
            StringBuilder sb = new StringBuilder();
            using (MD5 md5 = MD5.Create())
            {
                using (FileStream stream = File.OpenRead(pathSrc))
                {
                    foreach (Byte b in md5.ComputeHash(stream))
                        sb.Append(b.ToString("x2").ToLower());
                }
            }

            return sb.ToString();
        }

      
    }
}
