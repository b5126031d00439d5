namespace Collage
{
    /// <summary>
    /// Gallery alignment, in the order of its combo box: Start is left or top, then Center, then End, right or bottom.
    /// </summary>
    public enum ViewMode
    {
        Start = 0,
        Center = 1,
        End = 2
    }
}
