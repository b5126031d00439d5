/*
 * Turns a cell's row and column indices into screen geometry for a flat-topped hexagon in a grid
 * centred inside a w by h collage. getBoundingVerticesSideLength gives the six corners,
 * getDrawVerticesBorderWidth pulls each corner inward along its angle bisector to leave the
 * border, and getBezierPathBorderWidth rounds those inset corners into a closed path. The two Rect
 * methods wrap corner sets in bounding rectangles, and the indices are also written to and read
 * from the property dictionary.
 */
using System;
using System.Windows.Media;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Resources;
using System.Collections;
using System.Collections.Generic;

namespace BrineRex.Classes.Model
{
    class HexagonPosition : Position
    {
        /// <summary>
        /// Rows count half-hexagon steps, so rowIndex 2 sits one full hexagon below rowIndex 0.
        /// </summary>
        public int rowIndex, colIndex;
        public HexagonPosition(){}

        public HexagonPosition(string pic, int ri, int ci)
            : base(pic)
        {
            // Positions are specified in the form of indices rather than actual pos
            rowIndex = ri;
            colIndex = ci;
        }

		public Rect getPositionRectSideLength(double sideLength, double w, double h, int rCount, int cCount)
		{
			return UtilityFunctions.getBoundingRectOfPts(getBoundingVerticesSideLength(sideLength, w, h, rCount, cCount));
		}

		// w, h are the collage size; the grid is centered inside it
		// Vertices in clockwise order: A (top left), B (top right), F (right), D (bottom right), C (bottom left), E (left)
		public ArrayList getBoundingVerticesSideLength(double sideLength, double w, double h, int rCount, int cCount)
		{
			// The grid spans √3/2 × s × (rCount + 1) down and s × (0.5 + 1.5 cCount) across, and
			// adding half the spare space centres it. For s = 100, w = 1000, h = 800, r = 3 and c
			// = 2 the grid is 346.4 by 350, and cell (1, 1) has its corner A at (525, 313.4).
			double rectHeight = Math.Sqrt(3) * (rCount + 1) * sideLength * 0.5;
			double rectWidth = sideLength * (0.5 + 1.5 * cCount);

			// A sits half a side to the right of the cell's left corner E, so column 0 touches the
			// grid's left edge and the last column's right corner F touches its right edge.
			double rtlX = sideLength * (0.5 + 1.5 * colIndex) + (w - rectWidth) / 2.0;
			double rtlY = Math.Sqrt(3) * rowIndex * sideLength * 0.5 + (h - rectHeight) / 2.0;

			Point A = new Point(rtlX, rtlY);
			Point B = new Point(rtlX + sideLength, rtlY);
			Point F = new Point(rtlX + 1.5 * sideLength, rtlY + 0.5 * Math.Sqrt(3) * sideLength);
			Point D = new Point(rtlX + sideLength, rtlY + Math.Sqrt(3) * sideLength);
			Point C = new Point(rtlX, rtlY + Math.Sqrt(3) * sideLength);
			Point E = new Point(rtlX - 0.5 * sideLength, rtlY + 0.5 * Math.Sqrt(3) * sideLength);

			return new ArrayList() { A, B, F, D, C, E };
		}

		public Geometry getBezierPathBorderWidth(double borderWidth, double sideLength, double radiusSize, double w, double h, int rCount, int cCount)
        {
			ArrayList posPointsBorderWidth = getDrawVerticesBorderWidth(borderWidth, sideLength, w, h, rCount, cCount);

			// Calculate all the roundness endpoints
			ArrayList roundnessEndPoints = new ArrayList();
			PathFigure myPathFigure = new PathFigure();
			PathSegmentCollection pathSegmentCollection = new PathSegmentCollection();

			for (int i = 0; i < posPointsBorderWidth.Count; i++)
			{
				Point ap = (Point)posPointsBorderWidth[(i) % posPointsBorderWidth.Count];
				Point bp = (Point)posPointsBorderWidth[(i + 1) % posPointsBorderWidth.Count];
				Point cp = (Point)posPointsBorderWidth[(i + 2) % posPointsBorderWidth.Count];

				double a = UtilityFunctions.distanceBetweenPt1(ap, bp);
				double b = UtilityFunctions.distanceBetweenPt1(bp, cp);
				double c = UtilityFunctions.distanceBetweenPt1(ap, cp);

				// At each inset corner, the points where a circle of radius radiusSize touches the
				// two edges lie radiusSize / tan(half angle) from the corner. A hexagon corner is
				// 120 degrees, so that distance is about 0.577 × radiusSize, and a radius of 0
				// puts both points on the corner, giving sharp corners.
				double th = (Math.Acos((a * a + b * b - c * c) / (2.0 * a * b))) / 2.0;
				double q = radiusSize / Math.Tan(th);
				double x = bp.X + q * ((ap.X - bp.X) / a);
				double y = bp.Y + q * ((ap.Y - bp.Y) / a);
				double pr = bp.X + q * ((cp.X - bp.X) / b);
				double qr = bp.Y + q * ((cp.Y - bp.Y) / b);

				roundnessEndPoints.Add(new Point(x, y));
				roundnessEndPoints.Add(new Point(pr, qr));
			}

			// Then make geometry
			myPathFigure.StartPoint = (Point)roundnessEndPoints[0];
			// The path alternates a clockwise arc round each corner with a line to the next
			// corner's first touch point; the last line wraps to index 0, back at the start point.
			for (int i = 0; i < posPointsBorderWidth.Count; i++)
			{
				ArcSegment segmentArc = new ArcSegment((Point)roundnessEndPoints[(i * 2 + 1) % roundnessEndPoints.Count], new Size(radiusSize, radiusSize), 0, false, SweepDirection.Clockwise, true);
				segmentArc.IsSmoothJoin = true;
				pathSegmentCollection.Add(segmentArc);
				LineSegment underSegment = new LineSegment();
				underSegment.Point = (Point)roundnessEndPoints[(i * 2 + 2) % roundnessEndPoints.Count];
				pathSegmentCollection.Add(underSegment);
			}
			myPathFigure.Segments = pathSegmentCollection;

			PathFigureCollection myPathFigureCollection = new PathFigureCollection();
			myPathFigureCollection.Add(myPathFigure);

			return new PathGeometry()
			{
				Figures = myPathFigureCollection
			};
        }
		
