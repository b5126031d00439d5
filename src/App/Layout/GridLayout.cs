/*
 * Arranges image files in a grid of cells and draws, hit-tests and edits that grid on a canvas.
 * Rows, Columns and Mode3 define the grid, and Elements holds one CurveShape per free cell, with
 * Count as its row and Offset as its column. Items lists the file names and ImageCache their
 * bitmaps. Arrange grows the grid and RecordOccupancy fills new cells, while Invalidate rebuilds
 * everything and places files again. Cell sizes come from GetItemSize, which RenderLayer and the
 * mouse handlers use to turn cells into geometry. Almost every number is read from ConstantTable
 * and every dictionary key from StringTable.
 */
#region #using Directives

using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

#endregion //using Directives

namespace App.Layout
{
	internal class GridLayout : CanvasTool
	{

		#region PROPERTIES

		/// <summary>
		/// Row count of the grid; serialized, read back by ReadProperties, and grown by Arrange,
		/// Refit and Invalidate.
		/// </summary>
		public int Rows;
		/// <summary>
		/// Column count of the grid, kept in step with Rows by the same methods.
		/// </summary>
		public int Columns;
		/// <summary>
		/// Layout mode that picks the formula branch in nearly every grid method; only the value 0
		/// is compared as a literal, all other modes are table values.
		/// </summary>
		public OptionCode Mode3;

		#endregion //PROPERTIES

		#region CONSTRUCTOR

		/// <summary>
		/// Reads the title, flip flag, Opacity factor, grid size and mode from the tables, then
		/// builds the first grid.
		/// </summary>
		public GridLayout()
		{
			this.Title = StringTable.GetString(10742);
			this.IsFlipped = ConstantTable.GetInt(19904) != 0;
			this.Opacity = ConstantTable.GetDouble(19908);
			this.Rows = ConstantTable.GetInt(19916);
			this.Columns = ConstantTable.GetInt(19920);
			this.Mode3 = (OptionCode)ConstantTable.GetInt(19924);
			// Must come after Rows, Columns and Mode3 are set, because IsWrapping, GetItemSize and
			// the offset loops inside Arrange read them.
			this.Arrange();
		} //CONSTRUCTOR()

		public override void OnLoaded()
		{
			base.OnLoaded();
		} //OnLoaded()

		#endregion //CONSTRUCTOR

		#region SERIALIZATION

		/// <summary>
		/// Appends the grid fields to whatever the base class wrote into the same dictionary and
		/// returns that dictionary.
		/// </summary>
		public override Dictionary<object, object> Serialize(Dictionary<object, object> collage_info_dict, bool ignore_selected_photos)
		{
			base.Serialize(collage_info_dict, ignore_selected_photos);
			// Dictionary.Add throws if the key is already present, so the dictionary passed in
			// must not already hold these three keys.
			collage_info_dict.Add(StringTable.GetString(30334), this.Rows);
			collage_info_dict.Add(StringTable.GetString(30343), this.Columns);
			collage_info_dict.Add(StringTable.GetString(30352), (int)this.Mode3);
			return collage_info_dict;
		} //Serialize()

		public override void ReadProperties(Dictionary<object, object> ci_dict)
		{
			base.ReadProperties(ci_dict);
			if (ci_dict.ContainsKey(StringTable.GetString(30334)))
			{
				// The stored object is unboxed as long and then narrowed to int, so a value boxed
				// as any other type throws InvalidCastException; a missing key leaves the current
				// Rows unchanged.
				this.Rows = (int)(long)ci_dict[StringTable.GetString(30334)];
			}
			if (ci_dict.ContainsKey(StringTable.GetString(30343)))
			{
				this.Columns = (int)(long)ci_dict[StringTable.GetString(30343)];
			}
			if (ci_dict.ContainsKey(StringTable.GetString(30352)))
			{
				this.Mode3 = (OptionCode)(int)(long)ci_dict[StringTable.GetString(30352)];
			}
			else
			{
				// Unlike Rows and Columns, a missing mode key is not left as it was but reset to a
				// table default.
				this.Mode3 = (OptionCode)ConstantTable.GetInt(19248); //default
			}
		} //ReadProperties()

		public override void RestoreState(ExportPreset preset)
		{
			base.RestoreState(preset);
			// Rebuilds the grid so that cells and file placement match the restored base state.
			this.Invalidate();
		} //RestoreState()

		/// <summary>
		/// Every element this layout creates is a CurveShape; other methods cast Elements entries
		/// to CurveShape without checking.
		/// </summary>
		public override LayoutItem CreateElement()
		{
			return new CurveShape();
		} //CreateElement()

		#endregion //SERIALIZATION

		#region GRID METHODS

		/// <summary>
		/// Builds an area inside a cell whose shape depends on Mode3, then returns an image-sized
		/// rect offset into that area only if the area is larger than BaseImage plus a margin in
		/// both width and height; otherwise it returns a fixed table rect.
		/// </summary>
		public Rect ComputeImageRect(Rect cell_rect)
		{
			Rect area = new Rect(ConstantTable.GetDouble(18076), ConstantTable.GetDouble(18084), ConstantTable.GetDouble(18092), ConstantTable.GetDouble(18100));
			if ((int)this.Mode3 == 0)
			{
				area = new Rect(cell_rect.X + cell_rect.Width * ConstantTable.GetDouble(18108), cell_rect.Y, cell_rect.Width * ConstantTable.GetDouble(18116), cell_rect.Height);
			}
			else if ((int)this.Mode3 == ConstantTable.GetInt(18124))
			{
				area = new Rect(cell_rect.X, cell_rect.Y + cell_rect.Height * ConstantTable.GetDouble(18128), cell_rect.Width, cell_rect.Height * ConstantTable.GetDouble(18136));
			}
			else if ((int)this.Mode3 == ConstantTable.GetInt(18144))
			{
				area = Logger.CenterRect(cell_rect, ConstantTable.GetDouble(18148) * cell_rect.Width, ConstantTable.GetDouble(18156) * cell_rect.Height);
			}
			else if ((int)this.Mode3 == ConstantTable.GetInt(18164))
			{
				area = new Rect(cell_rect.X + ConstantTable.GetDouble(18168) * cell_rect.Width, cell_rect.Y + ConstantTable.GetDouble(18176) * cell_rect.Height, ConstantTable.GetDouble(18184) * cell_rect.Width, ConstantTable.GetDouble(18192) * cell_rect.Height);
			}
			else if ((int)this.Mode3 == ConstantTable.GetInt(18200))
			{
				// Uses the shorter side so the area fits both ways; a 120 by 80 cell gives side 80
				// for both dimensions.
				double side = cell_rect.Width < cell_rect.Height ? cell_rect.Width : cell_rect.Height;
				area = Logger.CenterRect(cell_rect, ConstantTable.GetDouble(18204) * side, ConstantTable.GetDouble(18212) * side);
			}
			// Both size tests must pass; an area that is wide enough but too short falls through
			// to the fixed rect below.
			if (area.Width > this.BaseImage.Width + ConstantTable.GetDouble(18220))
			{
				if (area.Height > this.BaseImage.Height + ConstantTable.GetDouble(18228))
				{
					return new Rect(area.X + ConstantTable.GetDouble(18236), area.Y + ConstantTable.GetDouble(18244), this.BaseImage.Width, this.BaseImage.Height);
				}
			}
			return new Rect(ConstantTable.GetDouble(18252), ConstantTable.GetDouble(18260), ConstantTable.GetDouble(18268), ConstantTable.GetDouble(18276));
		} //ComputeImageRect()

