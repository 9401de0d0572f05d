/*
 * Builds the brush grid for one chromosome from the shared reader's rows. Grid rows are the sorted
 * distinct values of column 0. Grid columns are the intervals between the sorted start (column 5)
 * and end (column 6) positions of all matching rows. Each row paints the cells from its start
 * boundary up to its end boundary with a brush chosen by its state in column 4.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

using AGATHA_Resources;
using DataAccess.Interfaces;

namespace AGATHA_ResultViews.HeatMap
{
    public class HeatMapVM : BaseVM
    {
        private string _chromosome;
        public string Chromosome
        {
            get => _chromosome;
            set => SetField(ref _chromosome, value);
        }

        private int _columnCount;
        public int ColumnCount 
        {
            get => _columnCount;
            set => SetField(ref _columnCount, value);
        }

        private int _rowCount;
        public int RowCount
        {
            get => _rowCount;
            set => SetField(ref _rowCount, value);
        }

        private List<int> _columnNames;
        public List<int> ColumnNames
        {
            get => _columnNames;
            set => SetField(ref _columnNames, value);
        }

        private List<string> _rowNames;
        public List<string> RowNames
        {
            get => _rowNames;
            set => SetField(ref _rowNames, value);
        }

        private Brush[,] _cells;
        public Brush[,] Cells
        {
            get => _cells;
            set => SetField(ref _cells, value);
        }

        public HeatMapVM(ICNDiscoverySegmentsTableReader table, string chromosome)
        {
            Chromosome = chromosome;

            // Column 1 must match the chromosome exactly, with the same values GetChromosomeList
            // produced.
            var rows = table.Rows
                .Where(x => (string)x.ColumnValues[1] == chromosome)
                .ToList();

            // Ordinal-culture default ordering sorts these names as strings, so "S10" comes before
            // "S2".
            RowNames = rows.Select(x => (string)x.ColumnValues[0])
                          .Distinct()
                          .OrderBy(x => x)
                          .ToList();

            RowCount = RowNames.Count;

            var startPositions = rows.Select(x => (int)x.ColumnValues[5]).ToList();
            var endPositions = rows.Select(x => (int)x.ColumnValues[6]).ToList();

            // Boundaries are not de-duplicated. A position shared by two segments appears twice,
            // IndexOf finds its first copy, and some trailing cells can stay null.
            ColumnNames = new List<int>();
            ColumnNames.AddRange(startPositions);
            ColumnNames.AddRange(endPositions);
            ColumnNames.Sort();

            // N boundaries give N-1 intervals. For segments 100–200 and 150–300, the boundaries
            // are [100,150,200,300], which gives 3 columns.
            ColumnCount = ColumnNames.Count - 1;

            Cells = new Brush[RowCount, ColumnCount];

            foreach (var item in rows)
            {
                var chr = RowNames.IndexOf((string)item.ColumnValues[0]);
                // With the boundaries above, segment 100–200 maps to indexes 0 and 2 and fills
                // columns 0 and 1, and segment 150–300 fills columns 1 and 2.
                var startPos = ColumnNames.IndexOf((int)item.ColumnValues[5]);
                var endPos = ColumnNames.IndexOf((int)item.ColumnValues[6]);

                var cnValue = (int)item.ColumnValues[4];
                var color = GetColorByCnState(cnValue);

                // The end index is exclusive, and rows processed later overwrite any overlapping
                // cells. Cells that no segment covers stay null, not transparent.
                for (var i = startPos; i < endPos; i++)
                    Cells[chr, i] = color;
            }
        }

        /// <summary>
        /// Fixed palette for states 0 to 3. Negative values and values above 3 get a transparent
        /// brush.
        /// </summary>
        private Brush GetColorByCnState(int cnState)
        {
            switch (cnState)
            {
                case 0:
                    return Brushes.Red;
                case 1:
                    return Brushes.Orange;
                case 2:
                    return Brushes.Green;
                case 3:
                    return Brushes.Blue;

                default:
                    return Brushes.Transparent;
            }
        }
    }
}
