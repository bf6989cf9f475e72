/*
 * Shows the module list for an install or a download, lets the user tick modules one by one or
 * pick a Typical or Minimal preset, and keeps the total size needed in App.RequiredSize. On load
 * it chooses which module list to show, sets the localized texts and computes the first total. The
 * checkbox handlers write NeedInstall on the row's module, then update the install-type combo box
 * and the total. The preset handlers set NeedInstall on every module and redraw the rows. In
 * creation mode only download sizes count, and the install-type selector is hidden.
 */
using SharedSources;
using EvreRix.Helpers.FileSystem;
using EvreRix.Helpers.View;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvreRix.Pages
{
    public partial class SelectModules : Page
    {
        public SelectModules()
        {
            InitializeComponent();
            // Binds the XAML to the page itself, so binding paths resolve against this page's
            // members.
            DataContext = this;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // In creation mode the page describes a download. The download-size header is
                // shown, the install-size header is hidden, and the install-type label and combo
                // box are hidden.
                if (App.CreationModeEnabled)
                {
                    aboutModulesLabel.Content = Localizer.Properties.Strings.LabelFollowingModulesWillBeDownload;
                    downloadSizeHeader.Visibility = Visibility.Visible;
                    installSizeHeader.Visibility = Visibility.Hidden;

                    TextBlockInstallType.Visibility = Visibility.Hidden;
                    ComboboxInstallType.Visibility = Visibility.Hidden;
                }
                else
                {
                    // Places the combo box just right of its label: the label's measured text
                    // width plus its left margin plus 5. With a margin of 10 and a width of 80 the
                    // left margin is 95.
                    ComboboxInstallType.Margin = new Thickness(ElementSize.GetTextBlockRealWidth(TextBlockInstallType)
                        + TextBlockInstallType.Margin.Left + 5,
                    ComboboxInstallType.Margin.Top,
                    ComboboxInstallType.Margin.Right,
                    ComboboxInstallType.Margin.Bottom);

                    aboutModulesLabel.Content = Localizer.Properties.Strings.LabelFollowingModulesWillBeInstalled;
                }

                // Picks the source in this order: the RC list when the install page asks for it
                // and the list is not empty, then the offline list for offline installs, then the
                // remote list. The source must be set before RecalculateRequiredSize, which reads
                // modulesData.Items.
                if(MainWindow.InstallPage.InstallRCModules && App.RCModules.Count > 0)
                {
                    modulesData.ItemsSource = App.RCModules;
                }
                else if (App.OfflineInstall)
                {
                    modulesData.ItemsSource = App.OfflineModules;
                }
                else
                {
                    modulesData.ItemsSource = App.RemoteModules;
                }
            }
            catch (Exception ex)
            {
                // Errors here are only logged. The texts below and the size calculation still run
                // because they sit outside the try.
                App.ExceptErrorDebug(ex);
            }

            requiredSizeLabel.Text = Localizer.Properties.Strings.TbTotalSpaceRequired;
            requiredSizeLabel.Text = Localizer.Properties.Strings.TbTotalSpaceRequired;
            TextBlockInstallType.Text = Localizer.Properties.Strings.TbInstallType;

            ComboboxItemTypicalType.Content = Localizer.Properties.Strings.CbItemTypical;
            ComboboxItemMinimalType.Content = Localizer.Properties.Strings.CbItemMinimal;
            ComboboxItemCustomType.Content = Localizer.Properties.Strings.CbItemCustom;

            // Computes the first total from the NeedInstall flags the chosen list already holds.
            RecalculateRequiredSize();
        }

        
        /// <summary>
        /// Clears NeedInstall on each RemoteModule whose lowercased name equals an entry in
        /// OPTIONAL_MODULES. Only the module name is lowercased, so entries match only if they are
        /// lowercase too. Other item types are skipped. It does not redraw the rows or recompute
        /// the total.
        /// </summary>
        private void disableOptionalModules()
        {
            var items = modulesData.Items;
            if (items == null) return;
            foreach (object obj in items)
            {
                if (obj is RemoteModule) {
                    RemoteModule module = (RemoteModule)obj;
                    foreach (string optionalModule in PublicConstants.OPTIONAL_MODULES)
                    {
                        if (module.Name.ToLower().Equals(optionalModule))
                        {
                            module.NeedInstall = false;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds App.RequiredSize from zero on every call, so the total always matches the
        /// current ticks. Every item is cast to RemoteModule; any other type throws into the catch.
        /// </summary>
        private void RecalculateRequiredSize()
        {
            try
            {
                App.RequiredSize = 0;
                foreach (object module in modulesData.Items)
                {
                    if (((RemoteModule)module).NeedInstall)
                    {
                        // For a ticked module with Size 300 and DownloadSize 100, this adds 100 in
                        // creation mode and 400 otherwise.
                        if (App.CreationModeEnabled)
                        {
                            App.RequiredSize += ((RemoteModule)module).DownloadSize;
                        }
                        else
                        {
                            App.RequiredSize += ((RemoteModule)module).Size + ((RemoteModule)module).DownloadSize;
                        }
                    }
                }
                // Shows the total as text made by GetSizeString.
                requiredSize.Text = FilesDirectoryHelper.GetSizeString(App.RequiredSize);

                // Places the combo box again, this time with a gap of 20 after the label's
                // measured width. That width follows the label's current localized text.
                ComboboxInstallType.Margin = new Thickness(TextBlockInstallType.Margin.Left + 
                    ElementSize.GetTextBlockRealWidth(TextBlockInstallType) + 20,
                    ComboboxInstallType.Margin.Top, 
                    ComboboxInstallType.Margin.Right, 
                    ComboboxInstallType.Margin.Bottom);
            }
            catch (Exception ex)
            { 
                App.ExceptErrorDebug(ex);
            }
        }

        /// <summary>
        /// The checkbox's DataContext is its row's module. The flag must be set before the two
        /// calls below, because both read NeedInstall.
        /// </summary>
        private void SelectModuleCb_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                object module = ((CheckBox)e.Source).DataContext;
                if (module != null)
                {
                    ((RemoteModule)module).NeedInstall = true;
                }
                
                CheckIfNeedShowCustomBuild();
                RecalculateRequiredSize();
            }
            catch (Exception ex)
            {
                App.ExceptErrorDebug(ex);
            }
        }

        /// <summary>
        /// Works like the Checked handler, but clears the flag.
        /// </summary>
        private void SelectModuleCb_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                object module = ((CheckBox)e.Source).DataContext;
                if (module != null)
                {
                    ((RemoteModule)module).NeedInstall = false;
                }

                CheckIfNeedShowCustomBuild();
                RecalculateRequiredSize();
            }
            catch (Exception ex)
            {
                App.ExceptErrorDebug(ex);
            }
        }

        /// <summary>
        /// Typical preset: ticks every RemoteModule. Refresh redraws the rows so their checkboxes
        /// show the new flags.
        /// </summary>
        private void ComboboxItemTypicalType_Selected(object sender, RoutedEventArgs e)
        {
            try
            {
                var items = modulesData.Items;
                if (items == null) return;
                foreach (object module in items)
                {
                    if (module is RemoteModule)
                    {
                        RemoteModule remoteModule = (RemoteModule)module;
                        remoteModule.NeedInstall = true;
                    }
                }
                modulesData.Items.Refresh();
            }
            catch (Exception ex)
            {
                App.ExceptErrorDebug(ex);
            }
        }

        /// <summary>
        /// Minimal preset: NeedInstall becomes the inverse of CheckCanDisableModule. Only modules
        /// that cannot be disabled stay ticked.
        /// </summary>
        private void ComboboxItemMinimalType_Selected(object sender, RoutedEventArgs e)
        {
            try
            {
                var items = modulesData.Items;
                if (items == null) return;
                foreach (object module in items)
                {
                    if (module is RemoteModule) ((RemoteModule)module).NeedInstall = 
                            !DisableModuleConverter.CheckCanDisableModule((RemoteModule)module);
                }
                modulesData.Items.Refresh();
            }
            catch (Exception ex)
            {
                App.ExceptErrorDebug(ex);
            }
        }

        /// <summary>
        /// Matches the combo box to the current selection. Typical means every item is selected.
        /// Minimal means exactly the modules that can't be disabled are selected, as the Minimal
        /// preset sets them. Anything else shows and selects the otherwise collapsed Custom item.
        /// With 10 modules, 10 ticked gives typical, the 4 fixed ones give minimal and any other 4
        /// give custom.
        /// </summary>
        private void CheckIfNeedShowCustomBuild()
        {
            try
            {
                var items = modulesData.Items;
                if (items == null) return;
                // Counts every item, of any type. needInstallCount counts only the ticked
                // RemoteModules.
                int itemsCount = modulesData.Items.Count;
                int needInstallCount = 0;
                foreach (object module in items)
                {
                    if (module is RemoteModule)
                        if (((RemoteModule)module).NeedInstall)
                            needInstallCount++;
                }
                // True when every module is ticked exactly when it cannot be disabled. On an empty
                // list All gives true.
                bool minimal = items.OfType<RemoteModule>().All(m => m.NeedInstall != DisableModuleConverter.CheckCanDisableModule(m));

                // Index 0 is Typical, 1 is Minimal and 2 is Custom. From Typical, only a switch to
                // Custom is checked. With 10 modules and 9 ticked, Custom is shown and selected.
                if (ComboboxInstallType.SelectedIndex == 0)
                {
                    ComboboxItemCustomType.Visibility = itemsCount != needInstallCount 
                        ? Visibility.Visible 
                        : Visibility.Collapsed;

                    ComboboxInstallType.SelectedIndex = itemsCount != needInstallCount
                        ? 2 : 0;
                }
                else if (ComboboxInstallType.SelectedIndex == 1)
                {
                    // From Minimal, any change away from the minimal set moves the selection to
                    // Custom.
                    ComboboxItemCustomType.Visibility = !minimal
                        ? Visibility.Visible
                        : Visibility.Collapsed;

                    ComboboxInstallType.SelectedIndex = !minimal
                        ? 2 : 1;
                }
                else
                {
                    // From Custom, a full selection is checked first. If no module can be
                    // disabled, the full and minimal sets are the same and Typical wins.
                    if(itemsCount == needInstallCount)
                    {
                        ComboboxItemCustomType.Visibility = Visibility.Collapsed;
                        ComboboxInstallType.SelectedIndex = 0;
                    }    
                    else if (minimal)
                    {
                        ComboboxItemCustomType.Visibility = Visibility.Collapsed;
                        ComboboxInstallType.SelectedIndex = 1;
                    }    
                    else
                    {
                        ComboboxItemCustomType.Visibility = Visibility.Visible;
                        ComboboxInstallType.SelectedIndex = 2;
                    }
                }
            }
            catch (Exception ex)
            {
                App.ExceptErrorDebug(ex);
            }
        }

        /// <summary>
        /// Marks Tab as handled, so the grid does no further processing of the Tab key.
        /// </summary>
        private void ModulesData_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Tab) 
                {                  
                    e.Handled = true;
                }
            }
            catch { }
        }
    }
}
