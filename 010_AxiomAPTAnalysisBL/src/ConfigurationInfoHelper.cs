/*
 * Builds the ordered key/value argument lists that the workflow passes to APT for each analysis
 * stage. Each builder combines fixed output paths, threshold categories, analysis-file entries
 * from the workflow's configuration and extra parameters from application settings. Bare file
 * names are resolved against the workflow's library folder through AppendLibraryPathIfRequired.
 * Several builders copy a library arg-file into OutputPath\Temp and point APT at the copy, and the
 * genotyping and sample QC lists are reordered so that chosen keys follow arg-file. GetAPTTempDir
 * picks the temp-dir every builder passes, and WriteThresholds writes a readable summary of the
 * same configuration to the workflow log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using DataAccess;
using AGATHA_Library;
using AxiomAPTAnalysisBL.Properties;
using DataAccess.Configuration;

namespace AxiomAPTAnalysisBL
{
    /// <summary>
    /// Contains methods to read job order information for each stage in the workflow. 
    /// Will combine logic from xml config, analysis config entered by the user.
    /// Ultimately will put together an argument list to the WorkflowStep apt-runner uses to invoke APT.
    /// </summary>
    internal class ConfigurationInfoHelper
    {
        #region Additonal parameters if any

        /// <summary>
        /// Parses the parameters for the step and adds as key and value pair.
        /// </summary>
        /// <param name="addParamsCsv">The csv containing the additonal parameters.</param>
        /// <param name="configuratioParametersList">The configuratio parameters list.</param>
        public static void UseAdditionalParametersIfAny(string addParamsCsv, List<KeyValuePair<string, string>> configuratioParametersList)
        {
            // Any exception during parsing is swallowed by the empty catch. Pairs added before the
            // failure stay in the list and the rest of the string is lost, so callers never see a
            // parse error.
            try
            {
                // A null or empty string, or a null target list, makes the call a no-op rather
                // than an error, so callers can pass settings values that may be unset.
                if (string.IsNullOrEmpty(addParamsCsv) || configuratioParametersList == null)
                {
                    return;
                }

                // The string is split on commas first and each piece on '=' below. Pairs are
                // appended in the order they appear in the string, after anything the caller
                // already put in the list.
                foreach (var paramPair in Utils.ParseLine(addParamsCsv, ','))
                {
                    if (!string.IsNullOrEmpty(addParamsCsv))
                    {
                        var valuepair = Utils.ParseLine(paramPair, '=');
                        // Only pieces that split into exactly two parts become a pair. Pieces that
                        // yield fewer or more parts are dropped without any message.
                        if (valuepair.Count == 2)
                        {
                            configuratioParametersList.Add(new KeyValuePair<string, string>(valuepair[0], valuepair[1]));
                        }
                    }
                }
            }
            catch
            {
                // ignored	
            }
        }

        #endregion

        #region Thresholding


        /// <summary>
        /// Reads the threshold configuration information otv.
        /// </summary>
        /// <param name="workflow">The workflow.</param>
        /// <param name="posteriorsFile">The posteriors file.</param>
        /// <param name="pidfile">The PID file.</param>
        /// <param name="otvCallerOutput">The otv caller output.</param>
        /// <returns></returns>
        public static List<KeyValuePair<string, string>> ReadThresholdConfigurationInformationOtv(IWorkflowInfo workflow, string posteriorsFile, string pidfile, string otvCallerOutput)
        {
            // Fixed argument set for the OTV caller with a batch folder. The caller reads the
            // posteriors and PID files and writes into otvCallerOutput, with output-otv-only
            // "false" and update-blob "true". The batch folder comes from
            // workflow.SuitcaseFilePath. No threshold category is read.
            List<KeyValuePair<string, string>> apt_paramsOTV = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("posterior-file", posteriorsFile),
                new KeyValuePair<string, string>("pid-file", pidfile),
                new KeyValuePair<string, string>("batch-folder", workflow.SuitcaseFilePath),
                new KeyValuePair<string, string>("output-otv-only", "false"),
                new KeyValuePair<string, string>("update-blob", "true"),
                new KeyValuePair<string, string>("output-dir", otvCallerOutput)
            };

            return apt_paramsOTV;
        }

        /// <summary>
        /// Reads the threshold configuration information OTV no PKG.
        /// </summary>
        /// <param name="workflow">The workflow.</param>
        /// <param name="posteriorsFile">The posteriors file.</param>
        /// <param name="summaryFile">The summary file.</param>
        /// <param name="pidfile">The pidfile.</param>
        /// <param name="callFile">The call file.</param>
        /// <param name="confidencesFile">The confidences file.</param>
        /// <param name="otvCallerOutput">The otv caller output.</param>
        /// <returns></returns>
        public static List<KeyValuePair<string, string>> ReadThresholdConfigurationInformationOTV_NoPkg(IWorkflowInfo workflow, string posteriorsFile, string summaryFile, string pidfile, string callFile, string confidencesFile, string otvCallerOutput)
        {
            // Instead of a batch folder and update-blob, this variant names the summary, call and
            // confidence files individually. output-otv-only stays "false" as in the batch-folder
            // variant.
            List<KeyValuePair<string, string>> apt_paramsOTV = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("posterior-file", posteriorsFile),
                new KeyValuePair<string, string>("summary-file", summaryFile),
                new KeyValuePair<string, string>("pid-file", pidfile),
                new KeyValuePair<string, string>("call-file", callFile),
                new KeyValuePair<string, string>("confidence-file", confidencesFile),
                new KeyValuePair<string, string>("output-otv-only", "false"),
                new KeyValuePair<string, string>("output-dir", otvCallerOutput)
            };

            return apt_paramsOTV;
        }

        /// <summary>
        /// Reads the threshold configuration PS class suppl used by psmetrics.
        /// </summary>
        /// <param name="workflow">The workflow.</param>
        /// <returns></returns>
        public static List<KeyValuePair<string, string>> ReadThresholdConfigPsClassSupplUsedByPsmetrics(IWorkflowInfo workflow)
        {
            // Collects only the clustermin threshold of the ps_supplemental category.
            // ReadThresholdConfigurationInforPsSupplemental collects every other threshold of that
            // category, so the two methods split the category between them.
            List<KeyValuePair<string, string>> apt_params = new List<KeyValuePair<string, string>>();

            foreach (ThresholdStep step in workflow.GetThresholdConfig().Categories)
            {
                // A null category ends the whole scan and returns null, discarding anything
                // already collected. Callers must handle a null list as well as an empty one.
                if (step == null)
                {
                    return null;
                }

                // Category names are compared with the ordinal, case-sensitive != operator, while
                // the analysis-step lookups in this class ignore case.
                if (step.Name != "ps_supplemental")
                {
                    continue;
                }

                foreach (var thisTh in step.Thresholds)
                {
                    float fValue;

                    // Blank values are skipped before any parse is tried, and the name test here
                    // is case-sensitive.
                    if (thisTh.Name == "clustermin" && !string.IsNullOrWhiteSpace(thisTh.Value))
                    {

                        if (!Utils.TryParseFloat(thisTh.Value, out fValue))
                        {
                            continue;
                        }

                        // The original text is passed on, not the parsed float, so the value
                        // reaches APT exactly as stored in the configuration.
                        apt_params.Add(new KeyValuePair<string, string>(thisTh.Name, thisTh.Value));
                    }
                }
            }

            return apt_params;
        }

        /// <summary>
        /// Reads the threshold configuration information for ps supplemental.
        /// </summary>
        /// <param name="workflow">The workflow.</param>
        /// <returns></returns>
        public static List<KeyValuePair<string, string>> ReadThresholdConfigurationInforPsSupplemental(IWorkflowInfo workflow)
        {
            // Collects the ps_supplemental thresholds other than clustermin, with float values
            // rewritten in plain decimal notation.
            List<KeyValuePair<string, string>> apt_params = new List<KeyValuePair<string, string>>();

            foreach (ThresholdStep step in workflow.GetThresholdConfig().Categories)
            {
                if (step == null)
                {
                    return null;
                }

                if (step.Name != "ps_supplemental")
                {
                    continue;
                }

                foreach (var thisTh in step.Thresholds)
                {
                    // clustermin is left to ReadThresholdConfigPsClassSupplUsedByPsmetrics, and
                    // this match ignores case.
                    if (thisTh.Name.Equals("clustermin", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // Float values go through ConvertFloatToDecimal, which writes exponent
                    // notation out in full, e.g. "1E-05" becomes "0.00001". A blank or unparseable
                    // float value comes back unchanged and is still added to the list.
                    if (thisTh.DataType == "float")
                    {
                        apt_params.Add(new KeyValuePair<string, string>(thisTh.Name, ConvertFloatToDecimal(thisTh.Value)));
                    }
                    else if (!string.IsNullOrWhiteSpace(thisTh.Value))
                    {
                        // Non-float thresholds are added only when their text is not blank.
                        apt_params.Add(new KeyValuePair<string, string>(thisTh.Name, thisTh.Value));
                    }
                }
            }

            return apt_params;
        }

        /// <summary>
        /// Reads the analysis configuration for ps classification.
        /// </summary>
        /// <param name="workflow">The workflow.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public static List<KeyValuePair<string, string>> ReadAnalysisConfigurationForPsClassification(IWorkflowInfo workflow)
        {
            List<KeyValuePair<string, string>> apt_params = new List<KeyValuePair<string, string>>();

            // Finds the psct-file entry of the probeset_genotyping step, comparing both names
            // case-insensitively. A missing step or entry leaves psct null through the ?. chain,
            // and the method then returns an empty list.
            var psct = workflow.GetAnalysisConfig().Steps
                .FirstOrDefault(s => s.Name.Equals("probeset_genotyping", StringComparison.OrdinalIgnoreCase))?.AnalysisFiles
                .FirstOrDefault(a => a.Name.Equals("psct-file", StringComparison.OrdinalIgnoreCase));

            if (psct != null && !string.IsNullOrEmpty(psct.FileName))
            {
                // A bare file name is taken from the library folder and a path with a directory is
                // used as given. The resolved path is then checked on disk.
                var fullPsct = AppendLibraryPathIfRequired(psct.FileName, workflow.LibraryPath);
                if (File.Exists(fullPsct))
                {
                    // The key is the entry's own Name, which matched "psct-file" ignoring case, so
                    // its stored casing reaches APT unchanged.
                    apt_params.Add(new KeyValuePair<string, string>(psct.Name, fullPsct));
                }
                else
                {
                    // Message is set on the workflow before the throw, so the reason can still be
                    // read from the workflow object after the exception unwinds.
                    workflow.Message = "Could not find " + psct.FileName + " specified in analysis settings";
                    throw new ArgumentException(workflow.Message);
                }
            }

            return apt_params;
        }

        /// <summary>
        /// Reads the threshold configuration information PS classification supplemental.
        /// </summary>
        /// <param name="workflow">The workflow.</param>
        /// <param name="posteriorsFile">The posteriors file.</param>
        /// <param name="psClassificationSupplementalOutput">The ps classification supplemental output.</param>
        /// <returns></returns>
        public static List<KeyValuePair<string, string>> ReadThresholdConfigurationInformationPsClassificationSupplemental(IWorkflowInfo workflow, string posteriorsFile, string psClassificationSupplementalOutput)
        {
            // The four fixed entries come first, ahead of any threshold pairs, and
            // batch-folder-add-file is always "true".
            List<KeyValuePair<string, string>> apt_params = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("posterior-file", posteriorsFile),
                new KeyValuePair<string, string>("batch-folder", workflow.SuitcaseFilePath),
                new KeyValuePair<string, string>("output-dir", psClassificationSupplementalOutput),
                new KeyValuePair<string, string>("batch-folder-add-file", "true")
            };

            // A null category returns null even though the fixed entries were already built.
            foreach (ThresholdStep step in workflow.GetThresholdConfig().Categories)
            {
                if (step == null)
                {
                    return null;
                }

                if (step.Name != "ps_supplemental")
                {
                    continue;
                }

                foreach (var thisTh in step.Thresholds)
                {
                    // Float values are checked with Utils.TryParseFloat but passed as their
                    // original text, not rewritten by ConvertFloatToDecimal. clustermin is not
                    // excluded here, so it appears along with the other thresholds.
                    if (thisTh.DataType == "float")
                    {
                        if (string.IsNullOrWhiteSpace(thisTh.Value))
                        {
                            continue;
                        }

                        float fValue;
                        if (!Utils.TryParseFloat(thisTh.Value, out fValue))
                        {
                            continue;
                        }

                        apt_params.Add(new KeyValuePair<string, string>(thisTh.Name, thisTh.Value));
                    }
                    else if (!string.IsNullOrWhiteSpace(thisTh.Value))
                    {
                        apt_params.Add(new KeyValuePair<string, string>(thisTh.Name, thisTh.Value));
                    }
                }
            }

            return apt_params;
        }

        /// <summary>
        /// Reads the threshold configuration information ps classification supplemental no pkg.
        /// </summary>
        /// <param name="workflow">The workflow.</param>
        /// <param name="posteriorsFile">The posteriors file.</param>
        /// <param name="summaryFile">The summary file.</param>
        /// <param name="callfile">The callfile.</param>
        /// <param name="psPerformancefile">The ps performancefile.</param>
        /// <param name="psClassificationSupplementalOutput">The ps classification supplemental output.</param>
        /// <returns></returns>
        public static List<KeyValuePair<string, string>> ReadThresholdConfigurationInformationPsClassificationSupplemental_NoPkg(IWorkflowInfo workflow, string posteriorsFile, string summaryFile, string callfile, string psPerformancefile, string psClassificationSupplementalOutput)
        {
            // The performance, summary and call files are named explicitly and no batch-folder
            // entry is given. The threshold handling below matches the batch-folder variant.
            List<KeyValuePair<string, string>> apt_params = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("performance-file", psPerformancefile),
                new KeyValuePair<string, string>("summary-file", summaryFile),
                new KeyValuePair<string, string>("call-file", callfile),
                new KeyValuePair<string, string>("posterior-file", posteriorsFile),
                new KeyValuePair<string, string>("output-dir", psClassificationSupplementalOutput),
                new KeyValuePair<string, string>("batch-folder-add-file", "true")
            };

            // Only the ps_supplemental category contributes. A null category anywhere in the list
            // returns null.
            foreach (ThresholdStep step in workflow.GetThresholdConfig().Categories)
            {
                if (step == null)
                {
                    return null;
                }

                if (step.Name != "ps_supplemental")
                {
                    continue;
                }

                foreach (var thisTh in step.Thresholds)
                {
                    // A float value must be non-blank and accepted by Utils.TryParseFloat to be
                    // added. A non-float value only needs to be non-blank.
                    if (thisTh.DataType == "float")
                    {
                        if (string.IsNullOrWhiteSpace(thisTh.Value))
                        {
                            continue;
                        }

                        float fValue;

                        if (!Utils.TryParseFloat(thisTh.Value, out fValue))
                        {
                            continue;
                        }

                        apt_params.Add(new KeyValuePair<string, string>(thisTh.Name, thisTh.Value));
                    }
                    else if (!string.IsNullOrWhiteSpace(thisTh.Value))
                    {
                        apt_params.Add(new KeyValuePair<string, string>(thisTh.Name, thisTh.Value));
                    }
                }
            }

            return apt_params;
        }

        #endregion

        #region Convert float to decimal floating point notation


        /// <summary>
        /// Converts the float to decimal. evaluates current value
        /// </summary>
        /// <param name="curVal">The cur value.</param>
        public static string ConvertFloatToDecimal(string curVal)
        {
            // Input that cannot be converted is returned exactly as it came in, so callers can
            // pass raw threshold text without checking it first.
            var curReturn = curVal;
            if (string.IsNullOrWhiteSpace(curVal))
            {
                return curReturn;
            }

            double testParse;

            // Utils.TryParseDouble is the gate: only text it accepts reaches decimal.Parse below.
            if (!Utils.TryParseDouble(curVal, out testParse))
            {
                return curReturn;
            }

            // Parsing as decimal with NumberStyles.Float accepts exponent forms, and ToString
            // writes the decimal without an exponent, e.g. "2.5e-3" becomes "0.0025" and "97"
            // stays "97". Trailing zeros are kept as decimal scale, so "0.50" stays "0.50". A
            // magnitude beyond decimal's range, such as "1e30", passes the double check but makes
            // decimal.Parse throw OverflowException.
            curReturn = decimal.Parse(curVal, System.Globalization.NumberStyles.Float, Utils.EnglishCulture).ToString(Utils.EnglishCulture);
            return curReturn;
        }

        #endregion

        #region SNPQC 

        /// <summary>
        /// Reads the threshold configuration information snpqc.
        /// </summary>
        /// <param name="workflow">The workflow.</param>
        /// <param name="currentThreshold">The current threshold.</param>
        /// <returns></returns>
        public static List<KeyValuePair<string, string>> ReadThresholdConfigurationInformationSnpqc(IWorkflowInfo workflow, ThresholdConfiguration currentThreshold)
        {
            // A null threshold configuration returns null rather than an empty list.
            if (currentThreshold == null)
            {
                return null;
            }
            var thApt = new List<KeyValuePair<string, string>>();
            // ps2snp-file is placed first, resolved against the library folder. An empty result,
            // from a missing entry or a null analysis configuration, leaves it out.
            string ps2snpParam = ReadAnalysisConfigurationPs2_snp_file(workflow.GetAnalysisConfig(), workflow.LibraryPath);
            if (!string.IsNullOrEmpty(ps2snpParam))
            {
                thApt.Add(new KeyValuePair<string, string>("ps2snp-file", ps2snpParam));
            }

            foreach (ThresholdStep currentStep in currentThreshold.Categories)
            {
                if (currentStep == null)
                {
                    return null;
                }

                // The snp_qc category is always used, and MA_SNP_qc only when
                // MA_SnpQCCategorySupported accepts it for this workflow. Both feed the same list,
                // so a name present in both categories appears twice.
                if (currentStep.Name != "snp_qc" && !MA_SnpQCCategorySupported(workflow, currentStep))
                {
                    continue;
                }

                foreach (var thisTh in currentStep.Thresholds)
                {
                    // Float values must be non-blank and parse with Utils.TryParseFloat, and they
                    // are added as their original text. Other types need only non-blank text.
                    if (thisTh.DataType == "float")
                    {
                        if (string.IsNullOrWhiteSpace(thisTh.Value))
                        {
                            continue;
                        }
                        float fValue;
                        if (!Utils.TryParseFloat(thisTh.Value, out fValue))
                        {
                            continue;
                        }

                        thApt.Add(new KeyValuePair<string, string>(thisTh.Name, thisTh.Value));
                    }
                    else if (!string.IsNullOrWhiteSpace(thisTh.Value))
                    {
                        thApt.Add(new KeyValuePair<string, string>(thisTh.Name, thisTh.Value));
                    }
                }
            }

            return thApt;
        }

        /// <summary>
        /// Support for the MA_SNP_qc category - execute the MA_SNP_qc category only for the workflows it lists.
        /// </summary>
        /// <param name="workflow">The workflow.</param>
        /// <param name="category">The category.</param>
        /// <returns></returns>
        public static bool MA_SnpQCCategorySupported(IWorkflowInfo workflow, ThresholdStep category)
        {
            // Only a category named exactly MA_SNP_qc can return true. Every other category,
            // snp_qc included, gets false, so callers test snp_qc separately.
            if (category.Name == "MA_SNP_qc")
            {
                // Null means all workflows.
                if (category.WorkflowKeys == null)
                {
                    return true;
                }

                // A non-null key list limits the category to workflows whose
                // WorkflowMode.WorkflowName it contains, so an empty list matches no workflow.
                return category.WorkflowKeys.Contains(workflow.WorkflowMode.WorkflowName);
            }

            return false;
        }
        #endregion

        #region SAMPLEQC 

        /// <summary>
        /// Reads the threshold configuration information sample qc.
        /// </summary>
        /// <param name="workflow">The workflow.</param>
        /// <returns></returns>
        public static List<Threshold> ReadThresholdConfigurationInformationSampleQc(IWorkflowInfo workflow)
        {
            // Returns Threshold objects rather than key/value pairs, so callers keep each
            // threshold's other properties along with the normalized value.
            var currentThreshold = workflow.GetThresholdConfig();
            if (currentThreshold == null)
            {
                return null;
            }
            var thApt = new List<Threshold>();

            foreach (ThresholdStep currentStep in currentThreshold.Categories)
            {
                if (currentStep == null)
                {
                    // A null category discards what was collected and returns null.
                    return null;
                }

                if (currentStep.Name != "sample_qc")
                {
                    continue;
                }

                foreach (var thisTh in currentStep.Thresholds)
                {
                    // Only the seven names listed below are kept. Each is cloned and its Value is
                    // replaced on the clone by ConvertFloatToDecimal, so the change is not written
                    // to thisTh.
                    switch (thisTh.Name)
                    {
                        // Float type thresholds that require validation and rounding
                        case "axiom_dishqc_DQC":
                        case "plate_qc_averagecallrate":
                        case "ctrl_min_snp_comparisons":
                        case "plate_qc_percentsamplespassed":
                        case "qc_call_rate":
                        case "plate_qc_average_call_rate_warning":
                        case "ctrl_min_concordance":
                            var thClone = thisTh.Clone();
                            thClone.Value = ConvertFloatToDecimal(thisTh.Value);
                            thApt.Add(thClone);
                            break;
                        default:
                            continue;
                    }
                }
            }

            return thApt;
        }
        #endregion

        #region CNDISCOVERY 

        /// <summary>
        /// Reads the threshold configuration information for copynumber discovery.
        /// </summary>
        /// <param name="workflow">The workflow.</param>
        /// <returns></returns>
        public static List<Threshold> ReadThresholdConfigurationInformationCopynumberDiscovery(IWorkflowInfo workflow)
        {
            // Two categories are read. cn_sample_qc contributes only its four listed limits, while
            // cn_discovery_region_qc contributes every threshold it holds, each as a clone with
            // its value normalized.
            var currentThreshold = workflow.GetThresholdConfig();
            if (currentThreshold == null)
            {
                return null;
            }
            var thApt = new List<Threshold>();

            foreach (ThresholdStep currentStep in currentThreshold.Categories)
            {
                if (currentStep == null)
                {
                    // A null category returns null, discarding thresholds already gathered from
                    // earlier categories.
                    return null;
                }

                if (currentStep.Name == "cn_sample_qc")
                {
                    foreach (var thisTh in currentStep.Thresholds)
                    {
                        switch (thisTh.Name)
                        {
                            // Float type thresholds that require validation and rounding
                            case "mapd-max":
                            case "waviness-sd-max":
                            case "mapdc-max":
                            case "waviness-sdc-max":
                                var thClone = thisTh.Clone();
                                thClone.Value = ConvertFloatToDecimal(thisTh.Value);
                                thApt.Add(thClone);
                                break;
                            default:
                                continue;
                        }
                    }
                }
                else if (currentStep.Name == "cn_discovery_region_qc")
                {
                    foreach (var thisTh in currentStep.Thresholds)
                    {
                        // Every region threshold goes through ConvertFloatToDecimal whatever its
                        // data type. Non-numeric text comes through unchanged, because that
                        // conversion returns unparseable input as it is.
                        var thClone = thisTh.Clone();
                        thClone.Value = ConvertFloatToDecimal(thisTh.Value);
                        thApt.Add(thClone);
                    }

                }
            }

            return thApt;

        }

        #endregion

        #region COPYNUMBERFIXED 

        /// <summary>
        /// Reads the threshold configuration information copynumber fixed region.
        /// </summary>
        /// <param name="workflow">The workflow.</param>
        /// <returns></returns>
        public static List<Threshold> ReadThresholdConfigurationInformationCopynumberFixedRegion(IWorkflowInfo workflow)
        {
            // Same as the discovery reader except that only cn_sample_qc is read, so region
            // thresholds never appear in this list.
            var currentThreshold = workflow.GetThresholdConfig();
            if (currentThreshold == null)
            {
                return null;
            }
            var thApt = new List<Threshold>();

            foreach (ThresholdStep currentStep in currentThreshold.Categories)
            {
                if (currentStep == null)
                {
                    return null;
                }

                if (currentStep.Name == "cn_sample_qc")
                {
                    foreach (var thisTh in currentStep.Thresholds)
                    {
                        switch (thisTh.Name)
                        {
                            // Float type thresholds that require validation and rounding
                            case "mapd-max":
                            case "waviness-sd-max":
                            case "mapdc-max":
                            case "waviness-sdc-max":
                                var thClone = thisTh.Clone();
                                thClone.Value = ConvertFloatToDecimal(thisTh.Value);
                                thApt.Add(thClone);
                                break;
                            default:
                                continue;
                        }
                    }
                }
            }

            return thApt;

        }

        #endregion

        #region Analysis configuration related

        /// <summary>
        /// Appends the library path.
        /// </summary>
        /// <param name="orgFname">The org fname.</param>
        /// <param name="libPath">The lib path.</param>
        /// <returns></returns>
        public static string AppendLibraryPathIfRequired(string orgFname, string libPath)
        {
            // Path.GetDirectoryName returns an empty string for a bare name, so "Chip.r1.xml"
            // becomes libPath\Chip.r1.xml. "D:\lib\Chip.r1.xml" and "sub\Chip.r1.xml" are returned
            // unchanged, and the second stays relative.
            return string.IsNullOrEmpty(Path.GetDirectoryName(orgFname)) ? Path.Combine(libPath, orgFname) : orgFname;
        }

        #region SimpleRefCreation

        /// <summary>
        /// Reads the analysis configuration information simple reference creation.
        /// </summary>
        /// <param name="workflow">The workflow.</param>
        /// <returns></returns>
        public static List<KeyValuePair<string, string>> ReadAnalysisConfigurationInformationSimpleRefCreation(IWorkflowInfo workflow)
        {
            JobOrderHelper.LogToFile("Workflow output path: " + workflow.OutputPath);
            // tempDir (OutputPath\Temp) receives the edited copy of the arg-file, while curTemp
            // from GetAPTTempDir is what APT gets as temp-dir, and the two can be different
            // folders.
            var tempDir = Path.Combine(workflow.OutputPath, "Temp");
            JobOrderHelper.LogToFile("tempDir: " + tempDir);
            var curTemp = GetAPTTempDir(workflow.OutputPath);
            JobOrderHelper.LogToFile("apt tempDir: " + curTemp);

            var apt_paramsGenotyping = new List<KeyValuePair<string, string>>();

            // Only the copynumber_ref_file step, matched ignoring case, supplies the files for
            // reference creation.
            var cn_ref_step = workflow.GetAnalysisConfig().Steps.FirstOrDefault(s => s.Name.Equals("copynumber_ref_file", StringComparison.OrdinalIgnoreCase));

            // Without that step the list is returned empty, without even a temp-dir entry.
            if (cn_ref_step == null)
            {
                return apt_paramsGenotyping;
            }

            // Add the always required tmp folder
            apt_paramsGenotyping.Add(new KeyValuePair<string, string>("temp-dir", curTemp));

            // The ?? gives a new list only when the step has none. Otherwise this is the step's
            // own list, so the Remove further down changes the step object itself.
            var analysisFiles = cn_ref_step.AnalysisFiles ?? new List<AnalysisFile>();

            // Add the optional SC - we need to write a temp copy, since the config file is reused (all analysis file info stored in a json inside the xml).
            var analysisFile = analysisFiles.FirstOrDefault(a => a.Name.Equals("arg-file", StringComparison.OrdinalIgnoreCase));
            if (analysisFile != null)
            {
                var curVal = AppendLibraryPathIfRequired(analysisFile.FileName, workflow.LibraryPath);

                // Path.GetFileName drops any directory from the configured name, so an arg-file
                // "lib\X.apt2.xml" is copied to OutputPath\Temp\ChangedSCX.apt2.xml, and only that
                // copy's path reaches APT.
                var changedPath = Path.Combine(tempDir, "ChangedSC" + Path.GetFileName(analysisFile.FileName));
                JobOrderHelper.CopyLibXml(curVal, changedPath);

                // Append the changed arg-file path.
                apt_paramsGenotyping.Add(new KeyValuePair<string, string>(analysisFile.Name, changedPath));

                // We no longer need the arg-file - it is now a label for "Use Supplied SC".
                analysisFiles.Remove(analysisFile);
            }

            // Entries with no file name are skipped. A bare name is put under the library folder
            // and a path with a directory is used as written, the same rule
            // AppendLibraryPathIfRequired applies.
            foreach (AnalysisFile currentAF in analysisFiles)
            {
                if (string.IsNullOrEmpty(currentAF.FileName))
                {
                    continue;
                }
                if (string.IsNullOrEmpty(Path.GetDirectoryName(currentAF.FileName)))
                {
                    // Use the library folder to find any of the base names - these will always all be in the same place.
                    apt_paramsGenotyping.Add(new KeyValuePair<string, string>(currentAF.Name, Path.Combine(workflow.LibraryPath, currentAF.FileName)));
                }
                else
                {
                    apt_paramsGenotyping.Add(new KeyValuePair<string, string>(currentAF.Name, currentAF.FileName));
                }
            }

            // Also add the selected files path last. 
            apt_paramsGenotyping.Add(new KeyValuePair<string, string>("analysis-files-path", workflow.LibraryPath));
            // Example: BatchName "Run7" gives LibraryPath\custom\Run7.cn_models, so the new
            // reference is written into the library's custom subfolder, not the output folder.
            apt_paramsGenotyping.Add(new KeyValuePair<string, string>("new-reference-file", Path.Combine(workflow.LibraryPath, "custom", workflow.BatchName + ".cn_models")));

            return apt_paramsGenotyping;

        }

        #endregion

        #region COPYNUMBERDISCOVERY 

        /// <summary>
        /// Reads the analysis configuration information for copynumber discovery.
        /// </summary>
        /// <param name="workflow">The workflow.</param>
        /// <returns></returns>
        public static List<KeyValuePair<string, string>> ReadAnalysisConfigurationInformationCopynumberDiscovery_GTStep(IWorkflowInfo workflow)
        {
            // Same steps as the simple reference builder, applied to the cn_genotyping step and
            // without a new-reference-file entry.
            JobOrderHelper.LogToFile("Workflow output path: " + workflow.OutputPath);
            var tempDir = Path.Combine(workflow.OutputPath, "Temp");
            JobOrderHelper.LogToFile("tempDir: " + tempDir);
            var curTemp = GetAPTTempDir(workflow.OutputPath);
            JobOrderHelper.LogToFile("apt tempDir: " + curTemp);

            var apt_paramsGenotyping = new List<KeyValuePair<string, string>>();

            // A missing cn_genotyping step returns an empty list with no temp-dir.
            var cn_step = workflow.GetAnalysisConfig().Steps.FirstOrDefault(s => s.Name.Equals("cn_genotyping", StringComparison.OrdinalIgnoreCase));

            if (cn_step == null)
            {
                return apt_paramsGenotyping;
            }

            // Add the always required tmp folder
            apt_paramsGenotyping.Add(new KeyValuePair<string, string>("temp-dir", curTemp));

            var analysisFiles = cn_step.AnalysisFiles ?? new List<AnalysisFile>();

            // Add the optional SC - we need to write a temp copy, since the config file is reused (all analysis file info stored in a json inside the xml).
            var analysisFile = analysisFiles.FirstOrDefault(a => a.Name.Equals("arg-file", StringComparison.OrdinalIgnoreCase));
            if (analysisFile != null)
            {
                var curVal = AppendLibraryPathIfRequired(analysisFile.FileName, workflow.LibraryPath);

                var changedPath = Path.Combine(tempDir, "ChangedSC" + Path.GetFileName(analysisFile.FileName));
                // The copy keeps the ChangedSC prefix, so this builder and the sample QC and
                // reference builders map the same source file to the same copy path.
                JobOrderHelper.CopyLibXml(curVal, changedPath);

                // Append the changed arg-file path.
                apt_paramsGenotyping.Add(new KeyValuePair<string, string>(analysisFile.Name, changedPath));

                // We no longer need the arg-file - it is now a label for "Use Supplied SC".
                analysisFiles.Remove(analysisFile);
            }

            // After the arg-file is taken out, the remaining entries are added in list order.
            // Empty names are skipped and bare names are put under the library folder.
            foreach (AnalysisFile currentAF in analysisFiles)
            {
                if (string.IsNullOrEmpty(currentAF.FileName))
                {
                    continue;
                }
                if (string.IsNullOrEmpty(Path.GetDirectoryName(currentAF.FileName)))
                {
                    // Use the library folder to find any of the base names - these will always all be in the same place.
                    apt_paramsGenotyping.Add(new KeyValuePair<string, string>(currentAF.Name, Path.Combine(workflow.LibraryPath, currentAF.FileName)));
                }
                else
                {
                    apt_paramsGenotyping.Add(new KeyValuePair<string, string>(currentAF.Name, currentAF.FileName));
                }
            }

            // Also add the selected files path last. 
            apt_paramsGenotyping.Add(new KeyValuePair<string, string>("analysis-files-path", workflow.LibraryPath));

            return apt_paramsGenotyping;

        }
        #endregion

        #region CNAnalysis

		/// <summary>
		/// Reads the analysis configuration information copynumber_CN step.
		/// </summary>
		/// <param name="workflow">The workflow.</param>
		/// <param name="stepName">cn_genotyping, copy_number_legacy or copy_number_fixed</param>
		/// <returns></returns>
		public static List<KeyValuePair<string, string>> ReadAnalysisConfigurationInformationCopynumber_CNStep(IWorkflowInfo workflow, string stepName)
		{
			JobOrderHelper.LogToFile("Workflow output path: " + workflow.OutputPath);
			var tempDir = Path.Combine(workflow.OutputPath, "Temp");
			JobOrderHelper.LogToFile("tempDir: " + tempDir);
			var curTemp = GetAPTTempDir(workflow.OutputPath);
			JobOrderHelper.LogToFile("apt tempDir: " + curTemp);

			var apt_paramsGenotyping = new List<KeyValuePair<string, string>>();

			// stepName is matched ignoring case, so callers may pass any casing for the lookup.
			var cn_step = workflow.GetAnalysisConfig().Steps.FirstOrDefault(s => s.Name.Equals(stepName, StringComparison.OrdinalIgnoreCase));

			if(cn_step == null)
			{
				return apt_paramsGenotyping;
			}

			// This comparison is exact and case-sensitive, while the step lookup above ignores
			// case.
			if(stepName == "copy_number_fixed")
			{
				// Add the always required temp folder
				apt_paramsGenotyping.Add(new KeyValuePair<string, string>("temp-dir", curTemp));
			}

			var analysisFiles = cn_step.AnalysisFiles ?? new List<AnalysisFile>();
			// No arg-file copy is made in this builder, so an arg-file entry is passed like any
			// other file, pointing at its library location.
			foreach(AnalysisFile currentAf in analysisFiles)
			{
				if(string.IsNullOrEmpty(currentAf.FileName))
				{
					continue;
				}
				if(string.IsNullOrEmpty(Path.GetDirectoryName(currentAf.FileName)))
				{
					// Use the library folder to find any of the base names - these will always all be in the same place.
					apt_paramsGenotyping.Add(new KeyValuePair<string, string>(currentAf.Name, Path.Combine(workflow.LibraryPath, currentAf.FileName)));
				}
				else
				{
					apt_paramsGenotyping.Add(new KeyValuePair<string, string>(currentAf.Name, currentAf.FileName));
				}
			}

			// Also add the selected files path last. 
			apt_paramsGenotyping.Add(new KeyValuePair<string, string>("analysis-files-path", workflow.LibraryPath));

			// Now the outputs that APT will need.
			apt_paramsGenotyping.Add(new KeyValuePair<string, string>("summary-file", Path.Combine(workflow.OutputPath, "AxiomGT1.summary.a5")));
			// The summary file above and these three outputs use fixed names directly in
			// OutputPath, whatever stepName was given.
			apt_paramsGenotyping.Add(new KeyValuePair<string, string>("report-file", Path.Combine(workflow.OutputPath, "AxiomGT1.report.txt")));
			apt_paramsGenotyping.Add(new KeyValuePair<string, string>("loh-calls-file", Path.Combine(workflow.OutputPath, "AxiomGT1.calls.txt")));
			apt_paramsGenotyping.Add(new KeyValuePair<string, string>("loh-confidences-file", Path.Combine(workflow.OutputPath, "AxiomGT1.confidences.txt")));

			// WorkflowName is compared exactly, and only the copy_number_discovery workflow gets a
			// y-probes-file entry.
			if(workflow.WorkflowMode.WorkflowName.Equals("copy_number_discovery"))
			{
				AddYProbesFile(workflow, apt_paramsGenotyping);
			}

			return apt_paramsGenotyping;
		}

		private static void AddYProbesFile(IWorkflowInfo workflow, List<KeyValuePair<string, string>> list)
		{
			// Searches the whole library folder tree and takes the first file whose name ends in
			// .chrYprobes or .chrWprobes, ignoring case. When several exist, the choice follows
			// file-system enumeration order. A missing LibraryPath makes EnumerateFiles throw, and
			// nothing here catches it.
			string yaToFind = Directory.EnumerateFiles(workflow.LibraryPath, "*.*", SearchOption.AllDirectories)
				.Where(s => s.EndsWith(".chrYprobes", StringComparison.OrdinalIgnoreCase) || s.EndsWith(".chrWprobes", StringComparison.OrdinalIgnoreCase))
				.FirstOrDefault();

			// When no such file exists no entry is added, and APT runs without a y-probes-file.
			if(!string.IsNullOrEmpty(yaToFind))
			{
				list.Add(new KeyValuePair<string, string>("y-probes-file", yaToFind));
			}
		}

		#endregion

		#region SampleQC

		/// <summary>
		/// Reads the analysis configuration information sample qc.
		/// </summary>
		/// <param name="workflow">The workflow.</param>
		/// <returns></returns>
		public static List<KeyValuePair<string, string>> ReadAnalysisConfigurationInformationSampleQc(IWorkflowInfo workflow)
        {
            // Builds the sample QC argument list from the sample_qc and general_analysis steps,
            // with a temp copy of the arg-file.
            IAnalysisConfiguration currentAnalysisConfig = workflow.GetAnalysisConfig();
            var apt_paramsSampleQc = new List<KeyValuePair<string, string>>();
            // Settings extras go first, so their keys precede temp-dir and the files. An
            // analysis-name from the settings is moved behind arg-file at the end.
            ConfigurationInfoHelper.UseAdditionalParametersIfAny(Settings.Default.SampleQCGTAdditionalParamsList, apt_paramsSampleQc);

            var tempDir = Path.Combine(workflow.OutputPath, "Temp");
            var curTemp = GetAPTTempDir(workflow.OutputPath);

            // temp-dir is always present, even if the loop below returns early.
            apt_paramsSampleQc.Add(new KeyValuePair<string, string>("temp-dir", curTemp));

            foreach (Step workflowStep in currentAnalysisConfig.Steps)
            {
                // Both steps feed the same list in configuration order, so general_analysis
                // entries may come before or after sample_qc ones.
                if (workflowStep.Name.Equals("sample_qc", StringComparison.OrdinalIgnoreCase) || workflowStep.Name.Equals("general_analysis", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (AnalysisFile curAf in workflowStep.AnalysisFiles)
                    {
                        switch (curAf.Name)
                        {
                            case "arg-file":
                                if (!string.IsNullOrEmpty(curAf.FileName))
                                {
                                    var curVal = AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath);
                                    //copy over this library file to the temp directory so we can change it.
                                    var changedPath = Path.Combine(tempDir, "ChangedSC" + Path.GetFileName(curAf.FileName)); ;
                                    // The library file is copied to the ChangedSC name and APT
                                    // gets the copy's path instead of the original.
                                    JobOrderHelper.CopyLibXml(curVal, changedPath);

                                    apt_paramsSampleQc.Add(new KeyValuePair<string, string>(curAf.Name, changedPath));
                                }
                                else
                                {//a path must be specified for the arg-file
                                    // An arg-file entry with no file name ends the build at once.
                                    // The list so far is returned without analysis-files-path and
                                    // without the reordering below.
                                    return apt_paramsSampleQc;
                                }
                                break;

                            case "probeset-ids":
                                if (string.IsNullOrEmpty(curAf.FileName))
                                {
                                    break;
                                }
                                apt_paramsSampleQc.Add(new KeyValuePair<string, string>(curAf.Name, AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath)));
                                break;

                            // A bare snp-priors-input-file is re-keyed with the "genotyping-node:"
                            // prefix, so it and the already prefixed entry handled next reach APT
                            // under the same key.
                            case "snp-priors-input-file":
                                {
                                    if (string.IsNullOrEmpty(curAf.FileName))
                                    {
                                        break;
                                    }
                                    var curVal = AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath);
                                    apt_paramsSampleQc.Add(
                                           new KeyValuePair<string, string>("genotyping-node:" + curAf.Name, curVal));
                                }
                                break;
                            case "genotyping-node:snp-priors-input-file":
                                if (string.IsNullOrEmpty(curAf.FileName))
                                {
                                    break;
                                }
                                apt_paramsSampleQc.Add(new KeyValuePair<string, string>(curAf.Name, AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath)));
                                break;
                            case "gender-file":
                                if (string.IsNullOrEmpty(curAf.FileName))
                                {
                                    break;
                                }
                                apt_paramsSampleQc.Add(new KeyValuePair<string, string>(curAf.Name, AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath)));
                                break;
                            case "genotypes":
                                if (string.IsNullOrEmpty(curAf.FileName))
                                {
                                    break;
                                }
                                apt_paramsSampleQc.Add(new KeyValuePair<string, string>(curAf.Name, AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath)));
                                break;
                            // read-inbred works in two modes. When IsInbred is false and no file
                            // is named, a checked entry adds SingleName with the ParameterValue
                            // text and an unchecked one adds nothing. Otherwise a named file is
                            // resolved and added, and IsInbred with no file adds nothing.
                            case "read-inbred":
                                if (!curAf.IsInbred && string.IsNullOrEmpty(curAf.FileName))
                                {
                                    if (!curAf.IsChecked)
                                    {
                                        break;
                                    }
                                    apt_paramsSampleQc.Add(new KeyValuePair<string, string>(curAf.SingleName, curAf.ParameterValue.ToString()));
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(curAf.FileName))
                                    {
                                        break;
                                    }
                                    apt_paramsSampleQc.Add(new KeyValuePair<string, string>(curAf.Name, AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath)));
                                }
                                break;
                            // Names not listed in this switch are ignored, and unlike the
                            // genotyping builder there is no default case.
                            case "annotation-file":
                                if (!string.IsNullOrEmpty(curAf.FileName))
                                {
                                    apt_paramsSampleQc.Add(new KeyValuePair<string, string>(curAf.Name, AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath)));
                                }
                                break;
                        }
                    }
                }
            }

            // Only analysis-name is moved here. If no arg-file entry exists the list keeps its
            // order.
            MoveParametersAfterByKey(new string[] { "analysis-name" }, "arg-file", apt_paramsSampleQc);

            // Added after the reordering, so analysis-files-path always ends the sample QC list.
            apt_paramsSampleQc.Add(new KeyValuePair<string, string>("analysis-files-path", workflow.LibraryPath));
 
            return apt_paramsSampleQc;
        }


        /// <summary>
        /// Reads the snp posteriors output file.
        /// </summary>
        /// <param name="workflow">The workflow.</param>
        /// <returns></returns>
        public static string ReadSnpPosteriorsOutputFileName(IWorkflowInfo workflow)
        {
            // Returns an empty string when nothing is found. Both key spellings are accepted, and
            // the last non-empty match across all probeset_genotyping steps wins.
            string snpPosteriorFile = string.Empty;

            foreach (Step genoStep in workflow.GetAnalysisConfig().Steps)
            {
                if (genoStep.Name.Equals("probeset_genotyping", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (AnalysisFile genoAf in genoStep.AnalysisFiles)
                    {
                        if (genoAf.Name == "snp-posteriors-output-file" || genoAf.Name == "genotyping-node:snp-posteriors-output-file")
                        {
                            if (!string.IsNullOrEmpty(genoAf.FileName))
                            {
                                snpPosteriorFile = AppendLibraryPathIfRequired(genoAf.FileName, workflow.LibraryPath);
                            }
                        }
                    }
                }
            }

            return snpPosteriorFile;
        }

        #endregion

        #region PsMetricsAllWorkFlows 

        /// <summary>
        /// Reads the analysis configuration information from the library file.
        /// </summary>
        /// <param name="workflow">The workflow.</param>
        /// <returns></returns>
        public static List<KeyValuePair<string, string>> ReadAnalysisConfigurationInformationForPsMetrics(IWorkflowInfo workflow)
        {
            // Name matching is exact and case-sensitive here, and every matching entry is added,
            // so duplicate entries give repeated keys.
            List<KeyValuePair<string, string>> apt_params = new List<KeyValuePair<string, string>>();
            foreach (Step workflowStep in workflow.GetAnalysisConfig().Steps)
            {
                if (workflowStep.Name.Equals("probeset_genotyping", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (AnalysisFile genoAf in workflowStep.AnalysisFiles)
                    {
                        if (genoAf.Name == "genotype-freq-file" && !string.IsNullOrEmpty(genoAf.FileName))
                        {
                            apt_params.Add(new KeyValuePair<string, string>(genoAf.Name, AppendLibraryPathIfRequired(genoAf.FileName, workflow.LibraryPath)));
                        }
                    }
                }
            }
            return apt_params;

        }

        #endregion

        #region PsClassificationAllWorkFlows 

        /// <summary>
        /// Reads the analysis configuration ps2_SNP file.
        /// </summary>
        /// <param name="curConfiguration">The current configuration.</param>
        /// <param name="libraryPath">The library path.</param>
        /// <returns></returns>
        public static string ReadAnalysisConfigurationPs2_snp_file(IAnalysisConfiguration curConfiguration, string libraryPath)
        {
            // A null configuration or no matching entry yields an empty string. With several
            // matches the last one wins.
            string fname = string.Empty;

            if (curConfiguration == null)
            {
                return string.Empty;
            }

            foreach (Step workflowStep in curConfiguration.Steps)
            {
                if (workflowStep.Name.Equals("probeset_genotyping", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (AnalysisFile genoAf in workflowStep.AnalysisFiles)
                    {
                        if (genoAf.Name == "ps2snp-file" && !string.IsNullOrEmpty(genoAf.FileName))
                        {
                            fname = AppendLibraryPathIfRequired(genoAf.FileName, libraryPath);
                        }
                    }
                }
            }
            return fname;
        }

        #endregion

        #region Genotyping

        /// <summary>
        /// Reads the various additional required parameters.
        /// </summary>
        /// <param name="workflow">The workflow.</param>
        /// <param name="log">Application log file</param>
        /// <returns></returns>
        public static List<KeyValuePair<string, string>> ReadAnalysisConfigurationInformationGenotyping(IWorkflowInfo workflow, string log)
        {
            // Builds the main genotyping argument list: settings extras, temp-dir, resolved files,
            // fixed output flags and the batch folder, then reordered and finished with optional
            // remote call files.
            IAnalysisConfiguration currentAnalysisConfig = workflow.GetAnalysisConfig();
            List<KeyValuePair<string, string>> analysisConfiguratioParametersList = new List<KeyValuePair<string, string>>();

            var genoParamStr = Settings.Default.GenotypingAdditionalParamsList;

            // If both these are true, use this custom argument instead of the default table-output=true 
            if (workflow.DiskCleanup && workflow.ReduceGenotypingBatchSize)
            {
                // Example: a settings value "a=1" becomes "a=1,genotyping-node:table-output=false"
                // before parsing, so the flag is just one more comma-separated pair.
                genoParamStr = genoParamStr + ",genotyping-node:table-output=false";
            }

            ConfigurationInfoHelper.UseAdditionalParametersIfAny(genoParamStr, analysisConfiguratioParametersList);
            string libXmlName = string.Empty;
            var tempDir = Path.Combine(workflow.OutputPath, "Temp");
            var curTemp = GetAPTTempDir(workflow.OutputPath);

            // temp-dir comes after the settings extras and before any file entries.
            analysisConfiguratioParametersList.Add(new KeyValuePair<string, string>("temp-dir", curTemp));

            foreach (Step workflowStep in currentAnalysisConfig.Steps.Where(s => s.Name.Equals("probeset_genotyping", StringComparison.OrdinalIgnoreCase) || s.Name.Equals("general_analysis", StringComparison.OrdinalIgnoreCase)))
            {
                foreach (AnalysisFile curAf in workflowStep.AnalysisFiles)
                {
                    switch (curAf.Name)
                    {
                        // The original library path is kept in libXmlName for the trust-check read
                        // below, while APT gets the ChangedGT copy. With several arg-file entries,
                        // libXmlName holds the last.
                        case "arg-file":
                            if (!string.IsNullOrEmpty(curAf.FileName))
                            {
                                libXmlName = AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath);
                                var changedPath = Path.Combine(tempDir, "ChangedGT" + Path.GetFileName(curAf.FileName));
                                JobOrderHelper.CopyLibXml(libXmlName, changedPath);
                                analysisConfiguratioParametersList.Add(new KeyValuePair<string, string>(curAf.Name, changedPath));
                            }
                            else
                            {
                                //a path must be specified for the arg-file
                                return analysisConfiguratioParametersList;
                            }
                            break;
                        case "probeset-ids":
                            if (string.IsNullOrEmpty(curAf.FileName))
                            {
                                break;
                            }
                            analysisConfiguratioParametersList.Add(new KeyValuePair<string, string>(curAf.Name, AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath)));
                            break;
                        // Like the sample QC builder, the bare priors key gets the
                        // "genotyping-node:" prefix so both spellings reach APT under one key.
                        case "snp-priors-input-file":
                            if (string.IsNullOrEmpty(curAf.FileName))
                            {
                                break;
                            }
                            analysisConfiguratioParametersList.Add(new KeyValuePair<string, string>("genotyping-node:" + curAf.Name, AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath)));
                            break;

                        case "genotyping-node:snp-priors-input-file":
                            if (string.IsNullOrEmpty(curAf.FileName))
                            {
                                break;
                            }
                            analysisConfiguratioParametersList.Add(new KeyValuePair<string, string>(curAf.Name, AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath)));
                            break;
                        // The multi-allele priors keys are passed under their stored names with no
                        // prefix added.
                        case "multi-allele-background-node:snp-priors-input-file":
                        case "multi-allele-pairwise-node:snp-priors-input-file":
                        case "multi-priors-input-file":
                            if (string.IsNullOrEmpty(curAf.FileName))
                            {
                                break;
                            }
                            analysisConfiguratioParametersList.Add(new KeyValuePair<string, string>(curAf.Name, AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath)));
                            break;
                        case "gender-file":
                            if (string.IsNullOrEmpty(curAf.FileName))
                            {
                                break;
                            }
                            analysisConfiguratioParametersList.Add(new KeyValuePair<string, string>(curAf.Name, AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath)));
                            break;
                        case "genotypes":
                            if (string.IsNullOrEmpty(curAf.FileName))
                            {
                                break;
                            }
                            analysisConfiguratioParametersList.Add(new KeyValuePair<string, string>(curAf.Name, AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath)));
                            break;
                        case "read-inbred":
                            if (!curAf.IsInbred && string.IsNullOrEmpty(curAf.FileName))
                            {
                                if (!curAf.IsChecked)
                                {
                                    break;
                                }
                                analysisConfiguratioParametersList.Add(new KeyValuePair<string, string>(curAf.SingleName, curAf.ParameterValue.ToString()));
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(curAf.FileName))
                                {
                                    break;
                                }
                                analysisConfiguratioParametersList.Add(new KeyValuePair<string, string>(curAf.Name, AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath)));
                            }
                            break;
                        case "annotation-file":
                            if (string.IsNullOrEmpty(curAf.FileName))
                            {
                                break;
                            }
                            analysisConfiguratioParametersList.Add(new KeyValuePair<string, string>(curAf.Name, AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath)));
                            break;
                        // The bare posteriors output key is prefixed the same way as the priors
                        // key.
                        case "snp-posteriors-output-file":
                            if (string.IsNullOrEmpty(curAf.FileName))
                            {
                                break;
                            }
                            analysisConfiguratioParametersList.Add(new KeyValuePair<string, string>("genotyping-node:" + curAf.Name, (AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath))));
                            break;
                        case "genotyping-node:snp-posteriors-output-file":
                            if (string.IsNullOrEmpty(curAf.FileName))
                            {
                                break;
                            }
                            analysisConfiguratioParametersList.Add(new KeyValuePair<string, string>(curAf.Name, AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath)));
                            break;
                        // Every other name goes to HandleOtherAnalysisFiles, which keeps only the
                        // override names in _rvcParameterNames and ignores the rest.
                        default:
                            HandleOtherAnalysisFiles(curAf, analysisConfiguratioParametersList);
                            break;
                    }
                }
            }

            // bool.ToString yields "True" or "False" with a capital first letter, and that text is
            // what APT receives.
            analysisConfiguratioParametersList.Add(new KeyValuePair<string, string>("summary-a5-output", workflow.SaveSummaryInA5Format.ToString()));

            // The trust-check flag is read from the original library file, not the ChangedGT copy.
            // A missing file or malformed XML throws out of this method, because nothing here
            // catches it.
            string enableTrustCheckAPTOut = null;
            if (!string.IsNullOrEmpty(libXmlName))
            {
                //read 
                enableTrustCheckAPTOut = ReadXmlFileAttributeValue(libXmlName, "//Parameter[@name='artifact-reduction-trustcheck']", "currentValue");
            }

            // Only a value equal to "true" in any casing adds the output flag. A missing parameter
            // gives null, a missing attribute gives an empty string, and neither adds anything.
            if (enableTrustCheckAPTOut != null && enableTrustCheckAPTOut.Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                analysisConfiguratioParametersList.Add(new KeyValuePair<string, string>("artifact-reduction-output-trustcheck", "true"));

            }

            // "2.0" is used unless application.settings supplies another BlobVersion value.
            string blobVersion = GetBlobVersion("2.0");
            analysisConfiguratioParametersList.Add(new KeyValuePair<string, string>("summaries", "true"));
            analysisConfiguratioParametersList.Add(new KeyValuePair<string, string>("blob-format-version", blobVersion));

            // Path.Combine with a single-element array returns OutputPath itself.
            analysisConfiguratioParametersList.Add(new KeyValuePair<string, string>("batch-folder", Path.Combine(new string[] { workflow.OutputPath })));

            analysisConfiguratioParametersList.Add(new KeyValuePair<string, string>("analysis-files-path", workflow.LibraryPath));

            // Fix up order of any parameters that must be set before *.arg files.
            FixParameterOrder(analysisConfiguratioParametersList);

            // Resin is always present if these files are present
            AddIfFileExists("remote-calls-file", Path.Combine(workflow.OutputPath, @"CNData\AxiomCN.remotecnpscalls.txt"), analysisConfiguratioParametersList);

            // CNV Mix is always present if these files are present
            AddIfFileExists("remote-calls-file", Path.Combine(workflow.OutputPath, @"CNData\AxiomCNVMix.remotecnpscalls.txt"), analysisConfiguratioParametersList);

            // The two remote-calls-file checks run after the reordering and can both succeed,
            // which puts the same key twice at the end of the list.
            return analysisConfiguratioParametersList;
        }

        internal static string GetBlobVersion(string defaultVersion)
        {
            // Any failure to locate or read the settings file leaves the default in place.
            var version = defaultVersion;

            // AxiomAnalysis in GCAT uses the extended blob but will not work if the environment variable is set to compact blob OR the Blob version is set to compact blob in the application.settings file.
            // This is because the extended blob cannot fit into the compact blob structure.
            try
            {
                // The settings file is looked for at BasePath\Application\application.settings.
                var appDir = Path.Combine(GlobalConfiguration.BasePath, @"Application");

                var applicationSettingsFilePath = Path.Combine(appDir, "application.settings");

                // Reads the value attribute of the Parameter element keyed BlobVersion. If several
                // match, the last one wins.
                var applicationSettingBlobVersion = ReadXmlFileAttributeValue(applicationSettingsFilePath,
                    "//Parameter[@key='BlobVersion']", "value");

                // A missing or whitespace value keeps the caller's default.
                if (!string.IsNullOrWhiteSpace(applicationSettingBlobVersion))
                {
                    version = applicationSettingBlobVersion;
                }
            }
            catch
            {
                // Nothing to do here, as this won't be present in APT.
            }

            return version;
        }

        /// <summary>
        /// Twenty-three override names serve two purposes: HandleOtherAnalysisFiles passes on only
        /// these names, and FixParameterOrder moves these keys behind arg-file.
        /// </summary>
        private static readonly string[] _rvcParameterNames =
        {
            "do-rare-het-adjustment",
            "max-rare-het-count",
            "gc-channel-sci-threshold",
            "at-channel-sci-threshold",
            "major-hom-relative-min-percent",
            "major-hom-absolute-min-thresh",
            "@low-sdDist-minor-cutoff-1",
            "@high-sdDist-minor-cutoff-1",
            "@low-sdDist-major-cutoff-1",
            "@high-sdDist-major-cutoff-1",
            "@low-sdDist-minor-cutoff-2",
            "@high-sdDist-minor-cutoff-2",
            "@low-sdDist-major-cutoff-2",
            "@high-sdDist-major-cutoff-2",
            "@low-sdDist-minor-cutoff-3",
            "@high-sdDist-minor-cutoff-3",
            "@low-sdDist-major-cutoff-3",
            "@high-sdDist-major-cutoff-3",
            "@low-sdDist-minor-cutoff-4",
            "@high-sdDist-minor-cutoff-4",
            "@low-sdDist-major-cutoff-4",
            "@high-sdDist-major-cutoff-4",
            "@extended-rare-het-report",
        };

        /// <summary>
        /// Array.Find returns the matching name or null, so only names listed in _rvcParameterNames
        /// produce a pair.
        /// </summary>
        private static void HandleOtherAnalysisFiles(AnalysisFile afile, List<KeyValuePair<string, string>> analysisConfiguratioParametersList)
        {
            // These extra parameters are origninally intended for Developers only, and specifically for Apollo to overridden the workflow option at run time.
            if (Array.Find(_rvcParameterNames, (pname) => { return pname == afile.Name; }) != null)
            {
                string pvalue = null;

                // A checkbox entry becomes lowercase "true" or "false". Any other entry passes its
                // ParameterValue text.
                if (afile.ShowSimpleCheckbox)
                {
                    pvalue = afile.IsChecked ? "true" : "false";
                }
                else
                {
                    pvalue = afile.ParameterValue.ToString();
                }

                analysisConfiguratioParametersList.Add(new KeyValuePair<string, string>(afile.Name, pvalue));
            }
        }

        /// <summary>
        /// Runs two moves: first the override names, then analysis-name.
        /// </summary>
        private static void FixParameterOrder(List<KeyValuePair<string, string>> analysisConfiguratioParametersList)
        {
            // Need to add the override parameters before the *.arg file, otherwise APT will ignore the change.
            // Note that some of these keys have hyphens and some have underscore at end of names. Please use the exact key name.
            // Don't use Contains, in case of contained substrings
            MoveParametersAfterByKey(_rvcParameterNames, "arg-file", analysisConfiguratioParametersList);
            // Because this second move inserts at arg-file's new index plus one, analysis-name
            // ends directly after arg-file, ahead of the override keys moved by the first call.
            MoveParametersAfterByKey(new string[] { "analysis-name" }, "arg-file", analysisConfiguratioParametersList);
        }

        /// <summary>
        /// Move the source keys to after the destination key
        /// </summary>
        /// <param name="keysToMove"></param>
        /// <param name="keyAfter"></param>
        /// <param name="analysisConfiguratioParametersList"></param>
        private static void MoveParametersAfterByKey(string[] keysToMove, string keyAfter, List<KeyValuePair<string, string>> analysisConfiguratioParametersList)
        {
            // string.Equals here is ordinal and case-sensitive, and FindIndex uses only the first
            // occurrence of arg-file and of each key.
            var targetIndex = analysisConfiguratioParametersList.FindIndex(a => a.Key.Equals(keyAfter));

            if (targetIndex != -1)
            {
                foreach (var keyToMove in keysToMove)
                {
                    var locationInList = analysisConfiguratioParametersList.FindIndex(a => a.Key.Equals(keyToMove));
                    // Only keys found before arg-file are moved. Keys already after it, or absent,
                    // are left where they are.
                    if (locationInList != -1 && locationInList < targetIndex)
                    {
                        var copy = analysisConfiguratioParametersList[locationInList];
                        analysisConfiguratioParametersList.RemoveAt(locationInList);
                        // targetIndex is not recomputed. Each removal shifts arg-file left by one,
                        // so inserting at the old index lands after arg-file and after keys moved
                        // earlier in the same call. Example: [x, y, arg-file, z] with keys x then
                        // y becomes [y, arg-file, x, z], then [arg-file, x, y, z].
                        analysisConfiguratioParametersList.Insert(targetIndex, copy);
                    }
                }
            }
        }

        #endregion

        #region DMETProbeSetSummarisation

        /// <summary>
        /// Reads the analysis configuration information DMETPS summarisation file.
        /// </summary>
        /// <param name="workflow">The workflow.</param>
        /// <param name="logFileAptAlg">The log file apt alg.</param>
        /// <returns></returns>
        public static List<KeyValuePair<string, string>> ReadAnalysisConfigurationInfoDmetProbeSetSummarisation(IWorkflowInfo workflow, string logFileAptAlg)
        {
            // Builds the DMET probe set summarisation list, whose arg-file comes from a
            // differently named entry.
            IAnalysisConfiguration currentAnalysisConfig = workflow.GetAnalysisConfig();
            List<KeyValuePair<string, string>> apt_params = new List<KeyValuePair<string, string>>();
            string argFileName = string.Empty;

            var curTemp = GetAPTTempDir(workflow.OutputPath);

            // temp-dir is first here, because settings extras are added at the end of this
            // builder.
            apt_params.Add(new KeyValuePair<string, string>("temp-dir", curTemp));
            
                    // DMET still has a general analysis step, even though it has no Genotyping Options window.
                    foreach (Step workflowStep in currentAnalysisConfig.Steps.Where(s => s.Name.Equals("probeset_genotyping", StringComparison.OrdinalIgnoreCase) ||
                             s.Name.Equals("general_analysis", StringComparison.OrdinalIgnoreCase) ||
                             s.Name.Equals("copy_number_discovery", StringComparison.OrdinalIgnoreCase)))
                    {
                        foreach (AnalysisFile curAf in workflowStep.AnalysisFiles)
                        {
                            // The ps-summarisation-arg-file entry of any of the three steps is
                            // passed under the plain arg-file key, pointing at the library file
                            // itself with no temp copy.
                            if (curAf.Name == "ps-summarisation-arg-file")
                            {
                                if (!string.IsNullOrEmpty(curAf.FileName))
                                {
                                    argFileName = AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath);
                                    apt_params.Add(new KeyValuePair<string, string>("arg-file", argFileName));
                                }
                                else
                                {
                                    //a path must be specified for the arg-file
                                    return apt_params;
                                }
                            }
                        }
                    }

            // Also add the selected files path last. 
            apt_params.Add(new KeyValuePair<string, string>("analysis-files-path", workflow.LibraryPath));
            // Settings extras come last here, after analysis-files-path, whereas the other
            // builders put them first.
            ConfigurationInfoHelper.UseAdditionalParametersIfAny(Settings.Default.ProbeSetSummarisationAdditionalParamsList, apt_params);
            
            return apt_params;
        }

        #endregion

        #region SummaryOnly

        /// <summary>
        /// Reads the analysis configuration information summary only.
        /// </summary>
        /// <param name="workflow">The workflow.</param>
        /// <param name="logFileAptAlg">The log file apt alg.</param>
        /// <returns></returns>
        public static List<KeyValuePair<string, string>> ReadAnalysisConfigurationInformationSummaryOnly(IWorkflowInfo workflow, string logFileAptAlg)
        {
            // Builds the summary-only genotyping list, with the same file handling as sample QC
            // but its own copy name and a final flag.
            IAnalysisConfiguration currentAnalysisConfig = workflow.GetAnalysisConfig();
            var apt_paramsGenotyping = new List<KeyValuePair<string, string>>();
            ConfigurationInfoHelper.UseAdditionalParametersIfAny(Settings.Default.SummaryOnlyGenotypingAdditionalParamsList, apt_paramsGenotyping);
            var tempDir = Path.Combine(workflow.OutputPath, "Temp");
            var curTemp = GetAPTTempDir(workflow.OutputPath);

            apt_paramsGenotyping.Add(new KeyValuePair<string, string>("temp-dir", curTemp));

            foreach (Step workflowStep in currentAnalysisConfig.Steps.Where(s => s.Name.Equals("probeset_genotyping", StringComparison.OrdinalIgnoreCase) || s.Name.Equals("general_analysis", StringComparison.OrdinalIgnoreCase)))
            {
                foreach (AnalysisFile curAf in workflowStep.AnalysisFiles)
                {
                    switch (curAf.Name)
                    {
                        case "arg-file":
                            if (!string.IsNullOrEmpty(curAf.FileName))
                            {
                                var curVal = AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath);
                                // copy over this library file to the temp directory so we can change it.
                                var changedPath = Path.Combine(tempDir, "ChangedSummOnly" + Path.GetFileName(curAf.FileName));
                                // The ChangedSummOnly prefix keeps this copy apart from the
                                // ChangedSC and ChangedGT copies of the same source file.
                                JobOrderHelper.CopyLibXml(curVal, changedPath);

                                apt_paramsGenotyping.Add(new KeyValuePair<string, string>(curAf.Name, changedPath));
                            }
                            else
                            {
                                //a path must be specified for the arg-file
                                return apt_paramsGenotyping;
                            }
                            break;


                        case "probeset-ids":
                            if (string.IsNullOrEmpty(curAf.FileName))
                            {
                                break;
                            }
                            apt_paramsGenotyping.Add(new KeyValuePair<string, string>(curAf.Name, AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath)));
                            break;

                        case "snp-priors-input-file":
                            if (string.IsNullOrEmpty(curAf.FileName))
                            {
                                break;
                            }
                            apt_paramsGenotyping.Add(new KeyValuePair<string, string>(("genotyping-node:" + curAf.Name), AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath)));
                            break;

                        case "genotyping-node:snp-priors-input-file":
                            if (string.IsNullOrEmpty(curAf.FileName))
                            {
                                break;
                            }
                            apt_paramsGenotyping.Add(new KeyValuePair<string, string>(curAf.Name, AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath)));
                            break;
                        case "gender-file":
                            if (string.IsNullOrEmpty(curAf.FileName))
                            {
                                break;
                            }
                            apt_paramsGenotyping.Add(new KeyValuePair<string, string>(curAf.Name, AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath)));
                            break;
                        case "genotypes":
                            if (string.IsNullOrEmpty(curAf.FileName))
                            {
                                break;
                            }
                            apt_paramsGenotyping.Add(new KeyValuePair<string, string>(curAf.Name, AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath)));
                            break;

                        case "read-inbred":
                            if (!curAf.IsInbred && string.IsNullOrEmpty(curAf.FileName))
                            {
                                if (!curAf.IsChecked)
                                {
                                    break;
                                }
                                apt_paramsGenotyping.Add(new KeyValuePair<string, string>(curAf.SingleName, curAf.ParameterValue.ToString()));
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(curAf.FileName))
                                {
                                    break;
                                }
                                apt_paramsGenotyping.Add(new KeyValuePair<string, string>(curAf.Name, AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath)));
                            }
                            break;
                        case "annotation-file":
                            if (!string.IsNullOrEmpty(curAf.FileName))
                            {
                                apt_paramsGenotyping.Add(new KeyValuePair<string, string>(curAf.Name, AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath)));
                            }
                            break;
                    }
                }
            }

            // Also add the selected files path last. 
            apt_paramsGenotyping.Add(new KeyValuePair<string, string>("analysis-files-path", workflow.LibraryPath));

            // The summary-only flag, keyed by the resource string and set to "true", is always the
            // last entry.
            apt_paramsGenotyping.Add(new KeyValuePair<string, string>(Resources.SummaryOnlyGenotyping, "true"));

            return apt_paramsGenotyping;
        }
        #endregion

        #region Signature Snp
        /// <summary>
        /// Gets the threshold values.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <returns></returns>
        internal static List<KeyValuePair<string, string>> GetThresholdValues(ThresholdStep step)
        {
            // A null step gives an empty list, so WriteThresholds can test Count without a null
            // check.
            if (step == null)
            {
                return new List<KeyValuePair<string, string>>(0);
            }

            List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();

            foreach (Threshold th in step.Thresholds)
            {
                // Thresholds with no name or not marked visible are left out of the summary.
                if (string.IsNullOrWhiteSpace(th.Name) || !th.IsVisible) continue;
                string val;
                // DataType is compared ignoring case, and a null DataType is treated as non-float.
                if ((th.DataType?.ToLower() ?? string.Empty) == "float")
                {
                    string operand = th.Operand;
                    if (string.IsNullOrWhiteSpace(operand))
                    {
                        operand = ">=";
                    }

                    string fval;
                    float parsed;
                    // Example: Value "97.50" with no operand parses to the float 97.5 and gives
                    // ">= 97.5". Text that fails the parse is kept, so "n/a" gives ">= n/a".
                    fval = Utils.TryParseFloat(th.Value, out parsed) ? parsed.ToString(Utils.EnglishCulture) : th.Value;
                    val = operand + " " + fval;
                }
                else
                {
                    val = th.Value;
                }
                // A null value is written as an empty string.
                result.Add(new KeyValuePair<string, string>(th.Name, val ?? string.Empty));
            }

            return result;
        }

        /// <summary>
        /// Writes the thresholds.
        /// </summary>
        /// <param name="workflow">The workflow.</param>
        public static void WriteThresholds(IWorkflowInfo workflow)
        {

            // The Logs folder under OutputPath is created if missing. The log file name comes from
            // JobOrderHelper and is combined with OutputPath.
            string logFileName = Path.Combine(workflow.OutputPath, JobOrderHelper.GetWorkflowLogFileName());
            if (!Directory.Exists(Path.Combine(workflow.OutputPath, "Logs")))
            {
                Directory.CreateDirectory(Path.Combine(workflow.OutputPath, "Logs"));
            }
            IAnalysisConfiguration currentAnalysisConfig = workflow.GetAnalysisConfig();
            ThresholdConfiguration currentThreshold = workflow.GetThresholdConfig();
            // With no threshold configuration nothing is written, though the Logs folder has
            // already been created.
            if (currentThreshold == null)
            {
                return;
            }
            // The version line goes through JobOrderHelper's workflow logger outside the try, so
            // an exception there is not handled by the catch below.
            JobOrderHelper.LogToAxiomWorkflowLogFile("Version: " + VersionUtils.GetVersionString());
            try
            {
                // The writer opens in append mode and creates the file if it does not exist.
                using (StreamWriter logWriter = new StreamWriter(logFileName, true))
                {
                    logWriter.WriteLine("Analysis Summary");
                    logWriter.WriteLine("Batch Name: " + workflow.BatchName);
                    logWriter.WriteLine("Array Type: " + workflow.ArrayTypeName);
                    logWriter.WriteLine("Array Name: " + workflow.ArrayTypePackageName);
                    logWriter.WriteLine("Workflow Type: " + workflow.WorkflowMode.Serialize());
                    logWriter.WriteLine("Date Created: " + workflow.DateCreated);

                    // With no analysis configuration the per-step sections are left out, and the
                    // threshold sections are still written.
                    if (currentAnalysisConfig != null)
                    {
                        foreach (Step currentStep in currentAnalysisConfig.Steps)
                        {
                            logWriter.WriteLine("##########################################################");
                            logWriter.WriteLine(currentStep.Name + " Analysis configuration");
                            logWriter.WriteLine("");

                            foreach (AnalysisFile file in currentStep.AnalysisFiles)
                            {
                                // A checked entry logs its ParameterValue, and any other entry
                                // logs its FileName, which may be empty.
                                if (file.IsChecked)
                                {
                                    logWriter.WriteLine(string.Format("{0}: {1}", file.Display, file.ParameterValue));
                                }
                                else
                                {
                                    logWriter.WriteLine(file.Display + ": " + file.FileName);
                                }
                            }
                        }
                    }

                    logWriter.WriteLine("##########################################################");

                    // The first category named sample_qc, ignoring case, is summarized. If none
                    // exists, GetThresholdValues gets null and returns an empty list.
                    List<KeyValuePair<string, string>> thValues = ConfigurationInfoHelper.GetThresholdValues(currentThreshold.Categories.FirstOrDefault(t => "sample_qc".Equals(t.Name, StringComparison.OrdinalIgnoreCase)));
                    if (thValues.Count > 0)
                    {
                        logWriter.WriteLine("Sample QC Thresholds");
                        logWriter.WriteLine("");
                        foreach (var kvp in thValues)
                        {
                            logWriter.WriteLine(kvp.Key + " " + kvp.Value);
                        }
                    }

                    logWriter.WriteLine("##########################################################");

                    // Only snp_qc is summarized here, and MA_SNP_qc thresholds are not written.
                    List<KeyValuePair<string, string>> snpThValues = ConfigurationInfoHelper.GetThresholdValues(currentThreshold.Categories.FirstOrDefault(t => "snp_qc".Equals(t.Name, StringComparison.OrdinalIgnoreCase)));
                    if (snpThValues.Count > 0)
                    {
                        logWriter.WriteLine("SNP QC Thresholds");
                        logWriter.WriteLine("");
                        foreach (var kvp in snpThValues)
                        {
                            logWriter.WriteLine(kvp.Key + " " + kvp.Value);
                        }
                        // The closing separator and Flush happen only when SNP thresholds exist.
                        // Disposing the writer at the end of the using block flushes in any case.
                        logWriter.WriteLine("##########################################################");
                        logWriter.Flush();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while writing is reduced to its message in the general log with a
                // "**" prefix and is not rethrown.
                JobOrderHelper.LogToFile("**" + ex.Message);
            }
        }


        /// <summary>
        /// Reads the analysis configuration information signature snp.
        /// </summary>
        /// <param name="workflow">The workflow.</param>
        /// <param name="logFileAptAlg">The log file apt alg.</param>
        /// <returns></returns>
        public static List<KeyValuePair<string, string>> ReadAnalysisConfigurationInformationSignatureSnp(IWorkflowInfo workflow, string logFileAptAlg)
        {

            // Builds the signature SNP list, whose arg-file comes from LibraryFileService rather
            // than from the analysis configuration.
            IAnalysisConfiguration currentAnalysisConfig = workflow.GetAnalysisConfig();
            var apt_params = new List<KeyValuePair<string, string>>();
            // Settings extras come first, ahead of the annotation file and temp-dir.
            ConfigurationInfoHelper.UseAdditionalParametersIfAny(Settings.Default.SigSNPGenotypingAdditionalParamsList, apt_params);
            var curTemp = GetAPTTempDir(workflow.OutputPath);
            string argFileName;

            foreach (Step workflowStep in currentAnalysisConfig.Steps)
            {
                // Only the sample_qc step is read, and of its entries only annotation-file reaches
                // the list.
                if (workflowStep.Name.Equals("sample_qc", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (AnalysisFile curAf in workflowStep.AnalysisFiles)
                    {
                        if (curAf.Name == "arg-file")
                        {
                            if (!string.IsNullOrEmpty(curAf.FileName))
                            {
                                AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath);
                            }
                        }
                        else if (curAf.Name == "annotation-file")
                        {
                            if (!string.IsNullOrEmpty(curAf.FileName))
                            {
                                apt_params.Add(new KeyValuePair<string, string>(curAf.Name, AppendLibraryPathIfRequired(curAf.FileName, workflow.LibraryPath)));
                            }
                        }
                    }
                }
            }

            // temp-dir comes after the annotation file and before the library entries.
            apt_params.Add(new KeyValuePair<string, string>("temp-dir", curTemp));

            //check if the library file exists and the library path specified is not hardcoded.
            if (LibraryFileService.GetAPT2SignatureSNPAnalysisXml(workflow.ChipType, workflow.LibraryPath, out argFileName))
            {
                // When the lookup succeeds, its arg-file and the library folder end the list.
                apt_params.Add(new KeyValuePair<string, string>("arg-file", argFileName));
                apt_params.Add(new KeyValuePair<string, string>("analysis-files-path", workflow.LibraryPath));
            }
            else
            {
                // On failure the whole list, settings extras and temp-dir included, is emptied. An
                // empty result therefore means LibraryFileService reported no analysis file.
                apt_params.Clear();
            }

            return apt_params;
        }
        #endregion

        #region Others

        /// <summary>
        /// Gets the apt temp dir
        /// </summary>
        /// <returns></returns>
        public static string GetAPTTempDir(string batchDir)
        {
            // Example: \\host\share\Batch1 maps to Batch1 under the local temp folder, so two
            // batches with the same folder name share a temp directory.
            if (Utils.IsUncPath(batchDir))
            {
                var dinfo = new DirectoryInfo(batchDir);
                return Path.Combine(Path.GetTempPath(), dinfo.Name);
            }
            else
            {
                // A path on a mapped network drive gets the same local-temp treatment as a UNC
                // path.
                var dinfo = new DriveInfo(Path.GetPathRoot(batchDir));
                if (dinfo.DriveType == DriveType.Network)
                {
                    var dinfo2 = new DirectoryInfo(batchDir);
                    return Path.Combine(Path.GetTempPath(), dinfo2.Name);
                }
            }
            // A batch on a local drive keeps its temp folder inside the batch folder, under the
            // name from Resources.APTTemp.
            return Path.Combine(batchDir, Resources.APTTemp);
        }


        /// <summary>
        /// Reads the XML file attribute value.
        /// </summary>
        /// <param name="xmlFilename">The XML filename.</param>
        /// <param name="xpath">The xpath.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <returns></returns>
        public static string ReadXmlFileAttributeValue(string xmlFilename, string xpath, string attributeName)
        {
            // Returns null when no node matches. When several match, the last one wins, and a node
            // without the attribute yields an empty string from XPathNavigator.GetAttribute.
            string found = null;
            // File.OpenRead throws for a missing file, and the exception reaches the caller.
            using (Stream library_xmlfile = File.OpenRead(xmlFilename))
            using (XmlReader library_reader = XmlReader.Create(library_xmlfile, new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null }))
            {
                // XPathDocument loads the whole file before the XPath query runs.
                foreach (XPathNavigator alg in (new XPathDocument(library_reader)).CreateNavigator().Select(xpath))
                {
                    found = alg.GetAttribute(attributeName, string.Empty);
                }
            }
            return found;
        }

        public static void AddFileNameIfFound(IAnalysisConfiguration ac, string category, string afName, string paramName, List<KeyValuePair<string, string>> parametersList)
        {
            // Takes the first step and the first file that match, both ignoring case. A missing
            // step stops the chain through ?. and leaves anFile null.
            var anFile = ac.Steps.FirstOrDefault(s => s.Name.Equals(category, StringComparison.OrdinalIgnoreCase))?.AnalysisFiles.FirstOrDefault(a => a.Name.Equals(afName, StringComparison.OrdinalIgnoreCase));

            if (anFile == null || string.IsNullOrEmpty(anFile.FileName))
            {
                return;
            }

            // The FileName is added as stored, without resolving it against the library folder.
            parametersList.Add(new KeyValuePair<string, string>(paramName, anFile.FileName));
        }

        public static void AddIfFileExists(string paramName, string fileName, List<KeyValuePair<string, string>> parametersList)
        {
            // Existence is checked only at the time of the call.
            if (File.Exists(fileName))
            {
                parametersList.Add(new KeyValuePair<string, string>(paramName, fileName));
            }
        }

        public static void AddIfFileExistAndAnyOthers(string paramName, string fileName, List<string> otherFiles,
            List<KeyValuePair<string, string>> parametersList)
        {
            // Any() is false on an empty list, so with no other files nothing is added.
            if (File.Exists(fileName) && otherFiles.Any(f => File.Exists(f)))
            {
                parametersList.Add(new KeyValuePair<string, string>(paramName, fileName));
            }
        }

        public static void AddIfFileExistAndAllOthers(string paramName, string fileName, List<string> otherFiles,
            List<KeyValuePair<string, string>> parametersList)
        {
            // All() is true on an empty list, so with no other files the entry is added whenever
            // the main file exists.
            if (File.Exists(fileName) && otherFiles.All(f=>File.Exists(f)))
            {
                parametersList.Add(new KeyValuePair<string, string>(paramName, fileName));
            }
        }

        public static string GetAnalysisFiles_FileName(IAnalysisConfiguration ac, string category, string afName)
        {
            var anFile = ac.Steps.FirstOrDefault(s => s.Name.Equals(category, StringComparison.OrdinalIgnoreCase))?.AnalysisFiles.FirstOrDefault(a => a.Name.Equals(afName, StringComparison.OrdinalIgnoreCase));

            // A missing step or file gives null. Otherwise the stored FileName is returned as it
            // is, which may be empty.
            if (anFile == null)
            {
                return null;
            }

            return anFile.FileName;
        }
        #endregion
        #endregion
    }
}
