/*
 * Decides which samples pass dish QC (DQC). It reads the QC\Geno-qcResults.txt table from the
 * analysis result and keeps only rows whose ID matches a file name in the current sample list.
 * Each matching row's axiom_dishqc_DQC value is compared with the configured threshold. Every
 * compared sample goes into the failed or the passed dish QC dictionary of the shared
 * QCResultsInfo, which the calling step later uses to drop samples and to build plate and summary
 * figures. Execute terminates the pipeline context whenever the criteria cannot be applied.
 */
using DataAccess;
using DataAccess.Interfaces;
using DataAccess.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.QC
{
    public class ApplyDishQCSubStep : RefPipelineAction
    {
        /// <summary>
        /// Entries may be full paths; every comparison below uses only their file-name part.
        /// </summary>
        private readonly List<string> _curCelsList;
        private readonly IAnalysisResult _analysisResult;
        /// <summary>
        /// Sample QC threshold entries; the axiom_dishqc_DQC entry is looked up from this list.
        /// </summary>
        private List<Threshold> SampleQCThresholdConfigurationsList;
        /// <summary>
        /// Shared with the other QC sub-steps; this step only adds entries to its dish QC
        /// dictionaries.
        /// </summary>
        private readonly QCResultsInfo _results;
        public ApplyDishQCSubStep(List<string> curCelsList, IWorkflowInfo workflow, IAnalysisResult analysisResult, List<Threshold> sampleQCThresholdConfigurationsList, QCResultsInfo results, double stepWeight, Action<double> setProgress) :
            base(workflow, stepWeight, setProgress)
        {
            _curCelsList = curCelsList;
            _analysisResult = analysisResult;
            SampleQCThresholdConfigurationsList = sampleQCThresholdConfigurationsList;
            _results = results;
        }
        #region PipelineAction methods
        public override string Name
        {
            get
            {
                return "Apply Dish QC";
            }
        }

        public override void Execute(ICopynumberRefCreationContext context)
        {
            // A false result stops the pipeline with a generic message. On the exception path,
            // _workflow.Message has already been set to a more specific text.
            if (!ApplyDishQCCriteria(_curCelsList))
            {
                context.Terminate("Error applying dish qc.", null);
            }
        }

        #endregion
        /// <summary>
        /// Applies Dish QC Criteria
        /// </summary>
        /// <param name="curCelsList"></param>
        /// <returns></returns>
        private bool ApplyDishQCCriteria(List<string> curCelsList)
        {
            try
            {

                // A set of bare file names, given to the filter reader as the IDs to read.
                HashSet<string> celList = new HashSet<string>();

                curCelsList.ForEach(c => celList.Add(Path.GetFileName(c)));
                var txFQCResultTableReader = Bootstrapper.Resolve<IQCResultTextTableReader>();
                txFQCResultTableReader.Initialize(_analysisResult.GetStreamByName("QC\\Geno-qcResults.txt", FileMode.Open, FileAccess.Read));
                using (var filterTableReader = Bootstrapper.Resolve<IIDFilterTableReader>())
                {

                    filterTableReader.Initialize(txFQCResultTableReader, celList);

                    // The name match is exact and case-sensitive. If the column is absent,
                    // progress is still completed, but the step reports failure and the context is
                    // terminated.
                    var column = filterTableReader.Columns.FirstOrDefault(c => c.Name.Equals("axiom_dishqc_DQC"));
                    if (column == null)
                    {
                        SetProgress(1);
                        return false;
                    }
                    List<SampleInfo> sampleInfos = _workflow.GetSampleInfos();
                    // Sample infos are needed to confirm that each row belongs to the workflow; an
                    // empty or null list fails the step without advancing progress.
                    if (sampleInfos == null || sampleInfos.Count <= 0) return false;
                    float thresholdComp = 0;
                    Threshold thresholdConfig = new Threshold();
                    // A missing threshold entry fails the step, because no sample could be judged.
                    if (!WorkflowHelper.GetThresholdVal("axiom_dishqc_DQC", SampleQCThresholdConfigurationsList, out thresholdConfig, out thresholdComp))
                    {
                        return false;
                    }
                    List<string> apt_geno_qc_ids = new List<string>(); 
                    while (filterTableReader.MoveNext())
                    {
                        var tableRow = filterTableReader.Current;
                        string res = tableRow.ID;
                        apt_geno_qc_ids.Add(res);
                        // Row IDs are matched against the file names of the current list, ignoring
                        // case.
                        if (curCelsList.FindIndex(x => Path.GetFileName(x).Equals(tableRow.ID, StringComparison.OrdinalIgnoreCase)) != -1)
                        {
                            var value = filterTableReader.Current.ColumnValues[column.ColumnIndex];
                            // NaN marks an empty cell, and such a sample is recorded in neither
                            // dictionary. float.Parse uses the current culture, so text it cannot
                            // parse throws and fails the whole step through the catch below.
                            float dqcFilesValue = float.NaN;
                            if (value != null)
                            {
                                dqcFilesValue = float.Parse(value.ToString());
                            }
                            if (!float.IsNaN(dqcFilesValue))
                            {
                                // The sample must also appear in the workflow's sample infos,
                                // compared by file name and ignoring case.
                                if (sampleInfos.FindIndex(x => Path.GetFileName(x.FileName).Equals(tableRow.ID, StringComparison.OrdinalIgnoreCase)) != -1)
                                {
                                    // A false comparison puts the sample in the failed set.
                                    // Dictionary.Add throws on a repeated ID, which also ends in
                                    // the catch.
                                    if (!DataComparison.CompareThreshold(dqcFilesValue, thresholdComp, thresholdConfig.Operand.ToString(), thresholdConfig.Min,
                                       thresholdConfig.Max))
                                    {

                                        _results.FailedDishQCFiles.Add(tableRow.ID, dqcFilesValue);
                                    }
                                    else
                                    {
                                        _results.PassedDishQCFiles.Add(tableRow.ID, dqcFilesValue);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Both the stack trace and the message are logged. The step then returns false, so
                // Execute terminates the context.
                JobOrderHelper.LogToFile("Exception in ApplyDishQCCriteria StackTrace " + ex.StackTrace);
                JobOrderHelper.LogToFile("Exception in ApplyDishQCCriteria " + ex.Message);
                _workflow.Message = "Error applying Dish QC Criteria.";
                return false;
            }
            // Progress reaches completion here only after every row has been read.
            SetProgress(1);
            return true;
        }
    }
}
