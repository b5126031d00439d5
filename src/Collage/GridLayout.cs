/*
 * Lays out the collage's pictures as a grid with Rows × Columns cells, where cell (row, column) is
 * the PhotoItems entry at index row * Columns + column. The grid-changing methods (EnsureCapacity,
 * Reflow through SetOrientation, SetRowCount and SetColumnCount) rebuild PhotoItems so its count
 * matches Rows * Columns. The other methods index into PhotoItems by that formula. GetCellRect,
 * together with the gap, corner and inset values derived from the smaller cell side, gives the
 * geometry shared by rendering, hit testing and dragging. The mouse handlers select cells, swap
 * pictures between cells, pan or zoom a picture inside its cell, and open the picker for empty
 * cells. AllowDuplicates decides whether empty cells are refilled with repeated image keys or left
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Collections;
using System.Windows.Media;
using System.Windows.Input;
using System.IO;
using System.Windows.Media.Effects;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace Collage
{
    /// <summary>
    /// Cells are DictionaryProcessor items, and the code casts PhotoItems entries to that type
    /// throughout. Any item placed in PhotoItems must therefore be one.
    /// </summary>
    class GridLayout : CollageCanvas
    {
        /// <summary>
        /// Grid height in cells. Together with Columns it fixes how many PhotoItems entries the
        /// indexing code expects.
        /// </summary>
        public int Rows = 0;
        /// <summary>
        /// Grid width in cells, and the stride of the row-major index. For example, with 3 columns,
        /// cell (1, 2) is PhotoItems[5].
        /// </summary>
        public int Columns = 0;
        /// <summary>
        /// When true, loading, removing and shuffling fill empty or duplicate cells by cycling
        /// through ImageKeys. When false, each key is shown at most once and spare cells stay
        /// empty.
        /// </summary>
        public bool AllowDuplicates = false;

        /// <summary>
        /// Starts as a 2×2 grid with four empty cells, so PhotoItems.Count equals Rows * Columns
        /// from the beginning.
        /// </summary>
        public GridLayout()
        {
            Caption = "grid";
            ShowIds = true;
            PhotoItems.Add(new DictionaryProcessor(null));
            PhotoItems.Add(new DictionaryProcessor(null));
            PhotoItems.Add(new DictionaryProcessor(null));
            PhotoItems.Add(new DictionaryProcessor(null));
            // Rows and Columns are set to match the four items added above, keeping the index
            // formula within bounds.
            Rows = 2;
            Columns = 2;
            AllowDuplicates = false;
        }

        /// <summary>
        /// Orders cells by file name or by last-write time of their PicturePath. Cells with no
        /// usable file name end up after those that have one.
        /// </summary>
        public class FileItemComparer : IComparer
        {
            private bool sortByName;
            private bool sortByDate;
            private bool ascending;

            public FileItemComparer(bool byName, bool byDate, bool isAscending)
            {
                sortByName = byName;
                sortByDate = byDate;
                ascending = isAscending;
            }

            /// <summary>
            /// Pairs where only y has no name return -1. Whenever x has no name the result is 1,
            /// whatever y holds. byName takes priority over byDate, and with neither flag set, two
            /// named items compare equal.
            /// </summary>
            int IComparer.Compare(object x, object y)
            {
                string nameX = null;
                string nameY = null;
                try
                {
                    // Any exception from the cast or from Path.GetFileName is swallowed and leaves
                    // nameX null, which sends x down the no-name branch.
                    nameX = Path.GetFileName(((DictionaryProcessor)x).PicturePath);
                }
                catch (Exception ex)
                {
                }
                try
                {
                    nameY = Path.GetFileName(((DictionaryProcessor)y).PicturePath);
                }
                catch (Exception ex)
                {
                }
                // A name that is empty or only whitespace counts as missing, the same as null.
                if (nameX != null && nameX.Trim().Length > 0)
                {
                    if (nameY != null && nameY.Trim().Length > 0)
                    {
                        if (sortByName)
                        {
                            // string.Compare here is culture-sensitive. The sign is flipped for
                            // descending order, so "a.jpg" vs "b.jpg" yields a negative result
                            // ascending and a positive result descending.
                            return string.Compare(nameX, nameY) * (ascending ? 1 : -1);
                        }
                        else if (sortByDate)
                        {
                            // If reading a file's time throws, its time stays DateTime.MinValue,
                            // so unreadable files sort as the oldest.
                            DateTime timeX = DateTime.MinValue;
                            DateTime timeY = DateTime.MinValue;
                            try
                            {
                                timeX = File.GetLastWriteTime(((DictionaryProcessor)x).PicturePath);
                            }
                            catch (Exception ex)
                            {
                            }
                            try
                            {
                                timeY = File.GetLastWriteTime(((DictionaryProcessor)y).PicturePath);
                            }
                            catch (Exception ex)
                            {
                            }
                            // Multiplying by -1 reverses the ordering without a second comparison
                            // path.
                            return DateTime.Compare(timeX, timeY) * (ascending ? 1 : -1);
                        }
                        else
                        {
                            return 0;
                        }
                    }
                    else
                    {
                        // x has a name and y does not, so x sorts first.
                        return -1;
                    }
                }
                else
                {
                    // x has no usable name.
                    return 1;
                }
            }
        }

        /// <summary>
        /// Returns the row-major index of the cell containing point, or -1 when the point falls in
        /// a gap or outside the grid. It loops over every cell, so the cost grows with Rows *
        /// Columns.
        /// </summary>
        public int HitTestIndex(Point point, double width, double height)
        {
            double gap = this.ComputeCellSize(width, height);
            for (int row = 0; row < this.Rows; row++)
            {
                for (int column = 0; column < this.Columns; column++)
                {
                    Rect cellRect = this.GetCellRect(row, column, gap, width, height);
                    if (cellRect.Contains(point))
                    {
                        // For example, with 4 columns, a hit in row 2, column 1 returns 9.
                        return row * this.Columns + column;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns a cell index only when the point lies inside the picker bounds of an empty cell.
        /// Filled cells and the rest of an empty cell return -1.
        /// </summary>
        public int HitTestFilledCell(Point point, double width, double height)
        {
            double gap = this.ComputeCellSize(width, height);
            for (int row = 0; row < this.Rows; row++)
            {
                for (int column = 0; column < this.Columns; column++)
                {
                    Rect cellRect = this.GetCellRect(row, column, gap, width, height);
                    if (cellRect.Contains(point))
                    {
                        int result = row * this.Columns + column;
                        DictionaryProcessor item = (DictionaryProcessor)this.PhotoItems[result];
                        // The picker area is only meaningful for empty cells, matching where
                        // RenderLayers draws the picker.
                        if (item.IsPathEmpty() && this.GetPickerBounds(cellRect).Contains(point))
                        {
                            return result;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Places the move and zoom icons beside the centre of the selected cell. OnMouseDown later
        /// tests presses against these positions. Does nothing when no cell is selected.
        /// </summary>
        public void PositionDragImages(double width, double height)
        {
            if (SelectedImageIndex < 0)
            {
                return;
            }

            double gap = ComputeCellSize(width, height);

            // Converts the selected index back into (row, column). For example, index 5 with 3
            // columns gives row 1, column 2.
            int column = SelectedImageIndex % Columns;
            int row = SelectedImageIndex / Columns;
            Rect rect = GetCellRect(row, column, gap, width, height);

            Point point = new Point(rect.X + rect.Width / 2.0, rect.Y + rect.Height / 2.0);
            // Icons go to the right of the centre unless the centre lies within 160 units of the
            // right edge, in which case they are mirrored to the left. For example, with width
            // 1000 and centre X 300, the move icon sits at 380 and the zoom icon at 412.
            if (point.X < width - 160.0)
            {
                TranslateIconPosition = new Point(point.X + 80, point.Y - MoveIcon.Height / 2);
                ZoomIconPosition = new Point(point.X + 112, point.Y - ScaleIcon.Height / 2);
            }
            else
            {
                TranslateIconPosition = new Point(point.X - 80, point.Y - MoveIcon.Height / 2);
                ZoomIconPosition = new Point(point.X - 112, point.Y - ScaleIcon.Height / 2);
            }
        }

        /// <summary>
        /// Appends the grid settings under the keys "grc", "gcc" and "gadup" after the base data.
        /// Dictionary.Add throws if the base has already written any of these keys.
        /// </summary>
        public override Dictionary<object, object> WriteSaveData(Dictionary<object, object> data, bool forExport)
        {
            base.WriteSaveData(data, forExport);
            data.Add("grc", Rows);
            data.Add("gcc", Columns);
            data.Add("gadup", this.AllowDuplicates);
            return data;
        }

        /// <summary>
        /// Each key is optional, so data saved without it keeps the current value, except for
        /// AllowDuplicates.
        /// </summary>
        public override void ReadSaveData(Dictionary<object, object> data)
        {
            base.ReadSaveData(data);
            if (data.ContainsKey("grc"))
            {
                // The stored value is unboxed as long and then narrowed. A value boxed as any
                // other type throws InvalidCastException here.
                Rows = (int)((long)data["grc"]);
            }
            if (data.ContainsKey("gcc"))
            {
                Columns = (int)((long)data["gcc"]);
            }
            // When "gadup" is absent, AllowDuplicates becomes true, even though a new grid starts
            // with false.
            if (data.ContainsKey("gadup"))
            {
                this.AllowDuplicates = (bool)data["gadup"];
            }
            else
            {
                this.AllowDuplicates = true;
            }
        }

        /// <summary>
        /// Creates items of the type that every cast in this class expects.
        /// </summary>
        public override PictureItem CreatePhotoItem()
        {
            return new DictionaryProcessor();
        }

        /// <summary>
        /// Grows the grid when it has fewer than count cells, keeping each existing picture at the
        /// same (row, column). Does nothing if the grid is already large enough.
        /// </summary>
        public void EnsureCapacity(int count)
        {
            if (Rows * Columns < count)
            {
                int oldRows = Rows;
                int oldColumns = Columns;
                // The returned Width is taken as the row count and Height as the column count.
                PixelSize size = GeometryHelper.ComputeGridSize(Width, Height, Rows, Columns, count);
                Rows = size.Width;
                Columns = size.Height;
                ArrayList newItems = new ArrayList();
                for (int i = 0; i < Rows * Columns; i++)
                {
                    newItems.Add(new DictionaryProcessor(null));
                }
                // Items are copied by (row, column), not by list index. For example, going from
                // 2×2 to 2×3, the old index 3 (row 1, column 1) moves to index 1*3+1 = 4. The copy
                // relies on the new grid having at least the old number of rows and columns.
                for (int row = 0; row < oldRows; row++)
                {
                    for (int column = 0; column < oldColumns; column++)
                    {
                        newItems[row * Columns + column] = this.PhotoItems[row * oldColumns + column];
                    }
                }
                this.PhotoItems.Clear();
                this.PhotoItems.AddRange(newItems);
            }
        }

        /// <summary>
        /// Adds new image paths to the collage and places each one in a cell, growing the grid
        /// first if needed. A null or empty list only clears the selection.
        /// </summary>
        public override void LoadItems(ArrayList paths, Dictionary<string, BitmapImage> images)
        {
            this.ClearSelection();
            if (paths != null && paths.Count != 0)
            {
                // Sizes the grid for every existing key plus the new ones, so there are enough
                // cells before placement starts.
                int total = this.ImageKeys.Count + paths.Count;
                this.EnsureCapacity(total);
                ArrayList newKeys = new ArrayList();
                foreach (string text in paths)
                {
                    newKeys.Add(text);
                }
                ArrayList emptyItems = new ArrayList();
                ArrayList duplicateItems = new ArrayList();
                HashSet<string> seenPaths = new HashSet<string>();
                // Sorts cells into three groups: empty, repeating a path already seen earlier in
                // the list, or the first holder of a path. Only the first two groups are
                // candidates to receive new paths.
                for (int i = 0; i < this.PhotoItems.Count; i++)
                {
                    DictionaryProcessor item = (DictionaryProcessor)this.PhotoItems[i];
                    if (item.IsPathEmpty())
                    {
                        emptyItems.Add(item);
                    }
                    else if (seenPaths.Contains(item.PicturePath))
                    {
                        duplicateItems.Add(item);
                    }
                    else
                    {
                        seenPaths.Add(item.PicturePath);
                    }
                }
                // Empty cells flagged ToFill move to the front, keeping their relative order, so
                // those cells receive new pictures first.
                ArrayList fillFirst = new ArrayList();
                ArrayList fillLater = new ArrayList();
                foreach (PictureItem picture in emptyItems)
                {
                    if (picture.ToFill)
                    {
                        fillFirst.Add(picture);
                    }
                    else
                    {
                        fillLater.Add(picture);
                    }
                }
                emptyItems.Clear();
                emptyItems.AddRange(fillFirst);
                emptyItems.AddRange(fillLater);
                // With duplicates allowed, new keys go to empty cells first and then overwrite
                // duplicate cells. Keys repeat in a cycle until every empty cell is used.
                if (this.AllowDuplicates)
                {
                    ArrayList targets = new ArrayList();
                    targets.AddRange(emptyItems);
                    targets.AddRange(duplicateItems);
                    // The larger of the empty-cell count and the new-key count. For example, 5
                    // empty cells and 2 keys give 5 writes (A, B, A, B, A), while 2 empty cells
                    // and 5 keys also overwrite 3 duplicate cells.
                    int fillCount = (emptyItems.Count < newKeys.Count) ? newKeys.Count : emptyItems.Count;
                    for (int j = 0; j < fillCount; j++)
                    {
                        DictionaryProcessor target = (DictionaryProcessor)targets[j];
                        // Clearing Placement drops any pan or zoom that belonged to the previous
                        // picture, so the new one starts with the default placement.
                        target.PicturePath = (string)newKeys[j % newKeys.Count];
                        target.Placement = null;
                    }
                }
                else
                {
                    // Without duplicates, each new key takes the next empty cell in the
                    // ToFill-first order. Duplicate cells are left as they are.
                    int position = 0;
                    foreach (string key in newKeys)
                    {
                        DictionaryProcessor target = (DictionaryProcessor)emptyItems[position];
                        target.PicturePath = key;
                        target.Placement = null;
                        position++;
                    }
                }
                // Every path must be a key in images, because the Dictionary indexer throws
                // KeyNotFoundException for a missing key.
                foreach (string path in paths)
                {
                    this.ImageKeys.Add(path);
                    this.ImageCache[path] = images[path];
                }
            }
        }

        /// <summary>
        /// Removes the image keys at the given positions from the collage. Cells showing a removed
        /// key are refilled with remaining keys when duplicates are allowed, or emptied otherwise.
        /// The method returns early, doing nothing, when there are no indices or no keys.
        /// </summary>
        public override void ApplyImageKeys(ArrayList indices)
        {
            if (indices == null || indices.Count == 0 || this.ImageKeys == null || this.ImageKeys.Count <= 0)
            {
                return;
            }
            // Sorting puts the smallest index first and the largest last, so the two checks below
            // cover the whole list. The list must hold boxed ints for the sort and casts to work.
            indices.Sort();
            if ((int)indices[0] >= this.ImageKeys.Count)
            {
                return;
            }
            if ((int)indices[indices.Count - 1] >= this.ImageKeys.Count)
            {
                return;
            }
            // Indices are turned into key strings before anything is removed, so that removing one
            // key does not shift the positions of the others.
            ArrayList removedKeys = new ArrayList();
            foreach (int index in indices)
            {
                removedKeys.Add(this.ImageKeys[index]);
            }
            ArrayList remainingKeys = new ArrayList();
            foreach (string value in this.ImageKeys)
            {
                if (!removedKeys.Contains(value))
                {
                    remainingKeys.Add(value);
                }
            }
            // A random starting point spreads the replacements. For example, with remaining keys
            // [A, B, C] and next = 1, the affected cells get B, C, A, B and so on, in list order.
            int next = 0;
            if (remainingKeys.Count > 0)
            {
                next = GeometryHelper.NextRandom() % remainingKeys.Count;
            }
            for (int i = 0; i < this.PhotoItems.Count; i++)
            {
                DictionaryProcessor item = (DictionaryProcessor)this.PhotoItems[i];
                if (removedKeys.Contains(item.PicturePath))
                {
                    // next advances only when duplicates are allowed, one step per affected cell,
                    // which gives the round-robin order.
                    if (this.AllowDuplicates)
                    {
                        if (remainingKeys.Count > 0)
                        {
                            item.PicturePath = (string)remainingKeys[next % remainingKeys.Count];
                            item.Placement = null;
                        }
                        else
                        {
                            item.PicturePath = null;
                            item.Placement = null;
                        }
                        next++;
                    }
                    else
                    {
                        item.PicturePath = null;
                        item.Placement = null;
                    }
                }
            }
            // The keys leave ImageKeys and ImageCache only after every cell has been reassigned,
            // so no cell is left pointing at a removed key.
            foreach (string key in removedKeys)
            {
                this.ImageKeys.Remove(key);
                this.ImageCache.Remove(key);
            }
        }

        /// <summary>
        /// Reorders the cells themselves, since a cell's position is its index in PhotoItems. After
        /// sorting, pictures read in order from left to right and then from top to bottom.
        /// </summary>
        public void SortItems(bool byName, bool byDate, bool ascending)
        {
            this.PhotoItems.Sort(new GridLayout.FileItemComparer(byName, byDate, ascending));
        }

        /// <summary>
        /// Draws the grid into a new layer that carries an optional drop shadow, and then adds
        /// preview-only overlays (drag ghost, cell outlines and icons) straight into container.
        /// isFinalRender turns off every editing aid, and viewTop and viewHeight skip cells far
        /// outside the visible band.
        /// </summary>
        public override void RenderLayers(ContainerVisual container, double width, double height, double viewTop, double viewHeight, bool isFinalRender, BackgroundWorker worker, double progressStart, double progressRange)
        {
            if (Rows == 0 || Columns == 0)
            {
                return;
            }
            ContainerVisual layer = new ContainerVisual();
            DropShadowEffect dropShadowEffect = null;
            double shadowExtent = 0.0;
            if (this.ShowIds)
            {
                dropShadowEffect = new DropShadowEffect();
                // Shadow sizes are scaled against a 2400-unit-wide reference, so the same settings
                // look alike at any output width.
                dropShadowEffect.BlurRadius = this.ShadowBlur * 30.0 * (width / 2400.0);
                dropShadowEffect.Opacity = 0.7;
                double offsetX = this.ShadowOffsetX * (width / 2400.0) * 30.0;
                double offsetY = this.ShadowOffsetY * (width / 2400.0) * 30.0;
                // The larger offset is kept as the shadow's reach, and the visibility test below
                // widens its band by 10 times this value.
                if (offsetX > offsetY)
                {
                    shadowExtent = offsetX;
                }
                else
                {
                    shadowExtent = offsetY;
                }
                // Converts the offset vector into WPF's direction-and-depth form. For example,
                // offsets of 30 and 30 give a direction of 45° and a depth of about 42.4.
                dropShadowEffect.Direction = Math.Atan2(offsetY, offsetX) * 180.0 / 3.1415926535897931;
                dropShadowEffect.ShadowDepth = Math.Sqrt(offsetX * offsetX + offsetY * offsetY);
                // Final renders use the slower, higher-quality shadow. Interactive previews use
                // the faster mode.
                if (isFinalRender)
                {
                    dropShadowEffect.RenderingBias = RenderingBias.Quality;
                }
                else
                {
                    dropShadowEffect.RenderingBias = RenderingBias.Performance;
                }

                layer.Effect = dropShadowEffect;
            }
            // Despite the variable name, this value is the corner radius, and gap is the spacing
            // between cells.
            double cornerRadius = this.ComputeImageSize(width, height);
            double gap = this.ComputeCellSize(width, height);
            double inset = this.ComputeShadowInset(width, height);
            double opacity = 1.0;
            // While panning or zooming a filled selected cell, the whole picture is drawn first at
            // full opacity. Every other cell is then drawn at 0.2 opacity, so the user can see the
            // part of the picture that the cell crops away.
            if (this.SelectedImageIndex >= 0 && (this.CurrentDragMode == OneBasedLevel.Pan || this.CurrentDragMode == OneBasedLevel.Zoom) && !isFinalRender && !((DictionaryProcessor)this.PhotoItems[this.SelectedImageIndex]).IsPathEmpty())
            {
                int selectedColumn = this.SelectedImageIndex % this.Columns;
                int selectedRow = this.SelectedImageIndex / this.Columns;
                Rect rect = this.GetCellRect(selectedRow, selectedColumn, gap, width, height);
                Rect imageRect = GeometryHelper.InsetRect(rect, inset, inset);
                this.DrawFullImageToVisual(layer, this.GetImage(((DictionaryProcessor)this.PhotoItems[this.SelectedImageIndex]).PicturePath, isFinalRender, -1), imageRect, ((DictionaryProcessor)this.PhotoItems[this.SelectedImageIndex]).Placement, 1.0);
                // This opacity is applied to each cell border and photo in the loop below.
                opacity = 0.2;
            }
            int drawnCount = 0;
            Rect selectedImageRect = default(Rect);
            for (int i = 0; i < this.Rows; i++)
            {
                for (int j = 0; j < this.Columns; j++)
                {
                    // Progress is reported before the counter is incremented, so the first report
                    // equals progressStart and the last one is just short of progressStart +
                    // progressRange.
                    if (worker != null & isFinalRender && this.PhotoItems.Count > 0)
                    {
                        worker.ReportProgress((int)(progressStart + progressRange * ((double)drawnCount / (double)this.PhotoItems.Count)));
                    }
                    drawnCount++;
                    DictionaryProcessor item = (DictionaryProcessor)this.PhotoItems[i * this.Columns + j];
                    Rect cellRect = this.GetCellRect(i, j, gap, width, height);
                    // Cells that lie entirely above or below the visible band, padded by 1 unit
                    // plus 10 times the shadow reach, are skipped. They still count toward
                    // progress.
                    if (cellRect.Y + cellRect.Height >= viewTop - 1.0 - 10.0 * shadowExtent && cellRect.Y <= viewTop + viewHeight + 1.0 + 10.0 * shadowExtent)
                    {
                        Rect imageRect = default(Rect);
                        if (!item.IsPathEmpty())
                        {
                            if (this.ImageScale == VisibilityState.FillCells)
                            {
                                // In fill mode, the selected cell is skipped during a preview pan
                                // or zoom because it was already drawn in full above. A final
                                // render always draws it.
                                if ((this.SelectedImageIndex != i * this.Columns + j || (this.CurrentDragMode != OneBasedLevel.Pan && this.CurrentDragMode != OneBasedLevel.Zoom)) | isFinalRender)
                                {
                                    imageRect = GeometryHelper.InsetRect(cellRect, inset, inset);
                                    DrawingVisual drawingVisual = new DrawingVisual();
                                    using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                                    {
                                        // The border is the full cell filled with BorderColor,
                                        // with alpha taken from opacity. For example, 0.2 gives an
                                        // alpha of 51. The photo is then drawn over it inside the
                                        // inset rectangle.
                                        drawingContext.DrawRoundedRectangle(new SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)(255.0 * opacity), this.BorderColor.R, this.BorderColor.G, this.BorderColor.B)), null, cellRect, cornerRadius, cornerRadius);
                                    }
                                    layer.Children.Add(drawingVisual);
                                    // The photo's corner radius is reduced by the inset so its
                                    // rounded corners sit inside the border's corners.
                                    this.DrawPhotoToVisual(layer, item.PicturePath, isFinalRender, false, imageRect, item.Placement, opacity, cornerRadius - inset);
                                }
                            }
                            else if (this.ImageScale == VisibilityState.FitPictures)
                            {
                                BitmapImage bitmapImage = this.GetImage(item.PicturePath, false, -1);
                                Rect frameRect;
                                // Compares aspect ratios. A cell wider than the image fits to the
                                // cell height, and otherwise fits to the cell width. For example,
                                // a 400×200 cell with inset 10 and a square image gives fitHeight
                                // 180 and fitWidth 180, with a horizontal amount of (400-180-20)/2
                                // = 100 passed to InsetRect.
                                if (cellRect.Width / cellRect.Height > bitmapImage.Width / bitmapImage.Height)
                                {
                                    double fitHeight = cellRect.Height - 2.0 * inset;
                                    double fitWidth = fitHeight * (bitmapImage.Width / bitmapImage.Height);
                                    // The frame is the fitted picture plus an inset on each side,
                                    // so the border hugs the picture instead of filling the whole
                                    // cell.
                                    frameRect = GeometryHelper.InsetRect(cellRect, (cellRect.Width - fitWidth - 2.0 * inset) / 2.0, 0.0);
                                }
                                else
                                {
                                    double fitWidth = cellRect.Width - 2.0 * inset;
                                    double fitHeight = fitWidth * (bitmapImage.Height / bitmapImage.Width);
                                    frameRect = GeometryHelper.InsetRect(cellRect, 0.0, (cellRect.Height - fitHeight - 2.0 * inset) / 2.0);
                                }
                                imageRect = GeometryHelper.InsetRect(frameRect, inset, inset);
                                DrawingVisual drawingVisual2 = new DrawingVisual();
                                using (DrawingContext drawingContext2 = drawingVisual2.RenderOpen())
                                {
                                    drawingContext2.DrawRoundedRectangle(new SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)(255.0 * opacity), this.BorderColor.R, this.BorderColor.G, this.BorderColor.B)), null, frameRect, cornerRadius, cornerRadius);
                                }
                                layer.Children.Add(drawingVisual2);
                                // No placement is passed, so fit mode shows the whole picture and
                                // ignores any stored pan or zoom.
                                this.DrawPhotoToVisual(layer, item.PicturePath, isFinalRender, false, imageRect, null, opacity, cornerRadius - inset);
                            }
                        }
                        else if (!isFinalRender)
                        {
                            // Empty cells appear only in previews, as a white dashed outline over
                            // a gray dashed one so the outline stays visible on both light and
                            // dark backgrounds.
                            DrawingVisual drawingVisual3 = new DrawingVisual();
                            using (DrawingContext drawingContext3 = drawingVisual3.RenderOpen())
                            {
                                Pen pen = new Pen(System.Windows.Media.Brushes.White, 2.0);
                                pen.DashStyle = DashStyles.Dash;
                                Pen pen2 = new Pen(System.Windows.Media.Brushes.Gray, 1.0);
                                pen2.DashStyle = DashStyles.Dash;
                                drawingContext3.DrawRoundedRectangle(null, pen, cellRect, cornerRadius, cornerRadius);
                                drawingContext3.DrawRoundedRectangle(null, pen2, cellRect, cornerRadius, cornerRadius);
                            }
                            layer.Children.Add(drawingVisual3);
                            // The picker is drawn in the same bounds that HitTestFilledCell uses,
                            // so clicks line up with what is drawn.
                            if (!item.HidePicker)
                            {
                                Rect pickerRect = this.GetPickerBounds(cellRect);
                                this.DrawImagePicker(pickerRect, item.ToFill, layer);
                            }
                        }
                        // The selected cell's photo rectangle is remembered for the drag ghost
                        // below. It stays the default rectangle if the cell is empty or fell
                        // outside the visible band.
                        if (!isFinalRender && this.SelectedImageIndex == i * this.Columns + j)
                        {
                            selectedImageRect = imageRect;
                            DrawingVisual drawingVisual4 = new DrawingVisual();
                            using (DrawingContext drawingContext4 = drawingVisual4.RenderOpen())
                            {
                                drawingContext4.DrawRoundedRectangle(null, new Pen(System.Windows.Media.Brushes.White, 2.5), cellRect, cornerRadius, cornerRadius);
                                drawingContext4.DrawRoundedRectangle(null, new Pen(System.Windows.Media.Brushes.Blue, 1.5), cellRect, cornerRadius, cornerRadius);
                            }
                            layer.Children.Add(drawingVisual4);
                        }
                    }
                }
            }
            container.Children.Add(layer);
            // Overlays are added to container after the layer, so they sit above the picture
            // layer.
            if (this.SelectedImageIndex >= 0 && !isFinalRender)
            {
                DictionaryProcessor selectedItem = (DictionaryProcessor)this.PhotoItems[this.SelectedImageIndex];
                // A press-and-drag that is not a pan or zoom moves the picture to another cell. A
                // translucent copy follows the pointer and all cell outlines are shown as drop
                // targets.
                if (this.IsMouseDown && this.CurrentDragMode != OneBasedLevel.Pan && this.CurrentDragMode != OneBasedLevel.Zoom)
                {
                    if (!selectedItem.IsPathEmpty())
                    {
                        // The ghost is offset by the total movement since the press, not by the
                        // latest step.
                        Rect dragRect = new Rect(selectedImageRect.X + (this.CurrentPoint.X - this.PressPoint.X), selectedImageRect.Y + (this.CurrentPoint.Y - this.PressPoint.Y), selectedImageRect.Width, selectedImageRect.Height);
                        if (this.ImageScale == VisibilityState.FillCells)
                        {
                            this.DrawPhotoToVisualScaled(container, selectedItem.PicturePath, isFinalRender, false, dragRect, selectedItem.Placement, 0.7);
                        }
                        else if (this.ImageScale == VisibilityState.FitPictures)
                        {
                            this.DrawPhotoToVisualScaled(container, selectedItem.PicturePath, isFinalRender, false, dragRect, null, 0.7);
                        }
                    }
                    // Outlines are drawn for every cell, filled or empty, so each possible drop
                    // target is visible.
                    for (int k = 0; k < this.Rows; k++)
                    {
                        for (int l = 0; l < this.Columns; l++)
                        {
                            Rect outlineRect = this.GetCellRect(k, l, gap, width, height);
                            DrawingVisual drawingVisual5 = new DrawingVisual();
                            using (DrawingContext drawingContext5 = drawingVisual5.RenderOpen())
                            {
                                Pen pen3 = new Pen(System.Windows.Media.Brushes.White, 2.0);
                                Pen pen4 = new Pen(System.Windows.Media.Brushes.Gray, 1.0);
                                drawingContext5.DrawRoundedRectangle(null, pen3, outlineRect, cornerRadius, cornerRadius);
                                drawingContext5.DrawRoundedRectangle(null, pen4, outlineRect, cornerRadius, cornerRadius);
                            }
                            container.Children.Add(drawingVisual5);
                        }
                    }
                    // Returns early so the move and zoom icons are hidden while a cell is being
                    // dragged.
                    return;
                }
                // The move icon is shown when the mouse is idle or during a pan, and only for a
                // filled cell in fill mode, matching where OnMouseDown accepts icon presses.
                if (!selectedItem.IsPathEmpty() && this.ImageScale == VisibilityState.FillCells && (!this.IsMouseDown || this.CurrentDragMode == OneBasedLevel.Pan))
                {
                    Point point = this.TranslateIconPosition;
                    // During a pan the icon follows the pointer by the total movement since the
                    // press.
                    if (this.IsMouseDown && this.CurrentDragMode == OneBasedLevel.Pan)
                    {
                        point.X += this.CurrentPoint.X - this.PressPoint.X;
                        point.Y += this.CurrentPoint.Y - this.PressPoint.Y;
                    }
                    DrawingVisual drawingVisual6 = new DrawingVisual();
                    using (DrawingContext drawingContext6 = drawingVisual6.RenderOpen())
                    {
                        drawingContext6.DrawImage(this.MoveIcon, new Rect(point.X, point.Y, this.MoveIcon.Width, this.MoveIcon.Height));
                    }
                    container.Children.Add(drawingVisual6);
                }
                // The zoom icon follows the same rules as the move icon, but for Zoom mode.
                if (!selectedItem.IsPathEmpty() && this.ImageScale == VisibilityState.FillCells && (!this.IsMouseDown || this.CurrentDragMode == OneBasedLevel.Zoom))
                {
                    Point point2 = this.ZoomIconPosition;
                    if (this.IsMouseDown && this.CurrentDragMode == OneBasedLevel.Zoom)
                    {
                        point2.X += this.CurrentPoint.X - this.PressPoint.X;
                        point2.Y += this.CurrentPoint.Y - this.PressPoint.Y;
                    }
                    DrawingVisual drawingVisual7 = new DrawingVisual();
                    using (DrawingContext drawingContext7 = drawingVisual7.RenderOpen())
                    {
                        drawingContext7.DrawImage(this.ScaleIcon, new Rect(point2.X, point2.Y, this.ScaleIcon.Width, this.ScaleIcon.Height));
                    }
                    container.Children.Add(drawingVisual7);
                }
            }
        }

        /// <summary>
        /// Swaps the canvas width and height, together with the row and column counts, when the
        /// requested orientation does not match the current shape. Orientation 0 asks for width ≥
        /// height and 1 for height ≥ width.
        /// </summary>
        public override void SetOrientation(int orientation)
        {
            this.ClearSelection();
            // Nothing changes if the canvas already has the requested shape or is square.
            if ((orientation == 0 && this.Height > this.Width) || (orientation == 1 && this.Height < this.Width))
            {
                int num = this.Height;
                this.Height = this.Width;
                this.Width = num;
                int oldRows = this.Rows;
                int oldColumns = this.Columns;
                num = this.Rows;
                this.Rows = this.Columns;
                this.Columns = num;
                // Swapping dimensions turns a 2×3 grid into 3×2. Reflow then moves pictures so the
                // ones outside the shared 2×2 block are kept.
                this.Reflow(oldRows, oldColumns);
            }
        }

        /// <summary>
        /// Sets the row count while keeping enough cells for every image key, widening the grid if
        /// needed. Counts of zero or less are ignored.
        /// </summary>
        public void SetRowCount(int rowCount)
        {
            if (rowCount <= 0)
            {
                return;
            }
            this.ClearSelection();
            // Selection is cleared even when the count does not change.
            if (this.Rows == rowCount)
            {
                return;
            }
            int oldRows = this.Rows;
            int oldColumns = this.Columns;
            // Only when the new row count would leave fewer cells than both the current items and
            // the keys are columns added until every key fits. For example, with 6 keys, 3 columns
            // and rowCount 1, columns becomes 6.
            if (rowCount * this.Columns < this.PhotoItems.Count && rowCount * this.Columns < this.ImageKeys.Count)
            {
                int columns = this.Columns;
                while (rowCount * columns < this.ImageKeys.Count)
                {
                    columns++;
                }
                this.Columns = columns;
            }
            // Rows changes after the column check, and Reflow receives the dimensions from before
            // either change.
            this.Rows = rowCount;
            this.Reflow(oldRows, oldColumns);
        }

        /// <summary>
        /// Mirror of SetRowCount. It sets the column count and adds rows when the keys would no
        /// longer fit.
        /// </summary>
        public void SetColumnCount(int columnCount)
        {
            if (columnCount <= 0)
            {
                return;
            }
            this.ClearSelection();
            if (this.Columns == columnCount)
            {
                return;
            }
            int oldRows = this.Rows;
            int oldColumns = this.Columns;
            // For example, with 7 keys, 2 rows and columnCount 2, rows grows to 4 so that 4 * 2 =
            // 8 ≥ 7.
            if (this.Rows * columnCount < this.PhotoItems.Count && columnCount * this.Rows < this.ImageKeys.Count)
            {
                int rows = this.Rows;
                while (rows * columnCount < this.ImageKeys.Count)
                {
                    rows++;
                }
                this.Rows = rows;
            }
            this.Columns = columnCount;
            this.Reflow(oldRows, oldColumns);
        }

        /// <summary>
        /// Keeps cells in place. It either fills empty cells with keys cycled from a random start,
        /// or, when duplicates are not allowed, clears every repeated path. Which cells change
        /// depends on a random scan start.
        /// </summary>
        public void ShuffleItems()
        {
            this.ClearSelection();
            if (this.PhotoItems.Count <= 0)
            {
                return;
            }
            ArrayList emptyItems = new ArrayList();
            ArrayList duplicateItems = new ArrayList();
            HashSet<string> seenPaths = new HashSet<string>();
            // The scan begins at a random cell and wraps around, so "first occurrence" of a path
            // is decided from that point. This makes it random which copy of a duplicate survives.
            int offset = GeometryHelper.NextRandom() % this.PhotoItems.Count;
            for (int i = 0; i < this.PhotoItems.Count; i++)
            {
                int index = (i + offset) % this.PhotoItems.Count;
                DictionaryProcessor item = (DictionaryProcessor)this.PhotoItems[index];
                if (item.IsPathEmpty())
                {
                    emptyItems.Add(item);
                }
                else if (seenPaths.Contains(item.PicturePath))
                {
                    duplicateItems.Add(item);
                }
                else
                {
                    seenPaths.Add(item.PicturePath);
                }
            }
            // With duplicates allowed, duplicate cells are kept and only empty cells are assigned
            // keys.
            if (this.AllowDuplicates)
            {
                if (this.ImageKeys.Count > 0)
                {
                    // Keys are handed out in a cycle from a random start. For example, with keys
                    // [A, B, C] and next 2, the empty cells get C, A, B, C and so on.
                    int next = GeometryHelper.NextRandom() % this.ImageKeys.Count;
                    foreach (PictureItem picture in emptyItems)
                    {
                        picture.PicturePath = (string)this.ImageKeys[next % this.ImageKeys.Count];
                        picture.Placement = null;
                        next++;
                    }
                }
                return;
            }
            // Without duplicates, every later copy of a path is emptied, leaving one cell per
            // path.
            foreach (PictureItem duplicate in duplicateItems)
            {
                duplicate.PicturePath = null;
                duplicate.Placement = null;
            }
        }

        /// <summary>
        /// Rebuilds PhotoItems for the current Rows × Columns from a grid that was oldRows ×
        /// oldColumns. It keeps the shared top-left block in place, reuses the pictures that fell
        /// outside it, and makes sure no path that was shown is lost while free cells remain.
        /// </summary>
        public void Reflow(int oldRows, int oldColumns)
        {
            // The kept block is the overlap of the old and new grids in each dimension.
            int keptRows = (oldRows < this.Rows) ? oldRows : this.Rows;
            int keptColumns = (oldColumns < this.Columns) ? oldColumns : this.Columns;
            ArrayList overflow = new ArrayList();
            // Reads the old list with the old stride. Items outside the kept block go to overflow,
            // in list order.
            for (int i = 0; i < this.PhotoItems.Count; i++)
            {
                int row = i / oldColumns;
                int column = i % oldColumns;
                if (row >= keptRows || column >= keptColumns)
                {
                    overflow.Add(this.PhotoItems[i]);
                }
            }
            ArrayList previousItems = new ArrayList();
            foreach (PictureItem value in this.PhotoItems)
            {
                previousItems.Add(value);
            }
            this.PhotoItems.Clear();
            // New cells outside the kept block take overflow items first, then random keys when
            // duplicates are allowed, and otherwise empty items.
            for (int j = 0; j < this.Columns * this.Rows; j++)
            {
                int row = j / this.Columns;
                int column = j % this.Columns;
                PictureItem item;
                // Kept items are read from their old index. For example, going from 2×3 to 3×2,
                // cell (1, 1) comes from old index 1*3+1 = 4.
                if (row < keptRows && column < keptColumns)
                {
                    item = (PictureItem)previousItems[row * oldColumns + column];
                }
                else if (overflow.Count > 0)
                {
                    // Overflow is used from the end, so the last displaced item fills the first
                    // free cell.
                    item = (PictureItem)overflow[overflow.Count - 1];
                    overflow.RemoveAt(overflow.Count - 1);
                }
                else if (this.AllowDuplicates)
                {
                    // Each such cell draws an independent random key, so the same key may land in
                    // several new cells.
                    if (this.ImageKeys.Count > 0)
                    {
                        item = new DictionaryProcessor((string)this.ImageKeys[GeometryHelper.NextRandom(this.ImageKeys.Count)]);
                    }
                    else
                    {
                        item = new DictionaryProcessor(null);
                    }
                }
                else
                {
                    item = new DictionaryProcessor(null);
                }
                this.PhotoItems.Add(item);
            }
            // When every displaced item found a cell, nothing was lost and no further work is
            // needed.
            if (overflow.Count <= 0)
            {
                return;
            }
            // Leftover overflow means the grid shrank. Cells are classified again so that empty
            // and duplicate cells can take in paths that would otherwise disappear.
            ArrayList emptyItems = new ArrayList();
            ArrayList duplicateItems = new ArrayList();
            HashSet<string> seenPaths = new HashSet<string>();
            for (int k = 0; k < this.PhotoItems.Count; k++)
            {
                DictionaryProcessor processor = (DictionaryProcessor)this.PhotoItems[k];
                if (processor.IsPathEmpty())
                {
                    emptyItems.Add(processor);
                }
                else if (seenPaths.Contains(processor.PicturePath))
                {
                    duplicateItems.Add(processor);
                }
                else
                {
                    seenPaths.Add(processor.PicturePath);
                }
            }
            ArrayList targets = new ArrayList();
            targets.AddRange(emptyItems);
            targets.AddRange(duplicateItems);
            ArrayList missingPaths = new ArrayList();
            // Only non-empty paths that no cell still shows are collected, each once. For example,
            // if a dropped cell held A and another cell still shows A, A is not re-added.
            foreach (PictureItem dropped in overflow)
            {
                if (!dropped.IsPathEmpty() && !seenPaths.Contains(dropped.PicturePath) && !missingPaths.Contains(dropped.PicturePath))
                {
                    missingPaths.Add(dropped.PicturePath);
                }
            }
            // Empty cells are filled first, then duplicate cells. Each receives one missing path
            // with a cleared placement.
            for (int l = 0; l < missingPaths.Count; l++)
            {
                PictureItem target = (PictureItem)targets[l];
                target.PicturePath = (string)missingPaths[l];
                target.Placement = null;
            }
        }

        /// <summary>
        /// Returns the gap between cells as Spacing times the smaller cell side. For example, a
        /// 1000×600 area with 2×2 cells gives sides 500 and 300, so the gap is 300 * Spacing.
        /// </summary>
        public double ComputeCellSize(double width, double height)
        {
            double cellWidth = width / this.Columns;
            double cellHeight = height / this.Rows;
            double result;
            if (cellWidth < cellHeight)
            {
                result = cellWidth * this.Spacing;
            }
            else
            {
                result = cellHeight * this.Spacing;
            }
            return result;
        }

        /// <summary>
        /// Returns the corner radius for cells, as CornerRadius times the smaller cell side, so the
        /// rounding scales with cell size.
        /// </summary>
        public double ComputeImageSize(double width, double height)
        {
            double cellWidth = width / this.Columns;
            double cellHeight = height / this.Rows;
            double result;
            if (cellWidth < cellHeight)
            {
                result = cellWidth * this.CornerRadius;
            }
            else
            {
                result = cellHeight * this.CornerRadius;
            }
            return result;
        }

        /// <summary>
        /// Returns the border width between a cell's frame and its photo, as 0.3 * StrokeWidth
        /// times the smaller cell side.
        /// </summary>
        public double ComputeShadowInset(double width, double height)
        {
            double cellWidth = width / this.Columns;
            double cellHeight = height / this.Rows;
            double result;
            if (cellWidth < cellHeight)
            {
                result = cellWidth * this.StrokeWidth * 0.3;
            }
            else
            {
                result = cellHeight * this.StrokeWidth * 0.3;
            }
            return result;
        }

        /// <summary>
        /// Splits the area into equal cells with a gap before, between and after them. For example,
        /// width 1000, 2 columns and gap 20 give a cell width of (1000 - 3*20)/2 = 470, and column
        /// 1 starts at 470 + 2*20 = 510.
        /// </summary>
        public Rect GetCellRect(int row, int column, double gap, double width, double height)
        {
            double cellWidth = (width - (this.Columns + 1) * gap) / this.Columns;
            double cellHeight = (height - (this.Rows + 1) * gap) / this.Rows;
            return new Rect(column * cellWidth + (column + 1) * gap, row * cellHeight + (row + 1) * gap, cellWidth, cellHeight);
        }

        /// <summary>
        /// Randomly reorders all cells, filled or empty, by repeatedly moving a random remaining
        /// item to the end of PhotoItems. Does nothing when there are no image keys.
        /// </summary>
        public override void ResetLayout()
        {
            if (this.ImageKeys.Count <= 0)
            {
                return;
            }
            this.ClearSelection();
            ArrayList remaining = new ArrayList();
            foreach (object value in this.PhotoItems)
            {
                remaining.Add(value);
            }
            this.PhotoItems.Clear();
            // Each pass removes one item from remaining, so the loop ends after PhotoItems.Count
            // steps with every item placed once.
            while (remaining.Count > 0)
            {
                int index = GeometryHelper.NextRandom() % remaining.Count;
                DictionaryProcessor item = (DictionaryProcessor)remaining[index];
                this.PhotoItems.Add(item);
                remaining.RemoveAt(index);
            }
        }

        /// <summary>
        /// When a filled cell is selected, removes that cell's image key from the collage through
        /// ApplyImageKeys. With duplicates allowed, the key is replaced in every cell showing it;
        /// otherwise those cells are emptied.
        /// </summary>
        public override void RefreshView()
        {
            if (this.SelectedImageIndex >= 0)
            {
                DictionaryProcessor item = (DictionaryProcessor)this.PhotoItems[this.SelectedImageIndex];
                if (!item.IsPathEmpty())
                {
                    // IndexOf finds the first position of the selected path in ImageKeys.
                    int keyIndex = this.ImageKeys.IndexOf(((DictionaryProcessor)this.PhotoItems[this.SelectedImageIndex]).PicturePath);
                    ArrayList indices = new ArrayList();
                    indices.Add(keyIndex);
                    this.ApplyImageKeys(indices);
                }
            }
        }

        /// <summary>
        /// Decides what the press starts (pan, zoom, select or deselect), stores the zoom baseline,
        /// and records an empty-cell picker hit so that OnMouseUp can tell whether the click
        /// completed there.
        /// </summary>
        public override void OnMouseDown(CollageCanvas2 canvas, Point point, double width, double height, MouseButtonEventArgs e)
        {
            // None is the resting mode. A press on the move icon switches to Pan and a
            // press on the zoom icon to Zoom. Only filled cells in fill mode offer these
            // icons.
            this.CurrentDragMode = OneBasedLevel.None;
            if (this.SelectedImageIndex >= 0)
            {
                DictionaryProcessor item = (DictionaryProcessor)this.PhotoItems[this.SelectedImageIndex];
                if (!item.IsPathEmpty() && this.ImageScale == VisibilityState.FillCells)
                {
                    // The icon hit test uses PressPoint, not the point argument, so PressPoint
                    // must already hold this press's position.
                    Rect rect = new Rect(this.TranslateIconPosition.X, this.TranslateIconPosition.Y, this.MoveIcon.Width, this.MoveIcon.Height);
                    if (rect.Contains(this.PressPoint))
                    {
                        this.CurrentDragMode = OneBasedLevel.Pan;
                        canvas.Cursor = Cursors.Hand;
                    }
                    else
                    {
                        rect = new Rect(this.ZoomIconPosition.X, this.ZoomIconPosition.Y, this.ScaleIcon.Width, this.ScaleIcon.Height);
                        if (rect.Contains(this.PressPoint))
                        {
                            this.CurrentDragMode = OneBasedLevel.Zoom;
                            canvas.Cursor = Cursors.Hand;
                        }
                    }
                }
            }
            // A press that is not on an icon is handled as a cell click.
            if (this.CurrentDragMode != OneBasedLevel.Pan && this.CurrentDragMode != OneBasedLevel.Zoom)
            {
                int index = this.HitTestIndex(point, width, height);
                if (index < 0)
                {
                    this.ClearImageSelection();
                }
                else if (e.ClickCount == 1)
                {
                    // Ctrl-clicking the cell that is already selected clears the selection. A
                    // double click (ClickCount above 1) leaves the selection unchanged.
                    if (this.SelectedImageIndex == index && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                    {
                        this.ClearImageSelection();
                    }
                    else
                    {
                        // Selecting an empty cell only selects it. The icons are positioned, and
                        // the hand cursor shown, only for a filled cell.
                        PictureItem picture = (PictureItem)this.PhotoItems[index];
                        this.ClearTextSelection();
                        this.SelectedImageIndex = index;
                        if (!picture.IsPathEmpty())
                        {
                            this.PositionDragImages(width, height);
                            canvas.Cursor = Cursors.Hand;
                        }
                    }
                }
            }
            // The current scale becomes the baseline for a zoom drag, against which OnMouseMove
            // measures pointer distance.
            if (this.SelectedImageIndex >= 0)
            {
                PictureItem selected = (PictureItem)this.PhotoItems[this.SelectedImageIndex];
                if (selected.Placement != null)
                {
                    this.PatternScaleY = selected.Placement.Scale;
                }
            }
            // Set to -1 unless the press lands on an empty cell's picker.
            this.PickerSelectedIndex = this.HitTestFilledCell(point, width, height);
        }

        /// <summary>
        /// Handles a drag step. Only pan and zoom are handled here, changing the selected cell's
        /// Placement. Moving a picture to another cell is shown by RenderLayers and completed in
        /// OnMouseUp.
        /// </summary>
        public override void OnMouseMove(CollageCanvas2 canvas, Point point, double width, double height)
        {
            // Every move marks the mouse as held down, which RenderLayers reads to decide whether
            // to draw drag overlays.
            this.IsMouseDown = true;
            if (this.SelectedImageIndex >= 0)
            {
                int column = this.SelectedImageIndex % this.Columns;
                int row = this.SelectedImageIndex / this.Columns;
                double gap = this.ComputeCellSize(width, height);
                double inset = this.ComputeShadowInset(width, height);
                Rect rect = this.GetCellRect(row, column, gap, width, height);
                Rect item = GeometryHelper.InsetRect(rect, inset, inset);
                // Placement is computed against the inset photo rectangle, which is the area the
                // photo is drawn into in fill mode.
                if (this.CurrentDragMode == OneBasedLevel.Pan || this.CurrentDragMode == OneBasedLevel.Zoom)
                {
                    // Panning uses only the step since the previous point, so each call shifts the
                    // picture by the latest movement.
                    double deltaX = this.CurrentPoint.X - this.PreviousPoint.X;
                    double deltaY = this.CurrentPoint.Y - this.PreviousPoint.Y;
                    ImagePlacement placement = ((PictureItem)this.PhotoItems[this.SelectedImageIndex]).Placement;
                    BitmapImage bitmapImage = this.GetImage(((PictureItem)this.PhotoItems[this.SelectedImageIndex]).PicturePath, false, -1);
                    if (placement == null)
                    {
                        // A cell without a placement gets a centred one, and its scale becomes the
                        // zoom baseline.
                        placement = ImagePlacement.CreateCentered(bitmapImage, item.Width, item.Height);
                        this.PatternScaleY = placement.Scale;
                    }
                    // FitToBounds runs before the change, and again after it. Whenever it returns
                    // true, the baseline follows the adjusted scale.
                    if (placement.FitToBounds(bitmapImage, item.Width, item.Height))
                    {
                        this.PatternScaleY = placement.Scale;
                    }
                    if (this.CurrentDragMode == OneBasedLevel.Pan)
                    {
                        placement.Shift(bitmapImage, item.Width, item.Height, deltaX, deltaY);
                    }
                    else if (this.CurrentDragMode == OneBasedLevel.Zoom)
                    {
                        // Zoom compares the pointer's distance from the photo's centre at the
                        // press with its distance now. For example, a baseline of 0.8, a press
                        // distance of 50 and a current distance of 100 give 0.4. Moving inward to
                        // 25 gives 1.6, which is capped to 1.0.
                        Point center = new Point(item.X + item.Width / 2.0, item.Y + item.Height / 2.0);
                        double pressDistance = GeometryHelper.Distance(center, this.PressPoint);
                        double currentDistance = GeometryHelper.Distance(center, this.CurrentPoint);
                        // Moving the pointer away from the centre lowers Scale, and the cap keeps
                        // it at 1.0 or below.
                        double scale = this.PatternScaleY * (pressDistance / currentDistance);
                        if (scale > 1.0)
                        {
                            scale = 1.0;
                        }
                        placement.Scale = scale;
                    }
                    // Storing the result back is needed for a newly created placement, and keeps
                    // the cell in step with the adjusted copy.
                    if (placement.FitToBounds(bitmapImage, item.Width, item.Height))
                    {
                        this.PatternScaleY = placement.Scale;
                    }
                    ((PictureItem)this.PhotoItems[this.SelectedImageIndex]).Placement = placement;
                }
            }
        }

        /// <summary>
        /// Ends a press. A plain drag dropped on another cell swaps the two cells, and a release on
        /// the same picker that was pressed opens the picture chooser. It resets the drag mode and
        /// the picker hit afterwards.
        /// </summary>
        public override void OnMouseUp(CollageCanvas2 canvas, Point point, double width, double height, MouseButtonEventArgs e)
        {
            this.IsMouseDown = false;
            if (this.SelectedImageIndex >= 0)
            {
                canvas.Cursor = Cursors.Arrow;
                // Swapping happens only for a plain drag, never at the end of a pan or zoom.
                if (this.CurrentDragMode != OneBasedLevel.Pan && this.CurrentDragMode != OneBasedLevel.Zoom)
                {
                    int index = this.HitTestIndex(point, width, height);
                    // Dropping on the same cell, in a gap or outside the grid does nothing.
                    if (index >= 0 && this.SelectedImageIndex != index)
                    {
                        DictionaryProcessor dragged = (DictionaryProcessor)this.PhotoItems[this.SelectedImageIndex];
                        if (!dragged.IsPathEmpty())
                        {
                            DictionaryProcessor target = (DictionaryProcessor)this.PhotoItems[index];
                            // The two list entries trade places, and the selection follows the
                            // moved picture. An empty dragged cell is not moved.
                            this.PhotoItems[this.SelectedImageIndex] = target;
                            this.PhotoItems[index] = dragged;
                            this.SelectedImageIndex = index;
                        }
                    }
                }
                // The icons move next to the selected cell, which may be the new cell after a
                // swap.
                this.PositionDragImages(width, height);
            }
            this.CurrentDragMode = OneBasedLevel.None;
            // The picker opens only when both press and release hit the same empty cell's picker,
            // so dragging off the picker cancels the click.
            if (this.PickerSelectedIndex >= 0 && this.PickerSelectedIndex == this.HitTestFilledCell(point, width, height))
            {
                this.OwnerWindow.PickPicture(this.PickerSelectedIndex);
            }
            this.PickerSelectedIndex = -1;
        }
    }
}
