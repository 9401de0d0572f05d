/*
 * Builds a temporary copy-number reference from the CEL files that passed QC and narrows that list
 * to the samples whose reference QC passed. Execute reads the passed-QC list into shared state and
 * checks that the library folder and APT executables exist. It then writes an APT2 job order file
 * from the analysis configuration and runs reference creation. Finally it reads the QC report the
 * run produced and writes the surviving CEL files to the CNRef folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using AGATHA.Pipeline;
using AxiomAPTAnalysisBL.Properties;
using DataAccess;
using DataAccess.Interfaces;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.TempRefAndMAPD
{
    class TempRefStep : RefPipelineAction
    {
        private const string REF_FOLDER = "CNRef";
        /// <summary>
        /// Path of the final CEL list, relative to the workflow output path.
        /// </summary>
        public const string CN_REF_CEL_FILES = REF_FOLDER + "\\cn_ref_cel_files.txt";
        /// <summary>
        /// Set by Execute and then narrowed by ProcessCNReport, so RunSimpleReferenceCreation
        /// depends on Execute having filled it first.
        /// </summary>
        private List<string> _curCelsList;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="workflow"></param>
        /// <param name="stepWeight"></param>
        public TempRefStep(IWorkflowInfo workflow, double stepWeight)
            : base(workflow, stepWeight)
        {
        }

        #region PipelineAction members

        public override string Name => "Temp reference creation";

        public override void Execute(ICopynumberRefCreationContext context)
        {
            var analysisResult = context.AnalysisResult;

            var passedCelsFname = Path.Combine(_workflow.OutputPath, "QC\\passed_QC_cel_files.txt");
            // The list comes from the QC step's output, read with its header line handled by the
            // reader.
            _curCelsList = ReadCelListWithHeader(passedCelsFname);

            // make sure reference files exist before analysis begins
            if (!Directory.Exists(_workflow.LibraryPath))
            {
                _workflow.Message = Resources.LibraryFileMissing;
                throw new Exception(Resources.LibraryFileMissing);
            }

            WorkflowHelper.CreateRequiredDirectories(_workflow);
            if (!JobOrderHelper.CheckIfAPT_exesUsedBySimpleReferenceCreation(out string missingApt2Exe))
            {
                _workflow.Message = "Properties.Resources.APT_ExesMissing " + missingApt2Exe;
                throw new Exception("The file(s) \"" + missingApt2Exe + "\" do not exist.");
            }

            if (!RunSimpleReferenceCreation(context))
            {
                context.Terminate("Error running temp ref creation.");
                return;
            }

            // The report is read only after a successful run, because it is the qc-results-file
            // that the reference creation run writes to CNRef.
            ProcessCNReport();

            SetProgress(1);
        }

        private void ProcessCNReport()
        {
            // Column positions are looked up by header name, so the report's column order does not
            // matter.
            using (var reader = Bootstrapper.Resolve<ICNReportTextTableReader>())
            {
                reader.Initialize(new FileStream(_workflow.OutputPath + "\\CNRef\\TempReference.cnref_qc_report.txt", FileMode.Open, FileAccess.Read));
                var passesMapdCol = -1;
                var passesWavinessSdCol = -1;
                foreach (var column in reader.Columns)
                {
                    if (column.Name == "CN passes MAPD")
                        passesMapdCol = column.ColumnIndex;
                    if (column.Name == "CN passes WavinessSD")
                        passesWavinessSdCol = column.ColumnIndex;
                }

                while (reader.MoveNext())
                {
                    var sample = reader.Current.ID;

                    var passesMapd = (string) reader.Current.ColumnValues[passesMapdCol];
                    var passesWavinessSd = (string) reader.Current.ColumnValues[passesWavinessSdCol];
                    // The comparison lowercases the cell, so "Yes" and "YES" also pass; a sample
                    // must pass both MAPD and WavinessSD to stay.
                    if (string.Equals(passesMapd.ToLower(), "yes") && string.Equals(passesWavinessSd.ToLower(), "yes"))
                        continue;

                    // Removes the first CEL path whose file name matches the sample ID, ignoring
                    // case; if none matches, Find yields null and List.Remove(null) leaves the
                    // list unchanged.
                    _curCelsList.Remove(_curCelsList.Find((x) => Path.GetFileName(x).Equals(sample, StringComparison.OrdinalIgnoreCase)));
                }
            }

            // Written even when every sample was removed, in which case the file holds no entries.
            CreateCelsTxtFile(_curCelsList, Path.Combine(_workflow.OutputPath, CN_REF_CEL_FILES));
        }

        public bool RunSimpleReferenceCreation(ICopynumberRefCreationContext context)
        {
            // With no passed CEL files there is nothing to build a reference from, so the user
            // gets a warning and the method reports failure without starting APT.
            if (_curCelsList.Count <= 0)
            {
                JobOrderHelper.LogToFile(Resources.ErrAllCelsFailed);
                _workflow.Message = string.Empty;
                _workflow.WorkflowWarning = Resources.ErrAllCelsFailed;
                return false;
            }

            if (RunReferenceCreationUsingApt2Algorithm(context) != ExecutionStatus.Success)
            {
                return false;
            }

            _workflow.Message = "Running  Reference Creation step..........";
            return true;
        }
        #endregion
        #region Private methods

        private ExecutionStatus RunReferenceCreationUsingApt2Algorithm(ICopynumberRefCreationContext context)
        {
            var tmpJobOrderFile = Path.Combine(_workflow.OutputPath, Path.Combine("Temp", "TempRefCreation.APT2Input"));
            var tmpLogFile = Path.Combine(_workflow.OutputPath, Path.Combine("Logs", "TempRefCreationAPT2.log"));

            // Read the librarypath(input source path) from the jobconfig.xml file
            var analysisConfigFileParameters = ReadAnalysisConfigurationInformationSimpleRefCreation(context);
            // Check for the xml file existence
            if (analysisConfigFileParameters.Count <= 0)
            {
                _workflow.Message = Resources.LibraryFileMissing;
                return ExecutionStatus.Failed;
            }

            var refFolder = Path.Combine(_workflow.OutputPath, REF_FOLDER);
            var geno_inputfile = Path.Combine(refFolder, "inputTempRefCel.txt");
            var aptExesPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (!Directory.Exists(refFolder))
            {
                Directory.CreateDirectory(refFolder);
            }

            // The order file uses the current CEL list, the reference creation executable, CNRef
            // as the output folder, and inputTempRefCel.txt as the sample list written for APT.
            if (!JobOrderHelper.CreateApt2GenoTypeobOrderFile(_workflow, tmpJobOrderFile, analysisConfigFileParameters, _curCelsList,
                Path.Combine(aptExesPath, Resources.APTReferenceCreationEXE), refFolder, tmpLogFile, geno_inputfile))
            {
                return ExecutionStatus.Failed;
            }

            // new-reference-file is always in a non-empty parameter list, and its value is the
            // temp reference name from the context; if that name has no directory part,
            // GetDirectoryName returns an empty string and the step fails.
            var firstOrDefault = analysisConfigFileParameters.Find(s => s.Key.Equals("new-reference-file"));
            var newReferenceFile = Path.GetDirectoryName(firstOrDefault.Value);
            if (string.IsNullOrEmpty(newReferenceFile))
            {
                return ExecutionStatus.Failed;
            }

            // The reference's folder is created before APT runs so the output file can be written
            // there.
            Directory.CreateDirectory(newReferenceFile);
            return new ExecuteAPT2Analysis { CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.copynumber_ref_file }
                    .RunAnalysis(_workflow, tmpJobOrderFile, tmpLogFile, ProcessAptProgress);
        }

        public static List<KeyValuePair<string, string>> ReadAnalysisConfigurationInformationSimpleRefCreation(ICopynumberRefCreationContext context)
        {
            var workflow = context.Workflow;
            JobOrderHelper.LogToFile("Workflow output path: " + workflow.OutputPath);
            var tempDir = Path.Combine(workflow.OutputPath, "Temp");
            JobOrderHelper.LogToFile("tempDir: " + tempDir);
            var aptTempDir = ConfigurationInfoHelper.GetAPTTempDir(workflow.OutputPath);
            JobOrderHelper.LogToFile("apt tempDir: " + aptTempDir);

            var analysisConfigFileParameters = new List<KeyValuePair<string, string>>();

            float? mapd;
            mapd = null;
            float? seg;
            seg = null;
            var stepThresholds = ConfigurationInfoHelper.ReadThresholdConfigurationInformationCopynumberDiscovery(workflow);
            // Both limits come from the copy-number discovery threshold configuration; a missing
            // threshold leaves its value null, and no parameter is then passed for it.
            if (WorkflowHelper.GetThresholdVal("mapd-max", stepThresholds, out _, out var thresholdVal))
            {
                mapd = thresholdVal;
            }
            if (WorkflowHelper.GetThresholdVal("waviness-sd-max", stepThresholds, out _, out thresholdVal))
            {
                seg = thresholdVal;
            }

            var step = context.GetAnalysisConfigStep();
            if (step == null)
            {
                return analysisConfigFileParameters;
            }

            analysisConfigFileParameters.Add(new KeyValuePair<string, string>("temp-dir", aptTempDir));
            // A step without analysis files is treated as an empty collection.
            var analysisFiles = step.AnalysisFiles ?? new List<AnalysisFile>();

            var argFileAnalysisFile = analysisFiles.FirstOrDefault(a => a.Name.Equals("arg-file", StringComparison.OrdinalIgnoreCase));
            if (argFileAnalysisFile != null)
            {
                // The arg file is copied into Temp with the prefix "ChangedSC", e.g. "x.xml"
                // becomes Temp\ChangedSCx.xml, and APT is pointed at that copy.
                var argFileName = AppendLibraryPathIfRequired(argFileAnalysisFile.FileName, workflow.LibraryPath);
                var argFileWithLocalPath = Path.Combine(tempDir, "ChangedSC" + Path.GetFileName(argFileAnalysisFile.FileName));
                JobOrderHelper.CopyLibXml(argFileName, argFileWithLocalPath);
                analysisConfigFileParameters.Add(new KeyValuePair<string, string>(argFileAnalysisFile.Name, argFileWithLocalPath));
                // The arg file is removed so the loop below does not add it a second time; when
                // the step has its own collection, this removes it from that collection too.
                analysisFiles.Remove(argFileAnalysisFile);
            }

            foreach (var analysisFile in analysisFiles)
            {
                if (string.IsNullOrEmpty(analysisFile.FileName) || analysisFile.FileName == "fixed-cn-region-calls-file")
                {
                    continue;
                }

                // A bare file name is resolved against the library path, e.g. "a.bin" becomes
                // LibraryPath\a.bin, while a name that already has a folder is passed through
                // unchanged.
                analysisConfigFileParameters.Add(string.IsNullOrEmpty(Path.GetDirectoryName(analysisFile.FileName))
                    ? new KeyValuePair<string, string>(analysisFile.Name, Path.Combine(workflow.LibraryPath, analysisFile.FileName))
                    : new KeyValuePair<string, string>(analysisFile.Name, analysisFile.FileName));
            }

            analysisConfigFileParameters.Add(new KeyValuePair<string, string>("analysis-files-path", workflow.LibraryPath));

            // This report path must match the one ProcessCNReport opens.
            analysisConfigFileParameters.Add(new KeyValuePair<string, string>("qc-results-file", Path.Combine(workflow.OutputPath, REF_FOLDER, "TempReference.cnref_qc_report.txt")));
            analysisConfigFileParameters.Add(new KeyValuePair<string, string>("new-reference-file", context.GetTempReferenceName()));
            analysisConfigFileParameters.Add(new KeyValuePair<string, string>("use-wave-correction", "false"));

            if (mapd != null)
            {
                // ToString uses the invariant culture, so the decimal separator is the same on
                // every machine.
                analysisConfigFileParameters.Add(new KeyValuePair<string, string>("mapd-max", mapd.Value.ToString(CultureInfo.InvariantCulture)));
            }
            if (seg != null)
            {
                analysisConfigFileParameters.Add(new KeyValuePair<string, string>("waviness-sd-max", seg.Value.ToString(CultureInfo.InvariantCulture)));
            }
            return analysisConfigFileParameters;
        }

        /// <summary>
        /// Prefixes libPath only when the name has no folder part: "file.xml" with libPath "C:\Lib"
        /// gives "C:\Lib\file.xml", while "sub\file.xml" is returned as is.
        /// </summary>
        public static string AppendLibraryPathIfRequired(string orgFname, string libPath)
        {
            return string.IsNullOrEmpty(Path.GetDirectoryName(orgFname))
                ? Path.Combine(libPath, orgFname)
                : orgFname;
        }

        #endregion

    }
}
