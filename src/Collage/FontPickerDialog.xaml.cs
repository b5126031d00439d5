using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Collage
{
    /// <summary>
    /// Lists the system's fonts. The caller presets the window's own FontFamily, FontWeight and
    /// FontStyle and reads them back after OK.
    /// </summary>
    public partial class FontPickerDialog : Window
    {
        public FontPickerDialog()
        {
            this.InitializeComponent();
            this.fontList.ItemsSource = Fonts.SystemFontFamilies.OrderBy(family => family.Source).ToList();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.fontList.SelectedItem = this.fontList.Items.Cast<FontFamily>().FirstOrDefault(family => family.Source == this.FontFamily.Source);
            this.fontList.ScrollIntoView(this.fontList.SelectedItem);
            this.boldCheckBox.IsChecked = this.FontWeight.ToOpenTypeWeight() >= FontWeights.Bold.ToOpenTypeWeight();
            this.italicCheckBox.IsChecked = this.FontStyle != FontStyles.Normal;
            this.changeStyle(null, null);
        }

        private FontFamily SelectedFamily
        {
            get { return (this.fontList.SelectedItem as FontFamily) ?? this.FontFamily; }
        }

        private void changeStyle(object sender, RoutedEventArgs e)
        {
            this.previewText.FontFamily = this.SelectedFamily;
            this.previewText.FontWeight = this.boldCheckBox.IsChecked == true ? FontWeights.Bold : FontWeights.Normal;
            this.previewText.FontStyle = this.italicCheckBox.IsChecked == true ? FontStyles.Italic : FontStyles.Normal;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.FontFamily = this.SelectedFamily;
            this.FontWeight = this.previewText.FontWeight;
            this.FontStyle = this.previewText.FontStyle;
            this.DialogResult = true;
        }
    }
}
