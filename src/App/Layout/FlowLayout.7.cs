/*
 * Handles a drag on a layout preview by moving a shared edge between two groups of rectangles, or
 * by adjusting the active element's image handler. OnMouseMove reads the current Cursor mode and
 * the drag points (DragStart, DragEnd, EndPoint), then calls FindNearestOffset to snap the moved
 * edge. FindNearestOffset also stores the chosen value in lineSpacing and sets isCompact from a
 * table flag, so a call changes state as well as returning a value.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
namespace App.Layout {
    internal partial class FlowLayout : CanvasTool {
        public double FindNearestOffset(double offset) {
            // overflowItems is searched before scaleSteps, so the first step in overflowItems
            // within tolerance wins even if a step in scaleSteps is closer. Each branch sets
            // isCompact from its own table entry.
            foreach (double step in overflowItems) {
                if (Math.Abs(step - offset) < ConstantTable.GetDouble(22196)) {
                    isCompact = ConstantTable.GetInt(22204) != 0;
                    lineSpacing = step;
                    return step;
                }
            }
            foreach (double step in scaleSteps) {
                if (Math.Abs(step - offset) < ConstantTable.GetDouble(22208)) {
                    isCompact = ConstantTable.GetInt(22216) != 0;
                    lineSpacing = step;
                    return step;
                }
            }
            // When no step is within tolerance, the offset is kept unchanged and stored as
            // lineSpacing.
            lineSpacing = offset;
            isCompact = ConstantTable.GetInt(22220) != 0;
            return offset;
        }
        public override void OnMouseMove(PreviewHost host, Point position, double scaleX, double scaleY) {
            IsSelecting = ConstantTable.GetInt(22224) != 0;
            if ((int)Cursor == ConstantTable.GetInt(22228)) {
                Logger.Log(StringTable.GetString(30590));
                // Dividing the screen-space drag by scaleX gives the distance in item units.
                double deltaX = (DragEnd.X - EndPoint.X) / scaleX;
                double minWidth = ConstantTable.GetDouble(22232);
                // Rows lose deltaX of width as their left edge moves right, while columns gain it.
                // minWidth ends as the smallest width either group would have after the move.
                foreach (RectItem item in cachedRows) {
                    if (item.bounds.Width - deltaX < minWidth) {
                        minWidth = item.bounds.Width - deltaX;
                    }
                }
                foreach (RectItem item in cachedColumns) {
                    if (item.bounds.Width + deltaX < minWidth) {
                        minWidth = item.bounds.Width + deltaX;
                    }
                }
                // The edge moves only if every resulting width stays above the threshold, so no
                // rectangle collapses.
                if (minWidth > ConstantTable.GetDouble(22240)) {
                    Logger.Log(StringTable.GetString(30653));
                    Logger.Log(string.Format(StringTable.GetString(30690), (object)deltaX));
                    // The first row's new X is snapped, then converted back to a delta. For
                    // example, with X = 100 and deltaX = 7, a step at 110 within tolerance gives
                    // deltaX = 110 − 100 = 10, so both groups shift by the snapped amount.
                    deltaX = FindNearestOffset(((RectItem)cachedRows[ConstantTable.GetInt(22248)]).bounds.X + deltaX);
                    deltaX -= ((RectItem)cachedRows[ConstantTable.GetInt(22252)]).bounds.X;
                    Logger.Log(string.Format(StringTable.GetString(30745), (object)deltaX));
                    // Rows keep their right edge fixed (X up, Width down by the same delta), while
                    // columns keep their left edge and widen, so the shared edge stays aligned.
                    foreach (RectItem item in cachedRows) {
                        item.bounds = new Rect(item.bounds.X + deltaX, item.bounds.Y, item.bounds.Width - deltaX, item.bounds.Height);
                    }
                    foreach (RectItem item in cachedColumns) {
                        item.bounds = new Rect(item.bounds.X, item.bounds.Y, item.bounds.Width + deltaX, item.bounds.Height);
                    }
                }
            } else if ((int)Cursor == ConstantTable.GetInt(22256)) {
                // The vertical case mirrors the horizontal one: pages shrink from the top and
                // bottomItems grow.
                double deltaY = (DragEnd.Y - EndPoint.Y) / scaleY;
                double minHeight = ConstantTable.GetDouble(22260);
                foreach (RectItem item in cachedPages) {
                    if (item.bounds.Height - deltaY < minHeight) {
                        minHeight = item.bounds.Height - deltaY;
                    }
                }
                foreach (RectItem item in bottomItems) {
                    if (item.bounds.Height + deltaY < minHeight) {
                        minHeight = item.bounds.Height + deltaY;
                    }
                }
                if (minHeight > ConstantTable.GetDouble(22268)) {
                    // The first page's snapped Y sets deltaY for all pages and bottomItems alike.
                    double snapped = FindNearestOffset(((RectItem)cachedPages[ConstantTable.GetInt(22276)]).bounds.Y + deltaY);
                    deltaY = snapped - ((RectItem)cachedPages[ConstantTable.GetInt(22280)]).bounds.Y;
                    foreach (RectItem item in cachedPages) {
                        item.bounds = new Rect(item.bounds.X, item.bounds.Y + deltaY, item.bounds.Width, item.bounds.Height - deltaY);
                    }
                    foreach (RectItem item in bottomItems) {
                        item.bounds = new Rect(item.bounds.X, item.bounds.Y, item.bounds.Width, item.bounds.Height + deltaY);
                    }
                }
            }
            if (ActiveElement >= ConstantTable.GetInt(22284)) {
                RectItem element = (RectItem)Elements[ActiveElement];
                if (!element.IsEmpty()) {
                    double scaledDistance = MeasureScaledDistance(scaleX, scaleY);
                    double extent = MeasureExtent(scaleX, scaleY);
                    // The element's size is turned into screen units, then reduced by
                    // table-weighted multiples of the scaled distance and extent. The result is
                    // the area the handler lays the bitmap into.
                    double width = element.bounds.Width * scaleX - ConstantTable.GetDouble(22288) * scaledDistance - ConstantTable.GetDouble(22296) * extent;
                    double height = element.bounds.Height * scaleY - ConstantTable.GetDouble(22304) * scaledDistance - ConstantTable.GetDouble(22312) * extent;
                    if ((int)Cursor == ConstantTable.GetInt(22320) || (int)Cursor == ConstantTable.GetInt(22324)) {
                        double dragX = DragEnd.X - EndPoint.X;
                        double dragY = DragEnd.Y - EndPoint.Y;
                        CallbackHandler handler = element.Handler;
                        BitmapImage bitmap = LoadBitmap(element.ImagePath, ConstantTable.GetInt(22328) != 0, ConstantTable.GetInt(22332));
                        // A handler is created on first use, and its Rotation is copied into this
                        // tool.
                        if (handler == null) {
                            handler = CallbackHandler.Create(bitmap, width, height);
                            Rotation = handler.Rotation;
                        }
                        // Refresh runs before the change, so the handler matches the current
                        // bitmap and size. Its Rotation is copied back only when Refresh returns
                        // true.
                        if (handler.Refresh(bitmap, width, height)) {
                            Rotation = handler.Rotation;
                        }
                        if ((int)Cursor == ConstantTable.GetInt(22336)) {
                            handler.Offset(bitmap, width, height, dragX, dragY);
                        } else if ((int)Cursor == ConstantTable.GetInt(22340)) {
                            Rect itemBounds = ExpandItemBounds(element, scaledDistance, scaleX, scaleY);
                            Point center = new Point(itemBounds.X + itemBounds.Width / ConstantTable.GetDouble(22344), itemBounds.Y + itemBounds.Height / ConstantTable.GetDouble(22352));
                            double startDistance = Logger.Distance(center, DragStart);
                            double endDistance = Logger.Distance(center, DragEnd);
                            // Rotation scales by the ratio of the start and end distances from the
                            // element's centre. For example, a start of 50, an end of 100 and a
                            // Rotation of 2 give 1, so dragging away lowers it. Values above the
                            // table limit are replaced by a fixed table value.
                            double newRotation = Rotation * (startDistance / endDistance);
                            if (newRotation > ConstantTable.GetDouble(22360)) {
                                newRotation = ConstantTable.GetDouble(22368);
                            }
                            handler.Rotation = newRotation;
                        }
                        // A second Refresh applies the offset or rotation change before the
                        // handler is stored back on the element.
                        if (handler.Refresh(bitmap, width, height)) {
                            Rotation = handler.Rotation;
                        }
                        ((LayoutItem)Elements[ActiveElement]).Handler = handler;
                    }
                }
            }
        }
    }
}
