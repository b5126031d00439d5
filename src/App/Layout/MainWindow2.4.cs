/*
 * Adds image files to the collage layout, loads file lists, writes and reads a binary settings
 * container, and fills the format and zoom combo boxes. Adding images and opening a file both hand
 * their per-file work to a BackgroundWorker whose progress handler writes to statusLabel and whose
 * completion refreshes the views. EncodeSettingsBlob writes a signature, two single bytes, a
 * padded text header, a hash of the leading bytes, a hash of the JSON and then the JSON itself.
 * LoadEncryptedFile checks a signature, a version byte, a stored leading-range hash and the hash
 * of the JSON range named in the header. Only then does it build a CanvasTool from the JSON and
 * load its images into a fresh layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;

namespace App.Layout {
    public partial class MainWindow2 : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// Returns null when the path is already in layout.Items, using exact, case-sensitive
        /// string equality, so a duplicate is skipped rather than loaded twice. Otherwise
        /// Logger.LoadBitmap loads it with two configured options.
        /// </summary>
        private BitmapImage GetBitmapForFile(string path) {
            foreach (string item in layout.Items) {
                if (item == path) {
                    return null;
                }
            }
            return Logger.LoadBitmap(path, ConstantTable.Get(3108) != 0, ConstantTable.Get(3112));
        }

        /// <summary>
        /// Starts an asynchronous add. ScanPaths runs on the worker thread using the paths and
        /// owner stored in the context, and RecordHistory is called before the worker starts.
        /// </summary>
        public void StartAddImages(string[] paths) {
            AddImagesContext context = new AddImagesContext();
            context.owner = this;
            context.paths = paths;
            RecordHistory(ConstantTable.Get(3116) != 0, ConstantTable.Get(3120) != 0, "Image File|*.jpg;*.jpeg;*.jpe;*.jfif;*.png;*.bmp;*.dib;*.rle;*.gif|All Files|*.*");
            ShowStatus(StringTable.Get(10858));
            context.worker = new BackgroundWorker();
            context.worker.WorkerReportsProgress = ConstantTable.Get(3124) != 0;
            context.worker.ProgressChanged += new ProgressChangedEventHandler(AddImagesWorker_ProgressChanged);
            context.worker.DoWork += new DoWorkEventHandler(context.ScanPaths);
            // The completion handler refreshes the image list before the zoom and the views that
            // draw from it, then resets control states, flushes the log and clears the status
            // text.
            context.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(delegate(object s, RunWorkerCompletedEventArgs args) {
                RefreshImageList();
                Holder70.Invoke(ZoomController);
                RefreshView2();
                RefreshLayoutView();
                ApplyControlStates();
                Logger.Flush();
                BeginStatusUpdate("");
            });
            // RunWorkerAsync returns at once, so the layout does not yet hold the new images when
            // this method returns.
            context.worker.RunWorkerAsync();
        }

        private void AddImagesWorker_ProgressChanged(object sender, ProgressChangedEventArgs e) {
            // Whatever number ScanPaths reports as ProgressPercentage is placed into the same
            // format string used for the initial status.
            statusLabel.Content = string.Format(StringTable.Get(10858), e.ProgressPercentage);
        }

        /// <summary>
        /// Synchronous counterpart of StartAddImages. The items are applied on the calling thread,
        /// followed by the same refresh sequence as the add-completion handler, without the status
        /// reset.
        /// </summary>
        public void LoadFileList(ArrayList files) {
            Logger.Flush();
            RecordHistory(ConstantTable.Get(3128) != 0, ConstantTable.Get(3132) != 0, "JCollage Files|*.jcs|Image File|*.jpg;*.jpeg;*.jpe;*.jfif;*.png;*.bmp;*.dib;*.rle;*.gif|JCollage File List|*.txt|All Files|*.*");
            layout.ApplyItems(files);
            RefreshImageList();
            Holder70.Invoke(ZoomController);
            RefreshView2();
            RefreshLayoutView();
            ApplyControlStates();
            Logger.Flush();
        }

        public void ShowOpenError() {
            // Every failed structural or hash check in LoadEncryptedFile reports through this
            // single message. The button set and icon are cast from configured integers.
            MessageBox.Show("Invalid key.", "Invalid input", (MessageBoxButton)ConstantTable.Get(3136), (MessageBoxImage)ConstantTable.Get(3140));
        }

        public byte[] EncodeSettingsBlob() {
            byte[] signature = Logger.GetBytes("ZalvoLio_841f185bb90f4fa3b71d826156051c6d");
            byte[] json = layout.ToJsonBytes();
            byte[] jsonHash = Logger.ComputeHash(json);
            string header = String.Format(StringTable.Get(11087), json.Length, "using LZMA");
            string padding = StringTable.Get(11099);
            // Pads the header to a fixed total length by appending padding.Length-independent text
            // of length target minus header.Length. For example, a 37-character header gets
            // target−37 padding characters, so the binary layout after the header does not depend
            // on the JSON length.
            header = String.Concat(header, padding.Substring(ConstantTable.Get(3144), ConstantTable.Get(3148) - header.Length));
            byte[] headerBytes = InstanceHolder01.Call().GetBytes(header);
            // The configured fixed size must cover the signature, both single bytes, the padded
            // header and both hashes. Only the JSON part varies.
            byte[] result = new byte[ConstantTable.Get(3152) + json.Length];
            int offset = ConstantTable.Get(3156);
            System.Buffer.BlockCopy(signature, ConstantTable.Get(3160), result, offset, signature.Length);
            offset += signature.Length;
            // Two single bytes follow the signature. The loader reads a version byte at a fixed
            // index and rejects values above its supported limit.
            result[offset] = (byte)ConstantTable.Get(3164);
            offset += ConstantTable.Get(3168);
            result[offset] = (byte)ConstantTable.Get(3172);
            offset += ConstantTable.Get(3176);
            System.Buffer.BlockCopy(headerBytes, ConstantTable.Get(3180), result, offset, headerBytes.Length);
            offset += headerBytes.Length;
            // Skips a gap that stays zero-filled in the new array.
            offset += ConstantTable.Get(3184);
            byte[] prefix = new byte[ConstantTable.Get(3188)];
            // Copies a leading range of result, which by now holds the signature, the single bytes
            // and the header. Its hash is stored next so the loader can detect changes to that
            // region.
            System.Buffer.BlockCopy(result, ConstantTable.Get(3192), prefix, ConstantTable.Get(3196), ConstantTable.Get(3200));
            byte[] prefixHash = Logger.ComputeHash(prefix);
            System.Buffer.BlockCopy(prefixHash, ConstantTable.Get(3204), result, offset, prefixHash.Length);
            offset += prefixHash.Length;
            // The JSON hash precedes the JSON itself. The loader recomputes it over the offset and
            // length parsed from the header.
            System.Buffer.BlockCopy(jsonHash, ConstantTable.Get(3208), result, offset, jsonHash.Length);
            offset += jsonHash.Length;
            System.Buffer.BlockCopy(json, ConstantTable.Get(3212), result, offset, json.Length);
            offset += json.Length;
            return result;
        }

        /// <summary>
        /// Maps a type name to a CanvasTool subclass by exact string equality. An unrecognised name
        /// throws the exception built from the message prefix plus the name, so no path through
        /// this method returns null.
        /// </summary>
        private CanvasTool CreateImageSource(string typeName) {
            CanvasTool tool = null;
            if (typeName == StringTable.Get(10680)) {
                tool = new TreemapLayout();
            } else if (typeName == StringTable.Get(10671)) {
                tool = new CellGrid();
            } else if (typeName == StringTable.Get(10710)) {
                tool = new FlowLayout();
            } else if (typeName == StringTable.Get(10757)) {
                tool = new JustifiedGalleryLayout();
            } else if (typeName == StringTable.Get(10723)) {
                tool = new ShapeEditor();
            } else if (typeName == StringTable.Get(10742)) {
                tool = new GridLayout();
            } else if (typeName == StringTable.Get(10689)) {
                tool = new TreemapSeries();
            } else if (typeName == StringTable.Get(10780)) {
                tool = new ThumbnailLayout();
            } else {
                throw InstanceHolder25.Call(String.Concat(StringTable.Get(11164), typeName));
            }
            return tool;
        }

        public void RefreshFormats() {
            // collageSizes is rebuilt before the combo box is refilled, so the two stay in the
            // same order.
            collageSizes.Clear();
            collageSizes.AddRange(ExportPreset.CreateAllPresets());
            FillFirstComboBox();
        }

        private void FillFirstComboBox() {
            // Items are added in collageSizes order, so combo index i corresponds to
            // collageSizes[i].
            SecondComboBox.Items.Clear();
            foreach (ExportPreset preset in collageSizes) {
                ComboBoxItem labelAux = new ComboBoxItem();
                labelAux.Content = preset.DisplayName;
                int index = SecondComboBox.Items.Add(labelAux);
            }
        }

        private void FillSecondComboBox() {
            FifthComboBox.Items.Clear();

            List<double> percentages = PageItem.GetZoomLevels();
            foreach (double percentage in percentages) {
                ComboBoxItem labelAux = new ComboBoxItem();
                // double.ToString uses the current culture, so the decimal separator shown follows
                // the user's locale.
                labelAux.Content = percentage.ToString();
                int index = FifthComboBox.Items.Add(labelAux);
            }
        }

        public void LoadEncryptedFile(byte[] data, string currentFile) {
            ImageLoadState state = new ImageLoadState();
            state.owner = this;
            state.currentFile = currentFile;
            // Rejects short input before any fixed-offset reads below, which would otherwise index
            // past the end of the array.
            if (data == null || data.Length < ConstantTable.Get(3216)) {
                ShowOpenError();
                return;
            }

            byte[] signature = Logger.GetBytes("ZalvoLio_841f185bb90f4fa3b71d826156051c6d");
            if (!Logger.BytesEqual(signature, ConstantTable.Get(3220), signature.Length, data, ConstantTable.Get(3224), ConstantTable.Get(3228))) {
                ShowOpenError();
                return;
            }

            byte version = data[ConstantTable.Get(3232)];
            // A version above the supported limit gets its own message and returns without calling
            // ShowOpenError.
            if (version > ConstantTable.Get(3236)) {
                MessageBoxResult result = MessageBox.Show("This file was saved using a newer version of ZalvoLio. Download the latest version of ZalvoLio to use it.", "Version conflict", (MessageBoxButton)ConstantTable.Get(3240));
                return;
            }

            // Recomputes the hash over a leading range and compares it with the copy stored in the
            // file, covering the signature and the header.
            if (!Logger.BytesEqual(data, ConstantTable.Get(3244), ConstantTable.Get(3248), Logger.ComputeHash(data, ConstantTable.Get(3252), ConstantTable.Get(3256)), ConstantTable.Get(3260), ConstantTable.Get(3264))) {
                ShowOpenError();
                return;
            }

            string header = InstanceHolder01.Call().GetString(data, ConstantTable.Get(3268), ConstantTable.Get(3272));
            string headerText = header;
            char[] separators = new char[ConstantTable.Get(3276)];
            separators[ConstantTable.Get(3280)] = (char)ConstantTable.Get(3284);
            // The header is split on a single configured character. Two of its fields give the
            // JSON offset and length. A non-numeric field makes int.Parse throw FormatException
            // instead of reaching ShowOpenError.
            string[] headerParts = headerText.Split(separators);
            int jsonOffset = int.Parse(headerParts[ConstantTable.Get(3288)]);

            int jsonLength = int.Parse(headerParts[ConstantTable.Get(3292)]);

            byte[] jsonHash = Logger.ComputeHash(data, jsonOffset, jsonLength);
            // The JSON is decoded only after the hash of exactly that byte range matches the
            // stored value.
            if (!Logger.BytesEqual(data, ConstantTable.Get(3296), ConstantTable.Get(3300), jsonHash, ConstantTable.Get(3304), ConstantTable.Get(3308))) {
                ShowOpenError();
                return;
            }

            string json = InstanceHolder01.Call().GetString(data, jsonOffset, jsonLength);
            Dictionary<object, object> properties = JsonConvert.DeserializeObject<Dictionary<object, object>>(json);
            // The indexer throws KeyNotFoundException if the key is absent. The value must be a
            // string naming one of the types accepted by CreateImageSource.
            string imageListType = (string)properties["Global Image List Path Extension"];

            state.request = CreateImageSource(imageListType);
            if (state.request == null) {
                ShowOpenError();
                return;
            }

            // The tool restores its state from the full property dictionary and is attached to
            // this window before its item paths are read.
            state.request.ReadProperties(properties);
            state.request.ActiveTool = this;
            // The current layout is replaced with an empty TreemapLayout before loading.
            // state.LoadImages then works through pendingPaths on the worker thread, and
            // state.OnLoadImagesCompleted finishes the open.
            layout = new TreemapLayout();
            state.pendingPaths = state.request.Items;
            state.failedIndexes = StaticHolder51.Call();
            ShowStatus("Any file");
            state.failedPaths = Holder32.Call();
            state.worker = new BackgroundWorker();
            state.worker.WorkerReportsProgress = ConstantTable.Get(3312) != 0;
            state.worker.ProgressChanged += new ProgressChangedEventHandler(OpeningFileAddImagesWorker_ProgressChanged);
            state.worker.DoWork += new DoWorkEventHandler(state.LoadImages);
            state.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(state.OnLoadImagesCompleted);
            state.worker.RunWorkerAsync();
        }

        private void OpeningFileAddImagesWorker_ProgressChanged(object sender, ProgressChangedEventArgs e) {
            // Here ProgressPercentage is shown as a count of loaded images, not a percentage.
            statusLabel.Content = string.Format("Loaded {0} images...", e.ProgressPercentage);
        }
    }
}
