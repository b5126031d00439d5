/*
 * Holds a pipe section's center, radius, spacing, optional switch height and shape, and saves or
 * restores them through a key-value state dictionary after the base item's own state. ReadState
 * expects values as produced by Json.NET deserialization. Absent keys leave center, radius and
 * spacing unchanged, but reset switch height and shape to their defaults.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Collage {
    internal class PipeSection : PictureItem {

        public Point Center;
        public double Radius;
        public double Spacing;
        /// <summary>
        /// A value of -1.0 means unset, and any value that is not positive is never saved.
        /// </summary>
        public double SwitchHeight;
        public OffsetIndex Shape;

        public PipeSection() {
            this.SwitchHeight = -1.0;
            this.Shape = OffsetIndex.Minus1;
        }
        public PipeSection(string name, double x, double y, double radius, double spacing) : base(name) {
            this.Center = new Point(x, y);
            this.Radius = radius;
            this.Spacing = spacing;
            this.SwitchHeight = -1.0;
            this.Shape = OffsetIndex.Minus1;
        }
        public PipeSection(string name, double x, double y, double radius, double spacing, OffsetIndex shape) : base(name) {
            this.Center = new Point(x, y);
            this.Radius = radius;
            this.Spacing = spacing;
            this.SwitchHeight = -1.0;
            this.Shape = shape;
        }
        public override Dictionary<object, object> WriteState(Dictionary<object, object> state) {
            base.WriteState(state);
            state.Add("pipc", GeometryHelper.PointToDictionary(this.Center));
            state.Add("pipr", this.Radius);
            state.Add("pips", this.Spacing);
            // For example, 2.5 is written under "pipswtoh", while 0.0 or -1.0 is left out and
            // reads back as -1.0.
            if (this.SwitchHeight > 0.0) {
                state.Add("pipswtoh", this.SwitchHeight);
            }
            state.Add("ppshap", (int)this.Shape);
            return state;
        }
        public override void ReadState(Dictionary<object, object> state) {
            base.ReadState(state);
            if (state.ContainsKey("pipc")) {
                // The nested center is expected as a JObject, as Json.NET leaves nested objects
                // after deserialization.
                this.Center = GeometryHelper.DictionaryToPoint(((JObject)state["pipc"]).ToObject<Dictionary<object, object>>());
            }
            if (state.ContainsKey("pipr")) {
                this.Radius = Convert.ToDouble(state["pipr"]);
            }
            if (state.ContainsKey("pips")) {
                this.Spacing = Convert.ToDouble(state["pips"]);
            }
            if (state.ContainsKey("pipswtoh")) {
                this.SwitchHeight = Convert.ToDouble(state["pipswtoh"]);
            }
            else {
                // This resets the field so that a reused instance does not keep a stale switch
                // height.
                this.SwitchHeight = -1.0;
            }
            if (state.ContainsKey("ppshap")) {
                // Json.NET boxes integers as long, so the value is unboxed to long before being
                // narrowed to int.
                this.Shape = (OffsetIndex)(int)(long)state["ppshap"];
                return;
            }
            this.Shape = OffsetIndex.Minus1;
        }
    }
}
