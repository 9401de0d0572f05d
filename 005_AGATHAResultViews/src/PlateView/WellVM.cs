using AGATHA_ResultViews.Table.Row;
using AGATHA_Resources;

namespace AGATHA_ResultViews.PlateView
{
    /// <summary>
    /// Holds data about a well.
    /// </summary>
    public class WellVM : BaseVM
    {
        private string _plate384Description;
        /// <summary>
        /// Stays -1 for wells that were not placed on a quarter plate.
        /// </summary>
        private int _childPlateIndex = -1;

        //Constructor
        public WellVM(int rowIndex, int colIndex, RowVM row)
        {
            RowIndex = rowIndex;
            ColIndex = colIndex;
            Row = row;
        }

        /// <summary>
        /// Gets a 0-based index of the row number.
        /// </summary>
        private int RowIndex { get; }

        /// <summary>
        /// Gets a 0-based index of the column number
        /// </summary>
        private int ColIndex { get; }

        /// <summary>
        /// Gets the row view model that this well corresponds to.  If this well is valid, then this <see cref="RowVM"/>
        /// should not be null.
        /// </summary>
        public RowVM Row { get; }

        /// <summary>
        /// Built from the 0-based indexes, e.g. row 2 and column 9 give "C10".
        /// </summary>
        public string WellName => ((char)('A' + RowIndex)) + (ColIndex + 1).ToString();

        public string Plate384Description { get => _plate384Description; set => SetField(ref _plate384Description, value); }
        public int ChildPlateIndex { get => _childPlateIndex; set => SetField(ref _childPlateIndex, value); }
    }
}
