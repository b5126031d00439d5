/*
 * Implements a free-form photo collage in which each picture is a PipeSection placed by a center
 * in fractions of the canvas size, a width given as a fraction of the canvas width (Spacing) and a
 * rotation in radians (Radius). PhotoItems holds the pictures in z-order: RenderLayers draws them
 * from first to last, and the hit tests search from last to first, so the topmost picture wins.
 * Mouse handling runs OnMouseDown, then OnMouseMove repeatedly, then OnMouseUp. The press picks a
 * drag mode and stores baselines in PatternScaleX and PatternScaleY, which the moves read back.
 * Loading, removing and single-step edits keep PhotoItems, ImageKeys and ImageCache in step, while
 * subclasses supply the shape, the starting angle and an optional custom outline.
 */
#region Main namespaces
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
#endregion

namespace Collage
{
    /// <summary>
    /// Base for arrangements whose pictures are PipeSection items; the abstract members let each
    /// subclass decide shape, starting angle, outline and which crop drags are allowed.
    /// </summary>
    internal abstract class PhotoArrangement : CollageCanvas
    {
        /// <summary>
        /// Set by NormalizeAngleDegrees: true when the last angle lay within 0.8 degrees of a full
        /// turn and was snapped to zero, false otherwise.
        /// </summary>
        public bool AngleOutOfRange;
        /// <summary>
        /// Whole-degree angle from the last NormalizeAngleDegrees call, from 0 to 359; during a
        /// rotate drag RenderLayers shows it as (360 - value) % 360.
        /// </summary>
        public int SnapAngleDegrees;

        /// <summary>
        /// Gates the crop-shift drag (Pan) in OnMouseMove; when false, that drag moves the
        /// picture instead.
        /// </summary>
        public abstract bool CanResizeWidth();

        /// <summary>
        /// Gates the crop-zoom drag (Zoom) in the same way.
        /// </summary>
        public abstract bool CanResizeHeight();

        /// <summary>
        /// When true, HitTestPicture uses CreateCustomGeometry as the hit area, and RenderLayers
        /// fills that geometry and clips to it in addition to the shape outline.
        /// </summary>
        public abstract bool HasCustomGeometry();

        /// <summary>
        /// Shape that CreatePicture gives to every new picture.
        /// </summary>
        public abstract OffsetIndex GetShape();

        /// <summary>
        /// Starting rotation in radians, used by CreatePicture and again by ArrangeInGrid, which
        /// resets every picture's Radius to it.
        /// </summary>
        public abstract double GetInitialAngle();

        /// <summary>
        /// Must return the outline in the picture's local, centered coordinates: rect comes from
        /// CreateCenteredRect and strokeWidth from ComputeStrokeWidth.
        /// </summary>
        public abstract Geometry CreateCustomGeometry(Rect rect, double strokeWidth);

        /// <summary>
        /// Called by LoadItems only when PhotoItems was empty before the batch was added.
        /// </summary>
        public abstract void OnFirstItemsAdded();

        /// <summary>
        /// Scales the collage-wide Spacing by the canvas diagonal and 0.2 * 0.4 = 0.08. For a
        /// 3000×4000 canvas (diagonal 5000) and a Spacing of 0.01 this gives 4.0. A Spacing of zero
        /// gives 0, which makes RenderLayers skip the border stroke.
        /// </summary>
        public double ComputeStrokeWidth(double canvasWidth, double canvasHeight)
        {
            double result = Spacing * Math.Sqrt(canvasWidth * canvasWidth + canvasHeight * canvasHeight) * 0.2 * 0.4;
            return result;
        }

        /// <summary>
        /// Returns the smallest integer whose square is greater than value, which is one more than
        /// the floor of the square root. For example, 5 gives 3 and 4 also gives 3, because 3*3 = 9
        /// is the first square above 4. Zero or a negative value gives 1.
        /// </summary>
        public int CeilingSquareRoot(int value)
        {
            int result = 1;
            while (result * result <= value)
            {
                result++;
            }
            return result;
        }

        /// <summary>
        /// Returns the index of the topmost picture whose outline contains position, or -1. The
        /// search walks PhotoItems backwards because later items are drawn on top.
        /// </summary>
        public int HitTestPicture(Point position, double canvasWidth, double canvasHeight)
        {
            int index = PhotoItems.Count - 1;
            while (index >= 0)
            {
                PipeSection section = (PipeSection)PhotoItems[index];
                // Rotate first, then translate: this is the same mapping RenderLayers builds by
                // pushing the translate and then the rotate. The inverse therefore turns a canvas
                // point into the picture's own centered, unrotated coordinates.
                TransformGroup item = new TransformGroup();
                item.Children.Add(new RotateTransform(section.Radius * 57.29577951308232));
                item.Children.Add(new TranslateTransform(canvasWidth * section.Center.X, canvasHeight * section.Center.Y));
                Point point = item.Inverse.Transform(position);
                double width = canvasWidth * section.Spacing;
                // GetAspectRatio is width over height, so the height is the width divided by it; a
                // Spacing of 0.25 on an 800-wide canvas with ratio 2 gives 200×100.
                double height = width * (1.0 / GetAspectRatio(section));
                Rect bounds = CreateCenteredRect(width, height);
                Geometry geometry;
                if (HasCustomGeometry())
                {
                    double strokeWidth = ComputeStrokeWidth(canvasWidth, canvasHeight);
                    geometry = CreateCustomGeometry(bounds, strokeWidth);
                }
                else
                {
                    geometry = GeometryHelper.CreateShapeGeometry(bounds, section.Shape);
                }
                // Uses the filled area, so a press inside the outline counts even where no stroke
                // is drawn.
                if (geometry.FillContains(point))
                {
                    return index;
                }
                index--;
            }
            return -1;
        }

        /// <summary>
        /// Like HitTestPicture, but it matches only empty slots, and only when position falls
        /// inside the picker rectangle centered in the slot. OnMouseDown and OnMouseUp both call
        /// it, so the picker opens only when the same slot is hit on press and on release.
        /// </summary>
        public int HitTestPictureFrame(Point position, double canvasWidth, double canvasHeight)
        {
            int index = PhotoItems.Count - 1;
            while (index >= 0)
            {
                PipeSection section = (PipeSection)PhotoItems[index];
                TransformGroup item = new TransformGroup();
                item.Children.Add(new RotateTransform(section.Radius * 57.29577951308232));
                item.Children.Add(new TranslateTransform(canvasWidth * section.Center.X, canvasHeight * section.Center.Y));
                Point point = item.Inverse.Transform(position);
                double width = canvasWidth * section.Spacing;
                double height = width * (1.0 / GetAspectRatio(section));
                Rect bounds = CreateCenteredRect(width, height);
                // The bounds test runs before CenterBitmapRect, so points outside the slot's
                // rectangle are rejected before the picker rectangle is even built.
                if (section.IsPathEmpty() && bounds.Contains(point))
                {
                    Rect rect = CenterBitmapRect(bounds);
                    if (rect.Contains(point))
                    {
                        return index;
                    }
                }
                index--;
            }
            return -1;
        }

