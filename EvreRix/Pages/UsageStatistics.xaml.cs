/*
 * Page that asks whether usage statistics may be sent. On load it hides the main window buttons
 * and fills three read-only rich text boxes: an uppercase header with the product name
 * highlighted, the main text with reserved names replaced, and a privacy line ending in a
 * clickable link. Either button saves a "1" or "0" flag through FilesDirectoryHelper and moves on
 * to the next page.
 */
using Localizer.Properties;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using EvreRix.Helpers.FileSystem;
using SharedSources;
using System.Diagnostics;

namespace EvreRix.Pages
{
    /// <summary>
    /// Логика взаимодействия для UsageStatistics.xaml
    /// </summary>
    public partial class UsageStatistics : Page
    {
        public UsageStatistics()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            App.MainAppWindow.HideAllButtons();
            
            // IsDocumentEnabled lets embedded elements such as the privacy Hyperlink respond to
            // clicks, while IsReadOnly blocks editing.
            rtbUsageStatsHeader.IsDocumentEnabled = true;
            rtbUsageStatsHeader.IsReadOnly = true;

            rtbUsageStatsMain.IsDocumentEnabled = true;
            rtbUsageStatsMain.IsReadOnly = true;

            rtbUsageStatsPrivacy.IsDocumentEnabled = true;
            rtbUsageStatsPrivacy.IsReadOnly = true;
            
            FillRtbUsageStatsHeader();
            FillRtbUsageStatsMain();
            FillRtbUsageStatsPrivacy();
        }

        private void BtnAcceptSendUsageStats_Click(object sender, RoutedEventArgs e)
        {
            FilesDirectoryHelper.SaveUsageStatsFlag("1");

            HandleNavigation();
        }

        private void BtnDeclineSendUsageStats_Click(object sender, RoutedEventArgs e)
        {
            FilesDirectoryHelper.SaveUsageStatsFlag("0");

            HandleNavigation();
        }

        private static void HandleNavigation()
        {
            // Quick install skips to the preparing page; otherwise the install page follows.
            if (MainWindow.QuickInstall)
            {
                App.MainAppWindow.NavigateToPage(MainWindow.PreparingPage);
            }
            else
            {
                App.MainAppWindow.NavigateToPage(MainWindow.InstallPage);
            }
        }

        private void FillRtbUsageStatsHeader()
        {
            var visibleText =           
                Strings.TbUsageStatisticsHeaderStart;            

            // Split() with no arguments splits on whitespace, so each word is checked on its own.
            var innerTexts = Strings.TbUsageStatisticsHeaderEnd.Split();

            // The short name is obtained by converting the bare %s placeholder.
            string shortName = DistNameConverter.ConvertReservedName("%s");

            var paragraph = new Paragraph { Margin = new Thickness(0) };

            paragraph.Inlines.Add(new Run(visibleText.ToUpperInvariant()));
            paragraph.Inlines.Add("\n");

            foreach(var innerText in innerTexts)
            {
                // Only a word that is exactly %s, in any case, becomes the highlighted short name,
                // with no trailing space; a header end of "with %s" yields "WITH " then the
                // coloured name, while a word like "%s." is not matched.
                if (innerText.ToLower().Equals("%s"))
                    paragraph.Inlines.Add(new Run(shortName.ToUpperInvariant()) { Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#008989")) });
                else
                    paragraph.Inlines.Add(new Run(innerText.ToUpperInvariant() + " "));
            }

            rtbUsageStatsHeader.Document.Blocks.Add(paragraph);
        }

        private void FillRtbUsageStatsMain()
        {
            var text =
                Strings.TbUsageStatisticsMain;

            text = DistNameConverter.ConvertReservedName(text);

            var txt = new Run(text);

            var prgph = new Paragraph{ Margin = new Thickness(0) };
            prgph.Inlines.Add(txt);

            rtbUsageStatsMain.Document.Blocks.Add(prgph);
        }

        private void FillRtbUsageStatsPrivacy()
        {
            string visibleText = DistNameConverter.ConvertReservedName(Strings.TbUsageStatisticsPrivacy);
            string innerText = DistNameConverter.ConvertReservedName(Strings.LinkUsageStatistics);
            var privacyURL = PublicConstants.PrivacyPolicyUrl;
            // The URL starts as PublicConstants.PrivacyPolicyUrl and is replaced by whatever
            // LoadParamFromManifest returns for "PrivacyURL" in the header section, with the
            // constant passed as its last argument.
            privacyURL = InstallerManifestHelper.LoadParamFromManifest(InstallerManifestHelper.HeaderSection, "PrivacyURL", privacyURL);
            var link = new Hyperlink
            {
                IsEnabled = true
            };

            link.Inlines.Add(innerText);
            // On each click the lambda starts a process for privacyURL.
            link.Click += (sender, args) => Process.Start(new ProcessStartInfo(privacyURL)); 

            var paragraph = new Paragraph { Margin = new Thickness(0) };

            paragraph.Inlines.Add(visibleText);
            paragraph.Inlines.Add(" ");
            paragraph.Inlines.Add(link);

            rtbUsageStatsPrivacy.Document.Blocks.Add(paragraph);
        }
    }
}
