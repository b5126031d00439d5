/*
 * Scatters pictures over a page of fixed size, each turned slightly, with optional instant photo
 * and postage stamp borders. OnFirstItemsAdded drops pictures into a jittered grid sized from the
 * page shape, while ArrangeTiled packs them edge to edge with BinarySplitLayout and centres each
 * in its tile. FrameStyle holds both border flags in one value; CreateCustomGeometry turns it into
 * an outline, and the save data stores it as an integer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;
using BitMiracle.LibJpeg;
using Collage;
namespace Collage {
	class MainWindowContext : PhotoArrangement {
		/// <summary>
		/// Packs two flags: the instant photo border and the postage stamp border. Change
		/// it only through SetInstantPhotoBorder and SetStampBorder so the other flag is kept.
		/// </summary>
		public AlignmentKind FrameStyle;
		public MainWindowContext() {
			Caption = "pile";
			BorderColor = Color.FromArgb(255, 255, 255, 255);
			FrameStyle = AlignmentKind.Plain;
			return;
		}


		public override bool CanResizeWidth() {
			return (false);
		}


		public override bool CanResizeHeight() {
			return (false);
		}


		public override bool HasCustomGeometry() {
			if (!HasInstantPhotoBorder() && !HasStampBorder()) {
				return (false);
			}
			else
				return (true);
		}


		/// <summary>
		/// Returns a random whole number of hundredths with a random sign, so a picture can start
		/// turned either way.
		/// </summary>
		public override double GetInitialAngle() {
			return (((GeometryHelper.NextRandom(15) * 1.0) / 100.0) * GeometryHelper.RandomSigned());
		}


		public override OffsetIndex GetShape() {
			return (OffsetIndex.Minus1);
		}


		public bool HasInstantPhotoBorder() {
			return (FrameStyle == AlignmentKind.InstantPhoto || FrameStyle == AlignmentKind.InstantPhotoAndStamp);
		}


		/// <summary>
		/// Keeps the stamp flag and sets only the instant photo flag: stamp plus enabled gives
		/// both, stamp alone stays PostageStamp, enabled alone gives InstantPhoto, and otherwise
		/// Plain.
		/// </summary>
		public void SetInstantPhotoBorder(bool enabled) {
			if (HasStampBorder() & enabled) {
				FrameStyle = AlignmentKind.InstantPhotoAndStamp;
				return;
			}
			else
				if (HasStampBorder()) {
					FrameStyle = AlignmentKind.PostageStamp;
					return;
				}
				else
					if (enabled) {
						FrameStyle = AlignmentKind.InstantPhoto;
						return;
					}
					else
						FrameStyle = AlignmentKind.Plain;
		}


		public bool HasStampBorder() {
			return (FrameStyle == AlignmentKind.PostageStamp || FrameStyle == AlignmentKind.InstantPhotoAndStamp);
		}


		/// <summary>
		/// Same rule as SetInstantPhotoBorder with the roles swapped, so the instant photo flag is
		/// kept.
		/// </summary>
		public void SetStampBorder(bool enabled) {
			if (HasInstantPhotoBorder() & enabled) {
				FrameStyle = AlignmentKind.InstantPhotoAndStamp;
				return;
			}
			else
				if (enabled) {
					FrameStyle = AlignmentKind.PostageStamp;
					return;
				}
				else
					if (HasInstantPhotoBorder()) {
						FrameStyle = AlignmentKind.InstantPhoto;
						return;
					}
					else
						FrameStyle = AlignmentKind.Plain;
		}


		public override void OnFirstItemsAdded() {
			if (PhotoItems.Count > 0) {
				ClearSelection();
				ArrayList items = new ArrayList();
				foreach (PictureItem item in PhotoItems) {
					items.Add(item);
				}
				int count = items.Count;
				int side = CeilingSquareRoot(count);
				PhotoItems.Clear();
				// Columns follow the page's width share: with 5 pictures, side 3 and a 300×200
				// page, columns = (int)(6 × 0.6) = 3 and rows = 3.
				int columns = (int) ((2.0 * side) * (Width * 1.0 / (Width + Height)));
				int rows = (2 * side) - columns;
				while (columns * rows < count) {
					rows++;
					columns++;
				}
				// Shrinks both while a smaller grid would still hold every picture; in the example
				// 2×2 = 4 < 5 stops it at 3×3, so rows × columns never drops below count.
				while (rows * columns > count) {
					if ((rows - 1) * (columns - 1) < count) {
						break;
					}
					columns--;
					rows--;
				}
				ArrayList cells = new ArrayList();
				// Lists every cell index once, so cells are drawn without repeats.
				for (int j = 0; j < rows * columns; j = j + 1) {
					cells.Add(rows * columns - j - 1);
				}
				for (int k = 0; k < count; k = k + 1) {
					PipeSection section = (PipeSection) items[k];
					// Spacing and Radius come from a picture that CreatePicture builds for this
					// path and side.
					PipeSection sized = CreatePicture(section.PicturePath, GetImage(section.PicturePath, false, -1), side);
					section.Spacing = sized.Spacing;
					section.Radius = sized.Radius;
					int pick = GeometryHelper.NextRandom(cells.Count);
					int cell = (int) cells[pick];
					cells.RemoveAt(pick);
					int row = cell / columns;
					int column = cell % columns;
					int xSign = GeometryHelper.RandomSigned();
					int ySign = GeometryHelper.RandomSigned();
					double xJitter = 0.1;
					double yJitter = 0.1;
					// Edge cells push the picture inward with twice the jitter and shrink Spacing
					// by 0.9 per edge, so a corner ends at 0.81; in a single row both row tests
					// apply and the last one sets the sign.
					if (row == 0) {
						ySign = 1;
						yJitter = 0.2;
						section.Spacing *= 0.9;
					}
					if (row == (rows - 1)) {
						ySign = -1;
						yJitter = 0.2;
						section.Spacing *= 0.9;
					}
					if (column == 0) {
						xSign = 1;
						xJitter = 0.2;
						section.Spacing *= 0.9;
					}
					if (column == (columns - 1)) {
						xSign = -1;
						xJitter = 0.2;
						section.Spacing *= 0.9;
					}
					// Cell centre plus RandomDouble scaled by jitter and sign, in cell units:
					// column 1 of 3 with offset +0.05 gives 1/3 + 0.55/3 ≈ 0.517.
					double x = 1.0 / columns * column + ((0.5 + ((GeometryHelper.RandomDouble() * xJitter) * xSign)) / columns);
					double y = 1.0 / rows * row + ((0.5 + ((GeometryHelper.RandomDouble() * yJitter) * ySign)) / rows);
					section.Center = new Point(x, y);
					PhotoItems.Add(section);
				}
			}
			return;
		}


		/// <summary>
		/// Does nothing without image keys. Paths must be distinct, since Dictionary.Add throws on
		/// a repeated key. BinarySplitLayout splits the page among ImageKeys, and ApplyLayout
		/// returns rectangles in page fractions.
		/// </summary>
		public void ArrangeTiled() {
			if (ImageKeys.Count > 0) {
				ClearSelection();
				Dictionary<string, double> ratios = new Dictionary<string, double>();
				foreach (PipeSection section in PhotoItems) {
					if (!section.IsPathEmpty()) {
						ratios.Add(section.PicturePath, GetAspectRatio(section));
					}
				}
				ArrayList remaining = new ArrayList();
				foreach (PictureItem item in PhotoItems) {
					remaining.Add(item);
				}
				PhotoItems.Clear();
				BinarySplitLayout layout = new BinarySplitLayout();
				List<string> keys = new List<string>(ImageKeys.Count);
				foreach (string key in ImageKeys) {
					keys.Add(key);
				}
				layout.Split(keys, ratios, new Rect(0.0, 0.0, (double) Width, (double) Height));
				ArrayList placedRects = new ArrayList();
				layout.ApplyLayout(placedRects, Width, Height);
				foreach (PlacedRect placed in placedRects) {
					double tileWidth = placed.Bounds.Width * Width;
					double tileHeight = placed.Bounds.Height * Height;
					double stroke = ComputeStrokeWidth(Width, Height);
					// Insets the tile by the stroke on both sides unless the tile is too small for
					// that.
					double innerWidth = (tileWidth > (2 * stroke)) ? (tileWidth - (2 * stroke)) : tileWidth;
					double innerHeight = (tileHeight > (2 * stroke)) ? (tileHeight - (2 * stroke)) : tileHeight;
					int index = 0;
					// Takes the last section holding this path, or index 0 if none does; removing
					// it keeps a section from being placed twice.
					for (int n = 0; n < remaining.Count; n++) {
						PipeSection candidate = (PipeSection) remaining[n];
						if (placed.PicturePath.Equals(candidate.PicturePath)) {
							index = n;
						}
					}
					PipeSection picture = (PipeSection) remaining[index];
					remaining.RemoveAt(index);
					picture.Center = new Point(placed.Bounds.X + (0.5 * placed.Bounds.Width), placed.Bounds.Y + (0.5 * placed.Bounds.Height));
					picture.Radius = ((GeometryHelper.NextRandom(10) * 1.0 / 150.0)) * GeometryHelper.RandomSigned();
					double ratio = ratios[picture.PicturePath];
					double scale;
					// Spacing is the picture's width as a share of page width. A picture wider
					// than the inset tile fits its width; otherwise its height decides. For a
					// 1000×800 page, a 480×380 inset and ratio 1.5 (> 1.26), scale is 0.48, then
					// 0.432 after the 0.9 margin.
					if (ratio > (innerWidth / innerHeight)) {
						scale = innerWidth / Width;
					}
					else {
						scale = innerHeight * ratio / Width;
					}
					scale *= 0.9;
					picture.Spacing = scale;
					PhotoItems.Add(picture);
				}
			}
			return;
		}


		/// <summary>
		/// Grows bounds by padding on every side. The instant photo border lengthens only the
		/// bottom, by 22% of the padded diagonal, so a 100×100 box gains about 31.1. A stamp
		/// outline, when set, replaces the plain rectangle.
		/// </summary>
		public override Geometry CreateCustomGeometry(Rect bounds, double padding) {
			Rect r = new Rect(bounds.X - padding, bounds.Y - padding, bounds.Width + (2 * padding), bounds.Height + (2 * padding));
			Geometry g = null;
			if (HasInstantPhotoBorder()) {
				double extra = Math.Sqrt(((r.Height * r.Height) + (r.Width * r.Width))) * 0.22;
				r.Height = r.Height + extra;
			}
			if (HasStampBorder()) {
				g = GeometryHelper.CreateStampOutline(r);
			}
			else
				g = new RectangleGeometry(r);
			return (g);
		}


		public override Dictionary<object, object> WriteSaveData(Dictionary<object, object> data, bool flag) {
			base.WriteSaveData(data, flag);
			data.Add("bs", (int) FrameStyle);
			return (data);
		}


		public override void ReadSaveData(Dictionary<object, object> data) {
			base.ReadSaveData(data);
			if (data.ContainsKey("bs")) {
				// Unboxing needs the exact type, so the stored value must be a boxed long before
				// the int cast; a number matching none of the four branches stays as read.
				FrameStyle = (AlignmentKind) (int) ((long) data["bs"]);
			}
			// Reapplying through the setters gives the same style for each of the four values.
			if (FrameStyle == AlignmentKind.Plain) {
				SetInstantPhotoBorder(false);
				SetStampBorder(false);
			}
			else
				if (FrameStyle == AlignmentKind.InstantPhoto) {
					SetInstantPhotoBorder(true);
					SetStampBorder(false);
				}
				else
					if (FrameStyle == AlignmentKind.PostageStamp) {
						SetInstantPhotoBorder(false);
						SetStampBorder(true);
					}
					else
						if (FrameStyle == AlignmentKind.InstantPhotoAndStamp) {
							SetInstantPhotoBorder(true);
							SetStampBorder(true);
						}
		}
	}
}
