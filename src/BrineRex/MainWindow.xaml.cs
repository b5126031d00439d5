/*
 * Runs the collage editor window. It owns the current collage model, copies the model's state into
 * the side-panel controls, and turns control and mouse events back into model changes, which are
 * usually followed by a redraw and a panel refresh. The programmatic flag separates these two
 * directions, so change handlers ignore events raised while the model is being written into
 * controls. Longer jobs (adding pictures, opening, saving, printing) disable the window behind a
 * status-bar progress bar, run on a BackgroundWorker and apply their results in the completion
 * callback. Documents are saved either as rendered JPEG, PNG or TIFF images, which also write a
 * design file beside them, or in a binary design format that getCurrentCollageFileData writes and
 * setupWithJsonDataFromDocument checks. An update check reads a web feed, compares versions,
 * downloads a setup file and matches its SHA-1 before it can be installed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.IO;
using System.Collections;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Diagnostics;
using BrineRex.Classes.Model;
using System.Reflection;
using BrineRex.Classes;
using System.Net;
using System.Xml;

namespace BrineRex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Path of the opened or last saved document. It is null before the first save, which shows
        /// "Untitled" in the title and sends Save to Save As. After an image export it holds the
        /// image path, not the design file path, so the next Save exports in that image format
        /// again.
        /// </summary>
        private String collageFilePath = null;

        /// <summary>
        /// Current document model. It is replaced as a whole when the collage type changes and when
        /// an opened document finishes loading, so no reference to an older instance should be kept
        /// across those calls.
        /// </summary>
        private Collage collage = null;

        /// <summary>
        /// Sizes offered by the size combo box, in the same order as its items, so a combo index is
        /// used directly as an index into this list. Sizes read from opened files are appended at
        /// the end by addCustomSize.
        /// </summary>
        private ArrayList collageSizesArray = null;

        /// <summary>
        /// True between StartProgressIndicator and StopProgressIndicator. While it is set, both
        /// window closing and session ending are cancelled.
        /// </summary>
        private bool working = false;

        /// <summary>
        /// Remembers whether the running update check was asked for by the user, because the result
        /// arrives later in DownloadAppcastDataCompleted. That method shows the up-to-date,
        /// newer-version and error messages only when this is set.
        /// </summary>
        private bool forceUpdate = false;
        
        /// <summary>
        /// Progress dialog created by downloadUpdate. The download callbacks write their status
        /// text and enable its install button, so they depend on this field pointing at the open
        /// dialog.
        /// </summary>
        private DownloadingUpdate downloadUpdateWindow;

        /// <summary>
        /// Expected hash of the setup file, read from the feed's enclosure. It is compared
        /// character for character with the lowercase hex SHA-1 of the downloaded file.
        /// </summary>
        private String shasumFromWeb = null;
        /// <summary>
        /// Setup file address read from the feed. downloadUpdate needs it, so a feed must have been
        /// parsed before a download is started.
        /// </summary>
        private String setupFileUrlToDownload = null;

        /// <summary>
        /// Starts as true so that control events raised while the XAML loads, and while the model
        /// is copied into controls, are ignored by the change handlers. moveTextModelToUI and
        /// movePictureModelToUI set it to true for their whole run and to false at their end.
        /// </summary>
        private bool programmatic = true;

        /// <summary>
        /// Builds the window around a blank pile collage, fills the controls from it and, if a file
        /// path is stored in the application properties, loads that file. The size list and the
        /// collage are created first because the refresh calls below read both of them.
        /// </summary>
        public MainWindow()
        {
            collageSizesArray = new ArrayList();
            collageSizesArray.AddRange(CollageSize.allSizes());

            //default collage type
            collage = new PileCollage();

            UtilityFunctions.doFirstTimeSetup();

            InitializeComponent();

            // Fills the picture list from the new collage, which starts with no pictures.
            ReloadImageBrowser();

            // Gives the drawing view a reference to this window.
            onScreenDrawingView.myWindow = this;
            
            // Must run before movePictureModelToUI, which selects an index in the combo box that
            // this call fills.
            updateCollageSizeUI();
            enableRightControlsAndPositionThem();

            // These two refreshes end with programmatic set to false, so from here on control
            // events change the model.
            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
            
            setupWindowTitle();

            // Opens a document path stored in the application properties at start-up. Failures to
            // read the file are discarded and leave the blank collage, while format failures show
            // their own message from setupWithJsonDataFromDocument.
            if (Application.Current.Properties["FileToLoad"] != null)
            {
                String fileToLoad = Application.Current.Properties["FileToLoad"].ToString();

                if (fileToLoad != null)
                {
                    try
                    {
                        byte[] bytes = File.ReadAllBytes(fileToLoad);
                        // The path passed here becomes collageFilePath only after the pictures
                        // have loaded and every check has passed.
                        setupWithJsonDataFromDocument(bytes, fileToLoad);
                    }
                    catch (Exception e) { }
                }
            }
        }

        /// <summary>
        /// Menu command that starts a forced check, so results and errors are reported even when
        /// the program is up to date.
        /// </summary>
        private void CheckForUpdates_Click(Object sender, RoutedEventArgs e)
        {
            update(true);
        }

        /// <summary>
        /// Starts an update check only when the collage has no unsaved changes. Unforced checks
        /// (from Window_Loaded) run only when more than one day has passed since the last recorded
        /// check, and forced checks always run. A forced check with a dirty collage shows a save
        /// request instead, and an unforced one does nothing. The feed downloads asynchronously and
        /// its result is handled by DownloadAppcastDataCompleted.
        /// </summary>
        public void update(bool force)
        {
            forceUpdate = force;
            if (!collage.dirty)
            {
                bool shouldCheckForUpdates = false;
                // CompareTo greater than zero means strictly more than one day: 25 hours starts a
                // check and exactly 24 hours does not.
                if (UpdateCheckHelper.timeSinceLastUpdateCheck().CompareTo(new TimeSpan(1, 0, 0, 0)) > 0)
                {
                    shouldCheckForUpdates = true;
                }

                if ((forceUpdate || shouldCheckForUpdates))
                {
                    try {
                        // Failures to start the request are discarded, so a check that cannot
                        // start shows nothing, even when forced.
                        WebClient client = new WebClient();
                        client.DownloadDataCompleted += DownloadAppcastDataCompleted;
                        client.DownloadDataAsync(new Uri("https://www.photoapp.example/windowsappcast.xml"));
                    }catch(Exception e){ }
                }
            }else if(collage.dirty && forceUpdate){
                // Reached only for a forced check on a dirty collage.
                String caption = "Save";
                String sMesaage = "Please save your collage and try again.";
                MessageBoxButton button = MessageBoxButton.OK;
                MessageBoxImage icon = MessageBoxImage.Asterisk;
                MessageBox.Show(sMesaage, caption, button, icon);
            }
        }

        /// <summary>
        /// Reads the first rss/channel/item from the feed: its enclosure's version, url and shasum
        /// attributes and an optional releaseNotesLink. Any exception, such as a missing node or
        /// attribute or a version string that does not parse, is caught and ends the check with no
        /// message, even when forced.
        /// </summary>
        private void DownloadAppcastDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            try {
                if (!e.Cancelled && e.Error == null && e.Result != null)
                {
                    String result = System.Text.Encoding.UTF8.GetString(e.Result);

                    XmlDocument doc = new XmlDocument();
                    // With no resolver, the parser does not fetch external resources that the
                    // document refers to.
                    doc.XmlResolver = null;
                    doc.LoadXml(result.ToString());

                    string xpath = "rss/channel/item";
                    // SelectSingleNode returns the first match only, so when the feed has several
                    // items only the first one is read.
                    XmlNode rootNode = doc.SelectSingleNode(xpath);
                    XmlNode childNode = rootNode.SelectSingleNode("enclosure");

                    String newVersionNumber = childNode.Attributes["sparkle:version"].Value;
                    setupFileUrlToDownload = childNode.Attributes["url"].Value;
                    shasumFromWeb = childNode.Attributes["shasum"].Value;
                    
                    XmlNode releaseNotesLinkNode = rootNode.SelectSingleNode("releaseNotesLink");                    
                    String releaseNotesLink = null;
                    // The notes link is optional and stays null when the element is missing. The
                    // update window receives it as it is.
                    if (releaseNotesLinkNode != null && releaseNotesLinkNode.InnerText != null)
                    {
                        releaseNotesLink = releaseNotesLinkNode.InnerText.Trim();
                    }

                    Version newVersion = new Version(newVersionNumber);
                    Version oldVersion = Assembly.GetExecutingAssembly().GetName().Version;
                    
                    // Runs only after the feed has been parsed, so a failed download or parse
                    // skips it.
                    UpdateCheckHelper.resetUpdateCheckedFile();

                    if (oldVersion.CompareTo(newVersion) < 0)
                    {
                        // Shown modally and owned by this window, with the new version, the
                        // current version and the notes link, which may be null.
                        UpdateWindow uw = new UpdateWindow(newVersionNumber, oldVersion.ToString(), releaseNotesLink);
                        uw.Owner = this;

                        uw.ShowDialog();
                        
                    }
                    else if (oldVersion.CompareTo(newVersion) == 0)
                    {
                        // An automatic check with an equal version ends with no message.
                        if (forceUpdate)
                        {
                            String caption = "You're up-to-date!";
                            String sMesaage = "ZalvoLio " + oldVersion.ToString() +  " is currently the newest version available.";
                            MessageBoxButton button = MessageBoxButton.OK;
                            MessageBoxImage icon = MessageBoxImage.Asterisk;
                            MessageBox.Show(sMesaage, caption, button, icon);
                        }
                    }
                    else
                    {
                        if (forceUpdate)
                        {
                            String caption = "You're running a newer version!";
                            String sMesaage = "ZalvoLio " + oldVersion.ToString() + " is newer than the version available online:" + newVersionNumber;
                            MessageBoxButton button = MessageBoxButton.OK;
                            MessageBoxImage icon = MessageBoxImage.Asterisk;
                            MessageBox.Show(sMesaage, caption, button, icon);
                        }
                    }
                }else if (forceUpdate)
                {
                    // Reached when the request was cancelled, failed or returned no data, and only
                    // for forced checks.
                    String caption = "Update Error!";
                    String sMesaage = "An error occured in retrieving update information. Please try again later.";
                    MessageBoxButton button = MessageBoxButton.OK;
                    MessageBoxImage icon = MessageBoxImage.Asterisk;
                    MessageBox.Show(sMesaage, caption, button, icon);
                }
            }catch (Exception ee) { }
        }

        /// <summary>
        /// Starts downloading the setup file and then blocks in the modal progress dialog, which
        /// the progress and completion callbacks update while it is open. It needs
        /// setupFileUrlToDownload from a parsed feed; if that is null, the Uri constructor throws
        /// and the catch ends the call before any dialog opens.
        /// </summary>
        public void downloadUpdate()
        {
            try
            {
                WebClient client = new WebClient();
                client.DownloadFileCompleted += DownloadSetupFileCompleted;
                client.DownloadProgressChanged += DownloadSetupProgressCallback;

                String setupFilePath = getSetupFilePath();
                // Every download writes the same path from getSetupFilePath, which the hash check
                // and installUpdate also read.
                client.DownloadFileAsync(new Uri(setupFileUrlToDownload), setupFilePath);

                downloadUpdateWindow = new DownloadingUpdate();
                downloadUpdateWindow.Owner = this;
                downloadUpdateWindow.ShowDialog();
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Formats the byte count received so far with binary units. Example: 5,500,000 bytes gives
        /// 5371.09 after one division and 5.245 after two, shown as "5.25 MB". The loop stops at
        /// GB, so larger counts stay in GB.
        /// </summary>
        private void DownloadSetupProgressCallback(Object sender, DownloadProgressChangedEventArgs e)
        {
            string[] suffix = { "B", "KB", "MB", "GB" };
            double dlen = (double)e.BytesReceived;
            int i = 0;
            while (dlen >= 1024 && i+1 < suffix.Length)
            {
                ++i; dlen /= 1024;
            }
            // "0.##" shows at most two decimals and drops trailing zeros, so 2048 bytes shows as
            // "2 KB".
            string readable = String.Format("{0:0.##} {1}", dlen, suffix[i]);

            downloadUpdateWindow.downloadProgressLabel.Content = "Downloading Update... " + readable + " downloaded.";
        }

        /// <summary>
        /// Fixed file name in the per-user local application data folder. downloadUpdate,
        /// DownloadSetupFileCompleted and installUpdate must all use this one path.
        /// </summary>
        private String getSetupFilePath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalvoLioSetup.exe");
        }

        /// <summary>
        /// Hashes the downloaded file with SHA-1, turns the hash into lowercase hex without dashes
        /// and compares it with the feed's value. Only a match enables the install button.
        /// Cancellation, a download error, a mismatch or any exception, such as a missing file or a
        /// null expected hash, shows the error text instead.
        /// </summary>
        private void DownloadSetupFileCompleted(Object sender, AsyncCompletedEventArgs e)
        {
            bool downloadError = false;
            try
            {
                if (!e.Cancelled && e.Error == null)
                {
                    String setupFilePath = getSetupFilePath();

                    String downloadedSetupShasum = null;
                    using (FileStream reader = File.OpenRead(setupFilePath))
                    {
                        var sha = new System.Security.Cryptography.SHA1Managed();
                        // BitConverter gives uppercase pairs joined by dashes, such as "AB-CD-…".
                        // Removing the dashes and lowercasing gives "abcd…", so the feed value
                        // must be lowercase hex for Equals to match.
                        downloadedSetupShasum = BitConverter.ToString(sha.ComputeHash(reader)).Replace("-", string.Empty);
                        downloadedSetupShasum = downloadedSetupShasum.ToLower();
                    }

                    // A null shasumFromWeb throws here, and the catch turns that into the error
                    // text.
                    if (shasumFromWeb.Equals(downloadedSetupShasum))
                    {
                        //Download success
                        downloadUpdateWindow.installButton.IsEnabled = true;
                        downloadUpdateWindow.downloadProgressLabel.Content = "Downloading Update... Download Completed.";
                    }
                    else
                    {
                        //Shasum mismatched
                        downloadError = true;
                    }
                }
                else
                {
                    //Some error
                    downloadError = true;
                }
            }
            catch (Exception ee) {
                // Any exception while opening or hashing the file ends in the same error text as a
                // mismatch.
                downloadError = true;
            }

            if (downloadError)
            {
                downloadUpdateWindow.downloadProgressLabel.Content = "Download Error... Try Again Later.";
            }
        }

        public void cancelDownload()
        {
        }

        /// <summary>
        /// Starts the downloaded setup file through the shell and then shuts this application down.
        /// It relies on the file that DownloadSetupFileCompleted checked still being at the same
        /// path.
        /// </summary>
        public void installUpdate()
        {
            //Open and launch setup file
            String setupFilePath = getSetupFilePath();

            Process.Start(setupFilePath);
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Name shown in the title and in the save prompt: the file name of collageFilePath
        /// including its extension, or "Untitled" before the first save.
        /// </summary>
        private String getWindowDocumentName()
        {
            if (collageFilePath == null)
            {
                return "Untitled";
            }
            return Path.GetFileName(collageFilePath);
        }

        private void setupWindowTitle()
        {
            // Example: after saving as trip.png the title ends in "- trip.png", and any later
            // change adds "*".
            Title = "ZalvoLio - " + getWindowDocumentName() + (collage.dirty ? "*" : "");
        }

        private void myDrawingView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Shows an indeterminate bar and an optional message in the status bar and disables every
        /// control inside allContainer, so no edits reach the model while a background job runs. It
        /// also sets working, which blocks closing until StopProgressIndicator runs.
        /// </summary>
        public void StartProgressIndicator(String message){
            working = true;
            //update the progress indiactor to show it
            statusBar.Items.Clear();
            ProgressBar pb = new ProgressBar();
            pb.IsIndeterminate = true;
            pb.Width = 150;
            pb.Height = 18;
            pb.HorizontalAlignment = HorizontalAlignment.Left;
            pb.VerticalAlignment = VerticalAlignment.Center;
            statusBar.Items.Add(pb);
            
            if (message != null)
            {
                TextBlock tb = new TextBlock();
                tb.Text = message;
                statusBar.Items.Add(tb);
            }

            // Disabling the container also disables the canvas and side panel, which stops mouse
            // edits while a worker uses the model.
            allContainer.IsEnabled = false; //disable all controls
        }

        /// <summary>
        /// Re-enables the controls, replaces the bar with an optional message and starts a worker
        /// that sleeps ten seconds and then clears the status bar. Passing null leaves the status
        /// bar empty straight away.
        /// </summary>
        public void StopProgressIndicator(String message){
            working = false;
            //update the progress indiactor to hide it
            allContainer.IsEnabled = true; //enable all controls

            statusBar.Items.Clear();
            if (message != null)
            {
                TextBlock tb = new TextBlock();
                tb.Text = message;
                statusBar.Items.Add(tb);
            }

            //remove this message after 10 secs.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate(object s, DoWorkEventArgs args)
            {
                // The sleep runs in DoWork on a pool thread so the UI stays responsive. The
                // clearing happens in RunWorkerCompleted, on the thread that started the worker
                // and owns the status bar.
                System.Threading.Thread.Sleep(10000);
            };
            worker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs args)
            {
                statusBar.Items.Clear();
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Adds a size unless one with the same resolution and the same pixel dimensions, in either
        /// orientation, is already listed, then rebuilds the combo box. Example: 1200×1800 at 300
        /// matches an existing 1800×1200 at 300 and is not added, while 1200×1800 at 150 is
        /// appended.
        /// </summary>
        private void addCustomSize(CollageSize newSize)
        {
            bool sizeExists = false;
            //see if we have a default size matching this
            for (int i = 0; i < collageSizesArray.Count; i++)
            {
                CollageSize s = (CollageSize)collageSizesArray[i];
                if ((s.pixelWidth == newSize.pixelWidth && s.pixelHeight == newSize.pixelHeight) ||
                    (s.pixelWidth == newSize.pixelHeight && s.pixelHeight == newSize.pixelWidth))
                {
                    if (s.resolution == newSize.resolution)
                    {
                        sizeExists = true;
                    }
                }
            }

            if (!sizeExists)
            {
                collageSizesArray.Add(newSize);
            }

            // The combo box is rebuilt even when nothing was added, so its selection is reset and
            // must be set again by movePictureModelToUI.
            updateCollageSizeUI();
        }

        /// <summary>
        /// Lists the displayName of each size in array order. This order is what lets
        /// changeCollageSize and getSelectedCollageSizeIndex treat combo indexes as array indexes.
        /// </summary>
        private void updateCollageSizeUI()
        {
            // Clearing the items resets the selection to -1 and raises a selection change, which
            // changeCollageSize ignores because of its index check.
            collageSizeComboBox.Items.Clear();
            foreach (CollageSize cs in collageSizesArray)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = cs.displayName;
                collageSizeComboBox.Items.Add(item);
            }
        }

        /// <summary>
        /// Renders the whole collage at w by h. At 96 DPI one WPF unit is one pixel, so the bitmap
        /// is exactly w by h pixels, premultiplied BGRA.
        /// </summary>
        private RenderTargetBitmap getRenderedBitmap(int w, int h){
            RenderTargetBitmap rtb = new RenderTargetBitmap(w, h, 96, 96, PixelFormats.Pbgra32);

            DrawingVisual visual = new DrawingVisual();
            // Draws with true as the last argument, where the on-screen path in
            // SetupOnScreenDrawingViewVisuals passes false.
            collage.drawYourselfOnCurrentContextInWidth(visual, w, h, true);
            rtb.Render(visual);
            return rtb;
        }

        /// <summary>
        /// Renders at the given pixel size and wraps the result in an encoder for typeName.
        /// compression runs from 0 to 1 and only the JPEG branch uses it. The caller saves the
        /// returned encoder to a stream.
        /// </summary>
        public BitmapEncoder dataOfType(String typeName, double compression, int w, int h, bool addMetaData)
        {
            UtilityFunctions.askGCToRun();
            RenderTargetBitmap rtb = getRenderedBitmap(w, h);
            return getImageEncoder(rtb, compression, typeName, addMetaData);
        }

        /// <summary>
        /// Picks the encoder by matching the exact labels that getFileType returns. typeName must
        /// be one of the three image labels; any other leaves encoder null, and Frames.Add then
        /// throws. JPEG and TIFF get descriptive metadata and PNG gets an empty metadata block.
        /// addMetaData false drops the metadata for all three formats.
        /// </summary>
        public BitmapEncoder getImageEncoder(RenderTargetBitmap rtb, double compression, String typeName, bool addMetaData)
        {
            BitmapEncoder encoder = null;
            BitmapMetadata metaData = null;
            if (typeName.Equals("JPEG (.jpg)"))
            {
                // QualityLevel is 100 × compression cast to int, so 1.0 gives 100 and 0.855 gives
                // 85, because the cast truncates.
                encoder = new JpegBitmapEncoder();
                ((JpegBitmapEncoder)encoder).QualityLevel = (int)(100 * compression);
                
                metaData = new BitmapMetadata("jpg");
                metaData.ApplicationName = "ZalvoLio for Windows from www.photoapp.example";
                metaData.Title = "Collage created using ZalvoLio for Windows from www.photoapp.example ";
                metaData.Subject = "Collage created using ZalvoLio for Windows from www.photoapp.example ";
                metaData.Comment = "Collage created using ZalvoLio for Windows from www.photoapp.example ";
                var keywords = new List<string>();
                keywords.Add("ZalvoLio");
                metaData.Keywords = new ReadOnlyCollection<string>(keywords);
            }else if (typeName.Equals("PNG (.png)")){
                encoder = new PngBitmapEncoder();
                metaData = new BitmapMetadata("png");
            }else if (typeName.Equals("TIFF (.tiff)"))
            {
                encoder = new TiffBitmapEncoder();
                
                metaData = new BitmapMetadata("tiff");
                metaData.ApplicationName = "ZalvoLio for Windows from www.photoapp.example";
                metaData.Title = "Collage created using ZalvoLio for Windows from www.photoapp.example ";
                metaData.Subject = "Collage created using ZalvoLio for Windows from www.photoapp.example ";
                metaData.Comment = "Collage created using ZalvoLio for Windows from www.photoapp.example ";
                var keywords = new List<string>();
                keywords.Add("ZalvoLio");
                metaData.Keywords = new ReadOnlyCollection<string>(keywords);
            }

            // One color context built from the Pbgra32 format is attached to the frame together
            // with the metadata.
            ColorContext colorContext = new ColorContext(PixelFormats.Pbgra32);
            List<ColorContext> myColorContextCollection = new List<ColorContext>();
            myColorContextCollection.Add(colorContext);
            
            if (!addMetaData)
            {
                metaData = null;
            }
            
            // The frame holds the rendered bitmap, no thumbnail, the chosen metadata or none, and
            // the color context. Each call builds a new encoder with exactly one frame.
            BitmapFrame bmpFrame = BitmapFrame.Create(rtb, null, metaData, new ReadOnlyCollection<ColorContext>(myColorContextCollection));
            encoder.Frames.Add(bmpFrame);
            UtilityFunctions.askGCToRun();
            return encoder;
        }

        /// <summary>
        /// Shows or hides the side-panel groups and toolbar buttons for the current collage type.
        /// Any type not listed here leaves the visibility as it was. Hidden, unlike Collapsed,
        /// keeps each element's layout space, so the other elements do not move when the type
        /// changes. enableToolbarButtons then decides which of the visible buttons are enabled.
        /// </summary>
        public void enableRightControlsAndPositionThem()
        {
            if (collage.collageType.Equals("grid"))
            {
                //Show Rows
                rowsStackPanel.Visibility = Visibility.Visible;
                //Show Columns
                columnsStackPanel.Visibility = Visibility.Visible;
                //Show Collage Spacing
                spacingStackPanel.Visibility = Visibility.Visible;
                //Show Collage Corners
                cornersStackPanel.Visibility = Visibility.Visible;
                //Hide Symmetric
                symmetricStackPanel.Visibility = Visibility.Hidden;
                //Hide Border Width/Style
                pictureBordersStackPanel.Visibility = Visibility.Hidden;

                //Show Shuffle
                shuffleButton.Visibility = Visibility.Visible;
                //Hide Spreadout
                spreadoutToMosaicButton.Visibility = Visibility.Hidden;
                // For grids, rows, columns, spacing and corners show, while spread-out, best fit,
                // set-center and the pile-order buttons stay hidden.
                spreadoutToGridButton.Visibility = Visibility.Hidden;
                //Hide Mosaic Best Fit
                bestFitButton.Visibility = Visibility.Hidden;
                //Show Remove
                removeButton.Visibility = Visibility.Visible;
                //Show Set BG
                setBackgroundButton.Visibility = Visibility.Visible;
                //Hide Set Center/Up/Down/Zero
                setCenterButton.Visibility = Visibility.Hidden;
                moveUpButton.Visibility = Visibility.Hidden;
                moveDownButton.Visibility = Visibility.Hidden;
                setRotationsZeroButton.Visibility = Visibility.Hidden;
                
            }else if (collage.collageType.Equals("pile"))
            {
                //Hide Rows
                rowsStackPanel.Visibility = Visibility.Hidden;
                //Hide Columns
                columnsStackPanel.Visibility = Visibility.Hidden;
                //Hide Collage Spacing
                spacingStackPanel.Visibility = Visibility.Hidden;
                //Hide Collage Corners
                cornersStackPanel.Visibility = Visibility.Hidden;
                //Hide Symmetric
                symmetricStackPanel.Visibility = Visibility.Hidden;
                //Show Border Width/Style
                pictureBordersStackPanel.Visibility = Visibility.Visible;

                //Show Shuffle
                shuffleButton.Visibility = Visibility.Visible;
                //Show Spreadout
                spreadoutToMosaicButton.Visibility = Visibility.Visible;
                // The spread-out buttons are visible only for piles, which matches the PileCollage
                // casts in spreadoutToMosaic and spreadoutToGrid.
                spreadoutToGridButton.Visibility = Visibility.Visible;
                //Hide Mosaic Best Fit
                bestFitButton.Visibility = Visibility.Hidden;
                //Show Remove
                removeButton.Visibility = Visibility.Visible;
                //Hide Set BG
                setBackgroundButton.Visibility = Visibility.Hidden;
                //Hide Set Center
                setCenterButton.Visibility = Visibility.Hidden;
                //Show Up/Down
                moveUpButton.Visibility = Visibility.Visible;
                // Up and down are visible only for piles. moveSelectedPictureUp and
                // moveSelectedPictureDown change nothing for other types.
                moveDownButton.Visibility = Visibility.Visible;
                //Show Zero Rotation
                setRotationsZeroButton.Visibility = Visibility.Visible;


            }else if (collage.collageType.Equals("mosaic") || collage.collageType.Equals("zigmosaic") || collage.collageType.Equals("hexagon"))
            {
                //Hide Rows
                rowsStackPanel.Visibility = Visibility.Hidden;
                //Hide Columns
                columnsStackPanel.Visibility = Visibility.Hidden;
                //Show Collage Spacing
                spacingStackPanel.Visibility = Visibility.Visible;
                //Show Collage Corners
                cornersStackPanel.Visibility = Visibility.Visible;
                //Hide Symmetric
                symmetricStackPanel.Visibility = Visibility.Hidden;
                //Hide Border Width/Style
                pictureBordersStackPanel.Visibility = Visibility.Hidden;

                //Show Shuffle
                shuffleButton.Visibility = Visibility.Visible;
                //Hide Spreadout
                spreadoutToMosaicButton.Visibility = Visibility.Hidden;
                spreadoutToGridButton.Visibility = Visibility.Hidden;
                //Show Mosaic Best Fit
                if (collage.collageType.Equals("mosaic"))
                {
                    // Best fit is shown only for plain mosaics, because mosaicBestFit casts the
                    // collage to MosaicCollage.
                    bestFitButton.Visibility = Visibility.Visible;

                    shuffleButton.Visibility = Visibility.Visible;
                }
                else
                {
                    //except for grids, zig and hexagons
                    shuffleButton.Visibility = Visibility.Visible;
                    // Zigzag and hexagon collages share the mosaic panel but hide best fit.
                    bestFitButton.Visibility = Visibility.Hidden;
                }
                //Show Remove
                removeButton.Visibility = Visibility.Visible;
                //Show Set BG
                setBackgroundButton.Visibility = Visibility.Visible;
                //Hide Set Center/Up/Down/Zero
                setCenterButton.Visibility = Visibility.Hidden;
                moveUpButton.Visibility = Visibility.Hidden;
                moveDownButton.Visibility = Visibility.Hidden;
                setRotationsZeroButton.Visibility = Visibility.Hidden;
                
                
            }else if (collage.collageType.Equals("centerframe"))
            {
                //Hide Rows
                rowsStackPanel.Visibility = Visibility.Hidden;
                //Hide Columns
                columnsStackPanel.Visibility = Visibility.Hidden;
                //Show Collage Spacing
                spacingStackPanel.Visibility = Visibility.Visible;
                //Show Collage Corners
                cornersStackPanel.Visibility = Visibility.Visible;
                //Show Symmetric
                symmetricStackPanel.Visibility = Visibility.Visible;
                //Hide Border Width/Style
                pictureBordersStackPanel.Visibility = Visibility.Hidden;

                //Show Shuffle
                shuffleButton.Visibility = Visibility.Visible;
                //Hide Spreadout
                spreadoutToMosaicButton.Visibility = Visibility.Hidden;
                // Center frames are the only type that shows set-center and the symmetric option.
                spreadoutToGridButton.Visibility = Visibility.Hidden;
                //Hide Mosaic Best Fit
                bestFitButton.Visibility = Visibility.Hidden;
                //Show Remove
                removeButton.Visibility = Visibility.Visible;
                //Show Set BG
                setBackgroundButton.Visibility = Visibility.Visible;
                //Show Set Center
                setCenterButton.Visibility = Visibility.Visible;
                //Hide Up/Down/Zero
                moveUpButton.Visibility = Visibility.Hidden;
                moveDownButton.Visibility = Visibility.Hidden;
                setRotationsZeroButton.Visibility = Visibility.Hidden;
                
            }

            
        }

        /// <summary>
        /// Returns null when the path is already in the collage's picture list; otherwise it
        /// returns whatever the loader gives, and callers treat null as a picture that cannot be
        /// used. The comparison is exact and case-sensitive, so "C:\a.jpg" and "c:\A.JPG" count as
        /// different pictures. Background workers call it, so it must not touch controls.
        /// </summary>
        private BitmapImage getValidImageThatWeDontAlreadyHave(String path)
        {
            foreach (Object o in collage.images)
            {
                if (((String)o).Equals(path))
                {
                    return null;
                }
            }

            // Loaded with 256 as the size argument, where background images use 640.
            return UtilityFunctions.getBitmapImage(path, false, 256);
        }

        /// <summary>
        /// Marks the document dirty and disables the window, then, on a worker, expands folders
        /// into their files and loads each new picture. Files that fail to load or are already
        /// present are skipped. The collected paths and loaded bitmaps reach collage.addPictures in
        /// one call, and the completion callback refreshes the list, the canvas and the panels.
        /// </summary>
        public void addImagesFromDirectoriesOrFiles(String[] paths)
        {
            // The document is marked dirty even if nothing ends up being added, for example when
            // every dropped file is already in the collage.
            makeDocumentDirty();
            StartProgressIndicator("Adding Pictures...");
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate(object s, DoWorkEventArgs args)
            {
                ArrayList imagesToAdd = new ArrayList();
                Dictionary<String, BitmapImage> loadedImages = new Dictionary<String, BitmapImage>();
                if (paths != null && paths.Length > 0)
                {
                    foreach (String p in paths)
                    {
                        // Directory.GetFiles without a pattern lists every file in the top level
                        // only, with no subfolders. Files that are not images are filtered out
                        // only by the loader returning null.
                        if (Directory.Exists(p))
                        {
                            //go through each file in this directory and find images in it
                            foreach (String pp in Directory.GetFiles(p))
                            {
                                BitmapImage image = getValidImageThatWeDontAlreadyHave(pp);
                                if (image != null)
                                {
                                    imagesToAdd.Add(pp);
                                    loadedImages.Add(pp, image);
                                }
                            }
                        }
                        else if (File.Exists(p))
                        {
                            //get this image
                            BitmapImage image = getValidImageThatWeDontAlreadyHave(p);
                            if (image != null)
                            {
                                imagesToAdd.Add(p);
                                loadedImages.Add(p, image);
                            }
                        }
                    }
                }
                // Runs on the worker thread. The model is changed here while
                // StartProgressIndicator keeps the controls disabled.
                collage.addPictures(imagesToAdd, loadedImages);
            };

            // Runs after DoWork even when DoWork threw, so the window is always re-enabled and
            // refreshed.
            worker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs args)
            {
                ReloadImageBrowser();
                onScreenDrawingView.InvalidateVisual();
                moveTextModelToUI();
                movePictureModelToUI();
                enableToolbarButtons();

                UtilityFunctions.askGCToRun();
                StopProgressIndicator("Added Pictures");
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Removes pictures by their position in the collage's picture list, then refreshes the
        /// list, the canvas and the panels. indexes holds boxed ints, as built by
        /// removeImageButtonClicked.
        /// </summary>
        public void removePictures(ArrayList indexes)
        {
            UtilityFunctions.askGCToRun();
            makeDocumentDirty();
            collage.removePictures(indexes);

            ReloadImageBrowser();
            onScreenDrawingView.InvalidateVisual();

            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
            UtilityFunctions.askGCToRun();
        }

        /// <summary>
        /// Shared message for a file that fails any of the format checks.
        /// </summary>
        public void giveCouldNotBeOpenedError()
        {
            String sCaption = "File couldn't be opened";
            String sMessageBoxText = "This file is corrupt and can't be opened.";            
            MessageBoxImage icnPotImage = MessageBoxImage.Error;
            MessageBox.Show(sMessageBoxText, sCaption, MessageBoxButton.OK, icnPotImage);
        }

        /// <summary>
        /// Builds the .zalvolio byte layout. Bytes 0-7 are the fixed header, byte 8 the format
        /// version and byte 9 a constant 1. Bytes 10-41 hold the ASCII details line and bytes
        /// 42-169 stay zero. Bytes 170-185 are the MD5 of bytes 0-169, bytes 186-201 the MD5 of the
        /// JSON, and the JSON starts at byte 202. setupWithJsonDataFromDocument reads the same
        /// offsets, so a change here must be mirrored there.
        /// </summary>
        public byte[] getCurrentCollageFileData()
        {
            // The first eight bytes. setupWithJsonDataFromDocument compares a file against this
            // same value.
            byte[] header = UtilityFunctions.HexStringToByteArray("8610AA2431A6BE5C");
            byte[] jsonDataForCollage = collage.jsonStringNSData();
            
            byte[] jsonDataForCollageMD5 = UtilityFunctions.GetMD5(jsonDataForCollage);
            
            // Example: a 1500-byte JSON gives "202,1500," (9 characters), padded with 23 zeros to
            // 32 characters. The reader splits on commas and reads only the first two parts.
            // "202," plus at most ten digits plus "," is at most 15 characters, so the Substring
            // length is never negative.
            String jsonDetailsString = "202," + jsonDataForCollage.Length + ",";
            String paddingString = "00000000000000000000000000000000";
            jsonDetailsString += paddingString.Substring(0, 32 - jsonDetailsString.Length);
            
            // UTF-8 encodes each of these ASCII characters as one byte, so this is exactly 32
            // bytes and fills bytes 10 to 41.
            byte[] jsonDetailsData = System.Text.Encoding.UTF8.GetBytes(jsonDetailsString);

            // A new byte array starts zeroed, so skipping 128 bytes below leaves those bytes zero
            // without writing them.
            byte[] allData = new byte[202 + jsonDataForCollage.Length];

            int i = 0;

            //copy header
            Array.Copy(header, 0, allData, i, header.Length); i += header.Length;

            //copy version
            allData[i] = 5; i++;

            //copy nop
            allData[i] = 1; i++;

            //copy jsonDetailsLine
            Array.Copy(jsonDetailsData, 0, allData, i, jsonDetailsData.Length);
            i += jsonDetailsData.Length;

            //padding to 128
            i += 128;

            //md5 of everything we've got so far
            byte[] tempData = new byte[170];
            // tempData holds bytes 0 to 169 exactly: 8 + 1 + 1 + 32 + 128 = 170, which is also the
            // value of i at this point.
            Array.Copy(allData, 0, tempData, 0, 170);

            // One hash covers the header, version and details line together, so changing any of
            // them fails the reader's first MD5 check.
            byte[] lineTwoMD5 = UtilityFunctions.GetMD5(tempData);
            Array.Copy(lineTwoMD5, 0, allData, i, lineTwoMD5.Length);
            i += lineTwoMD5.Length;
            
            //md5 of json data
            Array.Copy(jsonDataForCollageMD5, 0, allData, i, jsonDataForCollageMD5.Length);
            i += jsonDataForCollageMD5.Length;

            //copy the json data
            Array.Copy(jsonDataForCollage, 0, allData, i, jsonDataForCollage.Length);
            // i now equals allData.Length and is not read again.
            i += jsonDataForCollage.Length;

            return allData;
        }

        /// <summary>
        /// Loads a .zalvolio byte array into this window. The checks run in order: minimum
        /// size, fixed header, version byte, MD5 of bytes 0-169, then the JSON MD5. Each failed
        /// check shows a message and returns before the current collage is touched. Pictures load
        /// on a background worker, and the window's collage is replaced only when that worker
        /// finishes.
        /// </summary>
        public void setupWithJsonDataFromDocument(byte[] docBytes, String docName)
        {
            MainWindow window = this;

            // 202 bytes is the size of the layout with empty JSON, the smallest a file can be.
            if (docBytes == null || docBytes.Length < 202)
            {
                giveCouldNotBeOpenedError();
                return;
            }

            byte[] header = UtilityFunctions.HexStringToByteArray("8610AA2431A6BE5C");

            if (!UtilityFunctions.AreArraysEqual(header, 0, header.Length, docBytes, 0, 8))
            {
                giveCouldNotBeOpenedError();
                return;
            }

            // Files with a higher version byte are refused with an update prompt. Lower versions
            // pass and are read with the same layout.
            if (docBytes[8] > 5)
            {//cannot open it
                MessageBox.Show("This file has been created using a more recent version of ZalvoLio than yours. Please update to the latest version of ZalvoLio to open this file.", "Update to latest version of ZalvoLio", MessageBoxButton.OK);
                return;
            }


            byte[] lineOneMd5 = UtilityFunctions.GetMD5(docBytes, 0, 170);
            // The stored hash at 170 to 185 must equal a fresh MD5 of bytes 0 to 169.
            if (!UtilityFunctions.AreArraysEqual(docBytes, 170, 16, lineOneMd5, 0, 16))
            {
                giveCouldNotBeOpenedError();
                return;
            }

            // Decodes bytes 10 to 41, for example "202,1500,000…". parts[0] gives the JSON offset
            // and parts[1] its length, so the offset comes from the file rather than being fixed
            // at 202. Parts that are not numbers make Convert.ToInt32 throw out of this method.
            String lengthString = Encoding.UTF8.GetString(docBytes, 10, 32);
            String[] lengthStringParts = lengthString.Split(',');
            int startJsonBytes = Convert.ToInt32(lengthStringParts[0]);
            int lengthOfJsonBytes = Convert.ToInt32(lengthStringParts[1]);

            byte[] jsonBytesMd5 = UtilityFunctions.GetMD5(docBytes, startJsonBytes, lengthOfJsonBytes);
            
            // The stored JSON hash at 186 to 201 is compared with a fresh hash of the range that
            // the details line names.
            if (!UtilityFunctions.AreArraysEqual(docBytes, 186, 16, jsonBytesMd5, 0, 16))
            {
                giveCouldNotBeOpenedError();
                return;
            }

            // Keys and values are loosely typed objects. The "cs" entry must be a string that
            // names the collage type.
            Dictionary<Object, Object> dict = JsonConvert.DeserializeObject<Dictionary<Object, Object>>(Encoding.UTF8.GetString(docBytes, startJsonBytes, lengthOfJsonBytes));

            // The six accepted names match the type strings used by changeCollageType and
            // getSelectedCollageTypeIndex. A missing "cs" key throws, and an unknown name shows
            // the error before the window is touched.
            String typeOfCollageThatWillBeCreated = (String)dict["cs"];
            Collage newcollage = null;
            if (typeOfCollageThatWillBeCreated.Equals("pile"))
            {
                newcollage = new PileCollage();
            }
            else if (typeOfCollageThatWillBeCreated.Equals("grid"))
            {
                newcollage = new GridCollage();
            }
            else if (typeOfCollageThatWillBeCreated.Equals("mosaic"))
            {
                newcollage = new MosaicCollage();
            }
            else if (typeOfCollageThatWillBeCreated.Equals("centerframe"))
            {
                newcollage = new CenterCollage();
            }
            else if (typeOfCollageThatWillBeCreated.Equals("zigmosaic"))
            {
                newcollage = new PolygonCollage();
            }
            else if (typeOfCollageThatWillBeCreated.Equals("hexagon"))
            {
                newcollage = new HexagonCollage();
            }
            else
            {
                //unrecognized collage
                giveCouldNotBeOpenedError();
                return;
            }

            // Copies the saved settings and the list of picture paths into the new model. The
            // bitmaps are loaded from disk below.
            newcollage.setMyPropertiesFrom(dict);

            //default collage
            collage = new PileCollage();

            // From here on the window holds a blank pile while the worker runs.
            // getValidImageThatWeDontAlreadyHave therefore checks for duplicates against that
            // blank collage, not the previous document, and the window keeps the blank pile if a
            // later check fails.
            ArrayList pictures = newcollage.images;

            // Filled on the worker with the positions of pictures that could not be loaded, in
            // ascending order. It is read only after the worker completes.
            ArrayList picturesNotFoundIndexes = new ArrayList();

            StartProgressIndicator("Opening...");
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate(object s, DoWorkEventArgs args)
            {
                for(int i=0; i<pictures.Count; i++){
                    String path =(String)pictures[i];
                    BitmapImage image = getValidImageThatWeDontAlreadyHave(path);
                    if(image != null){
                        // Each loaded bitmap is stored under its path in the new model's image
                        // dictionary.
                        newcollage.nsImages[path] = image;
                    }else{
                        //this picture couldn't be found, remove it 
                        picturesNotFoundIndexes.Add(i);
                    }
                }
            };

            worker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs args)
            {
                UtilityFunctions.askGCToRun();
                window.StopProgressIndicator("Opened Collage");

                bool anyPicturesNotFound = false;
                // Missing pictures are removed from the model and the document is marked dirty, so
                // the next save writes the shorter list.
                if (picturesNotFoundIndexes.Count > 0)
                {
                    anyPicturesNotFound = true;
                    window.makeDocumentDirty();
                    newcollage.removePictures(picturesNotFoundIndexes);
                }

                if (newcollage.backgroundImagePath != null)
                {
                    // The background is loaded in the completion callback with 640 as the size
                    // argument. If it fails to load, the model falls back to a background that is
                    // not an image.
                    BitmapImage backgroundImage = UtilityFunctions.getBitmapImage(newcollage.backgroundImagePath, false, 640);
                    if (backgroundImage != null)
                    {
                        newcollage.backgroundImage = backgroundImage;
                        window.backgroundImageView.Source = backgroundImage;
                    }
                    else
                    {
                        //we couldn't find the background image
                        anyPicturesNotFound = true;
                        window.makeDocumentDirty();
                        newcollage.backgroundImagePath = null;
                        newcollage.backgroundImage = null;
                        newcollage.backgroundIsImage = false;
                    }
                }

                // One notice covers both missing pictures and a missing background, and it also
                // leaves the loaded model dirty.
                if (anyPicturesNotFound)
                {
                    MessageBox.Show("Some pictures used in this collage have either been moved to a different location or removed from this computer. These pictures will not appear in this collage.", "Some pictures are no longer available", MessageBoxButton.OK);
                    newcollage.dirty = true;
                }

                //if it has proper parameters
                if (newcollage.width < 100 || newcollage.width > 9000 || newcollage.height < 100 || newcollage.height > 9000 || newcollage.resolution < 72 || newcollage.resolution > 600)
                {
                    // Sizes outside 100 to 9000 pixels per side, or resolutions outside 72 to 600,
                    // are refused here, after the pictures were already loaded. The window then
                    // keeps the blank pile set earlier, with the previous document path and title.
                    window.giveCouldNotBeOpenedError();
                    return;
                }

                // Example: a 2400×3600 file at 300 adds that size unless an equal one exists in
                // either orientation, so that getSelectedCollageSizeIndex can find it.
                CollageSize csize = new CollageSize(newcollage.width, newcollage.height, TCUnit.TCUnitPixels, newcollage.resolution, true, null);
                window.addCustomSize(csize);

                // The window switches to the new model only here, after all checks, and every
                // refresh below reads this field.
                window.collage = newcollage;
                window.ReloadImageBrowser();
                window.enableRightControlsAndPositionThem();
                window.moveTextModelToUI();
                window.movePictureModelToUI();
                window.enableToolbarButtons();
                window.onScreenDrawingView.InvalidateVisual();

                // The document path becomes the file that was opened, so Save writes back to it.
                window.collageFilePath = docName;
                setupWindowTitle();

                UtilityFunctions.askGCToRun();

            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Renders the collage to a uniquely named file in the temp folder for printing, using the
        /// format of the current document path; a design file, no path or an unknown extension all
        /// give JPEG. Metadata is left out. It returns the path, or null when rendering or writing
        /// fails, and runs on a background worker started by PrintCmdExecuted.
        /// </summary>
        public String saveImageAtTempLocation(int w, int h)
        {
            UtilityFunctions.askGCToRun();

            String typeName = getFileType(collageFilePath);
            if (typeName.Equals("Collage Design (.zalvolio)"))
            {
                typeName = "JPEG (.jpg)";
            }

            // Example name: "<temp>\print this file-<guid>.jpg". Path.GetTempPath ends with a
            // separator, so plain concatenation gives a valid path.
            String tempFileName = Path.GetTempPath() + "print this file-" + Guid.NewGuid().ToString();
            
            String fileExtension = null;
            if (typeName.Equals("JPEG (.jpg)"))
            {
                fileExtension = ".jpg";
            }else if (typeName.Equals("PNG (.png)"))
            {
                fileExtension = ".png";
            }else if (typeName.Equals("TIFF (.tiff)"))
            {
                fileExtension = ".tiff";
            }

            tempFileName += fileExtension;

            FileStream writer = null;
            bool success;
            try
            {
                // A compression of 1.0 gives JPEG quality 100.
                BitmapEncoder encoder = dataOfType(typeName, 1.0, w, h, false);
                writer = new FileStream(tempFileName, FileMode.Create);
                encoder.Save(writer);
                success = true;
                
            }
            catch (Exception exp)
            {
                success = false;
            }
            finally
            {
                if(writer != null){
                    writer.Close();
                }
            }
            UtilityFunctions.askGCToRun();
            if(success){
                return tempFileName;
            }

            return null;
        }

        /// <summary>
        /// Sets the dirty flag, and updates the title only when the document changes from clean to
        /// dirty, so repeated calls during a drag do not rewrite the title each time.
        /// </summary>
        public void makeDocumentDirty()
        {
            bool changeTitle = false;
            if (!collage.dirty)
            {
                changeTitle = true;
            }
            collage.dirty = true;
            if (changeTitle)
            {
                setupWindowTitle();
            }
        }

        /// <summary>
        /// Rebuilds the list from the collage's picture paths. The items are the path strings
        /// themselves, which removeImageButtonClicked matches against the collage list.
        /// </summary>
        private void ReloadImageBrowser()
        {
            imageBrowser.Items.Clear();
            if (collage != null && collage.images != null)
            {
                foreach (String s in collage.images)
                {
                    imageBrowser.Items.Add(s);
                }
            }
        }

        /// <summary>
        /// Accepts files and folders dropped on the picture list. addImagesFromDirectoriesOrFiles
        /// expands the folders.
        /// </summary>
        private void imageBrowser_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // The second argument asks for conversion from other data formats into a file list
                // where that is possible.
                string[] myStrings = e.Data.GetData(DataFormats.FileDrop, true) as string[];
                if (myStrings != null && myStrings.Length > 0)
                {
                    addImagesFromDirectoriesOrFiles(myStrings);
                }
            }
        }

        /// <summary>
        /// Multi-select picture dialog that starts in the user's Pictures folder. The chosen paths
        /// go through the same worker as dropped files.
        /// </summary>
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
            if (openFileDialog.ShowDialog() == true)
            {
                if (openFileDialog.FileNames.Length > 0)
                {
                    addImagesFromDirectoriesOrFiles(openFileDialog.FileNames);
                }
            }
        }

        /// <summary>
        /// Collects the positions of the selected list items in the collage's own order, removes
        /// those pictures and, for types other than pile and hexagon, reshuffles the rest.
        /// </summary>
        private void removeImageButtonClicked(object sender, RoutedEventArgs e)
        {
            //You've clicked the removeImageButton

            ArrayList indexes = new ArrayList();
            for (int i = 0; i < collage.images.Count; i++)
            {
                if (imageBrowser.SelectedItems.Contains(collage.images[i]))
                {
                    indexes.Add(i);
                }
            }

            removePictures(indexes);

            // Pile and hexagon collages keep their arrangement after a removal, while the other
            // types are laid out again by shuffle.
            if (!"pile".Equals(collage.collageType) && !"hexagon".Equals(collage.collageType))
            {
                collage.shuffle();
            }
        }

        private void imageBrowser_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // Passes nulls because removeImageButtonClicked reads neither argument. Marking
                // the key handled stops further handling of Delete.
                removeImageButtonClicked(null, null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Replaces the model with a new collage of the chosen combo index (0 pile, 1 grid, 2
        /// mosaic, 3 center frame, 4 zigzag mosaic, 5 hexagon), carrying over the common settings
        /// and all pictures. Choosing the type that is already active returns without changes.
        /// </summary>
        private void changeCollageType(object sender, SelectionChangedEventArgs e)
        {
            // Needed because movePictureModelToUI sets SelectedIndex, which raises this event
            // while the model is being written into the controls.
            if (programmatic)
            {
                return;
            }

            Collage newCollage;
            if (changeCollageTypeComboBox.SelectedIndex == 0 && !collage.collageType.Equals("pile"))
            {
                //You've changed the collage type to Pile
                makeDocumentDirty();
                newCollage = new PileCollage();
            }else if (changeCollageTypeComboBox.SelectedIndex == 1 && !collage.collageType.Equals("grid"))
            {

                //You've changed the collage type to Grid
                makeDocumentDirty();
                newCollage = new GridCollage();
            }else if (changeCollageTypeComboBox.SelectedIndex == 2 && !collage.collageType.Equals("mosaic"))
            {
                //You've changed the collage type to Mosaic
                makeDocumentDirty();
                newCollage = new MosaicCollage();
            }else if (changeCollageTypeComboBox.SelectedIndex == 3 && !collage.collageType.Equals("centerframe"))
            {
                //You've changed the collage type to Center Frame
                makeDocumentDirty();
                newCollage = new CenterCollage();
            }else if (changeCollageTypeComboBox.SelectedIndex == 4 && !collage.collageType.Equals("zigmosaic"))
            {
                //You've changed the collage type to Zigzag Mosaic
                makeDocumentDirty();
                newCollage = new PolygonCollage();
            }else if (changeCollageTypeComboBox.SelectedIndex == 5 && !collage.collageType.Equals("hexagon"))
            {
                //You've changed the collage type to Hexagon
                makeDocumentDirty();
                newCollage = new HexagonCollage();
            }else{
                return;
            }

            newCollage.copyCommonSettings(collage);
            // The old model's bitmap dictionary is passed along, so no pictures are reloaded from
            // disk.
            newCollage.addPictures(collage.images, collage.nsImages);

            collage = newCollage;
            enableRightControlsAndPositionThem();
            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
            onScreenDrawingView.InvalidateVisual();
        }

        /// <summary>
        /// Reached through the best-fit button, which enableRightControlsAndPositionThem shows only
        /// for mosaic collages. The cast below would fail for any other type.
        /// </summary>
        private void mosaicBestFit(object sender, RoutedEventArgs e)
        {
            //changed shuffle in a mosaic to best fit

            makeDocumentDirty();
            ((MosaicCollage)collage).bestFit();
            
            onScreenDrawingView.InvalidateVisual();
            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
        }

        private void shuffle(object sender, RoutedEventArgs e)
        {
            //Shuffle the collage

            makeDocumentDirty();
            collage.shuffle();

            onScreenDrawingView.InvalidateVisual();
            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
        }

        /// <summary>
        /// Reached through a button that is visible only for piles, which matches the PileCollage
        /// cast.
        /// </summary>
        private void spreadoutToMosaic(object sender, RoutedEventArgs e)
        {
            //shuffle the collage to mosaic presentation

            makeDocumentDirty();
            ((PileCollage)collage).spreadoutToMosaic();

            onScreenDrawingView.InvalidateVisual();
            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
        }

        private void spreadoutToGrid(object sender, RoutedEventArgs e)
        {
            //shuffle the collage to grid presentation

            makeDocumentDirty();
            ((PileCollage)collage).spreadoutToGrid();
            
            onScreenDrawingView.InvalidateVisual();
            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
        }

        /// <summary>
        /// Locking text clears the text selection (-1), so no text stays editable. Locking is not
        /// treated as a document change, and makeDocumentDirty is not called.
        /// </summary>
        private void changeLockText(object sender, RoutedEventArgs e)
        {
            collage.lockText = lockTextCheckbox.IsChecked == true;

            if (lockTextCheckbox.IsChecked == true)
            {
                collage.selectedTextPosition = -1;
            }

            onScreenDrawingView.InvalidateVisual();
            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
        }

        /// <summary>
        /// Same rule for pictures: locking clears the picture selection, and the document is not
        /// marked dirty.
        /// </summary>
        private void changeLockPictures(object sender, RoutedEventArgs e)
        {
            collage.lockPictures = lockPicturesCheckbox.IsChecked == true;

            if (lockPicturesCheckbox.IsChecked == true)
            {
                collage.selectedImagePosition = -1;
            }

            onScreenDrawingView.InvalidateVisual();
            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
        }

        /// <summary>
        /// Opens a color picker that starts with the current background color. On OK the color
        /// becomes the background and any image background is turned off.
        /// </summary>
        private void changeBackgroundColor(object sender, RoutedEventArgs e)
        {
            makeDocumentDirty();
            // The preview image behind the canvas is cleared before the picker opens.
            // movePictureModelToUI below loads it again from the saved path when the model still
            // has an image background.
            backgroundImageView.Source = null;
            ColorPickerControl.ColorPickerDialog cpd = new ColorPickerControl.ColorPickerDialog();
            cpd.StartingColor = collage.backgroundColor;
            cpd.Owner = this;
            if (cpd.ShowDialog() == true)
            {
                collage.backgroundColor = cpd.SelectedColor;
                collage.backgroundIsImage = false;

                onScreenDrawingView.InvalidateVisual();

                selectBackgroundColorButtonRectangle.Fill = new SolidColorBrush(collage.backgroundColor);
            }

            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
        }

        /// <summary>
        /// Only piles have a border color. For other types this handler just refreshes the panels.
        /// </summary>
        private void changeBorderColor(object sender, RoutedEventArgs e)
        {
            if (collage.collageType.Equals("pile"))
            {
                makeDocumentDirty();
                ColorPickerControl.ColorPickerDialog cpd = new ColorPickerControl.ColorPickerDialog();
                
                cpd.StartingColor = ((PileCollage)collage).borderColor;
                cpd.Owner = this;
                if (cpd.ShowDialog() == true)
                {
                    ((PileCollage)collage).borderColor = cpd.SelectedColor;
                    onScreenDrawingView.InvalidateVisual();
                    selectBorderColorButtonRectangle.Fill = new SolidColorBrush(((PileCollage)collage).borderColor);
                }
            }

            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
        }

        /// <summary>
        /// Picks one background picture file, hands its path to the model and shows the model's
        /// loaded image behind the canvas. Cancelling the dialog returns before the model is
        /// changed.
        /// </summary>
        private void changeBackgroundImage(object sender, RoutedEventArgs e)
        {
            makeDocumentDirty();
            String backgroundImagePath;

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Image Files (.jpeg, .jpg, .png, .bmp, .tiff, .gif)|*.jpeg;*.jpg;*.png;*.bmp;*.tiff;*.tif;*.gif";
            openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            openFileDialog.Title = "Select Background Photo";
            openFileDialog.CheckFileExists = true;
            openFileDialog.CheckPathExists = true;
            openFileDialog.DereferenceLinks = true;
            openFileDialog.Multiselect = false;
            openFileDialog.ValidateNames = true;
            if (openFileDialog.ShowDialog() == true)
            {
                if (openFileDialog.FileNames.Length > 0)
                {
                    backgroundImagePath = openFileDialog.FileName;
                }
                else
                {
                    return;
                }
            }
            else
            {
                return;
            }

            //begin background change image
            collage.setBackgroundImageByPath(backgroundImagePath);
            // Reset to -1, as after orientation and size changes. While the count is not above
            // zero, the row buttons do nothing.
            collage.backgroundImagePatternNumberOfRows = -1;
            backgroundImageView.Source = collage.backgroundImage;

            onScreenDrawingView.InvalidateVisual();
            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
            
        }

        /// <summary>
        /// Slider handlers like this one ignore programmatic updates, write the value straight into
        /// the model and only redraw, because no other control depends on the value.
        /// </summary>
        private void changeSpacing(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (programmatic)
            {
                return;
            }

            makeDocumentDirty();
            collage.spacing = spacingSlider.Value;
            //adjust it
            onScreenDrawingView.InvalidateVisual();
        }

        private void changeBorderWidth(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (programmatic)
            {
                return;
            }

            makeDocumentDirty();
            // The border width slider writes the same spacing property as the spacing slider, and
            // movePictureModelToUI sets both sliders from it.
            collage.spacing = borderWidthSlider.Value;
            //adjust it
            onScreenDrawingView.InvalidateVisual();
        }

        private void changeCornerRadius(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (programmatic)
            {
                return;
            }

            makeDocumentDirty();
            collage.cornerRadiusSize = cornersSlider.Value;
            //adjust it
            onScreenDrawingView.InvalidateVisual();
        }

        /// <summary>
        /// Whichever orientation radio button is checked decides what is passed to the model. The
        /// background pattern row count is reset as for a size change.
        /// </summary>
        private void changeOrientation(object sender, RoutedEventArgs e)
        {
            if (programmatic)
            {
                return;
            }

            makeDocumentDirty();
            if (landscapeRadioButton.IsChecked == true)
            {
                collage.setOrientation(CollageOrientation.LANDSCAPE);
            }else if (portraitRadioButton.IsChecked == true)
            {
                collage.setOrientation(CollageOrientation.PORTRAIT);
            }
            collage.backgroundImagePatternNumberOfRows = -1;

            onScreenDrawingView.InvalidateVisual();

            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
        }

        private void changeDrawShadow(object sender, RoutedEventArgs e)
        {
            if (programmatic)
            {
                return;
            }

            //You've changed the draw shadow.
            makeDocumentDirty();
            collage.drawShadow = drawShadowsCheckbox.IsChecked == true;
            //adjust the collage
            onScreenDrawingView.InvalidateVisual();

            // The shadow sliders follow the checkbox, so offsets and blur can be edited only while
            // shadows are on.
            xOffsetSlider.IsEnabled = collage.drawShadow;
            yOffsetSlider.IsEnabled = collage.drawShadow;
            blurSlider.IsEnabled = collage.drawShadow;
        }

        private void changeShadowXOffset(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (programmatic)
            {
                return;
            }

            makeDocumentDirty();
            collage.shadowX = xOffsetSlider.Value;
            //adjust the collage
            onScreenDrawingView.InvalidateVisual();
        }

        private void changeShadowYOffset(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (programmatic)
            {
                return;
            }

            makeDocumentDirty();
            collage.shadowY = yOffsetSlider.Value;
            //adjust the collage
            onScreenDrawingView.InvalidateVisual();
        }

        private void changeShadowBlur(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (programmatic)
            {
                return;
            }

            makeDocumentDirty();
            collage.shadowBlur = blurSlider.Value;
            //adjust the collage
            onScreenDrawingView.InvalidateVisual();
        }

        /// <summary>
        /// A transparent background disables both background pickers, and enableToolbarButtons also
        /// disables set-as-background.
        /// </summary>
        private void changeBackgroundTransparency(object sender, RoutedEventArgs e)
        {
            if (programmatic)
            {
                return;
            }

            makeDocumentDirty();
            collage.backgroundIsTransparent = transparentBackgroundCheckbox.IsChecked == true;
            selectBackgroundPictureButton.IsEnabled = !collage.backgroundIsTransparent;
            selectBackgroundColorButton.IsEnabled = !collage.backgroundIsTransparent;

            onScreenDrawingView.InvalidateVisual();
            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
        }

        private void changeCollageSize(object sender, SelectionChangedEventArgs e)
        {
            if (programmatic)
            {
                return;
            }

            // -1 occurs while updateCollageSizeUI rebuilds the combo box, which can happen with
            // programmatic false, for example from addCustomSize when a document opens.
            if (collageSizeComboBox.SelectedIndex < 0)
            {
                return; //invalid selection
            }

            // Relies on the combo items being in the same order as collageSizesArray.
            CollageSize cs = (CollageSize)collageSizesArray[collageSizeComboBox.SelectedIndex];
            makeDocumentDirty();
            collage.setCollageSizeWidth(cs);
            collage.backgroundImagePatternNumberOfRows = -1;
            onScreenDrawingView.InvalidateVisual();
            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
        }

        /// <summary>
        /// Removes whichever picture or text is selected on the canvas, and rebuilds the picture
        /// list in case the removed item was a picture.
        /// </summary>
        private void removeSelectedPictureOrText(object sender, RoutedEventArgs e)
        {
            makeDocumentDirty();
            collage.removeSelectedTextOrPicture();
            ReloadImageBrowser();

            onScreenDrawingView.InvalidateVisual();
            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
        }

        /// <summary>
        /// Makes the selected picture the background. The button is enabled only with a picture
        /// selected and a background that is not transparent.
        /// </summary>
        private void setSelectedPictureAsBackground(object sender, RoutedEventArgs e)
        {
            makeDocumentDirty();
            collage.setSelectedPictureAsBackground();
            //You've clicked the setSelectedPictureAsBackgroundButton

            backgroundImageView.Source = collage.backgroundImage;

            onScreenDrawingView.InvalidateVisual();
            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
        }

        /// <summary>
        /// Example: 3 rows become 4. Both 0 and the reset value -1 block the increase, so the
        /// pattern needs a positive row count from the model first.
        /// </summary>
        private void increaseImagePatternRowCount(object sender, RoutedEventArgs e)
        {
            if (collage.backgroundImagePatternNumberOfRows > 0 && collage.backgroundImageIsPattern)
            {
                makeDocumentDirty();
                collage.backgroundImagePatternNumberOfRows = (collage.backgroundImagePatternNumberOfRows + 1);

                onScreenDrawingView.InvalidateVisual();
                moveTextModelToUI();
                movePictureModelToUI();
                enableToolbarButtons();
            }
        }

        /// <summary>
        /// A decrease needs more than one row, so 2 becomes 1 and 1 stays 1.
        /// </summary>
        private void decreaseImagePatternRowCount(object sender, RoutedEventArgs e)
        {
            if (collage.backgroundImagePatternNumberOfRows > 1 && collage.backgroundImageIsPattern)
            {
                makeDocumentDirty();
                collage.backgroundImagePatternNumberOfRows = (collage.backgroundImagePatternNumberOfRows - 1);

                onScreenDrawingView.InvalidateVisual();
                moveTextModelToUI();
                movePictureModelToUI();
                enableToolbarButtons();
            }
        }

        private void changeBackgroundPictureIsPattern(object sender, RoutedEventArgs e)
        {
            if (programmatic)
            {
                return;
            }
            
            makeDocumentDirty();
            collage.backgroundImageIsPattern = useBackgroundPictureAsPatternCheckbox.IsChecked == true;

            onScreenDrawingView.InvalidateVisual();
            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
        }

        /// <summary>
        /// Only piles remix. For other types the handler still marks the document dirty and
        /// refreshes.
        /// </summary>
        private void remix(object sender, RoutedEventArgs e)
        {
            //remix the pile
            makeDocumentDirty();
            if (collage.collageType.Equals("pile"))
            {
                ((PileCollage)collage).remix();
            }

            onScreenDrawingView.InvalidateVisual();
            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
        }

        /// <summary>
        /// Only redraws, because no panel shows rotation values.
        /// </summary>
        private void setAllRotationsZero(object sender, RoutedEventArgs e)
        {
            //Set rotations to zero
            makeDocumentDirty();
            if (collage.collageType.Equals("pile"))
            {
                ((PileCollage)collage).setAllRotationsZero();
            }

            onScreenDrawingView.InvalidateVisual();
        }

        /// <summary>
        /// Changes the stacking order of the selected pile picture. The button is enabled only when
        /// a picture is selected.
        /// </summary>
        private void moveSelectedPictureUp(object sender, RoutedEventArgs e)
        {
            makeDocumentDirty();
            if (collage.collageType.Equals("pile"))
            {
                ((PileCollage)collage).moveSelectedUp();
            }

            onScreenDrawingView.InvalidateVisual();
            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
        }

        private void moveSelectedPictureDown(object sender, RoutedEventArgs e)
        {
            makeDocumentDirty();
            if (collage.collageType.Equals("pile"))
            {
                ((PileCollage)collage).moveSelectedDown();
            }

            onScreenDrawingView.InvalidateVisual();
            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
        }

        /// <summary>
        /// Writes the checkbox into the pile's flag and then asks the pile to apply it. The postage
        /// stamp handler below follows the same two steps.
        /// </summary>
        private void changeInstantCameraBorder(object sender, RoutedEventArgs e)
        {
            if (programmatic)
            {
                return;
            }

            makeDocumentDirty();
            if (collage.collageType.Equals("pile"))
            {
                ((PileCollage)collage).instantCameraBorder = instantPhotoCheckbox.IsChecked == true;
                ((PileCollage)collage).changeInstantCameraBorder();
            }

            onScreenDrawingView.InvalidateVisual();
        }

        private void changeStampBorder(object sender, RoutedEventArgs e)
        {
            if (programmatic)
            {
                return;
            }

            makeDocumentDirty();
            if (collage.collageType.Equals("pile"))
            {
                ((PileCollage)collage).stampBorder = postageStampCheckbox.IsChecked == true;
                ((PileCollage)collage).changeStampBorder();
            }

            onScreenDrawingView.InvalidateVisual();
        }

        /// <summary>
        /// Grid only. Row and column count changes read both labels back from the model after the
        /// call instead of computing them here.
        /// </summary>
        private void increaseRowCount(object sender, RoutedEventArgs e)
        {
            if (collage.collageType.Equals("grid"))
            {
                makeDocumentDirty();
                ((GridCollage)collage).increaseRowCount();
                onScreenDrawingView.InvalidateVisual();

                // Both labels are rewritten, not only the row label.
                rowsLabel.Content = "" + ((GridCollage)collage).rowCount;
                columnsLabel.Content = "" + ((GridCollage)collage).columnCount;
            }

            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
        }

        private void decreaseRowCount(object sender, RoutedEventArgs e)
        {
            if (collage.collageType.Equals("grid"))
            {
                makeDocumentDirty();
                ((GridCollage)collage).decreaseRowCount();
                onScreenDrawingView.InvalidateVisual();

                rowsLabel.Content = "" + ((GridCollage)collage).rowCount;
                columnsLabel.Content = "" + ((GridCollage)collage).columnCount;
            }

            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
        }

        private void increaseColumnCount(object sender, RoutedEventArgs e)
        {
            if (collage.collageType.Equals("grid"))
            {
                makeDocumentDirty();
                ((GridCollage)collage).increaseColumnCount();
                onScreenDrawingView.InvalidateVisual();

                rowsLabel.Content = "" + ((GridCollage)collage).rowCount;
                columnsLabel.Content = "" + ((GridCollage)collage).columnCount;
            }

            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
        }

        private void decreaseColumnCount(object sender, RoutedEventArgs e)
        {
            if (collage.collageType.Equals("grid"))
            {
                makeDocumentDirty();
                ((GridCollage)collage).decreaseColumnCount();
                onScreenDrawingView.InvalidateVisual();

                rowsLabel.Content = "" + ((GridCollage)collage).rowCount;
                columnsLabel.Content = "" + ((GridCollage)collage).columnCount;
            }

            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
        }

        /// <summary>
        /// Center frames only. The button is enabled only when a picture is selected.
        /// </summary>
        private void setSelectedPictureAsCenter(object sender, RoutedEventArgs e)
        {
            //You've clicked the setSelectedPictureAsCenterButton
            if (collage.collageType.Equals("centerframe"))
            {
                makeDocumentDirty();
                ((CenterCollage)collage).setSelectedAsCenter();
                onScreenDrawingView.InvalidateVisual();
            }

            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
        }

        /// <summary>
        /// Toggling symmetry is followed by a shuffle, which lays the pictures out again under the
        /// new setting.
        /// </summary>
        private void changeSymmetric(object sender, RoutedEventArgs e)
        {
            if (programmatic)
            {
                return;
            }

            if (collage.collageType.Equals("centerframe"))
            {
                makeDocumentDirty();
                ((CenterCollage)collage).symmetric = symmetricCheckbox.IsChecked == true;
                collage.shuffle();
                onScreenDrawingView.InvalidateVisual();

                moveTextModelToUI();
                movePictureModelToUI();
                enableToolbarButtons();
            }
        }

        /// <summary>
        /// Adds a text item and focuses the content box so typing goes straight into it.
        /// moveTextModelToUI then shows the text panel for the new selection.
        /// </summary>
        private void addTextButton_Click(object sender, RoutedEventArgs e)
        {
            makeDocumentDirty();
            collage.addNewText();
            contentTextBox.Focus();
            onScreenDrawingView.InvalidateVisual();
            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
        }

        /// <summary>
        /// Writes each keystroke into the selected text item and redraws. It does not call
        /// moveTextModelToUI, which sets contentTextBox.Text and would rewrite the box while the
        /// user types.
        /// </summary>
        private void contentTextBox_TextChanged(object sender, TextChangedEventArgs e){
            if (programmatic)
            {
                return;
            }
            TextPosition tp = collage.getSelectedTextPositionObject();
            if (tp != null)
            {
                makeDocumentDirty();
                tp.content = contentTextBox.Text;
            }

            onScreenDrawingView.InvalidateVisual();
        }

        /// <summary>
        /// Each alignment radio button raises this handler, and the one that is checked decides the
        /// alignment passed to the collage.
        /// </summary>
        private void changeTextAlignment(object sender, RoutedEventArgs e)
        {
            if (programmatic)
            {
                return;
            }

            makeDocumentDirty();
            if (leftAlignRadioButton.IsChecked == true)
            {
                collage.setTextAlignment(TextAlignment.Left);
            }else if (centerAlignRadioButton.IsChecked == true)
            {
                collage.setTextAlignment(TextAlignment.Center);
            }else if (rightAlignRadioButton.IsChecked == true)
            {
                collage.setTextAlignment(TextAlignment.Right);
            }
            onScreenDrawingView.InvalidateVisual();
            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
        }

        /// <summary>
        /// Does nothing without a selected text item. The document is marked dirty only when the
        /// picker returns OK.
        /// </summary>
        private void changeTextColor(object sender, RoutedEventArgs e)
        {
            //change the text color
            TextPosition tp = collage.getSelectedTextPositionObject();
            if (tp != null)
            {
                ColorPickerControl.ColorPickerDialog cpd = new ColorPickerControl.ColorPickerDialog();
                cpd.StartingColor = tp.color;
                cpd.Owner = this;
                if (cpd.ShowDialog() == true)
                {
                    makeDocumentDirty();
                    tp.color = cpd.SelectedColor;
                    onScreenDrawingView.InvalidateVisual();
                    selectTextColorButtonRectangle.Fill = new SolidColorBrush(tp.color);
                    moveTextModelToUI();
                    movePictureModelToUI();
                    enableToolbarButtons();
                }
            }
        }

        private void changeTextDrawShadow(object sender, RoutedEventArgs e)
        {
            if (programmatic)
            {
                return;
            }

            TextPosition tp = collage.getSelectedTextPositionObject();
            if (tp != null)
            {
                //You've changed the draw shadow for text.
                makeDocumentDirty();
                tp.drawShadows = drawTextShadowsCheckbox.IsChecked == true;
                //adjust the collage
                onScreenDrawingView.InvalidateVisual();

                xOffsetTextSlider.IsEnabled = tp.drawShadows;
                yOffsetTextSlider.IsEnabled = tp.drawShadows;
                blurTextSlider.IsEnabled = tp.drawShadows;
            }
        }

        private void changeTextShadowXOffset(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (programmatic)
            {
                return;
            }

            TextPosition tp = collage.getSelectedTextPositionObject();
            if (tp != null)
            {
                makeDocumentDirty();
                tp.xShadowOffsetScale = xOffsetTextSlider.Value;
                //adjust the collage
                onScreenDrawingView.InvalidateVisual();
            }
        }

        private void changeTextShadowYOffset(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (programmatic)
            {
                return;
            }

            TextPosition tp = collage.getSelectedTextPositionObject();
            if (tp != null)
            {
                makeDocumentDirty();
                tp.yShadowOffsetScale = yOffsetTextSlider.Value;
                //adjust the collage
                onScreenDrawingView.InvalidateVisual();
            }
        }

        private void changeTextShadowBlur(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (programmatic)
            {
                return;
            }

            TextPosition tp = collage.getSelectedTextPositionObject();
            if (tp != null)
            {
                makeDocumentDirty();
                tp.shadowRadiusBlurScale = blurTextSlider.Value;
                //adjust the collage
                onScreenDrawingView.InvalidateVisual();
            }
        }

        /// <summary>
        /// Opens the font dialog with the text item's family, weight and style and a fixed size of
        /// 14. On OK only the family, weight and style are copied back, so the item's stretch is
        /// not changed here.
        /// </summary>
        private void selectFontButton_Click(object sender, RoutedEventArgs e)
        {
            TextPosition tp = collage.getSelectedTextPositionObject();
            if (tp != null)
            {
                DialogBoxSample.FontDialogBox fontDialog = new DialogBoxSample.FontDialogBox();
                fontDialog.Owner = this;
                fontDialog.FontFamily = new FontFamily(tp.fontFamily);
                fontDialog.FontSize = 14;
                fontDialog.FontWeight = tp.fontWeight;
                fontDialog.FontStyle = tp.fontStyle;
                
                fontDialog.ShowDialog();
                if (fontDialog.DialogResult == true)
                {
                    makeDocumentDirty();
                    tp.fontFamily = fontDialog.FontFamily.Source;
                    tp.fontWeight = fontDialog.FontWeight;
                    tp.fontStyle = fontDialog.FontStyle;
                }
                onScreenDrawingView.InvalidateVisual();
                moveTextModelToUI();
                movePictureModelToUI();
                enableToolbarButtons();
            }
        }

        private void changeTextBackgroundColor(object sender, RoutedEventArgs e)
        {
            TextPosition tp = collage.getSelectedTextPositionObject();
            if (tp != null)
            {
                ColorPickerControl.ColorPickerDialog cpd = new ColorPickerControl.ColorPickerDialog();
                cpd.StartingColor = tp.textBackgroundColor;
                cpd.Owner = this;
                if (cpd.ShowDialog() == true)
                {
                    makeDocumentDirty();
                    tp.textBackgroundColor = cpd.SelectedColor;
                    onScreenDrawingView.InvalidateVisual();
                    selectTextBackgroundColorButtonRectangle.Fill = new SolidColorBrush(tp.textBackgroundColor);
                    moveTextModelToUI();
                    movePictureModelToUI();
                    enableToolbarButtons();
                }
            }
        }

        /// <summary>
        /// Applies the opacity through the collage. The null check covers events raised before the
        /// drawing view exists.
        /// </summary>
        private void textBackgroundOpacityChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (programmatic)
            {
                return;
            }

            makeDocumentDirty();
            collage.setTextBackgroundOpacity(textBackgroundOpacitySlider.Value);
            if (onScreenDrawingView != null)
            {
                onScreenDrawingView.InvalidateVisual();
            }
        }

        /// <summary>
        /// Fits the collage's aspect ratio inside bounds and centers it; drawing and every mouse
        /// handler use this same rectangle. Example: a 3000×2000 collage in an 800×600 view gives
        /// 0.667 &lt; 0.75, so the width fills: 800×533.3 at (0, 33.3). A 2000×3000 collage in the
        /// same view gives 1.5 ≥ 0.75: 400×600 at (200, 0).
        /// </summary>
        public Rect getClipRectFromBounds(Rect bounds)
        {
            double imageWidth = collage.width;
            double imageHeight = collage.height;
            Point origin;
            Size size;

            if (imageHeight / imageWidth < bounds.Height / bounds.Width)
            {
                size = new Size(bounds.Width, bounds.Width / imageWidth * imageHeight);
                origin = new Point(0, (bounds.Height - size.Height) / 2);
            }
            else
            {
                size = new Size(bounds.Height / imageHeight * imageWidth, bounds.Height);
                origin = new Point((bounds.Width - size.Width) / 2, 0);
            }

            return new Rect(origin.X, origin.Y, size.Width, size.Height);
        }

        /// <summary>
        /// Builds the canvas visuals in three layers. A white rectangle fills the view and holds a
        /// container offset to the fitted rectangle with a drop shadow, which holds a clipped
        /// visual that the collage draws into at the fitted size. The clip sits on the inner
        /// visual, so the drawing stays inside the collage area while the shadow applies to the
        /// container around it.
        /// </summary>
        public void SetupOnScreenDrawingViewVisuals(VisualCollection _visuals, double viewW, double viewH)
        {
            _visuals.Clear();

            DrawingVisual backVisual = new DrawingVisual();
            using (DrawingContext drawingContext = backVisual.RenderOpen())
            {
                var brush = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                drawingContext.DrawRectangle(brush, null, new Rect(0, 0, viewW, viewH));
            }

            // The mouse handlers compute the same rectangle, so subtracting bounds.X and bounds.Y
            // from a mouse position gives these drawing coordinates.
            Rect bounds = getClipRectFromBounds(new Rect(0, 0, viewW, viewH));

            ContainerVisual container = new ContainerVisual();
            container.Offset = new Vector(bounds.X, bounds.Y);

            System.Windows.Media.Effects.DropShadowEffect dropShadowEffect = new System.Windows.Media.Effects.DropShadowEffect();
            // A 60% opaque shadow, 2.5 units deep, cast toward 320 degrees.
            dropShadowEffect.Opacity = 0.6;
            dropShadowEffect.ShadowDepth = 2.5;
            dropShadowEffect.Direction = 320;

            container.Effect = dropShadowEffect;

            ContainerVisual cVisual = new ContainerVisual();
            // The clip starts at 0,0 because the parent container already carries the offset.
            cVisual.Clip = new RectangleGeometry(new Rect(0, 0, bounds.Width, bounds.Height));

            collage.drawYourselfOnCurrentContextInWidth(cVisual, bounds.Width, bounds.Height, false);

            container.Children.Add(cVisual);
            backVisual.Children.Add(container);
            _visuals.Add(backVisual);
        }

        /// <summary>
        /// Turns on fast drawing for the drag, converts the click into collage coordinates and lets
        /// the model select a picture or text. The tab view then moves to the picture tab (1), or
        /// to the text tab (2) with the text box focused.
        /// </summary>
        private void onScreenDrawingView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            collage.drawFast = true;
            Rect bounds = getClipRectFromBounds(new Rect(0, 0, onScreenDrawingView.ActualWidth, onScreenDrawingView.ActualHeight));
            Point p = e.GetPosition(onScreenDrawingView);
            // Example: in an 800×600 view showing a 3000×2000 collage, bounds start at (0, 33.3),
            // so a click at (400, 300) becomes (400, 266.7).
            Point viewPoint = new Point((p.X - bounds.X), (p.Y - bounds.Y));
            collage.mouseDownAt(onScreenDrawingView, viewPoint, bounds.Width, bounds.Height);

            if (collage.selectedImagePosition != -1)
            {
                tabView.SelectedIndex = 1;
            }
            else if (collage.selectedTextPosition != -1)
            {
                tabView.SelectedIndex = 2;
                contentTextBox.Focus();
            }

            onScreenDrawingView.InvalidateVisual();
            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
        }

        /// <summary>
        /// Every move with the left button held marks the document dirty, even when nothing is
        /// selected, and passes the converted point to the model.
        /// </summary>
        private void onScreenDrawingView_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                makeDocumentDirty();
                Rect bounds = getClipRectFromBounds(new Rect(0, 0, onScreenDrawingView.ActualWidth, onScreenDrawingView.ActualHeight));
                Point p = e.GetPosition(onScreenDrawingView);
                Point viewPoint = new Point((p.X - bounds.X), (p.Y - bounds.Y));
                collage.mouseDraggedAt(onScreenDrawingView, viewPoint, bounds.Width, bounds.Height);

                onScreenDrawingView.InvalidateVisual();
            }
        }

        /// <summary>
        /// Ends fast drawing and the drag at the release point, then refreshes the panels for the
        /// new selection.
        /// </summary>
        private void onScreenDrawingView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            collage.drawFast = false;
            Rect bounds = getClipRectFromBounds(new Rect(0, 0, onScreenDrawingView.ActualWidth, onScreenDrawingView.ActualHeight));
            Point p = e.GetPosition(onScreenDrawingView);
            Point viewPoint = new Point((p.X - bounds.X), (p.Y - bounds.Y)); ;
            collage.mouseUpAt(onScreenDrawingView, viewPoint, bounds.Width, bounds.Height);
            
            onScreenDrawingView.InvalidateVisual();
            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
        }

        /// <summary>
        /// Leaving the canvas ends any drag like a button release, but it passes (-1, -1), a point
        /// outside the collage, instead of the mouse position.
        /// </summary>
        private void onScreenDrawingView_MouseLeave(object sender, MouseEventArgs e)
        {
            collage.drawFast = false;
            Rect bounds = getClipRectFromBounds(new Rect(0, 0, onScreenDrawingView.ActualWidth, onScreenDrawingView.ActualHeight));
            Point p = e.GetPosition(onScreenDrawingView);
            Point viewPoint = new Point((p.X - bounds.X), (p.Y - bounds.Y));
            collage.mouseUpAt(onScreenDrawingView, new Point(-1, -1), bounds.Width, bounds.Height);

            onScreenDrawingView.InvalidateVisual();
            moveTextModelToUI();
            movePictureModelToUI();
            enableToolbarButtons();
        }

        /// <summary>
        /// Maps the type string to the type combo index, in the order that changeCollageType uses.
        /// Unknown types give 0, the pile entry.
        /// </summary>
        public int getSelectedCollageTypeIndex()
        {
            if (collage.collageType.Equals("pile"))
            {
                return 0;
            }else if (collage.collageType.Equals("grid"))
            {
                return 1;
            }else if (collage.collageType.Equals("mosaic"))
            {
                return 2;
            }else if (collage.collageType.Equals("centerframe"))
            {
                return 3;
            }else if (collage.collageType.Equals("zigmosaic"))
            {
                return 4;
            }else if (collage.collageType.Equals("hexagon"))
            {
                return 5;
            } 
            return 0;
        }

        /// <summary>
        /// Returns the first listed size that matches the collage's dimensions in either
        /// orientation at the same resolution. With no match it returns 0, which selects the first
        /// size in the list while the model keeps its own size.
        /// </summary>
        public int getSelectedCollageSizeIndex()
        {
            //go through all collageSizesArray and see what is the current selection...
            for (int i = 0; i < collageSizesArray.Count; i++)
            {
                CollageSize s = (CollageSize)collageSizesArray[i];
                if ((s.pixelHeight == collage.height && s.pixelWidth == collage.width) ||
                    (s.pixelHeight == collage.width && s.pixelWidth == collage.height))
                {
                    if (s.resolution == collage.resolution)
                    {
                        return i;
                    }
                }
            }

            return 0;
        }
        
        /// <summary>
        /// Shuffle, spread-out, best fit and zero rotation are always enabled, and their visibility
        /// is set by type. Remove needs any selection, and set-background, set-center, up and down
        /// need a selected picture.
        /// </summary>
        public void enableToolbarButtons()
        {
            shuffleButton.IsEnabled = true;
            spreadoutToMosaicButton.IsEnabled = true;
            spreadoutToGridButton.IsEnabled = true;
            bestFitButton.IsEnabled = true;
            removeButton.IsEnabled = collage.getPictureOrTextInDrawingViewSelected();
            setBackgroundButton.IsEnabled = collage.getPictureInDrawingViewSelected() && !collage.backgroundIsTransparent;
            setCenterButton.IsEnabled = collage.getPictureInDrawingViewSelected();
            moveUpButton.IsEnabled = collage.getPictureInDrawingViewSelected();
            moveDownButton.IsEnabled = collage.getPictureInDrawingViewSelected();
            setRotationsZeroButton.IsEnabled = true;
        }

        /// <summary>
        /// Copies the selected text item into the text panel. With no text selected it shows the
        /// matching notice: unlock when text is locked, and "no selection" only when text items
        /// exist. programmatic stays true throughout, so these control writes do not trigger the
        /// text handlers.
        /// </summary>
        public void moveTextModelToUI()
        {
            programmatic = true;
            TextPosition tp = collage.getSelectedTextPositionObject();
            if (tp != null)
            {
                textContentContainerStackPanel.Visibility = Visibility.Visible;
                fontAndStyleContainerStackPanel.Visibility = Visibility.Visible;
                textBackgroundContainerStackPanel.Visibility = Visibility.Visible;
                textShadowsContainerStackPanel.Visibility = Visibility.Visible;

                noTextMessageContainer.Visibility = Visibility.Hidden;
                unlockTextMessageContainer.Visibility = Visibility.Hidden;

                //update the text drawer.
                contentTextBox.Text = tp.content;

                textFontLabel.Content = tp.fontFamily;
                textFontLabel.FontFamily = new FontFamily(tp.fontFamily);
                textFontLabel.FontStyle = tp.fontStyle;
                textFontLabel.FontWeight = tp.fontWeight;
                textFontLabel.FontStretch = tp.fontStretch;

                if (tp.alignment == TextAlignment.Left)
                {
                    leftAlignRadioButton.IsChecked = true;
                    centerAlignRadioButton.IsChecked = false;
                    rightAlignRadioButton.IsChecked = false;
                }else if (tp.alignment == TextAlignment.Center)
                {
                    leftAlignRadioButton.IsChecked = false;
                    centerAlignRadioButton.IsChecked = true;
                    rightAlignRadioButton.IsChecked = false;
                }else if(tp.alignment == TextAlignment.Right)
                {
                    leftAlignRadioButton.IsChecked = false;
                    centerAlignRadioButton.IsChecked = false;
                    rightAlignRadioButton.IsChecked = true;
                }

                selectTextColorButtonRectangle.Fill = new SolidColorBrush(tp.color);
                drawTextShadowsCheckbox.IsChecked = tp.drawShadows;
                xOffsetTextSlider.Value = tp.xShadowOffsetScale;
                yOffsetTextSlider.Value = tp.yShadowOffsetScale;
                blurTextSlider.Value = tp.shadowRadiusBlurScale;
                xOffsetTextSlider.IsEnabled = tp.drawShadows;
                yOffsetTextSlider.IsEnabled = tp.drawShadows;
                blurTextSlider.IsEnabled = tp.drawShadows;

                textBackgroundOpacitySlider.Value = tp.textBackgroundOpacity;
                selectTextBackgroundColorButtonRectangle.Fill = new SolidColorBrush(tp.textBackgroundColor);
            }
            else
            {
                textContentContainerStackPanel.Visibility = Visibility.Hidden;
                fontAndStyleContainerStackPanel.Visibility = Visibility.Hidden;
                textBackgroundContainerStackPanel.Visibility = Visibility.Hidden;
                textShadowsContainerStackPanel.Visibility = Visibility.Hidden;

                // Locked text also disables adding text, so the text panel cannot create items
                // while locked.
                if (collage.lockText)
                {
                    addTextButton.IsEnabled = false;
                    noTextMessageContainer.Visibility = Visibility.Hidden;
                    unlockTextMessageContainer.Visibility = Visibility.Visible;
                }
                else
                {
                    addTextButton.IsEnabled = true;
                    if (collage.textPositions.Count > 0)
                    {
                        noTextMessageContainer.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        noTextMessageContainer.Visibility = Visibility.Hidden;
                    }
                    unlockTextMessageContainer.Visibility = Visibility.Hidden;
                }
            }
            // This is also where the constructor first turns event handling on.
            programmatic = false;
        }

        /// <summary>
        /// Copies the collage-wide settings into the picture panel while programmatic is true. This
        /// covers the type and size combo boxes, shadows, background, spacing, corners,
        /// orientation, and the pile, grid or center-frame controls for those types.
        /// </summary>
        public void movePictureModelToUI()
        {
            programmatic = true;
           
            // Setting these indexes raises the selection events, which return early because
            // programmatic is true.
            changeCollageTypeComboBox.SelectedIndex = getSelectedCollageTypeIndex();
            collageSizeComboBox.SelectedIndex = getSelectedCollageSizeIndex();

            drawShadowsCheckbox.IsChecked = collage.drawShadow;
            xOffsetSlider.Value = collage.shadowX;
            yOffsetSlider.Value = collage.shadowY;
            blurSlider.Value = collage.shadowBlur;

            xOffsetSlider.IsEnabled = collage.drawShadow;
            yOffsetSlider.IsEnabled = collage.drawShadow;
            blurSlider.IsEnabled = collage.drawShadow;

            transparentBackgroundCheckbox.IsChecked = collage.backgroundIsTransparent;
            if(collage.backgroundIsTransparent){
                selectBackgroundPictureButton.IsEnabled = false;   
                selectBackgroundColorButton.IsEnabled = false;
            }else{
                selectBackgroundPictureButton.IsEnabled = true;   
                selectBackgroundColorButton.IsEnabled = true;

                //we need to refresh from collage, the background image if it is different from what's currently on screen
                if (collage.backgroundIsImage)
                {
                    //See if the background image is already what we think it is
                    if (backgroundImageView.Source != null)
                    {
                        // When an image is already on screen it is swapped for the model's bitmap.
                        // When the view is empty, for example after changeBackgroundColor cleared
                        // it, the image is loaded again from the saved path with 640 as the size
                        // argument.
                        backgroundImageView.Source = collage.backgroundImage;
                    }
                    else
                    {
                        //refresh from collage
                        backgroundImageView.Source = UtilityFunctions.getBitmapImage(collage.backgroundImagePath, false, 640);
                    }
                }
                else
                {
                    backgroundImageView.Source = null;
                }
            }

            useBackgroundPictureAsPatternCheckbox.IsChecked = collage.backgroundImageIsPattern;
            useBackgroundPictureAsPatternCheckbox.IsEnabled = !collage.backgroundIsTransparent && collage.backgroundIsImage;

            increaseBackgroundPicturePatternRowsButton.IsEnabled = !collage.backgroundIsTransparent && collage.backgroundImageIsPattern && collage.backgroundIsImage;
            decreaseBackgroundPicturePatternRowsButton.IsEnabled = !collage.backgroundIsTransparent && collage.backgroundImageIsPattern && collage.backgroundIsImage;

            selectBackgroundColorButtonRectangle.Fill = new SolidColorBrush(collage.backgroundColor);
        
            // Both sliders show collage.spacing, because both handlers write that one property.
            borderWidthSlider.Value = collage.spacing;
            spacingSlider.Value = collage.spacing;

            cornersSlider.Value = collage.cornerRadiusSize;

            // A square collage leaves both orientation buttons unchecked.
            if(collage.width > collage.height){
                landscapeRadioButton.IsChecked = true;
                portraitRadioButton.IsChecked = false;
            }else if (collage.width < collage.height){
               landscapeRadioButton.IsChecked = false;
                portraitRadioButton.IsChecked = true;
            }else{
                landscapeRadioButton.IsChecked = false;
                portraitRadioButton.IsChecked = false;
            }

            if (collage.collageType.Equals("pile"))
            {
                instantPhotoCheckbox.IsChecked = ((PileCollage)collage).instantCameraBorder;
                postageStampCheckbox.IsChecked = ((PileCollage)collage).stampBorder;
                selectBorderColorButtonRectangle.Fill = new SolidColorBrush(((PileCollage)collage).borderColor);
            }
            else if (collage.collageType.Equals("grid"))
            {
                rowsLabel.Content = "" + ((GridCollage)collage).rowCount;
                columnsLabel.Content = "" + ((GridCollage)collage).columnCount;
                // A count of zero disables both of that count's buttons.
                if (((GridCollage)collage).rowCount == 0)
                {
                    increaseRowCountButton.IsEnabled = false;
                    decreaseRowCountButton.IsEnabled = false;
                }
                else
                {
                    increaseRowCountButton.IsEnabled = true;
                    decreaseRowCountButton.IsEnabled = true;
                }

                if (((GridCollage)collage).columnCount == 0)
                {
                    increaseColumnCountButton.IsEnabled = false;
                    decreaseColumnCountButton.IsEnabled = false;
                }
                else
                {
                    increaseColumnCountButton.IsEnabled = true;
                    decreaseColumnCountButton.IsEnabled = true;
                }
            }
            else if (collage.collageType.Equals("centerframe"))
            {
                symmetricCheckbox.IsChecked = ((CenterCollage)collage).symmetric;
            }
            
            programmatic = false;
        }

        /// <summary>
        /// Yes/No/Cancel prompt that names the document, shared by window closing and session
        /// ending.
        /// </summary>
        private MessageBoxResult showSaveChangesMessageBox()
        {
            String sMesaage = "Save changes to " + getWindowDocumentName() + "?";
            String caption = "ZalvoLio";
            MessageBoxButton button = MessageBoxButton.YesNoCancel;
            MessageBoxImage icon = MessageBoxImage.Exclamation;
            return MessageBox.Show(this, sMesaage, caption, button, icon);
        }

        /// <summary>
        /// New starts another copy of this program, so each document has its own process and
        /// window.
        /// </summary>
        private void NewCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            UtilityFunctions.askGCToRun();
            Process.Start(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// The chosen design file is handed to the shell instead of being loaded here, so it opens
        /// in a separate process through the program registered for its extension.
        /// </summary>
        private void OpenCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            UtilityFunctions.askGCToRun();
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Collage Design (.zalvolio)|*.zalvolio";
            openFileDialog.InitialDirectory = UtilityFunctions.createCollageCreatorDirectory();
            openFileDialog.Title = "Open Collage";
            openFileDialog.CheckFileExists = true;
            openFileDialog.CheckPathExists = true;
            openFileDialog.DereferenceLinks = true;
            openFileDialog.Multiselect = false;
            openFileDialog.ValidateNames = true;
            if (openFileDialog.ShowDialog() == true)
            {
                if (openFileDialog.FileNames.Length > 0)
                {
                    Process.Start(openFileDialog.FileName);
                }
            }
        }

        /// <summary>
        /// Without a path, Save goes to Save As. With a path, the current path and its extension
        /// decide the format.
        /// </summary>
        private void SaveCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            UtilityFunctions.askGCToRun();
            if (collageFilePath == null)
            {
                SaveAsCmdExecuted(sender, e); //Save As will handle the filepath bits.
            }
            else
            {
                saveWork(collageFilePath);
            }
            UtilityFunctions.askGCToRun();
        }

        /// <summary>
        /// Maps a file extension to a format label, ignoring case. Example: "Trip.TIF" gives
        /// ".tif", which maps to "TIFF (.tiff)". null and unknown extensions give JPEG.
        /// </summary>
        private String getFileType(String filename)
        {
            if (filename == null)
            {
                return "JPEG (.jpg)";
            }

            String ext = Path.GetExtension(filename).ToLower();
            String typeName = null;
            if (".jpg".Equals(ext) || ".jpeg".Equals(ext))
            {
                typeName = "JPEG (.jpg)";
            }
            else if (".png".Equals(ext))
            {
                typeName = "PNG (.png)";
            }
            else if (".tiff".Equals(ext) || ".tif".Equals(ext))
            {
                typeName = "TIFF (.tiff)";
            }
            else if (".zalvolio".Equals(ext))
            {
                typeName = "Collage Design (.zalvolio)";
            }
            else
            {
                typeName = "JPEG (.jpg)";
            }
            return typeName;
        }
        
        /// <summary>
        /// Saves to filename using a worker. Design files are built and written on the worker.
        /// Image formats are only rendered there; the encoding and writing happen in the completion
        /// callback. On success the path becomes the document path and the dirty flag clears, and
        /// an image save also writes a design file beside the image.
        /// </summary>
        private void saveWork(String filename){
            StartProgressIndicator("Saving...");
            
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate(object s, DoWorkEventArgs args)
            {
                UtilityFunctions.askGCToRun();
                String ext = Path.GetExtension(filename).ToLower();
                String typeName = getFileType(filename);
                // Example: "trip.bmp" becomes "trip.jpg", and "trip.jpeg" also becomes "trip.jpg".
                // A name with no extension is kept as it is. The lambda changes the captured
                // filename, so the completion callback sees the new name.
                if (typeName.Equals("JPEG (.jpg)") && !ext.Equals(".jpg"))
                {
                    if (ext != null && ext.Length > 0)
                    {
                        filename = Path.ChangeExtension(filename, ".jpg");
                    }
                    ext = ".jpg";                    
                }

                Dictionary<String, Object> returnData = new Dictionary<String, Object>();
                // Results reach the completion callback through args.Result: saveType always,
                // saveSuccess for design files, and rtb for rendered images.
                returnData["saveType"] = typeName;
                
                bool success = false;
                if (typeName.Equals("Collage Design (.zalvolio)"))
                {
                    try
                    {
                        
                        byte[] bytes = getCurrentCollageFileData();
                        File.WriteAllBytes(filename, bytes);
                        
                        success = true;
                    }
                    catch (Exception e)
                    {
                        success = false;
                    }
                    returnData["saveSuccess"] = success;
                }
                else
                {
                    try
                    {
                        RenderTargetBitmap rtb = getRenderedBitmap(collage.width, collage.height);
                        // A frozen bitmap can be used from any thread, which lets the completion
                        // callback on the UI thread encode it.
                        rtb.Freeze();
                        returnData["rtb"] = rtb;
                    }
                    catch (Exception e)
                    {
                        // On failure no "rtb" entry is stored, so the lookup in the completion
                        // callback throws and its catch reports the save as failed.
                        success = false;
                    }
                }
                // Stored for completeness; the callback reads the captured filename instead.
                returnData["filename"] = filename;               
                args.Result = returnData;
            };

            worker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs args)
            {
                UtilityFunctions.askGCToRun();
                Dictionary<String, Object> returnData = (Dictionary<String, Object>)args.Result;
                String typeName = (String)returnData["saveType"];

                bool success = false;
                if (typeName.Equals("Collage Design (.zalvolio)"))
                {
                    success = (bool)returnData["saveSuccess"];
                }
                else
                {
                    FileStream writer = null;
                    try
                    {
                        RenderTargetBitmap rtb = (RenderTargetBitmap)returnData["rtb"];
                        
                        // Encoded at full JPEG quality and with metadata, unlike the print path.
                        BitmapEncoder encoder = getImageEncoder(rtb, 1.0, typeName, true);
                        writer = new FileStream(filename, FileMode.Create);
                        encoder.Save(writer);
                        success = true;
                    }
                    catch (Exception e)
                    {
                        success = false;
                    }finally{
                        if(writer != null){
                            writer.Close();
                        }
                    }
                }

                if (success)
                {
                    // After an image export the document path is the image file, so the next Save
                    // exports in that format again.
                    collageFilePath = filename;
                    collage.dirty = false;
                    if (!typeName.Equals("Collage Design (.zalvolio)"))
                    {
                        //also save a .zalvolio file with the same path
                        String truboCollageDesignFilePath = Path.ChangeExtension(collageFilePath, ".zalvolio");
                        // Example: saving "trip.png" also writes "trip.zalvolio" in the same
                        // folder. A failure here is ignored and does not change the reported
                        // result.
                        try
                        {
                            byte[] bytes = getCurrentCollageFileData();
                            File.WriteAllBytes(truboCollageDesignFilePath, bytes);
                        }catch (Exception e)
                        {
                        }
                    }
                }
                else
                {
                    // A failed save keeps the document dirty.
                    collage.dirty = true;
                }

                if (success)
                {
                    StopProgressIndicator("Saved");
                }
                else
                {
                    StopProgressIndicator(null);
                    MessageBox.Show("An error occured while saving this collage, please save to a different file location.", "Save to different location", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }

                setupWindowTitle();
                UtilityFunctions.askGCToRun();
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Save As dialog filled in either with "Untitled" in the program's collage folder or with
        /// the current path minus its extension and the filter for its format. The chosen name goes
        /// to saveWork, where the final extension decides the format.
        /// </summary>
        private void SaveAsCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            UtilityFunctions.askGCToRun();
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            if (collageFilePath == null)
            {
                saveFileDialog.FileName = Path.Combine(UtilityFunctions.createCollageCreatorDirectory(), "Untitled");
            }
            else
            {
                // Example: "D:\p\trip.png" becomes "D:\p\trip" with filter index 2.
                saveFileDialog.FileName = collageFilePath.Substring(0, collageFilePath.Length - Path.GetExtension(collageFilePath).Length);
                String ext = Path.GetExtension(collageFilePath).ToLower();
                int filterIndex = 1;
                if (".jpg".Equals(ext) || ".jpeg".Equals(ext))
                {
                    filterIndex = 1;
                }
                else if (".png".Equals(ext))
                {
                    filterIndex = 2;
                }
                else if (".tiff".Equals(ext) || ".tif".Equals(ext))
                {
                    filterIndex = 3;
                }
                else if (".zalvolio".Equals(ext))
                {
                    filterIndex = 4;
                }
                else
                {
                    filterIndex = 1;
                }
                // FilterIndex counts from 1 in the order of the Filter string below: JPEG, PNG,
                // TIFF, design file.
                saveFileDialog.FilterIndex = filterIndex;
            }
            saveFileDialog.Filter = "JPEG (.jpg, .jpeg)|*.jpg;*.jpeg;|PNG (.png)|*.png;|TIFF (.tiff, .tif)|*.tiff;*.tif;|Collage Design (.zalvolio)|*.zalvolio";
            saveFileDialog.Title = "Save Collage";
            saveFileDialog.CheckPathExists = true;
            saveFileDialog.DereferenceLinks = true;
            saveFileDialog.ValidateNames = true;
            // AddExtension appends the selected filter's extension when the typed name has none.
            saveFileDialog.AddExtension = true;
            if (saveFileDialog.ShowDialog() == true)
            {
                saveWork(saveFileDialog.FileName);
            }
            UtilityFunctions.askGCToRun();
        }

        /// <summary>
        /// After confirmation, renders the collage at full size to a temp file on a worker and
        /// opens that file through the shell, where the user prints it.
        /// </summary>
        private void PrintCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            UtilityFunctions.askGCToRun();
            MessageBoxResult result = MessageBox.Show("ZalvoLio would like to open this collage as a photo in the default photo viewer application on your system. You should then print the photo using this application.", "Print Collage", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
            if (result != MessageBoxResult.OK) { return; }

            StartProgressIndicator("Processing...");
           
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate(object s, DoWorkEventArgs args)
            {
                string r = saveImageAtTempLocation(collage.width, collage.height);
                UtilityFunctions.askGCToRun();

                args.Result = r;
            };

            worker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs args)
            {
                UtilityFunctions.askGCToRun();
                String tempFileToPrint = (String)args.Result;

                if(tempFileToPrint != null){
                    // Nothing opens when rendering failed and the path is null, but the progress
                    // bar still stops.
                    Process.Start(tempFileToPrint);
                }
                StopProgressIndicator(null);
                UtilityFunctions.askGCToRun();
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Close raises Window_Closing, which may cancel it.
        /// </summary>
        private void CloseCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            UtilityFunctions.askGCToRun();
            Close();
        }

        /// <summary>
        /// Opens the help file that is expected next to the executable.
        /// </summary>
        private void HelpCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Process.Start(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ZalvoLioHelp.chm"));
        }

        /// <summary>
        /// While a background job runs, closing is refused with no message. With unsaved changes:
        /// Yes starts a save and still cancels this close, since the save may still be running; No
        /// closes without saving; Cancel keeps the window open.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (working)
            {
                e.Cancel = true;
            }
            else
            {
                if (collage.dirty)
                {
                    MessageBoxResult result = showSaveChangesMessageBox();
                    if (result == MessageBoxResult.Yes)
                    {
                        // After a Yes the user has to close again once the save is done, because
                        // this close is always cancelled.
                        SaveCmdExecuted(null, null);
                        e.Cancel = true;
                    }
                    else if (result == MessageBoxResult.Cancel)
                    {
                        e.Cancel = true;
                    }
                }
                else
                {
                    //no changes, just close
                }
            }
        }

        /// <summary>
        /// Makes the same decisions as Window_Closing when the user session is ending.
        /// </summary>
        public void appSessionEnding(SessionEndingCancelEventArgs e)
        {
            if (working)
            {
                e.Cancel = true;
            }
            else
            {
                if (collage.dirty)
                {
                    MessageBoxResult result = showSaveChangesMessageBox();
                    if (result == MessageBoxResult.Yes)
                    {
                        SaveCmdExecuted(null, null);
                        e.Cancel = true;
                    }
                    else if (result == MessageBoxResult.Cancel)
                    {
                        e.Cancel = true;
                    }
                }
                else
                {
                    //no changes, just close
                }
            }
        }

        /// <summary>
        /// Opens the quick-start page in the default browser through the shell.
        /// </summary>
        private void QuickStartVideo_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.photoapp.example/WindowsVideoQuickStart.html?utm_source=winapp&utm_medium=tc5winapp&utm_campaign=tc5winapp_quickstart");
        }

        /// <summary>
        /// Modal registration window owned by this one.
        /// </summary>
        private void RegisterZalvoLio_Click(object sender, RoutedEventArgs e)
        {
            RegisterWindow rw = new RegisterWindow();
            rw.Owner = this;
            rw.ShowDialog();
        }

        /// <summary>
        /// Opens the purchase page in the default browser through the shell.
        /// </summary>
        private void PurchaseZalvoLio_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://sites.fastspring.com/STORE_ID/product/PRODUCT_ID?source=tcwindowsapp&utm_source=winapp&utm_medium=tc5winapp&utm_campaign=tc5winapp_purchasenow");
        }

        private void AboutZalvoLio_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow aw = new AboutWindow();
            aw.Owner = this;
            aw.ShowDialog();
        }

        /// <summary>
        /// Without a valid license, this shows the buy button and the registration dialog. The
        /// newsletter prompt appears until the user has subscribed or has chosen not to see it for
        /// this version, and each showing is counted under a per-version key. Last, an automatic
        /// update check runs, which still needs a clean collage and more than a day since the last
        /// check.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
             if (!ValidateLicense.hasExistingValidLicense())
            {
                buyNowButton.Visibility = Visibility.Visible;

                RegisterWindow rw = new RegisterWindow();
                rw.Owner = this;
                rw.ShowDialog();
            }
            else
            {
                buyNowButton.Visibility = Visibility.Hidden;
            }

            if (!UserDefaults.getBool("hasSubscribedToNl") && !UserDefaults.getBool(UtilityFunctions.currentVersionDontShowNlKey()))
            {
                int numSubscribePopup = UserDefaults.getInt(UtilityFunctions.currentVersionSubscribeToNlCountKey());
                // The counter is raised before the prompt is shown, so the stored count includes
                // the current showing.
                numSubscribePopup += 1;
                UserDefaults.setInt(UtilityFunctions.currentVersionSubscribeToNlCountKey(), numSubscribePopup);

                SubscribeToNlWindow subscribeWindow = new SubscribeToNlWindow();
                subscribeWindow.Owner = this;
                subscribeWindow.ShowDialog();
            }

            // Runs after both modal dialogs have closed, because ShowDialog blocks until then.
            update(false);
        }

        /// <summary>
        /// Public confirmation and error messages for the newsletter sign-up result.
        /// </summary>
        public void subscribeToNlOK()
        {
            String caption = "Thanks for Joining!";
            String sMesaage = "We are sending you a confirmation email. Please be sure your mail filters will not block any replies from us.";
            MessageBoxButton button = MessageBoxButton.OK;
            MessageBoxImage icon = MessageBoxImage.Asterisk;
            MessageBox.Show(sMesaage, caption, button, icon);
        }

        public void subscribeToNlProblem()
        {
            String caption = "Subscribe Error";
            String sMesaage = "We are currently facing a problem in subscribing you to the email list. Please try again later.";
            MessageBoxButton button = MessageBoxButton.OK;
            MessageBoxImage icon = MessageBoxImage.Asterisk;
            MessageBox.Show(sMesaage, caption, button, icon);
        }

        /// <summary>
        /// Asks whether to open the published link and opens it through the shell only on Yes.
        /// </summary>
        private void showFacebookPhotoUploaded(String link)
        {
            MessageBoxResult result = MessageBox.Show("The collage has been successfully published to Facebook. Will you like to view the published collage?", "Published Successfully to Facebook", MessageBoxButton.YesNo);
            if (result != MessageBoxResult.Yes) { return; }

            Process.Start(link);
        }

    }
}
