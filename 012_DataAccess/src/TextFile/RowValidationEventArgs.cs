using System;

namespace DataAccess.TextFile
{
    public enum RowValidationSeverity
    {
        /// <summary>
        /// The row is read, but something in it is not as expected.
        /// </summary>
        Warning,

        /// <summary>
        /// The row cannot be used and is skipped.
        /// </summary>
        Error
    }

    public enum RowValidationErrorType
    {
        MissingID,
        WrongColumnCount
    }

    /// <summary>
    /// Describes a data row that failed validation while a text table was read. RowIndex counts
    /// the data lines of the file from 0.
    /// </summary>
    public class RowValidationEventArgs : EventArgs
    {
        public RowValidationEventArgs(int rowIndex, string id, RowValidationErrorType errorType, RowValidationSeverity severity)
        {
            RowIndex = rowIndex;
            ID = id;
            ErrorType = errorType;
            Severity = severity;
        }

        public int RowIndex { get; }

        public string ID { get; }

        public RowValidationErrorType ErrorType { get; }

        public RowValidationSeverity Severity { get; }
    }
}
