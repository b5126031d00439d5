/*
 * Draws a rotated grid of repeated text tiles, keeps the page pixel dimensions in LastTicks and
 * CreatedTicks, and manages a list of PageItem pages. LastTicks takes a width role and
 * CreatedTicks a height role: presets copy PixelWidth into LastTicks, and new pages are built from
 * the pair in that order. ActiveChild indexes Pages and marks the page that the setters, the mouse
 * handler and the add, duplicate and remove operations act on. Most of these methods call
 * ResetPan, SetPanY or SetPanX before they change the pair or the selection.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace App.Layout {
internal abstract partial class CanvasTool {
    /// <summary>
    /// Each tile gets its own DrawingVisual added to container, so the tile count is the number of
    /// visuals created. The font size scales with the shorter side of the area, and the cell counts
    /// come from how many copies of the measured text fit across and down.
    /// </summary>
    public void RenderTiles(ContainerVisual container, double width, double height, bool preview) {
        Point position;
        string text = StringTable.GetString(26466);
        // The smaller of width and height, so the text scales with the shorter side.
        double size = width > height ? height : width;
        double fontSize = ConstantTable.GetDouble(13792) * (size / ConstantTable.GetDouble(13800));
        FormattedText primaryText = new FormattedText(text, CultureInfo.CurrentCulture, (FlowDirection) ConstantTable.GetInt32(13808), new Typeface(new FontFamily(StringTable.GetString(26364)), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), fontSize, new SolidColorBrush(Color.FromRgb((byte) ConstantTable.GetInt32(13812), (byte) ConstantTable.GetInt32(13816), (byte) ConstantTable.GetInt32(13820))));
        // Same text, font and size as primaryText; only the flow direction and brush come from
        // different table entries.
        FormattedText alternateText = new FormattedText(text, CultureInfo.CurrentCulture, (FlowDirection) ConstantTable.GetInt32(13824), new Typeface(new FontFamily(StringTable.GetString(26364)), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), fontSize, new SolidColorBrush(Color.FromRgb((byte) ConstantTable.GetInt32(13828), (byte) ConstantTable.GetInt32(13832), (byte) ConstantTable.GetInt32(13836))));
        // The count of text widths that fit across is truncated, divided, then raised to a table
        // minimum when it falls below a table threshold.
        int columns = (int) (width / primaryText.Width);
        columns /= ConstantTable.GetInt32(13840);
        if (columns < ConstantTable.GetInt32(13844)) {
            columns = ConstantTable.GetInt32(13848);
        }
        int rows = (int) (height / primaryText.Height);
        rows /= ConstantTable.GetInt32(13852);
        if (rows < ConstantTable.GetInt32(13856)) {
            rows = ConstantTable.GetInt32(13860);
        }
        for (int column = ConstantTable.GetInt32(13864)*columns; column < ConstantTable.GetInt32(13944)*columns; column += ConstantTable.GetInt32(13940)) {
            for (int row = ConstantTable.GetInt32(13868)*rows; row < ConstantTable.GetInt32(13936)*rows; row += ConstantTable.GetInt32(13932)) {
                bool alternate = (byte) ConstantTable.GetInt32(13872) != 0;
                // The choice between the two texts depends only on the remainders of the absolute
                // column and row indices, so a tile's look is a function of its grid position.
                if (Math.Abs(column)%ConstantTable.GetInt32(13876) == 0 && Math.Abs(row)%ConstantTable.GetInt32(13880) == 0 || Math.Abs(column)%ConstantTable.GetInt32(13884) == ConstantTable.GetInt32(13888) && Math.Abs(row)%ConstantTable.GetInt32(13892) == ConstantTable.GetInt32(13896)) {
                    alternate = (byte) ConstantTable.GetInt32(13900) != 0;
                } else {
                    alternate = (byte) ConstantTable.GetInt32(13904) != 0;
                }

                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext context = visual.RenderOpen()) {
                    // The rotation is pushed before drawing, so it applies around the visual's
                    // origin and also moves the computed position, not just the glyphs.
                    context.PushTransform(new RotateTransform(ConstantTable.GetDouble(13908)));
                    // The cell size is the area divided by the clamped counts, and a fixed table
                    // offset is added to each axis.
                    position = new Point(ConstantTable.GetDouble(13916) + width / columns * column, ConstantTable.GetDouble(13924) + height / rows * row);
                    if (alternate) {
                        context.DrawText(alternateText, position);
                    } else {
                        context.DrawText(primaryText, position);
                    }
                }

                container.Children.Add(visual);
            }
        }
    }

    /// <summary>
    /// Orders the LastTicks and CreatedTicks pair by swapping it. Mode 0 leaves LastTicks as the
    /// larger value, the table-defined mode leaves CreatedTicks as the larger one, and any other
    /// mode changes nothing beyond ResetPan.
    /// </summary>
    public virtual void ApplySelectionMode(int mode) {
        ResetPan();
        if (mode == 0) {
            if (CreatedTicks > LastTicks) {
                long swap = CreatedTicks;
                CreatedTicks = LastTicks;
                LastTicks = swap;
            }
        } else if (mode == ConstantTable.GetInt32(13948)) {
            if (CreatedTicks < LastTicks) {
                long swap = CreatedTicks;
                CreatedTicks = LastTicks;
                LastTicks = swap;
            }
        }
    }


    /// <summary>
    /// Unless the preset is fixed, the current orientation is kept and the preset's sides are
    /// fitted to it. For example, with CreatedTicks 1000, LastTicks 500 and a preset of 800 by 600,
    /// CreatedTicks becomes 800 and LastTicks 600. When the two are equal, the else branch gives
    /// LastTicks the larger side.
    /// </summary>
    public virtual void RestoreState(ExportPreset preset) {
        ResetPan();
        if (preset.IsFixed) {
            LastTicks = preset.PixelWidth;
            CreatedTicks = preset.PixelHeight;
        } else if (CreatedTicks > LastTicks) {
            CreatedTicks = preset.PixelHeight > preset.PixelWidth ? preset.PixelHeight : preset.PixelWidth;
            LastTicks = preset.PixelHeight > preset.PixelWidth ? preset.PixelWidth : preset.PixelHeight;
        } else {
            CreatedTicks = preset.PixelHeight > preset.PixelWidth ? preset.PixelWidth : preset.PixelHeight;
            LastTicks = preset.PixelHeight > preset.PixelWidth ? preset.PixelHeight : preset.PixelWidth;
        }
        AccessedTicks = preset.Dpi;
    }

    public void LoadImage(string path) {
        BitmapImage bitmap = Logger.LoadBitmap(path, ConstantTable.GetInt32(13952) != 0, ConstantTable.GetInt32(13956));
        // A null bitmap leaves ImagePath, Image and IsLocked at their previous values, so a failed
        // load keeps the old image.
        if (bitmap != null) {
            ImagePath = path;
            Image = bitmap;
            IsLocked = ConstantTable.GetInt32(13960) != 0;
        }
    }

    public void AddPage() {
        ResetPan();
        // Once the list holds more than the threshold, the new page clones an existing entry
        // counted back from the end. Otherwise it is built from the current LastTicks and
        // CreatedTicks.
        if (Pages.Count > ConstantTable.GetInt32(13964)) {
            PageItem lastItem = (PageItem) Pages[Pages.Count - ConstantTable.GetInt32(13968)];
            Pages.Add(lastItem.Clone());
        } else {
            Pages.Add(new PageItem(LastTicks, CreatedTicks));
        }

        // The selection is moved only when IsCached2 is false.
        if (!IsCached2) {
            ActiveChild = Pages.Count - ConstantTable.GetInt32(13972);
        }
    }

    public void DuplicateCurrentPage() {
        if (ActiveChild >= ConstantTable.GetInt32(13976)) {
            // The copy is appended at the end of Pages rather than after the source page, and its
            // name gets a suffix from the string table.
            int index = ActiveChild;
            PageItem item = (PageItem) Pages[index];
            PageItem copy = item.Clone();
            copy.Name = item.Name + StringTable.GetString(26507);
            Pages.Add(copy);
            if (!IsCached2) {
                ActiveChild = Pages.Count - ConstantTable.GetInt32(13980);
            }
        }
    }

    public void RemoveCurrentPage() {
        if (ActiveChild >= ConstantTable.GetInt32(13984)) {
            // The index is read before SetPanY runs, so the removal uses the selection as it was
            // when the method was entered.
            int index = ActiveChild;
            SetPanY();
            Pages.RemoveAt(index);
        }
    }

    /// <summary>
    /// Alignment codes that match none of the table values leave the page's alignment unchanged.
    /// </summary>
    public void SetTextAlignment(int alignment) {
        PageItem item = CurrentEntry();
        if (item != null) {
            if (alignment == 0) {
                item.TextAlignment = (TextAlignment) ConstantTable.GetInt32(13988);
            } else if (alignment == ConstantTable.GetInt32(13992)) {
                item.TextAlignment = (TextAlignment) ConstantTable.GetInt32(13996);
            } else if (alignment == ConstantTable.GetInt32(14000)) {
                item.TextAlignment = (TextAlignment) ConstantTable.GetInt32(14004);
            } else if (alignment == ConstantTable.GetInt32(14008)) {
                item.TextAlignment = (TextAlignment) ConstantTable.GetInt32(14012);
            }
        }
    }

    /// <summary>
    /// This setter and the ones below do nothing when CurrentEntry returns null.
    /// </summary>
    public void SetForeground(Color color) {
        PageItem item = CurrentEntry();
        if (item != null) {
            item.Foreground = color;
        }
    }

    public void SetFontSize(double value) {
        PageItem item = CurrentEntry();
        if (item != null) {
            item.FontSize = value;
        }
    }

    public void SetBackground(Color color) {
        PageItem item = CurrentEntry();
        if (item != null) {
            item.Background = color;
        }
    }

    public void SetPadding(double value) {
        PageItem item = CurrentEntry();
        if (item != null) {
            item.Padding = value;
        }
    }

    public void AttachPageChanged() {
        PageItem item = CurrentEntry();
        if (item != null) {
            // Adds a table amount to Offset; DetachPageChanged subtracts one and ResetPageChanged
            // sets a fixed value.
            item.Offset += ConstantTable.GetDouble(14016);
        }
    }

    public void DetachPageChanged() {
        PageItem item = CurrentEntry();
        if (item != null) {
            item.Offset -= ConstantTable.GetDouble(14024);
        }
    }

    public void ResetPageChanged() {
        PageItem item = CurrentEntry();
        if (item != null) {
            item.Offset = ConstantTable.GetDouble(14032);
        }
    }

    public void UpdateLayout() {
        PageItem item = CurrentEntry();
        if (item != null) {
            // LastTicks is passed as both of the first two arguments, followed by CreatedTicks.
            item.Arrange(LastTicks, LastTicks, CreatedTicks);
        }
    }

    /// <summary>
    /// Hit-testing the active page comes first, and its result decides whether selection by
    /// position runs. FindItemAt runs only when Cursor still equals the table value checked below,
    /// either from that hit test or because there is no active page.
    /// </summary>
    public void OnMouseDown3(PreviewHost host, Point point, double width, double height, MouseButtonEventArgs e) {
        IsDragging = ConstantTable.GetInt32(14040) != 0;
        Cursor = (StepCode) ConstantTable.GetInt32(14044);
        if (ActiveChild >= ConstantTable.GetInt32(14048)) {
            PageItem item = (PageItem) Pages[ActiveChild];
            Cursor = item.HitTest(point, width, height, LastTicks, CreatedTicks);
            if (Cursor != (StepCode) ConstantTable.GetInt32(14052)) {
                var cursor = Logger.CreateCursor(item.GetCursorType());
                host.Cursor = cursor;
            }
        }

        if (Cursor == (StepCode) ConstantTable.GetInt32(14056)) {
            int index = FindItemAt(point, width, height);
            // A miss clears the pan state through SetPanY and stops, leaving ActiveChild as it
            // was.
            if (index < ConstantTable.GetInt32(14060)) {
                SetPanY();
                return;
            }

            // Clicks whose count differs from the table value fall through without changing the
            // selection.
            if (e.ClickCount == ConstantTable.GetInt32(14064)) {
                if (ActiveChild == index) {
                    // Clicking the already active page while either table key is held only calls
                    // SetPanY and keeps the current selection.
                    if (Keyboard.IsKeyDown((Key) ConstantTable.GetInt32(14068)) || Keyboard.IsKeyDown((Key) ConstantTable.GetInt32(14072))) {
                        SetPanY();
                        return;
                    }
                }

                // Otherwise both pan states are reset before the hit page becomes ActiveChild and
                // the host shows the move cursor.
                SetPanY();
                SetPanX();
                ActiveChild = index;
                host.Cursor = Cursors.SizeAll;
                return;
            }
        }
    }
}
}
