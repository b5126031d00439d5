/*
 * Update-download dialog whose cancel and install buttons forward the choice to the owning
 * MainWindow, then close.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrineRex
{
    /// <summary>
    /// Interaction logic for DownloadingUpdate.xaml
    /// </summary>
    public partial class DownloadingUpdate : Window
    {
        public DownloadingUpdate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Owner must be a MainWindow, otherwise the cast or the call fails.
        /// </summary>
        private void CancelDownload(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Owner).cancelDownload();
            this.Close();
        }

        private void InstallUpdate(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Owner).installUpdate();
            this.Close();
        }
    }
}