        /// <summary>
        /// Centers a rectangle the size of ImagePickerPressed inside bounds, but only when bounds
        /// is more than 10 px larger in both directions. For example, with bounds 200×150 and a
        /// 64×64 picker, the result starts at X + 68 and Y + 43. Otherwise it returns a zero-size
        /// rectangle at the origin.
        /// </summary>
        public Rect CenterBitmapRect(Rect bounds)
        {
            if (bounds.Width > (double)ImagePickerPressed.Width + 10.0 && bounds.Height > (double)ImagePickerPressed.Height + 10.0)
            {
                return new Rect(bounds.X + 0.5 * bounds.Width - 0.5 * (double)ImagePickerPressed.Width, bounds.Y + 0.5 * bounds.Height - 0.5 * (double)ImagePickerPressed.Height, (double)ImagePickerPressed.Width, (double)ImagePickerPressed.Height);
            }
            return new Rect(0.0, 0.0, 0.0, 0.0);
        }

        /// <summary>
        /// Places the four handle icons in a horizontal row through the selected picture's center,
        /// 80, 112, 144 and 176 px away from it. Each icon is vertically centered on that center.
        /// The row does not follow the picture's rotation. The method does nothing when there is no
        /// selection.
        /// </summary>
        public void PositionControlHandles(double canvasWidth, double canvasHeight)
        {
            if (SelectedImageIndex < 0)
            {
                return;
            }
            PipeSection section = (PipeSection)PhotoItems[SelectedImageIndex];
            Point center = new Point(section.Center.X * canvasWidth, section.Center.Y * canvasHeight);
            // Handles go to the right unless the center is within 220 px of the right edge, where
            // they are mirrored to the left. For example, on a 1000-wide canvas a center at X 850
            // puts the scale icon at 770 and the zoom icon at 674.
            if (center.X < canvasWidth - 220.0)
            {
                ScaleIconPosition = new Point(center.X + 80.0, center.Y - (double)ScaleIcon.Height / 2.0);
                RotateIconPosition = new Point(center.X + 112.0, center.Y - (double)RotateIcon.Height / 2.0);
                TranslateIconPosition = new Point(center.X + 144.0, center.Y - (double)CropTranslateIcon.Height / 2.0);
                ZoomIconPosition = new Point(center.X + 176.0, center.Y - (double)CropZoomIcon.Height / 2.0);
            }
            else
            {
                ScaleIconPosition = new Point(center.X - 80.0, center.Y - (double)ScaleIcon.Height / 2.0);
                RotateIconPosition = new Point(center.X - 112.0, center.Y - (double)RotateIcon.Height / 2.0);
                TranslateIconPosition = new Point(center.X - 144.0, center.Y - (double)CropTranslateIcon.Height / 2.0);
                ZoomIconPosition = new Point(center.X - 176.0, center.Y - (double)CropZoomIcon.Height / 2.0);
            }
        }

        /// <summary>
        /// Random normalized coordinate: 0.1 plus a hundredth of NextRandom(80). CreatePicture uses
        /// it for both the X and Y of a new center.
        /// </summary>
        public double GetRandomSpacing()
        {
            return 0.1 + (double)GeometryHelper.NextRandom(80) / 100.0;
        }

        public override void OnInitialize()
        {
            base.OnInitialize();
        }

        public override Dictionary<object, object> WriteSaveData(Dictionary<object, object> data, bool includeImages)
        {
            base.WriteSaveData(data, includeImages);
            return data;
        }

        public override void ReadSaveData(Dictionary<object, object> data)
        {
            base.ReadSaveData(data);
        }

        /// <summary>
        /// Every item this arrangement creates is a PipeSection, and the casts throughout the class
        /// depend on that.
        /// </summary>
        public override PictureItem CreatePhotoItem()
        {
            return new PipeSection();
        }

        /// <summary>
        /// Returns width over height. A free rectangle (Shape Minus1) uses SwitchHeight when it is
        /// positive, 1.0 for an empty slot, and otherwise the bitmap's own ratio. Any other shape
        /// uses the fixed ratio from GetShapeAspectRatio.
        /// </summary>
        public double GetAspectRatio(PipeSection section)
        {
            if (section.Shape == OffsetIndex.Minus1)
            {
                if (section.SwitchHeight > 0.0)
                {
                    return section.SwitchHeight;
                }
                if (section.IsPathEmpty())
                {
                    return 1.0;
                }
                BitmapImage bitmapImage = GetImage(section.PicturePath, false, -1);
                return bitmapImage.Width / bitmapImage.Height;
            }
            return GetShapeAspectRatio(section.Shape);
        }

