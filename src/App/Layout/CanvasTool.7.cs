/*
 * Builds a canvas's visual content into a ContainerVisual in stages. First comes a background
 * chosen by IsEnabled, IsLocked and IsCached. Then RenderTiles runs (only in the final pass, under
 * one DeviceSource state), followed by RenderLayer and the shorter Render overload. Last, in the
 * final pass under another DeviceSource state, a repeated text pattern and a corner logo are
 * added. Every piece is drawn into its own DrawingVisual, whose context goes to ServiceHolder74 in
 * a finally block before the visual is passed on with the container.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace App.Layout
{
    abstract partial class CanvasTool
    {
        /// <summary>
        /// Only width and height shape the drawing here; sourceWidth, sourceHeight, worker, scaleX
        /// and scaleY are just forwarded to RenderLayer.
        /// </summary>
        public void Render(ContainerVisual container,
            double width,
            double height,
            double sourceWidth,
            double sourceHeight,
            bool isFinal,
            BackgroundWorker worker,
            double scaleX,
            double scaleY)
        {
            // Declared once outside the loops and refilled in place, through a ref argument, for
            // each text cell.
            Point textOrigin = default(Point);
            if (isFinal)
            {
                // Only the final pass refreshes IsEnabled2 from the table; a preview pass leaves
                // its previous value untouched.
                IsEnabled2 = ConstantTable.GetInt(13496) != 0;
            }

            // The background branches are exclusive and IsEnabled is checked first. When IsEnabled
            // is set during the final pass, no background is drawn at all, but the later stages
            // still run.
            if (IsEnabled)
            {
                if (!isFinal)
                {
                    // The cell size is the SharedHolder11 and ServiceHolder43 values of
                    // ScaledImage. Each count divides the area by that size, adds a table
                    // constant, then truncates. For example, 1000 / 300 = 3.33 plus the constant,
                    // cut to an int.
                    int columns = (int)(width / SharedHolder11.Invoke(ScaledImage)
                        + ConstantTable.GetDouble(13500));
                    int rows = (int)(height / ServiceHolder43.Invoke(ScaledImage)
                        + ConstantTable.GetDouble(13508));

                    for (int col = ConstantTable.GetInt(13516); col < columns; col += ConstantTable.GetInt(13528))
                    {
                        for (int row = ConstantTable.GetInt(13520); row < rows; row += ConstantTable.GetInt(13524))
                        {
                            DrawingVisual visual = Holder134.Create();

                            DrawingContext context = SharedInstanceHolder19.Invoke(visual);
                            try
                            {
                                // Each cell's rectangle is its index times the cell size, so cells
                                // abut from the origin. Cells reaching past width or height are
                                // not clipped here.
                                SharedHolder27.Invoke(context,
                                    ScaledImage,
                                    new Rect(col * SharedHolder11.Invoke(ScaledImage),
                                        row * ServiceHolder43.Invoke(ScaledImage),
                                        SharedHolder11.Invoke(ScaledImage),
                                        ServiceHolder43.Invoke(ScaledImage)));
                            }
                            finally
                            {
                                // The finally block runs even if drawing throws, so the context is
                                // always handed to ServiceHolder74 unless it came back null.
                                if (context != null)
                                {
                                    ServiceHolder74.Invoke(context);
                                }
                            }

                            // The returned index is not used; the call's effect is adding the
                            // visual through the container's ServiceHolder16 result.
                            int index = SingletonHolder18.Invoke(ServiceHolder16.Invoke(container), visual);
                        }
                    }
                }
            }
            else if (IsLocked)
            {
                if (Image == null)
                {
                    // Image is loaded only when null, so an Image already present is reused
                    // whatever ImagePath now holds.
                    LoadImage(ImagePath);
                }

                if (IsCached)
                {
                    // Mode is recomputed only at or below a table threshold, and the result is
                    // written back to the property. Later calls therefore reuse it until it falls
                    // to the threshold again. The formula divides CreatedTicks by AccessedTicks
                    // times a constant, then by the Image's ServiceHolder43 value over a constant,
                    // truncates, and adds a constant.
                    if (Mode <= ConstantTable.GetInt(13532))
                    {
                        Mode =
                            (int)(CreatedTicks /
                                ( AccessedTicks * ConstantTable.GetDouble(13536) )
                                / ( ServiceHolder43.Invoke(Image) /
                                 ConstantTable.GetDouble(13544) ) ) + ConstantTable.GetInt(13552);
                    }

                    // Mode is the row count, so the tile height is the area height split across
                    // Mode rows, scaled by a table factor.
                    double tileHeight = height / ( Mode * ConstantTable.GetDouble(13556) );
                    // Keeps the image's SharedHolder11 to ServiceHolder43 ratio. For example,
                    // values of 400 and 200 with a tileHeight of 150 give a tileWidth of 300.
                    double tileWidth = tileHeight * ( SharedHolder11.Invoke(Image) /
                        ServiceHolder43.Invoke(Image) );

                    // Truncation can leave a gap, which the added constant is there to cover. For
                    // example, 1000 / 300 gives 3 before the constant is added.
                    int columnCount = (int)(width / tileWidth) + ConstantTable.GetInt(13564);
                    // The overhang is the grid width minus the area width, divided by a table
                    // constant. With 4 tiles of 300 over a width of 1000, the overhang is 200.
                    // Subtracting the result from every x shifts the whole grid left by the same
                    // amount.
                    double offsetX = ( columnCount * tileWidth - width ) / ConstantTable.GetDouble(13568);
                    // The same overhang rule applies vertically, using Mode rows of tileHeight
                    // against the area height.
                    double offsetY = ( Mode * tileHeight - height ) / ConstantTable.GetDouble(13576);

                    for (int col = ConstantTable.GetInt(13584); col < columnCount; col += ConstantTable.GetInt(13596))
                    {
                        // Rows run up to Mode, the value possibly just recomputed above.
                        for (int row = ConstantTable.GetInt(13588); row < Mode; row += ConstantTable.GetInt(13592))
                        {
                            DrawingVisual visual = Holder134.Create();

                            DrawingContext context = SharedInstanceHolder19.Invoke(visual);
                            try
                            {
                                SharedHolder27.Invoke(context,
                                    Image,
                                    new Rect(col * tileWidth - offsetX,
                                        row * tileHeight - offsetY,
                                        tileWidth,
                                        tileHeight));
                            }
                            finally
                            {
                                if (context != null)
                                {
                                    ServiceHolder74.Invoke(context);
                                }
                            }

                            SingletonHolder18.Invoke(ServiceHolder16.Invoke(container), visual);
                        }
                    }
                }
                else
                {
                    // Without caching, the whole area is drawn in one DrawImage call from
                    // ImagePath. The call uses a table-constant origin, the Background value and
                    // isFinal.
                    DrawImage(container,
                        ImagePath,
                        isFinal,
                        ConstantTable.GetInt(13600) != 0,
                        new Rect(ConstantTable.GetDouble(13604),
                            ConstantTable.GetDouble(13612),
                            width,
                            height),
                        Background,
                        ConstantTable.GetDouble(13620));
                }
            }
            else
            {
                DrawingVisual visual = Holder134.Create();

                DrawingContext context = SharedInstanceHolder19.Invoke(visual);
                try
                {
                    // When neither flag is set, the area is filled with a brush built from
                    // BackgroundColor and no pen.
                    Holder87.Invoke(context,
                        InstanceHolder21.Create(BackgroundColor),
                        null,
                        new Rect(ConstantTable.GetDouble(13628),
                            ConstantTable.GetDouble(13636),
                            width,
                            height));
                }
                finally
                {
                    if (context != null)
                    {
                        ServiceHolder74.Invoke(context);
                    }
                }

                int index = SingletonHolder18.Invoke(ServiceHolder16.Invoke(container), visual);
            }

            // DeviceSource.GetState is read again at each check, so the RenderTiles condition and
            // the overlay condition below are evaluated independently.
            if (isFinal
                && (int)DeviceSource.GetState() == ConstantTable.GetInt(13644))
            {
                RenderTiles(container,
                    width,
                    height,
                    isFinal);
            }
            // RenderLayer and then the shorter overload always run, after the background and any
            // tiles, in this fixed order.
            RenderLayer(container,
                 width,
                 height,
                 sourceWidth,
                 sourceHeight,
                 isFinal,
                 worker,
                 scaleX,
                 scaleY);
            Render(container,
                width,
                height,
                isFinal);

            if (isFinal)
            {
                if ((int)DeviceSource.GetState() == ConstantTable.GetInt(13648))
                {
                    // Without the flag the text pattern is skipped, but the logo below is still
                    // added whenever the state matches.
                    if (DeviceSource.IsFlagSet())
                    {
                        string text = StringTable.GetString(26273);
                        double shortSide = width < height ? width : height;
                        // The font size scales with the shorter side. For example, an 800 by 600
                        // area uses 600 divided by one constant, times another.
                        double fontSize = ConstantTable.GetDouble(13652) * ( shortSide / ConstantTable.GetDouble(13660) );

                        // The two texts share the string, typeface and size. They differ only in
                        // the flow direction and RGB bytes taken from the table.
                        FormattedText primaryText = Holder08.Create(text,
                            Holder80.Create(),
                            (FlowDirection)ConstantTable.GetInt(13668),
                            InstanceHolder134.Create(InstanceHolder066.Create(StringTable.GetString(26364)),
                                Holder43.Create(),
                                InstanceHolder048.Create(),
                                InstanceHolder075.Create()),
                            fontSize,
                            InstanceHolder21.Create(ServiceHolder81.Create((byte)ConstantTable.GetInt(13672),
                                (byte)ConstantTable.GetInt(13676),
                                (byte)ConstantTable.GetInt(13680))));

                        FormattedText alternateText = Holder08.Create(text,
                            Holder80.Create(),
                            (FlowDirection)ConstantTable.GetInt(13684),
                            InstanceHolder134.Create(InstanceHolder066.Create(StringTable.GetString(26364)),
                                Holder43.Create(),
                                InstanceHolder048.Create(),
                                InstanceHolder075.Create()),
                            fontSize,
                            InstanceHolder21.Create(ServiceHolder81.Create((byte)ConstantTable.GetInt(13688),
                                (byte)ConstantTable.GetInt(13692),
                                (byte)ConstantTable.GetInt(13696))));

                        // The column count is how many primaryText SharedHolder01 widths fit
                        // across the area, raised to a table minimum when fewer fit.
                        int columns = (int)(width / SharedHolder01.Invoke(primaryText));
                        if (columns < ConstantTable.GetInt(13700))
                        {
                            columns = ConstantTable.GetInt(13704);
                        }

                        // The row count comes from the SingletonHolder55 value of primaryText, is
                        // divided further by a constant to spread the rows out, and is raised to a
                        // minimum when it falls below it.
                        int rows = (int)(height / SingletonHolder55.Invoke(primaryText));
                        rows /= ConstantTable.GetInt(13708);
                        if (rows < ConstantTable.GetInt(13712))
                        {
                            rows = ConstantTable.GetInt(13716);
                        }

                        // The start of the variant choice comes from the table, and it is not
                        // reset per column, so the pattern carries on across columns.
                        bool alternate = ConstantTable.GetInt(13720) != 0;
                        for (int col = ConstantTable.GetInt(13724); col < columns; col += ConstantTable.GetInt(13756))
                        {
                            for (int row = ConstantTable.GetInt(13728); row < rows; row += ConstantTable.GetInt(13752))
                            {
                                DrawingVisual visual = Holder134.Create();

                                DrawingContext context = SharedInstanceHolder19.Invoke(visual);
                                try
                                {
                                    // Cells are spaced by width / columns and height / rows, plus
                                    // table-constant offsets. For example, a width of 800 with 4
                                    // columns puts column 2 at offset + 400.
                                    SingletonHolder37.Create(ref textOrigin,
                                        ConstantTable.GetDouble(13732) + width / columns * col,
                                        ConstantTable.GetDouble(13740) + height / rows * row);

                                    if (alternate)
                                    {
                                        Holder52.Invoke(context, alternateText, textOrigin);
                                    }
                                    else
                                    {
                                        Holder52.Invoke(context, primaryText, textOrigin);
                                    }
                                }
                                finally
                                {
                                    if (context != null)
                                    {
                                        ServiceHolder74.Invoke(context);
                                    }
                                }

                                int textIndex = SingletonHolder18.Invoke(ServiceHolder16.Invoke(container),
                                    visual);

                                // After each cell, the current 0 or 1 is compared with a table
                                // constant. Whether the variants flip every cell therefore depends
                                // on that constant.
                                alternate = ( alternate ? 1 : 0 ) == ConstantTable.GetInt(13748);
                            }
                        }
                    }

                    // The logo is built anew on every matching final pass from a table string
                    // passed through StaticHolder62 and SingletonHolder34.
                    BitmapImage logo = SingletonHolder34.Create(StaticHolder62.Create(StringTable.GetString(26379)));

                    DrawingVisual logoVisual = Holder134.Create();

                    DrawingContext logoContext = SharedInstanceHolder19.Invoke(logoVisual);
                    try
                    {
                        double minSide = width < height ? width : height;
                        // The logo width is the shorter side divided by a constant. The height
                        // keeps the logo's SingletonHolder94 to InstanceHolder124 ratio, scaled by
                        // another constant.
                        double logoWidth = minSide / ConstantTable.GetDouble(13760);
                        double logoHeight = logoWidth * ( SingletonHolder94.Invoke(logo) * ConstantTable.GetDouble(13768) / InstanceHolder124.Invoke(logo) );

                        // Subtracting both a margin and the logo size from width and height places
                        // the logo's far edges that margin inside the bottom-right corner.
                        SharedHolder27.Invoke(logoContext,
                            logo,
                            new Rect(width - ConstantTable.GetDouble(13776) - logoWidth,
                                height - ConstantTable.GetDouble(13784) - logoHeight,
                                logoWidth,
                                logoHeight));
                    }
                    finally
                    {
                        if (logoContext != null)
                        {
                            ServiceHolder74.Invoke(logoContext);
                        }
                    }

                    int logoIndex = SingletonHolder18.Invoke(ServiceHolder16.Invoke(container), logoVisual);
                }
            }
        }
    }
}
