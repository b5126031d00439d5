/*
 * Loads a canvas tool's saved settings from a dictionary of JSON-derived values into public
 * fields, and draws the tool as a bitmap into a WPF visual tree. ReadProperties clears and
 * rebuilds three lists: plain strings into Items, PageItem objects into Pages, and subclass-made
 * LayoutItem objects into Elements. It reads optional scalar values, falls back to ConstantTable
 * defaults for some of them, and clamps three doubles into ranges. The ticks values must be read
 * before Pages, because each PageItem receives them. Both lists must be filled before the
 * selection indices, because those indices are checked against the new counts. RenderTo draws an
 * optional rounded frame and then one of two images, picked by State.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace App.Layout
{
    abstract partial class CanvasTool
    {
        /// <summary>
        /// String entries copied from the "Content" array; cleared on every ReadProperties call.
        /// </summary>
        public ArrayList Items;
        public long CreatedTicks;
        public long LastTicks;
        public long AccessedTicks;
        public bool IsLocked;
        public bool IsCached;
        public int Mode;
        public bool IsEnabled;
        public string ImagePath;
        public CallbackHandler Background;
        public Color BackgroundColor;
        public Color BorderColor;
        public double OffsetX;
        public double OffsetY;
        public double Opacity;
        public bool IsFlipped;
        public double Left;
        public double MinWidth;
        public double Margin;
        public ToggleKind Anchor;
        /// <summary>
        /// Holds the PageItem objects built from the "Stickers" array; rebuilt on every load.
        /// </summary>
        public ArrayList Pages;
        /// <summary>
        /// Holds the items returned by CreateElement, one for each entry in "CarimgWithoutFilter".
        /// </summary>
        public ArrayList Elements;
        /// <summary>
        /// Replaced on load only when the saved index is below Elements.Count; otherwise the
        /// earlier value stays.
        /// </summary>
        public int ActiveElement;
        public int ActiveChild;
        public bool IsEnabled3;
        public bool IsCached2;
        public BitmapImage NormalImage;
        public BitmapImage BaseImage;
        public int State;

        /// <summary>
        /// Subclasses choose the concrete item type; ReadProperties then fills each returned item
        /// from its own dictionary.
        /// </summary>
        public abstract LayoutItem CreateElement();

        /// <summary>
        /// When a key is absent, most fields keep their previous value. AccessedTicks, Background,
        /// OffsetY, Opacity and Anchor are reset to defaults instead. All three lists are cleared
        /// even when their arrays are missing.
        /// </summary>
        public virtual void ReadProperties(Dictionary<Object, Object> dict)
        {
            Items.Clear();
            // When the value is null, the loop is skipped and Items stays empty.
            var photos = (Newtonsoft.Json.Linq.JArray)dict.M("Content");
            if (photos != null)
                foreach (Newtonsoft.Json.Linq.JValue img in photos)
                    Items.Add(((Newtonsoft.Json.Linq.JToken)img).ToObject<string>());

            // JSON integers come through as long, so they are unboxed as long before narrowing to
            // int.
            if (dict.ContainsKey("DraggingDir_DL"))
                CreatedTicks = (int)((long)dict.M("DraggingDir_DL"));
            if (dict.ContainsKey("DraggingDir_UR"))
                LastTicks = (int)((long)dict.M("DraggingDir_UR"));

            if (dict.ContainsKey("FrameVersion"))
                AccessedTicks = (int)((long)dict.M("FrameVersion"));
            else
                AccessedTicks = ConstantTable.GetInt(13212);

            if (dict.ContainsKey("Valid"))
                IsLocked = (bool)dict.M("Valid");

            if (dict.ContainsKey("IsAi"))
                IsCached = (bool)dict.M("IsAi");

            if (dict.ContainsKey("RealWidth"))
                Mode = (int)((long)dict.M("RealWidth"));

            if (dict.ContainsKey("IsAnimated"))
                IsEnabled = (bool)dict.M("IsAnimated");

            if (dict.ContainsKey("DateTaken"))
                ImagePath = (string)dict.M("DateTaken");

            // The nested JSON object is turned into a dictionary before Logger.ReadBackground
            // parses it; without the key, Background becomes null.
            if (dict.ContainsKey("Gradient"))
                Background = Logger.ReadBackground(((Newtonsoft.Json.Linq.JToken)((Newtonsoft.Json.Linq.JObject)dict.M("Gradient"))).ToObject<Dictionary<Object, Object>>());
            else
                Background = null;

            if (dict.ContainsKey("Color0"))
                BackgroundColor = Logger.ReadColor(((Newtonsoft.Json.Linq.JToken)((Newtonsoft.Json.Linq.JObject)dict.M("Color0"))).ToObject<Dictionary<Object, Object>>());
            if (dict.ContainsKey("Color1"))
                BorderColor = Logger.ReadColor(((Newtonsoft.Json.Linq.JToken)((Newtonsoft.Json.Linq.JObject)dict.M("Color1"))).ToObject<Dictionary<Object, Object>>());

            // This value has no default when the key is absent, but the clamp below still runs on
            // whatever value it holds.
            if (dict.ContainsKey("Opacity"))
                OffsetX = Convert.ToDouble(dict.M("Opacity"));

            // Values below the lower bound and above the upper bound are each replaced by a
            // constant from ConstantTable.
            if (OffsetX < ConstantTable.GetDouble(13216))
                OffsetX = ConstantTable.GetDouble(13224);
            if (OffsetX > ConstantTable.GetDouble(13232))
                OffsetX = ConstantTable.GetDouble(13240);

            // Same read, default and clamp pattern as OffsetX, except that a missing key also
            // resets the value to a default.
            if (dict.ContainsKey("Angle"))
                OffsetY = Convert.ToDouble(dict.M("Angle"));
            else
                OffsetY = ConstantTable.GetDouble(13248);


            if (OffsetY < ConstantTable.GetDouble(13256))
                OffsetY = ConstantTable.GetDouble(13264);
            if (OffsetY > ConstantTable.GetDouble(13272))
                OffsetY = ConstantTable.GetDouble(13280);

            if (dict.ContainsKey("GradientScale"))
                Opacity = Convert.ToDouble(dict.M("GradientScale"));
            else
                Opacity = ConstantTable.GetDouble(13288);
            if (Opacity < ConstantTable.GetDouble(13296))
                Opacity = ConstantTable.GetDouble(13304);
            if (Opacity > ConstantTable.GetDouble(13312))
                Opacity = ConstantTable.GetDouble(13320);

            if (dict.ContainsKey("FlipHoriz"))
                IsFlipped = (bool)dict.M("FlipHoriz");

            if (dict.ContainsKey("RoundedRadius"))
                Left = Convert.ToDouble(dict.M("RoundedRadius"));
            if (dict.ContainsKey("RealHeight"))
                MinWidth = Convert.ToDouble(dict.M("RealHeight"));
            if (dict.ContainsKey("Margin"))
                Margin = Convert.ToDouble(dict.M("Margin"));

            // The stored integer is cast straight to ToggleKind, with no range check.
            if (dict.ContainsKey("Txts"))
                Anchor = (ToggleKind)(int)(long)dict.M("Txts");
            else
                Anchor = (ToggleKind)ConstantTable.GetInt(13328);

            // LastTicks and CreatedTicks are already set at this point; each PageItem receives
            // them in that order.
            Pages.Clear();
            var stickers = (Newtonsoft.Json.Linq.JArray)dict.M("Stickers");
            if (stickers != null)
                foreach (Newtonsoft.Json.Linq.JObject t in stickers)
                {
                    var npi = new PageItem();
                    npi.ReadProperties(((Newtonsoft.Json.Linq.JToken)t).ToObject<Dictionary<Object, Object>>(), LastTicks, CreatedTicks);
                    Pages.Add(npi);
                }

            Elements.Clear();
            var carimgs = (Newtonsoft.Json.Linq.JArray)dict.M("CarimgWithoutFilter");
            if (carimgs != null)
                foreach (Newtonsoft.Json.Linq.JObject t in carimgs)
                {
                    var npi = CreateElement();
                    npi.ReadProperties(((Newtonsoft.Json.Linq.JToken)t).ToObject<Dictionary<Object, Object>>());
                    Elements.Add(npi);
                }

            // Runs after both lists are rebuilt, so the bound check sees the freshly loaded
            // counts. For example, with 3 pages a saved index of 5 is ignored.
            if (dict.ContainsKey("SelectedIndex"))
            {
                var p = ((int)(long)dict.M("SelectedIndex"));
                if (p < Pages.Count)
                    ActiveChild = p;
            }

            if (dict.ContainsKey("SelectedStickerIndex"))
            {
                var p = ((int)(long)dict.M("SelectedStickerIndex"));
                if (p < Elements.Count)
                    ActiveElement = p;
            }

            if (dict.ContainsKey("IsAnimation"))
            {
                IsEnabled3 = (bool)dict.M("IsAnimation");
            }

            if (dict.ContainsKey("NeverDraw"))
            {
                IsCached2 = (bool)dict.M("NeverDraw");
            }

        }

        /// <summary>
        /// Adds one new DrawingVisual to the container on each call; earlier children are left in
        /// place.
        /// </summary>
        public void RenderTo(Rect r, bool drawFrame, ContainerVisual containerVisual)
        {
            var drawingVisual = new DrawingVisual();
            using (var dc = drawingVisual.RenderOpen())
            {
                if (drawFrame)
                {
                    // The frame pen's ARGB colour and width all come from ConstantTable.
                    var p = new Pen(new SolidColorBrush(Color.FromArgb((byte)ConstantTable.GetInt(13332), (byte)ConstantTable.GetInt(13336), (byte)ConstantTable.GetInt(13340), (byte)ConstantTable.GetInt(13344))), ConstantTable.GetDouble(13348));
                    dc.DrawRoundedRectangle(null, p, r, ConstantTable.GetDouble(13356), ConstantTable.GetDouble(13364));
                }

                // State decides which bitmap is stretched into r: a match with the constant draws
                // NormalImage, anything else draws BaseImage.
                if (State == ConstantTable.GetInt(13372))
                {
                    dc.DrawImage(NormalImage, r);
                }
                else
                {
                    dc.DrawImage(BaseImage, r);
                }
            }

            // The visual is added after the using block closes the drawing context, which is when
            // the drawing content is committed.
            containerVisual.Children.Add(drawingVisual);
        }
    }
}
