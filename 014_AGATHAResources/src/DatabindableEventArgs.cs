using System;

namespace AGATHA_Resources
{
    /// <summary>
    /// Event data carrying one object, e.g. the row or workflow an event is about.
    /// </summary>
    public class DatabindableEventArgs : EventArgs
    {
        public static new readonly DatabindableEventArgs Empty = new DatabindableEventArgs(null);

        public DatabindableEventArgs(object content)
        {
            Content = content;
        }

        public object Content { get; }
    }
}
