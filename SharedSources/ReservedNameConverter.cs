/*
 * Replaces a placeholder pattern in a string with a value, adding a space on either side where the
 * neighbouring text lacks one. Patterns are tried in array order, and the first one found decides
 * the result.
 */
using System;

namespace SharedSources
{
    /// <summary>
    /// Выполняет конвертацию зарезервированных значений в строки
    /// </summary>
    public class ReservedNameConverter
    {
        /// <summary>
        /// Each list covers ASCII and full-width percent signs, with and without a space, in both
        /// letter cases.
        /// </summary>
        public static readonly string[] DistNamePatters = new string[] { @"%s", @"% s", @"%S", @"% S", @"％s", @"％ s", @"％S", @"％ S" };
        public static readonly string[] NumPatters = new string[] { @"%n", @"% n", @"%N", @"% N", @"％n", @"％ n", @"％N", @"％ N" };

        /// <summary>
        /// Выполняет конвертацию зарезервированных значений в строки
        /// </summary>
        /// <param name="s">Строка к которой применяется преобразование</param>
        /// <param name="value">Строка, на которую будет заменяться значение</param>
        /// <param name="reservedNamePatterns">Налбор значений, которые можно подставлять</param>
        /// <returns>Преобразованная строка</returns>
        public static string ConvertReservedName(string s, string value, string[] reservedNamePatterns)
        {
            // Null or empty input returns an empty string, never null.
            if (s == null || s.Length == 0) return "";

            foreach (string p in reservedNamePatterns)
            {
                try
                {
                    int posStart = s.IndexOf(p);
                    if (posStart < 0)
                    {
                        continue;
                    }
                    // With value "App", s "%s Setup" gives "App Setup". s "%sSetup" also gives
                    // "App Setup", because the value gets a trailing space.
                    if (s.StartsWith(p))
                    {
                        if (!s.Replace(p, "").StartsWith(" ")) value += " ";
                        return s.Replace(p, value);
                    }
                    if (s.EndsWith(p))
                    {
                        if (!s[posStart-1].Equals(' ')) value = " " + value;
                        return s.Replace(p, value);
                    }
                    if (s.Contains(p))
                    {
                        if (!s[posStart + p.Length].Equals(' ')) value += " ";
                        if (!s[posStart - 1].Equals(' ')) value = " " + value;
                        // The padded value replaces every occurrence of the pattern, with padding
                        // decided by the first occurrence alone.
                        return s.Replace(p, value);
                    }
                }
                catch (Exception e)
                {
                    // An index error is logged and the next pattern is tried.
                    Logger.Error(e);
                }
            }
            return s;
        }
    }
}
