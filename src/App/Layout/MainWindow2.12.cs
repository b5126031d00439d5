namespace App.Layout
{
    public partial class MainWindow2 : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId - ConstantTable.Get(6672))
            {
                case 0:
                    ((MainWindow2)target).Closing += new System.ComponentModel.CancelEventHandler(this.Window_Closing);
                    ((MainWindow2)target).Loaded += new System.Windows.RoutedEventHandler(this.Window_Loaded);
                    return;
                case 1:
                    ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.NewCmdExecuted);
                    return;
                case 2:
                    ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OpenCmdExecuted);
                    return;
                case 3:
                    ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.SaveCmdExecuted);
                    return;
                case 4:
                    ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.SaveAsCmdExecuted);
                    return;
                case 5:
                    ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.PrintCmdExecuted);
                    return;
                case 6:
                    ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.CloseCmdExecuted);
                    return;
                case 7:
                    ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.HelpCmdExecuted);
                    return;
                case 8:
                    ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.UndoCmdExecuted);
                    return;
                case 9:
                    ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.RedoCmdExecuted);
                    return;
                case 10:
                    this.MainGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 11:
                    this.MainMenu = ((System.Windows.Controls.Menu)(target));
                    return;
                case 12:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ExportAsCmdExecuted);
                    return;
                case 13:
                    this.FileMenuItem = ((System.Windows.Controls.MenuItem)(target));
                    return;
                case 14:
                    this.HelpMenuItem = ((System.Windows.Controls.MenuItem)(target));
                    return;
                case 15:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.QuickStartVideo_Click);
                    return;
                case 16:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.Tutorials_Click);
                    return;
                case 17:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.RegisterZalvoLio_Click);
                    return;
                case 18:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.PurchaseZalvoLio_Click);
                    return;
                case 19:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.CheckForUpdates_Click);
                    return;
                case 20:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.Preferences_Click);
                    return;
                case 21:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.AboutZalvoLio_Click);
                    return;
                case 22:
                    this.MainTabs = ((System.Windows.Controls.TabControl)(target));
                    return;
                case 23:
                    this.FirstTab = ((System.Windows.Controls.TabItem)(target));
                    return;
                case 24:
                    this.FirstButton = ((System.Windows.Controls.Button)(target));
                    this.FirstButton.Click += new System.Windows.RoutedEventHandler(this.addImagesButtonClicked);
                    return;
                case 25:
                    this.SecondButton2 = ((System.Windows.Controls.Button)(target));
                    this.SecondButton2.Click += new System.Windows.RoutedEventHandler(this.removeImageButtonClicked);
                    return;
                case 26:
                    this.ItemListBox = ((System.Windows.Controls.ListBox)(target));
                    this.ItemListBox.Drop += new System.Windows.DragEventHandler(this.imageBrowser_Drop);
                    this.ItemListBox.KeyDown += new System.Windows.Input.KeyEventHandler(this.imageBrowser_KeyDown);
                    return;
                case 27:
                    this.FirstLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 28:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.sortImageListAscending);
                    return;
                case 29:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.sortImageListDescending);
                    return;
                case 30:
                    this.SecondLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 31:
                    this.SecondTab = ((System.Windows.Controls.TabItem)(target));
                    return;
                case 32:
                    this.ThirdLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 33:
                    this.FirstComboBox = ((System.Windows.Controls.ComboBox)(target));
                    this.FirstComboBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.changeCollageType);
                    return;
                case 34:
                    this.SecondComboBox = ((System.Windows.Controls.ComboBox)(target));
                    this.SecondComboBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.changeCollageSize);
                    return;
                case 35:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.setCustomSize);
                    return;
                case 36:
                    this.FirstRadio = ((System.Windows.Controls.RadioButton)(target));
                    this.FirstRadio.Checked += new System.Windows.RoutedEventHandler(this.changeOrientation);
                    return;
                case 37:
                    this.SecondRadio = ((System.Windows.Controls.RadioButton)(target));
                    this.SecondRadio.Checked += new System.Windows.RoutedEventHandler(this.changeOrientation);
                    return;
                case 38:
                    this.FirstPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 39:
                    this.ThirdComboBox = ((System.Windows.Controls.ComboBox)(target));
                    this.ThirdComboBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.changeExtendedGridShape);
                    return;
                case 40:
                    this.SecondPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 41:
                    this.FirstCheckBox = ((System.Windows.Controls.CheckBox)(target));
                    this.FirstCheckBox.Checked += new System.Windows.RoutedEventHandler(this.changeDuplicates);
                    this.FirstCheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.changeDuplicates);
                    return;
                case 42:
                    this.ThirdPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 43:
                    this.FourthLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 44:
                    this.ThirdButton2 = ((System.Windows.Controls.Button)(target));
                    this.ThirdButton2.Click += new System.Windows.RoutedEventHandler(this.increaseRowCount);
                    return;
                case 45:
                    this.FourthButton = ((System.Windows.Controls.Button)(target));
                    this.FourthButton.Click += new System.Windows.RoutedEventHandler(this.decreaseRowCount);
                    return;
                case 46:
                    this.FourthPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 47:
                    this.columnCountLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 48:
                    this.FifthButton = ((System.Windows.Controls.Button)(target));
                    this.FifthButton.Click += new System.Windows.RoutedEventHandler(this.increaseColumnCount);
                    return;
                case 49:
                    this.SixthButton = ((System.Windows.Controls.Button)(target));
                    this.SixthButton.Click += new System.Windows.RoutedEventHandler(this.decreaseColumnCount);
                    return;
                case 50:
                    this.FifthPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 51:
                    this.ThirdRadio = ((System.Windows.Controls.RadioButton)(target));
                    this.ThirdRadio.Checked += new System.Windows.RoutedEventHandler(this.changeFitPictures);
                    return;
                case 52:
                    this.FourthRadio = ((System.Windows.Controls.RadioButton)(target));
                    this.FourthRadio.Checked += new System.Windows.RoutedEventHandler(this.changeFitPictures);
                    return;
                case 53:
                    this.SixthPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 54:
                    this.FirstSlider = ((System.Windows.Controls.Slider)(target));
                    this.FirstSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeSpacing);
                    return;
                case 55:
                    this.SeventhPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 56:
                    this.SecondSlider = ((System.Windows.Controls.Slider)(target));
                    this.SecondSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeCornerRadius);
                    return;
                case 57:
                    this.EighthPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 58:
                    this.SecondCheckBox = ((System.Windows.Controls.CheckBox)(target));
                    this.SecondCheckBox.Checked += new System.Windows.RoutedEventHandler(this.changeSymmetric);
                    this.SecondCheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.changeSymmetric);
                    return;
                case 59:
                    this.NinthPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 60:
                    this.SeventhButton2 = ((System.Windows.Controls.Button)(target));
                    this.SeventhButton2.Click += new System.Windows.RoutedEventHandler(this.increaseHexagonPositions);
                    return;
                case 61:
                    this.EighthButton2 = ((System.Windows.Controls.Button)(target));
                    this.EighthButton2.Click += new System.Windows.RoutedEventHandler(this.decreaseHexagonPositions);
                    return;
                case 62:
                    this.TenthPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 63:
                    this.FifthRadio = ((System.Windows.Controls.RadioButton)(target));
                    this.FifthRadio.Checked += new System.Windows.RoutedEventHandler(this.changeHasColumnsOrRowsInGalleryCollage);
                    return;
                case 64:
                    this.SixthRadio = ((System.Windows.Controls.RadioButton)(target));
                    this.SixthRadio.Checked += new System.Windows.RoutedEventHandler(this.changeHasColumnsOrRowsInGalleryCollage);
                    return;
                case 65:
                    this.FourthComboBox2 = ((System.Windows.Controls.ComboBox)(target));
                    this.FourthComboBox2.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.changeGalleryPhotoAlignment);
                    return;
                case 66:
                    this.FirstComboItem = ((System.Windows.Controls.ComboBoxItem)(target));
                    return;
                case 67:
                    this.SecondComboItem = ((System.Windows.Controls.ComboBoxItem)(target));
                    return;
                case 68:
                    this.ThirdComboItem = ((System.Windows.Controls.ComboBoxItem)(target));
                    return;
                case 69:
                    this.EleventhPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 70:
                    this.TenthButton2 = ((System.Windows.Controls.Button)(target));
                    this.TenthButton2.Click += new System.Windows.RoutedEventHandler(this.increaseGalleryLineCount);
                    return;
                case 71:
                    this.EleventhButton2 = ((System.Windows.Controls.Button)(target));
                    this.EleventhButton2.Click += new System.Windows.RoutedEventHandler(this.decreaseGalleryLineCount);
                    return;
                case 72:
                    this.TwelfthPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 73:
                    this.ThirdSlider = ((System.Windows.Controls.Slider)(target));
                    this.ThirdSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeStrokeWidth);
                    return;
                case 74:
                    this.TwelfthButton = ((System.Windows.Controls.Button)(target));
                    this.TwelfthButton.Click += new System.Windows.RoutedEventHandler(this.changeBorderColor);
                    return;
                case 75:
                    this.FirstRectangle = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 76:
                    this.ThirteenthPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 77:
                    this.FourteenthPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 78:
                    this.ThirdCheckBox = ((System.Windows.Controls.CheckBox)(target));
                    this.ThirdCheckBox.Checked += new System.Windows.RoutedEventHandler(this.changeInstantCameraBorder);
                    this.ThirdCheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.changeInstantCameraBorder);
                    return;
                case 79:
                    this.FifteenthPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 80:
                    this.FourthCheckBox = ((System.Windows.Controls.CheckBox)(target));
                    this.FourthCheckBox.Checked += new System.Windows.RoutedEventHandler(this.changeStampBorder);
                    this.FourthCheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.changeStampBorder);
                    return;
                case 81:
                    this.FourthSlider = ((System.Windows.Controls.Slider)(target));
                    this.FourthSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeBorderWidth);
                    return;
                case 82:
                    this.ThirteenthButton2 = ((System.Windows.Controls.Button)(target));
                    this.ThirteenthButton2.Click += new System.Windows.RoutedEventHandler(this.changeBorderColor);
                    return;
                case 83:
                    this.SecondRectangle = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 84:
                    this.FifthCheckBox = ((System.Windows.Controls.CheckBox)(target));
                    this.FifthCheckBox.Checked += new System.Windows.RoutedEventHandler(this.changeBackgroundTransparency);
                    this.FifthCheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.changeBackgroundTransparency);
                    return;
                case 85:
                    this.FourteenthButton2 = ((System.Windows.Controls.Button)(target));
                    this.FourteenthButton2.Click += new System.Windows.RoutedEventHandler(this.changeBackgroundColor);
                    return;
                case 86:
                    this.ThirdRectangle = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 87:
                    this.FifteenthButton = ((System.Windows.Controls.Button)(target));
                    this.FifteenthButton.Click += new System.Windows.RoutedEventHandler(this.changeBackgroundImage);
                    return;
                case 88:
                    this.SixteenthButton = ((System.Windows.Controls.Button)(target));
                    this.SixteenthButton.Click += new System.Windows.RoutedEventHandler(this.cropBackgroundPhoto);
                    return;
                case 89:
                    this.PreviewImage = ((System.Windows.Controls.Image)(target));
                    return;
                case 90:
                    this.SixthCheckBox = ((System.Windows.Controls.CheckBox)(target));
                    this.SixthCheckBox.Checked += new System.Windows.RoutedEventHandler(this.changeBackgroundPictureIsPattern);
                    this.SixthCheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.changeBackgroundPictureIsPattern);
                    return;
                case 91:
                    this.SeventeenthButton = ((System.Windows.Controls.Button)(target));
                    this.SeventeenthButton.Click += new System.Windows.RoutedEventHandler(this.increaseImagePatternRowCount);
                    return;
                case 92:
                    this.EighteenthButton2 = ((System.Windows.Controls.Button)(target));
                    this.EighteenthButton2.Click += new System.Windows.RoutedEventHandler(this.decreaseImagePatternRowCount);
                    return;
                case 93:
                    this.SeventhCheckBox = ((System.Windows.Controls.CheckBox)(target));
                    this.SeventhCheckBox.Checked += new System.Windows.RoutedEventHandler(this.changeDrawShadow);
                    this.SeventhCheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.changeDrawShadow);
                    return;
                case 94:
                    this.FifthSlider = ((System.Windows.Controls.Slider)(target));
                    this.FifthSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeShadowXOffset);
                    return;
                case 95:
                    this.SixthSlider = ((System.Windows.Controls.Slider)(target));
                    this.SixthSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeShadowYOffset);
                    return;
                case 96:
                    this.SeventhSlider = ((System.Windows.Controls.Slider)(target));
                    this.SeventhSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeShadowBlur);
                    return;
                case 97:
                    this.ThirdTab = ((System.Windows.Controls.TabItem)(target));
                    return;
                case 98:
                    this.FirstGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 99:
                    this.SecondGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 100:
                    this.NineteenthButton = ((System.Windows.Controls.Button)(target));
                    this.NineteenthButton.Click += new System.Windows.RoutedEventHandler(this.addTextButton_Click);
                    return;
                case 101:
                    this.CancelButton = ((System.Windows.Controls.Button)(target));
                    this.CancelButton.Click += new System.Windows.RoutedEventHandler(this.makeTextCopyButton_Click);
                    return;
                case 102:
                    this.ResetButton = ((System.Windows.Controls.Button)(target));
                    this.ResetButton.Click += new System.Windows.RoutedEventHandler(this.deleteSelectedTextButton_Click);
                    return;
                case 103:
                    this.LogScrollViewer = ((System.Windows.Controls.ScrollViewer)(target));
                    return;
                case 104:
                    this.FormatPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 105:
                    this.LogTextBox = ((System.Windows.Controls.TextBox)(target));
                    this.LogTextBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.contentTextBox_TextChanged);
                    return;
                case 106:
                    this.LogLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 107:
                    this.FifteenthPanel2 = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 108:
                    this.PreviewButton = ((System.Windows.Controls.Button)(target));
                    this.PreviewButton.Click += new System.Windows.RoutedEventHandler(this.selectFontButton_Click);
                    return;
                case 109:
                    this.FifthComboBox = ((System.Windows.Controls.ComboBox)(target));
                    this.FifthComboBox.AddHandler(System.Windows.Controls.Primitives.TextBoxBase.TextChangedEvent, new System.Windows.Controls.TextChangedEventHandler(this.textSizeComboBox_TextChanged));
                    return;
                case 110:
                    this.ModeRadioFirst = ((System.Windows.Controls.RadioButton)(target));
                    this.ModeRadioFirst.Checked += new System.Windows.RoutedEventHandler(this.changeTextAlignment);
                    return;
                case 111:
                    this.EighthRadio = ((System.Windows.Controls.RadioButton)(target));
                    this.EighthRadio.Checked += new System.Windows.RoutedEventHandler(this.changeTextAlignment);
                    return;
                case 112:
                    this.ModeRadioThird = ((System.Windows.Controls.RadioButton)(target));
                    this.ModeRadioThird.Checked += new System.Windows.RoutedEventHandler(this.changeTextAlignment);
                    return;
                case 113:
                    this.ModeRadioFourth = ((System.Windows.Controls.RadioButton)(target));
                    this.ModeRadioFourth.Checked += new System.Windows.RoutedEventHandler(this.changeTextAlignment);
                    return;
                case 114:
                    this.TwentyThirdButton = ((System.Windows.Controls.Button)(target));
                    this.TwentyThirdButton.Click += new System.Windows.RoutedEventHandler(this.changeTextColor);
                    return;
                case 115:
                    this.ColorSwatch = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 116:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.sizeToFitSelectedText);
                    return;
                case 117:
                    this.OpacitySlider = ((System.Windows.Controls.Slider)(target));
                    this.OpacitySlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.textOpacityChanged);
                    return;
                case 118:
                    this.ScalePanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 119:
                    this.SeventhCheckBoxB = ((System.Windows.Controls.CheckBox)(target));
                    this.SeventhCheckBoxB.Checked += new System.Windows.RoutedEventHandler(this.changeTextDrawShadow);
                    this.SeventhCheckBoxB.Unchecked += new System.Windows.RoutedEventHandler(this.changeTextDrawShadow);
                    return;
                case 120:
                    this.EighthSlider = ((System.Windows.Controls.Slider)(target));
                    this.EighthSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeTextShadowXOffset);
                    return;
                case 121:
                    this.GreenSlider = ((System.Windows.Controls.Slider)(target));
                    this.GreenSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeTextShadowYOffset);
                    return;
                case 122:
                    this.BlueSlider = ((System.Windows.Controls.Slider)(target));
                    this.BlueSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeTextShadowBlur);
                    return;
                case 123:
                    this.ColorPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 124:
                    this.EighteenthPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 125:
                    this.EleventhSlider = ((System.Windows.Controls.Slider)(target));
                    this.EleventhSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.textBackgroundOpacityChanged);
                    return;
                case 126:
                    this.TwentyFourthButton = ((System.Windows.Controls.Button)(target));
                    this.TwentyFourthButton.Click += new System.Windows.RoutedEventHandler(this.changeTextBackgroundColor);
                    return;
                case 127:
                    this.FifthRectangle = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 128:
                    this.MarginPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 129:
                    this.SixthLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 130:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.rotateTextAntiClockwise);
                    return;
                case 131:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.rotateTextClockwise);
                    return;
                case 132:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.rotateTextTo0);
                    return;
                case 133:
                    this.ZoomBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 134:
                    this.FirstButton2 = ((System.Windows.Controls.Button)(target));
                    this.FirstButton2.Click += new System.Windows.RoutedEventHandler(this.shuffle);
                    return;
                case 135:
                    this.SecondButton = ((System.Windows.Controls.Button)(target));
                    this.SecondButton.Click += new System.Windows.RoutedEventHandler(this.shuffleAroundCenterPictureButton_Click);
                    return;
                case 136:
                    this.ThirdButton = ((System.Windows.Controls.Button)(target));
                    this.ThirdButton.Click += new System.Windows.RoutedEventHandler(this.shuffleInPlace);
                    return;
                case 137:
                    this.FourthButton2 = ((System.Windows.Controls.Button)(target));
                    this.FourthButton2.Click += new System.Windows.RoutedEventHandler(this.spreadout);
                    return;
                case 138:
                    this.FifthButton2 = ((System.Windows.Controls.Button)(target));
                    this.FifthButton2.Click += new System.Windows.RoutedEventHandler(this.spreadoutToGrid);
                    return;
                case 139:
                    this.SixthButton2 = ((System.Windows.Controls.Button)(target));
                    this.SixthButton2.Click += new System.Windows.RoutedEventHandler(this.spreadoutToMosaic);
                    return;
                case 140:
                    this.SeventhButton = ((System.Windows.Controls.Button)(target));
                    this.SeventhButton.Click += new System.Windows.RoutedEventHandler(this.mosaicBestFit);
                    return;
                case 141:
                    this.EighthButton = ((System.Windows.Controls.Button)(target));
                    this.EighthButton.Click += new System.Windows.RoutedEventHandler(this.increaseAllInSize);
                    return;
                case 142:
                    this.NinthButton = ((System.Windows.Controls.Button)(target));
                    this.NinthButton.Click += new System.Windows.RoutedEventHandler(this.decreaseAllInSize);
                    return;
                case 143:
                    this.TenthButton = ((System.Windows.Controls.Button)(target));
                    this.TenthButton.Click += new System.Windows.RoutedEventHandler(this.equateAllInSize);
                    return;
                case 144:
                    this.EleventhButton = ((System.Windows.Controls.Button)(target));
                    this.EleventhButton.Click += new System.Windows.RoutedEventHandler(this.setAllRotationsZero);
                    return;
                case 145:
                    this.FirstComboBox2 = ((System.Windows.Controls.ComboBox)(target));
                    this.FirstComboBox2.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.shapeChangeAll_SelectionChanged);
                    return;
                case 146:
                    this.SecondComboBox2 = ((System.Windows.Controls.ComboBox)(target));
                    this.SecondComboBox2.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.sort_SelectionChanged);
                    return;
                case 147:
                    this.EighthComboBox = ((System.Windows.Controls.ComboBox)(target));
                    this.EighthComboBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.makeCenterLargerOrSmallerComboBox_SelectionChanged);
                    return;
                case 148:
                    this.ThirtySixthButton = ((System.Windows.Controls.Button)(target));
                    this.ThirtySixthButton.Click += new System.Windows.RoutedEventHandler(this.removeSelectedPictureOrText);
                    return;
                case 149:
                    this.ThirteenthButton = ((System.Windows.Controls.Button)(target));
                    this.ThirteenthButton.Click += new System.Windows.RoutedEventHandler(this.pickPictureForSelectedPosition);
                    return;
                case 150:
                    this.FourteenthButton = ((System.Windows.Controls.Button)(target));
                    this.FourteenthButton.Click += new System.Windows.RoutedEventHandler(this.cropSelected);
                    return;
                case 151:
                    this.FifteenthButton2 = ((System.Windows.Controls.Button)(target));
                    this.FifteenthButton2.Click += new System.Windows.RoutedEventHandler(this.setSelectedPictureAsCenterPictureButton_Click);
                    return;
                case 152:
                    this.FortiethButton = ((System.Windows.Controls.Button)(target));
                    this.FortiethButton.Click += new System.Windows.RoutedEventHandler(this.splitSelectedAlongWidth);
                    return;
                case 153:
                    this.FortyFirstButton = ((System.Windows.Controls.Button)(target));
                    this.FortyFirstButton.Click += new System.Windows.RoutedEventHandler(this.splitSelectedAlongHeight);
                    return;
                case 154:
                    this.FourthComboBox = ((System.Windows.Controls.ComboBox)(target));
                    this.FourthComboBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.mergeCells_SelectionChanged);
                    return;
                case 155:
                    this.FifthComboItem = ((System.Windows.Controls.ComboBoxItem)(target));
                    return;
                case 156:
                    this.SixthComboItem = ((System.Windows.Controls.ComboBoxItem)(target));
                    return;
                case 157:
                    this.SeventhComboItem = ((System.Windows.Controls.ComboBoxItem)(target));
                    return;
                case 158:
                    this.EighthComboItem = ((System.Windows.Controls.ComboBoxItem)(target));
                    return;
                case 159:
                    this.EighteenthButton = ((System.Windows.Controls.Button)(target));
                    this.EighteenthButton.Click += new System.Windows.RoutedEventHandler(this.moveSelectedPictureUp);
                    return;
                case 160:
                    this.FortyThirdButton = ((System.Windows.Controls.Button)(target));
                    this.FortyThirdButton.Click += new System.Windows.RoutedEventHandler(this.moveSelectedPictureDown);
                    return;
                case 161:
                    this.FortyFourthButton = ((System.Windows.Controls.Button)(target));
                    this.FortyFourthButton.Click += new System.Windows.RoutedEventHandler(this.increaseSelectedInSize);
                    return;
                case 162:
                    this.FortyFifthButton = ((System.Windows.Controls.Button)(target));
                    this.FortyFifthButton.Click += new System.Windows.RoutedEventHandler(this.decreaseSelectedInSize);
                    return;
                case 163:
                    this.FortySixthButton = ((System.Windows.Controls.Button)(target));
                    this.FortySixthButton.Click += new System.Windows.RoutedEventHandler(this.rotateSelectedToZero);
                    return;
                case 164:
                    this.FortySeventhButton = ((System.Windows.Controls.Button)(target));
                    this.FortySeventhButton.Click += new System.Windows.RoutedEventHandler(this.rotateSelectedAntiClockwise);
                    return;
                case 165:
                    this.FortyEighthButton = ((System.Windows.Controls.Button)(target));
                    this.FortyEighthButton.Click += new System.Windows.RoutedEventHandler(this.rotateSelectedClockwise);
                    return;
                case 166:
                    this.FifthComboBox2 = ((System.Windows.Controls.ComboBox)(target));
                    this.FifthComboBox2.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.shapeChangeSelected_SelectionChanged);
                    return;
                case 167:
                    this.ZoomFrameBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 168:
                    this.ZoomController = ((App.Layout.PreviewHost)(target));
                    return;
                case 169:
                    this.ZoomGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 170:
                    this.ZoomCloseButton = ((System.Windows.Controls.Button)(target));
                    this.ZoomCloseButton.Click += new System.Windows.RoutedEventHandler(this.closeZoomView);
                    return;
                case 171:
                    this.ZoomHost = ((App.Layout.ThumbnailHost)(target));
                    return;
                case 172:
                    this.ZoomSlider = ((System.Windows.Controls.Slider)(target));
                    this.ZoomSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.zoomerZoomView);
                    return;
                case 173:
                    this.ZoomViewBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 174:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ExportAsCmdExecuted);
                    return;
                case 175:
                    this.ShowHeaderCheckBox = ((System.Windows.Controls.CheckBox)(target));
                    this.ShowHeaderCheckBox.Checked += new System.Windows.RoutedEventHandler(this.changeLockPictures);
                    this.ShowHeaderCheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.changeLockPictures);
                    return;
                case 176:
                    this.ShowFooterCheckBox = ((System.Windows.Controls.CheckBox)(target));
                    this.ShowFooterCheckBox.Checked += new System.Windows.RoutedEventHandler(this.changeLockText);
                    this.ShowFooterCheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.changeLockText);
                    return;
                case 177:
                    this.ZoomButton = ((System.Windows.Controls.Button)(target));
                    this.ZoomButton.Click += new System.Windows.RoutedEventHandler(this.PurchaseZalvoLio_Click);
                    return;
                case 178:
                    this.StatusBar = ((System.Windows.Controls.Primitives.StatusBar)(target));
                    return;
                case 179:
                    this.ProgressBar = ((System.Windows.Controls.ProgressBar)(target));
                    return;
                case 180:
                    this.statusLabel = ((System.Windows.Controls.Label)(target));
                    return;
                default:
                    this.isClosing = ConstantTable.Get(6676) != 0;
                    return;
            }
        }
    }
}
