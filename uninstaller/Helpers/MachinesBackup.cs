/*
 * Copies the CustomSchemas and Schemas\Fixtures subtrees of a machines folder into MachinesTemp
 * under the temp folder, leaving copies outside the machines folder. The machines folder is the
 * parent of the path passed in. Any previous MachinesTemp is deleted first, so the backup holds
 * only this run's files. Each subtree is copied only when it exists. Any error ends the backup and
 * is logged, not rethrown.
 */
using System;
using System.IO;

namespace uninstaller.Helpers
{
    public class MachinesBackup
    {
        public static readonly string MACHINES_MODULE_VERSION = "17.0.12.ga.0";
        /// <summary>
        /// Ends with a separator, e.g. %TEMP%\MachinesTemp\, so subfolder names are appended
        /// directly.
        /// </summary>
        static readonly string MACHINES_TMP_PATH = Path.GetTempPath() + "MachinesTemp"+Path.DirectorySeparatorChar;
        static readonly string MACHINES_CUSTOM_SCHEMAS_FOLDER = "CustomSchemas";
        static readonly string MACHINES_FIXTURES_FOLDER = "Schemas"+Path.DirectorySeparatorChar+"Fixtures";

        public static void BackupCustomSchemasAndFixtures(string machinesSchemasPath)
        {
            SharedSources.Logger.Log("Start Backup machines CustomSchemas And Fixtures", SharedSources.Logger.LogMessageLevel.Info);
            // A null or empty path skips the backup, and the temp folder is left untouched.
            if (string.IsNullOrEmpty(machinesSchemasPath))
                return;
            try
            {
                DeleteMachinesTmpDir();
                // E.g. C:\Data\Machines\Schemas gives C:\Data\Machines\. The sources are then
                // C:\Data\Machines\CustomSchemas\ and C:\Data\Machines\Schemas\Fixtures\.
                var machinesPath = new DirectoryInfo(machinesSchemasPath).Parent?.FullName + Path.DirectorySeparatorChar;
                SharedSources.Logger.Log("Machines path: " + machinesPath, SharedSources.Logger.LogMessageLevel.Info);
                if (string.IsNullOrEmpty(machinesPath) || !Directory.Exists(machinesPath))
                    return;
                SharedSources.Logger.Log("Backup machines CustomSchemas And Fixtures from " + machinesPath + " to " +
                                         MACHINES_TMP_PATH, SharedSources.Logger.LogMessageLevel.Info);
                var customSchemasMachinesPath = machinesPath + MACHINES_CUSTOM_SCHEMAS_FOLDER+ Path.DirectorySeparatorChar;
                if (Directory.Exists(customSchemasMachinesPath))
                {
                    var customSchemasBackupPath = MACHINES_TMP_PATH + MACHINES_CUSTOM_SCHEMAS_FOLDER + Path.DirectorySeparatorChar;
                    // Created up front, so an empty source subtree still leaves its folder in the
                    // backup.
                    Directory.CreateDirectory(customSchemasBackupPath);
                    CopyFilesRecursively(customSchemasMachinesPath, customSchemasBackupPath);
                    SharedSources.Logger.Log("Copied files from " + customSchemasMachinesPath + " to " + customSchemasBackupPath,
                        SharedSources.Logger.LogMessageLevel.Info);
                }
                var fixturesMachinesPath = machinesPath + MACHINES_FIXTURES_FOLDER + Path.DirectorySeparatorChar;
                if (Directory.Exists(fixturesMachinesPath))
                {
                    var fixturesBackupPath = MACHINES_TMP_PATH + MACHINES_FIXTURES_FOLDER + Path.DirectorySeparatorChar;
                    Directory.CreateDirectory(fixturesBackupPath);
                    CopyFilesRecursively(fixturesMachinesPath, fixturesBackupPath);
                    SharedSources.Logger.Log("Copied files from " + fixturesMachinesPath + " to " + fixturesBackupPath,
                        SharedSources.Logger.LogMessageLevel.Info);
                }
                SharedSources.Logger.Log("Backup machines CustomSchemas And Fixtures from " + machinesPath + " to " +
                                         MACHINES_TMP_PATH, SharedSources.Logger.LogMessageLevel.Info);
            }
            catch (Exception e)
            {
                // Logged at Info level and not rethrown, so a failed or partial backup does not
                // stop the caller.
                SharedSources.Logger.Log("Failed to make machines backup: " + e.Message, SharedSources.Logger.LogMessageLevel.Info);
            }
            SharedSources.Logger.Log("End Backup machines CustomSchemas And Fixtures", SharedSources.Logger.LogMessageLevel.Info);
        }

        /// <summary>
        /// Directories are created before files, so each File.Copy has its target folder. Target
        /// paths come from String.Replace of sourcePath, which rewrites every occurrence in the
        /// path; both callers pass paths ending with a separator. Existing files are overwritten.
        /// </summary>
        static void CopyFilesRecursively(string sourcePath, string targetPath)
        {
            foreach (string dirPath in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(dirPath.Replace(sourcePath, targetPath));
            foreach (string newPath in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
                File.Copy(newPath, newPath.Replace(sourcePath, targetPath), true);
        }

        /// <summary>
        /// The recursive delete clears all earlier backup contents. Its errors reach the catch in
        /// BackupCustomSchemasAndFixtures.
        /// </summary>
        static void DeleteMachinesTmpDir()
        {
            if (Directory.Exists(MACHINES_TMP_PATH))
            {
                Directory.Delete(MACHINES_TMP_PATH, true);
                SharedSources.Logger.Log("Deleted machines temp folder with inner files: " + MACHINES_TMP_PATH,
                    SharedSources.Logger.LogMessageLevel.Info);
            }
        }
    }
}
