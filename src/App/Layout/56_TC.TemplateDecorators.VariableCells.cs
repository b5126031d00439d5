using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace App.Layout {
	internal partial class FlowLayout : CanvasTool
	{
		/// <summary>
		/// Ends a drag. If the pointer is released over another cell, the two cells swap photos.
		/// The drag caches and the pressed state are then reset.
		/// </summary>
		public override void OnMouseUp(PreviewHost host, Point point, double scaleX, double scaleY, MouseButtonEventArgs args)
		{
			IsSelecting = ConstantTable.GetInt(0x5768) != 0;
			SharedHolder03.Invoke(host, InstanceHolder30.Get());
			if (ActiveElement >= ConstantTable.GetInt(0x576C))
			{
				RectItem activeItem = (RectItem)StaticHolder65.Invoke(Elements, ActiveElement);
				if (!activeItem.IsEmpty())
				{
					SharedHolder03.Invoke(host, InstanceHolder30.Get());
				}
				// Cursor modes matching either of these values skip the swap entirely; only other
				// modes can reach it.
				if ((int)Cursor != ConstantTable.GetInt(0x5770) && (int)Cursor != ConstantTable.GetInt(0x5774))
				{
					int targetIndex = FindItemIndexAtPoint(point, scaleX, scaleY);
					// Dropping on the same cell, or where no cell is found, swaps nothing.
					if (targetIndex >= ConstantTable.GetInt(0x5778) && ActiveElement != targetIndex)
					{
						RectItem sourceItem = (RectItem)StaticHolder65.Invoke(Elements, ActiveElement);
						if (!sourceItem.IsEmpty())
						{
							RectItem targetItem = (RectItem)StaticHolder65.Invoke(Elements, targetIndex);
							string sourcePath = sourceItem.ImagePath;
							sourceItem.ImagePath = targetItem.ImagePath;
							// Options are cleared on both cells so neither keeps settings made for
							// the other photo.
							sourceItem.ImageOptions = null;
							targetItem.ImagePath = sourcePath;
							targetItem.ImageOptions = null;
							// Selection follows the dragged photo to its new cell.
							ActiveElement = targetIndex;
						}
					}
				}
				PlaceItem(scaleX, scaleY);
			}
			// These are cleared on every release, even without an active cell, so the next drag
			// starts from empty caches.
			cachedColumns = null;
			cachedRows = null;
			cachedPages = null;
			bottomItems = null;
			Cursor = (StepCode)ConstantTable.GetInt(0x577C);
			// An item is selected only when the release lands on the same selectable index that
			// State recorded earlier.
			if (State >= ConstantTable.GetInt(0x5780) && State == FindSelectableIndexAtPoint(point, scaleX, scaleY))
			{
				ActiveTool.SelectItem(State);
			}
			State = ConstantTable.GetInt(0x5784);
		}

		/// <summary>
		/// Sets the cursor for the first cell whose scaled edge is within a tolerance of the point
		/// and whose span covers it. Where edges overlap, the first match in Elements order wins.
		/// </summary>
		public override void OnHoverPoint(PreviewHost host, Point point, double scaleX, double scaleY)
		{
			IEnumerator enumerator = SingletonHolder60.Invoke(Elements);
			try
			{
				while (StaticHolder92.Invoke(enumerator))
				{
					RectItem item = (RectItem)SingletonHolder16.Invoke(enumerator);
					if (InstanceHolder123.Get(DefaultInstanceHolder03.Get(ref item.bounds) * scaleX - StaticHolder54.Get(ref point)) < ConstantTable.GetDouble(0x5788))
					{
						if (DefaultInstanceHolder06.Get(ref item.bounds) * scaleY < SingletonHolder68.Get(ref point))
						{
							if ((DefaultInstanceHolder06.Get(ref item.bounds) + Holder39.Get(ref item.bounds)) * scaleY > SingletonHolder68.Get(ref point) && DefaultInstanceHolder03.Get(ref item.bounds) > ConstantTable.GetDouble(0x5790))
							{
								SharedHolder03.Invoke(host, InstanceHolder113.Get());
								return;
							}
						}
					}
					if (InstanceHolder123.Get(DefaultInstanceHolder06.Get(ref item.bounds) * scaleY - SingletonHolder68.Get(ref point)) < ConstantTable.GetDouble(0x5798))
					{
						if (DefaultInstanceHolder03.Get(ref item.bounds) * scaleX < StaticHolder54.Get(ref point))
						{
							if ((DefaultInstanceHolder03.Get(ref item.bounds) + InstanceHolder08.Get(ref item.bounds)) * scaleX > StaticHolder54.Get(ref point) && DefaultInstanceHolder06.Get(ref item.bounds) > ConstantTable.GetDouble(0x57A0))
							{
								SharedHolder03.Invoke(host, ServiceHolder20.Get());
								return;
							}
						}
					}
					// A miss on this cell resets the cursor before the next cell is tried.
					SharedHolder03.Invoke(host, InstanceHolder30.Get());
				}
			}
			finally
			{
				// Disposes the enumerator as a foreach would, including on the early returns.
				IDisposable disposable = enumerator as IDisposable;
				if (disposable != null)
				{
					ServiceHolder74.Invoke(disposable);
				}
			}
			// Also sets the cursor when Elements is empty.
			SharedHolder03.Invoke(host, InstanceHolder30.Get());
		}

		public override void UpdateLayout2()
		{
			if (ActiveElement >= ConstantTable.GetInt(0x57A8))
			{
				RectItem activeItem = (RectItem)StaticHolder65.Invoke(Elements, ActiveElement);
				// The overlay opens only for a non-empty active cell whose Anchor has the matching
				// value.
				if (!activeItem.IsEmpty() && (int)Anchor == ConstantTable.GetInt(0x57AC))
				{
					double distance = MeasureScaledDistance(LastTicks, CreatedTicks);
					double extent = MeasureExtent(LastTicks, CreatedTicks);
					Rect itemBounds = ExpandItemBounds(activeItem, distance, LastTicks, CreatedTicks);
					// Overlay bounds are the expanded cell bounds, grown by the extent on every
					// side.
					Rect overlayBounds = Logger.InflateRect(itemBounds, extent, extent);
					CellOverlay overlay = new CellOverlay();
					InstanceHolder050.Invoke(overlay, ActiveTool);
					overlay.Open(LoadBitmap(activeItem.ImagePath, ConstantTable.GetInt(0x57B0) != 0, ConstantTable.GetInt(0x57B4)), InstanceHolder08.Get(ref overlayBounds) / Holder39.Get(ref overlayBounds), activeItem.ImageOptions, ConstantTable.GetInt(0x57B8) != 0, (LevelCode)ConstantTable.GetInt(0x57BC), null);
				}
			}
		}
	}
}
