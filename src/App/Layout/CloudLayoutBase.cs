/*
 * Places images as rotated, scaled boxes on a canvas and handles their hit-testing, rendering and
 * mouse editing. Each LayoutBox keeps a normalized Anchor (a fraction of canvas width and height),
 * a size factor in Height that multiplies the canvas width, and an angle taken from Width. Every
 * routine rebuilds pixel geometry from these with MakeCenteredRect, GetAspectRatio and a
 * translate-plus-rotate transform. The order of Elements is the drawing order, so hit-tests walk
 * it backwards to find the topmost box. ActiveElement, Cursor, IsSelecting, DragStart, DragEnd,
 * EndPoint, Scale, Rotation and State carry the mouse state: mouse-down picks a target and mode,
 * mouse-move edits the target, and mouse-up clears the mode.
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

namespace App.Layout
{
    /// <summary>
    /// Every cast of an element to LayoutBox below relies on the list holding only LayoutBox
    /// instances. CreateElement and BuildWord are the ways this class makes them.
    /// </summary>
    internal abstract class CloudLayoutBase : CanvasTool
    {
        /// <summary>
        /// Set by AngleToIndex on each call. Tells whether the last angle fell outside the
        /// quantized band and was replaced by the fixed fallback index.
        /// </summary>
        public bool wrapsAround;
        /// <summary>
        /// The step last produced by AngleToIndex. RenderLayer turns it into the on-screen label
        /// shown while a rotation drag is in progress.
        /// </summary>
        public int wrapIndex;

        /// <summary>
        /// Subclass hooks. IsFlipAllowed and IsRotationAllowed gate the image pan and zoom drags in
        /// OnMouseMove. UsesPathGeometry decides whether CreateOutline is used for hit-testing,
        /// clipping and background fill. GetFillBrush and GetDefaultRotation feed every new box
        /// that BuildWord makes, and GetDefaultRotation also feeds ArrangeInGrid.
        /// </summary>
        public abstract bool IsFlipAllowed();
        public abstract bool IsRotationAllowed();
        public abstract bool UsesPathGeometry();
        public abstract LevelCode GetFillBrush();
        public abstract double GetDefaultRotation();
        public abstract Geometry CreateOutline(Rect bounds, double spacing);
        public abstract void RaiseLayoutChanged();

        public override void OnLoaded()
        {
            base.OnLoaded();
        }

        /// <summary>
        /// Spacing grows linearly with the canvas diagonal and OffsetX. For example, a 300 by 400
        /// canvas has a diagonal of 500, which is then multiplied by OffsetX and the two table
        /// factors. FindPlacementIndex and RenderLayer call this with the same width and height, so
        /// hit-testing and drawing use the same outline spacing.
        /// </summary>
        public double ComputeSpacing(double width, double height)
        {
            double spacing = OffsetX * Math.Sqrt(width * width + height * height) * ConstantTable.GetDouble(22980) * ConstantTable.GetDouble(22988);
            return spacing;
        }

        /// <summary>
        /// Counts upward from the table's start value by the table's step until the square exceeds
        /// value, so the result is the first tried root whose square is strictly greater than
        /// value. LoadItems and ClearSelection use it as the grid dimension when sizing new boxes.
        /// </summary>
        public int CeilingSquareRoot(int value)
        {
            int root = ConstantTable.GetInt(22996);
            while (root * root <= value)
            {
                root += ConstantTable.GetInt(23000);
            }
            return root;
        }

        /// <summary>
        /// Returns the topmost box whose shape contains the point, or the table's miss value. The
        /// loop runs from the end of Elements because later elements are drawn over earlier ones.
        /// </summary>
        public int FindPlacementIndex(Point point, double width, double height)
        {
            for (int index = Elements.Count - ConstantTable.GetInt(23004); index >= ConstantTable.GetInt(23028); index -= ConstantTable.GetInt(23024))
            {
                LayoutBox box = (LayoutBox)Elements[index];
                // Rotate then translate reproduces the transforms RenderLayer pushes, which are
                // translate outer and rotate inner. Inverting the group maps the canvas point into
                // the box's own frame, where the shape is centered on the origin.
                TransformGroup transform = new TransformGroup();
                transform.Children.Add(new RotateTransform(box.Width * ConstantTable.GetDouble(23008)));
                transform.Children.Add(new TranslateTransform(width * box.Anchor.X, height * box.Anchor.Y));
                Point local = transform.Inverse.Transform(point);
                double boxWidth = width * box.Height;
                // The height follows from the width and the aspect ratio. An 800 by 400 image has
                // a ratio of 2, so the box height is the width times the table factor divided by
                // 2.
                double boxHeight = boxWidth * (ConstantTable.GetDouble(23016) / GetAspectRatio(box));
                Rect bounds = MakeCenteredRect(boxWidth, boxHeight);
                Geometry shape;
                // The test must use the same geometry that RenderLayer clips to. When
                // UsesPathGeometry is true, that is the subclass outline built with the current
                // spacing. Otherwise it is the shape built from the box's Placement.
                if (UsesPathGeometry())
                {
                    double spacing = ComputeSpacing(width, height);
                    shape = CreateOutline(bounds, spacing);
                }
                else
                {
                    shape = Logger.CreateShape(bounds, box.Placement);
                }
                if (shape.FillContains(local))
                {
                    return index;
                }
            }
            return ConstantTable.GetInt(23032);
        }

        /// <summary>
        /// Unlike FindPlacementIndex, only placeholder boxes count here, and the point must fall
        /// inside the image rectangle from ComputeImageRect, not just inside the box. OnMouseDown
        /// stores the result in State, and OnMouseUp compares it again to detect a click that
        /// starts and ends on the same placeholder image.
        /// </summary>
        public int FindFallbackIndex(Point point, double width, double height)
        {
            for (int index = Elements.Count - ConstantTable.GetInt(23036); index >= ConstantTable.GetInt(23060); index -= ConstantTable.GetInt(23056))
            {
                LayoutBox box = (LayoutBox)Elements[index];
                TransformGroup transform = new TransformGroup();
                transform.Children.Add(new RotateTransform(box.Width * ConstantTable.GetDouble(23040)));
                transform.Children.Add(new TranslateTransform(width * box.Anchor.X, height * box.Anchor.Y));
                Point local = transform.Inverse.Transform(point);
                double boxWidth = width * box.Height;
                double boxHeight = boxWidth * (ConstantTable.GetDouble(23048) / GetAspectRatio(box));
                Rect bounds = MakeCenteredRect(boxWidth, boxHeight);
                if (box.IsPlaceholder())
                {
                    if (bounds.Contains(local))
                    {
                        Rect imageRect = ComputeImageRect(bounds);
                        if (imageRect.Contains(local))
                        {
                            return index;
                        }
                    }
                }
            }
            return ConstantTable.GetInt(23064);
        }

        /// <summary>
        /// Places a BaseImage-sized rectangle inside bounds, using table fractions of both sizes,
        /// but only when bounds is wider and taller than BaseImage plus the table margins. Smaller
        /// boxes get the fixed rectangle from the table instead, so the image is not drawn or
        /// hit-tested at the box's position.
        /// </summary>
        public new Rect ComputeImageRect(Rect bounds)
        {
            if (bounds.Width > BaseImage.Width + ConstantTable.GetDouble(23068))
            {
                if (bounds.Height > BaseImage.Height + ConstantTable.GetDouble(23076))
                {
                    return new Rect(bounds.X + ConstantTable.GetDouble(23084) * bounds.Width - ConstantTable.GetDouble(23092) * BaseImage.Width,
                        bounds.Y + ConstantTable.GetDouble(23100) * bounds.Height - ConstantTable.GetDouble(23108) * BaseImage.Height,
                        BaseImage.Width, BaseImage.Height);
                }
            }
            return new Rect(ConstantTable.GetDouble(23116), ConstantTable.GetDouble(23124), ConstantTable.GetDouble(23132), ConstantTable.GetDouble(23140));
        }

        /// <summary>
        /// Recomputes the four icon anchor points beside the active box's center in canvas pixels.
        /// If there is no active element it returns and leaves the old points as they are.
        /// OnMouseDown hit-tests BottomRight and BottomLeft against DragStart, and RenderLayer
        /// draws the copy and delete icons at those points.
        /// </summary>
        public void UpdateCursorPoints(double width, double height)
        {
            if (ActiveElement < ConstantTable.GetInt(23148))
            {
                return;
            }
            LayoutBox box = (LayoutBox)Elements[ActiveElement];
            Point center = new Point(box.Anchor.X * width, box.Anchor.Y * height);
            // Near the right edge the icons are placed on the left of the center instead, so they
            // stay on the canvas. Each point is also raised by a fraction of its own icon's
            // height.
            if (center.X < width - ConstantTable.GetDouble(23152))
            {
                BottomRight = new Point(center.X + ConstantTable.GetDouble(23160), center.Y - CopyIcon.Height / ConstantTable.GetDouble(23168));
                BottomLeft = new Point(center.X + ConstantTable.GetDouble(23176), center.Y - DeleteIcon.Height / ConstantTable.GetDouble(23184));
                TopLeft = new Point(center.X + ConstantTable.GetDouble(23192), center.Y - MoveIcon.Height / ConstantTable.GetDouble(23200));
                TopRight = new Point(center.X + ConstantTable.GetDouble(23208), center.Y - ResizeIcon.Height / ConstantTable.GetDouble(23216));
                return;
            }
            BottomRight = new Point(center.X - ConstantTable.GetDouble(23224), center.Y - CopyIcon.Height / ConstantTable.GetDouble(23232));
            BottomLeft = new Point(center.X - ConstantTable.GetDouble(23240), center.Y - DeleteIcon.Height / ConstantTable.GetDouble(23248));
            TopLeft = new Point(center.X - ConstantTable.GetDouble(23256), center.Y - MoveIcon.Height / ConstantTable.GetDouble(23264));
            TopRight = new Point(center.X - ConstantTable.GetDouble(23272), center.Y - ResizeIcon.Height / ConstantTable.GetDouble(23280));
        }

        /// <summary>
        /// Picks an integer below the table bound with Logger.NextRandom, divides it, and adds an
        /// offset. BuildWord uses it for both Anchor coordinates, so new boxes land at a random
        /// spot within the range those table values set.
        /// </summary>
        public double NextRandomScale()
        {
            return Logger.NextRandom(ConstantTable.GetInt(23288)) / ConstantTable.GetDouble(23292) + ConstantTable.GetDouble(23300);
        }

        /// <summary>
        /// Nothing beyond the base class's values is written. The same dictionary instance is
        /// returned.
        /// </summary>
        public override Dictionary<object, object> Serialize(Dictionary<object, object> values, bool forExport)
        {
            base.Serialize(values, forExport);
            return values;
        }

        public override void ReadProperties(Dictionary<object, object> values)
        {
            base.ReadProperties(values);
        }

        /// <summary>
        /// Supplies LayoutBox so that elements created through the base class match the casts used
        /// throughout this class.
        /// </summary>
        public override LayoutItem CreateElement()
        {
            return new LayoutBox();
        }

        /// <summary>
        /// Ratio is width over height. For the table's own Placement value, the result comes from
        /// the first source that applies: a stored Thickness above the threshold, then a fixed
        /// ratio for placeholders, then the loaded bitmap (an 800 by 400 image gives 2). Any other
        /// Placement takes its ratio from Logger.GetAspectRatio.
        /// </summary>
        public double GetAspectRatio(LayoutBox box)
        {
            if ((int)box.Placement == ConstantTable.GetInt(23308))
            {
                if (box.Thickness > ConstantTable.GetDouble(23312))
                {
                    return box.Thickness;
                }
                if (box.IsPlaceholder())
                {
                    return ConstantTable.GetDouble(23320);
                }
                // Loading the bitmap on every call makes this path the costliest one. CommitWord
                // stores the ratio in Thickness before it clears ImagePath, so this load is no
                // longer needed afterwards.
                BitmapImage bitmap = LoadBitmap(box.ImagePath, ConstantTable.GetInt(23328) != 0, ConstantTable.GetInt(23332));
                return bitmap.Width / bitmap.Height;
            }
            return Logger.GetAspectRatio(box.Placement);
        }

        /// <summary>
        /// The rectangle is centered on the origin by the table divisors. The caller's translate
        /// transform then puts that origin at the box's Anchor, and its rotate transform turns the
        /// box about its center.
        /// </summary>
        public Rect MakeCenteredRect(double width, double height)
        {
            return new Rect(-width / ConstantTable.GetDouble(23336), -height / ConstantTable.GetDouble(23344), width, height);
        }

        /// <summary>
        /// Builds a new box at a random Anchor, with the subclass's default rotation and fill. Its
        /// size is inversely proportional to gridSize, so more images give smaller boxes. Grids
        /// below the table limit use a different base and random span, and gridSize is increased by
        /// a table amount first.
        /// </summary>
        public LayoutBox BuildWord(string imagePath, BitmapImage bitmap, int gridSize)
        {
            double angle = GetDefaultRotation();
            double scale;
            if (gridSize < ConstantTable.GetInt(23368))
            {
                scale = (ConstantTable.GetDouble(23372) + ConstantTable.GetDouble(23380) * Logger.NextDouble()) / (gridSize + ConstantTable.GetInt(23388));
            }
            else
            {
                scale = (ConstantTable.GetDouble(23392) + ConstantTable.GetDouble(23400) * Logger.NextDouble()) / gridSize;
            }
            // The random scale is adjusted by the image's shape. For example, when CreatedTicks is
            // less than LastTicks, a portrait image of 300 by 600 has its scale halved. In the
            // other case, a landscape image of 600 by 300 has its scale doubled. Square images and
            // a null bitmap keep the scale unchanged.
            if (bitmap != null)
            {
                if (CreatedTicks < LastTicks)
                {
                    if (bitmap.Height > bitmap.Width)
                    {
                        scale *= bitmap.Width / bitmap.Height;
                    }
                }
                else if (bitmap.Height < bitmap.Width)
                {
                    scale *= bitmap.Width / bitmap.Height;
                }
            }
            scale *= ConstantTable.GetDouble(23408);
            double x = NextRandomScale();
            double y = NextRandomScale();
            return new LayoutBox(imagePath, x, y, angle, scale, GetFillBrush());
        }

        /// <summary>
        /// ResetPan runs before the early return, so it happens even when there is nothing to add.
        /// The notify flag is computed before any element is added, so it reflects whether the list
        /// was empty before the call. gridSize counts existing items plus the new paths so that the
        /// new boxes are sized for the final total.
        /// </summary>
        public override void LoadItems(ArrayList paths, Dictionary<string, BitmapImage> bitmaps)
        {
            ResetPan();
            if (paths == null || paths.Count == 0)
            {
                return;
            }
            bool notify = (Elements.Count > ConstantTable.GetInt(23416) ? 1 : 0) == ConstantTable.GetInt(23420);
            int total = Items.Count + paths.Count;
            int gridSize = CeilingSquareRoot(total);
            foreach (string path in paths)
            {
                // When an item is selected, each path replaces that item's image and clears its
                // Handler, so the old crop setting does not carry over to a different bitmap. Only
                // when nothing is selected is a new box built for the path.
                LayoutItem selected = GetSelectedItem();
                if (selected != null)
                {
                    selected.ImagePath = path;
                    selected.Handler = null;
                }
                else
                {
                    // bitmaps must contain every path. The Dictionary indexer throws
                    // KeyNotFoundException for a missing key, and the second loop indexes it
                    // again.
                    LayoutBox box = BuildWord(path, bitmaps[path], gridSize);
                    Elements.Add(box);
                }
            }
            foreach (string path in paths)
            {
                Items.Add(path);
                ImageCache[path] = bitmaps[path];
            }
            if (notify)
            {
                RaiseLayoutChanged();
            }
        }

        /// <summary>
        /// Removes the items at the given indices along with every box showing one of those images.
        /// It returns without change for an empty list or too few items. After sorting, only the
        /// first and last indices are checked against Items.Count, which is enough to bound the
        /// whole list from above.
        /// </summary>
        public override void ApplyItems(ArrayList indices)
        {
            if (indices == null || indices.Count == 0 || Items == null || Items.Count <= ConstantTable.GetInt(23424))
            {
                return;
            }
            indices.Sort();
            if ((int)indices[ConstantTable.GetInt(23428)] >= Items.Count)
            {
                return;
            }
            if ((int)indices[indices.Count - ConstantTable.GetInt(23432)] >= Items.Count)
            {
                return;
            }
            ResetPan();
            // The paths are collected before anything is removed. Removing from Items inside the
            // index loop would shift the later indices.
            ArrayList removed = new ArrayList();
            foreach (int index in indices)
            {
                removed.Add(Items[index]);
            }
            foreach (string path in removed)
            {
                LayoutBox match;
                // Each pass removes the first box whose image is anywhere in the removed list, not
                // just the current path, and passes repeat until none is found. The first outer
                // iteration therefore clears all matching boxes, and later iterations find none.
                // An index given twice adds its path twice, so Items.Remove runs twice for it.
                do
                {
                    match = null;
                    foreach (LayoutBox box in Elements)
                    {
                        if (removed.Contains(box.ImagePath))
                        {
                            match = box;
                            break;
                        }
                    }
                    if (match != null)
                    {
                        Elements.Remove(match);
                    }
                } while (match != null);
                Items.Remove(path);
                ImageCache.Remove(path);
            }
        }

        /// <summary>
        /// Builds one DrawingVisual per element and adds them to container in list order, so later
        /// elements appear on top. After the elements it adds the active box's decorations and the
        /// drag label. When exporting with a worker and enough elements, progress is reported in
        /// the range that starts at progressStart and spans progressRange.
        /// </summary>
        public override void RenderLayer(ContainerVisual container, double width, double height, double viewTop, double viewHeight, bool exporting, BackgroundWorker worker, double progressStart, double progressRange)
        {
            if (Elements.Count <= ConstantTable.GetInt(23436))
            {
                return;
            }
            // When IsFlipped is set, a single DropShadowEffect is built and shared by every
            // element visual. shadowExtent keeps the larger shadow offset, which widens the
            // culling band used during export.
            DropShadowEffect shadow = null;
            double shadowExtent = ConstantTable.GetDouble(23440);
            if (IsFlipped)
            {
                shadow = new DropShadowEffect();
                shadow.BlurRadius = Margin * ConstantTable.GetDouble(23448) * (width / ConstantTable.GetDouble(23456));
                shadow.Opacity = ConstantTable.GetDouble(23464);
                double offsetX = Left * (width / ConstantTable.GetDouble(23472)) * ConstantTable.GetDouble(23480);
                double offsetY = MinWidth * (width / ConstantTable.GetDouble(23488)) * ConstantTable.GetDouble(23496);
                shadowExtent = offsetX > offsetY ? offsetX : offsetY;
                // Math.Atan2 returns radians, while DropShadowEffect.Direction is measured in
                // degrees, so the result is scaled by the table factor. ShadowDepth is the length
                // of the combined offset vector, for example 5 for offsets of 3 and 4.
                shadow.Direction = Math.Atan2(offsetY, offsetX) * ConstantTable.GetDouble(23504);
                shadow.ShadowDepth = Math.Sqrt(offsetX * offsetX + offsetY * offsetY);
                if (exporting)
                {
                    shadow.RenderingBias = (RenderingBias)ConstantTable.GetInt(23512);
                }
                else
                {
                    shadow.RenderingBias = (RenderingBias)ConstantTable.GetInt(23516);
                }
            }
            // opacity is set once before the loop and is not reset for each element. Once it has
            // changed, the element right after the active one and every later element are drawn
            // with the new value.
            double opacity = ConstantTable.GetDouble(23520);
            for (int index = ConstantTable.GetInt(23532); index < Elements.Count; index += ConstantTable.GetInt(23756))
            {
                if (worker != null && exporting && Elements.Count > ConstantTable.GetInt(23536))
                {
                    // Progress is interpolated over the element index. For example, a start of 20,
                    // a range of 50 and element 3 of 10 report 35.
                    worker.ReportProgress((int)(progressStart + progressRange * ((double)index / (double)Elements.Count)));
                }
                LayoutBox box = (LayoutBox)Elements[index];
                if (ActiveElement >= ConstantTable.GetInt(23540) && index != ActiveElement && index == ActiveElement + ConstantTable.GetInt(23544))
                {
                    if ((int)Cursor == ConstantTable.GetInt(23548) || (int)Cursor == ConstantTable.GetInt(23552) || IsSelecting)
                    {
                        if (!exporting)
                        {
                            opacity = ConstantTable.GetDouble(23556);
                        }
                    }
                }
                double boxWidth = width * box.Height;
                double boxHeight = boxWidth * (ConstantTable.GetDouble(23572) / GetAspectRatio(box));
                Rect bounds = MakeCenteredRect(boxWidth, boxHeight);
                double spacing = ComputeSpacing(width, height);
                Geometry shape = Logger.CreateShape(bounds, box.Placement);
                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext context = visual.RenderOpen())
                {
                    // Translate is pushed before rotate, so the shape and image are drawn centered
                    // on the origin, turned, and then moved to the Anchor. FindPlacementIndex
                    // inverts the same pair of transforms.
                    context.PushTransform(new TranslateTransform(width * box.Anchor.X, height * box.Anchor.Y));
                    context.PushTransform(new RotateTransform(box.Width * ConstantTable.GetDouble(23580)));
                    if (UsesPathGeometry())
                    {
                        Geometry outline = CreateOutline(bounds, spacing);
                        // The outline clip is skipped for the active element during the two
                        // table-listed cursor modes in the editor, so the image can show outside
                        // the outline while it is being adjusted. Export always clips.
                        if (ActiveElement != index || ((int)Cursor != ConstantTable.GetInt(23588) && (int)Cursor != ConstantTable.GetInt(23592)) || exporting)
                        {
                            context.PushClip(outline);
                        }
                        context.DrawGeometry(new SolidColorBrush(BorderColor), null, outline);
                    }
                    // While the active box is dragged in those modes in the editor, its border,
                    // clip and image are left out, so only the outline fill is drawn.
                    bool dragging = ActiveElement == index
                        && ((int)Cursor == ConstantTable.GetInt(23596) || (int)Cursor == ConstantTable.GetInt(23600))
                        && !exporting;
                    if (!dragging)
                    {
                        if (spacing > ConstantTable.GetDouble(23604))
                        {
                            Pen border = new Pen(new SolidColorBrush(BorderColor), ConstantTable.GetDouble(23612) * spacing);
                            context.DrawGeometry(null, border, shape);
                        }
                        context.PushClip(shape);
                        if (exporting)
                        {
                            // Export culling estimates the box's vertical reach from its Anchor
                            // plus spacing, a fraction of its diagonal and the shadow extent. The
                            // estimate holds at any rotation. The image is drawn only when that
                            // band overlaps the view band from viewTop to viewTop plus viewHeight,
                            // widened by the table margins.
                            double diagonal = Math.Sqrt(bounds.Width * bounds.Width + bounds.Height * bounds.Height);
                            double bottom = height * box.Anchor.Y + spacing + diagonal / ConstantTable.GetDouble(23620) + ConstantTable.GetDouble(23628) * shadowExtent;
                            double top = height * box.Anchor.Y - spacing - diagonal / ConstantTable.GetDouble(23636) - ConstantTable.GetDouble(23644) * shadowExtent;
                            if (!(bottom < viewTop - ConstantTable.GetDouble(23652) || top > viewTop + viewHeight + ConstantTable.GetDouble(23660)))
                            {
                                DrawImage(context, box.ImagePath, exporting, ConstantTable.GetInt(23668) != 0, bounds, box.Handler, ConstantTable.GetDouble(23672), ConstantTable.GetDouble(23680));
                            }
                        }
                        else
                        {
                            DrawImage(context, box.ImagePath, exporting, ConstantTable.GetInt(23688) != 0, bounds, box.Handler, ConstantTable.GetDouble(23692), ConstantTable.GetDouble(23700));
                        }
                    }
                }
                // Effect and opacity are set on the whole visual, so the shadow and fade apply to
                // the border and image together.
                if (IsFlipped)
                {
                    visual.Effect = shadow;
                }
                visual.Opacity = opacity;
                container.Children.Add(visual);
                // Placeholders get two dashed outlines on top of the shape, drawn in separate
                // visuals from the element, and the BaseImage prompt unless IsHidden is set. None
                // of this is drawn during export.
                if (box.IsPlaceholder() && !exporting)
                {
                    DrawingVisual outlineVisual = new DrawingVisual();
                    using (DrawingContext outlineContext = outlineVisual.RenderOpen())
                    {
                        outlineContext.PushTransform(new TranslateTransform(width * box.Anchor.X, height * box.Anchor.Y));
                        outlineContext.PushTransform(new RotateTransform(box.Width * ConstantTable.GetDouble(23708)));
                        Pen firstPen = new Pen(InstanceHolder05.Invoke(), ConstantTable.GetDouble(23716));
                        firstPen.DashStyle = ServiceHolder45.Invoke();
                        Pen secondPen = new Pen(Holder74.Invoke(), ConstantTable.GetDouble(23724));
                        secondPen.DashStyle = ServiceHolder45.Invoke();
                        outlineContext.DrawGeometry(null, firstPen, shape);
                        outlineContext.DrawGeometry(null, secondPen, shape);
                    }
                    container.Children.Add(outlineVisual);
                    if (!box.IsHidden)
                    {
                        Rect imageRect = ComputeImageRect(bounds);
                        RenderTo(imageRect, box.IsHovered, container);
                    }
                }
                // The selection frame is two strokes of the same shape with different pens, and it
                // is drawn only in the editor.
                if (!exporting && ActiveElement == index)
                {
                    DrawingVisual selectionVisual = new DrawingVisual();
                    using (DrawingContext selectionContext = selectionVisual.RenderOpen())
                    {
                        selectionContext.PushTransform(new TranslateTransform(width * box.Anchor.X, height * box.Anchor.Y));
                        selectionContext.PushTransform(new RotateTransform(box.Width * ConstantTable.GetDouble(23732)));
                        selectionContext.DrawGeometry(null, new Pen(InstanceHolder05.Invoke(), ConstantTable.GetDouble(23740)), shape);
                        selectionContext.DrawGeometry(null, new Pen(StaticHolder49.Invoke(), ConstantTable.GetDouble(23748)), shape);
                    }
                    container.Children.Add(selectionVisual);
                }
            }
            // Decorations for the active box. The delete and copy icons are drawn at the points
            // from UpdateCursorPoints. The paste icon is drawn centered on the box and turned with
            // it.
            if (ActiveElement >= ConstantTable.GetInt(23760) && !exporting)
            {
                LayoutBox active = (LayoutBox)Elements[ActiveElement];
                if (!IsSelecting || (int)Cursor == ConstantTable.GetInt(23764) || (int)Cursor == ConstantTable.GetInt(23768))
                {
                    Point deletePosition = BottomLeft;
                    // While an icon is being dragged, it follows the pointer by adding the drag
                    // delta from DragStart to DragEnd to its resting point.
                    if (IsSelecting && (int)Cursor == ConstantTable.GetInt(23772))
                    {
                        deletePosition.X = deletePosition.X + (DragEnd.X - DragStart.X);
                        deletePosition.Y = deletePosition.Y + (DragEnd.Y - DragStart.Y);
                    }
                    if (!IsSelecting || (int)Cursor == ConstantTable.GetInt(23776))
                    {
                        DrawingVisual deleteVisual = new DrawingVisual();
                        using (DrawingContext deleteContext = deleteVisual.RenderOpen())
                        {
                            deleteContext.DrawImage(DeleteIcon, new Rect(deletePosition.X, deletePosition.Y, DeleteIcon.Width, DeleteIcon.Height));
                        }
                        container.Children.Add(deleteVisual);
                    }
                    Point copyPosition = BottomRight;
                    if (IsSelecting && (int)Cursor == ConstantTable.GetInt(23780))
                    {
                        copyPosition.X = copyPosition.X + (DragEnd.X - DragStart.X);
                        copyPosition.Y = copyPosition.Y + (DragEnd.Y - DragStart.Y);
                    }
                    if (!IsSelecting || (int)Cursor == ConstantTable.GetInt(23784))
                    {
                        DrawingVisual copyVisual = new DrawingVisual();
                        using (DrawingContext copyContext = copyVisual.RenderOpen())
                        {
                            copyContext.DrawImage(CopyIcon, new Rect(copyPosition.X, copyPosition.Y, CopyIcon.Width, CopyIcon.Height));
                        }
                        container.Children.Add(copyVisual);
                    }
                    DrawingVisual pasteVisual = new DrawingVisual();
                    using (DrawingContext pasteContext = pasteVisual.RenderOpen())
                    {
                        pasteContext.PushTransform(new TranslateTransform(width * active.Anchor.X, height * active.Anchor.Y));
                        pasteContext.PushTransform(new RotateTransform(active.Width * ConstantTable.GetDouble(23788)));
                        Rect pasteRect = new Rect(-PasteIcon.Width / ConstantTable.GetDouble(23796), -PasteIcon.Height / ConstantTable.GetDouble(23804), PasteIcon.Width, PasteIcon.Height);
                        pasteContext.DrawImage(PasteIcon, pasteRect);
                    }
                    container.Children.Add(pasteVisual);
                }
            }
            // In the table's cursor mode during a drag, a label near the pointer shows a number
            // derived from wrapIndex, which AngleToIndex set, together with a string from the
            // table.
            if (!exporting && IsSelecting && (int)Cursor == ConstantTable.GetInt(23812))
            {
                string label = ((ConstantTable.GetInt(23816) - wrapIndex) % ConstantTable.GetInt(23820)) + StringTable.Get(30807);
                DrawingVisual labelVisual = new DrawingVisual();
                using (DrawingContext labelContext = labelVisual.RenderOpen())
                {
                    FormattedText text = new FormattedText(label, ServiceHolder85.Invoke(), (FlowDirection)ConstantTable.GetInt(23824), new Typeface(StringTable.Get(30575)), ConstantTable.GetDouble(23828), ServiceHolder112.Invoke());
                    labelContext.DrawText(text, new Point(DragEnd.X + ConstantTable.GetDouble(23836), DragEnd.Y - ConstantTable.GetDouble(23844)));
                }
                container.Children.Add(labelVisual);
            }
        }

        /// <summary>
        /// Randomizes the layout again: every non-placeholder box gets a new Anchor, size and angle
        /// from BuildWord. Only those three values are copied, so the image path, Handler,
        /// Placement and list order stay the same. The grid size comes from the element count, not
        /// the item count.
        /// </summary>
        public override void ClearSelection()
        {
            ResetPan();
            if (Items.Count <= ConstantTable.GetInt(23852))
            {
                return;
            }
            int gridSize = CeilingSquareRoot(Elements.Count);
            for (int index = ConstantTable.GetInt(23856); index < Elements.Count; index += ConstantTable.GetInt(23868))
            {
                LayoutBox box = (LayoutBox)Elements[index];
                if (!box.IsPlaceholder())
                {
                    // BuildWord is called only for its random values, and the LayoutBox it returns
                    // is discarded after the copy.
                    LayoutBox fresh = BuildWord(box.ImagePath, LoadBitmap(box.ImagePath, ConstantTable.GetInt(23860) != 0, ConstantTable.GetInt(23864)), gridSize);
                    box.Anchor = fresh.Anchor;
                    box.Height = fresh.Height;
                    box.Width = fresh.Width;
                }
            }
        }

        public void ResetAngles()
        {
            foreach (LayoutBox box in Elements)
            {
                box.Width = ConstantTable.GetDouble(23872);
            }
        }

        /// <summary>
        /// Scales every box so that all of them share one diagonal, set from the smallest and
        /// largest diagonals. The diagonal is linear in Height, so multiplying Height by target
        /// over diagonal makes the new diagonal equal the target. For example, diagonals of 100 and
        /// 300 give a sum of 400, divided by the table value, as the common target.
        /// </summary>
        public void NormalizeSizes()
        {
            double smallest = ConstantTable.GetDouble(23880);
            double largest = ConstantTable.GetDouble(23888);
            foreach (LayoutBox box in Elements)
            {
                double boxWidth = LastTicks * box.Height;
                double boxHeight = boxWidth * (ConstantTable.GetDouble(23896) / GetAspectRatio(box));
                double diagonal = Math.Sqrt(boxWidth * boxWidth + boxHeight * boxHeight);
                if (diagonal < smallest)
                {
                    smallest = diagonal;
                }
                if (diagonal > largest)
                {
                    largest = diagonal;
                }
            }
            double average = (smallest + largest) / ConstantTable.GetDouble(23904);
            foreach (LayoutBox box in Elements)
            {
                double boxWidth = LastTicks * box.Height;
                double boxHeight = boxWidth * (ConstantTable.GetDouble(23912) / GetAspectRatio(box));
                double diagonal = Math.Sqrt(boxWidth * boxWidth + boxHeight * boxHeight);
                box.Height = box.Height * (average / diagonal);
            }
        }

        public void EnlargeWords()
        {
            foreach (LayoutBox box in Elements)
            {
                box.Height = box.Height * ConstantTable.GetDouble(23920);
            }
        }

        public void ShrinkWords()
        {
            foreach (LayoutBox box in Elements)
            {
                box.Height = box.Height * ConstantTable.GetDouble(23928);
            }
        }

        /// <summary>
        /// Lays the boxes out on a shuffled grid, one per cell, resetting each box's size to fit
        /// its cell and its angle to the default rotation. Indexing cells by element index requires
        /// ComputeGrid to return at least as many cells as there are elements. Otherwise the list
        /// indexer throws.
        /// </summary>
        public void ArrangeInGrid()
        {
            if (Elements.Count > ConstantTable.GetInt(23936))
            {
                ResetPan();
                GridSize grid = Logger.ComputeGrid(LastTicks, CreatedTicks, ConstantTable.GetInt(23940), ConstantTable.GetInt(23944), Elements.Count);
                double columns = grid.Columns;
                double rows = grid.Rows;
                // The width of a cell divides by rows, and the x position reads cell.Rows, so both
                // use the same field of GridSize. The same holds for cellHeight, columns and
                // cell.Columns.
                double cellWidth = LastTicks * ConstantTable.GetDouble(23948) / rows;
                double cellHeight = CreatedTicks * ConstantTable.GetDouble(23956) / columns;
                List<GridSize> cells = new List<GridSize>((int)(columns * rows));
                for (int column = ConstantTable.GetInt(23964); column < columns; column += ConstantTable.GetInt(23976))
                {
                    for (int row = ConstantTable.GetInt(23968); row < rows; row += ConstantTable.GetInt(23972))
                    {
                        cells.Add(new GridSize(column, row));
                    }
                }
                cells = Logger.Shuffle<GridSize>(cells);
                for (int index = ConstantTable.GetInt(23980); index < Elements.Count; index += ConstantTable.GetInt(24008))
                {
                    LayoutBox box = (LayoutBox)Elements[index];
                    GridSize cell = cells[index];
                    box.Anchor = new Point((cell.Rows + ConstantTable.GetDouble(23984)) * cellWidth / LastTicks, (cell.Columns + ConstantTable.GetDouble(23992)) * cellHeight / CreatedTicks);
                    double scale;
                    // A box wider than its cell fills the cell's width. Otherwise its height fills
                    // the cell, with width equal to cellHeight times the aspect ratio. For
                    // example, a 200 by 100 cell has a ratio of 2, so an image with a ratio of 3
                    // is limited by width.
                    if (GetAspectRatio(box) > cellWidth / cellHeight)
                    {
                        scale = cellWidth / LastTicks;
                    }
                    else
                    {
                        scale = cellHeight * GetAspectRatio(box) / LastTicks;
                    }
                    scale *= ConstantTable.GetDouble(24000);
                    box.Height = scale;
                    box.Width = GetDefaultRotation();
                }
            }
        }

        /// <summary>
        /// When the active box's image is still in Items, it is removed through ApplyItems, which
        /// also removes every box showing that image. Otherwise a placeholder box is removed on its
        /// own, and any other state throws.
        /// </summary>
        public override void Refresh()
        {
            if (ActiveElement >= ConstantTable.GetInt(24012))
            {
                int itemIndex = Items.IndexOf(((LayoutBox)Elements[ActiveElement]).ImagePath);
                if (itemIndex >= ConstantTable.GetInt(24016))
                {
                    ArrayList indices = new ArrayList();
                    indices.Add(itemIndex);
                    ApplyItems(indices);
                    SetPanX();
                    return;
                }
                // ActiveElement is captured before ResetPan, because the index is still needed
                // after that call.
                int current = ActiveElement;
                ResetPan();
                LayoutItem item = (LayoutItem)Elements[current];
                if (item.IsPlaceholder())
                {
                    Elements.RemoveAt(current);
                    return;
                }
                throw InstanceHolder25.Invoke(StringTable.Get(30810));
            }
        }

        /// <summary>
        /// Opens a CellOverlay for editing the active box's image. It passes the bitmap, aspect
        /// ratio and current Handler, plus a flag chosen from the box's Placement. Placeholders are
        /// skipped because they have no image.
        /// </summary>
        public override void UpdateLayout2()
        {
            if (ActiveElement >= ConstantTable.GetInt(24020))
            {
                LayoutBox box = (LayoutBox)Elements[ActiveElement];
                if (!box.IsPlaceholder())
                {
                    bool isFixedShape;
                    if ((int)box.Placement == ConstantTable.GetInt(24024))
                    {
                        isFixedShape = ConstantTable.GetInt(24028) != 0;
                    }
                    else
                    {
                        isFixedShape = ConstantTable.GetInt(24032) != 0;
                    }
                    CellOverlay overlay = new CellOverlay();
                    overlay.Owner = ActiveTool;
                    overlay.Open(LoadBitmap(box.ImagePath, ConstantTable.GetInt(24036) != 0, ConstantTable.GetInt(24040)), GetAspectRatio(box), box.Handler, isFixedShape, box.Placement, null);
                }
            }
        }

        /// <summary>
        /// Stores the overlay's result on the active box. A placeholder keeps its Thickness and
        /// only has its Handler cleared.
        /// </summary>
        public override void SetCallback(double thickness, CallbackHandler handler)
        {
            if (ActiveElement >= ConstantTable.GetInt(24044))
            {
                LayoutBox box = (LayoutBox)Elements[ActiveElement];
                if (!box.IsPlaceholder())
                {
                    box.Thickness = thickness;
                    box.Handler = handler;
                    return;
                }
                box.Handler = null;
            }
        }

        /// <summary>
        /// Returns the active box to the table's default Thickness with no Handler, so
        /// GetAspectRatio and drawing fall back to their defaults.
        /// </summary>
        public override void ClearCallback()
        {
            if (ActiveElement >= ConstantTable.GetInt(24048))
            {
                LayoutBox box = (LayoutBox)Elements[ActiveElement];
                box.Thickness = ConstantTable.GetDouble(24052);
                box.Handler = null;
            }
        }

        /// <summary>
        /// For the table's Placement value, gives a non-placeholder active box a random Thickness
        /// and a new CallbackHandler built from two Logger samples and a table value.
        /// </summary>
        public void SetStartAnchor()
        {
            if (ActiveElement >= ConstantTable.GetInt(24060))
            {
                LayoutBox box = (LayoutBox)Elements[ActiveElement];
                if ((int)box.Placement == ConstantTable.GetInt(24064) && !box.IsPlaceholder())
                {
                    box.Thickness = ConstantTable.GetDouble(24068) + Logger.NextRandom(ConstantTable.GetInt(24076)) / ConstantTable.GetDouble(24080);
                    box.Handler = new CallbackHandler(Logger.NextSample() / ConstantTable.GetDouble(24088) + ConstantTable.GetDouble(24096), Logger.NextSample() / ConstantTable.GetDouble(24104) + ConstantTable.GetDouble(24112), ConstantTable.GetDouble(24120));
                }
            }
        }

        /// <summary>
        /// Moves the active box to the end of Elements, so it is drawn last and FindPlacementIndex
        /// hits it first. ActiveElement then follows it to its new index.
        /// </summary>
        public void RemoveCurrent()
        {
            if (ActiveElement >= ConstantTable.GetInt(24128))
            {
                LayoutBox box = (LayoutBox)Elements[ActiveElement];
                Elements.RemoveAt(ActiveElement);
                Elements.Add(box);
                ActiveElement = Elements.Count - ConstantTable.GetInt(24132);
            }
        }

        /// <summary>
        /// Takes the active box out and inserts it at the table position, then selects that
        /// position so ActiveElement still points at the same box.
        /// </summary>
        public void PushToFront()
        {
            if (ActiveElement >= ConstantTable.GetInt(24136))
            {
                LayoutBox box = (LayoutBox)Elements[ActiveElement];
                Elements.RemoveAt(ActiveElement);
                Elements.Insert(ConstantTable.GetInt(24140), box);
                ActiveElement = ConstantTable.GetInt(24144);
            }
        }

        /// <summary>
        /// Detaches the image from the active box and removes it from Items and ImageCache, leaving
        /// the box in place. The ratio is read before ImagePath is cleared, because GetAspectRatio
        /// may need that path to load the bitmap. For the table's Placement value it is kept in
        /// Thickness.
        /// </summary>
        public void CommitWord()
        {
            if (ActiveElement >= ConstantTable.GetInt(24148))
            {
                LayoutBox box = (LayoutBox)Elements[ActiveElement];
                if (!box.IsPlaceholder())
                {
                    double aspectRatio = GetAspectRatio(box);
                    string path = box.ImagePath;
                    box.ImagePath = null;
                    box.Handler = null;
                    if ((int)box.Placement == ConstantTable.GetInt(24152))
                    {
                        box.Thickness = aspectRatio;
                    }
                    Items.Remove(path);
                    ImageCache.Remove(path);
                }
            }
        }

        /// <summary>
        /// The methods from here to NudgeRight each change only the active box, and do nothing when
        /// no element is active. They set or adjust its angle in Width, multiply its size in
        /// Height, or move its normalized Anchor by a fixed table step.
        /// </summary>
        public void ZeroAngle()
        {
            if (ActiveElement >= ConstantTable.GetInt(24156))
            {
                LayoutBox box = (LayoutBox)Elements[ActiveElement];
                box.Width = ConstantTable.GetDouble(24160);
            }
        }

        public void ReduceWeight()
        {
            if (ActiveElement >= ConstantTable.GetInt(24168))
            {
                LayoutBox box = (LayoutBox)Elements[ActiveElement];
                box.Height = box.Height * ConstantTable.GetDouble(24172);
            }
        }

        public void IncreaseWeight()
        {
            if (ActiveElement >= ConstantTable.GetInt(24180))
            {
                LayoutBox box = (LayoutBox)Elements[ActiveElement];
                box.Height = box.Height * ConstantTable.GetDouble(24184);
            }
        }

        public void IncreaseAngle()
        {
            if (ActiveElement >= ConstantTable.GetInt(24192))
            {
                LayoutBox box = (LayoutBox)Elements[ActiveElement];
                box.Width = box.Width + ConstantTable.GetDouble(24196);
            }
        }

        public void DecreaseAngle()
        {
            if (ActiveElement >= ConstantTable.GetInt(24204))
            {
                LayoutBox box = (LayoutBox)Elements[ActiveElement];
                box.Width = box.Width - ConstantTable.GetDouble(24208);
            }
        }

        public void NudgeDown()
        {
            if (ActiveElement >= ConstantTable.GetInt(24216))
            {
                LayoutBox box = (LayoutBox)Elements[ActiveElement];
                box.Anchor = new Point(box.Anchor.X, box.Anchor.Y + ConstantTable.GetDouble(24220));
            }
        }

        public void NudgeUp()
        {
            if (ActiveElement >= ConstantTable.GetInt(24228))
            {
                LayoutBox box = (LayoutBox)Elements[ActiveElement];
                box.Anchor = new Point(box.Anchor.X, box.Anchor.Y - ConstantTable.GetDouble(24232));
            }
        }

        public void NudgeLeft()
        {
            if (ActiveElement >= ConstantTable.GetInt(24240))
            {
                LayoutBox box = (LayoutBox)Elements[ActiveElement];
                box.Anchor = new Point(box.Anchor.X - ConstantTable.GetDouble(24244), box.Anchor.Y);
            }
        }

        public void NudgeRight()
        {
            if (ActiveElement >= ConstantTable.GetInt(24252))
            {
                LayoutBox box = (LayoutBox)Elements[ActiveElement];
                box.Anchor = new Point(box.Anchor.X + ConstantTable.GetDouble(24256), box.Anchor.Y);
            }
        }

        /// <summary>
        /// Decides what a press does. First it checks whether DragStart hits the copy or delete
        /// icon, which sets Cursor to a drag mode. Otherwise it hit-tests the boxes to select one
        /// or to pan. It also saves the values that OnMouseMove and OnMouseUp need.
        /// </summary>
        public override void OnMouseDown(PreviewHost host, Point point, double width, double height, MouseButtonEventArgs args)
        {
            IsSelecting = ConstantTable.GetInt(24264) != 0;
            Cursor = (StepCode)ConstantTable.GetInt(24268);
            if (ActiveElement >= ConstantTable.GetInt(24272))
            {
                Rect hitArea = new Rect(BottomRight.X, BottomRight.Y, CopyIcon.Width, CopyIcon.Height);
                // DragStart is used here, not point, so these icon tests depend on the press
                // position being recorded before this call.
                if (hitArea.Contains(DragStart))
                {
                    Cursor = (StepCode)ConstantTable.GetInt(24276);
                    host.Cursor = ServiceHolder98.Invoke();
                }
                else
                {
                    hitArea = new Rect(BottomLeft.X, BottomLeft.Y, DeleteIcon.Width, DeleteIcon.Height);
                    if (hitArea.Contains(DragStart))
                    {
                        Cursor = (StepCode)ConstantTable.GetInt(24280);
                        // Saves the box's angle at the start of the drag in Scale. OnMouseMove
                        // adds the pointer's change to this saved value, so the angle does not
                        // drift from repeated additions.
                        Scale = ((LayoutBox)Elements[ActiveElement]).Width;
                        host.Cursor = ServiceHolder98.Invoke();
                    }
                }
            }
            if ((int)Cursor != ConstantTable.GetInt(24284) && (int)Cursor != ConstantTable.GetInt(24288) && (int)Cursor != ConstantTable.GetInt(24292) && (int)Cursor != ConstantTable.GetInt(24296))
            {
                int index = FindPlacementIndex(point, width, height);
                if (index < ConstantTable.GetInt(24300))
                {
                    SetPanX();
                }
                else if (args.ClickCount == ConstantTable.GetInt(24304))
                {
                    // Clicking the already-active box while a table-listed key is held pans
                    // instead of selecting again. Clicking any other box selects it and moves the
                    // icons to it.
                    if (ActiveElement == index && (Keyboard.IsKeyDown((Key)ConstantTable.GetInt(24308)) || Keyboard.IsKeyDown((Key)ConstantTable.GetInt(24312))))
                    {
                        SetPanX();
                    }
                    else
                    {
                        SetPanY();
                        ActiveElement = index;
                        UpdateCursorPoints(width, height);
                        host.Cursor = ServiceHolder98.Invoke();
                    }
                }
            }
            // Saves the active box's current zoom so that a zoom drag can scale it relative to
            // where it started.
            if (ActiveElement >= ConstantTable.GetInt(24320))
            {
                LayoutItem item = (LayoutItem)Elements[ActiveElement];
                if (item.Handler != null)
                {
                    Rotation = item.Handler.Zoom;
                }
            }
            // Saves the placeholder image that was pressed, if any. OnMouseUp selects it only if
            // the release lands on the same one.
            State = FindFallbackIndex(point, width, height);
        }

        /// <summary>
        /// Adds or subtracts fullTurn until the angle is in range, then quantizes it to a step
        /// index and sets wrapsAround and wrapIndex. Angles outside the table band return the fixed
        /// fallback index. Inside the band the step is the angle divided and then multiplied by
        /// table values, truncated toward zero by the int cast.
        /// </summary>
        public int AngleToIndex(double angle)
        {
            double fullTurn = ConstantTable.GetDouble(24324);
            while (angle < ConstantTable.GetDouble(24332))
            {
                angle += fullTurn;
            }
            while (angle >= fullTurn)
            {
                angle -= fullTurn;
            }
            if (angle < ConstantTable.GetDouble(24340) || angle > ConstantTable.GetDouble(24348))
            {
                wrapsAround = ConstantTable.GetInt(24356) != 0;
                wrapIndex = ConstantTable.GetInt(24360);
                return ConstantTable.GetInt(24364);
            }
            wrapsAround = ConstantTable.GetInt(24368) != 0;
            wrapIndex = (int)(angle / ConstantTable.GetDouble(24372) * ConstantTable.GetDouble(24380));
            return wrapIndex;
        }

        /// <summary>
        /// Applies the drag for the current Cursor mode to the active box. The modes are rotate,
        /// resize, image pan or zoom through the box's CallbackHandler, and otherwise moving the
        /// box. Each branch returns, so only one edit happens per move.
        /// </summary>
        public override void OnMouseMove(PreviewHost host, Point point, double width, double height)
        {
            IsSelecting = ConstantTable.GetInt(24388) != 0;
            if (ActiveElement >= ConstantTable.GetInt(24392))
            {
                LayoutBox box = (LayoutBox)Elements[ActiveElement];
                if ((int)Cursor == ConstantTable.GetInt(24396))
                {
                    Point center = new Point(box.Anchor.X * width, box.Anchor.Y * height);
                    double startAngle = Distance(center, DragStart);
                    double currentAngle = Distance(center, DragEnd);
                    // The new angle is the angle saved at mouse-down plus the change between the
                    // start and current measurements. Quantizing it with AngleToIndex makes
                    // rotation snap to steps and updates the label.
                    double angle = Scale + (startAngle - currentAngle);
                    int step = AngleToIndex(angle);
                    box.Width = step * ConstantTable.GetDouble(24400) / ConstantTable.GetDouble(24408);
                    return;
                }
                if ((int)Cursor == ConstantTable.GetInt(24416))
                {
                    Point center = new Point(box.Anchor.X * width, box.Anchor.Y * height);
                    double previousDistance = Logger.Distance(center, EndPoint);
                    double currentDistance = Logger.Distance(center, DragEnd);
                    // Resizes by the ratio of the pointer's distance from the center now to its
                    // previous distance. For example, going from 100 to 120 pixels multiplies
                    // Height by 1.2.
                    box.Height = box.Height * (currentDistance / previousDistance);
                    return;
                }
                if (((int)Cursor == ConstantTable.GetInt(24420) && IsFlipAllowed()) || ((int)Cursor == ConstantTable.GetInt(24424) && IsRotationAllowed()))
                {
                    if (!box.IsPlaceholder())
                    {
                        // Rotates the screen-space drag by the box angle into the box's own axes,
                        // so panning follows the image as it is displayed.
                        double deltaX = (DragEnd.X - EndPoint.X) * Math.Cos(box.Width) + (DragEnd.Y - EndPoint.Y) * Math.Sin(box.Width);
                        double deltaY = -(DragEnd.X - EndPoint.X) * Math.Sin(box.Width) + (DragEnd.Y - EndPoint.Y) * Math.Cos(box.Width);
                        CallbackHandler handler = box.Handler;
                        BitmapImage bitmap = LoadBitmap(box.ImagePath, ConstantTable.GetInt(24428) != 0, ConstantTable.GetInt(24432));
                        // A box without a Handler gets one fitted to its bitmap and aspect ratio,
                        // and its zoom becomes the new base for this drag.
                        if (handler == null)
                        {
                            handler = CallbackHandler.Create(bitmap, GetAspectRatio(box), ConstantTable.GetDouble(24436));
                            Rotation = handler.Zoom;
                        }
                        if (handler.Fit(bitmap, GetAspectRatio(box), ConstantTable.GetDouble(24444)))
                        {
                            Rotation = handler.Zoom;
                        }
                        double boxWidth = width * box.Height;
                        double boxHeight = boxWidth * (ConstantTable.GetDouble(24452) / GetAspectRatio(box));
                        if ((int)Cursor == ConstantTable.GetInt(24460))
                        {
                            handler.Pan(bitmap, boxWidth, boxHeight, deltaX, deltaY);
                        }
                        else if ((int)Cursor == ConstantTable.GetInt(24464))
                        {
                            Point center = new Point(box.Anchor.X * width, box.Anchor.Y * height);
                            double startDistance = Logger.Distance(center, DragStart);
                            double currentDistance = Logger.Distance(center, DragEnd);
                            // Moving the pointer toward the center raises the zoom. For example,
                            // going from 100 to 50 pixels doubles the base zoom, which is then
                            // capped at the table maximum.
                            double zoom = Rotation * (startDistance / currentDistance);
                            if (zoom > ConstantTable.GetDouble(24468))
                            {
                                zoom = ConstantTable.GetDouble(24476);
                            }
                            handler.Zoom = zoom;
                        }
                        // A second fit against the box's pixel size keeps the result within
                        // bounds. If the handler changes, Rotation is updated so the next move
                        // starts from the fitted zoom.
                        if (handler.Fit(bitmap, boxWidth, boxHeight))
                        {
                            Rotation = handler.Zoom;
                        }
                        box.Handler = handler;
                        return;
                    }
                }
                // Moves the box by the pointer change since EndPoint, as a fraction of the canvas.
                // For example, 30 pixels on a 600-pixel-wide canvas moves Anchor.X by 0.05.
                double moveX = (DragEnd.X - EndPoint.X) / width;
                double moveY = (DragEnd.Y - EndPoint.Y) / height;
                box.Anchor = new Point(box.Anchor.X + moveX, box.Anchor.Y + moveY);
            }
        }

        /// <summary>
        /// Ends the drag. It restores the host cursor, places the icons beside the box's possibly
        /// moved position, and resets Cursor. If the press and release land on the same placeholder
        /// image, that element is selected through ActiveTool. State is cleared afterwards so the
        /// next release cannot reuse it.
        /// </summary>
        public override void OnMouseUp(PreviewHost host, Point point, double width, double height, MouseButtonEventArgs args)
        {
            IsSelecting = ConstantTable.GetInt(24484) != 0;
            if (ActiveElement >= ConstantTable.GetInt(24488))
            {
                host.Cursor = InstanceHolder30.Invoke();
                UpdateCursorPoints(width, height);
            }
            Cursor = (StepCode)ConstantTable.GetInt(24492);
            if (State >= ConstantTable.GetInt(24496))
            {
                if (State == FindFallbackIndex(point, width, height))
                {
                    ActiveTool.SelectElement(State);
                }
            }
            State = ConstantTable.GetInt(24500);
        }
    }
}
