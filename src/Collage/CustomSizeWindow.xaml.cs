/*
 * Dialog that lets the user enter a custom collage width, height and resolution in inches,
 * centimeters, millimeters or pixels. The field unit records which unit the text boxes currently
 * hold. changeUnit converts both dimensions through whole pixels whenever the unit combo box
 * changes, then updates that field. validateInputs checks the entries against pixel limits from
 * PrintSize and writes an error or a generation-time notice; it runs when a field loses focus and
 * from Set_Click, which builds a PrintSize and hands it to the owning MainWindow.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Collage
{
    public partial class CustomSizeWindow : Window
    {
        /// <summary>
        /// Unit the width and height text boxes are currently expressed in; changeUnit reads it as
        /// the source unit before overwriting it, and validateInputs and Set_Click interpret the
        /// typed values in it.
        /// </summary>
        private ScaleMode unit;

        public CustomSizeWindow(int width, int height, int resolution)
        {
            this.InitializeComponent();
            // Set before selecting index 3 so that, if the selection change fires changeUnit, the
            // new unit equals the stored one and the given pixel values are left unconverted.
            this.unit = ScaleMode.Pixels;
            this.unitComboBox.SelectedIndex = 3;
            // The incoming values are whole pixels, matching the Pixels unit just selected.
            this.widthTextBox.Text = "" + width;
            this.heightTextBox.Text = "" + height;
            this.resolutionTextBox.Text = "" + resolution;
            // The error panel starts hidden; only validateInputs shows it.
            this.errorPanel.Visibility = Visibility.Hidden;
        }

        private void changeUnit(object sender, SelectionChangedEventArgs e)
        {
            // Combo index 0 maps to inches, 1 to centimeters, 2 to millimeters and 3 to pixels;
            // any other index, such as -1 when nothing is selected, falls back to pixels.
            ScaleMode newUnit = ScaleMode.Pixels;
            if (this.unitComboBox.SelectedIndex == 0)
            {
                newUnit = ScaleMode.Inches;
            }
            else if (this.unitComboBox.SelectedIndex == 1)
            {
                newUnit = ScaleMode.Centimeters;
            }
            else if (this.unitComboBox.SelectedIndex == 2)
            {
                newUnit = ScaleMode.Millimeters;
            }
            else if (this.unitComboBox.SelectedIndex == 3)
            {
                newUnit = ScaleMode.Pixels;
            }

            // Conversion only happens on a real unit change, so reselecting the same entry never
            // rounds the values.
            if (newUnit != this.unit)
            {
                double width = 0;
                double height = 0;
                int resolution = (int)36;

                try
                {
                    resolution = (int)Double.Parse(this.resolutionTextBox.Text.Trim());
                    // If the resolution text does not parse or lies outside 36 to 1200
                    // pixels/inch, both dimensions keep their text while the unit still switches
                    // below, so the same numbers are then read in the new unit.
                    if (resolution >= (int)36 && resolution <= (int)1200)
                    {
                        try
                        {
                            // Each dimension is converted in its own try, so an unparsable width
                            // keeps its text without stopping the height conversion.
                            width = Double.Parse(this.widthTextBox.Text.Trim());
                            // Going through an integer pixel count snaps the value to a whole
                            // pixel at this resolution before it is expressed in the new unit and
                            // shown with two decimals.
                            int widthInPixels = PrintSize.ToPixels(width, this.unit, (int)resolution);
                            width = PrintSize.FromPixels(widthInPixels, newUnit, (int)resolution);
                            this.widthTextBox.Text = PrintSize.formatToTwoDecimalPlaces(width);
                        }
                        catch (Exception) { }

                        try
                        {
                            height = Double.Parse(this.heightTextBox.Text.Trim());
                            int heightInPixels = PrintSize.ToPixels(height, this.unit, (int)resolution);
                            height = PrintSize.FromPixels(heightInPixels, newUnit, (int)resolution);
                            this.heightTextBox.Text = PrintSize.formatToTwoDecimalPlaces(height);
                        }
                        catch (Exception) { }
                    }
                }
                catch (Exception) { }
            }

            // Updated on every selection change, including when conversion was skipped, so later
            // reads treat the boxes as being in newUnit.
            this.unit = newUnit;
        }

        /// <summary>
        /// Returns true when the resolution and both dimensions are within limits. Otherwise it
        /// shows the error panel with a message for the first failing check, in the order
        /// resolution, width, height. On success errorText is set to a time notice or cleared, and
        /// the panel stays hidden.
        /// </summary>
        private bool validateInputs()
        {
            string editionNameStr = " for your edition of ZalvoLio.";

            this.errorText.Foreground = Brushes.White;
            this.errorPanel.Visibility = Visibility.Hidden;

            int maxResolution = PrintSize.GetMaxResolution();

            int resolution = 36;
            try
            {
                // The int cast drops any fractional part, so a typed 299.9 is checked as 299; the
                // inclusive range is 36 to the PrintSize maximum.
                resolution = (int)Double.Parse(this.resolutionTextBox.Text.Trim());
                if (resolution >= 36 && resolution <= maxResolution)
                {
                    double width = 0;
                    double height = 0;

                    int widthInPixels = 0;
                    int heightInPixels = 0;

                    // A width or height that fails to parse leaves its pixel count at 0, which
                    // fails the 64-pixel minimum below and produces that dimension's range
                    // message.
                    try
                    {
                        width = Double.Parse(this.widthTextBox.Text.Trim());
                        widthInPixels = PrintSize.ToPixels(width, this.unit, (int)resolution);
                    }
                    catch (Exception) { }

                    try
                    {
                        height = Double.Parse(this.heightTextBox.Text.Trim());
                        heightInPixels = PrintSize.ToPixels(height, this.unit, (int)resolution);
                    }
                    catch (Exception) { }

                    // The limits are held in pixels, from 64 up to GetMaxCanvasLength, and
                    // converted to the current unit only to word the error messages.
                    double minDimensionInCurrentUnit = PrintSize.FromPixels(64, this.unit, (int)resolution);

                    int maxDimension = PrintSize.GetMaxCanvasLength();
                    double maxDimensionInCurrentUnit = PrintSize.FromPixels(maxDimension, this.unit, (int)resolution);

                    double minDimensionInCurrUnit = minDimensionInCurrentUnit;
                    double maxDimensionInCurrUnit = maxDimensionInCurrentUnit;

                    string resolutionStr = " at a resolution of " + resolution + " pixels/inch";

                    if (widthInPixels >= 64 && widthInPixels <= maxDimension)
                    {
                        if (heightInPixels >= 64 && heightInPixels <= maxDimension)
                        {
                            this.errorText.Foreground = Brushes.White;
                            // The notice is picked by total pixel area, largest band first; for
                            // example 5000 by 4000 gives 20,000,000, which exceeds 4000*4000 =
                            // 16,000,000 but not 6000*6000 = 36,000,000, so the 4-minute notice is
                            // shown.
                            if (widthInPixels * heightInPixels > 7000 * 7000)
                            {
                                this.errorText.Text = "Your final collage may take upto 10 minutes to generate";
                            }
                            else if (widthInPixels * heightInPixels > 6000 * 6000)
                            {
                                this.errorText.Text = "Your final collage may take upto 7 minutes to generate";
                            }
                            else if (widthInPixels * heightInPixels > 4000 * 4000)
                            {
                                this.errorText.Text = "Your final collage may take upto 4 minutes to generate";
                            }
                            else if (widthInPixels * heightInPixels > 3000 * 3000)
                            {
                                this.errorText.Text = "Your final collage may take upto 2 minutes to generate";
                            }
                            else
                            {
                                this.errorText.Text = "";
                            }

                            return true;
                        }
                        else
                        {
                            // Non-pixel units quote the limits converted to that unit together
                            // with the resolution, since the allowed range depends on it; the
                            // pixel unit quotes the raw pixel bounds.
                            if (this.unit != ScaleMode.Pixels)
                                this.errorText.Text = "Height should lie between " + PrintSize.formatToTwoDecimalPlaces(minDimensionInCurrUnit) + " " + PrintSize.UnitName(this.unit) + " and " + PrintSize.formatToTwoDecimalPlaces(maxDimensionInCurrUnit) + " " + PrintSize.UnitName(this.unit) + resolutionStr + editionNameStr;
                            else
                                this.errorText.Text = "Height should lie between " + 64 + "px and " + maxDimension + "px" + editionNameStr;
                            this.errorPanel.Visibility = Visibility.Visible;
                            return false;
                        }
                    }
                    else
                    {
                        if (this.unit != ScaleMode.Pixels)
                            this.errorText.Text = "Width should lie between " + PrintSize.formatToTwoDecimalPlaces(minDimensionInCurrentUnit) + " " + PrintSize.UnitName(this.unit) + " and " + PrintSize.formatToTwoDecimalPlaces(maxDimensionInCurrentUnit) + " " + PrintSize.UnitName(this.unit) + resolutionStr + editionNameStr;
                        else
                            this.errorText.Text = "Width should lie between " + 64 + "px and " + maxDimension + "px" + editionNameStr;
                        this.errorPanel.Visibility = Visibility.Visible;
                        return false;
                    }
                }
                else
                {
                    this.errorPanel.Visibility = Visibility.Visible;
                    this.errorText.Text = "Resolution should lie between " + 36 + "px/in and " + maxResolution + "px/in" + editionNameStr;
                    return false;
                }
            }
            catch (Exception) {
                // Reached when the resolution text does not parse, and also for any other
                // exception thrown during the checks, which always gets the resolution message.
                this.errorPanel.Visibility = Visibility.Visible;
                this.errorText.Text = "Resolution should lie between " + 36 + "px/in and " + maxResolution + "px/in" + editionNameStr;
                return false;
            }
        }

        private void Set_Click(object sender, RoutedEventArgs e)
        {
            // Validation ensures the resolution text parses, so the unguarded parse below does not
            // fail on it; width and height are re-read as typed in the current unit.
            if (!this.validateInputs())
            {
                return;
            }

            double width = 0;
            double height = 0;

            try
            {
                width = Double.Parse(this.widthTextBox.Text.Trim());
            }
            catch (Exception) { }

            try
            {
                height = Double.Parse(this.heightTextBox.Text.Trim());
            }
            catch (Exception) { }

            string title = this.nameTextBox.Text.Trim();
            // Titles longer than 25 characters are cut to their first 25 and trimmed again, so a
            // cut just after a space leaves no trailing blank.
            if (title.Length > 25)
            {
                title = title.Substring(0, 25).Trim();
            }

            int resolution = (int)Double.Parse(this.resolutionTextBox.Text.Trim());

            ScaleMode width_unit = this.unit;

            // Values are passed in the unit they were typed in, not converted here; Owner must be
            // a MainWindow or the casts below throw, and the setting is applied before the collage
            // size changes.
            PrintSize customSizePreset = new PrintSize(width, height, width_unit, resolution, true, title);

            ((MainWindow)this.Owner).ApplyLayerSetting(customSizePreset, true);
            ((MainWindow)this.Owner).ChangeCollageSize(customSizePreset);

            // Setting DialogResult is only allowed for a window opened with ShowDialog, and it
            // reports success to that caller.
            this.DialogResult = true;
            this.Close();
        }


        /// <summary>
        /// Opens the edition comparison page in the default browser through the shell.
        /// </summary>
        private void compareEditionsOpenWebpage(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.photo-maker.example/compare-editions.html?utm_source=tc7winapp");
        }


        /// <summary>
        /// Opens the upgrade page in the default browser through the shell.
        /// </summary>
        private void upgradeEditionOpenWebpage(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.photo-maker.example/upgrade.html?utm_source=tc7winapp#edition");
        }

        /// <summary>
        /// Re-runs validation whenever a field loses focus and discards the result, so errors
        /// appear before Set is clicked.
        /// </summary>
        private void validateOn_LostFocus(object sender, RoutedEventArgs e)
        {
            this.validateInputs();
        }
    }
}
