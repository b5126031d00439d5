namespace App.Layout
{
    /// <summary>
    /// default(StepCode) is 0, which matches no member; named values run 1 to 15.
    /// </summary>
    internal enum StepCode : int
    {
        Step01 = 1,
        Step02 = 2,
        Step03 = 3,
        Step04 = 4,
        Step05 = 5,
        Step06 = 6,
        Step07 = 7,
        Step08 = 8,
        Step09 = 9,
        Step10 = 10,
        Step11 = 11,
        Step12 = 12,
        Step13 = 13,
        Step14 = 14,
        Step15 = 15,
    }
}
