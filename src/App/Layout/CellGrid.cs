/*
 * Arranges pictures in a grid of RowCount by ColumnCount cells, stored row by row in the inherited
 * Elements list, so a cell's index is row * ColumnCount + column. Each hit test, render and drag
 * step recomputes cell geometry from the current width and height through GetCellBounds and the
 * three size helpers, so drawing and mouse handling agree. Adding, removing, resizing and
 * shuffling keep Items and ImageCache in step with the cells, and refill cells that are empty or
 * hold a duplicate picture. When UseColumnHeaders is set, leftover cells get repeated pictures
 * instead of staying empty. Mouse handlers pass state through Cursor, ActiveElement, State,
 * DragStart and DragEnd to swap cells, pan or scale a cell's transform, or report a placeholder
 * click to ActiveTool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace App.Layout {

	/// <summary>
	/// Elements, Items, ImageCache, ActiveElement and the cursor and drag fields used below are not
	/// declared in this class and come through CanvasTool.
	/// </summary>
	internal class CellGrid : CanvasTool {
		/// <summary>
		/// Every index calculation divides or takes a remainder by ColumnCount, so it must be
		/// nonzero whenever ActiveElement points at a cell.
		/// </summary>
		public int RowCount;
		public int ColumnCount;
		/// <summary>
		/// When true, cells left empty by LoadItems, ApplyItems, ShuffleCells and ResizeGrid are
		/// filled with repeated pictures instead of staying empty.
		/// </summary>
		public bool UseColumnHeaders;

		public CellGrid() {
			Title = StringTable.Get(10671);
			IsFlipped = ConstantTable.GetInt(18060) != 0;
			// Elements starts with four empty cells regardless of the row and column counts read
			// from the table below.
			Elements.Add(new DictionaryTransform((string)null));
			Elements.Add(new DictionaryTransform((string)null));
			Elements.Add(new DictionaryTransform((string)null));
			Elements.Add(new DictionaryTransform((string)null));
			RowCount = ConstantTable.GetInt(18064);
			ColumnCount = ConstantTable.GetInt(18068);
			UseColumnHeaders = ConstantTable.GetInt(18072) != 0;
		}

		/// <summary>
		/// Walks the grid row by row, with start and step values from the table, and rebuilds each
		/// cell rectangle with GetCellBounds. It returns the first cell that contains the point, as
		/// row * ColumnCount + column; with 3 columns, row 1 column 2 gives 5. Otherwise it returns
		/// the table's not-found value, which callers compare against another table value.
		/// </summary>
		public int GetCellIndexAt(Point location, double width, double height) {
			// The same spacing value goes to GetCellBounds in every caller, so hit tests match
			// what RenderLayer draws.
			double spacing = GetCellWidth(width, height);
			for (int row = ConstantTable.GetInt(17108); row < RowCount; row += ConstantTable.GetInt(17120)) {
				for (int column = ConstantTable.GetInt(17112); column < ColumnCount; column += ConstantTable.GetInt(17116)) {
					Rect cellRect = GetCellBounds(row, column, spacing, width, height);
					if (cellRect.Contains(location)) {
						return row * ColumnCount + column;
					}
				}
			}
			return ConstantTable.GetInt(17124);
		}

		/// <summary>
		/// Returns a cell only when it is empty and the point lies inside its ComputeImageRect
		/// area. That is the placeholder area RenderLayer draws for empty cells, so this finds
		/// presses on a placeholder, not on a picture.
		/// </summary>
		public int FindSelectableCellAt(Point location, double width, double height) {
			double spacing = GetCellWidth(width, height);
			for (int row = ConstantTable.GetInt(17128); row < RowCount; row += ConstantTable.GetInt(17140)) {
				for (int column = ConstantTable.GetInt(17132); column < ColumnCount; column += ConstantTable.GetInt(17136)) {
					Rect cellRect = GetCellBounds(row, column, spacing, width, height);
					if (!cellRect.Contains(location)) {
						continue;
					}
					int cellIndex = row * ColumnCount + column;
					DictionaryTransform cell = (DictionaryTransform)Elements[cellIndex];
					// Filled cells are skipped even when the point is inside them.
					if (!cell.IsEmpty()) {
						continue;
					}
					Rect imageRect = ComputeImageRect(cellRect);
					if (imageRect.Contains(location)) {
						return cellIndex;
					}
				}
			}
			return ConstantTable.GetInt(17144);
		}

		/// <summary>
		/// Places the TopLeft and TopRight icon points beside the centre of the active cell, with
		/// each icon vertically centred by its own height. RenderLayer draws RotateIcon and
		/// CopyIcon at these points and OnMouseDown hit-tests them there.
		/// </summary>
		public void ScrollToSelected(double width, double height) {
			if (ActiveElement < ConstantTable.GetInt(17148)) {
				return;
			}
			double spacing = GetCellWidth(width, height);
			// Row-major decoding: with 4 columns, ActiveElement 9 is row 2, column 1.
			int column = ActiveElement % ColumnCount;
			int row = ActiveElement / ColumnCount;
			Rect cellRect = GetCellBounds(row, column, spacing, width, height);
			Point center = new Point(cellRect.X + cellRect.Width / ConstantTable.GetDouble(17152), cellRect.Y + cellRect.Height / ConstantTable.GetDouble(17160));
			// When the cell centre is within a table-set margin of the right edge, the icon
			// offsets are subtracted from the centre instead of added.
			if (center.X < width - ConstantTable.GetDouble(17168)) {
				TopLeft = new Point(center.X + ConstantTable.GetDouble(17176), center.Y - RotateIcon.Height / ConstantTable.GetDouble(17184));
				TopRight = new Point(center.X + ConstantTable.GetDouble(17192), center.Y - CopyIcon.Height / ConstantTable.GetDouble(17200));
			}
			else {
				TopLeft = new Point(center.X - ConstantTable.GetDouble(17208), center.Y - RotateIcon.Height / ConstantTable.GetDouble(17216));
				TopRight = new Point(center.X - ConstantTable.GetDouble(17224), center.Y - CopyIcon.Height / ConstantTable.GetDouble(17232));
			}
		}

		/// <summary>
		/// Base fields are written first, then the three grid fields under the string-table keys
		/// that ReadProperties reads. Dictionary.Add throws if any of those keys is already in
		/// target.
		/// </summary>
		public override Dictionary<object, object> Serialize(Dictionary<object, object> target, bool fromUI) {
			base.Serialize(target, fromUI);
			target.Add(StringTable.Get(30309), RowCount);
			target.Add(StringTable.Get(30316), ColumnCount);
			target.Add(StringTable.Get(30323), UseColumnHeaders);
			return target;
		}

		/// <summary>
		/// Counts are unboxed as long and then narrowed to int, so the stored values must be boxed
		/// longs. A missing count key leaves the current count unchanged, while a missing header
		/// flag resets it to the table default.
		/// </summary>
		public override void ReadProperties(Dictionary<object, object> settingsDict) {
			base.ReadProperties(settingsDict);
			if (settingsDict.ContainsKey(StringTable.Get(30309))) {
				RowCount = (int)(long)settingsDict[StringTable.Get(30309)];
			}
			if (settingsDict.ContainsKey(StringTable.Get(30316))) {
				ColumnCount = (int)(long)settingsDict[StringTable.Get(30316)];
			}
			if (settingsDict.ContainsKey(StringTable.Get(30323))) {
				UseColumnHeaders = (bool)settingsDict[StringTable.Get(30323)];
			}
			else {
				// Legacy saves don't have the value, so fall back to the default.
				UseColumnHeaders = ConstantTable.GetInt(17240) != 0;
			}
		}

		public override LayoutItem CreateElement() {
			return new DictionaryTransform();
		}

		/// <summary>
		/// Grows the grid only, to a size chosen by Logger.GetNearestGridSize from the two tick
		/// values, the current counts and cellCount. The cells are rebuilt at that size. Old cells
		/// keep their row and column but are re-indexed with the new column count: with 2 old
		/// columns and 3 new ones, old index 3 (row 1, column 1) moves to 1 * 3 + 1 = 4.
		/// </summary>
		public void ResizeCells(int cellCount) {
			// Returns early when the current grid already has a cell for each requested picture.
			if (RowCount * ColumnCount >= cellCount) {
				return;
			}
			int oldRows = RowCount;
			int oldColumns = ColumnCount;
			GridSize size = Logger.GetNearestGridSize(LastTicks, CreatedTicks, RowCount, ColumnCount, cellCount);
			RowCount = size.Columns;
			ColumnCount = size.Rows;
			ArrayList cells = new ArrayList();
			// The new slots start as fresh empty cells, and old cells are then copied over them,
			// so positions outside the old grid stay empty.
			for (int i = ConstantTable.GetInt(17244); i < RowCount * ColumnCount; i += ConstantTable.GetInt(17248)) {
				cells.Add(new DictionaryTransform((string)null));
			}
			for (int row = ConstantTable.GetInt(17252); row < oldRows; row += ConstantTable.GetInt(17264)) {
				for (int column = ConstantTable.GetInt(17256); column < oldColumns; column += ConstantTable.GetInt(17260)) {
					cells[row * ColumnCount + column] = Elements[row * oldColumns + column];
				}
			}
			Elements.Clear();
			Elements.AddRange(cells);
		}

		/// <summary>
		/// Adds the picture paths to the grid. The grid first grows to fit old and new pictures.
		/// Cells are then sorted into empty cells, duplicates and first holders of each path, and
		/// the new paths go into empty cells, plus duplicate cells when UseColumnHeaders is set.
		/// Items and ImageCache are updated at the end.
		/// </summary>
		public override void LoadItems(ArrayList paths, Dictionary<string, BitmapImage> images) {
			ResetPan();
			if (paths == null || paths.Count == 0) {
				return;
			}
			int cellCount = Items.Count + paths.Count;
			// Asks for one cell per picture, old and new. Cells that already hold pictures keep
			// their grid positions.
			ResizeCells(cellCount);
			ArrayList newPaths = new ArrayList();
			foreach (string path in paths) {
				newPaths.Add(path);
			}
			ArrayList emptyCells = new ArrayList();
			ArrayList duplicateCells = new ArrayList();
			HashSet<string> seenPaths = new HashSet<string>();
			// The first cell holding a path counts as its owner; later cells with the same path
			// are duplicates, which UseColumnHeaders mode may overwrite.
			for (int index = ConstantTable.GetInt(17268); index < Elements.Count; index += ConstantTable.GetInt(17272)) {
				DictionaryTransform cell = (DictionaryTransform)Elements[index];
				if (cell.IsEmpty()) {
					emptyCells.Add(cell);
				}
				else if (seenPaths.Contains(cell.ImagePath)) {
					duplicateCells.Add(cell);
				}
				else {
					seenPaths.Add(cell.ImagePath);
				}
			}
			ArrayList reservedCells = new ArrayList();
			ArrayList otherCells = new ArrayList();
			// Reserved empty cells move to the front, so new pictures fill them before other empty
			// cells. Within each group, cells keep their grid order.
			foreach (LayoutItem cell in emptyCells) {
				if (cell.IsReserved) {
					reservedCells.Add(cell);
				}
				else {
					otherCells.Add(cell);
				}
			}
			emptyCells.Clear();
			emptyCells.AddRange(reservedCells);
			emptyCells.AddRange(otherCells);
			if (UseColumnHeaders) {
				ArrayList targetCells = new ArrayList();
				targetCells.AddRange(emptyCells);
				targetCells.AddRange(duplicateCells);
				// Fills as many targets as the larger of the empty-cell count and the new-path
				// count, cycling through the new paths. For example, 5 empty cells and paths A and
				// B give A, B, A, B, A. One empty cell, one duplicate and paths A and B give A to
				// the empty cell and B to the duplicate.
				int count = emptyCells.Count < newPaths.Count ? newPaths.Count : emptyCells.Count;
				for (int index = ConstantTable.GetInt(17276); index < count; index += ConstantTable.GetInt(17280)) {
					DictionaryTransform cell = (DictionaryTransform)targetCells[index];
					cell.ImagePath = (string)newPaths[index % newPaths.Count];
					// Clearing Transform drops the pan and scale that belonged to the cell's
					// previous picture.
					cell.Transform = null;
				}
			}
			else {
				// Without the flag, each new path takes the next empty cell in reserved-first
				// order, and duplicates are left alone.
				int next = ConstantTable.GetInt(17284);
				foreach (string path in newPaths) {
					DictionaryTransform cell = (DictionaryTransform)emptyCells[next];
					cell.ImagePath = path;
					cell.Transform = null;
					next += ConstantTable.GetInt(17288);
				}
			}
			// images must hold every path in paths, or the dictionary indexer throws before
			// ImageCache is filled.
			foreach (string path in paths) {
				Items.Add(path);
				ImageCache[path] = images[path];
			}
		}

		/// <summary>
		/// Removes the pictures at the given Items indices. Cells showing a removed picture are
		/// either refilled from the remaining pictures, when UseColumnHeaders is set, or emptied.
		/// The removed paths are then dropped from Items and ImageCache.
		/// </summary>
		public override void ApplyItems(ArrayList indices) {
			if (indices == null || indices.Count == 0 || Items == null || Items.Count <= ConstantTable.GetInt(17292)) {
				return;
			}
			// Sorting lets the first and last entries bound the whole list for the range checks
			// below. It also reorders the caller's list.
			indices.Sort();
			if ((int)indices[ConstantTable.GetInt(17296)] >= Items.Count) {
				return;
			}
			if ((int)indices[indices.Count - ConstantTable.GetInt(17300)] >= Items.Count) {
				return;
			}
			ResetPan();
			ArrayList removedPaths = new ArrayList();
			// Indices are turned into paths before anything is removed, because removing from
			// Items would shift the later indices.
			foreach (int index in indices) {
				removedPaths.Add(Items[index]);
			}
			ArrayList remainingPaths = new ArrayList();
			foreach (string path in Items) {
				if (!removedPaths.Contains(path)) {
					remainingPaths.Add(path);
				}
			}
			int next = ConstantTable.GetInt(17304);
			if (remainingPaths.Count > ConstantTable.GetInt(17308)) {
				// A random start decides which remaining picture replaces the first removed cell.
				// next then grows by a table step for each replaced cell and wraps through
				// remainingPaths by remainder.
				next = Logger.RandomInteger() % remainingPaths.Count;
			}
			for (int index = ConstantTable.GetInt(17312); index < Elements.Count; index += ConstantTable.GetInt(17324)) {
				DictionaryTransform cell = (DictionaryTransform)Elements[index];
				if (!removedPaths.Contains(cell.ImagePath)) {
					continue;
				}
				if (UseColumnHeaders) {
					if (remainingPaths.Count > ConstantTable.GetInt(17316)) {
						cell.ImagePath = (string)remainingPaths[next % remainingPaths.Count];
						cell.Transform = null;
					}
					else {
						cell.ImagePath = null;
						cell.Transform = null;
					}
					next += ConstantTable.GetInt(17320);
				}
				else {
					cell.ImagePath = null;
					cell.Transform = null;
				}
			}
			// Items and ImageCache change last, so the cell scan above still sees the removed
			// paths. ArrayList.Remove drops only the first matching entry.
			foreach (string path in removedPaths) {
				Items.Remove(path);
				ImageCache.Remove(path);
			}
		}

		/// <summary>
		/// Reorders Elements with CellComparer. Cells carry their pictures and transforms with
		/// them, and a cell's grid position is just its list index, so sorting moves pictures
		/// around the grid. ArrayList.Sort is not stable, so cells that compare equal may trade
		/// places.
		/// </summary>
		public void SortCells(bool byName, bool byDate, bool descending) {
			Elements.Sort(new CellGrid.CellComparer(byName, byDate, descending));
		}

		/// <summary>
		/// Builds one ContainerVisual with a background and picture, or a placeholder, for each
		/// visible cell, adds an optional drop shadow to the whole layer, and adds the layer to
		/// parent. In previews (final false), overlays go straight onto parent after the layer: a
		/// selection highlight, a dragged copy of the active picture with cell outlines, or the two
		/// icons. Progress goes through worker only for final renders.
		/// </summary>
		public override void RenderLayer(ContainerVisual parent, double width, double height, double viewTop, double viewHeight, bool final, BackgroundWorker worker, double progressStart, double progressRange) {
			// The size helpers divide by both counts, so an empty grid draws nothing.
			if (RowCount == 0 || ColumnCount == 0) {
				return;
			}
			ContainerVisual layer = new ContainerVisual();
			double shadowSize = ConstantTable.GetDouble(17328);
			// The shadow's blur and offsets scale linearly with width against table reference
			// values, so they keep their proportion at any output width.
			if (IsFlipped) {
				DropShadowEffect shadow = new DropShadowEffect();
				shadow.BlurRadius = Margin * ConstantTable.GetDouble(17336) * (width / ConstantTable.GetDouble(17344));
				shadow.Opacity = ConstantTable.GetDouble(17352);
				double shadowX = Left * (width / ConstantTable.GetDouble(17360)) * ConstantTable.GetDouble(17368);
				double shadowY = MinWidth * (width / ConstantTable.GetDouble(17376)) * ConstantTable.GetDouble(17384);
				// The larger of the two offsets also widens the culling band below, so cells whose
				// shadow reaches into view are still drawn.
				shadowSize = shadowX > shadowY ? shadowX : shadowY;
				// Direction and depth are the polar form of the offset. Offsets 3 and 4 give depth
				// 5, and the angle atan2(4, 3) is multiplied by a table factor.
				shadow.Direction = Math.Atan2(shadowY, shadowX) * ConstantTable.GetDouble(17392);
				shadow.ShadowDepth = Math.Sqrt(shadowX * shadowX + shadowY * shadowY);
				if (final) {
					shadow.RenderingBias = (RenderingBias)ConstantTable.GetInt(17400);
				}
				else {
					shadow.RenderingBias = (RenderingBias)ConstantTable.GetInt(17404);
				}
				layer.Effect = shadow;
			}
			// GetCellHeight supplies the corner radius and GetCellWidth the gap between cells,
			// matching how GetCellBounds uses spacing elsewhere.
			double cornerRadius = GetCellHeight(width, height);
			double spacing = GetCellWidth(width, height);
			double padding = GetCellPadding(width, height);
			double opacity = ConstantTable.GetDouble(17408);
			// In previews, when Cursor is in one of two table states and the active cell is
			// filled, its picture is drawn first, under the grid. The opacity used for every later
			// cell then switches to a second table value.
			if (ActiveElement >= ConstantTable.GetInt(17416)) {
				if ((int)Cursor == ConstantTable.GetInt(17420) || (int)Cursor == ConstantTable.GetInt(17424)) {
					if (!final) {
						DictionaryTransform selected = (DictionaryTransform)Elements[ActiveElement];
						if (!selected.IsEmpty()) {
							int selectedColumn = ActiveElement % ColumnCount;
							int selectedRow = ActiveElement / ColumnCount;
							Rect selectedCellRect = GetCellBounds(selectedRow, selectedColumn, spacing, width, height);
							Rect selectedImageRect = Logger.InsetRect(selectedCellRect, padding, padding);
							DrawImage(layer, LoadBitmap(selected.ImagePath, final, ConstantTable.GetInt(17428)), selectedImageRect, selected.Transform, ConstantTable.GetDouble(17432));
							opacity = ConstantTable.GetDouble(17440);
						}
					}
				}
			}
			// drawnCells counts every visited cell, culled ones included, because it is
			// incremented before the visibility checks.
			int drawnCells = ConstantTable.GetInt(17448);
			Rect selectedRect = default(Rect);
			for (int row = ConstantTable.GetInt(17452); row < RowCount; row += ConstantTable.GetInt(17656)) {
				for (int column = ConstantTable.GetInt(17456); column < ColumnCount; column += ConstantTable.GetInt(17652)) {
					if (worker != null && final) {
						if (Elements.Count > ConstantTable.GetInt(17460)) {
							// Progress is a share of progressRange added to progressStart: after 5
							// of 20 cells, with start 10 and range 40, it reports 10 + 40 * 0.25 =
							// 20.
							worker.ReportProgress((int)(progressStart + progressRange * ((double)drawnCells / Elements.Count)));
						}
					}
					drawnCells += ConstantTable.GetInt(17464);
					int cellIndex = row * ColumnCount + column;
					DictionaryTransform cell = (DictionaryTransform)Elements[cellIndex];
					Rect cellRect = GetCellBounds(row, column, spacing, width, height);
					// Skips cells wholly above or below the viewTop to viewTop + viewHeight band,
					// widened by a fixed margin and a multiple of the shadow size.
					if (cellRect.Y + cellRect.Height < viewTop - ConstantTable.GetDouble(17468) - ConstantTable.GetDouble(17476) * shadowSize) {
						continue;
					}
					if (cellRect.Y > viewTop + viewHeight + ConstantTable.GetDouble(17484) + ConstantTable.GetDouble(17492) * shadowSize) {
						continue;
					}
					Rect imageRect = default(Rect);
					if (!cell.IsEmpty()) {
						// Anchor picks the fill mode. In the table mode, the picture fills the
						// padded cell with the cell's own Transform. In mode 0, the whole picture
						// is fitted to its aspect ratio and drawn with no transform.
						if ((int)Anchor == ConstantTable.GetInt(17500)) {
							bool drawCell;
							// drawCell decides whether a filled cell shows in a preview, and
							// depends on Cursor only for the active cell. Final renders draw the
							// cell whatever drawCell says.
							if (ActiveElement != cellIndex) {
								drawCell = ConstantTable.GetInt(17520) != 0;
							}
							else if ((int)Cursor == ConstantTable.GetInt(17504)) {
								drawCell = ConstantTable.GetInt(17516) != 0;
							}
							else {
								drawCell = ((int)Cursor == ConstantTable.GetInt(17508) ? 1 : 0) == ConstantTable.GetInt(17512);
							}
							if (drawCell || final) {
								imageRect = Logger.InsetRect(cellRect, padding, padding);
								DrawingVisual background = new DrawingVisual();
								using (DrawingContext context = background.RenderOpen()) {
									// The background alpha is a table value scaled by opacity and
									// cut to a byte, and the RGB comes from BorderColor.
									context.DrawRoundedRectangle(new SolidColorBrush(Color.FromArgb((byte)(ConstantTable.GetDouble(17524) * opacity), BorderColor.R, BorderColor.G, BorderColor.B)), null, cellRect, cornerRadius, cornerRadius);
								}
								layer.Children.Add(background);
								DrawImage(layer, cell.ImagePath, final, ConstantTable.GetInt(17532) != 0, imageRect, cell.Transform, opacity, cornerRadius - padding);
							}
						}
						else if ((int)Anchor == 0) {
							BitmapImage image = LoadBitmap(cell.ImagePath, ConstantTable.GetInt(17536) != 0, ConstantTable.GetInt(17540));
							Rect fittedRect;
							// Compares aspect ratios to fit the whole picture. A 200 by 100 cell
							// holding a 100 by 100 picture is wider than the picture, so the
							// height fills the cell and the leftover width becomes the horizontal
							// inset.
							if (cellRect.Width / cellRect.Height > image.Width / image.Height) {
								double fittedHeight = cellRect.Height - ConstantTable.GetDouble(17544) * padding;
								double fittedWidth = fittedHeight * (image.Width / image.Height);
								fittedRect = Logger.InsetRect(cellRect, (cellRect.Width - fittedWidth - ConstantTable.GetDouble(17552) * padding) / ConstantTable.GetDouble(17560), ConstantTable.GetDouble(17568));
							}
							else {
								double fittedWidth = cellRect.Width - ConstantTable.GetDouble(17576) * padding;
								double fittedHeight = fittedWidth * (image.Height / image.Width);
								fittedRect = Logger.InsetRect(cellRect, ConstantTable.GetDouble(17584), (cellRect.Height - fittedHeight - ConstantTable.GetDouble(17592) * padding) / ConstantTable.GetDouble(17600));
							}
							// The rounded background covers the fitted rectangle and the picture
							// sits padding inside it, so each picture gets a frame that matches
							// its shape.
							imageRect = Logger.InsetRect(fittedRect, padding, padding);
							DrawingVisual background = new DrawingVisual();
							using (DrawingContext context = background.RenderOpen()) {
								context.DrawRoundedRectangle(new SolidColorBrush(Color.FromArgb((byte)(ConstantTable.GetDouble(17608) * opacity), BorderColor.R, BorderColor.G, BorderColor.B)), null, fittedRect, cornerRadius, cornerRadius);
							}
							layer.Children.Add(background);
							DrawImage(layer, cell.ImagePath, final, ConstantTable.GetInt(17616) != 0, imageRect, null, opacity, cornerRadius - padding);
						}
					}
					else if (!final) {
						DrawingVisual placeholder = new DrawingVisual();
						using (DrawingContext context = placeholder.RenderOpen()) {
							Pen outerPen = new Pen(InstanceHolder05.Invoke(), ConstantTable.GetDouble(17620));
							outerPen.DashStyle = ServiceHolder45.Invoke();
							Pen innerPen = new Pen(Holder74.Invoke(), ConstantTable.GetDouble(17628));
							innerPen.DashStyle = ServiceHolder45.Invoke();
							context.DrawRoundedRectangle(null, outerPen, cellRect, cornerRadius, cornerRadius);
							context.DrawRoundedRectangle(null, innerPen, cellRect, cornerRadius, cornerRadius);
						}
						layer.Children.Add(placeholder);
						// Unless HidePlaceholder is set, the placeholder artwork goes in the same
						// ComputeImageRect area that FindSelectableCellAt hit-tests, and RenderTo
						// is told whether the cell is reserved.
						if (!cell.HidePlaceholder) {
							Rect placeholderRect = ComputeImageRect(cellRect);
							RenderTo(placeholderRect, cell.IsReserved, layer);
						}
					}
					if (!final && ActiveElement == cellIndex) {
						// selectedRect keeps the active picture's rectangle for the drag copy
						// below. It stays the default Rect when the active cell is empty, hidden
						// by drawCell or culled.
						selectedRect = imageRect;
						DrawingVisual highlight = new DrawingVisual();
						using (DrawingContext context = highlight.RenderOpen()) {
							context.DrawRoundedRectangle(null, new Pen(InstanceHolder05.Invoke(), ConstantTable.GetDouble(17636)), cellRect, cornerRadius, cornerRadius);
							context.DrawRoundedRectangle(null, new Pen(StaticHolder49.Invoke(), ConstantTable.GetDouble(17644)), cellRect, cornerRadius, cornerRadius);
						}
						layer.Children.Add(highlight);
					}
				}
			}
			// The layer is added before the overlays, so drag copies and icons added straight to
			// parent draw on top of it and outside its shadow.
			parent.Children.Add(layer);
			if (ActiveElement < ConstantTable.GetInt(17660) || final) {
				return;
			}
			DictionaryTransform active = (DictionaryTransform)Elements[ActiveElement];
			// While a drag is under way and Cursor is in neither of two excluded states, a copy of
			// the active picture follows the mouse by DragEnd minus DragStart, and cells get plain
			// outlines as drop targets.
			if (IsSelecting && (int)Cursor != ConstantTable.GetInt(17664) && (int)Cursor != ConstantTable.GetInt(17668)) {
				if (!active.IsEmpty()) {
					Rect dragRect = new Rect(selectedRect.X + (DragEnd.X - DragStart.X), selectedRect.Y + (DragEnd.Y - DragStart.Y), selectedRect.Width, selectedRect.Height);
					if ((int)Anchor == ConstantTable.GetInt(17672)) {
						DrawImage(parent, active.ImagePath, final, ConstantTable.GetInt(17676) != 0, dragRect, active.Transform, ConstantTable.GetDouble(17680));
					}
					else if ((int)Anchor == 0) {
						DrawImage(parent, active.ImagePath, final, ConstantTable.GetInt(17688) != 0, dragRect, null, ConstantTable.GetDouble(17692));
					}
				}
				for (int row = ConstantTable.GetInt(17700); row < RowCount; row += ConstantTable.GetInt(17728)) {
					for (int column = ConstantTable.GetInt(17704); column < ColumnCount; column += ConstantTable.GetInt(17724)) {
						Rect cellRect = GetCellBounds(row, column, spacing, width, height);
						DrawingVisual outline = new DrawingVisual();
						using (DrawingContext context = outline.RenderOpen()) {
							Pen outerPen = new Pen(InstanceHolder05.Invoke(), ConstantTable.GetDouble(17708));
							Pen innerPen = new Pen(Holder74.Invoke(), ConstantTable.GetDouble(17716));
							context.DrawRoundedRectangle(null, outerPen, cellRect, cornerRadius, cornerRadius);
							context.DrawRoundedRectangle(null, innerPen, cellRect, cornerRadius, cornerRadius);
						}
						parent.Children.Add(outline);
					}
				}
				return;
			}
			// Otherwise, RotateIcon and CopyIcon are drawn for a filled active cell in the table
			// Anchor mode, at the TopLeft and TopRight points set by ScrollToSelected.
			DictionaryTransform current = (DictionaryTransform)Elements[ActiveElement];
			if (current.IsEmpty() || (int)Anchor != ConstantTable.GetInt(17732)) {
				return;
			}
			if (!IsSelecting || (int)Cursor == ConstantTable.GetInt(17736)) {
				Point iconPosition = TopLeft;
				// An icon being dragged moves with the mouse. iconPosition is a copy of the
				// struct, so TopLeft itself stays put.
				if (IsSelecting && (int)Cursor == ConstantTable.GetInt(17740)) {
					iconPosition.X = iconPosition.X + (DragEnd.X - DragStart.X);
					iconPosition.Y = iconPosition.Y + (DragEnd.Y - DragStart.Y);
				}
				DrawingVisual icon = new DrawingVisual();
				using (DrawingContext context = icon.RenderOpen()) {
					context.DrawImage(RotateIcon, new Rect(iconPosition.X, iconPosition.Y, RotateIcon.Width, RotateIcon.Height));
				}
				parent.Children.Add(icon);
			}
			if (!IsSelecting || (int)Cursor == ConstantTable.GetInt(17744)) {
				Point iconPosition = TopRight;
				if (IsSelecting && (int)Cursor == ConstantTable.GetInt(17748)) {
					iconPosition.X = iconPosition.X + (DragEnd.X - DragStart.X);
					iconPosition.Y = iconPosition.Y + (DragEnd.Y - DragStart.Y);
				}
				DrawingVisual icon = new DrawingVisual();
				using (DrawingContext context = icon.RenderOpen()) {
					context.DrawImage(CopyIcon, new Rect(iconPosition.X, iconPosition.Y, CopyIcon.Width, CopyIcon.Height));
				}
				parent.Children.Add(icon);
			}
		}

		public override void ApplySelectionMode(int mode) {
			ResetPan();
			// Swaps the tick pair and the row and column counts when mode 0 meets CreatedTicks
			// above LastTicks, or the table mode meets it below. Equal ticks change nothing. For
			// example, 2 rows by 3 columns becomes 3 by 2, and ResizeGrid keeps the top-left 2 by
			// 2 block.
			if ((mode == 0 && CreatedTicks > LastTicks) || (mode == ConstantTable.GetInt(17752) && CreatedTicks < LastTicks)) {
				long ticks = CreatedTicks;
				CreatedTicks = LastTicks;
				LastTicks = ticks;
				int oldRows = RowCount;
				int oldColumns = ColumnCount;
				int rows = RowCount;
				RowCount = ColumnCount;
				ColumnCount = rows;
				ResizeGrid(oldRows, oldColumns);
			}
		}

		/// <summary>
		/// Ignores row counts at or below a table minimum, and the same count.
		/// </summary>
		public void SetRowCount(int newRows) {
			if (newRows <= ConstantTable.GetInt(17756)) {
				return;
			}
			ResetPan();
			if (RowCount == newRows) {
				return;
			}
			int oldRows = RowCount;
			int oldColumns = ColumnCount;
			// Widen the grid if the new height can't hold all the pictures.
			if (newRows * ColumnCount < Elements.Count && newRows * ColumnCount < Items.Count) {
				int columns = ColumnCount;
				// Adds columns in table steps until newRows * columns is at least Items.Count.
				while (newRows * columns < Items.Count) {
					columns += ConstantTable.GetInt(17760);
				}
				ColumnCount = columns;
			}
			// ResizeGrid needs the old counts, captured above before either field changed.
			RowCount = newRows;
			ResizeGrid(oldRows, oldColumns);
		}

		/// <summary>
		/// Same rules as SetRowCount with the roles of rows and columns swapped.
		/// </summary>
		public void SetColumnCount(int newColumns) {
			if (newColumns <= ConstantTable.GetInt(17764)) {
				return;
			}
			ResetPan();
			if (ColumnCount == newColumns) {
				return;
			}
			int oldRows = RowCount;
			int oldColumns = ColumnCount;
			// Heighten the grid if the new width can't hold all the pictures.
			if (RowCount * newColumns < Elements.Count) {
				if (newColumns * RowCount < Items.Count) {
					int rows = RowCount;
					// Adds rows in table steps until rows * newColumns is at least Items.Count.
					while (rows * newColumns < Items.Count) {
						rows += ConstantTable.GetInt(17768);
					}
					RowCount = rows;
				}
			}
			ColumnCount = newColumns;
			ResizeGrid(oldRows, oldColumns);
		}

		/// <summary>
		/// Leaves filled cells in place and rewrites only empty or duplicate ones. With
		/// UseColumnHeaders, empty cells get pictures from Items in cyclic order from a random
		/// start. Without it, duplicates are emptied.
		/// </summary>
		public void ShuffleCells() {
			ResetPan();
			if (Elements.Count <= ConstantTable.GetInt(17772)) {
				return;
			}
			ArrayList emptyCells = new ArrayList();
			ArrayList duplicateCells = new ArrayList();
			HashSet<string> seenPaths = new HashSet<string>();
			// The scan wraps from a random offset back to the start. That decides which of several
			// cells sharing a path counts as the owner and which count as duplicates.
			int offset = Logger.RandomInteger() % Elements.Count;
			for (int i = ConstantTable.GetInt(17776); i < Elements.Count; i += ConstantTable.GetInt(17780)) {
				int index = (i + offset) % Elements.Count;
				DictionaryTransform cell = (DictionaryTransform)Elements[index];
				if (cell.IsEmpty()) {
					emptyCells.Add(cell);
				}
				else if (seenPaths.Contains(cell.ImagePath)) {
					duplicateCells.Add(cell);
				}
				else {
					seenPaths.Add(cell.ImagePath);
				}
			}
			// In this branch duplicates keep their pictures. The next branch leaves empty cells
			// empty.
			if (UseColumnHeaders) {
				if (Items.Count > ConstantTable.GetInt(17784)) {
					int next = Logger.RandomInteger() % Items.Count;
					foreach (LayoutItem cell in emptyCells) {
						cell.ImagePath = (string)Items[next % Items.Count];
						cell.Transform = null;
						next += ConstantTable.GetInt(17788);
					}
				}
			}
			else {
				foreach (LayoutItem cell in duplicateCells) {
					cell.ImagePath = null;
					cell.Transform = null;
				}
			}
		}

		/// <summary>
		/// Rebuilds Elements for the new RowCount by ColumnCount from the old layout. Cells inside
		/// the overlap of the old and new shapes keep their row and column. New slots outside the
		/// overlap first reuse dropped cells, taken from the end of removedCells, and then get new
		/// cells. Pictures that then appear nowhere are put back into empty or duplicate cells.
		/// </summary>
		public void ResizeGrid(int oldRows, int oldColumns) {
			int keptRows = oldRows < RowCount ? oldRows : RowCount;
			int keptColumns = oldColumns < ColumnCount ? oldColumns : ColumnCount;
			ArrayList removedCells = new ArrayList();
			for (int index = ConstantTable.GetInt(17792); index < Elements.Count; index += ConstantTable.GetInt(17796)) {
				// Positions are decoded with the old column count, because Elements still has the
				// old layout here.
				int row = index / oldColumns;
				int column = index % oldColumns;
				if (row >= keptRows || column >= keptColumns) {
					removedCells.Add(Elements[index]);
				}
			}
			// A copy is needed because Elements is cleared before it is refilled.
			ArrayList oldCells = new ArrayList();
			foreach (LayoutItem cell in Elements) {
				oldCells.Add(cell);
			}
			Elements.Clear();
			for (int index = ConstantTable.GetInt(17800); index < ColumnCount * RowCount; index += ConstantTable.GetInt(17820)) {
				int row = index / ColumnCount;
				int column = index % ColumnCount;
				LayoutItem cell;
				if (row < keptRows && column < keptColumns) {
					cell = (LayoutItem)oldCells[row * oldColumns + column];
				}
				else if (removedCells.Count > ConstantTable.GetInt(17804)) {
					// Reusing a dropped cell carries its picture and transform to the new slot.
					// Going from 2 by 3 to 3 by 2, the old column-2 cells fill the new row 2.
					cell = (LayoutItem)removedCells[removedCells.Count - ConstantTable.GetInt(17808)];
					removedCells.RemoveAt(removedCells.Count - ConstantTable.GetInt(17812));
				}
				else if (UseColumnHeaders) {
					if (Items.Count > ConstantTable.GetInt(17816)) {
						// With the flag and some pictures, a new cell gets a random picture from
						// Items; otherwise it starts empty.
						cell = new DictionaryTransform((string)Items[Logger.RandomInteger(Items.Count)]);
					}
					else {
						cell = new DictionaryTransform((string)null);
					}
				}
				else {
					cell = new DictionaryTransform((string)null);
				}
				Elements.Add(cell);
			}
			// When no more dropped cells remain than the table threshold, nothing needs restoring.
			if (removedCells.Count <= ConstantTable.GetInt(17824)) {
				return;
			}
			// Put pictures that dropped out of the grid back into empty or duplicate cells.
			ArrayList emptyCells = new ArrayList();
			ArrayList duplicateCells = new ArrayList();
			HashSet<string> seenPaths = new HashSet<string>();
			for (int index = ConstantTable.GetInt(17828); index < Elements.Count; index += ConstantTable.GetInt(17832)) {
				DictionaryTransform cell = (DictionaryTransform)Elements[index];
				if (cell.IsEmpty()) {
					emptyCells.Add(cell);
				}
				else if (seenPaths.Contains(cell.ImagePath)) {
					duplicateCells.Add(cell);
				}
				else {
					seenPaths.Add(cell.ImagePath);
				}
			}
			ArrayList targetCells = new ArrayList();
			targetCells.AddRange(emptyCells);
			targetCells.AddRange(duplicateCells);
			ArrayList missingPaths = new ArrayList();
			foreach (LayoutItem cell in removedCells) {
				// Only pictures now shown nowhere are restored, each once, even if several dropped
				// cells held it.
				if (!cell.IsEmpty() && !seenPaths.Contains(cell.ImagePath) && !missingPaths.Contains(cell.ImagePath)) {
					missingPaths.Add(cell.ImagePath);
				}
			}
			// Restored pictures fill empty cells first and then duplicates, in grid order, with
			// their transforms cleared.
			for (int index = ConstantTable.GetInt(17836); index < missingPaths.Count; index += ConstantTable.GetInt(17840)) {
				LayoutItem target = (LayoutItem)targetCells[index];
				target.ImagePath = (string)missingPaths[index];
				target.Transform = null;
			}
		}

		/// <summary>
		/// Takes the smaller of the per-column width and per-row height and scales it by OffsetX.
		/// With 600 wide, 3 columns, 400 high and 4 rows, that is min(200, 100) = 100 times
		/// OffsetX. Callers use it as the gap between cells.
		/// </summary>
		public double GetCellWidth(double width, double height) {
			double cellWidth = width / ColumnCount;
			double cellHeight = height / RowCount;
			return cellWidth < cellHeight ? cellWidth * OffsetX : cellHeight * OffsetX;
		}

		/// <summary>
		/// Same tighter-dimension rule scaled by Opacity; RenderLayer uses it as the corner radius.
		/// </summary>
		public double GetCellHeight(double width, double height) {
			double cellWidth = width / ColumnCount;
			double cellHeight = height / RowCount;
			return cellWidth < cellHeight ? cellWidth * Opacity : cellHeight * Opacity;
		}

		/// <summary>
		/// Same tighter-dimension rule scaled by OffsetY and a table factor; used as the inset
		/// between a cell and its picture.
		/// </summary>
		public double GetCellPadding(double width, double height) {
			double cellWidth = width / ColumnCount;
			double cellHeight = height / RowCount;
			return (cellWidth < cellHeight ? cellWidth * OffsetY : cellHeight * OffsetY) * ConstantTable.GetDouble(17844);
		}

		/// <summary>
		/// Shares the width left after ColumnCount plus a table count of gaps evenly among the
		/// columns. Column c then starts after c cell widths and c plus a table count of gaps. Rows
		/// work the same way, so all cells are one size, though not always square.
		/// </summary>
		public Rect GetCellBounds(int row, int column, double spacing, double width, double height) {
			double cellWidth = (width - (ColumnCount + ConstantTable.GetInt(17852)) * spacing) / ColumnCount;
			double cellHeight = (height - (RowCount + ConstantTable.GetInt(17856)) * spacing) / RowCount;
			return new Rect(column * cellWidth + (column + ConstantTable.GetInt(17860)) * spacing, row * cellHeight + (row + ConstantTable.GetInt(17864)) * spacing, cellWidth, cellHeight);
		}

		/// <summary>
		/// When Items exceeds a table threshold, rebuilds Elements by repeatedly moving a randomly
		/// chosen remaining cell to the end. Cells keep their pictures and transforms but change
		/// grid positions.
		/// </summary>
		public override void ClearSelection() {
			if (Items.Count <= ConstantTable.GetInt(17868)) {
				return;
			}
			ResetPan();
			ArrayList cells = new ArrayList();
			foreach (object cell in Elements) {
				cells.Add(cell);
			}
			Elements.Clear();
			while (cells.Count > ConstantTable.GetInt(17872)) {
				int index = Logger.RandomInteger() % cells.Count;
				DictionaryTransform cell = (DictionaryTransform)cells[index];
				Elements.Add(cell);
				cells.RemoveAt(index);
			}
		}

		/// <summary>
		/// Passes the active cell's picture, as its index in Items, to ApplyItems. That drops it
		/// from Items and ImageCache and empties or refills the cells that showed it.
		/// </summary>
		public override void Refresh() {
			if (ActiveElement < ConstantTable.GetInt(17876)) {
				return;
			}
			DictionaryTransform cell = (DictionaryTransform)Elements[ActiveElement];
			if (!cell.IsEmpty()) {
				int index = Items.IndexOf(cell.ImagePath);
				ArrayList indices = new ArrayList();
				indices.Add(index);
				ApplyItems(indices);
			}
		}

		/// <summary>
		/// Sets Cursor to a table start state and checks whether the press hit an icon. If not, it
		/// selects the cell under the mouse or starts a pan. It then records the baseline scale and
		/// the pressed placeholder for OnMouseMove and OnMouseUp.
		/// </summary>
		public override void OnMouseDown(PreviewHost host, Point location, double width, double height, MouseButtonEventArgs e) {
			Cursor = (StepCode)ConstantTable.GetInt(17880);
			if (ActiveElement >= ConstantTable.GetInt(17884)) {
				DictionaryTransform selected = (DictionaryTransform)Elements[ActiveElement];
				if (!selected.IsEmpty() && (int)Anchor == ConstantTable.GetInt(17888)) {
					Rect iconRect = new Rect(TopLeft.X, TopLeft.Y, RotateIcon.Width, RotateIcon.Height);
					// Icon hits test DragStart rather than location, so DragStart must already
					// hold the press point when this runs.
					if (iconRect.Contains(DragStart)) {
						Cursor = (StepCode)ConstantTable.GetInt(17892);
						host.Cursor = ServiceHolder98.Invoke();
					}
					else {
						iconRect = new Rect(TopRight.X, TopRight.Y, CopyIcon.Width, CopyIcon.Height);
						if (iconRect.Contains(DragStart)) {
							Cursor = (StepCode)ConstantTable.GetInt(17896);
							host.Cursor = ServiceHolder98.Invoke();
						}
					}
				}
			}
			// Cell selection happens only when no icon drag started above.
			if ((int)Cursor != ConstantTable.GetInt(17900) && (int)Cursor != ConstantTable.GetInt(17904)) {
				int index = GetCellIndexAt(location, width, height);
				if (index < ConstantTable.GetInt(17908)) {
					SetPanX();
				}
				else if (e.ClickCount == ConstantTable.GetInt(17912)) {
					// A click on the active cell while either table key is held starts a pan
					// instead of reselecting it.
					if (ActiveElement == index && (Keyboard.IsKeyDown((Key)ConstantTable.GetInt(17916)) || Keyboard.IsKeyDown((Key)ConstantTable.GetInt(17920)))) {
						SetPanX();
					}
					else {
						LayoutItem clicked = (LayoutItem)Elements[index];
						SetPanY();
						ActiveElement = index;
						if (!clicked.IsEmpty()) {
							// Moves the icon points to the newly selected cell so RenderLayer and
							// the next icon hit test find them there.
							ScrollToSelected(width, height);
							host.Cursor = ServiceHolder98.Invoke();
						}
					}
				}
			}
			if (ActiveElement >= ConstantTable.GetInt(17928)) {
				LayoutItem active = (LayoutItem)Elements[ActiveElement];
				if (active.Transform != null) {
					// Rotation keeps the scale at press time; OnMouseMove multiplies it by the
					// distance ratio during a scale drag.
					Rotation = active.Transform.Scale;
				}
			}
			// Remembers which empty cell's placeholder was pressed, so OnMouseUp can check that
			// the release lands on the same one.
			State = FindSelectableCellAt(location, width, height);
		}

		/// <summary>
		/// Applies an icon drag to the active cell's transform, either a pan or a scale, clamped to
		/// the picture and its padded cell rectangle, and stores it back on the cell.
		/// </summary>
		public override void OnMouseMove(PreviewHost host, Point location, double width, double height) {
			IsSelecting = ConstantTable.GetInt(17932) != 0;
			if (ActiveElement < ConstantTable.GetInt(17936)) {
				return;
			}
			int column = ActiveElement % ColumnCount;
			int row = ActiveElement / ColumnCount;
			double spacing = GetCellWidth(width, height);
			double padding = GetCellPadding(width, height);
			Rect cellRect = GetCellBounds(row, column, spacing, width, height);
			Rect imageRect = Logger.InsetRect(cellRect, padding, padding);
			// Everything below runs only for the two icon-drag Cursor states set in OnMouseDown.
			if ((int)Cursor != ConstantTable.GetInt(17940) && (int)Cursor != ConstantTable.GetInt(17944)) {
				return;
			}
			// Pan uses DragEnd minus EndPoint, while scale below measures both distances from
			// DragStart.
			double deltaX = DragEnd.X - EndPoint.X;
			double deltaY = DragEnd.Y - EndPoint.Y;
			LayoutItem active = (LayoutItem)Elements[ActiveElement];
			CallbackHandler transform = active.Transform;
			BitmapImage image = LoadBitmap(active.ImagePath, ConstantTable.GetInt(17948) != 0, ConstantTable.GetInt(17952));
			if (transform == null) {
				// A cell with no transform gets one built from the picture and its padded cell
				// size, and Rotation starts from that scale.
				transform = CallbackHandler.Create(image, imageRect.Width, imageRect.Height);
				Rotation = transform.Scale;
			}
			// When Clamp returns true, Rotation takes the transform's scale, so later scale moves
			// start from the clamped value.
			if (transform.Clamp(image, imageRect.Width, imageRect.Height)) {
				Rotation = transform.Scale;
			}
			if ((int)Cursor == ConstantTable.GetInt(17956)) {
				transform.Pan(image, imageRect.Width, imageRect.Height, deltaX, deltaY);
			}
			else if ((int)Cursor == ConstantTable.GetInt(17960)) {
				Point center = new Point(imageRect.X + imageRect.Width / ConstantTable.GetDouble(17964), imageRect.Y + imageRect.Height / ConstantTable.GetDouble(17972));
				double startDistance = Logger.Distance(center, DragStart);
				double endDistance = Logger.Distance(center, DragEnd);
				// Scale is the press-time scale times the ratio of start distance to current
				// distance from the centre. From 50 to 100 pixels away with Rotation 1 gives 0.5,
				// and values above a table cap are replaced by a table value.
				double scale = Rotation * (startDistance / endDistance);
				if (scale > ConstantTable.GetDouble(17980)) {
					scale = ConstantTable.GetDouble(17988);
				}
				transform.Scale = scale;
			}
			if (transform.Clamp(image, imageRect.Width, imageRect.Height)) {
				Rotation = transform.Scale;
			}
			// Stored back so a newly created transform stays on the cell.
			active.Transform = transform;
		}

		/// <summary>
		/// Ends a press. A normal drag drops the active picture onto another cell by swapping them,
		/// and the icons then follow the selection. A press that both starts and ends on the same
		/// placeholder is reported to ActiveTool.
		/// </summary>
		public override void OnMouseUp(PreviewHost host, Point location, double width, double height, MouseButtonEventArgs e) {
			IsSelecting = ConstantTable.GetInt(17996) != 0;
			if (ActiveElement >= ConstantTable.GetInt(18000)) {
				host.Cursor = InstanceHolder30.Invoke();
				if ((int)Cursor != ConstantTable.GetInt(18004) && (int)Cursor != ConstantTable.GetInt(18008)) {
					int target = GetCellIndexAt(location, width, height);
					// The swap needs a real target other than the active cell and a filled active
					// cell, and the selection moves with the picture.
					if (target >= ConstantTable.GetInt(18012) && ActiveElement != target) {
						DictionaryTransform moved = (DictionaryTransform)Elements[ActiveElement];
						if (!moved.IsEmpty()) {
							// Swap the dragged cell with the one it was dropped on.
							DictionaryTransform other = (DictionaryTransform)Elements[target];
							Elements[ActiveElement] = other;
							Elements[target] = moved;
							ActiveElement = target;
						}
					}
				}
				ScrollToSelected(width, height);
			}
			Cursor = (StepCode)ConstantTable.GetInt(18016);
			if (State >= ConstantTable.GetInt(18020)) {
				// A placeholder click counts only when press and release hit the same empty cell's
				// placeholder, so dragging off it cancels the click.
				if (State == FindSelectableCellAt(location, width, height)) {
					ActiveTool.OnCellClicked(State);
				}
			}
			State = ConstantTable.GetInt(18024);
		}

		/// <summary>
		/// For a filled active cell in the table Anchor mode, opens a CellOverlay on the active
		/// picture with its transform. LastTicks and CreatedTicks are passed where other callers
		/// pass width and height. All cells share one size, so the aspect ratio handed to Show is
		/// the same whichever table cell is measured.
		/// </summary>
		public override void UpdateLayout2() {
			if (ActiveElement < ConstantTable.GetInt(18028)) {
				return;
			}
			DictionaryTransform active = (DictionaryTransform)Elements[ActiveElement];
			if (!active.IsEmpty() && (int)Anchor == ConstantTable.GetInt(18032)) {
				double spacing = GetCellWidth(LastTicks, CreatedTicks);
				double padding = GetCellPadding(LastTicks, CreatedTicks);
				Rect cellRect = GetCellBounds(ConstantTable.GetInt(18036), ConstantTable.GetInt(18040), spacing, LastTicks, CreatedTicks);
				Rect imageRect = Logger.InsetRect(cellRect, padding, padding);
				CellOverlay overlay = new CellOverlay();
				InstanceHolder050.Invoke(overlay, ActiveTool);
				overlay.Show(LoadBitmap(active.ImagePath, ConstantTable.GetInt(18044) != 0, ConstantTable.GetInt(18048)), imageRect.Width / imageRect.Height, active.Transform, ConstantTable.GetInt(18052) != 0, (LevelCode)ConstantTable.GetInt(18056), null);
			}
		}

		/// <summary>
		/// Orders cells for SortCells by the name or date that Holder78 and Holder60 derive from
		/// each cell's ImagePath, with descending choosing a different table multiplier.
		/// </summary>
		public class CellComparer : IComparer {
			private bool byName;
			private bool byDate;
			private bool descending;

			public CellComparer(bool byName, bool byDate, bool descending) {
				this.byName = byName;
				this.byDate = byDate;
				this.descending = descending;
			}

			int IComparer.Compare(object x, object y) {
				string nameX = null;
				string nameY = null;
				// A failed name lookup is swallowed and leaves the name null.
				try {
					nameX = Holder78.Invoke(((DictionaryTransform)x).ImagePath);
				}
				catch (Exception) {
				}
				try {
					nameY = Holder78.Invoke(((DictionaryTransform)y).ImagePath);
				}
				catch (Exception) {
				}
				// Cells whose name is null or too short return fixed table values, with x checked
				// first, so they are placed by those constants rather than by name or date.
				if (nameX == null || nameX.Trim().Length <= ConstantTable.GetInt(26776)) {
					return ConstantTable.GetInt(26780);
				}
				if (nameY == null || nameY.Trim().Length <= ConstantTable.GetInt(26784)) {
					return ConstantTable.GetInt(26788);
				}
				// byName takes precedence over byDate when both are set.
				if (byName) {
					return InstanceHolder19.Invoke(nameX, nameY) * (descending ? ConstantTable.GetInt(26796) : ConstantTable.GetInt(26792));
				}
				if (byDate) {
					DateTime dateX = DateTime.MinValue;
					DateTime dateY = DateTime.MinValue;
					// A failed date lookup leaves DateTime.MinValue, so such cells sort with the
					// oldest.
					try {
						dateX = Holder60.Invoke(((DictionaryTransform)x).ImagePath);
					}
					catch (Exception) {
					}
					try {
						dateY = Holder60.Invoke(((DictionaryTransform)y).ImagePath);
					}
					catch (Exception) {
					}
					return DateTime.Compare(dateX, dateY) * (descending ? ConstantTable.GetInt(26804) : ConstantTable.GetInt(26800));
				}
				// With neither key set, every named pair returns the same table value.
				return ConstantTable.GetInt(26808);
			}
		}
	}
}