		/// <summary>
		/// Moving a corner by borderWidth / sin(half angle) along its inward bisector puts each new
		/// edge exactly borderWidth inside the old one. At 120 degrees the factor is about 1.155,
		/// so a border of 6 moves each corner about 6.93.
		/// </summary>
		public ArrayList getDrawVerticesBorderWidth(double borderWidth, double sideLength, double w, double h, int rCount, int cCount)
		{
			ArrayList posPoints = getBoundingVerticesSideLength(sideLength, w, h, rCount, cCount);
			
			// Move each vertex inwards by the border width
			ArrayList posPointsBorderWidth = new ArrayList();
			for (int i = 0; i < posPoints.Count; i++) // for each point
			{
				Point actualPoint = (Point)posPoints[(i - 1 + posPoints.Count) % posPoints.Count]; // anticlockwise point (actual point)
				Point myPoint = (Point)posPoints[(i + posPoints.Count) % posPoints.Count]; // my point
				Point outPoint = (Point)posPoints[(i + 1 + posPoints.Count) % posPoints.Count]; // outside point
				double a = UtilityFunctions.distanceBetweenPt1(actualPoint, myPoint);
				double b = UtilityFunctions.distanceBetweenPt1(myPoint, outPoint);
				double c = UtilityFunctions.distanceBetweenPt1(actualPoint, outPoint);

				// Half of the angle at this vertex
				double th = (Math.Acos((a * a + b * b - c * c) / (2.0 * a * b))) / 2.0;

				// Unit vectors from this corner toward its two neighbours; their sum points into
				// the hexagon because every corner is convex.
				double temp1OPPERP = (actualPoint.X - myPoint.X) / a, temp1ADJPERP = (actualPoint.Y - myPoint.Y) / a;
				double temp2OPPERP = (outPoint.X - myPoint.X) / b, temp2ADJPERP = (outPoint.Y - myPoint.Y) / b;

				// Calculate the resultant of 2 unit vectors drawn from this point towards previous and next points respectively
				// Add their x and y and then normalize it to get a unit vector
				double temp3OPPERP = temp1OPPERP + temp2OPPERP, temp3ADJPERP = temp1ADJPERP + temp2ADJPERP;
				double temp3Mag = Math.Sqrt(temp3OPPERP * temp3OPPERP + temp3ADJPERP * temp3ADJPERP);
				temp3OPPERP /= temp3Mag;
				temp3ADJPERP /= temp3Mag;

				// What remains is to multiply this small unit vector by the factor --> borderWidth / sin(th)
				temp3OPPERP *= borderWidth / Math.Sin(th);
				temp3ADJPERP *= borderWidth / Math.Sin(th);

				posPointsBorderWidth.Add(new Point(myPoint.X + temp3OPPERP, myPoint.Y + temp3ADJPERP));
			}

			return posPointsBorderWidth;
		}

		/// <summary>
		/// The rectangle an image is drawn into before the clip trims it to the hexagon.
		/// </summary>
		public Rect getDrawRectBorderWidth(double borderWidth, double sideLength, double w, double h, int rCount, int cCount)
		{
			return UtilityFunctions.getBoundingRectOfPts(getDrawVerticesBorderWidth(borderWidth, sideLength, w, h, rCount, cCount));
		}

        public override Dictionary<object, object> addMyPropertiesTo(Dictionary<object, object> dict)
        {
            base.addMyPropertiesTo(dict);
            dict.Add("hxrin", this.rowIndex);
            dict.Add("hxcin", this.colIndex);
            return dict;
        }

        /// <summary>
        /// Values are unboxed as long before narrowing, so stored entries must be boxed longs; a
        /// missing key leaves the current index unchanged.
        /// </summary>
        public override void setMyPropertiesFrom(Dictionary<object, object> dict)
        {
            base.setMyPropertiesFrom(dict);
            if (dict.ContainsKey("hxrin"))
                this.rowIndex = (int)(long)dict["hxrin"];
            if (dict.ContainsKey("hxcin"))
                this.colIndex = (int)(long)dict["hxcin"];
        }
    }
}
