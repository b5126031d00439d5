/*
 * Three members of a WPF window read the shared `layout` object. `MapKeyToCode` turns its title
 * into an integer code by testing it against a series of table strings. `FindEntryIndex` searches
 * `collageSizes` for a preset that matches the layout's pixel dimensions in either orientation and
 * its Dpi. `ApplyControlStates` passes a boolean to each of a fixed set of buttons and combo
 * boxes, taken either from table constants or from layout predicates.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace App.Layout
{
    public partial class MainWindow2 : Window, IComponentConnector
    {
        public int MapKeyToCode()
        {
            // The title is tested against each table string in turn, and the first test that
            // passes decides the code. A title that would pass several tests therefore gets the
            // code of the earliest branch.
            if (Holder104.Invoke(layout.Title, StringTable.GetString(10680)))
                return ConstantTable.GetInt(5456);
            else if (Holder104.Invoke(layout.Title, StringTable.GetString(10689)))
                return ConstantTable.GetInt(5460);
            else if (Holder104.Invoke(layout.Title, StringTable.GetString(10671)))
                return ConstantTable.GetInt(5464);
            else if (Holder104.Invoke(layout.Title, StringTable.GetString(10710)))
                return ConstantTable.GetInt(5468);
            else if (Holder104.Invoke(layout.Title, StringTable.GetString(10757)))
                return ConstantTable.GetInt(5472);
            else if (Holder104.Invoke(layout.Title, StringTable.GetString(10723)))
                return ConstantTable.GetInt(5476);
            else if (Holder104.Invoke(layout.Title, StringTable.GetString(10742)))
                return ConstantTable.GetInt(5480);
            else if (Holder104.Invoke(layout.Title, StringTable.GetString(10780)))
                return ConstantTable.GetInt(5484);
            // Reached only when none of the eight tests passes, so this fallback code covers every
            // unmatched title.
            return ConstantTable.GetInt(5488);
        }
        public int FindEntryIndex()
        {
            // The start index, the step and the item count all come from calls rather than
            // literals, so the loop bounds depend on the table and the collection.
            for (int i = ConstantTable.GetInt(5492); i < StaticHolder10.Invoke(collageSizes); i += ConstantTable.GetInt(5496))
            {
                ExportPreset outData = (ExportPreset)StaticHolder65.Invoke(collageSizes, i);
                // Dimensions match in either orientation. For example, a preset with PixelHeight
                // 600 and PixelWidth 400 passes when CreatedTicks is 400 and LastTicks is 600,
                // through the second clause.
                if ((outData.PixelHeight == layout.CreatedTicks &&
                    outData.PixelWidth == layout.LastTicks) ||
                    (outData.PixelHeight == layout.LastTicks &&
                    outData.PixelWidth == layout.CreatedTicks))
                {
                    // A preset whose size matches but whose Dpi differs from AccessedTicks does
                    // not end the search, so the index returned is the first preset that matches
                    // on both size and Dpi.
                    if (outData.Dpi == layout.AccessedTicks)
                        return i;
                }
            }
            // Returned when no preset matches, so callers must tell this table value apart from a
            // real index.
            return ConstantTable.GetInt(5500);
        }
        public void ApplyControlStates()
        {
            // Each table constant becomes a boolean through `!= 0`, so any nonzero table value
            // yields true.
            SharedInstanceHolder11.Invoke(FirstButton2, ConstantTable.GetInt(5504) != 0);
            SharedInstanceHolder11.Invoke(SixthButton2, ConstantTable.GetInt(5508) != 0);
            SharedInstanceHolder11.Invoke(FifthButton2, ConstantTable.GetInt(5512) != 0);
            SharedInstanceHolder11.Invoke(SeventhButton, ConstantTable.GetInt(5516) != 0);
            SharedInstanceHolder11.Invoke(EleventhButton, ConstantTable.GetInt(5520) != 0);
            SharedInstanceHolder11.Invoke(FirstComboBox2, ConstantTable.GetInt(5524) != 0);
            // This combo box and every other control given `IsNegative()` receive the same value,
            // so they always change together.
            SharedInstanceHolder11.Invoke(FifthComboBox2, layout.IsNegative());
            SharedInstanceHolder11.Invoke(SecondComboBox2, ConstantTable.GetInt(5528) != 0);
            // Only this button follows `HasPrevious()`.
            SharedInstanceHolder11.Invoke(ThirtySixthButton, layout.HasPrevious());
            SharedInstanceHolder11.Invoke(EighteenthButton, layout.IsNegative());
            SharedInstanceHolder11.Invoke(FortyThirdButton, layout.IsNegative());
            SharedInstanceHolder11.Invoke(ThirdButton, ConstantTable.GetInt(5532) != 0);
            SharedInstanceHolder11.Invoke(FourthButton2, ConstantTable.GetInt(5536) != 0);
            SharedInstanceHolder11.Invoke(EighthButton, ConstantTable.GetInt(5540) != 0);
            SharedInstanceHolder11.Invoke(NinthButton, ConstantTable.GetInt(5544) != 0);
            SharedInstanceHolder11.Invoke(TenthButton, ConstantTable.GetInt(5548) != 0);
            SharedInstanceHolder11.Invoke(ThirteenthButton, layout.IsNegative());
            SharedInstanceHolder11.Invoke(FortyFirstButton, layout.IsNegative());
            SharedInstanceHolder11.Invoke(FortiethButton, layout.IsNegative());
            SharedInstanceHolder11.Invoke(FourthComboBox, layout.IsNegative());
            // Only this button follows `NeedsRedraw()`.
            SharedInstanceHolder11.Invoke(FourteenthButton, layout.NeedsRedraw());
            SharedInstanceHolder11.Invoke(FortyFourthButton, layout.IsNegative());
            SharedInstanceHolder11.Invoke(FortyFifthButton, layout.IsNegative());
            SharedInstanceHolder11.Invoke(FortySixthButton, layout.IsNegative());
            SharedInstanceHolder11.Invoke(FortySeventhButton, layout.IsNegative());
            SharedInstanceHolder11.Invoke(FortyEighthButton, layout.IsNegative());
            SharedInstanceHolder11.Invoke(SecondButton, ConstantTable.GetInt(5552) != 0);
            SharedInstanceHolder11.Invoke(EighthComboBox, ConstantTable.GetInt(5556) != 0);
            // This last control follows `HasEntry()`.
            SharedInstanceHolder11.Invoke(FifteenthButton2, layout.HasEntry());
        }
    }
}