        public double GetShapeAspectRatio(OffsetIndex shape)
        {
            switch (shape)
            {
                case OffsetIndex.Zero:
                    return 1.0;
                case OffsetIndex.One:
                    return 1.0;
                case OffsetIndex.Three:
                    // 2/sqrt(3) is about 1.155, so this shape is wider than tall; the reciprocal
                    // sqrt(3)/2, about 0.866, is taller than wide.
                    return 2.0/Math.Sqrt(3.0);
                case OffsetIndex.Four:
                    return Math.Sqrt(3.0) / 2.0;
                case OffsetIndex.Two:
                    return 1.0;
                case OffsetIndex.Five:
                    return 1.0;
                case OffsetIndex.Six:
                    return 1.0;
                case OffsetIndex.Seven:
                    return 2.0 / Math.Sqrt(3.0);
                case OffsetIndex.Eight:
                    return 2.0/Math.Sqrt(3.0);
            }
            // Any shape not listed, including Minus1, ends here, so GetAspectRatio must handle
            // Minus1 before calling this method.
            throw new Exception("widthUponHeightForShape unknown shape");
        }
        /// <summary>
        /// Rectangle centered on the origin, matching the local coordinates set up by the
        /// translate-then-rotate transforms.
        /// </summary>
        public Rect CreateCenteredRect(double width, double height)
        {
            return new Rect(-width / 2.0, -height / 2.0, width, height);
        }
        /// <summary>
        /// Builds a new picture with a random position, the subclass's starting angle and shape,
        /// and a size factor derived from gridSize and the bitmap's orientation.
        /// </summary>
        public PipeSection CreatePicture(string path, BitmapImage bitmap, int gridSize)
        {
            double angle = 0.0;
            angle = GetInitialAngle();
            double scale = 1.0;
            // Grids under 5 divide by gridSize + 1 so that few pictures do not fill the canvas.
            // The numerator varies by 10% up or down through RandomSigned.
            if (gridSize < 5)
            {
                scale = (1.0 + 0.1 * GeometryHelper.RandomSigned()) / (double)(gridSize + 1);
            }
            else
            {
                scale = (1.0 + 0.1 * GeometryHelper.RandomSigned()) / (double)gridSize;
            }
            // When the bitmap's orientation differs from the canvas, the factor is multiplied by
            // the bitmap's width over height. For example, on a landscape canvas with gridSize 3,
            // a 600×900 portrait bitmap takes 0.25 to about 0.167, and the final 1.2 brings it to
            // 0.2. A null bitmap skips this step.
            if (bitmap != null)
            {
                if (Height < Width)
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
            // Final enlargement of 20%, applied in every case.
            scale *= 1.2;
            double x = GetRandomSpacing();
            double y = GetRandomSpacing();
            return new PipeSection(path, x, y, angle, scale, GetShape());
        }
        /// <summary>
        /// Adds the new paths, filling empty slots first and creating pictures for the rest. Every
        /// path in paths must have an entry in images, because both loops index into it. A null or
        /// empty list only clears the selection.
        /// </summary>
        public override void LoadItems(ArrayList paths, Dictionary<string, BitmapImage> images)
        {
            ClearSelection();
            if (paths == null || paths.Count == 0)
            {
                return;
            }
            // Read before anything is added, so OnFirstItemsAdded fires only when the collage
            // started with no pictures.
            bool isFirst = PhotoItems.Count <= 0;
            int total = ImageKeys.Count + paths.Count;
            // Sized for the final count of keys: 3 existing plus 2 new gives 5, CeilingSquareRoot
            // gives 3, and CreatePicture then divides by 4.
            int gridSize = CeilingSquareRoot(total);
            foreach (string text in paths)
            {
                // While an empty slot is left, the path goes into it; every path is still added
                // to ImageKeys and the cache below.
                PictureItem selected = GetSlotToFill();
                if (selected != null)
                {
                    selected.PicturePath = text;
                    selected.Placement = null;
                }
                else
                {
                    PipeSection value = CreatePicture(text, images[text], gridSize);
                    PhotoItems.Add(value);
                }
            }
            // Runs after the placement loop, so every path is registered even when it went into an
            // existing slot.
            foreach (string text2 in paths)
            {
                ImageKeys.Add(text2);
                ImageCache[text2] = images[text2];
            }
            if (isFirst)
            {
                OnFirstItemsAdded();
            }
        }
        /// <summary>
        /// Removes the images at the given positions in ImageKeys, together with every picture
        /// showing any of them. The method does nothing if either the smallest or the largest index
        /// is out of range.
        /// </summary>
        public override void ApplyImageKeys(ArrayList indices)
        {
            if (indices == null || indices.Count == 0 || ImageKeys == null || ImageKeys.Count <= 0)
            {
                return;
            }
            // After sorting, checking the first and last entries bounds every index. The entries
            // must be boxed ints for the casts to work.
            indices.Sort();
            if ((int)indices[0] >= ImageKeys.Count)
            {
                return;
            }
            if ((int)indices[indices.Count - 1] >= ImageKeys.Count)
            {
                return;
            }
            ClearSelection();
            // The key strings are collected first, so removing from ImageKeys later cannot shift
            // which keys were meant.
            ArrayList keys = new ArrayList();
            foreach (int index in indices)
            {
                keys.Add(ImageKeys[index]);
            }
            foreach (string item in keys)
            {
                PipeSection found;
                // Repeats until no picture in PhotoItems has a path from keys. The first pass over
                // keys therefore removes the pictures for all selected keys, and later passes only
                // drop their keys and cache entries.
                do
                {
                    found = null;
                    foreach (PipeSection section in PhotoItems)
                    {
                        if (keys.Contains(section.PicturePath))
                        {
                            found = section;
                            break;
                        }
                    }
                    if (found != null)
                    {
                        PhotoItems.Remove(found);
                    }
                }
                while (found != null);
                ImageKeys.Remove(item);
                ImageCache.Remove(item);
            }
        }

        /// <summary>
        /// Adds one or more visuals per picture to container, in list order. The visuals are the
        /// clipped photo with its border, a dashed outline and picker for empty slots, and an
        /// outline for the selection. The handle icons and the rotate-angle label come last. With
        /// isFinalRender set, the editing aids are left out and pictures outside the visible band
        /// are not drawn.
        /// </summary>
        public override void RenderLayers(ContainerVisual container, double canvasWidth, double canvasHeight, double visibleTop, double visibleHeight, bool isFinalRender, BackgroundWorker worker, double progressStart, double progressRange)
        {
            if (PhotoItems.Count <= 0)
            {
                return;
            }
            DropShadowEffect dropShadowEffect = null;
            double shadowExtent = 0.0;
            // When ShowIds is set, one shadow is built and shared by every picture visual. Its
            // size scales with canvasWidth / 2400 × 30, so on a 1200-wide canvas a ShadowOffsetX
            // of 0.2 becomes 3 px.
            if (ShowIds)
            {
                dropShadowEffect = new DropShadowEffect();
                dropShadowEffect.BlurRadius = ShadowBlur * 30.0 * (canvasWidth / 2400.0);
                dropShadowEffect.Opacity = 0.7;
                double offsetX = ShadowOffsetX * (canvasWidth / 2400.0) * 30.0;
                double offsetY = ShadowOffsetY * (canvasWidth / 2400.0) * 30.0;
                // The larger offset widens the vertical culling band below, so that shadows of
                // pictures just outside the visible band are still drawn.
                shadowExtent = ((offsetX > offsetY) ? offsetX : offsetY);
                dropShadowEffect.Direction = Math.Atan2(offsetY, offsetX) * 57.29577951308232;
                dropShadowEffect.ShadowDepth = Math.Sqrt(offsetX * offsetX + offsetY * offsetY);
                if (isFinalRender)
                {
                    dropShadowEffect.RenderingBias = RenderingBias.Quality;
                }
                else
                {
                    dropShadowEffect.RenderingBias = RenderingBias.Performance;
                }
            }
            double opacity = 1.0;
            for (int i = 0; i < PhotoItems.Count; i++)
            {
                // Progress moves linearly from progressStart across progressRange as each picture
                // starts; for example, picture 5 of 10 with start 20 and range 60 reports 50.
                if (worker != null & isFinalRender && PhotoItems.Count > 0)
                {
                    worker.ReportProgress((int)(progressStart + progressRange * ((double)i / (double)PhotoItems.Count)));
                }
                PipeSection section = (PipeSection)PhotoItems[i];
                // While rotating, scaling or dragging, only the item just above the selection is
                // faded to 0.65 so the selection stays visible.
                opacity = 1.0;
                if (SelectedImageIndex >= 0 && i != SelectedImageIndex && i == SelectedImageIndex + 1 && ((CurrentDragMode == OneBasedLevel.Rotate || CurrentDragMode == OneBasedLevel.Scale) || IsMouseDown) && !isFinalRender)
                {
                    opacity = 0.65;
                }
                double width = canvasWidth * section.Spacing;
                double height = width * (1.0 / GetAspectRatio(section));
                Rect rect = CreateCenteredRect(width, height);
                double strokeWidth = ComputeStrokeWidth(canvasWidth, canvasHeight);
                // The shape outline serves as the photo's clip and as the path for the border
                // stroke, the dashed empty-slot outline and the selection outline.
                Geometry clipGeometry = GeometryHelper.CreateShapeGeometry(rect, section.Shape);
                DrawingVisual drawingVisual = new DrawingVisual();
                using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                {
                    drawingContext.PushTransform(new TranslateTransform(canvasWidth * section.Center.X, canvasHeight * section.Center.Y));
                    drawingContext.PushTransform(new RotateTransform(section.Radius * 57.29577951308232));
                    // The custom geometry is filled with BorderColor behind the photo. It becomes
                    // a clip for everything drawn after it, except while the selected picture is
                    // in a Pan or Zoom drag on screen.
                    if (HasCustomGeometry())
                    {
                        Geometry geometry = CreateCustomGeometry(rect, strokeWidth);
                        if (SelectedImageIndex != i || ((CurrentDragMode != OneBasedLevel.Pan && CurrentDragMode != OneBasedLevel.Zoom) || isFinalRender))
                        {
                            drawingContext.PushClip(geometry);
                        }
                        drawingContext.DrawGeometry(new SolidColorBrush(BorderColor), null, geometry);
                    }
                    // While the selected picture is being panned or zoomed on screen, its border
                    // and photo are not drawn in this visual; in every other case they are.
                    if (SelectedImageIndex != i || ((CurrentDragMode != OneBasedLevel.Pan && CurrentDragMode != OneBasedLevel.Zoom) || isFinalRender))
                    {
                        // The stroke is centered on the outline and drawn before the clip, so the
                        // photo drawn inside the clip covers its inner half and about strokeWidth
                        // of border stays visible outside.
                        if (strokeWidth > 0.0)
                        {
                            Pen pen = new Pen(new SolidColorBrush(BorderColor), 2.01 * strokeWidth);
                            drawingContext.DrawGeometry(null, pen, clipGeometry);
                        }
                        drawingContext.PushClip(clipGeometry);
                        if (isFinalRender)
                        {
                            // Half the diagonal bounds the picture's reach from its center at any
                            // rotation. Adding the stroke and ten times the shadow extent gives a
                            // band that is compared, with 1 px of slack, against the visible
                            // strip. For example, a 300×400 picture centered at Y 1000 spans
                            // roughly 750 to 1250.
                            double diagonal = Math.Sqrt(rect.Width * rect.Width + rect.Height * rect.Height);
                            double bottom = canvasHeight * section.Center.Y + strokeWidth + diagonal / 2.0 + 10.0 * shadowExtent;
                            double top = canvasHeight * section.Center.Y - strokeWidth - diagonal / 2.0 - 10.0 * shadowExtent;
                            if (bottom >= visibleTop - 1.0 && top <= visibleTop + visibleHeight + 1.0)
                            {
                                DrawPhotoToContext(drawingContext, section.PicturePath, isFinalRender, false, rect, section.Placement, 1.0, 0.0);
                            }
                        }
                        else
                        {
                            DrawPhotoToContext(drawingContext, section.PicturePath, isFinalRender, false, rect, section.Placement, 1.0, 0.0);
                        }
                    }
                }

                if (ShowIds)
                {
                    drawingVisual.Effect = dropShadowEffect;
                }
                drawingVisual.Opacity = opacity;
                container.Children.Add(drawingVisual);
                // Empty slots get a 2 px white dash with a 1 px gray dash on top, so the outline
                // shows on light and dark photos. The picker is drawn unless HidePicker is set.
                if (section.IsPathEmpty() && !isFinalRender)
                {
                    DrawingVisual frameVisual = new DrawingVisual();
                    using (DrawingContext frameContext = frameVisual.RenderOpen())
                    {
                        frameContext.PushTransform(new TranslateTransform(canvasWidth * section.Center.X, canvasHeight * section.Center.Y));
                        frameContext.PushTransform(new RotateTransform(section.Radius * 57.29577951308232));
                        Pen whitePen = new Pen(Brushes.White, 2.0);
                        whitePen.DashStyle = DashStyles.Dash;
                        Pen grayPen = new Pen(Brushes.Gray, 1.0);
                        grayPen.DashStyle = DashStyles.Dash;
                        frameContext.DrawGeometry(null, whitePen, clipGeometry);
                        frameContext.DrawGeometry(null, grayPen, clipGeometry);
                    }
                    container.Children.Add(frameVisual);
                    if (!section.HidePicker)
                    {
                        Rect pickerRect = CenterBitmapRect(rect);
                        DrawImagePicker(pickerRect, section.ToFill, container);
                    }
                }
                // The selection outline is drawn only on screen and only for the selected index:
                // white 2.5 px under blue 1.5 px.
                if (isFinalRender || SelectedImageIndex != i)
                {
                    continue;
                }
                DrawingVisual selectionVisual = new DrawingVisual();
                using (DrawingContext selectionContext = selectionVisual.RenderOpen())
                {
                    selectionContext.PushTransform(new TranslateTransform(canvasWidth * section.Center.X, canvasHeight * section.Center.Y));
                    selectionContext.PushTransform(new RotateTransform(section.Radius * 57.29577951308232));
                    selectionContext.DrawGeometry(null, new Pen(Brushes.White, 2.5), clipGeometry);
                    selectionContext.DrawGeometry(null, new Pen(Brushes.Blue, 1.5), clipGeometry);
                }
                container.Children.Add(selectionVisual);
            }
            // Handles are shown when the mouse is up or during a rotate or scale drag, and are
            // hidden during a move drag.
            if (SelectedImageIndex >= 0 && !isFinalRender)
            {
                PipeSection selected = (PipeSection)PhotoItems[SelectedImageIndex];
                if (!IsMouseDown || CurrentDragMode == OneBasedLevel.Rotate || CurrentDragMode == OneBasedLevel.Scale)
                {
                    Point rotatePosition = RotateIconPosition;
                    // During its own drag, a handle follows the pointer's offset from the press
                    // point, while the other handle is hidden.
                    if (IsMouseDown && CurrentDragMode == OneBasedLevel.Rotate)
                    {
                        rotatePosition.X += CurrentPoint.X - PressPoint.X;
                        rotatePosition.Y += CurrentPoint.Y - PressPoint.Y;
                    }
                    if (!IsMouseDown || CurrentDragMode == OneBasedLevel.Rotate)
                    {
                        DrawingVisual rotateVisual = new DrawingVisual();
                        using (DrawingContext rotateContext = rotateVisual.RenderOpen())
                        {
                            rotateContext.DrawImage(RotateIcon, new Rect(rotatePosition.X, rotatePosition.Y, (double)RotateIcon.Width, (double)RotateIcon.Height));
                        }
                        container.Children.Add(rotateVisual);
                    }
                    Point scalePosition = ScaleIconPosition;
                    if (IsMouseDown && CurrentDragMode == OneBasedLevel.Scale)
                    {
                        scalePosition.X += CurrentPoint.X - PressPoint.X;
                        scalePosition.Y += CurrentPoint.Y - PressPoint.Y;
                    }
                    if (!IsMouseDown || CurrentDragMode == OneBasedLevel.Scale)
                    {
                        DrawingVisual scaleVisual = new DrawingVisual();
                        using (DrawingContext scaleContext = scaleVisual.RenderOpen())
                        {
                            scaleContext.DrawImage(ScaleIcon, new Rect(scalePosition.X, scalePosition.Y, (double)ScaleIcon.Width, (double)ScaleIcon.Height));
                        }
                        container.Children.Add(scaleVisual);
                    }
                    // The plus icon sits at the picture's center and turns with it, unlike the
                    // rotate and scale handles.
                    DrawingVisual plusVisual = new DrawingVisual();
                    using (DrawingContext plusContext = plusVisual.RenderOpen())
                    {
                        plusContext.PushTransform(new TranslateTransform(canvasWidth * selected.Center.X, canvasHeight * selected.Center.Y));
                        plusContext.PushTransform(new RotateTransform(selected.Radius * 57.29577951308232));
                        Rect plusRect = new Rect(-PlusIcon.Width / 2.0, -PlusIcon.Height / 2.0, (double)PlusIcon.Width, (double)PlusIcon.Height);
                        plusContext.DrawImage(PlusIcon, plusRect);
                    }
                    container.Children.Add(plusVisual);
                }
            }
            // The label sits 25 px right of the pointer and shows the opposite-direction angle. A
            // SnapAngleDegrees of 354 reads 6°, and 0 reads 0°.
            if (!isFinalRender && IsMouseDown && CurrentDragMode == OneBasedLevel.Rotate)
            {
                string text = (360 - SnapAngleDegrees) % 360 + "°";
                DrawingVisual textVisual = new DrawingVisual();
                using (DrawingContext textContext = textVisual.RenderOpen())
                {
                    FormattedText formattedText = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Verdana"), 15.0, Brushes.Black);
                    textContext.DrawText(formattedText, new Point(CurrentPoint.X + 25.0, CurrentPoint.Y - 10.0));
                }
                container.Children.Add(textVisual);
            }
        }

        /// <summary>
        /// Gives every filled picture a fresh random center, size and angle by building a throwaway
        /// picture with CreatePicture and copying those three values. Path, shape and placement are
        /// kept. Empty slots stay where they are, and with no image keys nothing moves.
        /// </summary>
        public override void ResetLayout()
        {
            ClearSelection();
            if (ImageKeys.Count <= 0)
            {
                return;
            }
            int gridSize = CeilingSquareRoot(PhotoItems.Count);
            for (int i = 0; i < PhotoItems.Count; i++)
            {
                PipeSection section = (PipeSection)PhotoItems[i];
                if (!section.IsPathEmpty())
                {
                    PipeSection created = CreatePicture(section.PicturePath, GetImage(section.PicturePath, false, -1), gridSize);
                    section.Center = created.Center;
                    section.Spacing = created.Spacing;
                    section.Radius = created.Radius;
                }
            }
        }
        public void ResetAllRotations()
        {
            foreach (PipeSection section in PhotoItems)
            {
                section.Radius = 0.0;
            }
        }
        /// <summary>
        /// Rescales every picture so that its diagonal equals the midpoint of the smallest and
        /// largest diagonals. With diagonals of 100 and 300, the target is 200, so the first
        /// picture doubles and the second shrinks to two thirds.
        /// </summary>
        public void NormalizeSizes()
        {
            double minDiagonal = 99999999.0;
            double maxDiagonal = 0.0;
            foreach (PipeSection section in PhotoItems)
            {
                double width = Width * section.Spacing;
                double height = width * (1.0 / GetAspectRatio(section));
                double diagonal = Math.Sqrt(width * width + height * height);
                if (diagonal < minDiagonal)
                {
                    minDiagonal = diagonal;
                }
                if (diagonal > maxDiagonal)
                {
                    maxDiagonal = diagonal;
                }
            }
            // With no pictures, the first loop never runs and the second has nothing to scale.
            double average = (minDiagonal + maxDiagonal) / 2.0;
            foreach (PipeSection section2 in PhotoItems)
            {
                double width2 = Width * section2.Spacing;
                double height2 = width2 * (1.0 / GetAspectRatio(section2));
                double diagonal2 = Math.Sqrt(width2 * width2 + height2 * height2);
                // At a fixed aspect ratio, the diagonal is proportional to Spacing, so multiplying
                // Spacing by the ratio hits the target exactly.
                section2.Spacing = section2.Spacing * (average / diagonal2);
            }
        }
        /// <summary>
        /// Each call enlarges every picture by 2%. ShrinkAllPictures uses 0.98, so one call of each
        /// does not return exactly to the start (1.02 × 0.98 = 0.9996).
        /// </summary>
        public void GrowAllPictures()
        {
            foreach (PipeSection section in PhotoItems)
            {
                section.Spacing = section.Spacing * 1.02;
            }
        }
        public void ShrinkAllPictures()
        {
            foreach (PipeSection section in PhotoItems)
            {
                section.Spacing = section.Spacing * 0.98;
            }
        }
        /// <summary>
        /// Puts the pictures into a shuffled grid of cells, one picture per cell, centered, fitted
        /// to 80% of the cell and reset to the starting angle.
        /// </summary>
        public void ArrangeInGrid()
        {
            if (PhotoItems.Count <= 0)
            {
                return;
            }
            ClearSelection();
            PixelSize grid = GeometryHelper.ComputeGridSize(Width, Height, 1, 1, PhotoItems.Count);
            // The grid's Width is used as the row count and its Height as the column count. The
            // PixelSize cells below follow the same convention, with Width as the row and Height
            // as the column.
            double rows = (double)grid.Width;
            double columns = (double)grid.Height;
            double cellWidth = (double)Width * 1.0 / columns;
            double cellHeight = (double)Height * 1.0 / rows;
            List<PixelSize> list = new List<PixelSize>((int)(rows * columns));
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < columns; j++)
                {
                    list.Add(new PixelSize(i, j));
                }
            }
            // Shuffling the full cell list means pictures land in random cells and, when there are
            // more cells than pictures, the unused cells are scattered.
            list = GeometryHelper.Shuffle<PixelSize>(list);
            for (int k = 0; k < PhotoItems.Count; k++)
            {
                PipeSection section = (PipeSection)PhotoItems[k];
                PixelSize cell = list[k];
                // The cell center is converted back to fractions of the canvas: column 1 of 3 on a
                // 1000-wide canvas gives (1.5 × 333.3) / 1000 = 0.5.
                section.Center = new Point(((double)cell.Height + 0.5) * cellWidth / (double)Width, ((double)cell.Width + 0.5) * cellHeight / (double)Height);
                double scale;
                // A picture wider than the cell's ratio is limited by the cell width; otherwise
                // its width is the cell height times its ratio. For example, in a 333×300 cell a
                // 1.5 ratio gives Spacing 0.333, and after the 0.8 factor that becomes about
                // 0.267.
                if (GetAspectRatio(section) > cellWidth / cellHeight)
                {
                    scale = cellWidth / (double)Width;
                }
                else
                {
                    scale = cellHeight * GetAspectRatio(section) / (double)Width;
                }
                scale *= 0.8;
                section.Spacing = scale;
                section.Radius = GetInitialAngle();
            }
        }
        /// <summary>
        /// Removes the selected picture. If its path is in ImageKeys, ApplyImageKeys removes that
        /// key and every picture showing it. If it is an empty slot, only the slot goes. A filled
        /// picture whose path is not registered raises an exception.
        /// </summary>
        public override void RefreshView()
        {
            if (SelectedImageIndex >= 0)
            {
                int keyIndex = ImageKeys.IndexOf(((PipeSection)PhotoItems[SelectedImageIndex]).PicturePath);
                if (keyIndex >= 0)
                {
                    ArrayList arrayList = new ArrayList();
                    arrayList.Add(keyIndex);
                    ApplyImageKeys(arrayList);
                    ClearImageSelection();
                    return;
                }
                // The index is kept in a local so that the removal uses the index as it was before
                // ClearSelection runs.
                int selectedIndex = SelectedImageIndex;
                ClearSelection();
                PictureItem item = (PictureItem)PhotoItems[selectedIndex];
                if (item.IsPathEmpty())
                {
                    PhotoItems.RemoveAt(selectedIndex);
                    return;
                }
                throw new Exception("PileCollage removeSelectedPicture");
            }
        }
        /// <summary>
        /// Opens the crop dialog for the selected filled picture, passing its bitmap, current ratio
        /// and placement. isShaped is true for every shape except Minus1. Empty slots and no
        /// selection do nothing.
        /// </summary>
        public void EditSelectedPicture()
        {
            if (SelectedImageIndex >= 0)
			{
				PipeSection section = (PipeSection)PhotoItems[SelectedImageIndex];
				if (!section.IsPathEmpty())
				{
					bool isShaped;
                    if (section.Shape == OffsetIndex.Minus1)
                    {
						isShaped = false;
					}
                    else
                    {
						isShaped = true;
					}
					CropDialog dialog = new CropDialog();
					dialog.Owner = OwnerWindow;
					dialog.Open(GetImage(section.PicturePath, false, -1), GetAspectRatio(section), section.Placement, isShaped, section.Shape, null);
				}
			}
        }

