using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using AGATHA_Resources;

namespace AGATHA_ResultViews.PlateView
{
    /// <summary>
    /// The view model for a single plate.
    /// </summary>
    public class PlateVM : BaseVM
    {
        private readonly PlateTabVM _parent;

        // Constants
        private const string ArrayWidth = "zensaro-scanparameter-array-width";
        private const string ArrayHeight = "zensaro-scanparameter-array-height";

        private const float WidthHeightLimit = 2000f;

        // Private fields
        private bool _isValid = false;
        private string _barcode;
        private bool _isExpanded;
        private bool _isSelected;
        private bool _isHovered;
        private readonly IList<WellVM> _validWells = new List<WellVM>();
        private readonly IList<PlateVM> _childPlates = new List<PlateVM>(4);

        public PlateVM(PlateTabVM parent, string barcode, IEnumerable<RowVM> rows, IValueRetriever<string> wellRetriever)
        {
            _parent = parent;
            Barcode = barcode;
            // Format must be set before Load, because RowCount and ColCount, and so the well array
            // size, depend on it.
            Format = GetFormat(rows, wellRetriever, parent.Table.AllColumns);
            Load(rows, wellRetriever);

            ExpandPlateCommand = new GenericCommand(ExpandPlate, true);
        }

        /// <summary>
        /// Quarter plates are filled by the parent's Load and never get child plates of their own.
        /// </summary>
        private PlateVM(PlateTabVM parent, string barcode, PlateFormat format)
        {
            _parent = parent;
            Barcode = barcode;
            Format = format;
            Wells = new WellVM[RowCount, ColCount];

            ExpandPlateCommand = new GenericCommand(ExpandPlate, true);
        }

        /// <summary>
        /// Determines whether the experiment is using a 24x16 384-well plate or an 12x8 96-well plate.
        /// </summary>
        /// <remarks>
        /// The array width and height columns may exist for 384-well plates, but the columns 
        /// don't always exist for all data, so the plate cannot always be determined based on the presence of the columns.  
        /// Instead, look at the well name and see if it goes up to P24, which only exists for 384-well plates.
        /// </remarks>
        private static PlateFormat GetFormat(IEnumerable<RowVM> rows, IValueRetriever<string> wellRetriever, IList<ColumnVM> allColumns)
        {
            var format = PlateFormat.Plate96;

            foreach (var row in rows)
            {
                // Rows whose well name cannot be parsed do not count toward either format.
                if (!TryGetWellPosition(row, wellRetriever, out var rowIndex, out var colIndex))
                {
                    continue;
                }
                // Rows past H or columns past 12 only exist on 384-well plates.
                if (rowIndex >= 8 || colIndex >= 12)
                {
                    format = PlateFormat.Plate384;
                    break;
                }
            }

            // The well names alone looked like 96-well, so the scan array columns are checked as a
            // second test.
            if (format == PlateFormat.Plate96)
            {
                var widthColumn = allColumns.FirstOrDefault(c => c.ColumnKey.Equals(ArrayWidth));
                var heightColumn = allColumns.FirstOrDefault(c => c.ColumnKey.Equals(ArrayHeight));
                if (widthColumn != null && heightColumn != null)
                {
                    foreach (var row in rows)
                    {
                        IValueRetriever<float> widthRetriever = widthColumn.GetFloatValueRetriever();
                        IValueRetriever<float> heightRetriever = heightColumn.GetFloatValueRetriever();
                        float width = 0;
                        bool? widthOk = widthRetriever?.TryGetValue(row, out width);
                        float height = 0;
                        bool? heightOk = heightRetriever?.TryGetValue(row, out height);

                        if (widthOk == true && heightOk == true && width < WidthHeightLimit && height < WidthHeightLimit)
                        {
                            // Found one- it's a 384-well plate
                            format = PlateFormat.Plate384;
                            break;
                        }
                    }
                }
            }

            return format;
        }

