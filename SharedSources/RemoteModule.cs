using System;
using System.Windows;
using System.Collections.Generic;
using INIFileParser;

namespace SharedSources
{
    /// <summary>
    /// Класс описывает параметры установки одного модуля(компонента)
    /// 
    /// В классе прочитываются параметры модуля(компонента) из файла манифеста и инкапсулируются,
    /// непосредственно сама установка модуля и проверка его доступности выполняется
    /// не в классе
    /// </summary>
    public class RemoteModule
    {
        public bool NeedInstall { get; set; } = true; // по умолчанию обычная установка


        /// <summary>
        /// Определяет на сновании формата исполняемого файла технологию установщика, который будет запущен для установки продукта
        /// </summary>
        public InstallerTechnologies.InstallerTechnology InstallerTechnology
        {
            // Derived only from the saved file name. It is MSI when FromManifestFile saw a .msi
            // URL, and NSIS for any other or null name.
            get
            {
                if (Filename != null)
                {
                    if (Filename.ToLower().EndsWith(".msi"))
                    {
                        return InstallerTechnologies.InstallerTechnology.MSI;
                    }
                }
                return InstallerTechnologies.InstallerTechnology.NSIS;
            }
        }


        /// <summary>
        /// Название модуля
        /// </summary>
        public string Name { get; set; } = "";
        /// <summary>
        /// версия модуля
        /// </summary>
        public string Version { get; set; } = "";
        /// <summary>
        /// размер в байтах
        /// </summary>
        public long Size { get; set; } = 0;
        /// <summary>
        /// размер 64-битной версии модуля
        /// </summary>
        public long SizeX64 { get; set; } = 0;
        /// <summary>
        /// размер файла для скачивания
        /// </summary>
        public long DownloadSize { get; set; } = 0;
        /// <summary>
        /// MD5 файла модуля
        /// </summary>
        public string Md5 { get; set; } = "";
        /// <summary>
        /// MD5 64-битной версии файла модуля
        /// </summary>
        public string Md5X64 { get; set; } = "";
        /// <summary>
        /// Список возможных URL, по которым можно скачать файл, начинающихся с http://
        /// </summary>
        public List<string> Urls { get; set; } = new List<string>();
        /// <summary>
        /// Список возможных URL для 64-битного файла модуля
        /// </summary>
        public List<string> UrlsX64 { get; set; } = new List<string>();
        /// <summary>
        /// имя файла, под которым его нужно сохранять
        /// </summary>
        public string Filename { get; set; } = "";
        /// <summary>
        /// имя 64-битного файла, под которым его нужно сохранять
        /// </summary>
        public string FilenameX64 { get; set; } = "";
        /// <summary>
        /// время формирования файла модуля на сервере
        /// </summary>
        public string TimeStamp { get; set; } = "";
        /// <summary>
        /// номер хотфикса для этого релиза
        /// </summary>
        public string HotFix { get; set; } = "";

        /// <summary>
        /// Проверяет нужно ли проверять время установки компонента
        /// </summary>
        public bool NeedCheckInstallTime()
        {
            // Uses the same ru localization rule as LocalModule.NeedCheckUninstallTime, but
            // without the Windows 7 and virtual machine cases.
            if (PublicConstants.Duid.ToLower().Equals("ru") && Name.ToLower().Equals("localization"))
            {
                return true;
            }
            return false;
        }

