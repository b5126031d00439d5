using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;

namespace App.Layout
{
	internal abstract partial class CanvasTool
	{
		private void DrawPageContent(ContainerVisual container, DrawingContext drawingContext, string path, bool loadFromFile, bool useOwnImage, Rect bounds, CallbackHandler handler, double opacity, double cornerRadius)
		{
			if (container != null && drawingContext != null)
			{
				throw InstanceHolder25.c1e2335350c6377d02a94d53c8e8c9c13(StringTable.c90f4ea89dd3f31809016cea7b4885564(25420));
			}
			if (container == null && drawingContext == null)
			{
				throw InstanceHolder25.c1e2335350c6377d02a94d53c8e8c9c13(StringTable.c90f4ea89dd3f31809016cea7b4885564(25523));
			}
			// Exactly one drawing target must be supplied: a container and a context together are
			// rejected above, and neither is rejected here. The image comes either from this
			// tool's own Image, loaded from ImagePath the first time it is needed, or from
			// LoadBitmap with the given path.
			BitmapImage image = null;
			if (useOwnImage)
			{
				if ((object)Image == null)
				{
					LoadImage(ImagePath);
				}
				image = Image;
			}
			else
			{
				image = LoadBitmap(path, ConstantTable.c00928cca449e24ec1827284b7245cebe(13104) != 0, ConstantTable.c00928cca449e24ec1827284b7245cebe(13108));
			}
			// The destination rect is scaled so that the part of the image picked by sourceRect
			// covers bounds. For example, a bounds measure of 200 with a source measure of 100 out
			// of an image measure of 400 gives 200 / (100 / 400) = 800. Height keeps the image's
			// own aspect ratio. The offsets shift the image back by the scaled source offset, so
			// the source corner lands on the bounds corner.
			Rect sourceRect = ComputeSourceRect(image, bounds, handler);
			double width = InstanceHolder08.c1e2335350c6377d02a94d53c8e8c9c13(ref bounds) / (InstanceHolder08.c1e2335350c6377d02a94d53c8e8c9c13(ref sourceRect) / SharedHolder11.cb7165ea8d6e2d44b82f0e32b5e976cf5(image));
			double height = width * (ServiceHolder43.cb7165ea8d6e2d44b82f0e32b5e976cf5(image) / SharedHolder11.cb7165ea8d6e2d44b82f0e32b5e976cf5(image));
			double left = DefaultInstanceHolder03.c1e2335350c6377d02a94d53c8e8c9c13(ref bounds) - DefaultInstanceHolder03.c1e2335350c6377d02a94d53c8e8c9c13(ref sourceRect) * width / SharedHolder11.cb7165ea8d6e2d44b82f0e32b5e976cf5(image);
			double top = DefaultInstanceHolder06.c1e2335350c6377d02a94d53c8e8c9c13(ref bounds) - DefaultInstanceHolder06.c1e2335350c6377d02a94d53c8e8c9c13(ref sourceRect) * height / ServiceHolder43.cb7165ea8d6e2d44b82f0e32b5e976cf5(image);
			Rect destRect = default(Rect);
			Holder143.c1e2335350c6377d02a94d53c8e8c9c13(ref destRect, left, top, width, height);
			// The bitmap is loaded again from path only after height is known, so that height can
			// serve as the decode size. This replaces the image even when useOwnImage chose Image
			// above.
			if (loadFromFile)
			{
				image = LoadBitmap(path, ConstantTable.c00928cca449e24ec1827284b7245cebe(13112) != 0, (int)height);
			}
			// The constant-table default radius is used unless cornerRadius reaches the
			// constant-table threshold.
			double radius = ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(13116);
			if (cornerRadius >= ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(13124))
			{
				radius = cornerRadius;
			}
			if (container != null)
			{
				// A new visual is built and drawn into. The bounds geometry with the chosen radius
				// is applied before the image is drawn and ended by the call after it.
				DrawingVisual visual = Holder134.c1e2335350c6377d02a94d53c8e8c9c13();
				DrawingContext context = SharedInstanceHolder19.cb7165ea8d6e2d44b82f0e32b5e976cf5(visual);
				try
				{
					SharedHolder17.cb7165ea8d6e2d44b82f0e32b5e976cf5(context, StaticHolder91.c1e2335350c6377d02a94d53c8e8c9c13(bounds, radius, radius));
					SharedHolder27.cb7165ea8d6e2d44b82f0e32b5e976cf5(context, image, destRect);
					ServiceHolder82.cb7165ea8d6e2d44b82f0e32b5e976cf5(context);
				}
				finally
				{
					// The call in finally runs on the context even when drawing throws.
					if (context != null)
					{
						ServiceHolder74.cb7165ea8d6e2d44b82f0e32b5e976cf5(context);
					}
				}
				// Opacity is set on the new visual, which is then added to the container. The
				// drawingContext path below never uses opacity.
				Holder38.cb7165ea8d6e2d44b82f0e32b5e976cf5(visual, opacity);
				SingletonHolder18.cb7165ea8d6e2d44b82f0e32b5e976cf5(ServiceHolder16.cb7165ea8d6e2d44b82f0e32b5e976cf5(container), visual);
			}
			else if (drawingContext != null)
			{
				SharedHolder17.cb7165ea8d6e2d44b82f0e32b5e976cf5(drawingContext, StaticHolder91.c1e2335350c6377d02a94d53c8e8c9c13(bounds, radius, radius));
				SharedHolder27.cb7165ea8d6e2d44b82f0e32b5e976cf5(drawingContext, image, destRect);
				ServiceHolder82.cb7165ea8d6e2d44b82f0e32b5e976cf5(drawingContext);
			}
		}

