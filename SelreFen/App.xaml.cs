/*
 * Runs the uninstaller's startup. OnStartup clears the log and localizes strings.
 * Application_Startup then does nothing but shut down unless the process has administrator rights.
 * With them, it loads the embedded manifest, may force a Swiss culture, and reads command-line
 * switches into the static flags that MainWindow reads later, so CheckArgs runs before any window
 * is created. A copy whose path contains "temp" runs the uninstall itself, in a window or silently
 * under /s. Any other copy copies its exe into the temp folder, relaunches that copy elevated with
 * /s or /enablewarnings, and shuts itself down.
 */
using Localizer;
using SharedSources;
using SelreFen.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Windows;

namespace SelreFen
{
    public partial class App : Application
    {
        /// <summary>
        /// Set only by CheckArgs from /s. It picks the silent path here and in MainWindow, and is
        /// passed on as /s to the temp copy.
        /// </summary>
        public static bool SilentMode { get; set; } = false;
        public static bool ExtendedLogs { get; set; } = false;
        /// <summary>
        /// Set by /enablewarnings. An interactive relaunch always passes this switch, so that temp
        /// copy checks for a running CAM before uninstalling.
        /// </summary>
        public static bool ShowWarnings { get; set; } = false;
        /// <summary>
        /// Searched by GetLocalModuleByName and starts empty.
        /// </summary>
        public static List<LocalModule> LocalModules { get; set; } = new List<LocalModule>();
        public static bool Is64BitOperatingSystem { get; set; } = Environment.Is64BitOperatingSystem;

        /// <summary>
        /// The log source is set and the log cleared before anything is logged, and strings are
        /// localized before base.OnStartup raises the Startup event.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {     
            Logger.MsgSource = Logger.MessageSource.Unins;
            Logger.Clear();
            PublicConstants.LocalizeStrings();
            base.OnStartup(e);
        }

