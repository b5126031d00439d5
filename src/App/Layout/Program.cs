/*
 * Exports a large collage as one JPEG and handles the window's menu commands, progress reports and
 * close prompts. SaveJpegPages renders the picture in horizontal strips, encodes each strip to a
 * JPEG in memory, decodes it again and appends its rows to a single output compressor, so only one
 * strip's bitmap is held at a time. A BackgroundWorker, when given, receives percentage progress
 * that the two ProgressChanged handlers show in the status label. Print first checks the layout
 * against device limits, asks for confirmation and then saves to a fresh temporary file. Closing
 * the window and ending the session share the same rule: refuse while contentLoaded is set,
 * otherwise offer to save unsaved changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using BitMiracle.LibJpeg;
using BitMiracle.LibJpeg.Classic;

namespace App.Layout
{
    public partial class MainWindow2 : Window
    {
        /// <summary>
        /// Returns true once the whole picture is written to Filename, or false if anything throws.
        /// Quality is a fraction that is turned into a 1 to 100 level. MinResolution is stored in
        /// the file as its dots-per-inch density.
        /// </summary>
        private bool SaveJpegPages(long PicWidth, long PicHeight, long MinResolution, string Filename, double Quality, System.ComponentModel.BackgroundWorker Worker)
        {
            // Without tiling, the whole height is rendered as one tile, so TileCount becomes 1.
            long TileSize = PicHeight;
            // Tile only when the picture exceeds 10240 * 10240 pixels. The tile height is then the
            // largest multiple of 16 rows whose area stays within that limit. For example, a width
            // of 20000 gives 5232 rows, because 5248 rows would make 104960000 pixels.
            if (PicWidth * PicHeight > 10240L * 10240L)
            {
                TileSize = 16;
                while (TileSize * PicWidth <= 10240L * 10240L)
                    TileSize += 16;
                TileSize -= 16;
            }

            // Ceiling division, so a partial last strip still gets a tile. For example, 20000
            // rows in tiles of 5232 gives 4 tiles.
            long TileCount = PicHeight / TileSize + ((PicHeight % TileSize > 0) ? 1 : 0);

            Console.WriteLine(string.Format("Tile size: {0}", TileSize));
            Console.WriteLine(string.Format("Tile count: {0}", TileCount));

            // For example, 0.85 gives 85, 1.5 is clamped to 100, and 0 is raised to 1.
            int QualityVal = (int)(Quality * 100);
            if (QualityVal < 1)
                QualityVal = 1;
            else if (QualityVal > 100)
                QualityVal = 100;

            try
            {
                jpeg_error_mgr Error = new jpeg_error_mgr();
                // This one compressor spans every tile: it is told the full picture size once, and
                // each tile's rows are appended to it in order.
                jpeg_compress_struct Compress = new jpeg_compress_struct(Error);

                FileStream OutputFile = new FileStream(Filename, FileMode.Create);
                Compress.jpeg_stdio_dest(OutputFile);
                Compress.Image_width = (int)PicWidth;
                Compress.Image_height = (int)PicHeight;

                // Each tile gets an equal share of the 0 to 100 progress range. With 4 tiles the
                // share is 25, so tile 3 starts at 50 and reports 65, 70 and 75 as it moves
                // through its stages.
                double scale = 100.0 / TileCount;

                for (int Part = 1; Part <= TileCount; ++Part)
                {
                    GC.Collect();
                    int TileOffset = (int)((Part - 1.0) * scale);

                    // The tile's first row is (Part - 1) * TileSize and its height is TileSize.
                    // The tile's progress start and half its share are also passed along.
                    RenderTargetBitmap TilePicture = RenderPage(PicWidth, PicHeight, (Part - 1) * TileSize, TileSize, Worker, TileOffset, scale * 0.5);
                    TilePicture.Freeze();

                    JpegBitmapEncoder myEncoder = new JpegBitmapEncoder();
                    // The in-memory copy is encoded at full quality because it is decoded again at
                    // once. Only the final compressor applies the quality the caller chose.
                    myEncoder.QualityLevel = 100;

                    ColorContext PicColorContext = new ColorContext(PixelFormats.Pbgra32);

                    List<ColorContext> MyColorList = new List<ColorContext>();
                    MyColorList.Add(PicColorContext);

                    BitmapFrame FrameforEncoding = BitmapFrame.Create(TilePicture, null, null, new ReadOnlyCollection<ColorContext>(MyColorList));
                    myEncoder.Frames.Add(FrameforEncoding);

                    MemoryStream TempMemoryStream = new MemoryStream();
                    myEncoder.Save(TempMemoryStream);
                    TempMemoryStream.Seek(0, SeekOrigin.Begin);

                    Console.WriteLine(string.Format("Encoded part {0}", Part));

                    // Dropping the reference before collecting lets the rendered bitmap be
                    // reclaimed before the next, equally large, tile is rendered.
                    TilePicture = null;
                    GC.Collect();

                    if (Worker != null)
                        Worker.ReportProgress((int)(TileOffset + scale * 0.6));

                    jpeg_error_mgr DecompressionError = new jpeg_error_mgr();
                    jpeg_decompress_struct Decompress = new jpeg_decompress_struct(DecompressionError);
                    Decompress.jpeg_stdio_src(TempMemoryStream);
                    Decompress.jpeg_read_header(true);
                    Decompress.jpeg_start_decompress();

                    // This is the byte length of one decoded row. For example, a width of 20000
                    // with 3 components gives 60000 bytes.
                    long NumComponents = Decompress.Output_width * Decompress.Output_components;

                    // The compressor's input format is taken from the first decoded tile, so it
                    // can only be set up here. jpeg_start_compress must run before the first
                    // jpeg_write_scanlines, and only once for the whole file.
                    if (Part == 1)
                    {
                        Compress.Input_components = Decompress.Output_components;
                        Compress.In_color_space = Decompress.Out_color_space;
                        Compress.jpeg_set_defaults();
                        Compress.jpeg_set_quality(QualityVal, true);
                        Compress.Density_unit = DensityUnit.DotsInch;
                        Compress.X_density = (short)MinResolution;
                        Compress.Y_density = (short)MinResolution;
                        Compress.Optimize_coding = true;
                        Compress.jpeg_start_compress(true);
                    }

                    GC.Collect();

                    if (Worker != null)
                        Worker.ReportProgress((int)(TileOffset + scale * 0.8));

                    // One row buffer is reused for every scanline. Each row is read from the tile
                    // decoder and passed straight to the output compressor, so no whole tile is
                    // held as raw samples.
                    byte[][] samparray = new byte[1][];
                    samparray[0] = new byte[NumComponents];
                    while (Decompress.Output_scanline < Decompress.Output_height)
                    {
                        Decompress.jpeg_read_scanlines(samparray, 1);
                        Compress.jpeg_write_scanlines(samparray, 1);
                    }

                    OutputFile.Flush();
                    Decompress.jpeg_finish_decompress();
                    Decompress.jpeg_destroy();
                    TempMemoryStream.Close();
                    TempMemoryStream = null;

                    if (Worker != null)
                        Worker.ReportProgress((int)(TileOffset + scale * 1.0));

                    OutputFile.Flush();
                }

                GC.Collect();
                // Finishing the compressor writes the end of the JPEG stream. This must happen
                // before the file stream is closed.
                Compress.jpeg_finish_compress();
                Compress.jpeg_destroy();
                OutputFile.Close();

                Console.WriteLine(string.Concat("Saved ", Filename));
            }
            catch (Exception ex)
            {
                // On failure the exception text is stored in currentPath, and the caller only sees
                // false.
                currentPath = ex.ToString();
                return false;
            }
            return true;
        }

        private void SaveWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            statusLabel.Content = string.Format("Printing {0}{1}", e.ProgressPercentage, "%");
        }

        private void ExportWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            statusLabel.Content = string.Format("Exporting {0}{1}", e.ProgressPercentage, "%");
        }

        /// <summary>
        /// Returns false and shows a warning when either of the layout's tick values exceeds the
        /// device settings' MaximumResolution. Answering Yes opens the support page, and the export
        /// is still refused.
        /// </summary>
        private bool CheckFreeSpace()
        {
            Dictionary<object, object> FieldsMgr = ExportPreset.CreateDeviceSettings();
            long maximum = (long)FieldsMgr["MaximumResolution"];
            if (layout.CreatedTicks > maximum || layout.LastTicks > maximum)
            {
                string MaximumGB = string.Format("{0}{1}", FieldsMgr["MaximumFileSize"], " GB");
                // The message joins text with the numbers 1 and the maximum, plus the maximum file
                // size followed by " GB".
                object[] parts = new object[6];
                parts[0] = "Width and height of your collage may range from ";
                parts[1] = 1L;
                parts[2] = " to ";
                parts[3] = maximum;
                parts[4] = " pixels.\n\nSpecifying a print width this big will result\nin a file size beyond ";
                parts[5] = MaximumGB;
                String myString = string.Concat(parts);

                MessageBoxResult response = MessageBox.Show(myString, "ATTENTION", MessageBoxButton.YesNo, MessageBoxImage.Hand);
                if (response == MessageBoxResult.Yes)
                {
                    Process.Start("https://www.photo-montage.example/support");
                }
                return false;
            }
            else
                return true;
        }

        private void PrintCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Nothing is rendered when the size check fails or the user declines. Otherwise the
            // result goes to a temporary file whose name is made unique by a new GUID.
            if (!CheckFreeSpace())
                return;

            GC.Collect();
            MessageBoxResult confirm = MessageBox.Show("This may take a while and a lot of memory to complete.\nContinue?", "Process Image", MessageBoxButton.YesNo, MessageBoxImage.Information);
            if (confirm != MessageBoxResult.Yes)
                return;

            string Filename = string.Concat(Path.GetTempPath(), "TC_Personal", Guid.NewGuid().ToString(), ".jpg");

            SaveWindow(Filename, true);
        }

        private void CloseCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            GC.Collect();
            this.Close();
        }

        private void HelpCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            string exePath = Assembly.GetExecutingAssembly().Location;
            string folder = Path.GetDirectoryName(exePath);
            // Opens the how-to PDF that sits in the same folder as the running assembly.
            Process.Start(string.Concat(folder, "/ZalvoLioHowto1.pdf"));
        }

        private void UndoCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Undo();
        }

        private void RedoCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Redo();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // While contentLoaded is set, closing is always refused. The unsaved-changes prompt is
            // never reached in that case.
            if (contentLoaded)
            {
                e.Cancel = true;
                return;
            }

            // Cancel keeps the window open, and Yes saves before closing. Any other answer, such
            // as No, lets the window close without saving.
            if (layout.IsDirty)
            {
                MessageBoxResult response = ConfirmOverwrite();
                if (response == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                }
                else if (response == MessageBoxResult.Yes)
                {
                    SaveCmdExecuted(null, null);
                    e.Cancel = false;
                }
            }
        }

        /// <summary>
        /// Applies the same rules as Window_Closing to a session ending, so logging off or shutting
        /// down can be held back in the same cases.
        /// </summary>
        public void HandleSessionEnding(System.Windows.SessionEndingCancelEventArgs e)
        {
            if (contentLoaded)
            {
                e.Cancel = true;
                return;
            }
            if (layout.IsDirty)
            {
                MessageBoxResult response = ConfirmOverwrite();
                if (response == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                }
                else if (response == MessageBoxResult.Yes)
                {
                    SaveCmdExecuted(null, null);
                    e.Cancel = false;
                }
            }
        }

        private void QuickStartVideo_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.photo-montage.example/quick_start_video");
        }

        private void Tutorials_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.photo-montage.example/tutorials");
        }
    }
}
