/*
 * Event handlers for a window that edits a `layout` object. Most handlers return early while
 * `isLoading` is set. Otherwise they call `RecordHistory` with two flags and a table string before
 * changing `layout`, then pass `ZoomController` to `Holder70`. Dialog, picture and gallery
 * handlers also finish with `RefreshView2`, `UpdatePreview` and `ApplyControlStates`, in that
 * order. Slider handlers copy one slider value into one `layout` property and stop after
 * `Holder70`.
 */
namespace App.Layout
{
	public partial class MainWindow2 : System.Windows.Window, System.Windows.Markup.IComponentConnector
	{
		private void changeBackgroundColor(object sender, System.Windows.RoutedEventArgs e)
		{
			if (isLoading)
			{
				return;
			}
			// History is recorded before the dialog opens, so a cancelled dialog still leaves an
			// entry.
			RecordHistory(ConstantTable.GetInt(3612) != 0, ConstantTable.GetInt(3616) != 0, StringTable.GetString(12442));
			SingletonHolder93.Invoke(PreviewImage, null);
			ColorPickerControl.ColorPickerDialog dialog = ServiceHolder88.Call();
			// The picker starts at the current background color.
			ServiceHolder46.Invoke(dialog, layout.BackgroundColor);
			InstanceHolder050.Invoke(dialog, this);
			System.Nullable<bool> result = ServiceHolder107.Invoke(dialog);
			// The color is applied only when both helper checks on the nullable dialog result
			// pass. The refresh calls below run either way.
			if (StaticHolder66.Call(ref result))
			{
				if (ServiceHolder09.Call(ref result))
				{
					layout.BackgroundColor = StaticHolder31.Invoke(dialog);
					// Applying a new background color also resets `IsLocked` to a table flag.
					layout.IsLocked = ConstantTable.GetInt(3620) != 0;
					Holder70.Invoke(ZoomController);
					// `ThirdRectangle` is updated from the converted new color.
					SingletonHolder66.Invoke(ThirdRectangle, InstanceHolder21.Call(layout.BackgroundColor));
				}
			}
			RefreshView2();
			UpdatePreview();
			ApplyControlStates();
		}

		private void changeBorderColor(object sender, System.Windows.RoutedEventArgs e)
		{
			if (isLoading)
			{
				return;
			}
			RecordHistory(ConstantTable.GetInt(3624) != 0, ConstantTable.GetInt(3628) != 0, StringTable.GetString(12485));
			ColorPickerControl.ColorPickerDialog dialog = ServiceHolder88.Call();
			ServiceHolder46.Invoke(dialog, layout.BorderColor);
			InstanceHolder050.Invoke(dialog, this);
			System.Nullable<bool> result = ServiceHolder107.Invoke(dialog);
			// The same double check as the background handler. On success, the new border color is
			// pushed to both `FirstRectangle` and `SecondRectangle`.
			if (StaticHolder66.Call(ref result))
			{
				if (ServiceHolder09.Call(ref result))
				{
					layout.BorderColor = StaticHolder31.Invoke(dialog);
					Holder70.Invoke(ZoomController);
					SingletonHolder66.Invoke(FirstRectangle, InstanceHolder21.Call(layout.BorderColor));
					SingletonHolder66.Invoke(SecondRectangle, InstanceHolder21.Call(layout.BorderColor));
				}
			}
			RefreshView2();
			UpdatePreview();
			ApplyControlStates();
		}

		private void cropBackgroundPhoto(object sender, System.Windows.RoutedEventArgs e)
		{
			if (isLoading)
			{
				return;
			}
			// Records no history and does no refresh. It only calls `layout.Export`.
			layout.Export();
		}

		public void AddPicture(string path, int position)
		{
			// If the load returns null, the method does nothing: no history entry, no insert, no
			// refresh.
			System.Windows.Media.Imaging.BitmapImage bitmap = Logger.LoadImage(path, ConstantTable.GetInt(3716) != 0, ConstantTable.GetInt(3720));
			if ((object)bitmap != null)
			{
				RecordHistory(ConstantTable.GetInt(3724) != 0, ConstantTable.GetInt(3728) != 0, StringTable.GetString(12635));
				layout.InsertPage(path, bitmap, position);
				// The image list is rebuilt after the insert and before the zoom and preview
				// refresh.
				RefreshImageList();
				Holder70.Invoke(ZoomController);
				RefreshView2();
				UpdatePreview();
				ApplyControlStates();
			}
		}

		private void changeSpacing(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			if (isLoading)
			{
				return;
			}
			RecordHistory(ConstantTable.GetInt(3732) != 0, ConstantTable.GetInt(3736) != 0, StringTable.GetString(12658));
			// Slider handlers skip the full refresh chain. They update one property and notify
			// `ZoomController`.
			layout.OffsetX = Holder44.Invoke(FirstSlider);
			Holder70.Invoke(ZoomController);
		}

