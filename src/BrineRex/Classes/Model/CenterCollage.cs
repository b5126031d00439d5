/*
 * Lays out pictures as a center-frame collage in unit coordinates. A first batch builds seven
 * tiles around a flagged center square, and each further picture gets a tile by splitting an
 * existing one chosen by findNextIndexToSplit. When the symmetric flag is set, that choice prefers
 * a tile whose left-right mirror has already been cut up, so both halves stay alike. addPictures
 * and shuffle both go through addSomePictures and then call rearrangePicturesForGoodFit. shuffle
 * clears the layout first, while addPictures re-fits only when the layout was empty. The flag is
 * saved under "cisym", and CenterPosition adds a per-tile center flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;

namespace BrineRex.Classes.Model
{
    class CenterCollage : MosaicCollage
    {
        /// <summary>
        /// Selects a fixed 0.5 cut instead of random cuts of the top and bottom strips, and turns
        /// on the mirror search in findNextIndexToSplit; read through splitSymmetric and saved with
        /// the collage's properties.
        /// </summary>
        public Boolean symmetric;

        public CenterCollage()
        {
            collageType = "centerframe";
            spacing = 0.06;
            symmetric = true;
        }

        /// <summary>
        /// Picks the non-center tile with the largest getSizeOfBiggerDimensionWidth for the current
        /// width and height, and returns -1 when there are no tiles or only center tiles. Without
        /// symmetry that tile is the answer. With symmetry, ties within 0.1% are checked, and the
        /// first tie whose mirror region is not wholly inside any one tile is returned. For
        /// example, once the left bottom tile has been split, the right bottom tile's mirror covers
        /// several rects and none holds it whole, so it wins over untouched tiles of equal size.
        /// </summary>
        public override Int32 findNextIndexToSplit()
        {
            if (picturePositions.Count <= 0) return -1;
            Int32 theIndex = -1;
            double maxSize = -1;
            for (Int32 anIndex = 0; anIndex < picturePositions.Count; anIndex++)
            {
                CenterPosition aPosition = (CenterPosition)picturePositions[anIndex];
                if (aPosition.center == false)
                {
                    double aSize = aPosition.getSizeOfBiggerDimensionWidth(width, height);
                    if (aSize > maxSize)
                    {
                        maxSize = aSize;
                        theIndex = anIndex;
                    }
                }
            }
            if (theIndex == -1) return theIndex;

            if (splitSymmetric() == false) return theIndex;

            //let's find symmetric ones...
            ArrayList sameSizeSymmetricPics = new ArrayList();
            for (Int32 anIndex = 0; anIndex < picturePositions.Count; anIndex++)
            {
                CenterPosition aPosition = (CenterPosition)picturePositions[anIndex];
                if (aPosition.center == false)
                {
                    double aSize = aPosition.getSizeOfBiggerDimensionWidth(width, height);
                    // The ±0.1% band treats tiles as equal despite floating-point drift from
                    // repeated splits: with maxSize 200, sizes strictly between 199.8 and 200.2
                    // qualify.
                    if ((aSize > 0.999 * maxSize) && (aSize < 1.001 * maxSize))
                    {
                        sameSizeSymmetricPics.Add(anIndex);
                    }
                }
            }

            for (Int32 anIndex = 0; anIndex < sameSizeSymmetricPics.Count; anIndex++)
            {
                Int32 symmetricIndex = (Int32)sameSizeSymmetricPics[anIndex];
                Rect positionRect = ((CenterPosition)picturePositions[symmetricIndex]).positionRect;
                // Mirrors the rect across the vertical center line, x' = 1 - width - x, so a tile
                // at x 0.1 with width 0.3 maps to x 0.6.
                Rect symmetricRect = new Rect(1 - positionRect.Width - positionRect.X, positionRect.Y, positionRect.Width, positionRect.Height);
                // Pulling both corners 0.0001 inward keeps rounding in the mirrored coordinates,
                // and corners lying on shared edges, from deciding the test; only a rect that
                // really covers the mirror region holds both points.
                Point topLeft = new Point(symmetricRect.X + 0.0001, symmetricRect.Y + 0.0001);
                Point bottomRight = new Point(symmetricRect.X + symmetricRect.Width - 0.0001, symmetricRect.Y + symmetricRect.Height - 0.0001);
                bool foundRectContaining = false;
                for (Int32 bnIndex = 0; bnIndex < picturePositions.Count; bnIndex++)
                {
                    CenterPosition secondPosition = (CenterPosition)picturePositions[bnIndex];
                    // One rect holding both corners means the mirror area is still a single
                    // undivided region, so this tile already has its match; the tile itself counts
                    // when it straddles the center line.
                    if ((secondPosition.positionRect.Contains(topLeft)) &&
                        (secondPosition.positionRect.Contains(bottomRight)))
                    {
                        foundRectContaining = true;
                    }
                }
                if (foundRectContaining == false)
                {
                    return symmetricIndex;
                }
            }
            // Every candidate already has a matching mirror, so the first same-size tile in list
            // order is split.
            return (Int32)sameSizeSymmetricPics[0];
            
        }

        /// <summary>
        /// Places addedPicturesArray into the layout. An empty layout gets the seven-tile frame. A
        /// layout that shows some pictures more than once first has duplicate tiles overwritten
        /// with new pictures. The remaining pictures, from addedIndex on, each get a tile by
        /// splitting. addedNsImages is not read here.
        /// </summary>
        public void addSomePictures(ArrayList addedPicturesArray, Dictionary<String, BitmapImage> addedNsImages)
        {
            Int32 addedIndex = 0;
            MosaicPosition aPosition = null;
            String aPicName = null;
            // Counts how many tiles show each picture name; names with a count above one mark the
            // duplicate tiles the second branch may overwrite.
            Dictionary<String, Int32> alreadyAddedPics = new Dictionary<string, Int32>();
            foreach (Position aPos in picturePositions)
            {
                if (alreadyAddedPics.ContainsKey(aPos.picture))
                {
                    alreadyAddedPics[aPos.picture] = 1 + alreadyAddedPics[aPos.picture];
                }
                else alreadyAddedPics.Add(aPos.picture, 1);
            }

            if (picturePositions.Count <= 0)
            {
                // Side of the center square and height of the middle row; each outer strip gets (1
                // - middleSize) / 2, so middleSize 0.4 gives strips 0.3 high at y 0 and y 0.7.
                double middleSize = 0.4 + UtilityFunctions.nextRandom(10) / 100.0;
                // Where the bottom strip is cut into two tiles; a symmetric collage cuts at the
                // middle so the two tiles mirror each other.
                double sideRatio = (this.splitSymmetric()) ? (0.5) : ((0.4) + UtilityFunctions.nextRandom(20) / 100.0);
                // Names are taken modulo the array length, so with fewer than seven pictures the
                // names repeat in order around the frame.
                aPicName = (String)addedPicturesArray[addedIndex % addedPicturesArray.Count];
                aPosition = new CenterPosition(aPicName, new Rect(0, ((1.0+middleSize)/2.0), sideRatio, ((1.0-middleSize)/2.0)), false);
                picturePositions.Add(aPosition);
                addedIndex++;
                
                aPicName = (String)addedPicturesArray[addedIndex % addedPicturesArray.Count];
                aPosition = new CenterPosition(aPicName, new Rect(sideRatio, ((1.0 + middleSize) / 2.0), 1.0 - sideRatio, ((1.0 - middleSize) / 2.0)), false);
                picturePositions.Add(aPosition);
                addedIndex++;

                aPicName = (String)addedPicturesArray[addedIndex % addedPicturesArray.Count];
                aPosition = new CenterPosition(aPicName, new Rect(0, (1.0 - middleSize) / 2.0, ((1.0-middleSize)/2.0), middleSize), false);
                picturePositions.Add(aPosition);
                addedIndex++;

                aPicName = (String)addedPicturesArray[addedIndex % addedPicturesArray.Count];
                // The only tile created with center set; with middleSize 0.4 it spans 0.3 to 0.7
                // on both axes, and findNextIndexToSplit never picks it.
                aPosition = new CenterPosition(aPicName, new Rect((1.0-middleSize)/2.0, (1.0-middleSize)/2.0, middleSize, middleSize), true);
                picturePositions.Add(aPosition);
                addedIndex++;

                aPicName = (String)addedPicturesArray[addedIndex % addedPicturesArray.Count];
                aPosition = new CenterPosition(aPicName, new Rect((1.0+middleSize)/2.0, (1.0 - middleSize) / 2.0, ((1.0-middleSize)/2.0), middleSize), false);
                picturePositions.Add(aPosition);
                addedIndex++;

                // The top strip gets its own cut, drawn independently of the bottom one when not
                // symmetric.
                double sideRatio2 = (this.splitSymmetric()) ? (0.5) : ((0.4) + UtilityFunctions.nextRandom(20) / 100.0);
                aPicName = (String)addedPicturesArray[addedIndex % addedPicturesArray.Count];
                aPosition = new CenterPosition(aPicName, new Rect(0, 0, sideRatio2, ((1.0 - middleSize) / 2.0)), false);
                picturePositions.Add(aPosition);
                addedIndex++;

                aPicName = (String)addedPicturesArray[addedIndex % addedPicturesArray.Count];
                aPosition = new CenterPosition(aPicName, new Rect(sideRatio2, 0, 1.0 - sideRatio2, ((1.0 - middleSize) / 2.0)), false);
                picturePositions.Add(aPosition);
                addedIndex++;
            }
            else if (alreadyAddedPics.Keys.Count < 7)
            {
                // Reached when fewer than seven distinct names fill the tiles. newFreeSlots counts
                // tiles showing a repeated name: seven tiles with names A, B, C give 7 - 3 = 4. At
                // most that many new pictures replace duplicates.
                Int32 newFreeSlots = picturePositions.Count - alreadyAddedPics.Keys.Count;
                Int32 howManyToAdd = (newFreeSlots < addedPicturesArray.Count) ? newFreeSlots : addedPicturesArray.Count;
                for (Int32 newPics = 0; newPics < howManyToAdd; newPics++)
                {
                    // Counting each replacement here makes the trailing loop start after the
                    // pictures already used.
                    addedIndex++;
                    for (Int32 positionIndex = 0; positionIndex < picturePositions.Count; positionIndex++)
                    {
                        // A tile overwritten earlier in this pass holds a name absent from the
                        // counts, so it is skipped and not replaced again.
                        if (alreadyAddedPics.ContainsKey(((Position)picturePositions[positionIndex]).picture) == false) continue;
                        if (alreadyAddedPics[((Position)picturePositions[positionIndex]).picture] > 1)
                        {
                            alreadyAddedPics[((Position)picturePositions[positionIndex]).picture] = alreadyAddedPics[((Position)picturePositions[positionIndex]).picture] - 1;
                            Position positionWithDefaultCenter = (Position)picturePositions[positionIndex];
                            // Overwrites the first tile whose name still appears more than once
                            // and lowers that count, so each old name keeps at least one tile; the
                            // pan/zoom is dropped because it belonged to the old picture.
                            positionWithDefaultCenter.picture = (String)addedPicturesArray[newPics];
                            positionWithDefaultCenter.panZoomValue = null;
                            break;
                        }
                    }
                }
            }
            
            // Each leftover picture gets its own tile. With seven or more distinct names already
            // shown, addedIndex is 0 and every picture lands here.
            for (Int32 index = addedIndex; index < addedPicturesArray.Count; index++)
            {
                aPicName = (String)addedPicturesArray[index % addedPicturesArray.Count];
                Int32 nextIndexToSplit = this.findNextIndexToSplit();
                // No tile can be split, so the picture gets the whole unit canvas.
                if (nextIndexToSplit < 0)
                {
                    Rect positionRect = new Rect(0, 0, 1, 1);
                    aPosition = new CenterPosition(aPicName, positionRect, false);
                }
                else
                {
                    Rect positionRect = this.splitAndReturnPositionRect(nextIndexToSplit);
                    aPosition = new CenterPosition(aPicName, positionRect, false);
                }
                picturePositions.Add(aPosition);
            }

            return;
        }

        

        public override Boolean splitSymmetric()
        {
            return this.symmetric;
        }

        /// <summary>
        /// Appends "cisym" after the base properties; Dictionary.Add throws if the key exists, so
        /// dict must not already hold it.
        /// </summary>
        public override Dictionary<Object, Object> addMyPropertiesTo(Dictionary<Object, Object> dict)
        {
            base.addMyPropertiesTo(dict);
            dict.Add("cisym", symmetric);
            return dict;
        }

        public override void setMyPropertiesFrom(Dictionary<Object, Object> dict)
        {
            base.setMyPropertiesFrom(dict);
            // A missing key leaves symmetric unchanged, which is true for a freshly constructed
            // collage.
            if (dict.ContainsKey("cisym")) symmetric = (Boolean)dict["cisym"];
        }

        /// <summary>
        /// Supplies CenterPosition instances, which the casts to CenterPosition throughout this
        /// class rely on.
        /// </summary>
        public override Position getBrandNewPosition()
        {
            return new CenterPosition();
        }

        public override void addPictures(ArrayList pictures, Dictionary<String, BitmapImage> addedNsImages)
        {
            this.removeAllSelections();
            // Selections are cleared even when nothing gets added.
            if ((pictures == null) || (pictures.Count <= 0)) return;
            Boolean noPicturesYet = false;
            if (picturePositions.Count <= 0)
            {
                noPicturesYet = true;
            }
            ArrayList addedPicturesArray = new ArrayList();
            // Each entry is cast to String, so a non-string item throws InvalidCastException.
            foreach (String pic in pictures) addedPicturesArray.Add(pic);

            this.addSomePictures(addedPicturesArray, addedNsImages);

            foreach (String pic in pictures)
            {
                images.Add(pic);
                // Every picture must be a key in addedNsImages, and a name already in nsImages
                // makes Add throw; this runs after the layout has been changed.
                nsImages.Add(pic, addedNsImages[pic]);
            }

            // Only a layout built from scratch is re-fitted; adding to an existing layout keeps
            // its tiles.
            if (noPicturesYet)
            {
                rearrangePicturesForGoodFit();
            }
            return;
        }

        public override void shuffle()
        {
            this.removeAllSelections();
            if (picturePositions.Count <= 0) return;
            // Clearing the positions sends addSomePictures into the seven-tile branch, rebuilding
            // the frame with fresh random sizes from the array getRandomArrayOfImages returns.
            picturePositions.Clear();
            this.addSomePictures(this.getRandomArrayOfImages(), nsImages);
            rearrangePicturesForGoodFit();
        }



        /*****************************
         * All things Center-specific start here...
         */
        public void setSelectedAsCenter()
        {
            // A negative selection index means nothing is selected, so the call does nothing.
            if (selectedImagePosition >= 0)
            {
                CenterPosition thisPosition = ((CenterPosition)picturePositions[selectedImagePosition]);
                if (thisPosition.center == false)
                {
                    CenterPosition centerPosition = null;
                    for (Int32 searchIndex = 0; searchIndex < picturePositions.Count; searchIndex++)
                    {
                        centerPosition = ((CenterPosition)picturePositions[searchIndex]);
                        if (centerPosition.center) break;
                    }
                    //let's swap images!
                    String origCenterPie = centerPosition.picture;
                    PanZoomPos origCenterPanZoom = centerPosition.panZoomValue;
                    // Picture and pan/zoom are swapped together so each picture keeps its own crop
                    // in its new tile.
                    centerPosition.picture = thisPosition.picture;
                    centerPosition.panZoomValue = thisPosition.panZoomValue;
                    thisPosition.picture = origCenterPie;
                    thisPosition.panZoomValue = origCenterPanZoom;
                }

                // Selection is cleared even when the selected tile was already the center.
                this.removeAllSelections();
            }
        }

        public Boolean getSymmetric()
        {
            return symmetric;
        }
        /*
         * All things Center specific end here...
         ***************************/

    }
}
