/*
 * Pairs a display name with a loaded bitmap image as one collage item, both settable.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

using System.Windows.Threading;

#pragma warning disable 1591

namespace App.Layout
{
	internal class CollageItem
	{
        public string Name { get; set; }
        public BitmapImage Image { get; set; }
	}
}

#pragma warning restore 1591
