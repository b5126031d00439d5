/*
 * Keeps a list of RectItem regions in Elements, adds regions by splitting the active one, and maps
 * regions into scaled space for hit testing. ComputeItemBounds shrinks an item in place and
 * returns the leftover rectangle, which AddLayoutItem gives to a newly appended element. The
 * Measure methods derive a margin from the smallest scaled side of any item. The two Find methods
 * use that margin with ExpandItemBounds to turn a point back into an element index. Every element
 * is cast to RectItem, so any other element type would make these casts throw.
 */
using System;
using System.Collections;
using System.Windows;

namespace App.Layout
{
	internal partial class FlowLayout : CanvasTool
	{
		public const double PaddingRatio = 0.06;
		public const double Epsilon = 1e-08;
		public const double ClipThreshold = 0.0001;
		public const double GapRatio = 0.0025;

		private ArrayList cachedColumns;
		private ArrayList cachedRows;
		private ArrayList bottomItems;
		private ArrayList cachedPages;
		private ArrayList scaleSteps;
		private ArrayList overflowItems;
		private bool isCompact;
		private double lineSpacing;

		/// <summary>
		/// Seeds Elements with one RectItem whose bounds come from the constant table, and fills
		/// scaleSteps in a fixed order, so positions in that list stay stable.
		/// </summary>
		public FlowLayout()
		{
			Title = StringTable.GetString(10710);
			IsFlipped = ConstantTable.GetInt(22464) != 0;
			Elements.Add(new RectItem(null, new Rect(ConstantTable.GetDouble(22468), ConstantTable.GetDouble(22476), ConstantTable.GetDouble(22484), ConstantTable.GetDouble(22492))));
			cachedColumns = null;
			cachedRows = null;
			cachedPages = null;
			bottomItems = null;
			overflowItems = null;

			scaleSteps = new ArrayList();
			scaleSteps.Add(ConstantTable.GetDouble(22500));
			scaleSteps.Add(ConstantTable.GetDouble(22508));
			scaleSteps.Add(ConstantTable.GetDouble(22516));
			scaleSteps.Add(ConstantTable.GetDouble(22524));
			scaleSteps.Add(ConstantTable.GetDouble(22532));
			scaleSteps.Add(ConstantTable.GetDouble(22540));
			scaleSteps.Add(ConstantTable.GetDouble(22548));
			scaleSteps.Add(ConstantTable.GetDouble(22556));
			scaleSteps.Add(ConstantTable.GetDouble(22564));
		}

		public void SetCaption(string caption)
		{
		}

		/// <summary>
		/// Scans all elements and keeps the highest FitSize for the current LastTicks and
		/// CreatedTicks. The comparison is strict, so on a tie the earlier index wins. When the
		/// element count is at or below a table threshold, a table value is returned without
		/// scanning.
		/// </summary>
		public virtual int FindLargestItemIndex()
		{
			if (Elements.Count <= ConstantTable.GetInt(20628))
			{
				return ConstantTable.GetInt(20632);
			}

			int indexMax = ConstantTable.GetInt(20636);
			RectItem item = (RectItem) Elements[ConstantTable.GetInt(20640)];
			double maxSize = item.FitSize(LastTicks, CreatedTicks);
			for (int i = ConstantTable.GetInt(20644); i < Elements.Count; i += ConstantTable.GetInt(20648))
			{
				item = (RectItem) Elements[i];
				double itemSize = item.FitSize(LastTicks, CreatedTicks);
				if (itemSize > maxSize)
				{
					maxSize = itemSize;
					indexMax = i;
				}
			}
			return indexMax;
		}

		/// <summary>
		/// Splits the item's box: the item keeps the leading ratio share, and the returned
		/// rectangle starts right where that share ends. For example, with box Y 0.1, Height 0.5
		/// and ratio 0.4, the item keeps height 0.2 and the returned rectangle starts at Y 0.3.
		/// </summary>
		public Rect ComputeItemBounds(int index, bool useViewport, bool horizontal)
		{
			RectItem item = (RectItem) Elements[index];
			double ratio;
			Rect box = item.bounds;
			bool splitByWidth = ConstantTable.GetInt(20652) != 0;
			if (useViewport)
			{
				// The split axis is chosen by comparing Width times LastTicks with Height times
				// CreatedTicks, not by raw width and height.
				splitByWidth = item.bounds.Width * LastTicks < item.bounds.Height * CreatedTicks;
				ratio = IsHorizontal() ? ConstantTable.GetDouble(20676) : ConstantTable.GetDouble(20656) + Logger.GetScaleValue(ConstantTable.GetInt(20664)) / ConstantTable.GetDouble(20668);
			}
			else
			{
				splitByWidth = (horizontal ? 1 : 0) == ConstantTable.GetInt(20684);
				ratio = ConstantTable.GetDouble(20688);
			}
			if (splitByWidth)
			{
				item.bounds = new Rect(box.X, box.Y, box.Width, box.Height * ratio);
				// Cleared on every change to bounds, in both branches.
				item.nonOverriddenFocus = null;
				return new Rect(box.X, box.Y + (box.Height * ratio), box.Width, (ConstantTable.GetDouble(20696) - ratio) * box.Height);
			}
			item.bounds = new Rect(box.X, box.Y, box.Width * ratio, box.Height);
			item.nonOverriddenFocus = null;
			return new Rect(box.X + (box.Width * ratio), box.Y, (ConstantTable.GetDouble(20704) - ratio) * box.Width, box.Height);
		}

