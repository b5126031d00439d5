/*
 * Holds a collage page's settings, its photo slots and text items, and the shared selection and
 * drag state, and leaves slot layout, slot hit-testing and slot drawing to subclasses through
 * abstract members. Mouse events enter through HandleMouseDown, HandleMouseMove and HandleMouseUp.
 * Depending on the lock flags and on which selection is set, each event goes to the text-item
 * logic here, to the subclass's OnMouse methods, or to both in turn. RenderCanvas stacks the
 * background, the subclass's RenderLayers output and the text items, adding watermarks on some
 * final renders. WriteSaveData and ReadSaveData carry the state through short-keyed dictionaries
 * serialized with Json.NET.
 */
namespace Collage
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Imaging;

    internal abstract class CollageCanvas
    {
        /// <summary>
        /// Equals the 0.0025 distance, in page fractions, within which SnapToGuides pulls a moving
        /// text item onto a guide.
        /// </summary>
        public const double Tolerance = 0.0025;
        /// <summary>
        /// Becomes the Owner of the crop dialog opened by OpenCropDialog.
        /// </summary>
        public MainWindow OwnerWindow;
        public string Caption;
        /// <summary>
        /// Keys of the photos in use. AssignImage keeps them in step with the slot paths,
        /// ShuffleImageKeys returns them reordered in a new list, and WriteSaveData saves them
        /// under "is".
        /// </summary>
        public ArrayList ImageKeys;
        /// <summary>
        /// Preview bitmaps by key. GetImage reads from this for non-full-resolution draws and
        /// AssignImage adds to it, so every key that a slot refers to must be present here before
        /// that slot is drawn at preview resolution.
        /// </summary>
        public Dictionary<string, BitmapImage> ImageCache;
        /// <summary>
        /// Height, Width and Resolution come from the PrintSize passed to ApplyDimensions.
        /// RenderCanvas divides Height by Resolution when it works out how many background tile
        /// rows to draw.
        /// </summary>
        public int Height;
        public int Width;
        public int Resolution;
        public bool HasBackgroundImage;
        /// <summary>
        /// When set, the background image is drawn as a grid of tiles rather than as one cropped
        /// picture.
        /// </summary>
        public bool BackgroundImageTiled;
        /// <summary>
        /// A value of zero or less makes RenderCanvas compute a row count on the next render and
        /// store it here, so later renders reuse that count.
        /// </summary>
        public int BackgroundImageRows;
        /// <summary>
        /// Takes priority over the background image and the background color in RenderCanvas. On
        /// screen it draws TransparentPattern tiles, and in the final render it draws nothing at
        /// all.
        /// </summary>
        public bool TransparentBackground;
        public string BackgroundImageName;
        /// <summary>
        /// LoadBackgroundImage loads this from BackgroundImageName the first time DrawPhoto or
        /// RenderCanvas finds it null.
        /// </summary>
        public BitmapImage BackgroundImage;
        /// <summary>
        /// Crop of the background photo. Null makes ComputeDisplayRect use the centered crop that
        /// matches the page's aspect.
        /// </summary>
        public ImagePlacement BackgroundPlacement;
        public Color BackgroundColor;
        public Color BorderColor;
        /// <summary>
        /// ReadSaveData clamps Spacing and StrokeWidth to 0..0.3 and CornerRadius to 0..0.2.
        /// </summary>
        public double Spacing;
        public double StrokeWidth;
        public double CornerRadius;
        public bool ShowIds;
        public double ShadowOffsetX;
        public double ShadowOffsetY;
        public double ShadowBlur;
        /// <summary>
        /// Saved as its integer value under "iscale".
        /// </summary>
        public VisibilityState ImageScale;
        /// <summary>
        /// Both lists hold untyped entries that the code casts: TextItems to TextItem and
        /// PhotoItems to PictureItem. Text items later in the list are drawn on top and win hit
        /// tests.
        /// </summary>
        public ArrayList TextItems;
        public ArrayList PhotoItems;
        public bool IsDraftCopy;
        /// <summary>
        /// -1 means nothing is selected. The Clear methods set these back to -1, and
        /// GetSelectedText returns null only for -1.
        /// </summary>
        public int SelectedImageIndex;
        public int SelectedTextIndex;
        public bool IsMouseDown;
        /// <summary>
        /// DragSelectedItem sets this, and BeginTextInteraction and EndInteraction clear it.
        /// DrawTextItems uses it to choose frames, handles and snap guides.
        /// </summary>
        public bool IsDragging;
        public OneBasedLevel CurrentDragMode;
        public bool IsEditingEnabled;
        public bool LockPickedImages;
        public bool LockTextItems;
        /// <summary>
        /// PressPoint keeps where the button went down. Each move and each release first shifts
        /// CurrentPoint into PreviousPoint, so DragSelectedItem can take the pointer's step between
        /// the last two events.
        /// </summary>
        public Point PressPoint;
        public Point CurrentPoint;
        public Point PreviousPoint;
        /// <summary>
        /// The constructor fixes the four icon positions along y = 10, 30 units apart.
        /// </summary>
        public Point TranslateIconPosition;
        public Point ZoomIconPosition;
        public Point ScaleIconPosition;
        public Point RotateIconPosition;
        public BitmapImage CropTranslateIcon;
        public BitmapImage CropZoomIcon;
        public BitmapImage MoveIcon;
        public BitmapImage RotateIcon;
        public BitmapImage ScaleIcon;
        public BitmapImage PlusIcon;
        public BitmapImage TransparentPattern;
        public BitmapImage ImagePickerIdle;
        public BitmapImage ImagePickerPressed;
        /// <summary>
        /// In DrawImagePicker, -1 draws the idle picker image and any other value draws the pressed
        /// one.
        /// </summary>
        public int PickerSelectedIndex;
        /// <summary>
        /// SnapToGuides fills these during a text move. They are cleared at the start of each drag
        /// step and at the end of an interaction. DrawTextItems draws a line for every listed value
        /// while dragging. Vertical values are x fractions and horizontal values are y fractions.
        /// </summary>
        public bool HasSnapGuides;
        public ArrayList VerticalSnapValues;
        public ArrayList HorizontalSnapValues;
        /// <summary>
        /// Reset to false at the start of each final render.
        /// </summary>
        public bool IsWatermarkPending;
        public double PatternScaleX;
        public double PatternScaleY;

        /// <summary>
        /// Subclasses supply the slot layout. ReadSaveData calls CreatePhotoItem for each saved
        /// slot. The HandleMouse methods call the OnMouse methods according to the lock flags.
        /// RenderCanvas calls RenderLayers after the background and before the text items.
        /// </summary>
        public abstract PictureItem CreatePhotoItem();
        public abstract void LoadItems(ArrayList keys, Dictionary<string, BitmapImage> images);
        public abstract void ApplyImageKeys(ArrayList keys);
        public abstract void ResetLayout();
        public abstract void RefreshView();
        public abstract void OnMouseDown(CollageCanvas2 canvas, Point point, double viewWidth, double viewHeight, MouseButtonEventArgs args);
        public abstract void OnMouseMove(CollageCanvas2 canvas, Point point, double viewWidth, double viewHeight);
        public abstract void OnMouseUp(CollageCanvas2 canvas, Point point, double viewWidth, double viewHeight, MouseButtonEventArgs args);
        public abstract void RenderLayers(ContainerVisual container, double viewWidth, double viewHeight, double offsetX, double offsetY, bool isFinalRender, System.ComponentModel.BackgroundWorker worker, double scaleX, double scaleY);

        /// <summary>
        /// Sets the defaults: the page size from PrintSize.GetMaxCanvasHeight and
        /// GetMaxCanvasWidth, an opaque white background and border, nothing selected, no locks,
        /// and the on-screen icons.
        /// </summary>
        public CollageCanvas()
        {
            this.ImageKeys = new ArrayList();
            this.ImageCache = new Dictionary<string, BitmapImage>();
            this.Height = PrintSize.GetMaxCanvasHeight();
            this.Width = PrintSize.GetMaxCanvasWidth();
            this.Resolution = 300;
            this.HasBackgroundImage = false;
            this.BackgroundImageTiled = false;
            this.BackgroundImageRows = -1;
            this.TransparentBackground = false;
            this.BackgroundImageName = null;
            this.BackgroundImage = null;
            // Both colors are opaque white.
            this.BackgroundColor = Color.FromArgb(0xff, 0xff, 0xff, 0xff);
            this.BorderColor = Color.FromArgb(0xff, 0xff, 0xff, 0xff);
            this.Spacing = 0.05;
            this.StrokeWidth = 0.1;
            this.CornerRadius = 0.0;
            this.ShowIds = true;
            this.ShadowOffsetX = 0.2;
            this.ShadowOffsetY = -0.2;
            this.ShadowBlur = 0.5;
            this.ImageScale = VisibilityState.FillCells;
            this.TextItems = new ArrayList();
            this.PhotoItems = new ArrayList();
            this.IsDraftCopy = false;
            this.SelectedImageIndex = -1;
            this.SelectedTextIndex = -1;
            this.IsMouseDown = false;
            this.IsDragging = false;
            // None is the "no handle" drag mode, and -1 indices mean nothing is selected.
            this.CurrentDragMode = OneBasedLevel.None;
            this.IsEditingEnabled = false;
            this.LockPickedImages = false;
            this.LockTextItems = false;
            // Each icon is a pack URI resolved against the application's own resources.
            this.CropTranslateIcon = new BitmapImage(new Uri("pack://application:,,,/Images/OnScreen/crop_translate.png"));
            this.CropZoomIcon = new BitmapImage(new Uri("pack://application:,,,/Images/OnScreen/crop_zoom.png"));
            this.MoveIcon = new BitmapImage(new Uri("pack://application:,,,/Images/OnScreen/move.png"));
            this.RotateIcon = new BitmapImage(new Uri("pack://application:,,,/Images/OnScreen/rotate_only.png"));
            this.ScaleIcon = new BitmapImage(new Uri("pack://application:,,,/Images/OnScreen/scale_only.png"));
            this.PlusIcon = new BitmapImage(new Uri("pack://application:,,,/Images/OnScreen/plus.png"));
            this.TransparentPattern = new BitmapImage(new Uri("pack://application:,,,/Images/transparent_background_pattern.png"));
            this.ImagePickerIdle = new BitmapImage(new Uri("pack://application:,,,/Images/OnScreen/image_picker_non_pressed.png"));
            this.ImagePickerPressed = new BitmapImage(new Uri("pack://application:,,,/Images/OnScreen/image_picker_pressed.png"));
            this.IsWatermarkPending = false;
            this.PickerSelectedIndex = -1;
            this.TranslateIconPosition = new Point(10.0, 10.0);
            this.ZoomIconPosition = new Point(40.0, 10.0);
            this.RotateIconPosition = new Point(70.0, 10.0);
            this.ScaleIconPosition = new Point(100.0, 10.0);
        }

        /// <summary>
        /// Prefers an empty slot whose ToFill flag is set. Failing that it takes the first empty
        /// slot in PhotoItems order, and it returns null when every slot already has a picture.
        /// </summary>
        public PictureItem GetSlotToFill()
        {
            ArrayList list = this.GetEmptySlots();
            foreach (PictureItem photo in list)
            {
                if (photo.ToFill)
                {
                    return photo;
                }
            }
            if (list.Count > 0)
            {
                return (PictureItem) list[0];
            }
            return null;
        }

        /// <summary>
        /// Returns a new list, in PhotoItems order, of the slots whose IsPathEmpty is true. The
        /// list holds the slots themselves, not copies.
        /// </summary>
        public ArrayList GetEmptySlots()
        {
            ArrayList list = new ArrayList();
            foreach (PictureItem photo in this.PhotoItems)
            {
                if (photo.IsPathEmpty())
                {
                    list.Add(photo);
                }
            }
            return list;
        }

        /// <summary>
        /// Hook with no default work, which subclasses can override.
        /// </summary>
        public virtual void OnInitialize()
        {
        }

        /// <summary>
        /// Atan2 gets the x difference first, so the angle is measured from the +y axis toward +x.
        /// From (0,0) to (0,1) gives 0, and from (0,0) to (1,0) gives π/2.
        /// </summary>
        public double GetAngle(Point from, Point to)
        {
            double x = to.X - from.X;
            double y = to.Y - from.Y;
            return Math.Atan2(x, y);
        }

        public void ClearSelection()
        {
            this.SelectedImageIndex = -1;
            this.SelectedTextIndex = -1;
        }

        public void ClearImageSelection()
        {
            this.SelectedImageIndex = -1;
        }

        public void ClearTextSelection()
        {
            this.SelectedTextIndex = -1;
        }

        /// <summary>
        /// Walks from the last item back, so where items overlap, the one drawn last (on top) is
        /// picked. -1 means no item contains the point.
        /// </summary>
        public int HitTestTextItem(Point point, double viewWidth, double viewHeight)
        {
            for (int i = this.TextItems.Count - 1; i >= 0; i--)
            {
                TextItem item = (TextItem) this.TextItems[i];
                if (item.ContainsPoint(point, viewWidth, viewHeight, this.Width, this.Height))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Copies ImageKeys, then repeatedly takes an entry from the copy at an index from
        /// GeometryHelper.NextRandom and removes it. No entry is taken twice, and ImageKeys itself
        /// keeps its order.
        /// </summary>
        public ArrayList ShuffleImageKeys()
        {
            ArrayList list = new ArrayList(this.ImageKeys.Count);
            foreach (object key in this.ImageKeys)
            {
                list.Add(key);
            }
            ArrayList shuffled = new ArrayList(this.ImageKeys.Count);
            for (int i = 0; i < this.ImageKeys.Count; i++)
            {
                int index = GeometryHelper.NextRandom(list.Count);
                shuffled.Add(list[index]);
                list.RemoveAt(index);
            }
            return shuffled;
        }

        /// <summary>
        /// Works in a frame where the image is 1 wide and height/width high. The largest box
        /// centered on center that stays inside the image is twice the distance to the nearer edge
        /// on each axis. The result is the biggest box of aspect's shape that fits inside that box.
        /// </summary>
        public Size ComputeFitSize(BitmapImage image, Point center, Size aspect)
        {
            Size size = new Size(1.0, (image.Height * 1.0) / image.Width);
            double maxWidth = 0.0;
            double maxHeight = 0.0;
            // Each branch picks the nearer edge on each axis from the quadrant that center falls
            // in. Example: a 400×300 image gives size (1, 0.75). Center (0.3, 0.5) lies left of
            // 0.5 and beyond 0.375, so maxWidth = 0.6 and maxHeight = 2 × (0.75 − 0.5) = 0.5.
            if ((center.X <= (size.Width / 2.0)) && (center.Y <= (size.Height / 2.0)))
            {
                maxWidth = 2.0 * center.X;
                maxHeight = 2.0 * center.Y;
            }
            else if ((center.X <= (size.Width / 2.0)) && (center.Y >= (size.Height / 2.0)))
            {
                maxWidth = 2.0 * center.X;
                maxHeight = 2.0 * (size.Height - center.Y);
            }
            else if ((center.X >= (size.Width / 2.0)) && (center.Y <= (size.Height / 2.0)))
            {
                maxWidth = 2.0 * (size.Width - center.X);
                maxHeight = 2.0 * center.Y;
            }
            else
            {
                maxWidth = 2.0 * (size.Width - center.X);
                maxHeight = 2.0 * (size.Height - center.Y);
            }
            double width = 0.0;
            double height = 0.0;
            // An aspect narrower than the box is limited by height, and a wider one by width.
            // Continuing the example with a 1:1 aspect: 1 < 0.6 / 0.5 = 1.2, so height = 0.5 and
            // width = 0.5.
            if ((aspect.Width / aspect.Height) < (maxWidth / maxHeight))
            {
                height = maxHeight;
                width = height * (aspect.Width / aspect.Height);
            }
            else
            {
                width = maxWidth;
                height = width * (aspect.Height / aspect.Width);
            }
            return new Size(width, height);
        }

        /// <summary>
        /// Returns the source rectangle, in image units, for a slot of target's shape. Scale is the
        /// crop width as a fraction of the image width, and CenterX and CenterY give the crop
        /// center as fractions. The crop height follows target's aspect.
        /// </summary>
        public static Rect ComputeCropRect(BitmapImage image, Rect target, ImagePlacement placement)
        {
            Size size = new Size((double) image.Width, (double) image.Height);
            double width = size.Width * placement.Scale;
            double height = width * (target.Height / target.Width);
            double left, top;
            left = (size.Width * placement.CenterX) - (width / 2.0);
            top = (size.Height * placement.CenterY) - (height / 2.0);
            // If the crop spills past any image edge by more than 0.00001, it is shrunk to the
            // largest crop of target's shape with the same center, found the same way as in
            // ComputeFitSize.
            if (((left < -0.00001) || (top < -0.00001)) || (((left + width) > (size.Width + 0.00001)) || ((top + height) > (size.Height + 0.00001))))
            {
                double maxWidthFraction;
                double maxHeightFraction;
                if ((placement.CenterX <= 0.5) && (placement.CenterY <= 0.5))
                {
                    maxWidthFraction = 2.0 * placement.CenterX;
                    maxHeightFraction = 2.0 * placement.CenterY;
                }
                else if ((placement.CenterX <= 0.5) && (placement.CenterY >= 0.5))
                {
                    maxWidthFraction = 2.0 * placement.CenterX;
                    maxHeightFraction = 2.0 * (1.0 - placement.CenterY);
                }
                else if ((placement.CenterX >= 0.5) && (placement.CenterY <= 0.5))
                {
                    maxWidthFraction = 2.0 * (1.0 - placement.CenterX);
                    maxHeightFraction = 2.0 * placement.CenterY;
                }
                else
                {
                    maxWidthFraction = 2.0 * (1.0 - placement.CenterX);
                    maxHeightFraction = 2.0 * (1.0 - placement.CenterY);
                }
                // Example: a 1000×800 image, a 200×100 target, Scale 0.8 and center (0.2, 0.5)
                // first give left = 200 − 400 = −200. The first branch then yields fractions 0.4
                // and 1.0. Since 2 is not below 400 / 800 = 0.5, width = 400 and height = 200, and
                // the crop is (0, 300, 400, 200).
                if ((target.Width / target.Height) < ((maxWidthFraction * size.Width) / (maxHeightFraction * size.Height)))
                {
                    height = maxHeightFraction * size.Height;
                    width = height * (target.Width / target.Height);
                    left = (size.Width * placement.CenterX) - (width / 2.0);
                    top = (size.Height * placement.CenterY) - (height / 2.0);
                }
                else
                {
                    width = maxWidthFraction * size.Width;
                    height = width * (target.Height / target.Width);
                    left = (size.Width * placement.CenterX) - (width / 2.0);
                    top = (size.Height * placement.CenterY) - (height / 2.0);
                }
            }
            return new Rect(left, top, width, height);
        }

        /// <summary>
        /// With a placement this defers to ComputeCropRect. With null it returns the centered crop
        /// of the whole image that matches target's aspect, trimming equally from both ends of the
        /// image's longer relative axis.
        /// </summary>
        public static Rect ComputeDisplayRect(BitmapImage image, Rect target, ImagePlacement placement)
        {
            Size size = new Size((double) image.Width, (double) image.Height);
            Rect rect;
            if (placement != null)
            {
                rect = ComputeCropRect(image, target, placement);
            }
            else
            {
                Rect fullRect = new Rect(0.0, 0.0, size.Width, size.Height);
                double insetX;
                double insetY;
                // Example: a 1000×800 image and a 200×100 target. 0.8 is not below 0.5, so insetY
                // = (800 − 100 × 1000 / 200) / 2 = 150, and inflating by −150 leaves (0, 150,
                // 1000, 500).
                if ((size.Height / size.Width) < (target.Height / target.Width))
                {
                    insetX = (size.Width - (target.Width * (size.Height / target.Height))) / 2.0;
                    insetY = 0.0;
                }
                else
                {
                    insetX = 0.0;
                    insetY = (size.Height - (target.Height * (size.Width / target.Width))) / 2.0;
                }
                rect = Rect.Inflate(fullRect, -insetX, -insetY);
            }
            return rect;
        }

        /// <summary>
        /// DrawPhotoToContext draws into an open DrawingContext, and DrawPhotoToVisual adds a new
        /// visual to a container. DrawPhotoToVisualScaled is the container form with a corner
        /// radius of 0. All three go through DrawPhoto.
        /// </summary>
        public void DrawPhotoToContext(DrawingContext context, string key, bool fullResolution, bool isBackground, Rect target, ImagePlacement placement, double opacity, double cornerRadius)
        {
            this.DrawPhoto(null, context, key, fullResolution, isBackground, target, placement, opacity, cornerRadius);
        }

        public void DrawPhotoToVisual(ContainerVisual container, string key, bool fullResolution, bool isBackground, Rect target, ImagePlacement placement, double opacity, double cornerRadius)
        {
            this.DrawPhoto(container, null, key, fullResolution, isBackground, target, placement, opacity, cornerRadius);
        }

        public void DrawPhotoToVisualScaled(ContainerVisual container, string key, bool fullResolution, bool isBackground, Rect target, ImagePlacement placement, double opacity)
        {
            this.DrawPhotoToVisual(container, key, fullResolution, isBackground, target, placement, opacity, 0.0);
        }

        /// <summary>
        /// Exactly one of container and context must be given; passing both or neither throws
        /// before any drawing.
        /// </summary>
        private void DrawPhoto(ContainerVisual container, DrawingContext context, string key, bool fullResolution, bool isBackground, Rect target, ImagePlacement placement, double opacity, double cornerRadius)
        {
            if ((container != null) && (context != null))
            {
                throw new Exception("drawNSImage1 both containerVisual and dcIn not null");
            }
            if ((container == null) && (context == null))
            {
                throw new Exception("drawNSImage1 both containerVisual and dcIn null");
            }
            // Background draws use BackgroundImage, and other draws use the preview bitmap cached
            // for key.
            BitmapImage image=null;
            if (isBackground)
            {
                if (this.BackgroundImage == null)
                {
                    this.LoadBackgroundImage(this.BackgroundImageName);
                }
                image = this.BackgroundImage;
            }
            else
            {
                image = this.GetImage(key, false, -1);
            }
            // The geometry is worked out on the preview bitmap. The whole image is scaled so that
            // the source rectangle lands exactly on target, and the clip hides the rest.
            Rect source = ComputeDisplayRect(image, target, placement);
            double width = target.Width / (source.Width / image.Width);
            double height = width * (image.Height / image.Width);
            // Example: a 1000×800 image with source (0, 150, 1000, 500) and target (0, 0, 200,
            // 100) gives width 200, height 160, x 0 and y = −150 × 160 / 800 = −30. The image is
            // therefore drawn at (0, −30, 200, 160).
            double x = target.X - ((source.X * width) / image.Width);
            double y = target.Y - ((source.Y * height) / image.Height);
            Rect destination = new Rect(x, y, width, height);
            // The full-resolution bitmap is loaded only after the destination is fixed and is
            // drawn into that same rectangle, so its pixel size does not change the layout. The
            // destination height is passed as the load height.
            if (fullResolution)
            {
                image = this.GetImage(key, true, (int) height);
            }
            // A negative corner radius is treated as 0.
            double radius = 0.0;
            if (cornerRadius >= 0.0)
            {
                radius = cornerRadius;
            }
            // Only the container path applies opacity, on the new visual. The context path draws
            // with whatever state the context already has.
            if (container != null)
            {
                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext visualContext = visual.RenderOpen())
                {
                    visualContext.PushClip(new RectangleGeometry(target,radius,radius));
                    visualContext.DrawImage(image, destination);
                    visualContext.Pop();
                }
                visual.Opacity = opacity;
                container.Children.Add(visual);
            }
            else if (context != null)
            {
                context.PushClip(new RectangleGeometry(target,radius,radius));
                context.DrawImage(image, destination);
                context.Pop();
            }
        }

        /// <summary>
        /// Uses the same placement geometry as DrawPhoto, but for a bitmap the caller supplies.
        /// There is no cache lookup, no reload and no clip, so any part of the destination outside
        /// target is drawn too.
        /// </summary>
        private void DrawFullImage(ContainerVisual container, DrawingContext context, BitmapImage image, Rect target, ImagePlacement placement, double opacity)
        {
            if ((container != null) && (context != null))
            {
                throw new Exception("drawFullImage1 both containerVisual and dcIn not null");
            }
            if ((container == null) && (context == null))
            {
                throw new Exception("drawFullImage1 both containerVisual and dcIn null");
            }
            Rect source = ComputeDisplayRect(image, target, placement);
            double width = target.Width / (source.Width / image.Width);
            double height = width * (image.Height / image.Width);
            double x = target.X - ((source.X * width) / image.Width);
            double y = target.Y - ((source.Y * height) / image.Height);
            Rect destination = new Rect(x, y, width, height);
            if (container != null)
            {
                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext visualContext = visual.RenderOpen())
                {
                    visualContext.DrawImage(image, destination);
                }
                visual.Opacity = opacity;
                container.Children.Add(visual);
            }
            else if (context != null)
            {
                context.DrawImage(image, destination);
            }
        }

        public void DrawFullImageToContext(DrawingContext context, BitmapImage image, Rect target, ImagePlacement placement, double opacity)
        {
            this.DrawFullImage(null, context, image, target, placement, opacity);
        }

        public void DrawFullImageToVisual(ContainerVisual container, BitmapImage image, Rect target, ImagePlacement placement, double opacity)
        {
            this.DrawFullImage(container, null, image, target, placement, opacity);
        }

        /// <summary>
        /// Places the picker icon at the bottom-left of bounds, 5 units in from each edge. This
        /// happens only when bounds exceeds the icon by more than 10 on both axes; otherwise the
        /// result is an empty rect at the origin. Example: bounds (0, 0, 200, 150) and a 40×40 icon
        /// give (5, 105, 40, 40).
        /// </summary>
        public Rect GetPickerBounds(Rect bounds)
        {
            if (bounds.Width > (this.ImagePickerPressed.Width + 10.0))
            {
                if (bounds.Height > (this.ImagePickerPressed.Height + 10.0))
                {
                    return new Rect(bounds.X + 5.0, ((bounds.Y + bounds.Height) - 5.0) - this.ImagePickerPressed.Height, this.ImagePickerPressed.Width, this.ImagePickerPressed.Height);
                }
                return new Rect(0.0, 0.0, 0.0, 0.0);
            }
            return new Rect(0.0, 0.0, 0.0, 0.0);
        }

        /// <summary>
        /// Copies page and background settings only; ImageKeys, PhotoItems, Spacing, StrokeWidth,
        /// ImageScale, the selection and the locks are left as they are. TextItems, BackgroundImage
        /// and BackgroundPlacement are reference copies, so both canvases then share the same text
        /// list, bitmap and placement.
        /// </summary>
        public void CopyFrom(CollageCanvas other)
        {
            this.IsDraftCopy = other.IsDraftCopy;
            this.HasBackgroundImage = other.HasBackgroundImage;
            this.BackgroundImageTiled = other.BackgroundImageTiled;
            this.BackgroundImageRows = other.BackgroundImageRows;
            this.TransparentBackground = other.TransparentBackground;
            this.BackgroundColor = other.BackgroundColor;
            this.BackgroundImageName = other.BackgroundImageName;
            this.BackgroundImage = other.BackgroundImage;
            this.BackgroundPlacement = other.BackgroundPlacement;
            this.BorderColor = other.BorderColor;
            this.ShowIds = other.ShowIds;
            this.ShadowOffsetX = other.ShadowOffsetX;
            this.ShadowOffsetY = other.ShadowOffsetY;
            this.ShadowBlur = other.ShadowBlur;
            this.Height = other.Height;
            this.Width = other.Width;
            this.Resolution = other.Resolution;
            this.TextItems = other.TextItems;
            this.CornerRadius = other.CornerRadius;
        }

        /// <summary>
        /// For full resolution, every call runs GeometryHelper.ReleaseMemory and loads a new bitmap
        /// for the requested height, and nothing is cached. Otherwise key must already be in
        /// ImageCache, because the dictionary indexer throws KeyNotFoundException for a missing
        /// key.
        /// </summary>
        public BitmapImage GetImage(string key, bool fullResolution, int targetHeight)
        {
            if (fullResolution)
            {
                GeometryHelper.ReleaseMemory();
                BitmapImage image = GeometryHelper.LoadImage(key, true, targetHeight);
                return image;
            }
            return this.ImageCache[key];
        }

        /// <summary>
        /// When forFile is true the selection indexes and lock flags are left out. The output is
        /// unindented JSON.
        /// </summary>
        public string ToJson(bool forFile)
        {
            Dictionary<object, object> dictionary = this.BuildSaveDictionary(forFile);
            string str = JsonConvert.SerializeObject(dictionary, Formatting.None);
            return str;
        }

        private Dictionary<object, object> BuildSaveDictionary(bool forFile)
        {
            Dictionary<object, object> dictionary = new Dictionary<object, object>();
            return this.WriteSaveData(dictionary, forFile);
        }

        /// <summary>
        /// UTF-8 bytes of the file form of the JSON.
        /// </summary>
        public byte[] ToJsonBytes()
        {
            string json = this.ToJson(true);
            return System.Text.Encoding.UTF8.GetBytes(json);
        }

        /// <summary>
        /// Uses Dictionary.Add, which throws ArgumentException for a key already present. Data must
        /// therefore hold none of these keys on entry, and overrides must use other key names for
        /// their own entries.
        /// </summary>
        public virtual Dictionary<object, object> WriteSaveData(Dictionary<object, object> data, bool forFile)
        {
            data.Add("description", "Collage created using ZalvoLio for Windows application from www.picture-montage.example");
            if (!forFile)
            {
                data.Add("selectedtextpos", this.SelectedTextIndex);
                data.Add("selectedimagepos", this.SelectedImageIndex);
                data.Add("lockpick", this.LockPickedImages);
                data.Add("locktxtk", this.LockTextItems);
            }
            data.Add("cs", this.Caption);
            data.Add("is", this.ImageKeys);
            data.Add("h", this.Height);
            data.Add("w", this.Width);
            data.Add("resk", this.Resolution);
            data.Add("ibi", this.HasBackgroundImage);
            data.Add("ibip", this.BackgroundImageTiled);
            data.Add("bipnor", this.BackgroundImageRows);
            data.Add("ibt", this.TransparentBackground);
            // "bip" is written only for a non-empty name, and "bipz" only when a crop placement
            // exists. ReadSaveData treats a missing "bipz" as no crop.
            if ((this.BackgroundImageName != null) && (this.BackgroundImageName.Length > 0))
            {
                data.Add("bip", this.BackgroundImageName);
            }
            if (this.BackgroundPlacement != null)
            {
                data.Add("bipz", GeometryHelper.PlacementToDictionary(this.BackgroundPlacement));
            }
            else
            {
                data.Remove("bipz");
            }
            data.Add("bc", GeometryHelper.ColorToDictionary(this.BackgroundColor));
            data.Add("pibc", GeometryHelper.ColorToDictionary(this.BorderColor));
            data.Add("sp", this.Spacing);
            data.Add("strokew", this.StrokeWidth);
            data.Add("cr", this.CornerRadius);
            data.Add("ids", this.ShowIds);
            data.Add("sx", this.ShadowOffsetX);
            data.Add("sy", this.ShadowOffsetY);
            data.Add("sbl", this.ShadowBlur);
            // Stored as the enum's integer value, which ReadSaveData casts back.
            data.Add("iscale", (int) this.ImageScale);
            // Each text item and each slot writes its own dictionary in list order, so the saved
            // selection indexes still match the lists on reading.
            ArrayList list = new ArrayList();
            foreach (TextItem item in this.TextItems)
            {
                list.Add(item.ToDictionary());
            }
            data.Add("tp", list);
            ArrayList list2 = new ArrayList();
            foreach (PictureItem photo in this.PhotoItems)
            {
                list2.Add(photo.ToDictionary());
            }
            data.Add("pp", list2);
            return data;
        }

        /// <summary>
        /// Expects values in the shapes Json.NET gives when JSON is read into an object dictionary:
        /// arrays as JArray, objects as JObject and whole numbers as long, which is why the casts
        /// go through long. Most absent keys leave the current value, with the exceptions noted
        /// below.
        /// </summary>
        public virtual void ReadSaveData(Dictionary<object, object> data)
        {
            // ImageKeys is cleared first, so the loaded keys replace the old ones rather than
            // merging with them.
            this.ImageKeys.Clear();
            JArray array = (JArray) data["is"];
            if (array != null)
            {
                foreach (JToken token in array)
                {
                    this.ImageKeys.Add(token.ToObject<string>());
                }
            }
            if (data.ContainsKey("h"))
            {
                this.Height = (int) ((long) data["h"]);
            }
            if (data.ContainsKey("w"))
            {
                this.Width = (int) ((long) data["w"]);
            }
            // Resolution is the one size field with a fallback: without "resk" it becomes 0x60
            // instead of keeping its value.
            if (data.ContainsKey("resk"))
            {
                this.Resolution = (int) ((long) data["resk"]);
            }
            else
            {
                this.Resolution = 0x60;
            }
            if (data.ContainsKey("ibi"))
            {
                this.HasBackgroundImage = (bool) data["ibi"];
            }
            if (data.ContainsKey("ibip"))
            {
                this.BackgroundImageTiled = (bool) data["ibip"];
            }
            if (data.ContainsKey("bipnor"))
            {
                this.BackgroundImageRows = (int) ((long) data["bipnor"]);
            }
            if (data.ContainsKey("ibt"))
            {
                this.TransparentBackground = (bool) data["ibt"];
            }
            if (data.ContainsKey("bip"))
            {
                this.BackgroundImageName = (string) data["bip"];
            }
            // A missing "bipz" clears any earlier crop, matching WriteSaveData, which writes the
            // key only when a placement is set.
            if (data.ContainsKey("bipz"))
            {
                this.BackgroundPlacement = GeometryHelper.PlacementFromDictionary(((JObject) data["bipz"]).ToObject<Dictionary<object, object>>());
            }
            else
            {
                this.BackgroundPlacement = null;
            }
            if (data.ContainsKey("bc"))
            {
                this.BackgroundColor = GeometryHelper.ColorFromDictionary(((JObject) data["bc"]).ToObject<Dictionary<object, object>>());
            }
            if (data.ContainsKey("pibc"))
            {
                this.BorderColor = GeometryHelper.ColorFromDictionary(((JObject) data["pibc"]).ToObject<Dictionary<object, object>>());
            }
            // The clamp runs whether or not "sp" was present, so an out-of-range value already on
            // the canvas is also pulled into 0..0.3.
            if (data.ContainsKey("sp"))
            {
                this.Spacing = Convert.ToDouble(data["sp"]);
            }
            if (this.Spacing < 0.0)
            {
                this.Spacing = 0.0;
            }
            if (this.Spacing > 0.3)
            {
                this.Spacing = 0.3;
            }
            // A missing "strokew" sets 0, not the constructor's 0.1. The value is then clamped to
            // 0..0.3.
            if (data.ContainsKey("strokew"))
            {
                this.StrokeWidth = Convert.ToDouble(data["strokew"]);
            }
            else
            {
                this.StrokeWidth = 0.0;
            }
            if (this.StrokeWidth < 0.0)
            {
                this.StrokeWidth = 0.0;
            }
            if (this.StrokeWidth > 0.3)
            {
                this.StrokeWidth = 0.3;
            }
            // A missing "cr" also sets 0, and the value is clamped to 0..0.2.
            if (data.ContainsKey("cr"))
            {
                this.CornerRadius = Convert.ToDouble(data["cr"]);
            }
            else
            {
                this.CornerRadius = 0.0;
            }
            if (this.CornerRadius < 0.0)
            {
                this.CornerRadius = 0.0;
            }
            if (this.CornerRadius > 0.2)
            {
                this.CornerRadius = 0.2;
            }
            if (data.ContainsKey("ids"))
            {
                this.ShowIds = (bool) data["ids"];
            }
            if (data.ContainsKey("sx"))
            {
                this.ShadowOffsetX = Convert.ToDouble(data["sx"]);
            }
            if (data.ContainsKey("sy"))
            {
                this.ShadowOffsetY = Convert.ToDouble(data["sy"]);
            }
            if (data.ContainsKey("sbl"))
            {
                this.ShadowBlur = Convert.ToDouble(data["sbl"]);
            }
            // A missing "iscale" resets the scale to FillCells.
            if (data.ContainsKey("iscale"))
            {
                this.ImageScale = (VisibilityState) ((int) ((long) data["iscale"]));
            }
            else
            {
                this.ImageScale = VisibilityState.FillCells;
            }
            // Text items are rebuilt only after "h" and "w" are read, because FromDictionary
            // receives the page Width and Height.
            this.TextItems.Clear();
            JArray textArray = (JArray) data["tp"];
            if (textArray != null)
            {
                foreach (JObject textObject in textArray)
                {
                    TextItem item = new TextItem();
                    item.FromDictionary(textObject.ToObject<Dictionary<object, object>>(), this.Width, this.Height);
                    this.TextItems.Add(item);
                }
            }
            // Slots come from CreatePhotoItem, so the subclass picks the concrete slot type before
            // ReadState fills it.
            this.PhotoItems.Clear();
            JArray photoArray = (JArray) data["pp"];
            if (photoArray != null)
            {
                foreach (JObject photoObject in photoArray)
                {
                    PictureItem photo = this.CreatePhotoItem();
                    photo.ReadState(photoObject.ToObject<Dictionary<object, object>>());
                    this.PhotoItems.Add(photo);
                }
            }
            // Selection is restored only after both lists are rebuilt, so the check uses the new
            // counts. Only the upper bound is checked, so a stored -1 restores "nothing selected".
            // Without the key, the current index stays.
            if (data.ContainsKey("selectedtextpos"))
            {
                int textIndex = (int) ((long) data["selectedtextpos"]);
                if (textIndex < this.TextItems.Count)
                {
                    this.SelectedTextIndex = textIndex;
                }
            }
            if (data.ContainsKey("selectedimagepos"))
            {
                int imageIndex = (int) ((long) data["selectedimagepos"]);
                if (imageIndex < this.PhotoItems.Count)
                {
                    this.SelectedImageIndex = imageIndex;
                }
            }
            if (data.ContainsKey("lockpick"))
            {
                this.LockPickedImages = (bool) data["lockpick"];
            }
            if (data.ContainsKey("locktxtk"))
            {
                this.LockTextItems = (bool) data["locktxtk"];
            }
        }

        /// <summary>
        /// Draws the picker icon into bounds as a new visual on container. When highlighted, a
        /// 2-unit rounded outline is drawn first and the icon is painted over it.
        /// </summary>
        public void DrawImagePicker(Rect bounds, bool highlighted, ContainerVisual container)
        {
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                if (highlighted)
                {
                    Pen pen = new Pen(new SolidColorBrush(Color.FromArgb(0xff, 0xff, 0xff, 0)), 2.0);
                    context.DrawRoundedRectangle(null, pen, bounds, 3.0, 3.0);
                }
                if (this.PickerSelectedIndex == -1)
                {
                    context.DrawImage(this.ImagePickerIdle, bounds);
                }
                else
                {
                    context.DrawImage(this.ImagePickerPressed, bounds);
                }
            }
            container.Children.Add(visual);
        }

        /// <summary>
        /// Clears the selection, then puts the filled paths, shuffled, into the first slots and
        /// empties the rest, dropping every crop. Example: slots [a, empty, b] may become [b, a,
        /// empty].
        /// </summary>
        public void ResetPhotoNames()
        {
            this.ClearSelection();
            if (this.PhotoItems.Count > 0)
            {
                List<string> paths = new List<string>();
                foreach (PictureItem photo in this.PhotoItems)
                {
                    if (!photo.IsPathEmpty())
                    {
                        paths.Add(photo.PicturePath);
                    }
                }
                paths = GeometryHelper.Shuffle<string>(paths);
                for (int i = 0; i < this.PhotoItems.Count; i++)
                {
                    PictureItem item = (PictureItem) this.PhotoItems[i];
                    item.PicturePath = (i < paths.Count) ? paths[i] : null;
                    item.Placement = null;
                }
            }
        }

        /// <summary>
        /// Does nothing unless key is non-empty, image is non-null and index is a valid slot.
        /// </summary>
        public void AssignImage(string key, BitmapImage image, int index)
        {
            if (((((key != null) && (key.Length > 0)) && (image != null)) && (index >= 0)) && (index < this.PhotoItems.Count))
            {
                int existingIndex = -1;
                // Finds the last slot already showing key.
                for (int i = 0; i < this.PhotoItems.Count; i++)
                {
                    if (key.Equals(((PictureItem) this.PhotoItems[i]).PicturePath))
                    {
                        existingIndex = i;
                    }
                }
                // If key is already in another slot, the two slots swap paths and lose their
                // crops. ImageKeys and ImageCache are untouched because no new picture enters.
                if (existingIndex != -1)
                {
                    if (index != existingIndex)
                    {
                        PictureItem target = (PictureItem) this.PhotoItems[index];
                        PictureItem existing = (PictureItem) this.PhotoItems[existingIndex];
                        string path = target.PicturePath;
                        target.PicturePath = existing.PicturePath;
                        existing.PicturePath = path;
                        target.Placement = null;
                        existing.Placement = null;
                    }
                }
                else
                {
                    // Otherwise the code counts how many slots use the target's old path. If only
                    // the target used it, that path's entry in ImageKeys is overwritten with key;
                    // if the path is shared or the slot was empty, key is appended. Example: keys
                    // [a, b] with slots [a, b, a]. Putting c in slot 1 gives keys [a, c]; then
                    // putting d in slot 0 appends, giving [a, c, d].
                    PictureItem target = (PictureItem) this.PhotoItems[index];
                    int useCount = 0;
                    if (!target.IsPathEmpty())
                    {
                        foreach (PictureItem photo in this.PhotoItems)
                        {
                            if (target.PicturePath.Equals(photo.PicturePath))
                            {
                                useCount++;
                            }
                        }
                    }
                    if (useCount == 1)
                    {
                        // keyIndex starts at 0 and ends on the last ImageKeys entry equal to the
                        // old path.
                        int keyIndex = 0;
                        for (int j = 0; j < this.ImageKeys.Count; j++)
                        {
                            if (target.PicturePath.Equals(this.ImageKeys[j]))
                            {
                                keyIndex = j;
                            }
                        }
                        this.ImageKeys[keyIndex] = key;
                    }
                    else
                    {
                        this.ImageKeys.Add(key);
                    }
                    this.ImageCache[key] = image;
                    target.PicturePath = key;
                    target.Placement = null;
                }
            }
        }

        /// <summary>
        /// Removes the selected text item, if any, and then asks the subclass to redraw.
        /// </summary>
        public void DeleteSelected()
        {
            this.RemoveTextItem();
            this.RefreshView();
        }

        /// <summary>
        /// Opens the crop dialog on the background bitmap with the page's width-to-height ratio and
        /// the current background crop. SetBackgroundCrop replaces BackgroundPlacement, and null
        /// there returns to the centered crop.
        /// </summary>
        public void OpenCropDialog()
        {
            CropDialog dialog = new CropDialog();
            dialog.Owner = this.OwnerWindow;
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            dictionary.Add("TC_CROP_BACKGROUND_PHOTO_KEY", "TC_CROP_BACKGROUND_PHOTO_KEY");
            dialog.Open(this.BackgroundImage, ((double) this.Width) / ((double) this.Height), this.BackgroundPlacement, true, OffsetIndex.Minus1, dictionary);
        }

        public void SetBackgroundCrop(ImagePlacement placement)
        {
            this.BackgroundPlacement = placement;
        }

        /// <summary>
        /// All three points start at the press. With no locks, text handling goes first, and the
        /// subclass sees the press only if no text ended up selected. Locking images sends the
        /// press only to the text side, locking text sends it only to the subclass, and locking
        /// both drops it.
        /// </summary>
        public void HandleMouseDown(CollageCanvas2 canvas, Point point, double viewWidth, double viewHeight, MouseButtonEventArgs args)
        {
            this.PressPoint = new Point(point.X, point.Y);
            this.PreviousPoint = new Point(point.X, point.Y);
            this.CurrentPoint = new Point(point.X, point.Y);
            if (!this.LockPickedImages && !this.LockTextItems)
            {
                this.BeginTextInteraction(canvas, point, viewWidth, viewHeight, args);
                if (this.SelectedTextIndex != -1)
                {
                    return;
                }
                this.OnMouseDown(canvas, point, viewWidth, viewHeight, args);
            }
            else if (this.LockPickedImages && !this.LockTextItems)
            {
                this.BeginTextInteraction(canvas, point, viewWidth, viewHeight, args);
            }
            else if (this.LockTextItems && !this.LockPickedImages)
            {
                this.OnMouseDown(canvas, point, viewWidth, viewHeight, args);
            }
        }

        /// <summary>
        /// With no locks, an image selection without a text selection goes to the subclass first,
        /// and the text drag runs only if the subclass cleared that selection. Otherwise the text
        /// drag runs first, and the subclass is reached only when no text is selected. The lock
        /// cases route as in HandleMouseDown.
        /// </summary>
        public void HandleMouseMove(CollageCanvas2 canvas, Point point, double viewWidth, double viewHeight)
        {
            this.PreviousPoint = new Point(this.CurrentPoint.X, this.CurrentPoint.Y);
            this.CurrentPoint = new Point(point.X, point.Y);
            if (!this.LockPickedImages && !this.LockTextItems)
            {
                if ((this.SelectedTextIndex == -1) && (this.SelectedImageIndex != -1))
                {
                    this.OnMouseMove(canvas, point, viewWidth, viewHeight);
                    if (this.SelectedImageIndex != -1)
                    {
                        return;
                    }
                    this.DragSelectedItem(canvas, point, viewWidth, viewHeight);
                }
                else
                {
                    this.DragSelectedItem(canvas, point, viewWidth, viewHeight);
                    if (this.SelectedTextIndex != -1)
                    {
                        return;
                    }
                    this.OnMouseMove(canvas, point, viewWidth, viewHeight);
                }
            }
            else if (this.LockPickedImages && !this.LockTextItems)
            {
                this.DragSelectedItem(canvas, point, viewWidth, viewHeight);
            }
            else if (this.LockTextItems && !this.LockPickedImages)
            {
                this.OnMouseMove(canvas, point, viewWidth, viewHeight);
            }
        }

        /// <summary>
        /// Routes the release the same way as HandleMouseMove, with EndInteraction in place of the
        /// text drag.
        /// </summary>
        public void HandleMouseUp(CollageCanvas2 canvas, Point point, double viewWidth, double viewHeight, MouseButtonEventArgs args)
        {
            this.PreviousPoint = new Point(this.CurrentPoint.X, this.CurrentPoint.Y);
            this.CurrentPoint = new Point(point.X, point.Y);
            if (!this.LockPickedImages && !this.LockTextItems)
            {
                if ((this.SelectedTextIndex == -1) && (this.SelectedImageIndex != -1))
                {
                    this.OnMouseUp(canvas, point, viewWidth, viewHeight, args);
                    if (this.SelectedImageIndex != -1)
                    {
                        return;
                    }
                    this.EndInteraction(canvas, point, viewWidth, viewHeight, args);
                }
                else
                {
                    this.EndInteraction(canvas, point, viewWidth, viewHeight, args);
                    if (this.SelectedTextIndex != -1)
                    {
                        return;
                    }
                    this.OnMouseUp(canvas, point, viewWidth, viewHeight, args);
                }
            }
            else if (this.LockPickedImages && !this.LockTextItems)
            {
                this.EndInteraction(canvas, point, viewWidth, viewHeight, args);
            }
            else if (this.LockTextItems && !this.LockPickedImages)
            {
                this.OnMouseUp(canvas, point, viewWidth, viewHeight, args);
            }
        }

        /// <summary>
        /// The bounds check includes the edges, so a point exactly on 0 or on the view size still
        /// reaches OnMouseInBounds.
        /// </summary>
        public virtual void HandleMouseInBounds(CollageCanvas2 canvas, Point point, double viewWidth, double viewHeight)
        {
            if (((point.X >= 0.0) && (point.X <= viewWidth)) && ((point.Y >= 0.0) && (point.Y <= viewHeight)))
            {
                this.OnMouseInBounds(canvas, point, viewWidth, viewHeight);
            }
        }

        public virtual void OnMouseInBounds(CollageCanvas2 canvas, Point point, double viewWidth, double viewHeight)
        {
        }

        /// <summary>
        /// The order of steps sets the stacking: background, tiled watermark, subclass layers, text
        /// items, then the expiry text and the corner watermark, each added as new visuals to
        /// container. The watermark steps run only on final renders when Registration.GetSettings()
        /// returns FontSizeOption.Size25.
        /// </summary>
        public void RenderCanvas(ContainerVisual container, double viewWidth, double viewHeight, double offsetX, double offsetY, bool isFinalRender, System.ComponentModel.BackgroundWorker worker, double scaleX, double scaleY)
        {
            if (isFinalRender)
            {
                this.IsWatermarkPending = false;
            }
            // A transparent background wins over the image and the color. On screen, each axis
            // gets the floor of view size over tile size plus one tiles, so the view is covered.
            // In the final render nothing is drawn, so the background stays empty.
            if (this.TransparentBackground)
            {
                if (!isFinalRender)
                {
                    int columns = (int) ((viewWidth / this.TransparentPattern.Width) + 1.0);
                    int rows = (int) ((viewHeight / this.TransparentPattern.Height) + 1.0);
                    for (int column = 0; column < columns; column++)
                    {
                        for (int row = 0; row < rows; row++)
                        {
                            DrawingVisual visual = new DrawingVisual();
                            using (DrawingContext context = visual.RenderOpen())
                            {
                                context.DrawImage(this.TransparentPattern, new Rect((double) (column * this.TransparentPattern.Width), (double) (row * this.TransparentPattern.Height), (double) this.TransparentPattern.Width, (double) this.TransparentPattern.Height));
                            }
                            container.Children.Add(visual);
                        }
                    }
                }
            }
            else if (this.HasBackgroundImage)
            {
                if (this.BackgroundImage == null)
                {
                    this.LoadBackgroundImage(this.BackgroundImageName);
                }
                if (this.BackgroundImageTiled)
                {
                    int column;
                    int row;
                    // When no row count is set, one is derived and stored: Height / Resolution
                    // divided by (tile height / 96), plus 2. Example: Height 3000 and Resolution
                    // 300 give 10, and a tile 192 high gives 2, so there are 10 / 2 + 2 = 7 rows.
                    if (this.BackgroundImageRows <= 0)
                    {
                        this.BackgroundImageRows = (int) (((((double) this.Height) / ((double) this.Resolution)) / (((double) this.BackgroundImage.Height) / 96.0)) + 2.0);
                    }
                    // Tiles keep the image's aspect. One extra column is added, and the margins
                    // split any overflow evenly on both sides. Example: viewHeight 700 with 7 rows
                    // gives tiles 100 high, and an aspect of 1.5 makes them 150 wide. A viewWidth
                    // of 1000 then gives 7 columns totalling 1050, so marginX = 25 and marginY =
                    // 0.
                    double tileHeight = viewHeight / ((double) this.BackgroundImageRows);
                    double tileWidth = tileHeight * (this.BackgroundImage.Width / this.BackgroundImage.Height);
                    int columns = ((int) (viewWidth / tileWidth)) + 1;
                    double marginX = ((columns * tileWidth) - viewWidth) / 2.0;
                    double marginY = ((this.BackgroundImageRows * tileHeight) - viewHeight) / 2.0;
                    for (column = 0; column < columns; column++)
                    {
                        for (row = 0; row < this.BackgroundImageRows; row++)
                        {
                            DrawingVisual tileVisual = new DrawingVisual();
                            using (DrawingContext tileContext = tileVisual.RenderOpen())
                            {
                                tileContext.DrawImage(this.BackgroundImage, new Rect((column * tileWidth) - marginX, (row * tileHeight) - marginY, tileWidth, tileHeight));
                            }
                            container.Children.Add(tileVisual);
                        }
                    }
                }
                else
                {
                    // An untiled background image is drawn through the photo path with
                    // BackgroundImageName as key. It is drawn at full resolution in the final
                    // render and cropped by BackgroundPlacement.
                    this.DrawPhotoToVisualScaled(container, this.BackgroundImageName, isFinalRender, true, new Rect(0.0, 0.0, viewWidth, viewHeight), this.BackgroundPlacement, 1.0);
                }
            }
            else
            {
                // With neither transparency nor an image, the view is filled with BackgroundColor.
                DrawingVisual colorVisual = new DrawingVisual();
                using (DrawingContext colorContext = colorVisual.RenderOpen())
                {
                    colorContext.DrawRectangle(new SolidColorBrush(this.BackgroundColor), null, new Rect(0.0, 0.0, viewWidth, viewHeight));
                }
                container.Children.Add(colorVisual);
            }
            if (isFinalRender && (Registration.GetSettings() == FontSizeOption.Size25))
            {
                this.DrawTiledWatermark(container, viewWidth, viewHeight, isFinalRender);
            }
            this.RenderLayers(container, viewWidth, viewHeight, offsetX, offsetY, isFinalRender, worker, scaleX, scaleY);
            this.DrawTextItems(container, viewWidth, viewHeight, isFinalRender);
            if (isFinalRender && (Registration.GetSettings() == FontSizeOption.Size25))
            {
                if (Registration.IsTrialExpired())
                {
                    // Drawn only when Registration.IsTrialExpired returns true. The font size
                    // scales with the view's shorter side over 1800, so a 1800-unit short side
                    // gets 50. Columns are the number of text widths that fit, and rows the number
                    // of line heights that fit divided by 6, each at least 1. Copies sit on an
                    // even grid offset 10 units from the top-left.
                    string text = "Trial Expired, Buy from: www.picture-montage.example";
                    double shortSide = (viewWidth < viewHeight) ? viewWidth : viewHeight;
                    double fontSize = 50.0 * (shortSide / 1800.0);
                    FormattedText darkText = new FormattedText(text, System.Globalization.CultureInfo.InstalledUICulture, FlowDirection.LeftToRight, new Typeface(new FontFamily("Georgia"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), fontSize, new SolidColorBrush(Color.FromRgb(0, 0, 0)));
                    FormattedText lightText = new FormattedText(text, System.Globalization.CultureInfo.InstalledUICulture, FlowDirection.LeftToRight, new Typeface(new FontFamily("Georgia"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), fontSize, new SolidColorBrush(Color.FromRgb(0xff, 0xff, 0xff)));
                    double marginX = 10.0;
                    int columns = (int) (viewWidth / ((double) darkText.Width));
                    if (columns < 1)
                    {
                        columns = 1;
                    }
                    double marginY = 10.0;
                    int rows = (int) (viewHeight / ((double) darkText.Height));
                    rows /= 6;
                    if (rows < 1)
                    {
                        rows = 1;
                    }
                    // Dark and light copies alternate from cell to cell. The toggle carries over
                    // between columns, so with an even row count every column starts dark.
                    bool useLight = false;
                    int column = 0;
                    while (column < columns)
                    {
                        int row = 0;
                        while (row < rows)
                        {
                            DrawingVisual textVisual = new DrawingVisual();
                            using (DrawingContext textContext = textVisual.RenderOpen())
                            {
                                Point origin = new Point(marginX + ((viewWidth / ((double) columns)) * ((double) column)), marginY + ((viewHeight / ((double) rows)) * ((double) row)));
                                if (useLight)
                                {
                                    textContext.DrawText(lightText, origin);
                                }
                                else
                                {
                                    textContext.DrawText(darkText, origin);
                                }
                            }
                            container.Children.Add(textVisual);
                            useLight = !useLight;
                            row++;
                        }
                        column++;
                    }
                }
                // The corner watermark is a third-and-a-half of the shorter side wide (shorter
                // side / 3.5), takes its height from the bitmap's pixel aspect, and sits 20 units
                // in from the bottom-right corner.
                BitmapImage image = new BitmapImage(new Uri("pack://application:,,,/Images/watermark.png"));
                DrawingVisual watermarkVisual = new DrawingVisual();
                using (DrawingContext watermarkContext = watermarkVisual.RenderOpen())
                {
                    double shortestSide = (viewWidth < viewHeight) ? viewWidth : viewHeight;
                    double width = shortestSide / 3.5;
                    double height = width * (((double) image.PixelHeight) / ((double) image.PixelWidth));
                    watermarkContext.DrawImage(image, new Rect((viewWidth - 20.0) - width, (viewHeight - 20.0) - height, width, height));
                }
                container.Children.Add(watermarkVisual);
            }
        }

        /// <summary>
        /// Lays gray and white copies of a text line in a grid rotated 30 degrees. The font size
        /// scales with the shorter side over 1800, giving 30 at 1800. Columns are the text widths
        /// that fit, halved, and rows are the line heights that fit divided by 8, each at least 1.
        /// </summary>
        public void DrawTiledWatermark(ContainerVisual container, double viewWidth, double viewHeight, bool isFinalRender)
        {
            string text = "www.picture-montage.example";
            double shortSide = (viewWidth < viewHeight) ? viewWidth : viewHeight;
            double fontRenderingEmSize = 30.0 * (shortSide / 1800.0);
            FormattedText grayText = new FormattedText(text, System.Globalization.CultureInfo.InstalledUICulture, FlowDirection.LeftToRight, new Typeface(new FontFamily("Georgia"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), fontRenderingEmSize, new SolidColorBrush(Color.FromRgb(170, 170, 170)));
            FormattedText whiteText = new FormattedText(text, System.Globalization.CultureInfo.InstalledUICulture, FlowDirection.LeftToRight, new Typeface(new FontFamily("Georgia"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), fontRenderingEmSize, new SolidColorBrush(Color.FromRgb(0xff, 0xff, 0xff)));
            int columns = (int) (viewWidth / ((double) grayText.Width));
            columns /= 2;
            if (columns < 1)
            {
                columns = 1;
            }
            int rows = (int) (viewHeight / ((double) grayText.Height));
            rows /= 8;
            if (rows < 1)
            {
                rows = 1;
            }
            // The loops run from −3 to +3 times the column and row counts, so the unrotated grid
            // reaches well past the view on every side. Example: an 1800-wide view and a 300-wide
            // line give 3 columns, so column runs from −9 to 8.
            int column = -3 * columns;
            while (column < (3 * columns))
            {
                for (int row = -3 * rows; row < (3 * rows); row++)
                {
                    bool useWhite = false;
                    // Cells whose absolute column and row have the same parity are gray and the
                    // others white, giving a checkerboard. Math.Abs keeps negative indexes in the
                    // pattern, since −1 % 2 is −1 in C#.
                    if ((((Math.Abs(column) % 2) == 0) && ((Math.Abs(row) % 2) == 0)) || (((Math.Abs(column) % 2) == 1) && ((Math.Abs(row) % 2) == 1)))
                    {
                        useWhite = false;
                    }
                    else
                    {
                        useWhite = true;
                    }
                    DrawingVisual visual = new DrawingVisual();
                    using (DrawingContext context = visual.RenderOpen())
                    {
                        // The rotation is pushed before the text is drawn, so each origin is
                        // placed in a frame rotated about the view's origin.
                        context.PushTransform(new RotateTransform(30.0));
                        Point origin = new Point(10.0 + ((viewWidth / ((double) columns)) * column), 10.0 + ((viewHeight / ((double) rows)) * row));
                        if (useWhite)
                        {
                            context.DrawText(whiteText, origin);
                        }
                        else
                        {
                            context.DrawText(grayText, origin);
                        }
                    }
                    container.Children.Add(visual);
                }
                column++;
            }
        }

        /// <summary>
        /// 0 makes Width at least Height and 1 makes Height at least Width, swapping the two when
        /// needed. Any other value only clears the selection.
        /// </summary>
        public virtual void SetOrientation(int orientation)
        {
            this.ClearSelection();
            if (orientation == 0)
            {
                if (this.Height > this.Width)
                {
                    int height = this.Height;
                    this.Height = this.Width;
                    this.Width = height;
                }
            }
            else if ((orientation == 1) && (this.Height < this.Width))
            {
                int height = this.Height;
                this.Height = this.Width;
                this.Width = height;
            }
        }

        /// <summary>
        /// When the size's orientation matters, its dimensions are used as given. Otherwise the
        /// current orientation is kept: the longer of the size's two sides goes to whichever page
        /// side is currently longer, and a square page counts as wider. Example: a page 2000 wide
        /// and 3000 high given 3600×2400 becomes 2400 wide and 3600 high.
        /// </summary>
        public virtual void ApplyDimensions(PrintSize size)
        {
            this.ClearSelection();
            if (size.OrientationMatters)
            {
                this.Width = size.PixelWidth;
                this.Height = size.PixelHeight;
            }
            else if (this.Height > this.Width)
            {
                this.Height = (size.PixelHeight > size.PixelWidth) ? size.PixelHeight : size.PixelWidth;
                this.Width = (size.PixelHeight > size.PixelWidth) ? size.PixelWidth : size.PixelHeight;
            }
            else
            {
                this.Height = (size.PixelHeight > size.PixelWidth) ? size.PixelWidth : size.PixelHeight;
                this.Width = (size.PixelHeight > size.PixelWidth) ? size.PixelHeight : size.PixelWidth;
            }
            this.Resolution = size.Resolution;
        }

        /// <summary>
        /// Only a successful load changes anything. On a null result the name, the bitmap and
        /// HasBackgroundImage keep their old values.
        /// </summary>
        public void LoadBackgroundImage(string name)
        {
            BitmapImage image = GeometryHelper.LoadImage(name, false, 0x280);
            if (image != null)
            {
                this.BackgroundImageName = name;
                this.BackgroundImage = image;
                this.HasBackgroundImage = true;
            }
        }

        /// <summary>
        /// A new item copies the last item's settings through Clone, so it starts in the same
        /// style; an empty list gets a fresh TextItem. The new item is selected unless text is
        /// locked.
        /// </summary>
        public void AddTextItem()
        {
            this.ClearSelection();
            if (this.TextItems.Count > 0)
            {
                TextItem item = (TextItem) this.TextItems[this.TextItems.Count - 1];
                this.TextItems.Add(item.Clone());
            }
            else
            {
                this.TextItems.Add(new TextItem());
            }
            if (!this.LockTextItems)
            {
                this.SelectedTextIndex = this.TextItems.Count - 1;
            }
        }

        /// <summary>
        /// Acts only while a text item is selected. The copy goes to the end of the list, so it is
        /// drawn on top, and " Copy" is appended to its text.
        /// </summary>
        public void DuplicateTextItem()
        {
            if (this.SelectedTextIndex >= 0)
            {
                int index = this.SelectedTextIndex;
                TextItem item = (TextItem) this.TextItems[index];
                TextItem copy = item.Clone();
                copy.Text = item.Text + " Copy";
                this.TextItems.Add(copy);
                if (!this.LockTextItems)
                {
                    this.SelectedTextIndex = this.TextItems.Count - 1;
                }
            }
        }

        /// <summary>
        /// The selection is cleared before RemoveAt, so SelectedTextIndex never points past the
        /// shortened list. Items after the removed one move down one index.
        /// </summary>
        public void RemoveTextItem()
        {
            if (this.SelectedTextIndex >= 0)
            {
                int index = this.SelectedTextIndex;
                this.ClearTextSelection();
                this.TextItems.RemoveAt(index);
            }
        }

        /// <summary>
        /// Codes 0 to 3 map to Left, Center, Right and Justify; any other code leaves the alignment
        /// unchanged.
        /// </summary>
        public void SetTextAlignment(int alignment)
        {
            TextItem item = this.GetSelectedText();
            if (item != null)
            {
                if (alignment == 0)
                {
                    item.Alignment = TextAlignment.Left;
                }
                else if (alignment == 1)
                {
                    item.Alignment = TextAlignment.Center;
                }
                else if (alignment == 2)
                {
                    item.Alignment = TextAlignment.Right;
                }
                else if (alignment == 3)
                {
                    item.Alignment = TextAlignment.Justify;
                }
            }
        }

        public void SetTextColor(Color color)
        {
            TextItem item = this.GetSelectedText();
            if (item != null)
            {
                item.TextColor = color;
            }
        }

        public void SetTextOpacity(double value)
        {
            TextItem item = this.GetSelectedText();
            if (item != null)
            {
                item.Opacity = value;
            }
        }

        public void SetTextBackgroundColor(Color color)
        {
            TextItem item = this.GetSelectedText();
            if (item != null)
            {
                item.BackgroundColor = color;
            }
        }

        public void SetTextBackgroundOpacity(double value)
        {
            TextItem item = this.GetSelectedText();
            if (item != null)
            {
                item.BackgroundOpacity = value;
            }
        }

        /// <summary>
        /// Rotation is in radians, and each call turns the selected item by π/180, one degree.
        /// </summary>
        public void RotateTextClockwise()
        {
            TextItem item = this.GetSelectedText();
            if (item != null)
            {
                item.Rotation += 0.017453292519943295;
            }
        }

        public void RotateTextCounterClockwise()
        {
            TextItem item = this.GetSelectedText();
            if (item != null)
            {
                item.Rotation -= 0.017453292519943295;
            }
        }

        public void ResetTextRotation()
        {
            TextItem item = this.GetSelectedText();
            if (item != null)
            {
                item.Rotation = 0.0;
            }
        }

        public void FitTextToPage()
        {
            TextItem item = this.GetSelectedText();
            if (item != null)
            {
                item.FitToWidth(this.Width, this.Width, this.Height);
            }
        }

        /// <summary>
        /// Every press starts with no drag and no handle. Handles are tested only on the item that
        /// is already selected, so a first press can select an item but cannot grab a handle.
        /// Grabbing one sets a cursor that matches the item's rotation.
        /// </summary>
        public void BeginTextInteraction(CollageCanvas2 canvas, Point point, double viewWidth, double viewHeight, MouseButtonEventArgs args)
        {
            this.IsDragging = false;
            this.CurrentDragMode = OneBasedLevel.None;
            if (this.SelectedTextIndex >= 0)
            {
                TextItem item = (TextItem) this.TextItems[this.SelectedTextIndex];
                this.CurrentDragMode = item.HitTestHandle(point, viewWidth, viewHeight, this.Width, this.Height);
                // OneBasedLevel.None marks "no handle grabbed" here and in DragSelectedItem,
                // DrawTextItems and EndInteraction. Any other value means HitTestHandle found a
                // handle on the selected item, and the drag resizes it instead of moving it.
                if (this.CurrentDragMode != OneBasedLevel.None)
                {
                    Cursor cursor = GeometryHelper.GetRotatedCursor(item.GetRotationZone());
                    canvas.Cursor = cursor;
                }
            }
            // With no handle grabbed, a miss clears the text selection but keeps any image
            // selection. A single click on an item selects it and clears the image selection, and
            // Ctrl-clicking the item already selected deselects it. A double click leaves the
            // selection as it was.
            if (this.CurrentDragMode == OneBasedLevel.None)
            {
                int index = this.HitTestTextItem(point, viewWidth, viewHeight);
                if (index < 0)
                {
                    this.ClearTextSelection();
                }
                else if (args.ClickCount == 1)
                {
                    if (this.SelectedTextIndex == index)
                    {
                        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            this.ClearTextSelection();
                            return;
                        }
                    }
                    this.ClearTextSelection();
                    this.ClearImageSelection();
                    this.SelectedTextIndex = index;
                    canvas.Cursor = Cursors.Hand;
                }
            }
        }

        /// <summary>
        /// Runs on every move that is routed to text, even with no text selected, so IsDragging
        /// becomes true and the guides are cleared at each step.
        /// </summary>
        public void DragSelectedItem(CollageCanvas2 canvas, Point point, double viewWidth, double viewHeight)
        {
            this.IsDragging = true;
            this.HasSnapGuides = false;
            this.VerticalSnapValues = new ArrayList();
            this.HorizontalSnapValues = new ArrayList();
            if (this.SelectedTextIndex >= 0)
            {
                TextItem item = (TextItem) this.TextItems[this.SelectedTextIndex];
                if (this.CurrentDragMode != OneBasedLevel.None)
                {
                    // Both points are mapped back through the item's inverse transform, so the
                    // step is measured along the item's own, possibly rotated, x axis.
                    TransformGroup transform = item.CreateTransform(viewWidth, viewHeight);
                    Point current = transform.Inverse.Transform(this.CurrentPoint);
                    Point previous = transform.Inverse.Transform(this.PreviousPoint);
                    double delta = current.X - previous.X;
                    // The delta is a fraction of viewWidth, so WidthFactor stays
                    // resolution-independent. TextLeftHandle reverses the sign of the delta. The floor of
                    // 0.001 keeps the width positive when a handle is dragged past the opposite
                    // edge.
                    item.WidthFactor += (((this.CurrentDragMode == OneBasedLevel.TextLeftHandle) ? -1 : 1) * delta) / viewWidth;
                    if (item.WidthFactor < 0.001)
                    {
                        item.WidthFactor = 0.001;
                    }
                }
                else
                {
                    // A plain drag moves the center by the step as a fraction of the view, keeping
                    // Center in page fractions. For example, a 24-unit step in a 2400-wide view
                    // adds 0.01 to Center.X before snapping.
                    double deltaX = (this.CurrentPoint.X - this.PreviousPoint.X) / viewWidth;
                    double deltaY = (this.CurrentPoint.Y - this.PreviousPoint.Y) / viewHeight;
                    Point moved = new Point(item.Center.X + deltaX, item.Center.Y + deltaY);
                    item.Center = this.SnapToGuides(moved);
                }
            }
        }

        /// <summary>
        /// Snap targets are the page center 0.5 on both axes, the centers of all other items, and
        /// the left and right edges of unrotated items. Edges are compared only while the moving
        /// item is also unrotated.
        /// </summary>
        public Point SnapToGuides(Point point)
        {
            TextItem item = (TextItem) this.TextItems[this.SelectedTextIndex];
            HashSet<double> centersX = new HashSet<double>();
            centersX.Add(0.5);
            HashSet<double> leftEdges = new HashSet<double>();
            HashSet<double> rightEdges = new HashSet<double>();
            HashSet<double> centersY = new HashSet<double>();
            centersY.Add(0.5);
            for (int i = 0; i < this.TextItems.Count; i++)
            {
                if (i != this.SelectedTextIndex)
                {
                    TextItem other = (TextItem) this.TextItems[i];
                    centersX.Add(other.Center.X);
                    centersY.Add(other.Center.Y);
                    if (other.Rotation == 0.0)
                    {
                        leftEdges.Add(other.Center.X - (other.WidthFactor * 0.5));
                        rightEdges.Add(other.Center.X + (other.WidthFactor * 0.5));
                    }
                }
            }
            this.HasSnapGuides = false;
            this.VerticalSnapValues = new ArrayList();
            this.HorizontalSnapValues = new ArrayList();
            // -9999999 marks an axis with no snap. Each match overwrites the one before, so on x a
            // right-edge match beats a left-edge match, which beats a center match, yet every
            // match is still listed as a guide.
            double snappedX = -9999999.0;
            double snappedY = -9999999.0;
            foreach (double value in centersX)
            {
                if (Math.Abs((double) (value - point.X)) < 0.0025)
                {
                    this.HasSnapGuides = true;
                    snappedX = value;
                    this.VerticalSnapValues.Add(value);
                }
            }
            foreach (double value in leftEdges)
            {
                // Compares the moving item's left edge with each other item's left edge and, on a
                // match, places the center half a width to the right. Example: a width of 0.2 and
                // a center of 0.501 put the left edge at 0.401, within 0.0025 of an edge at 0.4,
                // so the center becomes 0.5.
                if ((item.Rotation == 0.0) && (Math.Abs((double) (value - (point.X - (item.WidthFactor * 0.5)))) < 0.0025))
                {
                    this.HasSnapGuides = true;
                    snappedX = value + (item.WidthFactor * 0.5);
                    this.VerticalSnapValues.Add(value);
                }
            }
            foreach (double value in rightEdges)
            {
                if ((item.Rotation == 0.0) && (Math.Abs((double) (value - (point.X + (item.WidthFactor * 0.5)))) < 0.0025))
                {
                    this.HasSnapGuides = true;
                    snappedX = value - (item.WidthFactor * 0.5);
                    this.VerticalSnapValues.Add(value);
                }
            }
            // Vertically, only centers are matched.
            foreach (double value in centersY)
            {
                if (Math.Abs((double) (value - point.Y)) < 0.0025)
                {
                    this.HasSnapGuides = true;
                    snappedY = value;
                    this.HorizontalSnapValues.Add(value);
                }
            }
            if (this.HasSnapGuides)
            {
                if (snappedX != -9999999.0)
                {
                    point.X = snappedX;
                }
                if (snappedY != -9999999.0)
                {
                    point.Y = snappedY;
                }
            }
            // point is a struct copy, so the caller gets the snapped value only through this
            // return.
            return point;
        }

        /// <summary>
        /// Restores the arrow cursor only when a text item is selected, and always returns the drag
        /// mode to None.
        /// </summary>
        public void EndInteraction(CollageCanvas2 canvas, Point point, double viewWidth, double viewHeight, MouseButtonEventArgs args)
        {
            this.IsDragging = false;
            this.HasSnapGuides = false;
            this.VerticalSnapValues = new ArrayList();
            this.HorizontalSnapValues = new ArrayList();
            if (this.SelectedTextIndex >= 0)
            {
                canvas.Cursor = Cursors.Arrow;
            }
            this.CurrentDragMode = OneBasedLevel.None;
        }

        /// <summary>
        /// Draws a 12-unit white square with a black border, centered on point.
        /// </summary>
        public void DrawHandle(Point point, DrawingContext context)
        {
            Rect rect = new Rect(point.X - 6.0, point.Y - 6.0, 12.0, 12.0);
            context.DrawRectangle(Brushes.White, new Pen(Brushes.Black, 2.0), rect);
        }

        /// <summary>
        /// Each item gets two visuals that share its transform. The background rectangle is added
        /// first so it sits below, and the second visual holds the text with its selection frame
        /// and handles. Snap guides are drawn last, over every item.
        /// </summary>
        public void DrawTextItems(ContainerVisual container, double viewWidth, double viewHeight, bool isFinalRender)
        {
            if (this.TextItems.Count <= 0)
            {
                return;
            }
            for (int index = 0; index < this.TextItems.Count; index++)
            {
                TextItem item = (TextItem) this.TextItems[index];
                Rect bounds = item.GetTextBounds(viewWidth, this.Width, this.Height, isFinalRender);
                TransformGroup group = item.CreateTransform(viewWidth, viewHeight);
                // InsetRect receives minus 5% of the mean of the text's width and height for both
                // axes. For 200×100 bounds that is −7.5.
                Rect backgroundRect = GeometryHelper.InsetRect(bounds, (-(bounds.Width + bounds.Height) * 0.5) * 0.05, (-(bounds.Width + bounds.Height) * 0.5) * 0.05);
                DrawingVisual textVisual = new DrawingVisual();
                DrawingVisual backgroundVisual = new DrawingVisual();
                using (DrawingContext backgroundContext = backgroundVisual.RenderOpen())
                {
                    using (DrawingContext textContext = textVisual.RenderOpen())
                    {
                        textContext.PushTransform(group);
                        backgroundContext.PushTransform(group);
                        FormattedText text = item.CreateFormattedText(viewWidth, this.Width, this.Height);
                        textContext.DrawText(text, new Point(bounds.X, bounds.Y));
                        backgroundContext.DrawRectangle(new SolidColorBrush(item.BackgroundColor), null, backgroundRect);
                        Rect frame = item.GetInflatedBounds(bounds);
                        // On screen, the selected item gets a frame, plus a handle at the middle
                        // of each side unless it is being moved without a handle. While any drag
                        // runs, the other items show a dashed frame. Final renders draw neither.
                        if (!isFinalRender && (this.SelectedTextIndex == index))
                        {
                            textContext.DrawRectangle(null, new Pen(Brushes.DarkGray, 2.5), frame);
                            if (((this.SelectedTextIndex >= 0) && !isFinalRender) && (!this.IsDragging || (this.CurrentDragMode != OneBasedLevel.None)))
                            {
                                double right = (frame.X < (frame.X + frame.Width)) ? (frame.X + frame.Width) : frame.X;
                                double left = (frame.X > (frame.X + frame.Width)) ? (frame.X + frame.Width) : frame.X;
                                double middle = frame.Y + (frame.Height / 2.0);
                                this.DrawHandle(new Point(right, middle), textContext);
                                this.DrawHandle(new Point(left, middle), textContext);
                            }
                        }
                        else if (this.IsDragging && !isFinalRender)
                        {
                            Pen dashedPen = new Pen(Brushes.Gray, 1.0);
                            dashedPen.DashStyle = DashStyles.Dash;
                            textContext.DrawRectangle(null, dashedPen, frame);
                        }
                    }
                }
                // The text and the background get matching shadows scaled by viewWidth / 2400, so
                // the shadow keeps its proportion to the view at any render size. The offsets
                // become a direction in degrees, via 180/π, and a depth equal to their length.
                // Example: offsets 0.2 and −0.2 in a 2400-wide view give (6, −6), a direction of
                // −45 and a depth of about 8.49.
                if (item.HasShadow)
                {
                    DropShadowEffect textShadow = new DropShadowEffect();
                    textShadow.BlurRadius = 30.0 * (viewWidth / 2400.0) * item.ShadowBlur;
                    textShadow.Opacity = 0.7;
                    double textShadowX = (30.0 * item.ShadowOffsetX) * (viewWidth * 1.0 / 2400.0);
                    double textShadowY = (30.0 * item.ShadowOffsetY) * (viewWidth * 1.0 / 2400.0);
                    textShadow.Direction = Math.Atan2(textShadowY, textShadowX) * 57.29577951308232;
                    textShadow.ShadowDepth = Math.Sqrt((textShadowX * textShadowX) + (textShadowY * textShadowY));
                    // Final renders use the quality bias, and screen renders use the faster
                    // performance bias.
                    if (isFinalRender)
                    {
                        textShadow.RenderingBias = RenderingBias.Quality;
                    }
                    else
                    {
                        textShadow.RenderingBias = RenderingBias.Performance;
                    }
                    textVisual.Effect = textShadow;
                    DropShadowEffect backgroundShadow = new DropShadowEffect();
                    backgroundShadow.BlurRadius = 30.0 * (viewWidth / 2400.0) * item.ShadowBlur;
                    backgroundShadow.Opacity = 0.7;
                    double backgroundShadowX = item.ShadowOffsetX * (viewWidth / 2400.0) * 30.0;
                    double backgroundShadowY = item.ShadowOffsetY * (viewWidth / 2400.0) * 30.0;
                    backgroundShadow.Direction = Math.Atan2(backgroundShadowY, backgroundShadowX) * 57.29577951308232;
                    backgroundShadow.ShadowDepth = Math.Sqrt((backgroundShadowX * backgroundShadowX) + (backgroundShadowY * backgroundShadowY));
                    if (isFinalRender)
                    {
                        backgroundShadow.RenderingBias = RenderingBias.Quality;
                    }
                    else
                    {
                        backgroundShadow.RenderingBias = RenderingBias.Performance;
                    }
                    backgroundVisual.Effect = backgroundShadow;
                }
                // BackgroundOpacity applies to the background visual only.
                backgroundVisual.Opacity = item.BackgroundOpacity;
                container.Children.Add(backgroundVisual);
                container.Children.Add(textVisual);
            }
            // Guides are stored as page fractions and drawn across the whole view, extending 5
            // units past each edge.
            if (this.IsDragging && this.HasSnapGuides && !isFinalRender)
            {
                DrawingVisual guideVisual = new DrawingVisual();
                using (DrawingContext guideContext = guideVisual.RenderOpen())
                {
                    Pen guidePen = new Pen(Brushes.Yellow, 1.5);
                    if (this.VerticalSnapValues != null)
                    {
                        foreach (double value in this.VerticalSnapValues)
                        {
                            guideContext.DrawLine(guidePen, new Point(viewWidth * value, -5.0), new Point(viewWidth * value, viewHeight + 5.0));
                        }
                    }
                    if (this.HorizontalSnapValues != null)
                    {
                        foreach (double value in this.HorizontalSnapValues)
                        {
                            guideContext.DrawLine(guidePen, new Point(-5.0, viewHeight * value), new Point(viewWidth + 5.0, viewHeight * value));
                        }
                    }
                }
                container.Children.Add(guideVisual);
            }
        }

        public bool IsImageSelected()
        {
            return (this.SelectedImageIndex >= 0);
        }

        public bool IsTextSelected()
        {
            return (this.SelectedTextIndex >= 0);
        }

        /// <summary>
        /// Returns null when nothing is selected.
        /// </summary>
        public TextItem GetSelectedText()
        {
            if (this.SelectedTextIndex == -1)
            {
                return null;
            }
            return (TextItem) this.TextItems[this.SelectedTextIndex];
        }

        public bool HasAnySelection()
        {
            return ((this.SelectedImageIndex >= 0) || (this.SelectedTextIndex >= 0));
        }
    }
}