		/// <summary>
		/// This follows the same target rule and destination math as DrawPageContent, but it draws
		/// the given image without loading, corner geometry or a reload.
		/// </summary>
		private void DrawImage(ContainerVisual container, DrawingContext drawingContext, BitmapImage image, Rect bounds, CallbackHandler handler, double opacity)
		{
			if (container != null && drawingContext != null)
			{
				throw InstanceHolder25.c1e2335350c6377d02a94d53c8e8c9c13(StringTable.c90f4ea89dd3f31809016cea7b4885564(25618));
			}
			if (container == null && drawingContext == null)
			{
				throw InstanceHolder25.c1e2335350c6377d02a94d53c8e8c9c13(StringTable.c90f4ea89dd3f31809016cea7b4885564(25725));
			}
			Rect sourceRect = ComputeSourceRect(image, bounds, handler);
			double width = InstanceHolder08.c1e2335350c6377d02a94d53c8e8c9c13(ref bounds) / (InstanceHolder08.c1e2335350c6377d02a94d53c8e8c9c13(ref sourceRect) / SharedHolder11.cb7165ea8d6e2d44b82f0e32b5e976cf5(image));
			double height = width * (ServiceHolder43.cb7165ea8d6e2d44b82f0e32b5e976cf5(image) / SharedHolder11.cb7165ea8d6e2d44b82f0e32b5e976cf5(image));
			double left = DefaultInstanceHolder03.c1e2335350c6377d02a94d53c8e8c9c13(ref bounds) - DefaultInstanceHolder03.c1e2335350c6377d02a94d53c8e8c9c13(ref sourceRect) * width / SharedHolder11.cb7165ea8d6e2d44b82f0e32b5e976cf5(image);
			double top = DefaultInstanceHolder06.c1e2335350c6377d02a94d53c8e8c9c13(ref bounds) - DefaultInstanceHolder06.c1e2335350c6377d02a94d53c8e8c9c13(ref sourceRect) * height / ServiceHolder43.cb7165ea8d6e2d44b82f0e32b5e976cf5(image);
			Rect destRect = default(Rect);
			Holder143.c1e2335350c6377d02a94d53c8e8c9c13(ref destRect, left, top, width, height);
			if (container != null)
			{
				DrawingVisual visual = Holder134.c1e2335350c6377d02a94d53c8e8c9c13();
				DrawingContext context = SharedInstanceHolder19.cb7165ea8d6e2d44b82f0e32b5e976cf5(visual);
				try
				{
					SharedHolder27.cb7165ea8d6e2d44b82f0e32b5e976cf5(context, image, destRect);
				}
				finally
				{
					if (context != null)
					{
						ServiceHolder74.cb7165ea8d6e2d44b82f0e32b5e976cf5(context);
					}
				}
				Holder38.cb7165ea8d6e2d44b82f0e32b5e976cf5(visual, opacity);
				SingletonHolder18.cb7165ea8d6e2d44b82f0e32b5e976cf5(ServiceHolder16.cb7165ea8d6e2d44b82f0e32b5e976cf5(container), visual);
			}
			else if (drawingContext != null)
			{
				SharedHolder27.cb7165ea8d6e2d44b82f0e32b5e976cf5(drawingContext, image, destRect);
			}
		}

		/// <summary>
		/// Passing a null drawingContext here makes both targets null, so the private overload
		/// throws.
		/// </summary>
		public void DrawImage(DrawingContext drawingContext, BitmapImage image, Rect bounds, CallbackHandler handler, double opacity)
		{
			DrawImage(null, drawingContext, image, bounds, handler, opacity);
		}

		/// <summary>
		/// Passing a null container here makes both targets null, so the private overload throws.
		/// </summary>
		public void DrawImage(ContainerVisual container, BitmapImage image, Rect bounds, CallbackHandler handler, double opacity)
		{
			DrawImage(container, null, image, bounds, handler, opacity);
		}