        /// <summary>
        /// Stores an array of the wells on this plate.
        /// </summary>
        private void Load(IEnumerable<RowVM> rows, IValueRetriever<string> wellRetriever)
        {
            // Create the array of wells.
            Wells = new WellVM[RowCount, ColCount];
            // All four quarter plates are created first, so that indexes 0 to 3 exist before any
            // well is routed to them.
            if (Format == PlateFormat.Plate384)
            {
                _childPlates.Add(new PlateVM(_parent, Barcode + " Q1", PlateFormat.Plate96));
                _childPlates.Add(new PlateVM(_parent, Barcode + " Q2", PlateFormat.Plate96));
                _childPlates.Add(new PlateVM(_parent, Barcode + " Q3", PlateFormat.Plate96));
                _childPlates.Add(new PlateVM(_parent, Barcode + " Q4", PlateFormat.Plate96));
            }

            // Look at each row (measured value)
            foreach (var row in rows)
            {
                // A well name is a combination of ROW (letter A-P) and COLUMN (number 1-24)
                if (TryGetWellPosition(row, wellRetriever, out var rowIndex, out var colIndex))
                {
                    // Create a WellVM for this data, which is attached to the PlateVM
                    WellVM well = new WellVM(rowIndex, colIndex, row);
                    SetWellVM(rowIndex, colIndex, well);

                    // This plate is valid if it has a well with data
                    IsValid = true;

                    // If this is a 384-well plate, determine which plate this well belongs to.
                    // Either plate 0 (Q1), 1 (Q2), 2 (Q3) or 3 (Q4)
                    if (Format == PlateFormat.Plate384 && TryGetChildPlatePosition(rowIndex, colIndex, out var plateIndex, out var childRowIndex, out var childColIndex))
                    {
                        // Create a separate WellVM with the old position (Well A1, A2, A3...) for this child plate
                        WellVM childWell = new WellVM(childRowIndex, childColIndex, row) { Plate384Description = well.WellName + " in " + Barcode };
                        // Each row gets two WellVMs, one on this plate and one on its quarter
                        // plate, both sharing the same RowVM.
                        ChildPlates[plateIndex].SetWellVM(childRowIndex, childColIndex, childWell);

                        // The child plate is valid since it has a well with data
                        ChildPlates[plateIndex].IsValid = true;
                        // This gives the initial selection only;
                        // PlateTabVM.OnTableSelectionChanged recomputes it later.
                        if (row.IsSelected)
                        {
                            ChildPlates[plateIndex].IsSelected = true;
                        }
                        // Cross-reference, e.g. well B2 (row 1, col 1) gets "A1 in <barcode> Q4".
                        well.Plate384Description = childWell.WellName + " in " + ChildPlates[plateIndex].Barcode;
                        well.ChildPlateIndex = plateIndex;
                    }
                }
            }
            // Raised once after all wells are placed, rather than once per well.
            OnPropertyChanged(nameof(ChildPlates), nameof(Wells));
        }

        /// <summary>
        /// Get the row and column position of a well.
        /// </summary>
        private static bool TryGetWellPosition(RowVM row, IValueRetriever<string> wellRetriever, out int rowIndex, out int colIndex)
        {
            // Get the well name from the data. 
            if (wellRetriever.TryGetValue(row, out var wellName) && !string.IsNullOrEmpty(wellName) && wellName.Length >= 2)
            {
                // The letter is the row
                char rowName = char.ToUpper(wellName[0]);
                if (rowName >= 'A' && rowName <= 'P')
                {
                    rowIndex = rowName - 'A';
                    // The number is the column.  Subtract 1 because arrays are 0-based.
                    if (int.TryParse(wellName.Substring(1), out colIndex) && colIndex >= 1 && colIndex <= 24)
                    {
                        colIndex = colIndex - 1;
                        return true;
                    }
                }
            }
            rowIndex = -1;
            colIndex = -1;
            return false;
        }

        /// <summary>
        /// A 384-well plate has 4 additional nested plates: plate 0 (Q1), plate 1 (Q2), plate 2 (Q3), and plate 3 (Q4).  
        /// Each of these plates has rows and columns twice as large as rows and columns in a 96-well plate.  Determine
        /// which plate and row and column in that plate that this well belongs to.
        /// </summary>
        /// <returns>True if the well is found on this plate, false if this well's values are not found on this plate, because the well is out of bounds.</returns>
        private static bool TryGetChildPlatePosition(int rowIndex, int colIndex, out int plateIndex, out int childRowIndex, out int childColIndex)
        {
            plateIndex = -1;
            childRowIndex = -1;
            childColIndex = -1;
            if (rowIndex < 0 || colIndex < 0)
            {
                return false;
            }
            // Calculate the plate number.  Should be 0, 1, 2, or 3.  The row and column numbers tell whether the plate should be Q1 - Q4.
            plateIndex = (rowIndex % 2) * 2 + (colIndex % 2);
            childRowIndex = rowIndex / 2;
            childColIndex = colIndex / 2;
            return true;
        }

