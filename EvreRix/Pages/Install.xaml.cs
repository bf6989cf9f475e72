/*
 * Runs the install page: a background task waits for the running application to close, removes an
 * earlier installation with an embedded uninstaller, then downloads or checks each module's
 * installer and queues it in a locked shared list. A second polling task takes modules from that
 * list, runs their installers and, once the installed count reaches the expected total, writes
 * registry data, the uninstaller, the EULA and a shortcut. In creation mode the downloads instead
 * fill the install folder with ini manifests and a copy of this program. Flags such as
 * CancelPressed coordinate both tasks with the discard action, and UI updates go through the
 * Dispatcher.
 */
using MahApps.Metro.Controls;
using SharedSources;
using static SharedSources.InstallerTechnologies;
using SharpVectors.Converters;
using EvreRix.Helpers;
using EvreRix.Helpers.FileSystem;
using EvreRix.Helpers.Modules;
using EvreRix.Helpers.View;
using EvreRix.Helpers.Web;
using EvreRix.Models;
using EvreRix.Models.Slider;
using EvreRix.View;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using IWshRuntimeLibrary;
using INIFileParser;
using File = System.IO.File;

namespace EvreRix.Pages
{
    /// <summary>
    /// Логика взаимодействия для Install.xaml
    /// </summary>
    public partial class Install : Page
    {
        /// <summary>
        /// Static, so every Install page shares one slide list and timer; PrepareInstall binds it
        /// to the selector and starts it.
        /// </summary>
        public static CustomSlider customSlider = new CustomSlider();
        /// <summary>
        /// Hand-over list between DownloadProcess, which adds checked installers, and the task in
        /// InstallProcess, which installs the item at index 0 and removes it afterwards; adds and
        /// removes take a lock on the list itself.
        /// </summary>
        private readonly List<RemoteModule> ModulesToInstall = new List<RemoteModule>();
        /// <summary>
        /// Keeps the install task's polling loop alive; set true before downloads in install mode
        /// and cleared when cancel is seen during a download or after the last module is installed.
        /// </summary>
        private bool NeedInstallModules = false;
        /// <summary>
        /// Set by StartDiscardChangesProcess and checked by the download, retry and wait loops;
        /// StartUninstallProcess sets it for its own duration and then restores the earlier value.
        /// </summary>
        public bool CancelPressed = false;
        /// <summary>
        /// True while the install task handles a queued module; StartDiscardChangesProcess waits
        /// for it to drop, so the discard starts only between modules.
        /// </summary>
        public bool InstallProcessWorking = false;
        /// <summary>
        /// Counts finished installs; compared with TotalModulesCountToInstall to decide when the
        /// whole install is complete.
        /// </summary>
        private int CurInstalledModules = 0;
        /// <summary>
        /// Expected number of installs; it starts as the count of modules to install and is lowered
        /// for each module that is skipped, not found, fails its MD5 check or throws while
        /// installing, so completion is still reached.
        /// </summary>
        private int TotalModulesCountToInstall = 0;
        /// <summary>
        /// When set and an RC list exists, DownloadProcess replaces the remote module list with
        /// App.RCModules before anything else reads it.
        /// </summary>
        public bool InstallRCModules = false;
        /// <summary>
        /// Raised by StartDiscardChangesProcess in creation mode together with CancelPressed.
        /// </summary>
        public bool CreatingOfflineInstallerCanceled = false;
        /// <summary>
        /// Starts true and is held false only while DownloadProcess is building an offline
        /// installer.
        /// </summary>
        public bool CreatingOfflineInstallerCompleted = true;

