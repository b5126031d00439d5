/*
 * Places photo items as a random pile of circles. OnFirstItemsAdded copies the items and asks
 * BuildCirclePositions for one circle per item, in an area one unit wide and Height/Width tall. It
 * then sets each item's Spacing from the circle's radius and its Center with Y rescaled so both
 * coordinates lie in the unit range, and re-adds the items in their old order. GetShape reports
 * the Shape that most items share. The two setters change Shape and reset Placement and
 * SwitchHeight on each item they change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Newtonsoft.Json.Linq;

namespace Collage
{

    #region Class CirclePileLayout

    internal class CirclePileLayout : PhotoArrangement
    {

        #region Constructor

        public CirclePileLayout()
        {
            Caption = "circlepile";
            BorderColor = Color.FromArgb(255, 255, 255, 255);
        }

        #endregion Constructor

        #region Private methods

        /// <summary>
        /// Shape reported when there are no items.
        /// </summary>
        private OffsetIndex getDefaultContainerType()
        {
            return OffsetIndex.Zero;
        }

        #endregion Private methods

        #region Methods overridden

        public override bool CanResizeWidth()
        {
            return true;
        }

        public override bool CanResizeHeight()
        {
            return true;
        }

        public override bool HasCustomGeometry()
        {
            return false;
        }

        public override double GetInitialAngle()
        {
            return 0.0;
        }

        /// <summary>
        /// Counts items per Shape, then keeps the first entry in dictionary enumeration order whose
        /// count beats the running maximum; on a tie, the Shape met first during enumeration wins.
        /// </summary>
        public override OffsetIndex GetShape()
        {
            if (PhotoItems.Count > 0)
            {
                Dictionary<OffsetIndex, int> contTypeToCountMap = new Dictionary<OffsetIndex, int>();
                foreach (PipeSection contentViewHolder in PhotoItems)
                {
                    int count = 1;
                    if (contTypeToCountMap.ContainsKey(contentViewHolder.Shape))
                    {
                        count = 1 + contTypeToCountMap[contentViewHolder.Shape];
                    }
                    contTypeToCountMap[contentViewHolder.Shape] = count;
                }
                int maxCount = 0;
                OffsetIndex maxOccurringContainerType = getDefaultContainerType();
                foreach (KeyValuePair<OffsetIndex, int> kvp in contTypeToCountMap)
                {
                    if (contTypeToCountMap[kvp.Key] > maxCount)
                    {
                        maxCount = contTypeToCountMap[kvp.Key];
                        maxOccurringContainerType = kvp.Key;
                    }
                }
                return maxOccurringContainerType;
            }
            return getDefaultContainerType();
        }

        /// <summary>
        /// HasCustomGeometry returns false for this layout, and this method always throws.
        /// </summary>
        public override Geometry CreateCustomGeometry(Rect rect, double borderWidth)
        {
            throw new Exception("getBorderEnclosingPathForDrawingRect called in AdvancedShapePileCollage");
        }

        public override Dictionary<Object, Object> WriteSaveData(Dictionary<Object, Object> layoutMap2, bool flowLayout)
        {
            // Nothing beyond the base data is written; the same map is returned.
            base.WriteSaveData(layoutMap2, flowLayout);

            return layoutMap2;
        }

        public override void ReadSaveData(Dictionary<Object, Object> layoutMap2)
        {
            base.ReadSaveData(layoutMap2);
        }

        public override void OnFirstItemsAdded()
        {
            if (PhotoItems.Count > 0)
            {
                ClearSelection();
                // The items are copied before PhotoItems is cleared, because the loop below
                // refills PhotoItems from this copy.
                ArrayList contentViewStackCopy = new ArrayList();
                foreach (PictureItem contentViewHolder in PhotoItems)
                {
                    contentViewStackCopy.Add(contentViewHolder);
                }
                int contentCount = contentViewStackCopy.Count;

                // Width is normalized to 1 and height to the aspect ratio, so an 800 x 400 layout
                // uses a 1 x 0.5 area.
                ArrayList offsetList = BuildCirclePositions(0, 0, 1, Height * 1.0 / Width, contentCount);

                PhotoItems.Clear();

                int i = 0;
                for (; i < contentCount; i++)
                {
                    CircleSpot offset = (CircleSpot)offsetList[i];
                    PipeSection contentViewHolder = (PipeSection)contentViewStackCopy[i];
                    double extraScaleFactor = offset.Radius;
                    // For wider-than-tall images the radius is multiplied by the aspect ratio, so
                    // radius 0.2 with aspect 1.5 gives Spacing 0.3. Square or tall images keep the
                    // radius.
                    if (1.0 < GetAspectRatio(contentViewHolder))
                    {
                        extraScaleFactor = extraScaleFactor * GetAspectRatio(contentViewHolder);
                    }
                    contentViewHolder.Spacing = extraScaleFactor;
                    // Y was computed in [0, Height/Width], so multiplying by Width/Height maps it
                    // back to [0, 1]. In an 800 x 400 layout, y 0.25 becomes 0.5.
                    contentViewHolder.Center = new Point(offset.X, offset.Y * (Width * 1.0 / Height));
                    PhotoItems.Add(contentViewHolder);
                }
            }
        }

        /// <summary>
        /// Recursively halves the area along its longer side, dividing count into about two thirds
        /// and the rest, until each cell holds one circle. Positions come back depth-first, first
        /// half before second. A count of zero or less returns an empty list.
        /// </summary>
        public ArrayList BuildCirclePositions(double offx, double offy, double w, double h, int count)
        {
            ArrayList ret = new ArrayList();

            if (count > 0)
            {

                if (count == 1)
                {
                    // The radius is 0.85 of the cell's shorter side, so neighbouring circles can
                    // overlap.
                    double radius = ((h < w) ? (h * 0.85) : (w * 0.85));
                    double centerx = offx + w / 2;
                    double centery = offy + h / 2;

                    if (h < w)
                    {
                        // The center slides randomly along the longer axis, staying half the short
                        // side from each end. In a 1 x 0.5 cell, x ranges from 0.25 to 0.75.
                        centerx = (offx + (h / 2)) + ((w - h) * GeometryHelper.RandomDouble());
                    }
                    else
                    {
                        centery = (offy + (w / 2)) + ((h - w) * GeometryHelper.RandomDouble());
                    }

                    CircleSpot circlePos = new CircleSpot(centerx, centery, radius);

                    ret.Add(circlePos);
                }
                else
                {
                    // Count 5 gives 3 and 2, and count 2 gives 1 and 1. For any count of two or
                    // more both parts are at least one, so the recursion always ends.
                    int quot = 2 * count / 3;
                    int rem = count - quot;

                    // Half the time the larger part goes to the second half instead.
                    if (GeometryHelper.RandomDouble() < 0.5)
                    {
                        int tmp = quot;
                        quot = rem;
                        rem = tmp;
                    }

                    // Taller cells split into top and bottom; square or wider cells split into
                    // left and right.
                    if (h > w)
                    {
                        ret.AddRange(BuildCirclePositions(offx, offy, w, h / 2, quot));
                        ret.AddRange(BuildCirclePositions(offx, offy + h / 2, w, h / 2, rem));
                    }
                    else
                    {
                        ret.AddRange(BuildCirclePositions(offx, offy, w / 2, h, quot));
                        ret.AddRange(BuildCirclePositions(offx + w / 2, offy, w / 2, h, rem));
                    }
                }
            }

            return ret;
        }

        public void SetSelectedItemColor(OffsetIndex shape)
        {
            // Does nothing without a selection. An item already in the requested shape keeps its
            // Placement and SwitchHeight.
            if (SelectedImageIndex >= 0)
            {
                PipeSection contentViewHolder = (PipeSection)PhotoItems[SelectedImageIndex];
                if (contentViewHolder.Shape != shape)
                {
                    contentViewHolder.Shape = shape;
                    contentViewHolder.Placement = null;
                    contentViewHolder.SwitchHeight = -1.0;
                }
            }
        }

        public void SetAllItemColors(OffsetIndex shape)
        {
            // Applies the same reset as SetSelectedItemColor to each item whose Shape differs.
            foreach (PipeSection contentViewHolder in PhotoItems)
            {
                if (contentViewHolder.Shape != shape)
                {
                    contentViewHolder.Shape = shape;
                    contentViewHolder.Placement = null;
                    contentViewHolder.SwitchHeight = -1.0;
                }
            }
        }

        #endregion Methods overridden
    }
    #endregion Class
}