        /// <summary>
        /// Acts only for one fixed Duid. It picks it-CH or fr-CH when the current culture's English
        /// name starts with "it" or "fr" (e.g. "French (France)" gives fr-CH), otherwise de-CH. It
        /// then sets both culture and UI culture of the current thread.
        /// </summary>
        void ForceDealerCulture()
        {
            if (PublicConstants.Duid.Equals("CH_MySolutions"))
            {
                CultureInfo oldCult = Thread.CurrentThread.CurrentCulture;
                string sCultCode = "de-CH";
                if (oldCult != null)
                {
                    if (oldCult.EnglishName.ToLower().StartsWith("it"))
                    {
                        sCultCode = "it-CH";
                    }
                    else if (oldCult.EnglishName.ToLower().StartsWith("fr"))
                    {
                        sCultCode = "fr-CH";
                    }
                }
                CultureInfo newInfo = new CultureInfo(sCultCode);
                Logger.Log("Changed culture from " + oldCult.EnglishName + " to " + newInfo.EnglishName, Logger.LogMessageLevel.Info);
                Thread.CurrentThread.CurrentCulture = newInfo;
                Thread.CurrentThread.CurrentUICulture = newInfo;
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Logger.Log("Started Uninstaller", Logger.LogMessageLevel.Info);
            // Without administrator rights none of the startup steps below run, and the
            // uninstaller shuts down.
            if (IsAdministrator())
            {
                PublicConstants.LoadManifestParams(uninstaller.Properties.Resources.InstallerManifest);
                ForceDealerCulture();
                CheckArgs(e.Args);
                if (Assembly.GetEntryAssembly().Location.ToLower().Contains("temp"))
                {
                    Logger.Log("Uninstaller location from temp", Logger.LogMessageLevel.Info);
                    MainWindow toLoad = new MainWindow();
                    if (SilentMode)
                    {
                        toLoad.StartSilentUninstall();
                    }
                    else
                    {
                        toLoad.Show();
                        // Toggling Topmost lifts the window above others without leaving it pinned
                        // on top.
                        toLoad.Topmost = true;
                        toLoad.Topmost = false;
                        User32Connector.SetForegroundWindow();
                    }
                }
                else
                {
                    Logger.Log("Uninstaller NOT from temp, run my copy from temp", Logger.LogMessageLevel.Info);
                    // The temp copy is what gets relaunched. /s keeps it silent, and
                    // /enablewarnings makes an interactive run wait for a running CAM.
                    string _sourcePath = CopyMyExeToTemp();
                    string args = "";
                    if (SilentMode)
                    {
                        args = "/s";
                    }
                    else
                    {
                        args = "/enablewarnings";
                    }
                    if (File.Exists(_sourcePath))
                    {
                        ProcessStartInfo pi = new ProcessStartInfo()
                        {
                            FileName = _sourcePath,
                            Arguments = args,
                            UseShellExecute = true,
                            Verb = "runas"
                        };
                        // The shell starts the copy with the runas verb, so Windows may show an
                        // elevation prompt. A refused prompt or a failed start is swallowed, and
                        // this copy still shuts down.
                        using (Process p = new Process { StartInfo = pi })
                        {
                            try
                            {
                                Logger.Log("Starting " + pi.FileName + " " + pi.Arguments, Logger.LogMessageLevel.Info);
                                p.Start();
                            }
                            catch { }
                        }
                        // Shutdown is queued on the dispatcher, so it runs after the Startup
                        // handler returns.
                        Dispatcher.BeginInvoke(new Action(() => { Current.Shutdown(); }));
                    }
                }
            }
            else
            {
                Current.Shutdown();
            }
        }

        /// <summary>
        /// Each argument is compared case-insensitively, so /S and /s both match. Unknown arguments
        /// are ignored, and repeats just set the same flag again.
        /// </summary>
        static void CheckArgs(string[] args)
        {
            foreach (var item in args)
            {
                try
                {
                    var i = item.ToLower();
                    if (i.Equals("/s"))
                    {
                        SilentMode = true;
                        Logger.Log("Check silent: true", Logger.LogMessageLevel.Info);
                    }
                    else if (i.Equals("/verbose"))
                    {
                        ExtendedLogs = true;
                        Logger.Log("ExtendedLogs: true", Logger.LogMessageLevel.Info);
                    }
                    else if (i.Equals("/enablewarnings"))
                    {
                        ShowWarnings = true;
                        Logger.Log("finded param enablewarnings", Logger.LogMessageLevel.Info);
                    }

                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            }
        }

        /// <summary>
        /// Names are compared case-insensitively. Returns null when no module matches, as List.Find
        /// does for reference types.
        /// </summary>
        public static LocalModule GetLocalModuleByName(string wantedModuleName)
        {
            return LocalModules.Find(m => m.Name.ToLower().Equals(wantedModuleName.ToLower()));
        }

        /// <summary>
        /// Other processes named "uninstaller" are killed first, waiting up to 2 s each, since a
        /// running copy keeps its exe open and the overwriting copy below would fail. The current
        /// process is skipped by Id, and a process that exits or can't be killed is passed over.
        /// </summary>
        public static string CopyMyExeToTemp()
        {
            foreach (var process in Process.GetProcessesByName("uninstaller"))
            {
                try
                {
                    if (!Process.GetCurrentProcess().Id.Equals(process.Id))
                    {
                        process.Kill();
                        process.WaitForExit(2000);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            }
            var _sourcePath = Path.GetTempPath() + Path.GetFileName(Assembly.GetEntryAssembly().Location);
            File.Copy(Assembly.GetEntryAssembly().Location, _sourcePath, true);
            return _sourcePath;
        }

        public static void ExceptErrorDebug(Exception e)
        {
            Logger.Error(e);
        }

        /// <summary>
        /// Checks the current Windows token for the Administrators role. Under UAC an unelevated
        /// token does not count, so a start without elevation ends in Shutdown.
        /// </summary>
        public static bool IsAdministrator()
        {
            bool isAdmin;
            using (WindowsIdentity id = WindowsIdentity.GetCurrent())
            {
                WindowsPrincipal p = new WindowsPrincipal(id);
                isAdmin = p.IsInRole(WindowsBuiltInRole.Administrator);
            }
            return isAdmin;
        }
    }
}
