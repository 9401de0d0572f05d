using System;

namespace DataAccess.CommonEventArgs
{
    /// <summary>
    /// Error text reported by a running job.
    /// </summary>
    public class ErrorStatusMessageEventArgs : EventArgs
    {
        public ErrorStatusMessageEventArgs(string message = "")
        {
            Message = message;
        }

        public string Message { get; set; }
    }
}