        public Install()
        {
            InitializeComponent();
            // The read-more link opens an online page, so it is hidden without a connection;
            // Hidden rather than Collapsed keeps its layout space.
            readMoreLink.Visibility = App.HaveInternetConnection ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Entry point for the page: binds the shared slides to the selector, restarts the
        /// slideshow at the first slide with this page's tick handler, shows the cancel button and
        /// starts the install task.
        /// </summary>
        public void PrepareInstall()
        {
            sliderSelector.ItemsSource = customSlider.Slides;
            customSlider.CurrentSlide = 0;
            customSlider.SetTimerEventHander(new EventHandler(this.TimerImageChange_Tick));
            customSlider.StartTimer();
            // Shows slide 0 at once instead of waiting for the first timer tick.
            PlaySlideShow();
            App.MainAppWindow.SetButtonCancelVisible();
            StartInstallTask();
        }

        /// <summary>
        /// Chooses between building an offline installer and a normal install; both run on a
        /// thread-pool task, so each UI change they make goes through the Dispatcher.
        /// </summary>
        public void StartInstallTask()
        {
            if (App.CreationModeEnabled)
            {
                // Creation mode has no install phase, so the install label and bar are hidden.
                installingStateLabel.Visibility = Visibility.Hidden;
                installingPBar.Visibility = Visibility.Hidden;
                Task.Factory.StartNew(() =>
                {
                    DownloadProcess();
                });
            }
            else
            {
                Task.Factory.StartNew(() =>
                {
                    Logger.Log("Check for runned SpruCAM");
                    // Skipped in silent and creation modes; otherwise the page shows a prompt and
                    // polls once a second until the application's process is gone, holding the
                    // whole install until then.
                    if (!App.SilentMode && !App.CreationModeEnabled && ProcessScaner.CamIsLaunched(RegistryHelper.GetCAMExeFileName()))
                    {
                        ShowCloseCAMGrid();
                        App.TaskBarInfo.ShowPauseInstall();
                        while (ProcessScaner.CamIsLaunched(RegistryHelper.GetCAMExeFileName()))
                            Thread.Sleep(1000);
                        HideCloseCAMGrid();
                    }

                    // An existing installation is removed before downloading;
                    // StartUninstallProcess blocks until the uninstaller exits, and in silent mode
                    // it runs without the uninstall view.
                    if (App.DornezoCAMInstalled)
                    {
                        if (!App.SilentMode)
                        {
                            ShowUninsGrid();
                        }
                        StartUninstallProcess();
                    }

                    // Runs on the same task after the wait and the uninstall, so downloads do not
                    // overlap them.
                    DownloadProcess();
                });
            }
        }

        /// <summary>
        /// Downloads or checks every module, driving the rest of the process from the calling task
        /// thread. Install mode first reorders the modules, takes the three named mutexes and
        /// starts InstallProcess so installs run alongside downloads; creation mode writes ini
        /// manifests instead. Modules are then read from the offline list or downloaded one by one
        /// with retries, and each checked file is queued for install. Finally the mutexes are
        /// released, or in creation mode the output folder is completed or deleted on cancel.
        /// </summary>
        public void DownloadProcess()
        {
            Logger.Log("Runned processes: " + ProcessScaner.GetProcessListJson());

            ShowInstallGrid();

            // The swap is done in place on App.RemoteModules, so PrepareForInstall, the byte total
            // and the download loop below all see the RC list.
            if (InstallRCModules && App.RCModules.Count > 0)
            {
                App.RemoteModules.Clear();
                App.RemoteModules.AddRange(App.RCModules);
            }

            // These locals are captured by the WebClient event handlers below, which set them
            // while the download loop polls them.
            bool errorInDownload = false;
            bool isDownloading = false;
            int modIndex = -1;
            long allBytesToDownload = 0;
            long curBytesDownloaded = 0;
            long lastBytesReceived = 0;

            // Created only in install mode; they stay null in creation mode, and the release code
            // at the end runs only in install mode.
            Mutex camMutex = null;
            Mutex camMutex1 = null;
            Mutex camMutex2 = null;

            // Both modes write into this folder, so it is created first.
            if (!Directory.Exists(PublicConstants.InstallationFolder))
            {
                Directory.CreateDirectory(PublicConstants.InstallationFolder);
            }

            if (App.CreationModeEnabled)
            {
                // Cleared here and set back to true only after a successful build, so it stays
                // false after a cancelled build.
                CreatingOfflineInstallerCompleted = false;
                NeedInstallModules = false;
                // In creation mode the progress total is App.RequiredSize rather than the sum of
                // module sizes used for installs.
                allBytesToDownload = App.RequiredSize;

                // Modules already gathered in the offline temp folder are reused: the whole parent
                // of that folder is copied into InstallationFolder\Modules, which is then opened
                // to full control for everyone.
                if (Directory.Exists(RemoteModulesManager.OfflineInstallerTempFolder))
                {
                    var path = PublicConstants.InstallationFolder + "\\Modules";
                    if(!Directory.Exists(path))
                        Directory.CreateDirectory(path);

                    FilesDirectoryHelper.CopyFilesRecursively(Directory.GetParent(RemoteModulesManager.OfflineInstallerTempFolder).FullName, path);
                    SCModifierHelper.SetFullControlPermissionsToEveryone(path);
                }

                // One manifest shared by all modules, kept under Modules\<Duid>; each module gets
                // one key in each of three sections pointing to its own ini.
                string manifestPath = PublicConstants.InstallationFolder + "\\Modules\\" + PublicConstants.Duid + "\\manifest.install";

                foreach (RemoteModule rm in App.RemoteModules)
                {
                    // Paths are relative with forward slashes. Example: module kernel whose
                    // Filename ends in .MSI gives ini Modules/kernel/kernel.ini and file
                    // Modules/kernel/kernel.msi; any other ending gives .exe.
                    string ini_path = "Modules/" + rm.Name + "/" + rm.Name + ".ini";
                    string extension = ".exe";
                    if (rm.Filename.ToLower().EndsWith(".msi"))
                    {
                        extension = ".msi";
                    }

                    string file_path = "Modules/" + rm.Name + "/" + rm.Name + extension;

                    INIFile.IniWriteValue("Modules_night", rm.Name, ini_path, manifestPath);               // игнорирование справочки манифеста для sccam
                    INIFile.IniWriteValue("Modules_release", rm.Name, ini_path, manifestPath);             // игнорирование справочки манифеста для sccam
                    INIFile.IniWriteValue("Modules_release_candidat", rm.Name, ini_path, manifestPath);    // игнорирование справочки манифеста для sccam
                    // The per-module ini records file, size and MD5 under bin64 plus version and
                    // timestamp, all taken from the module entry.
                    INIFile.IniWriteValue("bin64", "file", file_path, PublicConstants.InstallationFolder + "/" + ini_path);
                    INIFile.IniWriteValue("bin64", "size", rm.Size.ToString(), PublicConstants.InstallationFolder + "/" + ini_path);
                    INIFile.IniWriteValue("bin64", "MD5", rm.Md5, PublicConstants.InstallationFolder + "/" + ini_path);
                    INIFile.IniWriteValue("common", "version", rm.Version, PublicConstants.InstallationFolder + "/" + ini_path);
                    INIFile.IniWriteValue("build", "Timestamp", rm.TimeStamp, PublicConstants.InstallationFolder + "/" + ini_path);
                }
            }
            else
            {
                // Install mode: the install task started below keeps polling while this flag is
                // set.
                NeedInstallModules = true;
                // The progress total is the sum reported for the remote list; the download handler
                // computes percent against it.
                allBytesToDownload = RemoteModulesManager.GetTotalBytesToDownload(App.RemoteModules);

                Logger.Log("Install new modules: " + App.RemoteModules.Count.ToString());

                // Puts author, kernel and kerneldeps at the front of whichever list is used, so
                // those installers are downloaded and installed first.
                PrepareForInstall(App.OfflineInstall);
                // Install info is written before any module is installed; InstallProcess reads the
                // ExecuteCommand value back from the registry at the end.
                RegistryHelper.WriteInstallInfo();

                // Waits, polling once a second, until none of the three named mutexes is reported
                // as owned, and only then creates them.
                while (PublicConstants.CommonUtils.IsMutexOwned(PublicConstants.camMutex) || PublicConstants.CommonUtils.IsMutexOwned(PublicConstants.camMutex1) || PublicConstants.CommonUtils.IsMutexOwned(PublicConstants.camMutex2))                
                {
                    Thread.Sleep(1000);
                }

                try
                {
                    // initiallyOwned is true; if a mutex of that name already exists the call
                    // still succeeds but this thread does not own it. A creation failure is
                    // ignored and leaves that field and the ones after it null.
                    camMutex = new Mutex(true, PublicConstants.camMutex);
                    camMutex1 = new Mutex(true, PublicConstants.camMutex1);
                    camMutex2 = new Mutex(true, PublicConstants.camMutex2);
                }
                catch (Exception ex)
                {

                }

                
                // Starts the consuming task now, before any module is queued; it polls
                // ModulesToInstall and installs modules while the downloads below continue.
                InstallProcess();
            }

            if (App.OfflineInstall)
            {
                // Offline installs use files already on disk: the count starts from the offline
                // list and drops for each needed module whose file is missing or fails its MD5
                // check, so only checked files are queued.
                TotalModulesCountToInstall = App.GetTotalModulesCountToInstall(App.OfflineModules);
                SwitchDownloadPBarEnabled(false);
                // Nothing is downloaded, so the bar is filled at once without animation;
                // Double.MaxValue is clamped to 100 by GetCorrectDownloadValue.
                ChangeDownloadProgress(Double.MaxValue, false);
                ChangeDownloadProgressLabel(Localizer.Properties.Strings.MsgOfflineModulesChecked);

                foreach (var rm in App.OfflineModules)
                {
                    if (File.Exists(rm.Filename) && rm.NeedInstall)
                    {
                        Logger.Log("Found " + rm.Filename);
                        Logger.Log("Check md5 " + rm.Filename);
                        if (rm.IsValidMD5())
                        {
                            Logger.Log("MD5 is valid ");
                            lock (ModulesToInstall) ModulesToInstall.Add(rm);
                        }
                        else
                        {
                            TotalModulesCountToInstall--;
                        }
                    }
                    else if (rm.NeedInstall)
                    {
                        TotalModulesCountToInstall--;
                    }
                }
            }
            else
            {
                // Online installs download each module that needs installing, in list order, with
                // one WebClient per module.
                TotalModulesCountToInstall = App.GetTotalModulesCountToInstall(App.RemoteModules);
                SwitchDownloadPBarEnabled(true);
                ChangeDownloadProgressLabel("Init");
                foreach (RemoteModule curRm in App.RemoteModules)
                {
                    if (!curRm.NeedInstall) continue;
                    // Checked once per module: on cancel nothing more is queued and anything still
                    // waiting to install is dropped.
                    if (CancelPressed)
                    {
                        lock (ModulesToInstall) ModulesToInstall.Clear();
                        break;
                    }

                    modIndex++;
                    // The same client serves the x64 file and every retry for this module; its
                    // handlers close over curRm and the shared counters, and it is disposed once
                    // the module is done.
                    var wcl = new WebClient();
                    wcl.DownloadProgressChanged += ((s, e) =>
                    {
                        App.MainAppWindow.HideErrorInForm();

                        // A cancel seen during progress also ends the install task's loop and
                        // aborts this transfer.
                        if (CancelPressed)
                        {
                            NeedInstallModules = false;
                            wcl.CancelAsync();
                        }

                        // Bytes are summed as deltas of BytesReceived, which restarts for each
                        // file; lastBytesReceived is reset to 0 on completion so the next file
                        // starts fresh. Example: reports of 10 MB then 25 MB add 10 MB and then 15
                        // MB.
                        curBytesDownloaded += Math.Abs(e.BytesReceived - lastBytesReceived);
                        lastBytesReceived = e.BytesReceived;

                        double value = 0;

                        // Percent over the whole module set, clamped to 100 so the bar never
                        // passes full; a zero total leaves it at 0 and avoids dividing by zero.
                        // Example: 1.5 GB of 3 GB gives 50.
                        if (allBytesToDownload > 0)
                        {
                            value = (1.0 * curBytesDownloaded) * (100.0) / (allBytesToDownload);
                            if (value > 100) value = 100;
                        }

                        App.TaskBarInfo.ChangeDownloadProgress(value);
                        ChangeDownloadProgress(value, false);

                        // Label values are in GiB (divided by 1024 three times) shown with two
                        // decimals, and the downloaded figure is capped at the total. Example:
                        // 536870912 bytes shows 0.50.
                        double downloadedVal = curBytesDownloaded / 1024f / 1024f / 1024f;
                        double allBytes = allBytesToDownload / 1024f / 1024f / 1024f;
                        if (downloadedVal > allBytes)
                        {
                            downloadedVal = allBytes;
                        }

                        // MsgDownloadingOf carries a number placeholder that
                        // ConvertNumberPercentReservedName fills with the downloaded amount; the
                        // total is appended after it.
                        ChangeDownloadProgressLabel(ConvertNumberPercentReservedName(Localizer.Properties.Strings.MsgDownloadingOf, downloadedVal.ToString("0.00") + " " + Localizer.Properties.Strings.LabelGbyte) + " " + allBytes.ToString("0.00") + " " + Localizer.Properties.Strings.LabelGbyte);
                    });

                    wcl.DownloadFileCompleted += ((s, e) =>
                    {
                        // On error isDownloading stays true, so the waiting loop notices
                        // errorInDownload instead, pauses and retries; on success clearing
                        // isDownloading ends the wait.
                        if (e.Error != null)
                        {
                            errorInDownload = true;
                            lastBytesReceived = 0;
                            Logger.Log("Error download " + curRm.Name + ". Error message: " + e.Error.Message);
                        }
                        else
                        {
                            App.MainAppWindow.HideErrorInForm();
                            errorInDownload = false;
                            isDownloading = false;
                            lastBytesReceived = 0;
                        }
                    });

                    string folder = "";

                    // Creation mode downloads straight into the output folder and keeps an
                    // existing one; install mode uses a fresh temp folder per module, deleting any
                    // leftover and registering the new one for later deletion.
                    if (App.CreationModeEnabled)
                    {
                        folder = PublicConstants.InstallationFolder + "\\Modules\\" + curRm.Name;
                        if (!Directory.Exists(folder))
                        {
                            Directory.CreateDirectory(folder);
                            Logger.Log("Created: " + folder);
                        }
                    }
                    else
                    {
                        folder = PublicConstants.TempFolder + "\\" + curRm.Name;
                        if (Directory.Exists(folder))
                        {
                            Directory.Delete(folder, true);
                            Logger.Log("Deleted: " + folder);
                        }
                        Directory.CreateDirectory(folder);
                        App.FoldersToDeletion.Add(folder);
                        Logger.Log("Created: " + folder);
                    }

                    // The local name is <Name>.msi for MSI modules and <Name>.exe otherwise, e.g.
                    // TempFolder\kernel\kernel.msi.
                    string ext = ".exe";
                    if (curRm.InstallerTechnology == InstallerTechnology.MSI)
                    {
                        ext = ".msi";
                    }

                    string localPath = folder + "\\" + curRm.Name + ext;
                    string localPathX64 = "";
                    string[] localPaths = new String[] { localPath };

                    // Only creation mode fetches the x64 installer as a second file, placed at
                    // Modules\<FilenameX64> and taken from UrlsX64.
                    if (App.CreationModeEnabled)
                    {
                        if (curRm.FilenameX64 != null && curRm.FilenameX64.Length > 0)
                        {
                            localPathX64 = PublicConstants.InstallationFolder + "\\Modules\\" + curRm.FilenameX64;
                            localPaths = new string[] { localPath, localPathX64 };
                        }
                        else
                        {
                            localPaths = new string[] { localPath };
                        }

                    }

                    // Each path is retried until its file exists, a skip sets isDone, or cancel is
                    // pressed.
                    foreach (var lp in localPaths)
                    {
                        var isDone = false;

                        if (lp == null || lp.Length == 0) continue;

                        var urls = new List<string>();
                        // The second path of a two-entry array is the x64 file and uses its own
                        // URL list.
                        if (localPaths.Length == 2 && lp.Equals(localPaths[1]))
                            urls = curRm.UrlsX64;
                        else
                            urls = curRm.Urls;
                        string url = null;

                        while (!isDone && !CancelPressed)
                        {
                            // Takes the first URL that differs from the last one tried. Example:
                            // with [A, B] the tries go A, B, A, B; with [A] every try uses A; with
                            // an empty list url stays null and the module is skipped.
                            foreach (var curUrl in urls)
                            {
                                if (curUrl != url)
                                {
                                    url = curUrl;
                                    break;
                                }
                            }

                            // URLs on the office-only build host need the in-office flag; when it
                            // is false and the machine is online, the flag is checked again before
                            // deciding.
                            if (url != null && url.Contains("builder.office.example") && !App.InsideDornezoTechOffice)
                            {
                                Logger.Log("url from inside office, but inside office indicator is: " + App.InsideDornezoTechOffice + ". Trying refresh office indicator");

                                if (!App.OfflineInstall && App.HaveInternetConnection)
                                {
                                    App.InsideDornezoTechOffice = App.CheckIsInsideDornezoOffice();
                                }
                            }

                            // With no URL at all the module can't be had, and it is skipped as one
                            // that is not found. An office URL outside the office is waited on.
                            if (url == null)
                            {
                                Logger.Log("Skip install module: " + curRm.Name);
                                isDone = true;
                                TotalModulesCountToInstall--;
                                continue;
                            }
                            // Still outside the office: wait a second and go round again, which
                            // moves on to another URL in the list if there is one.
                            if (url.Contains("builder.office.example") && !App.InsideDornezoTechOffice)
                            {
                                Thread.Sleep(1000);
                                continue;
                            }


                            string temporaryLink = null;

                            // Full http(s) URLs are downloaded directly; anything else is treated
                            // as a path under the versioned modules folder in cloud storage, for
                            // which a temporary link is requested first.
                            if (url.Contains("http://") || url.Contains("https://"))
                            {
                                try
                                {
                                    Logger.Log("Download " + url + " to " + lp);
                                    // Both flags are reset before each start so the result of the
                                    // previous try is not read as this one's.
                                    isDownloading = true;
                                    errorInDownload = false;
                                    // The download is asynchronous; this thread polls every 100 ms
                                    // until the completed handler clears isDownloading, cancel is
                                    // pressed, or an error is flagged, after which it waits 5 s
                                    // and retries.
                                    wcl.DownloadFileAsync(new Uri(url), lp);

                                    while (isDownloading && !CancelPressed)
                                    {
                                        if (errorInDownload)
                                        {
                                            Thread.Sleep(5000);
                                            Logger.Log("restart download");
                                            break;
                                        }
                                        else
                                        {
                                            Thread.Sleep(100);
                                        }
                                    }
                                    // After an error url is kept, so the next pass picks the next
                                    // different URL.
                                    if (errorInDownload)
                                    {
                                        continue;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Exceptions such as a malformed URI are only logged; the file
                                    // check below then decides whether the loop goes on.
                                    Logger.Log("Failed " + ex.Message);
                                }
                            }
                            else
                            {
                                try
                                {
                                    Logger.Log("Request temp link from cloud " + url);
                                    // The relative URL is appended to the versioned modules path
                                    // inside ContainerName.
                                    temporaryLink = SimpleLinkGenerator.GenerateSimpleLink(PublicConstants.ContainerName, "download/sprutcam/" + PublicConstants.VersionsFolder + "/modules/" + url);
                                    Logger.Log("Got temp link " + temporaryLink);
                                    // Only a non-empty reply starting with http counts as a link;
                                    // any other reply is treated as a message.
                                    if (temporaryLink != null && temporaryLink.Length > 0 && temporaryLink.ToLower().StartsWith("http"))
                                    {
                                        Logger.Log("Download " + temporaryLink + " to " + lp);
                                        isDownloading = true;
                                        errorInDownload = false;
                                        wcl.DownloadFileAsync(new Uri(temporaryLink), lp);


                                        while (isDownloading && !CancelPressed)
                                        {
                                            if (errorInDownload)
                                            {
                                                Thread.Sleep(5000);
                                                Logger.Log("restart download");
                                                break;
                                            }
                                            else
                                            {
                                                Thread.Sleep(100);
                                            }
                                        }
                                        if (errorInDownload)
                                        {
                                            // Resetting url makes the next pass start again from
                                            // the first URL in the list.
                                            url = null;
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        // A not-found reply skips the module and lowers the
                                        // expected total; any other message leaves isDone false,
                                        // so the loop asks again.
                                        if (temporaryLink.ToLower().Contains("file not found"))
                                        {
                                            Logger.Log(temporaryLink + " : " + curRm.Name, Logger.LogMessageLevel.Error);
                                            Logger.Log("Skip install module: " + curRm.Name);
                                            isDone = true;
                                            TotalModulesCountToInstall--;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Log("Failed " + ex.Message);
                                }
                            }
                            
                            Logger.Log("Search " + lp);
                            // Success is judged by the file being present at lp, not by the
                            // transfer result, so in creation mode a file already in the kept
                            // folder also counts.
                            if (File.Exists(lp))
                            {
                                isDone = true;
                                Logger.Log("Found " + lp);
                                // Filename now points at the downloaded file, which InstallProcess
                                // later runs.
                                curRm.Filename = lp;
                                Logger.Log("Check md5 " + lp);
                                // Creation mode stores files without checking MD5 or queuing them;
                                // the per-module ini already records the expected MD5.
                                if (App.CreationModeEnabled)
                                {
                                    continue;
                                }
                                // A file that fails its checksum is not installed, and the
                                // expected total shrinks so completion is still reached.
                                if (curRm.IsValidMD5())
                                {
                                    Logger.Log("MD5 is valid ");
                                    lock (ModulesToInstall) ModulesToInstall.Add(curRm);
                                }
                                else
                                {
                                    Logger.Log("Skip install module: " + curRm.Name);
                                    TotalModulesCountToInstall--;
                                }
                            }
                            
                        }
                    }
                    wcl.Dispose();
                }
                // Double.MaxValue clamps to 100 and is shown with the smooth animation.
                ChangeDownloadProgress(Double.MaxValue);
                ChangeDownloadProgressLabel(Localizer.Properties.Strings.LabelFinishedDownloadingModules);
            }

            // Mutexes exist only in install mode; they are released here on the task thread that
            // created them, which a mutex requires, once the last module is queued, while installs
            // may still be running.
            if (!App.CreationModeEnabled)
            {
                try
                {
                    // A mutex that already existed is not owned, and ReleaseMutex throws for it; it
                    // is still closed, and so are the others.
                    if (camMutex != null)
                    {
                        try { camMutex.ReleaseMutex(); } catch (ApplicationException) { }
                        camMutex.Close();
                    }
                    if (camMutex2 != null)
                    {
                        try { camMutex2.ReleaseMutex(); } catch (ApplicationException) { }
                        camMutex2.Close();
                    }
                    if (camMutex1 != null)
                    {
                        try { camMutex1.ReleaseMutex(); } catch (ApplicationException) { }
                        camMutex1.Close();
                    }
                }
                catch (Exception ex)
                {

                }
            }
            else
            {
                // A cancelled build deletes the whole output folder and clears CancelPressed; a
                // failure to delete is reported, but the cancelled view is still shown.
                if (CancelPressed)
                {
                    try
                    {
                        Directory.Delete(PublicConstants.InstallationFolder, true);
                        CancelPressed = false;
                    }
                    catch (Exception ex)
                    {
                        App.ExceptErrorDebug(ex);
                    }
                    ShowCompletedCancelCreatingDist();
                }
                else
                {
                    try
                    {
                        // The running installer copies itself into the output folder next to the
                        // Modules tree. File.Copy does not overwrite, so an existing copy makes it
                        // fail, and that error is only reported.
                        File.Copy(Assembly.GetEntryAssembly().Location, PublicConstants.InstallationFolder + "\\DornezoCAMSetup.exe");
                    }
                    catch (Exception ex)
                    {
                        App.ExceptErrorDebug(ex);
                    }

                    CreatingOfflineInstallerCompleted = true;
                    Logger.Log("All modules downloaded");
                    ShowInstallCompletedGrid();
                }
            }
        }

        /// <summary>
        /// Starts the consumer task that installs queued modules one at a time and then finishes
        /// the installation. It loops every 100 ms while NeedInstallModules is set, takes
        /// ModulesToInstall[0], runs its installer hidden with a per-run log file, advances a
        /// simulated progress bar until the process exits, records the component and removes it
        /// from the list. When the installed count equals the expected total it writes the
        /// remaining files and registry data, creates the shortcut and shows the completed view.
        /// </summary>
        private void InstallProcess()
        {
            if (!App.SilentMode)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The bar's unit is module size divided by 1000, matching the per-module
                    // shares added below. Example: RequiredSize 2,000,000,000 gives a maximum of
                    // 2,000,000.
                    installingPBar.Maximum = 1.0 * App.RequiredSize/1000;
                }));
            }

            // Both grow across modules: the maximum is the end of the current module's share and
            // the current value creeps toward it.
            double currentMaxInstallProgress = 0;
            double currentInstallProgress = 0;

            Task.Factory.StartNew(() =>
            {
                while (NeedInstallModules)
                {
                    Thread.Sleep(100);

                    // A module stays at the head of the list while it installs and is removed only
                    // afterwards, so the next pass picks the following one.
                    if (ModulesToInstall.Count > 0)
                    {
                        InstallProcessWorking = true;

                        RemoteModule rm;
                        lock (ModulesToInstall) rm = ModulesToInstall[0];
                        // A fresh GUID name gives each installer run its own log file, merged into
                        // the main log afterwards.
                        var tempModLogPath = Path.GetTempPath() + Guid.NewGuid() + ".txt";

                        var startInfo = new ProcessStartInfo
                        {
                            FileName = rm.Filename,
                            Arguments = RegistryHelper.GetCommandLine(PublicConstants.InstallationFolder, rm.InstallerTechnology, PublicConstants.Duid, IsSystemComponent: false, LogFn: tempModLogPath),
                            UseShellExecute = false,
                            CreateNoWindow = true,
                        };

                        // MSI packages are started through the shell; other installers run
                        // directly without a window.
                        if (rm.InstallerTechnology == InstallerTechnology.MSI)
                        {
                            startInfo.UseShellExecute = true;
                        }

                        var proc = new Process
                        {
                            StartInfo = startInfo
                        };

                        try
                        {
                            ChangeInstallProgressLabel(Localizer.Properties.Strings.LabelInstalling + " " + ModulesLocalizationConverter.GetModuleCaption(rm.Name));

                            bool finished = false;

                            // EnableRaisingEvents must be set for Exited to fire; the handler only
                            // sets finished, which the loop below polls.
                            proc.EnableRaisingEvents = true;
                            proc.Exited += new EventHandler((sender, e) =>
                            {
                                finished = true;
                            });

                            Logger.Log("Execute " + startInfo.FileName);
                            Logger.Log("Args " + startInfo.Arguments);
                            proc.Start();

                            // Example: a module of Size 60,000,000 adds a share of 60,000 and a
                            // step of 1,000 per tick, so the bar reaches the end of its share
                            // after 60 ticks unless the installer exits first.
                            currentMaxInstallProgress += 1.0 * rm.Size/ 1000;
                            var delayVal = 1.0 * rm.Size / 60000;

                            var allTime = 0;

                            while (!finished)
                            {
                                // Each tick sleeps 1,500 to 2,499 ms, since Random.Next(500, 1500)
                                // returns 500 to 1,499.
                                var r = 1000 + new Random().Next(500, 1500);
                                allTime += r;
                                Thread.Sleep(r);

                                // Progress stops at the end of this module's share, so a slow
                                // installer cannot push into the next module's part.
                                if (currentInstallProgress < currentMaxInstallProgress)
                                {
                                    currentInstallProgress += delayVal;
                                    ChangeInstallProgress(currentInstallProgress);
                                }

                                // For modules that ask for a time check the installer is killed
                                // once 300,000 ms (five minutes) of ticks have passed; the module
                                // is then still recorded as installed below.
                                if (rm.NeedCheckInstallTime())
                                {
                                    if (allTime >= 60000 * 5)
                                    {
                                        proc.Kill();
                                        finished = true;
                                    }
                                }
                            }

                            try
                            {
                                // The installer's own log, if it wrote one, is copied into the
                                // main log (in full when ExtendedLogs is set) and deleted.
                                if (File.Exists(tempModLogPath))
                                {
                                    Logger.IncludeLogFile(tempModLogPath, full: App.ExtendedLogs);
                                    File.Delete(tempModLogPath);
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(ex);
                            }

                            ChangeInstallProgressLabel(Localizer.Properties.Strings.LabelModule + ": " + ModulesLocalizationConverter.GetModuleCaption(rm.Name) + " " + Localizer.Properties.Strings.LabelInstalled);

                            Logger.Log("Write registry keys ");
                            // Each installed module gets its own registry entry with the install
                            // folder and installer technology.
                            RegistryHelper.WriteComponentInfo(rm, PublicConstants.InstallationFolder, rm.InstallerTechnology, false);

                            CurInstalledModules++;
                            // Jumps the bar to the end of the share regardless of how far the
                            // simulation got.
                            currentInstallProgress = currentMaxInstallProgress;
                            ChangeInstallProgress(currentMaxInstallProgress);

                            // Taskbar percent is installed over expected; for example 3 of 4 gives
                            // 75.
                            App.TaskBarInfo.ChangeInstallProgress((1.0 * CurInstalledModules * 100 / TotalModulesCountToInstall));

                            lock (ModulesToInstall) ModulesToInstall.Remove(rm);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log("Failed install: " + ex.Message);
                            // The module is skipped, as one that fails its checksum, so the modules
                            // after it are still installed.
                            lock (ModulesToInstall) ModulesToInstall.Remove(rm);
                            TotalModulesCountToInstall--;
                        }

                        // Runs after the try block, so it happens for the machines module whether
                        // its installer succeeded or failed.
                        if (rm.Name.ToLower().Equals("machines"))
                        {
                            Logger.Log("Can try make restore for custom schemas and fixtures");
                            MachinesRestore.RestoreCustomSchemasAndFixtures();
                        }
                    }

                    // Checked on every pass, not only after an install, so that a module skipped
                    // after the last install still ends the install.
                    if (CurInstalledModules > 0 && CurInstalledModules == TotalModulesCountToInstall)
                    {
                        // The > 0 guard matters because this loop starts before
                        // TotalModulesCountToInstall is assigned; with both at 0 the install would
                        // finish before any module ran.
                        NeedInstallModules = false;

                        try
                        {
                            // The launch command comes from the ExecuteCommand registry value; if
                            // it is missing the install info is written again first. A failure
                            // leaves the stored executable path unchanged.
                            if (PublicConstants.MainRegistryKey.GetValue("ExecuteCommand") == null)
                                RegistryHelper.WriteInstallInfo();
                            PublicConstants.DornezoCAMExeFn = PublicConstants.MainRegistryKey.GetValue("ExecuteCommand").ToString();
                        }
                        catch (Exception ex)
                        {
                            Logger.Log("Error in get ExecuteCommand " + ex.Message);
                        }

                        // The final steps wait while the feedback window is open.
                        while (App.FeedbackWindow.IsShowing)
                        {
                            Thread.Sleep(1000);
                        }

                        // A discard arriving after the last install skips every final step;
                        // NeedInstallModules is already false, so the loop then ends.
                        if (!CancelPressed)
                        {
                            Logger.Log("Start Modify");
                            // The modifier result is only logged; installation continues either
                            // way.
                            if (SCModifierHelper.StartModify())
                            {
                                Logger.Log("Running Modifier Successfully");
                            }
                            else
                            {
                                Logger.Log("Running Modifier Error");
                            }

                            CopyPreinstallFilesFromFromInstallDir();
                            CreateUninstaller();
                            SaveEULA();
                            Logger.Log(PublicConstants.Vis_ProductName + " successfully installed");
                            App.TaskBarInfo.ShowCompletedInstall();
                            ShowInstallCompletedGrid();

                            Logger.Log("Make Install Event");
                            EventsLog.MakeInstallEvent();
                            Logger.Log("App.CreationModeEnabled: " + App.CreationModeEnabled);
                            Logger.Log("App.CreateShortcutOnDesktop: " + App.CreateShortcutOnDesktop);
                            Logger.Log("Create or Update Launcher Protocols");
                            // Protocol handlers and the shortcut point at the executable path read
                            // from the registry above.
                            LaunchProtocolRegistryHelper.CreateOrUpdateLauncherProtocols(PublicConstants.DornezoCAMExeFn);
                            if (!App.CreationModeEnabled && App.CreateShortcutOnDesktop)
                            {
                                Logger.Log("Create shortcut");
                                CreateShortcut(PublicConstants.DornezoCAMExeFn, PublicConstants.Vis_ProductName);
                            }
                            else
                            {
                                Logger.Log("Skip creating shortcut");
                            }

                            // Silent installs have no completed page to wait on, so the program
                            // exits with code 0.
                            if (App.SilentMode)
                            {
                                Logger.Log("Shutdown installator.");
                                App.MainAppWindow.AppShutdown(0);
                            }
                        }
                    }

                    // Cleared on every pass, including passes where nothing was queued.
                    InstallProcessWorking = false;
                }
            });
        }

        /// <summary>
        /// Creates &lt;name&gt;.lnk on the user's desktop through the Windows Script Host COM
        /// object, targeting camFn with its folder as working directory. Nothing is created when
        /// the path is empty or the file is missing, and any COM or IO error is logged and
        /// swallowed.
        /// </summary>
        private void CreateShortcut(string camFn, string name)
        {
            try
            {
                Logger.Log("Add lnk " + name + " to " + camFn);

                if (!string.IsNullOrEmpty(camFn) && File.Exists(camFn))
                {
                    Logger.Log(camFn + "exists, add");

                    var _shell = new WshShell();
                    var shortcutAddress = _shell.SpecialFolders["Desktop"] + @"\" + name + ".lnk";
                    Logger.Log("shortcutAddress " + shortcutAddress);

                    var shortcut = (IWshShortcut)_shell.CreateShortcut(shortcutAddress);
                    shortcut.Description = name;
                    shortcut.WorkingDirectory = Path.GetDirectoryName(camFn);
                    shortcut.TargetPath = camFn;

                    shortcut.Save();
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Moves author, kernel and kerneldeps to the front of the offline or remote module list.
        /// Each found module is removed and inserted at index 0, so the last one moved ends first:
        /// [x, kerneldeps, kernel, author] becomes [author, kernel, kerneldeps, x]. Missing modules
        /// are skipped; an exception is logged and the list is left as it then stands.
        /// </summary>
        public void PrepareForInstall(bool offlineInstall = false)
        {
            try
            {
                if (offlineInstall)
                {
                    var kernelModule = App.GetOfflineModuleByName("kernel");
                    var authorModule = App.GetOfflineModuleByName("author");

                    var kernelDeps = App.GetOfflineModuleByName("kerneldeps");
                    if (kernelDeps != null)
                    {
                        App.OfflineModules.Remove(kernelDeps);
                        App.OfflineModules.Insert(0, kernelDeps);
                    }

                    if (kernelModule != null)
                    {
                        App.OfflineModules.Remove(kernelModule);
                        App.OfflineModules.Insert(0, kernelModule);
                    }

                    if (authorModule != null)
                    {
                        App.OfflineModules.Remove(authorModule);
                        App.OfflineModules.Insert(0, authorModule);
                    }
                }
                else
                {
                    var kernelModule = App.GetRemoteModuleByName("kernel");
                    var authorModule = App.GetRemoteModuleByName("author");

                    var kernelDeps = App.GetRemoteModuleByName("kerneldeps");
                    if (kernelDeps != null)
                    {
                        App.RemoteModules.Remove(kernelDeps);
                        App.RemoteModules.Insert(0, kernelDeps);
                    }

                    if (kernelModule != null)
                    {
                        App.RemoteModules.Remove(kernelModule);
                        App.RemoteModules.Insert(0, kernelModule);
                    }

                    if (authorModule != null)
                    {
                        App.RemoteModules.Remove(authorModule);
                        App.RemoteModules.Insert(0, authorModule);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Copies files from folder that match searchPattern into destinationFolder and returns how
        /// many were copied. strictExt filters by the end of the lower-cased path, which matters
        /// because on Windows a three-letter pattern such as *.stj also matches .stjc files. With
        /// overwrite an existing target is deleted first; without it the file is skipped.
        /// overwriteRights copies the source's access control to the new file. A failure on one
        /// file is logged and the rest continue, but a failing directory listing throws to the
        /// caller.
        /// </summary>
        public int CopyFiles(string folder, string searchPattern, string destinationFolder, string strictExt = null, bool overwrite = false, bool overwriteRights = true)
        {
            var copiedFiles = 0;
            Logger.Log("Searching for " + searchPattern + " files at "  + folder);
            var files = Directory.GetFiles(folder, searchPattern);
            foreach (var file in files)
            {
                try
                {
                    var sourceFile = new FileInfo(file);
                    Logger.Log("Found " + sourceFile.FullName);
                    if (strictExt != null && !file.Trim().ToLower().EndsWith(strictExt))
                        continue;

                    var destinationFile = destinationFolder + "\\" + sourceFile.Name;

                    if (File.Exists(destinationFile) & overwrite)
                    {
                        Logger.Log("File alreaady exists. Delete old file " + destinationFile);
                        File.Delete(destinationFile);
                    }

                    if (!File.Exists(destinationFile))
                    {
                        Logger.Log("Copy " + sourceFile.FullName + " to " + destinationFile);
                        File.Copy(file, destinationFile);
                        Logger.Log("Copied " + sourceFile.FullName + " to " + destinationFile);
                        var newFile = new FileInfo(destinationFile);
                        if (overwriteRights)
                        {
                            Logger.Log("Copy rights for " + destinationFile);
                            newFile.SetAccessControl(sourceFile.GetAccessControl());
                        }
                        copiedFiles++;
                    }
                    else
                    {
                        Logger.Log("File alreaady exists. Skip " + destinationFile);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log("Failed " + ex.Message);
                }
            }
            return copiedFiles;
        }

        /// <summary>
        /// Copies *.stj and *.stjc files from ExeDir into their alias folders, and rname.dll and
        /// stnlc.ini into the install folder; stnlc.ini is also copied to PROGRAM_APPDATA. Only
        /// stnlc.ini replaces existing copies, and any thrown error is reported through
        /// ExceptErrorDebug.
        /// </summary>
        public void CopyPreinstallFilesFromFromInstallDir()
        {
            try
            {
                CopyFiles(PublicConstants.ExeDir, "*.stj",  AliasesHelper.INSTANCE.GetPathByAliasName("LICENCE_COMMON_APPDATA"), "stj", overwrite: false, overwriteRights: true);
                CopyFiles(PublicConstants.ExeDir, "*.stjc", AliasesHelper.INSTANCE.GetPathByAliasName("CONTAINERS_LIC_FOLDER"), "stjc", overwrite: false, overwriteRights: true);
                CopyFiles(PublicConstants.ExeDir, "rname.dll", PublicConstants.InstallationFolder, null, overwrite: false);
                CopyFiles(PublicConstants.ExeDir, "stnlc.ini", PublicConstants.InstallationFolder, null, overwrite: true);
                CopyFiles(PublicConstants.ExeDir, "stnlc.ini", AliasesHelper.INSTANCE.GetPathByAliasName("PROGRAM_APPDATA"), null, overwrite: true);
            }
            catch (Exception e)
            {
                App.ExceptErrorDebug(e);
            }
        }

        /// <summary>
        /// Registers uninstall data, then writes the embedded uninstaller into the install folder
        /// if that folder exists. The 32-bit build is chosen on a 32-bit OS or when Force32Enabled
        /// is set, else the 64-bit one; the condition reads as !64bit || (64bit &amp;&amp;
        /// Force32). Errors are reported through ExceptErrorDebug.
        /// </summary>
        public void CreateUninstaller()
        {
            try
            {
                RegistryHelper.WriteUninstallInfo();
                
                if (Directory.Exists(PublicConstants.InstallationFolder))
                {
                    if(!PublicConstants.Is64BitOperatingSystem || PublicConstants.Is64BitOperatingSystem && PublicConstants.Force32Enabled)
                        File.WriteAllBytes(PublicConstants.InstallationFolder + "\\uninstaller.exe", Properties.Resources.uninstallerx86);
                    else
                        File.WriteAllBytes(PublicConstants.InstallationFolder + "\\uninstaller.exe", Properties.Resources.uninstallerx64);
                    Logger.Log("Created uninstaller");
                }
            }
            catch (Exception e)
            {
                App.ExceptErrorDebug(e);
            }
        }

        /// <summary>
        /// Writes the embedded licence agreement text as EULA.rtf in the install folder, replacing
        /// any earlier copy; nothing is written if the folder is missing.
        /// </summary>
        public void SaveEULA()
        {
            try
            {
                if (Directory.Exists(PublicConstants.InstallationFolder))
                {
                    var eulaRTFfile = PublicConstants.InstallationFolder + "\\EULA.rtf";
                    File.WriteAllText(eulaRTFfile, Properties.Resources.LicenceAgreement);
                    Logger.Log("Saved " + eulaRTFfile);
                }
            }
            catch (Exception e)
            {
                App.ExceptErrorDebug(e);
            }
        }


        /// <summary>
        /// Removes the current installation by writing the embedded uninstaller, with the same x86
        /// or x64 choice as CreateUninstaller, to the temp folder and running it with /s, adding
        /// /enablewarnings unless in silent mode. CancelPressed is held true while it runs and
        /// restored afterwards, also when an exception occurs.
        /// </summary>
        public void StartUninstallProcess()
        {
            // Discarding sets CancelPressed before this runs; it stays set afterwards, so the
            // download thread stops.
            bool cancelled = CancelPressed;
            try
            {
                App.TaskBarInfo.ShowCompletedInstall();
                CancelPressed = true;

                

                var uninsFN = Path.GetTempPath() + "uninstaller.exe";

                Logger.Log("Search for already runned uninstallers");
                App.CheckForRunnedUninstaller();

                if (!PublicConstants.Is64BitOperatingSystem || PublicConstants.Is64BitOperatingSystem && PublicConstants.Force32Enabled)
                    File.WriteAllBytes(uninsFN, Properties.Resources.uninstallerx86);
                else
                    File.WriteAllBytes(uninsFN, Properties.Resources.uninstallerx64);

                if (File.Exists(uninsFN))
                {
                    var parameters = (App.SilentMode ? "/s" : "/s /enablewarnings");

                    var startInfo = new ProcessStartInfo
                    {
                        FileName = uninsFN,
                        Arguments = parameters
                    };

                    var proc = new Process
                    {
                        StartInfo = startInfo
                    };

                    Logger.Log("Started " + uninsFN + " with param " + parameters);
                    proc.Start();

                    // WaitForExit blocks until the process ends; the outer check by process id
                    // repeats the wait while that id is still reported as running.
                    while (ProcessScaner.IsProcessWorking(proc.Id))
                    {
                        proc.WaitForExit();
                    }

                    // After a short pause the cancel button, disabled by ShowUninsGrid, is enabled
                    // again.
                    Thread.Sleep(1000);
                    App.MainAppWindow.SetEnabledCancelButton(true);
                }

                CancelPressed = cancelled;
            }
            catch (Exception e)
            {
                CancelPressed = cancelled;
                App.ExceptErrorDebug(e);
            }
        }

        /// <summary>
        /// Cancels the install from the UI on a background task. In creation mode it only raises
        /// the flags, which the download loops act on. Otherwise it shows the discard view, waits
        /// until the install task is between modules, runs the uninstaller to remove what was
        /// installed and shows the completed view.
        /// </summary>
        public void StartDiscardChangesProcess()
        {
            Task.Factory.StartNew(() =>
            {
                CancelPressed = true;
                if (App.CreationModeEnabled)
                {
                    CreatingOfflineInstallerCanceled = true;
                }
                else
                {
                    ShowDiscardChangesGrid();
                    while (InstallProcessWorking)
                    {
                        Thread.Sleep(100);
                    }
                    Logger.Log("Discard changes");
                    StartUninstallProcess();
                    ShowDiscardChangesCompletedGrid();
                }
            });
        }

        /// <summary>
        /// Shows the current slide: PNG slides go to the Image control, all others to the SVG
        /// viewbox, and the visible one fades in with the slider's animation. Does nothing without
        /// slides, and any error is swallowed.
        /// </summary>
        private void PlaySlideShow()
        {
            try
            {
                if (customSlider.SlidesCount == 0) return;
                if (customSlider.GetCurrentSlide().SlideFormat == Slide.ImageFormat.png)
                {                    
                    SliderPng.Visibility = Visibility.Visible;
                    SliderSvg.Visibility = Visibility.Collapsed;
                    SliderPng.Source = new BitmapImage(customSlider.GetCurrentSlide().ImageUri);
                    SliderPng.Stretch = Stretch.Uniform;                    
                    SliderPng.BeginAnimation(Image.OpacityProperty, customSlider.SliderAnimation);
                }
                else
                {
                    SliderPng.Visibility = Visibility.Collapsed;
                    SliderSvg.Visibility = Visibility.Visible;
                    SliderSvg.Source = customSlider.GetCurrentSlide().ImageUri;                    
                    SliderSvg.BeginAnimation(SvgViewbox.OpacityProperty, customSlider.SliderAnimation); 
                }
                Slide curSlide = customSlider.GetCurrentSlide();
                SliderHeader.Text = curSlide == null ? "" : curSlide.Header;
                SliderText.Text = curSlide == null ? "" : curSlide.Description;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Advances one slide and wraps. Example: with 3 slides, index 2 goes to 0 because 3 &gt;
        /// 2.
        /// </summary>
        private void TimerImageChange_Tick(object sender, EventArgs e)
        {
            if (customSlider.CurrentSlide + 1 > customSlider.SlidesCount - 1)
                customSlider.CurrentSlide = 0;
            else
                customSlider.CurrentSlide = customSlider.CurrentSlide + 1;
            PlaySlideShow();
        }

        /// <summary>
        /// The clicked element's DataContext is the slide; its index is found by Equals and, if
        /// present, shown at once, with the timer stopped before the change and started again after
        /// it.
        /// </summary>
        private void BtnSelectSlide_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                object o = ((FrameworkElement) e.OriginalSource).DataContext;
                if (o is Slide)
                {
                    int curIndex = customSlider.Slides.FindIndex(s => s.Equals(o));
                    if (curIndex >= 0)
                    {
                        customSlider.StopTimer();
                        customSlider.CurrentSlide = curIndex;
                        PlaySlideShow();
                        customSlider.StartTimer();
                    }
                }
            }
            catch (Exception ex)
            {
                App.ExceptErrorDebug(ex);
            }
        }

        //    UI elements changing
        private void ShowInstallCompletedGrid()
        {
            // Completed view; in creation mode the run button opens the output folder instead.
            // Like the helpers below, it does nothing in silent mode and queues its changes with
            // BeginInvoke because callers are background tasks, so the end log line can precede
            // the change.
            if (App.SilentMode) return;
            Logger.Log("ShowInstallCompletedGrid start");

            App.MainAppWindow.HideAllButtons();
            
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (App.CreationModeEnabled)
                {
                    btnRunCam.Content = Localizer.Properties.Strings.BtnOpenFolder;
                    installCompletedLabel.Text = Localizer.Properties.Strings.TbCreatingOfflineInstallerCompletedSuccessfully;
                }
                else
                {
                    btnRunCam.Content = DistNameConverter.ConvertReservedName(Localizer.Properties.Strings.BtnRunCam);
                }
                App.MainAppWindow.Activate();
                InstallCompletedGrid.Visibility = Visibility.Visible;
                InstallGrid.Visibility = Visibility.Hidden;
                UninsGrid.Visibility = Visibility.Hidden;
                DiscardCreatingDistrGrid.Visibility = Visibility.Hidden;
                closeCAMGrid.Visibility = Visibility.Hidden;
            }));
            Logger.Log("ShowInstallCompletedGrid end");
        }

        private void SwitchDownloadPBarEnabled(bool Value)
        {
            // Dims the download label and bar to half opacity when disabled, as for offline
            // installs where nothing is downloaded.
            if (App.SilentMode) return;
            Logger.Log("SwitchDownloadPBarEnabled start");
            Dispatcher.BeginInvoke(new Action(() =>
            {
                downloadingStateLabel.IsEnabled = Value;
                downloadingPBar.IsEnabled = Value;

                if (!Value)
                {
                    downloadingStateLabel.Opacity = .5;
                    downloadingPBar.Opacity = .5;
                }
                else
                {
                    downloadingStateLabel.Opacity = 1;
                    downloadingPBar.Opacity = 1;
                }
            }));
            Logger.Log("SwitchDownloadPBarEnabled end");
        }

        private void ShowUninsGrid()
        {
            // Shows the long-process view with the removing-previous-install text and disables the
            // cancel button; StartUninstallProcess enables it again once the uninstaller exits.
            if (App.SilentMode) return;
            Logger.Log("ShowUninsGrid start");

            App.MainAppWindow.HideErrorInForm();            
            App.MainAppWindow.SetEnabledCancelButton(false);

            Dispatcher.BeginInvoke(new Action(() =>
            {
                closeCAMGrid.Visibility = Visibility.Hidden;
                longProcessLabel.Text = Localizer.Properties.Strings.TbDeletingPreviousInstall;
                UninsGrid.Visibility = Visibility.Visible;
                InstallGrid.Visibility = Visibility.Hidden;
                DiscardCreatingDistrGrid.Visibility = Visibility.Hidden;
            }));
            Logger.Log("ShowUninsGrid end");
        }

        private void ShowDiscardChangesGrid()
        {
            // Reuses the long-process view for the discard step, with all buttons hidden.
            if (App.SilentMode) return;
            Logger.Log("ShowDiscardChangesGrid start");

            App.MainAppWindow.HideErrorInForm();
            App.MainAppWindow.HideAllButtons();

            Dispatcher.BeginInvoke(new Action(() =>
            {
                closeCAMGrid.Visibility = Visibility.Hidden;
                longProcessLabel.Text = Localizer.Properties.Strings.TbDiscardChanges;
                UninsGrid.Visibility = Visibility.Visible;
                InstallGrid.Visibility = Visibility.Hidden;
                DiscardCreatingDistrGrid.Visibility = Visibility.Hidden;
            }));
            Logger.Log("ShowDiscardChangesGrid end");
        }

        private void ShowDiscardChangesCompletedGrid()
        {
            // Final view after a discard of an install.
            if (App.SilentMode) return;
            Logger.Log("ShowDiscardChangesCompletedGrid start");

            App.MainAppWindow.HideErrorInForm();

            Dispatcher.BeginInvoke(new Action(() =>
            {
                closeCAMGrid.Visibility = Visibility.Hidden;
                App.MainAppWindow.Activate();
                DiscardChangesCompleted.Visibility = Visibility.Visible;
                UninsGrid.Visibility = Visibility.Hidden;
                InstallGrid.Visibility = Visibility.Hidden;
                InstallCompletedGrid.Visibility = Visibility.Hidden;
                DiscardCreatingDistrGrid.Visibility = Visibility.Hidden;
            }));
            Logger.Log("ShowDiscardChangesCompletedGrid end");
        }

        private void ShowCompletedCancelCreatingDist()
        {
            // Final view after a cancelled offline-installer build.
            if (App.SilentMode) return;
            Logger.Log("ShowCompletedCancelCreatingDist start");

            App.MainAppWindow.HideErrorInForm();
            App.MainAppWindow.HideAllButtons();

            Dispatcher.BeginInvoke(new Action(() =>
            {
                closeCAMGrid.Visibility = Visibility.Hidden;
                App.MainAppWindow.Activate();
                DiscardChangesCompleted.Visibility = Visibility.Hidden;
                UninsGrid.Visibility = Visibility.Hidden;
                InstallGrid.Visibility = Visibility.Hidden;
                InstallCompletedGrid.Visibility = Visibility.Hidden;
                DiscardCreatingDistrGrid.Visibility = Visibility.Visible;
            }));
            Logger.Log("ShowCompletedCancelCreatingDist end");
        }

        private void ShowCloseCAMGrid()
        {
            // Prompt asking to close the running application; HideCloseCAMGrid removes it when the
            // wait in StartInstallTask ends.
            if (App.SilentMode) return;
            Logger.Log("ShowCloseCAMGrid start");

            Dispatcher.BeginInvoke(new Action(() =>
            {
                UninsGrid.Visibility = Visibility.Hidden;
                InstallGrid.Visibility = Visibility.Hidden;
                InstallCompletedGrid.Visibility = Visibility.Hidden;
                DiscardCreatingDistrGrid.Visibility = Visibility.Hidden;
                closeCAMLabel.Text = DistNameConverter.ConvertReservedName(Localizer.Properties.Strings.TbPleaseCloseCAM);
                closeCAMGrid.Visibility = Visibility.Visible;
                App.MainAppWindow.Activate();
            }));
            Logger.Log("ShowCloseCAMGrid end");
        }

        private void HideCloseCAMGrid()
        {
            if (App.SilentMode) return;
            Logger.Log("HideCloseCAMGrid start");
            Dispatcher.BeginInvoke(new Action(() =>
            {
                closeCAMGrid.Visibility = Visibility.Hidden;
            }));
            Logger.Log("HideCloseCAMGrid end");
        }
        
        private void ShowStartCAMGrid()
        {
            // Reuses the long-process view while the application is being started, and hides the
            // feedback link.
            if (App.SilentMode) return;
            App.MainAppWindow.HideErrorInForm();
            Logger.Log("ShowStartCAMGrid start");

            Dispatcher.BeginInvoke(new Action(() =>
            {
                closeCAMGrid.Visibility = Visibility.Hidden;
                App.MainAppWindow.feedbackLink.Visibility = Visibility.Hidden;
                longProcessLabel.Text = DistNameConverter.ConvertReservedName(Localizer.Properties.Strings.TbStartingCAM);
                UninsGrid.Visibility = Visibility.Visible;
                InstallGrid.Visibility = Visibility.Hidden;
                InstallCompletedGrid.Visibility = Visibility.Hidden;
                DiscardCreatingDistrGrid.Visibility = Visibility.Hidden;
            }));
            Logger.Log("ShowStartCAMGrid end");
        }

        private void ShowInstallGrid()
        {
            // Shows the download and install progress view.
            if (App.SilentMode) return;
            App.MainAppWindow.HideErrorInForm();
            Logger.Log("ShowInstallGrid start");

            Dispatcher.BeginInvoke(new Action(() =>
            {
                closeCAMGrid.Visibility = Visibility.Hidden;
                UninsGrid.Visibility = Visibility.Hidden;
                InstallGrid.Visibility = Visibility.Visible;
                DiscardCreatingDistrGrid.Visibility = Visibility.Hidden;
            }));

            Logger.Log("ShowInstallGrid end");
        }
        
        private void RunCam_Click(object sender, RoutedEventArgs e)
        {
            // In creation mode the button opens the output folder in Explorer. Otherwise it shows
            // the starting view and, on a task after 3 s, launches the executable path read at
            // install end through explorer.exe, falling back to the default path when that file is
            // missing, then shuts the installer down with code 0 whether or not a launch happened.
            try
            {
                if (App.CreationModeEnabled)
                {
                    Process.Start(PublicConstants.InstallationFolder);
                    return;
                }

                ShowStartCAMGrid();
                
                Logger.Log("Running CAM");
                Task.Factory.StartNew(()=>
                {
                    Thread.Sleep(3000);
                    if (!App.SilentMode && PublicConstants.DornezoCAMExeFn != null && PublicConstants.DornezoCAMExeFn.Length > 0)
                    {
                        Logger.Log("Lookong for " + PublicConstants.DornezoCAMExeFn);
                        if (File.Exists(PublicConstants.DornezoCAMExeFn))
                        {
                            try
                            {
                                Process.Start("explorer.exe", PublicConstants.DornezoCAMExeFn);
                                Logger.Log(PublicConstants.DornezoCAMExeFn);
                            }
                            catch (Exception ex)
                            {
                                Logger.Log("Failed to start" + ex.Message);
                            }
                        }
                        else
                        {
                            Logger.Log("Lookong for " + PublicConstants.DornezoCAMExeFnDefault);
                            if (File.Exists(PublicConstants.DornezoCAMExeFnDefault))
                            {
                                try
                                {
                                    Logger.Log("Starting " + PublicConstants.DornezoCAMExeFnDefault);
                                    Process.Start("explorer.exe", PublicConstants.DornezoCAMExeFnDefault);
                                }
                                catch (Exception ex)
                                {
                                    Logger.Log("Failed to start" + ex.Message);
                                }
                            }
                            else
                            {
                                Logger.Log("File does not exist " + PublicConstants.DornezoCAMExeFnDefault);
                            }
                        }
                    }

                    Logger.Log(PublicConstants.Vis_ProductName + " successfully installed");
                    Thread.Sleep(1000);
                    Logger.Log("Shutdown installator");
                    App.MainAppWindow.AppShutdown(0);
                });
            }
            catch (Exception exception)
            {
                App.ExceptErrorDebug(exception);
            }
        }

        private void ReadMoreHyperLink_Click(object sender, RoutedEventArgs e)
        {
            // Opens the current slide's link with its default handler; failures are reported
            // through ExceptErrorDebug.
            try
            {
                Process.Start(customSlider.GetCurrentSlide().Link);
            }
            catch (Exception ex)
            {
                App.ExceptErrorDebug(ex);
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            App.MainAppWindow.AppShutdown(0);
        }

        private void ChangeDownloadProgress(double value, bool smooth = true)
        {
            // Unlike the other UI helpers this uses Invoke, so the calling download thread waits
            // until the bar is updated. smooth animates through SetPercent; otherwise the value is
            // set directly.
            if (App.SilentMode) return;
            Dispatcher.Invoke(new Action(() =>
            {
                if (smooth)
                {
                    downloadingPBar.SetPercent(GetCorrectDownloadValue(value));
                }
                else
                {
                    downloadingPBar.Value = GetCorrectDownloadValue(value);
                }

            }));
        }

        private void ChangeDownloadProgressLabel(string text)
        {
            if (App.SilentMode) return;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                downloadingStateLabel.Text = text;
            }));
        }

        private void ChangeInstallProgress(double value)
        {
            if (App.SilentMode) return;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // InvalidateVisual asks WPF to redraw the page after the bar change.
                installingPBar.SetPercent(value);
                InvalidateVisual();
            }));
        }

        private void ChangeInstallProgressLabel(string text)
        {
            if (App.SilentMode) return;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                installingStateLabel.Text = text;
            }));
        }

