using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace DataAccess
{
    /// <summary>
    /// Runs an outside program and reads what it prints, output and error alike, one line at a
    /// time until it ends. APT2EngineHandler and 010's ExecuteAPT2Analysis run the analysis
    /// programs through it.
    /// </summary>
    public static class ProcessRunner
    {
        /// <summary>
        /// How often the run looks for output and for a cancel request, in milliseconds.
        /// </summary>
        private const int PollIntervalMs = 200;

        /// <summary>
        /// Starts the program and waits for its end. Every line it prints goes to
        /// <paramref name="onEveryLine"/>; a non-empty line also goes to <paramref name="onLine"/>
        /// until the program is stopped, which happens (with its child processes) when
        /// <paramref name="isCancelling"/> answers true or <paramref name="onLine"/> returns false.
        /// <paramref name="onStarted"/> is called once the program runs; an exception from starting
        /// it is thrown before that.
        /// </summary>
        /// <returns>The program's exit code.</returns>
        public static int Run(ProcessStartInfo startInfo, Func<bool> isCancelling, Action<string> onEveryLine,
            Func<string, bool> onLine, Action onStarted, out bool cancelled)
        {
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.CreateNoWindow = true;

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

            cancelled = false;
            bool stopped = false;
            using (var process = new Process { StartInfo = startInfo })
            {
                process.OutputDataReceived += onData;
                process.ErrorDataReceived += onData;
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                onStarted?.Invoke();

                while (!lines.IsCompleted)
                {
                    if (!cancelled && isCancelling())
                    {
                        cancelled = true;
                        Stop(process);
                    }

                    string line;
                    if (!lines.TryTake(out line, PollIntervalMs))
                    {
                        continue;
                    }

                    onEveryLine?.Invoke(line);
                    if (stopped || cancelled || string.IsNullOrWhiteSpace(line))
                    {
                        continue;
                    }
                    if (!onLine(line))
                    {
                        stopped = true;
                        Stop(process);
                    }
                }

                process.WaitForExit();
                return process.ExitCode;
            }
        }

        private static void Stop(Process process)
        {
            try
            {
                if (!process.HasExited)
                {
                    process.Kill(true);
                }
            }
            catch (InvalidOperationException)
            {
                // The program ended on its own in the meantime.
            }
        }
    }
}
