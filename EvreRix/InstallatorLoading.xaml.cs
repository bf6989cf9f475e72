/*
 * Downloads an installer to the temp folder and launches it, while a draggable window shows a
 * preparing message. PrepareInstallator awaits the download, pauses briefly, and starts the
 * process only if the file exists. It returns true once the process starts, and false on a missing
 * file or any exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using SharedSources;

namespace EvreRix
{
    public partial class InstallatorLoading
    {
        public InstallatorLoading()
        {
            InitializeComponent();
        }

        public async Task<bool> PrepareInstallator()
        {
            try
            {
                string installerFn = await DownloadInstaller();
                // A fixed 1.5-second wait before launch, run on a pool thread so the window stays
                // responsive.
                await TaskEx.Run(() => Thread.Sleep(1500));

                if (File.Exists(installerFn))
                {
                    // Launches directly rather than through the shell. The quoted /ExeDir keeps
                    // paths with spaces intact, and /force32 is appended only when enabled.
                    var startInfo = new ProcessStartInfo
                    {
                        FileName = installerFn,
                        UseShellExecute = false,
                        Arguments = $"StartInstallator \"/ExeDir={PublicConstants.ExeDir}\"" + (PublicConstants.Force32Enabled ? " /force32" : "")
                    };

                    var sp = new Process
                    {
                        StartInfo =
                            startInfo
                    };
                    sp.Start();


                    return true;

                }
            }
            catch(Exception e)
            {
                App.ExceptErrorDebug(e);
            }
     
            return false;
        }

        private async Task<string> DownloadInstaller()
        {
            var installerFn = "";
            await TaskEx.Run(() =>
            {
                var client = new WebClient();
                // The file always gets the same temp name, so each download overwrites the earlier
                // copy.
                var localfile = Path.GetTempPath() + "\\" + PublicConstants.Updated_ExeName + ".exe";
                client.DownloadFile(PublicConstants.UpdateUrl, localfile);
                // installerFn stays empty when the file is missing, which PrepareInstallator
                // treats as failure. Download errors propagate through the await into its catch.
                if (File.Exists(localfile)) installerFn = localfile;
            });
            return await TaskEx.FromResult(installerFn);
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton == MouseButton.Left) DragMove();
            }
            catch (Exception w)
            {
                App.ExceptErrorDebug(w);
            }
        }

        private void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
               Application.Current.Shutdown();
            }
            catch (Exception w)
            {
                App.ExceptErrorDebug(w);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            anyIdeasLabel.Text = Localizer.Properties.Strings.TbPreparingInstallator;
        }
    }
}
