/*
 * Shows a draggable modal message window that widens to fit its text. ShowModal blocks on
 * ShowDialog until a button handler sets DialogResult and closes the window.
 */
using System.Windows;
using System.Windows.Input;
using EvreRix.Helpers.View;

namespace EvreRix
{
    public partial class CustomMessageBox 
    {
        public CustomMessageBox(string message)
        {
            InitializeComponent();
            messageLabel.Text = message;
            double labelWidth = ElementSize.GetTextBlockRealWidth(messageLabel);
            // Grows the window by however much the text exceeds 160 units, so a 200-wide label
            // adds 40 to Width.
            if (labelWidth > 160) Width += labelWidth - 160;
        }

        /// <summary>
        /// Returns true after Yes, and false after No or Exit.
        /// </summary>
        public static bool? ShowModal(string message)
        {
            var mb = new CustomMessageBox(message);
            return mb.ShowDialog();
        }

        private void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void BtnYes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void BtnNo_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }
    }
}
