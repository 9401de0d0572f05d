#region


#endregion

namespace DataAccess
{
    /// <summary>
    /// Execution status for APT2 steps
    /// </summary>
    public enum ExecutionStatus
    {
        /// <summary>
        /// This means that there is no status.
        /// </summary>
        None = 0,
        /// <summary>
        /// The process has started.
        /// </summary>
        Started = 1,
        /// <summary>
        /// The process is running.
        /// </summary>
        InProcess = 2,
        /// <summary>
        /// The process has succeeded.
        /// </summary>
        Success = 3,
        /// <summary>
        /// The process has failed.
        /// </summary>
        Failed = 4,
        /// <summary>
        /// The process has been canceled by the user.
        /// </summary>
        CanceledByUser = 5,
        /// <summary>
        /// This batch/package has been deleted, it is typically used with progress change events.
        /// </summary>
        Deleted = 6,
        /// <summary>
        /// The process was terminated unexpectedly. We can restart the process.
        /// </summary>
        TerminatedUnexpectedly = 7,
        /// <summary>
        /// The process was terminated unexpectedly. We CANNOT restart the process.
        /// </summary>
        TerminatedUnexpectedlyNotRecoverable = 8
    }
}
