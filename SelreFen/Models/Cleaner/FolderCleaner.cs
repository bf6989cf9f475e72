/*
 * Deletes known installation files, then removes empty folders under the product's main folders.
 * StartClean asks LoadFilesToDeletion for file paths and wildcard patterns, plus four root
 * folders: the install directory from the main registry key, common app data, app data and a
 * Start-menu folder. It deletes each listed file that passes MayDeleteFile, then walks each root
 * with CleanFolder, which deletes only folders left empty. EnabledUserDataCleaning is the shared
 * switch: while it is false, files with user-data extensions are kept even when listed. Each step
 * logs or swallows its errors, so StartClean does not throw.
 */
using System;
using System.Collections.Generic;
using System.IO;

using SharedSources;

namespace SelreFen.Models.Cleaner
{

    public class FolderCleaner
    {
        /// <summary>
        /// Пользовательские параметры и базы будут уничтожены
        /// </summary>
        public static bool EnabledUserDataCleaning = false;

        /// <summary>
        /// Files are removed before folders, so folders emptied by those deletions can be pruned in
        /// the same run.
        /// </summary>
        public static void StartClean()
        {
            try
            {
                Logger.Log("Start cleaning", Logger.LogMessageLevel.Info);

                List<string> mainFoldersToCleaning;
                List<string> filesToDeletion = LoadFilesToDeletion(out mainFoldersToCleaning);

                foreach (string s in filesToDeletion)
                {
                    // A path with * is split into a directory and a file pattern and searched with
                    // AllDirectories, so the pattern also matches in every subfolder;
                    // SmartHint\*.pak also picks up files in SmartHint\Locales. A missing
                    // directory throws and is skipped silently. A file reached a second time fails
                    // File.Exists in MayDeleteFile and is left alone.
                    if (s.Contains("*"))
                    {
                        try
                        {
                            string[] tempFiles = Directory.GetFiles(Path.GetDirectoryName(s), Path.GetFileName(s), SearchOption.AllDirectories);
                            foreach (string file in tempFiles)
                                DeleteFile(file);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        // A plain path goes straight to DeleteFile, which skips it when the file
                        // does not exist.
                        DeleteFile(s);
                    }
                }

                foreach (string directory in mainFoldersToCleaning)
                {
                    try
                    {
                        // A root can be an empty path, since exePath defaults to "", and
                        // Directory.Exists returns false for an empty or null path, so such roots
                        // are skipped. An exception from CleanFolder ends work on that root only.
                        if (Directory.Exists(directory))
                        {
                            Logger.Log("Start clean folder: " + directory, Logger.LogMessageLevel.Info);
                            CleanFolder(directory);
                            Logger.Log("End clean folder: " + directory, Logger.LogMessageLevel.Info);
                        }

                    }
                    catch (Exception e)
                    {
                        Logger.Error(e);
                    }
                }

                Logger.Log("End cleaning", Logger.LogMessageLevel.Info);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Returns false for a null, empty or non-existent path. Otherwise it returns true when
        /// EnabledUserDataCleaning is set, and if not, true only when the lower-cased path does not
        /// end with a listed extension. For example, with the flag false, install.log and sname.dll
        /// are deleted, while stNLC.ini, UpdaterSettings.ini, MachinesCache.bin, Containers\x.stfc
        /// and avp_send.txt are kept even though LoadFilesToDeletion lists them.
        /// </summary>
        private static bool MayDeleteFile(string file)
        {
            List<string> userDataExtensionList = new List<string>()
            {   
                ".ini",         //настройки SpruicAM.ini, stNLC.ini, UpdaterSettings.ini
                ".dsk",         //настройки машин проекта SpurCAM.dsk, настройка Kernel "DornezoCAMX64.dsk"
                ".cfg",         //настройки машин DornezoCAM.cfg, настройка DornezoCAM Core CoreDornezoCAM.cfg
                ".xml",         //Кэши машин
                ".stox",        //Модули в корневой папке
                ".stoxcache",   //Кэши для кернела
                ".stfc",        //Контейнеры
                ".stj",         //*.stj в папке Languages\Content // стандартные решения
                ".stjc",        //*.stjc в папке Temp из разных дисков
                ".txt",		    //*.stj.txt	*.stjc//кэши
                ".bin"               //Родительские процессы CD7E73123E92817F991F9B3B69E3FCV2.bin
            };

            if (file == null || file.Length == 0 || !File.Exists(file))
                return false;

            if(EnabledUserDataCleaning)
                return true;

            // The match is on the end of the whole path, so a.stj.txt is kept through .txt and
            // UserOperations.stoxcache through .stoxcache.
            foreach (string e in userDataExtensionList)
                if (file.ToLower().EndsWith(e))
                    return false;

            return true;
        }

        /// <summary>
        /// Инициализирует список файлов и папок, которые мы будем чистить при полной очистке или при необходимости.
        /// </summary>
        /// <param name="mainFoldersToCleaning">Рабочие папки, в которых будут чиститься только пустые папки. Без удаления файлов</param>
        /// <returns>Список файлов на удаление, всё что может содержать пользовательские данные для полной очистки мы будем проверять по расширению. 
        /// Чистить без проверки будем только узкоспецифичные файлы их установки</returns>
        private static List<string> LoadFilesToDeletion(out List<string> mainFoldersToCleaning)
        {
            // The four roots are added before any existence check, so they may hold empty paths;
            // only the file list depends on each folder existing.
            mainFoldersToCleaning = new List<string>();

            // Stays empty when the main registry key or its INSTDIR value is missing, which leaves
            // every install-directory file off the list.
            string exePath = "";
            string commonAppData = AliasesHelper.INSTANCE.GetPathByAliasName("PROGRAM_COMMON_APPDATA");
            string appData = AliasesHelper.INSTANCE.GetPathByAliasName("PROGRAM_APPDATA");
            // The all-users Start menu Programs folder plus the distribution name; only its .lnk
            // files are listed further down.
            string startmenu = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), "Programs", PublicConstants.DistribName);

            if (PublicConstants.MainRegistryKey != null)
            {
                var tempExePath = PublicConstants.MainRegistryKey.GetValue("INSTDIR");
                if (tempExePath != null)
                    exePath = tempExePath.ToString();
            }

            mainFoldersToCleaning.Add(exePath);
            mainFoldersToCleaning.Add(commonAppData);
            mainFoldersToCleaning.Add(startmenu);
            mainFoldersToCleaning.Add(appData);

            List<string> filesToDelete = new List<string>();

            // Each group of entries is added only when its root folder exists at the time of the
            // call.
            if (exePath.Length > 0 && Directory.Exists(exePath))
            {
                string unRcompPath = exePath + "\\Uninstallers\\Remote\\";
                filesToDelete.Add(unRcompPath + "install.log");
                // Wildcard entries are expanded later by StartClean, subfolders included.
                filesToDelete.Add(unRcompPath + "*.exe");
                filesToDelete.Add(exePath + "\\install.log");
                filesToDelete.Add(exePath + "\\stNLC.ini");
                filesToDelete.Add(exePath + "\\sname.dll");

                filesToDelete.Add(exePath + "\\uninstaller.exe");
            }
            if (commonAppData != null && commonAppData.Length > 0 && Directory.Exists(commonAppData))
            {
                filesToDelete.Add(commonAppData + "\\" + PublicConstants.ShortName + ".dsk");
                filesToDelete.Add(commonAppData + "\\stNLC.ini");
                filesToDelete.Add(commonAppData + "\\UpdaterSettings.ini");

                //OfflineWelcomeHtml
                filesToDelete.Add(commonAppData + @"\OfflineWelcomeHtml\*.ttf");
                filesToDelete.Add(commonAppData + @"\OfflineWelcomeHtml\*.png");
                filesToDelete.Add(commonAppData + @"\OfflineWelcomeHtml\*.svg");
                filesToDelete.Add(commonAppData + @"\OfflineWelcomeHtml\*.jpg");
                filesToDelete.Add(commonAppData + @"\OfflineWelcomeHtml\*.jpeg");
                filesToDelete.Add(commonAppData + @"\OfflineWelcomeHtml\*.css");
                filesToDelete.Add(commonAppData + @"\OfflineWelcomeHtml\*.gif");
                filesToDelete.Add(commonAppData + @"\OfflineWelcomeHtml\*.html");
                filesToDelete.Add(commonAppData + @"\OfflineWelcomeHtml\*.js");

                //machines\containers
                filesToDelete.Add(commonAppData + @"\Machines\Containers.lnk"); //association with data manager

                filesToDelete.Add(commonAppData + @"\Machines\Schemas\avp_send.txt"); //default FMP with prototype. PRIVATE CASE

                //Контейнеры
                filesToDelete.Add(commonAppData + @"\Containers\*.stfc");

                //SmartHint
                filesToDelete.Add(commonAppData + @"\SmartHint\CAMInfo.ini");
                filesToDelete.Add(commonAppData + @"\SmartHint\*.pak");
                filesToDelete.Add(commonAppData + @"\SmartHint\*.dll");
                filesToDelete.Add(commonAppData + @"\SmartHint\SmartHint.exe");
                filesToDelete.Add(commonAppData + @"\SmartHint\Locales\*.pak");

                //Languages

                filesToDelete.Add(commonAppData + @"\Languages\*.lng");
            }
            if (appData != null && appData.Length > 0 && Directory.Exists(appData))
            {
                filesToDelete.Add(appData + @"\Log\*.log");
                filesToDelete.Add(appData + @"\MachinesCache.bin");

                filesToDelete.Add(appData + "\\" + PublicConstants.ShortName + ".cfg");
                filesToDelete.Add(appData + "\\" + PublicConstants.ShortName + ".dsk");
                filesToDelete.Add(appData + "\\" + PublicConstants.ShortName + ".rcf");
                filesToDelete.Add(appData + "\\DornezoCM.dsk");
                filesToDelete.Add(appData + "\\UserOperations.stoxcache");
            }

            if (startmenu != null && startmenu.Length > 0 && Directory.Exists(startmenu))
            {
                filesToDelete.Add(startmenu + @"\*.lnk");
            }
            return filesToDelete;
        }

        /// <summary>
        /// Logs every candidate, deletes it only if MayDeleteFile allows, and logs any exception,
        /// so a locked file does not stop the remaining deletions.
        /// </summary>
        private static void DeleteFile(string file)
        {
            try
            {
                Logger.Log("Check may delete file: " + file, Logger.LogMessageLevel.Info);
                if (MayDeleteFile(file))
                {
                    File.Delete(file);
                    Logger.Log("Deleted file: " + file, Logger.LogMessageLevel.Info);
                }
            }
            catch (Exception x)
            {
                Logger.Error(x);
            }
        }

        /// <summary>
        /// Handles every subfolder before checking this one, so a folder whose only content was
        /// empty subfolders is deleted after them. Directory.Delete without the recursive flag
        /// removes only an empty folder, and no files are deleted here. Errors while listing
        /// subfolders are ignored, but an exception from IsDirectoryEmpty is not caught and reaches
        /// the caller.
        /// </summary>
        private static void CleanFolder(string folder)
        {
            Logger.Log("Check if folder empty: " + folder, Logger.LogMessageLevel.Info);
            try
            {
                string[] subDirs = Directory.GetDirectories(folder, "*.*", SearchOption.AllDirectories);
                foreach (string sub in subDirs)
                    CleanFolder(sub);
            }
            catch (Exception)
            {

            }

            if (IsDirectoryEmpty(folder))
            {
                Logger.Log("Folder is empty, delete: " + folder, Logger.LogMessageLevel.Info);
                try
                {
                    Directory.Delete(folder);
                    Logger.Log("Folder deleted: " + folder, Logger.LogMessageLevel.Info);
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            }
        }

        /// <summary>
        /// Enumerates lazily and stops after the first file or folder entry, so a large folder is
        /// never listed in full; true means it has no entry at all.
        /// </summary>
        private static bool IsDirectoryEmpty(string path)
        {
            IEnumerable<string> items = Directory.EnumerateFileSystemEntries(path);
            using (IEnumerator<string> en = items.GetEnumerator())
            {
                return !en.MoveNext();
            }
        }


    }
}
