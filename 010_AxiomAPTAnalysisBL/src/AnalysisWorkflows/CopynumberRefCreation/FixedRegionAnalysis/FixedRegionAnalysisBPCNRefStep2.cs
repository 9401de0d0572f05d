/*
 * Runs the fixed-region check against an existing custom reference, using probeset summarisation
 * outputs already present in the source batch's CNData folder. It loads the QC-passed CEL list and
 * terminates the workflow when that list is empty. It then runs a copy-number reference check,
 * followed by the fixed-region performance metrics sub-step. After each sub-step, a terminated
 * context ends the step early.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.RefCheckStep;
using DataAccess;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.FixedRegionAnalysis
{
    internal class FixedRegionAnalysisBPCNRefStep2 : RefPipelineAction
    {
        /// <summary>
        /// Item1 weights the reference check sub-step and Item2 the performance metrics sub-step.
        /// </summary>
        private readonly Tuple<double, double> _subStepsWeights;
        private List<string> _curCelsList;

        public FixedRegionAnalysisBPCNRefStep2(IWorkflowInfo workflow, double stepWeight, Tuple<double, double> subStepsWeights)
            :
            base(workflow, stepWeight, null)
        {
            _subStepsWeights = subStepsWeights;
        }
        public override string Name { get { return "Bootstrap set of samples that are normal for each region"; } }

        public override void Execute(ICopynumberRefCreationContext context)
        {
            // A progress callback is passed to sub-steps only when this step carries positive
            // weight; otherwise they receive null.
            Action<double> setProgress = (_stepWeight > 0) ? AddProgress : null;
            var celsListFile = Path.Combine(_workflow.OutputPath, @"QC\passed_QC_cel_files.txt");
            _curCelsList = ReadCelListWithHeader(celsListFile);

            if (_curCelsList.Count <= 0)
            {
                JobOrderHelper.LogToFile(Properties.Resources.ErrAllCelsFailed);
                AddMessage("Error running fixed region analysis for Best Practices Reference Creation workflow. Cel list is empty");
                context.Terminate(Properties.Resources.ErrAllCelsFailed);
                return;
            }

            var reportFile = Path.Combine(_workflow.SourceBatch, @"CNData\ProbeSetSummarisation.report.txt");
            var a5File = Path.Combine(_workflow.SourceBatch, @"CNData\ProbeSetSummarisation.summary.a5");
            // The reference is looked up in the library's custom folder by the workflow's
            // reference name.
            var referenceFile = Path.Combine(_workflow.LibraryPath, @"custom", _workflow.ReferenceName);

            CopynumberRefCheckSubStep copynumberRefCheckSubStep = new CopynumberRefCheckSubStep(_curCelsList, reportFile, a5File, referenceFile, true, _workflow, _subStepsWeights.Item1, setProgress);
            copynumberRefCheckSubStep.Execute(context);
            if (context.Terminated) return;

            // Passes true where FixedRegionAnalysisStep passes the WriteQC setting from the
            // context.
            FixedRegionPerformanceMetricsSubStep fixedRegionPerformanceMetricsSubStep = new FixedRegionPerformanceMetricsSubStep(_workflow, _subStepsWeights.Item2, true, setProgress);
            fixedRegionPerformanceMetricsSubStep.Execute(context);
            if (context.Terminated) return;
        }
    }
}
