using DataAccess.Interfaces;
using System;
using System.IO;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Turns a list file (e.g. a probeset list keyed by probeset_id) into a table with one bool
    /// column: one row per listed ID with the value true. OnRowCreated handlers may set the ID a
    /// row is keyed by through RowCreatedEventArgs.LookupID.
    /// </summary>
    public class IsInListTextTableReader : TextTableReader, IIsInListTextTableReader
    {
        public event Action<RowCreatedEventArgs> OnRowCreated;

        public void Initialize(Stream stream, string idColumnName, string ColumnName)
        {
            var list = new CustomTableReader(idColumnName, new string[0], null);
            list.Initialize(stream);

            IDColumnName = idColumnName;
            InitializeColumns(new[] { ColumnName });
            foreach (var row in list.Rows)
            {
                CreateRow(row.ID, new object[] { true });
            }
        }

        protected override TextTableColumn CreateColumn(string name, int columnIndex, int textColumnIndex)
        {
            return new TextTableColumn(name, typeof(bool), columnIndex, textColumnIndex);
        }

        protected override TextTableRow CreateRow(string id, object[] valueObjs, int rowIndex)
        {
            var row = base.CreateRow(id, valueObjs, rowIndex);
            var args = new RowCreatedEventArgs(row);
            OnRowCreated?.Invoke(args);
            row.ID = args.LookupID;
            return row;
        }
    }
}
