using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace App.Layout
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		Stage oldunit;

        /// <summary>
        /// lengthTextBox holds the horizontal size (x) and widthTextBox the vertical size (y)
        /// throughout, matching pixelWidth and pixelHeight here.
        /// </summary>
        public MainWindow(long pixelWidth, long pixelHeight, long dpi)
        {
            this.InitializeComponent();
            // oldunit must match the pixel item (index 3) so the SelectionChanged raised by the
            // next line sees no unit change and converts nothing.
            oldunit = Stage.Pixel;
            unitComboBox.SelectedIndex = 3;
            lengthTextBox.Text = pixelWidth.ToString();
            widthTextBox.Text = pixelHeight.ToString();
            precisionTextBox.Text = dpi.ToString();
            messagePanel.Visibility = (Visibility)ConstantTable.GetInt(1132);
        }

		private void changeUnit(object sender, SelectionChangedEventArgs e)
		{
			Stage newunit = Stage.Centimeter;

			if (unitComboBox.SelectedIndex == 0)
			{
				newunit = Stage.Millimeter;
			}
			else if (unitComboBox.SelectedIndex == 1)
			{
				newunit = Stage.Centimeter;
			}
			else if (unitComboBox.SelectedIndex == 2)
			{
				newunit = Stage.Inch;
			}
			else if (unitComboBox.SelectedIndex == 3)
			{
				newunit = Stage.Pixel;
			}

			// Values are converted from oldunit to newunit through whole pixels, so the result
			// snaps to the pixel grid at the current dpi.
			if (newunit != oldunit)
			{
				double xoffset = ConstantTable.GetDouble(708);
				double yoffset = ConstantTable.GetDouble(716);
				long dpi = ConstantTable.GetInt(724);

				try
				{
					// Resolution is parsed as a double and truncated, so "150.7" becomes 150.
					dpi = (int)Convert.ToDouble(precisionTextBox.Text.Trim());

					if (dpi >= ConstantTable.GetInt(728) && dpi <= ConstantTable.GetInt(732))
					{
						// Each axis is converted in its own try, so an unparsable width still lets
						// the height convert.
						try
						{
							xoffset = Convert.ToDouble(lengthTextBox.Text.Trim());
							long xpixels = ExportPreset.ToPixels(xoffset, oldunit, dpi);
							xoffset = ExportPreset.FromPixels(xpixels, newunit, dpi);

							lengthTextBox.Text = Logger.RoundOff(xoffset);
						}
						catch (Exception)
						{
						}

						try
						{
							yoffset = Convert.ToDouble(widthTextBox.Text.Trim());
							long ypixels = ExportPreset.ToPixels(yoffset, oldunit, dpi);
							yoffset = ExportPreset.FromPixels(ypixels, newunit, dpi);

							widthTextBox.Text = Logger.RoundOff(yoffset);
						}
						catch (Exception)
						{
						}
					}
				}
				catch (Exception)
				{
				}

			}
			// oldunit follows the combo box even when conversion was skipped, so the text is then
			// read in the new unit as typed.
			oldunit = newunit;
		}

		private bool validateData()
		{
			messageText.Foreground = Brushes.Black;
			messagePanel.Visibility = (Visibility)ConstantTable.GetInt(736);
			upgradeButton.IsEnabled = ConstantTable.GetInt(740) != 0;

			Dictionary<object, object> settings = ExportPreset.CreateDeviceSettings();
			upgradeButton.IsEnabled = ((bool)settings[StringTable.GetString(433)] ? 1 : 0) == ConstantTable.GetInt(744);

			long maxDpi = (long)settings[StringTable.GetString(446)];
			string contactText = string.Concat(StringTable.GetString(461), (string)settings[StringTable.GetString(568)], StringTable.GetString(593));
			long dpi = ConstantTable.GetInt(748);

			try
			{
				dpi = (int)Convert.ToDouble(precisionTextBox.Text.Trim());

				// The upper dpi limit comes from the edition settings here, while changeUnit uses
				// a fixed range.
				if (dpi >= ConstantTable.GetInt(752) && dpi <= maxDpi)
				{
					double xoffset = ConstantTable.GetDouble(756);
					double yoffset = ConstantTable.GetDouble(764);
					long xpixels = ConstantTable.GetInt(772);
					long ypixels = ConstantTable.GetInt(776);

					// If a size does not parse, the preset pixel default is kept and checked
					// against the limits like a typed value.
					try
					{
						xoffset = Convert.ToDouble(lengthTextBox.Text.Trim());
						xpixels = ExportPreset.ToPixels(xoffset, oldunit, dpi);
					}
					catch (Exception) { }

					try
					{
						yoffset = Convert.ToDouble(widthTextBox.Text.Trim());
						ypixels = ExportPreset.ToPixels(yoffset, oldunit, dpi);
					}
					catch (Exception) { }

					double minSize = ExportPreset.FromPixels(ConstantTable.GetInt(780), oldunit, dpi);
					long maxPixels = (long)settings[StringTable.GetString(612)];
					double maxSize = ExportPreset.FromPixels(maxPixels, oldunit, dpi);
					string dpiText = string.Concat(StringTable.GetString(627), dpi, StringTable.GetString(668));

					// Width is checked before height, and only the first failure is reported.
					if (xpixels < ConstantTable.GetInt(784) || xpixels > maxPixels)
					{
						if (oldunit != Stage.Pixel)
						{
							messageText.Text = string.Concat(new string[]
							{
								StringTable.GetString(693),
								Logger.RoundOff(minSize),
								StringTable.GetString(744),
								ExportPreset.UnitSuffix(oldunit),
								StringTable.GetString(747),
								Logger.RoundOff(maxSize),
								StringTable.GetString(744),
								ExportPreset.UnitSuffix(oldunit),
								dpiText,
								contactText
							});
						}
						else
						{
							messageText.Text = string.Concat(new object[]
							{
								StringTable.GetString(693),
								ConstantTable.GetInt(848),
								StringTable.GetString(758),
								maxPixels,
								StringTable.GetString(773),
								contactText
							});
						}
						messagePanel.Visibility = (Visibility)ConstantTable.GetInt(868);
						return false;
					}

					if (ypixels < ConstantTable.GetInt(876) || ypixels > maxPixels)
					{
						if (oldunit != Stage.Pixel)
						{
							messageText.Text = string.Concat(new string[]
							{
								StringTable.GetString(778),
								Logger.RoundOff(minSize),
								StringTable.GetString(744),
								ExportPreset.UnitSuffix(oldunit),
								StringTable.GetString(747),
								Logger.RoundOff(maxSize),
								StringTable.GetString(744),
								ExportPreset.UnitSuffix(oldunit),
								dpiText,
								contactText
							});
						}
						else
						{
							messageText.Text = string.Concat(new object[]
							{
								StringTable.GetString(778),
								ConstantTable.GetInt(940),
								StringTable.GetString(758),
								maxPixels,
								StringTable.GetString(773),
								contactText
							});
						}
						messagePanel.Visibility = (Visibility)ConstantTable.GetInt(960);
						return false;
					}

					messageText.Foreground = Brushes.Black;
					// Thresholds are tested from largest to smallest so the strongest warning
					// wins; a warning still returns true.
					long area = xpixels * ypixels;
					if (area > ConstantTable.GetInt(968))
					{
						messageText.Text = StringTable.GetString(831);
					}
					else if (area > ConstantTable.GetInt(972))
					{
						messageText.Text = StringTable.GetString(942);
					}
					else if (area > ConstantTable.GetInt(976))
					{
						messageText.Text = StringTable.GetString(1051);
					}
					else if (area > ConstantTable.GetInt(980))
					{
						messageText.Text = StringTable.GetString(1160);
					}
					else
					{
						messageText.Text = "";
					}
					return true;
				}

				messagePanel.Visibility = (Visibility)ConstantTable.GetInt(988);
				messageText.Text = string.Concat(new object[]
				{
					StringTable.GetString(1269),
					ConstantTable.GetInt(1004),
					StringTable.GetString(1330),
					maxDpi,
					StringTable.GetString(1351),
					contactText
				});
				return false;
			}
			catch (Exception)
			{
				messagePanel.Visibility = (Visibility)ConstantTable.GetInt(1028);
				messageText.Text = string.Concat(new object[]
				{
					StringTable.GetString(1269),
					ConstantTable.GetInt(1044),
					StringTable.GetString(1330),
					maxDpi,
					StringTable.GetString(1351),
					contactText
				});
				return false;
			}
		}

		// Set 버튼을 누를 경우 수행되는 부분
		private void Set_Click(object sender, RoutedEventArgs e)
		{
			// Set_Click acts only on data that passes validateData, which also refreshes the
			// message.
			if (validateData() == false)
				return;

			double xoffset = ConstantTable.GetDouble(1068);
			double yoffset = ConstantTable.GetDouble(1076);

			try
			{
				xoffset = Convert.ToDouble(lengthTextBox.Text.Trim());
			}
			catch (Exception) { }

			try
			{
				yoffset = Convert.ToDouble(widthTextBox.Text.Trim());
			}
			catch (Exception) { }

			String presetName = nameTextBox.Text.Trim();
			if (presetName.Length > ConstantTable.GetInt(1084))
			{
				presetName = presetName.Substring(ConstantTable.GetInt(1088), ConstantTable.GetInt(1092)).Trim();
			}

			// validateData has already parsed this text, so this conversion is not wrapped in a
			// try.
			int dpi = (int)Convert.ToDouble(precisionTextBox.Text.Trim());
			ExportPreset pi = new ExportPreset(xoffset, yoffset, oldunit, dpi, ConstantTable.GetInt(1096) != 0, presetName);

			((MainWindow2)Owner).ApplyWindowState(pi, ConstantTable.GetInt(1100) != 0);
			((MainWindow2)Owner).ApplyCollageSize(pi);

			this.DialogResult = true;
			this.Close();
		}

		private void compareEditionsOpenWebpage(object sender, RoutedEventArgs e)
		{
			Process.Start(StringTable.GetString(1362));
		}

		private void upgradeEditionOpenWebpage(object sender, RoutedEventArgs e)
		{
			Process.Start(StringTable.GetString(1506));
		}

		/// <summary>
		/// Any field losing focus refreshes the message; the result is ignored here.
		/// </summary>
		private void validateOn_LostFocus(object sender, RoutedEventArgs e)
		{
			validateData();
		}
	}
}
