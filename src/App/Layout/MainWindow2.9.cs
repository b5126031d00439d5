/*
 * Builds the visuals for a canvas fitted to the viewport and turns mouse input on the drawing view
 * into calls on the shared layout object. BuildVisuals reads renderBounds, a rectangle in
 * fractions of the canvas, and stores the fitted rectangle in contentBounds. Each mouse handler
 * follows the same steps: it reads the pointer relative to ZoomController, adds an offset from
 * ComputeTextOffset, scales the fitted image size by scale, and passes the result to a layout
 * Handle method. After press, release or leave, the handlers refresh the view and tool state;
 * press and release also call SelectPage, which keeps ItemListBox in step with
 * layout.ActiveElement.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using App.Layout;

namespace App.Layout
{
    public partial class MainWindow2 : Window, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Rebuilds the whole visual set from scratch, so calling it again replaces the previous
        /// drawing rather than adding another layer.
        /// </summary>
        public void BuildVisuals(VisualCollection visuals, double width, double height)
        {
            visuals.Clear();
            
            DrawingVisual foregroundVisual = new DrawingVisual();
            // The fitted rectangle supplies both the on-screen position, used for the root offset,
            // and the size, used for the clip and the shading, so every child draws in
            // canvas-local coordinates.
            Rect foregroundBounds = FitToViewport(new Rect(ConstantTable.GetDouble(5156), ConstantTable.GetDouble(5164), width, height));
            contentBounds = foregroundBounds;
            
            Rect clipRect = new Rect(ConstantTable.GetDouble(5172), ConstantTable.GetDouble(5180), foregroundBounds.Width, foregroundBounds.Height);

            // create a container visual to hold everything
            ContainerVisual rootContainer = new ContainerVisual();
            // The container is moved to the fitted position, so the clip and drawing rectangles
            // below only need the fitted width and height.
            rootContainer.Offset = new Vector(foregroundBounds.X, foregroundBounds.Y);

            ContainerVisual clipContainer = new ContainerVisual();
            clipContainer.Clip = StaticHolder68.Call(new Rect(ConstantTable.GetDouble(5188), ConstantTable.GetDouble(5196), foregroundBounds.Width, foregroundBounds.Height));

            DrawingVisual foregroundVisual2 = new DrawingVisual();
            // A DrawingContext only commits its content to the visual once it is closed, which is
            // why the drawing sits inside try/finally.
            DrawingContext context = foregroundVisual2.RenderOpen();

            Rect paintToolRectInFinalImageCoordinates = default(Rect);

            try
            {
                // renderBounds holds fractions of the canvas; for example, a 800x600 clipRect with
                // renderBounds (0.25, 0.5, 0.5, 0.25) gives a rectangle at (200, 300) sized
                // 400x150.
                paintToolRectInFinalImageCoordinates = new Rect(
                    clipRect.Width * renderBounds.X,
                    clipRect.Height * renderBounds.Y,
                    clipRect.Width * renderBounds.Width,
                    clipRect.Height * renderBounds.Height);
                // Shade the canvas, then the paint tool area
                Geometry foregroundGeometry = StaticHolder68.Call(clipRect);
                Geometry paintToolGeometry = StaticHolder68.Call(paintToolRectInFinalImageCoordinates);

                // The whole canvas is filled first and the paint tool area second, so the second
                // fill is drawn over the first where they overlap.
                context.DrawGeometry(InstanceHolder21.Call(Holder17.Call((byte)ConstantTable.GetInt32(5204), (byte)ConstantTable.GetInt32(5208), (byte)ConstantTable.GetInt32(5212), (byte)ConstantTable.GetInt32(5216))), null, foregroundGeometry);

                context.DrawGeometry(InstanceHolder21.Call(Holder17.Call((byte)ConstantTable.GetInt32(5220), (byte)ConstantTable.GetInt32(5224), (byte)ConstantTable.GetInt32(5228), (byte)ConstantTable.GetInt32(5232))), null, paintToolGeometry);

                // Outline the paint tool area
                context.DrawRectangle(null, InstanceHolder018.Call(ServiceHolder62.Call(), ConstantTable.GetDouble(5236)), paintToolRectInFinalImageCoordinates);
            }
            finally
            {
                // Closing in finally means that if building a brush or geometry throws, the
                // partial drawing is still committed before the exception leaves the method.
                context?.Close();
            }

            // now wire everything up
            int subscript1 = SingletonHolder18.Invoke(ServiceHolder16.Invoke(rootContainer), clipContainer);
            // Added inside clipContainer, so this drawing is cut to the fitted canvas.
            int subscript2 = SingletonHolder18.Invoke(ServiceHolder16.Invoke(clipContainer), foregroundVisual2);
            // foregroundVisual is never opened for drawing; it only serves as the parent that
            // holds rootContainer, which holds the clip container and the drawing.
            int subscript3 = SingletonHolder18.Invoke(ServiceHolder16.Invoke(foregroundVisual), rootContainer);
            // The top visual joins the collection only after the whole subtree beneath it has been
            // assembled.
            int subscript4 = SingletonHolder18.Invoke(visuals, foregroundVisual);
        }

        /// <summary>
        /// Records a history entry before the layout changes, then hands the press to the layout at
        /// the position mapped into image space.
        /// </summary>
        private void onScreenDrawingView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RecordHistory(ConstantTable.GetInt32(5244) != 0, ConstantTable.GetInt32(5248) != 0, StringTable.GetString(15996));

            layout.IsEnabled2 = ConstantTable.GetInt32(5252) != 0;
            // capture the mouse position
            var mousePoint = InstanceHolder043.Invoke(e, ZoomController);
            // Both rectangles use the viewer size taken from ZoomController, so the offset and the
            // fitted bounds describe the same viewport.
            Point wpfOffsetFromScreenToImage = ComputeTextOffset(
                new Rect(ConstantTable.GetDouble(5256), ConstantTable.GetDouble(5264), ServiceHolder133.Invoke(ZoomController), SingletonHolder09.Invoke(ZoomController)));
            var finalImageBounds = FitToViewport(
                new Rect(ConstantTable.GetDouble(5272), ConstantTable.GetDouble(5280), ServiceHolder133.Invoke(ZoomController), SingletonHolder09.Invoke(ZoomController)));
           // The fitted size times scale gives the image size that the layout receives along with
           // the position.
           double finalImageWidth = InstanceHolder08.Call(ref finalImageBounds) * scale;
            double finalImageHeight = Holder39.Call(ref finalImageBounds) * scale;

            Point finalScreenPosition = default;
            // The mouse point and the offset are added one component at a time to get the position
            // handed to the layout.
            SingletonHolder37.Call(ref finalScreenPosition, StaticHolder54.Call(ref mousePoint) + StaticHolder54.Call(ref wpfOffsetFromScreenToImage),
                SingletonHolder68.Call(ref mousePoint) + SingletonHolder68.Call(ref wpfOffsetFromScreenToImage));
            // start the actual line draw
            layout.HandleMouseDown(ZoomController, finalScreenPosition, finalImageWidth, finalImageHeight, e);

            // Only when the press leaves a particular active element and child does the window
            // switch MainTabs to a set index and query LogTextBox.
            if (layout.ActiveElement == ConstantTable.GetInt32(5288))
            {
                if (layout.ActiveChild != ConstantTable.GetInt32(5292))
                {
                    StaticHolder78.Invoke(MainTabs, ConstantTable.GetInt32(5296));

                    bool isKeyboardFocus = ServiceHolder90.Invoke(LogTextBox);
                }
            }
            // SelectPage runs after HandleMouseDown, so it reads the active element that the press
            // has just set.
            this.SelectPage();

            // The same four refresh calls end press, release and leave, so the view and control
            // states always follow the layout's new state.
            Holder70.Invoke(ZoomController);
            RefreshView2();
            UpdateToolState();
            ApplyControlStates();
        }

        /// <summary>
        /// Computes the mapped position on every move, then branches on a value read from the event
        /// args.
        /// </summary>
        private void onScreenDrawingView_MouseMove(object sender, MouseEventArgs e)
        {
            var mousePoint = InstanceHolder043.Invoke(e, ZoomController);
            Point wpfOffsetFromScreenToImage = ComputeTextOffset(
                new Rect(ConstantTable.GetDouble(5300), ConstantTable.GetDouble(5308), ServiceHolder133.Invoke(ZoomController), SingletonHolder09.Invoke(ZoomController)));
            var finalImageBounds = FitToViewport(
                new Rect(ConstantTable.GetDouble(5316), ConstantTable.GetDouble(5324), ServiceHolder133.Invoke(ZoomController), SingletonHolder09.Invoke(ZoomController)));
            double finalImageWidth = InstanceHolder08.Call(ref finalImageBounds) * scale;
            double finalImageHeight = Holder39.Call(ref finalImageBounds) * scale;
            Point finalScreenPosition = default;
            SingletonHolder37.Call(ref finalScreenPosition, StaticHolder54.Call(ref mousePoint) + StaticHolder54.Call(ref wpfOffsetFromScreenToImage),
                SingletonHolder68.Call(ref mousePoint) + SingletonHolder68.Call(ref wpfOffsetFromScreenToImage));

            // When the value matches the constant, the move changes the layout: it records history
            // first and refreshes the zoom view afterwards. Otherwise only the hover point is
            // reported, with no history and no refresh.
            if ((int)Holder71.Invoke(e) == ConstantTable.GetInt32(5332))
            {
                RecordHistory(ConstantTable.GetInt32(5336) != 0, ConstantTable.GetInt32(5340) != 0, StringTable.GetString(16075));
                layout.HandleMouseMove(ZoomController, finalScreenPosition, finalImageWidth, finalImageHeight);

                Holder70.Invoke(ZoomController);
            }
            else
            {
                layout.HandleHoverPoint(ZoomController, finalScreenPosition, finalImageWidth, finalImageHeight);
            }
        }

        /// <summary>
        /// Mirrors the press handler: it resets IsEnabled2, maps the release point and passes the
        /// original event args to HandleMouseUp.
        /// </summary>
        private void onScreenDrawingView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            layout.IsEnabled2 = ConstantTable.GetInt32(5344) != 0;
            // capture the mouse position
            var mousePoint = InstanceHolder043.Invoke(e, ZoomController);
            Point wpfOffsetFromScreenToImage = ComputeTextOffset(
                new Rect(ConstantTable.GetDouble(5348), ConstantTable.GetDouble(5356), ServiceHolder133.Invoke(ZoomController), SingletonHolder09.Invoke(ZoomController)));
            var finalImageBounds = FitToViewport(
                new Rect(ConstantTable.GetDouble(5364), ConstantTable.GetDouble(5372), ServiceHolder133.Invoke(ZoomController), SingletonHolder09.Invoke(ZoomController)));
            double finalImageWidth = InstanceHolder08.Call(ref finalImageBounds) * scale;
            double finalImageHeight = Holder39.Call(ref finalImageBounds) * scale;
            // finish paint (drawing) line (on original image)
            Point finalScreenPosition = default;
            SingletonHolder37.Call(ref finalScreenPosition, StaticHolder54.Call(ref mousePoint) + StaticHolder54.Call(ref wpfOffsetFromScreenToImage),
                SingletonHolder68.Call(ref mousePoint) + SingletonHolder68.Call(ref wpfOffsetFromScreenToImage));
            layout.HandleMouseUp(ZoomController, finalScreenPosition, finalImageWidth, finalImageHeight, e);

            // As after a press, the list selection is synced to whatever element the release
            // leaves active.
            this.SelectPage();

            Holder70.Invoke(ZoomController);
            RefreshView2();
            UpdateToolState();
            ApplyControlStates();
        }

        /// <summary>
        /// Treats leaving the view as a release, so any operation still under way is ended even
        /// though the button was never let go.
        /// </summary>
        private void onScreenDrawingView_MouseLeave(object sender, MouseEventArgs e)
        {
            layout.IsEnabled2 = ConstantTable.GetInt32(5380) != 0;
            var mousePoint = InstanceHolder043.Invoke(e, ZoomController);
            Point wpfOffsetFromScreenToImage = ComputeTextOffset(new Rect(ConstantTable.GetDouble(5384), ConstantTable.GetDouble(5392), ServiceHolder133.Invoke(ZoomController), SingletonHolder09.Invoke(ZoomController)));
            var finalImageBounds = FitToViewport(new Rect(ConstantTable.GetDouble(5400), ConstantTable.GetDouble(5408), ServiceHolder133.Invoke(ZoomController), SingletonHolder09.Invoke(ZoomController)));
            double finalImageWidth = InstanceHolder08.Call(ref finalImageBounds) * scale;
            double finalImageHeight = Holder39.Call(ref finalImageBounds) * scale;
            Point finalScreenPosition = default;
            SingletonHolder37.Call(ref finalScreenPosition, StaticHolder54.Call(ref mousePoint) + StaticHolder54.Call(ref wpfOffsetFromScreenToImage),
                SingletonHolder68.Call(ref mousePoint) + SingletonHolder68.Call(ref wpfOffsetFromScreenToImage));
            // Unlike the real release, this call passes a fixed point and null event args, so
            // HandleMouseUp has to accept a null e.
            layout.HandleMouseUp(ZoomController, new Point(ConstantTable.GetDouble(5416), ConstantTable.GetDouble(5424)), finalImageWidth, finalImageHeight, null);

            Holder70.Invoke(ZoomController);
            RefreshView2();
            UpdateToolState();
            ApplyControlStates();
        }

        /// <summary>
        /// Makes the list box show the item that belongs to the active layout element, or resets
        /// the list box when there is no such item.
        /// </summary>
        public void SelectPage()
        {
            if (layout.ActiveElement != ConstantTable.GetInt32(5432))
            {
                if (layout.ActiveElement >= ConstantTable.GetInt32(5436))
                {
                    // An element is looked up only when ActiveElement is not the sentinel value
                    // and is at or above the lower bound, so the index read from layout.Elements
                    // stays within the range this check allows.
                    LayoutItem layoutItem = (LayoutItem)StaticHolder65.Invoke(layout.Elements, layout.ActiveElement);

                    if (!layoutItem.IsEmpty())
                    {
                        // An element is matched to its list entry through the position of its
                        // Source in layout.Items.
                        int subscript = InstanceHolder073.Invoke(layout.Items,
                            layoutItem.Source);
                        // The list box is left alone only when its selection already has the
                        // expected count and the first selected CollageItem holds the very same
                        // cached image object for that source; reference equality is used, so an
                        // equal but separately loaded image still forces a reselect.
                        if (SharedHolder10.Invoke(ItemListBox) == null
                            || SharedInstanceHolder10.Invoke(SharedHolder10.Invoke(ItemListBox)) != ConstantTable.GetInt32(5440)
                            || !object.ReferenceEquals(
                                SharedHolder30.Invoke(
                                    (CollageItem)ServiceHolder18.Invoke(
                                        SharedHolder10.Invoke(ItemListBox),
                                        ConstantTable.GetInt32(5444))),
                                Holder119.Invoke(layout.ImageCache,
                                    (string)StaticHolder65.Invoke(layout.Items, subscript))))
                        {
                            // The list box is reset before the new index is selected, and the
                            // final call then runs with a value read back from the list box.
                            InstanceHolder059.Invoke(ItemListBox);

                            StaticHolder78.Invoke(ItemListBox, subscript);

                            SingletonHolder79.Invoke(ItemListBox,
                                InstanceHolder096.Invoke(ItemListBox));
                        }
                        return;
                    }

                    // An empty active element has no list entry, so the list box is only reset
                    // when its selection count is above the limit.
                    if (SharedHolder10.Invoke(ItemListBox) != null
                        && SharedInstanceHolder10.Invoke(SharedHolder10.Invoke(ItemListBox)) > ConstantTable.GetInt32(5448))
                    {
                        InstanceHolder059.Invoke(ItemListBox);
                    }
                    return;
                }
            }

            // This is reached when ActiveElement is the sentinel value or below the lower bound,
            // and it applies the same reset as for an empty element.
            if (SharedHolder10.Invoke(ItemListBox) != null
                && SharedInstanceHolder10.Invoke(SharedHolder10.Invoke(ItemListBox)) > ConstantTable.GetInt32(5452))
            {
                InstanceHolder059.Invoke(ItemListBox);
            }
        }
    }
}
