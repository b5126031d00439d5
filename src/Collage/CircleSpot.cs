/*
 * Holds one circle's center and radius, as produced by CirclePileLayout.BuildCirclePositions in
 * its normalized coordinates.
 */
namespace Collage
{
	#region Class CircleSpot
	internal class CircleSpot
    {
        #region Fields

        public double X;

        public double Y;

        public double Radius;

        #endregion Fields

        #region Constructors

        public CircleSpot(double x, double y, double radius)
        {
            X = x;
            Y = y;
            Radius = radius;
        }

        #endregion Constructors
    }
    #endregion Class
}
