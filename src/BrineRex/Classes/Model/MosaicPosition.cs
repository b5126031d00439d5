/*
 * A mosaic cell holds a picture plus positionRect, the cell's area as fractions (0 to 1) of the
 * collage width and height. The rect is turned into pixels only when the collage size is passed
 * in. It is saved under the key mopr alongside the base position data.
 */
using System.Windows;
using System.Windows.Ink;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Media.Effects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrineRex.Classes.Model
{
    class MosaicPosition : Position
    {
        public Rect positionRect;

        public MosaicPosition() : base() { }

        public MosaicPosition(string pic, Rect pr) : base(pic)
        {
            this.positionRect = pr;
        }

        public double getSizeOfBiggerDimensionWidth(double collageWidth, double collageHeight)
        {
            // Example: a rect 0.5 wide and 1 high on an 800 by 600 collage gives sides of 400 and
            // 600, so the result is 600.
            double width = collageWidth * positionRect.Width;
            double height = collageHeight * positionRect.Height;
            return (width < height) ? height : width;
        }

        public double getWidthToHeightRatio()
        {
            return (positionRect.Width / positionRect.Height);
        }

        //serializing
        public override Dictionary<object, object> addMyPropertiesTo(Dictionary<object, object> dict)
        {
            base.addMyPropertiesTo(dict);
            dict.Add("mopr", UtilityFunctions.getJsonDictionaryForRect(this.positionRect));
            return dict;
        }

        public override void setMyPropertiesFrom(Dictionary<object, object> dict)
        {
            base.setMyPropertiesFrom(dict);
            if (dict.ContainsKey("mopr"))
            {
                // Reads the rect in the form Json.NET parses it, a JObject; data without the key
                // keeps the current rect.
                this.positionRect = UtilityFunctions.getRectFromJsonDictionary(((JObject)dict["mopr"]).ToObject<Dictionary<object, object>>());
            }
        }
    }
}
