using System;

namespace DataAccess.CommonEventArgs
{
    /// <summary>
    /// Progress of a running job: Progress is the done fraction from 0 to 1, Status the text that
    /// goes with it.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(double progress, string status = "")
        {
            Progress = progress;
            Status = status;
        }

        public double Progress { get; set; }

        public string Status { get; set; }
    }
}
