namespace Collage
{
    public enum ScaleMode
    {
        /// <summary>
        /// Zero, so default(ScaleMode) and unset fields read as Value0 (inches; then cm, mm, pixels).
        /// </summary>
        Value0 = 0,
        Value1 = 1,
        Value2 = 2,
        Value3 = 3,
    }
}
