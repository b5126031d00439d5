/*
 * Handles the main window's file commands and keeps its controls in step with the current collage.
 * RefreshControls copies the canvas settings into the controls, with extra settings for each
 * layout type, chosen by the canvas Caption. New and Open start a separate process of the same
 * executable instead of loading into this window. Save and export run on a BackgroundWorker: the
 * work itself is done by SaveDesignState and ExportJob, while this class reports progress and
 * handles the results. WriteJpegFragments builds one JPEG from horizontal strips so a large canvas
 * never has to be rendered in one piece. The closing handlers block closing while progress is
 * visible and ask to save a draft copy first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows.Threading;
using BitMiracle.LibJpeg.Classic;
using Newtonsoft.Json.Linq;
using System.Reflection;

namespace Collage
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Copies every setting of the current canvas into the controls. The control names don't
		/// always match the canvas properties they show; the pairings below are the ones in use.
		/// </summary>
		public void RefreshControls()
		{
			// Stays true until the final line, covering every control assignment below, each of
			// which can raise a change event.
			this.suppressEvents = true;
			CollageCanvas canvas = this.document;
			this.layoutComboBox.SelectedIndex = this.GetLayoutIndex();
			this.pageSizeComboBox.SelectedIndex = this.FindLayoutEntry();
			this.gridSnapCheck.IsChecked = canvas.ShowIds;
			this.gridSizeSlider.Value = canvas.ShadowOffsetX;
			this.gridOpacitySlider.Value = canvas.ShadowOffsetY;
			this.gridLineSlider.Value = canvas.ShadowBlur;
			this.gridSizeSlider.IsEnabled = canvas.ShowIds;
			this.gridOpacitySlider.IsEnabled = canvas.ShowIds;
			this.gridLineSlider.IsEnabled = canvas.ShowIds;
			this.snapCheck.IsChecked = canvas.TransparentBackground;
			// A transparent background disables these three buttons. Otherwise zoomOutButton needs
			// a background image that isn't tiled.
			if (canvas.TransparentBackground)
			{
				this.zoomInButton.IsEnabled = false;
				this.zoomOutButton.IsEnabled = false;
				this.snapButton.IsEnabled = false;
			}
			else
			{
				this.zoomInButton.IsEnabled = true;
				this.snapButton.IsEnabled = true;
				this.zoomOutButton.IsEnabled = canvas.HasBackgroundImage && !canvas.BackgroundImageTiled;
				// logoImage is cleared when there is no background image. An existing preview is
				// swapped for canvas.BackgroundImage. Only when no preview exists yet is the image
				// loaded again from BackgroundImageName.
				if (!canvas.HasBackgroundImage)
				{
					this.logoImage.Source = null;
				}
				else if (this.logoImage.Source != null)
				{
					this.logoImage.Source = canvas.BackgroundImage;
				}
				else
				{
					this.logoImage.Source = GeometryHelper.LoadImage(canvas.BackgroundImageName, false, 640);
				}
			}
			// Tiling only makes sense for an opaque background with an image. The add and remove
			// buttons also need tiling to be on.
			bool canTile = !canvas.TransparentBackground && canvas.HasBackgroundImage;
			this.gridCheck.IsChecked = canvas.BackgroundImageTiled;
			this.gridCheck.IsEnabled = canTile;
			this.gridAddButton.IsEnabled = canTile && canvas.BackgroundImageTiled;
			this.gridRemoveButton.IsEnabled = canTile && canvas.BackgroundImageTiled;
			this.snapPreviewRect.Fill = new SolidColorBrush(canvas.BackgroundColor);
			this.dashLengthSlider.Value = canvas.Spacing;
			this.opacitySlider.Value = canvas.Spacing;
			this.cropZoomSlider.Value = canvas.StrokeWidth;
			this.rotationSlider.Value = canvas.CornerRadius;
			// portraitRadio is checked when Width exceeds Height and landscapeRadio when Height
			// exceeds Width, so for a square canvas neither is checked.
			this.portraitRadio.IsChecked = canvas.Width > canvas.Height;
			this.landscapeRadio.IsChecked = canvas.Width < canvas.Height;
			this.cropPreviewRect.Fill = new SolidColorBrush(canvas.BorderColor);
			this.dashPreviewRect.Fill = new SolidColorBrush(canvas.BorderColor);
			// Each Caption block casts the canvas to a layout type. A Caption that doesn't match
			// the runtime type throws InvalidCastException here.
			if (canvas.Caption.Equals("pile"))
			{
				MainWindowContext pile = (MainWindowContext)canvas;
				this.instantCameraBorderCheckBox.IsChecked = pile.HasInstantPhotoBorder();
				this.stampBorderCheckBox.IsChecked = pile.HasStampBorder();
			}
			if (canvas.Caption.Equals("grid"))
			{
				GridLayout grid = (GridLayout)canvas;
				this.borderLabel.Content = grid.Rows.ToString();
				this.colorLabel.Content = grid.Columns.ToString();
				// Each pair of buttons is enabled only when its count is nonzero. For example,
				// Rows = 0 disables both border buttons.
				this.borderAddButton.IsEnabled = grid.Rows != 0;
				this.borderRemoveButton.IsEnabled = grid.Rows != 0;
				this.colorPickButton.IsEnabled = grid.Columns != 0;
				this.colorResetButton.IsEnabled = grid.Columns != 0;
				this.duplicatesCheckBox.IsChecked = grid.AllowDuplicates;
				this.fitPicturesRadio.IsChecked = canvas.ImageScale == VisibilityState.FitPictures;
				this.fillCellsRadio.IsChecked = canvas.ImageScale == VisibilityState.FillCells;
				this.ZoomComboBox.SelectedIndex = 0;
			}
			if (canvas.Caption.Equals("centerframe"))
			{
				this.shadowCheck.IsChecked = ((CenterFrameCollage)canvas).Symmetric;
			}
			if (canvas.Caption.Equals("circlepile"))
			{
				this.LayerComboBox.SelectedIndex = 0;
				this.FontComboBox.SelectedIndex = 0;
			}
			if (canvas.Caption.Equals("gallery"))
			{
				GalleryLayout gallery = (GalleryLayout)canvas;
				this.solidFillRadio.IsChecked = !gallery.UseColumns;
				this.gradientFillRadio.IsChecked = gallery.UseColumns;
				// The ItemAlignment enum value is used directly as the combo index, so the enum
				// order must match the item order. The item captions switch between Top/Bottom and
				// Left/Right with UseColumns.
				this.fillTypeComboBox.SelectedIndex = (int)gallery.ItemAlignment;
				this.fillItemNone.Content = gallery.UseColumns ? "Top" : "Left";
				this.fillItemGradient.Content = gallery.UseColumns ? "Bottom" : "Right";
			}
			if (canvas.Caption.Equals("hexagon"))
			{
				int shapeIndex = ((TilePattern)canvas).GetShapeIndex();
				// The index is written only when it differs, so an unchanged shape doesn't
				// reselect the same item.
				if (this.gridShapeComboBox.SelectedIndex != shapeIndex)
				{
					this.gridShapeComboBox.SelectedIndex = shapeIndex;
				}
			}
			if (canvas.Caption.Equals("mosaic"))
			{
				MosaicLayout mosaic = (MosaicLayout)canvas;
				// Each blend item is enabled only when the mosaic reports that a merge in that
				// direction is possible.
				this.blendNormalItem.IsEnabled = mosaic.MergeLeftIfAdjacent();
				this.blendMultiplyItem.IsEnabled = mosaic.MergeAboveIfAdjacent();
				this.blendScreenItem.IsEnabled = mosaic.MergeRightIfAdjacent();
				this.blendOverlayItem.IsEnabled = mosaic.MergeBelowIfAdjacent();
				this.ShapeComboBox.SelectedIndex = 0;
			}
			this.SnapCheckBox.IsChecked = canvas.LockPickedImages;
			this.LockedCheckBox.IsChecked = canvas.LockTextItems;
			this.UpdatePictureCount();
			this.suppressEvents = false;
		}

		/// <summary>
		/// Returns Yes, No or Cancel. The window closing handlers treat Yes and Cancel as
		/// cancelling the close.
		/// </summary>
		private MessageBoxResult ConfirmSaveChanges()
		{
			string message = "Save changes to " + this.GetDisplayFileName() + "?";
			string caption = "ZalvoLio";
			MessageBoxButton button = MessageBoxButton.YesNoCancel;
			MessageBoxImage icon = MessageBoxImage.Exclamation;
			return MessageBox.Show(this, message, caption, button, icon);
		}

		/// <summary>
		/// Opens a new, empty collage by launching another instance of the running executable. The
		/// current window stays as it is.
		/// </summary>
		private void NewCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			GeometryHelper.ReleaseMemory();
			string location = Assembly.GetExecutingAssembly().Location;
			Process.Start(location);
		}

		private void OpenCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			GeometryHelper.ReleaseMemory();
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = "Collage Design (.zalvolio)|*.zalvolio";
			openFileDialog.InitialDirectory = GeometryHelper.GetDefaultFolder();
			openFileDialog.Title = "Open Collage";
			openFileDialog.CheckFileExists = true;
			openFileDialog.CheckPathExists = true;
			openFileDialog.DereferenceLinks = true;
			openFileDialog.Multiselect = false;
			openFileDialog.ValidateNames = true;
			// The chosen path is quoted so that a path with spaces reaches the new instance as a
			// single argument.
			if (openFileDialog.ShowDialog() == true && openFileDialog.FileNames.Length != 0)
			{
				string location = Assembly.GetExecutingAssembly().Location;
				GeometryHelper.Log("exepath:" + location);
				string arguments = string.Format("\"{0}\"", openFileDialog.FileName);
				ProcessStartInfo startInfo = new ProcessStartInfo
				{
					FileName = location,
					Arguments = arguments
				};
				Process.Start(startInfo);
			}
		}

		private void SaveCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			GeometryHelper.ReleaseMemory();
			// A document that has never been saved has no cachedPath, so Save falls back to the
			// Save As dialog.
			if (this.cachedPath == null)
			{
				this.SaveAsCmdExecuted(sender, e);
			}
			else
			{
				this.SaveToFile(this.cachedPath);
			}
			// SaveToFile only starts the worker, so this call runs before the save has finished.
			GeometryHelper.ReleaseMemory();
		}

		/// <summary>
		/// Maps an extension, compared without regard to case, to the display name used by the
		/// export logic. A null path and any unknown extension count as JPEG; for example
		/// "photo.BMP" yields "JPEG (.jpg)".
		/// </summary>
		private string GetFileTypeName(string filePath)
		{
			if (filePath == null)
			{
				return "JPEG (.jpg)";
			}
			string extension = Path.GetExtension(filePath).ToLower();
			string typeName = null;
			if (!".jpg".Equals(extension) && !".jpeg".Equals(extension))
			{
				if (".png".Equals(extension))
				{
					typeName = "PNG (.png)";
				}
				else if (".tiff".Equals(extension) || ".tif".Equals(extension))
				{
					typeName = "TIFF (.tiff)";
				}
				else if (".zalvolio".Equals(extension))
				{
					typeName = "Collage Design (.zalvolio)";
				}
				else
				{
					typeName = "JPEG (.jpg)";
				}
			}
			else
			{
				typeName = "JPEG (.jpg)";
			}
			return typeName;
		}

		/// <summary>
		/// Returns at once. DoSave runs on the worker thread, progress goes to the status label,
		/// and OnSaveCompleted handles the result.
		/// </summary>
		private void SaveToFile(string filePath)
		{
			MainWindow.SaveDesignState saveState = new MainWindow.SaveDesignState();
			saveState.Owner = this;
			saveState.FilePath = filePath;
			this.ShowProgress("Saving. This will take a few minutes...");
			BackgroundWorker backgroundWorker = new BackgroundWorker();
			backgroundWorker.WorkerReportsProgress = true;
			backgroundWorker.ProgressChanged += this.SaveWorker_ProgressChanged;
			backgroundWorker.DoWork += saveState.DoSave;
			backgroundWorker.RunWorkerCompleted += saveState.OnSaveCompleted;
			backgroundWorker.RunWorkerAsync();
		}

		private void ExportToFile(string filePath, bool forPrinting)
		{
			MainWindow.ExportJob exportJob = new MainWindow.ExportJob();
			exportJob.Owner = this;
			exportJob.FilePath = filePath;
			exportJob.ToPrint = forPrinting;
			string fileType = this.GetFileTypeName(exportJob.FilePath);
			// The 12000-pixel limit on each side applies only to PNG and TIFF. A 15000 x 9000
			// canvas may therefore go to JPEG, or to any unknown extension, but not to PNG.
			if (!fileType.Equals("PNG (.png)") && !fileType.Equals("TIFF (.tiff)") || (this.document.Width <= 12000 && this.document.Height <= 12000))
			{
				// Dpi starts at 1.0 and, for JPEG, is replaced by the quality chosen in the
				// dialog. Cancelling the dialog returns before any progress is shown.
				exportJob.Dpi = 1.0;
				if (fileType.Equals("JPEG (.jpg)"))
				{
					JpegQualityDialog qualityDialog = new JpegQualityDialog();
					qualityDialog.Owner = this;
					if (qualityDialog.ShowDialog() == true)
					{
						exportJob.Dpi = (double)qualityDialog.Quality;
					}
					else
					{
						return;
					}
				}
				this.ShowProgress("Exporting. This will take a few minutes...");
				exportJob.Worker = new BackgroundWorker();
				exportJob.Worker.WorkerReportsProgress = true;
				exportJob.Worker.ProgressChanged += this.ExportWorker_ProgressChanged;
				exportJob.Worker.DoWork += exportJob.DoExport;
				exportJob.Worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
				{
					GeometryHelper.ReleaseMemory();
					// Expects e.Result to be a dictionary with the keys saveSuccess, toPrint and
					// filename. A missing key or a value of another type throws inside this
					// handler.
					Dictionary<string, object> dictionary = (Dictionary<string, object>)e.Result;
					bool saveSuccess = (bool)dictionary["saveSuccess"];
					bool toPrint = (bool)dictionary["toPrint"];
					string fileName = (string)dictionary["filename"];
					if (saveSuccess)
					{
						this.HideProgress("Exported Successfully");
						if (toPrint)
						{
							// For printing, the exported file is opened through its shell
							// association so the default viewer can print it.
							Process.Start(fileName);
						}
					}
					else
					{
						this.HideProgress(null);
						if (!toPrint)
						{
							// pendingFileName holds the exception text that WriteJpegFragments
							// stores when it fails, and is shown as error detail.
							MessageBox.Show("An error occured while exporting this collage, please export to a different file location.\n\n" + ((this.pendingFileName != null) ? ("Error Detail For Support Team:\n\n" + this.pendingFileName) : ""), "Export to different location", MessageBoxButton.OK, MessageBoxImage.Exclamation);
						}
						else
						{
							MessageBox.Show("An error occured while exporting this collage. Please export using File > Export As menu and print the exported file.\n\n" + ((this.pendingFileName != null) ? ("Error Detail For Support Team:\n\n" + this.pendingFileName) : ""), "An error occured while exporting this collage", MessageBoxButton.OK, MessageBoxImage.Exclamation);
						}
					}
					GeometryHelper.ReleaseMemory();
				};
				exportJob.Worker.RunWorkerAsync();
				return;
			}
			MessageBox.Show(this, string.Concat(new object[]
			{
				"You can export a PNG or a TIFF image of a maximum size of ",
				12000,
				" X ",
				12000,
				" pixels. You're trying to export an image of size ",
				this.document.Width,
				" X ",
				this.document.Height,
				" pixels.\n\nPlease export as a JPEG image."
			}), "Please export as a JPEG image.", MessageBoxButton.OK, MessageBoxImage.Asterisk);
		}

		/// <summary>
		/// Renders the canvas in horizontal strips and streams every strip's scanlines into one
		/// LibJpeg compressor, which produces a single JPEG. Returns false, with the exception text
		/// in pendingFileName, if anything throws.
		/// </summary>
		private bool WriteJpegFragments(int width, int height, int dpi, string filePath, double quality, BackgroundWorker worker)
		{
			int fragmentHeight = height;
			// Above 104857600 pixels, the strip height becomes the largest multiple of 16 that
			// keeps a strip within that count. For width 20000, the loop stops at 5248 (104960000
			// pixels) and steps back to 5232. A height of 20000 then gives 3 full strips plus one
			// of 4304 rows, so 4 fragments.
			if (width * height > 104857600)
			{
				fragmentHeight = 0;
				while (fragmentHeight * width <= 104857600)
				{
					fragmentHeight += 16;
				}
				fragmentHeight -= 16;
			}
			int fragmentCount = height / fragmentHeight + ((height % fragmentHeight > 0) ? 1 : 0);
			GeometryHelper.Log("Height Of One Fragment:" + fragmentHeight);
			GeometryHelper.Log("Number Of Fragments:" + fragmentCount);
			// Quality is a fraction that becomes a percentage clamped to 0 to 100; for example,
			// 0.85 becomes 85 and 1.3 becomes 100.
			int qualityPercent = (int)(quality * 100.0);
			if (qualityPercent < 0)
			{
				qualityPercent = 0;
			}
			else if (qualityPercent > 100)
			{
				qualityPercent = 100;
			}
			try
			{
				jpeg_error_mgr compressErrors = new jpeg_error_mgr();
				jpeg_compress_struct compressor = new jpeg_compress_struct(compressErrors);
				FileStream output = new FileStream(filePath, FileMode.Create);
				compressor.jpeg_stdio_dest(output);
				// The compressor is given the full image height, so the scanlines from all
				// fragments add up to one image.
				compressor.Image_width = width;
				compressor.Image_height = height;
				// Progress runs from 5 to 95 percent. With 4 fragments each gets 22.5, and
				// fragment 2 starts at 27 and reports 41, 45 and 48 as it advances. RenderTile
				// reports within the first half of that span.
				double progressPerFragment = 90.0 * (1.0 / fragmentCount);
				for (int fragment = 1; fragment <= fragmentCount; fragment++)
				{
					GeometryHelper.ReleaseMemory();
					int progressBase = (int)(5.0 + (fragment - 1.0) * progressPerFragment);
					RenderTargetBitmap tile = this.RenderTile(width, height, (fragment - 1) * fragmentHeight, fragmentHeight, worker, progressBase, progressPerFragment * 0.5);
					tile.Freeze();
					// Each strip is first encoded by WPF at quality 100 into memory and then
					// decoded again by LibJpeg, which supplies raw scanlines in a form the
					// compressor accepts.
					JpegBitmapEncoder encoder = new JpegBitmapEncoder();
					encoder.QualityLevel = 100;
					List<ColorContext> colorContexts = new List<ColorContext>();
					colorContexts.Add(new ColorContext(PixelFormats.Pbgra32));
					encoder.Frames.Add(BitmapFrame.Create(tile, null, null, new ReadOnlyCollection<ColorContext>(colorContexts)));
					MemoryStream tileStream = new MemoryStream();
					encoder.Save(tileStream);
					tileStream.Seek(0L, SeekOrigin.Begin);
					GeometryHelper.Log("jpeg memstream written for fragment:" + fragment);
					tile = null;
					GeometryHelper.ReleaseMemory();
					if (worker != null)
					{
						worker.ReportProgress((int)(progressBase + progressPerFragment * 0.65));
					}
					jpeg_error_mgr decompressErrors = new jpeg_error_mgr();
					jpeg_decompress_struct decompressor = new jpeg_decompress_struct(decompressErrors);
					decompressor.jpeg_stdio_src(tileStream);
					decompressor.jpeg_read_header(true);
					decompressor.jpeg_start_decompress();
					int rowLength = decompressor.Output_width * decompressor.Output_components;
					// The compressor takes its component count and colour space from the first
					// decoded strip and starts only once. Later strips are assumed to have the
					// same layout.
					if (fragment == 1)
					{
						compressor.Input_components = decompressor.Output_components;
						compressor.In_color_space = decompressor.Out_color_space;
						compressor.jpeg_set_defaults();
						compressor.jpeg_set_quality(qualityPercent, true);
						compressor.Density_unit = DensityUnit.DotsInch;
						compressor.X_density = (short)dpi;
						compressor.Y_density = (short)dpi;
						compressor.Write_JFIF_header = true;
						compressor.jpeg_start_compress(true);
					}
					GeometryHelper.ReleaseMemory();
					if (worker != null)
					{
						worker.ReportProgress((int)(progressBase + progressPerFragment * 0.8));
					}
					byte[][] row = new byte[1][];
					row[0] = new byte[rowLength];
					// Copies one row at a time from the decoder to the compressor, so only a
					// single row buffer is held besides the strip stream.
					while (decompressor.Output_scanline < decompressor.Output_height)
					{
						decompressor.jpeg_read_scanlines(row, 1);
						compressor.jpeg_write_scanlines(row, 1);
					}
					output.Flush();
					decompressor.jpeg_finish_decompress();
					decompressor.jpeg_destroy();
					tileStream.Dispose();
					tileStream = null;
					if (worker != null)
					{
						worker.ReportProgress((int)(progressBase + progressPerFragment * 0.95));
					}
					output.Flush();
				}
				GeometryHelper.ReleaseMemory();
				// The file is complete only after jpeg_finish_compress; an exception before this
				// point leaves a partial file.
				compressor.jpeg_finish_compress();
				compressor.jpeg_destroy();
				output.Dispose();
				GeometryHelper.Log("Output file written:" + filePath);
			}
			catch (Exception ex)
			{
				this.pendingFileName = ex.ToString();
				return false;
			}
			return true;
		}

		private void SaveWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			this.statusLabel.Content = "Saving... " + e.ProgressPercentage + "%";
		}

		private void ExportWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			this.statusLabel.Content = "Exporting... " + e.ProgressPercentage + "%. Please leave the application open if it becomes unresponsive, it will become responsive again and save the collage.";
		}

		private bool CheckImageSizeLimits()
		{
			// Checks only the upper limit from PrintSize.GetMaxCanvasLength. When the canvas is
			// too large, it offers an upgrade page in the browser and returns false whatever the
			// answer.
			int num = PrintSize.GetMaxCanvasLength();
			if (this.document.Height <= num && this.document.Width <= num)
			{
				return true;
			}
			string messageBoxText = string.Concat(new object[]
			{
				"Width and Height should lie between ",
				64,
				"px and ",
				num,
				"px",
				" for your edition of ZalvoLio.\n\nWould you like to upgrade?"
			});
			MessageBoxResult messageBoxResult = MessageBox.Show(messageBoxText, "Width and Height should lie between...", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
			if (messageBoxResult == MessageBoxResult.Yes)
			{
				Process.Start("https://www.photo-app.example/upgrade.html?utm_source=tc7winapp#edition");
			}
			return false;
		}

		private void ExportAsCmdExecuted(object sender, RoutedEventArgs e)
		{
			if (!this.CheckImageSizeLimits())
			{
				return;
			}
			// A result of "0" opens a page in the browser and stops the export before any dialog
			// is shown.
			if ("0".Equals(Registration.CheckPiracy()))
			{
				Process.Start("https://licensing.photo-app.example/pr?app=tcwin");
				return;
			}
			GeometryHelper.ReleaseMemory();
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			if (this.cachedPath == null)
			{
				saveFileDialog.FileName = Path.Combine(GeometryHelper.GetDefaultFolder(), "Untitled-ZalvoLio-Exported-Image");
			}
			else
			{
				// Strips the extension from the saved design path and adds an export suffix; for
				// example, "C:\a\trip.zalvolio" becomes "C:\a\trip-ZalvoLio-Exported-Image".
				saveFileDialog.FileName = this.cachedPath.Substring(0, this.cachedPath.Length - Path.GetExtension(this.cachedPath).Length) + "-ZalvoLio-Exported-Image";
			}
			saveFileDialog.FilterIndex = 1;
			// A transparent background preselects PNG, the second filter, because JPEG cannot keep
			// an alpha channel.
			if (this.document != null && this.document.TransparentBackground)
			{
				saveFileDialog.FilterIndex = 2;
			}
			saveFileDialog.Filter = "JPEG (.jpg, .jpeg)|*.jpg;*.jpeg;|PNG (.png)|*.png;|TIFF (.tiff, .tif)|*.tiff;*.tif";
			saveFileDialog.Title = "Export Collage";
			saveFileDialog.CheckPathExists = true;
			saveFileDialog.DereferenceLinks = true;
			saveFileDialog.ValidateNames = true;
			saveFileDialog.AddExtension = true;
			if (saveFileDialog.ShowDialog() == true)
			{
				this.ExportToFile(saveFileDialog.FileName, false);
			}
			GeometryHelper.ReleaseMemory();
		}

		private void SaveAsCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			GeometryHelper.ReleaseMemory();
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			if (this.cachedPath == null)
			{
				saveFileDialog.FileName = Path.Combine(GeometryHelper.GetDefaultFolder(), "Untitled");
			}
			else
			{
				// Reuses the saved path without its extension; AddExtension puts back the one
				// filter's extension.
				saveFileDialog.FileName = this.cachedPath.Substring(0, this.cachedPath.Length - Path.GetExtension(this.cachedPath).Length);
				saveFileDialog.FilterIndex = 1;
			}
			saveFileDialog.Filter = "Collage Design (.zalvolio)|*.zalvolio";
			saveFileDialog.Title = "Save Collage";
			saveFileDialog.CheckPathExists = true;
			saveFileDialog.DereferenceLinks = true;
			saveFileDialog.ValidateNames = true;
			saveFileDialog.AddExtension = true;
			if (saveFileDialog.ShowDialog() == true)
			{
				this.SaveToFile(saveFileDialog.FileName);
			}
			GeometryHelper.ReleaseMemory();
		}

		private void PrintCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			if (!this.CheckImageSizeLimits())
			{
				return;
			}
			GeometryHelper.ReleaseMemory();
			MessageBoxResult messageBoxResult = MessageBox.Show("ZalvoLio would like to open this collage as a photo in the default photo viewer application on your system. You should then print the photo using this application.", "Print Collage", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
			if (messageBoxResult != MessageBoxResult.OK)
			{
				return;
			}
			// A unique temporary .jpg name makes GetFileTypeName treat the file as JPEG, so
			// printing also asks for JPEG quality.
			string tempFile = Path.GetTempPath() + "ZalvoLio-print-this-file-" + Guid.NewGuid().ToString() + ".jpg";
			this.ExportToFile(tempFile, true);
		}

		private void CloseCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			GeometryHelper.ReleaseMemory();
			this.Close();
		}

		private void HelpCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			string location = Assembly.GetExecutingAssembly().Location;
			string directoryName = Path.GetDirectoryName(location);
			Process.Start(Path.Combine(directoryName, "ZalvoLioHelp.chm"));
		}

		private void UndoCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			this.Undo();
		}

		private void RedoCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			this.Redo();
		}

		/// <summary>
		/// Closing is refused while a save or export is showing progress.
		/// </summary>
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			if (this.isProgressVisible)
			{
				e.Cancel = true;
				return;
			}
			if (this.document.IsDraftCopy)
			{
				switch (this.ConfirmSaveChanges())
				{
				case MessageBoxResult.Yes:
					// Choosing Yes starts the save and still cancels the close, because saving
					// continues on a worker; the user has to close again afterwards. No lets the
					// window close.
					this.SaveCmdExecuted(null, null);
					e.Cancel = true;
					return;
				case MessageBoxResult.Cancel:
					e.Cancel = true;
					return;
				}
			}
		}

		/// <summary>
		/// Follows the same rules as Window_Closing for a Windows session ending.
		/// </summary>
		public void Window_SessionEnding(SessionEndingCancelEventArgs e)
		{
			if (this.isProgressVisible)
			{
				e.Cancel = true;
				return;
			}
			if (this.document.IsDraftCopy)
			{
				switch (this.ConfirmSaveChanges())
				{
				case MessageBoxResult.Yes:
					this.SaveCmdExecuted(null, null);
					e.Cancel = true;
					return;
				case MessageBoxResult.Cancel:
					e.Cancel = true;
					return;
				}
			}
		}

		/// <summary>
		/// Each of these link handlers opens its page through the shell, so it appears in the
		/// default browser.
		/// </summary>
		private void QuickStartVideo_Click(object sender, RoutedEventArgs e)
		{
			Process.Start("https://www.photo-app.example/windows-quick-start-guide.html?utm_source=tc7winapp");
		}

		private void Tutorials_Click(object sender, RoutedEventArgs e)
		{
			Process.Start("https://www.photo-app.example/tutorials.html?utm_source=tc7winapp");
		}

		private void ZalvoLioOnTwitter_Click(object sender, RoutedEventArgs e)
		{
			Process.Start("https://www.photo-app.example/twitter-page");
		}

		private void ZalvoLioOnFacebook_Click(object sender, RoutedEventArgs e)
		{
			Process.Start("https://www.photo-app.example/facebook-page");
		}
	}
}
