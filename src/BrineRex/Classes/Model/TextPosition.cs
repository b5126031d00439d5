/*
 * Holds the settings of one piece of text and moves them between three forms: plain public fields,
 * a WPF FormattedText for drawing, and a flat key/value dictionary for saving. getJsonDictionary
 * writes each field under a key from MyConstants, and setMyPropertiesFrom reads the same keys
 * back. Font style, weight and stretch travel as invariant strings, while the centre point and the
 * colours travel as nested dictionaries built by UtilityFunctions. Reading only overwrites fields
 * whose key is present, so a default-constructed object supplies every missing value.
 * createNewTextPositionByCopyingMyProperties starts a new text that takes over the styling of an
 * existing one.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using Newtonsoft.Json.Linq;

namespace BrineRex.Classes.Model
{
    /// <summary>
    /// All state is in public mutable fields with no validation, so any caller can set values
    /// outside the ranges the constructor uses.
    /// </summary>
    class TextPosition
    { 
        /// <summary>
        /// The size is relative to a 2400-unit reference width, because getFormattedText scales it
        /// by w / 2400; at w = 2400 the text is drawn at exactly 128.
        /// </summary>
        public const double DEFAULT_FONT_SIZE = 128;

        public string content;
        public Point center;
        public double rotation;
        public string fontFamily;
        public System.Windows.FontStyle fontStyle;
        public System.Windows.FontWeight fontWeight;
        public System.Windows.FontStretch fontStretch;
        /// <summary>
        /// Stored unscaled; only getFormattedText turns it into the size actually drawn for a given
        /// width.
        /// </summary>
        public double ftSize;
        public double opacity;
        public System.Windows.Media.Color color;
        public System.Windows.TextAlignment alignment;
        public bool drawShadows;
        public double xShadowOffsetScale;
        public double yShadowOffsetScale;
        public double shadowRadiusBlurScale;
        public Color textBackgroundColor;
        public double textBackgroundOpacity;

        public TextPosition()
        {
            content = "<= Type your text in\nthe box on the left";
            center = new Point(0.5, 0.5);
            rotation = 0;
            opacity = 1;
            // Opaque black, written as ARGB with alpha first.
            color = Color.FromArgb(255, 0, 0, 0);
            fontFamily = "Verdana";
            fontStyle = System.Windows.FontStyles.Normal;
            fontWeight = System.Windows.FontWeights.Normal;
            fontStretch = System.Windows.FontStretches.Normal;
            ftSize = DEFAULT_FONT_SIZE;
            alignment = System.Windows.TextAlignment.Center;
            // The shadow offsets and blur are kept as scale factors and are only stored, copied
            // and serialized in this class; nothing here applies them to the drawn text.
            xShadowOffsetScale = 0.3;
            yShadowOffsetScale = -0.3;
            shadowRadiusBlurScale = 0.50;
            drawShadows = true;

            // Opaque white paired with an opacity of 0, so by default the background colour is set
            // but its separate opacity is zero.
            textBackgroundColor = Color.FromArgb(255, 255, 255, 255);
            textBackgroundOpacity = 0;
        }

        /// <summary>
        /// Builds the drawable text for a target width w by scaling ftSize by w / 2400. For
        /// example, the default 128 with w = 1200 gives 128 × 0.5 = 64. The brush uses color, and
        /// the stored opacity field is not applied here.
        /// </summary>
        public System.Windows.Media.FormattedText getFormattedText(double w)
        {
            // Uses InstalledUICulture with left-to-right flow, and gives Verdana as the fallback
            // family for characters the chosen font lacks. TextAlignment is set on the new object
            // through the initializer.
            return new FormattedText(content,
                                        System.Globalization.CultureInfo.InstalledUICulture,
                                        System.Windows.FlowDirection.LeftToRight,
                                        new Typeface(new System.Windows.Media.FontFamily(fontFamily),
                                                   fontStyle, fontWeight, fontStretch,
                                                   new System.Windows.Media.FontFamily("Verdana")),
                                                   ftSize * (w * 1.0 / 2400.0),
                                                   new System.Windows.Media.SolidColorBrush(color)
                    ) { TextAlignment = alignment };
        }

        /// <summary>
        /// Copies only styling: opacity, colour, font, alignment, shadow and background settings.
        /// content, center, rotation and ftSize are left at the constructor defaults, so the copy
        /// keeps the placeholder text, sits at (0.5, 0.5) and uses DEFAULT_FONT_SIZE.
        /// </summary>
        public TextPosition createNewTextPositionByCopyingMyProperties()
        {

            return new TextPosition()
            {
                opacity = this.opacity,
                color = this.color,
                fontFamily = this.fontFamily,
                fontStyle = this.fontStyle,
                fontWeight = this.fontWeight,
                fontStretch = this.fontStretch,
                alignment = this.alignment,

                xShadowOffsetScale = this.xShadowOffsetScale,
                yShadowOffsetScale = this.yShadowOffsetScale,
                shadowRadiusBlurScale = this.shadowRadiusBlurScale,
                drawShadows = this.drawShadows,

                textBackgroundColor = this.textBackgroundColor,
                textBackgroundOpacity = this.textBackgroundOpacity
            };

        }

        /// <summary>
        /// Serializes every field into a new dictionary keyed by MyConstants strings.
        /// Dictionary.Add throws on a repeated key, so each key constant used here must stay
        /// distinct.
        /// </summary>
        public Dictionary<object, object> getJsonDictionary()
        {
            Dictionary<object, object> dict = new Dictionary<object, object>()
            {
                 { MyConstants.TEXT_CONTENT_KEY, this.content},
                { MyConstants.TEXT_CENTER_KEY, UtilityFunctions.getJsonDictionaryForPoint(this.center) },
            { MyConstants.TEXT_ROTATION_KEY, this.rotation },
            { MyConstants.TEXT_FONT_SIZE_KEY, this.ftSize },
            { MyConstants.TEXT_FONT_FAMILY_KEY, this.fontFamily }
            };

            // The WPF type converters produce culture-independent names, which setMyPropertiesFrom
            // parses back with ConvertFromInvariantString on the matching converter.
            var fontStyleConverter = new System.Windows.FontStyleConverter();


            dict.Add(MyConstants.TEXT_FONT_STYLE_KEY, fontStyleConverter.ConvertToInvariantString(this.fontStyle));

            var fontWeightConverter = new System.Windows.FontWeightConverter();
            dict.Add(MyConstants.TEXT_FONT_WEIGHT_KEY, fontWeightConverter.ConvertToInvariantString(this.fontWeight));

            var fontStretchConverter = new System.Windows.FontStretchConverter();
            dict.Add(MyConstants.TEXT_FONT_STRETCH_KEY, fontStretchConverter.ConvertToInvariantString(this.fontStretch));

            dict.Add(MyConstants.TEXT_OPACITY_KEY, this.opacity);

            dict.Add(MyConstants.TEXT_COLOR_KEY, UtilityFunctions.getJsonDictionaryForColor(this.color));

            // Starts as left, so any alignment other than Left, Center or Right (Justify, for
            // instance) is saved as left.
            string txAlign = MyConstants.TEXT_ALIGNMENT_LEFT;
            if (this.alignment == TextAlignment.Left) txAlign = MyConstants.TEXT_ALIGNMENT_LEFT;
            else if (this.alignment == TextAlignment.Center) txAlign = MyConstants.TEXT_ALIGNMENT_CENTER;
            else if (this.alignment == TextAlignment.Right) txAlign = MyConstants.TEXT_ALIGNMENT_RIGHT;

            dict.Add(MyConstants.TEXT_ALIGNMENT_KEY, txAlign);

            dict.Add(MyConstants.TEXT_IS_DRAW_SHADOWS_KEY, drawShadows);
            dict.Add(MyConstants.TEXT_SHADOW_X_KEY, xShadowOffsetScale);
            dict.Add(MyConstants.TEXT_SHADOW_Y_KEY, yShadowOffsetScale);
            dict.Add(MyConstants.TEXT_SHADOW_BLUR_KEY, shadowRadiusBlurScale);

            dict.Add(MyConstants.TEXT_BACKGROUND_OPACITY_KEY, textBackgroundOpacity);
            dict.Add(MyConstants.TEXT_BACKGROUND_COLOR_KEY, UtilityFunctions.getJsonDictionaryForColor(textBackgroundColor));

            return dict;
        }

        /// <summary>
        /// Applies the values found in dict over the current fields, key by key. An absent key
        /// leaves the field unchanged, and the casts expect each value to be boxed as exactly the
        /// type named in the cast.
        /// </summary>
        public void setMyPropertiesFrom(Dictionary<object, object> dict)
        {
            if (dict.ContainsKey(MyConstants.TEXT_CONTENT_KEY))
            {
                content = (string)dict[MyConstants.TEXT_CONTENT_KEY];
            }

            if (dict.ContainsKey(MyConstants.TEXT_CENTER_KEY))
            {
                // The nested centre is expected as a Json.NET JObject, the shape a parsed JSON
                // document gives, and is converted to a dictionary before UtilityFunctions reads
                // the point out of it.
                center = UtilityFunctions.getPointFromJsonDictionary(((JObject)dict[MyConstants.TEXT_CENTER_KEY]).ToObject<Dictionary<object, object>>());
            }
            if (dict.ContainsKey(MyConstants.TEXT_ROTATION_KEY))
            {
                rotation = (double)dict[MyConstants.TEXT_ROTATION_KEY];
            }

            if (dict.ContainsKey(MyConstants.TEXT_FONT_FAMILY_KEY))
            {
                fontFamily = (string)dict[MyConstants.TEXT_FONT_FAMILY_KEY];
            }
            if (dict.ContainsKey(MyConstants.TEXT_FONT_STYLE_KEY))
            {
                var fontStyleConverter = new System.Windows.FontStyleConverter();
                fontStyle = (System.Windows.FontStyle)fontStyleConverter.ConvertFromInvariantString((string)dict[MyConstants.TEXT_FONT_STYLE_KEY]);
            }
            if (dict.ContainsKey(MyConstants.TEXT_FONT_WEIGHT_KEY))
            {
                var fontWeightConverter = new System.Windows.FontWeightConverter();
                fontWeight = (System.Windows.FontWeight)fontWeightConverter.ConvertFromInvariantString((string)dict[MyConstants.TEXT_FONT_WEIGHT_KEY]);
            }
            if (dict.ContainsKey(MyConstants.TEXT_FONT_STRETCH_KEY))
            {
                var fontStretchConverter = new System.Windows.FontStretchConverter();
                fontStretch = (System.Windows.FontStretch)fontStretchConverter.ConvertFromInvariantString((string)dict[MyConstants.TEXT_FONT_STRETCH_KEY]);
            }

            if (dict.ContainsKey(MyConstants.TEXT_FONT_SIZE_KEY))
            {
                ftSize = (double)dict[MyConstants.TEXT_FONT_SIZE_KEY];
            }
            if (dict.ContainsKey(MyConstants.TEXT_OPACITY_KEY))
            {
                opacity = (double)dict[MyConstants.TEXT_OPACITY_KEY];
            }
            if (dict.ContainsKey(MyConstants.TEXT_COLOR_KEY))
            {
                color = (UtilityFunctions.getColorFromJsonDictionary(((JObject)dict[MyConstants.TEXT_COLOR_KEY]).ToObject<Dictionary<object, object>>()));
            }

            if (dict.ContainsKey(MyConstants.TEXT_ALIGNMENT_KEY))
            {
                // The comparisons are ordinal and case-sensitive, so a string other than the three
                // constants leaves alignment at its previous value.
                string txAlign = (string)dict[MyConstants.TEXT_ALIGNMENT_KEY];
                if (txAlign.Equals(MyConstants.TEXT_ALIGNMENT_LEFT)) alignment = TextAlignment.Left;
                else if (txAlign.Equals(MyConstants.TEXT_ALIGNMENT_CENTER)) alignment = TextAlignment.Center;
                else if (txAlign.Equals(MyConstants.TEXT_ALIGNMENT_RIGHT)) alignment = TextAlignment.Right;
            }

            if (dict.ContainsKey(MyConstants.TEXT_IS_DRAW_SHADOWS_KEY))
            {
                drawShadows = (bool)dict[MyConstants.TEXT_IS_DRAW_SHADOWS_KEY];
            }
            if (dict.ContainsKey(MyConstants.TEXT_SHADOW_X_KEY))
            {
                xShadowOffsetScale = (double)dict[MyConstants.TEXT_SHADOW_X_KEY];
            }
            if (dict.ContainsKey(MyConstants.TEXT_SHADOW_Y_KEY))
            {
                yShadowOffsetScale = (double)dict[MyConstants.TEXT_SHADOW_Y_KEY];
            }
            if (dict.ContainsKey(MyConstants.TEXT_SHADOW_BLUR_KEY))
            {
                shadowRadiusBlurScale = (double)dict[MyConstants.TEXT_SHADOW_BLUR_KEY];
            }

            if (dict.ContainsKey(MyConstants.TEXT_BACKGROUND_OPACITY_KEY))
            {
                textBackgroundOpacity = (double)dict[MyConstants.TEXT_BACKGROUND_OPACITY_KEY];
            }

            if (dict.ContainsKey(MyConstants.TEXT_BACKGROUND_COLOR_KEY))
            {
                // As with the text colour, the background colour must arrive as a JObject before
                // UtilityFunctions can turn it back into a Color.
                textBackgroundColor = (UtilityFunctions.getColorFromJsonDictionary(((JObject)dict[MyConstants.TEXT_BACKGROUND_COLOR_KEY]).ToObject<Dictionary<object, object>>()));
            }
        }
    }
}
