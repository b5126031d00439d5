/*
 * Connects the main window's compiled markup to its code and holds the state objects used for
 * loading images in the background. InitializeComponent loads the XAML resource once, and while it
 * loads, the WPF loader calls Connect with a numeric id for each element that needs wiring.
 * Connect stores the element in a field, subscribes its event handlers, or does both.
 * AddImagesState turns a list of files and folders into loaded bitmaps and hands them to the
 * window's document, while ImagePathLoadJob loads a fixed list of paths into a canvas image cache
 * and records which entries failed. Both loaders report progress through their BackgroundWorker as
 * a running count of successful loads, and ThreadPause offers a DoWork-shaped method that blocks
 * its thread for ten seconds.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using System.Threading;

namespace Collage {
    /// <summary>
    /// MainWindow - User interface for the application
    /// </summary>
    public partial class MainWindow : Window, IComponentConnector {
        /// <summary>
        /// Set to true before the markup is loaded, so a second call to InitializeComponent returns
        /// early. Connect therefore never runs twice, and the += subscriptions inside it are never
        /// doubled.
        /// </summary>
        private bool _contentLoaded;

        /// <summary>
        /// Loads the compiled markup, which calls Connect for each element. The markup
        /// compiler's own MainWindow.g.cs is left out of the build (see Collage.csproj), since
        /// these files declare the fields and Connect themselves.
        /// </summary>
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Collage;component/mainwindow.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        /// <summary>
        /// The XAML loader calls this once for each connection id while LoadComponent runs. The ids
        /// are fixed by the compiled markup, so each case number must match the element that the
        /// markup gives it. An id with no case is ignored. A target whose type differs from the
        /// cast makes the cast throw InvalidCastException.
        /// </summary>
        void IComponentConnector.Connect(int connectionId, object target) {
            // Every case returns straight away, so exactly one branch handles each call.
            switch (connectionId) {
                // Id 1 is the window itself. Loaded runs once the window is shown, and Closing
                // runs when a close is requested.
                case 1:
                    ((MainWindow)target).Closing += Window_Closing;
                    ((MainWindow)target).Loaded += Window_Loaded;
                    return;
                // Ids 2 to 10 are CommandBinding objects. Each one hooks only Executed, and none
                // of them is kept in a field, so code can reach these bindings only through their
                // handlers.
                case 2:
                    ((CommandBinding)target).Executed += NewCmdExecuted;
                    return;
                case 3:
                    ((CommandBinding)target).Executed += OpenCmdExecuted;
                    return;
                case 4:
                    ((CommandBinding)target).Executed += SaveCmdExecuted;
                    return;
                case 5:
                    ((CommandBinding)target).Executed += SaveAsCmdExecuted;
                    return;
                case 6:
                    ((CommandBinding)target).Executed += PrintCmdExecuted;
                    return;
                case 7:
                    ((CommandBinding)target).Executed += CloseCmdExecuted;
                    return;
                case 8:
                    ((CommandBinding)target).Executed += HelpCmdExecuted;
                    return;
                case 9:
                    ((CommandBinding)target).Executed += UndoCmdExecuted;
                    return;
                case 10:
                    ((CommandBinding)target).Executed += RedoCmdExecuted;
                    return;
                case 11:
                    // From here on, ids that name a field assign the cast target to it. Other code
                    // reading these fields sees null until InitializeComponent has run.
                    mainGrid = (Grid)target;
                    return;
                case 12:
                    // Ids 12, 14 and 15 only store the menu and two of its items. No handler is
                    // attached, so any behaviour for them comes from code that uses the fields.
                    mainMenu = (Menu)target;
                    return;
                case 13:
                    ((MenuItem)target).Click += ExportAsCmdExecuted;
                    return;
                case 14:
                    fileMenuItem = (MenuItem)target;
                    return;
                case 15:
                    checkUpdatesMenuItem = (MenuItem)target;
                    return;
                case 16:
                    ((MenuItem)target).Click += QuickStartVideo_Click;
                    return;
                case 17:
                    ((MenuItem)target).Click += Tutorials_Click;
                    return;
                case 18:
                    ((MenuItem)target).Click += RegisterZalvoLio_Click;
                    return;
                case 19:
                    ((MenuItem)target).Click += PurchaseZalvoLio_Click;
                    return;
                case 20:
                    ((MenuItem)target).Click += CheckForUpdates_Click;
                    return;
                case 21:
                    ((MenuItem)target).Click += Preferences_Click;
                    return;
                case 22:
                    ((MenuItem)target).Click += AboutZalvoLio_Click;
                    return;
                case 23:
                    // The tab control and the tab items at ids 24, 30 and 96 are only stored, so
                    // switching tabs runs no handler from this method.
                    EditorTabs = (TabControl)target;
                    return;
                case 24:
                    drawTab = (TabItem)target;
                    return;
                case 25:
                    newCollageButton = (Button)target;
                    // The field is assigned first and the handler is then attached through it. The
                    // same order is used for every case that both stores and subscribes.
                    newCollageButton.Click += addImagesButtonClicked;
                    return;
                case 26:
                    openCollageButton = (Button)target;
                    openCollageButton.Click += removeImageButtonClicked;
                    return;
                case 27:
                    imageList = (ListBox)target;
                    // The list box takes both dropped items and key presses, routed to the
                    // imageBrowser_ handlers.
                    imageList.Drop += imageBrowser_Drop;
                    imageList.KeyDown += imageBrowser_KeyDown;
                    return;
                case 28:
                    imageListLabel = (Label)target;
                    return;
                case 29:
                    imageCountLabel = (Label)target;
                    return;
                case 30:
                    layoutTab = (TabItem)target;
                    return;
                case 31:
                    layoutLabel = (Label)target;
                    return;
                case 32:
                    layoutComboBox = (ComboBox)target;
                    // SelectionChanged also fires when code sets the selection, so
                    // changeCollageType and changeCollageSize run for changes made from code as
                    // well as from the user.
                    layoutComboBox.SelectionChanged += changeCollageType;
                    return;
                case 33:
                    pageSizeComboBox = (ComboBox)target;
                    pageSizeComboBox.SelectionChanged += changeCollageSize;
                    return;
                case 34:
                    ((Button)target).Click += setCustomSize;
                    return;
                case 35:
                    portraitRadio = (RadioButton)target;
                    // Portrait and landscape share changeOrientation and hook only Checked. The
                    // handler runs when either button becomes selected, not when one is cleared,
                    // and it has to work out which one was picked.
                    portraitRadio.Checked += changeOrientation;
                    return;
                case 36:
                    landscapeRadio = (RadioButton)target;
                    landscapeRadio.Checked += changeOrientation;
                    return;
                case 37:
                    spacingPanel = (StackPanel)target;
                    return;
                case 38:
                    gridShapeComboBox = (ComboBox)target;
                    gridShapeComboBox.SelectionChanged += changeExtendedGridShape;
                    return;
                case 39:
                    marginPanel = (StackPanel)target;
                    return;
                case 40:
                    duplicatesCheckBox = (CheckBox)target;
                    // Checked and Unchecked go to the same handler, so changeDuplicates runs on
                    // every toggle and must read IsChecked to know the new state. Ids 57, 77, 79,
                    // 83, 89, 92, 118, 168 and 169 follow the same pattern.
                    duplicatesCheckBox.Checked += changeDuplicates;
                    duplicatesCheckBox.Unchecked += changeDuplicates;
                    return;
                case 41:
                    borderPanel = (StackPanel)target;
                    return;
                case 42:
                    borderLabel = (Label)target;
                    return;
                case 43:
                    borderAddButton = (Button)target;
                    borderAddButton.Click += increaseRowCount;
                    return;
                case 44:
                    borderRemoveButton = (Button)target;
                    borderRemoveButton.Click += decreaseRowCount;
                    return;
                case 45:
                    colorPanel = (StackPanel)target;
                    return;
                case 46:
                    colorLabel = (Label)target;
                    return;
                case 47:
                    colorPickButton = (Button)target;
                    colorPickButton.Click += increaseColumnCount;
                    return;
                case 48:
                    colorResetButton = (Button)target;
                    colorResetButton.Click += decreaseColumnCount;
                    return;
                case 49:
                    alignPanel = (StackPanel)target;
                    return;
                case 50:
                    fitPicturesRadio = (RadioButton)target;
                    // The fit and fill radios share changeFitPictures and hook only Checked, like
                    // the orientation pair.
                    fitPicturesRadio.Checked += changeFitPictures;
                    return;
                case 51:
                    fillCellsRadio = (RadioButton)target;
                    fillCellsRadio.Checked += changeFitPictures;
                    return;
                case 52:
                    opacityPanel = (StackPanel)target;
                    return;
                case 53:
                    opacitySlider = (Slider)target;
                    // ValueChanged fires for each change in value, including every step of a thumb
                    // drag. The handler can therefore run many times in one gesture.
                    opacitySlider.ValueChanged += changeSpacing;
                    return;
                case 54:
                    rotationPanel = (StackPanel)target;
                    return;
                case 55:
                    rotationSlider = (Slider)target;
                    rotationSlider.ValueChanged += changeCornerRadius;
                    return;
                case 56:
                    shadowPanel = (StackPanel)target;
                    return;
                case 57:
                    shadowCheck = (CheckBox)target;
                    shadowCheck.Checked += changeSymmetric;
                    shadowCheck.Unchecked += changeSymmetric;
                    return;
                case 58:
                    filterPanel = (StackPanel)target;
                    return;
                case 59:
                    filterApplyButton = (Button)target;
                    filterApplyButton.Click += increaseHexagonPositions;
                    return;
                case 60:
                    filterClearButton = (Button)target;
                    filterClearButton.Click += decreaseHexagonPositions;
                    return;
                case 61:
                    fillPanel = (StackPanel)target;
                    return;
                case 62:
                    solidFillRadio = (RadioButton)target;
                    // The solid and gradient radios share one handler on Checked, so the handler
                    // is told only that one of them became selected.
                    solidFillRadio.Checked += changeHasColumnsOrRowsInGalleryCollage;
                    return;
                case 63:
                    gradientFillRadio = (RadioButton)target;
                    gradientFillRadio.Checked += changeHasColumnsOrRowsInGalleryCollage;
                    return;
                case 64:
                    fillTypeComboBox = (ComboBox)target;
                    // The fill-type combo box raises changeGalleryPhotoAlignment. Its three items
                    // at ids 65 to 67 are kept as fields, so code can compare against or select a
                    // specific item without using indexes.
                    fillTypeComboBox.SelectionChanged += changeGalleryPhotoAlignment;
                    return;
                case 65:
                    fillItemNone = (ComboBoxItem)target;
                    return;
                case 66:
                    fillItemSolid = (ComboBoxItem)target;
                    return;
                case 67:
                    fillItemGradient = (ComboBoxItem)target;
                    return;
                case 68:
                    cropPanel = (StackPanel)target;
                    return;
                case 69:
                    cropApplyButton = (Button)target;
                    cropApplyButton.Click += increaseGalleryLineCount;
                    return;
                case 70:
                    cropResetButton = (Button)target;
                    cropResetButton.Click += decreaseGalleryLineCount;
                    return;
                case 71:
                    cropZoomPanel = (StackPanel)target;
                    return;
                case 72:
                    cropZoomSlider = (Slider)target;
                    // The zoom slider is wired on ValueChanged, and the button at id 73 is wired
                    // on Click. Each runs its handler on its own event.
                    cropZoomSlider.ValueChanged += changeStrokeWidth;
                    return;
                case 73:
                    cropCenterButton = (Button)target;
                    // This button and the one at id 81 both run changeBorderColor on Click.
                    cropCenterButton.Click += changeBorderColor;
                    return;
                case 74:
                    // The preview rectangles at ids 74, 82 and 85 get no handlers. They are stored
                    // only so code can update them.
                    cropPreviewRect = (Rectangle)target;
                    return;
                case 75:
                    strokePanel = (StackPanel)target;
                    return;
                case 76:
                    strokeWidthPanel = (StackPanel)target;
                    return;
                case 77:
                    instantCameraBorderCheckBox = (CheckBox)target;
                    instantCameraBorderCheckBox.Checked += changeInstantCameraBorder;
                    instantCameraBorderCheckBox.Unchecked += changeInstantCameraBorder;
                    return;
                case 78:
                    dashPanel = (StackPanel)target;
                    return;
                case 79:
                    stampBorderCheckBox = (CheckBox)target;
                    stampBorderCheckBox.Checked += changeStampBorder;
                    stampBorderCheckBox.Unchecked += changeStampBorder;
                    return;
                case 80:
                    dashLengthSlider = (Slider)target;
                    dashLengthSlider.ValueChanged += changeBorderWidth;
                    return;
                case 81:
                    dashResetButton = (Button)target;
                    dashResetButton.Click += changeBorderColor;
                    return;
                case 82:
                    dashPreviewRect = (Rectangle)target;
                    return;
                case 83:
                    snapCheck = (CheckBox)target;
                    snapCheck.Checked += changeBackgroundTransparency;
                    snapCheck.Unchecked += changeBackgroundTransparency;
                    return;
                case 84:
                    snapButton = (Button)target;
                    // Ids 84, 86 and 87 are buttons that each run one handler on Click.
                    snapButton.Click += changeBackgroundColor;
                    return;
                case 85:
                    snapPreviewRect = (Rectangle)target;
                    return;
                case 86:
                    zoomInButton = (Button)target;
                    zoomInButton.Click += changeBackgroundImage;
                    return;
                case 87:
                    zoomOutButton = (Button)target;
                    zoomOutButton.Click += cropBackgroundPhoto;
                    return;
                case 88:
                    // The image at id 88 is only stored.
                    logoImage = (Image)target;
                    return;
                case 89:
                    gridCheck = (CheckBox)target;
                    gridCheck.Checked += changeBackgroundPictureIsPattern;
                    gridCheck.Unchecked += changeBackgroundPictureIsPattern;
                    return;
                case 90:
                    gridAddButton = (Button)target;
                    // The add and remove buttons at ids 90 and 91 are a matching pair that run the
                    // increase and decrease handlers for image pattern rows.
                    gridAddButton.Click += increaseImagePatternRowCount;
                    return;
                case 91:
                    gridRemoveButton = (Button)target;
                    gridRemoveButton.Click += decreaseImagePatternRowCount;
                    return;
                case 92:
                    gridSnapCheck = (CheckBox)target;
                    gridSnapCheck.Checked += changeDrawShadow;
                    gridSnapCheck.Unchecked += changeDrawShadow;
                    return;
                case 93:
                    gridSizeSlider = (Slider)target;
                    // Ids 93 to 95 are three sliders, each with its own ValueChanged handler for
                    // the shadow settings.
                    gridSizeSlider.ValueChanged += changeShadowXOffset;
                    return;
                case 94:
                    gridOpacitySlider = (Slider)target;
                    gridOpacitySlider.ValueChanged += changeShadowYOffset;
                    return;
                case 95:
                    gridLineSlider = (Slider)target;
                    gridLineSlider.ValueChanged += changeShadowBlur;
                    return;
                case 96:
                    exportTab = (TabItem)target;
                    return;
                case 97:
                    // StateGrid and LockedGrid are only stored.
                    StateGrid = (Grid)target;
                    return;
                case 98:
                    LockedGrid = (Grid)target;
                    return;
                case 99:
                    AddTextButton = (Button)target;
                    // Ids 99 to 101 are the text buttons, each wired to one Click handler.
                    AddTextButton.Click += addTextButton_Click;
                    return;
                case 100:
                    MoveUpButton = (Button)target;
                    MoveUpButton.Click += makeTextCopyButton_Click;
                    return;
                case 101:
                    MoveDownButton = (Button)target;
                    MoveDownButton.Click += deleteSelectedTextButton_Click;
                    return;
                case 102:
                    PropertiesScroller = (ScrollViewer)target;
                    return;
                case 103:
                    TextPropertiesPanel = (StackPanel)target;
                    return;
                case 104:
                    TextContentBox = (TextBox)target;
                    // TextChanged fires on each edit, so contentTextBox_TextChanged runs for every
                    // keystroke and paste.
                    TextContentBox.TextChanged += contentTextBox_TextChanged;
                    return;
                case 105:
                    exportFileNameLabel = (Label)target;
                    return;
                case 106:
                    FontPanel = (StackPanel)target;
                    return;
                case 107:
                    FontButton = (Button)target;
                    FontButton.Click += selectFontButton_Click;
                    return;
                case 108:
                    TextSizeBox = (ComboBox)target;
                    // ComboBox has no TextChanged event of its own. AddHandler listens for the
                    // routed TextBoxBase.TextChangedEvent as it bubbles up from the text box
                    // inside the combo box, so typed sizes reach textSizeComboBox_TextChanged as
                    // well as picked ones.
                    TextSizeBox.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(textSizeComboBox_TextChanged));
                    return;
                case 109:
                    AlignLeftRadio = (RadioButton)target;
                    // The four alignment radios at ids 109 to 112 share changeTextAlignment on
                    // Checked. The handler runs once for the newly selected radio and has to find
                    // out which one that is.
                    AlignLeftRadio.Checked += changeTextAlignment;
                    return;
                case 110:
                    AlignCenterRadio = (RadioButton)target;
                    AlignCenterRadio.Checked += changeTextAlignment;
                    return;
                case 111:
                    AlignRightRadio = (RadioButton)target;
                    AlignRightRadio.Checked += changeTextAlignment;
                    return;
                case 112:
                    AlignJustifyRadio = (RadioButton)target;
                    AlignJustifyRadio.Checked += changeTextAlignment;
                    return;
                case 113:
                    exportStartButton = (Button)target;
                    // This button runs changeTextColor. TextColorSwatch at id 114 is stored with
                    // no handler, so it can show the colour.
                    exportStartButton.Click += changeTextColor;
                    return;
                case 114:
                    TextColorSwatch = (Rectangle)target;
                    return;
                case 115:
                    ((Button)target).Click += sizeToFitSelectedText;
                    return;
                case 116:
                    OpacitySlider = (Slider)target;
                    // Ids 116, 119, 120, 121 and 124 are sliders. Each runs its own handler on
                    // every value change.
                    OpacitySlider.ValueChanged += textOpacityChanged;
                    return;
                case 117:
                    ShadowPanel = (StackPanel)target;
                    return;
                case 118:
                    ShadowCheckBox = (CheckBox)target;
                    ShadowCheckBox.Checked += changeTextDrawShadow;
                    ShadowCheckBox.Unchecked += changeTextDrawShadow;
                    return;
                case 119:
                    ShadowXSlider = (Slider)target;
                    ShadowXSlider.ValueChanged += changeTextShadowXOffset;
                    return;
                case 120:
                    ShadowYSlider = (Slider)target;
                    ShadowYSlider.ValueChanged += changeTextShadowYOffset;
                    return;
                case 121:
                    ShadowBlurSlider = (Slider)target;
                    ShadowBlurSlider.ValueChanged += changeTextShadowBlur;
                    return;
                case 122:
                    OpacityPanel = (StackPanel)target;
                    return;
                case 123:
                    exportAdvancedPanel = (StackPanel)target;
                    return;
                case 124:
                    BackgroundOpacitySlider = (Slider)target;
                    BackgroundOpacitySlider.ValueChanged += textBackgroundOpacityChanged;
                    return;
                case 125:
                    exportResetButton = (Button)target;
                    // The button at id 125 runs changeTextBackgroundColor. The swatch at id 126 is
                    // only stored.
                    exportResetButton.Click += changeTextBackgroundColor;
                    return;
                case 126:
                    BackgroundColorSwatch = (Rectangle)target;
                    return;
                case 127:
                    BackgroundPanel = (StackPanel)target;
                    return;
                case 128:
                    // RotationLabel is stored with no handler, so code can set its text.
                    RotationLabel = (Label)target;
                    return;
                case 129:
                    ((Button)target).Click += rotateTextAntiClockwise;
                    return;
                case 130:
                    ((Button)target).Click += rotateTextClockwise;
                    return;
                case 131:
                    ((Button)target).Click += rotateTextTo0;
                    return;
                case 132:
                    // The borders at ids 132, 164 and 166 are only stored.
                    exportBorder = (Border)target;
                    return;
                case 133:
                    BringForwardButton = (Button)target;
                    // Ids 133 to 142 are buttons. Each field is given exactly one Click handler,
                    // and the handler name shows the operation it performs.
                    BringForwardButton.Click += shuffle;
                    return;
                case 134:
                    SendBackwardButton = (Button)target;
                    SendBackwardButton.Click += shuffleInPlace;
                    return;
                case 135:
                    DuplicateButton = (Button)target;
                    DuplicateButton.Click += spreadout;
                    return;
                case 136:
                    CopyButton = (Button)target;
                    CopyButton.Click += spreadoutToGrid;
                    return;
                case 137:
                    CutButton = (Button)target;
                    CutButton.Click += spreadoutToMosaic;
                    return;
                case 138:
                    PasteButton = (Button)target;
                    PasteButton.Click += mosaicBestFit;
                    return;
                case 139:
                    DeleteButton = (Button)target;
                    DeleteButton.Click += increaseAllInSize;
                    return;
                case 140:
                    SelectAllButton = (Button)target;
                    SelectAllButton.Click += decreaseAllInSize;
                    return;
                case 141:
                    GroupButton = (Button)target;
                    GroupButton.Click += equateAllInSize;
                    return;
                case 142:
                    UngroupButton = (Button)target;
                    UngroupButton.Click += setAllRotationsZero;
                    return;
                case 143:
                    LayerComboBox = (ComboBox)target;
                    // The combo boxes at ids 143, 144, 149 and 163 each raise one SelectionChanged
                    // handler. That handler also runs when code changes their selection.
                    LayerComboBox.SelectionChanged += shapeChangeAll_SelectionChanged;
                    return;
                case 144:
                    ZoomComboBox = (ComboBox)target;
                    ZoomComboBox.SelectionChanged += sort_SelectionChanged;
                    return;
                case 145:
                    RotateLeftButton = (Button)target;
                    RotateLeftButton.Click += removeSelectedPictureOrText;
                    return;
                case 146:
                    RotateRightButton = (Button)target;
                    RotateRightButton.Click += pickPictureForSelectedPosition;
                    return;
                case 147:
                    FlipVerticalButton = (Button)target;
                    FlipVerticalButton.Click += splitSelectedAlongWidth;
                    return;
                case 148:
                    FlipHorizontalButton = (Button)target;
                    FlipHorizontalButton.Click += splitSelectedAlongHeight;
                    return;
                case 149:
                    ShapeComboBox = (ComboBox)target;
                    ShapeComboBox.SelectionChanged += mergeCells_SelectionChanged;
                    return;
                case 150:
                    // The four blend items at ids 150 to 153 are only stored, so code can refer to
                    // a specific item of their combo box.
                    blendNormalItem = (ComboBoxItem)target;
                    return;
                case 151:
                    blendMultiplyItem = (ComboBoxItem)target;
                    return;
                case 152:
                    blendScreenItem = (ComboBoxItem)target;
                    return;
                case 153:
                    blendOverlayItem = (ComboBoxItem)target;
                    return;
                case 154:
                    StrokeButton = (Button)target;
                    // Ids 145 to 148 and 154 to 162 are buttons. Each one runs a single handler
                    // for the selected picture or position.
                    StrokeButton.Click += cropSelected;
                    return;
                case 155:
                    SetAsCenterButton = (Button)target;
                    SetAsCenterButton.Click += setSelectedPictureAsCenter;
                    return;
                case 156:
                    FillButton = (Button)target;
                    FillButton.Click += moveSelectedPictureUp;
                    return;
                case 157:
                    DashButton = (Button)target;
                    DashButton.Click += moveSelectedPictureDown;
                    return;
                case 158:
                    ArrowButton = (Button)target;
                    ArrowButton.Click += increaseSelectedInSize;
                    return;
                case 159:
                    SnapButton = (Button)target;
                    SnapButton.Click += decreaseSelectedInSize;
                    return;
                case 160:
                    GridButton = (Button)target;
                    GridButton.Click += rotateSelectedToZero;
                    return;
                case 161:
                    PrintButton = (Button)target;
                    PrintButton.Click += rotateSelectedAntiClockwise;
                    return;
                case 162:
                    ExportButton = (Button)target;
                    ExportButton.Click += rotateSelectedClockwise;
                    return;
                case 163:
                    FontComboBox = (ComboBox)target;
                    FontComboBox.SelectionChanged += shapeChangeSelected_SelectionChanged;
                    return;
                case 164:
                    canvasBorder = (Border)target;
                    return;
                case 165:
                    collageView = (CollageCanvas2)target;
                    // The canvas hooks press, move, release and leave. The onScreenDrawingView_
                    // handlers therefore see the pointer leaving the canvas as well as the
                    // release. SizeChanged runs myDrawingView_SizeChanged whenever the canvas is
                    // resized.
                    collageView.MouseLeftButtonDown += onScreenDrawingView_MouseLeftButtonDown;
                    collageView.MouseMove += onScreenDrawingView_MouseMove;
                    collageView.MouseLeftButtonUp += onScreenDrawingView_MouseLeftButtonUp;
                    collageView.MouseLeave += onScreenDrawingView_MouseLeave;
                    collageView.SizeChanged += myDrawingView_SizeChanged;
                    return;
                case 166:
                    toolBorder = (Border)target;
                    return;
                case 167:
                    ((Button)target).Click += ExportAsCmdExecuted;
                    return;
                case 168:
                    SnapCheckBox = (CheckBox)target;
                    // The two lock checkboxes hook both Checked and Unchecked, so each toggle
                    // reaches its handler.
                    SnapCheckBox.Checked += changeLockPictures;
                    SnapCheckBox.Unchecked += changeLockPictures;
                    return;
                case 169:
                    LockedCheckBox = (CheckBox)target;
                    LockedCheckBox.Checked += changeLockText;
                    LockedCheckBox.Unchecked += changeLockText;
                    return;
                case 170:
                    helpButton = (Button)target;
                    // This button shares PurchaseZalvoLio_Click with the menu item at id 19.
                    helpButton.Click += PurchaseZalvoLio_Click;
                    return;
                case 171:
                    // Ids 171 to 173 are the status bar, progress bar and status label. They are
                    // stored only, so background work can update them through these fields.
                    statusBar = (StatusBar)target;
                    return;
                case 172:
                    progressBar = (ProgressBar)target;
                    return;
                case 173:
                    statusLabel = (Label)target;
                    return;
            }
        }

        /// <summary>
        /// Holds a single shared Instance and a static DoWorkHandler slot. Pause has the
        /// DoWorkEventHandler signature, so it can be attached to a BackgroundWorker's DoWork.
        /// </summary>
        private sealed class ThreadPause {
            /// <summary>
            /// Static, so one value is shared by every MainWindow. Its delegate type can hold
            /// Instance.Pause.
            /// </summary>
            public static DoWorkEventHandler DoWorkHandler;
            /// <summary>
            /// Created once when the class is first used. The private constructor default means
            /// outside code gets the instance only through this field.
            /// </summary>
            public static readonly ThreadPause Instance = new ThreadPause();

            internal void Pause(object sender, DoWorkEventArgs e) {
                // Blocks the calling thread for 10,000 ms and ignores sender and e. Run as DoWork,
                // it holds a worker thread for that long, and RunWorkerCompleted follows only
                // after the sleep ends.
                Thread.Sleep(10000);
            }
        }

        /// <summary>
        /// Carries the inputs for LoadImages. Paths lists the files and folders to load, Worker
        /// receives progress, and Window supplies LoadNewImage and the document that gets the
        /// result.
        /// </summary>
        private sealed class AddImagesState {
            public string[] Paths;
            public BackgroundWorker Worker;
            public MainWindow Window;

            /// <summary>
            /// Runs as a DoWork handler. Each folder adds only its own top-level files, each file
            /// path is tried directly, and successful paths are collected in discovery order before
            /// being handed to the document.
            /// </summary>
            internal void LoadImages(object sender, DoWorkEventArgs e) {
                // Keeps the order of successful paths. The dictionary maps the same strings to
                // their bitmaps, so both collections always hold the same keys.
                ArrayList imageNames = new ArrayList();
                Dictionary<string, BitmapImage> nameBitmapImageDictionary = new Dictionary<string, BitmapImage>();
                // When Paths is null or empty the loop is skipped, but LoadItems still runs with
                // two empty collections.
                if (Paths != null && Paths.Length > 0) {
                    foreach (string path in Paths) {
                        if (Directory.Exists(path)) {
                            // GetFiles returns only the folder's own files, not those in
                            // subfolders. Every file is tried, and a file stays out of the result
                            // only when LoadNewImage returns null for it.
                            string[] nextPaths = Directory.GetFiles(path);
                            foreach (string nextPath in nextPaths) {
                                BitmapImage bitmapImage = Window.LoadNewImage(nextPath);
                                if (bitmapImage != null) {
                                    imageNames.Add(nextPath);
                                    // Dictionary.Add throws ArgumentException when the same path
                                    // is added twice, for example when a folder and a file inside
                                    // it are both in Paths. That exception ends DoWork and is
                                    // reported through RunWorkerCompleted's Error.
                                    nameBitmapImageDictionary.Add(nextPath, bitmapImage);
                                }
                                if (imageNames.Count > 0) {
                                    // Runs after every file once at least one image has loaded, so
                                    // a failed file repeats the last count. The value is a running
                                    // count, not a percentage: loading ok, failed, ok reports 1,
                                    // 1, 2.
                                    Worker.ReportProgress(imageNames.Count);
                                }
                            }
                        }
                        else if (File.Exists(path)) {
                            // A path that is neither an existing folder nor an existing file
                            // matches no branch and is skipped without a report.
                            BitmapImage bitmapImage = Window.LoadNewImage(path);
                            if (bitmapImage != null) {
                                imageNames.Add(path);
                                // A file path listed twice in Paths hits the same duplicate-key
                                // exception as in the folder branch.
                                nameBitmapImageDictionary.Add(path, bitmapImage);
                            }
                            if (imageNames.Count > 0) {
                                Worker.ReportProgress(imageNames.Count);
                            }
                        }
                    }
                }
                // Runs once, after all paths, on the worker thread rather than the UI thread. The
                // document receives the names and bitmaps together.
                Window.document.LoadItems(imageNames, nameBitmapImageDictionary);
            }
        }

        private sealed partial class ImagePathLoadJob {
            /// <summary>
            /// The paths to load. Their positions are the indexes that end up in Entries.
            /// </summary>
            public ArrayList Paths;
            /// <summary>
            /// The canvas whose ImageCache receives each bitmap that loads.
            /// </summary>
            public CollageCanvas Document;
            /// <summary>
            /// Holds the Paths index of each failed load, boxed as int. Entries[k] and
            /// FailedPaths[k] always describe the same failure, because both are added in one step.
            /// </summary>
            public ArrayList Entries;
            /// <summary>
            /// The failed path strings, in the same order as their indexes in Entries.
            /// </summary>
            public List<string> FailedPaths;
            /// <summary>
            /// Receives a progress report after each path once at least one image has loaded.
            /// </summary>
            public BackgroundWorker Worker;
            public string FilePath;
            public MainWindow Owner;

            /// <summary>
            /// Runs as a DoWork handler over Paths in order. For example, x loads, y fails and z
            /// loads: ImageCache gains x and z, Entries becomes [1], FailedPaths becomes [y], and
            /// the reports are 1, 1, 2.
            /// </summary>
            internal void LoadPathList(object sender, DoWorkEventArgs e) {
                // Counts only successful loads, so it can be lower than i + 1.
                int counter = 0;
                for (int i = 0; i < Paths.Count; i++) {
                    string path = (string)Paths[i];
                    // A null return marks the path as failed. Nothing else is checked here.
                    BitmapImage imageBitmap = Owner.LoadNewImage(path);
                    if (imageBitmap != null) {
                        counter++;
                        // The indexer overwrites any existing entry, so a repeated path replaces
                        // the earlier bitmap instead of throwing as Dictionary.Add would.
                        Document.ImageCache[path] = imageBitmap;
                    }
                    else {
                        // Records the position, not the path, so a caller can map a failure back
                        // to its entry in Paths even when the same path appears more than once.
                        Entries.Add(i);
                        FailedPaths.Add(path);
                    }
                    if (counter > 0) {
                        // The count is passed where ReportProgress expects a percentage, so
                        // ProgressChanged receives the number of images loaded so far.
                        Worker.ReportProgress(counter);
                    }
                }
            }
        }
    }
}
