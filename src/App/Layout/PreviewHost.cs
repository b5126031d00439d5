using System.Windows;
using System.Windows.Media;

namespace App.Layout
{
    /// <summary>
    /// Hosts preview visuals that the owner rebuilds on each render pass.
    /// </summary>
    public class PreviewHost : FrameworkElement
    {
        public MainWindow2 Owner;
        private VisualCollection visuals;

        public PreviewHost()
        {
            visuals = new VisualCollection(this);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Draws nothing until Owner is assigned.
            if (Owner != null)
            {
                Owner.RenderPreview(visuals, ActualWidth, ActualHeight);
            }
        }

        /// <summary>
        /// These overrides expose the collection to WPF; without them the visuals are neither drawn
        /// nor hit-tested.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return visuals.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return visuals[index];
        }
    }
}