        /// <summary>
        /// Applies a crop result. For a filled picture it stores the ratio in SwitchHeight, which
        /// GetAspectRatio honors only for Minus1, together with the placement. For an empty slot it
        /// only clears the placement.
        /// </summary>
        public void SetSelectedDecoration(double aspectRatio, ImagePlacement placement)
        {
            if (SelectedImageIndex >= 0)
            {
                PipeSection section = (PipeSection)PhotoItems[SelectedImageIndex];
                if (!section.IsPathEmpty())
                {
                    section.SwitchHeight = aspectRatio;
                    section.Placement = placement;
                    return;
                }
                section.Placement = null;
            }
        }
        /// <summary>
        /// A SwitchHeight of -1 fails the positive test in GetAspectRatio, so a free rectangle goes
        /// back to its bitmap's ratio, or to 1 when empty.
        /// </summary>
        public void ResetSelectedDecoration()
        {
            if (SelectedImageIndex >= 0)
            {
                PipeSection section = (PipeSection)PhotoItems[SelectedImageIndex];
                section.SwitchHeight = -1.0;
                section.Placement = null;
            }
        }
        /// <summary>
        /// Only filled free rectangles change: the ratio becomes 0.5 plus a hundredth of
        /// NextRandom(100), and the placement gets a random center of 0.25 plus half of
        /// RandomDouble() on each axis, at scale 0.5.
        /// </summary>
        public void RandomizeSelectedDecoration()
        {
            if (SelectedImageIndex >= 0)
            {
                PipeSection section = (PipeSection)PhotoItems[SelectedImageIndex];
                if (section.Shape == OffsetIndex.Minus1 && !section.IsPathEmpty())
                {
                    section.SwitchHeight = 0.5 + (double)GeometryHelper.NextRandom(100) / 100.0;
                    section.Placement = new ImagePlacement(0.25 + GeometryHelper.RandomDouble() / 2.0, 0.25 + GeometryHelper.RandomDouble() / 2.0, 0.5);
                }
            }
        }
        /// <summary>
        /// Moves the selection to the end of PhotoItems, which is drawn last and hit-tested first,
        /// and updates the index so the same picture stays selected.
        /// </summary>
        public void BringSelectedToFront()
        {
            if (SelectedImageIndex >= 0)
            {
                PipeSection item = (PipeSection)PhotoItems[SelectedImageIndex];
                PhotoItems.RemoveAt(SelectedImageIndex);
                PhotoItems.Add(item);
                SelectedImageIndex = PhotoItems.Count - 1;
            }
        }
        /// <summary>
        /// Moves the selection to index 0, so it is drawn first, under every other picture.
        /// </summary>
        public void SendSelectedToBack()
        {
            if (SelectedImageIndex >= 0)
            {
                PipeSection item = (PipeSection)PhotoItems[SelectedImageIndex];
                PhotoItems.RemoveAt(SelectedImageIndex);
                PhotoItems.Insert(0, item);
                SelectedImageIndex = 0;
            }
        }
        /// <summary>
        /// Turns the selected filled picture into an empty slot and unregisters its image from
        /// ImageKeys and ImageCache.
        /// </summary>
        public void ClearSelectedImage()
        {
            if (SelectedImageIndex >= 0)
            {
                PipeSection section = (PipeSection)PhotoItems[SelectedImageIndex];
                if (!section.IsPathEmpty())
                {
                    // The ratio is read before the path is cleared. Once the path is null,
                    // GetAspectRatio would return 1 for a free rectangle without SwitchHeight.
                    // Storing the ratio in SwitchHeight keeps the slot's shape.
                    double aspectRatio = GetAspectRatio(section);
                    string text = section.PicturePath;
                    section.PicturePath = null;
                    section.Placement = null;
                    if (section.Shape == OffsetIndex.Minus1)
                    {
                        section.SwitchHeight = aspectRatio;
                    }
                    ImageKeys.Remove(text);
                    ImageCache.Remove(text);
                }
            }
        }
        public void ResetSelectedRotation()
        {
            if (SelectedImageIndex >= 0)
            {
                PipeSection section = (PipeSection)PhotoItems[SelectedImageIndex];
                section.Radius = 0.0;
            }
        }
        public void GrowSelectedPicture()
        {
            if (SelectedImageIndex >= 0)
            {
                PipeSection section = (PipeSection)PhotoItems[SelectedImageIndex];
                section.Spacing = section.Spacing * 1.02;
            }
        }
        public void ShrinkSelectedPicture()
        {
            if (SelectedImageIndex >= 0)
            {
                PipeSection section = (PipeSection)PhotoItems[SelectedImageIndex];
                section.Spacing = section.Spacing * 0.98;
            }
        }
        /// <summary>
        /// Turns the selection by one degree (pi / 180 radians); RotateSelectedLeft subtracts the
        /// same amount. Neither wraps the angle.
        /// </summary>
        public void RotateSelectedRight()
        {
            if (SelectedImageIndex >= 0)
            {
                PipeSection section = (PipeSection)PhotoItems[SelectedImageIndex];
                section.Radius = section.Radius + 0.017453292519943295;
            }
        }
        public void RotateSelectedLeft()
        {
            if (SelectedImageIndex >= 0)
            {
                PipeSection section = (PipeSection)PhotoItems[SelectedImageIndex];
                section.Radius = section.Radius - 0.017453292519943295;
            }
        }
        /// <summary>
        /// Each step moves the center by 0.002 of the canvas size: 2 px on a 1000 px axis.
        /// </summary>
        public void MoveSelectedDown()
        {
            if (SelectedImageIndex >= 0)
            {
                PipeSection section = (PipeSection)PhotoItems[SelectedImageIndex];
                section.Center = new Point(section.Center.X, section.Center.Y + 0.002);
            }
        }
        public void MoveSelectedUp()
        {
            if (SelectedImageIndex >= 0)
            {
                PipeSection section = (PipeSection)PhotoItems[SelectedImageIndex];
                section.Center = new Point(section.Center.X, section.Center.Y - 0.002);
            }
        }
        public void MoveSelectedLeft()
        {
            if (SelectedImageIndex >= 0)
            {
                PipeSection section = (PipeSection)PhotoItems[SelectedImageIndex];
                section.Center = new Point(section.Center.X - 0.002, section.Center.Y);
            }
        }
        public void MoveSelectedRight()
        {
            if (SelectedImageIndex >= 0)
            {
                PipeSection section = (PipeSection)PhotoItems[SelectedImageIndex];
                section.Center = new Point(section.Center.X + 0.002, section.Center.Y);
            }
        }
        
