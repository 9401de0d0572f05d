/*
 * Base for pipeline actions. It holds the workflow and a step weight, and turns each action's own
 * progress, a fraction from 0 to 1, into weighted increments on the workflow's overall progress.
 * It also offers messaging to the log and workflow, and a write/read round trip for cel list files
 * with a one-line header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AGATHA.Pipeline;
using DataAccess;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows
{
    public abstract class PipelineActionBase<TContext> : IPipelineAction<TContext> where TContext : IContext
    {
        protected double _stepWeight;
        protected readonly IWorkflowInfo _workflow;
        private readonly Action<double> _addProgress;
        private double _actionProgress;
        private double _aptBaseProgress;

        protected PipelineActionBase(IWorkflowInfo workflow, double stepWeight, Action<double> addProgress)
        {
            _stepWeight = stepWeight;
            _workflow = workflow;
            // Without a callback, progress is added directly to the workflow's Progress.
            _addProgress = addProgress ?? (p => _workflow.Progress += p);
            _actionProgress = 0;
        }

        public abstract string Name { get; }

        public abstract void Execute(TContext request);

        protected void AddMessage(string errStr)
        {
            JobOrderHelper.LogToFile(errStr);
            _workflow.Message = errStr;
        }

        /// <summary>
        /// Tracks progress within this action and forwards it scaled by the step weight, e.g. with
        /// weight 0.2, AddProgress(0.5) adds 0.1 to the workflow. An increment that would push the
        /// action past 1 is dropped whole rather than clipped, and negative increments pass.
        /// </summary>
        protected void AddProgress(double progress)
        {
            if (_actionProgress + progress > 1)
                return;

            _actionProgress += progress;
            _addProgress(progress * _stepWeight);
        }

        /// <summary>
        /// Turns an absolute fraction into a delta, e.g. at 0.5, SetProgress(0.8) adds 0.3, which
        /// is 0.06 on the workflow at weight 0.2.
        /// </summary>
        protected void SetProgress(double progress)
        {
            AddProgress(progress - _actionProgress);
        }

        /// <summary>
        /// APT reports progress for its own run. The start call records the action's progress so
        /// far as a base and adds the first value, and later calls set base plus the APT value,
        /// e.g. base 0.4 with APT at 0.3 sets 0.7.
        /// </summary>
        protected void ProcessAptProgress(double progress, bool aptStepStart = false)
        {
            if (aptStepStart)
            {
                _aptBaseProgress = _actionProgress;
                AddProgress(progress);
                return;
            }

            SetProgress(_aptBaseProgress + progress);
        }

        /// <summary>
        /// Drops the first line, which is the header CreateCelsTxtFile writes.
        /// </summary>
        protected List<string> ReadCelListWithHeader(string celsTxtFile)
        {
            return File.ReadAllLines(celsTxtFile).Skip(1).ToList();
        }

        /// <summary>
        /// Writes a "cel_files" header and then one cel per line, overwriting any existing file. A
        /// write error is only logged, and the path is returned either way.
        /// </summary>
        protected string CreateCelsTxtFile(List<string> celList, string celsTxtFile)
        {
            try
            {
                using (var writer = new StreamWriter(celsTxtFile, false))
                {
                    writer.WriteLine("cel_files");
                    foreach (var cel in celList)
                    {
                        writer.WriteLine(cel);
                    }
                }
            }
            catch (Exception ex)
            {
                JobOrderHelper.LogToFile(ex.Message);
            }

            return celsTxtFile;
        }
    }
}
