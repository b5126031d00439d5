namespace Collage
{
    /// <summary>
    /// Reference type with public mutable fields, so assignments share one point. As a grid size,
    /// Width holds the row count and Height the column count.
    /// </summary>
    class PixelSize
    {
        public int Width;
        public int Height;
        public PixelSize(int width, int height) { Width = width; Height = height; }
    }
}
