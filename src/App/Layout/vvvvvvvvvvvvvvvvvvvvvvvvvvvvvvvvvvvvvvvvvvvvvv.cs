using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using Newtonsoft.Json.Linq;

namespace App.Layout
{
	public class RectAspectComparer : System.Collections.IComparer
	{
		public RectAspectComparer()
		{
		}
		int System.Collections.IComparer.Compare(object first, object second)
		{
			if (((RectItem)first).AspectRatio() > ((RectItem)second).AspectRatio())
			{
				return ConstantTable.GetInt(0x582C);
			}

			if (((RectItem)first).AspectRatio() < ((RectItem)second).AspectRatio())
			{
				return ConstantTable.GetInt(0x5830);
			}

			return ConstantTable.GetInt(0x5834);
		}
	}

	public class ImageAspectComparer : System.Collections.IComparer
	{
		public System.Collections.Generic.Dictionary<string,System.Windows.Media.Imaging.BitmapImage> images;

		public ImageAspectComparer()
		{
		}

		/// <summary>
		/// Both arguments must be strings; any other type throws InvalidCastException.
		/// </summary>
		int System.Collections.IComparer.Compare(object first, object second)
		{
			double left = SharedHolder11.Invoke(Holder119.Invoke(images, (System.String)first)) * ConstantTable.GetDouble(0x5838) / ServiceHolder43.Invoke(Holder119.Invoke(images, (System.String)first));
			double right = SharedHolder11.Invoke(Holder119.Invoke(images, (System.String)second)) * ConstantTable.GetDouble(0x5840) / ServiceHolder43.Invoke(Holder119.Invoke(images, (System.String)second));
			if(left > right)
			{
				return ConstantTable.GetInt(0x5848);
			}

			if(left < right)
			{
				return ConstantTable.GetInt(0x584C);
			}

			return ConstantTable.GetInt(0x5850);
		}
	}

	internal class RectItem : LayoutItem
	{
		public RectItem()
		{
		}

		/// <summary>
		/// The path is handled by the base class; only bounds are set here.
		/// </summary>
		public RectItem(string path, Rect itemBounds) : base(path)
		{
			bounds = itemBounds;
		}

		/// <summary>
		/// Returns the larger of the two scaled values; a tie or a NaN first value returns the
		/// first. Example: scaleX 2 with 100 gives 200 and scaleY 3 with 50 gives 150, so the
		/// result is 200.
		/// </summary>
		public double FitSize(double scaleX, double scaleY)
		{
			double num = scaleX * InstanceHolder08.Get(ref bounds);
			double num2 = scaleY * Holder39.Get(ref bounds);
			if(!(num < num2))
			{
				return num;
			}

			return num2;
		}

		public double AspectRatio()
		{
			// A zero divisor gives infinity or NaN rather than an exception, because this is
			// double division.
			return InstanceHolder08.Get(ref bounds) / Holder39.Get(ref bounds);
		}

		public override Dictionary<object, object> SaveState(Dictionary<object, object> properties)
		{
			Dictionary<object, object> dictionary = base.SaveState(properties);
			// Bounds are written into the dictionary the caller passed, and that same dictionary
			// is returned.
			SingletonHolder26.Invoke(properties, StringTable.GetString(0x784E), Logger.RectToDictionary(bounds));
			return properties;
		}

		public override void LoadState(Dictionary<object, object> properties)
		{
			base.LoadState(properties);
			// Without the key, bounds keep their current value.
			if(InstanceHolder022.Invoke(properties, StringTable.GetString(0x784E)))
			{
				// The stored value must be a JObject, as produced by JSON parsing; anything else
				// throws InvalidCastException.
				bounds = Logger.DictionaryToRect(((JObject)ServiceHolder123.Invoke(properties,
					StringTable.GetString(0x784E))).ToObject<Dictionary<object, object>>());
			}
		}

		public Rect bounds;
	}
}
