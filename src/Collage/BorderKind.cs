namespace Collage
{
    /// <summary>
    /// Cell shape of the hexagon layout, in the order of its combo box. Saved as an int under "hxexsh".
    /// </summary>
    public enum BorderKind
    {
        FlatHexagon = 0,
        PointyHexagon = 1,
        Circle = 2,
        Diamond = 3,
        Triangle = 4
    }
}