        public bool IsValidMD5()
        {
            try
            {
                // Hashes the file named by Filename. Any failure while hashing makes the check
                // fail.
                string downloadedMD5 = Md5Checker.GetHash(Filename).ToLower();
                string serverMD5 = Md5.Trim().ToLower();
                Logger.Log("Server: " + serverMD5, Logger.LogMessageLevel.Info);
                Logger.Log("Downloaded: " + downloadedMD5, Logger.LogMessageLevel.Info);
                // FromManifestFile stores "0" when the manifest has no md5. Then any downloaded
                // file passes.
                if (serverMD5 == "0")
                {
                    // манифест не содержит MD5 для этого файла
                    return true;
                }
                // Both sides are lower-cased first, so hex case in the manifest does not matter.
                return string.Equals(serverMD5, downloadedMD5.Trim(), StringComparison.Ordinal);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Возвращает объект класса RemoteModule, в который считана информация из манифеста модуля
        /// </summary>
        /// <param name="moduleName">имя модуля</param>
        /// <param name="manifestFn">имя файла с манифестом модуля</param>
        /// <returns>новый объект</returns>
        public static RemoteModule FromManifestFile(string moduleName, string manifestFn)
        {
            Logger.Log("Loading module from " + manifestFn, Logger.LogMessageLevel.Info);

            INIFile iniFile = new INIFile(manifestFn);

            // The section is bin64 on 64-bit Windows unless 32-bit is forced, otherwise bin32. All
            // per-file keys below are read from it.
            string bin = "bin";

            if (PublicConstants.Is64BitOperatingSystem && !PublicConstants.Force32Enabled)
            {
                bin += "64";
                Logger.Log("x64 mode", Logger.LogMessageLevel.Info);
            }
            else
            {
                bin += "32";
            }

            RemoteModule rMod = new RemoteModule(); 
            rMod.Name = moduleName;
            Logger.Log("Filename " + rMod.Name, Logger.LogMessageLevel.Info);
            // Any exception below discards the partly filled module and returns null.
            try
            {
                string url = iniFile[bin, "file"];
                rMod.Urls.Add(url);
                Logger.Log("URL " + iniFile[bin, "file"], Logger.LogMessageLevel.Info);

                string ext = ".exe";
                // The extension follows the primary URL, so InstallerTechnology later detects MSI
                // from Filename. Anything else is saved as .exe.
                if (url.ToLower().EndsWith(".msi"))
                {
                    ext = ".msi";
                }

                // The saved name is the module name plus extension, not the name in the URL. The
                // X64 fields and DownloadSize are never filled here.
                rMod.Filename = moduleName + ext;
                Logger.Log("Filename " + rMod.Filename, Logger.LogMessageLevel.Info);
                if (iniFile.DoesParameterExist(bin, "file_mirror"))
                {
                    rMod.Urls.Add(iniFile[bin, "file_mirror"]);
                    Logger.Log("URL " + iniFile[bin, "file_mirror"], Logger.LogMessageLevel.Info);
                }
                else
                {
                    // Without a mirror the primary URL is repeated, so Urls always holds exactly
                    // two entries.
                    rMod.Urls.Add(rMod.Urls[0]);
                }
                rMod.Version = iniFile["common", "version"];
                Logger.Log("Version is " + rMod.Version, Logger.LogMessageLevel.Info);
                if (iniFile.DoesParameterExist(bin, "md5"))
                {
                    rMod.Md5 = iniFile[bin, "md5"];
                }
                else
                {
                    // This marker tells IsValidMD5 to skip the hash comparison.
                    rMod.Md5 = "0";
                }
                Logger.Log("md5 is " + rMod.Md5, Logger.LogMessageLevel.Info);
                if (iniFile.DoesParameterExist(bin, "size"))
                {
                    // A malformed size is only logged. Size then stays 0 instead of failing the
                    // whole load.
                    try
                    {
                        rMod.Size = long.Parse(iniFile[bin, "size"]);
                    }
                    catch (Exception e)
                    {
                        Logger.Log(moduleName + " get size error " + e.Message, Logger.LogMessageLevel.Info);
                    }
                }
                Logger.Log(moduleName + " size is " + rMod.Size.ToString(), Logger.LogMessageLevel.Info);
                // Timestamp comes from the build section, and hotfix from common, not from the bin
                // section.
                if (iniFile.DoesParameterExist("build", "Timestamp"))
                {
                    rMod.TimeStamp = iniFile["build", "Timestamp"];
                }
                else
                {
                    rMod.TimeStamp = "";
                }
                Logger.Log("TimeStamp is " + rMod.TimeStamp, Logger.LogMessageLevel.Info);
                if (iniFile.DoesParameterExist("common", "hotfix"))
                {
                    rMod.HotFix = iniFile["common", "hotfix"];
                }
                else
                {
                    rMod.HotFix = "";
                }
                Logger.Log("HotFix is " + rMod.HotFix, Logger.LogMessageLevel.Info);
                return rMod;
            }
            catch
            {
                return null;
            }
        }
    }
}
