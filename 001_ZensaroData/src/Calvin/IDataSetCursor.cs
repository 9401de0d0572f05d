using System;
using System.Collections.Generic;
using System.Threading;

namespace Zensaro.Data.Calvin
{
   /// <summary>
   /// This interface represents a cursor for moving around in a calvin table. 
   /// It is faster to access a calvin file using a general cursor.  
   /// Each time toy call ITable.GetValue() or ITable.SetValue() all of the
   /// buffer and table checks have to run, also if you are writing and 
   /// not remembering to call FlushBuffer() it may have to do this also.  
   /// This will save time especially with larger calvin files.
   /// </summary>
   public interface IDataSetCursor : IDisposable
   {
      /// <summary>
      /// Gets the columns in the table.
      /// </summary>
      IList<IColumn> Columns { get; }

      /// <summary>
      /// The current row in the table.
      /// </summary>
      long Row { get; set; }

      /// <summary>
      /// The number of rows in the table.
      /// </summary>
      uint RowCount { get; }

      /// <summary>
      /// Gets the buffer size for the table.
      /// </summary>
      int BufferSize { get; }

      /// <summary>
      /// Whether the cursor is open.
      /// </summary>
      bool IsOpen { get; }

      /// <summary>
      /// Whether rows can be appended through this cursor.
      /// </summary>
      bool IsAppendable { get; }

      /// <summary>
      /// Resets to the first row in the table.
      /// </summary>
      void Reset();

      /// <summary>
      /// Returns true if there is another row in the table.
      /// </summary>
      /// <returns>True if there is another row in the table.</returns>
      bool HasNextRow();

      /// <summary>
      /// Goes to the next row in the table.
      /// </summary>
      /// <returns>False if at the end of the table.</returns>
      bool NextRow();
      /// <summary>
      /// Adds a new row to the end of a table.<br/>
      /// <b>No guarantees are made as to the behavior of this cursor after
      /// a failure during this task.</b>
      /// </summary>
      /// <param name="initialize">
      /// Whether or not to initialize the bytes to 0
      /// </param>
      /// <returns>The index for this new row.</returns>
      long AppendRow(bool initialize = true);

      /// <summary>
      /// Get a value from a table.
      /// </summary>
      /// <typeparam name="T">The data type of the value in the table at the specified column and row.</typeparam>
      /// <param name="column">The column in which the value resides.</param>
      /// <returns>The value - the table does not have to be flushed before calling this.</returns>
      T GetColumnValue<T>(Column<T> column);
        
      /// <summary>
      /// Get a value for the specified column runtime column object from the current row.
      /// </summary>
      /// <param name="column">The column.</param>
      /// <returns>The value from the column.</returns>
      /// <remarks>This method is only a bit slower than Get&lt;T&gt;(Column&lt;T&gt; column) method.</remarks>
      object GetColumnValueObject(IColumn column);

      /// <summary>
      /// Sets a value in a table.
      /// </summary>
      /// <typeparam name="T">The data type of the value in the table at the specified column and row.</typeparam>
      /// <param name="column">The column in which the value resides.</param>
      /// <param name="value">The value to set in the table.</param>
      void SetColumnValue<T>(Column<T> column, T value);

      /// <summary>
      /// Mark the current buffer as dirty so it gets flushed.
      /// </summary>
      void Dirty();

      /// <summary>
      /// Flushes the buffer - writes the changes in the table to disk.
      /// </summary>
      void Commit();

      /// <summary>
      /// This method closes the underlying Calvin file if it is not shared with other tables.
      /// </summary>
      void Close();

      /// <summary>
      /// Release the pooled buffer.
      /// </summary>
      void ReleasePooledBuffer();

      /// <summary>
      /// Copys the state of the specified cursor to the current one as a shallow copy.
      /// </summary>
      /// <param name="cursor">The cursor in which to copy.</param>
      void Copy(IDataSetCursor cursor);

      /// <summary>
      /// Gets the value without checks on the memory buffer.
      /// </summary>
      /// <typeparam name="T">The type of the column value to get.</typeparam>
      /// <param name="column">The column in which to get the value.</param>
      /// <param name="columnOffset">The offset into the row where the column value starts.</param>
      /// <returns>The value of the column.</returns>
      /// <remarks>This is an unsafe method that should be used judiciously.</remarks>
      /// Bad parameters may cause faults.
      /// This method assumes that things like the commit, and buffer management use were taken care of.
      /// If bad parameters cause a StackOverFlowerException then the calling framwork is called to fail.
      T GetColumnValue_Fast<T>(Column<T> column, int columnOffset);
      /// <summary>
      /// Gets the number of bytes from the start of the row for the specified columns value.
      /// </summary>
      /// <param name="column">The column that the offset will represent.</param>
      /// <returns>Returns the offset to the specified column.</returns>
        int GetColumnOffset(IColumn column);

        /// <summary>
        /// Gets the index into the original data set stream where the data begins.
        /// </summary>
        /// <returns>The stream offset where the calvin data begins in the DataSet.</returns>
        long GetDataSetStreamOffsetStart();

        /// <summary>
        /// Reads the names columns in the array. If somehow a column in the array cannot be cast to a primitive
        /// array, then the resulting array will be of System.Object type
        /// </summary>
        /// <param name="columnsToRead"></param>
        /// <param name="cancelToken"></param>
        /// <returns></returns>
        Array[] ReadDataSetColumns_Fast(string[] columnsToRead, CancellationToken cancelToken);
    }
}