		/// <summary>
		/// Chooses, from the ratio of LastTicks to CreatedTicks, which axis Arrange and GetItemSize
		/// work from; each mode has its own threshold, and unmatched modes return a table flag.
		/// </summary>
		public bool IsWrapping()
		{
			if ((int)this.Mode3 == 0 || (int)this.Mode3 == ConstantTable.GetInt(18284))
			{
				// CreatedTicks is converted to double for the division, so a zero value gives an
				// infinite or NaN quotient and, with a non-negative LastTicks, the comparison is
				// false.
				return this.LastTicks * ConstantTable.GetDouble(18288) / this.CreatedTicks < ConstantTable.GetDouble(18296) / (ConstantTable.GetDouble(18304) * Math.Sqrt(ConstantTable.GetDouble(18312)));
			}
			if ((int)this.Mode3 == ConstantTable.GetInt(18320))
			{
				return this.LastTicks * ConstantTable.GetDouble(18324) / this.CreatedTicks < ConstantTable.GetDouble(18332) * Math.Sqrt(ConstantTable.GetDouble(18340)) / ConstantTable.GetDouble(18348);
			}
			if ((int)this.Mode3 == ConstantTable.GetInt(18356))
			{
				return this.LastTicks * ConstantTable.GetDouble(18360) / this.CreatedTicks < ConstantTable.GetDouble(18368);
			}
			if ((int)this.Mode3 == ConstantTable.GetInt(18376))
			{
				return this.LastTicks * ConstantTable.GetDouble(18380) / this.CreatedTicks < ConstantTable.GetDouble(18388) / Math.Sqrt(ConstantTable.GetDouble(18396));
			}
			return ConstantTable.GetInt(18404) != 0;
		} //IsWrapping()

		/// <summary>
		/// Returns a table value when either grid dimension is zero, so the formulas below never
		/// divide by a zero count.
		/// </summary>
		public double GetItemSize(double canvas_width, double canvas_height)
		{
			// A fresh grid with no rows or no columns reaches this branch.
			if (this.Rows == 0 || this.Columns == 0)
			{
				return ConstantTable.GetDouble(18408);
			}
			if (this.IsWrapping())
			{
				// When wrapping, the size comes from the width and the column count; otherwise it
				// comes from the height and the row count.
				return this.GetRowSize(canvas_width, this.Columns);
			}
			return this.GetColumnSize(canvas_height, this.Rows);
		} //GetItemSize()

		/// <summary>
		/// Divides canvas_width by an expression linear in the count passed in, so more columns
		/// give a smaller size; unmatched modes return a table value.
		/// </summary>
		public double GetRowSize(double canvas_width, int columns)
		{
			if ((int)this.Mode3 == 0 || (int)this.Mode3 == ConstantTable.GetInt(18416))
			{
				return canvas_width * ConstantTable.GetDouble(18420) / (ConstantTable.GetDouble(18428) * columns + ConstantTable.GetDouble(18436));
			}
			if ((int)this.Mode3 == ConstantTable.GetInt(18444))
			{
				return canvas_width * ConstantTable.GetDouble(18448) / (Math.Sqrt(ConstantTable.GetDouble(18456)) * (columns + ConstantTable.GetDouble(18464)));
			}
			if ((int)this.Mode3 == ConstantTable.GetInt(18472))
			{
				return canvas_width * Math.Sqrt(ConstantTable.GetDouble(18476)) / (columns + ConstantTable.GetDouble(18484));
			}
			if ((int)this.Mode3 == ConstantTable.GetInt(18492))
			{
				return canvas_width * ConstantTable.GetDouble(18496) / (columns + ConstantTable.GetDouble(18504));
			}
			return ConstantTable.GetDouble(18512);
		} //GetRowSize()

		/// <summary>
		/// Height counterpart of GetRowSize, with a separate formula for each mode and a table
		/// fallback.
		/// </summary>
		public double GetColumnSize(double canvas_height, int rows)
		{
			if ((int)this.Mode3 == 0 || (int)this.Mode3 == ConstantTable.GetInt(18520))
			{
				return ConstantTable.GetDouble(18524) * canvas_height / (Math.Sqrt(ConstantTable.GetDouble(18532)) * (ConstantTable.GetInt(18540) + rows));
			}
			if ((int)this.Mode3 == ConstantTable.GetInt(18544))
			{
				return canvas_height * ConstantTable.GetDouble(18548) / (ConstantTable.GetInt(18556) * rows + ConstantTable.GetDouble(18560));
			}
			if ((int)this.Mode3 == ConstantTable.GetInt(18568))
			{
				return canvas_height * Math.Sqrt(ConstantTable.GetDouble(18572)) / (rows + ConstantTable.GetDouble(18580));
			}
			if ((int)this.Mode3 == ConstantTable.GetInt(18588))
			{
				return canvas_height * ConstantTable.GetDouble(18592) / (Math.Sqrt(ConstantTable.GetDouble(18600)) * rows);
			}
			return ConstantTable.GetDouble(18608);
		} //GetColumnSize()

		/// <summary>
		/// Linear search that returns the first shape at the given row and column, or null when
		/// none exists.
		/// </summary>
		public CurveShape FindCell(int row, int column)
		{
			foreach (CurveShape shape in this.Elements)
			{
				if (shape.Count == row && shape.Offset == column)
				{
					return shape;
				}
			}
			return null;
		} //FindCell()

		/// <summary>
		/// Gap is a share of the item size set by OffsetX, with an extra table factor for one mode.
		/// </summary>
		public double GetGap(double canvas_width, double canvas_height)
		{
			double gap = this.GetItemSize(canvas_width, canvas_height) * this.OffsetX;
			if ((int)this.Mode3 == ConstantTable.GetInt(18616))
			{
				gap = ConstantTable.GetDouble(18620) * gap;
			}
			return gap;
		} //GetGap()

		/// <summary>
		/// Scales the item size by the Opacity field, which serves here as a size factor.
		/// </summary>
		public double GetScaledSize(double canvas_width, double canvas_height)
		{
			return this.GetItemSize(canvas_width, canvas_height) * this.Opacity;
		} //GetScaledSize()

		/// <summary>
		/// Depth is the item size times OffsetY times a table factor; RenderLayer draws a shadow
		/// fill only when it exceeds a threshold.
		/// </summary>
		public double GetDepth(double canvas_width, double canvas_height)
		{
			return this.GetItemSize(canvas_width, canvas_height) * this.OffsetY * ConstantTable.GetDouble(18628);
		} //GetDepth()

		/// <summary>
		/// Static offset of a row index for a given item size and mode, growing linearly with row;
		/// Arrange and Refit compare it with the canvas extent to decide how many rows are needed.
		/// </summary>
		public static double GetRowOffset(int row, double item_size, OptionCode mode)
		{
			if ((int)mode == 0 || (int)mode == ConstantTable.GetInt(18636))
			{
				return item_size * ConstantTable.GetDouble(18640) * Math.Sqrt(ConstantTable.GetDouble(18648)) * (ConstantTable.GetInt(18656) + row);
			}
			if ((int)mode == ConstantTable.GetInt(18660))
			{
				return item_size * ConstantTable.GetDouble(18664) * (ConstantTable.GetInt(18672) + ConstantTable.GetInt(18676) * row);
			}
			if ((int)mode == ConstantTable.GetInt(18680))
			{
				return item_size * ConstantTable.GetDouble(18684) * Math.Sqrt(ConstantTable.GetDouble(18692)) * (ConstantTable.GetInt(18700) + row);
			}
			if ((int)mode == ConstantTable.GetInt(18704))
			{
				return item_size * ConstantTable.GetDouble(18708) * Math.Sqrt(ConstantTable.GetDouble(18716)) * row;
			}
			return ConstantTable.GetDouble(18724);
		} //GetRowOffset()

		/// <summary>
		/// Column counterpart of GetRowOffset, also linear in column for every matched mode, with a
		/// table fallback otherwise.
		/// </summary>
		public static double GetColumnOffset(int column, double item_size, OptionCode mode)
		{
			if ((int)mode == 0 || (int)mode == ConstantTable.GetInt(18732))
			{
				return item_size * (ConstantTable.GetDouble(18736) + ConstantTable.GetDouble(18744) * column);
			}
			if ((int)mode == ConstantTable.GetInt(18752))
			{
				return item_size * Math.Sqrt(ConstantTable.GetDouble(18756)) * ConstantTable.GetDouble(18764) * (ConstantTable.GetDouble(18772) + column);
			}
			if ((int)mode == ConstantTable.GetInt(18780))
			{
				return item_size * ConstantTable.GetDouble(18784) * Math.Sqrt(ConstantTable.GetDouble(18792)) * (ConstantTable.GetInt(18800) + column);
			}
			if ((int)mode == ConstantTable.GetInt(18804))
			{
				return item_size * ConstantTable.GetDouble(18808) * (ConstantTable.GetDouble(18816) + column);
			}
			return ConstantTable.GetDouble(18824);
		} //GetColumnOffset()

