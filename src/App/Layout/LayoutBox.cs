/*
 * Describes a layout item with an anchor point, width, height, thickness and placement code, and
 * converts these to and from a key-value dictionary on top of the base item's own fields.
 * Constructors take thickness, and placement unless one is passed in, from the constant table.
 * Serialize writes the base fields before its own. Deserialize reads the base fields first and
 * then applies whichever of its own keys are present.
 */
using System.Collections.Generic;
using System.Windows;
using Newtonsoft.Json.Linq;

namespace App.Layout
{
    internal class LayoutBox : LayoutItem
    {
        public Point Anchor;
        public double Width;
        public double Height;
        public double Thickness;
        public LevelCode Placement;

        /// <summary>
        /// Leaves Anchor, Width and Height at their zero defaults and takes thickness and placement
        /// from the constant table.
        /// </summary>
        public LayoutBox()
        {
            Thickness = ConstantTable.GetDouble(24524);
            Placement = (LevelCode)ConstantTable.GetInt(24532);
        }

        public LayoutBox(string name, double x, double y, double width, double height) : base(name)
        {
            Anchor = new Point(x, y);
            Width = width;
            Height = height;
            Thickness = ConstantTable.GetDouble(24536);
            Placement = (LevelCode)ConstantTable.GetInt(24544);
        }

        /// <summary>
        /// Works like the five-argument form, except that the caller's placement replaces the table
        /// default.
        /// </summary>
        public LayoutBox(string name, double x, double y, double width, double height, LevelCode placement) : base(name)
        {
            Anchor = new Point(x, y);
            Width = width;
            Height = height;
            Thickness = ConstantTable.GetDouble(24548);
            Placement = placement;
        }

        public override Dictionary<object, object> Serialize(Dictionary<object, object> dictionary)
        {
            base.Serialize(dictionary);
            SingletonHolder26.SetValue(dictionary, StringTable.GetString(30877), Logger.PointToDictionary(Anchor));
            SingletonHolder26.SetValue(dictionary, StringTable.GetString(30886), Width);
            SingletonHolder26.SetValue(dictionary, StringTable.GetString(30895), Height);
            // Thickness is written only when it is above a threshold from the constant table;
            // otherwise the key is left out, and Deserialize supplies a default on the way back.
            if (Thickness > ConstantTable.GetDouble(24504))
            {
                SingletonHolder26.SetValue(dictionary, StringTable.GetString(30904), Thickness);
            }
            SingletonHolder26.SetValue(dictionary, StringTable.GetString(30921), (int)Placement);
            return dictionary;
        }

        /// <summary>
        /// Missing keys leave Anchor, Width and Height unchanged, while a missing thickness or
        /// placement is reset to a constant-table default.
        /// </summary>
        public override void Deserialize(Dictionary<object, object> dictionary)
        {
            base.Deserialize(dictionary);
            if (InstanceHolder022.ContainsKey(dictionary, StringTable.GetString(30877)))
            {
                // The cast requires the stored anchor to be a JObject, as Json.NET produces for a
                // nested object.
                JObject anchor = (JObject)ServiceHolder123.GetValue(dictionary, StringTable.GetString(30877));
                Anchor = Logger.DictionaryToPoint(anchor.ToObject<Dictionary<object, object>>());
            }
            if (InstanceHolder022.ContainsKey(dictionary, StringTable.GetString(30886)))
            {
                Width = StaticHolder15.ToDouble(ServiceHolder123.GetValue(dictionary, StringTable.GetString(30886)));
            }
            if (InstanceHolder022.ContainsKey(dictionary, StringTable.GetString(30895)))
            {
                Height = StaticHolder15.ToDouble(ServiceHolder123.GetValue(dictionary, StringTable.GetString(30895)));
            }
            if (InstanceHolder022.ContainsKey(dictionary, StringTable.GetString(30904)))
            {
                Thickness = StaticHolder15.ToDouble(ServiceHolder123.GetValue(dictionary, StringTable.GetString(30904)));
            }
            else
            {
                Thickness = ConstantTable.GetDouble(24512);
            }
            if (InstanceHolder022.ContainsKey(dictionary, StringTable.GetString(30921)))
            {
                // The value must be a boxed long, as Json.NET produces for integers, before it is
                // narrowed to int and then to LevelCode.
                Placement = (LevelCode)(int)(long)ServiceHolder123.GetValue(dictionary, StringTable.GetString(30921));
            }
            else
            {
                Placement = (LevelCode)ConstantTable.GetInt(24520);
            }
        }
    }
}
