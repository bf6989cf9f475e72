/*
 * Static helpers for the installer that each work on their own: they format byte counts with
 * localized unit labels, find the free space on the drive that holds a path, copy a folder tree,
 * capitalize a string's first character and write a flag file to the temp folder. The helpers
 * share no state.
 */
using SharedSources;
using System;
using System.IO;
using System.Text;

namespace EvreRix.Helpers.FileSystem
{
    public class FilesDirectoryHelper
    {
        /// <summary>
        /// Divides by 1024 until the value drops below 1024 or the last label is reached. For
        /// example, 1536 becomes 1.5 with the kilobyte label, and values beyond the terabyte range
        /// stay in terabytes. A negative value never enters the loop and keeps the byte label.
        /// </summary>
        public static string GetSizeString(long value)
        {
            string[] suffix = { Localizer.Properties.Strings.LabelByte, Localizer.Properties.Strings.LabelKbyte, Localizer.Properties.Strings.LabelMbyte, Localizer.Properties.Strings.LabelGbyte, Localizer.Properties.Strings.LabelTbyte }; // Longs run out around EB
            double readable = value;
            int i = 0;
            while (readable >= 1024 && i < suffix.Length - 1)
            {
                i++;
                readable /= 1024;
            }

            // The value is rounded to two decimals and the format drops trailing zeros, so 2048
            // prints as 2 with the kilobyte label.
            return String.Format("{0:0.##} {1}", Math.Round(readable, 2), suffix[i]);
        }

        /// <summary>
        /// FileInfo resolves a relative path against the current directory, and the root of that
        /// path (such as C:\) is then matched to a drive. The path itself does not need to exist.
        /// </summary>
        public static long GetFreeSpaceByPath(string path)
        {
            FileInfo fileInfo = new FileInfo(path);
            string root = Path.GetPathRoot(fileInfo.FullName);
            return GetFreeSpace(root);
        }

        /// <summary>
        /// Returns -1 when no ready drive has this name.
        /// </summary>
        private static long GetFreeSpace(string driveName)
        {
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                // Drive names end with a separator, as path roots do. Both sides are lowercased,
                // so a root that differs only in case still matches.
                if (drive.IsReady && drive.Name.ToLower().Equals(driveName.ToLower()))
                {
                    return drive.TotalFreeSpace;
                }
            }
            return -1;
        }

        public static void CopyFilesRecursively(string source, string target)
        {
            DirectoryInfo sourceFolder = new DirectoryInfo(source);
            DirectoryInfo destinationFolder = new DirectoryInfo(target);
            // A DirectoryInfo caches its Exists value, so a new instance is made after Create;
            // otherwise the check below would not see the new folder.
            if (!destinationFolder.Exists)
            {
                destinationFolder.Create();
                destinationFolder = new DirectoryInfo(target);
            }
            // A missing source copies nothing and gives no error.
            if (sourceFolder.Exists && destinationFolder.Exists)
                CopyFilesRecursively(sourceFolder, destinationFolder);
        }

        /// <summary>
        /// Works depth-first. Each subfolder is created under target (with no error if it already
        /// exists) and filled before the files at this level are copied. Files with the same name
        /// are overwritten.
        /// </summary>
        private static void CopyFilesRecursively(DirectoryInfo source, DirectoryInfo target)
        {
            foreach (DirectoryInfo dir in source.GetDirectories())
                CopyFilesRecursively(dir, target.CreateSubdirectory(dir.Name));
            foreach (FileInfo file in source.GetFiles())
                file.CopyTo(Path.Combine(target.FullName, file.Name), true);
        }

        /// <summary>
        /// Null or empty input returns an empty string. Otherwise only the first character changes,
        /// so "abc" becomes "Abc".
        /// </summary>
        public static string FirstLetterToUpper(string s)
        {
            if (string.IsNullOrEmpty(s))
                return string.Empty;

            char[] a = s.ToCharArray();
            a[0] = char.ToUpper(a[0]);
            return new string(a);
        }

        /// <summary>
        /// Replaces any existing flag file with the message. A failure is logged and not rethrown.
        /// </summary>
        public static void SaveUsageStatsFlag(string message)
        {
            try
            {
                string filename = Path.GetTempPath() + "\\" + PublicConstants.INSTALLATOR_USAGE_STATS_FLAG_TEMP_FILE;
                File.WriteAllText(filename, message, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
