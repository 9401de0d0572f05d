/*
 * Presents the sample table view model's full row collection as a forward-only table reader, so
 * the rows can be passed to code that consumes ITableReader. Rows are read from FullCollection on
 * each call, so changes made to it between calls are seen. Columns come from the table's loaded
 * reader, and the ID column is named "Sample Filename". A small argument holder for reference
 * creation is declared alongside.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using DataAccess;
using DataAccess.Interfaces;
using DataAccess.Services;
using Zensaro.Data;

namespace AGATHA_ResultViews.Table.SampleTable
{
    /// <summary>
    /// Class used for setting arguments to create reference
    /// </summary>
    internal class ReferenceCreationStep2Input
    {
        public string BatchName
        { get; set; }

        public string OutputPath
        { get; set; }

        public List<string> FullCelFileList
        { get; set; }

        public List<string> CelFiles
        { get; set; }

        public string ModelName
        { get; set; }

        public string ArrayTypePackageName
        { get; set; }
    }

    public class SampleTableVmToTableReader : ITableReader
    {
        private readonly ISampleTableVM _table;
        /// <summary>
        /// Starts before the first row, so MoveNext must be called once before Current returns a
        /// row; Reset returns here.
        /// </summary>
        private int _currentRowIndex = -1;
        public SampleTableVmToTableReader(ISampleTableVM table)
        {
            _table = table;
        }

        public void Dispose()
        {
        }

        public bool MoveNext()
        {
            _currentRowIndex++;
            return _currentRowIndex < _table.FullCollection.Length;
        }

        public void Reset()
        {
            _currentRowIndex = -1;
        }

        public ITableRow Current
        {
            get
            {
                if (_currentRowIndex < 0 || _currentRowIndex >= _table.FullCollection.Length)
                {
                    return null;
                }
                var row = _table.FullCollection[_currentRowIndex];
                // A new TableRow is built on each access from the row's ID, its values and its
                // original row index.
                return new TableRow(row.ID, row.Values, row.RowIndex);
            }
        }

        object IEnumerator.Current => Current;
        public ITableColumn[] Columns => _table.LoadedTableReader.Columns;

        public int RowCount => _table.FullCollection.Length;

        public void Initialize()
        {
        }

        public string IDColumnName => "Sample Filename";
    }
}
