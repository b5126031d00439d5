using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

using System.Windows.Media.TextFormatting;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using Xceed.Wpf.Toolkit;
using System.Collections.Generic;

namespace BrineRex.Classes.Model
{
    class HexagonCollage : Collage
    {
        /// <summary>
        /// Grid size in half-height rows and in columns. Both zero means no grid yet:
        /// sideLengthWidth and possibleNumberOfPos then give zero size and zero capacity, and
        /// increasePossiblePosCount starts over at 2 by 2.
        /// </summary>
        public int rowCount, columnCount;
        /// <summary>
        /// Set by mouseDownAtPictureLayer when the press lands on the pan or zoom handle of the
        /// selected picture, never both at once, and cleared again on mouse up.
        /// </summary>
        public bool translating, zooming;

        public HexagonCollage()
        {
            base.collageType = "hexagon";
            base.spacing = 6.0 / 100.0; // Relative to the hexagon side length
            base.cornerRadiusSize = 0.0; // Relative to the hexagon side length
            rowCount = 0;
            columnCount = 0;
            translating = false;
            zooming = false;
        }

        /// <summary>
        /// True when the collage is narrower than 7/(3√3), about 1.347 wide per unit of height;
        /// such collages are fitted to their width and grown column first, wider ones to their
        /// height and grown row first. It reads the stored width and height fields, not the w and h
        /// passed in for drawing.
        /// </summary>
        public bool filledRowComplete()
        {
            if ((base.width * 1.0) / base.height < (7.0 / (3.0 * Math.Sqrt(3))))
            {
                return true;
            }
            return false;
        }

		/// <summary>
		/// Side length that makes the grid fill its constraining dimension: the width spans 1.5c +
		/// 0.5 sides and the height spans √3/2 × (r + 1) sides. For w = 1000 and c = 2 the width
		/// branch gives 1000 / 3.5 ≈ 285.7; for h = 800 and r = 3 the height branch gives 1600 /
		/// (1.732 × 4) ≈ 230.9.
		/// </summary>
		public double sideLengthWidth(double w, double h)
        {
			// With no grid there is no divisor to use, so zero is returned and every border,
			// corner and vertex size derived from it collapses to zero.
			if (rowCount == 0 || columnCount == 0)
			{
				return 0;
			}
            if (filledRowComplete())
            {
                return (w * 1.0) / (1.5 * (double) columnCount + 0.5); // side length = collage width / (1.5 c + 0.5)
            }
            else
            {
				return (h * 2.0) / ((double) Math.Sqrt(3) * (double)(1 + rowCount));
            }
        }

		// Returns width of border (in terms of W)
		public double getBorderWidthForCollageWidth(double w, double h)
		{
			// Spacing is a fraction of the side, so the border scales with the grid; with the
			// default 6/100 and a side of 285.7 it is about 17.1.
			return sideLengthWidth(w, h) * spacing;
		}

		public double getRoundedCornerWidthForCollageWidth(double w, double h)
		{
			// The corner radius also scales with the side; the default 0.0 makes
			// getBezierPathBorderWidth produce sharp corners.
			return sideLengthWidth(w, h) * cornerRadiusSize;
		}

        // Every time increase count till possible position count is equal or greater than the image count
        public void increasePossiblePosCount()
        {
            // Each call adds one line along the fitted dimension and then fills the other
            // dimension, so callers loop until possibleNumberOfPos is large enough. For a 1000 by
            // 1000 collage: columns 2, side 285.7, and each row adds 247.4 of height, so rows stop
            // at r = 3 (4 × 247.4 = 989.7), for a capacity of 3.
            if (filledRowComplete())
            {
                // Increase the column count first
                if (columnCount == 0)
                {
                    // Starting grid; the row loop below extends it at once.
                    columnCount = 2;
                    rowCount = 2;
                }
                else
                {
                    columnCount += 1;
                }
                // The side is recomputed for the new column count. Because sl × √3/2 × (2 +
                // rowCount) is the height of the grid with one more row, rows are added only while
                // that taller grid still stays below the collage height.
                double sl = sideLengthWidth(width, height);
                while ( (sl * 0.5 * Math.Sqrt(3) * (2 + rowCount)) < height) // how much height is covered || must be >= heightOfPanel
                {
                    // Increase the row count
                    rowCount += 1;
                }
            }
            else
            {
                // Increase the row count first
                if (rowCount == 0)
                {
                    // Starting grid for the height-fitted case; columns are then added to fill the
                    // width.
                    rowCount = 2;
                    columnCount = 2;
                }
                else
                {
                    rowCount += 1;
                }
                // The side comes from the height and the new row count; 2 + 1.5c sides is the grid
                // width with one more column, so a column is added only while that wider grid
                // stays below the collage width.
                double sl = sideLengthWidth(width, height);
                while ((2.0 * sl + 1.5 * columnCount * sl) < width) // how much width is covered
                {
                    // Increase the column count
                    columnCount += 1;
                }
            }
        }

