using System;
using System.Management;

namespace SharedSources
{
    /// <summary>
    /// Диагностика ОС
    /// </summary>
    public class OSHelper
    {
        /// <summary>
        /// Определяет является ли ОС Windows 7
        /// </summary>
        public static bool IsWindows7()
        {
            try
            {
                // A failure reading the version string, such as a null value, counts as not
                // Windows 7.
                if (PublicConstants.WindowsVersion.Trim().ToLower().StartsWith("windows 7"))
                {
                    return true;
                }
                return false;
            }
            catch(Exception)
            {
                return false;
            }            
        }

        /// <summary>
        /// Определяет является ли текущая ОС виртуальной машиной
        /// </summary>
        public static bool IsVirtualMachine()
        {
            // на самом деле это не информация о виртуальной машине, это информация о том, что инсталлятор запущен в песочнице, потому, что 
            // песочница это тоже виртуальная машина

            try
            {
                // Any failure in the query or in reading Manufacturer or Model is treated as not
                // virtual.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_ComputerSystem"))
                using (ManagementObjectCollection items = searcher.Get())
                    foreach (var item in items)
                    {

                        string manufacturer = item["Manufacturer"].ToString().ToLower();
                        // Microsoft machines count only when the model contains VIRTUAL in any
                        // case. VMware is matched anywhere in the manufacturer.
                        if ((manufacturer == "microsoft corporation" && item["Model"].ToString().ToUpperInvariant().Contains("VIRTUAL"))
                                || manufacturer.Contains("vmware")
                                || item["Model"].ToString() == "VirtualBox")
                        {
                            return true;
                        }
                    }
                // An empty result or no matching entry means not virtual.
                return false;
            }
            catch (Exception)
            {
                return false;
            }            
        }
    }
}
