/*
 * Builds parameter lists and threshold lists for the copy-number and SNP quality-control stages
 * from a workflow's analysis and threshold configuration. The threshold readers scan categories by
 * name and keep only a fixed set of threshold names, converting each value with
 * ConfigurationInfoHelper.ConvertFloatToDecimal. The copy-number reader turns the files of the
 * probeset_genotyping step into ordered key/value pairs. It resolves bare file names against the
 * workflow's library path through AppendLibraryPathIfRequired, and adds output-folder entries only
 * when those files exist on disk.
 */
using DataAccess;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AxiomAPTAnalysisBL
{
    public static class ConfigurationHelperExtensions
    {
        /// <summary>
        /// Appends the pair to the end of the list, so an existing entry with the same key is kept
        /// and a duplicate key is added after it.
        /// </summary>
        public static void AddParam(this List<KeyValuePair<string, string>> parametersList, string key, string value)
        {
            parametersList.Add(new KeyValuePair<string, string>(key, value));
        }
    }

    internal class ConfigurationInfoHelperDMET
    {
        /// <summary>
        /// A name with no directory part is placed under libPath, so "x.arg" with libPath C:\lib
        /// becomes C:\lib\x.arg. A name that already has a folder, such as D:\f\x.arg, is returned
        /// unchanged.
        /// </summary>
        public static string AppendLibraryPathIfRequired(string orgFname, string libPath)
        {
            string fname = orgFname;
            if (string.IsNullOrEmpty(Path.GetDirectoryName(orgFname)))
            {
                fname = Path.Combine(libPath, orgFname);
            }
            return fname;
        }

        public static List<KeyValuePair<string, string>> ReadPSMetricsThresholdConfigFromSNP_QC(IWorkflowInfo workflow, ThresholdConfiguration currentThreshold)
        {
            var config = new List<KeyValuePair<string, string>>();

            if (currentThreshold == null) return config;

            foreach (var category in currentThreshold.Categories)
            {
                // A null category ends the scan and returns the pairs gathered so far, so any
                // categories after it are not read.
                if (category == null) return config; //should not happen
                if (category.Name == "snp_qc")
                {
                    foreach (var pair in category.Thresholds)
                    {
                        // Only y-restrict and min-genotype-freq-samples are kept. Every other
                        // snp_qc threshold is ignored, and a second snp_qc category adds its
                        // matches as well.
                        switch (pair.Name)
                        {
                            case "y-restrict":
                                string vy = ConfigurationInfoHelper.ConvertFloatToDecimal(pair.Value);
                                config.Add(new KeyValuePair<string, string>(pair.Name, vy));
                                break;
                            case "min-genotype-freq-samples":
                                string tcv = ConfigurationInfoHelper.ConvertFloatToDecimal(pair.Value);
                                config.Add(new KeyValuePair<string, string>(pair.Name, tcv));
                                break;
                        }
                    }
                }
            }
            return config;
        }

        public static List<Threshold> ReadThresholdConfigurationInformationCN_QC(IWorkflowInfo workflow)
        {
            var currentThreshold = workflow.GetThresholdConfig();
            var PSMetricsList = new List<Threshold>();

            if (currentThreshold == null) return PSMetricsList;

            foreach (var category in currentThreshold.Categories)
            {
                if (category == null) return PSMetricsList; //should not happen
                if (category.Name == "cn_sample_qc")
                {
                    foreach (var threshold in category.Thresholds)
                    {
                        switch (threshold.Name)
                        {
                            case "mapd-max":
                            case "waviness-sd-max":
                            case "mapdc-max":
                            case "waviness-sdc-max":
                                {
                                    string val = ConfigurationInfoHelper.ConvertFloatToDecimal(threshold.Value);
                                    // The threshold is cloned so that the converted value is
                                    // written to the copy and not to the threshold held by the
                                    // configuration.
                                    Threshold newthreshold = threshold.Clone();
                                    newthreshold.Value = val;
                                    PSMetricsList.Add(newthreshold);
                                    break;
                                }
                        }
                    }
                }
            }
            return PSMetricsList;
        }

        public static List<KeyValuePair<string, string>> ReadAnalysisConfigurationInfoAptCopynumber(IWorkflowInfo workflow, string logFileAPTAlg)
        {
            // First throws InvalidOperationException when no step is named probeset_genotyping, so
            // the analysis configuration must contain that step.
            Step copynumber = workflow.GetAnalysisConfig().Steps.Where(s => s.Name == "probeset_genotyping").First();

            // temp-dir is always the first entry in the list, and the entries below are appended
            // in the order the step lists its files.
            var aptParamList = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("temp-dir", ConfigurationInfoHelper.GetAPTTempDir(workflow.OutputPath)) };
            foreach (AnalysisFile file in copynumber.AnalysisFiles)
            {
                switch (file.Name)
                {
                    case "cn-arg-file":
                        // The configured cn-arg-file is passed under the key arg-file, not under
                        // its own name.
                        aptParamList.Add(new KeyValuePair<string, string>("arg-file", AppendLibraryPathIfRequired(file.FileName, workflow.LibraryPath)));
                        break;
                    case "cn-priors-file":
                    case "cn-regions-file":
                    case "reference-file":
                        // An empty file name leaves that parameter out of the list entirely.
                        if (string.IsNullOrEmpty(file.FileName))
                            break;
                        aptParamList.Add(new KeyValuePair<string, string>(file.Name, AppendLibraryPathIfRequired(file.FileName, workflow.LibraryPath)));
                        break;
                    case "controls-file":
                        // An explicit controls file is passed exactly as written, without the
                        // library path. Without one, the pass list in the CNData output folder is
                        // used, but only if it is already on disk.
                        if (!string.IsNullOrEmpty(file.FileName))
                        {
                            aptParamList.Add(new KeyValuePair<string, string>(file.Name, file.FileName));
                        }
                        else
                        {
                            string cnControlsSamplesPassListFile = Path.Combine(workflow.OutputPath, @"CNData\CNcontrolSamples.pass.txt");
                            if (File.Exists(cnControlsSamplesPassListFile))
                                aptParamList.Add(new KeyValuePair<string, string>(file.Name, cnControlsSamplesPassListFile));
                        }
                        break;
                }
            }
            aptParamList.Add(new KeyValuePair<string, string>("out-dir", Path.Combine(workflow.OutputPath, "CNData")));
            var summaryA5FileName = Path.Combine(workflow.OutputPath, @"CNData\ProbeSetSummarisation.summary.a5");
            // The summary file is added only when it already exists in CNData, so a run without it
            // gets no summary-file entry.
            if (File.Exists(summaryA5FileName))
                aptParamList.Add(new KeyValuePair<string, string>("summary-file", summaryA5FileName));
            aptParamList.Add(new KeyValuePair<string, string>("analysis-files-path", workflow.LibraryPath));

            // The settings-defined extra parameters are applied last, after every entry built
            // above.
            ConfigurationInfoHelper.UseAdditionalParametersIfAny(Properties.Settings.Default.AptCopynumberAdditionalParamsList, aptParamList);

            return aptParamList;
        }

        public static string GetSelectedConcordanceRefFile(IWorkflowInfo workflow)
        {
            var analysisConfig = workflow.GetAnalysisConfig();
            string concRefFile = string.Empty;
            foreach (Step s in analysisConfig.Steps)
            {
                // The step name is compared without regard to case, but the file name must match
                // concordance-ref-file exactly.
                if (s.Name.Equals("sample_qc", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (AnalysisFile file in s.AnalysisFiles)
                    {
                        if (file.Name == "concordance-ref-file" && !String.IsNullOrEmpty(file.FileName))
                        {
                            // When several matching entries have a non-empty name, the last one
                            // wins. An empty string is returned when none match.
                            concRefFile = AppendLibraryPathIfRequired(file.FileName, workflow.LibraryPath);
                        }
                    }
                }
            }

            return concRefFile;
        }
    }
}
