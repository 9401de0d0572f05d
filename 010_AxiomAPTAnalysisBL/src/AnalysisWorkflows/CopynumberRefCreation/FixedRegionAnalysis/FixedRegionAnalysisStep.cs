/*
 * Runs fixed-region analysis end to end on the QC-passed CEL list, and terminates the workflow
 * when that list is empty. A signature SNP reference check runs first. Its probeset summarisation
 * report and A5 outputs then feed the copy-number reference check, and fixed-region performance
 * metrics run last. Each sub-step takes one of three progress weights, and a terminated context
 * after any of them ends the step before progress is set to 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.FullRefCreation;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.RefCheckStep;
using DataAccess;
using DataAccess.Interfaces;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.FixedRegionAnalysis
{
    internal class FixedRegionAnalysisStep : RefPipelineAction
    {
        /// <summary>
        /// Weights in execution order: signature SNP check, copy-number check, performance metrics.
        /// </summary>
        private readonly Tuple<double, double, double> _subStepsWeights;
        private List<string> _curCelsList;

        public FixedRegionAnalysisStep(IWorkflowInfo workflow, double stepWeight, Tuple<double, double, double> subStepsWeights)
            :
                base(workflow, stepWeight, null)
        {
            _subStepsWeights = subStepsWeights;
        }

        public override string Name { get { return "Bootstrap set of samples that are normal for each region"; } }

        public override void Execute(ICopynumberRefCreationContext context)
        {
            Action<double> setProgress = (_stepWeight > 0) ? AddProgress : null;
            var celsListFile = Path.Combine(_workflow.OutputPath, @"QC\passed_QC_cel_files.txt");
            _curCelsList = ReadCelListWithHeader(celsListFile);
            if (_curCelsList.Count <= 0)
            {
                JobOrderHelper.LogToFile(Properties.Resources.ErrAllCelsFailed);
                AddMessage("Error running temp ref creation. Cel list is empty");
                context.Terminate(Properties.Resources.ErrAllCelsFailed);
                return;
            }

            SignatureSnpRefCheckSubStep signatureSnpRefCheckSubStep = new SignatureSnpRefCheckSubStep(_curCelsList,
                _workflow, _subStepsWeights.Item1, setProgress);
            signatureSnpRefCheckSubStep.Execute(context);
            if (context.Terminated) return;

            // The name match ignores case. The expression is null when there is no analysis config
            // step or no such entry, and the null is passed on unchanged.
            var referenceFile = context.GetAnalysisConfigStep()?.AnalysisFiles.FirstOrDefault(a => a.Name.Equals("reference-file", StringComparison.OrdinalIgnoreCase))
                ?.FileName;
            // Passes false in the flag position where FixedRegionAnalysisBPCNRefStep2 passes true.
            CopynumberRefCheckSubStep copynumberRefCheckSubStep = new CopynumberRefCheckSubStep(_curCelsList, signatureSnpRefCheckSubStep.PsSummarisationReportFile, signatureSnpRefCheckSubStep.PsSummarisationA5File, referenceFile, false, _workflow,
                _subStepsWeights.Item2, setProgress);
            copynumberRefCheckSubStep.Execute(context);
            if (context.Terminated) return;

            FixedRegionPerformanceMetricsSubStep fixedRegionPerformanceMetricsSubStep = new FixedRegionPerformanceMetricsSubStep(_workflow, _subStepsWeights.Item3, context.FixedRegionPerformanceMetricsSettings.WriteQC, setProgress);
            fixedRegionPerformanceMetricsSubStep.Execute(context);
            if (context.Terminated) return;

            // Reached only when none of the three sub-steps terminated the context.
            SetProgress(1);
        }
    }

}
