/*
 * Event handlers that turn toolbar buttons, check boxes, radio buttons and combo box picks into
 * edits on the current collage document. Most handlers follow one order. They return at once while
 * suppressEvents is set, call MakeDocumentDirty with their own name, and pick a layout by
 * comparing document.Caption with strings such as "pile", "circlepile", "grid", "gallery" or
 * "centerframe". They then cast document to the matching layout type, call its operation, and
 * finish with collageView.InvalidateVisual followed by RefreshProperties, RefreshControls and
 * UpdateButtonStates. In every handler that edits the document, MakeDocumentDirty is called before
 * the edit is made. The document, suppressEvents and the named controls are shared with the rest
 * of MainWindow; CropSelectedTo and RemoveCropFromSelected are public and have no suppressEvents
 * check.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Xceed.Wpf.Toolkit;
using Newtonsoft.Json;

namespace Collage
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Handles only the "pile" and "circlepile" layouts, both through PhotoArrangement, so
        /// either document type must be castable to it or the cast throws InvalidCastException. For
        /// any other caption the document is still passed to MakeDocumentDirty and the view and
        /// panels still refresh, but nothing moves.
        /// </summary>
        private void moveSelectedPictureUp(object sender, RoutedEventArgs e)
        {
            // While suppressEvents is true the handler leaves before touching the document, so
            // setting this control from code causes no edit.
            if (suppressEvents) return;
            MakeDocumentDirty(true, false, "moveSelectedPictureUp");

            // Caption is compared as an exact, case-sensitive string, so "Pile" would match
            // neither branch.
            if (document.Caption.Equals("pile") || document.Caption.Equals("circlepile"))
                ((PhotoArrangement)document).BringSelectedToFront();

            // Redraw comes first, then the three refresh calls in the order the other refreshing
            // handlers also use.
            collageView.InvalidateVisual();

            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }
        
        private void moveSelectedPictureDown(object sender, RoutedEventArgs e)
        {
            if (suppressEvents) return;
            MakeDocumentDirty(true, false, "moveSelectedPictureDown");

            if (document.Caption.Equals("pile") || document.Caption.Equals("circlepile"))
                ((PhotoArrangement)document).SendSelectedToBack();

            collageView.InvalidateVisual();

            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        /// <summary>
        /// Same pattern as the move handlers, calling NormalizeSizes on the pile or circle pile.
        /// </summary>
        private void equateAllInSize(object sender, RoutedEventArgs e)
        {
            if (suppressEvents) return;
            MakeDocumentDirty(true, false, "equateAllInSize");

            if (document.Caption.Equals("pile") || document.Caption.Equals("circlepile"))
                ((PhotoArrangement)document).NormalizeSizes();

            collageView.InvalidateVisual();

            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        private void increaseAllInSize(object sender, RoutedEventArgs e)
        {
            if (suppressEvents) return;
            // The grow, shrink and rotate handlers pass true as the second MakeDocumentDirty
            // argument; the arrange, move and crop handlers pass false.
            MakeDocumentDirty(true, true, "increaseAllInSize");

            if (document.Caption.Equals("pile") || document.Caption.Equals("circlepile"))
                ((PhotoArrangement)document).GrowAllPictures();

            collageView.InvalidateVisual();
         
            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        private void decreaseAllInSize(object sender, RoutedEventArgs e)
        {
            if (suppressEvents) return;
            MakeDocumentDirty(true, true, "decreaseAllInSize");

            if (document.Caption.Equals("pile") || document.Caption.Equals("circlepile"))
                ((PhotoArrangement)document).ShrinkAllPictures();

            collageView.InvalidateVisual();

            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        /// <summary>
        /// Calls ArrangeInGrid on pile and circle pile documents; other layouts are dirtied and
        /// refreshed unchanged.
        /// </summary>
        private void spreadoutToGrid(object sender, RoutedEventArgs e)
        {
            if (suppressEvents) return;
            MakeDocumentDirty(true, false, "spreadoutToGrid");

            if (document.Caption.Equals("pile") || document.Caption.Equals("circlepile"))
                ((PhotoArrangement)document).ArrangeInGrid();

            collageView.InvalidateVisual();
                    
            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        private void spreadoutToMosaic(object sender, RoutedEventArgs e)
        {
            if (suppressEvents) return;
            MakeDocumentDirty(true, false, "spreadoutToMosaic");

            // Only "pile" is handled here, and it is cast to MainWindowContext rather than
            // PhotoArrangement, so a "circlepile" document is left as it is.
            if (document.Caption.Equals("pile"))
                ((MainWindowContext)document).ArrangeTiled();

            collageView.InvalidateVisual();

            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        /// <summary>
        /// Calls ResetSelectedRotation on pile and circle pile documents, with false as the second
        /// dirty argument unlike the step-wise rotate handlers.
        /// </summary>
        private void rotateSelectedToZero(object sender, RoutedEventArgs e)
        {
            if (suppressEvents) return;
            MakeDocumentDirty(true, false, "rotateSelectedToZero");

            if (document.Caption.Equals("pile") || document.Caption.Equals("circlepile"))
                ((PhotoArrangement)document).ResetSelectedRotation();

            collageView.InvalidateVisual();

            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        /// <summary>
        /// Applies a crop chosen elsewhere either to the background photo or to the selected
        /// picture. It has no suppressEvents check, so it acts whenever it is called.
        /// </summary>
        public void CropSelectedTo(double imageAspectRatio, ImagePlacement placement, Dictionary<string, object> followingDataInDict)
        {
            // Only the presence of the "TC_CROP_BACKGROUND_PHOTO_KEY" key decides the branch, not
            // its value; a null dictionary counts as having no key and falls through to the
            // selected-picture branch.
            if (followingDataInDict != null && followingDataInDict.ContainsKey("TC_CROP_BACKGROUND_PHOTO_KEY"))
            {
                MakeDocumentDirty(true, false, "cropSelectedTo");
                // The background branch uses only placement; imageAspectRatio is ignored and no
                // picture has to be selected.
                document.SetBackgroundCrop(placement);
                collageView.InvalidateVisual();
                RefreshProperties();
                RefreshControls();
                UpdateButtonStates();
            }
            else
            {
                // A SelectedImageIndex below zero means nothing is selected; the call then does
                // nothing at all, not even marking the document dirty.
                if (document.SelectedImageIndex >= 0)
                {
                    MakeDocumentDirty(true, false, "cropSelectedTo");
                    // Pile and circle pile crop through PhotoArrangement, gallery through
                    // GalleryLayout; any other caption is dirtied and refreshed with no crop
                    // applied.
                    if ((document.Caption.Equals("pile")) || (document.Caption.Equals("circlepile")))
                        ((PhotoArrangement)document).SetSelectedDecoration(imageAspectRatio, placement);
                    else
                    {
                        if (document.Caption.Equals("gallery"))
                            ((GalleryLayout)document).SetItemTransform(imageAspectRatio, placement);
                    }
                    collageView.InvalidateVisual();
                    RefreshProperties();
                    RefreshControls();
                    UpdateButtonStates();
                }
            }
        }

        /// <summary>
        /// Mirrors the selected-picture branch of CropSelectedTo, resetting instead of setting, and
        /// likewise skips the suppressEvents check.
        /// </summary>
        public void RemoveCropFromSelected()
        {
            if (document.SelectedImageIndex >= 0)
            {
                MakeDocumentDirty(true, false, "removeCropFromSelected");
                if ((document.Caption.Equals("pile")) || (document.Caption.Equals("circlepile")))
                    ((PhotoArrangement)document).ResetSelectedDecoration();
                else
                {
                    if (document.Caption.Equals("gallery"))
                        ((GalleryLayout)document).ClearItemTransform();
                }

                collageView.InvalidateVisual();
                RefreshProperties();
                RefreshControls();
                UpdateButtonStates();
            }
        }

        private void sort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (suppressEvents) return;
            // Only indices 1 to 4 are sort choices; index 0, -1 or anything higher returns before
            // the document is dirtied.
            if ((ZoomComboBox.SelectedIndex != 1) && (ZoomComboBox.SelectedIndex != 2) && (ZoomComboBox.SelectedIndex != 3) && (ZoomComboBox.SelectedIndex != 4)) return;

            MakeDocumentDirty(true, false, "sort_SelectionChanged");

            // Each index picks one pattern of SortItems flags: 1 gives (true, false, true), 2
            // gives (true, false, false), 3 gives (false, true, true) and 4 gives (false, true,
            // false). There is no caption check, so document must be a GridLayout or the cast
            // throws InvalidCastException.
            if (ZoomComboBox.SelectedIndex == 1)
                ((GridLayout)document).SortItems(true, false, true);

            else
            if (ZoomComboBox.SelectedIndex == 2)
                ((GridLayout)document).SortItems(true, false, false);

            else
            if (ZoomComboBox.SelectedIndex == 3)
                ((GridLayout)document).SortItems(false, true, true);

            else
            if (ZoomComboBox.SelectedIndex == 4)
                ((GridLayout)document).SortItems(false, true, false);

            collageView.InvalidateVisual();

            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        private void mergeCells_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (suppressEvents) return;
            // Indices outside 1 to 4 leave without dirtying, as in sort_SelectionChanged.
            if ((ShapeComboBox.SelectedIndex != 1) && (ShapeComboBox.SelectedIndex != 2) && (ShapeComboBox.SelectedIndex != 3) && (ShapeComboBox.SelectedIndex != 4)) return;

            MakeDocumentDirty(true, false, "mergeCells_SelectionChanged");

            // Index 1 merges left, 2 above, 3 right and 4 below, each with true; the cast to
            // MosaicLayout is unchecked.
            if (ShapeComboBox.SelectedIndex == 1)
                ((MosaicLayout)document).MergeLeft(true);

            else
            if (ShapeComboBox.SelectedIndex == 2)
                ((MosaicLayout)document).MergeAbove(true);

            else
            if (ShapeComboBox.SelectedIndex == 3)
                ((MosaicLayout)document).MergeRight(true);

            else
            if (ShapeComboBox.SelectedIndex == 4)
                ((MosaicLayout)document).MergeBelow(true);

            collageView.InvalidateVisual();

            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        private void shapeChangeAll_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (suppressEvents) return;
            // Minus1 is only a starting value; every path below either overwrites it or returns.
            OffsetIndex thisType = OffsetIndex.Minus1;

            // LayerComboBox index n maps to an OffsetIndex: 1 gives Minus1, 2 gives Zero, 6 gives
            // Four, 7 gives Six and 9 gives Eight. Index 0, -1 or above 9 returns without an edit.
            if (LayerComboBox.SelectedIndex == 1)
                thisType = OffsetIndex.Minus1;
            else
            if (LayerComboBox.SelectedIndex == 2)
                thisType = OffsetIndex.Zero;
            else
            if (LayerComboBox.SelectedIndex == 3)
                thisType = OffsetIndex.One;
            else
            if (LayerComboBox.SelectedIndex == 4)
                thisType = OffsetIndex.Two;
            else
            if (LayerComboBox.SelectedIndex == 5)
                thisType = OffsetIndex.Three;
            else
            if (LayerComboBox.SelectedIndex == 6)
                thisType = OffsetIndex.Four;
            else
            if (LayerComboBox.SelectedIndex == 7)
                thisType = OffsetIndex.Six;
            else
            if (LayerComboBox.SelectedIndex == 8)
                thisType = OffsetIndex.Seven;
            else
            if (LayerComboBox.SelectedIndex == 9)
                thisType = OffsetIndex.Eight;
            else return;

            // Dirtying happens only after a valid index has been mapped; the cast to
            // CirclePileLayout is unchecked, so any other document type throws.
            MakeDocumentDirty(true, false, "shapeChangeAll_SelectionChanged");

            ((CirclePileLayout)document).SetAllItemColors(thisType);

            collageView.InvalidateVisual();
            
            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        private void shapeChangeSelected_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (suppressEvents) return;
            // Same index-to-OffsetIndex mapping as shapeChangeAll_SelectionChanged, but read from
            // FontComboBox and applied only to the selected item through SetSelectedItemColor.
            OffsetIndex thisType = OffsetIndex.Minus1;

            if (FontComboBox.SelectedIndex == 1)
                thisType = OffsetIndex.Minus1;
            else
            if (FontComboBox.SelectedIndex == 2)
                thisType = OffsetIndex.Zero;
            else
            if (FontComboBox.SelectedIndex == 3)
                thisType = OffsetIndex.One;
            else
            if (FontComboBox.SelectedIndex == 4)
                thisType = OffsetIndex.Two;
            else
            if (FontComboBox.SelectedIndex == 5)
                thisType = OffsetIndex.Three;
            else
            if (FontComboBox.SelectedIndex == 6)
                thisType = OffsetIndex.Four;
            else
            if (FontComboBox.SelectedIndex == 7)
                thisType = OffsetIndex.Six;
            else
            if (FontComboBox.SelectedIndex == 8)
                thisType = OffsetIndex.Seven;
            else
            if (FontComboBox.SelectedIndex == 9)
                thisType = OffsetIndex.Eight;
            else return;

            MakeDocumentDirty(true, false, "shapeChangeSelected_SelectionChanged");

            ((CirclePileLayout)document).SetSelectedItemColor(thisType);

            collageView.InvalidateVisual();
                
            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        private void increaseSelectedInSize(object sender, RoutedEventArgs e)
        {
            if (suppressEvents) return;
            // Calls GrowSelectedPicture on the pile or circle pile; other layouts get only the
            // dirty mark and refresh.
            MakeDocumentDirty(true, true, "increaseSelectedInSize");

            if (document.Caption.Equals("pile") || document.Caption.Equals("circlepile"))
                ((PhotoArrangement)document).GrowSelectedPicture();

            collageView.InvalidateVisual();

            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        private void decreaseSelectedInSize(object sender, RoutedEventArgs e)
        {
            if (suppressEvents) return;
            MakeDocumentDirty(true, true, "decreaseSelectedInSize");

            if (document.Caption.Equals("pile") || document.Caption.Equals("circlepile"))
                ((PhotoArrangement)document).ShrinkSelectedPicture();

            collageView.InvalidateVisual();

            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        private void rotateSelectedClockwise(object sender, RoutedEventArgs e)
        {
            if (suppressEvents) return;
            MakeDocumentDirty(true, true, "rotateSelectedClockwise");

            // Rotates the selected picture one step right; the anticlockwise handler below calls
            // RotateSelectedLeft in the same way.
            if (document.Caption.Equals("pile") || document.Caption.Equals("circlepile"))
                ((PhotoArrangement)document).RotateSelectedRight();

            collageView.InvalidateVisual();

            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        private void rotateSelectedAntiClockwise(object sender, RoutedEventArgs e)
        {
            if (suppressEvents) return;
            MakeDocumentDirty(true, true, "rotateSelectedAntiClockwise");

            if (document.Caption.Equals("pile") || document.Caption.Equals("circlepile"))
                ((PhotoArrangement)document).RotateSelectedLeft();

            collageView.InvalidateVisual();

            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        /// <summary>
        /// IsChecked is a nullable bool, so comparing with true turns both unchecked and
        /// indeterminate into false. Only InvalidateVisual follows; the property panel and button
        /// states are not refreshed here.
        /// </summary>
        private void changeInstantCameraBorder(object sender, RoutedEventArgs e)
        {
            if (suppressEvents) return;
            MakeDocumentDirty(true, false, "changeInstantCameraBorder");

            if (document.Caption.Equals("pile"))
                ((MainWindowContext)document).SetInstantPhotoBorder(instantCameraBorderCheckBox.IsChecked == true);

            collageView.InvalidateVisual();
        }

        /// <summary>
        /// Same as changeInstantCameraBorder but for stampBorderCheckBox and SetStampBorder, again
        /// only for "pile".
        /// </summary>
        private void changeStampBorder(object sender, RoutedEventArgs e)
        {
            if (suppressEvents) return;
            MakeDocumentDirty(true, false, "changeStampBorder");

            if (document.Caption.Equals("pile"))
                ((MainWindowContext)document).SetStampBorder(stampBorderCheckBox.IsChecked == true);

            collageView.InvalidateVisual();
        }

        /// <summary>
        /// Reads Rows, adds one and hands the result to SetRowCount; for example Rows 3 becomes
        /// SetRowCount(4).
        /// </summary>
        private void increaseRowCount(object sender, RoutedEventArgs e)
        {
            if (suppressEvents) return;
            if (document.Caption.Equals("grid"))
            {
                MakeDocumentDirty(true, false, "increaseRowCount");

                int val = ((GridLayout)document).Rows + 1;
                ((GridLayout)document).SetRowCount(val);

                collageView.InvalidateVisual();

                // The labels are read back from Rows and Columns rather than from val, so they
                // show whatever SetRowCount actually kept; borderLabel carries rows and colorLabel
                // columns.
                borderLabel.Content = "" + ((GridLayout)document).Rows;
                colorLabel.Content = "" + ((GridLayout)document).Columns;
            }

            // These refresh calls sit outside the caption check and run for every layout, even
            // when nothing changed.
            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        private void decreaseRowCount(object sender, RoutedEventArgs e)
        {
            if (suppressEvents) return;
            if (document.Caption.Equals("grid"))
            {
                MakeDocumentDirty(true, false, "decreaseRowCount");

                // Nothing here stops val reaching zero or below; Rows 1 gives SetRowCount(0), and
                // any lower bound is left to SetRowCount.
                int val = ((GridLayout)document).Rows - 1;
                ((GridLayout)document).SetRowCount(val);

                collageView.InvalidateVisual();

                borderLabel.Content = "" + ((GridLayout)document).Rows;
                colorLabel.Content = "" + ((GridLayout)document).Columns;
            }

            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        private void increaseColumnCount(object sender, RoutedEventArgs e)
        {
            if (suppressEvents) return;
            if (document.Caption.Equals("grid"))
            {
                MakeDocumentDirty(true, false, "increaseColumnCount");

                // Columns 4 gives SetColumnCount(5); both labels are refreshed because changing
                // one count may change the other.
                int val = ((GridLayout)document).Columns + 1;
                ((GridLayout)document).SetColumnCount(val);

                collageView.InvalidateVisual();

                borderLabel.Content = "" + ((GridLayout)document).Rows;
                colorLabel.Content = "" + ((GridLayout)document).Columns;
            }

            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        private void decreaseColumnCount(object sender, RoutedEventArgs e)
        {
            if (suppressEvents) return;
            if (document.Caption.Equals("grid"))
            {
                MakeDocumentDirty(true, false, "decreaseColumnCount");

                // As with rows, Columns 1 yields SetColumnCount(0) with no check in this handler.
                int val = ((GridLayout)document).Columns - 1;
                ((GridLayout)document).SetColumnCount(val);

                collageView.InvalidateVisual();

                borderLabel.Content = "" + ((GridLayout)document).Rows;
                colorLabel.Content = "" + ((GridLayout)document).Columns;
            }

            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        private void changeDuplicates(object sender, RoutedEventArgs e)
        {
            if (suppressEvents) return;
            if (document.Caption.Equals("grid"))
            {
                // AllowDuplicates is assigned before ShuffleItems is called, so the reshuffle runs
                // with the new value; unlike the row and column handlers, the refresh calls run
                // only for grid.
                MakeDocumentDirty(true, false, "changeDuplicates");

                ((GridLayout)document).AllowDuplicates = (duplicatesCheckBox.IsChecked == true);
                ((GridLayout)document).ShuffleItems();

                collageView.InvalidateVisual();

                RefreshProperties();
                RefreshControls();
                UpdateButtonStates();
            }
        }

        private void changeFitPictures(object sender, RoutedEventArgs e)
        {
            if (suppressEvents) return;
            MakeDocumentDirty(true, false, "changeFitPictures");

            // If neither radio button is checked, ImageScale keeps its old value although
            // MakeDocumentDirty has already run.
            if (fitPicturesRadio.IsChecked == true)
                document.ImageScale = VisibilityState.FitPictures;

            else
            if (fillCellsRadio.IsChecked == true)
                document.ImageScale = VisibilityState.FillCells;

            collageView.InvalidateVisual();

            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        private void setSelectedPictureAsCenter(object sender, RoutedEventArgs e)
        {
            if (suppressEvents) return;
            // Only a "centerframe" document swaps; the three refresh calls run for every layout.
            if (document.Caption.Equals("centerframe"))
            {
                MakeDocumentDirty(true, false, "setSelectedPictureAsCenter");

                ((CenterFrameCollage)document).SwapWithCenter();
                collageView.InvalidateVisual();
            }

            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        private void changeSymmetric(object sender, RoutedEventArgs e)
        {
            if (suppressEvents) return;
            if (document.Caption.Equals("centerframe"))
            {
                MakeDocumentDirty(true, false, "changeSymmetric");

                ((CenterFrameCollage)document).Symmetric = (shadowCheck.IsChecked == true);
                // ResetLayout comes after Symmetric is assigned from shadowCheck, so the layout is
                // rebuilt with the new flag.
                document.ResetLayout();
                collageView.InvalidateVisual();

                RefreshProperties();
                RefreshControls();
                UpdateButtonStates();
            }
        }

        private void increaseHexagonPositions(object sender, RoutedEventArgs e)
        {
            if (suppressEvents) return;
            // No caption check: document is cast straight to TilePattern, which throws
            // InvalidCastException for any other type.
            MakeDocumentDirty(true, false, "increaseHexagonPositions");

            ((TilePattern)document).FitGrid();
            collageView.InvalidateVisual();

            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        private void decreaseHexagonPositions(object sender, RoutedEventArgs e)
        {
            if (suppressEvents) return;
            // Same unchecked TilePattern cast as increaseHexagonPositions, calling ReflowGrid
            // instead of FitGrid.
            MakeDocumentDirty(true, false, "decreaseHexagonPositions");

            ((TilePattern)document).ReflowGrid();
            collageView.InvalidateVisual();

            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        private void changeExtendedGridShape(object sender, SelectionChangedEventArgs e)
        {
            if (suppressEvents) return;
            // SelectedIndex is -1 when no item is picked; that case is ignored.
            if (gridShapeComboBox.SelectedIndex < 0) return;

            // When the pick equals the shape the TilePattern already reports through
            // GetShapeIndex, the handler leaves before dirtying, so picking the current shape
            // again is no edit.
            if (gridShapeComboBox.SelectedIndex == ((TilePattern)document).GetShapeIndex())
                return;

            MakeDocumentDirty(true, false, "changeExtendedGridShape");

            // Indices 0 to 4 map to FlatHexagon, PointyHexagon, Circle, Diamond and Triangle in
            // that order, and GetShapeIndex is compared against the same index, so the two orders
            // must agree. A higher index dirties the document but sets no shape.
            if (gridShapeComboBox.SelectedIndex == 0)
                ((TilePattern)document).SetShape(BorderKind.FlatHexagon);
            else
            if (gridShapeComboBox.SelectedIndex == 1)
                ((TilePattern)document).SetShape(BorderKind.PointyHexagon);
            else
            if (gridShapeComboBox.SelectedIndex == 2)
                ((TilePattern)document).SetShape(BorderKind.Circle);
            else
            if (gridShapeComboBox.SelectedIndex == 3)
                ((TilePattern)document).SetShape(BorderKind.Diamond);
            else
            if (gridShapeComboBox.SelectedIndex == 4)
                ((TilePattern)document).SetShape(BorderKind.Triangle);
            collageView.InvalidateVisual();

            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        private void addTextButton_Click(object sender, RoutedEventArgs e)
        {
            if (suppressEvents) return;
            MakeDocumentDirty(true, false, "addTextButton_Click");

            document.AddTextItem();
            // Focus moves to TextContentBox so typing goes through contentTextBox_TextChanged,
            // which writes into whichever item GetSelectedText returns.
            TextContentBox.Focus();

            collageView.InvalidateVisual();

            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        private void makeTextCopyButton_Click(object sender, RoutedEventArgs e)
        {
            if (suppressEvents) return;
            // A null from GetSelectedText means no text item is selected; the copy is skipped and
            // the document is not dirtied.
            if (document.GetSelectedText() == null)
                return;

            MakeDocumentDirty(true, false, "makeTextCopyButton_Click");

            document.DuplicateTextItem();
            TextContentBox.Focus();

            collageView.InvalidateVisual();

            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        private void deleteSelectedTextButton_Click(object sender, RoutedEventArgs e)
        {
            if (suppressEvents) return;
            if (document.GetSelectedText() == null)
                return;

            MakeDocumentDirty(true, false, "makeTextCopyButton_Click");

            // The null check above guarantees a selected text item exists when RemoveTextItem is
            // called.
            document.RemoveTextItem();

            collageView.InvalidateVisual();

            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        private void sizeToFitSelectedText(object sender, RoutedEventArgs e)
        {
            if (suppressEvents) return;
            // The local is used only for the null check; FitTextToPage takes no argument and is
            // called on the document.
            TextItem selectedText = document.GetSelectedText();

            if (selectedText == null)
                return;

            MakeDocumentDirty(true, false, "sizeToFitSelectedText");

            document.FitTextToPage();

            collageView.InvalidateVisual();

            RefreshProperties();
            RefreshControls();
            UpdateButtonStates();
        }

        /// <summary>
        /// Runs on each change to TextContentBox and copies its whole text into the selected text
        /// item. It is the only handler passing false as the first MakeDocumentDirty argument, and
        /// it skips the three refresh calls, only redrawing the view.
        /// </summary>
        private void contentTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (suppressEvents) return;
            TextItem selectedText = document.GetSelectedText();

            if (selectedText != null)
            {
                MakeDocumentDirty(false, false, "contentTextBox_TextChanged");

                selectedText.Text = TextContentBox.Text;
            }

            // InvalidateVisual runs even when no text item is selected and nothing was written.
            collageView.InvalidateVisual();
        }
    }
}
