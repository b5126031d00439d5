/*
 * Lays pictures out as a frame of tiles around one centre tile, in unit page coordinates: a top
 * strip, a middle row with a side tile on each side of the centre, and a bottom strip.
 * CreateFrameTiles builds seven empty FrameTiles. PlaceImages fills empty tiles first and then
 * splits the tile FindLargestTileIndex picks for each extra picture. Symmetric makes both strips
 * split at the middle and makes tile picking favour mirror balance; it is saved with the layout,
 * and ResetLayout rebuilds everything from the cached images.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using BitMiracle.LibJpeg;
using Collage;
namespace Collage {
	class CenterFrameCollage : MosaicLayout {
		public bool Symmetric;
		public CenterFrameCollage() {
			Caption = "centerframe";
			ShowIds = true;
			Symmetric = true;
			CreateFrameTiles();
			return;
		}


		public void CreateFrameTiles() {
			PhotoItems.Clear();
			// centerSize is the centre's side as a page fraction in both directions; the strips
			// and the side tiles take (1 - centerSize) / 2 each, so 0.46 leaves 0.27.
			double centerSize = 0.4 + (GeometryHelper.NextRandom(10) / 100.0);
			// split is where the bottom strip divides: 0.5 when symmetric, otherwise a random
			// point; the top strip draws its own split later.
			double split = ShouldSplitEvenly() ? 0.5 : (0.4 + (GeometryHelper.NextRandom(20) / 100.0));
			PictureItem tile = new FrameTile(null, new Rect(0.0, (1.0 + centerSize) / 2.0, split, (1.0 - centerSize) / 2.0), false);
			PhotoItems.Add(tile);
			tile = new FrameTile(null, new Rect(split, (1.0 + centerSize) / 2.0, 1.0 - split, (1.0 - centerSize) / 2.0), false);
			PhotoItems.Add(tile);
			tile = new FrameTile(null, new Rect(0.0, (1.0 - centerSize) / 2.0, (1.0 - centerSize) / 2.0, centerSize), false);
			PhotoItems.Add(tile);
			// Only this tile is flagged as the centre, and FindLargestTileIndex skips it, so
			// PlaceImages never splits it.
			tile = new FrameTile(null, new Rect((1.0 - centerSize) / 2.0, (1.0 - centerSize) / 2.0, centerSize, centerSize), true);
			PhotoItems.Add(tile);
			tile = new FrameTile(null, new Rect((1.0 + centerSize) / 2.0, (1.0 - centerSize) / 2.0, (1.0 - centerSize) / 2.0, centerSize), false);
			PhotoItems.Add(tile);
			split = ShouldSplitEvenly() ? 0.5 : (0.4 + (GeometryHelper.NextRandom(20) / 100.0));
			tile = new FrameTile(null, new Rect(0.0, 0.0, split, (1.0 - centerSize) / 2.0), false);
			PhotoItems.Add(tile);
			tile = new FrameTile(null, new Rect(split, 0.0, 1.0 - split, (1.0 - centerSize) / 2.0), false);
			PhotoItems.Add(tile);
		}


		/// <summary>
		/// Returns the non-centre tile with the largest MinScaledExtent at the page's Width and
		/// Height, or -1 when no tile qualifies.
		/// </summary>
		public override int FindLargestTileIndex() {
			if (PhotoItems.Count <= 0) {
				return -1;
			}
			int largest = -1;
			double largestSize = -1.0;
			for (int i = 0; i < PhotoItems.Count; i++) {
				FrameTile tile = (FrameTile) PhotoItems[i];
				if (!tile.IsCenter) {
					double size = tile.MinScaledExtent(Width, Height);
					if (size > largestSize) {
						largestSize = size;
						largest = i;
					}
				}
			}
			if (largest == -1) {
				return largest;
			}
			if (!ShouldSplitEvenly()) {
				return largest;
			}
			else {
				// Tiles within 0.1% of the largest size count as ties; the largest tile is one of
				// them whenever its size is positive.
				ArrayList candidates = new ArrayList();
				for (int j = 0; j < PhotoItems.Count; j++) {
					FrameTile tile = (FrameTile) PhotoItems[j];
					if (!tile.IsCenter) {
						double size = tile.MinScaledExtent(Width, Height);
						if ((size > 0.999 * largestSize) && (size < 1.001 * largestSize)) {
							candidates.Add(j);
						}
					}
				}
				for (int k = 0; k < candidates.Count; k++) {
					int index = (int) candidates[k];
					FrameTile candidate = (FrameTile) PhotoItems[index];
					Rect r = candidate.Bounds;
					// Mirrors the candidate across the vertical centre line: x 0.1 with width 0.3
					// maps to x 0.6. Pulling the corners in by EdgeTolerance keeps a neighbour
					// that only touches the mirrored area from counting as covering it.
					Rect mirrored = new Rect(1.0 - r.Width - r.X, r.Y, r.Width, r.Height);
					Point topLeft = new Point(mirrored.X + EdgeTolerance, mirrored.Y + EdgeTolerance);
					Point bottomRight = new Point((mirrored.X + mirrored.Width) - EdgeTolerance, (mirrored.Y + mirrored.Height) - EdgeTolerance);
					// A candidate is free when no single tile holds its whole mirror area, that is
					// when that side is already split.
					bool free = true;
					for (int l = 0; l < PhotoItems.Count; l++) {
						FrameTile other = (FrameTile) PhotoItems[l];
						if (other.Bounds.Contains(topLeft) && other.Bounds.Contains(bottomRight)) {
							free = false;
						}
					}
					if (free) {
						return index;
					}
				}
				// When every tie is mirrored by one whole tile, the first tie is split.
				return (int) candidates[0];
			}
		}


		public void PlaceImages(ArrayList keys, Dictionary<string, BitmapImage> images) {
			foreach (string key in keys) {
				// While an empty tile is left, the key fills it instead of adding a tile.
				PictureItem selected = GetSlotToFill();
				if (selected != null) {
					selected.PicturePath = key;
					// Placement is cleared so nothing from the tile's earlier picture carries
					// over.
					selected.Placement = null;
				}
				else {
					int index = FindLargestTileIndex();
					PictureItem tile = null;
					Rect bounds;
					// With no tile to split, the new tile covers the whole page; otherwise it
					// takes the bounds SplitTile returns for the chosen tile.
					if (index < 0) {
						bounds = new Rect(0.0, 0.0, 1.0, 1.0);
					}
					else
						bounds = SplitTile(index, true, false);
					tile = new FrameTile(key, bounds, false);
					PhotoItems.Add(tile);
				}
			}
			return;
		}


		public override bool ShouldSplitEvenly() {
			return (Symmetric);
		}


		public override Dictionary<object, object> WriteSaveData(Dictionary<object, object> data, bool flag) {
			base.WriteSaveData(data, flag);
			data.Add("cisym", Symmetric);
			return (data);
		}


		/// <summary>
		/// A save without the key keeps the current Symmetric value.
		/// </summary>
		public override void ReadSaveData(Dictionary<object, object> data) {
			base.ReadSaveData(data);
			if (data.ContainsKey("cisym")) {
				Symmetric = (bool) data["cisym"];
			}
		}


		public override PictureItem CreatePhotoItem() {
			return (new FrameTile());
		}


		/// <summary>
		/// Places the new keys before recording them in ImageKeys and ImageCache, and relabels
		/// tiles only when the layout had no tiles before this call; a null or empty list only
		/// clears the selection.
		/// </summary>
		public override void LoadItems(ArrayList keys, Dictionary<string, System.Windows.Media.Imaging.BitmapImage> images) {
			ClearSelection();
			if (keys != null && keys.Count > 0) {
				bool firstItems = false;
				if (PhotoItems.Count <= 0) {
					firstItems = true;
				}
				ArrayList newKeys = new ArrayList();
				foreach (string key in keys) {
					newKeys.Add(key);
				}
				PlaceImages(newKeys, images);
				foreach (string key in keys) {
					ImageKeys.Add(key);
					ImageCache.Add(key, images[key]);
				}
				if (firstItems) {
					RelabelTiles();
				}
				return;
			}
		}


		/// <summary>
		/// An empty layout is left alone; otherwise every tile is discarded, a fresh random frame
		/// is built and all cached images refill it in shuffled order.
		/// </summary>
		public override void ResetLayout() {
			ClearSelection();
			if (PhotoItems.Count <= 0) {
				return;
			}
			PhotoItems.Clear();
			CreateFrameTiles();
			PlaceImages(ShuffleImageKeys(), ImageCache);
			RelabelTiles();
		}


		/// <summary>
		/// Turns the page like MosaicLayout, but a frame holding pictures is rebuilt with
		/// ResetLayout, so that its tiles stay FrameTiles around a centre.
		/// </summary>
		public override void SetOrientation(int orientation) {
			ClearSelection();
			// Orientation 0 asks for width at least height and 1 for height at least width; a page
			// that already matches, a square one included, is left alone.
			if ((orientation == 0 && Height > Width) || (orientation == 1 && Height < Width)) {
				int swap = Height;
				Height = Width;
				Width = swap;
				if (ImageKeys.Count > 0) {
					ResetLayout();
				}
			}
		}


		/// <summary>
		/// Swaps the selected tile's picture with the centre tile's and clears both Placements. An
		/// empty selected tile changes nothing. A selected tile holding a picture clears the
		/// selection, even when it is the centre itself.
		/// </summary>
		public void SwapWithCenter() {
			if (SelectedImageIndex >= 0) {
				FrameTile selected = (FrameTile) PhotoItems[SelectedImageIndex];
				if (!selected.IsPathEmpty()) {
					if (!selected.IsCenter) {
						FrameTile center = null;
						for (int i = 0; i < PhotoItems.Count; i++) {
							center = (FrameTile) PhotoItems[i];
							if (center.IsCenter) {
								break;
							}
						}
						string centerPath = center.PicturePath;
						center.PicturePath = selected.PicturePath;
						center.Placement = null;
						selected.PicturePath = centerPath;
						selected.Placement = null;
					}
					ClearSelection();
				}
			}
			return;
		}


		public bool IsSymmetric() {
			return (Symmetric);
		}
	}
}
