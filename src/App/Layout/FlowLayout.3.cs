/*
 * Part of FlowLayout, which manages a grid of RectItem cells in Elements along with the Items name
 * list and ImageCache. Arrange gathers the cells lying against the left edge of a given cell,
 * widening the vertical span until the gathered heights cover it, and stores both sides in shared
 * fields. LoadItems puts new file names into the selected cell or into new cells, then registers
 * names and bitmaps and may call Layout. ApplyItems removes photos by index and empties the cells
 * that show them. Loop starts, steps and tolerances are read from ConstantTable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;

namespace App.Layout
{
    internal partial class FlowLayout : CanvasTool {

        // Collects the cells that touch the vertical edge at the item's left side
        public void Arrange(RectItem item) {
            double splitX = item.bounds.X;
            double bottom = item.bounds.Y + item.bounds.Height;
            double top = item.bounds.Y;
            ArrayList leftItems = new ArrayList();
            ArrayList rightItems = new ArrayList();
            // Holds the Elements indices already assigned to a side, so later passes over a
            // widened span never add the same cell twice.
            HashSet<int> taken = new HashSet<int>();

            bool searching = ConstantTable.GetInt(21044) != 0;
            while (searching) {
                for (int n = ConstantTable.GetInt(21048); n < Elements.Count; n += ConstantTable.GetInt(21084)) {
                    if (taken.Contains(n)) {
                        continue;
                    }

                    RectItem other = (RectItem)Elements[n];
                    double otherTop = other.bounds.Y;
                    double otherBottom = other.bounds.Y + other.bounds.Height;

                    // Skip cells that do not overlap the current vertical span
                    if (otherTop - bottom >= ConstantTable.GetDouble(21052) || top - otherBottom >= ConstantTable.GetDouble(21060)) {
                        continue;
                    }

                    // With splitX 100, a cell at X 40 with Width 60 has its right edge at 100 and
                    // goes to leftItems. If it spans Y 0 to 80 while the item spans 0 to 50,
                    // bottom grows to 80, and the next pass also takes cells overlapping 50 to 80.
                    if (Math.Abs(other.bounds.X - splitX) < ConstantTable.GetDouble(21068)) {
                        rightItems.Add(other);
                        taken.Add(n);
                    }
                    else if (Math.Abs(other.bounds.X + other.bounds.Width - splitX) < ConstantTable.GetDouble(21076)) {
                        leftItems.Add(other);
                        taken.Add(n);
                    }
                }

                // Each pass rebuilds both sums from the full lists, so cells found in earlier
                // passes are counted again along with new ones.
                double leftHeight = ConstantTable.GetDouble(21088);
                double rightHeight = ConstantTable.GetDouble(21096);

                foreach (RectItem left in leftItems) {
                    leftHeight += left.bounds.Height;
                    if (top > left.bounds.Y) {
                        top = left.bounds.Y;
                    }
                    if (bottom < left.bounds.Y + left.bounds.Height) {
                        bottom = left.bounds.Y + left.bounds.Height;
                    }
                }

                foreach (RectItem right in rightItems) {
                    rightHeight += right.bounds.Height;
                    if (top > right.bounds.Y) {
                        top = right.bounds.Y;
                    }
                    if (bottom < right.bounds.Y + right.bounds.Height) {
                        bottom = right.bounds.Y + right.bounds.Height;
                    }
                }

                // Keep searching while either side does not cover the whole span
                if (bottom - top - leftHeight > ConstantTable.GetDouble(21104)) {
                    searching = ConstantTable.GetInt(21120) != 0;
                }
                else {
                    // Reached only when the left side covers the span within tolerance; the loop
                    // then keeps going only while the right side still falls short.
                    searching = bottom - top - rightHeight > ConstantTable.GetDouble(21112);
                }
            }

            // Left-side cells go to bottomItems and right-side cells go to cachedPages; these
            // fields are replaced on each call, not appended to.
            bottomItems = leftItems;
            cachedPages = rightItems;
            overflowItems = new ArrayList();
            foreach (RectItem element in Elements) {
                // overflowItems receives boxed X coordinates, not the cells, for each element
                // whose X exceeds the table threshold.
                if (element.bounds.X > ConstantTable.GetDouble(21124)) {
                    overflowItems.Add(element.bounds.X);
                }
            }
        }

        public override void LoadItems(ArrayList fileNames, Dictionary<string, BitmapImage> bitmapImageCache) {
            ResetPan();

            // ResetPan has already run, so the pan is reset even when there is nothing to load.
            if (fileNames == null || fileNames.Count == 0) {
                return;
            }

            bool relayout = ConstantTable.GetInt(21132) != 0;
            // Decided from the element count before this call adds any cells.
            if (Elements.Count <= ConstantTable.GetInt(21136)) {
                relayout = ConstantTable.GetInt(21140) != 0;
            }

            foreach (string fileName in fileNames) {
                LayoutItem selected = GetSelectedItem();
                if (selected != null) {
                    selected.FileName = fileName;
                    selected.Image = null;
                }
                else {
                    // With no selection, a new cell's bounds come from ComputeItemBounds on the
                    // largest item's index, or from fixed table values when that index falls below
                    // the table bound.
                    int index = FindLargestItemIndex();
                    Rect bounds;
                    if (index < ConstantTable.GetInt(21144)) {
                        bounds = new Rect(ConstantTable.GetDouble(21148), ConstantTable.GetDouble(21156), ConstantTable.GetDouble(21164), ConstantTable.GetDouble(21172));
                    }
                    else {
                        bounds = ComputeItemBounds(index, ConstantTable.GetInt(21180) != 0, ConstantTable.GetInt(21184) != 0);
                    }
                    RectItem rectItem = new RectItem(fileName, bounds);
                    Elements.Add(rectItem);
                }
            }

            foreach (string name in fileNames) {
                Items.Add(name);
                // The Dictionary indexer throws KeyNotFoundException for a missing name, after the
                // cells and earlier names have already been added.
                ImageCache[name] = bitmapImageCache[name];
            }

            if (relayout) {
                Layout();
            }
        }

        public override void ApplyItems(ArrayList indices) {
            if (indices == null || indices.Count == 0 || Items == null || Items.Count <= ConstantTable.GetInt(21188)) {
                return;
            }

            // After sorting, the first and last entries are the minimum and maximum, so checking
            // only these two covers the whole range.
            indices.Sort();
            if ((int)indices[ConstantTable.GetInt(21192)] >= Items.Count) {
                return;
            }
            if ((int)indices[indices.Count - ConstantTable.GetInt(21196)] >= Items.Count) {
                return;
            }

            ResetPan();

            // Names are collected before anything is removed, because Items.Remove shifts later
            // indices.
            ArrayList removed = new ArrayList();
            foreach (int index in indices) {
                removed.Add(Items[index]);
            }

            // Empty every cell that shows a removed photo
            for (int i = ConstantTable.GetInt(21200); i < Elements.Count; i += ConstantTable.GetInt(21204)) {
                RectItem element = (RectItem)Elements[i];
                // ArrayList.Contains compares with Equals, so strings match by value.
                if (removed.Contains(element.FileName)) {
                    element.FileName = null;
                    element.Image = null;
                }
            }

            foreach (string name in removed) {
                Items.Remove(name);
                ImageCache.Remove(name);
            }
        }
    }
}
