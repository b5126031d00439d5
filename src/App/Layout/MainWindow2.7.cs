/*
 * Handles the window's combo box and button events that edit the current layout. Each handler
 * first returns while isLoading is set. When an edit goes ahead, it records a history entry
 * labelled with a StringTable string and then changes the layout by casting this.layout to the
 * type that the action targets. The combo handlers turn the selected value into an action or a
 * LevelCode by comparing it with ConstantTable entries. The cloud and row handlers act only when
 * layout.Title passes a Holder104 check, and most handlers end with the same refresh calls.
 */
namespace App.Layout {
    using System.Windows;
    
    public partial class MainWindow2 : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        /// <summary>
        /// Reads FourthComboBox through Holder30 and runs one of four FlowLayout operations,
        /// passing each a flag taken from ConstantTable. The cast throws InvalidCastException if
        /// layout is not a FlowLayout, and nothing here checks the type first.
        /// </summary>
        private void mergeCells_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            // While isLoading is set, the handler writes no history entry and leaves the layout
            // and the view untouched.
            if (this.isLoading) {
                return;
            }
            // Returns unless the value equals one of four accepted ConstantTable entries. Holder30
            // is invoked again for each comparison instead of once.
            if ((((Holder30.Invoke(this.FourthComboBox) 
                        != ConstantTable.Get(4232)) 
                        && (Holder30.Invoke(this.FourthComboBox) 
                        != ConstantTable.Get(4236))) 
                        && ((Holder30.Invoke(this.FourthComboBox) 
                        != ConstantTable.Get(4240)) 
                        && (Holder30.Invoke(this.FourthComboBox) 
                        != ConstantTable.Get(4244))))) {
                return;
            }
            // History is recorded only after the guard passes and before any layout call. Both
            // flags are ConstantTable entries compared with zero.
            this.RecordHistory((ConstantTable.Get(4248) != 0), (ConstantTable.Get(4252) != 0), StringTable.Get(14080));
            // These branch constants are separate entries from the ones in the guard above. If a
            // value passes the guard but matches none of them, the history entry and the refresh
            // below still happen, with no layout call.
            if ((Holder30.Invoke(this.FourthComboBox) 
                        == ConstantTable.Get(4256))) {
                ((FlowLayout)(this.layout)).TryMergeStart(ConstantTable.Get(4260) != 0);
            }
            else {
                if ((Holder30.Invoke(this.FourthComboBox) == ConstantTable.Get(4264))) {
                    ((FlowLayout)(this.layout)).TrySnapRects(ConstantTable.Get(4268) != 0);
                }
                else {
                    if ((Holder30.Invoke(this.FourthComboBox) == ConstantTable.Get(4272))) {
                        ((FlowLayout)(this.layout)).TryMergeEnd(ConstantTable.Get(4276) != 0);
                    }
                    else {
                        if ((Holder30.Invoke(this.FourthComboBox) == ConstantTable.Get(4280))) {
                            ((FlowLayout)(this.layout)).TryMergeAbove(ConstantTable.Get(4284) != 0);
                        }
                    }
                }
            }
            // This order closes the handler: Holder70 on ZoomController, then RefreshView2,
            // RefreshToolbar and ApplyControlStates. The shape and cloud handlers below repeat it.
            Holder70.Invoke(this.ZoomController);
            this.RefreshView2();
            this.RefreshToolbar();
            this.ApplyControlStates();
        }
        
        /// <summary>
        /// Maps the value from FirstComboBox2 to a LevelCode through nine comparisons, then applies
        /// it with AssignNodeToAll on the layout cast to TreemapSeries.
        /// </summary>
        private void shapeChangeAll_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if (this.isLoading) {
                return;
            }
            // Every matching branch overwrites this starting value, and an unmatched value
            // returns, so the starting value never reaches AssignNodeToAll.
            LevelCode levelCode = ((LevelCode)(ConstantTable.Get(4288)));
            if ((Holder30.Invoke(this.FirstComboBox2) 
                        == ConstantTable.Get(4292))) {
                levelCode = ((LevelCode)(ConstantTable.Get(4296)));
            }
            else {
                if ((Holder30.Invoke(this.FirstComboBox2) 
                            == ConstantTable.Get(4300))) {
                    levelCode = ((LevelCode)(ConstantTable.Get(4304)));
                }
                else {
                    if ((Holder30.Invoke(this.FirstComboBox2) 
                                == ConstantTable.Get(4308))) {
                        levelCode = ((LevelCode)(ConstantTable.Get(4312)));
                    }
                    else {
                        if ((Holder30.Invoke(this.FirstComboBox2) 
                                    == ConstantTable.Get(4316))) {
                            levelCode = ((LevelCode)(ConstantTable.Get(4320)));
                        }
                        else {
                            if ((Holder30.Invoke(this.FirstComboBox2) 
                                        == ConstantTable.Get(4324))) {
                                levelCode = ((LevelCode)(ConstantTable.Get(4328)));
                            }
                            else {
                                if ((Holder30.Invoke(this.FirstComboBox2) 
                                            == ConstantTable.Get(4332))) {
                                    levelCode = ((LevelCode)(ConstantTable.Get(4336)));
                                }
                                else {
                                    if ((Holder30.Invoke(this.FirstComboBox2) 
                                                == ConstantTable.Get(4340))) {
                                        levelCode = ((LevelCode)(ConstantTable.Get(4344)));
                                    }
                                    else {
                                        if ((Holder30.Invoke(this.FirstComboBox2) 
                                                    == ConstantTable.Get(4348))) {
                                            levelCode = ((LevelCode)(ConstantTable.Get(4352)));
                                        }
                                        else {
                                            if ((Holder30.Invoke(this.FirstComboBox2) 
                                                        == ConstantTable.Get(4356))) {
                                                levelCode = ((LevelCode)(ConstantTable.Get(4360)));
                                            }
                                            else {
                                                // An unmatched value returns before RecordHistory.
                                                // Unlike mergeCells, an unknown selection leaves no
                                                // history entry and triggers no refresh.
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The cast to TreemapSeries runs with no Title check, so it throws
            // InvalidCastException if layout is another type.
            this.RecordHistory((ConstantTable.Get(4364) != 0), (ConstantTable.Get(4368) != 0), StringTable.Get(14135));
            ((TreemapSeries)(this.layout)).AssignNodeToAll(levelCode);
            Holder70.Invoke(this.ZoomController);
            this.RefreshView2();
            this.RefreshToolbar();
            this.ApplyControlStates();
        }
        
        /// <summary>
        /// Uses the same mapping scheme as the handler above, but reads FifthComboBox2, uses its
        /// own ConstantTable entries and calls AssignNode in place of AssignNodeToAll.
        /// </summary>
        private void shapeChangeSelected_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if (this.isLoading) {
                return;
            }
            LevelCode levelCode = ((LevelCode)(ConstantTable.Get(4372)));
            if ((Holder30.Invoke(this.FifthComboBox2) 
                        == ConstantTable.Get(4376))) {
                levelCode = ((LevelCode)(ConstantTable.Get(4380)));
            }
            else {
                if ((Holder30.Invoke(this.FifthComboBox2) 
                            == ConstantTable.Get(4384))) {
                    levelCode = ((LevelCode)(ConstantTable.Get(4388)));
                }
                else {
                    if ((Holder30.Invoke(this.FifthComboBox2) 
                                == ConstantTable.Get(4392))) {
                        levelCode = ((LevelCode)(ConstantTable.Get(4396)));
                    }
                    else {
                        if ((Holder30.Invoke(this.FifthComboBox2) 
                                    == ConstantTable.Get(4400))) {
                            levelCode = ((LevelCode)(ConstantTable.Get(4404)));
                        }
                        else {
                            if ((Holder30.Invoke(this.FifthComboBox2) 
                                        == ConstantTable.Get(4408))) {
                                levelCode = ((LevelCode)(ConstantTable.Get(4412)));
                            }
                            else {
                                if ((Holder30.Invoke(this.FifthComboBox2) 
                                            == ConstantTable.Get(4416))) {
                                    levelCode = ((LevelCode)(ConstantTable.Get(4420)));
                                }
                                else {
                                    if ((Holder30.Invoke(this.FifthComboBox2) 
                                                == ConstantTable.Get(4424))) {
                                        levelCode = ((LevelCode)(ConstantTable.Get(4428)));
                                    }
                                    else {
                                        if ((Holder30.Invoke(this.FifthComboBox2) 
                                                    == ConstantTable.Get(4432))) {
                                            levelCode = ((LevelCode)(ConstantTable.Get(4436)));
                                        }
                                        else {
                                            if ((Holder30.Invoke(this.FifthComboBox2) 
                                                        == ConstantTable.Get(4440))) {
                                                levelCode = ((LevelCode)(ConstantTable.Get(4444)));
                                            }
                                            else {
                                                // As above, an unmatched value returns before any
                                                // history entry or refresh.
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // History is recorded before AssignNode changes the layout. This cast to TreemapSeries
            // is also unchecked.
            this.RecordHistory((ConstantTable.Get(4448) != 0), (ConstantTable.Get(4452) != 0), StringTable.Get(14198));
            ((TreemapSeries)(this.layout)).AssignNode(levelCode);
            Holder70.Invoke(this.ZoomController);
            this.RefreshView2();
            this.RefreshToolbar();
            this.ApplyControlStates();
        }
        
        /// <summary>
        /// Records history before the Title check. When Holder104 rejects both strings, a history
        /// entry is still written and the view is refreshed, but ReduceWeight is not called.
        /// </summary>
        private void increaseSelectedInSize(object sender, System.Windows.RoutedEventArgs e) {
            if (this.isLoading) {
                return;
            }
            this.RecordHistory((ConstantTable.Get(4456) != 0), (ConstantTable.Get(4460) != 0), StringTable.Get(14271));
            // The Title check stands in front of the CloudLayoutBase cast, so layouts that fail
            // both comparisons never reach it.
            if ((Holder104.Invoke(this.layout.Title, StringTable.Get(10680)) 
                        || Holder104.Invoke(this.layout.Title, StringTable.Get(10689)))) {
                ((CloudLayoutBase)(this.layout)).ReduceWeight();
            }
            Holder70.Invoke(this.ZoomController);
            this.RefreshView2();
            this.RefreshToolbar();
            this.ApplyControlStates();
        }
        
        /// <summary>
        /// Follows the same pattern as the handler above, with the same two Title strings, but
        /// calls IncreaseWeight.
        /// </summary>
        private void decreaseSelectedInSize(object sender, System.Windows.RoutedEventArgs e) {
            if (this.isLoading) {
                return;
            }
            this.RecordHistory((ConstantTable.Get(4464) != 0), (ConstantTable.Get(4468) != 0), StringTable.Get(14316));
            // Passing either string is enough. With both rejected, only the history entry and the
            // refresh happen.
            if ((Holder104.Invoke(this.layout.Title, StringTable.Get(10680)) 
                        || Holder104.Invoke(this.layout.Title, StringTable.Get(10689)))) {
                ((CloudLayoutBase)(this.layout)).IncreaseWeight();
            }
            Holder70.Invoke(this.ZoomController);
            this.RefreshView2();
            this.RefreshToolbar();
            this.ApplyControlStates();
        }
        
        /// <summary>
        /// Follows the same unconditional history and Title-guarded cast, calling IncreaseAngle.
        /// </summary>
        private void rotateSelectedClockwise(object sender, System.Windows.RoutedEventArgs e) {
            if (this.isLoading) {
                return;
            }
            this.RecordHistory((ConstantTable.Get(4472) != 0), (ConstantTable.Get(4476) != 0), StringTable.Get(14361));
            if ((Holder104.Invoke(this.layout.Title, StringTable.Get(10680)) 
                        || Holder104.Invoke(this.layout.Title, StringTable.Get(10689)))) {
                ((CloudLayoutBase)(this.layout)).IncreaseAngle();
            }
            Holder70.Invoke(this.ZoomController);
            this.RefreshView2();
            this.RefreshToolbar();
            this.ApplyControlStates();
        }
        
        /// <summary>
        /// Follows the same pattern again, calling DecreaseAngle.
        /// </summary>
        private void rotateSelectedAntiClockwise(object sender, System.Windows.RoutedEventArgs e) {
            if (this.isLoading) {
                return;
            }
            this.RecordHistory((ConstantTable.Get(4480) != 0), (ConstantTable.Get(4484) != 0), StringTable.Get(14408));
            if ((Holder104.Invoke(this.layout.Title, StringTable.Get(10680)) 
                        || Holder104.Invoke(this.layout.Title, StringTable.Get(10689)))) {
                ((CloudLayoutBase)(this.layout)).DecreaseAngle();
            }
            Holder70.Invoke(this.ZoomController);
            this.RefreshView2();
            this.RefreshToolbar();
            this.ApplyControlStates();
        }
        
        /// <summary>
        /// Only when Holder104 accepts Title with StringTable.Get(10671) does this handler record
        /// history, change the row count and update the labels. The three refresh calls after the
        /// check run either way.
        /// </summary>
        private void increaseRowCount(object sender, System.Windows.RoutedEventArgs e) {
            if (this.isLoading) {
                return;
            }
            if ((Holder104.Invoke(this.layout.Title, StringTable.Get(10671)))) {
                // Unlike the cloud handlers, history here is recorded inside the check, so a
                // rejected Title writes no entry.
                this.RecordHistory((ConstantTable.Get(4520) != 0), (ConstantTable.Get(4524) != 0), StringTable.Get(14549));
                // The new count is the current RowCount plus ConstantTable.Get(4528). For a
                // RowCount of 5, the value passed to SetRowCount is 5 plus that entry.
                int rowCount = (((CellGrid)(this.layout)).RowCount 
                            + ConstantTable.Get(4528));
                ((CellGrid)(this.layout)).SetRowCount(rowCount);
                // Holder70 runs only inside the check here, not with the refresh calls below it.
                Holder70.Invoke(this.ZoomController);
                // Both labels get RowCount and ColumnCount read back from the grid after
                // SetRowCount, not the computed rowCount. They therefore show whatever the grid
                // holds once the call returns.
                Holder22.Invoke(this.FourthLabel, InstanceHolder012.Invoke(((CellGrid)(this.layout)).RowCount));
                Holder22.Invoke(this.columnCountLabel, InstanceHolder012.Invoke(((CellGrid)(this.layout)).ColumnCount));
            }
            // These calls are outside the Title check, so they run even when the layout was not
            // changed.
            this.RefreshView2();
            this.RefreshToolbar();
            this.ApplyControlStates();
        }
        
        /// <summary>
        /// Mirrors increaseRowCount, with its own history label and ConstantTable entries, and
        /// subtracts instead of adding.
        /// </summary>
        private void decreaseRowCount(object sender, System.Windows.RoutedEventArgs e) {
            if (this.isLoading) {
                return;
            }
            if ((Holder104.Invoke(this.layout.Title, StringTable.Get(10671)))) {
                this.RecordHistory((ConstantTable.Get(4532) != 0), (ConstantTable.Get(4536) != 0), StringTable.Get(14582));
                // The subtraction has no bound here. If RowCount is no larger than
                // ConstantTable.Get(4540), the value passed to SetRowCount is zero or negative.
                int rowCount = (((CellGrid)(this.layout)).RowCount 
                            - ConstantTable.Get(4540));
                ((CellGrid)(this.layout)).SetRowCount(rowCount);
                Holder70.Invoke(this.ZoomController);
                // As in increaseRowCount, the labels show the counts read back from the grid after
                // the call.
                Holder22.Invoke(this.FourthLabel, InstanceHolder012.Invoke(((CellGrid)(this.layout)).RowCount));
                Holder22.Invoke(this.columnCountLabel, InstanceHolder012.Invoke(((CellGrid)(this.layout)).ColumnCount));
            }
            // As above, the refresh runs whether or not the Title check passed.
            this.RefreshView2();
            this.RefreshToolbar();
            this.ApplyControlStates();
        }
    }
}
