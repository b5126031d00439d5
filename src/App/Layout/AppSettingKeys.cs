/*
 * Holds the program's fixed values as compile-time constants in one static class. These include
 * setting key strings, web address strings, layout and alignment names, export format labels, size
 * and duration numbers, and short keys for design properties. Nothing here runs or holds state.
 * Because every member is a const, each use is replaced by its literal value when the using code
 * is compiled, so a changed value only takes effect once that code is rebuilt. Warning CS1591
 * about missing XML documentation is turned off here and restored after the class.
 */
#pragma warning disable 1591

namespace App.Layout
{
    /// <summary>
    /// Each member is declared public, but the internal class keeps them visible only inside this
    /// assembly. Being static, the class cannot be instantiated and serves only as a holder of
    /// constants.
    /// </summary>
    internal static class AppSettingKeys
    {
        
        /// <summary>
        /// Some setting keys end in a long hyphenated suffix and others are short plain words. Each
        /// string is used exactly as written, so editing any character yields a different key.
        /// </summary>
        public const string DontShowGettingStartedKey = "dontShowGettingStarted-BE5B4BC1-3742-4FA9-B9FD-49658C41B885";
        
        /// <summary>
        /// Unlike the two keys that follow it, this one has no long suffix.
        /// </summary>
        public const string HasSubscribedToNewsletterKey = "hasSubscribedToNl";
        
        public const string DontShowSubscribeToNewsletterKey = "dontShowSubscribeToNl-B8827970-D08B-4D4E-991A-E79535735FF2";
        
        public const string SubscribeToNewsletterCountKey = "subscribeToNlCount-030AFA85-2D01-4182-B8D4-11CC4E213650";
        
        public const string OpaqueHexValue = "YOUR_HEX_VALUE_HERE";
        
        /// <summary>
        /// The address constants are complete strings, including the query string and, for the
        /// upgrade address, a trailing fragment. Nothing here encodes or joins them.
        /// </summary>
        public const string AppCastUrl = "https://www.zalvolio.example/windows-appcast-7.xml";
        
        public const string BuyPageUrl = "https://www.zalvolio.example/buy-windows.html?utm_source=tc7winapp";
        
        public const string QuickStartGuideUrl = "https://www.zalvolio.example/windows-quick-start-guide.html?utm_source=tc7winapp";
        
        public const string TutorialsPageUrl = "https://www.zalvolio.example/tutorials.html?utm_source=tc7winapp";
        
        public const string SupportPageUrl = "https://www.zalvolio.example/support.html?utm_source=tc7winapp";
        
        public const string UpgradePageUrl = "https://www.zalvolio.example/upgrade.html?utm_source=tc7winapp#edition";
        
        public const string ComparePagesUrl = "https://www.zalvolio.example/compare-editions.html?utm_source=tc7winapp";
        
        public const string CreditsTextUrl = "https://www.zalvolio.example/credits-windows.txt";
        
        public const string TwitterPageUrl = "https://www.zalvolio.example/twitter-page";
        
        public const string FacebookPageUrl = "https://www.zalvolio.example/facebook-page";
        
        /// <summary>
        /// Equals 9, one more than ByteChoiceKind's highest member and the same as that enum's
        /// member count (0 through 8).
        /// </summary>
        public const byte ByteOptionNine = 9;
        
        public const int IntOptionThirty = 30;
        
        public const byte ByteOptionOne = 1;
        
        public const string OsVersionKey = "os_version_key";
        
        public const string HexKeyValue = "YOUR_KEY_HERE";
        
        public const string FirstTimeSetupKey = "collage_creator_first_time_setup_v3_0";
        
        public const string FirstSetupPreferenceKey = "com.zalvolio.mac.firstsetupv4_0";
        
        /// <summary>
        /// These long size constants are unsorted plain numbers with no unit stated here.
        /// </summary>
        public const long SizeLong256 = 256;
        
        public const long SizeLong640 = 640;
        
        public const long SizeLong480 = 480;
        
        public const long SizeLong960 = 960;
        
        public const long SizeLong36 = 36;
        
        public const long SizeLong1200 = 1200;
        
        public const long SizeLong96 = 96;
        
        public const long SizeLong150 = 150;
        
        public const long SizeLong300 = 300;
        
        public const long SizeLong600 = 600;
        
        /// <summary>
        /// Digits stored as text compare as strings, not integers. Declaration order (Zero, Four,
        /// One, …) has no effect on their values.
        /// </summary>
        public const string StringChoiceZero = "0";
        
        public const string StringChoiceFour = "4";
        
        public const string StringChoiceOne = "1";
        
        public const string StringChoiceTwo = "2";
        
        public const string StringChoiceThree = "3";
        
        /// <summary>
        /// StringChoiceOneAlt repeats "1" and StringChoiceZeroAlt repeats "0", so string equality
        /// treats each pair as the same value.
        /// </summary>
        public const string StringChoiceOneAlt = "1";
        
        public const string StringChoiceZeroAlt = "0";
        
