/*
 * Orders PlacedRect objects by their bounds' width-to-height ratio, widest first, with equal
 * ratios comparing as 0.
 */
using System;
using System.Collections;

namespace Collage
{
	public class AspectRatioDescComparer : IComparer
	{
		public AspectRatioDescComparer()
		{
		}

		int IComparer.Compare(Object x, Object y)
		{
			// Both arguments must be PlacedRect, or the cast throws.
			if (((PlacedRect)x).AspectRatio() > ((PlacedRect)y).AspectRatio())
			{
				return -1;
			}
			if (((PlacedRect)x).AspectRatio() < ((PlacedRect)y).AspectRatio())
			{
				return 1;
			}
			return 0;
		}
	}
}
