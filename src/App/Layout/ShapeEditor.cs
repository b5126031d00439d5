/*
 * Splits a canvas into ShapeItem elements, fills them with named images, and draws them with their
 * edit handles into WPF visuals. LoadItems and ClearSelection create elements in one of two ways.
 * Each either starts a new element from four table-constant corner points, or splits the element
 * that FindPeakIndex picks using BuildCurvePoints; RefreshLabels then hands out file names again.
 * The extent helpers scale GetMinimumValue by OffsetX, OffsetY or Opacity, and hit testing,
 * rendering and handle placement all use them. The mouse handlers share Cursor, ActiveElement,
 * TopLeft/TopRight, Rotation and State; OnMouseUp compares against the State that OnMouseDown
 * stored.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
namespace App.Layout
{
    /// <summary>
    /// Elements is read as ShapeItem in almost every method here, through casts and typed foreach
    /// loops, so it must hold ShapeItem objects; CreateElement and the constructors used in
    /// LoadItems and ClearSelection supply them.
    /// </summary>
    class ShapeEditor: CanvasTool
    {
        #region Constructors

        /// <summary>
        /// Title and IsFlipped are read from the string and constant tables when the tool is built.
        /// IsFlipped later decides whether RenderLayer adds a drop shadow to the whole layer.
        /// </summary>
        public ShapeEditor()
        {
            Title = StringTable.GetString(10723);
            // Any nonzero table value turns IsFlipped on.
            IsFlipped = ConstantTable.GetInt(25540) != 0;
        }

        #endregion // Constructors

        #region Extracted Properties

        //...........................................................................

        public void SetCaption(
            string caption)
        {
        }

        //...........................................................................

        public Rect ComputeImageRect(
            Rect bounds)
        {
            throw InstanceHolder25.Call(StringTable.GetString(30934));
        }

        //...........................................................................

        public virtual int FindPeakIndex()
        {
            // With too few elements by this threshold test there is nothing to compare, and the
            // method returns a table constant instead of a position; callers treat a value below
            // their own threshold as "no element to split".
            if (StaticHolder10.Invoke(Elements) <= ConstantTable.GetInt(24556))
                return ConstantTable.GetInt(24560);
            // r tracks the position of the best element found so far and starts at the
            // table-constant position whose measure seeds r1.
            int r = ConstantTable.GetInt(24564);
            ShapeItem r0 =
                (ShapeItem) StaticHolder65.Invoke(Elements,
                    ConstantTable.GetInt(24568));
            // LastTicks and CreatedTicks fill the two size slots of GetMeasures here, the same
            // slots GetMinimumValue fills with width and height. SingletonHolder87 picks one value
            // out of the result using a table string key.
            double r1 = SingletonHolder87.Invoke(r0.GetMeasures(
                LastTicks,
                CreatedTicks), StringTable.GetString(31041));
            for (int r2 = ConstantTable.GetInt(24572); r2 < StaticHolder10.Invoke(Elements);
                r2 += ConstantTable.GetInt(24576))
            {
                r0 = (ShapeItem) StaticHolder65.Invoke(Elements,
                    r2);
                double r3 = SingletonHolder87.Invoke(r0.GetMeasures(
                    LastTicks,
                    CreatedTicks), StringTable.GetString(31041));
                // The comparison is strict, so ties keep the earlier position: measures 4, 7, 7
                // leave r at the first 7.
                if (r3 > r1)
                {
                    r1 = r3;
                    r = r2;
                }
            }
            return r;
        }

        //...........................................................................

        public ArrayList BuildCurvePoints(
            int index)
        {
            // The element at index is reshaped in place below, and the returned list holds the
            // points for a second element. Together the two pieces cover the old shape.
            ShapeItem r0 =
                (ShapeItem) StaticHolder65.Invoke(Elements,
                    index);
            // Because % and / share precedence and group left to right, this is base +
            // (NextRandom() % m) / d: the integer remainder becomes a fraction through the double
            // divisor. C# % keeps the sign of the dividend, so a negative NextRandom result moves
            // r1 below the base.
            double r1 = ConstantTable.GetDouble(24580) + Logger.NextRandom() % ConstantTable.GetInt(24588) / ConstantTable.GetDouble(24592);
            // r2 is drawn the same way with its own constants, so the two cut points along
            // opposite edges vary independently.
            double r2 = ConstantTable.GetDouble(24600) + Logger.NextRandom() % ConstantTable.GetInt(24608) / ConstantTable.GetDouble(24612);
            // The cast to int drops any fraction of the measure before the divisibility test
            // below.
            int r5 = (int)     SingletonHolder87.Invoke(r0.GetMeasures(
                LastTicks, CreatedTicks), StringTable.GetString(31056)); // edgeCount

            // The four corners are read from r0.Points at fixed table positions, so the element
            // must have at least that many points.
            Point r6 = (Point) StaticHolder65.Invoke(r0.Points,
                ConstantTable.GetInt(24620));
            Point r7 = (Point) StaticHolder65.Invoke(r0.Points,
                ConstantTable.GetInt(24624));
            Point r8 = (Point) StaticHolder65.Invoke(r0.Points,
                ConstantTable.GetInt(24628));
            Point r9 = (Point) StaticHolder65.Invoke(r0.Points,
                ConstantTable.GetInt(24632));

            Point r10 = new Point(), r11 = new Point();

            ArrayList r3_1;
            ArrayList r3_2;

            // The divisibility test picks the cut direction. When r5 is a multiple of the table
            // constant, the cut joins a point on edge r6–r7 to a point on edge r8–r9. Otherwise it
            // joins edge r7–r8 to edge r9–r6.
            if (r5 % ConstantTable.GetInt(24636) == 0)
            {
                // r10 blends the coordinates of r6 and r7, weighting r6 by r1 and r7 by a table
                // constant minus r1. Both components are computed the same way and then written
                // into r10 through SingletonHolder37.
                SingletonHolder37.Call(ref r10,
                    StaticHolder54.Call(ref r6) * r1 + StaticHolder54.Call(ref r7) *
                    (ConstantTable.GetDouble(24640) - r1),
                    SingletonHolder68.Call(ref r6) * r1 + SingletonHolder68.Call(ref r7) *
                    (ConstantTable.GetDouble(24648) - r1));
                // r11 is the matching blend of r8 and r9, weighted by r2.
                SingletonHolder37.Call(ref r11,
                    StaticHolder54.Call(ref r8) * r2 + StaticHolder54.Call(ref r9) *
                    (ConstantTable.GetDouble(24656) - r2),
                    SingletonHolder68.Call(ref r8) * r2 + SingletonHolder68.Call(ref r9) *
                    (ConstantTable.GetDouble(24664) - r2));

                // The kept half is r6, r10, r11, r9. Writing it into r0.Points before returning
                // means the chosen element shrinks even though the caller only sees the other
                // half.
                r3_1 = new ArrayList();
                int r12 = ServiceHolder50.Invoke(r3_1,
                    r6);
                int r13 = ServiceHolder50.Invoke(r3_1,
                    r10);
                int r14 = ServiceHolder50.Invoke(r3_1,
                    r11);
                int r15 = ServiceHolder50.Invoke(r3_1,
                    r9);
                r0.Points = r3_1;

                // The returned half is r10, r7, r8, r11. It shares both cut points with the kept
                // half, so the two pieces meet exactly along the cut.
                r3_2 = new ArrayList();
                ServiceHolder50.Invoke(r3_2,
                    r10);
                int r16 = ServiceHolder50.Invoke(r3_2,
                    r7);
                int r17 = ServiceHolder50.Invoke(r3_2,
                    r8);
                int r18 = ServiceHolder50.Invoke(r3_2,
                    r11);

                return r3_2;
            }

            Point r19 = new Point();
            // In this direction, r19 blends r7 and r8 by r1, and r20 blends r9 and r6 by r2.
            SingletonHolder37.Call(ref r19,
                StaticHolder54.Call(ref r7) * r1 + StaticHolder54.Call(ref r8) *
                (ConstantTable.GetDouble(24672) - r1),
                SingletonHolder68.Call(ref r7) * r1 + SingletonHolder68.Call(ref r8) *
                (ConstantTable.GetDouble(24680) - r1));
            Point r20 = new Point();
            SingletonHolder37.Call(ref r20,
                StaticHolder54.Call(ref r9) * r2 + StaticHolder54.Call(ref r6) *
                (ConstantTable.GetDouble(24688) - r2),
                SingletonHolder68.Call(ref r9) * r2 + SingletonHolder68.Call(ref r6) *
                (ConstantTable.GetDouble(24696) - r2));

            // The kept half is r6, r7, r19, r20, and it replaces r0.Points.
            ArrayList r3 = new ArrayList();
            int r21 = ServiceHolder50.Invoke(r3,
                r6);
            int r22 = ServiceHolder50.Invoke(r3,
                r7);
            ServiceHolder50.Invoke(r3,
                r19);
            ServiceHolder50.Invoke(r3,
                r20);
            r0.Points = r3;

            // The returned half is r8, r9, r20, r19, which again shares both cut points with the
            // kept half.
            ArrayList r23 = new ArrayList();
            int r24 = ServiceHolder50.Invoke(r23,
                r8);
            int r25 = ServiceHolder50.Invoke(r23,
                r9);
            int r26 = ServiceHolder50.Invoke(r23,
                r20);
            ServiceHolder50.Invoke(r23,
                r19);
            return r23;
        }

        //...........................................................................

        public double GetMinimumValue(
            double width,
            double height)
        {
            // With too few elements, a table constant is returned in place of a measured minimum.
            // All three extent helpers inherit this value.
            if (StaticHolder10.Invoke(Elements) <= ConstantTable.GetInt(24704))
                return ConstantTable.GetDouble(24708);
            ShapeItem r0 =
                (ShapeItem) StaticHolder65.Invoke(Elements,
                    ConstantTable.GetInt(24716));
            double r1 = SingletonHolder87.Invoke(r0.GetMeasures(
                width,
                height), StringTable.GetString(31073));
            // The loop covers every element, including the seed, so the seed is compared with
            // itself without changing r1. The strict < keeps the first minimum: measures 3, 1, 2
            // give 1.
            foreach (ShapeItem r2 in Elements)
            {
                double r3 = SingletonHolder87.Invoke(r2.GetMeasures(
                    width,
                    height), StringTable.GetString(31073));
                if (r3 < r1)
                    r1 = r3;
            }

            return r1;
        }

        //...........................................................................

        public double GetLeftExtent(
            double width,
            double height)
        {
            // Each extent rescans all of Elements through GetMinimumValue, so callers that need
            // several extents pay for one scan each.
            return GetMinimumValue(
                width,
                height) *
                   ConstantTable.GetDouble(24720) * OffsetX;
        }

        //...........................................................................

        public double GetRightExtent(
            double width,
            double height)
        {
            return GetMinimumValue(
                width,
                height) *
                   ConstantTable.GetDouble(24728) * OffsetY;
        }

        //...........................................................................

        public double GetMidExtent(
            double width,
            double height)
        {
            return GetMinimumValue(
                width,
                height) * Opacity;
        }

        //...........................................................................

        public int HitTestGeometry(
            Point point,
            double width,
            double height)
        {
            // The left extent is computed once and shared by every element's geometry during the
            // scan.
            double r0 = GetLeftExtent(
                width,
                height);
            int r1 = ConstantTable.GetInt(24736);
            // Elements are tested in list order and the first hit wins, so where shapes overlap
            // the earlier element is picked.
            while (r1 < StaticHolder10.Invoke(Elements))
            {
                ShapeItem r2 =
                    (ShapeItem) StaticHolder65.Invoke(Elements, r1);
                // A table constant goes in the fourth geometry slot here, where RenderLayer passes
                // the mid extent.
                Geometry r3 = r2.GetGeometry(
                    width, height,
                    r0, ConstantTable.GetDouble(24740));

                if (Holder125.Invoke(r3, point))
                    return r1;
                r1 += ConstantTable.GetInt(24748);
            }

            // The miss value is a table constant. Callers test the result against their own
            // thresholds rather than against this value directly.
            return ConstantTable.GetInt(24752); // not found
        }

        //...........................................................................

        public int HitTestBounds(
            Point point,
            double width,
            double height)
        {
            double r0 = GetLeftExtent(
                width,
                height);

            int r1 = ConstantTable.GetInt(24756);
            while (r1 < StaticHolder10.Invoke(Elements))
            {
                ShapeItem r2 =
                    (ShapeItem) StaticHolder65.Invoke(Elements, r1);
                // An element only gets further checks when its geometry contains the point. Its
                // image bounds are then sized from NormalImage's two dimensions.
                if (Holder125.Invoke(r2.GetGeometry(
                    width, height,
                    r0, ConstantTable.GetDouble(24760)), point))
                {
                    Rect r3 = r2.GetImageBounds(new Size(SharedHolder11.Invoke(
                        NormalImage), ServiceHolder43.Invoke(
                        NormalImage)), width, height, r0);

                    // Only curved elements can return a hit here. A non-curved element whose
                    // geometry holds the point is passed over and the scan continues.
                    if (r2.IsCurved())
                    {
                        if (SingletonHolder80.Call(ref r3,
                            point))
                            return r1;
                    }
                }

                r1 += ConstantTable.GetInt(24768);
            }

            return ConstantTable.GetInt(24772); // Not found
        }

        //...........................................................................

        public void UpdateHandles(
            double width,
            double height)
        {
            // Handles only exist for an active element. A value below the threshold means no
            // element is selected, and TopLeft/TopRight keep their previous values.
            if (ActiveElement < ConstantTable.GetInt(24776))
                return;
            ShapeItem r0 =
                (ShapeItem) StaticHolder65.Invoke(Elements, ActiveElement);
            Rect r1 = r0.GetBounds();
            Point r2 = new Point();
            // r2 combines each pair of bounds components with a table divisor, then scales the
            // first by width and the second by height, putting the handle anchor in the same units
            // as the canvas size.
            SingletonHolder37.Call(ref r2,
                (DefaultInstanceHolder03.Call(ref r1) + InstanceHolder08.Call(ref r1) /
                    ConstantTable.GetDouble(24780)) *
                width, (DefaultInstanceHolder06.Call(ref r1) + Holder39.Call(ref r1) /
                                                   ConstantTable.GetDouble(24788)) * height);
            // The branch chooses which table offsets place both icons, depending on whether r2's
            // first component is below width minus a margin. TopLeft later positions RotateIcon
            // and TopRight positions CopyIcon, both in RenderLayer and in OnMouseDown.
            if (StaticHolder54.Call(ref r2) < width - ConstantTable.GetDouble(24796))
            {
                TopLeft = new Point(
                    StaticHolder54.Call(ref r2) + ConstantTable.GetDouble(24804),
                    SingletonHolder68.Call(ref r2) - ServiceHolder43.Invoke(RotateIcon) / ConstantTable.GetDouble(24812));
                TopRight = new Point(
                    StaticHolder54.Call(ref r2) + ConstantTable.GetDouble(24820), SingletonHolder68.Call(ref r2) - ServiceHolder43.Invoke(CopyIcon) /
                    ConstantTable.GetDouble(24828));
                return;
            }

            TopLeft = new Point(
                StaticHolder54.Call(ref r2) - ConstantTable.GetDouble(24836),
                SingletonHolder68.Call(ref r2) - ServiceHolder43.Invoke(RotateIcon) / ConstantTable.GetDouble(24844));
            TopRight = new Point(
                StaticHolder54.Call(ref r2) - ConstantTable.GetDouble(24852),
                SingletonHolder68.Call(ref r2) - ServiceHolder43.Invoke(CopyIcon) /
                ConstantTable.GetDouble(24860));
        }

        //...........................................................................

        public void RefreshLabels()
        {
            // With too few elements there is nothing to reassign.
            if (StaticHolder10.Invoke(Elements) <= ConstantTable.GetInt(24868))
                return;
            ItemOrderComparer r0 = new ItemOrderComparer();
            // Elements is reordered with ItemOrderComparer before names are collected. This fixes
            // the order in which elements receive names in the last loop.
            SharedInstanceHolder20.Invoke(Elements, r0);

            ArrayList r1 = new ArrayList();
            foreach (ShapeItem r2 in Elements)
            {
                // Curved elements give up no name, but the final loop still visits them and may
                // give them one.
                if (r2.IsCurved())
                    continue;
                int r3 = ServiceHolder50.Invoke(r1,
                    r2.FileName);
            }

            // The comparer reads image data from ImageCache, so names are ordered by their cached
            // images, not by their text.
            ImageAspectComparer r4 = new ImageAspectComparer();
            r4.images = ImageCache;
            SharedInstanceHolder20.Invoke(r1, r4);
            // Names are handed out by position. Elements at positions below the size of r1 get the
            // name at the same position, and the rest get null. Every element's Handler is
            // cleared, because a handler set for one image is not reused for another.
            for (int r6 = ConstantTable.GetInt(24872);
                r6 < StaticHolder10.Invoke(Elements);
                r6 += ConstantTable.GetInt(24876))
            {
                ShapeItem r7 =
                    (ShapeItem) StaticHolder65.Invoke(Elements, r6);
                if (r6 < StaticHolder10.Invoke(r1))
                {
                    r7.FileName = (string) StaticHolder65.Invoke(
                        r1, r6);
                    r7.Handler = null;
                }
                else
                {
                    r7.FileName = null;
                    r7.Handler = null;
                }
            }
        }

        #endregion // Extracted Properties

        #region Extracted Methods

        //...........................................................................

        public override Dictionary<object, object> Serialize(
            Dictionary<object, object> properties,
            bool isFinal)
        {
            // base.Serialize does all the writing, and the same properties dictionary is handed
            // back to the caller.
            Dictionary<object, object> r0 = base.Serialize(properties,
                isFinal);
            return properties;
        }

        //...........................................................................

        public override void ReadProperties(
            Dictionary<object, object> properties)
        {
            base.ReadProperties(properties);
        }

        //...........................................................................

        public override LayoutItem CreateElement()
        {
            // New elements are always ShapeItem, which matches the casts made throughout the tool.
            return new ShapeItem();
        }

        //...........................................................................

        public override void LoadItems(
            ArrayList names,
            Dictionary<string, BitmapImage> bitmaps)
        {
            // Used to restore a collage from saved photo names.

            ResetPan();

            // ResetPan has already run before this check, so even a null or empty names list
            // resets the pan.
            if (names == null || StaticHolder10.Invoke(names) == 0)
                return;

            // r0 decides whether RefreshLabels runs at the end. It comes from one table constant,
            // or from another when Elements is at or below the threshold.
            bool r0 = ConstantTable.GetInt(24880) != 0;

            if (StaticHolder10.Invoke(Elements) <= ConstantTable.GetInt(24884))
            {
                r0 = ConstantTable.GetInt(24888) != 0;
            }

            foreach (string r1 in names)
            {
                // If GetSelectedItem returns an item, the name goes into that existing item and
                // its Handler is cleared. Otherwise a new element is made for the name.
                ShapeItem r2 =
                    (ShapeItem) GetSelectedItem();
                if (r2 != null)
                {
                    r2.FileName = r1;
                    r2.Handler = null;
                }
                else
                {
                    // FindPeakIndex runs once per name and sees the elements added in earlier
                    // passes, so each new piece splits whichever element measures largest at that
                    // moment.
                    int r4 = FindPeakIndex();

                    // A result below the threshold, such as FindPeakIndex's early return for too
                    // few elements, starts the element from four table-constant corners.
                    if (r4 < ConstantTable.GetInt(24892))
                    {
                        ArrayList r6 = new ArrayList();
                        int r5 = ServiceHolder50.Invoke(r6, new Point(
                                ConstantTable.GetDouble(24896), ConstantTable.GetDouble(24904)));
                        int r7 = ServiceHolder50.Invoke(r6, new Point(
                                ConstantTable.GetDouble(24912), ConstantTable.GetDouble(24920)));
                        int r8 = ServiceHolder50.Invoke(r6, new Point(
                                ConstantTable.GetDouble(24928), ConstantTable.GetDouble(24936)));
                        int r9 = ServiceHolder50.Invoke(r6, new Point(
                                ConstantTable.GetDouble(24944), ConstantTable.GetDouble(24952)));

                        r2 = new ShapeItem(r1, r6);
                    }
                    else
                    {
                        // BuildCurvePoints also shrinks the element at r4 in place, so the new
                        // element and the reshaped one share the split.
                        ArrayList r10 = BuildCurvePoints(r4);
                        r2 = new ShapeItem(r1, r10);
                    }

                    int r11 = ServiceHolder50.Invoke(Elements, r2);
                }
            }

            // Items and ImageCache are filled in a second pass, after all elements exist. The
            // bitmap for each name is looked up in bitmaps through Holder119.
            foreach (string r8 in names)
            {
                ServiceHolder50.Invoke(Items, r8);
                ServiceHolder66.Invoke(ImageCache, r8, Holder119.Invoke(bitmaps, r8));
            }

            if (r0)
                RefreshLabels();
        }

        //...........................................................................

        public override void ApplyItems(ArrayList order)
        {
            // order holds positions into Items. Nothing happens when either list is missing or
            // empty, or when Items is at or below the threshold.
            if (order == null || StaticHolder10.Invoke(order) == 0 ||
                Items == null ||
                StaticHolder10.Invoke(Items) <= ConstantTable.GetInt(24960))
                return;
            // order is passed to StaticHolder71 before its entries at two table-constant positions
            // are checked against Items. If either check fails, the method returns before anything
            // changes.
            StaticHolder71.Invoke(order);

            // The (int) cast unboxes the entry, so an entry boxed as any type other than int
            // throws InvalidCastException.
            if ((int) StaticHolder65.Invoke(order, ConstantTable.GetInt(24964)) >= StaticHolder10.Invoke(Items))
            {
                return;
            }

            if ((int) StaticHolder65.Invoke(order,
                    StaticHolder10.Invoke(order) - ConstantTable.GetInt(24968)) >=
                StaticHolder10.Invoke(Items))
            {
                return;
            }

            ResetPan();

            // The names are gathered first and removed afterward. Removing entries from Items
            // while reading by position would shift the positions still to be read.
            ArrayList r0 = StaticHolder51.Call();
            foreach (int r1 in order)
                ServiceHolder50.Invoke(r0, StaticHolder65.Invoke(Items, r1));

            for (int r3 = ConstantTable.GetInt(24972);
                r3 < StaticHolder10.Invoke(Elements);
                r3 += ConstantTable.GetInt(24976))
            {
                ShapeItem r4 =
                    (ShapeItem) StaticHolder65.Invoke(Elements, r3);
                // Any element showing one of the removed names loses both its name and its
                // Handler.
                if (InstanceHolder093.Invoke(r0, r4.FileName))
                {
                    r4.FileName = null;
                    r4.Handler = null;
                }
            }

            foreach (string r5 in r0)
            {
                StaticHolder93.Invoke(Items, r5); // First remove the name
                // The cached image for the name is dropped along with the Items entry.
                bool r1 = StaticHolder27.Invoke(ImageCache, r5);
            }
        }

        //...........................................................................

        public override void RenderLayer(
            ContainerVisual container, double width, double height, double visibleOffset,
            double visibleLength,
            bool isFinal, BackgroundWorker worker, double progressStart, double progressRange)
        {
            // Adds the visual objects of the panel layout to the supplied ContainerVisual.

            if (StaticHolder10.Invoke(Elements) <= ConstantTable.GetInt(24980))
                return;

            // Elements are drawn into the layer-local r0, which is added to container only after
            // the loop. Drag outlines and handle icons, added to container later, therefore come
            // after r0 among the children and are drawn on top of it.
            ContainerVisual r0 = StaticHolder34.Call();
            // r4 widens the culling margins below. It keeps its table default unless IsFlipped
            // replaces it with the larger shadow component, so shadows next to the visible range
            // are not cut off.
            double r4 = ConstantTable.GetDouble(24984);

            if (IsFlipped)
            {
                // Shadow
                DropShadowEffect r1 = StaticHolder22.Call();
                // The shadow values scale with width divided by a table constant, so the shadow
                // keeps its proportions at any output width.
                ServiceHolder127.Invoke(r1, Margin * ConstantTable.GetDouble(24992) * (width / ConstantTable.GetDouble(25000)));
                ServiceHolder47.Invoke(r1, ConstantTable.GetDouble(25008));

                double r2, r3;
                r2 = Left * (width / ConstantTable.GetDouble(25016)) * ConstantTable.GetDouble(25024);
                r3 = MinWidth * (width / ConstantTable.GetDouble(25032)) * ConstantTable.GetDouble(25040);
                // With r2 = 3 and r3 = 4, r4 becomes 4, and Holder97 receives 3·3 + 4·4 = 25.
                r4 = (r2 > r3) ? r2 : r3;
                SharedInstanceHolder08.Invoke(r1, InstanceHolder081.Call(r3, r2) * ConstantTable.GetDouble(25048));
                StaticHolder45.Invoke(r1, Holder97.Call(r2 * r2 + r3 * r3));
                // isFinal selects between two table RenderingBias values, one for final output and
                // one for previews.
                if (isFinal)
                    SingletonHolder86.Invoke(r1, (RenderingBias) ConstantTable.GetInt(25056));
                else
                    SingletonHolder86.Invoke(r1, (RenderingBias) ConstantTable.GetInt(25060));

                // The effect is set on r0 itself, so every element drawn into the layer shares one
                // shadow.
                InstanceHolder065.Invoke(r0, r1);
            }

            double r1p, r2p, r3p;
            // The three extents are computed once before the loop and used for every element's
            // geometry, rect and clip.
            r3p = GetMidExtent(
                width,
                height);
            r1p = GetLeftExtent(
                width,
                height);
            r2p = GetRightExtent(
                width,
                height);

            // r3cns scales both the fill alpha and the image opacity of every element. It changes
            // only when, in a preview, the non-curved active element is drawn first under one of
            // two Cursor values.
            double r3cns = ConstantTable.GetDouble(25064);
            if (ActiveElement >= ConstantTable.GetInt(25072))
            {
                if ((int) Cursor == ConstantTable.GetInt(25076) ||
                    (int) Cursor == ConstantTable.GetInt(25080))
                {
                    if (!isFinal)
                    {
                        ShapeItem r4cc =
                            (ShapeItem)
                                StaticHolder65.Invoke(Elements, ActiveElement);

                        if (!r4cc.IsCurved())
                        {
                            Rect r5 = r4cc.GetRect(r1p, r2p,
                                width, height);

                            // The active element's image is drawn into r0 ahead of all others, so
                            // the per-element drawing in the loop covers it.
                            DrawImage(
                                r0, LoadBitmap(r4cc.FileName, isFinal, ConstantTable.GetInt(25084)),
                                r5, r4cc.Handler, ConstantTable.GetDouble(25088));
                            r3cns = ConstantTable.GetDouble(25096);
                        }
                    }
                }
            }

            Rect r6 = new Rect();

            int r5j = ConstantTable.GetInt(25104);
            while (r5j < StaticHolder10.Invoke(Elements))
            {
                // Progress is reported only for final renders that have a worker and enough
                // elements. With progressStart 10, progressRange 80, r5j = 2 and StaticHolder10
                // giving 8, the report is 10 + 80·0.25 = 30.
                if (worker != null && isFinal &&
                    StaticHolder10.Invoke(Elements) > ConstantTable.GetInt(25108))
                {
                    Holder128.Invoke(worker, (int) (progressStart + progressRange * ((double) r5j / (double) StaticHolder10.Invoke(Elements))));
                }

                ShapeItem r7 =
                    (ShapeItem) StaticHolder65.Invoke(Elements, r5j);
                Geometry r8 = r7.GetGeometry(width, height,
                    r1p, r3p);
                Rect r9 = r7.GetRect(r1p, r2p, width, height);
                // Elements outside the visible range, widened by a fixed margin and an r4-scaled
                // margin on each side, are skipped entirely. Only their geometry and rect are
                // computed.
                if (DefaultInstanceHolder06.Call(ref r9) + Holder39.Call(ref r9) < visibleOffset - ConstantTable.GetDouble(25112) - ConstantTable.GetDouble(25120) * r4)
                {
                    // Before the visible area
                }
                else if (DefaultInstanceHolder06.Call(ref r9) > visibleOffset + visibleLength + ConstantTable.GetDouble(25128) + ConstantTable.GetDouble(25136) * r4)
                {
                    // After the visible area
                }
                else
                {
                    if (!r7.IsCurved())
                    {
                        DrawingVisual r10 = Holder134.Call();
                        DrawingContext r11 = SharedInstanceHolder19.Invoke(r10);
                        try
                        {
                            // The geometry is filled with BorderColor's color components and an
                            // alpha of a table constant times r3cns, cast to byte.
                            Holder53.Invoke(r11, InstanceHolder21.Call(
                                Holder17.Call(
                                    (byte) (ConstantTable.GetDouble(25144) * r3cns), ServiceHolder44.Call(ref BorderColor),
                                    InstanceHolder068.Call(ref BorderColor),
                                    ServiceHolder17.Call(ref BorderColor))), null, r8);
                        }
                        finally
                        {
                            // The finally block closes the drawing context even if drawing throws,
                            // so the visual is never left open.
                            if (r11 != null)
                                ServiceHolder74.Invoke(r11);
                        }

                        int r12 = SingletonHolder18.Invoke(ServiceHolder16.Invoke(r0), r10);

                        // r13b decides whether a preview draws the image inside the shape.
                        // Non-active elements get one table value, while the active element's
                        // value depends on Cursor. Final renders draw the image regardless.
                        bool r13b = ActiveElement != r5j
                            ? ConstantTable.GetInt(25168) != 0
                            : (int) Cursor == ConstantTable.GetInt(25152)
                                ? ConstantTable.GetInt(25164) != 0
                                : ((int) Cursor == ConstantTable.GetInt(25156) ? 1 : 0) == ConstantTable.GetInt(25160);
                        if (r13b || isFinal)
                        {
                            // The clip geometry is set on the image's own visual, so the photo is
                            // cut to the element's shape rather than to its rectangle.
                            Geometry r13 = r7.GetClipGeometry(
                                r1p, r2p, r3p,
                                width, height);
                            DrawingVisual r14 = Holder134.Call();
                            SingletonHolder08.Invoke(r14, r13);
                            // The opacity r3cns and the extent difference r3p − r2p are passed
                            // along with the element's Handler, which carries any pan and scale
                            // applied in OnMouseMove.
                            DrawImage(r14, r7.FileName, isFinal, ConstantTable.GetInt(25172) != 0,
                                r9, r7.Handler, r3cns, r3p - r2p);

                            int r15 = SingletonHolder18.Invoke(ServiceHolder16.Invoke(r0), r14);
                        }
                    }
                    else if (!isFinal)
                    {
                        // Curved elements are outlined only in previews, with two pens of
                        // different brushes and widths drawn over the same geometry. Final output
                        // draws nothing for them.
                        DrawingVisual r6h = Holder134.Call();
                        DrawingContext r7h = SharedInstanceHolder19.Invoke(r6h);
                        try
                        {
                            Pen r8p = InstanceHolder018.Call(InstanceHolder05.Call(), ConstantTable.GetDouble(25176));
                            ServiceHolder14.Invoke(r8p, ServiceHolder45.Call());

                            Pen r9p = InstanceHolder018.Call(Holder74.Call(), ConstantTable.GetDouble(25184));
                            ServiceHolder14.Invoke(r9p, ServiceHolder45.Call());

                            Holder53.Invoke(r7h, null, r8p, r8);
                            Holder53.Invoke(r7h, null, r9p, r8);
                        }
                        finally
                        {
                            if (r7h != null)
                                ServiceHolder74.Invoke(r7h);
                        }

                        SingletonHolder18.Invoke(ServiceHolder16.Invoke(r0), r6h);

                        // Markers are added for curved elements unless IsSplitter is set. They are
                        // placed at the image bounds computed from NormalImage's size.
                        if (!r7.IsSplitter)
                        {
                            Rect r14 = r7.GetImageBounds(new Size(SharedHolder11.Invoke(NormalImage), ServiceHolder43.Invoke(NormalImage)),
                                width, height, r1p);
                            RenderTo(r14, r7.ShowMarkers, r0);
                        }
                    }

                    // In previews the active element's rect is saved in r6 for the drag outline
                    // drawn after the loop. If the active element was culled, r6 keeps its default
                    // Rect.
                    if (!isFinal && ActiveElement == r5j)
                    {
                        r6 = r9;
                        DrawingVisual r14j = Holder134.Call();
                        DrawingContext r15j = SharedInstanceHolder19.Invoke(r14j);
                        try
                        {
                            Holder53.Invoke(r15j, null, InstanceHolder018.Call(InstanceHolder05.Call(), ConstantTable.GetDouble(25192)), r8);
                            Holder53.Invoke(r15j, null, InstanceHolder018.Call(StaticHolder49.Call(), ConstantTable.GetDouble(25200)), r8);
                        }
                        finally
                        {
                            if (r15j != null)
                                ServiceHolder74.Invoke(r15j);
                        }

                        SingletonHolder18.Invoke(ServiceHolder16.Invoke(r0), r14j);
                    }
                }

                r5j += ConstantTable.GetInt(25208);
            }

            // The finished layer joins the caller's container here, before the drag outline and
            // handle icons are added.
            int r5cv = SingletonHolder18.Invoke(ServiceHolder16.Invoke(container), r0);
            if (ActiveElement >= ConstantTable.GetInt(25212) && !isFinal)
            {
                ShapeItem r9cc =
                    (ShapeItem)
                        StaticHolder65.Invoke(Elements, ActiveElement);
                // While a drag that is not on one of two Cursor values is in progress, the drag
                // outline and element outlines are drawn, and the method returns before any handle
                // icon.
                if (IsSelecting && (int) Cursor != ConstantTable.GetInt(25216) &&
                    (int) Cursor != ConstantTable.GetInt(25220))
                {
                    if (!r9cc.IsCurved())
                    {
                        // r6 moves by DragEnd − DragStart in both components. If DragEnd exceeds
                        // DragStart by 30 in the StaticHolder54 component and falls short by 10 in
                        // the SingletonHolder68 one, r6 shifts by +30 and −10.
                        Holder143.Call(ref r6,
                            DefaultInstanceHolder03.Call(ref r6) +
                            (StaticHolder54.Call(ref DragEnd) - StaticHolder54.Call(ref DragStart)),
                            DefaultInstanceHolder06.Call(ref r6) + (SingletonHolder68.Call(ref DragEnd) - SingletonHolder68.Call(ref DragStart)),
                            InstanceHolder08.Call(ref r6), Holder39.Call(ref r6));
                        DrawImage(container, r9cc.FileName, isFinal, ConstantTable.GetInt(25224) != 0, r6, r9cc.Handler,
                            ConstantTable.GetDouble(25228));
                    }

                    // Every element's outline is drawn straight into container, so the outlines
                    // sit above the layer and its shadow while dragging.
                    for (int r18 = ConstantTable.GetInt(25236);
                        r18 < StaticHolder10.Invoke(Elements);
                        r18 += ConstantTable.GetInt(25256))
                    {
                        ShapeItem r6fc =
                            (ShapeItem) StaticHolder65.Invoke(Elements, r18);

                        Geometry r7fc = r6fc.GetGeometry(width, height, r1p, r3p);

                        DrawingVisual r13fc = Holder134.Call();
                        DrawingContext r14fc = SharedInstanceHolder19.Invoke(r13fc);
                        try
                        {
                            Pen r8p = InstanceHolder018.Call(InstanceHolder05.Call(),
                                ConstantTable.GetDouble(25240));

                            Pen r23 = InstanceHolder018.Call(Holder74.Call(), ConstantTable.GetDouble(25248));
                            Holder53.Invoke(r14fc, null, r8p, r7fc);
                            Holder53.Invoke(r14fc, null, r23, r7fc);
                        }
                        finally
                        {
                            if (r14fc != null)
                                ServiceHolder74.Invoke(r14fc);
                        }

                        SingletonHolder18.Invoke(ServiceHolder16.Invoke(container), r13fc);
                    }
                    return;
                }

                ShapeItem r9pr =
                    (ShapeItem)
                        StaticHolder65.Invoke(Elements, ActiveElement);
                // Handle icons appear only for a non-curved active element whose Anchor matches
                // the table value.
                if (!r9pr.IsCurved() && (int) Anchor == ConstantTable.GetInt(25260))
                {
                    if (!IsSelecting || (int) Cursor == ConstantTable.GetInt(25264))
                    {
                        // Point is a struct, so r23lp is a copy. Moving it by the drag delta shows
                        // the icon following the drag without changing the stored TopLeft.
                        Point r23lp = TopLeft;
                        if (IsSelecting && (int) Cursor == ConstantTable.GetInt(25268))
                        {
                            ServiceHolder35.Call(ref r23lp, StaticHolder54.Call(ref r23lp) + (StaticHolder54.Call(ref DragEnd) - StaticHolder54.Call(ref DragStart)));
                            SingletonHolder61.Call(ref r23lp, SingletonHolder68.Call(ref r23lp) + (SingletonHolder68.Call(ref DragEnd) - SingletonHolder68.Call(ref DragStart)));
                        }

                        DrawingVisual r7d1 = Holder134.Call();
                        DrawingContext r8d1 = SharedInstanceHolder19.Invoke(r7d1);
                        try
                        {
                            SharedHolder27.Invoke(r8d1, RotateIcon, new Rect(StaticHolder54.Call(ref r23lp), SingletonHolder68.Call(ref r23lp),
                                SharedHolder11.Invoke(RotateIcon), ServiceHolder43.Invoke(RotateIcon)));
                        }
                        finally
                        {
                            if (r8d1 != null)
                                ServiceHolder74.Invoke(r8d1);
                        }

                        int r9d1 = SingletonHolder18.Invoke(ServiceHolder16.Invoke(container), r7d1);
                    }

                    if (!IsSelecting || (int) Cursor == ConstantTable.GetInt(25272))
                    {
                        // CopyIcon follows the same rule as RotateIcon: it is shown when no drag
                        // is in progress or when it is the handle being dragged, and it is offset
                        // by the drag delta.
                        Point r23lp = TopRight;
                        if (IsSelecting && (int) Cursor == ConstantTable.GetInt(25276))
                        {
                            ServiceHolder35.Call(ref r23lp, StaticHolder54.Call(ref r23lp) + (StaticHolder54.Call(ref DragEnd) - StaticHolder54.Call(ref DragStart)));
                            SingletonHolder61.Call(ref r23lp, SingletonHolder68.Call(ref r23lp) + (SingletonHolder68.Call(ref DragEnd) - SingletonHolder68.Call(ref DragStart)));
                        }

                        DrawingVisual r14d2 = Holder134.Call();
                        DrawingContext r15d2 = SharedInstanceHolder19.Invoke(r14d2);
                        try
                        {
                            SharedHolder27.Invoke(r15d2, CopyIcon, new Rect(StaticHolder54.Call(ref r23lp), SingletonHolder68.Call(ref r23lp),
                                SharedHolder11.Invoke(CopyIcon), ServiceHolder43.Invoke(CopyIcon)));
                        }
                        finally
                        {
                            if (r15d2 != null)
                                ServiceHolder74.Invoke(r15d2);
                        }

                        SingletonHolder18.Invoke(ServiceHolder16.Invoke(container), r14d2);
                    }
                }
            }
        }

        //...........................................................................

        public override void ClearSelection()
        {
            // ResetPan runs before the threshold check, so the pan is reset even when nothing else
            // changes.
            ResetPan();
            if (StaticHolder10.Invoke(Elements) <= ConstantTable.GetInt(25280))
                return;
            Holder59.Invoke(Elements);

            // The element list is rebuilt in the order GetOrderedItems gives, with one element per
            // name.
            ArrayList r0 = GetOrderedItems();

            for (IEnumerator r1 = SingletonHolder60.Invoke(r0); StaticHolder92.Invoke(r1);)
            {
                string r2 = (string) SingletonHolder16.Invoke(r1);

                // As in LoadItems, each new element either starts from four table-constant corners
                // or splits the element that currently measures largest. Later names therefore
                // tend to split pieces created for earlier ones.
                int r3 = FindPeakIndex();

                ShapeItem r4 = null;
                if (r3 < ConstantTable.GetInt(25284))
                {
                    ArrayList r6 = new ArrayList();
                    int r5 = ServiceHolder50.Invoke(r6, new Point(
                            ConstantTable.GetDouble(25288), ConstantTable.GetDouble(25296)));
                    int r7 = ServiceHolder50.Invoke(r6, new Point(
                            ConstantTable.GetDouble(25304), ConstantTable.GetDouble(25312)));
                    int r8 = ServiceHolder50.Invoke(r6, new Point(
                            ConstantTable.GetDouble(25320), ConstantTable.GetDouble(25328)));
                    int r9 = ServiceHolder50.Invoke(r6, new Point(
                            ConstantTable.GetDouble(25336), ConstantTable.GetDouble(25344)));

                    r4 = new ShapeItem(r2, r6);
                }
                else
                {
                    ArrayList r10 = BuildCurvePoints(r3);
                    r4 = new ShapeItem(r2, r10);
                }

                int r11 = ServiceHolder50.Invoke(Elements, r4);
            }

            // RefreshLabels then hands the names out again by position, clearing every Handler.
            RefreshLabels();
        }

        //...........................................................................

        public override void Refresh()
        {
            // The active non-curved element's name is looked up in Items and passed to ApplyItems
            // as a single position. ApplyItems removes the name from Items and ImageCache and
            // clears every element that shows it.
            if (ActiveElement >= ConstantTable.GetInt(25352))
            {
                LayoutItem r0 =
                    (LayoutItem)
                        StaticHolder65.Invoke(Elements, ActiveElement);
                if (!r0.IsCurved())
                {
                    int r1 = InstanceHolder073.Invoke(Items, ((ShapeItem)StaticHolder65.Invoke(Elements, ActiveElement)).FileName);
                    ArrayList r20 = StaticHolder51.Call();
                    int r21 = ServiceHolder50.Invoke(r20, r1);
                    ApplyItems(r20);
                }
            }
        }

        //...........................................................................

        public override void ApplySelectionMode(int mode)
        {
            ResetPan();
            if (mode == 0)
            {
                if (CreatedTicks > LastTicks)
                {
                    // Swap them
                    long r0 = CreatedTicks;
                    CreatedTicks = LastTicks;
                    LastTicks = r0;
                    ClearSelection();
                }
            }
            else if (mode == ConstantTable.GetInt(25356) &&
                     CreatedTicks < LastTicks)
            {
                // swap them
                long r1 = CreatedTicks;
                CreatedTicks = LastTicks;
                LastTicks = r1;
                ClearSelection();
            }
        }

        //...........................................................................

        public override void OnMouseDown(
            PreviewHost host,
            Point point, double width, double height,
            MouseButtonEventArgs args)
        {
            // Handles pressing a mouse button down on a panel.

            Cursor = (StepCode) ConstantTable.GetInt(25360);

            // The icon hit tests use DragStart, not point, so DragStart must already hold the
            // press position when this runs.
            if (ActiveElement >= ConstantTable.GetInt(25364))
            {
                // A rectangle/photo is currently selected
                ShapeItem r0 =
                    (ShapeItem)
                        StaticHolder65.Invoke(Elements, ActiveElement);

                if (!r0.IsCurved())
                {
                    Rect r1p = new Rect(
                        StaticHolder54.Call(ref TopLeft),
                        SingletonHolder68.Call(ref TopLeft),
                        SharedHolder11.Invoke(RotateIcon),
                        ServiceHolder43.Invoke(RotateIcon));
                    if (SingletonHolder80.Call(ref r1p, DragStart))
                    {
                        // A press on the RotateIcon rect at TopLeft sets one Cursor value, and a
                        // press on the CopyIcon rect at TopRight sets another. Both also pass
                        // ServiceHolder98's result to host.
                        Cursor = (StepCode) ConstantTable.GetInt(25368);
                        SharedHolder03.Invoke(host, ServiceHolder98.Call());
                    }
                    else
                    {
                        r1p = new Rect(
                            StaticHolder54.Call(ref TopRight),
                            SingletonHolder68.Call(ref TopRight),
                            SharedHolder11.Invoke(CopyIcon),
                            ServiceHolder43.Invoke(CopyIcon));
                        if (SingletonHolder80.Call(ref r1p, DragStart))
                        {
                            Cursor = (StepCode) ConstantTable.GetInt(25372);
                            SharedHolder03.Invoke(host, ServiceHolder98.Call());
                        }
                    }
                }
            }

            // Unless Cursor holds one of two table values, the press is hit-tested against element
            // geometry to pan or select.
            if ((int) Cursor != ConstantTable.GetInt(25376) && (int) Cursor != ConstantTable.GetInt(25380))
            {
                int r0 = HitTestGeometry(point, width, height);
                // A press that misses every element starts SetPanX.
                if (r0 < ConstantTable.GetInt(25384))
                {
                    SetPanX();
                }
                else if (SharedInstanceHolder12.Invoke(args) == ConstantTable.GetInt(25388))
                {
                    // A press on the already active element with either of two keys held pans
                    // instead of reselecting.
                    if (r0 == ActiveElement
                        && (StaticHolder47.Call((Key) ConstantTable.GetInt(25392)) || StaticHolder47.Call((Key) ConstantTable.GetInt(25396))))
                    {
                        SetPanX();
                    }
                    else
                    {
                        LayoutItem r1 =
                            (LayoutItem)
                                StaticHolder65.Invoke(Elements, r0);

                        // Selecting an element calls SetPanY and makes it active. For non-curved
                        // elements the handle positions are recomputed right away, so RenderLayer
                        // can draw the icons at once.
                        SetPanY();
                        ActiveElement = r0;

                        if (!r1.IsCurved())
                        {
                            UpdateHandles(width, height);
                            SharedHolder03.Invoke(host, ServiceHolder98.Call());
                        }
                    }
                }
                else
                {
                    int ___mouseDownCount = SharedInstanceHolder12.Invoke(args);
                    ConstantTable.GetInt(25400);
                }
            }

            if (ActiveElement >= ConstantTable.GetInt(25404))
            {
                LayoutItem r4 =
                    (LayoutItem)
                        StaticHolder65.Invoke(Elements, ActiveElement);
                if (r4.Handler != null)
                {
                    // Rotation takes the active element's current handler scale. OnMouseMove
                    // multiplies this value when scaling, so each scale drag starts from the
                    // element's existing scale.
                    Rotation = r4.Handler.Scale;
                }
            }

            // State records which element HitTestBounds finds under the press. OnMouseUp calls
            // ToggleOrder only if the release finds the same element.
            State = HitTestBounds(point, width, height);
        }

        //...........................................................................

        public override void OnMouseMove(
            PreviewHost host,
            Point point, double width, double height)
        {
            IsSelecting = ConstantTable.GetInt(25408) != 0;

            if (ActiveElement >= ConstantTable.GetInt(25412))
            {
                double r0 = GetLeftExtent(width, height);
                double r1 = GetRightExtent(width, height);

                double r2p;
                ShapeItem r4 =
                    (ShapeItem)
                        StaticHolder65.Invoke(Elements, ActiveElement);

                Rect r5 = r4.GetBounds();
                // r2p and r3p scale two bounds components by width and height and subtract a table
                // multiple of the left extent. They are the area sizes passed to CallbackHandler
                // for the image fit.
                r2p = InstanceHolder08.Call(ref r5) * width - ConstantTable.GetDouble(25416) * r0;
                r5 = r4.GetBounds();
                double r3p = Holder39.Call(ref r5) * height - ConstantTable.GetDouble(25424) * r0;

                double r6;
                double r7;
                CallbackHandler r8;
                BitmapImage r9;

                if ((int) Cursor == ConstantTable.GetInt(25432) ||
                    (int) Cursor == ConstantTable.GetInt(25436))
                {
                    // The pan delta is measured from EndPoint to DragEnd, not from DragStart.
                    r6 = StaticHolder54.Call(ref DragEnd) - StaticHolder54.Call(ref EndPoint);
                    r7 = SingletonHolder68.Call(ref DragEnd) - SingletonHolder68.Call(ref EndPoint);
                    r8 = r4.Handler;
                    r9 = LoadBitmap(r4.FileName, ConstantTable.GetInt(25440) != 0, ConstantTable.GetInt(25444));
                    if (r8 == null)
                    {
                        // A handler is created on first use for the loaded bitmap, and Rotation is
                        // synced to its starting scale.
                        r8 = CallbackHandler.Create(r9, r2p, r3p);
                        Rotation = r8.Scale;
                    }
                    // Update runs before and after the pan or scale, and each time it returns true
                    // Rotation is resynced to the handler's scale.
                    if (r8.Update(r9, r2p, r3p))
                    {
                        Rotation = r8.Scale;
                    }
                    if ((int) Cursor == ConstantTable.GetInt(25448))
                    {
                        r8.Pan(r9, r2p, r3p, r6, r7);
                    }
                    else if ((int) Cursor == ConstantTable.GetInt(25452))
                    {
                        Rect r18 = r4.GetRect(r0, r1, width, height);
                        Point r18c = new Point(r18.X + r18.Width / ConstantTable.GetDouble(25456), r18.Y + r18.Height / ConstantTable.GetDouble(25464));
                        double distanceToStart = Logger.Distance(r18c, DragStart);
                        double distanceToEnd = Logger.Distance(r18c, DragEnd);
                        // Scale is Rotation times the ratio of the press distance to the current
                        // distance from the rect's reference point. Dragging farther out shrinks
                        // the image: with Rotation 1.2, 50 at the press and 100 now, scale becomes
                        // 1.2 × 0.5 = 0.6.
                        double scale = Rotation * (distanceToStart / distanceToEnd);
                        // A result above the table limit is replaced with a second table constant.
                        if (scale > ConstantTable.GetDouble(25472))
                            scale = ConstantTable.GetDouble(25480);
                        r8.Scale = scale;
                    }
                    if (r8.Update(r9, r2p, r3p))
                    {
                        Rotation = r8.Scale;
                    }

                    ((LayoutItem)
                        StaticHolder65.Invoke(Elements, ActiveElement)).Handler = r8;
                }
            }
        }

        //...........................................................................

        public override void OnMouseUp(
            PreviewHost host,
            Point point, double width, double height,
            MouseButtonEventArgs args)
        {
            // Handles mouse up on the panel layout
            IsSelecting = ConstantTable.GetInt(25488) != 0;

            if (ActiveElement >= ConstantTable.GetInt(25492))
            {
                // Whenever an element is active, host receives InstanceHolder30's result on
                // release, whether or not a swap follows.
                SharedHolder03.Invoke(host, InstanceHolder30.Call());
                if ((int) Cursor != ConstantTable.GetInt(25496) && (int) Cursor != ConstantTable.GetInt(25500))
                {
                    int r0 = HitTestGeometry(point, width, height);
                    // Releasing over a different element than the active one swaps their images,
                    // but only when the active element is not curved. The target may be curved.
                    if (r0 >= ConstantTable.GetInt(25504) && ActiveElement != r0)
                    {
                        ShapeItem r1tpr =
                            (ShapeItem)
                                StaticHolder65.Invoke(Elements, ActiveElement);
                        if (!r1tpr.IsCurved())
                        {
                            ShapeItem r1tr =
                                (ShapeItem) StaticHolder65.Invoke(
                                    Elements, r0);

                            // The two file names are exchanged and both Handlers are cleared,
                            // because a pan or scale set for one image does not fit the other. The
                            // target then becomes the active element.
                            string details = r1tpr.FileName;
                            r1tpr.FileName = r1tr.FileName;
                            r1tpr.Handler = null;
                            r1tr.FileName = details;
                            r1tr.Handler = null;

                            ActiveElement = r0;
                        }
                    }
                }
                // Handles are recomputed for whichever element is active after the swap.
                UpdateHandles(width, height);
            }

            Cursor = (StepCode) ConstantTable.GetInt(25508);
            // ToggleOrder runs only when the press stored a hit in State and the release hits the
            // same element through HitTestBounds. State is then reset so the next release does not
            // reuse it.
            if (State >= ConstantTable.GetInt(25512) && State == HitTestBounds(point, width, height))
            {
                ActiveTool.ToggleOrder(State);
            }
            State = ConstantTable.GetInt(25516);
        }

        //...........................................................................

        public override void UpdateLayout2()
        {
            if (ActiveElement >= ConstantTable.GetInt(25520))
            {
                ShapeItem r0 =
                    (ShapeItem)
                        StaticHolder65.Invoke(Elements, ActiveElement);
                if (!r0.IsCurved())
                {
                    // LastTicks and CreatedTicks are passed as width and height here, the same way
                    // FindPeakIndex passes them.
                    double r1 = GetLeftExtent(LastTicks, CreatedTicks);
                    double r2 = GetRightExtent(LastTicks, CreatedTicks);
                    Rect r3 = r0.GetRect(r1, r2, LastTicks, CreatedTicks);
                    CellOverlay r4 = new CellOverlay();
                    InstanceHolder050.Invoke(r4, ActiveTool);
                    // The overlay receives the active image, the ratio of the rect's width-scaled
                    // component to its height-scaled one, and the element's Handler. For example,
                    // 300 and 200 give 1.5.
                    r4.Show(LoadBitmap(r0.FileName, ConstantTable.GetInt(25524) != 0, ConstantTable.GetInt(25528)),
                        InstanceHolder08.Call(ref r3) / Holder39.Call(ref r3), r0.Handler, ConstantTable.GetInt(25532) != 0, (LevelCode) ConstantTable.GetInt(25536), null);
                }
            }
        }
        #endregion // Extracted Methods
    }
}
