/*
 * Handles the selection-level work of a canvas tool whose cells are rectangles held in Elements.
 * It merges the selected cell with the cell directly above it, rebuilds the cells from Items,
 * refreshes the selected cell, swaps two tick values on a mode change, and dispatches a mouse
 * press. ActiveElement is the shared selection index, and every method here checks that it is not
 * negative before casting an element. Removing cells shifts later indices, so the merge code
 * adjusts ActiveElement to keep it on the surviving cell.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Input;

namespace App.Layout
{
    /// <summary>
    /// Lays out the collage cells as a flow of rectangles.
    /// </summary>
    internal partial class FlowLayout : CanvasTool
    {
        /// <summary>
        /// Looks for a neighbour with nearly equal X and Width whose bottom edge meets the selected
        /// cell's top, using tolerances from ConstantTable. With doSnap false it only reports
        /// whether a merge is possible. The first neighbour that matches decides the result: if
        /// both cells are filled, false is returned at once and later neighbours are not checked.
        /// </summary>
        public bool TrySnapRects(bool doSnap)
        {
            if (ActiveElement >= 0) // if a cell is selected
            {
                RectItem selectedItem = (RectItem)Elements[ActiveElement];

                for (int i = 0; i < Elements.Count; ++i)
                {
                    if (i == ActiveElement)
                    {
                        continue;
                    }
                    RectItem neighbourItem = (RectItem)Elements[i];

                    if (Math.Abs(selectedItem.bounds.X - neighbourItem.bounds.X) < ConstantTable.GetDouble(21960))
                    {
                        if (Math.Abs(selectedItem.bounds.Width - neighbourItem.bounds.Width) < ConstantTable.GetDouble(21968))
                        {
                            // The gap is the selected top minus the neighbour's bottom (Y +
                            // Height). A neighbour at Y 0 with Height 100 and a selected cell at Y
                            // 100 give a gap of 0.
                            if (Math.Abs(selectedItem.bounds.Y - (neighbourItem.bounds.Y + neighbourItem.bounds.Height)) < ConstantTable.GetDouble(21976))
                            {
                                // two filled cells are never merged
                                if (!neighbourItem.IsEmpty() && !selectedItem.IsEmpty())
                                {
                                    return false;
                                }

                                if (doSnap)
                                {
                                    // The merged rectangle keeps the neighbour's top and width and
                                    // the selected X, and its height is the sum of both. A
                                    // neighbour at Y 0 with height 100 plus a selected cell of
                                    // height 50 gives Y 0 and height 150.
                                    Rect mergedBounds = new Rect(selectedItem.bounds.X, neighbourItem.bounds.Y, neighbourItem.bounds.Width, selectedItem.bounds.Height + neighbourItem.bounds.Height);
                                    // The filled cell, if any, survives with the merged bounds and
                                    // the empty one is removed; when both are empty the selected
                                    // cell survives.
                                    if (neighbourItem.IsEmpty())
                                    {
                                        selectedItem.bounds = mergedBounds;
                                        Elements.RemoveAt(i);
                                        // RemoveAt shifts later elements down by one. When the
                                        // removed neighbour came before the selection,
                                        // ActiveElement drops by one, so a neighbour at 1 and a
                                        // selection at 3 leave the selection at 2.
                                        if (i < ActiveElement)
                                        {
                                            ActiveElement -= 1;
                                        }
                                    }
                                    else
                                    {
                                        neighbourItem.bounds = mergedBounds;
                                        Elements.RemoveAt(ActiveElement);
                                        // The surviving neighbour becomes active. If it lay after
                                        // the removed selection it moved down one, so a selection
                                        // at 1 and a neighbour at 4 give 3; otherwise its index i
                                        // is unchanged.
                                        if (ActiveElement < i)
                                        {
                                            ActiveElement = i - 1;
                                        }
                                        else
                                        {
                                            ActiveElement = i;
                                        }
                                    }
                                }

                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Rebuilds Elements from scratch. With no Items it holds a single empty cell with a null
        /// path and constant bounds; otherwise it holds one cell per path from GetOrderedItems.
        /// </summary>
        public override void ClearSelection()
        {
            ResetPan();
            Elements.Clear();

            if (Items.Count <= 0)
            {
                Elements.Add(new RectItem((string)null, new Rect(ConstantTable.GetDouble(22012), ConstantTable.GetDouble(22020), ConstantTable.GetDouble(22028), ConstantTable.GetDouble(22036))));
                return;
            }

            ArrayList orderedItems = GetOrderedItems();
            foreach (string path in orderedItems)
            {
                // Each new cell is placed relative to the largest cell added so far. A negative
                // index from FindLargestItemIndex falls back to fixed constant bounds. Otherwise
                // ComputeItemBounds derives the bounds from that cell, using two ConstantTable
                // values turned into flags by comparing them with zero.
                int largestIndex = FindLargestItemIndex();
                RectItem item = null;
                if (largestIndex < 0)
                {
                    Rect firstBounds = new Rect(ConstantTable.GetDouble(22048), ConstantTable.GetDouble(22056), ConstantTable.GetDouble(22064), ConstantTable.GetDouble(22072));
                    item = new RectItem(path, firstBounds);
                }
                else
                {
                    Rect itemBounds = ComputeItemBounds(largestIndex, ConstantTable.GetInt(22080) != 0, ConstantTable.GetInt(22084) != 0);
                    item = new RectItem(path, itemBounds);
                }
                Elements.Add(item);
            }

            // RestoreItems runs once, after every cell has been added.
            RestoreItems();
        }

        /// <summary>
        /// Applies only the selected cell: its path is looked up in Items and ApplyItems gets a
        /// one-element list holding that index. It does nothing when no cell is selected or the
        /// selected cell is empty.
        /// </summary>
        public override void Refresh()
        {
            if (ActiveElement >= 0)
            {
                RectItem selectedItem = (RectItem)Elements[ActiveElement];
                if (!selectedItem.IsEmpty())
                {
                    int itemIndex = Items.IndexOf(selectedItem.path);
                    ArrayList selectedItems = new ArrayList();
                    selectedItems.Add(itemIndex);
                    ApplyItems(selectedItems);
                }
            }
        }

        /// <summary>
        /// Mode 0 makes CreatedTicks the smaller of the two tick values and mode 1 makes it the
        /// larger, swapping only when they are in the other order. For example, mode 0 with
        /// CreatedTicks 5 and LastTicks 3 gives 3 and 5. Layout runs only after a swap and only
        /// when Items is non-empty; other modes only call ResetPan.
        /// </summary>
        public override void ApplySelectionMode(int mode)
        {
            ResetPan();
            if (mode == 0)
            {
                if (CreatedTicks > LastTicks)
                {
                    long ticks = CreatedTicks;
                    CreatedTicks = LastTicks;
                    LastTicks = ticks;
                    if (Items.Count > 0)
                    {
                        Layout();
                        return;
                    }
                }
            }
            else if (mode == 1 && CreatedTicks < LastTicks)
            {
                long ticks = CreatedTicks;
                CreatedTicks = LastTicks;
                LastTicks = ticks;
                if (Items.Count > 0)
                {
                    Layout();
                }
            }
        }

        /// <summary>
        /// Runs three stages in order: an icon hit on the selected filled cell, an edge hit that
        /// starts resizing, then cell selection. Each later stage runs only while Cursor is still
        /// StepCode.None. Afterwards Rotation and State are updated whatever stage handled the
        /// press.
        /// </summary>
        public override void OnMouseDown(PreviewHost host, Point point, double scaleX, double scaleY, MouseButtonEventArgs e)
        {
            Cursor = StepCode.None;

            // clicks on the rotate or copy icon of the selected cell
            if (ActiveElement >= 0)
            {
                RectItem selectedItem = (RectItem)Elements[ActiveElement];
                if (!selectedItem.IsEmpty() && (int)Anchor == ConstantTable.GetInt(22112))
                {
                    // The icon tests use DragStart, not point, against rectangles at TopLeft for
                    // rotate and TopRight for copy, each sized by its icon.
                    Rect iconArea = new Rect(TopLeft.X, TopLeft.Y, RotateIcon.Width, RotateIcon.Height);
                    if (iconArea.Contains(DragStart))
                    {
                        Cursor = StepCode.Rotate;
                        host.Cursor = Cursors.Hand;
                    }
                    else
                    {
                        iconArea = new Rect(TopRight.X, TopRight.Y, CopyIcon.Width, CopyIcon.Height);
                        if (iconArea.Contains(DragStart))
                        {
                            Cursor = StepCode.Copy;
                            host.Cursor = Cursors.Hand;
                        }
                    }
                }
            }

            // clicks on a cell edge start resizing
            if (Cursor == StepCode.None)
            {
                foreach (RectItem item in Elements)
                {
                    // Bounds are scaled into the point's units before comparing, so X 100 with
                    // scaleX 2 sits at 200. The point must lie within the tolerance of that edge
                    // and between the cell's scaled top and bottom. A further constant check on
                    // the unscaled X also has to pass.
                    if (Math.Abs(item.bounds.X * scaleX - point.X) < ConstantTable.GetDouble(22128))
                    {
                        if (item.bounds.Y * scaleY < point.Y)
                        {
                            if ((item.bounds.Y + item.bounds.Height) * scaleY > point.Y)
                            {
                                if (item.bounds.X > ConstantTable.GetDouble(22136))
                                {
                                    Cursor = StepCode.ResizeWidth;
                                    host.Cursor = Cursors.SizeWE;
                                    ArrangeItems(item);
                                    SetPanX();
                                    // The continue skips only this cell's top-edge test. The loop
                                    // goes on, so later cells can also match and call ArrangeItems
                                    // or Arrange, and the last match sets Cursor.
                                    continue;
                                }
                            }
                        }
                    }

                    if (Math.Abs(item.bounds.Y * scaleY - point.Y) < ConstantTable.GetDouble(22148))
                    {
                        if (item.bounds.X * scaleX < point.X)
                        {
                            if ((item.bounds.X + item.bounds.Width) * scaleX > point.X)
                            {
                                if (item.bounds.Y > ConstantTable.GetDouble(22156))
                                {
                                    Cursor = StepCode.ResizeHeight;
                                    host.Cursor = Cursors.SizeNS;
                                    Arrange(item);
                                    SetPanX();
                                }
                            }
                        }
                    }
                }
            }

            // otherwise the click selects a cell
            if (Cursor == StepCode.None)
            {
                // A press outside every cell calls SetPanX. Inside a cell, only a press whose
                // ClickCount equals the constant selects it.
                int clickedIndex = FindItemIndexAtPoint(point, scaleX, scaleY);
                if (clickedIndex < 0)
                {
                    SetPanX();
                }
                else if (e.ClickCount == ConstantTable.GetInt(22176))
                {
                    // Pressing the already active cell while either of two keys from ConstantTable
                    // is held calls SetPanX instead of reselecting it.
                    if (ActiveElement == clickedIndex && (Keyboard.IsKeyDown((Key)ConstantTable.GetInt(22180)) || Keyboard.IsKeyDown((Key)ConstantTable.GetInt(22184))))
                    {
                        SetPanX();
                    }
                    else
                    {
                        LayoutItem clickedItem = (LayoutItem)Elements[clickedIndex];
                        SetPanY();
                        ActiveElement = clickedIndex;
                        // PlaceItem runs only for filled cells; an empty cell is selected without
                        // it.
                        if (!clickedItem.IsEmpty())
                        {
                            PlaceItem(scaleX, scaleY);
                            host.Cursor = Cursors.Hand;
                        }
                    }
                }
            }

            // Rotation follows the active cell's photo whenever that cell has one.
            if (ActiveElement >= 0)
            {
                LayoutItem activeItem = (LayoutItem)Elements[ActiveElement];
                if (activeItem.photo != null)
                {
                    Rotation = activeItem.photo.rotation;
                }
            }

            State = FindSelectableIndexAtPoint(point, scaleX, scaleY);
        }
    }
}
