using System.Collections;
using Path = System.IO.Path;

namespace BrineRex.Classes.Model
{
    /// <summary>
    /// One collage output size, stored in its own unit and converted to pixels on demand at the
    /// stored resolution (dots per inch).
    /// </summary>
    internal class CollageSize
    {
        private double widthD;
        private double heightD;

        private TCUnit unit;
        public int resolution;

        //if p2800x2800 != p2800x2800 then they have to flip orientation
        public bool orientationMatters;

        private string initialDisplayInfo;

        private bool userDefined;

        private bool customSizeCommand;

        /// <summary>
        /// 8.5 x 11 inches at 96 gives 816 x 1056.
        /// </summary>
        public int pixelWidth
        {
            get { return valueToPixels(widthD, unit, resolution); }
        }

        public int pixelHeight
        {
            get { return valueToPixels(heightD, unit, resolution); }
        }


        /// <summary>
        /// A label, when present, replaces the dimensions unless userDefined is set, in which case
        /// both are shown.
        /// </summary>
        public string displayName
        {
            get
            {
                if (customSizeCommand)
                {
                    return "Set Custom Size";
                }
                else
                {
                    string mainPart = null;
                    if (unit == TCUnit.TCUnitPixels)
                    {
                        mainPart = string.Format("{0} X {1} {2}", pixelWidth, pixelHeight, unitName(unit));
                    }
                    else
                    {
                        mainPart = string.Format("{0} X {1} {2}", formatToTwoDecimalPlaces(widthD),
                                                 formatToTwoDecimalPlaces(heightD), unitName(unit));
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


        public CollageSize(double w, double h, TCUnit un, int res, bool om, string iniDispInfo)
        {
            widthD = w;
            heightD = h;
            unit = un;
            resolution = res;
            orientationMatters = om;
            initialDisplayInfo = iniDispInfo;
            customSizeCommand = false;
        }

        /// <summary>
        /// The cast truncates toward zero. 210 mm at 96 gives 210 * 0.0393700787 * 96 = 793.70,
        /// which becomes 793. An unknown unit gives -1.
        /// </summary>
        public static int valueToPixels(double input, TCUnit un, int res)
        {
            switch (un)
            {
                case TCUnit.TCUnitInches:
                    // 4 inches at 96 gives 384.
                    return (int) (input*res);
                case TCUnit.TCUnitCms:
                    // 0.393700787 inches per centimetre.
                    return (int) (input*0.393700787*res);
                case TCUnit.TCUnitMms:
                    return (int) (input*0.0393700787*res);
                case TCUnit.TCUnitPixels:
                    return (int) (input);
                default:
                    return -1;
            }
        }

        /// <summary>
        /// This is the inverse of valueToPixels. For the physical units res is a divisor; pixels
        /// ignore it. An unknown unit gives -1.
        /// </summary>
        public static double pixelsToValue(int input, TCUnit un, int res)
        {
            switch (un)
            {
                case TCUnit.TCUnitInches:
                    return ((double) input/(double) res);
                case TCUnit.TCUnitCms:
                    return input/(0.393700787*res);
                case TCUnit.TCUnitMms:
                    return input/(0.0393700787*res);
                case TCUnit.TCUnitPixels:
                    return input;
                default:
                    return -1;
            }
        }

        public static string unitName(TCUnit un)
        {
            switch (un)
            {
                case TCUnit.TCUnitInches:
                    return "inches";
                case TCUnit.TCUnitCms:
                    return "cm";
                case TCUnit.TCUnitMms:
                    return "mm";
                case TCUnit.TCUnitPixels:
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
            return (string.Format("{0:N2}%", num));
        }

        public static ArrayList standardSizes()
        {
            // Every built-in size uses 96 per inch, so an A4 page (210 x 297 mm) renders at 793 x
            // 1122 pixels.
            return new ArrayList(new[]
                {
                    new CollageSize(2, 3, TCUnit.TCUnitInches, 96, false, "2 X 3 Wallet (Small)"),
                    new CollageSize(2.5, 3.5, TCUnit.TCUnitInches, 96, false, "2.5 X 3.5 Wallet"),
                    new CollageSize(3, 5, TCUnit.TCUnitInches, 96, false, "3 X 5"),
                    new CollageSize(4, 6, TCUnit.TCUnitInches, 96, false, "4 X 6 Postcard"),
                    new CollageSize(6, 6, TCUnit.TCUnitInches, 96, false, "6 X 6 Square"),
                    new CollageSize(5, 7, TCUnit.TCUnitInches, 96, false, "5 X 7"),
                    new CollageSize(6, 8, TCUnit.TCUnitInches, 96, false, "6 X 8"),
                    new CollageSize(8, 10, TCUnit.TCUnitInches, 96, false, "8 X 10"),
                    new CollageSize(8, 12, TCUnit.TCUnitInches, 96, false, "8 X 12"),
                    new CollageSize(12, 12, TCUnit.TCUnitInches, 96, false, "12 X 12 Square"),
                    new CollageSize(11, 14, TCUnit.TCUnitInches, 96, false, "11 X 14"),
                    new CollageSize(12, 16, TCUnit.TCUnitInches, 96, false, "12 X 16"),
                    new CollageSize(16, 20, TCUnit.TCUnitInches, 96, false, "16 X 20"),
                    new CollageSize(18, 24, TCUnit.TCUnitInches, 96, false, "18 X 24"),
                    new CollageSize(20, 30, TCUnit.TCUnitInches, 96, false, "20 X 30 Poster"),
                    new CollageSize(2553, 945, TCUnit.TCUnitPixels, 96, true, "Facebook Cover Photo"),
                    new CollageSize(3000, 1000, TCUnit.TCUnitPixels, 96, true, "Twitter Header Photo"),
                    new CollageSize(2048, 2048, TCUnit.TCUnitPixels, 96, false, "Instagram"),
                    new CollageSize(8.5, 11, TCUnit.TCUnitInches, 96, false, "US Letter (8.5 X 11 inches)"),
                    new CollageSize(8.5, 14, TCUnit.TCUnitInches, 96, false, "US Legal (8.5 X 14 inches)"),
                    new CollageSize(105, 148, TCUnit.TCUnitMms, 96, false, "A6"),
                    new CollageSize(148, 210, TCUnit.TCUnitMms, 96, false, "A5"),
                    new CollageSize(210, 297, TCUnit.TCUnitMms, 96, false, "A4"),
                    new CollageSize(297, 420, TCUnit.TCUnitMms, 96, false, "A3"),
                    new CollageSize(11, 17, TCUnit.TCUnitInches, 96, false, "Tabloid (11 X 17 inches)"),
                    new CollageSize(12, 18, TCUnit.TCUnitInches, 96, false, "Tabloid Oversize (12 X 18 inches)"),
                    new CollageSize(6, 12, TCUnit.TCUnitInches, 96, false, "6 X 12 (Panorama 2:1)"),
                    new CollageSize(6, 18, TCUnit.TCUnitInches, 96, false, "6 X 18 (Panorama 3:1)"),
                    new CollageSize(6, 24, TCUnit.TCUnitInches, 96, false, "6 X 24 (Panorama 4:1)"),
                });
        }

        public static ArrayList deviceDependantSizes()
        {
            return new ArrayList();
        }

        public static ArrayList userDefinedSizes()
        {
            return new ArrayList();
        }

        public static ArrayList allSizes()
        {
            return standardSizes();
        }
    }
}
