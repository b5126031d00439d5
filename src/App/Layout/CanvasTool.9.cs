/*
 * Finishes a drag on a canvas of page items and keeps the state used to draw snap guides.
 * ApplyDrag clears that state, then either changes the active item's width or moves its center. A
 * move goes through SnapPoint, which pulls the center onto nearby guide values, records the
 * matched guides in LeftOffsets (X) and PendingItems (Y), and sets HasOutline. Item positions and
 * widths are fractions of the canvas, so pixel deltas are divided by width or height. OnMouseDown2
 * clears the same state, and DrawHandle paints a small white square.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace App.Layout
{
    abstract partial class CanvasTool
    {
        #region Public Methods

        /// <summary>
        /// Clears drag and guide state first, and does nothing more when ActiveChild is negative.
        /// </summary>
        public void ApplyDrag(PreviewHost parent, Point point, double width, double height)
        {
            this.IsDragging = false;
            this.HasOutline = false;
            this.LeftOffsets = new ArrayList();
            this.PendingItems = new ArrayList();
            PageItem current;
            if (this.ActiveChild >= 0)
            {
                current = (PageItem)Pages[ActiveChild];
                if (this.Cursor != StepCode.CENTER)
                {
                    // Both points are mapped back through the inverse of the item's transform, so
                    // the width change is measured along the item's own, possibly rotated, axis
                    // rather than the screen X.
                    TransformGroup transformGroup = current.TransformGroup(width, height);
                    Point correctedStartPoint = transformGroup.Inverse.Transform(DragEnd);
                    Point correctedOldPoint = transformGroup.Inverse.Transform(EndPoint);
                    // For example, with a left-side drag where the item-space delta is -20 on a
                    // 400-wide canvas, Width grows by 0.05.
                    double deltaWidth = correctedStartPoint.X - correctedOldPoint.X;
                    // Resize the width towards the dragged side
                    current.Width += (this.Cursor == StepCode.LEFT ? -1 : 1) * deltaWidth / width;
                    // A width that falls below zero is clamped to zero and the method returns.
                    if (current.Width < 0)
                    {
                        current.Width = 0;
                        return;
                    }
                }
                else
                {
                    // Calculate movementRatio
                    double deltaX = (DragEnd.X - EndPoint.X) / width;
                    // For example, a 40-pixel move on a 400-wide canvas shifts the center X by
                    // 0.1.
                    double deltaY = (DragEnd.Y - EndPoint.Y) / height;
                    Point newPoint = new Point();
                    newPoint.X = current.CenterPoint.X + deltaX;
                    newPoint.Y = current.CenterPoint.Y + deltaY;
                    current.CenterPoint = SnapPoint(newPoint);
                }
            }
        }

        /// <summary>
        /// Pages[ActiveChild] is cast without a check, so ActiveChild must be a valid index. The
        /// guides are the canvas center (0.5), every other item's center, and the left and right
        /// edges of unrotated items only.
        /// </summary>
        public Point SnapPoint(Point value)
        {
            PageItem current = (PageItem)Pages[ActiveChild];
            HashSet<double> otherCenterXs = new HashSet<double>();
            otherCenterXs.Add(0.5);
            HashSet<double> otherLeftXs = new HashSet<double>();
            HashSet<double> otherRightXs = new HashSet<double>();
            HashSet<double> otherCenterYs = new HashSet<double>();
            otherCenterYs.Add(0.5);
            for (int i = 0; i < Pages.Count; i++)
            {
                if (i != this.ActiveChild)
                {
                    PageItem changeAreaRectangle = (PageItem)Pages[i];

                    otherCenterXs.Add(changeAreaRectangle.CenterPoint.X);
                    otherCenterYs.Add(changeAreaRectangle.CenterPoint.Y);

                    if (changeAreaRectangle.Rotation == 0)
                    {
                        otherLeftXs.Add(changeAreaRectangle.CenterPoint.X - changeAreaRectangle.Width / 2);
                        otherRightXs.Add(changeAreaRectangle.CenterPoint.X + changeAreaRectangle.Width / 2);
                    }
                }
            }

            HasOutline = false;
            LeftOffsets = new ArrayList();
            PendingItems = new ArrayList();
            double correctedCenterXValue = -1;
            double correctedCenterYValue = -1;
            // The match window is 0.02 of the canvas. Later loops overwrite correctedCenterXValue,
            // so a right-edge match wins over left-edge and center matches, but every match is
            // still recorded for drawing.
            foreach (double number in otherCenterXs)
            {
                if (Math.Abs(number - value.X) < 0.02)
                {
                    HasOutline = true;
                    correctedCenterXValue = number;
                    LeftOffsets.Add(number);
                }
            }

            foreach (double number in otherLeftXs)
            {
                if (current.Rotation == 0)
                {
                    // For example, with width 0.2 and value.X 0.41, this item's left edge is 0.31.
                    // Another left edge at 0.3 is within 0.02, so the center becomes 0.4.
                    if (Math.Abs(number - (value.X - current.Width / 2)) < 0.02)
                    {
                        HasOutline = true;
                        correctedCenterXValue = number + current.Width / 2;
                        LeftOffsets.Add(number);
                    }
                }
            }

            foreach (double number in otherRightXs)
            {
                if (current.Rotation == 0)
                {
                    if (Math.Abs(number - (value.X + current.Width / 2)) < 0.02)
                    {
                        HasOutline = true;
                        correctedCenterXValue = number - current.Width / 2;
                        LeftOffsets.Add(number);
                    }
                }
            }

            foreach (double number in otherCenterYs)
            {
                if (Math.Abs(number - value.Y) < 0.02)
                {
                    HasOutline = true;
                    correctedCenterYValue = number;
                    PendingItems.Add(number);
                }
            }

            if (HasOutline)
            {
                // -1 marks an axis with no match, and that axis keeps the caller's value.
                if (correctedCenterXValue != -1)
                {
                    value.X = correctedCenterXValue;
                }
                if (correctedCenterYValue != -1)
                {
                    value.Y = correctedCenterYValue;
                }
            }
            return value;
        }

        public void OnMouseDown2(PreviewHost parent, Point point, double width, double height, MouseButtonEventArgs e)
        {
            // Resets the same state as ApplyDrag, shows the move cursor when an item is active,
            // and clears the handle code to NONE.
            this.IsDragging = false;
            this.HasOutline = false;
            this.LeftOffsets = new ArrayList();
            this.PendingItems = new ArrayList();
            if (this.ActiveChild >= 0)
            {
                parent.Cursor = Cursors.SizeAll;
            }
            this.Cursor = StepCode.NONE;
        }

        public void DrawHandle(Point start, DrawingContext drawingContext)
        {
            // A 1×1 square centered on start.
            Rect rect = new Rect(start.X - 0.5, start.Y - 0.5, 1, 1);
            drawingContext.DrawRectangle(Brushes.White, new System.Windows.Media.Pen(Brushes.White, 1), rect);
        }

        #endregion
    }
}