        /// <summary>
        /// Read as seconds, the durations match their names: 600 = 10 × 60, 1800 = 30 × 60, 259200
        /// = 3 × 86400 and 432000 = 5 × 86400, where 86400 is seconds per day.
        /// </summary>
        public const int DurationTenMinutes = 600;
        
        public const int DurationFiveDays = 432000;
        
        /// <summary>
        /// Same value, 432000, as DurationFiveDays, so the two compare equal.
        /// </summary>
        public const int DurationFiveDaysAlt = 432000;
        
        public const int DurationThirtyMinutes = 1800;
        
        public const int DurationThreeDays = 259200;
        
        public const string OpaqueIdA = "YOUR_APP_ID_HERE";
        
        public const string OpaqueIdB = "YOUR_APP_SECRET_HERE";
        
        /// <summary>
        /// Layout names are lowercase with no spaces. Default .NET string equality is case
        /// sensitive, so "Grid" would not equal GridLayoutName.
        /// </summary>
        public const string CirclePileLayoutName = "circlepile";
        
        public const string PileLayoutName = "pile";
        
        public const string GridLayoutName = "grid";
        
        public const string MosaicLayoutName = "mosaic";
        
        public const string CenterFrameLayoutName = "centerframe";
        
        public const string ZigMosaicLayoutName = "zigmosaic";
        
        public const string HexagonLayoutName = "hexagon";
        
        public const string GalleryLayoutName = "gallery";
        
        /// <summary>
        /// Four lowercase alignment words: left, center, right and justified.
        /// </summary>
        public const string LeftAlignValue = "left";
        
        public const string CenterAlignValue = "center";
        
        public const string RightAlignValue = "right";
        
        public const string JustifiedAlignValue = "justified";
        
        /// <summary>
        /// Each label is display text with the file extension in parentheses. DesignFileTypeName
        /// below repeats the design extension without the dot.
        /// </summary>
        public const string JpegFormatLabel = "JPEG (.jpg)";
        
        public const string PngFormatLabel = "PNG (.png)";
        
        public const string TiffFormatLabel = "TIFF (.tiff)";
        
        public const string DesignFormatLabel = "Collage Design (.zalvolio)";
        
        public const string DesignFileTypeName = "zalvolio";
        
        public const string DisplayTitleText = "ZalvoLio";
        
        /// <summary>
        /// Here 24000 is exactly twice 12000.
        /// </summary>
        public const long SizeSixtyFour = 64;
        
        public const long SizeTwelveThousand = 12000;
        
        public const long SizeTwentyFourThousand = 24000;
        
        /// <summary>
        /// Evaluated at compile time in int arithmetic: 1024 × 1024 = 1,048,576, and × 100 =
        /// 104,857,600. That fits in an int, so nothing overflows before the widening to long.
        /// </summary>
        public const long SizeHundredMegabytes = 1024 * 1024 * 100;
        
        /// <summary>
        /// Dot-separated key, unlike the short abbreviated keys that start at CanvasSizeKey.
        /// </summary>
        public const string SavedSuccessAlertSuppressKey = "com.zalvolio.mac.savedsuccessalertsuppress";
        
        public const string CustomSizesKey = "collage_creator_pelvevio_custom_sizes";
        
        /// <summary>
        /// From here on the keys are short lowercase abbreviations. No two in this run share a
        /// value, so they can sit together in one map without collisions. A new key must be checked
        /// against all of them.
        /// </summary>
        public const string CanvasSizeKey = "cs";
        
        public const string ImageScaleKey = "is";
        
        public const string PagePaddingKey = "pp";
        
        public const string HeightKey = "h";
        
        public const string WidthKey = "w";
        
        public const string ResolutionKey = "resk";
        
        public const string ImageBorderIdKey = "ibi";
        
        public const string ImageBorderPaddingKey = "ibip";
        
        public const string BorderImageNormalKey = "bipnor";
        
        public const string ImageBorderThicknessKey = "ibt";
        
        public const string BorderImagePaddingKey = "bip";
        
        public const string BorderImageZoomKey = "bipz";
        
        public const string BorderColorKey = "bc";
        
        public const string PhotoBorderColorKey = "pibc";
        
        public const string SpacingKey = "sp";
        
        public const string StrokeWidthKey = "strokew";
        
        public const string CornerRadiusKey = "cr";
        
        public const string ItemIdsKey = "ids";
        
        public const string ShiftXKey = "sx";
        
        public const string ShiftYKey = "sy";
        
        public const string ShadowBlurKey = "sbl";
        
        public const string TextPaddingKey = "tp";
        
        public const string BorderStyleKey = "bs";
        
        public const string ImageScaleFactorKey = "iscale";
        
        /// <summary>
        /// Most text-property keys start with t and many differ by one or two letters (tf, tfs,
        /// tfsa, tfstr). Reusing an existing string would make two properties share one key.
        /// </summary>
        public const string TextContentKey = "tcon";
        
        public const string TextWidthKey = "twidth";
        
        public const string TextCenterKey = "tcen";
        
        public const string TextRotationKey = "tr";
        
        public const string TextFontKey = "tf";
        
        public const string TextFontFactorKey = "tfact";
        
        public const string TextFontSizeKey = "tfs";
        
