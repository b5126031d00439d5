using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Collage
{
    /// <summary>
    /// Shows a picture with the frame of its cell over it: dragging moves the frame, the zoom
    /// slider sizes it, and, unless the ratio is locked, the shape slider changes its width over
    /// height. Crop hands the result to MainWindow.CropSelectedTo with the extra data it was
    /// opened with; Remove Crop calls MainWindow.RemoveCropFromSelected.
    /// </summary>
    public partial class CropDialog : Window
    {
        private BitmapImage image;
        private double aspect;
        private ImagePlacement placement;
        private OffsetIndex shape;
        private Dictionary<string, object> extra;
        private Point? dragStart;
        private bool loading;

        public CropDialog()
        {
            this.InitializeComponent();
            this.previewCanvas.Renderer = this;
        }

        public void Open(BitmapImage image, double aspect, ImagePlacement placement, bool lockRatio, OffsetIndex shape, Dictionary<string, object> extra)
        {
            if (image == null)
            {
                return;
            }
            this.image = image;
            this.aspect = aspect;
            this.shape = shape;
            this.extra = extra;
            this.placement = placement == null ? ImagePlacement.CreateCentered(image, aspect, 1.0) : new ImagePlacement(placement.CenterX, placement.CenterY, placement.Scale);
            this.loading = true;
            this.ratioPanel.Visibility = lockRatio ? Visibility.Collapsed : Visibility.Visible;
            this.ratioSlider.Value = Math.Log(aspect);
            this.zoomSlider.Value = this.placement.Scale / this.GetMaxScale();
            this.removeButton.Visibility = extra == null ? Visibility.Visible : Visibility.Collapsed;
            this.loading = false;
            this.ShowDialog();
        }

        private double GetMaxScale()
        {
            return ImagePlacement.CreateCentered(this.image, this.aspect, 1.0).Scale;
        }

        /// <summary>
        /// Where the whole picture is drawn: fitted into the view and centred.
        /// </summary>
        private Rect GetImageRect(double width, double height)
        {
            double scale = Math.Min(width / this.image.Width, height / this.image.Height);
            return new Rect((width - this.image.Width * scale) / 2.0, (height - this.image.Height * scale) / 2.0, this.image.Width * scale, this.image.Height * scale);
        }

        private Rect GetFrameRect(Rect imageRect)
        {
            double frameWidth = this.placement.Scale * imageRect.Width;
            double frameHeight = this.placement.NormalizedHeight(this.image, this.aspect, 1.0) * imageRect.Height;
            return new Rect(imageRect.X + this.placement.CenterX * imageRect.Width - frameWidth / 2.0, imageRect.Y + this.placement.CenterY * imageRect.Height - frameHeight / 2.0, frameWidth, frameHeight);
        }

        /// <summary>
        /// Draws the picture dimmed, the part inside the frame's shape at full strength, and the
        /// frame's outline.
        /// </summary>
        public void BuildVisuals(VisualCollection visuals, double width, double height)
        {
            visuals.Clear();
            if (this.image == null || width <= 0 || height <= 0)
            {
                return;
            }
            Rect imageRect = this.GetImageRect(width, height);
            Geometry frame = GeometryHelper.CreateShapeGeometry(this.GetFrameRect(imageRect), this.shape);
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                context.PushOpacity(0.35);
                context.DrawImage(this.image, imageRect);
                context.Pop();
                context.PushClip(frame);
                context.DrawImage(this.image, imageRect);
                context.Pop();
                context.DrawGeometry(null, new Pen(Brushes.White, 2.0), frame);
            }
            visuals.Add(visual);
        }

        /// <summary>
        /// Keeps the frame no larger than the picture allows at its ratio, and inside the picture.
        /// </summary>
        private void Refresh()
        {
            this.placement.Scale = Math.Min(this.placement.Scale, this.GetMaxScale());
            this.placement.Shift(this.image, this.aspect, 1.0, 0.0, 0.0);
            this.previewCanvas.InvalidateVisual();
        }

        private void changeZoom(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.loading || this.image == null)
            {
                return;
            }
            this.placement.Scale = this.zoomSlider.Value * this.GetMaxScale();
            this.Refresh();
        }

        private void changeRatio(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.loading || this.image == null)
            {
                return;
            }
            this.aspect = Math.Exp(this.ratioSlider.Value);
            this.Refresh();
        }

        private void preview_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.dragStart = e.GetPosition(this.previewCanvas);
            this.previewCanvas.CaptureMouse();
        }

        private void preview_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.dragStart == null || this.image == null)
            {
                return;
            }
            Point point = e.GetPosition(this.previewCanvas);
            Rect frameRect = this.GetFrameRect(this.GetImageRect(this.previewCanvas.ActualWidth, this.previewCanvas.ActualHeight));
            // Moving the frame over the picture is moving the picture the other way under it.
            this.placement.Shift(this.image, frameRect.Width, frameRect.Height, this.dragStart.Value.X - point.X, this.dragStart.Value.Y - point.Y);
            this.dragStart = point;
            this.previewCanvas.InvalidateVisual();
        }

        private void preview_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.dragStart = null;
            this.previewCanvas.ReleaseMouseCapture();
        }

        private void Crop_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)this.Owner).CropSelectedTo(this.aspect, this.placement, this.extra);
            this.Close();
        }

        private void RemoveCrop_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)this.Owner).RemoveCropFromSelected();
            this.Close();
        }
    }
}
