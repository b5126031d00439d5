/*
 * Represents one mosaic tile as an ordered list of corner points in normalized 0–1 coordinates and
 * turns it into pixel geometry for a w×h canvas. getDrawVertices insets the corners by a border,
 * and getBezierPath rounds the inset corners into a closed outline used for clipping and
 * hit-testing. The side-length and bounding-rectangle helpers feed the collage's split and sort
 * choices. Vertices are saved and loaded as a "pvs" list alongside the base Position properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace BrineRex.Classes.Model
{
    class PolygonPosition : Position
    {
        /// <summary>
        /// in sequence
        /// </summary>
        public ArrayList vertices; //Point array

        /// <summary>
        /// Leaves vertices null; they must be set, for example through setMyPropertiesFrom, before
        /// any geometry method is called.
        /// </summary>
        public PolygonPosition() 
        {
        }

        public PolygonPosition(String pic, ArrayList verticesArray)
            : base(pic)
        {
            // The list is stored as given, not copied, so later changes by the caller show up in
            // this tile.
            vertices = verticesArray;
        }

        public Rect positionRect() // normalized
        {
            // Bounding box in normalized units; multiply by w and h to get pixels.
            return UtilityFunctions.getBoundingRectOfPts(vertices);
        }

        public Dictionary<String, double> getSmallesAndBiggestSideWidth(double w, double h)
        {
            // Side i runs from vertex i to the next one, wrapping to vertex 0. Lengths are in
            // pixels, so the same tile can have a different longest side on a canvas of another
            // shape. Example: the unit square at 1200×800 has sides 1200, 800, 1200 and 800,
            // giving biggest 1200 at index 0 and smallest 800 at index 1. Ties keep the lowest
            // index, and the indices come back as doubles.
            Point first = (Point)vertices[0];
            first = new Point(w * first.X, h * first.Y);
            Point second = (Point)vertices[1];
            second = new Point(w * second.X, h * second.Y);

            double maxD = UtilityFunctions.distanceBetweenPt1(first, second);
            double minD = maxD;
            int bi = 0;
            int si = 0;

            for (int i = 0; i < vertices.Count; i++)
            {
                first = (Point)vertices[i % vertices.Count];
                first = new Point(w * first.X, h * first.Y);
                second = (Point)vertices[(i + 1) % vertices.Count];
                second = new Point(w * second.X, h * second.Y);

                double tmpD = UtilityFunctions.distanceBetweenPt1(first, second);
                if (tmpD > maxD)
                {
                    maxD = tmpD;
                    bi = i;
                }

                if (tmpD < minD)
                {
                    minD = tmpD;
                    si = i;
                }

            }

            return new Dictionary<String, double> { { "biggest", maxD }, { "smallest", minD }, { "biggesti", bi }, { "smallesti", si } };
        }

        public Geometry getBezierPath(double w, double h, double borderSize, double radiusSize)
        {
            // bezierPathWithRoundedRect

            ArrayList drawingVertices = getDrawVertices(w, h, borderSize);

            // For each corner, theta is half its angle, found by the law of cosines. The arc's
            // tangent points lie radiusSize/tan(theta) along both adjacent edges; for a right
            // angle theta is 45 degrees, so with radius 10 both points sit 10 px from the corner.
            // Entry pair i belongs to corner i+1.
            ArrayList bezierVertices = new ArrayList();
            for (int i = 0; i < drawingVertices.Count; i++)
            {
                Point prevPt = (Point)drawingVertices[i % drawingVertices.Count];
                Point currPt = (Point)drawingVertices[(i + 1) % drawingVertices.Count];
                Point nextPt = (Point)drawingVertices[(i + 2) % drawingVertices.Count];

                double pcc = UtilityFunctions.distanceBetweenPt1(prevPt, currPt);
                double ccn = UtilityFunctions.distanceBetweenPt1(currPt, nextPt);
                double pn = UtilityFunctions.distanceBetweenPt1(prevPt, nextPt);

                double theta = Math.Acos((pcc * pcc + ccn * ccn - pn * pn) / (2 * pcc * ccn)) / 2.0;
                double dl = radiusSize / Math.Tan(theta);

                double currPtNextPtX = currPt.X + dl * ((prevPt.X - currPt.X) / pcc);
                double currPtNextPtY = currPt.Y + dl * ((prevPt.Y - currPt.Y) / pcc);
                double currPtPrevPtX = currPt.X + dl * ((nextPt.X - currPt.X) / ccn);
                double currPtPrevPtY = currPt.Y + dl * ((nextPt.Y - currPt.Y) / ccn);

                bezierVertices.Add(new Point(currPtNextPtX, currPtNextPtY));
                bezierVertices.Add(new Point(currPtPrevPtX, currPtPrevPtY));
            }

            PathFigure pathFigure = new PathFigure();

            // With radius 0, both tangent points equal the corner and the arcs have no length,
            // which gives a plain polygon; ptLiesIn relies on this.
            pathFigure.StartPoint = (Point)bezierVertices[0];

            PathSegmentCollection pathSegmentCollection = new PathSegmentCollection();

            for (int i = 0; i < drawingVertices.Count; i++)
            {
                // ArcSegment for the rounded corner
                ArcSegment arcSegment = new ArcSegment((Point)bezierVertices[(i * 2 + 1) % bezierVertices.Count], new Size(radiusSize, radiusSize), 0, false, SweepDirection.Clockwise, true);
                // The clockwise sweep matches the on-screen clockwise order of the starting unit
                // square, and splitting keeps that order.
                arcSegment.IsSmoothJoin = true;
                pathSegmentCollection.Add(arcSegment);

                // LineSegment to the next corner
                LineSegment lineSegment = new LineSegment();
                // The line runs to the first tangent point of the next corner; the last index
                // wraps to 0, which closes the outline at the start point.
                lineSegment.Point = (Point)bezierVertices[(i * 2 + 2) % bezierVertices.Count];
                pathSegmentCollection.Add(lineSegment);
            }

            pathFigure.Segments = pathSegmentCollection;

            PathFigureCollection figureCollection = new PathFigureCollection();
            figureCollection.Add(pathFigure);


            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures = figureCollection;


            return pathGeometry;

        }

        public ArrayList getDrawVertices(double w, double h, double borderSize)
        {
            // Returns pixel points, not normalized ones. First, vertices on the collage's outer
            // edge (within 0.0001 of 0 or 1) move inward by borderSize. Together with the later
            // inset, this gives the outer frame about twice the border, matching the gap where two
            // tiles meet.
            ArrayList myC = new ArrayList();

            for (int i = 0; i < vertices.Count; i++)
            {
                Point myMCopy1 = (Point)vertices[i];
                if (myMCopy1.X < 0.0001)
                {
                    myMCopy1.X += borderSize / w;
                }
                if (myMCopy1.X > 0.9999)
                {
                    myMCopy1.X -= borderSize / w;
                }
                if (myMCopy1.Y < 0.0001)
                {
                    myMCopy1.Y += borderSize / h;
                }
                if (myMCopy1.Y > 0.9999)
                {
                    myMCopy1.Y -= borderSize / h;
                }
                myC.Add(myMCopy1);
            }

            ArrayList myD = new ArrayList();

            for (int i = 0; i < myC.Count; i++)
            {
                Point myC1 = (Point)myC[(i - 1 + myC.Count) % myC.Count];
                myC1 = new Point(w * myC1.X, h * myC1.Y);

                Point myC2 = (Point)myC[i % myC.Count];
                myC2 = new Point(w * myC2.X, h * myC2.Y);

                Point myC3 = (Point)myC[(i + 1) % myC.Count];
                myC3 = new Point(w * myC3.X, h * myC3.Y);

                double myD21 = UtilityFunctions.distanceBetweenPt1(myC1, myC2);
                double myD32 = UtilityFunctions.distanceBetweenPt1(myC2, myC3);
                double myD31 = UtilityFunctions.distanceBetweenPt1(myC1, myC3);

                // Next, each corner moves along its inner angle bisector, the normalized sum of
                // unit vectors toward its two neighbours, by borderSize/sin(theta). This puts both
                // adjacent edges borderSize further in. Example: a right angle has sin 45° ≈
                // 0.707, so the corner moves 1.414×borderSize diagonally, which is borderSize in x
                // and in y.
                double theta = Math.Acos((myD21 * myD21 + myD32 * myD32 - myD31 * myD31) / (2 * myD21 * myD32)) / 2.0;

                double c2c1x = (myC1.X - myC2.X) / myD21;
                double c2c1y = (myC1.Y - myC2.Y) / myD21;

                double c2c3x = (myC3.X - myC2.X) / myD32;
                double c2c3y = (myC3.Y - myC2.Y) / myD32;

                double cavemanx = c2c1x + c2c3x;
                double cavemany = c2c1y + c2c3y;

                double cavemand = Math.Sqrt(cavemanx * cavemanx + cavemany * cavemany);

                cavemanx /= cavemand;
                cavemany /= cavemand;

                cavemanx *= (borderSize / Math.Sin(theta));
                cavemany *= (borderSize / Math.Sin(theta));

                myD.Add(new Point(myC2.X + cavemanx, myC2.Y + cavemany));
            }

            return myD;
        }

        public Rect getDrawRectBorderWidth(double borderWidth, double w, double h)
        {
            // Pixel bounding box of the inset corners; the collage draws each picture into this
            // rectangle before clipping. The border comes first here, unlike in getDrawVertices.
            return UtilityFunctions.getBoundingRectOfPts(this.getDrawVertices(w, h, borderWidth));
        }

        public double getWidthToHeightRatio()
        {
            // Uses normalized units, so the unit square gives 1 whatever the canvas shape.
            Rect r = positionRect();
            return (r.Width / r.Height);
        }

        public override Dictionary<Object, Object> addMyPropertiesTo(Dictionary<Object, Object> dict)
        {
            base.addMyPropertiesTo(dict);
            // Base properties go in first. Dictionary.Add throws if "pvs" is already present.
            ArrayList vs = new ArrayList();
            for (int i = 0; i < vertices.Count; i++)
            {
                Point pt = (Point)vertices[i];
                vs.Add(UtilityFunctions.getJsonDictionaryForPoint(pt));
            }
            dict.Add("pvs", vs);
            return dict;
        }

        public override void setMyPropertiesFrom(Dictionary<Object, Object> dict)
        {
            base.setMyPropertiesFrom(dict);
            // Vertices are reset first, so a null "pvs" value leaves an empty list. The key itself
            // must exist, since the indexer throws otherwise, and its value must be a JArray of
            // point objects.
            this.vertices = new ArrayList();

            JArray jsonVertices = (JArray)dict["pvs"];
            if (jsonVertices != null)
            {
                foreach (JObject jsonObject in jsonVertices)
                {
                    Dictionary<Object, Object> jsonDictionary = jsonObject.ToObject<Dictionary<Object, Object>>();
                    this.vertices.Add(UtilityFunctions.getPointFromJsonDictionary(jsonDictionary));
                }
            }
        }
    }
}
