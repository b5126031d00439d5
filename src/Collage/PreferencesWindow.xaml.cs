/*
 * Preferences dialog that shows a stored boolean as an inverted show-getting-started checkbox and
 * writes it back on change. It can also remove all saved custom sizes from PersistentStore and
 * confirm this with a notice.
 */
using System.Windows;
using System.Windows.Controls;

namespace Collage
{
    public partial class PreferencesWindow : Window
    {
        public PreferencesWindow()
        {
            this.InitializeComponent();

            var s = PersistentStore.GetBool("");
            this.showGettingStartedCheckBox.IsChecked = !s;
            this.deletedNoticeText.Visibility = Visibility.Hidden;
        }

        private void changeGettingStartedCheckbox(object sender, RoutedEventArgs e)
        {
            // Comparing with != true stores true both when the box is unchecked and when it is
            // indeterminate.
            PersistentStore.SetBool("", (this.showGettingStartedCheckBox.IsChecked != true));
        }

        private void deleteAllCustomSizesButton_Click(object sender, RoutedEventArgs e)
        {
            // Removes the stored custom sizes in one call and then reveals the notice hidden in
            // the constructor.
            PersistentStore.RemoveKey("collage_creator_pelvevio_custom_sizes");
            this.deletedNoticeText.Visibility = Visibility.Visible;
        }
    }
}