        /// <summary>
        /// Counts valid cells. An even column holds the even rows 0, 2, 4 and so on, which is (r +
        /// 1) / 2 of them, and an odd column holds the odd rows, r / 2 of them; for r = 5 and c = 4
        /// that is 3 + 2 + 3 + 2 = 10.
        /// </summary>
        public int possibleNumberOfPos()
        {
            if (rowCount == 0 || columnCount == 0)
            {
                return 0;
            }
            int count = 0;
            for (int i = 0; i < columnCount; i++)
            {
                if (i % 2 == 0)
                {
                    // Even column
                    count += (rowCount + 1) / 2;
                }
                else
                {
                    // Odd column
                    count += rowCount / 2;
                }
            }
            return count;
        }

        // Essentially returns a row and column pos where a picture should go next
        // result.X = row index
        // result.Y = column index
        public Point findNextPosToFill()
        {
            // An empty layout has no neighbours to grow from, so a random seed cell is chosen
            // instead.
            bool filledCollageIsEmpty = false;
            if (picturePositions.Count <= 0)
            {
                filledCollageIsEmpty = true;
            }

            if (filledCollageIsEmpty)
            {
                // Collage is empty simply return random positions
                int randRow = (UtilityFunctions.nextRandom() % rowCount);
                // The column must share the row's parity: the even pick is 2k and the odd pick 2k
                // + 1, with k below columnCount / 2. For columnCount = 5 the even choices are 0
                // and 2 and the odd ones 1 and 3.
                int randCol = 0;
                if (randRow % 2 == 0)
                {
                    // Row is an even index row so pick any even column (ie ... column index is also even index)
                    randCol = (UtilityFunctions.nextRandom() % (columnCount / 2) * 2);
                }
                else
                {
                    // Row is an odd index row so pick any odd column (ie ... column index is also odd index)
                    randCol = (UtilityFunctions.nextRandom() % (columnCount / 2) * 2 + 1);
                }
                return new Point(randRow, randCol);
            }

            // If not filled collage pick a random position from already filled position's empty neighbour
            ArrayList emptyArray = new ArrayList();
            // Every placed cell adds its own free neighbours. A free cell that borders several
            // placed cells is listed once for each of them, which makes it more likely to be
            // picked, and every pick stays adjacent to the existing cluster.
            foreach (HexagonPosition holderPosition in picturePositions)
            {
                emptyArray.AddRange(hasEmptyNeighbourRowIndex(holderPosition.rowIndex, holderPosition.colIndex));
            }
            // Needs at least one free neighbour in the list, because the modulo divides by its
            // count.
            return (Point)emptyArray[UtilityFunctions.nextRandom() % emptyArray.Count];
        }

