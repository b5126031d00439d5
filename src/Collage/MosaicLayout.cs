/*
 * Lays out a photo collage as a mosaic of rectangular tiles held in PhotoItems. Each tile is a
 * PlacedRect whose Bounds are fractions of the page, so (0, 0, 1, 1) is the whole page, and pixel
 * positions come from multiplying by the width and height in use. Tiles come from splitting the
 * largest tile as photos load or the layout resets, from the BinarySplitLayout pass in Relayout,
 * and from manual row and column splits; merging an empty tile into a neighbour removes one.
 * OnMouseDown picks a CurrentDragMode and, for edge drags, captures the tiles on both sides of the
 * edge and the snap targets; OnMouseMove then moves the edge or pans and zooms the selected photo;
 * OnMouseUp swaps photos, fires the picker and releases the edge groups. RenderLayers reads the
 * same selection, drag mode and snap state to draw frames, photos, placeholders and drag overlays.
 */
namespace Collage
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Tile gaps, corner radius and frame inset all scale with the smallest tile side from
    /// GetMinTileUnit, so every decoration shrinks as tiles are split smaller.
    /// </summary>
    internal class MosaicLayout : CollageCanvas
    {
        /// <summary>
        /// The methods below use the literals 0.06, 1E-08, 0.0001 and 0.0025 directly rather than
        /// these names, so editing a constant alone changes no behaviour. MinResizeSize is the
        /// smallest width or height fraction an edge drag may leave a tile.
        /// </summary>
        public const double MinResizeSize = 0.06;
        /// <summary>
        /// Tolerance for deciding that two tile edges coincide, used when grouping tiles along a
        /// dragged edge and when finding merge neighbours.
        /// </summary>
        public const double Epsilon = 1E-08;
        /// <summary>
        /// How close to 0 or 1 an edge must be to count as lying on the page border; border edges
        /// get a doubled margin and cannot be dragged.
        /// </summary>
        public const double EdgeTolerance = 0.0001;
        /// <summary>
        /// How near, as a page fraction, a dragged edge must come to a snap target before it jumps
        /// to it.
        /// </summary>
        public const double SnapTolerance = 0.0025;
        /// <summary>
        /// Tiles whose right edge lies on the dragged vertical edge; they widen as the edge moves
        /// right. Filled by SnapLeftRightEdges on mouse down and set to null on mouse up.
        /// </summary>
        private ArrayList tilesLeftOfHandle;
        /// <summary>
        /// Tiles whose left edge lies on the dragged vertical edge; they shift and narrow as it
        /// moves right. OnMouseMove reads element 0 for the edge's current X.
        /// </summary>
        private ArrayList tilesRightOfHandle;
        /// <summary>
        /// Tiles whose bottom edge lies on the dragged horizontal edge; the ResizeHeight
        /// counterpart of tilesLeftOfHandle.
        /// </summary>
        private ArrayList tilesAboveHandle;
        /// <summary>
        /// Tiles whose top edge lies on the dragged horizontal edge; element 0 gives the edge's
        /// current Y during a ResizeHeight drag.
        /// </summary>
        private ArrayList tilesBelowHandle;
        /// <summary>
        /// Fixed page fractions an edge may snap to; ConstrainToSnap checks them in insertion
        /// order, after snapEdges.
        /// </summary>
        private ArrayList snapFractions;
        /// <summary>
        /// Tile edge positions captured when an edge drag starts; ConstrainToSnap checks them
        /// before snapFractions.
        /// </summary>
        private ArrayList snapEdges;
        /// <summary>
        /// Set by ConstrainToSnap; while it is true during a drag, RenderLayers draws the yellow
        /// guide at snapValue.
        /// </summary>
        private bool isSnapped;
        /// <summary>
        /// The last value ConstrainToSnap returned, snapped or not; RenderLayers draws the guide
        /// there and shows it as the percentage label.
        /// </summary>
        private double snapValue;
        /// <summary>
        /// Unsnapped edge position as a page fraction, built up from pointer deltas, so that
        /// snapping does not swallow pointer movement.
        /// </summary>
        private double dragEdge;

        public MosaicLayout()
        {
            Caption = "mosaic";
            // ShowIds being true makes RenderLayers put a drop shadow on the tile layer.
            ShowIds = true;
            // A new mosaic starts with one empty tile covering the whole page, so there is always
            // a tile to split or fill.
            PhotoItems.Add(new PlacedRect(null, new Rect(0.0, 0.0, 1.0, 1.0)));
            // The edge groups and snapEdges stay null until an edge drag begins.
            tilesLeftOfHandle = null;
            tilesRightOfHandle = null;
            tilesBelowHandle = null;
            tilesAboveHandle = null;
            snapEdges = null;
            // Snap targets are halves, thirds, quarters and fifths of the page. Any two are at
            // least 0.05 apart, far more than the 0.0025 snap tolerance, so at most one can match
            // a given position.
            snapFractions = new ArrayList();
            snapFractions.Add(0.5);
            snapFractions.Add(0.33333333333333331);
            snapFractions.Add(0.66666666666666663);
            snapFractions.Add(0.25);
            snapFractions.Add(0.75);
            snapFractions.Add(0.2);
            snapFractions.Add(0.4);
            snapFractions.Add(0.6);
            snapFractions.Add(0.8);
        }

        public void NotifyStatus(string message)
        {
        }

        /// <summary>
        /// Returns the index of the tile with the greatest MinScaledExtent at the page's Width and
        /// Height, or -1 when there are no tiles. The strict greater-than lets the earliest tile
        /// win a tie. LoadItems and ResetLayout use it to choose the tile to split next.
        /// </summary>
        public virtual int FindLargestTileIndex()
        {
            if (PhotoItems.Count <= 0)
            {
                return -1;
            }
            int result = 0;
            PlacedRect first = (PlacedRect)PhotoItems[0];
            double largest = first.MinScaledExtent(Width, Height);
            for (int i = 1; i < PhotoItems.Count; i++)
            {
                PlacedRect tile = (PlacedRect)PhotoItems[i];
                double extent = tile.MinScaledExtent(Width, Height);
                if (extent > largest)
                {
                    largest = extent;
                    result = i;
                }
            }
            return result;
        }

        /// <summary>
        /// Cuts tile tileIndex in two, shrinks it to the first part and returns the bounds of the
        /// second, which the caller must turn into a new tile; together the two parts cover exactly
        /// the old bounds. With automatic set, the tile's pixel shape picks the cut direction and
        /// splitWidth is ignored. Otherwise splitWidth true cuts side by side and false stacks,
        /// always at the midpoint.
        /// </summary>
        public Rect SplitTile(int tileIndex, bool automatic, bool splitWidth)
        {
            PlacedRect tile = (PlacedRect)PhotoItems[tileIndex];
            double ratio;
            Rect bounds = tile.Bounds;
            bool splitHeight = true;
            if (automatic)
            {
                // Pixel sizes are compared, not fractions: a tile 0.5 wide and 0.5 high on a 1200
                // x 800 page is 600 x 400 px, which is not taller than wide, so it is cut side by
                // side.
                splitHeight = (tile.Bounds.Width * Width < tile.Bounds.Height * Height);
                // The ratio is 0.5 when ShouldSplitEvenly says so; otherwise it is 0.35 plus
                // GeometryHelper.NextRandom(30) hundredths.
                ratio = ShouldSplitEvenly() ? 0.5 : (0.35 + GeometryHelper.NextRandom(30) / 100.0);
            }
            else
            {
                splitHeight = !splitWidth;
                ratio = 0.5;
            }
            // Stacked cut: the tile keeps the top part and the returned rect is the bottom. With
            // bounds (0, 0, 1, 1) and ratio 0.4, the tile becomes (0, 0, 1, 0.4) and the result is
            // (0, 0.4, 1, 0.6).
            if (splitHeight)
            {
                tile.Bounds = new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height * ratio);
                // Placement is reset because any crop or zoom was set for the old tile shape.
                tile.Placement = null;
                return new Rect(bounds.X, bounds.Y + bounds.Height * ratio, bounds.Width, (1.0 - ratio) * bounds.Height);
            }
            // Side-by-side cut: the tile keeps the left part and the returned rect is the right
            // part.
            tile.Bounds = new Rect(bounds.X, bounds.Y, bounds.Width * ratio, bounds.Height);
            tile.Placement = null;
            return new Rect(bounds.X + bounds.Width * ratio, bounds.Y, (1.0 - ratio) * bounds.Width, bounds.Height);
        }

        /// <summary>
        /// Passing false splits the selected tile into two stacked halves.
        /// </summary>
        public void SplitSelectedColumn()
        {
            AddSplitTile(false);
        }

        /// <summary>
        /// Passing true splits the selected tile into two side-by-side halves.
        /// </summary>
        public void SplitSelectedRow()
        {
            AddSplitTile(true);
        }

        /// <summary>
        /// Does nothing without a selection. The new empty tile is appended, so existing indices,
        /// SelectedImageIndex included, still name the same tiles.
        /// </summary>
        public void AddSplitTile(bool splitWidth)
        {
            if (SelectedImageIndex >= 0)
            {
                Rect bounds = SplitTile(SelectedImageIndex, false, splitWidth);
                PictureItem item = CreatePhotoItem();
                ((PlacedRect)item).Bounds = bounds;
                PhotoItems.Add(item);
            }
        }

        /// <summary>
        /// Returns the shortest pixel side of any tile, taking each tile's width fraction times
        /// width and height fraction times height. Tiles 0.5 x 0.25 and 0.5 x 0.75 on a 1000 x 800
        /// page give sides 500, 200, 500 and 600, so the result is 200. With no tiles it returns 0,
        /// which makes the margin, corner radius and inset all 0.
        /// </summary>
        public double GetMinTileUnit(double width, double height)
        {
            if (PhotoItems.Count <= 0)
            {
                return 0.0;
            }
            double minimum = width * ((PlacedRect)PhotoItems[0]).Bounds.Width;
            foreach (PlacedRect tile in PhotoItems)
            {
                double extent = width * tile.Bounds.Width;
                if (extent < minimum)
                {
                    minimum = extent;
                }
                extent = height * tile.Bounds.Height;
                if (extent < minimum)
                {
                    minimum = extent;
                }
            }
            return minimum;
        }

        /// <summary>
        /// Margin around each tile in pixels: 0.7 times Spacing times the smallest tile side. With
        /// a 200 px smallest side and Spacing 0.1 it is 14 px, so neighbouring tiles sit 28 px
        /// apart.
        /// </summary>
        public double ComputeMargin(double width, double height)
        {
            return GetMinTileUnit(width, height) * 0.7 * Spacing;
        }

        /// <summary>
        /// RenderLayers uses this result as the corner radius of frames and outlines: CornerRadius
        /// times the smallest tile side.
        /// </summary>
        public double ComputeSpacing(double width, double height)
        {
            return GetMinTileUnit(width, height) * CornerRadius;
        }

        /// <summary>
        /// Width of the frame band between a tile's outline and its photo: 0.3 times StrokeWidth
        /// times the smallest tile side.
        /// </summary>
        public double ComputeFrameInset(double width, double height)
        {
            return GetMinTileUnit(width, height) * StrokeWidth * 0.3;
        }

        /// <summary>
        /// Converts a tile's fractional bounds to the pixel rect its frame fills. Each side is
        /// pulled in by margin, doubled on sides that lie on the page border, so the outer border
        /// matches the two-margin gap between neighbours. Tile (0, 0, 0.5, 1) on 1000 x 800 with
        /// margin 5 gets left 10, right 5, top 10 and bottom 10, giving (10, 10, 485, 780).
        /// </summary>
        public Rect GetTileContentRect(PlacedRect tile,
                         double margin, double width, double height)
        {
            double left = (tile.Bounds.X < 0.0001) ? (2.0 * margin) : margin;
            double right = (tile.Bounds.X + tile.Bounds.Width > 0.9999) ? (2.0 * margin) : margin;
            double top = (tile.Bounds.Y < 0.0001) ? (2.0 * margin) : margin;
            double bottom = (tile.Bounds.Y + tile.Bounds.Height > 0.9999) ? (2.0 * margin) : margin;
            return new Rect(tile.Bounds.X * width + left, tile.Bounds.Y * height + top, tile.Bounds.Width * width - (left + right), tile.Bounds.Height * height - (top + bottom));
        }

        /// <summary>
        /// Returns the index of the first tile whose content rect holds the point, or -1 for a
        /// point in a gap or off the page. OnMouseDown uses it to select and OnMouseUp to find the
        /// drop target.
        /// </summary>
        public int HitTestTile(Point point, double width, double height)
        {
            double margin = ComputeMargin(width, height);
            for (int i = 0; i < PhotoItems.Count; i++)
            {
                PlacedRect tile = (PlacedRect)PhotoItems[i];
                if (GetTileContentRect(tile, margin, width, height).Contains(point))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Like HitTestTile, but counts only empty tiles, and only when the point also falls inside
        /// the picker area that GetPickerBounds derives from the content rect. OnMouseDown stores
        /// its result as PickerSelectedIndex, and OnMouseUp compares it again on release.
        /// </summary>
        public int HitTestTileContent(Point point, double width, double height)
        {
            double margin = ComputeMargin(width, height);
            for (int i = 0; i < PhotoItems.Count; i++)
            {
                PlacedRect tile = (PlacedRect)PhotoItems[i];
                Rect r;
                if ((r = GetTileContentRect(tile, margin, width, height)).Contains(point) && tile.IsPathEmpty() && GetPickerBounds(r).Contains(point))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Places the move and zoom icons beside the selected tile's centre in pixels, vertically
        /// centred on it. If the centre is more than 160 px from the right edge, they go to its
        /// right at +80 and +112 px; otherwise they go to its left at -80 and -112 px. OnMouseDown
        /// hit-tests these positions and RenderLayers draws at them, so the method is called after
        /// selecting a filled tile and after every mouse release.
        /// </summary>
        public void PositionDragImages(double width, double height)
        {
            if (SelectedImageIndex < 0)
            {
                return;
            }
            PlacedRect tile = (PlacedRect)PhotoItems[SelectedImageIndex];
            Point point = new Point((tile.Bounds.X + tile.Bounds.Width / 2.0) * width, (tile.Bounds.Y + tile.Bounds.Height / 2.0) * height);
            if (point.X < width - 160.0)
            {
                TranslateIconPosition = new Point(point.X + 80.0, point.Y - MoveIcon.Height / 2.0);
                ZoomIconPosition = new Point(point.X + 112.0, point.Y - ScaleIcon.Height / 2.0);
                return;
            }
            TranslateIconPosition = new Point(point.X - 80.0, point.Y - MoveIcon.Height / 2.0);
            ZoomIconPosition = new Point(point.X - 112.0, point.Y - ScaleIcon.Height / 2.0);
        }

        /// <summary>
        /// Pairs photos with tiles by shape. Tiles are sorted with AspectRatioDescComparer and the
        /// photo paths already in them with ImageAspectComparer over ImageCache; the i-th tile then
        /// gets the i-th path, and tiles past the path count become empty. The sort reorders
        /// PhotoItems itself, so an index held elsewhere, such as SelectedImageIndex, no longer
        /// names the same tile.
        /// </summary>
        public void RelabelTiles()
        {
            if (PhotoItems.Count <= 0)
            {
                return;
            }
            AspectRatioDescComparer tileComparer = new AspectRatioDescComparer();
            PhotoItems.Sort(tileComparer);
            // Paths are gathered from the tiles themselves, so there are never more paths than
            // tiles and every photo gets a tile again.
            ArrayList paths = new ArrayList();
            foreach (PlacedRect tile in PhotoItems)
            {
                if (!tile.IsPathEmpty())
                {
                    paths.Add(tile.PicturePath);
                }
            }
            ImageAspectComparer imageComparer = new ImageAspectComparer();
            imageComparer.Images = ImageCache;
            paths.Sort(imageComparer);
            for (int i = 0; i < PhotoItems.Count; i++)
            {
                PlacedRect tile = (PlacedRect)PhotoItems[i];
                if (i < paths.Count)
                {
                    tile.PicturePath = (string)paths[i];
                    // Placements are cleared because each tile may now show a different photo.
                    tile.Placement = null;
                }
                else
                {
                    tile.PicturePath = null;
                    tile.Placement = null;
                }
            }
        }

        /// <summary>
        /// Returning false makes automatic splits in SplitTile use a random ratio instead of 0.5.
        /// </summary>
        public virtual bool ShouldSplitEvenly()
        {
            return false;
        }

        /// <summary>
        /// Adds nothing beyond the base data and returns the same dictionary it was given.
        /// </summary>
        public override Dictionary<object, object> WriteSaveData(Dictionary<object, object> data, bool forExport)
        {
            base.WriteSaveData(data, forExport);
            return data;
        }

        /// <summary>
        /// Reads only what the base class reads; tile bounds get no handling of their own here.
        /// </summary>
        public override void ReadSaveData(Dictionary<object, object> data)
        {
            base.ReadSaveData(data);
        }

        /// <summary>
        /// Makes every new tile a PlacedRect, which the casts throughout this class rely on.
        /// </summary>
        public override PictureItem CreatePhotoItem()
        {
            return new PlacedRect();
        }

        /// <summary>
        /// Prepares a ResizeWidth drag of the vertical edge on handleTile's left side. It gathers
        /// every tile on either side of that edge, growing the vertical span until the tiles on
        /// each side fill it, so the whole straight edge moves as one and no tile is left
        /// overlapping or gapped. It also captures the X of every tile not on the page's left
        /// border as snap targets.
        /// </summary>
        public void SnapLeftRightEdges(PlacedRect handleTile)
        {
            double x = handleTile.Bounds.X;
            // The unsnapped drag position starts exactly at the edge.
            dragEdge = x;
            double bottom = handleTile.Bounds.Y + handleTile.Bounds.Height;
            double top = handleTile.Bounds.Y;
            ArrayList leftTiles = new ArrayList();
            ArrayList rightTiles = new ArrayList();
            // visited stops a tile from being added twice, since the scan repeats each time the
            // span grows.
            HashSet<int> visited = new HashSet<int>();
            while (true)
            {
                for (int i = 0; i < PhotoItems.Count; i++)
                {
                    if (!visited.Contains(i))
                    {
                        PlacedRect tile = (PlacedRect)PhotoItems[i];
                        double tileTop = tile.Bounds.Y;
                        double tileBottom = tile.Bounds.Y + tile.Bounds.Height;
                        // Only tiles that overlap the current span with positive length count; a
                        // tile that only touches the span's end is picked up on a later pass once
                        // the span has grown.
                        if (tileTop - bottom < 0.0 && top - tileBottom < 0.0)
                        {
                            // A left edge on x puts the tile right of the handle; a right edge on
                            // x puts it on the left side.
                            if (Math.Abs(tile.Bounds.X - x) < 1E-08)
                            {
                                rightTiles.Add(tile);
                                visited.Add(i);
                            }
                            else if (Math.Abs(tile.Bounds.X + tile.Bounds.Width - x) < 1E-08)
                            {
                                leftTiles.Add(tile);
                                visited.Add(i);
                            }
                        }
                    }
                }
                // Grow the span to cover every tile found so far, so the next pass can reach tiles
                // further along the same edge.
                double leftTotal = 0.0;
                double rightTotal = 0.0;
                foreach (PlacedRect tile in leftTiles)
                {
                    leftTotal += tile.Bounds.Height;
                    if (top > tile.Bounds.Y)
                    {
                        top = tile.Bounds.Y;
                    }
                    if (bottom < tile.Bounds.Y + tile.Bounds.Height)
                    {
                        bottom = tile.Bounds.Y + tile.Bounds.Height;
                    }
                }
                foreach (PlacedRect tile in rightTiles)
                {
                    rightTotal += tile.Bounds.Height;
                    if (top > tile.Bounds.Y)
                    {
                        top = tile.Bounds.Y;
                    }
                    if (bottom < tile.Bounds.Y + tile.Bounds.Height)
                    {
                        bottom = tile.Bounds.Y + tile.Bounds.Height;
                    }
                }
                // Stop once each side's summed heights fill the span, meaning the edge is covered
                // on both sides. Example: edge x = 0.5, handle (0.5, 0, 0.5, 0.5), left tile (0,
                // 0, 0.5, 1). The first pass gives span 0 to 1, left total 1 and right total 0.5,
                // so another pass adds (0.5, 0.5, 0.5, 0.5) and the right total reaches 1.
                if (bottom - top - leftTotal <= 1E-08 && bottom - top - rightTotal <= 1E-08)
                {
                    break;
                }
            }
            tilesLeftOfHandle = leftTiles;
            tilesRightOfHandle = rightTiles;
            GeometryHelper.Log("left positions count:" + tilesLeftOfHandle.Count);
            GeometryHelper.Log("right positions count:" + tilesRightOfHandle.Count);
            // snapEdges includes x itself, so a drag released within the snap tolerance of its
            // start puts the edge back exactly where it was. The values are boxed copies and do
            // not follow the tiles as they move.
            snapEdges = new ArrayList();
            foreach (PlacedRect tile in PhotoItems)
            {
                if (tile.Bounds.X > 0.0001)
                {
                    snapEdges.Add(tile.Bounds.X);
                }
            }
        }

        /// <summary>
        /// Vertical counterpart of SnapLeftRightEdges, for a ResizeHeight drag of handleTile's top
        /// edge. Tiles whose top lies on y go below, tiles whose bottom lies on y go above, and the
        /// horizontal span grows until the widths on both sides fill it. The snap targets are the Y
        /// of every tile not on the top border.
        /// </summary>
        public void SnapTopBottomEdges(PlacedRect handleTile)
        {
            double y = handleTile.Bounds.Y;
            dragEdge = y;
            double right = handleTile.Bounds.X + handleTile.Bounds.Width;
            double left = handleTile.Bounds.X;
            ArrayList aboveTiles = new ArrayList();
            ArrayList belowTiles = new ArrayList();
            HashSet<int> visited = new HashSet<int>();
            while (true)
            {
                for (int i = 0; i < PhotoItems.Count; i++)
                {
                    if (!visited.Contains(i))
                    {
                        PlacedRect tile = (PlacedRect)PhotoItems[i];
                        double tileLeft = tile.Bounds.X;
                        double tileRight = tile.Bounds.X + tile.Bounds.Width;
                        if (tileLeft - right < 0.0 && left - tileRight < 0.0)
                        {
                            if (Math.Abs(tile.Bounds.Y - y) < 1E-08)
                            {
                                belowTiles.Add(tile);
                                visited.Add(i);
                            }
                            else if (Math.Abs(tile.Bounds.Y + tile.Bounds.Height - y) < 1E-08)
                            {
                                aboveTiles.Add(tile);
                                visited.Add(i);
                            }
                        }
                    }
                }
                double aboveTotal = 0.0;
                double belowTotal = 0.0;
                foreach (PlacedRect tile in aboveTiles)
                {
                    aboveTotal += tile.Bounds.Width;
                    if (left > tile.Bounds.X)
                    {
                        left = tile.Bounds.X;
                    }
                    if (right < tile.Bounds.X + tile.Bounds.Width)
                    {
                        right = tile.Bounds.X + tile.Bounds.Width;
                    }
                }
                foreach (PlacedRect tile in belowTiles)
                {
                    belowTotal += tile.Bounds.Width;
                    if (left > tile.Bounds.X)
                    {
                        left = tile.Bounds.X;
                    }
                    if (right < tile.Bounds.X + tile.Bounds.Width)
                    {
                        right = tile.Bounds.X + tile.Bounds.Width;
                    }
                }
                // Same stop rule as the vertical-edge case: both sides' summed widths must fill
                // the span between left and right.
                if (right - left - aboveTotal <= 1E-08 && right - left - belowTotal <= 1E-08)
                {
                    break;
                }
            }
            tilesAboveHandle = aboveTiles;
            tilesBelowHandle = belowTiles;
            snapEdges = new ArrayList();
            foreach (PlacedRect tile in PhotoItems)
            {
                if (tile.Bounds.Y > 0.0001)
                {
                    snapEdges.Add(tile.Bounds.Y);
                }
            }
        }

        /// <summary>
        /// Adds photos. Each path first fills the slot GetSlotToFill returns; when there is none,
        /// the largest tile is split automatically and the new part takes the path. The paths are
        /// then registered in ImageKeys and ImageCache. If the collage had at most one tile on
        /// entry, Relayout then rebuilds everything, so the split-based placement lasts only when
        /// adding to an existing layout.
        /// </summary>
        public override void LoadItems(ArrayList paths, Dictionary<string, BitmapImage> images)
        {
            ClearSelection();
            if (paths == null || paths.Count == 0)
            {
                return;
            }
            bool relayout = false;
            if (PhotoItems.Count <= 1)
            {
                relayout = true;
            }
            foreach (string path in paths)
            {
                PictureItem selected = GetSlotToFill();
                if (selected != null)
                {
                    selected.PicturePath = path;
                    selected.Placement = null;
                }
                else
                {
                    int largestIndex = FindLargestTileIndex();
                    PlacedRect tile = null;
                    Rect rect;
                    if (largestIndex < 0)
                    {
                        // Reached only when PhotoItems is empty; the photo then takes the whole
                        // page.
                        rect = new Rect(0.0, 0.0, 1.0, 1.0);
                    }
                    else
                    {
                        // automatic is true, so the false passed for splitWidth has no effect.
                        rect = SplitTile(largestIndex, true, false);
                    }
                    tile = new PlacedRect(path, rect);
                    PhotoItems.Add(tile);
                }
            }
            // images needs an entry for every path; the Dictionary indexer throws
            // KeyNotFoundException otherwise.
            foreach (object obj in paths)
            {
                string path = (string)obj;
                ImageKeys.Add(path);
                ImageCache.Add(path, images[path]);
            }
            // Relayout runs last because it reads ImageKeys, which only now holds the new paths.
            if (relayout)
            {
                Relayout();
            }
        }

        /// <summary>
        /// Removes the photos at the given ImageKeys indices from the collage. Tiles showing them
        /// are emptied but stay in the layout, and the keys leave ImageKeys and ImageCache. Does
        /// nothing for a null or empty list, or when there are no keys.
        /// </summary>
        public override void ApplyImageKeys(ArrayList indices)
        {
            if (indices == null || indices.Count == 0)
            {
                return;
            }
            if (ImageKeys != null && ImageKeys.Count > 0)
            {
                ClearSelection();
                // Sorts the caller's list in place; after sorting, checking the first and last
                // entries covers the upper bound of every index.
                indices.Sort();
                if ((int)indices[0] >= ImageKeys.Count)
                {
                    return;
                }
                if ((int)indices[indices.Count - 1] >= ImageKeys.Count)
                {
                    return;
                }
                // Keys are collected before any removal because removing from ImageKeys shifts
                // later indices. Removing indices 1 and 3 from five keys one at a time by index
                // would take the original keys 1 and 4.
                ArrayList removed = new ArrayList();
                foreach (object obj in indices)
                {
                    int index = (int)obj;
                    removed.Add(ImageKeys[index]);
                }
                for (int i = 0; i < PhotoItems.Count; i++)
                {
                    PlacedRect tile = (PlacedRect)PhotoItems[i];
                    // Matching is by path, so every tile showing a removed photo is emptied, not
                    // just the first.
                    if (removed.Contains(tile.PicturePath))
                    {
                        tile.PicturePath = null;
                        tile.Placement = null;
                    }
                }
                // Removing by key rather than by index keeps the earlier sort and range check
                // valid however many keys go.
                foreach (object obj2 in removed)
                {
                    string key = (string)obj2;
                    ImageKeys.Remove(key);
                    ImageCache.Remove(key);
                }
            }
        }

        /// <summary>
        /// Draws the collage into target. Tiles go into one ContainerVisual layer that may carry a
        /// drop shadow; selection overlays are then added straight to target after it, so they draw
        /// above the tiles and are never shadowed. visibleTop and visibleHeight cull tiles outside
        /// the visible band. finalRender drops the editing decorations, placeholders and overlays
        /// and turns on progress reporting.
        /// </summary>
        public override void RenderLayers(ContainerVisual target,
                                       double width, double height, double visibleTop, double visibleHeight, bool finalRender,
                                       BackgroundWorker worker, double progressStart, double progressRange)
        {
            if (PhotoItems.Count <= 0)
            {
                return;
            }
            ContainerVisual layer = new ContainerVisual();
            double shadowExtent = 0.0;
            if (ShowIds)
            {
                DropShadowEffect dropShadowEffect = new DropShadowEffect();
                // Shadow sizes scale with width / 2400, so the shadow keeps the same proportion at
                // any output width.
                dropShadowEffect.BlurRadius = ShadowBlur * 30.0 * (width / 2400.0);
                dropShadowEffect.Opacity = 0.7;
                double offsetX = ShadowOffsetX * (width / 2400.0) * 30.0;
                double offsetY = ShadowOffsetY * (width / 2400.0) * 30.0;
                // shadowExtent is the larger offset in pixels; the culling test below widens by it
                // so that shadows of tiles just off-screen are still drawn.
                shadowExtent = (offsetX > offsetY) ? offsetX : offsetY;
                // Direction is the offset's angle in degrees and ShadowDepth its length: offsets
                // of 30 and 40 give depth 50 and a direction of about 53.13 degrees.
                dropShadowEffect.Direction = Math.Atan2(offsetY, offsetX) * 57.29577951308232;
                dropShadowEffect.ShadowDepth = Math.Sqrt(offsetX * offsetX + offsetY * offsetY);
                if (finalRender)
                {
                    dropShadowEffect.RenderingBias = RenderingBias.Quality;
                }
                else
                {
                    dropShadowEffect.RenderingBias = RenderingBias.Performance;
                }
                layer.Effect = dropShadowEffect;
            }
            // The corner radius, margin and inset all scale with the smallest tile side at this
            // width and height.
            double cornerRadius = ComputeSpacing(width, height);
            double margin = ComputeMargin(width, height);
            double inset = ComputeFrameInset(width, height);
            // opacity drops to 0.2 below when the selected photo is being panned or zoomed.
            double opacity = 1.0;
            // While the selected photo is moved or zoomed (Pan and Zoom, set from the move
            // and zoom icons in OnMouseDown), the whole image is drawn first. Every other tile is
            // then drawn at 0.2 opacity, so the cropped-away parts show through.
            if (SelectedImageIndex >= 0 && (CurrentDragMode == OneBasedLevel.Pan || CurrentDragMode == OneBasedLevel.Zoom) && !finalRender)
            {
                PlacedRect selected = (PlacedRect)PhotoItems[SelectedImageIndex];
                if (!selected.IsPathEmpty())
                {
                    Rect contentRect = GetTileContentRect(selected, margin, width, height);
                    Rect imageRect = GeometryHelper.InsetRect(contentRect, inset, inset);
                    DrawFullImageToVisual(layer, GetImage(selected.PicturePath, finalRender, -1), imageRect, selected.Placement, 1.0);
                    opacity = 0.2;
                }
            }
            // Holds the selected tile's photo rect for the drag ghost further down; it stays empty
            // for an empty tile, or when the selected tile was not drawn in this pass.
            Rect selectedImageRect = default(Rect);
            for (int i = 0; i < PhotoItems.Count; i++)
            {
                // Progress is reported only for final renders that have a worker, as progressStart
                // plus the share of tiles done: start 20, range 60 and tile 2 of 4 report 50.
                if (worker != null && finalRender && PhotoItems.Count > 0)
                {
                    worker.ReportProgress((int)(progressStart + progressRange * (i / (double)PhotoItems.Count)));
                }
                PlacedRect tile = (PlacedRect)PhotoItems[i];
                Rect tileRect = GetTileContentRect(tile, margin, width, height);
                // A tile is drawn only if its vertical span meets the visible band, widened on
                // each side by 1 px plus ten shadow extents.
                if (tileRect.Y + tileRect.Height >= visibleTop - 1.0 - 10.0 * shadowExtent && tileRect.Y <= visibleTop + visibleHeight + 1.0 + 10.0 * shadowExtent)
                {
                    Rect imageRect = default(Rect);
                    if (!tile.IsPathEmpty())
                    {
                        if (ImageScale == VisibilityState.FillCells)
                        {
                            // In FillCells mode a preview skips the selected tile during Pan or
                            // Zoom, because its full image was already drawn before the loop;
                            // final renders draw every tile.
                            if ((SelectedImageIndex != i || (CurrentDragMode != OneBasedLevel.Pan && CurrentDragMode != OneBasedLevel.Zoom)) | finalRender)
                            {
                                imageRect = GeometryHelper.InsetRect(tileRect, inset, inset);
                                DrawingVisual frameVisual = new DrawingVisual();
                                using (DrawingContext drawingContext = frameVisual.RenderOpen())
                                {
                                    // The frame is a rounded rect filled with BorderColor, its
                                    // alpha scaled by opacity, under the photo. The photo is inset
                                    // by the frame width and its corner radius cut by the same
                                    // amount, so the inner and outer curves stay concentric.
                                    drawingContext.DrawRoundedRectangle(new SolidColorBrush(Color.FromArgb((byte)(255.0 * opacity), BorderColor.R, BorderColor.G, BorderColor.B)), null, tileRect, cornerRadius, cornerRadius);
                                }
                                layer.Children.Add(frameVisual);
                                DrawPhotoToVisual(layer, tile.PicturePath, finalRender, false, imageRect, tile.Placement, opacity, cornerRadius - inset);
                            }
                        }
                        else if (ImageScale == VisibilityState.FitPictures)
                        {
                            // FitPictures mode shows the whole photo, ignoring Placement. The frame
                            // shrinks to the photo's aspect ratio and is centred in the tile.
                            BitmapImage bitmapImage = GetImage(tile.PicturePath, false, -1);
                            Rect frameRect;
                            // The aspect ratios decide which side limits the fit. With inset 10, a
                            // 400 x 200 tile (ratio 2) and a 3:2 photo give a fitted 270 x 180
                            // photo; the frame is pulled in 55 px on the left and right to 290 x
                            // 200, and the photo sits in its centre.
                            if (tileRect.Width / tileRect.Height > bitmapImage.Width / bitmapImage.Height)
                            {
                                double fittedHeight = tileRect.Height - 2.0 * inset;
                                double fittedWidth = fittedHeight * (bitmapImage.Width / bitmapImage.Height);
                                frameRect = GeometryHelper.InsetRect(tileRect, (tileRect.Width - fittedWidth - 2.0 * inset) / 2.0, 0.0);
                            }
                            else
                            {
                                double fittedWidth = tileRect.Width - 2.0 * inset;
                                double fittedHeight = fittedWidth * (bitmapImage.Height / bitmapImage.Width);
                                frameRect = GeometryHelper.InsetRect(tileRect, 0.0, (tileRect.Height - fittedHeight - 2.0 * inset) / 2.0);
                            }
                            imageRect = GeometryHelper.InsetRect(frameRect, inset, inset);
                            DrawingVisual frameVisual = new DrawingVisual();
                            using (DrawingContext drawingContext = frameVisual.RenderOpen())
                            {
                                drawingContext.DrawRoundedRectangle(new SolidColorBrush(Color.FromArgb((byte)(255.0 * opacity), BorderColor.R, BorderColor.G, BorderColor.B)), null, frameRect, cornerRadius, cornerRadius);
                            }
                            layer.Children.Add(frameVisual);
                            DrawPhotoToVisual(layer, tile.PicturePath, finalRender, false, imageRect, null, opacity, cornerRadius - inset);
                        }
                    }
                    else if (!finalRender)
                    {
                        // An empty tile in a preview gets a white 2 px dashed outline with a gray
                        // 1 px dashed outline over it; final renders draw nothing for empty tiles.
                        DrawingVisual emptyVisual = new DrawingVisual();
                        using (DrawingContext drawingContext = emptyVisual.RenderOpen())
                        {
                            Pen whitePen = new Pen(Brushes.White, 2.0);
                            whitePen.DashStyle = DashStyles.Dash;
                            Pen grayPen = new Pen(Brushes.Gray, 1.0);
                            grayPen.DashStyle = DashStyles.Dash;
                            drawingContext.DrawRoundedRectangle(null, whitePen, tileRect, cornerRadius, cornerRadius);
                            drawingContext.DrawRoundedRectangle(null, grayPen, tileRect, cornerRadius, cornerRadius);
                        }
                        layer.Children.Add(emptyVisual);
                        // Tiles with HidePicker set get the outline but no picker.
                        if (!tile.HidePicker)
                        {
                            Rect pickerRect = GetPickerBounds(tileRect);
                            DrawImagePicker(pickerRect, tile.ToFill, layer);
                        }
                    }
                    // Preview selection outline: a white 2.5 px stroke under a blue 1.5 px stroke,
                    // both around the tile's frame rect.
                    if (!finalRender && SelectedImageIndex == i)
                    {
                        selectedImageRect = imageRect;
                        DrawingVisual selectionVisual = new DrawingVisual();
                        using (DrawingContext drawingContext = selectionVisual.RenderOpen())
                        {
                            Pen outerPen = new Pen(Brushes.White, 2.5);
                            Pen innerPen = new Pen(Brushes.Blue, 1.5);
                            drawingContext.DrawRoundedRectangle(null, outerPen, tileRect, cornerRadius, cornerRadius);
                            drawingContext.DrawRoundedRectangle(null, innerPen, tileRect, cornerRadius, cornerRadius);
                        }
                        layer.Children.Add(selectionVisual);
                    }
                }
            }
            // The tile layer goes in before the overlays below, so they draw on top of it.
            target.Children.Add(layer);
            if (SelectedImageIndex >= 0 && !finalRender)
            {
                PlacedRect selected = (PlacedRect)PhotoItems[SelectedImageIndex];
                // A held mouse on a selected tile without Pan or Zoom means its photo is being
                // dragged to another tile: a ghost at 0.7 opacity follows the pointer's offset
                // from the press point, and every tile gets a solid outline as a drop target.
                if (IsMouseDown && CurrentDragMode != OneBasedLevel.Pan && CurrentDragMode != OneBasedLevel.Zoom)
                {
                    if (!selected.IsPathEmpty())
                    {
                        // The ghost keeps the photo rect's size and moves by the pointer's total
                        // travel since the press.
                        Rect dragRect = new Rect(selectedImageRect.X + (CurrentPoint.X - PressPoint.X), selectedImageRect.Y + (CurrentPoint.Y - PressPoint.Y), selectedImageRect.Width, selectedImageRect.Height);
                        if (ImageScale == VisibilityState.FillCells)
                        {
                            DrawPhotoToVisualScaled(target, selected.PicturePath, finalRender, false, dragRect, selected.Placement, 0.7);
                        }
                        else if (ImageScale == VisibilityState.FitPictures)
                        {
                            DrawPhotoToVisualScaled(target, selected.PicturePath, finalRender, false, dragRect, null, 0.7);
                        }
                    }
                    for (int j = 0; j < PhotoItems.Count; j++)
                    {
                        PlacedRect tile = (PlacedRect)PhotoItems[j];
                        Rect tileRect = GetTileContentRect(tile, margin, width, height);
                        DrawingVisual outlineVisual = new DrawingVisual();
                        using (DrawingContext drawingContext = outlineVisual.RenderOpen())
                        {
                            Pen whitePen = new Pen(Brushes.White, 2.0);
                            Pen grayPen = new Pen(Brushes.Gray, 1.0);
                            drawingContext.DrawRoundedRectangle(null, whitePen, tileRect, cornerRadius, cornerRadius);
                            drawingContext.DrawRoundedRectangle(null, grayPen, tileRect, cornerRadius, cornerRadius);
                        }
                        target.Children.Add(outlineVisual);
                    }
                }
                else
                {
                    // Otherwise the move and zoom icons are shown for a filled tile in FillCells
                    // mode: both while the mouse is up, and only the one being dragged, shifted by
                    // the pointer's travel, during Pan or Zoom.
                    PlacedRect current = (PlacedRect)PhotoItems[SelectedImageIndex];
                    if (!current.IsPathEmpty() && ImageScale == VisibilityState.FillCells)
                    {
                        if (!IsMouseDown || CurrentDragMode == OneBasedLevel.Pan)
                        {
                            Point moveIconPosition = TranslateIconPosition;
                            if (IsMouseDown && CurrentDragMode == OneBasedLevel.Pan)
                            {
                                moveIconPosition.X += CurrentPoint.X - PressPoint.X;
                                moveIconPosition.Y += CurrentPoint.Y - PressPoint.Y;
                            }
                            DrawingVisual moveVisual = new DrawingVisual();
                            using (DrawingContext drawingContext = moveVisual.RenderOpen())
                            {
                                drawingContext.DrawImage(MoveIcon, new Rect(moveIconPosition.X, moveIconPosition.Y, MoveIcon.Width, MoveIcon.Height));
                            }
                            target.Children.Add(moveVisual);
                        }
                        if (!IsMouseDown || CurrentDragMode == OneBasedLevel.Zoom)
                        {
                            Point scaleIconPosition = ZoomIconPosition;
                            if (IsMouseDown && CurrentDragMode == OneBasedLevel.Zoom)
                            {
                                scaleIconPosition.X += CurrentPoint.X - PressPoint.X;
                                scaleIconPosition.Y += CurrentPoint.Y - PressPoint.Y;
                            }
                            DrawingVisual scaleVisual = new DrawingVisual();
                            using (DrawingContext drawingContext = scaleVisual.RenderOpen())
                            {
                                drawingContext.DrawImage(ScaleIcon, new Rect(scaleIconPosition.X, scaleIconPosition.Y, ScaleIcon.Width, ScaleIcon.Height));
                            }
                            target.Children.Add(scaleVisual);
                        }
                    }
                }
            }
            // Guide along the snapped edge, extended 5 px past the page at both ends. ResizeWidth and
            // ResizeHeight are set for vertical and horizontal edge drags in OnMouseDown.
            if (IsMouseDown && isSnapped && !finalRender)
            {
                DrawingVisual snapVisual = new DrawingVisual();
                using (DrawingContext drawingContext = snapVisual.RenderOpen())
                {
                    Pen snapPen = new Pen(Brushes.Yellow, 2.0);
                    if (CurrentDragMode == OneBasedLevel.ResizeWidth)
                    {
                        // snapValue is a page fraction, so multiplying by width gives the guide's
                        // pixel X.
                        drawingContext.DrawLine(snapPen, new Point(width * snapValue, -5.0), new Point(width * snapValue, height + 5.0));
                    }
                    else if (CurrentDragMode == OneBasedLevel.ResizeHeight)
                    {
                        drawingContext.DrawLine(snapPen, new Point(-5.0, height * snapValue), new Point(width + 5.0, height * snapValue));
                    }
                }
                target.Children.Add(snapVisual);
            }
            if (!finalRender && IsMouseDown && (CurrentDragMode == OneBasedLevel.ResizeWidth || CurrentDragMode == OneBasedLevel.ResizeHeight))
            {
                // The label shows the edge position as a percentage with two decimals, in the
                // current culture's format, drawn 15 px right of and below the pointer.
                string text = string.Format("{0:P2}.", snapValue);
                DrawingVisual textVisual = new DrawingVisual();
                using (DrawingContext drawingContext = textVisual.RenderOpen())
                {
                    FormattedText formattedText = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Verdana"), 15.0, Brushes.Black);
                    drawingContext.DrawText(formattedText, new Point(CurrentPoint.X + 15.0, CurrentPoint.Y + 15.0));
                }
                target.Children.Add(textVisual);
            }
        }

        /// <summary>
        /// Discards every tile and lays the page out again for all images with BinarySplitLayout,
        /// using each image's width-to-height ratio. With no images it leaves a single empty
        /// full-page tile and returns true; otherwise it returns the layout's Fits. The selection
        /// is cleared because old tile indices no longer apply.
        /// </summary>
        public bool Relayout()
        {
            ClearSelection();
            PhotoItems.Clear();
            if (ImageKeys.Count <= 0)
            {
                PhotoItems.Add(new PlacedRect(null, new Rect(0.0, 0.0, 1.0, 1.0)));
                return true;
            }
            Dictionary<string, double> aspectRatios = new Dictionary<string, double>();
            foreach (string key in ImageKeys)
            {
                BitmapImage bitmapImage = GetImage(key, false, -1);
                // Dictionary.Add throws ArgumentException if a key appears twice in ImageKeys.
                aspectRatios.Add(key, bitmapImage.Width / bitmapImage.Height);
            }
            BinarySplitLayout layout = new BinarySplitLayout();
            List<string> list = new List<string>(ImageKeys.Count);
            foreach (object obj in ImageKeys)
            {
                string item = (string)obj;
                list.Add(item);
            }
            // Split works on the pixel page rect; ApplyLayout then receives PhotoItems, cleared
            // above, along with the same Width and Height.
            layout.Split(list, aspectRatios, new Rect(0.0, 0.0, Width, Height));
            layout.ApplyLayout(PhotoItems, Width, Height);
            return layout.Fits;
        }

        /// <summary>
        /// Only tests whether MergeLeft could merge; no tile changes.
        /// </summary>
        public bool MergeLeftIfAdjacent()
        {
            return MergeLeft(false);
        }

        /// <summary>
        /// Merges the selected tile with the tile directly to its left that has the same top and
        /// height, so the union is a rectangle. The merge is refused when both tiles hold photos.
        /// The tile with a photo survives, or the selected one when both are empty; it takes the
        /// combined bounds, and SelectedImageIndex is set to it, corrected for the removed entry.
        /// With apply false the method only reports whether a merge is possible.
        /// </summary>
        public bool MergeLeft(bool apply)
        {
            if (SelectedImageIndex >= 0)
            {
                PlacedRect selected = (PlacedRect)PhotoItems[SelectedImageIndex];
                int neighborIndex = -1;
                for (int i = 0; i < PhotoItems.Count; i++)
                {
                    if (i != SelectedImageIndex)
                    {
                        PlacedRect candidate = (PlacedRect)PhotoItems[i];
                        // Edges must match within 1E-08, and the first matching tile is used.
                        if (Math.Abs(selected.Bounds.Y - candidate.Bounds.Y) < 1E-08 && Math.Abs(selected.Bounds.Height - candidate.Bounds.Height) < 1E-08 && Math.Abs(selected.Bounds.X - (candidate.Bounds.X + candidate.Bounds.Width)) < 1E-08)
                        {
                            neighborIndex = i;
                            break;
                        }
                    }
                }
                if (neighborIndex < 0)
                {
                    return false;
                }
                PlacedRect neighbor = (PlacedRect)PhotoItems[neighborIndex];
                if (!neighbor.IsPathEmpty() && !selected.IsPathEmpty())
                {
                    return false;
                }
                if (apply)
                {
                    // The union starts at the neighbour's X and spans both widths.
                    Rect merged = new Rect(neighbor.Bounds.X, selected.Bounds.Y, neighbor.Bounds.Width + selected.Bounds.Width, selected.Bounds.Height);
                    if (neighbor.IsPathEmpty())
                    {
                        selected.Bounds = merged;
                        PhotoItems.RemoveAt(neighborIndex);
                        // Removing an earlier entry shifts the selected tile down by one: selected
                        // 3 with neighbour 1 becomes 2.
                        if (neighborIndex < SelectedImageIndex)
                        {
                            SelectedImageIndex--;
                        }
                    }
                    else
                    {
                        neighbor.Bounds = merged;
                        PhotoItems.RemoveAt(SelectedImageIndex);
                        // Here the selected entry is removed instead; a neighbour after it shifts
                        // down by one, so selected 1 with neighbour 4 leaves the survivor at 3.
                        if (SelectedImageIndex < neighborIndex)
                        {
                            SelectedImageIndex = neighborIndex - 1;
                        }
                        else
                        {
                            SelectedImageIndex = neighborIndex;
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only tests whether MergeRight could merge; no tile changes.
        /// </summary>
        public bool MergeRightIfAdjacent()
        {
            return MergeRight(false);
        }

        /// <summary>
        /// Mirror of MergeLeft for a neighbour whose left edge meets the selected tile's right
        /// edge; the union starts at the selected tile's X. The same photo rule, survivor choice
        /// and index correction apply.
        /// </summary>
        public bool MergeRight(bool apply)
        {
            if (SelectedImageIndex >= 0)
            {
                PlacedRect selected = (PlacedRect)PhotoItems[SelectedImageIndex];
                int neighborIndex = -1;
                for (int i = 0; i < PhotoItems.Count; i++)
                {
                    if (i != SelectedImageIndex)
                    {
                        PlacedRect candidate = (PlacedRect)PhotoItems[i];
                        // A candidate needs the same Y and Height as the selected tile, and its X
                        // must equal the selected tile's right edge.
                        if (Math.Abs(selected.Bounds.Y - candidate.Bounds.Y) < 1E-08 && Math.Abs(selected.Bounds.Height - candidate.Bounds.Height) < 1E-08 && Math.Abs(candidate.Bounds.X - (selected.Bounds.X + selected.Bounds.Width)) < 1E-08)
                        {
                            neighborIndex = i;
                            break;
                        }
                    }
                }
                if (neighborIndex < 0)
                {
                    return false;
                }
                PlacedRect neighbor = (PlacedRect)PhotoItems[neighborIndex];
                if (!neighbor.IsPathEmpty() && !selected.IsPathEmpty())
                {
                    return false;
                }
                if (apply)
                {
                    Rect merged = new Rect(selected.Bounds.X, selected.Bounds.Y, neighbor.Bounds.Width + selected.Bounds.Width, selected.Bounds.Height);
                    if (neighbor.IsPathEmpty())
                    {
                        selected.Bounds = merged;
                        PhotoItems.RemoveAt(neighborIndex);
                        if (neighborIndex < SelectedImageIndex)
                        {
                            SelectedImageIndex--;
                        }
                    }
                    else
                    {
                        neighbor.Bounds = merged;
                        PhotoItems.RemoveAt(SelectedImageIndex);
                        if (SelectedImageIndex < neighborIndex)
                        {
                            SelectedImageIndex = neighborIndex - 1;
                        }
                        else
                        {
                            SelectedImageIndex = neighborIndex;
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only tests whether MergeBelow could merge; no tile changes.
        /// </summary>
        public bool MergeBelowIfAdjacent()
        {
            return MergeBelow(false);
        }

        /// <summary>
        /// Merges with the tile directly below that has the same X and width; the union keeps the
        /// selected tile's top and adds both heights. It is refused when both tiles hold photos,
        /// and the survivor and SelectedImageIndex follow the same rule as in MergeLeft.
        /// </summary>
        public bool MergeBelow(bool apply)
        {
            if (SelectedImageIndex >= 0)
            {
                PlacedRect selected = (PlacedRect)PhotoItems[SelectedImageIndex];
                int neighborIndex = -1;
                for (int i = 0; i < PhotoItems.Count; i++)
                {
                    if (i != SelectedImageIndex)
                    {
                        PlacedRect candidate = (PlacedRect)PhotoItems[i];
                        if (Math.Abs(selected.Bounds.X - candidate.Bounds.X) < 1E-08 && Math.Abs(selected.Bounds.Width - candidate.Bounds.Width) < 1E-08 && Math.Abs(candidate.Bounds.Y - (selected.Bounds.Y + selected.Bounds.Height)) < 1E-08)
                        {
                            neighborIndex = i;
                            break;
                        }
                    }
                }
                if (neighborIndex < 0)
                {
                    return false;
                }
                PlacedRect neighbor = (PlacedRect)PhotoItems[neighborIndex];
                if (!neighbor.IsPathEmpty() && !selected.IsPathEmpty())
                {
                    return false;
                }
                if (apply)
                {
                    // neighbor.Bounds.Width equals the selected width within 1E-08, as the match
                    // above requires.
                    Rect merged = new Rect(selected.Bounds.X, selected.Bounds.Y, neighbor.Bounds.Width, selected.Bounds.Height + neighbor.Bounds.Height);
                    if (neighbor.IsPathEmpty())
                    {
                        selected.Bounds = merged;
                        PhotoItems.RemoveAt(neighborIndex);
                        if (neighborIndex < SelectedImageIndex)
                        {
                            SelectedImageIndex--;
                        }
                    }
                    else
                    {
                        neighbor.Bounds = merged;
                        PhotoItems.RemoveAt(SelectedImageIndex);
                        if (SelectedImageIndex < neighborIndex)
                        {
                            SelectedImageIndex = neighborIndex - 1;
                        }
                        else
                        {
                            SelectedImageIndex = neighborIndex;
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only tests whether MergeAbove could merge; no tile changes.
        /// </summary>
        public bool MergeAboveIfAdjacent()
        {
            return MergeAbove(false);
        }

        /// <summary>
        /// Merges with the tile directly above that has the same X and width; the union starts at
        /// the neighbour's Y and adds both heights. The photo rule and index correction match
        /// MergeLeft.
        /// </summary>
        public bool MergeAbove(bool apply)
        {
            if (SelectedImageIndex >= 0)
            {
                PlacedRect selected = (PlacedRect)PhotoItems[SelectedImageIndex];
                int neighborIndex = -1;
                for (int i = 0; i < PhotoItems.Count; i++)
                {
                    if (i != SelectedImageIndex)
                    {
                        PlacedRect candidate = (PlacedRect)PhotoItems[i];
                        if (Math.Abs(selected.Bounds.X - candidate.Bounds.X) < 1E-08 && Math.Abs(selected.Bounds.Width - candidate.Bounds.Width) < 1E-08 && Math.Abs(selected.Bounds.Y - (candidate.Bounds.Y + candidate.Bounds.Height)) < 1E-08)
                        {
                            neighborIndex = i;
                            break;
                        }
                    }
                }
                if (neighborIndex < 0)
                {
                    return false;
                }
                PlacedRect neighbor = (PlacedRect)PhotoItems[neighborIndex];
                if (!neighbor.IsPathEmpty() && !selected.IsPathEmpty())
                {
                    return false;
                }
                if (apply)
                {
                    Rect merged = new Rect(selected.Bounds.X, neighbor.Bounds.Y, neighbor.Bounds.Width, selected.Bounds.Height + neighbor.Bounds.Height);
                    if (neighbor.IsPathEmpty())
                    {
                        selected.Bounds = merged;
                        PhotoItems.RemoveAt(neighborIndex);
                        if (neighborIndex < SelectedImageIndex)
                        {
                            SelectedImageIndex--;
                        }
                    }
                    else
                    {
                        neighbor.Bounds = merged;
                        PhotoItems.RemoveAt(SelectedImageIndex);
                        if (SelectedImageIndex < neighborIndex)
                        {
                            SelectedImageIndex = neighborIndex - 1;
                        }
                        else
                        {
                            SelectedImageIndex = neighborIndex;
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the tiles from scratch. The images are placed one at a time in the order
        /// ShuffleImageKeys gives: the first takes the whole page and each later one splits the
        /// current largest tile automatically. RelabelTiles then pairs photos with tiles by shape.
        /// With no images it leaves one empty full-page tile.
        /// </summary>
        public override void ResetLayout()
        {
            ClearSelection();
            PhotoItems.Clear();
            if (ImageKeys.Count <= 0)
            {
                PhotoItems.Add(new PlacedRect(null, new Rect(0.0, 0.0, 1.0, 1.0)));
                return;
            }
            ArrayList shuffled = ShuffleImageKeys();
            foreach (object obj in shuffled)
            {
                string path = (string)obj;
                int largestIndex = FindLargestTileIndex();
                PlacedRect tile;
                // Only the first image reaches this, since PhotoItems was cleared and every step
                // adds a tile.
                if (largestIndex < 0)
                {
                    tile = new PlacedRect(path, new Rect(0.0, 0.0, 1.0, 1.0));
                }
                else
                {
                    // automatic is true, so the split direction comes from the tile's shape and
                    // the true passed for splitWidth has no effect.
                    Rect rect = SplitTile(largestIndex, true, true);
                    tile = new PlacedRect(path, rect);
                }
                PhotoItems.Add(tile);
            }
            RelabelTiles();
        }

        /// <summary>
        /// Removes the selected tile's photo from the collage and from ImageKeys through
        /// ApplyImageKeys, leaving the tile empty. Does nothing when no tile is selected or the
        /// selected tile is empty.
        /// </summary>
        public override void RefreshView()
        {
            if (SelectedImageIndex >= 0)
            {
                PlacedRect selected = (PlacedRect)PhotoItems[SelectedImageIndex];
                if (!selected.IsPathEmpty())
                {
                    int index = ImageKeys.IndexOf(((PlacedRect)PhotoItems[SelectedImageIndex]).PicturePath);
                    ArrayList indices = new ArrayList();
                    indices.Add(index);
                    ApplyImageKeys(indices);
                }
            }
        }

        /// <summary>
        /// orientation 0 makes the page landscape (Width at least Height) and 1 makes it portrait,
        /// by swapping Width and Height; other values, or a page already in that shape, change
        /// nothing but the selection. Tile bounds are fractions, so without images they simply
        /// stretch; with images Relayout rebuilds the layout. Example: 800 x 1200 with orientation
        /// 0 becomes 1200 x 800.
        /// </summary>
        public override void SetOrientation(int orientation)
        {
            ClearSelection();
            if (orientation == 0)
            {
                if (Height > Width)
                {
                    int swap = Height;
                    Height = Width;
                    Width = swap;
                    if (ImageKeys.Count > 0)
                    {
                        Relayout();
                        return;
                    }
                }
            }
            else if (orientation == 1 && Height < Width)
            {
                int swap = Height;
                Height = Width;
                Width = swap;
                if (ImageKeys.Count > 0)
                {
                    Relayout();
                }
            }
        }

        /// <summary>
        /// Precedence is the selected photo's move or zoom icon, then a draggable edge, then tile
        /// selection. None means no earlier step has claimed the press.
        /// </summary>
        public override void OnMouseDown(CollageCanvas2 canvas,
                                       Point point, double width, double height, MouseButtonEventArgs e)
        {
            // Start from None; each step below runs only while no earlier step has set a mode.
            CurrentDragMode = OneBasedLevel.None;
            if (SelectedImageIndex >= 0)
            {
                PlacedRect selected = (PlacedRect)PhotoItems[SelectedImageIndex];
                if (!selected.IsPathEmpty() && ImageScale == VisibilityState.FillCells)
                {
                    // The icons are hit-tested with PressPoint, not with the point argument.
                    Rect rect = new Rect(TranslateIconPosition.X, TranslateIconPosition.Y, MoveIcon.Width, MoveIcon.Height);
                    if (rect.Contains(PressPoint))
                    {
                        CurrentDragMode = OneBasedLevel.Pan;
                        canvas.Cursor = Cursors.Hand;
                    }
                    else
                    {
                        rect = new Rect(ZoomIconPosition.X, ZoomIconPosition.Y, ScaleIcon.Width, ScaleIcon.Height);
                        if (rect.Contains(PressPoint))
                        {
                            CurrentDragMode = OneBasedLevel.Zoom;
                            canvas.Cursor = Cursors.Hand;
                        }
                    }
                }
            }
            if (CurrentDragMode == OneBasedLevel.None)
            {
                foreach (PlacedRect tile in PhotoItems)
                {
                    // A vertical edge is hit within 3 px of a tile's left side, inside its
                    // vertical range and not on the page's left border; the next test mirrors this
                    // for a top edge. The loop has no break, so when several tiles match, the last
                    // one decides the mode and the captured groups.
                    if (Math.Abs(tile.Bounds.X * width - point.X) < 3.0 && tile.Bounds.Y * height < point.Y && (tile.Bounds.Y + tile.Bounds.Height) * height > point.Y && tile.Bounds.X > 0.0001)
                    {
                        CurrentDragMode = OneBasedLevel.ResizeWidth;
                        canvas.Cursor = Cursors.SizeWE;
                        SnapLeftRightEdges(tile);
                        ClearImageSelection();
                    }
                    else if (Math.Abs(tile.Bounds.Y * height - point.Y) < 3.0 && tile.Bounds.X * width < point.X && (tile.Bounds.X + tile.Bounds.Width) * width > point.X && tile.Bounds.Y > 0.0001)
                    {
                        CurrentDragMode = OneBasedLevel.ResizeHeight;
                        canvas.Cursor = Cursors.SizeNS;
                        SnapTopBottomEdges(tile);
                        ClearImageSelection();
                    }
                }
            }
            if (CurrentDragMode == OneBasedLevel.None)
            {
                int index = HitTestTile(point, width, height);
                if (index >= 0)
                {
                    // Only single clicks change the selection. Ctrl-clicking the already selected
                    // tile deselects it; any other click selects the tile and clears the text
                    // selection, and for a tile with a photo it also places the move and zoom
                    // icons.
                    if (e.ClickCount == 1)
                    {
                        if (SelectedImageIndex == index && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                        {
                            ClearImageSelection();
                        }
                        else
                        {
                            PictureItem item = (PictureItem)PhotoItems[index];
                            ClearTextSelection();
                            SelectedImageIndex = index;
                            if (!item.IsPathEmpty())
                            {
                                PositionDragImages(width, height);
                                canvas.Cursor = Cursors.Hand;
                            }
                        }
                    }
                }
                else
                {
                    // A press outside every tile clears the image selection.
                    ClearImageSelection();
                }
            }
            if (SelectedImageIndex >= 0)
            {
                PictureItem selectedItem = (PictureItem)PhotoItems[SelectedImageIndex];
                // PatternScaleY starts at the photo's current scale; the Zoom case in OnMouseMove
                // scales relative to it.
                if (selectedItem.Placement != null)
                {
                    PatternScaleY = selectedItem.Placement.Scale;
                }
            }
            // Kept for OnMouseUp, which opens the picker only if the release hits the same empty
            // tile's picker.
            PickerSelectedIndex = HitTestTileContent(point, width, height);
        }

        /// <summary>
        /// Snaps a page-fraction edge position. The first captured tile edge within 0.0025 wins,
        /// then the first fixed fraction within 0.0025; otherwise the value comes back unchanged.
        /// isSnapped and snapValue are set either way for RenderLayers. Example: 0.4985 becomes 0.5
        /// when no captured tile edge lies within 0.0025 of it, while 0.32 is about 0.013 from a
        /// third and stays 0.32.
        /// </summary>
        public double ConstrainToSnap(double value)
        {
            foreach (object obj in snapEdges)
            {
                double edge = (double)obj;
                if (Math.Abs(edge - value) < 0.0025)
                {
                    isSnapped = true;
                    snapValue = edge;
                    return edge;
                }
            }
            foreach (object obj2 in snapFractions)
            {
                double fraction = (double)obj2;
                if (Math.Abs(fraction - value) < 0.0025)
                {
                    isSnapped = true;
                    snapValue = fraction;
                    return fraction;
                }
            }
            snapValue = value;
            isSnapped = false;
            return value;
        }

        public override void OnMouseMove(CollageCanvas2 canvas,
                                       Point point, double width, double height)
        {
            // IsMouseDown is set on every move and cleared in OnMouseUp; RenderLayers uses it to
            // decide whether to draw drag overlays.
            IsMouseDown = true;
            if (CurrentDragMode == OneBasedLevel.ResizeWidth)
            {
                GeometryHelper.Log("Dragged TCResizeLeftRightHandle");
                // The unsnapped edge position follows the pointer as a fraction of page width,
                // because tile bounds are fractions too; deltaX is its distance from the edge.
                dragEdge += (CurrentPoint.X - PreviousPoint.X) / width;
                // deltaX is the move still to apply in this step, measured from the edge's current
                // X as held by the first right-hand tile.
                double deltaX = dragEdge - ((PlacedRect)tilesRightOfHandle[0]).Bounds.X;
                // smallest becomes the narrowest width any tile on either side would have after
                // the move, and the move is applied only if it stays above 0.06 of the page.
                // Example: a right-hand tile 0.2 wide with deltaX 0.15 would shrink to 0.05, so
                // the edge stays put; dragEdge keeps following the pointer, and the edge moves
                // again once the pointer comes back.
                double smallest = 1.0;
                foreach (PlacedRect tile in tilesRightOfHandle)
                {
                    if (tile.Bounds.Width - deltaX < smallest)
                    {
                        smallest = tile.Bounds.Width - deltaX;
                    }
                }
                foreach (PlacedRect tile in tilesLeftOfHandle)
                {
                    if (tile.Bounds.Width + deltaX < smallest)
                    {
                        smallest = tile.Bounds.Width + deltaX;
                    }
                }
                if (smallest > 0.06)
                {
                    GeometryHelper.Log("possible to resize");
                    GeometryHelper.Log("xTransW before constraining" + deltaX);
                    // Snap the proposed edge position, then recompute deltaX so the tiles land
                    // exactly on the snapped value.
                    double snapped = ConstrainToSnap(((PlacedRect)tilesRightOfHandle[0]).Bounds.X + deltaX);
                    deltaX = snapped - ((PlacedRect)tilesRightOfHandle[0]).Bounds.X;
                    GeometryHelper.Log("xTransW after constraining" + deltaX);
                    // Right-hand tiles shift and shrink by deltaX while left-hand tiles grow by
                    // it, so both sides still meet at the edge and the total width is unchanged.
                    foreach (PlacedRect tile in tilesRightOfHandle)
                    {
                        tile.Bounds = new Rect(tile.Bounds.X + deltaX, tile.Bounds.Y, tile.Bounds.Width - deltaX, tile.Bounds.Height);
                    }
                    foreach (PlacedRect tile in tilesLeftOfHandle)
                    {
                        tile.Bounds = new Rect(tile.Bounds.X, tile.Bounds.Y, tile.Bounds.Width + deltaX, tile.Bounds.Height);
                    }
                }
            }
            else if (CurrentDragMode == OneBasedLevel.ResizeHeight)
            {
                // Same as the width case but along Y, with tilesBelowHandle[0] giving the edge's
                // current position.
                dragEdge += (CurrentPoint.Y - PreviousPoint.Y) / height;
                double deltaY = dragEdge - ((PlacedRect)tilesBelowHandle[0]).Bounds.Y;
                double smallest = 1.0;
                foreach (PlacedRect tile in tilesBelowHandle)
                {
                    if (tile.Bounds.Height - deltaY < smallest)
                    {
                        smallest = tile.Bounds.Height - deltaY;
                    }
                }
                foreach (PlacedRect tile in tilesAboveHandle)
                {
                    if (tile.Bounds.Height + deltaY < smallest)
                    {
                        smallest = tile.Bounds.Height + deltaY;
                    }
                }
                if (smallest > 0.06)
                {
                    double snapped = ConstrainToSnap(((PlacedRect)tilesBelowHandle[0]).Bounds.Y + deltaY);
                    deltaY = snapped - ((PlacedRect)tilesBelowHandle[0]).Bounds.Y;
                    foreach (PlacedRect tile in tilesBelowHandle)
                    {
                        tile.Bounds = new Rect(tile.Bounds.X, tile.Bounds.Y + deltaY, tile.Bounds.Width, tile.Bounds.Height - deltaY);
                    }
                    foreach (PlacedRect tile in tilesAboveHandle)
                    {
                        tile.Bounds = new Rect(tile.Bounds.X, tile.Bounds.Y, tile.Bounds.Width, tile.Bounds.Height + deltaY);
                    }
                }
            }
            if (SelectedImageIndex >= 0)
            {
                PlacedRect selected = (PlacedRect)PhotoItems[SelectedImageIndex];
                if (!selected.IsPathEmpty())
                {
                    // The photo area inside the selected tile in pixels: the tile size minus a
                    // margin and a frame inset on each side.
                    double margin = ComputeMargin(width, height);
                    double inset = ComputeFrameInset(width, height);
                    double areaWidth = selected.Bounds.Width * width - 2.0 * margin - 2.0 * inset;
                    double areaHeight = selected.Bounds.Height * height - 2.0 * margin - 2.0 * inset;
                    if (CurrentDragMode == OneBasedLevel.Pan || CurrentDragMode == OneBasedLevel.Zoom)
                    {
                        // Pan moves by the pointer's change since the previous event, not since
                        // the press.
                        double shiftX = CurrentPoint.X - PreviousPoint.X;
                        double shiftY = CurrentPoint.Y - PreviousPoint.Y;
                        ImagePlacement placement = selected.Placement;
                        BitmapImage image = GetImage(selected.PicturePath, false, -1);
                        if (placement == null)
                        {
                            // A tile without a placement gets one centred for the current area
                            // before anything changes it.
                            placement = ImagePlacement.CreateCentered(image, areaWidth, areaHeight);
                            PatternScaleY = placement.Scale;
                        }
                        // FitToBounds runs before and after the change; whenever it returns true,
                        // PatternScaleY takes the placement's scale, so the zoom reference stays
                        // in step.
                        if (placement.FitToBounds(image, areaWidth, areaHeight))
                        {
                            PatternScaleY = placement.Scale;
                        }
                        if (CurrentDragMode == OneBasedLevel.Pan)
                        {
                            placement.Shift(image, areaWidth, areaHeight, shiftX, shiftY);
                        }
                        else if (CurrentDragMode == OneBasedLevel.Zoom)
                        {
                            Rect contentRect = GetTileContentRect(selected, margin, width, height);
                            Point center = new Point(contentRect.X + contentRect.Width / 2.0, contentRect.Y + contentRect.Height / 2.0);
                            double pressDistance = GeometryHelper.Distance(center, PressPoint);
                            double currentDistance = GeometryHelper.Distance(center, CurrentPoint);
                            // The scale is PatternScaleY times the press distance over the current
                            // distance from the tile centre, capped at 1. Example: PatternScaleY
                            // 0.8, pressed 100 px from the centre and now 200 px away gives 0.8 x
                            // 100 / 200 = 0.4.
                            double scale = PatternScaleY * (pressDistance / currentDistance);
                            if (scale > 1.0)
                            {
                                scale = 1.0;
                            }
                            placement.Scale = scale;
                        }
                        if (placement.FitToBounds(image, areaWidth, areaHeight))
                        {
                            PatternScaleY = placement.Scale;
                        }
                        ((PictureItem)PhotoItems[SelectedImageIndex]).Placement = placement;
                    }
                }
            }
        }

        /// <summary>
        /// Finishes a press. If a photo was dragged, rather than panned or zoomed, and released
        /// over another tile, the two tiles swap photos, both lose their placements and the
        /// selection follows the photo; an empty destination leaves the source empty. The icons are
        /// then placed again for the current selection.
        /// </summary>
        public override void OnMouseUp(CollageCanvas2 canvas,
                                       Point point, double width, double height, MouseButtonEventArgs e)
        {
            IsMouseDown = false;
            canvas.Cursor = Cursors.Arrow;
            if (SelectedImageIndex >= 0)
            {
                PlacedRect selected = (PlacedRect)PhotoItems[SelectedImageIndex];
                if (!selected.IsPathEmpty())
                {
                    canvas.Cursor = Cursors.Arrow;
                }
                if (CurrentDragMode != OneBasedLevel.Pan && CurrentDragMode != OneBasedLevel.Zoom)
                {
                    int index = HitTestTile(point, width, height);
                    if (index >= 0 && SelectedImageIndex != index)
                    {
                        PlacedRect source = (PlacedRect)PhotoItems[SelectedImageIndex];
                        if (!source.IsPathEmpty())
                        {
                            PlacedRect destination = (PlacedRect)PhotoItems[index];
                            string sourcePath = source.PicturePath;
                            source.PicturePath = destination.PicturePath;
                            source.Placement = null;
                            destination.PicturePath = sourcePath;
                            destination.Placement = null;
                            SelectedImageIndex = index;
                        }
                    }
                }
                PositionDragImages(width, height);
            }
            // End of any drag: the edge groups are released and the mode returns to None.
            tilesLeftOfHandle = null;
            tilesRightOfHandle = null;
            tilesBelowHandle = null;
            tilesAboveHandle = null;
            CurrentDragMode = OneBasedLevel.None;
            // The picker opens only when the press and the release hit the same empty tile's
            // picker; the reset afterwards stops a later release from reusing this press.
            if (PickerSelectedIndex >= 0 && PickerSelectedIndex == HitTestTileContent(point, width, height))
            {
                OwnerWindow.PickPicture(PickerSelectedIndex);
            }
            PickerSelectedIndex = -1;
        }

        /// <summary>
        /// Sets the hover cursor: SizeWE over a draggable vertical edge and SizeNS over a draggable
        /// horizontal edge, using the same 3 px tests as OnMouseDown, and Arrow otherwise. The
        /// first matching tile returns at once; the Arrow after the loop covers an empty tile list.
        /// </summary>
        public override void OnMouseInBounds(CollageCanvas2 canvas,
                                      Point point, double width, double height)
        {
            foreach (PlacedRect tile in PhotoItems)
            {
                if (Math.Abs(tile.Bounds.X * width - point.X) < 3.0 && tile.Bounds.Y * height < point.Y && (tile.Bounds.Y + tile.Bounds.Height) * height > point.Y && tile.Bounds.X > 0.0001)
                {
                    canvas.Cursor = Cursors.SizeWE;
                    return;
                }
                if (Math.Abs(tile.Bounds.Y * height - point.Y) < 3.0 && tile.Bounds.X * width < point.X && (tile.Bounds.X + tile.Bounds.Width) * width > point.X && tile.Bounds.Y > 0.0001)
                {
                    canvas.Cursor = Cursors.SizeNS;
                    return;
                }
                canvas.Cursor = Cursors.Arrow;
            }
            canvas.Cursor = Cursors.Arrow;
        }
    }
}
