// Stand-in for Xceed.Wpf.Toolkit.WatermarkTextBox (the Extended WPF Toolkit, which no registry
// serves here): a TextBox that shows its Watermark text, greyed, while it is empty.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class WatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register("Watermark", typeof(object), typeof(WatermarkTextBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public object Watermark
        {
            get { return this.GetValue(WatermarkProperty); }
            set { this.SetValue(WatermarkProperty, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            this.InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (string.IsNullOrEmpty(this.Text) && this.Watermark != null)
            {
                FormattedText text = new FormattedText(this.Watermark.ToString(), System.Globalization.CultureInfo.CurrentUICulture, this.FlowDirection,
                    new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch), this.FontSize, Brushes.Gray, 1.0);
                drawingContext.DrawText(text, new Point(this.Padding.Left + this.BorderThickness.Left + 2, this.Padding.Top + this.BorderThickness.Top + 1));
            }
        }
    }
}
