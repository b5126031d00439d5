/*
 * Compares ShapeItem objects by their GetOrder values for non-generic sorting, taking each result
 * code from ConstantTable.
 */
using System.Collections;

namespace App.Layout {
   public class ItemOrderComparer : IComparer {
      /// <summary>
      /// Both arguments are cast to ShapeItem, so a null argument or an object of another type
      /// makes this throw.
      /// </summary>
      int IComparer.Compare(object x, object y) {
         if (((ShapeItem)x).GetOrder() > ((ShapeItem)y).GetOrder()) {
            return ConstantTable.GetValue(25544);
         } else if (((ShapeItem)x).GetOrder() < ((ShapeItem)y).GetOrder()) {
            return ConstantTable.GetValue(25548);
         } else {
            return ConstantTable.GetValue(25552);
         }
      }
   }
}
