/*
 * Runs two APT2 tools in sequence on the plate-normalized results in OutputPath\PlateNorm:
 * Ps_Metrics first, then Ps_Classification. For each tool it builds a key/value parameter list,
 * writes a job-order file under Temp and executes it with ExecuteAPT2Analysis. Ps_Metrics is given
 * metrics-file paths in PlateNorm\SNPolisher, and those are the same paths the classification step
 * checks, so the order matters. The classification parameters start from the snp_qc thresholds,
 * drop several keys and raise the FLD cutoffs to a floor before the analysis configuration and
 * output folder are appended. A failure in either tool terminates the request, and progress is set
 * to complete on every exit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using AGATHA.Pipeline;
using AxiomAPTAnalysisBL.AnalysisWorkflows.AutomatedQc;
using AxiomAPTAnalysisBL.Properties;
using DataAccess;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.AutomatedQc.AdvancedPlateNormalization.SNPPolishRegnotypedProbesets
{
    public class SNPPolishRegenotypedProbesetsAction : AutomatedQcPipelineAction
    {
        public override string Name => "ps-metrics and ps-classification on the re-genotyped probesets";

        public SNPPolishRegenotypedProbesetsAction(IWorkflowInfo workflow, double stepWeight) : base(workflow, stepWeight)
        {
        }
        
        public override void Execute(IAutomatedQcContext request)
        {
            try
            {
                // An earlier action has decided there is nothing to process, so neither tool runs;
                // the finally block still reports full progress.
                if (request.SkipToStepF)
                {
                    return;
                }

                // run ps-metrics on the recalled probesets 
                if (!RunPsMetricsAlgorithm(request))
                {
                    // Ps_Classification reads the metrics files that ps-metrics produces, so a
                    // failure here stops before classification is attempted.
                    request.Terminate("Error running ps-metrics for " + Name);
                    return;
                }
                // run ps-classification on the recalled probsets
                if (!RunPsClassificationAlgorithm(request))
                {
                    request.Terminate("Error running ps-classification for " + Name);
                    return;
                }
            }
            finally
            {
                // Runs on every exit path, including the skip, a Terminate or an exception thrown
                // by either tool.
                SetProgress(1);
            }
        }

        #region PsMetrics

        private bool RunPsMetricsAlgorithm(IAutomatedQcContext context)
        {
            var workflow = context.Workflow;
            // Tool executables are resolved relative to the folder holding this assembly, using
            // the file name kept in Resources.
            var executionPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The job-order file goes to OutputPath\Temp and the APT log to OutputPath\Logs; the
            // classification step uses the same folders under its own file names.
            var mJobOrderFile = Path.Combine(workflow.OutputPath, "Temp", "PlateNorm_Ps_Metrics.APT2Input");
            var mLogFile = Path.Combine(workflow.OutputPath, @"Logs\PlateNorm_Ps_Metrics.log");

            // populate init param configuration
            var setupValues = GetRegenotypedProbesetsForPsMetricsParameters(((IAnalysisWorkflowContext)context).Workflow);

            // If the job-order file cannot be written, the workflow's Message is logged and the
            // tool is never started.
            if (!JobOrderHelper.CreateInputXmlFile(workflow, mJobOrderFile, setupValues, Path.Combine(executionPath, Resources.Ps_MetricsExe)))
            {
                JobOrderHelper.LogToFile("Error - " + workflow.Message);
                return false;
            }

            var apt2Executer = new ExecuteAPT2Analysis();
            // ProcessAptProgress is passed as the progress callback; any status other than Success
            // counts as failure.
            var status = apt2Executer.RunAnalysis(workflow, mJobOrderFile, mLogFile, ProcessAptProgress);
            return status == ExecutionStatus.Success;
        }

        /// <summary>
        /// Builds the ps-metrics parameter list in this order: thresholds from the DMET helper,
        /// posterior inputs with their metrics outputs, batch and report paths, special SNPs, the
        /// analysis configuration, then the remote copy-number inputs.
        /// </summary>
        private List<KeyValuePair<string, string>> GetRegenotypedProbesetsForPsMetricsParameters(
           IWorkflowInfo workflow)
        {
            var setupValues = new List<KeyValuePair<string, string>>();

            // load threshold parameters ps_metrics_thresholds
            foreach (var parameter in ConfigurationInfoHelperDMET.ReadPSMetricsThresholdConfigFromSNP_QC(workflow, workflow.GetThresholdConfig()))
            {
                setupValues.Add(parameter);
            }

            // Handle Multi-allele posteriors file
            var posteriorsFile = Path.Combine(workflow.OutputPath, @"PlateNorm\PlateNorm.snp-posteriors.txt");
            var multiPosteriorsFile = Path.Combine(workflow.OutputPath, @"PlateNorm\PlateNorm.snp-posteriors.multi.txt");
            // Multi-allele and biallelic posteriors are handled independently, so when both files
            // exist both sets of keys are passed; only the multi file sets use-multi-allele. Each
            // metrics path given here is the one the classification step later looks for in
            // PlateNorm\SNPolisher.
            if (File.Exists(multiPosteriorsFile))
            {
                setupValues.AddParam("multi-posterior-file", multiPosteriorsFile);
                setupValues.AddParam("multi-metrics-file", Path.Combine(workflow.OutputPath, @"PlateNorm\SNPolisher\Multi PSMetrics Results.txt"));
                setupValues.AddParam("use-multi-allele", "true");
            }

            if (File.Exists(posteriorsFile))
            {
                setupValues.AddParam("posterior-file", posteriorsFile);
                setupValues.AddParam("metrics-file", Path.Combine(workflow.OutputPath, @"PlateNorm\SNPolisher\PSMetrics Results.txt"));
            }

            // batch-folder and report-file are added whether or not those paths exist.
            setupValues.AddParam("batch-folder", Path.Combine(workflow.OutputPath, @"PlateNorm"));
            setupValues.AddParam("report-file", Path.Combine(workflow.OutputPath, @"PlateNorm\PlateNorm.report.txt"));

            var specialSnpsFile = Path.Combine(workflow.LibraryPath, workflow.ChipType + ".specialSNPs");
            // If LibraryPath has no .specialSNPs file for the chip, the run continues without the
            // key and only sets the workflow warning.
            if (File.Exists(specialSnpsFile))
                setupValues.AddParam("special-snps", specialSnpsFile);
            else
                workflow.WorkflowWarning = "Warning: A special SNPs file was not found. If this is a Human Array Analysis please note any hemizygous probesets (for example those in mitochondrial and Y chromosomes) will not be handled correctly in Ps_Metrics and Ps_Classification.";

            // load analysis parameters (some read from db some static)
            var analysisParameters = ConfigurationInfoHelper.ReadAnalysisConfigurationInformationForPsMetrics(workflow);
            if (analysisParameters.Count > 0)
            {
                foreach (var parameter in analysisParameters)
                {
                    setupValues.Add(parameter);
                }
            }

            // The same remote-calls-file key is tried twice, once for each copy-number call file
            // under CNData, and both attempts pass the two remote-posteriors files as the
            // companion list.
            ConfigurationInfoHelper.AddIfFileExistAndAnyOthers("remote-calls-file", Path.Combine(
                workflow.OutputPath, @"CNData\AxiomCN.remotecnpscalls.txt"), new List<string>
            {
                Path.Combine(workflow.OutputPath, @"PlateNorm\PlateNorm.remote-posteriors.txt"),
                Path.Combine(workflow.OutputPath, @"PlateNorm\PlateNorm.remote-posteriors.multi.txt")
            }, setupValues);

            ConfigurationInfoHelper.AddIfFileExistAndAnyOthers("remote-calls-file", Path.Combine(
                 workflow.OutputPath, @"CNData\AxiomCNVMix.remotecnpscalls.txt"), new List<string>
            {
                Path.Combine(workflow.OutputPath, @"PlateNorm\PlateNorm.remote-posteriors.txt"),
                Path.Combine(workflow.OutputPath, @"PlateNorm\PlateNorm.remote-posteriors.multi.txt")
            }, setupValues);

            // These two keys depend only on their own file existing, independently of the
            // remote-calls-file checks above.
            ConfigurationInfoHelper.AddIfFileExists("remote-posteriors-file", Path.Combine(
                workflow.OutputPath, @"PlateNorm\PlateNorm.remote-posteriors.txt"), setupValues);
            ConfigurationInfoHelper.AddIfFileExists("remote-multi-posteriors-file", Path.Combine(
                workflow.OutputPath, @"PlateNorm\PlateNorm.remote-posteriors.multi.txt"), setupValues);

            return setupValues;
        }

        #endregion

        #region PsClassification

        /// <summary>
        /// Builds the ps-classification parameter list in stages (snp_qc thresholds, removal of
        /// unwanted keys, FLD cutoff floors, metrics inputs, analysis configuration, output-dir),
        /// then writes the job order and runs the tool. It returns false as soon as any stage
        /// fails.
        /// </summary>
        private bool RunPsClassificationAlgorithm(IAutomatedQcContext context)
        {
            var workflow = context.Workflow;
            var executionPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var mJobOrderFile = Path.Combine(workflow.OutputPath, "Temp", "PlateNorm_Ps_Classification.APT2Input");
            var mLogFile = Path.Combine(workflow.OutputPath, @"Logs\PlateNorm_Ps_Classification.log");

            // Starts from the snp_qc thresholds, plus any multi-allele snp_qc categories the
            // helper accepts; this can return null, which fails the step.
            var parameterList = ReadThresholdConfigurationSnpqc(workflow);
            if (parameterList == null)
            {
                return false;
            }

            // update threshold rules based on the previous results
            var remove = new List<string> {
                "y-restrict",
                "min-genotype-freq-samples",
                "hom-het",
                "min-mean-cp2-cutoff",
                "max-mean-cp2-cutoff",
                "sign-diff-hom-1-cutoff",
                "sign-diff-hom-2-cutoff"
            };
            // Names are matched ignoring case, and only the first entry carrying each name is
            // dropped.
            RemoveParameters(parameterList, remove);
            // Update the FLD cutoff values in parameterList: raise them to the multi_plate_norm thresholds if defined, otherwise to the given minimum values
            parameterList = ReadThresholdConfigurationMultiPlate(workflow, parameterList, 4.9f, 4.9f);

            var metricsFile = Path.Combine(workflow.OutputPath, @"PlateNorm\SNPolisher", "PSMetrics Results.txt");
            var multiMetricsFile = Path.Combine(workflow.OutputPath, @"PlateNorm\SNPolisher", "Multi PSMetrics Results.txt");
            
            // metrics-file is passed only if the file is present and the workflow check accepts
            // it; otherwise classification runs without that key. The multi-allele metrics file
            // below only needs to exist.
            if (File.Exists(metricsFile) && AutomatedQCWorkflow.CheckIfPsmetricsfileExistAndIsNotEmpty(metricsFile))
            {
                parameterList.AddParam("metrics-file", metricsFile);
            }
           
            if (File.Exists(multiMetricsFile))
            {
                parameterList.AddParam("multi-metrics-file", multiMetricsFile);
                parameterList.AddParam("use-multi-allele", "true");
            }

            // Only an ArgumentException from the configuration read becomes a false result; any
            // other exception propagates to Execute, whose finally block still sets progress.
            try
            {
                var analysisParams = ConfigurationInfoHelper.ReadAnalysisConfigurationForPsClassification(workflow);

                foreach (var entry in analysisParams)
                {
                    parameterList.Add(entry);
                }
            }
            catch (ArgumentException ae)
            {
                JobOrderHelper.LogToFile("Error - " + ae.Message);
                return false;
            }

            
            // Ps_Classification writes its results here, and the update-genotype-results action
            // looks for Recommended.ps in this folder, skipping the merge when it is absent.
            parameterList.AddParam("output-dir", Path.Combine(workflow.OutputPath, @"PlateNorm\SNPolisher"));

            if (!JobOrderHelper.CreateInputXmlFile(workflow, mJobOrderFile, parameterList, Path.Combine(executionPath, Resources.Ps_ClassificationExe)))
            {
                JobOrderHelper.LogToFile("Error - " + workflow.Message);
                return false;
            }

            // Run APT
            var apt2Executer = new ExecuteAPT2Analysis();
            var status = apt2Executer.RunAnalysis(workflow, mJobOrderFile, mLogFile, ProcessAptProgress);

            return status == ExecutionStatus.Success;
        }

        /// <summary>
        /// Remove specified parameters from the list
        /// </summary>
        private void RemoveParameters(List<KeyValuePair<string, string>> parameterList, List<string> remove)
        {
            foreach(var paramName in remove)
            {
                // When no entry has the name, the result is default(KeyValuePair) with a null Key,
                // which the IsNullOrEmpty check treats as not found.
                var param = parameterList.FirstOrDefault(p => p.Key.Equals(paramName, StringComparison.OrdinalIgnoreCase));
                if(!string.IsNullOrEmpty(param.Key))
                {
                    // Remove deletes the first element equal in both key and value, which is the
                    // same first match found above.
                    parameterList.Remove(param);
                }
            }
        }

        /// <summary>
        /// Returns null, which the caller treats as failure, when there is no threshold
        /// configuration or when any category entry is null, even if valid categories came before
        /// it.
        /// </summary>
        private static List<KeyValuePair<string, string>> ReadThresholdConfigurationSnpqc(IWorkflowInfo workflow)
        {
            var thresholdConfig = workflow.GetThresholdConfig();
            if (thresholdConfig == null)
            {
                return null;
            }
            var parameterList = new List<KeyValuePair<string, string>>();

            foreach (var thresholdStep in thresholdConfig.Categories)
            {
                if (thresholdStep == null)
                {
                    return null;
                }

                // The snp_qc name check is case-sensitive; any other category is used only when
                // the multi-allele helper accepts it for this workflow.
                if (thresholdStep.Name != "snp_qc" && !ConfigurationInfoHelper.MA_SnpQCCategorySupported(workflow, thresholdStep))
                {
                    continue;
                }

                foreach (var threshold in thresholdStep.Thresholds)
                {
                    // Float thresholds are kept only when non-blank and parseable, and the
                    // original text, not the parsed number, is passed on; a value such as "abc" is
                    // skipped without notice.
                    if (threshold.DataType == "float")
                    {
                        float temp;
                        if (!String.IsNullOrWhiteSpace(threshold.Value) && DataAccess.Utils.TryParseFloat(threshold.Value, out temp))
                        {
                            parameterList.AddParam(threshold.Name, threshold.Value);
                        }
                    }
                    else
                    {
                        // Thresholds of other types only need non-blank text.
                        if (!String.IsNullOrWhiteSpace(threshold.Value))
                        {
                            parameterList.AddParam(threshold.Name, threshold.Value);
                        }
                    }
                }
            }

            return parameterList;
        }

        /// <summary>
        /// Modifies the given list in place and returns that same list.
        /// </summary>
        private static List<KeyValuePair<string, string>> ReadThresholdConfigurationMultiPlate(
            IWorkflowInfo workflow, List<KeyValuePair<string, string>> parameterList, float minFldCutoff, float minFldXChrCutoff)
        {
            var thresholdConfig = workflow.GetThresholdConfig();
            // Only the presence of the category picks the branch: if multi_plate_norm exists but
            // lacks a usable fld-cutoff, that parameter is left unchanged, with no 4.9 floor
            // applied.
            var multiPlate = thresholdConfig.Categories.FirstOrDefault(t => "multi_plate_norm".Equals(t.Name, StringComparison.OrdinalIgnoreCase));

            if(multiPlate!=null)
            {
                SetMaxParameterValue(parameterList, thresholdConfig, "multi_plate_norm", "fld-cutoff");
                SetMaxParameterValue(parameterList, thresholdConfig, "multi_plate_norm", "fld-XChr-cut");
            }
            else
            {
                // fld-cutoff and fld-XChr-cut need to be rescaled:
                // when using ps-classification from the population-based workflow these are defined on their default scale (4.9 for fld-cutoff)
                // when using them as parameters in ps-classification from the plate-norm dmet workflow, these need to be rescaled to the minCp2cutoff
                SetMaxParameterValue(parameterList, "fld-cutoff", minFldCutoff);
                // Example: with fld-cutoff "3.5" in the list and minFldCutoff 4.9, 4.9 > 3.5, so
                // the entry becomes "4.9". A value of "6" stays "6", and a missing key is not
                // added.
                SetMaxParameterValue(parameterList, "fld-XChr-cut", minFldXChrCutoff);
            }

            return parameterList;
        }

        /// <summary>
        /// Raises paramName to the category's threshold only when both values parse and the
        /// threshold is larger, so it never lowers a value or adds a missing key. Example: a
        /// threshold of 5.2 against a list value of 4.9 rewrites the entry to "5.2".
        /// </summary>
        static void SetMaxParameterValue(List<KeyValuePair<string, string>> parameterList, ThresholdConfiguration thresholdConfig, string thresholdStep, string paramName)
        {
            float curThresholdValue, curParamValue;
            if(GetThresholdValue(thresholdConfig, thresholdStep, paramName, out curThresholdValue) &&
               GetParameterValue(parameterList, paramName, out curParamValue))
            {
                if(curThresholdValue>curParamValue)
                {
                    ReplaceThresholdValue(parameterList, paramName, curThresholdValue);
                }
            }
        }

        /// <summary>
        /// Applies the same rule as the overload above, using a fixed floor in place of a
        /// configured threshold.
        /// </summary>
        static void SetMaxParameterValue(List<KeyValuePair<string, string>> parameterList, string paramName, float minValue)
        {
            float value;
            if(GetParameterValue(parameterList, paramName, out value))
            {
                if(minValue>value)
                {
                    ReplaceThresholdValue(parameterList, paramName, minValue);
                }
            }
        }

        static bool GetThresholdValue(ThresholdConfiguration thresholdConfig, string category, string thresholdName, out float value)
        {
            // Category and threshold names both match ignoring case, and the first match wins; a
            // missing category passes through ?. as a null threshold.
            var thresholdStep = thresholdConfig.Categories.FirstOrDefault(t => category.Equals(t.Name, StringComparison.OrdinalIgnoreCase));
            var threshold = thresholdStep?.Thresholds.FirstOrDefault(t => t.Name.Equals(thresholdName, StringComparison.OrdinalIgnoreCase));
            if (threshold != null && Utils.TryParseFloat(threshold.Value, out value))
            {
                return true;
            }

            // NaN is only a placeholder, because callers test the bool result before using the
            // value.
            value = float.NaN;
            return false;
        }

        static bool GetParameterValue(List<KeyValuePair<string, string>> parameterList, string paramName, out float value)
        {
            var param = parameterList.FirstOrDefault(p => p.Key.Equals(paramName, StringComparison.OrdinalIgnoreCase));
            // A missing key yields default(KeyValuePair), which this comparison detects; an entry
            // whose value does not parse also returns false.
            if(!default(KeyValuePair<string,string>).Equals(param) && Utils.TryParseFloat(param.Value, out value))
            {
                return true;
            }

            value = float.NaN;
            return false;
        }

        /// <summary>
        /// Finds the parameter in list and replaces its value
        /// </summary>
        static void ReplaceThresholdValue(List<KeyValuePair<string, string>> parameterList, string paramName, float newValue)
        {
            // RemoveAt followed by Insert at the same index keeps the parameter's position in the
            // list. The key is rewritten with paramName's casing, and "R" with the invariant
            // culture gives a round-trippable string with a dot separator, so 4.9f becomes "4.9".
            var index = parameterList.FindIndex(p => p.Key.Equals(paramName, StringComparison.OrdinalIgnoreCase));
            if (index != -1)
            {
                parameterList.RemoveAt(index);
                parameterList.Insert(index, new KeyValuePair<string, string>(paramName, newValue.ToString("R", CultureInfo.InvariantCulture)));
            }
        }

        #endregion
    }
}
