using System;

namespace DataAccess.CommonEventArgs
{
    /// <summary>
    /// Raised when a job starts reporting progress.
    /// </summary>
    public class ProgressStartEventArgs : EventArgs
    {
        public ProgressStartEventArgs(string message = "")
        {
            Message = message;
        }

        public string Message { get; set; }
    }
}
