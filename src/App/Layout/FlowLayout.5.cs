/*
 * Builds and edits the rectangles held in Elements for a FlowLayout canvas tool. Layout either
 * adds one fixed RectItem or reads a bitmap for each path in Items, records a ratio per path, and
 * passes paths and ratios to a LayoutSolver that emits its result into Elements. The TryMerge
 * methods take the RectItem at ActiveElement, search the other entries for one whose bounds line
 * up with it within ConstantTable tolerances, and either just report the match or, when apply is
 * set, give the combined Rect to one of the pair, pass the other's position to SingletonHolder71
 * and move ActiveElement accordingly. The Pass wrappers call these with apply taken from
 * ConstantTable, and TryMergeBelowPass forwards to TrySnapRects.
 */
namespace App.Layout {
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media.Imaging;
    internal partial class FlowLayout : CanvasTool {
        /// <summary>
        /// Returns the solver's IsFitted flag when it runs the full solve, otherwise a fixed
        /// ConstantTable result; ResetPan and Holder59 run first on every call, before either
        /// branch writes to Elements.
        /// </summary>
        public bool Layout() {
            ResetPan();
            Holder59.cb7165ea8d6e2d44b82f0e32b5e976cf5(Elements);
            // The branch depends on a value StaticHolder10 derives from Items compared against a
            // ConstantTable threshold; only above it are any bitmaps loaded.
            if (StaticHolder10.cb7165ea8d6e2d44b82f0e32b5e976cf5(Items) <= ConstantTable.c00928cca449e24ec1827284b7245cebe(21696)) {
                // The fallback entry is a RectItem with a null first argument and a Rect built
                // wholly from ConstantTable values; the System.Windows.Rect constructor throws
                // ArgumentException if the width or height given is negative.
                ServiceHolder50.cb7165ea8d6e2d44b82f0e32b5e976cf5(Elements, new RectItem(null, new System.Windows.Rect(ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(21700), ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(21708), ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(21716), ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(21724))));
            } else {
                // ratios maps each path to the value computed from its bitmap and is filled
                // completely before the solver is created.
                Dictionary<string, double> ratios = StaticHolder26.c1e2335350c6377d02a94d53c8e8c9c13();
                LayoutSolver solver;
                System.Collections.Generic.List<string> paths;
                // Items is walked by hand through a non-generic IEnumerator, so each element comes
                // back as object and must be cast to string.
                System.Collections.IEnumerator enumerator = SingletonHolder60.cb7165ea8d6e2d44b82f0e32b5e976cf5(Items);
                string path;
                BitmapImage bitmap;
                System.IDisposable disposable;
                try {
                    while (StaticHolder92.cb7165ea8d6e2d44b82f0e32b5e976cf5(enumerator)) {
                        // The explicit cast throws InvalidCastException for any non-string element
                        // in Items, which ends the loop and goes straight to the finally block.
                        path = (string) SingletonHolder16.cb7165ea8d6e2d44b82f0e32b5e976cf5(enumerator);
                        // Each path is loaded through LoadBitmap with a flag and a number both
                        // taken from ConstantTable.
                        bitmap = LoadBitmap(path, ConstantTable.c00928cca449e24ec1827284b7245cebe(21732) != 0, ConstantTable.c00928cca449e24ec1827284b7245cebe(21736));
                        // Both bitmap values are cast to double before dividing so the quotient
                        // keeps its fraction: 300 and 200 give 1.5 rather than the integer 1. A
                        // zero divisor yields Infinity or NaN instead of an exception, and that
                        // value is stored as is.
                        StaticHolder38.cb7165ea8d6e2d44b82f0e32b5e976cf5(ratios, path, (double) SharedHolder11.cb7165ea8d6e2d44b82f0e32b5e976cf5(bitmap) / (double) ServiceHolder43.cb7165ea8d6e2d44b82f0e32b5e976cf5(bitmap));
                    }
                }
                finally {
                    // Runs even when LoadBitmap or the cast throws, releasing the enumerator if it
                    // implements IDisposable; the same pattern guards the second walk below.
                    disposable = (object) enumerator as System.IDisposable;
                    if (disposable != null) {
                        ServiceHolder74.cb7165ea8d6e2d44b82f0e32b5e976cf5(disposable);
                    }
                }
                solver = new LayoutSolver();
                // paths is created by Holder06 from the same Items-derived value used in the
                // branch test above.
                paths = Holder06.c1e2335350c6377d02a94d53c8e8c9c13(StaticHolder10.cb7165ea8d6e2d44b82f0e32b5e976cf5(Items));
                // A fresh enumerator is needed because the first one has already been consumed and
                // disposed.
                System.Collections.IEnumerator itemEnumerator = SingletonHolder60.cb7165ea8d6e2d44b82f0e32b5e976cf5(Items);
                try {
                    while (StaticHolder92.cb7165ea8d6e2d44b82f0e32b5e976cf5(itemEnumerator)) {
                        string item = (string) SingletonHolder16.cb7165ea8d6e2d44b82f0e32b5e976cf5(itemEnumerator);
                        // Each item is handed with paths to InstanceHolder125 in Items order, so
                        // the order of paths follows Items.
                        InstanceHolder125.cb7165ea8d6e2d44b82f0e32b5e976cf5(paths, item);
                    }
                }
                finally {
                    disposable = (object) itemEnumerator as System.IDisposable;
                    if (disposable != null) {
                        ServiceHolder74.cb7165ea8d6e2d44b82f0e32b5e976cf5(disposable);
                    }
                }
                // The target Rect takes LastTicks and CreatedTicks, cast to double, as its width
                // and height, so a negative value for either makes the Rect constructor throw
                // before Arrange is called.
                solver.Arrange(paths, ratios, new System.Windows.Rect(ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(21740), ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(21748), (double) LastTicks, (double) CreatedTicks), ConstantTable.c00928cca449e24ec1827284b7245cebe(21756) != 0);
                // Emit receives the same LastTicks and CreatedTicks values, keeping it consistent
                // with the Rect given to Arrange.
                solver.Emit(Elements, LastTicks, CreatedTicks, ConstantTable.c00928cca449e24ec1827284b7245cebe(21760) != 0);
                return solver.IsFitted;
            }
            // Reached only after the fallback branch; the solver branch has already returned.
            return ConstantTable.c00928cca449e24ec1827284b7245cebe(21764) != 0;
        }

