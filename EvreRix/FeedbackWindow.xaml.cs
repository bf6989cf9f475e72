/*
 * Collects free-text feedback, sends it in the background with a version prefix, then shows a
 * thank-you view and hides itself after three seconds. LoadFeedBackText runs in the constructor
 * and again on Loaded, resetting the greeting and the input view. IsShowing is set on Loaded and
 * Activated and cleared on hide. Send stays disabled until the text differs from a fragment of the
 * greeting.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SharedSources;
using EvreRix.Helpers.Web;

namespace EvreRix
{
    public partial class FeedbackWindow
    {

        /// <summary>
        /// Holds the greeting last placed in the text box; TextChanged compares the user's text
        /// against it.
        /// </summary>
        private string Message = "";
        public FeedbackWindow()
        {
            InitializeComponent();
            LoadFeedBackText();

        }

        public bool IsShowing { get; private set; }
        private void BtnSend_Click(object sender, RoutedEventArgs e)
        {
            anyIdeasLabel.Visibility = Visibility.Collapsed;
            feedbackTextBox.Visibility = Visibility.Collapsed;
            btnSend.Visibility = Visibility.Collapsed;
            thankYouLabel.Visibility = Visibility.Visible;
            userLabel.Visibility = Visibility.Visible;
            progressbar.Visibility = Visibility.Visible;
            // The reply address comes from the sign-in response when present, otherwise a fixed
            // fallback address.
            string replyTo = App.SignResponse != null ? App.SignResponse.email : "user@mail.example";
            string message = feedbackTextBox.Text;
            message = "Installer Version:" + PublicConstants.VersionTimeStamp + " " + message;

            // Runs the send on a pool thread so the UI stays responsive; the returned task is not
            // awaited.
            Task.Factory.StartNew(() => FeedbackHelper.Send(replyTo, message));
            Task.Factory.StartNew(delegate
            {
                // Keeps the thank-you view up for three seconds, then marshals back to the UI
                // thread to hide the window through the exit handler.
                Thread.Sleep(3000);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    BtnExit_Click(sender, e);
                }));
            });


        }

        private void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            IsShowing = false;
            // Hides rather than closes, leaving the instance available to show again.
            Hide();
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

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadFeedBackText();
            IsShowing = true;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            IsShowing = true;
        }

        public void LoadFeedBackText()
        {
            Message = App.SignResponse != null
                ? Localizer.Properties.Strings.MsgHelloIam + " " + App.SignResponse.name + " " + Localizer.Properties.Strings.MsgFrom + " " + App.SignResponse.company
                : Localizer.Properties.Strings.MsgHello;

            Message = Message + "." + Environment.NewLine
                      + Localizer.Properties.Strings.MsgHaveGreatIdea + " " + Localizer.Properties.Strings.MsgInstaller + " " + PublicConstants.Vis_ProductName + ":" +
                      Environment.NewLine;
            feedbackTextBox.Text = Message;
            // Deferred to Background priority so focus and caret placement run after pending
            // layout work.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                feedbackTextBox.Focus();
                feedbackTextBox.CaretIndex = feedbackTextBox.Text.Length - 1;
            }), System.Windows.Threading.DispatcherPriority.Background);
            anyIdeasLabel.Visibility = Visibility.Visible;
            feedbackTextBox.Visibility = Visibility.Visible;
            btnSend.Visibility = Visibility.Visible;
            thankYouLabel.Visibility = Visibility.Collapsed;
            userLabel.Visibility = Visibility.Collapsed;
            progressbar.Visibility = Visibility.Collapsed;
            userLabel.Text = App.SignResponse != null ? App.SignResponse.name : "";
        }

        private void FeedbackTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Line breaks are stripped from both sides, so the untouched greeting, or any piece of
            // it such as the greeting with its end deleted, keeps Send disabled.
            if (feedbackTextBox.Text.Length == 0 || Message.Replace("\n", "").Replace("\r", "").Contains(feedbackTextBox.Text.Replace("\n", "").Replace("\r", "")))
            {
                btnSend.IsEnabled = false;
            }
            else btnSend.IsEnabled = true;

        }
    }
}