		public void ApplyHorizontal()
		{
			AddLayoutItem(ConstantTable.GetInt(20712) != 0);
		}

		public void ApplyVertical()
		{
			AddLayoutItem(ConstantTable.GetInt(20716) != 0);
		}

		public void AddLayoutItem(bool horizontal)
		{
			// Does nothing unless ActiveElement is at or above a table threshold. The new element
			// is appended at the end, so the indices of existing elements do not change.
			if (ActiveElement >= ConstantTable.GetInt(20720))
			{
				Rect bounds = ComputeItemBounds(ActiveElement, ConstantTable.GetInt(20724) != 0, horizontal);
				LayoutItem newItem = CreateElement();
				((RectItem) newItem).bounds = bounds;
				Elements.Add(newItem);
			}
		}

		public double MeasureMinimumDistance(double desiredWidth, double desiredHeight)
		{
			if (Elements.Count <= ConstantTable.GetInt(20728))
			{
				return ConstantTable.GetDouble(20732);
			}
			// The loop visits every element, this seed included. The result is the smallest of
			// desiredWidth times Width and desiredHeight times Height across all items.
			double minSide = desiredWidth * ((RectItem) Elements[ConstantTable.GetInt(20740)]).bounds.Width;
			double side;
			foreach (RectItem item in Elements)
			{
				side = desiredWidth * item.bounds.Width;
				if (side < minSide)
				{
					minSide = side;
				}
				side = desiredHeight * item.bounds.Height;
				if (side < minSide)
				{
					minSide = side;
				}
			}
			return minSide;
		}

		/// <summary>
		/// Each of the three variants scales that minimum by a different property (OffsetX, Opacity
		/// or OffsetY), with table factors for two of them.
		/// </summary>
		public double MeasureScaledDistance(double desiredWidth, double desiredHeight)
		{
			return MeasureMinimumDistance(desiredWidth, desiredHeight) * ConstantTable.GetDouble(20744) * OffsetX;
		}

		public double MeasureDistance(double desiredWidth, double desiredHeight)
		{
			return MeasureMinimumDistance(desiredWidth, desiredHeight) * Opacity;
		}

		public double MeasureExtent(double desiredWidth, double desiredHeight)
		{
			return MeasureMinimumDistance(desiredWidth, desiredHeight) * OffsetY * ConstantTable.GetDouble(20752);
		}

		/// <summary>
		/// Scales bounds by desiredWidth and desiredHeight, then insets each side by margin. Sides
		/// lying beyond the table limits use margin times a table factor instead. For example, with
		/// X 0.25, Width 0.5, desiredWidth 800 and margin 10 on both sides, the result has left 210
		/// and width 380.
		/// </summary>
		public Rect ExpandItemBounds(RectItem item, double margin, double desiredWidth, double desiredHeight)
		{
			double left = item.bounds.X < ConstantTable.GetDouble(20760) ? ConstantTable.GetDouble(20768) * margin : margin;
			double right = item.bounds.X + item.bounds.Width > ConstantTable.GetDouble(20776) ? ConstantTable.GetDouble(20784) * margin : margin;
			double top = item.bounds.Y < ConstantTable.GetDouble(20792) ? ConstantTable.GetDouble(20800) * margin : margin;
			double bottom = item.bounds.Y + item.bounds.Height > ConstantTable.GetDouble(20808) ? ConstantTable.GetDouble(20816) * margin : margin;
			return new Rect(item.bounds.X * desiredWidth + left, item.bounds.Y * desiredHeight + top, item.bounds.Width * desiredWidth - (left + right), item.bounds.Height * desiredHeight - (top + bottom));
		}

		/// <summary>
		/// Returns the first element, in list order, whose inset box contains the point, so on
		/// overlap the lower index wins.
		/// </summary>
		public int FindItemIndexAtPoint(Point currentMouse, double desiredWidth, double desiredHeight)
		{
			double margin = MeasureScaledDistance(desiredWidth, desiredHeight);
			int i = ConstantTable.GetInt(20824);
			while (i < Elements.Count)
			{
				RectItem item = (RectItem) Elements[i];
				Rect actualBox = ExpandItemBounds(item, margin, desiredWidth, desiredHeight);
				if (actualBox.Contains(currentMouse))
				{
					return i;
				}
				i += ConstantTable.GetInt(20828);
			}
			return ConstantTable.GetInt(20832);
		}

		/// <summary>
		/// Also requires hasItems() and a point inside ComputeImageRect of the inset box. A point
		/// inside the box but outside that image rectangle does not count as a hit.
		/// </summary>
		public int FindSelectableIndexAtPoint(Point currentMouse, double desiredWidth, double desiredHeight)
		{
			double margin = MeasureScaledDistance(desiredWidth, desiredHeight);
			for (int i = ConstantTable.GetInt(20836); i < Elements.Count; i += ConstantTable.GetInt(20840))
			{
				RectItem item = (RectItem) Elements[i];
				Rect actualBox = ExpandItemBounds(item, margin, desiredWidth, desiredHeight);
				if (actualBox.Contains(currentMouse))
				{
					if (item.hasItems())
					{
						Rect imageRect = ComputeImageRect(actualBox);
						if (imageRect.Contains(currentMouse))
						{
							return i;
						}
					}
				}
			}
			return ConstantTable.GetInt(20844);
		}
	}
}
