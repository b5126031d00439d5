/*
 * Arranges pictures as a collage of four-cornered cells whose corners are stored as fractions of
 * the canvas (the first cell is the unit square), multiplied by width and height when measured or
 * drawn. Each picture that finds no empty cell gets a cell by splitting the cell with the longest
 * edge, so one cell is added per picture. SortAndAssignPictures reorders the cells and hands the
 * non-empty paths back out in a second sorted order. RenderLayers draws cells, images, shadows,
 * the picker buttons and the selection overlays. The mouse handlers share SelectedImageIndex,
 * CurrentDragMode, PressPoint, CurrentPoint and PatternScaleY to select, pan, zoom and swap
 * images.
 */
using System;
using System.Windows;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Threading;

namespace Collage
{
/// <summary>
/// A polygon layout that adds images one polygon at a time
/// </summary>
internal class PolygonCollage : CollageCanvas
{
    /// <summary>
    /// Turning on ShowIds here means RenderLayers puts a drop shadow on the image layer by default.
    /// </summary>
    public PolygonCollage() : base()
    {
        Caption = "zigmosaic";
        ShowIds = true;
    }

    #region Layout style methods

    /// <summary>
    /// Does nothing; LoadItems places new pictures in this layout instead.
    /// </summary>
    public void OnPictureAdded(string path)
    {
        return;
    }

    /// <summary>
    /// Always throws, so picker rectangles in this layout come from GetCenteredRect in
    /// HitTestCellImage and RenderLayers.
    /// </summary>
    public Rect GetPickerButtonRect(Rect rect)
    {
        throw new Exception("getDrawRectImagePickerButton called in PolygonCollage");
    }

    /// <summary>
    /// Finds the cell whose "biggest" edge statistic is largest at the current Width and Height. It
    /// returns -1 when there are no cells, which makes callers create the first unit square. Ties
    /// keep the earlier index because only a strictly greater value replaces the current best.
    /// </summary>
    public virtual int FindLargestCellIndex()
    {
        if (this.PhotoItems.Count <= 0)
        {
            return -1;
        }

        int largestIndex = 0;
        PolygonPicture cell = (PolygonPicture)this.PhotoItems[0];
        double largest = cell.GetEdgeLengthStats(this.Width, this.Height)["biggest"];
        for (int i = 1; i < this.PhotoItems.Count; ++i)
        {
            cell = (PolygonPicture)this.PhotoItems[i];
            double size = cell.GetEdgeLengthStats(this.Width, this.Height)["biggest"];
            if (size > largest)
            {
                largest = size;
                largestIndex = i;
            }
        }

        return largestIndex;
    }

    #endregion

    #region Polygon

    /// <summary>
    /// Cuts the quad at index in two across a pair of opposite edges. The cell keeps one half, and
    /// the corner list of the other half is returned for the caller to wrap in a new PolygonPicture
    /// and add. Both halves keep four corners, so every later split can index Vertices[0..3].
    /// </summary>
    public ArrayList SplitCell(int index)
    {
        PolygonPicture cell = (PolygonPicture)this.PhotoItems[index];

        // For a non-negative random value, remainders 0 to 16 put each ratio between 0.42 and
        // 0.58. The two ratios are drawn separately, so the cut is usually slanted rather than
        // parallel to the other edges.
        double ratio1 = (double)0.42 + (double)(GeometryHelper.NextRandom() % 17) / 100;
        double ratio2 = (double)0.42 + (double)(GeometryHelper.NextRandom() % 17) / 100;

        // Only the parity of the "biggesti" entry is used. An even value cuts edges 0–1 and 2–3;
        // an odd value cuts edges 1–2 and 3–0.
        int longestEdge = (int)cell.GetEdgeLengthStats(this.Width, this.Height)["biggesti"];
        Point corner0 = (Point)cell.Vertices[0];
        Point corner1 = (Point)cell.Vertices[1];
        Point corner2 = (Point)cell.Vertices[2];
        Point corner3 = (Point)cell.Vertices[3];

        if (longestEdge % 2 == 0)
        {
            // Weighted blend of two corners: a ratio above 0.5 moves the point toward the first
            // corner. For the unit square with both ratios 0.5, split0 is (0.5,0) and split1 is
            // (0.5,1), giving a left half that stays in the cell and a right half that is
            // returned.
            Point split0 = new Point(corner0.X * (double)ratio1 + corner1.X * (double)(1.0f - ratio1), corner0.Y * (double)ratio1 + corner1.Y * (double)(1.0f - ratio1));
            Point split1 = new Point(corner2.X * (double)ratio2 + corner3.X * (double)(1.0f - ratio2), corner2.Y * (double)ratio2 + corner3.Y * (double)(1.0f - ratio2));

            ArrayList remaining = new ArrayList();
            remaining.Add(corner0);
            remaining.Add(split0);
            remaining.Add(split1);
            remaining.Add(corner3);
            cell.Vertices = remaining;

            ArrayList newCell = new ArrayList();
            newCell.Add(split0);
            newCell.Add(corner1);
            newCell.Add(corner2);
            newCell.Add(split1);

            return newCell;
        }
        else
        {
            // Same blend on the other edge pair. For the unit square with ratios 0.5, split0 is
            // (1,0.5) and split1 is (0,0.5), so the cell keeps the top half and the bottom half is
            // returned.
            Point split0 = new Point(corner1.X * (double)ratio1 + corner2.X * (double)(1.0f - ratio1), corner1.Y * (double)ratio1 + corner2.Y * (double)(1.0f - ratio1));
            Point split1 = new Point(corner3.X * (double)ratio2 + corner0.X * (double)(1.0f - ratio2), corner3.Y * (double)ratio2 + corner0.Y * (double)(1.0f - ratio2));

            ArrayList remaining = new ArrayList();
            remaining.Add(corner0);
            remaining.Add(corner1);
            remaining.Add(split0);
            remaining.Add(split1);
            cell.Vertices = remaining;

            ArrayList newCell = new ArrayList();
            newCell.Add(corner2);
            newCell.Add(corner3);
            newCell.Add(split1);
            newCell.Add(split0);

            return newCell;
        }
    }

