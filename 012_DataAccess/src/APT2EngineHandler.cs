#region

using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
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
        private const int PollIntervalMs = 200;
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
            bool cancelled = false;

            var startInfo = new ProcessStartInfo(exe, cmdLineArguments ?? string.Empty)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true,
                WorkingDirectory = Path.GetDirectoryName(exe) ?? string.Empty
            };

            var lines = new BlockingCollection<string>();
            int openStreams = 2;
            DataReceivedEventHandler onData = (sender, e) =>
            {
                if (e.Data != null)
                {
                    lines.Add(e.Data);
                }
                else if (Interlocked.Decrement(ref openStreams) == 0)
                {
                    lines.CompleteAdding();
                }
            };

            using (var process = new Process { StartInfo = startInfo })
            {
                process.OutputDataReceived += onData;
                process.ErrorDataReceived += onData;
                try
                {
                    process.Start();
                }
                catch (Exception ex)
                {
                    ErrorStatusMessage?.Invoke(this, new ErrorStatusMessageEventArgs(exeFileName + " could not be started: " + ex.Message));
                    return ExecutionStatus.Failed;
                }
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                ProgressStart?.Invoke(this, new ProgressStartEventArgs(exeFileName));

                try
                {
                    while (!lines.IsCompleted)
                    {
                        if (!cancelled && Cancel)
                        {
                            cancelled = true;
                            Stop(process);
                        }

                        string line;
                        if (!lines.TryTake(out line, PollIntervalMs))
                            continue;

                        LogStatusMessage?.Invoke(this, new LogStatusMessageEventArgs(line));
                        if (fatalError || cancelled || string.IsNullOrWhiteSpace(line))
                            continue;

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
                            Stop(process);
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
                    }

                    process.WaitForExit();
                    if (cancelled || Cancel)
                        return ExecutionStatus.CanceledByUser;
                    if (fatalError)
                        return ExecutionStatus.Failed;
                    if (process.ExitCode != 0)
                    {
                        ErrorStatusMessage?.Invoke(this, new ErrorStatusMessageEventArgs(exeFileName + " exited with code " + process.ExitCode + "."));
                        return ExecutionStatus.Failed;
                    }
                    return ExecutionStatus.Success;
                }
                finally
                {
                    ProgressEnd?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private static void Stop(Process process)
        {
            try
            {
                if (!process.HasExited)
                    process.Kill(true);
            }
            catch (InvalidOperationException)
            {
                // The program ended on its own in the meantime.
            }
        }
    }
}
