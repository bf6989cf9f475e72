using System;
using System.Windows;
using Microsoft.Win32;

namespace SharedSources
{
    public class LocalModule
    {
        /// <summary>
        /// Название модуля
        /// </summary>
        public string Name { get; set; } = "";
        /// <summary>
        /// Имя файла деинсталятора модуля(компонента)
        /// </summary>
        public string FilenarmeUninst { get; set; } = "";
        /// <summary>
        /// параметры командной строки для установки модуля в SILENT режиме
        /// ВАЖНО: параметры будут содержать _?=...., благодаря чему деинсталлятор сможет
        /// определить где лежат его файлы
        /// </summary>
        public string CmdLnInst { get; set; } = "";
        /// <summary>
        /// параметры командной строки для удаления модуля в SILENT режиме
        /// </summary>
        public string CmdLnUninst { get; set; } = "";
        /// <summary>
        /// В формате YYYY-MM-DD HH:Mm:SS, когда именно был установлен этот модуль 
        /// </summary>
        public string Timestamp { get; set; } = "";
        /// <summary>
        /// код модуля вида v2017
        /// </summary>
        public string Version { get; set; } = "";
        /// <summary>
        /// Ключ реестра в котором лежит информация непосредственно об модуле
        /// </summary>
        public string RegistryKey { get; set; } = "";
        /// <summary>
        /// Ключ реестра для MSI установки
        /// </summary>
        public string ProductCode { get; set; } = "";
        /// <summary>
        /// Путь установки
        /// </summary>
        public string Path { get; set; } = "";
        /// <summary>
        /// Технология установщика
        /// </summary>
        public InstallerTechnologies.InstallerTechnology InstallerTechnology { get; set; } = InstallerTechnologies.InstallerTechnology.NSIS;

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public LocalModule()
        {
        }

        /// <summary>
        /// Конструктор для инизиализации объекта оперируемого определением уже установленного компонента
        /// </summary>
        /// <param name="rk">Ключ реестра с информацией о компоненте</param>
        public LocalModule(Microsoft.Win32.RegistryKey rk)
        {
            // A failure on any value stops the remaining reads and is swallowed. Later properties
            // then keep their defaults, and nothing is logged.
            try
            {
                // Convert.ToString turns a missing registry value (null) into an empty string.
                CmdLnInst = Convert.ToString(rk.GetValue("CmdLine"));
                CmdLnUninst = Convert.ToString(rk.GetValue("uninstallParameters"));
                FilenarmeUninst = Convert.ToString(rk.GetValue("Remote"));
                Timestamp = Convert.ToString(rk.GetValue("timestamp"));
                Version = Convert.ToString(rk.GetValue("version"));
                ProductCode = Convert.ToString(rk.GetValue("ProductCode"));
                Path = Convert.ToString(rk.GetValue("Path"));
                // A missing or unrecognised technology value falls back to NSIS.
                InstallerTechnology = InstallerTechnologies.FromString(Convert.ToString(rk.GetValue("technology")));
                // Name is not read from the key. It stays empty unless the caller sets it.
                RegistryKey = rk.Name;
                Logger.Log("Loaded " + ToString(), Logger.LogMessageLevel.Info);
            }
            catch (Exception)
            {
            }
        }

        public bool NeedCheckUninstallTime()
        {
            // && binds tighter than ||. The check is needed for localization on the ru build, or
            // on any Windows 7 or virtual machine.
            if (PublicConstants.Duid.ToLower().Equals("ru") && Name.ToLower().Equals("localization") || OSHelper.IsWindows7() || OSHelper.IsVirtualMachine())
            {
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            // Path, ProductCode and installer technology are not included in this text.
            return "name=" + Name + "; filenameUninst=" + FilenarmeUninst + "; cmdLnInst=" + CmdLnInst + "; CmdLnUninst=" + CmdLnUninst + "; TimeStamp=" + Timestamp + "; version=" + Version + "; registryKey=" + RegistryKey;
        }
    }
}
