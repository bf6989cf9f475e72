/*
 * Registers and removes custom URL protocols in HKEY_CLASSES_ROOT so that a link can start the CAM
 * executable, the license manager GUI or the machine maker tool. Each protocol key name is a fixed
 * prefix plus LAUNCHER_NAME_END, which ties it to dealer, build type and version.
 * CreateOrUpdateLauncherProtocols decides which executables to register and calls
 * CreateOrUpdateProtocol for each one. DeleteLauncherProtocols calls DeleteProtocol for all three
 * names. Both helpers rely on IsProtocolExist, and every registry failure is logged and reported
 * as false rather than thrown.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace SharedSources
{
    public class LaunchProtocolRegistryHelper
    {
        /// <summary>
        /// Computed once when the type initializes, from the PublicConstants values at that moment.
        /// With Duid "En", a night build and CamVersion "17" it is "Ennb17Launcher". Underscores
        /// are dropped from the dealer id, and any other build type gives "rl".
        /// </summary>
        static readonly string LAUNCHER_NAME_END = PublicConstants.Duid.Replace("_", "") + (PublicConstants.Build == Builds.Types.Night? "nb":"rl") + PublicConstants.CamVersion + "Launcher";
        static readonly string PROTOCOL_NAME_DORNEZOCAM = "DornezoCAM";
        static readonly string PROTOCOL_NAME_MACHINEMAKER = "MachineMaker";
        static readonly string PROTOCOL_NAME_LICENSEMANAGER = "LicenseManager";

        /// <summary>
        /// The DornezoCAM and LicenseManager protocols depend only on camFn existing.
        /// LicenseManagerGUI.exe itself is not checked. MachineMaker is registered independently,
        /// whenever its exe exists.
        /// </summary>
        public static void CreateOrUpdateLauncherProtocols(string camFn)
        {
            Logger.Log("Start CreateOrUpdateLauncherProtocols", Logger.LogMessageLevel.Info);
            if (camFn != null && camFn.Length > 0 && File.Exists(camFn))
            {
                string appProtocolNameSCLauncher = PROTOCOL_NAME_DORNEZOCAM + LAUNCHER_NAME_END;
                CreateOrUpdateProtocol(appProtocolNameSCLauncher, camFn);

                string appProtocolNameLMLauncher = PROTOCOL_NAME_LICENSEMANAGER + LAUNCHER_NAME_END;
                // Only the path is built here, from the CAM executable's folder;
                // CreateOrUpdateProtocol registers it without checking that the file exists.
                string lmFn = Path.Combine(Path.GetDirectoryName(camFn), "LicenseManagerGUI.exe");
                CreateOrUpdateProtocol(appProtocolNameLMLauncher, lmFn);
            }
            else
            {
                Logger.Log(camFn + " not exist, skip create " + PROTOCOL_NAME_DORNEZOCAM + " and "+ PROTOCOL_NAME_LICENSEMANAGER + " Launchers", Logger.LogMessageLevel.Info);
            }
                string appProtocolNameMMLauncher = PROTOCOL_NAME_MACHINEMAKER + LAUNCHER_NAME_END;
                // The machine maker path comes from the PROGRAM_COMMON_APPDATA alias, so it
                // follows the folder AliasesHelper computed when it initialized.
                string mmFn = AliasesHelper.INSTANCE.GetPathByAliasName("PROGRAM_COMMON_APPDATA") + Path.DirectorySeparatorChar + "MachineMaker" + Path.DirectorySeparatorChar + "MachineMaker.exe";
                if (File.Exists(mmFn))
                {
                    CreateOrUpdateProtocol(appProtocolNameMMLauncher, mmFn);
                }
                else
                {
                    Logger.Log(mmFn + " not exist, skip create " + PROTOCOL_NAME_MACHINEMAKER + " Launcher", Logger.LogMessageLevel.Info);
                }
            Logger.Log("End CreateOrUpdateLauncherProtocols", Logger.LogMessageLevel.Info);
        }

        /// <summary>
        /// Removes all three keys whether or not their executables exist; DeleteProtocol skips keys
        /// that are absent.
        /// </summary>
        public static void DeleteLauncherProtocols()
        {
            Logger.Log("Start DeleteLauncherProtocols", Logger.LogMessageLevel.Info);
            string appProtocolNameSCLauncher = PROTOCOL_NAME_DORNEZOCAM + LAUNCHER_NAME_END;
            DeleteProtocol(appProtocolNameSCLauncher);

            string appProtocolNameMMLauncher = PROTOCOL_NAME_MACHINEMAKER + LAUNCHER_NAME_END;
            DeleteProtocol(appProtocolNameMMLauncher);

            string appProtocolNameLMLauncher = PROTOCOL_NAME_LICENSEMANAGER + LAUNCHER_NAME_END;
            DeleteProtocol(appProtocolNameLMLauncher);

            Logger.Log("End DeleteLauncherProtocols", Logger.LogMessageLevel.Info);
        }

        static bool CreateOrUpdateProtocol(string appProtocolName, string appExePath)
        {
            try
            {
                Logger.Log("Create registry for ProtocolName:" + appProtocolName + ", ExecutablePath: " + appExePath, Logger.LogMessageLevel.Info);
                bool result = false;
                // CreateSubKey opens an existing key or creates a new one, so repeat calls
                // overwrite the values and update the executable path. Writing here normally needs
                // administrator rights, and a refusal ends in the catch below.
                var appProtocolProperites = Registry.ClassesRoot.CreateSubKey(appProtocolName);
                try
                {
                    // The empty "URL Protocol" value is what marks the key as a URL protocol
                    // handler in Windows; the default value is only a description.
                    appProtocolProperites.SetValue(String.Empty, "URL:myprotocol");
                    appProtocolProperites.SetValue("URL Protocol", string.Empty);
                    var appProtocolOpenCommand = appProtocolProperites.CreateSubKey("shell\\open\\command");
                    // The launched program receives the full link text as the argument after "--".
                    appProtocolOpenCommand?.SetValue(String.Empty, "\"" + appExePath + "\" -- \"%1\"");
                    // Success is judged by reopening the key afterwards, not by the writes above.
                    result = IsProtocolExist(appProtocolName);
                    appProtocolOpenCommand.Close();
                }
                finally
                {
                    appProtocolProperites?.Close();
                }

                return result;
            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.Message, Logger.LogMessageLevel.Info);
                return false;
            }
        }

        static bool DeleteProtocol(string appProtocolName)
        {
            if (!IsProtocolExist(appProtocolName))
            {
                return false;
            }
            try
            {
                Logger.Log("Delete registry tree for ProtocolName:" + appProtocolName, Logger.LogMessageLevel.Info);

                // DeleteSubKeyTree also removes the shell\open\command subkeys under the key.
                Registry.ClassesRoot.DeleteSubKeyTree(appProtocolName);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.Message, Logger.LogMessageLevel.Info);
                return false;
            }
        }

        static bool IsProtocolExist(string appProtocolName)
        {
            try
            {
                Logger.Log("Start IsProtocolExist: " + appProtocolName, Logger.LogMessageLevel.Info);
                bool sucess = false;

                // The key is opened read-only and closed at once, because only whether it opens
                // matters.
                var appOldProtocolProperites = Registry.ClassesRoot.OpenSubKey(appProtocolName, false);
                if (appOldProtocolProperites != null)
                {
                    sucess = true;
                    appOldProtocolProperites.Close();
                }
                Logger.Log("IsProtocolExist: " + appProtocolName + " = " + sucess.ToString(), Logger.LogMessageLevel.Info);
                return sucess;
            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.Message, Logger.LogMessageLevel.Info);
                return false;
            }
        }
    }
}
