/*
 * Arranges image items into parallel groups and keeps them fitted to the canvas; the groups are
 * columns when IsHorizontal is set and rows otherwise. Elements holds every item, with each
 * group's items stored together in group order. GroupSizes holds the count for each group, so a
 * group's start index comes from the sizes before it, and the two lists have to change together.
 * Geometry helpers derive group size, spacing, margin and item length from the canvas size, the
 * group count and each image's aspect ratio, and GetItemRect turns these into the rectangle that
 * rendering, hit testing and dropping share. The placement routines move items between groups
 * using LastTicks and CreatedTicks as width and height, and the public commands chain them after
 * loading, shuffling, reorienting or restoring.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using Newtonsoft.Json.Linq;

namespace App.Layout {

    /// <summary>
    /// Derives from CanvasTool and uses its Elements, Items, ImageCache, ActiveElement and drawing
    /// helpers directly.
    /// </summary>
    internal class ThumbnailLayout : CanvasTool {

        /// <summary>
        /// When true, the groups sit side by side along the width and each group's items stack
        /// along the height; every geometry helper branches on it. The constructor overwrites this
        /// initial value with a different table entry.
        /// </summary>
        public bool IsHorizontal = ConstantTable.GetInt(10472) != 0;

        /// <summary>
        /// Decides where a group's items sit along the breadth in GetItemRect. Zero keeps them at
        /// the start, and other values are matched against separate table entries for each
        /// orientation.
        /// </summary>
        public ModeKind ItemAlignment = (ModeKind)ConstantTable.GetInt(10476);

        /// <summary>
        /// Item count of each group, in order. Elements is indexed through the running totals of
        /// these counts, so every insert, remove or move in Elements must adjust the matching
        /// entry. Otherwise GetGroupStart and GetGroupOfItem point at the wrong items.
        /// </summary>
        public List<int> GroupSizes = new List<int>();

        /// <summary>
        /// Reads the title from the string table, and the flip flag, orientation and alignment from
        /// constant-table entries. These assignments replace the field initializers, which read
        /// other entries.
        /// </summary>
        public ThumbnailLayout() : base() {

            Title = StringTable.GetString(10780);

            IsFlipped = ConstantTable.GetInt(10480) != 0;

            IsHorizontal = ConstantTable.GetInt(10484) != 0;

            ItemAlignment = (ModeKind)ConstantTable.GetInt(10488);

            GroupSizes = new List<int>();
        }

        /// <summary>
        /// Every element is a ThresholdSetting, and the casts throughout this class depend on it.
        /// </summary>
        public override LayoutItem CreateElement() {
            return new ThresholdSetting();
        }

        /// <summary>
        /// A Threshold above the table limit is taken as an explicit width-to-height ratio.
        /// Otherwise the ratio comes from the bitmap that LoadBitmap returns, so a 1600 by 900
        /// image gives about 1.78. UpdateLayout2 passes this ratio to the overlay.
        /// </summary>
        public double GetAspectRatio(ThresholdSetting setting) {

            if (setting.Threshold > ConstantTable.GetDouble(9376)) {
                return setting.Threshold;
            }

            BitmapImage tempbmp = LoadBitmap(setting.FileName, ConstantTable.GetInt(9384) != 0, ConstantTable.GetInt(9388));
            return tempbmp.Width / tempbmp.Height;

        }

        //the length along which the groups are laid out
        private double GetLength(double width, double height) {
            // For an 800 by 600 canvas this returns 800 when horizontal and 600 otherwise;
            // GetBreadth returns the other value.
            if (!IsHorizontal) {
                return height;
            }
            return width;
        }

        //the length along which the items of a group are laid out
        private double GetBreadth(double width, double height) {
            if (!IsHorizontal) {
                return width;
            }
            return height;
        }

        /// <summary>
        /// When the group count is at or below a table limit, the single group takes the whole
        /// length. Otherwise the gaps come off first: one spacing per group plus a table-set number
        /// of extra spacings, and a table-scaled margin per group. The remainder is split evenly,
        /// so adding a group narrows every group.
        /// </summary>
        private double GetGroupSize(double width, double height) {
            if (GroupSizes.Count <= ConstantTable.GetInt(9392)) {
                return GetLength(width, height);
            }
            double size = (GetLength(width, height) - (GroupSizes.Count + ConstantTable.GetInt(9396)) * GetItemSpacing(width, height) - GroupSizes.Count * ConstantTable.GetInt(9400) * GetGroupMargin(width, height)) / GroupSizes.Count;
            return size;
        }

        /// <summary>
        /// Reads the bitmap from ImageCache, so AddItem must have cached the file first. The ratio
        /// is the explicit Threshold when it is above the limit, and otherwise the bitmap's width
        /// over height. Horizontal groups divide by the ratio because their items stack down the
        /// height. Vertical groups multiply instead, so a group size of 200 and a ratio of 1.5 give
        /// a length of 300.
        /// </summary>
        private double GetItemLength(ThresholdSetting setting, double width, double height) {
            BitmapImage bmp = ImageCache[setting.FileName];
            double ratio = setting.Threshold > ConstantTable.GetDouble(9404) ? setting.Threshold : bmp.Width / bmp.Height;
            double groupSize = GetGroupSize(width, height);
            double length = IsHorizontal ? groupSize * (ConstantTable.GetDouble(9412) / ratio) : groupSize * ratio;
            return length;
        }

        /// <summary>
        /// Adds the sizes of the groups before groupIndex onto a table start value. It is linear in
        /// the group count and is called inside many loops.
        /// </summary>
        private int GetGroupStart(int groupIndex) {
            int start = ConstantTable.GetInt(9420);
            for (int i = ConstantTable.GetInt(9424); i < groupIndex; i += ConstantTable.GetInt(9428)) {
                start += GroupSizes[i];
            }
            return start;
        }

        private int GetGroupCount(int groupIndex) {
            return GroupSizes[groupIndex];
        }

        /// <summary>
        /// Scans the groups one by one and tests each group's index range. An index past every
        /// group yields the table default instead of a group.
        /// </summary>
        private int GetGroupOfItem(int itemIndex) {
            int groupIndex = ConstantTable.GetInt(9432);
            while (groupIndex < GroupSizes.Count) {
                int start = GetGroupStart(groupIndex);
                int count = GetGroupCount(groupIndex);
                if (itemIndex >= start && itemIndex < start + count) {
                    return groupIndex;
                }
                groupIndex += ConstantTable.GetInt(9436);
            }
            return ConstantTable.GetInt(9440);
        }

        /// <summary>
        /// Spacing scales with the share of the canvas each group gets. With a horizontal width of
        /// 800 and 4 groups the share is 200, and an OffsetX of 0.05 gives 10. When there are few
        /// groups, a table value is returned instead.
        /// </summary>
        public double GetItemSpacing(double width, double height) {
            if (GroupSizes.Count <= ConstantTable.GetInt(9444)) {
                return ConstantTable.GetDouble(9448);
            }
            double share;
            if (IsHorizontal) {
                share = width / GroupSizes.Count;
            } else {
                share = height / GroupSizes.Count;
            }
            double spacing = share * OffsetX;
            return spacing;
        }

        /// <summary>
        /// Uses the same per-group share as GetItemSpacing, scaled by Opacity. RenderLayer uses the
        /// result as the corner radius of the items.
        /// </summary>
        public double GetGroupSpacing(double width, double height) {
            if (GroupSizes.Count <= ConstantTable.GetInt(9464)) {
                return ConstantTable.GetDouble(9468);
            }
            double share;
            if (IsHorizontal) {
                share = width / GroupSizes.Count;
            } else {
                share = height / GroupSizes.Count;
            }
            return share * Opacity;
        }

        /// <summary>
        /// Takes the per-group share and scales it by OffsetY and a table factor. Items are drawn
        /// inset by this margin, and groups are separated by multiples of it.
        /// </summary>
        public double GetGroupMargin(double width, double height) {
            if (GroupSizes.Count <= ConstantTable.GetInt(9484)) {
                return ConstantTable.GetDouble(9488);
            }
            double share;
            if (IsHorizontal) {
                share = width / GroupSizes.Count;
            } else {
                share = height / GroupSizes.Count;
            }
            return share * OffsetY * ConstantTable.GetDouble(9504);
        }

        /// <summary>
        /// Computes an item's rectangle in canvas coordinates. Across the groups, the position is
        /// groupIndex full group sizes plus the spacings and margins before it. Along the breadth,
        /// the loop sums the whole group's extent into total and the extent of the items before
        /// index into before, using the same per-item terms as GetGroupLength. Alignment then
        /// places the block using the free space, breadth minus total.
        /// </summary>
        private Rect GetItemRect(int index, double width, double height) {
            double breadth = GetBreadth(width, height);
            double spacing = GetItemSpacing(width, height);
            double margin = GetGroupMargin(width, height);
            double groupSize = GetGroupSize(width, height);
            int groupIndex = GetGroupOfItem(index);
            int start = GetGroupStart(groupIndex);
            int count = GetGroupCount(groupIndex);
            double groupPosition = groupSize * groupIndex + (ConstantTable.GetInt(9520) + groupIndex) * spacing + (ConstantTable.GetInt(9524) * groupIndex + ConstantTable.GetInt(9528)) * margin;
            // Both sums start with one spacing, for the gap before the first item.
            double total = spacing;
            double before = spacing;
            for (int i = ConstantTable.GetInt(9532); i < count; i += ConstantTable.GetInt(9552)) {
                ThresholdSetting setting = (ThresholdSetting)Elements[start + i];
                total += spacing + GetItemLength(setting, width, height) + ConstantTable.GetDouble(9536) * margin;
                if (i + start < index) {
                    before += spacing + GetItemLength(setting, width, height) + ConstantTable.GetDouble(9544) * margin;
                }
            }
            before += margin;
            double position = ConstantTable.GetDouble(9556);
            // Each orientation checks ItemAlignment against its own table entries. The first two
            // branches shift by a table fraction of the free space, the end branches shift by all
            // of it, and zero uses before alone. If no branch matches, position keeps its table
            // default.
            if ((int)ItemAlignment == ConstantTable.GetInt(9564) && IsHorizontal) {
                position = (breadth - total) * ConstantTable.GetDouble(9568) + before;
            } else if ((int)ItemAlignment == ConstantTable.GetInt(9576) && !IsHorizontal) {
                position = (breadth - total) * ConstantTable.GetDouble(9580) + before;
            } else if (IsHorizontal && (int)ItemAlignment == ConstantTable.GetInt(9588)) {
                position = breadth - total + before;
            } else if (IsHorizontal && ItemAlignment == 0) {
                position = before;
            } else if (!IsHorizontal && (int)ItemAlignment == ConstantTable.GetInt(9592)) {
                position = breadth - total + before;
            } else if (!IsHorizontal && ItemAlignment == 0) {
                position = before;
            }
            // Along the breadth the rectangle spans this item's own length, while across the
            // groups it spans the full group size.
            double itemLength = GetItemLength((ThresholdSetting)Elements[index], width, height);
            if (IsHorizontal) {
                return new Rect(groupPosition, position, groupSize, itemLength);
            }
            return new Rect(position, groupPosition, itemLength, groupSize);
        }

        /// <summary>
        /// Returns the first item whose rectangle contains the point after being shrunk by the
        /// margin and then grown by table fractions of the spacing. Returns the table default when
        /// no item matches. Each test calls GetItemRect, which loops over a whole group, so the
        /// cost grows with the number of items times the group size.
        /// </summary>
        public int HitTestItem(Point point, double width, double height) {
            double spacing = GetItemSpacing(width, height);
            double margin = GetGroupMargin(width, height);
            for (int i = ConstantTable.GetInt(9596); i < Elements.Count; i += ConstantTable.GetInt(9616)) {
                Rect itemRect = GetItemRect(i, width, height);
                Rect innerRect = Logger.Inflate(itemRect, -margin, -margin);
                Rect hitRect = Logger.Inflate(innerRect, ConstantTable.GetDouble(9600) * spacing, ConstantTable.GetDouble(9608) * spacing);
                if (hitRect.Contains(point)) {
                    return i;
                }
            }
            return ConstantTable.GetInt(9620);
        }

        /// <summary>
        /// Returns the group whose band across the canvas contains the point. Each band is one
        /// spacing plus a table-scaled margin plus a group size wide, the same steps RenderLayer
        /// uses for its divider lines. The point must also lie inside the canvas on the other axis,
        /// between a table bound and the height or width.
        /// </summary>
        public int FindInsertIndex(Point point, double width, double height) {
            double spacing = GetItemSpacing(width, height);
            double margin = GetGroupMargin(width, height);
            double groupSize = GetGroupSize(width, height);
            double position = ConstantTable.GetDouble(9624) * spacing;
            int i = ConstantTable.GetInt(9632);
            while (i < GroupSizes.Count) {
                double start = position;
                double end = position + spacing + ConstantTable.GetDouble(9636) * margin + groupSize;
                position = end;
                if (IsHorizontal) {
                    if (point.Y > ConstantTable.GetDouble(9644)) {
                        if (point.Y <= height) {
                            if (point.X > start && point.X < end) {
                                return i;
                            }
                        }
                    }
                } else if (point.X > ConstantTable.GetDouble(9652) && point.X <= width) {
                    if (point.Y > start) {
                        if (point.Y < end) {
                            return i;
                        }
                    }
                }
                i += ConstantTable.GetInt(9660);
            }
            return ConstantTable.GetInt(9664);
        }

        /// <summary>
        /// Registers the file in Items and ImageCache once per name, then places the item using
        /// LastTicks and CreatedTicks as width and height. With no groups it opens one. Otherwise
        /// it gathers every group that has a count at or below a table limit, or room left for the
        /// item. The item is appended to a randomly chosen candidate, so repeated runs can give
        /// different layouts. When no group qualifies, a new group is opened at the end.
        /// </summary>
        private void AddItem(ThresholdSetting setting, BitmapImage bitmap) {
            if (!Items.Contains(setting.FileName)) {
                Items.Add(setting.FileName);
            }
            if (!ImageCache.ContainsKey(setting.FileName)) {
                ImageCache.Add(setting.FileName, bitmap);
            }
            if (GroupSizes.Count <= ConstantTable.GetInt(9668)) {
                GroupSizes.Add(ConstantTable.GetInt(9672));
                Elements.Add(setting);
                return;
            }
            double breadth = GetBreadth(LastTicks, CreatedTicks);
            double spacing = GetItemSpacing(LastTicks, CreatedTicks);
            double margin = GetGroupMargin(LastTicks, CreatedTicks);
            double itemLength = GetItemLength(setting, LastTicks, CreatedTicks);
            List<int> candidates = new List<int>();
            int groupIndex = ConstantTable.GetInt(9676);
            while (groupIndex < GroupSizes.Count) {
                int count = GetGroupCount(groupIndex);
                double groupLength = GetGroupLength(groupIndex, LastTicks, CreatedTicks);
                // The free room is the breadth minus the group's current length, compared with the
                // same footprint GetGroupLength adds per item.
                if (count <= ConstantTable.GetInt(9680) || breadth - groupLength > itemLength + ConstantTable.GetDouble(9684) * margin + spacing) {
                    candidates.Add(groupIndex);
                }
                groupIndex += ConstantTable.GetInt(9692);
            }
            if (candidates.Count > ConstantTable.GetInt(9696)) {
                int chosen = candidates[Logger.NextRandom(candidates.Count)];
                int chosenCount = GroupSizes[chosen];
                GroupSizes[chosen] = chosenCount + ConstantTable.GetInt(9700);
                // The size is raised before the start is computed. This does no harm because
                // GetGroupStart only sums the groups before chosen, and inserting at start plus
                // the old count appends to that group.
                Elements.Insert(GetGroupStart(chosen) + chosenCount, setting);
                return;
            }
            GroupSizes.Add(ConstantTable.GetInt(9704));
            Elements.Add(setting);
        }

        //moves the items that stick out of their group into other groups
        private void ReflowOverflow() {
            // Measures each group with the same terms as GetGroupLength. Past a table item index,
            // any item that pushes the running length beyond the breadth is collected and its
            // group's count lowered. The running length is not reset after a collection, so later
            // items are compared with a length that still includes the collected ones.
            double breadth = GetBreadth(LastTicks, CreatedTicks);
            double spacing = GetItemSpacing(LastTicks, CreatedTicks);
            double margin = GetGroupMargin(LastTicks, CreatedTicks);
            List<ThresholdSetting> overflow = new List<ThresholdSetting>();
            int start = ConstantTable.GetInt(9708);
            for (int groupIndex = ConstantTable.GetInt(9712); groupIndex < GroupSizes.Count; groupIndex += ConstantTable.GetInt(9740)) {
                int count = GroupSizes[groupIndex];
                double length = spacing;
                for (int i = ConstantTable.GetInt(9716); i < count; i += ConstantTable.GetInt(9736)) {
                    ThresholdSetting setting = (ThresholdSetting)Elements[i + start];
                    double itemLength = GetItemLength(setting, LastTicks, CreatedTicks);
                    length = length + itemLength + ConstantTable.GetDouble(9720) * margin + spacing;
                    if (i > ConstantTable.GetInt(9728) && length > breadth) {
                        overflow.Add(setting);
                        GroupSizes[groupIndex] = GroupSizes[groupIndex] - ConstantTable.GetInt(9732);
                    }
                }
                // Advances by the count read before this group's decrements. That count matches
                // Elements because collected items are only removed after the scan.
                start += count;
            }
            // Removal waits until every group has been scanned, so the start offsets above stay
            // valid. The collected items then go back through AddItem, which may open new groups.
            foreach (ThresholdSetting setting in overflow) {
                Elements.Remove(setting);
            }
            for (int i = ConstantTable.GetInt(9744); i < overflow.Count; i += ConstantTable.GetInt(9748)) {
                ThresholdSetting setting = overflow[i];
                AddItem(setting, ImageCache[setting.FileName]);
            }
        }

        /// <summary>
        /// Tries to dissolve each group, working from the last one down. RedistributeGroup can
        /// remove groups, so after each step the index is pulled back below the current count
        /// before the next call.
        /// </summary>
        private void RedistributeGroups() {
            if (GroupSizes.Count <= ConstantTable.GetInt(9752)) {
                return;
            }
            int groupIndex = GroupSizes.Count - ConstantTable.GetInt(9756);
            do {
                RedistributeGroup(groupIndex);
                groupIndex -= ConstantTable.GetInt(9760);
                while (groupIndex >= GroupSizes.Count && groupIndex >= ConstantTable.GetInt(9768)) {
                    groupIndex -= ConstantTable.GetInt(9764);
                }
            } while (groupIndex >= ConstantTable.GetInt(9772));
        }

        //spreads the items of a group over the other groups, keeps the old layout if no group was saved
        private void RedistributeGroup(int groupIndex) {
            if (groupIndex < ConstantTable.GetInt(9776) || groupIndex >= GroupSizes.Count) {
                return;
            }
            // Snapshots both lists first; the snapshot holds the same ThresholdSetting objects. It
            // then removes the group and feeds its items back through AddItem and ReflowOverflow.
            // The attempt is kept only if the group count ends lower than before. Otherwise the
            // snapshot is put back, because AddItem or the reflow opened at least as many groups
            // as were removed.
            int groupCountBefore = GroupSizes.Count;
            ArrayList savedElements = new ArrayList();
            foreach (LayoutItem item in Elements) {
                savedElements.Add(item);
            }
            List<int> savedSizes = new List<int>();
            foreach (int size in GroupSizes) {
                savedSizes.Add(size);
            }
            int start = GetGroupStart(groupIndex);
            int count = GetGroupCount(groupIndex);
            List<ThresholdSetting> moved = new List<ThresholdSetting>();
            for (int i = start; i < start + count; i += ConstantTable.GetInt(9780)) {
                ThresholdSetting setting = (ThresholdSetting)Elements[i];
                moved.Add(setting);
            }
            // The range removal relies on the group's items sitting together, starting at
            // GetGroupStart.
            Elements.RemoveRange(start, count);
            GroupSizes.RemoveAt(groupIndex);
            for (int i = ConstantTable.GetInt(9784); i < moved.Count; i += ConstantTable.GetInt(9788)) {
                ThresholdSetting setting = moved[i];
                AddItem(setting, ImageCache[setting.FileName]);
            }
            ReflowOverflow();
            if (GroupSizes.Count >= groupCountBefore) {
                Elements = savedElements;
                GroupSizes = savedSizes;
            }
        }

        /// <summary>
        /// Clears both lists, then re-adds every element in its current order through AddItem, so
        /// the groups are rebuilt for the current axis. Because AddItem chooses groups at random,
        /// the result can differ from the previous layout. Each file must still be in ImageCache.
        /// </summary>
        private void Rebuild() {
            ArrayList items = new ArrayList();
            foreach (LayoutItem item in Elements) {
                items.Add(item);
            }
            Elements.Clear();
            GroupSizes.Clear();
            int i = ConstantTable.GetInt(9792);
            while (i < items.Count) {
                ThresholdSetting setting = (ThresholdSetting)items[i];
                AddItem(setting, ImageCache[setting.FileName]);
                i += ConstantTable.GetInt(9796);
            }
        }

        /// <summary>
        /// Filters only the count list and leaves Elements alone. It then reflows, because the
        /// group count feeds GetGroupSize and the spacing, which changes every item's length.
        /// </summary>
        private void RemoveEmptyGroups() {
            List<int> sizes = new List<int>();
            int i = ConstantTable.GetInt(9800);
            while (i < GroupSizes.Count) {
                if (GroupSizes[i] > ConstantTable.GetInt(9804)) {
                    sizes.Add(GroupSizes[i]);
                }
                i += ConstantTable.GetInt(9808);
            }
            GroupSizes = sizes;
            ReflowOverflow();
        }

        /// <summary>
        /// Searches linearly for the smallest GetGroupLength, starting from a table sentinel
        /// length. Ties keep the earlier group, and the table default index is returned if no group
        /// is shorter than the sentinel.
        /// </summary>
        private int GetShortestGroup() {
            int shortest = ConstantTable.GetInt(9812);
            double shortestLength = ConstantTable.GetDouble(9816);
            for (int i = ConstantTable.GetInt(9824); i < GroupSizes.Count; i += ConstantTable.GetInt(9828)) {
                double length = GetGroupLength(i, LastTicks, CreatedTicks);
                if (length < shortestLength) {
                    shortest = i;
                    shortestLength = length;
                }
            }
            return shortest;
        }

        /// <summary>
        /// Works like GetShortestGroup but looks for the largest length; ties keep the earlier
        /// group.
        /// </summary>
        private int GetLongestGroup() {
            int longest = ConstantTable.GetInt(9832);
            double longestLength = ConstantTable.GetDouble(9836);
            int i = ConstantTable.GetInt(9844);
            while (i < GroupSizes.Count) {
                double length = GetGroupLength(i, LastTicks, CreatedTicks);
                if (length > longestLength) {
                    longest = i;
                    longestLength = length;
                }
                i += ConstantTable.GetInt(9848);
            }
            return longest;
        }

        /// <summary>
        /// A group's length is one leading spacing plus, for each item, its length, a table-scaled
        /// margin and one spacing. With a zero margin and a spacing of 10, an item of length 100
        /// adds 110. A group at or below a table count gets a table default instead. GetGroupStart
        /// is re-run for every item.
        /// </summary>
        private double GetGroupLength(int groupIndex, double width, double height) {
            double spacing = GetItemSpacing(width, height);
            double margin = GetGroupMargin(width, height);
            int count = GetGroupCount(groupIndex);
            double length = ConstantTable.GetDouble(9852);
            if (count > ConstantTable.GetInt(9860)) {
                length = spacing;
                for (int i = ConstantTable.GetInt(9864); i < count; i += ConstantTable.GetInt(9876)) {
                    ThresholdSetting setting = (ThresholdSetting)Elements[i + GetGroupStart(groupIndex)];
                    double itemLength = GetItemLength(setting, width, height);
                    length = length + itemLength + ConstantTable.GetDouble(9868) * margin + spacing;
                }
            }
            return length;
        }

        //moves the last item of the longest group to the shortest group if it fits there
        private bool TryMoveItem() {
            // Acts only when the longest group overflows the breadth and the moved item would
            // still fit in the shortest group. It returns a table flag that tells SettleItems
            // whether a move happened.
            if (Elements.Count > ConstantTable.GetInt(9880)) {
                if (GroupSizes.Count > ConstantTable.GetInt(9884)) {
                    double spacing = GetItemSpacing(LastTicks, CreatedTicks);
                    double margin = GetGroupMargin(LastTicks, CreatedTicks);
                    int shortest = GetShortestGroup();
                    double shortestLength = GetGroupLength(shortest, LastTicks, CreatedTicks);
                    int shortestCount = GetGroupCount(shortest);
                    int longest = GetLongestGroup();
                    double longestLength = GetGroupLength(longest, LastTicks, CreatedTicks);
                    int longestCount = GetGroupCount(longest);
                    if (shortest != longest) {
                        if (longestLength > GetBreadth(LastTicks, CreatedTicks)) {
                            int lastIndex = GetGroupStart(longest) + GetGroupCount(longest) - ConstantTable.GetInt(9888);
                            ThresholdSetting setting = (ThresholdSetting)Elements[lastIndex];
                            double itemLength = GetItemLength(setting, LastTicks, CreatedTicks);
                            if (itemLength + spacing + ConstantTable.GetDouble(9892) * margin + shortestLength <= GetBreadth(LastTicks, CreatedTicks)) {
                                // The longest group's size is lowered before
                                // GetGroupStart(shortest) runs. So when the longest group comes
                                // first, the insert position already accounts for the removed
                                // item.
                                Elements.RemoveAt(lastIndex);
                                GroupSizes[longest] = longestCount - ConstantTable.GetInt(9900);
                                Elements.Insert(GetGroupStart(shortest) + GetGroupCount(shortest), setting);
                                GroupSizes[shortest] = shortestCount + ConstantTable.GetInt(9904);
                                return ConstantTable.GetInt(9908) != 0;
                            }
                        }
                    }
                }
            }
            return ConstantTable.GetInt(9912) != 0;
        }

        /// <summary>
        /// Writes the orientation, the alignment as an int and the group size list under
        /// string-table keys, which ReadProperties reads back. Dictionary.Add throws if
        /// destinationObject already holds one of these keys.
        /// </summary>
        public override Dictionary<object, object> Serialize(Dictionary<object, object> destinationObject, bool bExtended) {

            Dictionary<object, object> myDataValuePairs = base.Serialize(destinationObject, bExtended);

            destinationObject.Add(StringTable.GetString(24884), IsHorizontal);

            destinationObject.Add(StringTable.GetString(24901), (int)ItemAlignment);

            destinationObject.Add(StringTable.GetString(24916), GroupSizes);

            return destinationObject;
        }

        /// <summary>
        /// Restores the three values written by Serialize. The alignment is unboxed as long because
        /// Json.NET returns parsed integers as long; a boxed int there would make the cast throw.
        /// The group sizes are expected as a JArray of JValue, and the list is cleared even when
        /// that key is missing.
        /// </summary>
        public override void ReadProperties(Dictionary<object, object> sourceObject) {
            base.ReadProperties(sourceObject);

            if (((IDictionary)sourceObject).Contains(StringTable.GetString(24884))) {
                IsHorizontal = (bool)((IDictionary)sourceObject)[StringTable.GetString(24884)];
            }

            if (((IDictionary)sourceObject).Contains(StringTable.GetString(24901))) {
                ItemAlignment = (ModeKind)(int)(long)((IDictionary)sourceObject)[StringTable.GetString(24901)];
            }

            GroupSizes.Clear();
            if (((IDictionary)sourceObject).Contains(StringTable.GetString(24916)) && sourceObject[StringTable.GetString(24916)] != null) {
                foreach (JValue item in (JArray)sourceObject[StringTable.GetString(24916)]) {
                    this.GroupSizes.Add(item.ToObject<int>());
                }
            }
        }

        /// <summary>
        /// Adds each file through AddItem in list order, so group placement uses the same random
        /// choice as AddItem. Each name needs an entry in dicBitmaps, or the dictionary lookup
        /// throws.
        /// </summary>
        public override void LoadItems(ArrayList fileNamesList, Dictionary<string, BitmapImage> dicBitmaps) {
            ResetPan();
            if (fileNamesList == null || fileNamesList.Count == 0) {
                return;
            }
            foreach (string fileName in fileNamesList) {
                AddItem(new ThresholdSetting(fileName), dicBitmaps[fileName]);
            }
        }

        /// <summary>
        /// Removes the items at the given Items indices, and returns without change on empty or
        /// out-of-range input. After sorting, the first and last entries are the smallest and
        /// largest index, so checking those two covers the whole range.
        /// </summary>
        public override void ApplyItems(ArrayList indices) {
            if (indices == null || indices.Count == 0 || Items == null || Items.Count <= ConstantTable.GetInt(9916)) {
                return;
            }
            indices.Sort();
            if ((int)indices[ConstantTable.GetInt(9920)] >= Items.Count) {
                return;
            }
            if ((int)indices[indices.Count - ConstantTable.GetInt(9924)] >= Items.Count) {
                return;
            }
            ResetPan();
            ArrayList removedNames = new ArrayList();
            foreach (int index in indices) {
                removedNames.Add(Items[index]);
            }
            ArrayList removedPositions = new ArrayList();
            int position = ConstantTable.GetInt(9928);
            while (position < Elements.Count) {
                LayoutItem item = (LayoutItem)Elements[position];
                if (removedNames.Contains(item.FileName)) {
                    removedPositions.Add(position);
                }
                position += ConstantTable.GetInt(9932);
            }
            // Group counts are lowered on a copy because GetGroupOfItem reads the live GroupSizes.
            // It must see the sizes that still match the unchanged Elements.
            List<int> sizes = new List<int>(GroupSizes);
            int i = ConstantTable.GetInt(9936);
            while (i < removedPositions.Count) {
                int itemIndex = (int)removedPositions[i];
                int groupIndex = GetGroupOfItem(itemIndex);
                int size = sizes[groupIndex];
                sizes[groupIndex] = size - ConstantTable.GetInt(9940);
                i += ConstantTable.GetInt(9944);
            }
            GroupSizes = sizes;
            // The inner loop removes every element whose file is in removedNames, so the first
            // name already clears all of them. Groups can be left empty here, since
            // RemoveEmptyGroups is not called.
            foreach (string name in removedNames) {
                ThresholdSetting found = null;
                do {
                    found = null;
                    foreach (ThresholdSetting setting in Elements) {
                        if (removedNames.Contains(setting.FileName)) {
                            found = setting;
                            break;
                        }
                    }
                    if (found != null) {
                        Elements.Remove(found);
                    }
                } while (found != null);
                Items.Remove(name);
                ImageCache.Remove(name);
            }
        }

        /// <summary>
        /// Swaps LastTicks and CreatedTicks only when their order disagrees with the mode. With
        /// mode 0, a CreatedTicks of 800 and a LastTicks of 600 are swapped so LastTicks becomes
        /// 800; the reverse order is left alone. The placement code reads these values as width and
        /// height, so after a swap it drops empty groups, reflows and tries to dissolve groups.
        /// </summary>
        public override void ApplySelectionMode(int mode) {
            ResetPan();
            if (mode == 0 && CreatedTicks > LastTicks || mode == ConstantTable.GetInt(9948) && CreatedTicks < LastTicks) {
                long swap = CreatedTicks;
                CreatedTicks = LastTicks;
                LastTicks = swap;
                RemoveEmptyGroups();
                ReflowOverflow();
                RedistributeGroups();
            }
        }

        /// <summary>
        /// Runs the same cleanup chain after the base restore, so the restored group sizes are
        /// checked against the current geometry.
        /// </summary>
        public override void RestoreState(ExportPreset preset) {
            base.RestoreState(preset);
            RemoveEmptyGroups();
            ReflowOverflow();
            RedistributeGroups();
        }

        /// <summary>
        /// Acts only when the requested orientation differs from the current one. It then rebuilds
        /// every group, because lengths and breadths swap with the axis.
        /// </summary>
        public void SetOrientation(int orientation) {
            ResetPan();
            if (orientation == 0 && IsHorizontal || orientation == ConstantTable.GetInt(9952) && !IsHorizontal) {
                IsHorizontal = orientation != ConstantTable.GetInt(9956);
                Rebuild();
            }
        }

        /// <summary>
        /// Appends one group with a table-set count. It then calls TryMoveItem until a call reports
        /// no move, each call shifting one item from the longest group to the shortest.
        /// </summary>
        public void SettleItems() {
            GroupSizes.Add(ConstantTable.GetInt(9960));
            bool moved = ConstantTable.GetInt(9964) != 0;
            do {
                moved = TryMoveItem();
            } while (moved);
        }

        /// <summary>
        /// Needs more groups than a table limit. It first tries RedistributeGroup on the shortest
        /// group. If that restored its snapshot and left the count unchanged, the shortest group is
        /// removed outright. Its items are then handed one at a time to whichever group is shortest
        /// at that moment and appended at its end, without checking fit.
        /// </summary>
        public void PackGroups() {
            if (GroupSizes.Count <= ConstantTable.GetInt(9968)) {
                return;
            }
            ResetPan();
            int groupCountBefore = GroupSizes.Count;
            RedistributeGroup(GetShortestGroup());
            int groupCountAfter = GroupSizes.Count;
            if (groupCountAfter == groupCountBefore) {
                int shortest = GetShortestGroup();
                List<ThresholdSetting> moved = new List<ThresholdSetting>();
                if (GroupSizes[shortest] > ConstantTable.GetInt(9972)) {
                    int start = GetGroupStart(shortest);
                    int count = GetGroupCount(shortest);
                    for (int i = start; i < start + count; i += ConstantTable.GetInt(9976)) {
                        moved.Add((ThresholdSetting)Elements[i]);
                    }
                    Elements.RemoveRange(start, count);
                }
                // The group entry is dropped even when it held no items.
                GroupSizes.RemoveAt(shortest);
                int j = ConstantTable.GetInt(9980);
                while (j < moved.Count) {
                    ThresholdSetting setting = moved[j];
                    int target = GetShortestGroup();
                    int targetCount = GetGroupCount(target);
                    Elements.Insert(GetGroupStart(target) + targetCount, setting);
                    GroupSizes[target] = targetCount + ConstantTable.GetInt(9984);
                    j += ConstantTable.GetInt(9988);
                }
            }
        }

        /// <summary>
        /// Shuffles the elements with Logger.Shuffle, rebuilds the groups from that order through
        /// AddItem, then tries to dissolve groups. The result is a new random arrangement.
        /// </summary>
        public override void ClearSelection() {
            ResetPan();
            List<ThresholdSetting> settings = new List<ThresholdSetting>();
            foreach (ThresholdSetting setting in Elements) {
                settings.Add(setting);
            }
            List<ThresholdSetting> shuffled = Logger.Shuffle<ThresholdSetting>(settings);
            Elements.Clear();
            GroupSizes.Clear();
            int i = ConstantTable.GetInt(9992);
            while (i < shuffled.Count) {
                ThresholdSetting setting = shuffled[i];
                AddItem(setting, ImageCache[setting.FileName]);
                i += ConstantTable.GetInt(9996);
            }
            RedistributeGroups();
        }

        /// <summary>
        /// When an element is active, passes its file's index in Items to ApplyItems. That removes
        /// every element using the file, along with the file's Items and ImageCache entries.
        /// </summary>
        public override void Refresh() {
            if (ActiveElement >= ConstantTable.GetInt(10000)) {
                int itemIndex = Items.IndexOf(((ThresholdSetting)Elements[ActiveElement]).FileName);
                if (itemIndex >= ConstantTable.GetInt(10004)) {
                    ArrayList indices = new ArrayList();
                    indices.Add(itemIndex);
                    ApplyItems(indices);
                    SetPanX();
                }
            }
        }

        /// <summary>
        /// Draws all items into one container, so an optional drop shadow applies to the whole
        /// layer. In preview only, it then adds the drag copy and the group divider lines on top.
        /// Each item is placed with GetItemRect, so drawing matches hit testing and dropping.
        /// </summary>
        public override void RenderLayer(ContainerVisual target, double width, double height, double offsetLeft, double offsetTop, bool exporting, BackgroundWorker worker, double progressStart, double progressRange) {
            if (Elements.Count <= ConstantTable.GetInt(10008)) {
                return;
            }
            ContainerVisual layer = new ContainerVisual();
            if (IsFlipped) {
                DropShadowEffect shadow = new DropShadowEffect();
                // Blur and offsets scale with the width over a table reference width, so the
                // shadow grows with the output size. Direction comes from the angle of the offset
                // vector and depth from its length; offsets of 3 and 4 give a depth of 5.
                shadow.BlurRadius = Margin * ConstantTable.GetDouble(10020) * (width / ConstantTable.GetDouble(10028));
                shadow.Opacity = ConstantTable.GetDouble(10036);
                double shadowX = Left * (width / ConstantTable.GetDouble(10044)) * ConstantTable.GetDouble(10052);
                double shadowY = MinWidth * (width / ConstantTable.GetDouble(10060)) * ConstantTable.GetDouble(10068);
                shadow.Direction = Math.Atan2(shadowY, shadowX) * ConstantTable.GetDouble(10076);
                shadow.ShadowDepth = Math.Sqrt(shadowX * shadowX + shadowY * shadowY);
                // Export and preview use different table-set rendering biases.
                if (exporting) {
                    shadow.RenderingBias = (RenderingBias)ConstantTable.GetInt(10084);
                } else {
                    shadow.RenderingBias = (RenderingBias)ConstantTable.GetInt(10088);
                }
                layer.Effect = shadow;
            }
            // The group spacing serves as the corner radius for both backgrounds and highlights.
            double radius = GetGroupSpacing(width, height);
            double spacing = GetItemSpacing(width, height);
            double margin = GetGroupMargin(width, height);
            double groupSize = GetGroupSize(width, height);
            double opacity = ConstantTable.GetDouble(10092);
            Rect activeRect = default(Rect);
            int progress = ConstantTable.GetInt(10100);
            int i = ConstantTable.GetInt(10104);
            while (i < Elements.Count) {
                ThresholdSetting setting = (ThresholdSetting)Elements[i];
                // Progress is reported only while exporting with a worker and more items than a
                // table limit. With progressStart 20, progressRange 50 and 5 of 10 items counted,
                // it reports 45.
                if (worker != null && exporting && Elements.Count > ConstantTable.GetInt(10108)) {
                    worker.ReportProgress((int)(progressStart + progressRange * ((double)progress / (double)Elements.Count)));
                    progress += ConstantTable.GetInt(10112);
                }
                Rect itemRect = GetItemRect(i, width, height);
                Rect innerRect = Logger.Inflate(itemRect, -margin, -margin);
                // The background fills the whole itemRect in BorderColor with a table-set alpha,
                // so a margin-wide frame shows around the picture.
                if (margin > ConstantTable.GetDouble(10116)) {
                    DrawingVisual background = new DrawingVisual();
                    using (DrawingContext context = background.RenderOpen()) {
                        context.DrawRoundedRectangle(new SolidColorBrush(Color.FromArgb((byte)(ConstantTable.GetDouble(10124) * opacity), BorderColor.R, BorderColor.G, BorderColor.B)), null, itemRect, radius, radius);
                    }
                    layer.Children.Add(background);
                }
                // The picture fills innerRect with corner radius minus margin. The background above
                // is drawn on the larger itemRect.
                DrawImage(layer, setting.FileName, exporting, ConstantTable.GetInt(10132) != 0, innerRect, setting.Callback, opacity, radius - margin);
                // Only the preview marks the active item, and its rectangle is kept for the drag
                // copy below.
                if (!exporting && ActiveElement == i) {
                    activeRect = itemRect;
                    DrawingVisual highlight = new DrawingVisual();
                    using (DrawingContext context = highlight.RenderOpen()) {
                        context.DrawRoundedRectangle(null, new Pen(Brushes.White, ConstantTable.GetDouble(10136)), innerRect, radius, radius);
                        context.DrawRoundedRectangle(null, new Pen(Brushes.Black, ConstantTable.GetDouble(10144)), innerRect, radius, radius);
                    }
                    layer.Children.Add(highlight);
                }
                i += ConstantTable.GetInt(10152);
            }
            target.Children.Add(layer);
            if (ActiveElement >= ConstantTable.GetInt(10156) && !exporting) {
                ThresholdSetting active = (ThresholdSetting)Elements[ActiveElement];
                // While IsSelecting is set and the cursor state is not one of two table values, a
                // copy of the active item is drawn offset by DragEnd minus DragStart. Full-length
                // divider lines are then drawn between groups, at the same steps FindInsertIndex
                // uses for its drop bands.
                if (IsSelecting && (int)Cursor != ConstantTable.GetInt(10160) && (int)Cursor != ConstantTable.GetInt(10164)) {
                    Rect dragRect = new Rect(activeRect.X + (DragEnd.X - DragStart.X), activeRect.Y + (DragEnd.Y - DragStart.Y), activeRect.Width, activeRect.Height);
                    DrawImage(target, active.FileName, exporting, ConstantTable.GetInt(10168) != 0, dragRect, active.Callback, ConstantTable.GetDouble(10172));
                    double linePosition = ConstantTable.GetDouble(10180) * spacing;
                    int line = ConstantTable.GetInt(10188);
                    while (line < GroupSizes.Count - ConstantTable.GetInt(10236)) {
                        linePosition = linePosition + spacing + ConstantTable.GetDouble(10192) * margin + groupSize;
                        Point from;
                        Point to;
                        if (IsHorizontal) {
                            from = new Point(linePosition, ConstantTable.GetDouble(10200));
                            to = new Point(linePosition, height);
                        } else {
                            from = new Point(ConstantTable.GetDouble(10208), linePosition);
                            to = new Point(width, linePosition);
                        }
                        DrawingVisual guide = new DrawingVisual();
                        using (DrawingContext context = guide.RenderOpen()) {
                            Pen outerPen = new Pen(Brushes.White, ConstantTable.GetDouble(10216));
                            Pen innerPen = new Pen(Brushes.Gray, ConstantTable.GetDouble(10224));
                            context.DrawLine(outerPen, from, to);
                            context.DrawLine(innerPen, from, to);
                        }
                        target.Children.Add(guide);
                        line += ConstantTable.GetInt(10232);
                    }
                }
            }
            // The preview also draws short marker segments between groups at the same positions,
            // with endpoints fixed by table values.
            if (!exporting) {
                double linePosition = ConstantTable.GetDouble(10240) * spacing;
                int line = ConstantTable.GetInt(10248);
                while (line < GroupSizes.Count - ConstantTable.GetInt(10312)) {
                    linePosition = linePosition + spacing + ConstantTable.GetDouble(10252) * margin + groupSize;
                    Point from;
                    Point to;
                    if (IsHorizontal) {
                        from = new Point(linePosition, ConstantTable.GetDouble(10260));
                        to = new Point(linePosition, ConstantTable.GetDouble(10268));
                    } else {
                        from = new Point(ConstantTable.GetDouble(10276), linePosition);
                        to = new Point(ConstantTable.GetDouble(10284), linePosition);
                    }
                    DrawingVisual marker = new DrawingVisual();
                    using (DrawingContext context = marker.RenderOpen()) {
                        Pen outerPen = new Pen(Brushes.White, ConstantTable.GetDouble(10292));
                        Pen innerPen = new Pen(Brushes.Gray, ConstantTable.GetDouble(10300));
                        context.DrawLine(outerPen, from, to);
                        context.DrawLine(innerPen, from, to);
                    }
                    target.Children.Add(marker);
                    line += ConstantTable.GetInt(10308);
                }
            }
        }

        /// <summary>
        /// Opens a CellOverlay for the active element with its bitmap, its aspect ratio from
        /// GetAspectRatio and its callback.
        /// </summary>
        public override void UpdateLayout2() {
            if (ActiveElement >= ConstantTable.GetInt(10316)) {
                ThresholdSetting setting = (ThresholdSetting)Elements[ActiveElement];
                CellOverlay overlay = new CellOverlay();
                overlay.Owner = ActiveTool;
                overlay.Open(LoadBitmap(setting.FileName, ConstantTable.GetInt(10320) != 0, ConstantTable.GetInt(10324)), GetAspectRatio(setting), setting.Callback, ConstantTable.GetInt(10328) != 0, (LevelCode)ConstantTable.GetInt(10332), null);
            }
        }

        /// <summary>
        /// Stores the threshold and callback on the active element. A threshold above the table
        /// limit then replaces the bitmap ratio in GetItemLength and GetAspectRatio. Nothing is
        /// laid out again here.
        /// </summary>
        public override void SetCallback(double threshold, CallbackHandler callback) {
            if (ActiveElement >= ConstantTable.GetInt(10336)) {
                ThresholdSetting setting = (ThresholdSetting)Elements[ActiveElement];
                setting.Threshold = threshold;
                setting.Callback = callback;
            }
        }

        /// <summary>
        /// Sets the active element's Threshold back to a table default and drops its callback.
        /// </summary>
        public override void ClearCallback() {
            if (ActiveElement >= ConstantTable.GetInt(10340)) {
                ThresholdSetting setting = (ThresholdSetting)Elements[ActiveElement];
                setting.Threshold = ConstantTable.GetDouble(10344);
                setting.Callback = null;
            }
        }

        /// <summary>
        /// A press that misses every item calls SetPanX. On a matching click count, pressing the
        /// already active item with either of two table keys held also calls SetPanX. Otherwise the
        /// item becomes active, SetPanY runs and the host shows the move cursor. Other click counts
        /// change only Cursor.
        /// </summary>
        public override void OnMouseDown(PreviewHost host, Point point, double width, double height, MouseButtonEventArgs e) {
            Cursor = (StepCode)ConstantTable.GetInt(10352);
            int hitIndex = HitTestItem(point, width, height);
            if (hitIndex < ConstantTable.GetInt(10356)) {
                SetPanX();
                return;
            }
            if (e.ClickCount == ConstantTable.GetInt(10360)) {
                if (ActiveElement == hitIndex) {
                    if (Keyboard.IsKeyDown((Key)ConstantTable.GetInt(10364)) || Keyboard.IsKeyDown((Key)ConstantTable.GetInt(10368))) {
                        SetPanX();
                        return;
                    }
                }
                SetPanY();
                ActiveElement = hitIndex;
                host.Cursor = Cursors.SizeAll;
                return;
            }
        }

        /// <summary>
        /// Sets IsSelecting to a table flag on every move; RenderLayer draws the drag copy only
        /// while it is set.
        /// </summary>
        public override void OnMouseMove(PreviewHost host, Point point, double width, double height) {
            IsSelecting = ConstantTable.GetInt(10376) != 0;
        }

        /// <summary>
        /// Ends a drag of the active item. The source group, the hit item and the drop band are all
        /// read before Elements changes.
        /// </summary>
        public override void OnMouseUp(PreviewHost host, Point point, double width, double height, MouseButtonEventArgs e) {
            IsSelecting = ConstantTable.GetInt(10384) != 0;
            if (ActiveElement >= ConstantTable.GetInt(10388)) {
                host.Cursor = Cursors.Arrow;
                int sourceGroup = GetGroupOfItem(ActiveElement);
                int hitIndex = HitTestItem(point, width, height);
                int insertGroup = FindInsertIndex(point, width, height);
                ThresholdSetting setting = (ThresholdSetting)Elements[ActiveElement];
                if (hitIndex >= ConstantTable.GetInt(10392)) {
                    if (ActiveElement != hitIndex) {
                        int targetGroup = GetGroupOfItem(hitIndex);
                        // When the item moves forward, removing it first shifts the later indices
                        // down. So the insert index and the new ActiveElement are lowered by a
                        // table offset, while a backward move needs no shift.
                        if (ActiveElement < hitIndex) {
                            Elements.RemoveAt(ActiveElement);
                            Elements.Insert(hitIndex - ConstantTable.GetInt(10396), setting);
                            ActiveElement = hitIndex - ConstantTable.GetInt(10400);
                        } else if (ActiveElement > hitIndex) {
                            Elements.RemoveAt(ActiveElement);
                            Elements.Insert(hitIndex, setting);
                            ActiveElement = hitIndex;
                        }
                        // One item leaves the source group and joins the target, so both counts
                        // move by a table step.
                        GroupSizes[sourceGroup] = GetGroupCount(sourceGroup) - ConstantTable.GetInt(10404);
                        GroupSizes[targetGroup] = GetGroupCount(targetGroup) + ConstantTable.GetInt(10408);
                    }
                } else if (insertGroup >= ConstantTable.GetInt(10412)) {
                    // When the drop misses every item but lands in a group band, the item goes to
                    // the start or end of that group. Which end depends on where the pointer lies
                    // against a table fraction of the height, or of the width for vertical groups.
                    bool atStart = ConstantTable.GetInt(10416) != 0;
                    if (IsHorizontal) {
                        if (point.Y > height * ConstantTable.GetDouble(10420)) {
                            atStart = ConstantTable.GetInt(10428) != 0;
                        } else {
                            atStart = ConstantTable.GetInt(10432) != 0;
                        }
                    } else if (point.X > width * ConstantTable.GetDouble(10436)) {
                        atStart = ConstantTable.GetInt(10444) != 0;
                    } else {
                        atStart = ConstantTable.GetInt(10448) != 0;
                    }
                    int start = GetGroupStart(insertGroup);
                    int count = GetGroupCount(insertGroup);
                    // The target index is computed before removal, so the same forward shift as
                    // above applies.
                    int target = atStart ? start : start + count;
                    if (ActiveElement < target) {
                        Elements.RemoveAt(ActiveElement);
                        Elements.Insert(target - ConstantTable.GetInt(10452), setting);
                        ActiveElement = target - ConstantTable.GetInt(10456);
                    } else if (ActiveElement > target) {
                        Elements.RemoveAt(ActiveElement);
                        Elements.Insert(target, setting);
                        ActiveElement = target;
                    }
                    GroupSizes[sourceGroup] = GetGroupCount(sourceGroup) - ConstantTable.GetInt(10460);
                    GroupSizes[insertGroup] = GetGroupCount(insertGroup) + ConstantTable.GetInt(10464);
                }
            }
            // Resets the cursor state whether or not anything moved.
            Cursor = (StepCode)ConstantTable.GetInt(10468);
        }
    }
}
