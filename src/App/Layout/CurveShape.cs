/*
 * Computes the corner points of one cell in a grid of tiles from the cell's Count and Offset, for
 * the FlatHexagon, PointyHexagon, Square, Diamond and Triangle modes, and turns those corners into
 * WPF geometry or bounding rectangles. BuildPoints is where every path begins: GetBounds measures
 * its raw corners, while the offset, curve and geometry methods first pass the corners through
 * SmoothCurve once or twice. The only state is the two public fields, which SaveState and
 * LoadState store in a property dictionary.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections;
using System.Collections.Generic;

namespace App.Layout {
    class CurveShape: LayoutItem {
        /// <summary>
        /// Scales the vertical position of the cell in every mode; it takes part in the Triangle
        /// layout choice and is saved under the key "_nPoints".
        /// </summary>
        public int Count;
        /// <summary>
        /// Scales the horizontal position of the cell in every mode; it takes part in the Triangle
        /// layout choice and is saved under the key "_distanceDensity".
        /// </summary>
        public int Offset;

        public CurveShape() : base ()
        {}
        public CurveShape(string name,
                          int count,
                          int offset):
            base(name)
        {
            Count = count;
            Offset = offset;
        }
 
        /// <summary>
        /// Bounding box of the unshifted corners, so it ignores any offset that SmoothCurve would
        /// apply.
        /// </summary>
        public Rect GetBounds(double size,
                              double width,
                              double height,
                              int rows,
                              int columns,
                              OptionCode mode)
        {
            return Logger.GetBoundingRect(
                   BuildPoints(size,
                               width,
                               height,
                               rows,
                               columns,
                               mode));
        }
        /// <summary>
        /// Returns six points for the two hexagon modes, four for Square and Diamond and three for
        /// Triangle. Any other mode falls through every branch and returns an empty list.
        /// </summary>
        public ArrayList BuildPoints(double size,
                                     double width,
                                     double height,
                                     int rows,
                                     int columns,
                                     OptionCode mode)
        {
            // The grid extents are subtracted from width and height below, and a share of the
            // leftover space is added to every left and top, so the cells move with the available
            // area.
            double gridHeight = GridLayout.GetRowOffset(rows,
                                                        size,
                                                        mode);
            double gridWidth = GridLayout.GetColumnOffset(columns,
                                                          size,
                                                          mode);
            ArrayList points = new ArrayList();    
            if (mode == OptionCode.FlatHexagon)
            {
                double left = size * (ConstantTable.GetDouble(19928) + ConstantTable.GetDouble(19936) * Offset) +
                    (width - gridWidth) / ConstantTable.GetDouble(19944);
                double top = Math.Sqrt(ConstantTable.GetDouble(19952)) * Count * size * ConstantTable.GetDouble(19960) +
                    (height - gridHeight) / ConstantTable.GetDouble(19968);
                Point p1;
                Point p2;
                Point p3;
                Point p4;
                Point p5;
                Point p6;
                // p1 and p2 share top and are size apart, and p4 and p5 reuse their x values, so
                // p1, p2, p4 and p5 outline a block size wide with p3 and p6 pushed out to the
                // sides.
                p1 = new Point(left, top);
                p2 = new Point(left + size, top);
                p3 = new Point(left + ConstantTable.GetDouble(19976) * size, top +
                    ConstantTable.GetDouble(19984) * Math.Sqrt(ConstantTable.GetDouble(19992)) * size);
                p4 = new Point(left + size, top +
                    Math.Sqrt(ConstantTable.GetDouble(20000)) * size);
                p5 = new Point(left, top + Math.Sqrt(ConstantTable.GetDouble(20008)) * size);
                p6 = new Point(left - ConstantTable.GetDouble(20016) * size, top +
                    ConstantTable.GetDouble(20024) * Math.Sqrt(ConstantTable.GetDouble(20032)) * size);
                points.Add(p1);
                points.Add(p2);
                points.Add(p3);
                points.Add(p4);
                points.Add(p5);
                points.Add(p6);
            }
            else if (mode == OptionCode.PointyHexagon)
            {
                double left = (ConstantTable.GetDouble(20044) * Offset + ConstantTable.GetDouble(20052)) * Math.Sqrt(ConstantTable.GetDouble(20060)) * size +
                    (width - gridWidth) / ConstantTable.GetDouble(20068);
                double top = Count * size * ConstantTable.GetDouble(20076) + (height - gridHeight) / ConstantTable.GetDouble(20084);
                Point p1;
                Point p2;
                Point p3;
                Point p4;
                Point p5;
                Point p6;
                // p1 and p4 share the x value left, so this hexagon is laid out around a vertical
                // line through left, with p2, p3 to one side and p5, p6 to the other.
                p1 = new Point(left, top);
                p2 = new Point(left + size * Math.Sqrt(ConstantTable.GetDouble(20092)) * ConstantTable.GetDouble(20100), top + ConstantTable.GetDouble(20108)
                    * size);
                p3 = new Point(left + size * Math.Sqrt(ConstantTable.GetDouble(20116)) * ConstantTable.GetDouble(20124), top
                    + ConstantTable.GetDouble(20132) * size);
                p4 = new Point(left, top + ConstantTable.GetDouble(20140) * size);
                p5 = new Point(left - size * Math.Sqrt(ConstantTable.GetDouble(20148)) * ConstantTable.GetDouble(20156), top
                    + ConstantTable.GetDouble(20164) * size);
                p6 = new Point(left - size * Math.Sqrt(ConstantTable.GetDouble(20172)) * ConstantTable.GetDouble(20180), top
                    + ConstantTable.GetDouble(20188) * size);
                points.Add(p1);
                points.Add(p2);
                points.Add(p3);
                points.Add(p4);
                points.Add(p5);
                points.Add(p6);
            }
            else if (mode == OptionCode.Square)
            {
                double left = size * (ConstantTable.GetDouble(20200) + ConstantTable.GetDouble(20208) * Offset) +
                    (width - gridWidth) / ConstantTable.GetDouble(20216);
                double top = Math.Sqrt(ConstantTable.GetDouble(20224)) * Count * size * ConstantTable.GetDouble(20232) +
                    (height - gridHeight) / ConstantTable.GetDouble(20240);
                // The square's side is derived from size rather than equal to it. Shifting left by
                // a share of (side - size) keeps the larger square placed relative to the
                // size-wide slot.
                double side = Math.Sqrt(ConstantTable.GetDouble(20248)) * size;
                left = left - (side - size) / ConstantTable.GetDouble(20256);
                Point p1;
                Point p2;
                Point p3;
                Point p4;
                // With a positive side the corners run top-left, top-right, bottom-right,
                // bottom-left. For example, left 10, top 20 and side 5 give (10,20), (15,20),
                // (15,25), (10,25).
                p1 = new Point(left, top);
                p2 = new Point(left + side, top);
                p3 = new Point(left + side, top + side);
                p4 = new Point(left, top + side);
                points.Add(p1);
                points.Add(p2);
                points.Add(p3);
                points.Add(p4);
            }
            else if (mode == OptionCode.Diamond)
            {
                double left = (ConstantTable.GetDouble(20268) * Offset + ConstantTable.GetDouble(20276)) * Math.Sqrt(ConstantTable.GetDouble(20284)) * size +
                    (width - gridWidth) / ConstantTable.GetDouble(20292);
                double top = Count * size * (ConstantTable.GetDouble(20300) / Math.Sqrt(ConstantTable.GetDouble(20308))) +
                    (height - gridHeight) / ConstantTable.GetDouble(20316);
                Point p1;
                Point p2;
                Point p3;
                Point p4;
                // p1 and p3 share the x value left, so the diamond's first and third corners sit
                // on one vertical line, with p2 to one side and p4 to the other.
                p1 = new Point(left, top);
                p2 = new Point(left + size * Math.Sqrt(ConstantTable.GetDouble(20324)) * ConstantTable.GetDouble(20332),
                    top + size * Math.Sqrt(ConstantTable.GetDouble(20340)) * ConstantTable.GetDouble(20348));
                p3 = new Point(left, top + size * Math.Sqrt(ConstantTable.GetDouble(20356)));
                p4 = new Point(left - size * Math.Sqrt(ConstantTable.GetDouble(20364)) * ConstantTable.GetDouble(20372),
                    top + size * Math.Sqrt(ConstantTable.GetDouble(20380)) * ConstantTable.GetDouble(20388));
                points.Add(p1);
                points.Add(p2);
                points.Add(p3);
                points.Add(p4);
            }
            else if (mode == OptionCode.Triangle)
            {
                // The remainders of Offset and Count choose between two three-point layouts.
                // Negative Offset or Count values give negative remainders in C#, which changes
                // which comparison can match.
                if ((Offset % ConstantTable.GetInt(20400) == 0 && Count % ConstantTable.GetInt(20404) == 0) ||
                    (Offset % ConstantTable.GetInt(20408) == ConstantTable.GetInt(20412) && Count % ConstantTable.GetInt(20416) == ConstantTable.GetInt(20420)))
                {
                    double left = ConstantTable.GetDouble(20432) * Offset * size +
                        (width - gridWidth) / ConstantTable.GetDouble(20440);
                    double top = Math.Sqrt(ConstantTable.GetDouble(20448)) * ConstantTable.GetDouble(20456) * Count * size +
                        (height - gridHeight) / ConstantTable.GetDouble(20464);
                    Point p1;
                    Point p2;
                    Point p3;
                    // p1 and p2 share top and are size apart, and p3 is placed from left and top
                    // by its own factors.
                    p1 = new Point(left, top);
                    p2 = new Point(left + size, top);
                    p3 = new Point(left + ConstantTable.GetDouble(20472) * size,
                        top + size * Math.Sqrt(ConstantTable.GetDouble(20480)) * ConstantTable.GetDouble(20488));
                    points.Add(p1);
                    points.Add(p2);
                    points.Add(p3);
                }
                else
                {
                    // This layout adds an integer constant to Offset before scaling, so its left
                    // is computed differently from the other branch. p2 and p3 are then placed on
                    // either side of the single point p1.
                    double left = ConstantTable.GetDouble(20496) * size * (ConstantTable.GetInt(20504) + Offset) +
                        (width - gridWidth) / ConstantTable.GetDouble(20508);
                    double top = Math.Sqrt(ConstantTable.GetDouble(20516)) * ConstantTable.GetDouble(20524) * Count * size +
                        (height - gridHeight) / ConstantTable.GetDouble(20532);
                    Point p1;
                    Point p2;
                    Point p3;
                    p1 = new Point(left, top);
                    p2 = new Point(left + ConstantTable.GetDouble(20540) * size,
                        top + size * Math.Sqrt(ConstantTable.GetDouble(20548)) * ConstantTable.GetDouble(20556));
                    p3 = new Point(left - ConstantTable.GetDouble(20564) * size,
                        top + size * Math.Sqrt(ConstantTable.GetDouble(20572)) * ConstantTable.GetDouble(20580));
                    points.Add(p1);
                    points.Add(p2);
                    points.Add(p3);
                }
            }
            return points;
        }
        /// <summary>
        /// One SmoothCurve pass over the grid corners, using firstOffset as the distance.
        /// </summary>
        public ArrayList BuildOffsetPoints(double firstOffset,
                                           double size,
                                           double width,
                                           double height,
                                           int rows,
                                           int columns,
                                           OptionCode mode)
        {
            ArrayList gridpoints = BuildPoints(size, width, height, rows, columns, mode);
            return SmoothCurve(firstOffset, gridpoints);
        }
        /// <summary>
        /// Two passes: the second pass works on the already shifted corners from the first, not on
        /// the raw grid corners.
        /// </summary>
        public ArrayList BuildCurvePoints(double firstOffset,
                                          double secondOffset,
                                          double size,
                                          double width,
                                          double height,
                                          int rows,
                                          int columns,
                                          OptionCode mode)
        {
            ArrayList gridpoints = BuildPoints(size, width, height, rows, columns, mode);
            return SmoothCurve(secondOffset, 
                   SmoothCurve(firstOffset, gridpoints));
        }
        /// <summary>
        /// Moves each corner along the direction that lies between its two neighbours and returns a
        /// new list of moved points, leaving the input list unchanged. The input is treated as a
        /// closed loop, so the first and last points are each other's neighbours.
        /// </summary>
        public ArrayList SmoothCurve(double distance, ArrayList points)
        {
            ArrayList result = new ArrayList();
            // The start index and step both come from the table, so they decide which corners are
            // visited and how many points the result holds.
            for (int index = ConstantTable.GetInt(20588); index < points.Count;
                       index += ConstantTable.GetInt(20616))
            {
                // Adding points.Count before the modulo keeps the neighbour index from going
                // negative. With six points, an index of -1 becomes 5, the last corner.
                Point previous =
                    (Point)points[(index - ConstantTable.GetInt(20592) + points.Count) %
                        points.Count];
                Point current = (Point)points[index %
                        points.Count];
                Point next =
                    (Point)points[(index + ConstantTable.GetInt(20596)) % points.Count];
                double distPrevious = Logger.Distance(previous,
                                                      current);
                double distNext = Logger.Distance(current, next);
                double distAcross = Logger.Distance(previous, next);
                // The fraction has the form of the law of cosines for the angle at current between
                // previous and next; Acos of it is then divided by a table constant. Acos returns
                // NaN when the fraction falls outside -1..1.
                double halfAngle = Math.Acos((distPrevious * distPrevious +
                    distNext * distNext - distAcross * distAcross) /
                    (ConstantTable.GetDouble(20600) * distPrevious * distNext)) / ConstantTable.GetDouble(20608);
                // These are the components of unit vectors from current toward each neighbour.
                // distPrevious and distNext must not be zero, so consecutive points must be
                // distinct.
                double x1m_x2m = ((double)previous.X - (double)current.X) /
                    distPrevious;
                double y1m_y2m = ((double)previous.Y - (double)current.Y) /
                    distPrevious;
                double x3m_x2m = ((double)next.X - (double)current.X) /
                    distNext;
                double y3m_y2m = ((double)next.Y - (double)current.Y) /
                    distNext;
                // Adding the two unit vectors gives a direction between the two edges that meet at
                // current. If the neighbours lie in exactly opposite directions the sum is zero,
                // and the division by pyth_length below fails.
                double x = x1m_x2m + x3m_x2m;
                double y = y1m_y2m + y3m_y2m;
                double pyth_length = Math.Sqrt(x * x + y * y);
                // After normalising, the step length is distance divided by the sine of halfAngle,
                // so for a fixed distance a sharper corner moves farther. The sign of distance
                // decides whether the point moves along this direction or against it.
                x = x / pyth_length * (distance / Math.Sin(halfAngle));
                y = y / pyth_length * (distance / Math.Sin(halfAngle));
                result.Add(new Point(current.X + x, current.Y + y));
            }
            return result;
        }
        /// <summary>
        /// Shapes built from the twice-shifted corners. Square ignores radius and uses the
        /// axis-aligned bounding rectangle; every other mode gets rounded corners with radius
        /// reduced by secondOffset.
        /// </summary>
        public Geometry CreateGeometry(double firstOffset, 
                                       double secondOffset,
                                       double size,
                                       double radius,
                                       double width,
                                       double height,
                                       int rows,
                                       int columns,
                                       OptionCode mode)
        {
            // This builds the same point set that GetCurveBounds measures, so that method's
            // rectangle matches this geometry in Square mode.
            ArrayList gridpoints = BuildCurvePoints(firstOffset, secondOffset, size, width, height, rows, columns, mode);
            if (mode == OptionCode.Square)
            {
                return new RectangleGeometry(Logger.GetBoundingRect(gridpoints));
            }
            return Logger.CreateRoundedGeometry(gridpoints, radius - secondOffset);
        }
        /// <summary>
        /// Single-pass counterpart of CreateGeometry. It passes radius unchanged because no second
        /// offset is applied.
        /// </summary>
        public Geometry CreateOffsetGeometry(double firstOffset,
                                             double size,
                                             double radius,
                                             double width,
                                             double height,
                                             int rows,
                                             int columns,
                                             OptionCode mode)
        {
            ArrayList gridpoints = BuildOffsetPoints(firstOffset, size, width, height, rows, columns, mode);
            if (mode == OptionCode.Square)
            {
                return new RectangleGeometry(Logger.GetBoundingRect(gridpoints));
            }
            return Logger.CreateRoundedGeometry(gridpoints, radius);
        }
        /// <summary>
        /// Bounding box of the twice-shifted corners, built the same way as in CreateGeometry.
        /// </summary>
        public Rect GetCurveBounds(double firstOffset,
                                   double secondOffset,
                                   double size,
                                   double width,
                                   double height,
                                   int rows,
                                   int columns,
                                   OptionCode mode)
        {
            ArrayList gridpoints = BuildCurvePoints(firstOffset, secondOffset, size, width, height, rows, columns, mode);
            return Logger.GetBoundingRect(gridpoints);
        }
        /// <summary>
        /// Writes both fields into the passed dictionary and returns that same dictionary, after
        /// letting the base class add its own entries. The fields are stored as boxed int.
        /// </summary>
        public override Dictionary<object, object> SaveState(Dictionary<object, object> properties)
        {
            Dictionary<object, object> result = base.SaveState(properties);
            properties["_nPoints"] = (int)Count;
            properties["_distanceDensity"] = (int)Offset;
            return properties;
        }
        /// <summary>
        /// Keys that are missing leave Count and Offset unchanged, so loading a partial dictionary
        /// keeps their current values.
        /// </summary>
        public override void LoadState(Dictionary<object, object> properties)
        {
            base.LoadState(properties);
            if (properties.ContainsKey("_nPoints"))
            {
                // The value must be a boxed Int64 for this unboxing cast to work; any other boxed
                // type throws InvalidCastException. Narrowing to int drops the high bits when the
                // value is out of range.
                Count = (int)(Int64)properties["_nPoints"];
            }
            if (properties.ContainsKey("_distanceDensity"))
            {
                Offset = (int)(Int64)properties["_distanceDensity"];
            }
        }
    }
}
