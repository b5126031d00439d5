using System.Windows;
using System.Windows.Media;

namespace Collage
{
    /// <summary>
    /// The main window's drawing surface: it hosts the visuals that the owner rebuilds on each
    /// render pass.
    /// </summary>
    public class CollageCanvas2 : FrameworkElement
    {
        public MainWindow Owner;
        private VisualCollection visuals;

        public CollageCanvas2()
        {
            visuals = new VisualCollection(this);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Draws nothing until Owner is assigned.
            if (Owner != null)
            {
                Owner.BuildVisuals(visuals, ActualWidth, ActualHeight);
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
