/*
 * Lays pictures out as a mosaic of non-overlapping cells. Each cell is a MosaicPosition whose rect
 * is a fraction (0 to 1) of the collage's width and height. Cells are made by repeatedly splitting
 * the cell that is largest in pixels, or rebuilt by bestFit from image aspect ratios through
 * MosaicNode; shuffle and rearrangePicturesForGoodFit then pair pictures with cells by shape.
 * Drawing, hit testing and the mouse handlers all turn cell rects into pixel rects through
 * getDrawRectForPosition, with a border taken from the smallest cell side. The mouse handlers
 * share selectedImagePosition, the drag locations, initialL and the translating and zooming flags,
 * and expect the order down, drag, up.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;

namespace BrineRex.Classes.Model
{
    class MosaicCollage : Collage
    {
        /// <summary>
        /// Set on mouse down when the press lands on the selected cell's translate handle; while
        /// true, drags pan the picture inside its cell instead of moving it, and mouse up clears
        /// it.
        /// </summary>
        public bool translating;
        /// <summary>
        /// Same as translating, but for the zoom handle; mouse down sets both flags together, so at
        /// most one is true.
        /// </summary>
        public bool zooming;

        public MosaicCollage()
        {
            collageType = "mosaic";
            // Used by getBorderWidthForCollageWidth: the border is 0.7 times this times the
            // smallest cell side.
            spacing = 0.06;
            translating = false;
            zooming = false;
        }

        /// <summary>
        /// Picks the cell whose longer side in pixels is largest, so repeated splits keep cells of
        /// similar size. An empty collage gives -1, which callers take as the cue to use the whole
        /// unit rect.
        /// </summary>
        public virtual int findNextIndexToSplit()
        {
            if (picturePositions.Count <= 0)
            {
                return -1;
            }
            int indexToReturn = 0;
            double largestSize = ((MosaicPosition)(picturePositions[0])).getSizeOfBiggerDimensionWidth(this.width, this.height);
            for (int i = 1; i < picturePositions.Count; i++)
            {
                double size = ((MosaicPosition)(picturePositions[i])).getSizeOfBiggerDimensionWidth(this.width, this.height);
                // Strict comparison, so on a tie the lowest index is kept.
                if (size > largestSize)
                {
                    largestSize = size;
                    indexToReturn = i;
                }
            }
            return indexToReturn;
        }

        public Rect splitAndReturnPositionRect(int indexToSplit)
        {
            MosaicPosition position = (MosaicPosition)picturePositions[indexToSplit];
            // Split fraction: exactly half when splitSymmetric is true, otherwise 0.4 plus
            // nextRandom(20) hundredths, which gives uneven splits.
            double percent = splitSymmetric() ? 0.5 : 0.4 + UtilityFunctions.nextRandom(20) / 100.0;
            Rect prevRect = position.positionRect;
            // Compares the cell's sides in pixels, not in unit fractions, so the cut always
            // crosses the longer pixel side. Example: the full cell (0,0,1,1) on an 800 by 600
            // collage is wider, so with 0.5 it keeps (0,0,0.5,1) and returns (0.5,0,0.5,1).
            if ((position.positionRect.Width * width) < (position.positionRect.Height * height))
            {
                // The existing cell shrinks in place to the top part, and the bottom remainder is
                // returned for the new picture.
                position.positionRect = new Rect(prevRect.X, prevRect.Y, prevRect.Width, prevRect.Height * percent);
                return new Rect(prevRect.X, prevRect.Y + prevRect.Height * percent, prevRect.Width, (1 - percent) * prevRect.Height);
            }
            else
            {
                // A wide cell keeps its left part, and the right remainder goes to the caller.
                position.positionRect = new Rect(prevRect.X, prevRect.Y, prevRect.Width * percent, prevRect.Height);
                return new Rect(prevRect.X + prevRect.Width * percent, prevRect.Y, (1 - percent) * prevRect.Width, prevRect.Height);
            }
        }

        /// <summary>
        /// Returns the shortest pixel side over every cell (rect width times w or rect height times
        /// h), or 0 for an empty collage. Border and corner sizes scale from this value, so they
        /// follow the thinnest cell.
        /// </summary>
        public double getSmallestDimForCollageWidth(double w, double h)
        {
            if (picturePositions.Count <= 0)
            {
                return 0;
            }
            double smallestDim = w * ((MosaicPosition)(picturePositions[0])).positionRect.Width;
            // The loop starts at 0 so that the first cell's height is checked too; its width only
            // seeded the minimum.
            for (int i = 0; i < picturePositions.Count; i++)
            {
                MosaicPosition position = (MosaicPosition)picturePositions[i];
                if (w * position.positionRect.Width < smallestDim)
                {
                    smallestDim = w * position.positionRect.Width;
                }
                if (h * position.positionRect.Height < smallestDim)
                {
                    smallestDim = h * position.positionRect.Height;
                }
            }
            return smallestDim;
        }

        public double getBorderWidthForCollageWidth(double w, double h)
        {
            // Example: a smallest side of 200 with spacing 0.06 gives 200 * 0.7 * 0.06 = 8.4
            // pixels.
            return (getSmallestDimForCollageWidth(w, h) * 0.7 * spacing);
        }

        public double getRoundedCornerWidthForCollageWidth(double w, double h)
        {
            // The corner radius scales from the same smallest side, by cornerRadiusSize.
            return (getSmallestDimForCollageWidth(w, h) * cornerRadiusSize);
        }

        /// <summary>
        /// Converts a unit cell rect to pixels and insets it by borderWidth, doubling the inset on
        /// any side that touches the collage edge (within 0.001). The outer margin then equals the
        /// 2 * borderWidth gap that two neighbouring cells leave between them. Example: cell
        /// (0,0,0.5,1) on 800 by 600 with border 8.4 gets 16.8 on the left, top and bottom and 8.4
        /// on the right, giving Rect(16.8, 16.8, 374.8, 566.4).
        /// </summary>
        public Rect getDrawRectForPosition(MosaicPosition position, double borderWidth, double w, double h)
        {
            double leftOffset = (position.positionRect.X < 0.001) ? (2 * borderWidth) : borderWidth;
            double rightOffset = (position.positionRect.X + position.positionRect.Width > 0.999) ? (2 * borderWidth) : borderWidth;
            double topOffset = (position.positionRect.Y < 0.001) ? (2 * borderWidth) : borderWidth;
            double bottomOffset = (position.positionRect.Y + position.positionRect.Height > 0.999) ? (2 * borderWidth) : borderWidth;
            return new Rect(position.positionRect.X * w + leftOffset, position.positionRect.Y * h + topOffset, position.positionRect.Width * w - (leftOffset + rightOffset), position.positionRect.Height * h - (topOffset + bottomOffset));
        }

        /// <summary>
        /// Hit test against the inset draw rects, so a point in a border gap gives -1; otherwise
        /// the first cell containing the point wins.
        /// </summary>
        public int ptLiesIn(Point point, double w, double h)
        {
            double borderWidth = getBorderWidthForCollageWidth(w, h);
            for (int i = 0; i < picturePositions.Count; i++)
            {
                MosaicPosition position = (MosaicPosition)picturePositions[i];
                Rect drawRect = getDrawRectForPosition(position, borderWidth, w, h);
                if (drawRect.Contains(point))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Places the translate and zoom handle images 80 and 120 pixels right of the selected
        /// cell's centre, vertically centred on it. When the centre is within 160 pixels of the
        /// right edge, they are mirrored to the left. Does nothing without a selection.
        /// </summary>
        public void setInitialPositionOfHoldersAsPerSelectedPicture(double w, double h)
        {
            if (selectedImagePosition < 0)
            {
                return;
            }
            MosaicPosition position = (MosaicPosition)picturePositions[selectedImagePosition];
            Point centerOfPositionRect = new Point((position.positionRect.X + position.positionRect.Width / 2.0) * w, (position.positionRect.Y + position.positionRect.Height / 2.0) * h);
            if (centerOfPositionRect.X < w - 160)
            {
                positionOfTranslateHolder = new Point(centerOfPositionRect.X + 80, centerOfPositionRect.Y - translateHolderImage.Height / 2);
                positionOfZoomHolder = new Point(centerOfPositionRect.X + 120, centerOfPositionRect.Y - zoomHolderImage.Height / 2);
            }
            else
            {
                positionOfTranslateHolder = new Point(centerOfPositionRect.X - 80, centerOfPositionRect.Y - translateHolderImage.Height / 2);
                positionOfZoomHolder = new Point(centerOfPositionRect.X - 120, centerOfPositionRect.Y - zoomHolderImage.Height / 2);
            }
        }

        /// <summary>
        /// Reassigns pictures so that the widest picture lands in the widest cell. Cells and
        /// picture names are both sorted by width-to-height ratio, widest first, and then paired by
        /// index. Cell rects stay where they are and only their pictures change, so each cell's pan
        /// and zoom is reset to null.
        /// </summary>
        public void rearrangePicturesForGoodFit()
        {
            if (picturePositions.Count <= 0)
            {
                return;
            }
            MyMosaicPosWHComparer posComparer = new MyMosaicPosWHComparer();
            picturePositions.Sort(posComparer);
            ArrayList localImages = new ArrayList();
            foreach (MosaicPosition p in picturePositions)
            {
                localImages.Add(p.picture);
            }
            MyImageWHComparer comparer = new MyImageWHComparer();
            // The comparer reads aspect ratios from this dictionary, so it must be set before
            // sorting and must hold every picture name.
            comparer.nsImages = this.nsImages;
            localImages.Sort(comparer);
            for (int i = 0; i < picturePositions.Count; i++)
            {
                MosaicPosition p = (MosaicPosition)picturePositions[i];
                p.picture = (string)localImages[i];
                p.panZoomValue = null;
            }
        }

        /// <summary>
        /// When an override returns true, every split cuts the cell in half; here splits are random
        /// and uneven.
        /// </summary>
        public virtual bool splitSymmetric()
        {
            return false;
        }

        //serializing
        public override Dictionary<object, object> addMyPropertiesTo(Dictionary<object, object> dict)
        {
            base.addMyPropertiesTo(dict);
            return dict;
        }

        public override void setMyPropertiesFrom(Dictionary<object, object> dict)
        {
            base.setMyPropertiesFrom(dict);
        }

        /// <summary>
        /// Ensures that any position made through this factory is a MosaicPosition, as every cast
        /// in this class requires.
        /// </summary>
        public override Position getBrandNewPosition()
        {
            return new MosaicPosition();
        }

        public override void addPictures(ArrayList pictures, Dictionary<string, BitmapImage> addedNsImages)
        {
            removeAllSelections();
            if (pictures == null || pictures.Count == 0)
            {
                return;
            }
            // Only a collage that was empty before this call gets the best-fit layout; adding to a
            // non-empty one keeps its cells and just splits more of them.
            bool bestFit = false;
            if (picturePositions.Count <= 0)
            {
                bestFit = true;    //if adding to an empty collage, call BestFit after adding pictures
            }
            foreach (string pictureName in pictures)
            {
                // Each new picture splits the currently largest cell and takes the returned share;
                // the first picture into an empty collage takes the whole unit rect.
                int indexToSplit = findNextIndexToSplit();
                MosaicPosition position = null;
                if (indexToSplit < 0)
                {
                    Rect positionRect = new Rect(0.0, 0.0, 1.0, 1.0);
                    position = new MosaicPosition(pictureName, positionRect);
                }
                else
                {
                    Rect positionRect = splitAndReturnPositionRect(indexToSplit);
                    position = new MosaicPosition(pictureName, positionRect);
                }
                picturePositions.Add(position);
            }
            // Names are registered only after all cells exist. Each name must be a key of
            // addedNsImages and must not already be in nsImages, or the Dictionary lookup or Add
            // throws.
            foreach (string pictureName in pictures)
            {
                images.Add(pictureName);
                nsImages.Add(pictureName, addedNsImages[pictureName]);
            }
            // bestFit reads images and nsImages, so it must run after the loop above; it replaces
            // the split cells just built.
            if (bestFit)
            {
                this.bestFit();
            }
        }

        /// <summary>
        /// Indexes refer to the images list, not to cells. Cells are not removed: each cell showing
        /// a removed picture is given a kept picture instead, so a picture can appear in several
        /// cells until bestFit rebuilds the layout.
        /// </summary>
        public override void removePictures(ArrayList indexesArray)
        {
            removeAllSelections();
            if (indexesArray == null || indexesArray.Count == 0 || images == null || images.Count <= 0)
            {
                return;
            }
            // Sorting lets the two checks below test only the smallest and largest index; any
            // index at or past the end aborts the whole call.
            indexesArray.Sort();
            if ((int)(indexesArray[0]) >= images.Count)
            {
                return;
            }
            if ((int)(indexesArray[indexesArray.Count - 1]) >= images.Count)
            {
                return;
            }
            ArrayList imagesToRemove = new ArrayList();
            // Names are collected before anything changes, so every index resolves against the
            // original list.
            foreach (int i in indexesArray)
            {
                imagesToRemove.Add(images[i]);
            }
            ArrayList imagesToKeep = new ArrayList();
            foreach (string pathName in images)
            {
                if (!imagesToRemove.Contains(pathName))
                {
                    imagesToKeep.Add(pathName);
                }
            }
            // Removing every picture empties the layout.
            if (imagesToKeep.Count <= 0)
            {
                picturePositions.Clear();
            }
            else
            {
                // Replacements cycle through the kept pictures from a random start. Example: with
                // kept pictures a and b and a start of 1, two affected cells get b and then a.
                int nextIndex = UtilityFunctions.nextRandom(imagesToKeep.Count);
                for (int i = 0; i < picturePositions.Count; i++)
                {
                    MosaicPosition position = (MosaicPosition)picturePositions[i];
                    if (imagesToRemove.Contains(position.picture))
                    {
                        position.picture = (string)imagesToKeep[nextIndex % (imagesToKeep.Count)];
                        position.panZoomValue = null;
                        nextIndex++;
                    }
                }
            }
            // Names leave images and nsImages last, after every cell has been repointed.
            foreach (string pathName in imagesToRemove)
            {
                images.Remove(pathName);
                nsImages.Remove(pathName);
            }
        }

        /// <summary>
        /// Renders the cells into a new child visual that carries the optional drop shadow.
        /// On-screen overlays (the drag copy and the handles) go straight onto containerVisual
        /// afterwards, outside the shadowed child. When actual is true, the shadow uses quality
        /// rendering and the selection outline, drag copy and handles are all skipped.
        /// </summary>
        public override void drawYourPicturePatternOnCurrentContextInWidth(ContainerVisual containerVisual, double w, double h, bool actual)
        {
            if (picturePositions.Count <= 0)
            {
                return;
            }
            ContainerVisual thisContainerVisual = new ContainerVisual();
            if (drawShadow)
            {
                DropShadowEffect shadowEffect = new DropShadowEffect();
                // Blur and offset scale with w / 2400, so the shadow keeps its proportion at any
                // output width. The x and y offset become a direction in degrees and a depth equal
                // to the offset's length.
                shadowEffect.BlurRadius = shadowBlur * 30.0 * (w / 2400.0);
                shadowEffect.Opacity = 0.7;
                double shadowFormX = this.shadowX * (w / 2400.0) * 30.0;
                double shadowFormY = this.shadowY * (w / 2400.0) * 30.0;
                shadowEffect.Direction = Math.Atan2(shadowFormY, shadowFormX) * 180 / Math.PI;
                shadowEffect.ShadowDepth = Math.Sqrt(shadowFormX * shadowFormX + shadowFormY * shadowFormY);
                if (actual)
                {
                    shadowEffect.RenderingBias = RenderingBias.Quality;
                }
                else
                {
                    shadowEffect.RenderingBias = RenderingBias.Performance;
                }
                thisContainerVisual.Effect = shadowEffect;
            }
            double roundedCornerWidth = getRoundedCornerWidthForCollageWidth(w, h);
            double borderWidth = getBorderWidthForCollageWidth(w, h);
            double opacity = 1.0;
            // During an on-screen pan or zoom, the selected picture is drawn first through
            // drawFullImage1 at full opacity, and every other cell is then drawn at 0.2 opacity.
            if (selectedImagePosition >= 0)
            {
                if (translating || zooming)
                {
                    if (!actual)
                    {
                        MosaicPosition position = (MosaicPosition)picturePositions[selectedImagePosition];
                        Rect drawRect = getDrawRectForPosition(position, borderWidth, w, h);
                        drawFullImage1(thisContainerVisual, getNsImage(position.picture, actual), drawRect, position.panZoomValue, 1.0);
                        opacity = 0.2;
                    }
                }
            }
            Rect selectionRect = new Rect();
            for (int i = 0; i < picturePositions.Count; i++)
            {
                MosaicPosition position = (MosaicPosition)picturePositions[i];
                Rect drawRect = getDrawRectForPosition(position, borderWidth, w, h);
                // The selected cell is skipped during an on-screen pan or zoom because its picture
                // was already drawn above; the final render draws every cell.
                if ((!((selectedImagePosition == i) && (translating || zooming))) || actual)
                {
                    drawNSImage1(thisContainerVisual, position.picture, actual, false, drawRect, position.panZoomValue, opacity, roundedCornerWidth);
                }
                // Selection outline: a 2.5-wide white rounded rect under a 1.5-wide blue one. The
                // draw rect is kept as the starting point for the drag copy below.
                if ((!actual) && (selectedImagePosition == i))
                {
                    selectionRect = drawRect;
                    DrawingVisual visualPlate = new DrawingVisual();
                    using (DrawingContext dc = visualPlate.RenderOpen())
                    {
                        dc.DrawRoundedRectangle(null, new Pen(new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)), 2.5), drawRect, roundedCornerWidth, roundedCornerWidth);
                        dc.DrawRoundedRectangle(null, new Pen(new SolidColorBrush(Color.FromArgb(255, 0, 0, 255)), 1.5), drawRect, roundedCornerWidth, roundedCornerWidth);
                    }
                    thisContainerVisual.Children.Add(visualPlate);
                }
            }
            // The cell layer is added before the overlays, so the overlays sit above it.
            containerVisual.Children.Add(thisContainerVisual);
            if (selectedImagePosition >= 0 && !actual)
            {
                MosaicPosition position = (MosaicPosition)picturePositions[selectedImagePosition];
                // A plain drag shows a 0.7-opacity copy of the selected picture, moved by the
                // mouse offset since the press; mouseUpAtPictureLayer swaps pictures if the drag
                // ends on another cell.
                if (dragging && !translating && !zooming)
                {
                    Rect drawRect = new Rect(selectionRect.X + (currentLocation.X - initialLocation.X), selectionRect.Y + (currentLocation.Y - initialLocation.Y), selectionRect.Width, selectionRect.Height);
                    drawNSImage1(containerVisual, position.picture, actual, false, drawRect, position.panZoomValue, 0.7);
                }
                else
                {
                    // When idle, both handles show; during a handle drag, only the active handle
                    // shows, and it moves with the mouse.
                    if ((!dragging) || translating)
                    {
                        Point point = positionOfTranslateHolder;
                        if (dragging && translating)
                        {
                            point.X += (currentLocation.X - initialLocation.X);
                            point.Y += (currentLocation.Y - initialLocation.Y);
                        }
                        DrawingVisual imagePlate = new DrawingVisual();
                        using (DrawingContext dc = imagePlate.RenderOpen())
                        {
                            dc.DrawImage(translateHolderImage, new Rect(point.X, point.Y, translateHolderImage.Width, translateHolderImage.Height));
                        }
                        containerVisual.Children.Add(imagePlate);
                    }
                    if ((!dragging) || zooming)
                    {
                        Point point = positionOfZoomHolder;
                        if (dragging && zooming)
                        {
                            point.X += (currentLocation.X - initialLocation.X);
                            point.Y += (currentLocation.Y - initialLocation.Y);
                        }
                        DrawingVisual imagePlate = new DrawingVisual();
                        using (DrawingContext dc = imagePlate.RenderOpen())
                        {
                            dc.DrawImage(zoomHolderImage, new Rect(point.X, point.Y, zoomHolderImage.Width, zoomHolderImage.Height));
                        }
                        containerVisual.Children.Add(imagePlate);
                    }

                }
            }
        }

        /// <summary>
        /// Discards every cell, along with its pan and zoom, and asks MosaicNode for a layout built
        /// from each picture's width-to-height ratio and the collage size. The result fills
        /// picturePositions within the unit rect. An empty layout is left empty. Names in images
        /// must be unique, because Dictionary.Add throws on a repeat.
        /// </summary>
        public void bestFit()
        {
            removeAllSelections();
            if (picturePositions.Count <= 0)
            {
                return;
            }
            picturePositions.Clear();
            Dictionary<string, double> dict = new Dictionary<string, double>();
            foreach (string imageToAdd in this.images)
            {
                BitmapImage pastingImage = getNsImage(imageToAdd);
                dict.Add(imageToAdd, pastingImage.Width / pastingImage.Height);
            }
            MosaicNode node = MosaicNode.prepareFromNsImagesToBestFit(dict, width, height);
            node.addMosaicPositionsTo(picturePositions, new Rect(0, 0, 1, 1));
        }

        /// <summary>
        /// Rebuilds the cells by splitting in the random image order from getRandomArrayOfImages,
        /// with random split fractions unless splitSymmetric is true. rearrangePicturesForGoodFit
        /// then pairs pictures with cells by aspect ratio and clears every pan and zoom.
        /// </summary>
        public override void shuffle()
        {
            removeAllSelections();
            if (picturePositions.Count <= 0)
            {
                return;
            }
            picturePositions.Clear();
            string[] shuffledImages = getRandomArrayOfImages();
            foreach (string imageToAdd in shuffledImages)
            {
                int indexToSplit = findNextIndexToSplit();
                MosaicPosition position = null;
                if (indexToSplit < 0)
                {
                    Rect positionRect = new Rect(0.0, 0.0, 1.0, 1.0);
                    position = new MosaicPosition(imageToAdd, positionRect);
                }
                else
                {
                    Rect positionRect = splitAndReturnPositionRect(indexToSplit);
                    position = new MosaicPosition(imageToAdd, positionRect);
                }
                picturePositions.Add(position);
            }
            rearrangePicturesForGoodFit();
        }

        public override void removeSelectedPicture()
        {
            if (selectedImagePosition >= 0)
            {
                // Maps the selected cell to its picture's index in images, because removePictures
                // takes image indexes. bestFit afterwards replaces the cells that were repointed
                // to repeated pictures.
                int toBeRemovedIndex = this.images.IndexOf(((MosaicPosition)(this.picturePositions[this.selectedImagePosition])).picture);
                ArrayList removeIndexes = new ArrayList();
                removeIndexes.Add(toBeRemovedIndex);
                removePictures(removeIndexes);
                removeAllPictureSelections();
                bestFit();
            }
        }

        public override void setSelectedPictureAsBackground()
        {
            if (selectedImagePosition >= 0)
            {
                string pictureFromSelectedIndex = ((MosaicPosition)(this.picturePositions[this.selectedImagePosition])).picture;
                setBackgroundImageByPath(pictureFromSelectedIndex);
            }
        }

        /// <summary>
        /// Orientation 0 makes the collage landscape and 1 makes it portrait, swapping width and
        /// height only when needed. Because cells are fractions of the size, each swap is followed
        /// by bestFit to lay them out again. Other values only clear selections.
        /// </summary>
        public override void setOrientation(int orientation)
        {
            removeAllSelections();
            if (orientation == 0)
            {
                if (height > width)
                {
                    int temp = height;
                    height = width;
                    width = temp;
                    bestFit();
                }
                return;
            }
            else if (orientation == 1)
            {
                if (height < width)
                {
                    int temp = height;
                    height = width;
                    width = temp;
                    bestFit();
                }
                return;
            }
        }

        /// <summary>
        /// Starts a gesture. A press on the selected cell's translate handle, or else its zoom
        /// handle, enters pan or zoom mode. Otherwise the cell under the point becomes selected and
        /// its handles are placed. The selected cell's current l is saved as initialL, the baseline
        /// that zoom drags scale from.
        /// </summary>
        public override void mouseDownAtPictureLayer(OnScreenDrawingView onScreenDrawingView, Point point, double w, double h)
        {
            // All three locations start at the press point, so the first drag delta is measured
            // from it.
            initialLocation = point;
            previousLocation = point;
            currentLocation = point;
            translating = false;
            zooming = false;
            if (selectedImagePosition >= 0)
            {
                // The translate handle is tested first, so it wins where the two handle rects
                // overlap.
                Rect regionTapped = new Rect(positionOfTranslateHolder.X, positionOfTranslateHolder.Y, translateHolderImage.Width, translateHolderImage.Height);
                if (regionTapped.Contains(initialLocation))
                {
                    translating = true;
                    zooming = false;
                    onScreenDrawingView.Cursor = Cursors.Hand;
                }
                else
                {
                    regionTapped = new Rect(positionOfZoomHolder.X, positionOfZoomHolder.Y, zoomHolderImage.Width, zoomHolderImage.Height);
                    if (regionTapped.Contains(initialLocation))
                    {
                        translating = false;
                        zooming = true;
                        onScreenDrawingView.Cursor = Cursors.Hand;
                    }
                }
            }
            if (!(translating || zooming))
            {
                removeAllPictureSelections();
                int indexTapped = ptLiesIn(point, w, h);
                if (indexTapped >= 0)
                {
                    removeAllTextSelections();
                    selectedImagePosition = indexTapped;
                    setInitialPositionOfHoldersAsPerSelectedPicture(w, h);
                    onScreenDrawingView.Cursor = Cursors.Hand;
                }
            }
            if (selectedImagePosition >= 0)
            {
                Position position = (Position)picturePositions[selectedImagePosition];
                // A cell without pan and zoom leaves initialL alone; mouseDraggedAtPictureLayer
                // sets initialL when it creates that cell's window.
                if (position.panZoomValue != null)
                {
                    initialL = position.panZoomValue.l;
                }
            }
        }

        public override void mouseDraggedAtPictureLayer(OnScreenDrawingView onScreenDrawingView, Point point, double w, double h)
        {
            dragging = true;
            // previousLocation becomes the last event's point, so translate deltas are per event,
            // while zoom measures from initialLocation.
            previousLocation = currentLocation;
            currentLocation = point;
            if (selectedImagePosition >= 0)
            {
                double borderWidth = getBorderWidthForCollageWidth(w, h);
                MosaicPosition position = (MosaicPosition)picturePositions[selectedImagePosition];
                // Cell size in pixels less one border on each side, used as the visible area for
                // the pan and zoom maths.
                double pastedRectWidth = position.positionRect.Width * w - 2 * borderWidth;
                double pastedRectHeight = position.positionRect.Height * h - 2 * borderWidth;
                if (translating || zooming)
                {
                    double deltaX = currentLocation.X - previousLocation.X;
                    double deltaY = currentLocation.Y - previousLocation.Y;
                    PanZoomPos panZoomPos = position.panZoomValue;
                    BitmapImage imageToDraw = nsImages[position.picture];
                    // A cell that has never been panned or zoomed gets the centred window from
                    // PanZoomPos.getInitial.
                    if (panZoomPos == null)
                    {
                        panZoomPos = PanZoomPos.getInitial(imageToDraw, pastedRectWidth, pastedRectHeight);
                        initialL = panZoomPos.l;
                    }
                    // Clamping both before and after the change keeps the window inside the image.
                    // Whenever clamping shrinks l, initialL is reset so that the zoom ratio
                    // continues from the clamped value.
                    if (panZoomPos.fixToNotOverflow(imageToDraw, pastedRectWidth, pastedRectHeight))
                    {
                        initialL = panZoomPos.l;
                    }
                    if (translating)
                    {
                        panZoomPos.translate(imageToDraw, pastedRectWidth, pastedRectHeight, deltaX, deltaY);
                    }
                    else if (zooming)
                    {
                        // Zoom is the ratio of the press point's distance from the cell centre to
                        // the current point's distance: moving away shrinks l and enlarges the
                        // picture. Example: initialL 1.0, a press 50 pixels from the centre and
                        // the mouse now 100 away give l = 0.5. l is capped at 1.0, the full image
                        // width.
                        Rect drawRect = getDrawRectForPosition(position, borderWidth, w, h);
                        Point centerPoint = new Point(drawRect.X + drawRect.Width / 2.0, drawRect.Y + drawRect.Height / 2.0);
                        double initialDistance = UtilityFunctions.distanceBetweenPt1(centerPoint, initialLocation);
                        double finalDistance = UtilityFunctions.distanceBetweenPt1(centerPoint, currentLocation);
                        double finalL = initialL * (initialDistance / finalDistance);
                        if (finalL > 1.0)
                        {
                            finalL = 1.0;
                        }
                        panZoomPos.l = finalL;
                    }
                    if (panZoomPos.fixToNotOverflow(imageToDraw, pastedRectWidth, pastedRectHeight))
                    {
                        initialL = panZoomPos.l;
                    }
                    ((Position)(picturePositions[selectedImagePosition])).panZoomValue = panZoomPos;
                }
            }
        }

        public override void mouseUpAtPictureLayer(OnScreenDrawingView onScreenDrawingView, Point point, double w, double h)
        {
            dragging = false;
            previousLocation = currentLocation;
            currentLocation = point;
            if (selectedImagePosition >= 0)
            {
                onScreenDrawingView.Cursor = Cursors.Arrow;
                // Releasing a plain drag over a different cell swaps the two cells' pictures and
                // pan and zoom values. The selection moves with the dragged picture to the target
                // cell.
                if (!(translating || zooming))
                {
                    int indexTapped = ptLiesIn(point, w, h);
                    if (indexTapped >= 0 && selectedImagePosition != indexTapped)
                    {
                        MosaicPosition initialPosition = (MosaicPosition)picturePositions[selectedImagePosition];
                        MosaicPosition finalPosition = (MosaicPosition)picturePositions[indexTapped];
                        string picture = initialPosition.picture;
                        PanZoomPos panZoomValue = initialPosition.panZoomValue;
                        initialPosition.picture = finalPosition.picture;
                        initialPosition.panZoomValue = finalPosition.panZoomValue;
                        finalPosition.picture = picture;
                        finalPosition.panZoomValue = panZoomValue;
                        selectedImagePosition = indexTapped;
                    }
                }
                // Handles are placed again at the end, so they follow the selection after a swap.
                setInitialPositionOfHoldersAsPerSelectedPicture(w, h);
            }
            translating = false;
            zooming = false;
        }
    }

    /// <summary>
    /// Orders cells by the width-to-height ratio of their unit rects, widest first. Every unit
    /// ratio is the pixel ratio scaled by the same collage aspect, so this order matches the order
    /// by pixel shape.
    /// </summary>
    public class MyMosaicPosWHComparer : IComparer
    {
        int IComparer.Compare(object obj1, object obj2)
        {
            if (((MosaicPosition)obj1).getWidthToHeightRatio() > ((MosaicPosition)obj2).getWidthToHeightRatio())
            {
                return -1;
            }
            else if (((MosaicPosition)obj1).getWidthToHeightRatio() < ((MosaicPosition)obj2).getWidthToHeightRatio())
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Orders picture names by image width-to-height ratio, widest first. Each name is looked up in
    /// nsImages, which must be set and must contain every compared name.
    /// </summary>
    public class MyImageWHComparer : IComparer
    {
        public Dictionary<string, BitmapImage> nsImages;
        int IComparer.Compare(object obj1, object obj2)
        {
            double wToh1 = ((double)(nsImages[(string)obj1].Width)) / ((double)(nsImages[(string)obj1].Height));
            double wToh2 = ((double)(nsImages[(string)obj2].Width)) / ((double)(nsImages[(string)obj2].Height));
            if (wToh1 > wToh2)
            {
                return -1;
            }
            else if (wToh1 < wToh2)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
    }
}
