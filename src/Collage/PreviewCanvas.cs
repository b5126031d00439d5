/*
 * Element that displays visuals built by a CropDialog. On each render pass, OnRender asks the
 * Renderer to rebuild the VisualCollection at the current actual size. VisualChildrenCount and
 * GetVisualChild expose that collection so WPF draws its contents as this element's children. If
 * no Renderer is set, the collection is never filled and the element stays empty.
 */
using System.Xaml;
using System.Windows;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using Brushes = System.Windows.Media.Brushes;
using Pen = System.Windows.Media.Pen;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using System.Windows.Media;

namespace Collage
{
    public class PreviewCanvas : FrameworkElement
    {
        public CropDialog Renderer;
        private VisualCollection visuals;

        public PreviewCanvas()
        {
            // Creating the collection with this as parent makes visuals added to it children of
            // this element.
            this.visuals = new VisualCollection(this);
        }

        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            if (Renderer != null)
            {
                Renderer.BuildVisuals(this.visuals, this.ActualWidth, this.ActualHeight);
            }
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return this.visuals.Count;
            }
        }

        protected override System.Windows.Media.Visual GetVisualChild(int index)
        {
            return this.visuals[index];
        }
    }
}
