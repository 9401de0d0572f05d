using DataAccess;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.AutomatedQc.AdvancedPlateNormalization.PlateNormalizeSummarySignals
{
    /// <summary>
    /// Pipeline step that plate-normalizes the AxiomGT1 summary signals into the PlateNorm folder.
    /// If the tool reports the normalization was skipped, it sets SkipToStepF so the re-genotype
    /// and final classification steps are bypassed.
    /// </summary>
    public class PlateNormSummarySignalsAction : AutomatedQcPipelineAction
    {
        #region Overriden Methods
        public override string Name => "plate-normalize summary signals";

        public PlateNormSummarySignalsAction(IWorkflowInfo workflow, double stepWeight)
            : base(workflow, stepWeight)
        {

        }

        public override void Execute(IAutomatedQcContext request)
        {
            try
            {

                // copying Ps.Performance.txt file to be used by plate norm
                if (!CopyPsPerformanceFile(request.Workflow))
                {
                    // The copy must succeed before the tool runs, because the tool reads
                    // Ps.performance.txt.bak rather than the original file.
                    request.Terminate($"Error copying SNPolisher\\Ps.performance.txt");
                    return;
                }

                if (!RunPlateNormaSummarySignalsAlgorithm(request))
                {
                    // abort workflow!
                    request.Terminate($"Error running the {Name}");
                }
            }
            finally
            {
                SetProgress(1);
            }
        }
        #endregion

        #region Misc Methods
        /// <summary>
        /// Overwrites any earlier .bak. A missing source file makes the copy fail, and the step
        /// then terminates.
        /// </summary>
        private bool CopyPsPerformanceFile(IWorkflowInfo workflow)
        {
            var psPerformanceFile = System.IO.Path.Combine(workflow.OutputPath, @"SNPolisher\Ps.performance.txt");
            try
            {
                System.IO.File.Copy(psPerformanceFile, psPerformanceFile + ".bak", true);
            }
            catch (Exception ex)
            {
                JobOrderHelper.LogToFile(ex.Message);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Run the plate normalization summary algorithm.  
        /// </summary>
        private bool RunPlateNormaSummarySignalsAlgorithm(IAutomatedQcContext context)
        {
            var workflow = context.Workflow;

            // get application location
            string appLocationFileInfo = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            workflow.Message = "Running plate-normalize summary signals.";
            JobOrderHelper.LogToFile(workflow.Message);

            // Define job order files
            string run_SummaryStep_JobOrder = System.IO.Path.Combine(workflow.OutputPath, @"Temp", "PlateNorm_Summarization.APT2Input");
            string run_SummaryStep_LogFile = System.IO.Path.Combine(workflow.OutputPath, @"Logs\PlateNorm_Summarization.log");

            // Create the job order file for needed algorithms.
            List<KeyValuePair<string, string>> parameterList = ReadAnalysisConfigurationPlateNormSummarySignals(workflow);

            var createInputXmlSuccess = JobOrderHelper.CreateInputXmlFile(workflow, run_SummaryStep_JobOrder, parameterList, Path.Combine(appLocationFileInfo, Properties.Resources.AptSummaryPlateNormExe));
            if (!createInputXmlSuccess)
            {
                JobOrderHelper.LogToFile("Error - " + workflow.Message);
                return false;
            }

            // Execute the summary step.
            ExecuteAPT2Analysis executeAPTAnalysis = new ExecuteAPT2Analysis();
            // Progress is reported under the same step kind as the other plate-norm steps.
            executeAPTAnalysis.CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.copynumber_ref_file;

            // custom processing of the message (errors) that may get logged back from the APT execution.
            Action<WorkflowInfo> workflowMessageChanged = (wkf) => 
            {
                // this text comes from the APT if there is no metric data
                //   Skipping plate normalization: Adaptive Genotyping training probesets not found.\
                // or
                //   Skipping advanced plate normalization: No clusters passed the aggregate metric filter

                // the only solution to this is to skip to step f, as we're not using the SummarizationChrX and ChrY data
                // for regenotyping the signals (if we don't skip, we could just continue to use the non-plate-norm data)

                if (wkf.Message.Contains("Skipping plate normalization:") || wkf.Message.Contains("Skipping advanced plate normalization:"))
                {
                    // skip to the end, as we're not happy with this
                    context.SkipToStepF = true; 
                }
            };
            
            // execute and monitor workflow messages (if any)
            workflow.MessageChanged += workflowMessageChanged;
            // The handler is attached only for the duration of the run. If RunAnalysis throws, it
            // is never detached and stays subscribed to the workflow.
            var result = executeAPTAnalysis.RunAnalysis(workflow, run_SummaryStep_JobOrder, run_SummaryStep_LogFile, ProcessAptProgress);
            workflow.MessageChanged -= workflowMessageChanged;

            return result == ExecutionStatus.Success;
        }

        /// <summary>
        /// Returns the list of key/value pairs used to build apt2 xml file for the plate normalization step.
        /// </summary>
        /// <param name="workflow">WorkflowInfo object.</param>
        /// <returns></returns>
        public static List<KeyValuePair<string, string>> ReadAnalysisConfigurationPlateNormSummarySignals(IWorkflowInfo workflow)
        {
            List<KeyValuePair<string, string>> parameterList = new List<KeyValuePair<string, string>>();

            // input summary file
            // e.g. summarization/analysis-files/input-summary-file=.\AxiomGT1.summary.a5
            var summaryFilename = JobOrderHelper.FirstThatExists(new List<string>() { Path.Combine(workflow.OutputPath, "AxiomGT1.summary.txt"), Path.Combine(workflow.OutputPath, "AxiomGT1.summary.a5") });
            parameterList.AddParam("input-summary-file", summaryFilename);

            // $outDir explode on $outDir/AxiomGT1.report.txt -> plateids (and num unique)
            // e.g. summarization/analysis-files/plate-map-file=.\AxiomGT1.report.txt
            parameterList.AddParam("plate-map-file", Path.Combine(workflow.OutputPath, "AxiomGT1.report.txt"));

            // rare het was run: yes
            // e.g. cnrefcreation/analysis-files/rare-het-report-file=.\AxiomGT1.rare_het.report.txt
            var rareHetPath = Path.Combine(workflow.OutputPath, @"AxiomGT1.rare_het.report.txt");
            if (File.Exists(rareHetPath))
            {
                parameterList.AddParam("rare-het-report-file", rareHetPath);
            }

            // $outDir/SNPolisher/
            parameterList.AddParam("ps-performance-file", Path.Combine(workflow.OutputPath, @"SNPolisher\Ps.performance.txt.bak"));

            // Output folder for normalization
            // e.g. summarization/analysis-files/out-dir=PlateNorm
            parameterList.AddParam("out-dir", Path.Combine(workflow.OutputPath, "PlateNorm"));

            // output file prefix
            parameterList.AddParam("analysis-name", "PlateNorm");

            // add value if/when needed.
            var thresholdStep = workflow.GetThresholdConfig().Categories.FirstOrDefault(t => "multi_plate_norm".Equals(t.Name, StringComparison.OrdinalIgnoreCase));
            // min-plate-samples is passed only when the multi_plate_norm threshold is configured
            // and not empty.
            var minSamples = thresholdStep?.Thresholds.FirstOrDefault(t => t.Name.Equals("min-plate-samples", StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(minSamples?.Value))
            {
                // The value is parsed as a double using the current culture, then rounded to a
                // whole number. For example "12.6" becomes "13". A non-numeric value throws.
                parameterList.AddParam("min-plate-samples", Convert.ToDouble(minSamples.Value).ToString("F0"));
            }

            parameterList.AddParam("exclude-multisnp-biallele", "false");

            return parameterList;
        }
        #endregion
    }
}
