/*
 * Shows a waiting screen while installed and available modules are loaded on a background task,
 * then moves to the next page. LoadRemoteModules reads local modules using
 * PublicConstants.MainRegistryKey and loads the remote list, either from a custom manifest or by
 * Duid and build, with x64 variants in creation mode. When no release modules exist it falls back
 * to release-candidate modules, and it adds the sizes into App.RequiredSize. After a fixed pause
 * it opens the folder page, the install page or the module selection page, depending on
 * quick-install mode and free space. All results are shared through static members of App and
 * MainWindow, which InstallFolderSelector reads as well.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;
using Localizer.Properties;
using MahApps.Metro.Controls;
using SharedSources;
using EvreRix.Helpers.FileSystem;
using EvreRix.Helpers.View;
using EvreRix.Helpers.Modules;
using Path = System.IO.Path;
using System.Threading.Tasks;

namespace EvreRix.Pages
{
    public partial class Preparing : Page
    {
        public Preparing()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // With no sign response the label gets a fixed text. Otherwise the LabelFor string and
            // the response name are appended to the label's existing text.
            if (App.SignResponse == null)
            {
                preparingLabel.Text = Strings.TbPrepareCAM;
            }
            else
            {
                preparingLabel.Text += " " + Strings.LabelFor + " " + App.SignResponse.name;
            }
            // The finished text goes through DistNameConverter so reserved names are converted
            // before display.
            preparingLabel.Text = DistNameConverter.ConvertReservedName(preparingLabel.Text);

            pleaseWaitLabel.Text = Strings.TbPleaseWait;

            // The bar matches the label's measured width but is never narrower than 150. A
            // 120-wide label gives 150, and a 300-wide label gives 300.
            progressBar.Width = ElementSize.GetTextBlockRealWidth(preparingLabel);
            if (progressBar.Width < 150)
            {
                progressBar.Width = 150;
            }

            // Only a failure to start the task reaches this catch. An error inside the task is
            // logged and shown as no modules found.
            try
            {
                // The continuation runs only when the task faults. It logs the aggregate exception
                // and shows the no-modules message.
                LoadRemoteModules().ContinueWith(task =>
                {
                    App.ExceptErrorDebug(task.Exception);
                    App.MainAppWindow.ShowErrorInForm(Strings.MsgInstallModulesNotFound);
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception exception)
            {
                App.ExceptErrorDebug(exception);
            }
        }

        public Task LoadRemoteModules()
        {
            // The default factory scheduler runs the body on a thread-pool thread, so the page
            // keeps rendering while lists load.
            return Task.Factory.StartNew(() =>
            {
                // Local modules are read first so the installed flag is set before any remote list
                // is fetched. In creation mode that flag is never set.
                App.LocalModules = LocalModulesManager.GetLocalModules(PublicConstants.MainRegistryKey);
                Logger.Log("Check for installed DornezoCAM", Logger.LogMessageLevel.Info);
                if (!App.CreationModeEnabled && App.LocalModules != null && App.LocalModules.Count > 0)
                {
                    Logger.Log("DornezoCAM installed", Logger.LogMessageLevel.Info);
                    App.DornezoCAMInstalled = true;
                }

                // Creation mode loads lists that include x64 modules and sizes them by total
                // download bytes. An empty list leaves RequiredSize unchanged.
                if (App.CreationModeEnabled)
                {
                    if (App.CustomManifestFile != null)
                    {
                        App.RemoteModules = RemoteModulesManager.LoadModulesWithX64(App.CustomManifestFile, 
                                                                                    PublicConstants.Build);
                    }
                    else
                    {
                        App.RemoteModules =
                            RemoteModulesManager.GetRemoteModulesListWithX64(PublicConstants.Duid,
                                                                             PublicConstants.Build);
                    }

                    if (App.RemoteModules.Count > 0)
                    {
                        App.RequiredSize = RemoteModulesManager.GetTotalBytesToDownload(App.RemoteModules);
                    }
                }
                else
                {
                    Logger.Log("Check for offline modules", Logger.LogMessageLevel.Info);

                    // Remote lists are fetched only for an online install; an offline install goes
                    // straight to the final check.
                    if (!App.OfflineInstall)
                    {
                        Logger.Log("Offline modules not found, load remote modules", Logger.LogMessageLevel.Info);

                        if (App.CustomManifestFile != null)
                        {
                            App.RemoteModules = RemoteModulesManager.GetRemoteModulesListFromManifest(App.CustomManifestFile,
                                                                                                      PublicConstants.Build);
                            // Optional modules are disabled right after loading in both branches,
                            // so they start unselected.
                            RemoteModulesManager.DisableOptionalModules(App.RemoteModules);
                        }
                        else
                        {
                            App.RemoteModules = RemoteModulesManager.GetRemoteModulesList(PublicConstants.Duid, PublicConstants.Build);
                            RemoteModulesManager.DisableOptionalModules(App.RemoteModules);
                        }
                        
                        // Becomes true when the release list is empty but RC modules exist. The
                        // build then switches to release candidate, and the folder page
                        // recalculates the size for the RC list.
                        bool onlyRC = false;

                        if (App.RemoteModules == null || App.RemoteModules.Count == 0)
                        {
                            //ищем релиз кандидаты модули
                            if (App.RCModules != null && App.RCModules.Count > 0)
                            {
                                Logger.Log("Release modules not found. Force RC", Logger.LogMessageLevel.Info);
                                PublicConstants.Build = SharedSources.Builds.Types.Release_Cadidat;
                                MainWindow.InstallPage.InstallRCModules = true;
                                // This call relies on InstallRCModules having just been set, so it
                                // sizes App.RCModules.
                                MainWindow.InstallFolderSelectorPage.RecalculateRequiredSize();
                                onlyRC = true;
                            }
                        }
                        
                        var resultListSize = App.RemoteModules;
                        if (onlyRC)
                        {
                            resultListSize = App.RCModules;
                        }

                        // Sizes are added only when the chosen list has entries. Otherwise the
                        // error is shown (unless in silent mode) and the result is logged.
                        if (resultListSize != null && resultListSize.Count > 0)
                        {
                            foreach (var remoteModule in App.RemoteModules)
                            {
                                App.RequiredSize += remoteModule.Size + remoteModule.DownloadSize;
                            }
                        }
                        else
                        {
                            if (!App.SilentMode)
                            {
                                App.MainAppWindow.ShowErrorInForm(Strings.MsgInstallModulesNotFound);
                            }

                            Logger.Log("Remote modules not found", Logger.LogMessageLevel.Info);
                        }
                    }
                }

                // Continues for an offline install or when either the remote or the RC list has
                // entries. Otherwise the no-modules message is shown, even in silent mode.
                if ((App.OfflineInstall || App.RemoteModules.Count > 0) || App.RCModules.Count > 0)
                {
                    Logger.Log("Remote or Offline modules found", Logger.LogMessageLevel.Info);

                    if (!App.SilentMode)
                    {
                        // Holds the preparing screen for 4 seconds before navigating; silent mode
                        // skips both the pause and the navigation.
                        System.Threading.Thread.Sleep(4000);
                        // Quick install goes straight to the install page when free space
                        // suffices, and otherwise returns to the folder page with a disk-space
                        // error. Without quick install the user chooses modules first.
                        if (MainWindow.QuickInstall)
                        {
                            if (!MainWindow.InstallFolderSelectorPage.CheckFreeSpace())
                            {
                                App.MainAppWindow.ShowErrorInForm(Strings.MsgNotHaveEnoughDiskSpace);
                                App.MainAppWindow.NavigateToPage(MainWindow.InstallFolderSelectorPage);
                            }
                            else
                                App.MainAppWindow.NavigateToPage(MainWindow.InstallPage);
                        }
                        else
                        {
                            App.MainAppWindow.NavigateToPage(MainWindow.SelectModulesPage);
                        }
                    }
                }
                else
                {
                    App.MainAppWindow.ShowErrorInForm(Strings.MsgInstallModulesNotFound);
                }
            });
        }


    }
}
