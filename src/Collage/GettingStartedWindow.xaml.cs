/*
 * Welcome dialog whose buttons open the quick-start guide, tutorials and social pages in the
 * default browser through the shell. A checkbox writes its state as a boolean to PersistentStore,
 * and a button closes the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace Collage
{
    public partial class GettingStartedWindow : Window
    {
        public GettingStartedWindow()
        {
            this.InitializeComponent();
        }

        private void viewQuickStart(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.photo-maker.example/windows-quick-start-guide.html?utm_source=tc7winapp");
        }

        private void viewTutorials(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.photo-maker.example/tutorials.html?utm_source=tc7winapp");
        }

        private void viewTwitterProfile(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.photo-maker.example/twitter-page");
        }

        private void viewFacebookPage(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.photo-maker.example/facebook-page");
        }

        private void closeGettingStarted(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void dontShowAgainCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            // Stores true when the box is checked. PreferencesWindow presents its stored flag
            // inverted, as a show option. IsChecked is read through Value, so the box is expected
            // to hold true or false.
            PersistentStore.SetBool("", this.dontShowAgainCheckBox.IsChecked.Value);
        }
    }
}
