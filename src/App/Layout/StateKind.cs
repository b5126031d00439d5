namespace App.Layout {
    /// <summary>
    /// First is zero, so a default or unassigned value reads as First.
    /// </summary>
    internal enum StateKind : int {
        First = 0,
        Second = 1,
    }
}