        private double GetCorrectDownloadValue(double value)
        {
            // Clamps to 0 to 100: Double.MaxValue gives 100, -5 gives 0, 42.5 stays 42.5.
            double respPerc;

            if (value >= 100)
            {
                respPerc = 100;
            }
            else if (value <= 0)
            {
                respPerc = 0;
            }
            else
            {
                respPerc = value;
            }

            return respPerc;
        }

        private void SliderSelector_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Marking Tab as handled stops keyboard Tab navigation from acting inside the
                // slide selector.
                if (e.Key == Key.Tab)
                {
                    e.Handled = true;
                }
            }
            catch
            {

            }
        }

        public static string ConvertNumberPercentReservedName(string s, string num)
        {
            // Fills the number placeholder in a localized string; a null string gives an empty
            // result.
            if (s == null) return "";
            
            return ReservedNameConverter.ConvertReservedName(s, num, ReservedNameConverter.NumPatters);    
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Fills the page's static texts from the localized resources when the page loads.
            LinkReadMore.Text = Localizer.Properties.Strings.LinkReadMore;
            TbInstallingSuccessfullyCanceled.Text = Localizer.Properties.Strings.TbInstallingSuccessfullyCanceled;
            completedLabel.Text = Localizer.Properties.Strings.TbCreatingOfflineInstallerCanceled;
            installCompletedLabel.Text = Localizer.Properties.Strings.TbInstallCompletedSuccessfully;
            installingStateLabel.Text = Localizer.Properties.Strings.LabelWaiting;
            closeCAMLabel.Text = Localizer.Properties.Strings.closeCAMLabel;
            btnClose.Content = Localizer.Properties.Strings.BtnClose;
            btnCloseAfterCancel.Content = Localizer.Properties.Strings.BtnClose;
        }
    }
}
