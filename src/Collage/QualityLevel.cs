namespace Collage
{
    /// <summary>
    /// The 45-degree sector that a text box's rotation falls in, which picks the resize cursor.
    /// </summary>
    public enum QualityLevel
    {
        Level1 = 1,
        Level2 = 2,
        Level3 = 3,
        Level4 = 4
    }
}
