namespace Collage
{
    /// <summary>
    /// How a picture fills its cell (ImageScale): Visible crops it to fill the cell, Hidden fits it whole. Saved as an int under "iscale"; Visible is the default.
    /// </summary>
    public enum VisibilityState
    {
        Visible = 0,
        Hidden = 1
    }
}
