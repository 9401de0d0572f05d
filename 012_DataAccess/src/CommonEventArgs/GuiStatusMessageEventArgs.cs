/*
 * Event data holding one settable text message; omitting the constructor argument gives an empty
 * string.
 */
using System;

namespace DataAccess.CommonEventArgs
{
    public class GuiStatusMessageEventArgs : EventArgs
    {

        public GuiStatusMessageEventArgs(string message = "")
        {
            Message = message;
        }


        public string Message { get; set; }

    }
}
