/*
 * Handlers in the main window turn the text-property controls, mouse input on the collage view and
 * layout lookups into calls on the shared document object, then redraw collageView and resync the
 * panels. Every control handler returns at once while suppressEvents is set. RefreshProperties
 * sets that flag while it copies the selected text item's values into the controls, so those
 * writes are not taken as user edits. Edits call MakeDocumentDirty before changing anything.
 * Discrete changes pass (true, false) and slider drags pass (true, true). FitToView computes where
 * the collage sits inside the view; BuildVisuals draws there and the mouse handlers use it to turn
 * view coordinates into collage-relative points.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using ColorPickerControl;

namespace Collage
{
    public partial class MainWindow : Window, IComponentConnector
    {
        /// <summary>
        /// Maps the checked radio button to an index passed to SetTextAlignment: Left 0, Center 1,
        /// Right 2, Justify 3. This is the same order RefreshProperties uses when it checks a radio
        /// from item.Alignment. The document is marked dirty and the panels refresh even if no
        /// radio is checked, in which case no alignment is set.
        /// </summary>
        private void changeTextAlignment(object sender, RoutedEventArgs e)
        {
            if (suppressEvents)
            {
                return;
            }
            MakeDocumentDirty(true, false, "changeTextAlignment");
            if (AlignLeftRadio.IsChecked == true)
            {
                document.SetTextAlignment(0);
            }
            else if (AlignCenterRadio.IsChecked == true)
            {
                document.SetTextAlignment(1);
            }
            else if (AlignRightRadio.IsChecked == true)
            {
                document.SetTextAlignment(2);
            }
            else if (AlignJustifyRadio.IsChecked == true)
            {
                document.SetTextAlignment(3);
            }
            collageView.InvalidateVisual();
            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        /// <summary>
        /// Applies the typed font size to the selected text item only when it parses to a usable
        /// new value. Nothing is marked dirty for rejected or unchanged input, so typing the
        /// current size again adds no change.
        /// </summary>
        private void textSizeComboBox_TextChanged(object sender, RoutedEventArgs e)
        {
            if (suppressEvents)
            {
                return;
            }
            TextItem item = document.GetSelectedText();
            if (item != null)
            {
                double oldSize = item.FontSize;
                string text = TextSizeBox.Text;
                double newSize = 0d;
                // A parse failure leaves newSize at 0, which the check below rejects. double.Parse
                // uses the current culture, matching the string.Concat formatting
                // RefreshProperties writes into this box.
                try
                {
                    newSize = double.Parse(text.Trim());
                }
                catch (Exception)
                {
                }
                // Accepts sizes of about 1 and up that differ from the current one. For example,
                // "12" over a current 10 is applied, while "0.5", "abc" and an empty box all end
                // here with no change.
                if (newSize > 0.9999999 && newSize != oldSize)
                {
                    MakeDocumentDirty(true, false, "textSizeComboBox_TextChanged");
                    item.FontSize = newSize;
                    collageView.InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Opens a modal color picker seeded with the item's current text color. Only a confirmed
        /// choice marks the document dirty and changes the item; cancelling leaves everything
        /// untouched.
        /// </summary>
        private void changeTextColor(object sender, RoutedEventArgs e)
        {
            if (suppressEvents)
            {
                return;
            }
            TextItem item = document.GetSelectedText();
            if (item != null)
            {
                ColorPickerDialog dialog = new ColorPickerDialog();
                dialog.StartingColor = item.TextColor;
                dialog.Owner = this;
                bool? result = dialog.ShowDialog();
                if (result == true)
                {
                    MakeDocumentDirty(true, false, "changeTextColor");
                    item.TextColor = dialog.SelectedColor;
                    collageView.InvalidateVisual();
                    // The swatch is set directly as well as through RefreshProperties just after,
                    // so it shows the new color at once.
                    TextColorSwatch.Fill = new SolidColorBrush(item.TextColor);
                    RefreshProperties();
                    RefreshControls();
                    UpdateButtonStates();
                }
            }
        }

        /// <summary>
        /// Copies the checkbox state to the item's shadow flag. It then enables the three shadow
        /// sliders only when a shadow is drawn, the same rule RefreshProperties applies when
        /// loading an item.
        /// </summary>
        private void changeTextDrawShadow(object sender, RoutedEventArgs e)
        {
            if (suppressEvents)
            {
                return;
            }
            TextItem item = document.GetSelectedText();
            if (item != null)
            {
                MakeDocumentDirty(true, false, "changeTextDrawShadow");
                item.HasShadow = ShadowCheckBox.IsChecked == true;
                collageView.InvalidateVisual();
                ShadowXSlider.IsEnabled = item.HasShadow;
                ShadowYSlider.IsEnabled = item.HasShadow;
                ShadowBlurSlider.IsEnabled = item.HasShadow;
            }
        }

        /// <summary>
        /// Called on each value change of the X-offset slider, so a drag produces many calls. Each
        /// one marks dirty with a second argument of true and writes the slider value straight into
        /// the item.
        /// </summary>
        private void changeTextShadowXOffset(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (suppressEvents)
            {
                return;
            }
            TextItem item = document.GetSelectedText();
            if (item != null)
            {
                MakeDocumentDirty(true, true, "changeTextShadowXOffset");
                item.ShadowOffsetX = ShadowXSlider.Value;
                collageView.InvalidateVisual();
            }
        }

        private void changeTextShadowYOffset(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (suppressEvents)
            {
                return;
            }
            TextItem item = document.GetSelectedText();
            if (item != null)
            {
                MakeDocumentDirty(true, true, "changeTextShadowYOffset");
                item.ShadowOffsetY = ShadowYSlider.Value;
                collageView.InvalidateVisual();
            }
        }

        /// <summary>
        /// Blur works like the two offset handlers. Nothing happens when no text item is selected,
        /// but MakeDocumentDirty still runs first for any selected item even if the value is
        /// unchanged.
        /// </summary>
        private void changeTextShadowBlur(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (suppressEvents)
            {
                return;
            }
            TextItem item = document.GetSelectedText();
            if (item != null)
            {
                MakeDocumentDirty(true, true, "changeTextShadowBlur");
                item.ShadowBlur = ShadowBlurSlider.Value;
                collageView.InvalidateVisual();
            }
        }

        /// <summary>
        /// Rotation acts on whatever the document treats as the current text selection. No null
        /// check happens here. RefreshProperties afterwards updates RotationLabel from the item's
        /// new angle.
        /// </summary>
        private void rotateTextClockwise(object sender, RoutedEventArgs e)
        {
            if (suppressEvents)
            {
                return;
            }
            MakeDocumentDirty(true, true, "rotateTextClockwise");
            document.RotateTextClockwise();
            collageView.InvalidateVisual();
            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        private void rotateTextAntiClockwise(object sender, RoutedEventArgs e)
        {
            if (suppressEvents)
            {
                return;
            }
            MakeDocumentDirty(true, true, "rotateTextAntiClockwise");
            document.RotateTextCounterClockwise();
            collageView.InvalidateVisual();
            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        /// <summary>
        /// Unlike the step rotations, resetting passes false as the second MakeDocumentDirty
        /// argument, like the other discrete edits.
        /// </summary>
        private void rotateTextTo0(object sender, RoutedEventArgs e)
        {
            if (suppressEvents)
            {
                return;
            }
            MakeDocumentDirty(true, false, "rotateTextTo0");
            document.ResetTextRotation();
            collageView.InvalidateVisual();
            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        /// <summary>
        /// Seeds the font dialog with the item's family, weight and style. The preview size is
        /// fixed at 14 instead of the item's size, so the dialog never changes FontSize. Only an OK
        /// result writes back, storing the family by its Source name.
        /// </summary>
        private void selectFontButton_Click(object sender, RoutedEventArgs e)
        {
            if (suppressEvents)
            {
                return;
            }
            TextItem item = document.GetSelectedText();
            if (item != null)
            {
                FontPickerDialog dialog = new FontPickerDialog();
                dialog.Owner = this;
                dialog.FontFamily = new FontFamily(item.FontFamilyName);
                dialog.FontSize = 14d;
                dialog.FontWeight = item.Weight;
                dialog.FontStyle = item.Style;
                dialog.ShowDialog();
                if (dialog.DialogResult == true)
                {
                    MakeDocumentDirty(true, false, "selectFontButton_Click");
                    item.FontFamilyName = dialog.FontFamily.Source;
                    item.Weight = dialog.FontWeight;
                    item.Style = dialog.FontStyle;
                }
                // The view and panels refresh whether the dialog was confirmed or cancelled, as
                // long as a text item was selected.
                collageView.InvalidateVisual();
                RefreshProperties();
                RefreshControls();
                UpdateButtonStates();
            }
        }

        /// <summary>
        /// Same flow as changeTextColor but for the background color and its swatch. Cancelling
        /// changes nothing.
        /// </summary>
        private void changeTextBackgroundColor(object sender, RoutedEventArgs e)
        {
            if (suppressEvents)
            {
                return;
            }
            TextItem item = document.GetSelectedText();
            if (item != null)
            {
                ColorPickerDialog dialog = new ColorPickerDialog();
                dialog.StartingColor = item.BackgroundColor;
                dialog.Owner = this;
                bool? result = dialog.ShowDialog();
                if (result == true)
                {
                    MakeDocumentDirty(true, false, "changeTextBackgroundColor");
                    item.BackgroundColor = dialog.SelectedColor;
                    collageView.InvalidateVisual();
                    BackgroundColorSwatch.Fill = new SolidColorBrush(item.BackgroundColor);
                    RefreshProperties();
                    RefreshControls();
                    UpdateButtonStates();
                }
            }
        }

        /// <summary>
        /// Passes the slider value to the document without checking for a text selection;
        /// SetTextOpacity decides what it applies to. The null check lets this run when collageView
        /// has not been assigned yet, for instance when a slider raises a value change while the
        /// window is still being built.
        /// </summary>
        private void textOpacityChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (suppressEvents)
            {
                return;
            }
            MakeDocumentDirty(true, true, "textOpacityChanged");
            document.SetTextOpacity(OpacitySlider.Value);
            if (collageView != null)
            {
                collageView.InvalidateVisual();
            }
        }

        /// <summary>
        /// Background opacity follows the same pattern as text opacity, through
        /// SetTextBackgroundOpacity.
        /// </summary>
        private void textBackgroundOpacityChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (suppressEvents)
            {
                return;
            }
            MakeDocumentDirty(true, true, "textBackgroundOpacityChanged");
            document.SetTextBackgroundOpacity(BackgroundOpacitySlider.Value);
            if (collageView != null)
            {
                collageView.InvalidateVisual();
            }
        }

        /// <summary>
        /// Scales the collage to the largest rectangle of the same aspect ratio that fits inside
        /// bounds, centred along the spare axis. For example, with a 1000x500 collage (ratio 0.5)
        /// in 800x600 bounds (ratio 0.75), the first branch fits the width: the size is 800x400,
        /// placed at (0, 100).
        /// </summary>
        public Rect FitToView(Rect bounds)
        {
            double collageWidth = document.Width;
            double collageHeight = document.Height;
            Point origin;
            Size size;
            // If the collage is relatively wider than the bounds, the width fills and the height
            // is letterboxed. Otherwise the height fills and the spare width is split on both
            // sides.
            if (collageHeight / collageWidth < bounds.Height / bounds.Width)
            {
                size = new Size(bounds.Width, bounds.Width / collageWidth * collageHeight);
                origin = new Point(0d, (bounds.Height - size.Height) / 2d);
            }
            else
            {
                size = new Size(bounds.Height / collageHeight * collageWidth, bounds.Height);
                origin = new Point((bounds.Width - size.Width) / 2d, 0d);
            }
            return new Rect(origin.X, origin.Y, size.Width, size.Height);
        }

        /// <summary>
        /// Rebuilds the view's visuals from scratch. It adds one light-gray background visual
        /// covering the whole view. Under it sits a container with a drop shadow, moved to the
        /// fitted area. Under that is a clipped container the document renders into, so the collage
        /// itself draws in local coordinates starting at (0, 0).
        /// </summary>
        public void BuildVisuals(VisualCollection visuals, double width, double height)
        {
            // Clearing first keeps repeated rebuilds from stacking old visuals under new ones.
            visuals.Clear();
            DrawingVisual background = new DrawingVisual();
            using (DrawingContext context = background.RenderOpen())
            {
                context.DrawRectangle(Brushes.LightGray, null, new Rect(0d, 0d, width, height));
            }
            Rect area = FitToView(new Rect(0d, 0d, width, height));
            ContainerVisual shadowed = new ContainerVisual();
            shadowed.Offset = new Vector(area.X, area.Y);
            // The effect sits on the outer container, so the shadow follows the clipped collage
            // edges, not the full view.
            DropShadowEffect shadow = new DropShadowEffect();
            shadow.Opacity = 0.6;
            shadow.ShadowDepth = 2.5;
            shadow.Direction = 320d;
            shadowed.Effect = shadow;
            ContainerVisual clipped = new ContainerVisual();
            // The clip limits document drawing to the fitted area, so items dragged past the
            // collage edge are cut off instead of drawing over the gray margin.
            clipped.Clip = new RectangleGeometry(new Rect(0d, 0d, area.Width, area.Height));
            document.RenderCanvas(clipped, area.Width, area.Height, 0d, area.Height, false, null, 0d, 100d);
            shadowed.Children.Add(clipped);
            background.Children.Add(shadowed);
            visuals.Add(background);
        }

        private void onScreenDrawingView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The document is marked dirty on every press, before hit testing, whether or not
            // anything ends up changed. IsWatermarkPending stays true until the button is released
            // or the pointer leaves the view.
            MakeDocumentDirty(true, false, "onScreenDrawingView_MouseLeftButtonDown");
            document.IsWatermarkPending = true;
            Rect area = FitToView(new Rect(0d, 0d, collageView.ActualWidth, collageView.ActualHeight));
            Point position = e.GetPosition(collageView);
            // Subtracting the fitted area's origin makes the point relative to the collage's
            // top-left corner, the same space BuildVisuals renders in. Every mouse handler does
            // this conversion the same way.
            Point point = new Point(position.X - area.X, position.Y - area.Y);
            document.HandleMouseDown(collageView, point, area.Width, area.Height, e);
            // After the document processes the press, the editor tab follows the selection: tab 1
            // when an image is selected, otherwise tab 2 with the text box focused when a text
            // item is. An image selection takes priority.
            if (document.SelectedImageIndex != -1)
            {
                EditorTabs.SelectedIndex = 1;
            }
            else if (document.SelectedTextIndex != -1)
            {
                EditorTabs.SelectedIndex = 2;
                TextContentBox.Focus();
            }
            collageView.InvalidateVisual();
            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        /// <summary>
        /// While the left button is held, the move is passed to HandleMouseMove and the view
        /// redraws. Otherwise only HandleMouseInBounds runs, with no redraw, dirty mark or panel
        /// refresh here.
        /// </summary>
        private void onScreenDrawingView_MouseMove(object sender, MouseEventArgs e)
        {
            Rect area = FitToView(new Rect(0d, 0d, collageView.ActualWidth, collageView.ActualHeight));
            Point position = e.GetPosition(collageView);
            Point point = new Point(position.X - area.X, position.Y - area.Y);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Drags pass false as the first MakeDocumentDirty argument, unlike the press,
                // which already passed true.
                MakeDocumentDirty(false, true, "onScreenDrawingView_MouseMove");
                document.HandleMouseMove(collageView, point, area.Width, area.Height);
                collageView.InvalidateVisual();
                return;
            }
            document.HandleMouseInBounds(collageView, point, area.Width, area.Height);
        }

        /// <summary>
        /// Ends the press begun in MouseLeftButtonDown. The watermark flag is cleared before the
        /// document handles the release, and the panels refresh to show the final selection and
        /// rotation.
        /// </summary>
        private void onScreenDrawingView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            document.IsWatermarkPending = false;
            Rect area = FitToView(new Rect(0d, 0d, collageView.ActualWidth, collageView.ActualHeight));
            Point position = e.GetPosition(collageView);
            Point point = new Point(position.X - area.X, position.Y - area.Y);
            document.HandleMouseUp(collageView, point, area.Width, area.Height, e);
            collageView.InvalidateVisual();
            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        /// <summary>
        /// Leaving the view is treated as a release so a drag cannot stay active after the pointer
        /// is gone. The point (-1e6, -1e6) is far outside any fitted area. The event args are null,
        /// so HandleMouseUp gets no button event in this case.
        /// </summary>
        private void onScreenDrawingView_MouseLeave(object sender, MouseEventArgs e)
        {
            document.IsWatermarkPending = false;
            Rect area = FitToView(new Rect(0d, 0d, collageView.ActualWidth, collageView.ActualHeight));
            document.HandleMouseUp(collageView, new Point(-1e+06, -1e+06), area.Width, area.Height, null);
            collageView.InvalidateVisual();
            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        /// <summary>
        /// Maps the document caption to a layout index from 0 to 7 by exact, case-sensitive string
        /// match. Any caption not listed also returns 0, the same as "pile".
        /// </summary>
        public int GetLayoutIndex()
        {
            if (document.Caption.Equals("pile"))
            {
                return 0;
            }
            if (document.Caption.Equals("circlepile"))
            {
                return 1;
            }
            if (document.Caption.Equals("grid"))
            {
                return 2;
            }
            if (document.Caption.Equals("mosaic"))
            {
                return 3;
            }
            if (document.Caption.Equals("centerframe"))
            {
                return 4;
            }
            if (document.Caption.Equals("zigmosaic"))
            {
                return 5;
            }
            if (document.Caption.Equals("hexagon"))
            {
                return 6;
            }
            if (document.Caption.Equals("gallery"))
            {
                return 7;
            }
            return 0;
        }

        /// <summary>
        /// Returns the index of the first layout entry whose pixel size matches the document in
        /// either orientation and whose resolution matches exactly, or -1 if none match. For
        /// example, a 1800x1200 document matches an entry of PixelWidth 1200 and PixelHeight 1800
        /// with the same resolution.
        /// </summary>
        public int FindLayoutEntry()
        {
            for (int index = 0; index < layoutEntries.Count; index++)
            {
                // The cast assumes every element of layoutEntries is a PrintSize; any other
                // element type throws here.
                PrintSize size = (PrintSize)layoutEntries[index];
                bool sameSize = (size.PixelHeight == document.Height && size.PixelWidth == document.Width)
                    || (size.PixelHeight == document.Width && size.PixelWidth == document.Height);
                if (sameSize && size.Resolution == document.Resolution)
                {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        /// Resets toolbar enablement from the current selection. The buttons set to true are
        /// enabled unconditionally. RotateLeftButton needs any selection, and the rest depend on
        /// IsImageSelected. It is called after each handler that can change the selection, so these
        /// states follow every edit.
        /// </summary>
        public void UpdateButtonStates()
        {
            BringForwardButton.IsEnabled = true;
            CutButton.IsEnabled = true;
            CopyButton.IsEnabled = true;
            PasteButton.IsEnabled = true;
            UngroupButton.IsEnabled = true;
            LayerComboBox.IsEnabled = true;
            FontComboBox.IsEnabled = document.IsImageSelected();
            ZoomComboBox.IsEnabled = true;
            RotateLeftButton.IsEnabled = document.HasAnySelection();
            FillButton.IsEnabled = document.IsImageSelected();
            DashButton.IsEnabled = document.IsImageSelected();
            SendBackwardButton.IsEnabled = true;
            DuplicateButton.IsEnabled = true;
            DeleteButton.IsEnabled = true;
            SelectAllButton.IsEnabled = true;
            GroupButton.IsEnabled = true;
            RotateRightButton.IsEnabled = document.IsImageSelected();
            FlipHorizontalButton.IsEnabled = document.IsImageSelected();
            FlipVerticalButton.IsEnabled = document.IsImageSelected();
            ShapeComboBox.IsEnabled = document.IsImageSelected();
            StrokeButton.IsEnabled = document.IsImageSelected();
            SetAsCenterButton.IsEnabled = document.IsImageSelected();
            ArrowButton.IsEnabled = document.IsImageSelected();
            SnapButton.IsEnabled = document.IsImageSelected();
            GridButton.IsEnabled = document.IsImageSelected();
            PrintButton.IsEnabled = document.IsImageSelected();
            ExportButton.IsEnabled = document.IsImageSelected();
        }

        /// <summary>
        /// Pushes the selected text item's properties into the side panel controls. suppressEvents
        /// is held true throughout, so the value and text changes made here do not re-enter the
        /// handlers above and mark the document dirty. It must be reset at the end, or every
        /// control handler would stay disabled.
        /// </summary>
        public void RefreshProperties()
        {
            suppressEvents = true;
            TextItem item = document.GetSelectedText();
            if (item != null)
            {
                TextPropertiesPanel.Visibility = Visibility.Visible;
                FontPanel.Visibility = Visibility.Visible;
                OpacityPanel.Visibility = Visibility.Visible;
                ShadowPanel.Visibility = Visibility.Visible;
                BackgroundPanel.Visibility = Visibility.Visible;
                PropertiesScroller.Visibility = Visibility.Visible;
                // StateGrid and LockedGrid are hidden here but set again by the lock check below,
                // which decides their final visibility.
                StateGrid.Visibility = Visibility.Hidden;
                LockedGrid.Visibility = Visibility.Hidden;
                TextContentBox.Text = item.Text;
                FontButton.Content = item.FontFamilyName;
                FontButton.FontFamily = new FontFamily(item.FontFamilyName);
                FontButton.FontStyle = item.Style;
                FontButton.FontWeight = item.Weight;
                FontButton.FontStretch = item.Stretch;
                // string.Concat formats the size in the current culture, which the TextChanged
                // handler parses back with double.Parse.
                TextSizeBox.Text = string.Concat(item.FontSize);
                // All four radios are set explicitly in each branch so exactly one reflects the
                // item's alignment. An alignment outside these four leaves the radios as they
                // were.
                if (item.Alignment == TextAlignment.Left)
                {
                    AlignLeftRadio.IsChecked = true;
                    AlignCenterRadio.IsChecked = false;
                    AlignRightRadio.IsChecked = false;
                    AlignJustifyRadio.IsChecked = false;
                }
                else if (item.Alignment == TextAlignment.Center)
                {
                    AlignLeftRadio.IsChecked = false;
                    AlignCenterRadio.IsChecked = true;
                    AlignRightRadio.IsChecked = false;
                    AlignJustifyRadio.IsChecked = false;
                }
                else if (item.Alignment == TextAlignment.Right)
                {
                    AlignLeftRadio.IsChecked = false;
                    AlignCenterRadio.IsChecked = false;
                    AlignRightRadio.IsChecked = true;
                    AlignJustifyRadio.IsChecked = false;
                }
                else if (item.Alignment == TextAlignment.Justify)
                {
                    AlignLeftRadio.IsChecked = false;
                    AlignCenterRadio.IsChecked = false;
                    AlignRightRadio.IsChecked = false;
                    AlignJustifyRadio.IsChecked = true;
                }
                TextColorSwatch.Fill = new SolidColorBrush(item.TextColor);
                ShadowCheckBox.IsChecked = item.HasShadow;
                ShadowXSlider.Value = item.ShadowOffsetX;
                ShadowYSlider.Value = item.ShadowOffsetY;
                ShadowBlurSlider.Value = item.ShadowBlur;
                // Sliders keep their loaded values even when disabled, so turning the shadow back
                // on restores the last offsets and blur.
                ShadowXSlider.IsEnabled = item.HasShadow;
                ShadowYSlider.IsEnabled = item.HasShadow;
                ShadowBlurSlider.IsEnabled = item.HasShadow;
                OpacitySlider.Value = item.Opacity;
                BackgroundOpacitySlider.Value = item.BackgroundOpacity;
                BackgroundColorSwatch.Fill = new SolidColorBrush(item.BackgroundColor);
                RotationLabel.Content = item.GetRotationDegrees();
            }
            else
            {
                TextPropertiesPanel.Visibility = Visibility.Hidden;
                FontPanel.Visibility = Visibility.Hidden;
                OpacityPanel.Visibility = Visibility.Hidden;
                ShadowPanel.Visibility = Visibility.Hidden;
                BackgroundPanel.Visibility = Visibility.Hidden;
                PropertiesScroller.Visibility = Visibility.Hidden;
            }
            // With text items locked, adding and reordering are disabled and LockedGrid is shown
            // instead of StateGrid, whether or not an item is selected.
            if (document.LockTextItems)
            {
                AddTextButton.IsEnabled = false;
                MoveUpButton.IsEnabled = false;
                MoveDownButton.IsEnabled = false;
                StateGrid.Visibility = Visibility.Hidden;
                LockedGrid.Visibility = Visibility.Visible;
            }
            else
            {
                AddTextButton.IsEnabled = true;
                MoveUpButton.IsEnabled = document.IsTextSelected();
                MoveDownButton.IsEnabled = document.IsTextSelected();
                // StateGrid is shown only when text items exist but none is selected. With no
                // items, or with one selected, it stays hidden.
                if (document.TextItems.Count > 0 && !document.IsTextSelected())
                {
                    StateGrid.Visibility = Visibility.Visible;
                }
                else
                {
                    StateGrid.Visibility = Visibility.Hidden;
                }
                LockedGrid.Visibility = Visibility.Hidden;
            }
            // These checkboxes are written while suppressEvents is still true, so their handlers
            // do not treat the sync as a user change.
            SnapCheckBox.IsChecked = document.LockPickedImages;
            LockedCheckBox.IsChecked = document.LockTextItems;
            suppressEvents = false;
        }
    }
}
