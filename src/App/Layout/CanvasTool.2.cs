using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace App.Layout
{
    internal abstract partial class CanvasTool
    {
        /// <summary>
        /// Works out a size with the aspect ratio of currentSize that fits inside a box measured
        /// from the point maxSize. A zero PixelWidth makes the reference height infinite or NaN,
        /// since this is floating-point division and does not throw.
        /// </summary>
        public Size ComputeScaledSize(BitmapImage img, Point maxSize, Size currentSize)
        {
            // reference size derived from the image aspect ratio
            Size newSize = new Size(ConstantTable.GetDouble(12696), img.PixelHeight * ConstantTable.GetDouble(12704) / img.PixelWidth);

            // measure the point against the quadrant it lies in
            double width;
            double height;
            // Each axis uses either the coordinate itself or its distance from the far edge,
            // depending on which side of a fraction of the reference size it lies. On a tie both
            // <= and >= hold, so the earlier branch wins.
            if (maxSize.X <= newSize.Width / ConstantTable.GetDouble(12712) && maxSize.Y <= newSize.Height / ConstantTable.GetDouble(12720))
            {
                width = ConstantTable.GetDouble(12728) * maxSize.X;
                height = ConstantTable.GetDouble(12736) * maxSize.Y;
            }
            else if (maxSize.X <= newSize.Width / ConstantTable.GetDouble(12744) && maxSize.Y >= newSize.Height / ConstantTable.GetDouble(12752))
            {
                width = ConstantTable.GetDouble(12760) * maxSize.X;
                height = ConstantTable.GetDouble(12768) * (newSize.Height - maxSize.Y);
            }
            else if (maxSize.X >= newSize.Width / ConstantTable.GetDouble(12776) && maxSize.Y <= newSize.Height / ConstantTable.GetDouble(12784))
            {
                width = ConstantTable.GetDouble(12792) * (newSize.Width - maxSize.X);
                height = ConstantTable.GetDouble(12800) * maxSize.Y;
            }
            else
            {
                width = ConstantTable.GetDouble(12808) * (newSize.Width - maxSize.X);
                height = ConstantTable.GetDouble(12816) * (newSize.Height - maxSize.Y);
            }

            // fit the result to the aspect ratio of the current size
            double resultWidth;
            double resultHeight;
            // If the frame is relatively narrower than the box, keep the height and shrink the
            // width; otherwise keep the width. For example, a 200×100 box and a 300×300 frame give
            // 100×100.
            if (currentSize.Width / currentSize.Height < width / height)
            {
                resultHeight = height;
                resultWidth = resultHeight * (currentSize.Width / currentSize.Height);
            }
            else
            {
                resultWidth = width;
                resultHeight = resultWidth * (currentSize.Height / currentSize.Width);
            }

            // return results
            return new Size(resultWidth, resultHeight);
        }

        /// <summary>
        /// Calculates the inner image rectangle based on zoom data
        /// </summary>
        public static Rect ComputeDestinationRect(BitmapImage goalImage, Rect currentSize, CallbackHandler cropData)
        {
            // saved image size and positions
            Size imageSize = new Size(goalImage.PixelWidth, goalImage.PixelHeight);
            // The crop width follows the zoom factor and the pixel width, and the height copies
            // the frame's aspect ratio. For example, a 1000 px wide image at zoom 0.5 in a 400×300
            // frame gives 500×375.
            double width = imageSize.Width * cropData.ImageZoomFactor;
            double height = width * (currentSize.Height / currentSize.Width);
            // The side scales place the crop's anchor as a fraction of the image size, and the
            // crop is shifted back from that anchor by a part of its own size.
            double left = imageSize.Width * cropData.LeftRightSideScale - width / ConstantTable.GetDouble(12824);
            double top = imageSize.Height * cropData.TopBottomSideScale - height / ConstantTable.GetDouble(12832);

            // region out of the image bounds? Shrink it around its center
            if (left < ConstantTable.GetDouble(12840) || top < ConstantTable.GetDouble(12848) || left + width > imageSize.Width + ConstantTable.GetDouble(12856) || top + height > imageSize.Height + ConstantTable.GetDouble(12864))
            {
                double scaleX;
                double scaleY;
                // Same quadrant rule as ComputeScaledSize, but in fractions of the image: each
                // scale is measured from the nearer or farther image edge.
                if (cropData.LeftRightSideScale <= ConstantTable.GetDouble(12872) && cropData.TopBottomSideScale <= ConstantTable.GetDouble(12880))
                {
                    scaleX = ConstantTable.GetDouble(12888) * cropData.LeftRightSideScale;
                    scaleY = ConstantTable.GetDouble(12896) * cropData.TopBottomSideScale;
                }
                else if (cropData.LeftRightSideScale <= ConstantTable.GetDouble(12904) && cropData.TopBottomSideScale >= ConstantTable.GetDouble(12912))
                {
                    scaleX = ConstantTable.GetDouble(12920) * cropData.LeftRightSideScale;
                    scaleY = ConstantTable.GetDouble(12928) * (ConstantTable.GetDouble(12936) - cropData.TopBottomSideScale);
                }
                else if (cropData.LeftRightSideScale >= ConstantTable.GetDouble(12944) && cropData.TopBottomSideScale <= ConstantTable.GetDouble(12952))
                {
                    scaleX = ConstantTable.GetDouble(12960) * (ConstantTable.GetDouble(12968) - cropData.LeftRightSideScale);
                    scaleY = ConstantTable.GetDouble(12976) * cropData.TopBottomSideScale;
                }
                else
                {
                    scaleX = ConstantTable.GetDouble(12984) * (ConstantTable.GetDouble(12992) - cropData.LeftRightSideScale);
                    scaleY = ConstantTable.GetDouble(13000) * (ConstantTable.GetDouble(13008) - cropData.TopBottomSideScale);
                }

                // keep the aspect ratio of the current size
                if (currentSize.Width / currentSize.Height < scaleX * imageSize.Width / (scaleY * imageSize.Height))
                {
                    height = scaleY * imageSize.Height;
                    width = height * (currentSize.Width / currentSize.Height);
                    left = imageSize.Width * cropData.LeftRightSideScale - width / ConstantTable.GetDouble(13016);
                    top = imageSize.Height * cropData.TopBottomSideScale - height / ConstantTable.GetDouble(13024);
                }
                else
                {
                    width = scaleX * imageSize.Width;
                    height = width * (currentSize.Height / currentSize.Width);
                    left = imageSize.Width * cropData.LeftRightSideScale - width / ConstantTable.GetDouble(13032);
                    top = imageSize.Height * cropData.TopBottomSideScale - height / ConstantTable.GetDouble(13040);
                }
            }

            // return value
            return new Rect(left, top, width, height);
        }

        public static Rect ComputeSourceRect(BitmapImage goalImage, Rect currentSize, CallbackHandler cropData)
        {
            // saved image size and positions
            Size imageSize = new Size(goalImage.PixelWidth, goalImage.PixelHeight);
            Rect result;
            // A null cropData falls back to a default crop. Otherwise the zoom-based rectangle is
            // used unchanged.
            if (cropData != null)
            {
                result = ComputeDestinationRect(goalImage, currentSize, cropData);
            }
            else
            {
                // default target zoom with respect to current size
                Rect imageRect = new Rect(ConstantTable.GetDouble(13048), ConstantTable.GetDouble(13056), imageSize.Width, imageSize.Height);
                double left;
                double top;
                // Only the axis where the image is relatively longer than the frame gets an
                // offset. For example, a 1000×500 image in a 400×400 frame has 1000 −
                // 400·(500/400) = 500 excess pixels across.
                if (imageSize.Height / imageSize.Width < currentSize.Height / currentSize.Width)
                {
                    left = (imageSize.Width - currentSize.Width * (imageSize.Height / currentSize.Height)) / ConstantTable.GetDouble(13064);
                    top = ConstantTable.GetDouble(13072);
                }
                else
                {
                    left = ConstantTable.GetDouble(13080);
                    top = (imageSize.Height - currentSize.Height * (imageSize.Width / currentSize.Width)) / ConstantTable.GetDouble(13088);
                }
                // The rectangle keeps the full image size; only its position moves.
                result = Rect.Offset(imageRect, -left, -top);
            }

            // return value
            return result;
        }

        public void DrawImage(DrawingContext drawingContext, string imagePath, bool firstFlag, bool secondFlag, Rect currentSize, CallbackHandler cropData, double firstValue, double secondValue)
        {
            // The renderer receives exactly one target, with the other passed as null.
            DrawPageContent(null, drawingContext, imagePath, firstFlag, secondFlag, currentSize, cropData, firstValue, secondValue);
        }

        public void DrawImage(ContainerVisual visual, string imagePath, bool firstFlag, bool secondFlag, Rect currentSize, CallbackHandler cropData, double firstValue, double secondValue)
        {
            DrawPageContent(visual, null, imagePath, firstFlag, secondFlag, currentSize, cropData, firstValue, secondValue);
        }

        public void DrawImage(ContainerVisual visual, string imagePath, bool firstFlag, bool secondFlag, Rect currentSize, CallbackHandler cropData, double firstValue)
        {
            // Supplies the omitted secondValue from the constant table.
            DrawImage(visual, imagePath, firstFlag, secondFlag, currentSize, cropData, firstValue, ConstantTable.GetDouble(13096));
        }
    }
}
