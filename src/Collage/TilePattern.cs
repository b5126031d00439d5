/*
 * Lays out photos in a grid of hexagon, circle, diamond or triangle tiles sized to the page, and
 * draws and edits that grid. The cell size comes from the page's Width and Height and from
 * RowCount and ColumnCount, through IsAspectCompact, GetCellWidth and GetCellHeight. Gap, padding
 * and margin all scale from that cell size. FitGrid grows the grid, ReflowGrid shrinks it and
 * RebuildGrid restarts it from the seed, and each keeps PhotoItems in step through FillEmptyCells.
 * Each PhotoItems entry is cast to HexTilePattern and carries a row, a column, a picture path and
 * a placement. The mouse handlers share SelectedImageIndex, CurrentDragMode, PatternScaleY and
 * PickerSelectedIndex with RenderLayers, which reads the same state to draw drag previews and
 * icons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace Collage
{
	internal class TilePattern : CollageCanvas
	{
		/// <summary>
		/// Counts start at zero, so the FitGrid call seeds a grid and sizes it for whatever Width
		/// and Height the page has at construction.
		/// </summary>
		public TilePattern()
		{
			this.Caption = "hexagon";
			this.ShowIds = true;
			this.CornerRadius = 0.0;
			this.RowCount = 0;
			this.ColumnCount = 0;
			this.Shape = BorderKind.FlatHexagon;
			this.FitGrid();
		}

		public override void OnInitialize()
		{
			base.OnInitialize();
		}

		/// <summary>
		/// Example: for FlatHexagon with cellSize 100, index 2 gives 100 * 0.5 * √3 * 3 ≈ 259.8. FitGrid
		/// and ReflowGrid compare this against Height.
		/// </summary>
		public static double GetColumnExtent(int index, double cellSize, BorderKind shape)
		{
			if (shape == BorderKind.FlatHexagon || shape == BorderKind.Circle)
			{
				return cellSize * 0.5 * Math.Sqrt(3.0) * (double)(1 + index);
			}
			if (shape == BorderKind.PointyHexagon)
			{
				return cellSize * 0.5 * (1.0 + 3.0 * (double)index);
			}
			if (shape == BorderKind.Diamond)
			{
				return cellSize * 0.5 * Math.Sqrt(2.0) * (double)(1 + index);
			}
			if (shape == BorderKind.Triangle)
			{
				return cellSize * 0.5 * Math.Sqrt(3.0) * (double)index;
			}
			return 0.0;
		}

		/// <summary>
		/// Returns where the image picker of an empty tile is drawn. A central region of the tile
		/// bounds is chosen per shape, and the picker is pinned 5 px inside that region's top-left
		/// corner at the size of ImagePickerPressed. For Triangle, 0.3 of the shorter side is
		/// passed to GeometryHelper.InsetRect.
		/// </summary>
		public Rect GetInnerRect(Rect bounds)
		{
			Rect result = new Rect(0.0, 0.0, 0.0, 0.0);
			if (this.Shape == BorderKind.FlatHexagon)
			{
				result = new Rect(bounds.X + bounds.Width * 0.25, bounds.Y, bounds.Width * 0.5, bounds.Height);
			}
			else if (this.Shape == BorderKind.PointyHexagon)
			{
				result = new Rect(bounds.X, bounds.Y + bounds.Height * 0.25, bounds.Width, bounds.Height * 0.5);
			}
			else if (this.Shape == BorderKind.Circle)
			{
				result = GeometryHelper.InsetRect(bounds, 0.25 * bounds.Width, 0.25 * bounds.Height);
			}
			else if (this.Shape == BorderKind.Diamond)
			{
				result = new Rect(bounds.X + 0.25 * bounds.Width, bounds.Y + 0.25 * bounds.Height, 0.5 * bounds.Width, 0.5 * bounds.Height);
			}
			else if (this.Shape == BorderKind.Triangle)
			{
				double length = (bounds.Width < bounds.Height) ? bounds.Width : bounds.Height;
				result = GeometryHelper.InsetRect(bounds, 0.3 * length, 0.3 * length);
			}
			// Example: a FlatHexagon bounds of 200x173 gives a region 100 wide and 173 high. With
			// a 64x64 picker, both exceed 74, so the result is (X+55, Y+5, 64, 64). A smaller
			// region yields the zero rect, and no picker area is offered.
			if (result.Width > this.ImagePickerPressed.Width + 10.0 && result.Height > this.ImagePickerPressed.Height + 10.0)
			{
				return new Rect(result.X + 5.0, result.Y + 5.0, this.ImagePickerPressed.Width, this.ImagePickerPressed.Height);
			}
			return new Rect(0.0, 0.0, 0.0, 0.0);
		}

		/// <summary>
		/// The thresholds are 7/(3√3) ≈ 1.347 for FlatHexagon and Circle, 3√3/7 ≈ 0.742 for PointyHexagon, 1
		/// for Diamond and 2/√3 ≈ 1.155 for Triangle. Pages narrower than their ratio size cells from
		/// width and column count; others use height and row count. Any other shape reports false.
		/// </summary>
		public bool IsAspectCompact()
		{
			if (this.Shape == BorderKind.FlatHexagon || this.Shape == BorderKind.Circle)
			{
				return (double)this.Width * 1.0 / (double)this.Height < 7.0 / (3.0 * Math.Sqrt(3.0));
			}
			if (this.Shape == BorderKind.PointyHexagon)
			{
				return (double)this.Width * 1.0 / (double)this.Height < 3.0 * Math.Sqrt(3.0) / 7.0;
			}
			if (this.Shape == BorderKind.Diamond)
			{
				return (double)this.Width * 1.0 / (double)this.Height < 1.0;
			}
			return this.Shape == BorderKind.Triangle && (double)this.Width * 1.0 / (double)this.Height < 2.0 / Math.Sqrt(3.0);
		}

		/// <summary>
		/// With no grid the size is 0, which also makes the gap, padding and margin derived from it
		/// 0.
		/// </summary>
		public double GetCellSize(double width, double height)
		{
			if (this.RowCount == 0 || this.ColumnCount == 0)
			{
				return 0.0;
			}
			if (this.IsAspectCompact())
			{
				return this.GetCellWidth(width, this.ColumnCount);
			}
			return this.GetCellHeight(height, this.RowCount);
		}

		/// <summary>
		/// The result makes GetRowExtent(count, size, Shape) equal width exactly, so it is the
		/// inverse of that method for the current shape.
		/// </summary>
		public double GetCellWidth(double width, int count)
		{
			if (this.Shape == BorderKind.FlatHexagon || this.Shape == BorderKind.Circle)
			{
				// Example: width 1000 with 3 columns of FlatHexagon gives 1000 / (1.5 * 3 + 0.5) = 200.
				return width * 1.0 / (1.5 * (double)count + 0.5);
			}
			if (this.Shape == BorderKind.PointyHexagon)
			{
				return width * 2.0 / (Math.Sqrt(3.0) * (double)(count + 1));
			}
			if (this.Shape == BorderKind.Diamond)
			{
				return width * Math.Sqrt(2.0) / (double)(count + 1);
			}
			if (this.Shape == BorderKind.Triangle)
			{
				return width * 2.0 / (double)(count + 1);
			}
			return 0.0;
		}

		/// <summary>
		/// The result makes GetColumnExtent(count, size, Shape) equal height exactly, so it is the
		/// inverse of that method for the current shape.
		/// </summary>
		public double GetCellHeight(double height, int count)
		{
			if (this.Shape == BorderKind.FlatHexagon || this.Shape == BorderKind.Circle)
			{
				// Example: height 800 with 3 rows of FlatHexagon gives 1600 / (√3 * 4) ≈ 230.9.
				return 2.0 * height / (Math.Sqrt(3.0) * (double)(1 + count));
			}
			if (this.Shape == BorderKind.PointyHexagon)
			{
				return height * 2.0 / (3.0 * (double)count + 1.0);
			}
			if (this.Shape == BorderKind.Diamond)
			{
				return height * Math.Sqrt(2.0) / (double)(count + 1);
			}
			if (this.Shape == BorderKind.Triangle)
			{
				return height * 2.0 / (Math.Sqrt(3.0) * (double)count);
			}
			return 0.0;
		}

		/// <summary>
		/// Linear search of PhotoItems; the first tile at that position wins and null means no tile
		/// holds it yet.
		/// </summary>
		public HexTilePattern FindCell(int row, int column)
		{
			foreach (object obj in this.PhotoItems)
			{
				HexTilePattern tile = (HexTilePattern)obj;
				if (tile.RowIndex == row && tile.ColumnIndex == column)
				{
					return tile;
				}
			}
			return null;
		}

		public double GetGap(double width, double height)
		{
			double gap = this.GetCellSize(width, height) * this.Spacing;
			if (this.Shape == BorderKind.Triangle)
			{
				// Triangle gaps are 70% of the spacing the other shapes use.
				gap *= 0.7;
			}
			return gap;
		}

		/// <summary>
		/// Padding scales with CornerRadius, which the constructor sets to 0, so new canvases have
		/// no padding.
		/// </summary>
		public double GetPadding(double width, double height)
		{
			return this.GetCellSize(width, height) * this.CornerRadius;
		}

		/// <summary>
		/// Example: cell size 200 with StrokeWidth 0.1 gives a margin of 200 * 0.1 * 0.3 = 6.
		/// </summary>
		public double GetMargin(double width, double height)
		{
			return this.GetCellSize(width, height) * this.StrokeWidth * 0.3;
		}

		/// <summary>
		/// Example: for FlatHexagon with cellSize 100, index 2 gives 100 * (0.5 + 3) = 350. FitGrid and
		/// ReflowGrid compare this against Width.
		/// </summary>
		public static double GetRowExtent(int index, double cellSize, BorderKind shape)
		{
			if (shape == BorderKind.FlatHexagon || shape == BorderKind.Circle)
			{
				return cellSize * (0.5 + 1.5 * (double)index);
			}
			if (shape == BorderKind.PointyHexagon)
			{
				return cellSize * Math.Sqrt(3.0) * 0.5 * (1.0 + (double)index);
			}
			if (shape == BorderKind.Diamond)
			{
				return cellSize * 0.5 * Math.Sqrt(2.0) * (double)(1 + index);
			}
			if (shape == BorderKind.Triangle)
			{
				return cellSize * 0.5 * (1.0 + (double)index);
			}
			return 0.0;
		}

		/// <summary>
		/// Grows the grid by one step. From zero it seeds 2x2 for FlatHexagon to Circle and 1x1
		/// otherwise. After that, each call adds one column on a compact page and one row on any
		/// other. The other dimension then grows while one more line fits, because the new cell
		/// size is smaller. Neither count ever decreases here.
		/// </summary>
		public void FitGrid()
		{
			this.ClearSelection();
			if (this.IsAspectCompact())
			{
				if (this.ColumnCount == 0)
				{
					if (this.Shape == BorderKind.FlatHexagon || this.Shape == BorderKind.PointyHexagon || this.Shape == BorderKind.Circle)
					{
						this.ColumnCount = 2;
						this.RowCount = 2;
					}
					else
					{
						this.ColumnCount = 1;
						this.RowCount = 1;
					}
				}
				else
				{
					this.ColumnCount++;
				}
				// Example: a 1000x800 FlatHexagon page is compact (1.25 < 1.347). The seed 2x2
				// gives a cell size of 1000/3.5 ≈ 285.7, and GetColumnExtent(3) ≈ 989.7 is not
				// below 800, so rows stay 2. The next call makes 3 columns at size 200, where
				// extent(3) ≈ 692.8 adds a row and extent(4) ≈ 866 stops at 3x3.
				double cellSize = this.GetCellSize((double)this.Width, this.Height);
				while (TilePattern.GetColumnExtent(this.RowCount + 1, cellSize, this.Shape) < (double)this.Height)
				{
					this.RowCount++;
				}
			}
			else
			{
				if (this.RowCount == 0)
				{
					if (this.Shape == BorderKind.FlatHexagon || this.Shape == BorderKind.PointyHexagon || this.Shape == BorderKind.Circle)
					{
						this.ColumnCount = 2;
						this.RowCount = 2;
					}
					else
					{
						this.ColumnCount = 1;
						this.RowCount = 1;
					}
				}
				else
				{
					this.RowCount++;
				}
				double cellSize = this.GetCellSize((double)this.Width, this.Height);
				while (TilePattern.GetRowExtent(this.ColumnCount + 1, cellSize, this.Shape) < (double)this.Width)
				{
					this.ColumnCount++;
				}
			}
			this.FillEmptyCells();
		}

		public void ReflowGrid()
		{
			this.ClearSelection();
			bool isSquareLike = this.Shape == BorderKind.Diamond || this.Shape == BorderKind.Triangle;
			bool isHexLike = this.Shape == BorderKind.FlatHexagon || this.Shape == BorderKind.PointyHexagon || this.Shape == BorderKind.Circle;
			// Only a grid larger than the seed that FitGrid starts from (2x2 for FlatHexagon to Circle,
			// 1x1 otherwise) is shrunk, so one step down never goes below the seed.
			if ((isSquareLike && this.RowCount > 1 && this.ColumnCount > 1) || (isHexLike && this.RowCount > 2 && this.ColumnCount > 2))
			{
				// The candidate grid starts from the seed in the dimension that is recomputed, and
				// takes one less than the current count in the other.
				int rows;
				int columns;
				if (this.Shape == BorderKind.FlatHexagon || this.Shape == BorderKind.PointyHexagon || this.Shape == BorderKind.Circle)
				{
					rows = 2;
					columns = 2;
				}
				else
				{
					rows = 1;
					columns = 1;
				}
				if (this.IsAspectCompact())
				{
					columns = this.ColumnCount;
					columns--;
					// GetCellWidth is called with the reduced count directly, because GetCellSize
					// would still read the unchanged ColumnCount.
					double cellWidth = this.GetCellWidth(this.Width, columns);
					while (TilePattern.GetColumnExtent(rows + 1, cellWidth, this.Shape) < (double)this.Height)
					{
						rows++;
					}
				}
				else
				{
					rows = this.RowCount;
					rows--;
					double cellHeight = this.GetCellHeight((double)this.Height, rows);
					while (TilePattern.GetRowExtent(columns + 1, cellHeight, this.Shape) < (double)this.Width)
					{
						columns++;
					}
				}
				// IsValidCell bounds-checks against the current RowCount and ColumnCount, so only
				// positions inside both the old and the candidate grid are counted. The shrink is
				// applied only if they can still hold every image in ImageKeys.
				int filled = this.CountFilledIn(rows, columns);
				if (filled >= this.ImageKeys.Count)
				{
					this.RowCount = rows;
					this.ColumnCount = columns;
					// Tiles with a picture inside the new bounds are kept in place. Pictured tiles
					// outside are set aside for reassignment, and empty tiles are dropped so
					// FillEmptyCells can recreate them.
					ArrayList kept = new ArrayList();
					ArrayList moved = new ArrayList();
					foreach (object obj in this.PhotoItems)
					{
						HexTilePattern tile = (HexTilePattern)obj;
						if (!tile.IsPathEmpty())
						{
							if (tile.RowIndex < rows && tile.ColumnIndex < columns)
							{
								kept.Add(tile);
							}
							else
							{
								moved.Add(tile);
							}
						}
					}
					// Order matters: the list is rebuilt and refilled with blank cells first, so
					// GetSlotToFill has slots to hand out for the pictures that no longer fit.
					// Each of those pictures keeps its placement.
					this.PhotoItems.Clear();
					this.PhotoItems.AddRange(kept);
					this.FillEmptyCells();
					foreach (object obj2 in moved)
					{
						HexTilePattern movedTile = (HexTilePattern)obj2;
						PictureItem target = this.GetSlotToFill();
						target.PicturePath = movedTile.PicturePath;
						target.Placement = movedTile.Placement;
					}
				}
			}
		}

		/// <summary>
		/// Adds a blank tile for every usable position that has no tile. Existing tiles, including
		/// any outside the grid, are left untouched.
		/// </summary>
		public void FillEmptyCells()
		{
			for (int i = 0; i < this.RowCount; i++)
			{
				for (int j = 0; j < this.ColumnCount; j++)
				{
					if (this.IsValidCell(i, j) && this.FindCell(i, j) == null)
					{
						this.PhotoItems.Add(new HexTilePattern(null, i, j));
					}
				}
			}
		}

		public int GetFilledCount()
		{
			return this.CountFilledIn(this.RowCount, this.ColumnCount);
		}

		/// <summary>
		/// Counts usable positions, not pictures. Example: a 3x3 FlatHexagon grid has 5 usable
		/// positions, (0,0), (0,2), (1,1), (2,0) and (2,2), while a 3x3 Triangle grid has 9.
		/// </summary>
		public int CountFilledIn(int rows, int columns)
		{
			if (rows == 0 || columns == 0)
			{
				return 0;
			}
			int count = 0;
			for (int i = 0; i < rows; i++)
			{
				for (int j = 0; j < columns; j++)
				{
					if (this.IsValidCell(i, j))
					{
						count++;
					}
				}
			}
			return count;
		}

		public bool IsValidCell(int row, int column)
		{
			if (row >= 0 && row < this.RowCount && column >= 0 && column < this.ColumnCount)
			{
				if (this.Shape == BorderKind.FlatHexagon || this.Shape == BorderKind.PointyHexagon || this.Shape == BorderKind.Circle || this.Shape == BorderKind.Diamond)
				{
					bool rowEven = row % 2 == 0;
					bool columnEven = column % 2 == 0;
					// FlatHexagon to Diamond use a checkerboard: a cell exists only where row and column
					// have the same parity. So (0,0), (1,1) and (0,2) are cells and (0,1) is not,
					// and a 2x2 grid holds 2 cells. Triangle uses every position.
					return (rowEven && columnEven) || (!rowEven && !columnEven);
				}
				if (this.Shape == BorderKind.Triangle)
				{
					return true;
				}
			}
			// Positions outside the grid, and any shape other than the five listed, are never
			// cells.
			return false;
		}

		/// <summary>
		/// Returns the PhotoItems index of the first tile whose inset outline, built with zero
		/// padding, contains the point, or -1. Earlier tiles win where outlines overlap.
		/// </summary>
		public int HitTestItem(Point point, double width, double height)
		{
			double gap = this.GetGap(width, height);
			for (int i = 0; i < this.PhotoItems.Count; i++)
			{
				Geometry geometry = ((HexTilePattern)this.PhotoItems[i]).CreateInsetGeometry(gap, this.GetCellSize(width, height), 0.0, width, height, this.RowCount, this.ColumnCount, this.Shape);
				if (geometry.FillContains(point))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Hits only an empty tile whose outline contains the point and whose picker rect from
		/// GetInnerRect does too. A tile too small for a picker cannot be hit here.
		/// </summary>
		public int HitTestLabel(Point point, double width, double height)
		{
			double gap = this.GetGap(width, height);
			double margin = this.GetMargin(width, height);
			double cellSize = this.GetCellSize(width, height);
			for (int i = 0; i < this.PhotoItems.Count; i++)
			{
				HexTilePattern tile = (HexTilePattern)this.PhotoItems[i];
				Rect rect = tile.GetPatternBounds(gap, margin, cellSize, width, height, this.RowCount, this.ColumnCount, this.Shape);
				if (tile.CreateInsetGeometry(gap, this.GetCellSize(width, height), 0.0, width, height, this.RowCount, this.ColumnCount, this.Shape).FillContains(point) && tile.IsPathEmpty() && this.GetInnerRect(rect).Contains(point))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// The centre is the average of the tile's points. The move icon goes 80 px and the zoom
		/// icon 112 px right of it, both vertically centred on it.
		/// </summary>
		public void UpdateLabelPosition(double width, double height)
		{
			if (this.SelectedImageIndex < 0)
			{
				return;
			}
			HexTilePattern tile = (HexTilePattern)this.PhotoItems[this.SelectedImageIndex];
			ArrayList points = tile.GetTilePoints(this.GetCellSize(width, height), width, height, this.RowCount, this.ColumnCount, this.Shape);
			double sumX = 0.0;
			double sumY = 0.0;
			for (int i = 0; i < points.Count; i++)
			{
				Point point = (Point)points[i];
				sumX += point.X;
				sumY += point.Y;
			}
			Point center = new Point(sumX / (double)points.Count, sumY / (double)points.Count);
			// Near the right edge the icons are placed to the left instead. Example: width 1000
			// and centre X 900 fails 900 < 840, so the move icon starts at 820 and the zoom icon
			// at 788.
			if (center.X < width - 160.0)
			{
				this.TranslateIconPosition = new Point(center.X + 80.0, center.Y - this.MoveIcon.Height / 2.0);
				this.ZoomIconPosition = new Point(center.X + 112.0, center.Y - this.ScaleIcon.Height / 2.0);
				return;
			}
			this.TranslateIconPosition = new Point(center.X - 80.0, center.Y - this.MoveIcon.Height / 2.0);
			this.ZoomIconPosition = new Point(center.X - 112.0, center.Y - this.ScaleIcon.Height / 2.0);
		}

		/// <summary>
		/// Adds the grid dimensions and the shape, as an int, to the base save data under three
		/// keys that ReadSaveData reads back.
		/// </summary>
		public override Dictionary<object, object> WriteSaveData(Dictionary<object, object> data, bool forExport)
		{
			base.WriteSaveData(data, forExport);
			data.Add("hxrc", this.RowCount);
			data.Add("hxcc", this.ColumnCount);
			data.Add("hxexsh", (int)this.Shape);
			return data;
		}

		public override void ReadSaveData(Dictionary<object, object> data)
		{
			base.ReadSaveData(data);
			if (data.ContainsKey("hxrc"))
			{
				// Each value is unboxed as long, so the dictionary must carry these numbers as
				// Int64; a boxed int here would throw InvalidCastException. A missing count key
				// leaves the current count as it is.
				this.RowCount = (int)((long)data["hxrc"]);
			}
			if (data.ContainsKey("hxcc"))
			{
				this.ColumnCount = (int)((long)data["hxcc"]);
			}
			if (data.ContainsKey("hxexsh"))
			{
				this.Shape = (BorderKind)((int)((long)data["hxexsh"]));
				return;
			}
			// A save without the shape key falls back to FlatHexagon, the same shape the constructor
			// starts with.
			this.Shape = BorderKind.FlatHexagon;
		}

		/// <summary>
		/// Every PhotoItems entry is cast to HexTilePattern throughout this class, so new items
		/// must be of that type.
		/// </summary>
		public override PictureItem CreatePhotoItem()
		{
			return new HexTilePattern();
		}

		public override void LoadItems(ArrayList paths, Dictionary<string, BitmapImage> images)
		{
			this.ClearSelection();
			if (paths != null && paths.Count != 0)
			{
				// With no tiles yet, the counts are zeroed so FitGrid starts again from the seed.
				if (this.PhotoItems.Count <= 0)
				{
					this.RowCount = 0;
					this.ColumnCount = 0;
				}
				// The grid grows until its usable positions cover both the images already loaded
				// and the new ones.
				int required = this.ImageKeys.Count + paths.Count;
				while (this.GetFilledCount() < required)
				{
					this.FitGrid();
				}
				foreach (object obj in paths)
				{
					string path = (string)obj;
					PictureItem item = this.GetSlotToFill();
					item.PicturePath = path;
					item.Placement = null;
				}
				// Each path is registered after the slots are filled. images must hold every path,
				// or the dictionary indexer throws KeyNotFoundException.
				foreach (object obj2 in paths)
				{
					string text = (string)obj2;
					this.ImageKeys.Add(text);
					this.ImageCache[text] = images[text];
				}
				return;
			}
		}

		/// <summary>
		/// Removes the images at the given ImageKeys indices. Tiles showing them become empty, but
		/// stay in the grid.
		/// </summary>
		public override void ApplyImageKeys(ArrayList indices)
		{
			if (indices != null && indices.Count != 0 && this.ImageKeys != null && this.ImageKeys.Count > 0)
			{
				// Sorting changes the caller's list and lets the two end checks stand for the
				// whole range.
				indices.Sort();
				if ((int)indices[0] < this.ImageKeys.Count && (int)indices[indices.Count - 1] < this.ImageKeys.Count)
				{
					// The key strings are collected before anything is removed, since removing by
					// index would shift every later index.
					ArrayList removed = new ArrayList();
					foreach (object obj in indices)
					{
						int index = (int)obj;
						removed.Add(this.ImageKeys[index]);
					}
					for (int i = 0; i < this.PhotoItems.Count; i++)
					{
						HexTilePattern tile = (HexTilePattern)this.PhotoItems[i];
						if (removed.Contains(tile.PicturePath))
						{
							tile.PicturePath = null;
							tile.Placement = null;
						}
					}
					foreach (object obj2 in removed)
					{
						string text = (string)obj2;
						this.ImageKeys.Remove(text);
						this.ImageCache.Remove(text);
					}
				}
			}
		}

		/// <summary>
		/// Draws tiles into one shadowed layer and adds it to parent, then draws the drag grid, the
		/// dragged preview or the move and zoom icons straight onto parent, so these get no shadow.
		/// </summary>
		public override void RenderLayers(ContainerVisual parent, double width, double height, double visibleTop, double visibleHeight, bool isExport, BackgroundWorker worker, double progressStart, double progressRange)
		{
			if (this.PhotoItems.Count <= 0)
			{
				return;
			}
			ContainerVisual layer = new ContainerVisual();
			double shadowExtent = 0.0;
			if (this.ShowIds)
			{
				DropShadowEffect shadow = new DropShadowEffect();
				// Shadow sizes are relative to a 2400-px-wide page. Example: width 1200 and
				// ShadowOffsetX 0.5 give an X offset of 0.5 * 0.5 * 30 = 7.5.
				shadow.BlurRadius = this.ShadowBlur * 30.0 * (width / 2400.0);
				shadow.Opacity = 0.7;
				double offsetX = this.ShadowOffsetX * (width / 2400.0) * 30.0;
				double offsetY = this.ShadowOffsetY * (width / 2400.0) * 30.0;
				// The larger offset widens the vertical culling band below, so shadows from tiles
				// just off-screen still draw.
				shadowExtent = (offsetX > offsetY) ? offsetX : offsetY;
				// Converts the offset vector to a direction in degrees, with depth as its length.
				shadow.Direction = Math.Atan2(offsetY, offsetX) * 57.29577951308232;
				shadow.ShadowDepth = Math.Sqrt(offsetX * offsetX + offsetY * offsetY);
				if (isExport)
				{
					shadow.RenderingBias = RenderingBias.Quality;
				}
				else
				{
					shadow.RenderingBias = RenderingBias.Performance;
				}
				layer.Effect = shadow;
			}
			double padding = this.GetPadding(width, height);
			double gap = this.GetGap(width, height);
			double margin = this.GetMargin(width, height);
			double opacity = 1.0;
			double cellSize = this.GetCellSize(width, height);
			// While panning or zooming, the selected picture is drawn whole under everything else,
			// and the other tiles are dimmed to 20%.
			if (this.SelectedImageIndex >= 0 && (this.CurrentDragMode == OneBasedLevel.Pan || this.CurrentDragMode == OneBasedLevel.Zoom) && !isExport)
			{
				HexTilePattern selected = (HexTilePattern)this.PhotoItems[this.SelectedImageIndex];
				if (!selected.IsPathEmpty())
				{
					Rect selectedBounds = selected.GetPatternBounds(gap, margin, cellSize, width, height, this.RowCount, this.ColumnCount, this.Shape);
					this.DrawFullImageToVisual(layer, this.GetImage(selected.PicturePath, isExport, -1), selectedBounds, selected.Placement, 1.0);
					opacity = 0.2;
				}
			}
			Rect selectedRect = default(Rect);
			for (int i = 0; i < this.PhotoItems.Count; i++)
			{
				// Example: progressStart 20, progressRange 60, 5 tiles and i = 2 report 20 + 60 *
				// 0.4 = 44.
				if (worker != null & isExport && this.PhotoItems.Count > 0)
				{
					worker.ReportProgress((int)(progressStart + progressRange * ((double)i / (double)this.PhotoItems.Count)));
				}
				HexTilePattern tile = (HexTilePattern)this.PhotoItems[i];
				Geometry geometry = tile.CreateInsetGeometry(gap, cellSize, padding, width, height, this.RowCount, this.ColumnCount, this.Shape);
				Rect bounds = tile.GetPatternBounds(gap, margin, cellSize, width, height, this.RowCount, this.ColumnCount, this.Shape);
				// Tiles are skipped unless their bounds reach the visible band, padded by 1 px
				// plus ten times the shadow extent.
				if (bounds.Y + bounds.Height >= visibleTop - 1.0 - 10.0 * shadowExtent && bounds.Y <= visibleTop + visibleHeight + 1.0 + 10.0 * shadowExtent)
				{
					if (!tile.IsPathEmpty())
					{
						// The padded outline is filled in BorderColor, and the picture, clipped by
						// the margin-aware geometry, is drawn on top, so the border shows as the
						// band between them.
						if (margin > 0.0)
						{
							DrawingVisual borderVisual = new DrawingVisual();
							using (DrawingContext drawingContext = borderVisual.RenderOpen())
							{
								SolidColorBrush brush = new SolidColorBrush(Color.FromArgb((byte)(255.0 * opacity), this.BorderColor.R, this.BorderColor.G, this.BorderColor.B));
								drawingContext.DrawGeometry(brush, null, geometry);
							}
							layer.Children.Add(borderVisual);
						}
						// During a pan or zoom the selected tile's clipped picture is left out,
						// because the full preview drawn earlier stands in for it.
						if (this.SelectedImageIndex != i || (this.CurrentDragMode != OneBasedLevel.Pan && this.CurrentDragMode != OneBasedLevel.Zoom) || isExport)
						{
							Geometry clip = tile.CreateGeometry(gap, margin, cellSize, padding, width, height, this.RowCount, this.ColumnCount, this.Shape);
							DrawingVisual photoVisual = new DrawingVisual();
							photoVisual.Clip = clip;
							this.DrawPhotoToVisual(photoVisual, tile.PicturePath, isExport, false, bounds, tile.Placement, opacity, padding - margin);
							layer.Children.Add(photoVisual);
						}
					}
					else if (!isExport)
					{
						// Empty tiles are drawn only on screen: a white 2-px dash under a gray
						// 1-px dash, so the outline shows on light and dark backgrounds.
						DrawingVisual emptyVisual = new DrawingVisual();
						using (DrawingContext drawingContext2 = emptyVisual.RenderOpen())
						{
							Pen pen = new Pen(Brushes.White, 2.0);
							pen.DashStyle = DashStyles.Dash;
							Pen pen2 = new Pen(Brushes.Gray, 1.0);
							pen2.DashStyle = DashStyles.Dash;
							drawingContext2.DrawGeometry(null, pen, geometry);
							drawingContext2.DrawGeometry(null, pen2, geometry);
						}
						layer.Children.Add(emptyVisual);
						if (!tile.HidePicker)
						{
							Rect pickerRect = this.GetInnerRect(bounds);
							this.DrawImagePicker(pickerRect, tile.ToFill, layer);
						}
					}
					// selectedRect keeps the selected tile's bounds for the drag preview; it stays
					// the default rect if that tile was culled.
					if (!isExport && this.SelectedImageIndex == i)
					{
						selectedRect = bounds;
						DrawingVisual selectionVisual = new DrawingVisual();
						using (DrawingContext drawingContext3 = selectionVisual.RenderOpen())
						{
							drawingContext3.DrawGeometry(null, new Pen(Brushes.White, 2.5), geometry);
							drawingContext3.DrawGeometry(null, new Pen(Brushes.Blue, 1.5), geometry);
						}
						layer.Children.Add(selectionVisual);
					}
				}
			}
			parent.Children.Add(layer);
			if (this.SelectedImageIndex >= 0 && !isExport)
			{
				HexTilePattern selectedTile = (HexTilePattern)this.PhotoItems[this.SelectedImageIndex];
				// A press that is neither pan nor zoom is a drag. The grid of every usable cell is
				// drawn, and the picture follows the pointer at 70% opacity.
				if (this.IsMouseDown && this.CurrentDragMode != OneBasedLevel.Pan && this.CurrentDragMode != OneBasedLevel.Zoom)
				{
					ContainerVisual gridLayer = new ContainerVisual();
					for (int j = 0; j < this.RowCount; j++)
					{
						for (int k = 0; k < this.ColumnCount; k++)
						{
							if (this.IsValidCell(j, k))
							{
								HexTilePattern cell = new HexTilePattern(null, j, k);
								Geometry cellGeometry = cell.CreateInsetGeometry(gap, cellSize, 0.0, width, height, this.RowCount, this.ColumnCount, this.Shape);
								DrawingVisual cellVisual = new DrawingVisual();
								using (DrawingContext drawingContext4 = cellVisual.RenderOpen())
								{
									Pen pen3 = new Pen(Brushes.White, 2.0);
									Pen pen4 = new Pen(Brushes.Gray, 1.0);
									drawingContext4.DrawGeometry(null, pen3, cellGeometry);
									drawingContext4.DrawGeometry(null, pen4, cellGeometry);
								}
								gridLayer.Children.Add(cellVisual);
							}
						}
					}
					parent.Children.Add(gridLayer);
					if (!selectedTile.IsPathEmpty())
					{
						Rect draggedRect = new Rect(selectedRect.X + (this.CurrentPoint.X - this.PressPoint.X), selectedRect.Y + (this.CurrentPoint.Y - this.PressPoint.Y), selectedRect.Width, selectedRect.Height);
						this.DrawPhotoToVisualScaled(parent, selectedTile.PicturePath, isExport, false, draggedRect, selectedTile.Placement, 0.7);
					}
				}
				else
				{
					HexTilePattern iconTile = (HexTilePattern)this.PhotoItems[this.SelectedImageIndex];
					// The icons appear only when the selected tile has a picture and ImageScale is
					// VisibilityState.FillCells. Each icon hides while the other one is being
					// dragged.
					if (!iconTile.IsPathEmpty() && this.ImageScale == VisibilityState.FillCells)
					{
						if (!this.IsMouseDown || this.CurrentDragMode == OneBasedLevel.Pan)
						{
							// Point is a struct, so this offsets a copy; the stored icon positions
							// change only in UpdateLabelPosition.
							Point point = this.TranslateIconPosition;
							if (this.IsMouseDown && this.CurrentDragMode == OneBasedLevel.Pan)
							{
								point.X += this.CurrentPoint.X - this.PressPoint.X;
								point.Y += this.CurrentPoint.Y - this.PressPoint.Y;
							}
							DrawingVisual moveVisual = new DrawingVisual();
							using (DrawingContext drawingContext5 = moveVisual.RenderOpen())
							{
								drawingContext5.DrawImage(this.MoveIcon, new Rect(point.X, point.Y, this.MoveIcon.Width, this.MoveIcon.Height));
							}
							parent.Children.Add(moveVisual);
						}
						if (!this.IsMouseDown || this.CurrentDragMode == OneBasedLevel.Zoom)
						{
							Point point2 = this.ZoomIconPosition;
							if (this.IsMouseDown && this.CurrentDragMode == OneBasedLevel.Zoom)
							{
								point2.X += this.CurrentPoint.X - this.PressPoint.X;
								point2.Y += this.CurrentPoint.Y - this.PressPoint.Y;
							}
							DrawingVisual scaleVisual = new DrawingVisual();
							using (DrawingContext drawingContext6 = scaleVisual.RenderOpen())
							{
								drawingContext6.DrawImage(this.ScaleIcon, new Rect(point2.X, point2.Y, this.ScaleIcon.Width, this.ScaleIcon.Height));
							}
							parent.Children.Add(scaleVisual);
						}
					}
				}
			}
		}

		/// <summary>
		/// Pictures and placements stay with their tiles, so shuffling the tiles moves pictures to
		/// new positions.
		/// </summary>
		public override void ResetLayout()
		{
			this.ClearSelection();
			if (this.PhotoItems.Count <= 0)
			{
				return;
			}
			List<PictureItem> list = new List<PictureItem>();
			foreach (object obj in this.PhotoItems)
			{
				list.Add((PictureItem)obj);
			}
			// Shuffle reorders the tiles, and they are then assigned to usable positions in
			// row-major order. The indexing assumes PhotoItems holds at least one tile per usable
			// position.
			list = GeometryHelper.Shuffle<PictureItem>(list);
			this.PhotoItems.Clear();
			foreach (PictureItem value in list)
			{
				this.PhotoItems.Add(value);
			}
			int index = 0;
			for (int i = 0; i < this.RowCount; i++)
			{
				for (int j = 0; j < this.ColumnCount; j++)
				{
					if (this.IsValidCell(i, j))
					{
						HexTilePattern tile = (HexTilePattern)this.PhotoItems[index];
						index++;
						tile.RowIndex = i;
						tile.ColumnIndex = j;
					}
				}
			}
		}

		/// <summary>
		/// Removes the selected tile's picture from the canvas through ApplyImageKeys, leaving that
		/// tile empty.
		/// </summary>
		public override void RefreshView()
		{
			if (this.SelectedImageIndex >= 0)
			{
				PictureItem item = (PictureItem)this.PhotoItems[this.SelectedImageIndex];
				if (!item.IsPathEmpty())
				{
					int value = this.ImageKeys.IndexOf(((HexTilePattern)this.PhotoItems[this.SelectedImageIndex]).PicturePath);
					ArrayList arrayList = new ArrayList();
					arrayList.Add(value);
					this.ApplyImageKeys(arrayList);
				}
			}
		}

		/// <summary>
		/// 0 makes the page landscape and 1 makes it portrait, swapping Width and Height and
		/// rebuilding only when needed. Other values do nothing.
		/// </summary>
		public override void SetOrientation(int orientation)
		{
			this.ClearSelection();
			if (orientation == 0)
			{
				if (this.Height > this.Width)
				{
					int num = this.Height;
					this.Height = this.Width;
					this.Width = num;
					this.RebuildGrid();
					return;
				}
			}
			else if (orientation == 1 && this.Height < this.Width)
			{
				int num2 = this.Height;
				this.Height = this.Width;
				this.Width = num2;
				this.RebuildGrid();
			}
		}

		/// <summary>
		/// Any size change rebuilds the grid so the cell counts fit the new page.
		/// </summary>
		public override void ApplyDimensions(PrintSize size)
		{
			base.ApplyDimensions(size);
			this.RebuildGrid();
		}

		/// <summary>
		/// Does nothing when the shape is unchanged.
		/// </summary>
		public void SetShape(BorderKind shape)
		{
			if (shape == this.Shape)
			{
				return;
			}
			this.Shape = shape;
			// The grid is rebuilt for the new shape first. Placements carried over by RebuildGrid
			// are then cleared, since they were framed for the old outline, and the tiles are
			// shuffled.
			this.RebuildGrid();
			foreach (object obj in this.PhotoItems)
			{
				((HexTilePattern)obj).Placement = null;
			}
			this.ResetLayout();
		}

		/// <summary>
		/// Discards every tile and grows a fresh grid from the seed until it holds all ImageKeys.
		/// The keys come back in ShuffleImageKeys order, and placements are copied from the old
		/// tiles by path.
		/// </summary>
		public void RebuildGrid()
		{
			ArrayList previous = new ArrayList();
			foreach (object obj in this.PhotoItems)
			{
				previous.Add((PictureItem)obj);
			}
			this.ColumnCount = 0;
			this.RowCount = 0;
			this.PhotoItems.Clear();
			this.FitGrid();
			int count = this.ImageKeys.Count;
			while (this.GetFilledCount() < count)
			{
				this.FitGrid();
			}
			ArrayList keys = this.ShuffleImageKeys();
			foreach (object obj2 in keys)
			{
				string text = (string)obj2;
				PictureItem item = this.GetSlotToFill();
				item.PicturePath = text;
				// If several old tiles share a path, the last match sets the placement.
				foreach (object obj3 in previous)
				{
					PictureItem old = (PictureItem)obj3;
					if (!old.IsPathEmpty() && old.PicturePath.Equals(text))
					{
						item.Placement = old.Placement;
					}
				}
			}
		}

		public override void OnMouseDown(CollageCanvas2 canvas, Point point, double width, double height, MouseButtonEventArgs e)
		{
			// None is the idle mode. A press on the move icon selects Pan, which pans
			// through Shift, and a press on the zoom icon selects Zoom, which sets Scale.
			this.CurrentDragMode = OneBasedLevel.None;
			// The icon tests use PressPoint, while tile hit tests use point.
			if (this.SelectedImageIndex >= 0)
			{
				HexTilePattern tile = (HexTilePattern)this.PhotoItems[this.SelectedImageIndex];
				if (!tile.IsPathEmpty())
				{
					if (new Rect(this.TranslateIconPosition.X, this.TranslateIconPosition.Y, this.MoveIcon.Width, this.MoveIcon.Height).Contains(this.PressPoint))
					{
						this.CurrentDragMode = OneBasedLevel.Pan;
						canvas.Cursor = Cursors.Hand;
					}
					else if (new Rect(this.ZoomIconPosition.X, this.ZoomIconPosition.Y, this.ScaleIcon.Width, this.ScaleIcon.Height).Contains(this.PressPoint))
					{
						this.CurrentDragMode = OneBasedLevel.Zoom;
						canvas.Cursor = Cursors.Hand;
					}
				}
			}
			// A press outside both icons selects, toggles or clears the tile selection. A double
			// click (ClickCount > 1) changes nothing.
			if (this.CurrentDragMode != OneBasedLevel.Pan && this.CurrentDragMode != OneBasedLevel.Zoom)
			{
				int index = this.HitTestItem(point, width, height);
				if (index < 0)
				{
					this.ClearImageSelection();
				}
				else if (e.ClickCount == 1)
				{
					// Ctrl-click on the tile already selected deselects it; any other single click
					// selects the tile under the point.
					if (this.SelectedImageIndex != index || (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl)))
					{
						PictureItem item = (PictureItem)this.PhotoItems[index];
						this.ClearTextSelection();
						this.SelectedImageIndex = index;
						if (!item.IsPathEmpty())
						{
							this.UpdateLabelPosition(width, height);
							canvas.Cursor = Cursors.Hand;
						}
					}
					else
					{
						this.ClearImageSelection();
					}
				}
			}
			// PatternScaleY holds the scale at press time and serves as the baseline for zooming
			// in OnMouseMove.
			if (this.SelectedImageIndex >= 0)
			{
				PictureItem selected = (PictureItem)this.PhotoItems[this.SelectedImageIndex];
				if (selected.Placement != null)
				{
					this.PatternScaleY = selected.Placement.Scale;
				}
			}
			// Remembered so OnMouseUp opens the picker only for the same tile.
			this.PickerSelectedIndex = this.HitTestLabel(point, width, height);
		}

		public override void OnMouseMove(CollageCanvas2 canvas, Point point, double width, double height)
		{
			// RenderLayers reads IsMouseDown to choose between the drag preview and the icons.
			this.IsMouseDown = true;
			if (this.SelectedImageIndex >= 0)
			{
				double gap = this.GetGap(width, height);
				double margin = this.GetMargin(width, height);
				double cellSize = this.GetCellSize(width, height);
				HexTilePattern tile = (HexTilePattern)this.PhotoItems[this.SelectedImageIndex];
				Rect rect = tile.GetTileBounds(cellSize, width, height, this.RowCount, this.ColumnCount, this.Shape);
				// The picture area is the tile bounds less the gap on each side.
				double innerWidth = rect.Width - 2.0 * gap;
				double innerHeight = rect.Height - 2.0 * gap;
				if (this.CurrentDragMode == OneBasedLevel.Pan || this.CurrentDragMode == OneBasedLevel.Zoom)
				{
					// The delta is taken since the previous move event, so panning is incremental.
					double x = this.CurrentPoint.X - this.PreviousPoint.X;
					double y = this.CurrentPoint.Y - this.PreviousPoint.Y;
					ImagePlacement placement = tile.Placement;
					BitmapImage image = this.GetImage(tile.PicturePath, false, -1);
					// A tile with no placement gets a centred one, whose scale becomes the
					// baseline.
					if (placement == null)
					{
						placement = ImagePlacement.CreateCentered(image, innerWidth, innerHeight);
						this.PatternScaleY = placement.Scale;
					}
					if (placement.FitToBounds(image, innerWidth, innerHeight))
					{
						this.PatternScaleY = placement.Scale;
					}
					if (this.CurrentDragMode == OneBasedLevel.Pan)
					{
						placement.Shift(image, innerWidth, innerHeight, x, y);
					}
					else if (this.CurrentDragMode == OneBasedLevel.Zoom)
					{
						Rect patternBounds = tile.GetPatternBounds(gap, margin, cellSize, width, height, this.RowCount, this.ColumnCount, this.Shape);
						Point center = new Point(patternBounds.X + patternBounds.Width / 2.0, patternBounds.Y + patternBounds.Height / 2.0);
						double pressDistance = GeometryHelper.Distance(center, this.PressPoint);
						double currentDistance = GeometryHelper.Distance(center, this.CurrentPoint);
						// Scale comes from the press-time baseline, not cumulatively. Example:
						// baseline 0.8, pressed 50 px from the centre and now 100 px away, gives
						// 0.4; at 25 px it gives 1.6, capped to 1.0.
						double scale = this.PatternScaleY * (pressDistance / currentDistance);
						if (scale > 1.0)
						{
							scale = 1.0;
						}
						placement.Scale = scale;
					}
					// The placement is fitted again after the change, and written back because a
					// new one may have been created.
					if (placement.FitToBounds(image, innerWidth, innerHeight))
					{
						this.PatternScaleY = placement.Scale;
					}
					((PictureItem)this.PhotoItems[this.SelectedImageIndex]).Placement = placement;
				}
			}
		}

		public override void OnMouseUp(CollageCanvas2 canvas, Point point, double width, double height, MouseButtonEventArgs e)
		{
			this.IsMouseDown = false;
			if (this.SelectedImageIndex >= 0)
			{
				canvas.Cursor = Cursors.Arrow;
				// Releasing a drag over another tile swaps path and placement with it, and the
				// selection follows the picture. An empty target leaves the source tile empty.
				if (this.CurrentDragMode != OneBasedLevel.Pan && this.CurrentDragMode != OneBasedLevel.Zoom)
				{
					int index = this.HitTestItem(point, width, height);
					if (index >= 0 && this.SelectedImageIndex != index)
					{
						HexTilePattern source = (HexTilePattern)this.PhotoItems[this.SelectedImageIndex];
						if (!source.IsPathEmpty())
						{
							HexTilePattern target = (HexTilePattern)this.PhotoItems[index];
							string path = source.PicturePath;
							ImagePlacement placement = source.Placement;
							source.PicturePath = target.PicturePath;
							source.Placement = target.Placement;
							target.PicturePath = path;
							target.Placement = placement;
							this.SelectedImageIndex = index;
						}
					}
				}
				this.UpdateLabelPosition(width, height);
			}
			this.CurrentDragMode = OneBasedLevel.None;
			// PickPicture runs only when press and release land on the same empty tile's picker.
			if (this.PickerSelectedIndex >= 0 && this.PickerSelectedIndex == this.HitTestLabel(point, width, height))
			{
				this.OwnerWindow.PickPicture(this.PickerSelectedIndex);
			}
			this.PickerSelectedIndex = -1;
		}

		/// <summary>
		/// Maps each shape to 0 to 4 in this order; any other shape shares 0 with FlatHexagon.
		/// </summary>
		public int GetShapeIndex()
		{
			if (this.Shape == BorderKind.FlatHexagon)
			{
				return 0;
			}
			if (this.Shape == BorderKind.PointyHexagon)
			{
				return 1;
			}
			if (this.Shape == BorderKind.Circle)
			{
				return 2;
			}
			if (this.Shape == BorderKind.Diamond)
			{
				return 3;
			}
			if (this.Shape == BorderKind.Triangle)
			{
				return 4;
			}
			return 0;
		}

		/// <summary>
		/// Number of grid rows; 0 means no grid, and GetCellSize then returns 0.
		/// </summary>
		public int RowCount;

		/// <summary>
		/// Number of grid columns; 0 means no grid, and GetCellSize then returns 0.
		/// </summary>
		public int ColumnCount;

		/// <summary>
		/// Assigning this field directly does not rebuild the grid; SetShape does.
		/// </summary>
		public BorderKind Shape;
	}
}
