namespace Collage
{
    /// <summary>
    /// Cell shape of the hexagon layout: Value0 flat-top hexagon, Value1 pointy-top hexagon, Value2 circle, Value3 diamond, Value4 triangle. Saved as an int under "hxexsh".
    /// </summary>
    public enum BorderKind
    {
        Value0 = 0,
        Value1 = 1,
        Value2 = 2,
        Value3 = 3,
        Value4 = 4
    }
}
