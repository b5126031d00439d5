using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace App.Layout
{
    /// <summary>
    /// Groups named page bitmaps and one thumbnail under a key.
    /// </summary>
    internal class ImageSet
    {
        public string Key;
        public Dictionary<string, BitmapImage> Pages;
        public BitmapImage Thumbnail;
    }
}
