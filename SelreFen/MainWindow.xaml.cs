/*
 * Drives the uninstaller window through four overlay grids (preparing, close-CAM prompt, progress
 * and completion), and each Show method leaves exactly one visible. Yes starts a background task.
 * If warnings are on and the CAM exe is running, the task shows the close prompt and polls until
 * CAM exits, then runs UninstallHelper.UninstallProcess. The Show methods other than
 * ShowPreparingGrid go through the dispatcher because that task calls them. StartSilentUninstall
 * runs the same sequence without a click, blocks its caller until the task ends, then exits the
 * process.
 */
using SharedSources;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using static SharedSources.PublicConstants;
using SelreFen.Helpers;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace SelreFen
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Title = DistNameConverter.ConvertReservedName(Localizer.Properties.Strings.LabelCAMUninstaller);
        }


        private void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            // Exit is ignored while the uninstall runs; No always closes.
            if (exitDisabled) return;

            Application.Current.Shutdown();
        }

        private void BtnNo_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton == MouseButton.Left) DragMove();
            }
            catch (Exception error)
            {
                App.ExceptErrorDebug(error);
            }
        }

        private void BtnYes_Click(object sender, RoutedEventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                // The CAM path comes from ExecuteCommand when MainRegistryKey is set and holds it.
                // Otherwise the current DornezoCAMExeFn is kept.
                if (MainRegistryKey != null)
                {
                    DornezoCAMExeFn = MainRegistryKey.GetValue("ExecuteCommand", DornezoCAMExeFn).ToString();
                }
                Logger.Log("Check for runned WelvaRix", Logger.LogMessageLevel.Info);
                if (App.ShowWarnings && ProcessScaner.CamIsLaunched(DornezoCAMExeFn))
                {
                    ShowCloseCAMGrid();
                    // Polls every 2 s. exitDisabled is cleared inside the loop, so Exit works
                    // while the user is asked to close the CAM.
                    while (ProcessScaner.CamIsLaunched(DornezoCAMExeFn))
                    {
                        Thread.Sleep(2000);
                        exitDisabled = false;
                    }
                }
                // From here until the uninstall returns or throws, Exit is ignored.
                exitDisabled = true;
                ShowUninstallProccessGrid();

                // A failed uninstall leaves the progress grid, but exit works again.
                try
                {
                    UninstallHelper.UninstallProcess(true);
                    ShowUninstallCompletedGrid();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
                exitDisabled = false;
            });
        }

        /// <summary>
        /// Written from the background task and read by BtnExit_Click on the UI thread.
        /// </summary>
        bool exitDisabled = false;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ShowPreparingGrid();
        }

        /// <summary>
        /// App calls this without showing the window first. The same CAM check and uninstall run on
        /// a task, and this method waits for them.
        /// </summary>
        public void StartSilentUninstall()
        {
            bool needClose = false;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    if (MainRegistryKey != null)
                    {
                        DornezoCAMExeFn = MainRegistryKey.GetValue("ExecuteCommand", DornezoCAMExeFn).ToString();
                    }
                    Logger.Log("Check for runned WelvaRix", Logger.LogMessageLevel.Info);
                    if (App.ShowWarnings && ProcessScaner.CamIsLaunched(DornezoCAMExeFn))
                    {
                        // The window appears only when a running CAM must be closed; otherwise the
                        // silent run stays windowless.
                        Dispatcher.BeginInvoke(new Action(() => { Show(); }));
                        ShowCloseCAMGrid();
                        while (ProcessScaner.CamIsLaunched(DornezoCAMExeFn))
                        {
                            // Polls every 5 s, with no Exit button to interrupt it.
                            Thread.Sleep(5000);
                        }
                    }
                    UninstallHelper.UninstallProcess(true);
                    Logger.Log("Uninstall complete. Close uninstaller", Logger.LogMessageLevel.Info);
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
                needClose = true;
            });
            // Blocks the calling thread, checking needClose every 5 s, until the task has finished
            // or thrown.
            while (!needClose)
            {
                Thread.Sleep(5000);
            }
            // Ends the process with exit code 1 whether or not the uninstall threw.
            Environment.Exit(1);
        }



        void ShowPreparingGrid()
        {
            preparingGrid.Visibility = Visibility.Visible;
            uninsProccessGrid.Visibility = Visibility.Hidden;
            uninsProccessComplGrid.Visibility = Visibility.Hidden;
            closeCAMGrid.Visibility = Visibility.Hidden;
        }

        void ShowUninstallProccessGrid()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The progress grid stays hidden in silent mode; the other Show methods have no
                // such check.
                if (!App.SilentMode)
                {
                    preparingGrid.Visibility = Visibility.Hidden;
                    uninsProccessGrid.Visibility = Visibility.Visible;
                    uninsProccessComplGrid.Visibility = Visibility.Hidden;
                    closeCAMGrid.Visibility = Visibility.Hidden;
                }
            }));
        }

        void ShowUninstallCompletedGrid()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                preparingGrid.Visibility = Visibility.Hidden;
                uninsProccessGrid.Visibility = Visibility.Hidden;
                uninsProccessComplGrid.Visibility = Visibility.Visible;
                closeCAMGrid.Visibility = Visibility.Hidden;
            }));
        }

        void ShowCloseCAMGrid()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                preparingGrid.Visibility = Visibility.Hidden;
                uninsProccessGrid.Visibility = Visibility.Hidden;
                uninsProccessComplGrid.Visibility = Visibility.Hidden;
                closeCAMGrid.Visibility = Visibility.Visible;
                Activate();
            }));
        }
    }
}
