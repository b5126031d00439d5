/*
 * Computes the outline of one tile, picked by row and column, in a grid of flat or pointy
 * hexagons, circles, diamonds or triangles, and turns it into WPF geometry. GetTilePoints places
 * the vertices from the side length and a centering offset taken from TilePattern's grid extents.
 * The inset methods pull those vertices in through InsetPolygon, and the geometry and bounds
 * methods build on that result. Every call recomputes the points, so the only state is RowIndex
 * and ColumnIndex, which WriteState and ReadState persist next to the base PictureItem's data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Collage
{
    class HexTilePattern : PictureItem
    {
        /// <summary>
        /// Leaves both indices at zero until they are assigned or restored by ReadState.
        /// </summary>
        public HexTilePattern()
        { }

        public  HexTilePattern(string name, int rowIndex, int columnIndex)
            : base(name)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }
        /// <summary>
        /// Axis-aligned box of the tile with no inset; for Circle this is the square that encloses
        /// the circle.
        /// </summary>
        public Rect GetTileBounds(double size, double width, double height, int columnCount, int rowCount, BorderKind shape)
        {
            ArrayList points=  GetTilePoints(size, width, height, columnCount, rowCount, shape);
            Rect bounds = GeometryHelper.GetBoundingRect(points);
            return bounds;
        }
        /// <summary>
        /// Returns the vertices clockwise in screen coordinates, with y growing downward. Any shape
        /// not handled below yields an empty list.
        /// </summary>
        public ArrayList GetTilePoints(double size, double width, double height, int columnCount, int rowCount, BorderKind shape)
        {
            // Each extent is one whole-grid dimension, so (area - extent) / 2 centers the grid.
            // The horizontal offset subtracts rowExtent from width, and the vertical offset
            // subtracts columnExtent from height.
            double columnExtent = TilePattern.GetColumnExtent(columnCount, size, shape);
            double rowExtent = TilePattern.GetRowExtent(rowCount, size, shape);
            ArrayList arrayList = new ArrayList();
            if (shape == BorderKind.FlatHexagon)
            {
                // Hexagon with side size, 2·size wide and √3·size tall. Columns step 1.5·size and
                // rows step half a height, so rows interleave. Example: size 10, column 0, row 0,
                // zero offset gives x = 5, so the left vertex lands at x = 0.
                double x = size * (0.5 + 1.5 * (double)ColumnIndex) + (width - rowExtent) / 2.0;
                double y = Math.Sqrt(3.0) * (double)RowIndex * size * 0.5 + (height - columnExtent) / 2.0;
                Point point1 = new Point(x, y);
                Point point2 = new Point(x + size, y);
                Point point3 = new Point(x + 1.5 * size, y + 0.5 * Math.Sqrt(3.0) * size);
                Point point4 = new Point(x + size, y + Math.Sqrt(3.0) * size);
                Point point5 = new Point(x, y + Math.Sqrt(3.0) * size);
                Point point6 = new Point(x - 0.5 * size, y + 0.5 * Math.Sqrt(3.0) * size);
                arrayList.Add(point1);
                arrayList.Add(point2);
                arrayList.Add(point3);
                arrayList.Add(point4);
                arrayList.Add(point5);
                arrayList.Add(point6);
            }
            else if (shape == BorderKind.PointyHexagon)
            {
                // Pointy hexagon, √3·size wide and 2·size tall, with (x2, y2) at its top point.
                // Columns step half a width and rows step 1.5·size. Example: size 10, column 0
                // gives x2 ≈ 8.66, so the leftmost vertices sit at x = 0.
                double x2 = (0.5 * (double)ColumnIndex + 0.5) * Math.Sqrt(3.0) * size + (width - rowExtent) / 2.0;
                double y2 = (double)RowIndex * size * 1.5 + (height - columnExtent) / 2.0;
                Point point1 = new Point(x2, y2);
                Point point2 = new Point(x2 + size * Math.Sqrt(3.0) * 0.5, y2 + 0.5 * size);
                Point point3 = new Point(x2 + size * Math.Sqrt(3.0) * 0.5, y2 + 1.5 * size);
                Point point4 = new Point(x2, y2 + 2.0 * size);
                Point point5 = new Point(x2 - size * Math.Sqrt(3.0) * 0.5, y2 + 1.5 * size);
                Point point6 = new Point(x2 - size * Math.Sqrt(3.0) * 0.5, y2 + 0.5 * size);
                arrayList.Add(point1);
                arrayList.Add(point2);
                arrayList.Add(point3);
                arrayList.Add(point4);
                arrayList.Add(point5);
                arrayList.Add(point6);
            }
            else if (shape == BorderKind.Circle)//Circle 圆形
            {
                double x3 = size * (0.5 + 1.5 * (double)ColumnIndex) + (width - rowExtent) / 2.0;
                double y3 = Math.Sqrt(3.0) * (double)RowIndex * size * 0.5 + (height - columnExtent) / 2.0;
                // The square has the flat hexagon's height, √3·size. Shifting x3 left by (side -
                // size) / 2 puts the square's center at x + size/2, which is the hexagon's center.
                double side = Math.Sqrt(3.0) * size;
                x3 -= (side - size) / 2.0;
                Point point1 = new Point(x3, y3);
                Point point2 = new Point(x3 + side, y3);
                Point point3 = new Point(x3 + side, y3 + side);
                Point point4 = new Point(x3, y3 + side);
                arrayList.Add(point1);
                arrayList.Add(point2);
                arrayList.Add(point3);
                arrayList.Add(point4);
            }
            else if (shape == BorderKind.Diamond)//45 45度旋转
            {
                // A square with side size turned 45°, with its diagonal √2·size running from top
                // to bottom. Columns step half a diagonal and rows step size/√2, so neighbouring
                // diamonds share edges.
                double x4 = (0.5 * (double)ColumnIndex + 0.5) * Math.Sqrt(2.0) * size + (width - rowExtent) / 2.0;
                double y4 = (double)RowIndex * size * (1.0 / Math.Sqrt(2.0)) + (height - columnExtent) / 2.0;
                Point point1 = new Point(x4, y4);
                Point point2 = new Point(x4 + size * Math.Sqrt(2.0) * 0.5, y4 + size * Math.Sqrt(2.0) * 0.5);
                Point point3 = new Point(x4, y4 + size * Math.Sqrt(2.0));
                Point point4 = new Point(x4 - size * Math.Sqrt(2.0) * 0.5, y4 + size * Math.Sqrt(2.0) * 0.5);
                arrayList.Add(point1);
                arrayList.Add(point2);
                arrayList.Add(point3);
                arrayList.Add(point4);
            }
            else if (shape == BorderKind.Triangle)
            {
                // Row and column of equal parity give a triangle with a flat top edge and its apex
                // below; otherwise the apex points up. With C#'s %, a negative odd index gives -1,
                // so such a tile always takes the else branch.
                if ((ColumnIndex % 2 == 0 && RowIndex % 2 == 0) || (ColumnIndex % 2 == 1 && RowIndex % 2 == 1))
                {
                    double x5 = 0.5 * (double)ColumnIndex * size + (width - rowExtent) / 2.0;
                    double y5 = Math.Sqrt(3.0) * 0.5 * (double)RowIndex * size + (height - columnExtent) / 2.0;
                    Point point1 = new Point(x5, y5);
                    Point point2 = new Point(x5 + size, y5);
                    Point point3 = new Point(x5 + 0.5 * size, y5 + size * Math.Sqrt(3.0) * 0.5);
                    arrayList.Add(point1);
                    arrayList.Add(point2);
                    arrayList.Add(point3);
                }
                else
                {
                    // The upward apex sits half a side right of the downward triangle's left
                    // corner, so neighbours share an edge. Example: size 10, column 0 gives
                    // (0,0),(10,0),(5,8.66); column 1 gives its apex at (10,0) and base
                    // (15,8.66),(5,8.66).
                    double x6 = 0.5 * size * (1 + ColumnIndex) + (width - rowExtent) / 2.0;
                    double y6 = Math.Sqrt(3.0) * 0.5 * (double)RowIndex * size + (height - columnExtent) / 2.0;
                    Point point1 = new Point(x6, y6);
                    Point point2 = new Point(x6 + 0.5 * size, y6 + size * Math.Sqrt(3.0) * 0.5);
                    Point point3 = new Point(x6 - 0.5 * size, y6 + size * Math.Sqrt(3.0) * 0.5);
                    arrayList.Add(point1);
                    arrayList.Add(point2);
                    arrayList.Add(point3);
                }
            }
            return arrayList;
        }
        public ArrayList GetInsetPoints(double inset, double size, double width, double height, int columnCount, int rowCount, BorderKind shape)
        {
            ArrayList list = this.GetTilePoints(size, width, height, columnCount, rowCount, shape);
            return this.InsetPolygon(inset, list);
        }

        /// <summary>
        /// For the convex tiles built here, the two insets add up, leaving each edge firstInset +
        /// secondInset from the tile's edge.
        /// </summary>
        public ArrayList GetDoubleInsetPoints(double firstInset, double secondInset, double size, double width, double height, int columnCount, int rowCount, BorderKind shape)
        {
            ArrayList list = this.GetTilePoints(size, width, height, columnCount, rowCount, shape);
            return this.InsetPolygon(secondInset, this.InsetPolygon(firstInset, list));
        }

        /// <summary>
        /// Moves each vertex along the bisector of its corner so that it lies inset away from both
        /// adjacent edges. A positive inset moves it inward on a convex polygon and a negative one
        /// moves it outward. The input list is left unchanged.
        /// </summary>
        public ArrayList InsetPolygon(double inset, ArrayList points)
        {
            ArrayList list = new ArrayList();
            for (int i = 0; i < points.Count; i++)
            {
                // Adding Count before % wraps index 0 to the last vertex, which keeps the result
                // non-negative.
                Point previous = (Point)points[(((i - 1) + points.Count)) % points.Count];
                Point current = (Point)points[i % points.Count];
                Point next = (Point)points[(i + 1) % points.Count];
                double previousLength = GeometryHelper.Distance(previous, current);
                double nextLength = GeometryHelper.Distance(current, next);
                double chordLength = GeometryHelper.Distance(previous, next);
                // Law of cosines for the corner angle at current, then halved. Consecutive
                // duplicate points or a straight 180° corner make the later divisions produce NaN
                // or infinity.
                double halfAngle = Math.Acos((double)((((previousLength * previousLength) + (nextLength * nextLength)) - (chordLength * chordLength)) / ((2.0 * previousLength) * nextLength))) / 2.0;
                double previousDirX = (previous.X - current.X) / previousLength;
                double previousDirY = (previous.Y - current.Y) / previousLength;
                double nextDirX = (next.X - current.X) / nextLength;
                double nextDirY = (next.Y - current.Y) / nextLength;
                // The sum of the two unit edge vectors points along the corner's bisector, into
                // the corner.
                double offsetX = previousDirX + nextDirX;
                double offsetY = previousDirY + nextDirY;
                double offsetLength = Math.Sqrt((double)((offsetX * offsetX) + (offsetY * offsetY)));
                // Distance inset / sin(halfAngle) keeps the point inset from both edges. Hexagon
                // corners of 120° move by about 1.155·inset, square corners of 90° by √2·inset,
                // and triangle corners of 60° by 2·inset.
                offsetX = (double)((offsetX / offsetLength) * (inset / Math.Sin(halfAngle)));
                offsetY = (double)((offsetY / offsetLength) * (inset / Math.Sin(halfAngle)));
                list.Add(new Point(current.X + offsetX, current.Y + offsetY));
            }
            return list;
        }

        
        public Geometry CreateGeometry(double firstInset, double secondInset, double size, double cornerRadius, double width, double height, int columnCount, int rowCount, BorderKind shape)
        {
            ArrayList points = this.GetDoubleInsetPoints(firstInset, secondInset, size, width, height, columnCount, rowCount, shape);
            Geometry result;
            if (shape == BorderKind.Circle)
            {
                // The inset square stays square, so its bounding box gives a circle.
                result = new EllipseGeometry(GeometryHelper.GetBoundingRect(points));
            }
            else
            {
                // The radius drops by the second inset; CreateInsetGeometry uses the full
                // cornerRadius.
                result = GeometryHelper.CreateRoundedPolygon(points, cornerRadius - secondInset);
            }
            return result;
        }

        public Geometry CreateInsetGeometry(double inset, double size, double cornerRadius, double width, double height, int columnCount, int rowCount, BorderKind shape)
        {
            ArrayList points = this.GetInsetPoints(inset, size, width, height, columnCount, rowCount, shape);
            Geometry result;
            if (shape == BorderKind.Circle)
            {
                result = new EllipseGeometry(GeometryHelper.GetBoundingRect(points));
            }
            else
            {
                result = GeometryHelper.CreateRoundedPolygon(points, cornerRadius);
            }
            return result;
        }

        /// <summary>
        /// Box of the double-inset outline, for comparison with GetTileBounds, which uses no inset.
        /// </summary>
        public Rect GetPatternBounds(double firstInset, double secondInset, double size, double width, double height, int columnCount, int rowCount, BorderKind shape)
        {
            ArrayList points = this.GetDoubleInsetPoints(firstInset, secondInset, size, width, height, columnCount, rowCount, shape);
            return GeometryHelper.GetBoundingRect(points);
        }
        /// <summary>
        /// The base writes first. Dictionary.Add throws if either key is already present.
        /// </summary>
        public override Dictionary<object, object> WriteState(Dictionary<object, object> state)
        {
            base.WriteState(state);
            state.Add("hxrin", RowIndex);
            state.Add("hxcin", ColumnIndex);
            return state;
        }

        public override void ReadState(Dictionary<object, object> state)
        {
            base.ReadState(state);
            if (state.ContainsKey("hxrin"))
            {
                // The unboxing cast requires a boxed long; a boxed int here throws
                // InvalidCastException. A missing key keeps the current value.
                RowIndex = (int)((long)(state["hxrin"]));
            }
     
            if (state.ContainsKey("hxcin"))
            {
                ColumnIndex = (int)((long)(state["hxcin"]));
            }
        }
        /// <summary>
        /// Grid position read by every point computation, with one public field per axis.
        /// </summary>
        public int RowIndex;
        public int ColumnIndex;
    }
}
