/*
 * A placed tile that also records whether it is the frame's centre tile; the flag round-trips
 * through the state dictionary under its own key, and a state without that key leaves the flag as
 * it was.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using BitMiracle.LibJpeg;
using Collage;
namespace Collage {
	class FrameTile : PlacedRect {
		public bool IsCenter;
		public FrameTile() {
			return;
		}


		public FrameTile(string path, Rect bounds, bool isCenter) : base(path, bounds) {
			IsCenter = isCenter;
			return;
		}


		public override Dictionary<object, object> WriteState(Dictionary<object, object> state) {
			base.WriteState(state);
			state.Add("cisposcen", IsCenter);
			return (state);
		}


		public override void ReadState(Dictionary<object, object> state) {
			base.ReadState(state);
			if (state.ContainsKey("cisposcen")) {
				IsCenter = (bool) state["cisposcen"];
			}
			return;
		}
	}
}
