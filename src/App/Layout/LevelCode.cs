namespace App.Layout
{
    public enum LevelCode : int
    {
        /// <summary>
        /// default(LevelCode) is None, not Unset, so Unset must be assigned explicitly.
        /// </summary>
        Unset = -1,
        None = 0,
        Level1 = 1,
        Level2 = 2,
        Level3 = 3,
        Level4 = 4,
        Level5 = 5,
        Level6 = 6,
        Level7 = 7,
        Level8 = 8,
    }
}