		/// <summary>
		/// Grows the grid by one step along its fixed axis, then adds cells along the other axis
		/// until they reach the canvas extent, and finally creates shapes for any new free cells.
		/// </summary>
		public void Arrange()
		{
			this.ResetPan();
			double item_size;
			if (this.IsWrapping())
			{
				// An empty grid is seeded from one of two table pairs chosen by mode group; a
				// non-empty one gains a table step of columns.
				if (this.Columns == 0)
				{
					if ((int)this.Mode3 == 0 || (int)this.Mode3 == ConstantTable.GetInt(18832) || (int)this.Mode3 == ConstantTable.GetInt(18836))
					{
						this.Columns = ConstantTable.GetInt(18840);
						this.Rows = ConstantTable.GetInt(18844);
					}
					else
					{
						this.Columns = ConstantTable.GetInt(18848);
						this.Rows = ConstantTable.GetInt(18852);
					}
				}
				else
				{
					this.Columns += ConstantTable.GetInt(18856);
				}
				// LastTicks is passed as the width argument and CreatedTicks as the height
				// argument, matching their use in the loop below.
				item_size = this.GetItemSize(this.LastTicks, this.CreatedTicks);
				// Each pass adds a table step to Rows, so the loop ends once the offset of the row
				// past the current last one reaches CreatedTicks.
				while (GetRowOffset(this.Rows + ConstantTable.GetInt(18864), item_size, this.Mode3) < this.CreatedTicks)
				{
					this.Rows += ConstantTable.GetInt(18860);
				}
			}
			else
			{
				if (this.Rows == 0)
				{
					if ((int)this.Mode3 == 0 || (int)this.Mode3 == ConstantTable.GetInt(18868) || (int)this.Mode3 == ConstantTable.GetInt(18872))
					{
						this.Columns = ConstantTable.GetInt(18876);
						this.Rows = ConstantTable.GetInt(18880);
					}
					else
					{
						this.Columns = ConstantTable.GetInt(18884);
						this.Rows = ConstantTable.GetInt(18888);
					}
				}
				else
				{
					this.Rows += ConstantTable.GetInt(18892);
				}
				item_size = this.GetItemSize(this.LastTicks, this.CreatedTicks);
				// Same growth as the wrapping branch, but for Columns measured against LastTicks.
				while (GetColumnOffset(this.Columns + ConstantTable.GetInt(18900), item_size, this.Mode3) < this.LastTicks)
				{
					this.Columns += ConstantTable.GetInt(18896);
				}
			}
			// Without this call the new cells would have no shapes, and FindCell, hit tests and
			// rendering would not see them.
			this.RecordOccupancy();
		} //Arrange()

		/// <summary>
		/// Tries to shrink an oversized grid by one step on its fixed axis while still holding
		/// every item, and moves files that fall outside the smaller grid into its free cells.
		/// </summary>
		public void Refit()
		{
			this.ResetPan();
			// When Mode3 equals the first table value the flag is a table constant; otherwise it
			// is true only for a second table mode. second_shape is built the same way for another
			// group.
			bool first_shape = (int)this.Mode3 == ConstantTable.GetInt(18904) ? ConstantTable.GetInt(18912) != 0 : (int)this.Mode3 == ConstantTable.GetInt(18908);
			bool second_shape = ((int)this.Mode3 == 0 || (int)this.Mode3 == ConstantTable.GetInt(18916)) ? ConstantTable.GetInt(18924) != 0 : (int)this.Mode3 == ConstantTable.GetInt(18920);
			// Refitting runs only when the grid exceeds per-shape table minimums in both rows and
			// columns.
			if (first_shape && this.Rows > ConstantTable.GetInt(18928) && this.Columns > ConstantTable.GetInt(18932) || second_shape && this.Rows > ConstantTable.GetInt(18936) && this.Columns > ConstantTable.GetInt(18940))
			{
				int new_rows;
				int new_columns;
				if ((int)this.Mode3 == 0 || (int)this.Mode3 == ConstantTable.GetInt(18952) || (int)this.Mode3 == ConstantTable.GetInt(18956))
				{
					new_rows = ConstantTable.GetInt(18960);
					new_columns = ConstantTable.GetInt(18964);
				}
				else
				{
					new_rows = ConstantTable.GetInt(18968);
					new_columns = ConstantTable.GetInt(18972);
				}
				// Starts from the default size for the mode group, then replaces the fixed axis
				// with the current count minus a step and grows the other axis until it covers the
				// canvas.
				if (this.IsWrapping())
				{
					new_columns = this.Columns;
					new_columns -= ConstantTable.GetInt(18976);
					double row_size = this.GetRowSize(this.LastTicks, new_columns);
					while (GetRowOffset(new_rows + ConstantTable.GetInt(18984), row_size, this.Mode3) < this.CreatedTicks)
					{
						new_rows += ConstantTable.GetInt(18980);
					}
				}
				else
				{
					new_rows = this.Rows;
					new_rows -= ConstantTable.GetInt(18988);
					double column_size = this.GetColumnSize(this.CreatedTicks, new_rows);
					while (GetColumnOffset(new_columns + ConstantTable.GetInt(18996), column_size, this.Mode3) < this.LastTicks)
					{
						new_columns += ConstantTable.GetInt(18992);
					}
				}
				// IsCellFree still tests against the current Rows and Columns here, because they
				// are assigned only after this check succeeds.
				int n_cells = this.CountOccupiedArea(new_rows, new_columns);
				// If the smaller grid would hold fewer cells than Items.Count, nothing changes.
				if (n_cells >= this.Items.Count)
				{
					this.Rows = new_rows;
					this.Columns = new_columns;
					ArrayList kept_shapes = new ArrayList();
					ArrayList moved_shapes = new ArrayList();
					foreach (CurveShape shape in this.Elements)
					{
						if (!shape.IsEmpty())
						{
							// Empty shapes fall into neither list and are dropped; RecordOccupancy
							// recreates empty shapes for the free cells that remain.
							if (shape.Count < new_rows && shape.Offset < new_columns)
							{
								kept_shapes.Add(shape);
							}
							else
							{
								moved_shapes.Add(shape);
							}
						}
					}
					// Elements is rebuilt from the kept shapes so their row and column stay as
					// they were.
					this.Elements.Clear();
					this.Elements.AddRange(kept_shapes);
					// Must run before the moved files are placed, so that the cells receiving them
					// exist.
					this.RecordOccupancy();
					// Each moved file and its handler are written onto the item GetSelectedItem
					// returns.
					foreach (CurveShape shape in moved_shapes)
					{
						LayoutItem item = this.GetSelectedItem();
						item.FileName = shape.FileName;
						item.Handler = shape.Handler;
					}
				}
			}
		} //Refit()

		/// <summary>
		/// Walks every cell in row-major order and adds an empty CurveShape for each free cell that
		/// has none yet, so repeated calls never duplicate shapes.
		/// </summary>
		public void RecordOccupancy()
		{
			for (int row = ConstantTable.GetInt(19000); row < this.Rows; row += ConstantTable.GetInt(19012))
			{
				for (int column = ConstantTable.GetInt(19004); column < this.Columns; column += ConstantTable.GetInt(19008))
				{
					if (this.IsCellFree(row, column))
					{
						// FindCell scans all elements, so this pass costs cells times elements.
						if (this.FindCell(row, column) == null)
						{
							this.Elements.Add(new CurveShape((string)null, row, column));
						}
					}
				}
			}
		} //RecordOccupancy()