        public bool TryMergeStartPass() {
            // Runs TryMergeStart with apply set from a ConstantTable value and returns its result
            // unchanged.
            return TryMergeStart(ConstantTable.c00928cca449e24ec1827284b7245cebe(21768) != 0);
        }

        /// <summary>
        /// Looks for a RectItem aligned with the active one along one axis and lying directly
        /// before it along that axis. The first qualifying neighbour in index order decides the
        /// outcome, so any later candidates are never examined.
        /// </summary>
        public bool TryMergeStart(bool apply) {
            RectItem active;
            int index;
            RectItem other;
            Rect merged = default(Rect);
            // Below the ConstantTable minimum, Elements is never read and the fallthrough result
            // is returned.
            if (ActiveElement >= ConstantTable.c00928cca449e24ec1827284b7245cebe(21772)) {
                // Elements entries are cast to RectItem; any entry of another type throws
                // InvalidCastException here or inside the loop.
                active = (RectItem) StaticHolder65.cb7165ea8d6e2d44b82f0e32b5e976cf5(Elements, ActiveElement);
                // The loop bound is read from Elements on each pass, but the body returns right
                // after any merge, so a changed count never reaches a further iteration.
                for (index = ConstantTable.c00928cca449e24ec1827284b7245cebe(21776);
                    index < StaticHolder10.cb7165ea8d6e2d44b82f0e32b5e976cf5(Elements);
                    index += ConstantTable.c00928cca449e24ec1827284b7245cebe(21820)
                ) {
                    if (index != ActiveElement) {
                        other = (RectItem) StaticHolder65.cb7165ea8d6e2d44b82f0e32b5e976cf5(Elements, index);
                        // The first two tests require DefaultInstanceHolder06 and Holder39 of both
                        // bounds to differ by less than their tolerances; each comparison is
                        // strict, so a difference exactly equal to the tolerance fails.
                        if (InstanceHolder123.c1e2335350c6377d02a94d53c8e8c9c13(DefaultInstanceHolder06.c1e2335350c6377d02a94d53c8e8c9c13(ref active.bounds) - DefaultInstanceHolder06.c1e2335350c6377d02a94d53c8e8c9c13(ref other.bounds)) < ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(21780)) {
                            if (InstanceHolder123.c1e2335350c6377d02a94d53c8e8c9c13(Holder39.c1e2335350c6377d02a94d53c8e8c9c13(ref active.bounds) - Holder39.c1e2335350c6377d02a94d53c8e8c9c13(ref other.bounds)) < ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(21788)) {
                                // Adjacency test: DefaultInstanceHolder03 of active must lie
                                // within tolerance of other's DefaultInstanceHolder03 plus
                                // InstanceHolder08.
                                if (InstanceHolder123.c1e2335350c6377d02a94d53c8e8c9c13(DefaultInstanceHolder03.c1e2335350c6377d02a94d53c8e8c9c13(ref active.bounds) - (DefaultInstanceHolder03.c1e2335350c6377d02a94d53c8e8c9c13(ref other.bounds) + InstanceHolder08.c1e2335350c6377d02a94d53c8e8c9c13(ref other.bounds))) < ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(21796)) {
                                    // A match where neither item passes
                                    // cd91450ae3dce0ca2293e4c04efe014f9 ends the search at once
                                    // with its own result, even when apply is set, and nothing is
                                    // changed.
                                    if (!other.cd91450ae3dce0ca2293e4c04efe014f9() && !active.cd91450ae3dce0ca2293e4c04efe014f9()) {
                                        return ConstantTable.c00928cca449e24ec1827284b7245cebe(21804) != 0;
                                    }
                                    // With apply false the method only reports that a merge is
                                    // possible and leaves Elements and ActiveElement untouched.
                                    if (apply) {
                                        // merged takes other's DefaultInstanceHolder03, active's
                                        // DefaultInstanceHolder06, the sum of both
                                        // InstanceHolder08 values and active's Holder39, so the
                                        // summed value covers the span of both rectangles.
                                        Holder143.c1e2335350c6377d02a94d53c8e8c9c13(ref merged, DefaultInstanceHolder03.c1e2335350c6377d02a94d53c8e8c9c13(ref other.bounds), DefaultInstanceHolder06.c1e2335350c6377d02a94d53c8e8c9c13(ref active.bounds), InstanceHolder08.c1e2335350c6377d02a94d53c8e8c9c13(ref other.bounds) + InstanceHolder08.c1e2335350c6377d02a94d53c8e8c9c13(ref active.bounds), Holder39.c1e2335350c6377d02a94d53c8e8c9c13(ref active.bounds));
                                        // When other passes the check, active keeps the merged
                                        // bounds and other's index goes to SingletonHolder71.
                                        if (other.cd91450ae3dce0ca2293e4c04efe014f9()) {
                                            active.bounds = merged;
                                            SingletonHolder71.cb7165ea8d6e2d44b82f0e32b5e976cf5(Elements, index);
                                            // ActiveElement is lowered by a ConstantTable step
                                            // only when index precedes it; an index after it
                                            // leaves ActiveElement as is.
                                            if (index < ActiveElement) {
                                                ActiveElement -= ConstantTable.c00928cca449e24ec1827284b7245cebe(21808);
                                            }
                                        }
                                            else {
                                            // Otherwise other keeps the merged bounds,
                                            // ActiveElement's own position goes to
                                            // SingletonHolder71, and ActiveElement is moved to
                                            // other's position.
                                            other.bounds = merged;
                                            SingletonHolder71.cb7165ea8d6e2d44b82f0e32b5e976cf5(Elements, ActiveElement);
                                            // If the active entry came before other, ActiveElement
                                            // becomes index minus a ConstantTable step; otherwise
                                            // it is index unchanged.
                                            if (ActiveElement < index) {
                                                ActiveElement = index - ConstantTable.c00928cca449e24ec1827284b7245cebe(21812);
                                            }
                                            else {
                                                ActiveElement = index;
                                            }
                                        }
                                    }
                                    // The match result is returned whether or not apply was set.
                                    return ConstantTable.c00928cca449e24ec1827284b7245cebe(21816) != 0;
                                }
                            }
                        }
                    }
                }
            }
            // Returned when ActiveElement is below the minimum or no entry passes all three tests.
            return ConstantTable.c00928cca449e24ec1827284b7245cebe(21824) != 0;
        }

