/*
 * Event handlers for a text panel of MainWindow2, plus the geometry that renders its preview. Each
 * handler returns at once while isLoading is set. Otherwise it calls RecordHistory with two flags
 * and a label from the constant and string tables, applies one change to the current PageItem or
 * to layout, and invokes Holder70 with ZoomController; some also refresh the views and control
 * states. FitToViewport fits the layout's size into a rectangle, and ComputeTextOffset combines
 * that fit with the shared scale and origin fields. RenderPreview uses both to rebuild a visual
 * tree and set renderBounds.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ColorPickerControl;
using Xceed.Wpf.Toolkit;

namespace App.Layout {
	public partial class MainWindow2 : Window {

        private void changeTextShadowYOffset(object sender, RoutedPropertyChangedEventArgs<double> e) {
            // Value changes raised while isLoading is true are ignored, so no history entry is
            // recorded and the item is left untouched.
            if (isLoading) {
                return;
            }
            // With no current entry the handler does nothing, not even record history.
            PageItem item = layout.CurrentEntry();
            if (item != null) {
                // RecordHistory runs before the new value is written to the item.
                RecordHistory(ConstantTable.GetInt32(4896) != 0, ConstantTable.GetInt32(4900) != 0, StringTable.GetString(15605));
                item.TextShadowYOffset = GreenSlider.Value;
                Holder70.Invoke(ZoomController);
            }
        }

        private void changeTextShadowBlur(object sender, RoutedPropertyChangedEventArgs<double> e) {
            if (isLoading) {
                return;
            }
            PageItem item = layout.CurrentEntry();
            if (item != null) {
                RecordHistory(ConstantTable.GetInt32(4904) != 0, ConstantTable.GetInt32(4908) != 0, StringTable.GetString(15652));
                item.TextShadowBlur = BlueSlider.Value;
                Holder70.Invoke(ZoomController);
            }
        }

        private void rotateTextClockwise(object sender, RoutedEventArgs e) {
            if (isLoading) {
                return;
            }
            // The three rotate handlers act on layout rather than on the current entry, so they
            // need no null check.
            RecordHistory(ConstantTable.GetInt32(4912) != 0, ConstantTable.GetInt32(4916) != 0, StringTable.GetString(15693));
            layout.AttachPageChanged();
            Holder70.Invoke(ZoomController);
            RefreshView2();
            UpdateTextPanel();
            ApplyControlStates();
        }

        private void rotateTextAntiClockwise(object sender, RoutedEventArgs e) {
            if (isLoading) {
                return;
            }
            RecordHistory(ConstantTable.GetInt32(4920) != 0, ConstantTable.GetInt32(4924) != 0, StringTable.GetString(15732));
            layout.DetachPageChanged();
            Holder70.Invoke(ZoomController);
            RefreshView2();
            UpdateTextPanel();
            ApplyControlStates();
        }

        private void rotateTextTo0(object sender, RoutedEventArgs e) {
            if (isLoading) {
                return;
            }
            RecordHistory(ConstantTable.GetInt32(4928) != 0, ConstantTable.GetInt32(4932) != 0, StringTable.GetString(15779));
            layout.ResetPageChanged();
            Holder70.Invoke(ZoomController);
            RefreshView2();
            UpdateTextPanel();
            ApplyControlStates();
        }

        private void changeTextBackgroundColor(object sender, RoutedEventArgs e) {
            if (isLoading) {
                return;
            }
            PageItem item = layout.CurrentEntry();
            // History is recorded only after the dialog returns true, so cancelling or closing it
            // leaves no entry and no change.
            if (item != null) {
                ColorPickerDialog dialog = new ColorPickerDialog();
                dialog.StartingColor = item.TextBackgroundColor;
                dialog.Owner = this;
                bool? result = dialog.ShowDialog();
                if (result == true) {
                    RecordHistory(ConstantTable.GetInt32(4960) != 0, ConstantTable.GetInt32(4964) != 0, StringTable.GetString(15851));
                    item.TextBackgroundColor = dialog.SelectedColor;
                    Holder70.Invoke(ZoomController);
                    // The rectangle is refilled from the item's stored color rather than from the
                    // dialog, so it shows whatever the setter kept.
                    FifthRectangle.Fill = new SolidColorBrush(item.TextBackgroundColor);
                    RefreshView2();
                    UpdateTextPanel();
                    ApplyControlStates();
                }
            }
        }

        private void textOpacityChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            if (isLoading) {
                return;
            }
            RecordHistory(ConstantTable.GetInt32(4968) != 0, ConstantTable.GetInt32(4972) != 0, StringTable.GetString(15902));
            // The opacity slider value goes to layout.SetFontSize. Unlike the shadow handlers,
            // this one guards against a null ZoomController before invoking Holder70.
            layout.SetFontSize(OpacitySlider.Value);
            if (ZoomController != null) {
                Holder70.Invoke(ZoomController);
            }
        }

        private void textBackgroundOpacityChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            if (isLoading) {
                return;
            }
            RecordHistory(ConstantTable.GetInt32(4976) != 0, ConstantTable.GetInt32(4980) != 0, StringTable.GetString(15939));
            layout.SetPadding(EleventhSlider.Value);
            if (ZoomController != null) {
                Holder70.Invoke(ZoomController);
            }
        }

		/// <summary>
		/// The layout's LastTicks and CreatedTicks are read as its width and height. The layout is
		/// fitted into margin at equal scale on both axes, and the spare space on one axis is
		/// divided by a table constant to give the offset. Example: a 200 by 100 layout in a 400 by
		/// 400 margin gives 0.5 &lt; 1, so the size is 400 by 200, and the leftover 200 in height
		/// is divided to place it. A zero layout width or height makes these double divisions yield
		/// Infinity or NaN rather than throw.
		/// </summary>
		public Rect FitToViewport(Rect margin) {
            double collageWidth = layout.LastTicks;
            double collageHeight = layout.CreatedTicks;
			Point point;
            Size size;

            // The first branch is taken when the layout is relatively wider than the margin, so
            // width fills and height shrinks; otherwise height fills.
            if (collageHeight / collageWidth < margin.Height / margin.Width) {
                size = new Size(margin.Width, margin.Width / collageWidth * collageHeight);
                point = new Point(ConstantTable.GetDouble(4984), (margin.Height - size.Height) / ConstantTable.GetDouble(4992));
            } else {
                size = new Size(margin.Height / collageHeight * collageWidth, margin.Height);
                point = new Point((margin.Width - size.Width) / ConstantTable.GetDouble(5000), ConstantTable.GetDouble(5008));
            }
			return new Rect(point.X, point.Y, size.Width, size.Height);
        }

        /// <summary>
        /// The fitted size is multiplied by the shared scale field to get the render size, and
        /// origin is treated as a fraction of that size. The result is the negated distance from
        /// half the fitted size to the scaled origin, further shifted by the fitted rectangle's
        /// position.
        /// </summary>
        private Point ComputeTextOffset(Rect margin) {
            Rect relMargin = FitToViewport(margin);
            double renderScale = relMargin.Width * scale;
            double renderScaleY = relMargin.Height * scale;
            double halfWidth = relMargin.Width / ConstantTable.GetDouble(5016);
            double halfHeight = relMargin.Height / ConstantTable.GetDouble(5024);
            Point scaledOrigin = new Point(renderScale * origin.X, renderScaleY * origin.Y);
            Point topLeftMarginCorner = new Point(-(halfWidth - scaledOrigin.X) - relMargin.X, -(halfHeight - scaledOrigin.Y) - relMargin.Y);
            return topLeftMarginCorner;
        }


        /// <summary>
        /// The existing contents of textVisuals are cleared first, so each call replaces the
        /// preview rather than adding to it.
        /// </summary>
        public void RenderPreview(VisualCollection textVisuals, double visualWidth, double visualHeight) 
        {
            textVisuals.Clear();
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen()) 
            {
                // The background brush comes from SingletonHolder105, and the visual is clipped to
                // visualWidth by visualHeight.
                drawingContext.DrawRectangle(SingletonHolder105.Invoke(), null, new Rect(ConstantTable.GetDouble(5032), ConstantTable.GetDouble(5040), visualWidth, visualHeight));
            }
            drawingVisual.Clip = new RectangleGeometry(new Rect(ConstantTable.GetDouble(5048), ConstantTable.GetDouble(5056), visualWidth, visualHeight));

            Point topLeftMarginCorner = ComputeTextOffset(new Rect(ConstantTable.GetDouble(5064), ConstantTable.GetDouble(5072), visualWidth, visualHeight));
            Rect textRect = new Rect(topLeftMarginCorner.X, topLeftMarginCorner.Y, visualWidth, visualHeight);
            Rect relMargin = FitToViewport(new Rect(ConstantTable.GetDouble(5080), ConstantTable.GetDouble(5088), visualWidth, visualHeight));
            double renderScale = relMargin.Width * scale;
            double renderScaleY = relMargin.Height * scale;
            Rect renderRect = new Rect(ConstantTable.GetDouble(5096), ConstantTable.GetDouble(5104), renderScale, renderScaleY);
            Rect newTextMargin = new Rect(textRect.X, textRect.Y, textRect.Width, textRect.Height);
            // newTextMargin is passed by ref, so InstanceHolder002 may replace it using renderRect
            // before it is normalised.
            InstanceHolder002.Invoke(ref newTextMargin, renderRect);
            // Dividing by the render size expresses renderBounds in units of the rendered layout.
            // It is assigned before RefreshView is called.
            renderBounds = new Rect(newTextMargin.X / renderScale, newTextMargin.Y / renderScaleY, newTextMargin.Width / renderScale, newTextMargin.Height / renderScaleY);
            RefreshView();

            ContainerVisual offsetVisual = new ContainerVisual();
            // Negating the computed corner moves the layout content back into the visible area of
            // the clipped drawing visual.
            offsetVisual.Offset = new Vector(-topLeftMarginCorner.X, -topLeftMarginCorner.Y);
            ContainerVisual contentVisual = new ContainerVisual();
            contentVisual.Clip = new RectangleGeometry(new Rect(ConstantTable.GetDouble(5112), ConstantTable.GetDouble(5120), renderScale, renderScaleY));
            // The layout draws into contentVisual, whose clip limits the drawing to the render
            // size. It is then nested in offsetVisual under the drawing visual, which becomes the
            // only child of textVisuals.
            layout.Render(contentVisual, renderScale, renderScaleY, ConstantTable.GetDouble(5128), renderScaleY, ConstantTable.GetInt32(5136) != 0, null, ConstantTable.GetDouble(5140), ConstantTable.GetDouble(5148));

            offsetVisual.Children.Add(contentVisual);
            drawingVisual.Children.Add(offsetVisual);
            textVisuals.Add(drawingVisual);
        }
    }
}
