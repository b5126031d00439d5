/*
 * Collects the shared string and number constants and small enums the program works with: short
 * keys for saved dictionaries, identifiers for layout kinds, alignment names, file type labels,
 * size and resolution limits, border style numbers, and shape, join and unit choices. TextPosition
 * writes and reads its fields under the TEXT_ keys and maps alignment through the TEXT_ALIGNMENT_
 * strings. Because the key strings end up inside saved dictionaries, changing one means the
 * reading code no longer finds values written with the old key, and the field silently keeps its
 * default.
 */
namespace BrineRex.Classes
{
    internal static class MyConstants
    {
        public const string HAS_SUBSCRIBED_TO_NL_KEY = "hasSubscribedToNl";

        public const string MARKER_1 = "YOUR_MARKER_1_HEX";

        public const string ZALVOLIO_WINDOWS_APPCASTURL = "http://www.collage-maker.example/windowsappcast.xml";

        public const string ONLINE_STORE_LINK = "http://sites.fastspring.com/zalvolio/product/BuyBrineRex?source=tcwindowsapp&utm_source=winapp&utm_medium=tc5winapp&utm_campaign=tc5winapp_purchasenow";
        public const string QUICK_START_LINK = "http://www.collage-maker.example/WindowsVideoQuickStart.html?utm_source=winapp&utm_medium=tc5winapp&utm_campaign=tc5winapp_quickstart";
        public const string TUTORIALS_LINK = "http://www.collage-maker.example/WindowsVideos.html?utm_source=winapp&utm_medium=tc5winapp&utm_campaign=tc5winapp_tutorials";
        public const string SUPPORT_LINK = "http://www.collage-maker.example/Support.html?utm_source=winapp&utm_medium=tc5winapp&utm_campaign=tc5winapp_support";

        /// <summary>
        /// Held as a byte, so it must stay within 0 to 255.
        /// </summary>
        public const byte CURRENT_VERSION = 5;
        public const int TRIAL_DAYS = 7;

        public const byte APP_OS = 1;

        public const string OS_VERSION_KEY = "os_version_key";

        public const string MAGIC_HEX_STRING = "YOUR_MAGIC_HEX_STRING";



        public const string VERSION_FIRST_TIME_SETUP_DONE_KEY_3_0 = "collage_creator_first_time_setup_v3_0";
        public const string VERSION_FIRST_TIME_SETUP_DONE_KEY_4_0 = "com.zalvolio.mac.firstsetupv4_0";

        public const int MAX_DIMENSION_DRAWING_IMAGE = 256;
        public const int MAX_DIMENSION_DRAWING_BACKGROUND_IMAGE = 640;
        public const int MAX_COLLAGE_SAMPLE_DIMENSION = 480;
        public const int MAX_DIMENSION_FACEBOOK_IMAGE = 960;

        /// <summary>
        /// The allowed resolution range is 72 to 600, and the default of 96 lies inside it.
        /// </summary>
        public const int MIN_RESOLUTION = 72;
        public const int MAX_RESOLUTION = 600;
        public const int DEFAULT_RESOLUTION = 96;

        /// <summary>
        /// Layout kinds are identified by these lowercase strings, so comparisons against them must
        /// use the exact spelling.
        /// </summary>
        public const string PILE_COLLAGE = "pile";
        public const string GRID_COLLAGE = "grid";
        public const string MOSAIC_COLLAGE = "mosaic";
        public const string CENTER_FRAME_COLLAGE = "centerframe";
        public const string ZIG_MOSAIC_COLLAGE = "zigmosaic";
        public const string HEXAGON_COLLAGE = "hexagon";

        /// <summary>
        /// These are the saved values for text alignment. TextPosition writes one of them and
        /// matches them case-sensitively when reading, so an alignment outside the three is written
        /// as left.
        /// </summary>
        public const string TEXT_ALIGNMENT_LEFT = "left";
        public const string TEXT_ALIGNMENT_CENTER = "center";
        public const string TEXT_ALIGNMENT_RIGHT = "right";

        /// <summary>
        /// Each label shows the file extension in parentheses after the format name.
        /// </summary>
        public const string JPEG_TYPE = "JPEG (.jpg)";
        public const string PNG_TYPE = "PNG (.png)";
        public const string TIFF_TYPE = "TIFF (.tiff)";
        
