/*
 * Re-genotypes the plate-normalized summary signals by writing an APT2 job-order file and running
 * it through ExecuteAPT2Analysis. Execute does nothing when SkipToStepF is already set, and it
 * terminates the workflow when the run fails. The job needs an arg file. It is the configured
 * norm-arg-file when that file exists; otherwise a temporary one is built by keeping only those
 * parameters of the genotyping arg file that a bundled plate-norm template lists, and adding a
 * zw-gender flag for arrays with Z/W sex chromosomes. Inputs are read from the PlateNorm output
 * folder, and results are written back to it.
 */
using DataAccess;
using DataAccess.Configuration;
using DataAccess.TextFile;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.AutomatedQc.AdvancedPlateNormalization.RegenotypePlateNormSignals
{
    /// <summary>
    /// One of the automated QC pipeline actions; it runs after the plate-normalize summary signals
    /// step, whose PlateNorm outputs it consumes.
    /// </summary>
    public class RegenotypePlateNormSignalsAction : AutomatedQcPipelineAction
    {
        #region Overriden Methods
        /// <summary>
        /// Used in the termination message when the run fails.
        /// </summary>
        public override string Name => "re-genotype the plate-normalized signals";

        public RegenotypePlateNormSignalsAction(IWorkflowInfo workflow, double stepWeight)
            : base(workflow, stepWeight)
        {

        }

        /// <summary>
        /// Execute this pipeline step.
        /// </summary>
        /// <param name="request">workflow context object.</param>
        public override void Execute(IAutomatedQcContext request)
        {
            // There is no catch, so an exception from file or XML handling propagates to the
            // caller after the finally block has still set progress to 1.
            try
            {
                // PlateNormSummarySignalsAction sets this flag when APT reports that plate
                // normalization was skipped, so there are no PlateNorm signals to re-genotype;
                // returning here still reaches the finally block.
                if (request.SkipToStepF) return;

                // Regenotype to make sure that only SNPs are being called
                if (!RunRegenotypePlateNormSignalsAlgorithm(request))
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
        /// Returns false either when the job-order XML cannot be created or when the APT run ends
        /// in any status other than Success.
        /// </summary>
        public bool RunRegenotypePlateNormSignalsAlgorithm(IAutomatedQcContext context)
        {
            var workflow = context.Workflow;

            // get application location
            string appLocationFileInfo = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // Define job order files
            string regenotypePlateNormSignals_JobOrder = System.IO.Path.Combine(workflow.OutputPath, @"Temp", "PlateNorm_GenoTyping.APT2Input");
            // Path separators are embedded in the second argument of Path.Combine here.
            string regenotypePlateNormSignals_LogFile = System.IO.Path.Combine(workflow.OutputPath, @"Logs\PlateNorm_GenoTyping.log");



            // Resolved first because its path becomes the "arg-file" parameter of the job order,
            // and resolving it may write a temporary file under Temp.
            var plateNormArgFile = GetPlateNormArgFile(context);

            // Create the job order file for the regenotype plate norm signals algorithm.
            List<KeyValuePair<string, string>> regenotypePlateNormSignalsParameterList = ReadAnalysisConfigurationRegenotypePlateNormSignals(workflow, plateNormArgFile);

            // The executable path is built from the directory of the running assembly plus a
            // resource name, so the executable must sit beside the assembly.
            var createInputXmlSuccess = JobOrderHelper.CreateInputXmlFile(workflow, regenotypePlateNormSignals_JobOrder, regenotypePlateNormSignalsParameterList, Path.Combine(appLocationFileInfo, Properties.Resources.AptSummaryGenotypeAxiomExe));
            if (!createInputXmlSuccess)
            {
                // Logs whatever workflow.Message currently holds; this method does not set it.
                JobOrderHelper.LogToFile("Error - " + workflow.Message);
                return false;
            }


            // Execute the regenotype plate norm signals analysis.
            ExecuteAPT2Analysis executeAPTAnalysis = new ExecuteAPT2Analysis();
            // This is the same step value that the other plate-normalization actions set before
            // running APT.
            executeAPTAnalysis.CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.copynumber_ref_file;

            // ProcessAptProgress is passed in so that progress from the APT run feeds this
            // action's progress reporting.
            var result = executeAPTAnalysis.RunAnalysis(workflow, regenotypePlateNormSignals_JobOrder, regenotypePlateNormSignals_LogFile, ProcessAptProgress);

            // CanceledByUser, Failed and every other status are treated as failure, which makes
            // Execute terminate the workflow.
            return result == ExecutionStatus.Success;
        }

        /// <summary>
        /// Decides whether zw-gender is added when the temporary arg file is built.
        /// </summary>
        private static bool IsAvianArrayType(IAutomatedQcContext request)
        {
            // The special SNP file is expected in the library folder and named after the chip
            // type, for example ChipX.specialSNPs for ChipType "ChipX".
            var specialSnpFile = Path.Combine(request.Workflow.LibraryPath, request.Workflow.ChipType + ".specialSNPs");
            var specialSnps = SpecialSNPReader.readSexChromosomes(specialSnpFile);

            HashSet<string> avianChrWZ = new HashSet<string>(new string[] { "z", "w" });
            // True as soon as the sex chromosomes read from the file include "z" or "w" as written
            // here; X/Y-only arrays return false.
            if (specialSnps.Overlaps(avianChrWZ))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a full path: either the configured norm-arg-file resolved against the library
        /// path, or the temporary file written by CreateTempPlateNormXmlFile.
        /// </summary>
        private string GetPlateNormArgFile(IAutomatedQcContext request)
        {
            var analysisConfig = request.Workflow.GetAnalysisConfig();

            // step 6.5 Re-Genotype Summarized Signals (PlateNorm.summary.txt)
            // use the norm-arg-file if available, otherwise build one from the genotyping arg-file
            var chipTypePackagePath = ConfigurationInfoHelper.GetAnalysisFiles_FileName(analysisConfig, "probeset_genotyping", "norm-arg-file");
            // The fallback is taken both when no norm-arg-file is configured and when it is
            // configured but missing on disk after library-path resolution.
            if (string.IsNullOrEmpty(chipTypePackagePath) || !File.Exists(ConfigurationInfoHelper.AppendLibraryPathIfRequired(chipTypePackagePath, request.Workflow.LibraryPath)))
            {
                var customParams = new List<(string name, string analysis, string value)>();

                var isAvianArrayType = IsAvianArrayType(request);
                if (isAvianArrayType)
                {
                    // The analysis is "main", and the value is the string "true".
                    customParams.Add(("zw-gender", "main", "true")); // only use for chicken/turkey.
                }

                // get the template file for a5/apt2/xml file version
                var allowedParams = ReadTemplate(Path.Combine(request.ApplicationDirectory, @"template.v5_4.apt-summary-genotype-axiom.PlateNorm.apt2.xml"));

                // use the default probeset_genotyping arg-file
                var gtArgFile = ConfigurationInfoHelper.GetAnalysisFiles_FileName(analysisConfig, "probeset_genotyping", "arg-file");

                // (re)create a temp file that contains a list of params found
                // in the Template that exist in the passed in arg file, as well
                // as any additional params to add
                return CreateTempPlateNormXmlFile(request, allowedParams, customParams, ConfigurationInfoHelper.AppendLibraryPathIfRequired(gtArgFile, request.Workflow.LibraryPath));
            }

            // The same resolution used in the existence check, so the returned path is the one
            // that was verified.
            return ConfigurationInfoHelper.AppendLibraryPathIfRequired(chipTypePackagePath, request.Workflow.LibraryPath);
        }

        /// <summary>
        /// Writes a Parameters document that keeps only the arg-file parameters whose names appear
        /// in allowedParams, each with its currentValue, and then appends every additional
        /// parameter.
        /// </summary>
        private string CreateTempPlateNormXmlFile(IAutomatedQcContext request, Dictionary<string, List<string>> allowedParams, List<(string name, string analysis, string value)> additionalParams, string paramFilename)
        {
            // The path is fixed, so each run overwrites the same Temp file.
            var plateNormArgFile = Path.Combine(request.Workflow.OutputPath, "Temp", @"apt-summary-genotype-axiom.PlateNorm.apt2.xml");
            // Clears any file left by an earlier run; FileMode.Create below would also replace it.
            File.Delete(plateNormArgFile);

            // The source arg file is opened before the output is created, so a missing arg file
            // throws before anything is written.
            using (Stream source = File.OpenRead(paramFilename))
            using (var fileStream = File.Open(plateNormArgFile, FileMode.Create, FileAccess.Write, FileShare.None))
            using (XmlTextWriter writer = new XmlTextWriter(fileStream, null))
            {
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteStartElement("Parameters");

                // The whole source document is loaded before iteration, so reading and writing do
                // not interleave on the same file.
                XPathDocument doc = new XPathDocument(source);
                XPathNavigator nav = doc.CreateNavigator();

                // Compile a standard XPath expression
                XPathExpression expr;
                // Only Parameter elements directly under a root Parameters element are matched;
                // any other layout yields an output with no copied parameters.
                expr = nav.Compile("Parameters/Parameter");
                XPathNodeIterator iterator = nav.Select(expr);

                while (iterator.MoveNext())
                {
                    // get the current parameter node
                    XPathNavigator paramNode = iterator.Current;

                    // GetAttribute returns an empty string for a missing attribute, which would
                    // only match a template entry with an empty name, and ReadTemplate never
                    // stores one.
                    var paramName = paramNode.GetAttribute("name", string.Empty);

                    // determin if it is allowed in the plate norm arg-file template
                    List<string> paramDetails = null;
                    // Parameters not listed in the template are dropped silently.
                    if (allowedParams.TryGetValue(paramName, out paramDetails))
                    {
                        var paramAnalysis = paramNode.GetAttribute("analysis", string.Empty);
                        // Case-insensitive match against the template's analyses, written with the
                        // template's spelling; if none matches, the first analysis in the template
                        // is used. For example, with template analyses ["main", "other"] and
                        // source "MAIN", "main" is written; with source "x", "main" is also
                        // written.
                        var goodAnalysis = paramDetails.Find((a) => a.Equals(paramAnalysis, StringComparison.OrdinalIgnoreCase)) ?? paramDetails[0];

                        // The value is copied unchanged; only the name filter and the analysis can
                        // differ from the source.
                        var currentValue = paramNode.GetAttribute("currentValue", string.Empty);

                        // write new xml element 
                        writer.WriteStartElement("Parameter");
                        writer.WriteAttributeString("name", paramName);
                        writer.WriteAttributeString("analysis", goodAnalysis);
                        writer.WriteAttributeString("currentValue", currentValue);
                        writer.WriteEndElement();
                    }
                }

                // Custom parameters are appended after the copied ones and are not checked against
                // the template.
                if (additionalParams != null)
                {
                    foreach (var item in additionalParams)
                    {
                        // write new xml element 
                        writer.WriteStartElement("Parameter");
                        writer.WriteAttributeString("name", item.name);
                        writer.WriteAttributeString("analysis", item.analysis);
                        writer.WriteAttributeString("currentValue", item.value);
                        writer.WriteEndElement();
                    }
                }

                // Closes the root Parameters element; disposing the writer then flushes it to the
                // file.
                writer.WriteEndElement();
            }

            return plateNormArgFile;
        }

        /// <summary>
        /// Builds a map from each parameter name to the analyses under which it appears, in
        /// document order.
        /// </summary>
        private static Dictionary<string, List<string>> ReadTemplate(string templateFilename)
        {
            Dictionary<string, List<string>> arg_file_map = new Dictionary<string, List<string>>();

            using (Stream file_source = File.OpenRead(templateFilename))
            {
                XPathDocument file_doc = new XPathDocument(file_source);
                XPathNavigator file_nav = file_doc.CreateNavigator();
                XPathExpression file_expr;
                file_expr = file_nav.Compile("Parameters/Parameter");
                XPathNodeIterator file_iterator = file_nav.Select(file_expr);
                while (file_iterator.MoveNext())
                {
                    XPathNavigator file_node = file_iterator.Current;
                    string param_name = file_node.GetAttribute("name", string.Empty);
                    // Entries with no name are skipped, so every list in the map has at least one
                    // element, which the paramDetails[0] fallback relies on.
                    if (!string.IsNullOrEmpty(param_name))
                    {
                        string param_analysis = file_node.GetAttribute("analysis", string.Empty);
                        if (!arg_file_map.TryGetValue(param_name, out var names))
                        {
                            // The new list is stored in the map and also bound to names, so the
                            // Add below fills the stored list.
                            arg_file_map[param_name] = names = new List<string>();
                        }
                        // Repeated entries for the same name add further analyses to the same
                        // list, duplicates included.
                        names.Add(param_analysis);
                    }
                }

                return arg_file_map;
            }
        }

        /// <summary>
        /// Read the necessary configuration values needed to execute the 
        /// regenotype plate norm signals step.  
        /// </summary>
        /// <param name="workflow">WorkflowInfo</param>
        /// <param name="plateNormArgFilename">Full path to the plate norm arg file.</param>
        /// <returns>List of parameters to read from the job order file.</returns>
        private List<KeyValuePair<string, string>> ReadAnalysisConfigurationRegenotypePlateNormSignals(IWorkflowInfo workflow, string plateNormArgFilename)
        {
            // Re-read here for the step lookups below; the arg file itself is passed in already
            // resolved.
            IAnalysisConfiguration analysisConfig = workflow.GetAnalysisConfig();
            List<KeyValuePair<string, string>> parameterList = new List<KeyValuePair<string, string>>();

            // Relative file names in the job are resolved against the library folder.
            parameterList.AddParam("analysis-files-path", workflow.LibraryPath);
            parameterList.AddParam("arg-file", plateNormArgFilename);
            // Matches the analysis-name of the summary-signals step, so output file names share
            // the PlateNorm prefix.
            parameterList.AddParam("analysis-name", "PlateNorm");

            // from genotype-axiom.apt2.xml
            ConfigurationInfoHelper.AddFileNameIfFound(analysisConfig, "probeset_genotyping", "snp-priors-input-file", "genotyping-node:snp-priors-input-file", parameterList);

            // new AGCC v6.1.0
            // from genotype-axiom.apt2.xml
            ConfigurationInfoHelper.AddFileNameIfFound(analysisConfig, "probeset_genotyping", "genotyping-node:snp-priors-input-file", "genotyping-node:snp-priors-input-file", parameterList);
            // These multi-allele entries use the same name both as the configuration key and as
            // the parameter key.
            ConfigurationInfoHelper.AddFileNameIfFound(analysisConfig, "probeset_genotyping", "multi-allele-background-node:snp-priors-input-file", "multi-allele-background-node:snp-priors-input-file", parameterList);
            ConfigurationInfoHelper.AddFileNameIfFound(analysisConfig, "probeset_genotyping", "multi-allele-pairwise-node:snp-priors-input-file", "multi-allele-pairwise-node:snp-priors-input-file", parameterList);
            ConfigurationInfoHelper.AddFileNameIfFound(analysisConfig, "probeset_genotyping", "multi-priors-input-file", "multi-priors-input-file", parameterList);

            // prefer the a5 summary, fall back to the txt summary
            var plateNormSummaryA5 = Path.Combine(workflow.OutputPath, @"PlateNorm", "PlateNorm.summary.a5");
            var plateNormSummaryTxt = Path.Combine(workflow.OutputPath, @"PlateNorm", "PlateNorm.summary.txt");
            // The a5 summary takes precedence; if neither file exists, no summary input parameter
            // is added and the run proceeds without one.
            if (File.Exists(plateNormSummaryA5))
            {
                parameterList.AddParam("summary-a5-input-file", plateNormSummaryA5);
            }
            else if (File.Exists(plateNormSummaryTxt))
            {
                parameterList.AddParam("summary-input-file", plateNormSummaryTxt);
            }

            // Points at the PlateNorm folder that the summary-signals step writes to, as is the
            // summary input above.
            parameterList.AddParam("probeset-ids", Path.Combine(workflow.OutputPath, @"PlateNorm", "PlateNorm.norm.ps"));
            // Uses the same report file that the summary-signals step uses as its plate map.
            parameterList.AddParam("gender-file", Path.Combine(workflow.OutputPath, @"AxiomGT1.report.txt"));

            var trustCheckFile = Path.Combine(workflow.OutputPath, @"AxiomGT1.trustcheck.txt");
            // Optional input, added only when an earlier analysis left the file behind.
            if (File.Exists(trustCheckFile))
            {
                parameterList.AddParam("artifact-reduction-trustcheck-file", trustCheckFile);
            }

            // from genotype.apt2.xml - only for axiomCN
            // genotyping-node:homo-prior-copy-node:copynumber-probeset-calls-file
            var copynumberProbeCalls = Path.Combine(workflow.OutputPath, @"CNData\AxiomCNVMix.cnpscalls.txt");
            // Only present after a copy-number analysis; without the file the parameter is
            // omitted.
            if (File.Exists(copynumberProbeCalls))
            {
                parameterList.AddParam("copynumber-probeset-calls-file", copynumberProbeCalls);
            }

            // remote copy number calls, if present
            ConfigurationInfoHelper.AddIfFileExists("remote-calls-file", Path.Combine(workflow.OutputPath, @"CNData\AxiomCN.remotecnpscalls.txt"), parameterList);
            // Both the AxiomCN and the AxiomCNVMix remote call files are offered under the same
            // key, each checked for existence separately.
            ConfigurationInfoHelper.AddIfFileExists("remote-calls-file", Path.Combine(workflow.OutputPath, @"CNData\AxiomCNVMix.remotecnpscalls.txt"), parameterList);

            // --read-inbred
            var readInbredParam = analysisConfig.Steps.FirstOrDefault(s => s.Name.Equals("general_analysis", StringComparison.OrdinalIgnoreCase))?.AnalysisFiles.FirstOrDefault(a => a.Name.Equals("read-inbred", StringComparison.OrdinalIgnoreCase));
            // When the general_analysis step or its read-inbred entry is missing, no inbred
            // parameter is written.
            if (readInbredParam != null)
            {
                // Three cases. Not inbred and no file name: the flag is written only when
                // IsChecked. A file name present: it is written as inbred-file. IsInbred set but
                // no file name: nothing is written.
                if (!readInbredParam.IsInbred && string.IsNullOrEmpty(readInbredParam.FileName))
                {
                    // in case user turned it off
                    if (readInbredParam.IsChecked)
                    {
                        // The key is taken from the entry's SingleName, not from a fixed string.
                        parameterList.AddParam(readInbredParam.SingleName, readInbredParam.ParameterValue.ToString());
                    }
                }
                else if (!string.IsNullOrEmpty(readInbredParam.FileName))
                {
                    // The file name may be relative to the library folder; it is resolved the same
                    // way as the arg file.
                    parameterList.AddParam("inbred-file", ConfigurationInfoHelper.AppendLibraryPathIfRequired(readInbredParam.FileName, workflow.LibraryPath));
                }
            }

            // --hints-file
            // /homo-prior-copy-node plugin
            var hintFile = analysisConfig.Steps.FirstOrDefault(s => s.Name.Equals("general_analysis", StringComparison.OrdinalIgnoreCase))?.AnalysisFiles.FirstOrDefault(a => a.Name.Equals("genotypes", StringComparison.OrdinalIgnoreCase));
            // Taken from the general_analysis "genotypes" entry, and only when it names a file.
            if (hintFile != null && !string.IsNullOrEmpty(hintFile.FileName))
            {
                parameterList.AddParam("hints-file", ConfigurationInfoHelper.AppendLibraryPathIfRequired(hintFile.FileName, workflow.LibraryPath));
            }

            // don't get it from SOP (configless workflow), just set it.
            var blobFormatVersion = ConfigurationInfoHelper.GetBlobVersion("2.0");
            // Added with List.Add directly instead of AddParam.
            parameterList.Add(new KeyValuePair<string, string>("blob-format-version", blobFormatVersion));  // 4.0 is new, v2.0 is old/P3Lim.

            // output to new PlateNorm folder
            parameterList.AddParam("out-dir", Path.Combine(workflow.OutputPath, @"PlateNorm"));
            // Batch files go to the same PlateNorm folder as the outputs.
            parameterList.AddParam("batch-folder", Path.Combine(workflow.OutputPath, @"PlateNorm"));

            // ReduceGenotypingBatchSize is compared with true, so a null value counts as off; both
            // conditions must hold before table output is disabled.
            if (workflow.DiskCleanup && (workflow.ReduceGenotypingBatchSize == true))
			{
                parameterList.AddParam("table-output", "false");
            }
            // Posteriors output is requested on every run, whatever the other settings.
            parameterList.AddParam("genotyping-node:snp-posteriors-output", "true");

            return parameterList;
        }
        #endregion
    }
}
