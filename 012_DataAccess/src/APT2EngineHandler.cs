#region

using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using DataAccess.CommonEventArgs;
using DataAccess.CommonEventArgs.EventHandlers;

#endregion

namespace DataAccess
{
    /// <summary>
    /// Runs an analysis executable with a command line (apt-format-result, ps-bac, the allele
    /// translation program) and follows it to its end.
    /// </summary>
    /// <remarks>
    /// The executable path may come quoted. What the program prints, one line at a time:
    /// a line containing "progress" (any case) whose space-separated tokens end in
    /// <c>key=NN</c> (NN from 0 to 100) raises ProgressChanged; a line containing "FATAL ERROR" or
    /// starting with "ERROR" raises ErrorStatusMessage and the run fails; a line containing
    /// "WARNING" raises GuiStatusMessage only when warnings are displayed; any other line raises
    /// GuiStatusMessage. Every line raises LogStatusMessage. Exit code 0 means success; setting
    /// Cancel stops the program and the run returns CanceledByUser.
    /// </remarks>
    public class APT2EngineHandler : IAPT2EngineHandler
    {
        private const string FatalError = "FATAL ERROR";

        private static readonly Regex ProgressValueRegex = new Regex(@"=(?<value>\d+(\.\d+)?)\s*$", RegexOptions.Compiled);

        private volatile bool _cancel;

        /// <inheritdoc />
        public bool Cancel
        {
            get { return _cancel; }
            set { _cancel = value; }
        }

        /// <inheritdoc />
        public event ProgressChangedEventHandler ProgressChanged;

        /// <inheritdoc />
        public event ProgressStartEventHandler ProgressStart;

        /// <inheritdoc />
        public event ProgressEndEventHandler ProgressEnd;

        /// <inheritdoc />
        public event GuiStatusMessageEventHandler GuiStatusMessage;

        /// <inheritdoc />
        public event LogStatusMessageEventHandler LogStatusMessage;

        /// <inheritdoc />
        public event ErrorStatusMessageEventHandler ErrorStatusMessage;

        /// <inheritdoc />
        public ExecutionStatus RunApt2Exe(string exePath, string cmdLineArguments, bool displayWarnings = true)
        {
            string exe = (exePath ?? string.Empty).Trim().Trim('"');
            string exeFileName = Path.GetFileName(exe);
            bool fatalError = false;
            bool started = false;

            var startInfo = new ProcessStartInfo(exe, cmdLineArguments ?? string.Empty)
            {
                WorkingDirectory = Path.GetDirectoryName(exe) ?? string.Empty
            };

            try
            {
                bool cancelled;
                int exitCode = ProcessRunner.Run(startInfo, () => Cancel,
                    line => LogStatusMessage?.Invoke(this, new LogStatusMessageEventArgs(line)), line =>
                    {
                        if (line.IndexOf("progress", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            Match match = ProgressValueRegex.Match(line);
                            if (match.Success)
                            {
                                double percent = double.Parse(match.Groups["value"].Value, CultureInfo.InvariantCulture);
                                ProgressChanged?.Invoke(this, new ProgressEventArgs(Math.Min(1.0, percent / 100.0), line));
                            }
                        }
                        else if (line.Contains(FatalError) || line.TrimStart().StartsWith("ERROR", StringComparison.Ordinal))
                        {
                            fatalError = true;
                            ErrorStatusMessage?.Invoke(this, new ErrorStatusMessageEventArgs(line));
                            return false;
                        }
                        else if (line.IndexOf("WARNING", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            if (displayWarnings)
                                GuiStatusMessage?.Invoke(this, new GuiStatusMessageEventArgs(line));
                        }
                        else
                        {
                            GuiStatusMessage?.Invoke(this, new GuiStatusMessageEventArgs(line));
                        }
                        return true;
                    }, () =>
                    {
                        started = true;
                        ProgressStart?.Invoke(this, new ProgressStartEventArgs(exeFileName));
                    }, out cancelled);

                if (cancelled || Cancel)
                    return ExecutionStatus.CanceledByUser;
                if (fatalError)
                    return ExecutionStatus.Failed;
                if (exitCode != 0)
                {
                    ErrorStatusMessage?.Invoke(this, new ErrorStatusMessageEventArgs(exeFileName + " exited with code " + exitCode + "."));
                    return ExecutionStatus.Failed;
                }
                return ExecutionStatus.Success;
            }
            catch (Exception ex) when (!started)
            {
                ErrorStatusMessage?.Invoke(this, new ErrorStatusMessageEventArgs(exeFileName + " could not be started: " + ex.Message));
                return ExecutionStatus.Failed;
            }
            finally
            {
                if (started)
                    ProgressEnd?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
