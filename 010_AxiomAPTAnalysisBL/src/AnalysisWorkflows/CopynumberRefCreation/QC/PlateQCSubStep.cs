/*
 * Runs plate-level QC. RunPlateQC first copies each sample's dish QC and call rate outcome from
 * the shared QCResultsInfo into the PlateQCInfo of the plate its file maps to, then has each plate
 * compute its average call rate and its percentage of OK samples. ApplyPlateQC then checks each
 * plate's average call rate against plate_qc_averagecallrate; a failing plate has all its samples
 * removed from the caller's list and recorded as failed average call rate. It also checks each
 * plate's OK-sample percentage against plate_qc_percentsamplespassed and collects the plate keys
 * that miss it as a warning. The list passed in is changed in place, and the plate map and results
 * object are shared with the calling step.
 */
using DataAccess;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.QC
{
    class PlateQCSubStep : RefPipelineAction
    {
        private List<Threshold> SampleQCThresholdConfigurationsList;
        /// <summary>
        /// Keyed by plate barcode.
        /// </summary>
        private IDictionary<string, PlateQCInfo> _plateQcMap;
        /// <summary>
        /// Maps a CEL file name to its plate barcode; RunPlateQC uses it to find each sample's
        /// plate.
        /// </summary>
        private Dictionary<string, string> _celToBarcodeMap;
        private readonly QCResultsInfo _results;

        /// <summary>
        /// The caller's list instance; failing plates' samples are removed from it directly.
        /// </summary>
        private List<string> _celsList;
        public PlateQCSubStep(List<string> celsList, IWorkflowInfo workflow, List<Threshold> sampleQCThresholdConfigurationsList,
            IDictionary<string, PlateQCInfo> plateQcMap, Dictionary<string, string> celToBarcodeMap,
        QCResultsInfo results, double stepWeight, Action<double> setProgress)
            : base(workflow, stepWeight, setProgress)
        {
            _celsList = celsList;
            SampleQCThresholdConfigurationsList = sampleQCThresholdConfigurationsList;
            _plateQcMap = plateQcMap;
            _celToBarcodeMap = celToBarcodeMap;
            _results = results;
        }
        #region PipelineAction methods
        public override string Name
        {
            get
            {
                return "Plate QC";
            }
        }

        public override void Execute(ICopynumberRefCreationContext request)
        {
            // There is no termination path here, because RunPlateQC logs and swallows its own
            // exceptions.
            ApplyPlateQC(_celsList);
        }

        #endregion

        /// <summary>
        /// Applys Plate QC
        /// </summary>
        /// <param name="celsList"></param>
        public void ApplyPlateQC(List<string> celsList)
        {
            JobOrderHelper.LogToFile("Calling Plate QC...... ");
            _workflow.Message = "Running Plate QC ..........";
            // This must run before the threshold loop, because it fills each plate's avgCallRate
            // and percentOKSamples.
            RunPlateQC(_celToBarcodeMap, _plateQcMap,
                _workflow.OutputPath);
            _workflow.Message = "Completed Plate QC.";
            float percentOKSamplesThreshold = 0;
            Threshold thresholdConfig = new Threshold();
            // This first lookup only seeds percentOKSamplesThreshold. It is looked up again for
            // every plate, and the last value read is the one quoted in the warning.
            WorkflowHelper.GetThresholdVal("plate_qc_percentsamplespassed", SampleQCThresholdConfigurationsList, out thresholdConfig, out percentOKSamplesThreshold);

            foreach (var plate in _plateQcMap)
            {
                float plateQC_AvgCallrateThreshold = 0;
                // Without a call rate threshold entry, the plate's pass state is not set at all.
                if (WorkflowHelper.GetThresholdVal("plate_qc_averagecallrate", SampleQCThresholdConfigurationsList, out thresholdConfig, out plateQC_AvgCallrateThreshold))
                {
                    // A plate whose average call rate is 0 is not compared and is marked passed.
                    if (plate.Value.avgCallRate != 0)
                    {
                        if (!DataComparison.CompareThreshold(plate.Value.avgCallRate, plateQC_AvgCallrateThreshold, thresholdConfig.Operand.ToString(), thresholdConfig.Min,
                        thresholdConfig.Max))
                        {
                            JobOrderHelper.LogToFile("--discard the whole plate " + plate.Key + "AvgCallRate " + plate.Value.avgCallRate.ToString());
                            foreach (string cel in plate.Value.inputCelList)
                            {
                                // Matches by file name, ignoring case. If nothing matches, Find
                                // returns null and Remove leaves the list as it was.
                                celsList.Remove(celsList.Find(x => Path.GetFileName(x).Equals(cel, StringComparison.OrdinalIgnoreCase)));

                                // Samples that already failed call rate or dish QC are not counted
                                // a second time as average call rate failures.
                                if (!_results.FailedQCCallRateFiles.ContainsKey(cel) && !_results.FailedDishQCFiles.ContainsKey(cel))
                                {
                                    _results.FailedAvgQCCallRateFiles.Add(cel, plate.Value.avgCallRate);
                                    plate.Value.SetfailedAvgCallRateInfo(cel, plate.Value.avgCallRate);
                                }
                            }
                            // The third argument is true only when the configured threshold value
                            // is 0.
                            plate.Value.SetplatePassedInfo(false, _workflow.IsSuitCase, plateQC_AvgCallrateThreshold == 0);

                        }
                        else
                        {
                            plate.Value.SetplatePassedInfo(true, _workflow.IsSuitCase, false);
                        }
                    }
                    else
                    {
                        plate.Value.SetplatePassedInfo(true, _workflow.IsSuitCase, plateQC_AvgCallrateThreshold == 0);
                    }
                }
                if (WorkflowHelper.GetThresholdVal("plate_qc_percentsamplespassed", SampleQCThresholdConfigurationsList, out thresholdConfig, out percentOKSamplesThreshold))
                {
                    // A plate that misses the percentage threshold only gets a warning; its
                    // samples are kept. Keys are appended with a trailing space, for example "P1
                    // P2 ".
                    if (!DataComparison.CompareThreshold(plate.Value.percentOKSamples, percentOKSamplesThreshold, thresholdConfig.Operand.ToString(), thresholdConfig.Min,
                   thresholdConfig.Max))
                    {
                        _results.PercentOKSamplesWarningPlates += plate.Key + " ";
  
                    }
                }
            }

            if (!string.IsNullOrEmpty(_results.PercentOKSamplesWarningPlates))
            {
                // Example: warning plates "P1 P2 " and a threshold of 95 give "Plate(s) P1 P2 .
                // Plate pass rate < 95".
                string message = "Plate(s) " + _results.PercentOKSamplesWarningPlates + ". Plate pass rate < " + percentOKSamplesThreshold.ToString();
                Update_workflowWarning(_workflow, message);
                

            }
            // Logs the full accumulated workflow warning, whether or not this step added to it.
            JobOrderHelper.LogToFile(_workflow.WorkflowWarning);
            SetProgress(1);

        }

        /// <summary>
        /// Appends to any existing warning with a "; " separator; for example, "A" plus "B" gives
        /// "A; B".
        /// </summary>
        private void Update_workflowWarning(IWorkflowInfo _workflow, string warning)
        {

            JobOrderHelper.LogToFile(warning);
            if (!string.IsNullOrEmpty(_workflow.WorkflowWarning))
            {
                _workflow.WorkflowWarning += "; ";
            }
            _workflow.WorkflowWarning += warning;
        }


        /// <summary>
        /// Calculate QC Measure for Plate
        /// </summary>
        /// <param name="CelToBarcodeMap"></param>
        /// <param name="plateQcMap"></param>
        /// <param name="qcSummaryDirectory"></param>
        protected void RunPlateQC(Dictionary<string, string> CelToBarcodeMap, IDictionary<string, PlateQCInfo> plateQcMap, string qcSummaryDirectory)
        {

            // Any exception, such as a result key with no entry in CelToBarcodeMap, is logged and
            // swallowed. The plates may then be only partly filled, and ApplyPlateQC carries on.
            try
            {
                if (_results.FailedDishQCFiles != null)
                {
                    foreach (var failedDQCCel in _results.FailedDishQCFiles)
                    {
                        // The dictionary indexer throws if the file name has no barcode entry.
                        string barcode = CelToBarcodeMap[Path.GetFileName(failedDQCCel.Key)];
                        // Samples with an empty barcode, or a barcode with no plate entry, are
                        // skipped.
                        if (!string.IsNullOrEmpty(barcode) && plateQcMap.ContainsKey(barcode))
                            plateQcMap[barcode].SetFailedDishQCInfo(failedDQCCel.Key, failedDQCCel.Value);
                    }
                }
                if (_results.PassedDishQCFiles != null)
                {
                    foreach (var passedDQCCel in _results.PassedDishQCFiles)
                    {
                        string barcode = CelToBarcodeMap[Path.GetFileName(passedDQCCel.Key)];
                        if (!string.IsNullOrEmpty(barcode) && plateQcMap.ContainsKey(barcode))
                            plateQcMap[barcode].SePassedDishQCInfo(passedDQCCel.Key, passedDQCCel.Value);
                    }
                }

                if (_results.FailedQCCallRateFiles != null)
                {
                    foreach (var failedQCCRCel in _results.FailedQCCallRateFiles)
                    {
                        string barcode = CelToBarcodeMap[Path.GetFileName(failedQCCRCel.Key)];
                        if (!string.IsNullOrEmpty(barcode) && plateQcMap.ContainsKey(barcode))
                            plateQcMap[barcode].SetfailedCallRateInfo(failedQCCRCel.Key, failedQCCRCel.Value);
                    }
                }
                if (_results.PassedQCCallRateFiles != null)
                {
                    foreach (var passedQCCRCel in _results.PassedQCCallRateFiles)
                    {
                        string barcode = CelToBarcodeMap[Path.GetFileName(passedQCCRCel.Key)];
                        if (!string.IsNullOrEmpty(barcode) && plateQcMap.ContainsKey(barcode))
                            plateQcMap[barcode].SetPassedCallRateInfo(passedQCCRCel.Key, passedQCCRCel.Value);
                    }
                }

                // Plate averages are computed only after all four result sets have been loaded
                // into the plates.
                if (plateQcMap.Count > 0)
                {
                    foreach (var item in plateQcMap)
                    {
                        plateQcMap[item.Key].CalculateAvgCallRateForPlate();
                        plateQcMap[item.Key].CalculatepercentOKSamplesForPlate();

                    }
                }
            }
            catch (Exception ex)
            {
                JobOrderHelper.LogToFile("Exception in RunPlateQC StackTrace " + ex.StackTrace);
                JobOrderHelper.LogToFile("Exception in RunPlateQC " + ex.Message);


            }
        }

    }
}
