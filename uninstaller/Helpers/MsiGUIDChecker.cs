using System;
using Microsoft.Win32;
using SharedSources;

namespace uninstaller.Helpers
{
    public class MsiGUIDChecker
    {
        public static string Reverse(string s)
        {
            char[] charArray = s.ToCharArray();

            Array.Reverse(charArray);

            return new string(charArray);
        }

        /// <summary>
        /// Swaps each adjacent pair, e.g. "2345" gives "3254". Odd-length input throws
        /// FormatException.
        /// </summary>
        static string SwapPairs(string src)
        {
            if (src.Length%2 == 0)
            {
                string res = "";
                for (int i = 0; i < src.Length - 1; i += 2)
                {
                    res += src[i + 1];
                    res += src[i];
                }

                return res;
            }

            throw new FormatException("Not even count of characters");
        }

        /// <summary>
        /// Braces are stripped and the five dash groups joined without dashes: the first three
        /// reversed, the last two pair-swapped. E.g. 12345678-ABCD-EF01-2345-6789ABCDEF01 gives
        /// 87654321DCBA10FE32547698BADCFE10. Letter case is kept, and anything but five groups
        /// throws.
        /// </summary>
        static string ObfuscateGuidLikeMicrosoft(string source)
        {
            var guid = source.Replace("{", "").Replace("}", "").Trim();
            var guidParts = guid.Split('-');
            if (guidParts.Length == 5)
            {
                guidParts[0] = Reverse(guidParts[0]);
                guidParts[1] = Reverse(guidParts[1]);
                guidParts[2] = Reverse(guidParts[2]);
                guidParts[3] = SwapPairs(guidParts[3]);
                guidParts[4] = SwapPairs(guidParts[4]);
                return guidParts[0] + guidParts[1] + guidParts[2] + guidParts[3] + guidParts[4];
            }

            throw new FormatException("Invalid Guid");
        }

        public static bool IsModuleInstalled(string Guid)
        {
            try
            {
                Logger.Log("IsModuleInstalled:" + Guid, Logger.LogMessageLevel.Info);
                bool res = false;
                string obfuscatedGuid = ObfuscateGuidLikeMicrosoft(Guid);
                Logger.Log("obfuscatedGuid=" + obfuscatedGuid, Logger.LogMessageLevel.Info);
                using (RegistryKey products = Registry.ClassesRoot.OpenSubKey(@"Installer\Products", false))
                {
                    // OpenSubKey returns null for an unregistered product, so Close throws and the
                    // catch returns false. res ends true only when the key opened.
                    RegistryKey t = products.OpenSubKey(obfuscatedGuid);
                    res = true;
                    t.Close();
                }

                return res;
            }
            catch (Exception exe)
            {
                // Every failure, including a malformed GUID or a missing Products key, reports the
                // module as not installed.
                Logger.Log("Exception: " + exe.Message, Logger.LogMessageLevel.Info);
                return false;
            }
        }
    }
}
