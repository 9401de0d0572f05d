using System;
using DataAccess.Interfaces;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Raised for each row a reader creates. A handler may set LookupID, the ID the row is matched
    /// by; it starts as the row's ID.
    /// </summary>
    public class RowCreatedEventArgs : EventArgs
    {
        public RowCreatedEventArgs(ITableRow row)
        {
            Row = row;
            LookupID = row.ID;
        }

        public ITableRow Row { get; }

        public string LookupID { get; set; }
    }
}
