using SharedSources;
using EvreRix.Helpers;
using EvreRix.Helpers.Modules;
using EvreRix.Helpers.Web;
using EvreRix.Models;
using EvreRix.Models.DornezoServerApi;
using EvreRix.Models.Slider;
using EvreRix.Models.TaskBar;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

namespace EvreRix
{
    public partial class App : Application
    {
        public static bool SilentMode { get; set; } = false;
        public static bool ExtendedLogs { get; set; } = false;
        /// <summary>
        /// Dist mode: the modules are downloaded into an offline installer folder, not installed.
        /// </summary>
        public static bool CreationModeEnabled { get; set; } = false;
        public static bool OfflineInstall { get; set; } = false;
        public static bool InsideDornezoTechOffice { get; set; } = false;
        public static bool HaveInternetConnection { get; set; } = false;
        public static bool DornezoCAMInstalled { get; set; } = false;
        public static bool CreateShortcutOnDesktop { get; set; } = true;
        public static string CustomManifestFile { get; set; } = null;
        public static PersonSignResponse SignResponse { get; set; } = null;
        public static long RequiredSize { get; set; } = 0;
        public static List<RemoteModule> RemoteModules { get; set; } = new List<RemoteModule>();
        public static List<RemoteModule> OfflineModules { get; set; } = new List<RemoteModule>();
        public static List<RemoteModule> RCModules { get; set; } = new List<RemoteModule>();
        public static List<LocalModule> LocalModules { get; set; } = new List<LocalModule>();
        public static List<string> FoldersToDeletion { get; set; } = new List<string>();
        public static MainWindow MainAppWindow { get; set; }
        public static FeedbackWindow FeedbackWindow { get; set; }
        public static TaskBarInfo TaskBarInfo { get; set; }

        /// <summary>
        /// Set when a freshly downloaded installer was started by the one before it.
        /// </summary>
        static bool StartedByInstallator = false;

        /// <summary>
        /// base.OnStartup raises Startup, so Application_Startup runs after the log source is set,
        /// the log is cleared and the localizer culture is set.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            Logger.MsgSource = Logger.MessageSource.Inst;
            Logger.Clear();
            PublicConstants.LocalizeStrings();
            base.OnStartup(e);
        }

        /// <summary>
        /// The manifest is loaded before anything reads AliasesHelper.INSTANCE or
        /// LaunchProtocolRegistryHelper, which keep the values they first see. The pages read
        /// SilentMode and HaveInternetConnection when MainWindow is first used, so both are set
        /// before it is made.
        /// </summary>
        private async void Application_Startup(object sender, StartupEventArgs e)
        {
            Logger.Log("Started Installer", Logger.LogMessageLevel.Info);
            PublicConstants.LoadManifestParams(EvreRix.Properties.Resources.InstallerManifest);
            Directory.CreateDirectory(PublicConstants.TempFolder);
            LoadInstallerImages();
            CheckArgs(e.Args);
            SCModifierHelper.InitSCModifier(EvreRix.Properties.Resources.SCModifier_DornezoCAM17);

            HaveInternetConnection = SignInHelper.HaveInternetConnection();
            Logger.Log("HaveInternetConnection: " + HaveInternetConnection, Logger.LogMessageLevel.Info);
            if (HaveInternetConnection)
            {
                InsideDornezoTechOffice = CheckIsInsideDornezoOffice();
                Logger.Log("InsideDornezoTechOffice: " + InsideDornezoTechOffice, Logger.LogMessageLevel.Info);
            }
            LoadOfflineModules();

            // A newer installer is downloaded and started in place of this one, unless this one is
            // that newer installer or has nothing to download it with.
            InstallatorLoading loading = null;
            if (!StartedByInstallator && !SilentMode && !CreationModeEnabled && !OfflineInstall && HaveInternetConnection)
            {
                loading = new InstallatorLoading();
                loading.Show();
                if (await loading.PrepareInstallator())
                {
                    Shutdown();
                    return;
                }
            }

            MainAppWindow = new MainWindow();
            MainWindow = MainAppWindow;
            TaskBarInfo = new TaskBarInfo(MainAppWindow.TaskBarInstallProgress);
            FeedbackWindow = new FeedbackWindow();
            loading?.Close();
            if (SilentMode)
            {
                MainAppWindow.StartSilentInstall();
            }
            else
            {
                MainAppWindow.Show();
                EvreRix.MainWindow.SignInPage.ShowCustomManifest();
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            foreach (string folder in FoldersToDeletion)
            {
                try
                {
                    Directory.Delete(folder, true);
                }
                catch { }
            }
        }

        /// <summary>
        /// Matching is case-insensitive. Unknown arguments are ignored.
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
                    else if (i.Equals("dist"))
                    {
                        CreationModeEnabled = true;
                        Logger.Log("CreationModeEnabled: true", Logger.LogMessageLevel.Info);
                    }
                    else if (i.Equals("/force32"))
                    {
                        PublicConstants.Enable32Installing();
                    }
                    else if (i.Equals("startinstallator"))
                    {
                        StartedByInstallator = true;
                        Logger.Log("Started by installator", Logger.LogMessageLevel.Info);
                    }
                    else if (i.StartsWith("/exedir="))
                    {
                        PublicConstants.ExeDir = item.Substring("/exedir=".Length);
                        Logger.Log("ExeDir: " + PublicConstants.ExeDir, Logger.LogMessageLevel.Info);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            }
        }

