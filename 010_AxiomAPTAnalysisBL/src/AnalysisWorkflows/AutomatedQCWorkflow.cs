using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Zensaro.AnalysisInterop;
using AxiomAPTAnalysisBL.Properties;
using AGATHA_Library;
using DataAccess;
using DataAccess.Interfaces;
using Zensaro.AnalysisInterop.ProgressCallBackInterop;
using Zensaro.AnalysisInterop.MessageCallBackInterop;
using DataAccess.Services;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows
{
    /// <summary>
    /// Builds on AnalysisWorkflow and keeps per-batch state in instance members such as
    /// analysisResult, CurCelsList, plateQcMap and the QC dictionaries. Public methods fill this
    /// state and later methods read it, so an instance's calls depend on one another and must
    /// follow the order each workflow needs.
    /// </summary>
    class AutomatedQCWorkflow : AnalysisWorkflow
    {
        /// <summary>
        /// Prepares a copy-number fixed-regions run and stops at the first failed check by
        /// throwing. Before each throw, the same text is copied into workflow.Message, so a caller
        /// can read the reason from the workflow as well as from the exception. The thresholds read
        /// here go into SampleQCThresholdConfigurationsList, and RunCopynumberFixedRegionsAlgorithm
        /// later appends every one of them to the copy-number step's parameters.
        /// </summary>
        public void InitCopynumberFixedRegions(IWorkflowInfo workflow)
        {
            // Runs before OutputPath is known to exist; the folder is created only a few steps
            // further down. The threshold read below also happens before the library check, so it
            // runs even for a batch that is then rejected.
            JobOrderHelper.Init(workflow.OutputPath);

            // Reading threshold Configuration values.  
            SampleQCThresholdConfigurationsList = ConfigurationInfoHelper.ReadThresholdConfigurationInformationCopynumberFixedRegion(workflow);

            // Checking whether library files exist or not. 
            if (!Directory.Exists(workflow.LibraryPath))
            {
                // Message is set before throwing, so a caller that catches the exception can still
                // show the reason stored on the workflow.
                workflow.Message = Resources.LibraryFileMissing;
                throw new Exception(Resources.LibraryFileMissing);
            }

            // Check whether output folder exists or not. If not, we need to create one. 
            if (!Directory.Exists(workflow.OutputPath))
            {
                // Directory.CreateDirectory also creates any missing parent folders, so a nested
                // OutputPath works. CreateRequiredDirectories runs only after the folder exists.
                Directory.CreateDirectory(workflow.OutputPath);
            }
            // Create folders if not exist. 
            WorkflowHelper.CreateRequiredDirectories(workflow);

            // The sample attributes text file and zip are written under
            // SuitcaseFilePath\Temp\ATTRIBUTES, not under OutputPath. Every method in this class
            // that saves attributes uses these same two paths and the same flag.
            workflow.SampleAttributesFileSaveTo(Path.Combine(workflow.SuitcaseFilePath, "Temp", "ATTRIBUTES", "sampleAttributesFile.txt"), Path.Combine(workflow.SuitcaseFilePath, "Temp", "ATTRIBUTES", "arrSampleAttributeZip.zip"), true);

            // msg receives the names of the missing executables. It is appended to the resource
            // text in Message and quoted in the exception text; for example, a missing a.exe
            // gives: The file(s) "a.exe" do not exist.
            string msg;
            //Checking whether required APT exe exist or not.
            if (!JobOrderHelper.CheckIfAPT_exesUsedByWorkflowExist(out msg))
            {
                workflow.Message = Resources.APT_ExesMissing + msg;
                throw new Exception("The file(s) \"" + msg + "\" do not exist.");
            }


            // Checking for CEL files. 
            if (workflow.CelCount <= 0)
            {
                // A batch with zero CEL files fails here and any positive count passes, unlike
                // InitSimpleRefCreation, which only warns below 40.
                workflow.Message = Resources.NoCelFiles;
                throw new Exception(Resources.NoCelFiles);
            }

            // Writing threshold configuration values. 
            ConfigurationInfoHelper.WriteThresholds(workflow);
            // WriteThresholds is reached only after every check above has passed, and the version
            // line is the last entry this method writes to the job log.
            JobOrderHelper.LogToFile("Version: " + AGATHA_Library.VersionUtils.GetVersionString());
        }

        /// <summary>
        /// Runs the same sequence of checks as InitCopynumberFixedRegions, in the same order and
        /// with the same exceptions. The only difference is that the thresholds stored in
        /// SampleQCThresholdConfigurationsList come from the copy-number discovery configuration,
        /// and RunCopynumberDiscoveryAlgorithm later passes them on.
        /// </summary>
        public void InitCopynumberDiscovery(IWorkflowInfo workflow)
        {
            JobOrderHelper.Init(workflow.OutputPath);

            // Reading threshold Configuration values.  
            SampleQCThresholdConfigurationsList = ConfigurationInfoHelper.ReadThresholdConfigurationInformationCopynumberDiscovery(workflow);

            // Checking whether library files exist or not. 
            if (!Directory.Exists(workflow.LibraryPath))
            {
                workflow.Message = Resources.LibraryFileMissing;
                throw new Exception(Resources.LibraryFileMissing);
            }

            // Check whether output folder exists or not. If not, we need to create one. 
            if (!Directory.Exists(workflow.OutputPath))
            {
                Directory.CreateDirectory(workflow.OutputPath);
            }
            // Create folders if not exist. 
            WorkflowHelper.CreateRequiredDirectories(workflow);

            // The attributes are saved before the executable and CEL checks, so a batch rejected
            // by those checks still leaves these files behind.
            workflow.SampleAttributesFileSaveTo(Path.Combine(workflow.SuitcaseFilePath, "Temp", "ATTRIBUTES", "sampleAttributesFile.txt"), Path.Combine(workflow.SuitcaseFilePath, "Temp", "ATTRIBUTES", "arrSampleAttributeZip.zip"), true);

            string msg;
            //Checking whether required APT exe exist or not.
            if (!JobOrderHelper.CheckIfAPT_exesUsedByWorkflowExist(out msg))
            {
                workflow.Message = Resources.APT_ExesMissing + msg;
                throw new Exception("The file(s) \"" + msg + "\" do not exist.");
            }


            // Checking for CEL files. 
            if (workflow.CelCount <= 0)
            {
                // A zero or negative CelCount fails the batch with the no-CEL resource text in
                // both Message and the exception.
                workflow.Message = Resources.NoCelFiles;
                throw new Exception(Resources.NoCelFiles);
            }

            // Writing threshold configuration values. 
            ConfigurationInfoHelper.WriteThresholds(workflow);
            JobOrderHelper.LogToFile("Version: " + AGATHA_Library.VersionUtils.GetVersionString());
        }
        /// <summary>
        /// Prepares reference creation with fewer checks than the copy-number Init methods: no
        /// threshold read, no explicit creation of OutputPath and no sample attributes file. A
        /// missing library folder or missing executables throw, while a small CEL count only sets a
        /// warning message.
        /// </summary>
        public void InitSimpleRefCreation(IWorkflowInfo workflow)
        {
            JobOrderHelper.Init(workflow.OutputPath);

            // Checking whether library files exist or not. 
            if (!Directory.Exists(workflow.LibraryPath))
            {
                workflow.Message = Resources.LibraryFileMissing;
                throw new Exception(Resources.LibraryFileMissing);
            }
            // Create folders if not exist. 
            WorkflowHelper.CreateRequiredDirectories(workflow);

            string msg;
            //Checking whether required APT exe exist or not.
            if (!JobOrderHelper.CheckIfAPT_exesUsedBySimpleReferenceCreation(out msg))
            {
                workflow.Message = Resources.APT_ExesMissing + msg;
                throw new Exception("The file(s) \"" + msg + "\" do not exist.");
            }

            // Checking for CEL files. 
            if (workflow.CelCount < 40)

            {
                workflow.Message = string.Format("{0} {1}", Resources.WarningMinSamplesForRefCreation, workflow.CelCount);
            }

            JobOrderHelper.LogToFile("Version: " + AGATHA_Library.VersionUtils.GetVersionString());
        }
        /// <summary>
        /// Runs sample QC first and genotyping second, and returns false at the first step that
        /// fails. The progress callbacks go only to the sample QC step. Genotyping runs only when
        /// CurCelsList is non-empty at that point; an empty list ends with true and no genotyping,
        /// leaving genotypingResultsDir as the sample QC step set it.
        /// </summary>
        public bool RunAutomatedQC(IAnalysisResult analysisResultIn,  IWorkflowInfo workflow,
                                  out string genotypingResultsDir, AddStatusMessage addStatusMessage,
                                  SetProgressCount setProgressCount,
                                  StepProgress stepProgress, TerminateProgress terminateProgress)
        {
           // Initialize the parameters. 
           analysisResult = analysisResultIn;           
            // The out value starts empty; the sample QC call and then RunGenotyping may each
            // overwrite it.
            genotypingResultsDir = string.Empty;

            bool retVal = true;

            //Using 2 different sample sets for SampleQc and GT steps. Call SampleQC() with SampleQC input file set. 
            if (!RunSampleQCWorkflow(analysisResult, workflow, out genotypingResultsDir, addStatusMessage, setProgressCount,
               stepProgress, terminateProgress))
            {
                return false; // Not successful 
            }


            // Step 1+ - Genotyping: Running Genotyping analysis.Using a Sample Input file set.
            if (CurCelsList.Count > 0)
            {
                // Passing false for standAloneGenotyping makes every genotyping path keep the
                // current CurCelsList instead of reloading the CEL list from the workflow.
                if (!RunGenotyping(analysisResult, workflow, false, out genotypingResultsDir)) //Not a standAloneGenotyping
                {
                    return false;    // not successful
                }
            }

            return retVal;
        }

        /// <summary>
        /// Runs plate QC on the shared QC state and then applies the average call-rate threshold
        /// plate by plate. A plate that fails marks its CELs as average call-rate failures, unless
        /// they already failed call rate or Dish QC. It then recomputes each plate's averages,
        /// writes the plate QC log and summary, and rebuilds the sample QC summary in the suitcase
        /// or imported-CEL form.
        /// </summary>
        public void ApplyPlateQCImportSuitcase(IWorkflowInfo workflow, bool dishQCApplied)
        {
            // Step 2: Plate QC - Running Plate QC Analysis.
            JobOrderHelper.LogToFile("Calling Plate QC...... ");
            workflow.Message = "Running Plate QC ..........";
            // RunPlateQC receives the failed Dish QC and call-rate dictionaries, the
            // CEL-to-barcode map and plateQcMap, so these must already be filled.
            // ReapplyCallRateQCIfRequired calls this method only after its own pass over the call
            // rates.
            RunPlateQC(failedDishQCFiles, failedQCCallRateFiles, CelToBarcodeMap, plateQcMap,
                       workflow.OutputPath);

           // Completed plate qc 
            workflow.Message = "Completed Plate QC.";

            // Read the threshold Values. 
            float fplate_qc_percentsamplespassed = 0.0f;
            Threshold thresholddetails = new Threshold();
            // Reads the percent-samples-passed threshold. thresholddetails is overwritten for each
            // plate by the average call-rate lookup inside the loop below.
            WorkflowHelper.GetThresholdVal("plate_qc_percentsamplespassed", SampleQCThresholdConfigurationsList, out thresholddetails, out fplate_qc_percentsamplespassed);

            #region////// Take care of individual  plates .Update the Qc result accordingly. //////
            // Call Rate Children logic
            
            foreach (KeyValuePair<string, PlateQCInfo> eachPlateInfo in plateQcMap)
            {
                // The average call-rate threshold is looked up again for each plate and gives the
                // same result every time. When it is not configured, the lookup returns false and
                // no pass/fail is set on any plate here.
                float fplate_qc_averagecallrate = 0.0f;
                if (WorkflowHelper.GetThresholdVal("plate_qc_averagecallrate", SampleQCThresholdConfigurationsList, out thresholddetails, out fplate_qc_averagecallrate))
                {
                    // A plate average of exactly 0.0 skips the comparison and the plate is marked
                    // passed. The third argument then records whether the configured threshold
                    // itself is 0.
                    if (eachPlateInfo.Value.avgCallRate != 0.0f)
                    {

                        // The comparison uses the configured operand and the Min/Max bounds. A
                        // false result means the plate's average does not meet the threshold.
                        if (!DataComparison.CompareThreshold(eachPlateInfo.Value.avgCallRate, fplate_qc_averagecallrate, thresholddetails.Operand.ToString(), thresholddetails.Min, thresholddetails.Max))
                        {

                            // This plate fails .decorate all cels that are within this plate 
                            foreach (string eachCel in eachPlateInfo.Value.inputCelList)
                            {
                                // A CEL already listed as a call-rate or Dish QC failure keeps
                                // that reason and is not recorded again as an average call-rate
                                // failure. Only the remaining CELs on the plate are added to
                                // failedAvgQCCallRateFiles and to the plate's own failed list.
                                if (!failedQCCallRateFiles.ContainsKey(eachCel) && !failedDishQCFiles.ContainsKey(eachCel))
                                {
                                    failedAvgQCCallRateFiles.Add(eachCel, eachPlateInfo.Value.avgCallRate);
                                    eachPlateInfo.Value.SetfailedAvgCallRateInfo(eachCel, eachPlateInfo.Value.avgCallRate);
                                }

                            }

                            // The plate is marked failed. The last flag is true only when the
                            // configured average call-rate threshold is 0.
                            eachPlateInfo.Value.SetplatePassedInfo(false, workflow.IsSuitCase, fplate_qc_averagecallrate == 0.0f);
                        }
                        else
                        {
                             eachPlateInfo.Value.SetplatePassedInfo(true, workflow.IsSuitCase, false);
                        }
                    }
                    else
                    {
                        eachPlateInfo.Value.SetplatePassedInfo(true, workflow.IsSuitCase, fplate_qc_averagecallrate == 0.0f);
                    }


                }

            }


            #endregion
            // Calculate avgerage call rate for each plate 
            foreach (KeyValuePair<string, PlateQCInfo> kvp in plateQcMap)
            {
                // Both per-plate figures are recomputed after the pass/fail loop. Indexing
                // plateQcMap by key reaches the same PlateQCInfo object as kvp.Value.
                plateQcMap[kvp.Key].CalculateAvgCallRateForPlate();
                plateQcMap[kvp.Key].CalculatepercentOKSamplesForPlate();
            }

            // update the console log again...... with the updated message.
            string outputFolder = workflow.OutputPath;
            // The plate QC log also receives the current CEL list, the plates flagged for low
            // percent-OK samples and the threshold list.
            WorkflowHelper.LogPlateQc(workflow, plateQcMap, outputFolder, CurCelsList, percentOKSamplesWarningPlates, SampleQCThresholdConfigurationsList);

            // Computing the pass/fail diff for Samples. also create the SampleQC_Summary.txt file 
            WorkflowHelper.CreatePlateQcSummaryFile(workflow,plateQcMap, outputFolder, SampleQCThresholdConfigurationsList);


            //check if SampleQCSummary.txt file exists or not, if not create this file first with samples which are failed in DishQC Step.
            if (workflow.IsSuitCase) 
            {
                // Suitcase runs build the sample QC summary with CreateSampleQCSummaryFile and a
                // true flag; imported-CEL runs use the import variant with false.
                CreateSampleQCSummaryFile(outputFolder, true);
            }
            else
            {
                CreateSampleQCSummaryFileImportCelsCase(outputFolder, false);
            }
            workflow.Message = "Completed Plate QC.";
            JobOrderHelper.LogToFile("Completed Plate QC.");
        }

        /// <summary>
        /// Reanalyses a batch by running the Ps_Classification supplemental executable on an
        /// existing SNP posteriors file. It resets the log for reanalysis and refreshes the sample
        /// attributes and inbred file. It deletes earlier outputs listed in the
        /// AbortCleanupPS_SupplementalFiles setting, writes
        /// Temp\PsClassificationSupplemental.APT2Input and runs it, with output in the
        /// PsClassificationSupplemental folder. Any exception is logged with its stack trace and
        /// becomes false, with the exception text in Message.
        /// </summary>
        public bool RunPsClassificationSupplemental(IAnalysisResult analysisResultIn, IWorkflowInfo workflow, 
                                                    string snpPosteriorsFile, Utils.SetCancellable setCancellableDelegate)
        {
            try
            {
                analysisResult = analysisResultIn;

                JobOrderHelper.InitReanalyze(workflow.OutputPath);

                //Get the current assembly path. 
                string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                WorkflowHelper.CreateRequiredDirectories(workflow);

                workflow.SampleAttributesFileSaveTo(Path.Combine(workflow.SuitcaseFilePath, "Temp", "ATTRIBUTES", "sampleAttributesFile.txt"), Path.Combine(workflow.SuitcaseFilePath, "Temp", "ATTRIBUTES", "arrSampleAttributeZip.zip"), true);
                workflow.SetInbredFileInBatch();

                // The setting holds the names of the files to remove from OutputPath, so outputs
                // left by an earlier supplemental run are cleared before the new one writes.
                string fileNames = Properties.Settings.Default.AbortCleanupPS_SupplementalFiles;

                  // Cleanup the Generated SNPolisher folder.
                JobOrderHelper.RemoveFilesByGivenCsvFileNames(workflow.OutputPath, fileNames);


                // The input file is written into OutputPath\Temp, which CreateRequiredDirectories
                // is called for above.
                string inputFileName = Path.Combine(workflow.OutputPath, "Temp\\PsClassificationSupplemental.APT2Input");

                //Set the APT2exe file. 
                string apt2ExeFile = Path.Combine(appPath, Resources.PsClassificationSupplementalExe);

                // Set the output folder
                string OutputDir = Path.Combine(workflow.OutputPath, "PsClassificationSupplemental");


                //Add the psClassificationsuppl commandline parameters from ThresholdConfigurations to the Collection.
                List<KeyValuePair<string, string>> listPsClassificationSupplemental =
                    ConfigurationInfoHelper.ReadThresholdConfigurationInformationPsClassificationSupplemental(workflow, snpPosteriorsFile, OutputDir);

                //Get log file names. 
                string logFile = Path.Combine(workflow.OutputPath, "Logs\\PsClassificationSupplemental.log");

                // When the input file cannot be written, the method returns false without setting
                // a message here.
                if (JobOrderHelper.CreateInputXmlFile(workflow, inputFileName, listPsClassificationSupplemental,
                                                       apt2ExeFile))
                {
                    ExecuteAPT2Analysis executeAPT2Analysis = new ExecuteAPT2Analysis();
                    executeAPT2Analysis.CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.Supplemental;
                    // Setting cancel  to false.
                    setCancellableDelegate(false);

                    // The cancel delegate is switched off and then straight back on before the
                    // run; the run itself receives null as its last argument.
                    setCancellableDelegate(true);
                    workflow.Message = "Calling Ps Classification Supplemental ...... ";
                    // Only ExecutionStatus.Success counts as success; any other status logs
                    // Message, as the run left it, and returns false.
                    if (executeAPT2Analysis.RunAnalysis(workflow, inputFileName, logFile, null) ==ExecutionStatus.Success)
                    {
                        return true;
                    }
                    else
                    {
                        JobOrderHelper.LogToFile(workflow.Message);
                        return false;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {

                // The exception text replaces Message, and both the stack trace and the message
                // are written to the job log.
                workflow.Message = ex.Message;
                JobOrderHelper.LogToFile("Exception in RunPsClassificationSupplemental StackTrace " + ex.StackTrace);
                JobOrderHelper.LogToFile("Exception in RunPsClassificationSupplemental  " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Has the same structure as RunPsClassificationSupplemental, but runs the OTV caller with
        /// the SNP posteriors file and the off-target ps file (pidFile). It cleans the files listed
        /// in AbortCleanupOTVCallerFiles and writes into OTV_Caller. RunSNPPolisherWithOTV later
        /// reads OTV_Caller\OTV.snp-posteriors.txt from that folder as the input for its second
        /// pass.
        /// </summary>
        public bool RunOTVCaller(IAnalysisResult analysisResultIn, IWorkflowInfo workflow,
                                                    string snpPosteriorsFile, string pidFile, Utils.SetCancellable setCancellableDelegate)
        {
            try
            {
                analysisResult = analysisResultIn; 

                JobOrderHelper.InitReanalyze(workflow.OutputPath);



                //Get the current assembly path. 
                string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); 

                WorkflowHelper.CreateRequiredDirectories(workflow);


                workflow.SampleAttributesFileSaveTo(Path.Combine(workflow.SuitcaseFilePath, "Temp", "ATTRIBUTES", "sampleAttributesFile.txt"), Path.Combine(workflow.SuitcaseFilePath, "Temp", "ATTRIBUTES", "arrSampleAttributeZip.zip"), true);
                workflow.SetInbredFileInBatch();

                // The file list comes from its own setting, separate from the supplemental one, so
                // each reanalysis clears only its own earlier outputs.
                string fileNames = Properties.Settings.Default.AbortCleanupOTVCallerFiles;

                // Cleanup the Generated SNPolisher folder.
                JobOrderHelper.RemoveFilesByGivenCsvFileNames(workflow.OutputPath, fileNames);


                // A fixed input file name in Temp means each call overwrites the previous OTV
                // caller input.
                string inputFileName = Path.Combine(workflow.OutputPath, "Temp\\OTVCaller.APT2Input");

                //Set the APT2exe file. 
                string apt2ExeFile = Path.Combine(appPath, Resources.OTVCallerExe);

                // Set the output folder
                string OutputDir = Path.Combine(workflow.OutputPath, "OTV_Caller\\");

                //Add the OTVCaller commandline parameters from ThresholdConfigurations to the Collection.
                List<KeyValuePair<string, string>> listOtvCaller =
                    ConfigurationInfoHelper.ReadThresholdConfigurationInformationOtv(workflow, snpPosteriorsFile, pidFile, OutputDir);

                //Get log file names. 
                string logFile = Path.Combine(workflow.OutputPath, "Logs\\OTVCaller.log");

                // The parameter list built from the threshold configuration carries the
                // posteriors, pid and output-folder values into the input file.
                if (JobOrderHelper.CreateInputXmlFile(workflow, inputFileName, listOtvCaller,
                                                       apt2ExeFile))
                {
                            //Execute.
                    ExecuteAPT2Analysis executeAPT2Analysis = new ExecuteAPT2Analysis();
                    executeAPT2Analysis.CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.otv_caller;
                    // Setting cancel  to false.
                    setCancellableDelegate(false);

                    // When RunSNPPolisherWithOTV calls this method, the delegate wraps
                    // SetCancellableMethod, whose body is empty, so these two calls change nothing
                    // on that path.
                    setCancellableDelegate(true);
                    workflow.Message = "Calling OTV Caller ...... ";
                    if (executeAPT2Analysis.RunAnalysis(workflow, inputFileName, logFile, null) == ExecutionStatus.Success)
                    {
                        return true;
                    }
                    else
                    {
                        JobOrderHelper.LogToFile(workflow.Message);
                        return false;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {                
                workflow.Message = ex.Message;
                JobOrderHelper.LogToFile("Exception in RunOTVCaller StackTrace " + ex.StackTrace);
                JobOrderHelper.LogToFile("Exception in RunOTVCaller  " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reruns SNP polishing for a saved batch with an explicit threshold configuration. The
        /// Ps_Classification parameters come from that configuration, and RunSNPPolisher does the
        /// cleanup, Ps_Metrics, Ps_Classification and summary. Unlike the genotyping paths,
        /// runSupplemental and useSSPs are taken from the caller rather than fixed to false.
        /// Exceptions are logged and turned into false, with the text in Message.
        /// </summary>
        public bool RunSNPPolisherUsingSuitcase(IAnalysisResult analysisResultIn, IWorkflowInfo workflow, ThresholdConfiguration currentThreshold,
                                               string biallelicSnpPosteriorsFile, string multiAllelicSnpPosteriorsFile, bool runSupplemental, bool useSSPs)
        {
            try
            {

                // Initialize the log. 
                JobOrderHelper.InitReanalyze(workflow.OutputPath);

                // The log is reset for reanalysis before the first entry, so this line starts the
                // reanalysis log.
                JobOrderHelper.LogToFile("Running  SNP polisher step..........");

                analysisResult = analysisResultIn;


                //Read SNP polisher configurations
                List<KeyValuePair<string, string>> snpPolisherParameters = ConfigurationInfoHelper.ReadThresholdConfigurationInformationSnpqc(workflow, currentThreshold);


                // The freshly built parameter list is handed over directly. RunSNPPolisher appends
                // the Ps_Classification keys to it, and nothing else uses the list afterwards.
                bool retVal = RunSNPPolisher(workflow, biallelicSnpPosteriorsFile, multiAllelicSnpPosteriorsFile,
                                    runSupplemental, useSSPs, currentThreshold, snpPolisherParameters);
                // The completion line is logged only on success; a false result has already been
                // logged inside RunSNPPolisher.
                if (retVal  == true)
                    JobOrderHelper.LogToFile("Completed SNP polisher step.");

                return retVal ;
            }
            catch (Exception ex)
            {
                workflow.Message = ex.Message;
                JobOrderHelper.LogToFile("Exception in RunSNPPolisherUsingSuitcase StackTrace " + ex.StackTrace);
                JobOrderHelper.LogToFile("Exception in RunSNPPolisherUsingSuitcase  " + ex.Message);
                return false;
            }            
        }

        /// <summary>
        /// Returns true only when the file exists and the probeset-id table reader resolved from
        /// Bootstrapper reports a RowCount above zero. A missing file or a zero-row table gives
        /// false. The reader is disposed in finally, on the early return too.
        /// AddPsClassificationParameters uses this to leave metrics-file out when PS metrics
        /// produced no rows.
        /// </summary>
        public static bool CheckIfPsmetricsfileExistAndIsNotEmpty(string fName)
        {
            var removePtd = false;
            IProbesetIdTextTableReader reader = null;
            try
            {
                if (File.Exists(fName))
                {
                    //The file Exnists we have to check whether the file has any data in it ? if not we need to remove the PTD and same will be passed to PS_Class 
                    reader = Bootstrapper.Resolve<IProbesetIdTextTableReader>();
                    // The file is opened read-only and passed to the reader through Initialize.
                    reader.Initialize(new FileStream(fName, FileMode.Open, FileAccess.Read));

                    if (reader.RowCount > 0)
                    {
                        return true;
                    }                   
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Dispose();
                }
            }
            return removePtd;
        }

        public void SetCancellableMethod(bool allowCancel)
        {
           
        }

        /// <summary>
        /// Treats the off-target ps file as usable only if it has at least two lines. For example,
        /// a one-line file ends the loop with count at 1 and gives false, while a second line sets
        /// true and stops reading. A missing or unreadable file also gives false, and every false
        /// adds the skipped-OTV warning to the workflow.
        /// </summary>
        public bool PsFileValid(IWorkflowInfo workflow,string PsFile)
        {
            bool isValid = false;
            try
            {
                if (File.Exists(PsFile))
                {
                    using (var sr = new StreamReader(PsFile))
                    {
                        int count = 0;
                        while (sr.ReadLine() != null)
                        {
                            count++;
                            // Reading stops as soon as the second line is seen, so large files are
                            // not read to the end.
                            if (count > 1)
                            {
                                isValid = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch 
            {
                // Any read error counts as an invalid file, so the warning below is added instead
                // of the exception reaching the caller.
                isValid = false;
                
            }

            if (!isValid)
            {
                string message = "No OffTargetVariants detected. Skipping OTV Caller.";
                UpdateWorkflowWarning(workflow, message);
            }

            return isValid;
        }

        /// <summary>
        /// Checks only that the posteriors file exists, not what it contains. When it is missing, a
        /// warning is added that names the file and says the OTV caller is skipped, and false is
        /// returned.
        /// </summary>
        public bool SnpPosteriorsFileExists(IWorkflowInfo workflow, string snpPosteriorsFile)
        {
            bool exists = false;
            
            try
            {
                if (File.Exists(snpPosteriorsFile))
                {
                    exists = true;
                }
            }
            catch 
            {
                exists = false;
                
            }

            if (!exists)
            {
                string message = snpPosteriorsFile + " does not exist. Skipping OTV Caller.";
                UpdateWorkflowWarning(workflow, message);
            }

            return exists;
        }
        /// <summary>
        /// Moves the first pass's two APT2 input files aside, so a second SNP polisher pass can
        /// write new inputs while the first ones are kept. Ps_Metrics.APT2Input is copied to
        /// Ps_Metrics1.APT2Input and Ps_Classification.APT2Input to Ps_Classification1.APT2Input,
        /// and each original is deleted. File.Copy is called without overwrite, so an existing ...1
        /// file throws; the empty catch then ends the method and leaves that pair, and any pair
        /// after it, as they were.
        /// </summary>
        public void BackupFirstRunSNPPolisherData(IWorkflowInfo workflow)
        {
            try
            {
                // psClassificationInput holds the Ps_Metrics input path and psMetricsInput the
                // Ps_Classification one; the names are the other way round from the files they
                // hold.
                string psClassificationInput = Path.Combine(workflow.OutputPath, "Temp\\Ps_Metrics.APT2Input");
                string psClassificationInput1 = Path.Combine(workflow.OutputPath, "Temp\\Ps_Metrics1.APT2Input");
                File.Copy(psClassificationInput, psClassificationInput1);
                Utils.TryDeleteFile(psClassificationInput);

                string psMetricsInput = Path.Combine(workflow.OutputPath, "Temp\\Ps_Classification.APT2Input");
                string psMetricsInput1 = Path.Combine(workflow.OutputPath, "Temp\\Ps_Classification1.APT2Input");
                File.Copy(psMetricsInput, psMetricsInput1);
                Utils.TryDeleteFile(psMetricsInput);
            }
            catch
            {
                //Leave it
            }

        }
        /// <summary>
        /// Runs carrier-screening SNP polishing in up to two passes. The first pass,
        /// RunSNPPolisherForCarrierFirstRun, works on a copy of the parameters with ps2snp-file
        /// removed, and then SNPolisher\OffTargetVariant.ps is checked. If that file has content
        /// and the biallelic posteriors exist, the OTV caller runs and a second RunSNPPolisher pass
        /// uses its OTV.snp-posteriors.txt. Otherwise a second pass on the original posteriors runs
        /// only when ps2snp-file names an existing file; without one, true is returned with the
        /// first-pass results.
        /// </summary>
        public bool RunSNPPolisherWithOTV(IWorkflowInfo workflow, string biallelicSnpPosteriorsFile, string multiAllelicSnpPosteriorsFile,
                                        bool runSupplemental, bool useSSPs, ThresholdConfiguration currentThreshold, List<KeyValuePair<string, string>> parametersListPs_Classification)
        {

            string snpPolisherOutDir = Path.Combine(workflow.OutputPath, "SNPolisher");
            
            // Each pass gets its own copy because the callees append to, and remove from, the list
            // they receive; the caller's list stays unchanged.
            List<KeyValuePair<string, string>> parametersListCopy = new List<KeyValuePair<string, string>>();
            parametersListCopy.AddRange(parametersListPs_Classification);

            if (RunSNPPolisherForCarrierFirstRun(workflow, biallelicSnpPosteriorsFile, multiAllelicSnpPosteriorsFile,
                                        runSupplemental, useSSPs, currentThreshold, parametersListCopy))
            {


                // Check if OTV.ps exists and is having data. If not Ps_Classifcation step will fail. 
                string otvPsFile = Path.Combine(snpPolisherOutDir, "OffTargetVariant.ps");


                // The || short-circuits: when the ps file is invalid, the posteriors check is
                // skipped and only the OTV warning is added.
                if (!PsFileValid(workflow, otvPsFile) || !SnpPosteriorsFileExists(workflow, biallelicSnpPosteriorsFile))
                {
                    // Save the  Ps_Metrics.APT2Input etc files from First Run.
                    BackupFirstRunSNPPolisherData(workflow);

                    // A fresh copy for the second pass still contains ps2snp-file, which the first
                    // pass removed from its own copy.
                    List<KeyValuePair<string, string>> parametersListCopy2 = new List<KeyValuePair<string, string>>();
                    parametersListCopy2.AddRange(parametersListPs_Classification);

                    // FirstOrDefault on a list of KeyValuePair gives a pair with a null Key when
                    // nothing matches, and the IsNullOrEmpty test below catches that case.
                    var ps2snpFile = parametersListPs_Classification.FirstOrDefault(p => p.Key.Equals("ps2snp-file", StringComparison.OrdinalIgnoreCase));

                    // Without a ps2snp-file entry that names an existing file, the method ends
                    // with true and keeps the first pass's SNPolisher output.
                    if (string.IsNullOrEmpty(ps2snpFile.Key) || string.IsNullOrEmpty(ps2snpFile.Value) || !File.Exists(ps2snpFile.Value))
                            return true;
                    
                    // The second pass reruns the full polisher, including its cleanup, so the
                    // SNPolisher folder is rebuilt from the original biallelic posteriors.
                    return RunSNPPolisher(workflow, biallelicSnpPosteriorsFile, multiAllelicSnpPosteriorsFile, runSupplemental, useSSPs,
                        currentThreshold, parametersListCopy2);
                }
                else if (PsFileValid(workflow, otvPsFile) && SnpPosteriorsFileExists(workflow, biallelicSnpPosteriorsFile))
                {

                    // Call OTV Caller 
                    if (RunOTVCaller(analysisResult, workflow, biallelicSnpPosteriorsFile, otvPsFile, new Utils.SetCancellable(SetCancellableMethod)))
                    {
                        // Save the  Ps_Metrics.APT2Input etc files from First Run.
                        BackupFirstRunSNPPolisherData(workflow);

                        // The OTV caller has succeeded and the first-pass inputs are backed up
                        // before this second parameter copy is built.
                        List<KeyValuePair<string, string>> parametersListCopy2 = new List<KeyValuePair<string, string>>();
                        parametersListCopy2.AddRange(parametersListPs_Classification);

                        // The second pass replaces the biallelic posteriors with the OTV caller's
                        // output while keeping the same multi-allelic file.
                        string psMetricsInput = Path.Combine(workflow.OutputPath, "OTV_Caller\\OTV.snp-posteriors.txt");

                        if (RunSNPPolisher(workflow, psMetricsInput, multiAllelicSnpPosteriorsFile,
                            runSupplemental, useSSPs, currentThreshold, parametersListCopy2))
                        {
                            return true;
                        }

                        return false;
                    }

                    // The OTV caller failed: Message, as RunOTVCaller left it, is logged, and the
                    // first-pass input files stay where they are.
                    JobOrderHelper.LogToFile(workflow.Message);

                    return false;
                }
                
                return true;

            }


            return false;
        }

        /// <summary>
        /// First SNP polisher pass for carrier screening: Ps_Metrics and then Ps_Classification,
        /// each run from an APT2 input file in Temp, with outputs in SNPolisher. It differs from
        /// RunSNPPolisher in three ways: it saves no sample attributes and sets no inbred file, it
        /// adds no remote calls or remote posteriors, and it strips ps2snp-file from the
        /// Ps_Classification list. On success it writes the SNP QC summary; every failure returns
        /// false.
        /// </summary>
        public bool RunSNPPolisherForCarrierFirstRun(IWorkflowInfo workflow, string biallelicSnpPosteriorsFile, string multiAllelicSnpPosteriorsFile,
                                        bool runSupplemental, bool useSSPs, ThresholdConfiguration currentThreshold, List<KeyValuePair<string, string>> parametersListPs_Classification)
        {   
            // The first cleanup ignores any exception. The second one, below, runs only if
            // SNPolisher still exists and is not guarded by a try.
            try
            {
                // Discard the initial SN Polisher, if it already exists.
                JobOrderHelper.AbortCleanupSnPolisherAndSuppFiles(workflow.OutputPath);
            }
            catch (Exception)
            {
            }
            //Get the current assembly path. 
            string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            WorkflowHelper.CreateRequiredDirectories(workflow);

            // Cleanup the Generated SNPolisher folder.
            if (Directory.Exists(Path.Combine(workflow.OutputPath, "SNPolisher")))
            {
                JobOrderHelper.AbortCleanupSnPolisherAndSuppFiles(workflow.OutputPath);
            }

            //  Create folder for SNPolisher if not exist. 
            if (!Directory.Exists(Path.Combine(workflow.OutputPath, "SNPolisher")))
            {
                // The folder is created again after cleanup so both executables have their output
                // folder in place.
                Directory.CreateDirectory(Path.Combine(workflow.OutputPath, "SNPolisher"));
            }
            string outputDir = Path.Combine(workflow.OutputPath, "SNPolisher");
            string inputFileName = Path.Combine(workflow.OutputPath, "Temp\\Ps_Metrics.APT2Input");

            // Command line parameters Collection. 
            List<KeyValuePair<string, string>> ps_MetricsParameters = new List<KeyValuePair<string, string>>();

            //Set the Ps_Metrics exe file. 
            string apt2ExeFile = Path.Combine(appPath, Resources.Ps_MetricsExe);
            
            // These two result paths are passed to Ps_Metrics here and then to
            // AddPsClassificationParameters, so both steps use the same file names, spaces
            // included.
            string biallelicMetricsFile = Path.Combine(workflow.OutputPath, "SNPolisher\\PSMetrics Results.txt");
          
            string multiallelicMetricsFile = Path.Combine(workflow.OutputPath, "SNPolisher\\Multi PSMetrics Results.txt");

            // Parameters are appended in this order: use-ssp, threshold-derived PS metrics values,
            // multi-allelic, biallelic, batch folder, report file, supplemental, special SNPs,
            // then the analysis configuration's PS metrics values.
            if (useSSPs)
            {
                ps_MetricsParameters.Add(new KeyValuePair<string, string>("use-ssp", "true"));
            }
                      
            //Add the Snp Polisher (psMetrics) commandline parameters from ThresholdConfigurations to the Collection.
            var psMetricsparameters = ConfigurationInfoHelperDMET.ReadPSMetricsThresholdConfigFromSNP_QC(workflow, currentThreshold);
            foreach (var item in psMetricsparameters)
            {
                ps_MetricsParameters.Add(item);
            }
            

            // If Multiallelic posteriors file exists, add it to the collection.
            if (File.Exists(multiAllelicSnpPosteriorsFile))
            {
               
                // Each posteriors file is optional on its own. Its keys are added only if the file
                // exists, so a missing biallelic file leaves Ps_Metrics with no posterior-file or
                // metrics-file.
                ps_MetricsParameters.Add(new KeyValuePair<string, string>("multi-posterior-file", multiAllelicSnpPosteriorsFile));
                ps_MetricsParameters.Add(new KeyValuePair<string, string>("multi-metrics-file", multiallelicMetricsFile));
                ps_MetricsParameters.Add(new KeyValuePair<string, string>("use-multi-allele", "true"));

            }// End of checking whether multi-allelic posteriors file exists or not.

            // If Biallelic posteriors file exists, add it to the collection.
            if (File.Exists(biallelicSnpPosteriorsFile))
            {
                ps_MetricsParameters.Add(new KeyValuePair<string, string>("posterior-file", biallelicSnpPosteriorsFile));
                ps_MetricsParameters.Add(new KeyValuePair<string, string>("metrics-file", biallelicMetricsFile));

            }// End of checking whether bi-allelic posteriors file exists or not.
            

            // The batch folder and the report file both come from SuitcaseFilePath, not
            // OutputPath.
            ps_MetricsParameters.Add(new KeyValuePair<string, string>("batch-folder", workflow.SuitcaseFilePath));

            string reportFile = Path.Combine(workflow.SuitcaseFilePath, "AxiomGT1.report.txt");
            ps_MetricsParameters.Add(new KeyValuePair<string, string>("report-file", reportFile));

            // Add the supplemental flag to the collection, if the suppplemental flag is set. 
            if (runSupplemental)
            {
                // In supplemental mode the flag goes in first, followed by the supplemental values
                // that the configuration marks for Ps_Metrics.
                ps_MetricsParameters.Add(new KeyValuePair<string, string>("use-supplemental", "true"));

                // Update the Collection with supplemental parameters if in supplemental mode.
                foreach (var item in ConfigurationInfoHelper.ReadThresholdConfigPsClassSupplUsedByPsmetrics(workflow))
                {
                    ps_MetricsParameters.Add(item);
                }

            }// Anc of checking whether we are to add supllemental parameters to the collection.
            // A missing <ChipType>.specialSNPs file in LibraryPath is not fatal; it only sets
            // WorkflowWarning and the run goes on without special-snps.
            if (File.Exists(Path.Combine(workflow.LibraryPath, workflow.ChipType + ".specialSNPs")))
                ps_MetricsParameters.Add(new KeyValuePair<string, string>("special-snps", Path.Combine(workflow.LibraryPath, workflow.ChipType + ".specialSNPs")));
            else
            {
                workflow.WorkflowWarning = "Warning: A special SNPs file was not found. Any hemizygous probesets (for example those in mitochondrial and Y chromosomes) will not be handled correctly in Ps_Metrics and Ps_Classification without a special SNPs file.";
            }

            //Add snppolisher Parameters to the collection. 
            List<KeyValuePair<string, string>> listpsMetricsParameters = ConfigurationInfoHelper.ReadAnalysisConfigurationInformationForPsMetrics(workflow);
            // The configuration values are appended after all the keys above, so any key they
            // repeat appears twice in the input file.
            if (listpsMetricsParameters.Count > 0)
            {
                foreach (KeyValuePair<string, string> item in listpsMetricsParameters)
                {
                    ps_MetricsParameters.Add(item);
                }
            }

            //Log the file. 
            string logFile = Path.Combine(workflow.OutputPath, "Logs\\PSMetrics.log");

            // If the Ps_Metrics input cannot be written, control falls through to the final return
            // false without logging.
            if (JobOrderHelper.CreateInputXmlFile(workflow, inputFileName, ps_MetricsParameters,
                                                   apt2ExeFile))
            {
                ExecuteAPT2Analysis executeAPT2Analysis = new ExecuteAPT2Analysis();
                executeAPT2Analysis.CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.Ps_Metrics;
                if (executeAPT2Analysis.RunAnalysis(workflow, inputFileName, logFile, null) == ExecutionStatus.Success)
                {
                    // Call RunPSClassification method for Ps_Classification_Step. 
                    
                    // .FirstRun Remove the ps2snp-file node 
                    try
                    {
                        // Builds the Ps_Classification parameters from the files Ps_Metrics just
                        // wrote. An ArgumentException is logged and ends the pass with false;
                        // other exceptions propagate to the caller.
                        AddPsClassificationParameters(workflow, biallelicMetricsFile, multiallelicMetricsFile, outputDir,
                        runSupplemental, useSSPs, parametersListPs_Classification);
                    }
                    catch (ArgumentException ex)
                    {
                        string errMess = string.Format("Error - {0}", ex.Message);
                        JobOrderHelper.LogToFile(errMess); 
                        return false;
                    }

                   
                    // Only the first ps2snp-file entry, matched without regard to case, is removed
                    // from the list.
                    var ps2snpFileFound = parametersListPs_Classification.FirstOrDefault(p => p.Key.Equals("ps2snp-file", StringComparison.OrdinalIgnoreCase));
                    if(!string.IsNullOrEmpty(ps2snpFileFound.Key))
                        parametersListPs_Classification.Remove(ps2snpFileFound);

                      
                    string inputFileName2 = Path.Combine(workflow.OutputPath, "Temp\\Ps_Classification.APT2Input");

                  

                    // If the classification input cannot be written, control again falls through
                    // to return false without a log entry.
                    if (JobOrderHelper.CreateInputXmlFile(workflow, inputFileName2, parametersListPs_Classification,
                                                         Path.Combine(appPath, Resources.Ps_ClassificationExe)))
                    {
                        ExecuteAPT2Analysis executeAPT2Analysis2 = new ExecuteAPT2Analysis();
                        executeAPT2Analysis2.CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.Ps_Classification;

                         string logFile2 = Path.Combine(workflow.OutputPath, "Logs\\Ps_Classification.log");
                       
                        if (executeAPT2Analysis2.RunAnalysis(workflow, inputFileName2, logFile2, null) == ExecutionStatus.Success)
                        {
                            // The summary reads the Ps performance file from outputDir, so it is
                            // written only after Ps_Classification succeeds.
                            CreateSNPQCSummaryFile(outputDir , biallelicSnpPosteriorsFile ,biallelicMetricsFile); 
                            return true;
                        }
                        else
                        {
                            JobOrderHelper.LogToFile(workflow.Message);
                            return false;
                        }

                    }

                }
                else
                {
                    JobOrderHelper.LogToFile(workflow.Message);
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Appends Ps_Classification keys to the caller's list in place. metrics-file is added only
        /// when the PS metrics results exist and have rows, output-dir always, and
        /// multi-metrics-file with use-multi-allele when the multi results exist. Supplemental keys
        /// and use-ssp follow when requested. It then removes the first y-restrict and the first
        /// min-genotype-freq-samples entry (ignoring case) and appends the analysis configuration's
        /// Ps_Classification values.
        /// </summary>
        private void AddPsClassificationParameters(IWorkflowInfo workflow, string psMetricsResults, string psmultiMetricsResults, string snpPolisherOutDir, bool runSupplemental, bool useSSPs, List<KeyValuePair<string, string>> parametersListPs_Classification)
        {

            if (File.Exists(psMetricsResults) && CheckIfPsmetricsfileExistAndIsNotEmpty(psMetricsResults))
            {
            // An existing but empty PS metrics results file leaves metrics-file out altogether.
            parametersListPs_Classification.Add(new KeyValuePair<string, string>("metrics-file", psMetricsResults));  
            }
            

            // output-dir is always added, whatever happened with the metrics files.
            parametersListPs_Classification.Add(new KeyValuePair<string, string>("output-dir", snpPolisherOutDir));
                        

            if (File.Exists(psmultiMetricsResults))
            {
                parametersListPs_Classification.Add(new KeyValuePair<string, string>("multi-metrics-file", psmultiMetricsResults));
                parametersListPs_Classification.Add(new KeyValuePair<string, string>("use-multi-allele", "true"));
            }


            // Add the supplemental flag to the collection, if the suppplemental flag is set. 
            if (runSupplemental)
            {
                // Supplemental keys here come from the Ps_Classification supplemental
                // configuration, a different reader from the one Ps_Metrics uses.
                parametersListPs_Classification.Add(new KeyValuePair<string, string>("use-supplemental", "true"));

                // Update the Collection with supplemental parameters if in supplemental mode.
                foreach (var item in ConfigurationInfoHelper.ReadThresholdConfigurationInforPsSupplemental(workflow))
                {
                    parametersListPs_Classification.Add(item);
                }

            }// End of checking whether we are to add supllemental parameters to the collection.

            if (useSSPs)
            {
                parametersListPs_Classification.Add(new KeyValuePair<string, string>("use-ssp", "true"));
            }

            // Removal happens before the configuration values are appended. Only entries already
            // in the list are affected, and a y-restrict or min-genotype-freq-samples coming from
            // ReadAnalysisConfigurationForPsClassification stays.
            var parameter = parametersListPs_Classification.FirstOrDefault(p => p.Key.Equals("y-restrict", StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(parameter.Key))
                parametersListPs_Classification.Remove(parameter);

            parameter = parametersListPs_Classification.FirstOrDefault(p => p.Key.Equals("min-genotype-freq-samples", StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(parameter.Key))
                parametersListPs_Classification.Remove(parameter);

            List<KeyValuePair<string, string>> listPs_ClassificationParams = ConfigurationInfoHelper.ReadAnalysisConfigurationForPsClassification(workflow);

            foreach (var item in listPs_ClassificationParams)
            {
                parametersListPs_Classification.Add(item);
            }
        }

        /// <summary>
        /// Full SNP polisher pass. It cleans earlier output, saves the sample attributes and inbred
        /// file, and builds the Ps_Metrics parameters, adding remote copy-number calls and remote
        /// posteriors when present. It runs Ps_Metrics, adds the Ps_Classification keys to the
        /// caller's list, runs Ps_Classification and writes the SNP QC summary. It returns false at
        /// the first failed input-file write or run. The list passed in is changed in place, so a
        /// caller that reuses a list passes a copy.
        /// </summary>
        public bool RunSNPPolisher(IWorkflowInfo workflow, string biallelicSnpPosteriorsFile, string multiAllelicSnpPosteriorsFile,
                                    bool runSupplemental, bool useSSPs, ThresholdConfiguration currentThreshold, List<KeyValuePair<string, string>> parametersListPs_Classification)
        {

            // The first cleanup swallows any exception; the guarded second cleanup below is not
            // wrapped in a try.
            try
            {
                // Discard the initial SN Polisher, if it already exists.
                JobOrderHelper.AbortCleanupSnPolisherAndSuppFiles(workflow.OutputPath);
            }
            catch (Exception)
            {
            }
            //Get the current assembly path. 
            string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            WorkflowHelper.CreateRequiredDirectories(workflow);

            // Attributes and the inbred file are refreshed before every full pass, including the
            // second pass of RunSNPPolisherWithOTV.
            workflow.SampleAttributesFileSaveTo(Path.Combine(workflow.SuitcaseFilePath, "Temp", "ATTRIBUTES", "sampleAttributesFile.txt"), Path.Combine(workflow.SuitcaseFilePath, "Temp", "ATTRIBUTES", "arrSampleAttributeZip.zip"), true);
            workflow.SetInbredFileInBatch();
            // Cleanup the Generated SNPolisher folder.
            if (Directory.Exists(Path.Combine(workflow.OutputPath, "SNPolisher")))
            {
                JobOrderHelper.AbortCleanupSnPolisherAndSuppFiles(workflow.OutputPath);
            }

            //  Create folder for SNPolisher if not exist. 
            if (!Directory.Exists(Path.Combine(workflow.OutputPath, "SNPolisher")))
            {
                Directory.CreateDirectory(Path.Combine(workflow.OutputPath, "SNPolisher"));
            }
            string outputDir = Path.Combine(workflow.OutputPath, "SNPolisher");
            string inputFileName = Path.Combine(workflow.OutputPath, "Temp\\Ps_Metrics.APT2Input");

            // Command line parameters Collection. 
            List<KeyValuePair<string, string>> ps_MetricsParameters = new List<KeyValuePair<string, string>>();

            //Set the Ps_Metrics exe file. 
            string apt2ExeFile = Path.Combine(appPath, Resources.Ps_MetricsExe);

            // The result paths match those used by RunSNPPolisherForCarrierFirstRun, so the second
            // carrier-screening pass overwrites the first pass's metrics files.
            string biallelicMetricsFile = Path.Combine(workflow.OutputPath, "SNPolisher\\PSMetrics Results.txt");
            string multiallelicMetricsFile = Path.Combine(workflow.OutputPath, "SNPolisher\\Multi PSMetrics Results.txt");

            if (useSSPs)
            {
                ps_MetricsParameters.Add(new KeyValuePair<string, string>("use-ssp", "true"));
            }
            
            //Add the Snp Polisher (psMetrics) commandline parameters from ThresholdConfigurations to the Collection.
            var psMetricsparameters = ConfigurationInfoHelperDMET.ReadPSMetricsThresholdConfigFromSNP_QC(workflow, currentThreshold);
            foreach (var item in psMetricsparameters)
            {
                ps_MetricsParameters.Add(item);
            }

            

            // If Multiallelic posteriors file exists, add it to the collection.
            if (File.Exists(multiAllelicSnpPosteriorsFile))
            {
                ps_MetricsParameters.Add(new KeyValuePair<string, string>("multi-posterior-file", multiAllelicSnpPosteriorsFile));
                ps_MetricsParameters.Add(new KeyValuePair<string, string>("multi-metrics-file", multiallelicMetricsFile));
                ps_MetricsParameters.Add(new KeyValuePair<string, string>("use-multi-allele", "true"));

            }// End of checking whether multi-allelic posteriors file exists or not.

            // If Biallelic posteriors file exists, add it to the collection.
            if (File.Exists(biallelicSnpPosteriorsFile))
            {
                ps_MetricsParameters.Add(new KeyValuePair<string, string>("posterior-file", biallelicSnpPosteriorsFile));
                ps_MetricsParameters.Add(new KeyValuePair<string, string>("metrics-file", biallelicMetricsFile));

            }// End of checking whether bi-allelic posteriors file exists or not.


            // Batch folder and report file come from SuitcaseFilePath.
            ps_MetricsParameters.Add(new KeyValuePair<string, string>("batch-folder", workflow.SuitcaseFilePath));

            string reportFile = Path.Combine(workflow.SuitcaseFilePath, "AxiomGT1.report.txt");
            ps_MetricsParameters.Add(new KeyValuePair<string, string>("report-file", reportFile));

            // Add the supplemental flag to the collection, if the suppplemental flag is set. 
            if (runSupplemental)
            {
               ps_MetricsParameters.Add(new KeyValuePair<string, string>("use-supplemental", "true"));

                // Update the Collection with supplemental parameters if in supplemental mode.
               foreach (var item in ConfigurationInfoHelper.ReadThresholdConfigPsClassSupplUsedByPsmetrics(workflow))
               {
                   ps_MetricsParameters.Add(item);
               }

            }// Anc of checking whether we are to add supllemental parameters to the collection.
            // Same special-SNPs handling as the first-run method; only the warning text differs.
            if (File.Exists(Path.Combine(workflow.LibraryPath, workflow.ChipType + ".specialSNPs")))
                ps_MetricsParameters.Add(new KeyValuePair<string, string>("special-snps", Path.Combine(workflow.LibraryPath, workflow.ChipType + ".specialSNPs")));
            else
            {

                
                workflow.WorkflowWarning = "Warning: A special SNPs file was not found. If this is a Human Array Analysis please note any hemizygous probesets (for example those in mitochondrial and Y chromosomes) will not be handled correctly in Ps_Metrics and Ps_Classification."; 
            }

            //Add snppolisher Parameters to the collection. 
            List<KeyValuePair<string, string>> listpsMetricsParameters = ConfigurationInfoHelper.ReadAnalysisConfigurationInformationForPsMetrics(workflow);
            if (listpsMetricsParameters.Count > 0)
            {
                foreach (KeyValuePair<string, string> item in listpsMetricsParameters)
                {
                    ps_MetricsParameters.Add(item);
                }
            }

            // DMET Fix.
            //Need to add the CNPSCAll and posterior files in the array or else the utilities_application will fail to resolve it, 
            // Mandatory for the Summaruy Only. 
            ConfigurationInfoHelper.AddIfFileExistAndAnyOthers("remote-calls-file", Path.Combine(workflow.OutputPath, @"CNData\AxiomCN.remotecnpscalls.txt"),
                new List<string>()
                {
                    Path.Combine(workflow.OutputPath,"AxiomGT1.remote-posteriors.txt"),
                    Path.Combine(workflow.OutputPath,"AxiomGT1.remote-posteriors.multi.txt")
                },
                ps_MetricsParameters);

            // The same remote-calls-file key is offered for the AxiomCN and then the AxiomCNVMix
            // remote calls file, each with the two remote posteriors paths as extra files; the
            // helper decides from those paths whether to add the key.
            ConfigurationInfoHelper.AddIfFileExistAndAnyOthers("remote-calls-file", Path.Combine(workflow.OutputPath, @"CNData\AxiomCNVMix.remotecnpscalls.txt"),
                new List<string>()
                 {
                     Path.Combine(workflow.OutputPath,"AxiomGT1.remote-posteriors.txt"),
                     Path.Combine(workflow.OutputPath,"AxiomGT1.remote-posteriors.multi.txt")
                 },
                ps_MetricsParameters);

            // Each remote posteriors file is added under its own key whenever it exists,
            // independent of the calls-file entries above.
            ConfigurationInfoHelper.AddIfFileExists("remote-posteriors-file", Path.Combine(workflow.OutputPath, @"AxiomGT1.remote-posteriors.txt"),
                ps_MetricsParameters);
            ConfigurationInfoHelper.AddIfFileExists("remote-multi-posteriors-file", Path.Combine(workflow.OutputPath, @"AxiomGT1.remote-posteriors.multi.txt"),
                                        ps_MetricsParameters);

            //Log the file. 
            string logFile = Path.Combine(workflow.OutputPath, "Logs\\PSMetrics.log");

            // From here, each failure returns at once instead of falling through as in
            // RunSNPPolisherForCarrierFirstRun.
            if (!JobOrderHelper.CreateInputXmlFile(workflow, inputFileName, ps_MetricsParameters,
                                                   apt2ExeFile))
            {
                return false;
            }

            ExecuteAPT2Analysis executeAPT2Analysis = new ExecuteAPT2Analysis();
            executeAPT2Analysis.CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.Ps_Metrics;
            // A Ps_Metrics run that does not return Success logs Message and stops before any
            // Ps_Classification keys are added.
            if (executeAPT2Analysis.RunAnalysis(workflow, inputFileName, logFile, null) != ExecutionStatus.Success)
            {
                JobOrderHelper.LogToFile(workflow.Message);
                return false;
            }
            // Call RunPSClassification method for Ps_Classification_Step. 
            try
            {
                // An ArgumentException while adding the Ps_Classification keys is logged with an
                // "Error - " prefix and ends the pass.
                AddPsClassificationParameters(workflow, biallelicMetricsFile, multiallelicMetricsFile, outputDir,
                                              runSupplemental, useSSPs, parametersListPs_Classification);
            }
            catch (ArgumentException ex)
            {
                string errMess = string.Format("Error - {0}", ex.Message);
                JobOrderHelper.LogToFile(errMess);
                return false;
            }
            string inputFileName2 = Path.Combine(workflow.OutputPath, "Temp\\Ps_Classification.APT2Input");
           

            // Ps_Classification uses the caller's list, now holding the caller's entries plus
            // everything AddPsClassificationParameters appended.
            if (!JobOrderHelper.CreateInputXmlFile(workflow, inputFileName2, parametersListPs_Classification,
                                                 Path.Combine(appPath, Resources.Ps_ClassificationExe)))
            {
                return false;
            }

            ExecuteAPT2Analysis executeAPT2Analysis2 = new ExecuteAPT2Analysis();
            executeAPT2Analysis2.CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.Ps_Classification;

            string logFile2 = Path.Combine(workflow.OutputPath, "Logs\\Ps_Classification.log");
               
            // On success the SNP QC summary is built from outputDir before true is returned.
            if (executeAPT2Analysis2.RunAnalysis(workflow, inputFileName2, logFile2, null) == ExecutionStatus.Success)
            {
                CreateSNPQCSummaryFile(outputDir, biallelicSnpPosteriorsFile, biallelicMetricsFile);
                return true;
            }

            JobOrderHelper.LogToFile(workflow.Message);
            return false;
            
        }
         
        /// <summary>
        /// Refuses to run when the genotype bin file, its index, or the report already exists.
        /// The bin and index are looked for in the AxiomAnalysisSuiteData folder and the report in
        /// the root of OutputPath. This avoids overwriting an earlier batch.
        /// </summary>
        public bool RunSummary_onlyGenotypingWorkflow(IWorkflowInfo workflow,
            bool standAloneGenotyping,
            out string genotypingResultsDir)
        {
            // The out value is set to OutputPath further down, before the parameter check, so the
            // caller receives it even when a later step fails. Only the early exit for existing
            // results leaves it empty.
            genotypingResultsDir = String.Empty;            

            //Get the current assembly path. 
            string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Let's check whether these files already Exist on the working directory or not.
            if (Directory.Exists(workflow.OutputPath))
            {
                // Finding any one of the three files is enough to refuse the run; Message is set
                // but nothing is logged.
                if (File.Exists(Path.Combine(workflow.OutputPath, @"AxiomAnalysisSuiteData\All_genotypes_by_snps.CHP.bin")) ||
              File.Exists(Path.Combine(workflow.OutputPath, @"AxiomAnalysisSuiteData\All_genotypes_by_snps.CHP.index.txt")) ||
                File.Exists(Path.Combine(workflow.OutputPath, Path.GetFileName(@"AxiomGT1.report.txt"))))
            {
                workflow.Message = "You're about to update the existing genotyping results data. Please run an analysis using a" +
                    " different batch name.";
                    return false;
                }
            }
            // Check whether output folder exists or not. If not, we need to create one. 
            if (!Directory.Exists(workflow.OutputPath))
            {
                // Reached only when OutputPath did not exist, so the check above had nothing to
                // find.
                Directory.CreateDirectory(workflow.OutputPath);
            }

            // Create folders if not exist. 
            WorkflowHelper.CreateRequiredDirectories(workflow);

            
            // Step 2- Genotyping: Running Genotyping analysis.
            workflow.Message = "Running Summarized Signal Intensity analysis...... ";

            JobOrderHelper.LogToFile(workflow.Message);

            string inputFileName = Path.Combine(workflow.OutputPath, "Temp\\Summary_onlyAnalysis.APT2Input");
            string logFile = Path.Combine(workflow.OutputPath, "Logs\\Summary_onlyAnalysis.log");

            // Results go straight into OutputPath; there is no separate results subfolder.
            genotypingResultsDir = workflow.OutputPath;


            List<KeyValuePair<string, string>> summary_onlyParameters = ConfigurationInfoHelper.ReadAnalysisConfigurationInformationSummaryOnly(workflow, logFile);

            // An empty parameter list is reported as a missing library, the same message the Init
            // methods use.
            if (summary_onlyParameters.Count <= 0)
            {
                workflow.Message = Resources.LibraryFileMissing;
                JobOrderHelper.LogToFile(workflow.Message);
                return false;
            }

            // The CEL list file goes into AxiomAnalysisSuiteData, and the run uses the workflow's
            // full CEL list rather than CurCelsList.
            string summaryCelListFile = Path.Combine(workflow.OutputPath, "AxiomAnalysisSuiteData", "SummOnlyCelList.txt");
            if (!JobOrderHelper.CreateApt2GenoTypeobOrderFile(workflow, inputFileName, summary_onlyParameters, workflow.GetCelFileList(),
                                    Path.Combine(appPath, Resources.apt_probeset_genotypeAPT2Exe), genotypingResultsDir, logFile, summaryCelListFile))
            {
                JobOrderHelper.LogToFile(workflow.Message);
                return false;
            }

            ExecuteAPT2Analysis executeAPT2Analysis = new ExecuteAPT2Analysis();
            executeAPT2Analysis.CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.Genotyping;
            // Runs under the Genotyping step tag even though it is a summary-only run, and passes
            // null as the last argument.
            ExecutionStatus genotypingStatus = executeAPT2Analysis.RunAnalysis(workflow, inputFileName, logFile,
              null);

            if (genotypingStatus == ExecutionStatus.Success)
            {
                workflow.Message = "Completed Summarized Signal Intensity analysis...... ";
                JobOrderHelper.LogToFile(workflow.Message);
            }

            // Only ExecutionStatus.Success counts; the completion message and log line are written
            // only in that case.
            return genotypingStatus == ExecutionStatus.Success;
        }
        /// <summary>
        /// Reloads CurCelsList from the workflow and refuses an empty list with the all-CELs-failed
        /// warning. Otherwise it runs the two-step discovery algorithm, and only
        /// ExecutionStatus.Success gives true. genotypingResultsDir is set to OutputPath by the
        /// algorithm, even when a step there fails after that assignment.
        /// </summary>
        public bool RunCopynumberDiscovery(IAnalysisResult analysisResultIn, IWorkflowInfo workflow,
                                          out string genotypingResultsDir, AddStatusMessage addStatusMessage,
                                          SetProgressCount setProgressCount,
                                          StepProgress stepProgress, TerminateProgress terminateProgress)
        {
            bool successful = false;
            // Initialize the parameters. 
            analysisResult = analysisResultIn;
            genotypingResultsDir = String.Empty;

            
            // The list is reloaded instead of reused, so QC results from an earlier step do not
            // narrow the CNV run.
            CurCelsList = workflow.GetCelFileList();

            if (CurCelsList.Count <= 0)
            {
                JobOrderHelper.LogToFile(Resources.ErrAllCelsFailed);
                // Message is cleared, so the failure reaches the caller only as WorkflowWarning.
                workflow.Message = string.Empty;
                workflow.WorkflowWarning = Resources.ErrAllCelsFailed;
                return false; // Not successful
            }
           
            if (RunCopynumberDiscoveryAlgorithm(workflow, out genotypingResultsDir) == ExecutionStatus.Success)
            {
                 successful = true;
            }

            return successful;
        }

        /// <summary>
        /// Same as RunCopynumberDiscovery except that it runs the fixed-regions algorithm, whose
        /// copy-number step uses the copy_number_fixed configuration.
        /// </summary>
        public bool RunCopynumberFixedRegions(IAnalysisResult analysisResultIn, IWorkflowInfo workflow,
                                          out string genotypingResultsDir, AddStatusMessage addStatusMessage,
                                          SetProgressCount setProgressCount,
                                          StepProgress stepProgress, TerminateProgress terminateProgress)
        {
            bool successful = false;
            // Initialize the parameters. 
            analysisResult = analysisResultIn;
            genotypingResultsDir = String.Empty;


            CurCelsList = workflow.GetCelFileList();

            if (CurCelsList.Count <= 0)
            {
                JobOrderHelper.LogToFile(Resources.ErrAllCelsFailed);
                workflow.Message = string.Empty;
                workflow.WorkflowWarning = Resources.ErrAllCelsFailed;
                return false; // Not successful
            }

            if (RunCopynumberFixedRegionsAlgorithm(workflow, out genotypingResultsDir) == ExecutionStatus.Success)
            {
                successful = true;
            }

            return successful;
        }

        /// <summary>
        /// Creates the required folders, reloads CurCelsList, resets Progress to 0 and runs
        /// reference creation. On success it sets the reference creation message and moves the bin
        /// and index files into AxiomAnalysisSuiteData. Any error from that move is ignored and
        /// does not change the returned value.
        /// </summary>
        public bool RunSimpleReferenceCreation(IAnalysisResult analysisResultIn, IWorkflowInfo workflow, 
                                                        out string refCreationResultsDir)
        {
            bool retVal = false; 
            // Initialize the parameters. 
            analysisResult = analysisResultIn;
           
            refCreationResultsDir = String.Empty;
            // Folders are created before the CEL check, so they exist even when the run stops for
            // lack of CELs.
            WorkflowHelper.CreateRequiredDirectories(workflow);


            CurCelsList = workflow.GetCelFileList();

            if (CurCelsList.Count <= 0)
            {
                JobOrderHelper.LogToFile(Resources.ErrAllCelsFailed);
                workflow.Message = string.Empty;
                workflow.WorkflowWarning = Resources.ErrAllCelsFailed;
                return false; // Not successful
            }

            // Progress starts from 0 for the reference run.
            workflow.Progress = 0.00; 

            // Step 2 Generate reference.
            if (RunReferenceCreationUsingApt2Algorithm(workflow, out refCreationResultsDir) == ExecutionStatus.Success)
            {
               
                retVal = true; 
               
            }// End of checking whether apt-probeset-genotype exec ran successfully.


            // A failed reference run returns before any message is set or files are moved.
            if (!retVal)
            {
                return false;
            }

            // Step 3- Ref_Creation: Running Reference Creation Worklfow.

            workflow.Message = "Running  Reference Creation step..........";

            

            try
            {
                // Errors from the move are swallowed, so a successful reference run still returns
                // true when the move fails.
                WorkflowHelper.MoveBinAndIndexFilesToAxiomAnalysisSuiteDataFolder(workflow);
            }
            catch
            {
            }
             
            return retVal;
        }
        /// <summary>
        /// Chooses the path from AnalysisCategory, compared without regard to case. cn_gt_2 and
        /// cnvmix_gt_2 go to RunGenotypingCarrierScreening, and cn_gt and cnvmix_gt to
        /// RunGenotypingDMET. Any other value, including null or empty, runs plain APT2 genotyping
        /// followed by a single RunSNPPolisher pass. After polishing, the posteriors files are
        /// moved to their final places and the bin/index files into AxiomAnalysisSuiteData; errors
        /// in those moves are ignored and do not change the result.
        /// </summary>
        public bool RunGenotyping(IAnalysisResult analysisResultIn, IWorkflowInfo workflow, bool standAloneGenotyping, out string genotypingResultsDir)
        {

            if (!string.IsNullOrEmpty(workflow.AnalysisCategory) &&
                 (workflow.AnalysisCategory.Equals("cn_gt_2", StringComparison.OrdinalIgnoreCase) ||
                 workflow.AnalysisCategory.Equals("cnvmix_gt_2", StringComparison.OrdinalIgnoreCase)))
                 
                {
                    // The _2 categories are tested first; the plain cn_gt and cnvmix_gt names do
                    // not match them, because Equals compares the whole string.
                    return RunGenotypingCarrierScreening(analysisResultIn, workflow, standAloneGenotyping, out genotypingResultsDir);
                }


           
            if (!string.IsNullOrEmpty(workflow.AnalysisCategory) &&
                (workflow.AnalysisCategory.Equals("cn_gt", StringComparison.OrdinalIgnoreCase) ||
                workflow.AnalysisCategory.Equals("cnvmix_gt", StringComparison.OrdinalIgnoreCase)))
                 
           {
               return RunGenotypingDMET(analysisResultIn, workflow, standAloneGenotyping, out genotypingResultsDir);
           }


            bool successful = false;
           // Initialize the parameters. 
            analysisResult = analysisResultIn;
            genotypingResultsDir = String.Empty;
            // Stand-alone runs reload the CEL list from the workflow; otherwise the list left by
            // the earlier steps is genotyped.
            if (standAloneGenotyping)
            {
                CurCelsList = workflow.GetCelFileList();
            }

          
            // An empty list gives the all-CELs-failed warning with Message cleared.
            if (CurCelsList.Count <= 0)
            {
                JobOrderHelper.LogToFile(Resources.ErrAllCelsFailed);
                workflow.Message = string.Empty;
                workflow.WorkflowWarning = Resources.ErrAllCelsFailed;
                return false; // Not successful
            }

            // Step 1 - Genotyping: Running Genotyping analysis
            if (RunGenotypingUsingApt2Algorithm(workflow, standAloneGenotyping,out genotypingResultsDir) == ExecutionStatus.Success)
            {
                successful = true;
            }

            if (successful)
            {
                
                workflow.Message = "Running  SNP polisher step..........";
                // The posteriors path comes from the configuration when it names one; otherwise it
                // is the default file name inside genotypingResultsDir.
                string biallelicSnpPosteriorsFile = ConfigurationInfoHelper.
                                                        ReadSnpPosteriorsOutputFileName(workflow);
                if (string.IsNullOrEmpty(biallelicSnpPosteriorsFile))
                {
                    biallelicSnpPosteriorsFile = Path.Combine(genotypingResultsDir, Resources.AxiomGT1snpPosteriors_Txt_filename);
                }
                //Read SNP polisher configurations
                List<KeyValuePair<string, string>> snpPolisherParameters = ConfigurationInfoHelper.ReadThresholdConfigurationInformationSnpqc(workflow, workflow.GetThresholdConfig());
                
                // The multi-allelic posteriors are always looked for in OutputPath, and Ps_Metrics
                // uses them only if that file exists.
                string multiAllelicSnpPosteriorsFile = Path.Combine(workflow.OutputPath, "AxiomGT1.snp-posteriors.multi.txt");
                
                // Supplemental and SSP handling are always off here, and the threshold
                // configuration comes from the workflow.
                if (!RunSNPPolisher(workflow,biallelicSnpPosteriorsFile, multiAllelicSnpPosteriorsFile,false,false, workflow.GetThresholdConfig(), 
                                    snpPolisherParameters))
                {
                    return false; // Not successful
                }

                workflow.Message = "Completed SNP polisher step.";

                try
                {
                    // GetPosteriorFinalPath receives the posteriors path, the results folder and
                    // the batch name. It returns the target path and a flag that decides whether
                    // the move happens.
                    var tuple = PosteriorFileHelper.GetPosteriorFinalPath(biallelicSnpPosteriorsFile, genotypingResultsDir, analysisResultIn.BatchName);
                    string posteriorFileNameFinalPath = tuple.Item1;
                    if (tuple.Item2)
                    {
                        File.Move(biallelicSnpPosteriorsFile, posteriorFileNameFinalPath);
                    }

                    // The default-named posteriors file is then moved from the results folder to
                    // OutputPath. A File.Move that throws, for example because the target exists
                    // or the source is missing, goes to the catch below and skips the bin/index
                    // move that follows.
                    File.Move(Path.Combine(genotypingResultsDir, Resources.AxiomGT1snpPosteriors_Txt_filename),
                    Path.Combine(workflow.OutputPath, Resources.AxiomGT1snpPosteriors_Txt_filename));
                    WorkflowHelper.MoveBinAndIndexFilesToAxiomAnalysisSuiteDataFolder(workflow);
                }
                catch
                {
                    //Leave it
                }

            }


            return successful;
        }

        /// <summary>
        /// Genotyping for the DMET path, with copy-number calls fed to the genotyper. It uses
        /// CNData\AxiomCN.cnpscalls.txt, or CNData\AxiomCNVMix.cnpscalls.txt when that file is
        /// missing, and fails if neither exists. The results folder is OutputPath, which is created
        /// if needed, and the status of the run is returned unchanged.
        /// </summary>
        private ExecutionStatus RunCN_AwareGenotyping(IWorkflowInfo workflow, bool standAloneGenotyping,
                                                            out string genotypingResultsDir)
        {
            //Get the current assembly path. 
            string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // Step 2- GenotypingCN: Running GenotypingCN analysis
            string outputFolder = genotypingResultsDir = workflow.OutputPath;
            if (!Directory.Exists(outputFolder))
            {
                Directory.CreateDirectory(outputFolder);
            }

            string inputFileName = Path.Combine(workflow.OutputPath, "Temp\\GenoTyping.APT2Input");
            string logFile = Path.Combine(workflow.OutputPath, "Logs\\GenotypingAPT2.log");


            // An empty genotyping parameter list is reported as a missing library.
            List<KeyValuePair<string, string>> genotypingParameters = ConfigurationInfoHelper.ReadAnalysisConfigurationInformationGenotyping(workflow, logFile);

            if (genotypingParameters.Count <= 0)
            {
                workflow.Message = Resources.LibraryFileMissing;
                return ExecutionStatus.Failed;
            }

            // add the copy number step information 
            string expectedCNpscallsFile = null;
            string copyNumberCnpsCallsPath = Path.Combine(workflow.OutputPath, @"CNData\AxiomCN.cnpscalls.txt");
            // Tracing the fallback: if AxiomCN exists, expectedCNpscallsFile stays null and is
            // never used. If it is missing, expectedCNpscallsFile keeps that path and
            // copyNumberCnpsCallsPath switches to the AxiomCNVMix path. If that is missing too,
            // the message names both files.
            if (!File.Exists(copyNumberCnpsCallsPath))
            {
                expectedCNpscallsFile = copyNumberCnpsCallsPath;
                copyNumberCnpsCallsPath = Path.Combine(workflow.OutputPath, @"CNData\AxiomCNVMix.cnpscalls.txt");
            }
            if (File.Exists(copyNumberCnpsCallsPath))
            {
                genotypingParameters.Add(new KeyValuePair<string, string>("copynumber-probeset-calls-file", copyNumberCnpsCallsPath));
            }
            else
            {
                workflow.Message = "Expected " + expectedCNpscallsFile + " and " + copyNumberCnpsCallsPath + " files not found.";
                return ExecutionStatus.Failed;
            }
            // The CEL list file is written to the root of OutputPath, the same name the
            // copy-number algorithms use.
            string genotypingCelLiTFile = Path.Combine(workflow.OutputPath, "genotyping_cel_files.txt");
            // Stand-alone runs genotype the workflow's full CEL list; otherwise the current
            // CurCelsList.
            if (standAloneGenotyping)
            {
                // Create the input APT2_Execution file.
                if (!JobOrderHelper.CreateApt2GenoTypeobOrderFile(workflow, inputFileName, genotypingParameters, workflow.GetCelFileList(), Path.Combine(appPath, Resources.apt_probeset_genotypeAPT2Exe), outputFolder, logFile, genotypingCelLiTFile))
                {
                    return ExecutionStatus.Failed;
                }
            }
            else
            {   // Create the input APT2_Execution file.
                if (!JobOrderHelper.CreateApt2GenoTypeobOrderFile(workflow, inputFileName, genotypingParameters, CurCelsList, Path.Combine(appPath, Resources.apt_probeset_genotypeAPT2Exe), outputFolder, logFile, genotypingCelLiTFile))
                {
                    return ExecutionStatus.Failed;
                }
            }

            ExecuteAPT2Analysis executeAPT2Analysis = new ExecuteAPT2Analysis();
            executeAPT2Analysis.CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.Genotyping;
            workflow.Message = "Calling Genotyping ...... ";

            // The status is returned as it is; RunGenotypingDMET treats anything but Success as a
            // failure.
            return executeAPT2Analysis.RunAnalysis(workflow, inputFileName, logFile, null);//we are not canceling this call
        }

        /// <summary>
        /// Two-step copy-number discovery. A genotyping step runs with the workflow's CEL list into
        /// OutputPath, then a copy-number step writes into CNData. The workflow entry matching the
        /// workflow's name supplies both executables: Algorithms[0] for genotyping and
        /// Algorithms[1] for copy number, so the entry needs at least two. Both input files are
        /// written before either step runs.
        /// </summary>
        private ExecutionStatus RunCopynumberDiscoveryAlgorithm(IWorkflowInfo workflow,
                                                          out string genotypingResultsDir)
        {
            //Get the current assembly path. 
            string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // Step 2- GenotypingCN: Running GenotypingCN analysis
            string outputFolder = genotypingResultsDir = workflow.OutputPath;
            if (!Directory.Exists(outputFolder))
            {
                Directory.CreateDirectory(outputFolder);
            }
            // CNData is created here because the copy-number step writes its output there.
            string outputFolder1 = Path.Combine(workflow.OutputPath, "CNData");
            if (!Directory.Exists(outputFolder1))
            {
                Directory.CreateDirectory(outputFolder1);
            }

            string genotypingInputFileName = Path.Combine(workflow.OutputPath, "Temp\\GenoTyping.APT2Input");
            string genotypingLogFile = Path.Combine(workflow.OutputPath, "Logs\\GenotypingAPT2.log");

            string inputFileName = Path.Combine(workflow.OutputPath, "Temp\\Copynumber.APT2Input");
            string logFile = Path.Combine(workflow.OutputPath, "Logs\\CopynumberAPT2.log");

            // The genotyping CEL list file goes into the root of OutputPath.
            string celLiTFile = Path.Combine(workflow.OutputPath, "genotyping_cel_files.txt");


            // An empty genotyping-step parameter list is reported as a missing library.
            List<KeyValuePair<string, string>> copynumberDiscoveryGtStepParameters =
                ConfigurationInfoHelper.ReadAnalysisConfigurationInformationCopynumberDiscovery_GTStep(workflow);

            if (copynumberDiscoveryGtStepParameters.Count <= 0)
            {
                workflow.Message = Resources.LibraryFileMissing;
                return ExecutionStatus.Failed;
            }
            // The workflow entry is matched by WorkflowName without regard to case; FirstOrDefault
            // returns the first match.
            WorkflowMode selectedWf = workflow.GetAnalysisConfig().Workflows.FirstOrDefault(
               wf => wf.WorkflowName.Equals(workflow.WorkflowMode.WorkflowName, StringComparison.OrdinalIgnoreCase));

            // A matched entry with an empty Algorithms list gives the cannot-determine-algorithm
            // message and Failed.
            if (selectedWf != null && selectedWf?.Algorithms.Count == 0)
            {
                workflow.Message = "Unable to determine algorithm...";
                return ExecutionStatus.Failed;
            }
            string apt2ExePath = Path.Combine(appPath, selectedWf.Algorithms[0]);
            // Create the input APT2_Execution file.
            if (!JobOrderHelper.CreateApt2GenoTypeobOrderFile(workflow,
                genotypingInputFileName, 
                copynumberDiscoveryGtStepParameters, 
                workflow.GetCelFileList(),
                apt2ExePath, 
                outputFolder, 
                genotypingLogFile, 
                celLiTFile))
            {
                return ExecutionStatus.Failed;
            }

            // The copy-number parameters are selected by the key copy_number_discovery; the
            // fixed-regions method passes copy_number_fixed instead.
            List<KeyValuePair<string, string>> copynumberDiscoveryParameters =
                ConfigurationInfoHelper.ReadAnalysisConfigurationInformationCopynumber_CNStep
                (workflow, "copy_number_discovery");

            if (copynumberDiscoveryParameters.Count <= 0)
            {
                workflow.Message = Resources.LibraryFileMissing;
                return ExecutionStatus.Failed;
            }
            // Threshold configurations
            if (SampleQCThresholdConfigurationsList != null)
            {
                // Each configured QC threshold is appended as a name/value pair. These are the
                // values the Init method read into SampleQCThresholdConfigurationsList.
                copynumberDiscoveryParameters.AddRange(
                    SampleQCThresholdConfigurationsList.Select(item => new KeyValuePair<string, string>(item.Name, item.Value))
                );
            }

            // The copy-number step gets no CEL list and no CEL list file, and its output folder is
            // CNData.
            string apt2ExePath1 = Path.Combine(appPath, selectedWf.Algorithms[1]);
            // Create the input APT2_Execution file.
            if (!JobOrderHelper.CreateApt2GenoTypeobOrderFile(workflow, inputFileName, copynumberDiscoveryParameters, null,
                                                 apt2ExePath1, outputFolder1, logFile, null))
            {
                return ExecutionStatus.Failed;
            }


            ExecuteAPT2Analysis executeAPT2Analysis = new ExecuteAPT2Analysis();
            executeAPT2Analysis.CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.cn_genotyping;
            workflow.Message = "Calling Genotyping ...... ";

            // Only Failed stops the run after genotyping; any other status goes on to the
            // copy-number step, whose status is returned.
            ExecutionStatus executionStatus = executeAPT2Analysis.RunAnalysis(workflow, genotypingInputFileName,
                genotypingLogFile, null);//we are not canceling this call
            if (executionStatus == ExecutionStatus.Failed) 
                return executionStatus;

            ExecuteAPT2Analysis executeAPT2Analysis2 = new ExecuteAPT2Analysis();
            executeAPT2Analysis2.CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.copynumber_discovery;
            
            return executeAPT2Analysis2.RunAnalysis(workflow, inputFileName, logFile, null);
        }
        /// <summary>
        /// Same two-step flow as RunCopynumberDiscoveryAlgorithm, with its own input and log file
        /// names for the copy-number step and the copy_number_fixed configuration. The copy-number
        /// step is still tagged as copynumber_discovery.
        /// </summary>
        private ExecutionStatus RunCopynumberFixedRegionsAlgorithm(IWorkflowInfo workflow,
                                                        out string genotypingResultsDir)
        {
            //Get the current assembly path. 
            string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // Step 2- GenotypingCN: Running GenotypingCN analysis
            string outputFolder = genotypingResultsDir = workflow.OutputPath;
            if (!Directory.Exists(outputFolder))
            {
                Directory.CreateDirectory(outputFolder);
            }
            string outputFolder1 = Path.Combine(workflow.OutputPath, "CNData");
            if (!Directory.Exists(outputFolder1))
            {
                Directory.CreateDirectory(outputFolder1);
            }

            string genotypingInputFileName = Path.Combine(workflow.OutputPath, "Temp\\GenoTyping.APT2Input");
            string genotypingLogFile = Path.Combine(workflow.OutputPath, "Logs\\GenotypingAPT2.log");

            string inputFileName = Path.Combine(workflow.OutputPath, "Temp\\CopynumberFixedRegions.APT2Input");
            string logFile = Path.Combine(workflow.OutputPath, "Logs\\CopynumberFixedRegionsAPT2.log");

            string celLiTFile = Path.Combine(workflow.OutputPath, "genotyping_cel_files.txt");


            List<KeyValuePair<string, string>> copynumberDiscoveryGtStepParameters =
                ConfigurationInfoHelper.ReadAnalysisConfigurationInformationCopynumberDiscovery_GTStep(workflow);

            if (copynumberDiscoveryGtStepParameters.Count <= 0)
            {
                workflow.Message = Resources.LibraryFileMissing;
                return ExecutionStatus.Failed;
            }
            WorkflowMode selectedWf = workflow.GetAnalysisConfig().Workflows.FirstOrDefault(
               wf => wf.WorkflowName.Equals(workflow.WorkflowMode.WorkflowName, StringComparison.OrdinalIgnoreCase));

            if (selectedWf != null && selectedWf?.Algorithms.Count == 0)
            {
                workflow.Message = "Unable to determine algorithm...";
                return ExecutionStatus.Failed;
            }
            // Algorithms[0] supplies the genotyping executable, as in the discovery path.
            string apt2ExePath = Path.Combine(appPath, selectedWf.Algorithms[0]);
            // Create the input APT2_Execution file.
            if (!JobOrderHelper.CreateApt2GenoTypeobOrderFile(workflow,
                genotypingInputFileName,
                copynumberDiscoveryGtStepParameters,
                workflow.GetCelFileList(),
                apt2ExePath,
                outputFolder,
                genotypingLogFile,
                celLiTFile))
            {
                return ExecutionStatus.Failed;
            }

            // The copy-number parameters for this path come from the copy_number_fixed
            // configuration key.
            List<KeyValuePair<string, string>> copynumberFixedRegionsParameters =
                ConfigurationInfoHelper.ReadAnalysisConfigurationInformationCopynumber_CNStep
                (workflow, "copy_number_fixed");

            if (copynumberFixedRegionsParameters.Count <= 0)
            {
                workflow.Message = Resources.LibraryFileMissing;
                return ExecutionStatus.Failed;
            }
            // Threshold configurations
            if (SampleQCThresholdConfigurationsList != null)
            {
                copynumberFixedRegionsParameters.AddRange(
                    SampleQCThresholdConfigurationsList.Select(item => new KeyValuePair<string, string>(item.Name, item.Value))
                );
            }

            // Algorithms[1] supplies the copy-number executable, so the entry needs a second
            // algorithm.
            string apt2ExePath1 = Path.Combine(appPath, selectedWf.Algorithms[1]);
            // Create the input APT2_Execution file.
            if (!JobOrderHelper.CreateApt2GenoTypeobOrderFile(workflow, inputFileName, copynumberFixedRegionsParameters, null,
                                                 apt2ExePath1, outputFolder1, logFile, null))
            {
                return ExecutionStatus.Failed;
            }


            ExecuteAPT2Analysis executeAPT2Analysis = new ExecuteAPT2Analysis();
            executeAPT2Analysis.CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.cn_genotyping;
            workflow.Message = "Calling Genotyping ...... ";

            // Only Failed stops here; any other status goes on to the copy-number run.
            ExecutionStatus executionStatus = executeAPT2Analysis.RunAnalysis(workflow, genotypingInputFileName,
                genotypingLogFile, null);//we are not canceling this call
            if (executionStatus == ExecutionStatus.Failed)
                return executionStatus;

            ExecuteAPT2Analysis executeAPT2Analysis2 = new ExecuteAPT2Analysis();
            executeAPT2Analysis2.CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.copynumber_discovery;

            return executeAPT2Analysis2.RunAnalysis(workflow, inputFileName, logFile, null);
        }

        /// <summary>
        /// Writes the reference-creation input using CurCelsList and the first algorithm of the
        /// matching workflow entry. It reads new-reference-file from the parameters and creates
        /// that file's folder, then runs the job. The out value is set to OutputPath before any
        /// check.
        /// </summary>
        private ExecutionStatus RunReferenceCreationUsingApt2Algorithm(IWorkflowInfo workflow, 
                                                           out string genotypingResultsDir)
        {
            // Step 2- CreatingRef: Running Reference Creation  analysis
            string refCreationResultsDir = genotypingResultsDir = workflow.OutputPath;

            string inputFileName = Path.Combine(workflow.OutputPath, "Temp\\RefCreation.APT2Input");
            string logFile = Path.Combine(workflow.OutputPath, "Logs\\RefCreationAPT2.log");

            // An empty parameter list is reported as a missing library.
            List<KeyValuePair<string, string>> refCreationParameters = ConfigurationInfoHelper.ReadAnalysisConfigurationInformationSimpleRefCreation(workflow);

            
            if (refCreationParameters.Count <= 0)
            {
                workflow.Message = Resources.LibraryFileMissing;
                return ExecutionStatus.Failed;
            }
            WorkflowMode selectedWf = workflow.GetAnalysisConfig().Workflows.FirstOrDefault(
                wf => wf.WorkflowName.Equals(workflow.WorkflowMode.WorkflowName, StringComparison.OrdinalIgnoreCase));

            if (selectedWf != null && selectedWf?.Algorithms.Count == 0)
            {
                workflow.Message = "Unable to determine algorithm...";
                return ExecutionStatus.Failed;
            }

            // The CEL list file for this run goes into the QC folder rather than the OutputPath
            // root.
            string celLiTFile = Path.Combine(workflow.OutputPath, "QC\\sample_QC_cel_files.txt");

            string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Create the input APT2_Execution file.
            string apt2ExePath = Path.Combine(appPath, selectedWf.Algorithms[0]);
            // The input file is written before the reference-file checks below, so it stays on
            // disk even if those checks fail.
            if (!JobOrderHelper.CreateApt2GenoTypeobOrderFile(workflow, inputFileName, refCreationParameters,
                                                CurCelsList, apt2ExePath, refCreationResultsDir, logFile, celLiTFile))
            {
                return ExecutionStatus.Failed;
            }

           

            // Find matches the key with case-sensitive Equals. When the key is absent it gives a
            // default pair with a null Value, and the method returns Failed before anything runs.
            string newRefFile = refCreationParameters.Find(s => s.Key.Equals("new-reference-file")).Value;
            if (string.IsNullOrEmpty(newRefFile))
            {
                return ExecutionStatus.Failed;
            }

            // Path.GetDirectoryName gives null or empty for a bare file name or a root path, which
            // also fails. Otherwise the folder is created before the run.
            string dir = Path.GetDirectoryName(newRefFile);
            if (string.IsNullOrEmpty(dir))
            {
                return ExecutionStatus.Failed;
            }
            Directory.CreateDirectory(dir);
            ExecuteAPT2Analysis executeAPT2Analysis = new ExecuteAPT2Analysis();
            // Tagged copynumber_ref_file; the last argument is null, as in the other runs.
            executeAPT2Analysis.CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.copynumber_ref_file;

            return executeAPT2Analysis.RunAnalysis(workflow, inputFileName, logFile,
                  null);//we are not canceling this call
        }

        /// <summary>
        /// Counts SNPs per conversion type from the Ps performance file in qcSummaryDirectory and
        /// writes the SNP QC summary next to it. It finds the first line containing the
        /// conversion-type column name, takes that column's index, and counts each non-blank line
        /// after it. Any exception is logged and swallowed, and the summary file is then not
        /// written.
        /// </summary>
        public static void CreateSNPQCSummaryFile(string qcSummaryDirectory, string snpPosteriorsFile, string psMetricsResults)
        {
            try
            {
                string line;
                Dictionary<string, int> classificationDictionary = new Dictionary<string, int>(); 
                // The Ps performance file is looked for in the same folder the summary is written
                // to.
                string psPerformanceResults = Path.Combine(qcSummaryDirectory, Resources.PsperformanceTxtFile);
                var reader = new System.IO.StreamReader(psPerformanceResults);

                try
                {
                    // -1 until the header line is found. If the header never appears, the first
                    // loop ends at end of file, the counting loop does not run, and the summary
                    // gets only its header lines.
                    int indexOfConversionType = -1; 
                    line = reader.ReadLine();
                    while (line != null)
                    {
                        if (line.Contains(Resources.SNPConversionType))
                        {
                            // Contains only picks the candidate line; the index comes from a cell
                            // that equals the name, ignoring case. If no cell does, the index
                            // stays -1, the first data row's Split(...)[-1] throws, and the outer
                            // catch logs it with no summary written.
                            string[] parts = String.IsNullOrWhiteSpace(line) ? new string[] { } : line.Split('\t');
                            for (int i = 0; i < parts.Length; i++)
                            {
                                if (Resources.SNPConversionType.Equals(parts[i], StringComparison.OrdinalIgnoreCase))
                                {
                                    indexOfConversionType = i; 
                                    break;
                                }
                            }
                           // The loop stops at the first candidate line even when no cell matched.
                           break;                            
                        }
                        line = reader.ReadLine();
                    }

                    int count;
                    // Counting starts on the line after the header, and lines that are blank after
                    // trimming are skipped. For example, data rows whose conversion-type cells are
                    // X, X and Y give X=2 and Y=1.
                    while (line != null)
                    {
                        if ((line = reader.ReadLine()) == null)
                        {
                            break;
                        }

                        if (!string.IsNullOrEmpty(line.Trim()))
                        {
                            // A row with fewer columns than the header's index throws here and
                            // stops the whole summary.
                            string classification = line.Split('\t')[indexOfConversionType];
                      
                            if (!classificationDictionary.ContainsKey(classification))
                            {
                                classificationDictionary.Add(classification, 1);
                            }
                            else
                            {
                                count = classificationDictionary[classification];

                                classificationDictionary[classification] = count + 1;
                            }
                        }
                    }
                    // Close runs before the finally block's Dispose; calling both on a
                    // StreamReader is allowed.
                    reader.Close();
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Dispose();
                    }
                }


                // FileMode.Create replaces any earlier summary. Three "#%" lines record the input
                // paths, then the header, then one row per class; each row ends with a trailing
                // tab, like the header.
                using (TextWriter sw = new StreamWriter(new FileStream($@"{Path.Combine(qcSummaryDirectory, Resources.SNPQCFileName)}", FileMode.Create)))
                {
                    sw.WriteLine("#% snpPosteriors File " + snpPosteriorsFile);

                    sw.WriteLine("#%psMetricsResults File " + psMetricsResults);

                    sw.WriteLine("#%Performance File " + psPerformanceResults);

                    String subheader;
                    var header = "Classification\tNumber of snps\t";
                    sw.WriteLine(header);

                    foreach (KeyValuePair<string, int> entry in classificationDictionary)
                    {
                        
                        subheader = String.Format("{0}\t{1}\t",
                                entry.Key, entry.Value);
                        sw.WriteLine(subheader);
                    }

                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception e)
            {
                JobOrderHelper.LogToFile("Exception in CreateSNPQCSummaryFile StackTrace " + e.StackTrace);
                JobOrderHelper.LogToFile("Exception in CreateSNPQCSummaryFile " + e.Message);
            }
        }

        /// <summary>
        /// Counts computed-sex values in the old suitcase's QC\Geno-qcResults.txt for the samples
        /// being imported. A row counts only when its ID matches a CEL in CurCelsList and a sample
        /// in the suitcase's sample infos (file names compared ignoring case), and its
        /// qc_computed_sex cell is not empty. For example, three such rows with values A, A and B
        /// give {A:2, B:1}. GenderInfo is replaced only when the read completes.
        /// </summary>
        public void ReadGenderInfoSuitcase(IWorkflowInfo workflow, IAnalysisResult oldSuitcase, List<string> newCelsList)
        {
            // A missing qc_computed_sex column leaves this dictionary empty and GenderInfo is set
            // to it. Empty sample-info lists or an exception return early and leave GenderInfo as
            // it was.
            Dictionary<string, int> genderDict = new Dictionary<string, int>();
            try
            {
                HashSet<string> celList = new HashSet<string>();
                // Paths are reduced to file names before being handed to the ID filter reader.
                newCelsList.ForEach(c => celList.Add(Path.GetFileName(c)));
                
                IQCResultTextTableReader parent = Bootstrapper.Resolve<IQCResultTextTableReader>();
                parent.Initialize(oldSuitcase.GetStreamByName("QC\\Geno-qcResults.txt", FileMode.Open, FileAccess.Read));
                using (var reader = Bootstrapper.Resolve<IIDFilterTableReader>())
                {
                    reader.Initialize(parent, celList);
                    // Get the Column Number which we are looking for. 
                    var columnIndex = reader.Columns.FirstOrDefault(c => c.Name.Equals("qc_computed_sex"));
                    if (columnIndex != null)
                    {
                        List<SampleInfo> suitcaseSampleInfo = WorkflowHelper.ReadSuitcaseSampleInfos(oldSuitcase);
                        List<SampleInfo> sampleInfo = workflow.GetSampleInfos();
                        // sampleInfo is only checked for emptiness; the matching below uses
                        // suitcaseSampleInfo.
                        if (suitcaseSampleInfo == null || sampleInfo == null || sampleInfo.Count <= 0 || suitcaseSampleInfo.Count<=0)
                            return;
                        while (reader.MoveNext())
                        {
                            var row = reader.Current;
                            // A row is counted only if its ID names a CEL in the current list;
                            // comparison is on file names, ignoring case.
                            if (CurCelsList.FindIndex(x => Path.GetFileName(x).Equals(row.ID, StringComparison.OrdinalIgnoreCase)) != -1)
                            {
                                var sexValue = (string)reader.Current.ColumnValues[columnIndex.ColumnIndex];
                                if (suitcaseSampleInfo.FindIndex(x => Path.GetFileName(x.FileName).Equals(row.ID, StringComparison.OrdinalIgnoreCase)) != -1
                                    && !string.IsNullOrEmpty(sexValue))
                                {
                                    if (genderDict.ContainsKey(sexValue))
                                        genderDict[sexValue] += 1;
                                    else
                                        genderDict.Add(sexValue, 1);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                JobOrderHelper.LogToFile("Exception in ReadGenderInfoSuitcase StackTrace " + ex.StackTrace);
                JobOrderHelper.LogToFile("Exception in ReadGenderInfoSuitcase " + ex.Message);
                workflow.Message = "Error in reading GenderInfo.";
                return;
            }
            GenderInfo = genderDict;
        }

        /// <summary>
        /// This method is for Applying Axiom Axiom Array DishQC on import suitcases.
        /// Here We're going to read the axiom_axiom_dqc values from the Old suitcase
        /// and we going to pick up the same values and apply the threshold. 
        /// This is to fix the issue where DishQC was not applied on Import Suitcase. 
        /// </summary>
        public bool ReapplyDishQCIfRequired(IWorkflowInfo workflow, IAnalysisResult oldSuitcase, List<string> newCelsList)
        {
            // Init(workflow) runs first. CurCelsList, plateQcMap and CelToBarcodeMap are then set
            // from the workflow, and ReapplyCallRateQCIfRequired and ApplyPlateQCImportSuitcase
            // later read them. A missing column, missing threshold or empty sample-info list
            // returns false with no message.
            try
            {
                Init(workflow);
                CurCelsList = workflow.GetCelFileList();
                // CreatePlatebarcodeToSamplesInfoMap builds the plate map and, through its out
                // parameter, the CEL-to-barcode map that RunPlateQC needs.
                plateQcMap = WorkflowHelper.CreatePlatebarcodeToSamplesInfoMap(workflow.GetSampleInfos(), out CelToBarcodeMap);

                HashSet<string> celList = new HashSet<string>();
                newCelsList.ForEach(c => celList.Add(Path.GetFileName(c)));

                IQCResultTextTableReader parent = Bootstrapper.Resolve<IQCResultTextTableReader>();
                // The Dish QC values are read from the old suitcase's QC\GenotypingQC.report.txt,
                // filtered to the file names of the CELs being imported.
                parent.Initialize(oldSuitcase.GetStreamByName("QC\\GenotypingQC.report.txt", FileMode.Open, FileAccess.Read));
                using (var reader = Bootstrapper.Resolve<IIDFilterTableReader>())
                {
                    reader.Initialize(parent, celList);
                    // Get the Column Number which we are looking for. 
                    var columnIndex = reader.Columns.FirstOrDefault(c => c.Name.Equals("axiom_dishqc_DQC"));
                    if (columnIndex != null)
                    {
                        List<SampleInfo> suitcaseSampleInfo = WorkflowHelper.ReadSuitcaseSampleInfos(oldSuitcase);
                        List<SampleInfo> sampleInfo = workflow.GetSampleInfos();
                        if (suitcaseSampleInfo == null || sampleInfo == null || sampleInfo.Count <= 0 || suitcaseSampleInfo.Count<=0)
                            return false;

                        // Create threshold map 
                        float fvalue = 0;
                        Threshold threshold = new Threshold();
                        // Without an axiom_dishqc_DQC threshold the method returns false and
                        // nothing is classified.
                        if (!WorkflowHelper.GetThresholdVal("axiom_dishqc_DQC", SampleQCThresholdConfigurationsList,
                            out threshold, out fvalue))
                        {
                            // No Dish QC required. so return.
                            return false;
                        }

                        // Every row ID the reader returns is collected, matched or not, and handed
                        // to FindMissingQCInfoCelsList after the loop.
                        List<string> SuitcaseCellist = new List<string>();
                        while (reader.MoveNext())
                        {
                            var row = reader.Current;
                            var cel_filename = row.ID;
                            SuitcaseCellist.Add(cel_filename);

                             
                            if (CurCelsList.FindIndex(x => Path.GetFileName(x).Equals(row.ID, StringComparison.OrdinalIgnoreCase)) != -1)
                            {
                                float? dishqcNullableValue = (float?)reader.Current.ColumnValues[columnIndex.ColumnIndex];
                                // A null cell becomes NaN, and the sample is skipped: it lands in
                                // neither the failed nor the passed dictionary.
                                float dishqcValue = dishqcNullableValue.HasValue ? dishqcNullableValue.Value : float.NaN;
                                if (!float.IsNaN(dishqcValue) && suitcaseSampleInfo.FindIndex(x => Path.GetFileName(x.FileName).Equals(row.ID, StringComparison.OrdinalIgnoreCase)) != -1)
                                {
                                    // Samples that fail the threshold go into failedDishQCFiles,
                                    // keyed by row ID with their value; the others go into
                                    // PassedDishQCFiles.
                                    if (!DataComparison.CompareThreshold(dishqcValue, fvalue, threshold.Operand.ToString(),
                                           threshold.Min, threshold.Max))
                                    {
                                        failedDishQCFiles.Add(row.ID, dishqcValue);
                                    }
                                    else
                                    {
                                        PassedDishQCFiles.Add(row.ID, dishqcValue);
                                    }
                                }
                            }
                        }

                        FindMissingQCInfoCelsList(SuitcaseCellist);

                    }
                    else
                    {
                        // We're likely missing the column, hence returning. 
                        return false;
                    }
                }

            }
            catch (Exception ex)
            {
                JobOrderHelper.LogToFile("Exception in ReapplyDishQCIfRequired StackTrace " + ex.StackTrace);
                JobOrderHelper.LogToFile("Exception in ReapplyDishQCIfRequired " + ex.Message);
                workflow.Message = "Error applying Dish QC Criteria.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// This method is for Applying Call Rate on import suitcases.
        /// Here We're going to read the call_rate values from the Old suitcase
        /// and we going to pick up the same values and apply the threshold. 
        /// This is to fix the issue where CallRate was not applied on Import Suitcase. 
        /// </summary>
        public bool ReapplyCallRateQCIfRequired(IWorkflowInfo workflow, IAnalysisResult oldSuitcase, List<string> newCelsList,
                    bool dishQCApplied)
        {
            // Reads call_rate values from the old suitcase's QC\GenotypingQC.report.txt for the
            // imported CELs and sorts them into failedQCCallRateFiles or PassedCallRatefiles
            // against the qc_call_rate threshold. It then runs ApplyPlateQCImportSuitcase. It
            // relies on CurCelsList, plateQcMap and CelToBarcodeMap already being set, as
            // ReapplyDishQCIfRequired does. A missing column or threshold returns false before
            // plate QC runs.
            try
            {

               
                HashSet<string> celListTemp = new HashSet<string>();
                newCelsList.ForEach(c => celListTemp.Add(Path.GetFileName(c)));

                // The same report file is read here through a CN report reader, whereas the Dish
                // QC pass reads it through a QC result reader.
                ICNReportTextTableReader parent = Bootstrapper.Resolve<ICNReportTextTableReader>();
                parent.Initialize(oldSuitcase.GetStreamByName("QC\\GenotypingQC.report.txt", FileMode.Open, FileAccess.Read));
                using (var reader = Bootstrapper.Resolve<IIDFilterTableReader>())
                {
                    reader.Initialize(parent, celListTemp);
                    // Get the Column Number which we are looking for. 
                    var columnIndex = reader.Columns.FirstOrDefault(c => c.Name.Equals("call_rate"));
                    if (columnIndex != null)
                    {
                        // Unlike the Dish QC pass, the suitcase sample-info list is not checked
                        // for emptiness here.
                        List<SampleInfo> suitcaseSampleInfo = WorkflowHelper.ReadSuitcaseSampleInfos(oldSuitcase);

                        // Create threshold map 
                        float fvalue = 0;
                        Threshold threshold = new Threshold();
                        if (!WorkflowHelper.GetThresholdVal("qc_call_rate", SampleQCThresholdConfigurationsList,
                            out threshold, out fvalue))
                        {
                            // No Call rate required. so return.
                            return false;
                        }
                        List<string> SuitcaseCellist = new List<string>();
                        while (reader.MoveNext())
                        {
                            var row = reader.Current;
                            var cel_filename = row.ID;
                            SuitcaseCellist.Add(cel_filename);

                            
                            if (CurCelsList.FindIndex(x => Path.GetFileName(x).Equals(row.ID, StringComparison.OrdinalIgnoreCase)) != -1)
                            {
                                object callRatenullableValue = reader.Current.ColumnValues[columnIndex.ColumnIndex];
                                // A null cell becomes NaN and the sample is skipped; otherwise the
                                // boxed cell is unboxed straight to float.
                                var callRateValue = callRatenullableValue == null ? float.NaN : (float)callRatenullableValue;
                                if (!float.IsNaN(callRateValue) && suitcaseSampleInfo.FindIndex(x => Path.GetFileName(x.FileName).Equals(row.ID, StringComparison.OrdinalIgnoreCase)) != -1)
                                {
                                    if (!DataComparison.CompareThreshold(callRateValue, fvalue, threshold.Operand.ToString(),
                                           threshold.Min, threshold.Max))
                                    {
                                        // Failed entries are added with Add, while passed entries
                                        // use the indexer, so a repeated passing ID overwrites its
                                        // value instead of throwing.
                                        failedQCCallRateFiles.Add(row.ID, callRateValue);
                                    }
                                    else
                                    {
                                       PassedCallRatefiles[row.ID] = callRateValue;
                                    }
                                }
                            }
                        }

                        // Every row ID the reader returned, matched or not, is passed on, as in
                        // the Dish QC pass.
                        FindMissingQCInfoCelsList(SuitcaseCellist);

                    }
                    else
                    {
                        // We're likely missing the column, hence returning. 
                        return false;
                    }
                }

                
                // Plate QC runs only when the call-rate pass reached this point without returning
                // early; any exception from it is caught below and turns into false.
                ApplyPlateQCImportSuitcase(workflow, dishQCApplied);
            }
            catch (Exception ex)
            {
                JobOrderHelper.LogToFile("Exception in ReapplyCallRateQCIfRequired StackTrace " + ex.StackTrace);
                JobOrderHelper.LogToFile("Exception in ReapplyCallRateQCIfRequired " + ex.Message);
                workflow.Message = "Error applying Call rate QC Criteria.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs the copy-number step for the DMET and carrier-screening paths on the probeset
        /// summarisation report. It reads the CN QC thresholds and builds the copy-number
        /// parameters, adding the report file and up to four max limits. It picks the executable by
        /// AnalysisCategory and runs it. On success it builds the plate barcode to CN summary map
        /// and returns true; otherwise it logs Message and returns false.
        /// </summary>
        public bool DetermineCNofSelRegionsDMET(IAnalysisResult analysisResultIn, IWorkflowInfo workflow, string psSummarisationReportFile)
        {
            
            
            List<Threshold> thresholds = ConfigurationInfoHelperDMET.ReadThresholdConfigurationInformationCN_QC(workflow);
            JobOrderHelper.LogToFile(workflow.Message);
            string inputFileName = Path.Combine(workflow.OutputPath, "Temp\\CopyNumber.APT2Input");
            string logFile = Path.Combine(workflow.OutputPath, "Logs\\CopyNumber.log");

            // An empty parameter list is reported as a missing library and logged.
            List<KeyValuePair<string, string>> aptCopyNumberParameters =
                ConfigurationInfoHelperDMET.ReadAnalysisConfigurationInfoAptCopynumber(workflow, logFile);

            if (aptCopyNumberParameters.Count <= 0)
            {
                workflow.Message = Resources.LibraryFileMissing;
                JobOrderHelper.LogToFile(workflow.Message);
                return false;
            }
            
            // The summarisation report written by RunDMETPreGTSteps is the copy-number step's
            // input.
            aptCopyNumberParameters.Add(new KeyValuePair<string, string>("report-file", psSummarisationReportFile));

            Threshold thr = new Threshold();
            float fvalue;
            // Each of the four max limits is added only when configured, formatted with English
            // culture so the decimal separator is a point.
            if (WorkflowHelper.GetThresholdVal("mapd-max", thresholds, out thr, out fvalue))
            {
                aptCopyNumberParameters.Add(new KeyValuePair<string, string>("mapd-max", Utils.RoundFloatToStringEnglishCulture(fvalue)));
            }
            Threshold thr1 = new Threshold();
            float fvalue1;
            if (WorkflowHelper.GetThresholdVal("waviness-sd-max", thresholds, out thr1, out fvalue1))
            {
                aptCopyNumberParameters.Add(new KeyValuePair<string, string>("waviness-sd-max", Utils.RoundFloatToStringEnglishCulture(fvalue1)));
            }
            Threshold thr2 = new Threshold();
            float fvalue2;
            if (WorkflowHelper.GetThresholdVal("mapdc-max", thresholds, out thr2, out fvalue2))
            {
                aptCopyNumberParameters.Add(new KeyValuePair<string, string>("mapdc-max", Utils.RoundFloatToStringEnglishCulture(fvalue2)));
            }
            Threshold thr3 = new Threshold();
            float fvalue3;
            if (WorkflowHelper.GetThresholdVal("waviness-sdc-max", thresholds, out thr3, out fvalue3))
            {
                aptCopyNumberParameters.Add(new KeyValuePair<string, string>("waviness-sdc-max", Utils.RoundFloatToStringEnglishCulture(fvalue3)));
            }
            
            string aptExe = string.Empty;
            // An empty category ends with false after the parameters are built, without setting
            // Message.
            if (string.IsNullOrEmpty(workflow.AnalysisCategory))
                return false;
            // The cnvmix categories pick the CNV-mix copy-number executable, and the cn categories
            // pick the plain one; both the plain and the _2 names are accepted.
            if (workflow.AnalysisCategory.Equals("cnvmix_gt", StringComparison.OrdinalIgnoreCase) ||
                     workflow.AnalysisCategory.Equals("cnvmix_gt_2", StringComparison.OrdinalIgnoreCase))
            {
                aptExe = Resources.AptCopyNumberCnvMixExe;
            }
            else if (workflow.AnalysisCategory.Equals("cn_gt", StringComparison.OrdinalIgnoreCase) ||
                            workflow.AnalysisCategory.Equals("cn_gt_2", StringComparison.OrdinalIgnoreCase))
            {
                aptExe = Resources.AptCopyNumberExe;
            }
            string apt2Exe = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), aptExe);

            // Create Input Xml.
            if (!JobOrderHelper.CreateInputXmlFile(workflow, inputFileName, aptCopyNumberParameters,
                                                 apt2Exe))
            {
                return false;
            }

            // Tagged CopyNumber, with null as the last argument, like the other runs.
            ExecuteAPT2Analysis executeAPT2Analysis = new ExecuteAPT2Analysis();
            executeAPT2Analysis.CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.CopyNumber;
            workflow.Message = "Calling copy number  ...... ";

            ExecutionStatus executionStatus = executeAPT2Analysis.RunAnalysis(workflow, inputFileName, logFile, null);
            if (executionStatus == ExecutionStatus.Success)
            {

                workflow.Message = "Completed copy number analysis...... ";

                JobOrderHelper.LogToFile(workflow.Message);
                // The plate barcode to CN summary map is built before true is returned, so it
                // exists when genotyping starts.
                WorkflowHelper.CreatePlatebarcodeToCnSummaryMap(workflow);
                return true;
            }


            JobOrderHelper.LogToFile(workflow.Message);
            return false;
        }

        /// <summary>
        /// Runs the two steps that the DMET and carrier-screening genotyping paths need first.
        /// Probeset summarisation runs the genotype executable over the workflow's full CEL list
        /// into CNData. DetermineCNofSelRegionsDMET then runs on
        /// CNData\ProbeSetSummarisation.report.txt. If either step fails, Message is logged and
        /// false is returned.
        /// </summary>
        public bool RunDMETPreGTSteps(IWorkflowInfo workflow)
        {
            //Get the current assembly path. 
            string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // Step 2- Probesetx Summarization: Running Probsetset Summarization Report 

            JobOrderHelper.LogToFile(workflow.Message);
            string inputFileName = Path.Combine(workflow.OutputPath, "Temp\\ProbeSetSummarisationAnalysis.APT2Input");
            string logFile = Path.Combine(workflow.OutputPath, "Logs\\ProbeSetSummarisationAnalysis.log");
            string apt2ExeFile = Path.Combine(appPath, Resources.apt_probeset_genotypeAPT2Exe);
            string outputFolder = Path.Combine(workflow.OutputPath, "CNData");
            // An empty parameter list is reported as a missing library.
            List<KeyValuePair<string, string>> dmetProbeSetSummarisationParameters =
                ConfigurationInfoHelper.ReadAnalysisConfigurationInfoDmetProbeSetSummarisation(workflow, logFile);
            if (dmetProbeSetSummarisationParameters.Count <= 0)
            {
                workflow.Message = Resources.LibraryFileMissing;
                JobOrderHelper.LogToFile(workflow.Message);
                return false;
            }

            // The summarisation CEL list file is kept in CNData, apart from the genotyping CEL
            // list.
            string celLiTFile = Path.Combine(workflow.OutputPath, "CNData\\ProbeSetSummarisationCelList.txt");

            // Create the input APT2_Execution file.
            if (!JobOrderHelper.CreateApt2GenoTypeobOrderFile(workflow, inputFileName, dmetProbeSetSummarisationParameters, workflow.GetCelFileList(),
                                  apt2ExeFile, outputFolder, logFile, celLiTFile))
            {
                JobOrderHelper.LogToFile(workflow.Message);
                return false;
            }

            ExecuteAPT2Analysis executeAPT2Analysis = new ExecuteAPT2Analysis();
            executeAPT2Analysis.CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.PsSummarisation;

            // Only Success continues to copy number; any other status logs Message and returns
            // false.
            if(executeAPT2Analysis.RunAnalysis(workflow, inputFileName, logFile, null)  == ExecutionStatus.Success) //we are not canceling this call
            {
            
                workflow.Message = "Completed ProbeSet Summarisation analysis...... ";
                JobOrderHelper.LogToFile(workflow.Message);

            }
            else
            {
                JobOrderHelper.LogToFile(workflow.Message);
                return false;
            }

            string psSummarisationReportFile = Path.Combine(workflow.OutputPath, "CNData\\ProbeSetSummarisation.report.txt");
            // Passes the analysisResult field, which the calling genotyping method sets before
            // this runs.
            if (!DetermineCNofSelRegionsDMET(analysisResult, workflow, psSummarisationReportFile))
            {
                JobOrderHelper.LogToFile(workflow.Message);
                return false;
            }
            return true;
        }

        
        /// <summary>
        /// Carrier-screening genotyping: the same CEL-list handling as RunGenotyping, then the
        /// pre-genotyping probeset summarisation and copy-number steps, plain APT2 genotyping and
        /// the OTV-aware SNP polisher. After polishing, it moves the posteriors and the bin/index
        /// files, ignoring errors in those moves.
        /// </summary>
        public bool RunGenotypingCarrierScreening(IAnalysisResult analysisResultIn, IWorkflowInfo workflow, bool standAloneGenotyping, out string genotypingResultsDir)
        {
            bool successful = false;
            bool snpPosteriorsExists = false;
            // Initialize the parameters. 
            analysisResult = analysisResultIn;
            genotypingResultsDir = String.Empty;
            // Stand-alone runs reload the CEL list; otherwise the list left by earlier steps is
            // used.
            if (standAloneGenotyping)
            {
                CurCelsList = workflow.GetCelFileList();
            }


            if (CurCelsList.Count <= 0)
            {
                JobOrderHelper.LogToFile(Resources.ErrAllCelsFailed);
                workflow.Message = string.Empty;
                workflow.WorkflowWarning = Resources.ErrAllCelsFailed;
                return false; // Not successful
            }

            // The summarisation and copy-number steps must succeed before genotyping starts.
            if (!RunDMETPreGTSteps(workflow))
            {
                return false;
            }

            // Check whether any of the selected CEl are present once CNRegions are generated. 
            if (CurCelsList.Count <= 0)
            {
                // The same empty-list check is repeated after the pre-genotyping steps, with the
                // same warning and Message cleared.
                JobOrderHelper.LogToFile(Resources.ErrAllCelsFailed);
                workflow.Message = string.Empty;
                workflow.WorkflowWarning = Resources.ErrAllCelsFailed;
                return false; // Not successful
            }


            // Step 1 - Genotyping: Running Genotyping analysis
             if (RunGenotypingUsingApt2Algorithm(workflow, standAloneGenotyping, out genotypingResultsDir) == ExecutionStatus.Success)
            {
               
                // Only Success from genotyping leads on to SNP polishing; any other status returns
                // false.
                successful = true;
                
            }


            if (successful)
            {
                
                workflow.Message = "Running  SNP polisher step..........";

                // The posteriors path comes from the configuration when it names one; otherwise it
                // is the default file name in genotypingResultsDir.
                string biallelicSnpPosteriorsFile = ConfigurationInfoHelper.
                                                        ReadSnpPosteriorsOutputFileName(workflow);
                if (string.IsNullOrEmpty(biallelicSnpPosteriorsFile))
                {
                    biallelicSnpPosteriorsFile = Path.Combine(genotypingResultsDir, Resources.AxiomGT1snpPosteriors_Txt_filename);
                }
                else
                {
                    // Flags a configured posteriors file that sits in the parent of the results
                    // folder. For example, with genotypingResultsDir C:\Out\B1 and batch name B1,
                    // removing "\B1" leaves C:\Out. A configured C:\Out\x.txt then matches, and
                    // that file is moved into OutputPath after polishing.
                    string biallelicSnpPosteriorsFileDir = Path.GetDirectoryName(biallelicSnpPosteriorsFile);
                    if (!string.IsNullOrEmpty(biallelicSnpPosteriorsFileDir)
                        && genotypingResultsDir.Replace
                            ("\\" + analysisResultIn.BatchName, string.Empty).Equals(biallelicSnpPosteriorsFileDir))
                    {
                        snpPosteriorsExists = true;
                    }
                }
                //Read SNP polisher configurations
                List<KeyValuePair<string, string>> snpPolisherParameters = ConfigurationInfoHelper.ReadThresholdConfigurationInformationSnpqc(workflow, workflow.GetThresholdConfig());


                // The multi-allelic posteriors are looked for in OutputPath and used only if that
                // file exists.
                string multiAllelicSnpPosteriorsFile = Path.Combine(workflow.OutputPath, "AxiomGT1.snp-posteriors.multi.txt");


                // Uses the OTV-aware polisher, unlike the generic and DMET genotyping paths.
                bool retVal = RunSNPPolisherWithOTV(workflow, biallelicSnpPosteriorsFile, multiAllelicSnpPosteriorsFile, false, false, workflow.GetThresholdConfig(), snpPolisherParameters);

                if (!retVal)
                {
                    return false; // Not successful
                }

                workflow.Message = "Completed SNP polisher step.";

                try
                {
                    // The configured posteriors file is moved into OutputPath under its own name
                    // only when it was flagged above. A File.Move that throws skips the remaining
                    // moves, and the catch below swallows it.
                    if (snpPosteriorsExists)
                    {
                        //File move already exists check, taking care of old DMET rule.
                        File.Move(biallelicSnpPosteriorsFile, Path.Combine(workflow.OutputPath, Path.GetFileName(biallelicSnpPosteriorsFile)));
                    }
                    // The default-named posteriors file moves from the results folder to
                    // OutputPath, and then the bin and index files are moved.
                    File.Move(Path.Combine(genotypingResultsDir, Resources.AxiomGT1snpPosteriors_Txt_filename),
                    Path.Combine(workflow.OutputPath, Resources.AxiomGT1snpPosteriors_Txt_filename));
                    WorkflowHelper.MoveBinAndIndexFilesToAxiomAnalysisSuiteDataFolder(workflow);
                }
                catch
                {
                    //Leave it
                }

            }


            return successful;
        }

        /// <summary>
        /// DMET genotyping: like RunGenotypingCarrierScreening, but it genotypes with
        /// RunCN_AwareGenotyping, which passes the copy-number calls file to the genotyper. It
        /// polishes with a single RunSNPPolisher pass with no OTV steps, and does not re-check the
        /// CEL list after the pre-genotyping steps.
        /// </summary>
        public bool RunGenotypingDMET(IAnalysisResult analysisResultIn, IWorkflowInfo workflow, bool standAloneGenotyping, out string genotypingResultsDir)
        {
            bool successful = false;
            bool snpPosteriorsExists = false;
            
            analysisResult = analysisResultIn;
            genotypingResultsDir = String.Empty;
            // Stand-alone runs reload the CEL list from the workflow before the empty check.
            if (standAloneGenotyping)
            {
                CurCelsList = workflow.GetCelFileList();
            }


            if (CurCelsList.Count <= 0)
            {
                JobOrderHelper.LogToFile(Resources.ErrAllCelsFailed);
                workflow.Message = string.Empty;
                workflow.WorkflowWarning = Resources.ErrAllCelsFailed;
                return false; // Not successful
            }

            // Summarisation and copy number must succeed first, because the copy-number calls file
            // that RunCN_AwareGenotyping requires lives in CNData.
            if (!RunDMETPreGTSteps(workflow))
            {
                return false;
            }

            // Step 1 - Genotyping: Running Genotyping analysis
            if (RunCN_AwareGenotyping(workflow, standAloneGenotyping, out genotypingResultsDir) == ExecutionStatus.Success)
            {
                // Only Success from the copy-number-aware genotyping leads on to SNP polishing.
                successful = true;
                
            }


            if (successful)
            {
                
                workflow.Message = "Running  SNP polisher step..........";
                // Same posteriors path selection as the carrier-screening path.
                string biallelicSnpPosteriorsFile = ConfigurationInfoHelper.
                                                        ReadSnpPosteriorsOutputFileName(workflow);
                if (string.IsNullOrEmpty(biallelicSnpPosteriorsFile))
                {
                    biallelicSnpPosteriorsFile = Path.Combine(genotypingResultsDir, Resources.AxiomGT1snpPosteriors_Txt_filename);
                }
                else
                {
                    string biallelicSnpPosteriorsFileDir = Path.GetDirectoryName(biallelicSnpPosteriorsFile);
                    // Same parent-folder test as in carrier screening: the results folder with "\"
                    // plus the batch name removed must equal the configured file's folder.
                    if (!string.IsNullOrEmpty(biallelicSnpPosteriorsFileDir) 
                        && genotypingResultsDir.Replace
                            ("\\"+ analysisResultIn.BatchName, string.Empty).Equals(biallelicSnpPosteriorsFileDir))
                    {
                        snpPosteriorsExists = true;
                    }
                }
                //Read SNP polisher configurations
                List<KeyValuePair<string, string>> snpPolisherParameters = ConfigurationInfoHelper.ReadThresholdConfigurationInformationSnpqc(workflow, workflow.GetThresholdConfig());


                string multiAllelicSnpPosteriorsFile = Path.Combine(workflow.OutputPath, "AxiomGT1.snp-posteriors.multi.txt");
              
                // A single full polisher pass, with supplemental and SSP handling off and the
                // workflow's own threshold configuration.
                if (!RunSNPPolisher(workflow, biallelicSnpPosteriorsFile, multiAllelicSnpPosteriorsFile, false, false, workflow.GetThresholdConfig(),
                                    snpPolisherParameters))
                {
                    return false; // Not successful
                }

                workflow.Message = "Completed SNP polisher step.";

                try
                {
                    // The flagged configured posteriors file is moved first; if that move throws,
                    // the default-file and bin/index moves are skipped as well.
                    if (snpPosteriorsExists)
                    {
                        //File move already exists check, taking care of old DMET rule.
                        File.Move(biallelicSnpPosteriorsFile, Path.Combine(workflow.OutputPath, Path.GetFileName(biallelicSnpPosteriorsFile)));
                    }

                    File.Move(Path.Combine(genotypingResultsDir, Resources.AxiomGT1snpPosteriors_Txt_filename),
                    Path.Combine(workflow.OutputPath, Resources.AxiomGT1snpPosteriors_Txt_filename));
                    WorkflowHelper.MoveBinAndIndexFilesToAxiomAnalysisSuiteDataFolder(workflow);
                }
                catch
                {
                    //Leave it
                }

            }


            return successful;
        }


    }
}
