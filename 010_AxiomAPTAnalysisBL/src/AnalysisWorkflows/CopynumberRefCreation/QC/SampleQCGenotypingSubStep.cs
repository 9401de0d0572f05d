/*
 * Genotypes CEL files with the APT2 genotype executable for sample QC. It then applies the
 * call-rate threshold and removes failing samples from the list given to the constructor, so the
 * caller sees the pruned list. RunGenotypingStep1UsingApt2Algorithm writes an order file into Temp
 * and directs output to the QC folder. RunSampleQCGenotyping then reads gender info and call rates
 * from QC\GenotypingQC.report.txt. Outcomes accumulate in the shared QCResultsInfo: failed and
 * passed call rates keyed by report row ID, and CEL files that have no report row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.FixedRegionAnalysis;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.FullRefCreation;
using DataAccess;
using DataAccess.Interfaces;
using DataAccess.Services;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.QC
{
    public class SampleQCGenotypingSubStep : RefPipelineAction
    {
        #region MEMBERS

        /// <summary>
        /// The caller's list object, pruned in place by RunSampleQCGenotyping.
        /// </summary>
        readonly List<string> _curCelsList;
        /// <summary>
        /// Must contain qc_call_rate, otherwise ApplyCallRateQC returns false.
        /// </summary>
        private List<Threshold> SampleQCThresholdConfigurationsList;
        /// <summary>
        /// Shared with the caller, and filled with failed, passed and missing entries.
        /// </summary>
        private readonly QCResultsInfo _results;
        /// <summary>
        /// Used to open the genotyping report stream by its path relative to the analysis output.
        /// </summary>
        protected IAnalysisResult _analysisResult;

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Overrides RefPipeLineAction.Name by returning the name of the Sample QC genotyping step.
        /// </summary>
        public override string Name { get { return "Sample QC genotyping"; } }

        #endregion

        #region FUNCTIIONS

        /// <summary>
        /// Constructor that initializes member variables.
        /// </summary>
        /// <param name="curCelsList">List of cel files to be used.</param>
        /// <param name="workflow">Workflow that the action belongs to.</param>
        /// <param name="stepWeight">Total workflow progress step weight value.</param>
        /// <param name="setProgress">Set progress action.</param>
        public SampleQCGenotypingSubStep(List<string> curCelsList, IWorkflowInfo workflow, IAnalysisResult analysisResult, List<Threshold> sampleQCThresholdConfigurationsList, QCResultsInfo results, double stepWeight, Action<double> setProgress)
            :
            base(workflow, stepWeight, setProgress)
        {
            _curCelsList = curCelsList;
            SampleQCThresholdConfigurationsList = sampleQCThresholdConfigurationsList;
            _results = results;
            _analysisResult = analysisResult;
        }

        /// <summary>
        /// Function that overrides RefPipelineAction.Execute and runs the action of the pipeline.
        /// </summary>
        /// <param name="context">
        /// Copynumber ref creation context - e.g. fields for this class.
        /// </param>
        public override void Execute(ICopynumberRefCreationContext context)
        {
            string genotypingResultsDir;
            // An empty list skips genotyping and leaves the context running. The out directory is
            // not used.
            if (_curCelsList.Count > 0 && !RunSampleQCGenotyping(_curCelsList, out genotypingResultsDir))
            {
                context.Terminate("Error in running sample qc.", null);
            }
        }

        /// <summary>
        /// This function handles GenoTyping Analysis
        /// </summary>
        /// <param name="celsList">List of cel files to be examined</param>
        /// <param name="genotypingResultsDir">file location which contains files of interest</param>
        /// <returns>bool if success</returns>
        public bool RunSampleQCGenotyping(List<string> celsList, out string genotypingResultsDir)
        {
            JobOrderHelper.LogToFile("Calling QC Genotyping...... ");

            var step1Status = RunGenotypingStep1UsingApt2Algorithm(celsList, out genotypingResultsDir);
            if (step1Status != ExecutionStatus.Success)
            {
                JobOrderHelper.LogToFile(step1Status.ToString());
                return false;
            }

            var genderInfoSummaryFile = Path.Combine(_workflow.OutputPath, @"QC\GenotypingQC.report.txt");

            // Gender info is read before call-rate QC, so it is set even when the QC step later
            // fails.
            _results.GenderInfo = WorkflowHelper.ReadGenderInfoFromReportfile(genderInfoSummaryFile);

            if (!ApplyCallRateQC(celsList))
            {
                return false;
            }

            // Each failed entry's key is a report row ID. The matching CEL is found by file name
            // ignoring case, and a null from Find leaves the list unchanged.
            foreach (var pair in _results.FailedQCCallRateFiles)
            {
                celsList.Remove(celsList.Find(x => Path.GetFileName(x).Equals(pair.Key, StringComparison.OrdinalIgnoreCase)));
            }

            _workflow.Message = @"Completed QC Genotyping.";
            JobOrderHelper.LogToFile("Completed QC Genotyping");
            SetProgress(1);
            return true;
        }

        /// <summary>
        /// This function Performs APT2 ANalysis
        /// </summary>
        /// <param name="celsList">List of cel files to be examined</param>
        /// <param name="genotypingResultsDir">file location which contains files of interest</param>
        /// <returns>bool</returns>
        private ExecutionStatus RunGenotypingStep1UsingApt2Algorithm(List<string> celsList, out string genotypingResultsDir)
        {
            // The local and the out parameter both receive the QC folder path.
            var genotypingQCFilesDir = genotypingResultsDir = Path.Combine(_workflow.OutputPath, "QC");
            var orderFileInput = Path.Combine(_workflow.OutputPath, @"Temp\GenoTypingQC.APT2Input");
            var apt2LogFilePath = Path.Combine(_workflow.OutputPath, @"Logs\GenotypingQCAPT2.log");

            // An empty config list is reported as a missing library file.
            var analysisConfigList = ConfigurationInfoHelper.ReadAnalysisConfigurationInformationSampleQc(_workflow);
            if (analysisConfigList.Count <= 0)
            {
                _workflow.Message = Properties.Resources.LibraryFileMissing;
                return ExecutionStatus.Failed;
            }
            var celsListFile = Path.Combine(_workflow.OutputPath, @"QC\sample_QC_cel_files.txt");
            var executableDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            if (!JobOrderHelper.CreateApt2GenoTypeobOrderFile(_workflow, orderFileInput, analysisConfigList, celsList,
                Path.Combine(executableDir, Properties.Resources.apt_probeset_genotypeAPT2Exe), genotypingQCFilesDir, apt2LogFilePath, celsListFile))
            {
                return ExecutionStatus.Failed;
            }

            // The APT2 status is returned as-is for the caller to check against Success.
            return new ExecuteAPT2Analysis() { CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.QCGenotyping }.RunAnalysis(_workflow, orderFileInput, apt2LogFilePath, ProcessAptProgress);
        }

        /// <summary>
        /// Check if call rate provided is within the range of min and max values provided in the threshold configuration files.
        /// </summary>
        /// <returns>returns true or false</returns>        
        private bool ApplyCallRateQC(List<string> celsList)
        {
            try
            {
                // File names only, without directories, kept in a set with the default
                // case-sensitive comparer.
                var celListTemp = new HashSet<string>();
                celsList.ForEach(c => { celListTemp.Add(Path.GetFileName(c)); });

                var genotypingReportReader = Bootstrapper.Resolve<ICNReportTextTableReader>();
                // The same report file whose gender info was read just before.
                genotypingReportReader.Initialize(_analysisResult.GetStreamByName((@"QC\GenotypingQC.report.txt"),FileMode.Open,FileAccess.Read));

                using (var cnReportReader = Bootstrapper.Resolve<IIDFilterTableReader>())
                {
                    cnReportReader.Initialize(genotypingReportReader, celListTemp);
                    // The column name match is exact and case-sensitive; without the column the
                    // method returns false.
                    var column = cnReportReader.Columns.FirstOrDefault(c => c.Name.Equals("call_rate"));
                    if (column != null)
                    {
                        var sampleInfos = _workflow.GetSampleInfos();

                        float valueToUseInComparision;
                        Threshold threshold = new Threshold();
                        // A missing threshold returns false without recording any result.
                        if (!WorkflowHelper.GetThresholdVal("qc_call_rate", this.SampleQCThresholdConfigurationsList,out threshold , out valueToUseInComparision))
                        {
                            return false;
                        }

                        List<string> fileNamesInCN = new List<string>();
                        while (cnReportReader.MoveNext())
                        {
                            ITableRow row = cnReportReader.Current;
                            string curFileNameCN = row.ID;
                            // Every row ID is recorded, even rows skipped below, so the missing-QC
                            // check sees all of them.
                            fileNamesInCN.Add(curFileNameCN);
                            if (celsList.FindIndex(x => Path.GetFileName(x).Equals(row.ID, StringComparison.OrdinalIgnoreCase)) != -1)
                            {
                                object obj = cnReportReader.Current.ColumnValues[column.ColumnIndex];
                                // Null becomes NaN and is skipped. A value boxed as anything but
                                // float throws InvalidCastException, which the catch turns into
                                // false.
                                var callRate = obj == null ? float.NaN : (float)obj;
                                // A call rate is judged only for samples that also appear in the
                                // workflow's sample infos.
                                if (!float.IsNaN(callRate) &&
                                    sampleInfos.FindIndex(
                                        x => Path.GetFileName(x.FileName).Equals(row.ID, StringComparison.OrdinalIgnoreCase)) != -1)
                                {
                                    if (!DataComparison.CompareThreshold(callRate, valueToUseInComparision,threshold.Operand.ToString(),threshold.Min,threshold.Max))
                                    {
                                        _results.FailedQCCallRateFiles.Add(row.ID, callRate);
                                    }
                                    else
                                    {
                                        // Uses the indexer, so a repeated row ID overwrites its
                                        // earlier passed value.
                                        _results.PassedQCCallRateFiles[row.ID] = callRate;
                                    }
                                }
                            }
                        }

                        // CEL files with no report row are added to the missing list once each,
                        // stored by full path and matched by file name ignoring case.
                        foreach (var element in celsList)
                        {
                            if (fileNamesInCN.FindIndex(x => x.Equals(Path.GetFileName(element), StringComparison.OrdinalIgnoreCase)) == -1)
                            {
                                if (!_results.MissingQCInfoCelsList.Contains(element))
                                {
                                    _results.MissingQCInfoCelsList.Add(element);
                                }
                            }
                        }
                        
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with its stack trace, the workflow message is set, and
                // false is returned instead of propagating.
                JobOrderHelper.LogToFile("Exception in ApplyCallRateQC StackTrace " + ex.StackTrace);
                JobOrderHelper.LogToFile("Exception in ApplyCallRateQC " + ex.Message);
                _workflow.Message = @"Error applying Call rate QC Criteria.";
                return false;
            }
            return true;
        }

        #endregion FUNCTIONS
    }
}