        /// <summary>
        /// The slides of the install page and the logo, from the manifest's [InstallerImages]
        /// section and its "Slide" + N sections. Image values are absolute URIs.
        /// </summary>
        static void LoadInstallerImages()
        {
            try
            {
                if (!InstallerManifestHelper.SectionExists(InstallerManifestHelper.InstallerImagesSection))
                    return;
                int slidesCount = int.Parse(InstallerManifestHelper.LoadParamFromManifest(InstallerManifestHelper.InstallerImagesSection, InstallerManifestHelper.SlidesCountKey, "0"));
                for (int i = 1; i <= slidesCount; i++)
                {
                    string section = InstallerManifestHelper.SlideSection + i;
                    string image = InstallerManifestHelper.LoadParamFromManifest(section, InstallerManifestHelper.SlideImageKey, "");
                    Pages.Install.customSlider.Slides.Add(new Slide(new Uri(image),
                        InstallerManifestHelper.LoadParamFromManifest(section, InstallerManifestHelper.SlideHeaderKey, ""),
                        InstallerManifestHelper.LoadParamFromManifest(section, InstallerManifestHelper.SlideDescriptionKey, ""),
                        InstallerManifestHelper.LoadParamFromManifest(section, InstallerManifestHelper.SlideLinkKey, ""),
                        image.ToLower().EndsWith(".svg") ? Slide.ImageFormat.svg : Slide.ImageFormat.png));
                }
                Pages.Install.customSlider.SetChangeInterval(int.Parse(InstallerManifestHelper.LoadParamFromManifest(InstallerManifestHelper.InstallerImagesSection, InstallerManifestHelper.ChangeIntervalKey, "20")));
                string logo = InstallerManifestHelper.LoadParamFromManifest(InstallerManifestHelper.InstallerImagesSection, InstallerManifestHelper.LogoImageKey, "");
                if (logo.Length > 0)
                    Pages.Controls.CAMLogo.ImageCamLogoUri = new Uri(logo);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// An offline installer folder, as dist mode writes it, holds
        /// Modules\&lt;Duid&gt;\manifest.install beside the exe. Its module paths are relative to
        /// that folder, so it becomes the current directory.
        /// </summary>
        static void LoadOfflineModules()
        {
            try
            {
                string manifest = Path.Combine(PublicConstants.ExeDir, "Modules", PublicConstants.Duid, PublicConstants.MainManifestsName);
                if (File.Exists(manifest))
                {
                    Logger.Log("Found offline manifest " + manifest, Logger.LogMessageLevel.Info);
                    Directory.SetCurrentDirectory(PublicConstants.ExeDir);
                    OfflineModules = RemoteModulesManager.GetOfflineModulesListByManifest(manifest, PublicConstants.Build);
                    OfflineInstall = OfflineModules.Count > 0;
                    Logger.Log("OfflineInstall: " + OfflineInstall, Logger.LogMessageLevel.Info);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// The dealer sign-in is shown only for a night build installed online from outside the
        /// office: its scope is the night builds'. An offline install has no server to ask.
        /// </summary>
        public static bool CheckIfNeedHideAuthorizeBox()
        {
            return !(PublicConstants.Build == Builds.Types.Night && !OfflineInstall && !InsideDornezoTechOffice);
        }

        /// <summary>
        /// True only when the office page answers with the control value. Any failure is false.
        /// </summary>
        public static bool CheckIsInsideDornezoOffice()
        {
            try
            {
                using (var client = new CustomWebClient { Timeout = TimeSpan.FromSeconds(3) })
                {
                    return client.DownloadString(PublicConstants.IsInsideDornezoOfficeURL).Trim().Equals(PublicConstants.IsInsideDornezoOfficeURLControlValue);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Case-insensitive name match; returns null when no module matches.
        /// </summary>
        public static RemoteModule GetRemoteModuleByName(string wantedModuleName)
        {
            return RemoteModules.Find(m => m.Name.ToLower().Equals(wantedModuleName.ToLower()));
        }

        public static RemoteModule GetOfflineModuleByName(string wantedModuleName)
        {
            return OfflineModules.Find(m => m.Name.ToLower().Equals(wantedModuleName.ToLower()));
        }

        public static int GetTotalModulesCountToInstall(List<RemoteModule> modules)
        {
            return modules.Count(m => m.NeedInstall);
        }

        /// <summary>
        /// Ends every running uninstaller and waits up to 2 s for each, since a running one keeps
        /// %TEMP%\uninstaller.exe open and it could not be written.
        /// </summary>
        public static void CheckForRunnedUninstaller()
        {
            foreach (var process in Process.GetProcessesByName("uninstaller"))
            {
                try
                {
                    process.Kill();
                    process.WaitForExit(2000);
                }
                catch (Exception e)
                {
                    ExceptErrorDebug(e);
                }
            }
        }

        public static void ExceptErrorDebug(Exception e)
        {
            Logger.Error(e);
        }
    }
}