		public int CountOccupied()
		{
			return this.CountOccupiedArea(this.Rows, this.Columns);
		} //CountOccupied()

		/// <summary>
		/// Counts free cells in a rows by columns area, returning a table value when either count
		/// is zero.
		/// </summary>
		public int CountOccupiedArea(int rows, int columns)
		{
			if (rows == 0 || columns == 0)
			{
				return ConstantTable.GetInt(19016);
			}
			int n_cells = ConstantTable.GetInt(19020);
			for (int row = ConstantTable.GetInt(19024); row < rows; row += ConstantTable.GetInt(19040))
			{
				for (int column = ConstantTable.GetInt(19028); column < columns; column += ConstantTable.GetInt(19036))
				{
					if (this.IsCellFree(row, column))
					{
						n_cells += ConstantTable.GetInt(19032);
					}
				}
			}
			return n_cells;
		} //CountOccupiedArea()

		/// <summary>
		/// Decides whether a cell takes part in the layout: out-of-range cells return a table flag,
		/// one group of modes uses a modulo pattern, and other modes return fixed flags.
		/// </summary>
		public bool IsCellFree(int row, int column)
		{
			// Bounds are checked against the fields Rows and Columns, not against any area a
			// caller is counting.
			if (row < ConstantTable.GetInt(19044) || row >= this.Rows || column < ConstantTable.GetInt(19048) || column >= this.Columns)
			{
				return ConstantTable.GetInt(19052) != 0;
			}
			if ((int)this.Mode3 == 0 || (int)this.Mode3 == ConstantTable.GetInt(19056) || (int)this.Mode3 == ConstantTable.GetInt(19060) || (int)this.Mode3 == ConstantTable.GetInt(19064))
			{
				bool row_match = row % ConstantTable.GetInt(19068) == ConstantTable.GetInt(19072);
				bool column_match = column % ConstantTable.GetInt(19076) == ConstantTable.GetInt(19080);
				// Both matches are computed before the test, so the non-short-circuit & costs
				// nothing extra.
				if (!(row_match & column_match))
				{
					if (!row_match)
					{
						// When the row fails its pattern, the result is whether column_match
						// equals a table value; a matching row with a failing column returns a
						// fixed flag, and both matching return another.
						return (column_match ? 1 : 0) == ConstantTable.GetInt(19084);
					}
					return ConstantTable.GetInt(19088) != 0;
				}
				return ConstantTable.GetInt(19092) != 0;
			}
			// A second mode group returns a fixed flag, and all remaining modes return a third.
			if ((int)this.Mode3 == ConstantTable.GetInt(19096))
			{
				return ConstantTable.GetInt(19100) != 0;
			}
			return ConstantTable.GetInt(19104) != 0;
		} //IsCellFree()

		/// <summary>
		/// Returns the index of the first element whose offset outline contains the point, so on
		/// overlap the earlier element in Elements wins; a miss returns a table value.
		/// </summary>
		public int HitTestIndex(Point mouse_loc, double canvas_width, double canvas_height)
		{
			double gap = this.GetGap(canvas_width, canvas_height);
			for (int index = ConstantTable.GetInt(19108); index < this.Elements.Count; index += ConstantTable.GetInt(19120))
			{
				CurveShape shape = (CurveShape)this.Elements[index];
				Geometry g = shape.CreateOffsetGeometry(gap, this.GetItemSize(canvas_width, canvas_height), ConstantTable.GetDouble(19112), canvas_width, canvas_height, this.Rows, this.Columns, this.Mode3);
				if (g.FillContains(mouse_loc))
				{
					return index;
				}
			}
			return ConstantTable.GetInt(19124);
		} //HitTestIndex()

		/// <summary>
		/// Finds an empty cell whose placeholder image area was hit: the point must lie in the
		/// outline and also in the ComputeImageRect of the cell bounds.
		/// </summary>
		public int HitTestCell(Point mouse_loc, double canvas_width, double canvas_height)
		{
			double gap = this.GetGap(canvas_width, canvas_height);
			double depth = this.GetDepth(canvas_width, canvas_height);
			double item_size = this.GetItemSize(canvas_width, canvas_height);
			for (int index = ConstantTable.GetInt(19128); index < this.Elements.Count; index += ConstantTable.GetInt(19140))
			{
				CurveShape shape = (CurveShape)this.Elements[index];
				Rect bounds = shape.GetCurveBounds(gap, depth, item_size, canvas_width, canvas_height, this.Rows, this.Columns, this.Mode3);
				if (shape.CreateOffsetGeometry(gap, this.GetItemSize(canvas_width, canvas_height), ConstantTable.GetDouble(19132), canvas_width, canvas_height, this.Rows, this.Columns, this.Mode3).FillContains(mouse_loc))
				{
					// Filled cells never match, so a click on a photo returns the miss value.
					if (shape.IsEmpty())
					{
						Rect image_rect = this.ComputeImageRect(bounds);
						if (image_rect.Contains(mouse_loc))
						{
							return index;
						}
					}
				}
			}
			return ConstantTable.GetInt(19144);
		} //HitTestCell()

		/// <summary>
		/// Places the two selection icons beside the centroid of the active shape's points, on the
		/// right unless the centroid is near the right edge of the canvas.
		/// </summary>
		public void UpdateSelection(double canvas_width, double canvas_height)
		{
			if (this.ActiveElement < ConstantTable.GetInt(19148))
			{
				return;
			}
			CurveShape shape = (CurveShape)this.Elements[this.ActiveElement];
			ArrayList points = shape.BuildPoints(this.GetItemSize(canvas_width, canvas_height), canvas_width, canvas_height, this.Rows, this.Columns, this.Mode3);
			double sum_x = ConstantTable.GetDouble(19152);
			double sum_y = ConstantTable.GetDouble(19160);
			for (int index = ConstantTable.GetInt(19168); index < points.Count; index += ConstantTable.GetInt(19172))
			{
				Point point = (Point)points[index];
				sum_x += point.X;
				sum_y += point.Y;
			}
			// The centroid is the plain mean of the points; for points (0,0), (10,0), (10,10) and
			// (0,10) it is (5,5).
			Point center = new Point(sum_x / points.Count, sum_y / points.Count);
			// Both icons are raised by a fraction of their own height so they sit level with the
			// centroid rather than hang below it.
			if (center.X < canvas_width - ConstantTable.GetDouble(19176))
			{
				this.TopLeft = new Point(center.X + ConstantTable.GetDouble(19184), center.Y - this.RotateIcon.Height / ConstantTable.GetDouble(19192));
				this.TopRight = new Point(center.X + ConstantTable.GetDouble(19200), center.Y - this.CopyIcon.Height / ConstantTable.GetDouble(19208));
				return;
			}
			this.TopLeft = new Point(center.X - ConstantTable.GetDouble(19216), center.Y - this.RotateIcon.Height / ConstantTable.GetDouble(19224));
			this.TopRight = new Point(center.X - ConstantTable.GetDouble(19232), center.Y - this.CopyIcon.Height / ConstantTable.GetDouble(19240));
		} //UpdateSelection()

		/// <summary>
		/// Maps each matched mode to a table count, with a table value for any other mode.
		/// </summary>
		public int GetModeCount()
		{
			if ((int)this.Mode3 == 0)
			{
				return ConstantTable.GetInt(19812);
			}
			if ((int)this.Mode3 == ConstantTable.GetInt(19816))
			{
				return ConstantTable.GetInt(19820);
			}
			if ((int)this.Mode3 == ConstantTable.GetInt(19824))
			{
				return ConstantTable.GetInt(19828);
			}
			if ((int)this.Mode3 == ConstantTable.GetInt(19832))
			{
				return ConstantTable.GetInt(19836);
			}
			if ((int)this.Mode3 == ConstantTable.GetInt(19840))
			{
				return ConstantTable.GetInt(19844);
			}
			return ConstantTable.GetInt(19848);
		} //GetModeCount()