        /// <summary>
        /// Starts in move mode (None). A press on the scale handle (Scale) or rotate handle
        /// (Rotate) overrides it; the scale handle is checked first. The handle tests use
        /// PressPoint, while picture hit tests use position.
        /// </summary>
        public override void OnMouseDown(CollageCanvas2 canvas, Point position, double canvasWidth, double canvasHeight, MouseButtonEventArgs e)
        {
            IsMouseDown = true;
            CurrentDragMode = OneBasedLevel.None;
            if (SelectedImageIndex >= 0)
            {
                Rect rect = new Rect(ScaleIconPosition.X, ScaleIconPosition.Y, ScaleIcon.Width, ScaleIcon.Height);
                if (rect.Contains(PressPoint))
                {
                    CurrentDragMode = OneBasedLevel.Scale;
                    canvas.Cursor = Cursors.Hand;
                }
                else
                {
                    rect = new Rect(RotateIconPosition.X, RotateIconPosition.Y, RotateIcon.Width, RotateIcon.Height);
                    if (rect.Contains(PressPoint))
                    {
                        CurrentDragMode = OneBasedLevel.Rotate;
                        // Saves the angle at the press; OnMouseMove adds the pointer's angle
                        // change to it rather than accumulating per move.
                        PatternScaleX = ((PipeSection)PhotoItems[SelectedImageIndex]).Radius;
                        canvas.Cursor = Cursors.Hand;
                    }
                }
            }
            // Without a handle hit, the press selects the topmost picture under the pointer or
            // clears the selection when none is hit.
            if (CurrentDragMode != OneBasedLevel.Rotate && CurrentDragMode != OneBasedLevel.Scale && CurrentDragMode != OneBasedLevel.Pan && CurrentDragMode != OneBasedLevel.Zoom)
            {
                int i = HitTestPicture(position, canvasWidth, canvasHeight);
                if (i < 0)
                {
                    ClearImageSelection();
                }
                else if (e.ClickCount == 1)
                {
                    // Ctrl-clicking the picture that is already selected deselects it. Only single
                    // clicks change the selection, so a double click on a picture leaves it as it
                    // was.
                    if (SelectedImageIndex == i && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                    {
                        ClearImageSelection();
                    }
                    else
                    {
                        ClearTextSelection();
                        SelectedImageIndex = i;
                        PositionControlHandles(canvasWidth, canvasHeight);
                        canvas.Cursor = Cursors.Hand;
                    }
                }
            }
            // Records the placement scale at the press as the baseline for a Zoom drag in
            // OnMouseMove.
            if (SelectedImageIndex >= 0)
            {
                PictureItem item = (PictureItem)PhotoItems[SelectedImageIndex];
                if (item.Placement != null)
                {
                    PatternScaleY = item.Placement.Scale;
                }
            }
            // Remembered so that OnMouseUp opens the picker only when the release falls on the
            // same empty slot's picker.
            PickerSelectedIndex = HitTestPictureFrame(position, canvasWidth, canvasHeight);
        }

        /// <summary>
        /// Wraps angle into [0, 2pi) and truncates it to whole degrees, storing the result in
        /// SnapAngleDegrees. Angles within 0.8 degrees of zero or of a full turn snap to 0 and set
        /// AngleOutOfRange. For example, -0.1 rad wraps to about 6.183 and gives 354.
        /// </summary>
        public int NormalizeAngleDegrees(double angle)
        {
            double fullTurn = 6.283185307179586;
            while (angle < 0.0)
            {
                angle += fullTurn;
            }
            while (angle >= fullTurn)
            {
                angle -= fullTurn;
            }
            // The bounds are 0.8 degrees and 359.2 degrees in radians.
            if (angle >= 0.013962634015954637 && angle <= 6.269222673163632)
            {
                AngleOutOfRange = false;
                SnapAngleDegrees = (int)(angle / 3.141592653589793 * 180.0);
                return SnapAngleDegrees;
            }
            AngleOutOfRange = true;
            SnapAngleDegrees = 0;
            return 0;
        }
        /// <summary>
        /// Applies one pointer step to the selected picture according to CurrentDragMode: rotate,
        /// scale, shift or zoom the crop, or move the picture. PreviousPoint, CurrentPoint and
        /// PressPoint must already hold the pointer positions.
        /// </summary>
        public override void OnMouseMove(CollageCanvas2 canvas, Point position, double canvasWidth, double canvasHeight)
        {
            IsMouseDown = true;
            if (SelectedImageIndex >= 0)
            {
                PipeSection section = (PipeSection)PhotoItems[SelectedImageIndex];
                if (CurrentDragMode == OneBasedLevel.Rotate)
                {
                    Point point = new Point(section.Center.X * canvasWidth, section.Center.Y * canvasHeight);
                    double startAngle = GetAngle(point, PressPoint);
                    double currentAngle = GetAngle(point, CurrentPoint);
                    // The rotation is the press-time angle plus the pointer's angle change around
                    // the picture's center, snapped to whole degrees through NormalizeAngleDegrees
                    // before it is stored back in radians.
                    double angle = PatternScaleX + (startAngle - currentAngle);
                    int degrees = NormalizeAngleDegrees(angle);
                    section.Radius = (double)degrees * 3.141592653589793 / 180.0;
                    return;
                }
                if (CurrentDragMode == OneBasedLevel.Scale)
                {
                    Point center = new Point(section.Center.X * canvasWidth, section.Center.Y * canvasHeight);
                    double previousDistance = GeometryHelper.Distance(center, PreviousPoint);
                    double currentDistance = GeometryHelper.Distance(center, CurrentPoint);
                    // Scales by the ratio of the pointer's distances from the center on this step
                    // and the previous one: going from 100 px to 110 px enlarges by 10%.
                    section.Spacing = section.Spacing * (currentDistance / previousDistance);
                    return;
                }
                // Crop drags apply only when the subclass allows them and the picture has an
                // image. Otherwise control falls through and the picture is moved instead.
                if ((CurrentDragMode == OneBasedLevel.Pan && CanResizeWidth()) || (CurrentDragMode == OneBasedLevel.Zoom && CanResizeHeight()))
                {
                    if (!section.IsPathEmpty())
                    {
                        // Rotates the pointer step by -Radius into the picture's own axes. At
                        // Radius pi/2, a 10 px step to the right becomes (0, -10).
                        double value = (CurrentPoint.X - PreviousPoint.X) * Math.Cos(section.Radius) + (CurrentPoint.Y - PreviousPoint.Y) * Math.Sin(section.Radius);
                        double value2 = -(CurrentPoint.X - PreviousPoint.X) * Math.Sin(section.Radius) + (CurrentPoint.Y - PreviousPoint.Y) * Math.Cos(section.Radius);
                        ImagePlacement placement = section.Placement;
                        BitmapImage bitmapImage = GetImage(section.PicturePath, false, -1);
                        // A picture without a placement gets a centered one, and the zoom baseline
                        // is reset to its scale.
                        if (placement == null)
                        {
                            placement = ImagePlacement.CreateCentered(bitmapImage, GetAspectRatio(section), 1.0);
                            PatternScaleY = placement.Scale;
                        }
                        if (placement.FitToBounds(bitmapImage, GetAspectRatio(section), 1.0))
                        {
                            PatternScaleY = placement.Scale;
                        }
                        double width = canvasWidth * section.Spacing;
                        double height = width * (1.0 / GetAspectRatio(section));
                        if (CurrentDragMode == OneBasedLevel.Pan)
                        {
                            placement.Shift(bitmapImage, width, height, value, value2);
                        }
                        else if (CurrentDragMode == OneBasedLevel.Zoom)
                        {
                            Point center = new Point(section.Center.X * canvasWidth, section.Center.Y * canvasHeight);
                            double pressDistance = GeometryHelper.Distance(center, PressPoint);
                            double currentDistance = GeometryHelper.Distance(center, CurrentPoint);
                            // The zoom is relative to the press and capped at 1. With a baseline
                            // of 0.8, moving from 100 px to 200 px from the center gives 0.4, so
                            // dragging outward lowers Scale.
                            double scale = PatternScaleY * (pressDistance / currentDistance);
                            if (scale > 1.0)
                            {
                                scale = 1.0;
                            }
                            placement.Scale = scale;
                        }
                        if (placement.FitToBounds(bitmapImage, width, height))
                        {
                            PatternScaleY = placement.Scale;
                        }
                        section.Placement = placement;
                        return;
                    }
                }
                // The move is normalized by the canvas size: 12 px on a 1200-wide canvas shifts
                // the center by 0.01.
                double deltaX = (CurrentPoint.X - PreviousPoint.X) / canvasWidth;
                double deltaY = (CurrentPoint.Y - PreviousPoint.Y) / canvasHeight;
                section.Center = new Point(section.Center.X + deltaX, section.Center.Y + deltaY);
            }
        }

        /// <summary>
        /// Ends the drag, puts the handles back around the picture's possibly moved center, and
        /// opens the picture picker when press and release both hit the same empty slot's picker.
        /// </summary>
        public override void OnMouseUp(CollageCanvas2 canvas, Point position, double canvasWidth, double canvasHeight, MouseButtonEventArgs e)
        {
            IsMouseDown = false;
            if (SelectedImageIndex >= 0)
            {
                canvas.Cursor = Cursors.Arrow;
                PositionControlHandles(canvasWidth, canvasHeight);
            }
            CurrentDragMode = OneBasedLevel.None;
            // The slot hit on release must match the one recorded on press; PickerSelectedIndex is
            // reset afterwards in every case.
            if (PickerSelectedIndex >= 0 && PickerSelectedIndex == HitTestPictureFrame(position, canvasWidth, canvasHeight))
            {
                OwnerWindow.PickPicture(PickerSelectedIndex);
            }
            PickerSelectedIndex = -1;
        }
    }
}
