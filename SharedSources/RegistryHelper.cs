/*
 * Reads and writes installer state under HKEY_LOCAL_MACHINE: a main product key, a Components
 * subkey with one key per installed module, and an entry in the Windows Uninstall list. The Write
 * methods build paths and command lines from PublicConstants and store them as registry values.
 * WriteComponentInfo stores the install and uninstall command lines that LocalModule later reads
 * back under the same value names. Every Write and Delete method catches any exception, logs it
 * and returns false, so callers see failure only through the result. The Get...Key methods return
 * writable keys and leave closing them to the caller.
 */
using System;
using Microsoft.Win32;
using System.Management;
using System.Windows;
using INIFileParser;
using System.IO;
using System.Runtime.InteropServices;

namespace SharedSources
{
    /// <summary>
    /// Инкапсулирует операции с реестром
    /// </summary>
    public class RegistryHelper
    {
        /// <summary>
        /// Определяет язык системы
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern uint GetSystemDefaultLCID();

        /// <summary>
        /// Создает пустой ключ в реестре
        /// HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\DORNEZO.TECHNOLOGY
        /// </summary>
        private static void CreateRegistryMainValue()
        {
            // Opens for writing only to test whether the key exists. The key is created only when
            // missing and is closed in either case, so this method leaves no handle open.
            RegistryKey mainKey = Registry.LocalMachine.OpenSubKey(PublicConstants.MainRegkey, true);
            if (mainKey == null)
            {
                mainKey = Registry.LocalMachine.CreateSubKey(PublicConstants.MainRegkey);
            }
            mainKey.Close();
        }

        /// <summary>
        /// Создает пустой ключ в реестре
        /// HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\DORNEZO.TECHNOLOGY\Components
        /// </summary>
        public static void CreateComponentsKey()
        {
            // The path is relative to HKEY_LOCAL_MACHINE. CreateSubKey also creates any missing
            // parent keys along the path.
            string SubKey = PublicConstants.MainRegkey + @"\Components";
            Microsoft.Win32.RegistryKey Rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SubKey);
            if (Rk == null)
            {
                Registry.LocalMachine.CreateSubKey(SubKey);
            }
        }

