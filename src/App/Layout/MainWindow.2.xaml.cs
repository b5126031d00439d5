/*
 * Handles commands that rotate, spread out, resize, reorder, crop or sort the items of the current
 * layout, plus two public entry points that apply settings or clear a callback. Most handlers call
 * RecordHistory with two flags and a label from ConstantTable and StringTable, then run a layout
 * operation, then invoke Holder70 on ZoomController. Most then call RefreshView2, RefreshPanels
 * and ApplyControlStates in that order. Layout-specific operations are reached by casting the
 * shared layout field, mostly gated by Holder104 checks on layout.Title. Every private event
 * handler does nothing while isLoading is set.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace App.Layout
{
    public partial class MainWindow2 : Window
    {
        /// <summary>
        /// Resets angles on a cloud-style layout; unlike most handlers here, it follows Holder70
        /// with none of the refresh calls.
        /// </summary>
        private void setAllRotationsZero(object sender, RoutedEventArgs e)
        {
            // Returning while isLoading is set keeps handlers fired during loading from recording
            // history or changing the layout.
            if (isLoading)
                return;

            // History is recorded before the change, so the stored state is the one before
            // ResetAngles runs.
            RecordHistory(ConstantTable.GetInt(4032) != 0, ConstantTable.GetInt(4036) != 0, StringTable.Get(13550));

            // set all rotations to zero
            if (Holder104.Invoke(layout.Title, StringTable.Get(10680)) ||
                Holder104.Invoke(layout.Title, StringTable.Get(10689)))
            {
                ((CloudLayoutBase)layout).ResetAngles();
            }

            Holder70.Invoke(ZoomController);
        }

        private void spreadout(object sender, RoutedEventArgs e)
        {
            if (isLoading)
                return;

            RecordHistory(ConstantTable.GetInt(4040) != 0, ConstantTable.GetInt(4044) != 0, StringTable.Get(13589));

            // spread out the pictures so that they don't overlap
            if (Holder104.Invoke(layout.Title, StringTable.Get(10680)) ||
                Holder104.Invoke(layout.Title, StringTable.Get(10689)))
            {
                ((CloudLayoutBase)layout).RaiseLayoutChanged();
            }
            // After the layout call, the view, the panels and the control states are refreshed in
            // this order.
            Holder70.Invoke(ZoomController);
            RefreshView2();
            RefreshPanels();
            ApplyControlStates();
        }

        /// <summary>
        /// Calls UpdateLayout2 directly, with no RecordHistory call, no title check and no refresh
        /// calls.
        /// </summary>
        private void cropSelected(object sender, RoutedEventArgs e)
        {
            if (isLoading)
                return;

            // crop the selected pictures
            layout.UpdateLayout2();
        }

        private void moveSelectedPictureUp(object sender, RoutedEventArgs e)
        {
            if (isLoading)
                return;

            // Each handler passes its own ConstantTable pair and StringTable label; the history
            // call itself is the same in every handler.
            RecordHistory(ConstantTable.GetInt(4048) != 0, ConstantTable.GetInt(4052) != 0, StringTable.Get(13608));

            // move a selected picture up
            if (Holder104.Invoke(layout.Title, StringTable.Get(10680)) ||
                Holder104.Invoke(layout.Title, StringTable.Get(10689)))
            {
                ((CloudLayoutBase)layout).RemoveCurrent();
            }
            Holder70.Invoke(ZoomController);
            RefreshView2();
            RefreshPanels();
            ApplyControlStates();
        }

        private void moveSelectedPictureDown(object sender, RoutedEventArgs e)
        {
            if (isLoading)
                return;

            RecordHistory(ConstantTable.GetInt(4056) != 0, ConstantTable.GetInt(4060) != 0, StringTable.Get(13651));

            // Calls PushToFront on the cloud layout under the same two-entry title check.
            if (Holder104.Invoke(layout.Title, StringTable.Get(10680)) ||
                Holder104.Invoke(layout.Title, StringTable.Get(10689)))
            {
                ((CloudLayoutBase)layout).PushToFront();
            }
            Holder70.Invoke(ZoomController);
            RefreshView2();
            RefreshPanels();
            ApplyControlStates();
        }

        private void equateAllInSize(object sender, RoutedEventArgs e)
        {
            if (isLoading)
                return;

            RecordHistory(ConstantTable.GetInt(4064) != 0, ConstantTable.GetInt(4068) != 0, StringTable.Get(13698));

            // Calls NormalizeSizes; the refresh sequence below runs whether or not the title check
            // passes.
            if (Holder104.Invoke(layout.Title, StringTable.Get(10680)) ||
                Holder104.Invoke(layout.Title, StringTable.Get(10689)))
            {
                ((CloudLayoutBase)layout).NormalizeSizes();
            }
            Holder70.Invoke(ZoomController);
            RefreshView2();
            RefreshPanels();
            ApplyControlStates();
        }

        private void increaseAllInSize(object sender, RoutedEventArgs e)
        {
            if (isLoading)
                return;

            RecordHistory(ConstantTable.GetInt(4072) != 0, ConstantTable.GetInt(4076) != 0, StringTable.Get(13729));

            // Calls EnlargeWords, while decreaseAllInSize calls ShrinkWords under the same title
            // check.
            if (Holder104.Invoke(layout.Title, StringTable.Get(10680)) ||
                Holder104.Invoke(layout.Title, StringTable.Get(10689)))
            {
                ((CloudLayoutBase)layout).EnlargeWords();
            }
            Holder70.Invoke(ZoomController);
            RefreshView2();
            RefreshPanels();
            ApplyControlStates();
        }

        private void decreaseAllInSize(object sender, RoutedEventArgs e)
        {
            if (isLoading)
                return;

            RecordHistory(ConstantTable.GetInt(4080) != 0, ConstantTable.GetInt(4084) != 0, StringTable.Get(13764));

            if (Holder104.Invoke(layout.Title, StringTable.Get(10680)) ||
                Holder104.Invoke(layout.Title, StringTable.Get(10689)))
            {
                ((CloudLayoutBase)layout).ShrinkWords();
            }
            Holder70.Invoke(ZoomController);
            RefreshView2();
            RefreshPanels();
            ApplyControlStates();
        }

        private void spreadoutToGrid(object sender, RoutedEventArgs e)
        {
            if (isLoading)
                return;

            RecordHistory(ConstantTable.GetInt(4088) != 0, ConstantTable.GetInt(4092) != 0, StringTable.Get(13799));

            // Calls ArrangeInGrid on a cloud-style layout.
            if (Holder104.Invoke(layout.Title, StringTable.Get(10680)) ||
                Holder104.Invoke(layout.Title, StringTable.Get(10689)))
            {
                ((CloudLayoutBase)layout).ArrangeInGrid();
            }
            Holder70.Invoke(ZoomController);
            RefreshView2();
            RefreshPanels();
            ApplyControlStates();
        }

        private void spreadoutToMosaic(object sender, RoutedEventArgs e)
        {
            if (isLoading)
                return;

            RecordHistory(ConstantTable.GetInt(4096) != 0, ConstantTable.GetInt(4100) != 0, StringTable.Get(13830));

            // Only the first of the two title entries is checked here, and layout is cast to
            // TreemapLayout rather than CloudLayoutBase.
            if (Holder104.Invoke(layout.Title, StringTable.Get(10680)))
            {
                ((TreemapLayout)layout).ArrangeGroups();
            }
            Holder70.Invoke(ZoomController);
            RefreshView2();
            RefreshPanels();
            ApplyControlStates();
        }

        private void rotateSelectedToZero(object sender, RoutedEventArgs e)
        {
            if (isLoading)
                return;

            RecordHistory(ConstantTable.GetInt(4104) != 0, ConstantTable.GetInt(4108) != 0, StringTable.Get(13865));

            // Calls ZeroAngle under the same two-entry title check that setAllRotationsZero uses
            // for ResetAngles.
            if (Holder104.Invoke(layout.Title, StringTable.Get(10680)) ||
                Holder104.Invoke(layout.Title, StringTable.Get(10689)))
            {
                ((CloudLayoutBase)layout).ZeroAngle();
            }
            Holder70.Invoke(ZoomController);
            RefreshView2();
            RefreshPanels();
            ApplyControlStates();
        }

        /// <summary>
        /// Has two exclusive paths: one calls SetSettings, the other calls SetCallback. Both use
        /// the same history label. The value argument is used only by the second path.
        /// </summary>
        public void ApplySettings(double value, CallbackHandler handler, Dictionary<string, object> transform)
        {
            // The first path needs a non-null transform for which SingletonHolder42 returns true
            // with the StringTable key. It returns early, so SetCallback is skipped even when
            // ActiveElement would pass the threshold below.
            if (transform != null && SingletonHolder42.Invoke(transform, StringTable.Get(13906)))
            {
                RecordHistory(ConstantTable.GetInt(4112) != 0, ConstantTable.GetInt(4116) != 0, StringTable.Get(13963));
                layout.SetSettings(handler);
                Holder70.Invoke(ZoomController);
                RefreshView2();
                RefreshPanels();
                ApplyControlStates();
                return;
            }

            // Reached only when transform is null or the check above fails. Nothing, not even
            // history, is recorded when ActiveElement is below the ConstantTable threshold.
            if (layout.ActiveElement >= ConstantTable.GetInt(4120))
            {
                RecordHistory(ConstantTable.GetInt(4124) != 0, ConstantTable.GetInt(4128) != 0, StringTable.Get(13963));
                layout.SetCallback(value, handler);
                Holder70.Invoke(ZoomController);
                RefreshView2();
                RefreshPanels();
                ApplyControlStates();
            }
        }

        /// <summary>
        /// Clears a callback on the layout. It has no isLoading check, and does nothing unless
        /// ActiveElement reaches a ConstantTable threshold.
        /// </summary>
        public void RefreshLayout()
        {
            if (layout.ActiveElement >= ConstantTable.GetInt(4132))
            {
                RecordHistory(ConstantTable.GetInt(4136) != 0, ConstantTable.GetInt(4140) != 0, StringTable.Get(13992));

                // The two cloud title entries are checked first. The third entry leads to the
                // ThumbnailLayout cast. When none match, history is still recorded and the refresh
                // sequence still runs.
                if (Holder104.Invoke(layout.Title, StringTable.Get(10680)) ||
                    Holder104.Invoke(layout.Title, StringTable.Get(10689)))
                {
                    ((CloudLayoutBase)layout).ClearCallback();
                }
                else if (Holder104.Invoke(layout.Title, StringTable.Get(10780)))
                {
                    ((ThumbnailLayout)layout).ClearCallback();
                }
                Holder70.Invoke(ZoomController);
                RefreshView2();
                RefreshPanels();
                ApplyControlStates();
            }
        }

        /// <summary>
        /// Sorts a CellGrid layout according to the value Holder30 returns for SecondComboBox2.
        /// </summary>
        private void sort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isLoading)
                return;

            // Returns before recording history unless Holder30's result equals one of four
            // ConstantTable values.
            if (Holder30.Invoke(SecondComboBox2) != ConstantTable.GetInt(4144) &&
                Holder30.Invoke(SecondComboBox2) != ConstantTable.GetInt(4148) &&
                Holder30.Invoke(SecondComboBox2) != ConstantTable.GetInt(4152) &&
                Holder30.Invoke(SecondComboBox2) != ConstantTable.GetInt(4156))
                return;

            RecordHistory(ConstantTable.GetInt(4160) != 0, ConstantTable.GetInt(4164) != 0, StringTable.Get(14037));

            // Each branch compares against its own ConstantTable entry and passes three flags from
            // the table to SortCells. If none of the branches match, no sort happens, but history
            // is already recorded and the refresh below still runs.
            if (Holder30.Invoke(SecondComboBox2) == ConstantTable.GetInt(4168))
            {
                ((CellGrid)layout).SortCells(ConstantTable.GetInt(4172) != 0, ConstantTable.GetInt(4176) != 0, ConstantTable.GetInt(4180) != 0);
            }
            else if (Holder30.Invoke(SecondComboBox2) == ConstantTable.GetInt(4184))
            {
                ((CellGrid)layout).SortCells(ConstantTable.GetInt(4188) != 0, ConstantTable.GetInt(4192) != 0, ConstantTable.GetInt(4196) != 0);
            }
            else if (Holder30.Invoke(SecondComboBox2) == ConstantTable.GetInt(4200))
            {
                ((CellGrid)layout).SortCells(ConstantTable.GetInt(4204) != 0, ConstantTable.GetInt(4208) != 0, ConstantTable.GetInt(4212) != 0);
            }
            else if (Holder30.Invoke(SecondComboBox2) == ConstantTable.GetInt(4216))
            {
                ((CellGrid)layout).SortCells(ConstantTable.GetInt(4220) != 0, ConstantTable.GetInt(4224) != 0, ConstantTable.GetInt(4228) != 0);
            }
            // Runs after any branch, or after none, so the view and controls are refreshed
            // whenever the early-return check passed.
            Holder70.Invoke(ZoomController);
            RefreshView2();
            RefreshPanels();
            ApplyControlStates();
        }
    }
}
