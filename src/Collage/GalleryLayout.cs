/*
 * Arranges photos as a gallery of parallel strips, either columns across the canvas width or rows
 * down its height, where every photo in a strip shares the strip's thickness and takes its length
 * from its aspect ratio. PhotoItems is one flat list that ItemCounts cuts into consecutive runs,
 * one run per strip, so every edit must change both together. All sizes are computed on demand
 * from the canvas size, the strip count and the base class's style fractions, which means adding
 * or removing a strip resizes every photo. AddItem places photos one at a time into a random strip
 * that still has room, or opens a new strip. After a size, orientation or order change,
 * RemoveEmptyStrips, RedistributeOverflow and TryRemoveStrips repair the layout in that order. The
 * mouse handlers select and move photos between strips, and RenderLayers draws the frames, photos,
 * selection and drag guides from the same geometry used for hit testing.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Collage
{
    /// <summary>
    /// Canvas whose items are kept in strips. Every entry of PhotoItems is cast to GalleryItem
    /// throughout, so only GalleryItem instances may be stored there, which CreatePhotoItem ensures
    /// for items the base class creates.
    /// </summary>
    internal class GalleryLayout : CollageCanvas
    {
        /// <summary>
        /// True lays the strips out as vertical columns side by side across the width, with photos
        /// stacked down each column. False lays them out as horizontal rows stacked down the
        /// height, with photos placed left to right. Changing it needs a full Rebuild, because
        /// strip span and strip length swap.
        /// </summary>
        public bool UseColumns = true;

        /// <summary>
        /// Where a strip's content sits along the strip when it is shorter or longer than the
        /// strip. GetItemRect reads it, and only Center, Start and End move the content.
        /// </summary>
        public ViewMode ItemAlignment = ViewMode.Center;

        /// <summary>
        /// Number of consecutive PhotoItems entries in each strip, in strip order. Strip i holds
        /// the items starting at the sum of the earlier counts. The counts must add up to
        /// PhotoItems.Count. A count of zero is allowed and marks an empty strip, as AddRow
        /// creates.
        /// </summary>
        public List<int> ItemCounts = new List<int>();

        /// <summary>
        /// The field initialisers are repeated here. ShowIds set to true turns on the drop shadow
        /// in RenderLayers.
        /// </summary>
        public GalleryLayout() : base()
        {
            this.Caption = "gallery";
            this.ShowIds = true;
            this.UseColumns = true;
            this.ItemAlignment = ViewMode.Center;
            this.ItemCounts = new List<int>();
        }

        /// <summary>
        /// Factory the base class uses for new items, so that each one carries the WidthToHeight
        /// and Placement fields this layout reads.
        /// </summary>
        public override PictureItem CreatePhotoItem()
        {
            GalleryItem result;
            result = new GalleryItem();
            return result;
        }

        /// <summary>
        /// A positive WidthToHeight is a crop the user set; otherwise the bitmap's own width over
        /// height is used.
        /// </summary>
        public double GetItemAspectRatio(GalleryItem item)
        {
            double result;
            if (item.WidthToHeight > 0)
            {
                result = item.WidthToHeight;
            }
            else
            {
                BitmapImage bitmapImage;
                bitmapImage = this.GetImage(item.PicturePath, false, -1);
                result = bitmapImage.Width / bitmapImage.Height;
            }
            return result;
        }

        /// <summary>
        /// Size across all strips together: the canvas width for columns or its height for rows.
        /// GetStripThickness divides this among the strips.
        /// </summary>
        private double GetStripSpan(double width, double height)
        {
            return this.UseColumns ? width : height;
        }

        /// <summary>
        /// Room available along one strip: the canvas height for columns or its width for rows.
        /// Filled lengths are compared with this to decide overflow.
        /// </summary>
        private double GetStripLength(double width, double height)
        {
            return this.UseColumns ? height : width;
        }

        /// <summary>
        /// Thickness of one strip's photo area, after every gap and frame across the span is taken
        /// out. The span is split into count + 1 spacings, 2 * count paddings and count photo
        /// areas. Example: width 1000 with two columns, spacing 10 and padding 15 gives (1000 -
        /// 3*10 - 2*2*15) / 2 = 455.
        /// </summary>
        private double GetStripThickness(double width, double height)
        {
            double result;
            if (this.ItemCounts.Count > 0)
            {
                result = (this.GetStripSpan(width, height) - ((double)this.ItemCounts.Count + 1.0) * this.GetItemSpacing(width, height) - (double)this.ItemCounts.Count * 2.0 * this.GetPadding(width, height)) / (double)this.ItemCounts.Count;
            }
            else
            {
                // With no strips yet, the whole span counts as one strip, so item lengths can
                // still be measured before the first AddItem.
                result = this.GetStripSpan(width, height);
            }
            return result;
        }

        /// <summary>
        /// Length of an item's photo area along its strip, with its thickness fixed. It uses the
        /// same cropped-or-bitmap ratio rule as GetItemAspectRatio but reads ImageCache directly,
        /// so the item's path must already be cached, as AddItem ensures. Example: thickness 455
        /// and ratio 1.5 give 455 / 1.5 = 303.3 in a column, or 682.5 in a row.
        /// </summary>
        private double GetItemLength(GalleryItem item, double width, double height)
        {
            BitmapImage bitmapImage;
            bitmapImage = this.ImageCache[item.PicturePath];
            double aspectRatio;
            aspectRatio = ((item.WidthToHeight > 0) ? item.WidthToHeight : (bitmapImage.Width / bitmapImage.Height));
            double thickness;
            thickness = this.GetStripThickness(width, height);
            return this.UseColumns ? (thickness * (1.0 / aspectRatio)) : (thickness * aspectRatio);
        }

        /// <summary>
        /// Index in PhotoItems of the strip's first item, found by summing the counts of all
        /// earlier strips. Passing the strip count itself gives PhotoItems.Count.
        /// </summary>
        private int GetFirstItemIndex(int strip)
        {
            int firstIndex;
            firstIndex = 0;
            for (int i = 0; i < strip; i++)
            {
                firstIndex += this.ItemCounts[i];
            }
            return firstIndex;
        }

        private int GetStripItemCount(int strip)
        {
            return this.ItemCounts[strip];
        }

        /// <summary>
        /// Linear search over the strip ranges. Returns -1 when the index lies past the last strip,
        /// which happens when the counts add up to less than the index.
        /// </summary>
        private int GetStripOfItem(int index)
        {
            int strip;
            for (strip = 0; strip < this.ItemCounts.Count; strip++)
            {
                int firstIndex;
                firstIndex = this.GetFirstItemIndex(strip);
                int count;
                count = this.GetStripItemCount(strip);
                if (index >= firstIndex && index < firstIndex + count)
                {
                    break;
                }
            }
            return (strip >= this.ItemCounts.Count) ? -1 : strip;
        }

        /// <summary>
        /// Gap between neighbouring frames, as the Spacing fraction of one strip's share of the
        /// span. Example: width 1000, two columns and Spacing 0.02 give 500 * 0.02 = 10. Because
        /// the share shrinks as strips are added, every gap changes with the strip count. Zero when
        /// there are no strips.
        /// </summary>
        public double GetItemSpacing(double width, double height)
        {
            double result;
            if (this.ItemCounts.Count > 0)
            {
                double share;
                share = 0.0;
                if (this.UseColumns)
                {
                    share = width / (double)this.ItemCounts.Count;
                }
                else
                {
                    share = height / (double)this.ItemCounts.Count;
                }
                double spacing;
                spacing = share * this.Spacing;
                result = spacing;
            }
            else
            {
                result = 0.0;
            }
            return result;
        }

        /// <summary>
        /// Corner radius used for frames in RenderLayers, scaled from CornerRadius the same way
        /// spacing is scaled from Spacing. Zero when there are no strips.
        /// </summary>
        public double GetMarginSpacing(double width, double height)
        {
            double result;
            if (this.ItemCounts.Count > 0)
            {
                double share;
                share = 0.0;
                if (this.UseColumns)
                {
                    share = width / (double)this.ItemCounts.Count;
                }
                else
                {
                    share = height / (double)this.ItemCounts.Count;
                }
                double radius;
                radius = share * this.CornerRadius;
                result = radius;
            }
            else
            {
                result = 0.0;
            }
            return result;
        }

        /// <summary>
        /// Width of the coloured frame drawn around each photo on every side: 0.3 of StrokeWidth
        /// times one strip's share. Example: share 500 and StrokeWidth 0.1 give 15.
        /// </summary>
        public double GetPadding(double width, double height)
        {
            double result;
            if (this.ItemCounts.Count > 0)
            {
                double share;
                share = 0.0;
                if (this.UseColumns)
                {
                    share = width / (double)this.ItemCounts.Count;
                }
                else
                {
                    share = height / (double)this.ItemCounts.Count;
                }
                result = share * this.StrokeWidth * 0.3;
            }
            else
            {
                result = 0.0;
            }
            return result;
        }

        /// <summary>
        /// Photo area of one item in canvas coordinates. The across-strip position comes from the
        /// strip index alone. The along-strip position comes from the lengths of the earlier items
        /// in the same strip plus the alignment shift.
        /// </summary>
        private Rect GetItemRect(int index, double width, double height)
        {
            this.GetStripSpan(width, height);
            double stripLength;
            stripLength = this.GetStripLength(width, height);
            double spacing;
            spacing = this.GetItemSpacing(width, height);
            double padding;
            padding = this.GetPadding(width, height);
            double thickness;
            thickness = this.GetStripThickness(width, height);
            int strip;
            strip = this.GetStripOfItem(index);
            int firstIndex;
            firstIndex = this.GetFirstItemIndex(strip);
            int count;
            count = this.GetStripItemCount(strip);
            double position;
            position = 0.0;
            // Offset of this strip's photo area across the span: the photo areas and frames of the
            // earlier strips, one more spacing than strips, and this strip's own leading padding.
            // Example: strip 1 with thickness 455, spacing 10 and padding 15 gives 455 + 2*10 +
            // 3*15 = 520.
            position = thickness * (double)strip + (double)(1 + strip) * spacing + (double)(2 * strip + 1) * padding;
            double totalLength;
            // totalLength becomes the strip's whole content, leading gap included, matching
            // GetStripFilledLength. offset becomes the start of this item's frame measured from
            // the content start.
            totalLength = spacing;
            double offset;
            offset = spacing;
            for (int i = 0; i < count; i++)
            {
                GalleryItem item;
                item = (GalleryItem)this.PhotoItems[firstIndex + i];
                totalLength += spacing + this.GetItemLength(item, width, height) + 2.0 * padding;
                // Only items before the target add to its offset. The first item's frame therefore
                // starts one spacing in, and each later one starts a frame and a gap further
                // along.
                if (i + firstIndex < index)
                {
                    offset += spacing + this.GetItemLength(item, width, height) + 2.0 * padding;
                }
            }
            // Steps from the frame's outer edge to the photo area inside it.
            offset += padding;
            double start;
            start = 0.0;
            // Center centres the strip's content, End pushes it to the end and Start to the
            // start, the same way for rows and columns. When the content is longer than the strip,
            // centring gives a negative start and splits the overhang between both ends.
            if (this.ItemAlignment == ViewMode.Center && this.UseColumns)
            {
                start = (stripLength - totalLength) * 0.5 + offset;
            }
            else if (this.ItemAlignment == ViewMode.Center && !this.UseColumns)
            {
                start = (stripLength - totalLength) * 0.5 + offset;
            }
            else if (this.UseColumns && this.ItemAlignment == ViewMode.End)
            {
                start = stripLength - totalLength + offset;
            }
            else if (this.UseColumns && this.ItemAlignment == ViewMode.Start)
            {
                start = offset;
            }
            else if (!this.UseColumns && this.ItemAlignment == ViewMode.End)
            {
                start = stripLength - totalLength + offset;
            }
            else if (!this.UseColumns && this.ItemAlignment == ViewMode.Start)
            {
                // For any alignment value other than these three, start stays 0, placing every
                // photo of the strip at the origin.
                start = offset;
            }
            double itemLength;
            itemLength = this.GetItemLength((GalleryItem)this.PhotoItems[index], width, height);
            // Columns put thickness on the x axis and length on the y axis. Rows swap them.
            return this.UseColumns ? new Rect(position, start, thickness, itemLength) : new Rect(start, position, itemLength, thickness);
        }

        /// <summary>
        /// Returns the index of the first item whose frame, grown by half a spacing on each side,
        /// contains the point, or -1. Neighbouring hit zones meet at the middle of the gap between
        /// them, so a point in a gap still picks the nearer photo. Each call rebuilds every item
        /// rectangle, which costs time in proportion to the item count squared.
        /// </summary>
        public int HitTestItem(Point point, double width, double height)
        {
            double spacing;
            spacing = this.GetItemSpacing(width, height);
            double padding;
            padding = this.GetPadding(width, height);
            for (int i = 0; i < this.PhotoItems.Count; i++)
            {
                Rect rect;
                rect = this.GetItemRect(i, width, height);
                Rect frameRect;
                frameRect = GeometryHelper.InsetRect(rect, -padding, -padding);
                Rect hitRect;
                hitRect = GeometryHelper.InsetRect(frameRect, -0.5 * spacing, -0.5 * spacing);
                if (hitRect.Contains(point))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the strip whose band across the span contains the point, or -1. Each band covers
        /// the strip's frame plus half a gap on each side. The bands start at half a spacing, so
        /// they match the divider lines RenderLayers draws. The bounds are strict, so a point
        /// exactly on a divider matches neither strip.
        /// </summary>
        public int HitTestGap(Point point, double width, double height)
        {
            double spacing;
            spacing = this.GetItemSpacing(width, height);
            double padding;
            padding = this.GetPadding(width, height);
            double thickness;
            thickness = this.GetStripThickness(width, height);
            double position;
            position = 0.5 * spacing;
            for (int i = 0; i < this.ItemCounts.Count; i++)
            {
                double stripStart;
                double stripEnd;
                stripStart = position;
                stripEnd = position + spacing + 2.0 * padding + thickness;
                position = stripEnd;
                if (this.UseColumns)
                {
                    // Along the strip, the point must lie inside the canvas.
                    if (point.Y > 0.0 && point.Y <= height && point.X > stripStart && point.X < stripEnd)
                    {
                        return i;
                    }
                }
                else if (point.X > 0.0 && point.X <= width && point.Y > stripStart && point.Y < stripEnd)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Appends an item to a strip and registers its image. When the path is already known, the
        /// first cached bitmap is kept. Any strip with room is a candidate, and one is picked at
        /// random, so loading the same photos twice can give different layouts. With no candidate,
        /// a new strip is opened. That shrinks every strip's thickness, so callers follow up with
        /// RedistributeOverflow or TryRemoveStrips.
        /// </summary>
        private void AddItem(GalleryItem item, BitmapImage image)
        {
            if (!this.ImageKeys.Contains(item.PicturePath))
            {
                this.ImageKeys.Add(item.PicturePath);
            }
            if (!this.ImageCache.ContainsKey(item.PicturePath))
            {
                this.ImageCache[item.PicturePath] = image;
            }
            // The first item always opens the first strip.
            if (this.ItemCounts.Count <= 0)
            {
                this.ItemCounts.Add(1);
                this.PhotoItems.Add(item);
            }
            else
            {
                double stripLength;
                stripLength = this.GetStripLength(this.Width, this.Height);
                double spacing;
                spacing = this.GetItemSpacing(this.Width, this.Height);
                double padding;
                padding = this.GetPadding(this.Width, this.Height);
                this.GetStripThickness(this.Width, this.Height);
                double itemLength;
                // Measured at the current thickness, before any new strip would change it.
                itemLength = this.GetItemLength(item, this.Width, this.Height);
                List<int> candidates;
                candidates = new List<int>();
                for (int i = 0; i < this.ItemCounts.Count; i++)
                {
                    int count;
                    count = this.GetStripItemCount(i);
                    double filledLength;
                    filledLength = this.GetStripFilledLength(i, this.Width, this.Height);
                    // Room must strictly exceed the item's frame plus one gap. An empty strip
                    // always qualifies, so AddRow's empty strips are filled first or at random
                    // among them.
                    if (count <= 0 || stripLength - filledLength > itemLength + 2.0 * padding + spacing)
                    {
                        candidates.Add(i);
                    }
                }
                if (candidates.Count > 0)
                {
                    int strip;
                    strip = candidates[GeometryHelper.NextRandom(candidates.Count)];
                    int stripCount;
                    stripCount = this.ItemCounts[strip];
                    this.ItemCounts[strip] = stripCount + 1;
                    // Goes after the strip's last item, and the count is raised first so the
                    // ranges stay in step with the list.
                    this.PhotoItems.Insert(this.GetFirstItemIndex(strip) + stripCount, item);
                }
                else
                {
                    this.ItemCounts.Add(1);
                    // A new strip sits after all others, so appending to PhotoItems keeps the runs
                    // contiguous.
                    this.PhotoItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Moves out every item that makes its strip run past the strip length and places it again
        /// through AddItem. Each strip keeps at least its first item even when that item alone is
        /// too long. Once one item overflows, every later item in the strip does too, so whole
        /// tails are moved.
        /// </summary>
        private void RedistributeOverflow()
        {
            double stripLength;
            stripLength = this.GetStripLength(this.Width, this.Height);
            double spacing;
            spacing = this.GetItemSpacing(this.Width, this.Height);
            double padding;
            padding = this.GetPadding(this.Width, this.Height);
            List<int> overflowIndexes;
            overflowIndexes = new List<int>();
            List<GalleryItem> overflowItems;
            overflowItems = new List<GalleryItem>();
            int firstIndex;
            firstIndex = 0;
            for (int i = 0; i < this.ItemCounts.Count; i++)
            {
                int count;
                count = this.ItemCounts[i];
                double filledLength;
                filledLength = spacing;
                for (int j = 0; j < count; j++)
                {
                    GalleryItem item;
                    // count was read before the loop, so items are still found at their original
                    // indexes while ItemCounts[i] drops.
                    item = (GalleryItem)this.PhotoItems[j + firstIndex];
                    double itemLength;
                    itemLength = this.GetItemLength(item, this.Width, this.Height);
                    filledLength = filledLength + itemLength + 2.0 * padding + spacing;
                    if (j > 0 && filledLength > stripLength)
                    {
                        overflowIndexes.Add(j + firstIndex);
                        overflowItems.Add(item);
                        this.ItemCounts[i] = this.ItemCounts[i] - 1;
                    }
                }
                // Advances by the original count. PhotoItems is not changed until the scan ends,
                // so the ranges stay valid.
                firstIndex = firstIndex + count;
            }
            foreach (GalleryItem item in overflowItems)
            {
                // Removal happens after the scan, when ItemCounts already excludes these items, so
                // list and counts match again before AddItem runs.
                this.PhotoItems.Remove(item);
            }
            for (int k = 0; k < overflowItems.Count; k++)
            {
                GalleryItem movedItem;
                movedItem = overflowItems[k];
                this.AddItem(movedItem, this.ImageCache[movedItem.PicturePath]);
            }
        }

        /// <summary>
        /// Tries to drop each strip, from the last to the first. A successful drop shortens
        /// ItemCounts, so the index is pulled back until it is valid again. Strips whose items
        /// cannot be absorbed are left in place.
        /// </summary>
        private void TryRemoveStrips()
        {
            if (this.ItemCounts.Count > 0)
            {
                int strip;
                strip = this.ItemCounts.Count - 1;
                while (strip >= 0)
                {
                    this.TryRemoveStrip(strip);
                    strip--;
                    while (strip >= this.ItemCounts.Count)
                    {
                        strip--;
                    }
                }
            }
        }

        /// <summary>
        /// Removes one strip and re-adds its items to the others. Fewer strips means thicker strips
        /// and longer photos, so RedistributeOverflow then runs, and it may open new strips. If the
        /// strip count did not end up lower, the snapshots of PhotoItems and ItemCounts are put
        /// back. ImageKeys and ImageCache need no snapshot, because re-adding known paths leaves
        /// them unchanged.
        /// </summary>
        private void TryRemoveStrip(int strip)
        {
            if (strip >= 0 && strip < this.ItemCounts.Count)
            {
                int previousCount;
                previousCount = this.ItemCounts.Count;
                ArrayList savedItems;
                savedItems = new ArrayList();
                foreach (PictureItem item in this.PhotoItems)
                {
                    savedItems.Add(item);
                }
                List<int> savedCounts;
                savedCounts = new List<int>();
                foreach (int stripCount in this.ItemCounts)
                {
                    savedCounts.Add(stripCount);
                }
                List<int> removedIndexes;
                removedIndexes = new List<int>();
                int firstIndex;
                firstIndex = this.GetFirstItemIndex(strip);
                int count;
                count = this.GetStripItemCount(strip);
                List<GalleryItem> removedItems;
                removedItems = new List<GalleryItem>();
                for (int i = firstIndex; i < firstIndex + count; i++)
                {
                    GalleryItem galleryItem;
                    galleryItem = (GalleryItem)this.PhotoItems[i];
                    removedItems.Add(galleryItem);
                    removedIndexes.Add(i);
                }
                // The strip's items are contiguous, so one range removal takes all of them.
                this.PhotoItems.RemoveRange(firstIndex, count);
                this.ItemCounts.RemoveAt(strip);
                for (int j = 0; j < removedItems.Count; j++)
                {
                    GalleryItem movedItem;
                    movedItem = removedItems[j];
                    this.AddItem(movedItem, this.ImageCache[movedItem.PicturePath]);
                }
                this.RedistributeOverflow();
                if (this.ItemCounts.Count >= previousCount)
                {
                    this.PhotoItems = savedItems;
                    this.ItemCounts = savedCounts;
                }
            }
        }

        /// <summary>
        /// Clears the strips and re-adds every item in its current order, so placement is
        /// recomputed for the current orientation and size. Strip choice in AddItem is random, so
        /// item order within strips may differ afterwards.
        /// </summary>
        private void Rebuild()
        {
            ArrayList items;
            items = new ArrayList();
            foreach (PictureItem item in this.PhotoItems)
            {
                items.Add(item);
            }
            this.PhotoItems.Clear();
            this.ItemCounts.Clear();
            for (int i = 0; i < items.Count; i++)
            {
                GalleryItem galleryItem;
                galleryItem = (GalleryItem)items[i];
                this.AddItem(galleryItem, this.ImageCache[galleryItem.PicturePath]);
            }
        }

        /// <summary>
        /// Drops zero-count strips. The remaining strips get thicker and their photos longer, so
        /// overflow is redistributed.
        /// </summary>
        private void RemoveEmptyStrips()
        {
            List<int> counts;
            counts = new List<int>();
            for (int i = 0; i < this.ItemCounts.Count; i++)
            {
                if (this.ItemCounts[i] > 0)
                {
                    counts.Add(this.ItemCounts[i]);
                }
            }
            this.ItemCounts = counts;
            this.RedistributeOverflow();
        }

        /// <summary>
        /// Strip with the least filled length. An empty strip measures 0 and wins. Ties go to the
        /// lower index. Returns -1 when there are no strips.
        /// </summary>
        private int GetShortestStrip()
        {
            int shortest;
            shortest = -1;
            double shortestLength;
            shortestLength = 100000000.0;
            for (int i = 0; i < this.ItemCounts.Count; i++)
            {
                double length;
                length = this.GetStripFilledLength(i, this.Width, this.Height);
                if (length < shortestLength)
                {
                    shortest = i;
                    shortestLength = length;
                }
            }
            return shortest;
        }

        /// <summary>
        /// Strip with the greatest filled length. Ties go to the lower index. Returns -1 when there
        /// are no strips.
        /// </summary>
        private int GetLongestStrip()
        {
            int longest;
            longest = -1;
            double longestLength;
            longestLength = -1.0;
            for (int i = 0; i < this.ItemCounts.Count; i++)
            {
                double length;
                length = this.GetStripFilledLength(i, this.Width, this.Height);
                if (length > longestLength)
                {
                    longest = i;
                    longestLength = length;
                }
            }
            return longest;
        }

        /// <summary>
        /// Length a strip's content takes up: a leading gap, then each item's photo, frame and
        /// trailing gap. Example: spacing 10, padding 15 and two photos of 300 give 10 + 2*(300 +
        /// 30 + 10) = 690. An empty strip measures 0, not one spacing.
        /// </summary>
        private double GetStripFilledLength(int strip, double width, double height)
        {
            double result;
            result = 0.0;
            double spacing;
            spacing = this.GetItemSpacing(width, height);
            double padding;
            padding = this.GetPadding(width, height);
            int count;
            count = this.GetStripItemCount(strip);
            double itemLength;
            if (count > 0)
            {
                result = spacing;
                for (int i = 0; i < count; i++)
                {
                    GalleryItem item;
                    // GetFirstItemIndex is recomputed on every pass, which gives the same value
                    // each time.
                    item = (GalleryItem)this.PhotoItems[i + this.GetFirstItemIndex(strip)];
                    itemLength = this.GetItemLength(item, width, height);
                    result = result + itemLength + 2.0 * padding + spacing;
                }
            }
            return result;
        }

        /// <summary>
        /// Moves one item from the longest strip to the shortest, and only when the longest runs
        /// past the strip length and the moved item fits into the shortest without overflowing it.
        /// Returns true when something moved, so AddRow can repeat until nothing does.
        /// </summary>
        private bool BalanceStrips()
        {
            bool result;
            if (this.PhotoItems.Count > 0 && this.ItemCounts.Count > 1)
            {
                double spacing;
                spacing = this.GetItemSpacing(this.Width, this.Height);
                double padding;
                padding = this.GetPadding(this.Width, this.Height);
                int shortest;
                shortest = this.GetShortestStrip();
                double shortestLength;
                shortestLength = this.GetStripFilledLength(shortest, this.Width, this.Height);
                int shortestCount;
                shortestCount = this.GetStripItemCount(shortest);
                int longest;
                longest = this.GetLongestStrip();
                double longestLength;
                longestLength = this.GetStripFilledLength(longest, this.Width, this.Height);
                int longestCount;
                longestCount = this.GetStripItemCount(longest);
                if (shortest != longest && longestLength > this.GetStripLength(this.Width, this.Height))
                {
                    int lastIndex;
                    lastIndex = this.GetFirstItemIndex(longest) + this.GetStripItemCount(longest) - 1;
                    GalleryItem item;
                    item = (GalleryItem)this.PhotoItems[lastIndex];
                    if (this.GetItemLength(item, this.Width, this.Height) + spacing + 2.0 * padding + shortestLength <= this.GetStripLength(this.Width, this.Height))
                    {
                        // The removal and the count decrement happen before the insertion index is
                        // computed. GetFirstItemIndex therefore already sees the list without the
                        // item, which shifts later strips down by one.
                        this.PhotoItems.RemoveAt(lastIndex);
                        this.ItemCounts[longest] = longestCount - 1;
                        this.PhotoItems.Insert(this.GetFirstItemIndex(shortest) + this.GetStripItemCount(shortest), item);
                        this.ItemCounts[shortest] = shortestCount + 1;
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    result = false;
                }
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Appends this layout's settings after the base data. The keys must match those read in
        /// ReadSaveData.
        /// </summary>
        public override Dictionary<object, object> WriteSaveData(Dictionary<object, object> data, bool saveAll)
        {
            base.WriteSaveData(data, saveAll);
            data.Add("gahascol", this.UseColumns);
            data.Add("galalig", (int)this.ItemAlignment);
            // The counts are stored as a list. ReadSaveData reads them back as a Json.NET JArray,
            // so the data must pass through JSON between save and load.
            data.Add("galimgcinli", this.ItemCounts);
            return data;
        }

        public override void ReadSaveData(Dictionary<object, object> data)
        {
            base.ReadSaveData(data);
            if (data.ContainsKey("gahascol"))
            {
                this.UseColumns = (bool)data["gahascol"];
            }
            if (data.ContainsKey("galalig"))
            {
                // Unboxed as long before narrowing, because Json.NET gives JSON integers as Int64.
                // A boxed int here would throw.
                this.ItemAlignment = (ViewMode)(int)(long)data["galalig"];
            }
            // The counts are cleared even when the key is missing, leaving no strips described for
            // the loaded items.
            this.ItemCounts.Clear();
            JArray counts;
            counts = data.ContainsKey("galimgcinli") ? (JArray)data["galimgcinli"] : null;
            if (counts != null)
            {
                foreach (JValue item in counts)
                {
                    this.ItemCounts.Add(item.ToObject<int>());
                }
            }
        }

        /// <summary>
        /// Appends a new item for each path, using the bitmap supplied for that path. Existing
        /// items stay, and a path missing from images throws KeyNotFoundException.
        /// </summary>
        public override void LoadItems(ArrayList paths, Dictionary<string, BitmapImage> images)
        {
            this.ClearSelection();
            if (paths != null && paths.Count != 0)
            {
                foreach (string item in paths)
                {
                    this.AddItem(new GalleryItem(item), images[item]);
                }
            }
        }

        /// <summary>
        /// Removes the images at the given ImageKeys indexes, together with every item that shows
        /// one of them. The list is sorted so that checking its first and last entries
        /// bounds-checks all of them, and any index out of range cancels the whole call.
        /// </summary>
        public override void ApplyImageKeys(ArrayList indexes)
        {
            if (indexes != null && indexes.Count != 0 && this.ImageKeys != null && this.ImageKeys.Count > 0)
            {
                indexes.Sort();
                if ((int)indexes[0] < this.ImageKeys.Count && (int)indexes[indexes.Count - 1] < this.ImageKeys.Count)
                {
                    this.ClearSelection();
                    ArrayList removedKeys;
                    removedKeys = new ArrayList();
                    foreach (int keyIndex in indexes)
                    {
                        removedKeys.Add(this.ImageKeys[keyIndex]);
                    }
                    ArrayList keptKeys;
                    keptKeys = new ArrayList();
                    foreach (string key in this.ImageKeys)
                    {
                        if (!removedKeys.Contains(key))
                        {
                            keptKeys.Add(key);
                        }
                    }
                    // Positions are collected before anything is removed, so each position still
                    // maps to the strip it was in.
                    ArrayList removedPositions;
                    removedPositions = new ArrayList();
                    for (int i = 0; i < this.PhotoItems.Count; i++)
                    {
                        PictureItem pictureItem;
                        pictureItem = (PictureItem)this.PhotoItems[i];
                        if (removedKeys.Contains(pictureItem.PicturePath))
                        {
                            removedPositions.Add(i);
                        }
                    }
                    List<int> counts;
                    counts = new List<int>(this.ItemCounts);
                    for (int j = 0; j < removedPositions.Count; j++)
                    {
                        int position;
                        position = (int)removedPositions[j];
                        int strip;
                        // GetStripOfItem still reads the old ItemCounts, because the reduced copy
                        // is assigned only after the loop, so every position is looked up against
                        // the original layout. Strips may drop to zero and are not removed here.
                        strip = this.GetStripOfItem(position);
                        int count;
                        count = counts[strip];
                        counts[strip] = count - 1;
                    }
                    this.ItemCounts = counts;
                    foreach (string key in removedKeys)
                    {
                        GalleryItem found;
                        found = null;
                        foreach (GalleryItem candidate in this.PhotoItems)
                        {
                            if (removedKeys.Contains(candidate.PicturePath))
                            {
                                found = candidate;
                                break;
                            }
                        }
                        // The first pass of the outer loop already removes every item whose path
                        // is in the removed set, so later keys only drop their entries from
                        // ImageKeys and ImageCache.
                        while (found != null)
                        {
                            this.PhotoItems.Remove(found);
                            found = null;
                            foreach (GalleryItem candidate in this.PhotoItems)
                            {
                                if (removedKeys.Contains(candidate.PicturePath))
                                {
                                    found = candidate;
                                    break;
                                }
                            }
                        }
                        this.ImageKeys.Remove(key);
                        this.ImageCache.Remove(key);
                    }
                }
            }
        }

        /// <summary>
        /// Orientation 0 makes the canvas at least as wide as it is tall, and 1 at least as tall as
        /// it is wide. Other values change nothing. After swapping the sides, the strips are
        /// repaired in the same order ApplyDimensions uses.
        /// </summary>
        public override void SetOrientation(int orientation)
        {
            this.ClearSelection();
            if ((orientation == 0 && this.Height > this.Width) || (orientation == 1 && this.Height < this.Width))
            {
                int oldHeight;
                oldHeight = this.Height;
                this.Height = this.Width;
                this.Width = oldHeight;
                this.RemoveEmptyStrips();
                this.RedistributeOverflow();
                this.TryRemoveStrips();
            }
        }

        /// <summary>
        /// A new print size changes the span and the strip length, so empty strips go first,
        /// overflowing items are placed again, and then any strip that can be absorbed is dropped.
        /// </summary>
        public override void ApplyDimensions(PrintSize printSize)
        {
            base.ApplyDimensions(printSize);
            this.RemoveEmptyStrips();
            this.RedistributeOverflow();
            this.TryRemoveStrips();
        }

        /// <summary>
        /// Mode 0 switches to rows and 1 to columns. The layout is rebuilt only when the mode
        /// actually changes. Other values change nothing.
        /// </summary>
        public void SetColumnMode(int mode)
        {
            this.ClearSelection();
            if ((mode == 0 && this.UseColumns) || (mode == 1 && !this.UseColumns))
            {
                this.UseColumns = (mode != 0);
                this.Rebuild();
            }
        }

        /// <summary>
        /// Adds an empty strip, which is shortest at length 0, then balances until nothing moves.
        /// Adding a strip also makes every photo shorter, so if no strip overflows afterwards, the
        /// new strip stays empty.
        /// </summary>
        public void AddRow()
        {
            this.ItemCounts.Add(0);
            do
            {
            }
            while (this.BalanceStrips());
        }

        /// <summary>
        /// Needs at least two strips. It first tries to absorb the shortest strip normally. If the
        /// strip count did not change, that strip is removed anyway and its items are dealt one at
        /// a time to whichever strip is shortest at that moment, without checking that they fit.
        /// </summary>
        public void CollapseLastRow()
        {
            if (this.ItemCounts.Count > 1)
            {
                this.ClearSelection();
                int countBefore;
                countBefore = this.ItemCounts.Count;
                this.TryRemoveStrip(this.GetShortestStrip());
                int countAfter;
                countAfter = this.ItemCounts.Count;
                if (countAfter == countBefore)
                {
                    int shortest;
                    shortest = this.GetShortestStrip();
                    List<GalleryItem> removedItems;
                    removedItems = new List<GalleryItem>();
                    if (this.ItemCounts[shortest] > 0)
                    {
                        int firstIndex;
                        firstIndex = this.GetFirstItemIndex(shortest);
                        int count;
                        count = this.GetStripItemCount(shortest);
                        for (int i = firstIndex; i < firstIndex + count; i++)
                        {
                            removedItems.Add((GalleryItem)this.PhotoItems[i]);
                        }
                        this.PhotoItems.RemoveRange(firstIndex, count);
                    }
                    // Runs even for a zero-count strip, which has no items to move.
                    this.ItemCounts.RemoveAt(shortest);
                    for (int j = 0; j < removedItems.Count; j++)
                    {
                        GalleryItem item;
                        item = removedItems[j];
                        int target;
                        target = this.GetShortestStrip();
                        int targetCount;
                        targetCount = this.GetStripItemCount(target);
                        // Appended after the target strip's last item, with the count raised to
                        // match.
                        this.PhotoItems.Insert(this.GetFirstItemIndex(target) + targetCount, item);
                        this.ItemCounts[target] = targetCount + 1;
                    }
                }
            }
        }

        /// <summary>
        /// Shuffles the items, places them again from scratch through AddItem, then drops any strip
        /// that can be absorbed.
        /// </summary>
        public override void ResetLayout()
        {
            this.ClearSelection();
            List<GalleryItem> items;
            items = new List<GalleryItem>();
            foreach (GalleryItem item in this.PhotoItems)
            {
                items.Add(item);
            }
            List<GalleryItem> shuffled;
            shuffled = GeometryHelper.Shuffle<GalleryItem>(items);
            this.PhotoItems.Clear();
            this.ItemCounts.Clear();
            for (int i = 0; i < shuffled.Count; i++)
            {
                GalleryItem galleryItem;
                galleryItem = shuffled[i];
                this.AddItem(galleryItem, this.ImageCache[galleryItem.PicturePath]);
            }
            this.TryRemoveStrips();
        }

        /// <summary>
        /// Removes the selected photo's image from the layout through ApplyImageKeys, along with
        /// every other item showing the same path, and then clears the image selection. Nothing
        /// happens when no image is selected or its path is not in ImageKeys.
        /// </summary>
        public override void RefreshView()
        {
            if (this.SelectedImageIndex >= 0)
            {
                int keyIndex;
                keyIndex = this.ImageKeys.IndexOf(((GalleryItem)this.PhotoItems[this.SelectedImageIndex]).PicturePath);
                if (keyIndex >= 0)
                {
                    ArrayList indexes;
                    indexes = new ArrayList();
                    indexes.Add(keyIndex);
                    this.ApplyImageKeys(indexes);
                    this.ClearImageSelection();
                }
            }
        }

        /// <summary>
        /// Draws every item into one layer and then adds the drag guides on top. All geometry comes
        /// from the width and height passed in, so the same code serves both preview and final
        /// output. Nothing is drawn when there are no items.
        /// </summary>
        public override void RenderLayers(ContainerVisual container, double width, double height, double offsetX, double offsetY, bool isFinal, BackgroundWorker worker, double progressStart, double progressRange)
        {
            if (this.PhotoItems.Count <= 0)
            {
                return;
            }
            ContainerVisual layer;
            layer = new ContainerVisual();
            if (this.ShowIds)
            {
                System.Windows.Media.Effects.DropShadowEffect dropShadowEffect;
                dropShadowEffect = new System.Windows.Media.Effects.DropShadowEffect();
                // Shadow blur and offset are scaled by width / 2400 so the shadow keeps its
                // proportion at any output size.
                dropShadowEffect.BlurRadius = this.ShadowBlur * 30.0 * (width / 2400.0);
                dropShadowEffect.Opacity = 0.7;
                double shadowX;
                shadowX = this.ShadowOffsetX * (width / 2400.0) * 30.0;
                double shadowY;
                shadowY = this.ShadowOffsetY * (width / 2400.0) * 30.0;
                // Atan2 gives radians, and the factor converts them to degrees, as
                // DropShadowEffect.Direction expects. ShadowDepth is the length of the same offset
                // vector.
                dropShadowEffect.Direction = Math.Atan2(shadowY, shadowX) * 57.295779513082323;
                dropShadowEffect.ShadowDepth = Math.Sqrt(shadowX * shadowX + shadowY * shadowY);
                if (isFinal)
                {
                    dropShadowEffect.RenderingBias = System.Windows.Media.Effects.RenderingBias.Quality;
                }
                else
                {
                    dropShadowEffect.RenderingBias = System.Windows.Media.Effects.RenderingBias.Performance;
                }
                // The effect sits on the whole layer, so frames and photos cast one combined
                // shadow rather than one each.
                layer.Effect = dropShadowEffect;
            }
            double cornerRadius;
            cornerRadius = this.GetMarginSpacing(width, height);
            double spacing;
            spacing = this.GetItemSpacing(width, height);
            double padding;
            padding = this.GetPadding(width, height);
            double thickness;
            thickness = this.GetStripThickness(width, height);
            double opacity;
            opacity = 1.0;
            Rect selectedRect;
            selectedRect = default(Rect);
            for (int i = 0; i < this.PhotoItems.Count; i++)
            {
                GalleryItem item;
                item = (GalleryItem)this.PhotoItems[i];
                if (worker != null && isFinal && this.PhotoItems.Count > 0)
                {
                    // Progress for this pass runs from progressStart towards progressStart +
                    // progressRange as items are drawn.
                    worker.ReportProgress((int)(progressStart + progressRange * ((double)i / (double)this.PhotoItems.Count)));
                }
                Rect rect;
                rect = this.GetItemRect(i, width, height);
                Rect frameRect;
                frameRect = GeometryHelper.InsetRect(rect, -padding, -padding);
                // A frame is a rounded rectangle filled with BorderColor behind the photo. With
                // zero padding it is skipped.
                if (padding > 0.0)
                {
                    DrawingVisual frameVisual;
                    frameVisual = new DrawingVisual();
                    using (DrawingContext drawingContext = frameVisual.RenderOpen())
                    {
                        drawingContext.DrawRoundedRectangle(new SolidColorBrush(Color.FromArgb((byte)(255.0 * opacity), this.BorderColor.R, this.BorderColor.G, this.BorderColor.B)), null, frameRect, cornerRadius, cornerRadius);
                    }
                    layer.Children.Add(frameVisual);
                }
                // The photo's corner radius is reduced by the padding, so its rounded corners stay
                // concentric with the frame.
                this.DrawPhotoToVisual(layer, item.PicturePath, isFinal, false, rect, item.Placement, opacity, cornerRadius - padding);
                if (!isFinal && this.SelectedImageIndex == i)
                {
                    // Kept so the drag preview below can start from the selected photo's place.
                    selectedRect = rect;
                    DrawingVisual selectionVisual;
                    selectionVisual = new DrawingVisual();
                    using (DrawingContext selectionContext = selectionVisual.RenderOpen())
                    {
                        // A wide white stroke under a narrow blue one keeps the outline visible on
                        // both light and dark photos.
                        selectionContext.DrawRoundedRectangle(null, new Pen(Brushes.White, 2.5), frameRect, cornerRadius, cornerRadius);
                        selectionContext.DrawRoundedRectangle(null, new Pen(Brushes.Blue, 1.5), frameRect, cornerRadius, cornerRadius);
                    }
                    layer.Children.Add(selectionVisual);
                }
            }
            container.Children.Add(layer);
            if (this.SelectedImageIndex >= 0 && !isFinal)
            {
                GalleryItem selectedItem;
                selectedItem = (GalleryItem)this.PhotoItems[this.SelectedImageIndex];
                // While a move drag is in progress, the selected photo is drawn at 0.7 opacity,
                // shifted by the pointer's travel since the press, and lines are drawn at every
                // boundary between strips.
                if (this.IsMouseDown && this.CurrentDragMode != OneBasedLevel.Pan && this.CurrentDragMode != OneBasedLevel.Zoom)
                {
                    Rect dragRect;
                    dragRect = new Rect(selectedRect.X + (this.CurrentPoint.X - this.PressPoint.X), selectedRect.Y + (this.CurrentPoint.Y - this.PressPoint.Y), selectedRect.Width, selectedRect.Height);
                    this.DrawPhotoToVisualScaled(container, selectedItem.PicturePath, isFinal, false, dragRect, selectedItem.Placement, 0.7);
                    double position;
                    position = 0.5 * spacing;
                    for (int j = 0; j < this.ItemCounts.Count - 1; j++)
                    {
                        // Each boundary lies at the middle of the gap between two frames: half a
                        // spacing plus whole strip pitches. These are the same edges HitTestGap
                        // uses.
                        position = position + spacing + 2.0 * padding + thickness;
                        Point lineStart;
                        Point lineEnd;
                        if (this.UseColumns)
                        {
                            lineStart = new Point(position, 0.0);
                            lineEnd = new Point(position, height);
                        }
                        else
                        {
                            lineStart = new Point(0.0, position);
                            lineEnd = new Point(width, position);
                        }
                        DrawingVisual lineVisual;
                        lineVisual = new DrawingVisual();
                        using (DrawingContext lineContext = lineVisual.RenderOpen())
                        {
                            Pen outerPen;
                            outerPen = new Pen(Brushes.White, 2.0);
                            Pen innerPen;
                            innerPen = new Pen(Brushes.Gray, 1.0);
                            lineContext.DrawLine(outerPen, lineStart, lineEnd);
                            lineContext.DrawLine(innerPen, lineStart, lineEnd);
                        }
                        container.Children.Add(lineVisual);
                    }
                }
            }
            // In the editing preview, short ticks at the canvas edge mark the strip boundaries
            // even when no drag is in progress.
            if (!isFinal)
            {
                double markPosition;
                markPosition = 0.5 * spacing;
                for (int k = 0; k < this.ItemCounts.Count - 1; k++)
                {
                    markPosition = markPosition + spacing + 2.0 * padding + thickness;
                    Point markStart;
                    Point markEnd;
                    if (this.UseColumns)
                    {
                        markStart = new Point(markPosition, 0.0);
                        markEnd = new Point(markPosition, 5.0);
                    }
                    else
                    {
                        markStart = new Point(0.0, markPosition);
                        markEnd = new Point(5.0, markPosition);
                    }
                    DrawingVisual markVisual;
                    markVisual = new DrawingVisual();
                    using (DrawingContext markContext = markVisual.RenderOpen())
                    {
                        Pen outerPen;
                        outerPen = new Pen(Brushes.White, 2.0);
                        Pen innerPen;
                        innerPen = new Pen(Brushes.Gray, 1.0);
                        markContext.DrawLine(outerPen, markStart, markEnd);
                        markContext.DrawLine(innerPen, markStart, markEnd);
                    }
                    container.Children.Add(markVisual);
                }
            }
        }

        /// <summary>
        /// Opens a crop dialog on the selected photo, with its current ratio and placement. Nothing
        /// happens without a selection.
        /// </summary>
        public void OpenPreview()
        {
            if (this.SelectedImageIndex >= 0)
            {
                GalleryItem item;
                item = (GalleryItem)this.PhotoItems[this.SelectedImageIndex];
                CropDialog dialog;
                dialog = new CropDialog();
                Window window;
                window = this.OwnerWindow;
                dialog.Owner = window;
                dialog.Open(this.GetImage(item.PicturePath, false, -1), this.GetItemAspectRatio(item), item.Placement, false, OffsetIndex.Minus1, null);
            }
        }

        /// <summary>
        /// Stores a crop on the selected item. A positive ratio replaces the bitmap's own ratio in
        /// every length calculation, so the strip can become longer or shorter than before.
        /// </summary>
        public void SetItemTransform(double aspectRatio, ImagePlacement placement)
        {
            if (this.SelectedImageIndex >= 0)
            {
                GalleryItem item;
                item = (GalleryItem)this.PhotoItems[this.SelectedImageIndex];
                item.WidthToHeight = aspectRatio;
                item.Placement = placement;
            }
        }

        /// <summary>
        /// Clears the crop. A ratio of -1 makes the bitmap's own ratio apply again.
        /// </summary>
        public void ClearItemTransform()
        {
            if (this.SelectedImageIndex >= 0)
            {
                GalleryItem item;
                item = (GalleryItem)this.PhotoItems[this.SelectedImageIndex];
                item.WidthToHeight = -1.0;
                item.Placement = null;
            }
        }

        /// <summary>
        /// Selects the photo under the pointer, or clears the image selection on a miss.
        /// Ctrl-clicking the already selected photo deselects it. Clicks with a ClickCount above 1
        /// on a photo leave the selection as it is.
        /// </summary>
        public override void OnMouseDown(CollageCanvas2 canvas, Point point, double width, double height, MouseButtonEventArgs e)
        {
            this.CurrentDragMode = OneBasedLevel.None;
            int index;
            index = this.HitTestItem(point, width, height);
            if (index < 0)
            {
                this.ClearImageSelection();
            }
            else if (e.ClickCount == 1)
            {
                if (this.SelectedImageIndex == index && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                {
                    this.ClearImageSelection();
                }
                else
                {
                    this.ClearTextSelection();
                    this.SelectedImageIndex = index;
                    canvas.Cursor = Cursors.Hand;
                }
            }
        }

        /// <summary>
        /// Any move reported here marks a drag in progress. RenderLayers shows the drag preview
        /// only while this flag is set.
        /// </summary>
        public override void OnMouseMove(CollageCanvas2 canvas, Point point, double width, double height)
        {
            this.IsMouseDown = true;
        }

        /// <summary>
        /// Drops the selected photo. Dropping on another photo places it right before that photo.
        /// Dropping on a strip's free space places it at that strip's start or end, depending on
        /// which half of the strip the pointer is in. The source strip is found before the list
        /// changes. Emptied strips are left with a count of zero.
        /// </summary>
        public override void OnMouseUp(CollageCanvas2 canvas, Point point, double width, double height, MouseButtonEventArgs e)
        {
            this.IsMouseDown = false;
            if (this.SelectedImageIndex >= 0)
            {
                canvas.Cursor = Cursors.Arrow;
                int sourceStrip;
                sourceStrip = this.GetStripOfItem(this.SelectedImageIndex);
                int targetIndex;
                targetIndex = this.HitTestItem(point, width, height);
                int targetGap;
                targetGap = this.HitTestGap(point, width, height);
                GalleryItem item;
                item = (GalleryItem)this.PhotoItems[this.SelectedImageIndex];
                if (targetIndex >= 0)
                {
                    if (this.SelectedImageIndex != targetIndex)
                    {
                        int targetStrip;
                        targetStrip = this.GetStripOfItem(targetIndex);
                        // Removing the source first shifts later items down by one, hence target -
                        // 1. Either way the dragged photo lands immediately before the target.
                        // Example: [A,B,C,D] dragging A onto C gives [B,A,C,D].
                        if (this.SelectedImageIndex < targetIndex)
                        {
                            this.PhotoItems.RemoveAt(this.SelectedImageIndex);
                            this.PhotoItems.Insert(targetIndex - 1, item);
                            this.SelectedImageIndex = targetIndex - 1;
                        }
                        else if (this.SelectedImageIndex > targetIndex)
                        {
                            this.PhotoItems.RemoveAt(this.SelectedImageIndex);
                            this.PhotoItems.Insert(targetIndex, item);
                            this.SelectedImageIndex = targetIndex;
                        }
                        // Both strips were found before the move, so a drop within the same strip
                        // leaves its count unchanged.
                        this.ItemCounts[sourceStrip] = this.GetStripItemCount(sourceStrip) - 1;
                        this.ItemCounts[targetStrip] = this.GetStripItemCount(targetStrip) + 1;
                    }
                }
                else if (targetGap >= 0)
                {
                    bool atStart;
                    if (this.UseColumns)
                    {
                        if (point.Y > height * 0.5)
                        {
                            atStart = false;
                        }
                        else
                        {
                            atStart = true;
                        }
                    }
                    else if (point.X > width * 0.5)
                    {
                        atStart = false;
                    }
                    else
                    {
                        atStart = true;
                    }
                    int firstIndex;
                    firstIndex = this.GetFirstItemIndex(targetGap);
                    int count;
                    count = this.GetStripItemCount(targetGap);
                    int insertIndex;
                    // Dropping into the first half of the strip inserts before its first item. The
                    // second half inserts after its last.
                    insertIndex = (atStart ? firstIndex : (firstIndex + count));
                    if (this.SelectedImageIndex < insertIndex)
                    {
                        this.PhotoItems.RemoveAt(this.SelectedImageIndex);
                        this.PhotoItems.Insert(insertIndex - 1, item);
                        this.SelectedImageIndex = insertIndex - 1;
                    }
                    else if (this.SelectedImageIndex > insertIndex)
                    {
                        this.PhotoItems.RemoveAt(this.SelectedImageIndex);
                        this.PhotoItems.Insert(insertIndex, item);
                        this.SelectedImageIndex = insertIndex;
                    }
                    // These counts change even when the insertion index equals the selected index.
                    // Example: counts [2,2] with items A,B | C,D, dropping C into the end of strip
                    // 0 leaves the list as it is and gives counts [3,1], so C moves across just by
                    // shifting the boundary.
                    this.ItemCounts[sourceStrip] = this.GetStripItemCount(sourceStrip) - 1;
                    this.ItemCounts[targetGap] = this.GetStripItemCount(targetGap) + 1;
                }
            }
            this.CurrentDragMode = OneBasedLevel.None;
        }
    }
}
