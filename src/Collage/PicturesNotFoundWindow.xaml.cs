/*
 * Dialog listing missing picture paths in a text box, with a button that copies the whole text to
 * the clipboard as plain text.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Collage
{
    public partial class PicturesNotFoundWindow : Window
    {
        public PicturesNotFoundWindow()
        {
            this.InitializeComponent();
        }

        private void Copy_Click(Object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(this.missingPathsTextBox.Text);
        }

    }
}