		private void changeBorderWidth(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			if (isLoading)
			{
				return;
			}
			RecordHistory(ConstantTable.GetInt(3740) != 0, ConstantTable.GetInt(3744) != 0, StringTable.GetString(12685));
			layout.OffsetX = Holder44.Invoke(FourthSlider);
			Holder70.Invoke(ZoomController);
		}

		private void changeStrokeWidth(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			if (isLoading)
			{
				return;
			}
			RecordHistory(ConstantTable.GetInt(3748) != 0, ConstantTable.GetInt(3752) != 0, StringTable.GetString(12720));
			layout.OffsetY = Holder44.Invoke(ThirdSlider);
			Holder70.Invoke(ZoomController);
		}

		private void changeCornerRadius(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			if (isLoading)
			{
				return;
			}
			RecordHistory(ConstantTable.GetInt(3756) != 0, ConstantTable.GetInt(3760) != 0, StringTable.GetString(12755));
			layout.Opacity = Holder44.Invoke(SecondSlider);
			Holder70.Invoke(ZoomController);
		}

		private void changeShadowXOffset(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			if (isLoading)
			{
				return;
			}
			RecordHistory(ConstantTable.GetInt(3816) != 0, ConstantTable.GetInt(3820) != 0, StringTable.GetString(12860));
			layout.Left = Holder44.Invoke(FifthSlider);
			Holder70.Invoke(ZoomController);
		}

		private void changeShadowYOffset(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			if (isLoading)
			{
				return;
			}
			RecordHistory(ConstantTable.GetInt(3824) != 0, ConstantTable.GetInt(3828) != 0, StringTable.GetString(12899));
			layout.MinWidth = Holder44.Invoke(SixthSlider);
			Holder70.Invoke(ZoomController);
		}

		private void changeShadowBlur(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			if (isLoading)
			{
				return;
			}
			RecordHistory(ConstantTable.GetInt(3832) != 0, ConstantTable.GetInt(3836) != 0, StringTable.GetString(12938));
			layout.Margin = Holder44.Invoke(SeventhSlider);
			Holder70.Invoke(ZoomController);
		}

		private void changeCollageSize(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (isLoading)
			{
				return;
			}
			// Indexes below the table threshold are ignored, for example when nothing is selected
			// in the box.
			if (Holder30.Invoke(SecondComboBox) < ConstantTable.GetInt(3868))
			{
				return;
			}
			// The preset is looked up in `collageSizes` by the combo box's selected index, so the
			// two must stay in the same order.
			ExportPreset preset = (ExportPreset)StaticHolder65.Invoke(collageSizes, Holder30.Invoke(SecondComboBox));
			// A placeholder entry opens the custom size dialog instead of applying a preset. This
			// path records no history.
			if (preset.IsPlaceholder)
			{
				ShowCustomSizeDialog();
				return;
			}
			ApplyCollageSize(preset);
		}

		private void setCustomSize(object sender, System.Windows.RoutedEventArgs e)
		{
			if (isLoading)
			{
				return;
			}
			ShowCustomSizeDialog();
		}

		private void ShowCustomSizeDialog()
		{
			// The dialog is built from the layout's three tick values.
			MainWindow dialog = new MainWindow(layout.LastTicks, layout.CreatedTicks, layout.AccessedTicks);
			InstanceHolder050.Invoke(dialog, this);
			System.Nullable<bool> result = ServiceHolder107.Invoke(dialog);
			bool expected = ConstantTable.GetInt(3872) != 0;
			// If `InstanceHolder31`'s result equals `expected`, the test becomes whether
			// `StaticHolder66`'s result, as 0 or 1, matches table value 3880. Otherwise table
			// value 3876 decides. The view is refreshed only when the chosen value is nonzero.
			if ((InstanceHolder31.Call(ref result) == expected ? (StaticHolder66.Call(ref result) ? 1 : 0) == ConstantTable.GetInt(3880) ? 1 : 0 : ConstantTable.GetInt(3876)) != 0)
			{
				RefreshView2();
				UpdatePreview();
				ApplyControlStates();
			}
		}

		public void ApplyCollageSize(ExportPreset preset)
		{
			RecordHistory(ConstantTable.GetInt(3884) != 0, ConstantTable.GetInt(3888) != 0, StringTable.GetString(13028));
			// `CreatedTicks` is saved before `RestoreState` replaces it, so the old and new values
			// can be compared to scale `Mode`.
			double previousValue = layout.CreatedTicks;
			layout.RestoreState(preset);
			if (layout.Mode > ConstantTable.GetInt(3892))
			{
				if (layout.IsCached)
				{
					// The cast truncates the ratio term to an int before multiplying. A term below
					// 1 therefore drives `Mode` to 0, and the check below then resets it to a
					// table value.
					layout.Mode *= (int)(layout.CreatedTicks * ConstantTable.GetDouble(3896) / previousValue);
					if (layout.Mode <= ConstantTable.GetInt(3904))
					{
						layout.Mode = ConstantTable.GetInt(3908);
					}
				}
			}
			Holder70.Invoke(ZoomController);
			// Unlike most handlers, this one also calls `RefreshView` before `RefreshView2`.
			RefreshView();
			RefreshView2();
			UpdatePreview();
			ApplyControlStates();
		}

