/*
 * Delegate types for a job's events: progress start, change and end, and GUI, log and error status
 * messages.
 */
using System;

namespace DataAccess.CommonEventArgs.EventHandlers
{
    public delegate void ProgressChangedEventHandler(object sender, ProgressEventArgs e);

    public delegate void ProgressStartEventHandler(object sender, ProgressStartEventArgs e);

    /// <summary>
    /// Progress end carries no data of its own, so it takes plain EventArgs.
    /// </summary>
    public delegate void ProgressEndEventHandler(object sender, EventArgs e);

    public delegate void GuiStatusMessageEventHandler(object sender, GuiStatusMessageEventArgs e);

    public delegate void LogStatusMessageEventHandler(object sender, LogStatusMessageEventArgs e);

    public delegate void ErrorStatusMessageEventHandler(object sender, ErrorStatusMessageEventArgs e);
}
