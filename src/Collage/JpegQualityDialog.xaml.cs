using System.Windows;

namespace Collage
{
    /// <summary>
    /// Asks for the quality of an exported JPEG.
    /// </summary>
    public partial class JpegQualityDialog : Window
    {
        public JpegQualityDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The chosen quality as a fraction from 0.01 to 1.
        /// </summary>
        public double Quality
        {
            get { return this.qualitySlider.Value / 100.0; }
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
