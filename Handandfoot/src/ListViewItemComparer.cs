/*
 * Compares two ListViewItem rows on the column fixed at construction, as a ListView sort comparer.
 * Numeric cells compare by value, others as text by culture ignoring case, and descending order
 * negates the result.
 */
using System.Collections;

namespace Hand_and_foot
{
    /// <summary>Sorts list view rows by one column: as numbers when both cells are numbers, else as text.</summary>
    public class ListViewItemComparer : IComparer
    {
        private readonly int _column;
        private readonly bool _ascending;

        public ListViewItemComparer(int column, bool ascending)
        {
            _column = column;
            _ascending = ascending;
        }

        public int Compare(object x, object y)
        {
            string a = Cell(x), b = Cell(y);
            // Both cells must parse in the current culture. "10" against "9" sorts 9 first, while
            // "10" against "n/a" compares as text.
            int order = double.TryParse(a, out var na) && double.TryParse(b, out var nb)
                ? na.CompareTo(nb)
                : string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase);
            return _ascending ? order : -order;
        }

        private string Cell(object item)
            => item is ListViewItem row && _column < row.SubItems.Count ? row.SubItems[_column].Text : string.Empty;
    }
}
