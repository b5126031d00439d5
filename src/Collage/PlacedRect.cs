/*
 * Supplies a comparer that orders image keys by their bitmaps' aspect ratio, widest first, and
 * PlacedRect, a PictureItem holding Bounds that it saves and restores under the "mopr" key
 * alongside the base state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using Newtonsoft.Json.Linq;

namespace Collage
{
	public class ImageAspectComparer : IComparer
	{
		/// <summary>
		/// Must be assigned before sorting, and every compared key must be present in it.
		/// </summary>
		public Dictionary<string, System.Windows.Media.Imaging.BitmapImage> Images;

		public ImageAspectComparer()
		{
		}

		int IComparer.Compare(Object x, Object y)
		{
			var xratio = Images[(string)x].Width * 1.0 / Images[(string)x].Height;
			var yratio = Images[(string)y].Width * 1.0 / Images[(string)y].Height;

			if (xratio > yratio)
			{
				return -1;
			}
			if (xratio < yratio)
			{
				return 1;
			}
			return 0;
		}
	}
}

namespace Collage
{
	internal class PlacedRect : PictureItem
	{
		public Rect Bounds;

		public PlacedRect()
			: base()
		{
		}

		public PlacedRect(string s, Rect r)
			: base(s)
		{
			Bounds = r;
		}

		/// <summary>
		/// Returns the larger of the two scaled sides; for example, Bounds of 0.5x0.25 in a 400x400
		/// area gives 200.
		/// </summary>
		public double MinScaledExtent(double w, double h)
		{
			double sw = w * Bounds.Width;
			double sh = h * Bounds.Height;

			if (sw >= sh)
				return sw;
			else
				return sh;
		}

		public double AspectRatio()
		{
			return Bounds.Width / Bounds.Height;
		}

		public override Dictionary<object, object> WriteState(Dictionary<object, object> jsonDict)
		{
			base.WriteState(jsonDict);

			jsonDict.Add("mopr", GeometryHelper.RectToDict(Bounds));

			return jsonDict;
		}

		public override void ReadState(Dictionary<object, object> jsonDict)
		{
			base.ReadState(jsonDict);
			// State without the key leaves Bounds unchanged, and the stored value must be a
			// JObject.
			if (jsonDict.ContainsKey("mopr"))
			{
				Bounds = GeometryHelper.DictToRect(((JObject)jsonDict["mopr"]).ToObject<Dictionary<object, object>>());
			}
		}
	}
}