        public const string TextFontSizeAdjustKey = "tfsa";
        
        public const string TextFontNameKey = "tfn";
        
        public const string TextFontFamilyKey = "tff";
        
        public const string TextFontStyleKey = "tfsty";
        
        public const string TextFontWeightKey = "tfwe";
        
        public const string TextFontStretchKey = "tfstr";
        
        public const string TextOpacityKey = "to";
        
        public const string TextColorKey = "tco";
        
        public const string TextAlignmentKey = "tal";
        
        public const string TextIdsKey = "tids";
        
        public const string TextShiftXKey = "tsx";
        
        public const string TextShiftYKey = "tsy";
        
        public const string TextShadowBlurKey = "tsb";
        
        public const string TextUnderlineKey = "tu";
        
        public const string TextUnderlineColorKey = "tuc";
        
        public const string TextStrokeKey = "tstr";
        
        public const string TextStrokeColorKey = "tstrc";
        
        public const string TextBackgroundColorKey = "tbaco";
        
        public const string TextBackgroundOpacityKey = "tbaop";
        
        public const string TextStrokeFillKey = "tstfill";
        
        public const string TextStrokeTintKey = "tstcolor";
        
        public const string TextStrokeWidthKey = "tstwid";
        
        public const string GridRowCountKey = "grc";
        
        public const string GridColumnCountKey = "gcc";
        
        public const string GalleryAutoFillKey = "gadup";
        
        public const string CircleSymmetryKey = "cisym";
        
        public const string PicturePileCountKey = "pipc";
        
        public const string PicturePileRotationKey = "pipr";
        
        public const string PicturePileScaleKey = "pips";
        
        public const string PicturePileSwapToHeightKey = "pipswtoh";
        
        public const string PhotoShapeKey = "ppshap";
        
        public const string GalleryPositionSwapKey = "galposwtoh";
        
        public const string HexRowCountKey = "hxrc";
        
        public const string HexColumnCountKey = "hxcc";
        
        public const string HexExtraShapeKey = "hxexsh";
        
        public const string HexRingInnerKey = "hxrin";
        
        public const string HexCircleInnerKey = "hxcin";
        
        public const string GalleryHasColorKey = "gahascol";
        
        public const string GalleryAlignKey = "galalig";
        
        public const string GalleryImageCenterInlineKey = "galimgcinli";
        
        public const string MosaicOpacityKey = "mopr";
        
        public const string CirclePositionCenterKey = "cisposcen";
        
        public const string PhotoVerticalSpacingKey = "pvs";
        
        public const string PhotoPathKey = "pppath";
        
        /// <summary>
        /// "panz" is also the start of panzcx, panzcy and panzl. Exact string comparison keeps them
        /// apart, but prefix matching would not.
        /// </summary>
        public const string PanZoomKey = "panz";
        
        public const string PhotoFrameLeftKey = "pfrl";
        
        public const string PhotoPaintToFillKey = "ppptofill";
        
        public const string PhotoHidePickerKey = "ppphidepicker";
        
        /// <summary>
        /// The colour channel keys r, g, b and a are, with h and w, the only one-letter keys.
        /// </summary>
        public const string RedKey = "r";
        
        public const string GreenKey = "g";
        
        public const string BlueKey = "b";
        
        public const string AlphaKey = "a";
        
        public const string PhotoOffsetXKey = "pox";
        
        public const string PhotoOffsetYKey = "poy";
        
        public const string RotationOriginXKey = "rox";
        
        public const string RotationOriginYKey = "roy";
        
        public const string RotationWidthKey = "rwi";
        
        public const string RotationHeightKey = "rhe";
        
        public const string PanZoomCenterXKey = "panzcx";
        
        public const string PanZoomCenterYKey = "panzcy";
        
        public const string PanZoomLevelKey = "panzl";
        
        public const string VersionKey = "version";
        
        public const string DescriptionKey = "description";
        
        /// <summary>
        /// psipkv is psipk plus one letter, another pair that only exact matching separates.
        /// </summary>
        public const string PsiPreferenceKey = "psipk";
        
        public const string PsiPreferenceValueKey = "psipkv";
        
        public const string SelectedTextPositionKey = "selectedtextpos";
        
        public const string SelectedImagePositionKey = "selectedimagepos";
        
        public const string LockPickKey = "lockpick";
        
        public const string LockTextKey = "locktxtk";
        
        /// <summary>
        /// The doubles hold 12, three zeros, 0.3 twice and 0.2 once. The A/B/C suffixes distinguish
        /// names only; equal values compare equal.
        /// </summary>
        public const double TwelveDouble = 12;
        
        public const double ZeroDoubleA = 0.0;
        
        public const double PointThreeA = 0.3;
        
        public const double ZeroDoubleB = 0.0;
        
        public const double PointThreeB = 0.3;
        
        public const double ZeroDoubleC = 0.0;
        
        public const double PointTwo = 0.2;
        
        /// <summary>
        /// The only key in the class written in upper snake case.
        /// </summary>
        public const string CropBackgroundPhotoKey = "TC_CROP_BACKGROUND_PHOTO_KEY";
    }
}
#pragma warning restore 1591
