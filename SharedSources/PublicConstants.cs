/*
 * Holds the installer's global settings as mutable statics. The product, company, version, dealer
 * and build values start with built-in defaults, and LoadManifestParams overwrites them from the
 * manifest. Most paths and registry keys are properties recomputed on every access from these
 * current values, so they follow the manifest and the 32-bit switch. Updated_ExeName does not, and
 * neither do values that other classes capture during their own static initialization.
 * Enable32Installing and the InstallationFolder setter decide the install folder, and the nested
 * CommonUtils adds mutex and version-string helpers.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;

namespace SharedSources
{
	public class PublicConstants
	{

		private static string exeDir;
		public static string windowsVersion;
		public static string Vis_ProductName = "DornezoCAM";
		public static string Vis_Version = "17";
		public static string Vis_Edition = "beta";
		public static int InstallerVers { get; set; } = 17;
		public static string InnerDornezoCAMVersion = "17";
		public static string DornezoCAMExeFn { get; set; } = "";
		public static string CompanyName = "DornezoCAM Tech";
		public static string CamVersion = "17";
		public static string ContainerName { get; set; } = "private";
		public static string Duid = "En";
		public static Builds.Types Build = Builds.Types.Night;
		public static string ShortName = "DornezoCAM";
		public static string ExeName = "DornezoCAM";
		public static string PrivacyPolicyUrl = "https://cam-vendor.example/privacy-policy/";
		public static string UpdateUrl = "https://download.cam-vendor.example/links/CamBeta17Setup.exe";
		/// <summary>
		/// Built once when the type loads, from the values in effect then, so later changes made by
		/// LoadManifestParams do not reach it. With the defaults it is "DornezoCAM_En_17_Install".
		/// </summary>
		public static string Updated_ExeName = ExeName + "_" + Duid + "_" + CamVersion + "_Install";

		public static readonly string INSTALLATOR_USAGE_STATS_FLAG_TEMP_FILE = "SCUsageStatsFlag.txt";
		public static readonly string MAIN_MANIFEST_EXTENCION = "install";
		public static string MainManifestsName { get; } = "manifest." + MAIN_MANIFEST_EXTENCION;
		public  static readonly string API_KEY_GET_SIMPLE_LINK = "YOUR_API_KEY";
		public static readonly string camMutex = "DornezoCAM15_[8C5B4352-015D-4C8B-885D-22EBB81FBFA9]";
		public static readonly string camMutex1 = "Global/DornezoCAM15_[8C5B4352-015D-4C8B-885D-22EBB81FBFA9]";
		public static readonly string camMutex2 = @"Global\DornezoCAM15_[8C5B4352-015D-4C8B-885D-22EBB81FBFA9]";
		public static readonly string[] UNDISABABLE_MODULES = new string[] { "kernel", "kerneldeps", "author", "localization" };
		public static readonly string[] OPTIONAL_MODULES = new string[] { "projects", "help" };

		public static string Dornezo_ServerApi_URL = "https://www.cam-vendor.example/ServerApi/ApiPublic";
		public static string IsInsideDornezoOfficeURL { get; } = "http://builder.office.cam-vendor.example/checkinternal.html?nocache";
		public static string IsInsideDornezoOfficeURLControlValue { get; } = "{D19D01D9-F823-444E-A24D-035140AD7823}";



		public static string UninstallRegKey { get; } = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\";
		
		/// <summary>
		/// Settable, so the detected OS bitness can be overridden. Together with Force32Enabled it
		/// decides MainRegkey and BasicInstallFolder.
		/// </summary>
		public static bool Is64BitOperatingSystem { get; set; } = Environment.Is64BitOperatingSystem;
		public static bool Force32Enabled { get; set; } = false;
		private static string ChangedInstalFolder { get; set; } = "";


        private static DateTime GetLinkerTimestampUtc(Assembly assembly)
        {
            return GetLinkerTimestampUtc(assembly.Location);
        }
        private static DateTime GetLinkerTimestampUtc(string filePath)
        {
			// Reads the first 2048 bytes of the PE file. Offset 60 holds the offset of the PE
			// header. Eight bytes past that offset, after the 4-byte signature, the 2-byte machine
			// field and the 2-byte section count, is the linker timestamp in seconds since 1970
			// UTC. The header must lie within those 2048 bytes.
			var buffer = new byte[2048];

			using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				stream.Read(buffer, 0, buffer.Length);

			var pe_header_offset = BitConverter.ToInt32(buffer, 60);
			var linkerTimestamp = BitConverter.ToInt32(buffer, pe_header_offset + 8);

			var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			return epoch.AddSeconds(linkerTimestamp);
		}
		public static string DistribName
		{
			get
			{
				// ShortName "Name NB" and CamVersion "17" give "Name NB 17". This string feeds
				// TempFolder, MainRegkey and BasicInstallFolder.
				return ShortName + " " + CamVersion;
			}
		}

		public static string DistribNameLocalized
		{
			get
			{
				string res = Localizer.Localizer.GetLocalizedString("CAMName");
				// The DistribName fallback applies when the localizer has no "CAMName" string.
				if (res == null)
				{
					res = DistribName;
				}
				return res;
			}
		}

		public static string VersionTimeStamp
		{
			get
			{
				// Reads the entry executable's header on every access and formats the time in
				// local time as day-month-year hour:minute.
				var ts = GetLinkerTimestampUtc(Assembly.GetEntryAssembly());
				ts = ts.ToLocalTime();
				return ts.ToString("dd-MM-yy HH:mm") ?? "";
			}
		}

		public static string DornezoCAMExeFnDefault
		{
			get
			{
				// DornezoCAMExeFn must already hold a full path. With the default empty string,
				// GetDirectoryName throws.
				string dir = Path.GetDirectoryName(PublicConstants.DornezoCAMExeFn);
				return Path.Combine(dir, "sc.exe");
			}
		}

        public static string VersionsFolder
        {
			get
            {
				return "version-" + InnerDornezoCAMVersion;
            }
        }

		public static string TempFolder
		{
			get
			{
				// GetTempPath already ends with a separator, so none is added. With the defaults
				// this gives "<temp>\DornezoCAM 17 Installator".
				return Path.GetTempPath() + DistribName + " Installator";
			}
		}
		public static string LogFn
		{
			get
			{
				// InstallerVers 17 gives a file named SCInstaller_17.log in the temp folder; the
				// name follows InstallerVers, not CamVersion.
				return Path.GetTempPath() + @"\SCInstaller_" + InstallerVers.ToString() + ".log";
			}
		}
		public static string LicenseAgreementFileName
		{
			get
			{
				return TempFolder + @"\LicenseAgreement.rtf";
			}
		}
		public static string WindowsVersion
        {
            get
            {
				// The value is cached after the first successful read. A failed read leaves it
				// null, so the next access tries again. A 32-bit Windows has no Wow6432Node, and
				// its own key is read.
				if (windowsVersion == null)
				{
					try
					{
						string KeyPath = @"SOFTWARE\Wow6432Node\Microsoft\Windows NT\CurrentVersion";

						RegistryKey rk = Registry.LocalMachine;
						RegistryKey rsubKey = rk.OpenSubKey(KeyPath) ?? rk.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");

						windowsVersion = rsubKey.GetValue("ProductName").ToString();

						rsubKey.Close();
					}
					catch
					{
					}
				}
				return windowsVersion;
            }
            set => windowsVersion = value;
        }

        public static string ExeDir
        {
            get
            {
				if (exeDir == null)
				{
					try
					{
						// A failure leaves exeDir null, so the next access tries again. The setter
						// replaces the detected folder.
						exeDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
					}
					catch
					{
					}
				}
				return exeDir;
			}
            set => exeDir = value;
        }

		public static string ExternalLibsPath
        {
            get
            {
				// A folder under TempFolder whose path ends with a separator.
				return TempFolder + @"\Libs\";
            }
        }

		public static string MainRegkey
		{
			get
			{
				// With defaults this gives "SOFTWARE\DornezoCAM Tech\DornezoCAM 17". A forced
				// 32-bit install on a 64-bit OS names the WOW6432Node view explicitly instead.
				if (Is64BitOperatingSystem && Force32Enabled)
					return "SOFTWARE\\WOW6432Node\\" + CompanyName + "\\" + DistribName;
				return BasicRegKey + DistribName;
			}
		}

		public static string BasicRegKey
        {
            get
            {
				return "SOFTWARE\\" + CompanyName + "\\";
			}
        }

		public static string InstallationFolder
		{
			get
			{
				// An empty ChangedInstalFolder means the default folder applies. Setting the default
				// clears it, so the default then follows the bitness again.
				if (!ChangedInstalFolder.Equals(""))
				{
					return ChangedInstalFolder;
				}
				else
					return BasicInstallFolder;
			}
			set
			{
				// A null value throws NullReferenceException here.
				if (!value.Equals(BasicInstallFolder))
					ChangedInstalFolder = value;
				else
					ChangedInstalFolder = "";
			}
		}

		private static string BasicInstallFolder
		{
			get
			{
				// The plain ProgramFiles branches give the native folder only in a 64-bit process.
				// A 32-bit process on 64-bit Windows gets the x86 folder from ProgramFiles.
				if (Is64BitOperatingSystem && !Force32Enabled)
				{
					return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\" + CompanyName + "\\" + DistribName;
				}
				else if (Is64BitOperatingSystem && Force32Enabled)
				{
					return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\" + CompanyName + "\\" + DistribName;
				}
				else
				{
					return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\" + CompanyName + "\\" + DistribName;
				}
			}
		}

		public static RegistryKey MainRegistryKey
		{
			get
			{
				// The key is opened writable on each access. The result is null when the key does
				// not exist, and the caller must close what it receives.
				return Registry.LocalMachine.OpenSubKey(MainRegkey, true);
			}
		}

        public static class CommonUtils
        {
			public static bool IsMutexOwned(string key)
			{
				try
				{
					// Returns true whenever a mutex with that name exists, whoever holds it, and
					// closes the handle at once. Not found, access denied or any other error gives
					// false.
					System.Threading.Mutex mutex = System.Threading.Mutex.OpenExisting(key);
					mutex.Close();
					return true;
				}
				catch (Exception e)
				{
					return false;
				}
			}
			public static int ExtractRevision(string versionStr)
			{
				string revision = versionStr;
				try
				{
					revision = revision.Substring(revision.LastIndexOf(".") + 1);    //23.5.10.0
				}
				catch (Exception e)
				{
				}
				int res;
				if (!Int32.TryParse(revision, out res))
				{
					res = -1;
				}
				return res;
			}
		}
		/// <summary>
		/// Points the Strings resources at the current culture, and sets it as this thread's culture and UI culture.
		/// </summary>
		public static void LocalizeStrings()
		{
			try
			{
				CultureInfo currentCult = System.Globalization.CultureInfo.CurrentCulture;
				Logger.Log("Language: " + currentCult, Logger.LogMessageLevel.Info);
				Localizer.Localizer.SetLocalizationCulture(currentCult);
				Thread.CurrentThread.CurrentCulture = currentCult;
				Thread.CurrentThread.CurrentUICulture = currentCult;
			}
			catch (Exception e)
			{
				Logger.Error(e);
			}
		}
		public static void Enable32Installing()
		{
			try
			{
				// On 32-bit Windows nothing changes, because the default folder is already the
				// only Program Files.
				if (Environment.Is64BitOperatingSystem)
				{
					Logger.Log("OS is x64. Change install dir to 'Program Files (x86)'", Logger.LogMessageLevel.Info);
					Force32Enabled = true;
				}
			}
			catch (Exception e)
			{
				Logger.Error(e);
			}
		}

		public static void LoadManifestParams(string manifestContent)
		{
			try
			{
				// This must run before the getters and other classes read these fields. Each key
				// falls back to the value its field already holds, so a manifest that lacks a key
				// keeps that value.
				InstallerManifestHelper.SetManifestContent(manifestContent);
				ExeName = InstallerManifestHelper.LoadParamFromManifest(InstallerManifestHelper.HeaderSection, "ExeName", ExeName);
				CompanyName = InstallerManifestHelper.LoadParamFromManifest(InstallerManifestHelper.HeaderSection, "CompanyName", CompanyName);
				CamVersion = InstallerManifestHelper.LoadParamFromManifest(InstallerManifestHelper.HeaderSection, "CamVersion", CamVersion);
				// Build is read before ShortName so that a night build, including one kept from
				// the default Build, gets " NB" appended to the name.
				Build = Builds.GetBuildByString(InstallerManifestHelper.LoadParamFromManifest(InstallerManifestHelper.HeaderSection, "Build", GetBuildString()));
				ShortName = InstallerManifestHelper.LoadParamFromManifest(InstallerManifestHelper.HeaderSection, "ShortName", ShortName);
				if (Build == Builds.Types.Night)
				{
					ShortName += " NB";
				}
				Duid = InstallerManifestHelper.LoadParamFromManifest(InstallerManifestHelper.HeaderSection, "Duid", Duid);
				UpdateUrl = InstallerManifestHelper.LoadParamFromManifest(InstallerManifestHelper.HeaderSection, "UpdateURL", UpdateUrl);

				Vis_ProductName = InstallerManifestHelper.LoadParamFromManifest(InstallerManifestHelper.VisualizationSection, "ProductName", Vis_ProductName);
				Vis_Version = InstallerManifestHelper.LoadParamFromManifest(InstallerManifestHelper.VisualizationSection, "Version", Vis_Version);
				Vis_Edition = InstallerManifestHelper.LoadParamFromManifest(InstallerManifestHelper.VisualizationSection, "Edition", Vis_Edition);
			}
            catch (Exception e)
            {
				Logger.Error(e);
            }
        }

		public static string GetBuildString()
        {
			return Builds.GetStringValueByBuild(PublicConstants.Build);
		}

	}


}
