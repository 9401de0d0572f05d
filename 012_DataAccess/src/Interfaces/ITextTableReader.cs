using DataAccess.TextFile;

using System;

namespace DataAccess.Interfaces
{
    /// <summary>
    /// Text-file table that is loaded from a stream and whose rows can be added or removed.
    /// </summary>
    public interface ITextTableReader : ITableReaderEx, IStreamInitialize
    {
        /// <summary>
        /// Name of the file the table was read from.
        /// </summary>
        string FileName { get; set; }

        /// <summary>
        /// Raised for each row that fails validation while the table is read.
        /// </summary>
        event Action<RowValidationEventArgs> InvalidRowRead;

        /// <summary>
        /// valueObjs holds one value per column, in the order of Columns.
        /// </summary>
        void CreateRow(string id, object[] valueObjs);

        /// <summary>
        /// Delete the row with the given id.
        /// </summary>
        void DeleteRow(string id);

        /// <summary>
        /// Delete the row with the given index.
        /// </summary>
        void DeleteRow(int index);
    }
}