        // Returns true if a holder(texture) is already inhabiting this rowIndex, colIndex pos
        public bool isOccupiedRowIndex(int rowIn, int colIn)
        {
            // Linear scan over the placed positions; the neighbour search calls it up to six times
            // per placed cell.
            foreach (HexagonPosition holderPosition in picturePositions)
            {
                if (holderPosition.rowIndex == rowIn && holderPosition.colIndex == colIn)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Duplicate check for one neighbour list, with the row in X and the column in Y.
        /// </summary>
        public bool containsPointRowIndex(int rowIn, int colIn, ArrayList emptyArray)
        {
            foreach (Point pointIn in emptyArray)
            {
                if (pointIn.X == rowIn && pointIn.Y == colIn)
                {
                    return true;
                }
            }
            return false;
        }

        // Returns a list of empty neighbours (ie ... unoccupied index position)
        // Imp ... +-1 along rows determines neighbours
        public ArrayList hasEmptyNeighbourRowIndex(int rowIn, int colIn)
        {
            var emptyNeighbours = new ArrayList();

            // Because rows are half a hexagon tall, the six neighbours are the diagonals at row ±1
            // and column ±1 and the cells straight above and below at row ±2 in the same column.
            // They are checked in the order upper left, above, upper right, lower right, below,
            // lower left, and each must be in bounds with matching parity, unoccupied and not yet
            // listed.
            int tempRow = rowIn - 1;
            int tempCol = colIn - 1;
            if (isValidPosRowIndex(tempRow, tempCol) && !isOccupiedRowIndex(tempRow, tempCol) && !containsPointRowIndex(tempRow, tempCol, emptyNeighbours))
            {
                emptyNeighbours.Add(new Point(tempRow, tempCol));
            }

            // Straight above: two half-rows up, same column.
            tempRow = rowIn - 2;
            tempCol = colIn + 0;
            if (isValidPosRowIndex(tempRow, tempCol) && !isOccupiedRowIndex(tempRow, tempCol) && !containsPointRowIndex(tempRow, tempCol, emptyNeighbours))
            {
                emptyNeighbours.Add(new Point(tempRow, tempCol));
            }


            tempRow = rowIn - 1;
            tempCol = colIn + 1;
            if (isValidPosRowIndex(tempRow, tempCol) && !isOccupiedRowIndex(tempRow, tempCol) && !containsPointRowIndex(tempRow, tempCol, emptyNeighbours))
            {
                emptyNeighbours.Add(new Point(tempRow, tempCol));
            }

            tempRow = rowIn + 1;
            tempCol = colIn + 1;
            if (isValidPosRowIndex(tempRow, tempCol) && !isOccupiedRowIndex(tempRow, tempCol) && !containsPointRowIndex(tempRow, tempCol, emptyNeighbours))
            {
                emptyNeighbours.Add(new Point(tempRow, tempCol));
            }

            tempRow = rowIn + 2;
            tempCol = colIn + 0;
            if (isValidPosRowIndex(tempRow, tempCol) && !isOccupiedRowIndex(tempRow, tempCol) && !containsPointRowIndex(tempRow, tempCol, emptyNeighbours))
            {
                emptyNeighbours.Add(new Point(tempRow, tempCol));
            }

            tempRow = rowIn + 1;
            tempCol = colIn - 1;
            if (isValidPosRowIndex(tempRow, tempCol) && !isOccupiedRowIndex(tempRow, tempCol) && !containsPointRowIndex(tempRow, tempCol, emptyNeighbours))
            {
                emptyNeighbours.Add(new Point(tempRow, tempCol));
            }

            // Empty when every in-grid neighbour is already occupied.
            return emptyNeighbours;
        }

        // Only filled hexagonal rows allow for valid position placement
        public bool isValidPosRowIndex(int rowIn, int colIn)
        {
            // row number is valid and col number is valid
            if (rowIn < 0 || rowIn >= rowCount || colIn < 0 || colIn >= columnCount)
            {
                return false;
            }

            // Even rows must have even columns)
            // Odd rows must have odd columns)

            bool ir = (rowIn % 2 == 0);
            // Both parities must agree: (2, 4) and (3, 1) are cells, while (2, 1) lies between
            // hexagons.
            bool ic = (colIn % 2 == 0);

            if ((ir && ic) || (!ir && !ic))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hit test against each placed hexagon's border-inset outline with sharp corners. It
        /// returns the index in picturePositions of the first hexagon containing the point, or -1
        /// when none does; points in the spacing between cells hit nothing.
        /// </summary>
        public int ptLiesIn(Point point, double w, double h)
        {
			double bw = getBorderWidthForCollageWidth(w, h);

            for (var i = 0; i < picturePositions.Count; i++)
            {
                HexagonPosition holder = (HexagonPosition)picturePositions[i];
                if (holder.getBezierPathBorderWidth(bw, sideLengthWidth(w, h), 0.0, w, h, rowCount, columnCount).FillContains(point))
                {
                    return i;
                }
            }
            return -1;
        }

		/// <summary>
		/// Puts the pan and zoom handles beside the selected hexagon's centre, taken as the
		/// midpoint of opposite corners A and D. They go 80 and 120 to the right, each centred
		/// vertically on its image, unless the centre is within 160 of the right edge; then the
		/// same offsets go left, so with w = 1000 and a centre at x = 900 the top-left corners land
		/// at 820 and 780.
		/// </summary>
		public void setInitialPositionOfHoldersAsPerSelectedPicture(double w, double h)
        {
            // With no selection the previous handle positions stay as they are.
            if (selectedImagePosition < 0)
            {
                return;
            }

            HexagonPosition pos = (HexagonPosition)picturePositions[selectedImagePosition];

			ArrayList bVertices = pos.getBoundingVerticesSideLength(sideLengthWidth(w, h), w, h, rowCount, columnCount);
            Point a = (Point)bVertices[0];
            Point b = (Point)bVertices[3];
            Point position = new Point((a.X + b.X) / 2.0, (a.Y + b.Y) / 2.0);

            Point translatePos, zoomPos;
            if (position.X < w - 160)
            {
                translatePos = new Point(position.X + 80.0, position.Y - (translateHolderImage.Height / 2.0));
                zoomPos = new Point(position.X + 120.0, position.Y - (zoomHolderImage.Height / 2.0));
            }
            else
            {
                translatePos = new Point(position.X - 80.0, position.Y - (translateHolderImage.Height / 2.0));
                zoomPos = new Point(position.X - 120.0, position.Y - (zoomHolderImage.Height / 2.0));
            }

            positionOfTranslateHolder = translatePos;
            positionOfZoomHolder = zoomPos;
        }
        
        /// <summary>
        /// Writes the base properties first, then the grid size under its own keys; Dictionary.Add
        /// throws if a key is already present.
        /// </summary>
        public override Dictionary<object, object> addMyPropertiesTo(Dictionary<object, object> dict)
        {
            base.addMyPropertiesTo(dict);
            dict.Add("hxrc", this.rowCount);
            dict.Add("hxcc", this.columnCount);
            return dict;
        }

        /// <summary>
        /// The grid size is restored only where its key exists. Each value is unboxed as a long
        /// before narrowing to int, and unboxing needs that exact type.
        /// </summary>
        public override void setMyPropertiesFrom(Dictionary<object, object> dict)
        {
            base.setMyPropertiesFrom(dict);
            
            if (dict.ContainsKey("hxrc"))
                this.rowCount = (int)(long)dict["hxrc"];
            if (dict.ContainsKey("hxcc"))
                this.columnCount = (int)(long)dict["hxcc"];
        }

        /// <summary>
        /// Returns a HexagonPosition whose row and column indices stay at zero.
        /// </summary>
        public override Position getBrandNewPosition()
        {
            return new HexagonPosition();
        }

        /// <summary>
        /// Appends pictures without moving existing ones: the grid only grows, and each new picture
        /// takes a cell next to the current cluster. Only after that are the names added to images
        /// and the bitmaps to nsImages, so addedNsImages needs an entry for every name.
        /// </summary>
        public override void addPictures(ArrayList pictures, Dictionary<string, BitmapImage> addedNsImages)
        {
            removeAllSelections();

            if (pictures == null || pictures.Count == 0)
            {
                return;
            }

            // With nothing placed, the grid is reset so that its shape is fitted to the current
            // size from scratch.
            if (picturePositions.Count <= 0)
            { // base.picturePositions
                rowCount = 0;
                columnCount = 0;
            }

            // Capacity must cover the pictures already held plus the new ones; with 3 held and 4
            // added, growth goes on until at least 7 cells exist.
            int total = images.Count + pictures.Count; // base.images
            while (possibleNumberOfPos() < total)
            {
                increasePossiblePosCount();
            }

            foreach (string picIn in pictures)
            {
                // Each placement is added to the list before the next lookup, so later pictures
                // treat it as occupied and grow outward from it.
                Point nextPos = findNextPosToFill();
                HexagonPosition posInRect = new HexagonPosition(picIn, (int) nextPos.X, (int) nextPos.Y);
                picturePositions.Add(posInRect);
            }

            foreach (string picIn in pictures)
            {
                images.Add(picIn);
                nsImages[picIn] = addedNsImages[picIn];
            }
        }

        /// <summary>
        /// The indexes point into images and must be boxed ints. The caller's list is sorted in
        /// place so that its first and last entries bound the range check, and one out-of-range
        /// index abandons the whole call.
        /// </summary>
        public override void removePictures(ArrayList indexesArray)
        {
            removeAllSelections();

            if (indexesArray == null || indexesArray.Count == 0 || images == null || images.Count <= 0)
            {
                return;
            }
            indexesArray.Sort();
            if ((int)indexesArray[0] >= images.Count || (int)indexesArray[indexesArray.Count - 1] >= images.Count)
            {
                return;
            }

            // Names are captured before any removal, because removing from images shifts the later
            // indexes.
            ArrayList imagesToDelete = new ArrayList();
            foreach (int index in indexesArray)
            {
                imagesToDelete.Add(images[index]);
            }

            foreach (string picIn in imagesToDelete)
            {
                HexagonPosition holderToRemove = null;
                // Each pass removes one position whose picture is any of the names being deleted,
                // until none is left, so the first outer iteration already clears the positions of
                // all of them. The grid keeps its size afterwards.
                do
                {
                    holderToRemove = null;
                    foreach (HexagonPosition holder in picturePositions)
                    {
                        if (imagesToDelete.Contains(holder.picture))
                        {
                            holderToRemove = holder;
                            break;
                        }
                    }
                    if (holderToRemove != null)
                    {
                        picturePositions.Remove(holderToRemove);
                    }
                } while (holderToRemove != null);

                images.Remove(picIn);
                nsImages.Remove(picIn);
            }
        }

        /// <summary>
        /// Builds the picture layer as a new visual added to containerVisual. With actual true it
        /// renders at quality bias without selection outlines, drag previews or handles; with
        /// actual false it draws the interactive screen view.
        /// </summary>
        public override void drawYourPicturePatternOnCurrentContextInWidth(ContainerVisual containerVisual, double w, double h, bool actual = false)
        {
			if (picturePositions.Count <= 0)
            {
                return;
            }

            ContainerVisual main = new ContainerVisual();

            if (drawShadow)
            {
                DropShadowEffect myDropShadowEffect = new DropShadowEffect();
                myDropShadowEffect.BlurRadius = shadowBlur * 30.0 * (w / 2400.0);
                myDropShadowEffect.Opacity = 0.7;

                // The shadow offset and blur are scaled by w / 2400 and by 30, so they stay in
                // proportion to the drawn width. With shadowX = shadowY = 1 at w = 2400 the offset
                // is (30, 30), which gives a direction of 45 degrees and a depth of about 42.4.
                double shadowXInPoints = shadowX * (w / 2400.0) * 30.0;
                double shadowYInPoints = shadowY * (w / 2400.0) * 30.0;
                
                myDropShadowEffect.Direction = (Math.Atan2(shadowYInPoints, shadowXInPoints) * 180.0 / Math.PI);
                myDropShadowEffect.ShadowDepth = (Math.Sqrt((shadowXInPoints * shadowXInPoints) + (shadowYInPoints * shadowYInPoints)));

                if (actual)
                {
                    // Higher Bias -> Looks better but is slower --> IMP use in save
                    myDropShadowEffect.RenderingBias = RenderingBias.Quality;
                }
                else
                {
                    // Lower Bias -> Looks less good but is faster
                    myDropShadowEffect.RenderingBias = RenderingBias.Performance;
                }

                // The effect is set on main as a whole, so all hexagons cast one shared shadow.
                main.Effect = myDropShadowEffect;
            }

            // All geometry here comes from w and h rather than the stored size, so the same layout
            // scales to any output size.
            double cornerSize = getRoundedCornerWidthForCollageWidth(w, h);
            double borderW = getBorderWidthForCollageWidth(w, h);
            double dimm = 1.0;
            double sideLength = sideLengthWidth(w, h);

            if (selectedImagePosition >= 0)
            {
                // While panning or zooming on screen, the whole selected image is drawn unclipped
                // first, and dimm drops to 0.2 for the cells drawn after it.
                if (translating || zooming)
                {
                    if (!actual)
                    { //Imp
                        HexagonPosition holderPosition = (HexagonPosition)picturePositions[selectedImagePosition];
						
						Rect drawRect = holderPosition.getDrawRectBorderWidth(borderW, sideLength, w, h, rowCount, columnCount);
						this.drawFullImage1(main, getNsImage(holderPosition.picture, actual), drawRect, holderPosition.panZoomValue);
						
                        dimm = 0.2;
                    }
                }
            }

			Rect selected = new Rect(); // useless but satisfies wierd C# string value unassigned errors
			

			for (int i = 0; i < picturePositions.Count; i++)
			{
				HexagonPosition holderPosition = (HexagonPosition)picturePositions[i];
				
				// Each cell is clipped to its rounded, border-inset outline, and its image fills
				// the bounding rectangle of the inset corners, so the image reaches the hexagon's
				// edges and the clip trims the rest.
				Geometry bPath = holderPosition.getBezierPathBorderWidth(borderW, sideLength, cornerSize, w, h, rowCount, columnCount);
				
				DrawingVisual drawingVisual = new DrawingVisual();
				drawingVisual.Clip = bPath;
				
				Rect actualDrawRect = holderPosition.getDrawRectBorderWidth(borderW, sideLength, w, h, rowCount, columnCount);
				// On screen, the selected cell's own image is skipped during pan or zoom because
				// its full image was drawn above; a final render always draws it.
				if ((selectedImagePosition != i || (!translating && !zooming)) || actual)
				{
					this.drawNSImage1(drawingVisual, holderPosition.picture, actual, false, actualDrawRect, holderPosition.panZoomValue, dimm);
				}
				
				main.Children.Add(drawingVisual);
				// On screen the selected cell gets a white 2.5 outline with a blue 1.5 outline
				// over it, and its rectangle is kept for the drag preview below.
				if (!actual && selectedImagePosition == i)
				{
					selected = actualDrawRect;
					
					DrawingVisual drawingVisual1 = new DrawingVisual();
					using (DrawingContext drawingContext = drawingVisual1.RenderOpen())
					{
						drawingContext.DrawGeometry
						(
							null,
							new Pen
							(
								new SolidColorBrush
								(
									Color.FromArgb(255, 255, 255, 255)
								), 
								2.5
							),
							bPath
						);
						drawingContext.DrawGeometry
						(
							null,
							new Pen
							(
								new SolidColorBrush
								(
									Color.FromArgb(255, 0, 0, 255)
								), 
								1.5
							),
							bPath
						);
					}
					
					main.Children.Add(drawingVisual1);
				}
			}

			containerVisual.Children.Add(main);

			// Everything from here on is screen-only and is added straight to containerVisual, so
			// it paints above main and outside its shadow.
			if (selectedImagePosition >= 0 && !actual)
			{
				HexagonPosition holderPosition = (HexagonPosition)picturePositions[selectedImagePosition];

				if (dragging)
				{
					// Dragging a picture rather than a handle outlines every valid cell, occupied
					// or not, as a drop target. The selected image is then drawn shifted by the
					// drag offset.
					if (!translating && !zooming)
					{
						ContainerVisual bgMask = new ContainerVisual();

						for (int j = 0; j < rowCount; j++)
						{
							for (int k = 0; k < columnCount; k++)
							{
								bool ic = (j % 2 == 0);
								bool jc = (k % 2 == 0);
								
								if ((ic && jc) || (!ic && !jc))
								{
									HexagonPosition dummyPosition = new HexagonPosition(null, j, k);

									Geometry bPath = dummyPosition.getBezierPathBorderWidth(borderW, sideLength, 0.0, w, h, rowCount, columnCount);

									DrawingVisual drawingVisual = new DrawingVisual();
									using (DrawingContext drawingContext = drawingVisual.RenderOpen())
									{
										drawingContext.DrawGeometry
										(
											null,
											new Pen
											(
												new SolidColorBrush
												(
													Color.FromArgb(255, 255, 255, 255)
												), 
												4.0
											),
											bPath
										);

										drawingContext.DrawGeometry
										(
											null,
											new Pen
											(
												new SolidColorBrush
												(
													Color.FromArgb(80, 80, 80, 255)
												), 
												2.0
											),
											bPath
										);
									}

									bgMask.Children.Add(drawingVisual);
								}
							}
						}

						containerVisual.Children.Add(bgMask);

						// The offset is currentLocation minus initialLocation, the whole drag so
						// far; selected still holds the rectangle captured in the loop above.
						Rect fewRect = new Rect(selected.X + (currentLocation.X - initialLocation.X), selected.Y + (currentLocation.Y - initialLocation.Y), selected.Width, selected.Height);
						drawNSImage1(containerVisual, holderPosition.picture, actual, false, fewRect, holderPosition.panZoomValue, 0.7);
					}
				}

                // During a drag a handle is drawn only if it is the one being dragged, and it then
                // follows the pointer by the total offset. Its stored position changes only when
                // setInitialPositionOfHoldersAsPerSelectedPicture runs again.
                if (!dragging || translating)
				{
					Point actualPosition = positionOfTranslateHolder;
					if (dragging && translating)
					{
						actualPosition.X += (currentLocation.X - initialLocation.X);
						actualPosition.Y += (currentLocation.Y - initialLocation.Y);
					}


                    // positionOfTranslateHolder corresponds to actual holder drawing position (position of top left corner where to paint)
                    
					DrawingVisual drawingVisual = new DrawingVisual();
					using (DrawingContext drawingContext = drawingVisual.RenderOpen())
					{
						drawingContext.DrawImage(translateHolderImage, new Rect(actualPosition.X, actualPosition.Y, translateHolderImage.Width, translateHolderImage.Height));
					}
					
					containerVisual.Children.Add(drawingVisual);
				}

                if (!dragging || zooming)
                {
                    Point actualPosition = positionOfZoomHolder;
					if (dragging && zooming)
					{
						actualPosition.X += (currentLocation.X - initialLocation.X);
						actualPosition.Y += (currentLocation.Y - initialLocation.Y);
					}

					DrawingVisual drawingVisual = new DrawingVisual();
                    using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                    {
                        drawingContext.DrawImage(zoomHolderImage, new Rect(actualPosition.X, actualPosition.Y, zoomHolderImage.Width, zoomHolderImage.Height));
                    }

                    containerVisual.Children.Add(drawingVisual);
                }
            }
        }

        /// <summary>
        /// Re-deals every picture in random order onto the current grid and keeps each picture's
        /// pan and zoom by matching names against the old positions. Unlike reputPicturesCompletely
        /// it does not reset the row and column counts, so the grid can only grow here.
        /// </summary>
        public override void shuffle()
        {
            removeAllSelections();

            if (picturePositions.Count <= 0)
            {
                return;
            }

            // The copy is needed because picturePositions is cleared before the new layout is
            // built.
            ArrayList oldPositions = new ArrayList();
            foreach (Position oldPos in picturePositions)
            {
                oldPositions.Add(oldPos);
            }

            picturePositions.Clear();
            int total = images.Count;
            while (possibleNumberOfPos() < total)
            {
                increasePossiblePosCount();
            }
            foreach (string picIn in getRandomArrayOfImages())
            {
                Point nextPos = findNextPosToFill();
                HexagonPosition positionInRect = new HexagonPosition(picIn, (int) nextPos.X, (int) nextPos.Y);
                foreach (HexagonPosition oldPos in oldPositions)
                {
                    // If a name appears in several old positions, the last match wins.
                    if (oldPos.picture.Equals(picIn))
                    {
                        positionInRect.panZoomValue = oldPos.panZoomValue;
                    }
                }
                picturePositions.Add(positionInRect);
            }
        }

        /// <summary>
        /// Maps the selected cell back to its index in images so that removal goes through
        /// removePictures; IndexOf finds the first equal name.
        /// </summary>
        public override void removeSelectedPicture()
        {
            if (selectedImagePosition >= 0)
            {
                int index = images.IndexOf(((HexagonPosition)picturePositions[selectedImagePosition]).picture);
                ArrayList indexesArray = new ArrayList();
                indexesArray.Add(index);
                removePictures(indexesArray);
                removeAllPictureSelections();
            }
        }

        public override void setSelectedPictureAsBackground()
        {
            if (selectedImagePosition >= 0)
            {
                string pictureToMakeBackground = ((HexagonPosition)picturePositions[selectedImagePosition]).picture;
                setBackgroundImageByPath(pictureToMakeBackground);
            }
        }

        /// <summary>
        /// Orientation 0 makes the collage landscape and 1 portrait by swapping width and height
        /// when needed. Only a swap triggers a full re-layout; other values just clear the
        /// selections.
        /// </summary>
        public override void setOrientation(int orientation)
        {
            removeAllSelections();

            if (orientation == 0)
            {
                if (height > width)
                {
                    int t = height;
                    height = width;
                    width = t;
                    this.reputPicturesCompletely();
                }
            }
            else if (orientation == 1)
            {
                if (height < width)
                {
                    int t = height;
                    height = width;
                    width = t;
                    this.reputPicturesCompletely();
                }
            }
        }

        /// <summary>
        /// A new size changes the fitted side length, so the whole layout is rebuilt.
        /// </summary>
        public override void setCollageSizeWidth(CollageSize newSize)
        {
            base.setCollageSizeWidth(newSize);
            this.reputPicturesCompletely();
        }

        /// <summary>
        /// Starts from an empty grid, so the rows and columns fit the current width and height.
        /// Pictures are then re-dealt in random order, and each keeps its pan and zoom by name.
        /// </summary>
        public void reputPicturesCompletely()
        {
            this.columnCount = 0;
            this.rowCount = 0;

            ArrayList oldPositions = new ArrayList();
            foreach (Position oldPos in picturePositions)
            {
                oldPositions.Add(oldPos);
            }

            picturePositions.Clear();
            int total = images.Count;
            while (possibleNumberOfPos() < total)
            {
                increasePossiblePosCount();
            }
            foreach (string picIn in getRandomArrayOfImages())
            {
                Point nextPos = findNextPosToFill();
                HexagonPosition positionInRect = new HexagonPosition(picIn, (int) nextPos.X, (int) nextPos.Y);
                foreach (HexagonPosition oldPos in oldPositions)
                {
                    if (oldPos.picture.Equals(picIn))
                    {
                        positionInRect.panZoomValue = oldPos.panZoomValue;
                    }
                }
                picturePositions.Add(positionInRect);
            }
        }

        /// <summary>
        /// Where the two handles overlap, a hit on the translate handle wins over the zoom handle.
        /// If no handle is hit, the press reselects the hexagon under the point, if any, and moves
        /// the handles to it.
        /// </summary>
        public override void mouseDownAtPictureLayer(OnScreenDrawingView onScreenDrawingView, Point point, double w, double h)
        {
            this.initialLocation = point;
            this.previousLocation = point;
            this.currentLocation = point;

            this.translating = false;
            this.zooming = false;

            if (selectedImagePosition >= 0)
            {
                Rect translationHolderPosition = new Rect(positionOfTranslateHolder.X, positionOfTranslateHolder.Y, translateHolderImage.Width, translateHolderImage.Height);
                if (translationHolderPosition.Contains(initialLocation))
                {
                    translating = true;
                    zooming = false;
                    onScreenDrawingView.Cursor = Cursors.Hand;
                }
                else
                {
                    Rect zoomHolderPosition = new Rect(positionOfZoomHolder.X, positionOfZoomHolder.Y, zoomHolderImage.Width, zoomHolderImage.Height);
                    if (zoomHolderPosition.Contains(initialLocation))
                    {
                        translating = false;
                        zooming = true;
                        onScreenDrawingView.Cursor = Cursors.Hand;
                    }
                }

            }
            if (!translating && !zooming)
            {
                // The previous picture selection is dropped through removeAllPictureSelections
                // before the hit test picks a new one.
                removeAllPictureSelections();
                int picPos = ptLiesIn(point, w, h);
                if (picPos >= 0)
                {
                    removeAllTextSelections();
                    selectedImagePosition = picPos;
                    setInitialPositionOfHoldersAsPerSelectedPicture(w, h);
                    onScreenDrawingView.Cursor = Cursors.Hand;
                }
            }

            // initialL keeps the zoom level at press time; zoom drags scale from it rather than
            // from the running value.
            if (selectedImagePosition >= 0)
            {
                Position position = (Position)picturePositions[selectedImagePosition];
                if (position.panZoomValue != null)
                {
                    initialL = position.panZoomValue.l;
                }
            }
        }

        /// <summary>
        /// Pan and zoom change only when the press began on a handle; a plain picture drag just
        /// updates currentLocation for the preview the draw method paints.
        /// </summary>
        public override void mouseDraggedAtPictureLayer(OnScreenDrawingView onScreenDrawingView, Point point, double w, double h)
        {
            this.dragging = true;
            this.previousLocation = this.currentLocation;
            this.currentLocation = point;

            // Translation and zoom here
            if (selectedImagePosition >= 0)
            {
				// Image pan zoom

				double borderW = getBorderWidthForCollageWidth(w, h);
				double sideLength = sideLengthWidth(w, h);

				HexagonPosition holder = (HexagonPosition)picturePositions[selectedImagePosition];

				Rect widgetSize = holder.getPositionRectSideLength(sideLength, w, h, rowCount, columnCount);

				// The image area is the hexagon's bounding rectangle shrunk by the border on every
				// side, and PanZoomPos works against this size.
				double widgetWidth = widgetSize.Width - (2.0 * borderW);
				double widgetHeight = widgetSize.Height - (2.0 * borderW);

				if (translating || zooming)
				{
					// Panning uses the step since the last event, so each call moves the image
					// only by the new movement.
					double xDiff = currentLocation.X - previousLocation.X;
					double yDiff = currentLocation.Y - previousLocation.Y;

					PanZoomPos panZoom = holder.panZoomValue;
					BitmapImage nsImage = nsImages[holder.picture];

					// A picture that was never panned or zoomed gets its starting PanZoomPos here,
					// and initialL is reset to that level.
					if (panZoom == null)
					{
						panZoom = PanZoomPos.getInitial(nsImage, widgetWidth, widgetHeight);
						initialL = panZoom.l;
					}

					// Check before hand if old zoom is not zoomed enough for new widget size - correct it then
					bool isFixed = panZoom.fixToNotOverflow(nsImage, widgetWidth, widgetHeight);
					// When fixToNotOverflow corrects the zoom, the baseline follows, so the next
					// zoom step starts from the corrected level.
					if (isFixed)
					{
						initialL = panZoom.l;
					}

					if (translating)
					{
						panZoom.translate(nsImage, widgetWidth, widgetHeight, xDiff, yDiff);
					}
					else if (zooming)
					{
						// getDistance between center and initialLocation --> A
						// getDistance between center and currentLocation --> B
						// factor = initialL * A / B
						// if (factor > 1.0) factor = 1.0;
						Rect drawRect = holder.getDrawRectBorderWidth(borderW, sideLength, w, h, rowCount, columnCount);
						Point center = new Point(drawRect.X + drawRect.Width / 2.0, drawRect.Y + drawRect.Height / 2.0);
						double initialDist = UtilityFunctions.distanceBetweenPt1(center, initialLocation);
						double currentDist = UtilityFunctions.distanceBetweenPt1(center, currentLocation);
						// Dragging away from the centre lowers l: with initialL = 0.8 and
						// distances of 50 at the press and 100 now, l becomes 0.4. Dragging back
						// inward raises it up to the 1.0 cap.
						double factor = (double)initialL * (initialDist / currentDist);
						if (factor > 1.0)
						{
							factor = 1.0;
						}
						panZoom.l = factor;
					}

					// If panZoom got messed somehow ... then again fix it
					isFixed = panZoom.fixToNotOverflow(nsImage, widgetWidth, widgetHeight);
					// The second correction keeps the result inside the widget. The object is then
					// stored back, which matters when it was newly created above.
					if (isFixed)
					{
						initialL = panZoom.l;
					}


					((Position)picturePositions[selectedImagePosition]).panZoomValue = panZoom;
				}


			}
        }

        /// <summary>
        /// Ends any drag. For a plain picture drag, dropping on another picture swaps the pictures
        /// and their pan-zoom values between the two cells, while dropping on an empty valid cell
        /// moves the selected position there; the handles are re-placed either way.
        /// </summary>
        public override void mouseUpAtPictureLayer(OnScreenDrawingView onScreenDrawingView, Point point, double w, double h)
        {
            this.dragging = false;
            this.previousLocation = this.currentLocation;
            this.currentLocation = point;

            if (selectedImagePosition >= 0)
            {
                onScreenDrawingView.Cursor = Cursors.Arrow;
                if (!translating && !zooming)
                {
                    int picPos = ptLiesIn(point, w, h);
                    // The positions stay in their cells and only their contents swap, so
                    // selectedImagePosition moves to picPos to keep the same picture selected.
                    if (picPos >= 0 && selectedImagePosition != picPos)
                    {
                        // Swap the positions
                        HexagonPosition posSelected = (HexagonPosition)picturePositions[selectedImagePosition];
                        HexagonPosition posFound = (HexagonPosition)picturePositions[picPos];

                        string temp = posSelected.picture;
                        PanZoomPos temp2 = posSelected.panZoomValue;

                        posSelected.picture = posFound.picture;
                        posSelected.panZoomValue = posFound.panZoomValue;

                        posFound.picture = temp;
                        posFound.panZoomValue = temp2;

                        this.selectedImagePosition = picPos;
                    }
                    else if (picPos < 0)
                    {
						// Empty valid cells are hit-tested with sharp-cornered outlines, and a hit
						// changes only the selected position's indices, so its picture and
						// pan-zoom go with it. A drop in the gaps between cells changes nothing.
						double borderW = getBorderWidthForCollageWidth(w, h);
						double sideLength = sideLengthWidth(w, h);

                        for (int i = 0; i < rowCount; i++)
                        {
                            for (int j = 0; j < columnCount; j++)
                            {
                                bool ic = (i % 2 == 0);
                                bool jc = (j % 2 == 0);

                                if ((ic && jc) || (!ic && !jc))
                                {
                                    if (isOccupiedRowIndex(i, j))
                                    {
                                        continue;
                                    }

                                    HexagonPosition hPos = new HexagonPosition(null, i, j);

									Geometry bPath = hPos.getBezierPathBorderWidth(borderW, sideLength, 0.0, w, h, rowCount, columnCount);
									
                                    bool contains = bPath.FillContains(point);
                                    if (contains)
                                    {
                                        // Change the position of the holder if hPos is not occupied
                                        HexagonPosition picPosition = (HexagonPosition)picturePositions[selectedImagePosition];
                                        picPosition.rowIndex = i;
                                        picPosition.colIndex = j;
                                    }
                                }
                            }
                        }
                    }
                }
                // Re-placing the handles also snaps a dragged handle back beside the selected
                // cell.
                this.setInitialPositionOfHoldersAsPerSelectedPicture(w, h);
            }

            // Cleared even when nothing is selected, so no pan or zoom carries into the next
            // press.
            this.translating = false;
            this.zooming = false;
        }
    }
}
