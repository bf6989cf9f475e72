/*
 * Copies the CustomSchemas folder and the Schemas\Fixtures folder from MachinesTemp in the system
 * temp folder back into the Machines folder under the common app-data path, then removes the temp
 * copy. RestoreCustomSchemasAndFixtures runs the whole process. It returns early when the backup
 * folder is absent, copies each of the two subfolders that exists, and deletes the backup only
 * after both copies finish. Any exception is logged and ends the run, which leaves the backup in
 * place.
 */
using SharedSources;
using System;
using System.IO;

namespace EvreRix.Helpers.FileSystem
{
    public class MachinesRestore
    {
        /// <summary>
        /// GetTempPath already ends with a separator, so this yields ...\MachinesTemp\ with a
        /// trailing separator, which the concatenations below rely on.
        /// </summary>
        private static readonly string MACHINES_TMP_PATH = Path.GetTempPath() + "MachinesTemp" + Path.DirectorySeparatorChar;
        private static readonly string MACHINES_CUSTOM_SCHEMAS_FOLDER = "CustomSchemas";
        /// <summary>
        /// The fixtures sit one level below Schemas, both in the backup and in the restored tree.
        /// </summary>
        private static readonly string MACHINES_FIXTURES_FOLDER = "Schemas" + Path.DirectorySeparatorChar + "Fixtures";

        public static void RestoreCustomSchemasAndFixtures()
        {
            Logger.Log("Start Restore machines CustomSchemas And Fixtures from", Logger.LogMessageLevel.Info);
            try
            {                
                if (!Directory.Exists(MACHINES_TMP_PATH))
                {
                    Logger.Log("Folder MachinesTemp not exist in temp, skip restore");
                    return;
                }

                // Resolved through AliasesHelper on each call; the Machines folder is placed
                // directly under this path.
                string allusersProfilePath = AliasesHelper.INSTANCE.GetPathByAliasName("PROGRAM_COMMON_APPDATA");

                string machinesPath = allusersProfilePath + Path.DirectorySeparatorChar + "Machines" + Path.DirectorySeparatorChar;
                Logger.Log("Machines path: " + machinesPath);
                if (string.IsNullOrEmpty(machinesPath) && !Directory.Exists(machinesPath))
                {
                    return;
                }

                Logger.Log($"Start Restore machines CustomSchemas And Fixtures from {MACHINES_TMP_PATH} to {machinesPath}");

                string targetBackupPath = MACHINES_TMP_PATH + MACHINES_CUSTOM_SCHEMAS_FOLDER + Path.DirectorySeparatorChar;
                // Each subfolder is restored independently, so a backup that holds only fixtures
                // still has them restored.
                if (Directory.Exists(targetBackupPath))
                {
                    string targetRestorePath = machinesPath + MACHINES_CUSTOM_SCHEMAS_FOLDER + Path.DirectorySeparatorChar;
                    if (!Directory.Exists(targetRestorePath))
                    {
                        Directory.CreateDirectory(targetRestorePath);
                    }
                    CopyFilesRecursively(targetBackupPath, targetRestorePath);
                    Logger.Log("Copied files from " + targetBackupPath + " to " + targetRestorePath);
                }

                string targetBackupFixturesPath = MACHINES_TMP_PATH + MACHINES_FIXTURES_FOLDER + Path.DirectorySeparatorChar;
                if (Directory.Exists(targetBackupFixturesPath))
                {
                    string targetRestorePath = machinesPath + MACHINES_FIXTURES_FOLDER + Path.DirectorySeparatorChar;
                    if (!Directory.Exists(targetRestorePath))
                    {
                        Directory.CreateDirectory(targetRestorePath);
                    }
                    CopyFilesRecursively(targetBackupFixturesPath, targetRestorePath);
                    Logger.Log("Copied files from " + targetBackupFixturesPath + " to " + targetRestorePath);
                }                

                Logger.Log($"Restore machines CustomSchemas And Fixtures from {MACHINES_TMP_PATH} to {machinesPath}");

                // Reached only when both copies succeed. A throw above jumps to the catch and
                // keeps the backup.
                DeleteMachinesTmpDir();
            }
            catch (Exception ex)
            {
                Logger.Log("Failed to restore machines backup: " + ex.Message, Logger.LogMessageLevel.Info);
            }
            Logger.Log("End Restore machines CustomSchemas And Fixtures from");
        }

        /// <summary>
        /// Mirrors the tree by replacing the sourcePath text inside each found path with
        /// targetPath. For example, with source ...\MachinesTemp\CustomSchemas\ and file
        /// ...\MachinesTemp\CustomSchemas\a\b.xml, the copy goes to
        /// &lt;Machines&gt;\CustomSchemas\a\b.xml. Folders are created first so every file's parent
        /// exists, and existing files are overwritten.
        /// </summary>
        private static void CopyFilesRecursively(string sourcePath, string targetPath)
        {
            foreach (string dirPath in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(dirPath.Replace(sourcePath, targetPath));
            }

            foreach (string newPath in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
            {
                File.Copy(newPath, newPath.Replace(sourcePath, targetPath), true);
            }
        }

        /// <summary>
        /// Removes the backup folder and all of its contents; a missing folder is skipped.
        /// </summary>
        private static void DeleteMachinesTmpDir()
        {
            if (Directory.Exists(MACHINES_TMP_PATH))
            {
                Directory.Delete(MACHINES_TMP_PATH, true);
                Logger.Log("Deleted machines temp folder with inner files: " + MACHINES_TMP_PATH, Logger.LogMessageLevel.Info);
            }
        }
    }
}
