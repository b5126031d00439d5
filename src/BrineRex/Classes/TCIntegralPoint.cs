namespace BrineRex.Classes
{
    /// <summary>
    /// Reference type with public mutable fields, so assignments share one point.
    /// </summary>
    class TCIntegralPoint
    {
        public int x;
        public int y;
        public TCIntegralPoint(int inx, int iny) { x = inx; y = iny; }
    }
}
