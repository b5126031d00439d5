/*
 * Builds and rearranges a gallery of TimedRegion elements in the inherited Elements list around
 * one anchor region, whose Enabled property is true. Images come in through LoadItems, which
 * appends paths to Items and ImageCache and calls LoadBitmaps to add a region per path.
 * ClearSelection, RefreshSelection, SetAnchor and ArrangeTrailing each settle on an anchor, then
 * hand the other paths to DistributeImages. DistributeImages calls ApplyPlacement to surround the
 * anchor with empty regions, then fills them through LoadBitmaps and ArrangeOrphans in compact
 * mode, or through LayoutSolver otherwise. Elements, Items, ImageCache, LastTicks, CreatedTicks
 * and IsCompact are shared by every path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;

namespace App.Layout;

/// <summary>
/// Region bounds are kept in units that DistributeImages multiplies by LastTicks on the x axis and
/// CreatedTicks on the y axis before giving them to LayoutSolver, and PlaceSingleImage and FitSize
/// use the same two values.
/// </summary>
internal class JustifiedGalleryLayout : FlowLayout
{
	/// <summary>
	/// Chooses between the two-pattern and four-pattern branches of ApplyPlacement and between the
	/// two fill strategies in DistributeImages. It is also what IsHorizontal and IsCompactMode
	/// return, and it is saved and restored under one StringTable key.
	/// </summary>
	public bool IsCompact;

	/// <summary>
	/// Reads its initial flags from ConstantTable, then calls Relayout so a new instance already
	/// holds regions before any images are loaded.
	/// </summary>
	public JustifiedGalleryLayout()
	{
		base.Title = StringTable.GetString(10757);
		base.IsFlipped = ConstantTable.GetInt32(12584) != 0;
		IsCompact = ConstantTable.GetInt32(12588) != 0;
		Relayout();
	}

	/// <summary>
	/// The order matters: ApplyPlacement throws unless the StaticHolder10 count of Elements equals
	/// a constant, and it casts a fixed index to TimedRegion. ShowSingleItem has to add that region
	/// first.
	/// </summary>
	public void Relayout()
	{
		Holder59.Invoke(Elements);
		ShowSingleItem();
		ApplyPlacement();
	}

	public void ShowSingleItem()
	{
		Holder59.Invoke(Elements);
		// The same randomized size is used for both Rect width and height, so the placeholder is
		// square in the bounds' own units, and its x and y are derived from that size.
		double size = ConstantTable.GetDouble(11232) + Logger.NextRandom(ConstantTable.GetInt32(11240)) / ConstantTable.GetDouble(11244);
		// The null path makes this a placeholder with no image attached.
		TimedRegion region = new TimedRegion(null, new Rect((ConstantTable.GetDouble(11252) - size) / ConstantTable.GetDouble(11260), (ConstantTable.GetDouble(11268) - size) / ConstantTable.GetDouble(11276), size, size), ConstantTable.GetInt32(11284) != 0);
		int r = ServiceHolder50.Invoke(Elements, region);
	}

	/// <summary>
	/// Builds the anchor region for one image, sized so the bitmap's proportions survive the
	/// LastTicks/CreatedTicks scaling of the frame. It throws through InstanceHolder25 when
	/// LoadBitmap returns null, so callers get either one added region or an exception.
	/// </summary>
	private void PlaceSingleImage(string imagePath)
	{
		Holder59.Invoke(Elements);
		BitmapImage bitmap = LoadBitmap(imagePath, ConstantTable.GetInt32(11288) != 0, ConstantTable.GetInt32(11292));
		double minRatio = ConstantTable.GetDouble(11296);
		LayoutItem item = null;
		if (bitmap != null)
		{
			// Chooses a branch by comparing LastTicks over SharedHolder11 with CreatedTicks over
			// ServiceHolder43 for this bitmap. The first branch fixes the height and derives the
			// width; the else branch does the reverse.
			if (LastTicks / SharedHolder11.Invoke(bitmap) >= CreatedTicks / ServiceHolder43.Invoke(bitmap))
			{
				// The bitmap's own ratio is cross-multiplied against the frame's. It counts as
				// narrow when the result is below minRatio.
				bool narrow = SharedHolder11.Invoke(bitmap) * CreatedTicks / (ServiceHolder43.Invoke(bitmap) * LastTicks) < minRatio;
				double height = ConstantTable.GetDouble(11304) + Logger.NextRandom(ConstantTable.GetInt32(11312)) / ConstantTable.GetDouble(11316);
				// Only narrow images, and only when the random draw is under a threshold, take the
				// branch that uses the raw ratio as the width together with a constant height. All
				// other images get a randomized height and a matching width.
				if (narrow && Logger.NextRandom(ConstantTable.GetInt32(11324)) < ConstantTable.GetInt32(11328))
				{
					double width = SharedHolder11.Invoke(bitmap) * CreatedTicks / (ServiceHolder43.Invoke(bitmap) * LastTicks);
					item = new TimedRegion(imagePath, new Rect((ConstantTable.GetDouble(11332) - width) / ConstantTable.GetDouble(11340), ConstantTable.GetDouble(11348), width, ConstantTable.GetDouble(11356)), ConstantTable.GetInt32(11364) != 0);
				}
				else
				{
					// Multiplying the same ratio by the randomized height keeps the
					// width-to-height proportion of the bitmap relative to the frame.
					double width2 = SharedHolder11.Invoke(bitmap) * CreatedTicks / (ServiceHolder43.Invoke(bitmap) * LastTicks) * height;
					item = new TimedRegion(imagePath, new Rect((ConstantTable.GetDouble(11368) - width2) / ConstantTable.GetDouble(11376), (ConstantTable.GetDouble(11384) - height) / ConstantTable.GetDouble(11392), width2, height), ConstantTable.GetInt32(11400) != 0);
				}
			}
			else
			{
				// Mirrors the first branch with the roles of the two axes swapped. The inverse
				// ratio is tested against the same minRatio.
				bool flat = ServiceHolder43.Invoke(bitmap) * LastTicks / (SharedHolder11.Invoke(bitmap) * CreatedTicks) < minRatio;
				double width3 = ConstantTable.GetDouble(11404) + Logger.NextRandom(ConstantTable.GetInt32(11412)) / ConstantTable.GetDouble(11416);
				if (flat && Logger.NextRandom(ConstantTable.GetInt32(11424)) < ConstantTable.GetInt32(11428))
				{
					double height2 = ServiceHolder43.Invoke(bitmap) * LastTicks / (SharedHolder11.Invoke(bitmap) * CreatedTicks);
					item = new TimedRegion(imagePath, new Rect(ConstantTable.GetDouble(11432), (ConstantTable.GetDouble(11440) - height2) / ConstantTable.GetDouble(11448), ConstantTable.GetDouble(11456), height2), ConstantTable.GetInt32(11464) != 0);
				}
				else
				{
					double height3 = ServiceHolder43.Invoke(bitmap) * LastTicks / (SharedHolder11.Invoke(bitmap) * CreatedTicks) * width3;
					item = new TimedRegion(imagePath, new Rect((ConstantTable.GetDouble(11468) - width3) / ConstantTable.GetDouble(11476), (ConstantTable.GetDouble(11484) - height3) / ConstantTable.GetDouble(11492), width3, height3), ConstantTable.GetInt32(11500) != 0);
				}
			}
			// The only path that completes normally adds the item and returns, so the code below
			// runs just when no bitmap was obtained.
			int r = ServiceHolder50.Invoke(Elements, item);
			return;
		}
		throw InstanceHolder25.Call(StringTable.GetString(24965));
	}

	/// <summary>
	/// Fills the space around the anchor with empty regions. A recently active anchor gets two
	/// bands split by its DefaultInstanceHolder06 and Holder39 values. A recently dismissed one
	/// gets two bands split by DefaultInstanceHolder03 and InstanceHolder08. Otherwise a random
	/// surround pattern is chosen.
	/// </summary>
	public void ApplyPlacement()
	{
		if (StaticHolder10.Invoke(Elements) != ConstantTable.GetInt32(11504))
		{
			throw InstanceHolder25.Call(StringTable.GetString(25050));
		}
		TimedRegion anchor = (TimedRegion)StaticHolder65.Invoke(Elements, ConstantTable.GetInt32(11508));
		if (anchor.IsRecentlyActive())
		{
			// The first band's Rect height is the anchor's DefaultInstanceHolder06 value.
			TimedRegion region = new TimedRegion(null, new Rect(ConstantTable.GetDouble(11512), ConstantTable.GetDouble(11520), ConstantTable.GetDouble(11528), DefaultInstanceHolder06.Call(ref anchor.bounds)), ConstantTable.GetInt32(11536) != 0);
			int ad = ServiceHolder50.Invoke(Elements, region);
			// The second band's y is DefaultInstanceHolder06 plus Holder39 of the anchor, and its
			// height is a constant minus that sum. Its bottom edge therefore lands at
			// ConstantTable 11556 whatever the anchor's size.
			region = new TimedRegion(null, new Rect(ConstantTable.GetDouble(11540), DefaultInstanceHolder06.Call(ref anchor.bounds) + Holder39.Call(ref anchor.bounds), ConstantTable.GetDouble(11548), ConstantTable.GetDouble(11556) - (DefaultInstanceHolder06.Call(ref anchor.bounds) + Holder39.Call(ref anchor.bounds))), ConstantTable.GetInt32(11564) != 0);
			int x = ServiceHolder50.Invoke(Elements, region);
			// Returning here keeps the random patterns below from adding more regions on top of
			// the two bands.
			return;
		}
		if (anchor.IsRecentlyDismissed())
		{
			TimedRegion region = new TimedRegion(null, new Rect(ConstantTable.GetDouble(11568), ConstantTable.GetDouble(11576), DefaultInstanceHolder03.Call(ref anchor.bounds), ConstantTable.GetDouble(11584)), ConstantTable.GetInt32(11592) != 0);
			int ac = ServiceHolder50.Invoke(Elements, region);
			// Like the previous two bands but along the x axis. The right edge of this Rect lands
			// at ConstantTable 11604.
			region = new TimedRegion(null, new Rect(DefaultInstanceHolder03.Call(ref anchor.bounds) + InstanceHolder08.Call(ref anchor.bounds), ConstantTable.GetDouble(11596), ConstantTable.GetDouble(11604) - (DefaultInstanceHolder03.Call(ref anchor.bounds) + InstanceHolder08.Call(ref anchor.bounds)), ConstantTable.GetDouble(11612)), ConstantTable.GetInt32(11620) != 0);
			int am = ServiceHolder50.Invoke(Elements, region);
		}
		else if (IsCompact)
		{
			// Compact mode only picks between the row and column surrounds, with an even chance
			// from Logger.NextBool.
			if (Logger.NextBool())
			{
				SurroundByRows(anchor);
			}
			else
			{
				SurroundByColumns(anchor);
			}
		}
		else
		{
			// The draw is compared against zero and three constants. If it matches none of them,
			// no surrounding regions are added, and Elements keeps just the anchor.
			int pattern = Logger.NextRandom(ConstantTable.GetInt32(11624));
			if (pattern == 0)
			{
				SurroundByRows(anchor);
			}
			else if (pattern == ConstantTable.GetInt32(11628))
			{
				SurroundByColumns(anchor);
			}
			else if (pattern == ConstantTable.GetInt32(11632))
			{
				SurroundPinwheel(anchor);
			}
			else if (pattern == ConstantTable.GetInt32(11636))
			{
				SurroundPinwheelReverse(anchor);
			}
		}
	}

	/// <summary>
	/// Adds four regions: two full-length bands that use the anchor's DefaultInstanceHolder06 value
	/// and its DefaultInstanceHolder06 plus Holder39 sum, then two pieces in the anchor's own row.
	/// Both pieces take DefaultInstanceHolder06 as y and Holder39 as height, so they line up with
	/// the anchor exactly.
	/// </summary>
	private void SurroundByRows(TimedRegion anchor)
	{
		TimedRegion region = new TimedRegion(null, new Rect(ConstantTable.GetDouble(11640), ConstantTable.GetDouble(11648), ConstantTable.GetDouble(11656), DefaultInstanceHolder06.Call(ref anchor.bounds)), ConstantTable.GetInt32(11664) != 0);
		int j = ServiceHolder50.Invoke(Elements, region);
		region = new TimedRegion(null, new Rect(ConstantTable.GetDouble(11668), DefaultInstanceHolder06.Call(ref anchor.bounds) + Holder39.Call(ref anchor.bounds), ConstantTable.GetDouble(11676), ConstantTable.GetDouble(11684) - (DefaultInstanceHolder06.Call(ref anchor.bounds) + Holder39.Call(ref anchor.bounds))), ConstantTable.GetInt32(11692) != 0);
		int q = ServiceHolder50.Invoke(Elements, region);
		region = new TimedRegion(null, new Rect(ConstantTable.GetDouble(11696), DefaultInstanceHolder06.Call(ref anchor.bounds), DefaultInstanceHolder03.Call(ref anchor.bounds), Holder39.Call(ref anchor.bounds)), ConstantTable.GetInt32(11704) != 0);
		int v = ServiceHolder50.Invoke(Elements, region);
		// The right-hand piece starts at the anchor's DefaultInstanceHolder03 plus
		// InstanceHolder08, and its width is a constant minus that sum, so it ends at
		// ConstantTable 11708.
		region = new TimedRegion(null, new Rect(DefaultInstanceHolder03.Call(ref anchor.bounds) + InstanceHolder08.Call(ref anchor.bounds), DefaultInstanceHolder06.Call(ref anchor.bounds), ConstantTable.GetDouble(11708) - (DefaultInstanceHolder03.Call(ref anchor.bounds) + InstanceHolder08.Call(ref anchor.bounds)), Holder39.Call(ref anchor.bounds)), ConstantTable.GetInt32(11716) != 0);
		int ad = ServiceHolder50.Invoke(Elements, region);
	}

	/// <summary>
	/// The transpose of SurroundByRows. Two full-length columns come first, then two pieces that
	/// reuse the anchor's DefaultInstanceHolder03 as x and InstanceHolder08 as width, one on each
	/// side along the other axis.
	/// </summary>
	private void SurroundByColumns(TimedRegion anchor)
	{
		TimedRegion region = new TimedRegion(null, new Rect(ConstantTable.GetDouble(11720), ConstantTable.GetDouble(11728), DefaultInstanceHolder03.Call(ref anchor.bounds), ConstantTable.GetDouble(11736)), ConstantTable.GetInt32(11744) != 0);
		int q = ServiceHolder50.Invoke(Elements, region);
		region = new TimedRegion(null, new Rect(DefaultInstanceHolder03.Call(ref anchor.bounds) + InstanceHolder08.Call(ref anchor.bounds), ConstantTable.GetDouble(11748), ConstantTable.GetDouble(11756) - (DefaultInstanceHolder03.Call(ref anchor.bounds) + InstanceHolder08.Call(ref anchor.bounds)), ConstantTable.GetDouble(11764)), ConstantTable.GetInt32(11772) != 0);
		int q2 = ServiceHolder50.Invoke(Elements, region);
		region = new TimedRegion(null, new Rect(DefaultInstanceHolder03.Call(ref anchor.bounds), ConstantTable.GetDouble(11776), InstanceHolder08.Call(ref anchor.bounds), DefaultInstanceHolder06.Call(ref anchor.bounds)), ConstantTable.GetInt32(11784) != 0);
		int q3 = ServiceHolder50.Invoke(Elements, region);
		region = new TimedRegion(null, new Rect(DefaultInstanceHolder03.Call(ref anchor.bounds), DefaultInstanceHolder06.Call(ref anchor.bounds) + Holder39.Call(ref anchor.bounds), InstanceHolder08.Call(ref anchor.bounds), ConstantTable.GetDouble(11788) - (DefaultInstanceHolder06.Call(ref anchor.bounds) + Holder39.Call(ref anchor.bounds))), ConstantTable.GetInt32(11796) != 0);
		int ae = ServiceHolder50.Invoke(Elements, region);
	}

	/// <summary>
	/// Adds four regions that each run along one side of the anchor and overshoot one neighbouring
	/// corner, turning in one direction around it. The anchor's DefaultInstanceHolder03,
	/// DefaultInstanceHolder06, InstanceHolder08 and Holder39 values set every shared edge.
	/// </summary>
	private void SurroundPinwheel(TimedRegion anchor)
	{
		TimedRegion region = new TimedRegion(null, new Rect(ConstantTable.GetDouble(11800), ConstantTable.GetDouble(11808), DefaultInstanceHolder03.Call(ref anchor.bounds) + InstanceHolder08.Call(ref anchor.bounds), DefaultInstanceHolder06.Call(ref anchor.bounds)), ConstantTable.GetInt32(11816) != 0);
		int l = ServiceHolder50.Invoke(Elements, region);
		region = new TimedRegion(null, new Rect(DefaultInstanceHolder03.Call(ref anchor.bounds) + InstanceHolder08.Call(ref anchor.bounds), ConstantTable.GetDouble(11820), ConstantTable.GetDouble(11828) - (DefaultInstanceHolder03.Call(ref anchor.bounds) + InstanceHolder08.Call(ref anchor.bounds)), DefaultInstanceHolder06.Call(ref anchor.bounds) + Holder39.Call(ref anchor.bounds)), ConstantTable.GetInt32(11836) != 0);
		int v = ServiceHolder50.Invoke(Elements, region);
		region = new TimedRegion(null, new Rect(DefaultInstanceHolder03.Call(ref anchor.bounds), DefaultInstanceHolder06.Call(ref anchor.bounds) + Holder39.Call(ref anchor.bounds), ConstantTable.GetDouble(11840) - DefaultInstanceHolder03.Call(ref anchor.bounds), ConstantTable.GetDouble(11848) - (DefaultInstanceHolder06.Call(ref anchor.bounds) + Holder39.Call(ref anchor.bounds))), ConstantTable.GetInt32(11856) != 0);
		int ag = ServiceHolder50.Invoke(Elements, region);
		region = new TimedRegion(null, new Rect(ConstantTable.GetDouble(11860), DefaultInstanceHolder06.Call(ref anchor.bounds), DefaultInstanceHolder03.Call(ref anchor.bounds), ConstantTable.GetDouble(11868) - DefaultInstanceHolder06.Call(ref anchor.bounds)), ConstantTable.GetInt32(11876) != 0);
		int am = ServiceHolder50.Invoke(Elements, region);
	}

	/// <summary>
	/// The same four-region surround turning the other way, so each piece overshoots the opposite
	/// corner from SurroundPinwheel.
	/// </summary>
	private void SurroundPinwheelReverse(TimedRegion anchor)
	{
		TimedRegion region = new TimedRegion(null, new Rect(ConstantTable.GetDouble(11880), ConstantTable.GetDouble(11888), DefaultInstanceHolder03.Call(ref anchor.bounds), DefaultInstanceHolder06.Call(ref anchor.bounds) + Holder39.Call(ref anchor.bounds)), ConstantTable.GetInt32(11896) != 0);
		int k = ServiceHolder50.Invoke(Elements, region);
		region = new TimedRegion(null, new Rect(DefaultInstanceHolder03.Call(ref anchor.bounds), ConstantTable.GetDouble(11900), ConstantTable.GetDouble(11908) - DefaultInstanceHolder03.Call(ref anchor.bounds), DefaultInstanceHolder06.Call(ref anchor.bounds)), ConstantTable.GetInt32(11916) != 0);
		int r = ServiceHolder50.Invoke(Elements, region);
		region = new TimedRegion(null, new Rect(DefaultInstanceHolder03.Call(ref anchor.bounds) + InstanceHolder08.Call(ref anchor.bounds), DefaultInstanceHolder06.Call(ref anchor.bounds), ConstantTable.GetDouble(11920) - (DefaultInstanceHolder03.Call(ref anchor.bounds) + InstanceHolder08.Call(ref anchor.bounds)), ConstantTable.GetDouble(11928) - DefaultInstanceHolder06.Call(ref anchor.bounds)), ConstantTable.GetInt32(11936) != 0);
		int aa = ServiceHolder50.Invoke(Elements, region);
		region = new TimedRegion(null, new Rect(ConstantTable.GetDouble(11940), DefaultInstanceHolder06.Call(ref anchor.bounds) + Holder39.Call(ref anchor.bounds), DefaultInstanceHolder03.Call(ref anchor.bounds) + InstanceHolder08.Call(ref anchor.bounds), ConstantTable.GetDouble(11948) - (DefaultInstanceHolder06.Call(ref anchor.bounds) + Holder39.Call(ref anchor.bounds))), ConstantTable.GetInt32(11956) != 0);
		int al = ServiceHolder50.Invoke(Elements, region);
	}

	/// <summary>
	/// Returns the index of the non-Enabled region with the largest FitSize. In horizontal mode it
	/// may prefer a near-equal region whose mirrored position is matched by another element. It
	/// returns a constant when Elements is too small, and the first near-equal candidate when no
	/// mirror check succeeds.
	/// </summary>
	public override int FindLargestItemIndex()
	{
		if (StaticHolder10.Invoke(Elements) <= ConstantTable.GetInt32(11960))
		{
			return ConstantTable.GetInt32(11964);
		}
		int best = ConstantTable.GetInt32(11968);
		double bestSize = ConstantTable.GetDouble(11972);
		for (int i = ConstantTable.GetInt32(11980); i < StaticHolder10.Invoke(Elements); i += ConstantTable.GetInt32(11984))
		{
			TimedRegion region = (TimedRegion)StaticHolder65.Invoke(Elements, i);
			if (!region.Enabled)
			{
				// FitSize is computed with LastTicks and CreatedTicks, so the ranking depends on
				// the current frame proportions. Enabled regions are never chosen.
				double size = region.FitSize(LastTicks, CreatedTicks);
				if (size > bestSize)
				{
					bestSize = size;
					best = i;
				}
			}
		}
		// When best still equals ConstantTable 11988 it is returned as is, before the mirror
		// checks run.
		if (best == ConstantTable.GetInt32(11988))
		{
			return best;
		}
		// IsHorizontal returns IsCompact, so the mirror search below only runs in compact mode.
		if (!IsHorizontal())
		{
			return best;
		}
		ArrayList list = StaticHolder51.Call();
		for (int j = ConstantTable.GetInt32(11992); j < StaticHolder10.Invoke(Elements); j += ConstantTable.GetInt32(12012))
		{
			TimedRegion region2 = (TimedRegion)StaticHolder65.Invoke(Elements, j);
			if (!region2.Enabled)
			{
				double size2 = region2.FitSize(LastTicks, CreatedTicks);
				// Both bounds of the band scale with bestSize and are exclusive. The region that
				// set bestSize is itself a candidate only if the band includes a factor of one.
				if (size2 > ConstantTable.GetDouble(11996) * bestSize && size2 < ConstantTable.GetDouble(12004) * bestSize)
				{
					ServiceHolder50.Invoke(list, j);
				}
			}
		}
		for (int k = ConstantTable.GetInt32(12016); k < StaticHolder10.Invoke(list); k += ConstantTable.GetInt32(12076))
		{
			int index = (int)StaticHolder65.Invoke(list, k);
			TimedRegion candidate = (TimedRegion)StaticHolder65.Invoke(Elements, index);
			Rect rect = candidate.bounds;
			Rect mirrored = default(Rect);
			// The mirrored x is a constant minus width minus x, so a rect at x 0.1 with width 0.3
			// moves to that constant minus 0.4. y, width and height stay the same.
			Holder143.Call(ref mirrored, ConstantTable.GetDouble(12020) - InstanceHolder08.Call(ref rect) - DefaultInstanceHolder03.Call(ref rect), DefaultInstanceHolder06.Call(ref rect), InstanceHolder08.Call(ref rect), Holder39.Call(ref rect));
			Point topLeft = default(Point);
			// Two points are taken just inside opposite corners of the mirrored rect, each inset
			// by its own constant.
			SingletonHolder37.Call(ref topLeft, DefaultInstanceHolder03.Call(ref mirrored) + ConstantTable.GetDouble(12028), DefaultInstanceHolder06.Call(ref mirrored) + ConstantTable.GetDouble(12036));
			Point bottomRight = default(Point);
			SingletonHolder37.Call(ref bottomRight, DefaultInstanceHolder03.Call(ref mirrored) + InstanceHolder08.Call(ref mirrored) - ConstantTable.GetDouble(12044), DefaultInstanceHolder06.Call(ref mirrored) + Holder39.Call(ref mirrored) - ConstantTable.GetDouble(12052));
			bool flag = (byte)ConstantTable.GetInt32(12060) != 0;
			for (int l = ConstantTable.GetInt32(12064); l < StaticHolder10.Invoke(Elements); l += ConstantTable.GetInt32(12072))
			{
				TimedRegion other = (TimedRegion)StaticHolder65.Invoke(Elements, l);
				// An element has to pass SingletonHolder80 for both inset points before flag is
				// overwritten. A later element that fails does not reset it.
				if (SingletonHolder80.Call(ref other.bounds, topLeft) && SingletonHolder80.Call(ref other.bounds, bottomRight))
				{
					flag = (byte)ConstantTable.GetInt32(12068) != 0;
				}
			}
			if (flag)
			{
				return index;
			}
		}
		// Fallback when no candidate passed: the list item at a constant index is returned.
		int first = (int)StaticHolder65.Invoke(list, ConstantTable.GetInt32(12080));
		return first;
	}

	/// <summary>
	/// Adds one region per path. The exception is a path arriving while GetSelectedItem returns an
	/// item: that item is re-pointed to the path and its CachedImage cleared, so it reloads, and no
	/// region is added.
	/// </summary>
	public void LoadBitmaps(ArrayList paths, Dictionary<string, BitmapImage> images)
	{
		IEnumerator enumerator = SingletonHolder60.Invoke(paths);
		try
		{
			while (StaticHolder92.Invoke(enumerator))
			{
				string text = (string)SingletonHolder16.Invoke(enumerator);
				LayoutItem selected = GetSelectedItem();
				if (selected != null)
				{
					selected.ImagePath = text;
					selected.CachedImage = null;
					continue;
				}
				// The result of FindLargestItemIndex decides the bounds. Below a constant, a fixed
				// Rect is used; otherwise ComputeItemBounds works from that index.
				int num = FindLargestItemIndex();
				LayoutItem item = null;
				Rect rect = default(Rect);
				if (num < ConstantTable.GetInt32(12084))
				{
					Holder143.Call(ref rect, ConstantTable.GetDouble(12088), ConstantTable.GetDouble(12096), ConstantTable.GetDouble(12104), ConstantTable.GetDouble(12112));
				}
				else
				{
					rect = ComputeItemBounds(num, ConstantTable.GetInt32(12120) != 0, ConstantTable.GetInt32(12124) != 0);
				}
				item = new TimedRegion(text, rect, ConstantTable.GetInt32(12128) != 0);
				ServiceHolder50.Invoke(Elements, item);
			}
		}
		finally
		{
			// The enumerator is disposed in finally, so it is released even when the loop body
			// throws.
			if (enumerator is IDisposable disposable)
			{
				ServiceHolder74.Invoke(disposable);
			}
		}
	}

	public override bool IsHorizontal()
	{
		return IsCompact;
	}

	/// <summary>
	/// Lets the base class write its entries first, then adds IsCompact under StringTable key
	/// 25135, and returns the same dictionary instance it was given.
	/// </summary>
	public override Dictionary<object, object> Serialize(Dictionary<object, object> properties, bool full)
	{
		base.Serialize(properties, full);
		SingletonHolder26.Invoke(properties, StringTable.GetString(25135), IsCompact);
		return properties;
	}

	public override void ReadProperties(Dictionary<object, object> properties)
	{
		base.ReadProperties(properties);
		// IsCompact is only overwritten when the key is present. The cast throws if the stored
		// value is not a boxed bool.
		if (InstanceHolder022.Invoke(properties, StringTable.GetString(25135)))
		{
			IsCompact = (bool)ServiceHolder123.Invoke(properties, StringTable.GetString(25135));
		}
	}

	public override LayoutItem CreateElement()
	{
		return new TimedRegion();
	}

	/// <summary>
	/// Appends new paths to Items and ImageCache and adds regions for them. It does nothing past
	/// ResetPan when paths is null or too short. flag is fixed from the Items count before any path
	/// is appended, so only a load into a small collection triggers the full re-layout at the end.
	/// </summary>
	public override void LoadItems(ArrayList paths, Dictionary<string, BitmapImage> images)
	{
		ResetPan();
		if (paths == null || StaticHolder10.Invoke(paths) <= ConstantTable.GetInt32(12132))
		{
			return;
		}
		bool flag = (byte)ConstantTable.GetInt32(12136) != 0;
		if (StaticHolder10.Invoke(Items) <= ConstantTable.GetInt32(12140))
		{
			flag = (byte)ConstantTable.GetInt32(12144) != 0;
		}
		// LoadBitmaps gets its own copy of the paths rather than the caller's list.
		ArrayList arrayList = StaticHolder51.Call();
		IEnumerator enumerator = SingletonHolder60.Invoke(paths);
		try
		{
			while (StaticHolder92.Invoke(enumerator))
			{
				string value = (string)SingletonHolder16.Invoke(enumerator);
				ServiceHolder50.Invoke(arrayList, value);
			}
		}
		finally
		{
			if (enumerator is IDisposable disposable)
			{
				ServiceHolder74.Invoke(disposable);
			}
		}
		LoadBitmaps(arrayList, images);
		IEnumerator enumerator2 = SingletonHolder60.Invoke(paths);
		try
		{
			while (StaticHolder92.Invoke(enumerator2))
			{
				string text = (string)SingletonHolder16.Invoke(enumerator2);
				ServiceHolder50.Invoke(Items, text);
				// The image stored in ImageCache for each path is whatever Holder119 returns from
				// images for that path.
				ServiceHolder96.Invoke(ImageCache, text, Holder119.Invoke(images, text));
			}
		}
		finally
		{
			if (enumerator2 is IDisposable disposable2)
			{
				ServiceHolder74.Invoke(disposable2);
			}
		}
		if (flag)
		{
			if (IsCompact)
			{
				RestoreItems();
			}
			else
			{
				ClearSelection();
			}
		}
	}

	/// <summary>
	/// Rebuilds the layout from Items. If Items is too small it falls back to Relayout. Otherwise
	/// the path at count minus ConstantTable 12152 becomes the anchor image, the list is passed to
	/// SingletonHolder71 with count minus ConstantTable 12156, and the list goes on to
	/// DistributeImages.
	/// </summary>
	public override void ClearSelection()
	{
		ResetPan();
		Holder59.Invoke(Elements);
		if (StaticHolder10.Invoke(Items) <= ConstantTable.GetInt32(12148))
		{
			Relayout();
			return;
		}
		ArrayList arrayList = GetOrderedItems();
		PlaceSingleImage((string)StaticHolder65.Invoke(arrayList, StaticHolder10.Invoke(arrayList) - ConstantTable.GetInt32(12152)));
		SingletonHolder71.Invoke(arrayList, StaticHolder10.Invoke(arrayList) - ConstantTable.GetInt32(12156));
		DistributeImages(arrayList);
	}

	/// <summary>
	/// Reassigns the image paths of the non-Enabled regions. Both the regions and their non-empty
	/// paths are sorted, each with its own comparer, and the i-th region gets the i-th path.
	/// Elements is then rebuilt with the last Enabled region first.
	/// </summary>
	public void ArrangeOrphans()
	{
		if (StaticHolder10.Invoke(Elements) <= ConstantTable.GetInt32(12160))
		{
			return;
		}
		ArrayList arrayList = StaticHolder51.Call();
		TimedRegion anchor = null;
		IEnumerator enumerator = SingletonHolder60.Invoke(Elements);
		try
		{
			while (StaticHolder92.Invoke(enumerator))
			{
				TimedRegion region = (TimedRegion)SingletonHolder16.Invoke(enumerator);
				if (!region.Enabled)
				{
					ServiceHolder50.Invoke(arrayList, region);
				}
				else
				{
					// When several elements are Enabled, the last one seen becomes the anchor.
					anchor = region;
				}
			}
		}
		finally
		{
			if (enumerator is IDisposable disposable)
			{
				ServiceHolder74.Invoke(disposable);
			}
		}
		RectAspectComparer comparer = new RectAspectComparer();
		SharedInstanceHolder20.Invoke(arrayList, comparer);
		ArrayList arrayList2 = StaticHolder51.Call();
		IEnumerator enumerator2 = SingletonHolder60.Invoke(arrayList);
		try
		{
			while (StaticHolder92.Invoke(enumerator2))
			{
				TimedRegion region2 = (TimedRegion)SingletonHolder16.Invoke(enumerator2);
				// Empty regions add no path, so this list can be shorter than the region list.
				if (!region2.IsEmpty())
				{
					ServiceHolder50.Invoke(arrayList2, region2.ImagePath);
				}
			}
		}
		finally
		{
			if (enumerator2 is IDisposable disposable2)
			{
				ServiceHolder74.Invoke(disposable2);
			}
		}
		// The path comparer reads from ImageCache, so paths missing from it are compared without
		// an image.
		ImageAspectComparer obj = new ImageAspectComparer
		{
			images = ImageCache
		};
		SharedInstanceHolder20.Invoke(arrayList2, obj);
		Holder59.Invoke(Elements);
		int r = ServiceHolder50.Invoke(Elements, anchor);
		for (int i = ConstantTable.GetInt32(12164); i < StaticHolder10.Invoke(arrayList); i += ConstantTable.GetInt32(12168))
		{
			TimedRegion region3 = (TimedRegion)StaticHolder65.Invoke(arrayList, i);
			// Regions beyond the number of collected paths get a null path, and every CachedImage
			// is cleared so the new path is loaded afresh.
			if (i < StaticHolder10.Invoke(arrayList2))
			{
				region3.ImagePath = (string)StaticHolder65.Invoke(arrayList2, i);
				region3.CachedImage = null;
			}
			else
			{
				region3.ImagePath = null;
				region3.CachedImage = null;
			}
			int r2 = ServiceHolder50.Invoke(Elements, region3);
		}
	}

	/// <summary>
	/// Requires Elements to hold exactly the count at ConstantTable 12172, with the element at
	/// index 12176 Enabled, as PlaceSingleImage or SetAnchor leave it. It throws otherwise. After
	/// ApplyPlacement, the empty regions are filled with paths.
	/// </summary>
	private void DistributeImages(ArrayList paths)
	{
		if (StaticHolder10.Invoke(Elements) != ConstantTable.GetInt32(12172))
		{
			throw InstanceHolder25.Call(StringTable.GetString(25146));
		}
		if (!((TimedRegion)StaticHolder65.Invoke(Elements, ConstantTable.GetInt32(12176))).Enabled)
		{
			throw InstanceHolder25.Call(StringTable.GetString(25231));
		}
		ApplyPlacement();
		if (IsCompact)
		{
			// In compact mode, LoadBitmaps adds a region per path and ArrangeOrphans re-pairs
			// every non-Enabled region with a sorted path.
			LoadBitmaps(paths, ImageCache);
			ArrangeOrphans();
			return;
		}
		// The last Enabled region in GetSelectableItems is treated as the anchor and passed to
		// StaticHolder93 with the list.
		ArrayList arrayList = GetSelectableItems();
		TimedRegion anchor = null;
		IEnumerator enumerator = SingletonHolder60.Invoke(arrayList);
		try
		{
			while (StaticHolder92.Invoke(enumerator))
			{
				TimedRegion region = (TimedRegion)SingletonHolder16.Invoke(enumerator);
				if (region.Enabled)
				{
					anchor = region;
				}
			}
		}
		finally
		{
			if (enumerator is IDisposable disposable)
			{
				ServiceHolder74.Invoke(disposable);
			}
		}
		if (anchor != null)
		{
			StaticHolder93.Invoke(arrayList, anchor);
		}
		if (StaticHolder10.Invoke(arrayList) > ConstantTable.GetInt32(12180))
		{
			IEnumerator enumerator2 = SingletonHolder60.Invoke(arrayList);
			try
			{
				while (StaticHolder92.Invoke(enumerator2))
				{
					LayoutItem element = (LayoutItem)SingletonHolder16.Invoke(enumerator2);
					StaticHolder93.Invoke(Elements, element);
				}
			}
			finally
			{
				if (enumerator2 is IDisposable disposable2)
				{
					ServiceHolder74.Invoke(disposable2);
				}
			}
			ArrayList arrayList2 = StaticHolder51.Call();
			for (int i = ConstantTable.GetInt32(12184); i < StaticHolder10.Invoke(arrayList); i += ConstantTable.GetInt32(12188))
			{
				// arrayList2 gets one Holder32 result per region. Each is later cast to
				// List<string> and collects the paths for the region at the same index.
				int r = ServiceHolder50.Invoke(arrayList2, Holder32.Call());
			}
			for (int j = ConstantTable.GetInt32(12192); j < StaticHolder10.Invoke(arrayList); j += ConstantTable.GetInt32(12208))
			{
				// Each region's list first takes the path at the end of paths, the one at count
				// minus ConstantTable 12200, while paths stays above a constant.
				if (StaticHolder10.Invoke(paths) > ConstantTable.GetInt32(12196))
				{
					InstanceHolder125.Invoke((List<string>)StaticHolder65.Invoke(arrayList2, j), (string)StaticHolder65.Invoke(paths, StaticHolder10.Invoke(paths) - ConstantTable.GetInt32(12200)));
					SingletonHolder71.Invoke(paths, StaticHolder10.Invoke(paths) - ConstantTable.GetInt32(12204));
				}
			}
			ArrayList arrayList3 = StaticHolder51.Call();
			double num = ConstantTable.GetDouble(12212);
			for (int k = ConstantTable.GetInt32(12220); k < StaticHolder10.Invoke(arrayList); k += ConstantTable.GetInt32(12224))
			{
				TimedRegion region2 = (TimedRegion)StaticHolder65.Invoke(arrayList, k);
				// Each region's share is its InstanceHolder08 times Holder39 over the running sum.
				// With areas 0.2 and 0.6 and the sum starting at S, the shares are 0.2/(S+0.8) and
				// 0.6/(S+0.8).
				double num2 = InstanceHolder08.Call(ref region2.bounds) * Holder39.Call(ref region2.bounds);
				int r2 = ServiceHolder50.Invoke(arrayList3, num2);
				num += num2;
			}
			for (int l = ConstantTable.GetInt32(12228); l < StaticHolder10.Invoke(arrayList); l += ConstantTable.GetInt32(12232))
			{
				double n = (double)StaticHolder65.Invoke(arrayList3, l);
				InstanceHolder019.Invoke(arrayList3, l, n / num);
			}
			for (int m = ConstantTable.GetInt32(12236); m < StaticHolder10.Invoke(arrayList); m += ConstantTable.GetInt32(12260))
			{
				if (StaticHolder10.Invoke(paths) <= ConstantTable.GetInt32(12240))
				{
					continue;
				}
				double num3 = (double)StaticHolder65.Invoke(arrayList3, m);
				// A zero share count is raised to a constant, so a small region still takes paths
				// while any remain. Those paths are then handed to SingletonHolder76, starting at
				// a constant index.
				int num4 = (int)StaticHolder46.Call(StaticHolder10.Invoke(paths) * num3);
				if (num4 == 0)
				{
					num4 = ConstantTable.GetInt32(12244);
				}
				for (int num5 = ConstantTable.GetInt32(12248); num5 < num4; num5 += ConstantTable.GetInt32(12252))
				{
					InstanceHolder125.Invoke((List<string>)StaticHolder65.Invoke(arrayList2, m), (string)StaticHolder65.Invoke(paths, num5));
				}
				SingletonHolder76.Invoke(paths, ConstantTable.GetInt32(12256), num4);
			}
			for (int num6 = ConstantTable.GetInt32(12264); num6 < StaticHolder10.Invoke(paths); num6 += ConstantTable.GetInt32(12268))
			{
				// Leftover paths are dealt round-robin. With three regions, path index 4 goes to
				// list 4 % 3 = 1.
				InstanceHolder125.Invoke((List<string>)StaticHolder65.Invoke(arrayList2, num6 % StaticHolder10.Invoke(arrayList)), (string)StaticHolder65.Invoke(paths, num6));
			}
			Holder59.Invoke(paths);
			for (int num7 = ConstantTable.GetInt32(12272); num7 < StaticHolder10.Invoke(arrayList); num7 += ConstantTable.GetInt32(12296))
			{
				TimedRegion region3 = (TimedRegion)StaticHolder65.Invoke(arrayList, num7);
				List<string> list = (List<string>)StaticHolder65.Invoke(arrayList2, num7);
				if (SharedHolder22.Invoke(list) > ConstantTable.GetInt32(12276))
				{
					Dictionary<string, double> widthDictionary = StaticHolder26.Call();
					foreach (string item in list)
					{
						// Each path's value in widthDictionary is SharedHolder11 over
						// ServiceHolder43 of its bitmap, which gives LayoutSolver the proportion
						// of every image.
						BitmapImage bitmapImage = LoadBitmap(item, ConstantTable.GetInt32(12280) != 0, ConstantTable.GetInt32(12284));
						StaticHolder28.Invoke(widthDictionary, item, SharedHolder11.Invoke(bitmapImage) / ServiceHolder43.Invoke(bitmapImage));
					}
					LayoutSolver solver = new LayoutSolver();
					// The region's bounds are scaled by LastTicks and CreatedTicks before
					// arranging, and Emit gets the same two values, so the items it writes to
					// Elements use the layout's usual units.
					solver.Arrange(list, widthDictionary, new Rect(DefaultInstanceHolder03.Call(ref region3.bounds) * LastTicks, DefaultInstanceHolder06.Call(ref region3.bounds) * CreatedTicks, InstanceHolder08.Call(ref region3.bounds) * LastTicks, Holder39.Call(ref region3.bounds) * CreatedTicks), ConstantTable.GetInt32(12288) != 0);
					solver.Emit(Elements, LastTicks, CreatedTicks, ConstantTable.GetInt32(12292) != 0);
				}
				else
				{
					// A region whose list is too short to arrange is put back into Elements
					// unchanged.
					int r3 = ServiceHolder50.Invoke(Elements, region3);
				}
			}
		}
	}

	public bool IsCompactMode()
	{
		return IsCompact;
	}

	/// <summary>
	/// Mode 0 makes sure CreatedTicks is not above LastTicks, and mode ConstantTable 12304 makes
	/// sure it is not below. With CreatedTicks 800 and LastTicks 600, mode 0 swaps them to 600 and
	/// 800. The re-layout through ClearSelection runs only when a swap happened and Items is above
	/// a constant.
	/// </summary>
	public override void ApplySelectionMode(int mode)
	{
		ResetPan();
		if (mode == 0)
		{
			if (CreatedTicks > LastTicks)
			{
				long num = CreatedTicks;
				CreatedTicks = LastTicks;
				LastTicks = num;
				if (StaticHolder10.Invoke(Items) > ConstantTable.GetInt32(12300))
				{
					ClearSelection();
				}
			}
		}
		else if (mode == ConstantTable.GetInt32(12304) && CreatedTicks < LastTicks)
		{
			long num2 = CreatedTicks;
			CreatedTicks = LastTicks;
			LastTicks = num2;
			if (StaticHolder10.Invoke(Items) > ConstantTable.GetInt32(12308))
			{
				ClearSelection();
			}
		}
	}

	/// <summary>
	/// Resizes the anchor to one of several preset sizes picked by position, keeping its
	/// proportions, then lays out the remaining paths around it. Nothing happens past ResetPan when
	/// no Enabled element exists.
	/// </summary>
	public void SetAnchor(int position)
	{
		ResetPan();
		ArrayList arrayList = StaticHolder51.Call();
		TimedRegion anchor = null;
		IEnumerator enumerator = SingletonHolder60.Invoke(Elements);
		try
		{
			while (StaticHolder92.Invoke(enumerator))
			{
				TimedRegion region = (TimedRegion)SingletonHolder16.Invoke(enumerator);
				if (!region.Enabled)
				{
					ServiceHolder50.Invoke(arrayList, region);
				}
				else
				{
					anchor = region;
				}
			}
		}
		finally
		{
			if (enumerator is IDisposable disposable)
			{
				ServiceHolder74.Invoke(disposable);
			}
		}
		if (anchor != null)
		{
			IEnumerator enumerator2 = SingletonHolder60.Invoke(arrayList);
			LayoutItem item;
			try
			{
				while (StaticHolder92.Invoke(enumerator2))
				{
					item = (LayoutItem)SingletonHolder16.Invoke(enumerator2);
					StaticHolder93.Invoke(Elements, item);
				}
			}
			finally
			{
				if (enumerator2 is IDisposable disposable2)
				{
					ServiceHolder74.Invoke(disposable2);
				}
			}
			double num = ConstantTable.GetDouble(12312);
			// The wider-than-threshold case fixes the Rect width from position and derives the
			// height. The other case fixes the height and derives the width.
			if (InstanceHolder08.Call(ref anchor.bounds) / Holder39.Call(ref anchor.bounds) > ConstantTable.GetDouble(12320))
			{
				double num2 = ConstantTable.GetDouble(12328);
				if (position == ConstantTable.GetInt32(12336))
				{
					num2 = ConstantTable.GetDouble(12340);
				}
				else if (position == ConstantTable.GetInt32(12348))
				{
					num2 = ConstantTable.GetDouble(12352);
				}
				else if (position == ConstantTable.GetInt32(12360))
				{
					num2 = ConstantTable.GetDouble(12364);
				}
				else if (position == ConstantTable.GetInt32(12372))
				{
					num2 = ConstantTable.GetDouble(12376);
				}
				else if (position == ConstantTable.GetInt32(12384))
				{
					num2 = ConstantTable.GetDouble(12388);
				}
				else if (position == ConstantTable.GetInt32(12396))
				{
					// This position compares the inverse ratio Holder39 over InstanceHolder08 with
					// num to choose between two widths.
					if (Holder39.Call(ref anchor.bounds) / InstanceHolder08.Call(ref anchor.bounds) <= num)
					{
						num2 = ConstantTable.GetDouble(12400);
					}
					else
					{
						num2 = ConstantTable.GetDouble(12408);
					}
				}
				// num3 keeps the anchor's proportion: with InstanceHolder08 0.6, Holder39 0.3 and
				// num2 0.8, num3 is 0.8 × 0.3 / 0.6 = 0.4, still a 2 to 1 ratio.
				double num3 = num2 * Holder39.Call(ref anchor.bounds) / InstanceHolder08.Call(ref anchor.bounds);
				// The new position is derived from the new size and two constants, so the anchor's
				// old position is discarded.
				anchor.bounds = new Rect((ConstantTable.GetDouble(12416) - num2) * ConstantTable.GetDouble(12424), (ConstantTable.GetDouble(12432) - num3) * ConstantTable.GetDouble(12440), num2, num3);
			}
			else
			{
				double num4 = ConstantTable.GetDouble(12448);
				if (position == ConstantTable.GetInt32(12456))
				{
					num4 = ConstantTable.GetDouble(12460);
				}
				else if (position == ConstantTable.GetInt32(12468))
				{
					num4 = ConstantTable.GetDouble(12472);
				}
				else if (position == ConstantTable.GetInt32(12480))
				{
					num4 = ConstantTable.GetDouble(12484);
				}
				else if (position == ConstantTable.GetInt32(12492))
				{
					num4 = ConstantTable.GetDouble(12496);
				}
				else if (position == ConstantTable.GetInt32(12504))
				{
					num4 = ConstantTable.GetDouble(12508);
				}
				else if (position == ConstantTable.GetInt32(12516))
				{
					if (InstanceHolder08.Call(ref anchor.bounds) / Holder39.Call(ref anchor.bounds) <= num)
					{
						num4 = ConstantTable.GetDouble(12520);
					}
					else
					{
						num4 = ConstantTable.GetDouble(12528);
					}
				}
				double num5 = num4 * InstanceHolder08.Call(ref anchor.bounds) / Holder39.Call(ref anchor.bounds);
				anchor.bounds = new Rect((ConstantTable.GetDouble(12536) - num5) * ConstantTable.GetDouble(12544), (ConstantTable.GetDouble(12552) - num4) * ConstantTable.GetDouble(12560), num5, num4);
			}
			// The anchor's own path is passed to StaticHolder93 with the ordered list before
			// distribution. An empty anchor contributes no path.
			ArrayList arrayList2 = GetOrderedItems();
			if (!anchor.IsEmpty())
			{
				StaticHolder93.Invoke(arrayList2, anchor.ImagePath);
			}
			DistributeImages(arrayList2);
		}
	}

	/// <summary>
	/// Re-runs DistributeImages with the existing anchor as it is, without resizing. The other
	/// regions are passed to StaticHolder93, and it throws when Elements holds no more than a
	/// constant count afterwards.
	/// </summary>
	public void ArrangeTrailing()
	{
		ResetPan();
		ArrayList arrayList = StaticHolder51.Call();
		TimedRegion anchor = null;
		IEnumerator enumerator = SingletonHolder60.Invoke(Elements);
		try
		{
			while (StaticHolder92.Invoke(enumerator))
			{
				TimedRegion region = (TimedRegion)SingletonHolder16.Invoke(enumerator);
				if (!region.Enabled)
				{
					ServiceHolder50.Invoke(arrayList, region);
				}
				else
				{
					anchor = region;
				}
			}
		}
		finally
		{
			if (enumerator is IDisposable disposable)
			{
				ServiceHolder74.Invoke(disposable);
			}
		}
		IEnumerator enumerator2 = SingletonHolder60.Invoke(arrayList);
		try
		{
			while (StaticHolder92.Invoke(enumerator2))
			{
				LayoutItem element = (LayoutItem)SingletonHolder16.Invoke(enumerator2);
				StaticHolder93.Invoke(Elements, element);
			}
		}
		finally
		{
			if (enumerator2 is IDisposable disposable2)
			{
				ServiceHolder74.Invoke(disposable2);
			}
		}
		if (StaticHolder10.Invoke(Elements) <= ConstantTable.GetInt32(12568))
		{
			throw InstanceHolder25.Call(StringTable.GetString(25316));
		}
		ArrayList arrayList2 = GetOrderedItems();
		if (!anchor.IsEmpty())
		{
			StaticHolder93.Invoke(arrayList2, anchor.ImagePath);
		}
		DistributeImages(arrayList2);
	}

	/// <summary>
	/// Makes the region at ActiveElement the new anchor, but only when Items and Elements are both
	/// above their thresholds, ActiveElement is in range, and that region is non-Enabled and holds
	/// an image. The region reference is taken before Elements is touched, so its ImagePath is
	/// still available for PlaceSingleImage.
	/// </summary>
	public void RefreshSelection()
	{
		if (StaticHolder10.Invoke(Items) > ConstantTable.GetInt32(12572) && ActiveElement >= ConstantTable.GetInt32(12576) && StaticHolder10.Invoke(Elements) > ConstantTable.GetInt32(12580))
		{
			TimedRegion region = (TimedRegion)StaticHolder65.Invoke(Elements, ActiveElement);
			if (!region.Enabled && !region.IsEmpty())
			{
				ResetPan();
				Holder59.Invoke(Elements);
				ArrayList arrayList = GetOrderedItems();
				PlaceSingleImage(region.ImagePath);
				StaticHolder93.Invoke(arrayList, region.ImagePath);
				DistributeImages(arrayList);
			}
		}
	}
}