    /// <summary>
    /// Returns the smallest "smallest" edge statistic over all cells, or 0 when there are none. The
    /// three margin helpers below scale this value, so all margins shrink as cells get smaller. The
    /// first cell is visited twice, which does not change the minimum.
    /// </summary>
    public double GetMinimumCellSize(double width, double height)
    {
        if (this.PhotoItems.Count <= 0)
        {
            return 0f;
        }

        PolygonPicture first = (PolygonPicture)this.PhotoItems[0];
        double smallest = first.GetEdgeLengthStats(width, height)["smallest"];

        double size;
        foreach (PolygonPicture polygon in this.PhotoItems)
        {
            size = polygon.GetEdgeLengthStats(width, height)["smallest"];
            if (size < smallest)
            {
                smallest = size;
            }
        }

        return smallest;
    }

    public double GetOuterMargin(double width, double height)
    {
        // Example: a minimum size of 200 and a Spacing of 0.1 give 200 * 0.7 * 0.1 = 14.
        return GetMinimumCellSize(width, height) * 0.7 * this.Spacing;
    }

    public double GetInnerMargin(double width, double height)
    {
        // Example: a minimum size of 200 and a StrokeWidth of 0.5 give 200 * 0.3 * 0.5 = 30.
        return GetMinimumCellSize(width, height) * 0.3 * this.StrokeWidth;
    }

    public double GetGapSize(double width, double height)
    {
        return GetMinimumCellSize(width, height) * this.CornerRadius;
    }

    /// <summary>
    /// Returns the first cell in list order whose outline, built with the outer margin and 0 as the
    /// last argument, contains the point. Rendering passes the gap size there instead. Returns -1
    /// when no outline contains the point.
    /// </summary>
    public int HitTestCell(Point point, double width, double height)
    {
        double borderWidth = GetOuterMargin(width, height);

        int i = 0;
        for ( ; i < this.PhotoItems.Count; ++i)
        {
            PolygonPicture cell = (PolygonPicture)this.PhotoItems[i];
            Geometry polygon = cell.GetOutlineGeometry(width, height, borderWidth, 0f);
            if (polygon.FillContains(point))
            {
                break;
            }
        }

        if (i >= this.PhotoItems.Count) // did not find a polygon containing this point
        {
            return -1;
        }

        return i;
    }

    /// <summary>
    /// Matches only an empty cell when the point falls inside both its outline and the picker-sized
    /// rectangle centred in it. A point inside a filled cell does not stop the search, so later
    /// cells are still tested.
    /// </summary>
    public int HitTestCellImage(Point point, double width, double height)
    {
        double borderWidth = GetOuterMargin(width, height);

        int i = 0;
        for ( ; i < this.PhotoItems.Count; ++i)
        {
            PolygonPicture cell = (PolygonPicture)this.PhotoItems[i];
            Geometry polygon = cell.GetOutlineGeometry(width, height, borderWidth, 0f);
            if (polygon.FillContains(point))
            {
                Rect rect = cell.GetCenteredRect(new Size(this.ImagePickerIdle.Width, this.ImagePickerIdle.Height), width, height, borderWidth);
                if (cell.IsPathEmpty() && rect.Contains(point))
                {
                    break;
                }
            }
        }

        if (i >= this.PhotoItems.Count) // did not find a polygon containing this point
        {
            return -1;
        }

        return i;
    }

