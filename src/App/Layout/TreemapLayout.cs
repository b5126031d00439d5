/*
 * Places the layout's items on the canvas in one of two ways and keeps a `placement` value that
 * selects outline shape and path-geometry use. RaiseLayoutChanged spreads items over a near-square
 * grid, one item per cell, with a jittered anchor inside each cell. ArrangeGroups hands item paths
 * and aspect ratios to a LayoutSolver, then sizes each box to fit its emitted rectangle. Both
 * methods copy Elements aside, clear it and re-add the boxes in placement order. Serialize and
 * ReadProperties round-trip `placement`, and reading rebuilds it through SetLeft and SetTop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace App.Layout
{
    /// <summary>
    /// Nearly every setting comes from ConstantTable or StringTable lookups, so behaviour changes
    /// with those tables rather than with this code.
    /// </summary>
    internal class TreemapLayout : CloudLayoutBase
    {
        /// <summary>
        /// Read by IsRight and IsLeft and rewritten only by SetLeft, SetTop, the constructor and
        /// ReadProperties.
        /// </summary>
        public LevelKind placement;

        public TreemapLayout()
        {
            Title = StringTable.GetString(10680);
            // Each channel is cast to byte, so a table value above 255 keeps only its low eight
            // bits under the default unchecked context.
            BorderColor = Color.FromArgb((byte)ConstantTable.GetInt(11212), (byte)ConstantTable.GetInt(11216), (byte)ConstantTable.GetInt(11220), (byte)ConstantTable.GetInt(11224));
            placement = (LevelKind)ConstantTable.GetInt(11228);
        }

        public override bool IsFlipAllowed()
        {
            return ConstantTable.GetInt(10740) != 0;
        }

        public override bool IsRotationAllowed()
        {
            return ConstantTable.GetInt(10744) != 0;
        }

        public override bool UsesPathGeometry()
        {
            // Either side flag selects the first table entry; otherwise the second decides.
            if (IsRight() || IsLeft())
                return ConstantTable.GetInt(10748) != 0;
            return ConstantTable.GetInt(10752) != 0;
        }

        public override double GetDefaultRotation()
        {
            // Built from an integer from Logger.NextInt, divided by a table double and signed by
            // Logger.NextSign.
            return Logger.NextInt(ConstantTable.GetInt(10756)) / ConstantTable.GetDouble(10760) * Logger.NextSign();
        }

        public override LevelCode GetFillBrush()
        {
            return (LevelCode)ConstantTable.GetInt(10768);
        }

        public bool IsRight()
        {
            // Two table values count as "right": one answers through a third table flag, the other
            // answers true directly.
            if ((int)placement != ConstantTable.GetInt(10772))
                return (int)placement == ConstantTable.GetInt(10776);
            return ConstantTable.GetInt(10780) != 0;
        }

        public void SetLeft(bool value)
        {
            // IsLeft is read before `placement` is overwritten, so the new value depends on both
            // the current left state and the argument, giving four outcomes.
            if (IsLeft() & value)
                placement = (LevelKind)ConstantTable.GetInt(10784);
            else if (IsLeft())
                placement = (LevelKind)ConstantTable.GetInt(10788);
            else if (value)
                placement = (LevelKind)ConstantTable.GetInt(10792);
            else
                placement = (LevelKind)ConstantTable.GetInt(10796);
        }

        public bool IsLeft()
        {
            if ((int)placement != ConstantTable.GetInt(10800))
                return (int)placement == ConstantTable.GetInt(10804);
            return ConstantTable.GetInt(10808) != 0;
        }

        public void SetTop(bool value)
        {
            // Mirrors SetLeft but keys on IsRight, so the result combines the current right state
            // with the requested top flag.
            if (IsRight() & value)
                placement = (LevelKind)ConstantTable.GetInt(10812);
            else if (value)
                placement = (LevelKind)ConstantTable.GetInt(10816);
            else if (IsRight())
                placement = (LevelKind)ConstantTable.GetInt(10820);
            else
                placement = (LevelKind)ConstantTable.GetInt(10824);
        }

        public override void RaiseLayoutChanged()
        {
            // Too few elements leaves the layout untouched.
            if (Elements.Count <= ConstantTable.GetInt(10828))
                return;
            ResetPan();
            // Elements is cleared below and refilled, so the boxes are first copied out in their
            // current order.
            ArrayList items = new ArrayList();
            foreach (LayoutItem item in Elements)
            {
                items.Add(item);
            }

            int count = items.Count;
            int size = CeilingSquareRoot(count);
            Elements.Clear();
            // Columns take a share of the grid proportional to LastTicks over LastTicks plus
            // CreatedTicks, so a wider area gets more columns than rows.
            int columns = (int)(ConstantTable.GetInt(10832) * size * (LastTicks * ConstantTable.GetDouble(10836) / (LastTicks + CreatedTicks)));
            int rows = ConstantTable.GetInt(10844) * size - columns;
            // Grows both dimensions until every item has a cell.
            while (columns * rows < count)
            {
                rows += ConstantTable.GetInt(10848);
                columns += ConstantTable.GetInt(10852);
            }

            // Shrinks only while the smaller grid would still hold every item, leaving the
            // tightest grid of this shape.
            while (rows * columns > count && (rows - ConstantTable.GetInt(10864)) * (columns - ConstantTable.GetInt(10868)) >= count)
            {
                columns -= ConstantTable.GetInt(10856);
                rows -= ConstantTable.GetInt(10860);
            }

            ArrayList freeCells = new ArrayList();
            // Lists every cell number once, in reverse order, so each item below can claim a
            // distinct cell.
            for (int cellIndex = ConstantTable.GetInt(10872); cellIndex < rows * columns; cellIndex += ConstantTable.GetInt(10880))
            {
                freeCells.Add(rows * columns - cellIndex - ConstantTable.GetInt(10876));
            }

            for (int index = ConstantTable.GetInt(10884); index < count; index += ConstantTable.GetInt(11032))
            {
                LayoutBox box = (LayoutBox)items[index];
                // The box takes the measured width and height of the word built from its path.
                LayoutBox word = BuildWord(box.Path, LoadBitmap(box.Path, ConstantTable.GetInt(10888) != 0, ConstantTable.GetInt(10892)), size);
                box.Height = word.Height;
                box.Width = word.Width;
                // The chosen cell is removed from the list, so no two items share a cell.
                int pick = Logger.NextInt(freeCells.Count);
                int cell = (int)freeCells[pick];
                freeCells.RemoveAt(pick);
                // With 4 columns, cell 9 gives row 2 and column 1.
                int row = cell / columns;
                int column = cell % columns;
                int directionX = Logger.NextSign();
                int directionY = Logger.NextSign();
                double rangeX = ConstantTable.GetDouble(10896);
                double rangeY = ConstantTable.GetDouble(10904);
                // Cells on the grid border get their own jitter direction and range so anchors are
                // not pushed past the edge, and their Height is scaled. A corner cell passes two
                // of these checks and is scaled twice.
                if (row == 0)
                {
                    directionY = ConstantTable.GetInt(10912);
                    rangeY = ConstantTable.GetDouble(10916);
                    box.Height = box.Height * ConstantTable.GetDouble(10924);
                }

                if (row == rows - ConstantTable.GetInt(10932))
                {
                    directionY = ConstantTable.GetInt(10936);
                    rangeY = ConstantTable.GetDouble(10940);
                    box.Height = box.Height * ConstantTable.GetDouble(10948);
                }

                if (column == 0)
                {
                    directionX = ConstantTable.GetInt(10956);
                    rangeX = ConstantTable.GetDouble(10960);
                    box.Height = box.Height * ConstantTable.GetDouble(10968);
                }

                if (column == columns - ConstantTable.GetInt(10976))
                {
                    directionX = ConstantTable.GetInt(10980);
                    rangeX = ConstantTable.GetDouble(10984);
                    box.Height = box.Height * ConstantTable.GetDouble(10992);
                }

                // The cell's left edge as a fraction of the area plus a jittered offset divided by
                // the column count keeps the anchor inside its column; y does the same per row.
                double x = ConstantTable.GetDouble(11000) / columns * column + (ConstantTable.GetDouble(11008) + Logger.NextDouble() * rangeX * directionX) / columns;
                double y = ConstantTable.GetDouble(11016) / rows * row + (ConstantTable.GetDouble(11024) + Logger.NextDouble() * rangeY * directionY) / rows;
                box.Anchor = new Point(x, y);
                Elements.Add(box);
            }
        }

        public void ArrangeGroups()
        {
            // Unlike RaiseLayoutChanged, this threshold checks Items rather than Elements.
            if (Items.Count <= ConstantTable.GetInt(11036))
                return;
            ResetPan();
            Dictionary<string, double> aspectRatios = new Dictionary<string, double>();
            foreach (LayoutBox item in Elements)
            {
                // Paste boxes get no ratio entry. Dictionary.Add throws if two non-paste boxes
                // share a Path.
                if (!item.IsPaste())
                {
                    aspectRatios.Add(item.Path, GetAspectRatio(item));
                }
            }

            ArrayList boxes = new ArrayList();
            foreach (LayoutItem item2 in Elements)
            {
                boxes.Add(item2);
            }

            Elements.Clear();
            LayoutSolver solver = new LayoutSolver();
            List<string> paths = new List<string>(Items.Count);
            foreach (string path in Items)
            {
                paths.Add(path);
            }

            // The solver works over a rectangle LastTicks wide and CreatedTicks high, with emitted
            // bounds used below as fractions of it.
            solver.Arrange(paths, aspectRatios, new Rect(ConstantTable.GetDouble(11040), ConstantTable.GetDouble(11048), (double)LastTicks, (double)CreatedTicks), ConstantTable.GetInt(11056) != 0);
            ArrayList rects = new ArrayList();
            solver.Emit(rects, LastTicks, CreatedTicks, ConstantTable.GetInt(11060) != 0);
            foreach (RectItem rectItem in rects)
            {
                double width = rectItem.bounds.Width * LastTicks;
                double height = rectItem.bounds.Height * CreatedTicks;
                double spacing = ComputeSpacing(LastTicks, CreatedTicks);
                // Spacing is removed only when the side exceeds a multiple of it, so small cells
                // keep their full size.
                double innerWidth = width > ConstantTable.GetDouble(11064) * spacing ? width - ConstantTable.GetDouble(11072) * spacing : width;
                double innerHeight = height > ConstantTable.GetDouble(11080) * spacing ? height - ConstantTable.GetDouble(11088) * spacing : height;
                int matchingIndex = ConstantTable.GetInt(11096);
                // The loop does not stop at the first hit, so the last box with a matching path
                // wins. If none match, the index keeps its start value.
                for (int index = ConstantTable.GetInt(11100); index < boxes.Count; index += ConstantTable.GetInt(11104))
                {
                    LayoutBox candidate = (LayoutBox)boxes[index];
                    if (rectItem.Path == candidate.Path)
                    {
                        matchingIndex = index;
                    }
                }

                LayoutBox box = (LayoutBox)boxes[matchingIndex];
                // Removing the matched box stops a later rectangle with the same path from reusing
                // it.
                boxes.RemoveAt(matchingIndex);
                box.Anchor = new Point(rectItem.bounds.X + ConstantTable.GetDouble(11108) * rectItem.bounds.Width, rectItem.bounds.Y + ConstantTable.GetDouble(11116) * rectItem.bounds.Height);
                // Width is built the same way as GetDefaultRotation.
                box.Width = Logger.NextInt(ConstantTable.GetInt(11124)) / ConstantTable.GetDouble(11128) * Logger.NextSign();
                // This lookup needs an entry for the box's path, and only non-paste boxes added
                // one.
                double ratio = aspectRatios[box.Path];
                double scale;
                // A ratio wider than the inner area is width-bound. For an inner area of 200 by
                // 100, ratio 3 exceeds 2, so scale is 200/LastTicks; ratio 1 gives
                // 100*1/LastTicks.
                if (ratio > innerWidth / innerHeight)
                {
                    scale = innerWidth / LastTicks;
                }
                else
                {
                    scale = innerHeight * ratio / LastTicks;
                }

                scale *= ConstantTable.GetDouble(11136);
                box.Height = scale;
                Elements.Add(box);
            }
        }

        public override Geometry CreateOutline(Rect rect, double inset)
        {
            Rect rect2 = default;
            // Moves the origin out by `inset` on each side and grows the size by a table multiple
            // of it.
            rect2 = new Rect(rect.X - inset, rect.Y - inset, rect.Width + ConstantTable.GetDouble(11144) * inset, rect.Height + ConstantTable.GetDouble(11152) * inset);
            if (IsRight())
            {
                // The right-side form adds height proportional to the rectangle's diagonal.
                double num = Math.Sqrt(rect2.Height * rect2.Height + rect2.Width * rect2.Width) * ConstantTable.GetDouble(11160);
                rect2.Height = rect2.Height + num;
            }

            // The left flag chooses a rounded rectangle from Logger over a plain
            // RectangleGeometry.
            return IsLeft()
                ? Logger.CreateRoundedRectangle(rect2)
                : new RectangleGeometry(rect2);
        }

        public override Dictionary<object, object> Serialize(Dictionary<object, object> properties, bool forSaving)
        {
            // Base properties are written first. The placement key is added with Add, so it must
            // not already be present.
            base.Serialize(properties, forSaving);
            properties.Add(StringTable.GetString(24960), (int)placement);
            return properties;
        }

        public override void ReadProperties(Dictionary<object, object> properties)
        {
            base.ReadProperties(properties);
            if (properties.ContainsKey(StringTable.GetString(24960)))
            {
                // The stored value is unboxed as long before narrowing; unboxing it straight to
                // int would throw InvalidCastException.
                placement = (LevelKind)(int)(long)properties[StringTable.GetString(24960)];
            }

            // Each recognised value, including zero, is replaced by a SetLeft then SetTop pair.
            // SetTop reads the state SetLeft left behind, so this order matters.
            if (placement == 0)
            {
                SetLeft(ConstantTable.GetInt(11168) != 0);
                SetTop(ConstantTable.GetInt(11172) != 0);
                return;
            }

            if ((int)placement == ConstantTable.GetInt(11176))
            {
                SetLeft(ConstantTable.GetInt(11180) != 0);
                SetTop(ConstantTable.GetInt(11184) != 0);
                return;
            }

            if ((int)placement == ConstantTable.GetInt(11188))
            {
                SetLeft(ConstantTable.GetInt(11192) != 0);
                SetTop(ConstantTable.GetInt(11196) != 0);
                return;
            }

            if ((int)placement == ConstantTable.GetInt(11200))
            {
                SetLeft(ConstantTable.GetInt(11204) != 0);
                SetTop(ConstantTable.GetInt(11208) != 0);
            }
        }
    }
}
