/*
 * Base for criteria tied to one column, found by display name case-insensitively. Initialize
 * locates that column in whichever reader it is given, so CurrentColumnIndex and FrontColumnCount
 * describe the reader initialized last. Check stores InternalCheck's result and message so callers
 * can read them through CheckResult and ErrorMessage.
 */
using DataAccess.Interfaces;
using System.Linq;

namespace AGATHA_Library.SampleAttributes
{
    public abstract class SimpleColumnAttributeCriteria : ISampleAttributeCriteria
    {
        protected readonly string ColumnName;
        protected int CurrentColumnIndex = -1;
        /// <summary>
        /// Values that rows of the reader initialized last hold before its declared columns.
        /// </summary>
        protected int FrontColumnCount;

        public SimpleColumnAttributeCriteria(string columnName)
        {
            ColumnName = columnName;
        }

        /// <summary>
        /// Contains the check result
        /// </summary>
        public bool CheckResult { get; private set; }

        /// <summary>
        /// Contains the error message if check failed
        /// </summary>
        public string ErrorMessage { get; private set; }

        public virtual bool InitializeAttributesReader(ITableReader tr)
        {
            return Initialize(tr);
        }

        public abstract void PreapareAttributesRow(ITableRow row);

        public bool Check()
        {
            string errorMessage;
            CheckResult = InternalCheck(out errorMessage);
            ErrorMessage = errorMessage;
            return CheckResult;
        }

        protected virtual bool InternalCheck(out string errorMessage)
        {
            errorMessage = string.Empty;
            // A missing column passes with no message; subclasses take a true result as nothing to
            // check and run their own checks otherwise.
            return CurrentColumnIndex < 0;
        }

        public virtual bool InitializeBaseTableReader(ITableReader baseTableReader)
        {
            return Initialize(baseTableReader);
        }

        public abstract void PreapareBaseTableRow(ITableRow row);

        private bool Initialize(ITableReader tableReader)
        {
            if (tableReader?.Columns != null)
            {
                // We need this to skip front columns
                tableReader.MoveNext();
                ITableRow firstRow = tableReader.Current;
                int? firstRowLength = firstRow?.ColumnValues?.Count();
                // Reset rewinds past the peeked row so the caller's row loop starts at the first
                // row.
                tableReader.Reset();
                // Example: 3 declared columns and a first row of 5 values give 2 front values;
                // with no first row the count is 0.
                FrontColumnCount = (firstRowLength ?? tableReader.Columns.Length) - tableReader.Columns.Length;

                int columnIndex = tableReader.Columns.ToList().FindIndex(col =>
                    col.DisplayName.Equals(ColumnName,
                        System.StringComparison.InvariantCultureIgnoreCase));

                // Continuing the example, a match at declared position 1 yields index 3; when
                // Columns is null the previous index is kept and returned.
                if (columnIndex < 0)
                    CurrentColumnIndex = columnIndex;
                else
                    CurrentColumnIndex = columnIndex + FrontColumnCount;
            }

            return CurrentColumnIndex >= 0;
        }
    }
}
