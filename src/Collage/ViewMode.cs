namespace Collage
{
    /// <summary>
    /// Gallery alignment, in the order of its combo box: Value0 left or top, Value1 centre, Value2 right or bottom.
    /// </summary>
    public enum ViewMode
    {
        Value0 = 0,
        Value1 = 1,
        Value2 = 2
    }
}
