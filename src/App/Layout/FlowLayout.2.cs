/*
 * Lays out rectangular collage items and the controls around the selected one. PlaceItem positions
 * the rotate and copy icons next to the active element, scaled to the canvas. RestoreItems
 * reorders elements and images by aspect so that each image lands on a similarly shaped slot.
 * ArrangeItems collects the elements whose edges meet a given item's left edge within a vertical
 * band, and stores them in cachedColumns, cachedRows and overflowItems.
 */
namespace App.Layout {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows;

    internal partial class FlowLayout : CanvasTool {
        /// <summary>
        /// scaleX and scaleY turn the element's stored bounds into canvas coordinates, so the same
        /// values also serve as the canvas extent in the side test below.
        /// </summary>
        public void PlaceItem(double scaleX, double scaleY) {
            // An ActiveElement below the table threshold leaves TopLeft and TopRight unchanged.
            if (ActiveElement < ConstantTable.GetInt32(20848)) {
                return;
            }

            RectItem activeItem = (RectItem)Elements[ActiveElement];
            // The point is the bounds origin plus a table fraction of the width and height, and it
            // is scaled after the addition.
            Point center = new Point((activeItem.bounds.X + activeItem.bounds.Width / ConstantTable.GetDouble(20852)) * scaleX, (activeItem.bounds.Y + activeItem.bounds.Height / ConstantTable.GetDouble(20860)) * scaleY);

            // When the point is far enough from the right extent, both icons go to its right;
            // otherwise both go to its left. Each icon is raised by a fraction of its own
            // ActualHeight, so it stays vertically centred even if the icon sizes differ.
            if (center.X < scaleX - ConstantTable.GetDouble(20868)) {
                TopLeft = new Point(center.X + ConstantTable.GetDouble(20876), center.Y - RotateIcon.ActualHeight / ConstantTable.GetDouble(20884));
                TopRight = new Point(center.X + ConstantTable.GetDouble(20892), center.Y - CopyIcon.ActualHeight / ConstantTable.GetDouble(20900));
                return;
            }

            TopLeft = new Point(center.X - ConstantTable.GetDouble(20908), center.Y - RotateIcon.ActualHeight / ConstantTable.GetDouble(20916));
            TopRight = new Point(center.X - ConstantTable.GetDouble(20924), center.Y - CopyIcon.ActualHeight / ConstantTable.GetDouble(20932));
        }

        public void RestoreItems() {
            if (Elements.Count <= ConstantTable.GetInt32(20940)) {
                return;
            }

            // Elements and paths are sorted by separate comparers and then paired by index, so the
            // n-th slot receives the n-th path.
            Elements.Sort(new RectAspectComparer());

            ArrayList imagePaths = new ArrayList();
            foreach (RectItem element in Elements) {
                // Empty elements add no path, which can leave fewer paths than elements.
                if (!element.IsEmpty()) {
                    imagePaths.Add(element.ImagePath);
                }
            }

            ImageAspectComparer comparer = new ImageAspectComparer();
            comparer.images = ImageCache;
            imagePaths.Sort(comparer);

            for (int index = ConstantTable.GetInt32(20944); index < Elements.Count; index += ConstantTable.GetInt32(20948)) {
                RectItem element = (RectItem)Elements[index];
                if (index < imagePaths.Count) {
                    element.ImagePath = (string)imagePaths[index];
                    // Image is cleared with every path change so that an object loaded for the old
                    // path does not stay attached.
                    element.Image = null;
                } else {
                    // Slots past the last path are emptied.
                    element.ImagePath = null;
                    element.Image = null;
                }
            }
        }

        /// <summary>
        /// The result comes from a table entry and ignores instance state; subclasses may override
        /// it.
        /// </summary>
        public virtual bool IsHorizontal() {
            return ConstantTable.GetInt32(20952) != 0;
        }

        public override Dictionary<object, object> Serialize(Dictionary<object, object> CollageElementMap, bool ReferenceOnly) {
            Dictionary<object, object> layoutDictionary = base.Serialize(CollageElementMap, ReferenceOnly);
            return CollageElementMap;
        }