		/// <summary>
		/// When the area is larger than BaseImage in both measures by constant-table margins, the
		/// result has BaseImage's size. It is offset by a constant from the area's x, and placed so
		/// that its far edge sits a constant short of the area's far edge on the y axis. Otherwise
		/// a fixed rect from the constant table is returned.
		/// </summary>
		public Rect ComputeImageRect(Rect area)
		{
			if (InstanceHolder08.c1e2335350c6377d02a94d53c8e8c9c13(ref area) > SharedHolder11.cb7165ea8d6e2d44b82f0e32b5e976cf5(BaseImage) + ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(13132) && Holder39.c1e2335350c6377d02a94d53c8e8c9c13(ref area) > ServiceHolder43.cb7165ea8d6e2d44b82f0e32b5e976cf5(BaseImage) + ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(13140))
			{
				return new Rect(DefaultInstanceHolder03.c1e2335350c6377d02a94d53c8e8c9c13(ref area) + ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(13148), DefaultInstanceHolder06.c1e2335350c6377d02a94d53c8e8c9c13(ref area) + Holder39.c1e2335350c6377d02a94d53c8e8c9c13(ref area) - ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(13156) - ServiceHolder43.cb7165ea8d6e2d44b82f0e32b5e976cf5(BaseImage), SharedHolder11.cb7165ea8d6e2d44b82f0e32b5e976cf5(BaseImage), ServiceHolder43.cb7165ea8d6e2d44b82f0e32b5e976cf5(BaseImage));
			}
			return new Rect(ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(13164), ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(13172), ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(13180), ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(13188));
		}

		/// <summary>
		/// Each listed property is assigned from other, and properties not listed keep their
		/// current values. A null other throws NullReferenceException on the first read.
		/// </summary>
		public void CopyFrom(CanvasTool other)
		{
			IsDirty = other.IsDirty;
			IsLocked = other.IsLocked;
			IsCached = other.IsCached;
			Mode = other.Mode;
			IsEnabled = other.IsEnabled;
			BackgroundColor = other.BackgroundColor;
			ImagePath = other.ImagePath;
			Image = other.Image;
			Background = other.Background;
			BorderColor = other.BorderColor;
			IsFlipped = other.IsFlipped;
			Left = other.Left;
			MinWidth = other.MinWidth;
			Margin = other.Margin;
			CreatedTicks = other.CreatedTicks;
			LastTicks = other.LastTicks;
			AccessedTicks = other.AccessedTicks;
			Pages = other.Pages;
			Opacity = other.Opacity;
		}

		/// <summary>
		/// With loadFromFile the bitmap is read through Logger using decodeSize. Otherwise it is
		/// looked up in ImageCache by path, and decodeSize is ignored.
		/// </summary>
		public BitmapImage LoadBitmap(string path, bool loadFromFile, int decodeSize)
		{
			if (loadFromFile)
			{
				Logger.c14971a81c059b9764dc54c34a3982f32();
				BitmapImage image = Logger.c93d70bc5e8311e129e8b168dfebbac94(path, ConstantTable.c00928cca449e24ec1827284b7245cebe(13196) != 0, decodeSize);
				return image;
			}
			return Holder119.cb7165ea8d6e2d44b82f0e32b5e976cf5(ImageCache, path);
		}

		/// <summary>
		/// The JSON text is produced from the settings map, with the Newtonsoft Formatting value
		/// taken from the constant table.
		/// </summary>
		public string ToJson(bool includeAll)
		{
			Dictionary<object, object> settings = BuildSettingsMap(includeAll);
			string result = InstanceHolder091.c1e2335350c6377d02a94d53c8e8c9c13(settings, (Formatting)ConstantTable.c00928cca449e24ec1827284b7245cebe(13200));
			return result;
		}

		/// <summary>
		/// A new empty dictionary is handed to Serialize, which fills it according to includeAll
		/// and returns the map that gets serialized.
		/// </summary>
		private Dictionary<object, object> BuildSettingsMap(bool includeAll)
		{
			Dictionary<object, object> settings = InstanceHolder02.c1e2335350c6377d02a94d53c8e8c9c13();
			return Serialize(settings, includeAll);
		}

		/// <summary>
		/// The includeAll flag comes from the constant table. The JSON text is turned into bytes by
		/// the object that InstanceHolder01 returns.
		/// </summary>
		public byte[] ToJsonBytes()
		{
			string text = ToJson(ConstantTable.c00928cca449e24ec1827284b7245cebe(13204) != 0);
			return SingletonHolder11.cb7165ea8d6e2d44b82f0e32b5e976cf5(InstanceHolder01.c1e2335350c6377d02a94d53c8e8c9c13(), text);
		}
	}
}
