/*
 * Lays out pictures as a mosaic of four-sided tiles that fill the unit square. The first picture
 * takes the whole square, and each later one gets a piece cut from the tile whose longest side, in
 * pixels, is currently the greatest, so the canvas is subdivided again and again. Tiles are
 * PolygonPosition objects in picturePositions with normalized coordinates; pixel sizes come from
 * the collage width and height, or from the w and h given to drawing and mouse code. When the
 * layout is built from nothing, tiles and pictures are sorted by width-to-height ratio and paired
 * one to one. Drawing clips each picture to an inset, rounded tile, and the mouse handlers select
 * a tile, swap pictures between tiles, or pan and zoom the selected picture through two handle
 * images.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using System.Windows.Input;

namespace BrineRex.Classes.Model
{
    class PolygonCollage : Collage
    {
        /// <summary>
        /// Set by mouseDownAtPictureLayer when the press lands on the translate or zoom handle of
        /// the selected tile, and cleared on mouse up; these handlers never set both. While either
        /// is set, a drag pans or zooms the selected picture instead of moving it, and drawing
        /// switches to the faded preview.
        /// </summary>
        public Boolean translating, zooming;

        public PolygonCollage()
        {
            collageType = "zigmosaic";
            // spacing sets the gap between tiles: getBorderWidthForCollageWidth multiplies it by
            // 0.7 and by the shortest tile side.
            spacing = .06;
            translating = false;
            zooming = false;
        }
        /// <summary>
        /// override moi
        /// return -1, when no polygon 
        /// </summary>
        public virtual int findNextIndexToSplit()
        {
            // Picks the tile whose longest side, in pixels of the collage's width and height, is
            // the greatest. Ties keep the earlier index because only a strictly longer side
            // replaces the current pick. An empty collage returns -1, which callers take as the
            // signal to create the full unit square instead of splitting.
            if (picturePositions.Count <= 0)
            {
                return -1;
            }

            int pbi = 0;

            double maxS = ((PolygonPosition)picturePositions[0]).getSmallesAndBiggestSideWidth(width, height)["biggest"];
            for (int i = 1; i < picturePositions.Count; i ++)
            {
                double tmpI = ((PolygonPosition)picturePositions[i]).getSmallesAndBiggestSideWidth(width, height)["biggest"];
                if (tmpI > maxS)
                {
                    maxS = tmpI;
                    pbi = i;
                }
            }

            return pbi;
        }
        /// <summary>
        /// splits the indexToSplit-th polygonPosition, keeps one part there and returns the vertices of the other part
        /// </summary>
        public ArrayList splitAndReturnNewPosition(int indexToSplit)
        {
            // Assumes exactly four vertices in order. Both results are again four-vertex lists
            // with the same winding, so the next split can rely on that too.
            PolygonPosition posToSplit = (PolygonPosition)picturePositions[indexToSplit];
            // For non-negative random values the remainder is 0 to 16, so each ratio lies between
            // 0.42 and 0.58 and the pieces stay close to halves.
            double ratioX = .42 + ((UtilityFunctions.nextRandom() % 17)) / 100.0;
            double ratioY = .42 + ((UtilityFunctions.nextRandom() % 17)) / 100.0;

            // Side i runs from vertex i to vertex i+1, so an even index means the longest side is
            // v1-v2 or v3-v4, and that pair of opposite sides is cut; otherwise v2-v3 and v4-v1
            // are cut.
            int biggesti = (int)posToSplit.getSmallesAndBiggestSideWidth(width, height)["biggesti"];

            Point v1 = (Point)posToSplit.vertices[0];
            Point v2 = (Point)posToSplit.vertices[1];
            Point v3 = (Point)posToSplit.vertices[2];
            Point v4 = (Point)posToSplit.vertices[3];

            if (biggesti % 2 == 0)
            {
                // A cut point is ratio times the first vertex plus the rest times the second: with
                // v1=(0,0), v2=(1,0) and ratioX 0.42, s1 is (0.58,0).
                Point s1 = new Point(v1.X * ratioX + v2.X * (1 - ratioX), v1.Y * ratioX + v2.Y * (1 - ratioX));
                Point s2 = new Point(v3.X * ratioY + v4.X * (1 - ratioY), v3.Y * ratioY + v4.Y * (1 - ratioY));

                // The tile being split keeps its picture and pan/zoom value, but its vertices are
                // replaced by the part next to v1. The returned piece shares the cut edge s1-s2
                // with it.
                posToSplit.vertices = new ArrayList();
                posToSplit.vertices.Add(v1);
                posToSplit.vertices.Add(s1);
                posToSplit.vertices.Add(s2);
                posToSplit.vertices.Add(v4);

                return new ArrayList() { s1, v2, v3, s2 };
            }
            else
            {
                // Same cut on the other pair of sides: s1 lies on v2-v3 and s2 on v4-v1, and the
                // kept part is v1,v2,s1,s2.
                Point s1 = new Point(v2.X * ratioX + v3.X * (1 - ratioX), v2.Y * ratioX + v3.Y * (1 - ratioX));
                Point s2 = new Point(v4.X * ratioY + v1.X * (1 - ratioY), v4.Y * ratioY + v1.Y * (1 - ratioY));

                posToSplit.vertices = new ArrayList();
                posToSplit.vertices.Add(v1);
                posToSplit.vertices.Add(v2);
                posToSplit.vertices.Add(s1);
                posToSplit.vertices.Add(s2);

                return new ArrayList() { v3, v4, s2, s1 };
            }
        }

        public double getSmallestDimForCollageWidth(double w, double h)
        {
            // The shortest side of any tile at pixel size w×h, or 0 with no tiles. Border and
            // corner sizes scale from it, so they shrink as tiles get thinner.
            if (picturePositions.Count <= 0)
            {
                return 0;
            }

            double minD = ((PolygonPosition)picturePositions[0]).getSmallesAndBiggestSideWidth(w, h)["smallest"];
            foreach (PolygonPosition pos in picturePositions)
            {
                double tmpD = pos.getSmallesAndBiggestSideWidth(w, h)["smallest"];
                if (tmpD < minD)
                {
                    minD = tmpD;
                }
            }

            return minD;
        }

        public double getBorderWidthForCollageWidth(double w, double h)
        {
            // Example: a shortest side of 200 px with the default spacing 0.06 gives 200*0.7*0.06
            // = 8.4 px. Each tile is inset by this much on every side, so two neighbouring tiles
            // sit 16.8 px apart.
            return getSmallestDimForCollageWidth(w, h) * .7 * spacing;
        }

        public double getRoundedCornerWidthForCollageWidth(double w, double h)
        {
            // cornerRadiusSize is a fraction of the same shortest side, so the rounding keeps its
            // proportion when the collage is drawn at another size.
            return getSmallestDimForCollageWidth(w, h) * cornerRadiusSize;
        }

        public int ptLiesIn(Point point, double w, double h) // returns index
        {
            // Hit-tests against the same inset outline used for drawing, but with zero corner
            // radius. A point in the gap between tiles matches no tile and gives -1, and where
            // tiles overlap the first one in list order wins.
            double borderWidth = getBorderWidthForCollageWidth(w, h);
            for (int i = 0; i < picturePositions.Count; i++)
            {
                PolygonPosition pos = (PolygonPosition)picturePositions[i];
                Geometry geom = pos.getBezierPath(w, h, borderWidth, 0);
                if (geom.FillContains(point))
                {
                    return i;
                }
            }

            return -1;
        }

        public void setInitialPositionOfHoldersAsPerSelectedPicture(double w, double h)
        {
            if (selectedImagePosition < 0)
            {
                return;
            }
            PolygonPosition pos = (PolygonPosition)picturePositions[selectedImagePosition];
            Rect r = pos.positionRect();
            // The handles are placed relative to the centre of the tile's normalized bounding
            // rectangle, scaled to pixels.
            Point currPoint = new Point((r.X + r.Width / 2.0) * w, (r.Y + r.Height / 2.0) * h);

            // Handles go 80 and 120 px to the right of the centre unless it is within 160 px of
            // the right edge; then they go to the left. Example: with w=1000 and a centre at
            // x=900, 900 < 840 fails, so the translate handle starts at x=820 and the zoom handle
            // at x=780. Each is centred vertically on the tile centre using its own image height.
            if (currPoint.X < w - 160)
            {
                positionOfTranslateHolder = new Point(currPoint.X + 80, currPoint.Y - translateHolderImage.Height / 2.0);
                positionOfZoomHolder = new Point(currPoint.X + 120, currPoint.Y - zoomHolderImage.Height / 2.0);
            }
            else
            {
                positionOfTranslateHolder = new Point(currPoint.X - 80, currPoint.Y - translateHolderImage.Height / 2.0);
                positionOfZoomHolder = new Point(currPoint.X - 120, currPoint.Y - zoomHolderImage.Height / 2.0);
            }
        }

        public void rearrangePicturesForGoodFit()
        {
            if (picturePositions.Count <= 0)
            {
                return;
            }
            // sort the images and positions via their width to height ratios
            // then match them in one-to-one fashion

            MyPolygonPosWHComparer compPos = new MyPolygonPosWHComparer();
            // The comparer orders tiles from the highest to the lowest normalized width-to-height
            // ratio. Sorting reorders picturePositions itself, so stored tile indexes such as
            // selectedImagePosition no longer match; both callers in this class call
            // removeAllSelections first.
            picturePositions.Sort(compPos);

            // The image list is built from the tiles' own pictures, so the pairing only reorders
            // pictures already placed. The image comparer receives nsImages for its ordering.
            ArrayList sortedImages = new ArrayList();
            foreach (PolygonPosition pos in picturePositions)
            {
                sortedImages.Add(pos.picture);
            }
            MyImageWHComparer compImg = new MyImageWHComparer();
            compImg.nsImages = nsImages;
            sortedImages.Sort(compImg);

            // Pairing the i-th tile with the i-th image matches shapes to pictures by rank.
            // Pan/zoom is cleared because the old offsets belonged to a different picture or tile.
            for (int i = 0; i < picturePositions.Count; i++)
            {
                PolygonPosition pos = (PolygonPosition)picturePositions[i];
                pos.picture = (String)sortedImages[i];
                pos.panZoomValue = null;
            }

        }

        public override Dictionary<object, object> addMyPropertiesTo(Dictionary<object, object> dict)
        {
            // Adds no collage-level keys of its own; the base class writes and reads everything.
            base.addMyPropertiesTo(dict);
            return dict;
        }

        public override void setMyPropertiesFrom(Dictionary<object, object> dict)
        {
            base.setMyPropertiesFrom(dict);
        }

        public override Position getBrandNewPosition()
        {
            // Returns an empty PolygonPosition whose vertices stay null until set, for example by
            // setMyPropertiesFrom.
            return new PolygonPosition();
        }

        public override void addPictures(ArrayList pictures, Dictionary<string, BitmapImage> addedNsImages)
        {
            removeAllSelections();

            if (pictures == null || pictures.Count == 0)
            {
                return;
            }

            // Only a collage built from nothing is re-sorted. When pictures are added to existing
            // tiles, the current pairings stay and each new picture takes the piece split off the
            // current largest tile.
            bool startingAfresh = false;
            if (picturePositions.Count <= 0)
            {
                startingAfresh = true;
            }

            foreach (String pic in pictures)
            {
                // Splits happen one picture at a time, so each choice sees the tiles made by the
                // one before. Example: in an empty 1200x800 collage the first picture gets the
                // unit square, the second cuts it between points on its two 1200 px sides, and the
                // third splits whichever half now has the longest side.
                int indexTS = this.findNextIndexToSplit();
                PolygonPosition polygonPosition = null;
                if (indexTS < 0)
                {
                    ArrayList vertices = new ArrayList();
                    vertices.Add(new Point(0, 0));
                    vertices.Add(new Point(1, 0));
                    vertices.Add(new Point(1, 1));
                    vertices.Add(new Point(0, 1));
                    polygonPosition = new PolygonPosition(pic, vertices);
                }
                else
                {
                    ArrayList remaining = this.splitAndReturnNewPosition(indexTS);
                    polygonPosition = new PolygonPosition(pic, remaining);
                }

                picturePositions.Add(polygonPosition);
            }

            // Pictures are registered only after all tiles exist. addedNsImages must hold a bitmap
            // for every name, since the Dictionary indexer throws KeyNotFoundException otherwise.
            foreach (String pic in pictures)
            {
                images.Add(pic);
                nsImages[pic] = addedNsImages[pic];
            }

            if (startingAfresh)
            {
                this.rearrangePicturesForGoodFit();
            }
        }

        public override void removePictures(ArrayList indexesArray)
        {
            removeAllSelections();

            // indexesArray holds indexes into images, not into picturePositions.
            if (indexesArray == null || indexesArray.Count == 0 || images == null || images.Count <= 0)
            {
                return;
            }
            // After an ascending sort, checking the last entry bounds every entry from above.
            // Input that is out of range makes the whole call do nothing.
            indexesArray.Sort();
            if ((int)indexesArray[0] >= images.Count)
            {
                return;
            }
            if ((int)indexesArray[indexesArray.Count - 1] >= images.Count)
            {
                return;
            }

            // Names are collected before anything is removed, so the indexes still refer to the
            // original list.
            ArrayList imagesToRemove = new ArrayList();
            foreach (int i in indexesArray)
            {
                imagesToRemove.Add(images[i]);
            }

            ArrayList remainingImages = new ArrayList();
            foreach (String image in images)
            {
                if (!imagesToRemove.Contains(image))
                {
                    remainingImages.Add(image);
                }
            }

            // Tiles are never removed here. With nothing left, all tiles are cleared. Otherwise
            // each tile showing a removed picture is refilled from the remaining ones in turn,
            // starting at a random offset, so a picture may appear in more than one tile. Example:
            // remaining [A,B,C], start 2 and two tiles to refill gives C, then A.
            if (remainingImages.Count <= 0)
            {
                picturePositions.Clear();
            }
            else
            {
                int startRI = UtilityFunctions.nextRandom() % remainingImages.Count;
                for (int i = 0; i < picturePositions.Count; i++)
                {
                    PolygonPosition polygonPosition = (PolygonPosition)picturePositions[i];
                    if (imagesToRemove.Contains(polygonPosition.picture))
                    {
                        polygonPosition.picture = (String)remainingImages[startRI % remainingImages.Count];
                        // Pan/zoom is reset because it was fitted to the removed picture.
                        polygonPosition.panZoomValue = null;
                        startRI++;
                    }
                }
            }

            // Removing by name drops the first matching entry from images and the bitmap from
            // nsImages.
            foreach (String image in imagesToRemove)
            {
                images.Remove(image);
                nsImages.Remove(image);
            }
        }

        public override void drawYourPicturePatternOnCurrentContextInWidth(ContainerVisual containerVisual, double w, double h, bool actual)
        {
            if (picturePositions.Count <= 0)
            {
                return;
            }

            ContainerVisual pictureContainer = new ContainerVisual();
            // The shadow is set on the container that holds every tile, so it falls around each
            // tile's clipped shape. Its sizes scale with w/2400: at w=2400, shadowX=shadowY=1
            // gives a 30 px offset each way, a direction of 45 degrees and a depth of about 42.4
            // px.
            if (drawShadow == true)
            {
                DropShadowEffect pictureShadow = new DropShadowEffect();
                pictureShadow.BlurRadius = this.shadowBlur * 30 * (w / 2400);
                pictureShadow.Opacity = 0.7;
                double dx = this.shadowX * (w / 2400) * 30;
                double dy = this.shadowY * (w / 2400) * 30;
                pictureShadow.Direction = Math.Atan2(dy, dx) * 180 / Math.PI;
                pictureShadow.ShadowDepth = Math.Sqrt(dx * dx + dy * dy);
                // The slower Quality bias is used only for the render without selection outlines
                // or handles.
                if (actual == true)
                {
                    pictureShadow.RenderingBias = RenderingBias.Quality;
                }
                else
                {
                    pictureShadow.RenderingBias = RenderingBias.Performance;
                }
                pictureContainer.Effect = pictureShadow;
            }

            // Corner radius and border are computed once per draw from the current tile shapes and
            // shared by all tiles.
            double r = this.getRoundedCornerWidthForCollageWidth(w, h);
            double b = this.getBorderWidthForCollageWidth(w, h);

            // draw the full image, before drawing any other sub images
            double opAlpha = 1.0;
            // While the selected picture is panned or zoomed on screen, its whole image is drawn
            // first, unclipped, in the tile's draw rectangle. Every tile drawn after it uses
            // opacity 0.2, so the parts of the picture outside the tile show under the faded
            // collage.
            if (selectedImagePosition >= 0)
            {
                if ((translating == true) || (zooming == true))
                {
                    if (actual == false)
                    {
                        PolygonPosition pos = (PolygonPosition)picturePositions[selectedImagePosition];
                        Rect drawRect1 = pos.getDrawRectBorderWidth(b, w, h);
                        drawFullImage1(pictureContainer, this.getNsImage(pos.picture, actual, -1), drawRect1, pos.panZoomValue, 1);
                        opAlpha = 0.2;
                    }
                }
            }

            Rect poly1OB = new Rect();
            for (int i = 0; i < picturePositions.Count; i++)
            {
                PolygonPosition pos = (PolygonPosition)picturePositions[i];
                // Each picture is drawn into the bounding rectangle of its inset tile and clipped
                // to the rounded outline, so anything outside the tile shape is cut off.
                Geometry geom = pos.getBezierPath(w, h, b, r);

                DrawingVisual pictureOnly = new DrawingVisual();
                pictureOnly.Clip = geom;

                Rect drawRect = pos.getDrawRectBorderWidth(b, w, h);
                // During an on-screen pan or zoom the selected tile's clipped picture is skipped,
                // because the full image drawn earlier stands in for it. The actual render always
                // draws every tile.
                if (((selectedImagePosition != i) || ((translating != true) && (zooming != true))) || (actual == true))
                {
                    this.drawNSImage1(pictureOnly, pos.picture, actual, false, drawRect, pos.panZoomValue, opAlpha);
                }

                pictureContainer.Children.Add(pictureOnly);

                if ((actual == false) && (selectedImagePosition == i))
                {
                    poly1OB = drawRect; // for drawing the dragged picture

                    // draw the "selected" border
                    DrawingVisual selectedBorder = new DrawingVisual();
                    // The outline is a 2.5 px white stroke with a 1.5 px blue stroke on top,
                    // giving a blue line with a white edge.
                    using (DrawingContext dc = selectedBorder.RenderOpen())
                    {
                        dc.DrawGeometry(null, new Pen(new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)), 2.5), geom);
                        dc.DrawGeometry(null, new Pen(new SolidColorBrush(Color.FromArgb(255, 0, 0, 255)), 1.5), geom);
                    }
                    pictureContainer.Children.Add(selectedBorder);
                }

            }

            // The overlays below are added straight to containerVisual, outside pictureContainer,
            // so the drop shadow does not apply to them.
            containerVisual.Children.Add(pictureContainer);

            if ((selectedImagePosition >= 0) && (actual == false))
            {
                PolygonPosition pos = (PolygonPosition)picturePositions[selectedImagePosition];
                // A plain drag of a tile shows a copy of its picture at 0.7 opacity, moved by the
                // total offset since mouse down. mouseUpAtPictureLayer swaps pictures if the drag
                // ends over another tile.
                if (((dragging == true) && (translating != true)) && (zooming != true))
                {
                    Rect draggedRect = new Rect(poly1OB.X + (currentLocation.X - initialLocation.X), poly1OB.Y + (currentLocation.Y - initialLocation.Y), poly1OB.Width, poly1OB.Height);
                    drawNSImage1(containerVisual, pos.picture, actual, false, draggedRect, pos.panZoomValue, .7);
                }
                else if ((dragging == false) || (translating == true))
                {
                    // Otherwise the translate handle shows when idle, or while it is itself being
                    // dragged, moving with the pointer by the same total offset. The zoom handle
                    // below follows the same rule, so during a handle drag only that handle is
                    // visible.
                    Point holderDL = positionOfTranslateHolder;
                    if ((dragging == true) && (translating == true))
                    {
                        holderDL.X += (currentLocation.X - initialLocation.X);
                        holderDL.Y += (currentLocation.Y - initialLocation.Y);
                    }

                    DrawingVisual tivo = new DrawingVisual();
                    using (DrawingContext tidc = tivo.RenderOpen())
                    {
                        tidc.DrawImage(translateHolderImage, new Rect(holderDL.X, holderDL.Y, translateHolderImage.Width, translateHolderImage.Height));
                    }
                    containerVisual.Children.Add(tivo);
                }

                if ((dragging == false) || (zooming == true))
                {
                    Point holderDL = positionOfZoomHolder;
                    if ((dragging == true) && (zooming == true))
                    {
                        holderDL.X += (currentLocation.X - initialLocation.X);
                        holderDL.Y += (currentLocation.Y - initialLocation.Y);
                    }

                    DrawingVisual tivo = new DrawingVisual();
                    using (DrawingContext tidc = tivo.RenderOpen())
                    {
                        tidc.DrawImage(zoomHolderImage, new Rect(holderDL.X, holderDL.Y, zoomHolderImage.Width, zoomHolderImage.Height));
                    }
                    containerVisual.Children.Add(tivo);
                }
            }

        }

        /// <summary>
        /// override moi
        /// </summary>
        public override void shuffle()
        {
            // Throws away every tile and splits again from the unit square, with the pictures in
            // random order. Because the cut ratios are random too, the layout changes shape, and
            // pan/zoom settings are lost since all tiles are new. An empty collage stays empty.
            removeAllSelections();

            if (picturePositions.Count <= 0)
            {
                return;
            }
            // remove all the polygonPositions
            picturePositions.Clear();

            // One tile is built per returned name, so the tile count follows this list rather than
            // the old tile count.
            ArrayList shuffledImages = this.getRandomArrayOfImages();

            foreach (String shuffledImage in shuffledImages)
            {
                int indexTS = this.findNextIndexToSplit();
                PolygonPosition polygonPosition = null;
                if (indexTS < 0)
                {
                    ArrayList vertices = new ArrayList();
                    vertices.Add(new Point(0, 0));
                    vertices.Add(new Point(1, 0));
                    vertices.Add(new Point(1, 1));
                    vertices.Add(new Point(0, 1));
                    polygonPosition = new PolygonPosition(shuffledImage, vertices);
                }
                else
                {
                    ArrayList remaining = this.splitAndReturnNewPosition(indexTS);
                    polygonPosition = new PolygonPosition(shuffledImage, remaining);
                }
                picturePositions.Add(polygonPosition);
            }

            // Always re-sorted, since the split order alone does not take picture shapes into
            // account.
            this.rearrangePicturesForGoodFit();
        }

        public override void removeSelectedPicture()
        {
            if (selectedImagePosition >= 0)
            {
                // The picture's index in images is read before removePictures, which starts by
                // clearing selections. removePictures only refills tiles, so shuffle then rebuilds
                // the whole layout.
                int removeImageIndex = images.IndexOf(((PolygonPosition)picturePositions[selectedImagePosition]).picture);
                ArrayList removeArray = new ArrayList();
                removeArray.Add(removeImageIndex);
                removePictures(removeArray);
                removeAllPictureSelections();
                shuffle();
            }
        }

        public override void setSelectedPictureAsBackground()
        {
            if (selectedImagePosition >= 0)
            {
                String image = ((PolygonPosition)picturePositions[selectedImagePosition]).picture;
                // The tile keeps its picture; the name is only passed on as the background path.
                setBackgroundImageByPath(image);
            }
        }

        /// <summary>
        /// 0 means landscape and 1 portrait; other values do nothing. Width and height swap only
        /// when the current shape is the other way round. The layout is then rebuilt because the
        /// cuts were chosen from pixel side lengths. A square collage never changes.
        /// </summary>
        public override void setOrientation(int orientation)
        {
            removeAllSelections();
            if (orientation == 0)
            {//landscape
                if (height > width)
                {
                    int temp = height;
                    height = width;
                    width = temp;
                    shuffle();
                }
            }
            else if (orientation == 1)
            {//portrait
                if (height < width)
                {
                    int temp = height;
                    height = width;
                    width = temp;
                    shuffle();
                }
            }
        }

        public override void mouseDownAtPictureLayer(OnScreenDrawingView onScreenDrawingView, Point point, double w, double h)
        {
            // All three locations start at the press point, so drag deltas and the offset of the
            // dragged copy begin at zero.
            initialLocation = point;
            previousLocation = point;
            currentLocation = point;
            translating = false;
            zooming = false;

            if (selectedImagePosition >= 0)
            {
                // Handle hits count only while a tile is already selected, using the positions set
                // by the last selection or mouse up. The translate handle is tested first, so it
                // wins where the two handle rectangles overlap.
                Rect rTHolder = new Rect(positionOfTranslateHolder.X, positionOfTranslateHolder.Y, translateHolderImage.Width, translateHolderImage.Height);
                if (rTHolder.Contains(initialLocation) == true)
                {
                    translating = true;
                    zooming = false;
                    onScreenDrawingView.Cursor = System.Windows.Input.Cursors.Hand;
                }
                else
                {
                    rTHolder = new Rect(positionOfZoomHolder.X, positionOfZoomHolder.Y, zoomHolderImage.Width, zoomHolderImage.Height);
                    if (rTHolder.Contains(initialLocation) == true)
                    {
                        translating = false;
                        zooming = true;
                        onScreenDrawingView.Cursor = System.Windows.Input.Cursors.Hand;
                    }
                }
            }

            // A press away from both handles drops the current picture selection, then selects the
            // tile under the point, if any, and places its handles.
            if (translating == false && zooming == false)
            {
                removeAllPictureSelections();
                // else check if any image layer selections
                int indexOfPtLiesIn = ptLiesIn(point, w, h);
                if (indexOfPtLiesIn >= 0)
                {
                    removeAllTextSelections();
                    selectedImagePosition = indexOfPtLiesIn;
                    setInitialPositionOfHoldersAsPerSelectedPicture(w, h);
                    onScreenDrawingView.Cursor = System.Windows.Input.Cursors.Hand;
                }
            }

            if (selectedImagePosition >= 0)
            {
                // initialL keeps the zoom level at press time as the baseline for zooming. If the
                // tile has no pan/zoom yet, the drag handler sets initialL when it creates one.
                Position zeropos = (Position)picturePositions[selectedImagePosition];
                if (zeropos.panZoomValue != null)
                {
                    initialL = zeropos.panZoomValue.l;
                }
            }
        }

        public override void mouseDraggedAtPictureLayer(OnScreenDrawingView onScreenDrawingView, Point point, double w, double h)
        {
            dragging = true;
            previousLocation = currentLocation;
            currentLocation = point;

            if (selectedImagePosition >= 0)
            {
                double borderWidth = getBorderWidthForCollageWidth(w, h);
                PolygonPosition pos = (PolygonPosition)this.picturePositions[selectedImagePosition];
                // The box is the tile's pixel bounding rectangle minus the border on both sides;
                // it is the area handed to the pan/zoom calls.
                double boxW = pos.positionRect().Width * w - 2 * borderWidth;
                double boxH = pos.positionRect().Height * h - 2 * borderWidth;

                if ((translating == true) || (zooming == true))
                {

                    // Translation uses the step since the previous event, while zoom below uses
                    // totals since mouse down.
                    double dDX = currentLocation.X - previousLocation.X;
                    double dDY = currentLocation.Y - previousLocation.Y;

                    PanZoomPos panZoomValue = pos.panZoomValue;
                    BitmapImage img = this.nsImages[pos.picture];

                    // A tile without pan/zoom gets an initial one for this image and box, and
                    // initialL is taken from it.
                    if (panZoomValue == null)
                    {
                        panZoomValue = PanZoomPos.getInitial((BitmapImage)img, boxW, boxH);
                        initialL = panZoomValue.l;
                    }

                    // fixToNotOverflow runs before and after the change. When it reports a
                    // correction, initialL is reset to the corrected l, so later zoom steps start
                    // from it.
                    if (panZoomValue.fixToNotOverflow((BitmapImage)img, boxW, boxH) == true)
                    {// if the border needed to be fixed magically, then get the new initialL value
                        initialL = panZoomValue.l;
                    }

                    if (translating == true)
                    {
                        panZoomValue.translate((BitmapImage)img, boxW, boxH, dDX, dDY);
                    }
                    else if (zooming == true)
                    {
                        // Zoom compares the pointer's distance from the centre of the tile's draw
                        // rectangle at press time and now: l = initialL × di/df, capped at 1.
                        // Example: with initialL 0.8, a press 100 px from the centre and the
                        // pointer now 200 px away give 0.4; moving back to 100 px restores 0.8.
                        Rect r = pos.getDrawRectBorderWidth(borderWidth, w, h);
                        Point cPt = new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
                        double di = UtilityFunctions.distanceBetweenPt1(cPt, initialLocation);
                        double df = UtilityFunctions.distanceBetweenPt1(cPt, currentLocation);

                        double zoomF = initialL * (di / df);
                        if (zoomF > 1.0)
                        {
                            zoomF = 1;
                        }
                        panZoomValue.l = zoomF;
                    }

                    // The value is written back to the tile below, because a newly created
                    // PanZoomPos is not yet attached to it.
                    if (panZoomValue.fixToNotOverflow((BitmapImage)img, boxW, boxH) == true)
                    {// if the border needed to be fixed magically, then get the new initialL value
                        initialL = panZoomValue.l;
                    }

                    ((Position)this.picturePositions[selectedImagePosition]).panZoomValue = panZoomValue;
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
                onScreenDrawingView.Cursor = System.Windows.Input.Cursors.Arrow;
                // Only a plain drag swaps. The picture and its pan/zoom move together between the
                // two tiles, and the selection follows the picture to the target tile. Releasing
                // in a gap or on the same tile changes nothing.
                if ((translating == false) && (zooming == false))
                {// then swap the images of position
                    int indexOfPtLiesIn = ptLiesIn(point, w, h);
                    if (indexOfPtLiesIn >= 0)
                    {
                        if (selectedImagePosition != indexOfPtLiesIn)
                        {
                            // 'swap' the images of position
                            PolygonPosition pos1 = (PolygonPosition)this.picturePositions[selectedImagePosition];
                            PolygonPosition pos2 = (PolygonPosition)this.picturePositions[indexOfPtLiesIn];
                            String tmpString = pos1.picture;
                            PanZoomPos tmpPanZoomValue = pos1.panZoomValue;
                            pos1.picture = pos2.picture;
                            pos1.panZoomValue = pos2.panZoomValue;
                            pos2.picture = tmpString;
                            pos2.panZoomValue = tmpPanZoomValue;
                            this.selectedImagePosition = indexOfPtLiesIn;
                        }
                    }
                }
                // After a handle drag, the handles return beside the tile centre instead of
                // staying where the pointer was released.
                this.setInitialPositionOfHoldersAsPerSelectedPicture(w, h);
            }
            // Clearing both flags ends any pan or zoom, so the next draw goes back to the
            // full-opacity view.
            translating = false;
            zooming = false;
        }
    }

    public class MyPolygonPosWHComparer : IComparer
    {
        /// <summary>
        /// Orders PolygonPositions by descending width-to-height ratio. Equal ratios compare as 0,
        /// and since ArrayList.Sort is not stable, their order afterwards is not fixed.
        /// </summary>
        int IComparer.Compare(Object obj1, Object obj2)
        {
            if (((PolygonPosition)obj1).getWidthToHeightRatio() > ((PolygonPosition)obj2).getWidthToHeightRatio())
            {
                return -1;
            }
            if (((PolygonPosition)obj1).getWidthToHeightRatio() < ((PolygonPosition)obj2).getWidthToHeightRatio())
            {
                return 1;
            }
            return 0;
        }
    }
}
