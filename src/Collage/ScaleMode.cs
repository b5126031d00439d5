namespace Collage
{
    public enum ScaleMode
    {
        /// <summary>
        /// Zero, so default(ScaleMode) and unset fields read as Inches.
        /// </summary>
        Inches = 0,
        Centimeters = 1,
        Millimeters = 2,
        Pixels = 3,
    }
}