        public const string COLLAGE_CREATOR_ARCHIVE_TYPE = "Collage Design (.zalvolio)";
        /// <summary>
        /// The bare extension, without a leading dot, beside the parenthesized label above.
        /// </summary>
        public const string COLLAGE_CREATOR_ARCHIVE_TYPE_EXT = "zalvolio";
        public const string COLLAGE_CREATOR_DIR_NAME = "ZalvoLio";

        /// <summary>
        /// Custom dimensions are bounded to 100 through 9000 inclusive of both named ends.
        /// </summary>
        public const int MIN_CUSTOM_PIC_DIM = 100;
        public const int MAX_CUSTOM_PIC_DIM = 9000;

        /// <summary>
        /// Border styles are numbered 0 through 3, so code that stores or compares a style works
        /// with these integers rather than an enum.
        /// </summary>
        public const int BORDER_STYLE_PLAIN = 0;
        public const int BORDER_STYLE_INSTANT_PHOTO = 1;
        public const int BORDER_STYLE_POSTAGE_STAMP = 2;
        public const int BORDER_STYLE_INSTANT_PHOTO_POSTAGE_STAMP = 3;
        
        public const string PREFERENCES_SAVED_SUCCESS_ALERT_SUPPRESS_KEY = "com.zalvolio.mac.savedsuccessalertsuppress";
        public const string PREFERENCES_CUSTOM_SIZE_KEY = "collage_creator_pelvevio_custom_sizes";
        
        /// <summary>
        /// Keys are kept to a few characters, and each one must differ from every other key written
        /// into the same dictionary.
        /// </summary>
        public const string COLLAGE_TYPE_KEY = "cs";
        public const string IMAGES_LIST_KEY = "is";
        public const string PICTURE_POSITIONS_KEY = "pp";
        public const string HEIGHT_KEY = "h";
        public const string WIDTH_KEY = "w";
        public const string RESOLUTION_KEY = "resk";
        public const string IS_BACKGROUND_IMAGE_KEY = "ibi";
        public const string IS_BACKGROUND_IMAGE_PATTERN_KEY = "ibip";
        public const string BACKGROUND_IMAGE_PATTERN_NUMBER_OF_ROWS_KEY = "bipnor";
        public const string IS_BACKGROUND_TRANSPARENT_KEY = "ibt";
        public const string BACKGROUND_IMAGE_PATH_KEY = "bip";
        public const string BACKGROUND_COLOR_KEY = "bc";
        public const string SPACING_KEY = "sp";
        public const string CORNER_RADIUS_KEY = "cr";
        public const string IS_DRAW_SHADOW_KEY = "ids";
        public const string SHADOW_X_KEY = "sx";
        public const string SHADOW_Y_KEY = "sy";
        public const string SHADOW_BLUR_KEY = "sbl";
        public const string TEXT_POSITIONS_KEY = "tp";
        public const string BORDER_STYLE_KEY = "bs";


        /// <summary>
        /// TextPosition uses these keys for its serialized fields. Where two names look alike, such
        /// as tfs for font size, tfsty for font style and tfstr for font stretch, the strings still
        /// differ, which Dictionary.Add requires.
        /// </summary>
        public const string TEXT_CONTENT_KEY = "tcon";
        public const string TEXT_CENTER_KEY = "tcen";
        public const string TEXT_ROTATION_KEY = "tr";
        public const string TEXT_FONT_KEY = "tf";
        public const string TEXT_FONT_SIZE_KEY = "tfs";
        public const string TEXT_FONT_NAME_KEY = "tfn";
        public const string TEXT_FONT_FAMILY_KEY = "tff";
        public const string TEXT_FONT_STYLE_KEY = "tfsty";
        public const string TEXT_FONT_WEIGHT_KEY = "tfwe";
        public const string TEXT_FONT_STRETCH_KEY = "tfstr";