        /// <summary>
        /// Открывает ключ в реестре
        /// HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\DORNEZO.TECHNOLOGY\Components
        /// </summary>
        public static Microsoft.Win32.RegistryKey GetComponentsKey()
        {
            string SubKey = PublicConstants.MainRegkey + @"\Components";
            // Returns null when the Components key is missing; DeleteComponentInfo relies on that
            // null to skip deletion.
            return Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SubKey, true);
        }

        /// <summary>
        /// Получение компонента(модуля) из реестра по его имени
        /// </summary>
        /// <param name="module">модуль</param>
        public static Microsoft.Win32.RegistryKey GetComponentKeyByModule(RemoteModule module)
        {
            // Stays null when module is null; WriteComponentInfo then fails on SetValue and
            // reports false through its catch.
            Microsoft.Win32.RegistryKey rk = null;

            if (module != null)
            {
                // Если ключей для таких модулей нет, то они создаются.
                Microsoft.Win32.RegistryKey comKey = PublicConstants.MainRegistryKey.OpenSubKey(@"Components\" + module.Name, true);
                rk = comKey;
                if (comKey == null)
                {
                    // Falls back to creating the module key by its full path. CreateSubKey returns
                    // a writable key, like the open above, and the caller must close it.
                    rk = Registry.LocalMachine.CreateSubKey(PublicConstants.MainRegkey + @"\Components\" + module.Name);                   
                }
            }
            
            return rk;
        }

        /// <summary>
        /// открывает информацию про дистрибутив для графических средств деинсталяции
        /// HKLM\Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall
        /// </summary>
        public static Microsoft.Win32.RegistryKey GetUninstallKey()
        {
            // Open-or-create. The product's entry under the Uninstall key is named after
            // DistribName, and the returned writable key is closed by WriteUninstallInfo.
            Microsoft.Win32.RegistryKey rk = Registry.LocalMachine.OpenSubKey(PublicConstants.UninstallRegKey + @"\" + PublicConstants.DistribName, true);

            if (rk == null)
            {
                rk = Registry.LocalMachine.CreateSubKey(PublicConstants.UninstallRegKey + @"\" + PublicConstants.DistribName);
            }

            return rk;
        }

        /// <summary>
        /// Формирует параметры командной строки для установки модуля
        /// </summary>
        /// <param name="installFolder">Путь к установочному каталогу</param>
        /// <param name="DUID">ДУИД</param>
        /// <param name="IsSystemComponent">Флаг регистрации модуля в системе как компонента системы</param>
        /// <returns>командная строка для установки модуля</returns>
        public static string GetCommandLine(string installFolder, InstallerTechnologies.InstallerTechnology InstallerTechmology, string DUID, bool IsSystemComponent = false, string LogFn = null)
        {                      
            //пример строчки
		    // /NCRC /S "/StartMenuGroup=AnyCAM" "/UnKey=Remote" "/UnDir=Какой-то путь\Uninstallers\Remote" /lang=1033 "/CompanyName=DORNEZO.TECHNOLOGY" "/ProductName=AnyCAM" "/Version=v.2017" "/EXEName=AnyCAM" "/DealerID=us" /D=H:\AnyCAM_v2017_market

            string cmdLn = "";
            // Builds one of two argument styles: NSIS switches, or MSI public properties plus
            // msiexec options. A technology value matching neither branch returns an empty string.
            if (InstallerTechmology == InstallerTechnologies.InstallerTechnology.NSIS)
            {
                // For installFolder C:\P this yields /NCRC /S "/StartMenuGroup=..."
                // "/UnKey=Remote" "/UnDir=C:\P\Uninstallers\Remote" /lang=<LCID> ... /D=C:\P. /D
                // stays last and unquoted, as NSIS requires for the install directory switch.
                cmdLn = @"/NCRC /S " +
                @"""/StartMenuGroup=" + PublicConstants.DistribName + @""" " +
                @"""/UnKey=Remote"" " +
                @"""/UnDir=" + installFolder + @"\Uninstallers\Remote"" " +
                @"/lang=" + GetSystemDefaultLCID() + @" " +
                @"""/CompanyName=" + PublicConstants.CompanyName + @""" " +
                @"""/ProductName=" + PublicConstants.ShortName + @""" " +
                @"""/Version=" + PublicConstants.CamVersion + @""" " +
                @"""/EXEName=" + PublicConstants.ExeName + @""" " +
                @"""/DealerID=" + PublicConstants.Duid + @""" " +
                @"/D=" + installFolder;

                // Uses the same 32-bit condition as the Bin32 choice in WriteInstallInfo and
                // GetCAMExeFileName. The flag is prepended, giving "/Force32 /NCRC /S ...".
                if (!PublicConstants.Is64BitOperatingSystem || PublicConstants.Force32Enabled)
                    cmdLn = "/Force32 " + cmdLn;
            }
            else if (InstallerTechmology == InstallerTechnologies.InstallerTechnology.MSI)
            {
                string LogCmd = "";
                if (LogFn != null)
                {
                    // Turns on verbose msiexec logging to LogFn. When no log file is given this
                    // stays empty, which only leaves an extra space before /quiet.
                    LogCmd = @"/lv """ + LogFn + @"""";
                }

                cmdLn = @"STARTMENUGROUP=""" + PublicConstants.DistribName + @""" " +
                    @"LANG=" + GetSystemDefaultLCID() + @" " +
                    @"COMPANYNAME=""" + PublicConstants.CompanyName + @""" " +
                    @"PRODUCTNAME=""" + PublicConstants.ShortName + @""" " +
                    @"VERSION=" + PublicConstants.CamVersion + @" " + 
                    @"EXENAME=""" + PublicConstants.ExeName + @""" " +
                    @"DealerID=""" + PublicConstants.Duid + @""" " +
                    @"INSTALLPATH=""" + installFolder + @""" " +
                    LogCmd + @" " +                    
                    @"/quiet /norestart";                
                    

                if (!IsSystemComponent)
                {
                    cmdLn += @" ARPSYSTEMCOMPONENT=1";
                }

                // A leading colon in TRANSFORMS names a transform embedded in the package; DUID
                // "us", for example, gives TRANSFORMS=":us". This uses the DUID argument, while
                // DealerID above uses PublicConstants.Duid, and WriteComponentInfo passes the same
                // value for both. MSINEWINSTANCE=1 installs the package as a new instance.
                cmdLn += @" MSINEWINSTANCE=1 TRANSFORMS="":" + DUID + @"""";
                cmdLn += @" REINSTALLMODE=maus";

                
            }

            return cmdLn;
        }

        /// <summary>
        /// Формирует параметры для вызова деинсталятора модуля
        /// </summary>
        /// <param name="installFolder">Путь к установочному каталогу</param>
        /// <returns>командная строка для удаления</returns>
        public static string GetUninstallParam(string installFolder)
        {
            // Builds arguments for the NSIS uninstaller only, with no MSI branch. The uninstaller
            // logs to un_child.log inside installFolder. _?= must come last and unquoted for NSIS
            // to read the directory.
            return @"""/S"" " + 
            @"""/StartMenuGroup=" + PublicConstants.DistribName + @""" " +
            @"""/LogFile="+ installFolder + @"\un_child.log"" " +
            @"""/UnKey=Remote"" " +
            @"""/CompanyName=" + PublicConstants.CompanyName + @""" " +
            @"""/ProductName=" + PublicConstants.ShortName + @""" " +
            @"""/Version=" + PublicConstants.CamVersion + @""" " +            
            @"""/EXEName=" + PublicConstants.ExeName + @""" " +
            @"""/DealerID=" + PublicConstants.Duid + @""" " +
            @"_?=" + installFolder;
        }

        /// <summary>
        /// Создает ключ с именем HKLM\Software\Wow6432Node\DORNEZO.TECHNOLOGY и записывает в него параметры установки
        /// </summary>
        /// <returns>true - если инфорамация записана. false - иначе</returns>
        public static bool WriteInstallInfo()
        {
            bool result;
            try
            {
                // The main and Components keys are created only when the main key is missing. The
                // values below are written through PublicConstants.MainRegistryKey, not through
                // the key opened here.
                if (Registry.LocalMachine.OpenSubKey(PublicConstants.MainRegkey, true) == null)
                {
                    CreateRegistryMainValue();
                    CreateComponentsKey();
                }
                PublicConstants.MainRegistryKey.SetValue("DealerID", PublicConstants.Duid);
                // Stored as the string GetStringValueByBuild returns, so a release candidate is
                // written as "release_cadidat".
                PublicConstants.MainRegistryKey.SetValue("SelectedBuild", Builds.GetStringValueByBuild(PublicConstants.Build));
                // Bin64 is chosen only on a 64-bit OS without Force32. With InstallationFolder
                // C:\P and ExeName App, ExecuteCommand becomes C:\P\Bin64\App.exe, the same path
                // GetCAMExeFileName returns.
                if (PublicConstants.Is64BitOperatingSystem && !PublicConstants.Force32Enabled)
                {
                    PublicConstants.MainRegistryKey.SetValue("ExecutablePath", PublicConstants.InstallationFolder + @"\Bin64");
                    PublicConstants.MainRegistryKey.SetValue("ExecuteCommand", PublicConstants.InstallationFolder + @"\Bin64\" + PublicConstants.ExeName + ".exe");
                }
                else
                {
                    PublicConstants.MainRegistryKey.SetValue("ExecutablePath", PublicConstants.InstallationFolder + @"\Bin32");
                    PublicConstants.MainRegistryKey.SetValue("ExecuteCommand", PublicConstants.InstallationFolder + @"\Bin32\" + PublicConstants.ExeName + ".exe");
                }
                // The LCID is stored as decimal text such as "1033", matching the /lang= or LANG=
                // value in GetCommandLine.
                PublicConstants.MainRegistryKey.SetValue("InstallerLanguage", System.Convert.ToString(GetSystemDefaultLCID()));
                PublicConstants.MainRegistryKey.SetValue("INSTDIR", PublicConstants.InstallationFolder);
                PublicConstants.MainRegistryKey.SetValue("Path", PublicConstants.InstallationFolder);
                PublicConstants.MainRegistryKey.SetValue("StartMenuGroup", PublicConstants.DistribName);

                result = true;
            }
            catch(Exception e)
            {
                // Any registry or access failure, such as lacking write rights to
                // HKEY_LOCAL_MACHINE, ends here and returns false. Values written before the
                // failure stay in place.
                Logger.Error(e);
                result = false;
            }

            return result;
        }

        public static string GetCAMExeFileName()
        {
            // Must use the same condition as WriteInstallInfo so the returned path matches the
            // stored ExecuteCommand value.
            if (PublicConstants.Is64BitOperatingSystem && !PublicConstants.Force32Enabled)
            {
                return PublicConstants.InstallationFolder + @"\Bin64\" + PublicConstants.ExeName + ".exe";
            }
            else
            {
                return PublicConstants.InstallationFolder + @"\Bin32\" + PublicConstants.ExeName + ".exe";
            }
        }

        /// <summary>
        /// Записывает информацию в реестр о компоненте(модуле)
        /// </summary>
        /// <param name="module">Модуль(компонент), информацию о котором нужно запиаать</param>
        /// <param name="installFolder">Папка, в которую был установлен модуль</param>
        /// <param name="IsSystemComponent">Если true, то компонент системный(не удаляется из списков установленных программ)</param>
        /// <returns>true - если запись прошла успешно, false - иначе</returns>
        public static bool WriteComponentInfo(RemoteModule module, string installFolder, InstallerTechnologies.InstallerTechnology installerTechmology, bool IsSystemComponent = false)
        {
            bool result;
            try
            {
                // The base keys are created only when MainRegistryKey is null, because
                // GetComponentKeyByModule opens the module key relative to it.
                if (PublicConstants.MainRegistryKey == null)
                {
                    CreateRegistryMainValue();
                    CreateComponentsKey();
                }

                Microsoft.Win32.RegistryKey moduleKey = GetComponentKeyByModule(module);

                // Sets the key's default value to "1". The named values below are the ones
                // LocalModule(RegistryKey) reads back: CmdLine, uninstallParameters, version,
                // timestamp and technology.
                moduleKey.SetValue("", "1");
                // The install command line is rebuilt from the current PublicConstants and stored
                // without a log file, so a stored MSI line has no /lv option.
                moduleKey.SetValue("CmdLine", GetCommandLine(installFolder, installerTechmology, PublicConstants.Duid, IsSystemComponent));
                moduleKey.SetValue("version", module.Version);
                moduleKey.SetValue("timestamp", module.TimeStamp);
                moduleKey.SetValue("uninstallParameters", GetUninstallParam(installFolder));
                moduleKey.SetValue("technology", InstallerTechnologies.ToString(installerTechmology));
                // Closes the key opened or created by GetComponentKeyByModule, which leaves
                // closing to its caller.
                moduleKey.Close();
                result = true;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Записывает в реестр информацию для средств деинсталляции
        /// </summary>
        public static bool WriteUninstallInfo()
        {
            bool result;
            try
            {
                // Opens or creates the Uninstall entry; the values below are what Windows shows in
                // its list of installed programs.
                Microsoft.Win32.RegistryKey rk = GetUninstallKey();

                rk.SetValue("DisplayIcon", PublicConstants.InstallationFolder + @"\uninstaller.exe");
                rk.SetValue("DisplayName", PublicConstants.DistribName);
                rk.SetValue("DisplayVersion", PublicConstants.CamVersion);
                rk.SetValue("InstallLocation", PublicConstants.InstallationFolder);
                // Integer arguments are stored as DWORD values, unlike the string values around
                // them; 1 hides the modify and repair options.
                rk.SetValue("NoModify", 1);
                rk.SetValue("NoRepair", 1);
                

                rk.SetValue("Publisher", PublicConstants.CompanyName);
                
                rk.SetValue("UninstallString", PublicConstants.InstallationFolder + @"\uninstaller.exe");
                rk.SetValue("URLInfoAbout", "http://www.sprutcam.com");

                // VersionMajor gets the full CamVersion string and VersionMinor the string "0",
                // both stored as text rather than numbers.
                rk.SetValue("VersionMajor", PublicConstants.CamVersion);
                rk.SetValue("VersionMinor", "0");
                rk.Close();

                result = true;
            }
            catch(Exception e)
            {
                Logger.Error(e);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Удаляет раздел реестра HKEY_LOCAL_MACHINE\Software\Wow6432Node\DORNEZO.TECHNOLOGY
        /// </summary>
        /// <returns>true - если удалилось успешно. false - иначе</returns>
        public static bool DeleteMainRegistry()
        {
            // удалить ключ HKEY_LOCAL_MACHINE\Software\Wow6432Node\DORNEZO.TECHNOLOGY или HKEY_LOCAL_MACHINE\Software\DORNEZO.TECHNOLOGY
            bool result = false;
            try
            {
                // Opens the parent BasicRegKey and removes the DistribName subtree with all its
                // values and children. If the parent is missing, result stays false. If the
                // subtree is missing, DeleteSubKeyTree throws and the catch returns false.
                Microsoft.Win32.RegistryKey dornezoKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(PublicConstants.BasicRegKey, true);
                if (dornezoKey != null)
                {
                    dornezoKey.DeleteSubKeyTree(PublicConstants.DistribName);
                    dornezoKey.Close();
                    result = true;
                    Logger.Log("Delete main key. Success: " + result, Logger.LogMessageLevel.Info);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
                result = false;
            }
            
            return result;
        }

        /// <summary>
        /// Удаляет раздел с информацией о компоненте HKEY_LOCAL_MACHINE\Software\Wow6432Node\DORNEZO.TECHNOLOGY\Components\имя_компонента
        /// </summary>
        /// <param name="module">Имя компонента</param>
        /// <returns>true - если удалилось успешно. false - иначе</returns>
        public static bool DeleteComponentInfo(LocalModule module)
        {
            bool result = false;
            try
            {
                Microsoft.Win32.RegistryKey componentsSubKey = GetComponentsKey();
                if (componentsSubKey != null)
                {
                    // With throwOnMissingSubKey set to false, a module that has no key still
                    // counts as deleted and returns true. A key that still has child keys makes
                    // DeleteSubKey throw, giving false.
                    componentsSubKey.DeleteSubKey(module.Name, false);
                    componentsSubKey.Close();
                    result = true;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Удаляет информацию о деинсталяторе HKEY_LOCAL_MACHINE\ Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\DORNEZO.TECHNOLOGY
        /// </summary>
        /// <returns>true - если удалилось успешно. false - иначе</returns>
        public static bool DeleteUninstallInfo()
        {
            // удалить ключ HKEY_LOCAL_MACHINE\Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\DORNEZO.TECHNOLOGY
            bool result = false;
            try
            {
                // Opens the Uninstall parent rather than the entry itself, because DeleteSubKey
                // must be called on the parent.
                Microsoft.Win32.RegistryKey dornezoKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(PublicConstants.UninstallRegKey, true);
                if (dornezoKey != null)
                {
                    // DeleteSubKey without the second argument throws when the entry is missing or
                    // has child keys, so this returns false in those cases after logging.
                    dornezoKey.DeleteSubKey(PublicConstants.DistribName);
                    dornezoKey.Close();
                    result = true;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
                result = false;
            }

            return result;
        }
    }
}