		private void removeSelectedPictureOrText(object sender, System.Windows.RoutedEventArgs e)
		{
			if (isLoading)
			{
				return;
			}
			RecordHistory(ConstantTable.GetInt(3912) != 0, ConstantTable.GetInt(3916) != 0, StringTable.GetString(13067));
			layout.Stop();
			// The image list is rebuilt after `layout.Stop` runs, before the view refresh.
			RefreshImageList();
			Holder70.Invoke(ZoomController);
			RefreshView2();
			UpdatePreview();
			ApplyControlStates();
		}

		public void RefreshCollageSizeLabel()
		{
			// `FirstLabel` is set from `ServiceHolder135`, which combines a value derived from
			// `layout.Items` with a table string.
			Holder22.Invoke(FirstLabel, ServiceHolder135.Call((object)StaticHolder10.Invoke(layout.Items), StringTable.GetString(13122)));
		}

		private void increaseImagePatternRowCount(object sender, System.Windows.RoutedEventArgs e)
		{
			if (isLoading)
			{
				return;
			}
			// The change and its history entry happen only when `Mode` exceeds the threshold and
			// `layout.IsCached` is true. Otherwise the click is ignored.
			if (layout.Mode > ConstantTable.GetInt(3920) && layout.IsCached)
			{
				RecordHistory(ConstantTable.GetInt(3924) != 0, ConstantTable.GetInt(3928) != 0, StringTable.GetString(13141));
				// `RefreshView` runs before the zoom and preview refresh, as in
				// `ApplyCollageSize`.
				layout.Mode = layout.Mode + ConstantTable.GetInt(3932);
				RefreshView();
				Holder70.Invoke(ZoomController);
				RefreshView2();
				UpdatePreview();
				ApplyControlStates();
			}
		}

		private void decreaseImagePatternRowCount(object sender, System.Windows.RoutedEventArgs e)
		{
			if (isLoading)
			{
				return;
			}
			// Same guard as the increase handler: history is recorded only when `Mode` is above
			// the threshold and the layout is cached.
			if (layout.Mode > ConstantTable.GetInt(3936))
			{
				if (layout.IsCached)
				{
					RecordHistory(ConstantTable.GetInt(3940) != 0, ConstantTable.GetInt(3944) != 0, StringTable.GetString(13198));
					layout.Mode = layout.Mode - ConstantTable.GetInt(3948);
					RefreshView();
					Holder70.Invoke(ZoomController);
					RefreshView2();
					UpdatePreview();
					ApplyControlStates();
				}
			}
		}

		private void pickPictureForSelectedPosition(object sender, System.Windows.RoutedEventArgs e)
		{
			if (isLoading)
			{
				return;
			}
			// An `ActiveElement` below the threshold means no position is acted on.
			if (layout.ActiveElement >= ConstantTable.GetInt(3952))
			{
				PickPictureForPosition(layout.ActiveElement);
			}
		}

		private void changeGalleryPhotoAlignment(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (isLoading)
			{
				return;
			}
			// Selections below the threshold are ignored before any history is recorded.
			if (Holder30.Invoke(FourthComboBox2) < ConstantTable.GetInt(4004))
			{
				return;
			}
			RecordHistory(ConstantTable.GetInt(4008) != 0, ConstantTable.GetInt(4012) != 0, StringTable.GetString(13397));
			((ThumbnailLayout)(object)layout).ItemAlignment = (ModeKind)Holder30.Invoke(FourthComboBox2);
			Holder70.Invoke(ZoomController);
			RefreshView2();
			UpdatePreview();
			ApplyControlStates();
		}

		private void increaseGalleryLineCount(object sender, System.Windows.RoutedEventArgs e)
		{
			if (isLoading)
			{
				return;
			}
			RecordHistory(ConstantTable.GetInt(4016) != 0, ConstantTable.GetInt(4020) != 0, StringTable.GetString(13452));
			((ThumbnailLayout)(object)layout).SettleItems();
			Holder70.Invoke(ZoomController);
			RefreshView2();
			UpdatePreview();
			ApplyControlStates();
		}

		private void decreaseGalleryLineCount(object sender, System.Windows.RoutedEventArgs e)
		{
			if (isLoading)
			{
				return;
			}
			RecordHistory(ConstantTable.GetInt(4024) != 0, ConstantTable.GetInt(4028) != 0, StringTable.GetString(13501));
			((ThumbnailLayout)(object)layout).PackGroups();
			Holder70.Invoke(ZoomController);
			RefreshView2();
			UpdatePreview();
			ApplyControlStates();
		}
	}
}
