/*
 * Tracks a window shaped w:h inside a bitmap, in coordinates normalized to the bitmap: CenterX and
 * CenterY locate its center and Scale is its width fraction. CreateCentered makes the largest
 * centered window, Shift moves it with clamping, and FitToBounds shrinks an overflowing one around
 * its center.
 */
using System.Windows;

namespace Collage
{
	public class ImagePlacement
	{
		public double CenterX;
		public double CenterY;
		public double Scale;

		public ImagePlacement(double sx, double sy, double ssl)
		{
			CenterX = sx;
			CenterY = sy;
			Scale = ssl;
		}

		public double NormalizedHeight(System.Windows.Media.Imaging.BitmapImage bitmapImage, double w, double h)
		{
			return Scale * bitmapImage.Width / (bitmapImage.Height * (w / h));
		}

		public bool IsOutOfBounds(System.Windows.Media.Imaging.BitmapImage bitmapImage, double w, double h)
		{
			double sh = NormalizedHeight(bitmapImage, w, h);
			// The 1e-9 tolerances absorb rounding, and the negated lower Y test also counts NaN as
			// out of bounds.
			bool overflowX = (CenterX + Scale / 2) > 1.000000001 || (CenterX - Scale / 2) < -0.000000001;
			bool overflowY = (CenterY + sh / 2) > 1.000000001 || !((CenterY - sh / 2) >= -0.000000001);

			if (overflowX || overflowY)
				return true;

			return false;
		}

		public bool FitToBounds(System.Windows.Media.Imaging.BitmapImage bitmapImage, double w, double h)
		{
			if (IsOutOfBounds(bitmapImage, w, h))
			{
				double m, n;
				// m and n are twice the distance from the center to the nearest side and the
				// nearest top or bottom, the largest width and height that fit there.
				if ((CenterX <= 0.5) && (CenterY <= 0.5))
				{
					m = 2 * CenterX;
					n = 2 * CenterY;
				}
				else if ((CenterX <= 0.5) && (CenterY >= 0.5))
				{
					m = 2 * CenterX;
					n = 2 * (1 - CenterY);
				}
				else if ((CenterX >= 0.5) && (CenterY <= 0.5))
				{
					m = 2 * (1 - CenterX);
					n = 2 * CenterY;
				}
				else
				{
					m = 2 * (1 - CenterX);
					n = 2 * (1 - CenterY);
				}

				// For example, with a 200x100 bitmap, w/h 1 and center (0.25, 0.5), m is 0.5 and n
				// is 1; the ratio 1 is not above 1, so Scale becomes 0.5 and the height is exactly
				// 1.
				if (w / h < m * bitmapImage.Width / (n * bitmapImage.Height))
				{
					Scale = (w * n * bitmapImage.Height) / (h * bitmapImage.Width);
				}
				else
				{
					Scale = m;
				}

				return true;
			}
			else
			{
				return false;
			}
		}

		public static ImagePlacement CreateCentered(System.Windows.Media.Imaging.BitmapImage bitmapImage, double w, double h)
		{
			double sl;
			if (w / h < (bitmapImage.Width * 1.0) / (bitmapImage.Height))
			{
				sl = (bitmapImage.Height * w) / (bitmapImage.Width * h);
			}
			else
			{
				sl = 1.0;
			}

			return new ImagePlacement(0.5, 0.5, sl);
		}

		public void Shift(System.Windows.Media.Imaging.BitmapImage bitmapImage, double w, double h, double sx, double sy)
		{
			// Frame-pixel offsets convert to normalized units through the window's share of the
			// frame, and the clamps keep both edges within 0 and 1.
			double msx = sx * Scale / w;
			double msh = NormalizedHeight(bitmapImage, w, h);
			double msy = sy * msh / h;

			if (CenterX - msx - Scale / 2 < 0)
			{
				CenterX = Scale / 2;
			}
			else if (CenterX - msx + Scale / 2 > 1)
			{
				CenterX = 1 - Scale / 2;
			}
			else
			{
				CenterX = CenterX - msx;
			}

			if (CenterY - msy - msh / 2 < 0)
			{
				CenterY = msh / 2;
				return;
			}
			else if (CenterY - msy + msh / 2 > 1)
			{
				CenterY = 1 - msh / 2;
				return;
			}
			else
			{
				CenterY = CenterY - msy;
			}
		}
	}
}
