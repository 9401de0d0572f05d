/*
 * Event data carrying one settable text message, which stays empty unless a message is passed in.
 */
using System;

namespace DataAccess.CommonEventArgs
{
    public class LogStatusMessageEventArgs : EventArgs
    {

        public LogStatusMessageEventArgs(string message = "")
        {
            Message = message;
        }
        

        public string Message { get; set; }

    }
}
