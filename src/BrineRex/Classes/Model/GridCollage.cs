/*
 * Lays a collage out as a grid of rowCount by columnCount equal cells separated by a uniform gap,
 * and renders it into a WPF ContainerVisual. picturePositions holds one GridPosition per cell in
 * row-major order (index = row*columnCount + column). Adding or removing pictures and changing the
 * row or column count rewrite that list; the selection shown by drawing comes from the mouse
 * handlers. The mouse handlers share state across a press-drag-release sequence: mouse down
 * selects a cell or grabs the translate or zoom holder, drag pans, zooms or moves a ghost of the
 * selected cell, and mouse up swaps cells. Every geometry method recomputes cell size and gap with
 * the same formula, so their rectangles agree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace BrineRex.Classes.Model
{
    internal class GridCollage : Collage
    {
        /// <summary>
        /// The grid size; rowCount*columnCount is the number of cells, and 0 for either means an
        /// empty grid that drawing skips.
        /// </summary>
        public int rowCount;
        public int columnCount;

        /// <summary>
        /// Set by mouseDownAtPictureLayer when the press lands on the translate holder, and cleared
        /// again on mouse up.
        /// </summary>
        public bool translating;
        /// <summary>
        /// Set by mouseDownAtPictureLayer when the press lands on the zoom holder, and cleared
        /// again on mouse up.
        /// </summary>
        public bool zooming;

        /// <summary>
        /// Starts as an empty 0x0 grid; spacing is the gap as a fraction of the smaller provisional
        /// cell side.
        /// </summary>
        public GridCollage()
        {
            collageType = "grid";
            spacing = 0.06;
            rowCount = 0;
            columnCount = 0;
            translating = false;
            zooming = false;
        }

        /// <summary>
        /// Rebuilds every cell by cycling through images in order, e.g. 3 images in a 2x3 grid give
        /// a,b,c,a,b,c; new GridPositions are created, so earlier pan/zoom values and swaps are
        /// discarded, and images must be non-empty whenever the grid has cells.
        /// </summary>
        public void emptyImagePositionsAndReadd()
        {
            picturePositions.Clear();

            for (var i = 0; i < rowCount*columnCount; i++)
            {
                var gp = new GridPosition(((string) images[i%(images.Count)]));
                picturePositions.Add((Position) gp);
            }
        }

        /// <summary>
        /// Hit-tests a point against the cells and returns the row-major cell index, or -1. E.g.
        /// w=300, h=200, 3x2: provisional cells are 100x100, gap 6, real cells 92x91; (100,50) is
        /// in row 0 but falls between column 0 (6..98) and column 1 (104..196), so it returns -1.
        /// </summary>
        public int ptLiesIn(Point point, double w, double h)
        {
            var cellWidth = w/columnCount;
            var cellHeight = h/rowCount;

            // Taking the gap from the smaller side keeps horizontal and vertical gaps equal.
            var gap = (cellWidth < cellHeight) ? (cellWidth*(spacing)) : (cellHeight*(spacing));
            // Subtracts columnCount+1 gaps: one before each column plus one after the last.
            cellWidth = ((w - (columnCount + 1)*gap)/columnCount);
            cellHeight = ((h - (rowCount + 1)*gap)/rowCount);

            var rowNum = -1;
            for (var i = 0; i < rowCount; i++)
            {
                // Row i spans from i*cellHeight+(i+1)*gap to that plus cellHeight; strict
                // comparisons mean points on an edge or in a gap match no row.
                if (point.Y > i*cellHeight + (i + 1)*gap && point.Y < (i + 1)*cellHeight + (i + 1)*gap)
                {
                    rowNum = i;
                    break;
                }
            }
            var colNum = -1;
            for (var j = 0; j < columnCount; j++)
            {
                if (point.X > j*cellWidth + (j + 1)*gap && point.X < (j + 1)*cellWidth + (j + 1)*gap)
                {
                    colNum = j;
                    break;
                }
            }
            if (rowNum != -1 && colNum != -1)
            {
                // Both axes must hit; a point in any gap yields -1.
                return rowNum*columnCount + colNum;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Places the translate and zoom holder images beside the selected cell, vertically centred
        /// on it and on the side facing the canvas centre, 40 and 80 units past the cell edge, so
        /// they stay on the canvas. The stored points are what mouse down hit-tests and drawing
        /// paints.
        /// </summary>
        public void setInitialPositionOfHoldersAsPerSelectedPicture(double w, double h)
        {
            // With no selection the previous holder positions are left as they are.
            if (selectedImagePosition < 0) return;

            var cellWidth = w/columnCount;
            var cellHeight = h/rowCount;

            var gap = (cellWidth < cellHeight) ? (cellWidth*(spacing)) : (cellHeight*(spacing));
            cellWidth = ((w - (columnCount + 1)*gap)/columnCount);
            cellHeight = ((h - (rowCount + 1)*gap)/rowCount);

            // Column and row are recovered from the row-major index.
            var colNum = selectedImagePosition%columnCount;
            var rowNum = (int) selectedImagePosition/columnCount;
            var imgBounds = new Rect(colNum*cellWidth + (colNum + 1)*gap, rowNum*cellHeight + (rowNum + 1)*gap, cellWidth,
                                     cellHeight);

            var imgCenter = new Point(imgBounds.X + imgBounds.Width/2, imgBounds.Y + imgBounds.Height/2);

            // A cell centred in the left half gets its holders to the right; otherwise they go to
            // the left.
            if (imgCenter.X < w/2)
            {
                positionOfTranslateHolder = new Point(imgCenter.X + cellWidth/2 + 40,
                                                      imgCenter.Y - translateHolderImage.Height/2);
                positionOfZoomHolder = new Point(imgCenter.X + cellWidth/2 + 80,
                                                 imgCenter.Y - zoomHolderImage.Height/2);
            }
            else
            {
                positionOfTranslateHolder = new Point(imgCenter.X - cellWidth/2 - 40,
                                                      imgCenter.Y - translateHolderImage.Height/2);
                positionOfZoomHolder = new Point(imgCenter.X - cellWidth/2 - 80,
                                                 imgCenter.Y - zoomHolderImage.Height/2);
            }
        }



        /// <summary>
        /// Writes the base properties first, then the grid size under "grc" and "gcc";
        /// Dictionary.Add throws if either key is already present.
        /// </summary>
        public override Dictionary<object, object> addMyPropertiesTo(Dictionary<object, object> dict)
        {
            base.addMyPropertiesTo(dict);
            dict.Add("grc", rowCount);
            dict.Add("gcc", columnCount);
            return dict;
        }


        /// <summary>
        /// Missing keys leave the current counts unchanged; the value is unboxed as Int64 first
        /// because unboxing must match the stored type exactly.
        /// </summary>
        public override void setMyPropertiesFrom(Dictionary<object, object> dict)
        {
            base.setMyPropertiesFrom(dict);
            if (dict.ContainsKey("grc"))
            {
                rowCount = (int) (Int64) dict["grc"];
            }
            if (dict.ContainsKey("gcc"))
            {
                columnCount = (int) (Int64) dict["gcc"];
            }
        }

        /// <summary>
        /// New positions are GridPositions, which the casts throughout this class rely on.
        /// </summary>
        public override Position getBrandNewPosition()
        {
            return new GridPosition();
        }

        /// <summary>
        /// Grows the grid until every image has a cell, assigns the new pictures to cells, then
        /// records them in images and nsImages. The order matters: the cell assignment reads
        /// images.Count before the new pictures are appended.
        /// </summary>
        public override void addPictures(ArrayList pictures, Dictionary<string, BitmapImage> addedNsImages)
        {
            removeAllSelections();
            if (pictures == null || pictures.Count <= 0)
            {
                return;
            }

            // Total image count after the addition, used for growth and for each picture's share
            // of cells.
            var newCount = images.Count + pictures.Count;
            //first change rows and cols of the grid, if required
            if (rowCount*columnCount < newCount)
            {
                // Growth alternates between adding a row and a column. Starting from 0x0 with 5
                // pictures on a landscape canvas: column 1, row 1, column 2, row 2, column 3,
                // ending at 2 rows by 3 columns (6 cells).
                var xy = ((columnCount > rowCount || (columnCount == rowCount && height > width)));
                while (rowCount*columnCount < newCount)
                {
                    if (xy)
                    {
                        rowCount++;
                        xy = false;
                    }
                    else
                    {
                        columnCount++;
                        xy = true;
                    }
                }
            }

            //whats converting imagesAdded from array of objects to array of strings
            var imagesAdded = new ArrayList();
            // Each entry must be a string path; anything else throws InvalidCastException here.
            foreach (var img in pictures)
            {
                imagesAdded.Add((string) img);
            }
            //done converting imagesAdded

            if (rowCount*columnCount > picturePositions.Count && (images.Count == 0))
            {
                //adjust the picturePositions too
                for (var i = 0; i < rowCount*columnCount; i++)
                {
                    // With no earlier images every cell cycles through the new pictures, e.g. 5
                    // pictures in 6 cells give p1..p5, p1.
                    var gp = new GridPosition(((string) imagesAdded[i%(imagesAdded.Count)]));
                    picturePositions.Add((Position) gp);
                }
            }
            else
            {
                if (rowCount*columnCount > picturePositions.Count && images.Count > 0)
                {
                    // i captures the old length, so exactly the new cells are appended, filled by
                    // cycling the existing images.
                    for (int i = picturePositions.Count, j = 0; j < rowCount*columnCount - i; j++)
                    {
                        var gp = new GridPosition(((string) images[j%(images.Count)]));
                        picturePositions.Add((Position) gp);
                    }
                }
                //Here we dont have to do this, but we should do this so the different pictures are added at random, OR every n-th position, instead of after every n positions
                var divisorPictures = ((rowCount*columnCount)/(newCount));
                var indexesWhereThisPicIsPresent = new ArrayList();
                var imagesPresent = new ArrayList();
                // Collects indexes of cells whose picture already appeared at a lower index; these
                // duplicates are the only cells overwritten, so each existing picture keeps its
                // first cell.
                for (var i = 0; i < picturePositions.Count; i++)
                {
                    if (imagesPresent.Contains(((GridPosition) (picturePositions[i])).picture))
                    {
                        indexesWhereThisPicIsPresent.Add(i);
                    }
                    else
                    {
                        imagesPresent.Add(((GridPosition) (picturePositions[i])).picture);
                    }
                }

                // Places share-per-image copies of each new picture, spaced evenly over the
                // duplicates. E.g. 8 duplicate indexes, 2 new pictures with share 2 give 4
                // placements with jump 2, at duplicates 0, 2, 4 and 6.
                var newNumPics = pictures.Count*divisorPictures;
                var jump = indexesWhereThisPicIsPresent.Count/(newNumPics);
                for (var i = 0; i < newNumPics; i++)
                {
                    var gp = new GridPosition(((string) imagesAdded[i%(imagesAdded.Count)]));
                    picturePositions[(int) indexesWhereThisPicIsPresent[i*jump]] = gp;
                }
                //Done
            }

            // Each path must also be a key of addedNsImages.
            foreach (string img in pictures)
            {
                images.Add(img);
                nsImages.Add(img, addedNsImages[img]);
            }
        }

        /// <summary>
        /// Removes the pictures at the given indexes of images and refills the cells that showed
        /// them from the remaining pictures, keeping the grid size.
        /// </summary>
        public override void removePictures(ArrayList indexesArray)
        {
            removeAllSelections();
            if (indexesArray == null || indexesArray.Count == 0 || images == null || images.Count <= 0)
            {
                return;
            }

            // Sorting puts the smallest and largest index at the ends for the range checks; it
            // also reorders the caller's list.
            indexesArray.Sort();

            // If any index is past the end, the whole call does nothing.
            if ((int) (indexesArray[0]) >= images.Count)
            {
                return;
            }
            if ((int) (indexesArray[indexesArray.Count - 1]) >= images.Count)
            {
                return;
            }

            // Paths are collected before anything changes so the indexes still refer to the
            // original list.
            var imagesToDelete = new ArrayList();
            foreach (int index in indexesArray)
            {
                imagesToDelete.Add(images[index]);
            }

            var imagesOut = new ArrayList();
            foreach (string img in images)
            {
                if (!imagesToDelete.Contains(img))
                {
                    imagesOut.Add(img);
                }
            }
            // When no picture remains the grid collapses to 0x0 with no cells.
            if (imagesOut.Count <= 0)
            {
                rowCount = 0;
                columnCount = 0;
                picturePositions.Clear();
            }
            else
            {
                // A random starting offset, then rotation through the survivors, so refilled cells
                // do not all get the same picture.
                var starter = UtilityFunctions.nextRandom()%(imagesOut.Count);

                for (var i = 0; i < picturePositions.Count; i++)
                {
                    if (imagesToDelete.Contains(((GridPosition) (picturePositions[i])).picture))
                    {
                        var gp = new GridPosition(((string) imagesOut[starter%(imagesOut.Count)]));
                        picturePositions[i] = gp;
                        starter++;
                    }
                }
            }
            // images and nsImages are trimmed only after the cells have been refilled from
            // imagesOut.
            foreach (string img in imagesToDelete)
            {
                images.Remove(img);
                nsImages.Remove(img);
            }
        }

        /// <summary>
        /// actual=true renders the final output with quality shadow and no editing decorations;
        /// false renders the on-screen editor with the selection outline, holders, ghost drag and
        /// dimming.
        /// </summary>
        public override void drawYourPicturePatternOnCurrentContextInWidth(ContainerVisual containerVisual, double w,
                                                                           double h, bool actual)
        {
            // An empty grid draws nothing.
            if (rowCount == 0 || columnCount == 0)
            {
                return;
            }

            // Cells go into their own child visual so the shadow applies to the grid only; holders
            // and the drag ghost are added to containerVisual directly.
            var containerVisual1 = new ContainerVisual();


            if (drawShadow)
            {
                var ds = new DropShadowEffect();

                // Shadow blur and offset scale with w/2400, so the shadow keeps its proportions at
                // any output width.
                ds.BlurRadius = shadowBlur*30*(w/2400);
                ds.Opacity = 0.7;
                var dsX = shadowX*(w/2400)*30;
                var dsY = shadowY*(w/2400)*30;
                // Converts the x/y offset into the effect's direction in degrees (the factor is
                // 180/pi) and its depth as the offset length.
                ds.Direction = Math.Atan2(dsY, dsX)*57.29577951308232;
                ds.ShadowDepth = Math.Sqrt(dsX*dsX + dsY*dsY);

                if (actual)
                {
                    ds.RenderingBias = RenderingBias.Quality;
                }
                else
                {
                    ds.RenderingBias = RenderingBias.Performance;
                }

                containerVisual1.Effect = ds;
            }

            var cellWidth = w/columnCount;
            var cellHeight = h/rowCount;
            // Corner radius and gap use the provisional, pre-gap cell size.
            var cornerRSize = (cellWidth < cellHeight) ? (cellWidth*(cornerRadiusSize)) : (cellHeight*(cornerRadiusSize));

            var gap = (cellWidth < cellHeight) ? (cellWidth*(spacing)) : (cellHeight*(spacing));
            
            cellWidth = ((w - (columnCount + 1)*gap)/columnCount);
            cellHeight = ((h - (rowCount + 1)*gap)/rowCount);

            var opacityToUse = 1.0;

            // While panning or zooming on screen, the selected picture is drawn first in full at
            // opacity 1 and every other cell at 0.2, so the edited picture stands out.
            if (selectedImagePosition >= 0 &&
                (translating || zooming) &&
                actual == false
                )
            {
                var colNum1 = selectedImagePosition%columnCount;
                var rowNum1 = (int) selectedImagePosition/columnCount;
                var imgBounds1 = new Rect(colNum1*cellWidth + (colNum1 + 1)*gap,
                                          rowNum1*cellHeight + (rowNum1 + 1)*gap, cellWidth,
                                          cellHeight);
                drawFullImage1(containerVisual1,
                               getNsImage(((GridPosition) (picturePositions[selectedImagePosition])).picture, actual,
                                          -1),
                               imgBounds1,
                               ((GridPosition) (picturePositions[selectedImagePosition])).panZoomValue, 1);
                opacityToUse = 0.2;
            }

            var selectedPicBound = new Rect();

            for (var i = 0; i < rowCount; i++)
            {
                for (var j = 0; j < columnCount; j++)
                {
                    var imgBounds = new Rect(j*cellWidth + (j + 1)*gap, i*cellHeight + (i + 1)*gap, cellWidth,
                                             cellHeight);

                    // Skips the selected cell during on-screen pan/zoom because it was already
                    // drawn above.
                    if (selectedImagePosition != (i*columnCount + j) || !(translating || zooming) || actual)
                    {
                        drawNSImage1(containerVisual1,
                                     ((GridPosition) (picturePositions[i*columnCount + j])).picture, actual,
                                     false,
                                     imgBounds,
                                     ((GridPosition) (picturePositions[i*columnCount + j])).panZoomValue,
                                     opacityToUse,
                                     cornerRSize);
                    }

                    if (actual == false)
                    {
                        // A white 2.5-wide outline under a blue 1.5-wide one gives a two-tone
                        // border visible on light and dark pictures.
                        if (selectedImagePosition == (i*columnCount + j))
                        {
                            // Kept for the drag ghost drawn after the loop.
                            selectedPicBound = imgBounds;
                            var v1 = new DrawingVisual();
                            using (var dc = v1.RenderOpen())
                            {
                                dc.DrawRoundedRectangle(null,
                                                        new Pen(
                                                            new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)),
                                                            2.5), imgBounds, cornerRSize,
                                                        cornerRSize);

                                dc.DrawRoundedRectangle(null,
                                                        new Pen(
                                                            new SolidColorBrush(Color.FromArgb(255, 0, 0, 255)),
                                                            1.5), imgBounds, cornerRSize, cornerRSize);
                            }
                            containerVisual1.Children.Add(v1);
                        }
                    }
                }
            }

            // Added before the overlays so holders and the ghost are drawn on top of the grid.
            containerVisual.Children.Add(containerVisual1);

            if (selectedImagePosition >= 0 && actual == false)
            {
                // A plain drag draws a 0.7-opacity ghost of the selected picture, offset by the
                // total movement since the press.
                if (dragging && !translating && !zooming)
                {
                    //draw the actual image here
                    var imgbound = new Rect(selectedPicBound.X + (currentLocation.X - initialLocation.X),
                                            selectedPicBound.Y + (currentLocation.Y - initialLocation.Y),
                                            selectedPicBound.Width, selectedPicBound.Height);
                    drawNSImage1(containerVisual, ((GridPosition) (picturePositions[selectedImagePosition])).picture,
                                 actual,
                                 false,
                                 imgbound,
                                 ((GridPosition) (picturePositions[selectedImagePosition])).panZoomValue,
                                 0.7);
                }
                else
                {
                    // Both holders show when idle; during a drag only the holder being dragged is
                    // drawn, following the mouse.
                    if (!dragging || translating)
                    {
                        // Point is a struct, so this copy can be offset without moving the stored
                        // holder position.
                        var translateHolderPosition = positionOfTranslateHolder;
                        if (dragging && translating)
                        {
                            translateHolderPosition.X += (currentLocation.X - initialLocation.X);
                            translateHolderPosition.Y += (currentLocation.Y - initialLocation.Y);
                        }
                        var v1 = new DrawingVisual();
                        using (var dc = v1.RenderOpen())
                        {
                            dc.DrawImage(translateHolderImage,
                                         new Rect(translateHolderPosition.X, translateHolderPosition.Y,
                                                  translateHolderImage.Width, translateHolderImage.Height));
                        }
                        containerVisual.Children.Add(v1);
                    }

                    if (!dragging || zooming)
                    {
                        var zoomHolderPosition = positionOfZoomHolder;
                        if (dragging && zooming)
                        {
                            zoomHolderPosition.X += (currentLocation.X - initialLocation.X);
                            zoomHolderPosition.Y += (currentLocation.Y - initialLocation.Y);
                        }
                        var v1 = new DrawingVisual();
                        using (var dc = v1.RenderOpen())
                        {
                            dc.DrawImage(zoomHolderImage, new Rect(zoomHolderPosition.X, zoomHolderPosition.Y,
                                                                   zoomHolderImage.Width, zoomHolderImage.Height));
                        }
                        containerVisual.Children.Add(v1);
                    }
                }
            }
        }

        /// <summary>
        /// Orientation 0 makes the canvas landscape and 1 portrait, swapping width/height together
        /// with the row/column counts; other values do nothing. picturePositions is not reordered,
        /// so cells rewrap row-major under the new column count.
        /// </summary>
        public override void setOrientation(int orientation)
        {
            removeAllSelections();
            if (orientation == 0)
            {
                if (height > width)
                {
                    var tmp = height;
                    height = width;
                    width = tmp;
                    tmp = rowCount;
                    rowCount = columnCount;
                    columnCount = tmp;
                }
            }
            else if (orientation == 1)
            {
                if (height < width)
                {
                    var tmp = height;
                    height = width;
                    width = tmp;
                    tmp = rowCount;
                    rowCount = columnCount;
                    columnCount = tmp;
                }
            }
        }

        /// <summary>
        /// Sets the row count and rebuilds all cells. If the new size would hold fewer cells than
        /// both the current positions and the images, columns grow until every image fits: 5 images
        /// in a 3x2 grid set to 2 rows gives 4 cells, so columns rise to 3 (6 cells).
        /// </summary>
        public void changeRowCount(int newRowCount)
        {
            removeAllSelections();
            // An unchanged count returns early, keeping the current arrangement and pan/zoom
            // values.
            if (rowCount == newRowCount)
            {
                return;
            }

            if ((newRowCount*columnCount < picturePositions.Count) &&
                (newRowCount*columnCount < images.Count))
            {
                var newCol = columnCount;
                while (newRowCount*newCol < images.Count)
                {
                    newCol++;
                }
                columnCount = newCol;
            }

            rowCount = newRowCount;

            //re-adjust the picturePositions
            emptyImagePositionsAndReadd();
        }

        /// <summary>
        /// Column counterpart of changeRowCount: rows grow when the new column count leaves too few
        /// cells for the images, then all cells are rebuilt.
        /// </summary>
        public void changeColumnCount(int newColumnCount)
        {
            removeAllSelections();
            if (columnCount == newColumnCount)
            {
                return;
            }

            if (((rowCount*newColumnCount < picturePositions.Count) && (newColumnCount*rowCount < images.Count)))
            {
                var newRowCount = rowCount;

                while (newRowCount*newColumnCount < images.Count)
                {
                    newRowCount++;
                }
                rowCount = newRowCount;
            }

            columnCount = newColumnCount;

            //re-adjust the picturePositions
            emptyImagePositionsAndReadd();
        }

        public void increaseRowCount()
        {
            var newRC = rowCount + 1;
            changeRowCount(newRC);
        }

        /// <summary>
        /// Requests below one row are ignored.
        /// </summary>
        public void decreaseRowCount()
        {
            var newRC = rowCount - 1;

            if (newRC > 0)
            {
                changeRowCount(newRC);
            }
        }

        public void increaseColumnCount()
        {
            var newCC = columnCount + 1;
            changeColumnCount(newCC);
        }

        /// <summary>
        /// Requests below one column are ignored.
        /// </summary>
        public void decreaseColumnCount()
        {
            var newCC = columnCount - 1;

            if (newCC > 0)
            {
                changeColumnCount(newCC);
            }
        }

        /// <summary>
        /// Randomly permutes the existing GridPosition objects by repeatedly taking a random
        /// remaining one, so each cell keeps its pan/zoom value but moves.
        /// </summary>
        public override void shuffle()
        {
            if (images.Count <= 0)
            {
                return;
            }

            // Cleared because cell indexes, including the selected one, change.
            removeAllSelections();

            var newPicturePositions = new ArrayList();
            foreach (var pos in picturePositions)
            {
                newPicturePositions.Add(pos);
            }
            picturePositions.Clear();
            while (newPicturePositions.Count > 0)
            {
                var num = (UtilityFunctions.nextRandom()%(newPicturePositions.Count));
                var gp = (GridPosition) (newPicturePositions[num]);
                picturePositions.Add(gp);
                newPicturePositions.RemoveAt(num);
            }
        }

        /// <summary>
        /// Maps the selected cell to its picture's index in images, removes that picture through
        /// removePictures, then clears the selection and shuffles the cells.
        /// </summary>
        public override void removeSelectedPicture()
        {
            if (selectedImagePosition >= 0)
            {
                var toRemoveIndex =
                    images.IndexOf(((GridPosition) (picturePositions[selectedImagePosition])).picture);
                var indexArray = new ArrayList();
                indexArray.Add(toRemoveIndex);
                removePictures(indexArray);
                removeAllPictureSelections();
                shuffle();
            }
        }

        public override void setSelectedPictureAsBackground()
        {
            if (selectedImagePosition >= 0)
            {
                var picPath = ((GridPosition) (picturePositions[selectedImagePosition])).picture;
                setBackgroundImageByPath(picPath);
            }
        }


        /// <summary>
        /// Resets the drag locations, then decides what the press grabs: a holder of the current
        /// selection is tested first, since holders sit outside the cells; otherwise the selection
        /// is cleared and the cell under the point, if any, becomes selected. Finally the selected
        /// cell's zoom level is remembered as the baseline for zooming.
        /// </summary>
        public override void mouseDownAtPictureLayer(OnScreenDrawingView onScreenDrawingView,
                                                     Point point, double w, double h)
        {
            initialLocation = point;
            previousLocation = point;
            currentLocation = point;

            translating = false;
            zooming = false;

            if (selectedImagePosition >= 0)
            {
                var rendBound = new Rect(positionOfTranslateHolder.X, positionOfTranslateHolder.Y,
                                         translateHolderImage.Width, translateHolderImage.Height);
                if (rendBound.Contains(initialLocation))
                {
                    translating = true;
                    zooming = false;
                    onScreenDrawingView.Cursor = Cursors.Hand;
                }
                else
                {
                    rendBound = new Rect(positionOfZoomHolder.X, positionOfZoomHolder.Y, zoomHolderImage.Width,
                                         zoomHolderImage.Height);
                    if (rendBound.Contains(initialLocation))
                    {
                        translating = false;
                        zooming = true;
                        onScreenDrawingView.Cursor = Cursors.Hand;
                    }
                }
            }

            if (translating == false && zooming == false)
            {
                // A press in a gap or outside the grid leaves nothing selected.
                removeAllPictureSelections();

                var dragImagePosition = ptLiesIn(point, w, h);

                if (dragImagePosition >= 0)
                {
                    removeAllTextSelections();

                    selectedImagePosition = dragImagePosition;
                    setInitialPositionOfHoldersAsPerSelectedPicture(w, h);
                    onScreenDrawingView.Cursor = Cursors.Hand;
                }
            }

            // initialL is the zoom baseline that dragging scales by distance ratios.
            if (selectedImagePosition >= 0)
            {
                var pos = (Position) (picturePositions[selectedImagePosition]);
                if (pos.panZoomValue != null)
                {
                    initialL = pos.panZoomValue.l;
                }
            }
        }

        /// <summary>
        /// A plain drag only records locations for the ghost; with a holder grabbed it edits the
        /// selected cell's PanZoomPos, recomputing cell size exactly as drawing does.
        /// </summary>
        public override void mouseDraggedAtPictureLayer(OnScreenDrawingView onScreenDrawingView,
                                                        Point point, double w, double h)
        {
            dragging = true;

            previousLocation = currentLocation;
            currentLocation = point;

            if (selectedImagePosition >= 0)
            {
                var cellWidth = w/columnCount;
                var cellHeight = h/rowCount;

                var gap = (cellWidth < cellHeight) ? (cellWidth*(spacing)) : (cellHeight*(spacing));
                cellWidth = ((w - (columnCount + 1)*gap)/columnCount);
                cellHeight = ((h - (rowCount + 1)*gap)/rowCount);

                if (translating || zooming)
                {
                    // Translation uses the movement since the previous event, so each call adds a
                    // small step.
                    var diffInX = currentLocation.X - previousLocation.X;
                    var diffInY = currentLocation.Y - previousLocation.Y;

                    var pzV = ((GridPosition) (picturePositions[selectedImagePosition])).panZoomValue;
                    var imgO = nsImages[((GridPosition) (picturePositions[selectedImagePosition])).picture];

                    // The first edit of a cell with no pan/zoom value starts from
                    // PanZoomPos.getInitial and takes its level as the baseline.
                    if (pzV == null)
                    {
                        pzV = (PanZoomPos.getInitial(imgO, cellWidth, cellHeight));
                        initialL = pzV.l;
                    }
                    // Whenever clamping changes the value before or after the edit, the baseline
                    // is reset to the clamped level so zooming continues from it.
                    if (pzV.fixToNotOverflow(imgO, cellWidth, cellHeight))
                    {
                        initialL = pzV.l;
                    }


                    if (translating)
                    {
                        pzV.translate(imgO, cellWidth, cellHeight, diffInX, diffInY);
                    }
                    else if (zooming)
                    {
                        var colNum1 = selectedImagePosition%columnCount;
                        var rowNum1 = (int) selectedImagePosition/columnCount;
                        var imgBounds1 = new Rect(colNum1*cellWidth + (colNum1 + 1)*gap,
                                                  rowNum1*cellHeight + (rowNum1 + 1)*gap, cellWidth,
                                                  cellHeight);

                        var imgCenter = new Point(imgBounds1.X + imgBounds1.Width/2,
                                                  imgBounds1.Y + imgBounds1.Height/2);

                        // Zoom is cumulative from the press point, measured from the cell centre,
                        // rather than incremental.
                        var distInit = UtilityFunctions.distanceBetweenPt1(imgCenter, initialLocation);
                        var distCurr = UtilityFunctions.distanceBetweenPt1(imgCenter, currentLocation);

                        // E.g. initialL 0.8, pressed 50 from the centre, now 100 away gives 0.4;
                        // moving nearer the centre raises the value, capped at 1.
                        var newL = initialL*((distInit)/(distCurr));
                        if (newL > 1)
                        {
                            newL = 1;
                        }

                        pzV.l = newL;
                    }

                    if (pzV.fixToNotOverflow(imgO, cellWidth, cellHeight))
                    {
                        initialL = pzV.l;
                    }

                    ((GridPosition) (picturePositions[selectedImagePosition])).panZoomValue = pzV;
                }
            }
        }

        /// <summary>
        /// Ends the gesture. After a plain drag, releasing over another cell swaps the two cells
        /// and moves the selection with the dragged picture; the holders are then repositioned for
        /// the selected cell.
        /// </summary>
        public override void mouseUpAtPictureLayer(OnScreenDrawingView onScreenDrawingView, Point point,
                                                   double w, double h)
        {
            dragging = false;
            previousLocation = currentLocation;
            currentLocation = point;

            if (selectedImagePosition >= 0)
            {
                onScreenDrawingView.Cursor = Cursors.Arrow;

                if (!translating && !zooming)
                {
                    var dragImagePosition = ptLiesIn(point, w, h);

                    // Releasing in a gap or outside the grid leaves the cells unchanged.
                    if (dragImagePosition >= 0)
                    {
                        if (selectedImagePosition != dragImagePosition)
                        {
                            //swap
                            var gpTmp = ((GridPosition) (picturePositions[selectedImagePosition]));
                            var gpTmp1 = ((GridPosition) (picturePositions[dragImagePosition]));
                            picturePositions[selectedImagePosition] = gpTmp1;
                            picturePositions[dragImagePosition] = gpTmp;
                            selectedImagePosition = dragImagePosition;
                        }
                    }
                }
                setInitialPositionOfHoldersAsPerSelectedPicture(w, h);
            }

            // Cleared last so the next press starts with neither holder grabbed.
            translating = false;
            zooming = false;
        }
    }
}
