/*
 * Stores where one picture sits in a pile collage: centre as fractions of canvas width and height,
 * rotation in radians, and scale as picture width over canvas width. A negative widthToHeight
 * means the ratio comes from the image, and a shape other than none defers the ratio to the
 * collage. Only centre, rotation and scale are serialized beyond the base Position properties.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using BrineRex.Classes.Controller;

namespace BrineRex.Classes.Model
{
    class PilePosition : Position
    {
        public Point center;
        public double rotation;
        public double scale;
        public double widthToHeight;
        public TCShape shape;

        public PilePosition()
        {
            widthToHeight = -1.0;
            shape = TCShape.TCShapeNoShape;
        }

        public PilePosition(string pic, double centerX, double centerY, double rot, double sc)
            : base(pic)
        {
            this.center = new Point(centerX, centerY);
            this.rotation = rot;
            this.scale = sc;
            this.widthToHeight = -1;
            this.shape = TCShape.TCShapeNoShape;
        }

        public PilePosition(string pic, double centerX, double centerY, double rot, double sc, TCShape shp)
            : base(pic)
        {
            this.center = new Point(centerX, centerY);
            this.rotation = rot;
            this.scale = sc;
            this.widthToHeight = -1;
            this.shape = shp;
        }

        public override Dictionary<object, object> addMyPropertiesTo(Dictionary<object, object> dict)
        {
            base.addMyPropertiesTo(dict);

            dict.Add("pipc", UtilityFunctions.getJsonDictionaryForPoint(center));
            dict.Add("pipr", rotation);
            dict.Add("pips", scale);

            return dict;
        }

        public override void setMyPropertiesFrom(Dictionary<object, object> dict)
        {
            base.setMyPropertiesFrom(dict);

            if (dict.ContainsKey("pipc"))
            {
               // The centre arrives as a Json.NET JObject and is converted to a dictionary before
               // parsing into a Point.
               center=  UtilityFunctions.getPointFromJsonDictionary(((Newtonsoft.Json.Linq.JToken)(Newtonsoft.Json.Linq.JObject)dict["pipc"]).ToObject<Dictionary<object, object>>());
            }
            if (dict.ContainsKey("pipr"))
            {

                // Unboxing with (Double) needs a boxed double; any other boxed numeric type throws
                // InvalidCastException.
                rotation = (Double)(dict["pipr"]);
            }
            if (dict.ContainsKey("pips"))
            {

                scale = (Double)(dict["pips"]);
            }
        }
    }
}
