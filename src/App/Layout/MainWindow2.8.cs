/*
 * Event handlers for a WPF window that edit the current layout and its text entries. Each handler
 * does nothing while isLoading is set. Otherwise it records a history entry with two flags and a
 * label, changes the layout or the current PageItem, and calls ZoomController.Pop. The layout and
 * color handlers then call RefreshView2, disableImpossibleActionButtons and ApplyControlStates in
 * that order. The text, text size and shadow handlers stop after Pop or the property change.
 * Several handlers cast layout to CellGrid, JustifiedGalleryLayout or GridLayout, so they assume
 * that layout type is the active one.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ColorPickerControl;

// all UI helper methods
namespace App.Layout
{
  public partial class MainWindow2 : Window
  {
    private void increaseColumnCount(object sender, RoutedEventArgs e)
    {
      // While isLoading is set the handler returns, so no history entry is recorded and the layout
      // is left unchanged.
      if (isLoading) return;

      // The Title comparison guards the CellGrid casts below. For any other layout, only the
      // refresh calls after the block run.
      if (layout.Title == StringTable.GetString(10671))
      {
        // History is recorded before the column count changes.
        RecordHistory(ConstantTable.GetInt32(4544) != 0, ConstantTable.GetInt32(4548) != 0,
          StringTable.GetString(14615));

        // The step comes from ConstantTable. If it reads 1, a grid with 3 columns is set to 4.
        int cii = ((CellGrid)layout).ColumnCount + ConstantTable.GetInt32(4552);

        ((CellGrid)layout).SetColumnCount(cii);

        ZoomController.Pop();

        // Both labels read the counts back from the grid rather than using cii, so they show
        // whatever SetColumnCount stored.
        FourthLabel.Content = Convert.ToString(((CellGrid)layout).RowCount);
        columnCountLabel.Content = Convert.ToString(((CellGrid)layout).ColumnCount);
      }
      // These refresh calls run whether or not the Title check passed.
      RefreshView2();
      disableImpossibleActionButtons();
      ApplyControlStates();
    }

    private void decreaseColumnCount(object sender, RoutedEventArgs e)
    {
      if (isLoading) return;

      if (layout.Title == StringTable.GetString(10671))
      {
        RecordHistory(ConstantTable.GetInt32(4556) != 0, ConstantTable.GetInt32(4560) != 0,
          StringTable.GetString(14654));

        // The new count is the current count minus a configured step. Any range limit is left to
        // SetColumnCount.
        int cii = ((CellGrid)layout).ColumnCount - ConstantTable.GetInt32(4564);

        ((CellGrid)layout).SetColumnCount(cii);

        ZoomController.Pop();

        FourthLabel.Content = Convert.ToString(((CellGrid)layout).RowCount);
        columnCountLabel.Content = Convert.ToString(((CellGrid)layout).ColumnCount);
      }
      RefreshView2();
      disableImpossibleActionButtons();
      ApplyControlStates();
    }

    /// <summary>
    /// The cast requires layout to be a JustifiedGalleryLayout. With any other type it throws
    /// InvalidCastException after history has been recorded.
    /// </summary>
    private void shuffleAroundCenterPictureButton_Click(object sender, RoutedEventArgs e)
    {
      if (isLoading) return;

      RecordHistory(ConstantTable.GetInt32(4632) != 0, ConstantTable.GetInt32(4636) != 0,
          StringTable.GetString(14792));

      ((JustifiedGalleryLayout)layout).ArrangeTrailing();

      ZoomController.Pop();

      RefreshView2();
      disableImpossibleActionButtons();
      ApplyControlStates();
    }

    private void setSelectedPictureAsCenterPictureButton_Click(object sender, RoutedEventArgs e)
    {
      if (isLoading) return;

      RecordHistory(ConstantTable.GetInt32(4640) != 0, ConstantTable.GetInt32(4644) != 0,
          StringTable.GetString(14869));

      ((JustifiedGalleryLayout)layout).RefreshSelection();

      ZoomController.Pop();

      RefreshView2();
      disableImpossibleActionButtons();
      ApplyControlStates();
    }

    private void makeCenterLargerOrSmallerComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (isLoading) return;

      // The handler continues only if SelectedIndex equals one of six configured values. Any other
      // index returns before history is recorded.
      if ( (EighthComboBox.SelectedIndex != ConstantTable.GetInt32(4648)) &&
           (EighthComboBox.SelectedIndex != ConstantTable.GetInt32(4652)) &&
           (EighthComboBox.SelectedIndex != ConstantTable.GetInt32(4656)) &&
           (EighthComboBox.SelectedIndex != ConstantTable.GetInt32(4660)) &&
           (EighthComboBox.SelectedIndex != ConstantTable.GetInt32(4664)) &&
           (EighthComboBox.SelectedIndex != ConstantTable.GetInt32(4668)) ) return;

      // The raw SelectedIndex is passed to SetAnchor, so the combo box item order must match the
      // anchor values SetAnchor accepts.
      RecordHistory(ConstantTable.GetInt32(4672) != 0, ConstantTable.GetInt32(4676) != 0,
          StringTable.GetString(14960));

      ((JustifiedGalleryLayout)layout).SetAnchor(EighthComboBox.SelectedIndex);

      ZoomController.Pop();

      RefreshView2();
      disableImpossibleActionButtons();
      ApplyControlStates();
    }

    private void increaseHexagonPositions(object sender, RoutedEventArgs e)
    {
      if (isLoading) return;

      // These two handlers cast layout to GridLayout. One calls Arrange and the other calls Refit,
      // each after recording history.
      RecordHistory(ConstantTable.GetInt32(4680) != 0, ConstantTable.GetInt32(4684) != 0,
          StringTable.GetString(15061));

      ((GridLayout)layout).Arrange();
      ZoomController.Pop();

      RefreshView2();
      disableImpossibleActionButtons();
      ApplyControlStates();
    }

    private void decreaseHexagonPositions(object sender, RoutedEventArgs e)
    {
      if (isLoading) return;

      RecordHistory(ConstantTable.GetInt32(4688) != 0, ConstantTable.GetInt32(4692) != 0,
          StringTable.GetString(15110));

      ((GridLayout)layout).Refit();
      ZoomController.Pop();

      RefreshView2();
      disableImpossibleActionButtons();
      ApplyControlStates();
    }

    private void changeExtendedGridShape(object sender, SelectionChangedEventArgs e)
    {
      if (isLoading) return;

      // Indices below a configured minimum are ignored.
      if (ThirdComboBox.SelectedIndex < ConstantTable.GetInt32(4696)) return;

      // An index equal to GetModeCount() is ignored, so the entry at that position never triggers
      // a mode change.
      if (ThirdComboBox.SelectedIndex == ((GridLayout)layout).GetModeCount()) return;

      RecordHistory(ConstantTable.GetInt32(4700) != 0, ConstantTable.GetInt32(4704) != 0,
          StringTable.GetString(15159));

      // Index 0 maps to Rhombus, and the other indices are matched against OptionCode integer
      // values. For example, an index equal to (int)OptionCode.Trapezoid selects Trapezoid. An
      // index matching none of them still records history and refreshes the view, but SetMode is
      // not called.
      if (ThirdComboBox.SelectedIndex == 0)
      {
        ((GridLayout)layout).SetMode(OptionCode.Rhombus);
      }
      else if (ThirdComboBox.SelectedIndex == (int)OptionCode.Arrangement1)
      {
        ((GridLayout)layout).SetMode(OptionCode.Arrangement1);
      }
      else if (ThirdComboBox.SelectedIndex == (int)OptionCode.Trapezoid)
      {
        ((GridLayout)layout).SetMode(OptionCode.Trapezoid);
      }
      else if (ThirdComboBox.SelectedIndex == (int)OptionCode.Triangle)
      {
        ((GridLayout)layout).SetMode(OptionCode.Triangle);
      }
      else if (ThirdComboBox.SelectedIndex == (int)OptionCode.Arrangement2)
      {
        ((GridLayout)layout).SetMode(OptionCode.Arrangement2);
      }

      ZoomController.Pop();

      RefreshView2();
      disableImpossibleActionButtons();
      ApplyControlStates();
    }

    private void addTextButton_Click(object sender, RoutedEventArgs e)
    {
      if (isLoading) return;

      RecordHistory(ConstantTable.GetInt32(4744) != 0, ConstantTable.GetInt32(4748) != 0,
          StringTable.GetString(15206));
      // LogTextBox gets focus after the page is added, so typing goes into the content box.
      layout.AddPage();
      LogTextBox.Focus();
      ZoomController.Pop();

      RefreshView2();
      disableImpossibleActionButtons();
      ApplyControlStates();
    }

    private void makeTextCopyButton_Click(object sender, RoutedEventArgs e)
    {
      if (isLoading) return;

      // With no current entry there is nothing to copy, so the handler returns before recording
      // history.
      PageItem t = layout.CurrentEntry();
      if (t == null) return;

      RecordHistory(ConstantTable.GetInt32(4752) != 0, ConstantTable.GetInt32(4756) != 0,
          StringTable.GetString(15245));
      layout.DuplicateCurrentPage();
      LogTextBox.Focus();
      ZoomController.Pop();

      RefreshView2();
      disableImpossibleActionButtons();
      ApplyControlStates();
    }

    private void deleteSelectedTextButton_Click(object sender, RoutedEventArgs e)
    {
      if (isLoading) return;

      // Removal is skipped when there is no current entry.
      PageItem t = layout.CurrentEntry();
      if (t == null) return;

      RecordHistory(ConstantTable.GetInt32(4760) != 0, ConstantTable.GetInt32(4764) != 0,
          StringTable.GetString(15245));
      layout.RemoveCurrentPage();
      ZoomController.Pop();

      RefreshView2();
      disableImpossibleActionButtons();
      ApplyControlStates();
    }

    private void sizeToFitSelectedText(object sender, RoutedEventArgs e)
    {
      if (isLoading) return;

      PageItem t = layout.CurrentEntry();
      // UpdateLayout runs only when an entry is selected.
      if (t == null) return;

      RecordHistory(ConstantTable.GetInt32(4768) != 0, ConstantTable.GetInt32(4772) != 0,
          StringTable.GetString(15294));
      layout.UpdateLayout();
      ZoomController.Pop();

      RefreshView2();
      disableImpossibleActionButtons();
      ApplyControlStates();
    }


    /// <summary>
    /// Each text change on the current entry records history and copies the whole LogTextBox text
    /// into TextToWriteAsIs. ZoomController.Pop runs even when there is no current entry. The view
    /// refresh calls are not made here.
    /// </summary>
    private void contentTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      if (isLoading) return;

      PageItem t = layout.CurrentEntry();
      if (t != null)
      {
        RecordHistory(ConstantTable.GetInt32(4776) != 0, ConstantTable.GetInt32(4780) != 0,
            StringTable.GetString(15337));
        t.TextToWriteAsIs = LogTextBox.Text;
      }
      ZoomController.Pop();
    }

    private void textSizeComboBox_TextChanged(object sender, RoutedEventArgs e)
    {
      if (isLoading) return;

      PageItem t = layout.CurrentEntry();
      if (t != null)
      {
        double old = t.SizeOfTextInDisplayHeightProportion;
        string s = FifthComboBox.Text;
        double val = ConstantTable.GetDouble(4840);

        try { val = Convert.ToDouble(s.Trim()); }
        catch (Exception) { }

        // The size is applied only if it exceeds a configured minimum and differs from the current
        // value. Re-entering the same size therefore adds no history entry.
        if (val > ConstantTable.GetDouble(4848) && val != old)
        {
          RecordHistory(ConstantTable.GetInt32(4856) != 0, ConstantTable.GetInt32(4860) != 0,
              StringTable.GetString(15429));
          t.SizeOfTextInDisplayHeightProportion =  val;
          ZoomController.Pop();
        }
      }
    }
    private void changeTextColor(object sender, RoutedEventArgs e)
    {
      if (isLoading) return;

      PageItem t = layout.CurrentEntry();
      if (t != null)
      {
        // The dialog opens with the entry's current color and is owned by this window. ShowDialog
        // returns a nullable bool.
        var mcw = new ColorPickerDialog();
        mcw.Color = t.TextColor;
        mcw.Owner = this;
        bool? b = mcw.ShowDialog();

        if (b.HasValue)
        {
          // Only an explicit true result applies the color. Cancelling or closing the dialog
          // leaves the entry unchanged.
          if (b.Value == true)
          {
            RecordHistory(ConstantTable.GetInt32(4864) != 0, ConstantTable.GetInt32(4868) != 0,
                StringTable.GetString(15486));
            t.TextColor = mcw.Color;
            ZoomController.Pop();
            // The swatch is refilled from the stored color so it matches the entry.
            ColorSwatch.Fill = new SolidColorBrush(t.TextColor);

            RefreshView2();
            disableImpossibleActionButtons();
            ApplyControlStates();
          }
        }
      }
    }

    private void changeTextShadowXOffset(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      if (isLoading) return;

      PageItem t = layout.CurrentEntry();
      if (t != null)
      {
        RecordHistory(ConstantTable.GetInt32(4888) != 0, ConstantTable.GetInt32(4892) != 0,
            StringTable.GetString(15558));
        // Each value change recorded while an entry is selected adds a history entry, so dragging
        // the slider can record many steps.
        t.TextShadowOffset = EighthSlider.Value;
        ZoomController.Pop();
      }
    }
  }
}
