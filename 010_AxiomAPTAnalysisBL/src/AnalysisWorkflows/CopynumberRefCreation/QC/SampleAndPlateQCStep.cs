/*
 * Runs sample and plate QC in a fixed order: the genotyping QC run, dish QC, genotyping call rate
 * QC, then plate QC. All sub-steps share one QCResultsInfo and the same CEL list instance. Failing
 * samples are removed from that list after dish QC and after call rate QC, so each later sub-step
 * sees only the remaining samples. If no sub-step terminates the context, the step writes the
 * plate and sample summaries and the passed CEL list file, and hands the results to the context.
 */
using DataAccess;
using System;
using System.Collections.Generic;
using System.IO;
using DataAccess.Services;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.QC
{
    public class SampleAndPlateQCStep : RefPipelineAction
    {
        /// <summary>
        /// Progress weights for the four sub-steps, in the order they run.
        /// </summary>
        private readonly Tuple<double, double, double, double> _subStepsWeights;
        private List<string> _curCelsList;

        private Dictionary<string, string> _celToBarcodeMap;
        private RunGenoQCSubStep _runGenoQCSubStep;

        private QCResultsInfo _QCResultsInfo = new QCResultsInfo();
        #region PipelineAction methods

        public SampleAndPlateQCStep(IWorkflowInfo workflow, double stepWeight, 
            Tuple<double, double, double, double> subStepsWeights) : base(workflow, stepWeight, null)
        {
            _subStepsWeights = subStepsWeights;
        }

        public override string Name
        {
            get
            {
                return "Sample and plate QC";
            }
        }
        public override void Execute(ICopynumberRefCreationContext context)
        {
            // Sub-steps report progress only when this step has a positive weight; otherwise they
            // receive null.
            Action<double> setSubProgress = _stepWeight > 0 ?
                (Action<double>)AddProgress : null;
            var analysisResult = ((IAnalysisWorkflowContext)context).AnalysisResult;

            // Also fills _celToBarcodeMap through the out parameter, which plate QC and the
            // summaries use later.
            IDictionary<string, PlateQCInfo> plateQcMap = WorkflowHelper.CreatePlatebarcodeToSamplesInfoMap(_workflow.GetSampleInfos(), out _celToBarcodeMap);
            List<string> inputCelList = _workflow.GetCelFileList();
            string inputCelFileWithPlateId = Path.Combine(_workflow.OutputPath, "QC", Constants.OUT_CEL_FILE_PLATE_ID);
            // This list instance is passed to every sub-step and is shortened as samples fail.
            _curCelsList = ReadCelListWithHeader(inputCelFileWithPlateId);
            // A copy taken before any removal; the summaries use its count as the number of
            // samples passing identification.
            List<string> origListCels = new List<string>(_curCelsList);
            // geno qc
            _runGenoQCSubStep = new RunGenoQCSubStep(_curCelsList, _workflow, _subStepsWeights.Item1, setSubProgress);
            _runGenoQCSubStep.Execute(context);
            if (context.Terminated)
            {
                return;
            }
            List<Threshold> ThresholdConfigurationsList = ConfigurationInfoHelper.ReadThresholdConfigurationInformationSampleQc(_workflow);
            //apply dish qc
            new ApplyDishQCSubStep(_curCelsList, _workflow, analysisResult,
                ThresholdConfigurationsList,
                _QCResultsInfo,
                _subStepsWeights.Item2, setSubProgress).Execute(context);
            if (context.Terminated)
            {
                return;
            }
            foreach (KeyValuePair<string, float> item in _QCResultsInfo.FailedDishQCFiles)
            {


                // Removes by file name, ignoring case; a key with no match leaves the list as it
                // was.
                _curCelsList.Remove(_curCelsList.Find(x => Path.GetFileName(x).Equals(item.Key, StringComparison.OrdinalIgnoreCase)));
            }

            // genotyping qc and apply qc
            new SampleQCGenotypingSubStep(_curCelsList, _workflow, analysisResult, ThresholdConfigurationsList,
                _QCResultsInfo, _subStepsWeights.Item3, setSubProgress).Execute(context);
            if (context.Terminated)
            {
                return;
            }
            foreach (KeyValuePair<string, float> item in _QCResultsInfo.FailedQCCallRateFiles)
            {


                _curCelsList.Remove(_curCelsList.Find(x => Path.GetFileName(x).Equals(item.Key, StringComparison.OrdinalIgnoreCase)));
            }

            // Plate QC removes failing plates' samples from the same list in place.
            new PlateQCSubStep(_curCelsList, _workflow, ThresholdConfigurationsList,
                plateQcMap, _celToBarcodeMap, _QCResultsInfo, _subStepsWeights.Item4, setSubProgress).Execute(context);
            if (context.Terminated)
            {
                return;
            }

            string qcSummaryDirectory = _workflow.OutputPath;
            WorkflowHelper.LogPlateQc(_workflow, plateQcMap, qcSummaryDirectory, _curCelsList, _QCResultsInfo.PercentOKSamplesWarningPlates, ThresholdConfigurationsList);
            WorkflowHelper.CreatePlateQcSummaryFile(_workflow, plateQcMap, _workflow.OutputPath, ThresholdConfigurationsList);
            // Only the initial_copynumber_ref_creation workflow uses the labels that mention
            // identification.
            bool useIdentifiedLabel = _workflow.WorkflowMode.WorkflowName.Equals("initial_copynumber_ref_creation", StringComparison.OrdinalIgnoreCase);
            QCSummaryHelper.CreateSampleQCSummaryFile(qcSummaryDirectory, origListCels, _celToBarcodeMap, _QCResultsInfo, inputCelList,
                useIdentifiedLabel);
            QCSummaryHelper.AddSampleQCSummaryToAxiomWorkflowLogFile(qcSummaryDirectory, origListCels, _celToBarcodeMap, _QCResultsInfo,
                useIdentifiedLabel);
            // The written list holds only the samples that survived every QC stage.
            CreateCelsTxtFile(_curCelsList, Path.Combine(qcSummaryDirectory,
               "QC\\passed_QC_cel_files.txt"));
            context.QCResultsInfo = _QCResultsInfo;
            _workflow.Message = "Completed Sample and Plate QC.";
            JobOrderHelper.LogToFile("Completed Sample and Plate QC.");
            SetProgress(1);

        }
        #endregion
    }
}