        public bool TryMergeEndPass() {
            // Runs TryMergeEnd with a ConstantTable apply flag.
            return TryMergeEnd(ConstantTable.c00928cca449e24ec1827284b7245cebe(21828) != 0);
        }

        /// <summary>
        /// Mirror of TryMergeStart: here other must begin where active ends, tested as other's
        /// DefaultInstanceHolder03 against active's DefaultInstanceHolder03 plus InstanceHolder08.
        /// </summary>
        public bool TryMergeEnd(bool apply) {
            RectItem active;
            int index;
            RectItem other;
            Rect merged = default(Rect);
            if (ActiveElement >= ConstantTable.c00928cca449e24ec1827284b7245cebe(21832)) {
                active = (RectItem) StaticHolder65.cb7165ea8d6e2d44b82f0e32b5e976cf5(Elements, ActiveElement);
                index = ConstantTable.c00928cca449e24ec1827284b7245cebe(21836);
                while (index < StaticHolder10.cb7165ea8d6e2d44b82f0e32b5e976cf5(Elements)) {
                    if (index != ActiveElement) {
                        other = (RectItem) StaticHolder65.cb7165ea8d6e2d44b82f0e32b5e976cf5(Elements, index);
                        if (InstanceHolder123.c1e2335350c6377d02a94d53c8e8c9c13(DefaultInstanceHolder06.c1e2335350c6377d02a94d53c8e8c9c13(ref active.bounds) - DefaultInstanceHolder06.c1e2335350c6377d02a94d53c8e8c9c13(ref other.bounds)) < ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(21840)) {
                            if (InstanceHolder123.c1e2335350c6377d02a94d53c8e8c9c13(Holder39.c1e2335350c6377d02a94d53c8e8c9c13(ref active.bounds) - Holder39.c1e2335350c6377d02a94d53c8e8c9c13(ref other.bounds)) < ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(21848)) {
                                if (InstanceHolder123.c1e2335350c6377d02a94d53c8e8c9c13(DefaultInstanceHolder03.c1e2335350c6377d02a94d53c8e8c9c13(ref other.bounds) - (DefaultInstanceHolder03.c1e2335350c6377d02a94d53c8e8c9c13(ref active.bounds) + InstanceHolder08.c1e2335350c6377d02a94d53c8e8c9c13(ref active.bounds))) < ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(21856)) {
                                    // The nested checks behave like the combined test in
                                    // TryMergeStart: only when both items fail
                                    // cd91450ae3dce0ca2293e4c04efe014f9 does the early result come
                                    // back.
                                    if (!other.cd91450ae3dce0ca2293e4c04efe014f9()) {
                                        if (!active.cd91450ae3dce0ca2293e4c04efe014f9()) {
                                            return ConstantTable.c00928cca449e24ec1827284b7245cebe(21864) != 0;
                                        }
                                    }
                                    if (apply) {
                                        // Unlike TryMergeStart, merged begins at active's
                                        // DefaultInstanceHolder03, since active is the leading
                                        // item here; the InstanceHolder08 values are summed as
                                        // before.
                                        Holder143.c1e2335350c6377d02a94d53c8e8c9c13(ref merged, DefaultInstanceHolder03.c1e2335350c6377d02a94d53c8e8c9c13(ref active.bounds), DefaultInstanceHolder06.c1e2335350c6377d02a94d53c8e8c9c13(ref active.bounds), InstanceHolder08.c1e2335350c6377d02a94d53c8e8c9c13(ref other.bounds) + InstanceHolder08.c1e2335350c6377d02a94d53c8e8c9c13(ref active.bounds), Holder39.c1e2335350c6377d02a94d53c8e8c9c13(ref active.bounds));
                                        if (other.cd91450ae3dce0ca2293e4c04efe014f9()) {
                                            active.bounds = merged;
                                            SingletonHolder71.cb7165ea8d6e2d44b82f0e32b5e976cf5(Elements, index);
                                            if (index < ActiveElement) {
                                                ActiveElement -= ConstantTable.c00928cca449e24ec1827284b7245cebe(21868);
                                            }
                                        }
                                            else {
                                            other.bounds = merged;
                                            SingletonHolder71.cb7165ea8d6e2d44b82f0e32b5e976cf5(Elements, ActiveElement);
                                            if (ActiveElement < index) {
                                                ActiveElement = index - ConstantTable.c00928cca449e24ec1827284b7245cebe(21872);
                                            }
                                            else {
                                                ActiveElement = index;
                                            }
                                        }
                                    }
                                    return ConstantTable.c00928cca449e24ec1827284b7245cebe(21876) != 0;
                                }
                            }
                        }
                    }
                    // The step sits after the if block, so skipping the active index still
                    // advances the loop.
                    index += ConstantTable.c00928cca449e24ec1827284b7245cebe(21880);
                }
            }
            return ConstantTable.c00928cca449e24ec1827284b7245cebe(21884) != 0;
        }

