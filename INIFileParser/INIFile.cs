using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace INIFileParser
{
    /// <summary>
    /// Reads an INI file into memory and writes single values back to disk. Sections and keys
    /// match without regard to case, as Windows' own profile calls do.
    /// </summary>
    public class INIFile
    {
        /// <summary>
        /// Each section's name to its keys and values, keys in file order.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> _sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public INIFile(string path)
        {
            string section = null;
            foreach (string rawLine in ReadLines(path, out _))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
                    continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    if (!_sections.ContainsKey(section))
                        _sections[section] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    continue;
                }
                int eq = line.IndexOf('=');
                if (section == null || eq <= 0)
                    continue;
                string key = line.Substring(0, eq).Trim();
                // The first occurrence of a key wins, as with GetPrivateProfileString.
                if (!_sections[section].ContainsKey(key))
                    _sections[section][key] = line.Substring(eq + 1).Trim();
            }
        }

        /// <summary>
        /// null when the section or the key is absent.
        /// </summary>
        public string this[string section, string key]
        {
            get
            {
                if (_sections.TryGetValue(section, out var keys) && keys.TryGetValue(key, out var value))
                    return value;
                return null;
            }
        }

        public bool DoesParameterExist(string section, string key)
        {
            return this[section, key] != null;
        }

        /// <summary>
        /// With key null, the key names of the section in file order. Otherwise the value as one
        /// element, or the default, or an empty array.
        /// </summary>
        public string[] GetPrivateProfileString(string section, string key, string defaultValue, string path)
        {
            INIFile file = new INIFile(path);
            if (key == null)
                return file._sections.TryGetValue(section, out var keys) ? keys.Keys.ToArray() : new string[] { };
            string value = file[section, key] ?? defaultValue;
            return value == null ? new string[] { } : new string[] { value };
        }

        /// <summary>
        /// Creates the file or the section when missing. The rest of the file and its encoding
        /// are kept.
        /// </summary>
        public static void IniWriteValue(string section, string key, string value, string path)
        {
            List<string> lines = ReadLines(path, out Encoding encoding);
            string newLine = key + "=" + value;
            int sectionStart = lines.FindIndex(l => IsSection(l, section));
            if (sectionStart < 0)
            {
                lines.Add("[" + section + "]");
                lines.Add(newLine);
            }
            else
            {
                int insertAt = sectionStart + 1;
                for (int i = sectionStart + 1; i < lines.Count && !lines[i].Trim().StartsWith("["); i++)
                {
                    int eq = lines[i].IndexOf('=');
                    if (eq > 0 && lines[i].Substring(0, eq).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                    {
                        lines[i] = newLine;
                        insertAt = -1;
                        break;
                    }
                    if (lines[i].Trim().Length > 0)
                        insertAt = i + 1;
                }
                if (insertAt >= 0)
                    lines.Insert(insertAt, newLine);
            }
            File.WriteAllText(path, string.Join("\r\n", lines) + "\r\n", encoding);
        }

        static bool IsSection(string line, string section)
        {
            line = line.Trim();
            return line.StartsWith("[") && line.EndsWith("]") && line.Substring(1, line.Length - 2).Trim().Equals(section, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A missing file reads as empty, in UTF-8 without a byte order mark.
        /// </summary>
        static List<string> ReadLines(string path, out Encoding encoding)
        {
            var lines = new List<string>();
            encoding = new UTF8Encoding(false);
            if (!File.Exists(path))
                return lines;
            using (var reader = new StreamReader(path, encoding, true))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                    lines.Add(line);
                encoding = reader.CurrentEncoding;
            }
            return lines;
        }
    }
}
