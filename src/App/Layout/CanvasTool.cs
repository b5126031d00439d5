using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace App.Layout
{
    internal abstract partial class CanvasTool
    {
        /// <summary>
        /// Compile-time constant: its value is copied into every place that reads it.
        /// </summary>
        public const double HitTolerance = 0.0025;

        public MainWindow2 ActiveTool;
        public String Title;
        public ArrayList Items = new ArrayList();
        public Dictionary<String, BitmapImage> ImageCache = new Dictionary<string, BitmapImage>();
        /// <summary>
        /// Field initializers run before any derived constructor body, so ExportPreset and
        /// ConstantTable must be usable before any tool is constructed.
        /// </summary>
        public long CreatedTicks = ExportPreset.GetAltPresetGroup();
        public long LastTicks = ExportPreset.GetPresetGroup();
        public long AccessedTicks = ConstantTable.GetInt(14732);
        public bool IsLocked = ConstantTable.GetInt(14736) != 0;
        public bool IsCached = ConstantTable.GetInt(14740) != 0;
        public int Mode = ConstantTable.GetInt(14744);
        public bool IsEnabled = ConstantTable.GetInt(14748) != 0;
        public String ImagePath = null;
        public BitmapImage Image = null;
        public CallbackHandler Background;
        public Color BackgroundColor = Color.FromArgb((byte)ConstantTable.GetInt(14752), (byte)ConstantTable.GetInt(14756), (byte)ConstantTable.GetInt(14760), (byte)ConstantTable.GetInt(14764));
        public Color BorderColor = Color.FromArgb((byte)ConstantTable.GetInt(14768), (byte)ConstantTable.GetInt(14772), (byte)ConstantTable.GetInt(14776), (byte)ConstantTable.GetInt(14780));
        public double OffsetX = ConstantTable.GetDouble(14784);
        public double OffsetY = ConstantTable.GetDouble(14792);
        public double Opacity = ConstantTable.GetDouble(14800);
        public bool IsFlipped = ConstantTable.GetInt(14808) != 0;
        public double Left = ConstantTable.GetDouble(14812);
        public double MinWidth = ConstantTable.GetDouble(14820);
        public double Margin = ConstantTable.GetDouble(14828);
        public bool IsEnabled2 = ConstantTable.GetInt(14876) != 0;
        public double Scale;
        public double Rotation;

        public ToggleKind Anchor = (ToggleKind)ConstantTable.GetInt(14836);
        public ArrayList Pages = new ArrayList();
        public ArrayList Elements = new ArrayList();
        public bool IsDirty = ConstantTable.GetInt(14840) != 0;
        public int ActiveElement = ConstantTable.GetInt(14844);
        public int ActiveChild = ConstantTable.GetInt(14848);
        public bool IsSelecting = ConstantTable.GetInt(14852) != 0;
        public bool IsDragging = ConstantTable.GetInt(14856) != 0;
        public StepCode Cursor = (StepCode)ConstantTable.GetInt(14860);
        public bool IsResizing = ConstantTable.GetInt(14864) != 0;
        public bool IsEnabled3 = ConstantTable.GetInt(14868) != 0;
        public bool IsCached2 = ConstantTable.GetInt(14872) != 0;
        public Point DragStart;
        public Point DragEnd;
        public Point EndPoint;
        public Point TopLeft = new Point(ConstantTable.GetDouble(14884), ConstantTable.GetDouble(14892));
        public Point TopRight = new Point(ConstantTable.GetDouble(14900), ConstantTable.GetDouble(14908));
        public Point BottomLeft = new Point(ConstantTable.GetDouble(14916), ConstantTable.GetDouble(14924));
        public Point BottomRight = new Point(ConstantTable.GetDouble(14932), ConstantTable.GetDouble(14940));

        /// <summary>
        /// Each tool instance loads its own copies of these bitmaps; a malformed URI string throws
        /// UriFormatException from the field initializer and the construction fails.
        /// </summary>
        public BitmapImage MoveIcon = new BitmapImage(new Uri(StringTable.Get(26518)));
        public BitmapImage ResizeIcon = new BitmapImage(new Uri(StringTable.Get(26633)));
        public BitmapImage RotateIcon = new BitmapImage(new Uri(StringTable.Get(26738)));
        public BitmapImage DeleteIcon = new BitmapImage(new Uri(StringTable.Get(26833)));
        public BitmapImage CopyIcon = new BitmapImage(new Uri(StringTable.Get(26942)));
        public BitmapImage PasteIcon = new BitmapImage(new Uri(StringTable.Get(27049)));
        public BitmapImage ScaledImage = new BitmapImage(new Uri(StringTable.Get(27144)));
        public BitmapImage NormalImage = new BitmapImage(new Uri(StringTable.Get(27274)));
        public BitmapImage BaseImage = new BitmapImage(new Uri(StringTable.Get(27410)));

        public int State = ConstantTable.GetInt(14880);
        public bool HasOutline;

        public ArrayList LeftOffsets;

        public ArrayList PendingItems;

        public abstract LayoutItem CreateElement();
        public abstract void LoadItems(ArrayList items, Dictionary<String, BitmapImage> imageCache);
        public abstract void ApplyItems(ArrayList items);
        public abstract void ClearSelection();
        public abstract void Refresh();
        public abstract void OnMouseDown(PreviewHost host, Point position, double scale, double containerSize, MouseButtonEventArgs e);
        public abstract void OnMouseMove(PreviewHost host, Point position, double scale, double containerSize);
        public abstract void OnMouseUp(PreviewHost host, Point position, double scale, double containerSize, MouseButtonEventArgs e);
        public abstract void RenderLayer(ContainerVisual visual, double scale, double containerSize, double width, double height, bool isPreview, BackgroundWorker worker, double offsetX, double offsetY);
        public abstract void UpdateLayout2();

        /// <summary>
        /// Returns the first hit element whose IsPrimary is true. Otherwise it falls back to the
        /// entry at the table index, but only when the hit count exceeds the table threshold; in
        /// every other case it returns null.
        /// </summary>
        public LayoutItem GetSelectedItem()
        {
            ArrayList orderedList = GetSelectableItems();
            IEnumerator orderedListEnumerator = orderedList.GetEnumerator();
            try
            {
                while (orderedListEnumerator.MoveNext())
                {
                    LayoutItem item = (LayoutItem)orderedListEnumerator.Current;
                    if (item.IsPrimary == true)
                        return item;
                }
            }
            finally
            {
                // Disposes the enumerator only if it implements IDisposable, as a foreach loop
                // would.
                IDisposable enumeratorAsDisposable = orderedListEnumerator as IDisposable;
                if (enumeratorAsDisposable != null)
                    enumeratorAsDisposable.Dispose();
            }
            // The fallback works on the filtered hit list, so it can never return an element that
            // missed.
            if (orderedList.Count > ConstantTable.GetInt(12648))
                return (LayoutItem)orderedList[ConstantTable.GetInt(12652)];
            return null;
        }

        /// <summary>
        /// Keeps the order of Elements. Every entry must be a LayoutItem, or the cast throws
        /// InvalidCastException.
        /// </summary>
        public ArrayList GetSelectableItems()
        {
            ArrayList list = new ArrayList();
            IEnumerator enumerator = Elements.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    LayoutItem item = (LayoutItem)enumerator.Current;
                    if (item.IsHit() == true)
                        list.Add(item);
                }
            }
            finally
            {
                IDisposable enumeratorAsDisposable = enumerator as IDisposable;
                if (enumeratorAsDisposable != null)
                    enumeratorAsDisposable.Dispose();
            }
            return list;
        }

        public virtual void OnLoaded()
        {
        }
        public double Distance(Point p1, Point p2)
        {
            // The signed differences p2 minus p1 are passed on; for example, (1,2) to (4,6) passes
            // 3 and 4.
            double lengthX = p2.X - p1.X;
            double lengthY = p2.Y - p1.Y;
            return InstanceHolder081.Invoke(lengthX, lengthY);
        }

        public void ResetPan()
        {
            // These methods write ActiveElement and ActiveChild. ResetPan sets both, while SetPanX
            // and SetPanY each set only one.
            ActiveElement = ConstantTable.GetInt(12656);
            ActiveChild = ConstantTable.GetInt(12660);
        }
        public void SetPanX()
        {
            ActiveElement = ConstantTable.GetInt(12664);
        }
        public void SetPanY()
        {
            ActiveChild = ConstantTable.GetInt(12668);
        }
        public int FindItemAt(Point position, double scale, double containerSize)
        {
            // Walks Pages from the end toward the start, so a later page is tested before an
            // earlier one, and the first page that contains the point wins.
            for (int index = Pages.Count - ConstantTable.GetInt(12672); index >= ConstantTable.GetInt(12680); index -= ConstantTable.GetInt(12676))
            {
                PageItem page = (PageItem)Pages[index];
                // LastTicks goes before CreatedTicks, so the order must match ContainsPoint's
                // parameters.
                if (page.ContainsPoint(position, scale, containerSize, LastTicks, CreatedTicks))
                {
                    return index;
                }
            }
            // Sentinel returned when no page contains the point; callers must test for it before
            // indexing Pages.
            return ConstantTable.GetInt(12684);
        }
        /// <summary>
        /// Returns a random permutation of Items, not a sorted one. Items itself is left unchanged,
        /// and both lists hold the same object references.
        /// </summary>
        public ArrayList GetOrderedItems()
        {
            ArrayList arrayListArrayListSortClone = new ArrayList(Items.Count);
            IEnumerator enumerator = Items.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    object thisObject = (object)enumerator.Current;
                    arrayListArrayListSortClone.Add(thisObject);
                }
            }
            finally
            {
                IDisposable enumeratorAsDisposable = enumerator as IDisposable;
                if (enumeratorAsDisposable != null)
                    enumeratorAsDisposable.Dispose();
            }
            ArrayList arrayListArrayListSortCloneOriginal = new ArrayList(Items.Count);
            // Each draw takes a remaining entry and removes it, so no item is repeated.
            // RandomIndex(n) must return a value from 0 to n-1. For A, B, C, draws of 2, 0 and 0
            // give C, A, B.
            for (int index = ConstantTable.GetInt(12688); index < Items.Count; index += ConstantTable.GetInt(12692))
            {
                int shuffleIndex = Logger.RandomIndex(arrayListArrayListSortClone.Count);
                arrayListArrayListSortCloneOriginal.Add(arrayListArrayListSortClone[shuffleIndex]);

                arrayListArrayListSortClone.RemoveAt(shuffleIndex);
            }
            return arrayListArrayListSortCloneOriginal;
        }
    }
}
