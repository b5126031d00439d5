/*
 * A picture item that carries its width-to-height ratio, with -1 meaning unknown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using BitMiracle.LibJpeg;
using Collage;
namespace Collage {
	class GalleryItem : PictureItem {
		public double WidthToHeight;
		public GalleryItem() {
			WidthToHeight = -1.0;
			return;
		}


		public GalleryItem(string path) : base(path) {
			WidthToHeight = -1.0;
			return;
		}


		public override Dictionary<object, object> WriteState(Dictionary<object, object> state) {
			base.WriteState(state);
			// Only a positive ratio is written, so reading a state without the key falls back to
			// -1.
			if (WidthToHeight > 0.0) {
				state.Add("galposwtoh", WidthToHeight);
			}
			return (state);
		}


		public override void ReadState(Dictionary<object, object> state) {
			base.ReadState(state);
			if (state.ContainsKey("galposwtoh")) {
				WidthToHeight = Convert.ToDouble(state["galposwtoh"]);
			}
			else
				WidthToHeight = -1.0;
			return;
		}
	}
}
