namespace Collage {
    /// <summary>
    /// Off is zero, so a default or unassigned value reads as Off (side by side).
    /// </summary>
    internal enum ToggleState : int {
        Off = 0,
        On = 1,
    }
}
