namespace Collage
{
    /// <summary>
    /// The 45-degree sector that a text box's rotation falls in, which picks the resize cursor.
    /// </summary>
    public enum QualityLevel
    {
        WestEast = 1,
        NorthSouth = 2,
        NorthwestSoutheast = 3,
        NortheastSouthwest = 4
    }
}
