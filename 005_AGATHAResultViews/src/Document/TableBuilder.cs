using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace AGATHA_ResultViews.Document
{
    /// <summary>
    /// Builds a <see cref="Table"/> of a <see cref="FlowDocumentBuilder"/> column by column: a
    /// shaded header row group holding the column names, then a row group with the values.
    /// </summary>
    public class TableBuilder
    {
        /// <summary>
        /// Width of one character of the body font, used to size a column to its longest text.
        /// </summary>
        private const double CharacterWidth = 7;
        private const double CellPadding = 12;

        private readonly FlowDocumentPartFactory _partFactory;
        private readonly System.Windows.Documents.Table _table;
        private readonly TableRowGroup _headerGroup;
        private readonly TableRowGroup _bodyGroup;
        private double _minimalCellWidth;

        public TableBuilder(FlowDocumentPartFactory partFactory)
        {
            _partFactory = partFactory;
            _table = new System.Windows.Documents.Table { CellSpacing = 0, BorderBrush = Brushes.Black, BorderThickness = new Thickness(1) };
            _headerGroup = new TableRowGroup { Background = Brushes.LightGray };
            _headerGroup.Rows.Add(new TableRow());
            _bodyGroup = new TableRowGroup();
            _table.RowGroups.Add(_headerGroup);
            _table.RowGroups.Add(_bodyGroup);
        }

        /// <summary>
        /// Gets the table that this builder fills.
        /// </summary>
        public System.Windows.Documents.Table GetTable()
        {
            return _table;
        }

        /// <summary>
        /// Sets the width that no column added afterwards goes below.
        /// </summary>
        public TableBuilder SetMinimalCellWidth(double width)
        {
            _minimalCellWidth = width;
            return this;
        }

        /// <summary>
        /// Adds a column with its header and values; rows are added as the values need them, and
        /// a column shorter than the others leaves its lower cells empty.
        /// </summary>
        public TableBuilder AddColumn(string header, IEnumerable<string> values)
        {
            List<string> valueList = (values ?? Enumerable.Empty<string>()).ToList();
            int columnIndex = _table.Columns.Count;

            int longest = Math.Max(header?.Length ?? 0, valueList.Count == 0 ? 0 : valueList.Max(v => v?.Length ?? 0));
            _table.Columns.Add(new TableColumn { Width = new GridLength(Math.Max(_minimalCellWidth, longest * CharacterWidth + CellPadding)) });

            _headerGroup.Rows[0].Cells.Add(CreateCell(header, true));

            while (_bodyGroup.Rows.Count < valueList.Count)
            {
                var row = new TableRow();
                for (int i = 0; i < columnIndex; i++)
                {
                    row.Cells.Add(CreateCell(string.Empty, false));
                }
                _bodyGroup.Rows.Add(row);
            }

            for (int i = 0; i < _bodyGroup.Rows.Count; i++)
            {
                _bodyGroup.Rows[i].Cells.Add(CreateCell(i < valueList.Count ? valueList[i] : string.Empty, false));
            }

            return this;
        }

        private TableCell CreateCell(string text, bool isHeader)
        {
            Paragraph paragraph = _partFactory.CreateParagraph(new Run(text ?? string.Empty));
            var cell = new TableCell(paragraph)
            {
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(0.5),
                Padding = new Thickness(2),
                TextAlignment = TextAlignment.Center,
                FontSize = paragraph.FontSize,
                FontFamily = paragraph.FontFamily
            };
            if (isHeader)
            {
                cell.FontWeight = FontWeights.Bold;
            }
            return cell;
        }
    }
}
