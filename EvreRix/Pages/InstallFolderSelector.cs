/*
 * Lets the user pick the install folder (in creation mode, the offline build folder), shows how
 * many bytes are needed and shows a warning icon when the target drive lacks room. The chosen path
 * is kept in SharedSources.PublicConstants.InstallationFolder. The text box, the folder dialog and
 * the release-candidate checkbox all write it, and CheckFreeSpace, CheckDriveExists and
 * CheckInstallFolder read it. RecalculateRequiredSize sets App.RequiredSize from the module list
 * chosen by the release-candidate, offline and creation flags, and RecalculateRequiredSizeUI then
 * refreshes the size text and the warning icon. Most handlers catch exceptions and pass them to
 * App.ExceptErrorDebug instead of letting them escape to the UI.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using EvreRix.Helpers.FileSystem;
using EvreRix.Helpers.View;
using EvreRix.Helpers.Modules;
using Application = System.Windows.Application;
using Binding = System.Windows.Data.Binding;

namespace EvreRix.Pages
{
    public partial class InstallFolderSelector : Page
    {
        public string RequiredSizeString { get; set; } = "0 Mb";

        public InstallFolderSelector()
        {
            InitializeComponent();
            // Aligns the size value once here and again in Page_Loaded after the caption is
            // localized, because the offset depends on the caption's measured width.
            ResizeLocalizedElements();
            // Makes the page its own binding source, so XAML bindings to public properties such as
            // RequiredSizeString resolve against this instance.
            DataContext = this;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The release-candidate option shows only when the office flag on App is set and
                // at least one RC module is known.
                if (App.InsideDornezoTechOffice && App.RCModules.Count > 0)
                    SelectReleaseCand.Visibility = Visibility.Visible;
                else
                    SelectReleaseCand.Visibility = Visibility.Collapsed;
                
                // In creation mode the shortcut option is hidden, and the folder caption below
                // switches to the offline build folder text.
                if (App.CreationModeEnabled)
                    SelectCreateShortcut.Visibility = Visibility.Collapsed;
                else
                    SelectCreateShortcut.Visibility = Visibility.Visible;

                installFolderLabel.Text = 
                    App.CreationModeEnabled ? Localizer.Properties.Strings.TbOfflineVersionBuildFolder : Localizer.Properties.Strings.TbInstallfolder;
                
                // Shows App.RequiredSize as set by earlier loading; later changes reach this text
                // only through RecalculateRequiredSizeUI.
                requiredSize.Text = FilesDirectoryHelper.GetSizeString(App.RequiredSize);
                installFolder.Text = SharedSources.PublicConstants.InstallationFolder;
                TbInstallRC.Text = Localizer.Properties.Strings.TbInstallRC;
                LabelCreateShortcut.Text = Localizer.Properties.Strings.LabelCreateShortcut;
                requiredSizeCaption.Text = Localizer.Properties.Strings.TbRequiredSize;
                TbSelectInstallFolder.Text = Localizer.Properties.Strings.TbSelectInstallFolder;
                // The icon is shown when free space on the target is not strictly greater than the
                // required size.
                SetWarningRequireSizeVisibiliy(!CheckFreeSpace());
                ResizeLocalizedElements();

                // Restores the checkbox when the build is already release candidate, for example
                // after Preparing forced it because no release modules were found. Setting
                // IsChecked to true raises SelectReleaseCand_Checked, which recalculates the size.
                if (SharedSources.PublicConstants.Build == SharedSources.Builds.Types.Release_Cadidat)
                {
                    SelectReleaseCand.IsChecked = true;
                }
            }
            catch (Exception exception)
            {
                App.ExceptErrorDebug(exception);
            }
        }

        private void ResizeLocalizedElements()
        {
            if (App.SilentMode)
            {
                return;
            }
            
            try
            {
                // Puts the value just after the caption: left = caption left + measured caption
                // width + 20. For example, 10 + 90 + 20 gives 120. Top, right and bottom keep
                // their current values.
                requiredSize.Margin = new Thickness(requiredSizeCaption.Margin.Left + 
                                                    ElementSize.GetTextBlockRealWidth(requiredSizeCaption) + 20, requiredSize.Margin.Top, requiredSize.Margin.Right, requiredSize.Margin.Bottom);
            }
            catch (Exception exception)
            {
                App.ExceptErrorDebug(exception);
            }
        }

        private void BtnChangeInstallFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (FolderBrowserDialog dialog = new FolderBrowserDialog())
                {
                    // The dialog starts at the text box path, or at the stored folder when the box
                    // is empty. A start path that does not exist is not set, so the dialog opens
                    // at its default location.
                    if (installFolder.Text.Length == 0)
                    {
                        if (Directory.Exists(SharedSources.PublicConstants.InstallationFolder))
                        {
                            dialog.SelectedPath = SharedSources.PublicConstants.InstallationFolder;
                        }
                    }
                    else
                    {
                        if (Directory.Exists(installFolder.Text))
                        {
                            dialog.SelectedPath = installFolder.Text;
                        }
                    }
                    
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // Only an existing directory is accepted. Setting installFolder.Text also
                        // raises InstallFolder_TextChanged with the same path, and the explicit
                        // assignment makes sure the stored folder is current before the free-space
                        // check.
                        if (Directory.Exists(dialog.SelectedPath))
                        {
                            installFolder.Text = dialog.SelectedPath;
                            
                            SharedSources.PublicConstants.InstallationFolder = installFolder.Text;
                            SetWarningRequireSizeVisibiliy(!CheckFreeSpace());
                            App.MainAppWindow.HideErrorInForm();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                App.ExceptErrorDebug(exception);
            }
        }

        public bool CheckDriveExists()
        {
            bool driveExists;

            try
            {
                // Tests only the root of the path, e.g. "C:\" for "C:\Programs\App". A relative
                // path has an empty root, so the result is false; any exception is logged and also
                // gives false.
                driveExists = Directory.Exists(Path.GetPathRoot(SharedSources.PublicConstants.InstallationFolder));
            }
            catch (Exception exception)
            {
                driveExists = false;
                SharedSources.Logger.Error(exception);
            }

            return driveExists;
        }

        public bool CheckFreeSpace()
        {
            bool checkFreeSpace;

            try
            {
                // The comparison is strict, so free space exactly equal to the required bytes
                // counts as too little. A failure while reading free space is logged and treated
                // as too little.
                checkFreeSpace = FilesDirectoryHelper.GetFreeSpaceByPath(SharedSources.PublicConstants.InstallationFolder) > App.RequiredSize;
            }
            catch (Exception exception)
            {
                checkFreeSpace = false;
                SharedSources.Logger.Error(exception);
            }

            return checkFreeSpace;
        }
        
        public bool CheckInstallFolder()
        {
            bool installFolderExists;

            try
            {
                // Creates the folder when it is missing. Returns false, after logging, when
                // creation throws, for example on an invalid path or denied access.
                if (!Directory.Exists(SharedSources.PublicConstants.InstallationFolder))
                {
                    Directory.CreateDirectory(SharedSources.PublicConstants.InstallationFolder);
                }
                installFolderExists = true;
            }
            catch (Exception exception)
            {
                installFolderExists = false;
                SharedSources.Logger.Error(exception);
            }

            return installFolderExists;
        }

        public void RecalculateRequiredSize()
        {
            try
            {
                // Chooses the list in priority order: RC modules when the install page asks for
                // them, otherwise offline modules, otherwise remote modules.
                var InstallRemoteModules = new List<SharedSources.RemoteModule>();   
                if (MainWindow.InstallPage.InstallRCModules)
                {
                    InstallRemoteModules = App.RCModules;
                }
                else if (App.OfflineInstall)
                {
                    InstallRemoteModules = App.OfflineModules;
                }
                else
                {
                    InstallRemoteModules = App.RemoteModules;
                }
                    
                if (App.CreationModeEnabled)
                {
                    // In creation mode the total comes from RemoteModulesManager's download total
                    // for the whole chosen list.
                    App.RequiredSize = RemoteModulesManager.GetTotalBytesToDownload(InstallRemoteModules);
                }
                else
                {
                    // Otherwise the total is rebuilt from zero, and each module marked NeedInstall
                    // adds Size plus DownloadSize. Modules of 300+100 and 50+20 give 470, and a
                    // module not needed adds nothing. Any exception is swallowed, leaving whatever
                    // total was reached.
                    App.RequiredSize = 0;
                    foreach (var remoteModule in InstallRemoteModules)
                        if (remoteModule.NeedInstall) 
                            App.RequiredSize += remoteModule.Size + remoteModule.DownloadSize;
                } 
            }
            catch (Exception)
            {
            }
        }

        private void RecalculateRequiredSizeUI()
        {
            try
            {
                // The order matters: first the new size, then the free-space test against it, then
                // the displayed text.
                RecalculateRequiredSize();
                SetWarningRequireSizeVisibiliy(!CheckFreeSpace());
                requiredSize.Text = FilesDirectoryHelper.GetSizeString(App.RequiredSize);
            }
            catch (Exception)
            {
            }
        }
        
        private void InstallFolder_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Each edit writes straight to the shared folder. The warning icon is not
                // refreshed here, only after the dialog or a size recalculation.
                SharedSources.PublicConstants.InstallationFolder = installFolder.Text;
            }
            catch (Exception exception)
            {
                App.ExceptErrorDebug(exception);
            }
        }

        public void SetWarningRequireSizeVisibiliy(bool flag)
        {
            try
            {
                // Hidden rather than Collapsed, so the icon keeps its layout space and nothing
                // moves when it appears.
                imgWarningRequireSize.Visibility = flag ? Visibility.Visible : Visibility.Hidden;
            }
            catch (Exception exception)
            {
                App.ExceptErrorDebug(exception);
            }
        }

        private void SelectReleaseCand_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking switches the build back to Release and recomputes the size from the
            // remote or offline list.
            MainWindow.InstallPage.InstallRCModules = false;
            SharedSources.PublicConstants.Build = SharedSources.Builds.Types.Release;
            RecalculateRequiredSizeUI(); 
        }
        
        private void SelectReleaseCand_Checked(object sender, RoutedEventArgs e)
        {
            MainWindow.InstallPage.InstallRCModules = true;
            SharedSources.PublicConstants.Build = SharedSources.Builds.Types.Release_Cadidat;
            // Rewrites the box from the stored folder, which raises InstallFolder_TextChanged with
            // the same value, before the size is recomputed for the RC list.
            installFolder.Text = SharedSources.PublicConstants.InstallationFolder;
            RecalculateRequiredSizeUI(); 
        }

        private void SelectCreateShortcut_Unchecked(object sender, RoutedEventArgs e)
        {
            App.CreateShortcutOnDesktop = false;
        }

        /// <summary>
        /// The shortcut choice is only stored in App.CreateShortcutOnDesktop; nothing on this page
        /// acts on it.
        /// </summary>
        private void SelectCreateShortcut_Checked(object sender, RoutedEventArgs e)
        {
            App.CreateShortcutOnDesktop = true;
        }
    }
}
