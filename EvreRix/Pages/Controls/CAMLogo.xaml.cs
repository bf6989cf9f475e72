/*
 * Shows the installer's logo image when a static URI has been set, choosing an SVG or a bitmap
 * image control by file extension. The URI is shared by every instance and read on Loaded, so it
 * must be assigned before the control loads. DataContext is the control itself, which lets the
 * XAML bind CreateOfflineInstallerVisibility.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace EvreRix.Pages.Controls
{
    /// <summary>
    /// Interaction logic for CAMLogo.xaml
    /// </summary>
    public partial class CAMLogo : UserControl
    {
        public static Uri? ImageCamLogoUri; // Uri to installer image

        public Visibility CreateOfflineInstallerVisibility =>
            App.CreationModeEnabled ? Visibility.Visible : Visibility.Collapsed;

        public CAMLogo()
        {
            InitializeComponent();

            DataContext = this;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ImageCamLogoUri == null)
                {
                    LogoWithImage.Visibility = Visibility.Collapsed;
                }
                else
                {
                    LogoWithImage.Visibility = Visibility.Visible;
                    // The extension test ignores case, so .SVG also selects the SVG control; the
                    // unused control is Hidden, keeping its layout space.
                    if (Path.GetExtension(Path.GetFileName(ImageCamLogoUri.LocalPath)).ToLower().Equals(".svg"))
                    {
                        ImageLogoSvg.Visibility = Visibility.Visible;
                        ImageLogoPng.Visibility = Visibility.Hidden;

                        ImageLogoSvg.Source = new Uri(ImageCamLogoUri.AbsoluteUri);
                    }
                    else
                    {
                        ImageLogoSvg.Visibility = Visibility.Hidden;
                        ImageLogoPng.Visibility = Visibility.Visible;

                        // A failing image load here or above is swallowed by the empty catch,
                        // leaving the visibilities as already set.
                        ImageLogoPng.Source = new BitmapImage(ImageCamLogoUri);
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }

            InvalidateVisual();
        }

    }
}