    /// <summary>
    /// Places the move and scale icons beside the selected cell's centre, converted from fractional
    /// bounds to pixels. If the centre is at least 160 px from the right edge, the icons go to the
    /// right; otherwise they go to the left. Example: with width 1000 and a centre X of 900, the
    /// icons land at X 820 and 788.
    /// </summary>
    public void UpdateButtonPositions(double width, double height)
    {
        if (this.SelectedImageIndex < 0)
        {
            return;
        }

        PolygonPicture cell = (PolygonPicture)this.PhotoItems[this.SelectedImageIndex];

        Rect rect = cell.GetBounds();
        Point center = new Point((rect.X + (rect.Width / 2)) * width, (rect.Y + (rect.Height / 2)) * height);
        if (center.X < width - 160)
        {
            // Each icon is vertically centred on the cell centre by subtracting half its height.
            this.TranslateIconPosition = new Point(center.X + 80f, center.Y - this.MoveIcon.Height / 2);
            this.ZoomIconPosition = new Point(center.X + 112f, center.Y - this.ScaleIcon.Height / 2);
        }
        else
        {
            this.TranslateIconPosition = new Point(center.X - 80f, center.Y - this.MoveIcon.Height / 2);
            this.ZoomIconPosition = new Point(center.X - 112f, center.Y - this.ScaleIcon.Height / 2);
        }
    }

    /// <summary>
    /// Reorders the cells with AreaComparer, which puts the larger GetAspectRatio value first. It
    /// then sorts the non-empty paths with ImageAspectComparer over ImageCache and hands them out
    /// from the start of the list. Empty cells therefore end up last. Every cell loses its
    /// Placement, because its image or its shape pairing may have changed.
    /// </summary>
    public void SortAndAssignPictures()
    {
        if (this.PhotoItems.Count <= 0)
        {
            return;
        }

        AreaComparer areaComparer = new AreaComparer();
        // ArrayList.Sort is not stable, so cells with equal aspect ratios may change relative
        // order.
        this.PhotoItems.Sort(areaComparer);

        // get the paths of the images in the polygons
        ArrayList paths = new ArrayList();
        foreach (PolygonPicture polygon in this.PhotoItems)
        {
            if (!polygon.IsPathEmpty()) // not blank
            {
                paths.Add(polygon.PicturePath);
            }
        }

        // sort them
        ImageAspectComparer aspectComparer = new ImageAspectComparer();
        aspectComparer.Images = this.ImageCache;

        paths.Sort(aspectComparer);

        // reset polygons to contain sorted images
        for (int i = 0; i < this.PhotoItems.Count; ++i)
        {
            PolygonPicture cell = (PolygonPicture)this.PhotoItems[i];
            // There are never more paths than cells, because the paths come from the cells. Cells
            // past the last path are emptied.
            if (i < paths.Count)
            {
                cell.PicturePath = (string)paths[i];
                cell.Placement = null;
            }
            else
            {
                cell.PicturePath = null;
                cell.Placement = null;
            }
        }
    }
    #endregion

    #region Overridden methods from the base class

    public override Dictionary<object, object> WriteSaveData(Dictionary<object, object> data, bool saveAll)
    {
        // Adds nothing of its own; it returns the same dictionary the base filled.
        base.WriteSaveData(data, saveAll);

        return data;
    }

    public override void ReadSaveData(Dictionary<object, object> data)
    {
        base.ReadSaveData(data);
    }

    public override PictureItem CreatePhotoItem()
    {
        return new PolygonPicture();
    }

    /// <summary>
    /// Places each new path in a cell, then records the paths in ImageKeys and ImageCache. Every
    /// path must be a key of images, or the Dictionary indexer throws. SortAndAssignPictures runs
    /// only when the collage had no cells before, so loading into an existing layout keeps current
    /// pairings.
    /// </summary>
    public override void LoadItems(ArrayList paths, Dictionary<string, BitmapImage> images)
    {
        // The selection is cleared even when paths is null or empty.
        ClearSelection();

        if (paths == null || paths.Count == 0)
        {
            return;
        }

        bool wasEmpty = false;
        if (this.PhotoItems.Count <= 0)
        {
            wasEmpty = true;
        }

        // for each new name, add it to empty polygon list or add to the end
        foreach (string path in paths)
        {
            // While an empty cell is left, the path goes into it. Otherwise the largest cell is
            // split and the new part takes the path, so each path adds one cell.
            PolygonPicture polygon = (PolygonPicture)this.GetSlotToFill();
            if (polygon != null) // replace image in existing polygon
            {
                polygon.PicturePath = path;
                polygon.Placement = null;
            }
            else // create a new polygon
            {
                int idx = FindLargestCellIndex();
                PolygonPicture newPolygon = null;
                // No cells exist yet, so the first picture gets the whole unit square.
                if (idx < 0)
                {
                    ArrayList ptList = new ArrayList();
                    ptList.Add(new Point(0f, 0f));
                    ptList.Add(new Point(1f, 0));
                    ptList.Add(new Point(1f, 1f));
                    ptList.Add(new Point(0f, 1f));

                    newPolygon = new PolygonPicture(path, ptList);
                }
                else
                {
                    // SplitCell has already shrunk the largest cell; the returned half becomes the
                    // new picture's cell.
                    ArrayList ptList = SplitCell(idx);
                    newPolygon = new PolygonPicture(path, ptList);
                }
                this.PhotoItems.Add(newPolygon);
            }
        }

        // also update all of the main image data structures
        foreach (string path in paths)
        {
            this.ImageKeys.Add(path);
            this.ImageCache[path] = images[path];
        }

        if (wasEmpty)
        {
            SortAndAssignPictures();
        }
    }

