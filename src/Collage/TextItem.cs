/*
 * Describes a text overlay: its content, a centre and wrap width given as fractions of the canvas,
 * a rotation in radians, font settings, opacity, a shadow and a background tint.
 * CreateFormattedText lays the text out with WPF at a font size scaled by canvas width over a base
 * width. GetTextBounds, CreateTransform and GetInflatedBounds together give the rotated, centred
 * box that ContainsPoint and HitTestHandle test points against. ToDictionary and FromDictionary
 * convert to and from short string keys, reading nested values back as Newtonsoft JObject.
 * GetTextBounds can switch FitWidth on and overwrite WidthFactor, so the hit tests and FitToWidth
 * may change the item's state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows;

namespace Collage
{
    class TextItem
    {
        public string Text;

        /// <summary>
        /// Fractions of the canvas width and height. CreateTransform multiplies them by the pixel
        /// size to place the middle of the text.
        /// </summary>
        public Point Center;

        /// <summary>
        /// Wrap width as a fraction of the canvas width, used only while FitWidth is true. For
        /// example, 0.5 on a 1200-wide canvas wraps at 600.
        /// </summary>
        public double WidthFactor;

        /// <summary>
        /// In radians. CreateTransform converts it to degrees for RotateTransform.
        /// </summary>
        public double Rotation;

        public string FontFamilyName;

        public FontStyle Style;

        public FontWeight Weight;

        public FontStretch Stretch;

        /// <summary>
        /// Size at the base width. CreateFormattedText multiplies it by width / baseWidth, so 64
        /// with base 2400 is laid out at 32 on a 1200-wide canvas.
        /// </summary>
        public double FontSize;

        /// <summary>
        /// Becomes the alpha of the text brush. FromDictionary clamps it to the range 0.25 to 1.
        /// </summary>
        public double Opacity;

        public Color TextColor;

        public TextAlignment Alignment;

        public bool HasShadow;

        public double ShadowOffsetX;

        public double ShadowOffsetY;

        public double ShadowBlur;

        public Color BackgroundColor;

        public double BackgroundOpacity;

        /// <summary>
        /// When true, the text wraps at WidthFactor times the canvas width. When false, it keeps
        /// its natural width until GetTextBounds measures it and turns this flag on.
        /// </summary>
        public bool FitWidth;

        public const double MaxFraction = 0.9999999;

        public const double DefaultFontSize = 64.0;

        /// <summary>
        /// Starts with placeholder text near the middle of the canvas, wrapped at half the canvas
        /// width, with a shadow and a fully transparent white background.
        /// </summary>
        public TextItem()
        {
            this.Text = "<= Type your text in the box on the left";
            this.Center = new Point(0.5 + GeometryHelper.RandomDouble() * GeometryHelper.RandomSigned() * 0.1, 0.5 + GeometryHelper.RandomDouble() * GeometryHelper.RandomSigned() * 0.1);
            this.WidthFactor = 0.5;
            this.Rotation = 0.0;
            this.Opacity = 1.0;
            this.TextColor = Colors.Black;
            this.FontFamilyName = "Verdana";
            this.Style = FontStyles.Normal;
            this.Weight = FontWeights.Normal;
            this.Stretch = FontStretches.Normal;
            this.FontSize = 64.0;
            this.Alignment = TextAlignment.Left;
            this.ShadowOffsetX = 0.2;
            this.ShadowOffsetY = -0.2;
            this.ShadowBlur = 0.5;
            this.HasShadow = true;
            this.BackgroundColor = Color.FromArgb(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
            this.BackgroundOpacity = 0.0;
            this.FitWidth = true;
        }

        public double GetDefaultShadowOpacity()
        {
            return 0.75;
        }

        public double GetDefaultShadowBlur()
        {
            return 15.0;
        }

        /// <summary>
        /// Lower and upper limits that FromDictionary clamps Opacity to.
        /// </summary>
        public double GetMinOpacity()
        {
            return 0.25;
        }

        public double GetMaxOpacity()
        {
            return 1.0;
        }

        /// <summary>
        /// Lower and upper limits that FromDictionary clamps BackgroundOpacity to.
        /// </summary>
        public double GetMinBackgroundOpacity()
        {
            return 0.0;
        }

        public double GetMaxBackgroundOpacity()
        {
            return 1.0;
        }

        /// <summary>
        /// Builds a new list in ascending order on each call, so callers may change it freely.
        /// </summary>
        public static List<double> GetFontSizes()
        {
            return new List<double>
			{
				9.0,
				10.0,
				11.0,
				12.0,
				13.0,
				14.0,
				18.0,
				24.0,
				36.0,
				48.0,
				64.0,
				72.0,
				96.0,
				144.0,
				288.0
			};
        }

        /// <summary>
        /// Normalizes the angle into [0, 2π), rounds it to whole degrees, then reports it counted
        /// the other way round with a degree sign.
        /// </summary>
        public string GetRotationDegrees()
        {
            double angle = this.Rotation;
            double fullTurn = 6.2831853071795862;
            while (angle < 0.0)
            {
                angle += fullTurn;
            }
            while (angle >= fullTurn)
            {
                angle -= fullTurn;
            }
            // Rounding can give 360 for angles just under 2π. The modulo below turns that into 0,
            // just as it does for an angle of exactly 0.
            int degrees = (int)Math.Round(angle / 3.1415926535897931 * 180.0);
            // Examples: a Rotation of π/2 gives 90 and shows "270°", and −π/2 normalizes to 270
            // and shows "90°".
            return string.Concat(new object[]
			{
				(360 - degrees) % 360,
				"°"
			});
        }

        /// <summary>
        /// Verdana is the fallback family when the named font cannot supply glyphs. Alpha is 255 ×
        /// Opacity truncated by the byte cast, so 0.5 gives 127, and TextColor's own alpha is not
        /// used. Wrapping applies only when FitWidth is set.
        /// </summary>
        public FormattedText CreateFormattedText(double width, int baseWidth, int baseHeight)
        {
            FormattedText formattedText = new FormattedText(this.Text, System.Globalization.CultureInfo.InstalledUICulture, FlowDirection.LeftToRight, new Typeface(new FontFamily(this.FontFamilyName), this.Style, this.Weight, this.Stretch, new FontFamily("Verdana")), this.FontSize * (width / (double)baseWidth), new SolidColorBrush(Color.FromArgb((byte)(255.0 * this.Opacity), this.TextColor.R, this.TextColor.G, this.TextColor.B)));
            if (this.FitWidth)
            {
                formattedText.MaxTextWidth = width * this.WidthFactor;
            }
            formattedText.TextAlignment = this.Alignment;
            return formattedText;
        }

        /// <summary>
        /// Copies only the styling. Text, Center, WidthFactor, Rotation and FitWidth come from the
        /// constructor, so the copy has the placeholder text and a new random centre.
        /// </summary>
        public TextItem Clone()
        {
            return new TextItem
            {
                Opacity = this.Opacity,
                TextColor = Color.FromArgb(this.TextColor.A, this.TextColor.R, this.TextColor.G, this.TextColor.B),
                FontFamilyName = this.FontFamilyName,
                Style = this.Style,
                Weight = this.Weight,
                Stretch = this.Stretch,
                FontSize = this.FontSize,
                Alignment = this.Alignment,
                ShadowOffsetX = this.ShadowOffsetX,
                ShadowOffsetY = this.ShadowOffsetY,
                ShadowBlur = this.ShadowBlur,
                HasShadow = this.HasShadow,
                BackgroundColor = this.BackgroundColor,
                BackgroundOpacity = this.BackgroundOpacity
            };
        }

        /// <summary>
        /// Text is left out when null, and FromDictionary reads that back as an empty string.
        /// FitWidth is not written, but "twidth" always is, so reading the result back always sets
        /// FitWidth to true. Style, weight and stretch are stored as the invariant strings of the
        /// WPF type converters.
        /// </summary>
        public Dictionary<object, object> ToDictionary()
        {
            Dictionary<object, object> dictionary = new Dictionary<object, object>();
            if (this.Text != null)
            {
                dictionary.Add("tcon", this.Text);
            }
            dictionary.Add("tcen", GeometryHelper.PointToDictionary(this.Center));
            dictionary.Add("twidth", this.WidthFactor);
            dictionary.Add("tr", this.Rotation);
            dictionary.Add("tfsa", this.FontSize);
            dictionary.Add("tff", this.FontFamilyName);
            FontStyleConverter fontStyleConverter = new FontStyleConverter();
            dictionary.Add("tfsty", fontStyleConverter.ConvertToInvariantString(this.Style));
            FontWeightConverter fontWeightConverter = new FontWeightConverter();
            dictionary.Add("tfwe", fontWeightConverter.ConvertToInvariantString(this.Weight));
            FontStretchConverter fontStretchConverter = new FontStretchConverter();
            dictionary.Add("tfstr", fontStretchConverter.ConvertToInvariantString(this.Stretch));
            dictionary.Add("to", this.Opacity);
            dictionary.Add("tco", GeometryHelper.ColorToDictionary(this.TextColor));
            string value = "left";
            if (this.Alignment == TextAlignment.Left)
            {
                value = "left";
            }
            else if (this.Alignment == TextAlignment.Center)
            {
                value = "center";
            }
            else if (this.Alignment == TextAlignment.Right)
            {
                value = "right";
            }
            else if (this.Alignment == TextAlignment.Justify)
            {
                value = "justified";
            }
            dictionary.Add("tal", value);
            dictionary.Add("tids", this.HasShadow);
            dictionary.Add("tsx", this.ShadowOffsetX);
            dictionary.Add("tsy", this.ShadowOffsetY);
            dictionary.Add("tsb", this.ShadowBlur);
            dictionary.Add("tbaop", this.BackgroundOpacity);
            dictionary.Add("tbaco", GeometryHelper.ColorToDictionary(this.BackgroundColor));
            return dictionary;
        }

        public void FromDictionary(Dictionary<object, object> dictionary, int baseWidth, int baseHeight)
        {
            if (dictionary.ContainsKey("tcon"))
            {
                this.Text = (string)dictionary["tcon"];
            }
            else
            {
                this.Text = "";
            }
            if (dictionary.ContainsKey("tcen"))
            {
                this.Center = GeometryHelper.DictionaryToPoint(((Newtonsoft.Json.Linq.JObject)dictionary["tcen"]).ToObject<Dictionary<object, object>>());
            }
            if (dictionary.ContainsKey("twidth"))
            {
                this.WidthFactor = Convert.ToDouble(dictionary["twidth"]);
                this.FitWidth = true;
            }
            else
            {
                this.FitWidth = false;
            }
            if (dictionary.ContainsKey("tr"))
            {
                this.Rotation = Convert.ToDouble(dictionary["tr"]);
            }
            if (dictionary.ContainsKey("tff"))
            {
                this.FontFamilyName = (string)dictionary["tff"];
            }
            if (dictionary.ContainsKey("tfsty"))
            {
                FontStyleConverter fontStyleConverter = new FontStyleConverter();
                this.Style = (FontStyle)fontStyleConverter.ConvertFromInvariantString((string)dictionary["tfsty"]);
            }
            if (dictionary.ContainsKey("tfwe"))
            {
                FontWeightConverter fontWeightConverter = new FontWeightConverter();
                this.Weight = (FontWeight)fontWeightConverter.ConvertFromInvariantString((string)dictionary["tfwe"]);
            }
            if (dictionary.ContainsKey("tfstr"))
            {
                FontStretchConverter fontStretchConverter = new FontStretchConverter();
                this.Stretch = (FontStretch)fontStretchConverter.ConvertFromInvariantString((string)dictionary["tfstr"]);
            }
            // "tfsa" is preferred. The "tfs" key is scaled by baseWidth / 2400, so tfs 48 with
            // baseWidth 1200 becomes 24.
            if (dictionary.ContainsKey("tfsa"))
            {
                this.FontSize = Convert.ToDouble(dictionary["tfsa"]);
            }
            else if (dictionary.ContainsKey("tfs"))
            {
                this.FontSize = Convert.ToDouble(dictionary["tfs"]) * ((double)baseWidth / 2400.0);
            }
            if (dictionary.ContainsKey("to"))
            {
                this.Opacity = Convert.ToDouble(dictionary["to"]);
            }
            else
            {
                this.Opacity = 1.0;
            }
            // Clamping happens after the default is applied, so 0.1 becomes 0.25 and 1.5 becomes
            // 1.
            if (this.Opacity < this.GetMinOpacity())
            {
                this.Opacity = this.GetMinOpacity();
            }
            if (this.Opacity > this.GetMaxOpacity())
            {
                this.Opacity = this.GetMaxOpacity();
            }
            if (dictionary.ContainsKey("tco"))
            {
                this.TextColor = GeometryHelper.ColorFromDictionary(((Newtonsoft.Json.Linq.JObject)dictionary["tco"]).ToObject<Dictionary<object, object>>());
            }
            string alignment = (string)dictionary["tal"];
            if (alignment.Equals("left"))
            {
                this.Alignment = TextAlignment.Left;
            }
            else if (alignment.Equals("center"))
            {
                this.Alignment = TextAlignment.Center;
            }
            else if (alignment.Equals("right"))
            {
                this.Alignment = TextAlignment.Right;
            }
            else if (alignment.Equals("justified"))
            {
                this.Alignment = TextAlignment.Justify;
            }
            if (dictionary.ContainsKey("tids"))
            {
                this.HasShadow = (bool)dictionary["tids"];
            }
            if (dictionary.ContainsKey("tsx"))
            {
                this.ShadowOffsetX = Convert.ToDouble(dictionary["tsx"]);
            }
            if (dictionary.ContainsKey("tsy"))
            {
                this.ShadowOffsetY = Convert.ToDouble(dictionary["tsy"]);
            }
            if (dictionary.ContainsKey("tsb"))
            {
                this.ShadowBlur = Convert.ToDouble(dictionary["tsb"]);
            }
            if (dictionary.ContainsKey("tbaop"))
            {
                this.BackgroundOpacity = Convert.ToDouble(dictionary["tbaop"]);
            }
            else
            {
                this.BackgroundOpacity = 0.0;
            }
            // Clamped to the range 0 to 1.
            if (this.BackgroundOpacity < this.GetMinBackgroundOpacity())
            {
                this.BackgroundOpacity = this.GetMinBackgroundOpacity();
            }
            if (this.BackgroundOpacity > this.GetMaxBackgroundOpacity())
            {
                this.BackgroundOpacity = this.GetMaxBackgroundOpacity();
            }
            if (dictionary.ContainsKey("tbaco"))
            {
                this.BackgroundColor = GeometryHelper.ColorFromDictionary(((Newtonsoft.Json.Linq.JObject)dictionary["tbaco"]).ToObject<Dictionary<object, object>>());
            }
        }

        /// <summary>
        /// Maps the point through the inverse of the rotate-then-translate transform into the
        /// text's own frame, where the bounds are centred on the origin. It then tests the point
        /// against the bounds grown by GetInflatedBounds. Going through GetTextBounds may switch
        /// FitWidth on.
        /// </summary>
        public bool ContainsPoint(Point point, double width, double height, int baseWidth, int baseHeight)
        {
            Rect bounds = this.GetTextBounds(width, baseWidth, baseHeight, false);
            Rect hitBounds = this.GetInflatedBounds(bounds);
            TransformGroup transformGroup = this.CreateTransform(width, height);
            Point localPoint = transformGroup.Inverse.Transform(point);
            return hitBounds.Contains(localPoint);
        }

        /// <summary>
        /// Narrows WidthFactor by 0.0001 for as long as the laid-out height stays the same, ending
        /// at the narrowest step before another line would wrap. Each step lays the text out twice,
        /// so going from 0.5 down to about 0.3 takes roughly 2000 steps.
        /// </summary>
        public void FitToWidth(double width, int baseWidth, int baseHeight)
        {
            while (this.TryShrinkWidth(width, baseWidth, baseHeight))
            {
            }
        }

        /// <summary>
        /// Keeps the smaller factor and returns true only when the height is unchanged to within
        /// 1e-6, since a change in height means an extra wrapped line. Otherwise, or when the
        /// factor would reach zero or below, it restores the previous value and returns false.
        /// </summary>
        public bool TryShrinkWidth(double width, int baseWidth, int baseHeight)
        {
            bool unchanged = false;
            // Measured before the change. If FitWidth was off, this call also sets WidthFactor,
            // and that value is what gets saved as the previous one.
            Rect bounds = this.GetTextBounds(width, baseWidth, baseHeight, false);
            double previousWidth = this.WidthFactor;
            this.WidthFactor -= 0.0001;
            if (this.WidthFactor <= 0.0)
            {
                unchanged = false;
            }
            else
            {
                unchanged = (Math.Abs(this.GetTextBounds(width, baseWidth, baseHeight, false).Height - bounds.Height) < 1E-06);
            }
            if (!unchanged)
            {
                this.WidthFactor = previousWidth;
            }
            return unchanged;
        }

        /// <summary>
        /// Returns a box centred on the origin in the text's local frame. In wrap mode, its width
        /// is the full wrap width rather than the longest line. Otherwise, it measures the natural
        /// width and, as a side effect, sets WidthFactor just above it and turns FitWidth on. For
        /// example, text 300 wide on a 1200 canvas gives 0.25 + 0.0001 = 0.2501.
        /// </summary>
        public Rect GetTextBounds(double width, int baseWidth, int baseHeight, bool option)
        {
            FormattedText formattedText = this.CreateFormattedText(width, baseWidth, baseHeight);
            if (this.FitWidth)
            {
                return new Rect(-(this.WidthFactor * width) / 2.0, -formattedText.Height / 2.0, this.WidthFactor * width, formattedText.Height);
            }
            Rect result = new Rect(-formattedText.Width / 2.0, -formattedText.Height / 2.0, formattedText.Width, formattedText.Height);
            this.WidthFactor = formattedText.Width / width + 0.0001;
            this.FitWidth = true;
            return result;
        }

        /// <summary>
        /// Rotation is added first and turns about the origin; the translation to the pixel centre
        /// follows. With this order, origin-centred bounds rotate about the middle of the text
        /// instead of about the canvas origin.
        /// </summary>
        public TransformGroup CreateTransform(double width, double height)
        {
            TransformGroup transformGroup = new TransformGroup();
            transformGroup.Children.Add(new RotateTransform(this.Rotation * 57.29577951308232));
            transformGroup.Children.Add(new TranslateTransform(width * this.Center.X, height * this.Center.Y));
            return transformGroup;
        }

        /// <summary>
        /// Hit-area margin: passes −8 on both axes to GeometryHelper.InsetRect.
        /// </summary>
        public Rect GetInflatedBounds(Rect bounds)
        {
            return GeometryHelper.InsetRect(bounds, -8.0, -8.0);
        }

        /// <summary>
        /// Tests two 12×12 zones centred on the middle of the right and left edges of the hit
        /// bounds, in the unrotated frame. Right is checked first, so where the zones overlap on a
        /// narrow box the right handle wins. None means neither.
        /// </summary>
        public OneBasedLevel HitTestHandle(Point point, double width, double height, int baseWidth, int baseHeight)
        {
            // Handles are located in the unrotated frame, so their 12-unit zones keep the same
            // size and stay at the box sides whatever the rotation.
            TransformGroup transformGroup = this.CreateTransform(width, height);
            Point localPoint = transformGroup.Inverse.Transform(point);
            Rect bounds = this.GetTextBounds(width, baseWidth, baseHeight, false);
            Rect hitBounds = this.GetInflatedBounds(bounds);
            double right = (hitBounds.X < hitBounds.X + hitBounds.Width) ? (hitBounds.X + hitBounds.Width) : hitBounds.X;
            double left = (hitBounds.X > hitBounds.X + hitBounds.Width) ? (hitBounds.X + hitBounds.Width) : hitBounds.X;
            double middleY = hitBounds.Y + hitBounds.Height / 2.0;
            Point rightHandle = new Point(right, middleY);
            Rect rightZone = new Rect(rightHandle.X - 6.0, rightHandle.Y - 6.0, 12.0, 12.0);
            if (rightZone.Contains(localPoint))
            {
                return OneBasedLevel.TextRightHandle;
            }
            Point leftHandle = new Point(left, middleY);
            Rect leftZone = new Rect(leftHandle.X - 6.0, leftHandle.Y - 6.0, 12.0, 12.0);
            if (leftZone.Contains(localPoint))
            {
                return OneBasedLevel.TextLeftHandle;
            }
            return OneBasedLevel.None;
        }

        /// <summary>
        /// Buckets the angle into 45° sectors centred on multiples of 45°, with opposite sectors
        /// sharing a result. Within 22.5° of 0° or 180° gives WestEast, around 45°/225° gives
        /// NorthwestSoutheast, around 135°/315° gives NortheastSouthwest, and around 90°/270° gives
        /// NorthSouth. Shared boundaries go to the earlier test.
        /// </summary>
        public QualityLevel GetRotationZone()
        {
            // Uses > rather than >=, so exactly 2π is left as is, and the first range still counts
            // it as WestEast.
            double angle = this.Rotation;
            if (angle > 6.2831853071795862)
            {
                while (angle > 6.2831853071795862)
                {
                    angle -= 6.2831853071795862;
                }
            }
            else if (angle < 0.0)
            {
                while (angle < 0.0)
                {
                    angle += 6.2831853071795862;
                }
            }
            if ((angle >= 0.0 && angle <= 0.39269908169872414) || (angle >= 2.748893571891069 && angle <= 3.5342917352885173) || (angle >= 5.890486225480862 && angle <= 6.2831853071795862))
            {
                return QualityLevel.WestEast;
            }
            if ((angle >= 0.39269908169872414 && angle <= 1.1780972450961724) || (angle >= 3.5342917352885173 && angle <= 4.319689898685965))
            {
                return QualityLevel.NorthwestSoutheast;
            }
            if ((angle >= 1.9634954084936207 && angle <= 2.748893571891069) || (angle >= 5.105088062083414 && angle <= 5.890486225480862))
            {
                return QualityLevel.NortheastSouthwest;
            }
            return QualityLevel.NorthSouth;
        }
    }
}
