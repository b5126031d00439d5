/*
 * A crop window showing part of a picture inside a cell. cx and cy are its centre and l its width,
 * all as fractions of the image; its height, from getLinYDir, follows so that the window has the
 * cell's aspect ratio. getInitial makes a centred window that fills the cell, translate pans it by
 * pixel deltas, and fixToNotOverflow shrinks it back inside the image.
 */
using System.Windows;
using System.Windows.Ink;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrineRex.Classes.Model
{
    class PanZoomPos
    {
        public double cx;
        public double cy;
        public double l;

        public PanZoomPos(double mx, double my, double ml)
        {
            cx = mx;
            cy = my;
            l = ml;
        }

        public double getLinYDir(BitmapImage imageToDraw, double pastedRectWidth, double pastedRectHeight)
        {
            // Example: a 400 by 200 image in a 100 by 100 cell with l 0.5 gives 0.5 * 2 / 1 = 1.0,
            // the full image height.
            return l * ((imageToDraw.Width) / ((imageToDraw.Height) * (pastedRectWidth / pastedRectHeight)));
        }

        public bool isOverflowing(BitmapImage imageToDraw, double pastedRectWidth, double pastedRectHeight)
        {
            double lydir = getLinYDir(imageToDraw, pastedRectWidth, pastedRectHeight);
            // The 1e-9 tolerance keeps rounding at an exact edge from counting as overflow.
            if ((cx + l / 2.0 > 1.000000001) || (cx - l / 2.0 < -0.000000001) || (cy + lydir / 2.0 > 1.000000001) || (cy - lydir / 2.0 < -0.000000001))
            {
                return true;
            }
            return false;
        }

        public bool fixToNotOverflow(BitmapImage imageToDraw, double pastedRectWidth, double pastedRectHeight)
        {
            // Keeps the centre and sets l to the largest window around it that fits. largeAxis is
            // twice the distance from cx to the nearer side edge, the widest allowed l; smallAxis
            // is the same from cy, the tallest allowed height. Example: cx 0.3 and cy 0.8 give 0.6
            // and 0.4. Returns true only when the window overflowed and l was reset.
            if (isOverflowing(imageToDraw, pastedRectWidth, pastedRectHeight))
            {
                double smallAxis, largeAxis;
                if (cx <= 0.5 && cy <= 0.5)
                {
                    largeAxis = 2 * cx;
                    smallAxis = 2 * cy;
                }
                else if (cx <= 0.5 && cy >= 0.5)
                {
                    largeAxis = 2 * cx;
                    smallAxis = 2 * (1 - cy);
                }
                else if (cx >= 0.5 && cy <= 0.5)
                {
                    largeAxis = 2 * (1 - cx);
                    smallAxis = 2 * cy;
                }
                else
                {
                    largeAxis = 2 * (1 - cx);
                    smallAxis = 2 * (1 - cy);
                }
                // Takes the smaller of the two limits: the height limit converted to an l through
                // the cell and image aspects, or largeAxis.
                if (pastedRectWidth / pastedRectHeight < ((largeAxis * imageToDraw.Width) / (smallAxis * imageToDraw.Height)))
                {
                    l = (pastedRectWidth * smallAxis * imageToDraw.Height) / (pastedRectHeight * imageToDraw.Width);
                }
                else
                {
                    l = largeAxis;
                }
                return true;
            }
            return false;
        }

        //static function
        public static PanZoomPos getInitial(BitmapImage imageToDraw, double pastedRectWidth, double pastedRectHeight)
        {
            double l;
            // A cell that is relatively narrower than the image gets a window the full image
            // height but narrower than the image; otherwise the window spans the full width.
            // Example: a 400 by 200 image in a 100 by 100 cell gives l = 0.5.
            if (pastedRectWidth / pastedRectHeight < (((double)imageToDraw.Width) / ((double)imageToDraw.Height)))
            {
                l = (imageToDraw.Height * pastedRectWidth) / (imageToDraw.Width * pastedRectHeight);
            }
            else
            {
                l = 1;
            }
            return new PanZoomPos(0.5, 0.5, l);
        }

        public void translate(BitmapImage imageToDraw, double pastedRectWidth, double pastedRectHeight, double xt, double yt)
        {
            // Pixel deltas become image fractions, since l of the image spans the cell width.
            // Subtracting moves the window against the drag, so the picture follows the mouse.
            // Each axis is clamped to keep the window inside the image. Example: l 0.5, a cell 200
            // wide and a 40-pixel drag right move cx from 0.5 to 0.4.
            double xtFraction = (xt * l) / pastedRectWidth;
            double lydir = getLinYDir(imageToDraw, pastedRectWidth, pastedRectHeight);
            double ytFraction = (yt * lydir) / pastedRectHeight;
            if (cx - xtFraction - l / 2.0 < 0)
            {
                cx = l / 2.0;
            }
            else if (cx - xtFraction + l / 2.0 > 1)
            {
                cx = 1 - l / 2.0;
            }
            else
            {
                cx = cx - xtFraction;
            }

            if (cy - ytFraction - lydir / 2.0 < 0)
            {
                cy = lydir / 2.0;
            }
            else if (cy - ytFraction + lydir / 2.0 > 1)
            {
                cy = 1 - lydir / 2.0;
            }
            else
            {
                cy = cy - ytFraction;
            }
        }

    }
}
