#region

using AxiomAPTAnalysisBL.Properties;
using DataAccess;
using System;
using System.Diagnostics;
using System.IO;

#endregion

namespace AxiomAPTAnalysisBL
{
    /// <summary>
    ///     Runs the analysis program that a job order (.APT2Input) names and follows it to its end.
    /// </summary>
    /// <remarks>
    /// <para>The program is the job order's <c>ParameterSet/@executableName</c> (a full path, see
    /// JobOrderHelper.ReadAptExecutableName). It is started, in its own folder, with the command line
    /// <c>--xml-file "&lt;job order path&gt;"</c>; it reads its parameters from that file
    /// (<c>Parameter/@name</c>, <c>@analysis</c>, <c>@currentValue</c>).</para>
    /// <para>What the program prints on standard output and standard error, one line at a time:</para>
    /// <list type="bullet">
    /// <item>A line containing "progress" (any case) is a progress line. Its sixth space-separated
    /// token is <c>key=NN</c> with NN the program's own progress from 0 to 100, for example
    /// <c>Progress: apt-genotype-axiom genotyping step 2/5 percent=40</c>
    /// (InterpretWorkflowProgress.ParseProgressString).</item>
    /// <item>Any other line containing Resources.APTFatalError ("FATAL ERROR") is a fatal error: it
    /// becomes the workflow message, the program is stopped and the run fails.</item>
    /// <item>Any other non-empty line becomes the workflow message.</item>
    /// </list>
    /// <para>Every line is written to the log file. Exit code 0 means success, anything else a
    /// failure. When the workflow is cancelling, the program is stopped and the run returns
    /// CanceledByUser.</para>
    /// <para>Progress: with a callback, the callback gets (0, true) when the program starts and then
    /// the program's own progress as a fraction (0 to 1). Without one, the workflow's Progress is
    /// set from the progress at the start plus the share that InterpretWorkflowProgress gives the
    /// current step, and on success the step's end progress is set.</para>
    /// </remarks>
    internal class ExecuteAPT2Analysis
    {
        /// <summary>
        /// The workflow step this run belongs to; it picks the progress weights.
        /// </summary>
        public InterpretWorkflowProgress.WorkflowStepEnum CurWorkflowStep { get; set; }

        public ExecutionStatus RunAnalysis(IWorkflowInfo workflow, string jobOrderFile, string aptLogFilePath, Action<double, bool> progressCallback)
        {
            // A cancellation requested before start returns without launching the program.
            if (workflow.IsCancelling)
            {
                return ExecutionStatus.CanceledByUser;
            }

            Stopwatch stopWatch = Stopwatch.StartNew();
            string aptExeName = null;
            ExecutionStatus result;
            try
            {
                aptExeName = JobOrderHelper.ReadAptExecutableName(jobOrderFile);
                if (string.IsNullOrEmpty(aptExeName) || !File.Exists(aptExeName))
                {
                    workflow.Message = "Algorithm '" + aptExeName + "' is missing.";
                    JobOrderHelper.LogToFile(workflow.Message);
                    return ExecutionStatus.Failed;
                }

                result = Run(workflow, aptExeName, jobOrderFile, aptLogFilePath, progressCallback);
            }
            catch (Exception ex)
            {
                workflow.Message = ex.Message;
                JobOrderHelper.LogToFile(ex.Message);
                result = ExecutionStatus.Failed;
            }
            finally
            {
                try
                {
                    // The elapsed time is formatted as days, hours, minutes and seconds, for
                    // example 0d:1h:5m:30s.
                    string answer = stopWatch.Elapsed.ToString(@"d\d\:h\h\:m\m\:s\s");
                    JobOrderHelper.LogToFile("###Execution Time " + Path.GetFileNameWithoutExtension(aptExeName ?? string.Empty) + " " + answer);
                }
                catch { }
            }
            return result;
        }

        private ExecutionStatus Run(IWorkflowInfo workflow, string aptExeName, string jobOrderFile, string aptLogFilePath, Action<double, bool> progressCallback)
        {
            string exeFileName = Path.GetFileName(aptExeName);
            double oldPercent = workflow.Progress;
            bool fatalError = false;

            var startInfo = new ProcessStartInfo(aptExeName)
            {
                WorkingDirectory = Path.GetDirectoryName(aptExeName) ?? string.Empty
            };
            startInfo.ArgumentList.Add("--xml-file");
            startInfo.ArgumentList.Add(jobOrderFile);

            StreamWriter log = null;
            try
            {
                if (!string.IsNullOrEmpty(aptLogFilePath))
                {
                    string logDir = Path.GetDirectoryName(aptLogFilePath);
                    if (!string.IsNullOrEmpty(logDir))
                    {
                        Directory.CreateDirectory(logDir);
                    }
                    log = new StreamWriter(aptLogFilePath, false);
                }

                JobOrderHelper.LogToFile("Starting " + aptExeName + " --xml-file " + jobOrderFile);
                bool cancelled;
                int exitCode = ProcessRunner.Run(startInfo, () => workflow.IsCancelling, line => log?.WriteLine(line), line =>
                {
                    // Progress lines are never treated as fatal, even if they contain the fatal
                    // error text.
                    if (line.IndexOf("progress", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        ReportProgress(workflow, line, exeFileName, oldPercent, progressCallback);
                    }
                    else if (line.Contains(Resources.APTFatalError))
                    {
                        fatalError = true;
                        workflow.Message = line;
                        JobOrderHelper.LogToFile("--Algorithm ERROR " + line);
                        JobOrderHelper.LogToAxiomWorkflowLogFile("--Algorithm ERROR " + line);
                        return false;
                    }
                    else
                    {
                        workflow.Message = line;
                    }
                    return true;
                }, () => progressCallback?.Invoke(0, true), out cancelled);
                log?.WriteLine("Exit code: " + exitCode);

                if (cancelled || workflow.IsCancelling)
                {
                    return ExecutionStatus.CanceledByUser;
                }
                if (fatalError)
                {
                    return ExecutionStatus.Failed;
                }
                if (exitCode != 0)
                {
                    JobOrderHelper.LogToFile(exeFileName + " exited with code " + exitCode);
                    return ExecutionStatus.Failed;
                }

                if (progressCallback == null)
                {
                    InterpretWorkflowProgress.SetEndProgress(workflow, exeFileName, CurWorkflowStep, oldPercent);
                }
                return ExecutionStatus.Success;
            }
            finally
            {
                log?.Dispose();
            }
        }

        private void ReportProgress(IWorkflowInfo workflow, string line, string exeFileName, double oldPercent, Action<double, bool> progressCallback)
        {
            if (progressCallback != null)
            {
                progressCallback(InterpretWorkflowProgress.ParseProgressString(line) / 100.0, false);
                return;
            }
            // GetProgressPercent gives the step's share on a 0-100 scale.
            workflow.Progress = oldPercent + InterpretWorkflowProgress.GetProgressPercent(workflow, line, exeFileName, CurWorkflowStep) / 100.0;
        }
    }
}
