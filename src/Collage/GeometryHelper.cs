using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Collage
{
    /// <summary>
    /// Shared helpers of the layouts and the main window: logging, memory, bitmap loading, random
    /// numbers, geometry, the JSON maps of colours, points, rects and placements, and the bytes of
    /// the design file and the licence check.
    /// </summary>
    internal static class GeometryHelper
    {
        private static readonly Random random = new Random();

        public static void Initialize()
        {
            Directory.CreateDirectory(GetDefaultFolder());
        }

        /// <summary>
        /// The folder that Open, Save and Export start in: Documents\ZalvoLio.
        /// </summary>
        public static string GetDefaultFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ZalvoLio");
        }

        public static void Log(string message)
        {
            Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff ") + message);
        }

        public static string GetDiagnostics()
        {
            return " managed memory: " + GC.GetTotalMemory(false) / (1024 * 1024) + " MB";
        }

        public static void ReleaseMemory()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// Loads a picture, decoded to the given height when it is above zero (a thumbnail unless
        /// full is set, when the caller asks for the height it renders at), else at full size.
        /// The bitmap is frozen, since background workers load it for the UI thread. Returns null
        /// when the file can't be read or decoded.
        /// </summary>
        public static BitmapImage LoadImage(string path, bool full, int height)
        {
            try
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                image.UriSource = new Uri(path, UriKind.Absolute);
                if (height > 0)
                {
                    image.DecodePixelHeight = height;
                }
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (Exception ex)
            {
                Log("Couldn't load " + path + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// A random whole number from 0 up to int.MaxValue.
        /// </summary>
        public static int NextRandom()
        {
            return random.Next();
        }

        /// <summary>
        /// A random whole number from 0 to count - 1.
        /// </summary>
        public static int NextRandom(int count)
        {
            return random.Next(count);
        }

        public static double RandomDouble()
        {
            return random.NextDouble();
        }

        /// <summary>
        /// 1 or -1, with even odds.
        /// </summary>
        public static int RandomSigned()
        {
            return RandomBool() ? 1 : -1;
        }

        public static bool RandomBool()
        {
            return random.Next(2) == 0;
        }

        /// <summary>
        /// A copy of the list in random order; the list itself is left as it is.
        /// </summary>
        public static List<T> Shuffle<T>(List<T> list)
        {
            List<T> result = new List<T>(list);
            for (int i = result.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                T item = result[i];
                result[i] = result[j];
                result[j] = item;
            }
            return result;
        }

        public static List<T> SortedCopy<T>(List<T> list)
        {
            List<T> result = new List<T>(list);
            result.Sort();
            return result;
        }

        public static double Distance(Point a, Point b)
        {
            return (a - b).Length;
        }

        /// <summary>
        /// The smallest rect that holds all the points.
        /// </summary>
        public static Rect GetBoundingRect(IEnumerable points)
        {
            double left = double.MaxValue, top = double.MaxValue, right = double.MinValue, bottom = double.MinValue;
            foreach (Point point in points)
            {
                left = Math.Min(left, point.X);
                top = Math.Min(top, point.Y);
                right = Math.Max(right, point.X);
                bottom = Math.Max(bottom, point.Y);
            }
            return new Rect(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// Moves each side in by dx or dy; negative values move them out. A side pair that would
        /// cross ends at its centre.
        /// </summary>
        public static Rect InsetRect(Rect rect, double dx, double dy)
        {
            double width = Math.Max(0.0, rect.Width - 2.0 * dx);
            double height = Math.Max(0.0, rect.Height - 2.0 * dy);
            return new Rect(rect.X + (rect.Width - width) / 2.0, rect.Y + (rect.Height - height) / 2.0, width, height);
        }

        /// <summary>
        /// The fewest rows and columns, no fewer than the minimums, that hold count cells, adding
        /// a row or a column by turns so that the cells stay closest to square. Width of the
        /// result holds the rows and Height the columns.
        /// </summary>
        public static PixelSize ComputeGridSize(double width, double height, int minRows, int minColumns, int count)
        {
            int rows = Math.Max(1, minRows);
            int columns = Math.Max(1, minColumns);
            while (rows * columns < count)
            {
                double withRow = Math.Abs(Math.Log((width / columns) / (height / (rows + 1))));
                double withColumn = Math.Abs(Math.Log((width / (columns + 1)) / (height / rows)));
                if (withRow < withColumn)
                {
                    rows++;
                }
                else
                {
                    columns++;
                }
            }
            return new PixelSize(rows, columns);
        }

        private static Geometry Polygon(Rect r, params double[] fractions)
        {
            ArrayList points = new ArrayList();
            for (int i = 0; i < fractions.Length; i += 2)
            {
                points.Add(new Point(r.X + fractions[i] * r.Width, r.Y + fractions[i + 1] * r.Height));
            }
            return CreateRoundedPolygon(points, 0.0);
        }

        /// <summary>
        /// The outline of a picture's shape in its rect; no shape gives the rect itself.
        /// </summary>
        public static Geometry CreateShapeGeometry(Rect r, OffsetIndex shape)
        {
            switch (shape)
            {
                case OffsetIndex.Zero:
                    return new EllipseGeometry(r);
                case OffsetIndex.Two:
                    return Polygon(r, 0.5, 0, 1, 0.5, 0.5, 1, 0, 0.5);
                case OffsetIndex.Three:
                    return Polygon(r, 0.25, 0, 0.75, 0, 1, 0.5, 0.75, 1, 0.25, 1, 0, 0.5);
                case OffsetIndex.Four:
                    return Polygon(r, 0.5, 0, 1, 0.25, 1, 0.75, 0.5, 1, 0, 0.75, 0, 0.25);
                case OffsetIndex.Five:
                    PathFigure heart = new PathFigure { StartPoint = new Point(r.X + 0.5 * r.Width, r.Y + r.Height), IsClosed = true };
                    heart.Segments.Add(new BezierSegment(new Point(r.X - 0.1 * r.Width, r.Y + 0.55 * r.Height), new Point(r.X + 0.1 * r.Width, r.Y - 0.1 * r.Height), new Point(r.X + 0.5 * r.Width, r.Y + 0.22 * r.Height), true));
                    heart.Segments.Add(new BezierSegment(new Point(r.X + 0.9 * r.Width, r.Y - 0.1 * r.Height), new Point(r.X + 1.1 * r.Width, r.Y + 0.55 * r.Height), new Point(r.X + 0.5 * r.Width, r.Y + r.Height), true));
                    return new PathGeometry(new[] { heart });
                case OffsetIndex.Six:
                    double a = 1.0 - 1.0 / Math.Sqrt(2.0);
                    double c = a / 2.0;
                    return Polygon(r, c, 0, 1 - c, 0, 1, c, 1, 1 - c, 1 - c, 1, c, 1, 0, 1 - c, 0, c);
                case OffsetIndex.Seven:
                    return Polygon(r, 0.5, 0, 1, 1, 0, 1);
                case OffsetIndex.Eight:
                    return Polygon(r, 0, 0, 1, 0, 0.5, 1);
                default:
                    return new RectangleGeometry(r);
            }
        }

        /// <summary>
        /// A closed polygon through the points whose corners are rounded with the given radius,
        /// cut down where an edge is too short for it; a radius of zero or less keeps them sharp.
        /// </summary>
        public static Geometry CreateRoundedPolygon(ArrayList points, double radius)
        {
            PathFigure figure = new PathFigure { IsClosed = true, IsFilled = true };
            int count = points.Count;
            for (int i = 0; i < count; i++)
            {
                Point previous = (Point) points[(i + count - 1) % count];
                Point corner = (Point) points[i];
                Point next = (Point) points[(i + 1) % count];
                Vector toPrevious = previous - corner;
                Vector toNext = next - corner;
                double cut = Math.Min(Math.Max(radius, 0.0), Math.Min(toPrevious.Length, toNext.Length) / 2.0);
                if (cut <= 0.0)
                {
                    AddPoint(figure, i, corner);
                    continue;
                }
                toPrevious.Normalize();
                toNext.Normalize();
                AddPoint(figure, i, corner + toPrevious * cut);
                figure.Segments.Add(new QuadraticBezierSegment(corner, corner + toNext * cut, true));
            }
            PathGeometry geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            return geometry;
        }

        private static void AddPoint(PathFigure figure, int index, Point point)
        {
            if (index == 0)
            {
                figure.StartPoint = point;
            }
            else
            {
                figure.Segments.Add(new LineSegment(point, true));
            }
        }

        /// <summary>
        /// A postage-stamp outline: the rect with half-round notches cut along every side.
        /// </summary>
        public static Geometry CreateStampOutline(Rect r)
        {
            double notch = Math.Max(1.0, Math.Min(r.Width, r.Height) / 40.0);
            Point[] corners = { r.TopLeft, r.TopRight, r.BottomRight, r.BottomLeft };
            PathFigure figure = new PathFigure { StartPoint = r.TopLeft, IsClosed = true, IsFilled = true };
            for (int side = 0; side < 4; side++)
            {
                Point from = corners[side];
                Vector along = corners[(side + 1) % 4] - from;
                int notches = Math.Max(1, (int) (along.Length / (4.0 * notch)));
                double step = along.Length / notches;
                along.Normalize();
                for (int i = 0; i < notches; i++)
                {
                    Point middle = from + along * (step * (i + 0.5));
                    figure.Segments.Add(new LineSegment(middle - along * notch, true));
                    figure.Segments.Add(new ArcSegment(middle + along * notch, new Size(notch, notch), 0.0, false, SweepDirection.Counterclockwise, true));
                }
                figure.Segments.Add(new LineSegment(corners[(side + 1) % 4], true));
            }
            return new PathGeometry(new[] { figure });
        }

        /// <summary>
        /// The resize cursor for a side handle of a text box turned into the given sector.
        /// </summary>
        public static Cursor GetRotatedCursor(QualityLevel zone)
        {
            switch (zone)
            {
                case QualityLevel.NorthSouth:
                    return Cursors.SizeNS;
                case QualityLevel.NorthwestSoutheast:
                    return Cursors.SizeNWSE;
                case QualityLevel.NortheastSouthwest:
                    return Cursors.SizeNESW;
                default:
                    return Cursors.SizeWE;
            }
        }

        public static Dictionary<object, object> ColorToDictionary(Color color)
        {
            return new Dictionary<object, object> { { "r", color.R }, { "g", color.G }, { "b", color.B }, { "a", color.A } };
        }

        public static Color ColorFromDictionary(Dictionary<object, object> map)
        {
            return Color.FromArgb(Convert.ToByte(map["a"]), Convert.ToByte(map["r"]), Convert.ToByte(map["g"]), Convert.ToByte(map["b"]));
        }

        public static Dictionary<object, object> PointToDictionary(Point point)
        {
            return new Dictionary<object, object> { { "pox", point.X }, { "poy", point.Y } };
        }

        public static Point DictionaryToPoint(Dictionary<object, object> map)
        {
            return new Point(Convert.ToDouble(map["pox"]), Convert.ToDouble(map["poy"]));
        }

        public static Dictionary<object, object> RectToDict(Rect rect)
        {
            return new Dictionary<object, object> { { "rox", rect.X }, { "roy", rect.Y }, { "rwi", rect.Width }, { "rhe", rect.Height } };
        }

        public static Rect DictToRect(Dictionary<object, object> map)
        {
            return new Rect(Convert.ToDouble(map["rox"]), Convert.ToDouble(map["roy"]), Convert.ToDouble(map["rwi"]), Convert.ToDouble(map["rhe"]));
        }

        public static Dictionary<object, object> PlacementToDictionary(ImagePlacement placement)
        {
            return new Dictionary<object, object> { { "panzcx", placement.CenterX }, { "panzcy", placement.CenterY }, { "panzl", placement.Scale } };
        }

        public static ImagePlacement PlacementFromDictionary(Dictionary<object, object> map)
        {
            return new ImagePlacement(Convert.ToDouble(map["panzcx"]), Convert.ToDouble(map["panzcy"]), Convert.ToDouble(map["panzl"]));
        }

        /// <summary>
        /// The 8-byte magic of the design file, read from a hex string into a zero-filled field.
        /// </summary>
        public static byte[] encode(string hex)
        {
            byte[] bytes = new byte[8];
            byte[] given = DecodeBytes(hex);
            Array.Copy(given, bytes, Math.Min(given.Length, bytes.Length));
            return bytes;
        }

        public static bool equals(byte[] a, int aIndex, int aLength, byte[] b, int bIndex, int bLength)
        {
            if (aLength != bLength || aIndex + aLength > a.Length || bIndex + bLength > b.Length)
            {
                return false;
            }
            for (int i = 0; i < aLength; i++)
            {
                if (a[aIndex + i] != b[bIndex + i])
                {
                    return false;
                }
            }
            return true;
        }

        public static byte[] ComputeHash(byte[] bytes)
        {
            return getRangeHash(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// The 16-byte MD5 of a range of the bytes.
        /// </summary>
        public static byte[] getRangeHash(byte[] bytes, int offset, int length)
        {
            using (MD5 md5 = MD5.Create())
            {
                return md5.ComputeHash(bytes, offset, length);
            }
        }

        public static string ToHexString(byte[] bytes)
        {
            StringBuilder builder = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                builder.Append(b.ToString("x2"));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Bytes from a hex string; white space is skipped. A string that isn't hex throws.
        /// </summary>
        public static byte[] DecodeBytes(string hex)
        {
            hex = System.Text.RegularExpressions.Regex.Replace(hex, @"\s+", "");
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// The activation code as Registration.SaveStoredRegCode wrote it, without surrounding white space.
        /// </summary>
        public static string DecodeStoredCode(string stored)
        {
            return stored.Trim();
        }

        public static string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
