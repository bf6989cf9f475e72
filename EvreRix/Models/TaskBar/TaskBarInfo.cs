/*
 * Mirrors installer progress on the Windows taskbar button. Download and install percentages are
 * stored separately, each capped at 100, and combined into one value from 0 to 1; the Show methods
 * set a state with a full bar. Every change is queued to the main window's dispatcher, so it runs
 * on the UI thread in call order, and a null TaskbarItemInfo makes each call do nothing.
 */
using System;
using System.Windows;
using System.Windows.Shell;
using SharedSources;

namespace EvreRix.Models.TaskBar
{
    public class TaskBarInfo
    {
        private readonly TaskbarItemInfo? TaskbarItemInfo;

        private double downloadProgress = 0;
        private double installProgress = 0;

        public TaskBarInfo(TaskbarItemInfo? taskbarItemInfo)
        {
            TaskbarItemInfo = taskbarItemInfo;
        }

        public void ShowPauseInstall()
        {
            ChangeState(TaskbarItemProgressState.Error);
        }

        public void ShowStartInstall()
        {
            ChangeState(TaskbarItemProgressState.Normal);
        }

        public void ShowCompletedInstall()
        {
            ChangeState(TaskbarItemProgressState.None);
        }

        public void ChangeInstallProgress(double value)
        {
            // Install progress always counts as half the bar: download 100 and install 50 give
            // (100 + 50) / 200 = 0.75.
            installProgress = value > 100 ? 100 : value;

            ChangeTotalProgress((downloadProgress + installProgress) / 200);
        }

        public void ChangeDownloadProgress(double value)
        {
            downloadProgress = value > 100 ? 100 : value;

            // In creation mode download alone can fill the bar: download 60 with install 0 gives
            // 60 / 100 = 0.6.
            ChangeTotalProgress((downloadProgress + installProgress) / (App.CreationModeEnabled ? 100 : 200));
        }

        private void ChangeTotalProgress(double value)
        {
            // The catch only covers scheduling, such as a null main window; exceptions inside the
            // lambda happen later on the UI thread.
            try
            {
                App.MainAppWindow.Dispatcher.BeginInvoke(() =>
                {
                    if (TaskbarItemInfo == null) return;

                    if (value > 1) value = 1;

                    // Every progress update switches the state to Normal, which shows the value.
                    // It is set here, not queued through ChangeState, which would reset the value
                    // to 1.
                    if (TaskbarItemInfo.ProgressState != TaskbarItemProgressState.Normal)
                        TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;

                    TaskbarItemInfo.ProgressValue = value; 
                });
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        private void ChangeState(TaskbarItemProgressState state)
        {
            try
            {
                App.MainAppWindow.Dispatcher.BeginInvoke(() =>
                {
                    if (TaskbarItemInfo != null)
                    {
                        TaskbarItemInfo.ProgressState = state;
                        // A state change always shows a full bar until a later progress update
                        // overwrites the value.
                        TaskbarItemInfo.ProgressValue = 1;
                    }
                });
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }
    }
}
