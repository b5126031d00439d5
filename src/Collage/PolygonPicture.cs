/*
 * Adds a polygon outline to a picture item and turns it into pixel-space shapes. Vertices are
 * normalized coordinates that are multiplied by a given width and height. GetInsetVertices scales
 * them, pulls vertices lying on the outer border inward, then offsets every corner with
 * RoundCorners. GetRoundedVertices runs RoundCorners a second time, and the outline,
 * rounded-geometry, inset-bounds and centred-rect methods all build on these two. The vertex list
 * is saved as "pvs" next to the base keys, and the base state is always written and read first.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Newtonsoft.Json.Linq;

namespace Collage
{
    class PolygonPicture : PictureItem
    {
        /// <summary>
        /// Elements are boxed Point values in normalized units, and each method casts them back to
        /// Point.
        /// </summary>
        public ArrayList Vertices;

        /// <summary>
        /// Leaves Vertices null until ReadState fills it.
        /// </summary>
        public PolygonPicture()
        {
        }

        public PolygonPicture(string picturePath, ArrayList vertices) : base(picturePath)
        {
            this.Vertices = vertices;
        }

        public Rect GetBounds()
        {
            return GeometryHelper.GetBoundingRect(this.Vertices);
        }

        /// <summary>
        /// Scales each edge to pixels and reports the longest and shortest edges with their
        /// indices, stored as doubles. Edge i runs from vertex i to vertex i+1. Indices 0 and 1 are
        /// read directly, so at least two vertices are needed. Example: a unit square with vertices
        /// (0,0),(1,0),(1,1),(0,1) at width 100 and height 50 has edges 100, 50, 100, 50, giving
        /// biggest 100 at index 0 and smallest 50 at index 1.
        /// </summary>
        public Dictionary<string, double> GetEdgeLengthStats(double width, double height)
        {
            Point point = (Point)this.Vertices[0];
            point = new Point(width * point.X, height * point.Y);
            Point point2 = (Point)this.Vertices[1];
            point2 = new Point(width * point2.X, height * point2.Y);
            double biggest = GeometryHelper.Distance(point, point2);
            double smallest = biggest;
            int biggestIndex = 0;
            int smallestIndex = 0;
            // The modulo wraps the last iteration back to vertex 0, so the closing edge is
            // included.
            for (int i = 0; i < this.Vertices.Count; i++)
            {
                point = (Point)this.Vertices[i % this.Vertices.Count];
                point = new Point(width * point.X, height * point.Y);
                point2 = (Point)this.Vertices[(i + 1) % this.Vertices.Count];
                point2 = new Point(width * point2.X, height * point2.Y);
                double length = GeometryHelper.Distance(point, point2);
                // Strict comparisons mean a tie keeps the earlier edge index.
                if (length > biggest)
                {
                    biggest = length;
                    biggestIndex = i;
                }
                if (length < smallest)
                {
                    smallest = length;
                    smallestIndex = i;
                }
            }
            return new Dictionary<string, double>
            {

                {
                    "biggest",
                    biggest
                },

                {
                    "smallest",
                    smallest
                },

                {
                    "biggesti",
                    (double)biggestIndex
                },

                {
                    "smallesti",
                    (double)smallestIndex
                }
            };
        }

        public Geometry GetOutlineGeometry(double width, double height, double inset, double radius)
        {
            ArrayList arrayList = this.GetInsetVertices(width, height, inset);
            return GeometryHelper.CreateRoundedPolygon(arrayList, radius);
        }

        /// <summary>
        /// Centres a rectangle of the given size on the inset polygon. It returns that rectangle
        /// only if all four of its corners fall inside the polygon, built without rounding.
        /// Otherwise it returns an all-zero rect to say the size does not fit.
        /// </summary>
        public Rect GetCenteredRect(Size size, double width, double height, double inset)
        {
            ArrayList arrayList = this.GetInsetVertices(width, height, inset);
            double sumX = 0.0;
            double sumY = 0.0;
            foreach (Point point in arrayList)
            {
                sumX += point.X;
                sumY += point.Y;
            }
            // This is the plain average of the vertices, not the area centroid, so it shifts
            // toward regions with more vertices.
            Point center = new Point(sumX / (double)arrayList.Count, sumY / (double)arrayList.Count);
            Rect rect = new Rect(center.X - size.Width * 0.5, center.Y - size.Height * 0.5, size.Width, size.Height);
            Geometry geometry = GeometryHelper.CreateRoundedPolygon(arrayList, 0.0);
            if (geometry.FillContains(new Point(rect.X, rect.Y)) && geometry.FillContains(new Point(rect.X, rect.Y + rect.Height)) && geometry.FillContains(new Point(rect.X + rect.Width, rect.Y)) && geometry.FillContains(new Point(rect.X + rect.Width, rect.Y + rect.Height)))
            {
                return rect;
            }
            return new Rect(0.0, 0.0, 0.0, 0.0);
        }

        /// <summary>
        /// Pulls the inset polygon in by a further rounding distance, then asks for a corner radius
        /// smaller by that same amount.
        /// </summary>
        public Geometry GetRoundedGeometry(double inset, double rounding, double radius, double width, double height)
        {
            ArrayList arrayList = this.GetRoundedVertices(width, height, inset, rounding);
            return GeometryHelper.CreateRoundedPolygon(arrayList, radius - rounding);
        }

        /// <summary>
        /// Example of the border nudge: with width 200 and inset 10, insetX is 0.05, so a vertex at
        /// x = 0 moves to 0.05, which is 10 pixels. Only coordinates within 0.0001 of 0 or 1 are
        /// moved here; interior vertices stay put until RoundCorners offsets every vertex by the
        /// inset once more.
        /// </summary>
        public ArrayList GetInsetVertices(double width, double height, double inset)
        {
            GeometryHelper.Log("verts" + this.Vertices);
            double insetX = inset / width;
            double insetY = inset / height;
            ArrayList arrayList = new ArrayList();
            for (int i = 0; i < this.Vertices.Count; i++)
            {
                Point point = (Point)this.Vertices[i];
                if (point.X < 0.0001)
                {
                    point.X += insetX;
                }
                if (point.X > 0.9999)
                {
                    point.X -= insetX;
                }
                if (point.Y < 0.0001)
                {
                    point.Y += insetY;
                }
                if (point.Y > 0.9999)
                {
                    point.Y -= insetY;
                }
                arrayList.Add(new Point(point.X * width, point.Y * height));
            }
            return this.RoundCorners(inset, arrayList);
        }

        public ArrayList GetRoundedVertices(double width, double height, double inset, double rounding)
        {
            return this.RoundCorners(rounding, this.GetInsetVertices(width, height, inset));
        }

        /// <summary>
        /// Moves each vertex along the bisector of its corner, by a distance that leaves it the
        /// given offset away from both adjacent edges. Every vertex is computed from the original
        /// input list, so one moved corner does not affect its neighbours.
        /// </summary>
        public ArrayList RoundCorners(double offset, ArrayList points)
        {
            ArrayList arrayList = new ArrayList();
            for (int i = 0; i < points.Count; i++)
            {
                Point previous = (Point)points[(i - 1 + points.Count) % points.Count];
                Point current = (Point)points[i % points.Count];
                Point next = (Point)points[(i + 1) % points.Count];
                double previousLength = GeometryHelper.Distance(previous, current);
                double nextLength = GeometryHelper.Distance(current, next);
                double chordLength = GeometryHelper.Distance(previous, next);
                // Law of cosines on the triangle formed by the previous, current and next vertices
                // gives the corner angle, which is then halved.
                double halfAngle = Math.Acos((previousLength * previousLength + nextLength * nextLength - chordLength * chordLength) / (2.0 * previousLength * nextLength)) / 2.0;
                double previousDirX = (previous.X - current.X) / previousLength;
                double previousDirY = (previous.Y - current.Y) / previousLength;
                double nextDirX = (next.X - current.X) / nextLength;
                double nextDirY = (next.Y - current.Y) / nextLength;
                // The sum of the unit vectors toward the two neighbours points along the corner's
                // bisector.
                double offsetX = previousDirX + nextDirX;
                double offsetY = previousDirY + nextDirY;
                double offsetLength = Math.Sqrt(offsetX * offsetX + offsetY * offsetY);
                // Travelling offset / sin(halfAngle) along the bisector lands at perpendicular
                // distance offset from each edge. Example: at a right angle, halfAngle is 45°, so
                // an offset of 10 moves the corner about 14.14 along the diagonal, which is 10 in
                // both x and y.
                offsetX = offsetX / offsetLength * (offset / Math.Sin(halfAngle));
                offsetY = offsetY / offsetLength * (offset / Math.Sin(halfAngle));
                arrayList.Add(new Point(current.X + offsetX, current.Y + offsetY));
            }
            return arrayList;
        }

        public Rect GetInsetBounds(double inset, double rounding, double width, double height)
        {
            ArrayList arrayList = this.GetRoundedVertices(width, height, inset, rounding);
            return GeometryHelper.GetBoundingRect(arrayList);
        }

        /// <summary>
        /// Measured in normalized units, so it equals the pixel aspect ratio only when the canvas
        /// width and height are equal.
        /// </summary>
        public double GetAspectRatio()
        {
            Rect bounds = this.GetBounds();
            return bounds.Width / bounds.Height;
        }

        /// <summary>
        /// Writes the base keys first, then the vertices as a list of point dictionaries under
        /// "pvs".
        /// </summary>
        public override Dictionary<object, object> WriteState(Dictionary<object, object> state)
        {
            base.WriteState(state);
            ArrayList arrayList = new ArrayList();
            for (int i = 0; i < this.Vertices.Count; i++)
            {
                Point point = (Point)this.Vertices[i];
                arrayList.Add(GeometryHelper.PointToDictionary(point));
            }
            state.Add("pvs", arrayList);
            return state;
        }

        /// <summary>
        /// Replaces Vertices with a new list. The "pvs" entry is read with the indexer, so it must
        /// be present, and it is expected as the JArray that JSON deserialization produces.
        /// </summary>
        public override void ReadState(Dictionary<object, object> state)
        {
            base.ReadState(state);
            this.Vertices = new ArrayList();
            JArray jArray = (JArray)state["pvs"];
            if (jArray != null)
            {
                JArray items = jArray;
                foreach (JObject jObject in items)
                {
                    this.Vertices.Add(GeometryHelper.DictionaryToPoint(((JToken)jObject).ToObject<Dictionary<object, object>>()));
                }
            }
        }
    }
}
