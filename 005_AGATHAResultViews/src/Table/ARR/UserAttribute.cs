using System;
using System.Collections.Generic;
using DataAccess.Interfaces;

namespace AGATHA_ResultViews.Table.ARR
{
    /// <summary>
    /// One table row for an array, holding its values in column order.
    /// </summary>
    internal class UserAttributeRow : ITableRow
    {
        public string ID { get; set; }
        public object[] ColumnValues { get; private set; }
        public int RowIndex { get; set; }

        public UserAttributeRow(string id, object[] columnValues, int rowIndex)
        {
            ID = id;
            ColumnValues = columnValues;
            RowIndex = rowIndex;
        }
    }

    /// <summary>
    /// One table column for a user attribute, with its value per array ID.
    /// </summary>
    internal class UserAttributeColumn : ITableColumn
    {
        public string Name { get; private set; }
        public string DisplayName
        {
            get { return Name; }
        }

        /// <summary>
        /// The value type is set by the code that builds the columns, not by the reader.
        /// </summary>
        public Type Type { get; set; }

        public HashSet<string> Types { get; private set; } //this is a hashset, because the various array types sometimes wrote different "types" for the user attributes
        // for examle, plate has Experiment, Reference and Plate
        // and plate barcode has Experiment and Plate

        public int ColumnIndex { get; private set; }

        /// <summary>
        /// Keyed by lower-case array ID; arrays with no value for this attribute have no entry.
        /// </summary>
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public UserAttributeColumn(string name, int columnIndex)
        {
            Name = name;
            ColumnIndex = columnIndex;
            Types = new HashSet<string>();
        }
    }
}
