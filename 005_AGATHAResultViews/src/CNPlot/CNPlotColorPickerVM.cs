/*
 * Extends the color picker with a CN_State column, and optionally a Reference Normal column, whose
 * values come from an internal CNCallsData list instead of the table's own data. Both retrievers
 * read that one list under the shared _rowLock. RegionUpdated replaces the list under the lock and
 * then raises a collection change so the base picker re-reads values. Rows count as valid only
 * when a CN state can be found for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AGATHA_ResultViews.Common;
using AGATHA_ResultViews.ColorManager;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using DataAccess.TextFile;

namespace AGATHA_ResultViews.CNPlot
{
    public class CNPlotColorPickerVM : ColorPickerVM
    {
        private readonly IValueRetriever<string> _cnStateRetriever;
        private readonly IValueRetriever<string> _cnReferenceNormalRetriever;
        private readonly bool _referenceNormalPresented;

        /// <summary>
        /// Filled only by RegionUpdated; the retrievers built in the constructor read this same
        /// instance.
        /// </summary>
        private readonly List<CNCallsData> _rows = new List<CNCallsData>();
        private readonly object _rowLock = new object();

        public CNPlotColorPickerVM(ITableVM table, bool referenceNormalPresented) : base(table, "None")
        {
            _cnStateRetriever = new CNDataStateValueRetriever(_rows, _rowLock);
            _cnReferenceNormalRetriever = new CNDataReferenceNormalValueRetriever(_rows, _rowLock);

            _referenceNormalPresented = referenceNormalPresented;

            // Rows whose ID has no CNCallsData entry with a non-empty State are treated as invalid
            // for coloring.
            IsRowValid = HasCnState;
            AddJoinedColumns(Columns);
            // When the reference normal column is shown it is inserted last at index 0, so it
            // becomes the default color column; otherwise CN_State does.
            ColorColumn = Columns[0].Item2;
        }

        private bool HasCnState(RowVM row)
        {
            return _cnStateRetriever.TryGetValue(row, out var value);
        }

        private T GetValue<T>(RowVM row, IValueRetriever<T> retriever)
        {
            if (retriever.TryGetValue(row, out var value) == false)
            {
                throw new Exception("Unable to retrieve value from row");
            }

            return value;
        }

        protected override void OnListColumns(List<Tuple<string, ColumnVM>> columns)
        {
            AddJoinedColumns(columns);
        }

        private void AddJoinedColumns(List<Tuple<string, ColumnVM>> columns)
        {
            // The removals run only on a non-empty list, so on a first call with an empty list the
            // joined columns are simply inserted.
            if (columns.Any())
            {
                columns.RemoveAll(c => c.Item2?.ColumnKey == "CN_State");
                columns.RemoveAll(c => c.Item2?.ColumnKey == "Reference_Normal");
                // After the joined columns are removed, whatever entry is now first is dropped as
                // well, before the new columns are put at the front.
                columns.RemoveAt(0);
            }

            var columnVm1 = new Tuple<string, ColumnVM>("CN_State", new CNStateColumnVM(_cnStateRetriever));
            columns.Insert(0, columnVm1);

            if (_referenceNormalPresented)
            {
                var columnVm = new Tuple<string, ColumnVM>("Reference Normal", new CNReferenceNormalColumnVM(_cnReferenceNormalRetriever));
                columns.Insert(0, columnVm);
            }
        }

        protected override ColorManagerVM CreateColorManager(ColumnVM column)
        {
            if (column is CNStateColumnVM)
            {
                // Each joined column gets a color manager that reads values through the matching
                // retriever rather than through the column's table data.
                return new CNStateColorManagerVM(CreateGroupManager(column), _cnStateRetriever);
            }

            if (column is CNReferenceNormalColumnVM)
            {
                return new CNReferenceNormalColorManagerVM(CreateGroupManager(column), _cnReferenceNormalRetriever);
            }

            return base.CreateColorManager(column);
        }

        public void RegionUpdated(IEnumerable<CNCallsData> rows)
        {
            lock (_rowLock)
            {
                _rows.Clear();
                _rows.AddRange(rows);
            }

            // Raised after the lock is released, so handlers that read through the retrievers can
            // take the lock themselves.
            OnCollectionChanged();
        }
    }
}
