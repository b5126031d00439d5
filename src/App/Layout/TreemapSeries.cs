/*
 * Lays out the series' elements by recursively cutting a rectangle into pieces and giving each
 * element a size and anchor from one piece. RaiseLayoutChanged snapshots Elements, calls
 * SubdivideRect on an area whose height is derived from CreatedTicks, LastTicks and a table
 * constant, then clears Elements and re-adds each box with its computed Height and Anchor.
 * GetFillBrush reports the Placement most common among the elements. AssignNode and
 * AssignNodeToAll rewrite Placement on one or all boxes. Fixed settings and thresholds are read
 * from ConstantTable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace App.Layout
{
	internal class TreemapSeries : CloudLayoutBase
	{
		public TreemapSeries()
		{
			Title = StringTable.c90f4ea89dd3f31809016cea7b4885564(10689);
			BorderColor = Holder17.c1e2335350c6377d02a94d53c8e8c9c13((byte)ConstantTable.c00928cca449e24ec1827284b7245cebe(9296), (byte)ConstantTable.c00928cca449e24ec1827284b7245cebe(9300), (byte)ConstantTable.c00928cca449e24ec1827284b7245cebe(9304), (byte)ConstantTable.c00928cca449e24ec1827284b7245cebe(9308));
		}

		public override bool IsFlipAllowed()
		{
			return ConstantTable.c00928cca449e24ec1827284b7245cebe(9056) != 0;
		}

		public override bool IsRotationAllowed()
		{
			return ConstantTable.c00928cca449e24ec1827284b7245cebe(9060) != 0;
		}

		public override bool UsesPathGeometry()
		{
			return ConstantTable.c00928cca449e24ec1827284b7245cebe(9064) != 0;
		}

		public override double GetDefaultRotation()
		{
			return ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(9068);
		}

		private LevelCode GetDefaultPlacement()
		{
			return (LevelCode)ConstantTable.c00928cca449e24ec1827284b7245cebe(9076);
		}

		public override LevelCode GetFillBrush()
		{
			// Placements are tallied only when the element count exceeds a table threshold;
			// otherwise the default placement is returned.
			if (Elements.Count > ConstantTable.c00928cca449e24ec1827284b7245cebe(9080))
			{
				Dictionary<LevelCode, int> counts = new Dictionary<LevelCode, int>();
				foreach (LayoutBox item in Elements)
				{
					// A placement seen for the first time starts at a table value, and a repeat
					// adds a table value to its stored count.
					int count = ConstantTable.c00928cca449e24ec1827284b7245cebe(9084);
					if (counts.ContainsKey(item.Placement))
					{
						count = ConstantTable.c00928cca449e24ec1827284b7245cebe(9088) + counts[item.Placement];
					}
					counts[item.Placement] = count;
				}
				int maxCount = ConstantTable.c00928cca449e24ec1827284b7245cebe(9092);
				LevelCode placement = GetDefaultPlacement();
				// Because the comparison is strict, a placement must beat the running maximum to
				// win, so on a tie the one met first in dictionary order is kept.
				foreach (KeyValuePair<LevelCode, int> current in counts)
				{
					if (counts[current.Key] > maxCount)
					{
						maxCount = counts[current.Key];
						placement = current.Key;
					}
				}
				return placement;
			}
			return GetDefaultPlacement();
		}

		public override Geometry CreateOutline(Rect bounds, double thickness)
		{
			throw InstanceHolder25.c1e2335350c6377d02a94d53c8e8c9c13(StringTable.c90f4ea89dd3f31809016cea7b4885564(24740));
		}

		public override Dictionary<object, object> Serialize(Dictionary<object, object> properties, bool full)
		{
			base.Serialize(properties, full);
			return properties;
		}

		public override void ReadProperties(Dictionary<object, object> properties)
		{
			base.ReadProperties(properties);
		}

		public override void RaiseLayoutChanged()
		{
			// At or below the threshold the layout returns early and leaves Elements untouched.
			if (Elements.Count <= ConstantTable.c00928cca449e24ec1827284b7245cebe(9096))
			{
				return;
			}
			ResetPan();
			// The copy is needed because Elements is cleared before boxes are re-added, and the
			// loop pairs arrayList[i] with arrayList2[i] by index.
			ArrayList arrayList = new ArrayList();
			foreach (LayoutItem item in Elements)
			{
				arrayList.Add(item);
			}
			int num = arrayList.Count;
			ArrayList arrayList2 = SubdivideRect(ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(9100), ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(9108), ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(9116), (double)CreatedTicks * ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(9124) / (double)LastTicks, num);
			Elements.Clear();
			for (int i = ConstantTable.c00928cca449e24ec1827284b7245cebe(9132); i < num; i += ConstantTable.c00928cca449e24ec1827284b7245cebe(9152))
			{
				Triplet triplet = (Triplet)arrayList2[i];
				LayoutBox box = (LayoutBox)arrayList[i];
				double num2 = triplet.Third;
				// The piece size becomes the box height, and it is multiplied by the box's aspect
				// ratio only when that ratio exceeds a table constant.
				if (ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(9136) < GetAspectRatio(box))
				{
					num2 *= GetAspectRatio(box);
				}
				box.Height = num2;
				// The vertical coordinate is rescaled by LastTicks over CreatedTicks, the inverse
				// of the ratio used for the height passed to SubdivideRect.
				box.Anchor = new Point(triplet.First, triplet.Second * ((double)LastTicks * ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(9144) / (double)CreatedTicks));
				Elements.Add(box);
			}
		}

		/// <summary>
		/// Returns an empty list when count is not above a table threshold. For the single-piece
		/// count it returns one triplet of x, y and size. Otherwise it splits the count and
		/// concatenates the results of recursing on the two halves.
		/// </summary>
		public ArrayList SubdivideRect(double x, double y, double width, double height, int count)
		{
			ArrayList arrayList = new ArrayList();
			if (count > ConstantTable.c00928cca449e24ec1827284b7245cebe(9156))
			{
				if (count == ConstantTable.c00928cca449e24ec1827284b7245cebe(9160))
				{
					// The size is a table fraction of the shorter side. The piece is centred on
					// the short axis and pushed along the long axis by the surplus length times
					// the Logger value.
					double num = (height >= width) ? (width * ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(9164)) : (height * ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(9172));
					double num2 = x + width / ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(9180);
					double num3 = y + height / ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(9188);
					if (height < width)
					{
						num2 = x + height / ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(9196) + (width - height) * Logger.c90d85b3cf8375d9ecad8c2115cfd943c();
					}
					else
					{
						num3 = y + width / ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(9204) + (height - width) * Logger.c90d85b3cf8375d9ecad8c2115cfd943c();
					}
					Triplet value = new Triplet(num2, num3, num);
					arrayList.Add(value);
				}
				else
				{
					// num5 is count minus num4, so the two halves always account for every item.
					// Depending on the Logger value, the two counts are swapped.
					int num4 = ConstantTable.c00928cca449e24ec1827284b7245cebe(9212) * count / ConstantTable.c00928cca449e24ec1827284b7245cebe(9216);
					int num5 = count - num4;
					if (Logger.c90d85b3cf8375d9ecad8c2115cfd943c() < ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(9220))
					{
						int num6 = num4;
						num4 = num5;
						num5 = num6;
					}
					// The cut runs across the longer side. When width and height are equal, the
					// horizontal branch is taken.
					if (height > width)
					{
						arrayList.AddRange(SubdivideRect(x, y, width, height / ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(9228), num4));
						arrayList.AddRange(SubdivideRect(x, y + height / ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(9236), width, height / ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(9244), num5));
					}
					else
					{
						arrayList.AddRange(SubdivideRect(x, y, width / ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(9252), height, num4));
						arrayList.AddRange(SubdivideRect(x + width / ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(9260), y, width / ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(9268), height, num5));
					}
				}
			}
			return arrayList;
		}

		public void AssignNode(LevelCode placement)
		{
			// Changes apply only when ActiveElement is at or above a table minimum. A box whose
			// Placement already matches keeps its cached field and Thickness.
			if (ActiveElement >= ConstantTable.c00928cca449e24ec1827284b7245cebe(9276))
			{
				LayoutBox obj = (LayoutBox)Elements[ActiveElement];
				if (obj.Placement != placement)
				{
					obj.Placement = placement;
					obj.cf318de38aea026e8efa1441349c1e331 = null;
					obj.Thickness = ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(9280);
				}
			}
		}

		/// <summary>
		/// Boxes that already have the requested Placement are skipped. Every other box gets its
		/// cached field cleared and its Thickness reset to a table value.
		/// </summary>
		public void AssignNodeToAll(LevelCode placement)
		{
			foreach (LayoutBox item in Elements)
			{
				if (item.Placement != placement)
				{
					item.Placement = placement;
					item.cf318de38aea026e8efa1441349c1e331 = null;
					item.Thickness = ConstantTable.cc4aa34500f64b10499965b3ac7e377f1(9288);
				}
			}
		}
	}
}
