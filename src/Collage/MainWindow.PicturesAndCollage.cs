/*
 * Event handlers and helpers that edit the main window's current collage document: adding,
 * replacing and removing pictures, switching among eight layouts, and changing background, border,
 * shadow, size and orientation settings. Most handlers run in one order: return early while
 * suppressEvents is set, call MakeDocumentDirty with a label, change document, invalidate
 * collageView, then re-sync the panel. A layout switch builds a new CollageCanvas from the current
 * document and installs it through SetCollage. Layout-specific handlers cast document to
 * MosaicLayout, GalleryLayout or PhotoArrangement. SaveToTempFile renders the collage to a
 * uniquely named temporary image for printing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ColorPickerControl;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Windows.Interop;

namespace Collage
{
    public partial class MainWindow : Window
    {
        private void OpeningFileAddImagesWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The percentage is appended with no separator or percent sign, so a report of 42
            // shows the status text followed directly by 42.
            statusLabel.Content = "Opening. Adding Pictures..." + e.ProgressPercentage;
        }

        // for printing
        public string SaveToTempFile(int width, int height)
        {
            // Memory is released before and after encoding, because the full-size render for
            // printing is built in addition to whatever the window already holds.
            GeometryHelper.ReleaseMemory();
            string fileType = this.GetFileTypeName(this.cachedPath);
            // A collage design file has no image encoding of its own, so printing one renders it
            // as JPEG instead.
            if (fileType.Equals("Collage Design (.zalvolio)"))
            {
                fileType = "JPEG (.jpg)";
            }
            string tempPath = Path.GetTempPath();
            string filePrefix = "zalvolio-print-this-file";
            Guid guid = Guid.NewGuid();
            // A fresh Guid per call keeps the name unique, so repeated prints never overwrite each
            // other's temporary files.
            string tempFile = tempPath + filePrefix + guid.ToString();
            string extension = null;
            if (fileType.Equals("JPEG (.jpg)"))
            {
                extension = ".jpg";
            }
            else if (fileType.Equals("PNG (.png)"))
            {
                extension = ".png";
            }
            else if (fileType.Equals("TIFF (.tiff)"))
            {
                extension = ".tiff";
            }
            // If the type is none of the three listed, extension is still null and the file gets no
            // extension.
            tempFile += extension;
            FileStream fileStream = null;
            bool written = false;
            try
            {
                // The scale passed is 1.0 and the pixel size comes from the caller, so the printed
                // image is rendered at exactly the width and height asked for.
                BitmapEncoder bitmapEncoder = this.EncodeCollage(fileType, 1.0, width, height, false);
                fileStream = new FileStream(tempFile, FileMode.Create);
                bitmapEncoder.Save(fileStream);
                written = true;
            }
            catch (Exception)
            {
                written = false;
            }
            finally
            {
                // The stream is closed in finally so the file handle is released even when Save
                // throws partway through.
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
            GeometryHelper.ReleaseMemory();
            // The path is returned only after Save completed; on any exception the caller gets
            // null and must not try to print.
            if (written)
            {
                return tempFile;
            }
            return null;
        }
        
        /// <summary>
        /// Rebuilds the picture list from scratch in ImageKeys order, so the list always mirrors
        /// the document after an add, remove or layout change.
        /// </summary>
        private void RefreshPictureList()
        {
            this.imageList.Items.Clear();
            if (this.document != null && this.document.ImageKeys != null)
            {
                foreach (string text in this.document.ImageKeys)
                {
                    // A key with no entry in ImageCache is skipped rather than shown, so the list
                    // can hold fewer items than ImageKeys.
                    if (this.document.ImageCache.ContainsKey(text))
                    {
                        this.imageList.Items.Add(this.document.ImageCache[text]);
                    }
                }
            }
        }
        
        private void imageBrowser_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // The as-cast yields null if the drop payload is not a string array, which the
                // following check then ignores.
                string[] array = e.Data.GetData(DataFormats.FileDrop, true) as string[];
                if (array != null && array.Length != 0)
                {
                    this.AddImagesFromPaths(array);
                }
            }
        }
        
        private void addImagesButtonClicked(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Image Files (.jpeg, .jpg, .png, .bmp, .tiff, .gif)|*.jpeg;*.jpg;*.png;*.bmp;*.tiff;*.tif;*.gif";
            openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            openFileDialog.Title = "Select Photos";
            openFileDialog.CheckFileExists = true;
            openFileDialog.CheckPathExists = true;
            openFileDialog.DereferenceLinks = true;
            openFileDialog.Multiselect = true;
            openFileDialog.ValidateNames = true;
            // ShowDialog returns a nullable bool, so comparing with true treats both cancel and
            // null as no selection.
            if (openFileDialog.ShowDialog() == true && openFileDialog.FileNames.Length > 0)
            {
                this.AddImagesFromPaths(openFileDialog.FileNames);
            }
        }
        
        private void removeImageButtonClicked(object sender, RoutedEventArgs e)
        {
            // While suppressEvents is set the handler does nothing; the other handlers below that
            // test it follow the same rule.
            if (true == this.suppressEvents)
            {
                return;
            }
            ArrayList arrayList = new ArrayList();
            // Each selected list item is matched by reference against the cached image of every
            // key, so two selected items and five keys cost ten comparisons.
            for (int i = 0; i < this.imageList.SelectedItems.Count; i++)
            {
                for (int j = 0; j < this.document.ImageKeys.Count; j++)
                {
                    if (this.imageList.SelectedItems[i] == this.document.ImageCache[(string)this.document.ImageKeys[j]])
                    {
                        // Indices are collected in selection order, not sorted; if one cached
                        // image were stored under two keys, both indices would be added.
                        arrayList.Add(j);
                    }
                }
            }
            this.RemovePictures(arrayList);
        }
        
        private void imageBrowser_KeyDown(object sender, KeyEventArgs e)
        {
            GeometryHelper.Log("imageBrowser_KeyDown" + GeometryHelper.GetDiagnostics());
            if (e.Key == Key.Delete)
            {
                // Both arguments are passed as null, which works because removeImageButtonClicked
                // never reads its sender or event arguments.
                this.removeImageButtonClicked(null, null);
                // Marking the event handled keeps the Delete key from also reaching other handlers
                // after the pictures are removed.
                e.Handled = true;
            }
        }
        
        private void changeCollageType(object sender, SelectionChangedEventArgs e)
        {
            if (true == this.suppressEvents)
            {
                return;
            }

            // Stays null when the selected layout already matches the document's Caption, or when
            // the index is outside 0 to 7, so reselecting the current layout neither rebuilds nor
            // dirties the document.
            CollageCanvas newCollage = null;
            // Combo box positions 0 to 7 map to the captions pile, circlepile, grid, mosaic,
            // centerframe, zigmosaic, hexagon and gallery in that order.
            if (this.layoutComboBox.SelectedIndex == 0)
            {
                if (!this.document.Caption.Equals("pile"))
                {
                    this.MakeDocumentDirty(true, false, "changeCollageType");
                    newCollage = new MainWindowContext();
                }
            }
            else if (this.layoutComboBox.SelectedIndex == 1)
            {
                if (!this.document.Caption.Equals("circlepile"))
                {
                    this.MakeDocumentDirty(true, false, "changeCollageType");
                    newCollage = new CirclePileLayout();
                }
            }
            else if (this.layoutComboBox.SelectedIndex == 2)
            {
                if (!this.document.Caption.Equals("grid"))
                {
                    this.MakeDocumentDirty(true, false, "changeCollageType");
                    newCollage = new GridLayout();
                }
            }
            else if (this.layoutComboBox.SelectedIndex == 3)
            {
                if (!this.document.Caption.Equals("mosaic"))
                {
                    this.MakeDocumentDirty(true, false, "changeCollageType");
                    newCollage = new MosaicLayout();
                }
            }
            else if (this.layoutComboBox.SelectedIndex == 4)
            {
                if (!this.document.Caption.Equals("centerframe"))
                {
                    this.MakeDocumentDirty(true, false, "changeCollageType");
                    newCollage = new CenterFrameCollage();
                }
            }
            else if (this.layoutComboBox.SelectedIndex == 5)
            {
                if (!this.document.Caption.Equals("zigmosaic"))
                {
                    this.MakeDocumentDirty(true, false, "changeCollageType");
                    newCollage = new PolygonCollage();
                }
            }
            else if (this.layoutComboBox.SelectedIndex == 6)
            {
                if (!this.document.Caption.Equals("hexagon"))
                {
                    this.MakeDocumentDirty(true, false, "changeCollageType");
                    newCollage = new TilePattern();
                }
            }
            else if (this.layoutComboBox.SelectedIndex == 7)
            {
                if (!this.document.Caption.Equals("gallery"))
                {
                    this.MakeDocumentDirty(true, false, "changeCollageType");
                    newCollage = new GalleryLayout();
                }
            }

            if (newCollage == null)
            {
                return;
            }

            // The new layout is filled from the old document first, then initialized, then given
            // the same image keys and cache, and only then installed.
            newCollage.CopyFrom(this.document);
            newCollage.OnInitialize();
            newCollage.LoadItems(this.document.ImageKeys,
                this.document.ImageCache);

            this.SetCollage(newCollage);
        }
        
        private void SetCollage(CollageCanvas collage)
        {
            // The owner window is set before the collage becomes document, so the refresh calls
            // below already work with a canvas linked to this window.
            collage.OwnerWindow = this;
            this.document = collage;
            // The refresh steps run after the swap because each reads the new document to rebuild
            // the list, visibility, property panel, controls and buttons.
            this.RefreshPictureList();
            this.ApplyLayoutVisibility();
            this.RefreshProperties();
            this.RefreshControls();
            this.UpdateButtonStates();
            this.collageView.InvalidateVisual();
        }
        
        private void mosaicBestFit(object sender, RoutedEventArgs e)
        {
            if (true == this.suppressEvents)
            {
                return;
            }
            this.MakeDocumentDirty(true, false, "mosaicBestFit");
            ((MosaicLayout)this.document).Relayout();
            this.collageView.InvalidateVisual();

            // The same three calls close most handlers here, bringing the property panel, controls
            // and button states back in line with the changed document.
            this.RefreshProperties();
            this.RefreshControls();
            this.UpdateButtonStates();
        }

        private void todo(object sender, RoutedEventArgs e)
        {

        }

        private void shuffle(object sender, RoutedEventArgs e)
        {
            if (true == this.suppressEvents)
            {
                return;
            }
            this.MakeDocumentDirty(true, false, "shuffle");
            // Unlike shuffleInPlace, which calls ResetPhotoNames, this shuffle calls ResetLayout
            // on the document.
            this.document.ResetLayout();
            this.collageView.InvalidateVisual();

            this.RefreshProperties();
            this.RefreshControls();
            this.UpdateButtonStates();
        }

        private void splitSelectedAlongHeight(object sender, RoutedEventArgs e)
        {
            if (true == this.suppressEvents)
            {
                return;
            }
            this.MakeDocumentDirty(true, false, "splitSelectedAlongHeight");
            ((MosaicLayout)this.document).SplitSelectedColumn();
            this.collageView.InvalidateVisual();

            this.RefreshProperties();
            this.RefreshControls();
            this.UpdateButtonStates();
        }

        private void splitSelectedAlongWidth(object sender, RoutedEventArgs e)
        {
            if (true == this.suppressEvents)
            {
                return;
            }
            this.MakeDocumentDirty(true, false, "splitSelectedAlongWidth");
            ((MosaicLayout)this.document).SplitSelectedRow();
            this.collageView.InvalidateVisual();

            this.RefreshProperties();
            this.RefreshControls();
            this.UpdateButtonStates();
        }

        private void shuffleInPlace(object sender, RoutedEventArgs e)
        {
            if (true == this.suppressEvents)
            {
                return;
            }
            this.MakeDocumentDirty(true, false, "shuffleInPlace");
            this.document.ResetPhotoNames();
            this.collageView.InvalidateVisual();

            this.RefreshProperties();
            this.RefreshControls();
            this.UpdateButtonStates();
        }
        
        private void changeLockText(object sender, RoutedEventArgs e)
        {
            if (true == this.suppressEvents)
            {
                return;
            }
            this.MakeDocumentDirty(true, false, "changeLockText");
            // Reading IsChecked with == true turns an indeterminate (null) check box into false.
            this.document.LockTextItems = (this.LockedCheckBox.IsChecked == true);
            if (this.LockedCheckBox.IsChecked == true)
            {
                // Locking text also clears the text selection by setting its index to -1.
                this.document.SelectedTextIndex = -1;
            }
            this.collageView.InvalidateVisual();

            this.RefreshProperties();
            this.RefreshControls();
            this.UpdateButtonStates();
        }

        private void changeLockPictures(object sender, RoutedEventArgs e)
        {
            if (true == this.suppressEvents)
            {
                return;
            }
            this.MakeDocumentDirty(true, false, "changeLockPictures");
            // The lock state comes from SnapCheckBox; when it is checked the picture selection is
            // cleared by setting SelectedImageIndex to -1.
            this.document.LockPickedImages = (this.SnapCheckBox.IsChecked == true);
            if (this.SnapCheckBox.IsChecked == true)
            {
                this.document.SelectedImageIndex = -1;
            }
            this.collageView.InvalidateVisual();

            this.RefreshProperties();
            this.RefreshControls();
            this.UpdateButtonStates();
        }
        
        private void changeBackgroundColor(object sender, RoutedEventArgs e)
        {	
			if(true == this.suppressEvents)
			{
				return;
			}
			// The dirty mark and the clearing of logoImage happen before the dialog opens, so both
			// take effect even if the dialog is cancelled.
			this.MakeDocumentDirty(true, false, "changeBackgroundColor");
			
			this.logoImage.Source = null;

			ColorPickerDialog colorPickerDialog = new ColorPickerDialog();
			colorPickerDialog.StartingColor = document.BackgroundColor;
			colorPickerDialog.Owner = this;
			if (colorPickerDialog.ShowDialog() == true)
			{
				this.document.BackgroundColor = colorPickerDialog.SelectedColor;
				// Choosing a color also drops any background image, so the color alone fills the
				// background.
				this.document.HasBackgroundImage = false; // no background image
				this.collageView.InvalidateVisual();

                // The snap preview rectangle is repainted with the chosen color; on cancel it
                // keeps its old fill.
                this.snapPreviewRect.Fill = new SolidColorBrush(this.document.BackgroundColor);
			}

            this.RefreshProperties();
            this.RefreshControls();
            this.UpdateButtonStates();
		}

		private void changeBorderColor(object sender, RoutedEventArgs e)
		{
			if (true == this.suppressEvents)
			{
				return;
			}
			this.MakeDocumentDirty(true, false, "changeBorderColor");
			ColorPickerDialog colorPickerDialog = new ColorPickerDialog();
			colorPickerDialog.StartingColor = document.BorderColor;
			colorPickerDialog.Owner = this;
			if (colorPickerDialog.ShowDialog() == true)
			{
				this.document.BorderColor = colorPickerDialog.SelectedColor;
				this.collageView.InvalidateVisual();

                // Both the crop and dash preview rectangles show the border color and are
                // repainted only when a color was chosen.
                this.cropPreviewRect.Fill = new SolidColorBrush(this.document.BorderColor);
                this.dashPreviewRect.Fill = new SolidColorBrush(this.document.BorderColor);
			}

            this.RefreshProperties();
            this.RefreshControls();
            this.UpdateButtonStates();
		}

		private void changeBackgroundImage(object sender, RoutedEventArgs e)
		{
			if (true == this.suppressEvents)
			{
				return;
			}
			// The document is marked dirty before the file dialog opens, so cancelling still
			// leaves it dirty while changing nothing else.
			this.MakeDocumentDirty(true, false, "changeBackgroundImage");
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = "Image Files (.jpeg, .jpg, .png, .bmp, .tiff, .gif)|*.jpeg;*.jpg;*.png;*.bmp;*.tiff;*.tif;*.gif";
			openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
			openFileDialog.Title = "Select Background Photo";
			openFileDialog.CheckFileExists = true;
			openFileDialog.CheckPathExists = true;
			openFileDialog.DereferenceLinks = true;
			openFileDialog.Multiselect = false;
			openFileDialog.ValidateNames = true;
			if (openFileDialog.ShowDialog() == true && openFileDialog.FileNames.Length > 0)
			{
				string str = openFileDialog.FileName;

				this.document.LoadBackgroundImage(str);

				// Clearing the placement and setting rows to -1 resets the new image's layout; -1
				// fails the positive-row checks in the pattern row handlers, so those buttons do
				// nothing until rows become positive again.
				this.document.BackgroundPlacement = null;
				this.document.BackgroundImageRows = -1;

                // The logo preview shows the image the document now holds, not the picked path.
                this.logoImage.Source = document.BackgroundImage;
                this.collageView.InvalidateVisual();

                this.RefreshProperties();
                this.RefreshControls();
                this.UpdateButtonStates();
			}
		}
        
        private void cropBackgroundPhoto(object sender, RoutedEventArgs e)
        {
			if (true == this.suppressEvents)
			{
				return;
			}
			// No dirty mark is made here; the crop dialog belongs to the document, which handles
			// any change itself.
			this.document.OpenCropDialog();
		}
        
        /// <summary>
        /// Public so other code can ask for a picture at a given position;
        /// pickPictureForSelectedPosition passes the selected image index.
        /// </summary>
        public void PickPicture(int index)
        {
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = "Image Files (.jpeg, .jpg, .png, .bmp, .tiff, .gif)|*.jpeg;*.jpg;*.png;*.bmp;*.tiff;*.tif;*.gif";
			openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
			openFileDialog.Title = "Select Photo";
			openFileDialog.CheckFileExists = true;
			openFileDialog.CheckPathExists = true;
			openFileDialog.DereferenceLinks = true;
			openFileDialog.Multiselect = false;
			openFileDialog.ValidateNames = true;
			if (openFileDialog.ShowDialog() == true && openFileDialog.FileNames.Length > 0)
			{
				string fileName = openFileDialog.FileName;
				this.ApplyPicture(fileName, index);
			}
		}

        public void ApplyPicture(string path, int index)
        {	
			// If the file cannot be loaded, LoadImage's null result makes the method return
			// without marking the document dirty or changing anything.
			BitmapImage bitmap = GeometryHelper.LoadImage(path, false, 256);
			if (bitmap != null)
			{
                this.MakeDocumentDirty(true, false, "pickPicture");
                this.document.AssignImage(path, bitmap, index);
				
                // The list is rebuilt because assigning an image can add a key or cache entry that
                // the list does not show yet.
                this.RefreshPictureList();
				
				this.collageView.InvalidateVisual();

                this.RefreshProperties();
                this.RefreshControls();
                this.UpdateButtonStates();
            }			
		}
        
        private void changeSpacing(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (true == this.suppressEvents)
            {
                return;
            }
            // Slider handlers pass true as the second MakeDocumentDirty argument, unlike the
            // button and dialog handlers, and they only invalidate the view instead of refreshing
            // the whole panel.
            this.MakeDocumentDirty(true, true, "changeSpacing");
            this.document.Spacing = this.opacitySlider.Value;
            this.collageView.InvalidateVisual();
        }

		private void changeBorderWidth(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (true == this.suppressEvents)
			{
				return;
			}
			this.MakeDocumentDirty(true, true, "changeBorderWidth");
			// This handler writes the dash length slider's value into Spacing, the same property
			// changeSpacing sets from opacitySlider.
			this.document.Spacing = this.dashLengthSlider.Value;
			this.collageView.InvalidateVisual();
		}

		private void changeStrokeWidth(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (true == this.suppressEvents)
			{
				return;
			}
			this.MakeDocumentDirty(true, true, "changeStrokeWidth");
			// Stroke width is read from cropZoomSlider.
			this.document.StrokeWidth = this.cropZoomSlider.Value;
			this.collageView.InvalidateVisual();
		}

		private void changeCornerRadius(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (true == this.suppressEvents)
			{
				return;
			}
			this.MakeDocumentDirty(true, true, "changeCornerRadius");
			// Corner radius is read from rotationSlider.
			this.document.CornerRadius = this.rotationSlider.Value;
			this.collageView.InvalidateVisual();
		}
        
        private void changeOrientation(object sender, RoutedEventArgs e)
        {
			if (true == this.suppressEvents)
			{
				return;
			}
			this.MakeDocumentDirty(true, false, "changeOrientation");
			// Portrait maps to 0 and landscape to 1; if neither radio is checked the orientation
			// is left as is, yet the row count below is still reset.
			if (this.portraitRadio.IsChecked == true)
			{
				this.document.SetOrientation(0);
			}
			else if (this.landscapeRadio.IsChecked == true)
			{
				this.document.SetOrientation(1);
			}
			// Rows are set to -1 because a pattern row count set for the old orientation no longer
			// fits the new page shape.
			this.document.BackgroundImageRows = -1;
			this.collageView.InvalidateVisual();

            this.RefreshProperties();
            this.RefreshControls();
            this.UpdateButtonStates();
		}

		private void changeDrawShadow(object sender, RoutedEventArgs e)
		{
			if (true == this.suppressEvents)
			{
				return;
			}
			this.MakeDocumentDirty(true, false, "changeDrawShadow");
			// The check box state is stored in ShowIds.
			this.document.ShowIds = (this.gridSnapCheck.IsChecked == true);
			this.collageView.InvalidateVisual();

			// The three sliders that drive ShadowOffsetX, ShadowOffsetY and ShadowBlur below are
			// enabled only while ShowIds is true.
			this.gridSizeSlider.IsEnabled = this.document.ShowIds;
			this.gridOpacitySlider.IsEnabled = this.document.ShowIds;
			this.gridLineSlider.IsEnabled = this.document.ShowIds;
		}

		private void changeShadowXOffset(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (true == this.suppressEvents)
			{
				return;
			}
			this.MakeDocumentDirty(true, true, "changeShadowXOffset");
			// The X offset comes from gridSizeSlider, the slider that changeDrawShadow enables and
			// disables.
			this.document.ShadowOffsetX = this.gridSizeSlider.Value;
			this.collageView.InvalidateVisual();
		}

		private void changeShadowYOffset(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (true == this.suppressEvents)
			{
				return;
			}
			this.MakeDocumentDirty(true, true, "changeShadowYOffset");
			// The Y offset comes from gridOpacitySlider.
			this.document.ShadowOffsetY = this.gridOpacitySlider.Value;
			this.collageView.InvalidateVisual();
		}

		private void changeShadowBlur(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (true == this.suppressEvents)
			{
				return;
			}
			this.MakeDocumentDirty(true, true, "changeShadowBlur");
			// Blur comes from gridLineSlider.
			this.document.ShadowBlur = this.gridLineSlider.Value;
			this.collageView.InvalidateVisual();
        }

        private void changeBackgroundTransparency(object sender, RoutedEventArgs e)
        {
			if (true == this.suppressEvents)
			{
				return;
			}
			this.MakeDocumentDirty(true, false, "changeBackgroundTransparency");
			this.document.TransparentBackground = (this.snapCheck.IsChecked == true);

            // With a transparent background the zoom in, zoom out and snap buttons are disabled;
            // they are enabled again when transparency is turned off.
            this.zoomInButton.IsEnabled = !this.document.TransparentBackground;
            this.zoomOutButton.IsEnabled = !this.document.TransparentBackground;
            this.snapButton.IsEnabled = !this.document.TransparentBackground;
            this.collageView.InvalidateVisual();

            this.RefreshProperties();
            this.RefreshControls();
            this.UpdateButtonStates();
        }

        private void changeCollageSize(object sender, SelectionChangedEventArgs e)
        {
			if (true == this.suppressEvents)
			{
				return;
			}
			// A negative index, as when the combo box has no selection, is ignored before
			// layoutEntries is indexed.
			if (this.pageSizeComboBox.SelectedIndex < 0)
			{
				return;
			}
			// layoutEntries is indexed by the combo box position, so its entries must stay in the
			// same order as the combo box items.
			PrintSize size = (PrintSize)this.layoutEntries[this.pageSizeComboBox.SelectedIndex];
			// A custom-size entry opens the dialog instead of applying its own dimensions.
			if (size.IsCustomSize)
			{
                this.ShowCustomSizeDialog();
            }
			else
			{
				this.ChangeCollageSize(size);
			}
		}
        
        private void setCustomSize(object sender, RoutedEventArgs e)
        {
			if (true == this.suppressEvents)
			{
				return;
			}
			this.ShowCustomSizeDialog();
        }

		private void ShowCustomSizeDialog()
		{
			CustomSizeWindow dialog = new CustomSizeWindow(this.document.Width, this.document.Height, this.document.Resolution);
			dialog.Owner = this;
			// Only a dialog result other than true triggers the panel refresh here.
			if (dialog.ShowDialog() != true)
			{
				this.RefreshProperties();
                this.RefreshControls();
                this.UpdateButtonStates();
            }
		}

		/// <summary>
		/// Public so other code, such as the custom size dialog, can apply a size; it dirties the
		/// document without checking suppressEvents.
		/// </summary>
		public void ChangeCollageSize(PrintSize size)
		{	
			this.MakeDocumentDirty(true, false, "changeCollageSizeTo");
			// The old height is kept so a tiled background can keep its rows in proportion to the
			// new height.
			double oldHeight = this.document.Height;
			this.document.ApplyDimensions(size);
			if (this.document.BackgroundImageRows > 0 && this.document.BackgroundImageTiled)
            {
                // Rows scale with the height ratio and are truncated: 4 rows going from height
                // 1000 to 1500 become 6; going to 200 they become 0.8, truncated to 0.
                this.document.BackgroundImageRows = (int)((double)this.document.BackgroundImageRows * ((double)this.document.Height * 1.0 / oldHeight));
				// A count that truncates to zero or below is turned into -1, the same value used
				// after a new background image or orientation change.
				if (this.document.BackgroundImageRows <= 0)
				{
					this.document.BackgroundImageRows = -1;
				}
			}
			this.collageView.InvalidateVisual();

            this.RefreshProperties();
            this.RefreshControls();
            this.UpdateButtonStates();
		}
        
        private void removeSelectedPictureOrText(object sender, RoutedEventArgs e)
        {
			if (true == this.suppressEvents)
			{
				return;
			}
			this.MakeDocumentDirty(true, false, "removeSelectedPictureOrText");
			// The selected picture or text is deleted, and the list is rebuilt because a removed
			// picture must also leave it.
			this.document.DeleteSelected();
            this.RefreshPictureList();

            this.collageView.InvalidateVisual();

            this.RefreshProperties();
            this.RefreshControls();
            this.UpdateButtonStates();
        }
        
        public void UpdatePictureCount()
        {
			// Counts ImageKeys rather than the items in the list, so three keys read "3 Pictures"
			// even if one has no cached image.
			this.imageListLabel.Content = this.document.ImageKeys.Count + " Pictures";
        }
        
        private void increaseImagePatternRowCount(object sender, RoutedEventArgs e)
        {
			if (true == this.suppressEvents)
			{
				return;
			}
			// Rows are raised only when the background is tiled and already has a positive row
			// count, so -1 never becomes 0 here.
			if (this.document.BackgroundImageRows > 0 && this.document.BackgroundImageTiled)
			{
				this.MakeDocumentDirty(true, false, "increaseImagePatternRowCount");
				this.document.BackgroundImageRows++;
				this.collageView.InvalidateVisual();

                this.RefreshProperties();
                this.RefreshControls();
                this.UpdateButtonStates();
            }
		}

		private void decreaseImagePatternRowCount(object sender, RoutedEventArgs e)
		{
			if (true == this.suppressEvents)
			{
				return;
			}
			// The lower bound is 1, so repeated decreases stop at one row and never reach 0.
			if (this.document.BackgroundImageRows > 1 && this.document.BackgroundImageTiled)
			{
				this.MakeDocumentDirty(true, false, "decreaseImagePatternRowCount");
				this.document.BackgroundImageRows--;
				this.collageView.InvalidateVisual();

                this.RefreshProperties();
                this.RefreshControls();
                this.UpdateButtonStates();
            }
		}

		private void pickPictureForSelectedPosition(object sender, RoutedEventArgs e)
		{
			if (true == this.suppressEvents)
			{
				return;
			}
			// A negative SelectedImageIndex means no picture is selected, and no dialog opens.
			if (this.document.SelectedImageIndex >= 0)
			{
				this.PickPicture(this.document.SelectedImageIndex);
			}
		}

		private void changeBackgroundPictureIsPattern(object sender, RoutedEventArgs e)
		{
			if (true == this.suppressEvents)
			{
				return;
			}
			this.MakeDocumentDirty(true, false, "changeBackgroundPictureIsPattern");
			// Only the tiled flag changes; the current row count is kept, so a positive count
			// applies again when tiling is turned back on.
			this.document.BackgroundImageTiled = (this.gridCheck.IsChecked == true);
			this.collageView.InvalidateVisual();

            this.RefreshProperties();
            this.RefreshControls();
            this.UpdateButtonStates();
        }

        private void changeHasColumnsOrRowsInGalleryCollage(object sender, RoutedEventArgs e)
        {
			if (true == this.suppressEvents)
			{
				return;
			}
			this.MakeDocumentDirty(true, false, "changeHasColumnsOrRowsInGalleryCollage");
			// The solid fill radio selects column mode 0 and the gradient fill radio mode 1; if
			// neither is checked the mode is left as is, though the document is already dirty.
			if (this.solidFillRadio.IsChecked == true)
			{
				((GalleryLayout)this.document).SetColumnMode(0);
			}
			else if (this.gradientFillRadio.IsChecked == true)
			{
				((GalleryLayout)this.document).SetColumnMode(1);
			}
			this.collageView.InvalidateVisual();

            this.RefreshProperties();
            this.RefreshControls();
            this.UpdateButtonStates();
        }
        
        private void changeGalleryPhotoAlignment(object sender, SelectionChangedEventArgs e)
        {
			if (true == this.suppressEvents)
			{
				return;
			}
			// A negative index from a cleared combo box is ignored before the cast below.
			if (this.fillTypeComboBox.SelectedIndex < 0)
			{
				return;
			}
			this.MakeDocumentDirty(true, false, "changeGalleryPhotoAlignment");
			((GalleryLayout)this.document).ItemAlignment = (ViewMode)this.fillTypeComboBox.SelectedIndex;
			this.collageView.InvalidateVisual();

            this.RefreshProperties();
            this.RefreshControls();
            this.UpdateButtonStates();
		}
        
        private void increaseGalleryLineCount(object sender, RoutedEventArgs e)
        {
			if (true == this.suppressEvents)
			{
				return;
			}
			this.MakeDocumentDirty(true, false, "increaseGalleryLineCount");
			((GalleryLayout)this.document).AddRow();
			this.collageView.InvalidateVisual();

            this.RefreshProperties();
            this.RefreshControls();
            this.UpdateButtonStates();
        }
        
        private void decreaseGalleryLineCount(object sender, RoutedEventArgs e)
        {
			if (true == this.suppressEvents)
			{
				return;
			}
			this.MakeDocumentDirty(true, false, "decreaseGalleryLineCount");
			((GalleryLayout)this.document).CollapseLastRow();
			this.collageView.InvalidateVisual();

            this.RefreshProperties();
            this.RefreshControls();
            this.UpdateButtonStates();
        }
        
        private void setAllRotationsZero(object sender, RoutedEventArgs e)
        {
			if (true == this.suppressEvents)
			{
				return;
			}
			this.MakeDocumentDirty(true, false, "setAllRotationsZero");
			// The Caption check guards the cast, so in other layouts this handler only dirties the
			// document and redraws; it does not refresh the panel.
			if (this.document.Caption.Equals("pile") || this.document.Caption.Equals("circlepile"))
			{
				((PhotoArrangement)this.document).ResetAllRotations();
			}
			this.collageView.InvalidateVisual();
        }
        
        private void spreadout(object sender, RoutedEventArgs e)
        {
			if (true == this.suppressEvents)
			{
				return;
			}
			this.MakeDocumentDirty(true, false, "spreadout");
			// Only pile and circlepile documents are spread out, through OnFirstItemsAdded; in
			// other layouts the document is still marked dirty and redrawn.
			if (this.document.Caption.Equals("pile") || this.document.Caption.Equals("circlepile"))
			{
				((PhotoArrangement)this.document).OnFirstItemsAdded();
			}
			this.collageView.InvalidateVisual();

            this.RefreshProperties();
            this.RefreshControls();
            this.UpdateButtonStates();
        }
        
        private void cropSelected(object sender, RoutedEventArgs e)
        {
			if (true == this.suppressEvents)
			{
				return;
			}
			// No dirty mark is made here; pile layouts edit the selected picture, the gallery
			// opens its preview, and other layouts do nothing.
			if (this.document.Caption.Equals("pile") || this.document.Caption.Equals("circlepile"))
			{
				((PhotoArrangement)this.document).EditSelectedPicture();
			}
			else if (this.document.Caption.Equals("gallery"))
			{
				((GalleryLayout)this.document).OpenPreview();
			}
		}
    }
}