    /// <summary>
    /// Removes the images at the given ImageKeys positions. Cells that showed them stay in the
    /// layout as empty cells rather than being deleted. The caller's list is sorted in place. After
    /// sorting, only its smallest and largest entries need range checks, and if either is out of
    /// range nothing is removed.
    /// </summary>
    public override void ApplyImageKeys(ArrayList indexes)
    {
        if (indexes == null || indexes.Count == 0)
        {
            return;
        }

        if (this.ImageKeys == null || this.ImageKeys.Count == 0)
        {
            return;
        }

        indexes.Sort();
        if ((int)indexes[0] >= this.ImageKeys.Count) // index is outside array's range
        {
            return;
        }

        if ((int)indexes[indexes.Count - 1] >= this.ImageKeys.Count) // index is outside array's range
        {
            return;
        }

        // Paths are collected before anything is removed, so removing one key cannot shift the
        // positions of the others.
        ArrayList removedPaths = new ArrayList();
        foreach (int index in indexes)
        {
            removedPaths.Add(this.ImageKeys[index]);
        }

        for (int i = 0; i < this.PhotoItems.Count; ++i)
        {
            PolygonPicture polygon = (PolygonPicture)this.PhotoItems[i];
            if (removedPaths.Contains(polygon.PicturePath))
            {
                polygon.PicturePath = null;
                polygon.Placement = null;
            }
        }

        foreach (string path in removedPaths)
        {
            this.ImageKeys.Remove(path);
            this.ImageCache.Remove(path);
        }
    }