		/// <summary>
		/// Maps a mode to a LevelCode border style, starting from a default that unmatched modes
		/// keep.
		/// </summary>
		public LevelCode GetBorderStyle(OptionCode mode)
		{
			LevelCode style = (LevelCode)ConstantTable.GetInt(19852);
			if ((int)mode == 0)
			{
				style = (LevelCode)ConstantTable.GetInt(19856);
			}
			else if ((int)mode == ConstantTable.GetInt(19860))
			{
				style = (LevelCode)ConstantTable.GetInt(19864);
			}
			else if ((int)mode == ConstantTable.GetInt(19868))
			{
				style = (LevelCode)ConstantTable.GetInt(19872);
			}
			else if ((int)mode == ConstantTable.GetInt(19876))
			{
				style = (LevelCode)ConstantTable.GetInt(19880);
			}
			else if ((int)mode == ConstantTable.GetInt(19884))
			{
				// This mode has no style; the exception from InstanceHolder25 is thrown instead,
				// including when UpdateLayout2 calls this for the active mode.
				throw InstanceHolder25.Invoke(StringTable.GetString(30365));
			}
			return style;
		} //GetBorderStyle()

		#endregion //GRID METHODS

		#region PHOTO METHODS

		/// <summary>
		/// Adds new files: grows the grid until it has room for old and new items, assigns each new
		/// file to a cell, and records the files and their bitmaps.
		/// </summary>
		public override void LoadItems(ArrayList new_files, Dictionary<string, BitmapImage> newfile_bitmaps)
		{
			this.ResetPan();
			if ((new_files == null) || (new_files.Count == 0))
			{
				return;
			}
			// When the layout holds few elements, the grid size is reset to table seeds before
			// growing, though Elements is not cleared.
			if (this.Elements.Count <= ConstantTable.GetInt(19252))
			{
				this.Rows = ConstantTable.GetInt(19256);
				this.Columns = ConstantTable.GetInt(19260);
			}
			int n_photos_wanted = this.Items.Count + new_files.Count;
			// Each Arrange adds at least one step of cells, so this loop ends once the free-cell
			// count reaches the wanted total.
			while (this.CountOccupied() < n_photos_wanted)
			{
				this.Arrange();
			}
			// New files start with a null handler, so their crop and zoom state is created later.
			foreach (string filename in new_files)
			{
				LayoutItem item = this.GetSelectedItem();
				item.FileName = filename;
				item.Handler = null;
			}
			foreach (string filename in new_files)
			{
				this.Items.Add(filename);
				// The Dictionary indexer throws KeyNotFoundException if newfile_bitmaps lacks any
				// of the new file names.
				this.ImageCache[filename] = newfile_bitmaps[filename];
			}
		} //LoadItems()

		/// <summary>
		/// Removes the items at the given indexes: clears every shape showing them and drops them
		/// from Items and ImageCache.
		/// </summary>
		public override void ApplyItems(ArrayList item_indexes)
		{
			if (item_indexes == null || item_indexes.Count == 0 || this.Items == null || this.Items.Count <= ConstantTable.GetInt(19264))
			{
				return;
			}
			// After sorting, checking only the first and last entries is enough to reject any
			// index at or past Items.Count.
			item_indexes.Sort();
			if ((int)item_indexes[ConstantTable.GetInt(19268)] >= this.Items.Count)
			{
				return;
			}
			if ((int)item_indexes[item_indexes.Count - ConstantTable.GetInt(19272)] >= this.Items.Count)
			{
				return;
			}
			this.ResetPan();
			// Names are collected before any removal, because removing from Items shifts the
			// indexes that follow.
			ArrayList removed_files = new ArrayList();
			foreach (int index in item_indexes)
			{
				removed_files.Add(this.Items[index]);
			}
			for (int i = ConstantTable.GetInt(19276); i < this.Elements.Count; i += ConstantTable.GetInt(19280))
			{
				CurveShape shape = (CurveShape)this.Elements[i];
				if (removed_files.Contains(shape.FileName))
				{
					shape.FileName = null;
					shape.Handler = null;
				}
			}
			// A duplicated index adds the same name twice, so Items.Remove runs twice for it.
			foreach (string filename in removed_files)
			{
				this.Items.Remove(filename);
				this.ImageCache.Remove(filename);
			}
		} //ApplyItems()

		/// <summary>
		/// Shuffles Elements and then gives the shuffled shapes the free cells in row-major order,
		/// which moves every file to a random cell.
		/// </summary>
		public override void ClearSelection()
		{
			this.ResetPan();
			if (this.Elements.Count <= ConstantTable.GetInt(19608))
			{
				return;
			}
			List<LayoutItem> items = new List<LayoutItem>();
			foreach (LayoutItem item in this.Elements)
			{
				items.Add(item);
			}
			// Only the order changes; the shuffled list then refills Elements.
			items = Logger.Shuffle(items);
			this.Elements.Clear();
			foreach (LayoutItem item in items)
			{
				this.Elements.Add(item);
			}
			// next_index walks the shuffled list once per free cell, so Elements must hold at
			// least as many shapes as there are free cells.
			int next_index = ConstantTable.GetInt(19612);
			for (int row = ConstantTable.GetInt(19616); row < this.Rows; row += ConstantTable.GetInt(19632))
			{
				for (int column = ConstantTable.GetInt(19620); column < this.Columns; column += ConstantTable.GetInt(19628))
				{
					if (this.IsCellFree(row, column))
					{
						CurveShape shape = (CurveShape)this.Elements[next_index];
						next_index += ConstantTable.GetInt(19624);
						shape.Count = row;
						shape.Offset = column;
					}
				}
			}
		} //ClearSelection()

		/// <summary>
		/// Removes the file shown in the active element by passing its index in Items to
		/// ApplyItems.
		/// </summary>
		public override void Refresh()
		{
			if (this.ActiveElement >= ConstantTable.GetInt(19636))
			{
				LayoutItem item = (LayoutItem)this.Elements[this.ActiveElement];
				if (!item.IsEmpty())
				{
					int item_index = this.Items.IndexOf(((CurveShape)this.Elements[this.ActiveElement]).FileName);
					ArrayList item_indexes = new ArrayList();
					item_indexes.Add(item_index);
					this.ApplyItems(item_indexes);
				}
			}
		} //Refresh()

		/// <summary>
		/// Sorts CreatedTicks and LastTicks: mode 0 makes CreatedTicks the smaller one, and a table
		/// mode makes it the larger one.
		/// </summary>
		public override void ApplySelectionMode(int selection_mode)
		{
			this.ResetPan();
			if (selection_mode == 0)
			{
				// For example, CreatedTicks 800 and LastTicks 600 become 600 and 800 and the grid
				// is rebuilt; values already in order or equal cause no rebuild.
				if (this.CreatedTicks > this.LastTicks)
				{
					long swap = this.CreatedTicks;
					this.CreatedTicks = this.LastTicks;
					this.LastTicks = swap;
					this.Invalidate();
				}
			}
			else if (selection_mode == ConstantTable.GetInt(19640) && this.CreatedTicks < this.LastTicks)
			{
				long swap = this.CreatedTicks;
				this.CreatedTicks = this.LastTicks;
				this.LastTicks = swap;
				this.Invalidate();
			}
		} //ApplySelectionMode()

		/// <summary>
		/// Changes the layout mode, rebuilds the grid, clears every handler and then shuffles
		/// cells; setting the current mode does nothing.
		/// </summary>
		public void SetMode(OptionCode mode)
		{
			if (mode == this.Mode3)
			{
				return;
			}
			this.Mode3 = mode;
			this.Invalidate();
			// Invalidate copies old handlers onto the rebuilt shapes, so this loop running
			// afterwards leaves all of them null after a mode change.
			foreach (CurveShape shape in this.Elements)
			{
				shape.Handler = null;
			}
			this.ClearSelection();
		} //SetMode()

