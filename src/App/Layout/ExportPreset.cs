/*
 * Defines export size presets, each a width and height in one of four units plus a DPI, and builds
 * lists of them. Built-in presets are read from contiguous 28-byte records in the constant table,
 * saved presets come from a settings array, and a screen-sized preset is added when the screen is
 * large enough. CreateAllPresets joins these sources, and EnsureDefaultPresets uses that combined
 * list to decide whether a new preset must be appended to the saved array. Sizes are compared in
 * pixels via ToPixels, so presets in different units can still match.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace App.Layout
{
	public class ExportPreset
	{
		public const string DisplayNameKey = "display_name";
		public const string MaxDimKey = "max_dim";
		public const string MaxResKey = "max_res";
		public const string MaxEdgeKey = "max_ed";

		private double width;
		private double height;
		private Stage unit;
		public long Dpi;
		public bool IsFixed;
		private string label;
		private bool showSizeWithLabel;
		public bool IsPlaceholder;
		public bool IsDefault;

		/// <summary>
		/// Placeholder, label-with-size and default flags start from constant-table values;
		/// LoadSavedPresets and CreateAllPresets overwrite some of them after construction.
		/// </summary>
		public ExportPreset(double width, double height, Stage unit, long dpi, bool isFixed, string label)
		{
			this.width = width;
			this.height = height;
			this.unit = unit;
			Dpi = dpi;
			IsFixed = isFixed;
			this.label = label;
			IsPlaceholder = ConstantTable.GetInt(17096) != 0;
			showSizeWithLabel = ConstantTable.GetInt(17100) != 0;
			IsDefault = ConstantTable.GetInt(17104) != 0;
		}

		public long PixelWidth
		{
			get { return ToPixels(width, unit, Dpi); }
		}

		public long PixelHeight
		{
			get { return ToPixels(height, unit, Dpi); }
		}

		public string DisplayName
		{
			get
			{
				if (IsPlaceholder)
					return StringTable.Get(27537);

				string size;
				// Pixel values are shown for the unit the constant selects; every other unit shows
				// the stored width and height through FormatNumber, each followed by the unit
				// suffix.
				if ((int)unit == ConstantTable.GetInt(14948))
					size = String.Format(StringTable.Get(27568), PixelWidth, PixelHeight, UnitSuffix(unit));
				else
					size = String.Format(StringTable.Get(27568), FormatNumber(width), FormatNumber(height), UnitSuffix(unit));

				// A label only counts when longer than the constant threshold; otherwise the bare
				// size string is returned.
				if (label != null && label.Length > ConstantTable.GetInt(14952))
				{
					// Default presets show only their label even when showSizeWithLabel is set.
					if (showSizeWithLabel && !IsDefault)
						return String.Format(StringTable.Get(27595), label, size);
					return label;
				}
				return size;
			}
		}

		/// <summary>
		/// Converts a length to pixels by truncating toward zero. Stage.First is multiplied by dpi
		/// alone, Second and Third by a constant factor and then dpi, and Fourth is already in
		/// pixels. Any other enum value yields a constant.
		/// </summary>
		public static long ToPixels(double value, Stage unit, long dpi)
		{
			switch (unit)
			{
				case Stage.First:
					return (long)(value * dpi);
				case Stage.Second:
					return (long)(value * ConstantTable.GetDouble(14956) * dpi);
				case Stage.Third:
					return (long)(value * ConstantTable.GetDouble(14964) * dpi);
				case Stage.Fourth:
					return (long)value;
				default:
					return ConstantTable.GetInt(14972);
			}
		}

		/// <summary>
		/// Divides by the same kind of factor ToPixels multiplies by, but the factors come from
		/// different constant-table entries. Stage.First uses floating division, so 300 pixels at
		/// 72 dpi gives 4.1666…, not 4.
		/// </summary>
		public static double FromPixels(long pixels, Stage unit, long dpi)
		{
			switch (unit)
			{
				case Stage.First:
					return (double)pixels / dpi;
				case Stage.Second:
					return pixels / (ConstantTable.GetDouble(14976) * dpi);
				case Stage.Third:
					return pixels / (ConstantTable.GetDouble(14984) * dpi);
				case Stage.Fourth:
					return pixels;
				default:
					return ConstantTable.GetDouble(14992);
			}
		}

		public static string UnitSuffix(Stage unit)
		{
			switch (unit)
			{
				case Stage.First:
					return StringTable.Get(27614);
				case Stage.Second:
					return StringTable.Get(21441);
				case Stage.Third:
					return StringTable.Get(21446);
				case Stage.Fourth:
					return StringTable.Get(27627);
				default:
					return "";
			}
		}

		public static string FormatNumber(double value)
		{
			return String.Format(StringTable.Get(22382), value);
		}

		/// <summary>
		/// Each preset record is 28 bytes: width as a double at +0, height as a double at +8, then
		/// unit, dpi and the fixed flag as ints at +16, +20 and +24.
		/// </summary>
		private static void AddPreset(ArrayList presets, int constantBase, string presetLabel)
		{
			presets.Add(new ExportPreset(
				ConstantTable.GetDouble(constantBase),
				ConstantTable.GetDouble(constantBase + 8),
				(Stage)ConstantTable.GetInt(constantBase + 16),
				ConstantTable.GetInt(constantBase + 20),
				ConstantTable.GetInt(constantBase + 24) != 0,
				presetLabel));
		}

		/// <summary>
		/// Reads one record per label and returns the base just past the last one. For example, 30
		/// labels from 15000 end at 15000 + 30 × 28 = 15840.
		/// </summary>
		private static int AddPresets(ArrayList presets, int constantBase, int[] labelIds)
		{
			foreach (int labelId in labelIds)
			{
				AddPreset(presets, constantBase, StringTable.Get(labelId));
				constantBase += 28;
			}
			return constantBase;
		}

		public static ArrayList CreateStandardPresets()
		{
			ArrayList presets = new ArrayList();
			// Thirty records fill 15000 to 15839, which ends just before the flags read by
			// CreateVideoPresets.
			AddPresets(presets, 15000, new int[]
			{
				27640, 27715, 27782, 27827, 27872, 27935, 27980, 28025, 28070, 28115,
				28162, 28209, 28284, 28357, 28406, 28455, 28524, 28573, 28660, 28709,
				28758, 28807, 28856, 28905, 28944, 28983, 29022, 29061, 29138, 29215
			});
			return presets;
		}

		public static ArrayList CreateVideoPresets()
		{
			ArrayList presets = new ArrayList();
			OptionKind kind = DeviceSource.GetKind();
			bool includeFirstExtras = ConstantTable.GetInt(15840) != 0;
			bool includeSecondExtras = ConstantTable.GetInt(15844) != 0;
			// The two extra groups are enabled or disabled per device kind. Kinds matching neither
			// constant keep the defaults read above.
			if ((int)kind == ConstantTable.GetInt(15848))
			{
				includeFirstExtras = ConstantTable.GetInt(15852) != 0;
				includeSecondExtras = ConstantTable.GetInt(15856) != 0;
			}
			else if ((int)kind == ConstantTable.GetInt(15860))
			{
				includeFirstExtras = ConstantTable.GetInt(15864) != 0;
				includeSecondExtras = ConstantTable.GetInt(15868) != 0;
			}

			// The blocks are laid out contiguously: 15872 plus 20 records gives 16432, the first
			// optional block. Each later base likewise follows on, up to 16824 + 3 × 28 = 16908,
			// where the screen preset's thresholds begin. List order therefore follows this call
			// order.
			AddPresets(presets, 15872, new int[]
			{
				29292, 29333, 29366, 29377, 29388, 29417, 29428, 29439, 29450, 29461,
				29474, 29487, 29528, 29567, 29582, 29617, 29632, 29647, 29700, 29715
			});
			if (includeFirstExtras)
				AddPresets(presets, 16432, new int[] { 29730, 29745, 29760 });
			if (includeSecondExtras)
				AddPresets(presets, 16516, new int[] { 29775 });
			AddPresets(presets, 16544, new int[] { 29790, 29831, 29872, 29891, 29896, 29901, 29906, 29911 });
			if (includeFirstExtras)
				AddPresets(presets, 16768, new int[] { 29916 });
			if (includeSecondExtras)
				AddPresets(presets, 16796, new int[] { 29921 });
			AddPresets(presets, 16824, new int[] { 29926, 29969, 30012 });
			return presets;
		}

		public static ArrayList CreateScreenPreset()
		{
			ArrayList presets = new ArrayList();
			double screenWidth = StaticHolder50.Invoke();
			double screenHeight = SingletonHolder47.Invoke();
			// Both screen dimensions must exceed their thresholds, so the result holds either zero
			// presets or one.
			if (screenWidth > ConstantTable.GetDouble(16908) && screenHeight > ConstantTable.GetDouble(16916))
			{
				ExportPreset preset = new ExportPreset(screenWidth, screenHeight, (Stage)ConstantTable.GetInt(16924), ConstantTable.GetInt(16928), ConstantTable.GetInt(16932) != 0, StringTable.Get(30055));
				presets.Add(preset);
			}
			return presets;
		}

		public static ArrayList LoadSavedPresets()
		{
			ArrayList presets = new ArrayList();
			ArrayList saved = SettingsStore.GetArray(StringTable.Get(2613));
			if (saved != null)
			{
				// The loop's start index and step both come from the constant table.
				for (int index = ConstantTable.GetInt(16936); index < saved.Count; index += ConstantTable.GetInt(16960))
				{
					// Width and height are required. A missing key throws KeyNotFoundException,
					// and a value stored as anything other than a boxed double throws
					// InvalidCastException.
					Dictionary<object, object> entry = (Dictionary<object, object>)saved[index];
					double savedWidth = (double)entry[StringTable.Get(30118)];
					double savedHeight = (double)entry[StringTable.Get(30129)];

					long dpi = ConstantTable.GetInt(16940);
					if (entry.ContainsKey(StringTable.Get(30142)))
						dpi = (long)entry[StringTable.Get(30142)];

					string savedLabel = "";
					if (entry.ContainsKey(StringTable.Get(30163)))
						savedLabel = (string)entry[StringTable.Get(30163)];

					Stage savedUnit = (Stage)ConstantTable.GetInt(16944);
					if (entry.ContainsKey(StringTable.Get(30172)))
						savedUnit = (Stage)Convert.ToInt64(entry[StringTable.Get(30172)]);

					bool isFixed = ConstantTable.GetInt(16948) != 0;
					if (entry.ContainsKey(StringTable.Get(30181)))
						isFixed = (bool)entry[StringTable.Get(30181)];

					bool isDefault = ConstantTable.GetInt(16952) != 0;
					if (entry.ContainsKey(StringTable.Get(30218)))
						isDefault = (bool)entry[StringTable.Get(30218)];

					ExportPreset preset = new ExportPreset(savedWidth, savedHeight, savedUnit, dpi, isFixed, savedLabel);
					preset.IsDefault = isDefault;
					// Loaded presets get their label-with-size flag from a different constant than
					// the one the constructor uses.
					preset.showSizeWithLabel = ConstantTable.GetInt(16956) != 0;
					presets.Add(preset);
				}
			}
			return presets;
		}

		public static ArrayList CreateAllPresets()
		{
			ArrayList presets = new ArrayList();
			presets.AddRange(CreateVideoPresets());
			presets.AddRange(LoadSavedPresets());
			presets.AddRange(CreateScreenPreset());
			// A final record at 16964 is appended with a null label, and its placeholder flag is
			// then set from a constant.
			AddPreset(presets, 16964, null);
			((ExportPreset)presets[presets.Count - 1]).IsPlaceholder = ConstantTable.GetInt(16992) != 0;
			return presets;
		}

		/// <summary>
		/// Ignores orientation: 1920×1080 matches both 1920×1080 and 1080×1920 once converted to
		/// pixels.
		/// </summary>
		private static bool SameSize(ExportPreset first, ExportPreset second)
		{
			return (first.PixelWidth == second.PixelWidth && first.PixelHeight == second.PixelHeight)
				|| (first.PixelWidth == second.PixelHeight && first.PixelHeight == second.PixelWidth);
		}

		public static void EnsureDefaultPresets(ExportPreset preset, bool keepAsEntered)
		{
			bool found = ConstantTable.GetInt(16996) != 0;
			// The whole combined list is rebuilt on each call, including a fresh read of the saved
			// settings array.
			foreach (ExportPreset candidate in CreateAllPresets())
			{
				if (SameSize(candidate, preset) && candidate.Dpi == preset.Dpi)
					found = ConstantTable.GetInt(17000) != 0;
			}

			if (!found)
			{
				if (!keepAsEntered)
				{
					// The loop does not stop at the first hit, so if several standard presets
					// match, the last one replaces the entered preset.
					foreach (ExportPreset standard in CreateStandardPresets())
					{
						if (SameSize(standard, preset) && standard.Dpi == preset.Dpi)
						{
							preset = standard;
							preset.IsDefault = ConstantTable.GetInt(17004) != 0;
						}
					}
				}

				// Read-modify-write of the saved array. A missing array starts a new one, so the
				// first save creates the setting.
				ArrayList saved = SettingsStore.GetArray(StringTable.Get(2613));
				if (saved == null)
					saved = new ArrayList();
				Dictionary<object, object> entry = preset.ToDictionary();
				saved.Add(entry);
				SettingsStore.SetArray(StringTable.Get(2613), saved);
			}
		}

		private Dictionary<object, object> ToDictionary()
		{
			Dictionary<object, object> entry = new Dictionary<object, object>();
			entry.Add(StringTable.Get(30118), width);
			entry.Add(StringTable.Get(30129), height);
			entry.Add(StringTable.Get(30142), Dpi);
			entry.Add(StringTable.Get(30181), IsFixed);
			entry.Add(StringTable.Get(30172), (int)unit);
			entry.Add(StringTable.Get(30218), IsDefault);
			// The label is written only when longer than the threshold. LoadSavedPresets then
			// reads an empty string back for such presets.
			if (label != null && label.Length > ConstantTable.GetInt(17008))
				entry.Add(StringTable.Get(30163), label);
			return entry;
		}

		public static Dictionary<object, object> CreateDeviceSettings()
		{
			OptionKind kind = DeviceSource.GetKind();
			long maxHeight = ConstantTable.GetInt(17012);
			long maxWidth = ConstantTable.GetInt(17016);
			string name = StringTable.Get(30237);
			bool enabled = ConstantTable.GetInt(17020) != 0;
			// Limits and name are picked per device kind. Only the first kind also changes the
			// enabled flag, and other kinds keep the defaults.
			if ((int)kind == ConstantTable.GetInt(17024))
			{
				maxWidth = ConstantTable.GetInt(17028);
				maxHeight = ConstantTable.GetInt(17032);
				name = StringTable.Get(30258);
				enabled = ConstantTable.GetInt(17036) != 0;
			}
			else if ((int)kind == ConstantTable.GetInt(17040))
			{
				maxWidth = ConstantTable.GetInt(17044);
				maxHeight = ConstantTable.GetInt(17048);
				name = StringTable.Get(30283);
			}
			else if ((int)kind == ConstantTable.GetInt(17052))
			{
				maxWidth = ConstantTable.GetInt(17056);
				maxHeight = ConstantTable.GetInt(17060);
				name = StringTable.Get(30300);
			}

			Dictionary<object, object> settings = new Dictionary<object, object>();
			settings.Add(StringTable.Get(446), maxWidth);
			settings.Add(StringTable.Get(612), maxHeight);
			settings.Add(StringTable.Get(568), name);
			settings.Add(StringTable.Get(433), enabled);
			return settings;
		}

		public static int GetPresetGroup()
		{
			OptionKind kind = DeviceSource.GetKind();
			// Two device kinds share one group constant, and every other kind gets the fallback.
			if ((int)kind == ConstantTable.GetInt(17064) || (int)kind == ConstantTable.GetInt(17068))
				return ConstantTable.GetInt(17072);
			return ConstantTable.GetInt(17076);
		}

		public static int GetAltPresetGroup()
		{
			OptionKind kind = DeviceSource.GetKind();
			// Follows the same pattern as GetPresetGroup, but draws on its own set of kind and
			// group constants.
			if ((int)kind == ConstantTable.GetInt(17080) || (int)kind == ConstantTable.GetInt(17084))
				return ConstantTable.GetInt(17088);
			return ConstantTable.GetInt(17092);
		}
	}
}
