/*
 * Signs the user in through SignInHelper.DoDealerSignIn and moves on to the preparing page on
 * success. The login and password typed in are copied into properties, and the license agreement
 * must be accepted first. When App.CheckIfNeedHideAuthorizeBox is true, the login group is hidden
 * and the agreement text is shown in the page. StartSignIn runs when Enter is pressed in the
 * password box, and it is also public. It disables the next button during the call and stores the
 * server response in App.SignResponse. ShowCustomManifest, running on a background task, may show
 * a checkbox that picks a manifest file and keeps its path in App.CustomManifestFile.
 */
using SharedSources;
using EvreRix.Helpers.Web;
using EvreRix.Models.DornezoServerApi;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvreRix.Pages
{
    public partial class SignIn : Page
    {
        public SignIn()
        {
            InitializeComponent();
            DataContext = this;      
        }

        /// <summary>
        /// Starts as true. When it is false, Enter shows the acceptance message and moves focus to
        /// the checkbox instead of signing in.
        /// </summary>
        public bool LicenseAgreementAccepted { get; set; } = true;

        /// <summary>
        /// Login and Password start empty, so StartSignIn's Equals("") checks find an empty string,
        /// not null, before anything is typed.
        /// </summary>
        public string Login { get; set; } = "";

        public string Password { get; set; } = "";

        /// <summary>
        /// Only StartSignIn sends this scope. SilentLogin's request has no scope.
        /// </summary>
        private readonly string nbscope = "sprutcamnb";

        /// <summary>
        /// The error message sits 20 above the bottom while the custom-manifest checkbox is shown,
        /// and 45 otherwise.
        /// </summary>
        private void UpdateErrorMessagePosition(bool customManifestVisible)
        {
            if(customManifestVisible)
            {
                acceptErrorMessage.Margin = new Thickness(60, 0, 0, 20);
            }
            else
            {
                acceptErrorMessage.Margin = new Thickness(60, 0, 0, 45);
            }
        }

        public void ShowCustomManifest()
        {
            // The work runs on a pool thread, so every UI change goes through
            // Dispatcher.BeginInvoke. Nothing is shown unless the App flag tested here is set.
            Task.Factory.StartNew(() =>
            {
                if (App.InsideDornezoTechOffice)
                {
                    // With no manifest file yet, it waits one second and shows the checkbox
                    // unticked. With a file, it ticks the box first. UseCustomManifest_Checked
                    // then returns early, so no dialog opens. Calls queued with BeginInvoke run in
                    // order, so the tick comes before the box is made visible.
                    if (App.CustomManifestFile == null)
                    {
                        Thread.Sleep(1000);
                    }
                    else
                    {
                        Dispatcher.BeginInvoke(new System.Action(() =>
                        {
                            UseCustomManifest.IsChecked = true;
                        }));
                    }

                    Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        UseCustomManifest.Visibility = Visibility.Visible;
                        UpdateErrorMessagePosition(true);
                    }));
                }
            });
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // PasswordBox.Password is not a dependency property, so this handler copies it by
                // hand.
                Password = passwordBox.Password;
            }
            catch (Exception ex)
            {
                App.ExceptErrorDebug(ex);
            }
        }

        private void LoginBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                Login = loginBox.Text;
            }
            catch (Exception ex)
            {
                App.ExceptErrorDebug(ex);
            }
        }

        private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Any key press in the password box hides the form error and the acceptance
                // message.
                App.MainAppWindow.HideErrorInForm();
                acceptErrorMessage.Visibility = Visibility.Hidden;
                // Reads the live keyboard state for Enter rather than e.Key.
                if (e.KeyboardDevice.IsKeyDown(Key.Enter))
                {
                    if (!LicenseAgreementAccepted)
                    {
                        acceptErrorMessage.Text = Localizer.Properties.Strings.MsgNeedAcceptLicenseAgreement;
                        acceptErrorMessage.Visibility = Visibility.Visible;
                        acceptAgreement.Focus();
                        return;
                    }

                    // QuickInstall is set before the sign-in attempt.
                    MainWindow.QuickInstall = true;
                    StartSignIn();
                }
            }
            catch (Exception ex)
            {
                App.ExceptErrorDebug(ex);
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Here the agreement is shown in the page: the RTF resource is turned into bytes
                // with Encoding.Default and loaded into the RichTextBox selection.
                if (App.CheckIfNeedHideAuthorizeBox())
                {
                    acceptAgreement.Visibility = Visibility.Hidden;
                    licenseAgrWithLink.Visibility = Visibility.Hidden;
                    LoginGroupBox.Visibility = Visibility.Hidden;
                    licenseAgreemBox.Visibility = Visibility.Visible;
                    acceptAgreementOffline.Visibility = Visibility.Visible;
                    using (MemoryStream memTextRtf = new MemoryStream(Encoding.Default.GetBytes(Properties.Resources.LicenceAgreement)))
                    {
                        licenseAgreemBox.Selection.Load(memTextRtf, DataFormats.Rtf);
                    }
                }
                else
                {
                    acceptAgreement.Visibility = Visibility.Visible;
                    licenseAgrWithLink.Visibility = Visibility.Visible;
                    // Places the link 45 past the checkbox's ActualWidth, which has been laid out
                    // by the time Loaded fires.
                    licenseAgrWithLink.Margin = new Thickness(acceptAgreement.ActualWidth + 45,
                        licenseAgrWithLink.Margin.Top,
                        licenseAgrWithLink.Margin.Right,
                        licenseAgrWithLink.Margin.Bottom);
                }
                
            }
            catch(Exception ex)
            {
                // Errors are logged, and the localized texts below are still set because they sit
                // outside the try.
                Logger.Error(ex);
            }

            TbAccept.Text = Localizer.Properties.Strings.TbAccept;
            TbAcceptOffline.Text = Localizer.Properties.Strings.TbAccept;

            LinkLicenseAgreement.Text = Localizer.Properties.Strings.LinkLicenseAgreement;
        }

        /// <summary>
        /// Makes the same server call as StartSignIn without a scope and with no UI. It returns the
        /// success flag, or false on any exception, and does not store the response in
        /// App.SignResponse.
        /// </summary>
        public bool SilentLogin()
        {
            bool result = false;
            try
            {
                PersonSignInRequest CurrentSignRequest = new PersonSignInRequest
                {
                    login = Login,
                    pass = Password
                };

                PersonSignResponse CurrentSignResponse = SignInHelper.DoDealerSignIn(CurrentSignRequest);
                result = CurrentSignResponse.success;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            return result;
        }

        public bool StartSignIn()
        {
            bool result = false;
            
            try
            {
                // The finally block turns the button back on for every path, including the early
                // returns for empty fields.
                App.MainAppWindow.SetEnabledNextButton(false); 
                // Login is checked before password, so only one message shows at a time. Focus is
                // moved through BeginInvoke.
                if (Login.Equals(""))
                {
                    App.MainAppWindow.ShowErrorInForm(Localizer.Properties.Strings.MsgEnterLoginOrEmail);
                    Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        loginBox.Focus();
                    }));
                    return false;
                }

                if (Password.Equals(""))
                {
                    App.MainAppWindow.ShowErrorInForm(Localizer.Properties.Strings.MsgEnterPassword);
                    Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        passwordBox.Focus();
                    }));
                    return false;
                }
            
                PersonSignInRequest CurrentSignRequest = new PersonSignInRequest
                {
                    login = Login,
                    pass = Password,
                    scope = nbscope
                };

                // Errors from the server call are shown to the user as their message text. The
                // outer catch handles other errors.
                try
                {
                    App.SignResponse = SignInHelper.DoDealerSignIn(CurrentSignRequest);
                    if (App.SignResponse.success)
                    {
                        // On success all buttons are hidden and the page moves on to the preparing
                        // page.
                        App.MainAppWindow.HideAllButtons();
                        App.MainAppWindow.NavigateToPage(MainWindow.PreparingPage);
                        result = true;
                    }
                    else
                    {
                        // When the server gives no error text, the localized generic sign-in error
                        // is shown instead.
                        if (App.SignResponse.errorMessage.Equals(""))
                        {
                            App.MainAppWindow.ShowErrorInForm(Localizer.Properties.Strings.MsgDealerAuthorizeError);
                        }
                        else
                        {
                            App.MainAppWindow.ShowErrorInForm(App.SignResponse.errorMessage);
                        }
                    }
                }
                catch (Exception ex)
                {
                    App.MainAppWindow.ShowErrorInForm(ex.Message);
                }
            }
            catch(Exception ex)
            {
                App.ExceptErrorDebug(ex);
            }
            finally
            {
                App.MainAppWindow.SetEnabledNextButton(true);
            }
            return result;
        }

        private void Run_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Writes the agreement resource to the file named by the constant, relative to the
                // current directory, and opens it with the file's shell association.
                File.WriteAllText(PublicConstants.LicenseAgreementFileName, Properties.Resources.LicenceAgreement);
                System.Diagnostics.Process.Start(@PublicConstants.LicenseAgreementFileName);
            }
            catch (Exception ex)
            {
                App.ExceptErrorDebug(ex);
            }
        }

        private void UseCustomManifest_Checked(object sender, RoutedEventArgs e)
        {
            // Returns early when a file is already chosen, as happens when ShowCustomManifest
            // ticks the box itself.
            if (App.CustomManifestFile != null) return;
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            // The filter allows only files with the main manifest extension, and the dialog starts
            // in ExeDir.
            openFileDialog.Filter = "DornezoCAM 16 install descriptor|*." + PublicConstants.MAIN_MANIFEST_EXTENCION;
            openFileDialog.InitialDirectory = PublicConstants.ExeDir;
            bool? dialogResult = openFileDialog.ShowDialog();
            if (dialogResult == true)
            {
                App.CustomManifestFile = openFileDialog.FileName;
            }
            else
            {
                // Cancelling the dialog unticks the box, and the Unchecked handler then clears the
                // path.
                UseCustomManifest.IsChecked = false;
            }
        }

        private void UseCustomManifest_Unchecked(object sender, RoutedEventArgs e)
        {
            // Clears the path, so the next tick opens the dialog again.
            App.CustomManifestFile = null;
        }
    }
}
