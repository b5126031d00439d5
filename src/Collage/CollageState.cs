using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace Collage
{
    /// <summary>
    /// Groups named page bitmaps and one thumbnail under a key.
    /// </summary>
    internal class CollageState
    {
        public string Key;
        public Dictionary<string, BitmapImage> ImageCache;
        public BitmapImage Thumbnail;
    }
}
