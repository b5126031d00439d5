/*
 * Dialog shown during an update download, with two buttons that each call a method on the owning
 * MainWindow and then close. Owner must therefore be a MainWindow before either button is clicked,
 * or the cast throws.
 */
using System.Windows;
using System.Windows.Controls;

namespace Collage
{
    public partial class DownloadingUpdateWindow : Window
    {
        public DownloadingUpdateWindow()
        {
            this.InitializeComponent();
        }


        private void CancelDownload(object sender, RoutedEventArgs e)
        {
            ((MainWindow)this.Owner).Placeholder();
            this.Close();
        }


        private void InstallUpdate(object sender, RoutedEventArgs e)
        {
            ((MainWindow)this.Owner).InstallUpdate();
            this.Close();
        }
    }
}
