#region

using DataAccess.CommonEventArgs.EventHandlers;
using System.Data.SQLite;

#endregion

namespace DataAccess
{
    /// <summary>
    /// An APT2 engine handles running the APT process
    /// </summary>
    public interface IAPT2EngineHandler
    {
        /// <summary>
        /// Flag that if set true, stops the APT2 processesing
        /// </summary>
        bool Cancel { get; set; }

        /// <summary>
        /// The official APTCommon progress changed event.
        /// </summary>
        event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// The official APTCommon progress start event.
        /// </summary>
        event ProgressStartEventHandler ProgressStart;

        /// <summary>
        /// The official APTCommon progress end event.
        /// </summary>
        event ProgressEndEventHandler ProgressEnd;

        /// <summary>
        /// The official GUI message event.
        /// </summary>
        event GuiStatusMessageEventHandler GuiStatusMessage;

        /// <summary>
        /// The official log message event.
        /// </summary>
        event LogStatusMessageEventHandler LogStatusMessage;

        /// <summary>
        /// The official log error event.
        /// </summary>
        event ErrorStatusMessageEventHandler ErrorStatusMessage;


        /// <summary>
        /// Runs the APT2 machine with the given arguments
        /// </summary>
        /// <param name="exePath">The exe filenameh and path that we call the APT2 machine with</param>
        /// <param name="cmdLineArguments">the command line arguments</param>
        /// <param name="displayWarnings">A flag that indicates if warnings will be displayed</param>
        /// <returns>status based on what has happened.</returns>
        ExecutionStatus RunApt2Exe(string exePath,string cmdLineArguments, bool displayWarnings = true);

    }

}