		/// <summary>
		/// Rebuilds the grid from table seeds and places every file from GetOrderedItems again,
		/// keeping each file's handler.
		/// </summary>
		public void Invalidate()
		{
			// A snapshot is needed because Elements.Clear below would otherwise lose the old
			// handlers.
			ArrayList old_elements = new ArrayList();
			foreach (LayoutItem item in this.Elements)
			{
				old_elements.Add(item);
			}
			this.Columns = ConstantTable.GetInt(19644);
			this.Rows = ConstantTable.GetInt(19648);
			this.Elements.Clear();
			// Arrange runs at least once and then until the free cells cover Items.Count.
			this.Arrange();
			int n_items = this.Items.Count;
			while (this.CountOccupied() < n_items)
			{
				this.Arrange();
			}
			ArrayList ordered_files = this.GetOrderedItems();
			foreach (string filename in ordered_files)
			{
				LayoutItem item = this.GetSelectedItem();
				item.FileName = filename;
				// The inner loop has no break, so when several old shapes hold the same file, the
				// last one's handler wins.
				foreach (CurveShape old_shape in old_elements)
				{
					if (!old_shape.IsEmpty())
					{
						if (old_shape.FileName == filename)
						{
							item.Handler = old_shape.Handler;
						}
					}
				}
			}
		} //Invalidate()

		/// <summary>
		/// Opens a CellOverlay for the active non-empty cell with its bitmap, the ratio and style
		/// for the mode, and its current handler.
		/// </summary>
		public override void UpdateLayout2()
		{
			if (this.ActiveElement >= ConstantTable.GetInt(19888))
			{
				CurveShape shape = (CurveShape)this.Elements[this.ActiveElement];
				if (!shape.IsEmpty())
				{
					LevelCode style = this.GetBorderStyle(this.Mode3);
					CellOverlay overlay = new CellOverlay();
					overlay.Owner = this.ActiveTool;
					overlay.Open(this.LoadBitmap(shape.FileName, ConstantTable.GetInt(19892) != 0, ConstantTable.GetInt(19896)), Logger.ToRatio(style), shape.Handler, ConstantTable.GetInt(19900) != 0, style, null);
				}
			}
		} //UpdateLayout2()

		#endregion //PHOTO METHODS

		#region VISUAL METHODS

