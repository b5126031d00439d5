/*
 * Main window that builds a TreemapLayout, sets up a zoomable preview and can start an update
 * check. The constructor creates the layout and points it back at this window, then reads starting
 * zoom values and fills controls. When a stored path is found, it gets bytes for that path and
 * hands them to LoadEncryptedFile. Zoom state lives in the scale and origin fields: ResetZoom
 * restores them and the slider handler overwrites scale, and both paths end by passing the preview
 * hosts to Holder70.Invoke. CheckForUpdates stores its flag in checkRequested and, when the layout
 * is not dirty, starts an asynchronous download whose result arrives in
 * DownloadAppcastDataCompleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Windows;

namespace App.Layout
{
    public partial class MainWindow2 : Window
    {
        private string statusText; 

        /// <summary>
        /// Created in the constructor as a TreemapLayout whose ActiveTool points back at this
        /// window; its IsDirty flag decides which branch CheckForUpdates takes.
        /// </summary>
        private CanvasTool layout;
        /// <summary>
        /// Untyped ArrayList created empty in the constructor, so any element type can be added and
        /// readers must cast what they take out.
        /// </summary>
        private System.Collections.ArrayList collageSizes;
        /// <summary>
        /// Current zoom factor: seeded from the constant table in the constructor, restored by
        /// ResetZoom and replaced by the slider value in zoomerZoomView.
        /// </summary>
        private double scale;
        /// <summary>
        /// Zoom origin, set alongside scale in both the constructor and ResetZoom.
        /// </summary>
        private System.Windows.Point origin; 
        private System.Windows.Rect renderBounds; 
        BinaryChoiceKind dragContext; 
        private System.Windows.Point dragStartPoint;
        private System.Windows.Point currentPoint;
        private System.Windows.Point dragOrigin;
        private System.Windows.Rect contentBounds;
        /// <summary>
        /// Field initializers run before the constructor body, so this flag is already set when the
        /// constructor starts; any nonzero table value makes it true.
        /// </summary>
        private bool isLoading = ConstantTable.GetInt(6700) != 0;
        private bool contentLoaded;
        /// <summary>
        /// Both lists start empty rather than null, so callers can add to them or enumerate them
        /// without a null check.
        /// </summary>
        private System.Collections.Generic.List<ImageSet> pendingItems = new System.Collections.Generic.List<ImageSet>();
        private System.Collections.Generic.List<ImageSet> completedItems = new System.Collections.Generic.List<ImageSet>();
        private string currentPath = null; 
        private StartupDialog startupDialog; 
        private bool isDirty = false; 
        /// <summary>
        /// Written by every CheckForUpdates call and kept on the instance after the call returns,
        /// so a later call overwrites the earlier request.
        /// </summary>
        private bool checkRequested = false; 
        private DownloadWindow downloadWindow; 
        /// <summary>
        /// Captured as local time when the window object is constructed, not when it is shown.
        /// </summary>
        private DateTime lastSnapshotTime = DateTime.Now; 

        private string downloadPath = null; 
        private string installerPath = null; 

        private bool isClosing;

/// <summary>
/// Static, so these flags are shared by every MainWindow2 instance in the process and keep their
/// values across windows.
/// </summary>
private static bool hasLoaded;
        private static bool hasCheckedUpdates;
        private static bool isInitialized;



/// <summary>
/// Control fields referenced from code; ZoomController, ZoomHost, ZoomSlider and ZoomGrid are read
/// by the zoom methods below and must be non-null by the time those run.
/// </summary>
internal System.Windows.Controls.Grid MainGrid;

internal System.Windows.Controls.Menu MainMenu;

internal System.Windows.Controls.MenuItem FileMenuItem;

internal System.Windows.Controls.MenuItem HelpMenuItem;

internal System.Windows.Controls.TabControl MainTabs;

internal System.Windows.Controls.TabItem FirstTab;

internal System.Windows.Controls.Button FirstButton;

internal System.Windows.Controls.Button SecondButton2;

internal System.Windows.Controls.ListBox ItemListBox;

internal System.Windows.Controls.Label FirstLabel;

internal System.Windows.Controls.Label SecondLabel;

internal System.Windows.Controls.TabItem SecondTab;

internal System.Windows.Controls.Label ThirdLabel;

internal System.Windows.Controls.ComboBox FirstComboBox;

internal System.Windows.Controls.ComboBox SecondComboBox;

internal System.Windows.Controls.RadioButton FirstRadio;

internal System.Windows.Controls.RadioButton SecondRadio;

internal System.Windows.Controls.StackPanel FirstPanel;

internal System.Windows.Controls.ComboBox ThirdComboBox;

internal System.Windows.Controls.StackPanel SecondPanel;

internal System.Windows.Controls.CheckBox FirstCheckBox;

internal System.Windows.Controls.StackPanel ThirdPanel;

internal System.Windows.Controls.Label FourthLabel;

internal System.Windows.Controls.Button ThirdButton2;

internal System.Windows.Controls.Button FourthButton;

internal System.Windows.Controls.StackPanel FourthPanel;

internal System.Windows.Controls.Label columnCountLabel;

internal System.Windows.Controls.Button FifthButton;

internal System.Windows.Controls.Button SixthButton;

internal System.Windows.Controls.StackPanel FifthPanel;

internal System.Windows.Controls.RadioButton ThirdRadio;

internal System.Windows.Controls.RadioButton FourthRadio;

internal System.Windows.Controls.StackPanel SixthPanel;

internal System.Windows.Controls.Slider FirstSlider;

internal System.Windows.Controls.StackPanel SeventhPanel;

internal System.Windows.Controls.Slider SecondSlider;

internal System.Windows.Controls.StackPanel EighthPanel;

internal System.Windows.Controls.CheckBox SecondCheckBox;

internal System.Windows.Controls.StackPanel NinthPanel;

internal System.Windows.Controls.Button SeventhButton2;

internal System.Windows.Controls.Button EighthButton2;

internal System.Windows.Controls.StackPanel TenthPanel;

internal System.Windows.Controls.RadioButton FifthRadio;

internal System.Windows.Controls.RadioButton SixthRadio;

internal System.Windows.Controls.ComboBox FourthComboBox2;

internal System.Windows.Controls.ComboBoxItem FirstComboItem;

internal System.Windows.Controls.ComboBoxItem SecondComboItem;

internal System.Windows.Controls.ComboBoxItem ThirdComboItem;

internal System.Windows.Controls.StackPanel EleventhPanel;

internal System.Windows.Controls.Button TenthButton2;

internal System.Windows.Controls.Button EleventhButton2;

internal System.Windows.Controls.StackPanel TwelfthPanel;

internal System.Windows.Controls.Slider ThirdSlider;

internal System.Windows.Controls.Button TwelfthButton;

internal System.Windows.Shapes.Rectangle FirstRectangle;

internal System.Windows.Controls.StackPanel ThirteenthPanel;

internal System.Windows.Controls.StackPanel FourteenthPanel;

internal System.Windows.Controls.CheckBox ThirdCheckBox;

internal System.Windows.Controls.StackPanel FifteenthPanel;

internal System.Windows.Controls.CheckBox FourthCheckBox;

internal System.Windows.Controls.Slider FourthSlider;

internal System.Windows.Controls.Button ThirteenthButton2;

internal System.Windows.Shapes.Rectangle SecondRectangle;

internal System.Windows.Controls.CheckBox FifthCheckBox;

internal System.Windows.Controls.Button FourteenthButton2;

internal System.Windows.Shapes.Rectangle ThirdRectangle;

internal System.Windows.Controls.Button FifteenthButton;

internal System.Windows.Controls.Button SixteenthButton;

internal System.Windows.Controls.Image PreviewImage;

internal System.Windows.Controls.CheckBox SixthCheckBox;

internal System.Windows.Controls.Button SeventeenthButton;

internal System.Windows.Controls.Button EighteenthButton2;

internal System.Windows.Controls.CheckBox SeventhCheckBox;

internal System.Windows.Controls.Slider FifthSlider;

internal System.Windows.Controls.Slider SixthSlider;

internal System.Windows.Controls.Slider SeventhSlider;

internal System.Windows.Controls.TabItem ThirdTab;

internal System.Windows.Controls.Grid FirstGrid;

internal System.Windows.Controls.Grid SecondGrid;

internal System.Windows.Controls.Button NineteenthButton;

internal System.Windows.Controls.Button CancelButton;

internal System.Windows.Controls.Button ResetButton;

internal System.Windows.Controls.ScrollViewer LogScrollViewer;

internal System.Windows.Controls.StackPanel FormatPanel;

internal System.Windows.Controls.TextBox LogTextBox;

internal System.Windows.Controls.Label LogLabel;

internal System.Windows.Controls.StackPanel FifteenthPanel2;

internal System.Windows.Controls.Button PreviewButton;

internal System.Windows.Controls.ComboBox FifthComboBox;

internal System.Windows.Controls.RadioButton ModeRadioFirst;

internal System.Windows.Controls.RadioButton EighthRadio;

internal System.Windows.Controls.RadioButton ModeRadioThird;

internal System.Windows.Controls.RadioButton ModeRadioFourth;

internal System.Windows.Controls.Button TwentyThirdButton;

internal System.Windows.Shapes.Rectangle ColorSwatch;

internal System.Windows.Controls.Slider OpacitySlider;

internal System.Windows.Controls.StackPanel ScalePanel;

internal System.Windows.Controls.CheckBox SeventhCheckBoxB;

internal System.Windows.Controls.Slider EighthSlider;

internal System.Windows.Controls.Slider GreenSlider;

internal System.Windows.Controls.Slider BlueSlider;

internal System.Windows.Controls.StackPanel ColorPanel;

internal System.Windows.Controls.StackPanel EighteenthPanel;

internal System.Windows.Controls.Slider EleventhSlider;

internal System.Windows.Controls.Button TwentyFourthButton;

internal System.Windows.Shapes.Rectangle FifthRectangle;

internal System.Windows.Controls.StackPanel MarginPanel;

internal System.Windows.Controls.Label SixthLabel;

internal System.Windows.Controls.Border ZoomBorder;

internal System.Windows.Controls.Button FirstButton2;

internal System.Windows.Controls.Button SecondButton;

internal System.Windows.Controls.Button ThirdButton;

internal System.Windows.Controls.Button FourthButton2;

internal System.Windows.Controls.Button FifthButton2;

internal System.Windows.Controls.Button SixthButton2;

internal System.Windows.Controls.Button SeventhButton;

internal System.Windows.Controls.Button EighthButton;

internal System.Windows.Controls.Button NinthButton;

internal System.Windows.Controls.Button TenthButton;

internal System.Windows.Controls.Button EleventhButton;

internal System.Windows.Controls.ComboBox FirstComboBox2;

internal System.Windows.Controls.ComboBox SecondComboBox2;

internal System.Windows.Controls.ComboBox EighthComboBox;

internal System.Windows.Controls.Button ThirtySixthButton;

internal System.Windows.Controls.Button ThirteenthButton;

internal System.Windows.Controls.Button FourteenthButton;

internal System.Windows.Controls.Button FifteenthButton2;

internal System.Windows.Controls.Button FortiethButton;

internal System.Windows.Controls.Button FortyFirstButton;

internal System.Windows.Controls.ComboBox FourthComboBox;

internal System.Windows.Controls.ComboBoxItem FifthComboItem;

internal System.Windows.Controls.ComboBoxItem SixthComboItem;

internal System.Windows.Controls.ComboBoxItem SeventhComboItem;

internal System.Windows.Controls.ComboBoxItem EighthComboItem;

internal System.Windows.Controls.Button EighteenthButton;

internal System.Windows.Controls.Button FortyThirdButton;

internal System.Windows.Controls.Button FortyFourthButton;

internal System.Windows.Controls.Button FortyFifthButton;

internal System.Windows.Controls.Button FortySixthButton;

internal System.Windows.Controls.Button FortySeventhButton;

internal System.Windows.Controls.Button FortyEighthButton;

internal System.Windows.Controls.ComboBox FifthComboBox2;

internal System.Windows.Controls.Border ZoomFrameBorder;

internal PreviewHost ZoomController;

internal System.Windows.Controls.Grid ZoomGrid;

internal System.Windows.Controls.Button ZoomCloseButton;

internal ThumbnailHost ZoomHost;

internal System.Windows.Controls.Slider ZoomSlider;

internal System.Windows.Controls.Border ZoomViewBorder;

internal System.Windows.Controls.CheckBox ShowHeaderCheckBox;

internal System.Windows.Controls.CheckBox ShowFooterCheckBox;

internal System.Windows.Controls.Button ZoomButton;

internal System.Windows.Controls.Primitives.StatusBar StatusBar;

internal System.Windows.Controls.ProgressBar ProgressBar;

internal System.Windows.Controls.Label statusLabel;



        public MainWindow2()
        {
            // The collections and the layout are created before any helper runs, so later steps
            // can use them; ActiveTool gives the layout a reference back to this window.
            collageSizes = new System.Collections.ArrayList();
            layout = new TreemapLayout();
            layout.ActiveTool = this;
            scale = ConstantTable.GetDouble(6704);
            origin = new Point(ConstantTable.GetDouble(6712), ConstantTable.GetDouble(6720));
            // Logger is initialized before StaticHolder40.Call(this) and the refresh steps, so any
            // later step in the constructor, including the file load below, can log.
            Logger.Initialize();
            StaticHolder40.Call(this);
            RefreshFormats();
            RefreshImageList();
            // ZoomController and ZoomHost are dereferenced here, so they must be non-null after
            // the calls above, or construction fails with a NullReferenceException.
            ZoomController.Owner = this;
            ZoomHost.Owner = this;
            FillFirstComboBox();
            FillSecondComboBox();
            UpdateControlVisibility();
            RefreshView2();
            InitializeSettings();
            ApplyControlStates();
            ShowUpdateInfo();
            // The lookup chain is evaluated once for the null test and again to get the path, so
            // it runs twice; a load is attempted only when both the lookup and the converted path
            // are non-null.
            if (Holder133.Invoke(SingletonHolder48.Invoke(ServiceHolder26.Call()), StringTable.GetString(8489)) != null)
            {
                string path = Holder112.Invoke(Holder133.Invoke(SingletonHolder48.Invoke(ServiceHolder26.Call()), StringTable.GetString(8489)));
                if (path != null)
                {
                    // Any exception from reading or loading is logged and swallowed, so a bad or
                    // missing file leaves the window constructed without that content instead of
                    // aborting construction.
                    try
                    {
                        byte[] data = ServiceHolder130.Call(path);
                        LoadEncryptedFile(data, path);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Holder112.Invoke(ex));
                    }
                }
            }
        }

        /// <summary>
        /// Restores scale, slider position, origin and ZoomGrid visibility from the constant table,
        /// then calls RefreshView; both closeZoomView and the reset path of zoomerZoomView go
        /// through here.
        /// </summary>
        public void ResetZoom()
        {
            scale = ConstantTable.GetDouble(1520); 
            // Setting Value on a WPF Slider raises its ValueChanged event when the value actually
            // changes, so if zoomerZoomView is attached to this slider it can run again from here.
            ZoomSlider.Value = ConstantTable.GetDouble(1528);
            origin = new Point(ConstantTable.GetDouble(1536), ConstantTable.GetDouble(1544));

            ZoomGrid.Visibility = (Visibility)ConstantTable.GetInt(1552); 
            RefreshView(); 
        }

        /// <summary>
        /// Copies the slider value into scale. Only an exact floating-point match with the table
        /// value takes the full reset path; any other value only sets ZoomGrid visibility.
        /// RefreshView is then called in both cases, so on the reset path it runs twice, once
        /// inside ResetZoom and once here.
        /// </summary>
        private void zoomerZoomView(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            scale = ZoomSlider.Value; 
            if (scale == ConstantTable.GetDouble(1556))
            {
                ResetZoom(); 
            }
            else 
            {
                ZoomGrid.Visibility = (Visibility)ConstantTable.GetInt(1564); 
            }
            RefreshView(); 
            // Both zoom handlers end with this same call on ZoomController, made after the view
            // refresh.
            Holder70.Invoke(ZoomController); 
        }

        private void closeZoomView(object sender, RoutedEventArgs e)
        {
            ResetZoom(); 
            Holder70.Invoke(ZoomController); 
        }

        /// <summary>
        /// Reads neither scale nor origin; it only passes ZoomHost to Holder70.Invoke, so the zoom
        /// fields must be updated before this is called.
        /// </summary>
        public void RefreshView()
        {
            Holder70.Invoke(ZoomHost); 
        }

        private void CheckForUpdates_Click(object sender, RoutedEventArgs e)
        {
            // The button always passes the same table-derived flag; any nonzero value makes it a
            // forced check.
            CheckForUpdates(ConstantTable.GetInt(1568) != 0); 
            
        }

        

        /// <summary>
        /// Starts update process asynchronously
        /// </summary>
        /// <param name="forceCheck">True if update check should work even if auto update check is disabled</param>
        public void CheckForUpdates(bool forceCheck)
        {
            // Stored on the instance before any branch, so the request is recorded even when the
            // layout is dirty and no download starts.
            checkRequested = forceCheck;
            if (!layout.IsDirty)
            {
                bool autoCheck = ConstantTable.GetInt(1572) != 0;
                // The TimeSpan arguments are days, hours, minutes and seconds in that order. The
                // helper's integer result is compared with a table threshold, and autoCheck is
                // replaced by a second table value only when the result exceeds that threshold.
                TimeSpan lastUpdateCheckTimeSpan = ElapsedTimeSource.GetElapsed();
                if (DefaultInstanceHolder01.Call(ref lastUpdateCheckTimeSpan, new TimeSpan(ConstantTable.GetInt(1576), ConstantTable.GetInt(1580), ConstantTable.GetInt(1584), ConstantTable.GetInt(1588))) > ConstantTable.GetInt(1592))
                {
                    autoCheck = ConstantTable.GetInt(1596) != 0; 
                }
                if (checkRequested || autoCheck)
                {
                    try
                    {
                        // DownloadDataAsync returns immediately, so the catch only sees exceptions
                        // raised while starting the request, such as building the Uri; errors
                        // during the transfer are delivered to DownloadAppcastDataCompleted
                        // through its event arguments.
                        WebClient webClient = new WebClient();
                        webClient.DownloadDataCompleted += DownloadAppcastDataCompleted;
                        webClient.DownloadDataAsync(new Uri(StringTable.GetString(8606))); 
                    }
                    catch (Exception e)
                    {
                        Logger.Log(StringTable.GetString(8707)); 
                        Logger.Log(Holder112.Invoke(e)); 
                    }
                }
            }
            else if (layout.IsDirty && checkRequested)
            {
                string title = StringTable.GetString(8746);
                string caption = StringTable.GetString(8755);
                MessageBoxButton buttons = (MessageBoxButton)ConstantTable.GetInt(1600); 
                MessageBoxImage icon = (MessageBoxImage)ConstantTable.GetInt(1604); 
                MessageBoxResult result = ServiceHolder22.Call(caption, title, buttons, icon); 
            }
        }
    }
}
