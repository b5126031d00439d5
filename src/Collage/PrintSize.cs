using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Collage
{
    /// <summary>
    /// One collage output size, stored in its own unit and converted to pixels on demand at the
    /// stored resolution (dots per inch).
    /// </summary>
    public class PrintSize
    {
        private double widthD;
        private double heightD;

        private ScaleMode unit;
        public int Resolution;

        //if p2800x2800 != p2800x2800 then they have to flip orientation
        public bool OrientationMatters;

        private string initialDisplayInfo;

        private bool userDefined;

        public bool IsCustomSize;

        /// <summary>
        /// 8.5 x 11 inches at 96 gives 816 x 1056.
        /// </summary>
        public int PixelWidth
        {
            get { return ToPixels(widthD, unit, Resolution); }
        }

        public int PixelHeight
        {
            get { return ToPixels(heightD, unit, Resolution); }
        }


        /// <summary>
        /// A label, when present, replaces the dimensions unless userDefined is set, in which case
        /// both are shown.
        /// </summary>
        public string Label
        {
            get
            {
                if (IsCustomSize)
                {
                    return "Set Custom Size";
                }
                else
                {
                    string mainPart = null;
                    if (unit == ScaleMode.Pixels)
                    {
                        mainPart = string.Format("{0} X {1} {2}", PixelWidth, PixelHeight, UnitName(unit));
                    }
                    else
                    {
                        mainPart = string.Format("{0} X {1} {2}", formatToTwoDecimalPlaces(widthD),
                                                 formatToTwoDecimalPlaces(heightD), UnitName(unit));
                    }
                    if (initialDisplayInfo != null && initialDisplayInfo.Length > 0)
                    {
                        if (userDefined)
                        {
                            return string.Format("{0} ({1})", initialDisplayInfo, mainPart);
                        }
                        else
                        {
                            return initialDisplayInfo;
                        }
                    }
                    return mainPart;
                }
            }
        }


        public PrintSize(double w, double h, ScaleMode un, int res, bool om, string iniDispInfo)
        {
            widthD = w;
            heightD = h;
            unit = un;
            Resolution = res;
            OrientationMatters = om;
            initialDisplayInfo = iniDispInfo;
            IsCustomSize = false;
        }

        /// <summary>
        /// The cast truncates toward zero. 210 mm at 96 gives 210 * 0.0393700787 * 96 = 793.70,
        /// which becomes 793. An unknown unit gives -1.
        /// </summary>
        public static int ToPixels(double input, ScaleMode un, int res)
        {
            switch (un)
            {
                case ScaleMode.Inches:
                    // 4 inches at 96 gives 384.
                    return (int) (input*res);
                case ScaleMode.Centimeters:
                    // 0.393700787 inches per centimetre.
                    return (int) (input*0.393700787*res);
                case ScaleMode.Millimeters:
                    return (int) (input*0.0393700787*res);
                case ScaleMode.Pixels:
                    return (int) (input);
                default:
                    return -1;
            }
        }

        /// <summary>
        /// This is the inverse of ToPixels. For the physical units res is a divisor; pixels
        /// ignore it. An unknown unit gives -1.
        /// </summary>
        public static double FromPixels(int input, ScaleMode un, int res)
        {
            switch (un)
            {
                case ScaleMode.Inches:
                    return ((double) input/(double) res);
                case ScaleMode.Centimeters:
                    return input/(0.393700787*res);
                case ScaleMode.Millimeters:
                    return input/(0.0393700787*res);
                case ScaleMode.Pixels:
                    return input;
                default:
                    return -1;
            }
        }

        public static string UnitName(ScaleMode un)
        {
            switch (un)
            {
                case ScaleMode.Inches:
                    return "inches";
                case ScaleMode.Centimeters:
                    return "cm";
                case ScaleMode.Millimeters:
                    return "mm";
                case ScaleMode.Pixels:
                    return "pixels";
                default:
                    return "";
            }
        }

        /// <summary>
        /// This truncates rather than rounds, so 2.999 gives 2.99. N2 also adds group separators
        /// for the current culture.
        /// </summary>
        public static string formatToTwoDecimalPlaces(double number)
        {
            var num = System.Math.Truncate(number*100)/100;
            return (string.Format("{0:N2}", num));
        }

        public static ArrayList standardSizes()
        {
            // Every built-in size uses 96 per inch, so an A4 page (210 x 297 mm) renders at 793 x
            // 1122 pixels.
            return new ArrayList(new[]
                {
                    new PrintSize(2, 3, ScaleMode.Inches, 96, false, "2 X 3 Wallet (Small)"),
                    new PrintSize(2.5, 3.5, ScaleMode.Inches, 96, false, "2.5 X 3.5 Wallet"),
                    new PrintSize(3, 5, ScaleMode.Inches, 96, false, "3 X 5"),
                    new PrintSize(4, 6, ScaleMode.Inches, 96, false, "4 X 6 Postcard"),
                    new PrintSize(6, 6, ScaleMode.Inches, 96, false, "6 X 6 Square"),
                    new PrintSize(5, 7, ScaleMode.Inches, 96, false, "5 X 7"),
                    new PrintSize(6, 8, ScaleMode.Inches, 96, false, "6 X 8"),
                    new PrintSize(8, 10, ScaleMode.Inches, 96, false, "8 X 10"),
                    new PrintSize(8, 12, ScaleMode.Inches, 96, false, "8 X 12"),
                    new PrintSize(12, 12, ScaleMode.Inches, 96, false, "12 X 12 Square"),
                    new PrintSize(11, 14, ScaleMode.Inches, 96, false, "11 X 14"),
                    new PrintSize(12, 16, ScaleMode.Inches, 96, false, "12 X 16"),
                    new PrintSize(16, 20, ScaleMode.Inches, 96, false, "16 X 20"),
                    new PrintSize(18, 24, ScaleMode.Inches, 96, false, "18 X 24"),
                    new PrintSize(20, 30, ScaleMode.Inches, 96, false, "20 X 30 Poster"),
                    new PrintSize(2553, 945, ScaleMode.Pixels, 96, true, "Facebook Cover Photo"),
                    new PrintSize(3000, 1000, ScaleMode.Pixels, 96, true, "Twitter Header Photo"),
                    new PrintSize(2048, 2048, ScaleMode.Pixels, 96, false, "Instagram"),
                    new PrintSize(8.5, 11, ScaleMode.Inches, 96, false, "US Letter (8.5 X 11 inches)"),
                    new PrintSize(8.5, 14, ScaleMode.Inches, 96, false, "US Legal (8.5 X 14 inches)"),
                    new PrintSize(105, 148, ScaleMode.Millimeters, 96, false, "A6"),
                    new PrintSize(148, 210, ScaleMode.Millimeters, 96, false, "A5"),
                    new PrintSize(210, 297, ScaleMode.Millimeters, 96, false, "A4"),
                    new PrintSize(297, 420, ScaleMode.Millimeters, 96, false, "A3"),
                    new PrintSize(11, 17, ScaleMode.Inches, 96, false, "Tabloid (11 X 17 inches)"),
                    new PrintSize(12, 18, ScaleMode.Inches, 96, false, "Tabloid Oversize (12 X 18 inches)"),
                    new PrintSize(6, 12, ScaleMode.Inches, 96, false, "6 X 12 (Panorama 2:1)"),
                    new PrintSize(6, 18, ScaleMode.Inches, 96, false, "6 X 18 (Panorama 3:1)"),
                    new PrintSize(6, 24, ScaleMode.Inches, 96, false, "6 X 24 (Panorama 4:1)"),
                });
        }

        public static ArrayList deviceDependantSizes()
        {
            return new ArrayList();
        }

        /// <summary>
        /// Custom sizes are kept under one preference key, each as "width;height;unit;resolution"
        /// (invariant culture) mapped to its userDefined flag ("1" or "0") and label.
        /// </summary>
        public static ArrayList userDefinedSizes()
        {
            ArrayList sizes = new ArrayList();
            Dictionary<string, string> saved = PersistentStore.GetStringMap(CustomSizesKey);
            if (saved != null)
            {
                foreach (KeyValuePair<string, string> entry in saved)
                {
                    string[] parts = entry.Key.Split(';');
                    PrintSize size = new PrintSize(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture),
                                                   (ScaleMode) int.Parse(parts[2]), int.Parse(parts[3]), true, entry.Value.Substring(1));
                    size.userDefined = entry.Value.StartsWith("1");
                    sizes.Add(size);
                }
            }
            return sizes;
        }

        public static ArrayList GetAllSizes()
        {
            ArrayList sizes = standardSizes();
            sizes.AddRange(deviceDependantSizes());
            sizes.AddRange(userDefinedSizes());
            PrintSize customSizeCommand = new PrintSize(0, 0, ScaleMode.Pixels, 96, false, null);
            customSizeCommand.IsCustomSize = true;
            sizes.Add(customSizeCommand);
            return sizes;
        }

        public const string CustomSizesKey = "collage_creator_pelvevio_custom_sizes";

        public static void SaveCustomSize(PrintSize size, bool userDefined)
        {
            Dictionary<string, string> saved = PersistentStore.GetStringMap(CustomSizesKey) ?? new Dictionary<string, string>();
            string key = string.Format(CultureInfo.InvariantCulture, "{0};{1};{2};{3}", size.widthD, size.heightD, (int) size.unit, size.Resolution);
            saved[key] = (userDefined ? "1" : "0") + size.initialDisplayInfo;
            PersistentStore.SetStringMap(CustomSizesKey, saved);
        }

        /// <summary>
        /// The limits of this edition: the longest side in pixels and the highest resolution in
        /// pixels per inch that a custom size may have.
        /// </summary>
        public static int GetMaxCanvasLength()
        {
            return 20000;
        }

        public static int GetMaxResolution()
        {
            return 1200;
        }

        /// <summary>
        /// A new collage starts as a landscape US Letter page at 96 pixels per inch.
        /// </summary>
        public static int GetMaxCanvasWidth()
        {
            return 1056;
        }

        public static int GetMaxCanvasHeight()
        {
            return 816;
        }
    }
}
