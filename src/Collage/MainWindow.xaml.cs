/*
 * Manages the collage window's toolbar visibility, picture loading and removal, combo-box filling,
 * and saving and opening project files. ApplyLayoutVisibility reads document.Caption and shows
 * only the panels and buttons that belong to that layout type. Pictures are added or reloaded on a
 * BackgroundWorker, and the UI is refreshed once the worker completes. BuildSaveData writes a
 * fixed 202-byte header of marker, version, signature and two checksums, followed by the
 * document's JSON. OpenProjectData checks that header in the same order before it rebuilds the
 * document from the JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;

namespace Collage
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Chooses a fixed visible or collapsed state for every toolbar panel and button from
		/// document.Caption, using exact, case-sensitive string matches. If the caption matches
		/// none of the branches, nothing is changed and the previous layout's controls stay as they
		/// were. BringForwardButton is shown in every branch.
		/// </summary>
		public void ApplyLayoutVisibility()
		{
			if (document.Caption.Equals("grid"))
			{
				// Grid is the only layout that shows the border, colour, margin and align panels
				// and the zoom combo box. Every editing button except the bring-forward and rotate
				// buttons is hidden.
				borderPanel.Visibility = Visibility.Visible;
				colorPanel.Visibility = Visibility.Visible;
				opacityPanel.Visibility = Visibility.Visible;
				rotationPanel.Visibility = Visibility.Visible;
				shadowPanel.Visibility = Visibility.Collapsed;
				marginPanel.Visibility = Visibility.Visible;
				spacingPanel.Visibility = Visibility.Collapsed;
				filterPanel.Visibility = Visibility.Collapsed;
				alignPanel.Visibility = Visibility.Visible;
				cropZoomPanel.Visibility = Visibility.Visible;
				strokePanel.Visibility = Visibility.Collapsed;
				fillPanel.Visibility = Visibility.Collapsed;
				BringForwardButton.Visibility = Visibility.Visible;
				CutButton.Visibility = Visibility.Collapsed;
				CopyButton.Visibility = Visibility.Collapsed;
				PasteButton.Visibility = Visibility.Collapsed;
                LayerComboBox.Visibility = Visibility.Collapsed;
                FontComboBox.Visibility = Visibility.Collapsed;
                ZoomComboBox.Visibility = Visibility.Visible;
                RotateLeftButton.Visibility = Visibility.Visible;
                FillButton.Visibility = Visibility.Collapsed;
                DashButton.Visibility = Visibility.Collapsed;
                UngroupButton.Visibility = Visibility.Collapsed;
				SendBackwardButton.Visibility = Visibility.Collapsed;
				DuplicateButton.Visibility = Visibility.Collapsed;
				DeleteButton.Visibility = Visibility.Collapsed;
				SelectAllButton.Visibility = Visibility.Collapsed;
				GroupButton.Visibility = Visibility.Collapsed;
				RotateRightButton.Visibility = Visibility.Visible;
				FlipHorizontalButton.Visibility = Visibility.Collapsed;
				FlipVerticalButton.Visibility = Visibility.Collapsed;
				ShapeComboBox.Visibility = Visibility.Collapsed;
				StrokeButton.Visibility = Visibility.Collapsed;
				SetAsCenterButton.Visibility = Visibility.Collapsed;
				ArrowButton.Visibility = Visibility.Collapsed;
				SnapButton.Visibility = Visibility.Collapsed;
				GridButton.Visibility = Visibility.Collapsed;
				PrintButton.Visibility = Visibility.Collapsed;
				ExportButton.Visibility = Visibility.Collapsed;
			}
			else if (document.Caption.Equals("pile")
				|| document.Caption.Equals("circlepile"))
			{
				// Both pile layouts share this branch. It is the only one that shows the stroke
				// panel and the group, ungroup, duplicate, delete, select-all, arrow, snap, grid,
				// print and export buttons, along with the fill and dash buttons.
				borderPanel.Visibility = Visibility.Collapsed;
				colorPanel.Visibility = Visibility.Collapsed;
				opacityPanel.Visibility = Visibility.Collapsed;
				rotationPanel.Visibility = Visibility.Collapsed;
				shadowPanel.Visibility = Visibility.Collapsed;
				marginPanel.Visibility = Visibility.Collapsed;
				spacingPanel.Visibility = Visibility.Collapsed;
				filterPanel.Visibility = Visibility.Collapsed;
				alignPanel.Visibility = Visibility.Collapsed;
				cropZoomPanel.Visibility = Visibility.Collapsed;
				strokePanel.Visibility = Visibility.Visible;
				fillPanel.Visibility = Visibility.Collapsed;
				// Only this branch sets strokeWidthPanel and dashPanel, so the other layouts leave
				// those two panels in whatever state a pile layout last gave them. Pile adds the
				// cut button, and circlepile instead shows the layer and font combo boxes.
				if (document.Caption.Equals("pile"))
				{
					strokeWidthPanel.Visibility = Visibility.Visible;
					dashPanel.Visibility = Visibility.Visible;
                    CutButton.Visibility = Visibility.Visible;
                    LayerComboBox.Visibility = Visibility.Collapsed;
                    FontComboBox.Visibility = Visibility.Collapsed;
				}
				else if (document.Caption.Equals("circlepile"))
				{
					strokeWidthPanel.Visibility = Visibility.Collapsed;
					dashPanel.Visibility = Visibility.Collapsed;
                    CutButton.Visibility = Visibility.Collapsed;
                    LayerComboBox.Visibility = Visibility.Visible;
                    FontComboBox.Visibility = Visibility.Visible;
				}
                // These settings come after the inner if, so they apply to both pile and
                // circlepile.
                ZoomComboBox.Visibility = Visibility.Collapsed;
				BringForwardButton.Visibility = Visibility.Visible;
				CopyButton.Visibility = Visibility.Visible;
				PasteButton.Visibility = Visibility.Collapsed;
                RotateLeftButton.Visibility = Visibility.Visible;
                FillButton.Visibility = Visibility.Visible;
                DashButton.Visibility = Visibility.Visible;
				UngroupButton.Visibility = Visibility.Visible;
				SendBackwardButton.Visibility = Visibility.Collapsed;
				DuplicateButton.Visibility = Visibility.Visible;
				DeleteButton.Visibility = Visibility.Visible;
				SelectAllButton.Visibility = Visibility.Visible;
				GroupButton.Visibility = Visibility.Visible;
				RotateRightButton.Visibility = Visibility.Visible;
				FlipHorizontalButton.Visibility = Visibility.Collapsed;
				FlipVerticalButton.Visibility = Visibility.Collapsed;
				ShapeComboBox.Visibility = Visibility.Collapsed;
				StrokeButton.Visibility = Visibility.Visible;
				SetAsCenterButton.Visibility = Visibility.Collapsed;
				ArrowButton.Visibility = Visibility.Visible;
				SnapButton.Visibility = Visibility.Visible;
				GridButton.Visibility = Visibility.Visible;
				PrintButton.Visibility = Visibility.Visible;
				ExportButton.Visibility = Visibility.Visible;
			}
			else if (document.Caption.Equals("mosaic"))
			{
				// Mosaic is the only layout that shows the paste button and the shape combo box.
				// It shares the flip buttons with centerframe and the send-backward button with
				// zigmosaic and centerframe.
				borderPanel.Visibility = Visibility.Collapsed;
				colorPanel.Visibility = Visibility.Collapsed;
				opacityPanel.Visibility = Visibility.Visible;
				rotationPanel.Visibility = Visibility.Visible;
				shadowPanel.Visibility = Visibility.Collapsed;
				marginPanel.Visibility = Visibility.Collapsed;
				spacingPanel.Visibility = Visibility.Collapsed;
				filterPanel.Visibility = Visibility.Collapsed;
				alignPanel.Visibility = Visibility.Collapsed;
				cropZoomPanel.Visibility = Visibility.Visible;
				strokePanel.Visibility = Visibility.Collapsed;
				fillPanel.Visibility = Visibility.Collapsed;
				CutButton.Visibility = Visibility.Collapsed;
				CopyButton.Visibility = Visibility.Collapsed;
				BringForwardButton.Visibility = Visibility.Visible;
				PasteButton.Visibility = Visibility.Visible;
                LayerComboBox.Visibility = Visibility.Collapsed;
                FontComboBox.Visibility = Visibility.Collapsed;
                ZoomComboBox.Visibility = Visibility.Collapsed;
                RotateLeftButton.Visibility = Visibility.Visible;
                FillButton.Visibility = Visibility.Collapsed;
                DashButton.Visibility = Visibility.Collapsed;
				UngroupButton.Visibility = Visibility.Collapsed;
				SendBackwardButton.Visibility = Visibility.Visible;
				DuplicateButton.Visibility = Visibility.Collapsed;
				DeleteButton.Visibility = Visibility.Collapsed;
				SelectAllButton.Visibility = Visibility.Collapsed;
				GroupButton.Visibility = Visibility.Collapsed;
				RotateRightButton.Visibility = Visibility.Visible;
				FlipHorizontalButton.Visibility = Visibility.Visible;
				FlipVerticalButton.Visibility = Visibility.Visible;
				ShapeComboBox.Visibility = Visibility.Visible;
				StrokeButton.Visibility = Visibility.Collapsed;
				SetAsCenterButton.Visibility = Visibility.Collapsed;
				ArrowButton.Visibility = Visibility.Collapsed;
				SnapButton.Visibility = Visibility.Collapsed;
				GridButton.Visibility = Visibility.Collapsed;
				PrintButton.Visibility = Visibility.Collapsed;
				ExportButton.Visibility = Visibility.Collapsed;
			}
			else if (document.Caption.Equals("zigmosaic"))
			{
				// Zigmosaic matches mosaic except that paste, both flip buttons and the shape
				// combo box are collapsed.
				borderPanel.Visibility = Visibility.Collapsed;
				colorPanel.Visibility = Visibility.Collapsed;
				opacityPanel.Visibility = Visibility.Visible;
				rotationPanel.Visibility = Visibility.Visible;
				shadowPanel.Visibility = Visibility.Collapsed;
				marginPanel.Visibility = Visibility.Collapsed;
				spacingPanel.Visibility = Visibility.Collapsed;
				filterPanel.Visibility = Visibility.Collapsed;
				alignPanel.Visibility = Visibility.Collapsed;
				cropZoomPanel.Visibility = Visibility.Visible;
				strokePanel.Visibility = Visibility.Collapsed;
				fillPanel.Visibility = Visibility.Collapsed;
				CutButton.Visibility = Visibility.Collapsed;
				CopyButton.Visibility = Visibility.Collapsed;
				BringForwardButton.Visibility = Visibility.Visible;
				PasteButton.Visibility = Visibility.Collapsed;
                LayerComboBox.Visibility = Visibility.Collapsed;
                FontComboBox.Visibility = Visibility.Collapsed;
                ZoomComboBox.Visibility = Visibility.Collapsed;
                RotateLeftButton.Visibility = Visibility.Visible;
                FillButton.Visibility = Visibility.Collapsed;
                DashButton.Visibility = Visibility.Collapsed;
				UngroupButton.Visibility = Visibility.Collapsed;
				SendBackwardButton.Visibility = Visibility.Visible;
				DuplicateButton.Visibility = Visibility.Collapsed;
				DeleteButton.Visibility = Visibility.Collapsed;
				SelectAllButton.Visibility = Visibility.Collapsed;
				GroupButton.Visibility = Visibility.Collapsed;
				RotateRightButton.Visibility = Visibility.Visible;
				FlipHorizontalButton.Visibility = Visibility.Collapsed;
				FlipVerticalButton.Visibility = Visibility.Collapsed;
				ShapeComboBox.Visibility = Visibility.Collapsed;
				StrokeButton.Visibility = Visibility.Collapsed;
				SetAsCenterButton.Visibility = Visibility.Collapsed;
				ArrowButton.Visibility = Visibility.Collapsed;
				SnapButton.Visibility = Visibility.Collapsed;
				GridButton.Visibility = Visibility.Collapsed;
				PrintButton.Visibility = Visibility.Collapsed;
				ExportButton.Visibility = Visibility.Collapsed;
			}
			else if (document.Caption.Equals("hexagon"))
			{
				// Hexagon is the only layout that shows the spacing and filter panels. Unlike the
				// other mosaic-style layouts, it hides send-backward.
				borderPanel.Visibility = Visibility.Collapsed;
				colorPanel.Visibility = Visibility.Collapsed;
				opacityPanel.Visibility = Visibility.Visible;
				rotationPanel.Visibility = Visibility.Visible;
				shadowPanel.Visibility = Visibility.Collapsed;
				marginPanel.Visibility = Visibility.Collapsed;
				spacingPanel.Visibility = Visibility.Visible;
				filterPanel.Visibility = Visibility.Visible;
				alignPanel.Visibility = Visibility.Collapsed;
				cropZoomPanel.Visibility = Visibility.Visible;
				strokePanel.Visibility = Visibility.Collapsed;
				fillPanel.Visibility = Visibility.Collapsed;
				CutButton.Visibility = Visibility.Collapsed;
				CopyButton.Visibility = Visibility.Collapsed;
				BringForwardButton.Visibility = Visibility.Visible;
				PasteButton.Visibility = Visibility.Collapsed;
                LayerComboBox.Visibility = Visibility.Collapsed;
                FontComboBox.Visibility = Visibility.Collapsed;
                ZoomComboBox.Visibility = Visibility.Collapsed;
                RotateLeftButton.Visibility = Visibility.Visible;
                FillButton.Visibility = Visibility.Collapsed;
                DashButton.Visibility = Visibility.Collapsed;
				UngroupButton.Visibility = Visibility.Collapsed;
				SendBackwardButton.Visibility = Visibility.Collapsed;
				DuplicateButton.Visibility = Visibility.Collapsed;
				DeleteButton.Visibility = Visibility.Collapsed;
				SelectAllButton.Visibility = Visibility.Collapsed;
				GroupButton.Visibility = Visibility.Collapsed;
				RotateRightButton.Visibility = Visibility.Visible;
				FlipHorizontalButton.Visibility = Visibility.Collapsed;
				FlipVerticalButton.Visibility = Visibility.Collapsed;
				ShapeComboBox.Visibility = Visibility.Collapsed;
				StrokeButton.Visibility = Visibility.Collapsed;
				SetAsCenterButton.Visibility = Visibility.Collapsed;
				ArrowButton.Visibility = Visibility.Collapsed;
				SnapButton.Visibility = Visibility.Collapsed;
				GridButton.Visibility = Visibility.Collapsed;
				PrintButton.Visibility = Visibility.Collapsed;
				ExportButton.Visibility = Visibility.Collapsed;
			}
			else if (document.Caption.Equals("centerframe"))
			{
				// Centerframe is the only layout that shows the shadow panel and the set-as-center
				// button.
				borderPanel.Visibility = Visibility.Collapsed;
				colorPanel.Visibility = Visibility.Collapsed;
				opacityPanel.Visibility = Visibility.Visible;
				rotationPanel.Visibility = Visibility.Visible;
				shadowPanel.Visibility = Visibility.Visible;
				marginPanel.Visibility = Visibility.Collapsed;
				spacingPanel.Visibility = Visibility.Collapsed;
				filterPanel.Visibility = Visibility.Collapsed;
				alignPanel.Visibility = Visibility.Collapsed;
				cropZoomPanel.Visibility = Visibility.Visible;
				strokePanel.Visibility = Visibility.Collapsed;
				fillPanel.Visibility = Visibility.Collapsed;
				BringForwardButton.Visibility = Visibility.Visible;
				CutButton.Visibility = Visibility.Collapsed;
				CopyButton.Visibility = Visibility.Collapsed;
				PasteButton.Visibility = Visibility.Collapsed;
                LayerComboBox.Visibility = Visibility.Collapsed;
                FontComboBox.Visibility = Visibility.Collapsed;
                ZoomComboBox.Visibility = Visibility.Collapsed;
                RotateLeftButton.Visibility = Visibility.Visible;
                FillButton.Visibility = Visibility.Collapsed;
                DashButton.Visibility = Visibility.Collapsed;
				UngroupButton.Visibility = Visibility.Collapsed;
				SendBackwardButton.Visibility = Visibility.Visible;
				DuplicateButton.Visibility = Visibility.Collapsed;
				DeleteButton.Visibility = Visibility.Collapsed;
				SelectAllButton.Visibility = Visibility.Collapsed;
				GroupButton.Visibility = Visibility.Collapsed;
				RotateRightButton.Visibility = Visibility.Visible;
				FlipHorizontalButton.Visibility = Visibility.Visible;
				FlipVerticalButton.Visibility = Visibility.Visible;
				ShapeComboBox.Visibility = Visibility.Collapsed;
				StrokeButton.Visibility = Visibility.Collapsed;
				SetAsCenterButton.Visibility = Visibility.Visible;
				ArrowButton.Visibility = Visibility.Collapsed;
				SnapButton.Visibility = Visibility.Collapsed;
				GridButton.Visibility = Visibility.Collapsed;
				PrintButton.Visibility = Visibility.Collapsed;
				ExportButton.Visibility = Visibility.Collapsed;
			}
			else if (document.Caption.Equals("gallery"))
			{
				// Gallery is the only layout that shows the fill panel and the only one that hides
				// rotate-right, while it keeps the stroke button visible.
				borderPanel.Visibility = Visibility.Collapsed;
				colorPanel.Visibility = Visibility.Collapsed;
				opacityPanel.Visibility = Visibility.Visible;
				rotationPanel.Visibility = Visibility.Visible;
				shadowPanel.Visibility = Visibility.Collapsed;
				marginPanel.Visibility = Visibility.Collapsed;
				spacingPanel.Visibility = Visibility.Collapsed;
				filterPanel.Visibility = Visibility.Collapsed;
				alignPanel.Visibility = Visibility.Collapsed;
				cropZoomPanel.Visibility = Visibility.Visible;
				strokePanel.Visibility = Visibility.Collapsed;
				fillPanel.Visibility = Visibility.Visible;
				CutButton.Visibility = Visibility.Collapsed;
				CopyButton.Visibility = Visibility.Collapsed;
				BringForwardButton.Visibility = Visibility.Visible;
				PasteButton.Visibility = Visibility.Collapsed;
                LayerComboBox.Visibility = Visibility.Collapsed;
                FontComboBox.Visibility = Visibility.Collapsed;
                ZoomComboBox.Visibility = Visibility.Collapsed;
                RotateLeftButton.Visibility = Visibility.Visible;
                FillButton.Visibility = Visibility.Collapsed;
                DashButton.Visibility = Visibility.Collapsed;
				UngroupButton.Visibility = Visibility.Collapsed;
				SendBackwardButton.Visibility = Visibility.Collapsed;
				DuplicateButton.Visibility = Visibility.Collapsed;
				DeleteButton.Visibility = Visibility.Collapsed;
				SelectAllButton.Visibility = Visibility.Collapsed;
				GroupButton.Visibility = Visibility.Collapsed;
				RotateRightButton.Visibility = Visibility.Collapsed;
				FlipHorizontalButton.Visibility = Visibility.Collapsed;
				FlipVerticalButton.Visibility = Visibility.Collapsed;
				ShapeComboBox.Visibility = Visibility.Collapsed;
                StrokeButton.Visibility = Visibility.Visible;
                SetAsCenterButton.Visibility = Visibility.Collapsed;
				ArrowButton.Visibility = Visibility.Collapsed;
				SnapButton.Visibility = Visibility.Collapsed;
				GridButton.Visibility = Visibility.Collapsed;
				PrintButton.Visibility = Visibility.Collapsed;
				ExportButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns null when the name is already one of document.ImageKeys, so a picture already in
        /// the document is not loaded twice. The match uses ordinal, case-sensitive Equals, so
        /// paths that differ only in letter case count as different pictures.
        /// </summary>
        private BitmapImage LoadNewImage(String name)
        {
            foreach (String s2 in document.ImageKeys)
            {
                if (s2.Equals(name))
                {
                    return null;
                }
            }
                
            // Only names that pass the duplicate check reach the loader.
            return GeometryHelper.LoadImage(name, false, 256);
            
        }

		/// <summary>
		/// Marks the document dirty and shows the progress indicator first, then loads the paths on
		/// a BackgroundWorker through AddImagesState.LoadImages. The method returns before any
		/// picture has been added.
		/// </summary>
		public void AddImagesFromPaths(string[] pathnames)
		{
			AddImagesState addImagesState = new AddImagesState();
			addImagesState.Window = this;
			addImagesState.Paths = pathnames;
			// The dirty mark is set before the worker starts, so it is in place even if loading
			// adds no pictures.
			MakeDocumentDirty(true, false, "addImagesFromDirectoriesOrFiles");
			ShowProgress("Adding Pictures...");
			addImagesState.Worker = new BackgroundWorker();
			addImagesState.Worker.WorkerReportsProgress = true;
			// BackgroundWorker raises ProgressChanged and RunWorkerCompleted on the thread that
			// started it, so these handlers may touch window controls directly.
			addImagesState.Worker.ProgressChanged += AddImagesWorker_ProgressChanged;
			addImagesState.Worker.DoWork += addImagesState.LoadImages;
			// After the worker finishes, the picture list, canvas, properties and controls are
			// refreshed and memory is released, then the progress indicator is hidden with a final
			// status text.
			addImagesState.Worker.RunWorkerCompleted += (sender, e) =>
			{
				RefreshPictureList();
				collageView.InvalidateVisual();
				RefreshProperties();
				RefreshControls();
				UpdateButtonStates();
				GeometryHelper.ReleaseMemory();
				HideProgress("Added Pictures");
			};
			// The worker starts only after all handlers are attached, so no progress or completion
			// event can be missed.
			addImagesState.Worker.RunWorkerAsync();
		}

		private void AddImagesWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// The status text is the fixed prefix followed by the raw percentage, for example
			// "Adding Pictures...40".
			statusLabel.Content = "Adding Pictures..." + e.ProgressPercentage;
		}

		/// <summary>
		/// Runs synchronously on the calling thread and passes the selection to
		/// document.ApplyImageKeys. It then refreshes the same views, in the same order, as the
		/// add-pictures completion handler.
		/// </summary>
		public void RemovePictures(ArrayList selectedDataObjects)
		{
            // Memory is released both before and after the document changes, bracketing the
            // update.
            GeometryHelper.ReleaseMemory();
			MakeDocumentDirty(true, false, "removePictures");
			document.ApplyImageKeys(selectedDataObjects);
			RefreshPictureList();
			collageView.InvalidateVisual();
			RefreshProperties();
			RefreshControls();
			UpdateButtonStates();
            GeometryHelper.ReleaseMemory();
		}

		public void ShowCorruptFileError()
		{
			MessageBox.Show("This file is corrupt and can't be opened.", "File couldn't be opened", MessageBoxButton.OK, MessageBoxImage.Hand);
		}

        /// <summary>
        /// Builds the byte layout that OpenProjectData reads: marker bytes, version byte 9, byte 1,
        /// a 32-byte ASCII signature, 128 zero bytes, a checksum of the first 170 bytes, a checksum
        /// of the JSON, and then the JSON starting at offset 202. These offsets match the reader
        /// only when the marker is 8 bytes and each checksum is 16 bytes, which are the widths
        /// OpenProjectData compares.
        /// </summary>
        public byte[] BuildSaveData()
        {
			byte[] firstbytes = GeometryHelper.encode("");
            byte[] version1Serialization = document.ToJsonBytes();
			byte[] hashvalue1 = GeometryHelper.ComputeHash(version1Serialization);

			// The signature records the payload offset and length as text. For a JSON payload of
			// 1500 bytes it is "202,1500," (9 characters), and the next line pads it with 23 zeros
			// to exactly 32 characters.
			string signature = "202," + version1Serialization.Length + ",";
			
			//fill up with 0's so it will always be the same length
			string hashArea = "00000000000000000000000000000000";
			signature += hashArea.Substring(0, 32 - signature.Length);
			byte[] bytes2 = System.Text.Encoding.UTF8.GetBytes(signature);

			// The buffer is the fixed 202-byte header plus the payload, for example 1702 bytes for
			// a 1500-byte payload. A new .NET array is zero-filled, so any bytes that are skipped
			// stay 0.
			byte[] bytes = new byte[202 + version1Serialization.Length];
            int filePosition = 0;

			Array.Copy(firstbytes, 0, bytes, filePosition, firstbytes.Length);
			filePosition += firstbytes.Length;
			// The reader takes byte 8 as the format version and rejects files whose version is
			// above 9.
			bytes[filePosition] = 9;
			filePosition++;
			bytes[filePosition] = 1;
			filePosition++;
					
            // The signature is plain ASCII, so its 32 characters occupy exactly 32 bytes, at
            // offsets 10 to 41 when the marker is 8 bytes.
            Array.Copy(bytes2, 0, bytes, filePosition, bytes2.Length);
            filePosition += bytes2.Length;

            // Skips the 128 zero bytes that take the header from offset 42 to 170. These zeros are
            // part of the header checksum computed next.
            filePosition += 128;

            //Copy checksum of first 170 bytes
            byte[] firstbytes2 = new byte[170];
            // The header checksum can only be computed after the marker, version and signature are
            // in place, because it covers bytes 0 to 169. It is written at offset 170, where the
            // reader compares 16 bytes.
            Array.Copy(bytes, 0, firstbytes2, 0, 170);
            byte[] bytes3 = GeometryHelper.ComputeHash(firstbytes2);
			Array.Copy(bytes3, 0, bytes, filePosition, bytes3.Length);
			filePosition += bytes3.Length;

			// The payload checksum follows at offset 186, so the JSON begins at offset 202 as the
			// signature states.
			Array.Copy(hashvalue1, 0, bytes, filePosition, hashvalue1.Length);
			filePosition += hashvalue1.Length;

			Array.Copy(version1Serialization, 0, bytes, filePosition, version1Serialization.Length);
			filePosition += version1Serialization.Length;

			return bytes;
		}
		
		/// <summary>
		/// Maps a saved collage-type string to a new, empty layout object; note that "pile" creates
		/// a MainWindowContext. Any other string throws, so the method never returns null.
		/// </summary>
		private CollageCanvas CreateCollageLayout(String collageTypeString)
		{
			CollageCanvas newcollageItem = null;
			if (collageTypeString.Equals("pile"))
			{
				newcollageItem = new MainWindowContext();
			}
			else if (collageTypeString.Equals("grid"))
			{
				newcollageItem = new GridLayout();
			}
            else if (collageTypeString.Equals("mosaic"))
            {
                newcollageItem = new MosaicLayout();
            }
			else if (collageTypeString.Equals("centerframe"))
			{
				newcollageItem = new CenterFrameCollage();
			}
			else if (collageTypeString.Equals("zigmosaic"))
			{
				newcollageItem = new PolygonCollage();
			}
			else if (collageTypeString.Equals("hexagon"))
			{
				newcollageItem = new TilePattern();
			}
            else if (collageTypeString.Equals("circlepile"))
            {
                newcollageItem = new CirclePileLayout();
            }
            else if (collageTypeString.Equals("gallery"))
            {
                newcollageItem = new GalleryLayout();
            }
			else
			{
				throw new Exception("getNewCollageFor: unknown collage str" + collageTypeString);
			}
			return newcollageItem;
		}

		/// <summary>
		/// Rebuilds layoutEntries from PrintSize.GetAllSizes and then refills the page-size combo
		/// box from it, so the combo box must be filled after the list is reloaded.
		/// </summary>
		public void ReloadCollageTypes()
		{
			layoutEntries.Clear();
			layoutEntries.AddRange(PrintSize.GetAllSizes());
			PopulateCollageCombo();
		}

		private void PopulateCollageCombo()
		{
			pageSizeComboBox.Items.Clear();
			// Adds one item per entry, in list order, so a combo-box index is also the matching
			// index in layoutEntries.
			foreach (PrintSize availSave in layoutEntries)
			{
				ComboBoxItem comboBoxItem = new System.Windows.Controls.ComboBoxItem();
				comboBoxItem.Content = availSave.Label;
				pageSizeComboBox.Items.Add(comboBoxItem);
			}
		}

		private void PopulateSizeCombo()
		{
			TextSizeBox.Items.Clear();
			List<double> availableSizes = TextItem.GetFontSizes();
			foreach (double size in availableSizes)
			{
				ComboBoxItem comboBoxItem = new System.Windows.Controls.ComboBoxItem();
				// string.Concat turns the double into text using the current culture, so a size
				// such as 10.5 may display with a comma in some locales.
				comboBoxItem.Content = string.Concat(size);
				TextSizeBox.Items.Add(comboBoxItem);
			}
		}

		/// <summary>
		/// Validates a saved project in the same order BuildSaveData wrote it: marker, version,
		/// header checksum, signature, payload checksum, JSON. Any failed check shows an error and
		/// returns, leaving the current document untouched. Once all checks pass, the pictures are
		/// reloaded on a BackgroundWorker.
		/// </summary>
		public void OpenProjectData(byte[] bytes, String openFromDirectoryStr)
		{
			ImagePathLoadJob loadJob = new ImagePathLoadJob();
			loadJob.Owner = this;
			loadJob.FilePath = openFromDirectoryStr;
			// Input that is null or shorter than the 202-byte header is rejected straight away.
			if (bytes != null && bytes.Length >= 202)
			{
                //check the header to ensure its the right file format
                byte[] reservedHexGuidBytes = GeometryHelper.encode("");
                // The expected marker is compared with the first 8 bytes of the file.
                if (!GeometryHelper.equals(reservedHexGuidBytes, 0, reservedHexGuidBytes.Length,
                    bytes, 0, 8))
                {
                    ShowCorruptFileError();
                    return;
                }

				// A version byte above 9 means a newer format than this reader understands. The
				// file is refused with an upgrade message instead of the corrupt-file error.
				byte versionNumber = bytes[8];
				if (versionNumber > 9)
				{
					MessageBox.Show("This file has been created using a more recent version of ZalvoLio than yours. Please download and install the latest version of ZalvoLio from www.picture-layouts.example to open this file.", "Update to latest version of ZalvoLio", MessageBoxButton.OK);
					return;
				}

                // Compares the 16 bytes stored at offset 170 with a checksum of bytes 0 to 169, so
                // any change to the marker, version or signature is detected before the signature
                // is parsed.
                if (!GeometryHelper.equals(bytes, 170, 16,
                    GeometryHelper.getRangeHash(bytes, 0, 170), 0, 16))
                {
                    ShowCorruptFileError();
                    return;
                }

                // Reads the 32-byte signature at offset 10. For "202,1500," followed by zeros,
                // Split gives "202", "1500" and the zero padding, and only the first two parts are
                // used.
                string sigidxcifilelengthBytes = Encoding.UTF8.GetString(bytes, 10, 32);
                string[] idxnlen = sigidxcifilelengthBytes.Split(new []{','});
                int indexOfCollageItemBits = Convert.ToInt32(idxnlen[0]);
                int lengthOfCollageItemBits = Convert.ToInt32(idxnlen[1]);
                // The payload checksum uses the offset and length taken from the signature and is
                // checked against the 16 bytes at offset 186.
                byte[] hashvalue1 = GeometryHelper.getRangeHash(bytes, indexOfCollageItemBits, lengthOfCollageItemBits);
				if (!GeometryHelper.equals(bytes, 186, 16,
						hashvalue1, 0, 16)) {
						ShowCorruptFileError();
						return;
				}
				String serializedVersionStr = Encoding.UTF8.GetString(bytes, indexOfCollageItemBits, lengthOfCollageItemBits);

				// The JSON payload becomes a loose key/value dictionary that the layout object
				// reads itself.
				Dictionary<object, object> dataObject = JsonConvert.DeserializeObject<Dictionary<object, object>>(serializedVersionStr);

				// Key "cs" holds the type string that BuildSaveData's document saved, for example
				// "grid". That string chooses which layout class is rebuilt.
				String collageType = (String)dataObject["cs"];
				loadJob.Document = CreateCollageLayout(collageType);
				if (loadJob.Document == null)
				{
					ShowCorruptFileError();
					return;
				}
				// The layout reads its own state from the dictionary before its owner window is
				// set.
				loadJob.Document.ReadSaveData(dataObject);
				loadJob.Document.OwnerWindow = this;

				// The window's document is replaced by a new empty one, while the loaded layout
				// stays in loadJob until the worker has reloaded its pictures.
				document = new MainWindowContext();
				// The paths to reload are the image keys restored from the file. Entries and
				// FailedPaths begin empty for the worker to fill.
				loadJob.Paths = loadJob.Document.ImageKeys;
                loadJob.Entries = new ArrayList();

				ShowProgress("Opening...");

				loadJob.FailedPaths = new List<string>();
				loadJob.Worker = new BackgroundWorker();
				loadJob.Worker.WorkerReportsProgress = true;
				loadJob.Worker.ProgressChanged += OpeningFileAddImagesWorker_ProgressChanged;
				loadJob.Worker.DoWork += loadJob.LoadPathList;
				// loadJob.OnRenderCompleted runs after loading finishes and takes over from here,
				// including the progress indicator shown above.
				loadJob.Worker.RunWorkerCompleted += loadJob.OnRenderCompleted;
				loadJob.Worker.RunWorkerAsync();
			}
			else
			{
				ShowCorruptFileError();
			}
		}
			
	}
}