		/// <summary>
		/// Draws all cells into one layer with an optional drop shadow, skips cells outside the
		/// vertical view, then adds the selection grid, drag preview or icons on top when not
		/// exporting.
		/// </summary>
		public override void RenderLayer(ContainerVisual container, double canvas_width, double canvas_height, double view_top, double view_height, bool for_export, BackgroundWorker bw, double progress_start, double progress_range)
		{
			// With too few elements nothing is drawn, not even the empty-cell outlines.
			if (this.Elements.Count <= ConstantTable.GetInt(19284))
			{
				return;
			}
			ContainerVisual layer = new ContainerVisual();
			double shadow_extent = ConstantTable.GetDouble(19288);
			// Shadow blur and offsets scale with canvas_width, so they keep their size relative to
			// the canvas at any render size.
			if (this.IsFlipped)
			{
				DropShadowEffect shadow = new DropShadowEffect();
				shadow.BlurRadius = this.Margin * ConstantTable.GetDouble(19296) * (canvas_width / ConstantTable.GetDouble(19304));
				shadow.Opacity = ConstantTable.GetDouble(19312);
				double shadow_x = this.Left * (canvas_width / ConstantTable.GetDouble(19320)) * ConstantTable.GetDouble(19328);
				double shadow_y = this.MinWidth * (canvas_width / ConstantTable.GetDouble(19336)) * ConstantTable.GetDouble(19344);
				// The larger offset widens the culling margin below, so shadows of cells just
				// outside the view are still drawn.
				shadow_extent = shadow_x > shadow_y ? shadow_x : shadow_y;
				shadow.Direction = Math.Atan2(shadow_y, shadow_x) * ConstantTable.GetDouble(19352);
				// The depth is the length of the offset vector; offsets 3 and 4 give 5.
				shadow.ShadowDepth = Math.Sqrt(shadow_x * shadow_x + shadow_y * shadow_y);
				if (for_export)
				{
					shadow.RenderingBias = (RenderingBias)ConstantTable.GetInt(19360);
				}
				else
				{
					shadow.RenderingBias = (RenderingBias)ConstantTable.GetInt(19364);
				}
				layer.Effect = shadow;
			}
			double scaled_size = this.GetScaledSize(canvas_width, canvas_height);
			double gap = this.GetGap(canvas_width, canvas_height);
			double depth = this.GetDepth(canvas_width, canvas_height);
			double fade = ConstantTable.GetDouble(19368);
			double item_size = this.GetItemSize(canvas_width, canvas_height);
			// During an icon drag in the editor, the active photo is drawn first under the layer
			// and fade is set to a table value.
			if (this.ActiveElement >= ConstantTable.GetInt(19376))
			{
				if ((int)this.Cursor == ConstantTable.GetInt(19380) || (int)this.Cursor == ConstantTable.GetInt(19384))
				{
					if (!for_export)
					{
						CurveShape active_shape = (CurveShape)this.Elements[this.ActiveElement];
						if (!active_shape.IsEmpty())
						{
							Rect active_bounds = active_shape.GetCurveBounds(gap, depth, item_size, canvas_width, canvas_height, this.Rows, this.Columns, this.Mode3);
							this.DrawImage(layer, this.LoadBitmap(active_shape.FileName, for_export, ConstantTable.GetInt(19388)), active_bounds, active_shape.Handler, ConstantTable.GetDouble(19392));
							fade = ConstantTable.GetDouble(19400);
						}
					}
				}
			}
			Rect selected_bounds = default(Rect);
			for (int index = ConstantTable.GetInt(19408); index < this.Elements.Count; index += ConstantTable.GetInt(19520))
			{
				// Progress is reported only when exporting with a worker and more than a table
				// count of elements; start 20, range 50 and index 3 of 10 report 35.
				if (bw != null & for_export)
				{
					if (this.Elements.Count > ConstantTable.GetInt(19412))
					{
						bw.ReportProgress((int)(progress_start + progress_range * ((double)index / (double)this.Elements.Count)));
					}
				}
				CurveShape shape = (CurveShape)this.Elements[index];
				Geometry outline = shape.CreateOffsetGeometry(gap, item_size, scaled_size, canvas_width, canvas_height, this.Rows, this.Columns, this.Mode3);
				Rect bounds = shape.GetCurveBounds(gap, depth, item_size, canvas_width, canvas_height, this.Rows, this.Columns, this.Mode3);
				// Cells wholly above the view top or wholly below the view bottom, each with a
				// margin that grows with the shadow extent, are skipped.
				if (bounds.Y + bounds.Height < view_top - ConstantTable.GetDouble(19416) - ConstantTable.GetDouble(19424) * shadow_extent)
				{
					continue;
				}
				if (bounds.Y > view_top + view_height + ConstantTable.GetDouble(19432) + ConstantTable.GetDouble(19440) * shadow_extent)
				{
					continue;
				}
				if (!shape.IsEmpty())
				{
					// The shadow fill uses BorderColor with an alpha of a table value times fade.
					if (depth > ConstantTable.GetDouble(19448))
					{
						DrawingVisual shadow_visual = new DrawingVisual();
						using (DrawingContext dc = shadow_visual.RenderOpen())
						{
							dc.DrawGeometry(new SolidColorBrush(Color.FromArgb((byte)(ConstantTable.GetDouble(19456) * fade), this.BorderColor.R, this.BorderColor.G, this.BorderColor.B)), null, outline);
						}
						layer.Children.Add(shadow_visual);
					}
					// A non-active cell uses a table flag; the active cell uses another flag in
					// one cursor state, and otherwise draws when "Cursor equals a third value"
					// matches a table flag. Export ignores this and always draws.
					int draw_photo = this.ActiveElement != index ? ConstantTable.GetInt(19480) : ((int)this.Cursor == ConstantTable.GetInt(19464) ? ConstantTable.GetInt(19476) : ((((int)this.Cursor == ConstantTable.GetInt(19468) ? 1 : 0) == ConstantTable.GetInt(19472)) ? 1 : 0));
					if (draw_photo != 0 || for_export)
					{
						// The photo is clipped to the cell geometry and drawn with size
						// scaled_size minus depth.
						Geometry clip = shape.CreateGeometry(gap, depth, item_size, scaled_size, canvas_width, canvas_height, this.Rows, this.Columns, this.Mode3);
						DrawingVisual photo_visual = new DrawingVisual();
						photo_visual.Clip = clip;
						this.DrawImage(photo_visual, shape.FileName, for_export, ConstantTable.GetInt(19484) != 0, bounds, shape.Handler, fade, scaled_size - depth);
						layer.Children.Add(photo_visual);
					}
				}
				else if (!for_export)
				{
					// Empty cells get a dashed outline drawn twice with two pens in the editor
					// only, and export leaves them blank.
					DrawingVisual empty_visual = new DrawingVisual();
					using (DrawingContext dc = empty_visual.RenderOpen())
					{
						Pen light_pen = new Pen(InstanceHolder05.Invoke(), ConstantTable.GetDouble(19488));
						light_pen.DashStyle = ServiceHolder45.Invoke();
						Pen dark_pen = new Pen(Holder74.Invoke(), ConstantTable.GetDouble(19496));
						dark_pen.DashStyle = ServiceHolder45.Invoke();
						dc.DrawGeometry(null, light_pen, outline);
						dc.DrawGeometry(null, dark_pen, outline);
					}
					layer.Children.Add(empty_visual);
					// The placeholder sits in the same ComputeImageRect area that HitTestCell
					// tests.
					if (!shape.IsPlaceholderHidden)
					{
						Rect image_rect = this.ComputeImageRect(bounds);
						this.RenderTo(image_rect, shape.IsHovered, layer);
					}
				}
				// selected_bounds records the active cell's bounds for the drag preview below; it
				// stays default when that cell was culled.
				if (!for_export && this.ActiveElement == index)
				{
					selected_bounds = bounds;
					DrawingVisual selection_visual = new DrawingVisual();
					using (DrawingContext dc = selection_visual.RenderOpen())
					{
						dc.DrawGeometry(null, new Pen(InstanceHolder05.Invoke(), ConstantTable.GetDouble(19504)), outline);
						dc.DrawGeometry(null, new Pen(StaticHolder49.Invoke(), ConstantTable.GetDouble(19512)), outline);
					}
					layer.Children.Add(selection_visual);
				}
			}
			container.Children.Add(layer);
			// Editor-only overlays go into container after the layer, so they draw above every
			// cell and its shadow.
			if (this.ActiveElement >= ConstantTable.GetInt(19524) && !for_export)
			{
				CurveShape active = (CurveShape)this.Elements[this.ActiveElement];
				// While dragging a photo (not an icon), all free cells are outlined and the active
				// image follows the pointer by the drag delta.
				if (this.IsSelecting && (int)this.Cursor != ConstantTable.GetInt(19528) && (int)this.Cursor != ConstantTable.GetInt(19532))
				{
					ContainerVisual grid_visual = new ContainerVisual();
					for (int row = ConstantTable.GetInt(19536); row < this.Rows; row += ConstantTable.GetInt(19572))
					{
						for (int column = ConstantTable.GetInt(19540); column < this.Columns; column += ConstantTable.GetInt(19568))
						{
							if (this.IsCellFree(row, column))
							{
								CurveShape cell = new CurveShape((string)null, row, column);
								Geometry cell_outline = cell.CreateOffsetGeometry(gap, item_size, ConstantTable.GetDouble(19544), canvas_width, canvas_height, this.Rows, this.Columns, this.Mode3);
								DrawingVisual cell_visual = new DrawingVisual();
								using (DrawingContext dc = cell_visual.RenderOpen())
								{
									Pen light_pen = new Pen(InstanceHolder05.Invoke(), ConstantTable.GetDouble(19552));
									Pen dark_pen = new Pen(Holder74.Invoke(), ConstantTable.GetDouble(19560));
									dc.DrawGeometry(null, light_pen, cell_outline);
									dc.DrawGeometry(null, dark_pen, cell_outline);
								}
								grid_visual.Children.Add(cell_visual);
							}
						}
					}
					container.Children.Add(grid_visual);
					if (!active.IsEmpty())
					{
						// The preview keeps the cell size and moves by DragEnd minus DragStart
						// from the cell's bounds.
						Rect drag_rect = new Rect(selected_bounds.X + (this.DragEnd.X - this.DragStart.X), selected_bounds.Y + (this.DragEnd.Y - this.DragStart.Y), selected_bounds.Width, selected_bounds.Height);
						this.DrawImage(container, active.FileName, for_export, ConstantTable.GetInt(19576) != 0, drag_rect, active.Handler, ConstantTable.GetDouble(19580));
					}
				}
				else
				{
					// Icons show only for a non-empty active cell with a given Anchor value, and
					// during a drag only the icon being dragged is shown.
					if (!active.IsEmpty() && (int)this.Anchor == ConstantTable.GetInt(19588))
					{
						if (!this.IsSelecting || (int)this.Cursor == ConstantTable.GetInt(19592))
						{
							// Point is a struct, so moving rotate_loc by the drag delta leaves
							// TopLeft unchanged.
							Point rotate_loc = this.TopLeft;
							if (this.IsSelecting && (int)this.Cursor == ConstantTable.GetInt(19596))
							{
								rotate_loc.X = rotate_loc.X + (this.DragEnd.X - this.DragStart.X);
								rotate_loc.Y = rotate_loc.Y + (this.DragEnd.Y - this.DragStart.Y);
							}
							DrawingVisual rotate_visual = new DrawingVisual();
							using (DrawingContext dc = rotate_visual.RenderOpen())
							{
								dc.DrawImage(this.RotateIcon, new Rect(rotate_loc.X, rotate_loc.Y, this.RotateIcon.Width, this.RotateIcon.Height));
							}
							container.Children.Add(rotate_visual);
						}
						if (!this.IsSelecting || (int)this.Cursor == ConstantTable.GetInt(19600))
						{
							Point copy_loc = this.TopRight;
							if (this.IsSelecting && (int)this.Cursor == ConstantTable.GetInt(19604))
							{
								copy_loc.X = copy_loc.X + (this.DragEnd.X - this.DragStart.X);
								copy_loc.Y = copy_loc.Y + (this.DragEnd.Y - this.DragStart.Y);
							}
							DrawingVisual copy_visual = new DrawingVisual();
							using (DrawingContext dc = copy_visual.RenderOpen())
							{
								dc.DrawImage(this.CopyIcon, new Rect(copy_loc.X, copy_loc.Y, this.CopyIcon.Width, this.CopyIcon.Height));
							}
							container.Children.Add(copy_visual);
						}
					}
				}
			}
		} //RenderLayer()

		#endregion //VISUAL METHODS

		#region MOUSE METHODS

