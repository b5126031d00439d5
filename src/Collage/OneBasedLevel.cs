namespace Collage
{
    /// <summary>
    /// default(OneBasedLevel) is 0, which matches no member; named values run 1 to 15.
    /// </summary>
    internal enum OneBasedLevel : int
    {
        Level1 = 1,
        Level2 = 2,
        Level3 = 3,
        TextLeftHandle = 4,
        TextRightHandle = 5,
        Level6 = 6,
        Level7 = 7,
        Level8 = 8,
        Pan = 9,
        Zoom = 10,
        Rotate = 11,
        Scale = 12,
        ResizeWidth = 13,
        ResizeHeight = 14,
        None = 15,
    }
}
