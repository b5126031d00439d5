/*
 * Lays out a collage as a loose pile of framed photos. Each photo is placed by a PilePosition that
 * holds a fractional centre, a rotation in radians and a scale that is a fraction of the canvas
 * width. The order of picturePositions is the stacking order: drawing walks it first to last, hit
 * testing walks it last to first, and the move-up/down methods reorder it. Adding, removing,
 * shuffling and the mosaic and grid layouts rewrite those positions. The mouse handlers share
 * initialLocation, previousLocation, currentLocation, dragging and scalingRotating with the
 * drawing code to move, scale or rotate the selected picture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using BrineRex.Classes.Controller;

namespace BrineRex.Classes.Model
{
    class PileCollage : Collage
    {
        /// <summary>
        /// A random tilt in radians for the grid layout: nextRandom(15) hundredths of a radian,
        /// given a random sign by randomSign.
        /// </summary>
        public double anotherRandomRotation()
        {
            return UtilityFunctions.nextRandom(15) / 100.0 * UtilityFunctions.randomSign();
        }

        /// <summary>
        /// Fill colour of the frame drawn behind each picture; saved under "pibc".
        /// </summary>
        public Color borderColor;
        
        // STAMP //
        public bool instantCameraBorder;
        /// <summary>
        /// With stampBorder, each frame is clipped to the notched outline from getStampBezierPath.
        /// With instantCameraBorder, the frame is lengthened downward both in drawing and in
        /// ptLiesIn.
        /// </summary>
        public bool stampBorder;
        /// <summary>
        /// Persisted form of the two flags: 0 none, 1 instant camera, 2 stamp, 3 both.
        /// setMyPropertiesFrom maps it to the flags, and changeStampBorder and
        /// changeInstantCameraBorder map the flags back.
        /// </summary>
        public int borderStyle;

        /// <summary>
        /// Starts with a white border and no border style. spacing is 0.02, which
        /// getBorderWidthForWidth multiplies by each picture's diagonal to size the frame.
        /// </summary>
        public PileCollage()
        {
            collageType = "pile";
            spacing = 0.02;

            borderColor = Color.FromArgb(255, 255, 255, 255);

            borderStyle = 0;
            instantCameraBorder = false;
            stampBorder = false;

            scalingRotating = false;
        }

        /// <summary>
        /// Frame thickness for a w×h picture: spacing times the diagonal, capped at 0.45 of the
        /// shorter side. Example: spacing 0.02 and 300×400 give 0.02×500 = 10, well under the cap
        /// of 135.
        /// </summary>
        public double getBorderWidthForWidth(double w, double h)
        {
            double div = spacing * Math.Sqrt(w * w + h * h);
            double mul = ((w < h) ? w : h);

            if (div > 0.45 * mul)
            {
                div = 0.45 * mul;
            }

            return div;
        }

        /// <summary>
        /// Builds a postage-stamp outline around rect, walking top, right, bottom and left sides
        /// from the top-left corner, with straight runs broken by semicircular notches. The pitch d
        /// is the diagonal over 24. Each step draws smallend of straight line and then a
        /// half-circle arc whose chord is 2×radius; since 0.2d + 0.8d = d, the steps tile exactly.
        /// Example: 240×320 gives diagonal 400, d ≈ 16.67, radius ≈ 6.67, smallend ≈ 3.33, space ≈
        /// 1.67.
        /// </summary>
        public Geometry getStampBezierPath(Rect rect)
        {
            double d = Math.Sqrt(rect.Width * rect.Width + rect.Height * rect.Height)/24;

            double radius = d * 0.8 * 0.5;
            double smallend = d * 0.2;
            // space is the short straight lead-in after each corner before the first notch's
            // straight part.
            double space = d * 0.3 - smallend;

            PathFigure pathFigure = new PathFigure();

            PathSegmentCollection segments = new PathSegmentCollection();

            pathFigure.StartPoint = new Point(rect.X, rect.Y);

            double i = 0;

            segments.Add(new LineSegment { Point = new Point(i + rect.X + space, rect.Y) });
            i = space;

            // Notches are added while a whole pitch still fits on this side; the leftover length
            // becomes a straight run to the corner.
            while (i + d <= rect.Width)
            {
                segments.Add(new LineSegment { Point = new Point(i + rect.X + smallend, rect.Y) });
                segments.Add(new ArcSegment(new Point(i + rect.X + smallend + 2 * radius, rect.Y), new Size(radius, radius), 0, false, SweepDirection.Counterclockwise, true) { IsSmoothJoin = true });
                i += d;
            }

            segments.Add(new LineSegment { Point = new Point(rect.X + rect.Width, rect.Y) });
            i = 0;
            // Each side restarts its counter, so the notch pattern begins the same distance past
            // every corner.
            segments.Add(new LineSegment { Point = new Point(rect.X + rect.Width, rect.Y + i + space) });
            i = space;

            while (i + d <= rect.Height)
            {
                segments.Add(new LineSegment { Point = new Point(rect.X + rect.Width, rect.Y + i + smallend) });
                segments.Add(new ArcSegment(new Point(rect.X + rect.Width, i + rect.Y + smallend + 2 * radius), new Size(radius, radius), 0, false, SweepDirection.Counterclockwise, true) { IsSmoothJoin = true });
                i += d;
            }

            segments.Add(new LineSegment { Point = new Point(rect.X + rect.Width, rect.Y + rect.Height) });
            i = 0;
            segments.Add(new LineSegment { Point = new Point(rect.X + rect.Width - i - space, rect.Y + rect.Height) });
            i = space;

            while (i + d <= rect.Width)
            {
                segments.Add(new LineSegment { Point = new Point(rect.X + rect.Width - i - smallend, rect.Y + rect.Height) });
                segments.Add(new ArcSegment(new Point(rect.X + rect.Width - i - smallend - 2 * radius, rect.Y + rect.Height), new Size(radius, radius), 0, false, SweepDirection.Counterclockwise, true) { IsSmoothJoin = true });
                i += d;
            }

            segments.Add(new LineSegment { Point = new Point(rect.X, rect.Y + rect.Height) });
            i = 0;
            segments.Add(new LineSegment { Point = new Point(rect.X, rect.Y + rect.Height - i - space) });
            i = space;

            while (i + d <= rect.Height)
            {
                segments.Add(new LineSegment { Point = new Point(rect.X, rect.Y + rect.Height - i - smallend) });
                segments.Add(new ArcSegment(new Point(rect.X, rect.Y + rect.Height - i - smallend - 2 * radius), new Size(radius, radius), 0, false, SweepDirection.Counterclockwise, true) { IsSmoothJoin = true });
                i += d;
            }

            // The last line returns to the start corner, completing the outline used both for
            // clipping and for the selection stroke.
            segments.Add(new LineSegment { Point = new Point(rect.X, rect.Y) });

            pathFigure.Segments = segments;

            PathFigureCollection pathFigureCollection = new PathFigureCollection();
            pathFigureCollection.Add(pathFigure);

            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures = pathFigureCollection;

            return pathGeometry;
        }

        /// <summary>
        /// Returns the smallest x whose square exceeds totalPics, one more than the integer square
        /// root. For example, 4 or 8 pictures give 3, 9 gives 4, and 0 gives 1. Callers use it to
        /// size pictures and grids for the pile.
        /// </summary>
        public int getLeastSquare(int totalPics)
        {
            int x;
            for (x = 1; x * x <= totalPics; x++) { };
            return x;
        }

        /// <summary>
        /// Hit test: returns the index in picturePositions of the topmost picture whose frame
        /// contains point, or -1. It scans from the end because later entries are drawn on top.
        /// </summary>
        public int ptLiesIn(Point point, double w, double h)
        {
            for (int i = picturePositions.Count - 1; i >= 0; i--)
            {
                PilePosition pilePosition = (PilePosition)picturePositions[i];
                // The rotate-then-translate group matches the transforms the drawing pushes. Its
                // inverse carries the canvas point into the picture's own unrotated frame centred
                // at the origin, where the frame is an axis-aligned rectangle.
                Point pt = (new TransformGroup
                {
                    Children = new TransformCollection
                    {
                      new RotateTransform (pilePosition.rotation * 180 / Math.PI),
                      new TranslateTransform (w * pilePosition.center.X, h * pilePosition.center.Y) 
                    }
                }).Inverse.Transform(point);

                // Height follows the image aspect ratio from the width, which is scale times the
                // canvas width.
                BitmapImage nsImage = (BitmapImage)nsImages[pilePosition.picture];
                double finalWidth = w * pilePosition.scale;
                double finalHeight = finalWidth * (nsImage.Height / nsImage.Width);

                Rect rect = new Rect(-finalWidth / 2.0, -finalHeight / 2.0, finalWidth, finalHeight);

                double additionalSpacing = getBorderWidthForWidth(finalWidth, finalHeight);
                Rect borderRect = new Rect(rect.X - additionalSpacing, rect.Y - additionalSpacing, rect.Width + 2 * additionalSpacing, rect.Height + 2 * additionalSpacing);

                // The instant camera border grows the frame only at the bottom, since Y stays put
                // while Height gains 22% of the frame diagonal; for example, a 320×240 frame gains
                // 88.
                if (instantCameraBorder)
                {
                    double add = Math.Sqrt(borderRect.Height * borderRect.Height + borderRect.Width * borderRect.Width) * 0.22;
                    borderRect.Height += add;
                }

                if (borderRect.Contains(pt))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// True while a press that began on the scale/rotate holder is in progress. It is set on
        /// mouse down and cleared on mouse up. Drawing reads it to fade the picture above the
        /// selection and to keep the holder visible.
        /// </summary>
        public bool scalingRotating;

        /// <summary>
        /// Places the scale/rotate holder 80 px right of the selected picture's centre, or 80 px
        /// left when the centre is within 120 px of the right edge, vertically centred on the
        /// centre. w and h are the canvas size in pixels, because centres are stored as fractions.
        /// </summary>
        public void setInitialPositionOfHoldersAsPerSelectedPicture(double w, double h)
        {
            if (selectedImagePosition >= 0)
            {
                PilePosition pilePosition = (PilePosition)picturePositions[selectedImagePosition];
                Point rectCenter = new Point(pilePosition.center.X * w, pilePosition.center.Y * h);

                if (rectCenter.X < w - 120)
                {
                    positionOfScaleRotateHolder = new Point(rectCenter.X + 80, rectCenter.Y - scaleRotateHolderImage.Height / 2);
                }
                else
                {
                    positionOfScaleRotateHolder = new Point(rectCenter.X - 80, rectCenter.Y - scaleRotateHolderImage.Height / 2);
                }
            }          
        }

        /// <summary>
        /// Random fractional coordinate: nextRandom(80) hundredths plus 0.1, which keeps centres
        /// off the very edges.
        /// </summary>
        public double getRandomCenterDim()
        {
            return UtilityFunctions.nextRandom(80) / 100.0 + 0.1;
        }

        /// <summary>
        /// Adds border colour and style to the base properties. Dictionary.Add throws if either key
        /// is already present.
        /// </summary>
        public override Dictionary<object, object> addMyPropertiesTo(Dictionary<object, object> dict)
        {
            base.addMyPropertiesTo(dict);

            dict.Add("pibc", UtilityFunctions.getJsonDictionaryForColor(borderColor));
            dict.Add("bs", borderStyle);

            return dict;
        }

        /// <summary>
        /// Restores border colour and style when present. The colour arrives as a Json.NET JObject,
        /// and the style as a boxed long, hence the unboxing to long before narrowing to int.
        /// </summary>
        public override void setMyPropertiesFrom(Dictionary<object, object> dict)
        {
            base.setMyPropertiesFrom(dict);

            if (dict.ContainsKey("pibc"))
            {
                borderColor = UtilityFunctions.getColorFromJsonDictionary(((JObject)dict["pibc"]).ToObject<Dictionary<object, object>>());
            }
            if (dict.ContainsKey("bs"))
            {
                borderStyle = (int)(long)(dict["bs"]);
            }

            // Rebuilds the two flags from borderStyle; a value outside 0–3 leaves them as they
            // were.
            if (borderStyle == 0)
            {
                instantCameraBorder = false;
                stampBorder = false;
            }
            else if (borderStyle == 1)
            {
                instantCameraBorder = true;
                stampBorder = false;
            }
            else if (borderStyle == 2)
            {
                instantCameraBorder = false;
                stampBorder = true;
            }
            else if (borderStyle == 3)
            {
                instantCameraBorder = true;
                stampBorder = true;
            }
        }

        /// <summary>
        /// Returns an empty PilePosition (widthToHeight -1, no shape) typed as the base Position.
        /// </summary>
        public override Position getBrandNewPosition()
        {
            return (Position)(new PilePosition());
        }

        /// <summary>
        /// Width-to-height ratio used to fit a picture into a cell. A non-negative stored
        /// widthToHeight wins, an empty position counts as square, and otherwise the ratio comes
        /// from the loaded image. Positions with a shape defer to widthUponHeightForShape.
        /// </summary>
        public double widthUponHeightForPosition(PilePosition pos)
        {
            if (pos.shape == TCShape.TCShapeNoShape)
            {
                if (pos.widthToHeight >= 0)
                {
                    return pos.widthToHeight;
                }
                else
                {
                    if (pos.isEmpty())
                    {
                        return 1;
                    }

                    BitmapImage img = getNsImage(pos.picture, false, -1);
                    return img.Width / img.Height;
                }
            }
            else
            {
                return widthUponHeightForShape(pos.shape);
            }
        }

        public double widthUponHeightForShape(TCShape shp)
        {
            return 0;
        }

        /// <summary>
        /// Random placement for one picture. The tilt is nextRandom(20) hundredths of a radian with
        /// a random sign, and the centre comes from getRandomCenterDim on each axis. The scale is
        /// about 1/(leastSquare+1) of the canvas width (1/leastSquare from 5 up), varied by ±10%
        /// and then multiplied by 1.2.
        /// </summary>
        public PilePosition getRandomPositionForPicture(string picture, BitmapImage image, int leastSquare)
        {
            int sign1 = ((UtilityFunctions.nextRandom(10) < 5) ? 1 : -1);
            double rotation = 0;
            rotation = UtilityFunctions.nextRandom(20) / 100.0 * sign1;

            sign1 = ((UtilityFunctions.nextRandom(10) < 5) ? 1 : -1);

            double sc = 1.0;

            // Example: leastSquare 3 with sign +1 gives 1.1/4 = 0.275, which becomes 0.33 of the
            // canvas width after the 1.2 factor.
            if (leastSquare < 5)
            {
                sc = (1.0 + 0.1 * sign1) / (leastSquare + 1);
            }
            else
            {
                sc = (1.0 + 0.1 * sign1) / (leastSquare);
            }

            // Because scale sets width, a portrait image on a landscape canvas is narrowed by its
            // width/height (600×900 gives ×0.667). A landscape image on a square or portrait
            // canvas is widened by the same ratio; matching orientations are left alone.
            if (height < width)
            {
                if (image.Height > image.Width)
                {
                    sc *= image.Width / image.Height;
                }
            }
            else
            {
                if (image.Height < image.Width)
                {
                    sc *= image.Width / image.Height;
                }
            }

            sc *= 1.2;

            double cx = getRandomCenterDim();
            double cy = getRandomCenterDim();

            return new PilePosition(picture, cx, cy, rotation, sc);
        }

        /// <summary>
        /// Appends a random position for each new picture, then registers the names in images and
        /// nsImages. leastSquare is taken from the count after the addition, so new pictures are
        /// sized for the larger pile. Every name must be a key of addedNsImages.
        /// </summary>
        public override void addPictures(ArrayList pictures, Dictionary<string, BitmapImage> addedNsImages)
        {
            removeAllSelections();

            if ((pictures == null) || (pictures.Count == 0))
            {
                return;
            }

            // When the pile was empty, spreadout replaces these random positions with a spread
            // over a grid of cells.
            bool initial = (picturePositions.Count <= 0);

            int total = images.Count + pictures.Count;

            int leastSquare = getLeastSquare(total);
            
            foreach (string picture in pictures)
            {
                BitmapImage image = addedNsImages[picture];

                PilePosition pos = getRandomPositionForPicture(picture, image, leastSquare);

                picturePositions.Add(pos);
            }

            foreach (string picture in pictures)
            {
                images.Add(picture);
                nsImages.Add(picture, addedNsImages[picture]);
            }

            if (initial)
            {
                spreadout();
            }
        }

        /// <summary>
        /// Removes pictures by their indexes in images. Sorting lets the smallest and largest
        /// indexes be bounds-checked, and an index at or past the count aborts the whole call
        /// without changes.
        /// </summary>
        public override void removePictures(ArrayList indexesArray)
        {
            removeAllSelections();

            if ((indexesArray == null) || (indexesArray.Count == 0))
            {
                return;
            }
            if (images == null || images.Count <= 0)
            {
                return;
            }

            indexesArray.Sort();

            if ((int)(indexesArray[0]) >= images.Count)
            {
                return;
            }

            if ((int)(indexesArray[(indexesArray.Count - 1)]) >= images.Count)
            {
                return;
            }

            // Names are captured before anything is removed, so the indexes still refer to the
            // original list.
            ArrayList actualPicturesToRemove = new ArrayList();

            foreach (int index in indexesArray)
            {
                actualPicturesToRemove.Add(images[index]);
            }

            foreach (string picture in actualPicturesToRemove)
            {
                PilePosition tempPilePosition;
                // Each pass takes the first position whose picture is anywhere in the removal
                // list. So the first outer iteration already strips the positions of all pictures
                // being removed, and later iterations only drop image entries.
                do
                {
                    tempPilePosition = null;

                    foreach (PilePosition tempPilePosition2 in picturePositions)
                    {
                        if (actualPicturesToRemove.Contains(tempPilePosition2.picture))
                        {
                            tempPilePosition = tempPilePosition2;
                            break;
                        }
                    }

                    if (tempPilePosition != null)
                    {
                        picturePositions.Remove(tempPilePosition);
                    }
                }
                while (tempPilePosition != null);

                images.Remove(picture);
                nsImages.Remove(picture);
            }
        }

        /// <summary>
        /// Appends one DrawingVisual per position to containerVisual in list order, so later
        /// entries cover earlier ones. In the on-screen preview, the scale/rotate holder and the
        /// plus marker for the selection follow. actual switches the shadow to quality bias,
        /// reloads each image at its drawn height and hides the selection decorations.
        /// </summary>
        public override void drawYourPicturePatternOnCurrentContextInWidth(ContainerVisual containerVisual, double w, double h, bool actual)
        {
            if (picturePositions.Count <= 0)
            {
                return;
            }

            DropShadowEffect shadow = null;

            // Shadow values are scaled against a 2400-px-wide reference, so the shadow keeps its
            // proportion at any output width. Example: shadowX = shadowY = 1 at w = 1200 gives an
            // offset of 15,15, a depth of about 21.2 and a direction of 45°.
            if (drawShadow)
            {
                shadow = new DropShadowEffect();
                shadow.BlurRadius = shadowBlur * 30 * (w / 2400.0);
                shadow.Opacity = 0.7;

                double x = shadowX * (w / 2400.0) * 30;
                double y = shadowY * (w / 2400.0) * 30;
                shadow.Direction = Math.Atan2(y, x) * 180.0 / Math.PI;
                shadow.ShadowDepth = Math.Sqrt(x * x + y * y);
                shadow.RenderingBias = ((actual) ? RenderingBias.Quality : RenderingBias.Performance);
            }

            double opacity = 1;
            bool faded = true;

            for (int index = 0; index < picturePositions.Count; index++)
            {
                PilePosition pilePosition = (PilePosition)(picturePositions[index]);
                opacity = 1;

                // Only the picture directly above the selected one fades to 0.65, and only while
                // the selection is being moved or scaled in the preview, so the selected picture
                // stays visible beneath it.
                if ((selectedImagePosition >= 0) && (index != selectedImagePosition) && (index == (selectedImagePosition + 1)))
                {
                    if ((scalingRotating || dragging) && !actual)
                    {
                        opacity = 0.65;
                        faded = true;
                    }
                    else
                    {
                        faded = false;
                    }
                }
                else
                {
                    faded = false;
                }

                DrawingVisual drawVisual = new DrawingVisual();
                using (DrawingContext ctx = drawVisual.RenderOpen())
                {
                    // Translate then rotate: the picture turns about its own centre and sits at
                    // its fractional centre scaled by w and h.
                    ctx.PushTransform(new TranslateTransform(w * pilePosition.center.X, h * pilePosition.center.Y));
                    ctx.PushTransform(new RotateTransform(pilePosition.rotation * 180 / Math.PI));

                    BitmapImage nsImage = getNsImage(pilePosition.picture, false, -1);
                    double finalWidth = w * pilePosition.scale;
                    double finalHeight = finalWidth * (nsImage.Height / nsImage.Width);

                    Rect rect = new Rect(-finalWidth / 2.0, -finalHeight / 2.0, finalWidth, finalHeight);

                    // Frame geometry is computed exactly as in ptLiesIn, so hits match what is
                    // drawn.
                    double additionalSpacing = getBorderWidthForWidth(finalWidth, finalHeight);
                    Rect borderRect = new Rect(rect.X - additionalSpacing, rect.Y - additionalSpacing, rect.Width + 2 * additionalSpacing, rect.Height + 2 * additionalSpacing);

                    if (instantCameraBorder)
                    {
                        double add = Math.Sqrt(borderRect.Height * borderRect.Height + borderRect.Width * borderRect.Width) * 0.22;
                        borderRect.Height += add;
                    }

                    Geometry bezierPath = null;
                    // The clip applies to both the frame fill and the image, cutting the notches
                    // out of both.
                    if (stampBorder)
                    {
                        bezierPath = getStampBezierPath(borderRect);
                        ctx.PushClip(bezierPath);
                    }

                    ctx.DrawRectangle(new SolidColorBrush(borderColor), null, borderRect);

                    // For the final render the image is fetched again, requesting the height it
                    // will be drawn at.
                    if (actual)
                    {
                        nsImage = getNsImage(pilePosition.picture, true, (int)(rect.Height));
                    }

                    ctx.DrawImage(nsImage, rect);

                    // A white 2.5-px stroke under a blue 1.5-px stroke leaves a white rim around a
                    // blue selection line.
                    if (!actual && selectedImagePosition == index)
                    {
                        if (stampBorder)
                        {
                            ctx.DrawGeometry(null, new Pen(new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)), 2.5), bezierPath);
                            ctx.DrawGeometry(null, new Pen(new SolidColorBrush(Color.FromArgb(255, 0, 0, 255)), 1.5), bezierPath);
                        }
                        else
                        {
                            ctx.DrawRectangle(null, new Pen(new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)), 2.5), borderRect);
                            ctx.DrawRectangle(null, new Pen(new SolidColorBrush(Color.FromArgb(255, 0, 0, 255)), 1.5), borderRect);
                        }
                    }
                }

                // One DropShadowEffect instance is shared by every picture's visual.
                if (drawShadow)
                {
                    drawVisual.Effect = shadow;
                }
                drawVisual.Opacity = opacity;

                containerVisual.Children.Add(drawVisual);
            }

            // Decorations appear only in the preview with a selection, and either when not
            // dragging or when the drag is a scale/rotate.
            if ((selectedImagePosition >= 0) && (!actual) && (!dragging || scalingRotating))
            {
                Point drawPosition = positionOfScaleRotateHolder;

                // drawPosition is a copy of the Point struct, so the holder follows the pointer by
                // the movement since the press without changing positionOfScaleRotateHolder.
                if (dragging && scalingRotating)
                {
                    drawPosition.X += (currentLocation.X - initialLocation.X);
                    drawPosition.Y += (currentLocation.Y - initialLocation.Y);
                }

                DrawingVisual drawVisual = new DrawingVisual();
                using (DrawingContext ctx = drawVisual.RenderOpen())
                {
                    ctx.DrawImage(scaleRotateHolderImage, new Rect(drawPosition.X, drawPosition.Y, scaleRotateHolderImage.Width, scaleRotateHolderImage.Height));
                }
                containerVisual.Children.Add(drawVisual);


                PilePosition pilePosition = (PilePosition)(picturePositions[selectedImagePosition]);

                // The plus image sits on the selected picture's centre, rotated with it.
                DrawingVisual plusVisual = new DrawingVisual();
                using (DrawingContext ctx = plusVisual.RenderOpen())
                {
                    ctx.PushTransform(new TranslateTransform(w * pilePosition.center.X, h * pilePosition.center.Y));
                    ctx.PushTransform(new RotateTransform(pilePosition.rotation * 180 / Math.PI));

                    Rect plusRect = new Rect(-plusImage.Width / 2.0, -plusImage.Height / 2.0, plusImage.Width, plusImage.Height);

                    ctx.DrawImage(plusImage, plusRect);
                }

                containerVisual.Children.Add(plusVisual);
            }
        }

        /// <summary>
        /// Shuffle re-spreads the whole pile through spreadout.
        /// </summary>
        public override void shuffle()
        {
            spreadout();
        }

        /// <summary>
        /// Scatters the current positions over a grid: a column count darowguivenlala and a row
        /// count chowdata whose product covers the count. Each picture gets a distinct random cell
        /// and is jittered within it. Pictures come from getRandomArrayOfImages, indexed modulo its
        /// length. The count is the number of existing positions, not of images.
        /// </summary>
        public void spreadout()
        {
            removeAllSelections();
   
            if (images.Count <= 0)
            {
                return;
            }

            ArrayList randomArray = getRandomArrayOfImages();
            int imageCount = picturePositions.Count;

            int leastSquare = getLeastSquare(imageCount);
            picturePositions.Clear();

            // darowguivenlala gets the width's share of 2×leastSquare, and chowdata gets the rest.
            // Example: 5 positions, leastSquare 3 and a 1200×800 canvas give 6×1200/2000 = 3.6, so
            // 3 columns and 3 rows; 10 positions give leastSquare 4 and a 4×4 grid.
            int darowguivenlala = (int)(((2 * leastSquare * width * 1.0) / (width + height)));
            int chowdata = 2 * leastSquare - darowguivenlala;

            // Both dimensions grow together until every position has a cell.
            while (darowguivenlala * chowdata < imageCount)
            {
                chowdata++;
                darowguivenlala++;
            }

            // Then both shrink by one while the smaller grid still holds every position. For 5
            // positions in 3×3, 2×2 = 4 is too small, so the grid stays 3×3.
            while ((chowdata * darowguivenlala > imageCount) && ((chowdata - 1) * (darowguivenlala - 1) >= imageCount))
            {
                darowguivenlala--;
                chowdata--;
            }
                
            // Cell numbers, drawn without replacement below so no two pictures share a cell.
            ArrayList arrayWithIndices = new ArrayList();

            for (int x = 0; x < (chowdata * darowguivenlala); x++)
            {
                arrayWithIndices.Add(chowdata * darowguivenlala - 1 - x);
            }

            Random rand = new Random();

            for (int i = 0; i < imageCount; i++)
            {
                PilePosition position = getRandomPositionForPicture((string)randomArray[i % randomArray.Count], (BitmapImage)nsImages[(string)randomArray[i % randomArray.Count]], leastSquare);

                int rI = rand.Next(arrayWithIndices.Count);
                int valueN = (int)(arrayWithIndices[rI]);
                arrayWithIndices.RemoveAt(rI);

                // z1 is the row (0 to chowdata−1) and z2 the column (0 to darowguivenlala−1) of
                // the drawn cell.
                int z1 = (valueN / darowguivenlala);
                int z2 = (valueN % darowguivenlala);

                int sign1 = ((rand.Next(10) < 5) ? 1 : -1);
                int sign2 = ((rand.Next(10) < 5) ? 1 : -1);

                double factorX = 0.1;
                double factorY = 0.1;

                // Each border a cell touches pushes its picture inward with doubled jitter and
                // shrinks it by 10%; a corner cell applies this twice, ending at 0.81 of its
                // scale.
                if (z1 == 0)
                {
                    /* out of top, so has to be lowered */
                    sign2 = 1;
                    factorY = 0.2;
                    position.scale *= 0.9;
                }

                if (z1 == (chowdata - 1))
                {
                    /* out of bottom, so has to be raised */
                    sign2 = -1;
                    factorY = 0.2;
                    position.scale *= 0.9;
                }

                if (z2 == 0)
                {
                    /* out of left, so has to be taken to the right */
                    sign1 = 1;
                    factorX = 0.2;
                    position.scale *= 0.9;
                }

                if (z2 == (darowguivenlala - 1))
                {
                    /* out of right, so has to be taken to the left */
                    sign1 = -1;
                    factorX = 0.2;
                    position.scale *= 0.9;
                }

                // Centre = cell start + (0.5 ± r/10 × factor) / cells, with r from 0 to 9.
                // Example: with 3 columns and z2 = 0, X runs from 0.5/3 ≈ 0.167 to 0.68/3 ≈ 0.227.
                double centerX = (1.0 / darowguivenlala) * z2 + (0.5 + (rand.Next(10) / 10.0) * factorX * sign1) / darowguivenlala;
                double centerY = (1.0 / chowdata) * z1 + (0.5 + (rand.Next(10) / 10.0) * factorY * sign2) / chowdata;

                position.center = new Point(centerX, centerY);

                picturePositions.Add(position);
            }
            
        }

        /// <summary>
        /// Lays the pictures out as a mosaic. MosaicNode fills the unit square with one rectangle
        /// per picture name, sized from the width-to-height ratios. Each position moves to the
        /// centre of its rectangle, gets a slight random tilt and is scaled to fit. Picture names
        /// must be distinct among non-empty positions, because they key the dictionary.
        /// </summary>
        public void spreadoutToMosaic()
        {
            if (images.Count > 0)
            {
                removeAllSelections();

                Dictionary<string, double> dictionary = new Dictionary<string, double>();

                foreach (PilePosition pos in picturePositions)
                {
                    if (!pos.isEmpty())
                    {
                        dictionary.Add(pos.picture, widthUponHeightForPosition(pos));
                    }
                }

                // Positions are copied so each mosaic rectangle can claim and remove its matching
                // position from the copy.
                ArrayList collection = new ArrayList();
                foreach (Position position in picturePositions)
                {
                    collection.Add(position);
                }

                picturePositions.Clear();

                MosaicNode mosaicNode = MosaicNode.prepareFromNsImagesToBestFit(dictionary, width, height);

                ArrayList mosaicPositions = new ArrayList();

                mosaicNode.addMosaicPositionsTo(mosaicPositions, new Rect(0, 0, 1, 1));

                foreach (MosaicPosition mosPos in mosaicPositions)
                {
                    double w = mosPos.positionRect.Width * width;
                    double h = mosPos.positionRect.Height * height;
                    double myRatio1 = w;
                    double myRatio2 = h;

                    // The loop keeps the last matching position; if none matches, index 0 is used.
                    int correctIndex = 0;
                    for (int index = 0; index < collection.Count; index++)
                    {
                        PilePosition pos = (PilePosition)collection[index];
                        if (mosPos.picture.Equals(pos.picture))
                        {
                            correctIndex = index;
                        }
                    }

                    PilePosition pilePosition = (PilePosition)collection[correctIndex];

                    collection.RemoveAt(correctIndex);

                    pilePosition.center = new Point(mosPos.positionRect.X + 0.5 * mosPos.positionRect.Width, mosPos.positionRect.Y + 0.5 * mosPos.positionRect.Height);
                    pilePosition.rotation = (UtilityFunctions.nextRandom(10) / 150.0 * UtilityFunctions.randomSign());

                    double imgRatio = dictionary[pilePosition.picture];
                    double finalWidthRatio;

                    // A picture wider than its cell fits the cell width; any other fits the cell
                    // height (width = height × ratio). The result is expressed against the canvas
                    // width and cut to 90%. Example: in a 400×300 px cell, ratio 1.0 is below
                    // 1.33, so the width is 300 px.
                    if (imgRatio > (myRatio1 / myRatio2))
                    {
                        finalWidthRatio = (myRatio1 / width);
                    }
                    else
                    {
                        finalWidthRatio = (myRatio2 * imgRatio / width);
                    }

                    finalWidthRatio *= 0.9;

                    pilePosition.scale = finalWidthRatio;
                    picturePositions.Add(pilePosition);
                }
            }
        }

        /// <summary>
        /// Places every position in a distinct, randomly chosen cell of the grid from
        /// getRightNumberOfRowsAndColsFor, reading x as rows and y as columns. Each picture is
        /// centred in its cell, fitted at 80% and given a small random tilt. The grid must have at
        /// least as many cells as positions, because cells are taken by position index.
        /// </summary>
        public void spreadoutToGrid()
        {
            if (picturePositions.Count > 0)
            {
                removeAllSelections();

                TCIntegralPoint colsAndRows = UtilityFunctions.getRightNumberOfRowsAndColsFor(width, height, 1, 1, picturePositions.Count);

                double nRows = colsAndRows.x;
                double nCols = colsAndRows.y;

                // myRatio1 and myRatio2 are a cell's width and height in canvas pixels.
                double myRatio1 = width * 1.0 / nCols;
                double myRatio2 = height * 1.0 / nRows;

                List<TCIntegralPoint> positionsAvailable = new List<TCIntegralPoint>((int)(nRows * nCols));

                for (int i = 0; i < nRows; i++)
                {
                    for (int j = 0; j < nCols; j++)
                    {
                        positionsAvailable.Add(new TCIntegralPoint(i, j));
                    }
                }

                positionsAvailable = UtilityFunctions.randomlyShuffledNewArray<TCIntegralPoint>(positionsAvailable);

                for (int x = 0; x < picturePositions.Count; x++)
                {
                    PilePosition pilePosition = (PilePosition)picturePositions[x];
                    TCIntegralPoint tcPoint = positionsAvailable[x];

                    // The cell centre is converted back to fractions: (column + 0.5)/cols across
                    // and (row + 0.5)/rows down.
                    pilePosition.center = new Point((tcPoint.y + 0.5) * myRatio1 / width, (tcPoint.x + 0.5) * myRatio2 / height);

                    double factor;

                    if (widthUponHeightForPosition(pilePosition) > (myRatio1 / myRatio2))
                    {
                        factor = (myRatio1 / width);
                    }
                    else
                    {
                        factor = (myRatio2 * widthUponHeightForPosition(pilePosition) / width);
                    }

                    factor *= 0.8;

                    pilePosition.scale = factor;
                    pilePosition.rotation = anotherRandomRotation();
                }
            }
        }

        /// <summary>
        /// Keeps every position's centre, tilt and scale but reassigns pictures from a fresh random
        /// order, cycling through it when positions outnumber pictures.
        /// </summary>
        public void remix()
        {
            removeAllSelections();

            if (images.Count <= 0)
            {
                return;
            }

            ArrayList randomArray = getRandomArrayOfImages();

            for (int i = 0; i < picturePositions.Count; i++)
            {
                PilePosition position = (PilePosition)picturePositions[i];
                position.picture = (string)(randomArray[i % randomArray.Count]);
            }
        }

        /// <summary>
        /// Straightens every picture; centres and scales are untouched.
        /// </summary>
        public void setAllRotationsZero()
        {
            for (int i = 0; i < picturePositions.Count; i++)
            {
                ((PilePosition)picturePositions[i]).rotation = 0;
            }
        }

        /// <summary>
        /// Deletes every position showing the selected picture, and the picture itself, by passing
        /// its index in images to removePictures, then clears the selection.
        /// </summary>
        public override void removeSelectedPicture()
        {
            if (selectedImagePosition >= 0)
            {
                int position = images.IndexOf(((PilePosition)picturePositions[selectedImagePosition]).picture);
                ArrayList array = new ArrayList();
                array.Add(position);
                removePictures(array);
                removeAllPictureSelections();
            }
        }

        public override void setSelectedPictureAsBackground()
        {
            if (selectedImagePosition >= 0)
            {
                string picture =  (((PilePosition)picturePositions[selectedImagePosition]).picture);
                setBackgroundImageByPath(picture);
            }
        }

        /// <summary>
        /// Moving to the end of the list puts the picture on top: it is drawn last and hit-tested
        /// first. The selection index follows it.
        /// </summary>
        public void moveSelectedUp()
        {
            if (selectedImagePosition >= 0)
            {
                PilePosition pilePosition = (PilePosition)(PilePosition)(picturePositions[selectedImagePosition]);

                picturePositions.RemoveAt(selectedImagePosition);

                picturePositions.Add(pilePosition);

                selectedImagePosition = picturePositions.Count - 1;
            }
        }

        /// <summary>
        /// Moving to the front puts the picture at the bottom of the pile.
        /// </summary>
        public void moveSelectedDown()
        {
            if (selectedImagePosition >= 0)
            {
                PilePosition pilePosition = (PilePosition)(picturePositions[selectedImagePosition]);

                picturePositions.RemoveAt(selectedImagePosition);

                picturePositions.Insert(0, pilePosition);

                selectedImagePosition = 0;
            }
        }

        /// <summary>
        /// Recomputes borderStyle from the two flags, using the inverse of the mapping in
        /// setMyPropertiesFrom.
        /// </summary>
        public void changeStampBorder()
        {
            if (stampBorder && instantCameraBorder)
            {
                borderStyle = 3;
            }
            else if (stampBorder)
            {
                borderStyle = 2;
            }
            else if (instantCameraBorder)
            {
                borderStyle = 1;
            }
            else
            {
                borderStyle = 0;
            }
        }

        /// <summary>
        /// Uses the same flag-to-style mapping as changeStampBorder.
        /// </summary>
        public void changeInstantCameraBorder()
        {
            if (instantCameraBorder && stampBorder)
            {
                borderStyle = 3;
            }
            else if (stampBorder)
            {
                borderStyle = 2;
            }
            else if (instantCameraBorder)
            {
                borderStyle = 1;
            }
            else
            {
                borderStyle = 0;
            }
        }

        /// <summary>
        /// Starts a gesture by resetting all three tracked points to the press point. A press
        /// inside the current selection's holder starts scale/rotate mode and stores the rotation
        /// to turn from. Any other press clears the picture selection, then selects the topmost
        /// picture under the point, if any, clearing text selection as well.
        /// </summary>
        public override void mouseDownAtPictureLayer(OnScreenDrawingView onScreenDrawingView, Point point, double w, double h)
        {
            initialLocation = point;
            previousLocation = point;
            currentLocation = point;

            dragging = false;
            scalingRotating = false;

            if (selectedImagePosition >= 0)
            {
                Rect rect = new Rect(positionOfScaleRotateHolder.X, positionOfScaleRotateHolder.Y, scaleRotateHolderImage.Width, scaleRotateHolderImage.Height);
                if (rect.Contains(initialLocation))
                {
                    scalingRotating = true;
                    initialRotationAngle = ((PilePosition)picturePositions[selectedImagePosition]).rotation;
                    onScreenDrawingView.Cursor = Cursors.Hand;
                }
            }

            if (!scalingRotating)
            {
                removeAllPictureSelections();

                int position = ptLiesIn(point, w, h);
                if (position >= 0)
                {
                    removeAllTextSelections();

                    selectedImagePosition = position;
                    setInitialPositionOfHoldersAsPerSelectedPicture(w, h);

                    onScreenDrawingView.Cursor = Cursors.Hand;
                }
            }            
        }

        /// <summary>
        /// Applies one drag step to the selected picture. In scale/rotate mode, scale is multiplied
        /// by the ratio of the pointer's distance from the centre now versus at the previous event,
        /// so scaling accumulates step by step. Rotation is recomputed absolutely from the stored
        /// press rotation plus the angle swept since the press. Otherwise the centre moves by the
        /// pointer delta divided by w and h.
        /// </summary>
        public override void mouseDraggedAtPictureLayer(OnScreenDrawingView onScreenDrawingView, Point point, double w, double h)
        {
            dragging = true;

            previousLocation = currentLocation;
            currentLocation = point;

            if (selectedImagePosition >= 0)
            {
                PilePosition pilePosition = (PilePosition)picturePositions[selectedImagePosition];
                
                if (scalingRotating)
                {
                    Point rectCenter = new Point(pilePosition.center.X * w, pilePosition.center.Y * h);  
     
                    double distOld = UtilityFunctions.distanceBetweenPt1(rectCenter, previousLocation);
                    double distNew = UtilityFunctions.distanceBetweenPt1(rectCenter, currentLocation);
                    pilePosition.scale *= (distNew / distOld);

                    double angleOld = AngleBetweenOrigin(rectCenter, initialLocation);
                    double angleNew = AngleBetweenOrigin(rectCenter, currentLocation);

                    // The int cast truncates to whole degrees: 0.3 rad ≈ 17.19° is stored as 17°,
                    // about 0.2967 rad.
                    int angleDiff = (int)((initialRotationAngle + (angleOld - angleNew))/Math.PI * 180);
                    pilePosition.rotation = (angleDiff) * Math.PI / 180;
                }
                else
                {
                    double diffX = (currentLocation.X - previousLocation.X) / w;
                    double diffY = (currentLocation.Y - previousLocation.Y) / h;

                    pilePosition.center = new Point(pilePosition.center.X + diffX, pilePosition.center.Y + diffY);
                }
            }
        }

        /// <summary>
        /// Ends a gesture: the holder moves beside the selected picture's final centre, and both
        /// modes are cleared.
        /// </summary>
        public override void mouseUpAtPictureLayer(OnScreenDrawingView onScreenDrawingView, Point point, double w, double h)
        {
            dragging = false;

            previousLocation = currentLocation;
            currentLocation = point;

            if (selectedImagePosition >= 0)
            {
                onScreenDrawingView.Cursor = Cursors.Arrow;

                setInitialPositionOfHoldersAsPerSelectedPicture(w, h);
            }

            scalingRotating = false;
        }
    }
}
