/*
 * Part of the main window that exports the collage to a temporary image file, keeps the item list
 * in step with the current layout, and handles the list and layout commands. Handlers share the
 * `layout` field and return early while `isLoading` is set. Most commands call RecordHistory
 * before changing `layout`, then redraw through ZoomController.InvalidateVisual, RefreshView2,
 * RefreshControls and ApplyControlStates. changeCollageType builds a new CanvasTool from the
 * current one and installs it through ApplyLayout, which rebinds the tool and refreshes every
 * view.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace App.Layout {

public partial class MainWindow2 : Window {

  // Save the collage in a temporary location and return that
  // location.
  public string ExportCollage(int W, int H) {

    Logger.CurrDir();

    // The label taken from the status text picks the output format. One label is folded into
    // another, so both produce the same encoder and extension.
    string file = GetFileTypeLabel(statusText);
    if (file == StringTable.Get(11783)) {
      file = StringTable.Get(10401);
    }

    // A fresh GUID under a fixed subfolder of the temp directory makes every export path unique.
    // The extension is appended afterwards.
    string tmp_file = Path.Combine(Path.GetTempPath(), StringTable.Get(11844),
                                   Guid.NewGuid().ToString());

    // If the label matches none of the three formats, input_ext stays null. Concatenating null
    // adds nothing, so the path gets no extension.
    string input_ext = null;
    if (file == StringTable.Get(10401)) {
      input_ext = StringTable.Get(11901);
    } else if (file == StringTable.Get(10609)) {
      input_ext = StringTable.Get(11910);
    } else if (file == StringTable.Get(10637)) {
      input_ext = StringTable.Get(11919);
    }
    tmp_file = tmp_file + input_ext;

    FileStream fs = null;
    bool ret = true;
    // Any exception from rendering, opening or saving turns into a null return. The finally block
    // closes the stream on both success and failure.
    try {
      BitmapEncoder encoder = RenderToEncoder(file, ConstantTable.GetDouble(3320),
                              W, H,
                              true);
      fs = new FileStream(tmp_file, FileMode.Create);
      encoder.Save(fs);
      ret = true;
    } catch (Exception) {
      ret = false;
    } finally {
      if (fs != null) fs.Close();
    }

    Logger.CurrDir();
    // Callers must treat null as a failed export; otherwise they get the full temp path with its
    // extension.
    if (!ret) return null;

    return tmp_file;
  }

  /// <summary>
  /// Rebuilds the list from scratch in the order of layout.Items. Names with no cached image are
  /// skipped, so the list can be shorter than layout.Items.
  /// </summary>
  private void RefreshImageList() {

    ItemListBox.Items.Clear();
    if (layout != null) {
      if (layout.Items != null) {
        foreach (string name in layout.Items) {
          if (layout.ImageCache.ContainsKey(name)) {
            CollageItem item = new CollageItem();
            item.Label = Path.GetFileName(name);
            item.Thumbnail = layout.ImageCache[name];
            ItemListBox.Items.Add(item);
          }
        }
      }
    }
  }

  private void imageBrowser_Drop(object sender, System.Windows.DragEventArgs e) {
    if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop)) {
      // The `as` cast yields null when the data is not a string array. That case and an empty drop
      // are both ignored.
      string[] droppedFilePaths = e.Data.GetData(System.Windows.DataFormats.FileDrop, true)
                                  as string[];

      if (droppedFilePaths != null && droppedFilePaths.Length > 0)
        StartAddImages(droppedFilePaths);
    }
  }

  // Remove from the collage comp the indices referred to by the
  // selected images.
  private void removeImageButtonClicked(object sender, System.Windows.RoutedEventArgs e) {

    if (isLoading) return;

    // For each selected entry, every layout position whose cached image equals the entry's
    // thumbnail under `==` is collected. A thumbnail shared by two names therefore adds both
    // positions. Selecting two entries can add the same position twice.
    ArrayList indices = new ArrayList();
    for (int row = 0; row < ItemListBox.SelectedItems.Count; row++) {
      for (int col = 0; col < layout.Items.Count; col++) {
        if (((CollageItem)ItemListBox.SelectedItems[row]).Thumbnail ==
              layout.ImageCache[(string)layout.Items[col]])
          indices.Add(col);
      }
    }

    // The collected positions, possibly empty or repeated, are handed to LoadFileList as they are.
    LoadFileList(indices);
  }

  private void imageBrowser_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
    if (e.Key == Key.Delete) {
      // Delete reuses the remove handler with null sender and args, which that handler never
      // reads. Setting Handled stops the key from being processed further.
      removeImageButtonClicked(null, null);
      e.Handled = true;
    }
  }

  private void sortImageListAscending(object sender, System.Windows.RoutedEventArgs e) {
    if (isLoading) return;
    SortImages(true);
  }

  private void sortImageListDescending(object sender, System.Windows.RoutedEventArgs e) {
    if (isLoading) return;
    SortImages(false);
  }

  private void SortImages(bool isAscending) {

    // History is recorded before the order changes. Descending order is the ascending sort
    // reversed: with names b, A, c the sort gives A, b, c and the reverse gives c, b, A.
    RecordHistory(
        ConstantTable.GetInt(3416) != 0,
        ConstantTable.GetInt(3420) != 0,
        StringTable.Get(12147));
    layout.Items.Sort(new CaseInsensitiveComparer());

    if (!isAscending) layout.Items.Reverse();

    RefreshImageList();
  }

  // Toggle between collage types.
  private void changeCollageType(object sender, SelectionChangedEventArgs e) {

    if (isLoading) return;

    CanvasTool collage_folder;
    // Each branch fires only when the combo index matches and the current layout's Title differs
    // from that type's label. Reselecting the active type, or an index outside 0 to 7, returns
    // without recording history or building anything.
    if (FirstComboBox.SelectedIndex == 0 &&
        layout.Title != StringTable.Get(10680)) {
      RecordHistory(
          ConstantTable.GetInt(3424) != 0,
          ConstantTable.GetInt(3428) != 0,
          StringTable.Get(12174));
      collage_folder = new TreemapLayout();
    } else if (FirstComboBox.SelectedIndex == 1 &&
        layout.Title != StringTable.Get(10689)) {
      RecordHistory(
          ConstantTable.GetInt(3436) != 0,
          ConstantTable.GetInt(3440) != 0,
          StringTable.Get(12174));
      collage_folder = new TreemapSeries();
    } else if (FirstComboBox.SelectedIndex == 2 &&
        layout.Title != StringTable.Get(10671)) {
      RecordHistory(
          ConstantTable.GetInt(3448) != 0,
          ConstantTable.GetInt(3452) != 0,
          StringTable.Get(12174));
      collage_folder = new CellGrid();
    } else if (FirstComboBox.SelectedIndex == 3 &&
        layout.Title != StringTable.Get(10710)) {
      RecordHistory(
          ConstantTable.GetInt(3460) != 0,
          ConstantTable.GetInt(3464) != 0,
          StringTable.Get(12174));
      collage_folder = new FlowLayout();
    } else if (FirstComboBox.SelectedIndex == 4 &&
        layout.Title != StringTable.Get(10757)) {
      RecordHistory(
          ConstantTable.GetInt(3472) != 0,
          ConstantTable.GetInt(3476) != 0,
          StringTable.Get(12174));
      collage_folder = new JustifiedGalleryLayout();
    } else if (FirstComboBox.SelectedIndex == 5 &&
        layout.Title != StringTable.Get(10723)) {
      RecordHistory(
          ConstantTable.GetInt(3484) != 0,
          ConstantTable.GetInt(3488) != 0,
          StringTable.Get(12174));
      collage_folder = new ShapeEditor();
    } else if (FirstComboBox.SelectedIndex == 6 &&
        layout.Title != StringTable.Get(10742)) {
      RecordHistory(
          ConstantTable.GetInt(3496) != 0,
          ConstantTable.GetInt(3500) != 0,
          StringTable.Get(12174));
      collage_folder = new GridLayout();
    } else if (FirstComboBox.SelectedIndex == 7 &&
        layout.Title != StringTable.Get(10780)) {
      RecordHistory(
          ConstantTable.GetInt(3508) != 0,
          ConstantTable.GetInt(3512) != 0,
          StringTable.Get(12174));
      collage_folder = new ThumbnailLayout();
    } else return;

    // The new tool copies from the old layout, runs OnLoaded, and then receives the item names and
    // image cache, all before ApplyLayout swaps it in. Until then the old layout stays the active
    // one.
    collage_folder.CopyFrom(layout);
    collage_folder.OnLoaded();
    collage_folder.LoadItems(layout.Items, layout.ImageCache);
    ApplyLayout(collage_folder);
  }

  private void ApplyLayout(CanvasTool layoutHost) {

    // `layout` must be assigned before RefreshImageList, because that method and the refresh calls
    // after it read the field.
    layoutHost.ActiveTool = this;
    layout = layoutHost;
    RefreshImageList();
    UpdateControlVisibility();
    RefreshView2();
    RefreshControls();
    ApplyControlStates();
    RefreshView();
    ZoomController.InvalidateVisual();
  }

  private void mosaicBestFit(object sender, System.Windows.RoutedEventArgs e) {

    if (isLoading) return;

    RecordHistory(ConstantTable.GetInt(3516) != 0, ConstantTable.GetInt(3520) != 0,
                  StringTable.Get(12209));

    // These split and fit handlers cast the current layout to FlowLayout. With any other layout
    // type the cast throws InvalidCastException. The result of Layout is stored but not read here.
    bool haveIf = ((FlowLayout)layout).Layout();

    ZoomController.InvalidateVisual();
    RefreshView2();
    RefreshControls();
    ApplyControlStates();
  }

  private void todo(object sender, System.Windows.RoutedEventArgs e) {
  }

  // Re-draw the output after shuffling up the images.
  private void shuffle(object sender, System.Windows.RoutedEventArgs e) {

    if (isLoading) return;

    RecordHistory(ConstantTable.GetInt(3524) != 0, ConstantTable.GetInt(3528) != 0,
                  StringTable.Get(12236));

    // After the history entry, the selection is cleared and the views are redrawn in the same
    // order the other commands use.
    layout.ClearSelection();

    ZoomController.InvalidateVisual();
    RefreshView2();
    RefreshControls();
    ApplyControlStates();
  }

  private void splitSelectedAlongHeight(object sender, System.Windows.RoutedEventArgs e) {

    if (isLoading) return;

    RecordHistory(ConstantTable.GetInt(3532) != 0, ConstantTable.GetInt(3536) != 0,
                  StringTable.Get(12251));

    ((FlowLayout)layout).ApplyHorizontal();

    ZoomController.InvalidateVisual();
    RefreshView2();
    RefreshControls();
    ApplyControlStates();

  }

  private void splitSelectedAlongWidth(object sender, System.Windows.RoutedEventArgs e) {

    if (isLoading) return;

    RecordHistory(ConstantTable.GetInt(3540) != 0, ConstantTable.GetInt(3544) != 0,
                  StringTable.Get(12300));

    ((FlowLayout)layout).ApplyVertical();

    ZoomController.InvalidateVisual();
    RefreshView2();
    RefreshControls();
    ApplyControlStates();
  }

  private void shuffleInPlace(object sender, System.Windows.RoutedEventArgs e) {

    if (isLoading) return;

    RecordHistory(ConstantTable.GetInt(3548) != 0, ConstantTable.GetInt(3552) != 0,
                  StringTable.Get(12347));

    // The command follows the shared pattern: the loading guard, a history entry, the change to
    // `layout`, then the redraw sequence.
    layout.RebuildPageNames();

    ZoomController.InvalidateVisual();
    RefreshView2();
    RefreshControls();
    ApplyControlStates();
  }

}
}
