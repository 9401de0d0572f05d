/*
 * Builds a copy-number reference with fixed-region and wave correction by running the APT2
 * reference creation executable, then keeps only samples that pass the reference QC. Execute loads
 * the CEL list and checks the library folder and APT executables, throwing if either is missing.
 * It then assembles key/value parameters from the analysis config and thresholds, and runs APT2
 * through an order file. On success it copies the APT2 log beside the new reference and prunes the
 * list using the QC report. _curCelsList is shared state: Execute fills it,
 * RunSimpleReferenceCreation reads it, and ProcessCNReport prunes it, so the public methods depend
 * on Execute having set the fields first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using DataAccess;
using DataAccess.Interfaces;
using DataAccess.Services;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.FullRefCreation
{
    public class FixRegionWaveCorrectionRef : RefPipelineAction
    {
        private List<string> _curCelsList;
        private const string REF_FOLDER = "CNRef";
        /// <summary>
        /// Starts with a backslash because it is appended to OutputPath with +, not Path.Combine.
        /// </summary>
        private const string PASSED_CELS_FILE_NAME = @"\CNRef\passed_fix_region_cn_ref_cel_files.txt";
        /// <summary>
        /// Relative to the workflow output path.
        /// </summary>
        private const string REF_CREATION_APT2_LOG = @"Logs\FixRegionRefCreationAPT2.log";
        /// <summary>
        /// Set in Execute before the config list is built, and emitted there as new-reference-file.
        /// </summary>
        private string _refFileName;
        /// <summary>
        /// Set in Execute from the context settings and emitted as fixed-cn-region-calls-file.
        /// </summary>
        private string _fixedCnRegionCallsFile;
        /// <summary>
        /// Initializes a new instance of the <see cref="FixRegionWaveCorrectionRef"/> class.
        /// </summary>
        /// <param name="workflow">The workflow.</param>
        /// <param name="stepWeight">Weight of the step.</param>
        public FixRegionWaveCorrectionRef(IWorkflowInfo workflow, double stepWeight)
            : base(workflow, stepWeight, null)
        {
        } //fn

        /// <summary>
        /// Gets the name of the pipeline action.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public override string Name
        {
            get { return "Fix region and wave correction ref creation"; }
        } //prop

        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <param name="context">The context.</param>
        public override void Execute(ICopynumberRefCreationContext context)
        {
            IAnalysisResult analysisResult = context.AnalysisResult;
            _refFileName = context.GetFullReferenceName();
            _fixedCnRegionCallsFile = context.FixRegionWaveCorrectionRefSettings.FixedCnRegionCallsFile;
            var listfileName = Path.Combine(_workflow.OutputPath, @"CNRef\cn_ref_cel_files.txt");

            // An empty list is not rejected here; RunSimpleReferenceCreation reports it as a
            // warning and returns false.
            _curCelsList = ReadCelListWithHeader(listfileName);

            if (!Directory.Exists(_workflow.LibraryPath))
            {
                // The message is stored on the workflow before throwing, so the failure reason is
                // kept there as well as in the exception.
                _workflow.Message = Properties.Resources.LibraryFileMissing;
                throw new Exception(Properties.Resources.LibraryFileMissing);
            }

            WorkflowHelper.CreateRequiredDirectories(_workflow);

            string errorFile;
            // errorFile receives the missing executable names used in both the message and the
            // exception.
            if (!JobOrderHelper.CheckIfAPT_exesUsedBySimpleReferenceCreation(out errorFile))
            {
                _workflow.Message = "Properties.Resources.APT_ExesMissing " + errorFile;
                throw new Exception("The file(s) \"" + errorFile + "\" do not exist.");
            }

            // Returns an empty list when there is no analysis config step, which
            // RunSimpleReferenceCreation treats as a missing library.
            var analysisConfigList = ReadAnalysisConfigurationInformationFullRefCreation(context);

            // Messages and warnings for the failure are set inside RunSimpleReferenceCreation;
            // here the context is only terminated.
            if (!RunSimpleReferenceCreation(analysisConfigList, analysisResult))
            {
                context.Terminate("Error running fixed ref creation.");
                return;
            }

            var apt2LogFile = Path.Combine(_workflow.OutputPath, REF_CREATION_APT2_LOG);
            // For a reference file Ref1.cnref, the log is copied to Ref1_apt2.log in the same
            // folder, overwriting any earlier copy.
            if (File.Exists(apt2LogFile))
            {
                var refFileName = context.GetFullReferenceName();
                var dir = Path.GetDirectoryName(refFileName);
                var fileNameWithoutExt = Path.GetFileNameWithoutExtension(refFileName);
                File.Copy(apt2LogFile, Path.Combine(dir, fileNameWithoutExt + "_apt2.log"), true);
            }

            // Runs only after APT2 succeeded, because it reads the QC report APT2 writes to the
            // qc-results-file path.
            ProcessCNReport();
            SetProgress(1);
        }

        private void ProcessCNReport()
        {
            using (var cnTableReader = Bootstrapper.Resolve<ICNReportTextTableReader>())
            {
                // The same file that is passed to APT2 as qc-results-file.
                cnTableReader.Initialize(new FileStream(_workflow.OutputPath + @"\CNRef\FixRegionReference.cnref_qc_report.txt",
                    FileMode.Open, FileAccess.Read));
                // Both stay -1 if the report lacks the column.
                int mapdColumn = -1;
                int wavinessColumn = -1;
                foreach (ITableColumn column in cnTableReader.Columns)
                {
                    if (column.Name == "CN passes MAPD")
                    {
                        mapdColumn = column.ColumnIndex;
                    }
                    if (column.Name == "CN passes WavinessSD")
                    {
                        wavinessColumn = column.ColumnIndex;
                    }
                }
                while (cnTableReader.MoveNext())
                {
                    var sample = cnTableReader.Current.ID;
                    var mapdValue = (string)cnTableReader.Current.ColumnValues[mapdColumn];
                    var wavinessValue = (string)cnTableReader.Current.ColumnValues[wavinessColumn];
                    // A sample is kept only if both columns say "yes" in any letter case; for
                    // example, "Yes" and "NO" drops it.
                    if (mapdValue.ToLower() != "yes" || wavinessValue.ToLower() != "yes")
                    {
                        // Matches on file name alone, ignoring directory and case. When no entry
                        // matches, Find returns null and Remove(null) leaves the list unchanged.
                        _curCelsList.Remove(_curCelsList.Find(x => Path.GetFileName(x).Equals(sample, StringComparison.OrdinalIgnoreCase)));
                    }
                }
            }
            // The surviving list is written even when no sample was removed.
            CreateCelsTxtFile(_curCelsList, _workflow.OutputPath + PASSED_CELS_FILE_NAME);
        }

        /// <summary>
        /// Runs the simple reference creation.
        /// </summary>
        /// <param name="analysisConfigList">The analysis configuration list.</param>
        /// <param name="analysisResult"></param>
        /// <returns>
        /// true is successful; otherwise false.
        /// </returns>
        public bool RunSimpleReferenceCreation(List<KeyValuePair<string, string>> analysisConfigList, IAnalysisResult analysisResult)
        {
            // An empty CEL list clears the message and sets a warning, so the caller terminates
            // with a warning rather than a message.
            if (_curCelsList.Count <= 0)
            {
                JobOrderHelper.LogToFile(Properties.Resources.ErrAllCelsFailedCN);
                _workflow.Message = string.Empty;
                _workflow.WorkflowWarning = Properties.Resources.ErrAllCelsFailedCN;
                return false;
            }

            var orderFileInput = Path.Combine(_workflow.OutputPath, Path.Combine("Temp", "RefCreation.APT2Input"));
            var apt2LogFilePath = Path.Combine(_workflow.OutputPath, REF_CREATION_APT2_LOG);
            // An empty list means no analysis config step was found.
            if (analysisConfigList.Count <= 0)
            {
                _workflow.Message = Properties.Resources.LibraryFileMissing;
                return false;
            }

            var outDir = Path.Combine(_workflow.OutputPath, REF_FOLDER);
            // The same path Execute read its CEL list from.
            var celsListFile = Path.Combine(outDir, "cn_ref_cel_files.txt");
            // The reference creation executable is resolved beside the running assembly.
            var executableDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            if (!Directory.Exists(outDir))
            {
                Directory.CreateDirectory(outDir);
            }
            

            if (!JobOrderHelper.CreateApt2GenoTypeobOrderFile(
                _workflow,
                orderFileInput,
                analysisConfigList,
                _curCelsList,
                Path.Combine(executableDir, Properties.Resources.APTReferenceCreationEXE), outDir, apt2LogFilePath, celsListFile))
            {
                return false;
            }

            // When the key is absent, Find returns a default pair whose Value is null.
            // Path.GetDirectoryName then gives null and the method returns false, as it also does
            // for a bare file name with no folder.
            var refFileName = analysisConfigList.Find(s => s.Key.Equals("new-reference-file")).Value;
            string refFileDir = Path.GetDirectoryName(refFileName);
            if (string.IsNullOrEmpty(refFileDir))
            {
                return false;
            }

            Directory.CreateDirectory(refFileDir);

            _workflow.Message = @"Running  Reference Creation step..........";
            // Only ExecutionStatus.Success counts as success; any other status returns false.
            return new ExecuteAPT2Analysis() { CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.copynumber_ref_file }
                        .RunAnalysis(
                            _workflow,
                            orderFileInput, 
                            apt2LogFilePath, 
                            ProcessAptProgress) == ExecutionStatus.Success;
        } //fn

       
        /// <summary>
        /// Reads the analysis configuration file for full ref creation workflow.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public List<KeyValuePair<string, string>> ReadAnalysisConfigurationInformationFullRefCreation(ICopynumberRefCreationContext context)
        {
            JobOrderHelper.LogToFile("Workflow output path: " + _workflow.OutputPath);
            var tempDir = Path.Combine(_workflow.OutputPath, "Temp");
            JobOrderHelper.LogToFile("tempDir: " + tempDir);
            #region "process 'copynumber_ref_file' step"
            string apt_temp_dir = ConfigurationInfoHelper.GetAPTTempDir(_workflow.OutputPath);
            JobOrderHelper.LogToFile("apt tempDir: " + apt_temp_dir);
            var analysisConfigFileParameters = new List<KeyValuePair<string, string>>();
            var analysisXmlStep = context.GetAnalysisConfigStep();
            // An empty list here makes RunSimpleReferenceCreation fail with LibraryFileMissing.
            if (analysisXmlStep == null)
            {
                return analysisConfigFileParameters;
            }

           
            analysisConfigFileParameters.Add(new KeyValuePair<string, string>("temp-dir", apt_temp_dir));
            //<ANALYSIS_FILE name="reference-file"> temp reference file required. not present in string    -- Remove the reference file too .
            var inputFiles = analysisXmlStep.AnalysisFiles
                ?.Where(af => !af.Name.Equals("reference-file", StringComparison.OrdinalIgnoreCase))
                .ToList();
            if (inputFiles == null)
                inputFiles = new List<AnalysisFile>();

            var fileList = inputFiles;
            // The arg file is copied into Temp with a ChangedSC prefix, so "a.xml" becomes
            // Temp\ChangedSCa.xml. It is then removed from the list so the loop below does not add
            // it a second time.
            var argTag = fileList.FirstOrDefault(a => a.Name.Equals("arg-file", StringComparison.OrdinalIgnoreCase));
            if (argTag != null)
            {
                var orgFname = AppendLibraryPathIfRequired(argTag.FileName, _workflow.LibraryPath);
                var changedSC = Path.Combine(tempDir, "ChangedSC" + Path.GetFileName(argTag.FileName));

                JobOrderHelper.CopyLibXml(orgFname, changedSC);
                analysisConfigFileParameters.Add(new KeyValuePair<string, string>(argTag.Name, changedSC));
                fileList.Remove(argTag);
            }

            // Each threshold stays null, and its parameter is omitted, when the threshold
            // configuration lacks it.
            float? mapdMax = null;
            float? wavinessMax = null;
            List<Threshold> thresholdConfigurationsList = ConfigurationInfoHelper.ReadThresholdConfigurationInformationCopynumberDiscovery(_workflow);
            float refFileqcValue;
            Threshold refQcThreshold = new Threshold();
            if (WorkflowHelper.GetThresholdVal("mapd-max", thresholdConfigurationsList, out refQcThreshold, out refFileqcValue))
            {
                mapdMax = refFileqcValue;
            }

         
            if (WorkflowHelper.GetThresholdVal("waviness-sd-max", thresholdConfigurationsList, out refQcThreshold, out refFileqcValue))
            {
                wavinessMax = refFileqcValue;
            }

           
            // Entries with empty file names are skipped. Bare names are joined to the library path
            // by the same rule as AppendLibraryPathIfRequired.
            foreach (var fileName in fileList)
            {
                if (string.IsNullOrEmpty(fileName.FileName))
                    continue;

                analysisConfigFileParameters.Add(string.IsNullOrEmpty(Path.GetDirectoryName(fileName.FileName))
                    ? new KeyValuePair<string, string>(fileName.Name, Path.Combine(_workflow.LibraryPath, fileName.FileName))
                    : new KeyValuePair<string, string>(fileName.Name, fileName.FileName));
            }
            analysisConfigFileParameters.Add(new KeyValuePair<string, string>("analysis-files-path", _workflow.LibraryPath));
            // ProcessCNReport later reads this file.
            analysisConfigFileParameters.Add(new KeyValuePair<string, string>("qc-results-file", Path.Combine(_workflow.OutputPath, REF_FOLDER, "FixRegionReference.cnref_qc_report.txt")));
            // RunSimpleReferenceCreation reads this value back to create the reference folder.
            analysisConfigFileParameters.Add(new KeyValuePair<string, string>("new-reference-file", _refFileName));
            analysisConfigFileParameters.Add(new KeyValuePair<string, string>("fixed-cn-region-calls-file", _fixedCnRegionCallsFile));

            if (mapdMax != null)
            {
                // ToString uses the invariant culture, so the decimal separator does not follow the
                // machine settings.
                analysisConfigFileParameters.Add(new KeyValuePair<string, string>("mapd-max", mapdMax.Value.ToString(CultureInfo.InvariantCulture)));
            }
            if (wavinessMax != null)
            {
                analysisConfigFileParameters.Add(new KeyValuePair<string, string>("waviness-sd-max", wavinessMax.Value.ToString(CultureInfo.InvariantCulture)));
            }
            #endregion

            return analysisConfigFileParameters;
        }

        /// <summary>
        /// "a.xml" with library "C:\lib" becomes "C:\lib\a.xml", while "sub\a.xml" and "D:\x\a.xml"
        /// are returned unchanged, because only the presence of a directory part is tested.
        /// </summary>
        public static string AppendLibraryPathIfRequired(string orgFname, string libPath)
        {
            // if the file name has no directory part then join it with libPath
            return (string.IsNullOrEmpty(Path.GetDirectoryName(orgFname)))
                ? Path.Combine(libPath, orgFname)
                : orgFname;
        }
    }
}
