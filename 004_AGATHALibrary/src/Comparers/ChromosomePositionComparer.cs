/*
 * Sorts chromosome labels so every label that parses as an int comes before every other label;
 * ints compare by value and the rest by ordinal string order, e.g. "2" < "10" < "X" < "Y".
 */
using System.Collections.Generic;

namespace AGATHA_Library.Comparers
{
    public class ChromosomePositionComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            int xNumber;
            int yNumber;

            bool xIsNumber = int.TryParse(x, out xNumber);
            bool yIsNumber = int.TryParse(y, out yNumber);

            if (xIsNumber && yIsNumber)
            {
                return xNumber.CompareTo(yNumber);
            }
            else if (!xIsNumber && !yIsNumber)
            {
                return string.Compare(x, y, System.StringComparison.Ordinal);
            }
            else if (xIsNumber)
            {
                return -1;
            }
            return 1;
        }
    }
}
