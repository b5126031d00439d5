namespace App.Layout {
    /// <summary>
    /// Values run 0 through 3 in order; unset values default to First.
    /// </summary>
    internal enum LevelKind : int {
        First = 0,
        Second = 1,
        Third = 2,
        Fourth = 3,
    }
}