		/// <summary>
		/// Handles a press: checks the two icons first, otherwise hit-tests cells to pan or select,
		/// then stores the active zoom in Rotation and the empty cell hit in State.
		/// </summary>
		public override void OnMouseDown(PreviewHost host, Point mouse_loc, double canvas_width, double canvas_height, MouseButtonEventArgs e)
		{
			this.Cursor = (StepCode)ConstantTable.GetInt(19652);
			if (this.ActiveElement >= ConstantTable.GetInt(19656))
			{
				CurveShape active_shape = (CurveShape)this.Elements[this.ActiveElement];
				if (!active_shape.IsEmpty())
				{
					Rect icon_rect = new Rect(this.TopLeft.X, this.TopLeft.Y, this.RotateIcon.Width, this.RotateIcon.Height);
					// The icon tests use DragStart rather than mouse_loc, and the copy icon is
					// tested only when the rotate icon is missed.
					if (icon_rect.Contains(this.DragStart))
					{
						this.Cursor = (StepCode)ConstantTable.GetInt(19660);
						host.Cursor = ServiceHolder98.Invoke();
					}
					else
					{
						icon_rect = new Rect(this.TopRight.X, this.TopRight.Y, this.CopyIcon.Width, this.CopyIcon.Height);
						if (icon_rect.Contains(this.DragStart))
						{
							this.Cursor = (StepCode)ConstantTable.GetInt(19664);
							host.Cursor = ServiceHolder98.Invoke();
						}
					}
				}
			}
			// Cell hit testing is skipped while an icon drag has started.
			if ((int)this.Cursor != ConstantTable.GetInt(19668) && (int)this.Cursor != ConstantTable.GetInt(19672))
			{
				int hit_index = this.HitTestIndex(mouse_loc, canvas_width, canvas_height);
				if (hit_index < ConstantTable.GetInt(19676))
				{
					this.SetPanX();
				}
				else if (e.ClickCount == ConstantTable.GetInt(19680))
				{
					// Clicking the already active cell with either table key held goes to SetPanX
					// instead of reselecting.
					if (this.ActiveElement == hit_index && (Keyboard.IsKeyDown((Key)ConstantTable.GetInt(19684)) || Keyboard.IsKeyDown((Key)ConstantTable.GetInt(19688))))
					{
						this.SetPanX();
					}
					else
					{
						LayoutItem hit_item = (LayoutItem)this.Elements[hit_index];
						this.SetPanY();
						this.ActiveElement = hit_index;
						if (!hit_item.IsEmpty())
						{
							this.UpdateSelection(canvas_width, canvas_height);
							host.Cursor = ServiceHolder98.Invoke();
						}
					}
				}
			}
			// Rotation holds the zoom at the start of a drag; OnMouseMove scales from it.
			if (this.ActiveElement >= ConstantTable.GetInt(19696))
			{
				LayoutItem active_item = (LayoutItem)this.Elements[this.ActiveElement];
				if (active_item.Handler != null)
				{
					this.Rotation = active_item.Handler.Zoom;
				}
			}
			// Saved so OnMouseUp can raise a cell click only if the release lands on the same
			// empty cell.
			this.State = this.HitTestCell(mouse_loc, canvas_width, canvas_height);
		} //OnMouseDown()

		/// <summary>
		/// During an icon drag, pans or zooms the active photo inside its frame through its
		/// CallbackHandler and stores the handler back on the element.
		/// </summary>
		public override void OnMouseMove(PreviewHost host, Point mouse_loc, double canvas_width, double canvas_height)
		{
			this.IsSelecting = ConstantTable.GetInt(19700) != 0;
			if (this.ActiveElement >= ConstantTable.GetInt(19704))
			{
				double gap = this.GetGap(canvas_width, canvas_height);
				double depth = this.GetDepth(canvas_width, canvas_height);
				double item_size = this.GetItemSize(canvas_width, canvas_height);
				CurveShape shape = (CurveShape)this.Elements[this.ActiveElement];
				Rect bounds = shape.GetBounds(item_size, canvas_width, canvas_height, this.Rows, this.Columns, this.Mode3);
				// The frame is the cell bounds reduced by a table multiple of the gap on each
				// axis.
				double frame_width = bounds.Width - ConstantTable.GetDouble(19708) * gap;
				double frame_height = bounds.Height - ConstantTable.GetDouble(19716) * gap;
				// Nothing happens unless Cursor is in one of the two icon-drag states.
				if ((int)this.Cursor == ConstantTable.GetInt(19724) || (int)this.Cursor == ConstantTable.GetInt(19728))
				{
					// The move is measured from EndPoint, not from DragStart.
					double move_x = this.DragEnd.X - this.EndPoint.X;
					double move_y = this.DragEnd.Y - this.EndPoint.Y;
					CallbackHandler handler = shape.Handler;
					BitmapImage bitmap = this.LoadBitmap(shape.FileName, ConstantTable.GetInt(19732) != 0, ConstantTable.GetInt(19736));
					// A cell without a handler gets one created from its bitmap and frame, and its
					// zoom becomes the new base in Rotation.
					if (handler == null)
					{
						handler = CallbackHandler.Create(bitmap, frame_width, frame_height);
						this.Rotation = handler.Zoom;
					}
					// Fit runs before and after the change, and whenever it reports true, Rotation
					// is reset to the fitted zoom.
					if (handler.Fit(bitmap, frame_width, frame_height))
					{
						this.Rotation = handler.Zoom;
					}
					if ((int)this.Cursor == ConstantTable.GetInt(19740))
					{
						handler.Pan(bitmap, frame_width, frame_height, move_x, move_y);
					}
					else if ((int)this.Cursor == ConstantTable.GetInt(19744))
					{
						Rect curve_bounds = shape.GetCurveBounds(gap, depth, item_size, canvas_width, canvas_height, this.Rows, this.Columns, this.Mode3);
						Point center = new Point(curve_bounds.X + curve_bounds.Width / ConstantTable.GetDouble(19748), curve_bounds.Y + curve_bounds.Height / ConstantTable.GetDouble(19756));
						double start_distance = Logger.Distance(center, this.DragStart);
						double end_distance = Logger.Distance(center, this.DragEnd);
						// The ratio is start over end distance from the center; Rotation 1.0,
						// start 60 and end 30 give 2.0, so moving toward the center raises the
						// value.
						double zoom = this.Rotation * (start_distance / end_distance);
						// Values above a table limit are replaced; a release on the center with
						// positive start distance and Rotation gives an infinite ratio, which this
						// cap replaces.
						if (zoom > ConstantTable.GetDouble(19764))
						{
							zoom = ConstantTable.GetDouble(19772);
						}
						handler.Zoom = zoom;
					}
					// The handler is written back after this, because it may be a new object
					// created above.
					if (handler.Fit(bitmap, frame_width, frame_height))
					{
						this.Rotation = handler.Zoom;
					}
					((LayoutItem)this.Elements[this.ActiveElement]).Handler = handler;
				}
			}
		} //OnMouseMove()

		/// <summary>
		/// Ends a press: dropping a photo on another cell swaps their files and handlers, the icons
		/// are placed again, and a press and release on the same empty cell notify the active tool.
		/// </summary>
		public override void OnMouseUp(PreviewHost host, Point mouse_loc, double canvas_width, double canvas_height, MouseButtonEventArgs e)
		{
			this.IsSelecting = ConstantTable.GetInt(19780) != 0;
			if (this.ActiveElement >= ConstantTable.GetInt(19784))
			{
				host.Cursor = InstanceHolder30.Invoke();
				// Swapping happens only for photo drags, not icon drags, and only when the source
				// cell holds a file.
				if ((int)this.Cursor != ConstantTable.GetInt(19788) && (int)this.Cursor != ConstantTable.GetInt(19792))
				{
					int hit_index = this.HitTestIndex(mouse_loc, canvas_width, canvas_height);
					if (hit_index >= ConstantTable.GetInt(19796) && this.ActiveElement != hit_index)
					{
						CurveShape source = (CurveShape)this.Elements[this.ActiveElement];
						if (!source.IsEmpty())
						{
							CurveShape target = (CurveShape)this.Elements[hit_index];
							// Source file A and target file B become B and A with their handlers,
							// and the selection moves to the target so it stays on file A.
							string source_file = source.FileName;
							CallbackHandler source_handler = source.Handler;
							source.FileName = target.FileName;
							source.Handler = target.Handler;
							target.FileName = source_file;
							target.Handler = source_handler;
							this.ActiveElement = hit_index;
						}
					}
				}
				// Runs even without a swap, so the icons follow the active cell.
				this.UpdateSelection(canvas_width, canvas_height);
			}
			this.Cursor = (StepCode)ConstantTable.GetInt(19800);
			// A press and release on the same empty placeholder counts as a click and is passed to
			// ActiveTool.OnCellClicked.
			if (this.State >= ConstantTable.GetInt(19804) && this.State == this.HitTestCell(mouse_loc, canvas_width, canvas_height))
			{
				this.ActiveTool.OnCellClicked(this.State);
			}
			// Reset so a later release without a matching press raises no click.
			this.State = ConstantTable.GetInt(19808);
		} //OnMouseUp()

		#endregion //MOUSE METHODS

	} //GridLayout

} //namespace
