using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace Collage
{
    /// <summary>
    /// One undo or redo step: the document as JSON in Key, a copy of its image cache, and its
    /// background image in Thumbnail.
    /// </summary>
    internal class CollageState
    {
        public string Key;
        public Dictionary<string, BitmapImage> ImageCache;
        public BitmapImage Thumbnail;
    }
}
