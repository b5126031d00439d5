/*
 * Public byte-backed enum with nine contiguous members, 0 through 8, each fitting one byte.
 */
#pragma warning disable 1591

namespace App.Layout
{
    public enum ByteChoiceKind : byte
    {
        ByteChoiceZero = 0,
        ByteChoiceOne = 1,
        ByteChoiceTwo = 2,
        ByteChoiceThree = 3,
        ByteChoiceFour = 4,
        ByteChoiceFive = 5,
        ByteChoiceSix = 6,
        ByteChoiceSeven = 7,
        ByteChoiceEight = 8,
    }
}
#pragma warning restore 1591
