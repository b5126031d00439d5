/*
 * Holds a column count and a row count as two public, mutable fields.
 */
namespace App.Layout
{
    internal class GridSize
    {
        public int Columns;
        public int Rows;

        public GridSize(int columns, int rows)
        {
            Columns = columns;
            Rows = rows;
        }
    }
}