        public const string TEXT_OPACITY_KEY = "to";
        public const string TEXT_COLOR_KEY = "tco";
        public const string TEXT_ALIGNMENT_KEY = "tal";
        public const string TEXT_IS_DRAW_SHADOWS_KEY = "tids";
        public const string TEXT_SHADOW_X_KEY = "tsx";
        public const string TEXT_SHADOW_Y_KEY = "tsy";
        public const string TEXT_SHADOW_BLUR_KEY = "tsb";
        public const string TEXT_UNDERLINE_KEY = "tu";
        public const string TEXT_UNDERLINE_COLOR_KEY = "tuc";
        public const string TEXT_STRIKETHROUGH_KEY = "tstr";
        public const string TEXT_STRIKETHROUGH_COLOR_KEY = "tstrc";
        public const string TEXT_BACKGROUND_COLOR_KEY = "tbaco";
        public const string TEXT_BACKGROUND_OPACITY_KEY = "tbaop";

        public const string GRID_ROW_COUNT_KEY = "grc";
        public const string GRID_COLUMN_COUNT_KEY = "gcc";

        public const string CENTERFRAME_IS_SYMMETRIC_KEY = "cisym";

        public const string PILE_BORDER_COLOR_KEY = "pibc";
        public const string PILE_POSITION_CENTER_KEY = "pipc";
        public const string PILE_POSITION_ROTATION_KEY = "pipr";
        public const string PILE_POSITION_SCALE_KEY = "pips";

        public const string HEXAGON_ROW_COUNT_KEY = "hxrc";
        public const string HEXAGON_COLUMN_COUNT_KEY = "hxcc";
        public const string HEXAGON_POSITION_ROW_INDEX_KEY = "hxrin";
        public const string HEXAGON_POSITION_COL_INDEX_KEY = "hxcin";

        public const string MOSAIC_POSITION_RECT_KEY = "mopr";
        public const string CENTERFRAME_IS_POSITION_CENTER_KEY = "cisposcen";
        public const string POLYGON_VERTICES_KEY = "pvs";

        public const string PICTURE_POSITION_PATH_KEY = "pppath";
        public const string PICTURE_POSITION_PAN_ZOOM_RECT_KEY = "panz";

        public const string PICTURE_FRAME_LIST_KEY = "pfrl";


        /// <summary>
        /// Keys for the small nested dictionaries that describe a colour, a point or a rectangle.
        /// </summary>
        public const string RED_KEY = "r";
        public const string GREEN_KEY = "g";
        public const string BLUE_KEY = "b";
        public const string ALPHA_KEY = "a";
        public const string POINT_X_KEY = "pox";
        public const string POINT_Y_KEY = "poy";
        public const string RECT_ORIGIN_X_KEY = "rox";
        public const string RECT_ORIGIN_Y_KEY = "roy";
        public const string RECT_WIDTH_KEY = "rwi";
        public const string RECT_HEIGHT_KEY = "rhe";

        public const string PAN_ZOOM_CX_KEY = "panzcx";
        public const string PAN_ZOOM_CY_KEY = "panzcy";
        public const string PAN_ZOOM_L_KEY = "panzl";

        public const string COLLAGE_CREATOR_VERSION_KEY = "version";
        public const string DESCRIPTION_KEY = "description";




    }

    
    /// <summary>
    /// Every member has an explicit value, so reordering members keeps their numbers.
    /// TCShapeNoShape is -1, outside the 0 to 8 range of the other members.
    /// </summary>
    internal enum TCShape
    {
        TCShapeNoShape = -1,
        TCShapeCircle = 0,
        TCShapeSquare = 1,
        TCShapeSquarePointedTop = 2,
        TCShapeHexagon = 3,
        TCShapeHexagonPointedTop = 4,
        TCShapeHeart = 5,
        TCShapeOctagon = 6,
        TCShapeTrianglePointedTop = 7,
        TCShapeTrianglePointedBottom = 8
    };
}

namespace BrineRex.Classes.Model
{
    /// <summary>
    /// With no explicit values, members are numbered by declaration order from 0, so inserting or
    /// reordering members changes their numbers.
    /// </summary>
    internal enum TCJoin
    {
        TCLeftRightJoin,
        TCUpDownJoin
    };

    /// <summary>
    /// Numbered 0 to 3 in declaration order, so the same care applies as for TCJoin when members
    /// are added or moved.
    /// </summary>
    internal enum TCUnit
    {
        TCUnitInches,
        TCUnitCms,
        TCUnitMms,
        TCUnitPixels
    };
}