    /// <summary>
    /// Builds one layer holding every visible cell, then adds the layer and any selection overlays
    /// to container. Only the layer gets the shadow effect, because the overlays are added to
    /// container directly. The highQuality flag separates final output from the interactive
    /// preview: only the preview draws empty-cell outlines, pickers, selection outlines and icons.
    /// </summary>
    public override void RenderLayers(ContainerVisual container, double width, double height,
            double viewTop, double viewHeight, bool highQuality, BackgroundWorker worker, 
            double progressStart, double progressRange)
    {
        if (this.PhotoItems.Count <= 0)
        {
            return;
        }

        ContainerVisual layer = new ContainerVisual();
        DropShadowEffect shadow;

        double shadowExtent = 0f;
        if (this.ShowIds)
        {
            shadow = new DropShadowEffect();
            // Shadow sizes are scaled to a 2400 px wide reference. Example: width 2400 with
            // offsets 0.1 and 0.2 gives shadowX 3 and shadowY 6, extent 6, a direction of about
            // 63.4 degrees and a depth of about 6.7.
            shadow.BlurRadius = this.ShadowBlur * 30f * (width / 2400f);
            shadow.Opacity = 0.7;
            double shadowX = this.ShadowOffsetX * (width / 2400f) * 30f;
            double shadowY = this.ShadowOffsetY * (width / 2400f) * 30f;
            shadowExtent = shadowX > shadowY ? shadowX : shadowY;
            shadow.Direction = Math.Atan2(shadowY, shadowX) * 180 / Math.PI;
            shadow.ShadowDepth = Math.Sqrt(shadowX * shadowX + shadowY * shadowY);
            if (highQuality)
            {
                shadow.RenderingBias = RenderingBias.Quality;
            }
            else
            {
                shadow.RenderingBias = RenderingBias.Performance;
            }
            layer.Effect = shadow;
        }

        // Three derived sizes: the gap (CornerRadius), the outer margin (Spacing) and the inner
        // margin (StrokeWidth). Each is a factor of the smallest cell size.
        double borderWidth = GetGapSize(width, height);
        double borderWidth_Modified = GetOuterMargin(width, height);
        double offset = GetInnerMargin(width, height);
        double opacity = 1.0f; // default opacity of images is 100%

        // while moving or scaling, draw the whole selected image and fade the cells
        if (this.SelectedImageIndex >= 0)
        {
            PolygonPicture selected = (PolygonPicture)this.PhotoItems[this.SelectedImageIndex];
            // In the preview, while the selected image is panned or zoomed, its full uncropped
            // image goes into the layer first so it sits beneath everything. All cells then draw
            // at 20% opacity so that image shows through.
            if ((this.CurrentDragMode == OneBasedLevel.Pan
                        || this.CurrentDragMode == OneBasedLevel.Zoom)
                    && (!highQuality)
                    && (!selected.IsPathEmpty()))
            {
                Rect cellRect = selected.GetInsetBounds(borderWidth_Modified, offset, width, height);
                DrawFullImageToVisual(layer, GetImage(selected.PicturePath, highQuality, -1), cellRect, selected.Placement, 1);
                opacity = 0.2f;
            }
        }

        Rect selectedRect = new Rect();
        // draw all images
        for (int i = 0; i < this.PhotoItems.Count; ++i)
        {
            if ((worker != null) && (highQuality) && (this.PhotoItems.Count > 0))
            {
                // Progress is reported only for high-quality renders with a worker. Example: start
                // 10 and range 80 at cell 5 of 10 gives 50.
                worker.ReportProgress((int)(progressStart + (progressRange * ((double)i / (double)this.PhotoItems.Count))));
            }

            PolygonPicture cell = (PolygonPicture)this.PhotoItems[i];
            Geometry polygon = cell.GetOutlineGeometry(width, height, borderWidth_Modified, borderWidth);

            Rect cellRect = cell.GetInsetBounds(borderWidth_Modified, offset, width, height);

            // culling
            if ((cellRect.Y + cellRect.Height >= viewTop - 1f - 10f * shadowExtent) && (cellRect.Y <= viewTop + viewHeight + 1f + 10f * shadowExtent))
            {
                if (!cell.IsPathEmpty()) // image exists
                {
                    // fill the cell with the border colour and then draw the image inside
                    DrawingVisual cellVisual = new DrawingVisual();
                    using (DrawingContext drawingContext = cellVisual.RenderOpen())
                    {
                        // The cell is filled with the border colour and the image is clipped on
                        // top, so the uncovered rim shows as the border. During a drag the alpha
                        // becomes 51 (255 * 0.2).
                        drawingContext.DrawGeometry(new SolidColorBrush(Color.FromArgb((byte)(255.0 * opacity), this.BorderColor.R, this.BorderColor.G, this.BorderColor.B)), null, polygon);
                    }
                    layer.Children.Add(cellVisual);

                    // draw images if appropriate
                    if ((((this.SelectedImageIndex != i) || (this.CurrentDragMode != OneBasedLevel.Pan && this.CurrentDragMode != OneBasedLevel.Zoom)) || (highQuality)))
                    {
                        Geometry clip = cell.GetRoundedGeometry(borderWidth_Modified, offset, borderWidth, width, height);
                        DrawingVisual imageVisual = new DrawingVisual();
                        imageVisual.Clip = clip;

                        this.DrawPhotoToVisual(imageVisual, cell.PicturePath, highQuality, false, cellRect, cell.Placement, opacity, borderWidth - offset);

                        layer.Children.Add(imageVisual);
                    }
                }
                else if (!highQuality) // image does not exist
                {
                    // draw a dashed outline of the empty polygon
                    DrawingVisual cellVisual = new DrawingVisual();
                    using (DrawingContext drawingContext = cellVisual.RenderOpen())
                    {
                        Pen whitePen = new Pen(Brushes.White, 2);
                        whitePen.DashStyle = DashStyles.Dash;
                        Pen grayPen = new Pen(Brushes.Gray, 1);
                        grayPen.DashStyle = DashStyles.Dash;

                        // A white pen under a thinner grey pen keeps the dashed outline visible on
                        // both light and dark backgrounds.
                        drawingContext.DrawGeometry(null, whitePen, polygon);
                        drawingContext.DrawGeometry(null, grayPen, polygon);
                    }
                    layer.Children.Add(cellVisual);

                    if (cell.HidePicker == false)
                    {
                        // draw the image picker button
                        Rect pickerRect = cell.GetCenteredRect(new Size(this.ImagePickerIdle.Width, this.ImagePickerIdle.Height),
                            width, height, borderWidth_Modified);
                        DrawImagePicker(pickerRect, cell.ToFill, layer);
                    }
                }

                // selectedRect is recorded only when the selected cell passes culling; otherwise
                // it stays an empty Rect at the origin.
                if ((!highQuality) && (this.SelectedImageIndex == i))
                {
                    selectedRect = cellRect;
                    DrawingVisual outlineVisual = new DrawingVisual();
                    using (DrawingContext drawingContext = outlineVisual.RenderOpen())
                    {
                        /*********************** Draw Outline **********************/

                        drawingContext.DrawGeometry(null, new Pen(Brushes.White, 2.5), polygon);
                        drawingContext.DrawGeometry(null, new Pen(Brushes.Blue, 1.5), polygon);
                    }
                    layer.Children.Add(outlineVisual);
                }
            }
        }
        container.Children.Add(layer);

        if ((this.SelectedImageIndex >= 0) && (!highQuality))
        {
            PolygonPicture selected = (PolygonPicture)this.PhotoItems[this.SelectedImageIndex];
            // A press that is neither a pan nor a zoom is a drag between cells. The selected image
            // follows the pointer at 70% opacity and every cell outline is drawn solid so the drop
            // target can be seen.
            if ((this.IsMouseDown) && (this.CurrentDragMode != OneBasedLevel.Pan && this.CurrentDragMode != OneBasedLevel.Zoom))
            {
                if (selected.IsPathEmpty() == false)
                {
                    Rect newCenter = new Rect(selectedRect.X + (this.CurrentPoint.X - this.PressPoint.X), selectedRect.Y + (this.CurrentPoint.Y - this.PressPoint.Y),
                        selectedRect.Width, selectedRect.Height);
                    DrawPhotoToVisualScaled(container, selected.PicturePath, highQuality, false, newCenter, selected.Placement, 0.7);
                }

                for (int i = 0; i < this.PhotoItems.Count; ++i)
                {
                    PolygonPicture cell = (PolygonPicture)this.PhotoItems[i];

                    Geometry outline = cell.GetOutlineGeometry(width, height, borderWidth_Modified, borderWidth);

                    DrawingVisual outlineVisual = new DrawingVisual();
                    using (DrawingContext drawingContext = outlineVisual.RenderOpen())
                    {
                        Pen whitePen = new Pen(Brushes.White, 2);
                        Pen grayPen = new Pen(Brushes.Gray, 1);

                        drawingContext.DrawGeometry(null, whitePen, outline);
                        drawingContext.DrawGeometry(null, grayPen, outline);
                    }
                    container.Children.Add(outlineVisual);
                }
            }
            else
            {
                PolygonPicture cell = (PolygonPicture)this.PhotoItems[this.SelectedImageIndex];
                // Move and scale icons are shown only for a filled cell when ImageScale is
                // VisibilityState.FillCells. While one icon is dragged, the other is hidden and
                // the dragged one follows the pointer.
                if (!cell.IsPathEmpty() && this.ImageScale == VisibilityState.FillCells)
                {
                    if (!this.IsMouseDown || this.CurrentDragMode == OneBasedLevel.Pan)
                    {
                        Point iconPosition = this.TranslateIconPosition;
                        if ((this.IsMouseDown && (this.CurrentDragMode == OneBasedLevel.Pan)))
                        {
                            iconPosition.X += this.CurrentPoint.X - this.PressPoint.X;
                            iconPosition.Y += this.CurrentPoint.Y - this.PressPoint.Y;
                        }

                        DrawingVisual moveVisual = new DrawingVisual();
                        using (DrawingContext drawingContext = moveVisual.RenderOpen())
                        {
                            drawingContext.DrawImage(this.MoveIcon,
                                new Rect(iconPosition.X, iconPosition.Y, this.MoveIcon.Width,
                                this.MoveIcon.Height));
                        }
                        container.Children.Add(moveVisual);
                    }

                    if (!this.IsMouseDown || this.CurrentDragMode == OneBasedLevel.Zoom)
                    {
                        Point iconPosition = this.ZoomIconPosition;
                        if ((this.IsMouseDown && (this.CurrentDragMode == OneBasedLevel.Zoom)))
                        {
                            iconPosition.X += this.CurrentPoint.X - this.PressPoint.X;
                            iconPosition.Y += this.CurrentPoint.Y - this.PressPoint.Y;
                        }

                        DrawingVisual scaleVisual = new DrawingVisual();
                        using (DrawingContext drawingContext = scaleVisual.RenderOpen())
                        {
                            drawingContext.DrawImage(this.ScaleIcon,
                                    new Rect(iconPosition.X, iconPosition.Y, this.ScaleIcon.Width,
                                        this.ScaleIcon.Height));
                        }
                        container.Children.Add(scaleVisual);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds all cells from a fresh shuffle of the image keys, one split per key, so the cell
    /// count equals the key count. Images stay as they are and current crops are lost. An empty
    /// collage returns early, so no layout is built from keys while there are no cells.
    /// </summary>
    public override void ResetLayout()
    {
        this.ClearSelection();

        if (this.PhotoItems.Count <= 0)
        {
            return;
        }

        // delete everything
        this.PhotoItems.Clear();

        // add new polygons for the shuffled images
        ArrayList keys = ShuffleImageKeys();
        // The first key gets the unit square because PhotoItems was just cleared; each later key
        // splits the current largest cell.
        foreach (string path  in keys)
        {
            int idx = FindLargestCellIndex();
            PolygonPicture newPolygon = null;
            if (idx < 0)
            {
                ArrayList ptList = new ArrayList();
                ptList.Add(new Point(0f, 0f));
                ptList.Add(new Point(1f, 0));
                ptList.Add(new Point(1f, 1f));
                ptList.Add(new Point(0f, 1f));

                newPolygon = new PolygonPicture(path, ptList);
            }
            else
            {
                ArrayList ptList = SplitCell(idx);
                newPolygon = new PolygonPicture(path, ptList);
            }
            this.PhotoItems.Add(newPolygon);
        }

        SortAndAssignPictures();
    }

    /// <summary>
    /// When the selected cell holds an image, removes that image through ApplyImageKeys. The cell
    /// stays selected and becomes empty.
    /// </summary>
    public override void RefreshView()
    {
        if (this.SelectedImageIndex >= 0)
        {
            PictureItem polygon = (PictureItem)this.PhotoItems[this.SelectedImageIndex];
            if (!polygon.IsPathEmpty())
            {
                int idx = this.ImageKeys.IndexOf(((PolygonPicture)this.PhotoItems[this.SelectedImageIndex]).PicturePath);

                ArrayList indexesOfImagesToRemove = new ArrayList();
                indexesOfImagesToRemove.Add(idx);
                this.ApplyImageKeys(indexesOfImagesToRemove);
            }
        }
    }

    /// <summary>
    /// Swaps width and height when needed so that the collage gets the requested
    /// orientation, then lays the polygons out again.
    /// </summary>
    public override void SetOrientation(int orientation)
    {
        ClearSelection();
        if (orientation == 0) // width is the larger side
        {
            // A square collage or one already in the requested orientation is left alone, and
            // orientation values other than 0 and 1 do nothing.
            if (this.Height > this.Width)
            {
                int temp = this.Height;
                this.Height = this.Width;
                this.Width = temp;

                ResetLayout();
            }
        }
        else if (orientation == 1) // height is the larger side
        {
            if (this.Height < this.Width)
            {
                int temp = this.Height;
                this.Height = this.Width;
                this.Width = temp;

                ResetLayout();
            }
        }
    }

    /// <summary>
    /// Called when the mouse is down
    /// </summary>
    public override void OnMouseDown(CollageCanvas2 imageCanvas, Point point, double width, double height, MouseButtonEventArgs e)
    {
        // Decides what the press does. A press on the move or scale icon starts a pan or zoom;
        // otherwise the press selects or deselects a cell. Icons are tested against PressPoint,
        // which must already hold this press, while cells are tested against point. The move icon
        // is tested first and wins where the two overlap.
        this.CurrentDragMode = OneBasedLevel.None; // reset which button was clicked

        if (this.SelectedImageIndex >= 0)
        {
            PolygonPicture selected = (PolygonPicture)this.PhotoItems[this.SelectedImageIndex];
            if (selected.IsPathEmpty() == false)
            {
                Rect iconRect = new Rect(this.TranslateIconPosition.X, this.TranslateIconPosition.Y, this.MoveIcon.Width, this.MoveIcon.Height);
                if (iconRect.Contains(this.PressPoint))
                {
                    this.CurrentDragMode = OneBasedLevel.Pan;
                    imageCanvas.Cursor = System.Windows.Input.Cursors.Hand;
                }
                else
                {
                    iconRect = new Rect(this.ZoomIconPosition.X, this.ZoomIconPosition.Y, this.ScaleIcon.Width, this.ScaleIcon.Height);
                    if (iconRect.Contains(this.PressPoint))
                    {
                        this.CurrentDragMode = OneBasedLevel.Zoom;
                        imageCanvas.Cursor = System.Windows.Input.Cursors.Hand;
                    }
                }
            }
        }

        if (this.CurrentDragMode != OneBasedLevel.Pan && this.CurrentDragMode != OneBasedLevel.Zoom)
        {
            // get selected polygon
            int idx = HitTestCell(point, width, height);
            if (idx < 0)
            {
                ClearImageSelection(); // reset selection if clicked outside of a polygon
            }
            else if (e.ClickCount == 1)
            {
                if (this.SelectedImageIndex == idx && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                {
                    ClearImageSelection();
                }
                else
                {
                    PictureItem picture = (PictureItem)this.PhotoItems[idx];

                    ClearTextSelection();

                    this.SelectedImageIndex = idx;
                    // show the move and scale buttons if there's an image in the newly selected polygon
                    if (picture.IsPathEmpty() == false)
                    {
                        UpdateButtonPositions(width, height);
                        imageCanvas.Cursor = System.Windows.Input.Cursors.Hand;
                    }
                }
            }
        }

        // PatternScaleY takes the selected image's current scale; OnMouseMove uses it as the
        // baseline for zooming.
        if (this.SelectedImageIndex >= 0)
        {
            PictureItem picture = (PictureItem)this.PhotoItems[this.SelectedImageIndex];
            if (picture.Placement != null)
            {
                this.PatternScaleY = picture.Placement.Scale;
            }
        }

        // Remembers which picker button was pressed, or -1; OnMouseUp opens the picker only when
        // the release is over the same button.
        this.PickerSelectedIndex = HitTestCellImage(point, width, height);
    }

    /// <summary>
    /// Called when the mouse is moving
    /// </summary>
    public override void OnMouseMove(CollageCanvas2 imageCanvas, Point point, double width, double height)
    {
        // Every move marks the mouse as down, which RenderLayers and OnMouseUp read.
        this.IsMouseDown = true;

        if (this.SelectedImageIndex >= 0)
        {
            double borderWidth = GetOuterMargin(width, height);
            double offset = GetInnerMargin(width, height);
            PolygonPicture polygon = (PolygonPicture)this.PhotoItems[this.SelectedImageIndex];

            // Pixel size of the selected cell minus the outer margin on both sides; this is the
            // area the image placement must cover.
            double rectHeight = polygon.GetBounds().Width * width - (2 * borderWidth);
            double rectLength = polygon.GetBounds().Height * height - (2 * borderWidth);

            if (this.CurrentDragMode == OneBasedLevel.Pan
                    || this.CurrentDragMode == OneBasedLevel.Zoom)
            {
                // Panning uses the step since PreviousPoint, so each move adds only the latest
                // delta.
                double dx = this.CurrentPoint.X - this.PreviousPoint.X;
                double dy = this.CurrentPoint.Y - this.PreviousPoint.Y;

                ImagePlacement adjustment = polygon.Placement;
                BitmapImage image = GetImage(polygon.PicturePath, false, -1);

                // A cell without a placement gets a centred one here, and that placement's scale
                // becomes the zoom baseline.
                if (adjustment == null)
                {
                    adjustment = ImagePlacement.CreateCentered(image, rectHeight, rectLength);

                    this.PatternScaleY = adjustment.Scale;
                }

                // FitToBounds runs before and after the change. Whenever it returns true, its
                // resulting scale becomes the new PatternScaleY.
                if (adjustment.FitToBounds(image, rectHeight, rectLength))
                {
                    this.PatternScaleY = adjustment.Scale;
                }

                if (this.CurrentDragMode == OneBasedLevel.Pan)
                {
                    adjustment.Shift(image, rectHeight, rectLength, dx, dy);
                }
                else if (this.CurrentDragMode == OneBasedLevel.Zoom)
                { // scaling
                    Rect cellRect = polygon.GetInsetBounds(borderWidth, offset, width, height);
                    Point center = new Point(cellRect.X + cellRect.Width / 2, cellRect.Y + cellRect.Height / 2);

                    double dist1 = GeometryHelper.Distance(center, this.PressPoint);
                    double dist2 = GeometryHelper.Distance(center, this.CurrentPoint);

                    // Scale is set against the distances from the press point and the current
                    // point to the cell centre, so moving away from the centre shrinks the scale.
                    // Example: baseline 0.8, distances 100 and 200 give 0.4; 100 and 50 give 1.6,
                    // which is capped at 1. At the exact centre the ratio is infinite and the cap
                    // gives 1.
                    double scale = this.PatternScaleY * (dist1 / dist2);
                    if (scale > 1)
                        scale = 1;

                    adjustment.Scale = scale;
                }

                if (adjustment.FitToBounds(image, rectHeight, rectLength))
                {
                    this.PatternScaleY = adjustment.Scale;
                }

                ((PictureItem)this.PhotoItems[this.SelectedImageIndex]).Placement = adjustment;
            }
        }
    }

    /// <summary>
    /// Called when the mouse has been released
    /// </summary>
    public override void OnMouseUp(CollageCanvas2 imageCanvas, Point point, double width, double height, MouseButtonEventArgs e)
    {
        // Ends any press. A release over another cell after a plain press moves the selected image
        // there. If the target held an image, the two images swap; if the target was empty, the
        // source becomes empty. Both placements reset and the selection follows the image.
        this.IsMouseDown = false;

        if (this.SelectedImageIndex >= 0)
        {
            imageCanvas.Cursor = System.Windows.Input.Cursors.Arrow;

            if (this.CurrentDragMode != OneBasedLevel.Pan && this.CurrentDragMode != OneBasedLevel.Zoom)
            {
                int idx = HitTestCell(point, width, height);

                if (idx >= 0 && this.SelectedImageIndex != idx)
                {
                    PolygonPicture fromSubFrame = (PolygonPicture)this.PhotoItems[this.SelectedImageIndex];
                    if (fromSubFrame.IsPathEmpty() == false)
                    {
                        PolygonPicture toSubFrame = (PolygonPicture)this.PhotoItems[idx];

                        string temp = fromSubFrame.PicturePath;
                        fromSubFrame.PicturePath = toSubFrame.PicturePath;
                        fromSubFrame.Placement = null;

                        toSubFrame.PicturePath = temp;
                        toSubFrame.Placement = null;

                        this.SelectedImageIndex = idx; // update selection to new polygon
                    }
                }
            }

            UpdateButtonPositions(width, height);
        }

        this.CurrentDragMode = OneBasedLevel.None;

        // The picker opens only if the release is over the same picker button that was pressed, so
        // dragging off the button cancels it.
        if ((this.PickerSelectedIndex >= 0) && (this.PickerSelectedIndex == HitTestCellImage(point, width, height)))
        {
            // released over the same image picker button that was pressed
            this.OwnerWindow.PickPicture(this.PickerSelectedIndex);
        }
        this.PickerSelectedIndex = -1;
    }

    #endregion
}

/// <summary>
/// Orders cells by GetAspectRatio, largest first, and reports equal ratios as 0.
/// </summary>
public class AreaComparer : IComparer
{
    int IComparer.Compare(Object x, Object y)
    {
        if (((PolygonPicture)x).GetAspectRatio() > ((PolygonPicture)y).GetAspectRatio())
        {
            return -1;
        }
        else if (((PolygonPicture)x).GetAspectRatio() < ((PolygonPicture)y).GetAspectRatio())
        {
            return 1;
        }
        else
        {
            return 0;
        }
    }
}

}