        /// <summary>
        /// Gets the plate format- either <see cref="PlateFormat.Plate96"/> or <see cref="PlateFormat.Plate384"/>.
        /// </summary>
        public PlateFormat Format { get; }

        // Convenience fields
        public int RowCount => (Format == PlateFormat.Plate384) ? 16 : 8;

        public int ColCount => (Format == PlateFormat.Plate384) ? 24 : 12;

        /// <summary>
        /// Calculates the height of a plate, which is determined by the number of rows on the plate.
        /// </summary>
        public double Height => RowCount * 20d + 15d;

        public bool IsValid { get => _isValid; private set => SetField(ref _isValid, value); }
        public string Barcode { get => _barcode; private set => SetField(ref _barcode, value); }
        public bool IsExpanded { get => _isExpanded; set => SetField(ref _isExpanded, value); }
        public ICommand ExpandPlateCommand { get; }
        public bool IsSelected { get => _isSelected; set => SetField(ref _isSelected, value); }
        public bool IsHovered { get => _isHovered; set => SetField(ref _isHovered, value); }
        /// <summary>
        /// Null positions are empty wells. Callers go through GetWellVM, which also returns null
        /// when out of range.
        /// </summary>
        private WellVM[,] Wells { get; set; }

        /// <summary>
        /// Gets a set of valid wells on this plate.
        /// </summary>
        public IReadOnlyList<WellVM> ValidWells => (IReadOnlyList<WellVM>)_validWells;

        /// <summary>
        /// 384-well plates have four child 96-well plates.  The Q1-Q4 plates will always return an empty list.
        /// </summary>
        public IReadOnlyList<PlateVM> ChildPlates => (IReadOnlyList<PlateVM>)_childPlates;

        /// <summary>
        /// Checks whether a set of plate indices is valid (within the scope of the plate).
        /// </summary>
        private bool IsValidWellIndexes(int row, int col)
        {
            if (Wells == null)
            {
                return false;
            }
            if (0 > row || row >= RowCount)
            {
                return false;
            }
            if (0 > col || col >= ColCount)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the well at a particular index in the plate.
        /// </summary>
        public WellVM GetWellVM(int row, int col)
        {
            return IsValidWellIndexes(row, col) ? Wells[row, col] : null;
        }

        /// <summary>
        /// The wells row by row (GetWellVM of each position, null where a position is empty): the
        /// RowCount x ColCount cells of the plate view's grid.
        /// </summary>
        public IEnumerable<WellVM> WellGrid => Enumerable.Range(0, RowCount * ColCount).Select(i => GetWellVM(i / ColCount, i % ColCount));

        /// <summary>
        /// Sets the well at a particular index in the plate.
        /// </summary>
        protected void SetWellVM(int row, int col, WellVM well)
        {
            // Out-of-range positions are ignored silently, so such wells appear neither in Wells
            // nor in ValidWells.
            if (!IsValidWellIndexes(row, col))
            {
                return;
            }
            Wells[row, col] = well;
            // ValidWells is filled only here, in load order.
            _validWells.Add(well);
        }

        /// <summary>
        /// Gets the value in the plate for a well.
        /// </summary>
        public string GetValue(WellVM well)
        {
            // The value is read through the parent's current column, so it changes when the colour
            // column changes without rebuilding the plate.
            return _parent.GetValue(well.Row);
        }

        /// <summary>
        /// Toggles the expander that hides or shows the 384-well plate.
        /// </summary>
        private void ExpandPlate()
        {
            // 96-well plates have no quarters to show, so the toggle does nothing for them.
            if (Format != PlateFormat.Plate96)
            {
                IsExpanded = !IsExpanded;
            }
        }
    }
}
