namespace Collage
{
    public enum OffsetIndex : int
    {
        /// <summary>
        /// default(OffsetIndex) is Zero (a circle), not Minus1 (no shape), so Minus1 must be assigned explicitly.
        /// </summary>
        Minus1 = -1,
        Zero = 0,
        One = 1,
        Two = 2,
        Three = 3,
        Four = 4,
        Five = 5,
        Six = 6,
        Seven = 7,
        Eight = 8,
    }
}
