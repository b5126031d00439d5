/*
 * Runs the main editor window. The constructor builds the drawing context, connects the XAML
 * controls, fills the layout, size and picture controls, and opens a project file if one was
 * passed in through the application properties. An update check chains asynchronous callbacks.
 * StartUpdateCheck fetches an appcast, DownloadAppcastDataCompleted stores the installer URL and
 * expected hash, DownloadUpdate fetches the installer into a fixed path, and
 * DownloadSetupFileCompleted verifies it before InstallUpdate can launch it. Export goes from
 * EncodeCollage to RenderPage, which renders the canvas into a bitmap, and then to CreateEncoder,
 * which wraps that bitmap in a format-specific encoder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Xml;
namespace Collage
{
	public partial class MainWindow : Window, IComponentConnector
	{
		/// <summary>
		/// Full path of the open project; null means the title shows "Untitled".
		/// </summary>
		private string cachedPath;
		private CollageCanvas document;
		private ArrayList layoutEntries;
		/// <summary>
		/// Set by ShowProgress and cleared by HideProgress; HideProgress's delayed callback reads
		/// it so it does not hide a status label that a newer ShowProgress call has shown.
		/// </summary>
		private bool isProgressVisible;
		private string pendingFileName;
		private PicturesNotFoundWindow picturesNotFoundWindow;
		private bool hasPendingChanges;
		/// <summary>
		/// Set from StartUpdateCheck's argument; only when true do the "up to date", "newer
		/// version" and error message boxes appear, so automatic checks stay silent.
		/// </summary>
		private bool userRequestedCheck;
		/// <summary>
		/// Created by DownloadUpdate and updated by the progress and completion callbacks of the
		/// installer download.
		/// </summary>
		private DownloadingUpdateWindow downloadDialog;
		/// <summary>
		/// The appcast's shasum attribute, compared by exact string equality with the lowercase hex
		/// SHA-1 of the downloaded installer.
		/// </summary>
		private string expectedShaSum;
		private string setupDownloadUrl;
		/// <summary>
		/// Named elements from the XAML markup, assigned when InitializeComponent connects the
		/// component; they are null until the constructor has called it.
		/// </summary>
		internal Grid mainGrid;
		internal Menu mainMenu;
		internal MenuItem fileMenuItem;
		internal MenuItem checkUpdatesMenuItem;
		internal TabControl EditorTabs;
		internal TabItem drawTab;
		internal Button newCollageButton;
		internal Button openCollageButton;
		internal ListBox imageList;
		internal Label imageListLabel;
		internal Label imageCountLabel;
		internal TabItem layoutTab;
		internal Label layoutLabel;
		internal ComboBox layoutComboBox;
		internal ComboBox pageSizeComboBox;
		internal RadioButton portraitRadio;
		internal RadioButton landscapeRadio;
		internal StackPanel spacingPanel;
		internal ComboBox gridShapeComboBox;
		internal StackPanel marginPanel;
		internal CheckBox duplicatesCheckBox;
		internal StackPanel borderPanel;
		internal Label borderLabel;
		internal Button borderAddButton;
		internal Button borderRemoveButton;
		internal StackPanel colorPanel;
		internal Label colorLabel;
		internal Button colorPickButton;
		internal Button colorResetButton;
		internal StackPanel alignPanel;
		internal RadioButton fitPicturesRadio;
		internal RadioButton fillCellsRadio;
		internal StackPanel opacityPanel;
		internal Slider opacitySlider;
		internal StackPanel rotationPanel;
		internal Slider rotationSlider;
		internal StackPanel shadowPanel;
		internal CheckBox shadowCheck;
		internal StackPanel filterPanel;
		internal Button filterApplyButton;
		internal Button filterClearButton;
		internal StackPanel fillPanel;
		internal RadioButton solidFillRadio;
		internal RadioButton gradientFillRadio;
		internal ComboBox fillTypeComboBox;
		internal ComboBoxItem fillItemNone;
		internal ComboBoxItem fillItemSolid;
		internal ComboBoxItem fillItemGradient;
		internal StackPanel cropPanel;
		internal Button cropApplyButton;
		internal Button cropResetButton;
		internal StackPanel cropZoomPanel;
		internal Slider cropZoomSlider;
		internal Button cropCenterButton;
		internal Rectangle cropPreviewRect;
		internal StackPanel strokePanel;
		internal StackPanel strokeWidthPanel;
		internal CheckBox instantCameraBorderCheckBox;
		internal StackPanel dashPanel;
		internal CheckBox stampBorderCheckBox;
		internal Slider dashLengthSlider;
		internal Button dashResetButton;
		internal Rectangle dashPreviewRect;
		internal CheckBox snapCheck;
		internal Button snapButton;
		internal Rectangle snapPreviewRect;
		internal Button zoomInButton;
		internal Button zoomOutButton;
		internal Image logoImage;
		internal CheckBox gridCheck;
		internal Button gridAddButton;
		internal Button gridRemoveButton;
		internal CheckBox gridSnapCheck;
		internal Slider gridSizeSlider;
		internal Slider gridOpacitySlider;
		internal Slider gridLineSlider;
		internal TabItem exportTab;
		internal Grid StateGrid;
		internal Grid LockedGrid;
		internal Button AddTextButton;
		internal Button MoveUpButton;
		internal Button MoveDownButton;
		internal ScrollViewer PropertiesScroller;
		internal StackPanel TextPropertiesPanel;
		internal TextBox TextContentBox;
		internal Label exportFileNameLabel;
		internal StackPanel FontPanel;
		internal Button FontButton;
		internal ComboBox TextSizeBox;
		internal RadioButton AlignLeftRadio;
		internal RadioButton AlignCenterRadio;
		internal RadioButton AlignRightRadio;
		internal RadioButton AlignJustifyRadio;
		internal Button exportStartButton;
		internal Rectangle TextColorSwatch;
		internal Slider OpacitySlider;
		internal StackPanel ShadowPanel;
		internal CheckBox ShadowCheckBox;
		internal Slider ShadowXSlider;
		internal Slider ShadowYSlider;
		internal Slider ShadowBlurSlider;
		internal StackPanel OpacityPanel;
		internal StackPanel exportAdvancedPanel;
		internal Slider BackgroundOpacitySlider;
		internal Button exportResetButton;
		internal Rectangle BackgroundColorSwatch;
		internal StackPanel BackgroundPanel;
		internal Label RotationLabel;
		internal Border exportBorder;
		internal Button BringForwardButton;
		internal Button SendBackwardButton;
		internal Button DuplicateButton;
		internal Button CopyButton;
		internal Button CutButton;
		internal Button PasteButton;
		internal Button DeleteButton;
		internal Button SelectAllButton;
		internal Button GroupButton;
		internal Button UngroupButton;
		internal ComboBox LayerComboBox;
		internal ComboBox ZoomComboBox;
		internal Button RotateLeftButton;
		internal Button RotateRightButton;
		internal Button FlipVerticalButton;
		internal Button FlipHorizontalButton;
		internal ComboBox ShapeComboBox;
		internal ComboBoxItem blendNormalItem;
		internal ComboBoxItem blendMultiplyItem;
		internal ComboBoxItem blendScreenItem;
		internal ComboBoxItem blendOverlayItem;
		internal Button StrokeButton;
		internal Button SetAsCenterButton;
		internal Button FillButton;
		internal Button DashButton;
		internal Button ArrowButton;
		internal Button SnapButton;
		internal Button GridButton;
		internal Button PrintButton;
		internal Button ExportButton;
		internal ComboBox FontComboBox;
		internal Border canvasBorder;
		internal CollageCanvas2 collageView;
		internal Border toolBorder;
		internal CheckBox SnapCheckBox;
		internal CheckBox LockedCheckBox;
		internal Button helpButton;
		internal StatusBar statusBar;
		internal ProgressBar progressBar;
		internal Label statusLabel;
		private bool isBusy;
		private bool suppressEvents = true;
		private List<CollageState> selectedLayers = new List<CollageState>();
		private List<CollageState> clipboardLayers = new List<CollageState>();
		private DateTime lastChangeTime = DateTime.Now;

		public MainWindow()
		{
			// The context gets its owner window before InitializeComponent, and the refresh calls
			// after it rely on the named controls already being connected.
			this.layoutEntries = new ArrayList();
			this.document = new MainWindowContext();
			this.document.OwnerWindow = this;
			GeometryHelper.Initialize();
			this.InitializeComponent();
			this.ReloadCollageTypes();
			this.RefreshPictureList();
			this.collageView.Owner = this;
			this.PopulateCollageCombo();
			this.PopulateSizeCombo();
			this.ApplyLayoutVisibility();
			this.RefreshProperties();
			this.RefreshControls();
			this.UpdateButtonStates();
			this.RefreshTitle();
			// A file path placed in the application properties under "FileToLoad" is read whole
			// and opened as project data; any read or parse failure is only logged, and the window
			// still opens empty.
			if (System.Windows.Application.Current.Properties["FileToLoad"] != null)
			{
				string filename = System.Windows.Application.Current.Properties["FileToLoad"].ToString();
				if (filename != null)
				{
					try
					{
						byte[] json = File.ReadAllBytes(filename);
						this.OpenProjectData(json, filename);
					}
					catch (Exception ex)
					{
						GeometryHelper.Log(ex.ToString());
					}
				}
			}
		}

		private void CheckForUpdates_Click(object sender, RoutedEventArgs e)
		{
			this.StartUpdateCheck(true);
		}

		/// <summary>
		/// The argument marks the check as user-initiated; automatic checks pass false and only go
		/// online when the last-check marker is old enough.
		/// </summary>
		public void StartUpdateCheck(bool connectToInternet)
		{
			this.userRequestedCheck = connectToInternet;
			// The online check runs only when the document is not a draft copy, which is the same
			// flag that adds "*" to the title.
			if (!this.document.IsDraftCopy)
			{
				bool doCheckForUpdate = false;
				// TimeSpan(0, 20, 0, 0) is 20 hours, so a marker 21 hours old triggers an
				// automatic check and one 19 hours old does not.
				if (FirstRunMarker.GetAge().CompareTo(new TimeSpan(0, 20, 0, 0)) > 0)
				{
					doCheckForUpdate = true;
				}
				if (this.userRequestedCheck || doCheckForUpdate)
				{
					try
					{
						// The download completes asynchronously in DownloadAppcastDataCompleted;
						// the return skips the draft-copy branch.
						WebClient client = new WebClient();
						client.DownloadDataCompleted += new DownloadDataCompletedEventHandler(this.DownloadAppcastDataCompleted);
						client.DownloadDataAsync(new Uri("https://www.photo-maker.example/windows-appcast-7.xml"));
						return;
					}
					catch (Exception ex)
					{
						GeometryHelper.Log("Exception in update");
						GeometryHelper.Log(ex.ToString());
						return;
					}
				}
			}
			else if (this.document.IsDraftCopy & this.userRequestedCheck)
			{
				string caption = "Save";
				string messageBoxText = "Please save your collage and try again.";
				MessageBoxButton button = MessageBoxButton.OK;
				MessageBoxImage icon = MessageBoxImage.Asterisk;
				System.Windows.MessageBox.Show(messageBoxText, caption, button, icon);
			}
		}

		/// <summary>
		/// Handles the appcast download. It reads the first rss/channel/item, takes the version,
		/// url and shasum attributes of its enclosure, and compares that version with the running
		/// assembly's version. A missing node or attribute throws, and the exception is only
		/// logged, with no message box even for a user-requested check.
		/// </summary>
		private void DownloadAppcastDataCompleted(object sender, DownloadDataCompletedEventArgs e)
		{
			try
			{
				if (!e.Cancelled && e.Error == null && e.Result != null)
				{
					string xmlOnline = Encoding.UTF8.GetString(e.Result);
					GeometryHelper.Log("=======Downloaded appcast============");
					GeometryHelper.Log(xmlOnline);
					GeometryHelper.Log("===================");
					XmlDocument xmlDocument = new XmlDocument();
					// With no resolver, the parser does not fetch external DTDs or entities
					// referenced by the downloaded XML.
					xmlDocument.XmlResolver = null;
					xmlDocument.LoadXml(xmlOnline);
					string xpath = "rss/channel/item";
					XmlNode node = xmlDocument.SelectSingleNode(xpath);
					XmlNode enclosureNode = node.SelectSingleNode("enclosure");
					string onlineVersion = enclosureNode.Attributes["sparkle:version"].Value;
					GeometryHelper.Log("Online Version:" + onlineVersion);
					this.setupDownloadUrl = enclosureNode.Attributes["url"].Value;
					this.expectedShaSum = enclosureNode.Attributes["shasum"].Value;
					XmlNode releaseNotesLinkNode = node.SelectSingleNode("releaseNotesLink");
					string releaseNotesLink = null;
					if (releaseNotesLinkNode != null && releaseNotesLinkNode.InnerText != null)
					{
						releaseNotesLink = releaseNotesLinkNode.InnerText.Trim();
					}
					Version vOnline = new Version(onlineVersion);
					Version aboutVersion = Assembly.GetExecutingAssembly().GetName().Version;
					// Resets the marker age only after a successful parse, so failed downloads
					// leave the next automatic check due immediately.
					FirstRunMarker.Touch();
					if (aboutVersion.CompareTo(vOnline) < 0)
					{
						GeometryHelper.Log("=================== Requires Update =============");
						// Shown modally; the URL and hash stored above stay in the fields for the
						// later installer download.
						UpdateWindow updateWindow = new UpdateWindow(onlineVersion, aboutVersion.ToString(), releaseNotesLink);
						updateWindow.Owner = this;
						updateWindow.ShowDialog();
					}
					else if (aboutVersion.CompareTo(vOnline) == 0)
					{
						GeometryHelper.Log("=================== Up to Date =============");
						if (this.userRequestedCheck)
						{
							string caption = "You're up-to-date!";
							string messageBoxText = "ZalvoLio " + aboutVersion.ToString() + " is currently the newest version available.";
							MessageBoxButton button = MessageBoxButton.OK;
							MessageBoxImage icon = MessageBoxImage.Asterisk;
							System.Windows.MessageBox.Show(messageBoxText, caption, button, icon);
						}
					}
					else if (this.userRequestedCheck)
					{
						string caption = "You're running a newer version!";
						string messageBoxText = "ZalvoLio " + aboutVersion.ToString() + " is newer than the version available online:" + onlineVersion;
						MessageBoxButton button = MessageBoxButton.OK;
						MessageBoxImage icon = MessageBoxImage.Asterisk;
						System.Windows.MessageBox.Show(messageBoxText, caption, button, icon);
					}
				}
				else if (this.userRequestedCheck)
				{
					string caption = "Update Error!";
					string messageBoxText = "An error occured in retrieving update information. Please try again later.";
					MessageBoxButton button = MessageBoxButton.OK;
					MessageBoxImage icon = MessageBoxImage.Asterisk;
					System.Windows.MessageBox.Show(messageBoxText, caption, button, icon);
				}
			}
			catch (Exception ex)
			{
				GeometryHelper.Log("Exception in DownloadAppcastDataCompleted");
				GeometryHelper.Log(ex.ToString());
			}
		}

		/// <summary>
		/// Starts the installer download into the fixed setup path and then blocks in the modal
		/// dialog. The progress and completion callbacks update that dialog while it is open.
		/// </summary>
		public void DownloadUpdate()
		{
			try
			{
				WebClient direct = new WebClient();
				direct.DownloadFileCompleted += new AsyncCompletedEventHandler(this.DownloadSetupFileCompleted);
				direct.DownloadProgressChanged += new DownloadProgressChangedEventHandler(this.DownloadSetupProgressCallback);
				string tempLocation = this.GetSetupFilePath();
				direct.DownloadFileAsync(new Uri(this.setupDownloadUrl), tempLocation);
				this.downloadDialog = new DownloadingUpdateWindow();
				this.downloadDialog.Owner = this;
				this.downloadDialog.ShowDialog();
			}
			catch (Exception ex)
			{
				GeometryHelper.Log("Exception in downloadUpdate");
				GeometryHelper.Log(ex.ToString());
			}
		}

		/// <summary>
		/// Scales the received byte count by 1024 up to GB at most. For example, 1,572,864 bytes
		/// divides twice to 1.5 and shows "1.5 MB", and 5 TB stays in GB as "5120 GB".
		/// </summary>
		private void DownloadSetupProgressCallback(object sender, DownloadProgressChangedEventArgs e)
		{
			string[] unitNames = new string[]
			{
				"B",
				"KB",
				"MB",
				"GB"
			};
			double bytes = (double)e.BytesReceived;
			int unit = 0;
			while (bytes >= 1024.0)
			{
				if (unit + 1 >= unitNames.Length)
				{
					break;
				}
				bytes /= 1024.0;
				unit++;
			}
			string downloadProgress = string.Format("{0:0.##} {1}", bytes, unitNames[unit]);
			this.downloadDialog.statusLabel.Content = "Downloading Update... " + downloadProgress + " downloaded.";
		}

		/// <summary>
		/// The same fixed file name under local application data is used for downloading, hashing
		/// and launching, so each download overwrites the previous installer.
		/// </summary>
		private string GetSetupFilePath()
		{
			string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			return System.IO.Path.Combine(folderPath, "ZalvoLioSetup.exe");
		}

		/// <summary>
		/// Enables the install button only when the download finished without cancellation or error
		/// and its hash matches the appcast value. Cancellation, an error, a hash mismatch or an
		/// exception all end in the error status text instead.
		/// </summary>
		private void DownloadSetupFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			bool hasError = false;
			try
			{
				if (!e.Cancelled && e.Error == null)
				{
					string filename = this.GetSetupFilePath();
					string sha1String = null;
					using (FileStream fs = File.OpenRead(filename))
					{
						SHA1Managed shaM = new SHA1Managed();
						byte[] hash = shaM.ComputeHash(fs);
						// BitConverter yields dash-separated uppercase pairs such as "AB-CD".
						// Removing the dashes and lowercasing gives "abcd", so the appcast shasum
						// must be lowercase hex to compare equal.
						sha1String = BitConverter.ToString(hash).Replace("-", string.Empty);
						sha1String = sha1String.ToLower();
						GeometryHelper.Log("shasum:" + sha1String);
					}
					if (this.expectedShaSum.Equals(sha1String))
					{
						this.downloadDialog.installButton.IsEnabled = true;
						this.downloadDialog.statusLabel.Content = "Downloading Update... Download Completed.";
					}
					else
					{
						hasError = true;
					}
				}
				else
				{
					hasError = true;
				}
			}
			catch (Exception ex)
			{
				hasError = true;
				GeometryHelper.Log("Exception in DownloadSetupFileCompleted");
				GeometryHelper.Log(ex.ToString());
			}
			if (hasError)
			{
				this.downloadDialog.statusLabel.Content = "Download Error... Try Again Later.";
			}
		}

		public void Placeholder()
		{
		}

		/// <summary>
		/// Launches whatever file is at the setup path, then shuts down the running application.
		/// </summary>
		public void InstallUpdate()
		{
			string filename = this.GetSetupFilePath();
			Process.Start(filename);
			System.Windows.Application.Current.Shutdown();
		}

		private string GetDisplayFileName()
		{
			if (this.cachedPath == null)
			{
				return "Untitled";
			}
			return System.IO.Path.GetFileName(this.cachedPath);
		}

		private void RefreshTitle()
		{
			// For example, a project saved as "trip.clg" that is a draft copy shows "trip.clg*"
			// after the prefix.
			Title = "ZalvoLio - " + this.GetDisplayFileName() + (this.document.IsDraftCopy ? "*" : "");
		}

		private void myDrawingView_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			GeometryHelper.Log("myDrawingView_SizeChanged" + GeometryHelper.GetDiagnostics());
		}

		/// <summary>
		/// Disabling mainGrid blocks input to the whole editor until HideProgress re-enables it; a
		/// null message hides the status label rather than clearing it.
		/// </summary>
		public void ShowProgress(string message)
		{
			this.isProgressVisible = true;
			this.progressBar.Visibility = Visibility.Visible;
			if (message != null)
			{
				this.statusLabel.Content = message;
				this.statusLabel.Visibility = Visibility.Visible;
			}
			else
			{
				this.statusLabel.Visibility = Visibility.Collapsed;
			}
			this.mainGrid.IsEnabled = false;
		}

		/// <summary>
		/// Re-enables the editor and shows the final message, then waits on a worker thread before
		/// collapsing the label. That keeps the message visible for the pause's duration.
		/// </summary>
		public void HideProgress(string message)
		{
			this.isProgressVisible = false;
			this.mainGrid.IsEnabled = true;
			this.progressBar.Visibility = Visibility.Collapsed;
			if (message != null)
			{
				this.statusLabel.Content = message;
				this.statusLabel.Visibility = Visibility.Visible;
			}
			else
			{
				this.statusLabel.Visibility = Visibility.Collapsed;
			}
			BackgroundWorker backgroundWorker = new BackgroundWorker();
			backgroundWorker.DoWork += ThreadPause.Instance.Pause;
			// The completed handler checks isProgressVisible so that a ShowProgress call made
			// during the pause keeps its own message on screen.
			backgroundWorker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
			{
				if (!this.isProgressVisible)
				{
					this.statusLabel.Visibility = Visibility.Collapsed;
				}
			};
			backgroundWorker.RunWorkerAsync();
		}

		/// <summary>
		/// Persists the print size and then reloads the collage types so the lists reflect the
		/// saved size.
		/// </summary>
		public void ApplyLayerSetting(PrintSize printSize, bool flag)
		{
			PrintSize.SaveCustomSize(printSize, flag);
			this.ReloadCollageTypes();
		}

		/// <summary>
		/// Renders one horizontal band of the page starting at top. The last band is clamped: with
		/// height 1000, tileHeight 300 and top 900, the band is 100 rows. The negative translation
		/// moves that band to the bitmap's origin.
		/// </summary>
		private RenderTargetBitmap RenderTile(int width, int height, int top, int tileHeight, BackgroundWorker worker, double progressFrom, double progressTo)
		{
			int bandheight = tileHeight;
			if (top + tileHeight > height)
			{
				bandheight = height - top;
			}
			DrawingVisual visual = new DrawingVisual();
			visual.Transform = new TranslateTransform(0.0, (double)(-(double)top));
			this.document.RenderCanvas(visual, width, height, top, bandheight, true, worker, progressFrom, progressTo);
			RenderTargetBitmap bmpCopy = new RenderTargetBitmap(width, bandheight, 96.0, 96.0, PixelFormats.Pbgra32);
			bmpCopy.Render(visual);
			return bmpCopy;
		}

		/// <summary>
		/// Chooses how to map the document's Resolution onto a bitmap of width by height pixels. At
		/// 96 dpi, pixels and device-independent units coincide, so the page is rendered directly.
		/// </summary>
		private RenderTargetBitmap RenderPage(int width, int height, BackgroundWorker worker)
		{
			RenderTargetBitmap renderTargetBitmap;
			DrawingVisual drawingVisual;
			if (this.document.Resolution >= 96)
			{
				DrawingVisual visual = new DrawingVisual();
				this.document.RenderCanvas(visual, (double)width, (double)height, 0.0, (double)height, true, worker, 5.0, 90.0);
				RenderTargetBitmap rtbMEM = new RenderTargetBitmap(width, height, 96.0, 96.0, PixelFormats.Pbgra32);
				rtbMEM.Render(visual);
				if (this.document.Resolution == 96)
				{
					renderTargetBitmap = rtbMEM;
				}
				else
				{
					// Redraws the 96-dpi render into a bitmap tagged with the real resolution,
					// scaled by 96/Resolution so pixels stay one-to-one. At 300 dpi and width
					// 3000, the image becomes 960 units wide, which is again 3000 pixels at 300
					// dpi.
					RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, (double)this.document.Resolution, (double)this.document.Resolution, PixelFormats.Pbgra32);
					DrawingVisual bitmapDrawingVisual = new DrawingVisual();
					using (DrawingContext drawingContext = bitmapDrawingVisual.RenderOpen())
					{
						drawingContext.PushTransform(new ScaleTransform(96.0 / (double)this.document.Resolution, 96.0 / (double)this.document.Resolution));
						drawingContext.DrawImage(rtbMEM, new Rect(0.0, 0.0, (double)width, (double)height));
					}
					bitmap.Render(bitmapDrawingVisual);
					renderTargetBitmap = bitmap;
				}
			}
			else
			{
				drawingVisual = new DrawingVisual();
				// Below 96 dpi, the canvas is rendered at the larger unit size. At 72 dpi and
				// width 720, that is 960 units, which fills exactly 720 pixels of a 72-dpi bitmap.
				// Progress is reported from 5 to 90 as in the other branch.
				this.document.RenderCanvas(drawingVisual, (double)width * (96.0 / (double)this.document.Resolution), (double)height * (96.0 / (double)this.document.Resolution), 0.0, (double)height * (96.0 / (double)this.document.Resolution), true, worker, 5.0, 90.0);
				RenderTargetBitmap bitmap2 = new RenderTargetBitmap(width, height, (double)this.document.Resolution, (double)this.document.Resolution, PixelFormats.Pbgra32);
				bitmap2.Render(drawingVisual);
				renderTargetBitmap = bitmap2;
			}
			return renderTargetBitmap;
		}

		/// <summary>
		/// Frees memory before rendering the full page without a worker, so no progress is
		/// reported, then hands the bitmap to CreateEncoder.
		/// </summary>
		public BitmapEncoder EncodeCollage(string format, double quality, int width, int height, bool includeMetadata)
		{
			GeometryHelper.ReleaseMemory();
			RenderTargetBitmap bmpCopy = this.RenderPage(width, height, null);
			return this.CreateEncoder(bmpCopy, quality, format, includeMetadata);
		}

		/// <summary>
		/// The format must equal one of the three display strings exactly, including case and the
		/// extension text. Any other string leaves result null, so the Frames call further down
		/// throws.
		/// </summary>
		public BitmapEncoder CreateEncoder(RenderTargetBitmap bitmap, double quality, string format, bool includeMetadata)
		{
			BitmapEncoder result = null;
			BitmapMetadata bitmapMetadata = null;
			if (format.Equals("JPEG (.jpg)"))
			{
				result = new JpegBitmapEncoder();
				// Quality is a 0 to 1 fraction. For example, 0.85 becomes level 85, and 0.004
				// truncates to 0 and is raised to the minimum of 1. Values above 1 give levels
				// over 100, which the JPEG encoder rejects.
				int qualityLevel = (int)(100.0 * quality);
				if (qualityLevel < 1)
				{
					qualityLevel = 1;
				}
				((JpegBitmapEncoder)result).QualityLevel = qualityLevel;
				bitmapMetadata = new BitmapMetadata("jpg");
				bitmapMetadata.ApplicationName = "ZalvoLio from www.photo-maker.example";
				bitmapMetadata.Title = "Made using ZalvoLio from www.photo-maker.example ";
				bitmapMetadata.Subject = "Made using ZalvoLio from www.photo-maker.example ";
				bitmapMetadata.Comment = "Made using ZalvoLio from www.photo-maker.example ";
				List<string> list = new List<string>();
				list.Add("ZalvoLio");
				bitmapMetadata.Keywords = new ReadOnlyCollection<string>(list);
			}
			else if (format.Equals("PNG (.png)"))
			{
				result = new PngBitmapEncoder();
				// PNG gets an empty metadata block with no application, title or keyword fields.
				bitmapMetadata = new BitmapMetadata("png");
			}
			else if (format.Equals("TIFF (.tiff)"))
			{
				result = new TiffBitmapEncoder();
				((TiffBitmapEncoder)result).Compression = TiffCompressOption.Default;
				bitmapMetadata = new BitmapMetadata("tiff");
				bitmapMetadata.ApplicationName = "ZalvoLio from www.photo-maker.example";
				bitmapMetadata.Title = "Made using ZalvoLio from www.photo-maker.example ";
				bitmapMetadata.Subject = "Made using ZalvoLio from www.photo-maker.example ";
				bitmapMetadata.Comment = "Made using ZalvoLio from www.photo-maker.example ";
				List<string> list2 = new List<string>();
				list2.Add("ZalvoLio");
				bitmapMetadata.Keywords = new ReadOnlyCollection<string>(list2);
			}
			// Every frame carries a colour context for the Pbgra32 format that RenderPage uses for
			// its bitmaps.
			ColorContext colorContext = new ColorContext(PixelFormats.Pbgra32);
			IList<ColorContext> list3 = new List<ColorContext>();
			list3.Add(colorContext);
			// Dropping the metadata here means the format-specific fields set above are discarded
			// when the caller asks for no metadata.
			if (!includeMetadata)
			{
				bitmapMetadata = null;
			}
			BitmapFrame bitmapFrame = BitmapFrame.Create(bitmap, null, bitmapMetadata, new ReadOnlyCollection<ColorContext>(list3));
			result.Frames.Add(bitmapFrame);
			// Memory is released again after the frame is built; the caller still has to save
			// through the returned encoder.
			GeometryHelper.ReleaseMemory();
			return result;
		}
	}
}
