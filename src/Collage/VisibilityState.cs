namespace Collage
{
    /// <summary>
    /// How a picture fills its cell (ImageScale): FillCells crops it to fill the cell, FitPictures fits it whole. Saved as an int under "iscale"; FillCells is the default.
    /// </summary>
    public enum VisibilityState
    {
        FillCells = 0,
        FitPictures = 1
    }
}
