/*
 * Update prompt that shows the available and running version strings and, when a link is given,
 * loads release notes in an embedded browser; accepting hands off to the owning MainWindow.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Collage
{
    /// <summary>
    /// Interaction logic for UpdateWindow.xaml
    /// </summary>
    public partial class UpdateWindow : Window
    {
        public UpdateWindow(String onlineAvailableVersion, String runningVersion, String releaseNotesLink)
        {
            InitializeComponent();
            updateDescriptionTextBlock.Text = "ZalvoLio " + onlineAvailableVersion + " is now available -- you have " + runningVersion + ". Would you like to install the update now?";
            // The Uri constructor throws on null, so notes load only when a link is given; a
            // string that is not an absolute URI would still throw UriFormatException.
            if(releaseNotesLink != null)
            {
                releaseNotesWebBrowser.Source = new  Uri(releaseNotesLink);
            }
        }

        public UpdateWindow()
        {
            InitializeComponent();
        }

        private void installUpdate(object sender, RoutedEventArgs e)
        {
            this.Close();
            ((MainWindow)Owner).DownloadUpdate();
        }

        private void remindMeLater(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
