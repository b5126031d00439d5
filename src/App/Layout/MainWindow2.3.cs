/*
 * Renders a layout into WPF bitmaps and wraps the result in an image encoder. RenderToEncoder
 * renders the whole layout through the full-page RenderPage and hands the bitmap to CreateEncoder.
 * CreateEncoder picks a JPEG, PNG or TIFF encoder from the path's ending and adds one frame. The
 * banded RenderPage overload draws only a horizontal slice, clipped to the image height.
 * layout.AccessedTicks is used as the output bitmap DPI, and the full-page path rescales for it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace App.Layout {
  public partial class MainWindow2 : Window {

    /// <summary>
    /// Renders a horizontal band of the layout, starting at the given offset,
    /// into a bitmap. The band is clipped so that it does not go past imageHeight.
    /// </summary>
    private RenderTargetBitmap RenderPage(long imageWidth, long imageHeight, long recLevels,
                                          long additionalIndex, BackgroundWorker worker,
                                          double minRatio, double maxRatio) {
      // Limit max.
      long maxAdd = additionalIndex; // Don't go past imageHeight.
      // The band is cut short when it would pass the bottom. For example, recLevels 900,
      // additionalIndex 200 and imageHeight 1000 give maxAdd 100.
      if ((recLevels + additionalIndex) > imageHeight) {
        maxAdd = imageHeight - recLevels;
      }

      DrawingVisual visual = new DrawingVisual();
      // Shifting up by recLevels puts the band's top row at y = 0, so the bitmap of height maxAdd
      // captures only that band.
      visual.Transform = new TranslateTransform(0, -recLevels);

      layout.Render(visual, imageWidth, imageHeight, recLevels, maxAdd, false,
                    worker, minRatio, maxRatio);

      // This bitmap is 96 DPI, so its pixel size equals the logical size.
      RenderTargetBitmap rtb = new RenderTargetBitmap((int)imageWidth, (int)maxAdd, 96, 96, PixelFormats.Pbgra32);
      rtb.Render(visual);

      return rtb;
    }

    /// <summary>
    /// Renders the whole layout into a bitmap at the resolution of the layout.
    /// </summary>
    private RenderTargetBitmap RenderPage(long imageWidth, long imageHeight, BackgroundWorker worker) {
      RenderTargetBitmap rtb;
      DrawingVisual visual;

      // Below 96 DPI, the layout is drawn larger and the bitmap is made at the lower DPI. The
      // pixel count then still matches imageWidth × imageHeight. At 72, the logical width is
      // imageWidth × 96/72, and 72 DPI turns that back into imageWidth pixels.
      if (layout.AccessedTicks < 96) {
        rtb = new RenderTargetBitmap((int)imageWidth, (int)imageHeight, layout.AccessedTicks, layout.AccessedTicks, PixelFormats.Pbgra32);
        visual = new DrawingVisual();
        layout.Render(visual, imageWidth * (96.0 / layout.AccessedTicks), imageHeight * (96.0 / layout.AccessedTicks), 0,
                      imageHeight * (96.0 / layout.AccessedTicks), false, worker, 0.45, 0.95);
        rtb.Render(visual);
        return rtb;
      }

      DrawingVisual visual96 = new DrawingVisual();
      layout.Render(visual96, imageWidth, imageHeight, 0, imageHeight, false, worker, 0.45, 0.95);

      // At 96 DPI, or above it, the layout is drawn once at 1:1 into a 96 DPI bitmap first.
      RenderTargetBitmap rtb96 = new RenderTargetBitmap((int)imageWidth, (int)imageHeight, 96, 96, PixelFormats.Pbgra32);
      rtb96.Render(visual96);

      if (layout.AccessedTicks == 96) {
        return rtb96;
      }

      // Above 96 DPI, a bitmap of the same pixel size has a smaller logical size. At 192 DPI it is
      // half. The ScaleTransform of 96/DPI shrinks the 96 DPI image to fit it, pixel for pixel.
      RenderTargetBitmap scaledRtb = new RenderTargetBitmap((int)imageWidth, (int)imageHeight, layout.AccessedTicks, layout.AccessedTicks, PixelFormats.Pbgra32);
      DrawingVisual scaledVisual = new DrawingVisual();
      using (DrawingContext dc = scaledVisual.RenderOpen()) {
        dc.PushTransform(new ScaleTransform(96.0 / layout.AccessedTicks, 96.0 / layout.AccessedTicks));
        dc.DrawImage(rtb96, new Rect(0, 0, imageWidth, imageHeight));
      }
      scaledRtb.Render(scaledVisual);

      return scaledRtb;
    }

    /// <summary>
    /// A convenience function for accessing the final rendered output
    /// bitmap data.
    /// </summary>
    public BitmapEncoder RenderToEncoder(string imageDir, double fQuality, int imageWidth, int imageHeight, bool saveBackground) {
      Logger.CompleteReset();
      // No BackgroundWorker is passed for the whole-page render.
      RenderTargetBitmap rtb1 = RenderPage((long)imageWidth, (long)imageHeight, null);
      return CreateEncoder(rtb1, fQuality, imageDir, saveBackground);
    }

    public BitmapEncoder CreateEncoder(RenderTargetBitmap rtb, double fQuality, string imageDir, bool saveBackground) {
      // * THE ENCODER PATTERN *
      // BitmapDecoders decode image files, BitmapEncoders encode image files.
      BitmapEncoder theBitmapEncoder = null;
      BitmapMetadata md = null;

      // The encoder is chosen from how the path string ends: "jpg", "png" or "tif".
      if (imageDir.EndsWith("jpg")) {
        theBitmapEncoder = new System.Windows.Media.Imaging.JpegBitmapEncoder();

        // fQuality is read as a 0–1 fraction. 0.85 becomes 85, and anything under 0.01 truncates
        // to 0 and is raised to 1, the lowest JPEG quality level.
        int qualityInt = (int)(100.0 * fQuality);
        if (qualityInt < 1) {
          qualityInt = 1;
        }

        ((JpegBitmapEncoder)theBitmapEncoder).QualityLevel = qualityInt;

        md = new BitmapMetadata("jpg");
        md.ApplicationName = "Created with ZalvoLio, commercial software available from www.zalvolio.com.";
        md.Title = "Created with ZalvoLio";
        md.Subject = "Created with ZalvoLio";
        md.Comment = "Created with ZalvoLio";

        List<string> lsTokeep = new List<string>();
        lsTokeep.Add("Created with ZalvoLio | commercial software available from www.zalvolio.com");
        List<string> attList = lsTokeep;
        md.Author = new ReadOnlyCollection<string>(attList);
      }
      else if (imageDir.EndsWith("png")) {
        theBitmapEncoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
        md = new BitmapMetadata("png");
      }
      else if (imageDir.EndsWith("tif")) {
        theBitmapEncoder = new System.Windows.Media.Imaging.TiffBitmapEncoder();

        ((TiffBitmapEncoder)theBitmapEncoder).Compression = TiffCompressOption.Zip;

        md = new BitmapMetadata("tif");
        md.ApplicationName = "Created with ZalvoLio, commercial software available from www.zalvolio.com.";
        md.Title = "Created with ZalvoLio";
        md.Subject = "Created with ZalvoLio";
        md.Comment = "Created with ZalvoLio";

        List<string> lsTokeep = new List<string>();
        lsTokeep.Add("Created with ZalvoLio | commercial software available from www.zalvolio.com");
        List<string> attList = lsTokeep;
        md.Author = new ReadOnlyCollection<string>(attList);
      }

      // The frame carries a single color context built from the Pbgra32 pixel format of the
      // rendered bitmaps.
      ColorContext colorContext = new ColorContext(PixelFormats.Pbgra32);
      System.Collections.Generic.List<ColorContext> listClr = new List<ColorContext>();
      listClr.Add(colorContext);

      // The metadata is kept only when saveBackground is true. Otherwise the frame is created with
      // no metadata.
      if (!saveBackground) {
        md = null;
      }

      // No thumbnail is attached. The encoder gets exactly one frame, which the caller saves.
      var frame = BitmapFrame.Create(rtb, null, md, new ReadOnlyCollection<ColorContext>(listClr));
      theBitmapEncoder.Frames.Add(frame);

      Logger.CompleteReset();
      return theBitmapEncoder;
    }
  }
}