        public override void ReadProperties(Dictionary<object, object> CollageElementMap) {
            base.ReadProperties(CollageElementMap);
        }

        public override LayoutItem CreateElement() {
            return new RectItem();
        }

        /// <summary>
        /// The band starts as the item's own vertical extent, and edgeX is the item's left edge.
        /// </summary>
        public void ArrangeItems(RectItem item) {
            double edgeX = item.bounds.X;
            double bottom = item.bounds.Y + item.bounds.Height;
            double top = item.bounds.Y;
            ArrayList leftItems = new ArrayList();
            ArrayList rightItems = new ArrayList();
            HashSet<int> usedIndexes = new HashSet<int>();

            bool searching = ConstantTable.GetInt32(20956) != 0;
            while (searching) {
                // usedIndexes keeps an element from being added twice across passes.
                for (int index = ConstantTable.GetInt32(20960); index < Elements.Count; index += ConstantTable.GetInt32(20996)) {
                    if (usedIndexes.Contains(index)) {
                        continue;
                    }

                    RectItem element = (RectItem)Elements[index];
                    double elementTop = element.bounds.Y;
                    double elementBottom = element.bounds.Y + element.bounds.Height;
                    // Elements whose vertical range lies outside the current band, past a
                    // tolerance, are skipped in this pass, though a later pass may pick them up
                    // once the band has grown.
                    if (elementTop - bottom >= ConstantTable.GetDouble(20964) || top - elementBottom >= ConstantTable.GetDouble(20972)) {
                        continue;
                    }

                    // An element starting at edgeX lies to the item's right, and one ending at
                    // edgeX lies to its left.
                    if (Math.Abs(element.bounds.X - edgeX) < ConstantTable.GetDouble(20980)) {
                        rightItems.Add(element);
                        usedIndexes.Add(index);
                    } else if (Math.Abs(element.bounds.X + element.bounds.Width - edgeX) < ConstantTable.GetDouble(20988)) {
                        leftItems.Add(element);
                        usedIndexes.Add(index);
                    }
                }

                // Heights are summed again from zero each pass over the full lists, while the band
                // only grows.
                double leftHeight = ConstantTable.GetDouble(21000);
                double rightHeight = ConstantTable.GetDouble(21008);

                foreach (RectItem element in leftItems) {
                    leftHeight += element.bounds.Height;
                    if (top > element.bounds.Y) {
                        top = element.bounds.Y;
                    }
                    if (bottom < element.bounds.Y + element.bounds.Height) {
                        bottom = element.bounds.Y + element.bounds.Height;
                    }
                }

                foreach (RectItem element in rightItems) {
                    rightHeight += element.bounds.Height;
                    if (top > element.bounds.Y) {
                        top = element.bounds.Y;
                    }
                    if (bottom < element.bounds.Y + element.bounds.Height) {
                        bottom = element.bounds.Y + element.bounds.Height;
                    }
                }

                // Another pass runs while the band's span exceeds either side's summed height by
                // more than a table tolerance, meaning that side still has a gap. The left side is
                // tested first, and when it has a gap, the table entry decides whether to
                // continue.
                searching = bottom - top - leftHeight > ConstantTable.GetDouble(21016)
                    ? ConstantTable.GetInt32(21032) != 0
                    : bottom - top - rightHeight > ConstantTable.GetDouble(21024);
            }

            cachedColumns = leftItems;
            cachedRows = rightItems;
            Logger.Log(string.Format(StringTable.GetString(30472), cachedColumns.Count));
            Logger.Log(string.Format(StringTable.GetString(30515), cachedRows.Count));

            overflowItems = new ArrayList();
            foreach (RectItem element in Elements) {
                // Only the X coordinates are stored, not the elements.
                if (element.bounds.X > ConstantTable.GetDouble(21036)) {
                    overflowItems.Add(element.bounds.X);
                }
            }
        }
    }
}
