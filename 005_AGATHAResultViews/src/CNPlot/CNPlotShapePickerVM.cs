/*
 * Extends the shape picker with a CN_State column whose values come from an internal CNCallsData
 * list rather than the table's own data. RegionUpdated swaps that list under _rowLock, which the
 * retriever also holds while reading, and then signals the base picker to refresh. Only rows with
 * a CN state count as valid, and the CN_State column gets its own shape manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AGATHA_ResultViews.GroupManager;
using AGATHA_ResultViews.ShapeManager;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using DataAccess.TextFile;

namespace AGATHA_ResultViews.CNPlot
{
    public class CNPlotShapePickerVM : ShapePickerVM
    {
        private readonly IValueRetriever<string> _cnStateRetriever;
        private readonly bool _referenceNormalPresented;

        private readonly List<CNCallsData> _rows = new List<CNCallsData>();
        private readonly object _rowLock = new object();

        public CNPlotShapePickerVM(ITableVM table, bool referenceNormalPresented) : base(table, "None")
        {
            _referenceNormalPresented = referenceNormalPresented;
            _cnStateRetriever = new CNDataStateValueRetriever(_rows, _rowLock);
            IsRowValid = HasCnState;
            AddCNStateColumn(Columns);
            // Right after AddCNStateColumn, the first entry is the CN_State column, so it becomes
            // the default shape column.
            ShapeColumn = Columns.First().Item2;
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
            AddCNStateColumn(columns);
        }

        protected override ShapeManagerVM CreateShapeManager(ColumnVM column)
        {
            if (column is CNStateColumnVM)
            {
                // The cast requires the base CreateGroupManager to return a GroupManagerVM; any
                // other type throws InvalidCastException.
                return new CNStateShapeManagerVM((GroupManagerVM)CreateGroupManager(column));
            }

            return base.CreateShapeManager(column);
        }

        private void AddCNStateColumn(List<Tuple<string, ColumnVM>> columns)
        {
            // Unlike the color picker, nothing guards this step. The list must hold at least one
            // entry after the CN_State removal, or RemoveAt(0) throws.
            columns.RemoveAll(c => c.Item2 is { ColumnKey: "CN_State" });
            columns.RemoveAt(0);

            var columnVm = new Tuple<string, ColumnVM>("CN_State", new CNStateColumnVM(_cnStateRetriever));
            columns.Insert(0, columnVm);
        }

        public void RegionUpdated(IEnumerable<CNCallsData> rows)
        {
            lock (_rowLock)
            {
                _rows.Clear();
                _rows.AddRange(rows);
            }

            // Raised outside the lock, so refresh handlers reading through the retriever do not
            // run while the lock is held.
            OnCollectionChanged();
        }
    }
}