        public bool TryMergeAbovePass() {
            // Runs TryMergeAbove with a ConstantTable apply flag.
            return TryMergeAbove(ConstantTable.c00928cca449e24ec1827284b7245cebe(21888) != 0);
        }

        /// <summary>
        /// Same search on the other axis: alignment is checked on DefaultInstanceHolder03 and
        /// InstanceHolder08, and adjacency on DefaultInstanceHolder06 and Holder39.
        /// </summary>
        public bool TryMergeAbove(bool apply) {
            RectItem active;
            int index;
            RectItem other;
            Rect merged = default(Rect);
            if (ActiveElement >= ConstantTable.c00928cca449e24ec1827284b7245cebe(21892)) {
                active = (RectItem) StaticHolder65.cb7165ea8d6e2d44b82f0e32b5e976cf5(Elements, ActiveElement);
                index = ConstantTable.c00928cca449e24ec1827284b7245cebe(21896);
                while (index < StaticHolder10.cb7165ea8d6e2d44b82f0e32b5e976cf5(Elements)) {
                    if (index != ActiveElement) {
                        other = (RectItem) StaticHolder65.cb7165ea8d6e2d44b82f0e32b5e976cf5(Elements, index);
                        if (InstanceHolder123.c1e2335350c6377d02a94d53c8e8c9c13(DefaultInstanceHolder03.c1e2335350c6377d02a94d53c8e8c9c13(ref active.bounds) - DefaultInstanceHolder03.c1e2335350c6377d02a94d53c8e8c9c13(ref other.bounds)) < ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(21900)) {
                            if (InstanceHolder123.c1e2335350c6377d02a94d53c8e8c9c13(InstanceHolder08.c1e2335350c6377d02a94d53c8e8c9c13(ref active.bounds) - InstanceHolder08.c1e2335350c6377d02a94d53c8e8c9c13(ref other.bounds)) < ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(21908)) {
                                // other's DefaultInstanceHolder06 must lie within tolerance of
                                // active's DefaultInstanceHolder06 plus Holder39.
                                if (InstanceHolder123.c1e2335350c6377d02a94d53c8e8c9c13(DefaultInstanceHolder06.c1e2335350c6377d02a94d53c8e8c9c13(ref other.bounds) - (DefaultInstanceHolder06.c1e2335350c6377d02a94d53c8e8c9c13(ref active.bounds) + Holder39.c1e2335350c6377d02a94d53c8e8c9c13(ref active.bounds))) < ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(21916)) {
                                    if (!other.cd91450ae3dce0ca2293e4c04efe014f9()) {
                                        if (!active.cd91450ae3dce0ca2293e4c04efe014f9()) {
                                            return ConstantTable.c00928cca449e24ec1827284b7245cebe(21924) != 0;
                                        }
                                    }
                                    if (apply) {
                                        // Here the Holder39 values are summed and other's
                                        // InstanceHolder08 is used as given, while TryMergeStart
                                        // and TryMergeEnd sum InstanceHolder08.
                                        Holder143.c1e2335350c6377d02a94d53c8e8c9c13(ref merged, DefaultInstanceHolder03.c1e2335350c6377d02a94d53c8e8c9c13(ref active.bounds), DefaultInstanceHolder06.c1e2335350c6377d02a94d53c8e8c9c13(ref active.bounds), InstanceHolder08.c1e2335350c6377d02a94d53c8e8c9c13(ref other.bounds), Holder39.c1e2335350c6377d02a94d53c8e8c9c13(ref active.bounds) + Holder39.c1e2335350c6377d02a94d53c8e8c9c13(ref other.bounds));
                                        if (other.cd91450ae3dce0ca2293e4c04efe014f9()) {
                                            active.bounds = merged;
                                            SingletonHolder71.cb7165ea8d6e2d44b82f0e32b5e976cf5(Elements, index);
                                            if (index < ActiveElement) {
                                                ActiveElement -= ConstantTable.c00928cca449e24ec1827284b7245cebe(21928);
                                            }
                                        }
                                            else {
                                            other.bounds = merged;
                                            SingletonHolder71.cb7165ea8d6e2d44b82f0e32b5e976cf5(Elements, ActiveElement);
                                            if (ActiveElement < index) {
                                                ActiveElement = index - ConstantTable.c00928cca449e24ec1827284b7245cebe(21932);
                                            }
                                            else {
                                                ActiveElement = index;
                                            }
                                        }
                                    }
                                    return ConstantTable.c00928cca449e24ec1827284b7245cebe(21936) != 0;
                                }
                            }
                        }
                    }
                    index += ConstantTable.c00928cca449e24ec1827284b7245cebe(21940);
                }
            }
            return ConstantTable.c00928cca449e24ec1827284b7245cebe(21944) != 0;
        }

        public bool TryMergeBelowPass() {
            // Forwards to TrySnapRects with a ConstantTable flag and returns its result unchanged.
            return TrySnapRects(ConstantTable.c00928cca449e24ec1827284b7245cebe(21948) != 0);
        }
    }
}
