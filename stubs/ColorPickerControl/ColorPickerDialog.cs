// Stand-in for ColorPickerControl.ColorPickerDialog, a library that no registry serves: a modal
// window with red, green, blue and alpha sliders and a swatch of the colour they make.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ColorPickerControl
{
    public class ColorPickerDialog : Window
    {
        private readonly Slider[] sliders = new Slider[4];
        private readonly Rectangle swatch = new Rectangle { Height = 40, Margin = new Thickness(0, 0, 0, 8), Stroke = Brushes.Gray };

        public ColorPickerDialog()
        {
            this.Title = "Choose a Colour";
            this.SizeToContent = SizeToContent.WidthAndHeight;
            this.ResizeMode = ResizeMode.NoResize;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            StackPanel panel = new StackPanel { Margin = new Thickness(10), Width = 260 };
            panel.Children.Add(this.swatch);
            string[] names = { "Red", "Green", "Blue", "Opacity" };
            for (int i = 0; i < 4; i++)
            {
                this.sliders[i] = new Slider { Minimum = 0, Maximum = 255, Value = 255, IsSnapToTickEnabled = true, TickFrequency = 1 };
                this.sliders[i].ValueChanged += (sender, e) => this.swatch.Fill = new SolidColorBrush(this.SelectedColor);
                panel.Children.Add(new Label { Content = names[i] });
                panel.Children.Add(this.sliders[i]);
            }
            Button ok = new Button { Content = "OK", Width = 80, IsDefault = true, Margin = new Thickness(0, 0, 5, 0) };
            ok.Click += (sender, e) => this.DialogResult = true;
            Button cancel = new Button { Content = "Cancel", Width = 80, IsCancel = true };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0) };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            panel.Children.Add(buttons);
            this.Content = panel;
            this.swatch.Fill = new SolidColorBrush(this.SelectedColor);
        }

        public Color StartingColor
        {
            set
            {
                this.sliders[0].Value = value.R;
                this.sliders[1].Value = value.G;
                this.sliders[2].Value = value.B;
                this.sliders[3].Value = value.A;
            }
        }

        public Color SelectedColor
        {
            get { return Color.FromArgb((byte) this.sliders[3].Value, (byte) this.sliders[0].Value, (byte) this.sliders[1].Value, (byte) this.sliders[2].Value); }
        }
    }
}
