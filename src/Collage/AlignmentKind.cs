namespace Collage {
    /// <summary>
    /// Pile border style, saved as an int under "bs": Value0 plain, Value1 instant photo, Value2
    /// postage stamp, Value3 both. Values run 0 through 3 in order; unset values default to Value0.
    /// </summary>
    public enum AlignmentKind : int {
        Value0 = 0,
        Value1 = 1,
        Value2 = 2,
        Value3 = 3,
    }
}
